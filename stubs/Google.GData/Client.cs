// Stand-in for the Google Data client library's core (namespace Google.GData.Client): Atom
// entries, feeds and queries, the service with its sign-in and request factory, and the exceptions
// that the program catches. The Google servers cannot be reached here: a service keeps what it is
// sent in the local store (LocalStore.cs) and answers queries from there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

namespace Google.GData.Client
{
    [Serializable]
    public class AtomUri
    {
        public AtomUri(string content) { Content = content; }
        public AtomUri(Uri uri) : this(uri == null ? null : uri.ToString()) { }
        public string Content { get; set; }
        public override string ToString() { return Content; }
    }

    [Serializable]
    public class AtomId
    {
        public AtomId(string uri) { Uri = new AtomUri(uri); }
        public AtomUri Uri { get; set; }
        public string AbsoluteUri { get { return Uri.Content; } }
    }

    [Serializable]
    public class AtomTextConstruct
    {
        public AtomTextConstruct() { }
        public AtomTextConstruct(string text) { Text = text; }
        public string Text { get; set; }
    }

    [Serializable]
    public class AtomContent
    {
        public string Content { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// One item of a feed. An entry that came from a service (a query or an insert) updates and
    /// deletes itself through that service at its edit URI.
    /// </summary>
    [Serializable]
    public class AtomEntry
    {
        [NonSerialized]
        private Service m_service;

        public AtomEntry()
        {
            Title = new AtomTextConstruct();
            Summary = new AtomTextConstruct();
            Content = new AtomContent();
        }

        public AtomId Id { get; set; }
        public AtomTextConstruct Title { get; set; }
        public AtomTextConstruct Summary { get; set; }
        public AtomContent Content { get; set; }
        public AtomUri SelfUri { get; set; }
        public AtomUri EditUri { get; set; }
        /// <summary>
        /// The feed this entry heads, where it has one (an album's photos).
        /// </summary>
        public string FeedUri { get; set; }
        public DateTime Updated { get; set; }
        public DateTime Published { get; set; }
        public string Etag { get; set; }
        public bool IsDirty { get; set; }

        public Service Service
        {
            get { return m_service; }
            set { m_service = value; }
        }

        /// <summary>
        /// Marks the entry as deleted, where its kind of entry says so.
        /// </summary>
        internal virtual void MarkDeleted()
        {
        }

        public AtomEntry Update()
        {
            if (m_service == null)
            {
                throw new InvalidOperationException("The entry has no service to update it.");
            }
            return m_service.Update(this);
        }

        public void Delete()
        {
            if (m_service == null)
            {
                throw new InvalidOperationException("The entry has no service to delete it.");
            }
            m_service.Delete(this);
        }
    }

    public class AtomEntryCollection : List<AtomEntry>
    {
    }

    public class AtomFeed
    {
        public AtomFeed() { Entries = new AtomEntryCollection(); }
        public AtomEntryCollection Entries { get; private set; }
        /// <summary>
        /// The URI of the next page, or null on the last one.
        /// </summary>
        public string NextChunk { get; set; }
        public Service Service { get; set; }
    }

    /// <summary>
    /// A feed URI with paging: start-index (from 1) and max-results in the query string.
    /// </summary>
    public class FeedQuery
    {
        public FeedQuery() { }

        public FeedQuery(string uri)
        {
            Uri = new Uri(uri);
        }

        private Uri m_uri;

        public Uri Uri
        {
            get { return m_uri; }
            set
            {
                m_uri = value;
                BaseAddress = value.GetLeftPart(UriPartial.Path);
                foreach (string pair in value.Query.TrimStart('?').Split('&'))
                {
                    string[] kv = pair.Split('=');
                    if (kv.Length == 2 && kv[0] == "start-index") StartIndex = int.Parse(kv[1]);
                    if (kv.Length == 2 && kv[0] == "max-results") NumberToRetrieve = int.Parse(kv[1]);
                }
            }
        }

        public string BaseAddress { get; private set; }
        public int StartIndex { get; set; }
        public int NumberToRetrieve { get; set; }

        /// <summary>
        /// Only entries changed after this time (updated-min).
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Whether the answer gives the deleted entries too (marked deleted).
        /// </summary>
        internal virtual bool ShowsDeleted
        {
            get { return false; }
        }

        /// <summary>
        /// Whether a stored entry belongs in the answer; queries with filters narrow it.
        /// </summary>
        internal virtual bool Matches(AtomEntry entry)
        {
            return StartDate == DateTime.MinValue || entry.Updated > StartDate.ToUniversalTime();
        }
    }

    public interface IGDataRequestFactory
    {
        IWebProxy Proxy { get; set; }
        bool KeepAlive { get; set; }
        int Timeout { get; set; }
    }

    public class GDataRequestFactory : IGDataRequestFactory
    {
        public GDataRequestFactory(string userAgent)
        {
            KeepAlive = true;
            Timeout = 100000;
        }

        public IWebProxy Proxy { get; set; }
        public bool KeepAlive { get; set; }
        public int Timeout { get; set; }
    }

    public class GDataGAuthRequestFactory : GDataRequestFactory
    {
        public GDataGAuthRequestFactory(string service, string applicationName) : base(applicationName)
        {
        }
    }

    /// <summary>
    /// A Google service for one application. Sign-in (setUserCredentials, then a token query, or a
    /// token from an earlier sign-in) is checked against the accounts of the local store; the
    /// requests then read and write that account's items there.
    /// </summary>
    public class Service
    {
        private string m_user;
        private string m_password;
        private string m_token;

        public Service(string applicationName) : this(null, applicationName)
        {
        }

        public Service(string serviceName, string applicationName)
        {
            ServiceName = serviceName;
            Application = applicationName;
            RequestFactory = new GDataGAuthRequestFactory(serviceName, applicationName);
        }

        public string ServiceName { get; protected set; }
        public string Application { get; private set; }
        public IGDataRequestFactory RequestFactory { get; set; }

        public void setUserCredentials(string username, string password)
        {
            m_user = username;
            m_password = password;
            m_token = null;
        }

        /// <summary>
        /// Signs in with the credentials given to setUserCredentials and returns the token.
        /// </summary>
        public string QueryAuthenticationToken()
        {
            LocalStore.Account account = LocalStore.SignIn(m_user, m_password, ServiceName);
            m_token = account.Token;
            return m_token;
        }

        public string QueryClientLoginToken()
        {
            return QueryAuthenticationToken();
        }

        public void SetAuthenticationToken(string token)
        {
            m_token = token;
        }

        /// <summary>
        /// The signed-in account: by token where one was set, else by the credentials.
        /// </summary>
        internal LocalStore.Account Account
        {
            get
            {
                if (m_token == null && m_user != null)
                {
                    QueryAuthenticationToken();
                }
                return LocalStore.FromToken(m_token, ServiceName);
            }
        }

        public AtomFeed Query(FeedQuery feedQuery)
        {
            return Query(feedQuery, new AtomFeed());
        }

        /// <summary>
        /// Fills the given feed with the stored entries at the query's URI: the one entry of an
        /// entry URI, or one page of a feed's entries, oldest change first.
        /// </summary>
        protected TFeed Query<TFeed>(FeedQuery feedQuery, TFeed feed) where TFeed : AtomFeed
        {
            LocalStore.Account account = Account;
            feed.Service = this;
            string uri = feedQuery.BaseAddress;
            List<AtomEntry> found = new List<AtomEntry>();
            if (LocalStore.IsEntryUri(uri))
            {
                found.Add(LocalStore.Load(account, uri));
            }
            else
            {
                foreach (AtomEntry entry in LocalStore.List(account, uri, feedQuery.ShowsDeleted))
                {
                    if (feedQuery.Matches(entry))
                    {
                        found.Add(entry);
                    }
                }
                found.Sort(delegate(AtomEntry a, AtomEntry b) { return a.Updated.CompareTo(b.Updated); });
            }
            int start = Math.Max(feedQuery.StartIndex, 1);
            int count = feedQuery.NumberToRetrieve > 0 ? feedQuery.NumberToRetrieve : int.MaxValue;
            for (int i = start - 1; i < found.Count && i - (start - 1) < count; i++)
            {
                found[i].Service = this;
                feed.Entries.Add(found[i]);
            }
            if (start - 1 + feed.Entries.Count < found.Count)
            {
                feed.NextChunk = uri + "?start-index=" + (start + feed.Entries.Count) + "&max-results=" + feedQuery.NumberToRetrieve;
            }
            return feed;
        }

        /// <summary>
        /// The stored media (a photo) at the URI.
        /// </summary>
        public Stream Query(Uri queryUri)
        {
            return LocalStore.OpenMedia(Account, queryUri.ToString());
        }

        public AtomEntry Get(string uri)
        {
            AtomEntry entry = LocalStore.Load(Account, uri);
            entry.Service = this;
            return entry;
        }

        public TEntry Insert<TEntry>(Uri feedUri, TEntry entry) where TEntry : AtomEntry
        {
            return (TEntry)Insert(feedUri, (AtomEntry)entry);
        }

        /// <summary>
        /// Stores a new entry in the feed and returns it with its id, links, time and etag.
        /// </summary>
        public AtomEntry Insert(Uri feedUri, AtomEntry entry)
        {
            LocalStore.Account account = Account;
            string feed = LocalStore.Canonical(account, feedUri.GetLeftPart(UriPartial.Path));
            PrepareInsert(account, feed, entry);
            entry.Service = this;
            LocalStore.Save(account, entry);
            return entry;
        }

        /// <summary>
        /// Uploads a file (a photo) into the feed; the slug names it.
        /// </summary>
        public AtomEntry Insert(Uri uriTarget, Stream input, string contentType, string slugHeader)
        {
            LocalStore.Account account = Account;
            string feed = LocalStore.Canonical(account, uriTarget.GetLeftPart(UriPartial.Path));
            AtomEntry entry = CreateMediaEntry(account, feed, contentType, slugHeader);
            PrepareInsert(account, feed, entry);
            entry.Service = this;
            LocalStore.SaveMedia(account, MediaUriOf(entry), input);
            LocalStore.Save(account, entry);
            return entry;
        }

        /// <summary>
        /// The entry a media upload makes; services that take uploads say what it is.
        /// </summary>
        protected virtual AtomEntry CreateMediaEntry(LocalStore.Account account, string feed, string contentType, string slug)
        {
            throw LocalStore.Error(HttpStatusCode.BadRequest, "Media uploads are not supported by this feed.");
        }

        protected virtual string MediaUriOf(AtomEntry entry)
        {
            return entry.SelfUri.Content;
        }

        /// <summary>
        /// Gives a new entry its place in the feed: the key after the feed URI, its links and id.
        /// </summary>
        protected virtual void PrepareInsert(LocalStore.Account account, string feed, AtomEntry entry)
        {
            string uri = feed + "/" + LocalStore.NewId();
            entry.Id = new AtomId(uri);
            entry.SelfUri = new AtomUri(uri);
            entry.EditUri = new AtomUri(uri);
            entry.Published = DateTime.UtcNow;
        }

        public TEntry Update<TEntry>(TEntry entry) where TEntry : AtomEntry
        {
            return (TEntry)Update((AtomEntry)entry);
        }

        /// <summary>
        /// Replaces the stored entry at the entry's edit URI; it must still be there.
        /// </summary>
        public AtomEntry Update(AtomEntry entry)
        {
            LocalStore.Account account = Account;
            LocalStore.Load(account, entry.EditUri.Content);
            entry.Service = this;
            LocalStore.Save(account, entry);
            entry.IsDirty = false;
            return entry;
        }

        public void Delete(AtomEntry entry)
        {
            Delete(new Uri(entry.EditUri.Content));
        }

        public void Delete(Uri uriTarget)
        {
            Delete(uriTarget, null);
        }

        /// <summary>
        /// Removes the entry at the URI, with its media and the feed it heads. With an etag, an
        /// entry changed since that etag was read is kept and the request fails (412).
        /// </summary>
        public void Delete(Uri uriTarget, string etag)
        {
            LocalStore.Account account = Account;
            AtomEntry stored = LocalStore.Load(account, uriTarget.ToString());
            if (!String.IsNullOrEmpty(etag) && etag != "*" && stored.Etag != etag)
            {
                throw LocalStore.Error(HttpStatusCode.PreconditionFailed, "Etags mismatch: the entry was changed since it was read.");
            }
            LocalStore.Remove(account, stored, MediaUriOf(stored));
        }
    }

    /// <summary>
    /// Settings of the typed request classes (Google.Contacts.ContactsRequest and the like).
    /// </summary>
    public class RequestSettings
    {
        public RequestSettings(string applicationName)
        {
            Application = applicationName;
        }

        public RequestSettings(string applicationName, string userName, string passWord) : this(applicationName)
        {
            UserName = userName;
            Password = passWord;
        }

        public RequestSettings(string applicationName, string authSubToken) : this(applicationName)
        {
            Token = authSubToken;
        }

        public string Application { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string Token { get; private set; }
        public bool AutoPaging { get; set; }
        public int Timeout { get; set; }

        internal void SignIn(Service service)
        {
            if (Token != null)
            {
                service.SetAuthenticationToken(Token);
            }
            else
            {
                service.setUserCredentials(UserName, Password);
            }
        }
    }

    /// <summary>
    /// A typed feed of a request class; with AutoPaging its Entries run over every page.
    /// </summary>
    public class Feed<T> where T : Entry, new()
    {
        private readonly Service m_service;
        private readonly FeedQuery m_query;
        private readonly bool m_autoPaging;

        internal Feed(Service service, FeedQuery query, bool autoPaging)
        {
            m_service = service;
            m_query = query;
            m_autoPaging = autoPaging;
        }

        public IEnumerable<T> Entries
        {
            get
            {
                FeedQuery query = m_query;
                while (query != null)
                {
                    AtomFeed page = m_service.Query(query);
                    foreach (AtomEntry atom in page.Entries)
                    {
                        T item = new T();
                        item.AtomEntry = atom;
                        yield return item;
                    }
                    query = (m_autoPaging && page.NextChunk != null) ? new FeedQuery(page.NextChunk) : null;
                }
            }
        }
    }

    /// <summary>
    /// Base of the typed items of the request classes: a view over an Atom entry.
    /// </summary>
    public class Entry
    {
        public AtomEntry AtomEntry { get; set; }

        public string Title
        {
            get { return AtomEntry.Title.Text; }
            set { AtomEntry.Title.Text = value; }
        }

        public string Summary
        {
            get { return AtomEntry.Summary.Text; }
            set { AtomEntry.Summary.Text = value; }
        }

        public DateTime Updated { get { return AtomEntry.Updated; } }
        public string Id { get { return AtomEntry.Id.AbsoluteUri; } }
    }

    /// <summary>
    /// Base of the typed request classes.
    /// </summary>
    public class FeedRequest<TService> where TService : Service
    {
        protected FeedRequest(RequestSettings settings, TService service)
        {
            Settings = settings;
            Service = service;
            settings.SignIn(service);
        }

        public RequestSettings Settings { get; private set; }
        public TService Service { get; private set; }

        public Feed<T> Get<T>(Uri uri) where T : Entry, new()
        {
            return new Feed<T>(Service, new FeedQuery(uri.ToString()), Settings.AutoPaging);
        }
    }

    [Serializable]
    public class LoggedException : Exception
    {
        public LoggedException() { }
        public LoggedException(string msg) : base(msg) { }
        public LoggedException(string msg, Exception innerException) : base(msg, innerException) { }
        protected LoggedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// The result code, where the program reads it through reflection as a non-public member
        /// (so it was on the device's framework).
        /// </summary>
        internal new int HResult
        {
            get { return base.HResult; }
            set { base.HResult = value; }
        }
    }

    /// <summary>
    /// A request that failed at the server (ResponseString and Response say how) or on the way
    /// to it (then InnerException is the WebException).
    /// </summary>
    [Serializable]
    public class GDataRequestException : LoggedException
    {
        public GDataRequestException(string msg) : base(msg) { }

        public GDataRequestException(string msg, Exception innerException) : base(msg, innerException)
        {
            if (innerException != null)
            {
                HResult = innerException.HResult;
            }
        }

        public GDataRequestException(string msg, WebResponse response) : base(msg)
        {
            Response = response;
        }

        protected GDataRequestException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public string ResponseString { get; set; }
        public WebResponse Response { get; set; }
    }

    [Serializable]
    public class ClientFeedException : LoggedException
    {
        public ClientFeedException(string msg) : base(msg) { }
        protected ClientFeedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The account may not use the service (it has none linked).
    /// </summary>
    [Serializable]
    public class AuthenticationException : LoggedException
    {
        public AuthenticationException(string msg) : base(msg) { }
        protected AuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The account is unknown or the password wrong.
    /// </summary>
    [Serializable]
    public class InvalidCredentialsException : AuthenticationException
    {
        public InvalidCredentialsException(string msg) : base(msg) { }
        protected InvalidCredentialsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
