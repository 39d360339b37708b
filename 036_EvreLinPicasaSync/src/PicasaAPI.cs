/*
 * Wraps a Picasa Web Albums session from the Google GData library and turns each remote operation
 * into an ENUM_ALRIRIO_RETURN_CODE instead of letting exceptions escape. The constructor builds
 * one PicasaService, and every call shares it. Connect attaches either user credentials or an
 * existing token. The username that Connect stores decides which account feed the album and photo
 * queries address; when none is stored they use "default". Album and photo methods query feeds,
 * read Id, Title and Access through Album or Photo wrappers, and insert, update or delete entries,
 * while failures are logged and mostly mapped by check_exception, which ends with a host name
 * check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Google.GData.Photos;
using Google.Picasa;
using Google.GData.Client;
using EvreLin.IPCUtility;
using System.Net;

namespace EvreLin.PicasaSync
{
    public class PicasaAPI
    {
        /// <summary>
        /// Extensions accepted for upload, matched without regard to case by IsSupportedType. The
        /// order must stay aligned with contentTypes, because the index found here selects the MIME
        /// type there.
        /// </summary>
        public static string[] supportedPhotoTypes = new string[]{".jpG", ".png", ".bmp", ".jpeg", ".gif"};
        /// <summary>
        /// MIME types that match supportedPhotoTypes by index, so ".jpG" (index 0) and ".jpeg"
        /// (index 3) both give image/jpeg. A new extension needs its type added at the same
        /// position.
        /// </summary>
        private string[] contentTypes = new string[]{"image/jpeg", "image/png", "image/bmp", "image/jpeg", "image/gif"};

        /// <summary>
        /// Application name passed to the PicasaService constructor.
        /// </summary>
        private const string APP_NAME = "Alririo-EvreLin-0.0.0001";
        
        /// <summary>
        /// Returns the position of ext in supportedPhotoTypes, or -1 when it is absent. ext must
        /// include the leading dot, as FileInfo.Extension gives it: ".PNG" yields 1, while "png"
        /// yields -1.
        /// </summary>
        public static int IsSupportedType(string ext)
        {
            int index = -1;
            for (int i = 0; i < supportedPhotoTypes.Length; i++)
            {
                // Ignoring case is what lets the mixed-case ".jpG" entry match ".jpg", ".JPG" and
                // similar. The first match wins and ends the scan.
                if (supportedPhotoTypes[i].Equals(ext, StringComparison.InvariantCultureIgnoreCase))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// The single service instance that holds the authentication set by Connect. Every query,
        /// insert and download goes through it.
        /// </summary>
        private PicasaService picasa;
        /// <summary>
        /// _username is set only by a successful credential Connect. While it is null, the query
        /// methods replace it with "default" and store that, so later calls keep using it.
        /// </summary>
        private string _username, _password;

        /// <summary>
        /// Creates the service without credentials. Nothing from a private account can be read
        /// until one of the Connect overloads has run.
        /// </summary>
        public PicasaAPI()
        {
            // create the google connection
            picasa = new PicasaService(PicasaAPI.APP_NAME);

        }

        /// <summary>
        /// Signs in with a username and password and returns the ClientLogin token through
        /// strToken, so a caller can reconnect later through Connect(string). Getting a token alone
        /// is not treated as success: the account's album feed is then fetched, and that call's
        /// result code becomes the return value.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE Connect(string username, string pw, out string strToken)
        {
            strToken = null;
            // This value is returned unchanged when no service exists.
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL;
            // Connect to picasa

            if (null != picasa)
            {
                try
                {
                    // Credentials must be set before the token request, because
                    // QueryClientLoginToken authenticates with them.
                    picasa.setUserCredentials(username, pw);

                    strToken = picasa.QueryClientLoginToken();

                    if (!string.IsNullOrEmpty(strToken))
                    {
                        // The credentials are stored only after a token came back. A failed
                        // attempt therefore leaves earlier values in place, and album queries keep
                        // addressing the previous or default account.
                        _username = username;
                        _password = pw;

                        ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;

                        List<PicasaEntry> albums = null;
                        // The album listing's result overwrites SUCCESS, so a login whose feed
                        // query fails returns that failure code. The list itself is discarded.
                        ret = GetAlbums(out albums);
                    }
                    else
                    {
                        // An empty token is diagnosed with a name lookup. If the host resolves,
                        // the network works and the credentials are blamed; if the lookup throws,
                        // a host resolution failure is reported.
                        try
                        {
                            System.Net.Dns.GetHostEntry("www.google.com");
                            ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_INVALID_AUTHORIZATION;
                        }
                        catch
                        {
                            ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_RESOLVE_HOST;
                        }
                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::Connect fail:time {0}", DateTime.Now.ToShortDateString()));

                    }
                }
                catch (Exception ex)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::Connect connect  fail: {0}", ex.Message));
                    // check_exception replaces the GENERAL_FAIL set just above, so the returned
                    // code depends on the exception type and the response text.
                    ret = check_exception(ex);
                }
            }

            return ret;
        }

        /// <summary>
        /// Maps an exception from a remote call to a return code, defaulting to E_GENERAL for types
        /// it does not recognise. As a last step it tries a name lookup whatever the exception was.
        /// A failed lookup overrides any code chosen with GENERAL_FAIL_RESOLVE_HOST, so failures
        /// while offline are reported as connectivity problems.
        /// </summary>
        public  ENUM_ALRIRIO_RETURN_CODE check_exception(Exception e)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.E_GENERAL;
            if (e is GDataRequestException)
            {
                // The server's response body is logged before it is inspected, so the raw text is
                // available alongside the mapped code.
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::Response: {0}", ((GDataRequestException)e).ResponseString));

                // Every request failure starts as a connection failure and is narrowed only when
                // the response body contains one of the phrases below.
                ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;


                // The phrases are tested in order and the first match wins. A body containing none
                // of them leaves GENERAL_FAIL_PICASA_CONNECT; a null or empty body skips the
                // tests.
                if (!string.IsNullOrEmpty(((GDataRequestException)e).ResponseString))
                {
                    if (((GDataRequestException)e).ResponseString.IndexOf("Photo limit reached") != -1)
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.E_PICASA_PHOTO_LIMIT_REACH;
                    }
                    else if (((GDataRequestException)e).ResponseString.IndexOf("QUOTA_EXCEEDED") != -1)
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.E_PICASA_EXCEED_QUOTA;
                    }
                    else if (((GDataRequestException)e).ResponseString.IndexOf("No photo found") != -1)
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.E_FILE_NOT_FOUND;
                    }
                    else if (((GDataRequestException)e).ResponseString.IndexOf("No album found") != -1)
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.E_FOLDER_NOT_FOUND;
                    }
                    else if (((GDataRequestException)e).ResponseString.IndexOf("Title is too long") != -1)
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.E_NAME_TOO_LONG;
                    }

                }
            }
            else if (e is OutOfMemoryException)
            {
                ret = ENUM_ALRIRIO_RETURN_CODE.E_OUT_OF_MEMORY;
            }
            else if (e is InvalidCredentialsException)
            {
                // This branch is tested before the AuthenticationException branch, so bad
                // credentials get GENERAL_FAIL and a log line rather than going through the
                // HResult check.
                ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL;
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::check_exception  wrong id / pw"));


            }
            else if (e is AuthenticationException)
            {
                // HResult is read through reflection using non-public instance binding flags. Only
                // one specific value is mapped here; any other value leaves E_GENERAL.
                int p = (int)e.GetType().GetProperty("HResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(e, null);
                if (p == -2146233088)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_STORE_NOT_PUBLIC;
                }



            }
            else if (e is System.Net.WebException)
            {
                // A WebException thrown directly, not wrapped in a request exception, is treated
                // as a host resolution failure.
                ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_RESOLVE_HOST;
            }          
            try
            {
                System.Net.Dns.GetHostEntry("www.google.com");
            }
            catch
            {
                ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_RESOLVE_HOST;
            }
            return ret;

        }

        /// <summary>
        /// Attaches a token from an earlier credential Connect without contacting the server, so
        /// SUCCESS only means the token was attached. A bad token shows up on the first query.
        /// _username is not set here, so queries address the "default" account.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE Connect(string token)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL;
            // Connect to picasa
            if (null != picasa)
            {
                picasa.SetAuthenticationToken(token);
                ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
            }
            return ret;
        }

        /// <summary>
        /// Finds an album by exact, case-sensitive title. The return code only says whether the
        /// album list was fetched: when no title matches, SUCCESS is still returned with albumId
        /// null, so callers must check albumId. With duplicate titles, the first album in feed
        /// order is chosen.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetAlbum(string title, out string albumId, out bool _private)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            List<Album> albums = null;
            _private = false;
            albumId = null;

            // The whole album list is fetched again on every call; nothing is cached between
            // lookups.
            ret = GetAlbums(out albums);

            if (ret == ENUM_ALRIRIO_RETURN_CODE.SUCCESS)
            {
                foreach (Album a in albums)
                {
                    if (a.Title.Equals(title))
                    {
                        albumId = a.Id;
                        // An album counts as private only when its access text is exactly
                        // "private"; any other value gives false.
                        _private = a.Access.Equals("private");
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Queries the given self URI and copies the feed's entry into picasaEntry. Each entry is
        /// assigned in turn, so when the feed holds several, the last one remains. When the feed is
        /// empty or the query fails, the caller's entry is left as it was, which is why it is
        /// passed by ref.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetAlbum(string strSelfUri, ref PicasaEntry picasaEntry)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            if (null != picasa)
            {
                PhotoQuery query = new PhotoQuery(strSelfUri);
                PicasaFeed feed = null;

                try
                {
                    feed = (PicasaFeed)picasa.Query(query);
                    ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                }
                catch (Exception e)
                {
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::GetAlbum fail: {0}", e.Message));
                    ret = check_exception(e);
                }
                // feed stays null when the query threw, so this skips copying after a failure.
                if (null != feed)
                {
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        picasaEntry = entry;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The reverse of GetAlbum by title: it matches the album Id exactly and returns the
        /// album's title and private flag. As there, an unknown Id still yields SUCCESS, with
        /// albumName null and _private false.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetAlbumName(string albumId, out string albumName, out bool _private)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            List<Album> albums = null;
            _private = false;
            albumName = null;

            ret = GetAlbums(out albums);

            if (ret == ENUM_ALRIRIO_RETURN_CODE.SUCCESS)
            {
                foreach (Album a in albums)
                {
                    if (a.Id.Equals(albumId))
                    {
                        albumName = a.Title;
                        _private = a.Access.Equals("private");
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Lists the albums of the stored account, or of "default", wrapped as Album objects. On
        /// failure albums stays null; an account with no albums gives an empty list instead. Some
        /// errors are mapped here before check_exception is consulted.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetAlbums(out List<Album> albums)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            albums = null;
            if (null != picasa)
            {
                // The "default" substitution is written back to the field, so every later call
                // made before a credential Connect also uses it.
                if (_username == null)
                {
                    _username = "default";
                }
                AlbumQuery query = new AlbumQuery(PicasaQuery.CreatePicasaUri(_username));
                PicasaFeed feed = null;

                try
                {
                    feed = (PicasaFeed)picasa.Query(query);
                    ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                }
                catch (Exception e)
                {
                    // This fallback code is kept when none of the branches below applies, notably
                    // for a request exception whose inner exception message lacks "404".
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::GetAlbums fail: {0}", e.Message));
                    // These two response texts must match exactly, including the final period.
                    // Either one means the account's store is not public.
                    if (e is GDataRequestException && !string.IsNullOrEmpty(((GDataRequestException)e).ResponseString) && ((GDataRequestException)e).ResponseString.Equals("Unrecognized account."))
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_STORE_NOT_PUBLIC;
                    }
                    else if (e is GDataRequestException && !string.IsNullOrEmpty(((GDataRequestException)e).ResponseString) && ((GDataRequestException)e).ResponseString.Equals("Unknown user."))
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_STORE_NOT_PUBLIC;
                    }
                    else if (e is GDataRequestException)
                    {
                        // When there is an inner exception, only a "404" in its message changes
                        // the code, and check_exception is not consulted. Without an inner
                        // exception, the error is mapped generically.
                        if (((GDataRequestException)e).InnerException != null)
                        {
                            if (((GDataRequestException)e).InnerException.Message.IndexOf("404") != -1)
                            {
                                ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_STORE_NOT_PUBLIC;
                            }
                        }
                        else
                        {
                            ret = check_exception(e);
                        }
                    }
                    else
                    {
                        ret = check_exception(e);
                    }
                }
                if (null != feed)
                {
                    albums = new List<Album>();
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        Album a = new Album();
                        a.AtomEntry = entry;
                        albums.Add(a);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs the same query and error mapping as the Album overload but returns raw PicasaEntry
        /// objects; Connect calls this one. It also checks the inner exception for network-level
        /// WebException statuses.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetAlbums(out List<PicasaEntry> albums)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            albums = null;
            if (null != picasa)
            {
                if (_username == null)
                {
                    _username = "default";
                }
                AlbumQuery query = new AlbumQuery(PicasaQuery.CreatePicasaUri(_username));
                PicasaFeed feed = null;

                try
                {
                    feed = (PicasaFeed)picasa.Query(query);
                    ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::GetAlbums fail: {0}", e.Message));
                    if (e is GDataRequestException && !string.IsNullOrEmpty(((GDataRequestException)e).ResponseString) && ((GDataRequestException)e).ResponseString.Equals("Unrecognized account."))
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_STORE_NOT_PUBLIC;
                    }
                    else if (e is GDataRequestException && !string.IsNullOrEmpty(((GDataRequestException)e).ResponseString) && ((GDataRequestException)e).ResponseString.Equals("Unknown user."))
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_STORE_NOT_PUBLIC;
                    }
                    else if (e is GDataRequestException)
                    {
                        if (((GDataRequestException)e).InnerException != null)
                        {
                            if (((GDataRequestException)e).InnerException.Message.IndexOf("404") != -1)
                            {
                                ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_STORE_NOT_PUBLIC;
                            }
                            // This test runs after the "404" check, so a listed network status
                            // overrides STORE_NOT_PUBLIC. Statuses outside the seven listed keep
                            // the earlier code; ProtocolError, for example, leaves
                            // GENERAL_FAIL_CHECK_STORAGE or STORE_NOT_PUBLIC.
                            if (((GDataRequestException)e).InnerException is WebException)
                            {
                                switch (((WebException)((GDataRequestException)e).InnerException).Status)
                                {
                                    case WebExceptionStatus.NameResolutionFailure:
                                    case WebExceptionStatus.ConnectFailure:
                                    case WebExceptionStatus.ReceiveFailure:
                                    case WebExceptionStatus.RequestCanceled:
                                    case WebExceptionStatus.ConnectionClosed:
                                    case WebExceptionStatus.KeepAliveFailure:
                                    case WebExceptionStatus.Timeout:
                                        ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_RESOLVE_HOST;
                                        break;
                                }
                            }

                        }
                        else
                        {
                            ret = check_exception(e);
                        }
                    }
                    else
                    {
                        ret = check_exception(e);
                    }
                }
                if (null != feed)
                {
                    albums = new List<PicasaEntry>();
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        albums.Add(entry);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Downloads the entry's media content to a new file in the temp folder and returns its
        /// full path, or an empty string on failure. The file is named with a fresh GUID plus the
        /// extension of strFileName. For "trip.beach.jpg" the last dot is at index 10, so ".jpg" is
        /// kept and the file becomes &lt;temp folder&gt;&lt;guid&gt;.jpg. A name without a dot, or
        /// whose only dot comes first, is appended unchanged.
        /// </summary>
        public string GetPhotoToFile(string strFileName, PicasaEntry picasaEntry)
        {
            string filePath = string.Empty;
            int icharIndex=strFileName.LastIndexOf(".");
            if(icharIndex >0) {
                strFileName = strFileName.Substring(icharIndex,strFileName.Length - icharIndex);
            }
            System.Guid guid = System.Guid.NewGuid();
            try
            {
                // The content URL is escaped first so that characters not allowed in a URI, such
                // as spaces, do not make the Uri constructor throw.
                string s = System.Uri.EscapeUriString(picasaEntry.Media.Content.Url);
                Uri url = new Uri(s);
                Stream stream = picasa.Query(url);

                // The path is built only after the query returned a stream, so a failed query
                // leaves filePath empty.
                filePath = System.IO.Path.GetTempPath() + guid.ToString() + strFileName;
                // The GUID makes the name new, so OpenOrCreate creates the file in practice and
                // writing begins at its start.
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    byte[] buffer = new byte[4096];
                    int size = 0;

                    // Copies in 4096-byte chunks until Read returns 0, which marks the end of the
                    // response stream.
                    size = stream.Read(buffer, 0, buffer.Length);
                    while (size > 0)
                    {
                        fs.Write(buffer, 0, size);
                        size = stream.Read(buffer, 0, buffer.Length);

                    }
                    /* Workaround: Read extra byte at end to prevent fs.Close() hang in mono 2.2 */
                    stream.ReadByte();
                    fs.Close();
                }
                stream.Close();

            }
            catch (Google.GData.Client.GDataRequestException e)
            {
                if (e.ResponseString != null)
                {
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", e.ResponseString);
                }

                // A request failure on the content URL is retried once through the string
                // overload, using the entry's MediaUri. strFileName is already just the extension,
                // for example ".jpg", whose dot is at index 0, so that overload keeps it
                // unchanged. It returns an empty string on any failure, so there is only this one
                // retry.
                filePath = GetPhotoToFile(strFileName, picasaEntry.MediaUri.Content);
            }
            catch (Exception e)
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", e.Message);
                filePath = string.Empty;
            }
            return filePath;
        }

        /// <summary>
        /// Performs the same download as the entry overload, but from an explicit media URI that is
        /// used as given, without escaping. There is no fallback: any failure yields an empty
        /// string.
        /// </summary>
        public string GetPhotoToFile(string strFileName, string strMediaUri)
        {
            string filePath = string.Empty;
            int icharIndex = strFileName.LastIndexOf(".");
            if (icharIndex > 0)
            {
                strFileName = strFileName.Substring(icharIndex, strFileName.Length - icharIndex);
            }
            System.Guid guid = System.Guid.NewGuid();
            try
            {
                Uri url = new Uri(strMediaUri);
                Stream stream = picasa.Query(url);

                filePath = System.IO.Path.GetTempPath() + guid.ToString() + strFileName;
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    byte[] buffer = new byte[4096];
                    int size = 0;

                    size = stream.Read(buffer, 0, buffer.Length);
                    while (size > 0)
                    {
                        fs.Write(buffer, 0, size);
                        size = stream.Read(buffer, 0, buffer.Length);

                    }
                    /* Workaround: Read extra byte at end to prevent fs.Close() hang in mono 2.2 */
                    stream.ReadByte();

                    fs.Close();
                }
                stream.Close();
            }
            catch (Google.GData.Client.GDataRequestException e)
            {
                if (e.ResponseString != null)
                {
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", e.ResponseString);
                }

                filePath = string.Empty;



            }
            catch (Exception e)
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", e.Message);
                filePath = string.Empty;
            }
            return filePath;
        }



        /// <summary>
        /// Fetches the entry behind a photo's self URI. As in GetAlbum(string, ref), the last entry
        /// in the feed wins, and the caller's entry is untouched when the feed is empty or the
        /// query fails.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetPhoto(string strSelfUri, ref PicasaEntry picasaEntry)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            if (null != picasa)
            {
                PhotoQuery query = new PhotoQuery(strSelfUri);
                PicasaFeed feed = null;

                try
                {
                    feed = (PicasaFeed)picasa.Query(query);
                    ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                }
                catch (Exception e)
                {
                    // This value is overwritten by check_exception just below, so the result is
                    // whatever that mapping gives.
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::GetPhoto fail: {0}", e.Message));
                    ret = check_exception(e);
                }
                if (null != feed)
                {
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        picasaEntry = entry;
                        
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Lists the photos in one album of the stored account, or of "default", as Photo wrappers.
        /// On failure Photos stays null and the code comes from check_exception.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetPhotos(string albumID, out List<Photo> Photos)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            Photos = null;
            if (null != picasa)
            {
                if (_username == null)
                {
                    _username = "default";
                }
                // Passing the album Id to CreatePicasaUri addresses that album's photo feed rather
                // than the account's album feed.
                PhotoQuery query = new PhotoQuery(PicasaQuery.CreatePicasaUri(_username, albumID));
                PicasaFeed feed = null;

                try
                {
                    feed = (PicasaFeed)picasa.Query(query);
                    ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::GetPhotos fail: {0}", e.Message));
                    ret = check_exception(e);
                }
                if (null != feed)
                {
                    Photos = new List<Photo>();
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        Photo a = new Photo();
                        a.AtomEntry = entry;
                        Photos.Add(a);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Performs the same photo listing as above but returns raw PicasaEntry objects instead of
        /// Photo wrappers.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetPhotos(string albumID, out List<PicasaEntry> Photos)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            Photos = null;
            if (null != picasa)
            {
                if (_username == null)
                {
                    _username = "default";
                }
                PhotoQuery query = new PhotoQuery(PicasaQuery.CreatePicasaUri(_username, albumID));
                PicasaFeed feed = null;

                try
                {
                    feed = (PicasaFeed)picasa.Query(query);
                    ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::GetPhotos fail: {0}", e.Message));
                    ret = check_exception(e);
                }
                if (null != feed)
                {
                    Photos = new List<PicasaEntry>();
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        Photos.Add(entry);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Creates an album with the given title, summary and access and returns its Id. SUCCESS is
        /// returned whenever the insert does not throw. If the returned entry is null or not an
        /// album, albumId stays null.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE CreateAlbum(string title, string summary, bool priv, out string albumId)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            albumId = null;
            if (null != picasa)
            {

                AlbumEntry newAlbum = new AlbumEntry();
                newAlbum.Title.Text = title;
                newAlbum.Summary.Text = summary;
                // The Album wrapper is used only to set the access value on newAlbum before it is
                // inserted.
                Album album = new Album();
                album.AtomEntry = newAlbum;
                if (!priv)
                {
                    album.Access = "public";
                }
                else
                {
                    album.Access = "private";
                }
                // The album is posted to the feed of the account currently held in _username.
                Uri postUri = new Uri(PicasaQuery.CreatePicasaUri(_username));

                try
                {
                    PicasaEntry entry = picasa.Insert<AlbumEntry>(postUri, newAlbum);
                    if (entry != null && entry.IsAlbum)
                    {
                        album = new Album();
                        album.AtomEntry = entry;
                        albumId = album.Id;
                    }
                    ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::CreateAlbum fail: {0}", e.Message));
                    ret = check_exception(e);
                }
            }
            return ret;
        }

        /// <summary>
        /// Works like the overload above but returns the created entry. AlbumEntry starts as an
        /// empty PicasaEntry rather than null, so on failure, or when the result is not an album,
        /// the caller receives that empty entry.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE CreateAlbum(string title, string summary, bool priv, out PicasaEntry AlbumEntry)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            AlbumEntry = new PicasaEntry();
            // Titles are cut to their first 100 characters before sending; a 130-character title
            // keeps characters 0 to 99. This keeps the title within that length, whereas
            // check_exception maps a "Title is too long" response to E_NAME_TOO_LONG.
            if (title.Length > 100) {
                title = title.Substring(0, 100);
            }
            if (null != picasa)
            {

                Google.GData.Photos.AlbumEntry newAlbum = new Google.GData.Photos.AlbumEntry();
                newAlbum.Title.Text = title;
                newAlbum.Summary.Text = summary;
                Album album = new Album();
                album.AtomEntry = newAlbum;
                if (!priv)
                {
                    album.Access = "public";
                }
                else
                {
                    album.Access = "private";
                }
                Uri postUri = new Uri(PicasaQuery.CreatePicasaUri(_username));

                try
                {
                    PicasaEntry entry = picasa.Insert<Google.GData.Photos.AlbumEntry>(postUri, newAlbum);
                    if (entry != null && entry.IsAlbum)
                    {
                        AlbumEntry = entry;
                    }
                    ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                }
                catch (Exception e)
                {
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::CreateAlbum fail: {0}", e.Message));
                    ret = check_exception(e);
                }
            }
            return ret;
        }

        /// <summary>
        /// Uploads a local file into an album of the stored account and returns the new photo's Id
        /// and the album Id carried by the returned entry. A null albumId sends the file to the
        /// "default" album. SUCCESS is set only when the insert returns an entry.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE UploadPhoto(string albumId, string FilePath, out string uploadedAlbumID, out string photoId)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            photoId = null;
            uploadedAlbumID = null;
            if (null != picasa)
            {
                if (_username == null)
                {
                    _username = "default";
                }
                Uri uploadLocation = null;
                if (albumId != null)
                {
                    uploadLocation = new Uri(PicasaQuery.CreatePicasaUri(_username, albumId));
                }
                else
                {
                    uploadLocation = new Uri(PicasaQuery.CreatePicasaUri(_username, "default"));
                }
                FileInfo fi = new FileInfo(FilePath);
                try
                {
                    using (FileStream fs = fi.OpenRead())
                    {
                        // The MIME type is looked up from the extension through the two arrays: a
                        // file ending in ".PNG" has Extension ".PNG", index 1, and so "image/png".
                        // The full file path is sent as the slug.
                        PicasaEntry photoEntry = (PicasaEntry)picasa.Insert(uploadLocation, fs, contentTypes[IsSupportedType(fi.Extension)], FilePath);
                        if (photoEntry != null) {
                            Photo photo = new Photo();
                            photo.AtomEntry = photoEntry;
                            photoId = photo.Id;
                            uploadedAlbumID = photo.AlbumId;
                            ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                        }
                        fs.Close();
                    }
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::UploadPhoto fail: {0}", e.Message));
                    ret = check_exception(e);
                }

            }
            return ret;
        }

        /// <summary>
        /// Uploads a file to an explicit feed URI, or to the default album when the URI is null or
        /// empty, and returns the created entry. photoEntry starts as an empty PicasaEntry, so it
        /// is never null, even on failure.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE UploadPhoto(string strFeedUri, string FilePath, out PicasaEntry photoEntry)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;
            photoEntry = new PicasaEntry();
            if (null != picasa)
            {
                if (_username == null)
                {
                    _username = "default";
                }
                Uri uploadLocation = null;
                if (string.IsNullOrEmpty(strFeedUri))
                {
                    uploadLocation = new Uri(PicasaQuery.CreatePicasaUri(_username, "default"));
                }
                else
                {
                    uploadLocation = new Uri(strFeedUri);
                }
                FileInfo fi = new FileInfo(FilePath);
                try
                {
                    using (FileStream fs = fi.OpenRead())
                    {
                        // Only the file name after the last backslash is sent as the slug. For
                        // "C:\pics\a.jpg" the backslash is at index 7, and Substring(8, 13 - 7 -
                        // 1) gives "a.jpg". A path with no backslash is sent whole.
                        int iPos=FilePath.LastIndexOf("\\");
                        string strFileName =FilePath;
                        if(iPos>0) {
                            strFileName = strFileName.Substring (iPos+1,strFileName.Length - iPos-1);
                        }
                        PicasaEntry photo = (PicasaEntry)picasa.Insert(uploadLocation, fs, contentTypes[IsSupportedType(fi.Extension)],
                                                           strFileName);
                        if (photo != null)
                        {
                            photoEntry = photo;
                            ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                        }
                        fs.Close();
                    }
                }
                catch (Exception e)
                {
                    // This value is overwritten by check_exception just below.
                    ret = ENUM_ALRIRIO_RETURN_CODE.E_GENERAL;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::UploadPhoto fail: {0}, {1}", e.Message, FilePath));
                    ret = check_exception(e);
                }

            }
            return ret;
        }

        /// <summary>
        /// Deletes the album whose Id matches, found by scanning the account's album feed. An Id
        /// that is not found still returns SUCCESS, because ret starts as SUCCESS and nothing
        /// changes it.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE DeleteAlbum(string albumId)
        { 
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
            if (null != picasa)
            {
                if (_username == null)
                {
                    _username = "default";
                }

                AlbumQuery query = new AlbumQuery(PicasaQuery.CreatePicasaUri(_username));

                try
                {
                    PicasaFeed feed = (PicasaFeed)picasa.Query(query);
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        Album album = new Album();
                        album.AtomEntry = entry;
                        if (album.Id.Equals(albumId))
                        {
                            entry.Delete();
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::DeleteAlbum fail: {0}", e.Message));
                    ret = check_exception(e);
                    // For request errors the check_exception result is discarded. A not-found HTTP
                    // status counts as the album already being gone and yields SUCCESS; any other
                    // request error yields GENERAL_FAIL_PICASA_CONNECT.
                    if (e is GDataRequestException)
                    {
                        GDataRequestException gdre = (e as GDataRequestException);
                        ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;

                        if (gdre.Response != null && ((HttpWebResponse)gdre.Response).StatusCode == HttpStatusCode.NotFound)
                        {
                            ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                        }
                    }

                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes one photo by Id, scanning the photos of the given album, or of the "default"
        /// album when albumId is null. As with DeleteAlbum, an Id that does not match returns
        /// SUCCESS.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE DeletePhoto(string albumId, string photoId)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
            ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
            if (null != picasa)
            {
                if (_username == null)
                {
                    _username = "default";
                }
                if (albumId == null)
                {
                    albumId = "default";
                }

                PhotoQuery query = new PhotoQuery(PicasaQuery.CreatePicasaUri(_username, albumId));

                try
                {
                    PicasaFeed feed = (PicasaFeed)picasa.Query(query);
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        Photo photo = new Photo();
                        photo.AtomEntry = entry;
                        if (photo.Id.Equals(photoId))
                        {
                            entry.Delete();
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::DeletePhoto fail: {0}", e.Message));
                    ret = check_exception(e);
                    // Uses the same mapping as DeleteAlbum: a not-found HTTP status counts as
                    // success, and other request errors count as a connection failure.
                    if (e is GDataRequestException)
                    {
                        GDataRequestException gdre = (e as GDataRequestException);
                        ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;

                        if (gdre.Response != null && ((HttpWebResponse)gdre.Response).StatusCode == HttpStatusCode.NotFound)
                        {
                            ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                        }
                    }


                }
            }
            return ret;
        }

        /// <summary>
        /// Renames an album and sets its access in one call. Unlike the delete methods, SUCCESS
        /// requires the album to be found; an unknown Id returns GENERAL_FAIL_PICASA_CONNECT.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE setAlbumName_Access(string albumId, string Name, bool _private)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_PICASA_CONNECT;

            if (null != picasa)
            {
                if (_username == null)
                {
                    _username = "default";
                }


                AlbumQuery query = new AlbumQuery(PicasaQuery.CreatePicasaUri(_username));

                try
                {
                    PicasaFeed feed = (PicasaFeed)picasa.Query(query);
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        Album album = new Album();
                        album.AtomEntry = entry;
                        if (album.Id.Equals(albumId))
                        {
                            // The update is sent only when the title or the access actually
                            // differs. Calling with the current values makes no write request but
                            // still returns SUCCESS.
                            bool isChange = false;
                            string strAccess = _private ? "private" : "public";
                            if (!album.Access.Equals(strAccess))
                            {
                                album.Access = strAccess;
                                isChange = true;
                            }
                            if (!album.Title.Equals(Name))
                            {
                                album.Title = Name;
                                isChange = true;
                            }
                            if (isChange == true)
                            {
                                entry.Update();
                            }
                            ret = ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.GENERAL_FAIL_CHECK_STORAGE;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.INFO, "PicasaAPI", string.Format("::setAlbumAccess fail: {0}", e.Message));
                    ret = check_exception(e);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the self URI of the account's default album, or an empty string when the lookup
        /// fails.
        /// </summary>
        public string GetDefaultAlbumSelfUri()
        {
            string strUri = string.Empty;
            Uri uri = null;
            PicasaEntry entry = new PicasaEntry();
            ENUM_ALRIRIO_RETURN_CODE ret=ENUM_ALRIRIO_RETURN_CODE.SUCCESS;
            if (_username == null)
            {
                _username = "default";
            }
            uri = new Uri(PicasaQuery.CreatePicasaUri(_username, "default"));
            // The default album's feed URI is turned into its entry URI by replacing every "feed"
            // with "entry"; GetAlbum then queries that URI.
            strUri=uri.ToString().Replace("feed","entry");

            ret=GetAlbum(strUri, ref entry);
            if (ret == ENUM_ALRIRIO_RETURN_CODE.SUCCESS)
            {
                // If the query succeeded but returned no entry, entry is still the fresh
                // PicasaEntry created above.
                strUri = entry.SelfUri.Content;
            }
            else
            {
                strUri = string.Empty;
            }

            return strUri;

        }
    }
}
