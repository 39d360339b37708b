/*
 * Mirrors a Picasa Web Albums account into the sync framework, treating each album as a directory
 * and each photo as a file. UpdateLocalItems lists albums and photos, merges duplicate album
 * titles through ProcessDuplicateAlbumTitle, and fills the inherited localItems and
 * localLastModificationTimesUtc dictionaries with tab-separated keys. GetLocalItem, SaveLocalItem
 * and DeleteLocalItem later take those keys, split off the entry URI and call the Picasa API to
 * download, create, replace or delete entries. Each compares the online Updated time with the time
 * cached in the last listing, and refuses to act when they differ. SetAccountPassword must run
 * first, because every later call goes through the connected picasa object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Synchronization;
using Google.Picasa;
using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.Photos;
using EvreLin.IPCUtility;
using EvreLin.PicasaSync;
using TelriRen;
using CallaTo;

namespace SyncEngine
{
    public class GooglePicasaProvider : FileProvider
    {
        #region attributes

        /// <summary>
        /// Single API session shared by every method; it is connected in SetAccountPassword and
        /// then used for listing, fetching, uploading and creating entries.
        /// </summary>
        private EvreLin.PicasaSync.PicasaAPI picasa = new EvreLin.PicasaSync.PicasaAPI();

        private string _account = String.Empty;

        private string _password = String.Empty;

        /// <summary>
        /// Filled by Connect through its out parameter; a failed login leaves whatever value
        /// Connect wrote there.
        /// </summary>
        private string _strToken = String.Empty;

        /// <summary>
        /// A photo URI contains this text past its first character; an album URI is assumed not to,
        /// so the substring check alone decides between the photo and album branches.
        /// </summary>
        private const string strKeyForCheckIsPhoto = "photoid";

        private const string ALBUM_DESCRIPTION = "Album for EvreLin";

        private const string DEFAULT_ALBUM = "DropBox";

        private const string EVRELIN_DEFAULT_ALBUMNAME = "EvreLin";

        /// <summary>
        /// Maps a Windows-safe, de-duplicated album name to its online entry, with the single key
        /// "\" for the account's default album. ProcessDuplicateAlbumTitle rebuilds it, and
        /// SaveLocalItem adds newly created albums to it and looks up upload targets in it.
        /// </summary>
        private Dictionary<string, PicasaEntry> CurrentPicasaAlbumInfo = new Dictionary<string, PicasaEntry>();

        private List<String> modifiedItems = new List<String>();

        /// <summary>
        /// Raw self URI of the default album, refreshed on each listing; it is compared with
        /// unstripped SelfUri.Content values, never with keys.
        /// </summary>
        private String strDefaultAlbumSelfUri = String.Empty;

        #endregion

        public GooglePicasaProvider(string providerUri)
            : base(providerUri)
        {}

        /// <summary>
        /// Credentials are kept in fields, but only this Connect call uses them. A failed login is
        /// reported through SendErrorReport and not thrown, so the caller gets no return value to
        /// check.
        /// </summary>
        public void SetAccountPassword(string account, string password)
        {
            _account = account;
            _password = password;
            ENUM_ALRIRIO_RETURN_CODE ret = picasa.Connect(_account, _password, out _strToken);
            if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
            {
                base.SendErrorReport(this, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret), new Exception(string.Format("<SetAccountPassword> Login fail: {0}", (int)ret)));
                return;
            }
        }

        /// <summary>
        /// Left empty: nothing has to be staged locally before items are read, because GetLocalItem
        /// downloads photos on demand.
        /// </summary>
        protected override void GenerateRequiredLocalItems(List<string> itemUri)
        {
        }

        #region GenericSyncProvider members

        /// <summary>
        /// Each provider URI gets its own folder under the shared metadata directory, so the four
        /// store files of different providers never collide. CreateDirectory does nothing when the
        /// folder already exists.
        /// </summary>
        protected override void InitMetadataStore()
        {
            string metadataPath = GenericSyncProvider.MetadataDir + "\\" + providerUri;
            Directory.CreateDirectory(metadataPath);

            this.KnowledgeFilePath = Path.Combine(metadataPath, "Knowledge.msf");
            this.MetadataFilePath = Path.Combine(metadataPath, "Metadata.msf");
            this.ReplicaIdFilePath = Path.Combine(metadataPath, "ReplicaId.msf");
            this.TickCountFilePath = Path.Combine(metadataPath, "TickCount.msf");
        }

        /// <summary>
        /// Rebuilds the provider's view of the account from scratch, so the caches are cleared
        /// before any remote call.
        /// </summary>
        protected override void UpdateLocalItems()
        {
            List<PicasaEntry> albums = null;
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.OK;
            localItems.Clear();
            localLastModificationTimesUtc.Clear();
            modifiedItems.Clear();

            if (cancelSync)
                throw new SyncAbortedException("The sync is cancelled"); 
            
            // A failed listing is only reported; the method goes on and relies on the null check
            // below to skip the rest.
            ret = picasa.GetAlbums(out albums);
            if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
            {
                base.SendErrorReport(this, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret), new Exception(string.Format("<UpdateLocalItems> GetAlbums fail: {0}", (int)ret)));
            }

            // Read before ProcessDuplicateAlbumTitle, which needs it to give the default album the
            // "\" key.
            strDefaultAlbumSelfUri = picasa.GetDefaultAlbumSelfUri();

            if (albums != null)
            {
                // ProcessDuplicateAlbumTitle return true when rename some album title
                if (ProcessDuplicateAlbumTitle(albums))
                {
                    // The album list is fetched again after renames, so that the titles used in
                    // keys and path names match the updated online titles.
                    if (cancelSync)
                        throw new SyncAbortedException("The sync is cancelled"); 

                    albums = null;

                    ret = picasa.GetAlbums(out albums);
                    if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                    {
                        base.SendErrorReport(this, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret), new Exception(string.Format("<UpdateLocalItems> GetAlbums fail: {0}", (int)ret)));
                    }
                }
            }

            // Update updatable Album List
            if (albums != null)
            {
                // The first pass adds one directory item per album. Its key is the album's pure
                // self URI, a tab and the title, for example ".../albumid/7\tTrip". The default
                // album is left out because its photos sit at the root.
                foreach (PicasaEntry album in albums)
                {
                    CallaTo.FileRecord fsInfo = new CallaTo.FileRecord();
                    fsInfo.bIsDir = true;
                    string key = GetPureSelfUri(album.SelfUri.Content);
                    key = key + "\t" + album.Title.Text;

                    Album pAlbum = new Album();
                    pAlbum.AtomEntry = album;

                    // The path name uses the cleaned title, so an album titled "a/b" becomes the
                    // directory "ab".
                    fsInfo.strPathName = GetWindowsName(album.Title.Text);
                    if (strDefaultAlbumSelfUri.CompareTo(album.SelfUri.Content) != 0)
                    {
                        localItems.Add(key, fsInfo);
                        localLastModificationTimesUtc.Add(key, album.Updated.ToUniversalTime());
                    }
                }

                // Update updatable Photo List
                int itemProgress = 0;
                // The second pass lists the photos of every album, the default album included, and
                // checks for cancellation once per album.
                foreach (PicasaEntry album in albums)
                {
                    if (cancelSync)
                        throw new SyncAbortedException("The sync is cancelled");

                    List<PicasaEntry> photos = null;
                    Album pAlbum = new Album();
                    pAlbum.AtomEntry = album;
                    // A failed photo listing is reported and that album is skipped through the
                    // null check below; the other albums are still read.
                    ret = picasa.GetPhotos(pAlbum.Id, out photos);
                    if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                    {
                        base.SendErrorReport(this, ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret), new Exception(string.Format("<UpdateLocalItems> GetPhotos fail: {0}", (int)ret)));
                    }

                    if (photos != null)
                    {
                        foreach (PicasaEntry photo in photos)
                        {
                            string key = GetPureSelfUri(photo.SelfUri.Content);
                            
                            // Default-album photos get a two-part key and a path of "\name". Other
                            // photos get a three-part key and an "Album\name" path. For example,
                            // photo "x.jpg" in album "Trip" has the key "uri\tTrip\tx.jpg" and the
                            // path "Trip\x.jpg".
                            if (strDefaultAlbumSelfUri.CompareTo(album.SelfUri.Content) == 0)
                                key = key + "\t" + photo.Title.Text; // photoUri + title
                            else 
                                key = key + "\t" + album.Title.Text + "\t" + photo.Title.Text; // photoUri + AlbumTitle + PhotoTitle

                            CallaTo.FileRecord fsInfo = new CallaTo.FileRecord();
                            fsInfo.bIsDir = false;
                            if (strDefaultAlbumSelfUri.CompareTo(album.SelfUri.Content) == 0)
                                fsInfo.strPathName = "\\" + GetWindowsName(photo.Title.Text);
                            else
                                fsInfo.strPathName = GetWindowsName(album.Title.Text) + "\\" + GetWindowsName(photo.Title.Text);

                            localItems.Add(key, fsInfo);
                            localLastModificationTimesUtc.Add(key, photo.Updated.ToUniversalTime());
                        }
                        // Progress is cumulative: after albums of 3 and 5 photos the reports send
                        // 3 and then 8.
                        itemProgress += photos.Count;
                        base.SendUpdateLocalProgressReport(this, itemProgress, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the framework the item behind a key from the last listing. It returns null and
        /// sets errorCode when the entry can't be fetched, has changed online since the listing, or
        /// can't be downloaded. itemUri must be a key from UpdateLocalItems, because the cached
        /// time and record are read with the dictionary indexer.
        /// </summary>
        protected override CallaTo.FileRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.OK;
            CallaTo.FileRecord aFS = new CallaTo.FileRecord();
            PicasaEntry hitEntry = new PicasaEntry();
            // Only the first tab-separated field is the entry URI; the album and photo titles
            // after it are not used here.
            string entryUri = itemUri.Split('\t')[0];

            if (entryUri.IndexOf(strKeyForCheckIsPhoto) > 0)
            {
                ret = picasa.GetPhoto(entryUri, ref hitEntry);
                if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                {
                    Log.WriteLog("GooglePicasaProvider", Level.Error, "Cannot GetPhoto with id: " + itemUri);
                    errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                    return null;
                }

                // check if modified outside
                DateTime ModifiedTime = hitEntry.Updated;
                // Any difference from the listed Updated time, newer or older, counts as an
                // outside change, so the item is left for a later sync.
                if (ModifiedTime.ToUniversalTime() != localLastModificationTimesUtc[itemUri])
                {
                    // local metadata version doesn't match remote version, it's modified remotely, the item should be skipped in this sync and fetched in next sync
                    // or maybe there's conflict and have to re-update application's local
                    errorCode = SyncErrorCode.ItemModifiedOutsideSync; // this modify should be found after updateing local and remote list
                    return null;
                }

                // fetch the picasa online object, downloading it to local file system
                string downloadFile = picasa.GetPhotoToFile(hitEntry.Title.Text, hitEntry);
                if (string.IsNullOrEmpty(downloadFile))
                {
                    Log.WriteLog("GooglePicasaProvider", Level.Error, "Cannot GetPhotoToFile with id: " + itemUri);
                    errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.UNKOWN);
                    return null;
                }

                // The cached record is changed in place and stored again, so its path name from
                // the listing is kept while the download location is added.
                aFS = localItems[itemUri];
                if (aFS == null)
                    return null;

                aFS.bIsDir = false;
                aFS.strFullPath = downloadFile;
                localItems[itemUri] = aFS;
            }
            else
            {
                // callback GetAlbum to get a PicasaEntry object for this album, with up to date metadata.
                ret = picasa.GetAlbum(entryUri, ref hitEntry);
                if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                {
                    Log.WriteLog("GooglePicasaProvider", Level.Error, "Cannot GetAlbum with id: " + itemUri);
                    errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                    return null;
                }

                // check if modified outside
                if (hitEntry.Updated.ToUniversalTime() != localLastModificationTimesUtc[itemUri])
                {
                    // local metadata version doesn't match remote version, it's modified remotely, the item should be skipped in this sync and fetched in next sync
                    // or maybe there's conflict and have to re-update application's local
                    errorCode = 19; // this modify should be found after updateing local and remote list
                    return null;
                }

                // Albums have no content to download, so the cached record is returned marked as a
                // directory once the time check passes.
                aFS = localItems[itemUri];
                if (aFS == null)
                    return null;
                aFS.bIsDir = true;
            }
            return aFS;
        }

        /// <summary>
        /// Writes an item coming from the other replica to Picasa. Known keys take the modify path,
        /// which checks timestamps first. Unknown ones are created, unless a directory with the
        /// same path name already exists. savingItem.Uri and LastWriteTimeUtc are rewritten to the
        /// new online entry, so the framework stores keys in the same form UpdateLocalItems
        /// produces.
        /// </summary>
        protected override bool SaveLocalItem(ItemMetadata savingItem, CallaTo.FileRecord aFS, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            ItemMetadata orig = new ItemMetadata();
            newLastWriteTimeUtc = DateTime.MinValue;
            PicasaEntry hitEntry = new PicasaEntry();
            bool bIsCreate = true;
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.OK;
            string albumUri = string.Empty;
            string uri = savingItem.Uri;
            string purePicasaUri = uri.Split('\t')[0];

            // maybe modify
            if (localItems.ContainsKey(uri))
            {
                // callback GetPhoto (or GetAlbum) to get a PicasaEntry object for this album, with up to date metadata.
                if (aFS.bIsDir)
                    ret = picasa.GetAlbum(purePicasaUri, ref hitEntry);
                else
                    ret = picasa.GetPhoto(purePicasaUri, ref hitEntry);

                if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                {
                    Log.WriteLog("GooglePicasaProvider", Level.Error, "Cannot Get picasa entry with id: " + uri);
                    errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                    return false;
                }

                // check if modified outside
                DateTime ModifiedTime = hitEntry.Updated;
                if (ModifiedTime.ToUniversalTime() != localLastModificationTimesUtc[uri])
                {
                    // local metadata version doesn't match remote version, it's modified remotely, the item should be skipped in this sync and fetched in next sync
                    // or maybe there's conflict and have to re-update application's local
                    errorCode =SyncErrorCode.ItemModifiedOutsideSync; // this modify should be found after updateing local and remote list  
                    return false;
                }

                bIsCreate = false;
            }
            else
            {
                // Check no sync before rename local
                foreach (KeyValuePair<string, CallaTo.FileRecord> info in localItems)
                {
                    if (info.Value.strPathName == aFS.strPathName && aFS.bIsDir == true && info.Value.bIsDir == true)
                    {
                        savingItem.Uri = GetPureSelfUri(CurrentPicasaAlbumInfo[aFS.strPathName].SelfUri.Content);
                        savingItem.Uri = savingItem.Uri + "\t" + CurrentPicasaAlbumInfo[aFS.strPathName].Title.Text;
                        savingItem.LastWriteTimeUtc = CurrentPicasaAlbumInfo[aFS.strPathName].Updated.ToUniversalTime();
                        // Every listed album should already have metadata under its key, so a miss
                        // is reported as a conflict and stops the save.
                        if (!metadataStore.TryGetItem(savingItem.Uri, out orig))
                        {
                            Log.WriteLog("GooglePicasaProvider", Level.Error, "Dictionary and MetaData are mismatching! It is impossible!");
                            errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ENUM_ALRIRIO_RETURN_CODE.UNKNOWN_CONFLICT);
                            return false;
                        }

                        orig.IsTombstone = true;
                        orig.ChangeVersion = new SyncVersion(0, this.tickCount);
                        metadataStore.SetItemInfo(orig);
                        return true; 
                    }
                }
            }

            string strAlbumName = String.Empty;
            // maybe add new
            if (!aFS.bIsDir) // added photos
            {
                // A leading backslash marks a default-album photo. If the default album wasn't
                // listed, albumUri stays empty and UploadPhoto gets an empty target.
                if (aFS.strPathName[0] == '\\')
                {// pictures on the photo cloud
                    if (CurrentPicasaAlbumInfo.ContainsKey("\\"))
                        albumUri = GetPureSelfUri(CurrentPicasaAlbumInfo["\\"].FeedUri);
                    else
                        albumUri = string.Empty;
                }
                else 
                {// local pictures
                    // The text before the first backslash names the album: "Trip\x.jpg" gives the
                    // delimiter index 4 and the album name "Trip". That name must be a key in
                    // CurrentPicasaAlbumInfo, otherwise the indexer throws.
                    int nPathDelimiter = aFS.strPathName.IndexOf("\\");
                    String strAlbumNameToCheck = string.Empty;
                    if (nPathDelimiter > 0)
                        strAlbumNameToCheck = aFS.strPathName.Substring(0, nPathDelimiter);
                    albumUri = GetPureSelfUri(CurrentPicasaAlbumInfo[strAlbumNameToCheck].FeedUri);
                    strAlbumName = CurrentPicasaAlbumInfo[strAlbumNameToCheck].Title.Text;
                }
            }

            if (bIsCreate)
            {
                if (aFS.bIsDir)
                {//album
                    // The album is created with the path name as its title and a fixed
                    // description. Passing false is left exactly as the API receives it.
                    ret = picasa.CreateAlbum(aFS.strPathName, ALBUM_DESCRIPTION, false, out hitEntry);
                    if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                    {
                        errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                        return false;
                    }

                    // update current Album Info
                    CurrentPicasaAlbumInfo.Add(aFS.strPathName, hitEntry);

                    String strAlbumSelfUri = GetPureSelfUri(hitEntry.SelfUri.Content);
                    // The key is rebuilt from the created entry, so it matches the key the next
                    // listing will produce for this album.
                    savingItem.Uri = strAlbumSelfUri + "\t" + hitEntry.Title.Text;

                    // update the LastWriteTimeUtc with real remote updated time
                    savingItem.LastWriteTimeUtc = hitEntry.Updated.ToUniversalTime();
                }
                else
                {//photo
                    ret = picasa.UploadPhoto(albumUri, aFS.strFullPath, out hitEntry);
                    if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                    {
                        errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                        return false;
                    }

                    String strPhotoSelfUri = GetPureSelfUri(hitEntry.SelfUri.Content);
                    savingItem.Uri = strPhotoSelfUri;

                    // strAlbumName stays empty only for default-album photos, so the key gets the
                    // same two-part or three-part form as in UpdateLocalItems.
                    if (string.IsNullOrEmpty(strAlbumName))
                        savingItem.Uri = savingItem.Uri + "\t" + hitEntry.Title.Text;
                    else
                        savingItem.Uri = savingItem.Uri + "\t" + strAlbumName + "\t" + hitEntry.Title.Text;

                    // update the LastWriteTimeUtc with real remote updated time
                    savingItem.LastWriteTimeUtc = hitEntry.Updated.ToUniversalTime();
                }
            }
            // or modify
            else
            {
                // A changed album has nothing to write; it still returns true, with the time of
                // the entry fetched above.
                if (aFS.bIsDir)
                {// do nothing
                }
                else // we currently dont support modification of photos, only deletion and addition, thus modification = deletion + addition, handle it below.
                {// delete old photo in online album, and upload new photo
                    // hitEntry is the photo fetched in the modify check above, so the old online
                    // copy is removed before the new file is uploaded.
                    try
                    {
                        hitEntry.Delete();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("GooglePicasaProvider", Level.Error, "Failed to delete in SaveLocalItem");
                        // check_exception turns the thrown exception into an API return code, so
                        // delete failures report errors the same way as the other calls.
                        ret = picasa.check_exception(ex);
                        errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                        return false;
                    }

                    ret = picasa.UploadPhoto(albumUri, aFS.strFullPath, out hitEntry);
                    if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                    {
                        errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                        return false;
                    }

                    // A new upload can receive a new self URI. When it no longer matches
                    // savingItem.Uri, the key and time are rebuilt so the metadata follows the new
                    // entry.
                    if (GetPureSelfUri(hitEntry.SelfUri.Content) != savingItem.Uri)
                    {
                        String strPhotoSelfUri = GetPureSelfUri(hitEntry.SelfUri.Content);
                        savingItem.Uri = strPhotoSelfUri;

                        if (string.IsNullOrEmpty(strAlbumName))
                            savingItem.Uri = savingItem.Uri + "\t" + hitEntry.Title.Text;
                        else
                            savingItem.Uri = savingItem.Uri + "\t" + strAlbumName + "\t" + hitEntry.Title.Text;

                        // update the LastWriteTimeUtc with real remote updated time
                        savingItem.LastWriteTimeUtc = hitEntry.Updated.ToUniversalTime();
                    }
                }
            }

            // The time of the last entry touched (created, fetched or re-uploaded) is returned,
            // and it becomes the item's last-write time.
            newLastWriteTimeUtc = hitEntry.Updated.ToUniversalTime();
            return true;
        }

        /// <summary>
        /// Deletes the online photo or album behind a key. An entry that is already gone counts as
        /// success with NoError, so a deletion made outside the sync doesn't stop the run.
        /// </summary>
        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.OK;
            PicasaEntry hitEntry = new PicasaEntry();
            // The photo-or-album test here is the same one GetLocalItem uses, made on the first
            // tab-separated field.
            string entryUri = itemUri.Split('\t')[0];

            if (entryUri.IndexOf(strKeyForCheckIsPhoto) > 0)
            {
                ret = picasa.GetPhoto(entryUri, ref hitEntry);

                if (ENUM_ALRIRIO_RETURN_CODE.FILE_NOT_FOUND == ret)
                {// check no sync before deletion of local if required
                    Log.WriteLog("GooglePicasaProvider", Level.Error, "File not found in GetPhoto to delete with id: " + itemUri + "DeleteLocalItem return true");
                    errorCode = SyncErrorCode.NoError;
                    return true;
                }

                if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                {
                    Log.WriteLog("GooglePicasaProvider", Level.Error, "Cannot GetPhoto to delete with id: " + itemUri);
                    errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                    return false;
                }
            }
            else
            {
                ret = picasa.GetAlbum(entryUri, ref hitEntry);

                if (ENUM_ALRIRIO_RETURN_CODE.ALBUM_NOT_FOUND == ret)
                {// check no sync before deletion of local if required
                    Log.WriteLog("GooglePicasaProvider", Level.Error, "Album not found in GetAlbum to delete with id: " + itemUri + "DeleteLocalItem return true");
                    errorCode = SyncErrorCode.NoError;
                    return true;
                }

                if (ret != ENUM_ALRIRIO_RETURN_CODE.OK)
                {
                    Log.WriteLog("GooglePicasaProvider", Level.Error, "Cannot GetAlbum to delete with id: " + itemUri);
                    errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                    return false;
                }
            }

            // Both branches end here with hitEntry filled. Errors thrown by Delete are turned into
            // an error code and the method returns false.
            try
            {
                hitEntry.Delete();
            }
            catch (Exception ex)
            {
                Log.WriteLog("GooglePicasaProvider", Level.Error, "Cannot delete: " + itemUri);
                ret = picasa.check_exception(ex);
                errorCode = ReturnCodeConverter.AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE.PICASA, ret);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Renames albums that share the same title
        /// </summary>
        public bool ProcessDuplicateAlbumTitle(List<PicasaEntry> albums)
        {
            // initialize data
            Dictionary<String, PicasaEntry> ReNameAlbumInfoList = new Dictionary<string, PicasaEntry>();
            // Also clears CurrentPicasaAlbumInfo, so it holds only the albums passed in. When a
            // listing fails the method is not called, and the map keeps its earlier content.
            ReNameAlbumInfoList.Clear();
            CurrentPicasaAlbumInfo.Clear();

            foreach (PicasaEntry card in albums)
            {
                String strRename = GetWindowsName(card.Title.Text);

                int nRenameIndex = 1;
                bool bReplace = false;

                Album pAlbum = new Album();
                pAlbum.AtomEntry = card;

                // Only one album can match the default URI, so the "\" key never collides.
                if (strDefaultAlbumSelfUri.CompareTo(card.SelfUri.Content) == 0)
                {
                    strRename = "\\";
                }

                // Suffixes are tried in increasing order, each new one replacing the last. With
                // three albums titled "Trip", the first keeps "Trip", the second becomes "Trip
                // (1)", and the third tries "Trip (1)", strips " (1)" and becomes "Trip (2)".
                while (CurrentPicasaAlbumInfo.ContainsKey(strRename))
                {
                    if (bReplace == true)
                    {
                        String strIndex = String.Format(" ({0})", nRenameIndex - 1);
                        int index = strRename.LastIndexOf(strIndex);
                        // The suffix is only stripped when it is found after the first character,
                        // so a name that is nothing but a suffix is never cut down to empty.
                        if (index > 0)
                        {                            
                            strRename = strRename.Remove(index);
                        }
                    }
                    strRename += String.Format(" ({0})", nRenameIndex);
                    nRenameIndex++;
                    bReplace = true;
                }

                // Albums are handled in list order, so the first album with a given title keeps it
                // and later ones get the suffixes.
                CurrentPicasaAlbumInfo.Add(strRename, card);
                if (bReplace == true)
                {
                    ReNameAlbumInfoList.Add(strRename, card);
                }
            }

            // Update the renamed albums online
            foreach (KeyValuePair<String, PicasaEntry> kvp in ReNameAlbumInfoList)
            {
                // The new name is set through the Album wrapper on the same entry object, and
                // Update then sends that entry online.
                Album pAlbum = new Album();
                pAlbum.AtomEntry = kvp.Value;
                pAlbum.Title = kvp.Key;
                kvp.Value.Update();
            }

            // The caller uses true to list the albums again, so later keys and path names use the
            // renamed titles.
            if (ReNameAlbumInfoList.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Cuts the URI at "?authkey", so keys don't depend on the access-key query part. A match
        /// at position 0 is left alone, because only indexes above 0 are cut.
        /// </summary>
        private String GetPureSelfUri(String strSelfUri)
        {
            int nSharpIndex = strSelfUri.IndexOf("?authkey");
            if (nSharpIndex > 0)
            {
                strSelfUri = strSelfUri.Remove(nSharpIndex);
            }

            return strSelfUri;
        }

        /// <summary>
        /// Used for both album and photo names, so localItems path names and CurrentPicasaAlbumInfo
        /// keys share this form, and an incoming path name can be matched against either.
        /// </summary>
        private String GetWindowsName(String strOriName)
        {
            String strRet = String.Empty;
            // Characters not allowed in Windows file names are removed rather than replaced, e.g.
            // "a/b:c" becomes "abc". A title made only of these characters, or an empty one,
            // becomes "EvreLin".
            String strToReplace = "\\/:*?\"<>|";

            String[] Buffer = strOriName.Split(strToReplace.ToCharArray());
            foreach (String strWord in Buffer)
            {
                strRet = strRet + strWord;
            }

            if (String.IsNullOrEmpty(strRet))
            {
                strRet = EVRELIN_DEFAULT_ALBUMNAME;
            }

            return strRet;
        }
        #endregion   
    }
}
