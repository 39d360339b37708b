/*
 * Adapts a Google account profile to the plugin profile interfaces; most properties forward to a
 * GoogleProfileUI object that holds the stored settings, and this class adds the behaviour around
 * them. When the configuration panel saves, ConfigurationSaved copies its values into the profile,
 * registers sync pairs with the manager's sync engine when called directly, and writes a
 * ProfileInfo built by ConvertToProfileInfo to the manager's store. Account checking runs on a
 * BackgroundWorker: the worker logs in for contacts and then for Picasa or YouTube, maps each
 * result to a numeric code, and the completion handler either shows a dialog and reruns the check
 * or hands the code to the manager's SyncWithVerifiedAccount. NextScheduleTime derives the next
 * scheduled sync from the last sync time or the creation time.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace Google
{
    /// <summary>
    /// Keeps only the pair ids, the ignore flags, the syncing flag and the worker as its own state;
    /// every other setting is read from and written to _profileUI.
    /// </summary>
    public class GoogleProfile : Plugin.Profile, Plugin.IScheduleProfile
    {
        /// @name block profile variables
        // @{
        // Constant, Profile is immutable once created
        Plugin.ProfileManager _ProfileManager;

        // Lazy create for Config panel, the profile will store config ui if it's constants
        GoogleProfileUI _profileUI;
        public Plugin.ProfileUI ProfileUI
        {
            get
            {
                return _profileUI;
            }
        }
        /// <summary>
        /// Read through _profileUI on each access, so it can be null; the methods below test it for
        /// null before use, except GetConfigurationUI, which hands it out as is.
        /// </summary>
        GoogleProfileConfigurationPanel _ConfigPanel
        {
            get
            {
                return _profileUI.ConfigPanel;
            }
        }

        //@}

        System.ComponentModel.BackgroundWorker backgroundWorker;

        //! verify account password
        public bool IgnorePIM = false;
        /// <summary>
        /// Set by the completion handler when the user dismisses the Picasa error dialog, so later
        /// worker runs skip the Picasa login; nothing in this class sets it back to false.
        /// </summary>
        public bool IgnorePicasa = false;
        /// <summary>
        /// Set when the user dismisses the YouTube error dialog, so later worker runs skip the
        /// YouTube login.
        /// </summary>
        public bool IgnoreYoutube = false;

        /// <summary>
        /// Plain field with no locking; GetSyncing and SetSyncing are its only accessors here.
        /// </summary>
        bool _IsSyncing;

        /// <summary>
        /// Filled only by ConfigurationSaved when it runs without a sender and the manager has a
        /// sync engine; otherwise they keep their earlier value, starting as empty strings, and
        /// ConvertToProfileInfo stores whatever they hold.
        /// </summary>
        public string ContactsPairId = string.Empty; ///< used when sync
        public string CalendarPairId = string.Empty; ///< used when sync
        public string TasksPairId = string.Empty;    ///< used when sync (Calendar and Tasks is the same when sync)
        public string PicasaPairId = string.Empty;   ///< used when sync
        public string YoutubePairId = string.Empty;  ///< used when sync

        //! Profile is 'immutable'
#region Constructor and Property Functions
        // For profile add
        public GoogleProfile(Plugin.ProfileManager profile_manager, GoogleProfileUI profileUI)
        {
            _ProfileManager = profile_manager;
            // A null profileUI means a new profile: the default UI object gets a fixed name, a
            // fresh GUID as its Id and the current UTC time as creation time, which
            // NextScheduleTime uses as its base until a sync time is later.
            if (null == profileUI)
            {
                profileUI = new GoogleProfileUI(true);

                profileUI.ProfileName = "Google Server";
                profileUI.Id = Guid.NewGuid().ToString();
                profileUI.ProfileCreateTimeUtc = DateTime.UtcNow;
                
            }
            _profileUI = profileUI;
            // Links the UI object back to this profile, so from here on each refers to the other.
            _profileUI.SetProfile(this);

        }

        // General functions implementation
        public string GetName()
        {
            // Reads the name from the UI object; nothing is cached in the profile.
            return _profileUI.ProfileName;
        }
        public void SetName(string name)
        {
            // The name changes in memory first, so with a manager of another type the early return
            // below leaves it renamed but unsaved.
            _profileUI.ProfileName = name;
            GoogleProfileManager google_profile_manager = _ProfileManager as GoogleProfileManager;
            if (null == google_profile_manager) return;
            // The whole profile is converted and written, not just the name, and the store is
            // saved to disk immediately.
            ProfileInfoStoreNS.ProfileInfo profileInfo = ConvertToProfileInfo(this);
            if (null == profileInfo)
            {
                throw new Exception("Cannot convert the Google Profile to Profile info!");
            }
            google_profile_manager.ProfileInfoStoreInstance.SetProfileInfo(profileInfo);
            google_profile_manager.ProfileInfoStoreInstance.SaveProfileInfoStore();
        }

        public string GetGUID()
        {
            return _profileUI.Id;
        }
        public DateTime GetLastSyncTime()
        {
            return _profileUI.LastSyncTimeUtc;
        }
        /// <summary>
        /// Joins the names of the selected sync items with commas in a fixed order, e.g. CONTACT |
        /// PICASA gives "Contacts, Picasa" and no selected item gives an empty string; the
        /// separator is added only once the string is non-empty, so it never starts with a comma.
        /// </summary>
        public string GetShortContentDescription()
        {
            string str = String.Empty;
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.CONTACT) > 0)
            {
                str += "Contacts";
            }
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.CALENDAR) > 0)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    str += ", ";
                }
                str += "Calendar";
            }
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.TASK) > 0)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    str += ", ";
                }
                str += "Tasks";
            }
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.PICASA) > 0)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    str += ", ";
                }
                str += "Picasa";
            }
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.YOUTUBE) > 0)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    str += ", ";
                }
                str += "Youtube";
            }
            return str;
        }

        /// <summary>
        /// Builds the same comma-separated list as GetShortContentDescription, with the same order
        /// and the same empty result when nothing is selected.
        /// </summary>
        public string GetLongContentDescription()
        {
            string str = String.Empty;
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.CONTACT) > 0)
            {
                str += "Contacts";
            }
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.CALENDAR) > 0)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    str += ", ";
                }
                str += "Calendar";
            }
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.TASK) > 0)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    str += ", ";
                }
                str += "Tasks";
            }
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.PICASA) > 0)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    str += ", ";
                }
                str += "Picasa";
            }
            if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.YOUTUBE) > 0)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    str += ", ";
                }
                str += "Youtube";
            }
            return str;
        }

        public void SetLastSyncTimeByCancel(DateTime dateTime)
        {
            // Records the time in the failed-sync slot rather than in any per-item sync time.
            LastSyncTimeUtc_Failed = dateTime;
        }

        // Wrapper for profile manager to call provider
        public string Account
        {
            get { return _profileUI.Account; }
            set { _profileUI.Account = value; }
        }
        public string Password
        {
            get { return _profileUI.Password; }
            set { _profileUI.Password = value; }
        }
        public DateTime LastSyncTimeUtc_Contacts
        {
            get { return _profileUI.LastSyncTimeUtc_Contacts; }
            set { _profileUI.LastSyncTimeUtc_Contacts = value; }
        }
        public DateTime LastSyncTimeUtc_Calendar
        {
            get { return _profileUI.LastSyncTimeUtc_Calendar; }
            set { _profileUI.LastSyncTimeUtc_Calendar = value; }
        }
        public DateTime LastSyncTimeUtc_Tasks
        {
            get { return _profileUI.LastSyncTimeUtc_Tasks; }
            set { _profileUI.LastSyncTimeUtc_Tasks = value; }
        }
        public DateTime LastSyncTimeUtc_Picasa
        {
            get { return _profileUI.LastSyncTimeUtc_Picasa; }
            set { _profileUI.LastSyncTimeUtc_Picasa = value; }
        }
        public DateTime LastSyncTimeUtc_Youtube
        {
            get { return _profileUI.LastSyncTimeUtc_Youtube; }
            set { _profileUI.LastSyncTimeUtc_Youtube = value; }
        }
        public DateTime LastSyncTimeUtc_Failed
        {
            get { return _profileUI.LastSyncTimeUtc_Failed; }
            set { _profileUI.LastSyncTimeUtc_Failed = value; }
        }
        /// <summary>
        /// Has no setter on this profile; NextScheduleTime compares it with ProfileCreateTimeUtc to
        /// choose its base time.
        /// </summary>
        public DateTime LastSyncTimeUtc
        {
            get { return _profileUI.LastSyncTimeUtc; }
        }
        /// <summary>
        /// A flag set: ConfigurationSaved rebuilds it from zero with |=, and the description and
        /// scheduling methods test single bits with &amp;.
        /// </summary>
        public ProfileInfoStoreNS.ProfileInfo.SyncItemType SyncItems
        {
            get { return _profileUI.SyncItems; }
            set { _profileUI.SyncItems = value; }
        }
        public bool SavePassword
        {
            get { return _profileUI.SavePassword; }
            set { _profileUI.SavePassword = value; }
        }
        /// <summary>
        /// Read-only; for a profile created without a UI object it is the GUID made in the
        /// constructor, and it becomes ProfileInfo.Id when stored.
        /// </summary>
        public string Id
        {
            get { return _profileUI.Id; }
        }
        public string ProfileName
        {
            get { return _profileUI.ProfileName; }
            set { _profileUI.ProfileName = value; }
        }
        public string LocalContacts
        {
            set { _profileUI.LocalContacts = value; }
            get { return _profileUI.LocalContacts; }
        }

        public string LocalCalendar
        {
            set { _profileUI.LocalCalendar = value; }
            get { return _profileUI.LocalCalendar; }
        }

        public string LocalTasks
        {
            set { _profileUI.LocalTasks = value; }
            get { return _profileUI.LocalTasks; }
        }

        public string LocalPicasa 
        {
            set { _profileUI.LocalPicasa = value; }
            get { return _profileUI.LocalPicasa; }
        }

        public bool bPicasaAlbumsPrivate
        {
            set { _profileUI.bPicasaAlbumsPrivate = value; }
            get { return _profileUI.bPicasaAlbumsPrivate; }
        }

        public string LocalYoutube
        {
            set { _profileUI.LocalYoutube = value; }
            get { return _profileUI.LocalYoutube; }
        }
        /// <summary>
        /// ConfigurationSaved maps it case by case onto the sync engine's own ScheduleSync enum,
        /// and NextScheduleTime turns it into an hour or day interval.
        /// </summary>
        public ProfileInfoStoreNS.ProfileInfo.ScheduleSync Schedule
        {
            set { _profileUI.Schedule = value; }
            get { return _profileUI.Schedule; }
        }
        /// <summary>
        /// Chosen in ConfigurationSaved from the panel's two win flags and passed to the engine as
        /// text.
        /// </summary>
        public ProfileInfoStoreNS.ProfileInfo.ConflictAction DefaultAction
        {
            set { _profileUI.DefaultAction = value; }
            get { return _profileUI.DefaultAction; }
        }
        public DateTime ProfileCreateTimeUtc
        {
            get { return _profileUI.ProfileCreateTimeUtc; }
        }

        #endregion

        // Profile configuration
        // Review: PIM Profile instance cannot be modified
        public Plugin.ProfileConfigurationPanel GetConfigurationUI()
        {
            // May return null when the UI object has no panel.
            return _ConfigPanel;
        }

        public Plugin.ProfileManager GetProfileManager()
        {
            return _ProfileManager;
        }
        public Plugin.ConnectionInterface GetConnectionInterface()
        {
            return Plugin.ConnectionInterface.ConnectToGoogle;
        }
        public Plugin.ProfileType GetProfileType()
        {
            return Plugin.ProfileType.Google;
        }
        public bool IsHardKeyProfile()
        {
            return false;
        }
        public bool IsConnected()
        {
            //! 130419 Edit for the new Google sync engine
            NetworkConnection network = NetworkConnection.GetInstance();
            // Reports the flag held by the shared NetworkConnection instance rather than anything
            // stored on this profile.
            return network.ConnectToGoogle;
        }

        // Needs to be set by manager when syncing
        public bool GetSyncing()
        {
            return _IsSyncing;
        }
        public void SetSyncing(bool syncing)
        {
            // Only records the flag; nothing else in the profile reacts to it.
            _IsSyncing = syncing;
        }

        //@{
        public void ConfigurationSaved()
        {
            // Passing no sender makes the handler use the current panel and also lets it create
            // and edit sync pairs in the engine.
            ConfigurationSaved(null, null);
        }

        /// <summary>
        /// Handler attached by RegisterConfigPanelEvent. With a sender it copies that panel's
        /// settings into the profile and saves them; with no sender it also creates and edits one
        /// engine pair per selected item. It does nothing when the manager is not a
        /// GoogleProfileManager or no panel can be found.
        /// </summary>
        private void ConfigurationSaved(object sender, EventArgs e)
        {
            // In case Manager is new created, do nothing
            GoogleProfileManager profileMgr = _ProfileManager as GoogleProfileManager;
            if (null == profileMgr) return;

            // Text form of DefaultAction passed to EditPair; each branch below overwrites it, so
            // the initial value is never sent.
            string strDefault = "None";

            string applicationName = "AlririoPIM";
            // Stays Never if Schedule matches none of the switch cases below.
            SyncEngine.ScheduleSync schedule = SyncEngine.ScheduleSync.Never;

            ProfileInfoStoreNS.ProfileInfo pInfo;
            GoogleProfileConfigurationPanel configPanel = null;

            if (null != sender)
            {
                // An event sender must be a GoogleProfileConfigurationPanel; the cast throws
                // InvalidCastException for any other type.
                configPanel = (GoogleProfileConfigurationPanel)sender;
            }
            else if (null != _ConfigPanel)
            {
                configPanel = _ConfigPanel;
            }
            else return;

            Account = configPanel.Username;
            Password = configPanel.Password;
            SavePassword = configPanel.SavePassword;
            LocalPicasa = configPanel.PhotoPath;
            bPicasaAlbumsPrivate = configPanel.PicasaAlbumsPrivate;
            LocalYoutube = configPanel.VideoPath;

            // PC-wins takes priority when both flags are set, and with neither set the fallback is
            // also LocalWin, so DeviceWin is chosen only when DefaultGoogleWin alone is set.
            if (configPanel.DefaultPCWin)
            {
                DefaultAction = ProfileInfoStoreNS.ProfileInfo.ConflictAction.LocalWin;
                strDefault = "LocalWin";
            }
            else if (configPanel.DefaultGoogleWin)
            {
                DefaultAction = ProfileInfoStoreNS.ProfileInfo.ConflictAction.DeviceWin;
                strDefault = "DeviceWin";
            }
            else
            {
                DefaultAction = ProfileInfoStoreNS.ProfileInfo.ConflictAction.LocalWin;
                strDefault = "LocalWin";
            }

            // Any PIM application other than Outlook maps to AlririoPIM, so LocalContacts and
            // LocalCalendar always hold one of those two names.
            switch (Plugin.GlobalSetting.PIMApplication)
            {
                case "AlririoPIM":
                    applicationName = "AlririoPIM";
                    break;

                case "Outlook":
                    applicationName = "Outlook";
                    break;

                default:
                    applicationName = "AlririoPIM"; ;
                    break;
            }

            // Stored first in the profile's enum and then mapped one to one onto the engine's
            // enum, e.g. TwoHours becomes SyncEngine's TwoHour.
            Schedule = configPanel.ScheduleSyncSetting;
            switch (Schedule)
            {
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.None: schedule = SyncEngine.ScheduleSync.Never; break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OneHour: schedule = SyncEngine.ScheduleSync.OneHour; break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.TwoHours: schedule = SyncEngine.ScheduleSync.TwoHour; break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.FourHours: schedule = SyncEngine.ScheduleSync.FourHour; break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.EightHours: schedule = SyncEngine.ScheduleSync.EightHour; break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.TwelveHours: schedule = SyncEngine.ScheduleSync.TwelveHour; break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OneDay: schedule = SyncEngine.ScheduleSync.OneDay; break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OneWeek: schedule = SyncEngine.ScheduleSync.OneWeek; break;
            }

            //-------------------------------------------------
            // 130604 Edit for OTA scheduling
            //-------------------------------------------------
            SyncItems = 0;
            // SyncItems was cleared just above, so after these blocks it holds exactly the items
            // selected in the panel, and an item no longer selected drops out.
            if (configPanel.SyncContacts)
            {
                SyncItems |= ProfileInfoStoreNS.ProfileInfo.SyncItemType.CONTACT;
                // Contacts and Calendar take the application name chosen above as their local
                // source, while the Picasa and YouTube pairs use the folder paths copied from the
                // panel.
                LocalContacts = applicationName;
                // Don't do it when sync indirectly 
                if (null == sender && null != profileMgr.SyncEngineInstance)
                {
                    // CreatePair takes the local source, the account, the password and a service
                    // name, and the id it returns replaces the stored one; EditPair then applies
                    // the conflict text and the engine schedule to that id.
                    ContactsPairId = profileMgr.SyncEngineInstance.CreatePair
                        (LocalContacts, Account, Password, "Contacts");
                    profileMgr.SyncEngineInstance.EditPair(ContactsPairId, Password, strDefault, schedule);
                }
            }
            if (configPanel.SyncCalendar)
            {
                SyncItems |= ProfileInfoStoreNS.ProfileInfo.SyncItemType.CALENDAR;
                LocalCalendar = applicationName;
                if (null == sender && null != profileMgr.SyncEngineInstance)
                {
                    CalendarPairId = profileMgr.SyncEngineInstance.CreatePair
                        (LocalCalendar, Account, Password, "Calendar");
                    profileMgr.SyncEngineInstance.EditPair(CalendarPairId, Password, strDefault, schedule);
                }
            }
            // No local name is assigned for Picasa here; LocalPicasa already holds the panel's
            // PhotoPath.
            if (configPanel.SyncPicasa)
            {
                SyncItems |= ProfileInfoStoreNS.ProfileInfo.SyncItemType.PICASA;
                if (null == sender && null != profileMgr.SyncEngineInstance)
                {
                    PicasaPairId = profileMgr.SyncEngineInstance.CreatePair
                        (LocalPicasa, Account, Password, "Picasa");
                    profileMgr.SyncEngineInstance.EditPair(PicasaPairId, Password, strDefault, schedule);
                }
            }
            if (configPanel.SyncYoutube)
            {
                SyncItems |= ProfileInfoStoreNS.ProfileInfo.SyncItemType.YOUTUBE;
                if (null == sender && null != profileMgr.SyncEngineInstance)
                {
                    YoutubePairId = profileMgr.SyncEngineInstance.CreatePair
                        (LocalYoutube, Account, Password, "Youtube");
                    profileMgr.SyncEngineInstance.EditPair(YoutubePairId, Password, strDefault, schedule);
                }
            }

            // Converted only after all fields and pair ids are updated, so the stored record
            // matches the final state of the profile.
            pInfo = ConvertToProfileInfo(this);

            if (null == pInfo)
            {
                throw new Exception("Cannot convert the Google Profile to Profile info!");
            }
            profileMgr.ProfileInfoStoreInstance.SetProfileInfo(pInfo);
            profileMgr.ProfileInfoStoreInstance.SaveProfileInfoStore();
        }

        /// <summary>
        /// Copies each stored field into a new ProfileInfo for the store, mapping Account to
        /// DeviceName and fixing OSType to Google; returns null only for a null profile. A field
        /// added to the profile must also be copied here, or it will not reach the store.
        /// </summary>
        public static ProfileInfoStoreNS.ProfileInfo ConvertToProfileInfo(GoogleProfile gprofile)
        {
            if (null == gprofile) return null;

            ProfileInfoStoreNS.ProfileInfo profileInfo = new ProfileInfoStoreNS.ProfileInfo();

            profileInfo.Id = gprofile.Id;
            profileInfo.OSType = ProfileInfoStoreNS.ProfileInfo.TargetType.Google;
            profileInfo.ProfileName = gprofile.ProfileName;
            profileInfo.DeviceName = gprofile.Account;

            profileInfo.Password = gprofile.Password;
            profileInfo.SavePassword = gprofile.SavePassword;

            profileInfo.ContactsPairId = gprofile.ContactsPairId;
            profileInfo.CalendarPairId = gprofile.CalendarPairId;
            profileInfo.TasksPairId    = gprofile.TasksPairId;   
            profileInfo.PicasaPairId   = gprofile.PicasaPairId;
            profileInfo.YoutubePairId  = gprofile.YoutubePairId;   

            profileInfo.LocalContacts = gprofile.LocalContacts;
            profileInfo.LocalCalendar = gprofile.LocalCalendar;
            profileInfo.LocalTasks    = gprofile.LocalTasks;   
            profileInfo.LocalPicasa   = gprofile.LocalPicasa;
            profileInfo.bPicasaAlbumsPrivate = gprofile.bPicasaAlbumsPrivate;
            profileInfo.LocalYoutube  = gprofile.LocalYoutube;
            profileInfo.SyncItems     = gprofile.SyncItems;
            profileInfo.Schedule = gprofile.Schedule;
            profileInfo.DefaultAction = gprofile.DefaultAction;

            profileInfo.LastSyncTimeUtc_Contacts = gprofile.LastSyncTimeUtc_Contacts;
            profileInfo.LastSyncTimeUtc_Calendar = gprofile.LastSyncTimeUtc_Calendar;
            profileInfo.LastSyncTimeUtc_Tasks = gprofile.LastSyncTimeUtc_Tasks;
            profileInfo.LastSyncTimeUtc_Picasa = gprofile.LastSyncTimeUtc_Picasa;
            profileInfo.LastSyncTimeUtc_Youtube = gprofile.LastSyncTimeUtc_Youtube;
            profileInfo.LastSyncTimeUtc_Failed = gprofile.LastSyncTimeUtc_Failed;
            profileInfo.ProfileCreateTimeUtc = gprofile.ProfileCreateTimeUtc;

            return profileInfo;
        }

        public void DeleteProfileConfigurationPanel()
        {
            // A missing panel is ignored; an existing one is only marked deleted, not disposed.
            if (null == _ConfigPanel) return;

            _ConfigPanel.IsDeleted = true;
        }

        public void RegisterConfigPanelEvent(GoogleProfileConfigurationPanel configPanel)
        {
            // Subscribes the private handler, so a panel save arrives with the panel as sender and
            // skips the sync engine; subscribing twice for the same panel makes the handler run
            // twice per save.
            configPanel.ConfigurationSaved += ConfigurationSaved;
        }
        /// <summary>
        /// Shows the first-run login dialog modally and, when accepted, copies its username,
        /// password and save flag out through the ref parameters; otherwise they keep the values
        /// passed in. Yes accepts directly, Ignore asks whether to keep an account that failed to
        /// sign in and accepts only on a Yes answer, and Cancel or any other result returns false.
        /// </summary>
        public static bool FirstRunVerifyAccountPassword(ref string strUsername, ref string strPassword, ref bool bSavePassword)
        {
            bool bVerify = false;
            DialogResult result = DialogResult.Cancel;

            // Allow user enter the sign-in page
            AccountFirstRunLoginDialog loginDialog = new AccountFirstRunLoginDialog();
            result = loginDialog.ShowDialog();
            // Writes the method name and the dialog result's name to the console.
            Console.WriteLine(
                "{0}, result:{1}",
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                result.ToString("G"));

            switch (result)
            {
            case DialogResult.Ignore:
                //  The account login fail but continue will save the account setup
                string strMessage = Utilities.StringTable.Google_GoogleProfile_AddProfileNoVerify;
                string strTitle = Utilities.StringTable.Google_GoogleProfile_AddProfileCaption;
                result = MessageBox.Show(strMessage, strTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (DialogResult.Yes == result)
                {
                    strUsername = loginDialog._username;
                    strPassword = loginDialog._password;
                    bSavePassword = loginDialog._savePassword;

                    bVerify = true;
                }
                break;

            case DialogResult.Yes:
                strUsername = loginDialog._username;
                strPassword = loginDialog._password;
                bSavePassword = loginDialog._savePassword;

                bVerify = true;
                break;

            case DialogResult.Cancel:

                break;
            }

            // Simple window to prove google success
            if (bVerify)
            {
                string strMessage = Utilities.StringTable.Google_GoogleProfile_AddProfileSucceed;
                string strTitle = Utilities.StringTable.Google_GoogleProfile_AddProfileCaption;
                result = MessageBox.Show(strMessage, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return bVerify;
        }

        public void VerifyAccountPassword()
        {
            // Each call builds a new worker and overwrites the field, so a retry from the
            // completion handler runs on a fresh worker; the result arrives later in
            // backgroundWorker_RunWorkerCompleted.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork +=
                new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

            // This will fire backgroundWorker_DoWork()
            backgroundWorker.RunWorkerAsync();
        }

        // @retval true  - The Cancel happens
        // @retval false - The connection task already return or terminated
        public bool CancelVerifyAccountPassword()
        {
            // Only requests cancellation; the worker sees it at its two CancellationPending
            // checks, so a login already under way still finishes. Returns false once the
            // completion handler has cleared the field.
            if (null != backgroundWorker && backgroundWorker.WorkerSupportsCancellation)
            {
                backgroundWorker.CancelAsync();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs on a pool thread and reports an int code through e.Result: 0 for success, 0x4000
        /// for a failed or empty password, 0x4007 and 0x4008 for the Picasa and YouTube login
        /// errors the completion handler shows dialogs for, and other codes passed on as mapped.
        /// </summary>
        private void backgroundWorker_DoWork(
            object sender,
            DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            int nRetCode = 0;
            // This starting value is overwritten by the login result before it is read.
            EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE returnCode = EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_NTF_AUTHENTICATION_FAIL;

            // An empty password reports the authentication failure code without contacting the
            // server, and the completion handler then shows the empty-password message.
            if (String.IsNullOrEmpty(Password))
            {
                e.Result = 0x4000;
                return;
            }

            // CGoogle readonly interface will connect google website, 
            // and get authorization code for username authentication
            PimSync.CGooglePimSync syncCGoogleContact = new PimSync.CGooglePimSync( Account, Password,
                                                                                    (int)PimSync.CGooglePimSync.ENUM_GOOGLE_PIM_MODE.ENUM_GOOGLE_PIM_CONTACT );
            // The contacts login happens in the constructor above; its outcome is read from
            // nLoginReturnCode.
            returnCode = (EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE)syncCGoogleContact.nLoginReturnCode;            
            Utilities.Log.WriteLog(
                "Google",
                Utilities.Level.Debug,
                System.Reflection.MethodBase.GetCurrentMethod().Name + ", account: " + Account +
                ", CGooglePimSync(ENUM_GOOGLE_PIM_CONTACT) ret: " + returnCode.ToString("G"));

            // Maps the login result to the code handed to the completion handler; any result not
            // listed becomes 0x0FFF.
            switch (returnCode)
            {
            case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_OK: nRetCode = 0; break;
            case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_NTF_AUTHENTICATION_FAIL: nRetCode = 0x4000; break;
            case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_GENERIC_NTF_CONNECTION_FAILED: nRetCode = 3; break;
            case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_GENERIC_UNEXPECTED_RESPONSE: nRetCode = 0x4006; break;
            default: nRetCode = 0x0FFF; break;
            }
            // Checked after the slow login, so a cancel requested meanwhile skips the Picasa or
            // YouTube step and ends as Cancelled rather than with a code.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // Here to check Picasa and Youtube
            if (0 == nRetCode)
            {
                // At most one extra service is tried per run: Picasa when selected and not
                // ignored, otherwise YouTube. With both selected, YouTube is checked only on a
                // later run after IgnorePicasa has been set.
                if (!IgnorePicasa && (SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.PICASA) > 0)
                {
                    EvreLin.PicasaSync.PicasaAPI picasaAPI = new EvreLin.PicasaSync.PicasaAPI();
                    string strAccessToken = null;
                    returnCode = picasaAPI.Connect(Account, Password, out strAccessToken);
                    Utilities.Log.WriteLog(
                        "Google",
                        Utilities.Level.Debug,
                        System.Reflection.MethodBase.GetCurrentMethod().Name + ", account: " + Account +
                        ", picasaAPI ret: " + returnCode.ToString("G"));

                    // Unlike the contacts mapping, an unknown error and an invalid token both map
                    // to 0x4007, which opens the Picasa error dialog.
                    switch (returnCode)
                    {
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_OK: nRetCode = 0; break;
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_NTF_AUTHENTICATION_FAIL: nRetCode = 0x4000; break;
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_GENERIC_UNKNOWN_ERROR:
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_TSC_INVALID_TOKEN: nRetCode = 0x4007; break;
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_GENERIC_NTF_CONNECTION_FAILED: nRetCode = 3; break;
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_GENERIC_UNEXPECTED_RESPONSE: nRetCode = 0x4006; break;
                    default: nRetCode = 0x0FFF; break;
                    }
                }
                else if (!IgnoreYoutube && (SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.YOUTUBE) > 0)
                {
                    YoutubeSyncApp.YoutubeAPI youtubeAPI = new YoutubeSyncApp.YoutubeAPI();
                    string developAPI = null;
                    returnCode = youtubeAPI.Connect(Account, Password, out developAPI);
                    Utilities.Log.WriteLog(
                        "Google",
                        Utilities.Level.Debug,
                        System.Reflection.MethodBase.GetCurrentMethod().Name + ", account: " + Account +
                        ", youtubeAPI ret: " + returnCode.ToString("G"));

                    // An invalid token maps to 0x4008 for the YouTube dialog, while an unknown
                    // error falls to the default 0x0FFF.
                    switch (returnCode)
                    {
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_OK: nRetCode = 0; break;
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_NTF_AUTHENTICATION_FAIL: nRetCode = 0x4000; break;
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_TSC_INVALID_TOKEN: nRetCode = 0x4008; break;
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_GENERIC_NTF_CONNECTION_FAILED: nRetCode = 3; break;
                    case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_RET_ERROR_GENERIC_UNEXPECTED_RESPONSE: nRetCode = 0x4006; break;
                    default: nRetCode = 0x0FFF; break;
                    }
                }
            }

            // Second check, so a cancel during the Picasa or YouTube login also ends as Cancelled.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            e.Result = nRetCode;
        }

        private void backgroundWorker_RunWorkerCompleted(
            object sender,
            RunWorkerCompletedEventArgs e)
        {
            // Clearing the field first makes CancelVerifyAccountPassword return false from here on
            // and lets a retry below install a new worker.
            backgroundWorker = null;

            // e.Result throws when read for a cancelled run, so the manager gets the fixed cancel
            // code without reading it.
            if (e.Cancelled)
            {
                GoogleProfileManager profileMgr = _ProfileManager as GoogleProfileManager;
                profileMgr.SyncWithVerifiedAccount(this, "0x000E");
                return;
            }

            // Every uncancelled run that completes normally stores an int in Result, which this
            // unboxing cast expects.
            int nResult = (int)e.Result;
            bool bRetry = false;

            switch (nResult)
            {
            // The login dialog is prefilled with the current credentials and an error text chosen
            // by whether the password is empty. On OK the new values go to the panel, which is
            // saved, and to the profile, and the check runs again; on any other answer the 0x4000
            // code goes to the manager.
            case 0x4000:    // invalid username or password
                {
                    //update setting by new username/password and save profile
                    AccountLoginDialog loginDialog = new AccountLoginDialog();
                    loginDialog.Username = Account;
                    loginDialog.Password = Password;
                    loginDialog.SavePassword = SavePassword;

                    if (String.IsNullOrEmpty(Password))
                    {
                        loginDialog.ErrorMessage = Utilities.StringTable.Google_GoogleProfile_LoginEmptyPassword;
                    }
                    else
                    {
                        loginDialog.ErrorMessage = Utilities.StringTable.Google_GoogleProfile_LoginFail;
                    }
                    DialogResult result = loginDialog.ShowDialog();
                    if (DialogResult.OK == result)
                    {
                        // Without a panel, only the profile fields below receive the new
                        // credentials.
                        if (null != _ConfigPanel)
                        {
                            _ConfigPanel.Username = loginDialog.Username;
                            _ConfigPanel.Password = loginDialog.Password;
                            _ConfigPanel.SavePassword = loginDialog.SavePassword;
                            //! 130430 Edit
                            _ConfigPanel.Save(true);
                        }

                        Account = loginDialog.Username;
                        Password = loginDialog.Password;
                        SavePassword = loginDialog.SavePassword;

                        bRetry = true;
                    }
                    else
                    {
                        bRetry = false;
                    }
                    break;
                }

            // OK retries with Picasa still included. Any other answer sets IgnorePicasa and clears
            // the code, so the manager is told of success unless YouTube is also selected, in
            // which case the check reruns to try YouTube.
            case 0x4007:    // Picasa login error
                {
                    ErrorAccountLoginDialog loginDialog = new ErrorAccountLoginDialog();
                    loginDialog.ErrorMessage = Utilities.StringTable.Google_GoogleProfile_LoginPicasaError;
                    loginDialog.LinkedMessage = Utilities.StringTable.Google_GoogleProfile_LoginPicasaLink;
                    loginDialog.LinkedURL = "http://picasaweb.google.com";
                    loginDialog.SetImageBox(true);
                    DialogResult result = loginDialog.ShowDialog();

                    if (DialogResult.OK == result)
                    {
                        bRetry = true;
                    }
                    else
                    {
                        bRetry = false;
                        IgnorePicasa = true;
                        nResult = 0;
                        // No Picasa item, try retry the rest
                        if ((SyncItems & ProfileInfoStoreNS.ProfileInfo.SyncItemType.YOUTUBE) > 0)
                        {
                            bRetry = true;
                        }
                    }
                    break;
                }

            // OK retries; any other answer sets IgnoreYoutube and clears the code to 0, so the
            // manager is told of success.
            case 0x4008:    // Youtube login error
                {
                    ErrorAccountLoginDialog loginDialog = new ErrorAccountLoginDialog();
                    loginDialog.ErrorMessage = Utilities.StringTable.Google_GoogleProfile_LoginYoutubeError;
                    loginDialog.LinkedMessage = Utilities.StringTable.Google_GoogleProfile_LoginYoutubeLink;
                    loginDialog.LinkedURL = "http://www.youtube.com";
                    loginDialog.SetImageBox(false);
                    DialogResult result = loginDialog.ShowDialog();

                    if (DialogResult.OK == result)
                    {
                        bRetry = true;
                    }
                    else
                    {
                        IgnoreYoutube = true;
                        nResult = 0;
                    }
                    break;
                }

            // Success and every other code go straight to the manager without a dialog.
            default: bRetry = false; break;
            }


            // A retry starts a new worker and returns, so the manager is called only once the
            // dialog loop stops.
            if (bRetry)
            {
                VerifyAccountPassword();
            }
            else
            {
                GoogleProfileManager profileMgr = _ProfileManager as GoogleProfileManager;
                // Code 0 is passed as an empty string; any other code is formatted as four
                // uppercase hex digits, e.g. 16384 becomes "0x4000" and 3 becomes "0x0003".
                if (0 == nResult)
                {
                    profileMgr.SyncWithVerifiedAccount(this, String.Empty);
                }
                else
                {
                    profileMgr.SyncWithVerifiedAccount(this, String.Format("0x{0:X4}", nResult));
                }
            }

        }

        /// <summary>
        /// Returns MinValue when no sync item is selected or the schedule is None; otherwise the
        /// base time plus the interval, pulled forward to now when already past. Example: last sync
        /// at 10:00 UTC with TwoHours gives 12:00, and if it is 13:30 now the result is 13:30.
        /// </summary>
        public DateTime NextScheduleTime()
        {
            DateTime baseTime;
            DateTime NextSyncTime = DateTime.MinValue;


            // Nothing to sync? return MinValue
            if (ProfileInfoStoreNS.ProfileInfo.SyncItemType.NONE == (SyncItems & (
                    ProfileInfoStoreNS.ProfileInfo.SyncItemType.CONTACT |
                    ProfileInfoStoreNS.ProfileInfo.SyncItemType.CALENDAR |
                    ProfileInfoStoreNS.ProfileInfo.SyncItemType.TASK |
                    ProfileInfoStoreNS.ProfileInfo.SyncItemType.PICASA |
                    ProfileInfoStoreNS.ProfileInfo.SyncItemType.YOUTUBE
                    )))
            {
                return DateTime.MinValue;
            }


            // The base is the later of the last sync and the creation time, so a new profile
            // counts its first interval from creation.
            if (LastSyncTimeUtc > ProfileCreateTimeUtc)     // we have last sync time
            {
                baseTime = LastSyncTimeUtc;
            }
            else
            {
                baseTime = ProfileCreateTimeUtc;
            }

            // A Schedule value matching none of these cases leaves MinValue, which the clamp below
            // then turns into the current time.
            switch (Schedule)
            {
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.None: return DateTime.MinValue;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OneHour: NextSyncTime = baseTime.AddHours(1); break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.TwoHours: NextSyncTime = baseTime.AddHours(2); break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.FourHours: NextSyncTime = baseTime.AddHours(4); break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.EightHours: NextSyncTime = baseTime.AddHours(8); break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.TwelveHours: NextSyncTime = baseTime.AddHours(12); break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OneDay: NextSyncTime = baseTime.AddDays(1); break;
                case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OneWeek: NextSyncTime = baseTime.AddDays(7); break;
            }

            // An overdue time is moved to now rather than returned in the past.
            if (NextSyncTime < DateTime.UtcNow)
            {
                NextSyncTime = DateTime.UtcNow;
            }

            // 130430 Edit to check schedule OTA. Don't know where it's going so this'll do
            if (DateTime.MinValue != NextSyncTime
                && NextSyncTime.Year == DateTime.UtcNow.Year && NextSyncTime.Month == DateTime.UtcNow.Month 
                && NextSyncTime.Day == DateTime.UtcNow.Day && NextSyncTime.Hour == DateTime.UtcNow.Hour
                && NextSyncTime.Minute == DateTime.UtcNow.Minute)
            {
                // Reached when the next sync falls in the current UTC minute, which includes any
                // overdue time clamped just above unless the clock crosses a minute boundary
                // between the reads; the panel is then saved with the same argument used after a
                // changed login.
                if (null != _ConfigPanel)
                {
                    _ConfigPanel.Save(true);
                }
            }
            // Callers get either MinValue for no schedule or a UTC time no earlier than the moment
            // it was computed.
            return NextSyncTime;
        }
    }
}
