using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Plugin;
using ProfileInfoStoreNS;
using Utilities;

namespace USBDrive
{
    /// <summary>
    /// The settings of a drive's profile as the main window lists them and the configuration panel
    /// edits them: the name, the five standard folders, the custom folder pairs, the conflict
    /// choice and the last sync time. The panel writes them into the drive's section of
    /// DriveProfile.xml; Read takes them back from it.
    /// </summary>
    public class USBDriveProfileUI : ProfileUI
    {
        /// <summary>
        /// A PC folder synced with a folder of the drive, the destination relative to the drive's
        /// root ("Backup\Docs").
        /// </summary>
        public class FolderPair
        {
            public string Name = "";
            public string Source = "";
            public string Destination = "";
            public bool Activated;
        }

        private readonly USBDriveProfileUIManager _ProfileUIManager;
        private USBDriveProfile _Profile;
        private USBDriveProfileConfigurationPanel _Panel;
        private bool _IsDeleted;
        private string _Name = "";

        public Guid USBDriveGUID = Guid.Empty;
        public DriveType Type = DriveType.Removable;
        public bool Documents;
        public bool Favorites;
        public bool Music;
        public bool Pictures;
        public bool Videos;
        public ArrayList Folders = new ArrayList();
        public ProfileInfo.ConflictAction DefaultAction = ProfileInfo.ConflictAction.Ask;
        public DateTime LastSyncTime = DateTime.MinValue;

        public USBDriveProfileUI(USBDriveProfileUIManager profileUIManager)
        {
            _ProfileUIManager = profileUIManager;
        }

        public USBDriveProfileUIManager GetProfileUIManager()
        {
            return _ProfileUIManager;
        }

        public void SetProfile(USBDriveProfile profile)
        {
            _Profile = profile;
        }

        public void SetName(string name)
        {
            _Name = name;
        }

        public override string GetName()
        {
            return _Name;
        }

        public override Profile GetProfile()
        {
            return _Profile;
        }

        /// <summary>
        /// One panel for the profile, made when first asked for, showing the saved conflict choice.
        /// </summary>
        public override ProfileConfigurationPanel GetProfileConfigurationPanel()
        {
            if (_Panel == null)
            {
                _Panel = new USBDriveProfileConfigurationPanel(this);
                _Panel.USBDriveGuid = USBDriveGUID;
                _Panel.IsDeleted = _IsDeleted;
                _Panel._radioButton_localwin.Checked = DefaultAction == ProfileInfo.ConflictAction.KeepOriginal;
                _Panel._radioButton_remotewin.Checked = DefaultAction == ProfileInfo.ConflictAction.UseRemote;
                _Panel._radioButton_keepboth.Checked = DefaultAction == ProfileInfo.ConflictAction.KeepBoth;
                _Panel._radioButton_ask.Checked = DefaultAction == ProfileInfo.ConflictAction.Ask;
            }
            return _Panel;
        }

        internal void SetIsDeleted(bool isDeleted)
        {
            _IsDeleted = isDeleted;
            if (_Panel != null)
            {
                _Panel.IsDeleted = isDeleted;
            }
        }

        public override DateTime GetLastSyncTime()
        {
            return LastSyncTime;
        }

        public override bool IsConnected()
        {
            return _Profile != null && _Profile.Connected;
        }

        public override bool GetSyncing()
        {
            foreach (ProfileTask task in ProfileTaskQueue.GetInstance().Tasks)
            {
                if (task.Profile == _Profile && task.Status == ProfileTaskStatus.SYNCHRONIZING)
                {
                    return true;
                }
            }
            return false;
        }

        public override ProfileType GetProfileType()
        {
            return Type == DriveType.Network ? ProfileType.NETWORKDRIVE : ProfileType.DISK;
        }

        /// <summary>
        /// The folders that a sync copies, in its order: the chosen standard folders (into
        /// "Alririo Sync Folders" on the drive), then the activated pairs.
        /// </summary>
        public List<FolderPair> GetSyncFolders()
        {
            List<FolderPair> folders = new List<FolderPair>();
            AddStandardFolder(folders, Documents, StringTable.USBDrive_PreviewChange_Documents, Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Documents");
            AddStandardFolder(folders, Favorites, StringTable.USBDrive_PreviewChange_Favorites, Environment.GetFolderPath(Environment.SpecialFolder.Favorites), "Favorites");
            AddStandardFolder(folders, Music, StringTable.USBDrive_PreviewChange_Music, Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "Music");
            AddStandardFolder(folders, Pictures, StringTable.USBDrive_PreviewChange_Pictures, Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Pictures");
            AddStandardFolder(folders, Videos, StringTable.USBDrive_PreviewChange_Videos,
                Environment.GetEnvironmentVariable("SYSTEMDRIVE") + Environment.GetEnvironmentVariable("HomePath") + "\\Videos", "Videos");
            foreach (FolderPair folder in Folders)
            {
                if (folder.Activated)
                {
                    folders.Add(folder);
                }
            }
            return folders;
        }

        private static void AddStandardFolder(List<FolderPair> folders, bool chosen, string name, string source, string destination)
        {
            if (chosen)
            {
                FolderPair folder = new FolderPair();
                folder.Name = name;
                folder.Source = source;
                folder.Destination = "Alririo Sync Folders\\" + destination;
                folder.Activated = true;
                folders.Add(folder);
            }
        }

        /// <summary>
        /// The profile UI of a drive's section ("section" named by the drive's GUID, its "entry"
        /// settings and the "pair" elements of the Folders entry).
        /// </summary>
        internal static USBDriveProfileUI Read(USBDriveProfileUIManager profileUIManager, XmlNode section)
        {
            USBDriveProfileUI ui = new USBDriveProfileUI(profileUIManager);
            ui.USBDriveGUID = new Guid(section.Attributes["name"].Value);
            foreach (XmlNode entry in section.ChildNodes)
            {
                string value = entry.InnerText;
                switch (entry.Attributes["name"].Value)
                {
                    case "ProfileName": ui._Name = value; break;
                    case "DriveType": ui.Type = (DriveType)Enum.Parse(typeof(DriveType), value); break;
                    case "Documents": ui.Documents = bool.Parse(value); break;
                    case "Favorites": ui.Favorites = bool.Parse(value); break;
                    case "Music": ui.Music = bool.Parse(value); break;
                    case "Pictures": ui.Pictures = bool.Parse(value); break;
                    case "Videos": ui.Videos = bool.Parse(value); break;
                    case "_radioButton_localwin": if (bool.Parse(value)) ui.DefaultAction = ProfileInfo.ConflictAction.KeepOriginal; break;
                    case "_radioButton_remotewin": if (bool.Parse(value)) ui.DefaultAction = ProfileInfo.ConflictAction.UseRemote; break;
                    case "_radioButton_keepboth": if (bool.Parse(value)) ui.DefaultAction = ProfileInfo.ConflictAction.KeepBoth; break;
                    case "_radioButton_ask": if (bool.Parse(value)) ui.DefaultAction = ProfileInfo.ConflictAction.Ask; break;
                    case "LastSyncTime":
                        // Written as "u" by the panel, in the culture's form by a first sync.
                        DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out ui.LastSyncTime);
                        break;
                    case "Folders":
                        foreach (XmlNode pair in entry.ChildNodes)
                        {
                            FolderPair folder = new FolderPair();
                            folder.Name = pair.Attributes["name"].Value;
                            foreach (XmlNode setting in pair.ChildNodes)
                            {
                                switch (setting.Attributes["name"].Value)
                                {
                                    case "Source": folder.Source = setting.InnerText; break;
                                    case "Destination": folder.Destination = setting.InnerText; break;
                                    case "Activated": folder.Activated = bool.Parse(setting.InnerText); break;
                                }
                            }
                            ui.Folders.Add(folder);
                        }
                        break;
                }
            }
            return ui;
        }
    }
}
