// Stand-in for the UsbEject library (third-party): the volumes that Windows knows, each with its
// drive letter and whether it sits on a USB device. Here the volumes are the drives of the drive
// list (DriveInfo.cs, the USB host stand-in), all of them on USB; LogicalDrive is the drive's root
// without its closing separator, as "E:" stands for "E:\".
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UsbEject.Library
{
    public class Volume
    {
        internal Volume(string logicalDrive)
        {
            LogicalDrive = logicalDrive;
        }

        public string LogicalDrive { get; private set; }

        public bool IsUsb
        {
            get { return true; }
        }
    }

    public class VolumeDeviceClass
    {
        public List<Volume> Devices
        {
            get { return DriveInfo.GetDrives().Select(drive => new Volume(drive.Name.TrimEnd(Path.DirectorySeparatorChar))).ToList(); }
        }
    }
}
