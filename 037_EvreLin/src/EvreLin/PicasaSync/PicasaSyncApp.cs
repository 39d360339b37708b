/*
 * Syncs the photos in one configured local folder tree to a Picasa web album as a one-shot console
 * run. Main loads the partnership named by the first argument from the registry, signs in, and
 * opens a per-partnership SQL CE database that maps each uploaded file path to its upload IDs. It
 * prunes stale rows, resolves or creates the target album, and hands the open, updatable result
 * set to syncFloder. syncFloder walks folders recursively, uploads unrecorded supported files and
 * inserts a row for each upload. Progress goes out over UDP as START, per-upload counts and END
 * messages, and the final result and time are written back to the registry.
 */
using System.Collections.Generic;
using System;
using System.IO;
using Google.GData.Photos;

// dll for DB
using System.Data.SqlServerCe;
using System.Data;

using EvreLin.IPCUtility.SocketForIPC;
using EvreLin.IPCUtility;

using log4Alririo;

namespace EvreLin.PicasaSync
{
    /// <summary>
    /// One row of the SyncMapping table held in memory; fullpath is its dictionary key, and
    /// createTime is compared with the file's current creation time to tell whether the recorded
    /// file is still the same one.
    /// </summary>
    class dbItem
    {
        public string fullpath;
        public DateTime createTime = DateTime.MinValue;
        public string SyncID, SyncAlbumID;
    }

    /// <summary>
    /// Holds the process-wide state shared by Main and syncFloder: the signed-in Picasa client, the
    /// loaded partnership and the UDP socket used for progress messages.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Suffix for the database file: the partnership name from the first argument is placed
        /// before it, in the executable's folder.
        /// </summary>
        private const string PICASA_SYN_DB_NAME = ".sdf";

        /// <summary>
        /// Description given to albums this program creates.
        /// </summary>
        private const string ALBUM_DESCRIPTION = "Album for EvreLin";

        /// <summary>
        /// Set in Main after the partnership check passes, and used by syncFloder for uploads, so
        /// syncFloder must not run before Main assigns it.
        /// </summary>
        static PicasaAPI picasa;
        /// <summary>
        /// Stays null when no argument is given, which sends Main to its early exit; its album ID
        /// may be replaced during the run and is persisted at the end.
        /// </summary>
        static CSyncPartnership syncPartnership;

        /// <summary>
        /// Created before the partnership check so the START, progress and END sends share one
        /// socket.
        /// </summary>
        static UDPSocket udpSocket;

        /// <summary>
        /// Recursively uploads every file under pathPicDir that is neither recorded in dbItems nor
        /// of an unsupported type, inserting a mapping row into rs for each upload that returns a
        /// sync ID. The returned code is whatever the last upload or sub-folder call assigned, so
        /// an earlier failure can be overwritten by a later success. An unreadable or missing
        /// folder yields AlririoRes_LocalFolderNotExist.
        /// </summary>
        private static ENUM_ALRIRIO_RETURN_CODE syncFloder(Dictionary<string, dbItem> dbItems,
                            string pathPicDir, SqlCeResultSet rs, string albumId2upload)
        {
            Logger.WriteLog(LogLevel.TRACE, "syncFloder", string.Format("enter folder Name {0}", pathPicDir));
            DirectoryInfo dir = new DirectoryInfo(pathPicDir);
            FileSystemInfo[] fileinfo = null;

            ENUM_ALRIRIO_RETURN_CODE result = ENUM_ALRIRIO_RETURN_CODE.AlririoRes_Success;
            try
            {
                // Any failure here, such as a missing or inaccessible folder, is caught below, and
                // the loop is skipped.
                fileinfo = dir.GetFileSystemInfos();  //get all directory or file infomation in this directory
            }
            catch (Exception ex)
            {
                Logger.WriteLog(LogLevel.ERROR, "syncFloder", string.Format("dir not exit: {0}", ex.Message));
                fileinfo = null;
                result = ENUM_ALRIRIO_RETURN_CODE.AlririoRes_LocalFolderNotExist;
            }

            // Progress counter reported with each successful upload; it is local to each call, so
            // every sub-folder starts counting again at 1.
            int uploadPics = 1;
            if (fileinfo != null)
            {
                foreach (FileSystemInfo file in fileinfo)
                {
                    if (file is FileInfo)  //if it is file
                    {
                        Logger.WriteLog(LogLevel.TRACE, "syncFloder", string.Format("current checking file {0}", file.FullName));

                        // A path already in dbItems was uploaded on an earlier run and still has
                        // the same creation time; IsSupportedType returning -1 marks an extension
                        // that is not uploaded.
                        if (dbItems.ContainsKey(file.FullName) || PicasaAPI.IsSupportedType(file.Extension) == -1)
                        {
                            continue;
                        }

                        // upload file to Picasa
                        string photoID = null;
                        string syncID = null;

                        // With no album ID nothing is uploaded, syncID stays null and no row is
                        // written.
                        if (!string.IsNullOrEmpty(albumId2upload))
                        {
                            result = picasa.UploadPhoto(albumId2upload, file.FullName, out photoID, out syncID);
                        }

                        // upload success
                        if (syncID != null)
                        {
                            try
                            {
                                bool isstop = false;
                                // Sends the running upload count; a send failure is swallowed so
                                // it never stops the upload or the database insert that follows.
                                udpSocket.Send(syncPartnership.m_strAccountName, ENUM_SOCKET_MODULE.PICASA_MODULE, ENUM_PARTNERSHIP_ITEMS_FOR_PICASA.UPLOAD_FILE_PICS, uploadPics, ref isstop);
                                Logger.WriteLog(LogLevel.TRACE, "syncFloder syncing ", string.Format("upload pics: {0}", uploadPics));
                                uploadPics++;
                            }
                            catch { }
                            // The row goes through the shared updatable result set, so it is saved
                            // even if later files fail; note that photoID is stored in the
                            // SyncAlbumID column and syncID in SyncID.
                            SqlCeUpdatableRecord record = rs.CreateRecord();
                            record.SetString(rs.GetOrdinal("FullPath"), file.FullName);
                            record.SetDateTime(rs.GetOrdinal("CreateTime"), file.CreationTime);
                            record.SetString(rs.GetOrdinal("SyncID"), syncID);
                            record.SetString(rs.GetOrdinal("SyncAlbumID"), photoID);
                            rs.Insert(record);
                        }
                    }
                    else if (file is DirectoryInfo)  //its a directory
                    {
                        // Recursion reuses the same dictionary and result set, so rows from every
                        // depth land in one table.
                        result = syncFloder(dbItems, file.FullName, rs, albumId2upload);
                    }
                    // A user cancel from an upload or a sub-folder unwinds every level; with a
                    // null album ID the loop also stops after the first entry.
                    if (result == ENUM_ALRIRIO_RETURN_CODE.AlririoRes_UserCancelTask  || albumId2upload == null)
                    {
                        break;
                    }
                }
            }
            Logger.WriteLog(LogLevel.TRACE, "syncFloder", string.Format("exit folder Name {0}", pathPicDir));

            return result;
        }

	    static void Main(string[] args)
	    {
            // Logging is enabled only when the registry setting is exactly 1; otherwise Logger
            // calls run on an uninitialised logger.
            int nLogSetting = RegistryHandle.GetEnableLog();
            if (1 == nLogSetting)
                Logger.init("PicasaSyncLog.txt", LogLevel.TRACE );

            // for app hang
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            ENUM_ALRIRIO_RETURN_CODE result = ENUM_ALRIRIO_RETURN_CODE.AlririoRes_Success;
            Logger.WriteLog(LogLevel.TRACE,"Main",string.Format("args[0]: {0}", args.Length > 0 ? args[0] : ""));
            // read app config
            if (args.Length > 0)
            {
                // The first argument names the partnership; with no argument syncPartnership stays
                // null and the check below exits, which also keeps the later args[0] uses from
                // running without an argument.
                syncPartnership = RegistryHandle.GetPartnership(args[0]);
            }

            udpSocket = new UDPSocket();

		    // The account, password and local photo path are all required before anything else is
		    // attempted.
		    if (syncPartnership == null || string.IsNullOrEmpty(syncPartnership.m_strPassword) || string.IsNullOrEmpty(syncPartnership.m_strAccountName) ||
                string.IsNullOrEmpty(syncPartnership.m_strSyncPhotoPath))
            {
                Logger.WriteLog(LogLevel.ERROR, "Main", string.Format("get syncPartnership fail: {0}", args.Length > 0 ? args[0] : ""));
                Logger.unInit();
                return;
            }

            try
            {
                // Photo sync must be switched on with the value "true" in any letter case; any
                // other value ends the run before START is sent.
                if (!syncPartnership.m_strSyncPhoto.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("!syncPartnership.m_strSyncPhoto", ""));
                    Logger.unInit();
                    return;
                }

                // Failures of this START message are swallowed by the empty catch below.
                udpSocket.Send(syncPartnership.m_strAccountName, ENUM_SOCKET_MODULE.PICASA_MODULE, ENUM_PARTNERSHIP_ITEMS_FOR_PICASA.START);

            }
            catch { }

            picasa = new PicasaAPI();
            string strToken = null;
            // Connect reports success through a non-null token; its return code is kept so it is
            // the result sent at END if connection fails.
            result = picasa.Connect(syncPartnership.m_strAccountName, syncPartnership.m_strPassword, out strToken);

            // A failed sign-in is only logged here; the null token then skips all database and
            // album work below.
            if (strToken == null)
            {
                Logger.WriteLog(LogLevel.ERROR, "Main", string.Format("Connection to Picasa failed : {0}", result.ToString()));
            }

            string pathPicDir = syncPartnership.m_strSyncPhotoPath;
           
            Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("token: {0}", strToken == null ? "" : "***"));

            // open DB
            string dbPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + args[0] + PICASA_SYN_DB_NAME;
            // Everything from opening the database through the folder walk runs only with a valid
            // token.
            if (!string.IsNullOrEmpty(strToken))
            {
                SqlCeConnection myConnection = null;
                try 
                {
                    myConnection = new SqlCeConnection("Data Source = " + dbPath);
                    myConnection.Open();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("connect DB fail: {0}", ex.Message));
                    // The database and its table are created only when the file does not exist; if
                    // the file exists but cannot be opened, the connection stays closed and the
                    // else branch below records SyncFail.
                    if (!File.Exists(dbPath))
                    {
                        SqlCeEngine engine = new SqlCeEngine("Data Source = " + dbPath);
                        engine.CreateDatabase();
                        myConnection = new SqlCeConnection("Data Source = " + dbPath);
                        myConnection.Open();

                        SqlCeCommand command = myConnection.CreateCommand();
                        // FullPath is the primary key and SyncID is unique, so inserting a path
                        // twice or reusing a sync ID makes the insert throw, which is caught as a
                        // general sync failure.
                        command.CommandText = "CREATE TABLE SyncMapping (FullPath NVARCHAR(256) NOT NULL UNIQUE, SyncID NVARCHAR(256) NOT NULL UNIQUE, CreateTime DATETIME NOT NULL, SyncAlbumID NVARCHAR(256),PRIMARY KEY (FullPath))" ;
                        command.ExecuteNonQuery();
                    }
                }
               
                Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("trace db", ""));
                // Reached both after a normal open and after creating a fresh database.
                if (myConnection != null && myConnection.State == ConnectionState.Open)
                {
                    // populate dictionary with local sync DB
                    try
                    {
                        SqlCeCommand myCommand = myConnection.CreateCommand();
                        myCommand.Connection = myConnection;
                        myCommand.CommandText = myCommand.CommandText = "SELECT * FROM SyncMapping";
                        SqlCeResultSet rs = null;
                        try
                        {
                            // Updatable is needed for rs.Delete below and rs.Insert in syncFloder;
                            // Scrollable is needed for ReadFirst.
                            rs = myCommand.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                        }
                        catch (Exception ex)
                        {
                            // A SQL CE error other than the missing-table code leaves rs null, so
                            // the sync is skipped without an error result; any other exception
                            // type is rethrown to the outer catch.
                            if (ex is System.Data.SqlServerCe.SqlCeException)
                            {
                                System.Data.SqlServerCe.SqlCeException sqlEx = ex as System.Data.SqlServerCe.SqlCeException ;
                                // A database file that exists without the SyncMapping table gets
                                // the table created here, then the same query is run again.
                                if (sqlEx.HResult == (Int32)PICASA_SYNC_DB_ERROR.DB_EXCEPTION_TABLE_NONEXIST)
                                {
                                    SqlCeCommand command = myConnection.CreateCommand();
                                    command.CommandText = "CREATE TABLE SyncMapping (FullPath NVARCHAR(256) NOT NULL UNIQUE, SyncID NVARCHAR(256) NOT NULL UNIQUE, CreateTime DATETIME NOT NULL, SyncAlbumID NVARCHAR(256),PRIMARY KEY (FullPath))" ;
                                    command.ExecuteNonQuery();

                                    rs = myCommand.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                                }
                            }
                            else
                            {
                                rs = null;
                                throw ex;
                            }
                        }

                        if (rs != null)
                        {
                            Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("before read first", ""));
                            Dictionary<string, dbItem> dbItems = new Dictionary<string, dbItem>();
                            // ReadFirst returns false on an empty table, so an empty dictionary is
                            // passed on and every supported file is treated as new.
                            if (rs.ReadFirst())
                            {
                                do
                                {
                                    dbItem item = new dbItem();
                                    item.fullpath = rs.GetString(rs.GetOrdinal("FullPath"));
                                    item.SyncID = rs.GetString(rs.GetOrdinal("SyncID"));
                                    item.createTime = rs.GetDateTime(rs.GetOrdinal("CreateTime"));
                                    item.SyncAlbumID = rs.GetString(rs.GetOrdinal("SyncAlbumID"));
                                    // remove deleted file
                                    FileInfo fileInDB = new FileInfo(item.fullpath);
                                    // Rows whose file is gone, or whose file was replaced, are
                                    // deleted so the file is uploaded again; for example, a photo
                                    // overwritten by a new file at the same path has a new
                                    // creation time, loses its row, and is re-uploaded with a
                                    // fresh row.
                                    if (!fileInDB.Exists || fileInDB.CreationTime != item.createTime)
                                    {
                                        rs.Delete();
                                    }
                                    else
                                    {
                                        dbItems.Add(item.fullpath, item);
                                    }
                                } 
                                while (rs.Read());
                            }

                            // Album resolution: with no stored ID the album is looked up by name,
                            // otherwise by ID; a missing album is created and a differing name or
                            // privacy is updated.
                            string AlbumID = null;
                            string wantPrivacy = syncPartnership.m_strPhotoAlbumPrivacy;
                            if (string.IsNullOrEmpty(syncPartnership.m_strPhotoAlbumSyncID))
                            {
                                Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("m_strPhotoAlbumSyncID is Null", ""));
                                string haveNamePrivacy;
                                // Success with an empty AlbumID means no album by that name exists
                                // yet.
                                result = picasa.GetAlbum(syncPartnership.m_strPhotoAlbumName, out AlbumID, out haveNamePrivacy);
                                if (result == ENUM_ALRIRIO_RETURN_CODE.AlririoRes_Success)
                                {
                                    if (!string.IsNullOrEmpty(AlbumID))
                                    {
                                        // Only privacy is compared here, since the album was found
                                        // by that name.
                                        if (!haveNamePrivacy.Equals(wantPrivacy, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            result = picasa.setAlbumName_Access(AlbumID, syncPartnership.m_strPhotoAlbumName, wantPrivacy);
                                        }
                                        
                                        Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("setAlbumName_Access name:{0}  id:{1} result:{2}", syncPartnership.m_strPhotoAlbumName, syncPartnership.m_strPhotoAlbumSyncID, result.ToString()));
                                    }
                                    else
                                    {
                                        //create album
                                        result = picasa.CreateAlbum(syncPartnership.m_strPhotoAlbumName, ALBUM_DESCRIPTION, wantPrivacy, out AlbumID);
                                        Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("create album name:{0}  id:{1} result:{2}", syncPartnership.m_strPhotoAlbumName,  AlbumID==null?"":AlbumID , result.ToString()));
                                    }
                                    // The new ID is saved only when the lookup or creation
                                    // succeeded, and is written to the registry at the end of
                                    // Main.
                                    if (result == ENUM_ALRIRIO_RETURN_CODE.AlririoRes_Success && !string.IsNullOrEmpty(AlbumID))
                                    {
                                        syncPartnership.m_strPhotoAlbumSyncID = AlbumID;
                                    }
                                }
                            }
                            else
                            {
                                string name;
                                string privacy;
                                // Success with an empty name means the stored album ID no longer
                                // exists online.
                                result = picasa.GetAlbumName(syncPartnership.m_strPhotoAlbumSyncID, out name, out privacy); ;
                                if (result == ENUM_ALRIRIO_RETURN_CODE.AlririoRes_Success)
                                {
                                    if (string.IsNullOrEmpty(name))
                                    {
                                        //create album
                                        Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("album {0} not exist", syncPartnership.m_strPhotoAlbumSyncID));
                                        result = picasa.CreateAlbum(syncPartnership.m_strPhotoAlbumName, ALBUM_DESCRIPTION, wantPrivacy, out AlbumID);
                                        if (result == ENUM_ALRIRIO_RETURN_CODE.AlririoRes_Success && !string.IsNullOrEmpty(AlbumID))
                                        {
                                            syncPartnership.m_strPhotoAlbumSyncID = AlbumID;
                                        }
                                        Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("create album name:{0}  id:{1} result:{2}", syncPartnership.m_strPhotoAlbumName,  AlbumID==null?"":AlbumID , result.ToString()));
                                    }
                                    else
                                    {
                                        Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("album name:{0} exist", name));
                                        // The name comparison is case-sensitive, while the privacy
                                        // comparison ignores case.
                                        if (!name.Equals(syncPartnership.m_strPhotoAlbumName) || !privacy.Equals(wantPrivacy, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            result = picasa.setAlbumName_Access(syncPartnership.m_strPhotoAlbumSyncID, syncPartnership.m_strPhotoAlbumName, wantPrivacy);
                                            Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("setAlbumName_Access name:{0}  id:{1} result:{2}", syncPartnership.m_strPhotoAlbumName, syncPartnership.m_strPhotoAlbumSyncID, result.ToString()));
                                        }

                                    }

                                }
                            }

                            // Files are uploaded only when the album step ended in success, so an
                            // album error stops the sync and becomes the END result.
                            if (result == ENUM_ALRIRIO_RETURN_CODE.AlririoRes_Success)
                            {
                                Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("m_strPhotoAlbumSyncID {0}", syncPartnership.m_strPhotoAlbumSyncID));

                                // sync between local and picasa
                                result = syncFloder(dbItems, pathPicDir, rs, syncPartnership.m_strPhotoAlbumSyncID);

                            }
                            // Closing the result set happens only on this path; if an exception is
                            // thrown first, control jumps to the catch and only the connection is
                            // closed.
                            rs.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from reading, pruning, album handling or the folder walk
                        // turns into AlririoRes_SyncFail.
                        Logger.WriteLog(LogLevel.ERROR, "Main", string.Format("list DB fail: {0}", ex.Message));
                        result = ENUM_ALRIRIO_RETURN_CODE.AlririoRes_SyncFail;
                    }
                    if (myConnection != null && myConnection.State != ConnectionState.Closed)
                        myConnection.Close();
                }
                else
                {
                    // Reached when the database could not be opened or created.
                    result = ENUM_ALRIRIO_RETURN_CODE.AlririoRes_SyncFail;
                }
            }

            Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("end sync: {0}", result.ToString()));
            try
            {
                // END carries the final result code as an integer; send failures are ignored so
                // the registry update still runs.
                udpSocket.Send(syncPartnership.m_strAccountName, ENUM_SOCKET_MODULE.PICASA_MODULE, ENUM_PARTNERSHIP_ITEMS_FOR_PICASA.END, (int)result);
            }
            catch { }

            // The invariant culture keeps the stored timestamp in the same yyyy/MM/dd HH:mm form
            // on every system locale.
            syncPartnership.m_strLastSyncTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm",System.Globalization.CultureInfo.InvariantCulture);
            syncPartnership.m_strLastSyncResult = ((int)result).ToString();
            // Writes back the time, the numeric result and any album ID found or created during
            // this run.
            RegistryHandle.UpdateSimplePartnership(args[0], syncPartnership);

            Logger.unInit();
	    }
    }
}
