// Stand-in for Dolinay's DriveDetector (third-party), which tells of the drives that Windows
// mounts and removes through the device-change messages of a hidden window. Here it compares the
// ready drives of the drive list (DriveInfo.cs, the USB host stand-in) once a second on a Windows
// Forms timer, so that its events come on the thread that made it, as the window's messages would.
// The DriveDetectorEventHandler delegate is the plug-in's own (055's ShinyDrive.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Dolinay
{
    public class DriveDetectorEventArgs : EventArgs
    {
        /// <summary>The drive's root, as DriveInfo.Name gives it.</summary>
        public string Drive = "";
    }

    public class DriveDetector : IDisposable
    {
        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;

        private readonly Timer timer = new Timer();
        private List<string> readyDrives;

        public DriveDetector()
        {
            readyDrives = ReadyDrives();
            timer.Interval = 1000;
            timer.Tick += new EventHandler(CheckDrives);
            timer.Start();
        }

        private static List<string> ReadyDrives()
        {
            return DriveInfo.GetDrives().Where(drive => drive.IsReady).Select(drive => drive.Name).ToList();
        }

        private void CheckDrives(object sender, EventArgs e)
        {
            List<string> before = readyDrives;
            readyDrives = ReadyDrives();
            foreach (string drive in before.Except(readyDrives))
            {
                Raise(DeviceRemoved, drive);
            }
            foreach (string drive in readyDrives.Except(before))
            {
                Raise(DeviceArrived, drive);
            }
        }

        private void Raise(DriveDetectorEventHandler handler, string drive)
        {
            if (handler != null)
            {
                DriveDetectorEventArgs args = new DriveDetectorEventArgs();
                args.Drive = drive;
                handler(this, args);
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
