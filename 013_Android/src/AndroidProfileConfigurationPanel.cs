/*
 * Edits an Android profile's sync choices as a checked list view whose positions carry the
 * meaning: contacts at index 0, calendar at index 1, the camera backup at index 2, and file
 * folders from index 3. The constructor fills the list from the profile through
 * AddFolderToListView. The Sync properties and GetSynfFileInfo read the list back by index, and
 * ApplyTo writes contacts, calendar, the file folder pair and the camera backup into a profile.
 * The camera backup's PC folder and its clear flag are kept in two fields that EditBackupFolder
 * changes and only ApplyTo hands on. The context-menu handlers enable add, edit and delete from
 * the item count and the selection, and Save, which also runs when the parent form closes unless
 * IsDeleted is set, only raises ConfigurationSaved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using System.Windows.Forms;
using System.Drawing;
using Utilities;
using Plugin;
using Google;
using ProfileInfoStoreNS;
using SyncItemType = ProfileInfoStoreNS.ProfileInfo.SyncItemType;
using BackupItemType = ProfileInfoStoreNS.ProfileInfo.BackupItemType;

namespace AndroidUI
{
    /// <summary>
    /// Every accessor below finds its item by position, so the first three items must stay in the
    /// order AddFolderToListView adds them, and anything inserted before index 3 would shift the
    /// file slot.
    /// </summary>
    public class AndroidProfileConfigurationPanel : ProfileConfigurationPanel
    {
        /// <summary>
        /// Item tags are a prefix followed by a name or path, for example "FILE;" followed by the
        /// source folder. GetSynfFileInfo and the edit handler strip the FILE prefix before they
        /// use the path.
        /// </summary>
        const string UI_FOLDER_PREFIX_PIM = "PIM;";
        const string UI_FOLDER_NAME_CONTACTS = "Contacts";
        const string UI_FOLDER_NAME_CALENDAR = "Calendar";
        const string UI_FOLDER_NAME_TASKS = "Tasks";
        const string UI_FOLDER_PREFIX_FILE = "FILE;";

        /// <summary>
        /// Subfolders that GetDefaultSyncFileInfo creates under the default sync folder. A folder
        /// that fails to be created is skipped without notice.
        /// </summary>
        static string[] DefaultChildFolder = { "My Pictures", "My Videos", "My Music", "My Documents"};

        /// <summary>
        /// The profile the list is built from and the one handed to the folder dialogs. ApplyTo
        /// writes to the profile passed to it, which need not be this one.
        /// </summary>
        AndroidProfileUI _Profile = null;  // this profile

        // current nickname
        string _ProfileName;

        /// <summary>
        /// Set by the owner. When true, closing the parent form does not call Save.
        /// </summary>
        public bool IsDeleted = false;

        // the camera backup as edited here: the PC folder and whether the phone's copies go
        ProfileInfo.FolderPair _BackupFolderPair;
        /// <summary>
        /// Loaded from the profile in AddFolderToListView and changed only by EditBackupFolder. The
        /// profile sees the new value only when ApplyTo runs.
        /// </summary>
        bool _ClearCameraFiles;

        /// <summary>
        /// Raised by Save with null event args.
        /// </summary>
        public event EventHandler ConfigurationSaved;

        /// <summary>
        /// bInit hides the header label. InitializeComponent must run first because every control
        /// used below is created there.
        /// </summary>
        public AndroidProfileConfigurationPanel(AndroidProfileUI profile, bool bInit)
        {            
            InitializeComponent();

            addFolderToolStripMenuItem.Enabled = true;
            editFolderToolStripMenuItem.Enabled = false;
            deleteFolderToolStripMenuItem.Enabled = false;

            _Profile = profile;
            _ProfileName = _Profile.GetName();
            if (string.IsNullOrEmpty(_ProfileName))
            {
                _ProfileName = StringTable.Android_AndroidProfile_DefaultProfileName;
            }

            // A profile that already has a sync folder pair fills the single file slot, so adding
            // is disabled and the context menu is removed from the start.
            if (profile.SyncFolderPairs.Count > 0)
            {
                _AddButton.Enabled = false;
                addFolderToolStripMenuItem.Enabled = false;
            
                this._FolderSelectionControl.ContextMenuStrip = null;
            }

            // The button is always hidden, but the add and delete handlers still keep its Enabled
            // state in step with the menu item.
            _AddButton.Visible = false;

            AddFolderToListView();

            if (bInit)
            {
                _HeaderLabel.Visible = false;
            }
            else
            {
                _HeaderLabel.Visible = true;
            }

            // Making the picture box the parent lets the label's and button's transparent back
            // colour show the title image instead of the panel.
            _HeaderLabel.Parent = _BackgroundTitlePictureBox;
            _AddButton.Parent = _BackgroundTitlePictureBox;

            // Both image lists get nine images in the same order, so swapping LargeImageList keeps
            // each icon at the same index. Only contacts and calendar have distinct "_D" images in
            // the disabled list; the other seven reuse the normal images.
            imlFolder.ImageSize = new System.Drawing.Size(DPIUtilities.ScaleX(56),
                DPIUtilities.ScaleY(56));
            imlFolder.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Contacts);
            imlFolder.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Calendar);
            imlFolder.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Tasks);
            imlFolder.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Documents);
            imlFolder.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Favorites);
            imlFolder.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Music);
            imlFolder.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Photo);
            imlFolder.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Video);
            imlFolder.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_CustomFolder);


            imlFolderDisabled.ImageSize = new System.Drawing.Size(DPIUtilities.ScaleX(56),
                DPIUtilities.ScaleY(56));
            imlFolderDisabled.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Contacts_D);
            imlFolderDisabled.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Calendar_D);
            imlFolderDisabled.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Tasks);
            imlFolderDisabled.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Documents);
            imlFolderDisabled.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Favorites);
            imlFolderDisabled.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Music);
            imlFolderDisabled.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Photo);
            imlFolderDisabled.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_Video);
            imlFolderDisabled.Images.Add(Images_96DPI.AndroidProfileConfigurationPanel_CustomFolder);

            // The same choice can be made again later through RefreshPimSyncIcons.
            if (ApplicationChecker.IsPIMInstalled())
            {
                this._FolderSelectionControl.LargeImageList = imlFolder;
            }
            else
            {
                this._FolderSelectionControl.LargeImageList = imlFolderDisabled;
            }

            DPIUtilities.ScaleControl(this);
        }

        /// <summary>
        /// Nothing is written to the profile here. Save only notifies ConfigurationSaved
        /// subscribers and reports true.
        /// </summary>
        public override bool Save()
        {
            if (ConfigurationSaved != null)
            {
                ConfigurationSaved(this, null);
            }
            return true;
        }

        /// <summary>
        /// Starts as the profile's name, or the default profile name from the string table when
        /// that is null or empty. The setter changes only this field and not the profile.
        /// </summary>
        public String ProfileName
        {
            get
            {
                return _ProfileName;
            }
            set
            {
                _ProfileName = value;
            }
        }

        /// <summary>
        /// Reads or sets the check on item 0. With fewer than two items the getter logs and returns
        /// false, and the setter logs and changes nothing.
        /// </summary>
        public bool SyncContacts
        {
            get
            {
                if (_FolderSelectionControl.Items.Count >= 2)
                {
                    return _FolderSelectionControl.Items[0].Checked;
                }
                else
                {
                    Log.WriteLog("Android", Level.Normal, MethodBase.GetCurrentMethod().Name + ", _FolderSelectionControl.Items.Count is invalid: " + _FolderSelectionControl.Items.Count);
                    return false;
                }
            }

            set
            {
                if (_FolderSelectionControl.Items.Count >= 2)
                {
                    _FolderSelectionControl.Items[0].Checked = value;
                }
                else
                {
                    Log.WriteLog("Android", Level.Normal, MethodBase.GetCurrentMethod().Name + ", _FolderSelectionControl.Items.Count is invalid: " + _FolderSelectionControl.Items.Count);
                }
            }
        }

        /// <summary>
        /// Same as SyncContacts, but for the calendar item at index 1.
        /// </summary>
        public bool SyncCalendar
        {
            get
            {
                if (_FolderSelectionControl.Items.Count >= 2)
                {
                    return _FolderSelectionControl.Items[1].Checked;
                }
                else
                {
                    Log.WriteLog("Android", Level.Normal, MethodBase.GetCurrentMethod().Name + ", _FolderSelectionControl.Items.Count is invalid: " + _FolderSelectionControl.Items.Count);
                    return false;
                }
            }

            set
            {
                if (_FolderSelectionControl.Items.Count >= 2)
                {
                    _FolderSelectionControl.Items[1].Checked = value;
                }
                else
                {
                    Log.WriteLog("Android", Level.Normal, MethodBase.GetCurrentMethod().Name + ", _FolderSelectionControl.Items.Count is invalid: " + _FolderSelectionControl.Items.Count);
                }
            }
        }

        /// <summary>
        /// No tasks item is ever added to the list, so the getter is always false and the setter
        /// discards its value.
        /// </summary>
        public bool SyncTasks
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        public bool SyncFile
        {
            get
            {
                // Index 3 is the one file folder slot, after contacts, calendar and the camera. A
                // fourth item exists only once a folder has been added or loaded.
                if (_FolderSelectionControl.Items.Count >= 4)
                {
                    return _FolderSelectionControl.Items[3].Checked;
                }
                else
                {
                    return false;
                }
            }

            // With no item at index 3 the value is only logged and dropped.
            set
            {
                if (_FolderSelectionControl.Items.Count >= 4)
                {
                    _FolderSelectionControl.Items[3].Checked = value;
                }
                else
                {
                    Log.WriteLog("Android", Level.Normal, MethodBase.GetCurrentMethod().Name + ", _FolderSelectionControl.Items.Count is invalid: " + _FolderSelectionControl.Items.Count);
                }
            }
        }

        /// <summary>
        /// Walks backward so each removal only shifts items that have already been visited. It
        /// removes every item that is not a FolderSelectionListViewItem and every FILE item, then
        /// appends one FILE item. For example, [contacts, calendar, camera, fileA, fileB] loses
        /// fileB, then fileA, and the new folder lands at index 3.
        /// </summary>
        public void SetSynfFileInfo(ProfileInfoStoreNS.ProfileInfo.FolderPair folderPair)
        {
            for (int i = _FolderSelectionControl.Items.Count - 1; -1 < i; i--)
            {
                if (!(_FolderSelectionControl.Items[i] is FolderSelectionListViewItem))
                {
                    _FolderSelectionControl.Items.Remove(_FolderSelectionControl.Items[i]);
                }
                else
                {
                    FolderSelectionListViewItem fli = _FolderSelectionControl.Items[i] as FolderSelectionListViewItem;
                    if (fli.FolderType == FolderType.FILE)
                    {
                        _FolderSelectionControl.Items.Remove(_FolderSelectionControl.Items[i]);
                    }
                }
            }


            FolderSelectionListViewItem itemFile = new FolderSelectionListViewItem(false,
                FolderType.FILE, folderPair.Name);
            itemFile.Tag = UI_FOLDER_PREFIX_FILE + folderPair.SourcePath;
            itemFile.ToolTipText = folderPair.SourcePath;
            itemFile.Checked = folderPair.Activated;
            
            _FolderSelectionControl.Items.Add(itemFile);
        }

        /// <summary>
        /// Builds a pair for the per-device folder under the user's Documents folder. It creates
        /// that folder if needed and, only when the folder then exists, each default child folder.
        /// A failed creation is swallowed, and the pair is returned either way.
        /// </summary>
        public static ProfileInfoStoreNS.ProfileInfo.FolderPair GetDefaultSyncFileInfo(string strDevice)
        {
            string defaultPath = SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_PERSONAL) + @"\" +
                strDevice;

            bool bFolderExists = false;

            if (System.IO.Directory.Exists(defaultPath))
            {
                bFolderExists = true;
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(defaultPath);
                    bFolderExists = true;
                }
                catch
                {

                }
            }

            if (bFolderExists)
            {
                foreach (string strChildFolder in DefaultChildFolder)
                {
                    string strCreateChild = defaultPath + @"\" + strChildFolder;
                    if (!Directory.Exists(strCreateChild))
                    {
                        try
                        {
                            Directory.CreateDirectory(strCreateChild);
                        }
                        catch
                        {

                        }
                    }
                }
            }


            ProfileInfoStoreNS.ProfileInfo.FolderPair folderPair = new ProfileInfoStoreNS.ProfileInfo.FolderPair();
            string strPath = defaultPath;
            // The name is the last path segment: "...\Documents\Pixel" gives "Pixel". When the
            // path ends with a backslash, the last segment is empty and the one before it is used.
            string[] arrPaths = strPath.Split('\\');
            string strFolderName = arrPaths[arrPaths.Length - 1];
            if (string.IsNullOrEmpty(strFolderName))
            {
                strFolderName = arrPaths[arrPaths.Length - 2];
            }


            // The default pair starts inactive and has no DestinationPath. ApplyTo fills that in
            // when the pair is first added to a profile.
            folderPair.Activated = false;
            folderPair.FolderType = FolderType.FILE;
            folderPair.Name = strFolderName;
            folderPair.SourcePath = defaultPath;

            return folderPair;
        }

        /// <summary>
        /// Returns null unless index 3 holds a FILE item.
        /// </summary>
        public ProfileInfoStoreNS.ProfileInfo.FolderPair GetSynfFileInfo()
        {
            if (_FolderSelectionControl.Items.Count < 4)
            {
                return null;
            }

            if (!(_FolderSelectionControl.Items[3] is FolderSelectionListViewItem))
            {
                return null;
            }

            FolderSelectionListViewItem itemSelecitonPanel
                = _FolderSelectionControl.Items[3] as FolderSelectionListViewItem;

            if (itemSelecitonPanel.FolderType != FolderType.FILE)
            {
                return null;
            }

            // The returned pair has no DestinationPath. ApplyTo takes it from the profile's
            // existing pair or from the default remote path.
            ProfileInfoStoreNS.ProfileInfo.FolderPair folderPair
                    = new ProfileInfoStoreNS.ProfileInfo.FolderPair();

            folderPair.Activated = itemSelecitonPanel.Checked;
            folderPair.FolderType = itemSelecitonPanel.FolderType;
            folderPair.Name = itemSelecitonPanel.Text;

            // The Tag is cast to string, so a FILE item at index 3 is expected to carry one. A tag
            // without the FILE prefix is used as the path unchanged.
            string strFileTag = (string)itemSelecitonPanel.Tag;
            if (strFileTag.StartsWith(UI_FOLDER_PREFIX_FILE))
            {
                folderPair.SourcePath
                    = strFileTag.Substring(UI_FOLDER_PREFIX_FILE.Length);
            }
            else
            {
                folderPair.SourcePath = strFileTag;
            }

            return folderPair;
        }



        /// <summary>
        /// Always false, and the setter ignores its value. DefaultDeviceWin below behaves the same
        /// way.
        /// </summary>
        public bool DefaultPCWin
        {
            get
            {
                return false;
            }

            set
            {
                
            }
        }

        public bool DefaultDeviceWin
        {
            get
            {
                return false;
            }

            set
            {
                
            }
        }

        #region event handler


        /// <summary>
        /// Adds the three fixed items at indexes 0 to 2, then one FILE item for each of the
        /// profile's sync folder pairs. The order fixes the indexes that SyncContacts,
        /// SyncCalendar, ApplyTo and the menu handlers rely on.
        /// </summary>
        void AddFolderToListView()
        {            
            FolderSelectionListViewItem itemSelectionPanel = null;
            // add a listview item to _FolderSelectionControl
            // contacts

            itemSelectionPanel = new FolderSelectionListViewItem(true,
                FolderType.CONTACTS,
                StringTable.Android_AndroidProfileConfigurationPanel_Contacts);
            itemSelectionPanel.Tag = UI_FOLDER_PREFIX_PIM + UI_FOLDER_NAME_CONTACTS;
            itemSelectionPanel.ToolTipText = StringTable.Android_AndroidProfileConfigurationPanel_Contacts;

            // The AND keeps only the Contacts bit, so a result greater than zero means the profile
            // has contacts sync turned on. The calendar test below works the same way.
            if ((_Profile.SyncItems & SyncItemType.Contacts) > 0)
            {                               
                itemSelectionPanel.Checked = true;
            }
            else
            {                              
                itemSelectionPanel.Checked = false;
            }

            _FolderSelectionControl.Items.Add(itemSelectionPanel);

            // calendar

            itemSelectionPanel = new FolderSelectionListViewItem(true,
                FolderType.CALENDAR,
                StringTable.Android_AndroidProfileConfigurationPanel_Calendar);
            itemSelectionPanel.Tag = UI_FOLDER_PREFIX_PIM + UI_FOLDER_NAME_CALENDAR;
            itemSelectionPanel.ToolTipText = StringTable.Android_AndroidProfileConfigurationPanel_Calendar;
            
            if ((_Profile.SyncItems & SyncItemType.Calendar) > 0)
            {                
                itemSelectionPanel.Checked = true;
            }
            else
            {                
                itemSelectionPanel.Checked = false;
            }

            _FolderSelectionControl.Items.Add(itemSelectionPanel);

            // the camera files, backed up into the PC folder of the profile's backup pair
            _BackupFolderPair = _Profile.BackupFolderPairs.Count > 0 ? _Profile.BackupFolderPairs[0].Clone() : GetDefaultBackupFileInfo(_Profile.GetName());
            _ClearCameraFiles = _Profile.ClearCameraFiles;
            // Unlike the other items, the camera item gets no Tag, which is why the edit handler
            // dispatches CAMERA before it reads a tag. Its tooltip shows the PC backup folder.
            itemSelectionPanel = new FolderSelectionListViewItem(true, FolderType.CAMERA,
                StringTable.Android_AndroidConfigurationPanel_PictureVideo);
            itemSelectionPanel.ToolTipText = _BackupFolderPair.DestinationPath;
            // Checked when the Camera bit is set in the profile's BackupItems.
            itemSelectionPanel.Checked = (_Profile.BackupItems & BackupItemType.Camera) != 0;
            _FolderSelectionControl.Items.Add(itemSelectionPanel);

            foreach (ProfileInfoStoreNS.ProfileInfo.FolderPair folderPair in _Profile.SyncFolderPairs)
            {
                itemSelectionPanel = new FolderSelectionListViewItem(false, FolderType.FILE, folderPair.Name);
                itemSelectionPanel.Tag = UI_FOLDER_PREFIX_FILE + folderPair.SourcePath;
                itemSelectionPanel.ToolTipText = folderPair.SourcePath;
                itemSelectionPanel.Checked = folderPair.Activated;
                _FolderSelectionControl.Items.Add(itemSelectionPanel);
            }
        }

        /// <summary>
        /// On OK a checked FILE item is appended after the fixed items and adding is disabled,
        /// because only one folder is allowed. Cancel returns without change, and other dialog
        /// results do nothing. Any exception from the dialog or the add is shown as a no-privilege
        /// error.
        /// </summary>
        private void btnAddSyncFolder_Click(object sender, EventArgs e)
        {
            try
            {
                AddFolderDialog dlgAddFolder = new AddFolderDialog(this._Profile);
                DialogResult dlgResult = dlgAddFolder.ShowDialog();

                if (dlgResult == DialogResult.OK)
                {
                    Log.WriteLog("Android", Level.Normal, "folder path selected: " + dlgAddFolder.LocalFolder +
                        ", name: " + dlgAddFolder.LocalName);

                    FolderSelectionListViewItem itemFile = new FolderSelectionListViewItem(false,
                        FolderType.FILE, dlgAddFolder.LocalName);
                    itemFile.Tag = UI_FOLDER_PREFIX_FILE + dlgAddFolder.LocalFolder;
                    itemFile.Checked = true;
                    itemFile.ToolTipText = dlgAddFolder.LocalFolder;
                    _FolderSelectionControl.Items.Add(itemFile);
                    
                    _AddButton.Enabled = false;
                    this.addFolderToolStripMenuItem.Enabled = false;
                }
                else if(dlgResult == DialogResult.Cancel)
                {
                    return;
                }
            }
            catch
            {
                MessageBox.Show(StringTable.Android_AndroidProfileConfigurationPanel_NoPrivilege,
                                StringTable.Android_AndroidProfileConfigurationPanel_Error, MessageBoxButtons.OK,
                              MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Runs the shared add logic and then sets the menu state from the resulting count. The
        /// context menu is removed when add, edit and delete are all disabled, so it never opens
        /// with nothing usable.
        /// </summary>
        void addFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            btnAddSyncFolder_Click(sender, e);
            // More than three items means the file folder slot is filled. Only one folder is
            // allowed, so adding is disabled.
            if (this._FolderSelectionControl.Items.Count > 3)
            {
                addFolderToolStripMenuItem.Enabled = false;
            }
            else
            {
                addFolderToolStripMenuItem.Enabled = true;
            }
            if (
                (
                    this.addFolderToolStripMenuItem.Enabled == false
                    && this.editFolderToolStripMenuItem.Enabled == false
                    && this.deleteFolderToolStripMenuItem.Enabled == false
                )
               )
            {
                this._FolderSelectionControl.ContextMenuStrip = null;
            }
            else
            {
                this._FolderSelectionControl.ContextMenuStrip = cmFolderOption;
            }
        }

        /// <summary>
        /// Edits the first selected item, which is the only one because MultiSelect is off. The
        /// camera item goes to EditBackupFolder before any tag is read, and a FILE item reopens the
        /// folder dialog preset to its path without the prefix.
        /// </summary>
        void editFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Log.WriteLog("Android", Level.Normal, MethodBase.GetCurrentMethod().Name);

            if (_FolderSelectionControl.SelectedItems.Count > 0)
            {
                FolderSelectionListViewItem itemSelectionPanel = (FolderSelectionListViewItem)(_FolderSelectionControl.SelectedItems[0]);
                if (itemSelectionPanel.FolderType == FolderType.CAMERA)
                {
                    EditBackupFolder(itemSelectionPanel);
                    return;
                }

                String localpath = (string)itemSelectionPanel.Tag;
                if (localpath.StartsWith(UI_FOLDER_PREFIX_FILE))
                {
                    localpath = localpath.Substring(UI_FOLDER_PREFIX_FILE.Length);
                }

                AddFolderDialog dlg = new AddFolderDialog(this._Profile);
                dlg.LocalFolder = localpath;
                DialogResult result = dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // A confirmed folder that does not exist is created here. The item is then
                    // renamed, retagged, retargeted and checked.
                    if (!Directory.Exists(dlg.LocalFolder))
                    {
                        Directory.CreateDirectory(dlg.LocalFolder);
                    }                    
                    itemSelectionPanel.Text = dlg.LocalName;
                    itemSelectionPanel.Tag = UI_FOLDER_PREFIX_FILE + dlg.LocalFolder;
                    itemSelectionPanel.Checked = true;
                    itemSelectionPanel.ToolTipText = dlg.LocalFolder;
                }

            }
        }

        /// <summary>
        /// Removes the first selected item. The menu can only reach here when delete was enabled
        /// for that item by FoldersCtrl_SelectedIndexChanged.
        /// </summary>
        void deleteFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Log.WriteLog("Android", Level.Normal, 
                MethodBase.GetCurrentMethod().Name + ", selected count:" + this._FolderSelectionControl.SelectedItems.Count);
            if (_FolderSelectionControl.SelectedItems.Count > 0)
            {
                _FolderSelectionControl.Items.Remove(_FolderSelectionControl.SelectedItems[0]);
            }

            // Adding is re-enabled once only contacts, calendar and the camera remain.
            if (this._FolderSelectionControl.Items.Count > 3)
            {
                this.addFolderToolStripMenuItem.Enabled = false;
                _AddButton.Enabled = false;
            }
            else
            {
                this.addFolderToolStripMenuItem.Enabled = true;
                _AddButton.Enabled = true;
            }

            if (
                (
                    this.addFolderToolStripMenuItem.Enabled == false
                    && this.editFolderToolStripMenuItem.Enabled == false
                    && this.deleteFolderToolStripMenuItem.Enabled == false
                )
               )
            {
                this._FolderSelectionControl.ContextMenuStrip = null;
            }
            else
            {
                this._FolderSelectionControl.ContextMenuStrip = cmFolderOption;
            }
        }

        /// <summary>
        /// With nothing selected, add depends only on the count: three or fewer items leaves the
        /// file slot free. Edit and delete are disabled, and the menu is removed if nothing is left
        /// enabled.
        /// </summary>
        private void FoldersCtrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this._FolderSelectionControl.SelectedItems.Count == 0)
            {

                if (this._FolderSelectionControl.Items.Count > 3)
                {
                    this.addFolderToolStripMenuItem.Enabled = false;
                }
                else
                {
                    this.addFolderToolStripMenuItem.Enabled = true;
                }
                this.editFolderToolStripMenuItem.Enabled = false;
                this.deleteFolderToolStripMenuItem.Enabled = false;



                if (
                    (
                        this.addFolderToolStripMenuItem.Enabled == false
                        && this.editFolderToolStripMenuItem.Enabled == false
                        && this.deleteFolderToolStripMenuItem.Enabled == false
                    )
                   )
                {
                    this._FolderSelectionControl.ContextMenuStrip = null;
                }
                else
                {
                    this._FolderSelectionControl.ContextMenuStrip = cmFolderOption;
                }
                return;
            }



            // With an item selected, add is always off. Edit is on for non-default items and for
            // the camera, delete only for non-default items, and the context menu is removed for
            // the PIM items.
            if (this._FolderSelectionControl.SelectedItems.Count > 0)
            {
                FolderSelectionListViewItem newSelectedItem
                        = (FolderSelectionListViewItem)(this._FolderSelectionControl.SelectedItems[0]);

                this.addFolderToolStripMenuItem.Enabled = false;

                // Default folders cannot be edited or removed; the camera's backup folder can be
                // edited.
                this.editFolderToolStripMenuItem.Enabled = !newSelectedItem.IsDefaultFolder || newSelectedItem.FolderType == FolderType.CAMERA;
                this.deleteFolderToolStripMenuItem.Enabled = !newSelectedItem.IsDefaultFolder;

                if (newSelectedItem.FolderType == FolderType.CONTACTS
                    || newSelectedItem.FolderType == FolderType.CALENDAR
                    || newSelectedItem.FolderType == FolderType.TASKS)
                {
                    this._FolderSelectionControl.ContextMenuStrip = null;
                }
                else
                {
                    this._FolderSelectionControl.ContextMenuStrip = cmFolderOption;
                }
            }
        }

        /// <summary>
        /// Which folder types pass the &gt;= CUSTOM_FOLDER test depends on the order of the
        /// FolderType enum. The text started is the item's tooltip, which holds the source path for
        /// file items and the backup folder for the camera.
        /// </summary>
        void _FolderSelectionControl_ItemDoubleClicked(object sender, EventArgs e)
        {
            FolderSelectionListViewItemEventArgs arg = e as FolderSelectionListViewItemEventArgs;

            if (arg.Item.FolderType >= FolderType.CUSTOM_FOLDER)
            {
                System.Diagnostics.Process.Start(arg.Item.ToolTipText);
            }
        }

        /// <summary>
        /// The FormClosed hook is made only if a parent form exists when the panel loads. A panel
        /// loaded without one is not saved on close.
        /// </summary>
        private void AndroidProfileConfigurationPanel_Load(object sender, EventArgs e)
        {
            if (this.ParentForm != null)
            {
                this.ParentForm.FormClosed += new FormClosedEventHandler(ParentForm_FormClosed);
            }
        }

        void ParentForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!IsDeleted)
            {
                Save();
            }
        }

        /// <summary>
        /// Checking an item also selects it. Because MultiSelect is off this replaces the previous
        /// selection and raises SelectedIndexChanged, which refreshes the menu state for the
        /// checked item.
        /// </summary>
        private void _FolderSelectionControl_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (e != null && e.Item != null)
            {
                e.Item.Selected = true;
            }
        }

        #endregion


        /// <summary>
        /// Swaps between the two parallel image lists, so the icons change without touching any
        /// item.
        /// </summary>
        public void RefreshPimSyncIcons(bool bEnabled)
        {
            if (bEnabled)
            {
                this._FolderSelectionControl.LargeImageList = imlFolder;
            }
            else
            {
                this._FolderSelectionControl.LargeImageList = imlFolderDisabled;
            }
        }

        /// <summary>
        /// The camera backup's pair for a new phone: the folder of the phone's name under My
        /// Pictures, where the camera files go in dated folders.
        /// </summary>
        public static ProfileInfo.FolderPair GetDefaultBackupFileInfo(string strDevice)
        {
            // Unlike the sync default, this pair starts activated and sets only DestinationPath.
            // No folder is created here, and ApplyTo supplies the SourcePath from the profile when
            // one exists.
            ProfileInfo.FolderPair folderPair = new ProfileInfo.FolderPair();
            folderPair.Activated = true;
            folderPair.FolderType = FolderType.CAMERA;
            folderPair.Name = strDevice;
            folderPair.DestinationPath = SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_MYPICTURES) + @"\" + strDevice;
            return folderPair;
        }

        /// <summary>The camera item's edit: the backup folder on the PC and the clearing of the phone.</summary>
        void EditBackupFolder(FolderSelectionListViewItem item)
        {
            EditBackupFolderDialog dlg = new EditBackupFolderDialog(_Profile);
            dlg.LocalFolder = _BackupFolderPair.DestinationPath;
            dlg.ClearCameraFiles = _ClearCameraFiles;
            // Cancel leaves both fields and the item as they were. OK also checks the item, so
            // confirming the dialog turns the camera backup on.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _BackupFolderPair.DestinationPath = dlg.LocalFolder;
                _BackupFolderPair.Name = dlg.LocalName;
                _ClearCameraFiles = dlg.ClearCameraFiles;
                item.ToolTipText = dlg.LocalFolder;
                item.Checked = true;
            }
        }

        /// <summary>
        /// Writes the panel's choices into the profile's settings: the PIM items, the folder pair
        /// (its phone side kept) and the camera backup.
        /// </summary>
        public void ApplyTo(AndroidProfileUI profileUI)
        {
            // Clears only the Contacts and Calendar bits, then sets each one again from its item's
            // check. For example, Contacts|Tasks with contacts unchecked and calendar checked
            // becomes Calendar|Tasks, and every other bit is kept.
            profileUI.SyncItems = (profileUI.SyncItems & ~(SyncItemType.Contacts | SyncItemType.Calendar))
                | (SyncContacts ? SyncItemType.Contacts : 0) | (SyncCalendar ? SyncItemType.Calendar : 0);
            // Only the first sync folder pair is replaced, and it keeps its phone-side
            // DestinationPath. A profile with no pair gets the new one with the default remote
            // path. When index 3 holds no FILE item, SyncFolderPairs is left as it is.
            ProfileInfo.FolderPair file = GetSynfFileInfo();
            if (file != null)
            {
                if (profileUI.SyncFolderPairs.Count > 0)
                {
                    file.DestinationPath = profileUI.SyncFolderPairs[0].DestinationPath;
                    profileUI.SyncFolderPairs[0] = file;
                }
                else
                {
                    file.DestinationPath = AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_EVRELIN;
                    profileUI.SyncFolderPairs.Add(file);
                }
            }
            // Reads the camera choice from item 2. With fewer than three items it counts as
            // unchecked and the Camera bit is cleared.
            bool camera = _FolderSelectionControl.Items.Count >= 3 && _FolderSelectionControl.Items[2].Checked;
            profileUI.BackupItems = camera ? profileUI.BackupItems | BackupItemType.Camera : profileUI.BackupItems & ~BackupItemType.Camera;
            // The SourcePath of the profile's current first backup pair is kept, so only the PC
            // side comes from this panel. The backup list is then replaced by exactly one pair.
            _BackupFolderPair.SourcePath = profileUI.BackupFolderPairs.Count > 0 ? profileUI.BackupFolderPairs[0].SourcePath : _BackupFolderPair.SourcePath;
            profileUI.BackupFolderPairs.Clear();
            profileUI.BackupFolderPairs.Add(_BackupFolderPair.Clone());
            profileUI.ClearCameraFiles = _ClearCameraFiles;
        }

        #region Component Designer generated code

        /// <summary>
        /// Controls created by InitializeComponent. components owns the context menu and the two
        /// image lists, and Dispose releases them.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _AddButton;
        private System.Windows.Forms.Label _HeaderLabel;
        private FolderSelectionControl _FolderSelectionControl;
        private System.Windows.Forms.ContextMenuStrip cmFolderOption;
        private System.Windows.Forms.ToolStripMenuItem editFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addFolderToolStripMenuItem;
        private System.Windows.Forms.ImageList imlFolder;
        private System.Windows.Forms.PictureBox _BackgroundTitlePictureBox;
        private System.Windows.Forms.ImageList imlFolderDisabled;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls and connects every handler above. The list starts with
        /// cmFolderOption as its context menu, the images from imlFolder, checkboxes and
        /// MultiSelect off, so SelectedItems[0] is always the only selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AndroidProfileConfigurationPanel));
            this._AddButton = new System.Windows.Forms.Button();
            this._HeaderLabel = new System.Windows.Forms.Label();
            this._FolderSelectionControl = new FolderSelectionControl();
            this.cmFolderOption = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imlFolder = new System.Windows.Forms.ImageList(this.components);
            this._BackgroundTitlePictureBox = new System.Windows.Forms.PictureBox();
            this.imlFolderDisabled = new System.Windows.Forms.ImageList(this.components);
            this.cmFolderOption.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._BackgroundTitlePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _AddButton
            // 
            this._AddButton.AccessibleDescription = null;
            this._AddButton.AccessibleName = null;
            resources.ApplyResources(this._AddButton, "_AddButton");
            this._AddButton.BackgroundImage = null;
            this._AddButton.Name = "_AddButton";
            this._AddButton.UseVisualStyleBackColor = true;
            this._AddButton.Click += new System.EventHandler(this.btnAddSyncFolder_Click);
            // 
            // _HeaderLabel
            // 
            this._HeaderLabel.AccessibleDescription = null;
            this._HeaderLabel.AccessibleName = null;
            resources.ApplyResources(this._HeaderLabel, "_HeaderLabel");
            this._HeaderLabel.BackColor = System.Drawing.Color.Transparent;
            this._HeaderLabel.Name = "_HeaderLabel";
            // 
            // _FolderSelectionControl
            // 
            this._FolderSelectionControl.AccessibleDescription = null;
            this._FolderSelectionControl.AccessibleName = null;
            resources.ApplyResources(this._FolderSelectionControl, "_FolderSelectionControl");
            this._FolderSelectionControl.BackgroundImage = null;
            this._FolderSelectionControl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._FolderSelectionControl.CheckBoxes = true;
            this._FolderSelectionControl.ContextMenuStrip = this.cmFolderOption;
            this._FolderSelectionControl.LargeImageList = this.imlFolder;
            this._FolderSelectionControl.MultiSelect = false;
            this._FolderSelectionControl.Name = "_FolderSelectionControl";
            this._FolderSelectionControl.ShowItemToolTips = true;
            this._FolderSelectionControl.UseCompatibleStateImageBehavior = false;
            this._FolderSelectionControl.ItemDoubleClicked += new System.EventHandler(this._FolderSelectionControl_ItemDoubleClicked);
            this._FolderSelectionControl.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this._FolderSelectionControl_ItemChecked);
            this._FolderSelectionControl.SelectedIndexChanged += new System.EventHandler(this.FoldersCtrl_SelectedIndexChanged);
            // 
            // cmFolderOption
            // 
            this.cmFolderOption.AccessibleDescription = null;
            this.cmFolderOption.AccessibleName = null;
            resources.ApplyResources(this.cmFolderOption, "cmFolderOption");
            this.cmFolderOption.BackgroundImage = null;
            this.cmFolderOption.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFolderToolStripMenuItem,
            this.editFolderToolStripMenuItem,
            this.deleteFolderToolStripMenuItem});
            this.cmFolderOption.Name = "cmFolderOption";
            // 
            // addFolderToolStripMenuItem
            // 
            this.addFolderToolStripMenuItem.AccessibleDescription = null;
            this.addFolderToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.addFolderToolStripMenuItem, "addFolderToolStripMenuItem");
            this.addFolderToolStripMenuItem.BackgroundImage = null;
            this.addFolderToolStripMenuItem.Name = "addFolderToolStripMenuItem";
            this.addFolderToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.addFolderToolStripMenuItem.Click += new System.EventHandler(this.addFolderToolStripMenuItem_Click);
            // 
            // editFolderToolStripMenuItem
            // 
            this.editFolderToolStripMenuItem.AccessibleDescription = null;
            this.editFolderToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.editFolderToolStripMenuItem, "editFolderToolStripMenuItem");
            this.editFolderToolStripMenuItem.BackgroundImage = null;
            this.editFolderToolStripMenuItem.Name = "editFolderToolStripMenuItem";
            this.editFolderToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.editFolderToolStripMenuItem.Click += new System.EventHandler(this.editFolderToolStripMenuItem_Click);
            // 
            // deleteFolderToolStripMenuItem
            // 
            this.deleteFolderToolStripMenuItem.AccessibleDescription = null;
            this.deleteFolderToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.deleteFolderToolStripMenuItem, "deleteFolderToolStripMenuItem");
            this.deleteFolderToolStripMenuItem.BackgroundImage = null;
            this.deleteFolderToolStripMenuItem.Name = "deleteFolderToolStripMenuItem";
            this.deleteFolderToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.deleteFolderToolStripMenuItem.Click += new System.EventHandler(this.deleteFolderToolStripMenuItem_Click);
            // 
            // imlFolder
            // 
            this.imlFolder.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imlFolder, "imlFolder");
            this.imlFolder.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _BackgroundTitlePictureBox
            // 
            this._BackgroundTitlePictureBox.AccessibleDescription = null;
            this._BackgroundTitlePictureBox.AccessibleName = null;
            resources.ApplyResources(this._BackgroundTitlePictureBox, "_BackgroundTitlePictureBox");
            this._BackgroundTitlePictureBox.BackColor = System.Drawing.Color.Transparent;
            this._BackgroundTitlePictureBox.BackgroundImage = null;
            this._BackgroundTitlePictureBox.Font = null;
            this._BackgroundTitlePictureBox.Image = Images_96DPI.AndroidProfileConfigurationPanel_BackgroundImage;
            this._BackgroundTitlePictureBox.ImageLocation = null;
            this._BackgroundTitlePictureBox.Name = "_BackgroundTitlePictureBox";
            this._BackgroundTitlePictureBox.TabStop = false;
            // 
            // imlFolderDisabled
            // 
            this.imlFolderDisabled.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imlFolderDisabled, "imlFolderDisabled");
            this.imlFolderDisabled.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // AndroidProfileConfigurationPanel
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = null;
            this.Controls.Add(this._FolderSelectionControl);
            this.Controls.Add(this._HeaderLabel);
            this.Controls.Add(this._AddButton);
            this.Controls.Add(this._BackgroundTitlePictureBox);
            this.Font = null;
            this.Name = "AndroidProfileConfigurationPanel";
            this.Load += new System.EventHandler(this.AndroidProfileConfigurationPanel_Load);
            this.cmFolderOption.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._BackgroundTitlePictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
