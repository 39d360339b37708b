/*
 * Mirrors a folder tree on the local disk as sync items and applies incoming changes to it.
 * UpdateLocalItems scans the root, keeps only files with a wanted extension, skips system entries
 * and reparse-point folders, and fills localItems and localLastModificationTimesUtc keyed by
 * root-relative path. GetLocalItem, SaveLocalItem and DeleteLocalItem then act on an item only if
 * it still exists and its last-write time still equals the scanned one, so a scan must run before
 * them. SaveLocalItem creates folders or moves staged files into place, renames on name clashes
 * and refuses paths that resolve outside the root. DeleteLocalItem sends items to the recycle bin
 * through the shell's SHFileOperation.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using CallaTo;
using TelriRen;

namespace SyncEngine
{
    /// <summary>
    /// A file provider whose replica is one folder on disk, working in either photo or video mode.
    /// Its scanned item table and timestamps are rebuilt by each UpdateLocalItems call and used by
    /// every later read, save and delete.
    /// </summary>
    public class LocalFileProvider : FileProvider
    {
        /// <summary>
        /// Extensions are matched with a case-insensitive comparison, so the mixed-case ".jpG"
        /// entry still matches ".jpg" and ".JPG". A leading dot is required because
        /// FileInfo.Extension includes it.
        /// </summary>
        public static string[] supportedPhotoTypes = new string[] { ".jpG", ".png", ".bmp", ".jpeg", ".gif" };
        public static string[] supportedVideoFormats = new string[] { ".wmv", ".3gp", ".mov", ".mp4", ".mpg", ".mpeg", ".flv", ".swf", ".mkv", ".avi" };

        /// <summary>
        /// Chooses both the extension list (videos or photos) and the scan shape in
        /// UpdateLocalItems: one recursive walk from the root in video mode, or root entries plus a
        /// walk of each subfolder in photo mode.
        /// </summary>
        private bool _video_provider = false;
        public bool isVideoProvider
        {
            get
            {
                return _video_provider;
            }
            set
            {
                _video_provider = value;
            }
        }
        private string _strRootPath = String.Empty;
        /// <summary>
        /// Every path built in this class is either root + relative path or root + "\" + relative
        /// path, so the root must carry no trailing separator.
        /// </summary>
        public string strRootPath
        {
            get
            {
                // Trims backslashes from both ends on each read and stores the result, so
                // "C:\Photos\" becomes "C:\Photos". Code that cuts Length + 1 characters from a
                // full path depends on this to skip exactly the separator after the root.
                _strRootPath = _strRootPath.Trim('\\');
                return _strRootPath;
            }
            set { _strRootPath = value; }
        }
        /// <summary>
        /// Operation codes written into SHFILEOPSTRUCT.wFunc. Only FO_DELETE is used in this class.
        /// </summary>
        public class FileOperation
        {
            public const ushort FO_MOVE = 0x0001;
            public const ushort FO_COPY = 0x0002;
            public const ushort FO_DELETE = 0x0003;
            public const ushort FO_RENAME = 0x0004;
        }
        /// <summary>
        /// Sequential layout and Unicode strings make this match the wide-character structure
        /// SHFileOperation reads, so the field order and types must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public UInt32 wFunc;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;
            public UInt16 fFlags;
            public int fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Bit flags combined with OR into SHFILEOPSTRUCT.fFlags.
        /// </summary>
        public class FILEOP_FLAGS
        {
            public const ushort FOF_MULTIDESTFILES = 0x0001;
            public const ushort FOF_CONFIRMMOUSE = 0x0002;
            public const ushort FOF_SILENT = 0x0004;  // don't create progress/report
            public const ushort FOF_RENAMEONCOLLISION = 0x0008;
            public const ushort FOF_NOCONFIRMATION = 0x0010;  // Don't prompt the user.
            public const ushort FOF_WANTMAPPINGHANDLE = 0x0020;  // Fill in SHFILEOPSTRUCT.hNameMappings
            // Must be freed using SHFreeNameMappings
            public const ushort FOF_ALLOWUNDO = 0x0040;
            public const ushort FOF_FILESONLY = 0x0080;  // on *.*, do only files
            public const ushort FOF_SIMPLEPROGRESS = 0x0100;  // means don't show names of files
            public const ushort FOF_NOCONFIRMMKDIR = 0x0200;  // don't confirm making any needed dirs
            public const ushort FOF_NOERRORUI = 0x0400;  // don't put up error UI
            public const ushort FOF_NOCOPYSECURITYATTRIBS = 0x0800;  // dont copy NT file Security Attributes
            public const ushort FOF_NORECURSION = 0x1000;  // don't recurse into directories.
            public const ushort FOF_NO_CONNECTED_ELEMENTS = 0x2000;  // don't operate on connected elements.
            public const ushort FOF_WANTNUKEWARNING = 0x4000;  // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
            public const ushort FOF_NORECURSEREPARSE = 0x8000;  // treat reparse points as objects, not containers
        }

        /// <summary>
        /// Binds the Windows shell file-operation call. Because of this import, DeleteLocalItem
        /// works only on Windows.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHFileOperation(
            [MarshalAs(UnmanagedType.Struct)] ref SHFILEOPSTRUCT lpFileOp
            );

        List<string> modifiedItems = new List<string>();

        public LocalFileProvider( string providerUri ) : base ( providerUri )
        {
        }

        override protected void GenerateRequiredLocalItems(List<string> itemUri)
        {

        }

        /// <summary>
        /// Gives each provider its own metadata folder under the shared metadata directory, named
        /// by providerUri, and points the four store files into it.
        /// </summary>
        override protected void InitMetadataStore()
        {
            string metadataPath = GenericSyncProvider.MetadataDir + @"\" + providerUri;
            // CreateDirectory does nothing if the folder already exists, so repeated
            // initialisation is harmless.
            Directory.CreateDirectory(metadataPath);

            KnowledgeFilePath = Path.Combine(metadataPath, "Knowledge.msf");
            MetadataFilePath = Path.Combine(metadataPath, "Metadata.msf");
            ReplicaIdFilePath = Path.Combine(metadataPath, "ReplicaId.msf");
            TickCountFilePath = Path.Combine(metadataPath, "TickCount.msf");
        }

        /// <summary>
        /// Recursively adds every wanted file under strFullPath to localItems without a leading
        /// backslash in the key. Folders are not added as items here, only entered. An exception
        /// stops the listing of the current folder only: each recursive call catches its own
        /// errors, and the caller's loop goes on with its next entry.
        /// </summary>
        private void WalkDirectoryTree(string strFullPath)
        {
            try
            {
                DirectoryInfo dif = new DirectoryInfo(strFullPath);
                FileSystemInfo[] fs = null;

                // Lists files and folders together in one call. Folders are handled by recursion
                // as they are met, so the table is filled depth-first.
                fs = dif.GetFileSystemInfos();

                if (fs != null)
                {                    
                    foreach (FileSystemInfo fi in fs)
                    {
                        if (fi is FileInfo)
                        {
                            //For avoiding confliction with recycle bin, skip system attribute files. These folders can be made hidden as well.
                            if ((fi.Attributes & FileAttributes.System) != FileAttributes.System)
                            {
                                // The extension filter depends on the mode. A file whose extension
                                // is not in the active list is skipped and never becomes an item.
                                if (isVideoProvider == true)
                                {
                                    if (IsSupportedVideoFormat(fi.Extension) == -1)
                                        continue;
                                }
                                else
                                {
                                    if (IsSupportedType(fi.Extension) == -1)
                                        continue;
                                }

                                CallaTo.FileRecord afs_item = new CallaTo.FileRecord();
                                afs_item.bIsDir = false;
                                // Example: root "C:\Photos" (9 characters) and file
                                // "C:\Photos\2020\a.jpg" give Substring(10) = "2020\a.jpg".
                                afs_item.strPathName = fi.FullName.Substring(strRootPath.Length + 1).Replace('/', '\\'); // keys use "\\" under Mono too
                                afs_item.strFullPath = fi.FullName;
                                localItems.Add(afs_item.strPathName, afs_item);
                                localLastModificationTimesUtc.Add(afs_item.strPathName, fi.LastWriteTimeUtc);
                            }
                        }//Enf FileInfo
                        else if (fi is DirectoryInfo)
                        {
                            // Reparse-point folders (junctions, symbolic links) are not entered,
                            // so the walk cannot loop or leave the tree through a link.
                            if ((fi.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint
                                //For avoiding conflict with recycle bin, skip system attribute files. These folders can be made hidden as well.
                                && (fi.Attributes & FileAttributes.System) != FileAttributes.System)
                            {
                                WalkDirectoryTree(fi.FullName);
                            }
                        }//End DirectoryInfo
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("UnauthorizedAccessException: {0}", ex.Message));
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("System.IO.DirectoryNotFoundException: {0}", ex.Message));
            }
            catch (Exception ex)
            {
                Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("Exception: {0}", ex.Message));
            }                      
        }

        /// <summary>
        /// Rebuilds the item table from disk. All three collections are cleared first, so items
        /// deleted since the last scan disappear, and every timestamp is taken fresh from this
        /// scan.
        /// </summary>
        override protected void UpdateLocalItems()
        {
            localItems.Clear();
            localLastModificationTimesUtc.Clear();
            modifiedItems.Clear();

            // Only reports the missing root. It does not return, so the scan below still runs, and
            // its failure is reported or logged again.
            if (!Directory.Exists(strRootPath))
            {
                SendErrorReport(this, 16393, new Exception("<UpdateLocalItems> Root path does not exist"));
            }

            if (isVideoProvider == true)
            {
                WalkDirectoryTree(strRootPath);
            }
            else
            {
                // Photo mode lists the root itself. Root files and root-level folders become
                // items, and only the subfolders are then walked.
                DirectoryInfo dif = new DirectoryInfo(strRootPath);
                FileSystemInfo[] fs = null;
                List<string> dir = new List<string>();
                dir.Clear();
                // A failure listing the root leaves fs null, which skips the whole loop and leaves
                // the table empty after the error report.
                try
                {
                    fs = dif.GetFileSystemInfos();
                }
                catch
                {
                    fs = null;
                    SendErrorReport(this, 9, new Exception("<UpdateLocalItems> Get file system from root path fail"));
                }

                //Sync manager must sync the items of root path.(Not just the folder name)
                //The folder will keep in localItems and get all file items by WalkDirectoryTree

                if (fs != null)
                {
                    foreach (FileSystemInfo fi in fs)
                    {
                        if (fi is FileInfo)
                        {
                            //For avoiding confliction with recycle bin, skip system attribute files. These folders can be made hidden as well.
                            if (((fi.Attributes & FileAttributes.System) != FileAttributes.System) && IsSupportedType(fi.Extension) != -1)
                            {
                                CallaTo.FileRecord afs_item = new CallaTo.FileRecord();
                                afs_item.bIsDir = false;
                                // Root-level files get a leading backslash, so "C:\Photos\a.jpg"
                                // is keyed "\a.jpg", while a file found by WalkDirectoryTree, such
                                // as "2020\b.jpg", is not. The path-joining code in SaveLocalItem
                                // accepts both shapes.
                                afs_item.strPathName = @"\" + fi.FullName.Substring(strRootPath.Length + 1).Replace('/', '\\');
                                afs_item.strFullPath = fi.FullName;
                                localItems.Add(afs_item.strPathName, afs_item);
                                localLastModificationTimesUtc.Add(afs_item.strPathName, fi.LastWriteTimeUtc);
                            }
                        }//Enf FileInfo
                        else if (fi is DirectoryInfo)
                        {
                            if ((fi.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint
                                //For avoiding conflict with recycle bin, skip system attribute files. These folders can be made hidden as well.
                                && (fi.Attributes & FileAttributes.System) != FileAttributes.System)
                            {
                                // Root-level folders are kept as items with bIsDir set, so the
                                // folder itself is synced as well as the files in it.
                                CallaTo.FileRecord afs_item = new CallaTo.FileRecord();
                                afs_item.bIsDir = true;
                                afs_item.strPathName = fi.FullName.Substring(strRootPath.Length + 1).Replace('/', '\\');
                                // Folder keys are trimmed of backslashes at both ends, so
                                // "C:\Photos\2020" is keyed "2020".
                                afs_item.strPathName = afs_item.strPathName.Trim('\\');
                                afs_item.strFullPath = fi.FullName;
                                localItems.Add(afs_item.strPathName, afs_item);
                                localLastModificationTimesUtc.Add(afs_item.strPathName, fi.LastWriteTimeUtc);

                                dir.Add(fi.FullName);
                            }
                        }//End DirectoryInfo
                    }

                    // Subfolders are walked only after all root entries are recorded, which puts
                    // every root file and folder in the table before any nested file.
                    foreach (string strDir in dir)
                    {
                        WalkDirectoryTree(strDir);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the scanned record only while the item is unchanged. It returns null with
        /// errorCode 17 or 23 when the folder or file is gone, and 19 or 18 when the folder or file
        /// time differs from the scan. itemUri must be a key from the last scan.
        /// </summary>
        override protected CallaTo.FileRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            if (localItems[itemUri].bIsDir)
            {
                // check if the folder is still there.
                if (!Directory.Exists(localItems[itemUri].strFullPath))
                {
                    errorCode = 17;
                    return null;
                }

                // check file is modified or not
                DirectoryInfo dif = new DirectoryInfo(localItems[itemUri].strFullPath);
                // An exact comparison of UTC write times: any write after the scan, even one that
                // leaves the content the same, makes the item count as modified.
                if (dif.LastWriteTimeUtc != localLastModificationTimesUtc[itemUri])
                {
                    errorCode = 19;
                    return null;
                }
            }
            else
            {
                // check if the file is still there.
                if (!File.Exists(localItems[itemUri].strFullPath))
                {
                    errorCode = 23;
                    return null;
                }

                // check file is modified or not
                FileInfo fi = new FileInfo(localItems[itemUri].strFullPath);
                if (fi.LastWriteTimeUtc != localLastModificationTimesUtc[itemUri])
                {
                    errorCode = 18;
                    return null;
                }
            }

            return localItems[itemUri];
        }

        /// <summary>
        /// Writes an incoming item into the tree and returns its resulting write time.
        /// aFS.strFullPath is the source file to move in, and aFS.strPathName is the wanted
        /// relative path, which may be changed by renaming. There are three cases: the item is
        /// already known under savingItem.Uri (an update), a different known item holds the wanted
        /// path (a clash), or the path is new.
        /// </summary>
        override protected bool SaveLocalItem(ItemMetadata savingItem, CallaTo.FileRecord aFS, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            errorCode = 0;

            //Changed because of old item "deleted" in the past. If new item's name is the same with old one, it will cause "PathNotFound" issue while saving files.
            ItemMetadata im = new ItemMetadata();

            // Set before any early return, so callers always get a defined value. It stays
            // DateTime.MinValue on every failure path.
            newLastWriteTimeUtc = DateTime.MinValue;

            // Checked before anything touches the disk, so a relative path with ".." segments
            // cannot create, move or overwrite anything outside the root.
            if (!IsPathUnderRoot(aFS.strPathName))
            {
                Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("Item path is outside the root path: {0}", aFS.strPathName));
                errorCode = 9;
                return false;
            }

            bool bNewFlag = true;   //Mark as new Item

            // The item's own URI decides the update case. A file found under it must still exist
            // unchanged since the scan, or the save is refused, so a local edit is not overwritten
            // silently.
            string strItemUri = savingItem.Uri;

            //If path or file name is the same, check the time is original in LocalMetadataStore.
            //Check local file version of owner.
            if (localItems.ContainsKey(strItemUri))
            {
                if (localItems[strItemUri].bIsDir)
                {
                    // check if the folder is still there.
                    if (!Directory.Exists(localItems[strItemUri].strFullPath))
                    {
                        errorCode = 17;
                        return false;
                    }

                    // check file is modified or not
                    DirectoryInfo dif = new DirectoryInfo(localItems[strItemUri].strFullPath);
                    if (dif.LastWriteTimeUtc != localLastModificationTimesUtc[strItemUri])
                    {
                        errorCode = 19;
                        return false;
                    }
                }
                else
                {
                    // check if the file is still there.
                    if (!File.Exists(localItems[strItemUri].strFullPath))
                    {
                        errorCode = 23;
                        return false;
                    }

                    // check file is modified or not
                    FileInfo fi = new FileInfo(localItems[strItemUri].strFullPath);
                    if (fi.LastWriteTimeUtc != localLastModificationTimesUtc[strItemUri])
                    {
                        errorCode = 18;
                        return false;
                    }
                }

                // Marks the update path, so the write step below overwrites in place instead of
                // creating a new entry.
                bNewFlag = false;
            }//End if (localItems.ContainsKey(strItemUri))
            else if (localItems.ContainsKey(aFS.strPathName))
            {
                // A different item already holds the wanted path. A clashing folder is not created
                // again; the existing folder takes the incoming one's place.
                if (aFS.bIsDir)
                {
                    if (!metadataStore.TryGetItem(aFS.strPathName, out im))
                    {
                        SendErrorReport(this, 4095, new Exception("Dictionary and MetaData are mismatching! It is impossible!"));
                    }

                    //If the conflict item is folder, then mark tombstone.
                    im.IsTombstone = true;
                    //attempt to cause this item won't be synced in the next round.
                    im.ChangeVersion = new Microsoft.Synchronization.SyncVersion(0, tickCount);
                    
                    // The existing folder's metadata is tombstoned with change version (0,
                    // tickCount) and stored, so that entry is not synced again in the next round.
                    metadataStore.SetItemInfo(im);

                    // Points the incoming item at the existing folder and takes that folder's
                    // write time. It returns true without creating anything, and
                    // newLastWriteTimeUtc stays at its initial value.
                    savingItem.Uri = aFS.strPathName;

                    DirectoryInfo dif = new DirectoryInfo(localItems[aFS.strPathName].strFullPath);
                    savingItem.LastWriteTimeUtc = dif.LastWriteTimeUtc;

                    return true;
                }
                else
                {
                    // A clashing file is kept beside the existing one by adding " (n)" before its
                    // extension, counting up until the name is free.
                    int nSurfixNumber = 1;
                    bool bMatched = false;

                    // check if strPathName exist in local items
                    int extPos = aFS.strPathName.LastIndexOf(".");
                    // extPos > 0 means there is a dot after the first character. For a name with
                    // no dot, strExt stays empty and the suffix goes at the end, as in "notes
                    // (1)".
                    string strExt = string.Empty;
                    if (extPos > 0)
                    {
                        strExt = aFS.strPathName.Substring(extPos);
                    }
                    // Example: "\photo.jpg" taken: the first pass cuts ".jpg" and gives "\photo
                    // (1).jpg". If that is taken too, the next pass cuts " (1).jpg" and gives
                    // "\photo (2).jpg". The loop ends with bNewFlag still true, so the file is
                    // written under the new name.
                    while (localItems.ContainsKey(aFS.strPathName))
                    {
                        // Remove the suffix added in the previous round.
                        if (bMatched)
                        {
                            // Uses LastIndexOf so that only the suffix this loop added is cut,
                            // even if the same text appears earlier in the path.
                            string strRemovingNameInfo = String.Format(" ({0})", nSurfixNumber - 1) + strExt;
                            int removingNameInfoPos = aFS.strPathName.LastIndexOf(strRemovingNameInfo);
                            if (removingNameInfoPos > 0)
                            {
                                aFS.strPathName = aFS.strPathName.Remove(removingNameInfoPos);
                            }
                        }

                        // The extension is cut only on the first pass. Later passes remove it
                        // together with the old suffix.
                        if (!bMatched && extPos > 0)
                        {
                            aFS.strPathName = aFS.strPathName.Remove(extPos); // Remove .extension file name, and add (n).extension
                        }

                        // The loop tests only the scanned table, not the disk.
                        aFS.strPathName = aFS.strPathName + String.Format(" ({0})", nSurfixNumber) + strExt;
                        nSurfixNumber += 1;
                        bMatched = true;
                    }
                }
            }//End else if (localItems.ContainsKey(aFS.strPathName))
            else
            {
                // check if directory exist
                if (aFS.bIsDir)
                {
                    // The path is not in the scanned table, but a folder may have appeared on disk
                    // since the scan. In that case the save is refused with errorCode 19 instead
                    // of merging into it.
                    string strRootWithFilename = strRootPath + @"\" + aFS.strPathName;

                    if (Directory.Exists(strRootWithFilename))
                    {
                        errorCode = 19;
                        return false;
                    }
                }
                else
                {
                    // check file exist
                    string strfullpath = string.Empty;

                    // Joins root and relative path whether or not the relative path starts with a
                    // backslash, so both key shapes from the scan map to one full path. An empty
                    // strPathName would throw here.
                    if (aFS.strPathName[0] == '\\')
                    {
                        strfullpath = strRootPath + aFS.strPathName;
                    }
                    else
                    {
                        strfullpath = strRootPath + @"\" + aFS.strPathName;
                    }

                    // A file that appeared at the target since the scan is not overwritten. The
                    // save fails with errorCode 18.
                    if (File.Exists(strfullpath))
                    {
                        errorCode = 18;
                        return false;
                    }
                }
            }//End else if (localItems.ContainsKey(strItemUri))

            // write to local item
            string strDirectory;
            // The write step creates a folder or moves a file for a new or renamed item, or
            // refreshes an existing one. Every branch records the resulting write time on
            // savingItem.
            if (bNewFlag)
            {
                strDirectory = string.Empty;

                // The URI becomes the final path, including any " (n)" suffix, so metadata and
                // disk agree.
                savingItem.Uri = aFS.strPathName;  //Reset the new uri.

                if (aFS.bIsDir)
                {
                    // Folder paths are joined with a backslash in every case.
                    strDirectory = strRootPath + @"\" + aFS.strPathName;
                    try
                    {
                        Directory.CreateDirectory(strDirectory);
                    }
                    catch (PathTooLongException ex)
                    {
                        Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("System.IO.PathTooLongException: {0}", ex.Message));
                        errorCode = 21;
                        return false;
                    }
                    catch(Exception ex)
                    {
                        Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("Exception: {0}", ex.Message));
                        errorCode = 9;
                        return false;
                    }

                    // The time is read back after creation, so it is the file system's own value.
                    DirectoryInfo di = new DirectoryInfo(strDirectory);
                    savingItem.LastWriteTimeUtc = di.LastWriteTimeUtc;
                }
                else
                {
                    // Find the absolute path of the file
                    if (aFS.strPathName[0] == '\\')
                    {
                        // Same joining rule as the existence check above, so the path checked
                        // there is the path written here.
                        strDirectory = strRootPath + aFS.strPathName;
                    }
                    else
                    {
                        strDirectory = strRootPath + @"\" + aFS.strPathName;
                    }

                    // Move the file to destination
                    try
                    {
                        // An existing target is overwritten by a copy, so it is kept when the
                        // incoming file cannot be read; File.Move does not overwrite.
                        if (File.Exists(strDirectory))
                        {
                            // The Copy-then-Delete path is taken when the target exists at write
                            // time.
                            File.Copy(aFS.strFullPath, strDirectory, true);
                            File.Delete(aFS.strFullPath);
                        }
                        else
                        {
                            File.Move(aFS.strFullPath, strDirectory);
                        }
                    }
                    catch (PathTooLongException ex)
                    {
                        Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("System.IO.PathTooLongException: {0}", ex.Message));
                        errorCode = 20;
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("Exception: {0}", ex.Message));
                        errorCode = 9;
                        return false;
                    }

                    // The write time is read from the moved or copied file at its destination.
                    FileInfo fi = new FileInfo(strDirectory);
                    savingItem.LastWriteTimeUtc = fi.LastWriteTimeUtc;

                    //Record the item if the file is updated by saveLocalItem(). In case the item will get readFileToLocaItem in getItemData again.
                    localItems.Add(aFS.strPathName, aFS);
                    localLastModificationTimesUtc.Add(aFS.strPathName, fi.LastWriteTimeUtc);
                }
            }
            else
            {
                // An existing folder has nothing to write. Only its current write time is
                // returned.
                if (aFS.bIsDir)
                {
                    DirectoryInfo di = new DirectoryInfo(localItems[strItemUri].strFullPath);
                    savingItem.LastWriteTimeUtc = di.LastWriteTimeUtc;
                }
                else
                {
                    strDirectory = string.Empty;

                    // Find the absolute path of the file
                    if (aFS.strPathName[0] == '\\')
                    {
                        // For an update, the target normally is the existing file, so the
                        // overwrite-by-copy branch below is the usual one.
                        strDirectory = strRootPath + aFS.strPathName;
                    }
                    else
                    {
                        strDirectory = strRootPath + @"\" + aFS.strPathName;
                    }

                    // Move the file to destination
                    try
                    {
                        if (File.Exists(strDirectory))
                        {
                            File.Copy(aFS.strFullPath, strDirectory, true);
                            File.Delete(aFS.strFullPath);
                        }
                        else
                        {
                            File.Move(aFS.strFullPath, strDirectory);
                        }
                    }
                    catch (PathTooLongException ex)
                    {
                        Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("System.IO.PathTooLongException: {0}", ex.Message));
                        errorCode = 20;
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("Exception: {0}", ex.Message));
                        errorCode = 9;
                        return false;
                    }
                    
                    FileInfo fi = new FileInfo(strDirectory);
                    savingItem.LastWriteTimeUtc = fi.LastWriteTimeUtc;
                    // The stored timestamp is refreshed under the item's URI, so a later check on
                    // this item compares against the time of this save and does not report it as
                    // modified.
                    localLastModificationTimesUtc[strItemUri] = fi.LastWriteTimeUtc;
                }
            }

            // Reached only on success. In every branch that gets here, the output equals what was
            // stored on savingItem.
            newLastWriteTimeUtc = savingItem.LastWriteTimeUtc;

            return true;
        }

        /// <summary>
        /// Deletes a scanned item by sending it to the recycle bin. An item that is already gone
        /// counts as deleted and returns true. One whose write time changed since the scan is kept,
        /// with errorCode 19 for a folder or 18 for a file.
        /// </summary>
        override protected bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            if (localItems[itemUri].bIsDir)
            {
                // check if the folder is still there.
                if (!Directory.Exists(localItems[itemUri].strFullPath))
                {
                    // no worry, folder had been deleted.
                    return true;
                }

                // check folder is modified or not
                DirectoryInfo dif = new DirectoryInfo(localItems[itemUri].strFullPath);
                // The folder's own write time changes when entries are added, removed or renamed
                // directly inside it, so such changes block the delete.
                if (dif.LastWriteTimeUtc != localLastModificationTimesUtc[itemUri])
                {
                    errorCode = 19;
                    return false;
                }
            }
            else
            {
                // check if the file is still there.
                if (!File.Exists(localItems[itemUri].strFullPath))
                {
                    // no worry, file had been deleted.
                    return true;
                }

                // check file is modified or not
                FileInfo fi = new FileInfo(localItems[itemUri].strFullPath);
                if (fi.LastWriteTimeUtc != localLastModificationTimesUtc[itemUri])
                {
                    errorCode = 18;
                    return false;
                }
            }
            // Catches anything the shell call throws and turns it into errorCode 9. A failing
            // result from the call is handled inside DeleteFilesToRecycleBin.
            try
            {
                // remove local item
                return DeleteFilesToRecycleBin(localItems[itemUri].strFullPath, ref errorCode);
            }
            catch (Exception ex)
            {
                Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("Exception: {0}", ex.Message));
                errorCode = 9;
                return false;
            }
        }

        /// <summary>
        /// Returns true only if root plus strPathName, after normalisation, stays inside the root.
        /// Any exception from path resolution counts as outside.
        /// </summary>
        private bool IsPathUnderRoot(string strPathName)
        {
            try
            {
                // The trailing separator keeps a sibling such as "C:\PhotosOld" from passing the
                // prefix test for "C:\Photos".
                string root = Path.GetFullPath(strRootPath + @"\");
                // Leading backslashes are stripped so the name joins as relative. A null name
                // resolves to the root itself, which passes. GetFullPath resolves "." and ".."
                // segments.
                string full = Path.GetFullPath(root + (strPathName ?? string.Empty).TrimStart('\\'));
                // Example: root "C:\Photos\" and "\..\Windows\x.dll" resolve to
                // "C:\Windows\x.dll", which does not start with the root, so the result is false.
                // Case is ignored, as in Windows paths.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("Exception: {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Removes one file or folder through the shell so it goes to the recycle bin instead of
        /// being erased. On a nonzero result it logs the code and returns false with errorCode 9.
        /// </summary>
        private static bool DeleteFilesToRecycleBin(string filename, ref int errorCode)
        {
            // Setup the SHFILEOPSTRUCT for our delete operation
            SHFILEOPSTRUCT shf = new SHFILEOPSTRUCT();
            // hwnd, pTo and the other fields keep their defaults, which is enough for a delete.
            shf.wFunc = FileOperation.FO_DELETE;
            // FOF_ALLOWUNDO sends the item to the recycle bin. FOF_NOCONFIRMATION suppresses the
            // prompt, so the call does not wait for a user.
            shf.fFlags = FILEOP_FLAGS.FOF_NOCONFIRMATION | FILEOP_FLAGS.FOF_ALLOWUNDO;
            // pFrom is a list of paths ended by two nulls. The explicit '\0' plus the terminator
            // added by the string marshalling make that pair.
            shf.pFrom = filename + '\0';
            // We're finishing the filepath name with \0\0
            // to signify the end of the file list to the Shell API

            int result = SHFileOperation(ref shf);

            // SHFileOperation returns zero on success. Any other value is treated as failure and
            // logged with the path.
            if (result == 0)
            {
                //success
                return true;
            }
            else
            {
                Log.WriteLog("LocalFileProvider", Level.FatalError, String.Format("error: {0} while moving file {1} to recycle bin", result, filename));
                errorCode = 9;
                return false;
            }
        }

        /// <summary>
        /// Returns the index of ext in supportedVideoFormats, or -1 when it is absent. Callers test
        /// only for -1. Example: ".MP4" matches ".mp4" and gives 3. An empty extension gives -1.
        /// </summary>
        public static int IsSupportedVideoFormat(string ext)
        {
            int i = -1;
            for (int t = 0; t < supportedVideoFormats.Length; t++)
            {
                if (supportedVideoFormats[t].Equals(ext, StringComparison.InvariantCultureIgnoreCase))
                {
                    i = t;
                    break;
                }
            }
            return i;
        }

        /// <summary>
        /// Same lookup against supportedPhotoTypes. Example: ".PNG" gives 1, and ".jpg" matches the
        /// ".jpG" entry and gives 0.
        /// </summary>
        public static int IsSupportedType(string ext)
        {
            int i = -1;
            for (int t = 0; t < supportedPhotoTypes.Length; t++)
            {
                if (supportedPhotoTypes[t].Equals(ext, StringComparison.InvariantCultureIgnoreCase))
                {
                    i = t;
                    break;
                }
            }
            return i;
        }
    }
}
