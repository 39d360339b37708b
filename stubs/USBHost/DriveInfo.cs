// Stand-in for the Windows drive list as the USB drive plug-in reads it (System.IO.DriveInfo).
// This machine has no USB host that Mono could ask: Mono lists mount points, calls none of them
// removable, and its WMI throws NotImplementedException. Built into USBDrive.dll, where it takes
// the place of the framework's DriveInfo (warning CS0436) and lists its removable drives
// (Drives.cs), each ready while its folder exists. A drive's name is its folder with a closing
// separator, as a drive root ("E:\") has one; its volume label is the folder's name.
// USBAndroid.dll builds it with a list of its own (stubs/WMI/DriveInfo.cs).

namespace System.IO
{
    internal sealed partial class DriveInfo
    {
        private readonly string root;

        public DriveInfo(string driveName)
        {
            root = driveName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? driveName : driveName + Path.DirectorySeparatorChar;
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
