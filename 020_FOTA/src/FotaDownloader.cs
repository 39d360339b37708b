/*
 * Checks a firmware update server for one device, downloads the new firmware and records the
 * outcome in an XML file in a per-IMEI folder. CreateFotaDownloader checks the folder against its
 * device info XML, and the private constructor loads that file and any saved fota info into
 * fields. TimeToCheck decides from the saved status, interval and last check time whether to query
 * the server. NewFirmwareOnServer queries it and keeps the reply in _fdGetUpdateStatus, which
 * Download reads, so it must run before Download. SaveFotaInfo writes the fields back so the next
 * instance continues from them.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using FOTA;
using FDLib;
using Utilities;

namespace FOTA
{
    /// <summary>
    /// All state lives in the fields below, which are filled from disk at construction and changed
    /// by the query and download methods. Nothing is persisted until SaveFotaInfo is called.
    /// </summary>
    public class FotaDownloader
    {
        private string _IMEI;
        private string _downloadPath;
        private string _modelName;
        private string _SKU;
        /// <summary>
        /// Firmware version reported by the device info XML. It is compared with the saved
        /// OldFirmwareVersion to see whether the device changed since the last save.
        /// </summary>
        private string _oldFwVersion;
        private string _newFwVersion;
        private string _newFwFilepath;
        private string _newFwSize;
        /// <summary>
        /// Server check-in interval in seconds, kept as text. TimeToCheck converts it with
        /// Convert.ToInt32, and SaveFotaInfo writes 7200 when it is empty.
        /// </summary>
        private string _newFwCheckInterval;
        /// <summary>
        /// Every server query sets this from DateTime.UtcNow. MinValue stays only when no saved
        /// time loads, so the interval check in TimeToCheck is already due.
        /// </summary>
        private DateTime _newFwLastCheckTime = DateTime.MinValue;
        private string _fotaServerURI;
        /// <summary>
        /// UnknownError by default, so a device with no saved fota info makes TimeToCheck return
        /// true at once.
        /// </summary>
        private FotaConstants.DownloadStatus _downloadStatus = FotaConstants.DownloadStatus.UnknownError;
        /// <summary>
        /// Set only by NewFirmwareOnServer. Download reads its ResponseInfo, so Download cannot run
        /// before a query.
        /// </summary>
        private FDLib.FDGetUpdateStatus _fdGetUpdateStatus;

        /// <summary>
        /// Returns null when the folder's device info file is missing, has no IMEI node, or its
        /// IMEI differs from the folder's last path segment. Exceptions thrown by the constructor
        /// are logged and also give null. The two Load calls here run outside the try, so
        /// unreadable XML throws to the caller.
        /// </summary>
        public static FotaDownloader CreateFotaDownloader(string IMEIFolderPath)
        {
            string imei = null;
            string tempIMEIFolderPath = IMEIFolderPath;
            // Splits on both separator kinds. For a path such as root/123456 the last segment,
            // 123456, is taken as the IMEI; a trailing separator leaves an empty last segment,
            // which then has to match the XML text.
            string[] ss = tempIMEIFolderPath.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
            if (ss.Length == 0)
            {
                return null;
            }
            imei = ss[ss.Length - 1];

            // sanity check
            string devInfoPath = IMEIFolderPath + "\\" + FotaConstants.LocalDeviceInfoXML;
            if (!File.Exists(devInfoPath))
            {
                return null;
            }

            XmlDocument devInfoDoc = new XmlDocument();
            devInfoDoc.Load(devInfoPath);
            XmlNode n = devInfoDoc.SelectSingleNode("/DeviceInfo/IMEI");
            if (n == null)
            {
                return null;
            }

            // Compares exact text, with no trimming or case folding, so surrounding whitespace in
            // the XML node makes the match fail.
            if (n.InnerText != imei)
            {
                return null;
            }
            try
            {
                return new FotaDownloader(imei, IMEIFolderPath);
            }
            catch (Exception ex)
            {
                Log.WriteLog("FOTADownloader", Level.Error,
                    MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message +
                    "\r\nStackTrace: " + ex.StackTrace +
                    "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") +
                    "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }

            return null;
        }

        /// <summary>
        /// Model, SKU and FirmwareVersion are read without null checks, so a missing node throws
        /// here and CreateFotaDownloader turns that into null. With no fota info file the
        /// constructor returns early and the new-firmware fields keep their defaults.
        /// </summary>
        private FotaDownloader(string IMEI, string rootPath)
        {
            _IMEI = IMEI;
            _downloadPath = rootPath;
            string localDeviceInfoXML = rootPath + "\\" + FotaConstants.LocalDeviceInfoXML;
            XmlDocument devInfoDoc = new XmlDocument();
            devInfoDoc.Load(localDeviceInfoXML);

            XmlNode n = devInfoDoc.SelectSingleNode("/DeviceInfo/Model");
            _modelName = n.InnerText;
            n = devInfoDoc.SelectSingleNode("/DeviceInfo/SKU");
            _SKU = n.InnerText;
            n = devInfoDoc.SelectSingleNode("/DeviceInfo/FirmwareVersion");
            _oldFwVersion = n.InnerText;
            n = devInfoDoc.SelectSingleNode("/DeviceInfo/FotaServerURI");
            // A missing or empty FotaServerURI node falls back to the built-in check-in address.
            if (n == null || string.IsNullOrEmpty(n.InnerText))
            {
                _fotaServerURI = "http://fotacheckin.vendor.example/fotacheckin/rest/checkin";
            }
            else
            {
                _fotaServerURI = n.InnerText;
            }

            // Load fota info XML
            string localFotaInfoXML = rootPath + "\\" + FotaConstants.LocalFotaInfoXML;
            if (!File.Exists(localFotaInfoXML))
            {
                return;
            }
            // The NewFirmware nodes below are dereferenced directly, so a saved file that lacks
            // any of them throws out of the constructor.
            XmlDocument fotaInfoDoc = FotaUpgrader.LoadXmlDocument(localFotaInfoXML, MethodBase.GetCurrentMethod().Name);
            n = fotaInfoDoc.SelectSingleNode("/FotaInfo/NewFirmwareVersion");
            _newFwVersion = n.InnerText;
            n = fotaInfoDoc.SelectSingleNode("/FotaInfo/NewFirmwareFilepath");
            _newFwFilepath = n.InnerText;
            n = fotaInfoDoc.SelectSingleNode("/FotaInfo/NewFirmwareSize");
            _newFwSize = n.InnerText;
            n = fotaInfoDoc.SelectSingleNode("/FotaInfo/NewFirmwareCheckInterval");
            _newFwCheckInterval = n.InnerText;
            n = fotaInfoDoc.SelectSingleNode("/FotaInfo/NewFirmwareLastCheckTime");
            // A missing node makes n.InnerText throw inside the try, so both a missing and an
            // unparsable time are only logged and the field keeps MinValue. The text is written by
            // SaveFotaInfo with the default DateTime.ToString, so reading it back depends on the
            // same culture format.
            try
            {
                _newFwLastCheckTime = DateTime.Parse(n.InnerText);
            }
            catch (Exception ex)
            {
                if (n == null)
                {
                    Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", cannot find /FotaInfo/NewFirmwareLastCheckTime");
                }
                else
                {
                    Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", failed to parse last check time: " + n.InnerText
                    + ", Exception: " + ex.Message + "\r\n");
                }
            }

            // load status
            n = fotaInfoDoc.SelectSingleNode("/FotaInfo/DownloadStatus");
            // SaveFotaInfo stores the status as its numeric value, which Convert.ToInt32 reads
            // back here. A missing node or non-numeric text becomes UnknownError.
            try
            {
                _downloadStatus = (FotaConstants.DownloadStatus)Convert.ToInt32(n.InnerText);
            }
            catch
            {
                _downloadStatus = FotaConstants.DownloadStatus.UnknownError;
            }

            // check old fw v
            n = fotaInfoDoc.SelectSingleNode("/FotaInfo/OldFirmwareVersion");
            // When the device now reports a different firmware version from the one saved with the
            // fota info, the cached new-firmware data no longer applies. Clearing it and setting
            // UnknownError makes TimeToCheck query the server at once.
            if (n != null && n.InnerText != _oldFwVersion)
            {
                _downloadStatus = FotaConstants.DownloadStatus.UnknownError;
                Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", devInfo's firmware version is different from fotaInfo's old firmware version, set status to Unknown for checking server immediately and reset all NewFirmwareXXXXXX");
                _newFwVersion = string.Empty;
                _newFwSize = string.Empty;
                _newFwCheckInterval = string.Empty;
                try
                {
                    // Any error while deleting the stale image is ignored, and the path is cleared
                    // regardless, so a file that could not be deleted is no longer tracked.
                    if (!string.IsNullOrEmpty(_newFwFilepath) && File.Exists(_newFwFilepath))
                    {
                        File.Delete(_newFwFilepath);
                    }
                }
                catch
                {
                }
                // NewFirmwareLastCheckTime is not reset, but TimeToCheck returns true before it
                // uses that time because the status is no longer Success or NoNewFirmware.
                _newFwFilepath = string.Empty;
            }
        }

        /// <summary>
        /// Returns true only when the server offers firmware that should be downloaded. That
        /// happens when the target version differs from the stored one, or when it matches but the
        /// last download did not succeed. Every branch, including the exception path, sets
        /// _newFwLastCheckTime to UtcNow and a status, so TimeToCheck measures the next interval
        /// from this query.
        /// </summary>
        public bool NewFirmwareOnServer()
        {
            StringBuilder sb = new StringBuilder();
            // The model name and current firmware version are sent in lower case.
            sb.Append(_modelName.ToLowerInvariant());
            StringBuilder fwVersion = new StringBuilder();
            fwVersion.Append(_oldFwVersion.ToLowerInvariant());

            ModelInfo modelInfo = new ModelInfo();
            modelInfo.model_number = sb.ToString();
            modelInfo.imei = _IMEI;
            checkin _checkin = new checkin();
            modelInfo.checkin = _checkin;
            build _build = new build();
            _build.firmware_version = fwVersion.ToString();
            _checkin.build = _build;
            FotaSettings settings = new FotaSettings();
            // Only the URI is set; port and credentials are sent as empty strings.
            settings.uri = _fotaServerURI;
            settings.port = "";
            settings.username = "";
            settings.password = "";

            Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", model: " + modelInfo.model_number);
            Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", imei: " + modelInfo.imei);
            Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", fw: " + _build.firmware_version);

            try
            {
                _fdGetUpdateStatus = new FDGetUpdateStatus();

                string responseInfo = _fdGetUpdateStatus.getUpdateStatus(modelInfo, settings);

                // getUpdateStatus signals transport failures with these bracketed sentinel
                // strings. They are tested before any other accessor is read, and each maps to its
                // own status.
                if ("<ERROR_NETWORK_DISCONNECT>".Equals(responseInfo))
                {
                    Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", responseInfo: " + responseInfo);
                    _downloadStatus = FotaConstants.DownloadStatus.NetworkError;
                    _newFwLastCheckTime = DateTime.UtcNow;
                    return false;
                }

                else if ("<ERROR_NETWORK_REQUIRES_AUTHENTICATION>".Equals(responseInfo))
                {
                    Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", responseInfo: " + responseInfo);
                    _downloadStatus = FotaConstants.DownloadStatus.NetworkRequireAuthentication;
                    _newFwLastCheckTime = DateTime.UtcNow;
                    return false;
                }

                else if ("<ERROR_CHECKIN_SERVICE_URI>".Equals(responseInfo))
                {
                    Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", responseInfo: " + responseInfo);
                    _downloadStatus = FotaConstants.DownloadStatus.CheckinServiceUriError;
                    _newFwLastCheckTime = DateTime.UtcNow;
                    return false;
                }

                else if ("0" == _fdGetUpdateStatus.getCheckinInterval())
                {
                    Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", checkin interval is 0, has firmware? " + _fdGetUpdateStatus.hasNewFirmware());

                    _downloadStatus = FotaConstants.DownloadStatus.ServerPostponeDownload;
                    _newFwLastCheckTime = DateTime.UtcNow;
                    // we decide to wait until the next checkin interval since checkin fail also means server wants client to postpone.
                    return false;
                }

                else if (!_fdGetUpdateStatus.hasNewFirmware())
                {
                    Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", does not have new firmware");
                    _downloadStatus = FotaConstants.DownloadStatus.NoNewFirmware;
                    _newFwLastCheckTime = DateTime.UtcNow;
                    return false;
                }

                else
                {
                    // Has new firmware; if firmware version is the same as previous, may skip download
                    _newFwCheckInterval = _fdGetUpdateStatus.getCheckinInterval();
                    // The comparison ignores case, so a stored "V2.1" matches a server "v2.1". A
                    // null or empty stored version always counts as new.
                    if (string.IsNullOrEmpty(_newFwVersion) || !_newFwVersion.Equals(_fdGetUpdateStatus.getTargetVersion(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", has new firmware, old: " + _newFwVersion + ", new: " + _fdGetUpdateStatus.getTargetVersion());

                        _newFwSize = _fdGetUpdateStatus.getImageSize();
                        _newFwVersion = _fdGetUpdateStatus.getTargetVersion();
                        _newFwLastCheckTime = DateTime.UtcNow;
                        return true;
                    }
                    else if (_downloadStatus != FotaConstants.DownloadStatus.Success)
                    {
                        Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", new firmware failed to download last time");

                        _newFwSize = _fdGetUpdateStatus.getImageSize();
                        _newFwVersion = _fdGetUpdateStatus.getTargetVersion();
                        _newFwLastCheckTime = DateTime.UtcNow;
                        return true;
                    }
                    else
                    {
                        // Same version and status Success, so no download is needed. The saved
                        // file path and size are left unchanged.
                        Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", new firmware is already downloaded");
                        _newFwLastCheckTime = DateTime.UtcNow;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message +
                        "\r\nStackTrace: " + ex.StackTrace +
                        "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") +
                        "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }

            _downloadStatus = FotaConstants.DownloadStatus.UnknownError;
            _newFwLastCheckTime = DateTime.UtcNow;
            return false;
        }

        /// <summary>
        /// Needs NewFirmwareOnServer to have run, because it reads _newFwSize and
        /// _fdGetUpdateStatus. The status is reset to UnknownError first, so any branch that does
        /// not assign one, such as a failed IMEI encryption, a missing extension, a failed move or
        /// an unlisted error code, reports failure.
        /// </summary>
        public bool Download()
        {
            _downloadStatus = FotaConstants.DownloadStatus.UnknownError;

            try
            {
                // If the space check throws, for example because no drive matches the path, the
                // exception is only logged and the download still goes ahead.
                if (!CheckDiskSpaceInMB(_downloadPath, _newFwSize))
                {
                    _downloadStatus = FotaConstants.DownloadStatus.SpaceNotEnough;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", check disk space got Exception: " + ex.Message +
                    "\r\nStackTrace: " + ex.StackTrace +
                    "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") +
                    "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }

            StringBuilder sb = new StringBuilder(_downloadPath);
            sb.Append("\\");
            string downloadPath = sb.ToString();
            FDLib.FDStartDownloadProcess sdp = new FDLib.FDStartDownloadProcess();
            // The library downloads into the folder given with a trailing separator and reports a
            // temporary file path and an error code.
            FDLib.Result result = sdp.startDownloadProgress(_fdGetUpdateStatus.ResponseInfo, downloadPath);

            switch (result.errorcode)
            {
                // The temporary file is renamed to the encrypted IMEI plus the temporary file's
                // extension in the same folder. For example, a temp path ending in .zip becomes
                // the download folder, then the encrypted IMEI, then .zip.
                case 0:
                    // Everything is fine, and get the download file
                    string encryptIMEI = FDLib.SimpleCrypto.encryptIMEI(_IMEI);
                    if (string.IsNullOrEmpty(encryptIMEI))
                    {
                        Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", FAILED !! encryptIMEI returns " + encryptIMEI);
                        break;
                    }
                    string ext = Path.GetExtension(result.temppath);
                    if (string.IsNullOrEmpty(ext))
                    {
                        Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", FAILED !! result.temppath does not contains extension: " + result.temppath);
                        break;
                    }
                    StringBuilder newfilepath = new StringBuilder();
                    newfilepath.Append(downloadPath);
                    newfilepath.Append(encryptIMEI);
                    newfilepath.Append(ext);
                    // An existing file with the target name is removed first, because File.Move
                    // fails when the destination exists.
                    if (File.Exists(newfilepath.ToString()))
                    {
                        File.Delete(newfilepath.ToString());
                    }
                    // move temp to normal file
                    try
                    {
                        File.Move(result.temppath, newfilepath.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", rename from " + result.temppath + " to " + newfilepath.ToString() + " got exception, " + ex.Message +
                "\r\nStackTrace: " + ex.StackTrace +
                "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") +
                "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
                        break;
                    }

                    // delete previous downloaded file
                    try
                    {
                        // The earlier image is removed only when its path differs from the new
                        // one; with the same path it would delete the file just moved into place.
                        if (_newFwFilepath != newfilepath.ToString() && !string.IsNullOrEmpty(_newFwFilepath) && File.Exists(_newFwFilepath))
                        {
                            File.Delete(_newFwFilepath);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", delete previous file got Exception: " + ex.Message +
                        "\r\nStackTrace: " + ex.StackTrace +
                        "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") +
                        "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
                    }

                    // Path and Success are recorded only after a successful move. A failed delete
                    // of the earlier file does not stop this.
                    _newFwFilepath = newfilepath.ToString();
                    _downloadStatus = FotaConstants.DownloadStatus.Success;
                    break;

                // The library's error codes 1 to 5 and -1 map one-to-one to statuses. Any other
                // code is logged and leaves UnknownError.
                case 1:
                    _downloadStatus = FotaConstants.DownloadStatus.TempNotFound;
                    break;

                case 2:
                    _downloadStatus = FotaConstants.DownloadStatus.UrlNotExist;
                    break;

                case 3:
                    _downloadStatus = FotaConstants.DownloadStatus.NetworkError;
                    break;

                case 4:
                    _downloadStatus = FotaConstants.DownloadStatus.WrongZipFormat;
                    break;

                case 5:
                    _downloadStatus = FotaConstants.DownloadStatus.ActionTypeInvalid;
                    break;

                case -1:
                    _downloadStatus = FotaConstants.DownloadStatus.UnknownError;
                    break;

                default:
                    Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", download faild with error code: " + result.errorcode);
                    break;
            }

            if (_downloadStatus == FotaConstants.DownloadStatus.Success)
            {
                Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", " + _downloadStatus.ToString("G"));
            }
            else
            {
                // On failure the server reply is logged as JSON for diagnosis.
                Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", " + _downloadStatus.ToString("G") + ", response: " + _fdGetUpdateStatus.ResponseInfo.ToJson());
            }
            return (_downloadStatus == FotaConstants.DownloadStatus.Success);
        }

        /// <summary>
        /// Rebuilds the whole file from the current fields rather than editing the old one, so
        /// every node the constructor reads is always written. Failures are logged, not thrown, so
        /// the file on disk may be left from an earlier save.
        /// </summary>
        public void SaveFotaInfo()
        {
            string localFotaInfoXML = _downloadPath + "\\" + FotaConstants.LocalFotaInfoXML;
            try
            {
                XmlDocument newXmlDoc = new XmlDocument();
                newXmlDoc.AppendChild(newXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", ""));

                XmlNode rootNode = newXmlDoc.CreateNode(XmlNodeType.Element, "FotaInfo", "");

                XmlNode newFwVersionNode = newXmlDoc.CreateNode(XmlNodeType.Element, "NewFirmwareVersion", "");
                newFwVersionNode.InnerText = _newFwVersion;
                XmlNode oldFwVersionNode = newXmlDoc.CreateNode(XmlNodeType.Element, "OldFirmwareVersion", "");
                oldFwVersionNode.InnerText = _oldFwVersion;
                XmlNode newFwFilepathNode = newXmlDoc.CreateNode(XmlNodeType.Element, "NewFirmwareFilepath", "");
                newFwFilepathNode.InnerText = _newFwFilepath;
                XmlNode newFwSizeNode = newXmlDoc.CreateNode(XmlNodeType.Element, "NewFirmwareSize", "");
                newFwSizeNode.InnerText = _newFwSize;
                XmlNode newFwCheckIntervalNode = newXmlDoc.CreateNode(XmlNodeType.Element, "NewFirmwareCheckInterval", "");

                // Filling the default here also sets the field, so a later TimeToCheck on this
                // instance sees 7200 as well.
                if (string.IsNullOrEmpty(_newFwCheckInterval))
                {
                    // set it to 2 hours
                    _newFwCheckInterval = "7200";
                    Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", _newFwCheckInterval is empty, set to default: " + _newFwCheckInterval);
                }

                newFwCheckIntervalNode.InnerText = _newFwCheckInterval;

                XmlNode newFwLastCheckTimeNode = newXmlDoc.CreateNode(XmlNodeType.Element, "NewFirmwareLastCheckTime", "");
                // The time is converted to UTC and written with the default ToString format, which
                // is the text the constructor later parses.
                newFwLastCheckTimeNode.InnerText = _newFwLastCheckTime.ToUniversalTime().ToString();
                XmlNode downloadStatusNode = newXmlDoc.CreateNode(XmlNodeType.Element, "DownloadStatus", "");
                // The "D" format writes the enum's numeric value, which the constructor reads back
                // with Convert.ToInt32.
                downloadStatusNode.InnerText = _downloadStatus.ToString("D");

                rootNode.AppendChild(newFwVersionNode);
                rootNode.AppendChild(oldFwVersionNode);
                rootNode.AppendChild(newFwFilepathNode);
                rootNode.AppendChild(newFwSizeNode);
                rootNode.AppendChild(newFwCheckIntervalNode);
                rootNode.AppendChild(newFwLastCheckTimeNode);
                rootNode.AppendChild(downloadStatusNode);

                newXmlDoc.AppendChild(rootNode);
                newXmlDoc.Save(localFotaInfoXML);
            }
            catch (Exception ex)
            {
                Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message +
                    "\r\nStackTrace: " + ex.StackTrace +
                    "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "") +
                    "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : ""));
            }
        }

        /// <summary>
        /// Finds the drive whose root equals the target path's root and compares its free space
        /// with the requested size. For target C:\data\123 the root C:\ matches the drive named
        /// C:\. Throws when no drive matches or the matching drive is not ready, since the break
        /// there falls through to the throw.
        /// </summary>
        public static bool CheckDiskSpaceInMB(string targetPath, string strSizeInMB)
        {
            // A null size gives 0 and always passes; non-numeric text throws a FormatException to
            // the caller.
            double iSpace = Convert.ToDouble(strSizeInMB);
            DriveInfo[] driveInfos = DriveInfo.GetDrives();
            foreach (DriveInfo driveInfo in driveInfos)
            {
                if (Path.GetPathRoot(targetPath) == driveInfo.Name)
                {
                    if (!driveInfo.IsReady)
                    {
                        Log.WriteLog("FOTADownloader", Level.Error, string.Format("Disk Name: {0} , Type: {1} is not ready", driveInfo.Name, driveInfo.DriveType.ToString()));
                        break;
                    }
                    // Shifting the byte count right by 20 divides by 1,048,576, giving whole
                    // megabytes. For example, 5,368,709,120 free bytes give 5120, and a required
                    // "300" passes.
                    double availableSpace = driveInfo.AvailableFreeSpace >> 20;
                    Log.WriteLog("FOTADownloader", Level.Error, "Check " + driveInfo.Name + " has enough space? (Is " + iSpace.ToString() + " <= " + availableSpace.ToString() + " ?)");
                    if (iSpace <= availableSpace)
                        return true;
                    else
                        return false;
                }
            }

            throw new Exception("Can not check disk space with targetPath '" + targetPath + "'");
        }

        /// <summary>
        /// Any status other than Success or NoNewFirmware means the server is queried at once.
        /// Otherwise the stored interval in seconds is added to the last check time. For example, a
        /// last check at 10:00 UTC with interval "7200" gives 12:00, so at 11:59 this returns
        /// false.
        /// </summary>
        public bool TimeToCheck()
        {
            // if download fail last time, check immediately
            if (_downloadStatus != FotaConstants.DownloadStatus.Success && _downloadStatus != FotaConstants.DownloadStatus.NoNewFirmware)
            {
                Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", _downloadStatus: " + _downloadStatus.ToString("G") + ", so check with server");
                return true;
            }

            int intervalSeconds = 0;
            try
            {
                // Empty or non-numeric text throws and forces a check. A null interval converts to
                // 0, making the next check time equal to the last one, which is already due.
                intervalSeconds = Convert.ToInt32(_newFwCheckInterval);
            }
            catch
            {
                Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", failed to convert check interval, _newFwCheckInterval: " + _newFwCheckInterval + ", so check with server");
                return true;
            }

            DateTime nextCheckTime = _newFwLastCheckTime + new TimeSpan(0, 0, intervalSeconds);
            if (DateTime.UtcNow >= nextCheckTime)
            {
                Log.WriteLog("FOTADownloader", Level.Error, MethodBase.GetCurrentMethod().Name + ", nextCheckTime: " + nextCheckTime.ToString() + ", it's time to check with server");
                return true;
            }

            return false;
        }

    } // End of FotaDownloader

} // End of FOTA Namespace
