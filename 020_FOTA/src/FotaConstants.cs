/*
 * Holds the shared names, paths and codes for the firmware-over-the-air tools. These are the cache
 * root under the common application data folder, the XML file names kept in each per-IMEI folder,
 * the check-in server settings, the marker strings for failed check-in responses, and the status
 * codes written to and read back from the info file.
 */
using Utilities;

namespace FOTA
{
    public class FotaConstants
    {
        public static string LocalDeviceInfoXML = "deviceInfo.xml";
        public static string LocalFotaInfoXML = "fotaInfo.xml";
        /// <summary>
        /// This is evaluated once, at type initialization. FotaUpgrader.DownloadPath appends a
        /// backslash and the IMEI to it, and Program creates it before scanning its subfolders.
        /// </summary>
        public static string LocalUpdateCachePath = SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_COMMON_APPDATA) + @"\Alririo\EvreLin\FOTA";
        public const string FOTA_ANDROID_ROOT_PATH = "/sdcard/";
        public const char FirmwareFileNameSeparator = '_';
        public const string ServerURI = "http://fotacheckin.example/fotacheckin/rest/checkin";
        public const string ServerPort = "";
        public const string ServerUsername = "";
        public const string ServerPassword = "";
        public const string FOTA_RESPONSE_ERROR_NETWORK_DISCONNECT = "<ERROR_NETWORK_DISCONNECT>";
        public const string FOTA_RESPONSE_ERROR_NETWORK_REQ_AUTH = "<ERROR_NETWORK_REQUIRES_AUTHENTICATION>";
        public const string FOTA_RESPONSE_ERROR_CHECKIN_SERVICE_URI = "<ERROR_CHECKIN_SERVICE_URI>";
        public const string FOTA_DEFAULT_CHECKIN_INTERVAL = "7200";   // 7200 seconds, equals 2 hour
       
        /// <summary>
        /// GetNewVersion casts the integer stored in the DownloadStatus node straight to this enum,
        /// so these numeric values must match the numbers written there. Text that fails to parse
        /// becomes UnknownError.
        /// </summary>
        public enum DownloadStatus
        {
            //FW
            Success = 0,
            SpaceNotEnough = 1,
            NetworkError = 2,
            ServerPostponeDownload = 3,
            TempNotFound = 4,
            UrlNotExist = 5,
            WrongZipFormat = 6,
            ActionTypeInvalid = 7,

            //FOTA
            NetworkRequireAuthentication = 8,
            CheckinServiceUriError = 9,

            //FOTA App
            NoNewFirmware = 4096,
            UnknownError = 65535 
        }
    }
}
