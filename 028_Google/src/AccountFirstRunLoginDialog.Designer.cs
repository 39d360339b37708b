using System;
using System.Windows.Forms;
using Utilities;

namespace Google
{
    public partial class AccountFirstRunLoginDialog : Form
    {
        internal System.ComponentModel.IContainer components;
        internal CheckBox _SavePasswordCheckBox;
        internal TextBox _PasswordTextBox;
        internal TextBox _UsernameTextBox;
        internal Label _PasswordLabel;
        internal Label _UsernameLabel;
        internal PictureBox _GoogleLogoPictureBox;
        internal Button _OkButton;
        internal Button _CancelButton;
        internal Label _ErrorMessageLabel;
        internal Button _SkipButton;
        internal Label _VerifyLabel;
        internal PictureBox _LoadingPictureBox;
        internal Label _GoogleLogoLabel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccountFirstRunLoginDialog));
            this._SavePasswordCheckBox = new System.Windows.Forms.CheckBox();
            this._PasswordTextBox = new System.Windows.Forms.TextBox();
            this._UsernameTextBox = new System.Windows.Forms.TextBox();
            this._PasswordLabel = new System.Windows.Forms.Label();
            this._UsernameLabel = new System.Windows.Forms.Label();
            this._OkButton = new System.Windows.Forms.Button();
            this._CancelButton = new System.Windows.Forms.Button();
            this._ErrorMessageLabel = new System.Windows.Forms.Label();
            this._SkipButton = new System.Windows.Forms.Button();
            this._VerifyLabel = new System.Windows.Forms.Label();
            this._LoadingPictureBox = new System.Windows.Forms.PictureBox();
            this._GoogleLogoPictureBox = new System.Windows.Forms.PictureBox();
            this._GoogleLogoLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._LoadingPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GoogleLogoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _SavePasswordCheckBox
            // 
            resources.ApplyResources(this._SavePasswordCheckBox, "_SavePasswordCheckBox");
            this._SavePasswordCheckBox.Checked = true;
            this._SavePasswordCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this._SavePasswordCheckBox.Name = "_SavePasswordCheckBox";
            this._SavePasswordCheckBox.UseVisualStyleBackColor = true;
            // 
            // _PasswordTextBox
            // 
            resources.ApplyResources(this._PasswordTextBox, "_PasswordTextBox");
            this._PasswordTextBox.Name = "_PasswordTextBox";
            this._PasswordTextBox.TextChanged += new System.EventHandler(this.CheckOkCanBeEnabled);
            // 
            // _UsernameTextBox
            // 
            resources.ApplyResources(this._UsernameTextBox, "_UsernameTextBox");
            this._UsernameTextBox.Name = "_UsernameTextBox";
            this._UsernameTextBox.TextChanged += new System.EventHandler(this.CheckOkCanBeEnabled);
            this._UsernameTextBox.Leave += new System.EventHandler(this.VerifyUsername);
            // 
            // _PasswordLabel
            // 
            resources.ApplyResources(this._PasswordLabel, "_PasswordLabel");
            this._PasswordLabel.Name = "_PasswordLabel";
            // 
            // _UsernameLabel
            // 
            resources.ApplyResources(this._UsernameLabel, "_UsernameLabel");
            this._UsernameLabel.Name = "_UsernameLabel";
            // 
            // _OkButton
            // 
            resources.ApplyResources(this._OkButton, "_OkButton");
            this._OkButton.Name = "_OkButton";
            this._OkButton.UseVisualStyleBackColor = true;
            this._OkButton.Click += new System.EventHandler(this._OkButton_Click);
            // 
            // _CancelButton
            // 
            this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Retry;
            resources.ApplyResources(this._CancelButton, "_CancelButton");
            this._CancelButton.Name = "_CancelButton";
            this._CancelButton.UseVisualStyleBackColor = true;
            // 
            // _ErrorMessageLabel
            // 
            resources.ApplyResources(this._ErrorMessageLabel, "_ErrorMessageLabel");
            this._ErrorMessageLabel.Name = "_ErrorMessageLabel";
            // 
            // _SkipButton
            // 
            this._SkipButton.DialogResult = System.Windows.Forms.DialogResult.Ignore;
            resources.ApplyResources(this._SkipButton, "_SkipButton");
            this._SkipButton.Name = "_SkipButton";
            this._SkipButton.UseVisualStyleBackColor = true;
            this._SkipButton.Click += new System.EventHandler(this._SkipButton_Click);
            // 
            // _VerifyLabel
            // 
            resources.ApplyResources(this._VerifyLabel, "_VerifyLabel");
            this._VerifyLabel.Name = "_VerifyLabel";
            // 
            // _LoadingPictureBox
            // 
            this._LoadingPictureBox.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this._LoadingPictureBox, "_LoadingPictureBox");
            this._LoadingPictureBox.Name = "_LoadingPictureBox";
            this._LoadingPictureBox.TabStop = false;
            // 
            // _GoogleLogoPictureBox
            // 
            this._GoogleLogoPictureBox.Image = Images_96DPI.Google_Logo;
            resources.ApplyResources(this._GoogleLogoPictureBox, "_GoogleLogoPictureBox");
            this._GoogleLogoPictureBox.Name = "_GoogleLogoPictureBox";
            this._GoogleLogoPictureBox.TabStop = false;
            // 
            // _GoogleLogoLabel
            // 
            resources.ApplyResources(this._GoogleLogoLabel, "_GoogleLogoLabel");
            this._GoogleLogoLabel.Name = "_GoogleLogoLabel";
            // 
            // AccountFirstRunLoginDialog
            // 
            this.AcceptButton = this._OkButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.CancelButton = this._CancelButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._GoogleLogoLabel);
            this.Controls.Add(this._LoadingPictureBox);
            this.Controls.Add(this._VerifyLabel);
            this.Controls.Add(this._SkipButton);
            this.Controls.Add(this._ErrorMessageLabel);
            this.Controls.Add(this._CancelButton);
            this.Controls.Add(this._OkButton);
            this.Controls.Add(this._SavePasswordCheckBox);
            this.Controls.Add(this._GoogleLogoPictureBox);
            this.Controls.Add(this._PasswordTextBox);
            this.Controls.Add(this._UsernameTextBox);
            this.Controls.Add(this._PasswordLabel);
            this.Controls.Add(this._UsernameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AccountFirstRunLoginDialog";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.AccountLoginDialog_Load);
            this.Shown += new System.EventHandler(this.AccountLoginDialog_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AccountFirstRunLoginDialog_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this._LoadingPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GoogleLogoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
