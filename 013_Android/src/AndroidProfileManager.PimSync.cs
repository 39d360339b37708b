using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AndroidUI;
using FileSync;
using FileSyncUtil;
using Plugin;
using ProfileInfoStoreNS;
using USBAndroid;
using Utilities;
using ConflictResolutionSave = FileSyncUtil.ConflictResolutionSave;
using SkipItemInfo = FileSyncUtil.SkipItemInfo;

namespace Android
{
    public partial class AndroidProfileManager
    {
        /// <summary>What ended a sync before its time.</summary>
        public enum SyncCanceller
        {
            Undefined = 0,
            CancelByUser,
            CancelByPowerSuspend,
            CancelByConnectionDisconnect
        }

        /// <summary>The first manager made (the one the main window's loader makes).</summary>
        private static AndroidProfileManager _Instance;
        private AndroidProfileUIManager _profileUIManager;

        /// <summary>The camera backup's clashes, and the user's choices for them.</summary>
        private List<SyncConflictEventArgs> ConflictInfo;
        private List<ConflictResolutionSave> SaveActions;

        #region PIM

        /// <summary>
        /// Syncs the requested PIM items, contacts, then calendar, then tasks, with the PC's PIM
        /// application through the engine's "Android:&lt;GUID&gt;" pairs, whose providers send the
        /// PIM commands to the phone over its link; a clash follows the pair's rule. A failure
        /// reports its code and ends the sync: the counters go to 0, as thSync expects, and the
        /// stage is left.
        /// </summary>
        private void thSyncPIM()
        {
            AndroidProfile androidProfile = _syncProfile as AndroidProfile;
            AndroidProfileUI ui = androidProfile.ProfileUI;
            if (ui._SyncIgnoreItem == SyncIgnoreItem.SYNC_IGNORE_ITEM)
            {
                return;
            }
            string application = GlobalSetting.PIMApplication;
            string strErrorCode = null;
            try
            {
                _syncEngine.SyncProgress += _syncEngine_SyncProgress;
                _syncEngine.ConflictDetected += _syncEngine_ConflictDetected;
                // The pairs are made (or found) and given the phone's link at each sync.
                if (ui.SyncContactsRequest)
                {
                    ui.LocalContacts = application;
                    androidProfile.SetContactsPairId();
                    ui.LastSyncTimeUtc_Contacts = SyncPIMPair(ui.ContactsPairId = androidProfile.ContactsPairId, SyncProgressReportContent.CONTACT);
                }
                if (ui.SyncCalendarRequest)
                {
                    ui.LocalCalendar = application;
                    androidProfile.SetCalendarPairId();
                    ui.LastSyncTimeUtc_Calendar = SyncPIMPair(ui.CalendarPairId = androidProfile.CalendarPairId, SyncProgressReportContent.CALENDAR);
                }
                // Tasks have no pair of their own for a phone: they sync only through a stored one.
                if (ui.SyncTasksRequest && !string.IsNullOrEmpty(ui.TasksPairId))
                {
                    ui.LastSyncTimeUtc_Tasks = SyncPIMPair(ui.TasksPairId, SyncProgressReportContent.TASK);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(LOGTAG, Level.Verbose, MethodBase.GetCurrentMethod().Name + ", " + ex.Message);
                strErrorCode = ex.Message.Length >= 6 && ex.Message.StartsWith("0x") ? ex.Message.Substring(0, 6) : "0x1001";
            }
            finally
            {
                _syncEngine.SyncProgress -= _syncEngine_SyncProgress;
                _syncEngine.ConflictDetected -= _syncEngine_ConflictDetected;
            }

            if (strErrorCode != null)
            {
                if (androidProfile.SyncStage == SyncStage.CANCELLED)
                {
                    strErrorCode = "0x000E";
                }
                ui.LastSyncTimeUtc_Failed = DateTime.UtcNow;
                if (_error_report_func != null) _error_report_func(androidProfile, strErrorCode);
                if (_progress_report_func != null) _progress_report_func(androidProfile, 100, SyncProgressReportAction.ProfileSyncStopped, SyncProgressReportContent.WaitingForSync, strErrorCode);
                Log.WriteXML(androidProfile.GetName(), androidProfile.GetLastSyncTime(), Status.FAILED, Convert.ToInt32(strErrorCode, 16));
                _unTotalItems = _unCurrentItems = _unProgress = 0;
                thSyncDone();
            }
            _profileStore.SetProfileInfo(AndroidProfileUI.ConvertToProfileInfo(ui));
            _profileStore.SaveProfileInfoStore();
        }

        /// <summary>One pair's sync, and its time; false from the engine is a failure of the item (0x1001).</summary>
        private DateTime SyncPIMPair(string pairId, SyncProgressReportContent content)
        {
            if (string.IsNullOrEmpty(pairId))
            {
                throw new IOException("0x1001 no pair");
            }
            if (_progress_report_func != null)
            {
                _progress_report_func(_syncProfile, (int)_unProgress, SyncProgressReportAction.UPDATE, content, "");
            }
            if (!_syncEngine.SyncPair(pairId, false))
            {
                throw new IOException("0x1001 the pair's sync failed");
            }
            if (_syncEngine.SkippedFailedItems != null)
            {
                _lstSkippedItemInfo.AddRange(_syncEngine.SkippedFailedItems);
            }
            ReportingProvider = string.Empty;
            _unCurrentItems++;
            return DateTime.UtcNow;
        }

        /// <summary>The PIM items' icons of the profile's open panel, greyed while no PIM application takes them.</summary>
        private void RefreshPimSyncIcons(AndroidProfile androidProfile)
        {
            AndroidProfileConfigurationPanel panel = androidProfile.ConfigPanel;
            if (panel != null && panel.IsHandleCreated)
            {
                bool enabled = ApplicationChecker.IsPIMInstalled();
                panel.BeginInvoke(new MethodInvoker(() => panel.RefreshPimSyncIcons(enabled)));
            }
        }

        #endregion

        #region files over USB

        /// <summary>Opens the phone's storage to this PC for the folder sync or the camera backup.</summary>
        private bool SyncFileUSBInit(ref AndroidProfile androidProfile)
        {
            return androidProfile.UsbPeer != null && androidProfile.UsbPeer.SendInit(USBPeerManager.GetInstance().GUID);
        }

        /// <summary>Releases the phone's storage, once a session.</summary>
        private void SyncFileUSBFinish(ref AndroidProfile androidProfile)
        {
            if (!_bAlreadySentFileUSBFinish && androidProfile.UsbPeer != null)
            {
                _bAlreadySentFileUSBFinish = androidProfile.UsbPeer.SendFinish(USBPeerManager.GetInstance().GUID);
            }
        }

        /// <summary>The folder sync's progress (SyncEngineEventArgs) as this profile's share of the sync.</summary>
        private void _UsbSyncProgress(object sender, EventArgs e)
        {
            SyncEngineEventArgs args = e as SyncEngineEventArgs;
            if (args == null || _progress_report_func == null || _unTotalItems == 0)
            {
                return;
            }
            _unProgress = (uint)(Math.Min(100, Math.Max(0, args.Progress)) / _unTotalItems + 100 * _unCurrentItems / _unTotalItems);
            _progress_report_func(_syncProfile, (int)_unProgress, args.ChangeType, SyncProgressReportContent.FILE, args.Status);
        }

        /// <summary>The profile's conflict rule as the file conflict dialog's choice.</summary>
        private static SyncConflictResolutionAction ConvertToFileResolution(ProfileInfo.ConflictAction action)
        {
            // A rule settles every clash without asking; asking (or skipping) leaves the dialog to
            // ask, which it does for SkipAll.
            return action == ProfileInfo.ConflictAction.LocalWins ? SyncConflictResolutionAction.ReplaceByLocalBidirectional
                : action == ProfileInfo.ConflictAction.RemoteWins ? SyncConflictResolutionAction.ReplaceByRemoteUnidirectional
                : action == ProfileInfo.ConflictAction.KeepBoth ? SyncConflictResolutionAction.KeepBothFilesBidirectional
                : SyncConflictResolutionAction.SkipAll;
        }

        /// <summary>The file sync's skipped and failed items join the sync's list, which thSync reports.</summary>
        private void WriteSkippedFailedItemLog(List<SkipItemInfo> items)
        {
            foreach (SkipItemInfo item in items)
            {
                _lstSkippedItemInfo.Add(new SyncEngine.SkipItemInfo(item.URI, item.Info, item.ErrorCode));
            }
        }

        #endregion

        #region the profile on the phone

        private AndroidProfile FindProfile(string guid)
        {
            foreach (AndroidProfile profile in _Profiles)
            {
                if (profile.GetGUID() == guid)
                {
                    return profile;
                }
            }
            return null;
        }

        /// <summary>Tells a new phone on USB or adb of its profile on this PC.</summary>
        private void thSendProfile(object obj)
        {
            AndroidProfile androidProfile = obj as AndroidProfile;
            USBPeerManager.GetInstance().SendProfile(androidProfile.GetGUID(), new byte[0]);
        }

        /// <summary>Tells the phone on USB or adb that its profile on this PC is deleted.</summary>
        private void thDeleteProfile(object obj)
        {
            AndroidProfile androidProfile = obj as AndroidProfile;
            USBPeerManager.GetInstance().DeleteProfile(androidProfile.GetGUID());
        }

        /// <summary>
        /// Forgets the profile on this PC: its panel, its UI, its stored record, its PIM pairs and
        /// the phone's WiFi pairing.
        /// </summary>
        private void InternalDeleteProfile(AndroidProfile androidProfile)
        {
            _Profiles.Remove(androidProfile);
            androidProfile.DeleteProfileConfigurationPanel();
            _profileUIManager.GetProfileUIs().Remove(androidProfile.ProfileUI);
            if (_syncEngine != null)
            {
                _syncEngine.DeleteDevice(AndroidProfile.DEVICE_PAIR_NAME + AndroidProfile.DEVICE_PAIR_NAME_SEP + androidProfile.GetGUID());
            }
            _profileStore.DeleteProfileInfo(androidProfile.GetGUID());
            _profileStore.SaveProfileInfoStore();
            ADDP.ADDPPeerManager.GetInstance().DeletePairing(androidProfile.GetGUID());
            if (androidProfile.UsbPeer != null)
            {
                androidProfile.UsbPeer.Profile = null;
            }
        }

        /// <summary>The phone no longer knows this PC: its profile here goes too.</summary>
        private void backgroundWorker_DoWorkDeleteEntireProfile(object sender, DoWorkEventArgs e)
        {
            DeleteProfile((AndroidProfile)e.Argument, true);
        }

        private void backgroundWorker_RunWorkerCompletedDeleteEntireProfile(object sender, RunWorkerCompletedEventArgs e)
        {
            Log.WriteLog(LOGTAG, Level.Verbose, MethodBase.GetCurrentMethod().Name + (e.Error == null ? ", the profile is deleted" : ", " + e.Error.Message));
        }

        /// <summary>The phone on WiFi deleted this PC's profile.</summary>
        private void _ProfileDeleted(object sender, EventArgs e)
        {
            AndroidProfile androidProfile = FindProfile(((ADDP.ADDPPeer)((PeerEventArgs)e).peer).Guid.ToString());
            if (androidProfile != null)
            {
                DeleteProfile(androidProfile, true);
            }
        }

        /// <summary>The phone on USB deleted this PC's profile.</summary>
        private void _ProfileDeletedUSB(object sender, EventArgs e)
        {
            AndroidProfile androidProfile = FindProfile(((USBPeer)((PeerEventArgs)e).peer).Guid);
            if (androidProfile != null)
            {
                DeleteProfile(androidProfile, true);
            }
        }

        private void _ProfileDeletedone(object sender, EventArgs e)
        {
            ADDP.ADDPProfileDeleteDoneEventArgs args = (ADDP.ADDPProfileDeleteDoneEventArgs)e;
            Log.WriteLog(LOGTAG, Level.Verbose, MethodBase.GetCurrentMethod().Name + ", the phone's answer: " + args.Status.ToString("G"));
        }

        private void _ProfileSentDone(object sender, EventArgs e)
        {
            Log.WriteLog(LOGTAG, Level.Verbose, MethodBase.GetCurrentMethod().Name + ", the phone keeps the profile: " + ((PeerEventArgs)e).AddResult);
        }

        #endregion
    }
}
