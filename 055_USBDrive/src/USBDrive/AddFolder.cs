using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using UIControls;
using Utilities;

namespace USBDrive
{
    /// <summary>
    /// Asks for a folder pair of a drive's profile: a folder of this PC and a folder of the drive,
    /// given relative to the drive's root; left empty, the drive folder is "Alririo Sync
    /// Folders\" and the PC folder's name. OK is taken only for a PC folder that exists.
    /// </summary>
    public class AddFolder : Form
    {
        private readonly string _DeviceDrive;
        private Label _TitleLabel;
        private TextBox _PCDirBox;
        private TextBox _DeviceDirBox;
        private Button _OKButton;
        private Button _CancelButton;

        public AddFolder(string profileName, string deviceDrive, string pcDir, string deviceDir)
        {
            _DeviceDrive = deviceDrive;
            InitializeComponent();
            Text = profileName;
            _TitleLabel.Text = StringTable.USBDrive_AddFolder_ChooseFolder;
            _PCDirBox.Text = pcDir;
            _DeviceDirBox.Text = deviceDir;
            DPIUtilities.ScaleControl(this);
        }

        /// <summary>The chosen folder of this PC.</summary>
        public string PCDir
        {
            get { return _PCDirBox.Text.Trim(); }
        }

        /// <summary>The chosen folder of the drive, with the drive's root.</summary>
        public string DeviceDir
        {
            get { return _DeviceDrive + _DeviceDirBox.Text.Trim(); }
        }

        private void _PCBrowseButton_Click(object sender, EventArgs e)
        {
            _PCDirBox.Text = Browse(PCDir) ?? _PCDirBox.Text;
        }

        /// <summary>
        /// A folder of the drive is kept relative to its root; one elsewhere is not taken.
        /// </summary>
        private void _DeviceBrowseButton_Click(object sender, EventArgs e)
        {
            string folder = Browse(DeviceDir);
            if (folder != null && folder.StartsWith(_DeviceDrive, StringComparison.OrdinalIgnoreCase))
            {
                _DeviceDirBox.Text = folder.Substring(_DeviceDrive.Length);
            }
        }

        private string Browse(string initialPath)
        {
            using (FolderBrowser browser = new FolderBrowser(initialPath))
            {
                return browser.ShowDialog(this) == DialogResult.OK ? browser.SelectedPath : null;
            }
        }

        private void _OKButton_Click(object sender, EventArgs e)
        {
            if (!Directory.Exists(PCDir))
            {
                MessageBox.Show(this, StringTable.USBDrive_USBDriveProfileConfigurationPanel_CannotAccessTargetFolder + ": " + PCDir,
                    StringTable.USBDrive_AddFolder_ChooseFolder, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            _DeviceDirBox.Text = _DeviceDirBox.Text.Trim().TrimStart('\\', '/');
            if (_DeviceDirBox.Text == "")
            {
                _DeviceDirBox.Text = "Alririo Sync Folders\\" + Path.GetFileName(PCDir.TrimEnd('\\', '/'));
            }
            DialogResult = DialogResult.OK;
        }

        private static PictureBox Picture(Image image, int x, int y, int width, int height)
        {
            PictureBox picture = new PictureBox();
            picture.SetBounds(x, y, width, height);
            picture.Image = image;
            return picture;
        }

        /// <summary>A folder's box and its browse button, on one line.</summary>
        private TextBox FolderRow(string name, int y, EventHandler browse)
        {
            TextBox box = new TextBox();
            box.Name = name;
            box.SetBounds(70, y, 290, 23);
            Button button = new Button();
            button.SetBounds(366, y - 1, 82, 25);
            button.Image = Images_96DPI.AddFolderDialog_AddButton;
            button.Text = "...";
            button.Click += browse;
            Controls.Add(box);
            Controls.Add(button);
            return box;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            _TitleLabel = new Label();
            _TitleLabel.SetBounds(12, 12, 436, 20);
            _PCDirBox = FolderRow("_PCDirBox", 56, new EventHandler(_PCBrowseButton_Click));
            _DeviceDirBox = FolderRow("_DeviceDirBox", 142, new EventHandler(_DeviceBrowseButton_Click));
            _OKButton = new Button();
            _OKButton.Name = "_OKButton";
            _OKButton.SetBounds(292, 194, 75, 26);
            _OKButton.Text = StringTable.USBDrive_USBDriveProfileManager_OK;
            _OKButton.Click += new EventHandler(_OKButton_Click);
            _CancelButton = new Button();
            _CancelButton.SetBounds(373, 194, 75, 26);
            _CancelButton.Text = StringTable.USBDrive_USBDriveProfileManager_Cancel;
            _CancelButton.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { _TitleLabel, Picture(Images_96DPI.AddFolderDialog_PC, 12, 44, 48, 48),
                Picture(Images_96DPI.AddFolderDialog_SyncIcon_N, 24, 96, 24, 30), Picture(Images_96DPI.AddFolderDialog_USB, 12, 130, 48, 48),
                _OKButton, _CancelButton });
            AcceptButton = _OKButton;
            CancelButton = _CancelButton;
            BackgroundImage = Images_96DPI.AddFolderDialog_BackgroundSymbol;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(460, 232);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
