using System;
using System.Drawing;
using Utilities;
using System.Windows.Forms;

namespace PIMSync
{
    public partial class ConflictResolution
    {
        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        private Label lblConflictDesc;
        private Button btnCancel;
        private Panel plComputer;
        private CheckBox cbxConflicts;
        private PictureBox picComputer;
        private Label lblKeepPc;
        private Label lblKeepPcField;
        private Label lblKeepPcDescription;
        private Panel plAndroid;
        private Label lblKeepAndroidField;
        private Label lblKeepAndroidDescription;
        private Label lblKeepAndroid;
        private PictureBox picAndroid;
        private Button btnSkip;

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConflictResolution));
            this.lblConflictDesc = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cbxConflicts = new System.Windows.Forms.CheckBox();
            this.plAndroid = new System.Windows.Forms.Panel();
            this.lblKeepAndroidField = new System.Windows.Forms.Label();
            this.lblKeepAndroidDescription = new System.Windows.Forms.Label();
            this.lblKeepAndroid = new System.Windows.Forms.Label();
            this.picAndroid = new System.Windows.Forms.PictureBox();
            this.btnSkip = new System.Windows.Forms.Button();
            this.plComputer = new System.Windows.Forms.Panel();
            this.lblKeepPcField = new System.Windows.Forms.Label();
            this.lblKeepPcDescription = new System.Windows.Forms.Label();
            this.lblKeepPc = new System.Windows.Forms.Label();
            this.picComputer = new System.Windows.Forms.PictureBox();
            this.plAndroid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAndroid)).BeginInit();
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
            // plAndroid
            // 
            this.plAndroid.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.plAndroid, "plAndroid");
            this.plAndroid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.plAndroid.Controls.Add(this.lblKeepAndroidField);
            this.plAndroid.Controls.Add(this.lblKeepAndroidDescription);
            this.plAndroid.Controls.Add(this.lblKeepAndroid);
            this.plAndroid.Controls.Add(this.picAndroid);
            this.plAndroid.Name = "plAndroid";
            this.plAndroid.Click += new System.EventHandler(this.plAndroid_Click);
            this.plAndroid.MouseEnter += new System.EventHandler(this.plAndroid_MouseEnter);
            // 
            // lblKeepAndroidField
            // 
            resources.ApplyResources(this.lblKeepAndroidField, "lblKeepAndroidField");
            this.lblKeepAndroidField.Name = "lblKeepAndroidField";
            this.lblKeepAndroidField.Click += new System.EventHandler(this.plAndroid_Click);
            // 
            // lblKeepAndroidDescription
            // 
            this.lblKeepAndroidDescription.AutoEllipsis = true;
            resources.ApplyResources(this.lblKeepAndroidDescription, "lblKeepAndroidDescription");
            this.lblKeepAndroidDescription.Name = "lblKeepAndroidDescription";
            this.lblKeepAndroidDescription.Click += new System.EventHandler(this.plAndroid_Click);
            // 
            // lblKeepAndroid
            // 
            this.lblKeepAndroid.AutoEllipsis = true;
            resources.ApplyResources(this.lblKeepAndroid, "lblKeepAndroid");
            this.lblKeepAndroid.Name = "lblKeepAndroid";
            this.lblKeepAndroid.Click += new System.EventHandler(this.plAndroid_Click);
            // 
            // picAndroid
            // 
            this.picAndroid.Image = global::PIMSync.Images_96DPI.ConflictResolution_ReplaceByRemote_N;
            resources.ApplyResources(this.picAndroid, "picAndroid");
            this.picAndroid.Name = "picAndroid";
            this.picAndroid.TabStop = false;
            this.picAndroid.Click += new System.EventHandler(this.plAndroid_Click);
            // 
            // btnSkip
            // 
            this.btnSkip.AutoEllipsis = true;
            this.btnSkip.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            resources.ApplyResources(this.btnSkip, "btnSkip");
            this.btnSkip.Name = "btnSkip";
            this.btnSkip.UseVisualStyleBackColor = true;
            this.btnSkip.Click += new System.EventHandler(this.btnSkip_Click);
            // 
            // plComputer
            // 
            this.plComputer.BackColor = System.Drawing.Color.White;
            this.plComputer.BackgroundImage = global::PIMSync.Images_96DPI.ConflictResolution_FocusBackground;
            resources.ApplyResources(this.plComputer, "plComputer");
            this.plComputer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.plComputer.Controls.Add(this.lblKeepPcField);
            this.plComputer.Controls.Add(this.lblKeepPcDescription);
            this.plComputer.Controls.Add(this.lblKeepPc);
            this.plComputer.Controls.Add(this.picComputer);
            this.plComputer.Name = "plComputer";
            this.plComputer.Click += new System.EventHandler(this.plComputer_Click);
            this.plComputer.MouseEnter += new System.EventHandler(this.plComputer_MouseEnter);
            // 
            // lblKeepPcField
            // 
            resources.ApplyResources(this.lblKeepPcField, "lblKeepPcField");
            this.lblKeepPcField.Name = "lblKeepPcField";
            this.lblKeepPcField.Click += new System.EventHandler(this.plComputer_Click);
            // 
            // lblKeepPcDescription
            // 
            this.lblKeepPcDescription.AutoEllipsis = true;
            resources.ApplyResources(this.lblKeepPcDescription, "lblKeepPcDescription");
            this.lblKeepPcDescription.Name = "lblKeepPcDescription";
            this.lblKeepPcDescription.Click += new System.EventHandler(this.plComputer_Click);
            // 
            // lblKeepPc
            // 
            this.lblKeepPc.AutoEllipsis = true;
            resources.ApplyResources(this.lblKeepPc, "lblKeepPc");
            this.lblKeepPc.Name = "lblKeepPc";
            this.lblKeepPc.Click += new System.EventHandler(this.plComputer_Click);
            // 
            // picComputer
            // 
            this.picComputer.Image = global::PIMSync.Images_96DPI.ConflictResolution_ReplaceByLocal_F;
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
            this.Controls.Add(this.plAndroid);
            this.Controls.Add(this.cbxConflicts);
            this.Controls.Add(this.plComputer);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblConflictDesc);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ConflictResolution";
            this.plAndroid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picAndroid)).EndInit();
            this.plComputer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picComputer)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
