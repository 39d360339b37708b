using System;
using System.Management;

namespace USBServer
{
    /// <summary>
    /// Finds the USB device behind a drive.
    /// </summary>
    public class USBComm
    {
        /// <summary>
        /// The device instance id of the USB device that holds the drive's disk, such as
        /// "USB\VID_0BB4&amp;PID_0C87\SH0BPRT00001", from WMI: the logical disk leads to its
        /// partition and disk drive ("USBSTOR\DISK&amp;VEN_...\SH0BPRT00001&amp;0"), whose serial
        /// number also ends the id of its USB parent. Null when the drive is on no USB disk.
        /// </summary>
        public static string GetParentInstIDByDriveLetter(char driveLetter)
        {
            string partitions = "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + driveLetter + ":'} WHERE AssocClass = Win32_LogicalDiskToPartition";
            foreach (ManagementObject partition in new ManagementObjectSearcher(partitions).Get())
            {
                string disks = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                foreach (ManagementObject disk in new ManagementObjectSearcher(disks).Get())
                {
                    string diskId = disk["PNPDeviceID"] as string;
                    if (diskId == null || !diskId.StartsWith(@"USBSTOR\", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string serial = diskId.Substring(diskId.LastIndexOf('\\') + 1);
                    if (serial.LastIndexOf('&') > 0)
                    {
                        serial = serial.Substring(0, serial.LastIndexOf('&'));
                    }
                    foreach (ManagementObject device in new ManagementObjectSearcher(@"SELECT DeviceID FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB\\VID_%'").Get())
                    {
                        string deviceId = (string)device["DeviceID"];
                        if (deviceId.EndsWith(@"\" + serial, StringComparison.OrdinalIgnoreCase))
                        {
                            return deviceId;
                        }
                    }
                }
            }
            return null;
        }
    }
}
