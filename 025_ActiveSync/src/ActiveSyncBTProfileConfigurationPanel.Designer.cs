using Utilities;

namespace ActiveSync
{
    partial class ActiveSyncBTProfileConfigurationPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel _TableLayoutPanel;
        private System.Windows.Forms.GroupBox _WMSettingGroupBox;
        private System.Windows.Forms.TableLayoutPanel _WMSettingTableLayoutPanel;
        private System.Windows.Forms.Button _WMSettingButton;
        private System.Windows.Forms.Label _WMSettingDescriptionLabel;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActiveSyncBTProfileConfigurationPanel));
            _TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            _WMSettingGroupBox = new System.Windows.Forms.GroupBox();
            _WMSettingTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            _WMSettingButton = new System.Windows.Forms.Button();
            _WMSettingDescriptionLabel = new System.Windows.Forms.Label();
            _TableLayoutPanel.SuspendLayout();
            _WMSettingGroupBox.SuspendLayout();
            _WMSettingTableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _TableLayoutPanel
            // 
            resources.ApplyResources(_TableLayoutPanel, "_TableLayoutPanel");
            _TableLayoutPanel.Controls.Add(_WMSettingGroupBox, 0, 0);
            _TableLayoutPanel.Name = "_TableLayoutPanel";
            // 
            // _WMSettingGroupBox
            // 
            _WMSettingGroupBox.Controls.Add(_WMSettingTableLayoutPanel);
            resources.ApplyResources(_WMSettingGroupBox, "_WMSettingGroupBox");
            _WMSettingGroupBox.Name = "_WMSettingGroupBox";
            _WMSettingGroupBox.TabStop = false;
            // 
            // _WMSettingTableLayoutPanel
            // 
            resources.ApplyResources(_WMSettingTableLayoutPanel, "_WMSettingTableLayoutPanel");
            _WMSettingTableLayoutPanel.Controls.Add(_WMSettingButton, 0, 1);
            _WMSettingTableLayoutPanel.Controls.Add(_WMSettingDescriptionLabel, 0, 0);
            _WMSettingTableLayoutPanel.Name = "_WMSettingTableLayoutPanel";
            // 
            // _WMSettingButton
            // 
            resources.ApplyResources(_WMSettingButton, "_WMSettingButton");
            _WMSettingButton.Name = "_WMSettingButton";
            _WMSettingButton.UseVisualStyleBackColor = true;
            _WMSettingButton.Click += new System.EventHandler(_WMSettingButton_Click);
            // 
            // _WMSettingDescriptionLabel
            // 
            resources.ApplyResources(_WMSettingDescriptionLabel, "_WMSettingDescriptionLabel");
            _WMSettingDescriptionLabel.Name = "_WMSettingDescriptionLabel";
            // 
            // ActiveSyncBTProfileConfigurationPanel
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            BackColor = System.Drawing.Color.White;
            Controls.Add(_TableLayoutPanel);
            Name = "ActiveSyncBTProfileConfigurationPanel";
            resources.ApplyResources(this, "$this");
            _TableLayoutPanel.ResumeLayout(false);
            _WMSettingGroupBox.ResumeLayout(false);
            _WMSettingGroupBox.PerformLayout();
            _WMSettingTableLayoutPanel.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
