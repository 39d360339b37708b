// The drive list of the USB drive plug-in's DriveInfo (DriveInfo.cs), built into USBDrive.dll: the
// removable drives are
//   - the folders named in EVRELIN_USB_DRIVES (separated by the path separator, ':' here),
//   - the mount points of loop-mounted images that are mounted read-write (/proc/mounts).
using System.Collections.Generic;
using System.Linq;

namespace System.IO
{
    internal sealed partial class DriveInfo
    {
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
    }
}
