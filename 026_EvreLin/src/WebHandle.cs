/*
 * Builds web page URLs from an account name or id and hands each to Process.Start without waiting.
 */
using System;
using System.Diagnostics;

namespace EvreLin
{
    class WebHandle
    {
        public static void ViewMyPicasa(String account)
        {
            String picasaUrl = "http://picasaweb.google.com/m/";
            int atLocation = account.IndexOf("@");
            if (atLocation == -1)
            {
                picasaUrl = picasaUrl + account;
            }
            else
            {
                picasaUrl = picasaUrl + account.Substring(0, atLocation);
            }

            Process.Start(picasaUrl, null);
        }

        public static void ViewMyYoutube(String youtubeid)
        {
            // An empty id launches nothing, while a null id passes this check and yields the bare
            // homepage URL.
            if (youtubeid == "")
                return;

            String youtubeUrl = "http://www.youtube.com/";
            youtubeUrl = youtubeUrl + youtubeid;

            Process.Start(youtubeUrl, null);
        }

        public static void LaunchYoutubeHomepage()
        {
            String youtubeUrl = "http://www.youtube.com/";
            Process.Start(youtubeUrl, null);
        }
    }
}
