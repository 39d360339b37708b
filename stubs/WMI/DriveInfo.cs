// The drive list of DriveInfo (stubs/USBHost/DriveInfo.cs) as USBAndroid reads it to find a
// phone's storage, built into USBAndroid.dll: the removable drives are the storage that the phones
// plugged in by USB share with the PC, as the USB host's folder has them (Management.cs).
using System.Linq;
using System.Management;

namespace System.IO
{
    internal sealed partial class DriveInfo
    {
        public static DriveInfo[] GetDrives()
        {
            return UsbDevice.PluggedIn().Where(device => device.Drive != null).Select(device => new DriveInfo(device.Drive)).ToArray();
        }
    }
}
