/*
 * Reconciles Picasa web albums with the subfolders of a local root folder through a PicasaAPI
 * connection. GetAlbumList logs in and keys each online album by a Windows-safe title, numbering
 * any duplicates and renaming those duplicates online. It then adds a PUBLIC entry with no self
 * URI for each local subfolder that has no key yet. SetAlbumList takes such a dictionary back,
 * creates albums for entries that have a folder but no self URI, and pushes changed access levels
 * to existing albums matched by self URI. Both methods use the static ROOT_PATH, which only
 * GetAlbumList sets, so GetAlbumList must run first in the process.
 */
using System;
using System.Collections.Generic;
using Google.GData.Photos;
using EvreLin.PicasaSync;
using Google.GData.Client;
using Google.Picasa;
using EvreLin.IPCUtility;
using System.Diagnostics;
using Google.GData.Extensions;
using System.IO;

namespace PicasaUtility
{
    public class PicasaUtility
    {
        /// <summary>
        /// Filled only while empty, so it holds the first default-album self URI seen, with any
        /// "?authkey" part removed; it is compared to decide PhotoItem.bIsDefaultAlbum.
        /// </summary>
        private static string DEFAULT_ALBUM_SELFURI = string.Empty;
        /// <summary>
        /// Read by CheckDirectoryExists during SetAlbumList, so it keeps the root from the last
        /// GetAlbumList call.
        /// </summary>
        private static string ROOT_PATH = string.Empty;
        /// <summary>
        /// Description given to every album that SetAlbumList creates.
        /// </summary>
        private const string ALBUM_DESCRIPTION = "Album for EvreLin";

        /// <summary>
        /// dictAlbums is replaced by a new dictionary before any check, so callers get an empty one
        /// on every early failure return. The result is an ENUM_ALRIRIO_RETURN_CODE cast to int.
        /// </summary>
        public static int GetAlbumList(
            string strUsername,
            string strPassword,
            string strRootPath,
            out Dictionary<string, PhotoItem> dictAlbums)
        {
            dictAlbums = new Dictionary<string, PhotoItem>();

            PicasaAPI oPicasaApi = new PicasaAPI();
            string strErrorMessage = string.Empty;
            ENUM_ALRIRIO_RETURN_CODE nRet = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS;

            // Trailing backslashes are trimmed so the Substring below can skip exactly
            // one separator. For "C:\Photos\", ROOT_PATH becomes "C:\Photos" and the folder
            // "C:\Photos\Trip" gives the key "Trip".
            ROOT_PATH = strRootPath.TrimEnd(@"\".ToCharArray());

            // Runs after ROOT_PATH is stored, so a rejected login still changes the root used
            // later by SetAlbumList.
            if (strUsername.Length == 0 || strPassword.Length == 0)
            {
                return (int)ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_GDATA_ILLEGAL_USERPWD;
            }

            nRet = oPicasaApi.Connect(strUsername, strPassword, out strErrorMessage);
            if (nRet != ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS)
            {
                return (int)nRet;
            }

            List<PicasaEntry> picasaAlbums = null;
            nRet = oPicasaApi.GetAlbums(out picasaAlbums);
            if (nRet != ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS)
            {
                return (int)nRet;
            }

            if (string.IsNullOrEmpty(DEFAULT_ALBUM_SELFURI))
            {
                DEFAULT_ALBUM_SELFURI = GetPureSelfUri(oPicasaApi.GetDefaultAlbumSelfUri());
            }

            // Online albums are keyed first, so a local folder whose name equals an album key maps
            // to that album instead of getting a new entry.
            if (picasaAlbums != null)
            {
                nRet = ProcessDuplicateAlbumTitle(
                    picasaAlbums,
                    ref dictAlbums);
                if (nRet != ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS)
                {
                    return (int)nRet;
                }
            }

            // The appended separator matters for drive roots: "C:\" is trimmed to "C:", and "C:"
            // alone would mean the current folder on drive C, while "C:\" is the drive root.
            DirectoryInfo folder = new DirectoryInfo(ROOT_PATH + "\\");
            FileSystemInfo[] files = null;
            // Any listing failure returns READ_PATH_FAILED, but renames made online by
            // ProcessDuplicateAlbumTitle are already saved.
            try
            {
                files = folder.GetFileSystemInfos();
            }
            catch
            {
                files = null;
                return (int)ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_UTILITY_READ_PATH_FAILED;
            }

            if (files != null)
            {
                foreach (FileSystemInfo item in files)
                {
                    // Files are skipped. A folder gets a default PhotoItem with an empty self URI,
                    // which SetAlbumList treats as "create an album for this folder".
                    if (item is DirectoryInfo)
                    {
                        PhotoItem photoInfo = new PhotoItem();

                        string current = item.FullName.Substring(ROOT_PATH.Length + 1);
                        current = current.Trim(@"\".ToCharArray());

                        // The default string comparer is case-sensitive, so the folder "trip" is a
                        // separate key from the album "Trip".
                        if (!dictAlbums.ContainsKey(current))
                        {
                            dictAlbums.Add(current, photoInfo);
                        }
                    }
                }
            }

            return (int)nRet;
        }

        /// <summary>
        /// Entries with no self URI and no matching folder are ignored. CreateAlbum failures and
        /// failures updating a new album return at once. Failures while updating existing albums
        /// are recorded, and the loop moves on to the next album.
        /// </summary>
        public static int SetAlbumList(
            string strUsername,
            string strPassword,
            Dictionary<string, PhotoItem> dictAlbums)
        {
            PicasaAPI oPicasaApi = new PicasaAPI();
            string strErrorMessage = string.Empty;
            ENUM_ALRIRIO_RETURN_CODE nRet = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS;
            Dictionary<string, PhotoItem> dictSelfUriItems = new Dictionary<string, PhotoItem>();
            dictSelfUriItems.Clear();

            nRet = oPicasaApi.Connect(strUsername, strPassword, out strErrorMessage);
            if (nRet != ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS)
            {
                return (int)nRet;
            }

            List<PicasaEntry> picasaAlbums = null;
            nRet = oPicasaApi.GetAlbums(out picasaAlbums);
            if (nRet != ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS)
            {
                return (int)nRet;
            }

            foreach (KeyValuePair<string, PhotoItem> item in dictAlbums)
            {
                if ((item.Value.strSelfUri == null || item.Value.strSelfUri.Length == 0) &&
                    CheckDirectoryExists(item.Key))
                {
                    PicasaEntry newEntry = null;
                    // The dictionary key becomes the new album's title, including any " (n)"
                    // suffix it carries.
                    nRet = oPicasaApi.CreateAlbum(item.Key, ALBUM_DESCRIPTION, false, out newEntry);
                    if (nRet != ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS)
                    {
                        return (int)nRet;
                    }

                    // Album wraps newEntry, so setting Access changes that entry, and Update then
                    // sends the change.
                    Album album = new Album();
                    album.AtomEntry = newEntry;
                    switch (item.Value.ALBUM_Access)
                    {
                        case ENUM_ALBUM_ACCESS.PUBLIC:
                            album.Access = "public";
                            break;
                        case ENUM_ALBUM_ACCESS.PRIVATE:
                            album.Access = "private";
                            break;
                        case ENUM_ALBUM_ACCESS.PROTECTED:
                            album.Access = "protected";
                            break;

                        // Reached only for an int cast outside the three defined values, which
                        // falls back to public.
                        default:
                            album.Access = "public";
                            break;

                    }

                    try
                    {
                        newEntry.Update();
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);

                        nRet = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_GDATA_UPDATE_ALBUM_FAILED;
                    }
                    if (nRet != ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS)
                    {
                        return (int)nRet;
                    }

                    // Skips the self-URI collection below, so a just-created album is never
                    // compared again in this call.
                    continue;
                }

                // Entries with an empty self URI have no online album and are skipped. The others
                // must have a unique self URI, or Add throws on a duplicate key.
                if (!string.IsNullOrEmpty(item.Value.strSelfUri))
                {
                    dictSelfUriItems.Add(item.Value.strSelfUri, item.Value);
                }
            }

            if (picasaAlbums != null)
            {
                foreach (PicasaEntry item in picasaAlbums)
                {
                    // Stored self URIs had "?authkey" stripped by GetPureSelfUri, so the online
                    // URI is stripped the same way before lookup.
                    if (dictSelfUriItems.ContainsKey(
                        GetPureSelfUri(item.SelfUri.Content)))
                    {
                        Album album = new Album();
                        album.AtomEntry = item;

                        // Set only when the online access is one of the three known names and
                        // differs from the entry. For example, online "private" with an entry of
                        // PUBLIC becomes "public" and is updated. Any other online value is left
                        // alone.
                        bool bUpdiateEvreLinFlag = false;
                        if (album.Access.Equals("public", StringComparison.InvariantCultureIgnoreCase) &&
                            dictSelfUriItems[GetPureSelfUri(item.SelfUri.Content)].ALBUM_Access != ENUM_ALBUM_ACCESS.PUBLIC)
                        {
                            bUpdiateEvreLinFlag = true;
                        }
                        else if (album.Access.Equals("private", StringComparison.InvariantCultureIgnoreCase) &&
                                 dictSelfUriItems[GetPureSelfUri(item.SelfUri.Content)].ALBUM_Access != ENUM_ALBUM_ACCESS.PRIVATE)
                        {
                            bUpdiateEvreLinFlag = true;
                        }
                        else if (album.Access.Equals("protected", StringComparison.InvariantCultureIgnoreCase) &&
                                 dictSelfUriItems[GetPureSelfUri(item.SelfUri.Content)].ALBUM_Access != ENUM_ALBUM_ACCESS.PROTECTED)
                        {
                            bUpdiateEvreLinFlag = true;
                        }

                        if (bUpdiateEvreLinFlag)
                        {
                            switch (dictSelfUriItems[GetPureSelfUri(item.SelfUri.Content)].ALBUM_Access)
                            {
                                case ENUM_ALBUM_ACCESS.PUBLIC:
                                    album.Access = "public";
                                    break;
                                case ENUM_ALBUM_ACCESS.PRIVATE:
                                    album.Access = "private";
                                    break;
                                case ENUM_ALBUM_ACCESS.PROTECTED:
                                    album.Access = "protected";
                                    break;

                                default:
                                    album.Access = "public";
                                    break;

                            }

                            // nRet is never reset to success, so one failed update makes the final
                            // result UPDATE_ALBUM_FAILED while later albums are still tried.
                            try
                            {
                                item.Update();
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine(ex.Message);

                                nRet = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_GDATA_UPDATE_ALBUM_FAILED;
                            }

                        }
                    }

                }
            }

            return (int)nRet;
        }

        /// <summary>
        /// Clears the ref dictionary, then adds one entry per online album in list order, so the
        /// first album with a given cleaned title keeps the plain key. A single try wraps all
        /// renames, so the first failed Update skips the rest and returns UPDATE_ALBUM_FAILED, with
        /// the dictionary already filled.
        /// </summary>
        private static ENUM_ALRIRIO_RETURN_CODE ProcessDuplicateAlbumTitle(
            List<PicasaEntry> albums,
            ref Dictionary<string, PhotoItem> CurrentPicasaAlbumInfo)
        {
            Dictionary<string, PicasaEntry> dictPicasaAlbums = new Dictionary<string, PicasaEntry>();
            dictPicasaAlbums.Clear();
            CurrentPicasaAlbumInfo.Clear();
            ENUM_ALRIRIO_RETURN_CODE retCode = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_SUCCESS;

            foreach (PicasaEntry item in albums)
            {
                PhotoItem photoInfo = new PhotoItem();
                string ori = GetWindowsName(item.Title.Text);
                int index = 1;
                bool bDuplicate = false;
                Album album = new Album();
                album.AtomEntry = item;
                photoInfo.strSelfUri = GetPureSelfUri(item.SelfUri.Content);
                // An access value other than these three names leaves the PhotoItem default of
                // PUBLIC.
                if (album.Access.Equals("public", StringComparison.InvariantCultureIgnoreCase))
                {
                    photoInfo.ALBUM_Access = ENUM_ALBUM_ACCESS.PUBLIC;
                }
                else if (album.Access.Equals("private", StringComparison.InvariantCultureIgnoreCase))
                {
                    photoInfo.ALBUM_Access = ENUM_ALBUM_ACCESS.PRIVATE;
                }
                else if (album.Access.Equals("protected", StringComparison.InvariantCultureIgnoreCase))
                {
                    photoInfo.ALBUM_Access = ENUM_ALBUM_ACCESS.PROTECTED;
                }

                if (GetPureSelfUri(item.SelfUri.Content) == DEFAULT_ALBUM_SELFURI)
                {
                    photoInfo.bIsDefaultAlbum = true;
                }

                // Example: with "Trip" and "Trip (1)" taken, a third "Trip" first becomes "Trip
                // (1)". That key is also taken, so " (1)" is cut and " (2)" appended, giving "Trip
                // (2)", which is added.
                while (CurrentPicasaAlbumInfo.ContainsKey(ori))
                {
                    // remove existing (x)
                    if (bDuplicate)
                    {
                        string strIndex = string.Format(" ({0})", index - 1);
                        int pos = ori.LastIndexOf(strIndex);
                        if (pos > 0)
                        {
                            ori = ori.Remove(pos);
                        }
                    }
                    ori += string.Format(" ({0})", index);
                    index++;
                    bDuplicate = true;
                }
                CurrentPicasaAlbumInfo.Add(ori, photoInfo);

                // Only renumbered albums are renamed online. A title changed only by
                // GetWindowsName keeps its original online title, even though its key differs.
                if (bDuplicate)
                {
                    dictPicasaAlbums.Add(ori, item);
                }
            }

            try
            {
                foreach (var item in dictPicasaAlbums)
                {
                    Album album = new Album();
                    album.AtomEntry = item.Value;
                    // Setting Title changes the wrapped entry's title, so the following Update
                    // sends the numbered name.
                    album.Title = item.Key;


                    item.Value.Update();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);

                retCode = ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_GDATA_UPDATE_ALBUM_FAILED;
            }

            return retCode;
        }

        /// <summary>
        /// Joins ROOT_PATH with a dictionary key. If ROOT_PATH is empty, "\Trip" is a rooted path
        /// on the current drive.
        /// </summary>
        private static bool CheckDirectoryExists(string strName)
        {
            string strFullName = ROOT_PATH + "\\" + strName;

            if (strFullName == null || strFullName.Length == 0)
            {
                return false;
            }

            return Directory.Exists(strFullName);
        }

        /// <summary>
        /// Cuts from "?authkey" to the end, so the same album compares equal with or without its
        /// key. A string that starts with "?authkey" gives position 0 and is returned unchanged.
        /// </summary>
        private static string GetPureSelfUri(string strSelfUri)
        {
            int nPos = strSelfUri.IndexOf("?authkey");
            if (nPos > 0)
            {
                strSelfUri = strSelfUri.Remove(nPos);
            }

            return strSelfUri;
        }

        /// <summary>
        /// Splitting on the characters and joining the pieces with nothing between drops each one:
        /// "a/b:c" becomes "abc", and a title made only of them becomes "".
        /// </summary>
        private static string GetWindowsName(string strOriName)
        {
            // remove char(s) cannot be create windows folder
            string strInvalidChar = "\\/:*?\"<>|";
            string strNewName = string.Empty;
            string[] strSplit = strOriName.Split(strInvalidChar.ToCharArray());
            foreach (var item in strSplit)
            {
                strNewName += item;
            }

            return strNewName;
        }
    }

    /// <summary>
    /// Carries per-album or per-folder state between GetAlbumList and SetAlbumList. An empty
    /// strSelfUri marks an entry with no online album yet.
    /// </summary>
    public class PhotoItem
    {
        private bool _bIsAlbum = true;
        private bool _bIsDefaultAlbum = false;
        private string _strSelfUri = string.Empty;
        private ENUM_ALBUM_ACCESS _ALBUM_Access = ENUM_ALBUM_ACCESS.PUBLIC;

        public bool bIsAlbum 
        {
            get { return _bIsAlbum; }
            set { _bIsAlbum = value; }
        }
        public bool bIsDefaultAlbum 
        {
            get { return _bIsDefaultAlbum; }
            set { _bIsDefaultAlbum = value; }
        }
        public ENUM_ALBUM_ACCESS ALBUM_Access 
        {
            get { return _ALBUM_Access; }
            set { _ALBUM_Access = value; }
        }
        public string strSelfUri 
        {
            get { return _strSelfUri; }
            set { _strSelfUri = value; }
        }
    }

    /// <summary>
    /// Only three distinct values exist. The other names are aliases, so the switches in
    /// SetAlbumList cover every named member.
    /// </summary>
    public enum ENUM_ALBUM_ACCESS
    {
        PUBLIC = 0,
        PRIVATE,
        PROTECTED,
        // The album dialog's name for protected: seen by those who have the link.
        UNLISTED = PROTECTED,
        ENUM_ALBUM_ACCESS_PUBLIC = PUBLIC,
        ENUM_ALBUM_ACCESS_PRIVATE = PRIVATE,
        ENUM_ALBUM_ACCESS_UNLISTED = UNLISTED
    }
}
