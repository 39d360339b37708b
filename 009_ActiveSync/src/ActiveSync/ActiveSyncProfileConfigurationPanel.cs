/*
 * Builds the ActiveSync settings panel for one profile: one button opens the desktop sync manager,
 * and the other asks a local service over a named pipe to stop the phone's TCP link. The
 * Disconnect button starts enabled only when the profile's status is CONNECTED. After that, the
 * profile sets it through the DisconnectButton property as peer and Wi-Fi changes arrive.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Plugin;
using ADDP;
using UIControls;
using Utilities;

namespace ActiveSync
{
    public class ActiveSyncProfileConfigurationPanel : ProfileConfigurationPanel
    {
        private ActiveSyncProfile _Profile;

        private System.ComponentModel.IContainer components;
        private GroupBox _WMSettingGroupBox;
        private Label _WMSettingDescriptionLabel;
        private Button _WMSettingButton;
        private GroupBox _WiFiGroupBox;
        private Button _DisconnectButton;
        private Label _WiFiDescriptionLabel;

        public event EventHandler ConfigurationSaved;

        public ActiveSyncProfileConfigurationPanel(ActiveSyncProfile profile)
        {
            InitializeComponent();

            _Profile = profile;

            // On Windows major version 5, the label and button get their ActiveSync texts; later
            // versions keep the texts from the resources.
            if (Environment.OSVersion.Version.Major == 5)
            {
                _WMSettingDescriptionLabel.Text = StringTable.ActiveSync_ActiveSyncProfileConfigurationPanel_ActiveSync;
                _WMSettingButton.Text = StringTable.ActiveSync_ActiveSyncProfileConfigurationPanel_LaunchActiveSync;
            }
            _DisconnectButton.Enabled = _Profile.Status == ConnectionStatus.CONNECTED;

            DPIUtilities.ScaleControl(this);
        }

        /// <summary>
        /// Nothing on this panel is edited, so saving always reports success.
        /// </summary>
        public override bool Save()
        {
            return true;
        }

        public Button DisconnectButton
        {
            get { return _DisconnectButton; }
        }

        private void _WMSettingButton_Click(object sender, EventArgs e)
        {
            if (Environment.OSVersion.Version.Major == 5)
            {
                string path = null;
                // A 64-bit process, or a 32-bit process under WOW64 where PROCESSOR_ARCHITEW6432
                // is set, looks in ProgramFiles(x86), the 32-bit Program Files folder on 64-bit
                // Windows.
                if (IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                    path = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                else
                    path = Environment.GetEnvironmentVariable("ProgramFiles");
                try
                {
                    Process.Start(path + "\\Microsoft ActiveSync\\wcesmgr.exe", "/show");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                // Later versions start wmdc.exe under the Windows folder; a failure to start
                // either program is shown in a message box.
                try
                {
                    Process.Start(Environment.GetEnvironmentVariable("windir") + "\\WindowsMobile\\wmdc.exe", "/show");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void _DisconnectButton_Click(object sender, EventArgs e)
        {
            // Opens the local control pipe; if no server holds it, only a log line is written.
            NamedClientPipe pipe = new NamedClientPipe();
            pipe.PipeName = "\\\\.\\Pipe\\TCP_CONN_CTRL";
            pipe.Connect();

            if (pipe.Connected)
            {
                try
                {
                    pipe.SendMessage("StopTcp " + ((ADDPPeer)_Profile.Peer).Ip + '\0');
                }
                catch (Exception ex)
                {
                    ErrorDialog.Show(StringTable.ActiveSync_ActiveSyncProfileManager_InitDriverFail, StringTable.ActiveSync_ActiveSyncProfileManager_Warning, ErrorIcon.Warning);
                    Log.WriteLog("ActiveSync", Level.Error, "Send pipe disconnect message error:" + ex.Message);
                }

                Log.WriteLog("ActiveSync", Level.Error, "Send pipe disconnect message success");       
            }
            else
            {
                Log.WriteLog("ActiveSync", Level.Error, "Can't connect pipe, do not send message");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout: sizes, positions and texts come from the resources through
        /// ApplyResources, with layout suspended until all controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActiveSyncProfileConfigurationPanel));
            _WMSettingGroupBox = new GroupBox();
            _WMSettingButton = new Button();
            _WMSettingDescriptionLabel = new Label();
            _WiFiGroupBox = new GroupBox();
            _WiFiDescriptionLabel = new Label();
            _DisconnectButton = new Button();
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
            _WMSettingButton.Click += new EventHandler(_WMSettingButton_Click);
            // 
            // _WMSettingDescriptionLabel
            // 
            _WMSettingDescriptionLabel.AccessibleDescription = null;
            _WMSettingDescriptionLabel.AccessibleName = null;
            resources.ApplyResources(_WMSettingDescriptionLabel, "_WMSettingDescriptionLabel");
            _WMSettingDescriptionLabel.FlatStyle = FlatStyle.Flat;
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
            _DisconnectButton.Click += new EventHandler(_DisconnectButton_Click);
            // 
            // ActiveSyncProfileConfigurationPanel
            // 
            AccessibleDescription = null;
            AccessibleName = null;
            AutoScaleMode = AutoScaleMode.None;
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
    }
}
