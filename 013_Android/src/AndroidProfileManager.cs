/*
 * Keeps the list of Android sync profiles and runs one sync at a time for them over USB, ADB or
 * WiFi. The constructor builds one AndroidProfile per profile UI and marks it connected when a USB
 * peer with the same GUID is already present. It then hooks WiFi and USB peer manager events and
 * power suspend. A sync runs as a chain: Sync resets the per-run fields and stores the callbacks,
 * one BackgroundWorker obtains the sync engine, a second waits while the USB peer's FOTA state is
 * PREP, and RealSync picks the connection and starts thConnect. CancelSync reads the shared
 * _syncProfile, SyncStage, SyncConnection and _bDoingPimSync fields to decide which engine to
 * stop.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using Plugin;
using ProfileInfoStoreNS;
using FileSyncUtil;
using FileSync;
using USBAndroid;
using UIControls;
using Utilities;

namespace Android
{
    public partial class AndroidProfileManager : Plugin.ProfileManager
    {
        /// <summary>
        /// Tag passed as the first argument of every Log.WriteLog call in this class, except the
        /// FOTA wait messages, which use the FOTA upgrader's tag.
        /// </summary>
        private const string LOGTAG = "Android";

        public event EventHandler ProfileAdded;
        public event EventHandler ProfileRemoved;
        public event EventHandler NotifyProfileChanged;

        private FileSync.ConflictResolution _ConflictResolutionDlg;
        /// <summary>
        /// The constructor matches peer managers by position in this array: index 0 gets the WiFi
        /// handlers and index 1 the USB handlers, so reordering it swaps which handlers each
        /// manager receives.
        /// </summary>
        private string[] _ConnectionInterfaces = { "WiFi", @"USBAndroid" };
        /// <summary>
        /// Holds AndroidProfile objects; _PeerFound and _PeerDisappeared cast every element to
        /// AndroidProfile, and DeleteProfile only acts on profiles found here.
        /// </summary>
        private ArrayList _Profiles;
        /// <summary>
        /// Profile of the sync in progress, set by Sync. CancelSync ignores any other profile, and
        /// both worker completion handlers do nothing while this is null.
        /// </summary>
        private Plugin.Profile _syncProfile;
        /// <summary>
        /// CancelSync stops after updating stage and progress when this is null. After an FTP abort
        /// it is set back to null.
        /// </summary>
        private Thread _syncThread;
        /// <summary>
        /// Chooses the engine that CancelSync stops: true means the PIM sync engine, false means
        /// the file or FTP engine picked by connection. Sync resets it to false.
        /// </summary>
        private bool _bDoingPimSync = false;
        private bool _bAlreadySentFileUSBFinish = false;
        /// <summary>
        /// Reason for the most recent cancel request; Sync resets it to Undefined at the start of
        /// each run.
        /// </summary>
        private SyncCanceller _SyncCanceller;
        /// <summary>
        /// The three callbacks are replaced on every Sync call and are null-checked before each
        /// use, so a caller may pass null for any of them.
        /// </summary>
        private ProgressReport _progress_report_func;
        private ConflictHandle _conflict_handle_func;
        private ErrorReport _error_report_func;
        /// <summary>
        /// Item and progress counters, all reset to 0 at the start of each Sync.
        /// </summary>
        private UInt32 _unTotalItems = 0;
        private UInt32 _unCurrentItems = 0;
        private UInt32 _unProgress = 0;
        /// <summary>
        /// Filled by backgroundWorker_DoWork on the first successful sync. Once it is set, later
        /// Sync calls skip that step.
        /// </summary>
        private SyncEngine.SyncEngine _syncEngine = null;
        /// <summary>
        /// Left null until first read; FileSyncEngineInstance and FtpSyncEngineInstance create the
        /// engines on demand.
        /// </summary>
        private FileSyncEngine _fileSyncEngine = null;
        private FtpSyncEngine _ftpSyncEngine = null;
        /// <summary>
        /// Emptied at the start of every Sync so skipped items from an earlier run are not carried
        /// over.
        /// </summary>
        private List<SyncEngine.SkipItemInfo> _lstSkippedItemInfo = new List<SyncEngine.SkipItemInfo>();

        private ProfileInfoStore _profileStore = ProfileInfoStore.Instance;

        private String ReportingProvider = String.Empty;

        /// <summary>
        /// Builds the profile list and hooks peer and power events. Each construction adds its own
        /// subscriptions, whether or not it becomes the stored instance.
        /// </summary>
        public AndroidProfileManager()
        {
            _profileUIManager = AndroidUI.AndroidProfileUIManager.GetInstance();
            _Profiles = new ArrayList();
            // Only the first instance built is stored, so GetInstance returns that one even if
            // another is constructed later.
            if (_Instance == null)
            {
                _Instance = this;
            }

            _syncProfile = null;

            _profileStore.ProfileInfoStoreError += new EventHandler<ProfileInfoErrorArgs>(_profileStore_ProfileInfoStoreError);

            {
                // USB peers that are already attached at startup; a profile whose GUID matches one
                // of them starts out connected.
                USBAndroid.USBPeerManager usbPeerManager = USBAndroid.USBPeerManager.GetInstance();
                ArrayList alistUsbPeers = usbPeerManager.GetPeerList();

                foreach (Plugin.ProfileUI profileUi in _profileUIManager.GetProfileUIs())
                {
                    AndroidProfile androidProfile = new AndroidProfile(this, profileUi);
                    foreach (USBAndroid.USBPeer usbPeer in alistUsbPeers)
                    {
                        if (androidProfile.GetGUID() == usbPeer.Guid)
                        {
                            Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", profile connectted by " + usbPeer);
                            androidProfile.SetConnectionStatus(true);
                            // Stops at the first matching peer, so one GUID match is enough to
                            // mark the profile connected.
                            break;
                        }
                    }
                    (profileUi as AndroidUI.AndroidProfileUI).SetProfile(androidProfile);
                    _Profiles.Add(androidProfile);
                }

            }

            // Each loaded peer manager is compared by its connection interface string. WiFi
            // managers get add, connect, disconnect, client-trigger and all three profile-exchange
            // handlers; USB managers get the same except that only ProfileDeleted is hooked from
            // profile exchange.
            foreach (PeerManager peermanager in PeerManagerLoader.PeerManagers)
            {
                foreach (string connInterface in _ConnectionInterfaces)
                {
                    if (connInterface == peermanager.GetConnectionInterface())
                    {
                        if (connInterface == _ConnectionInterfaces[0])
                        {
                            peermanager.PeerAdded += new EventHandler(_PeerAddedWiFi);
                            // Each capability interface is checked on its own, so a manager that
                            // lacks one simply gets none of those handlers.
                            if (peermanager is IConnectablePeerManager)
                            {
                                ((IConnectablePeerManager)peermanager).PeerConnected += new EventHandler(_PeerConnectedWiFi);
                                ((IConnectablePeerManager)peermanager).PeerDisconnected += new EventHandler(_PeerDisconnectedWiFi);
                            }

                            if (peermanager is IClientTriggerSyncPeerManager)
                            {
                                IClientTriggerSyncPeerManager clientTriggerSyncPeerMgr = peermanager as IClientTriggerSyncPeerManager;
                                clientTriggerSyncPeerMgr.ClientTriggerSync += new EventHandler(_ClientTriggerSyncWiFi);
                            }

                            if (peermanager is IProfileExchangePeerManager)
                            {
                                IProfileExchangePeerManager profileExchangePeerMgr = peermanager as IProfileExchangePeerManager;
                                profileExchangePeerMgr.ProfileDeleteDone += new EventHandler(_ProfileDeletedone);
                                profileExchangePeerMgr.ProfileSentDone += new EventHandler(_ProfileSentDone);
                                profileExchangePeerMgr.ProfileDeleted += new EventHandler(_ProfileDeleted);
                            }
                        }
                        // A separate if rather than else-if; the two interface strings differ, so
                        // one manager cannot match both branches.
                        if (connInterface == _ConnectionInterfaces[1])
                        {
                            peermanager.PeerAdded += new EventHandler(_PeerAddedUSB);
                            if (peermanager is IConnectablePeerManager)
                            {
                                ((IConnectablePeerManager)peermanager).PeerConnected += new EventHandler(_PeerConnectedUSB);
                                ((IConnectablePeerManager)peermanager).PeerDisconnected += new EventHandler(_PeerDisconnectedUSB);
                            }

                            if (peermanager is IClientTriggerSyncPeerManager)
                            {
                                IClientTriggerSyncPeerManager clientTriggerSyncPeerMgr = peermanager as IClientTriggerSyncPeerManager;
                                clientTriggerSyncPeerMgr.ClientTriggerSync += new EventHandler(_ClientTriggerSyncUSB);
                            }

                            if (peermanager is IProfileExchangePeerManager)
                            {
                                IProfileExchangePeerManager profileExchangePeerMgr = peermanager as IProfileExchangePeerManager;
                                profileExchangePeerMgr.ProfileDeleted += new EventHandler(_ProfileDeletedUSB);
                            }
                        }
                    }
                }
            }
            {
                // Lets a system suspend cancel the running sync through
                // powerDetector_PowerSuspend.
                Utilities.PowerDetector pd = Utilities.PowerDetector.GetInstance();
                pd.PowerSuspend += new EventHandler(powerDetector_PowerSuspend);
            }
        }

        /// <summary>
        /// Cancels with CancelByPowerSuspend only when a sync profile is recorded. CancelSync then
        /// applies its own stage and connection checks.
        /// </summary>
        private void powerDetector_PowerSuspend(object sender, EventArgs e)
        {
            if (_syncProfile != null)
            {
                CancelSync(_syncProfile, SyncCanceller.CancelByPowerSuspend);
            }
        }

        /// <summary>
        /// Lazy singleton accessor that returns the instance stored by the first constructor call.
        /// </summary>
        public static Plugin.ProfileManager GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new AndroidProfileManager();
            }
            return _Instance;
        }

        public String[] GetConnectionInterfaces()
        {
            return _ConnectionInterfaces;
        }

        /// <summary>
        /// Returns a new array typed as Plugin.Profile, copied from the list, so callers cannot
        /// change _Profiles through it.
        /// </summary>
        public Array GetProfiles()
        {
            return _Profiles.ToArray(typeof(Plugin.Profile));
        }

        /// <summary>
        /// User-initiated delete: bClientTrigger is false, so a connected device is also asked to
        /// delete the profile.
        /// </summary>
        public void Delete(Plugin.Profile profile)
        {
            DeleteProfile(profile, false);
        }

        /// <summary>
        /// Removes a profile locally and, for user deletes of a connected profile, on the device
        /// too. ProfileRemoved is raised once in every path that has subscribers. Example: a
        /// disconnected profile deleted by the user raises ProfileRemoved with its UI, then goes to
        /// InternalDeleteProfile. A connected profile first has its sync cancelled, then the device
        /// is told.
        /// </summary>
        private void DeleteProfile(Plugin.Profile profile, bool bClientTrigger)
        {
            // The profile may still be null in this log line; the null check comes below.
            Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", guid:" + (profile != null ? (object)profile.GetGUID() : "null") + ", connnected?" + (profile != null && profile.IsConnected()) + ", ClientTrigger?" + bClientTrigger);
            // Tracks whether ProfileRemoved has been raised. If not, the block at the end raises
            // it with a null ProfileUI so the listener is released; this happens when the profile
            // is null or not in _Profiles.
            bool bUnBlockUiDone = false;
 
            if (profile != null && _Profiles.Contains(profile))
            {
                AndroidProfile androidProfile = profile as AndroidProfile;
                ADDP.ADDPPeerManager addpPeerManager = ADDP.ADDPPeerManager.GetInstance();

                // The local-only path: the device is not reachable, or the delete request came
                // from the device itself.
                if (!profile.IsConnected() && !bClientTrigger)
                {
                    if (ProfileRemoved != null)
                    {
                        Plugin.ProfileUIEventArgs eventArgs = new Plugin.ProfileUIEventArgs(androidProfile.ProfileUI);
                        ProfileRemoved(this, (EventArgs)eventArgs);
                        bUnBlockUiDone = true;
                    }
                    InternalDeleteProfile(androidProfile);
                }
                else
                {
                    // Uses the default CancelByUser reason. CancelSync returns at once unless this
                    // profile is the one being synced.
                    CancelSync(profile);
                    // When bClientTrigger is true, no delete request is sent back to the device;
                    // only the local cancel and removal happen.
                    if (! bClientTrigger)
                    {
                        if (androidProfile.UsbPeer != null)
                        {
                            Thread thD = new Thread(new ParameterizedThreadStart(thDeleteProfile));
                            thD.IsBackground = true;
                            // Unlike RealSync, a failure to set STA is only logged here, and the
                            // delete thread is started anyway.
                            if (!thD.TrySetApartmentState(ApartmentState.STA))
                            {
                                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", failed to run thDeleteProfile as STA");
                            }
                            thD.Start(androidProfile);
                        }
                        else if (androidProfile.AddpPeer != null)
                        {
                            // A WiFi peer is asked to delete by GUID through the ADDP peer
                            // manager. A USB peer takes precedence when both are set.
                            addpPeerManager.DeleteProfile(androidProfile.GetGUID());
                        }
                    }

                    // Raised before InternalDeleteProfile, in the same order as the disconnected
                    // branch.
                    if (ProfileRemoved != null)
                    {
                        Plugin.ProfileUIEventArgs eventArgs = new Plugin.ProfileUIEventArgs(androidProfile.ProfileUI);
                        ProfileRemoved(this, (EventArgs)eventArgs);
                        bUnBlockUiDone = true;
                    }
                    InternalDeleteProfile(androidProfile);
                }
            }

            if (!bUnBlockUiDone)
            {
                if (ProfileRemoved != null)
                {
                    Plugin.ProfileUIEventArgs eventArgs = new Plugin.ProfileUIEventArgs(null);
                    ProfileRemoved(this, (EventArgs)eventArgs);
                    Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", bUnBlockUiDone is false, so send null profile to ProfileRemoved to unblock MainUI");
                }
                else
                {
                    Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", ProfileRemoved is null, MainUI is not unblocked");
                }
            }
        }
        
        public ProfileInfoStoreNS.ProfileInfoStore ProfileInfoStoreInstance
        {
            get
            {
                return _profileStore;
            }
        }

        /// <summary>
        /// Null until backgroundWorker_DoWork succeeds; Sync checks it to decide whether the engine
        /// still has to be obtained.
        /// </summary>
        public SyncEngine.SyncEngine SyncEngineInstance
        {
            get
            {
                return _syncEngine;
            }
        }

        /// <summary>
        /// Creates the file sync engine on first read. Setting null makes the next read create a
        /// new one.
        /// </summary>
        private FileSyncEngine FileSyncEngineInstance
        {
            get
            {
                if (_fileSyncEngine == null)
                {
                    _fileSyncEngine = new FileSyncEngine();
                }

                return _fileSyncEngine;
            }
            set
            {
                _fileSyncEngine = value;
            }
        }

        /// <summary>
        /// Same lazy pattern as FileSyncEngineInstance, used for WiFi and ADB cancels.
        /// </summary>
        private FtpSyncEngine FtpSyncEngineInstance
        {
            get
            {
                if (_ftpSyncEngine == null)
                {
                    _ftpSyncEngine = new FtpSyncEngine();
                }

                return _ftpSyncEngine;
            }
            set
            {
                _ftpSyncEngine = value;
            }
        }

        /// <summary>
        /// Starts the asynchronous sync chain and returns true once it is running; it does not wait
        /// for the sync to finish. Later failures reach the caller only through
        /// progress_report_func with SPR_FAIL_TO_START_AND_SHOW_ERROR and a code string.
        /// </summary>
        public bool Sync(Plugin.Profile profile, Plugin.ProfileOptions option, ProgressReport progress_report_func, ConflictHandle conflict_handle_func, ErrorReport error_report_func)
        {
            AndroidProfile androidProfile = profile as AndroidProfile;

            // Per-run fields are reset before any check, so a rejected call still replaces the
            // stored callbacks and sync profile.
            _syncProfile = profile;
            _bDoingPimSync = false;
            _SyncCanceller = SyncCanceller.Undefined;
            _progress_report_func = progress_report_func;
            _conflict_handle_func = conflict_handle_func;
            _error_report_func = error_report_func;
            _unCurrentItems = 0;
            _unTotalItems = 0;
            _unProgress = 0;
            _lstSkippedItemInfo.Clear();

            // A profile that is not an AndroidProfile fails at once with code string "0x0FFF" and
            // Code_UndefinedError in the XML log.
            if (androidProfile == null)
            {
                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + "The input profile is not AndroidProfile!");
                if (_progress_report_func != null)
                {
                    _progress_report_func(profile, 0
                        , Plugin.SyncProgressReportAction.SPR_FAIL_TO_START_AND_SHOW_ERROR
                        , Plugin.SyncProgressReportContent.None
                        , "0x0FFF");
                }
                Log.WriteXML(profile.GetName(), profile.GetLastSyncTime(), Utilities.Status.Failed, Log.Code_UndefinedError);
                return false;
            }

            // Reports SPR_CONNECT at 0 before any background work starts.
            if (_progress_report_func != null)
            {
                _progress_report_func(profile, 0, Plugin.SyncProgressReportAction.SPR_CONNECT, SyncProgressReportContent.None, "");
            }

            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = false;
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            // When the engine already exists, the empty handler yields result 0, so completion
            // goes straight to the FOTA step.
            if (SyncEngineInstance == null)
            {
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            }
            else
            {
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWorkEmpty);
            }
            // BackgroundWorker raises RunWorkerCompleted through the synchronization context
            // captured here. If Sync is called on a WinForms UI thread, the completion handlers
            // run back on that thread.
            backgroundWorker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// Result 0 is the success code that backgroundWorker_RunWorkerCompleted checks for.
        /// </summary>
        void backgroundWorker_DoWorkEmpty(object sender, DoWorkEventArgs e)
        {
            e.Result = 0;
        }

        /// <summary>
        /// On success e.Result stays null. The completion handler treats a non-Int32 result as 0,
        /// so null counts as success.
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                _syncEngine = SyncEngine.SyncEngine.Instance;
            }
            catch (Exception ex)
            {
                int retCode = 0;
                if (ex.Message != null && ex.Message.Contains("Microsoft.Synchronization, Version=1.0.0.0"))
                {
                    retCode = Log.Code_NoPIMSynDependency;
                }
                else
                {
                    retCode = Log.Code_NoPIMSynDependency;
                }
                // A non-zero result makes the completion handler report failure and stop the
                // chain.
                e.Result = retCode;
                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", SyncEngine.SyncEngine.Instance has Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                    + "\r\nInnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "")
                    + "\r\nInnerStackTrace: " + ((ex.InnerException != null) ? ex.InnerException.StackTrace : ""));
            }
        }

        /// <summary>
        /// First completion step: a non-zero Int32 result ends the sync with a failure report.
        /// Otherwise it saves the profile configuration and starts the FOTA wait worker. Example: a
        /// result of 26 is reported as "0x001A", because the format pads the hex to four digits.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_syncProfile != null)
            {
                AndroidProfile ap = _syncProfile as AndroidProfile;
                int retCode = 0;
                if (e.Result is Int32)
                {
                    retCode = (Int32)e.Result;
                }

                if (retCode != 0)
                {
                    // Stamps the failure time on the profile UI before the failure is reported.
                    ap.ProfileUI.LastSyncTimeUtc_Failed = System.DateTime.UtcNow;
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(ap, 0
                            , Plugin.SyncProgressReportAction.SPR_FAIL_TO_START_AND_SHOW_ERROR
                            , Plugin.SyncProgressReportContent.None
                            , String.Format("0x{0:X4}", retCode));
                    }
                    Log.WriteXML(ap.GetName(), ap.GetLastSyncTime(), Utilities.Status.Failed, retCode);
                }
                else
                {
                    // If the engine is still null after a zero result, nothing further happens and
                    // no report is made.
                    if (SyncEngineInstance != null)
                    {
                        ap.ProfileUI.ConfigurationSaved();
                        BackgroundWorker backgroundWorker = new BackgroundWorker();
                        backgroundWorker.WorkerSupportsCancellation = false;
                        backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorkerFOTA_DoWork);
                        backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerFOTA_RunWorkerCompleted);
                        // The profile is passed as the worker argument and arrives in
                        // backgroundWorkerFOTA_DoWork as e.Argument.
                        backgroundWorker.RunWorkerAsync(ap);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the sync while the USB peer's FOTA state is PREP, and fails it while the state is
        /// FOTA. Profiles without a USB peer return 0 immediately.
        /// </summary>
        void backgroundWorkerFOTA_DoWork(object sender, DoWorkEventArgs e)
        {
            AndroidProfile androidProfile = e.Argument as AndroidProfile;
            int retCode = 0;

            if (androidProfile.UsbPeer != null)
            {
                // The state object is both the lock and the Monitor wait target, so the code that
                // changes the state must pulse this same object to wake the wait.
                lock (androidProfile.UsbPeer.FotaUpgradeState)
                {
                    // States are compared by their names as strings; FOTA fails the sync with
                    // Code_FotaIsUpgradingWhenDoSyncing.
                    if (androidProfile.UsbPeer.FotaUpgradeState.ToString() == USBAndroid.FOTA_UPGRADE_STATE.FOTA.ToString("G"))
                    {
                        Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", USBPeer of the AndroidProfile is FOTAing");
                        retCode = Log.Code_FotaIsUpgradingWhenDoSyncing;
                    }
                    else
                    {
                        try
                        {
                            while (androidProfile.UsbPeer.FotaUpgradeState.ToString() == USBAndroid.FOTA_UPGRADE_STATE.PREP.ToString("G"))
                            {
                                Log.WriteLog(FOTA.FotaUpgrader.LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", blocked since FotaUpgradeState is PREP");
                                // Monitor.Wait releases the lock while waiting and takes it back
                                // before returning. The loop rechecks the state after each wake.
                                Monitor.Wait(androidProfile.UsbPeer.FotaUpgradeState);
                            }

                            Log.WriteLog(FOTA.FotaUpgrader.LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", unblocked since FotaUpgradeState is " + androidProfile.UsbPeer.FotaUpgradeState.ToString());
                        }
                        catch (Exception ex)
                        {
                            // An exception during the wait is only logged. The result stays 0, so
                            // the sync still goes ahead.
                            Log.WriteLog(FOTA.FotaUpgrader.LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", unblocked since exception is thrown: " + ex.Message);
                        }
                    }
                }
            }
            e.Result = retCode;
        }

        /// <summary>
        /// Second completion step: the same failure handling as the first, and on result 0 it calls
        /// RealSync.
        /// </summary>
        void backgroundWorkerFOTA_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (_syncProfile != null)
            {
                AndroidProfile ap = _syncProfile as AndroidProfile;
                int retCode = 0;
                if (e.Result is Int32)
                {
                    retCode = (Int32)e.Result;
                }

                if (retCode != 0)
                {
                    ap.ProfileUI.LastSyncTimeUtc_Failed = System.DateTime.UtcNow;
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(ap, 0
                            , Plugin.SyncProgressReportAction.SPR_FAIL_TO_START_AND_SHOW_ERROR
                            , Plugin.SyncProgressReportContent.None
                            , String.Format("0x{0:X4}", retCode));
                    }
                    Log.WriteXML(ap.GetName(), ap.GetLastSyncTime(), Utilities.Status.Failed, retCode);
                }
                else
                {
                    RealSync(ap);
                }
            }
        }

        /// <summary>
        /// Prepares the connection and starts thConnect on a background STA thread. It returns
        /// false after reporting when no usable peer exists or the thread cannot be made STA. Each
        /// failure sets SyncStage back to UNDEFINED, which makes CancelSync return early.
        /// </summary>
        public bool RealSync(AndroidProfile androidProfile)
        {
            Plugin.Profile profile = (Plugin.Profile)androidProfile;

            // The ignore flag is cleared first, so only this run's checks can set it.
            androidProfile.ProfileUI._SyncIgnoreItem = AndroidUI.SyncIgnoreItem.None;
            if (androidProfile.ProfileUI.SyncContactsRequest 
                || androidProfile.ProfileUI.SyncCalendarRequest 
                || androidProfile.ProfileUI.SyncTasksRequest)

            {
                // PIM items are marked PIMApplicationNone when no PIM application is set, or when
                // Outlook is chosen but is not installed or has not completed its first run. The
                // sync goes on for the other items.
                if (GlobalSetting.PIMApplication == GlobalSetting._NoApplication)
                {
                    androidProfile.ProfileUI._SyncIgnoreItem = AndroidUI.SyncIgnoreItem.PIMApplicationNone;
                    Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name +
                    ", ignore PIM sync since PIMApplication is None");

                }
                else
                {
                    if (GlobalSetting.PIMApplication == GlobalSetting._Outlook)
                    {
                        if ((Utilities.ApplicationChecker.IsOutlookInstalled() == false)
                            || Utilities.ApplicationChecker.IsOutlookFirstRunDone() == false)
                        {
                            androidProfile.ProfileUI._SyncIgnoreItem = AndroidUI.SyncIgnoreItem.PIMApplicationNone;
                            Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name +
                            ", ignore PIM sync since PIMApplication is Outlook but IsOutlookInstalled: " +
                            Utilities.ApplicationChecker.IsOutlookInstalled()
                            + ", and IsOutlookFirstRunDone:" + Utilities.ApplicationChecker.IsOutlookFirstRunDone());

                        }
                   }
                }
            }

            // PAIRED is set before the connection checks. The failure paths below reset it to
            // UNDEFINED.
            androidProfile.SyncStage = SyncStage.PAIRED;
            if (androidProfile.UsbPeer != null)
            {
                // A USB peer whose ComPort starts with "ADB" is treated as an ADB connection and
                // any other as plain USB. A USB peer takes precedence over an ADDP peer.
                if (androidProfile.UsbPeer.ComPort.StartsWith("ADB"))
                {
                    androidProfile.SyncConnection = Connection.ADB;
                }
                else
                {
                    androidProfile.SyncConnection = Connection.USB;
                }
            } 
            else if (androidProfile.AddpPeer != null)
            {
                androidProfile.SyncConnection = Connection.WiFi;
                // A WiFi peer with a null or empty IP fails with "0x0003" and
                // Code_NoValidAddressAvailable.
                if (String.IsNullOrEmpty(androidProfile.AddpPeer.Ip))
                {
                    Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", the addp peer inside the profile has empty IP");
                    androidProfile.ProfileUI.LastSyncTimeUtc_Failed = System.DateTime.UtcNow;
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(profile, 0
                            , Plugin.SyncProgressReportAction.SPR_FAIL_TO_START_AND_SHOW_ERROR
                            , Plugin.SyncProgressReportContent.None
                            , "0x0003");
                    }
                    Log.WriteXML(profile.GetName(), profile.GetLastSyncTime(), Utilities.Status.Failed, Log.Code_NoValidAddressAvailable);
                    androidProfile.SyncStage = SyncStage.UNDEFINED;
                    return false;
                }
                ADDP.ADDPPeerManager addpPeerManager = ADDP.ADDPPeerManager.GetInstance();
                if (addpPeerManager == null)
                {
                    Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", addp peer manager is null");
                    androidProfile.ProfileUI.LastSyncTimeUtc_Failed = System.DateTime.UtcNow;
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(profile, 0
                            , Plugin.SyncProgressReportAction.SPR_FAIL_TO_START_AND_SHOW_ERROR
                            , Plugin.SyncProgressReportContent.None
                            , "0x0FFF");
                    }
                    Log.WriteXML(profile.GetName(), profile.GetLastSyncTime(), Utilities.Status.Failed, Log.Code_UndefinedError);
                    androidProfile.SyncStage = SyncStage.UNDEFINED;
                    return false;
                }
                // Removed first, so that a sync still pending does not leave a second subscription.
                addpPeerManager.InitSyncDone -= new EventHandler(_peerManager_InitSyncDone);
                // Handler for the ADDP InitSyncDone event.
                addpPeerManager.InitSyncDone += new EventHandler(_peerManager_InitSyncDone);
            }
            else
            {
                // A profile with neither a USB nor an ADDP peer fails the same way as a WiFi peer
                // without an IP.
                androidProfile.SyncConnection = Connection.UNDEFINED;
                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", the no valid pper insides the profile");
                androidProfile.ProfileUI.LastSyncTimeUtc_Failed = System.DateTime.UtcNow;
                if (_progress_report_func != null)
                {
                    _progress_report_func(profile, 0
                        , Plugin.SyncProgressReportAction.SPR_FAIL_TO_START_AND_SHOW_ERROR
                        , Plugin.SyncProgressReportContent.None
                        , "0x0003");
                }
                Log.WriteXML(profile.GetName(), profile.GetLastSyncTime(), Utilities.Status.Failed, Log.Code_NoValidAddressAvailable);
                androidProfile.SyncStage = SyncStage.UNDEFINED;
                return false;
            }

            Thread thC = new Thread(new ThreadStart(thConnect));
            thC.IsBackground = true;
            // Here, unlike in DeleteProfile, failing to set STA fails the sync before the thread
            // starts.
            if (!thC.TrySetApartmentState(ApartmentState.STA))
            {
                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", failed to run thConnect as STA");
                androidProfile.ProfileUI.LastSyncTimeUtc_Failed = System.DateTime.UtcNow;
                if (_progress_report_func != null)
                {
                    _progress_report_func(profile, 0
                        , Plugin.SyncProgressReportAction.SPR_FAIL_TO_START_AND_SHOW_ERROR
                        , Plugin.SyncProgressReportContent.None
                        , "0x0FFF");
                }
                Log.WriteXML(profile.GetName(), profile.GetLastSyncTime(), Utilities.Status.Failed, Log.Code_UndefinedError);
                androidProfile.SyncStage = SyncStage.UNDEFINED;
                return false;
            }

            thC.Start();
            return true;
        }

        /// <summary>
        /// Convenience overload that records CancelByUser as the reason.
        /// </summary>
        public void CancelSync(Plugin.Profile profile)
        {
            CancelSync(profile, AndroidProfileManager.SyncCanceller.CancelByUser);
        }

        /// <summary>
        /// Cancels the current sync for the given profile. It returns early when the profile is not
        /// the one being synced, when its stage is UNDEFINED, or when its connection is UNDEFINED.
        /// A connection-disconnect cancel is ignored for WiFi syncs. Otherwise it sets CANCELLED,
        /// reports, interrupts the WiFi init-sync if needed, and stops the active engine.
        /// </summary>
        public void CancelSync(Plugin.Profile profile, AndroidProfileManager.SyncCanceller syncCanceller)
        {
            if (!(profile is AndroidProfile))
            {
                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", profile in the argument is not AndroidProfile");
                return;
            }

            if ((_syncProfile == null) || !_syncProfile.Equals(profile))
            {
                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", profile is not equal to the current sync profile");
                return;
            }

            AndroidProfile androidProfile = profile as AndroidProfile;
            // Recorded before the stage and connection checks, so it keeps the latest reason even
            // when a check below returns early.
            _SyncCanceller = syncCanceller;
            Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", canceller:" + _SyncCanceller.ToString("G"));

            if (androidProfile.SyncStage == SyncStage.UNDEFINED)
            {
                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", current sync profile is in the UNDEFINED state");
                return;
            }

            Connection connection = androidProfile.SyncConnection;
            if (connection == Connection.UNDEFINED)
            {
                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", SyncConnection is UNDEFINED");
                androidProfile.SyncStage = SyncStage.UNDEFINED;
                return;
            }

            // Example: a USB disconnect during a WiFi sync arrives as CancelByConnectionDisconnect
            // with connection WiFi, and the sync is left running.
            if ((SyncCanceller.CancelByConnectionDisconnect == _SyncCanceller)
                && ((Connection.USB != connection) && (Connection.ADB != connection)))
            {
                Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", skip cancel sync since USB disconnect by not doing USB & ADB sync");
                return;
            }

            // Depends on SyncStage's numeric order: only stages from SET_PHONE_INFO through
            // SYNC_TASK inclusive count as talking to the device.
            bool needNotifyDevice = (androidProfile.SyncStage >= SyncStage.SET_PHONE_INFO && androidProfile.SyncStage <= SyncStage.SYNC_TASK);

            androidProfile.SyncStage = SyncStage.CANCELLED;

            if (_progress_report_func != null)
            {
                // Reports SPR_FINISHED at 100 with code "0x000E" before the engines are stopped.
                _progress_report_func(androidProfile, 100, Plugin.SyncProgressReportAction.SPR_FINISHED, Plugin.SyncProgressReportContent.None, "0x000E");
            }

            if (needNotifyDevice)
            {
                // Only WiFi acts on needNotifyDevice, through the ADDP manager's
                // InterruptInitsync; USB and ADB syncs do not notify the device here.
                if (connection == Connection.WiFi)
                {
                    ADDP.ADDPPeerManager addpPeerManager = ADDP.ADDPPeerManager.GetInstance();
                    addpPeerManager.InterruptInitsync();
                }
            }
            if (_syncThread == null)
            {
                return;
            }

            // During a PIM sync the PIM engine is cancelled. Its exceptions are logged and not
            // rethrown.
            if (_bDoingPimSync)
            {
                try
                {
                    _syncEngine.CancelSync();
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", Force Cancel Sync on _syncEngine failed, " + ex.Message);
                }
            }
            else
            {
                // Outside PIM sync, USB uses the file sync engine while WiFi and ADB share the FTP
                // engine.
                if (connection == Connection.USB)
                {
                    FileSyncEngineInstance.CancelSync();
                }
                else if (connection == Connection.WiFi || connection == Connection.ADB)
                {
                    try
                    {
                        FtpSyncEngineInstance.CancelSync();
                    }
                    catch (Microsoft.Synchronization.SyncAbortedException ex)
                    {
                        Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", FtpSyncEngineInstance.CancelSync has SyncAbortedException; Abort the thread: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                    + "\r\nInnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "")
                    + "\r\nInnerStackTrace: " + ((ex.InnerException != null) ? ex.InnerException.StackTrace : ""));
                        if ((_syncThread.ThreadState != System.Threading.ThreadState.Aborted)
                            && (_syncThread.ThreadState != System.Threading.ThreadState.AbortRequested)
                            && (_syncThread.ThreadState != System.Threading.ThreadState.Stopped)
                            && (_syncThread.ThreadState != System.Threading.ThreadState.StopRequested)
                            && (_syncThread.ThreadState != System.Threading.ThreadState.Unstarted))
                        {
                            Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", do thread abort");
                            _syncThread.Abort();
                        }
                        _syncThread = null;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LOGTAG, Utilities.Level.Verbose, MethodBase.GetCurrentMethod().Name + ", FtpSyncEngineInstance.CancelSync has Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                    + "\r\nInnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "")
                    + "\r\nInnerStackTrace: " + ((ex.InnerException != null) ? ex.InnerException.StackTrace : ""));
                    }
                }
            }
        }

        /// <summary>
        /// Reports that this manager supports sync.
        /// </summary>
        public Boolean SupportSync()
        {
            return true;
        }

        /// <summary>
        /// Raises NotifyProfileChanged once per profile, with that profile's UI, whichever peer
        /// appeared.
        /// </summary>
        private void _PeerFound(object sender, EventArgs e)
        {
            if (NotifyProfileChanged != null)
            {
                foreach (AndroidProfile p in _Profiles)
                {
                    Plugin.ProfileUIEventArgs eventArgs = new Plugin.ProfileUIEventArgs(p.ProfileUI);
                    NotifyProfileChanged(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Same per-profile notification as _PeerFound, raised when a peer disappears.
        /// </summary>
        private void _PeerDisappeared(object sender, EventArgs e)
        {
            if (NotifyProfileChanged != null)
            {
                foreach (AndroidProfile p in _Profiles)
                {
                    Plugin.ProfileUIEventArgs eventArgs = new Plugin.ProfileUIEventArgs(p.ProfileUI);
                    NotifyProfileChanged(this, eventArgs);
                }
            }
        }
    }
}
