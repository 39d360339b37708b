using System;
using System.Windows.Forms;
using Utilities;

namespace ActiveSync
{
    partial class ActiveSyncProfileConfigurationPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        private System.Windows.Forms.GroupBox _WMSettingGroupBox;
        private System.Windows.Forms.Label _WMSettingDescriptionLabel;
        private System.Windows.Forms.Button _WMSettingButton;
        private System.Windows.Forms.GroupBox _WiFiGroupBox;
        private System.Windows.Forms.Button _DisconnectButton;
        private System.Windows.Forms.Label _WiFiDescriptionLabel;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActiveSyncProfileConfigurationPanel));
            _WMSettingGroupBox = new System.Windows.Forms.GroupBox();
            _WMSettingButton = new System.Windows.Forms.Button();
            _WMSettingDescriptionLabel = new System.Windows.Forms.Label();
            _WiFiGroupBox = new System.Windows.Forms.GroupBox();
            _WiFiDescriptionLabel = new System.Windows.Forms.Label();
            _DisconnectButton = new System.Windows.Forms.Button();
            _WMSettingGroupBox.SuspendLayout();
            _WiFiGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // _WMSettingGroupBox
            // 
            _WMSettingGroupBox.AccessibleDescription = null;
            _WMSettingGroupBox.AccessibleName = null;
            resources.ApplyResources(_WMSettingGroupBox, "_WMSettingGroupBox");
            _WMSettingGroupBox.BackgroundImage = null;
            _WMSettingGroupBox.Controls.Add(_WMSettingButton);
            _WMSettingGroupBox.Controls.Add(_WMSettingDescriptionLabel);
            _WMSettingGroupBox.Name = "_WMSettingGroupBox";
            _WMSettingGroupBox.TabStop = false;
            // 
            // _WMSettingButton
            // 
            _WMSettingButton.AccessibleDescription = null;
            _WMSettingButton.AccessibleName = null;
            resources.ApplyResources(_WMSettingButton, "_WMSettingButton");
            _WMSettingButton.BackgroundImage = null;
            _WMSettingButton.Name = "_WMSettingButton";
            _WMSettingButton.UseVisualStyleBackColor = true;
            _WMSettingButton.Click += new System.EventHandler(_WMSettingButton_Click);
            // 
            // _WMSettingDescriptionLabel
            // 
            _WMSettingDescriptionLabel.AccessibleDescription = null;
            _WMSettingDescriptionLabel.AccessibleName = null;
            resources.ApplyResources(_WMSettingDescriptionLabel, "_WMSettingDescriptionLabel");
            _WMSettingDescriptionLabel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            _WMSettingDescriptionLabel.Name = "_WMSettingDescriptionLabel";
            // 
            // _WiFiGroupBox
            // 
            _WiFiGroupBox.AccessibleDescription = null;
            _WiFiGroupBox.AccessibleName = null;
            resources.ApplyResources(_WiFiGroupBox, "_WiFiGroupBox");
            _WiFiGroupBox.BackgroundImage = null;
            _WiFiGroupBox.Controls.Add(_WiFiDescriptionLabel);
            _WiFiGroupBox.Controls.Add(_DisconnectButton);
            _WiFiGroupBox.Name = "_WiFiGroupBox";
            _WiFiGroupBox.TabStop = false;
            // 
            // _WiFiDescriptionLabel
            // 
            _WiFiDescriptionLabel.AccessibleDescription = null;
            _WiFiDescriptionLabel.AccessibleName = null;
            resources.ApplyResources(_WiFiDescriptionLabel, "_WiFiDescriptionLabel");
            _WiFiDescriptionLabel.Font = null;
            _WiFiDescriptionLabel.Name = "_WiFiDescriptionLabel";
            // 
            // _DisconnectButton
            // 
            _DisconnectButton.AccessibleDescription = null;
            _DisconnectButton.AccessibleName = null;
            resources.ApplyResources(_DisconnectButton, "_DisconnectButton");
            _DisconnectButton.BackgroundImage = null;
            _DisconnectButton.Font = null;
            _DisconnectButton.Name = "_DisconnectButton";
            _DisconnectButton.UseVisualStyleBackColor = true;
            _DisconnectButton.Click += new System.EventHandler(_DisconnectButton_Click);
            // 
            // ActiveSyncProfileConfigurationPanel
            // 
            AccessibleDescription = null;
            AccessibleName = null;
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            BackColor = System.Drawing.Color.White;
            BackgroundImage = null;
            Controls.Add(_WiFiGroupBox);
            Controls.Add(_WMSettingGroupBox);
            Font = null;
            Name = "ActiveSyncProfileConfigurationPanel";
            _WMSettingGroupBox.ResumeLayout(false);
            _WMSettingGroupBox.PerformLayout();
            _WiFiGroupBox.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
