/*
 * Wraps a Picasa Web Albums session from the Google GData client: it checks network reachability,
 * signs in, lists, creates, renames and deletes albums, and uploads and deletes photos. The
 * PicasaService built in the constructor carries the credentials or token set by either Connect
 * overload, and every album and photo call goes through it. The username stored by a successful
 * password Connect becomes part of each feed URI; when none is stored, each album and photo method
 * first writes "default" into that field. Exceptions are caught and mapped to return codes by
 * check_exception, which also probes reachability, so a lost connection outranks the exception
 * type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Google.GData;
using Google.GData.Client;
using Google.GData.Photos;
using Google.GData.Extensions;
using log4Alririo;
using EvreLin.IPCUtility;

namespace EvreLin.PicasaSync
{
    /// <summary>
    /// Wraps one PicasaService session; methods report outcomes as ENUM_ALRIRIO_RETURN_CODE values
    /// instead of throwing, so callers must check the returned code before reading any out value.
    /// </summary>
    class PicasaAPI
    {
        /// <summary>
        /// Passed to the PicasaService constructor as the application name the client reports to
        /// the service.
        /// </summary>
        private const string APP_NAME = "Alririo-EvreLin-" + "0.0.0001";

        /// <summary>
        /// Assigned once in the constructor; every method still tests it for null and returns its
        /// starting code when it is null.
        /// </summary>
        PicasaService picasa = null;

        /// <summary>
        /// Set only after a password Connect returns a non-empty token, or to "default" by the
        /// first album or photo method that runs without it; every feed and post URI is built from
        /// it.
        /// </summary>
        private string _username = null;
        private string _password = null;

        /// <summary>
        /// Parallel to contentTypes by index. The match ignores case, so ".jpG" matches ".jpg" and
        /// ".JPG" alike.
        /// </summary>
        static public string[] supportedPhotoTypes = new string[] { ".jpG", ".png", ".bmp", ".jpeg", ".gif" };

        /// <summary>
        /// Index 0 (".jpG") and index 3 (".jpeg") both map to "image/jpeg", so the two JPEG
        /// spellings upload with the same content type.
        /// </summary>
        private string[] contentTypes = new string[] { "image/jpeg", "image/png", "image/bmp", "image/jpeg", "image/gif" };

        public static int IsSupportedType(String ext)
        {
            // Returns the index shared by both arrays, or -1 when nothing matches; a null or empty
            // ext matches nothing. Example: ".PNG" gives index 1, which UploadPhoto turns into
            // "image/png".
            int index = -1;
            for (int i = 0; i < supportedPhotoTypes.Length; i++)
            {
                if (supportedPhotoTypes[i].Equals(ext, StringComparison.InvariantCultureIgnoreCase))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        public PicasaAPI()
        {
            this.picasa = new PicasaService(PicasaAPI.APP_NAME);
        }

        public ENUM_ALRIRIO_RETURN_CODE Connect(String username, String pw, out String strToken)
        {
            strToken = null;
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_FAIL;
            // Probing before touching credentials means an unreachable network returns
            // CLOUD_READ_NETWORK_ERROR without a sign-in attempt.
            if (!WebRequestHost("http://www.google.com"))
            {
                return ENUM_ALRIRIO_RETURN_CODE.CLOUD_READ_NETWORK_ERROR;
            }

            if (this.picasa != null)
            {
                try
                {
                    this.picasa.setUserCredentials(username, pw);

                    // The credentials set above are sent when the token is requested; only a
                    // non-empty token counts as a successful sign-in.
                    strToken = this.picasa.QueryAuthenticationToken();
                    if (!string.IsNullOrEmpty(strToken))
                    {
                        // Credentials are stored only on success, so a failed attempt keeps
                        // whatever username an earlier Connect stored.
                        this._username = username;
                        this._password = pw;
                        ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
                    }
                    else
                    {
                        // An empty token is ambiguous, so the network is probed again: unreachable
                        // gives CLOUD_READ_NETWORK_ERROR, reachable gives CLOUD_CONNECT_FAIL.
                        if (!WebRequestHost("http://www.google.com"))
                        {
                            ret = ENUM_ALRIRIO_RETURN_CODE.CLOUD_READ_NETWORK_ERROR;
                        }else
                        ret = ENUM_ALRIRIO_RETURN_CODE.CLOUD_CONNECT_FAIL;
                        Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::Connect fail:time {0}",DateTime.Now.ToShortDateString()));
                    }
                }
                catch (System.Exception ee)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_FAIL;
                    Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::Connect connect  fail: {0}", ee.Message));
                    // Replaces the EVRELIN_ERROR_FAIL set just above with the mapped code.
                    ret = check_exception(ee);
                }

            }
            return ret;
        }
        /// <summary>
        /// Static reachability probe: any exception from creating the response, such as a failed
        /// lookup, a timeout or an HTTP error status, returns false.
        /// </summary>
        public static bool WebRequestHost(string strHttpServer)//return whether webrequest,
        {

            Uri url = new Uri(strHttpServer);
            WebRequest myWebRequest = WebRequest.Create(url);
            WebResponse myWebResponse;
            bool blnResult = false;
            try
            {
                myWebResponse = myWebRequest.GetResponse();

                // ResponseUri is the address of the resource that actually answered; the probe
                // counts as reachable only when that address uses port 80.
                if (80 == myWebResponse.ResponseUri.Port)
                {
                    blnResult = true;
                }

                myWebResponse.Close();
                myWebRequest = null;
                return blnResult;
            }

            catch
            {
                myWebRequest = null;
                return false;
            }

        }
        private ENUM_ALRIRIO_RETURN_CODE check_exception(Exception e)
        {
            ENUM_ALRIRIO_RETURN_CODE errorCode = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_EXCEPTION;
            // The else-if chain takes the first matching type; any exception type not listed keeps
            // EVRELIN_ERROR_EXCEPTION.
            if (e is GDataRequestException)
            {
                errorCode = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
            }
            else if (e is OutOfMemoryException)
            {
                errorCode = ENUM_ALRIRIO_RETURN_CODE.CLOUD_OUT_OF_FREE_SPACE;
            }
            else if (e is InvalidCredentialsException)
            {
                 errorCode = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_FAIL;
                 Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::check_exception  wrong id / pw"));
            }
            else if (e is AuthenticationException)
            {
                // HResult is read through reflection with a non-public instance binding rather
                // than through a direct property access.
                int codeError = (int)e.GetType().GetProperty("HResult",System.Reflection.BindingFlags.NonPublic |System.Reflection.BindingFlags.Instance).GetValue(e,null);
                // Only this exact HResult is treated as a wrong account; other authentication
                // failures keep EVRELIN_ERROR_EXCEPTION.
                if (codeError == -2146233088)
                {
                    errorCode = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_ERROR_WRONG_USER_ACCOUNT;
                }
            }

            // Runs after the type mapping, so an unreachable network replaces any code chosen
            // above, WRONG_USER_ACCOUNT included. It sends one HTTP request on every mapped
            // failure.
            if (!WebRequestHost("http://www.google.com"))
            {
                errorCode = ENUM_ALRIRIO_RETURN_CODE.CLOUD_READ_NETWORK_ERROR;
            }
            return errorCode;
        }

        /// <summary>
        /// The token is applied without any server round trip, so this returns ALRIRIO_NOERROR
        /// whenever the service exists. _username is not touched, so later feeds use the stored
        /// name or "default".
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE Connect(String token)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_FAIL;
            if (this.picasa != null)
            {
                this.picasa.SetAuthenticationToken(token);
                ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
            }
            return ret;
        }

        /// <summary>
        /// Takes the first album whose title matches exactly (ordinal, case-sensitive). When none
        /// matches, the result is still ALRIRIO_NOERROR with albumId null and _private "public", so
        /// callers must test albumId.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetAlbum(String title, out String albumId, out String _private)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
            List<AlbumAccessor> albums = null;
            albumId = null;
            _private = "public";
            // Any failure code from GetAlbums is returned unchanged with albumId null and _private
            // "public"; the loop runs only on success, when the list is non-null.
            ret = this.GetAlbums(out albums);
            if (ret == ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR)
            {
                foreach (AlbumAccessor album in albums)
                {
                    if (album.AlbumTitle.Equals(title))
                    {
                        albumId = album.Id;
                        _private = album.Access;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Reverse lookup by id. A miss returns ALRIRIO_NOERROR with albumName null.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE GetAlbumName(String albumId, out String albumName, out String _private)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
            List<AlbumAccessor> albums = null;
            _private = "public";
            albumName = null;
            // Matching uses the exact album id string; the first album whose id is equal wins.
            ret = this.GetAlbums(out albums);
            if (ret == ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR)
            {
                foreach (AlbumAccessor album in albums)
                {
                    if (album.Id.Equals(albumId))
                    {
                        albumName = album.AlbumTitle;
                        _private = album.Access;
                        break;
                    }

                }
            }
            return ret;
        }

        public ENUM_ALRIRIO_RETURN_CODE GetAlbums(out List<AlbumAccessor> albums)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
            albums = null;

            if (this.picasa != null)
            {
                // In the Picasa Data API the user id "default" addresses the signed-in account, so
                // a token-only session can still list its own albums.
                if (this._username == null)
                {
                    this._username = "default";
                }

                AlbumQuery query = new AlbumQuery(PicasaQuery.CreatePicasaUri(this._username));
                PicasaFeed feed = null;

                try
                {
                    feed = this.picasa.Query(query);
                    ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
                }
                catch (Exception e)
                {
                    // The response-text test below runs first because check_exception would
                    // otherwise map every GDataRequestException to EVRELIN_ERROR_INVALID_PARA.
                    ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_EXCEPTION;
                    Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::GetAlbums fail: {0}", e.Message));
                    // ResponseString may be null; the comparison tolerates that.
                    if (e is GDataRequestException && "Unrecognized account.".Equals(((GDataRequestException)e).ResponseString))
                    {
                        ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_ERROR_WRONG_USER_ACCOUNT;
                    }
                    else
                    {
                        ret = check_exception(e);
                    }
                }

                // feed is non-null only after a successful query, so albums stays null on every
                // error path; a successful query with no entries yields an empty list.
                if (feed != null) 
                {
                    albums = new List<AlbumAccessor>();
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        AlbumAccessor album = new AlbumAccessor(entry);
                        albums.Add(album);
                    }
                }

            }

            return ret;
        }

        public ENUM_ALRIRIO_RETURN_CODE GetPhotos(String albumID, out List<PhotoAccessor> Photos)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
            Photos = null;

            if (this.picasa != null)
            {
                if (this._username == null)
                {
                    this._username = "default";
                }

                // The album id becomes part of the photo feed URI, so only that album's photos are
                // listed.
                PhotoQuery query = new PhotoQuery(PicasaQuery.CreatePicasaUri(this._username, albumID));
                PicasaFeed feed = null;

                try
                {
                    feed = this.picasa.Query(query);
                    ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_EXCEPTION;
                    Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::GetPhotos fail: {0}", e.Message));
                    ret = check_exception(e);
                }

                if (feed != null)
                {
                    Photos = new List<PhotoAccessor>();
                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        PhotoAccessor photo = new PhotoAccessor(entry);
                        Photos.Add(photo);
                    }
                }
            }
            return ret;
        }

        public ENUM_ALRIRIO_RETURN_CODE CreateAlbum(String title, String summary, String priv, out String albumId)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
            albumId = null;

            if (this.picasa != null)
            {
                AlbumEntry newAlbum = new AlbumEntry();
                newAlbum.Title.Text = title;
                newAlbum.Summary.Text = summary;

                // Access is set through an accessor over newAlbum, so the chosen level goes out
                // with the inserted entry.
                AlbumAccessor newAlbumAccessor = new AlbumAccessor(newAlbum);
                newAlbumAccessor.Access = priv;


                // Like the other methods, "default" is substituted when no username is set.
                if (this._username == null)
                {
                    this._username = "default";
                }
                Uri postUri = new Uri(PicasaQuery.CreatePicasaUri(this._username));

                try
                {
                    PicasaEntry createdEntry = this.picasa.Insert(postUri, newAlbum);
                    // A null or non-album response still ends in ALRIRIO_NOERROR, with albumId
                    // left null; callers must test albumId.
                    if (createdEntry != null && createdEntry.IsAlbum)
                    {
                        newAlbumAccessor = new AlbumAccessor(createdEntry);
                        albumId = newAlbumAccessor.Id;

                    }

                    ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_EXCEPTION;
                    Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::CreateAlbum fail: {0}", e.Message));
                    ret = check_exception(e);
                }
            }
            return ret;
        }

        public ENUM_ALRIRIO_RETURN_CODE UploadPhoto(String albumId, String FilePath, out String uploadedAlbumID, out String photoId)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
            photoId = null;
            uploadedAlbumID = null;

            if (this.picasa != null)
            {
                if (this._username == null)
                {
                    this._username = "default";
                }

                Uri postUri = null;
                if (albumId != null)
                {
                    postUri = new Uri(PicasaQuery.CreatePicasaUri(this._username, albumId));
                }
                else
                {
                    // With no album id, the photo is posted to the album id "default".
                    postUri = new Uri(PicasaQuery.CreatePicasaUri(this._username, "default"));
                }
                FileInfo pathFile = new FileInfo(FilePath);
                try
                {
                    using (FileStream fs = pathFile.OpenRead())
                    {
                        // The content type is looked up by the extension's index in contentTypes,
                        // and FilePath is sent as the slug naming the uploaded media.
                        PicasaEntry entry = (PicasaEntry)picasa.Insert(postUri, fs, contentTypes[IsSupportedType(pathFile.Extension)], FilePath);
                        // A null entry leaves the result at EVRELIN_ERROR_INVALID_PARA and both
                        // out values null.
                        if (entry != null)
                        {
                            PhotoAccessor newPhoto = new PhotoAccessor(entry);
                            photoId = newPhoto.Id;
                            // The album id is read back from the server's entry, which tells the
                            // caller where the photo went when albumId was null.
                            uploadedAlbumID = newPhoto.AlbumId;
                            ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
                        }

                        fs.Close();
                    }
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_EXCEPTION;
                    Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::UploadPhoto fail: {0}", e.Message));
                    ret = check_exception(e);
                }
            }
            return ret;
        }

        public ENUM_ALRIRIO_RETURN_CODE DeleteAlbum(String albumId)
        {
            // Starts at success, so an id that is not in the feed also returns ALRIRIO_NOERROR.
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;

            if (this.picasa != null)
            {
                if (this._username == null)
                {
                    this._username = "default";
                }

                AlbumQuery query = new AlbumQuery(PicasaQuery.CreatePicasaUri(this._username));
                
                try
                {
                    PicasaFeed albumFeed = this.picasa.Query(query);
                    foreach (PicasaEntry entry in albumFeed.Entries)
                    {
                        AlbumAccessor album = new AlbumAccessor(entry);
                        if (album.Id.Equals(albumId))
                        {
                            // Only the first entry with a matching id is deleted; the loop stops
                            // there.
                            entry.Delete();
                            break;
                        }

                    }

                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_EXCEPTION;
                    Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::DeleteAlbum fail: {0}", e.Message));
                    // Any GDataRequestException overrides the check_exception result: an HTTP 404
                    // counts as success, and every other status becomes
                    // EVRELIN_ERROR_INVALID_PARA.
                    ret = check_exception(e);
                    if(e is GDataRequestException)
                    {
                         GDataRequestException ee = e as GDataRequestException;
                         ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
                        // Response is cast to HttpWebResponse to read the status; a 404 means the
                        // album is already gone, so the delete counts as done.
                        if(ee.Response !=null && ((System.Net.HttpWebResponse)ee.Response).StatusCode == HttpStatusCode.NotFound)
                         {
                             ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
                         }
                    }
                 }
             }
             return ret;
         }

        public ENUM_ALRIRIO_RETURN_CODE  DeletePhoto(string albumId,string photoId)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
            
             if (this.picasa != null)
            {
                if (this._username == null)
                {
                    this._username = "default";
                }
                // A null album id queries the album id "default", matching where UploadPhoto posts
                // photos that have no album.
                if (albumId == null)
                {
                    albumId = "default";
                }


                PhotoQuery query = new PhotoQuery(PicasaQuery.CreatePicasaUri(this._username, albumId));

                try
                {
                    PicasaFeed photoFeed = this.picasa.Query(query);
                    foreach (PicasaEntry entry in photoFeed.Entries)
                    {
                        PhotoAccessor photo = new PhotoAccessor(entry);
                        // Matching uses the exact photo id string; an id not in the feed leaves
                        // ALRIRIO_NOERROR.
                        if (photo.Id.Equals(photoId))
                        {
                            entry.Delete();
                            break;
                        }

                    }

                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_EXCEPTION;
                    Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::DeleteAlbum fail: {0}", e.Message));
                    ret = check_exception(e);
                    if(e is GDataRequestException)
                    {
                        GDataRequestException ee = e as GDataRequestException;
                        ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
                        // As in DeleteAlbum, a 404 is treated as success and every other
                        // GDataRequestException as EVRELIN_ERROR_INVALID_PARA.
                        if(ee.Response !=null && ((System.Net.HttpWebResponse)ee.Response).StatusCode ==HttpStatusCode.NotFound)
                        {
                            ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends an update only when the access level or the title differs, and one Update covers
        /// both changes. An id that is not found leaves the result at EVRELIN_ERROR_INVALID_PARA.
        /// </summary>
        public ENUM_ALRIRIO_RETURN_CODE setAlbumName_Access(String albumId, String Name, String _private)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_INVALID_PARA;
            if (this.picasa != null)
            {
                if (this._username == null)
                {
                    this._username = "default";
                }

                AlbumQuery query = new AlbumQuery(PicasaQuery.CreatePicasaUri(this._username));
                try
                {
                    PicasaFeed feed = this.picasa.Query(query);

                    foreach (PicasaEntry entry in feed.Entries)
                    {
                        AlbumAccessor album = new AlbumAccessor(entry);
                        if (album.Id.Equals(albumId))
                        {
                            bool bModify = false;
                            string local_access = _private;
                            {
                                // Only the requested value is lowercased before the compare.
                                // Example: stored "private", requested "Private" gives no change;
                                // requested "protected" gives a change, and Access is set to
                                // "protected" as passed.
                                if (!album.Access.Equals(local_access.ToLower()))
                                {
                                    album.Access = local_access;
                                    bModify = true;
                                }
                                if (!album.AlbumTitle.Equals(Name))
                                {
                                    // Name and AlbumTitle are both set so the two fields on the
                                    // entry carry the new title.
                                    album.Name = Name;
                                    album.AlbumTitle = Name;
                                    bModify = true;
                                }
                                
                                if (bModify)
                                {
                                    // One Update sends both the access and title changes; when
                                    // nothing differs, no request is made.
                                    entry.Update();
                                }
                            }

                            // Success is set once the id is found, whether or not an update was
                            // sent.
                            ret = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_NOERROR;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    ret = ENUM_ALRIRIO_RETURN_CODE.EVRELIN_ERROR_EXCEPTION;
                    Logger.WriteLog(LogLevel.TRACE, "PicasaAPI", string.Format("::setAlbumAccess fail: {0}", e.Message));
                    ret = check_exception(e);
                }
            }
            return ret;
        }
    }
}
