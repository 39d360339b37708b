/*
 * Holds the settings and sync state of one Google sync profile: credentials, the item kinds to
 * sync, local folders, sync-engine pair ids, the conflict action, the schedule and per-kind last
 * sync times. Settings travel from fields to the panel built by GetConfigurationUI and back
 * through ConfigurationSaved. ConfigurationSaved copies the panel values, may create sync-engine
 * pairs, converts the profile with ConvertToProfileInfo and writes it to the manager's store.
 * Account checks run on a BackgroundWorker: DoWork logs in and yields an integer code, and
 * RunWorkerCompleted may show dialogs and restart the check before passing the result to the
 * manager's SyncWithVerifiedAccount. The per-kind last-sync setters keep an overall maximum, which
 * NextScheduleTime uses as the base for the next scheduled run.
 */
using System;
using System.Windows.Forms;
using System.Reflection; // for MethodBase


using System.ComponentModel;

using Plugin;                   //for ProfileConfigurationPanel
using SyncEngine;               //for ScheduleSync
using ProfileInfoStoreNS;       //To get the Google profile
using Utilities;
using EvreLin.IPCUtility;   //ENUM_ALRIRIO_RETURN_CODE

namespace Google
{
    /// <summary>
    /// One sync profile; most state is in public fields so the configuration handlers and
    /// ConvertToProfileInfo can copy it directly.
    /// </summary>
    public class GoogleProfile : Profile , IScheduleProfile
    {
        /// <summary>
        /// Evaluated once, when the type is first used, by appending a backslash and a subfolder
        /// name to the special folder; a pictures folder of C:\Users\x\Pictures gives
        /// C:\Users\x\Pictures\Picasa.
        /// </summary>
        public static string DEFAULT_LOCAL_FOLDER_PATH_PICTURES = SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_MYPICTURES) + "\\Picasa";
        public static string DEFAULT_LOCAL_FOLDER_PATH_VIDEOS = SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_MYVIDEO) + "\\Youtube";
        public static string GMAIL_ACCOUNT_NAME_SUFFIX = "@gmail.com";

        /// <summary>
        /// The items of SyncItems under the names the configuration panel reads.
        /// </summary>
        public static class TypeEnum
        {
            /// <summary>
            /// Declared as constants so they can serve as compile-time values, for example as
            /// switch case labels.
            /// </summary>
            public const ProfileInfo.SyncItemType Contact = ProfileInfo.SyncItemType.Contacts;
            public const ProfileInfo.SyncItemType Calendar = ProfileInfo.SyncItemType.Calendar;
            public const ProfileInfo.SyncItemType Picasa = ProfileInfo.SyncItemType.Picasa;
            public const ProfileInfo.SyncItemType YouTube = ProfileInfo.SyncItemType.Youtube;
        }
        

        /// <summary>
        /// Supplied by both constructors; several methods cast it to GoogleProfileManager and stop
        /// early when the cast fails.
        /// </summary>
        private ProfileManager _ProfileManager;
        /// <summary>
        /// Created lazily by GetConfigurationUI and reused after that; stays null until then, which
        /// ConfigurationSaved, NextScheduleTime and the login-retry path each check.
        /// </summary>
        private GoogleProfileConfigurationPanel _ConfigPanel = null;

        /// <summary>
        /// Credentials used for the login checks and for every CreatePair and EditPair call; they
        /// change only through the properties, ConfigurationSaved or the login-retry dialog.
        /// </summary>
        private String _account = string.Empty;
        private String _password = string.Empty;

        /// <summary>
        /// PIM items to sync
        /// </summary>
        public ProfileInfoStoreNS.ProfileInfo.SyncItemType SyncItems;

        /// <summary>
        ///   Tracks the Multitrhead BackgroundWorker object
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundWorker = null;

        /// <summary>
        /// A new GUID string for a new profile, or the stored id for a loaded one; it becomes
        /// ProfileInfo.Id when the profile is saved.
        /// </summary>
        public String Id = String.Empty;
        public String ProfileName = String.Empty;

        /// <summary>
        /// ConfigurationSaved fills LocalContacts and LocalCalendar with the PIM application name,
        /// while LocalPicasa and LocalYoutube hold folder paths taken from the panel.
        /// </summary>
        public String LocalContacts = String.Empty;
        public String LocalCalendar = String.Empty;
        public String LocalTasks = String.Empty;
        public String LocalPicasa = String.Empty;
        public bool bPicasaAlbumsPrivate = false;
        public String LocalYoutube = String.Empty;

        /// <summary>
        /// Ids returned by the sync engine's CreatePair; ConfigurationSaved sets them only when it
        /// is called without a sender.
        /// </summary>
        public String ContactsPairId = String.Empty;
        public String CalendarPairId = String.Empty;
        public String TasksPairId = String.Empty;
        public String PicasaPairId = String.Empty;
        public String YoutubePairId = String.Empty;

        /// <summary>
		/// default conflict resolution action 
		/// </summary>
		public ProfileInfoStoreNS.ProfileInfo.ConflictAction DefaultAction 
                                              = ProfileInfoStoreNS.ProfileInfo.ConflictAction.SynAlways;
		/// <summary>
		/// schedule setting
		/// </summary>
		public ProfileInfoStoreNS.ProfileInfo.ScheduleSync Schedule;
        
        /// <summary>
		/// Save password if true
		/// </summary>
		public Boolean SavePassword = false;

        /// <summary>
        /// Ignore PIM if true
        /// </summary>
        public Boolean IgnorePIM = false;

        /// <summary>
        /// Ignore Picasa if true
        /// </summary>
        public Boolean IgnorePicasa = false;

        /// <summary>
        /// Ignore Youtube if true
        /// </summary>
        public Boolean IgnoreYoutube = false;

        /// <summary>
		/// the last sync time from the contacts in UTC+0
		/// </summary>
        private DateTime _lastSyncTimeUtc_Contacts = DateTime.MinValue;
        /// <summary>
        /// Written only through the matching properties, so each assignment can also raise
        /// _lastSyncTimeUtc.
        /// </summary>
        private DateTime _lastSyncTimeUtc_Calendar = DateTime.MinValue;
        private DateTime _lastSyncTimeUtc_Tasks = DateTime.MinValue;
        private DateTime _lastSyncTimeUtc_Picasa = DateTime.MinValue;
        private DateTime _lastSyncTimeUtc_Youtube = DateTime.MinValue;
        /// <summary>
        /// Set by SetLastSyncTimeByCancel; like the others, it can raise the overall time and so
        /// push back the next scheduled run.
        /// </summary>
        private DateTime _lastSyncTimeUtc_Failed = DateTime.MinValue;
        //This is the latge one of all the _lastSyncTimeUtc_***
        private DateTime _lastSyncTimeUtc = DateTime.MinValue;

		/// <summary>
		/// The create time of this profile
		/// </summary>
		public DateTime ProfileCreateTimeUtc = DateTime.MinValue ;
        

        /// <summary>
        ///  Initializes the Google's profile
        /// </summary>
        public GoogleProfile(ProfileManager profile_manager)
        {
            // New profile: a fresh GUID, a default name and the current UTC time as its creation
            // time, which NextScheduleTime uses as the base until a sync is recorded.
            _ProfileManager = profile_manager;
            Id = Guid.NewGuid().ToString();
            ProfileName = "Google Server";
            ProfileCreateTimeUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Profile rebuilt from stored values; the creation time and all last sync times stay at
        /// DateTime.MinValue unless the caller assigns them afterwards.
        /// </summary>
        public GoogleProfile(ProfileManager profile_manager, string id, string profilename, string account)
        {
            _ProfileManager = profile_manager;
            
            Id = id;
            ProfileName = profilename;
            _account = account;
        }



        #region implements Profile methods

        public string GetName()
        {
            return ProfileName;
        }

        public void SetName(string name)
        {
            // The name is stored in memory first; it is persisted only when the manager is a
            // GoogleProfileManager.
            ProfileName = name;
            GoogleProfileManager gprofileMgr = _ProfileManager as GoogleProfileManager;
            if (gprofileMgr == null)
                return;

            // ConvertToProfileInfo returns null only for a null argument, so with this as the
            // argument the throw is a guard.
            ProfileInfoStoreNS.ProfileInfo profileInfo = GoogleProfile.ConvertToProfileInfo(this);
            if (profileInfo == null)
                throw new Exception("Cannot convert the Google Profile to Profile info!");

            // Updates the entry in the store's memory and then writes the whole store, so a rename
            // takes effect at once.
            gprofileMgr.ProfileInfoStoreInstance.SetProfileInfo(profileInfo);
            gprofileMgr.ProfileInfoStoreInstance.SaveProfileInfoStore();
        }

        public string GetGUID()
        {
            // Id is already a string, so this returns the same text.
            return Id.ToString();
        }

        /// <summary>
        /// it's always in UTC+0 time 
        /// </summary>
        /// <returns> the last sync time in UTC+0, return DateTime.MinValue if never sync</returns>
        public DateTime GetLastSyncTime()
        {
            // The largest value ever assigned through the six per-kind setters, or
            // DateTime.MinValue if none was assigned.
            return _lastSyncTimeUtc;
        }


        public string GetShortContentDescription()
        {
            // Builds a comma-separated list in a fixed order, adding the separator only after an
            // earlier entry; Contacts plus Video gives "Contacts, Youtube", and no flags give an
            // empty string.
            string description = string.Empty;

            // A non-zero result of the bitwise AND means this item kind is selected.
            if ((SyncItems & ProfileInfo.SyncItemType.Contacts) > 0)
                description += "Contacts";

            if ((SyncItems & ProfileInfo.SyncItemType.Calendars) > 0)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                description += "Calendar";
            }

            if ((SyncItems & ProfileInfo.SyncItemType.Tasks) > 0)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                description += "Tasks";
            }

            if ((SyncItems & ProfileInfo.SyncItemType.Pictures) > 0)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                description += "Picasa";
            }

            if ((SyncItems & ProfileInfo.SyncItemType.Video) > 0)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                description += "Youtube";
            }

            return description;
        }

        /// <summary>
        /// Produces the same text as GetShortContentDescription, built the same way.
        /// </summary>
        public string GetLongContentDescription()
        {
            string description = string.Empty;

            if ((SyncItems & ProfileInfo.SyncItemType.Contacts) > 0)
                description += "Contacts";

            if ((SyncItems & ProfileInfo.SyncItemType.Calendars) > 0)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                description += "Calendar";
            }

            if ((SyncItems & ProfileInfo.SyncItemType.Tasks) > 0)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                description += "Tasks";
            }

            if ((SyncItems & ProfileInfo.SyncItemType.Pictures) > 0)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                description += "Picasa";
            }

            if ((SyncItems & ProfileInfo.SyncItemType.Video) > 0)
            {
                if (!string.IsNullOrEmpty(description))
                    description += ", ";
                description += "Youtube";
            }

            return description;
        }

        /// <summary>
        /// A cancelled run is recorded as the failed time, which also moves the overall last sync
        /// time forward when it is later.
        /// </summary>
        public void SetLastSyncTimeByCancel(DateTime dateTime)
        {
            LastSyncTimeUtc_Failed = dateTime;
        }

        
		/// <summary>
		/// Account
		/// </summary>
		public String Account
		{
			get { return _account; }
			// Setting the account does not persist it; only SetName and ConfigurationSaved write
			// to the store.
			set 
			{
				_account = value;
			}
		}

		/// <summary>
		/// Passowrd
		/// </summary>
		public String Password
		{
			get { return _password;}
			set
			{
				
				_password = value;
			}
		}

        /// <summary>
        /// The last sync time of the contacts; also raises the overall last sync time
        /// </summary>
        public DateTime LastSyncTimeUtc_Contacts
        {
            get
            {
                return this._lastSyncTimeUtc_Contacts;
            }
            set
            {
                _lastSyncTimeUtc_Contacts = value;
                // Keeps a running maximum: with an overall time of 10:00, assigning 09:00 here
                // sets the contacts time to 09:00 and leaves the overall time at 10:00, so the
                // overall time never moves back.
                if (_lastSyncTimeUtc_Contacts > _lastSyncTimeUtc)
                    _lastSyncTimeUtc = _lastSyncTimeUtc_Contacts;
            }
        }

        /// <summary>
        /// Follows the same running-maximum rule as the contacts property.
        /// </summary>
        public DateTime LastSyncTimeUtc_Calendar
        {
            get
            {
                return this._lastSyncTimeUtc_Calendar;
            }
            set
            {
                _lastSyncTimeUtc_Calendar = value;
                if (_lastSyncTimeUtc_Calendar > _lastSyncTimeUtc)
                    _lastSyncTimeUtc = _lastSyncTimeUtc_Calendar;
            }
        }

        public DateTime LastSyncTimeUtc_Tasks
        {
            get
            {
                return this._lastSyncTimeUtc_Tasks;
            }
            set
            {
                _lastSyncTimeUtc_Tasks = value;
                if (_lastSyncTimeUtc_Tasks > _lastSyncTimeUtc)
                    _lastSyncTimeUtc = _lastSyncTimeUtc_Tasks;
            }
        }

        public DateTime LastSyncTimeUtc_Picasa
        {
            get
            {
                return this._lastSyncTimeUtc_Picasa;
            }
            set
            {
                _lastSyncTimeUtc_Picasa = value;
                if (_lastSyncTimeUtc_Picasa > _lastSyncTimeUtc)
                    _lastSyncTimeUtc = _lastSyncTimeUtc_Picasa;
            }
        }

        public DateTime LastSyncTimeUtc_Youtube
        {
            get
            {
                return this._lastSyncTimeUtc_Youtube;
            }
            set
            {
                _lastSyncTimeUtc_Youtube = value;
                if (_lastSyncTimeUtc_Youtube > _lastSyncTimeUtc)
                    _lastSyncTimeUtc = _lastSyncTimeUtc_Youtube;
            }
        }

        /// <summary>
        /// Failed and cancelled runs count toward the overall time in the same way as successful
        /// ones.
        /// </summary>
        public DateTime LastSyncTimeUtc_Failed
        {
            get
            {
                return this._lastSyncTimeUtc_Failed;
            }
            set
            {
                _lastSyncTimeUtc_Failed = value;
                if (_lastSyncTimeUtc_Failed > _lastSyncTimeUtc)
                    _lastSyncTimeUtc = _lastSyncTimeUtc_Failed;
            }
        }

        /// <summary>
        /// Get the Updated time of last sync among all services (calendar and contact)
        /// </summary>
        public DateTime LastSyncTimeUtc
        {
            // Read-only; it changes only as a side effect of the per-kind setters.
            get
            {
                return this._lastSyncTimeUtc;
            }
        }

        /// <summary>
        /// Returns the Google plugin configuration panel
        /// <returns> ProfileConfigurationPanel </returns>
        /// </summary>

        public ProfileConfigurationPanel GetConfigurationUI()
        {
            // After the first call the cached panel is returned as it is, so later field changes
            // reach it only where code writes to the panel directly.
            if (_ConfigPanel != null)
                return _ConfigPanel;

            _ConfigPanel = new GoogleProfileConfigurationPanel(this, false);
            // The handler casts any non-null sender to the panel type, so events from this
            // subscription take the path that saves without creating sync-engine pairs.
            _ConfigPanel.ConfigurationSaved += ConfigurationSaved;

            _ConfigPanel.Username = _account;
            _ConfigPanel.SavePassword = SavePassword;

            // The panel shows the password only when the user chose to save it; otherwise it gets
            // an empty field.
            if (SavePassword == true)
            {
                _ConfigPanel.Password = _password;                
            }
            else
            {
                _ConfigPanel.Password = String.Empty;
            }

            // Flags are only turned on here, and any kind that is not selected keeps the panel's
            // own initial state.
            if ((this.SyncItems & ProfileInfo.SyncItemType.Contacts) > 0)
                _ConfigPanel.SyncContacts = true;

            if ((this.SyncItems & ProfileInfo.SyncItemType.Calendars) > 0)
                _ConfigPanel.SyncCalendar = true;

            if ((this.SyncItems & ProfileInfo.SyncItemType.Pictures) > 0)
                _ConfigPanel.SyncPicasa = true;

            if ((this.SyncItems & ProfileInfo.SyncItemType.Video) > 0)
                _ConfigPanel.SyncYoutube = true;

            _ConfigPanel.PicasaAlbumsPrivate = this.bPicasaAlbumsPrivate;
            _ConfigPanel.PhotoPath = this.LocalPicasa;
            _ConfigPanel.VideoPath = this.LocalYoutube;

            // Maps the stored conflict action to the panel's two options; any other action,
            // including the SynAlways initial value, clears both.
            switch (DefaultAction)
            {
                case ProfileInfo.ConflictAction.SyncToLocal:
                    _ConfigPanel.DefaultPCWin = true;
                    _ConfigPanel.DefaultGoogleWin = false;
                    break;
                case ProfileInfo.ConflictAction.SyncToRemote:
                    _ConfigPanel.DefaultPCWin = false;
                    _ConfigPanel.DefaultGoogleWin = true;
                    break;
                default:
                    _ConfigPanel.DefaultPCWin = false;
                    _ConfigPanel.DefaultGoogleWin = false;
                    break;
            }

            _ConfigPanel.ScheduleSyncSetting = Schedule;

            return _ConfigPanel;
        }

        /// <summary>
        /// Returns the profile manager of this profile
        /// <returns> ProfileManager </returns>
        /// </summary>

        public ProfileManager GetProfileManager()
        {
            return _ProfileManager;
        }

        public ConnectionInterface GetConnectionInterface()
        {
            return ConnectionInterface.Internet;
        }

        public ProfileType GetProfileType()
        {
            return ProfileType.Google;
        }



        /// <summary>True while a task of the profile is synchronizing.</summary>
        public bool GetSyncing()
        {
            // Scans the shared task queue, so the answer depends on tasks queued anywhere in the
            // process and not on state held by this profile.
            foreach (ProfileTask task in ProfileTaskQueue.GetInstance().Tasks)
            {
                if (task.Profile.Equals(this) && task.Status == ProfileTaskStatus.SYNCHRONIZING)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// return true if this profile is the hard key profile
        /// </summary>
        /// <returns></returns>
        public bool IsHardKeyProfile()
        {
            return false;
        }

        /// <summary>
        /// return true if the connection of this profile resides
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            // Connectivity comes from a process-wide singleton, so every Google profile gets the
            // same answer.
            NetworkConnection nc = NetworkConnection.GetInstance();
            return nc.ConnectToGoogle;
        }

        /// <summary>
        /// Saves the configuration
        /// </summary>
        public void ConfigurationSaved()
        {
            // A null sender makes the handler read from the cached panel and also create and edit
            // sync-engine pairs, which the event path with a sender skips.
            ConfigurationSaved(null, null);
        }

        /// <summary>
        /// Saves the configuration
        /// </summary>
        private void ConfigurationSaved(object sender, EventArgs e)
        {
            // Without a GoogleProfileManager there is no store or engine to write to, so nothing
            // is changed.
            GoogleProfileManager gprofileMgr = _ProfileManager as GoogleProfileManager;
            if (gprofileMgr == null)
                return;

            // These are the strings passed to EditPair, and they differ from the enum values
            // stored in the profile.
            string defaultAction = "None";
            string localApplication = "AlririoPIM";

            ScheduleSync scheduleSync = ScheduleSync.None;


            GoogleProfileConfigurationPanel configPanel = null;
            // The event sender is used if present, then the cached panel; if neither exists the
            // method returns before touching any field.
            if (sender != null)
                configPanel = (GoogleProfileConfigurationPanel)sender;
            else if(_ConfigPanel != null)
                configPanel = _ConfigPanel;
            else
                return;

            _account = configPanel.Username;
            _password = configPanel.Password;
            SavePassword = configPanel.SavePassword;

            LocalPicasa = configPanel.PhotoPath;
            bPicasaAlbumsPrivate = configPanel.PicasaAlbumsPrivate;
            LocalYoutube = configPanel.VideoPath;

            // If neither option is checked, the result is the same as a PC-wins choice, in both
            // the stored enum and the engine string.
            if (configPanel.DefaultPCWin)
            {
                DefaultAction = ProfileInfo.ConflictAction.SyncToLocal;
                defaultAction = "LocalWin";
            }
            else if (configPanel.DefaultGoogleWin)
            {
                DefaultAction = ProfileInfo.ConflictAction.SyncToRemote;
                defaultAction = "DeviceWin";
            }
            else
            {
                //introduce this action because current sync engine doesn't support ask.
                DefaultAction = ProfileInfo.ConflictAction.SyncToLocal;
                defaultAction = "LocalWin";
            }

            switch (Plugin.GlobalSetting.PIMApplication)
            {
                // The default label sits on the same section as "AlririoPIM", so any unrecognised
                // PIM application setting falls back to that value.
                default:
                case "AlririoPIM":
                    localApplication = "AlririoPIM";
                    break;
                case "Outlook":
                    localApplication = "Outlook";
                    break;
            }

            // The stored ProfileInfo schedule is translated case by case into the sync engine's
            // ScheduleSync enum; values without a case become None.
            Schedule = configPanel.ScheduleSyncSetting;

            switch (Schedule)
            {
                case ProfileInfo.ScheduleSync.None:
                default:
                    scheduleSync = ScheduleSync.None;
                    break;
                case ProfileInfo.ScheduleSync.SyncAll1Hour:
                    scheduleSync = ScheduleSync.SyncAll1Hour;
                    break;
                case ProfileInfo.ScheduleSync.SyncAll2Hours:
                    scheduleSync = ScheduleSync.SyncAll2Hours;
                    break;
                case ProfileInfo.ScheduleSync.SyncAll4Hours:
                    scheduleSync = ScheduleSync.SyncAll4Hours;
                    break;
                case ProfileInfo.ScheduleSync.SyncAll8Hours:
                    scheduleSync = ScheduleSync.SyncAll8Hours;
                    break;
                case ProfileInfo.ScheduleSync.SyncAll12Hours:
                    scheduleSync = ScheduleSync.SyncAll12Hours;
                    break;
                case ProfileInfo.ScheduleSync.SyncAllEveryday:
                    scheduleSync = ScheduleSync.SyncAllEveryday;
                    break;
                case ProfileInfo.ScheduleSync.SyncAllEveryWeek:
                    scheduleSync = ScheduleSync.SyncAllEveryWeek;
                    break;
            }

            // SyncItems is rebuilt from the checkboxes, so unchecked kinds are cleared, and a
            // Tasks flag set earlier is cleared as well because no checkbox sets it here.
            SyncItems = ProfileInfoStoreNS.ProfileInfo.SyncItemType.None;

            if (configPanel.SyncContacts)
            {
                SyncItems |= ProfileInfo.SyncItemType.Contacts;
                LocalContacts = localApplication;

                // Runs only on the parameterless path with an engine present; CreatePair returns
                // an id that replaces the stored one, and EditPair then applies the password, the
                // conflict string and the schedule to it.
                if (sender == null && gprofileMgr.SyncEngineInstance != null)
                {
                    ContactsPairId = gprofileMgr.SyncEngineInstance.CreatePair(LocalContacts,
                                                                               _account, _password, "Contacts");
                    gprofileMgr.SyncEngineInstance.EditPair(ContactsPairId, _password,
                                                            defaultAction, scheduleSync);
                }
            }

            // Calendar takes the same steps as contacts, with the same local application name.
            if (configPanel.SyncCalendar)
            {
                SyncItems |= ProfileInfo.SyncItemType.Calendars;
                LocalCalendar = localApplication;

                if (sender == null && gprofileMgr.SyncEngineInstance != null)
                {
                    CalendarPairId = gprofileMgr.SyncEngineInstance.CreatePair(LocalCalendar,
                                                                               _account, _password, "Calendar");
                    gprofileMgr.SyncEngineInstance.EditPair(CalendarPairId, _password,
                                                            defaultAction, scheduleSync);
                }
            }

            // For pictures and videos the local endpoint passed to CreatePair is the folder path
            // copied from the panel earlier in this method.
            if (configPanel.SyncPicasa)
            {
                SyncItems |= ProfileInfo.SyncItemType.Pictures;

                if (sender == null && gprofileMgr.SyncEngineInstance != null)
                {
                    PicasaPairId = gprofileMgr.SyncEngineInstance.CreatePair(LocalPicasa,
                                                                            _account, _password, "Picasa");
                    gprofileMgr.SyncEngineInstance.EditPair(PicasaPairId, _password,
                                                            defaultAction, scheduleSync);
                }
            }

            if (configPanel.SyncYoutube)
            {
                SyncItems |= ProfileInfo.SyncItemType.Video;

                if (sender == null && gprofileMgr.SyncEngineInstance != null)
                {
                    YoutubePairId = gprofileMgr.SyncEngineInstance.CreatePair(LocalYoutube,
                                                                              _account, _password, "Youtube");
                    gprofileMgr.SyncEngineInstance.EditPair(YoutubePairId, _password,
                                                            defaultAction, scheduleSync);
                }
            }  

            // Saving comes last, so the store receives the new pair ids and flags from this call.
            ProfileInfoStoreNS.ProfileInfo profileInfo = GoogleProfile.ConvertToProfileInfo(this);
            if (profileInfo == null)
                throw new Exception("Cannot convert the Google Profile to Profile info!");

            gprofileMgr.ProfileInfoStoreInstance.SetProfileInfo(profileInfo);
            gprofileMgr.ProfileInfoStoreInstance.SaveProfileInfoStore();
        }

        /// <summary>
        /// Builds a fresh ProfileInfo snapshot; later changes to the profile do not reach it until
        /// it is converted and stored again.
        /// </summary>
        public static ProfileInfoStoreNS.ProfileInfo ConvertToProfileInfo(GoogleProfile gprofile)
        {
            if (gprofile == null)
                return null;

            ProfileInfoStoreNS.ProfileInfo profileInfo = new ProfileInfoStoreNS.ProfileInfo();
            profileInfo.Id = gprofile.Id;
            profileInfo.OSType = ProfileInfo.TargetType.Google;
            profileInfo.ProfileName = gprofile.ProfileName;
            // The account name is stored in the DeviceName field.
            profileInfo.DeviceName = gprofile.Account;
            profileInfo.Password = gprofile.Password;
            profileInfo.SavePassword = gprofile.SavePassword;

            profileInfo.ContactsPairId = gprofile.ContactsPairId;
            profileInfo.CalendarPairId = gprofile.CalendarPairId;
            profileInfo.TasksPairId = gprofile.TasksPairId;
            profileInfo.PicasaPairId = gprofile.PicasaPairId;
            profileInfo.YoutubePairId = gprofile.YoutubePairId;

            profileInfo.LocalContacts = gprofile.LocalContacts;
            profileInfo.LocalCalendar = gprofile.LocalCalendar;
            profileInfo.LocalTasks = gprofile.LocalTasks;
            profileInfo.LocalPicasa = gprofile.LocalPicasa;
            profileInfo.bPicasaAlbumsPrivate = gprofile.bPicasaAlbumsPrivate;
            profileInfo.LocalYoutube = gprofile.LocalYoutube;

            profileInfo.SyncItems = gprofile.SyncItems;
            profileInfo.Schedule = gprofile.Schedule;
            profileInfo.DefaultAction = gprofile.DefaultAction;

            // Values are copied through the getters; the overall last sync time has no field in
            // ProfileInfo and is not copied.
            profileInfo.LastSyncTimeUtc_Contacts = gprofile.LastSyncTimeUtc_Contacts;
            profileInfo.LastSyncTimeUtc_Calendar = gprofile.LastSyncTimeUtc_Calendar;
            profileInfo.LastSyncTimeUtc_Tasks = gprofile.LastSyncTimeUtc_Tasks;
            profileInfo.LastSyncTimeUtc_Picasa = gprofile.LastSyncTimeUtc_Picasa;
            profileInfo.LastSyncTimeUtc_Youtube = gprofile.LastSyncTimeUtc_Youtube;
            profileInfo.LastSyncTimeUtc_Failed = gprofile.LastSyncTimeUtc_Failed;

            profileInfo.ProfileCreateTimeUtc = gprofile.ProfileCreateTimeUtc;

            return profileInfo;
        }

        public DateTime NextScheduleTime()
        {
            DateTime newTime;
            DateTime nextSchTimeUtc = DateTime.MinValue; ;

            // With no item kind selected there is nothing to schedule, and DateTime.MinValue means
            // no next run.
            if ((SyncItems & ProfileInfo.SyncItemType.Contacts) <= 0 &&
                (SyncItems & ProfileInfo.SyncItemType.Calendars) <= 0 &&
                (SyncItems & ProfileInfo.SyncItemType.Tasks) <= 0 &&
                (SyncItems & ProfileInfo.SyncItemType.Pictures) <= 0 &&
                (SyncItems & ProfileInfo.SyncItemType.Video) <= 0 )
                return DateTime.MinValue;

            // The base is the later of the last sync and the creation time, so a profile that has
            // never synced counts its interval from its creation.
            if (_lastSyncTimeUtc > ProfileCreateTimeUtc)
                newTime = _lastSyncTimeUtc;
            else
                newTime = ProfileCreateTimeUtc;

            // For example, a last sync at 08:00 UTC with a 4-hour schedule gives 12:00; None and
            // unknown schedules return MinValue before any clamping.
            switch (Schedule)
            {
                case ProfileInfo.ScheduleSync.None:
                default:
                    return DateTime.MinValue;
                case ProfileInfo.ScheduleSync.SyncAll1Hour:
                    nextSchTimeUtc = newTime.AddHours(1);
                    break;
                case ProfileInfo.ScheduleSync.SyncAll2Hours:
                    nextSchTimeUtc = newTime.AddHours(2);
                    break;
                case ProfileInfo.ScheduleSync.SyncAll4Hours:
                    nextSchTimeUtc = newTime.AddHours(4);
                    break;
                case ProfileInfo.ScheduleSync.SyncAll8Hours:
                    nextSchTimeUtc = newTime.AddHours(8);
                    break;
                case ProfileInfo.ScheduleSync.SyncAll12Hours:
                    nextSchTimeUtc = newTime.AddHours(12);
                    break;
                case ProfileInfo.ScheduleSync.SyncAllEveryday:
                    nextSchTimeUtc = newTime.AddDays(1);
                    break;
                case ProfileInfo.ScheduleSync.SyncAllEveryWeek:
                    nextSchTimeUtc = newTime.AddDays(7);
                    break;
            }

            // An overdue time is moved up to the current time, so a missed run is reported as due
            // now and not in the past.
            if (nextSchTimeUtc < DateTime.UtcNow)
                nextSchTimeUtc = DateTime.UtcNow;

            if (nextSchTimeUtc != DateTime.MinValue)
            {
                    // When the result falls in the current UTC minute, which includes every
                    // clamped overdue time, the panel's Save(true) is called as a side effect of
                    // this query.
                    if (nextSchTimeUtc.Year == DateTime.UtcNow.Year)
                        if (nextSchTimeUtc.Month == DateTime.UtcNow.Month)
                            if (nextSchTimeUtc.Day == DateTime.UtcNow.Day)
                                if (nextSchTimeUtc.Hour == DateTime.UtcNow.Hour)
                                    if (nextSchTimeUtc.Minute == DateTime.UtcNow.Minute)
                                        if(_ConfigPanel != null)
                                            _ConfigPanel.Save(true);
            }


            return nextSchTimeUtc;
        }

        #endregion

        /// <summary>
        /// Verifies account username and password by AccountLoginDialog (Dialog UI) while first execution
        /// </summary>
        /// <param name="strUsername"></param>
        /// <param name="strPassword"></param>
        /// <returns></returns>
        public static bool FirstRunVerifyAccountPassword(ref string strUsername, ref string strPassword,
                                                           ref bool bSavePassword)
        {
            // The ref arguments are written only when the result is true; otherwise the caller's
            // values stay as they were.
            bool bOK = false;

            AccountFirstRunLoginDialog loginDialog = new AccountFirstRunLoginDialog();
            DialogResult dialogResult = loginDialog.ShowDialog();
            // Logs the dialog result by name to the console using the "G" format.
            Console.WriteLine(MethodBase.GetCurrentMethod().Name + ", result:" + dialogResult.ToString("G"));

            
            switch (dialogResult)
            {
                // Ignore leads to a Yes/No warning box, and only Yes accepts the values entered in
                // the dialog.
                case DialogResult.Ignore:     
                    {
                        string message = StringTable.Google_GoogleProfile_AddProfileNoVerify;
                        string caption = StringTable.Google_GoogleProfile_AddProfileCaption;
                        
                        dialogResult = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                        if (dialogResult == DialogResult.Yes)
                        {
                            strUsername = loginDialog._username;
                            strPassword = loginDialog._password;
                            bSavePassword = loginDialog._savePassword;
                            bOK = true;
                        }
                        else
                        {
                            bOK = false;
                        }
                    }
                    break;

                // Yes accepts the dialog's username, password and save choice at once.
                case DialogResult.Yes:
                    strUsername = loginDialog._username;
                    strPassword = loginDialog._password;
                    bSavePassword = loginDialog._savePassword;
                    bOK = true;
                    break;


                // Any other result, listed or not, returns false without changing the ref
                // arguments.
                case DialogResult.Cancel:
                case DialogResult.Abort:
                case DialogResult.Retry:
                case DialogResult.No:
                default:
                    bOK = false;
                    break;
            }

            // The success box is shown for both accepting paths, that is Yes and a confirmed
            // Ignore.
            if (bOK)
            {
                string message = StringTable.Google_GoogleProfile_AddProfileSucceed;
                string caption = StringTable.Google_GoogleProfile_AddProfileCaption;
                dialogResult = MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            return bOK;
        }

        public void VerifyAccountPassword()
        {
            // A new worker is created on every call and replaces the stored reference; the
            // completed handler clears it again, which lets the retry path call this method from
            // inside that handler.
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;

            //  Attach Delegate Methods
            backgroundWorker.DoWork +=
                new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

            //  Start the background worker thread
            backgroundWorker.RunWorkerAsync();
        }

        public bool CancelVerifyAccountPassword()
        {
            // Returns true when a worker is running, but CancelAsync is only a request: DoWork
            // checks it after the contacts login and again at the end, so login calls already
            // underway still finish.
            if (backgroundWorker != null && backgroundWorker.WorkerSupportsCancellation)
            {
                // Cancel the asynchronous operation.
                backgroundWorker.CancelAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// BackgroundWorker DoWork Delegate Method
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // An empty password skips every network call and returns the same code as a rejected
            // user, so the completed handler shows the login dialog with its empty-password
            // message.
            if (String.IsNullOrEmpty(Password))
            {
                //login failed, asks the user again
                e.Result = 0x4000;
                return;
            }

            int nReturnCode = 0;
            string errorMessage;

            ENUM_ALRIRIO_RETURN_CODE eReturn = ENUM_ALRIRIO_RETURN_CODE.RETURN_UNKNOWN_ERROR;

            //Verifies the account by PIMUtilty Contacts' account password
            PimSync.CGooglePimSync googlePimC = new PimSync.CGooglePimSync(Account, Password, 0);
            eReturn = (ENUM_ALRIRIO_RETURN_CODE)googlePimC.nLoginReturnCode;
            Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", account: " + Account +
                                ", CGooglePimSync(ENUM_GOOGLE_PIM_CONTACT) ret: " + eReturn.ToString("G"));

            // Converts the login result to the integer codes the completed handler uses: 0x4000,
            // 0x4007 and 0x4008 open dialogs, 0 means success, and any other value reaches the
            // manager as text.
            switch (eReturn)
            {
                case ENUM_ALRIRIO_RETURN_CODE.RETURN_SUCCESS:
                    nReturnCode = 0;
                    break;
                case ENUM_ALRIRIO_RETURN_CODE.RETURN_INVALID_USER:
                    nReturnCode = 0x4000;
                    break;
                case ENUM_ALRIRIO_RETURN_CODE.RETURN_INVALID_SERVER_RESPONSE:
                    nReturnCode = 0x0003;
                    break;
                case ENUM_ALRIRIO_RETURN_CODE.RETURN_SERVER_NOT_FOUND:
                    //These return codes comes from gcontact API
                    nReturnCode = 0x4006;
                    break;

                default:
                    nReturnCode = 0x0FFF;
                    break;

            }

            // Checked after the slowest step, so a cancel sets e.Cancel and leaves e.Result unset.
            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                return;
            }

            //Further verifies other services's password
            if (nReturnCode == 0)
            {
                //verifies Picasa account password
                if (IgnorePicasa == false && (SyncItems & ProfileInfo.SyncItemType.Pictures) > 0)
                {
                    EvreLin.PicasaSync.PicasaAPI picasaAPI = new EvreLin.PicasaSync.PicasaAPI();
                    eReturn = picasaAPI.Connect(Account, Password, out errorMessage);
                    Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", account: " + Account +
                                        ", picasaAPI ret: " + eReturn.ToString("G"));

                    // Picasa maps both an invalid password and an invalid argument to 0x4007,
                    // while the YouTube block maps only an invalid password to 0x4008.
                    switch (eReturn)
                    {
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_SUCCESS:
                            nReturnCode = 0;
                            break;
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_INVALID_USER:
                            nReturnCode = 0x4000;
                            break;
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_INVALID_PASSWORD:
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_INVALID_ARGUMENT:
                            //Picasa service not available for this account
                            nReturnCode = 0x4007;
                            break;
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_INVALID_SERVER_RESPONSE:
                            nReturnCode = 0x0003;
                            break;
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_SERVER_NOT_FOUND:
                            nReturnCode = 0x4006;
                            break;
                        default:
                            nReturnCode = 0x0FFF;
                            break;
                    }
                }
                //verifies Youtube account password
                else if (IgnoreYoutube == false && (SyncItems & ProfileInfo.SyncItemType.Video) > 0)
                {
                    YoutubeSyncApp.YoutubeAPI youtubeAPI = new YoutubeSyncApp.YoutubeAPI();
                    eReturn = youtubeAPI.Connect(Account, Password, out errorMessage);
                    Log.WriteLog("Google", Level.Info, MethodBase.GetCurrentMethod().Name + ", account: " + Account +
                                        ", youtubeAPI ret: " + eReturn.ToString("G"));

                    switch (eReturn)
                    {
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_SUCCESS:
                            nReturnCode = 0;
                            break;
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_INVALID_USER:
                            nReturnCode = 0x4000;
                            break;
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_INVALID_PASSWORD:
                            //Youtube service not available for this account
                            nReturnCode = 0x4008;
                            break;
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_INVALID_SERVER_RESPONSE:
                            nReturnCode = 0x0003;
                            break;
                        case ENUM_ALRIRIO_RETURN_CODE.RETURN_SERVER_NOT_FOUND:
                            nReturnCode = 0x4006;
                            break;
                        default:
                            nReturnCode = 0x0FFF;
                            break;
                    }
                }
            }

            // A second check, so that a cancel requested during the Picasa or YouTube step also
            // reports a cancelled run.
            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                return;
            }

            // The code is boxed into e.Result and unboxed with an int cast in the completed
            // handler.
            e.Result = nReturnCode;
        }

        /// <summary>
        /// BackgroundWorker RunWorkerCompleted Delegate Method
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            // Cleared first, so CancelVerifyAccountPassword returns false from here on and a retry
            // can start a fresh worker.
            backgroundWorker = null;

            GoogleProfileManager gprofileMgr = null;

            // Cancelled runs must not read e.Result, since RunWorkerCompletedEventArgs throws
            // InvalidOperationException for that; a fixed code string is passed to the manager
            // instead.
            if (e.Cancelled == true)
            {
                gprofileMgr = _ProfileManager as GoogleProfileManager;
                gprofileMgr.SyncWithVerifiedAccount(this, "0x000E");
                return;
            }

            int    nResult = (int)e.Result;
            bool   bAgain = false;

            AccountLoginDialog        loginDialog;
            DialogResult              loginResult;
            ErrorAccountLoginDialog   errAccountLoginDlg;
            DialogResult              errDlgResult;      

            switch (nResult)
            {
                // The login dialog is prefilled with the current values, and its message tells an
                // empty password apart from a rejected one.
                case 0x4000:

                    loginDialog = new AccountLoginDialog();
                    loginDialog.Username = _account;
                    loginDialog.Password = _password;
                    loginDialog.SavePassword = SavePassword;

                    if (String.IsNullOrEmpty(_password))
                        loginDialog.ErrorMessage = StringTable.Google_GoogleProfile_LoginEmptyPassword;
                    else
                        loginDialog.ErrorMessage = StringTable.Google_GoogleProfile_LoginFail;

                    loginResult = loginDialog.ShowDialog();

                    // The panel is updated and saved, and the fields are also set directly, so the
                    // retry uses the new credentials even when no panel exists.
                    if (loginResult == DialogResult.OK)
                    {
                        if (_ConfigPanel != null)
                        {
                            _ConfigPanel.Username = loginDialog.Username;
                            _ConfigPanel.Password = loginDialog.Password;
                            _ConfigPanel.SavePassword = loginDialog.SavePassword;
                            //After this ConfigurationSaved would be called
                            _ConfigPanel.Save(true);
                        }

                        //Used for ScheduleSync and SyncEngine
                        _account = loginDialog.Username;
                        _password = loginDialog.Password;
                        SavePassword = loginDialog.SavePassword;
                        bAgain = true;
                    }
                    else
                    {
                        bAgain = false;
                    }
                    break;

                // OK retries with the same credentials; any other answer drops Picasa for this
                // profile, sets the result to success and retries only when videos are selected,
                // so that YouTube is checked on the next pass.
                case 0x4007:

                    errAccountLoginDlg = new ErrorAccountLoginDialog();
                    errAccountLoginDlg.ErrorMessage = StringTable.Google_GoogleProfile_LoginPicasaError;
                    errAccountLoginDlg.LinkedMessage = StringTable.Google_GoogleProfile_LoginPicasaLink;
                    errAccountLoginDlg.LinkedURL = "http://picasaweb.google.com";
                    errAccountLoginDlg.SetImageBox(true);

                    errDlgResult = errAccountLoginDlg.ShowDialog();
                    if (errDlgResult == DialogResult.OK)
                    {
                        bAgain = true;
                    }
                    else
                    {
                        //Ignore Picasa's account if the user returns
                        bAgain = false;
                        IgnorePicasa = true;
                        nResult = 0;

                        //Youtube still needs to be verified
                        if ((SyncItems & ProfileInfo.SyncItemType.Video) > 0)
                            bAgain = true;
                    }
                    break;

                // OK retries; any other answer sets IgnoreYoutube and treats the check as passed
                // without another pass.
                case 0x4008:

                    errAccountLoginDlg = new ErrorAccountLoginDialog();
                    errAccountLoginDlg.ErrorMessage = StringTable.Google_GoogleProfile_LoginYoutubeError;
                    errAccountLoginDlg.LinkedMessage = StringTable.Google_GoogleProfile_LoginYoutubeLink;
                    errAccountLoginDlg.LinkedURL = "http://www.youtube.com";
                    errAccountLoginDlg.SetImageBox(false);

                    errDlgResult = errAccountLoginDlg.ShowDialog();
                    if (errDlgResult == DialogResult.OK)
                    {
                        bAgain = true;
                    }
                    else
                    {
                        //Ignore Youtube's account if the user returns
                        bAgain = false;
                        IgnoreYoutube = true;
                        nResult = 0;
                    }
                    break;
                // Success and the codes with no dialog of their own fall through without a retry,
                // and their value is passed to the manager below.
                default:
                    bAgain = false;
                    break;
            }

            if (bAgain == true)
            {
                // The retry starts a new worker from inside this handler, and the loop ends once
                // the user declines or a pass produces a code that needs no dialog.
                VerifyAccountPassword();
               
            }
            else
            {
                gprofileMgr = _ProfileManager as GoogleProfileManager;
                //Sync with the result
                if (nResult == 0)
                {
                    gprofileMgr.SyncWithVerifiedAccount(this, String.Empty);
                }
                else
                    gprofileMgr.SyncWithVerifiedAccount(this, String.Format("0x{0:X4}", nResult));
            }
        }

        /// <summary>
        /// Delete ConfigPanel, if ConfigPanel has not yet been loaded, It won't ask 
        /// to save the setting.
        /// 
        /// The UI calling GetConfigurationUI will call back Save that has 
        /// the same effect as ConfigurationSaved(this, null) 
        /// </summary>
        public void DeleteProfileConfigurationPanel()
        {
            // Without a loaded panel there is nothing to mark; otherwise the panel is only
            // flagged, and the reference to it is kept.
            if (null == _ConfigPanel)
                return;
            _ConfigPanel.IsDeleted = true;
        }
    }
}
