/*
 * Runs the worker-thread steps of an Android profile sync on the profile held in _syncProfile.
 * thSyncFile copies the first general folder pair over USB mass storage, WiFi FTP or ADB-forwarded
 * FTP, thBackupCameraFile copies the first camera folder pair over the same links, and thSyncDone
 * reports the overall result. The first two turn any exception into a hexadecimal code string,
 * report it through _error_report_func and _progress_report_func, log it with Log.WriteXML, and
 * then save the profile through _profileStore. A failure zeroes the shared counters _unTotalItems,
 * _unCurrentItems and _unProgress, so thSyncDone, if run afterwards, skips its result report.
 * Cancellation is polled from androidProfile.SyncStage at fixed points rather than signalled.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using AndroidUI;
using Plugin;
using ADDP;
using System.IO;
using ProfileInfoStoreNS;
using Utilities;
using System.Windows.Forms;
using FileSync;
using System.Net;
using USBAndroid;
using ManagedFTPProvider;
using SyncEngine;
using FileSyncUtil;
using SyncProgressEventArgs = ManagedNTFSProvider.SyncProgressEventArgs;

namespace Android
{
    public partial class AndroidProfileManager : ProfileManager
    {
        /// <summary>
        /// Works only on SyncFolderPairs[0] and only when ProfileUI.SyncFileRequest is set; with
        /// the flag clear it does nothing at all. The transport is chosen by SyncConnection, every
        /// failure is funnelled into strCurrentError, and that string stays empty only when the
        /// whole try block completes without an exception.
        /// </summary>
        private void thSyncFile()
        {
            // Set by both failure paths (exception and invalid folder pair); it decides at the
            // very end whether _lstSkippedItemInfo is emptied.
            bool error_happened = false;
            // The as-cast yields null for a profile of another type and the next line dereferences
            // it, so _syncProfile must hold an AndroidProfile when this runs.
            AndroidProfile androidProfile = _syncProfile as AndroidProfile;
            // Read once; the same value selects the transfer branch, the fallback error code in
            // the generic catch, and the cleanup calls in the failure block.
            Connection protocolType = androidProfile.SyncConnection;

            if (androidProfile.ProfileUI.SyncFileRequest)
            {
                // The pair must be GENERAL with both paths non-empty; otherwise the else branch
                // reports code 0x1002 without opening or closing any connection.
                if (androidProfile.ProfileUI.SyncFolderPairs[0].FolderType == FolderType.GENERAL
                    && !string.IsNullOrEmpty(androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath)
                    && !string.IsNullOrEmpty(androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath))
                {
                    // Inform EvreLin that file sync process is starting
                    if (_progress_report_func != null)
                    {
                        // Start notice: the progress value is whatever _unProgress holds at this
                        // moment, cast to int, with an empty code string.
                        _progress_report_func(androidProfile, (int)_unProgress,
                            SyncProgressReportAction.SYNC_ANDROID_SYNC_FILE,
                            SyncProgressReportContent.STR_CONTENT_EMPTY, "");
                    }
                    
                    // Sync files
                    string strCurrentError = string.Empty;
                    // Every exception thrown on purpose inside this block carries a message that
                    // starts with a six-character hex code such as "0x6008"; the catch blocks
                    // below read those characters back as the reported code.
                    try
                    {
                        // Create directory if source directory does not exist
                        if (!Directory.Exists(androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath))
                        {
                            // Only the source folder is created here; on USB the destination is
                            // rebuilt below from the device's drive letter.
                            Directory.CreateDirectory(androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath);
                        }
                        // Check if file sync process is cancelled by user
                        if (androidProfile.SyncStage == SyncStage.CANCELLED)
                           throw (new IOException("0x000E Cancelled by user"));                       

                        // USB branch: open the session, find the drive letter of the device's
                        // storage, point the destination at it, then run SyncFileUSB; each failed
                        // step throws so that the catch blocks produce the code.
                        if (protocolType == Connection.USB)
                        {
                            // If init fails, the drive-letter lookup and sync are skipped, and
                            // the run is reported as failed.
                            if (SyncFileUSBInit(ref androidProfile))
                            {
                                // Filled by GetDriveLetter through ref and read only when that
                                // call returns true.
                                string driveLetter = string.Empty;
                                USBPeerManager usbManager = USBPeerManager.GetInstance();
                                // Get drive letter
                                if (usbManager.GetDriveLetter(androidProfile.UsbPeer.Guid,
                                                              ref driveLetter))
                                {
                                    // The configured destination is replaced by a path built from
                                    // the drive letter and the format constant, so the earlier
                                    // non-empty check only gates entry; the rewritten path stays
                                    // in ProfileUI and is part of what gets converted and saved at
                                    // the end.
                                    androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath =
                                        string.Format(AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_USBDRIVE_EVRELIN,
                                                      driveLetter);                                        
                                }
                                else
                                {
                                    // 3100 API might return wrong info, so try again to get
                                    // disk drive letter for several times if failed at first
                                    // time.
                                    bool succeeded = false;
                                    // Ten further tries, each preceded by a two-second sleep, so a
                                    // device that never reports a letter holds this thread for
                                    // about 20 seconds beyond the first attempt, for 11 lookups in
                                    // all.
                                    for (int i = 0; i < 10; i++)
                                    {
                                        // Logged before each retry with i + 1, so the messages
                                        // count 1 through 10 and do not include the failed first
                                        // lookup.
                                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                                            + ", get drive letter failed in " + (i + 1) + " try");
                                        Thread.Sleep(new TimeSpan(0, 0, 2));
                                        if (usbManager.GetDriveLetter(androidProfile.UsbPeer.Guid,
                                                                      ref driveLetter))
                                        {
                                            androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath =
                                                string.Format(AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_USBDRIVE_EVRELIN,
                                                              driveLetter);
                                            // Stops on the first letter found; the flag lets the
                                            // code after the loop tell a break from running out of
                                            // tries.
                                            succeeded = true;
                                            break;
                                        }
                                    }

                                    // The 0x6008 prefix of this message becomes the reported code
                                    // in the IOException catch, where it parses to 24584.
                                    if (!succeeded)
                                    {
                                        // If get drive letter failed, end sync process here...
                                        throw (new IOException("0x6008 Failed to get drive letter"));
                                    }
                                }

                                // Check if file sync process is cancelled by user
                                if (androidProfile.SyncStage == SyncStage.CANCELLED)
                                    throw (new IOException("0x000E Cancelled by user"));

                                // A false result from SyncFileUSB becomes an IOException with code
                                // 0x0FFF, the same code used for a failed init.
                                if (SyncFileUSB(ref androidProfile))
                                {
                                    Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", sync success!!!!");
                                }
                                else
                                {
                                    Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", sync failed!!!!");
                                    throw (new IOException("0x0FFF USB file sync failed"));
                                }
                            }
                            else
                            {
                                // Init failure also maps to 0x0FFF, so the reported code alone
                                // does not separate init and transfer failures; only these log
                                // lines do.
                                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", quararo init failed!!!!");
                                throw (new IOException("0x0FFF USB file sync init failed"));
                            }

                            // When a camera backup is also requested the USB session is not
                            // finished here; thBackupCameraFile calls SyncFileUSBInit and
                            // SyncFileUSBFinish itself. On a failure this line is never reached
                            // and the failure block below makes the same call.
                            if (!androidProfile.ProfileUI.BackupCameraFileRequest)
                            {
                                SyncFileUSBFinish(ref androidProfile);
                            }
                        }
                        else if (protocolType == Connection.WiFi)
                        {
                            // WiFi branch: progress events from the FTP engine go to
                            // _syncController_ProgressChanged while the sync runs; the handler is
                            // detached after SendFinish and again in the failure block, where
                            // removing a handler that is no longer attached does nothing.
                            FtpSyncEngineInstance.SyncController.ProgressChanged += 
                                    new EventHandler<SyncProgressEventArgs>(_syncController_ProgressChanged);
                            // This inner try only makes sure the exception that leaves the branch
                            // has a message starting with a parsable hex code.
                            try
                            {
                                // Arguments: the profile GUID, local and remote paths from the
                                // first pair, the peer IP from AddpPeer, default port and
                                // credentials from AndroidProfileUI, an empty string where the ADB
                                // branch passes its forwarded port, and false. A null AddpPeer
                                // throws NullReferenceException here, whose message has no hex
                                // prefix, so the inner catch wraps it as 0x6005.
                                if(FtpSyncEngineInstance.Sync(androidProfile.GetGUID(),
                                    androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath,
                                    androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath,
                                    androidProfile.AddpPeer.Ip,
                                    AndroidProfileUI.DEFAULT_REMOTE_PORT,
                                    AndroidProfileUI.DEFAULT_REMOTE_NAME,
                                    AndroidProfileUI.DEFAULT_REMOTE_PSWD,
                                    "",
                                    false))
                                {
                                    Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", sync success!!!!");
                                    // Conflicts found by the first pass are shown in a modal
                                    // ConflictResolution dialog, seeded with the profile's
                                    // DefaultAction as converted by ConvertToFileResolution and
                                    // given the engine's SaveActions collection.
                                    if (FtpSyncEngineInstance.ConflictInfo.Count > 0)
                                    {
                                        _ConflictResolutionDlg = new ConflictResolution(FtpSyncEngineInstance.ConflictInfo, FtpSyncEngineInstance.SaveActions, androidProfile.GetName(),
                                                                                        ConvertToFileResolution(androidProfile.ProfileUI.DefaultAction), false);
                                        // Any exception from showing the dialog is swallowed, so
                                        // the sync continues with whatever SaveActions holds at
                                        // that point.
                                        try
                                        {
                                            _ConflictResolutionDlg.ShowDialog();
                                        }
                                        catch
                                        {
                                        }
                                        // A second Sync with identical arguments runs only once
                                        // SaveActions, which was handed to the dialog, has
                                        // entries; its return value is ignored, so its outcome
                                        // shows only through exceptions and SkippedFailedItems.
                                        if (FtpSyncEngineInstance.SaveActions.Count > 0)
                                        {
                                            FtpSyncEngineInstance.Sync(androidProfile.GetGUID(),
                                    androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath,
                                    androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath,
                                    androidProfile.AddpPeer.Ip,
                                    AndroidProfileUI.DEFAULT_REMOTE_PORT,
                                    AndroidProfileUI.DEFAULT_REMOTE_NAME,
                                    AndroidProfileUI.DEFAULT_REMOTE_PSWD,
                                    "",
                                    false);
                                        }
                                    }

                                    // Recode skipped and failed items
                                    if (FtpSyncEngineInstance.SkippedFailedItems != null
                                        && FtpSyncEngineInstance.SkippedFailedItems.Count > 0)
                                    {
                                        // Skipped and failed items are logged only after any
                                        // second pass, so the log reflects the engine's list at
                                        // that point.
                                        WriteSkippedFailedItemLog(FtpSyncEngineInstance.SkippedFailedItems);
                                    }
                                }
                                else
                                {
                                    Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", sync failed!!!!");
                                }
                            }
                            catch (Exception ex)
                            {
                                // The full exception, with the inner one when present, is logged
                                // before its message is inspected.
                                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                                    + ", Exception in FtpSyncEngineInstance: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                                    + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                                    + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                                try
                                {
                                    // The first six characters are taken as a candidate code; a
                                    // message shorter than six characters makes Substring throw,
                                    // and one not starting with a hex number makes Convert.ToInt32
                                    // throw, both landing in the catch below.
                                    strCurrentError = ex.Message.Substring(0, 6);
                                    // The parsed value is discarded; the call only tests that the
                                    // prefix is valid base-16, which Convert.ToInt32 accepts with
                                    // a leading 0x.
                                    Convert.ToInt32(strCurrentError, 16);
                                }
                                catch
                                {
                                    // Unparsable messages are wrapped with code 0x6005 and the
                                    // original as InnerException; being an IOException, the
                                    // wrapper reaches the outer IOException catch, which reads
                                    // 0x6005 back.
                                    throw (new IOException("0x6005 Exception thrown from WiFi FTP", ex));
                                }

                                // A parsable message keeps its own exception: an IOException goes
                                // on to the outer IOException catch, any other type to the generic
                                // catch, which ignores the message and picks 0x0003 or 0x0FFF.
                                throw (ex);
                            }

                            // SendFinish is held back when a camera backup is also requested, as
                            // the USB branch holds back SyncFileUSBFinish.
                            if (!androidProfile.ProfileUI.BackupCameraFileRequest)
                            {
                                FtpSyncEngineInstance.SyncController.SendFinish();
                            }
                            FtpSyncEngineInstance.SyncController.ProgressChanged -=
                                    new EventHandler<SyncProgressEventArgs>(_syncController_ProgressChanged);
                        }
                        else if (protocolType == Connection.ADB)
                        {
                            // ADB branch: the same FTP engine is used, aimed at the loopback
                            // address with a port taken from UsbPeer.ComPort, after
                            // SyncFileUSBInit has prepared the link.
                            FtpSyncEngineInstance.SyncController.ProgressChanged +=
                                new EventHandler<SyncProgressEventArgs>(_syncController_ProgressChanged);
                            try
                            {
                                if (SyncFileUSBInit(ref androidProfile))
                                {
                                    // The port is the second field of ComPort split on
                                    // underscores; a value such as "A_1234" gives "1234". A
                                    // ComPort without an underscore makes the indexer throw
                                    // IndexOutOfRangeException, whose message has no hex prefix,
                                    // so the inner catch turns it into 0x6005.
                                    string strBSocketPort = androidProfile.UsbPeer.ComPort
                                        .Split(new string[] { "_" }, System.StringSplitOptions.None)[1];
                                    // Unlike the WiFi call, this passes the loopback address
                                    // instead of a peer IP and the forwarded port as the eighth
                                    // argument.
                                    if (FtpSyncEngineInstance.Sync(androidProfile.GetGUID(),
                                        androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath,
                                        androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath,
                                        IPAddress.Loopback.ToString(),
                                        AndroidProfileUI.DEFAULT_REMOTE_PORT,
                                        AndroidProfileUI.DEFAULT_REMOTE_NAME,
                                        AndroidProfileUI.DEFAULT_REMOTE_PSWD,
                                        strBSocketPort,
                                        false))
                                    {
                                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", sync success!!!!");
                                        if (FtpSyncEngineInstance.ConflictInfo.Count > 0)
                                        {
                                            _ConflictResolutionDlg = new ConflictResolution(FtpSyncEngineInstance.ConflictInfo, FtpSyncEngineInstance.SaveActions, androidProfile.GetName(),
                                                                                            ConvertToFileResolution(androidProfile.ProfileUI.DefaultAction), false);
                                            try
                                            {
                                                _ConflictResolutionDlg.ShowDialog();
                                            }
                                            catch
                                            {
                                            }
                                            if (FtpSyncEngineInstance.SaveActions.Count > 0)
                                            {
                                                FtpSyncEngineInstance.Sync(androidProfile.GetGUID(),
                                                androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath,
                                                androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath,
                                                IPAddress.Loopback.ToString(),
                                                AndroidProfileUI.DEFAULT_REMOTE_PORT,
                                                AndroidProfileUI.DEFAULT_REMOTE_NAME,
                                                AndroidProfileUI.DEFAULT_REMOTE_PSWD,
                                                strBSocketPort,
                                                false);
                                            }
                                        }
                                        // Recode skipped and failed items
                                        if (FtpSyncEngineInstance.SkippedFailedItems != null
                                            && FtpSyncEngineInstance.SkippedFailedItems.Count > 0)
                                        {
                                            WriteSkippedFailedItemLog(FtpSyncEngineInstance.SkippedFailedItems);
                                        }
                                    }
                                    else
                                    {
                                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", quararo init failed!!!!");
                                    }
                                }
                                else
                                {
                                    // Thrown inside the inner try, so it passes through the inner
                                    // catch; "0x0FFF" parses to 4095 there and the exception is
                                    // rethrown unchanged to the outer IOException catch.
                                    throw (new IOException("0x0FFF ADB file sync init failed"));
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                                    + ", Exception in FtpSyncEngineInstance: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                                    + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                                    + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                                // Get the error code if one has been defined. Else use a general one.
                                try
                                {
                                    strCurrentError = ex.Message.Substring(0, 6);
                                    Convert.ToInt32(strCurrentError, 16);
                                }
                                catch
                                {
                                    // Same wrapping as in the WiFi branch, with a message naming
                                    // ADB.
                                    throw (new IOException("0x6005 Exception thrown from ADB FTP", ex));
                                }

                                throw (ex);
                            }

                            // With no camera backup requested, both the FTP controller and the USB
                            // session are finished; with one requested, both calls are skipped.
                            if (!androidProfile.ProfileUI.BackupCameraFileRequest)
                            {
                                FtpSyncEngineInstance.SyncController.SendFinish();
                                SyncFileUSBFinish(ref androidProfile);
                            }
                            // The progress handler is detached in either case.
                            FtpSyncEngineInstance.SyncController.ProgressChanged -=
                                    new EventHandler<SyncProgressEventArgs>(_syncController_ProgressChanged);
                        }

                        // Reached only when nothing escaped the branch; ReportingProvider is
                        // cleared and one item is counted as done.
                        ReportingProvider = string.Empty;
                        _unCurrentItems++;
                    }
                    catch (ThreadAbortException ex)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                            + ", ThreadAbortException: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                        // An aborted thread is recorded with the cancel code 0x000E, the same code
                        // the explicit cancel checks throw.
                        strCurrentError = "0x000E";
                    }
                    catch (IOException ex)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                            + ", IOException: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                        // Get the error code if one has been defined. Else use a general one.
                        try
                        {
                            // Takes the six-character prefix, e.g. "0x6008" from the drive-letter
                            // failure, which parses to 24584; a message without such a prefix
                            // falls back to 0x0FFF.
                            strCurrentError = ex.Message.Substring(0, 6);
                            Convert.ToInt32(strCurrentError, 16);
                        }
                        catch
                        {
                            strCurrentError = "0x0FFF";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only exceptions that are neither IOException nor ThreadAbortException
                        // get here, and the message is not read for a code.
                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name +
                            ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                        // Code 0x0003 when the peer object for the chosen transport is null,
                        // 0x0FFF otherwise; a WiFi run with a non-null AddpPeer skips the USB/ADB
                        // test and falls to the final else.
                        if (protocolType == Connection.WiFi && androidProfile.AddpPeer == null)
                        {
                            strCurrentError = "0x0003";
                        }
                        else if (protocolType == Connection.USB || protocolType == Connection.ADB)
                        {
                            if (androidProfile.UsbPeer == null)
                            {
                                strCurrentError = "0x0003";
                            }
                            else
                            {
                                strCurrentError = "0x0FFF";
                            }
                        }
                        else
                        {
                            strCurrentError = "0x0FFF";
                        }
                    }

                    // Check if file sync process is cancelled by user
                    if (androidProfile.SyncStage == SyncStage.CANCELLED)
                       strCurrentError = "0x000E";

                    // An empty code means every step finished without an exception. A failed
                    // FTP Sync only logs and still counts as success here.
                    if(!string.IsNullOrEmpty(strCurrentError))
                    {
                        // Failure cleanup: an exception leaves the transport branch before its own
                        // finishing calls, so they are made here, still skipped when a camera
                        // backup is requested.
                        if (androidProfile.ProfileUI.SyncFileRequest)
                        {
                            if (protocolType == Connection.USB || protocolType == Connection.ADB)
                            {
                                // Close SyncFile mode
                                if (!androidProfile.ProfileUI.BackupCameraFileRequest)
                                {
                                    SyncFileUSBFinish(ref androidProfile);
                                }
                            }
                            else if (protocolType == Connection.WiFi)
                            {
                                // Close SyncFile mode
                                if (!androidProfile.ProfileUI.BackupCameraFileRequest)
                                {
                                    FtpSyncEngineInstance.SyncController.SendFinish();
                                }
                                // For WiFi the progress handler is detached here as well; if the
                                // branch already detached it, this removal has no effect.
                                FtpSyncEngineInstance.SyncController.ProgressChanged -=
                                    new EventHandler<SyncProgressEventArgs>(_syncController_ProgressChanged);
                            }
                        }

                        // Inform EvreLin of sync file failure
                        androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                        // Failure is reported twice: once as an error code, once as a 100%
                        // progress event of type SYNC_ANDROID_SYNC_FILE_FAILED carrying the same
                        // code.
                        if (_error_report_func != null)
                        {
                            _error_report_func(androidProfile, strCurrentError);
                        }
                        // By this point strCurrentError is either a parsed prefix or one of the
                        // literal codes, so the base-16 Convert.ToInt32 in the XML log call below
                        // does not throw.
                        if (_progress_report_func != null)
                        {
                            _progress_report_func(androidProfile, 100,
                                SyncProgressReportAction.SYNC_ANDROID_SYNC_FILE_FAILED,
                                SyncProgressReportContent.STR_CONTENT_EMPTY, strCurrentError);
                        }

                        // Log failed event
                        Log.WriteXML(androidProfile.GetName(), androidProfile.GetLastSyncTime(),
                                                     Status.FAILED, System.Convert.ToInt32(strCurrentError, 16));

                        // Zeroing the counters means thSyncDone sees _unTotalItems of 0 and sends
                        // no further result for this run.
                        error_happened = true;
                        ReportingProvider = string.Empty;
                        _unTotalItems = _unCurrentItems = _unProgress = 0;
                    }
                    else
                    {
                        // Inform EvreLin that (all) file sync process has successfully finished
                        androidProfile.ProfileUI.LastSyncTimeUtc_File = DateTime.UtcNow;
                    }
                }
                else
                {
                    // Invalid folder pair: the pair is logged as it stands and code 0x1002 goes
                    // through the same two callbacks and the XML log, where it is written as 4098.
                    // The counters are left as they are on this path.
                    Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                        + ", no valid informatino for sync file, folder type:"
                        + androidProfile.ProfileUI.SyncFolderPairs[0].FolderType.ToString("G")
                        + ", dest:" + androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath
                        + ", src:" + androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath);
                    
                    // Inform EvreLin that file sync process has failed
                    androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                    if (_error_report_func != null)
                    {
                        _error_report_func(androidProfile, "0x1002");
                    }
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(androidProfile, 100,
                            SyncProgressReportAction.SYNC_ANDROID_SYNC_FILE_FAILED,
                            SyncProgressReportContent.STR_CONTENT_EMPTY, "0x1002");
                    }
                    // Log failed event
                    Log.WriteXML(androidProfile.GetName(), androidProfile.GetLastSyncTime(),
                                                 Status.FAILED, System.Convert.ToInt32("0x1002", 16));
                    
                    // Marks the run failed so that skipped items are cleared at the end.
                    error_happened = true;
                }

                // Runs after success or failure: ProfileUI, with the timestamps set above and any
                // USB destination rewritten earlier, is converted and written to the store. A null
                // conversion throws out of this method, since this code is outside every try.
                ProfileInfo pi = AndroidProfileUI.ConvertToProfileInfo(androidProfile.ProfileUI);
                if (pi == null)
                    throw (new Exception("Cannot convert Android Profile to Profile info after syncing!"));
               _profileStore.SetProfileInfo(pi);
               _profileStore.SaveProfileInfoStore();
            }

            // Clear skipped items here to make sure any process can skip this code involving skipped items
            if (error_happened && _lstSkippedItemInfo.Count > 0)
            {
                // Only failed runs drop skipped items; after a successful run they stay for
                // thSyncDone, which withholds its success report while the list is non-empty.
                _lstSkippedItemInfo.Clear();
            }
        }

        /// <summary>
        /// Copies the first backup folder pair, which must be of type CAMERA, from the device into
        /// a local folder when ProfileUI.BackupCameraFileRequest is set. Error capture, reporting
        /// and saving follow thSyncFile, with these differences: the source path, not the
        /// destination, is rewritten to a device location; a false BackupCameraFile result is only
        /// logged; on USB and ADB the session is finished here after the copy; and failure does not
        /// clear _lstSkippedItemInfo.
        /// </summary>
        private void thBackupCameraFile()
        {
            // The as-cast needs _syncProfile to hold an AndroidProfile, since the result is
            // dereferenced at once.
            AndroidProfile androidProfile = _syncProfile as AndroidProfile;
            Connection protocolType = androidProfile.SyncConnection;

            if (androidProfile.ProfileUI.BackupCameraFileRequest)
            {
                if (androidProfile.ProfileUI.BackupFolderPairs[0].FolderType == FolderType.CAMERA
                    && !string.IsNullOrEmpty(androidProfile.ProfileUI.BackupFolderPairs[0].DestinationPath)
                    && !string.IsNullOrEmpty(androidProfile.ProfileUI.BackupFolderPairs[0].SourcePath))
                {
                    // Inform EvreLin that file sync process is starting
                    if (_progress_report_func != null)
                    {
                        // Uses the same SYNC_ANDROID_SYNC_FILE start action and current
                        // _unProgress value as file sync.
                        _progress_report_func(androidProfile, (int)_unProgress,
                            SyncProgressReportAction.SYNC_ANDROID_SYNC_FILE,
                            SyncProgressReportContent.STR_CONTENT_EMPTY, "");
                    }

                    // Sync files
                    string strCurrentError = string.Empty;
                    try
                    {
                        // Create directory if destination directory does not exist
                        if (!Directory.Exists(androidProfile.ProfileUI.BackupFolderPairs[0].DestinationPath))
                        {
                            // The destination folder is created up front; the source is set below
                            // to a location on the device.
                            Directory.CreateDirectory(androidProfile.ProfileUI.BackupFolderPairs[0].DestinationPath);
                        }
                        // Check if file sync process is cancelled by user
                        if (androidProfile.SyncStage == SyncStage.CANCELLED)
                            throw (new IOException("0x000E Cancelled by user"));

                        // USB and ADB share this branch: both open the session with
                        // SyncFileUSBInit and finish it with SyncFileUSBFinish after the copy, but
                        // only USB looks up a drive letter.
                        if (protocolType == Connection.USB || protocolType == Connection.ADB)
                        {
                            if (SyncFileUSBInit(ref androidProfile))
                            {
                                string driveLetter = string.Empty;
                                USBPeerManager usbManager = USBPeerManager.GetInstance();

                                // 3100 API might return wrong info, so try again to get
                                // disk drive letter for several times if failed at first
                                // time.
                                bool succeeded = false;
                                // There is no attempt before this loop: each USB pass sleeps two
                                // seconds and then queries, giving up to 10 lookups and about 20
                                // seconds of waiting. An ADB profile leaves on the first pass with
                                // the fixed camera path and never queries.
                                for (int i = 0; i < 10; i++)
                                {
                                    Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                                        + ", get drive letter in " + (i + 1) + " try");
                                    // ADB: the source becomes DEFAULT_REMOTE_FOLDER_PATH_CAMERA
                                    // unformatted, the same constant the WiFi branch uses, and
                                    // success is flagged without a drive letter.
                                    if (protocolType == Connection.ADB)
                                    {
                                        androidProfile.ProfileUI.BackupFolderPairs[0].SourcePath =
                                            AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_CAMERA;
                                        succeeded = true;
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(new TimeSpan(0, 0, 2));
                                    }

                                    // Get drive letter
                                    if (usbManager.GetDriveLetter(androidProfile.UsbPeer.Guid,
                                                                  ref driveLetter))
                                    {
                                        // USB: the source path is built from the drive letter with
                                        // the USBDRIVE_CAMERA format constant, replacing the
                                        // configured one, and the new path is logged.
                                        androidProfile.ProfileUI.BackupFolderPairs[0].SourcePath =
                                            string.Format(AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_USBDRIVE_CAMERA,
                                                          driveLetter);
                                        succeeded = true;
                                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name 
                                            + "androidProfile.ProfileUI.BackupFolderPairs[0].SourcePath = "
                                            + androidProfile.ProfileUI.BackupFolderPairs[0].SourcePath);
                                        break;
                                    }
                                }
                                // succeeded is false here only for USB after all ten lookups fail;
                                // the 0x6008 prefix becomes the reported code.
                                if (!succeeded)
                                {
                                    // If get drive letter failed, end backup process here...
                                    throw (new IOException("0x6008 Failed to get drive letter"));
                                }

                                // Check if file sync process is cancelled by user
                                if (androidProfile.SyncStage == SyncStage.CANCELLED)
                                    throw (new IOException("0x000E Cancelled by user"));

                                // A false result from BackupCameraFile is only logged and leaves
                                // strCurrentError empty, so the run is recorded as successful and
                                // LastSyncTimeUtc_File is updated.
                                if (BackupCameraFile(androidProfile))
                                {
                                    Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ",usb backup success!!!!");
                                }
                                else
                                {
                                    Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ",usb backup failed!!!!");
                                }
                            }
                            else
                            {
                                // Init failure reports 0x0FFF; the finishing call after the branch
                                // is skipped by the throw, and the failure block below calls
                                // SyncFileUSBFinish instead.
                                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", quararo init failed!!!!");
                                throw (new IOException("0x0FFF USB camera backup init failed"));
                            }

                            // Close SyncFile mode
                            SyncFileUSBFinish(ref androidProfile);
                        }
                        else if (protocolType == Connection.WiFi)
                        {
                            // WiFi sets the fixed camera path and calls BackupCameraFile directly;
                            // this method opens or closes no session for WiFi.
                            androidProfile.ProfileUI.BackupFolderPairs[0].SourcePath =
                                            AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_CAMERA;
                            if (BackupCameraFile(androidProfile))
                            {
                                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ",wifi backup success!!!!");
                            }
                            else
                            {
                                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ",wifi backup failed!!!!");
                            }
                        }

                        // Reached only when nothing threw; one item is counted as done.
                        ReportingProvider = string.Empty;
                        _unCurrentItems++;
                    }
                    catch (ThreadAbortException ex)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                            + ", ThreadAbortException: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                        // Same cancel code as the explicit cancel checks.
                        strCurrentError = "0x000E";
                    }
                    catch (IOException ex)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                            + ", IOException: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                        // Get the error code if one has been defined. Else use a general one.
                        try
                        {
                            // Same prefix parse as in thSyncFile: "0x6008 Failed to get drive
                            // letter" gives 0x6008, and a message without a hex prefix falls back
                            // to 0x0FFF.
                            strCurrentError = ex.Message.Substring(0, 6);
                            Convert.ToInt32(strCurrentError, 16);
                        }
                        catch
                        {
                            strCurrentError = "0x0FFF";
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name +
                            ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                        // Same choice as in thSyncFile: 0x0003 when the transport's peer field is
                        // null, else 0x0FFF. The test reads the profile, not the exception, so any
                        // non-IO exception with a null peer gets 0x0003.
                        if (protocolType == Connection.WiFi && androidProfile.AddpPeer == null)
                        {
                            strCurrentError = "0x0003";
                        }
                        else if (protocolType == Connection.USB || protocolType == Connection.ADB)
                        {
                            if (androidProfile.UsbPeer == null)
                            {
                                strCurrentError = "0x0003";
                            }
                            else
                            {
                                strCurrentError = "0x0FFF";
                            }
                        }
                        else
                        {
                            strCurrentError = "0x0FFF";
                        }
                    }

                    // Check if file sync process is cancelled by user
                    if (androidProfile.SyncStage == SyncStage.CANCELLED)
                        strCurrentError = "0x000E";

                    // A failure here sets no flag, so _lstSkippedItemInfo is not cleared by this
                    // method.
                    if (!string.IsNullOrEmpty(strCurrentError))
                    {
                        // On USB or ADB the session is finished on failure; when a cancel is
                        // detected after a completed branch, this is a second call.
                        if (androidProfile.ProfileUI.BackupCameraFileRequest)
                        {
                            if (protocolType == Connection.USB || protocolType == Connection.ADB)
                            {
                                // Close SyncFile mode
                                SyncFileUSBFinish(ref androidProfile);
                            }
                            else
                            {
                                // no precedure for wifi close
                            }
                        }

                        // Inform EvreLin of sync file failure
                        androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                        // Same two callbacks and XML log as thSyncFile; every path leaves
                        // strCurrentError as valid hex, so the Convert call does not throw.
                        if (_error_report_func != null)
                        {
                            _error_report_func(androidProfile, strCurrentError);
                        }
                        if (_progress_report_func != null)
                        {
                            _progress_report_func(androidProfile, 100,
                                SyncProgressReportAction.SYNC_ANDROID_SYNC_FILE_FAILED,
                                SyncProgressReportContent.STR_CONTENT_EMPTY, strCurrentError);
                        }

                        // Log failed event
                        Log.WriteXML(androidProfile.GetName(), androidProfile.GetLastSyncTime(),
                                                     Status.FAILED, System.Convert.ToInt32(strCurrentError, 16));

                        // Zeroing the counters makes thSyncDone skip its result report, as after a
                        // file-sync failure.
                        ReportingProvider = string.Empty;
                        _unTotalItems = _unCurrentItems = _unProgress = 0;
                    }
                    else
                    {
                        // Inform EvreLin that (all) file sync process has successfully finished
                        androidProfile.ProfileUI.LastSyncTimeUtc_File = DateTime.UtcNow;
                    }
                }
                else
                {
                    // Invalid backup pair: code 0x1002 is reported through the same callbacks and
                    // XML log, and the counters are left unchanged.
                    Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                        + ", no valid informatino for sync file, folder type:"
                        + androidProfile.ProfileUI.SyncFolderPairs[0].FolderType.ToString("G")
                        + ", dest:" + androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath
                        + ", src:" + androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath);

                    // Inform EvreLin that file sync process has failed
                    androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                    if (_error_report_func != null)
                    {
                        _error_report_func(androidProfile, "0x1002");
                    }
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(androidProfile, 100,
                            SyncProgressReportAction.SYNC_ANDROID_SYNC_FILE_FAILED,
                            SyncProgressReportContent.STR_CONTENT_EMPTY, "0x1002");
                    }
                    // Log failed event
                    Log.WriteXML(androidProfile.GetName(), androidProfile.GetLastSyncTime(),
                                                 Status.FAILED, System.Convert.ToInt32("0x1002", 16));
                }

                // The profile is saved whatever the outcome; a null conversion throws out of the
                // method, as in thSyncFile.
                ProfileInfo pi = AndroidProfileUI.ConvertToProfileInfo(androidProfile.ProfileUI);
                if (pi == null)
                    throw (new Exception("Cannot convert Android Profile to Profile info after syncing!"));
                _profileStore.SetProfileInfo(pi);
                _profileStore.SaveProfileInfoStore();
            }
        }

        /// <summary>
        /// Ends a run: detaches the InitSyncDone handler, then, only when _unTotalItems is above
        /// zero, reports one outcome chosen from SyncStage and the ignore setting, and finally
        /// resets SyncStage to UNDEFINED. A failure in thSyncFile or thBackupCameraFile has already
        /// zeroed _unTotalItems, so such runs reach only the detach and the reset.
        /// </summary>
        private void thSyncDone()
        {
            // The as-cast needs _syncProfile to hold an AndroidProfile; the stage reset at the end
            // dereferences it on every path.
            AndroidProfile androidProfile = _syncProfile as AndroidProfile;

            // Detaching the handler ends this run's subscription to InitSyncDone, before the
            // result is reported: the report can start the next sync at once, which subscribes
            // again. A null manager only means there is nothing to detach.
            ADDPPeerManager addpPeerManager = ADDPPeerManager.GetInstance();
            if (addpPeerManager == null)
            {
                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name
                    + ", peer manager is null");
            }
            else
            {
                addpPeerManager.InitSyncDone -= _peerManager_InitSyncDone;
            }

            // With no items counted, nothing is reported at all and only the stage reset below
            // runs.
            if (_unTotalItems > 0)
            {
                // UNDEFINED while items are pending is logged as an invalid state and sent to no
                // callback.
                if (androidProfile.SyncStage == SyncStage.UNDEFINED)
                {
                    Log.WriteLog("Android", Level.INFO,
                        MethodBase.GetCurrentMethod().Name + ", invalid state:" + androidProfile.SyncStage.ToString("G"));
                }
                else if (androidProfile.SyncStage == SyncStage.CANCELLED)
                { // Cancelled
                    // Cancellation is sent as an info-content failure with 0x000E; the XML log
                    // gets 14, the decimal value of 0x000E.
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(androidProfile, 100,
                            SyncProgressReportAction.SYNC_ANDROID_SYNC_FILE_FAILED,
                            SyncProgressReportContent.STR_CONTENT_INFO, "0x000E");
                    }
                    Log.WriteXML(androidProfile.GetName(), androidProfile.GetLastSyncTime(),
                        Status.FAILED, 14);
                }
                else if (androidProfile.ProfileUI._SyncIgnoreItem == SyncIgnoreItem.IGNORE_CONTACT_EVENT)
                {
                    // Check if PIM application is installed and has been configured
                    string strErrorCode = "0x001B";
                    // The code starts as 0x001B and changes only to 0x000B, when the configured
                    // PIM application is the one ApplicationChecker tests and that application is
                    // either not installed or has not finished its first run; any other setting,
                    // "None" included, keeps 0x001B.
                    if (Plugin.GlobalSetting.PIMApplication == "None")
                    {
                        strErrorCode = "0x001B";    // Both PIM and calendar ignored
                    }
                    else if (Plugin.GlobalSetting.PIMApplication == "Outlook")
                    {
                        if (!ApplicationChecker.IsOutlookInstalled()
                            || !ApplicationChecker.IsOutlookFirstRunDone())
                        {
                            strErrorCode = "0x000B";    // PIM application error
                        }
                    }

                    // Reported with the FAILED action, info content and a FAILED XML entry
                    // carrying the chosen code as an integer.
                    if (_progress_report_func != null)
                    {
                        _progress_report_func(androidProfile, 100,
                            SyncProgressReportAction.SYNC_ANDROID_SYNC_FILE_FAILED,
                            SyncProgressReportContent.STR_CONTENT_INFO, strErrorCode);
                    }
                    Log.WriteXML(androidProfile.GetName(), androidProfile.GetLastSyncTime(),
                        Status.FAILED, Convert.ToInt32(strErrorCode, 16));
                    // Do not update last PIM sync time...
                }
                else
                {
                    // Success is reported only when no skipped items remain; with any listed, this
                    // branch sends nothing and writes no XML entry.
                    if (_lstSkippedItemInfo.Count == 0)
                    {
                        // The stage is reset before the callback runs, so the callback already
                        // sees UNDEFINED.
                        androidProfile.SyncStage = SyncStage.UNDEFINED;

                        if (_progress_report_func != null)
                        {
                            // Code 0x0000 with SYNC_ANDROID_SYNC_INFO marks success; the XML entry
                            // below records SUCCESS with 0.
                            _progress_report_func(androidProfile, 100,
                                SyncProgressReportAction.SYNC_ANDROID_SYNC_INFO,
                                SyncProgressReportContent.STR_CONTENT_INFO, "0x0000");
                        }

                        Log.WriteXML(androidProfile.GetName(), androidProfile.GetLastSyncTime(),
                            Status.SUCCESS, 0);
                    }
                }
            }

            // Leave current sync process completely
            androidProfile.SyncStage = SyncStage.UNDEFINED;
        }
    }
}
