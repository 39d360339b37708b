/*
 * Handles the Android peers that the WiFi (ADDP) and USB peer managers report, and ties each one
 * to an AndroidProfile through its GUID string. When a peer is added, it is checked and given
 * device properties, and then ShowConfigurationUI runs. That method either builds a new profile
 * with default settings, stores it, sends it to the device and adds it to _Profiles, or binds the
 * peer to the profile that already exists. The connect and disconnect handlers update a profile's
 * AddpPeer and UsbPeer, which together decide whether it stays connected. They raise
 * NotifyProfileChanged only when the connected state flips. When the device asks for a sync, a
 * task is queued if no task in ProfileTaskQueue is waiting, syncing or backing up; otherwise the
 * device is told the PC is busy.
 */
using System;
using Utilities;
using Plugin;
using System.Reflection;
using System.Collections.Generic;
using ProfileInfoStoreNS;
using System.Windows.Forms;
using SyncCapability;
using AndroidUI;
using Microsoft.Synchronization;
using System.Threading;

namespace Android
{
    public partial class AndroidProfileManager : ProfileManager
    {
        #region wifi
        /// <summary>
        /// The WiFi peer is logged and dropped unless it is an Android ADDP peer with an IP, a GUID
        /// and a phone or camera type. A peer that passes goes to ShowConfigurationUI with
        /// properties built from this PC's ADDP GUID and the peer's IP.
        /// </summary>
        private void _PeerAddedWiFi(object sender, EventArgs e)
        {
            // Both casts are hard casts, so they throw InvalidCastException unless the event
            // carries PeerEventArgs whose peer is an ADDPPeer.
            PeerEventArgs args = (PeerEventArgs)e;
            ADDP.ADDPPeer peer = (ADDP.ADDPPeer)args.peer;

            if (peer.OSType != ADDP.OSType.Android)
            {
                Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", OSType is not android:" + peer.OSType.ToString("G"));
                return;
            }

            if (String.IsNullOrEmpty(peer.Ip))
            {
                Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", ip is empty");
                return;
            }

            // must be ADDP Android native
            if (String.IsNullOrEmpty(peer.Guid.ToString()))
            {
                Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", guid is empty");
                return;
            }

            // the type of Android native is phone
            if ((PeerType.Phone != peer.Type) && (PeerType.Camera != peer.Type))
            {
                Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", type is not phone:" + peer.Type.ToString("G"));
                return;
            }

            // AlririoPIM maps to "1" and Outlook to "2". Any other PIM leaves the id empty.
            string eventId = string.Empty;
            switch (GlobalSetting.PIMApplication)
            {
                case "AlririoPIM":
                    eventId = "1";
                    break;
                case "Outlook":
                    eventId = "2";
                    break;
            }

            string deviceProperties = string.Empty;
            // If the ADDP manager singleton is null, deviceProperties stays empty, and the
            // configuration UI is still shown with that empty string.
            ADDP.ADDPPeerManager pm = ADDP.ADDPPeerManager.GetInstance();
            if (pm != null)
            {
                deviceProperties = AndroidProfile.ConstructDeviceProperties(Connection.WiFi, pm.GUID, peer.Ip, eventId);
            }

            // The GUID is turned into a string because ShowConfigurationUI matches it against each
            // profile's GetGUID() with ordinal string equality.
            this.ShowConfigurationUI(peer.Guid.ToString(), peer.GetName(), Connection.WiFi, args.peer, deviceProperties);
        }


        /// <summary>
        /// This is the USB counterpart of the WiFi handler. It needs a COM port and a GUID, and it
        /// builds the device properties from the USB manager's GUID and the COM port where WiFi
        /// uses the IP.
        /// </summary>
        private void _PeerAddedUSB(object sender, EventArgs e)
        {
            PeerEventArgs args = (PeerEventArgs)e;
            USBAndroid.USBPeer peer = (USBAndroid.USBPeer)args.peer;

            if (string.IsNullOrEmpty(peer.ComPort))
            {
                Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", ComPort is empty");
                return;
            }

            if (string.IsNullOrEmpty(peer.Guid))
            {
                Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", guid is empty");
                return;
            }

            string eventId = string.Empty;
            // This is the same PIM mapping as the WiFi handler, so the two switches must be kept
            // in step.
            switch (GlobalSetting.PIMApplication)
            {
                case "AlririoPIM":
                    eventId = "1";
                    break;
                case "Outlook":
                    eventId = "2";
                    break;
            }

            string deviceProperties = string.Empty;
            USBAndroid.USBPeerManager pm = USBAndroid.USBPeerManager.GetInstance();
            if (pm != null)
            {
                deviceProperties = AndroidProfile.ConstructDeviceProperties(Connection.USB, pm.GUID, peer.ComPort, eventId);
            }

            // The USB peer's Guid is already a string, and its name comes from Name rather than
            // GetName().
            this.ShowConfigurationUI(peer.Guid, peer.Name, Connection.USB, args.peer, deviceProperties);
        }

        /// <summary>
        /// A new GUID produces a profile with default settings. That profile is saved to the
        /// profile store, sent to the device, added to _Profiles and announced through
        /// ProfileAdded. A known GUID only rebinds the peer for this connection and marks the
        /// profile connected.
        /// </summary>
        protected void ShowConfigurationUI(string strPeerGUID, string strPeerName, Connection connection, Peer peer, string strDeviceProperties)
        {
            AndroidProfileUI profileUI = null;
            AndroidProfile profile = null;

            // check if this device exists or not
            bool bFirstTimeAdd = true;
            // The first profile whose GUID string is equal, compared ordinally and
            // case-sensitively, is taken. An empty _Profiles leaves bFirstTimeAdd true.
            foreach (AndroidProfile p in _Profiles)
            {
                if (p.GetGUID() == strPeerGUID)
                {
                    profile = p;
                    bFirstTimeAdd = false;
                    break;
                }
            }
            if (bFirstTimeAdd)
            {
                // MessageBox.Show is modal, so the calling event thread waits here until the user
                // closes the box, before any profile exists.
                System.Windows.Forms.MessageBox.Show(StringTable.ADDP_ADDPPeerManager_DeviceAdded, StringTable.ADDP_ADDPPeerManager_AddDevice, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // One pair of surrounding quotes is stripped. For example, a name of 7 characters with
            // quotes at both ends loses the first one through Substring(1) and then the last one
            // through Remove(5).
            if (strPeerName.StartsWith("\"") && strPeerName.EndsWith("\""))
            {
                strPeerName = strPeerName.Substring(1);
                strPeerName = strPeerName.Remove(strPeerName.Length - 1);
            }

            /* Check device capability */
            string strDeviceName = null;
            // The device name is read only from the two known peer types. For any other peer it
            // stays null and the capability block below logs nothing.
            if (peer is ADDP.ADDPPeer)
            {
                strDeviceName = ((ADDP.ADDPPeer)peer).DeviceName;
            }
            else if (peer is USBAndroid.USBPeer)
            {
                strDeviceName = ((USBAndroid.USBPeer)peer).DeviceName;
            }

            // The capability lookups here only feed the log. The defaults set below do not use
            // them.
            if ((peer is ADDP.ADDPPeer) || (peer is USBAndroid.USBPeer))
            {
                if (!string.IsNullOrEmpty(strDeviceName))
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", " + strDeviceName + " can sync contacts? " + CapabilityDatabase.IsSyncContactsSupport(strDeviceName));
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", " + strDeviceName + " can sync calendar? " + CapabilityDatabase.IsSyncCalendarSupport(strDeviceName));
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", " + strDeviceName + " can sync file? " + CapabilityDatabase.IsSyncFileSupport(strDeviceName));
                }
                else
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", no device name, support sync all");
                }
            }

            /* Create and Show Configuration UI*/
            if (bFirstTimeAdd)
            {
                // The UI is created first so the profile can be built around it, and then
                // SetProfile links it back. Both must be in place before the defaults are written
                // through profile.ProfileUI.
                profileUI = _profileUIManager.CreatProfileUI(strPeerGUID, strPeerName);
                profile = new AndroidProfile(this, profileUI);
                profileUI.SetProfile(profile);
                profile.SetConnectionStatus(true);

                Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", new profile connectted by " + peer);

                // default is none
                profile.ProfileUI.Schedule = ProfileInfo.ScheduleSync.None;

                // default sync data type
                profile.ProfileUI.SyncItems = ProfileInfo.SyncItemType.NONE;

                bool bPIMIsInstalled = ApplicationChecker.IsPIMInstalled();
                if (bPIMIsInstalled)
                {
                    profile.ProfileUI.SyncItems |= ProfileInfo.SyncItemType.CONTACT; 
                }
                else
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", IsPIMInstalled() is false so not sync Contacts at default");
                }

                // default folder sync pair
                ProfileInfo.FolderPair syncFilePair = AndroidProfileConfigurationPanel.GetDefaultSyncFileInfo(strPeerName);
                // The default pair keeps its local side from the configuration panel, but its
                // remote destination is replaced with DEFAULT_REMOTE_FOLDER_PATH_EVRELIN.
                syncFilePair.DestinationPath = AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_EVRELIN;

                // The list is emptied before the Add, so the new profile ends up with exactly one
                // sync folder pair, whatever CreatProfileUI put there.
                if (profile.ProfileUI.SyncFolderPairs.Count > 0)
                {
                    profile.ProfileUI.SyncFolderPairs.RemoveRange(0, profile.ProfileUI.SyncFolderPairs.Count);
                }
                profile.ProfileUI.SyncFolderPairs.Add(syncFilePair);

                // default backup items
                profile.ProfileUI.BackupItems = ProfileInfo.BackupItemType.NONE;
                // default folder backup pair
                ProfileInfo.FolderPair backupFilePair = AndroidProfileConfigurationPanel.GetDefaultBackupFileInfo(strPeerName);
                // The backup pair's source is set to "Camera files" and the pair is appended to
                // the current list, while BackupItems stays NONE.
                backupFilePair.SourcePath = "Camera files";
                profile.ProfileUI.BackupFolderPairs.Add(backupFilePair);

                // create profile info based on current settings
                ProfileInfoStoreNS.ProfileInfo profileInfo = AndroidProfileUI.ConvertToProfileInfo(profile.ProfileUI);
                // A null conversion throws before the store, the device or _Profiles are touched,
                // so the profile is neither saved nor listed.
                if (profileInfo == null)
                {
                    throw new Exception("Cannot convert the Android Profile to Profile info!");
                }
                // The profile info is stored and the store is written to disk before the profile
                // goes to the device.
                _profileStore.SetProfileInfo(profileInfo);
                _profileStore.SaveProfileInfoStore();

                // USB and ADB both take the USB path, so for either connection the peer must be a
                // USBPeer or the cast throws. The peer and the profile are then linked both ways.
                if ((connection == Connection.USB) || (connection == Connection.ADB))
                {
                    profile.UsbPeer = (USBAndroid.USBPeer)peer;
                    profile.UsbPeer.Profile = profile;

                    // thSendProfile receives the profile on a background thread, so this handler
                    // does not wait for the transfer. If the STA apartment cannot be set, that is
                    // only logged and the thread starts anyway.
                    Thread profileThread = new Thread(new ParameterizedThreadStart(thSendProfile));
                    profileThread.IsBackground = true;
                    if (!profileThread.TrySetApartmentState(ApartmentState.STA))
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", failed to run thSendProfile as STA");
                    }
                    profileThread.Start(profile);

                }
                else if (connection == Connection.WiFi)
                {
                    profile.AddpPeer = (ADDP.ADDPPeer)peer;

                    ADDP.ADDPPeerManager addpPeerManager = ADDP.ADDPPeerManager.GetInstance();
                    // Over WiFi the profile is sent from this thread through the ADDP manager
                    // singleton, addressed by the profile's GUID and with an empty byte array.
                    addpPeerManager.SendProfile(profile.GetGUID(), new byte[0]);
                }

                // The profile joins _Profiles only after it is stored and sent. Until then the
                // connect, disconnect and trigger handlers, which search that list, cannot find
                // it.
                _Profiles.Add(profile);

                if (ProfileAdded != null)
                {
                    // The event carries the new UI. The null check skips it when nobody has
                    // subscribed.
                    ProfileAdded(this, new ProfileUIEventArgs(profileUI));
                }
            }
            else
            {
                // For a known profile, only the peer for this connection is replaced and the other
                // link's peer stays. No ProfileAdded or NotifyProfileChanged is raised on this
                // path.
                Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", existing profile connectted by " + peer);


                if ((connection == Connection.USB) || (connection == Connection.ADB))
                {
                    profile.UsbPeer = (USBAndroid.USBPeer)peer;
                    profile.UsbPeer.Profile = profile;
                    profile.SetConnectionStatus(true);
                }
                else if (connection == Connection.WiFi)
                {
                    profile.AddpPeer = (ADDP.ADDPPeer)peer;
                    profile.SetConnectionStatus(true);
                }
            }
        }
        #endregion

        #region new wifi mocking
        /// <summary>
        /// Every profile with a matching GUID is updated, because the loop has no break. notify is
        /// worked out before SetConnectionStatus(true), so NotifyProfileChanged fires only when a
        /// profile goes from disconnected to connected.
        /// </summary>
        private void _PeerConnectedWiFi(object sender, EventArgs e)
        {
            PeerEventArgs args = (PeerEventArgs)e;
            ADDP.ADDPPeer peer = (ADDP.ADDPPeer)args.peer;

            foreach (AndroidProfile p in _Profiles)
            {
                if (peer.Guid.ToString() == p.GetGUID())
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", profile connectted by " + peer);
                    bool notify = false;
                    if (!p.IsConnected())
                    {
                        notify = true;
                    }
                    p.SetConnectionStatus(true);
                    p.AddpPeer = peer;
                    if ((notify == true) && (NotifyProfileChanged != null))
                    {
                        ProfileUIEventArgs newArgs = new ProfileUIEventArgs(p.ProfileUI);
                        NotifyProfileChanged(this, newArgs);
                    }
                }
            }
        }

        /// <summary>
        /// A profile whose USB peer is still set stays connected. Only when UsbPeer is null is it
        /// marked disconnected, and notify fires only if it was connected before. AddpPeer is
        /// cleared in either case.
        /// </summary>
        private void _PeerDisconnectedWiFi(object sender, EventArgs e)
        {
            PeerEventArgs args = (PeerEventArgs)e;
            ADDP.ADDPPeer peer = (ADDP.ADDPPeer)args.peer;

            // Non-Android peers are ignored here; _PeerConnectedWiFi applies no such check.
            if (peer.OSType != ADDP.OSType.Android)
            {
                return;
            }

            foreach (AndroidProfile p in _Profiles)
            {
                if (peer.Guid.ToString() == p.GetGUID())
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", profile disconnectted by " + peer);
                    bool notify = false;
                    if (p.UsbPeer == null)
                    {
                        if (p.IsConnected())
                        {
                            notify = true;
                        }
                        p.SetConnectionStatus(false);
                    }

                    p.AddpPeer = null;

                    if ((notify == true) && (NotifyProfileChanged != null))
                    {
                        ProfileUIEventArgs newArgs = new ProfileUIEventArgs(p.ProfileUI);
                        NotifyProfileChanged(this, newArgs);
                    }
                }
            }
        }

        /// <summary>
        /// This matches the WiFi connect handler, and it also sets the peer's Profile
        /// back-reference so the USB peer and the profile point at each other.
        /// </summary>
        private void _PeerConnectedUSB(object sender, EventArgs e)
        {
            PeerEventArgs args = (PeerEventArgs)e;
            USBAndroid.USBPeer peer = (USBAndroid.USBPeer)args.peer;

            foreach (AndroidProfile p in _Profiles)
            {
                if (peer.Guid == p.GetGUID())
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", profile connectted by " + peer);
                    bool notify = false;
                    if (!p.IsConnected())
                    {
                        notify = true;
                    }
                    p.SetConnectionStatus(true);
                    p.UsbPeer = peer;
                    p.UsbPeer.Profile = p;
                    if ((notify == true) && (NotifyProfileChanged != null))
                    {
                        ProfileUIEventArgs newArgs = new ProfileUIEventArgs(p.ProfileUI);
                        NotifyProfileChanged(this, newArgs);
                    }
                }
            }
        }

        /// <summary>
        /// This mirrors the WiFi disconnect: the profile stays connected while AddpPeer is set. A
        /// sync in the SYNCING stage is cancelled with CancelByConnectionDisconnect whether or not
        /// WiFi remains.
        /// </summary>
        private void _PeerDisconnectedUSB(object sender, EventArgs e)
        {
            PeerEventArgs args = (PeerEventArgs)e;
            USBAndroid.USBPeer peer = (USBAndroid.USBPeer)args.peer;

            foreach (AndroidProfile p in _Profiles)
            {
                if (peer.Guid == p.GetGUID())
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", profile disconnectted by " + peer);
                    bool notify = false;
                    if (p.AddpPeer == null)
                    {
                        if (p.IsConnected())
                        {
                            notify = true;
                        }
                        p.SetConnectionStatus(false);
                    }

                    if (p.SyncStage == SyncStage.SYNCING)
                    {
                        CancelSync(p, SyncCanceller.CancelByConnectionDisconnect);
                    }

                    // The back-reference on the peer is cleared before the profile drops the peer,
                    // so the USB peer no longer points at this profile.
                    if (p.UsbPeer != null)
                    {
                        p.UsbPeer.Profile = null;
                        p.UsbPeer = null;
                    }

                    if ((notify == true) && (NotifyProfileChanged != null))
                    {
                        ProfileUIEventArgs newArgs = new ProfileUIEventArgs(p.ProfileUI);
                        NotifyProfileChanged(this, newArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a sync that the device asks for over WiFi. An unknown device gets
        /// UnknownClientTriggerSync, and a profile already past stage NONE gets no answer. If the
        /// queue is free, the profile is connected and a task is queued; if not, the profile is
        /// marked INIT_BUSY and handed to thConnect.
        /// </summary>
        private void _ClientTriggerSyncWiFi(object sender, EventArgs e)
        {
            PeerEventArgs args = e as PeerEventArgs;
            ADDP.ADDPPeerManager _addpPeerManager;

            if (sender is ADDP.ADDPPeerManager)
            {
                ADDP.ADDPPeer remotePeer = args.peer as ADDP.ADDPPeer;
                if (remotePeer.OSType != ADDP.OSType.Android)
                {
                    return;
                }

                Console.WriteLine(MethodInfo.GetCurrentMethod().Name + ", andorid os");

                // The scan stops at the first task that is waiting, syncing or backing up. An
                // empty queue leaves IsCompleteTasks true.
                bool IsCompleteTasks = true;
                ProfileTaskQueue profileTaskQ = ProfileTaskQueue.GetInstance();
                foreach (ProfileTask t in profileTaskQ.Tasks)
                {
                    if ((t.Status == ProfileTaskStatus.WAITING) || (t.Status == ProfileTaskStatus.SYNCING) || (t.Status == ProfileTaskStatus.BACKUPING))
                    {
                        IsCompleteTasks = false;
                        break;
                    }
                }

                // The manager is fetched after the task scan. If it is null, the handler ends
                // without answering the device.
                _addpPeerManager = ADDP.ADDPPeerManager.GetInstance();
                if (_addpPeerManager == null)
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", peer manager is null");
                    return;
                }

                AndroidProfile profile = null;
                foreach (AndroidProfile p in _Profiles)
                {
                    if (p.GetGUID() == remotePeer.Guid.ToString())
                    {
                        profile = p;
                        break;
                    }
                }
                if (profile == null)
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", no existing androidProfile");
                    _addpPeerManager.UnknownClientTriggerSync();
                    return;
                }
                else
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", current sync stage is " + profile.SyncStage.ToString("G"));
                    // A profile in any stage other than NONE ignores the trigger and sends no
                    // reply.
                    if (profile.SyncStage != SyncStage.NONE)
                    {
                        return;
                    }
                }

                if (IsCompleteTasks == true)
                {
                    Console.WriteLine(MethodInfo.GetCurrentMethod().Name + ", Can Sync");
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", Do Sync");
                    profile.SetConnectionStatus(true);
                    profile.AddpPeer = remotePeer;
                    // Any open configuration panel is saved before the task is queued.
                    if (profile.ConfigPanel != null)
                    {
                        profile.ConfigPanel.Save();
                    }

                    // If AddTask returns false, the failure is logged and the handler ends.
                    // Nothing is undone, so the profile stays connected with the new AddpPeer.
                    if (profileTaskQ.AddTask(profile, null, false, true) == false)
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", add androidProfile to TaskQueue failed");
                        return;
                    }
                }
                else
                {
                    Console.WriteLine(MethodInfo.GetCurrentMethod().Name + ", Cannot Sync");

                    if (_addpPeerManager == null)
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + "(Reject Remote Trigger), addp peer manager is null");
                        return;
                    }
                    else
                    {
                        // The handler is removed before it is added, so _peerManager_InitSyncDone
                        // stays subscribed exactly once however often this path runs. Removing a
                        // handler that is not subscribed does nothing.
                        _addpPeerManager.InitSyncDone -= new EventHandler(_peerManager_InitSyncDone);
                        _addpPeerManager.InitSyncDone += new EventHandler(_peerManager_InitSyncDone);
                        profile.SyncStage = SyncStage.INIT_BUSY;
                        // _syncProfile is a single field, so a second busy trigger before
                        // InitSyncDone replaces the profile stored here.
                        _syncProfile = profile;
                    }
                    Thread connectThread = new Thread(new ThreadStart(thConnect));
                    connectThread.IsBackground = true;
                    // Here a failure to set STA ends the handler before thConnect starts, and the
                    // profile keeps the INIT_BUSY stage set above.
                    if (!connectThread.TrySetApartmentState(ApartmentState.STA))
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + " (Reject Remote Trigger), failed to run thConnect as STA");
                        return;
                    }
                    connectThread.Start();
                }
            }
        }

        /// <summary>
        /// A USB trigger from an unknown device is answered with ResponseUnPairedPeer only if the
        /// peer is not paired, and any exception from that call is logged with its inner exception.
        /// A known device has its panel saved, and the rest runs on a background thread.
        /// </summary>
        private void _ClientTriggerSyncUSB(object sender, EventArgs e)
        {
            PeerEventArgs args = e as PeerEventArgs;

            if (sender is USBAndroid.USBPeerManager)
            {
                USBAndroid.USBPeer peer = args.peer as USBAndroid.USBPeer;
                AndroidProfile profile = null;
                foreach (AndroidProfile p in _Profiles)
                {
                    if (p.GetGUID() == peer.Guid.ToString())
                    {
                        profile = p;
                        break;

                    }
                }
                if (profile == null)
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", no existing androidProfile");
                    // A paired peer that has no profile here is only logged and gets no response.
                    if (peer.Paired != Paired.Paired)
                    {
                        USBAndroid.USBPeerManager p = sender as USBAndroid.USBPeerManager;
                        try
                        {
                            peer.ResponseUnPairedPeer(p.GUID);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name
                                + ", USB ResponseUnPairedPeer with GUID: " + p.GUID
                                + ", has Exception: " + ex.Message
                                + "\r\nStackTrace: " + ex.StackTrace
                                + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                                + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                        }
                    }
                    return;
                }
                if (profile.ConfigPanel != null)
                {
                    profile.ConfigPanel.Save();
                }
                Thread clientTriggerSyncThread = new Thread(new ParameterizedThreadStart(thClientTriggerSyncUSB));
                clientTriggerSyncThread.IsBackground = true;
                if (!clientTriggerSyncThread.TrySetApartmentState(ApartmentState.STA))
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", failed to run thClientTriggerSyncUSB as STA");
                }
                clientTriggerSyncThread.Start(peer);
            }
        }

        /// <summary>
        /// Runs on the thread started by _ClientTriggerSyncUSB. It checks the task queue, looks the
        /// profile up again by GUID, and then either queues a sync or tells the device the PC is
        /// busy. Here an unknown peer always gets ResponseUnPairedPeer, whatever its paired state.
        /// </summary>
        private void thClientTriggerSyncUSB(Object obj)
        {
            // A null argument or one that is not a USBPeer ends the thread silently.
            if ((obj == null) || !(obj is USBAndroid.USBPeer))
                return;

            USBAndroid.USBPeer peer = obj as USBAndroid.USBPeer;
            bool IsCompleteTasks = true;
            ProfileTaskQueue profileTaskQ = ProfileTaskQueue.GetInstance();
            foreach (ProfileTask t in profileTaskQ.Tasks)
            {
                if ((t.Status == ProfileTaskStatus.WAITING) || (t.Status == ProfileTaskStatus.SYNCING) || (t.Status == ProfileTaskStatus.BACKUPING))
                {
                    IsCompleteTasks = false;
                    break;
                }
            }
            {
                USBAndroid.USBPeerManager _peerManager = USBAndroid.USBPeerManager.GetInstance();
                if (_peerManager == null)
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", peer manager is null");
                    return;
                }

                AndroidProfile profile = null;
                foreach (AndroidProfile p in _Profiles)
                {
                    if (p.GetGUID() == peer.Guid.ToString())
                    {
                        profile = p;
                        break;
                    }
                }
                if (profile == null)
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", no existing androidProfile");
                    try
                    {
                        peer.ResponseUnPairedPeer(_peerManager.GUID);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name
                            + ", USB ResponseUnPairedPeer with GUID: " + _peerManager.GUID
                            + ", has Exception: " + ex.Message
                            + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                    }
                    return;
                }
                else
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", current sync stage is " + profile.SyncStage.ToString("G"));
                    // As on WiFi, a profile already past stage NONE gets no reply.
                    if (profile.SyncStage != SyncStage.NONE)
                    {
                        return;
                    }
                }

                if (IsCompleteTasks == true)
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", Can Sync");
                    // The profile is connected and linked both ways with this peer before AddTask,
                    // so the queued task finds the USB peer on the profile.
                    profile.SetConnectionStatus(true);
                    profile.UsbPeer = peer;
                    profile.UsbPeer.Profile = profile;

                    if (profileTaskQ.AddTask(profile, null, false, true) == false)
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", add androidProfile to TaskQueue failed");
                        return;
                    }
                }
                else
                {
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", Cannot Sync");

                    if (_peerManager == null)
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + "(Reject Remote Trigger), usb peer manager is null");
                        return;
                    }

                    /* For AUSBAD decoupling sync data with connection ++ */
                    int i32Code = 0;
                    string strPeerGUID = _peerManager.GUID;
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", usb Connect request");
                    // On this path the calls go through profile.UsbPeer, the peer bound to the
                    // profile earlier, rather than the peer passed to this thread.
                    if (!profile.UsbPeer.Connect(strPeerGUID, ref i32Code))
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + "(Reject Remote Trigger), connect failed");
                    }

                    int result = 0;

                    // Send Busy not Not Support
                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", usb init sync: " + (ADDP.ADDPInitSyncContentType.SYNC_BUSY).ToString("G"));
                    if (!profile.UsbPeer.InitSync(strPeerGUID, (int)ADDP.ADDPInitSyncContentType.SYNC_BUSY, ref result))
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + "(Reject Remote Trigger), init sync busy failed");
                    }

                    Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + ", usb init sync: " + (ADDP.ADDPInitSyncContentType.INIT_FINISH).ToString("G"));
                    if (!profile.UsbPeer.InitSync(
                        strPeerGUID,
                        (int)ADDP.ADDPInitSyncContentType.INIT_FINISH,
                        ref result))
                    {
                        Log.WriteLog("Android", Level.Info, MethodInfo.GetCurrentMethod().Name + "(Reject Remote Trigger), init finish failed");
                    }
                    /* For AUSBAD decoupling sync data with connection -- */
                }
            }
        }
        #endregion
    }
}
