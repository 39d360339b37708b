/*
 * Wraps a GData YouTube session behind methods that return ENUM_ALRIRIO_RETURN_CODE values instead
 * of throwing. One of the two Connect overloads must build the shared youtube service first,
 * either from a username and password or from a saved token. The video calls then go through that
 * service. Each caught exception is logged and passed to check_exception, which picks a code and
 * replaces it with CODE_INTERNET_FAIL when a plain HTTP probe of google.com fails. Uploads pick a
 * MIME type from the file extension, and when no title or description is given they take the file
 * name in its place.
 */
using System;
using System.Net;
using System.IO;
using Google.GData.YouTube;
using Google.GData.Client;
using Google.GData.Extensions.MediaRss;
using Google.YouTube;
using System.Collections.Generic;
using System.Windows.Forms;
using EvreLin.IPCUtility;
using System.Reflection;
using log4Alririo;

namespace YoutubeSyncApp
{
    /// <summary>
    /// Wraps one signed-in YouTube service session and turns every call's outcome into an
    /// ENUM_ALRIRIO_RETURN_CODE for the host program, so callers never see exceptions from this
    /// class.
    /// </summary>
    public class YoutubeAPI
    {
        #region init
        /// <summary>
        /// Order matters because IsSupportedType returns a position in this array, so inserting or
        /// reordering entries changes the numbers callers receive. Entries carry the leading dot,
        /// the same form FileInfo.Extension gives.
        /// </summary>
        public static string[] supportedFormats = new string[]{
                                                                ".wmv",
                                                                ".3gp",
                                                                ".mov",
                                                                ".mp4",
                                                                ".mpg",".mpeg",
                                                                ".flv",".swf",
                                                                ".mkv",".avi"
                                                                 };

        /// <summary>
        /// Passed as the application name to YouTubeRequestSettings by both Connect overloads.
        /// </summary>
        private const string APP_NAME = "Alririo-EvreLin-0.0.0001";
        
        /// <summary>
        /// Passed together with API_KEY into YouTubeRequestSettings by both Connect overloads.
        /// </summary>
        private const string CLIENT_ID = "YOUR_CLIENT_ID";

        private const string API_KEY = "YOUR_DEVELOPER_KEY";
        private YouTubeRequest youtube_request;
        /// <summary>
        /// A null youtube means there is no session. Both Connect overloads build the settings,
        /// request and service only in that state, and GetVideos checks it before doing anything.
        /// </summary>
        private YouTubeService youtube;
        private YouTubeRequestSettings youtube_request_setting;
        /// <summary>
        /// Set only after a login that yields a non-empty token.
        /// </summary>
        private string _username;
        private string _password;
        #endregion

        #region Query

        // Check if the file can be playable in youtube player.
        public static int IsSupportedType(string ext)
        {
            // The first match wins and -1 means no match. For example, ".MP4" matches ".mp4" at
            // index 3 regardless of case, while "mp4" without a dot returns -1.
            Int32 return_value = -1;
            for (Int32 i = 0; i < supportedFormats.Length; i++)
            {
                if (supportedFormats[i].Equals(ext, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return_value = i;
                    break;
                }
            }
            return return_value;
        }
        #endregion

        #region query_function
        
        public YoutubeAPI()
        {
                       
        }

        /// <summary>
        /// Returns true only when a response arrives and the URI it finally came from uses port 80.
        /// A redirect to another port, such as an HTTPS address, gives false, and any exception
        /// while getting the response also gives false.
        /// </summary>
        public static bool WebRequestHost(string strHttpServer)
        {
            Uri TestWebsite = new Uri(strHttpServer);

            WebRequest MyWebrequest = WebRequest.Create(TestWebsite);
            WebResponse MyReturnmessage;
            bool bWork = false;
            try
            {
                MyReturnmessage = MyWebrequest.GetResponse();
                if (MyReturnmessage.ResponseUri.Port == 80)
                {
                    bWork = true;
                }
                MyReturnmessage.Close();

                MyWebrequest = null;

                return bWork;
            }
            catch
            {
                MyWebrequest = null;
                return false;
            }
        }

        /// <summary>
        /// Checks connectivity first, then logs in only when no session exists. If a session is
        /// already present, it returns CODE_SUCCESS and leaves strToken null and the stored
        /// credentials untouched.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE Connect(string username, string pw, out string strToken)
        {
            strToken = null;
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.CODE_FAIL;

            if (!WebRequestHost("http://www.google.com"))
            {
                return ENUM_ALRIRIO_RETURN_CODE.CODE_INTERNET_FAIL;
            }

            if (youtube == null)
            {
                try
                {
                    if (username.LastIndexOf("@") == -1) username = username + "@gmail.com";

                    youtube_request_setting = new YouTubeRequestSettings(
                                                APP_NAME, // Name of your application.
                                                CLIENT_ID,
                                                API_KEY,
                                                username,
                                                pw
                                                );
                    // Make a YouTube centric request object (YouTubeRequest) to do the YouTube work.
                    youtube_request = new YouTubeRequest(youtube_request_setting);
                              
                    // Get a YouTubeService reference from the request object. The youtube service implements basic methods of the 
                    // YouTube API (non batch, not resumable). Use this object to do the YouTube work.
                    youtube = youtube_request.Service;

                    // The timeout is in milliseconds, so 10000 allows 10 seconds per request.
                    youtube_request.Settings.Timeout = 10000;
                    youtube.setUserCredentials(username, pw);
                    // An empty or null token is not thrown as an error, so the else branch below
                    // has to choose the failure code itself.
                    strToken = youtube.QueryAuthenticationToken();
            
                    if (!string.IsNullOrEmpty(strToken))
                    {
                        _username = username;
                        _password = pw;
                        ret = ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS;
                    }
                    else
                    {
                        // Probes again to tell a dropped connection (CODE_INTERNET_FAIL) apart
                        // from rejected credentials (CODE_LOGIN_FAIL).
                        if (!WebRequestHost("http://www.google.com"))
                        {
                            ret = ENUM_ALRIRIO_RETURN_CODE.CODE_INTERNET_FAIL;
                        }
                        else
                        {
                            ret = ENUM_ALRIRIO_RETURN_CODE.CODE_LOGIN_FAIL;
                        }
                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "YoutubeAPI", String.Format("::Connect fail:time {0}", DateTime.Now.ToShortDateString()));
                    }
                }
                catch (Exception e)
                {
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "YoutubeAPI", String.Format("::Connect fail: {0}", e.Message));
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "YoutubeAPI", String.Format("::Connect id: {0}", username));
                    // The exception is turned into a code here and not rethrown, so callers only
                    // ever see the returned value.
                    ret = check_exception(e);
                }
            }
            else
            {
                ret = ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS;
            }

            return ret;
        }

        /// <summary>
        /// Builds the session from a saved token when none exists yet; while a session exists,
        /// nothing is built and CODE_FAIL is returned.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE Connect(string token)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.CODE_FAIL;
            if (youtube == null)
            {
                youtube_request_setting = new YouTubeRequestSettings(
                            APP_NAME, // Name of your application.
                            CLIENT_ID,
                            API_KEY,
                            token
                            );
                // Here the timeout is 10000, the same value used on the username and
                // password path.
                youtube_request_setting.Timeout = 10000;
                // Make a YouTube centric request object (YouTubeRequest) to do the YouTube work.
                youtube_request = new YouTubeRequest(youtube_request_setting);

                // Get a YouTubeService reference from the request object. The youtube service implements basic methods of the 
                // YouTube API (non batch, not resumable). Use this object to do the YouTube work.
                youtube = youtube_request.Service;
                ret = ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS;
            }
            return ret;
        }

        /// <summary>
        /// Maps a caught exception to a return code in two stages. First a type check picks a code,
        /// then a failed connectivity probe overrides whatever was picked. Unlisted exception types
        /// keep CODE_YOUTUBE_SERVER_FAIL, and so does an AuthenticationException whose HResult
        /// differs from the value tested below.
        /// </summary>
        private ENUM_ALRIRIO_RETURN_CODE check_exception(Exception e)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.CODE_YOUTUBE_SERVER_FAIL;

            if (e is Google.GData.Client.GDataRequestException)
            {
                ret = ENUM_ALRIRIO_RETURN_CODE.CODE_TIMEOUT;
            }
            else if (e is System.OutOfMemoryException)
            {
                ret = ENUM_ALRIRIO_RETURN_CODE.CODE_OUT_OF_RESOURCE;
            }
            else if (e is InvalidCredentialsException)
            {
                // This branch is tested before the AuthenticationException branch, so a
                // credentials error stops here and gets CODE_FAIL.
                ret = ENUM_ALRIRIO_RETURN_CODE.CODE_FAIL;
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "YoutubeAPI", String.Format("::check_exception  wrong id / pw"));
            }
            else if (e is AuthenticationException)
            {
                // HResult is read through reflection as a public or non-public instance property, so this
                // needs full reflection permission at run time.
                int hresult = (int)e.GetType().GetProperty("HResult", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e, null);
                if (hresult == -2146233088)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.CODE_YOUTUBE2RUN;
                }
            }
            // This runs after every branch, so a failed probe replaces even CODE_OUT_OF_RESOURCE
            // or CODE_FAIL. Each handled error therefore costs one more HTTP request.
            if (!WebRequestHost("http://www.google.com"))
            {
                ret = ENUM_ALRIRIO_RETURN_CODE.CODE_INTERNET_FAIL;
            }

            return ret;
        }
        #endregion

        #region user activity

        /// <summary>
        /// Reads the upload feed of the signed-in "default" user. Without a session it returns
        /// CODE_TIMEOUT with videos null. On success with no entries, videos also stays null rather
        /// than becoming an empty list, so callers must check for null.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetVideos(out List<Video> videos)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.CODE_TIMEOUT;
            videos = null;
            if (youtube != null)
            {
                Google.GData.Client.Feed<Video> feed = null;
                try
                {
                    feed = youtube_request.Get<Video>(new Uri(YouTubeQuery.CreateUserUri("default")));

                    if (feed != null)
                    {
                        foreach (Video v in feed.Entries)
                        {
                            if (videos == null)
                            {
                                videos = new List<Video>();
                            }
                            videos.Add(v);
                        }
                    }
                    ret = ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS;
                }
                catch (Exception e)
                {
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "YoutubeAPI", String.Format("::GetVideos fail: {0}", e.Message));
                    ret = check_exception(e);
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds a YouTubeEntry from the file and the given text, uploads it with temporary
        /// request settings, and takes the video id from the created entry. ret starts as
        /// CODE_TIMEOUT and becomes CODE_SUCCESS only when Upload returns.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE UploadVideo(string title, string description, bool _private, string filePath, out string videoId)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.CODE_TIMEOUT;
            videoId = null;

            YouTubeEntry newEntry = new YouTubeEntry();

            newEntry.Media = new Google.GData.YouTube.MediaGroup();

            // Kept for any extension not listed below, so a .ogg file, for example, is sent as
            // video/mpg. Both .mpg and .mpeg map to video/mpeg instead.
            string mimeType = "video/mpg";
            FileInfo fi = new FileInfo(filePath);
            if (fi != null)
            {
                if (fi.Extension.EndsWith(".AVI", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".avi", System.StringComparison.InvariantCultureIgnoreCase)) mimeType = "video/x-msvideo";
                else if (fi.Extension.EndsWith(".MPG", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".MPEG", System.StringComparison.InvariantCultureIgnoreCase) ||
                    fi.Extension.EndsWith(".mpg", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".mpeg", System.StringComparison.InvariantCultureIgnoreCase)) mimeType = "video/mpeg";
                else if (fi.Extension.EndsWith(".wmv", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".WMV", System.StringComparison.InvariantCultureIgnoreCase)) mimeType = "video/x-ms-wmv";
                else if (fi.Extension.EndsWith(".mov", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".MOV", System.StringComparison.InvariantCultureIgnoreCase)) mimeType = "video/quicktime";
                else if (fi.Extension.EndsWith(".mp4", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".MP4", System.StringComparison.InvariantCultureIgnoreCase)) mimeType = "video/mp4";
                else if (fi.Extension.EndsWith(".swf", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".SWF", System.StringComparison.InvariantCultureIgnoreCase)) mimeType = "application/x-shockwave-flash";
                else if (fi.Extension.EndsWith(".flv", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".FLV", System.StringComparison.InvariantCultureIgnoreCase)) mimeType = "video/flv";
                else if (fi.Extension.EndsWith(".mkv", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".MKV", System.StringComparison.InvariantCultureIgnoreCase)) mimeType = "video/x-matroska";
                else if (fi.Extension.EndsWith(".3gp", System.StringComparison.InvariantCultureIgnoreCase) || fi.Extension.EndsWith(".3GP", System.StringComparison.InvariantCultureIgnoreCase)) mimeType = "video/3gpp";
            }

            MediaFileSource messageMedia = new MediaFileSource(filePath, mimeType);
            newEntry.MediaSource = messageMedia;

            // populate Media.Categories element
            newEntry.Media.Categories.Add(new MediaCategory("People", "http://gdata.youtube.com/schemas/2007/categories.cat"));

            // populate Media.Keywords element
            string tempstr = "";
            // Only a backslash is treated as the folder separator. A path without one leaves
            // tempstr empty, so the keyword falls back to "EvreLin" and an empty title or
            // description stays empty.
            int offsets = filePath.LastIndexOf("\\");
            int offsete = filePath.LastIndexOf(".");
            if (offsets != -1)
            {
                if (offsete == -1)
                {
                    // With no dot in the path, everything after the last backslash is used.
                    tempstr = filePath.Substring(offsets + "\\".Length);
                }
                else
                {
                    // Takes the text between the last backslash and the last dot. For
                    // C:\clips\holiday.mp4, offsets is 8 and offsete is 16, so Substring(9, 7)
                    // yields holiday.
                    tempstr = filePath.Substring(offsets + "\\".Length, offsete - offsets - "\\".Length);
                }
            }
            string key = tempstr;
            // Keeps the keyword between 2 and 25 characters. A shorter name is replaced by the
            // fixed keyword, and a longer one is cut to its first 25 characters.
            if (key.Length < 2) key = "EvreLin";
            else if (key.Length > 25) key = key.Substring(0, 25);
            newEntry.Media.Keywords = new MediaKeywords(key);

            // If description is empty use the file name.
            if (string.IsNullOrEmpty(description))
            {
                description = tempstr;
            }
            // populate required Title element
            if (string.IsNullOrEmpty(title))
            {
                title = tempstr;
            }
            // Only the title is shortened. More than 30 characters become the first 30 plus "...",
            // so the result is 33 characters at most. The description is sent uncut.
            string session_title = title;
            if (session_title.Length > 30)
            {
                session_title = session_title.Substring(0, 30);
                session_title = session_title + "...";
            }
            newEntry.Media.Title = new MediaTitle(session_title);
            newEntry.Media.Description = new MediaDescription(description);

            newEntry.Private = _private;
            
            YouTubeEntry createdEntry = null;
            bool fail_reconnect = false;
            do
            {
                try
                {
                    // Saves the service's keep-alive and timeout values so they can be put back
                    // after the upload. The 480000 ms timeout allows 8 minutes for the upload
                    // request.
                    bool oldkeepalive = youtube.RequestFactory.KeepAlive;
                    int oldtimeout = youtube.RequestFactory.Timeout;
                    youtube.RequestFactory.KeepAlive = false; //make the cancel work
                    youtube.RequestFactory.Timeout = 480000;
                    createdEntry = youtube.Upload(newEntry);
                    youtube.RequestFactory.KeepAlive = oldkeepalive;
                    youtube.RequestFactory.Timeout = oldtimeout;
                    fail_reconnect = false;
                    ret = ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS;
                }
                catch (Exception e)
                {
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "YoutubeAPI", String.Format("::UploadVideo fail: {0}", e.Message));
                    ret = check_exception(e);
                }
            } while (fail_reconnect);

            if (ret == ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS && createdEntry != null)
            {
                // The id is the text after "video:" in the entry's id URI, so an id ending in
                // video:abc123 gives abc123.
                videoId = createdEntry.Id.Uri.Content.Substring(createdEntry.Id.Uri.Content.IndexOf("video:") + "video:".Length);
                // For a draft entry, the state name decides the code. "rejected" gives
                // CODE_PROCESSING_VIDEO, "failed" gives CODE_TIMEOUT, and any other state keeps
                // CODE_SUCCESS with the id already set.
                if (createdEntry.IsDraft)
                {
                    string upload_state = createdEntry.State.Attributes["name"].ToString();
                    if ("rejected" == upload_state) ret = ENUM_ALRIRIO_RETURN_CODE.CODE_PROCESSING_VIDEO;
                    else if ("failed" == upload_state) ret = ENUM_ALRIRIO_RETURN_CODE.CODE_TIMEOUT;
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes the video by appending its id to the signed-in user's uploads URI. Returns
        /// CODE_SUCCESS unless Delete throws.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE DeleteVideo(string videoId)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS;
            try
            {
                string uri =YouTubeQuery.CreateUserUri("default") + "/" + videoId;
                youtube.Delete(new Uri(uri));
            }
            catch (Exception e)
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "YoutubeAPI", String.Format("::DeleteVideo fail: {0}", e.Message));
                ret = check_exception(e);
            }
            return ret;
        }

        /// <summary>
        /// Fetches the signed-in user's profile entry and returns its UserName. A null result
        /// leaves youtubeId null while the code stays CODE_SUCCESS. A response of another entry
        /// type makes the cast throw, and that exception goes through check_exception.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetYoutubeID(out string youtubeId)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.CODE_SUCCESS;
            youtubeId = null;
            try
            {
                string path= @"http://gdata.youtube.com/feeds/api/users/default";
                ProfileEntry profile=(Google.GData.YouTube.ProfileEntry) youtube.Get(path);
                if (profile != null)
                {
                    youtubeId = profile.UserName;
                }
            }
            catch(Exception e)
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "YoutubeAPI", String.Format("::GetYoutubeID fail: {0}", e.Message));
                ret = check_exception(e);
            }
            return ret;
        }
        #endregion
    }
}
