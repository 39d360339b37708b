// Stand-in for the Windows drive list as the USB drive plug-in reads it (System.IO.DriveInfo).
// This machine has no USB host that Mono could ask: Mono lists mount points, calls none of them
// removable, and its WMI throws NotImplementedException. Built into USBDrive.dll only, where it
// takes the place of the framework's DriveInfo (warning CS0436), it lists as removable drives,
// each ready while its folder exists:
//   - the folders named in EVRELIN_USB_DRIVES (separated by the path separator, ':' here),
//   - the mount points of loop-mounted images that are mounted read-write (/proc/mounts).
// A drive's name is its folder with a closing separator, as a drive root ("E:\") has one; its
// volume label is the folder's name.
using System.Collections.Generic;
using System.Linq;

namespace System.IO
{
    internal sealed class DriveInfo
    {
        private readonly string root;

        public DriveInfo(string driveName)
        {
            root = driveName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? driveName : driveName + Path.DirectorySeparatorChar;
        }

        public static DriveInfo[] GetDrives()
        {
            List<string> folders = new List<string>();
            string setting = Environment.GetEnvironmentVariable("EVRELIN_USB_DRIVES");
            if (!String.IsNullOrEmpty(setting))
            {
                folders.AddRange(setting.Split(new char[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries));
            }
            if (File.Exists("/proc/mounts"))
            {
                foreach (string line in File.ReadAllLines("/proc/mounts"))
                {
                    string[] fields = line.Split(' ');
                    if (fields.Length > 3 && fields[0].StartsWith("/dev/loop") && fields[3].Split(',').Contains("rw"))
                    {
                        // Spaces in a mount point are written as \040.
                        folders.Add(fields[1].Replace("\\040", " "));
                    }
                }
            }
            return folders.Select(folder => new DriveInfo(folder)).ToArray();
        }

        public string Name
        {
            get { return root; }
        }

        public DriveType DriveType
        {
            get { return DriveType.Removable; }
        }

        public bool IsReady
        {
            get { return Directory.Exists(root); }
        }

        public string VolumeLabel
        {
            get { return Path.GetFileName(root.TrimEnd(Path.DirectorySeparatorChar)); }
        }

        public override string ToString()
        {
            return root;
        }
    }
}
