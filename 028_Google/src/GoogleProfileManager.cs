/*
 * Manages the Google sync profiles: it loads them from the shared profile store, adds new ones
 * when a peer appears, deletes them with their engine pairs, and runs a sync for one profile at a
 * time. A sync starts in Sync, which makes sure the sync engine exists, in the background if
 * needed. RealSync then checks that something can be synced and asks the profile to verify the
 * account. SyncWithVerifiedAccount starts a dedicated STA thread running thSync, which syncs each
 * selected pair in turn. Engine events drive the progress, error and history reports, and
 * CancelSync can stop the work through the shared _syncProfile, _syncThread and bCancelling state.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Plugin;
using ProfileInfoStoreNS;
using Utilities;
using UIControls;

namespace Google
{
    #region GoogleProfileManager

    /// <summary>
    /// Profile manager of the Google sync plugin.
    /// </summary>
    class GoogleProfileManager : Plugin.ProfileManager
    {
        /// <summary>
        /// The single connection interface this manager serves; the constructor subscribes only to
        /// peer managers whose GetConnectionInterface returns one of these strings.
        /// </summary>
        private String[] _ConnectionInterfaces = {"Google"};
        /// <summary>
        /// Holds the first instance ever constructed and is returned by GetInstance; later
        /// constructions do not replace it.
        /// </summary>
        private static Plugin.ProfileManager _Instance;
        /// <summary>
        /// Holds only GoogleProfile objects, loaded in the constructor and added in _PeerAdded.
        /// GetProfiles copies it into a Plugin.Profile array, so callers cannot change the list
        /// itself.
        /// </summary>
        private ArrayList _Profiles;
        private ProfileInfoStore _profileStore = ProfileInfoStore.Instance;

        /// <summary>
        /// The profile whose sync is in progress, or was started last. CancelSync compares against
        /// it, and every engine callback reports to it, so it must be set before the engine raises
        /// events.
        /// </summary>
        private Plugin.Profile _syncProfile;
        /// <summary>
        /// The STA background thread running thSync. SyncWithVerifiedAccount replaces it, and
        /// thSync clears it to null once the results are persisted.
        /// </summary>
        private Thread _syncThread;

        /// <summary>
        /// The percentage last sent by _syncEngine_SyncProgress, from 0 to 100. The per-item header
        /// reports and _syncEngine_UpdateLocalProgressReport resend it, so the bar does not jump
        /// back while a new item starts or local items are analysed.
        /// </summary>
        private uint _globalProgress;

        /// <summary>
        /// Indicates that the synchronization is cancelling.
        /// </summary>
        private bool bCancelling = false;

        /// <summary>
        /// Records what cancelled the sync. Sync resets it to Undefined, and CancelSync stores the
        /// value passed in and logs it by name.
        /// </summary>
        public enum SyncCanceller
        {
            /// <summary>
            /// Undefined canceller
            /// </summary>
            Undefined = 0x00,

            /// <summary>
            /// Sync canceled by user.
            /// </summary>
            CancelByUser = 0x01,

            /// <summary>
            /// Sync canceled by computer power suspension.
            /// </summary>
            CancelByPowerSuspend = 0x02,

            /// <summary>
            /// Sync canceled by network disconnection.
            /// </summary>
            CancelByNetworkDisconnect = 0x03
        }

        /// <summary>
        /// Indicates the type of canceller to cancel the synchronization.
        /// </summary>
        private SyncCanceller _SyncCanceller = SyncCanceller.Undefined;

        /// <summary>
        /// Callbacks handed in by the latest Sync call. They are kept in fields because the sync
        /// thread and the engine event handlers report through them long after Sync has returned,
        /// and they may be null.
        /// </summary>
        ProgressReport _progress_report_func;
        ConflictHandle _conflict_handle_func;
        ErrorReport _error_report_func;

        // For reporting progress of Sync
        private String ReportingProvider = String.Empty;

        #region public event

        /// <summary>
        /// Indicates that the Profile had been added.
        /// </summary>
        /// <remarks>
        /// The "value" is an instance of <see cref="Profile"/>
        /// </remarks>
        public event EventHandler ProfileAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._ProfileAdded += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._ProfileAdded -= value;
            }
        }
        /// <summary>
        /// Backing delegate for ProfileAdded. The add and remove accessors are synchronized on this
        /// instance, while invocation reads the field without a lock.
        /// </summary>
        private EventHandler _ProfileAdded;

        /// <summary>
        /// Indicates that the Profile had been removed.
        /// </summary>
        /// <remarks>
        /// The "value" is an instance of <see cref="Profile"/>
        /// </remarks>
        public event EventHandler ProfileRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._ProfileRemoved += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._ProfileRemoved -= value;
            }
        }
        /// <summary>
        /// Backing delegate for ProfileRemoved, raised by Delete before the profile's pairs and
        /// store record are removed.
        /// </summary>
        private EventHandler _ProfileRemoved;

        /// <summary>
        /// Indicates that <see cref="GoogleProfileManager"/> had notified that a profile changed.
        /// </summary>
        /// <remarks>
        /// The "value" is an instance of <see cref="ProfileEventArgs"/>
        /// </remarks>
        public event EventHandler NotifyProfileChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._NotifyProfileChanged += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._NotifyProfileChanged -= value;
            }
        }
        /// <summary>
        /// Backing delegate for NotifyProfileChanged, raised for every profile on peer events and
        /// for the synced profile at the end of thSync.
        /// </summary>
        private EventHandler _NotifyProfileChanged;

        /// <summary>
        /// Exposes the shared store that this manager loaded its profiles from and writes changes
        /// back to.
        /// </summary>
        public ProfileInfoStoreNS.ProfileInfoStore ProfileInfoStoreInstance
        {
            get
            {
                return this._profileStore;
            }
        }

        /// <summary>
        /// Null when the engine could not be created, both in the constructor and in the background
        /// retry. Sync tests this to decide whether the initialisation must be retried first.
        /// </summary>
        public SyncEngine.SyncEngine SyncEngineInstance
        {
            get
            {
                return this._syncEngine;
            }
        }

        #endregion


        /// <summary>
        /// The constructor of GoogleProfileManager.
        /// </summary>
        public GoogleProfileManager()
        {
            // The list must exist before the store is enumerated, since each matching record is
            // added to it.
            _Profiles = new ArrayList();
            if (null == _Instance)
            {
                _Instance = this;
            }
            this._syncProfile = null;

            //   Profile initializing
            _profileStore.ProfileInfoStoreError += new EventHandler<ProfileInfoStoreNS.ProfileInfoErrorArgs>(_profileStore_ProfileInfoStoreError);
            // The error handler is attached before the store is opened, so open failures reach
            // _profileStore_ProfileInfoStoreError. That handler forwards them only once an error
            // callback has been set by Sync.
            _profileStore.OpenProfileInfoStore();
            // Rebuilds a GoogleProfile from each stored record whose target type is Google,
            // copying credentials, pair ids, local targets, last sync times, schedule and default
            // conflict action. Records of other target types are left in the store untouched.
            foreach (ProfileInfoStoreNS.ProfileInfo info in _profileStore)
            {
                if (info.OSType == ProfileInfoStoreNS.ProfileInfo.TargetType.Google)
                {
                    GoogleProfile device = new GoogleProfile(this, info.Id, info.ProfileName, info.DeviceName);
                    device.Password = info.Password;
                    device.ContactsPairId = info.ContactsPairId;
                    device.CalendarPairId = info.CalendarPairId;
                    device.TasksPairId = info.TasksPairId;
                    device.PicasaPairId = info.PicasaPairId;
                    device.YoutubePairId = info.YoutubePairId;
                    device.LocalContacts = info.LocalContacts;
                    device.LocalCalendar = info.LocalCalendar;
                    device.LocalTasks = info.LocalTasks;
                    device.LocalPicasa = info.LocalPicasa;
                    device.bPicasaAlbumsPrivate = info.bPicasaAlbumsPrivate;
                    device.LocalYoutube = info.LocalYoutube;
                    device.LastSyncTimeUtc_Contacts = info.LastSyncTimeUtc_Contacts;
                    device.LastSyncTimeUtc_Calendar = info.LastSyncTimeUtc_Calendar;
                    device.LastSyncTimeUtc_Tasks = info.LastSyncTimeUtc_Tasks;
                    device.LastSyncTimeUtc_Picasa = info.LastSyncTimeUtc_Picasa;
                    device.LastSyncTimeUtc_Youtube = info.LastSyncTimeUtc_Youtube;
                    device.LastSyncTimeUtc_Failed = info.LastSyncTimeUtc_Failed;
                    device.SyncItems = info.SyncItems;
                    device.SavePassword = info.SavePassword;
                    device.Schedule = info.Schedule;
                    device.DefaultAction = info.DefaultAction;
                    device.ProfileCreateTimeUtc = info.ProfileCreateTimeUtc;
                    this._Profiles.Add(device);
                }
            }

            // Listens only to peer managers whose interface matches one of _ConnectionInterfaces.
            // Connect and disconnect events are subscribed only when the manager implements
            // IConnectablePeerManager.
            foreach (Plugin.PeerManager thePeerManager in Plugin.PeerManagerLoader.PeerManagers)
            {
                foreach (String theService in _ConnectionInterfaces)
                {
                    if (theService == thePeerManager.GetConnectionInterface())
                    {
                        thePeerManager.PeerAdded += new EventHandler(_PeerAdded);
                        if (thePeerManager is Plugin.IConnectablePeerManager)
                        {
                            ((Plugin.IConnectablePeerManager)thePeerManager).PeerConnected += new EventHandler(GoogleProfileManager_PeerConnected);
                            ((Plugin.IConnectablePeerManager)thePeerManager).PeerDisconnected += new EventHandler(GoogleProfileManager_PeerDisconnected);
                        }
                    }
                }
            }
            // Failure to create the engine is only logged. _syncEngine then stays null, and Sync
            // retries the creation on a BackgroundWorker before syncing.
            try
            {
                this._syncEngine = SyncEngine.SyncEngine.Instance;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", SyncEngine.SyncEngine.Instance has Exception: " + ex.Message + Environment.NewLine +
                       "StackTrace: " + ex.StackTrace + Environment.NewLine +
                       "InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + Environment.NewLine +
                       "InnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }

            {
                // Listens on power suspension
                PowerDetector pDetector = PowerDetector.GetInstance();
                // A power suspend cancels the running sync with the CancelByPowerSuspend
                // canceller.
                pDetector.PowerSuspend += new EventHandler(powerDetector_PowerSuspend);
            }
        }

        /// <summary>
        /// Cancel the synchronization when the computer power is suspended.
        /// </summary>
        void powerDetector_PowerSuspend(object sender, EventArgs e)
        {
            // Nothing is cancelled when no sync has ever been started.
            if (null != _syncProfile)
            {
                CancelSync(this._syncProfile, SyncCanceller.CancelByPowerSuspend);
            }
        }

        #region Plugin.ProfileManager implement

        /// <summary>
        /// Get the instance of this class.
        /// </summary>
        public static Plugin.ProfileManager GetInstance()
        {
            // Returns null until the first GoogleProfileManager has been constructed.
            return _Instance;
        }

        /// <summary>
        /// Returns the service string that this ProfileManager supports.
        /// </summary>
        /// <returns></returns>
        public String[] GetConnectionInterfaces()
        {
            // Returns the field itself, not a copy.
            return _ConnectionInterfaces;
        }

        /// <summary>
        /// Returns all of the profiles of this manager.
        /// </summary>
        /// <returns>Return the profile list of this manager.</returns>
        public Array GetProfiles()
        {
            // The returned array is a snapshot; later adds or deletes do not change it.
            return _Profiles.ToArray(typeof(Plugin.Profile));
        }

        /// <summary>
        /// Delete a profile from profile list.
        /// </summary>
        /// <param name="profile"></param>
        public void Delete(Plugin.Profile profile)
        {
            // A null profile, or one that this manager does not hold, is ignored silently.
            if (null == profile)
            {
                return;
            }

            if (!this._Profiles.Contains(profile))
            {
                return;
            }


            // The cast gives null for a profile that is not a GoogleProfile, and the later steps
            // dereference gprofile.
            GoogleProfile gprofile = profile as GoogleProfile;

            // cancel sync if it is syncing
            this.CancelSync(profile);
            // Any running sync of this profile is cancelled first. Then its tasks still in Waiting
            // status are removed from the shared queue, so that none starts after the profile has
            // gone. A failed cancellation is only logged.
            ProfileTaskQueue taskQueue = ProfileTaskQueue.GetInstance();

            {
                // cancel waiting tasks of the removing profile
                Array tasks = taskQueue.Tasks;
                // Iterates the array returned by Tasks, not the queue, so cancelling tasks during
                // the loop does not change what is being enumerated.
                foreach (ProfileTask task in tasks)
                {
                    if (profile.Equals(task.Profile) && (task.Status == ProfileTaskStatus.Waiting))
                    {
                        if (false == taskQueue.CancelWaitingTask(task))
                        {
                            Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", cancel waiting task failed");
                        }
                    }
                }
            }

            // Listeners hear of the removal while the profile still holds its pair ids and store
            // record.
            if (this._ProfileRemoved != null)
            {
                ProfileEventArgs profileEvent = new ProfileEventArgs(profile);
                this._ProfileRemoved(this, profileEvent);
            }
            // Each non-empty pair id is deleted from the engine. When the engine is null the pairs
            // are skipped, but the store record is still deleted.
            gprofile.DeleteProfileConfigurationPanel();
            if (null != this._syncEngine)
            {
                if (!String.IsNullOrEmpty(gprofile.ContactsPairId))
                {
                    this._syncEngine.DeletePair(gprofile.ContactsPairId);
                }
                if (!String.IsNullOrEmpty(gprofile.CalendarPairId))
                {
                    this._syncEngine.DeletePair(gprofile.CalendarPairId);
                }
                if (!String.IsNullOrEmpty(gprofile.TasksPairId))
                {
                    this._syncEngine.DeletePair(gprofile.TasksPairId);
                }
                if (!String.IsNullOrEmpty(gprofile.PicasaPairId))
                {
                    this._syncEngine.DeletePair(gprofile.PicasaPairId);
                }
                if (!String.IsNullOrEmpty(gprofile.YoutubePairId))
                {
                    this._syncEngine.DeletePair(gprofile.YoutubePairId);
                }
            }

            //remove the profile from the store
            this._profileStore.DeleteProfileInfo(gprofile.Id);
            // The store is saved right after the record is removed, so the deletion is persisted
            // before the profile leaves the in-memory list.
            this._profileStore.SaveProfileInfoStore();

            // Removed last, so a failure in any earlier step leaves the profile listed.
            this._Profiles.Remove(profile);
        }

        /// <summary>
        /// The event sink of sync operation. In this function will sync the file and settings with the peer device.
        /// </summary>
        /// <param name="profile">The Profile instance of this sync operation.</param>
        public bool Sync(Plugin.Profile profile, Plugin.ProfileOptions option, ProgressReport progress_report_func,
                                  ConflictHandle conflict_handle_func, ErrorReport error_report_func)
        {
            // Only GoogleProfile instances can be synced; anything else returns false with only a
            // log entry and no progress report.
            GoogleProfile gprofile = profile as GoogleProfile;
            if (null == gprofile)
            {
                Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", profile is null");
                return false;
            }

            // Every per-sync field is reset here, before any callback can fire, so events from
            // this run never use the callbacks, progress or cancel state of an earlier one. The
            // option argument is not used.
            this._syncProfile = profile;

            this._progress_report_func = progress_report_func;
            this._conflict_handle_func = conflict_handle_func;
            this._error_report_func = error_report_func;
            this._globalProgress = 0;

            // Flag for canceling the synchronization
            this.bCancelling = false;

            // The callback first receives 0 percent with no content, so the UI shows the sync as
            // started before any checks run.
            this._SyncCanceller = SyncCanceller.Undefined;
            #region Report initialized progress
            if (null != this._progress_report_func)
            {
                _progress_report_func(profile, 0, SyncProgressReportAction.Update, SyncProgressReportContent.None, "");
            }
            #endregion

            // The ignore flags are cleared at each start and read again in thSync to choose the
            // final result code.
            gprofile.IgnorePIM = false;
            gprofile.IgnorePicasa = false;
            gprofile.IgnoreYoutube = false;

            // Without an engine the method returns true at once. The worker retries engine
            // creation, and its completion handler either reports the failure or continues with
            // RealSync, so the outcome only reaches the caller through the progress callback.
            if (null == SyncEngineInstance)
            {
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerSupportsCancellation = false;
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                backgroundWorker.RunWorkerAsync();
            }
            else
            {
                // With an engine present, the result of RealSync is returned directly: false for a
                // missing engine or nothing to sync.
                return RealSync(gprofile);
            }

            return true;
        }//End of Sync function

        /// <summary>
        /// Initialize SyncEngine
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. On success e.Result stays null, which the completion
            // handler reads as error 0.
            try
            {
                this._syncEngine = SyncEngine.SyncEngine.Instance;
            }
            catch (Exception ex)
            {
                int nError;
                // Both branches set nError to 0x0018, so any exception from the engine is reported
                // with that code.
                if (ex.Message != null && ex.Message.Contains("Microsoft.Synchronization, Version=1.0.0.0"))
                {
                    nError = 0x0018;
                }
                else
                {
                    nError = 0x0018;
                }

                // The error code goes through e.Result because the completion handler cannot see
                // this method's exception.
                e.Result = nError;

                Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", SyncEngine.SyncEngine.Instance has Exception: " + ex.Message + Environment.NewLine +
                       "StackTrace: " + ex.StackTrace + Environment.NewLine +
                       "InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") + Environment.NewLine +
                       "InnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }
        }

        /// <summary>
        /// Runs when the engine initialisation attempt ends and uses the profile saved by Sync.
        /// With no profile set nothing happens; otherwise it either reports the failure or proceeds
        /// with RealSync.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null != this._syncProfile)
            {
                GoogleProfile gprofile = this._syncProfile as GoogleProfile;
                int nError = 0;
                // A non-int or null result counts as success (code 0).
                if (e.Result != null && e.Result is int)
                {
                    nError = (int)e.Result;
                }

                // A failure is reported with the code formatted as four upper-case hex digits,
                // e.g. 24 becomes "0x0018". The failure time is stamped and a Failed entry is
                // written to the history log.
                if (nError != 0)
                {
                    #region Handle error message
                    if (null != this._progress_report_func)
                    {
                        this._progress_report_func(gprofile, 0, SyncProgressReportAction.Error, SyncProgressReportContent.None, String.Format("0x{0:X4}", nError));
                    }
                    gprofile.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                    Log.WriteXML(gprofile.GetName(), gprofile.GetLastSyncTime(), Status.Failed, nError);
                    #endregion
                    return;
                }
                else
                {
                    // A null engine after a successful run means nothing is done; RealSync's own
                    // null check would report 0x0018.
                    if (null != this._syncEngine)
                    {
                        this.RealSync(gprofile);
                    }
                }
            }
        }

        /// <summary>
        /// The last check before account verification; it reports any failure through the progress
        /// callback and history log. It does not start the sync thread itself: that happens in
        /// SyncWithVerifiedAccount once verification has produced an error code or none.
        /// </summary>
        public bool RealSync(GoogleProfile gprofile)
        {
            // Reached when Sync is called directly with no engine, or when the engine was lost;
            // the failure is reported with 0x0018.
            if (null == this._syncEngine)
            {
                if (null != this._progress_report_func)
                {
                    this._progress_report_func(gprofile, 0, SyncProgressReportAction.Error, SyncProgressReportContent.None, "0x0018");
                }
                gprofile.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                Log.WriteXML(gprofile.GetName(), gprofile.GetLastSyncTime(), Status.Failed, 0x0018);

                return false;
            }

            // The profile's configuration is marked saved before the selection is checked.
            gprofile.ConfigurationSaved();

            // A type counts only when its SyncItems bit is set and its pair id is non-empty. If no
            // type qualifies, 0x0010 is reported. For example, Contacts selected but with an empty
            // ContactsPairId and nothing else selected fails here.
            if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Contacts) <= 0 || String.IsNullOrEmpty(gprofile.ContactsPairId))
                && (((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Calendar) <= 0 || String.IsNullOrEmpty(gprofile.CalendarPairId))
                && (((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Tasks) <= 0 || String.IsNullOrEmpty(gprofile.TasksPairId))
                && (((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Picasa) <= 0 || String.IsNullOrEmpty(gprofile.PicasaPairId))
                && (((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Youtube) <= 0 || String.IsNullOrEmpty(gprofile.YoutubePairId)))
            {
                #region Handle error
                if (null != this._progress_report_func)
                {
                    this._progress_report_func(gprofile, 0, SyncProgressReportAction.Error, SyncProgressReportContent.None, "0x0010");
                }
                gprofile.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                Log.WriteXML(gprofile.GetName(), gprofile.GetLastSyncTime(), Status.Failed, 0x0010);
                #endregion

                return false;
            }

            // Returns true once verification has been requested, not when the sync has finished.
            gprofile.VerifyAccountPassword();
            return true;
        }

        /// <summary>
        /// Continues a sync after account verification. A non-empty strErrorCode is a hex code to
        /// report as the failure; an empty one starts a fresh sync thread.
        /// </summary>
        public bool SyncWithVerifiedAccount(GoogleProfile gprofile, string strErrorCode)
        {
            // The code must be a hex string such as "0x0012"; Convert.ToInt32 with base 16 accepts
            // the 0x prefix, and a malformed code throws here.
            if (!String.IsNullOrEmpty(strErrorCode))
            {
                #region Handle error
                if (null != this._progress_report_func)
                {
                    this._progress_report_func(gprofile, 0, SyncProgressReportAction.Error, SyncProgressReportContent.None, strErrorCode);
                }
                gprofile.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                Log.WriteXML(gprofile.GetName(), gprofile.GetLastSyncTime(), Status.Failed, Convert.ToInt32(strErrorCode, 16));
                #endregion

                return false;
            }

            // A previous sync thread is aborted only while it is live, meaning none of the
            // Aborted, AbortRequested, Stopped, StopRequested or Unstarted flags is set. That
            // thread's ThreadAbortException handler in thSync then reports 0x000E.
            if ((this._syncThread != null) &&
                ((this._syncThread.ThreadState &
                    (ThreadState.Aborted
                    | ThreadState.AbortRequested
                    | ThreadState.Stopped
                    | ThreadState.StopRequested
                    | ThreadState.Unstarted))
                == 0))
            {
                this._syncThread.Abort();
            }

            // A background thread does not keep the process alive when the application exits.
            this._syncThread = new Thread(new ThreadStart(this.thSync));
            this._syncThread.IsBackground = true;

            // The apartment state must be set before Start; if it cannot be set to STA, nothing is
            // started and false is returned.
            if (!this._syncThread.TrySetApartmentState(ApartmentState.STA))
            {
                this._syncThread = null;
                return false;
            }

            // From here thSync runs asynchronously and reports through the callbacks stored by
            // Sync.
            this._syncThread.Start();

            return true;
        }

        /// <summary>
        /// Cancel the file/settings synchronization.
        /// </summary>
        /// <param name="profile">The profile to be canceled to sync</param>
        public void CancelSync(Plugin.Profile profile)
        {
            // A cancel without a stated reason is recorded as a user cancel.
            this.CancelSync(profile, SyncCanceller.CancelByUser);
        }

        /// <summary>
        /// Cancel the file/settings synchronization.
        /// </summary>
        /// <param name="profile">The profile to be canceled to sync</param>
        public void CancelSync(Plugin.Profile profile, SyncCanceller syncCanceller)
        {
            //Only the canceling item will get into the scope of this function
            if (null != this._syncProfile)
            {
                // A request for any profile other than the one syncing is ignored, so deleting an
                // idle profile does not disturb another profile's sync.
                if (!this._syncProfile.Equals(profile))
                {
                    return;
                }

                GoogleProfile gprofile = this._syncProfile as GoogleProfile;
                // The canceller is recorded and bCancelling is set before anything is stopped, so
                // progress events already on the way are dropped by the two progress handlers.
                this._SyncCanceller = syncCanceller;
                Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", canceller:" + this._SyncCanceller.ToString("G"));

                // Set a flag to indicate that we are canceling the synchronization 
                this.bCancelling = true;

                // When verification is still pending and could be cancelled, that alone stops the
                // sync: thSync was never started, and the cancel code 0x000E is reported right
                // away.
                if (gprofile.CancelVerifyAccountPassword())
                {
                    // After cancelling, should cause update to OOB window. 
                    if (null != this._progress_report_func)
                    {
                        this._progress_report_func(profile, 0, SyncProgressReportAction.Cancel, SyncProgressReportContent.None, "0x000E");
                    }
                    return;
                }
                //Only when the thread is sleeping or running, the synchronization is cancelled.
                if (null != this._syncThread)
                {
                    // The cancel is reported and passed to the engine only when the thread is
                    // sleeping (Background|WaitSleepJoin) or running (Running is 0, so the
                    // Background bit is masked off). A thread in any other state is left to finish.
                    if ((this._syncThread.ThreadState == (System.Threading.ThreadState.Background | System.Threading.ThreadState.WaitSleepJoin)) ||
                        ((this._syncThread.ThreadState & ~ThreadState.Background) == ThreadState.Running))
                    {
                        // After cancelling, should cause update to OOB window. 
                        if (null != this._progress_report_func)
                        {
                            // The UI gets the cancel report before the engine is told to stop. The
                            // engine is then expected to end SyncPair with a
                            // SyncCancelledException, which thSync catches.
                            this._progress_report_func(profile, 0, SyncProgressReportAction.Cancel, SyncProgressReportContent.None, "0x000E");
                        }

                        //Cancels the synchronization has initiated. This method is called by the synchronization caller.
                        if (null != this._syncEngine)
                        {
                            // The call returns once the engine has been asked to cancel. When the
                            // engine is null the attempt is only logged, and the thread runs on.
                            this._syncEngine.CancelSync();
                            return;
                        }
                        // Reached only for a running or sleeping thread with no engine; in every
                        // other thread state the method just falls through.
                        Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", failed to do call _syncEngine.CancelSync since _syncEngine is null");
                    }
                }
            }
        }

        /// <summary>
        /// Sync is always supported by this manager.
        /// </summary>
        public bool SupportSync()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Each peer handler raises NotifyProfileChanged once for every held profile, since any of
        /// them may show the peer's state. No event is raised when there are no listeners or no
        /// profiles.
        /// </summary>
        private void _PeerFound(object sender, EventArgs e)
        {
            if (this._NotifyProfileChanged != null)
            {
                foreach (GoogleProfile profile in this._Profiles)
                {
                    ProfileEventArgs profileEventArgs = new ProfileEventArgs((Plugin.Profile)profile);
                    this._NotifyProfileChanged(this, profileEventArgs);
                }
            }
        }

        /// <summary>
        /// Same fan-out as _PeerFound, for a peer that disappeared.
        /// </summary>
        private void _PeerDisappeared(object sender, EventArgs e)
        {
            if (this._NotifyProfileChanged != null)
            {
                foreach (GoogleProfile profile in this._Profiles)
                {
                    ProfileEventArgs profileEventArgs = new ProfileEventArgs((Plugin.Profile)profile);
                    this._NotifyProfileChanged(this, profileEventArgs);
                }
            }
        }

        /// <summary>
        /// Subscribed in the constructor only for peer managers that implement
        /// IConnectablePeerManager.
        /// </summary>
        private void GoogleProfileManager_PeerDisconnected(object sender, EventArgs e)
        {
            if (this._NotifyProfileChanged != null)
            {
                foreach (GoogleProfile profile in this._Profiles)
                {
                    ProfileEventArgs profileEventArgs = new ProfileEventArgs((Plugin.Profile)profile);
                    this._NotifyProfileChanged(this, profileEventArgs);
                }
            }
        }

        /// <summary>
        /// Same fan-out as the disconnect handler, raised when a peer connects.
        /// </summary>
        private void GoogleProfileManager_PeerConnected(object sender, EventArgs e)
        {
            if (this._NotifyProfileChanged != null)
            {
                foreach (GoogleProfile profile in this._Profiles)
                {
                    ProfileEventArgs profileEventArgs = new ProfileEventArgs((Plugin.Profile)profile);
                    this._NotifyProfileChanged(this, profileEventArgs);
                }
            }
        }

        /// <summary>
        /// Creates a new profile when a peer is added. The profile is persisted and announced only
        /// after the first-run account verification succeeds.
        /// </summary>
        private void _PeerAdded(object sender, EventArgs e)
        {
            // The profile and its configuration panel are built before verification, so a failed
            // verification leaves them unused and nothing is stored.
            GoogleProfile profile = new GoogleProfile(this);
            GoogleProfileConfigurationPanel configPanel = new GoogleProfileConfigurationPanel(profile, true);

            string account = string.Empty;
            string password = string.Empty;
            bool savePassword = false;
            // The account, password and save-password choice come back through the ref parameters.
            // The account also becomes the profile name.
            bool verifyAccountPassword = GoogleProfile.FirstRunVerifyAccountPassword(ref account, ref password, ref savePassword);
            if (!verifyAccountPassword)
            {
                return;
            }
            profile.Account = account;
            profile.Password = password;
            profile.SavePassword = savePassword;
            // New profiles start with no local media folders, public albums, manual scheduling and
            // the local side winning conflicts. lastWin and scheduleSync carry the same choices in
            // the engine's form.
            profile.ProfileName = account;
            profile.LocalPicasa = string.Empty;
            profile.bPicasaAlbumsPrivate = false;
            profile.LocalYoutube = string.Empty;
            profile.Schedule = ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Manually;
            SyncEngine.ScheduleSync scheduleSync = SyncEngine.ScheduleSync.Manually;
            profile.DefaultAction = ProfileInfoStoreNS.ProfileInfo.ConflictAction.LocalWin;
            string lastWin = "LocalWin";

            #region at default, create the contacts/calendar pair if "Contacts/Calendar" is not synced
            string application = string.Empty;
            // Any configured value other than the two recognised ones is logged as "None". The
            // value is used as the local application for contacts and calendar.
            switch (GlobalSetting.PIMApplication)
            {
                case "AlririoPIM":
                    application = "AlririoPIM";
                    break;
                case "Outlook":
                    application = "Outlook";
                    break;
                default:
                    application = "None";
                    break;
            }
            Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", default sync applications: " + application);

            // Contacts and Calendar are selected by default only when a PIM is installed. Their
            // pairs are created only when the engine also exists; otherwise the bits are set but
            // the pair ids stay empty, and RealSync rejects the profile until pairs exist.
            profile.SyncItems = 0;
            if (ApplicationChecker.IsPIMInstalled())
            {
                profile.SyncItems |= ProfileInfo.SyncItemType.Contacts;
                profile.LocalContacts = application;
                if (this._syncEngine != null)
                {
                    // Each pair is created with the local application, account, password and type
                    // name, then edited to apply the password, the conflict winner and the manual
                    // schedule.
                    profile.ContactsPairId = this._syncEngine.CreatePair(profile.LocalContacts, profile.Account, profile.Password, "Contacts");
                    this._syncEngine.EditPair(profile.ContactsPairId, profile.Password, lastWin, scheduleSync);
                }

                profile.SyncItems |= ProfileInfo.SyncItemType.Calendar;
                profile.LocalCalendar = application;
                if (this._syncEngine != null)
                {
                    profile.CalendarPairId = this._syncEngine.CreatePair(profile.LocalCalendar, profile.Account, profile.Password, "Calendar");
                    this._syncEngine.EditPair(profile.CalendarPairId, profile.Password, lastWin, scheduleSync);
                }
            }
            else
            {
                Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", IsPIMInstalled() is false so not sync Contacts/Calendar at default");
            }
            #endregion

            // A profile that cannot be converted throws out of the event handler, after any engine
            // pairs were created but before anything is stored.
            ProfileInfo newProfileInfo = GoogleProfile.ConvertToProfileInfo(profile);
            if (null == newProfileInfo)
            {
                throw new Exception("Cannot convert the Google Profile to Profile info!");
            }
            // Saved to the store before it is added to the list, so a failed save leaves no
            // unsaved profile in memory.
            this._profileStore.SetProfileInfo(newProfileInfo);
            this._profileStore.SaveProfileInfoStore();
            this._Profiles.Add(profile);

            // ProfileAdded is raised only after the profile is stored and listed.
            if (this._ProfileAdded != null)
            {
                ProfileEventArgs eventArgs = new ProfileEventArgs(profile);
                this._ProfileAdded(this, eventArgs);
            }
        }

        /// <summary>
        /// internal sync
        /// </summary>
        private void thSync()
        {
            // Runs on the STA thread from SyncWithVerifiedAccount. It syncs each qualifying type
            // in a fixed order: contacts, calendar, tasks, then the two media types. Afterwards it
            // reports one outcome, writes history, raises NotifyProfileChanged and persists the
            // profile.
            GoogleProfile gprofile = this._syncProfile as GoogleProfile;
            // totalItemType is the divisor in every progress formula, so it must count exactly the
            // sections below that will run. Media types flagged to be ignored are not counted. For
            // example, Contacts plus Tasks selected with both pair ids set gives 2.
            this.totalItemType = 0;
            this.syncedItemType = 0;
            if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Contacts) > 0) && !String.IsNullOrEmpty(gprofile.ContactsPairId))
            {
                this.totalItemType++;
            }
            if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Calendar) > 0) && !String.IsNullOrEmpty(gprofile.CalendarPairId))
            {
                this.totalItemType++;
            }
            if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Tasks) > 0) && !String.IsNullOrEmpty(gprofile.TasksPairId))
            {
                this.totalItemType++;
            }
            if (!gprofile.IgnorePicasa)
            {
                if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Picasa) > 0) && !String.IsNullOrEmpty(gprofile.PicasaPairId))
                {
                    this.totalItemType++;
                }
            }
            if (!gprofile.IgnoreYoutube)
            {
                if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Youtube) > 0) && !String.IsNullOrEmpty(gprofile.YoutubePairId))
                {
                    this.totalItemType++;
                }
            }
            // An empty strErrorCode means no error. syncCancelled marks an engine cancel, which
            // skips the success and ignore reports.
            string strErrorCode = string.Empty;
            bool syncCancelled = false;

            {
                try
                {
                    // The PIM check runs only when at least one PIM type qualifies. It sets
                    // IgnorePIM when no PIM application is configured, or when the configured
                    // application is not installed or not yet through its first run.
                    if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Contacts) > 0 && !String.IsNullOrEmpty(gprofile.ContactsPairId)) ||
                        (((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Calendar) > 0 && !String.IsNullOrEmpty(gprofile.CalendarPairId)) ||
                        (((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Tasks) > 0 && !String.IsNullOrEmpty(gprofile.TasksPairId)))
                    {
                        if (GlobalSetting.PIMApplication == "None")
                        {
                            gprofile.IgnorePIM = true;
                            Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", ignore PIM sync since PIMApplication is None");
                        }
                        else if (GlobalSetting.PIMApplication == "Outlook")
                        {
                            //if we are forcing to auto sync when outlook has not been installed and first run
                            if (!ApplicationChecker.IsOutlookInstalled() || !ApplicationChecker.IsOutlookFirstRunDone())
                            {
                                gprofile.IgnorePIM = true;
                                Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", ignore PIM sync since PIMApplication is Outlook but IsOutlookInstalled: " + ApplicationChecker.IsOutlookInstalled() + ", and IsOutlookFirstRunDone:" + ApplicationChecker.IsOutlookFirstRunDone());
                            }
                        }
                    }

                    // IgnorePIM skips contacts and calendar but not tasks, which is checked
                    // outside this block. Skipped items still count in totalItemType, so the bar
                    // cannot reach 100 percent through the formulas alone.
                    if (!gprofile.IgnorePIM)
                    {
                        #region Contacts
                        // Each section follows the same steps: send a header report at the current
                        // global progress, attach the four engine handlers, sync the pair, read
                        // back its last sync time and detach the handlers. Then ReportingProvider
                        // is cleared and syncedItemType is increased.
                        if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Contacts) > 0) && !String.IsNullOrEmpty(gprofile.ContactsPairId))
                        {
                            #region Report and Handle summary title
                            if (null != _progress_report_func)
                            {
                                _progress_report_func(this._syncProfile, (int)this._globalProgress, SyncProgressReportAction.Update, SyncProgressReportContent.Contacts, "");
                            }
                            #endregion

                            #region Register system event
                            // Handlers are attached per pair and removed straight after, so the
                            // engine reports to this manager only while one of its pairs is
                            // syncing.
                            this._syncEngine.SyncProgress += new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                            this._syncEngine.ConflictDetected += new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                            this._syncEngine.ErrorReport += new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                            this._syncEngine.UpdateLocalProgressReport += new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                            // Runs synchronously on this thread; a cancel from CancelSync surfaces
                            // here as a SyncCancelledException.
                            this._syncEngine.SyncPair(gprofile.ContactsPairId, false);
                            // The new last sync time is stored on the profile and persisted with
                            // it at the end of this method.
                            gprofile.LastSyncTimeUtc_Contacts = this._syncEngine.GetLastSyncTime(gprofile.ContactsPairId);
                            this._syncEngine.SyncProgress -= new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                            this._syncEngine.ConflictDetected -= new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                            this._syncEngine.ErrorReport -= new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                            this._syncEngine.UpdateLocalProgressReport -= new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                            // Clearing ReportingProvider makes the next pair's first progress
                            // event start a new first half in _syncEngine_SyncProgress.
                            this.ReportingProvider = String.Empty;

                            #endregion
                            // The count of finished sections sets the base of later percentages:
                            // with 2 sections and 1 done, the base is 100*1/2 = 50.
                            this.syncedItemType++;
                        }
                        #endregion

                        #region Calendar
                        if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Calendar) > 0) && !String.IsNullOrEmpty(gprofile.CalendarPairId))
                        {
                            #region Report and Handle summary title
                            if (null != _progress_report_func)
                            _progress_report_func(this._syncProfile, (int)this._globalProgress, SyncProgressReportAction.Update, SyncProgressReportContent.Calendar, "");
                            #endregion

                            #region register system event
                            this._syncEngine.SyncProgress += new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                            this._syncEngine.ConflictDetected += new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                            this._syncEngine.ErrorReport += new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                            this._syncEngine.UpdateLocalProgressReport += new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                            this._syncEngine.SyncPair(gprofile.CalendarPairId, false);
                            gprofile.LastSyncTimeUtc_Calendar = this._syncEngine.GetLastSyncTime(gprofile.CalendarPairId);
                            this._syncEngine.SyncProgress -= new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                            this._syncEngine.ConflictDetected -= new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                            this._syncEngine.ErrorReport -= new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                            this._syncEngine.UpdateLocalProgressReport -= new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                            this.ReportingProvider = String.Empty;

                            #endregion
                            this.syncedItemType++;
                        }
                        #endregion
                    }

                    #region Tasks
                    // Tasks is outside the IgnorePIM block, so it runs even when contacts and
                    // calendar are skipped.
                    if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Tasks) > 0) && !String.IsNullOrEmpty(gprofile.TasksPairId))
                    {
                        #region Report and Handle summary title
                        if (null != _progress_report_func)
                            _progress_report_func(this._syncProfile, (int)this._globalProgress, SyncProgressReportAction.Update, SyncProgressReportContent.Tasks, "");
                        #endregion

                        #region register system event
                        this._syncEngine.SyncProgress += new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                        this._syncEngine.ConflictDetected += new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                        this._syncEngine.ErrorReport += new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                        this._syncEngine.UpdateLocalProgressReport += new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                        this._syncEngine.SyncPair(gprofile.TasksPairId, false);
                        gprofile.LastSyncTimeUtc_Tasks = this._syncEngine.GetLastSyncTime(gprofile.TasksPairId);
                        this._syncEngine.SyncProgress -= new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                        this._syncEngine.ConflictDetected -= new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                        this._syncEngine.ErrorReport -= new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                        this._syncEngine.UpdateLocalProgressReport -= new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                        this.ReportingProvider = String.Empty;

                        #endregion
                        this.syncedItemType++;
                    }
                    #endregion

                    #region Picasa
                    // The media types run only when their ignore flag is unset; this method reads
                    // those flags but never sets them.
                    if (!gprofile.IgnorePicasa)
                    {
                        if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Picasa) > 0) && !String.IsNullOrEmpty(gprofile.PicasaPairId))
                        {
                            // A missing local folder is created before syncing; an empty path is
                            // left as it is.
                            if (!String.IsNullOrEmpty(gprofile.LocalPicasa) && !Directory.Exists(gprofile.LocalPicasa))
                            {
                                Directory.CreateDirectory(gprofile.LocalPicasa);
                            }

                            #region Report and Handle summary title
                            if (null != _progress_report_func)
                                _progress_report_func(this._syncProfile, (int)this._globalProgress, SyncProgressReportAction.Update, SyncProgressReportContent.Picasa, "");
                            #endregion

                            #region register system event
                            this._syncEngine.SyncProgress += new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                            this._syncEngine.ConflictDetected += new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                            this._syncEngine.ErrorReport += new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                            this._syncEngine.UpdateLocalProgressReport += new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                            this._syncEngine.SyncPair(gprofile.PicasaPairId, false);
                            gprofile.LastSyncTimeUtc_Picasa = this._syncEngine.GetLastSyncTime(gprofile.PicasaPairId);
                            this._syncEngine.SyncProgress -= new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                            this._syncEngine.ConflictDetected -= new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                            this._syncEngine.ErrorReport -= new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                            this._syncEngine.UpdateLocalProgressReport -= new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                            this.ReportingProvider = String.Empty;
                            #endregion
                            this.syncedItemType++;
                        }
                    }
                    #endregion

                    #region Youtube
                    // The YouTube section follows the same steps as the others and counts as the
                    // last item.
                    if (!gprofile.IgnoreYoutube)
                    {
                        if ((((int)gprofile.SyncItems & (int)ProfileInfo.SyncItemType.Youtube) > 0) && !String.IsNullOrEmpty(gprofile.YoutubePairId))
                        {
                            if (!String.IsNullOrEmpty(gprofile.LocalYoutube) && !Directory.Exists(gprofile.LocalYoutube))
                            {
                                Directory.CreateDirectory(gprofile.LocalYoutube);
                            }

                            #region Report and Handle summary title
                            if (null != _progress_report_func)
                                _progress_report_func(this._syncProfile, (int)this._globalProgress, SyncProgressReportAction.Update, SyncProgressReportContent.Youtube, "");
                            #endregion

                            #region register system event
                            this._syncEngine.SyncProgress += new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                            this._syncEngine.ConflictDetected += new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                            this._syncEngine.ErrorReport += new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                            this._syncEngine.UpdateLocalProgressReport += new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                            // Its progress counts a full item share in one direction, unlike the
                            // halves used for the other types.
                            this._syncEngine.SyncPair(gprofile.YoutubePairId, false);

                            gprofile.LastSyncTimeUtc_Youtube = this._syncEngine.GetLastSyncTime(gprofile.YoutubePairId);
                            this._syncEngine.SyncProgress -= new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                            this._syncEngine.ConflictDetected -= new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                            this._syncEngine.ErrorReport -= new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                            this._syncEngine.UpdateLocalProgressReport -= new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);
                            this.ReportingProvider = String.Empty;
                            #endregion
                            this.syncedItemType++;
                        }
                    }
                    #endregion
                }
                catch (SyncEngine.SyncCancelledException)
                {
                    // The handlers are detached here because the exception skipped the detach
                    // steps of the section that was running. No error code is set, so the success
                    // and ignore reports below are skipped.
                    this._syncEngine.SyncProgress -= new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                    this._syncEngine.ConflictDetected -= new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                    this._syncEngine.ErrorReport -= new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                    this._syncEngine.UpdateLocalProgressReport -= new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);

                    syncCancelled = true;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // An abort of this thread is reported with 0x000E, the same code CancelSync
                    // sends. The abort is reset so that the report, the history entry and the
                    // handlers' removal below still run.
                    strErrorCode = "0x000E";
                    System.Threading.Thread.ResetAbort();
                }

                catch (Exception e)
                {
                    Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", Exception: " + e.Message + Environment.NewLine +
                       "StackTrace: " + e.StackTrace + Environment.NewLine +
                       "InnerException: " + (e.InnerException != null ? e.InnerException.Message : "") + Environment.NewLine +
                       "InnerStackTrace: " + (e.InnerException != null ? e.InnerException.StackTrace : ""));
                    
                    try
                    {
                        // The error code is taken from the first six characters of the message,
                        // e.g. a message "0x0012 ..." gives "0x0012". A message shorter than six
                        // characters or not hex makes the catch below use 0x0FFF.
                        strErrorCode = e.Message.Substring(0, 6);
                        Convert.ToInt32(strErrorCode, 16);
                    }
                    catch
                    {
                        // Every exception with no usable code in its message is reported as
                        // 0x0FFF.
                        strErrorCode = "0x0FFF";
                    }
                }
            }


            // Items the engine skipped make the run a partial failure, which replaces the normal
            // history entry with a detailed one below.
            bool partialFailed = false;
            if (null != this._syncEngine && this._syncEngine.SkippedFailedItems.Count > 0)
            {
                partialFailed = true;
            }

            // Any error code leads to an Error report at 100 percent and a stamped failure time.
            // The handlers are then detached again and the item counters are reset.
            if (!String.IsNullOrEmpty(strErrorCode))
            {
                gprofile.LastSyncTimeUtc_Failed = DateTime.UtcNow;

                // The abort code is written to history even for a partial failure; any other code
                // is written only when nothing was skipped, since the partial-failure entry covers
                // that case.
                if (strErrorCode == "0x000E")
                {
                    if (null != _progress_report_func)
                    {
                        _progress_report_func(gprofile, 100, SyncProgressReportAction.Error, SyncProgressReportContent.None, strErrorCode);
                    }
                    Log.WriteXML(gprofile.GetName(), gprofile.GetLastSyncTime(), Status.Failed, Convert.ToInt32(strErrorCode, 16));
                }
                else
                {
                    if (null != _progress_report_func)
                    {
                        _progress_report_func(gprofile, 100, SyncProgressReportAction.Error, SyncProgressReportContent.None, strErrorCode);
                    }

                    if (!partialFailed)
                    {
                        Log.WriteXML(gprofile.GetName(), gprofile.GetLastSyncTime(), Status.Failed, Convert.ToInt32(strErrorCode, 16));
                    }
                }

                // Detaching handlers that may already be detached is repeated here for errors
                // raised outside a section's detach steps.
                this._syncEngine.SyncProgress -= new EventHandler<SyncEngine.SyncProgressEventArgs>(_syncEngine_SyncProgress);
                this._syncEngine.ConflictDetected -= new SyncEngine.SyncEngine.ConflictDetectedEventHandler(_syncEngine_ConflictDetected);
                this._syncEngine.ErrorReport -= new SyncEngine.SyncEngine.ErrorReportHandler(_syncEngine_ErrorReport);
                this._syncEngine.UpdateLocalProgressReport -= new SyncEngine.SyncEngine.UpdateLocalProgressReportHandler(_syncEngine_UpdateLocalProgressReport);

                this.totalItemType = 0;
                this.syncedItemType = 0;
            }
            else
            {
                // After a clean run, the ignore flags pick a result code in this order: both media
                // types ignored 0x4010, then each one alone, then ignored PIM. A PIM application
                // value of "None" or any unrecognised value gives 0x001B. With no flag set the
                // result is OK.
                if (!syncCancelled)
                {
                    if (gprofile.IgnorePicasa && gprofile.IgnoreYoutube)
                    {
                        strErrorCode = "0x4010";
                    }
                    else if (gprofile.IgnorePicasa)
                    {
                        strErrorCode = "0x4007";
                    }
                    else if (gprofile.IgnoreYoutube)
                    {
                        strErrorCode = "0x4008";
                    }
                    else if (gprofile.IgnorePIM)
                    {
                        if (GlobalSetting.PIMApplication == "None")
                        {
                            strErrorCode = "0x001B";
                        }
                        else if (GlobalSetting.PIMApplication == "Outlook")
                        {
                            strErrorCode = "0x000B";
                        }
                        else
                        {
                            strErrorCode = "0x001B";
                        }
                    }
                    else
                    {
                        strErrorCode = String.Empty;
                    }
                    // An ignore code is reported as an error even though the other types synced,
                    // and it goes into history only when there was no partial failure.
                    if (!String.IsNullOrEmpty(strErrorCode))
                    {
                        gprofile.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                        if (null != _progress_report_func)
                        {
                            _progress_report_func(gprofile, 100, SyncProgressReportAction.Error, SyncProgressReportContent.None, strErrorCode);
                        }

                        if (!partialFailed)
                        {
                            Log.WriteXML(gprofile.GetName(), gprofile.GetLastSyncTime(), Status.Failed, Convert.ToInt32(strErrorCode, 16));
                        }

                    }
                    else if (!partialFailed)
                    {
                        // Success is reported only when nothing was skipped, as 100 percent with
                        // code 0x0000, and logged as OK.
                        if (null != _progress_report_func)
                        {
                            _progress_report_func(this._syncProfile, 100, SyncProgressReportAction.OK, SyncProgressReportContent.None, "0x0000");
                        }
                        Log.WriteXML(this._syncProfile.GetName(), this._syncProfile.GetLastSyncTime(), Status.OK, 0);
                    }
                }
            }

            // A partial failure is reported as 0x0016; the history entry uses 22, the same value
            // in decimal. The entry has a new Guid that links one detail record per skipped item.
            if (partialFailed)
            {
                if (null != _progress_report_func)
                {
                    _progress_report_func(this._syncProfile, 100, SyncProgressReportAction.Error, SyncProgressReportContent.None, "0x0016");
                }

                Guid id = Guid.NewGuid();
                Log.WriteXML(this._syncProfile.GetName(), this._syncProfile.GetLastSyncTime(), Status.Failed, 22, id);
                foreach (var eachItem in this._syncEngine.SkippedFailedItems)
                {
                    // Each item's code is formatted as four upper-case hex digits to build a
                    // resource name, e.g. code 18 gives "Error_0x0012". Its text comes from the
                    // ErrorCodes resources.
                    string errorCodeString = String.Format("Error_0x{0:X4}", eachItem.ErrorCode);
                    Log.WriteDetailXML(id, eachItem.Info, (string)ErrorCodes.ResourceManager.GetObject(errorCodeString));
                    Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", ignore item URI:" + eachItem.URI + ", item Info:" + eachItem.Info + ", error code:" + eachItem.ErrorCode);
                }
            }

            {
                // Runs for every outcome, cancellation included, so listeners can refresh the
                // profile's last sync and failure times.
                if (this._NotifyProfileChanged != null)
                {
                    ProfileEventArgs eventArgs = new ProfileEventArgs(gprofile);
                    this._NotifyProfileChanged(this, eventArgs);
                }

                #region Push profile info into store
                //   Copy the profile info before update profile info store
                {
                    // The profile with its new sync times is written back to the store. A failed
                    // conversion throws on this thread before the store is saved and before
                    // _syncThread is cleared.
                    ProfileInfo info = GoogleProfile.ConvertToProfileInfo(gprofile);
                    if (null == info)
                    {
                        throw new Exception("Cannot convert Google Profile to Profile info after syncing!");
                    }

                    this._profileStore.SetProfileInfo(info);
                    this._profileStore.SaveProfileInfoStore();
                    // Clearing the field marks that no sync thread is active; the next
                    // SyncWithVerifiedAccount creates a new one.
                    this._syncThread = null;
                }
                #endregion
            }
        }

        /// <summary>
        /// Turns engine progress into an overall percentage. Each item gets a share of
        /// 100/totalItemType; two-way items fill the first half of their share while the first
        /// reporting provider is active and the second half once another provider reports, while
        /// YouTube fills its whole share. Earlier items add 100*syncedItemType/totalItemType.
        /// </summary>
        void _syncEngine_SyncProgress(object sender, SyncEngine.SyncProgressEventArgs e)
        {
            // Once a cancel has been requested, progress is not reported, so a late event cannot
            // overwrite the cancel report.
            if (this.bCancelling)
            {
                return;
            }

            SyncProgressReportAction actionReport = default(SyncProgressReportAction);
            SyncProgressReportContent contentReport = SyncProgressReportContent.None;
            String operationString = e.ReportingProvider;
            uint _progress_percentage = 0;
            // The content type is chosen by substring match on SyncType, tested in this order. A
            // SyncType matching none of them is reported with no content.
            if (e.SyncType.Contains("Contacts"))
            {
                contentReport = SyncProgressReportContent.Contacts;
            }
            else if (e.SyncType.Contains("Calendar"))
            {
                contentReport = SyncProgressReportContent.Calendar;
            }
            else if (e.SyncType.Contains("Tasks"))
            {
                contentReport = SyncProgressReportContent.Tasks;
            }
            else if (e.SyncType.Contains("Picasa"))
            {
                contentReport = SyncProgressReportContent.Picasa;
            }
            else if (e.SyncType.Contains("Youtube"))
            {
                contentReport = SyncProgressReportContent.Youtube;
            }

            //complicated algorithm for update progress percentage

            if (String.IsNullOrEmpty(this.ReportingProvider))
            {
                // The first provider that reports for a pair becomes the reference for the first
                // half.
                this.ReportingProvider = e.ReportingProvider;

                // Youtube is reported in one direction
                if (contentReport == SyncProgressReportContent.Youtube)
                {
                    if (e.TotalWork > 0)
                    {
                        // Example with 2 items, 0 done, 30 of 60 complete: 100*30/60/2 = 25, plus
                        // base 0, gives 25. The integer division truncates at every step.
                        _progress_percentage = (100 * e.CompletedWork / e.TotalWork / this.totalItemType) + (100 * this.syncedItemType / this.totalItemType);
                    }
                    else
                    {
                        _progress_percentage = (100 / this.totalItemType) + (100 * this.syncedItemType / this.totalItemType);
                    }
                    operationString = StringTable.Google_GoogleProfileManager_SyncUploading;
                }
                else
                {
                    if (e.TotalWork > 0)
                    {
                        // Example with 2 items, 0 done, 30 of 60 complete: 50*30/60/2 = 12, since
                        // 1500/60 = 25 and 25/2 truncates to 12. The base is 0.
                        _progress_percentage = (50 * e.CompletedWork / e.TotalWork / this.totalItemType) + (100 * this.syncedItemType / this.totalItemType);
                    }
                    else
                    {
                        // With no total work known, the full first half of the share is assumed,
                        // e.g. 50/2 = 25 for 2 items.
                        _progress_percentage = (50 / this.totalItemType) + (100 * this.syncedItemType / this.totalItemType);
                    }
                    // For PIM types the text shows the provider's name; for Picasa, the first half
                    // is labelled as downloading.
                    if (contentReport == SyncProgressReportContent.Contacts || contentReport == SyncProgressReportContent.Calendar || contentReport == SyncProgressReportContent.Tasks)
                    {
                        operationString = e.ReportingProvider;
                    }
                    else
                    {
                        operationString = StringTable.Google_GoogleProfileManager_SyncDownloading;
                    }
                }
            }
            else if (this.ReportingProvider == e.ReportingProvider)
            {
                // Youtube is reported in one direction
                if (contentReport == SyncProgressReportContent.Youtube)
                {
                    if (e.TotalWork > 0)
                    {
                        _progress_percentage = (100 * e.CompletedWork / e.TotalWork / this.totalItemType) + (100 * this.syncedItemType / this.totalItemType);
                    }
                    else
                    {
                        _progress_percentage = (100 / this.totalItemType) + (100 * this.syncedItemType / this.totalItemType);
                    }
                    operationString = StringTable.Google_GoogleProfileManager_SyncUploading;
                }
                else
                {
                    if (e.TotalWork > 0)
                    {
                        _progress_percentage = (50 * e.CompletedWork / e.TotalWork / this.totalItemType) + (100 * this.syncedItemType / this.totalItemType);
                    }
                    else
                    {
                        _progress_percentage = (50 / this.totalItemType) + (100 * this.syncedItemType / this.totalItemType);
                    }
                    if (contentReport == SyncProgressReportContent.Contacts || contentReport == SyncProgressReportContent.Calendar || contentReport == SyncProgressReportContent.Tasks)
                    {
                        operationString = e.ReportingProvider;
                    }
                    else
                    {
                        operationString = StringTable.Google_GoogleProfileManager_SyncDownloading;
                    }
                }

            }
            else
            {
                // A provider other than the reference means the second half: with 2 items, 1 done
                // and 30 of 60 complete, (50+25)/2 = 37, plus base 50, gives 87.
                if (e.TotalWork > 0)
                {
                    // For YouTube the second half is never used, since its reference provider
                    // stays set for the whole pair.
                    _progress_percentage = ((50 + 50 * e.CompletedWork / e.TotalWork) / this.totalItemType) + (100 * this.syncedItemType / this.totalItemType);
                }
                else
                {
                    _progress_percentage = 100 / this.totalItemType + (100 * this.syncedItemType / this.totalItemType);
                }
                if (contentReport == SyncProgressReportContent.Contacts || contentReport == SyncProgressReportContent.Calendar || contentReport == SyncProgressReportContent.Tasks)
                {
                    operationString = e.ReportingProvider;
                }
                else
                {
                    operationString = StringTable.Google_GoogleProfileManager_SyncUploading;
                }
            }

            // Stages other than Start, Process and End leave the action at the enum's default
            // value.
            switch (e.Stage)
            {
                case SyncEngine.SyncProgressStage.Start:
                    actionReport = SyncProgressReportAction.Start;
                    break;
                case SyncEngine.SyncProgressStage.Process:
                    actionReport = SyncProgressReportAction.Update;
                    break;
                case SyncEngine.SyncProgressStage.End:
                    actionReport = SyncProgressReportAction.End;
                    break;
            }

            // Clamped so that rounding or a provider change can never report more than 100
            // percent.
            if (_progress_percentage >= 100)
            {
                _progress_percentage = 100;
            }
            // When the total is known, the text ends with a count such as "30/60".
            if (e.TotalWork != 0)
            {
                operationString = operationString + " " + e.CompletedWork.ToString() + "/" + e.TotalWork.ToString();
            }
            // Stored so header reports and local-analysis reports resend the same percentage until
            // the next engine event.
            this._globalProgress = _progress_percentage;
            if (null != this._progress_report_func)
            {
                this._progress_report_func(this._syncProfile, (int)_progress_percentage, actionReport, contentReport, operationString);
            }
            Log.WriteLog("Google", Level.Info, "Progress: " + operationString);
        }

        /// <summary>
        /// Conflict events are subscribed but do nothing here, so conflicts are not passed to the
        /// conflict callback.
        /// </summary>
        void _syncEngine_ConflictDetected(object sender, SyncEngine.ConflictDetectedEventArgs e)
        {
        }

        /// <summary>
        /// Reports an engine error as a failure at 100 percent with the code shown as four hex
        /// digits, and writes a Failed history entry. This happens while the sync thread may still
        /// run, so thSync can later add its own report.
        /// </summary>
        private void _syncEngine_ErrorReport(object sender, int error, Exception excep)
        {
            GoogleProfile gprofile = this._syncProfile as GoogleProfile;

            // The failure time is stamped first, so GetLastSyncTime in the history entry may
            // reflect it.
            gprofile.LastSyncTimeUtc_Failed = DateTime.UtcNow;
            if (null != _progress_report_func)
            {
                _progress_report_func(this._syncProfile, 100, SyncProgressReportAction.Error, SyncProgressReportContent.None, String.Format("0x{0:X4}", error));
            }
            Log.WriteXML(this._syncProfile.GetName(), this._syncProfile.GetLastSyncTime(), Status.Failed, error);
            Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", Exception: " + excep.Message + Environment.NewLine +
               "StackTrace: " + excep.StackTrace + Environment.NewLine +
               "InnerException: " + (excep.InnerException != null ? excep.InnerException.Message : "") + Environment.NewLine +
               "InnerStackTrace: " + (excep.InnerException != null ? excep.InnerException.StackTrace : ""));
            // The exception is logged a second time in a shorter form, with its message and stack
            // trace only.
            Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", Exception: " + excep.Message + Environment.NewLine +
               "StackTrace: " + excep.StackTrace);
        }

        /// <summary>
        /// Reports which local item is being analysed. It keeps the last global percentage, so only
        /// the text changes, e.g. the text for item 12 at an unchanged 25 percent.
        /// </summary>
        private void _syncEngine_UpdateLocalProgressReport(object sender, string type, int nth, int total)
        {
            if (this.bCancelling)
            {
                return;
            }

            // The format string from the string table receives the item number only; total is not
            // used.
            String operationString = String.Format(Utilities.StringTable.Google_GoogleProfileManager_AnalyzeNthItems, nth);
            SyncProgressReportContent contentReport = SyncProgressReportContent.None;
            // The content type is chosen by exact match here, unlike the substring match in
            // _syncEngine_SyncProgress.
            if (type == "Contacts")
            {
                contentReport = SyncProgressReportContent.Contacts;
            }
            else if (type == "Calendar")
            {
                contentReport = SyncProgressReportContent.Calendar;
            }
            else if (type == "Tasks")
            {
                contentReport = SyncProgressReportContent.Tasks;
            }
            else if (type == "Picasa")
            {
                contentReport = SyncProgressReportContent.Picasa;
            }
            else if (type == "Youtube")
            {
                contentReport = SyncProgressReportContent.Youtube;
            }
            if (null != this._progress_report_func)
            {
                // Not sent once a cancel has started, in the same way as the main progress
                // handler.
                this._progress_report_func(this._syncProfile, (int)this._globalProgress, SyncProgressReportAction.Update, contentReport, operationString);
            }

        }

        /// <summary>
        /// Store errors go to the error callback of the latest Sync call, with the current sync
        /// profile, which may be null. Before any Sync they are dropped.
        /// </summary>
        private void _profileStore_ProfileInfoStoreError(object sender, ProfileInfoErrorArgs e)
        {
            if (null != this._error_report_func)
            {
                this._error_report_func(this._syncProfile, e.ErrorMessage);
            }
        }

        #region System event functions
        /// <summary>
        /// Forwards an error message to the stored error callback together with the current sync
        /// profile.
        /// </summary>
        private void gErrorReport(object parameter, string error_message)
        {
            this._error_report_func(this._syncProfile, error_message);
        }
        #endregion

        #region private members

        /// <summary>
        /// Set in the constructor or by the background retry in backgroundWorker_DoWork, and null
        /// while creation keeps failing.
        /// </summary>
        private SyncEngine.SyncEngine _syncEngine;
        /// <summary>
        /// Per-run counters used by the progress formulas: totalItemType is the number of sections
        /// counted at the start of thSync, syncedItemType the number finished so far.
        /// </summary>
        uint totalItemType;
        uint syncedItemType;

        #endregion
    }
    #endregion
}
