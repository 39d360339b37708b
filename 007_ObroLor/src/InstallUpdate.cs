using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using UIControls;
using Utilities;

namespace ObroLor
{
    /// <summary>
    /// The install window that the main program starts (as its launcher copy) when an update is
    /// ready: it waits for the main program to exit, unzips the update into the product's folder,
    /// records the installed version and starts the main program again.
    /// </summary>
    public class InstallUpdate : Form
    {
        // The installed version of a product is the DisplayVersion of its uninstall entry.
        private const string UninstallKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{";

        private readonly string _product;
        private readonly string _zipPath;
        private readonly string _productPath;
        private readonly string _callerExe;
        private Label _MessageLabel;
        private ProgressBar _ProgressBar;

        public InstallUpdate(string product, string zipPath, string productPath, string callerExe)
        {
            _product = product;
            _zipPath = zipPath;
            _productPath = productPath;
            _callerExe = callerExe;
            InitializeComponent();
            Text = product + " Live Update";
            Icon = product == "AlririoPIM" ? Images_Icon.AlririoPIMIcon : Images_Icon.EvreLinIcon;
            Shown += new EventHandler(InstallUpdate_Shown);
        }

        private void InitializeComponent()
        {
            _MessageLabel = new Label();
            _ProgressBar = new ProgressBar();
            SuspendLayout();
            _MessageLabel.Location = new Point(12, 15);
            _MessageLabel.Size = new Size(360, 20);
            _MessageLabel.Text = "Installing the update, please wait...";
            _ProgressBar.Location = new Point(12, 45);
            _ProgressBar.Size = new Size(360, 20);
            _ProgressBar.Style = ProgressBarStyle.Marquee;
            ClientSize = new Size(384, 80);
            Controls.Add(_MessageLabel);
            Controls.Add(_ProgressBar);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }

        private void InstallUpdate_Shown(object sender, EventArgs e)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(Install);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Installed);
            bw.RunWorkerAsync();
        }

        private void Install(object sender, DoWorkEventArgs e)
        {
            // The caller exits after starting this window; its files are replaced once it is gone.
            foreach (Process caller in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_callerExe)))
            {
                caller.WaitForExit(30000);
            }
            Log.WriteLog("ObroLor", Level.Debug, "Install " + _zipPath + " to " + Path.GetDirectoryName(_productPath));
            UnZipper.UnZipTo(_zipPath, Path.GetDirectoryName(_productPath));
            string[] update = ReadLastDownload(_product);
            Registry.SetValue(UninstallKey + update[2] + "}", "DisplayVersion", update[1]);
            Log.WriteLog("ObroLor", Level.Debug, "Installed version " + update[1] + ", start " + _callerExe);
            Process.Start(_callerExe);
        }

        private void Installed(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.WriteLog("ObroLor", Level.Error, "Install failed: " + e.Error.Message);
                ErrorDialog.ShowDialog("The update could not be installed: " + e.Error.Message, Text, ErrorIcon.Error, Icon);
            }
            Close();
        }

        /// <summary>
        /// The installed version of the product with this GUID (without braces); a product with
        /// no recorded installation is at 0.0.0.0, so that any offer is newer.
        /// </summary>
        public static string GetAppVersion(string productGuid)
        {
            return Registry.GetValue(UninstallKey + productGuid + "}", "DisplayVersion", null) as string ?? "0.0.0.0";
        }

        /// <summary>
        /// "file,productPath" when the updater has unzipped an update newer than the installed
        /// version, where file is the update to install and productPath the product's program
        /// beside the caller; "" otherwise.
        /// </summary>
        public static string CheckUpdateReadyFilePath(string product)
        {
            try
            {
                string[] update = ReadLastDownload(product);
                if (File.Exists(update[0]) && new Version(update[1]) > new Version(GetAppVersion(update[2])))
                {
                    return update[0] + "," + Path.Combine(Application.StartupPath, product + ".exe");
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("ObroLor", Level.Debug, "CheckUpdateReadyFilePath: no update ready, " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// The file, version and product GUID of the last unzipped update, from the
        /// LocalDeviceInfo.xml that Form1 keeps in the product's update cache.
        /// </summary>
        private static string[] ReadLastDownload(string product)
        {
            XmlDocument info = new XmlDocument();
            info.Load(SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_COMMON_APPDATA) + @"\Alririo\" + product + @"\" + product + @"LiveUpdate\LocalDeviceInfo.xml");
            XmlDocument node = new XmlDocument();
            node.LoadXml(info.SelectSingleNode("/EvreLinUpdateInfo/LastDownloadingNodeText").InnerText);
            return new string[]
            {
                info.SelectSingleNode("/EvreLinUpdateInfo/LastDownloadFilePath").InnerText,
                info.SelectSingleNode("/EvreLinUpdateInfo/LastDownloadFileVersion").InnerText,
                node.DocumentElement.Attributes["GUID"].Value.Trim('{', '}'),
            };
        }
    }
}
