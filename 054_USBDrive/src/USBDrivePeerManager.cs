/*
 * Turns local drives into sync peers and reports them through events. A drive counts if it is
 * removable, network, or fixed with a USB disk interface according to WMI, but removable drives
 * found in the capability database are excluded. Three sources share one path: StartDiscover scans
 * every drive, the DriveDetector arrival and removal callbacks handle one drive at a time, and a
 * background WMI watcher rechecks the readiness of tracked removable drives and replays the
 * arrival or removal handlers. _Peers, locked on its SyncRoot, removes duplicates by drive root
 * while discovery is on. _DriveStatusTable, locked on itself, holds the last known readiness of
 * each tracked drive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.ComponentModel;
using System.Security;
using System.Reflection;
using UsbEject.Library;
using Plugin;
using Utilities;
using SyncCapability;
using Dolinay;

namespace USBDrive
{
    public class USBDrivePeerManager : PeerManager, IConnectablePeerManager
    {
        public event EventHandler PeerFound;
        public event EventHandler PeerDisappeared;
        public event EventHandler PeerAdded;
        public event EventHandler PeerConnected;
        public event EventHandler PeerDisconnected;

        /// <summary>
        /// Signature of IsUSB_WMI, so IsDriveSupport can call it through BeginInvoke and EndInvoke.
        /// </summary>
        public delegate bool DelegateGetDrives(string drive);

        private Dolinay.DriveDetector driveDetector;    //  Create a new DriveDetector instance

        /// <summary>
        /// Written under the _Peers lock by StartDiscover and StopDiscover, but read without it.
        /// While it is false, drives are neither recorded in _Peers nor filtered as duplicates.
        /// </summary>
        private bool _IsDiscovering = false;

        /// <summary>
        /// Holds USBDrivePeer objects only, and IsPeerExist tells them apart by their Drive string.
        /// </summary>
        public ArrayList _Peers;

        // dictionary of drive status. This is for MonitorWMIDriveStatus()
        private Dictionary<string, bool> _DriveStatusTable;


        // Listen to WMI__InstanceModificationEvent event
        BackgroundWorker _bwMEWatcher = null;

        /// <summary>
        /// Wires the DriveDetector callbacks and starts the WMI watcher at once, so readiness
        /// monitoring runs from construction whether or not discovery is on.
        /// </summary>
        public USBDrivePeerManager()
        {
            //  Create a new DriveDetector instance
            driveDetector = new Dolinay.DriveDetector();

            //  Register event handler for the DeviceArrived and DeviceRemoved events
            // fire at explorer start program cannot receive the event 
            driveDetector.DeviceArrived += new Dolinay.DriveDetectorEventHandler(OnDriveArrived);
            driveDetector.DeviceRemoved += new Dolinay.DriveDetectorEventHandler(OnDriveRemoved);

            _Peers = new ArrayList();
            _DriveStatusTable = new Dictionary<string, bool>();

            // monitor drive status changed if OnDeviceArrived, OnDeviceRemove can't receive the event
            // ex. fire at explorer starts program.
            _bwMEWatcher = new BackgroundWorker();
            _bwMEWatcher.WorkerSupportsCancellation = true;
            _bwMEWatcher.DoWork += new DoWorkEventHandler(_bwMEWatcher_DoWork);
            // DoWork runs on a thread-pool thread, so the handlers it calls, and the events they
            // raise, can fire off the caller's thread.
            _bwMEWatcher.RunWorkerAsync();
        }

        ~USBDrivePeerManager()
        {
            if (_bwMEWatcher != null)
            {
                // CancelAsync only sets CancellationPending. The worker sees it only after
                // WaitForNextEvent returns, which means after the next disk-drive modification
                // event.
                _bwMEWatcher.CancelAsync();
                _bwMEWatcher = null;
            }
        }

        public string GetConnectionInterface()
        {
            return "USBDrive";
        }

        public void StartDiscover()
        {
            try
            {
                // Clearing _Peers here resets duplicate tracking, so every supported drive present
                // now is reported again.
                lock (_Peers.SyncRoot)
                {
                    _IsDiscovering = true;
                    _Peers.Clear();
                }

                DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

                foreach (DriveInfo drive in drives)
                {
                    if (IsDriveSupport(drive))
                    {
                        string strName;
                        // A label "DATA" on "E:\" gives "DATA (E:\)". With a null label this
                        // branch gives " (E:\)" with a leading space, while OnDriveArrived gives
                        // "(E:\)".
                        if (drive.VolumeLabel == null)
                            strName = " (" + drive.Name + ")";
                        else
                            strName = drive.VolumeLabel + " (" + drive.Name + ")";

                        USBDrivePeer p = new USBDrivePeer(this);
                        p.Type = drive.DriveType;
                        p.SetName(strName);
                        p.Drive = drive.Name;

                        // With the default toAdd, IsPeerExist records the peer the first time and
                        // returns true on later sightings, which are skipped. When not
                        // discovering, nothing is recorded and PeerFound fires on every scan.
                        if (_IsDiscovering && IsPeerExist(p))
                        {
                            Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", got peer: " + p + " which already exists");
                            continue;
                        }
                        // Only drives that pass the duplicate check get this far, so each recorded
                        // drive leads to at most one PeerFound per scan.
                        Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", got peer: " + p);
                        
                        // Subscribers receive the new peer as the Peer of a PeerEventArgs.
                        if (PeerFound != null)
                        {
                            PeerEventArgs pea = new PeerEventArgs((Peer)p);
                            PeerFound(this, pea);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only turns off recording and filtering. _Peers keeps its entries until the next
        /// StartDiscover clears them.
        /// </summary>
        public void StopDiscover()
        {
            lock (_Peers.SyncRoot)
            {
                _IsDiscovering = false;
            }
        }

        /// <summary>
        /// Raises PeerAdded with AddResult set to true. The peer is not stored in _Peers.
        /// </summary>
        public void AddPeer(Peer peer)
        {
            if (PeerAdded != null)
            {
                PeerEventArgs pea = new PeerEventArgs(peer);
                pea.AddResult = true;
                PeerAdded(this, pea);
            }
        }

        /// <summary>
        /// Reached from DriveDetector with a non-null sender, and from UpdateDriveStatus with a
        /// null sender. e.Drive must match DriveInfo.Name exactly, such as "E:\", or nothing is
        /// reported.
        /// </summary>
        private void OnDriveArrived(object sender, DriveDetectorEventArgs e)
        {
            try
            {
                DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

                foreach (DriveInfo drive in drives)
                {
                    if (drive.Name == e.Drive && IsDriveSupport(drive))
                    {
                        string strName;
                        if (drive.VolumeLabel == null)
                            strName = "(" + drive.Name + ")";
                        else
                            strName = drive.VolumeLabel + " (" + drive.Name + ")";

                        USBDrivePeer p = new USBDrivePeer(this);
                        p.Type = drive.DriveType;
                        p.SetName(strName);
                        p.Drive = drive.Name;

                        if (_IsDiscovering && IsPeerExist(p))
                        {
                            Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", got peer: " + p + " which already exists");
                            continue;
                        }
                        
                        Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", got peer: " + p);
                        // An arriving drive raises PeerFound and then PeerConnected, each with its
                        // own PeerEventArgs.
                        if (PeerFound != null)
                        {
                            PeerEventArgs pea = new PeerEventArgs((Peer)p);
                            PeerFound(this, pea);
                        }

                        if (PeerConnected != null)
                        {
                            PeerEventArgs pea = new PeerEventArgs((Peer)p);
                            PeerConnected(this, pea);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The peer is built from the drive string alone, so its name is just the root, such as
        /// "E:\", and it has no Type.
        /// </summary>
        private void OnDriveRemoved(object sender, DriveDetectorEventArgs e)
        {
            USBDrivePeer p = new USBDrivePeer(this);
            p.SetName(e.Drive);
            p.Drive = e.Drive;

            if (_IsDiscovering)
            {
                // With toAdd false, any entry with the same Drive is dropped from _Peers, so a
                // later arrival of that drive is reported again.
                IsPeerExist(p, false);
            }

            // if drive is removed by OnDeviceRemove,remove drive status
            bool isMonitored;
            lock (_DriveStatusTable)
            {
                isMonitored = _DriveStatusTable.ContainsKey(e.Drive);
            }
            // A non-null sender means the removal came from DriveDetector, so the drive stops
            // being tracked. A removal replayed by UpdateDriveStatus has a null sender and keeps
            // the entry, so the watcher can report the drive when it becomes ready again.
            if (sender != null && isMonitored)
            {
                MonitorWMIDriveStatus(e.Drive, false);
            }

            Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", remove peer: " + p);

            // Both events fire even if the drive was never reported as found.
            if (PeerDisappeared != null)
            {
                PeerEventArgs pea = new PeerEventArgs((Peer)p);
                PeerDisappeared(this, pea);
            }

            if (PeerDisconnected != null)
            {
                PeerEventArgs pea1 = new PeerEventArgs((Peer)p);
                PeerDisconnected(this, pea1);
            }
        }

        /// <summary>
        /// Compares the first two characters, such as "E:", with each volume's LogicalDrive. If
        /// several volumes match, the last one decides the result.
        /// </summary>
        private bool IsUSB(string drive)
        {
            bool result = false;
            VolumeDeviceClass volumeClass = new VolumeDeviceClass();

            foreach (Volume device in volumeClass.Devices)
            {
                if (device.LogicalDrive == drive.Substring(0, 2))
                {
                    result = device.IsUsb;
                }
            }
            return result;
        }

        private bool IsUSB_WMI(string drive)
        {
            bool result = false;

            //Binding between Win32_LogicalDisk and Win32_DiskPartitions
            //Select the properties of the Win32_LogicalDiskToPartition instances where the 
            //Antecedent property of the Win32_LogicalDiskToPartition instances 
            //contains “Win32_DiskPartition.DeviceID=x”, where x is the DeviceID 
            //property value of a Win32_DiskPartition instance.
            ManagementObjectSearcher mosPartitions = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");
            foreach (ManagementObject moPartitions in mosPartitions.Get())
            {
                String Dependent = moPartitions["Dependent"].ToString(); // Dependent -> Win32_LogicalDisk.DeviceID=”C:”
                // For a Dependent ending in DeviceID="E:", the +2 skips the '=' and the opening
                // quote. This gives "E:", then "E:\", in the same form as DriveInfo.Name.
                String driveLetter = Dependent.Substring(Dependent.IndexOf("=") + 2, 2) + "\\";
                if (driveLetter == drive)
                {
                    String Antecedent = moPartitions["Antecedent"].ToString(); // Antecedent -> Win32_DiskPartition.DeviceID=”Disk #0, Partition #0"
                    // All digits after "Disk #" up to the comma are taken. For Disk #1, Partition #0
                    // this gives "1".
                    String AntecedentDiskID = Antecedent.Substring(Antecedent.IndexOf("Disk #") + 6).Split(',')[0].Trim();
                    //Binding between Win32_DiskDrive and Win32_DiskPartitions
                    //ASSOCIATORS OF {Win32_DiskDrive.DeviceID=x} WHERE 
                    //ResultClass = Win32_DiskPartition"
                    //where x is the DeviceID property value 
                    //of a Win32_DiskDrive instance.
                    mosPartitions = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                    // Looks through every physical disk for the one whose number came from the
                    // partition link.
                    foreach (ManagementObject moPhyDrive in mosPartitions.Get())
                    {
                        //Antecedent -> Win32_DiskPartition.DeviceID=”Disk #”
                        String DeviceID = moPhyDrive["DeviceID"].ToString();  // Win32_DiskDrive.DeviceID=”\\\\.\\PHYSICALDRIVEx”
                        // The disk number must match the end of the DeviceID exactly, such as
                        // \\.\PHYSICALDRIVE1.
                        if (DeviceID.EndsWith("PHYSICALDRIVE" + AntecedentDiskID, StringComparison.OrdinalIgnoreCase))
                        {
                            // result is only ever set to true, so any matching disk reporting
                            // "USB" makes the drive count as USB.
                            if (moPhyDrive["InterfaceType"] != null)
                            {
                                String InterfaceType = moPhyDrive["InterfaceType"].ToString();   // USB, IDE, SCSI, HDC, 1394, SSA, FC, IEEE-1394, Unknown
                                if (InterfaceType == "USB")
                                    result = true;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Worked cases: a ready fixed drive on a USB disk gives true. A ready network drive gives
        /// true. A removable drive found in the capability database gives false before readiness is
        /// checked. A removable drive that is not ready gives false and is queued for monitoring. A
        /// CD-ROM gives false.
        /// </summary>
        private bool IsDriveSupport(DriveInfo drive)
        {
            // get USB with WMI for fixed drives
            // disadvantage: get android usb storage device with WMI sometimes blocks whole service
            bool isUSB = false;
            if (drive.DriveType == DriveType.Fixed)
            {
                DelegateGetDrives del = new DelegateGetDrives(IsUSB_WMI);
                IAsyncResult f = del.BeginInvoke(drive.Name, null, null);   // async for WMI blocks whole service
                // EndInvoke waits for IsUSB_WMI to finish and rethrows any exception it raised, so
                // the caller's catch block handles WMI failures.
                isUSB = del.EndInvoke(f);
            }


            // If it is a removable drive, test if it is Android mass storage device
            if (DriveType.Removable == drive.DriveType)
            {
                // If the lookup throws, the exception is only logged and the drive is treated as
                // not found in the capability database.
                try
                {
                    // The first character of a root such as "E:\" is the drive letter, here 'E'.
                    char[] driveLetter = drive.Name.ToString().ToCharArray();
                    bool isADB = IsAndroidMassStorage(driveLetter[0]);
                    Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", GetParentInstIDByDriveLetter: " + driveLetter[0].ToString() + ", is android mass storage: " + isADB);
                    if (isADB)
                        return false;
                }
                catch (Exception e)
                {
                    Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", exception: " + e.Message);
                }
            }


            if (!drive.IsReady)
            {
                // if it is partition of USB, monitor drive status (may be drive-letter sequence changed)
                if (DriveType.Removable == drive.DriveType)
                {
                    // Stores the drive as not ready, and only if it is absent. Once the drive
                    // turns ready, UpdateDriveStatus replays the arrival for it.
                    MonitorWMIDriveStatus(drive.Name, true);
                }
            }
            else if (isUSB || drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Network)
            {
                return true;
            }

            Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", NOT SUPPORT!! isUSB: " + isUSB + ", drive: " + drive + ", drive type: " + drive.DriveType.ToString("G") + ", drive isReady? " + drive.IsReady);
            return false;
        }

        // check and remove the peer doesn't exist
        private bool IsPeerExist(USBDrivePeer peer, bool toAdd = true)
        {
            // Returns true if a peer with the same Drive is found, and removes it when toAdd is
            // false. Returns false if none is found, after adding the new peer when toAdd is true.
            lock (_Peers.SyncRoot)
            {
                for (int i = 0; i < _Peers.Count; i++)
                {
                    USBDrivePeer pp = _Peers[i] as USBDrivePeer;
                    if (peer.Drive == pp.Drive)
                    {
                        if (!toAdd)
                        {
                            // remove peer
                            _Peers.RemoveAt(i);
                        }
                        return true;
                    }
                }

                // add peer
                if (toAdd)
                    _Peers.Add(peer);
            }

            return false;
        }

        // monitor status of USB partition
        // ex. AUSBDrive detect G:\ and H:\ already exist.
        // 1. switch USB to another USB port (drive-letter sequence changed). Get G:\ , H:\ remove event from OnDriveRemoved (this event will be triggered no matter wherever drive-letter sequence changed). Get H:\  insert event from OnDeviceArrived.
        // 2. USB detected, get G:\ can't get contents inside, H:\ not exists.
        // 3. need to detect periodically if G:\ status is changed to ready
        private void MonitorWMIDriveStatus(string drive, bool isAdded)
        {
            // Adding never overwrites an existing entry, so a drive already marked ready stays
            // ready. Removing an absent drive does nothing.
            lock (_DriveStatusTable)
            {
                if (isAdded)
                {
                    if (!_DriveStatusTable.ContainsKey(drive))
                        _DriveStatusTable[drive] = false;
                }
                else
                {
                    if (_DriveStatusTable.ContainsKey(drive))
                        _DriveStatusTable.Remove(drive);
                }
            }
        }


        /// <summary>
        /// First records the current readiness of every removable drive, overwriting older entries.
        /// Then each Win32_DiskDrive modification event triggers a full readiness recheck, until
        /// cancellation.
        /// </summary>
        private void _bwMEWatcher_DoWork(object sender, DoWorkEventArgs e)
        {
            // initialize status table
            DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (DriveType.Removable == drive.DriveType)
                {
                    lock (_DriveStatusTable)
                    {
                        _DriveStatusTable[drive.Name] = drive.IsReady;
                    }
                }
            }

            // listen to driveStatus changed
            try
            {
                //__InstanceModificationEvent. Generated by providers. These notifications indicate that an instance of a class has been modified. 
                //The event object contains the instance before and after the change.
                WqlEventQuery driveModificationQuery = new WqlEventQuery(
                    "SELECT * FROM __InstanceModificationEvent WITHIN 3 WHERE Targetinstance ISA 'Win32_DiskDrive'");

                ManagementEventWatcher wmiWatcher;

                wmiWatcher = new ManagementEventWatcher(driveModificationQuery);
                Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", Start watcher with query string: " + driveModificationQuery.QueryString);

                // The worker is taken from sender so the loop can check CancellationPending
                // between events.
                BackgroundWorker worker = sender as BackgroundWorker;

                while (!worker.CancellationPending)
                {
                    // Blocks until WMI delivers a modification event. The WITHIN 3 clause sets the
                    // WMI polling interval to 3 seconds.
                    wmiWatcher.WaitForNextEvent();
                    Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", __InstanceModificationEvent event occurred.");

                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    // drive status changed
                    UpdateDriveStatus();
                }

                wmiWatcher.Stop();
            }
            catch (ManagementException excep)
            {
                // Only ManagementException is caught, and it ends the loop, so monitoring stops
                // for the rest of the object's life.
                Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + ", An error occurred while trying to receive an event: " + excep.Message);
            }
        }


        // update the status of the drive
        private void UpdateDriveStatus()
        {
            // Example: "E:\" is stored as false and is now ready. The entry becomes true and the
            // arrival is replayed. If E:\ later stops being ready, the entry becomes false and the
            // removal is replayed.
            DriveInfo[] drives = System.IO.DriveInfo.GetDrives();

            foreach (DriveInfo drive in drives)
            {
                if (IsDriveStatusChanged(drive.Name, drive.IsReady))
                {
                    // debug info
                    StringBuilder debugSB = new StringBuilder();

                    if (drive.IsReady)
                    {
                        lock (_DriveStatusTable)
                        {
                            // The table is updated before the handler runs, so a later event does
                            // not report the same change again.
                            _DriveStatusTable[drive.Name] = true;
                        }
                        debugSB.Append("\r\nlatter: " + drive.Name + " is ready!!!");
                        Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + debugSB.ToString());

                        // report drive arrived
                        DriveDetectorEventArgs et = new DriveDetectorEventArgs();
                        et.Drive = drive.Name;
                        OnDriveArrived(null, et);
                    }
                    else
                    {
                        lock (_DriveStatusTable)
                        {
                            _DriveStatusTable[drive.Name] = false;
                        }
                        debugSB.Append("\r\nlatter: " + drive.Name + " is not ready!!!");
                        Log.WriteLog("USBDrivePeerManager", Level.DEBUG, MethodInfo.GetCurrentMethod().Name + debugSB.ToString());

                        // report drive lost
                        DriveDetectorEventArgs et = new DriveDetectorEventArgs();
                        et.Drive = drive.Name;
                        // The null sender keeps the drive in _DriveStatusTable, so it can be
                        // reported again once it is ready.
                        OnDriveRemoved(null, et);
                    }
                }
            }
        }


        private bool IsDriveStatusChanged(string drive, bool isReady)
        {
            lock (_DriveStatusTable)
            {
                // Drives missing from the table never count as changed, whatever their readiness.
                return _DriveStatusTable.ContainsKey(drive) && _DriveStatusTable[drive] != isReady;
            }
        }

        // test if driveLetter is Android Mass Storage device
        private bool IsAndroidMassStorage(char driveLetter)
        {
            // Finds the parent instance ID of the drive. If the capability database recognises
            // that ID, the drive is treated as Android mass storage, and the returned nickname is
            // ignored.
            string busid = USBServer.USBComm.GetParentInstIDByDriveLetter(driveLetter);
            string nickname = null;

            if (SyncCapability.CapabilityDatabase.IsUsbStorageSupport(busid, out nickname))
            {
                return true;
            }

            return false;
        }
    }
}
