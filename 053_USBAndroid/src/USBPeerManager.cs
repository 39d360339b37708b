using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FOTA;
using Microsoft.Win32;
using Plugin;
using UIControls;
using USBServer;
using Utilities;

namespace USBAndroid
{
    /// <summary>
    /// Finds the phones plugged in by USB ("USBAndroid"): a phone's serial port (COMn) or its adb
    /// link ("ADB_&lt;serial&gt;"). It pairs each new one (Start_Pair) and adds it; it tells when a
    /// phone is gone, when a phone asks for a sync or deleted this PC's profile, and runs the
    /// firmware upgrade of a phone whose new firmware was downloaded. Events are raised on the
    /// thread that made the manager, one at a time and in order: one raised while another's
    /// handler still runs (a handler's modal box runs the thread's messages) waits for it, so a
    /// phone that pairs on USB and adb at once is added once and then found.
    /// </summary>
    public class USBPeerManager : PeerManager, IConnectablePeerManager, IClientTriggerSyncPeerManager, IProfileExchangePeerManager
    {
        private const string LOGTAG = "USBPeerManager";
        private const string KEY = @"Software\Alririo\EvreLin\USBAndroid";

        public event EventHandler PeerDisappeared;
        public event EventHandler PeerFound;
        public event EventHandler PeerConnected;
        public event EventHandler PeerDisconnected;
        public event EventHandler ClientTriggerSync;
        public event EventHandler ProfileDeleted;
        public event EventHandler ProfileDeleteDone;
        public event EventHandler ProfileReceived;
        public event EventHandler ProfileSentDone;

        private static USBPeerManager _Instance;
        private readonly ArrayList _Peers = new ArrayList();
        private readonly ArrayList _Pairing = new ArrayList();
        private readonly SynchronizationContext _Context;
        private readonly System.Threading.Timer _Timer;
        private readonly string _Guid;
        private bool _IsDiscovering;
        private EventHandler _PeerAdded;
        private readonly Queue<KeyValuePair<EventHandler, EventArgs>> _Events = new Queue<KeyValuePair<EventHandler, EventArgs>>();
        private bool _Raising;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint QueryDosDevice(string lpDeviceName, [Out] char[] lpTargetPath, uint ucchMax);

        /// <summary>The first manager made (the one the main window's loader makes) is the instance.</summary>
        public USBPeerManager()
        {
            if (_Instance == null)
            {
                _Instance = this;
            }
            _Context = SynchronizationContext.Current;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
            {
                _Guid = key.GetValue("GUID") as string;
                if (string.IsNullOrEmpty(_Guid))
                {
                    _Guid = Guid.NewGuid().ToString();
                    key.SetValue("GUID", _Guid);
                }
            }
            USBServerManager.GetInstance().RequestReceived += new EventHandler<USBRequestEventArgs>(_RequestReceived);
            ADBParser.AdbDeviceChanged += new EventHandler(_AdbDeviceChanged);
            Thread adb = new Thread(() =>
            {
                try
                {
                    ADBParser.StartMonitorDevice();
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LOGTAG, Level.INFO, "no adb: " + ex.Message);
                }
            });
            adb.IsBackground = true;
            adb.Start();
            _Timer = new System.Threading.Timer(_CheckPorts, null, 0, 1000);
        }

        /// <summary>
        /// Raised for each phone paired. A handler added later is told of the phones paired before
        /// it: the profile manager loads after the peer managers, and a phone plugged in before the
        /// start pairs at once.
        /// </summary>
        public event EventHandler PeerAdded
        {
            add
            {
                lock (_Peers)
                {
                    _PeerAdded += value;
                    foreach (USBPeer peer in _Peers)
                    {
                        Raise(value, new PeerEventArgs(peer, true));
                    }
                }
            }
            remove
            {
                lock (_Peers)
                {
                    _PeerAdded -= value;
                }
            }
        }

        public static USBPeerManager GetInstance()
        {
            if (_Instance == null)
            {
                new USBPeerManager();
            }
            return _Instance;
        }

        /// <summary>This PC's id, which the phones know it by.</summary>
        public string GUID
        {
            get { return _Guid; }
        }

        public string GetConnectionInterface()
        {
            return "USBAndroid";
        }

        public ArrayList GetPeerList()
        {
            lock (_Peers)
            {
                return new ArrayList(_Peers);
            }
        }

        public void StartDiscover()
        {
            _IsDiscovering = true;
        }

        public void StopDiscover()
        {
            _IsDiscovering = false;
        }

        /// <summary>A phone on USB is added as soon as it is paired; adding it again tells its profile manager.</summary>
        public void AddPeer(Peer peer)
        {
            Raise(_PeerAdded, new PeerEventArgs(peer, true));
        }

        /// <summary>Deletes this PC's profile on the phone.</summary>
        public void DeleteProfile(string guid)
        {
            USBPeer peer = FindPeer(guid);
            bool done = peer != null && peer.DeleteProfile(_Guid);
            Raise(ProfileDeleteDone, new PeerEventArgs(peer, done));
        }

        public void SendProfile(string guid, byte[] data)
        {
            USBPeer peer = FindPeer(guid);
            bool sent = peer != null && peer.SendProfile(_Guid);
            Raise(ProfileSentDone, new PeerEventArgs(peer, sent));
        }

        private USBPeer FindPeer(string guid)
        {
            foreach (USBPeer peer in GetPeerList())
            {
                if (peer.Guid == guid)
                {
                    return peer;
                }
            }
            return null;
        }

        private USBPeer PeerOnPort(string port)
        {
            foreach (USBPeer peer in GetPeerList())
            {
                if (peer.ComPort == port)
                {
                    return peer;
                }
            }
            return null;
        }

        private void Raise(EventHandler handler, EventArgs args)
        {
            if (handler == null)
            {
                return;
            }
            lock (_Events)
            {
                _Events.Enqueue(new KeyValuePair<EventHandler, EventArgs>(handler, args));
            }
            if (_Context != null)
            {
                _Context.Post(state => RaiseQueued(), null);
            }
            else
            {
                RaiseQueued();
            }
        }

        /// <summary>Raises the queued events in order, unless an event's handler runs already (it raises them after).</summary>
        private void RaiseQueued()
        {
            lock (_Events)
            {
                if (_Raising)
                {
                    return;
                }
                _Raising = true;
            }
            while (true)
            {
                KeyValuePair<EventHandler, EventArgs> next;
                lock (_Events)
                {
                    if (_Events.Count == 0)
                    {
                        _Raising = false;
                        return;
                    }
                    next = _Events.Dequeue();
                }
                try
                {
                    next.Key(this, next.Value);
                }
                catch
                {
                    lock (_Events)
                    {
                        _Raising = false;
                    }
                    throw;
                }
            }
        }

        #region phones coming and going

        /// <summary>The serial ports there are now (QueryDosDevice lists the device names).</summary>
        private static ArrayList SerialPorts()
        {
            ArrayList ports = new ArrayList();
            char[] names = new char[65536];
            uint length = QueryDosDevice(null, names, (uint)names.Length);
            foreach (string name in new string(names, 0, (int)length).Split('\0'))
            {
                if (name.StartsWith("COM"))
                {
                    ports.Add(name);
                }
            }
            return ports;
        }

        private void _CheckPorts(object state)
        {
            try
            {
                ArrayList ports = SerialPorts();
                foreach (string port in ports)
                {
                    Arrive(port);
                }
                foreach (USBPeer peer in GetPeerList())
                {
                    if (!peer.ComPort.StartsWith(USBServerManager.ADB_PORT_PREFIX) && !ports.Contains(peer.ComPort))
                    {
                        Leave(peer);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LOGTAG, Level.INFO, MethodBase.GetCurrentMethod().Name + ", " + ex.Message);
            }
        }

        private void _AdbDeviceChanged(object sender, EventArgs e)
        {
            ArrayList ports = new ArrayList();
            foreach (string serial in ADBParser.GetDevices())
            {
                if (ADBParser.IsADBSupported(serial))
                {
                    ports.Add(USBServerManager.ADB_PORT_PREFIX + serial);
                }
            }
            foreach (string port in ports)
            {
                Arrive(port);
            }
            foreach (USBPeer peer in GetPeerList())
            {
                if (peer.ComPort.StartsWith(USBServerManager.ADB_PORT_PREFIX) && !ports.Contains(peer.ComPort))
                {
                    Leave(peer);
                }
            }
        }

        /// <summary>Pairs the phone on a new port, on a thread of its own, and adds it.</summary>
        private void Arrive(string port)
        {
            lock (_Pairing)
            {
                if (PeerOnPort(port) != null || _Pairing.Contains(port))
                {
                    return;
                }
                _Pairing.Add(port);
            }
            Thread pair = new Thread(() =>
            {
                USBPeer peer = new USBPeer(new USBServer.USBServer(port));
                bool paired = peer.Start_Pair(_Guid, Environment.MachineName);
                lock (_Pairing)
                {
                    _Pairing.Remove(port);
                }
                Log.WriteLog(LOGTAG, Level.INFO, "phone on " + port + (paired ? " paired: " + peer.Guid + " " + peer.Name : " did not pair"));
                if (!paired)
                {
                    // It is tried again when the port is next seen.
                    USBServerManager.GetInstance().Close(port);
                    return;
                }
                EventHandler added;
                bool firstLink;
                lock (_Peers)
                {
                    // A phone on USB and adb at once is one peer a link; the first link runs its firmware flow.
                    firstLink = FindPeer(peer.Guid) == null;
                    _Peers.Add(peer);
                    added = _PeerAdded;
                }
                if (_IsDiscovering)
                {
                    Raise(PeerFound, new PeerEventArgs(peer));
                }
                Raise(added, new PeerEventArgs(peer, true));
                Raise(PeerConnected, new PeerEventArgs(peer));
                if (peer.SupportFOTA() && peer.GetFirmwareVersion() && firstLink)
                {
                    peer.MonitorFOTA(true);
                }
            });
            pair.IsBackground = true;
            pair.Start();
        }

        private void Leave(USBPeer peer)
        {
            bool firstLink;
            USBPeer otherLink;
            lock (_Peers)
            {
                firstLink = FindPeer(peer.Guid) == peer;
                _Peers.Remove(peer);
                otherLink = FindPeer(peer.Guid);
            }
            Log.WriteLog(LOGTAG, Level.INFO, "phone on " + peer.ComPort + " is gone");
            if (firstLink)
            {
                peer.MonitorFOTA(false);
                // The phone's other link, whose firmware it asked on arrival, takes its firmware flow over.
                if (otherLink != null)
                {
                    otherLink.MonitorFOTA(true);
                }
            }
            USBServerManager.GetInstance().Close(peer.ComPort);
            Raise(PeerDisappeared, new PeerEventArgs(peer));
            Raise(PeerDisconnected, new PeerEventArgs(peer));
        }

        /// <summary>A phone asks for a sync, or tells that it deleted this PC's profile.</summary>
        private void _RequestReceived(object sender, USBRequestEventArgs e)
        {
            USBPeer peer = PeerOnPort(e.ComPort);
            if (peer == null)
            {
                return;
            }
            if (e.Request.OPCode == USBServer.USBServer.OPCode.TriggerRemoteSync)
            {
                Raise(ClientTriggerSync, new PeerEventArgs(peer));
            }
            else if (e.Request.OPCode == USBServer.USBServer.OPCode.ProfDel)
            {
                Raise(ProfileDeleted, new PeerEventArgs(peer));
                peer.ProfileDeleteFinish();
            }
        }

        #endregion

        #region the phone's storage

        /// <summary>
        /// The root ("E:\") of the removable drive that is the phone's storage: the drive whose
        /// USB device has the vendor and product of the phone's serial port (from WMI), through the
        /// phone's serial-port link whichever of its links paired first.
        /// </summary>
        public bool GetDriveLetter(string guid, ref string driveLetter)
        {
            USBPeer peer = FindPeer(guid);
            foreach (USBPeer link in GetPeerList())
            {
                if (link.Guid == guid && !link.ComPort.StartsWith(USBServerManager.ADB_PORT_PREFIX))
                {
                    peer = link;
                }
            }
            if (peer == null)
            {
                return false;
            }
            try
            {
                string device = null;
                string query = "SELECT PNPDeviceID FROM Win32_PnPEntity WHERE Name LIKE '%(" + peer.ComPort + ")%'";
                foreach (ManagementObject entity in new ManagementObjectSearcher(query).Get())
                {
                    device = entity["PNPDeviceID"] as string;
                }
                string[] ids = device == null ? new string[0] : device.Split('\\');
                if (ids.Length < 2 || ids[1].Split('&').Length < 2)
                {
                    return false;
                }
                string vendorProduct = ids[1].Split('&')[0] + "&" + ids[1].Split('&')[1];
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType != DriveType.Removable || !drive.IsReady)
                    {
                        continue;
                    }
                    string parent = USBComm.GetParentInstIDByDriveLetter(drive.Name[0]);
                    if (parent != null && parent.IndexOf(vendorProduct, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        driveLetter = drive.Name;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LOGTAG, Level.INFO, MethodBase.GetCurrentMethod().Name + ", no device information: " + ex.Message);
            }
            return false;
        }

        #endregion

        #region firmware upgrade

        /// <summary>
        /// Runs the upgrade once the phone's new firmware is on the PC: it waits for a sync of the
        /// phone to end, asks the user, copies the firmware to the phone's storage and has the
        /// phone install it. Syncs of the phone wait meanwhile (FotaUpgradeState PREP, then FOTA).
        /// </summary>
        public void RunFotaFlow(USBPeer peer)
        {
            FotaConstants.DownloadStatus status = FotaConstants.DownloadStatus.UnknownError;
            string newVersion = peer.FotaUpgrader == null ? string.Empty : peer.FotaUpgrader.GetNewVersion(ref status);
            Log.WriteLog(LOGTAG, Level.INFO, MethodBase.GetCurrentMethod().Name + ", " + peer.IMEI + " has " + peer.FirmwareVersion + ", new: " + newVersion + ", " + status);
            if (string.IsNullOrEmpty(newVersion) || status != FotaConstants.DownloadStatus.Success)
            {
                return;
            }
            if (!SetFotaState(peer, FOTA_UPGRADE_STATE.PREP, FOTA_UPGRADE_STATE.NONE))
            {
                return;
            }
            BackgroundWorkerFota(peer, newVersion);
        }

        private void BackgroundWorkerFota(USBPeer peer, string newVersion)
        {
            peer.BackgroundWorkerFOTA = new System.ComponentModel.BackgroundWorker();
            peer.BackgroundWorkerFOTA.DoWork += (s, e) =>
            {
                lock (peer.IsSyncing)
                {
                    while (peer.IsSyncing.ToString() == bool.TrueString)
                    {
                        Monitor.Wait(peer.IsSyncing);
                    }
                }
                peer.ErrorMessage = null;
                if (MessageBox.Show(StringTable.USBPeerManager_FOTA_ConfirmUpgrade + " (" + newVersion + ")", StringTable.USBPeerManager_FOTA_FormTitle, MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    SetFotaState(peer, FOTA_UPGRADE_STATE.NONE, FOTA_UPGRADE_STATE.PREP);
                    return;
                }
                SetFotaState(peer, FOTA_UPGRADE_STATE.FOTA, FOTA_UPGRADE_STATE.PREP);
                try
                {
                    peer.LockSyncForFOTA();
                    peer.ErrorMessage = Upgrade(peer);
                }
                finally
                {
                    peer.UnlockSyncForFOTA();
                    SetFotaState(peer, FOTA_UPGRADE_STATE.NONE, FOTA_UPGRADE_STATE.FOTA);
                }
                Log.WriteLog(LOGTAG, Level.INFO, "firmware upgrade of " + peer.IMEI + ": " + (peer.ErrorMessage ?? "started"));
                if (peer.ErrorMessage != null)
                {
                    ErrorDialog.Show(peer.ErrorMessage, StringTable.USBPeerManager_FOTA_FormTitle, ErrorIcon.Error);
                }
            };
            peer.BackgroundWorkerFOTA.RunWorkerAsync();
        }

        /// <summary>Copies the firmware to the phone and starts its install; the error's text, or null.</summary>
        private string Upgrade(USBPeer peer)
        {
            bool disconnect = false;
            if (!peer.MountSD(ref disconnect))
            {
                return disconnect ? StringTable.USBPeerManager_FOTA_USBDisconnect : StringTable.USBPeerManager_FOTA_MountStorageFailed;
            }
            try
            {
                string drive = string.Empty;
                for (int i = 0; i < 10 && !GetDriveLetter(peer.Guid, ref drive); i++)
                {
                    Thread.Sleep(1000);
                }
                if (string.IsNullOrEmpty(drive))
                {
                    return StringTable.USBPeerManager_FOTA_NoMemoryCard;
                }
                if (peer.FotaUpgrader.PcHasNewVersion(drive))
                {
                    if (!peer.FotaUpgrader.HasEnoughSpace(drive))
                    {
                        return StringTable.USBPeerManager_FOTA_PhoneSpaceNotEnough;
                    }
                    Log.WriteLog(LOGTAG, Level.INFO, StringTable.USBPeerManager_FOTA_CopyToPhone + ": " + drive);
                    bool retry = false;
                    if (!peer.FotaUpgrader.CopyFirmware(drive, ref retry))
                    {
                        peer.UploadFirmwareFail(false);
                        return StringTable.USBPeerManager_FOTA_PcSpaceNotEnough;
                    }
                }
            }
            finally
            {
                peer.UnmountSD();
            }
            if (!peer.UploadFirmwareReq(FotaConstants.FOTA_ANDROID_ROOT_PATH + peer.FotaUpgrader.GetFirmwareFilepath(false)))
            {
                peer.UploadFirmwareFail(true);
                return StringTable.USBPeerManager_FOTA_USBDisconnect;
            }
            if (MessageBox.Show(StringTable.USBPeerManager_FOTA_InstallUpgrade, StringTable.USBPeerManager_FOTA_FormTitle, MessageBoxButtons.YesNo) == DialogResult.Yes
                && !peer.UpgradeFirmwareReq())
            {
                return StringTable.USBPeerManager_FOTA_USBDisconnect;
            }
            return null;
        }

        /// <summary>Moves the peer's upgrade state from one value to another; false when it was elsewhere.</summary>
        private static bool SetFotaState(USBPeer peer, FOTA_UPGRADE_STATE state, FOTA_UPGRADE_STATE from)
        {
            lock (peer.FotaUpgradeState)
            {
                if (peer.FotaUpgradeState.ToString() != from.ToString("G"))
                {
                    return false;
                }
                peer.FotaUpgradeState.Remove(0, peer.FotaUpgradeState.Length).Append(state.ToString("G"));
                Monitor.PulseAll(peer.FotaUpgradeState);
                return true;
            }
        }

        #endregion
    }
}
