/*
 * A dialog for choosing the local folder that a profile's backup is written to. It shows the
 * computer name and the profile's name, and has a checkbox that starts from the profile's
 * ClearCameraFiles setting. The browse button picks a folder and enables OK. The LocalFolder
 * setter stores the path, derives LocalName from its last segment and mirrors the path into the
 * read-only text box. On OK, an empty path keeps the dialog open. A missing folder is created if
 * possible, and a failed creation is only logged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace AndroidUI
{
	public class EditBackupFolderDialog : Form
	{
        #region Visual Elements
        private System.ComponentModel.IContainer components;
        // Required designer variable.

        private System.Windows.Forms.TextBox _RemoteFolderTextBox;
        private System.Windows.Forms.Button _BrowseLocalButton;
        private System.Windows.Forms.TextBox _LocalFolderTextBox;
        private System.Windows.Forms.Button _OKButton;
        private System.Windows.Forms.Button _CancelButton;
        private System.Windows.Forms.Label _HeaderLlabel;
        private PictureBox _LocalPictureBox;
        private PictureBox _RemotePictureBox;
        private PictureBox _SyncIconPictureBox;
        private Label _RemoteLabel;
        private Label _LocalLabel;
        private CheckBox _ClearCameraCheckBox;

        #endregion
        /// <summary>
        /// Last path segment of the folder; only the LocalFolder setter sets it.
        /// </summary>
        private string _Name;
        private string _LocalFolder;
		


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditBackupFolderDialog));
            this._RemoteFolderTextBox = new System.Windows.Forms.TextBox();
            this._LocalFolderTextBox = new System.Windows.Forms.TextBox();
            this._OKButton = new System.Windows.Forms.Button();
            this._CancelButton = new System.Windows.Forms.Button();
            this._HeaderLlabel = new System.Windows.Forms.Label();
            this._RemoteLabel = new System.Windows.Forms.Label();
            this._LocalLabel = new System.Windows.Forms.Label();
            this._SyncIconPictureBox = new System.Windows.Forms.PictureBox();
            this._RemotePictureBox = new System.Windows.Forms.PictureBox();
            this._LocalPictureBox = new System.Windows.Forms.PictureBox();
            this._BrowseLocalButton = new System.Windows.Forms.Button();
            this._ClearCameraCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this._SyncIconPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._RemotePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LocalPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _RemoteFolderTextBox
            // 
            this._RemoteFolderTextBox.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this._RemoteFolderTextBox, "_RemoteFolderTextBox");
            this._RemoteFolderTextBox.Name = "_RemoteFolderTextBox";
            this._RemoteFolderTextBox.ReadOnly = true;
            this._RemoteFolderTextBox.TabStop = false;
            // 
            // _LocalFolderTextBox
            // 
            this._LocalFolderTextBox.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this._LocalFolderTextBox, "_LocalFolderTextBox");
            this._LocalFolderTextBox.Name = "_LocalFolderTextBox";
            this._LocalFolderTextBox.ReadOnly = true;
            // 
            // _OKButton
            // 
            this._OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._OKButton, "_OKButton");
            this._OKButton.Name = "_OKButton";
            this._OKButton.UseVisualStyleBackColor = true;
            this._OKButton.Click += new System.EventHandler(this._OKButton_Click);
            // 
            // _CancelButton
            // 
            this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._CancelButton, "_CancelButton");
            this._CancelButton.Name = "_CancelButton";
            this._CancelButton.UseVisualStyleBackColor = true;
            // 
            // _HeaderLlabel
            // 
            resources.ApplyResources(this._HeaderLlabel, "_HeaderLlabel");
            this._HeaderLlabel.Name = "_HeaderLlabel";
            // 
            // _RemoteLabel
            // 
            this._RemoteLabel.AutoEllipsis = true;
            resources.ApplyResources(this._RemoteLabel, "_RemoteLabel");
            this._RemoteLabel.Name = "_RemoteLabel";
            // 
            // _LocalLabel
            // 
            this._LocalLabel.AutoEllipsis = true;
            resources.ApplyResources(this._LocalLabel, "_LocalLabel");
            this._LocalLabel.ForeColor = System.Drawing.SystemColors.WindowText;
            this._LocalLabel.Name = "_LocalLabel";
            // 
            // _SyncIconPictureBox
            // 
            this._SyncIconPictureBox.Image = global::AndroidUI.Images_96DPI.EditBackupFolderDialog_Arrow;
            resources.ApplyResources(this._SyncIconPictureBox, "_SyncIconPictureBox");
            this._SyncIconPictureBox.Name = "_SyncIconPictureBox";
            this._SyncIconPictureBox.TabStop = false;
            // 
            // _RemotePictureBox
            // 
            this._RemotePictureBox.Image = global::AndroidUI.Images_96DPI.AddFolderDialog_PC;
            resources.ApplyResources(this._RemotePictureBox, "_RemotePictureBox");
            this._RemotePictureBox.Name = "_RemotePictureBox";
            this._RemotePictureBox.TabStop = false;
            // 
            // _LocalPictureBox
            // 
            this._LocalPictureBox.Image = global::AndroidUI.Images_96DPI.EditBackupFolderDialog_AndroidMobile;
            resources.ApplyResources(this._LocalPictureBox, "_LocalPictureBox");
            this._LocalPictureBox.Name = "_LocalPictureBox";
            this._LocalPictureBox.TabStop = false;
            // 
            // _BrowseLocalButton
            // 
            resources.ApplyResources(this._BrowseLocalButton, "_BrowseLocalButton");
            this._BrowseLocalButton.Image = global::AndroidUI.Images_96DPI.AddFolderDialog_AddButton;
            this._BrowseLocalButton.Name = "_BrowseLocalButton";
            this._BrowseLocalButton.UseVisualStyleBackColor = true;
            this._BrowseLocalButton.Click += new System.EventHandler(this._BrowseLocalButton_Click);
            // 
            // _ClearCameraCheckBox
            // 
            resources.ApplyResources(this._ClearCameraCheckBox, "_ClearCameraCheckBox");
            this._ClearCameraCheckBox.Name = "_ClearCameraCheckBox";
            this._ClearCameraCheckBox.UseVisualStyleBackColor = true;
            // 
            // EditBackupFolderDialog
            // 
            this.AcceptButton = this._OKButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.CancelButton = this._CancelButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._ClearCameraCheckBox);
            this.Controls.Add(this._LocalLabel);
            this.Controls.Add(this._RemoteLabel);
            this.Controls.Add(this._SyncIconPictureBox);
            this.Controls.Add(this._RemotePictureBox);
            this.Controls.Add(this._LocalPictureBox);
            this.Controls.Add(this._HeaderLlabel);
            this.Controls.Add(this._CancelButton);
            this.Controls.Add(this._OKButton);
            this.Controls.Add(this._LocalFolderTextBox);
            this.Controls.Add(this._BrowseLocalButton);
            this.Controls.Add(this._RemoteFolderTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditBackupFolderDialog";
            this.Shown += new System.EventHandler(this.EditBackupFolderDialog_Shown);
            ((System.ComponentModel.ISupportInitialize)(this._SyncIconPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._RemotePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LocalPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		/// <summary>
		/// Profile values are copied in here. The string-table texts replace the resource texts,
		/// and scaling runs after all texts are set.
		/// </summary>
		public EditBackupFolderDialog(AndroidProfileUI profile)
		{
			InitializeComponent();

			_LocalLabel.Text = SystemInformation.ComputerName;
			_RemoteLabel.Text = profile.GetName();
            _ClearCameraCheckBox.Checked = profile.ClearCameraFiles;

            this.Text = Utilities.StringTable.Android_EditBackupFolderDialog_Title;
            _ClearCameraCheckBox.Text = Utilities.StringTable.Android_EditBackupFolderDialog_ClearCameraCheckBox;
            _HeaderLlabel.Text = Utilities.StringTable.Android_EditBackupFolderDialog_HeaderLlabel;
            _RemoteFolderTextBox.Text = Utilities.StringTable.Android_EditBackupFolderDialog_RemoteFolderTextBox;

            Utilities.DPIUtilities.ScaleControl(this);
		}

        private void _BrowseLocalButton_Click(object sender, EventArgs e)
        {
            UIControls.FolderBrowser browser =
         new UIControls.FolderBrowser("");

            browser.ShowDialog();

            // An empty selection leaves the text box and the OK button's state unchanged.
            if (browser.SelectedPath != "")
            {
                _LocalFolderTextBox.Text = browser.SelectedPath;
                LocalFolder = browser.SelectedPath;
                _OKButton.Enabled = true;
            }
        }

        #region Getters and Setters
		public string LocalFolder
		{
			get
			{
				return _LocalFolder;
			}
			set
			{		
				_LocalFolder = value;

				// get the name of the folder we're pointing at
				string[] name = value.Split('\\');
				// For "C:\Data\Photos" the split ends in "Photos". For "C:\Data\Photos\" the last
				// element is "", so the check below falls back to "Photos".
				_Name = name[name.Length-1];

				// Handle the cse where it has a '\' at the end of the string
				if (_Name == "" && name.Length > 1)
				{
					_Name = name[name.Length - 2];
				}

				_LocalFolderTextBox.Text = _LocalFolder;
			}
		}

        public string LocalName
        {
            get
            {
                return _Name;
            }
        }

		public bool ClearCameraFiles
		{
			get
			{
				// Reads the checkbox live, so after the dialog closes it returns the user's final
				// choice.
				return _ClearCameraCheckBox.Checked;
			}
			set
			{
				_ClearCameraCheckBox.Checked = value;
			}
		}
        #endregion

        private void _OKButton_Click(object sender, EventArgs e)
        {
            // The text box is read-only, so its text comes only from browsing or from the
            // LocalFolder setter.
            LocalFolder = _LocalFolderTextBox.Text;

            // Invalid Local folder
            if (string.IsNullOrEmpty(LocalFolder))
            {
                Utilities.Log.WriteLog("Android", Utilities.Level.Error, "Local Folder is empty");
                // Overrides the OK button's DialogResult.OK so the form stays open.
                DialogResult = DialogResult.None;
                return;
            }
            
            // Try to create the folder provided.
            if (!Directory.Exists(LocalFolder))
            {
                Utilities.Log.WriteLog("Android", Utilities.Level.Error, "Local Folder is not exist, try to create " + LocalFolder);
                
                try
                {
                    Directory.CreateDirectory(LocalFolder);
                }
                catch(Exception ex)
                {
                    // The failure is only logged; the dialog still closes with OK.
                    Utilities.Log.WriteLog("Android", Utilities.Level.Error, "create " + LocalFolder + ", exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// OK starts disabled when no folder is set; a successful browse enables it.
        /// </summary>
        private void EditBackupFolderDialog_Shown(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_LocalFolderTextBox.Text))
                _OKButton.Enabled = false;
        }
	}
}
