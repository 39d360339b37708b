/*
 * Modal Windows Forms dialog that asks for one visibility level to apply to every album. The
 * constructor builds the controls, then swaps their designer texts for strings from StringTable.
 * On OK, the checked radio button is mapped to an ENUM_ALBUM_ACCESS value, stored in
 * privacy_apply_all_choice, and the dialog closes with DialogResult.OK. Cancel closes the dialog
 * without setting that field.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Utilities;
using Plugin;
using Microsoft.Win32;
using PicasaUtility;

namespace Google
{
    public class PicasaAlbumPrivacyApplyAllDialog : Form
    {
        /// <summary>
        /// Keeps the enum's default value until OK is clicked, so it is meaningful only after an OK
        /// result.
        /// </summary>
        public ENUM_ALBUM_ACCESS privacy_apply_all_choice;

        private IContainer components;

        public PicasaAlbumPrivacyApplyAllDialog()
        {
            this.InitializeComponent();
            // These assignments must follow InitializeComponent, or the designer's literal texts
            // would overwrite the localized strings.
            this.Text = StringTable.Google_PicasaAlbumPrivacyDialog_StartButton;
            this.label_ApplyAll.Text = StringTable.Google_PicasaAlbumPrivacyDialog_ApplyAll;
            this._radioButton_Public.Text = StringTable.Google_PicasaAlbumPrivacyDialog_Public;
            this._radioButton_Unlisted.Text = StringTable.Google_PicasaAlbumPrivacyDialog_Unlisted;
            this._radioButton_SignInRequestToView.Text = StringTable.Google_PicasaAlbumPrivacyDialog_SignInRequestToView;
            this._OKButton.Text = StringTable.Android_AndroidProfileManager_OK;
            this._CancelButton.Text = StringTable.Android_AndroidProfileManager_Cancel;
        }

        private Label label_ApplyAll;

        private RadioButton _radioButton_SignInRequestToView;

        private RadioButton _radioButton_Unlisted;

        private RadioButton _radioButton_Public;

        public Button _OKButton;

        public Button _CancelButton;

        private void _OKButton_Click(object sender, EventArgs e)
        {
                // The three buttons share the form as their container, so at most one is checked.
                // Public starts checked, so OK normally picks a value.
                if (this._radioButton_Public.Checked)
                {
                    this.privacy_apply_all_choice = PicasaUtility.ENUM_ALBUM_ACCESS.ENUM_ALBUM_ACCESS_PUBLIC;
                }
                else if (this._radioButton_Unlisted.Checked)
                {
                    this.privacy_apply_all_choice = PicasaUtility.ENUM_ALBUM_ACCESS.ENUM_ALBUM_ACCESS_UNLISTED;
                }
                else if (this._radioButton_SignInRequestToView.Checked)
                {
                    this.privacy_apply_all_choice = PicasaUtility.ENUM_ALBUM_ACCESS.ENUM_ALBUM_ACCESS_PRIVATE;
                }
                // Setting the result before Close makes ShowDialog return OK.
                this.DialogResult = DialogResult.OK;
                this.Close();
        }

        private void _CancelButton_Click(object sender, EventArgs e)
        {
            // A modal form closed with no result set makes ShowDialog return Cancel.
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit Dispose, not during finalization.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PicasaAlbumPrivacyApplyAllDialog));
            this.label_ApplyAll = new System.Windows.Forms.Label();
            this._radioButton_SignInRequestToView = new System.Windows.Forms.RadioButton();
            this._radioButton_Unlisted = new System.Windows.Forms.RadioButton();
            this._radioButton_Public = new System.Windows.Forms.RadioButton();
            this._OKButton = new System.Windows.Forms.Button();
            this._CancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_ApplyAll
            // 
            this.label_ApplyAll.BackColor = System.Drawing.Color.Transparent;
            this.label_ApplyAll.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.label_ApplyAll.Location = new System.Drawing.Point(12, 9);
            this.label_ApplyAll.Name = "label_ApplyAll";
            this.label_ApplyAll.Size = new System.Drawing.Size(330, 43);
            this.label_ApplyAll.TabIndex = 0;
            this.label_ApplyAll.Text = "Set All Album Visibility As ...";
            this.label_ApplyAll.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _radioButton_SignInRequestToView
            // 
            this._radioButton_SignInRequestToView.AutoSize = true;
            this._radioButton_SignInRequestToView.Font = new System.Drawing.Font("Segoe UI", 10F);
            this._radioButton_SignInRequestToView.Location = new System.Drawing.Point(48, 96);
            this._radioButton_SignInRequestToView.Name = "_radioButton_SignInRequestToView";
            this._radioButton_SignInRequestToView.Size = new System.Drawing.Size(168, 23);
            this._radioButton_SignInRequestToView.TabIndex = 1;
            this._radioButton_SignInRequestToView.Text = "Sign-in request to view";
            this._radioButton_SignInRequestToView.UseVisualStyleBackColor = true;
            // 
            // _radioButton_Unlisted
            // 
            this._radioButton_Unlisted.AutoSize = true;
            this._radioButton_Unlisted.Font = new System.Drawing.Font("Segoe UI", 10F);
            this._radioButton_Unlisted.Location = new System.Drawing.Point(48, 72);
            this._radioButton_Unlisted.Name = "_radioButton_Unlisted";
            this._radioButton_Unlisted.Size = new System.Drawing.Size(77, 23);
            this._radioButton_Unlisted.TabIndex = 2;
            this._radioButton_Unlisted.Text = "Unlisted";
            this._radioButton_Unlisted.UseVisualStyleBackColor = true;
            // 
            // _radioButton_Public
            // 
            this._radioButton_Public.AutoSize = true;
            this._radioButton_Public.Checked = true;
            this._radioButton_Public.Font = new System.Drawing.Font("Segoe UI", 10F);
            this._radioButton_Public.Location = new System.Drawing.Point(48, 48);
            this._radioButton_Public.Name = "_radioButton_Public";
            this._radioButton_Public.Size = new System.Drawing.Size(63, 23);
            this._radioButton_Public.TabIndex = 3;
            this._radioButton_Public.TabStop = true;
            this._radioButton_Public.Text = "Public";
            this._radioButton_Public.UseVisualStyleBackColor = true;
            // 
            // _OKButton
            // 
            this._OKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._OKButton.Font = new System.Drawing.Font("Segoe UI", 9F);
            this._OKButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._OKButton.Location = new System.Drawing.Point(129, 128);
            this._OKButton.Name = "_OKButton";
            this._OKButton.Size = new System.Drawing.Size(105, 26);
            this._OKButton.TabIndex = 4;
            this._OKButton.Text = "OK";
            this._OKButton.UseVisualStyleBackColor = true;
            this._OKButton.Click += new System.EventHandler(this._OKButton_Click);
            // 
            // _CancelButton
            // 
            this._CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._CancelButton.Font = new System.Drawing.Font("Segoe UI", 9F);
            this._CancelButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._CancelButton.Location = new System.Drawing.Point(240, 128);
            this._CancelButton.Name = "_CancelButton";
            this._CancelButton.Size = new System.Drawing.Size(105, 26);
            this._CancelButton.TabIndex = 5;
            this._CancelButton.Text = "Cancel";
            this._CancelButton.UseVisualStyleBackColor = true;
            this._CancelButton.Click += new System.EventHandler(this._CancelButton_Click);
            // 
            // PicasaAlbumPrivacyApplyAllDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.ClientSize = new System.Drawing.Size(354, 163);
            this.Controls.Add(this._CancelButton);
            this.Controls.Add(this._OKButton);
            this.Controls.Add(this._radioButton_Public);
            this.Controls.Add(this._radioButton_Unlisted);
            this.Controls.Add(this._radioButton_SignInRequestToView);
            this.Controls.Add(this.label_ApplyAll);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PicasaAlbumPrivacyApplyAllDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Picasa Album Visibility Apply All";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
