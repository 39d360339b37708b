namespace FileSync
{
    partial class ConflictResolution
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConflictResolution));
            this.lblConflictDesc = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cbxConflicts = new System.Windows.Forms.CheckBox();
            this.plUsbDrive = new System.Windows.Forms.Panel();
            this.lbRemoteFileDate = new System.Windows.Forms.Label();
            this.lbRemoteFileSize = new System.Windows.Forms.Label();
            this.lbRemoteFileName = new System.Windows.Forms.Label();
            this.lbDeletePC = new System.Windows.Forms.Label();
            this.lbKeepDrive = new System.Windows.Forms.Label();
            this.picUsbDrive = new System.Windows.Forms.PictureBox();
            this.plKeepBoth = new System.Windows.Forms.Panel();
            this.lbRename = new System.Windows.Forms.Label();
            this.lbKeepBoth = new System.Windows.Forms.Label();
            this.picKeepBoth = new System.Windows.Forms.PictureBox();
            this.btnSkip = new System.Windows.Forms.Button();
            this.plComputer = new System.Windows.Forms.Panel();
            this.lbLocalFileDate = new System.Windows.Forms.Label();
            this.lbLocalFileSize = new System.Windows.Forms.Label();
            this.lbLocalFileName = new System.Windows.Forms.Label();
            this.lbDeleteDrive = new System.Windows.Forms.Label();
            this.lbKeepPC = new System.Windows.Forms.Label();
            this.picComputer = new System.Windows.Forms.PictureBox();
            this.plUsbDrive.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picUsbDrive)).BeginInit();
            this.plKeepBoth.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picKeepBoth)).BeginInit();
            this.plComputer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picComputer)).BeginInit();
            this.SuspendLayout();
            // 
            // lblConflictDesc
            // 
            this.lblConflictDesc.AutoEllipsis = true;
            resources.ApplyResources(this.lblConflictDesc, "lblConflictDesc");
            this.lblConflictDesc.Name = "lblConflictDesc";
            // 
            // btnCancel
            // 
            this.btnCancel.AutoEllipsis = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // cbxConflicts
            // 
            this.cbxConflicts.AutoEllipsis = true;
            resources.ApplyResources(this.cbxConflicts, "cbxConflicts");
            this.cbxConflicts.Name = "cbxConflicts";
            this.cbxConflicts.UseVisualStyleBackColor = true;
            // 
            // plUsbDrive
            // 
            this.plUsbDrive.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.plUsbDrive, "plUsbDrive");
            this.plUsbDrive.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.plUsbDrive.Controls.Add(this.lbRemoteFileDate);
            this.plUsbDrive.Controls.Add(this.lbRemoteFileSize);
            this.plUsbDrive.Controls.Add(this.lbRemoteFileName);
            this.plUsbDrive.Controls.Add(this.lbDeletePC);
            this.plUsbDrive.Controls.Add(this.lbKeepDrive);
            this.plUsbDrive.Controls.Add(this.picUsbDrive);
            this.plUsbDrive.Name = "plUsbDrive";
            this.plUsbDrive.Click += new System.EventHandler(this.plUsbDrive_Click);
            this.plUsbDrive.MouseEnter += new System.EventHandler(this.plUsbDrive_MouseEnter);
            // 
            // lbRemoteFileDate
            // 
            resources.ApplyResources(this.lbRemoteFileDate, "lbRemoteFileDate");
            this.lbRemoteFileDate.Name = "lbRemoteFileDate";
            this.lbRemoteFileDate.Click += new System.EventHandler(this.plUsbDrive_Click);
            // 
            // lbRemoteFileSize
            // 
            resources.ApplyResources(this.lbRemoteFileSize, "lbRemoteFileSize");
            this.lbRemoteFileSize.Name = "lbRemoteFileSize";
            this.lbRemoteFileSize.Click += new System.EventHandler(this.plUsbDrive_Click);
            // 
            // lbRemoteFileName
            // 
            resources.ApplyResources(this.lbRemoteFileName, "lbRemoteFileName");
            this.lbRemoteFileName.Name = "lbRemoteFileName";
            this.lbRemoteFileName.Click += new System.EventHandler(this.plUsbDrive_Click);
            // 
            // lbDeletePC
            // 
            resources.ApplyResources(this.lbDeletePC, "lbDeletePC");
            this.lbDeletePC.Name = "lbDeletePC";
            this.lbDeletePC.Click += new System.EventHandler(this.plUsbDrive_Click);
            // 
            // lbKeepDrive
            // 
            this.lbKeepDrive.AutoEllipsis = true;
            resources.ApplyResources(this.lbKeepDrive, "lbKeepDrive");
            this.lbKeepDrive.Name = "lbKeepDrive";
            this.lbKeepDrive.Click += new System.EventHandler(this.plUsbDrive_Click);
            // 
            // picUsbDrive
            // 
            this.picUsbDrive.Image = global::FileSync.Images_96DPI.ConflictResolution_ReplaceByRemote_N;
            resources.ApplyResources(this.picUsbDrive, "picUsbDrive");
            this.picUsbDrive.Name = "picUsbDrive";
            this.picUsbDrive.TabStop = false;
            this.picUsbDrive.Click += new System.EventHandler(this.plUsbDrive_Click);
            // 
            // plKeepBoth
            // 
            this.plKeepBoth.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.plKeepBoth, "plKeepBoth");
            this.plKeepBoth.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.plKeepBoth.Controls.Add(this.lbRename);
            this.plKeepBoth.Controls.Add(this.lbKeepBoth);
            this.plKeepBoth.Controls.Add(this.picKeepBoth);
            this.plKeepBoth.Name = "plKeepBoth";
            this.plKeepBoth.Click += new System.EventHandler(this.plKeepBoth_Click);
            this.plKeepBoth.MouseEnter += new System.EventHandler(this.plKeepBoth_MouseEnter);
            // 
            // lbRename
            // 
            this.lbRename.AutoEllipsis = true;
            resources.ApplyResources(this.lbRename, "lbRename");
            this.lbRename.Name = "lbRename";
            this.lbRename.Click += new System.EventHandler(this.plKeepBoth_Click);
            // 
            // lbKeepBoth
            // 
            resources.ApplyResources(this.lbKeepBoth, "lbKeepBoth");
            this.lbKeepBoth.Name = "lbKeepBoth";
            this.lbKeepBoth.Click += new System.EventHandler(this.plKeepBoth_Click);
            // 
            // picKeepBoth
            // 
            this.picKeepBoth.Image = global::FileSync.Images_96DPI.ConflictResolution_KeepBoth_N;
            resources.ApplyResources(this.picKeepBoth, "picKeepBoth");
            this.picKeepBoth.Name = "picKeepBoth";
            this.picKeepBoth.TabStop = false;
            this.picKeepBoth.Click += new System.EventHandler(this.plKeepBoth_Click);
            // 
            // btnSkip
            // 
            this.btnSkip.AutoEllipsis = true;
            resources.ApplyResources(this.btnSkip, "btnSkip");
            this.btnSkip.Name = "btnSkip";
            this.btnSkip.UseVisualStyleBackColor = true;
            this.btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
            // 
            // plComputer
            // 
            this.plComputer.BackColor = System.Drawing.Color.White;
            this.plComputer.BackgroundImage = global::FileSync.Images_96DPI.ConflictResolution_FocusBackground;
            resources.ApplyResources(this.plComputer, "plComputer");
            this.plComputer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.plComputer.Controls.Add(this.lbLocalFileDate);
            this.plComputer.Controls.Add(this.lbLocalFileSize);
            this.plComputer.Controls.Add(this.lbLocalFileName);
            this.plComputer.Controls.Add(this.lbDeleteDrive);
            this.plComputer.Controls.Add(this.lbKeepPC);
            this.plComputer.Controls.Add(this.picComputer);
            this.plComputer.Name = "plComputer";
            this.plComputer.Click += new System.EventHandler(this.plComputer_Click);
            this.plComputer.MouseEnter += new System.EventHandler(this.plComputer_MouseEnter);
            // 
            // lbLocalFileDate
            // 
            resources.ApplyResources(this.lbLocalFileDate, "lbLocalFileDate");
            this.lbLocalFileDate.Name = "lbLocalFileDate";
            this.lbLocalFileDate.Click += new System.EventHandler(this.plComputer_Click);
            // 
            // lbLocalFileSize
            // 
            resources.ApplyResources(this.lbLocalFileSize, "lbLocalFileSize");
            this.lbLocalFileSize.Name = "lbLocalFileSize";
            this.lbLocalFileSize.Click += new System.EventHandler(this.plComputer_Click);
            // 
            // lbLocalFileName
            // 
            resources.ApplyResources(this.lbLocalFileName, "lbLocalFileName");
            this.lbLocalFileName.Name = "lbLocalFileName";
            this.lbLocalFileName.Click += new System.EventHandler(this.plComputer_Click);
            // 
            // lbDeleteDrive
            // 
            resources.ApplyResources(this.lbDeleteDrive, "lbDeleteDrive");
            this.lbDeleteDrive.Name = "lbDeleteDrive";
            this.lbDeleteDrive.Click += new System.EventHandler(this.plComputer_Click);
            // 
            // lbKeepPC
            // 
            this.lbKeepPC.AutoEllipsis = true;
            resources.ApplyResources(this.lbKeepPC, "lbKeepPC");
            this.lbKeepPC.Name = "lbKeepPC";
            this.lbKeepPC.Click += new System.EventHandler(this.plComputer_Click);
            // 
            // picComputer
            // 
            this.picComputer.Image = global::FileSync.Images_96DPI.ConflictResolution_ReplaceByLocal_F;
            resources.ApplyResources(this.picComputer, "picComputer");
            this.picComputer.Name = "picComputer";
            this.picComputer.TabStop = false;
            this.picComputer.Click += new System.EventHandler(this.plComputer_Click);
            // 
            // ConflictResolution
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.CancelButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnSkip);
            this.Controls.Add(this.plKeepBoth);
            this.Controls.Add(this.plUsbDrive);
            this.Controls.Add(this.plComputer);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblConflictDesc);
            this.Controls.Add(this.cbxConflicts);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ConflictResolution";
            this.plUsbDrive.ResumeLayout(false);
            this.plUsbDrive.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picUsbDrive)).EndInit();
            this.plKeepBoth.ResumeLayout(false);
            this.plKeepBoth.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picKeepBoth)).EndInit();
            this.plComputer.ResumeLayout(false);
            this.plComputer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picComputer)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblConflictDesc;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel plComputer;
        private System.Windows.Forms.CheckBox cbxConflicts;
        private System.Windows.Forms.PictureBox picComputer;
        private System.Windows.Forms.Label lbKeepPC;
        private System.Windows.Forms.Label lbLocalFileDate;
        private System.Windows.Forms.Label lbLocalFileSize;
        private System.Windows.Forms.Label lbLocalFileName;
        private System.Windows.Forms.Label lbDeleteDrive;
        private System.Windows.Forms.Panel plUsbDrive;
        private System.Windows.Forms.Label lbRemoteFileDate;
        private System.Windows.Forms.Label lbRemoteFileSize;
        private System.Windows.Forms.Label lbRemoteFileName;
        private System.Windows.Forms.Label lbDeletePC;
        private System.Windows.Forms.Label lbKeepDrive;
        private System.Windows.Forms.PictureBox picUsbDrive;
        private System.Windows.Forms.Panel plKeepBoth;
        private System.Windows.Forms.Label lbRename;
        private System.Windows.Forms.Label lbKeepBoth;
        private System.Windows.Forms.PictureBox picKeepBoth;
        private System.Windows.Forms.Button btnSkip;
    }
}
