/*
 * Manages sync profiles for USB drives. It builds one profile for each profile UI that the UI
 * manager holds, listens to the USB peer manager for drives being added, connected and
 * disconnected, and runs a folder sync to the drive on a worker thread. Sync stores the caller's
 * profile and callbacks in fields. SyncFunc then runs a FileSyncEngine over each chosen
 * source/destination pair, opens a conflict dialog when needed and repeats the pairs, and reports
 * one final status through the progress callback and the log. CancelSync reads the same engine,
 * dialog and thread fields to stop a running sync. Last sync times and deleted profiles are
 * written to an XML file in a per-user folder, and each drive is matched to its profile by a GUID
 * that the UI manager reads and turns back into a drive letter.
 */
using Plugin;
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Utilities;
using FileSync;
using FileSyncUtil;
using System.Management;
using ProfileInfoStoreNS;
using USBServer;
using System.Reflection;
using UsbEject.Library;
using ManagedNTFSProvider;

namespace USBDrive
{
    /// <summary>
    /// Plugin entry for the USBDrive connection interface. The first instance constructed becomes
    /// the one that GetInstance returns.
    /// </summary>
    public class USBDriveProfileManager : Plugin.ProfileManager
    {
        #region Define event and delegate
        /// <summary>
        /// Raised by _PeerAdded after a new profile has been built and named. The args carry that
        /// profile's UI.
        /// </summary>
        public event EventHandler ProfileAdded
        {
            // Synchronized locks on this instance, so a subscription that runs on one thread and a
            // removal that runs on another cannot lose an update to the shared delegate field.
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._profileAddedHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this._profileAddedHandler -= value;
            }
        }
        /// <summary>
        /// Raised by Delete. The args carry the removed profile's UI, or null when the profile was
        /// not in the list.
        /// </summary>
        public event EventHandler ProfileRemoved
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._profileRemovedHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this._profileRemovedHandler -= value;
            }
        }

        /// <summary>
        /// Raised by _PeerConnected for the matched profile, and by _PeerDisconnected for every
        /// profile.
        /// </summary>
        public event EventHandler NotifyProfileChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this._profileChangedHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this._profileChangedHandler -= value;
            }
        }

        #endregion

        #region Definition
        /// <summary>
        /// Set only by the first constructor call. Later instances leave it unchanged, so
        /// GetInstance keeps returning the first one.
        /// </summary>
        private static Plugin.ProfileManager _Instance;
        /// <summary>
        /// The single interface name that the constructor compares against each peer manager's
        /// GetConnectionInterface to decide which managers to subscribe to.
        /// </summary>
        private string[] _ConnectionInterfaces = { "USBDrive" };
        private USBDriveProfileUIManager _profileUIManager;
        /// <summary>
        /// Holds USBDriveProfile objects in step with the UI manager's profile UI list. Delete and
        /// _PeerAdded change both lists together.
        /// </summary>
        private ArrayList _Profiles;
        /// <summary>
        /// The thread started by the latest Sync call. CancelSync aborts it.
        /// </summary>
        private Thread _SyncThread;
        /// <summary>
        /// The conflict dialog, kept in a field so that CancelSync on another thread can close it
        /// while SyncFunc is blocked in ShowDialog.
        /// </summary>
        private ConflictResolution _ConflictResolutionDlg;
        /// <summary>
        /// Callback from the latest Sync call. It is shared by SyncFunc, _SyncProgress and
        /// CancelSync, and every report is sent only when it is not null.
        /// </summary>
        private ProgressReport _progress_report_func;
        private ConflictHandle _conflict_handle_func;
        private ErrorReport _error_report_func;
        /// <summary>
        /// The profile passed to the latest Sync. The final reports in SyncFunc and CancelSync pass
        /// this field rather than their own local profile.
        /// </summary>
        private Profile _Profile;
        /// <summary>
        /// Created fresh at the start of each SyncFunc. CancelSync reads its providers to wait for
        /// metadata saving.
        /// </summary>
        private FileSyncEngine _Engine;
        /// <summary>
        /// For example "C:" plus "\Users\x" gives "C:\Users\x". SyncFunc adds "\Videos" to this to
        /// get the Videos source.
        /// </summary>
        private string UserHomePath = System.Environment.GetEnvironmentVariable("SYSTEMDRIVE") + System.Environment.GetEnvironmentVariable("HomePath");
        /// <summary>
        /// Default folder for the profile XML. The constructor may replace it depending on the OS
        /// version. It ends with a separator, so the file name is simply appended.
        /// </summary>
        private string USBDriveProfilePath = System.Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\";
        private string USBDriveProfileFile = "DriveProfile.xml";
        private string DriveIdFile = "drive.id";
        #endregion

        /// <summary>
        /// Chooses the profile folder, wraps every existing profile UI in a USBDriveProfile, and
        /// subscribes to peer events on each peer manager whose interface is "USBDrive".
        /// </summary>
        public USBDriveProfileManager()
        {
            //Different path for Windows XP
            OperatingSystem os = System.Environment.OSVersion;
            // Version 5.1 uses the roaming APPDATA folder, and version 6 uses LOCALAPPDATA. Any
            // other version keeps the LOCALAPPDATA value from the field initializer.
            if (os.Version.Major == 5 && os.Version.Minor == 1)
            {
                USBDriveProfilePath = System.Environment.ExpandEnvironmentVariables("%APPDATA%") + "\\Alririo\\EvreLin\\";
            }
            else if (os.Version.Major == 6)
            {
                USBDriveProfilePath = System.Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\";
            }

            // The UI manager must exist before the loop below, because that loop builds the
            // profile list from its UIs.
            _profileUIManager = USBDriveProfileUIManager.GetInstance();
            _Profiles = new ArrayList();

            if (_Instance == null)
            {
                _Instance = this;
            }

            // Every UI is cast to USBDriveProfileUI. Profile and UI are linked both ways: the
            // profile gets the UI in its constructor, and the UI gets the profile through
            // SetProfile.
            foreach (ProfileUI ui in _profileUIManager.GetProfileUIs())
            {
                USBDriveProfile p = new USBDriveProfile(this, ui);
                ((USBDriveProfileUI)ui).SetProfile(p);

                _Profiles.Add(p);
            }

            //Initliaze Connection Interfaces
            foreach (Plugin.PeerManager pm in Plugin.PeerManagerLoader.PeerManagers)
            {
                // Looping over the interface array means a peer manager would be subscribed once
                // for each matching name. With the single entry "USBDrive", each matching manager
                // is subscribed once.
                foreach (string connectionInterface in _ConnectionInterfaces)
                {
                    if (connectionInterface == pm.GetConnectionInterface())
                    {
                        pm.PeerFound += new EventHandler(_PeerFound);
                        pm.PeerDisappeared += new EventHandler(_PeerDisappeared);
                        pm.PeerAdded += new EventHandler(_PeerAdded);

                        // Connect and disconnect events exist only on managers that implement
                        // IConnectablePeerManager. Other managers deliver only the found,
                        // disappeared and added events.
                        if (pm is Plugin.IConnectablePeerManager)
                        {
                            ((Plugin.IConnectablePeerManager)pm).PeerConnected += new EventHandler(_PeerConnected);
                            ((Plugin.IConnectablePeerManager)pm).PeerDisconnected += new EventHandler(_PeerDisconnected);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null until a USBDriveProfileManager has been constructed.
        /// </summary>
        public static Plugin.ProfileManager GetInstance()
        {
            return _Instance;
        }

        #region ProfileManager Implementation
        public string[] GetConnectionInterfaces()
        {
            return this._ConnectionInterfaces;
        }

        /// <summary>
        /// Copies the list into a new Plugin.Profile array, so changes the caller makes to the
        /// array do not touch _Profiles.
        /// </summary>
        public Array GetProfiles()
        {
            return this._Profiles.ToArray(typeof(Plugin.Profile));
        }

        /// <summary>
        /// Deleting a known profile raises ProfileRemoved first, while it is still in both lists.
        /// It then removes it from both lists, removes its node from the XML file and marks it
        /// deleted.
        /// </summary>
        public void Delete(Plugin.Profile profile)
        {
            if (_Profiles.Contains(profile))
            {
                
                if (_profileRemovedHandler != null)
                {
                    // The cast to USBDriveProfile assumes that only profiles built by this manager
                    // are ever passed in.
                    ProfileUIEventArgs e = new ProfileUIEventArgs((Plugin.ProfileUI)((USBDriveProfile)profile).ProfileUI);
                    _profileRemovedHandler(this, e);
                }

                _Profiles.Remove(profile);
                _profileUIManager.GetProfileUIs().Remove(((USBDriveProfile)profile).ProfileUI);

                // DeleteProfile only logs a missing XML file, so deleting a profile that was never
                // saved still completes.
                DeleteProfile(((USBDriveProfile)profile).GetGUID());

                USBDriveProfile p = profile as USBDriveProfile;
                p.SetIsDeleted(true);
                return;
            }

            // Nothing to remove: the window still learns that the deletion has ended.
            if (_profileRemovedHandler != null)
            {
                _profileRemovedHandler(this, new ProfileUIEventArgs(null));
            }
        }

        /// <summary>
        ///  return true to indicate sync successfully start
        /// </summary>
        public bool Sync(Plugin.Profile profile, Plugin.ProfileOptions option, ProgressReport progress_report_func, ConflictHandle conflict_handle_func,ErrorReport error_report_func)
        {
            // These fields are overwritten on every call. A second Sync started before the first
            // one ends redirects the first thread's reports to the new callbacks and profile.
            _Profile = profile;
            
            _progress_report_func = progress_report_func;
            _conflict_handle_func = conflict_handle_func;
            _error_report_func = error_report_func;

            // Send Begin sync message.
            if (_progress_report_func != null)
            {
                // Progress 0 with the preparing action is sent on the caller's thread, before the
                // worker thread exists.
                _progress_report_func(profile, 0, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncPreparing, Plugin.SyncProgressReportContent.CONTENT_DATA, "");
            }
            
            // SyncFunc runs on its own thread, so Sync returns true straight away. The outcome is
            // known only through the progress callback.
            this._SyncThread = new Thread(new ParameterizedThreadStart(SyncFunc));
            this._SyncThread.Start(profile);

            return true;
        }

        public bool SupportSync()
        {
            return true;
        }

        /// <summary>
        /// Runs on the sync thread. It checks that there is something to sync, syncs each selected
        /// pair, and then ends on exactly one reported outcome. If conflicts were found, it shows
        /// the conflict dialog and, when actions were chosen, syncs every pair a second time.
        /// </summary>
        private void SyncFunc(object profile)
        {
            _Engine = new FileSyncEngine();
            // One GUID per run ties the summary entry from WriteXML to the per-item detail entries
            // from WriteDetailXML.
            Guid SyncGuid = Guid.NewGuid();

            USBDriveProfile p = (USBDriveProfile)profile;

            // When no special folder is selected and no folder pair is active, the run ends here
            // without touching the drive. It still updates the last sync time and reports finished
            // with "0x0010", which is 16, the code that is logged.
            if (!p.Documents && !p.Favorites && !p.Music && !p.Pictures && !p.Videos)
            {
                bool hasFolder = false;
                // The loop does not stop at the first active pair. It just notes that at least one
                // exists.
                for (int i = 0; i < p.Folders.Count; i++)
                {
                    if (((USBDriveProfileUI.FolderPair)p.Folders[i]).Activated)
                    {
                        hasFolder = true;
                    }
                }

                if (!hasFolder)
                {
                    p.LastSyncTime = DateTime.Now.ToUniversalTime();

                    if (_progress_report_func != null)
                    {
                        _progress_report_func(p, 0, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_NONE, "0x0010");
                    }

                    WriteLastSyncTime(p.GetGUID(), p.LastSyncTime);

                    Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Done, 16, SyncGuid);

                    return;
                }
            }


            try
            {
                // The drive root comes from the GUID stored in the profile, so a drive remapped to
                // another letter is still found.
                string drive = GetDriveLetterByGuid(p.USBDriveGUID);
                // Subscribed on the new engine created above, so each run has exactly one progress
                // handler.
                _Engine.SyncProgress += new EventHandler(_SyncProgress);

                if (p.Documents)
                {
                    _Engine._SourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    // Every destination is built under "Alririo Sync Folders" on the drive root.
                    // The drive string from GetDriveLetterByGuid is concatenated directly, so it
                    // is expected to end with a separator.
                    _Engine._DestinationPath = drive + "Alririo Sync Folders\\Documents";
                    // The same engine object is reused: each pair sets the two path fields and
                    // calls Sync. Conflicts, skipped items and StorageFull therefore build up on
                    // the engine across all pairs.
                    _Engine.Sync();
                }

                if (p.Favorites)
                {
                    _Engine._SourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Favorites);
                    _Engine._DestinationPath = drive + "Alririo Sync Folders\\Favorites";
                    _Engine.Sync();
                }

                if (p.Music)
                {
                    _Engine._SourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
                    _Engine._DestinationPath = drive + "Alririo Sync Folders\\Music";
                    _Engine.Sync();
                }

                if (p.Pictures)
                {
                    _Engine._SourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                    _Engine._DestinationPath = drive + "Alririo Sync Folders\\Pictures";
                    _Engine.Sync();
                }

                if (p.Videos)
                {
                    // Videos is built from UserHomePath rather than from a SpecialFolder value.
                    _Engine._SourcePath = UserHomePath + "\\Videos";
                    _Engine._DestinationPath = drive + "Alririo Sync Folders\\Videos";
                    _Engine.Sync();
                }

                // Each active pair's Destination is appended to the drive root. For example, "E:\"
                // with "Backup\Work" gives "E:\Backup\Work".
                if (p.Folders.Count > 0)
                {  
                    for (int i = 0; i < p.Folders.Count; i++)
                    {
                        USBDriveProfileUI.FolderPair fp = (USBDriveProfileUI.FolderPair)p.Folders[i];

                        if (fp.Activated)
                        {
                            _Engine._SourcePath = fp.Source;
                            _Engine._DestinationPath = drive + fp.Destination;
                            _Engine.Sync();
                        }
                    }
                }

                // The time is stored in UTC and written before the outcome is reported, so every
                // ending path below already has it saved.
                p.LastSyncTime = DateTime.Now.ToUniversalTime();
                WriteLastSyncTime(p.GetGUID(), p.LastSyncTime);

                // A full drive takes priority over conflicts and skipped items. It reports
                // "0x3002" and logs 12290, the same value in decimal.
                if (_Engine.StorageFull)
                {
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x3002");
                    }
                    Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Done, 12290, SyncGuid);
                    return;
                }
                else if (_Engine.ConflictInfo.Count == 0)
                {
                    if (_Engine.SkippedFailedItems.Count > 0)
                    {
                        if (_progress_report_func != null)
                        {
                            _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x0016");
                        }
                        Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Success, 22, SyncGuid);                       
                        
                        foreach(SkipItemInfo si in _Engine.SkippedFailedItems)
                        {
                            // The key is the error code in four hex digits. For example, ErrorCode
                            // 5 gives "Error_0x0005", which is then looked up in the ErrorCodes
                            // resources.
                            string errorKey = string.Format("Error_0x{0:X4}", si.ErrorCode);
                            // The GetObject result is cast to string, so a key with no resource
                            // entry passes null as the detail text.
                            Utilities.Log.WriteDetailXML(SyncGuid, si.Info, (string)ErrorCodes.ResourceManager.GetObject(errorKey));
                            Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", ignore item URI:" + si.URI + ", item Info:" + si.Info + ", error code:" + si.ErrorCode);
                        }
                    }
                    else if (_Engine.StorageFull)
                    {
                        if (_progress_report_func != null)
                        {
                            _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x3002");
                        }
                        Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Done, 12290, SyncGuid);
                    }
                    else
                    {
                        if (_progress_report_func != null)
                        {
                            _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncSuccess, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x0000");
                        }
                        Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Success, 0, SyncGuid);
                    }

                    return;
                }
                else
                {
                    // Conflicts were found. The dialog gets the engine's conflict list and its
                    // SaveActions list, together with the profile's default action converted by
                    // ConvertToFileResolution.
                    _ConflictResolutionDlg = new ConflictResolution(_Engine.ConflictInfo, _Engine.SaveActions, p.GetName(), ConvertToFileResolution(p.ProfileUI.DefaultAction), false);
                    try
                    {
                        // Modal on the sync thread, so the run waits here until the user closes it
                        // or CancelSync closes it.
                        _ConflictResolutionDlg.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        // A failure to show the dialog is only logged. The run then goes on to the
                        // SaveActions check with whatever the list holds.
                        Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", ConflictResolution.ShowDialog has Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
                    }

                    // No actions saved means nothing to apply. The run ends with the skipped or
                    // success report and does not make a second pass.
                    if (_Engine.SaveActions.Count == 0)
                    {
                        if (_Engine.SkippedFailedItems.Count > 0)
                        {
                            if (_progress_report_func != null)
                            {
                                _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x0016");
                            }
                            Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Success, 22, SyncGuid);

                            foreach (SkipItemInfo si in _Engine.SkippedFailedItems)
                            {
                                string errorKey = string.Format("Error_0x{0:X4}", si.ErrorCode);
                                Utilities.Log.WriteDetailXML(SyncGuid, si.Info, (string)ErrorCodes.ResourceManager.GetObject(errorKey));
                                Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", ignore item URI:" + si.URI + ", item Info:" + si.Info + ", error code:" + si.ErrorCode);
                            }
                        }
                        else
                        {
                            if (_progress_report_func != null)
                            {
                                _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncSuccess, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x0000");
                            }
                            Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Success, 0, SyncGuid);
                        }

                        return;
                    }

                    // Second pass: the same pairs run again on the same engine, now with
                    // SaveActions filled in by the dialog. This block must match the first pass so
                    // that the actions cover the same paths.
                    if (p.Documents)
                    {
                        _Engine._SourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        _Engine._DestinationPath = drive + "Alririo Sync Folders\\Documents";
                        _Engine.Sync();
                    }

                    if (p.Favorites)
                    {
                        _Engine._SourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Favorites);
                        _Engine._DestinationPath = drive + "Alririo Sync Folders\\Favorites";
                        _Engine.Sync();
                    }

                    if (p.Music)
                    {
                        _Engine._SourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
                        _Engine._DestinationPath = drive + "Alririo Sync Folders\\Music";
                        _Engine.Sync();
                    }

                    if (p.Pictures)
                    {
                        _Engine._SourcePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                        _Engine._DestinationPath = drive + "Alririo Sync Folders\\Pictures";
                        _Engine.Sync();
                    }

                    if (p.Videos)
                    {
                        _Engine._SourcePath = UserHomePath + "\\Videos";
                        _Engine._DestinationPath = drive + "Alririo Sync Folders\\Videos";
                        _Engine.Sync();
                    }

                    if (p.Folders.Count > 0)
                    {
                        for (int i = 0; i < p.Folders.Count; i++)
                        {
                            USBDriveProfileUI.FolderPair fp = (USBDriveProfileUI.FolderPair)p.Folders[i];

                            if (fp.Activated)
                            {
                                _Engine._SourcePath = fp.Source;
                                _Engine._DestinationPath = drive + fp.Destination;
                                _Engine.Sync();
                            }
                        }
                    }

                    // The last sync time is written again after the second pass, which replaces
                    // the value written after the first pass.
                    p.LastSyncTime = DateTime.Now.ToUniversalTime();
                    WriteLastSyncTime(p.GetGUID(), p.LastSyncTime);

                    // In this pass, skipped items are checked before StorageFull. That is the
                    // reverse of the order used after the first pass.
                    if (_Engine.SkippedFailedItems.Count > 0)
                    {
                        if (_progress_report_func != null)
                        {
                            _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x0016");
                        }
                        Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Success, 22, SyncGuid);

                        foreach (SkipItemInfo si in _Engine.SkippedFailedItems)
                        {
                            string errorKey = string.Format("Error_0x{0:X4}", si.ErrorCode);
                            Utilities.Log.WriteDetailXML(SyncGuid, si.Info, (string)ErrorCodes.ResourceManager.GetObject(errorKey));
                            Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", ignore item URI:" + si.URI + ", item Info:" + si.Info + ", error code:" + si.ErrorCode);
                        }
                    }
                    else if (_Engine.StorageFull)
                    {
                        if (_progress_report_func != null)
                        {
                            _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x3002");
                        }
                        Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Done, 12290, SyncGuid);
                    }
                    else
                    {
                        if (_progress_report_func != null)
                        {
                            _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncSuccess, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x0000");
                        }
                        Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Success, 0, SyncGuid);
                    }
                }
            }
            catch (UnauthorizedAccessException ex) 
            {
                Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", has UnauthorizedAccessException: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
                p.LastSyncTime = DateTime.Now.ToUniversalTime();
                WriteLastSyncTime(p.GetGUID(), p.LastSyncTime);

                if (_progress_report_func != null)
                {
                    // "0x3000" is 12288, the value logged.
                    _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x3000");
                }
                Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Done, 12288, SyncGuid);
            }
            catch (IOException ex)
            {
                Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", has IOException: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
                p.LastSyncTime = DateTime.Now.ToUniversalTime();
                WriteLastSyncTime(p.GetGUID(), p.LastSyncTime);

                // The engine's own StorageFull flag is not checked here. Only the two providers'
                // flags decide whether this IOException is reported as "0x3002" (drive full) or
                // "0x3000".
                if ((_Engine.LocalProvider != null && _Engine.LocalProvider.StorageFull) ||
                    (_Engine.RemoteProvider != null && _Engine.RemoteProvider.StorageFull))
                {
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x3002");
                    }
                    Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Done, 12290, SyncGuid);
                }
                else
                {
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x3000");
                    }
                    Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Done, 12288, SyncGuid);
                }
            }
            catch (ThreadAbortException ex)
            {
                Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", has ThreadAbortException: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }
            catch (Exception ex)
            {
                Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", has Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
                p.LastSyncTime = DateTime.Now.ToUniversalTime();
                WriteLastSyncTime(p.GetGUID(), p.LastSyncTime);

                if (_progress_report_func != null)
                {
                    _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x0FFF");
                }
                Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Done, 4095, SyncGuid);
            }
        }

        /// <summary>
        /// Forwards engine progress to the caller's callback as it comes. Reports of exactly 100
        /// are dropped, because each pair reaches 100 and SyncFunc sends the single final 100 with
        /// the outcome code.
        /// </summary>
        private void _SyncProgress(object sender, EventArgs e)
        {
            FileSyncEngine eng = (FileSyncEngine)sender;
            SyncEngineEventArgs ea = (SyncEngineEventArgs)e;

            // ChangeType and Status from the engine are passed through unchanged as the action and
            // status text.
            if (_progress_report_func != null && ea.Progress != 100)
            {
                _progress_report_func(_Profile, ea.Progress, ea.ChangeType, Plugin.SyncProgressReportContent.CONTENT_DATA, ea.Status);
            }
        }

        /// <summary>
        /// Closes any open conflict dialog, waits briefly for metadata saving, aborts the sync
        /// thread, then records the cancel as 0x000E, logged as 14. The wait is skipped for an
        /// engine or provider that does not exist yet. Any exception is caught and logged.
        /// </summary>
        public void CancelSync(Plugin.Profile profile)
        {
            // The dialog is closed first, so a SyncFunc blocked in ShowDialog can return before
            // the thread is aborted.
            try
            {
                if (_ConflictResolutionDlg != null)
                {
                    _ConflictResolutionDlg.Close();
                }

                Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, "User cancel sync.");

                // Wait until the metadata stores have finished saving.
                int savingCount = 0;
                // Counts loop passes while either provider's metadata store reports saving, and
                // gives up once the count reaches int.MaxValue. If _Engine is null, as before any
                // sync has run, the loop is skipped.
                while (_Engine != null &&
                       ((_Engine.LocalProvider != null && _Engine.LocalProvider.metadataStore._IsSaving) ||
                        (_Engine.RemoteProvider != null && _Engine.RemoteProvider.metadataStore._IsSaving)))
                {
                    savingCount++;
                    if (savingCount == int.MaxValue)
                    {
                        break;
                    }
                }

                if (_SyncThread != null)
                {
                    // Abort comes after the wait, so the thread is not aborted while a store
                    // reports saving. SyncFunc's ThreadAbortException catch only logs it.
                    _SyncThread.Abort();
                }

                Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, "CancelSync: Metadata IsSaving Count = " + savingCount.ToString());

                // The cast expects a USBDriveProfile. An exception here is caught below and only
                // logged, in which case no cancel report is sent.
                USBDriveProfile p = (USBDriveProfile)profile;
                p.LastSyncTime = DateTime.Now.ToUniversalTime();
                WriteLastSyncTime(p.GetGUID(), p.LastSyncTime);

                if (_progress_report_func != null)
                {
                    _progress_report_func(_Profile, 100, Plugin.SyncProgressReportAction.USBDrive_USBDriveProfileManager_SyncFinished, Plugin.SyncProgressReportContent.CONTENT_DATA, "0x000E");
                }
                // This WriteXML call passes no sync GUID, so the entry is not linked to the
                // aborted run's detail entries.
                Utilities.Log.WriteXML(p.GetName(), p.LastSyncTime, Status.USBDrive_USBDriveProfileManager_Done, 14);
            }
            catch (Exception ex)
            {
                Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", has Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }
        }

        /// <summary>
        /// Converts the profile's default conflict action into the engine's action for the dialog.
        /// Ask becomes ConflictResolutionMerge, and any value not listed falls back to
        /// ConflictResolutionOverwriteBySource.
        /// </summary>
        private SyncConflictResolutionAction ConvertToFileResolution(ProfileInfo.ConflictAction piConflictAction)
        {
            switch (piConflictAction)
            {
                case ProfileInfo.ConflictAction.Source_Prevails:
                    {
                        return SyncConflictResolutionAction.ConflictResolutionOverwriteBySource;
                    }
                case ProfileInfo.ConflictAction.Destination_Prevails:
                    {
                        return SyncConflictResolutionAction.ConflictResolutionOverwriteByDestination;
                    }
                case ProfileInfo.ConflictAction.Ask:
                    {
                        return SyncConflictResolutionAction.ConflictResolutionMerge;
                    }
                case ProfileInfo.ConflictAction.Skip:
                    {
                        return SyncConflictResolutionAction.ConflictResolutionSkip;
                    }
                case ProfileInfo.ConflictAction.KeepBoth:
                    {
                        return SyncConflictResolutionAction.KeepBothFilesBidirectional;
                    }
                case ProfileInfo.ConflictAction.Source_Prevails_All:
                    {
                        return SyncConflictResolutionAction.ConflictResolutionOverwriteAllBySource;
                    }
                case ProfileInfo.ConflictAction.Destination_Prevails_All:
                    {
                        return SyncConflictResolutionAction.ConflictResolutionOverwriteAllByDestination;
                    }
                default:
                    {
                        return SyncConflictResolutionAction.ConflictResolutionOverwriteBySource;
                    }
            }
        }
        #endregion

        #region Define peerEvent
        private void _PeerFound(object sender, EventArgs e)
        {

        }

        private void _PeerDisappeared(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// A new drive has been plugged in. Its GUID is read or created on the drive. If no profile
        /// holds that GUID yet, a new profile UI and profile are built, added to both lists, named
        /// after the drive and announced through ProfileAdded.
        /// </summary>
        private void _PeerAdded(object sender, EventArgs e)
        {
            PeerEventArgs pe = (PeerEventArgs)e;
            USBDrivePeer peer = (USBDrivePeer)pe.peer;
            // create is true here, so a drive without a stored GUID gets one written. Guid.Empty
            // is taken as a failure to create it and produces the warning below.
            Guid USBDriveGUID = ReadUSBDriveGUID(peer.Drive);
            if (USBDriveGUID.Equals(Guid.Empty))
            {
                System.Windows.Forms.MessageBox.Show(Utilities.StringTable.USBDrive_USBDriveProfileManager_NoPrivilegeCreate ,
                                                    Utilities.StringTable.USBDrive_USBDriveProfileManager_Warning, 
                                                    System.Windows.Forms.MessageBoxButtons.OK, 
                                                    System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }
            bool isNew = true;

            // Profiles are matched by drive GUID, not by drive letter, so the same drive on
            // another letter finds its existing profile.
            foreach (USBDriveProfile existingProfile in _Profiles)
            {
                if (existingProfile.USBDriveGUID.Equals(USBDriveGUID))
                {
                    isNew = false;
                    break;
                }
            }

            // This message box is shown for both new and known drives, before the isNew check.
            System.Windows.Forms.MessageBox.Show(Utilities.StringTable.ADDP_ADDPPeerManager_DeviceAdded,
                                                Utilities.StringTable.ADDP_ADDPPeerManager_AddDevice,
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.Information);

            if (!isNew)
                return;

            // The UI is added to the UI manager's list and the profile to _Profiles, in the same
            // paired way as in the constructor.
            USBDriveProfileUI profileUI = new USBDriveProfileUI(_profileUIManager);
            profileUI.USBDriveGUID = USBDriveGUID;
            profileUI.Type = peer.Type;

            _profileUIManager.GetProfileUIs().Add(profileUI);

            USBDriveProfile profile = new USBDriveProfile(this, profileUI);
            profileUI.SetProfile(profile);

            _Profiles.Add(profile);

            // Drops " (E:\)", the drive's root in brackets, from the peer name, for example
            // "KINGSTON (E:\)" becomes "KINGSTON". If nothing else remains, the full name is kept.
            string fileName = peer.GetName().Substring(0, peer.GetName().Length - (peer.Drive.Length + 3));
            if (fileName == "")
                fileName = peer.GetName();

            profile.SetName(fileName);

            string drive = GetDriveLetterByGuid(profile.USBDriveGUID);
            // An empty string from the GUID lookup means no mounted drive holds this GUID.
            profile.Connected = (drive != "");

            if (_profileAddedHandler != null)
            {
                ProfileUIEventArgs ev = new ProfileUIEventArgs(profile.ProfileUI);
                _profileAddedHandler(this, ev);
            }
        }

        /// <summary>
        /// Marks the first profile whose GUID matches the connected drive as connected and raises
        /// NotifyProfileChanged for it. When the global preview setting is on, it shows
        /// PreviewChange modally and queues a task for the profile if the user chose OK.
        /// </summary>
        private void _PeerConnected(object sender, EventArgs e)
        {
            PeerEventArgs pe = (PeerEventArgs)e;
            USBDrivePeer peer = (USBDrivePeer)pe.peer;
            // Called with create true as well, so a connected drive that has no GUID file gets
            // one. No profile will match such a new GUID.
            Guid USBDriveGUID = ReadUSBDriveGUID(peer.Drive);

            foreach (USBDriveProfile profile in _Profiles)
            {
                if (profile.USBDriveGUID.Equals(USBDriveGUID))
                {
                    profile.Connected = true;

                    if (_profileChangedHandler != null)
                    {
                        ProfileUIEventArgs ev = new ProfileUIEventArgs(profile.ProfileUI);
                        _profileChangedHandler(this, ev);
                    }

                    if (GlobalSetting.ShowPreview)
                    {

                        PreviewChange _PreviewChange = new PreviewChange(profile);
                        // ShowDialog is modal, so this event handler does not return until the
                        // preview window closes.
                        DialogResult _dr = _PreviewChange.ShowDialog();

                        if (_dr == DialogResult.OK)
                        {
                            ProfileTaskQueue.GetInstance().AddTask(profile, null, false, true);
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// The event args are not used. Every profile is checked again by looking up its GUID, and
        /// only those with no drive letter are marked disconnected. NotifyProfileChanged is raised
        /// for every profile, whether its state changed or not.
        /// </summary>
        private void _PeerDisconnected(object sender, EventArgs e)
        {
            foreach (USBDriveProfile profile in _Profiles)
            {
                if (GetDriveLetterByGuid(profile.USBDriveGUID) == "")
                    profile.Connected = false;

                if (_profileChangedHandler != null)
                {
                    ProfileUIEventArgs ev = new ProfileUIEventArgs(profile.ProfileUI);
                    _profileChangedHandler(this, ev);
                }
            }
        }
        #endregion

        #region Define USBDrive Functions
        /// <summary>
        /// Always called with create set to true. Callers treat Guid.Empty as the failure value.
        /// </summary>
        private Guid ReadUSBDriveGUID(string drive)
        {
            Guid guid = Guid.Empty;
            guid = GetReplicaId(drive, true);
            return guid;
        }

        /// <summary>
        /// Forwards to the UI manager, which reads the GUID stored on the drive and, when create is
        /// true, may write one.
        /// </summary>
        public Guid GetReplicaId(string idFilePath, bool create)
        {
            return _profileUIManager.GetReplicaId(idFilePath, create);
        }

        /// <summary>
        /// Forwards to the UI manager. Callers in this class treat an empty string as meaning the
        /// drive is not mounted.
        /// </summary>
        public string GetDriveLetterByGuid(Guid guid)
        {
            return _profileUIManager.GetDriveLetterByGuid(guid);
        }

        /// <summary>
        /// Detect a drive is a USB drive or not.
        /// ex. IsUSB("C:\")
        /// </summary>
        private bool IsUSB(string drive)
        {
            // Enumerates all volumes and compares each volume's LogicalDrive with the first two
            // characters of the argument. For example, "E:\" becomes "E:". If several volumes
            // match, the last one decides the result.
            bool _usb = false;
            {
                VolumeDeviceClass volumeClass = new VolumeDeviceClass();
                {
                    foreach (Volume volume in volumeClass.Devices)
                    {
                        if (volume.LogicalDrive == drive.Substring(0, 2))
                        {
                            _usb = volume.IsUsb;
                        }
                    }
                }
            }
            return _usb;
        }

        /// <summary>
        /// Detect a drive is a USB drive or not, using WMI approach.
        /// ex. IsUSB_WMI("C:\")
        /// </summary>
        private bool IsUSB_WMI(string drive)
        {
            bool _usb = false;

            // Walks the links between logical disks and partitions. For the link whose dependent
            // disk matches the argument, it finds the physical disk number and then checks whether
            // any disk drive that matches it reports InterfaceType "USB".
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDiskToPartition");
            foreach(ManagementObject queryObj in searcher.Get())
            {
                string Dependent = queryObj["Dependent"].ToString();
                // Takes the two characters that start two places after the first "=", which skips
                // the "=" and the next character, and then adds a backslash, so the result can be
                // compared with arguments such as "E:\".
                string DeviceId = Dependent.Substring(Dependent.IndexOf("=") + 2, 2) + "\\";               

                if (DeviceId == drive)
                {
                    string Antecedent = queryObj["Antecedent"].ToString();
                    // Keeps exactly one character after "Disk #" as the disk number. Each drive's
                    // DeviceID is then searched for that character with IndexOf.
                    string DiskNo = Antecedent.Substring(Antecedent.IndexOf("Disk #") + 6, 1);

                    searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        string ID = disk["DeviceID"].ToString();
                        if (ID.IndexOf(DiskNo) != -1 && disk["InterfaceType"] != null)
                        {
                            string interfaceType = disk["InterfaceType"].ToString();
                            if (interfaceType == "USB")
                            {
                                _usb = true;
                            }
                        }
                    }
                }
            }

            return _usb;
        }

        /// <summary>
        /// Sets the LastSyncTime entry under the profile node whose name attribute equals the GUID.
        /// It creates the folder, and the file with an empty Profile root, when they do not exist.
        /// The file is saved even when no profile node matches, and in that case nothing is added.
        /// </summary>
        private void WriteLastSyncTime(string ProfileGuid, DateTime LastSyncTime)
        {            
            //Check whether profile folder is existed.
            if (!Directory.Exists(this.USBDriveProfilePath)){
                Directory.CreateDirectory(this.USBDriveProfilePath);
            }

            string ProfileFile = USBDriveProfilePath + USBDriveProfileFile;
            XmlDocument xDoc = new XmlDocument();
            // With no resolver set, the document does not fetch external DTDs or entities while it
            // loads the file.
            xDoc.XmlResolver = null;

            //Load profile
            try
            {
                xDoc.Load(ProfileFile);
            }
            catch (FileNotFoundException)
            {
                //Create the profile if it doesn't exist
                XmlTextWriter writer = new XmlTextWriter(ProfileFile, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                // Write down the XML declaration 
                writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

                // Write etree XML root. 
                writer.WriteStartElement("Profile");

                writer.Close();

                xDoc.Load(ProfileFile);
            }

            //Modify LastSyncTime
            XmlNode xRoot = xDoc.DocumentElement;            

            // Each child of the root is expected to have a name attribute. The first child whose
            // name equals the GUID is updated and the loop stops.
            foreach (XmlNode xNode in xRoot.ChildNodes)
            {
                if (xNode.Attributes["name"].Value == ProfileGuid)
                {
                    bool isExisted = false;

                    foreach (XmlNode xProfile in xNode.ChildNodes)
                    {
                        if (xProfile.Attributes["name"].Value == "LastSyncTime")
                        {
                            isExisted = true;
                            // The "u" pattern writes the time as yyyy-MM-dd HH:mm:ssZ. The value
                            // passed in is already UTC.
                            xProfile.InnerText = LastSyncTime.ToString("u");
                            break;
                        }
                    }

                    if (isExisted == false)
                    {
                        // When the node has no LastSyncTime entry yet, a new entry element with
                        // name="LastSyncTime" is appended. Its text is the DateTime's default
                        // ToString output.
                        XmlElement eProfile = xDoc.CreateElement("entry");
                        eProfile.SetAttribute("name", "LastSyncTime");
                        XmlText text = xDoc.CreateTextNode(LastSyncTime.ToString());
                        eProfile.AppendChild(text);
                        xNode.AppendChild(eProfile);
                    }

                    break;
                }
            }

            xDoc.Save(ProfileFile);
        }

        /// <summary>
        /// Removes the first profile node whose name attribute equals the GUID and saves the file.
        /// A missing file is only logged, and no file is created.
        /// </summary>
        private void DeleteProfile(string ProfileGuid)
        {
            string ProfileFile = USBDriveProfilePath + USBDriveProfileFile;
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;

            try
            {
                xDoc.Load(ProfileFile);
                XmlNode xRoot = xDoc.DocumentElement;

                foreach (XmlNode xNode in xRoot.ChildNodes)
                {
                    if (xNode.Attributes["name"].Value == ProfileGuid)
                    {
                        // Stopping right after RemoveChild ends the enumeration before the child
                        // list it walks is changed any further.
                        xRoot.RemoveChild(xNode);
                        break;
                    }
                }

                xDoc.Save(ProfileFile);
            }
            catch (FileNotFoundException ex)
            {
                Utilities.Log.WriteLog("USBDrive", Level.USBDrive_USBDriveProfileManager_Info, MethodBase.GetCurrentMethod().Name + ", has FileNotFoundException: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }
        }
        #endregion

        #region Definition event handler
        /// <summary>
        /// Backing delegates for the three events above. They are null until something subscribes,
        /// which is why every raise site checks for null first.
        /// </summary>
        private EventHandler _profileAddedHandler;
        private EventHandler _profileRemovedHandler;
        private EventHandler _profileChangedHandler;
        #endregion
    }
}
