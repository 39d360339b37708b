// Stand-in for FDLib, the client library of the firmware (FOTA) server, which can't be had.
// A check-in is an HTTP GET of the check-in address that the device folder's deviceInfo.xml names
// (FotaSettings.uri), with the query model, imei and firmware_version. The server answers JSON:
//   {"checkin_interval": "7200", "new_firmware": true, "target_version": "V2",
//    "image_size": "1", "url": "http://127.0.0.1:8000/firmware.zip"}
// ("new_firmware": false and the interval alone when there is no update; the size is in MB, as
// FOTA's space check reads it). A file served by `python3 -m http.server` is such a server.
// The download fetches the answer's url into the device folder.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using LitJson;

namespace FDLib
{
    public class build
    {
        public string firmware_version;
    }

    public class checkin
    {
        public build build;
    }

    public class ModelInfo
    {
        public string model_number;
        public string imei;
        public checkin checkin;
    }

    public class FotaSettings
    {
        public string uri;
        public string port;
        public string username;
        public string password;
    }

    public class Result
    {
        /// <summary>0 done, 1 the temporary file can't be written, 2 no such image, 3 network error, -1 other.</summary>
        public int errorcode = -1;
        public string temppath = "";
    }

    public class FDGetUpdateStatus
    {
        /// <summary>The server's last answer.</summary>
        public JsonData ResponseInfo { get; private set; } = new JsonData();

        /// <summary>
        /// The server's answer as text, or one of the error texts "&lt;ERROR_NETWORK_DISCONNECT&gt;",
        /// "&lt;ERROR_NETWORK_REQUIRES_AUTHENTICATION&gt;", "&lt;ERROR_CHECKIN_SERVICE_URI&gt;".
        /// </summary>
        public string getUpdateStatus(ModelInfo modelInfo, FotaSettings settings)
        {
            string text;
            try
            {
                UriBuilder uri = new UriBuilder(settings.uri);
                if (!string.IsNullOrEmpty(settings.port))
                {
                    uri.Port = Convert.ToInt32(settings.port);
                }
                uri.Query = "model=" + Uri.EscapeDataString(modelInfo.model_number) + "&imei=" + Uri.EscapeDataString(modelInfo.imei)
                    + "&firmware_version=" + Uri.EscapeDataString(modelInfo.checkin.build.firmware_version);
                using (WebClient client = new WebClient())
                {
                    if (!string.IsNullOrEmpty(settings.username))
                    {
                        client.Credentials = new NetworkCredential(settings.username, settings.password);
                    }
                    text = client.DownloadString(uri.Uri);
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    return "<ERROR_NETWORK_DISCONNECT>";
                }
                if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    return "<ERROR_NETWORK_REQUIRES_AUTHENTICATION>";
                }
                return "<ERROR_CHECKIN_SERVICE_URI>";
            }
            catch (UriFormatException)
            {
                return "<ERROR_CHECKIN_SERVICE_URI>";
            }
            ResponseInfo = JsonMapper.ToObject(text);
            return text;
        }

        private string Field(string name)
        {
            return ResponseInfo.ContainsKey(name) && ResponseInfo[name] != null ? ResponseInfo[name].ToString() : "";
        }

        /// <summary>Seconds until the next check-in; "0" when the server postpones.</summary>
        public string getCheckinInterval()
        {
            return Field("checkin_interval");
        }

        public bool hasNewFirmware()
        {
            return Field("new_firmware") == "True";
        }

        public string getTargetVersion()
        {
            return Field("target_version");
        }

        public string getImageSize()
        {
            return Field("image_size");
        }
    }

    public class FDStartDownloadProcess
    {
        /// <summary>
        /// Downloads the image that the answer names into the folder (a path ending with a
        /// separator), as a temporary file that keeps the image's extension.
        /// </summary>
        public Result startDownloadProgress(JsonData responseInfo, string downloadPath)
        {
            Result result = new Result();
            if (!responseInfo.ContainsKey("url"))
            {
                result.errorcode = 2;
                return result;
            }
            Uri url = new Uri(responseInfo["url"].ToString());
            result.temppath = downloadPath + "fota" + Guid.NewGuid().ToString("N") + Path.GetExtension(url.AbsolutePath);
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, result.temppath);
                }
                result.errorcode = 0;
            }
            catch (WebException ex)
            {
                File.Delete(result.temppath);
                HttpWebResponse response = ex.Response as HttpWebResponse;
                result.errorcode = response != null && response.StatusCode == HttpStatusCode.NotFound ? 2
                    : ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.Timeout || ex.Status == WebExceptionStatus.ReceiveFailure ? 3
                    : ex.InnerException is IOException ? 1 : -1;
            }
            return result;
        }
    }

    public class SimpleCrypto
    {
        /// <summary>The IMEI's MD5 digest in lower-case hex, the name under which the image is kept.</summary>
        public static string encryptIMEI(string imei)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.ASCII.GetBytes(imei)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
