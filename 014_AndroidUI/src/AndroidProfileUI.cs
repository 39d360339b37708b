using System;
using System.Collections.Generic;
using Plugin;
using ProfileInfoStoreNS;

namespace AndroidUI
{
    /// <summary>
    /// The settings of a phone's profile as the main window lists them and the configuration
    /// panel edits them; ConvertToProfileInfo turns them into the profile store's record, from
    /// which the manager makes them again at the next start.
    /// </summary>
    public class AndroidProfileUI : ProfileUI
    {
        /// <summary>The phone's FTP server (adb and WiFi): its port, user and password.</summary>
        public const int DEFAULT_REMOTE_PORT = 2121;
        public const string DEFAULT_REMOTE_NAME = "evrelin";
        public const string DEFAULT_REMOTE_PSWD = "evrelin";
        /// <summary>The FTP server's root, the phone's storage, and the folders under it.</summary>
        public const string DEFAULT_REMOTE_FOLDER_PATH_ROOT = "/sdcard";
        public const string DEFAULT_REMOTE_FOLDER_PATH_EVRELIN = DEFAULT_REMOTE_FOLDER_PATH_ROOT + "/EvreLin";
        public const string DEFAULT_REMOTE_FOLDER_PATH_CAMERA = DEFAULT_REMOTE_FOLDER_PATH_ROOT + "/DCIM/Camera";
        /// <summary>The same folders on the phone's storage as a USB drive, {0} being its root ("E:\").</summary>
        public const string DEFAULT_REMOTE_FOLDER_PATH_USBDRIVE_EVRELIN = "{0}EvreLin";
        public const string DEFAULT_REMOTE_FOLDER_PATH_USBDRIVE_CAMERA = "{0}DCIM\\Camera";

        private string _Guid;
        private string _Name;
        private Profile _Profile;
        private AndroidProfileConfigurationPanel _ConfigPanel;

        public SyncIgnoreItem _SyncIgnoreItem = SyncIgnoreItem.None;
        public ProfileInfo.SyncItemType SyncItems;
        public ProfileInfo.BackupItemType BackupItems;
        public ProfileInfo.ScheduleSync Schedule;
        public ProfileInfo.ConflictAction DefaultAction = ProfileInfo.ConflictAction.UserChoose;
        public ProfileInfo.ConflictAction BackupDefaultAction = ProfileInfo.ConflictAction.UserChoose;
        public string LocalContacts = string.Empty;
        public string LocalCalendar = string.Empty;
        public string LocalTasks = string.Empty;
        public string ContactsPairId = string.Empty;
        public string CalendarPairId = string.Empty;
        public string TasksPairId = string.Empty;
        public List<ProfileInfo.FolderPair> SyncFolderPairs = new List<ProfileInfo.FolderPair>();
        public List<ProfileInfo.FolderPair> BackupFolderPairs = new List<ProfileInfo.FolderPair>();
        public bool ClearCameraFiles;
        public DateTime LastSyncTimeUtc_Contacts = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_Calendar = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_Tasks = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_File = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_Failed = DateTime.MinValue;
        public DateTime ProfileCreateTimeUtc = DateTime.UtcNow;

        public AndroidProfileUI(string guid, string name)
        {
            _Guid = guid;
            _Name = name;
        }

        /// <summary>The settings of a stored profile.</summary>
        public AndroidProfileUI(ProfileInfo info) : this(info.Id, info.ProfileName)
        {
            SyncItems = info.SyncItems;
            BackupItems = info.BackupItems;
            Schedule = info.Schedule;
            DefaultAction = info.DefaultAction;
            BackupDefaultAction = info.BackupDefaultAction;
            LocalContacts = info.LocalContacts;
            LocalCalendar = info.LocalCalendar;
            LocalTasks = info.LocalTasks;
            ContactsPairId = info.ContactsPairId;
            CalendarPairId = info.CalendarPairId;
            TasksPairId = info.TasksPairId;
            if (info.SyncFolderPairs != null) SyncFolderPairs.AddRange((ProfileInfo.FolderPair[])info.SyncFolderPairs);
            if (info.BackupFolderPairs != null) BackupFolderPairs.AddRange((ProfileInfo.FolderPair[])info.BackupFolderPairs);
            ClearCameraFiles = info.ClearCameraFiles;
            LastSyncTimeUtc_Contacts = info.LastSyncTimeUtc_Contacts;
            LastSyncTimeUtc_Calendar = info.LastSyncTimeUtc_Calendar;
            LastSyncTimeUtc_Tasks = info.LastSyncTimeUtc_Tasks;
            LastSyncTimeUtc_File = info.LastSyncTimeUtc_File;
            LastSyncTimeUtc_Failed = info.LastSyncTimeUtc_Failed;
            ProfileCreateTimeUtc = info.ProfileCreateTimeUtc;
        }

        /// <summary>The store's record of the settings.</summary>
        public static ProfileInfo ConvertToProfileInfo(AndroidProfileUI ui)
        {
            if (ui == null)
            {
                return null;
            }
            ProfileInfo info = new ProfileInfo();
            info.Id = ui._Guid;
            info.ProfileName = ui._Name;
            info.ProfileType = ProfileType.Android;
            info.OSType = ProfileInfo.TargetType.KJAVA;
            info.SyncItems = ui.SyncItems;
            info.BackupItems = ui.BackupItems;
            info.Schedule = ui.Schedule;
            info.DefaultAction = ui.DefaultAction;
            info.BackupDefaultAction = ui.BackupDefaultAction;
            info.LocalContacts = ui.LocalContacts;
            info.LocalCalendar = ui.LocalCalendar;
            info.LocalTasks = ui.LocalTasks;
            info.ContactsPairId = ui.ContactsPairId;
            info.CalendarPairId = ui.CalendarPairId;
            info.TasksPairId = ui.TasksPairId;
            info.SyncFolderPairs = ui.SyncFolderPairs.ConvertAll(p => p.Clone()).ToArray();
            info.BackupFolderPairs = ui.BackupFolderPairs.ConvertAll(p => p.Clone()).ToArray();
            info.ClearCameraFiles = ui.ClearCameraFiles;
            info.LastSyncTimeUtc_Contacts = ui.LastSyncTimeUtc_Contacts;
            info.LastSyncTimeUtc_Calendar = ui.LastSyncTimeUtc_Calendar;
            info.LastSyncTimeUtc_Tasks = ui.LastSyncTimeUtc_Tasks;
            info.LastSyncTimeUtc_File = ui.LastSyncTimeUtc_File;
            info.LastSyncTimeUtc_Failed = ui.LastSyncTimeUtc_Failed;
            info.ProfileCreateTimeUtc = ui.ProfileCreateTimeUtc;
            return info;
        }

        public bool SyncContactsRequest
        {
            get { return (SyncItems & ProfileInfo.SyncItemType.Contacts) != 0; }
        }

        public bool SyncCalendarRequest
        {
            get { return (SyncItems & ProfileInfo.SyncItemType.Calendar) != 0; }
        }

        public bool SyncTasksRequest
        {
            get { return (SyncItems & ProfileInfo.SyncItemType.Tasks) != 0; }
        }

        /// <summary>The folder pair is synced when it is ticked.</summary>
        public bool SyncFileRequest
        {
            get { return SyncFolderPairs.Count > 0 && SyncFolderPairs[0].Activated; }
        }

        public bool BackupCameraFileRequest
        {
            get { return (BackupItems & ProfileInfo.BackupItemType.Camera) != 0 && BackupFolderPairs.Count > 0; }
        }

        public string GetGUID()
        {
            return _Guid;
        }

        public void SetName(string name)
        {
            _Name = name;
        }

        public override string GetName()
        {
            return _Name;
        }

        public void SetProfile(Profile profile)
        {
            _Profile = profile;
        }

        public override Profile GetProfile()
        {
            return _Profile;
        }

        /// <summary>The panel that edits the settings, made when first asked for.</summary>
        public AndroidProfileConfigurationPanel ConfigPanel
        {
            get { return _ConfigPanel; }
        }

        public override ProfileConfigurationPanel GetProfileConfigurationPanel()
        {
            if (_ConfigPanel == null)
            {
                _ConfigPanel = new AndroidProfileConfigurationPanel(this, false);
                _ConfigPanel.ConfigurationSaved += delegate { ConfigurationSaved(); };
            }
            return _ConfigPanel;
        }

        /// <summary>Takes the panel's edits, if one is open, and stores the settings.</summary>
        public void ConfigurationSaved()
        {
            if (_ConfigPanel != null)
            {
                if (_ConfigPanel.IsDeleted)
                {
                    return;
                }
                _ConfigPanel.ApplyTo(this);
            }
            ProfileInfoStore.Instance.SetProfileInfo(ConvertToProfileInfo(this));
            ProfileInfoStore.Instance.SaveProfileInfoStore();
        }

        /// <summary>The latest of the sync times, as local time.</summary>
        public override DateTime GetLastSyncTime()
        {
            DateTime last = LastSyncTimeUtc_Failed;
            foreach (DateTime time in new[] { LastSyncTimeUtc_Contacts, LastSyncTimeUtc_Calendar, LastSyncTimeUtc_Tasks, LastSyncTimeUtc_File })
            {
                if (time > last)
                {
                    last = time;
                }
            }
            return last == DateTime.MinValue ? last : last.ToLocalTime();
        }

        public void SetLastSyncTimeByCancel(DateTime dateTime)
        {
            LastSyncTimeUtc_Failed = dateTime.ToUniversalTime();
        }

        public override bool IsConnected()
        {
            return _Profile != null && _Profile.IsConnected();
        }

        public override bool GetSyncing()
        {
            Android.AndroidProfile profile = _Profile as Android.AndroidProfile;
            return profile != null && profile.GetSyncing();
        }

        public override ProfileType GetProfileType()
        {
            return ProfileType.Android;
        }
    }
}
