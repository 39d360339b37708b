// Stand-in for OpenNETCF.Desktop.Communication's RAPI, the desktop's link to a Windows Mobile phone
// over ActiveSync. The phone is the folder named by the environment variable RAPI_DEVICE_FOLDER:
// it is present while that folder exists, its files are the folder's files (a device path
// "\Program Files\x" is <folder>/Program Files/x), and its registry is the Mono registry of the
// programs started on it: they run as processes of this machine in the phone's root folder, which
// is also their home folder, so their registry is kept in <folder>/.mono/registry.
using System;
using System.Diagnostics;
using System.IO;

namespace OpenNETCF.Desktop.Communication
{
    public delegate void ActiveHandler();
    public delegate void InactiveHandler();
    public delegate void ErrorHandler();
    public delegate void TerminatedHandler();
    public delegate void DisconnectHandler();
    public delegate void ListenHandler();
    public delegate void AnswerHandler();
    public delegate void RAPIConnectedHandler();

    public enum SystemFolders
    {
        Programs = 2,
        Personal = 5,
        Startup = 7,
        Recent = 8,
        StartMenu = 11,
        Desktop = 16,
        Fonts = 20,
        Favorites = 22,
        ProgramFiles = 38,
    }

    /// <summary>The ActiveSync connection's events; the folder stand-in raises none of them.</summary>
    public class ActiveSync
    {
        public event ActiveHandler Active;
        public event InactiveHandler Inactive;
        public event ErrorHandler Error;
        public event TerminatedHandler Terminated;
        public event DisconnectHandler Disconnect;
        public event ListenHandler Listen;
        public event AnswerHandler Answer;
    }

    public class RAPI : IDisposable
    {
        private readonly ActiveSync activeSync = new ActiveSync();

        public event RAPIConnectedHandler RAPIConnected;
        public event RAPIConnectedHandler RAPIDisconnected;

        public ActiveSync ActiveSync { get { return activeSync; } }

        public bool Connected { get; private set; }

        /// <summary>The phone's folder, or null when none is named.</summary>
        private static string DeviceFolder
        {
            get { return Environment.GetEnvironmentVariable("RAPI_DEVICE_FOLDER"); }
        }

        public bool DevicePresent
        {
            get { return !string.IsNullOrEmpty(DeviceFolder) && Directory.Exists(DeviceFolder); }
        }

        public void Connect(bool waitForDevice)
        {
            if (!DevicePresent)
            {
                throw new RAPIException("No device is connected");
            }
            Connected = true;
            if (RAPIConnected != null)
            {
                RAPIConnected();
            }
        }

        public void Disconnect()
        {
            Connected = false;
            if (RAPIDisconnected != null)
            {
                RAPIDisconnected();
            }
        }

        /// <summary>The file of this machine that stands for a path on the phone.</summary>
        private string LocalPath(string devicePath)
        {
            if (!Connected)
            {
                throw new RAPIException("Not connected to a device");
            }
            return Path.Combine(DeviceFolder, devicePath.Replace('\\', '/').TrimStart('/'));
        }

        public void CopyFileToDevice(string localFileName, string remoteFileName, bool overwrite)
        {
            File.Copy(localFileName, LocalPath(remoteFileName), overwrite);
        }

        public string GetDeviceSystemFolderPath(SystemFolders folder)
        {
            return folder == SystemFolders.ProgramFiles ? "\\Program Files" : "\\Windows\\" + folder;
        }

        /// <summary>Starts the phone's program with the arguments, and does not wait for it.</summary>
        public void CreateProcess(string applicationName, string commandLine)
        {
            string program = LocalPath(applicationName);
            if (!File.Exists(program))
            {
                throw new RAPIException("Could not create the process " + applicationName);
            }
            ProcessStartInfo start = new ProcessStartInfo(program, commandLine);
            start.UseShellExecute = false;
            start.WorkingDirectory = DeviceFolder;
            start.EnvironmentVariables["HOME"] = DeviceFolder;
            Process.Start(start).Dispose();
        }

        public void Dispose()
        {
            Disconnect();
        }
    }

    public class RAPIException : Exception
    {
        public RAPIException(string message) : base(message) { }
    }
}
