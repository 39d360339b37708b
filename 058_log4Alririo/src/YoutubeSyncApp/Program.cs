/*
 * Uploads video files from a partnership's configured folder to YouTube and records each upload in
 * a local SQL Server Compact table so the same file is not sent twice. Main reads the partnership
 * named by the first argument from the registry, opens or creates the database, and prunes mapping
 * rows whose file is gone or has a new creation time. It then hands the remaining rows and an
 * updatable result set to syncFloder, which walks the folder tree and inserts a row for each
 * successful upload. The YouTube connection is opened lazily by ConnectToYoutube and kept in a
 * static field shared by every call. Progress and the final result are sent over UDP, and the last
 * sync time and result are written back to the registry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvreLin;

using System.IO;
using System.Reflection;
using log4Alririo;
using System.Data;
using System.Data.SqlServerCe;
using Google.GData.Client;
using Google.GData.Extensions;

using EvreLin.IPCUtility;
using EvreLin.IPCUtility.SocketForIPC;


using System.Windows.Forms;
using Google.GData.Extensions.MediaRss;


namespace YoutubeSyncApp
{
    /// <summary>
    /// One mapping row held in memory: the file's full path, the ID returned by the upload, and the
    /// file's creation time at upload, which is later compared to spot a replaced file.
    /// </summary>
    class dbItem
    {
        public string fullpath;
        public string SyncID;
        public DateTime createTime = DateTime.MinValue;
    }

    class Program
    {
        /// <summary>
        /// Appended to the partnership name from args[0] to form the database file name, e.g.
        /// partnership "P1" gives "P1.sdf" in the executable's folder.
        /// </summary>
        static private string YOUTUBE_SYNC_DB_NAME = ".sdf";
        /// <summary>
        /// Created on first need by ConnectToYoutube and reused for every later upload and for the
        /// YouTube ID lookup.
        /// </summary>
        static private YoutubeAPI youtube = null;
        static private UDPSocket udpSocket =null; 
        /// <summary>
        /// Set once in Main from the registry; its account name, password and folder drive the
        /// whole run, and its last-sync fields are written back at the end.
        /// </summary>
        static private CSyncPartnership syncPartnership = null;

        /// <summary>
        /// Returns SYNC_SUCCESS without reconnecting while a connection is cached; otherwise
        /// connects with the partnership's account name and password and returns Connect's result
        /// code.
        /// </summary>
        private static ENUM_ALRIRIO_RETURN_CODE ConnectToYoutube()
        {
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.SYNC_SUCCESS;
            if (youtube == null)
            {
                youtube = new YoutubeAPI();
                string errorMsg = null;
                ret= youtube.Connect(syncPartnership.m_strAccountName, syncPartnership.m_strPassword, out errorMsg);
                
                // When Connect gives back no error message the new instance is dropped, so youtube
                // stays null and the next call tries again; callers check youtube for null before
                // using it.
                if (errorMsg == null)
                {
                    youtube = null;
                    Logger.WriteLog(LogLevel.ERROR, "Main", string.Format("connect to YouTube fail: {0}",ret.ToString()));
                }

            }
            return ret;
        }

        /// <summary>
        /// Recursively uploads each file under pathVideoDir whose full path is not a key in
        /// dbItems, adding a row to rs for each upload that yields a video ID. Returns the last
        /// result code seen; a failed connection ends this folder's loop, and SYNC_CANCEL from a
        /// file or subfolder ends it and reaches the caller's loop, which ends too.
        /// </summary>
        private static ENUM_ALRIRIO_RETURN_CODE syncFloder(Dictionary<string, dbItem> dbItems,string pathVideoDir,SqlCeResultSet rs)
        {
            Logger.WriteLog(LogLevel.TRACE, "syncFloder", string.Format("enter folder Name {0}",pathVideoDir));
            DirectoryInfo dir = new DirectoryInfo(pathVideoDir);
            FileSystemInfo[] files = null;
            ENUM_ALRIRIO_RETURN_CODE ret = ENUM_ALRIRIO_RETURN_CODE.SYNC_SUCCESS;

            try
            {
                // A missing or unreadable folder leaves files null, so nothing is walked and
                // SYNC_PATH_INVALID is returned to the caller.
                files = dir.GetFileSystemInfos();
            }
            catch (Exception e)
            {
                Logger.WriteLog(LogLevel.ERROR, "syncFloder", string.Format("dir not exit: {0}", e.Message));
                files = null;
                ret = ENUM_ALRIRIO_RETURN_CODE.SYNC_PATH_INVALID;
            }
            // Local to each call, so every folder, including each subfolder reached by recursion,
            // counts its uploads from 1 in the progress messages.
            int cntVideoSynced = 1;
            if (files != null)
            {
                foreach (FileSystemInfo fi in files)
                {
                    if (fi is FileInfo)
                    {
                        Logger.WriteLog(LogLevel.TRACE, "syncFloder", string.Format("current checking file {0}",fi.FullName));
                        // Keys are full paths of rows that survived the pruning in Main, so a file
                        // whose row was deleted there is uploaded again.
                        if (dbItems.ContainsKey(fi.FullName))
                        {
                            continue;
                        }
                        else
                        {
                            string outVideoID = null;
                            // Connecting happens before the extension check, so even an
                            // unsupported file triggers a connection attempt, and any non-success
                            // result ends the walk of this folder.
                            ret = ConnectToYoutube();
                            if (ret != ENUM_ALRIRIO_RETURN_CODE.SYNC_SUCCESS)
                                break;
                            // A result of -1 means the extension is not a supported type; the file
                            // gets no row, so it is checked again on the next run.
                            if (YoutubeAPI.IsSupportedType(fi.Extension) == -1)
                                continue;
                            if (youtube != null)
                            {
                                ret = youtube.UploadVideo(null, null, false, fi.FullName, out outVideoID);
                            }

                            // Only an upload that produced an ID is recorded; one that returns no
                            // ID leaves no row and the file is retried next run.
                            if (outVideoID != null)
                            {
                                //notify UI
                                try
                                {
                                    bool bDone = false;
                                    // UDP progress notice carrying the account name and this
                                    // folder's running upload count; any send failure is swallowed
                                    // so it cannot stop the upload or the row insert.
                                    udpSocket.Send(syncPartnership.m_strAccountName, 3, 1, cntVideoSynced, ref bDone);
                                    Logger.WriteLog(LogLevel.TRACE, "syncFloder syncing ", string.Format("{0} videos uploaded ",cntVideoSynced));
                                    cntVideoSynced++;
                                }
                                catch { }
                                
                                //update DB
                                var item = rs.CreateRecord();
                                // The stored creation time is what Main later compares against the
                                // file to decide whether this row is still valid.
                                item.SetString(rs.GetOrdinal("FullPath"), fi.FullName);
                                item.SetDateTime(rs.GetOrdinal("CreateTime"), fi.CreationTime);
                                item.SetString(rs.GetOrdinal("SyncID"), outVideoID);
                                rs.Insert(item);
                            }

                        }
                    }
                    else if (fi is DirectoryInfo)
                    {
                        // A subfolder's result replaces ret, so a cancel inside it is seen by the
                        // check below and stops this level as well.
                        ret = syncFloder(dbItems, fi.FullName,rs);
                    }
                    if (ret == ENUM_ALRIRIO_RETURN_CODE.SYNC_CANCEL)
                        break;
                }

            }
            Logger.WriteLog(LogLevel.TRACE, "syncFloder", string.Format("exit folder Name {0}", pathVideoDir));
            return ret;
        }


        /// <summary>
        /// args[0] names the partnership; it serves as the registry key, the database file name and
        /// the key for saving results.
        /// </summary>
        static void Main(string[] args)
        {          
            int log_flag = 0;
            log_flag = RegistryHandle.GetEnableLog();

            // Logging is on only when the registry value is exactly 1; otherwise Logger is never
            // initialised and every WriteLog call returns without writing.
            if (1 == log_flag)
            {
                Logger.init("YoutubeSyncLog.txt", LogLevel.TRACE);
            }
            Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("args[0]: {0}", args.Length > 0 ? args[0] : ""));
            Cursor.Current = Cursors.Default;
            EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE ret=ENUM_ALRIRIO_RETURN_CODE.SYNC_SUCCESS;

            syncPartnership = null;
            if (args.Length > 0)
            {
                syncPartnership = RegistryHandle.GetPartnership(args[0]);
            }
            udpSocket =new UDPSocket();

            // This return also covers a missing argument, since syncPartnership stays null then;
            // that is what makes the later uses of args[0] reachable only with an argument.
            if (syncPartnership == null || string.IsNullOrEmpty(syncPartnership.m_strPassword) || string.IsNullOrEmpty(syncPartnership.m_strAccountName)
                || string.IsNullOrEmpty(syncPartnership.m_strSyncVideoPath))
            {
                Logger.WriteLog(LogLevel.ERROR, "Main", string.Format("get syncPartnership fail: {0}", args.Length > 0 ? args[0] : ""));
                return;
            }
            try
            {
                // Sync is skipped unless the flag is "true" ignoring case; this early return
                // leaves the registry untouched, unlike the normal path at the end.
                if (!syncPartnership.m_strSyncVideo.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("!syncPartnership.m_strSyncVideo"));
                    return;
                }
                // Start notice, sent only after the checks pass and before any database or upload
                // work; a send failure is ignored.
                udpSocket.Send(syncPartnership.m_strAccountName, 3, 0, 0);
            }
            catch { }

            string pathVideoDir = syncPartnership.m_strSyncVideoPath;
            string dbPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + args[0] + YOUTUBE_SYNC_DB_NAME;

            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection("Data Source = " + dbPath);
                conn.Open();

            }
            catch (Exception e)
            {
                Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("connec to DB fail: {0}", e.Message));
                // If the file exists but cannot be opened, conn stays closed and the run ends with
                // SYNC_INTERNAL_ERROR below; only a missing file leads to creating the database
                // and its table.
                if (!File.Exists(dbPath))
                {  
                    SqlCeEngine engine = new SqlCeEngine("Data Source = " + dbPath);
                    engine.CreateDatabase();

                    conn = new SqlCeConnection("Data Source = " + dbPath);
                    conn.Open();

                    var comm = conn.CreateCommand();
                    // FullPath is the primary key and SyncID is unique, so one file maps to one
                    // video and one video to one file.
                    comm.CommandText = "CREATE TABLE YouTubeSyncMapping (FullPath NVARCHAR(256) NOT NULL UNIQUE, SyncID NVARCHAR(256) NOT NULL UNIQUE, CreateTime DATETIME NOT NULL,PRIMARY KEY (FullPath))";
                    comm.ExecuteNonQuery();
                }

            }
            if (conn != null && conn.State == ConnectionState.Open)
            {
                try
                {
                    var queryCmd = conn.CreateCommand();
                    queryCmd.Connection = conn;
                    queryCmd.CommandText = queryCmd.CommandText = "SELECT * FROM YouTubeSyncMapping";
                    SqlCeResultSet rs = null;
                    try
                    {
                        // Updatable and scrollable so the same result set can be read, have stale
                        // rows deleted, and receive new rows during the folder walk.
                        rs = queryCmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                    }
                    catch (Exception e)
                    {
                        if (e is SqlCeException)
                        {
                            SqlCeException ex = e as SqlCeException;
                            // Only this HResult makes the code create the table and retry the
                            // query; any other SqlCeException leaves rs null so the sync is
                            // skipped, while other exceptions reach the outer catch.
                            if (ex.HResult.ToString().Equals("-2147217865", StringComparison.InvariantCultureIgnoreCase))
                            {
                                var comm = conn.CreateCommand();
                                comm.CommandText = "CREATE TABLE YouTubeSyncMapping (FullPath NVARCHAR(256) NOT NULL UNIQUE, SyncID NVARCHAR(256) NOT NULL UNIQUE, CreateTime DATETIME NOT NULL,PRIMARY KEY (FullPath))";
                                comm.ExecuteNonQuery();
                                rs = queryCmd.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
                            }
                        } 
                        else
                        {
                            rs = null;
                            throw e;
                        }
                    }
                    Dictionary<string, dbItem> DBItems = new Dictionary<string, dbItem>();
                    if (rs != null)
                    {
                        // ReadFirst returns false on an empty table, so the loop is skipped and
                        // every file found is treated as new.
                        if (rs.ReadFirst())
                        {
                            do
                            {
                                dbItem item = new dbItem();
                                item.fullpath = rs.GetString(rs.GetOrdinal("FullPath"));
                                item.SyncID = rs.GetString(rs.GetOrdinal("SyncID"));
                                item.createTime = rs.GetDateTime(rs.GetOrdinal("CreateTime"));
                                Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("item in DB: {0}", item.fullpath));
                                FileInfo fileInfo = new FileInfo(item.fullpath);
                                // A row is stale if its file is gone or the file's creation time
                                // differs from the stored one, e.g. a file deleted and recreated
                                // at the same path; the row is deleted and the file will be
                                // uploaded anew.
                                if (!fileInfo.Exists || fileInfo.CreationTime != item.createTime)
                                {
                                    rs.Delete();
                                }
                                else
                                {
                                    DBItems.Add(item.fullpath, item);
                                }
                            } while (rs.Read());


                        }

                        //sync files
                        if (ret == ENUM_ALRIRIO_RETURN_CODE.SYNC_SUCCESS)
                        {
                            // ret has not changed since it was set to SYNC_SUCCESS, so the folder
                            // walk runs whenever rs exists.
                            ret = syncFloder(DBItems, pathVideoDir, rs);
                        }

                        // Closed before the YouTube ID lookup; all deletes and inserts were made
                        // through it before this point.
                        rs.Close();

                        //update YoutubeID
                        if (ret == ENUM_ALRIRIO_RETURN_CODE.SYNC_SUCCESS)
                        {
                            // The account's YouTube ID is fetched only while none is stored and
                            // only after a successful sync; it is saved to the registry with the
                            // other fields at the end.
                            if (syncPartnership != null && string.IsNullOrEmpty(syncPartnership.m_strYoutubeID))
                            {
                                string youtubeId = null;
                                ret = ConnectToYoutube();
                                if (ret == ENUM_ALRIRIO_RETURN_CODE.SYNC_SUCCESS && youtube != null)
                                {
                                    ret = youtube.GetYoutubeID(out youtubeId);
                                }

                                if (youtubeId != null)
                                {
                                    syncPartnership.m_strYoutubeID = youtubeId;
                                }
                                Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("Youtube Id :{0}", youtubeId == null ? "null" : youtubeId));
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    // Any exception while reading, pruning or syncing turns the run into
                    // SYNC_INTERNAL_ERROR, which is then reported and saved like any other result.
                    Logger.WriteLog(LogLevel.ERROR, "Main", string.Format("list DB fail: {0}", e.Message));
                    ret = ENUM_ALRIRIO_RETURN_CODE.SYNC_INTERNAL_ERROR;
                }
                if (conn != null && conn.State != ConnectionState.Closed)
                {
                    conn.Close();
                }
            }
            else
            {
                // Reached when conn is null or not open, such as an existing database file that
                // failed to open.
                ret = ENUM_ALRIRIO_RETURN_CODE.SYNC_INTERNAL_ERROR;
            }



            Logger.WriteLog(LogLevel.TRACE, "Main", string.Format("end sync: {0}", ret.ToString()));
            try
            {
                // End notice carrying the result code as an int; a send failure is ignored so the
                // registry update below still happens.
                udpSocket.Send(syncPartnership.m_strAccountName, 3, 2, (int)ret);
            }
            catch { }

            // Time uses an invariant yyyy/MM/dd HH:mm format and the result is stored as its
            // numeric code, both saved under args[0].
            syncPartnership.m_strLastSyncTime = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            syncPartnership.m_strLastSyncResult = ((int)ret).ToString();
            RegistryHandle.UpdateSimplePartnership(args[0], syncPartnership);
        }
    }
}
