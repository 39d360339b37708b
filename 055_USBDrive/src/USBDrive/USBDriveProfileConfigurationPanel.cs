/*
 * Lets the user edit one USB drive's sync profile. The profile holds its name, five fixed user
 * folders, any added source/destination folder pairs, and the action used when both sides changed.
 * The constructor fills the folder list from a USBDriveProfileUI. Check changes, add, edit and
 * delete actions and closing the parent form all funnel into WriteProfile. WriteProfile copies the
 * controls back into that object, then replaces the drive's section, keyed by its GUID, in an XML
 * file under the user's application data folder. Everything depends on the list order: the five
 * fixed folders sit at indices 0 to 4 and custom pairs start at index 5.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Text;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using Alririo.Empowering.Windows.Forms;
using Plugin;
using Utilities;

namespace USBDrive
{
    public class USBDriveProfileConfigurationPanel : ProfileConfigurationPanel
    {
        /// <summary>
        /// Profile being edited: it supplies the initial values and receives the edited ones before
        /// they are written to XML.
        /// </summary>
        USBDriveProfileUI _ProfileUI;
        public Guid USBDriveGuid;
        /// <summary>
        /// Drive letter prefix of the device, prepended to device paths and cut off destination
        /// paths; an empty string means no letter was found and folder adding is turned off.
        /// </summary>
        public string DeviceDrive;
        /// <summary>
        /// Stays false until the Load event, so that checking items while the constructor fills the
        /// list does not trigger a profile write.
        /// </summary>
        private bool FolderAdded;
        /// <summary>
        /// Set from outside; when true, closing the parent form does not save the profile.
        /// </summary>
        public bool IsDeleted;
        /// <summary>
        /// Reset at the start of each WriteProfile and set by its catch block, so Save can report a
        /// failed write.
        /// </summary>
        private bool _WriteFailed;

        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.Label _HeaderLabel;
        public System.Windows.Forms.TextBox txtProfileName;
        private FolderSelectionControl FoldersCtrl;
        private System.Windows.Forms.ImageList imlFolder;
        public System.Windows.Forms.Button _AddButton;
        private System.Windows.Forms.ContextMenuStrip cmFolderOption;
        private System.Windows.Forms.ToolStripMenuItem editFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addFolderToolStripMenuItem;
        private System.Windows.Forms.TabControl _OptionTabControl;
        private System.Windows.Forms.TabPage _DataTabPage;
        private System.Windows.Forms.TabPage _OptionTabPage;
        public System.Windows.Forms.RadioButton _radioButton_localwin;
        public System.Windows.Forms.RadioButton _radioButton_remotewin;
        public System.Windows.Forms.RadioButton _radioButton_keepboth;
        public System.Windows.Forms.RadioButton _radioButton_ask;
        private System.Windows.Forms.Label _label_UsingTheFollowingToSloveConflicts;
        private System.Windows.Forms.Label _label_ConflictSettings;
        private System.Windows.Forms.PictureBox _pictureBox_split1;
        private System.Windows.Forms.ToolStripMenuItem openFolderToolStripMenuItem;

        string UserHomePath = Environment.GetEnvironmentVariable("SYSTEMDRIVE") + Environment.GetEnvironmentVariable("HomePath");
        /// <summary>
        /// Directory holding the profile XML file; the constructor may replace it depending on the
        /// OS version.
        /// </summary>
        string USBDriveProfilePath = System.Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\";
        string USBDriveProfileFile = "DriveProfile.xml";

        /// <summary>
        /// Raised with null event data after Save completes a successful write.
        /// </summary>
        public event EventHandler ConfigurationSaved;


        /// <summary>
        /// Localizes the control texts, loads the six folder icons in the order their image indices
        /// use (0 Documents through 5 custom), picks the profile directory, looks up the drive
        /// letter from the profile's GUID, and fills the folder list.
        /// </summary>
        public USBDriveProfileConfigurationPanel(USBDriveProfileUI profileUI)
        {
            InitializeComponent();
            _AddButton.Text = StringTable.EvreLin_ProfileConfigurationPanel_AddButton;
            _HeaderLabel.Text = StringTable.EvreLin_ProfileConfigurationPanel_HeaderLabel;
			_DataTabPage.Text = StringTable.EvreLin_ProfileConfigurationPanel_Data;
			_OptionTabPage.Text = StringTable.EvreLin_ProfileConfigurationPanel_Option;
			addFolderToolStripMenuItem.Text = StringTable.EvreLin_ProfileConfigurationPanel_AddFolder;
			deleteFolderToolStripMenuItem.Text = StringTable.EvreLin_ProfileConfigurationPanel_DeleteFolder;
			editFolderToolStripMenuItem.Text = StringTable.EvreLin_ProfileConfigurationPanel_EditFolder;
			openFolderToolStripMenuItem.Text = StringTable.EvreLin_ProfileConfigurationPanel_OpenFolder;
			_label_ConflictSettings.Text = StringTable.EvreLin_ProfileConfigurationPanel_ConflictSettings;
            _label_UsingTheFollowingToSloveConflicts.Text = StringTable.EvreLin_ProfileConfigurationPanel_UseTheFollowingToSloveConflicts;
            _radioButton_ask.Text = StringTable.USBDrive_USBDriveProfileConfigurationPanel_radioButton_ask;
            _radioButton_keepboth.Text = StringTable.USBDrive_USBDriveProfileConfigurationPanel_radioButton_keepboth;
            _radioButton_localwin.Text = StringTable.USBDrive_USBDriveProfileConfigurationPanel_radioButton_localwin;
            _radioButton_remotewin.Text = StringTable.USBDrive_USBDriveProfileConfigurationPanel_radioButton_remotewin;
			

            // Customize the control look by set its image list
            imlFolder.ImageSize = new Size(DPIUtilities.ScaleX(56), DPIUtilities.ScaleY(56));
            imlFolder.Images.Add(USBDrive.Images_96DPI.USBDriveProfileConfigurationPanel_Documents);
            imlFolder.Images.Add(USBDrive.Images_96DPI.USBDriveProfileConfigurationPanel_Favorites);
            imlFolder.Images.Add(USBDrive.Images_96DPI.USBDriveProfileConfigurationPanel_Music);
            imlFolder.Images.Add(USBDrive.Images_96DPI.USBDriveProfileConfigurationPanel_Photo);
            imlFolder.Images.Add(USBDrive.Images_96DPI.USBDriveProfileConfigurationPanel_Video);
            imlFolder.Images.Add(USBDrive.Images_96DPI.USBDriveProfileConfigurationPanel_CustomFolder);

			// Windows version 5.1 uses the roaming APPDATA folder and major version 6 uses
			// LOCALAPPDATA; any other version keeps the field initializer's LOCALAPPDATA path.
			OperatingSystem os = System.Environment.OSVersion;

            if (os.Version.Major == 5 && os.Version.Minor == 1) {
                USBDriveProfilePath = System.Environment.ExpandEnvironmentVariables("%APPDATA%") + "\\Alririo\\EvreLin\\";	
            } else if (os.Version.Major == 6) {
                USBDriveProfilePath = System.Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\";	
            }

            // With nothing selected yet, the context menu starts out offering only Add.
            this.addFolderToolStripMenuItem.Visible = true;
            this.editFolderToolStripMenuItem.Visible = false;
            this.deleteFolderToolStripMenuItem.Visible = false;
            this.openFolderToolStripMenuItem.Visible = false;

            _ProfileUI = profileUI;
            txtProfileName.Text = _ProfileUI.GetName();
            // The manager returned by the profile is cast to the USB drive manager type; an empty
            // result means the device currently has no drive letter.
            DeviceDrive = ((USBDrive.USBDriveProfileUIManager)(_ProfileUI.GetProfileUIManager())).GetDriveLetterByGuid(_ProfileUI.USBDriveGUID);
            if (DeviceDrive == "")
            {
                _AddButton.Enabled = false;
                this.addFolderToolStripMenuItem.Visible = false;
            }

            // Right-aligns the Add button with a 10 pixel margin: a 500 pixel wide panel and an 80
            // pixel button give Left = 410.
            _AddButton.Left = this.Width - 10 - _AddButton.Width;

            // FolderAdded is still false here, so setting Checked on the new items does not write
            // the profile.
            AddFolderToListView();
			
            // Scaling runs after every control exists and has its position, because
            // InitializeComponent sets AutoScaleMode to None.
            DPIUtilities.ScaleControl(this);
        }


        /// <summary>
        /// Adds the five fixed folders first, at indices 0 to 4 with image indices 0 to 4, and then
        /// one item per stored folder pair. WriteProfile reads the items back by these same
        /// positions, so this order must not change.
        /// </summary>
        private void AddFolderToListView()
        {
            FolderSelectionListViewItem newItemDocuments;
            newItemDocuments = new FolderSelectionListViewItem(true, 0, StringTable.USBDrive_PreviewChange_Documents);
            // Tag holds the local path of a fixed folder and doubles as its tooltip.
            newItemDocuments.Tag = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            newItemDocuments.ToolTipText = newItemDocuments.Tag.ToString();
            newItemDocuments.Checked = _ProfileUI.Documents;
            this.FoldersCtrl.Items.Add(newItemDocuments);


            FolderSelectionListViewItem newItemFavorites;
            newItemFavorites = new FolderSelectionListViewItem(true, 1, StringTable.USBDrive_PreviewChange_Favorites);
            newItemFavorites.Tag = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            newItemFavorites.ToolTipText = newItemFavorites.Tag.ToString();
            newItemFavorites.Checked = _ProfileUI.Favorites;
            this.FoldersCtrl.Items.Add(newItemFavorites);


            FolderSelectionListViewItem newItemMusic;
            newItemMusic = new FolderSelectionListViewItem(true, 2, StringTable.USBDrive_PreviewChange_Music);
            newItemMusic.Tag = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            newItemMusic.ToolTipText = newItemMusic.Tag.ToString();
            newItemMusic.Checked = _ProfileUI.Music;
            this.FoldersCtrl.Items.Add(newItemMusic);


            FolderSelectionListViewItem newItemPictures;
            newItemPictures = new FolderSelectionListViewItem(true, 3, StringTable.USBDrive_PreviewChange_Pictures);
            newItemPictures.Tag = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            newItemPictures.ToolTipText = newItemPictures.Tag.ToString();
            newItemPictures.Checked = _ProfileUI.Pictures;
            this.FoldersCtrl.Items.Add(newItemPictures);


            FolderSelectionListViewItem newItemVideo;
            newItemVideo = new FolderSelectionListViewItem(true, 4, StringTable.USBDrive_PreviewChange_Videos);
            // Videos is built from the home path plus "Videos" rather than from a special folder
            // lookup.
            newItemVideo.Tag = Path.Combine(UserHomePath, "Videos");
            newItemVideo.ToolTipText = newItemVideo.Tag.ToString();
            newItemVideo.Checked = _ProfileUI.Videos;
            this.FoldersCtrl.Items.Add(newItemVideo);


            // Custom pairs use image 5 and keep both paths in Tag as "source|destination", which
            // WriteProfile and the edit handler split again at '|'.
            for (int i = 0; i < this._ProfileUI.Folders.Count; i++)
            {
                USBDriveProfileUI.FolderPair folder = (USBDriveProfileUI.FolderPair)_ProfileUI.Folders[i];
                FolderSelectionListViewItem newitem;
                newitem = new FolderSelectionListViewItem(false, 5, folder.Name);
                newitem.Tag = folder.Source + "|" + folder.Destination;
                newitem.ToolTipText = folder.Source;
                newitem.Checked = folder.Activated;
                this.FoldersCtrl.Items.Add(newitem);
            }
        }


        /// <summary>
        /// Returns false without writing when the profile name is empty, and also when WriteProfile
        /// caught an exception. Only a successful write raises ConfigurationSaved.
        /// </summary>
        public override bool Save()
        {
            if (this.txtProfileName.Text != "")
            {
                WriteProfile();
                if (_WriteFailed)
                    return false;
                if (ConfigurationSaved != null)
                    ConfigurationSaved(this, null);
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Draws the title banner, 481x60 at 96 DPI and scaled to the current DPI, at the top left
        /// before the base class paints.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(USBDrive.Images_96DPI.USBDriveProfileConfigurationPanel_Title, 0, 0, DPIUtilities.ScaleX(481), DPIUtilities.ScaleY(60));
            base.OnPaint(e);
        }

        /// <summary>
        /// Selecting the checked item also raises SelectedIndexChanged, which updates the context
        /// menu. Writes happen only after Load, so the initial fill does not write.
        /// </summary>
        private void FoldersCtrl_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            e.Item.Selected = true;

            if (!FolderAdded)
                return;
            WriteProfile();
        }

        /// <summary>
        /// Creates the Documents, Favorites, Music, Pictures and Videos folders under a fixed
        /// subfolder at the device root, skipping any that already exist. It does nothing if the
        /// drive path is missing, and it ignores every error.
        /// </summary>
        private void CreateDefaultSyncFolder()
        {
            try
            {
                if (!Directory.Exists(DeviceDrive))
                    return;

                string deviceDir = DeviceDrive+ "Alririo Sync Folders\\Documents";
                if(!Directory.Exists(deviceDir))
                    Directory.CreateDirectory(deviceDir);

                deviceDir = DeviceDrive + "Alririo Sync Folders\\Favorites";
                if (!Directory.Exists(deviceDir))
                    Directory.CreateDirectory(deviceDir);

                deviceDir = DeviceDrive + "Alririo Sync Folders\\Music";
                if (!Directory.Exists(deviceDir))
                    Directory.CreateDirectory(deviceDir);

                deviceDir = DeviceDrive + "Alririo Sync Folders\\Pictures";
                if (!Directory.Exists(deviceDir))
                    Directory.CreateDirectory(deviceDir);

                deviceDir = DeviceDrive + "Alririo Sync Folders\\Videos";
                if (!Directory.Exists(deviceDir))
                    Directory.CreateDirectory(deviceDir);
            }
            catch { }
        }

        /// <summary>
        /// Copies the panel state into _ProfileUI and then rewrites this drive's section in the XML
        /// file. On any exception it logs the message to the console and sets _WriteFailed instead
        /// of throwing, so callers must check that flag.
        /// </summary>
        public void WriteProfile()
        {
            _WriteFailed = false;
            try
            {

                //--------------
                // Modify xml DOM for profile
                //--------------
                if(this.txtProfileName.Text != "")
                    this._ProfileUI.SetName(this.txtProfileName.Text);

                // Indices 0 to 4 must be the five fixed folders added by AddFolderToListView; a
                // list with fewer items throws here.
                this._ProfileUI.Documents = this.FoldersCtrl.Items[0].Checked;
                this._ProfileUI.Favorites = this.FoldersCtrl.Items[1].Checked;
                this._ProfileUI.Music = this.FoldersCtrl.Items[2].Checked;
                this._ProfileUI.Pictures = this.FoldersCtrl.Items[3].Checked;
                this._ProfileUI.Videos = this.FoldersCtrl.Items[4].Checked;

                // The first checked radio button in this order sets the action. If none is
                // checked, DefaultAction keeps its previous value.
                if (_radioButton_localwin.Checked)
                {
                    _ProfileUI.DefaultAction = ProfileInfoStoreNS.ProfileInfo.ConflictAction.KeepOriginal;
                }
                else if (_radioButton_remotewin.Checked)
                {
                    _ProfileUI.DefaultAction = ProfileInfoStoreNS.ProfileInfo.ConflictAction.UseRemote;
                }
                else if (_radioButton_keepboth.Checked)
                {
                    _ProfileUI.DefaultAction = ProfileInfoStoreNS.ProfileInfo.ConflictAction.KeepBoth;
                }
                else if (_radioButton_ask.Checked)
                {
                    _ProfileUI.DefaultAction = ProfileInfoStoreNS.ProfileInfo.ConflictAction.Ask;
                }

                // Folder pairs are rebuilt from scratch from every item at index 5 or later. A Tag
                // without '|' gives a one-element array, so split[1] throws and the write fails.
                this._ProfileUI.Folders.Clear();
                for (int i = 5; i < this.FoldersCtrl.Items.Count; i++)
                {
                    USBDriveProfileUI.FolderPair folder = new USBDriveProfileUI.FolderPair();
                    folder.Name = this.FoldersCtrl.Items[i].Text;
                    string[] split = this.FoldersCtrl.Items[i].Tag.ToString().Split(new Char[] { '|' });
                    folder.Source = split[0];
                    folder.Destination = split[1];
                    folder.Activated = this.FoldersCtrl.Items[i].Checked;

                    this._ProfileUI.Folders.Add(folder);
                }

                //---------------------
                // Save profile to xml
                //---------------------

                if (!Directory.Exists(USBDriveProfilePath))
                    Directory.CreateDirectory(USBDriveProfilePath);

                // If the file is missing, a new one is written with only a declaration and an
                // empty Profile root, then loaded again so both paths continue with the same DOM.
                string xmlName = USBDriveProfilePath + USBDriveProfileFile;
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading the file does not fetch DTDs or other external
                // resources.
                doc.XmlResolver = null;
                try
                {
                    doc.Load(xmlName);
                }
                catch (FileNotFoundException)
                {
                    XmlTextWriter textWriter = new XmlTextWriter(xmlName, System.Text.Encoding.UTF8);
                    textWriter.Formatting = Formatting.Indented;
                    textWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    textWriter.WriteStartElement("Profile");
                    textWriter.Close();
                    doc.Load(xmlName);
                }

                // Every child of the root must carry a name attribute; a child without one throws
                // here and the write is marked as failed.
                XmlNode root = doc.DocumentElement;

                // delete previous node
                foreach (XmlNode node in root.ChildNodes)
                {
                    // Only the first section with this drive's GUID is removed. The break also
                    // ends the enumeration right after the collection changes.
                    if (node.Attributes["name"].Value == this._ProfileUI.USBDriveGUID.ToString())
                    {
                        root.RemoveChild(node);
                        break;
                    }
                }

                // Create a new section node. 
                XmlElement newSection = doc.CreateElement("section");
                // The section is rebuilt in full each time and appended last, so the edited
                // drive's section moves to the end of the file.
                newSection.SetAttribute("name", this._ProfileUI.USBDriveGUID.ToString());

                //----------
                // save profile name
                //----------
                XmlElement newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "ProfileName");
                XmlText newValue = doc.CreateTextNode(this._ProfileUI.GetName());
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                //----------
                // save drive type
                //----------
                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "DriveType");
                newValue = doc.CreateTextNode(this._ProfileUI.Type.ToString());
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                //----------
                // save document
                //----------
                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "Documents");
                // Flags are written as lowercase "true"/"false".
                newValue = doc.CreateTextNode(this._ProfileUI.Documents ? "true" : "false");
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                //----------
                // save favorites
                //----------
                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "Favorites");
                newValue = doc.CreateTextNode(this._ProfileUI.Favorites ? "true" : "false");
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                //----------
                // save music
                //----------
                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "Music");
                newValue = doc.CreateTextNode(this._ProfileUI.Music ? "true" : "false");
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                //----------
                // save pictures
                //----------
                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "Pictures");
                newValue = doc.CreateTextNode(this._ProfileUI.Pictures ? "true" : "false");
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                //----------
                // save videos
                //----------
                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "Videos");
                newValue = doc.CreateTextNode(this._ProfileUI.Videos ? "true" : "false");
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                //---------------------
                // save option
                //---------------------
                newEntry = doc.CreateElement("entry");
                // Each conflict button's state is stored as its own entry, using the control name
                // as the key.
                newEntry.SetAttribute("name", "_radioButton_localwin");
                newValue = doc.CreateTextNode(this._radioButton_localwin.Checked ? "true" : "false");
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "_radioButton_remotewin");
                newValue = doc.CreateTextNode(this._radioButton_remotewin.Checked ? "true" : "false");
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "_radioButton_keepboth");
                newValue = doc.CreateTextNode(this._radioButton_keepboth.Checked ? "true" : "false");
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "_radioButton_ask");
                newValue = doc.CreateTextNode(this._radioButton_ask.Checked ? "true" : "false");
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                //---------------------
                // save folder pairs node
                //---------------------
                XmlElement folderpairNode = doc.CreateElement("entry");
                folderpairNode.SetAttribute("name", "Folders");
                for (int i = 0; i < this._ProfileUI.Folders.Count; i++)
                {
                    USBDriveProfileUI.FolderPair folder = (USBDriveProfileUI.FolderPair)_ProfileUI.Folders[i];
                    XmlElement pairNode = doc.CreateElement("pair");
                    pairNode.SetAttribute("name", folder.Name);
                    //----------
                    // save pair source
                    //----------
                    newEntry = doc.CreateElement("setting");
                    newEntry.SetAttribute("name", "Source");
                    newValue = doc.CreateTextNode(folder.Source);
                    newEntry.AppendChild(newValue);
                    pairNode.AppendChild(newEntry);

                    //----------
                    // save pair destination
                    //----------
                    newEntry = doc.CreateElement("setting");
                    newEntry.SetAttribute("name", "Destination");
                    newValue = doc.CreateTextNode(folder.Destination);
                    newEntry.AppendChild(newValue);
                    pairNode.AppendChild(newEntry);

                    //----------
                    // save pair activated
                    //----------
                    newEntry = doc.CreateElement("setting");
                    newEntry.SetAttribute("name", "Activated");
                    // Unlike the entries above, this uses bool.ToString, which writes
                    // "True"/"False" with a capital letter.
                    newValue = doc.CreateTextNode(folder.Activated.ToString());
                    newEntry.AppendChild(newValue);
                    pairNode.AppendChild(newEntry);

                    folderpairNode.AppendChild(pairNode);
                }
                newSection.AppendChild(folderpairNode);


                newEntry = doc.CreateElement("entry");
                newEntry.SetAttribute("name", "LastSyncTime");
                // The "u" format writes the time in the sortable yyyy-MM-dd HH:mm:ssZ pattern. It
                // does not convert the value to UTC first.
                newValue = doc.CreateTextNode(this._ProfileUI.LastSyncTime.ToString("u"));
                newEntry.AppendChild(newValue);
                newSection.AppendChild(newEntry);

                // All modifications are done, append new section into profile and save.
                root.AppendChild(newSection);
                // Nothing reaches disk until this call, so a failure anywhere earlier leaves the
                // file as it was.
                doc.Save(xmlName);
            }
            catch (Exception ex)
            {
                // Any failure is written to the console and recorded for Save. The file is saved only at the end,
                // so it stays unchanged, while _ProfileUI may already hold the new values.
                _WriteFailed = true;
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the AddFolder dialog with empty paths. On OK it appends a checked custom item and
        /// writes the profile. Any exception in this path, including from the dialog, shows the
        /// privilege error message.
        /// </summary>
        private void _AddButton_Click(object sender, EventArgs e)
        {
            AddFolder Add = new AddFolder(this.txtProfileName.Text, DeviceDrive,"","");

            try
            {
                DialogResult res = Add.ShowDialog();

                switch (res)
                {
                    case DialogResult.OK:
                        string pc_dir = Add.PCDir;

                        {
                            // The display name is the last path segment. A trailing backslash
                            // leaves an empty last segment, so the one before it is used:
                            // "C:\Data\Photos\" splits into "C:", "Data", "Photos", "", which
                            // gives "Photos".
                            string[] sp = pc_dir.Split(new Char[] { '\\' });
                            string folderName = sp[sp.Length-1];

                            if (folderName == "")
                                folderName = sp[sp.Length - 2];
                            FolderSelectionListViewItem newItem;
                            // The constructor's image index 0 is overwritten with the custom
                            // folder image 5 below.
                            newItem = new FolderSelectionListViewItem(false, 0, folderName);
                            // Dropping the drive root keeps the destination relative to the
                            // drive: "E:\Backup\Docs" is stored as "Backup\Docs".
                            newItem.Tag = Add.PCDir + "|" + Add.DeviceDir.Substring(DeviceDrive.Length);
                            newItem.ImageIndex = 5;
                            newItem.Checked = true;
                            newItem.ToolTipText = Add.PCDir;
                            this.FoldersCtrl.Items.Add(newItem);
                        }
                        WriteProfile();
                        break;
                    case DialogResult.Cancel:
                        break;
                }
            }
            catch
            {
                MessageBox.Show("Cannot sync " + Add.DeviceDir + " because privilege is not enough.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// FolderAdded is set only here, after the constructor has run, so later check changes
        /// write the profile. The close hook needs ParentForm, which exists only once the panel is
        /// hosted in a form.
        /// </summary>
        private void USBDriveProfileConfigurationPanel_Load(object sender, EventArgs e)
        {
            FolderAdded = true;

            if (ParentForm != null)
                ParentForm.FormClosed += new FormClosedEventHandler(ParentForm_FormClosed);
        }

        /// <summary>
        /// The context menu Add item uses the same dialog flow as the Add button.
        /// </summary>
        private void addFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _AddButton_Click(sender, e);
        }

        /// <summary>
        /// Reopens the dialog with the selected item's stored source and relative destination. On
        /// OK it makes sure the device folder exists, then updates the item in place and writes. A
        /// failure to create the folder is logged and shown, and the item is left unchanged.
        /// </summary>
        private void editFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FoldersCtrl.SelectedItems.Count > 0)
            {
                FolderSelectionListViewItem tempitem = (FolderSelectionListViewItem)FoldersCtrl.SelectedItems[0];
                string[] split = tempitem.Tag.ToString().Split(new Char[] { '|' });

                AddFolder Add = new AddFolder(txtProfileName.Text, DeviceDrive, split[0], split[1]);
                DialogResult res;

                res = Add.ShowDialog();

                switch (res)
                {
                    case DialogResult.OK:
                        //device dir may be null when dest drive is off line.
                        if (!Directory.Exists(Add.DeviceDir))
                        {
                            try
                            {
                                Directory.CreateDirectory(Add.DeviceDir);
                            }
                            catch (Exception exc)
                            {
                                Log.WriteLog("USBDrive", Level.Error, MethodBase.GetCurrentMethod().Name + ", has Exception when create target directory: " + Add.DeviceDir + "\r\n" +
								"Exception" + exc.Message + "\r\n" +
								"StackTrace: " + exc.StackTrace + "\r\n" +
								"InnerException: " + ((exc.InnerException != null) ? exc.InnerException.Message : "") + "\r\n" +
								"InnerStackTrace: " + ((exc.InnerException != null) ? exc.InnerException.StackTrace : ""));

                                string messageText = string.Format(StringTable.USBDrive_USBDriveProfileConfigurationPanel_CannotAccessTargetFolder, Add.DeviceDir);
                                MessageBox.Show(messageText, StringTable.USBDrive_AddFolder_ChooseFolder, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                return;
                            }
                        }

                        // The folder name is derived the same way as in _AddButton_Click, falling
                        // back to the next-to-last segment when the path ends in a backslash.
                        string pc_dir = Add.PCDir;
                        string[] sp = pc_dir.Split(new Char[] { '\\' });
                        string folderName = sp[sp.Length - 1];
                        if (folderName == "")
                            folderName = sp[sp.Length - 2];

                        tempitem.Text = folderName;
                        tempitem.Tag = Add.PCDir + "|" + Add.DeviceDir.Substring(DeviceDrive.Length);
                        tempitem.ImageIndex = 5;
                        // If the item was unchecked, setting Checked raises ItemChecked, which
                        // writes once already. The explicit WriteProfile still covers an item that
                        // was already checked.
                        tempitem.Checked = true;
                        tempitem.ToolTipText = Add.PCDir;
                        WriteProfile();
                        break;
                    case DialogResult.Cancel:
                        break;
                }
            }
        }

        /// <summary>
        /// The context menu offers Delete only for custom items, so the five fixed folders at
        /// indices 0 to 4 stay in place. The profile is written right after the item is removed.
        /// </summary>
        private void deleteFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (FoldersCtrl.SelectedItems.Count > 0)
            {
                FoldersCtrl.Items.Remove(FoldersCtrl.SelectedItems[0]);
                WriteProfile();      
            }
        }

        /// <summary>
        /// Opening the folder is left to FoldersCtrl, which acts on its current selection.
        /// </summary>
        private void openFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FoldersCtrl.openSelectedFolder();
        }

        /// <summary>
        /// Sets which context menu items appear. With no selection only Add shows, and only when a
        /// drive letter is known. With a selection Add is hidden, Open always shows, Delete shows
        /// for custom folders, and Edit shows for custom folders only when a drive letter is known.
        /// </summary>
        public void FoldersCtrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (FoldersCtrl.SelectedItems.Count == 0)
            {
                if (DeviceDrive == "")
                    this.addFolderToolStripMenuItem.Visible = false;
                else
                    this.addFolderToolStripMenuItem.Visible = true;

                this.editFolderToolStripMenuItem.Visible = false;
                this.deleteFolderToolStripMenuItem.Visible = false;
                this.openFolderToolStripMenuItem.Visible = false;
                return;
            }

            if (FoldersCtrl.SelectedItems.Count > 0)
            {
                // MultiSelect is off, so the first selected item is the only one.
                FolderSelectionListViewItem item = (FolderSelectionListViewItem)FoldersCtrl.SelectedItems[0];
                addFolderToolStripMenuItem.Visible = false;
                if (DeviceDrive=="")
                    editFolderToolStripMenuItem.Visible = false;
                else
                    editFolderToolStripMenuItem.Visible = !item.IsDefaultFolder;

                deleteFolderToolStripMenuItem.Visible = !item.IsDefaultFolder;
                openFolderToolStripMenuItem.Visible = true;
            }
        }

        /// <summary>
        /// Turns the header label, the tab control and the Add button on or off together; the Add
        /// button stays off without a drive letter. The profile name box is not affected.
        /// </summary>
        public override void SetPanelEnable(bool panelEnable)
        {
            if (panelEnable)
            {
                _HeaderLabel.Enabled = true;

                _OptionTabControl.Enabled = true;

                _AddButton.Enabled = (DeviceDrive == "") ? false : true;
            }
            else
            {
                _HeaderLabel.Enabled = false;

                _OptionTabControl.Enabled = false;

                _AddButton.Enabled = false;
            }
        }

        /// <summary>
        /// The Add button and header label apply only to the folder list tab (index 0), so they are
        /// hidden on the options tab.
        /// </summary>
        private void _OptionTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this._OptionTabControl.SelectedIndex == 0)
            {
                this._AddButton.Visible = true;
                this._HeaderLabel.Visible = true;
            }
            else
            {
                this._AddButton.Visible = false;
                this._HeaderLabel.Visible = false;
            }
        }

        /// <summary>
        /// Closing the hosting form saves automatically. Save skips the write when the profile name
        /// is empty, and its result is ignored here.
        /// </summary>
        private void ParentForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            //---------------
            // av closed, save current profile
            if(!IsDeleted)
                Save();
        }

        /// <summary>
        /// Hides the context menu when none of its items is available, so an empty menu is not
        /// shown.
        /// </summary>
        private void cmFolderOption_SizeChanged(object sender, EventArgs e)
        {
            bool hide = true;

            foreach(ToolStripItem item in cmFolderOption.Items)
            {
                if (item.Available)
                    hide = false;
            }

            if (hide == true)
                cmFolderOption.Visible = false;
        }

        /// <summary>
        /// Disposes the components container, which owns the context menu and image list, before
        /// the base class disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires their events. FoldersCtrl is single-select with checkboxes
        /// and uses cmFolderOption as its context menu. _radioButton_ask starts checked, so Ask is
        /// the conflict action unless the user picks another. AutoScaleMode is None because the
        /// constructor scales the controls through DPIUtilities.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(USBDriveProfileConfigurationPanel));
            this._HeaderLabel = new System.Windows.Forms.Label();
            this.txtProfileName = new System.Windows.Forms.TextBox();
            this.FoldersCtrl = new FolderSelectionControl();
            this.cmFolderOption = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imlFolder = new System.Windows.Forms.ImageList(this.components);
            this._AddButton = new System.Windows.Forms.Button();
            this._OptionTabControl = new System.Windows.Forms.TabControl();
            this._DataTabPage = new System.Windows.Forms.TabPage();
            this._OptionTabPage = new System.Windows.Forms.TabPage();
            this._radioButton_localwin = new System.Windows.Forms.RadioButton();
            this._radioButton_remotewin = new System.Windows.Forms.RadioButton();
            this._radioButton_keepboth = new System.Windows.Forms.RadioButton();
            this._radioButton_ask = new System.Windows.Forms.RadioButton();
            this._label_UsingTheFollowingToSloveConflicts = new System.Windows.Forms.Label();
            this._label_ConflictSettings = new System.Windows.Forms.Label();
            this._pictureBox_split1 = new System.Windows.Forms.PictureBox();
            this.cmFolderOption.SuspendLayout();
            this._OptionTabControl.SuspendLayout();
            this._DataTabPage.SuspendLayout();
            this._OptionTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_split1)).BeginInit();
            this.SuspendLayout();
            // 
            // _HeaderLabel
            // 
            resources.ApplyResources(this._HeaderLabel, "_HeaderLabel");
            this._HeaderLabel.BackColor = System.Drawing.Color.Transparent;
            this._HeaderLabel.Name = "_HeaderLabel";
            // 
            // txtProfileName
            // 
            resources.ApplyResources(this.txtProfileName, "txtProfileName");
            this.txtProfileName.Name = "txtProfileName";
            // 
            // FoldersCtrl
            // 
            this.FoldersCtrl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.FoldersCtrl.CheckBoxes = true;
            this.FoldersCtrl.ContextMenuStrip = this.cmFolderOption;
            this.FoldersCtrl.LargeImageList = this.imlFolder;
            resources.ApplyResources(this.FoldersCtrl, "FoldersCtrl");
            this.FoldersCtrl.MultiSelect = false;
            this.FoldersCtrl.Name = "FoldersCtrl";
            this.FoldersCtrl.ShowItemToolTips = true;
            this.FoldersCtrl.UseCompatibleStateImageBehavior = false;
            this.FoldersCtrl.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.FoldersCtrl_ItemChecked);
            this.FoldersCtrl.SelectedIndexChanged += new System.EventHandler(this.FoldersCtrl_SelectedIndexChanged);
            // 
            // cmFolderOption
            // 
            this.cmFolderOption.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addFolderToolStripMenuItem,
            this.editFolderToolStripMenuItem,
            this.deleteFolderToolStripMenuItem,
            this.openFolderToolStripMenuItem});
            this.cmFolderOption.Name = "cmFolderOption";
            resources.ApplyResources(this.cmFolderOption, "cmFolderOption");
            // 
            // addFolderToolStripMenuItem
            // 
            this.addFolderToolStripMenuItem.Name = "addFolderToolStripMenuItem";
            resources.ApplyResources(this.addFolderToolStripMenuItem, "addFolderToolStripMenuItem");
            this.addFolderToolStripMenuItem.Click += new System.EventHandler(this.addFolderToolStripMenuItem_Click);
            // 
            // editFolderToolStripMenuItem
            // 
            this.editFolderToolStripMenuItem.Name = "editFolderToolStripMenuItem";
            resources.ApplyResources(this.editFolderToolStripMenuItem, "editFolderToolStripMenuItem");
            this.editFolderToolStripMenuItem.Click += new System.EventHandler(this.editFolderToolStripMenuItem_Click);
            // 
            // deleteFolderToolStripMenuItem
            // 
            this.deleteFolderToolStripMenuItem.Name = "deleteFolderToolStripMenuItem";
            resources.ApplyResources(this.deleteFolderToolStripMenuItem, "deleteFolderToolStripMenuItem");
            this.deleteFolderToolStripMenuItem.Click += new System.EventHandler(this.deleteFolderToolStripMenuItem_Click);
            // 
            // openFolderToolStripMenuItem
            // 
            this.openFolderToolStripMenuItem.Name = "openFolderToolStripMenuItem";
            resources.ApplyResources(this.openFolderToolStripMenuItem, "openFolderToolStripMenuItem");
            this.openFolderToolStripMenuItem.Click += new System.EventHandler(this.openFolderToolStripMenuItem_Click);
            // 
            // imlFolder
            // 
            this.imlFolder.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imlFolder, "imlFolder");
            this.imlFolder.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _AddButton
            // 
            this._AddButton.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this._AddButton, "_AddButton");
            this._AddButton.Name = "_AddButton";
            this._AddButton.UseVisualStyleBackColor = false;
            this._AddButton.Click += new System.EventHandler(this._AddButton_Click);
            // 
            // _OptionTabControl
            // 
            this._OptionTabControl.Controls.Add(this._DataTabPage);
            this._OptionTabControl.Controls.Add(this._OptionTabPage);
            resources.ApplyResources(this._OptionTabControl, "_OptionTabControl");
            this._OptionTabControl.Name = "_OptionTabControl";
            this._OptionTabControl.SelectedIndex = 0;
            this._OptionTabControl.SelectedIndexChanged += new System.EventHandler(this._OptionTabControl_SelectedIndexChanged);
            // 
            // _DataTabPage
            // 
            this._DataTabPage.Controls.Add(this.FoldersCtrl);
            resources.ApplyResources(this._DataTabPage, "_DataTabPage");
            this._DataTabPage.Name = "_DataTabPage";
            this._DataTabPage.UseVisualStyleBackColor = true;
            // 
            // _OptionTabPage
            // 
            this._OptionTabPage.Controls.Add(this._radioButton_localwin);
            this._OptionTabPage.Controls.Add(this._radioButton_remotewin);
            this._OptionTabPage.Controls.Add(this._radioButton_keepboth);
            this._OptionTabPage.Controls.Add(this._radioButton_ask);
            this._OptionTabPage.Controls.Add(this._label_UsingTheFollowingToSloveConflicts);
            this._OptionTabPage.Controls.Add(this._label_ConflictSettings);
            this._OptionTabPage.Controls.Add(this._pictureBox_split1);
            resources.ApplyResources(this._OptionTabPage, "_OptionTabPage");
            this._OptionTabPage.Name = "_OptionTabPage";
            this._OptionTabPage.UseVisualStyleBackColor = true;
            // 
            // _radioButton_localwin
            // 
            resources.ApplyResources(this._radioButton_localwin, "_radioButton_localwin");
            this._radioButton_localwin.Name = "_radioButton_localwin";
            this._radioButton_localwin.UseVisualStyleBackColor = true;
            // 
            // _radioButton_remotewin
            // 
            resources.ApplyResources(this._radioButton_remotewin, "_radioButton_remotewin");
            this._radioButton_remotewin.Name = "_radioButton_remotewin";
            this._radioButton_remotewin.UseVisualStyleBackColor = true;
            // 
            // _radioButton_keepboth
            // 
            resources.ApplyResources(this._radioButton_keepboth, "_radioButton_keepboth");
            this._radioButton_keepboth.Name = "_radioButton_keepboth";
            this._radioButton_keepboth.UseVisualStyleBackColor = true;
            // 
            // _radioButton_ask
            // 
            resources.ApplyResources(this._radioButton_ask, "_radioButton_ask");
            this._radioButton_ask.Checked = true;
            this._radioButton_ask.Name = "_radioButton_ask";
            this._radioButton_ask.TabStop = true;
            this._radioButton_ask.UseVisualStyleBackColor = true;
            // 
            // _label_UsingTheFollowingToSloveConflicts
            // 
            resources.ApplyResources(this._label_UsingTheFollowingToSloveConflicts, "_label_usingthefollowingtoewsloveconflicts");
            this._label_UsingTheFollowingToSloveConflicts.Name = "_label_usingthefollowingtoewsloveconflicts";
            // 
            // _label_ConflictSettings
            // 
            resources.ApplyResources(this._label_ConflictSettings, "_label_ConflictSettings");
            this._label_ConflictSettings.Name = "_label_ConflictSettings";
            // 
            // _pictureBox_split1
            // 
            this._pictureBox_split1.BackColor = System.Drawing.Color.FromArgb(199, 199, 199);
            resources.ApplyResources(this._pictureBox_split1, "_pictureBox_split1");
            this._pictureBox_split1.Name = "_pictureBox_split1";
            this._pictureBox_split1.TabStop = false;
            // 
            // USBDriveProfileConfigurationPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._OptionTabControl);
            this.Controls.Add(this._AddButton);
            this.Controls.Add(this._HeaderLabel);
            this.Controls.Add(this.txtProfileName);
            this.DoubleBuffered = true;
            this.Name = "USBDriveProfileConfigurationPanel";
            this.Load += new System.EventHandler(this.USBDriveProfileConfigurationPanel_Load);
            this.cmFolderOption.ResumeLayout(false);
            this._OptionTabControl.ResumeLayout(false);
            this._DataTabPage.ResumeLayout(false);
            this._OptionTabPage.ResumeLayout(false);
            this._OptionTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox_split1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
