// Stand-in for the Google Data client library's Media RSS elements (namespace
// Google.GData.Extensions.MediaRss) and its file upload source: the title, description,
// keywords, categories and content link of a photo or video.
using System;
using System.Collections.Generic;
using Google.GData.Client;

namespace Google.GData.Extensions.MediaRss
{
    [Serializable]
    public class MediaTitle : AtomTextConstruct
    {
        public MediaTitle() { }
        public MediaTitle(string text) : base(text) { }
    }

    [Serializable]
    public class MediaDescription : AtomTextConstruct
    {
        public MediaDescription() { }
        public MediaDescription(string text) : base(text) { }
    }

    [Serializable]
    public class MediaKeywords : AtomTextConstruct
    {
        public MediaKeywords() { }
        public MediaKeywords(string text) : base(text) { }
    }

    [Serializable]
    public class MediaCategory
    {
        public MediaCategory(string value, string scheme)
        {
            Value = value;
            Scheme = scheme;
        }

        public string Value { get; set; }
        public string Scheme { get; set; }
    }

    /// <summary>
    /// Where the file of a photo or video is fetched.
    /// </summary>
    [Serializable]
    public class MediaContent
    {
        public string Url { get; set; }
        public string Type { get; set; }
    }

    [Serializable]
    public class MediaGroup
    {
        public MediaGroup()
        {
            Categories = new List<MediaCategory>();
            Content = new MediaContent();
        }

        public MediaTitle Title { get; set; }
        public MediaDescription Description { get; set; }
        public MediaKeywords Keywords { get; set; }
        public List<MediaCategory> Categories { get; private set; }
        public MediaContent Content { get; set; }
    }
}

namespace Google.GData.Client
{
    /// <summary>
    /// A file to upload with an entry, and its content type.
    /// </summary>
    public class MediaFileSource
    {
        public MediaFileSource(string fileName, string contentType)
        {
            FileName = fileName;
            ContentType = contentType;
        }

        public string FileName { get; private set; }
        public string ContentType { get; private set; }
    }
}
