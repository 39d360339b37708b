/*
 * Bridges sync progress and errors into the profile manager's report callbacks, and runs a USB
 * file sync with conflict handling for an Android profile. File-provider progress events are
 * translated into SyncEngine progress args and passed to the same handler as engine events. That
 * handler turns each event into a 0–100 percentage capped at 100, a content kind, an action and a
 * status text. The percentage depends on shared fields: ReportingProvider keeps the first provider
 * seen, and _unCurrentItems and _unTotalItems place the current item within the whole run.
 * SyncFileUSB attaches a progress handler, syncs the first folder pair, may show a conflict dialog
 * and sync again, and turns failures into an IOException whose message starts with a hex code.
 */
namespace Android
{
    using AndroidUI;
    using FileSync;
    using FileSyncUtil;
    using ManagedFTPProvider;
    using Microsoft.Synchronization;
    using Plugin;
    using ProfileInfoStoreNS;
    using SyncEngine;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Utilities;

    public partial class AndroidProfileManager : ProfileManager
    {
        /// <summary>
        /// Converts a file-provider progress event into SyncEngine terms and passes it straight to
        /// _syncEngine_SyncProgress, so file and engine progress share one reporting path. The
        /// provider name keeps a "File" prefix with the side appended, so the shared handler sees
        /// Local and Remote as different ReportingProvider values. The sync type is fixed to
        /// "File", which makes the content resolve to FILE.
        /// </summary>
        private void _syncController_ProgressChanged(object sender, ManagedNTFSProvider.SyncProgressEventArgs args)
        {
            string reportingProvider = null;

            switch (args.ReportingProvider)
            {
                case SyncProviderPosition.Local:
                    reportingProvider = "File;Local";
                    break;
                case SyncProviderPosition.Remote:
                    reportingProvider = "File;Remote";
                    break;
                default:
                    reportingProvider = "File";
                    break;
            }

            global::SyncEngine.SyncProgressStage syncEngineSyncProgreessStage = global::SyncEngine.SyncProgressStage.EnumeratingChanges;

            // Detecting and any unlisted stage fall back to EnumeratingChanges, so only Completed
            // and Reconciling change the reported action.
            switch (args.Stage)
            {
                case SessionProgressStage.Completed:
                    syncEngineSyncProgreessStage = global::SyncEngine.SyncProgressStage.Completed;
                    break;
                case SessionProgressStage.Detecting:
                    syncEngineSyncProgreessStage = global::SyncEngine.SyncProgressStage.EnumeratingChanges;
                    break;
                case SessionProgressStage.Reconciling:
                    syncEngineSyncProgreessStage = global::SyncEngine.SyncProgressStage.ReconcilingChanges;
                    break;
                default:
                    syncEngineSyncProgreessStage = global::SyncEngine.SyncProgressStage.EnumeratingChanges;
                    break;
            }

            uint completedWork = args.CompletedWork;
            uint totalWork = args.TotalWork;

            global::SyncEngine.SyncProgressEventArgs realArgs = new global::SyncEngine.SyncProgressEventArgs(reportingProvider, "File", syncEngineSyncProgreessStage, completedWork, totalWork);

            _syncEngine_SyncProgress(this, realArgs);
        }

        /// <summary>
        /// Reports overall progress for the current profile by combining this event's completed and
        /// total work with the item position fields.
        /// </summary>
        private void _syncEngine_SyncProgress(object sender, global::SyncEngine.SyncProgressEventArgs e)
        {
            AndroidProfile androidProfile = _syncProfile as AndroidProfile;

            // After the profile is cancelled, late progress events are dropped, so nothing more
            // reaches the report callback or the log.
            if (androidProfile.SyncStage == SyncStage.CANCELLED)
            {
                return;
            }

            // do the progress
            SyncProgressReportAction action = default(SyncProgressReportAction);
            SyncProgressReportContent content = default(SyncProgressReportContent);

            // report phase set here
            string text = e.ReportingProvider;

            // Matching is by substring in this order, so a SyncType containing several keywords
            // takes the first match. If none match, content keeps its default value.
            if (e.SyncType.Contains("Contacts"))
            {
                content = SyncProgressReportContent.CONTACT;
            }
            else if (e.SyncType.Contains("Calendar"))
            {
                content = SyncProgressReportContent.CALENDAR;
            }
            else if (e.SyncType.Contains("Tasks"))
            {
                content = SyncProgressReportContent.TASK;
            }
            else if (e.SyncType.Contains("File"))
            {
                content = SyncProgressReportContent.FILE;
            }

            // When PIM items were flagged as ignored and PIM progress still arrives, the flag is
            // cleared and the PIM icons are redrawn under the cleared flag.
            if (androidProfile.ProfileUI._SyncIgnoreItem == SyncIgnoreItem.SYNC_IGNORE_ITEM_CALENDER_CONTACTS_TASK)
            {
                if (content == SyncProgressReportContent.CONTACT ||
                    content == SyncProgressReportContent.CALENDAR ||
                    content == SyncProgressReportContent.TASK)
                {
                    androidProfile.ProfileUI._SyncIgnoreItem = SyncIgnoreItem.SYNC_IGNORE_ITEM_NONE;
                    this.RefreshPimSyncIcons(androidProfile);
                }
            }
            // ReportingProvider holds the first provider that reports. Events from that provider
            // fill the first half (0–50%) of this item's share and are labelled as downloading.
            // Events from any other provider fill the second half (50–100%) and are labelled as
            // uploading. Each item's share is 100/_unTotalItems, added to
            // 100*_unCurrentItems/_unTotalItems for items already done. The code divides by
            // _unTotalItems, so it expects that value to be at least 1.
            if (string.IsNullOrEmpty(ReportingProvider))
            {
                ReportingProvider = e.ReportingProvider;

                // The math is unsigned integer math. With 2 items, current item 1 and 3 of 6 done:
                // 50*3/6=25, 25/2=12, plus 100*1/2=50, giving 62. With TotalWork 0 the item counts
                // as half done: 50/2+50=75.
                if (e.TotalWork > 0)
                    this._unProgress = (uint)(50 * e.CompletedWork / e.TotalWork / _unTotalItems + (100 * _unCurrentItems) / _unTotalItems);
                else
                    this._unProgress = (uint)(50 / _unTotalItems + (100 * this._unCurrentItems) / _unTotalItems);

                if ((content == SyncProgressReportContent.CONTACT) ||
                    (content == SyncProgressReportContent.CALENDAR) ||
                    (content == SyncProgressReportContent.TASK)
                   )
                    text = e.ReportingProvider;
                else
                    text = StringTable.Google_GoogleProfileManager_SyncDownloading;
            }
            else
                if (ReportingProvider == e.ReportingProvider)
                {
                    if (e.TotalWork > 0)
                        this._unProgress = (uint)(50 * e.CompletedWork / e.TotalWork / _unTotalItems + (100 * _unCurrentItems) / _unTotalItems);
                    else
                        this._unProgress = (uint)(50 / _unTotalItems + (100 * this._unCurrentItems) / _unTotalItems);

                    if ((content == SyncProgressReportContent.CONTACT) ||
                        (content == SyncProgressReportContent.CALENDAR) ||
                        (content == SyncProgressReportContent.TASK)
                       )
                        text = e.ReportingProvider;
                    else
                        text = StringTable.Google_GoogleProfileManager_SyncDownloading;
                }
                else
                {
                    // Second half of the item. With 2 items, current item 1 and 6 of 6 done:
                    // (50+50)/2=50, plus 50, giving 100. With TotalWork 0 the item counts as fully
                    // done.
                    if (e.TotalWork > 0)
                        this._unProgress = (uint)((50 + 50 * e.CompletedWork / e.TotalWork) / _unTotalItems + (100 * _unCurrentItems) / _unTotalItems);
                    else
                        this._unProgress = (uint)(100 / _unTotalItems + (100 * this._unCurrentItems) / _unTotalItems);

                    if ((content == SyncProgressReportContent.CONTACT) ||
                        (content == SyncProgressReportContent.CALENDAR) ||
                        (content == SyncProgressReportContent.TASK)
                       )
                        text = e.ReportingProvider;
                    else
                        text = StringTable.Google_GoogleProfileManager_SyncUploading;
                }

            // Stages other than the three listed leave action at its default value.
            switch (e.Stage)
            {
                case global::SyncEngine.SyncProgressStage.EnumeratingChanges:
                    action = SyncProgressReportAction.DETECT;
                    break;
                case global::SyncEngine.SyncProgressStage.ReconcilingChanges:
                    action = SyncProgressReportAction.RECONCILE;
                    break;
                case global::SyncEngine.SyncProgressStage.Completed:
                    action = SyncProgressReportAction.COMPLETE;
                    break;
            }

            // The count suffix, such as " 3/6", is added only when both numbers are nonzero, so an
            // event with nothing completed yet shows no count.
            if (e.TotalWork != 0 && e.CompletedWork != 0)
                text = text + " " + e.CompletedWork.ToString() + "/" + e.TotalWork.ToString();

            // Caps the value at 100 before it is cast to int for the callback.
            if (_unProgress >= 100)
                _unProgress = 100;

            // The callback is optional. When it is unset, progress is only logged.
            if (_progress_report_func != null)
                _progress_report_func((Profile)_syncProfile, (int)this._unProgress, action, content, text);

            Log.WriteLog("Android", Level.INFO, "Progress: " + text);
        }

        private void _syncEngine_ConflictDetected(object sender, ConflictDetectedEventArgs e)
        {
        }

        /// <summary>
        /// Forwards profile-store errors to the error callback for the current profile, if one is
        /// registered.
        /// </summary>
        private void _profileStore_ProfileInfoStoreError(object sender, ProfileInfoErrorArgs e)
        {
            if (_error_report_func != null)
                _error_report_func((Profile)_syncProfile, e.ErrorMessage);
        }

        /// <summary>
        /// Reports an error message against the current profile. The parameter argument is not
        /// used.
        /// </summary>
        private void gErrorReport(object parameter, string error_message)
        {
            _error_report_func((Profile)_syncProfile, error_message);
        }

        /// <summary>
        /// Runs one USB file sync for the profile's first folder pair and returns true when it
        /// finishes, including after a conflict dialog. Each caught exception becomes an
        /// IOException whose message starts with a code: 0x3001 for access denied, 0x000E for
        /// aborted or cancelled, 0x3000 for other I/O and 0x0FFF for anything else. It is rethrown
        /// after the progress handler is detached.
        /// </summary>
        private bool SyncFileUSB(ref AndroidProfile androidProfile)
        {
            bool exception_by_device_full = false;

            Exception exFinalException = null;

            try
            {
                // The handler stays attached for the whole call. Each return path and the code
                // after the catch blocks remove it. Removing it with a new EventHandler works
                // because delegates compare equal by target and method.
                FileSyncEngineInstance.SyncProgress += new EventHandler(_UsbSyncProgress);

                // Only the first folder pair is synced, so SyncFolderPairs must hold at least one
                // entry.
                FileSyncEngineInstance._SourcePath = androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath;
                FileSyncEngineInstance._DestinationPath = androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath;
                FileSyncEngineInstance._DestinationDeviceGUID = androidProfile.GetGUID();

                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", SourcePath:" + FileSyncEngineInstance._SourcePath );
                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", DestinationPath:" + FileSyncEngineInstance._DestinationPath );
                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", Sync starts");

                FileSyncEngineInstance.Sync();
                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", Sync done");

                // Full storage on either side is checked after the sync and before conflicts, so
                // it ends the run even when conflicts exist.
                if (FileSyncEngineInstance.LocalProvider != null &&
                    FileSyncEngineInstance.RemoteProvider != null)
                {
                    if (FileSyncEngineInstance.LocalProvider.StorageFull ||
                        FileSyncEngineInstance.RemoteProvider.StorageFull)
                    {
                        // This flag makes the IOException catch below rethrow this exception
                        // unchanged, keeping its 0x3002 code instead of adding 0x3000.
                        exception_by_device_full = true;
                        throw new IOException("0x3002 Data stored in device is full. This profile cannot be synchronized successfully.");
                    }
                }

                if (FileSyncEngineInstance.ConflictInfo.Count == 0)
                {
                    FileSyncEngineInstance.SyncProgress -= new EventHandler(_UsbSyncProgress);

                    if (FileSyncEngineInstance.SkippedFailedItems != null)
                    {
                        if (FileSyncEngineInstance.SkippedFailedItems.Count > 0)
                        {
                            WriteSkippedFailedItemLog(FileSyncEngineInstance.SkippedFailedItems);
                        }
                    }
                    return true;
                }
                else
                {
                    // A cancel during the sync skips the dialog. The SyncAbortedException is
                    // caught below and rethrown as an IOException with code 0x000E.
                    if (androidProfile.SyncStage == SyncStage.CANCELLED)
                    {
                        throw new Microsoft.Synchronization.SyncAbortedException("Cancelled by user");
                    }

                    // The dialog receives the conflict list and the SaveActions collection, with
                    // the profile's default action converted by ConvertToFileResolution.
                    _ConflictResolutionDlg = new ConflictResolution(
                                        FileSyncEngineInstance.ConflictInfo,
                                        FileSyncEngineInstance.SaveActions,
                                        androidProfile.GetName(),
                                        ConvertToFileResolution(androidProfile.ProfileUI.DefaultAction),
                                        false);

                    // Errors from the dialog are swallowed, so the SaveActions check below still
                    // runs.
                    try
                    {
                        _ConflictResolutionDlg.ShowDialog();
                    }
                    catch
                    {
                    }

                    // An empty SaveActions after the dialog counts as success without a second
                    // sync.
                    if (FileSyncEngineInstance.SaveActions.Count == 0)
                    {
                        FileSyncEngineInstance.SyncProgress -= new EventHandler(_UsbSyncProgress);

                        if (FileSyncEngineInstance.SkippedFailedItems != null)
                        {
                            if (FileSyncEngineInstance.SkippedFailedItems.Count > 0)
                            {
                                WriteSkippedFailedItemLog(FileSyncEngineInstance.SkippedFailedItems);
                            }
                        }
                        return true;    //Nothing to resolve, no changes
                    }
                    else
                    {
                        // The paths are set again before a second Sync on the same folder pair.
                        FileSyncEngineInstance._SourcePath = androidProfile.ProfileUI.SyncFolderPairs[0].SourcePath;
                        FileSyncEngineInstance._DestinationPath = androidProfile.ProfileUI.SyncFolderPairs[0].DestinationPath;

                        FileSyncEngineInstance.Sync();

                        FileSyncEngineInstance.SyncProgress -= new EventHandler(_UsbSyncProgress);

                        if (FileSyncEngineInstance.SkippedFailedItems != null)
                        {
                            if (FileSyncEngineInstance.SkippedFailedItems.Count > 0)
                            {
                                WriteSkippedFailedItemLog(FileSyncEngineInstance.SkippedFailedItems);
                            }
                        }
                        return true;
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message);
                exFinalException = new IOException("0x3001 " + ex.Message, ex);
            }
            catch (ThreadAbortException ex)
            {
                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message);
                exFinalException = new IOException("0x000E " + ex.Message, ex);
            }
            catch (Microsoft.Synchronization.SyncAbortedException ex)
            {
                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message);
                exFinalException = new IOException("0x000E " + ex.Message, ex);
            }
            catch (IOException ex)
            {
                // Only the device-full exception thrown above passes through unchanged. Any other
                // IOException gets the 0x3000 prefix.
                if (exception_by_device_full == true)
                    exFinalException = ex;
                else
                    exFinalException = new IOException("0x3000 " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                Log.WriteLog("Android", Level.INFO, MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message);
                exFinalException = new IOException("0x0FFF " + ex.Message, ex);
            }

            // Reached only after an exception was caught. The handler is detached before
            // rethrowing, so a later call that attaches it again does not receive each progress
            // event twice.
            FileSyncEngineInstance.SyncProgress -= new EventHandler(_UsbSyncProgress);

            if (exFinalException != null)
            {
                throw exFinalException;
            }
            return false;
        }
    }
}
