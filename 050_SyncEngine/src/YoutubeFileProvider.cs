using System;
using System.Collections.Generic;
using System.IO;
using CallaTo;
using EvreLin.IPCUtility;
using Google.YouTube;
using YoutubeSyncApp;

namespace SyncEngine
{
    /// <summary>
    /// The videos of a YouTube account, keyed by video id, for the "Google-Youtube" side of a
    /// pair: a video file saved to it is uploaded under its file name, a deletion deletes the
    /// video. Its items carry the video's title; no file is downloaded.
    /// </summary>
    public class YoutubeFileProvider : QuataLix
    {
        private readonly YoutubeAPI youtube = new YoutubeAPI();
        private string _account = string.Empty;
        private string _password = string.Empty;
        private bool connected;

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
            List<Video> videos;
            ENUM_ALRIRIO_RETURN_CODE ret = youtube.GetVideos(out videos);
            if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
            {
                SendErrorReport(this, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.VIDEO, ret), new Exception("<UpdateLocalItems> GetVideos fail: " + (int)ret));
                return;
            }
            foreach (Video video in videos)
            {
                CallaTo.CallaTo item = new CallaTo.CallaTo();
                item.strPathName = video.Title;
                localItems[video.VideoId] = item;
                localLastModificationTimesUtc[video.VideoId] = video.Updated.ToUniversalTime();
            }
        }

        protected override CallaTo.CallaTo GetLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            CallaTo.CallaTo item;
            return localItems.TryGetValue(itemUri, out item) ? item : null;
        }

        /// <summary>Uploads the file; a video already there is left as it is.</summary>
        protected override bool SaveLocalItem(ItemMetadata savingItem, CallaTo.CallaTo aFS, out DateTime newLastWriteTimeUtc, ref int errorCode)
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
