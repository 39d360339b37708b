/*
 * Gives the PC side one cached object per phone IMEI. Each object records the phone's identity in
 * deviceInfo.xml and reads fotaInfo.xml from the same per-IMEI folder. GetFotaUpgrader reuses an
 * instance only while all identity fields match and the folder still exists; otherwise it builds a
 * new one, which recreates the folder and rewrites deviceInfo.xml. Callers then read versions,
 * size and firmware path from fotaInfo.xml, test the phone drive with PcHasNewVersion and
 * HasEnoughSpace, and copy the image with CopyFirmware. A FileSystemWatcher on fotaInfo.xml raises
 * FotaInfoUpdated when that file is created or changed.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Reflection;
using Utilities;
using FDLib;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

namespace FOTA
{
    public class FotaUpgrader
    {
        /// <summary>The tag of the upgrade's log lines.</summary>
        public const string LOGTAG = "FotaUpgrader";
        /// <summary>
        /// These identity values are captured at construction. GetFotaUpgrader compares model, SKU,
        /// firmware version and server URI against each new request to decide on reuse, and
        /// SaveDeviceInfo writes all five to disk.
        /// </summary>
        private string _IMEI;
        private string _modelName;
        private string _SKU;
        private string _fwVersion;
        /// <summary>
        /// Full paths of the two XML files inside DownloadPath(_IMEI), set once in the constructor.
        /// </summary>
        private string _deviceInfoPath;
        private string _fotaInfoPath;
        private string _fotaServerURI;
        /// <summary>
        /// Instances are cached by IMEI; the table is static and created lazily, under
        /// _fotaTableLock, as phones may pair on several threads at once.
        /// </summary>
        private static Dictionary<string, FotaUpgrader> _fotaTable;
        private static readonly object _fotaTableLock = new object();
        /// <summary>
        /// Created by the first StartFotaInfoWatcher call and afterwards only toggled on and off,
        /// so it keeps watching the folder of the IMEI given at construction.
        /// </summary>
        private FileSystemWatcher _fotaInfoWatcher;
        /// <summary>
        /// Raised with a FotaInfoEventArgs carrying this instance's IMEI. No SynchronizingObject is
        /// set, so handlers run on the watcher's thread-pool threads, not the caller's.
        /// </summary>
        public event EventHandler FotaInfoUpdated;

        /// <summary>
        /// Returns null for a null or empty IMEI. Otherwise reuse needs an exact, case-sensitive
        /// match of model, SKU, firmware version and server URI, plus an existing folder. Any
        /// difference replaces the table entry with a fresh instance; for example, the phone
        /// reporting a new fwVersion after an upgrade does this.
        /// </summary>
        public static FotaUpgrader GetFotaUpgrader(string IMEI, string modelName, string SKU, string fwVersion, 
                                                    string fotaServerURI)
        {
            if (String.IsNullOrEmpty(IMEI))
            {
                Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name + ", invalid IMEI: " + IMEI);
                return null;
            }

            lock (_fotaTableLock)
            {
                if (_fotaTable == null)
                {
                    _fotaTable = new Dictionary<string, FotaUpgrader>();
                }

                FotaUpgrader fotaUpgrader = null;
                // The Directory.Exists test means a deleted cache folder forces a new instance,
                // whose constructor recreates the folder and deviceInfo.xml.
                if (_fotaTable.ContainsKey(IMEI) && 
                    _fotaTable.TryGetValue(IMEI, out fotaUpgrader) &&
                    fotaUpgrader._modelName == modelName &&
                    fotaUpgrader._SKU == SKU &&
                    fotaUpgrader._fwVersion == fwVersion &&
                    fotaUpgrader._fotaServerURI == fotaServerURI &&
                    Directory.Exists(DownloadPath(IMEI)))
                {
                    //nothing changes, so return current instance
                    return fotaUpgrader;
                }

                //return new instance
                fotaUpgrader = new FotaUpgrader(IMEI, modelName, SKU, fwVersion, fotaServerURI);
                _fotaTable[IMEI] = fotaUpgrader;
            
                return fotaUpgrader;
            }
        }

        /// <summary>
        /// The folder is created before SaveDeviceInfo so the XML has somewhere to go. The
        /// constructor is private, so instances come only through GetFotaUpgrader and its table.
        /// </summary>
        private FotaUpgrader(string IMEI, string modelName, string SKU, string fwVersion, string fotaServerURI)
        {
            _IMEI = IMEI;
            _modelName = modelName;
            _SKU = SKU;
            _fwVersion = fwVersion;
            _fotaServerURI = fotaServerURI;            
            
            //create directory
            //Directory structure: [FotaConstants.LocalUpdateCachePath]\[_IMEI]\deviceInfo.xml  
            String fotaPath = DownloadPath(_IMEI);
            if (!Directory.Exists(fotaPath))
            {
                Directory.CreateDirectory(fotaPath);
            }

            _deviceInfoPath = fotaPath + "\\" + FotaConstants.LocalDeviceInfoXML;
            // Each new instance rewrites deviceInfo.xml with the identity it was given; write
            // errors are only logged.
            SaveDeviceInfo();

            //Firmware file will be in the same directory of fotaInfo.xml, only file name without path
            _fotaInfoPath = fotaPath + "\\" + FotaConstants.LocalFotaInfoXML;
        }

        /// <summary>
        /// A missing file makes LoadXmlDocument return an empty document, so the XPath finds
        /// nothing and the result is String.Empty rather than an exception.
        /// </summary>
        public string GetOldVersion()
        {
            XmlDocument doc = LoadXmlDocument(_fotaInfoPath, MethodInfo.GetCurrentMethod().Name);

            XmlNode versionNode = doc.SelectSingleNode("/FotaInfo/OldFirmwareVersion");
            if (versionNode != null)
            {
                return versionNode.InnerText;
            }

            return String.Empty;
        }

        /// <summary>
        /// status is assigned only in some paths: UnknownError when the file is missing, or the
        /// parsed DownloadStatus node. In every other path the caller's value is kept. A non-empty
        /// version comes back only when OldFirmwareVersion equals the phone's current _fwVersion,
        /// ignoring case, and a NewFirmwareVersion node exists.
        /// </summary>
        public string GetNewVersion(ref FotaConstants.DownloadStatus status)
        {
            if (!File.Exists(_fotaInfoPath))
            {
                status = FotaConstants.DownloadStatus.UnknownError;
                return String.Empty;
            }

            XmlDocument doc = LoadXmlDocument(_fotaInfoPath, MethodInfo.GetCurrentMethod().Name);

            //Check OldFirmwareVersion node
            XmlNode versionNode = doc.SelectSingleNode("/FotaInfo/OldFirmwareVersion");
            if (versionNode == null)
            {
                return String.Empty;
            }
 
            //FOTA server no matched firmware upgrade file, remove the file on PC
            if (String.IsNullOrEmpty(_fwVersion) || !(_fwVersion.Equals(versionNode.InnerText, StringComparison.CurrentCultureIgnoreCase)))
            {
                XmlNode filePathNode = doc.SelectSingleNode("/FotaInfo/NewFirmwareFilepath");
                if (filePathNode != null)
                {
                    String filepath = filePathNode.InnerText;
                    try
                    {
                        if (File.Exists(filepath))
                        {
                            File.Delete(filepath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name + ", failed to delete oldFwFilepath: " + filepath
                            + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException == null ? "" : ex.InnerException.Message)
                            + "\r\nInnerStackTrace: " + (ex.InnerException == null ? "" : ex.InnerException.StackTrace));
                    }
                }
                return String.Empty;
            }

            XmlNode statusNode = doc.SelectSingleNode("/FotaInfo/DownloadStatus");
            if (statusNode != null)
            {
                try
                {
                    // Any integer converts, even one with no named member. Non-numeric text throws
                    // and ends up as UnknownError.
                    status = (FotaConstants.DownloadStatus)Convert.ToInt32(statusNode.InnerText);
                }
                catch
                {
                    status = FotaConstants.DownloadStatus.UnknownError;
                }
            }        

            //Check NewFirmwareVersion node
            versionNode = doc.SelectSingleNode("/FotaInfo/NewFirmwareVersion");
            if (versionNode != null)
            {
                return versionNode.InnerText;
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns NewFirmwareSize as raw text; HasEnoughSpace passes it unchanged to
        /// FotaDownloader.CheckDiskSpaceInMB.
        /// </summary>
        public string GetFirmwareSize()
        {
            XmlDocument doc = LoadXmlDocument(_fotaInfoPath, MethodInfo.GetCurrentMethod().Name);

            XmlNode sizeNode = doc.SelectSingleNode("/FotaInfo/NewFirmwareSize");
            if (sizeNode != null)
            {
                return sizeNode.InnerText;
            }

            return String.Empty;
        }

        //return firmware filepath, full or relative
        public string GetFirmwareFilepath(Boolean onPC)
        {
            try
            {
                XmlDocument doc = LoadXmlDocument(_fotaInfoPath, MethodInfo.GetCurrentMethod().Name);

                XmlNode filePathNode = doc.SelectSingleNode("/FotaInfo/NewFirmwareFilepath");
                if (filePathNode != null)
                {
                    String filepath = filePathNode.InnerText;
                    if (onPC)
                    {
                        if (!File.Exists(filepath))
                        {
                            Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name + ", PC side firmware does not exist: " + filepath);
                            return String.Empty;
                        }
                        else
                        {
                            return filepath;
                        }
                    }
                    else
                    {
                        // Splitting on both slash kinds handles either style; for example,
                        // C:\cache\123\fw.zip gives C:, cache, 123 and fw.zip, and fw.zip is
                        // returned.
                        String[] filepathArr = filepath.Split(new char[] { System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar });
                        if (filepathArr.Length > 0)
                        {
                            return filepathArr[filepathArr.Length - 1];
                        }
                    }
                }
            }
            catch
            {
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns false when the given folder already holds a file whose name starts with the
        /// encrypted IMEI and ends with the PC firmware's extension; otherwise it returns true. If
        /// the PC file is gone, GetFirmwareFilepath(true) is empty, its extension is empty, and the
        /// pattern becomes just the prefix plus an asterisk.
        /// </summary>
        public Boolean PcHasNewVersion(String driveLetter)
        {            
            //check if phone has newer version: FileNotFound
            //Example: 
            //pattern: cd4f6b70b028d877ef9a967e387687a8_?_65535_??_*           ---> new
            //pattern: cd4f6b70b028d877ef9a967e387687a8_?_65535_A01CGo_*  ---> with version
            //cd4f6b70b028d877ef9a967e387687a8: IEMI

            String fwFileNamePattern = SimpleCrypto.encryptIMEI(_IMEI) + "*";
            var fwFileNameSearchPattern = fwFileNamePattern + Path.GetExtension(GetFirmwareFilepath(true));            
            var pcDir = new DirectoryInfo(driveLetter);
            var fwFiles = pcDir.GetFiles(fwFileNameSearchPattern);
            if (fwFiles.Length > 0)
            {
                //Found
                //file_20090909_NAFYonder_P1D76_AT8VY76_V1.1.0.19_VF5.zip     --->   found, phone has new firmware, so do not copy
                Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name + ", pattern: " + fwFileNameSearchPattern + ", has files, first one is " + fwFiles[0]);
                return false;
            }

            Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name
                + ", pattern: " + fwFileNameSearchPattern 
                + ", no file matches, android has no firmware file");
            return true;
        }

        /// <summary>
        /// If the size check throws, the exception is logged and true is returned, so an error
        /// counts as enough space. The threshold itself lives in FotaDownloader.CheckDiskSpaceInMB.
        /// </summary>
        public Boolean HasEnoughSpace(String driveLetter)
        {
            try
            {
                return FotaDownloader.CheckDiskSpaceInMB(driveLetter, GetFirmwareSize());
            }
            catch (Exception ex)
            {
                Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name
                    + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException == null ? "" : ex.InnerException.Message)
                    + "\r\nInnerStackTrace: " + (ex.InnerException == null ? "" : ex.InnerException.StackTrace));
            }

            return true;
        }

        /// <summary>
        /// retry is reset to false and is not set anywhere else in this method. Returns false if
        /// the PC file is missing. Otherwise it copies the file, overwriting, to driveLetter plus
        /// the bare file name, so driveLetter must end with a separator; for example, E:\ gives
        /// E:\fw.zip.
        /// </summary>
        public Boolean CopyFirmware(String driveLetter, ref Boolean retry)
        {
            retry = false;      //default value

            String fwFilepath = GetFirmwareFilepath(true);
            if (String.IsNullOrEmpty(fwFilepath) || !File.Exists(fwFilepath))
            {
                return false;
            }

            String copyTo = driveLetter + GetFirmwareFilepath(false);
            try
            {
                File.Copy(fwFilepath, copyTo, true);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name
                    + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException == null ? "" : ex.InnerException.Message)
                    + "\r\nInnerStackTrace: " + (ex.InnerException == null ? "" : ex.InnerException.StackTrace));
            }

            return false;
        }

        /// <summary>
        /// Builds a DeviceInfo root with IMEI, Model, SKU, FirmwareVersion and FotaServerURI
        /// children and saves it over any existing file. Failures are logged and swallowed, so
        /// construction still completes.
        /// </summary>
        private void SaveDeviceInfo()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "DeviceInfo", "");
                XmlNode imeiNode = doc.CreateNode(XmlNodeType.Element, "IMEI", "");
                imeiNode.InnerText = _IMEI;
                XmlNode modelNode = doc.CreateNode(XmlNodeType.Element, "Model", "");
                modelNode.InnerText = _modelName;
                XmlNode skuNode = doc.CreateNode(XmlNodeType.Element, "SKU", "");
                skuNode.InnerText = _SKU;
                XmlNode versionNode = doc.CreateNode(XmlNodeType.Element, "FirmwareVersion", "");
                versionNode.InnerText = _fwVersion;
                XmlNode fotaServerURINode = doc.CreateNode(XmlNodeType.Element, "FotaServerURI", "");
                fotaServerURINode.InnerText = _fotaServerURI;
                                
                rootNode.AppendChild(imeiNode);
                rootNode.AppendChild(modelNode);
                rootNode.AppendChild(skuNode);
                rootNode.AppendChild(versionNode);
                rootNode.AppendChild(fotaServerURINode);
                doc.AppendChild(rootNode);                   

                doc.Save(_deviceInfoPath);  //overwrite if existing
            }
            catch (Exception ex)
            {
                Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name
                    + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException == null ? "" : ex.InnerException.Message)
                    + "\r\nInnerStackTrace: " + (ex.InnerException == null ? "" : ex.InnerException.StackTrace));
            }
        }

        /// <summary>
        /// firstTime tells the caller whether the watcher was just created (true) or an existing
        /// one was re-enabled (false). A failure to enable events is logged and leaves the watcher
        /// off.
        /// </summary>
        public void StartFotaInfoWatcher(ref Boolean firstTime)
        {
            if (_fotaInfoWatcher != null)
            {
                firstTime = false;

                try
                {
                    _fotaInfoWatcher.EnableRaisingEvents = true;
                }
                catch (Exception ex)
                {
                    Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name
                        + ", old fotaInfoWatcher, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException == null ? "" : ex.InnerException.Message)
                        + "\r\nInnerStackTrace: " + (ex.InnerException == null ? "" : ex.InnerException.StackTrace));
                }
                return;
            }

            firstTime = true;

            _fotaInfoWatcher = new FileSystemWatcher();
            // Created and Changed both raise the same event, and a single write can raise Changed
            // more than once, so handlers must tolerate repeated notifications.
            _fotaInfoWatcher.Created += new FileSystemEventHandler(_fotaInfoWatcher_Created);
            _fotaInfoWatcher.Changed += new FileSystemEventHandler(_fotaInfoWatcher_Changed);
            _fotaInfoWatcher.Path = DownloadPath(_IMEI);
            // The filter limits events to fotaInfo.xml, so writes to the firmware image or
            // deviceInfo.xml in the same folder raise nothing.
            _fotaInfoWatcher.Filter = FotaConstants.LocalFotaInfoXML;

            try
            {
                _fotaInfoWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name
                    + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException == null ? "" : ex.InnerException.Message)
                    + "\r\nInnerStackTrace: " + (ex.InnerException == null ? "" : ex.InnerException.StackTrace));
            }
        }

        /// <summary>
        /// This only disables events; the watcher object is kept so a later StartFotaInfoWatcher
        /// call reuses it.
        /// </summary>
        public void StopFotaInfoWatcher()
        {
            if (_fotaInfoWatcher == null)
            {
                return;
            }

            _fotaInfoWatcher.EnableRaisingEvents = false;
        }

        private void _fotaInfoWatcher_Created(object sender, FileSystemEventArgs e)
        {
            if (FotaInfoUpdated != null)
            {
                FotaInfoUpdated(this, new FotaInfoEventArgs(_IMEI));
            }
        }

        private void _fotaInfoWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (FotaInfoUpdated != null)
            {
                FotaInfoUpdated(this, new FotaInfoEventArgs(_IMEI));
            }
        }

        /// <summary>
        /// Returns an empty document, not null, when the file is missing. Otherwise it tries up to
        /// 10 loads one second apart, about ten seconds at most, giving a file that is briefly
        /// locked or half-written more chances. After ten failures the unloaded document is
        /// returned, callers find no nodes, and they fall back to empty strings.
        /// </summary>
        public static XmlDocument LoadXmlDocument(String xmlPath, String caller)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the loader does not fetch external DTDs or entities referenced by
            // the file.
            doc.XmlResolver = null;
            
            if (!File.Exists(xmlPath))
            {
                return doc;
            }

            Int32 loadRetry = 10;
            while (loadRetry > 0)
            {
                try
                {
                    doc.Load(xmlPath);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("FotaUpgrader", Level.Info, MethodInfo.GetCurrentMethod().Name + ", failed to load xmlPath: " + xmlPath
                        + ", caller: " + caller + ", Exception: " + ex.Message 
                        + "\r\nStackTrace: " + ex.StackTrace + "\r\nInnerException: " + (ex.InnerException == null ? "" : ex.InnerException.Message)
                        + "\r\nInnerStackTrace: " + (ex.InnerException == null ? "" : ex.InnerException.StackTrace));

                    loadRetry--;
                    Thread.Sleep(1000);
                    
                    continue;
                }

                break;
            }

            return doc;
        }        

        /// <summary>
        /// Example: IMEI 123 gives the cache root plus \123. The IMEI is inserted unchanged, so it
        /// must be usable as a folder name.
        /// </summary>
        public static String DownloadPath(String IMEI)
        {
            return FotaConstants.LocalUpdateCachePath + @"\" + IMEI;
        }
    }

    /// <summary>
    /// Carries the IMEI of the upgrader that raised FotaInfoUpdated, so one handler can serve
    /// several phones.
    /// </summary>
    public class FotaInfoEventArgs : EventArgs
    {
        public String _IMEI;
        public FotaInfoEventArgs(String IMEI)
        {
            _IMEI = IMEI;
        }
    }
}
