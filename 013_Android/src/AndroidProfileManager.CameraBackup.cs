/*
 * Backs up camera files from an Android device into date-named folders on the PC, then optionally
 * deletes the backed-up originals from the device. A single method runs four passes over shared
 * state: it lists source files, plans one BackupCameraFileAction per file, resolves clashes with
 * existing copies (automatically or through a conflict dialog), and then copies and optionally
 * deletes. USB sources are read as a local directory, while ADB and Wi-Fi sources go through an
 * FTP session opened at the start and sent a finish command at the end. Failures inside the main
 * body are wrapped as IOExceptions whose messages start with a hex status code and are rethrown
 * after cleanup.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using Plugin;
using PIMSync;
using SyncEngine;
using Microsoft.Synchronization;
using ManagedFTPProvider;
using FileSyncUtil;
using AndroidUI;
using ProfileInfoStoreNS;
using ConflictResolutionSave = FileSyncUtil.ConflictResolutionSave;
using SyncChangeKind = FileSyncUtil.SyncChangeKind;

namespace Android
{
    public partial class AndroidProfileManager : Plugin.ProfileManager
    {
        /// <summary>
        /// Returns true when all passes complete. It resets the ConflictInfo and SaveActions
        /// fields, records skipped files in _lstSkippedItemInfo, and reports progress through
        /// _progress_report_func. Any failure in the main body is rethrown as an IOException.
        /// </summary>
        private bool BackupCameraFile(AndroidProfile androidProfile)
        {
            bool Result = false;
            Exception catchedException = null;
            // Both lists are recreated on every call. ConflictInfo collects the clashes shown in
            // the dialog, and SaveActions receives the user's choice for each one, matched by
            // index.
            ConflictInfo = new List<SyncConflictEventArgs>();
            SaveActions = new List<ConflictResolutionSave>();
            List<BackupCameraFileAction> actions = new List<BackupCameraFileAction>();
            // Stays null for USB, so every FTP call below sits behind a WiFi or ADB check, and the
            // finally block skips SendFinish.
            FTPLibraryNS.FTPLib ftp = null;

            // The FTP session is opened before the try block, so a login failure here is thrown as
            // is. It gets no hex-code wrapping, and SendFinish is not sent.
            if (androidProfile.SyncConnection == Connection.ADB)
            {
                // Takes the text after the first underscore as the port handed to the FTP library.
                // For example, "abc_123" gives "123". A ComPort with no underscore throws
                // IndexOutOfRangeException, which escapes unwrapped because this line runs before
                // the try.
                string adbPortNo = androidProfile.UsbPeer.ComPort.Split('_')[1];

                // ADB goes through the local loopback address with the port taken above. The Wi-Fi
                // branch below uses the peer's IP and an empty port string instead.
                ftp = new FTPLibraryNS.FTPLib(IPAddress.Loopback.ToString(), AndroidProfileUI.DEFAULT_REMOTE_PORT, AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_ROOT, AndroidProfileUI.DEFAULT_REMOTE_NAME, AndroidProfileUI.DEFAULT_REMOTE_PSWD, adbPortNo);
                ftp.login();
                if (!ftp.logined)
                {
                    Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", ftp can not login.");
                    throw new System.IO.IOException("0x6008 Failed to login ftp");
                }
            }
            else if (androidProfile.SyncConnection == Connection.WiFi)
            {
                ftp = new FTPLibraryNS.FTPLib(androidProfile.AddpPeer.Ip, AndroidProfileUI.DEFAULT_REMOTE_PORT, AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_ROOT, AndroidProfileUI.DEFAULT_REMOTE_NAME, AndroidProfileUI.DEFAULT_REMOTE_PSWD, "");
                ftp.login();
                if (!ftp.logined)
                {
                    Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", ftp can not login.");
                    throw new System.IO.IOException("0x6008 Failed to login ftp");
                }
            }

            try
            {
                // Only the first folder pair is backed up. An empty BackupFolderPairs list throws
                // ArgumentOutOfRangeException, which the general catch reports with code 0x0FFF.
                string SourcePath = androidProfile.ProfileUI.BackupFolderPairs[0].SourcePath;
                string DestinationPath = androidProfile.ProfileUI.BackupFolderPairs[0].DestinationPath;
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Connection:" + androidProfile.SyncConnection);
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", SourcePath:" + SourcePath);
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", DestinationPath:" + DestinationPath);

                // Start
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Backup starts");

                // Get all files
                string[] files = new string[0];
                // For USB the source is a local directory searched recursively. If it is missing,
                // files stays empty and the run finishes with nothing to do. A connection type
                // other than the three handled also leaves the list empty.
                if (androidProfile.SyncConnection == Connection.USB)
                {
                    if (Directory.Exists(SourcePath))
                    {
                        files = Directory.GetFiles(SourcePath, "*", SearchOption.AllDirectories);
                    }
                }
                else if (androidProfile.SyncConnection == Connection.WiFi || androidProfile.SyncConnection == Connection.ADB)
                {
                    ftp.InitTraversal();
                    // The remote root is stripped from the source path before the traversal. For
                    // example, root + "/DCIM" becomes "/DCIM". Replace removes every occurrence of
                    // the root text, not just a leading one.
                    ftp.TraverseFTP(androidProfile.ProfileUI.BackupFolderPairs[0].SourcePath.Replace(AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_ROOT, ""));
                    files = ftp.GetAllFiles();
                }
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Get " + files.Length + " files from remote");

                // Decide what to backup
                for (int i = 0; i < files.Length; i++)
                {
                    // Cancellation is checked once per scanned file. The IOException thrown here
                    // later reaches the IOException catch and gets the 0x3000 prefix.
                    if (androidProfile.SyncStage == SyncStage.CANCELLED)
                    {
                        throw new System.IO.IOException("0x000E Cancelled by user");
                    }
                    string srcFile = files[i];
                    if (_progress_report_func != null)
                    {
                        // During scanning the reported percentage stays at this profile's starting
                        // share, 100 * _unCurrentItems / _unTotalItems. For example, with 4 items
                        // and the current one at index 1, it reports 25.
                        _progress_report_func.Invoke(_syncProfile, (int)(0 / _unTotalItems + 100 * _unCurrentItems / _unTotalItems), SyncProgressReportAction.Add, SyncProgressReportContent.Percent, "");
                    }
                    // Any path containing "thumb", in any letter case, is dropped entirely. Such
                    // files get no action, so they are never copied and never deleted from the
                    // device.
                    if (!srcFile.ToLower().Contains("thumb"))
                    {
                        BackupCameraFileAction action = new BackupCameraFileAction();
                        action.SourceFilePath = srcFile;
                        // Both times start as default(DateTime). The check below relies on that
                        // value to tell that no date could be read from the file name.
                        action.SourceFileCreationTime = new DateTime();
                        action.SourceFileLastModifyTime = new DateTime();

                        if (androidProfile.SyncConnection == Connection.USB)
                        {
                            // USB sources take their creation and modify times straight from the
                            // file system, in UTC.
                            action.SourceFileCreationTime = File.GetCreationTimeUtc(srcFile);
                            action.SourceFileLastModifyTime = File.GetLastWriteTimeUtc(srcFile);
                        }
                        else if (androidProfile.SyncConnection == Connection.WiFi || androidProfile.SyncConnection == Connection.ADB)
                        {
                            // Reads a date from the file name: a year of 1xxx or 2xxx, a month
                            // starting with 0 or 1, and a day starting with 0 to 3. Non-digit
                            // separators are optional between the parts, and at least one
                            // non-digit must follow the day. For example,
                            // "IMG_20190415_123456.jpg" yields 2019/04/15.
                            Regex regexCreationTime = new Regex(@"(?<YEAR>[12]{1}\d{3})\D*(?<MONTH>[01]{1}\d{1})\D*(?<DAY>[0123]{1}\d{1})\D+");
                            Match matchCreationTime = regexCreationTime.Match(Path.GetFileName(srcFile));
                            if (matchCreationTime.Success)
                            {
                                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(srcFile) + " Parse DateTime from file name = " + matchCreationTime.Groups["YEAR"].Value + "/" + matchCreationTime.Groups["MONTH"].Value + "/" + matchCreationTime.Groups["DAY"].Value);
                                try
                                {
                                    // A match that is not a real date, such as month 19 or day 39,
                                    // makes the DateTime constructor throw. The empty catch
                                    // swallows that, so the creation time stays default and the
                                    // fallback below applies.
                                    action.SourceFileCreationTime = new DateTime(Convert.ToInt16(matchCreationTime.Groups["YEAR"].Value), Convert.ToInt16(matchCreationTime.Groups["MONTH"].Value), Convert.ToInt16(matchCreationTime.Groups["DAY"].Value));
                                }
                                catch { }
                            }
                            // When no date came from the name, the FTP timestamp stands in for the
                            // creation time. In that case creation and modify time end up equal.
                            if (action.SourceFileCreationTime == new DateTime())
                            {
                                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(srcFile) + " Can not parse creation time from filename, use last modify time to instead.");
                                action.SourceFileCreationTime = ftp.GetFileTimestamp(srcFile);
                            }
                            action.SourceFileLastModifyTime = ftp.GetFileTimestamp(srcFile);
                        }

                        // Check datetime
                        if (action.SourceFileCreationTime > action.SourceFileLastModifyTime)
                        {
                            Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(srcFile) + " sourceFileCreationTime(" + action.SourceFileCreationTime.ToString() + ") > sourceFileLastModifyTime(" + action.SourceFileLastModifyTime.ToString() + ") , Set sourceFileCreationTime = sourceFileLastModifyTime");
                            action.SourceFileCreationTime = action.SourceFileLastModifyTime;
                        }

                        // The destination groups files by creation date. For example,
                        // DestinationPath "D:\Backup", a creation date of 2019-04-15 and
                        // "IMG_1.jpg" give "D:\Backup\2019-04-15\IMG_1.jpg".
                        action.DestinationFilePath = DestinationPath + "\\" + action.SourceFileCreationTime.ToString("yyyy-MM-dd") + "\\" + Path.GetFileNameWithoutExtension(srcFile) + Path.GetExtension(srcFile);

                        if (File.Exists(action.DestinationFilePath))
                        {
                            Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(srcFile) + " Already exist : " + action.DestinationFilePath);

                            // Similar file?
                            bool IsSame = false;
                            // The wildcard also picks up renamed copies such as "IMG_1-1.jpg" and
                            // "IMG_1-2.jpg". The regex below narrows the candidates to the base
                            // name followed by optional "-number" parts.
                            string[] resultsSimilarFile = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(action.DestinationFilePath), System.IO.Path.GetFileNameWithoutExtension(action.DestinationFilePath) + "*" + System.IO.Path.GetExtension(action.DestinationFilePath));
                            foreach (string iResult in resultsSimilarFile)
                            {
                                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ",Similar file : " + Path.GetFileName(iResult));

                                Regex regex = new Regex(Regex.Escape(Path.GetFileNameWithoutExtension(action.DestinationFilePath)) + @"(-\d+)*" + Regex.Escape(Path.GetExtension(action.DestinationFilePath)));
                                Match match = regex.Match(Path.GetFileName(iResult));
                                // A candidate counts as the same file when its UTC last write time
                                // equals the source's modify time. That holds for earlier backups
                                // because the copy step stamps LastWriteTimeUtc from the source,
                                // renamed copies included.
                                if (match.Success && File.GetLastWriteTimeUtc(iResult) == action.SourceFileLastModifyTime)
                                {
                                    Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(iResult) + " is the same with source file.");
                                    IsSame = true;
                                    break;
                                }
                            }
                            if (IsSame)
                            {
                                // An already backed-up file is kept as a finished action. It is
                                // not copied again, but it still counts for deleting the source
                                // when ClearCameraFiles is set.
                                action.BackupFinished = true;
                                actions.Add(action);
                                continue;
                            }
                            Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ",Conflict occur!! " + Path.GetFileName(srcFile) + " BackupDefaultAction=" + androidProfile.ProfileUI.BackupDefaultAction);
                            // DeleteDestination and RenameDestination are applied without asking.
                            // Every other setting queues the file for the conflict dialog, and its
                            // action is decided after the dialog.
                            switch (androidProfile.ProfileUI.BackupDefaultAction)
                            {
                                case ProfileInfo.ConflictAction.DeleteDestination:
                                    action.ConflictResolutionAction = ProfileInfo.ConflictAction.DeleteDestination;
                                    actions.Add(action);
                                    break;
                                case ProfileInfo.ConflictAction.RenameDestination:
                                    action.ConflictResolutionAction = ProfileInfo.ConflictAction.RenameDestination;
                                    actions.Add(action);
                                    break;
                                case ProfileInfo.ConflictAction.SkipSourceFile:
                                case ProfileInfo.ConflictAction.RenameSource:
                                default:
                                    // ask user
                                    if (androidProfile.SyncConnection == Connection.USB)
                                    {
                                        FileInfo fileInfoSource = new FileInfo(action.SourceFilePath);
                                        // The size is fetched here only to show it in the dialog.
                                        // The copy step reads it again before checking disk space.
                                        action.SourceFileSize = fileInfoSource.Length;
                                    }
                                    else if (androidProfile.SyncConnection == Connection.WiFi || androidProfile.SyncConnection == Connection.ADB)
                                    {
                                        action.SourceFileSize = ftp.getFileSize(action.SourceFilePath);
                                    }
                                    Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(action.SourceFilePath) + " = " + action.SourceFileSize + " bytes");
                                    // The local size is passed as 0, and DestinationLastModifyTime
                                    // is not assigned anywhere in this method. The source path
                                    // given as the remote URI is the key used later to find this
                                    // action again.
                                    ConflictInfo.Add(new SyncConflictEventArgs(action.DestinationFilePath, action.SourceFilePath,
                                        action.DestinationFilePath, // LocalUri
                                        action.SourceFilePath, // RemoteUri
                                        action.DestinationLastModifyTime, // LocalLastModifiedTime
                                        action.SourceFileLastModifyTime, // RemoteLastModifiedTime
                                        0, // LocalSize
                                        action.SourceFileSize, // RemoteSize
                                        SyncChangeKind.Neutral, SyncChangeKind.Neutral));
                                    actions.Add(action);
                                    break;
                            }
                        }
                        else // Dest not exist
                        {
                            // With no existing destination, DeleteDestination simply means copy.
                            // The File.Exists check in the copy pass is false, so nothing gets
                            // deleted.
                            action.ConflictResolutionAction = ProfileInfo.ConflictAction.DeleteDestination;
                            actions.Add(action);
                        }
                    }
                }

                // Handle conflict item
                if (ConflictInfo.Count > 0)
                {
                    try
                    {
                        // The dialog receives ConflictInfo and SaveActions. The loop below treats
                        // SaveActions[i] as the answer for ConflictInfo[i], so the two lists must
                        // stay in the same order.
                        _ConflictResolutionDlg = new FileSync.ConflictResolution(
                            ConflictInfo,
                            SaveActions,
                            androidProfile.GetName(),
                            ConvertToFileResolution(androidProfile.ProfileUI.DefaultAction),
                            true);
                        _ConflictResolutionDlg.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        // A dialog failure is only logged. SaveActions may then be shorter than
                        // ConflictInfo, and every unanswered conflict falls into the skip branch
                        // below.
                        Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Handle conflict item has exception: " + ex.Message);
                    }

                    for (int i = 0; i < ConflictInfo.Count; i++)
                    {
                        // Searching backward keeps RemoveAt(j) from shifting entries that are
                        // still to be visited. The break after the first match handles each
                        // conflict exactly once.
                        for (int j = actions.Count - 1; j >= 0; j--)
                        {
                            if (ConflictInfo[i].RemoteUri == actions[j].SourceFilePath)
                            {
                                if (i < SaveActions.Count)
                                {
                                    // Only KeepRemote and the keep-both choices change the action. Any
                                    // other choice keeps the local file, so the action is dropped and
                                    // its source is neither copied nor deleted.
                                    switch (SaveActions[i].Action)
                                    {
                                        case FileSyncUtil.SyncConflictResolutionAction.KeepRemote:
                                            actions[j].ConflictResolutionAction = ProfileInfo.ConflictAction.DeleteDestination;
                                            break;
                                        case FileSyncUtil.SyncConflictResolutionAction.Rename:
                                        case FileSyncUtil.SyncConflictResolutionAction.KeepBothFilesBidirectional:
                                            actions[j].ConflictResolutionAction = ProfileInfo.ConflictAction.RenameDestination;
                                            break;
                                        default:
                                            actions.RemoveAt(j);
                                            break;
                                    }
                                    break;
                                }
                                else
                                {
                                    // A conflict with no saved answer is recorded as skipped with
                                    // code 0x6013, and its action is dropped, so the file is
                                    // neither copied nor deleted.
                                    _lstSkippedItemInfo.Add(new SyncEngine.SkipItemInfo(actions[j].SourceFilePath, actions[j].SourceFilePath, 0x6013));
                                    actions.RemoveAt(j);
                                    break;
                                }

                            }
                        }
                    }
                }

                // Do backup
                for (int i = 0; i < actions.Count; i++)
                {
                    if (androidProfile.SyncStage == SyncStage.CANCELLED)
                    {
                        throw new System.IO.IOException("0x000E Cancelled by user");
                    }
                    BackupCameraFileAction action = actions[i];
                    if (!action.BackupFinished)
                    {
                        // The existence test is repeated here because the conflict pass may have
                        // changed the chosen action. Finished actions skip this whole block.
                        if (File.Exists(action.DestinationFilePath))
                        {
                            switch (action.ConflictResolutionAction)
                            {
                                case ProfileInfo.ConflictAction.DeleteDestination:
                                    Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(action.SourceFilePath) + " Delete local file : " + action.DestinationFilePath);
                                    // The old destination is removed before the copy, so the new
                                    // file takes its exact name.
                                    ManagedNTFSProvider.MyStore.DeleteFilesToRecycleBin(action.DestinationFilePath);
                                    break;
                                case ProfileInfo.ConflictAction.RenameSource:
                                case ProfileInfo.ConflictAction.RenameDestination:
                                    // Tries "-1", "-2" and so on until a free name turns up. For
                                    // example, if "IMG_1.jpg" and "IMG_1-1.jpg" exist, the copy
                                    // becomes "IMG_1-2.jpg".
                                    for (int j = 1; j < Int32.MaxValue; j++)
                                    {
                                        action.DestinationFilePath = DestinationPath + "\\" + action.SourceFileCreationTime.ToString("yyyy-MM-dd") + "\\" + Path.GetFileNameWithoutExtension(action.SourceFilePath) + "-" + j + Path.GetExtension(action.SourceFilePath);
                                        if (!File.Exists(action.DestinationFilePath))
                                        {
                                            Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(action.SourceFilePath) + " Rename to : " + Path.GetFileName(action.DestinationFilePath));
                                            break;
                                        }
                                    }
                                    break;
                            }
                        }
                        // Start Process
                        if (_progress_report_func != null)
                        {
                            // Copying fills the first 70 percent of this profile's share. For
                            // example, with 2 items, the current at index 1, and action 5 of 10,
                            // this gives 35/2 + 50, about 67.
                            _progress_report_func.Invoke(_syncProfile, (int)(70 * i / actions.Count / _unTotalItems + 100 * _unCurrentItems / _unTotalItems), SyncProgressReportAction.Download, SyncProgressReportContent.Percent, Utilities.StringTable.Google_GoogleProfileManager_SyncDownloading + " " + Path.GetFileName(action.SourceFilePath) + " " + (i + 1) + "/" + actions.Count);
                        }
                        Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(action.SourceFilePath) + " Copy file to: " + action.DestinationFilePath);

                        if (androidProfile.SyncConnection == Connection.USB)
                        {
                            FileInfo fileInfoSource = new FileInfo(action.SourceFilePath);
                            action.SourceFileSize = fileInfoSource.Length;
                        }
                        else if (androidProfile.SyncConnection == Connection.WiFi || androidProfile.SyncConnection == Connection.ADB)
                        {
                            action.SourceFileSize = ftp.getFileSize(action.SourceFilePath);
                        }
                        Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + "," + Path.GetFileName(action.SourceFilePath) + " = " + action.SourceFileSize + " bytes");

                        // Check disk space
                        long total_size = action.SourceFileSize * 3;
                        // The destination root is compared against each drive's name in turn. At
                        // most one drive matches, so the copy runs at most once.
                        DriveInfo[] allDrives = DriveInfo.GetDrives();
                        foreach (DriveInfo iDrive in allDrives)
                        {
                            // Copying happens only when the destination root matches a drive's
                            // name. Otherwise the action stays unfinished and nothing is
                            // logged as skipped, so its source is never deleted.
                            if (Path.GetPathRoot(action.DestinationFilePath) == iDrive.Name)
                            {
                                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Check " + iDrive.Name + " has enough space? (Is " + total_size + " <= " + iDrive.AvailableFreeSpace + " ?)");
                                if (total_size <= iDrive.AvailableFreeSpace)
                                {
                                    //Start Copy
                                    Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Disk space is enough");

                                    if (!Directory.Exists(Path.GetDirectoryName(action.DestinationFilePath)))
                                    {
                                        Directory.CreateDirectory(Path.GetDirectoryName(action.DestinationFilePath));
                                    }
                                    if (androidProfile.SyncConnection == Connection.USB)
                                    {
                                        // USB copies overwrite any file left at the destination
                                        // path. Wi-Fi and ADB download over FTP instead.
                                        File.Copy(action.SourceFilePath, action.DestinationFilePath, true);
                                    }
                                    else if (androidProfile.SyncConnection == Connection.WiFi || androidProfile.SyncConnection == Connection.ADB)
                                    {
                                        ftp.download(action.SourceFilePath, action.DestinationFilePath, false);
                                    }
                                    FileInfo fileInfo = new FileInfo(action.DestinationFilePath);
                                    // Stamping the source's times on the copy is what later runs
                                    // use to recognize the file as already backed up.
                                    fileInfo.CreationTimeUtc = action.SourceFileCreationTime;
                                    fileInfo.LastWriteTimeUtc = action.SourceFileLastModifyTime;

                                    action.BackupFinished = true;
                                }
                                else
                                {
                                    Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Disk space is not enough");
                                    // Too little space records code 0x3002 and leaves the action
                                    // unfinished, so the source is not deleted.
                                    _lstSkippedItemInfo.Add(new SyncEngine.SkipItemInfo(action.SourceFilePath, action.SourceFilePath, 0x3002));
                                }
                            }
                        }
                    }
                }

                // Source deletion fills the remaining 30 percent of progress. Only actions marked
                // finished have their sources deleted.
                if (androidProfile.ProfileUI.ClearCameraFiles)
                {
                    // Delete source file?
                    bool isSupportDeleteFileList = false;
                    List<string> arraylistDeleteFileList = new List<string>();
                    int MAX_DELETE_BATCH__COUNT = 100;
                    if (androidProfile.SyncConnection == Connection.WiFi || androidProfile.SyncConnection == Connection.ADB)
                    {
                        // Calling deleteRemoteFileList with an empty name decides whether batch
                        // deletion is used. USB never makes this call, so it always deletes one
                        // file at a time.
                        isSupportDeleteFileList = ftp.deleteRemoteFileList("");
                    }
                    Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", isSupportDeleteFileList = " + isSupportDeleteFileList);

                    for (int i = 0; i < actions.Count; i++)
                    {
                        if (androidProfile.SyncStage == SyncStage.CANCELLED)
                        {
                            throw new System.IO.IOException("0x000E Cancelled by user");
                        }
                        BackupCameraFileAction action = actions[i];
                        // Deletion errors are logged and the loop moves on to the next item or
                        // batch. The cancellation check above sits outside this try, so it still
                        // aborts the run.
                        try
                        {
                            if (_progress_report_func != null)
                            {
                                _progress_report_func.Invoke(_syncProfile, (int)((70 + 30 * i / actions.Count) / _unTotalItems + 100 * _unCurrentItems / _unTotalItems), SyncProgressReportAction.Delete, SyncProgressReportContent.Percent, Path.GetFileName(action.SourceFilePath) + " " + (i + 1) + "/" + actions.Count);
                            }

                            if (isSupportDeleteFileList)
                            {
                                // This inner loop advances the outer index by up to 100 actions
                                // and collects the finished sources. The i-- afterwards lets the
                                // outer i++ land on the first item of the next batch. For example,
                                // 250 actions give batches 0-99, 100-199 and 200-249, with one
                                // progress report and one cancellation check per batch.
                                for (int batchStart = i; i < batchStart + MAX_DELETE_BATCH__COUNT && i < actions.Count; i++)
                                {
                                    if (actions[i].BackupFinished)
                                    {
                                        if (androidProfile.SyncConnection == Connection.USB)
                                        {
                                            File.Delete(actions[i].SourceFilePath);
                                        }
                                        else if (androidProfile.SyncConnection == Connection.WiFi || androidProfile.SyncConnection == Connection.ADB)
                                        {
                                            arraylistDeleteFileList.Add(actions[i].SourceFilePath);
                                        }
                                    }
                                }
                                i--;

                                // write into local file then send to server
                                string deleteFileListPath = "";
                                // The list file is named with a counter and the current ticks
                                // inside DestinationPath, and the first unused name is taken. A
                                // batch with no finished items still produces an empty list that
                                // gets uploaded.
                                for (int k = 1; k < Int32.MaxValue; k++)
                                {
                                    deleteFileListPath = DestinationPath + "\\deleteFileList-" + k + "-" + DateTime.Now.Ticks + ".txt";

                                    if (!System.IO.File.Exists(deleteFileListPath))
                                    {
                                        Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ",  deleteFileListPath = " + deleteFileListPath);
                                        // FileMode.Append creates the file, because the loop only
                                        // gets here once the path does not exist.
                                        FileStream fs = new FileStream(deleteFileListPath, FileMode.Append, FileAccess.Write);
                                        StreamWriter sw = new StreamWriter(fs);

                                        foreach (string iDelete in arraylistDeleteFileList)
                                        {
                                            sw.WriteLine(iDelete);
                                        }
                                        sw.Flush();
                                        fs.Flush();
                                        sw.Close();
                                        fs.Close();
                                        break;
                                    }
                                }
                                // The list is uploaded under its bare file name, and
                                // deleteRemoteFileList is then called with that name. Afterwards
                                // the local copy is removed and the list is cleared for the next
                                // batch.
                                ftp.Upload(deleteFileListPath, System.IO.Path.GetFileName(deleteFileListPath));
                                ftp.deleteRemoteFileList(System.IO.Path.GetFileName(deleteFileListPath));
                                System.IO.File.Delete(deleteFileListPath);
                                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ",  delete batch : " + arraylistDeleteFileList.Count + " items.");
                                arraylistDeleteFileList.Clear();
                            }
                            else
                            {
                                // Without batch support each finished action is deleted alone,
                                // locally for USB or through FTP for Wi-Fi and ADB.
                                if (action.BackupFinished)
                                {
                                    if (androidProfile.SyncConnection == Connection.USB)
                                    {
                                        Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ",  delete single : " + action.SourceFilePath);
                                        File.Delete(action.SourceFilePath);
                                    }
                                    else if (androidProfile.SyncConnection == Connection.WiFi || androidProfile.SyncConnection == Connection.ADB)
                                    {
                                        Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ",  delete single : " + action.SourceFilePath);
                                        ftp.deleteRemoteFile(action.SourceFilePath);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Delete file : " + Path.GetFileName(action.SourceFilePath) + " fail." + ex.ToString());
                        }
                    }
                }

                // Done
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Backup done");
                // The success return passes through the finally block, so SendFinish is still
                // sent.
                Result = true;
                return Result;
            }
            catch (UnauthorizedAccessException ex)
            {
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message);
                // Each catch maps the failure to an IOException with a status prefix: 0x3001 for
                // access denied, 0x000E for aborts, 0x3000 for I/O and 0x0FFF for anything else.
                // The original exception is kept as the inner exception.
                catchedException = new IOException("0x3001 " + ex.Message, ex);
            }
            catch (ThreadAbortException ex)
            {
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message);
                catchedException = new IOException("0x000E " + ex.Message, ex);
            }
            catch (SyncAbortedException ex)
            {
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message);
                catchedException = new IOException("0x000E " + ex.Message, ex);
            }
            catch (IOException ex)
            {
                if (Result)
                {
                    catchedException = ex;
                }
                else
                {
                    // Cancellation also lands here because it is thrown as an IOException. For
                    // example, it surfaces as "0x3000 0x000E Cancelled by user".
                    catchedException = new IOException("0x3000 " + ex.Message, ex);
                }
            }
            catch (Exception ex)
            {
                Utilities.Log.WriteLog("Android", Utilities.Level.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message);
                catchedException = new IOException("0x0FFF " + ex.Message, ex);
            }
            finally
            {
                // Send "finish" command
                if (ftp != null && androidProfile.SyncStage != SyncStage.CANCELLED)
                {
                    ftp.SendFinish();
                }
            }

            // Throw exception
            if (catchedException != null)
            {
                // The wrapped exception is thrown only after the finally block has run, so callers
                // see the hex-coded message rather than the raw failure.
                throw catchedException;
            }
            return Result;
        }

    }

}
