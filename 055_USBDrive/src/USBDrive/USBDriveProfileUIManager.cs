using System;
using System.Collections;
using System.IO;
using System.Xml;
using Plugin;
using Utilities;

namespace USBDrive
{
    /// <summary>
    /// Keeps the profile UIs of the drives, read once from DriveProfile.xml (%LOCALAPPDATA%, or
    /// %APPDATA% on Windows XP, under Alririo\EvreLin), and knows the drives by the GUID that each
    /// keeps in the hidden file drive.id at its root.
    /// </summary>
    public class USBDriveProfileUIManager : ProfileUIManager
    {
        private const string DriveIdFile = "drive.id";
        private static readonly object _Lock = new object();
        private static USBDriveProfileUIManager _Instance;
        private readonly ArrayList _ProfileUIs = new ArrayList();

        private USBDriveProfileUIManager()
        {
        }

        public static USBDriveProfileUIManager GetInstance()
        {
            lock (_Lock)
            {
                if (_Instance == null)
                {
                    _Instance = new USBDriveProfileUIManager();
                    _Instance.ReadProfiles();
                }
                return _Instance;
            }
        }

        public ArrayList GetProfileUIs()
        {
            return _ProfileUIs;
        }

        private void ReadProfiles()
        {
            OperatingSystem os = Environment.OSVersion;
            string folder = (os.Version.Major == 5 && os.Version.Minor == 1) ? "%APPDATA%" : "%LOCALAPPDATA%";
            string file = Environment.ExpandEnvironmentVariables(folder) + "\\Alririo\\EvreLin\\DriveProfile.xml";
            if (!File.Exists(file))
            {
                return;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(file);
                foreach (XmlNode section in doc.DocumentElement.ChildNodes)
                {
                    _ProfileUIs.Add(USBDriveProfileUI.Read(this, section));
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("USBDrive", Level.Error, "DriveProfile.xml not read: " + ex.Message);
            }
        }

        /// <summary>
        /// The GUID in the drive's id file. With create, a drive without one gets a new one;
        /// Guid.Empty when there is none or it can't be written (a read-only drive).
        /// </summary>
        public Guid GetReplicaId(string idFilePath, bool create)
        {
            string file = Path.Combine(idFilePath, DriveIdFile);
            try
            {
                Guid id;
                if (File.Exists(file) && Guid.TryParse(File.ReadAllText(file).Trim(), out id))
                {
                    return id;
                }
                if (create)
                {
                    id = Guid.NewGuid();
                    File.WriteAllText(file, id.ToString());
                    File.SetAttributes(file, File.GetAttributes(file) | FileAttributes.Hidden);
                    return id;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("USBDrive", Level.Error, "drive id of " + idFilePath + ": " + ex.Message);
            }
            return Guid.Empty;
        }

        /// <summary>
        /// The root ("E:\") of the ready drive whose id is the GUID; "" when none is plugged in.
        /// </summary>
        public string GetDriveLetterByGuid(Guid guid)
        {
            if (guid != Guid.Empty)
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady && GetReplicaId(drive.Name, false) == guid)
                    {
                        return drive.Name;
                    }
                }
            }
            return "";
        }
    }
}
