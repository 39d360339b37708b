// Stand-in for the Google Data client library's Picasa Web Albums API (namespaces
// Google.GData.Photos and Google.Picasa): the Picasa service, album and photo queries, feeds and
// entries, and the accessors that read an entry's album or photo values. Albums live in the local
// store under picasaweb.google.com/data/feed/api/user/<account>/albumid/<id>, their photos one
// level deeper under photoid/<id>, each photo's file beside its entry. Photos uploaded to the
// album "default" go to the account's Drop Box album, made on the first upload.
using System;
using System.Collections.Generic;
using Google.GData.Client;
using Google.GData.Extensions.MediaRss;

namespace Google.GData.Photos
{
    [Serializable]
    public class PicasaEntry : AtomEntry
    {
        public PicasaEntry()
        {
            Media = new MediaGroup();
            PhotoExtensions = new Dictionary<string, string>();
        }

        public MediaGroup Media { get; set; }

        /// <summary>
        /// The photo's file, where the entry is a photo.
        /// </summary>
        public AtomUri MediaUri { get; set; }

        public bool IsAlbum { get { return GetValue("kind") == "album"; } }
        public bool IsPhoto { get { return GetValue("kind") == "photo"; } }

        /// <summary>
        /// The gphoto values of the entry: kind, id, albumid, access.
        /// </summary>
        internal Dictionary<string, string> PhotoExtensions { get; private set; }

        internal string GetValue(string name)
        {
            string value;
            return PhotoExtensions.TryGetValue(name, out value) ? value : null;
        }

        internal void SetValue(string name, string value)
        {
            PhotoExtensions[name] = value;
        }
    }

    [Serializable]
    public class AlbumEntry : PicasaEntry
    {
        public AlbumEntry() { SetValue("kind", "album"); }
    }

    [Serializable]
    public class PhotoEntry : PicasaEntry
    {
        public PhotoEntry() { SetValue("kind", "photo"); }
    }

    public class PicasaFeed : AtomFeed
    {
    }

    public class PicasaQuery : FeedQuery
    {
        public const string picasaBaseUri = "http://picasaweb.google.com/data/feed/api/user/";

        public PicasaQuery(string queryUri) : base(queryUri) { }

        public static string CreatePicasaUri(string userID)
        {
            return picasaBaseUri + userID;
        }

        public static string CreatePicasaUri(string userID, string albumID)
        {
            return CreatePicasaUri(userID) + "/albumid/" + albumID;
        }
    }

    public class AlbumQuery : PicasaQuery
    {
        public AlbumQuery(string queryUri) : base(queryUri) { }
    }

    public class PhotoQuery : PicasaQuery
    {
        public PhotoQuery(string queryUri) : base(queryUri) { }
    }

    /// <summary>
    /// Reads and sets the album values of an entry.
    /// </summary>
    public class AlbumAccessor
    {
        private readonly PicasaEntry m_entry;

        public AlbumAccessor(PicasaEntry entry) { m_entry = entry; }

        public string Id { get { return m_entry.GetValue("id"); } }

        /// <summary>
        /// public, private or protected (visible to those with the link); public until set.
        /// </summary>
        public string Access
        {
            get { return m_entry.GetValue("access") ?? "public"; }
            set { m_entry.SetValue("access", value); }
        }

        public string AlbumTitle
        {
            get { return m_entry.Title.Text; }
            set { m_entry.Title.Text = value; }
        }

        /// <summary>
        /// The album's short name, as in its web address.
        /// </summary>
        public string Name
        {
            get { return m_entry.GetValue("name"); }
            set { m_entry.SetValue("name", value); }
        }
    }

    /// <summary>
    /// Reads the photo values of an entry.
    /// </summary>
    public class PhotoAccessor
    {
        private readonly PicasaEntry m_entry;

        public PhotoAccessor(PicasaEntry entry) { m_entry = entry; }

        public string Id { get { return m_entry.GetValue("id"); } }
        public string AlbumId { get { return m_entry.GetValue("albumid"); } }

        public string PhotoTitle
        {
            get { return m_entry.Title.Text; }
            set { m_entry.Title.Text = value; }
        }
    }

    /// <summary>
    /// The albums and photos of the signed-in account.
    /// </summary>
    public class PicasaService : Service
    {
        public const string GPicasaService = "picasa";
        private const string DropBox = "default";

        public PicasaService(string applicationName) : base(GPicasaService, applicationName)
        {
        }

        public PicasaFeed Query(PicasaQuery feedQuery)
        {
            return Query(feedQuery, new PicasaFeed());
        }

        public PicasaEntry Insert(Uri feedUri, PicasaEntry entry)
        {
            return (PicasaEntry)base.Insert(feedUri, entry);
        }

        /// <summary>
        /// An album is keyed albumid/ID under the user's feed and heads the feed of its photos; a
        /// photo is keyed photoid/ID under its album's feed, which must exist (the Drop Box is made).
        /// </summary>
        protected override void PrepareInsert(LocalStore.Account account, string feed, AtomEntry entry)
        {
            PicasaEntry picasaEntry = (PicasaEntry)entry;
            string id = LocalStore.NewId();
            string key;
            if (picasaEntry.IsAlbum)
            {
                key = "/albumid/" + id;
                picasaEntry.FeedUri = feed + key;
            }
            else
            {
                string album = feed.Substring(feed.LastIndexOf('/') + 1);
                string albumEntry = feed.Replace("/data/feed/", "/data/entry/");
                if (!LocalStore.Exists(account, albumEntry))
                {
                    if (album != DropBox)
                    {
                        throw LocalStore.Error(System.Net.HttpStatusCode.NotFound, "No album found.");
                    }
                    AlbumEntry dropBox = new AlbumEntry();
                    dropBox.Title.Text = "Drop Box";
                    new AlbumAccessor(dropBox).Access = "private";
                    dropBox.SetValue("id", DropBox);
                    dropBox.FeedUri = feed;
                    SetLinks(dropBox, albumEntry);
                    LocalStore.Save(account, dropBox);
                }
                key = "/photoid/" + id;
                picasaEntry.SetValue("albumid", album);
                picasaEntry.MediaUri = new AtomUri(feed.Replace("/data/feed/", "/data/media/") + key);
                picasaEntry.Media.Content.Url = picasaEntry.MediaUri.Content;
            }
            picasaEntry.SetValue("id", id);
            SetLinks(picasaEntry, feed.Replace("/data/feed/", "/data/entry/") + key);
        }

        private static void SetLinks(AtomEntry entry, string uri)
        {
            entry.Id = new AtomId(uri);
            entry.SelfUri = new AtomUri(uri);
            entry.EditUri = new AtomUri(uri);
            entry.Published = DateTime.UtcNow;
        }

        protected override AtomEntry CreateMediaEntry(LocalStore.Account account, string feed, string contentType, string slug)
        {
            PhotoEntry photo = new PhotoEntry();
            photo.Title.Text = slug;
            photo.Media.Content.Type = contentType;
            return photo;
        }

        protected override string MediaUriOf(AtomEntry entry)
        {
            PicasaEntry picasaEntry = (PicasaEntry)entry;
            return picasaEntry.MediaUri == null ? null : picasaEntry.MediaUri.Content;
        }
    }
}

namespace Google.Picasa
{
    using Google.GData.Photos;

    public class Album : Entry
    {
        private AlbumAccessor Accessor { get { return new AlbumAccessor((PicasaEntry)AtomEntry); } }

        public string Access
        {
            get { return Accessor.Access; }
            set { Accessor.Access = value; }
        }

        public new string Id { get { return Accessor.Id; } }
    }

    public class Photo : Entry
    {
        private PhotoAccessor Accessor { get { return new PhotoAccessor((PicasaEntry)AtomEntry); } }

        public new string Id { get { return Accessor.Id; } }
        public string AlbumId { get { return Accessor.AlbumId; } }
    }
}
