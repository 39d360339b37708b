// Stand-in for AcrHttp, the client of the vendor's live update server, which can't be had. The
// server's address comes from the environment variable ALRIRIO_LIVEUPDATE_SERVER (for example
// http://127.0.0.1:8000); there is no default. The update XML of a model, OS SKU and language is
// the file "<model>_<sku>_<lang>.xml" at that address, and install files are fetched from the same
// address, so a folder served by `python3 -m http.server` is a whole update server.
using System;
using System.Net;

namespace AcrHttp
{
    public class AlririoHTTP
    {
        public const string ServerVariable = "ALRIRIO_LIVEUPDATE_SERVER";

        /// <summary>The download server's address, without a trailing slash; "" when none is set.</summary>
        public static string GetGDUrl()
        {
            return (Environment.GetEnvironmentVariable(ServerVariable) ?? "").TrimEnd('/');
        }

        /// <summary>
        /// The update XML, or "" with an error text: "502 ..." when the server has no XML for the
        /// query, "503 ..." when the server can't be reached or fails.
        /// </summary>
        public static object GetXmlDataByModelSkuLang(string model, string sku, string lang, out string error)
        {
            error = "";
            string server = GetGDUrl();
            if (server == "")
            {
                error = "503 Service Unavailable: " + ServerVariable + " names no update server";
                return "";
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    return client.DownloadString(server + "/" + model + "_" + sku + "_" + lang + ".xml");
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    error = "502 No result: " + ex.Message;
                }
                else
                {
                    error = "503 Service Unavailable: " + ex.Message;
                }
                return "";
            }
        }
    }
}
