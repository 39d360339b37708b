/*
 * Lets the user pick a local folder to pair with a Picasa or YouTube account, showing the computer
 * name beside the profile name. The Browse button fills the read-only path box through
 * LocalFolder, and the OK handler re-reads that box and keeps the dialog open until the path names
 * an existing directory. Callers then read LocalFolder and LocalName.
 */
using System;
using System.Drawing;

namespace Google
{
    using System.Windows.Forms;
    using System.IO;
    using Google;
    using Utilities;
    using UIControls;

    /// <summary>
    /// This is customized dialog to select a local folder for Picasa or Youtube
    /// </summary>
    public partial class AddFolderDialog : Form
    {
        public AddFolderDialog(GoogleProfile profile, Plugin.FolderType folderType)
        {
            InitializeComponent();

            _LocalLabel.Text = SystemInformation.ComputerName;

            // Any other folder type leaves the remote logo and label at their designer defaults.
            switch (folderType)
            {
                case Plugin.FolderType.Picasa:
                    _RemotePictureBox.Image = Images_96DPI.Picasa_Logo;
                    _RemoteLabel.Text = profile.GetName();
                    break;
                case Plugin.FolderType.Youtube:
                    _RemotePictureBox.Image = Images_96DPI.Youtube_Logo;
                    _RemoteLabel.Text = profile.GetName();
                    break;
            }


            DPIUtilities.ScaleControl(this);
        
        }

        private void _BrowseLocalButton_Click(object sender, EventArgs e)
        {

            FolderBrowser browser = new FolderBrowser("");
            browser.ShowDialog();

            // An empty SelectedPath is treated as a cancelled browse, so the previous path stays
            // as it was.
            if (browser.SelectedPath != "")
            {
                this._LocalFolderTextBox.Text = browser.SelectedPath;
                this.LocalFolder = browser.SelectedPath;
            }
        }

        public string LocalFolder
        {
            get
            {
                return this._LocalFolder;
            }
            set
            {
                this._LocalFolder = value;
                // The name is the last backslash-separated segment: "C:\Photos\Trip" gives "Trip",
                // while a trailing backslash as in "C:\Photos\" gives an empty name. Because Split
                // is called on value, value must not be null.
                string[] folder = value.Split(@"\".ToCharArray());
                this._Name = folder[folder.Length - 1];

                this._LocalFolderTextBox.Text = this._LocalFolder;
            }
        }

        public string LocalName
        {
            get
            {
                return this._Name;
            }
        }
        private void _OKButton_Click(object sender, EventArgs e)
        {
            this.LocalFolder = this._LocalFolderTextBox.Text;
            if (string.IsNullOrEmpty(this.LocalFolder))
            {
                Console.WriteLine("Local Folder is empty");
                this._LocalFolderTextBox.Focus();
                // Setting None overrides the OK button's own DialogResult, so the form stays open
                // for another try.
                this.DialogResult = DialogResult.None;
                return;
            }

            if (!Directory.Exists(this.LocalFolder))
            {
                Console.WriteLine("Local Folder is not exist, " + this.LocalFolder);
                this._LocalFolderTextBox.Focus();
                this.DialogResult = DialogResult.None;
                return;
            }
        }
    }
}
