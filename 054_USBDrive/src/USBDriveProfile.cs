using System;
using System.Collections;
using System.IO;
using Plugin;

namespace USBDrive
{
    /// <summary>
    /// The sync profile of one drive, known by the GUID in the drive's id file. Its settings are
    /// those of its USBDriveProfileUI, which the configuration panel edits and DriveProfile.xml
    /// keeps; Connected tells whether the drive is plugged in now.
    /// </summary>
    public class USBDriveProfile : Profile
    {
        private readonly USBDriveProfileManager _ProfileManager;
        public readonly USBDriveProfileUI ProfileUI;
        public bool Connected;

        public USBDriveProfile(USBDriveProfileManager profileManager, ProfileUI profileUI)
        {
            _ProfileManager = profileManager;
            ProfileUI = (USBDriveProfileUI)profileUI;
            Connected = profileManager.GetDriveLetterByGuid(ProfileUI.USBDriveGUID) != "";
        }

        public Guid USBDriveGUID
        {
            get { return ProfileUI.USBDriveGUID; }
        }

        public bool Documents
        {
            get { return ProfileUI.Documents; }
        }

        public bool Favorites
        {
            get { return ProfileUI.Favorites; }
        }

        public bool Music
        {
            get { return ProfileUI.Music; }
        }

        public bool Pictures
        {
            get { return ProfileUI.Pictures; }
        }

        public bool Videos
        {
            get { return ProfileUI.Videos; }
        }

        /// <summary>The custom pairs, USBDriveProfileUI.FolderPair items.</summary>
        public ArrayList Folders
        {
            get { return ProfileUI.Folders; }
        }

        /// <summary>In universal time; DateTime.MinValue before the first sync.</summary>
        public DateTime LastSyncTime
        {
            get { return ProfileUI.LastSyncTime; }
            set { ProfileUI.LastSyncTime = value; }
        }

        /// <summary>
        /// A deleted profile's panel no longer saves it when the window closes.
        /// </summary>
        public void SetIsDeleted(bool isDeleted)
        {
            ProfileUI.SetIsDeleted(isDeleted);
        }

        public ConnectionInterface GetConnectionInterface()
        {
            return ProfileUI.Type == DriveType.Network ? ConnectionInterface.NETWORKDRIVE : ConnectionInterface.USBDISK;
        }

        public ProfileConfigurationPanel GetConfigurationUI()
        {
            return ProfileUI.GetProfileConfigurationPanel();
        }

        public string GetGUID()
        {
            return USBDriveGUID.ToString();
        }

        public DateTime GetLastSyncTime()
        {
            return LastSyncTime;
        }

        public void SetLastSyncTimeByCancel(DateTime dateTime)
        {
            LastSyncTime = dateTime;
        }

        /// <summary>The folders that a sync copies, with their PC paths.</summary>
        public string GetLongContentDescription()
        {
            string text = "";
            foreach (USBDriveProfileUI.FolderPair folder in ProfileUI.GetSyncFolders())
            {
                text += folder.Name + ": " + folder.Source + Environment.NewLine;
            }
            return text;
        }

        /// <summary>The names of the folders that a sync copies.</summary>
        public string GetShortContentDescription()
        {
            string text = "";
            foreach (USBDriveProfileUI.FolderPair folder in ProfileUI.GetSyncFolders())
            {
                text += (text == "" ? "" : ", ") + folder.Name;
            }
            return text;
        }

        public string GetName()
        {
            return ProfileUI.GetName();
        }

        public void SetName(string name)
        {
            ProfileUI.SetName(name);
        }

        public ProfileManager GetProfileManager()
        {
            return _ProfileManager;
        }

        public ProfileType GetProfileType()
        {
            return ProfileUI.GetProfileType();
        }

        public bool IsConnected()
        {
            return Connected;
        }

        public bool GetSyncing()
        {
            return ProfileUI.GetSyncing();
        }
    }
}
