using System;
using System.Collections.Generic;
using System.IO;
using CallaTo;
using EvreLin.IPCUtility;
using Google.GData.YouTube;
using Google.YouTube;
using TelriRen;
using YoutubeSyncApp;

namespace SyncEngine
{
    /// <summary>
    /// The videos of a YouTube account, keyed by video id, for the "Google-Youtube" side of a
    /// pair. The engine syncs YouTube pairs from this side to the video folder: an item is named
    /// by the video's title and the file type of its content, and reading it downloads the video.
    /// A video file saved to it is uploaded under its file name, a deletion deletes the video.
    /// </summary>
    public class YoutubeFileProvider : FileProvider
    {
        private readonly YoutubeAPI youtube = new YoutubeAPI();
        private string _account = string.Empty;
        private string _password = string.Empty;
        private bool connected;
        private readonly Dictionary<string, Video> videos = new Dictionary<string, Video>();
        // The file types that YoutubeAPI uploads, by content type; any other is an MPEG file.
        private static readonly string[][] contentTypes = new string[][] {
            new string[] { "video/x-msvideo", ".avi" }, new string[] { "video/x-ms-wmv", ".wmv" },
            new string[] { "video/quicktime", ".mov" }, new string[] { "video/mp4", ".mp4" },
            new string[] { "video/3gpp", ".3gp" }, new string[] { "video/x-flv", ".flv" } };

        public YoutubeFileProvider(string providerUri)
            : base(providerUri)
        {
            RunInPosition = CodePosition.Any;
        }

        public void SetAccountPassword(string account, string password)
        {
            _account = account;
            _password = password;
            connected = false;
        }

        private void Connect()
        {
            if (!connected)
            {
                string token;
                ENUM_ALRIRIO_RETURN_CODE ret = youtube.Connect(_account, _password, out token);
                if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                {
                    throw new Exception("YouTube sign-in failed: " + ret);
                }
                connected = true;
            }
        }

        protected override void GenerateRequiredLocalItems(List<string> itemUri)
        {
        }

        /// <summary>The metadata files go in the usual folder, MetadataDir and the provider URI.</summary>
        protected override void InitMetadataStore()
        {
        }

        protected override void UpdateLocalItems()
        {
            localItems.Clear();
            localLastModificationTimesUtc.Clear();
            CheckCancel();
            Connect();
            videos.Clear();
            List<Video> list;
            ENUM_ALRIRIO_RETURN_CODE ret = youtube.GetVideos(out list);
            if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
            {
                SendErrorReport(this, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.VIDEO, ret), new Exception("<UpdateLocalItems> GetVideos fail: " + (int)ret));
                return;
            }
            // An account without videos gives no list.
            foreach (Video video in list ?? new List<Video>())
            {
                CallaTo.FileRecord item = new CallaTo.FileRecord();
                item.strPathName = FileName(video);
                videos[video.VideoId] = video;
                localItems[video.VideoId] = item;
                localLastModificationTimesUtc[video.VideoId] = video.Updated.ToUniversalTime();
            }
        }

        /// <summary>The video's title, made a file name, with the extension of its content type.</summary>
        private static string FileName(Video video)
        {
            string name = video.Title;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            string type = ((YouTubeEntry)video.AtomEntry).Media.Content.Type;
            string extension = ".mpg";
            foreach (string[] contentType in contentTypes)
            {
                if (contentType[0] == type)
                {
                    extension = contentType[1];
                }
            }
            return name.Replace('\\', '_') + extension;
        }

        /// <summary>Downloads the video into a temporary file, which the folder's provider moves in.</summary>
        private string Download(Video video)
        {
            YouTubeEntry entry = (YouTubeEntry)video.AtomEntry;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + Path.GetExtension(FileName(video)));
            using (Stream content = entry.Service.Query(new Uri(entry.Media.Content.Url)))
            using (FileStream output = File.Create(file))
            {
                content.CopyTo(output);
            }
            return file;
        }

        protected override CallaTo.FileRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            CallaTo.FileRecord item;
            if (!localItems.TryGetValue(itemUri, out item))
            {
                errorCode = 23;
                return null;
            }
            Video video;
            if (videos.TryGetValue(itemUri, out video) && String.IsNullOrEmpty(item.strFullPath))
            {
                try
                {
                    item.strFullPath = Download(video);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("YoutubeFileProvider", Level.Error, "Cannot download the video " + itemUri + ": " + ex.Message);
                    errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.VIDEO, ENUM_ALRIRIO_RETURN_CODE.UNKNOWN);
                    return null;
                }
            }
            return item;
        }

        /// <summary>Uploads the file; a video already there is left as it is.</summary>
        protected override bool SaveLocalItem(ItemMetadata savingItem, CallaTo.FileRecord aFS, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            newLastWriteTimeUtc = DateTime.MinValue;
            errorCode = 0;
            if (localItems.ContainsKey(savingItem.Uri))
            {
                newLastWriteTimeUtc = localLastModificationTimesUtc[savingItem.Uri];
                return true;
            }
            if (aFS.bIsDir || !File.Exists(aFS.strFullPath))
            {
                errorCode = 23;
                return false;
            }
            string videoId;
            ENUM_ALRIRIO_RETURN_CODE ret = youtube.UploadVideo(Path.GetFileName(aFS.strPathName.TrimStart('\\')), string.Empty, true, aFS.strFullPath, out videoId);
            if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
            {
                errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.VIDEO, ret);
                return false;
            }
            savingItem.Uri = videoId;
            newLastWriteTimeUtc = DateTime.UtcNow;
            localItems[videoId] = aFS;
            localLastModificationTimesUtc[videoId] = newLastWriteTimeUtc;
            return true;
        }

        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            ENUM_ALRIRIO_RETURN_CODE ret = youtube.DeleteVideo(itemUri);
            if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
            {
                errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.VIDEO, ret);
                return false;
            }
            localItems.Remove(itemUri);
            localLastModificationTimesUtc.Remove(itemUri);
            return true;
        }
    }
}
