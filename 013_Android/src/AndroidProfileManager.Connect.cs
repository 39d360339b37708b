/*
 * Connects an Android profile's peer, runs the init-sync handshake and then starts the sync,
 * reporting any failure as a hex error code. For USB or ADB, thConnect runs the whole handshake
 * itself through blocking UsbPeer calls and then calls thSync on the same thread. For WiFi,
 * thConnectWiFi only asks the ADDP peer manager to connect. The replies then arrive in
 * _peerManager_InitSyncDone, which calls _peerManager_InitNextStage to send one request per
 * requested content type, ending with FINISH, and then starts thSync on a new background STA
 * thread. Both paths keep progress in androidProfile.SyncStage, count the requested items in
 * _unTotalItems, and on failure send the same code to _progress_report_func as a string and to
 * Log.WriteXML as a number before setting the stage back to UNDEFINED.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using ADDP;
using FileSync;
using FileSyncUtil;
using Plugin;
using SyncCapability;
using SyncEngine;
using USBAndroid;
using Utilities;
using PIMSync;
using SkipItemInfo = SyncEngine.SkipItemInfo;

namespace Android
{
    public partial class AndroidProfileManager : ProfileManager
    {
        /// <summary>
        /// Sends the next WiFi init-sync request. The current SyncStage names the last step
        /// finished, and skipped content types fall through to later cases by goto case. The stage
        /// is set to the new step before InitSync is called, so the reply handler sees which
        /// request it answers. For example, from CONNECT with contacts off and calendar on, the
        /// code jumps to INIT_PIM_CONTACTS, sets INIT_PIM_CALENDAR and sends
        /// MS_OUTLOOK_APPOINTMENT.
        /// </summary>
        private bool _peerManager_InitNextStage(AndroidProfile androidProfile)
        {
            ADDPPeerManager peerManager = ADDPPeerManager.GetInstance();
            // Without a manager no request can be sent, so the stage is left as it is and false
            // tells the caller to report a failure.
            if (null == peerManager)
            {
                return false;
            }

            switch (androidProfile.SyncStage)
            {
                case SyncStage.CONNECT:
                    // The PIM content types need both the ignore setting unset and their own
                    // request flag. The data-folder step further down checks only the request
                    // flags.
                    if ((AndroidUI.SyncIgnoreItem.SYNC_IGNORE_ITEM != androidProfile.ProfileUI._SyncIgnoreItem) && androidProfile.ProfileUI.SyncContactsRequest)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", init sync: " + ADDPInitSyncContentType.MS_OUTLOOK_CONTACT.ToString("G"));
                        androidProfile.SyncStage = SyncStage.INIT_PIM_CONTACTS;
                        peerManager.InitSync(androidProfile.AddpPeer, ADDPInitSyncContentType.MS_OUTLOOK_CONTACT);
                    }
                    else
                    {
                        // Contacts are not requested, so this falls into the next case and tries
                        // calendar without waiting for a reply.
                        goto case SyncStage.INIT_PIM_CONTACTS;
                    }
                    break;
                case SyncStage.INIT_PIM_CONTACTS:
                    if ((AndroidUI.SyncIgnoreItem.SYNC_IGNORE_ITEM != androidProfile.ProfileUI._SyncIgnoreItem) && androidProfile.ProfileUI.SyncCalendarRequest)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", init sync: " + ADDPInitSyncContentType.MS_OUTLOOK_APPOINTMENT.ToString("G"));
                        androidProfile.SyncStage = SyncStage.INIT_PIM_CALENDAR;
                        peerManager.InitSync(androidProfile.AddpPeer, ADDPInitSyncContentType.MS_OUTLOOK_APPOINTMENT);
                    }
                    else
                    {
                        goto case SyncStage.INIT_PIM_CALENDAR;
                    }
                    break;
                case SyncStage.INIT_PIM_CALENDAR:
                    if ((AndroidUI.SyncIgnoreItem.SYNC_IGNORE_ITEM != androidProfile.ProfileUI._SyncIgnoreItem) && androidProfile.ProfileUI.SyncTasksRequest)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", init sync: " + ADDPInitSyncContentType.MS_OUTLOOK_TASK.ToString("G"));
                        androidProfile.SyncStage = SyncStage.INIT_PIM_TASKS;
                        peerManager.InitSync(androidProfile.AddpPeer, ADDPInitSyncContentType.MS_OUTLOOK_TASK);
                    }
                    else
                    {
                        goto case SyncStage.INIT_PIM_TASKS;
                    }
                    break;
                case SyncStage.INIT_PIM_TASKS:
                    // A single SYNC_DATA_FOLDERS request covers both file sync and camera backup,
                    // so either flag is enough.
                    if (androidProfile.ProfileUI.SyncFileRequest || androidProfile.ProfileUI.BackupCameraFileRequest)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", init sync: " + ADDPInitSyncContentType.SYNC_DATA_FOLDERS.ToString("G"));
                        androidProfile.SyncStage = SyncStage.INIT_DATA;
                        peerManager.InitSync(androidProfile.AddpPeer, ADDPInitSyncContentType.SYNC_DATA_FOLDERS);
                    }
                    else
                    {                        
                        goto case SyncStage.INIT_DATA;
                    }
                    break;
                // Every chain of fall-throughs from CONNECT ends here, so once the manager exists
                // a FINISH request is always sent at the latest.
                case SyncStage.INIT_DATA:
                    Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", init sync: " + ADDPInitSyncContentType.FINISH.ToString("G"));
                    androidProfile.SyncStage = SyncStage.INIT_FINISH;
                    peerManager.InitSync(androidProfile.AddpPeer, ADDPInitSyncContentType.FINISH);
                    break;
                // Nothing is left to send after FINISH. The false result makes the caller treat it
                // as no further request.
                case SyncStage.INIT_FINISH:
                    return false;
                default:
                    return false;
            }

            // True means one request is outstanding and the caller must return and wait for the
            // next InitSyncDone event.
            return true;
        }

        /// <summary>
        /// Handles every InitSyncDone event for the profile in _syncProfile. The event args are
        /// cast straight to ADDPInitSyncEventArgs, so any other type throws. Each branch either
        /// returns after sending a request, reporting or starting the sync, or it breaks out to the
        /// shared failure report at the end of the method.
        /// </summary>
        private void _peerManager_InitSyncDone(object sender, EventArgs e)
        {
            ADDPInitSyncEventArgs initSyncEventArgs = (ADDPInitSyncEventArgs)e;
            AndroidProfile androidProfile = _syncProfile as AndroidProfile;

            // Holds the hex error code string for the final report. If it is still empty at the
            // end, the generic code 0x0FFF is used.
            String ReportingProvider = string.Empty;

            switch (initSyncEventArgs.InitSyncType)
            {
                // BEGIN is the reply to the Connect request sent by thConnectWiFi.
                case ADDPInitSyncType.BEGIN:
                    if (ADDPInitSyncStatus.SUCCESS == initSyncEventArgs.InitSyncStatus)
                    {
                        ADDPPeerManager peerManager = ADDPPeerManager.GetInstance();
                        // A null manager or peer only breaks out of the switch, so the shared
                        // failure report at the end sends 0x0FFF.
                        if (null == peerManager)
                        {
                            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", peer manager is null");
                            break;
                        }
                        if (null == androidProfile.AddpPeer)
                        {
                            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", peer is null");
                            break;
                        }

                        // A profile already set to INIT_BUSY turns the connection away by sending
                        // INIT_SYNC_BUSY. A later success reply in this state is handled in the
                        // MS_OUTLOOK_CONTACT branch, which sends FINISH.
                        if (SyncStage.INIT_BUSY == androidProfile.SyncStage)
                        {
                            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", send Init Sync BUSY");
                            peerManager.InitSync(androidProfile.AddpPeer, ADDPInitSyncContentType.INIT_SYNC_BUSY);
                            return;
                        }

                        // The flags are read once here. _unTotalItems is incremented and never
                        // assigned, so it depends on thSync's cancel path, or on code elsewhere,
                        // to reset it between runs.
                        bool bContact = androidProfile.ProfileUI.SyncContactsRequest;
                        bool bCalendar = androidProfile.ProfileUI.SyncCalendarRequest;
                        bool bTask = androidProfile.ProfileUI.SyncTasksRequest;
                        bool bFile = androidProfile.ProfileUI.SyncFileRequest;
                        bool bCamera = androidProfile.ProfileUI.BackupCameraFileRequest;
                        if (bContact) _unTotalItems++;
                        if (bCalendar) _unTotalItems++;
                        if (bTask) _unTotalItems++;
                        if (bFile) _unTotalItems++;
                        if (bCamera) _unTotalItems++;
                        // Setting CONNECT makes _peerManager_InitNextStage start with the contacts
                        // check.
                        androidProfile.SyncStage = SyncStage.CONNECT;
                        // A false result means the manager was null. The code then falls through
                        // to the shared failure report.
                        if (_peerManager_InitNextStage(androidProfile))
                            return;
                    }
                    else    //update sync time and result to ui
                    {
                        // BEGIN failed. This branch does its own reporting and returns, so the
                        // shared report at the end of the method is skipped.
                        androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;

                        switch (initSyncEventArgs.InitSyncStatus)
                        {
                            case ADDPInitSyncStatus.BUSY:
                                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", CONNECT FAILED (BUSY)");
                                // Progress is reported as 100 with ProfileSyncStopped. The same
                                // code is sent to the callback as a string and to WriteXML as a
                                // number.
                                if (null != _progress_report_func) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, "0x6000");
                                Log.WriteXML(androidProfile.GetName(),
                                             androidProfile.GetLastSyncTime(),
                                             Status.ERROR,
                                             0x6000);
                                break;
                            case ADDPInitSyncStatus.UNPAIR:
                                // Deleting the profile runs on a BackgroundWorker with the profile
                                // as its argument, so this event handler is not blocked by the
                                // deletion.
                                BackgroundWorker unpairWorker = new BackgroundWorker();
                                unpairWorker.WorkerSupportsCancellation = false;
                                unpairWorker.DoWork += backgroundWorker_DoWorkDeleteEntireProfile;
                                unpairWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompletedDeleteEntireProfile;
                                unpairWorker.RunWorkerAsync(androidProfile);
                                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", Receive Connect Unpair");

                                if (null != _progress_report_func) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, "0x2002");
                                Log.WriteXML(androidProfile.GetName(),
                                             androidProfile.GetLastSyncTime(),
                                             Status.ERROR,
                                             0x2002);
                                break;
                            default:
                                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", CONNECT FAILED");
                                if (null != _progress_report_func) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, "0x1000");
                                Log.WriteXML(androidProfile.GetName(),
                                             androidProfile.GetLastSyncTime(),
                                             Status.ERROR,
                                             0x1000);
                                break;
                        }

                        // The handshake ends here, so the stage is reset and the handler
                        // unsubscribes itself from later events.
                        androidProfile.SyncStage = SyncStage.UNDEFINED;

                        ADDPPeerManager peerManager = ADDPPeerManager.GetInstance();
                        if(null == peerManager)
                        {
                            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", peer manager is null");
                            return;
                        }
                        peerManager.InitSyncDone -= _peerManager_InitSyncDone;
                        return;
                    }
                    break;
                // All replies after BEGIN are handled in this case, and it chooses the action by
                // SyncStage rather than by the reply type.
                case ADDPInitSyncType.MS_OUTLOOK_CONTACT:
                    if (ADDPInitSyncStatus.SUCCESS == initSyncEventArgs.InitSyncStatus)
                    {
                        if (SyncStage.INIT_BUSY == androidProfile.SyncStage)
                        {
                            ADDPPeerManager peerManager = ADDPPeerManager.GetInstance();
                            if (null == peerManager)
                            {
                                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", (INIT_BUSY), failed to send Init Sync FINISH since peer manager is null");
                                return;
                            }

                            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", (INIT_BUSY), send Init Sync FINISH");
                            // The busy exchange ends with FINISH. The next success reply, seen in
                            // INIT_BUSY_FINISH, removes the handler and resets the stage without
                            // reporting anything.
                            androidProfile.SyncStage = SyncStage.INIT_BUSY_FINISH;
                            peerManager.InitSync(androidProfile.AddpPeer, ADDPInitSyncContentType.FINISH);
                            return;
                        }
                        else if (SyncStage.INIT_BUSY_FINISH == androidProfile.SyncStage)
                        {
                            ADDPPeerManager peerManager = ADDPPeerManager.GetInstance();
                            if (null == peerManager)
                            {
                                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", (INIT_BUSY_FINISH), peer manager is null");
                            }
                            else
                            {
                                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", (INIT_BUSY_FINISH), remove event handler");
                                peerManager.InitSyncDone -= _peerManager_InitSyncDone;
                            }

                            androidProfile.SyncStage = SyncStage.UNDEFINED;
                            return;
                        }
                        else if (androidProfile.SyncStage == SyncStage.INIT_PIM_CONTACTS)
                        {
                            // The request for this stage succeeded, so the next one is sent. If no
                            // request could be sent, the code falls through to the unsubscribe
                            // after this chain and then to the shared failure report.
                            if (_peerManager_InitNextStage(androidProfile))
                                return;
                        }
                        else if (androidProfile.SyncStage == SyncStage.INIT_PIM_CALENDAR)
                        {
                            if (_peerManager_InitNextStage(androidProfile))
                                return;
                        }
                        else if (androidProfile.SyncStage == SyncStage.INIT_PIM_TASKS)
                        {
                            if (_peerManager_InitNextStage(androidProfile))
                                return;
                        }
                        else if (androidProfile.SyncStage == SyncStage.INIT_DATA)
                        {
                            if (_peerManager_InitNextStage(androidProfile))
                                return;
                        }
                        else if (androidProfile.SyncStage == SyncStage.INIT_FINISH)
                        {
                            // FINISH was accepted, so no more handshake events are expected. The
                            // handler unsubscribes before the sync starts.
                            ADDPPeerManager peerManager = ADDPPeerManager.GetInstance();
                            if (null == peerManager)
                            {
                                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", peer manager is null");
                            }
                            else
                            {
                                peerManager.InitSyncDone -= _peerManager_InitSyncDone;
                            }

                            // No content type was requested, so the profile stops with code 0x0010
                            // and progress 0 instead of starting a sync.
                            if (0 == _unTotalItems)
                            {
                                androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                                if (null != _progress_report_func) _progress_report_func(androidProfile, 0, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, "0x0010");
                                Log.WriteXML(androidProfile.GetName(),
                                             androidProfile.GetLastSyncTime(),
                                             Status.ERROR,
                                             0x0010);
                                androidProfile.SyncStage = SyncStage.UNDEFINED;
                                return;
                            }
                            else
                            {
                                if (SyncStage.CANCELLED == androidProfile.SyncStage)
                                {
                                    androidProfile.SyncStage = SyncStage.UNDEFINED;
                                    return;
                                }

                                //Thread for sync
                                androidProfile.SyncStage = SyncStage.SYNCING;
                                // TrySetApartmentState must be called before Start. If it fails,
                                // the thread is never started or stored, and the code falls
                                // through to the unsubscribe and the shared 0x0FFF report.
                                Thread syncThread = new Thread(thSync);
                                syncThread.IsBackground = true;
                                if (false == syncThread.TrySetApartmentState(ApartmentState.STA))
                                {
                                    Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", failed to run thSync as STA");
                                }
                                else
                                {
                                    // The started thread is kept in _syncThread.
                                    _syncThread = syncThread;
                                    syncThread.Start();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", INITSYNC SUCCESS with invalid stage");
                        }

                        // This point is reached on an unexpected stage, on a failed next-stage
                        // send, or on an STA failure. Each of these ends with the shared failure
                        // report below.
                        if (null != ADDPPeerManager.GetInstance())
                            ADDPPeerManager.GetInstance().InitSyncDone -= _peerManager_InitSyncDone;
                        
                    }
                    else
                    {
                        // A step failed. The stage that was being initialised chooses the error
                        // code.
                        Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", init sync faild: " + androidProfile.SyncStage.ToString("F"));

                        switch (androidProfile.SyncStage)
                        {
                            // Calendar gives 0x6012 only for ITEM_EMPTY. Any other calendar error
                            // jumps to the contacts case and gives 0x1001.
                            case SyncStage.INIT_PIM_CALENDAR:
                                if (initSyncEventArgs.ErrorCode != (int)ADDPErrorCode.ITEM_EMPTY) 
                                    goto case SyncStage.INIT_PIM_CONTACTS;
                                ReportingProvider = "0x6012";
                                break;
                            case SyncStage.INIT_PIM_CONTACTS:
                            case SyncStage.INIT_PIM_TASKS:
                                ReportingProvider = "0x1001";
                                break;
                            // Data-folder errors map PERMISSION_DENIED to 0x6009, NO_FREE_SPACE to
                            // 0x6010 and READ_ONLY to 0x6011, and anything else to 0x1002. Stages
                            // not listed here leave the code empty, so 0x0FFF is used.
                            case SyncStage.INIT_DATA:
                                if (initSyncEventArgs.ErrorCode == (int)ADDPErrorCode.PERMISSION_DENIED)
                                {
                                    ReportingProvider = "0x6009";
                                }
                                else if (initSyncEventArgs.ErrorCode == (int)ADDPErrorCode.NO_FREE_SPACE)
                                {
                                    ReportingProvider = "0x6010";
                                }
                                else if (initSyncEventArgs.ErrorCode == (int)ADDPErrorCode.READ_ONLY)
                                {
                                    ReportingProvider = "0x6011";
                                }
                                else
                                {
                                    ReportingProvider = "0x1002";
                                }
                                break;
                        }

                        // Send Finish with Failed
                        if (null != ADDPPeerManager.GetInstance())
                        {
                            // The handler is removed before FINISH_FAILED is sent, so any reply to
                            // that request is not processed here.
                            ADDPPeerManager.GetInstance().InitSyncDone -= _peerManager_InitSyncDone;
                            ADDPPeerManager.GetInstance().InitSync(androidProfile.AddpPeer, ADDPInitSyncContentType.FINISH_FAILED);
                        }                        
                    }
                    break;
                default:
                    Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", invalid sync type");
                    break;
            }

            // This is the shared failure report for every path above that did not return. A
            // cancelled stage overrides any more specific code.
            if(androidProfile.SyncStage == SyncStage.CANCELLED)
            {
                ReportingProvider = "0x000E";
            }
            else if(String.IsNullOrEmpty(ReportingProvider))
            {
                ReportingProvider = "0x0FFF";    //default error code, only for easy debugging 
            }

            androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
            if (null != _progress_report_func) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, ReportingProvider);
            // Convert.ToInt32 with base 16 accepts the "0x" prefix, so "0x6012" becomes 24594,
            // matching the string sent to the progress callback.
            Log.WriteXML(androidProfile.GetName(),
                         androidProfile.GetLastSyncTime(),
                         Status.ERROR,
                         Convert.ToInt32(ReportingProvider,16));
            androidProfile.SyncStage = SyncStage.UNDEFINED;
        }

        /// <summary>
        /// Starts the connection according to the profile's connection type. USB and ADB run the
        /// full handshake and the sync on this thread, WiFi only sends a connect request, and any
        /// other connection type does nothing.
        /// </summary>
        private void thConnect()
        {
            AndroidProfile androidProfile = _syncProfile as AndroidProfile;

            if (Connection.USB == androidProfile.SyncConnection ||
                Connection.ADB == androidProfile.SyncConnection)
            {
                // The manager is used only for its GUID. If it or UsbPeer is null, the
                // NullReferenceException is raised inside the try below and mapped to an error
                // code there.
                USBPeerManager usbPeerManager = USBPeerManager.GetInstance();

                //get the item that need to sync for sync progress report
                if (androidProfile.ProfileUI.SyncContactsRequest) _unTotalItems++;
                if (androidProfile.ProfileUI.SyncCalendarRequest) _unTotalItems++;
                if (androidProfile.ProfileUI.SyncTasksRequest) _unTotalItems++;
                if (androidProfile.ProfileUI.SyncFileRequest) _unTotalItems++;
                if (androidProfile.ProfileUI.BackupCameraFileRequest) _unTotalItems++;

                try
                {
                    Int32 nErrorCode = 0;
                    String guid = usbPeerManager.GUID;

                    //Connect
                    Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", usb Connect request");
                    // Connect failure codes map 1 to 0x6000 and 2 to 0x2002, which also starts
                    // deletion of the profile, and anything else to 0x1000. A cancelled stage
                    // overrides all of these with 0x000E.
                    if (false == androidProfile.UsbPeer.Connect(guid, ref nErrorCode))
                    {
                        if (SyncStage.CANCELLED == androidProfile.SyncStage)
                            nErrorCode = 0x000E;
                        else if (nErrorCode == 1)
                            nErrorCode = 0x6000;    //UNKNOWN Error
                        else if (nErrorCode == 2)
                        {
                            nErrorCode = 0x2002;    //remove pair

                            BackgroundWorker unpairWorker = new BackgroundWorker();
                            unpairWorker.WorkerSupportsCancellation = false;
                            unpairWorker.DoWork += backgroundWorker_DoWorkDeleteEntireProfile;
                            unpairWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompletedDeleteEntireProfile;
                            unpairWorker.RunWorkerAsync(androidProfile);
                        }
                        else
                            nErrorCode = 0x1000;    //NO Connection                    

                        androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;

                        // The code is formatted as four upper-case hex digits, for example 14
                        // becomes "0x000E" and 0x2002 stays "0x2002".
                        if (null != _progress_report_func) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, String.Format("0x{0:X4}", nErrorCode));
                        Log.WriteXML(androidProfile.GetName(),
                                     androidProfile.GetLastSyncTime(),
                                     Status.ERROR,
                                     nErrorCode);
                        androidProfile.SyncStage = SyncStage.UNDEFINED;

                        return;
                    }
                    // From here nErrorCode works as a sticky failure flag. Each later step runs
                    // only while it is zero, and the stage advances only after a success, so the
                    // stage records the last step that completed.
                    androidProfile.SyncStage = SyncStage.CONNECT;
                    nErrorCode = 0;

                    // Receives the device's error code from each InitSync call and is overwritten
                    // by every call. Only the calendar and data-folder steps read it.
                    int nErrorCodeForInit = 0;

                    //Init Sync for Contacts
                    if (nErrorCode == 0 && //No Error
                        (AndroidUI.SyncIgnoreItem.SYNC_IGNORE_ITEM != androidProfile.ProfileUI._SyncIgnoreItem) && 
                        androidProfile.ProfileUI.SyncContactsRequest)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", usb init sync: " + ADDPInitSyncContentType.MS_OUTLOOK_CONTACT.ToString("G"));
                        if (false == androidProfile.UsbPeer.InitSync(guid, (int)ADDPInitSyncContentType.MS_OUTLOOK_CONTACT, ref nErrorCodeForInit))
                        {
                            if (SyncStage.CANCELLED == androidProfile.SyncStage)
                                nErrorCode = 0x000E;
                            else
                                nErrorCode = 0x1001;    //Contact Sync Failed
                        }
                    }
                    // The stage advances even when contacts were skipped, so skipped and completed
                    // steps look the same in SyncStage.
                    if (0 == nErrorCode)
                        androidProfile.SyncStage = SyncStage.INIT_PIM_CONTACTS;

                    //Init Sync for Calendar
                    if (nErrorCode == 0 && //No Error
                        (AndroidUI.SyncIgnoreItem.SYNC_IGNORE_ITEM != androidProfile.ProfileUI._SyncIgnoreItem) &&
                        androidProfile.ProfileUI.SyncCalendarRequest)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", usb init sync: " + ADDPInitSyncContentType.MS_OUTLOOK_APPOINTMENT.ToString("G"));
                        if (false == androidProfile.UsbPeer.InitSync(guid, (int)ADDPInitSyncContentType.MS_OUTLOOK_APPOINTMENT, ref nErrorCodeForInit))
                        {
                            if (SyncStage.CANCELLED == androidProfile.SyncStage)
                                nErrorCode = 0x000E;
                            else if (nErrorCodeForInit == (int)ADDPErrorCode.ITEM_EMPTY)
                                nErrorCode = 0x6012;    //Calendar Sync Fail: Incomparible Default Calendar Error Code
                            else
                                nErrorCode = 0x1001;    //Calendar Sync Failed
                        }
                    }
                    if (0 == nErrorCode)
                        androidProfile.SyncStage = SyncStage.INIT_PIM_CALENDAR;

                    //Init Sync for Tasks
                    if (nErrorCode == 0 && //No Error
                        (AndroidUI.SyncIgnoreItem.SYNC_IGNORE_ITEM != androidProfile.ProfileUI._SyncIgnoreItem) &&
                        androidProfile.ProfileUI.SyncTasksRequest)
                    {
                        Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", usb init sync: " + ADDPInitSyncContentType.MS_OUTLOOK_TASK.ToString("G"));
                        if (false == androidProfile.UsbPeer.InitSync(guid, (int)ADDPInitSyncContentType.MS_OUTLOOK_TASK, ref nErrorCodeForInit))
                        {
                            if (SyncStage.CANCELLED == androidProfile.SyncStage)
                                nErrorCode = 0x000E;
                            else
                                nErrorCode = 0x1001;    //Tasks Sync Failed
                        }
                    }
                    if (0 == nErrorCode)
                        androidProfile.SyncStage = SyncStage.INIT_PIM_TASKS;

                    //Init Sync for Files
                    if (nErrorCode == 0)//No Error
                    {
                        if (androidProfile.ProfileUI.SyncFileRequest ||
                            androidProfile.ProfileUI.BackupCameraFileRequest)
                        {
                            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", usb init sync: " + ADDPInitSyncContentType.SYNC_DATA_FOLDERS.ToString("G"));
                            // The flag is cleared before each data-folder request.
                            _bAlreadySentFileUSBFinish = false;
                            if (false == androidProfile.UsbPeer.InitSync(guid, (int)ADDPInitSyncContentType.SYNC_DATA_FOLDERS, ref nErrorCodeForInit))
                            {
                                // Each branch gives 0x000E when the stage is CANCELLED and
                                // otherwise its own code, the same mapping as the WiFi handler.
                                switch (nErrorCodeForInit)
                                {
                                    case (int)ADDPErrorCode.PERMISSION_DENIED:
                                        if (SyncStage.CANCELLED == androidProfile.SyncStage)
                                            nErrorCode = 0x000E;
                                        else
                                            nErrorCode = 0x6009;    //Permission Denied
                                        break;
                                    case (int)ADDPErrorCode.NO_FREE_SPACE:
                                        if (SyncStage.CANCELLED == androidProfile.SyncStage)
                                            nErrorCode = 0x000E;
                                        else
                                            nErrorCode = 0x6010;    //No Free Space
                                        break;
                                    case (int)ADDPErrorCode.READ_ONLY:
                                        if (SyncStage.CANCELLED == androidProfile.SyncStage)
                                            nErrorCode = 0x000E;
                                        else
                                            nErrorCode = 0x6011;    //Read Only
                                        break;
                                    default:
                                        if (SyncStage.CANCELLED == androidProfile.SyncStage)
                                            nErrorCode = 0x000E;
                                        else
                                            nErrorCode = 0x1002;    //File Folders Sync Failed
                                        break;
                                }
                            }
                        }
                    }
                    if (0 == nErrorCode)
                        androidProfile.SyncStage = SyncStage.INIT_DATA;

                    //Init Finish for All
                    if (nErrorCode == 0) //No Error
                    {
                        Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", usb init sync: " + ADDPInitSyncContentType.FINISH.ToString("G"));
                        // A successful FINISH moves the stage to INIT_FINISH. A failed FINISH
                        // reports 0x0FFF, or 0x000E when cancelled, and returns without syncing.
                        if (false == androidProfile.UsbPeer.InitSync(guid, (int)ADDPInitSyncContentType.FINISH, ref nErrorCodeForInit))
                        {
                            if (SyncStage.CANCELLED == androidProfile.SyncStage)
                                nErrorCode = 0x000E;
                            else
                                nErrorCode = 0x0FFF;    //Error
                            androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;

                            if (null != _progress_report_func) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, String.Format("0x{0:X4}", nErrorCode));
                            Log.WriteXML(androidProfile.GetName(),
                                         androidProfile.GetLastSyncTime(),
                                         Status.ERROR,
                                         nErrorCode);
                            androidProfile.SyncStage = SyncStage.UNDEFINED;
                            return;
                        }
                        else
                        {
                            androidProfile.SyncStage = SyncStage.INIT_FINISH;
                        }
                    }
                    else
                    {
                        // An earlier step failed, so the device is sent FINISH_FAILED. The result
                        // of that call is only logged, and the code reported is still the earlier
                        // nErrorCode.
                        if (false == androidProfile.UsbPeer.InitSync(guid, (int)ADDPInitSyncContentType.FINISH_FAILED, ref nErrorCodeForInit))
                        {
                            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", usb init sync failed: " + ADDPInitSyncContentType.FINISH_FAILED.ToString("G"));
                        }
                        else
                        {
                            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", usb init sync succeed: " + ADDPInitSyncContentType.FINISH_FAILED.ToString("G"));
                        }

                        androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                        if (null != _progress_report_func) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, String.Format("0x{0:X4}", nErrorCode));
                        Log.WriteXML(androidProfile.GetName(),
                                     androidProfile.GetLastSyncTime(),
                                     Status.ERROR,
                                     nErrorCode);
                        androidProfile.SyncStage = SyncStage.UNDEFINED;

                        return;
                    }
                }
                catch (NullReferenceException)
                {
                    {
                        // Only NullReferenceException is caught. A null UsbPeer gives 0x0003, a
                        // cancelled stage gives 0x000E, and anything else gives 0x0FFF.
                        Int32 nErrorCode;
                        if (SyncStage.CANCELLED == androidProfile.SyncStage)
                            nErrorCode = 0x000E;
                        else if (null == androidProfile.UsbPeer)
                            nErrorCode = 0x0003;
                        else
                            nErrorCode = 0x0FFF;    //Error

                        androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                        if (null != _progress_report_func) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, String.Format("0x{0:X4}", nErrorCode));
                        Log.WriteXML(androidProfile.GetName(),
                                     androidProfile.GetLastSyncTime(),
                                     Status.ERROR,
                                     nErrorCode);
                        androidProfile.SyncStage = SyncStage.UNDEFINED;
                        return;
                    }
                }
                
                // This point is reached only after a successful FINISH. With no requested items
                // the profile stops with 0x0010 and progress 0, as on the WiFi path.
                if (0 == _unTotalItems)
                {
                    androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                    if (null != _progress_report_func) _progress_report_func(androidProfile, 0, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, "0x0010");
                    Log.WriteXML(androidProfile.GetName(),
                                 androidProfile.GetLastSyncTime(),
                                 Status.ERROR,
                                 0x0010);
                    androidProfile.SyncStage = SyncStage.UNDEFINED;
                    return;
                }

                //Thread for sync
                androidProfile.SyncStage = SyncStage.SYNCING;
                // The USB path does not start a new thread. It records the current thread as
                // _syncThread and runs thSync directly.
                _syncThread = Thread.CurrentThread;
                thSync();
                return;
            }
            else if (Connection.WiFi == androidProfile.SyncConnection)
                thConnectWiFi();
        }

        /// <summary>
        /// Sends only the Connect request. The rest of the WiFi handshake continues in
        /// _peerManager_InitSyncDone when the BEGIN reply arrives. A null peer or manager is only
        /// logged, with no progress report and no change to the stage.
        /// </summary>
        private void thConnectWiFi()
        {
            AndroidProfile androidProfile = _syncProfile as AndroidProfile;

            if (null == androidProfile.AddpPeer)
            {
                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", addp peer is null");
                return;
            }

            ADDPPeerManager peerManager = ADDPPeerManager.GetInstance();
            if (null == peerManager)
            {
                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", peer manager is null");
                return;
            }

            Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", Connect request");
            peerManager.Connect(androidProfile.AddpPeer);
        }

        /// <summary>
        /// Runs PIM sync, then file sync, camera backup and the done step in that order, and then
        /// reports any skipped items. Thread aborts are turned into a cancel report here.
        /// </summary>
        private void thSync()
        {
            try
            {
                if (0 == _unTotalItems)
                {
                    return;
                }

                // _bDoingPimSync is true only while thSyncPIM runs.
                _bDoingPimSync = true;
                thSyncPIM();
                _bDoingPimSync = false;

                // _unTotalItems is read again after thSyncPIM, so a zero left by that step ends
                // the run before any file work.
                if (0 == _unTotalItems)
                    return;

                thSyncFile();            
                thBackupCameraFile();

                thSyncDone();

                // Skipped items produce one summary record with code 22 and a new Guid, and each
                // item gets a detail record linked by that Guid. The detail text is looked up by a
                // resource key, for example ErrorCode 0x6009 gives "Error_0x6009". A missing
                // resource yields null.
                if(_lstSkippedItemInfo.Count > 0)
                {
                    Guid guid = Guid.NewGuid();
                    Log.WriteXML(_syncProfile.GetName(), _syncProfile.GetLastSyncTime(), Status.PROCESS_COMPLETED_WITH_SKIPPED_ITEM, 22, guid);
                    foreach(SkipItemInfo itemInfo in _lstSkippedItemInfo)
                    {
                        string strErrorCode = string.Format("Error_0x{0:X4}", itemInfo.ErrorCode);
                        Log.WriteDetailXML(guid, itemInfo.Info, ErrorCodes.ResourceManager.GetObject(strErrorCode) as string);
                    }
                    if (null != _progress_report_func) _progress_report_func(_syncProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, "0x0016");
                }

                // The engine instances are cleared only when the sync completes normally.
                FileSyncEngineInstance = null;
                FtpSyncEngineInstance = null;
            }
            catch (ThreadAbortException e)
            {
                Log.WriteLog("Android", Level.INFO, MethodInfo.GetCurrentMethod().Name + ", ThreadAbortException: " + e.Message + "\r\nStackTrace: " + e.StackTrace
                    + "\r\nInnerException: " + (e.InnerException == null ? "NONE" : e.InnerException.Message) + "\r\nInnerStackTrace: " + (e.InnerException == null ? "NONE" : e.InnerException.StackTrace));

                // The default code is 0x000E. A power-suspend cancel changes it to 0x000A.
                String strErrorCode = "0x000E";

                if (_SyncCanceller == SyncCanceller.CancelByPowerSuspend)
                {
                    strErrorCode = "0x000A";
                }
                else if (_SyncCanceller == SyncCanceller.CancelByConnectionDisconnect)
                {
                    strErrorCode = "0x000E";
                }

                #region [Handle sync cancel]

                AndroidProfile androidProfile = _syncProfile as AndroidProfile;
                androidProfile.ProfileUI.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                // The error callback is called first, then the progress callback with Cancel
                // content and the same code, then WriteXML with its numeric value.
                if (null != _error_report_func) _error_report_func(androidProfile, strErrorCode);

                if (null != _progress_report_func) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.Cancel, strErrorCode);
                Log.WriteXML(androidProfile.GetName(),
                             androidProfile.GetLastSyncTime(),
                             Status.ERROR,
                             Convert.ToInt32(strErrorCode, 16));

                #endregion
                
                ReportingProvider = string.Empty;

                // The counters are reset because the connect paths only increment _unTotalItems.
                // Without this, a later run would start from the old count.
                _unTotalItems = 0;
                _unCurrentItems = 0;
                _unProgress = 0;
            }
        }
    }
}
