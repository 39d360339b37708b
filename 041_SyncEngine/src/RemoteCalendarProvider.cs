/*
 * Connects a calendar sync provider to a remote device through a PIMCommandManager, turning the
 * device's item ids, change list and iCalendar data into the CalendarRecord cache that the base
 * CalendarProvider works with. The constructor must succeed first: it opens and initialises the
 * command manager, records keep-alive and batch support, and points the metadata files at a
 * per-device directory. UpdateLocalItems then rebuilds localItems and
 * localLastModificationTimesUtc from the metadata store and the device's change list, and
 * prefetches records in batches when the device allows it; entries left null are fetched one at a
 * time later through GetCachedCalendar. SaveLocalItem, DeleteLocalItem and UpdateLocalBatchItems
 * write changes back to the device, and SetGlobalError records connection-level failures in
 * _errorGlobal so that later per-item calls stop early until UpdateLocalItems next gets past its
 * early return. CleanUpRemoteCommandManager ends the session and drops the manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Microsoft.Synchronization;

using TelriRen;
using RemotePIMProvider;
using RemoteSyncCommandManager;
using QUARARO;
using ProfileInfoStoreNS;
using SyncProviderPosition = Microsoft.Synchronization.SyncProviderPosition;

namespace SyncEngine
{
    /// <summary>
    /// Remote-device flavour of CalendarProvider: cached item Uris are the device's event ids, and
    /// every write goes through _remoteSyncCmdMgr. Once that manager is null, UpdateLocalItems,
    /// GetLocalItem, SaveLocalItem and DeleteLocalItem throw IOException at their null check, while
    /// the report methods and UpdateLocalBatchItems return without contacting anything.
    /// </summary>
    public class RemoteCalendarProvider : CalendarProvider, IRemotePIMProvider
    {
        /// <summary>
        /// Tags the change-list, single-item and batch commands in this class as calendar data;
        /// RemoteProgressReport and GetRemoteCalendar name the same enum member directly.
        /// </summary>
        private const PIMCommandManager.SYNC_TYPE _syncType = PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CALENDAR;
        /// <summary>
        /// Set by the constructor and nulled by CleanUpRemoteCommandManager or by a failed
        /// constructor init, so most methods test it for null before use.
        /// </summary>
        private PIMCommandManager _remoteSyncCmdMgr = null;

        /// <summary>
        /// Copy of the manager's PairID taken after a successful Init; the change-list and
        /// single-item commands pass it, while the batch commands take no pair id.
        /// </summary>
        private string _strPairID;
        /// <summary>
        /// Three-state flag: null until UpdateLocalItems first asks the device, then true or false.
        /// SaveLocalItem treats null like true (re-read the device copy and compare times), and
        /// DeleteLocalItem takes its direct-delete path only on an explicit false.
        /// </summary>
        private Nullable<bool> _bIsSupportTimeStamp = null;
        /// <summary>
        /// Uris saved by SaveLocalItem since the cache was last rebuilt; UpdateLocalItems clears
        /// it.
        /// </summary>
        private List<string> modifiedItems = new List<string>();
        /// <summary>
        /// Filled by Init, then kept only if IsSupportKeepAlive also reports true; the final value
        /// sets the manager's keep-alive timeout.
        /// </summary>
        private bool _bIsSupportKeepAlive = false;

        /// <summary>
        /// Upper bound on ids per batch request. With 250 pending ids the batch loops send 100, 100
        /// and then 50.
        /// </summary>
        private int MAX_BATCH_COUNT = 100;
        /// <summary>
        /// Second batch limit, checked before each item is added, so a batch can end one item past
        /// it. The create and update loops add each item's iCalendar string lengths; the prefetch,
        /// refresh and delete loops add a flat 10 per item, which stays far below 131072 at 100
        /// items, so the count limit ends those batches.
        /// </summary>
        private int MAX_BATCH_SIZE = 128 * 1024; //kByte

        /// <summary>
        /// Sticky connection-level failure set by SetGlobalError. While it is not success,
        /// GetLocalItem, SaveLocalItem and DeleteLocalItem return it as their error code without
        /// contacting the device; only UpdateLocalItems resets it.
        /// </summary>
        private RemoteDeviceError _errorGlobal = RemoteDeviceError.RemoteDeviceError_Success;

        /// <summary>
        /// Opens the device session; every failure point throws IOException with its own message
        /// code, so construction only completes with an initialised manager.
        /// </summary>
        public RemoteCalendarProvider(string providerUri, string strDeviceProperties)
            : base(providerUri)
        {
            RemoteDeviceError errorCode = RemoteDeviceError.RemoteDeviceError_Success;

            _remoteSyncCmdMgr = PIMCommandManager.CreatePIMCommandManager(strDeviceProperties, null);
            // A null result from the factory means no connection could be made with the given
            // device properties.
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", failed to create WiFi Command Manager, device property:" + strDeviceProperties);
                throw new System.IO.IOException("0x0003 Cannot connect to remote device");
            }
            // Init and every later command are keyed by this pair id, so an empty one ends
            // construction.
            if (string.IsNullOrEmpty(_remoteSyncCmdMgr.PairID))
            {
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", PIM Command Manager's pair id is null");
                throw new System.IO.IOException("0x6004 Cannot connect to remote device");
            }

            // Init also reports, through the ref flags, whether the device claims keep-alive and
            // batch support.
            if (!_remoteSyncCmdMgr.Init(_remoteSyncCmdMgr.PairID, ref errorCode, ref _bIsSupportKeepAlive, ref _IsSupportBatch))
            {
                bool bInitSuccess = false;
                // One recovery attempt: reset the server status for this pair and run Init again;
                // a failed reset skips the second Init because of the short-circuit &&.
                if (_remoteSyncCmdMgr.ResetServerStatus(_remoteSyncCmdMgr.PairID, ref errorCode)
                    && _remoteSyncCmdMgr.Init(_remoteSyncCmdMgr.PairID, ref errorCode, ref _bIsSupportKeepAlive, ref _IsSupportBatch))
                {
                    bInitSuccess = true;
                }

                if (!bInitSuccess)
                {
                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", failed to init/reset/init WiFi Command Manager, pairID:" + _remoteSyncCmdMgr.PairID);
                    // Nulled so nothing on this instance refers to the manager that failed to
                    // initialise.
                    _remoteSyncCmdMgr = null;
                    throw new System.IO.IOException("0x6000 Cannot connect to remote device");
                }
            }
            // Stored for the change-list, create, update, delete and single-item read commands
            // used later.
            _strPairID = _remoteSyncCmdMgr.PairID;

            // Each flag needs Init's report and the manager's own check to agree; when Init said
            // false the second query is not made.
            if (_bIsSupportKeepAlive)
                _bIsSupportKeepAlive = _remoteSyncCmdMgr.IsSupportKeepAlive();

            if (_IsSupportBatch)
                _IsSupportBatch = _remoteSyncCmdMgr.IsSupportBatch();

            Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name +", _bIsSupportKeepAlive:" +_bIsSupportKeepAlive);
            // Passes the final keep-alive decision on to the manager's timeout setting.
            _remoteSyncCmdMgr.ReSetKeepAliveTimeOut(_bIsSupportKeepAlive);

            // Must run after the manager exists, because the metadata directory name depends on
            // the device's PIM application.
            InitMetadataStoreWithRemoteApp();
        }

        /// <summary>
        /// Ends the session and releases the manager; a second call does nothing because the field
        /// is then null. With bForcely false, or when the manager is a USBCommandManager even if
        /// forced, a Finish command is sent first; a failed or throwing Finish is only logged, and
        /// resources are still released.
        /// </summary>
        public void CleanUpRemoteCommandManager(bool bForcely)
        {
            RemoteDeviceError errorCode = RemoteDeviceError.RemoteDeviceError_Success;

            if (null != _remoteSyncCmdMgr)
            {
                if (!bForcely || _remoteSyncCmdMgr is USBCommandManager)
                {
                    if (!string.IsNullOrEmpty(_remoteSyncCmdMgr.PairID))
                    {
                        try
                        {
                            if (!_remoteSyncCmdMgr.Finish(_remoteSyncCmdMgr.PairID, ref errorCode))
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", failed to finish Remote Command Manager, pairID:" + _remoteSyncCmdMgr.PairID);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", failed to send finish Remote Command Manager, pairID:" + _remoteSyncCmdMgr.PairID + ", ex:" + ex.Message);
                        }
                    }
                }
                // Runs whether or not Finish was sent or succeeded, and clearing the field makes
                // later calls see no manager.
                _remoteSyncCmdMgr.CleanUpResources();
                _remoteSyncCmdMgr = null;
            }
        }

        /// <summary>
        /// Forwards a sync progress report to the device, translating Sync Framework enums into the
        /// manager's own. The position is NONE for anything other than Local or Remote, and a stage
        /// outside the three handled ones is sent as PROGRESS_ROUND0. Does nothing when the manager
        /// is gone.
        /// </summary>
        public void RemoteProgressReport(SyncProviderPosition reportingProvider, SessionProgressStage stage, uint completedWork, uint totalWork)
        {
            if (null != _remoteSyncCmdMgr)
            {
                PIMCommandManager.SYNC_PROVIDER_POSITION providerPosition = PIMCommandManager.SYNC_PROVIDER_POSITION.SYNC_PROVIDER_POSITION_NONE;
                PIMCommandManager.SYNC_PROGRESS_STAGE progressStage = PIMCommandManager.SYNC_PROGRESS_STAGE.PROGRESS_ROUND0;

                switch (reportingProvider)
                {
                    case SyncProviderPosition.Local:
                        providerPosition = PIMCommandManager.SYNC_PROVIDER_POSITION.SYNC_PROVIDER_POSITION_LOCAL;
                        break;
                    case SyncProviderPosition.Remote:
                        providerPosition = PIMCommandManager.SYNC_PROVIDER_POSITION.SYNC_PROVIDER_POSITION_REMOTE;
                        break;
                    default:
                        providerPosition = PIMCommandManager.SYNC_PROVIDER_POSITION.SYNC_PROVIDER_POSITION_NONE;
                        break;
                }
                switch (stage)
                {
                    case SessionProgressStage.ChangeDetection:
                        progressStage = PIMCommandManager.SYNC_PROGRESS_STAGE.PROGRESS_READING;
                        break;
                    case SessionProgressStage.ChangeEnumeration:
                        progressStage = PIMCommandManager.SYNC_PROGRESS_STAGE.PROGRESS_WIRTING;
                        break;
                    case SessionProgressStage.ChangeApplication:
                        progressStage = PIMCommandManager.SYNC_PROGRESS_STAGE.PROGRESS_UPDATING;
                        break;
                }
                _remoteSyncCmdMgr.ProgressReport(_remoteSyncCmdMgr.PairID, PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CALENDAR, providerPosition, progressStage, completedWork, totalWork);
            }
        }
        
        /// <summary>
        /// Hands the conflicts to the device, which may fill resList; returns false when there is
        /// no manager (resList untouched) or when the device call fails.
        /// </summary>
        public bool ConflictReport(List<ConflictInfo> conflictList, ref List<QUARARO.ConflictResolutionSave> resList)
        {
            if (null != _remoteSyncCmdMgr && _remoteSyncCmdMgr.ConflictInfo(_remoteSyncCmdMgr.PairID, conflictList, ref resList))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same pattern as ConflictReport: false when there is no manager or the device rejects the
        /// report.
        /// </summary>
        public bool SkippedItemsReport(List<SkippedItem> skipList)
        {
            if (null != _remoteSyncCmdMgr && _remoteSyncCmdMgr.SkippedItemsReport(_remoteSyncCmdMgr.PairID, skipList))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sends a numeric error to the device under the current pair id; false with no manager or
        /// on a failed send.
        /// </summary>
        public bool ErrorCodeReport(int error)
        {
            if (null != _remoteSyncCmdMgr && _remoteSyncCmdMgr.ErrorReport(_remoteSyncCmdMgr.PairID, error))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Empty override: this provider adds no items at this hook.
        /// </summary>
        protected override void GenerateRequiredLocalItems(List<string> itemUri) { }

        /// <summary>
        /// Empty override; the metadata file paths are assigned by InitMetadataStoreWithRemoteApp,
        /// which needs the connected manager's application type.
        /// </summary>
        protected override void InitMetadataStore() { }

        /// <summary>
        /// Builds MetadataDir\providerUri, plus a dash and the application name when the device
        /// reports one, creates the directory if needed, and points the four metadata files into
        /// it. Example: providerUri DEV1 with application value X gives
        /// MetadataDir\DEV1-X\Knowledge.msf, Metadata.msf, ReplicaId.msf and TickCount.msf.
        /// </summary>
        private void InitMetadataStoreWithRemoteApp()
        {
            string deviceProviderDir = GenericSyncProvider.MetadataDir + @"\" + providerUri;

            // Suppose that different PIM application will have different providerUri (DeviceID), but just in case.
            if (_remoteSyncCmdMgr.RemotePimApplication != PIMCommandManager.PIMApplication.PIM_APPLICATION_NONE)
            {
                // The suffix is the enum member's name as produced by ToString.
                deviceProviderDir += "-" + _remoteSyncCmdMgr.RemotePimApplication.ToString();
            }

            Directory.CreateDirectory(deviceProviderDir);

            this.KnowledgeFilePath = Path.Combine(deviceProviderDir, @"Knowledge.msf");
            this.MetadataFilePath = Path.Combine(deviceProviderDir, @"Metadata.msf");
            this.ReplicaIdFilePath = Path.Combine(deviceProviderDir, @"ReplicaId.msf");
            this.TickCountFilePath = Path.Combine(deviceProviderDir, @"TickCount.msf");
        }

        // Dictionary to build the item status
        Dictionary<string, PIMCommandManager.ITEM_STATUS> dictionaryChangeList = null;
        /// <summary>
        /// Set when the change-list fetch fails, so the next UpdateLocalItems call rebuilds even if
        /// localItems still has entries.
        /// </summary>
        bool dicAutoUpdateFailed = false;

        /// <summary>
        /// Rebuilds the item cache. localItems maps each known Uri to a CalendarRecord, or to null
        /// meaning not yet fetched, and localLastModificationTimesUtc holds the time that
        /// SaveLocalItem and DeleteLocalItem compare against the device copy. Sources are the
        /// non-tombstone metadata entries plus the device change list; with batch support the
        /// changed items' data is then prefetched.
        /// </summary>
        protected override void UpdateLocalItems()
        {
            // Skips the whole rebuild, including the _errorGlobal reset below, whenever the cache
            // already has entries and the last change-list fetch did not fail.
            if (!dicAutoUpdateFailed && localItems.Count > 0)
                return;

            dicAutoUpdateFailed = false;
            // The only place the sticky global error is cleared, so a connection failure recorded
            // during a sync keeps per-item calls failing until a rebuild gets past the early
            // return.
            _errorGlobal = RemoteDeviceError.RemoteDeviceError_Success;
            RemoteDeviceError errorCode = RemoteDeviceError.RemoteDeviceError_Success;
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Remote Sync Command Manager is null");
                throw new System.IO.IOException("0x0004 Cannot connect to remote device");
            }

            // Runs only while no change list is held and not while resolving conflicts: if the
            // device reports a GMS account that already has a profile in ProfileInfoStore, the
            // sync is refused with an IOException. A failed or empty account lookup lets the sync
            // continue.
            if (null == dictionaryChangeList && !isConflictHandling)
            {
                string gmsAccount = string.Empty;
                if (_remoteSyncCmdMgr.GetGmsAccount(ref gmsAccount, ref errorCode) && !string.IsNullOrEmpty(gmsAccount))
                {
                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", GMS account is " + gmsAccount);

                    ProfileInfoStore profileInfoStore = ProfileInfoStore.Instance;
                    profileInfoStore.OpenProfileInfoStore();
                    ProfileInfo profileInfo;
                    // The account string is the lookup key; only whether a profile exists matters,
                    // and the profile itself is not used.
                    if (profileInfoStore.TryGetProfileInfoByDevice(gmsAccount, out profileInfo))
                    {
                        throw new System.IO.IOException("0x0016 " +gmsAccount + " is already in Google sync");
                    }
                }
            }

            // An empty metadata store (NumEntries 0) marks the first sync with this device; that
            // forces the full change list and skips deletions below.
            bool bIsFirstTimeSync = metadataStore.NumEntries > 0 ? false : true;
            DateTime lastMetadataModifiedTimeUtc = DateTime.MinValue; // It isn't certain that the items in metadataStore are ordered by time
            // One timestamp shared by every item the device reports as new or changed in this
            // pass.
            DateTime nowTimeUtc = DateTime.UtcNow;

            // Clean up local outdated item list
            localItems.Clear();
            // Both maps and modifiedItems are rebuilt from scratch, so any CalendarRecord fetched
            // earlier is discarded.
            localLastModificationTimesUtc.Clear();
            modifiedItems.Clear();

            // If true , GetChangeListByTimeStamp will be used for faster sync.
            if (null == _bIsSupportTimeStamp)
            {
                // Asked once per provider instance; later rebuilds reuse the answer.
                _bIsSupportTimeStamp = _remoteSyncCmdMgr.IsSupportTimeStamp();
            }

            // Tombstones are skipped, so deleted items never enter the cache. Each live entry
            // starts with a null record and its stored write time, and lastMetadataModifiedTimeUtc
            // ends as the newest of those times: entries at 10:00, 12:00 and 11:00 give 12:00, and
            // with no live entries it stays MinValue.
            foreach (ItemMetadata itemMetadata in metadataStore)
            {
                if (itemMetadata.IsTombstone)
                {
                    continue;
                }
                else
                {
                    localItems[itemMetadata.Uri] = null;
                    localLastModificationTimesUtc[itemMetadata.Uri] = itemMetadata.LastWriteTimeUtc;

                    // Get the last time ItemMetaData was modified
                    if (lastMetadataModifiedTimeUtc == DateTime.MinValue)
                        lastMetadataModifiedTimeUtc = itemMetadata.LastWriteTimeUtc;
                    else if (lastMetadataModifiedTimeUtc < itemMetadata.LastWriteTimeUtc)
                        lastMetadataModifiedTimeUtc = itemMetadata.LastWriteTimeUtc;
                }
            }

            // If handling conflict, remote device could return message like "the sync id is stale, cannot get writable connection''
            // because return to get sync change, it's an telecom service and sync is still processig
            if(isConflictHandling)//Conflict resolution handling stage
            {
                // While resolving conflicts the cache is just the metadata view, with no change
                // list and no prefetch, and dictionaryChangeList is left as it was.
                return;
            }

            // Fetched only when no list is held. After a full pass the list is cleared, not
            // nulled, so later rebuilds take the empty-list return below without asking the device
            // again.
            if (null == dictionaryChangeList)
            {
                // Get the item changed list from remote device
                if (_bIsSupportTimeStamp == true && !bIsFirstTimeSync)
                {
                    // Incremental fetch from the newest stored write time; used only when the
                    // device supports time stamps and metadata already exists.
                    dictionaryChangeList = _remoteSyncCmdMgr.GetChangeListByTimeStamp(_strPairID, _syncType, lastMetadataModifiedTimeUtc, ref errorCode);
                }
                else
                {
                    // Full list of every item and its status, used on first sync or when time
                    // stamps are unsupported.
                    dictionaryChangeList = _remoteSyncCmdMgr.GetChangeList(_strPairID, _syncType, ref errorCode);
                }
            }

            // A null list marks the cache as failed so the next call rebuilds, then throws; the
            // message carries the device error as four hex digits when one was given, so an error
            // value of 26 appears as 0x001A.
            if (null == dictionaryChangeList)
            {
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Failed to get Change List, pair id:" + _strPairID + 
                                                                ", type:" + PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CALENDAR.ToString("G") + ", timeStamp?" + lastMetadataModifiedTimeUtc.ToString());

                dicAutoUpdateFailed = true;
                if (RemoteDeviceError.RemoteDeviceError_Success != errorCode)
                    throw new System.IO.IOException("0x" + string.Format("{0:X4}", (int)errorCode) + " Cannot get information from remote device");
                else
                    throw new System.IO.IOException("0x6003 Cannot get information from remote device");
            }
            else if (dictionaryChangeList.Count == 0)
            {
                // An empty list leaves the metadata-only cache in place and skips the prefetch.
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Change List is empty, pair id:" + _strPairID + 
                                                                ", type:" + PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CALENDAR);
                return;
            }

            // 1st time sync, remote device should return item status as existed only.
            if (bIsFirstTimeSync)
            {
                // Since metadataStore is empty, just get the item id and status from dictionaryChangeList should be enough
                foreach (KeyValuePair<string, PIMCommandManager.ITEM_STATUS> item in dictionaryChangeList)
                {
                    // On first sync there is no stored copy to delete, so DELETED entries are only
                    // logged and skipped; every other status is added with the pass's current
                    // time.
                    if (PIMCommandManager.ITEM_STATUS.ITEM_STATUS_DELETED == item.Value)
                    {
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Skip delete change in first sync:" + item.Key);
                        continue;
                    }

                    String itemUri = item.Key;

                    localItems[itemUri] = null;
                    localLastModificationTimesUtc[itemUri] = nowTimeUtc;
                }
            }
            else
            {
                // Update the locaItems and store the remaining keys (new change item or already deleted item now) in a list
                foreach (KeyValuePair<string, PIMCommandManager.ITEM_STATUS> item in dictionaryChangeList)
                {
                    // Three cases per reported item: known and still present (reset to null and
                    // stamped now), known and deleted (dropped from both maps), unknown and
                    // EXISTED or ADDED (added and stamped now). An unknown item with any other
                    // status is only logged and stays out of the cache.
                    string itemUri = item.Key;
                    PIMCommandManager.ITEM_STATUS itemStatus = item.Value;
                    DateTime lastMetadataWriteTimeUtc = new DateTime();

                    // this item is existed in metadata and in the changed list
                    if (localLastModificationTimesUtc.TryGetValue(itemUri, out lastMetadataWriteTimeUtc))
                    {
                        // Since remote device already told us this item is changed, remove it from metadatastore for later processing
                        if (PIMCommandManager.ITEM_STATUS.ITEM_STATUS_DELETED != itemStatus)
                        {
                            // The record was already null from the metadata loop; what changes is
                            // the time, which replaces the stored metadata write time with
                            // nowTimeUtc.
                            localItems[itemUri] = null;
                            localLastModificationTimesUtc[itemUri] = nowTimeUtc;
                        }
                        else
                        {
                            // Removing both entries makes the item unknown to this cache for the
                            // rest of the pass.
                            localItems.Remove(itemUri);
                            localLastModificationTimesUtc.Remove(itemUri);
                        }
                    }
                    // this isn't in metadata and the status is new.
                    else if (itemStatus == PIMCommandManager.ITEM_STATUS.ITEM_STATUS_EXISTED || PIMCommandManager.ITEM_STATUS.ITEM_ADDED == itemStatus)
                    {
                        // New items have no stored time, so they too get the pass's nowTimeUtc.
                        localItems[itemUri] = null;
                        localLastModificationTimesUtc[itemUri] = nowTimeUtc;
                    }
                    // this isn't in metaData, but remote device in the changed list say it's MODIFIED or DELETED
                    else
                    {
                        // need to issue an error
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", [Error] Non-Exist item but marked as Deleted, " + itemUri);
                    }
                }
            }

            // Build a key list
            if (localItems.Count > 0 && _IsSupportBatch)
            {
                // Only keys that appear in the change list are prefetched; unchanged metadata
                // items stay null until GetCachedCalendar needs them.
                List<String> keysInList = new List<String>();
                foreach (String key in localItems.Keys)
                {
                    if (dictionaryChangeList.ContainsKey(key))
                        keysInList.Add(key);
                }

                // The outer loop advances i by whole batches and stops early on cancelSync; the
                // inner loop fills createList from keysInList[i] onward until a batch limit is
                // hit.
                for (int i = 0; i < keysInList.Count && !cancelSync; )
                {
                    List<String> createList = new List<String>();
                    String[][] pIcsData = null;
                    RemoteDeviceError[] pErrorCode = null;

                    //GetItemDataBatch is a async function. We can only control one request not the response.
                    //The output Count is not match should be processed.
                    int BatchCounter_values;
                    int BatchCounter_size;
                    // Each pass adds one key and 10 to the size counter, so a batch ends at 100
                    // keys or at the end of the list. Example: 250 keys give batches covering 0 to
                    // 100, 100 to 200 and 200 to 250.
                    for (BatchCounter_values = 0, BatchCounter_size = 0;
                        i < keysInList.Count && BatchCounter_values < MAX_BATCH_COUNT && BatchCounter_size < MAX_BATCH_SIZE;
                        ++BatchCounter_values, BatchCounter_size+=10, ++i)
                    {
                        createList.Add(keysInList[i]);
                    }

                    Log.WriteLog("RemoteCalendarProvider", Level.Error,
                        "Prepare GetItemDataBatch " + (i- BatchCounter_values) + "->" + i + " / " + keysInList.Count +
                        " ; BatchCounter_Count=" + BatchCounter_values + " , BatchCounter_Size" + BatchCounter_size);

                    // Get event data from remote device
                    if (_remoteSyncCmdMgr.GetItemDataBatch(_syncType, createList.ToArray(), ref pIcsData, ref pErrorCode) && null != pErrorCode)
                    {
                        // Reached only when the call succeeds and returns an error array;
                        // pIcsData[j] and pErrorCode[j] answer createList[j].
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, "GetItemDataBatch success");
                        for (int j = 0; j < createList.Count; j++)
                        {
                            // Internal error Debug information
                            if (j >= pErrorCode.Length)
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error,
                                    "GetItemDataBatch result count fewer than the request count " + pErrorCode.Length + "<" + createList.Count +
                                    ", offset batchProcessedIndex from " + i + " to " + (i - (createList.Count - pErrorCode.Length)));
                                // Moves i back by the number of unanswered keys so the next batch
                                // resends them. Example: keys 200 to 299 sent and 60 results back,
                                // so i goes from 300 to 260 and keys 260 to 299 are requested
                                // again.
                                i -= createList.Count - pErrorCode.Length;
                                break;
                            }

                            if (pErrorCode[j] == RemoteDeviceError.RemoteDeviceError_Success)
                            {
                                CalendarRecord newEvent = new CalendarRecord();
                                // A conversion failure is only logged; the record the converter
                                // produced is still stored below with its UID set to the device
                                // id.
                                if (!iCalendarConverter.iCalendar2CalendarRecord(pIcsData[j], ref newEvent))
                                {
                                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(VCard format) to an CalendarRecord! event id:" + createList[j]);
                                }
                                //iCalendarConverter.iCalendar2CalendarRecord get UID from ICs
                                //but remote return UID from remote api in DLNA
                                newEvent.UID = createList[j];
                                // Keeps a record already in the cache; only null placeholders are
                                // filled.
                                if(null == localItems[createList[j]])
                                {
                                    localItems[createList[j]] = newEvent;
                                }
                            }
                            else
                            {
                                // A per-item failure leaves the key null, so GetCachedCalendar
                                // will try it again on its own later.
                                Log.WriteLog("RemoteCalendarProvider", Level.Error, "GetItemDataBatch " + j + "->" + createList[j] + " fail");
                            }
                        }
                    }
                    else
                    {
                        // When the whole call fails, i has already moved past the batch, so those
                        // keys stay null and are fetched one at a time later if needed.
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, "GetItemDataBatch return false or null");
                    }

                    // Reports i keys handled out of keysInList.Count after each batch, failed
                    // batches included.
                    base.SendUpdateLocalProgressReport(this, i, keysInList.Count);
                }
            }

            // Emptied rather than set to null; see the fetch check above.
            dictionaryChangeList.Clear();
        }

        /// <summary>
        /// Returns the cached record, fetching it from the device on first use. errorCode is the
        /// global error when one is set, success with a record, ConvertDataFail when the device
        /// data could not be converted, and MissingItem when the Uri is not in the cache or the
        /// fetch failed.
        /// </summary>
        protected override CalendarRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            if (RemoteDeviceError.RemoteDeviceError_Success != _errorGlobal)
            {
                errorCode = (int)_errorGlobal;
                return null;
            }
            else
                errorCode = (int)SyncErrorCodes.SyncErrorCodes_Success;

            // The global error check above comes first, so a recorded connection failure returns
            // its code even when the manager is gone.
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Remote Sync Command Manager is null");
                throw new System.IO.IOException("0x0004 Cannot connect to remote device");
            }

            bool bConvertFailed = false;
            CalendarRecord newEvent = GetCachedCalendar(itemUri, ref bConvertFailed);
            if (null != newEvent)
                return newEvent;

            if (bConvertFailed)
                errorCode = (int)SyncErrorCodes.SyncErrorCodes_ConvertDataFail;
            else
                errorCode = (int)SyncErrorCodes.SyncErrorCodes_MissingItem;

            return null;
        }

        /// <summary>
        /// Writes one item to the device. A Uri absent from localItems is created there and the
        /// device's new id replaces savingItem.Uri and tc.UID; a known Uri is merged into the
        /// cached record and, if the merge asks for it, sent as an update. On success
        /// newLastWriteTimeUtc is the current UTC time and the Uri joins modifiedItems; on failure
        /// it stays MinValue. An iCalendar encoding failure throws IOException instead of returning
        /// false.
        /// </summary>
        protected override bool SaveLocalItem(ItemMetadata savingItem, CalendarRecord tc, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            errorCode = (int)SyncErrorCodes.SyncErrorCodes_Success;
            newLastWriteTimeUtc = DateTime.MinValue;

            // A recorded connection failure short-circuits before the manager check, as in
            // GetLocalItem.
            if (RemoteDeviceError.RemoteDeviceError_Success != _errorGlobal)
            {
                errorCode = (int)_errorGlobal;
                return false;
            }

            RemoteDeviceError remoteErrorCode = RemoteDeviceError.RemoteDeviceError_Success;
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Remote Sync Command Manager is null");
                throw new System.IO.IOException("0x0004 Cannot connect to remote device");
            }

            bool isCreatedItem = true;
            String savingUID = savingItem.Uri;

            if (localItems.ContainsKey(savingUID))
            {
                // Unless the device is known to lack time stamps, the current device copy is read
                // and its LastModifiedTimeUTC must match the cached time; a mismatch returns false
                // with errorCode still success, so nothing is written.
                if (null == _bIsSupportTimeStamp || (Boolean)_bIsSupportTimeStamp)
                {
                    bool containConvertFailed = false;
                    CalendarRecord remoteItem = GetRemoteCalendar(savingUID, ref containConvertFailed);
                    if (null == remoteItem)
                    {
                        if (RemoteDeviceError.RemoteDeviceError_Success != _errorGlobal)
                            errorCode = (int)_errorGlobal;
                        else
                            errorCode = (int)SyncErrorCodes.SyncErrorCodes_ConvertDataFail;
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", GetRemoteCalendar failed! " + savingUID);
                        return false;
                    }

                    // If nothing was cached yet the fresh copy becomes the cache entry, which
                    // GetCachedCalendar then returns for the merge below; an existing cached
                    // record is kept instead.
                    if (null == localItems[savingUID])
                    {
                        //Set localItems[itemUri] from the data which is get from device
                        localItems[savingUID] = remoteItem;
                    }

                    //If remote device is decided by LastModifiedTimeUTC, then if the time is equal, keep it as an update item.
                    //else, keep it as delete record or internal error.
                    //Sometimes even the revision is empty, we still want to process, but don't update the record is wrong!
                    if (DateTime.MinValue != remoteItem.LastModifiedTimeUTC &&
                        remoteItem.LastModifiedTimeUTC != localLastModificationTimesUtc[savingUID])
                        return false;
                }
                // Reached for every known Uri, including when the time-stamp check was skipped.
                isCreatedItem = false;
            }

            if (isCreatedItem)
            {
                List<String> icsList = new List<String>();
                // Encoding failure of the caller's record throws rather than returning false.
                if (!iCalendarConverter.CalendarRecord2iCalendar(tc, ref icsList))
                    throw new System.IO.IOException("0x6003 Cannot recognize the information got from remote device!");
                // The device returns the id it assigned; an empty or null result means the create
                // failed and remoteErrorCode says why.
                String newUri = _remoteSyncCmdMgr.CreateItemData(_strPairID, _syncType, icsList.ToArray(), ref remoteErrorCode);
                if (string.IsNullOrEmpty(newUri))
                {
                    // SetGlobalError returns false for success or an unknown pair, and then a
                    // generic conversion-failure code is reported, so errorCode is never left at
                    // success on this failure.
                    if (!SetGlobalError(ref remoteErrorCode))
                        remoteErrorCode = RemoteDeviceError.RemoteDeviceError_ConvertDataToErrorCodeFail;
                    errorCode = (int)remoteErrorCode;
                    return false;
                }
                else // Change the UID from local format to remote format
                {
                    // Rewriting the Uri makes the caller's metadata and the record follow the
                    // device's id from now on.
                    savingItem.Uri = newUri;
                    tc.UID = newUri;
                }
            }
            else
            {
                bool bConvertFailed = false;
                // Uses the cache, so the copy fetched in the time-stamp check is reused; an entry
                // that is still null is fetched now.
                CalendarRecord savingEvent = GetCachedCalendar(savingUID, ref bConvertFailed);
                if (null == savingEvent)
                {
                    // A failed fetch here reports the global error if the fetch recorded one,
                    // otherwise ConvertDataFail.
                    if (RemoteDeviceError.RemoteDeviceError_Success != _errorGlobal)
                        errorCode = (int)_errorGlobal;
                    else
                        errorCode = (int)SyncErrorCodes.SyncErrorCodes_ConvertDataFail;
                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", GetRemoteCalendar for merge failed! This calendar might be already deleted! " + savingUID);
                    return false;
                }

                bool isItemNeedUpdate = false;
                // Merges tc into the device record in place; isItemNeedUpdate reports whether the
                // merged result must be sent to the device.
                if (!ConvertAndroidCalendar.CalendarRecord2AndroidCalendar(tc, ref savingEvent, out isItemNeedUpdate))
                {
                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", CalendarRecord2AndroidCalendar failed! " + savingUID);
                    errorCode = (int)RemoteDeviceError.RemoteDeviceError_ConvertDataToErrorCodeFail;
                    return false;
                }
                // The merged record replaces the cache entry before any device call, so the cache
                // stays merged even if the update below fails.
                localItems[savingUID] = savingEvent;

                if (!isItemNeedUpdate) // Only merged data, no need to use remote API
                {
                    newLastWriteTimeUtc = DateTime.UtcNow;
                    modifiedItems.Add(savingItem.Uri);
                    return true;
                }

                List<String> icsList = new List<String>();
                if (!iCalendarConverter.CalendarRecord2iCalendar(savingEvent, ref icsList))
                    throw new System.IO.IOException("0x6003 Cannot recognize the information got from remote device!");

                // The id is passed by ref; the value left in savingUID after the call becomes
                // savingItem.Uri.
                if (!_remoteSyncCmdMgr.UpdateItemData(_strPairID, _syncType, ref savingUID, icsList.ToArray(), ref remoteErrorCode))
                {
                    if (!SetGlobalError(ref remoteErrorCode))
                        remoteErrorCode = RemoteDeviceError.RemoteDeviceError_ConvertDataToErrorCodeFail;
                    errorCode = (int)remoteErrorCode;
                    return false;
                }

                savingItem.Uri = savingUID;
            }

            newLastWriteTimeUtc = DateTime.UtcNow;
            modifiedItems.Add(savingItem.Uri);
            return true;
        }

        /// <summary>
        /// Deletes an item on the device. When the device is known to lack time stamps the delete
        /// is sent directly; otherwise the device copy is read first and deleted only if it has no
        /// time or its time equals the cached one, and a differing time returns false with
        /// errorCode success. On either path a failed delete that records no global error is only
        /// logged and the method still returns true.
        /// </summary>
        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            if (RemoteDeviceError.RemoteDeviceError_Success != _errorGlobal)
            {
                errorCode = (int)_errorGlobal;
                return false;
            }
            else
                errorCode = (int)SyncErrorCodes.SyncErrorCodes_Success;

            RemoteDeviceError remoteErrorCode = RemoteDeviceError.RemoteDeviceError_Success;
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Remote Sync Command Manager is null");
                throw new System.IO.IOException("0x0004 Cannot connect to remote device");
            }

            // Only an explicit false takes this path; null, meaning not yet asked, goes through
            // the time check.
            if (null != _bIsSupportTimeStamp && !((bool)_bIsSupportTimeStamp))
            {
                if (!_remoteSyncCmdMgr.DeleteItem(_strPairID, _syncType, itemUri, ref remoteErrorCode))
                {
                    if (!SetGlobalError(ref remoteErrorCode))
                        remoteErrorCode = RemoteDeviceError.RemoteDeviceError_ConvertDataToErrorCodeFail;
                    if (RemoteDeviceError.RemoteDeviceError_Success != _errorGlobal)
                    {
                        errorCode = (int)_errorGlobal;
                        return false;
                    }
                    else
                    {
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", failed to delete the calendar, event id:" + itemUri);
                    }
                }
            }
            else
            {
                bool containConvertFailed = false;
                // A failed read returns false; the code is the global error if the read recorded
                // one, otherwise the conversion-failure code.
                CalendarRecord remoteItem = GetRemoteCalendar(itemUri, ref containConvertFailed);
                if (null == remoteItem)
                {
                    if (RemoteDeviceError.RemoteDeviceError_Success != _errorGlobal)
                        errorCode = (int)_errorGlobal;
                    else
                        errorCode = (int)RemoteDeviceError.RemoteDeviceError_ConvertDataToErrorCodeFail;
                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", GetRemoteCalendar failed! This calendar might be already deleted! " + itemUri);
                    return false;
                }

                //When revision is empty, we still do the delete
                if (DateTime.MinValue == remoteItem.LastModifiedTimeUTC)
                {
                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", can not get the calendar's revision, event id:" + itemUri);
                    // As on the direct path, a failed delete returns false only when it produced a
                    // global error; otherwise the method goes on to return true.
                    if (!_remoteSyncCmdMgr.DeleteItem(_strPairID, _syncType, itemUri, ref remoteErrorCode))
                    {
                        if (!SetGlobalError(ref remoteErrorCode))
                            remoteErrorCode = RemoteDeviceError.RemoteDeviceError_ConvertDataToErrorCodeFail;
                        if (RemoteDeviceError.RemoteDeviceError_Success != _errorGlobal)
                        {
                            errorCode = (int)_errorGlobal;
                            Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", failed to delete the calendar, event id:" + itemUri);
                            return false;
                        }
                    }

                }
                else //If remote device is decided by LastModifiedTimeUTC, then if the time is equal, keep it as an update item.
                //else, keep it as delete record or internal error.
                if (remoteItem.LastModifiedTimeUTC == localLastModificationTimesUtc[itemUri])
                {
                    if (!_remoteSyncCmdMgr.DeleteItem(_strPairID, _syncType, itemUri, ref remoteErrorCode))
                    {
                        if (!SetGlobalError(ref remoteErrorCode))
                            remoteErrorCode = RemoteDeviceError.RemoteDeviceError_ConvertDataToErrorCodeFail;
                        if (RemoteDeviceError.RemoteDeviceError_Success != _errorGlobal)
                        {
                            errorCode = (int)_errorGlobal;
                            Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", failed to delete the calendar, event id:" + itemUri);
                            return false;
                        }
                    }

                }
                else
                {
                    // Times differ: the delete is refused, returning false while errorCode stays
                    // success.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads one event from the device and converts its iCalendar lines into a CalendarRecord
        /// whose UID is forced to strEventID. Returns null on any failure: a missing response
        /// (handing any device error to SetGlobalError), or a conversion that fails or throws,
        /// which also sets bConvertFailed. Only the conversion is inside the try.
        /// </summary>
        private CalendarRecord GetRemoteCalendar(String strEventID, ref bool bConvertFailed)
        {
            bConvertFailed = false;
            RemoteDeviceError remoteErrorCode = RemoteDeviceError.RemoteDeviceError_Success;

            string[] icsData = _remoteSyncCmdMgr.GetItemData(_strPairID, PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CALENDAR, strEventID, ref remoteErrorCode);
            if (null == icsData)
            {
                // Only a real error code is passed on; a null reply with success status just
                // returns null.
                if (RemoteDeviceError.RemoteDeviceError_Success != remoteErrorCode)
                    SetGlobalError(ref remoteErrorCode);
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Failed to get Item Data, event id:" + strEventID);
                return null;
            }

            try
            {
                CalendarRecord newEvent = new CalendarRecord();
                if (!iCalendarConverter.iCalendar2CalendarRecord(icsData, ref newEvent))
                {
                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(ICS format) to an CalendarRecord! event id:" + strEventID);
                    bConvertFailed = true;
                    return null;
                }
                newEvent.UID = strEventID;

                return newEvent;
            }
            catch (Exception ex)
            {
                Log.WriteLog("RemoteCalendarProvider", Level.Error,
                            MethodBase.GetCurrentMethod().Name + "iCalendar2CalendarRecord, has Exception: " + ex.Message +
                            "\r\nStackTrace: " + ex.StackTrace +
                            "\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE") +
                            "\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
                bConvertFailed = true;
                return null;
            }
        }

        /// <summary>
        /// Cache lookup with lazy fill: a known Uri whose record is null is fetched through
        /// GetRemoteCalendar and the result, possibly null again, is stored. Unknown Uris return
        /// null without touching bConvertFailed, so callers report them as missing rather than
        /// unconvertible.
        /// </summary>
        private CalendarRecord GetCachedCalendar(String strEventID, ref bool bConvertFailed)
        {
            if (localItems.ContainsKey(strEventID))
            {
                if (null == localItems[strEventID])
                    localItems[strEventID] = GetRemoteCalendar(strEventID, ref bConvertFailed);
                return localItems[strEventID];
            }
            return null;
        }

        /// <summary>
        /// Applies a batch of changes to the device and records each item's outcome in its
        /// UpdateItem.ErrorCode rather than in the return value. Items are sorted into refresh,
        /// create, update and delete lists, then sent in that order, each list in chunks bounded by
        /// MAX_BATCH_COUNT and MAX_BATCH_SIZE. Returns false only when there is no manager; a
        /// failed batch call returns true at once and leaves the remaining items with whatever code
        /// they had.
        /// </summary>
        protected override bool UpdateLocalBatchItems(List<UpdateItem> updateItems)
        {
            Log.WriteLog("RemoteCalendarProvider", Level.Error, "*******UpdateLocalBatchItems Start*******");
            RemoteDeviceError[] pErrorCode;

            //Storing the update items for better verification
            Dictionary<string, UpdateItem> updatesDic = new Dictionary<string, UpdateItem>();
            // Captured once, so every item created in this call gets the same LastWriteTimeUtc.
            DateTime nowTime = DateTime.UtcNow;

            List<string> createList = new List<string>();
            List<string> deleteList = new List<string>();
            List<string> modifiedList = new List<string>();
            List<string> refreshList = new List<string>();// for those only modify local Cache data

            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Remote Sync Command Manager is null");
                return false;
            }

            for (int i = 0; i < updateItems.Count; ++i)
            {
                UpdateItem newUpdateItem = updateItems[i];
                string itemUri = newUpdateItem.Item.Uri;
                //Create 
                //Duplicate Create will be a change item
                newUpdateItem.ErrorCode = (Int32)SyncErrorCodes.SyncErrorCodes_ConvertDataFail;
                // Each item starts as ConvertDataFail, so anything never answered keeps a failure
                // code; Dictionary.Add throws ArgumentException if two updates share a Uri.
                updatesDic.Add(itemUri, newUpdateItem);
                bool localItemNameFound = false;
                bool localItemFound = false;

                // A key with a null value counts as known but not fetched; this split decides
                // whether a Create can be merged now or needs a refresh first.
                if (localItems.ContainsKey(itemUri))
                {
                    localItemNameFound = true;
                    if (null != localItems[itemUri])
                    {
                        localItemFound = true;
                    }
                }

                switch (newUpdateItem.Kind)
                {
                    case SyncChangeKind.Create:
                        // A Create for a Uri the cache already knows is treated as a modification:
                        // merged into the cached record now if one is loaded, otherwise queued for
                        // refresh, where the merge happens after fetching.
                        if (!localItemNameFound)
                        {
                            createList.Add(itemUri);
                        }
                        else
                        {
                            modifiedList.Add(itemUri);
                            if (!localItemFound)
                            {
                                refreshList.Add(itemUri);
                            }
                            else
                            {
                                CalendarRecord mergedEvent = localItems[itemUri];
                                bool needUpdate = false;
                                // The merge works in place on the cached record; needUpdate is not
                                // consulted, so every merged item is sent in the update phase.
                                if (ConvertAndroidCalendar.CalendarRecord2AndroidCalendar(newUpdateItem.Data, ref mergedEvent, out needUpdate))
                                    localItems[itemUri] = mergedEvent;
                                else
                                    modifiedList.Remove(itemUri);   // keeps its starting error code
                            }
                        }
                        break;
                    case SyncChangeKind.Delete:
                        // Only Uris in the cache are deleted; anything else is marked UpdateFail
                        // without a device call. Kinds other than Create and Delete are not queued
                        // and keep ConvertDataFail.
                        if (localItemNameFound)
                            deleteList.Add(itemUri);
                        else
                        {
                            updatesDic[itemUri].ErrorCode = (Int32)SyncErrorCodes.SyncErrorCodes_UpdateFail; //16401;
                        }
                        break;
                    default:
                        break;
                }
            }

            {
                // Counts items queued in the create, update and delete phases; it is the numerator
                // of the progress reports, with updatesDic.Count as the total.
                int batchProcessedIndex = 0;

                if (refreshList.Count > 0)
                {
                    #region Refresh
                    // Refresh runs first because the update phase reads localItems, and refresh is
                    // what fills the entries for items not yet fetched.
                    for (int i = 0; i < refreshList.Count; )
                    {
                        // After cancellation each remaining item is marked with code 14 one by one
                        // and nothing more is sent; the create, update and delete loops do the
                        // same.
                        if (cancelSync)
                        {
                            updatesDic[refreshList[i]].ErrorCode = 14;
                            i += 1;
                            continue;
                        }
                        
                        //Refresh Local Cache
                        List<string> refreshEvents = new List<string>();
                        string[][] icsData = null;
                        pErrorCode = null;

                        int BatchCounter_values;
                        int BatchCounter_size;
                        // Same 100-key batching as the prefetch in UpdateLocalItems. After this
                        // loop i is one past the batch, so refreshList[i - BatchCounter_values +
                        // j] is the j-th key of the batch, the same as refreshEvents[j]; for
                        // example i 200, 100 values and j 5 give index 105.
                        for (BatchCounter_values = 0, BatchCounter_size = 0;
                            i < refreshList.Count && BatchCounter_values < MAX_BATCH_COUNT && BatchCounter_size < MAX_BATCH_SIZE;
                            ++BatchCounter_values, BatchCounter_size += 10, ++i)
                        {
                            refreshEvents.Add(refreshList[i]);
                        }
                        
                        Log.WriteLog("RemoteCalendarProvider", Level.Error,
                            "Prepare GetItemDataBatch " + (i- BatchCounter_values) + "->" + i + " / " + refreshList.Count +
                            " ; BatchCounter_Count=" + BatchCounter_values + " , BatchCounter_Size=" + BatchCounter_size);
                        // A failed call ends the whole method with true; items not yet handled
                        // keep their codes, including every queued create, update and delete.
                        if (!_remoteSyncCmdMgr.GetItemDataBatch(_syncType, refreshEvents.ToArray(), ref icsData, ref pErrorCode) || pErrorCode == null)
                        {
                            Log.WriteLog("RemoteCalendarProvider", Level.Error, "GetItemDataBatch return false or null");
                            return true;
                        }
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, "GetItemDataBatch success");
                        for (int j = 0; j < refreshEvents.Count; j++)
                        {
                            if (j >= pErrorCode.Length)
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error,
                                    "GetItemDataBatch result count fewer than the request count " + pErrorCode.Length + "<" + refreshEvents.Count +
                                    ", offset batchProcessedIndex from " + i + " to " + (i - (refreshEvents.Count - pErrorCode.Length)));
                                // Same rewind as in UpdateLocalItems: unanswered keys are
                                // requested again in the next batch.
                                i -= refreshEvents.Count - pErrorCode.Length;
                                break;
                            }

                            if (pErrorCode[j] == RemoteDeviceError.RemoteDeviceError_Success)
                            {
                                // Success is recorded before conversion and merge; a failed merge
                                // below overwrites it with ConvertDataToErrorCodeFail.
                                updatesDic[refreshList[i - BatchCounter_values + j]].ErrorCode = (int)pErrorCode[j];

                                CalendarRecord tce = new CalendarRecord();
                                // A conversion failure is only logged; the merge then runs on
                                // whatever the converter left in tce.
                                if (!iCalendarConverter.iCalendar2CalendarRecord(icsData[j], ref tce))
                                {
                                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(VCard format) to an CalendarRecord! event id:" + refreshEvents[j]);
                                }

                                bool bSuccessAndNeedUpdate = false;
                                // Merges the caller's data into the device copy in place, as
                                // SaveLocalItem does.
                                if (!ConvertAndroidCalendar.CalendarRecord2AndroidCalendar(updatesDic[refreshList[i - BatchCounter_values + j]].Data, ref tce, out bSuccessAndNeedUpdate))
                                {
                                    Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", CalendarRecord2AndroidCalendar merge failed! " + refreshList[i - BatchCounter_values + j]);
                                    updatesDic[refreshList[i - BatchCounter_values + j]].ErrorCode = (Int32)RemoteDeviceError.RemoteDeviceError_ConvertDataToErrorCodeFail;
                                }
                                tce.UID = refreshEvents[j];
                                // Fills only a still-null entry, so the update phase encodes this
                                // merged record.
                                if (null == localItems[refreshEvents[j]])
                                {
                                    localItems[refreshEvents[j]] = tce;
                                }
                            }
                            else
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error, "GetItemDataBatch " + j + "->" + refreshEvents[j] + " fail");
                                updatesDic[refreshList[i - BatchCounter_values + j]].ErrorCode = (int)pErrorCode[j];
                            }
                            base.SendBatchSyncProgressChanged(this, recordedProgress.ReportingProvider, recordedProgress.Stage, (uint)batchProcessedIndex, (uint)updatesDic.Count);
                        }
                    }
                    #endregion Refresh
                }

                if (createList.Count > 0)
                {
                    #region create
                    // Creates Uris the cache does not know. Each item is encoded before sending;
                    // items that fail get ConvertLocalDataFail and are left out of the batch
                    // without counting toward its limits.
                    for (int i = 0; i < createList.Count; )
                    {
                        if (cancelSync)
                        {
                            updatesDic[createList[i]].ErrorCode = 14;
                            i += 1;
                            continue;
                        }

                        string[] createdUri = null;
                        List<string> createEvents = new List<string>();
                        List<string[]> icsDataList = new List<string[]>();
                        pErrorCode = null;

                        int BatchCounter_values;
                        int BatchCounter_size;
                        // Here i moves on every item but the counters only on encoded ones, and
                        // the size counter sums real iCalendar string lengths. Example: items of
                        // 2000 characters each end the batch after 66 of them, since 65 make
                        // 130000, under 131072, and the 66th brings it to 132000.
                        for (BatchCounter_values = 0, BatchCounter_size = 0;
                            i < createList.Count && BatchCounter_values < MAX_BATCH_COUNT && BatchCounter_size < MAX_BATCH_SIZE;
                            ++i)
                        {
                            List<string> icsList = new List<string>();
                            if (iCalendarConverter.CalendarRecord2iCalendar(updatesDic[createList[i]].Data, ref icsList))
                            {
                                string[] icsArray = icsList.ToArray();
                                icsDataList.Add(icsArray);
                                createEvents.Add(createList[i]);
                                batchProcessedIndex += 1;
                                BatchCounter_values += 1;
                                foreach(string temp in icsArray)
                                {
                                    BatchCounter_size += temp.Length;
                                }
                            }
                            else
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Cannot recognize the information got from local pc! " + createList[i]);
                                updatesDic[createList[i]].ErrorCode = (Int32)SyncErrorCodes.SyncErrorCodes_ConvertLocalDataFail;
                            }
                        }

                        Log.WriteLog("RemoteCalendarProvider", Level.Error,
                            "Prepare CreateItemDataBatch " + (i- BatchCounter_values) + "->" + i + " / " + createList.Count +
                            " ; BatchCounter_Count=" + BatchCounter_values + " , BatchCounter_Size=" + BatchCounter_size);
                        // createdUri and pErrorCode come back from the device; the loop below
                        // walks createdUri and reads the same index in pErrorCode and
                        // createEvents.
                        if (!_remoteSyncCmdMgr.CreateItemDataBatch(_syncType, ref createdUri, icsDataList.ToArray(), ref pErrorCode) || pErrorCode == null)
                        {
                            Log.WriteLog("RemoteCalendarProvider", Level.Error, "CreateItemDataBatch return false or null");
                            return true;
                        }
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, "CreateItemDataBatch success");
                        for (int j = 0; j < createdUri.Length; j++)
                        {
                            if (pErrorCode[j] == RemoteDeviceError.RemoteDeviceError_Success)
                            {
                                // Results are mapped back through createEvents, which holds only
                                // the items that converted, in the order they were sent.
                                updatesDic[createEvents[j]].ErrorCode = (Int32)pErrorCode[j];
                                // On success the device's id replaces the Uri in both the metadata
                                // item and the record, as in SaveLocalItem.
                                updatesDic[createEvents[j]].Item.Uri = createdUri[j];
                                updatesDic[createEvents[j]].Data.UID = createdUri[j];

                                //Verify in Local Environment
                                updatesDic[createEvents[j]].LastWriteTimeUtc = nowTime;
                            }
                            else
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error, "CreateItemDataBatch " + j + "->" + createdUri[j] + " fail");
                                updatesDic[createEvents[j]].ErrorCode = (Int32)pErrorCode[j];
                            }
                        }
                        // One progress report per batch here and in the update and delete phases.
                        base.SendBatchSyncProgressChanged(this, recordedProgress.ReportingProvider, recordedProgress.Stage, (uint)batchProcessedIndex, (uint)updatesDic.Count);
                    }
                    #endregion create
                }

                if (modifiedList.Count > 0)
                {
                    #region update
                    // Sends the merged records of existing items; results are applied by position
                    // in updateEvents.
                    for (int i = 0; i < modifiedList.Count; )
                    {
                        if (cancelSync)
                        {
                            updatesDic[modifiedList[i]].ErrorCode = 14;
                            i += 1;
                            continue;
                        }
                        
                        List<string> updateEvents = new List<string>();
                        List<string[]> icsDataList = new List<string[]>();
                        pErrorCode = null;

                        int BatchCounter_values;
                        int BatchCounter_size;
                        // Batch limits are counted as in the create loop, and skipped items
                        // advance i only.
                        for (BatchCounter_values = 0, BatchCounter_size = 0;
                            i < modifiedList.Count && BatchCounter_values < MAX_BATCH_COUNT && BatchCounter_size < MAX_BATCH_SIZE;
                            ++i)
                        {
                            List<string> icsList = new List<string>();
                            // This encodes the merged copy in localItems. An entry left null by a
                            // failed refresh is skipped.
                            if (null != localItems[modifiedList[i]] && iCalendarConverter.CalendarRecord2iCalendar(localItems[modifiedList[i]], ref icsList))
                            {
                                string[] icsArray = icsList.ToArray();
                                icsDataList.Add(icsArray);
                                updateEvents.Add(modifiedList[i]);
                                batchProcessedIndex += 1;
                                BatchCounter_values += 1;
                                foreach (string temp in icsArray)
                                {
                                    BatchCounter_size += temp.Length;
                                }
                            }
                            else
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Cannot recognize the information got from local pc! " + modifiedList[i]);
                                updatesDic[modifiedList[i]].ErrorCode = (Int32)SyncErrorCodes.SyncErrorCodes_ConvertLocalDataFail;
                            }                           
                        }

                        Log.WriteLog("RemoteCalendarProvider", Level.Error,
                            "Prepare UpdateItemDataBatch " + (i - BatchCounter_values) + "->" + i + " / " + modifiedList.Count +
                            " ; BatchCounter_Count=" + BatchCounter_values + " , BatchCounter_Size=" + BatchCounter_size);
                        // The id and iCalendar arrays are parallel: updateEvents[k] goes with
                        // icsDataList[k].
                        if (!_remoteSyncCmdMgr.UpdateItemDataBatch(_syncType, updateEvents.ToArray(), icsDataList.ToArray(), ref pErrorCode) || pErrorCode == null)
                        {
                            Log.WriteLog("RemoteCalendarProvider", Level.Error, "UpdateItemDataBatch return false or null");
                            return true;
                        }
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, "UpdateItemDataBatch success");
                        // A short result array ends this loop; unanswered items keep their
                        // starting error code.
                        for (int j = 0; j < updateEvents.Count; j++)
                        {
                            if (j >= pErrorCode.Length)
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error,
                                    "UpdateItemDataBatch result count fewer than the request count " + pErrorCode.Length + "<" + updateEvents.Count);
                                break;
                            }

                            if (pErrorCode[j] == RemoteDeviceError.RemoteDeviceError_Success)
                            {
                                updatesDic[updateEvents[j]].ErrorCode = (Int32)pErrorCode[j];
                            }
                            else
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error, "UpdateItemDataBatch " + j + "->" + updateEvents[j] + " fail");
                                updatesDic[updateEvents[j]].ErrorCode = (Int32)pErrorCode[j];
                            }
                        }
                        base.SendBatchSyncProgressChanged(this, recordedProgress.ReportingProvider, recordedProgress.Stage, (uint)batchProcessedIndex, (uint)updatesDic.Count);
                    }
                    #endregion update
                }

                if (deleteList.Count > 0)
                {
                    #region delete
                    // Deletes the queued Uris on the device in batches built as in the refresh
                    // loop; every key sent counts toward batchProcessedIndex.
                    for (int i = 0; i < deleteList.Count; )
                    {
                        if (cancelSync)
                        {
                            updatesDic[deleteList[i]].ErrorCode = 14;
                            i += 1;
                            continue;
                        }
                        
                        List<string> deleteEvents = new List<String>();
                        pErrorCode = null;

                        int BatchCounter_values;
                        int BatchCounter_size;
                        for (BatchCounter_values = 0, BatchCounter_size = 0;
                            i < deleteList.Count && BatchCounter_values < MAX_BATCH_COUNT && BatchCounter_size < MAX_BATCH_SIZE;
                            ++BatchCounter_values, BatchCounter_size += 10, ++i)
                        {
                            deleteEvents.Add(deleteList[i]);
                            batchProcessedIndex += 1;
                        }

                        Log.WriteLog("RemoteCalendarProvider", Level.Error,
                            "Prepare DeleteItemDataBatch " + (i - BatchCounter_values) + "->" + i + " / " + deleteList.Count +
                            " ; BatchCounter_Count=" + BatchCounter_values + " , BatchCounter_Size=" + BatchCounter_size);
                        if (!_remoteSyncCmdMgr.DeleteItemDataBatch(_syncType, deleteEvents.ToArray(), ref pErrorCode) || pErrorCode == null)
                        {
                            Log.WriteLog("RemoteCalendarProvider", Level.Error, "DeleteItemDataBatch return false or null");
                            return true;
                        }
                        Log.WriteLog("RemoteCalendarProvider", Level.Error, "DeleteItemDataBatch success");
                        for (int j = 0; j < deleteEvents.Count; j++)
                        {
                            if (pErrorCode[j] == RemoteDeviceError.RemoteDeviceError_Success)
                            {
                                // deleteList[i - BatchCounter_values + j] is the same key as
                                // deleteEvents[j].
                                updatesDic[deleteList[i - BatchCounter_values + j]].ErrorCode = (Int32)pErrorCode[j];
                            }
                            else
                            {
                                Log.WriteLog("RemoteCalendarProvider", Level.Error, "DeleteItemDataBatch " + j + "->" + deleteEvents[j] + " fail");
                                updatesDic[deleteList[i - BatchCounter_values + j]].ErrorCode = (Int32)pErrorCode[j];
                            }
                        }
                        base.SendBatchSyncProgressChanged(this, recordedProgress.ReportingProvider, recordedProgress.Stage, (uint)batchProcessedIndex, (uint)updatesDic.Count);
                    }
                    #endregion delete
                }
            }

            Log.WriteLog("RemoteCalendarProvider", Level.Error, "*******UpdateLocalBatchItems End*******");
            return true;
        }

        /// <summary>
        /// Classifies a device error. ConnectionPause is first rewritten to the NonDLNA
        /// ConnectionLost code and then stored like the DLNA ConnectionLost and MBRBusy codes in
        /// _errorGlobal, and those return true. Success and Pair_Unknown return false, which most
        /// callers replace with ConvertDataToErrorCodeFail. Any other code returns true without
        /// being stored, so it fails only the current item.
        /// </summary>
        private bool SetGlobalError(ref RemoteDeviceError enumErrorCode)
        {
            switch (enumErrorCode)
            {
                case RemoteDeviceError.RemoteDeviceError_NonDLNA_Common_ConnectionPause:
                    enumErrorCode = RemoteDeviceError.RemoteDeviceError_NonDLNA_Common_ConnectionLost;
                    // go through
                    goto case RemoteDeviceError.RemoteDeviceError_DLNA_Common_ConnectionLost;
                case RemoteDeviceError.RemoteDeviceError_Success:
                case RemoteDeviceError.RemoteDeviceError_DLNA_Pair_Unknown:
                    return false;
                case RemoteDeviceError.RemoteDeviceError_DLNA_Common_ConnectionLost:
                case RemoteDeviceError.RemoteDeviceError_DLNA_x07_MBRBusy:
                    // Stores the value as it now stands, so for a pause the stored code is the
                    // NonDLNA ConnectionLost one.
                    _errorGlobal = enumErrorCode;
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// True only when Init reported batch support and the manager's own IsSupportBatch agreed
        /// during construction.
        /// </summary>
        public bool IsSupportBatch()
        {
            return _IsSupportBatch;
        }

        /// <summary>
        /// Written through ref by Init in the constructor and narrowed there; UpdateLocalItems
        /// reads it to decide on batch prefetching.
        /// </summary>
        private bool _IsSupportBatch = false;

    }
}
