namespace Google
{
    partial class AddFolderDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TextBox _LocalFolderTextBox;
        private System.Windows.Forms.Button _BrowseLocalButton;
        private System.Windows.Forms.TextBox _RemoteFolderTextBox;
        private System.Windows.Forms.Button _OKButton;
        private System.Windows.Forms.Button _CancelButton;
        private System.Windows.Forms.Label _HeaderLlabel;
        private System.Windows.Forms.PictureBox _LocalPictureBox;
        private System.Windows.Forms.PictureBox _RemotePictureBox;
        private System.Windows.Forms.PictureBox _SyncIconPictureBox;
        private System.Windows.Forms.Label _LocalLabel;
        private System.Windows.Forms.Label _RemoteLabel;

        private string _Name;
        private string _LocalFolder;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddFolderDialog));
            this._LocalFolderTextBox = new System.Windows.Forms.TextBox();
            this._RemoteFolderTextBox = new System.Windows.Forms.TextBox();
            this._OKButton = new System.Windows.Forms.Button();
            this._CancelButton = new System.Windows.Forms.Button();
            this._HeaderLlabel = new System.Windows.Forms.Label();
            this._LocalLabel = new System.Windows.Forms.Label();
            this._RemoteLabel = new System.Windows.Forms.Label();
            this._SyncIconPictureBox = new System.Windows.Forms.PictureBox();
            this._RemotePictureBox = new System.Windows.Forms.PictureBox();
            this._LocalPictureBox = new System.Windows.Forms.PictureBox();
            this._BrowseLocalButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this._SyncIconPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._RemotePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LocalPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _LocalFolderTextBox
            // 
            resources.ApplyResources(this._LocalFolderTextBox, "_LocalFolderTextBox");
            this._LocalFolderTextBox.Name = "_LocalFolderTextBox";
            this._LocalFolderTextBox.ReadOnly = true;
            // 
            // _RemoteFolderTextBox
            // 
            resources.ApplyResources(this._RemoteFolderTextBox, "_RemoteFolderTextBox");
            this._RemoteFolderTextBox.Name = "_RemoteFolderTextBox";
            this._RemoteFolderTextBox.ReadOnly = true;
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
            // _LocalLabel
            // 
            this._LocalLabel.AutoEllipsis = true;
            resources.ApplyResources(this._LocalLabel, "_LocalLabel");
            this._LocalLabel.Name = "_LocalLabel";
            // 
            // _RemoteLabel
            // 
            this._RemoteLabel.AutoEllipsis = true;
            resources.ApplyResources(this._RemoteLabel, "_RemoteLabel");
            this._RemoteLabel.Name = "_RemoteLabel";
            // 
            // _SyncIconPictureBox
            // 
            this._SyncIconPictureBox.Image = global::Google.Images_96DPI.AddFolderDialog_SyncIcon_N;
            resources.ApplyResources(this._SyncIconPictureBox, "_SyncIconPictureBox");
            this._SyncIconPictureBox.Name = "_SyncIconPictureBox";
            this._SyncIconPictureBox.TabStop = false;
            // 
            // _RemotePictureBox
            // 
            resources.ApplyResources(this._RemotePictureBox, "_RemotePictureBox");
            this._RemotePictureBox.Name = "_RemotePictureBox";
            this._RemotePictureBox.TabStop = false;
            // 
            // _LocalPictureBox
            // 
            this._LocalPictureBox.Image = global::Google.Images_96DPI.AddFolderDialog_PC;
            resources.ApplyResources(this._LocalPictureBox, "_LocalPictureBox");
            this._LocalPictureBox.Name = "_LocalPictureBox";
            this._LocalPictureBox.TabStop = false;
            // 
            // _BrowseLocalButton
            // 
            resources.ApplyResources(this._BrowseLocalButton, "_BrowseLocalButton");
            this._BrowseLocalButton.Image = global::Google.Images_96DPI.AddFolderDialog_AddButton;
            this._BrowseLocalButton.Name = "_BrowseLocalButton";
            this._BrowseLocalButton.UseVisualStyleBackColor = true;
            this._BrowseLocalButton.Click += new System.EventHandler(this._BrowseLocalButton_Click);
            // 
            // AddFolderDialog
            // 
            this.AcceptButton = this._OKButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.CancelButton = this._CancelButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._RemoteLabel);
            this.Controls.Add(this._LocalLabel);
            this.Controls.Add(this._SyncIconPictureBox);
            this.Controls.Add(this._RemotePictureBox);
            this.Controls.Add(this._LocalPictureBox);
            this.Controls.Add(this._HeaderLlabel);
            this.Controls.Add(this._CancelButton);
            this.Controls.Add(this._OKButton);
            this.Controls.Add(this._RemoteFolderTextBox);
            this.Controls.Add(this._BrowseLocalButton);
            this.Controls.Add(this._LocalFolderTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddFolderDialog";
            ((System.ComponentModel.ISupportInitialize)(this._SyncIconPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._RemotePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LocalPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
