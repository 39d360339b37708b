using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Utilities;

namespace USBDrive
{
    /// <summary>
    /// Shown when a drive with a profile is plugged in and previews are on: the folders that the
    /// sync will copy between the PC and the drive, and the last sync time. Sync (OK) is offered
    /// only when there is something to copy; otherwise the user is asked to choose folders in the
    /// profile's panel.
    /// </summary>
    public class PreviewChange : Form
    {
        private PictureBox _LogoPicture;
        private Label _HeaderLabel;
        private Label _NameLabel;
        private PictureBox _PCPicture;
        private PictureBox _DrivePicture;
        private Label _LastSyncLabel;
        private Label _HintLabel;
        private Panel _ItemsPanel;
        private ListView _FolderList;
        private Button _SyncButton;
        private Button _CancelButton;

        public PreviewChange(USBDriveProfile profile)
        {
            InitializeComponent();
            Text = profile.GetName();
            _HeaderLabel.Text = StringTable.USBDrive_USBDriveProfileManager_DeviceHasBeenAdd;
            string drive = ((USBDriveProfileManager)profile.GetProfileManager()).GetDriveLetterByGuid(profile.USBDriveGUID);
            _NameLabel.Text = profile.GetName() + " (" + drive + ")";
            _DrivePicture.Image = profile.ProfileUI.Type == DriveType.Network ? Images_96DPI.PreviewChange_InternetDisk_N : Images_96DPI.PreviewChange_USB_N;

            _LastSyncLabel.Text = StringTable.USBDrive_PreviewChange_LastSyncTime + ": " + (profile.LastSyncTime > new DateTime(1753, 1, 1)
                ? profile.LastSyncTime.ToLocalTime().ToString() : StringTable.USBDrive_PreviewChange_NeverSynced);
            foreach (USBDriveProfileUI.FolderPair folder in profile.ProfileUI.GetSyncFolders())
            {
                _FolderList.Items.Add(new ListViewItem(new string[] { folder.Name, folder.Source, drive + folder.Destination }));
            }
            bool anything = _FolderList.Items.Count > 0;
            _HintLabel.Text = anything ? "" : StringTable.USBDrive_USBDriveProfileManager_SelectFolderToSync;
            _SyncButton.Enabled = anything;
            _SyncButton.Image = anything ? Images_96DPI.PreviewChange_SyncButton_N : Images_96DPI.PreviewChange_SyncButton_D;
            DPIUtilities.ScaleControl(this);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            _LogoPicture = new PictureBox();
            _LogoPicture.SetBounds(12, 12, 48, 48);
            _LogoPicture.Image = Images_96DPI.PreviewChange_Logo;
            _HeaderLabel = new Label();
            _HeaderLabel.SetBounds(70, 12, 370, 24);
            _HeaderLabel.Font = new Font(Font, FontStyle.Bold);
            _NameLabel = new Label();
            _NameLabel.SetBounds(70, 38, 370, 20);
            _PCPicture = new PictureBox();
            _PCPicture.SetBounds(70, 64, 48, 48);
            _PCPicture.Image = Images_96DPI.PreviewChange_PC_N;
            _DrivePicture = new PictureBox();
            _DrivePicture.SetBounds(180, 64, 48, 48);
            _LastSyncLabel = new Label();
            _LastSyncLabel.SetBounds(12, 122, 430, 20);
            _HintLabel = new Label();
            _HintLabel.Name = "_HintLabel";
            _HintLabel.SetBounds(12, 146, 430, 20);
            _FolderList = new ListView();
            _FolderList.Name = "_FolderList";
            _FolderList.SetBounds(4, 4, 422, 162);
            _FolderList.View = View.Details;
            _FolderList.HeaderStyle = ColumnHeaderStyle.None;
            _FolderList.FullRowSelect = true;
            _FolderList.Columns.Add("", 110);
            _FolderList.Columns.Add("", 150);
            _FolderList.Columns.Add("", 150);
            _ItemsPanel = new Panel();
            _ItemsPanel.SetBounds(12, 170, 430, 170);
            _ItemsPanel.BackgroundImage = Images_96DPI.PreviewChange_ItemsPanelBackground;
            _ItemsPanel.BackgroundImageLayout = ImageLayout.Stretch;
            _ItemsPanel.Controls.Add(_FolderList);
            _SyncButton = new Button();
            _SyncButton.Name = "_SyncButton";
            _SyncButton.SetBounds(286, 352, 75, 28);
            _SyncButton.Text = StringTable.USBDrive_USBDriveProfileManager_OK;
            _SyncButton.ImageAlign = ContentAlignment.MiddleLeft;
            _SyncButton.DialogResult = DialogResult.OK;
            _CancelButton = new Button();
            _CancelButton.SetBounds(367, 352, 75, 28);
            _CancelButton.Text = StringTable.USBDrive_USBDriveProfileManager_Cancel;
            _CancelButton.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { _LogoPicture, _HeaderLabel, _NameLabel, _PCPicture, _DrivePicture, _LastSyncLabel,
                _HintLabel, _ItemsPanel, _SyncButton, _CancelButton });
            AcceptButton = _SyncButton;
            CancelButton = _CancelButton;
            BackgroundImage = Images_96DPI.PreviewChange_Background;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(454, 392);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }
    }
}
