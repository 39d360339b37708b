// Stand-in for the Google Data client library's YouTube API (namespaces Google.GData.YouTube and
// Google.YouTube): the YouTube service with its upload, the uploads feed of an account, its
// profile, and the request class that lists videos. Uploaded videos live in the local store under
// gdata.youtube.com/feeds/api/users/<account>/uploads/<id>, each video's file beside its entry.
using System;
using System.Collections.Generic;
using System.IO;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.YouTube
{
    [Serializable]
    public class MediaGroup : Google.GData.Extensions.MediaRss.MediaGroup
    {
    }

    /// <summary>
    /// The processing state of an upload that is still a draft.
    /// </summary>
    [Serializable]
    public class State
    {
        public State() { Attributes = new Dictionary<string, object>(); }
        public Dictionary<string, object> Attributes { get; private set; }
    }

    [Serializable]
    public class YouTubeEntry : AtomEntry
    {
        [NonSerialized]
        private MediaFileSource m_mediaSource;

        public MediaGroup Media { get; set; }
        public bool Private { get; set; }
        public bool IsDraft { get; set; }
        public State State { get; set; }

        /// <summary>
        /// The file that Upload sends.
        /// </summary>
        public MediaFileSource MediaSource
        {
            get { return m_mediaSource; }
            set { m_mediaSource = value; }
        }

        /// <summary>
        /// The id after "video:" in the entry's id.
        /// </summary>
        public string VideoId
        {
            get { return Id == null ? null : Id.AbsoluteUri.Substring(Id.AbsoluteUri.LastIndexOf(':') + 1); }
        }
    }

    [Serializable]
    public class ProfileEntry : AtomEntry
    {
        public string UserName { get; set; }
    }

    public class YouTubeFeed : AtomFeed
    {
    }

    public class YouTubeQuery : FeedQuery
    {
        public const string DefaultUploads = "http://gdata.youtube.com/feeds/api/users/default/uploads";
        private const string UsersBase = "http://gdata.youtube.com/feeds/api/users/";

        public YouTubeQuery(string queryUri) : base(queryUri) { }

        public static string CreateUserUri(string user)
        {
            return UsersBase + user + "/uploads";
        }

        internal static bool IsProfileUri(string uri)
        {
            string rest = uri.TrimEnd('/');
            return rest.StartsWith(UsersBase) && rest.Substring(UsersBase.Length).IndexOf('/') < 0;
        }
    }

    /// <summary>
    /// The uploads and profile of the signed-in account.
    /// </summary>
    public class YouTubeService : Service
    {
        public const string YTService = "youtube";

        public YouTubeService(string applicationName) : base(YTService, applicationName)
        {
        }

        public YouTubeFeed Query(YouTubeQuery feedQuery)
        {
            return Query(feedQuery, new YouTubeFeed());
        }

        /// <summary>
        /// Stores the entry in the account's uploads with the file of its MediaSource, which its
        /// media content links; the video's title and description are those of its media group.
        /// </summary>
        public YouTubeEntry Upload(YouTubeEntry entry)
        {
            return Upload("default", entry);
        }

        public YouTubeEntry Upload(string userName, YouTubeEntry entry)
        {
            using (FileStream file = File.OpenRead(entry.MediaSource.FileName))
            {
                LocalStore.Account account = Account;
                string feed = LocalStore.Canonical(account, YouTubeQuery.CreateUserUri(userName));
                PrepareInsert(account, feed, entry);
                if (entry.Media != null && entry.Media.Title != null)
                {
                    entry.Title.Text = entry.Media.Title.Text;
                }
                if (entry.Media != null && entry.Media.Description != null)
                {
                    entry.Summary.Text = entry.Media.Description.Text;
                }
                entry.Service = this;
                // The entry links its file, which a query of that link reads back.
                if (entry.Media == null)
                {
                    entry.Media = new MediaGroup();
                }
                entry.Media.Content.Url = MediaUriOf(entry);
                entry.Media.Content.Type = entry.MediaSource.ContentType;
                LocalStore.SaveMedia(account, MediaUriOf(entry), file);
                LocalStore.Save(account, entry);
            }
            return entry;
        }

        protected override void PrepareInsert(LocalStore.Account account, string feed, AtomEntry entry)
        {
            base.PrepareInsert(account, feed, entry);
            entry.Id = new AtomId("tag:youtube.com,2008:video:" + entry.SelfUri.Content.Substring(feed.Length + 1));
        }

        /// <summary>
        /// A user's URI answers with the profile: its user name is the account's name before the @.
        /// </summary>
        public new AtomEntry Get(string uri)
        {
            if (YouTubeQuery.IsProfileUri(uri))
            {
                LocalStore.Account account = Account;
                ProfileEntry profile = new ProfileEntry();
                profile.UserName = account.Name.Substring(0, account.Name.IndexOf('@'));
                profile.Title.Text = profile.UserName;
                return profile;
            }
            return base.Get(uri);
        }
    }
}

namespace Google.YouTube
{
    using Google.GData.YouTube;

    public class YouTubeRequestSettings : RequestSettings
    {
        public YouTubeRequestSettings(string applicationName, string client, string developerKey, string userName, string passWord)
            : base(applicationName, userName, passWord)
        {
        }

        public YouTubeRequestSettings(string applicationName, string client, string developerKey, string authSubToken)
            : base(applicationName, authSubToken)
        {
        }
    }

    public class Video : Entry
    {
        private YouTubeEntry YouTubeEntry { get { return (YouTubeEntry)AtomEntry; } }

        public string VideoId { get { return YouTubeEntry.VideoId; } }
    }

    public class YouTubeRequest : FeedRequest<YouTubeService>
    {
        public YouTubeRequest(YouTubeRequestSettings settings) : base(settings, new YouTubeService(settings.Application))
        {
        }
    }
}
