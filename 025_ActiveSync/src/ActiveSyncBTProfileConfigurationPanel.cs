using System;
using System.Windows.Forms;
using System.Diagnostics;
using Utilities;
using System.Drawing;

namespace ActiveSync
{
    /// <summary>
    /// Provide a configuration panel for editing a ProfileUI object used for ActiveSync
    /// </summary>
    /// <remarks>
    /// This panel is used to ask the user to launch the ActiveSync
    /// </remarks>
    public partial class ActiveSyncBTProfileConfigurationPanel: Plugin.ProfileConfigurationPanel
    {
        public event EventHandler ConfigurationSaved;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ActiveSyncBTProfileConfigurationPanel()
        {
            InitializeComponent();

            // Major version 5 is the XP family. On every other version, older or newer, the label
            // and button keep their designer resource text.
            if (System.Environment.OSVersion.Version.Major == 5)  // XP
            {
                _WMSettingDescriptionLabel.Text = @"Synchronization through Bluetooth is Alririo enhanced feature integrated with ActiveSync. Click settings button to set up your preference in ActiveSync.";
                _WMSettingButton.Text = @"Launch ActiveSync";
            }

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
            // This panel holds nothing to persist, so saving always succeeds.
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
                // A 64-bit process, or a 32-bit one under WOW64 (PROCESSOR_ARCHITEW6432 is set),
                // means 64-bit Windows, where the 32-bit ActiveSync sits under ProgramFiles(x86).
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
                // A missing executable or failed launch is shown to the user instead of escaping
                // the click handler.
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
                // Outside the XP family, the settings window comes from wmdc.exe under
                // %windir%\WindowsMobile, with the same error handling.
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

    }

}
