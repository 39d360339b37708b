/*
 * Displays a pairing prompt. The constructor fills in the device name and passkey, picks a
 * peer-type picture and, for phones, swaps in a mobile-device warning. InitializeComponent must
 * run first, because it creates every control the constructor writes to. DPI scaling is applied
 * last, after all content is set. The Cancel button and the Escape key both close the dialog with
 * DialogResult.Cancel.
 */
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Utilities;

namespace ADDP
{
    public class ADDPPairingDialog : Form
    {
        private IContainer components;
        private System.Windows.Forms.Button _CancelButton;
        private System.Windows.Forms.Label _NotifyTextLabel;
        private System.Windows.Forms.Label _PassKeyLabel;
        private System.Windows.Forms.Label _PassLabel;
        private System.Windows.Forms.Label _DeviceNameLabel;
        private System.Windows.Forms.PictureBox _PeerPictureBox;
        private System.Windows.Forms.ImageList _PeerImageList;
        private System.Windows.Forms.Panel _WarningPanel;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label _WarningLabel;

        public ADDPPairingDialog(string deviceName, string passKey, Plugin.PeerType peerType)
        {
            this.InitializeComponent();

            this._DeviceNameLabel.Text = deviceName;
            this._PassKeyLabel.Text = passKey;

            // Set before any image is added, so every stored picture is held at 64 pixels scaled
            // for the current screen DPI.
            this._PeerImageList.ImageSize = new Size(Utilities.DPIUtilities.ScaleX(64), Utilities.DPIUtilities.ScaleY(64));

            this._PeerImageList.Images.Add(Images_DPI96.PeerType_Image_L_N_001);
            this._PeerImageList.Images.Add(Images_DPI96.PeerType_Image_L_N_002);
            this._PeerImageList.Images.Add(Images_DPI96.PeerType_Image_L_N_003);
            this._PeerImageList.Images.Add(Images_DPI96.PeerType_Image_L_N_004);
            this._PeerImageList.Images.Add(Images_DPI96.PeerType_Image_L_N_005);
            this._PeerImageList.Images.Add(Images_DPI96.PeerType_Image_L_N_006);
            this._PeerImageList.Images.Add(Images_DPI96.PeerType_Image_L_N_007);
            this._PeerImageList.Images.Add(Images_DPI96.PeerType_Image_L_N_008);
            this._PeerImageList.Images.Add(Images_DPI96.PeerType_Image_L_N_009);

            // Peer-type values are 1-based against the nine images added above. A value of 1 shows
            // the first image and 9 shows the last, so the value must lie between 1 and 9.
            this._PeerPictureBox.Image = this._PeerImageList.Images[(int)peerType - 1];

            // Other peer types keep the warning text loaded from the form's resources.
            if (peerType == Plugin.PeerType.PeerType_iPhone || peerType == Plugin.PeerType.PeerType_Android)
            {
                this._WarningLabel.Text = StringTable.ADDP_ADDPPairingDialog_MobileDeviceNotification;
            }

            DPIUtilities.ScaleControl(this);
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns _PeerImageList, so disposing it also releases the peer
            // images.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADDP.ADDPPairingDialog));
            this._CancelButton = new System.Windows.Forms.Button();
            this._NotifyTextLabel = new System.Windows.Forms.Label();
            this._PassKeyLabel = new System.Windows.Forms.Label();
            this._PassLabel = new System.Windows.Forms.Label();
            this._DeviceNameLabel = new System.Windows.Forms.Label();
            this._PeerImageList = new System.Windows.Forms.ImageList(this.components);
            this._WarningPanel = new System.Windows.Forms.Panel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this._WarningLabel = new System.Windows.Forms.Label();
            this._PeerPictureBox = new System.Windows.Forms.PictureBox();
            this._WarningPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._PeerPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _CancelButton
            // 
            this._CancelButton.AccessibleDescription = null;
            this._CancelButton.AccessibleName = null;
            resources.ApplyResources(this._CancelButton, "_CancelButton");
            this._CancelButton.BackgroundImage = null;
            this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._CancelButton.Name = "_CancelButton";
            this._CancelButton.UseVisualStyleBackColor = true;
            // 
            // _NotifyTextLabel
            // 
            this._NotifyTextLabel.AccessibleDescription = null;
            this._NotifyTextLabel.AccessibleName = null;
            resources.ApplyResources(this._NotifyTextLabel, "_NotifyTextLabel");
            this._NotifyTextLabel.Name = "_NotifyTextLabel";
            // 
            // _PassKeyLabel
            // 
            this._PassKeyLabel.AccessibleDescription = null;
            this._PassKeyLabel.AccessibleName = null;
            resources.ApplyResources(this._PassKeyLabel, "_PassKeyLabel");
            this._PassKeyLabel.Name = "_PassKeyLabel";
            // 
            // _PassLabel
            // 
            this._PassLabel.AccessibleDescription = null;
            this._PassLabel.AccessibleName = null;
            resources.ApplyResources(this._PassLabel, "_PassLabel");
            this._PassLabel.Name = "_PassLabel";
            // 
            // _DeviceNameLabel
            // 
            this._DeviceNameLabel.AccessibleDescription = null;
            this._DeviceNameLabel.AccessibleName = null;
            resources.ApplyResources(this._DeviceNameLabel, "_DeviceNameLabel");
            this._DeviceNameLabel.Name = "_DeviceNameLabel";
            // 
            // _PeerImageList
            // 
            this._PeerImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this._PeerImageList, "_PeerImageList");
            this._PeerImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // _WarningPanel
            // 
            this._WarningPanel.AccessibleDescription = null;
            this._WarningPanel.AccessibleName = null;
            resources.ApplyResources(this._WarningPanel, "_WarningPanel");
            this._WarningPanel.BackgroundImage = null;
            this._WarningPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._WarningPanel.Controls.Add(this.pictureBox2);
            this._WarningPanel.Controls.Add(this._WarningLabel);
            this._WarningPanel.Font = null;
            this._WarningPanel.Name = "_WarningPanel";
            // 
            // pictureBox2
            // 
            this.pictureBox2.AccessibleDescription = null;
            this.pictureBox2.AccessibleName = null;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.BackgroundImage = null;
            this.pictureBox2.Font = null;
            this.pictureBox2.Image = global::ADDP.Images_DPI96.Warning;
            this.pictureBox2.ImageLocation = null;
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // _WarningLabel
            // 
            this._WarningLabel.AccessibleDescription = null;
            this._WarningLabel.AccessibleName = null;
            resources.ApplyResources(this._WarningLabel, "_WarningLabel");
            this._WarningLabel.Name = "_WarningLabel";
            // 
            // _PeerPictureBox
            // 
            this._PeerPictureBox.AccessibleDescription = null;
            this._PeerPictureBox.AccessibleName = null;
            resources.ApplyResources(this._PeerPictureBox, "_PeerPictureBox");
            this._PeerPictureBox.BackgroundImage = null;
            this._PeerPictureBox.Font = null;
            this._PeerPictureBox.ImageLocation = null;
            this._PeerPictureBox.Name = "_PeerPictureBox";
            this._PeerPictureBox.TabStop = false;
            // 
            // ADDPPairingDialog
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.BackgroundImage = null;
            this.CancelButton = this._CancelButton;
            this.Controls.Add(this._WarningPanel);
            this.Controls.Add(this._CancelButton);
            this.Controls.Add(this._NotifyTextLabel);
            this.Controls.Add(this._PassKeyLabel);
            this.Controls.Add(this._PassLabel);
            this.Controls.Add(this._DeviceNameLabel);
            this.Controls.Add(this._PeerPictureBox);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ADDPPairingDialog";
            this._WarningPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._PeerPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
