using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ADDPServerWrapperNS;
using Plugin;
using UIControls;
using Utilities;

namespace ADDP
{
    /// <summary>
    /// Finds and pairs the devices on the network ("WiFi") through the ADDP server, and runs the
    /// server's connect, InitSync and profile requests for the profile managers. The server answers
    /// through window messages (ADDPServerDef's EV_* events) to a window of the thread that made
    /// this manager, so the events are raised on that thread.
    /// </summary>
    public class ADDPPeerManager : PeerManager, IConnectablePeerManager, IClientTriggerSyncPeerManager, IProfileExchangePeerManager
    {
        private const string LOGTAG = "ADDPPeerManager";

        public event EventHandler PeerAdded;
        public event EventHandler PeerDisappeared;
        public event EventHandler PeerFound;
        public event EventHandler PeerConnected;
        public event EventHandler PeerDisconnected;
        public event EventHandler ClientTriggerSync;
        public event EventHandler ProfileDeleted;
        public event EventHandler ProfileDeleteDone;
        public event EventHandler ProfileReceived;
        public event EventHandler ProfileSentDone;
        /// <summary>Raised with ADDPInitSyncEventArgs for each answer to Connect and InitSync.</summary>
        public event EventHandler InitSyncDone;

        private static ADDPPeerManager _Instance;
        private readonly ADDPSrvWrapper _Server;
        private readonly MessageWindow _Window;
        private readonly ArrayList _Peers = new ArrayList();
        private bool _IsDiscovering;
        private ADDPPairingDialog _PairingDialog;
        private int _PairingResult;
        private ADDPPeer _SessionPeer;
        private ADDPInitSyncType _Pending = ADDPInitSyncType.UNDEFINED;
        private string _DeletingGuid;

        /// <summary>The first manager made (the one the main window's loader makes) is the instance.</summary>
        public ADDPPeerManager()
        {
            if (_Instance == null)
            {
                _Instance = this;
            }
            _Server = new ADDPSrvWrapper();
            _Window = new MessageWindow(this);
            _Server.Init(_Window.Handle);
            if (!_Server.Server_start())
            {
                Log.WriteLog(LOGTAG, Level.ERROR, "the ADDP server did not start");
            }
        }

        public static ADDPPeerManager GetInstance()
        {
            if (_Instance == null)
            {
                new ADDPPeerManager();
            }
            return _Instance;
        }

        /// <summary>This PC's id, which the devices know it by.</summary>
        public string GUID
        {
            get { return _Server.GetSelfGUID(); }
        }

        public string GetConnectionInterface()
        {
            return "WiFi";
        }

        /// <summary>Reports the devices in reach now, and those found until StopDiscover.</summary>
        public void StartDiscover()
        {
            _IsDiscovering = true;
            foreach (ADDPPeer peer in Peers())
            {
                Raise(PeerFound, new PeerEventArgs(peer));
            }
        }

        public void StopDiscover()
        {
            _IsDiscovering = false;
        }

        /// <summary>
        /// Pairs the device: the dialog shows the passkey that its user types on the device, and
        /// closes when the device answers or the user cancels. A paired device is added.
        /// </summary>
        public void AddPeer(Peer peer)
        {
            ADDPPeer addpPeer = peer as ADDPPeer;
            if (addpPeer == null)
            {
                return;
            }
            string passKey = new Random().Next(0, 10000).ToString("D4");
            _PairingResult = 0;
            if (_Server.Start_Pairing(addpPeer.Guid.ToString(), passKey, 0) != 0)
            {
                ErrorDialog.Show(StringTable.ADDP_ADDPPeerManager_ConnectFail, StringTable.ADDP_ADDPPeerManager_AddDevice, ErrorIcon.Error);
                return;
            }
            using (_PairingDialog = new ADDPPairingDialog(addpPeer.GetName(), passKey, addpPeer.Type))
            {
                if (_PairingDialog.ShowDialog() != DialogResult.OK && _PairingResult == 0)
                {
                    _Server.Cancel_Pairing();
                }
            }
            _PairingDialog = null;
            Log.WriteLog(LOGTAG, Level.INFO, MethodBase.GetCurrentMethod().Name + ", " + addpPeer.Guid + " pairing ends with " + _PairingResult);
            switch (_PairingResult)
            {
                case ADDPServerDef.EV_PAIRSUCC:
                    addpPeer.Paired = Paired.YES;
                    Raise(PeerAdded, new PeerEventArgs(addpPeer, true));
                    Raise(PeerConnected, new PeerEventArgs(addpPeer));
                    break;
                case ADDPServerDef.EV_TIMEOUT:
                    ErrorDialog.Show(StringTable.ADDP_ADDPPeerManager_Timeout, StringTable.ADDP_ADDPPeerManager_AddDevice, ErrorIcon.Error);
                    break;
                case ADDPServerDef.EV_PAIRCANCEL:
                    ErrorDialog.Show(StringTable.ADDP_ADDPPeerManager_RemoteCancel, StringTable.ADDP_ADDPPeerManager_AddDevice, ErrorIcon.Error);
                    break;
                case ADDPServerDef.EV_PAIRFAIL:
                    ErrorDialog.Show(StringTable.ADDP_ADDPPeerManager_PairFail, StringTable.ADDP_ADDPPeerManager_AddDevice, ErrorIcon.Error);
                    break;
            }
        }

        /// <summary>Opens a sync session with the device; InitSyncDone tells how it went (CONNECT).</summary>
        public void Connect(ADDPPeer peer)
        {
            _SessionPeer = peer;
            _Pending = ADDPInitSyncType.CONNECT;
            int ret = _Server.Start_Connect(peer.Guid.ToString());
            if (ret != 0)
            {
                Log.WriteLog(LOGTAG, Level.INFO, MethodBase.GetCurrentMethod().Name + ", Start_Connect returns " + ret);
                Answer(ret == ADDPServerDef.ERROR_STATE ? ADDPInitSyncStatus.BUSY : ADDPInitSyncStatus.FAIL, 0);
            }
        }

        /// <summary>Asks the device of the open session to ready one kind of data (INITSYNC).</summary>
        public void InitSync(ADDPPeer peer, ADDPInitSyncContentType type)
        {
            _SessionPeer = peer;
            _Pending = ADDPInitSyncType.INITSYNC;
            int ret = _Server.Init_Sync(peer.Guid.ToString(), (int)type);
            if (ret != 0)
            {
                Log.WriteLog(LOGTAG, Level.INFO, MethodBase.GetCurrentMethod().Name + ", Init_Sync returns " + ret);
                Answer(ADDPInitSyncStatus.FAIL, 0);
            }
        }

        /// <summary>Ends the open session; a request still waiting is answered as cancelled.</summary>
        public void InterruptInitsync()
        {
            _Server.Interrupt_InitSync();
        }

        /// <summary>Tells the device of the last sync request that this PC has no profile for it.</summary>
        public void UnknownClientTriggerSync()
        {
            _Server.UnknownClientTriggerSync();
        }

        /// <summary>Asks the device to delete this PC's profile; ProfileDeleteDone tells the answer.</summary>
        public void DeleteProfile(string guid)
        {
            _DeletingGuid = guid;
            if (_Server.ProfileDelete(guid) != 0)
            {
                DeleteDone(ADDPProfileDeleteDoneStatus.FAILED);
            }
        }

        /// <summary>
        /// Over ADDP the pairing is the device's record of this PC's profile: the device is kept
        /// among the paired ones, and ProfileSentDone says whether it is.
        /// </summary>
        public void SendProfile(string guid, byte[] data)
        {
            ADDPPeer peer = FindPeer(guid);
            bool sent = _Server.isExist(guid, true) || (peer != null && _Server.InsertRD(guid, peer.GetName(), true));
            Raise(ProfileSentDone, new PeerEventArgs(peer, sent));
        }

        /// <summary>Forgets the device's pairing.</summary>
        public void DeletePairing(string guid)
        {
            _Server.DeleteRD(guid, true);
            ADDPPeer peer = FindPeer(guid);
            if (peer != null)
            {
                peer.Paired = Paired.NO;
            }
        }

        private ADDPPeer[] Peers()
        {
            lock (_Peers)
            {
                return (ADDPPeer[])_Peers.ToArray(typeof(ADDPPeer));
            }
        }

        private ADDPPeer FindPeer(string guid)
        {
            foreach (ADDPPeer peer in Peers())
            {
                if (peer.Guid.ToString() == guid)
                {
                    return peer;
                }
            }
            return null;
        }

        private void Raise(EventHandler handler, EventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void Answer(ADDPInitSyncStatus status, int errorCode)
        {
            ADDPInitSyncType type = _Pending;
            _Pending = ADDPInitSyncType.UNDEFINED;
            Raise(InitSyncDone, new ADDPInitSyncEventArgs(_SessionPeer, type, status, errorCode));
        }

        private void DeleteDone(ADDPProfileDeleteDoneStatus status)
        {
            ADDPPeer peer = FindPeer(_DeletingGuid);
            _DeletingGuid = null;
            Raise(ProfileDeleteDone, new ADDPProfileDeleteDoneEventArgs(peer, status));
        }

        /// <summary>The device of an event's record: the one known by its GUID, brought up to date.</summary>
        private ADDPPeer PeerOf(IntPtr lParam)
        {
            RDInfo info = (RDInfo)Marshal.PtrToStructure(lParam, typeof(RDInfo));
            string name = string.IsNullOrEmpty(info.UserName) ? info.PCName : info.UserName;
            ADDPPeer peer = new ADDPPeer(name, info.PCName, info.DeviceGuid, info.IPAddr, (PeerType)info.DevType, info.DevInfo, info.OSVer, info.State == 1 ? Paired.YES : Paired.NO);
            ADDPPeer known = FindPeer(info.DeviceGuid.ToString());
            if (known == null)
            {
                lock (_Peers)
                {
                    _Peers.Add(peer);
                }
                return peer;
            }
            known.Copy(peer);
            return known;
        }

        /// <summary>Turns one message of the server into the manager's events.</summary>
        private void OnServerMessage(int msg, int wParam, IntPtr lParam)
        {
            switch (msg)
            {
                case ADDPServerDef.EV_ADDP:
                    OnDeviceEvent(wParam, lParam);
                    break;
                case ADDPServerDef.EV_ERROR:
                    if (_Pending != ADDPInitSyncType.UNDEFINED)
                    {
                        Answer(wParam == (int)ADDPServerDef.ERR_CANCEL ? ADDPInitSyncStatus.CANCEL : ADDPInitSyncStatus.FAIL, 0);
                    }
                    break;
                case ADDPServerDef.EV_PROFDELCOMPLETE:
                    PeerOf(lParam);
                    DeleteDone(ADDPProfileDeleteDoneStatus.SUCCESS);
                    break;
                case ADDPServerDef.EV_PROFERROR:
                    if (wParam == ADDPServerDef.EV_PROF_DEL)
                    {
                        DeleteDone(lParam.ToInt32() == ADDPServerDef.ERROR_NOTEXIST ? ADDPProfileDeleteDoneStatus.NOT_FOUND_ERROR : ADDPProfileDeleteDoneStatus.FAILED);
                    }
                    break;
                case ADDPServerDef.EV_PROFDEL:
                    // The device deleted this PC's profile; the profile managers delete theirs.
                    Raise(ProfileDeleted, new PeerEventArgs(PeerOf(lParam)));
                    _Server.ReplyProfileDeleted();
                    break;
            }
        }

        private void OnDeviceEvent(int status, IntPtr lParam)
        {
            switch (status)
            {
                case ADDPServerDef.EV_NEWRD:
                case ADDPServerDef.EV_RDALIVE:
                    {
                        RDInfo info = (RDInfo)Marshal.PtrToStructure(lParam, typeof(RDInfo));
                        ADDPPeer peer = PeerOf(lParam);
                        if (info.bKeepAlive)
                        {
                            if (_IsDiscovering)
                            {
                                Raise(PeerFound, new PeerEventArgs(peer));
                            }
                            if (peer.Paired == Paired.YES)
                            {
                                Raise(PeerConnected, new PeerEventArgs(peer));
                            }
                        }
                        else
                        {
                            Raise(PeerDisappeared, new PeerEventArgs(peer));
                            Raise(PeerDisconnected, new PeerEventArgs(peer));
                        }
                    }
                    break;
                case ADDPServerDef.EV_PAIRSUCC:
                case ADDPServerDef.EV_PAIRFAIL:
                case ADDPServerDef.EV_TIMEOUT:
                case ADDPServerDef.EV_PAIRCANCEL:
                    PeerOf(lParam);
                    _PairingResult = status;
                    if (_PairingDialog != null)
                    {
                        _PairingDialog.DialogResult = status == ADDPServerDef.EV_PAIRSUCC ? DialogResult.OK : DialogResult.Abort;
                    }
                    break;
                case ADDPServerDef.EV_CONNECTSUCC:
                    _SessionPeer = PeerOf(lParam);
                    Answer(ADDPInitSyncStatus.SUCCESS, 0);
                    break;
                case ADDPServerDef.EV_CNCT_BUSY:
                    Answer(lParam.ToInt32() == (int)ADDPServerDef.ERR_UNPAIRED ? ADDPInitSyncStatus.UNPAIRED : ADDPInitSyncStatus.BUSY, 0);
                    break;
                case ADDPServerDef.EV_INITSYNCSUCC:
                    Answer(ADDPInitSyncStatus.SUCCESS, 0);
                    break;
                case ADDPServerDef.EV_INITSYNCFAIL:
                    Answer(ADDPInitSyncStatus.FAIL, lParam.ToInt32());
                    break;
                case ADDPServerDef.EV_CLIENTSYNC:
                    Raise(ClientTriggerSync, new PeerEventArgs(PeerOf(lParam)));
                    break;
            }
        }

        /// <summary>The window that the server's messages come to.</summary>
        private class MessageWindow : NativeWindow
        {
            private readonly ADDPPeerManager _Manager;

            public MessageWindow(ADDPPeerManager manager)
            {
                _Manager = manager;
                CreateHandle(new CreateParams { Caption = LOGTAG });
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg >= ADDPServerDef.EV_ADDP && m.Msg <= ADDPServerDef.EV_ERROR)
                {
                    try
                    {
                        _Manager.OnServerMessage(m.Msg, m.WParam.ToInt32(), m.LParam);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LOGTAG, Level.ERROR, "message " + m.Msg + ": " + ex);
                    }
                    return;
                }
                base.WndProc(ref m);
            }
        }
    }
}
