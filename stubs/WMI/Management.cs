// Stand-in for WMI (System.Management) as the Android plug-in's USB side asks it which USB device
// a serial port or a drive belongs to (USBServer's USBComm, USBAndroid's USBPeerManager): Mono's
// System.Management throws NotImplementedException. Built into USBServer.dll and USBAndroid.dll,
// whose internal copies take its place there.
// The USB host is the folder $EVRELIN_USB (default /tmp/EvreLinUSB), where a phone plugged in by
// USB listens on its serial port's socket (COMn, stubs/native/USBSerial.c) and writes COMn.usb
// beside it: its USB device's instance id (USB\VID_v&PID_p\<serial number>) and, while the phone
// shares its storage with the PC, the storage's folder, a removable drive of that device
// (DriveInfo.cs). While the port is there, the device n (from 1, in the order of the port names)
// has these instances:
//   Win32_PnPEntity      the device (DeviceID and PNPDeviceID: its instance id) and its serial
//                        port (Name "USB Serial Port (COMn)", an interface of the device:
//                        USB\VID_v&PID_p&MI_01\<serial number>&0001);
//   Win32_DiskDrive      the storage's disk (\\.\PHYSICALDRIVEn, USBSTOR\DISK&VEN_v&PROD_p\<serial number>&0),
//   Win32_DiskPartition  its partition ("Disk #n, Partition #0", Win32_DiskDriveToDiskPartition),
//   Win32_LogicalDisk    the drive on it (Win32_LogicalDiskToPartition), whose DeviceID is the
//                        first character of its name and a colon, as "E:" for "E:\" ("/:" for a
//                        folder, so every phone's drive is "/:");
// the last three while the storage is shared.
// Queries: SELECT <properties> FROM <class> [WHERE <property> LIKE '<pattern>'] (% any text, _ one
// character) and ASSOCIATORS OF {<class>.<key>='<value>'} WHERE AssocClass = <association>; in a
// quoted string a backslash takes the next character as it is.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>A phone's USB device in the USB host's folder.</summary>
    internal sealed class UsbDevice
    {
        public string Port;
        public string InstanceId;
        /// <summary>The shared storage's folder with a closing separator, or null.</summary>
        public string Drive;

        public static List<UsbDevice> PluggedIn()
        {
            string folder = Environment.GetEnvironmentVariable("EVRELIN_USB");
            folder = String.IsNullOrEmpty(folder) ? "/tmp/EvreLinUSB" : folder;
            List<UsbDevice> devices = new List<UsbDevice>();
            foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.usb").OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
            {
                string port = Path.ChangeExtension(file, null);
                string[] lines = File.ReadAllLines(file);
                if (File.Exists(port) && lines.Length > 0)
                {
                    devices.Add(new UsbDevice { Port = Path.GetFileName(port), InstanceId = lines[0], Drive = lines.Length > 1 ? lines[1].TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar : null });
                }
            }
            return devices;
        }
    }

    /// <summary>An instance of a WMI class: its properties by name.</summary>
    internal sealed class ManagementObject
    {
        public readonly string ClassName;
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ManagementObject(string className, params string[] namesAndValues)
        {
            ClassName = className;
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                properties[namesAndValues[i]] = namesAndValues[i + 1];
            }
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    internal sealed class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        /// <summary>The instances that the query asks for, from the devices plugged in now.</summary>
        public ManagementObject[] Get()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            List<Tuple<string, ManagementObject, ManagementObject>> links = new List<Tuple<string, ManagementObject, ManagementObject>>();
            int n = 0;
            foreach (UsbDevice device in UsbDevice.PluggedIn())
            {
                n++;
                string[] id = device.InstanceId.Split('\\');
                string[] vendorProduct = id[1].Split('&');
                string port = id[0] + "\\" + id[1] + "&MI_01\\" + id[2] + "&0001";
                instances.Add(new ManagementObject("Win32_PnPEntity", "DeviceID", device.InstanceId, "PNPDeviceID", device.InstanceId, "Name", "USB Composite Device"));
                instances.Add(new ManagementObject("Win32_PnPEntity", "DeviceID", port, "PNPDeviceID", port, "Name", "USB Serial Port (" + device.Port + ")"));
                if (device.Drive != null)
                {
                    ManagementObject disk = new ManagementObject("Win32_DiskDrive", "DeviceID", @"\\.\PHYSICALDRIVE" + n, "InterfaceType", "USB",
                        "PNPDeviceID", @"USBSTOR\DISK&VEN_" + vendorProduct[0].Substring(4) + "&PROD_" + vendorProduct[1].Substring(4) + "\\" + id[2] + "&0");
                    ManagementObject partition = new ManagementObject("Win32_DiskPartition", "DeviceID", "Disk #" + n + ", Partition #0");
                    ManagementObject drive = new ManagementObject("Win32_LogicalDisk", "DeviceID", device.Drive[0] + ":");
                    instances.AddRange(new[] { disk, partition, drive });
                    links.Add(Tuple.Create("Win32_DiskDriveToDiskPartition", disk, partition));
                    links.Add(Tuple.Create("Win32_LogicalDiskToPartition", partition, drive));
                }
            }
            Match select = Regex.Match(query, @"^SELECT .+ FROM (\w+)(?: WHERE (\w+) LIKE '(.*)')?$", RegexOptions.IgnoreCase);
            if (select.Success)
            {
                Regex like = new Regex("^" + Regex.Escape(Literal(select.Groups[3])).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase);
                return instances.Where(o => o.ClassName == select.Groups[1].Value
                    && (!select.Groups[2].Success || like.IsMatch((o[select.Groups[2].Value] as string) ?? ""))).ToArray();
            }
            Match associators = Regex.Match(query, @"^ASSOCIATORS OF \{(\w+)\.(\w+)='(.*)'\} WHERE AssocClass = (\w+)$", RegexOptions.IgnoreCase);
            if (!associators.Success)
            {
                throw new ArgumentException("Invalid query: " + query);
            }
            Func<ManagementObject, bool> named = o => o.ClassName == associators.Groups[1].Value
                && String.Equals(o[associators.Groups[2].Value] as string, Literal(associators.Groups[3]), StringComparison.OrdinalIgnoreCase);
            return links.Where(l => l.Item1 == associators.Groups[4].Value)
                .SelectMany(l => named(l.Item2) ? new[] { l.Item3 } : named(l.Item3) ? new[] { l.Item2 } : new ManagementObject[0]).ToArray();
        }

        /// <summary>A string of the query: a backslash takes the next character as it is.</summary>
        private static string Literal(Group quoted)
        {
            return Regex.Replace(quoted.Value, @"\\(.)", "$1");
        }
    }
}
