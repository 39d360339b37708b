using System;
using System.Diagnostics;
using Utilities;
using System.Windows.Forms;

namespace ActiveSync
{
	/// <summary>
	/// Provide a configuration panel for editing a ProfileUI object used for ActiveSync
	/// </summary>
    /// <remarks>
    /// This panel is used to ask the user to launch the ActiveSync
    /// </remarks>
    public partial class ActiveSyncProfileConfigurationPanel : Plugin.ProfileConfigurationPanel
    {
        public event EventHandler ClientPipeHelper;
        public event EventHandler ConfigurationSaved;

        // The owner of this panel
        private ActiveSyncProfileUI _ProfileUI = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ActiveSyncProfileConfigurationPanel(ActiveSyncProfileUI profileUI)
        {
            InitializeComponent();

            // Must be set before the status check and the notification below, which both read it.
            _ProfileUI = profileUI;

            if (System.Environment.OSVersion.Version.Major == 5)  // XP
            {
                _WMSettingDescriptionLabel.Text = StringTable.ActiveSync_ActiveSyncProfileConfigurationPanel_ActiveSync;
                _WMSettingButton.Text = StringTable.ActiveSync_ActiveSyncProfileConfigurationPanel_LaunchActiveSync;
            }

            // Enabled only if the status is CONNECTED at construction. Nothing here updates it
            // afterwards; owners reach it through DisconnectButton.
            _DisconnectButton.Enabled = _ProfileUI.Status == ConnectionStatus.CONNECTED;

            // Adjust UI for high DPI setting
            DPIUtilities.ScaleControl(this);

            // Raise the event to notify that a configuration panel has been created
            ActiveSyncProfileUIManager mgr = ActiveSyncProfileUIManager.GetInstance();
            // Raised last, so subscribers get the panel with texts, button state and DPI scaling
            // in place. GetInstance may first build the manager and open the profile store.
            mgr.ConfigurationPanelCreated(profileUI.DeviceID, this);
        }

        /// <summary>
        /// Save the modified configuration.
        /// </summary>
        /// <returns>
        /// True if the entered configuration is saved successfully.
        /// </returns>
        /// <remarks>
        /// This function is supposed to be computing time expensive.
        /// Make sure UI would not be lock during this period.
        /// </remarks>
        override public bool Save()
        {
            return true;
        }

        /// <summary>
        /// When Program WM Setting buttonis clicked, open ActiveSync Setting related application
        /// </summary>
        void _WMSettingButton_Click(object sender, EventArgs e)
        {
            if (System.Environment.OSVersion.Version.Major == 5)  // XP
            {
                String arch = null;
                if ((8 == IntPtr.Size)
                    || (!String.IsNullOrEmpty(
                        Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    arch = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    arch = Environment.GetEnvironmentVariable("ProgramFiles");
                }
                try
                {
                    Process.Start(arch + "\\Microsoft ActiveSync\\wcesmgr.exe", "/show");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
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

        /// <summary>
        /// When Disconnected button is clicked, raise the event to notify that a session should be disconnected
        /// </summary>
        void _DisconnectButton_Click(object sender, EventArgs e)
        {
            // With no subscriber the click does nothing. The disconnect itself is left to the
            // handler, which receives the owning ProfileUI.
            if (ClientPipeHelper != null)
            {
                ClientPipeHelperEventArgs args = new ClientPipeHelperEventArgs(_ProfileUI);
                ClientPipeHelper(this, args);
            }
        }

        /// <summary>
        /// Exposed so owners can change the button's state after construction.
        /// </summary>
        public System.Windows.Forms.Button DisconnectButton { get { return _DisconnectButton; } }
    }
}
