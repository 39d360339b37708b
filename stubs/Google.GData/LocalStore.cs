// Part of the stand-in for the Google Data client library: the local store that takes the place
// of the Google servers. Its folder is named by the environment variable EVRELIN_GOOGLE_STORE.
//   accounts.txt             one account a line: "name password [services]"; services, comma
//                            separated among contacts, calendar, picasa, youtube, default to all
//   <host>/<path>.entry      an entry, at the path of its URI ("default" as a user is the account)
//   <host>/<path>.media      the file of a photo or video entry, or a contact's photo
//   <host>/<path>.deleted    a deleted entry, marked deleted, which queries for deleted entries give
// A store folder that is not set or does not exist is an unreachable server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Google.GData.Client
{
    public static class LocalStore
    {
        public const string StoreVariable = "EVRELIN_GOOGLE_STORE";

        /// <summary>
        /// A signed-in account: its canonical name and the services it has.
        /// </summary>
        public class Account
        {
            internal Account(string name, string[] services)
            {
                Name = name;
                Services = services;
            }

            public string Name { get; private set; }
            internal string[] Services { get; private set; }

            internal string Token
            {
                get { return Convert.ToBase64String(Encoding.UTF8.GetBytes(Name)); }
            }
        }

        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable(StoreVariable);
                if (String.IsNullOrEmpty(root) || !Directory.Exists(root))
                {
                    throw new GDataRequestException("Execution of request failed",
                        new WebException("The remote name could not be resolved", WebExceptionStatus.NameResolutionFailure));
                }
                return root;
            }
        }

        /// <summary>
        /// A name without a domain is a Gmail address.
        /// </summary>
        private static string Normalize(string name)
        {
            name = (name ?? String.Empty).Trim().ToLowerInvariant();
            return name.IndexOf('@') < 0 && name.Length > 0 ? name + "@gmail.com" : name;
        }

        private static string[] FindAccount(string name)
        {
            string file = Path.Combine(Root, "accounts.txt");
            if (!File.Exists(file))
            {
                return null;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length >= 2 && !fields[0].StartsWith("#") && Normalize(fields[0]) == Normalize(name))
                {
                    return fields;
                }
            }
            return null;
        }

        private static Account Check(string[] fields, string service)
        {
            string[] services = fields.Length > 2 ? fields[2].ToLowerInvariant().Split(',') : new string[0];
            if (service != null && services.Length > 0 && Array.IndexOf(services, service) < 0)
            {
                throw new AuthenticationException("The account has no " + service + " service.");
            }
            return new Account(Normalize(fields[0]), services);
        }

        /// <summary>
        /// Checks a name and password against the accounts file; any other password is refused.
        /// </summary>
        public static Account SignIn(string name, string password, string service)
        {
            string[] fields = FindAccount(name);
            if (fields == null || fields[1] != password)
            {
                throw new InvalidCredentialsException("Invalid credentials");
            }
            return Check(fields, service);
        }

        public static Account FromToken(string token, string service)
        {
            string[] fields = null;
            if (!String.IsNullOrEmpty(token))
            {
                try
                {
                    fields = FindAccount(Encoding.UTF8.GetString(Convert.FromBase64String(token)));
                }
                catch (FormatException)
                {
                }
            }
            if (fields == null)
            {
                throw Error(HttpStatusCode.Unauthorized, "Token invalid");
            }
            return Check(fields, service);
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        /// <summary>
        /// A request refused by the server with the HTTP status.
        /// </summary>
        public static GDataRequestException Error(HttpStatusCode status, string text)
        {
            GDataRequestException e = new GDataRequestException(
                "Execution of request failed: (" + (int)status + ") " + status, LocalResponse.Create(status));
            e.ResponseString = text;
            return e;
        }

        /// <summary>
        /// The URI with "default" as the user replaced by the account's name, without its query.
        /// </summary>
        public static string Canonical(Account account, string uri)
        {
            Uri parsed = new Uri(uri);
            string[] segments = Uri.UnescapeDataString(parsed.AbsolutePath).Trim('/').Split('/');
            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i] == "default" && (i == 0 || segments[i - 1] != "albumid"))
                {
                    segments[i] = account.Name;
                }
            }
            return parsed.Scheme + "://" + parsed.Host + "/" + String.Join("/", segments);
        }

        /// <summary>
        /// Feeds end in "full" or "uploads", or are Picasa feeds (an album list or an album's
        /// photos); other URIs name one entry.
        /// </summary>
        public static bool IsEntryUri(string uri)
        {
            string path = new Uri(uri).AbsolutePath.TrimEnd('/');
            return !(path.EndsWith("/full") || path.EndsWith("/uploads") || path.Contains("/data/feed/"));
        }

        private static string PathOf(Account account, string uri)
        {
            string canonical = Canonical(account, uri).Replace("/data/entry/", "/data/feed/");
            Uri parsed = new Uri(canonical);
            return Path.Combine(Root, parsed.Host + Uri.UnescapeDataString(parsed.AbsolutePath).Replace('/', Path.DirectorySeparatorChar));
        }

        private static AtomEntry Read(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                return (AtomEntry)new BinaryFormatter().Deserialize(stream);
            }
        }

        public static AtomEntry Load(Account account, string uri)
        {
            string file = PathOf(account, uri) + ".entry";
            if (!File.Exists(file))
            {
                throw Error(HttpStatusCode.NotFound, "No entry found at " + uri);
            }
            return Read(file);
        }

        public static bool Exists(Account account, string uri)
        {
            return File.Exists(PathOf(account, uri) + ".entry");
        }

        /// <summary>
        /// The entries of a feed: those right under its URI and those one key deeper (Picasa keys
        /// are "albumid/ID" and "photoid/ID"), with the deleted ones when asked.
        /// </summary>
        public static List<AtomEntry> List(Account account, string feedUri, bool deleted)
        {
            List<AtomEntry> entries = new List<AtomEntry>();
            string folder = PathOf(account, feedUri);
            if (Directory.Exists(folder))
            {
                List<string> files = new List<string>();
                foreach (string sub in new[] { folder }.Concat(Directory.GetDirectories(folder)))
                {
                    files.AddRange(Directory.GetFiles(sub, "*.entry"));
                    files.AddRange(deleted ? Directory.GetFiles(sub, "*.deleted") : new string[0]);
                }
                foreach (string file in files)
                {
                    entries.Add(Read(file));
                }
            }
            return entries;
        }

        /// <summary>
        /// Writes the entry at its edit URI, stamped with the time and a new etag.
        /// </summary>
        public static void Save(Account account, AtomEntry entry)
        {
            string path = PathOf(account, entry.EditUri.Content);
            Write(entry, path + ".entry");
            File.Delete(path + ".deleted");
        }

        private static void Write(AtomEntry entry, string file)
        {
            // The server keeps times to the millisecond, as its feeds give them.
            DateTime now = DateTime.UtcNow;
            entry.Updated = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
            entry.Etag = "\"" + DateTime.UtcNow.Ticks.ToString("x") + "\"";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream stream = File.Create(file))
            {
                new BinaryFormatter().Serialize(stream, entry);
            }
        }

        /// <summary>
        /// Deletes the entry, with its media and the feed it heads. The entry is kept, marked
        /// deleted and stamped with the time, for the queries that ask for deleted entries, as the
        /// Google servers answered them for a while after a deletion.
        /// </summary>
        public static void Remove(Account account, AtomEntry entry, string mediaUri)
        {
            string path = PathOf(account, entry.EditUri.Content);
            File.Delete(path + ".entry");
            entry.MarkDeleted();
            Write(entry, path + ".deleted");
            if (mediaUri != null)
            {
                File.Delete(PathOf(account, mediaUri) + ".media");
            }
            if (entry.FeedUri != null)
            {
                foreach (string feed in new string[] { entry.FeedUri, entry.FeedUri.Replace("/data/feed/", "/data/media/") })
                {
                    if (Directory.Exists(PathOf(account, feed)))
                    {
                        Directory.Delete(PathOf(account, feed), true);
                    }
                }
            }
        }

        public static void SaveMedia(Account account, string uri, Stream input)
        {
            string file = PathOf(account, uri) + ".media";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream output = File.Create(file))
            {
                input.CopyTo(output);
            }
        }

        public static Stream OpenMedia(Account account, string uri)
        {
            string file = PathOf(account, uri) + ".media";
            if (!File.Exists(file))
            {
                throw Error(HttpStatusCode.NotFound, "No photo found");
            }
            return new MemoryStream(File.ReadAllBytes(file));
        }
    }

    /// <summary>
    /// Answers the requests that the program sends to Google's web host to see whether it is
    /// online, from the local store: reachable while the store folder is there. A program's
    /// configuration points the host at it (system.net/webRequestModules: clear, then this type for
    /// the Google host before the standard http creator).
    /// </summary>
    public class GoogleHostRequestCreator : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            return new HostRequest(uri);
        }

        private class HostRequest : WebRequest
        {
            private readonly Uri m_uri;

            internal HostRequest(Uri uri) { m_uri = uri; }

            public override Uri RequestUri { get { return m_uri; } }

            public override WebResponse GetResponse()
            {
                try
                {
                    string root = LocalStore.Root;
                }
                catch (GDataRequestException e)
                {
                    throw (WebException)e.InnerException;
                }
                return LocalResponse.Create(HttpStatusCode.OK, m_uri);
            }
        }
    }

    /// <summary>
    /// The HTTP response of the local store: a refused request carries one, and so does the answer
    /// of the Google host.
    /// </summary>
    internal class LocalResponse : HttpWebResponse
    {
        private int m_statusCode;
        private HttpStatusCode m_status;
        private Uri m_uri;

        private LocalResponse(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal static LocalResponse Create(HttpStatusCode status, Uri uri = null)
        {
            LocalResponse response = (LocalResponse)FormatterServices.GetUninitializedObject(typeof(LocalResponse));
            response.m_status = status;
            response.m_statusCode = (int)status;
            response.m_uri = uri;
            return response;
        }

        public override Uri ResponseUri { get { return m_uri; } }

        public override HttpStatusCode StatusCode { get { return m_status; } }
        public override string StatusDescription { get { return m_status.ToString(); } }
        public override void Close() { }
    }
}
