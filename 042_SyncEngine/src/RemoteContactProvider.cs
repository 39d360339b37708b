/*
 * Makes a remote device's contact store act as the local replica of a Microsoft Sync Framework
 * contact provider by sending item reads, creates, updates and deletes through a PIM command
 * manager that is bound to one pair ID. The constructor sets up the session: it initialises,
 * resets and retries once if needed, confirms keep-alive and batch support, and points the
 * metadata files at a per-application directory. UpdateLocalItems builds the localItems cache from
 * the metadata store and the device's change list, where a null value means the contact has not
 * been fetched yet. GetLocalItem, SaveLocalItem and DeleteLocalItem work from that cache and fetch
 * contacts on demand. They share a sticky _errorGlobal, so once a disconnect-class error is
 * recorded, later calls fail fast. UpdateLocalBatchItems applies a whole change set in four
 * batched phases, and CleanUpRemoteCommandManager ends the session, after which every method finds
 * no manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QUARARO;
using BraraRo;
using TelriRen;
using RemoteSyncCommandManager;
using ProfileInfoStoreNS;
using Microsoft.Synchronization;
using RemotePIMProvider;
using SyncProviderPosition = Microsoft.Synchronization.SyncProviderPosition;


namespace SyncEngine
{
    /// <summary>
    /// The entry point of backup/restore handler for remote sync protocol like FTP/Bluetooth/WiFi
    /// 
    /// Agent should decide the synchronization behavior:
    /// 1. Add an item on server : i.e. Agent asks CP to add an item in the client device
    ///    Server: Process item added
    ///    Client: Process item deleted
    ///  
    /// 2. Modify an item on server : i.e. Agent asks CP to modify an item in the client device
    ///    Server: Process item modified
    ///    Client: Process item modified
    /// 
    /// 3. Conflict on Client : i.e. CP asks Agentto delete an item in the the client device
    ///    Server: Do nothing
    ///    Client: Process item deleted conflict(For QUARARO to resolve)
    /// 
    /// 4. Delete an item on server: i.e. Agent asks CP to delete an item in the the client device
    ///    Server: Do nothing
    ///    Client: Process item deleted
    /// </summary>
    public class RemoteContactProvider : ContactProvider, IRemotePIMProvider
    {
        /// <summary>
        /// Sent with every item and report command, so the device side always treats the data as
        /// contacts.
        /// </summary>
        const RemoteSyncCommandManager.PIMCommandManager.SYNC_TYPE _syncType = RemoteSyncCommandManager.PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CONTACT;
        /// <summary>
        /// Null after a failed constructor init or after CleanUpRemoteCommandManager. Each public
        /// and override method checks it first: report methods then return false,
        /// UpdateLocalBatchItems returns false, and the item methods throw IOException 0x0004.
        /// </summary>
        RemoteSyncCommandManager.PIMCommandManager _remoteSyncCmdMgr;
        /// <summary>
        /// Copy of the pair ID taken after a successful Init. Item commands use this copy, while
        /// the report and cleanup methods read PairID from the manager directly.
        /// </summary>
        string _strPairID;
        bool _bIsSupportWorkingThread;
        /// <summary>
        /// Ends up true only when Init turned it on and the manager's own IsSupportKeepAlive check
        /// also returns true.
        /// </summary>
        bool _bIsSupportKeepAlive;
        /// <summary>
        /// Sticky device error set by SetGlobalError for disconnect, general-failure and
        /// item-not-found results. While it is not NONE, GetLocalItem, SaveLocalItem and
        /// DeleteLocalItem return it at once without contacting the device. Only UpdateLocalItems
        /// resets it.
        /// </summary>
        RemoteDeviceError _errorGlobal;
        // Dictionary of changed items
        Dictionary<string, RemoteSyncCommandManager.PIMCommandManager.ITEM_STATUS> dictionaryChangeList;
        // Used to force GetChangeList when previous IO fails in UpdateLocalItem
        bool dicAutoUpdateFailed;
        // Support batch mode
        bool _IsSupportBatch;

        /// <summary>
        /// strDeviceProperties is handed unchanged to the command manager factory. Every failure
        /// here ends in an IOException whose message starts with a hex code, so callers can tell
        /// the stage that failed.
        /// </summary>
        public RemoteContactProvider(string providerUri, string strDeviceProperties)
            : base(providerUri)
        {
            // Null means the device has not been asked yet. UpdateLocalItems fills it in, and
            // until then SaveLocalItem and DeleteLocalItem treat null like true and take the
            // revision-checking path.
            _bIsSupportTimeStamp = null;
            modifiedItems = new List<string>();
            // Batch limits shared by all batch loops: at most 100 items, or a running size of
            // 131072 (128 × 1024). Only the create and update phases measure real vCard
            // characters; other loops count 10 per item.
            MAX_BATCH_COUNT = 100;
            MAX_BATCH_SIZE = 1024 * 128;

            RemoteDeviceError error = RemoteDeviceError.E_DEVICE_ERROR_NONE;
            // The second argument is null. The factory result is the only connection object this
            // provider owns.
            _remoteSyncCmdMgr = RemoteSyncCommandManager.PIMCommandManager.CreatePIMCommandManager(strDeviceProperties, null);
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name
                    + ", failed to create WiFi Command Manager, device property:" + strDeviceProperties);
                throw new IOException("0x0003 Cannot connect to remote device");
            }

            // Every later command is keyed by the pair ID, so an empty one is rejected before Init
            // is even tried.
            if (string.IsNullOrEmpty(_remoteSyncCmdMgr.PairID))
            {
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name
                    + ", PIM Command Manager's pair id is null");
                throw new IOException("0x6004 Cannot connect to remote device");
            }

            // Init fills the keep-alive and batch flags through ref. Those values are only
            // candidates, and both are checked again with the manager below.
            if (!_remoteSyncCmdMgr.Init(_remoteSyncCmdMgr.PairID, ref error, ref _bIsSupportKeepAlive, ref _IsSupportBatch))
            {
                bool bResetSuccess = false;
                // One recovery attempt: reset the server status for this pair, then Init again.
                // Only when both steps succeed does construction go on; a second Init failure is
                // not retried.
                if (_remoteSyncCmdMgr.ResetServerStatus(_remoteSyncCmdMgr.PairID, ref error))
                {
                    if (_remoteSyncCmdMgr.Init(_remoteSyncCmdMgr.PairID, ref error, ref _bIsSupportKeepAlive, ref _IsSupportBatch))
                    {
                        bResetSuccess = true;
                    }
                }
                if (!bResetSuccess)
                {
                    Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name
                        + ", failed to init/reset/init WiFi Command Manager, pairID:" + _remoteSyncCmdMgr.PairID);
                    // The manager is dropped before throwing, so the object is never left with a
                    // half-initialised connection.
                    _remoteSyncCmdMgr = null;
                    throw new IOException("0x6000 Cannot connect to remote device");
                }
            }
            _strPairID = _remoteSyncCmdMgr.PairID;
            _bIsSupportWorkingThread = _remoteSyncCmdMgr.IsSupportTimeStamp();
            Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name
                + ", _bIsSupportWorkingThread:" + _bIsSupportWorkingThread);

            // bIsSupportKeepAlive is on for WiFi sync
            if (_bIsSupportKeepAlive)
            {
                // Check if server is really support keep alive
                _bIsSupportKeepAlive = _remoteSyncCmdMgr.IsSupportKeepAlive();
            }

            // Batch mode needs both the Init answer and IsSupportBatch to be true. This flag later
            // decides whether UpdateLocalItems prefetches, and IsSupportBatch reports it to
            // callers.
            if (_IsSupportBatch)
            {
                _IsSupportBatch = _remoteSyncCmdMgr.IsSupportBatch();
            }

            Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name
                + ", _bIsSupportKeepAlive:" + _bIsSupportKeepAlive);
            // Applies the final keep-alive decision to the connection's timeout handling, after
            // both checks above.
            _remoteSyncCmdMgr.ReSetKeepAliveTimeOut(_bIsSupportKeepAlive);
            // Must run after the manager exists, because the directory name depends on the
            // manager's RemotePimApplication.
            InitMetadataStoreWithRemoteApp();
        }

        /// <summary>
        /// Tri-state: null means not asked yet. False sends DeleteLocalItem down the direct-delete
        /// path and makes SaveLocalItem skip the pre-save revision fetch.
        /// </summary>
        bool? _bIsSupportTimeStamp;
        /// <summary>
        /// URIs of contacts written in the current pass, added by SaveLocalItem on every successful
        /// save and cleared when UpdateLocalItems rebuilds the cache.
        /// </summary>
        List<string> modifiedItems;
        int MAX_BATCH_COUNT, MAX_BATCH_SIZE;

        /// <summary>
        /// Ends the session and releases the manager. A second call does nothing because the
        /// manager is then null.
        /// </summary>
        public void CleanUpRemoteCommandManager(bool bForcely)
        {
            RemoteDeviceError deviceError = RemoteDeviceError.E_DEVICE_ERROR_NONE;
            if (null != _remoteSyncCmdMgr)
            {
                // Finish is sent on a normal cleanup. On a forced cleanup it is sent only for a
                // USBCommandManager; other transports skip the finish handshake.
                if (false == bForcely || _remoteSyncCmdMgr is USBCommandManager)
                {
                    // not to send finish when Halt Sync is requested
                    if (!string.IsNullOrEmpty(_remoteSyncCmdMgr.PairID))
                    {
                        try
                        {
                            // A failed or throwing Finish is only logged, so resources below are
                            // always released once a manager exists.
                            if (!_remoteSyncCmdMgr.Finish(_remoteSyncCmdMgr.PairID, ref deviceError))
                            {
                                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name
                                    + ", failed to finish Remote Command Manager, pairID:" + _remoteSyncCmdMgr.PairID);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                ", failed to send finish Remote Command Manager, pairID:" + _remoteSyncCmdMgr.PairID + ", ex:" + ex.Message);
                        }
                    }
                }
                // Runs whether or not Finish was sent. Nulling the field afterwards makes every
                // later call take its no-manager branch.
                _remoteSyncCmdMgr.CleanUpResources();
                _remoteSyncCmdMgr = null;
            }
        }

        /// <summary>
        /// IRemotePIMProvider, which report progress to local
        /// </summary>
        public void RemoteProgressReport(SyncProviderPosition reportingProvider, SessionProgressStage stage, uint completedWork, uint totalWork)
        {
            // Converts the sync framework's progress enums into the command manager's own enums
            // and forwards them. Nothing is sent when there is no manager.
            if (null != _remoteSyncCmdMgr)
            {
                PIMCommandManager.SYNC_PROVIDER_POSITION remoteReportingProvider = PIMCommandManager.SYNC_PROVIDER_POSITION.SYNC_PROVIDER_POSITION_OTHER;
                // Starting value that stays in place for any stage the switch below does not
                // match, so unknown stages are reported as pre-processing.
                PIMCommandManager.SYNC_PROGRESS_STAGE remoteStage = PIMCommandManager.SYNC_PROGRESS_STAGE.SYNC_PROGRESS_STAGE_PRE_PROCESSING;
                switch (reportingProvider)
                {
                    case SyncProviderPosition.Local:
                        remoteReportingProvider = PIMCommandManager.SYNC_PROVIDER_POSITION.SYNC_PROVIDER_POSITION_LOCAL;
                        break;
                    case SyncProviderPosition.Remote:
                        remoteReportingProvider = PIMCommandManager.SYNC_PROVIDER_POSITION.SYNC_PROVIDER_POSITION_REMOTE;
                        break;
                    default:
                        remoteReportingProvider = PIMCommandManager.SYNC_PROVIDER_POSITION.SYNC_PROVIDER_POSITION_OTHER;
                        break;
                }
                // Only the three change-processing stages are mapped. Anything else keeps the
                // pre-processing value set above.
                switch (stage)
                {
                    case SessionProgressStage.PreProcessingChanges:
                        remoteStage = PIMCommandManager.SYNC_PROGRESS_STAGE.SYNC_PROGRESS_STAGE_PRE_PROCESSING;
                        break;
                    case SessionProgressStage.ProcessingChanges:
                        remoteStage = PIMCommandManager.SYNC_PROGRESS_STAGE.SYNC_PROGRESS_STAGE_PROCESSING;
                        break;
                    case SessionProgressStage.PostProcessingChanges:
                        remoteStage = PIMCommandManager.SYNC_PROGRESS_STAGE.SYNC_PROGRESS_STAGE_POST_PROCESSING;
                        break;
                }
                _remoteSyncCmdMgr.ProgressReport(_remoteSyncCmdMgr.PairID, _syncType, remoteReportingProvider,
                    remoteStage, completedWork, totalWork);
            }
        }

        /// <summary>
        /// Passes the conflicts to the device and lets it fill resList with resolutions through
        /// ref. It returns false without touching resList when the session has ended.
        /// </summary>
        public bool ConflictReport(List<QUARARO.ConflictInfo> conflictList, ref List<QUARARO.ConflictResolutionSave> resList)
        {
            if (null != _remoteSyncCmdMgr)
            {
                return _remoteSyncCmdMgr.ConflictInfo(_remoteSyncCmdMgr.PairID, conflictList, ref resList);
            }
            return false;
        }

        /// <summary>
        /// Forwards the skipped items to the device. False means no manager or a failed send.
        /// </summary>
        public bool SkippedItemsReport(List<SkippedItem> skipList)
        {
            if (null != _remoteSyncCmdMgr)
            {
                return _remoteSyncCmdMgr.SkippedItemsReport(_remoteSyncCmdMgr.PairID, skipList);
            }
            return false;
        }

        /// <summary>
        /// Forwards a numeric error code to the device. It returns false once the manager has been
        /// cleaned up.
        /// </summary>
        public bool ErrorCodeReport(int error)
        {
            if (null != _remoteSyncCmdMgr)
            {
                return _remoteSyncCmdMgr.ErrorReport(_remoteSyncCmdMgr.PairID, error);
            }
            return false;
        }

        /// <summary>
        /// Deliberately empty: this provider creates no local items up front.
        /// </summary>
        protected override void GenerateRequiredLocalItems(List<string> itemUri)
        {
            // Not used
        }

        /// <summary>
        /// Left empty. In this class the metadata file paths are set by
        /// InitMetadataStoreWithRemoteApp during construction.
        /// </summary>
        protected override void InitMetadataStore()
        {
            // NOT TO INIT AS A HOST
        }

        /// <summary>
        /// Keeps knowledge, metadata, replica ID and tick count files in one directory per provider
        /// URI.
        /// </summary>
        private void InitMetadataStoreWithRemoteApp()
        {
            string fullPath = GenericSyncProvider.MetadataDir + "\\" + providerUri;
            // When the device names a PIM application, its enum name is appended after a hyphen.
            // Each application then gets its own directory and its own sync history.
            if (_remoteSyncCmdMgr.RemotePimApplication != PIMCommandManager.PIMApplication.PIM_APPLICATION_NONE)
            {
                fullPath += "-" + _remoteSyncCmdMgr.RemotePimApplication.ToString();
            }
            // Creates the directory if needed; an existing directory is left as it is, so repeated
            // constructions reuse the same files.
            Directory.CreateDirectory(fullPath);
            KnowledgeFilePath = Path.Combine(fullPath, "Knowledge.msf");
            MetadataFilePath = Path.Combine(fullPath, "Metadata.msf");
            ReplicaIdFilePath = Path.Combine(fullPath, "ReplicaId.msf");
            TickCountFilePath = Path.Combine(fullPath, "TickCount.msf");
        }

        /// <summary>
        /// Fills localItems and localLastModificationTimesUtc for this pass. It starts from
        /// metadata entries that are not tombstones, then applies the device's change list and, in
        /// batch mode, prefetches the changed contacts.
        /// </summary>
        protected override void UpdateLocalItems()
        {
            // Cache reuse: once localItems holds entries and the last attempt did not fail, later
            // calls keep the existing cache. A failed change-list fetch sets dicAutoUpdateFailed,
            // which forces a full rebuild next time.
            if ((!dicAutoUpdateFailed) && (localItems.Count > 0))
            {
                return;
            }
            dicAutoUpdateFailed = false;

            // The only place the sticky error is cleared. Reaching this line starts a fresh pass
            // for GetLocalItem, SaveLocalItem and DeleteLocalItem.
            _errorGlobal = RemoteDeviceError.E_DEVICE_ERROR_NONE;
            RemoteDeviceError error = RemoteDeviceError.E_DEVICE_ERROR_NONE;
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ", Remote Sync Command Manager is null");
                throw new IOException("0x0004 Cannot connect to remote device");
            }

			// The account check runs only before the change list has been fetched and not during
			// conflict handling. An empty or missing account skips it.
			if ((dictionaryChangeList == null) && (!isConflictHandling))
			{
				string strTargetAccountDevice = string.Empty;
				if (_remoteSyncCmdMgr.GetGmsAccount(ref strTargetAccountDevice, ref error) && !string.IsNullOrEmpty(strTargetAccountDevice))
				{
					// Account exist in remote device
					Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", GMS account is " + strTargetAccountDevice);

					ProfileInfoStore store = ProfileInfoStore.Instance;
					store.OpenProfileInfoStore();
					ProfileInfo profileInfo;
					// When the profile store already holds a profile for the device's account,
					// this provider refuses to sync and throws IOException 0x0016 with the account
					// in the message.
					if (store.TryGetProfileInfoByDevice(strTargetAccountDevice, out profileInfo))
					{
						throw new IOException("0x0016 " + strTargetAccountDevice + " is already in Google sync");
					}
				}
			}

            // A metadata store with no entries marks the first sync. That choice picks the full
            // change list over the timestamp query and controls whether deletes are skipped below.
            bool bFirstSync = metadataStore.NumEntries <= 0;

            DateTime timeStamp = DateTime.MinValue;
            DateTime currentTime = DateTime.UtcNow;

            // Both maps are rebuilt from scratch, so entries from an earlier pass never carry
            // over.
            localItems.Clear();
            localLastModificationTimesUtc.Clear();
            // Clear the local items
            modifiedItems.Clear();

            // Asked once per instance. The cached answer also steers SaveLocalItem and
            // DeleteLocalItem.
            if (!_bIsSupportTimeStamp.HasValue)
            {
                _bIsSupportTimeStamp = _remoteSyncCmdMgr.IsSupportTimeStamp();
            }

            // Seeds the cache from live metadata and records the newest LastWriteTimeUtc as the
            // query timestamp. For entries written at 10:00, 12:00 and 11:00 the loop ends with
            // 12:00, and MinValue stays only when every entry is a tombstone.
            foreach (ItemMetadata itemMetadata in metadataStore)
            {
                if (!itemMetadata.IsTombstone)
                {
                    // Null is the "not fetched yet" marker. GetCachedContact replaces it by
                    // reading the contact from the device on first use.
                    localItems[itemMetadata.Uri] = null;
                    localLastModificationTimesUtc[itemMetadata.Uri] = itemMetadata.LastWriteTimeUtc;
                    if (timeStamp == DateTime.MinValue)
                    {
                        timeStamp = itemMetadata.LastWriteTimeUtc;
                    }
                    else if (timeStamp < itemMetadata.LastWriteTimeUtc)
                    {
                        timeStamp = itemMetadata.LastWriteTimeUtc;
                    }
                }
            }

            // Conflict resolution needs only the metadata-based cache, so no change list is
            // requested.
            if (isConflictHandling)
            {
                // It is only for resolving conflict
                return;
            }

            // The list is requested only while the field is null. It is cleared rather than nulled
            // at the end, so after one successful fetch later calls find an empty list and return
            // at the emptiness check.
            if (dictionaryChangeList == null)
            {
                // Incremental query from the newest known write time only when the device supports
                // timestamps and a sync history exists. Otherwise the full change list is
                // requested.
                if (_bIsSupportTimeStamp.Value && (!bFirstSync))
                {
                    dictionaryChangeList = _remoteSyncCmdMgr.GetChangeListByTimeStamp(_strPairID, RemoteSyncCommandManager.PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CONTACT, 
                        timeStamp, ref error);
                }
                else
                {
                    dictionaryChangeList = _remoteSyncCmdMgr.GetChangeList(_strPairID, RemoteSyncCommandManager.PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CONTACT, ref error);
                }
            }
            // A null list sets dicAutoUpdateFailed so the next call rebuilds and retries, then
            // throws. The device's own error code is used when it gave one, else 0x6003.
            if (null == dictionaryChangeList)
            {
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ", Failed to get Change List, pair id:" + _strPairID +
                    ", type:" + RemoteSyncCommandManager.PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CONTACT.ToString("G") +
                    ", timeStamp?" + timeStamp.ToString());
                this.dicAutoUpdateFailed = true;

                if (error != RemoteDeviceError.E_DEVICE_ERROR_NONE)
                {
                    // Formats the error number as four upper-case hex digits, so error 26 becomes
                    // "0x001A" at the start of the message.
                    throw new IOException(String.Format("0x{0:X4}", (int)error) + " Cannot get information from remote device");
                }
                else
                {
                    throw new IOException("0x6003 Cannot get information from remote device");
                }
            }

            // With no changes, the cache holds only the metadata entries, all with null values. No
            // fetching happens and the list is left as it is.
            if (0 == dictionaryChangeList.Count)
            {
                // Avoid a round with no information
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                   ", Change List is empty, pair id:" + _strPairID +
                   ", type:" + RemoteSyncCommandManager.PIMCommandManager.SYNC_TYPE.SYNC_TYPE_CONTACT);
                return;
            }

            // Push
            if (bFirstSync)
            {
                // First sync: every listed contact is taken as present on the device with the
                // current time as its modification time. Deleted entries are ignored because
                // nothing was known about them before.
                foreach (KeyValuePair<string, RemoteSyncCommandManager.PIMCommandManager.ITEM_STATUS> keyValuePair in dictionaryChangeList)
                {
                    if (RemoteSyncCommandManager.PIMCommandManager.ITEM_STATUS.ITEM_STATUS_DELETED == keyValuePair.Value)
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                            ", Skip delete change in first sync:" + keyValuePair.Key);
                        continue;
                    }
                    string strEventID = keyValuePair.Key;
                    localItems[strEventID] = null;
                    localLastModificationTimesUtc[strEventID] = currentTime;
                }
            }
            // Pull
            else
            {
                // Later syncs merge the change list into the metadata-based cache. Existing
                // contacts are refreshed or removed; unknown contacts are added unless they are
                // marked deleted.
                foreach (KeyValuePair<string, RemoteSyncCommandManager.PIMCommandManager.ITEM_STATUS> keyValuePair in dictionaryChangeList)
                {
                    string strEventID = keyValuePair.Key;
                    RemoteSyncCommandManager.PIMCommandManager.ITEM_STATUS changeType = keyValuePair.Value;
                    DateTime lastModifyTime = DateTime.MinValue;
                    // Presence in localLastModificationTimesUtc, which was just built from live
                    // metadata, decides whether the contact is already known.
                    if (localLastModificationTimesUtc.TryGetValue(strEventID, out lastModifyTime))
                    {
                        // The item exists on client
                        if (RemoteSyncCommandManager.PIMCommandManager.ITEM_STATUS.ITEM_STATUS_DELETED != changeType)
                        {
                            // Resetting the value to null forces a fresh fetch. The current time
                            // replaces the metadata time, so the contact looks newer than its last
                            // recorded write.
                            localItems[strEventID] = null;
                            localLastModificationTimesUtc[strEventID] = currentTime;
                        }
                        else
                        {
                            // The item was deleted on remote side but it still exists on client
                            localItems.Remove(strEventID);
                            // A contact deleted on the device is dropped from both maps, so the
                            // pass no longer reports it as present.
                            localLastModificationTimesUtc.Remove(strEventID);
                        }
                    }
                    else
                    {
                        // The item does not exist on client
                        if (changeType == RemoteSyncCommandManager.PIMCommandManager.ITEM_STATUS.ITEM_STATUS_MODIFIED ||
                            RemoteSyncCommandManager.PIMCommandManager.ITEM_STATUS.ITEM_STATUS_ADDED == changeType)
                        {
                            // A new or changed contact this replica did not know yet joins the
                            // cache with the current time and is fetched later.
                            localItems[strEventID] = null;
                            localLastModificationTimesUtc[strEventID] = currentTime;
                        }
                        else
                        {
                            // Only logged: a delete for an unknown contact has nothing to remove.
                            Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                ", [Error] Non-Exist item but marked as Deleted, " + strEventID);
                        }
                    }
                }
            }

            // Prefetch only runs in batch mode and only for cached IDs that also appear in the
            // change list. Unchanged contacts stay null and are fetched one at a time on demand.
            if (localItems.Count > 0 && _IsSupportBatch)
            {
                List<string> reallyModifiedItems = new List<string>();
                foreach (string id in localItems.Keys)
                {
                    if (dictionaryChangeList.ContainsKey(id))
                    {
                        reallyModifiedItems.Add(id);
                    }
                }
                int batchProcessedIndex = 0;
                while (batchProcessedIndex < reallyModifiedItems.Count && !cancelSync)
                {
                    List<string> batchIDs = new List<string> { };
                    string[][] results = null;
                    RemoteDeviceError[] remoteresults = null;
                    int BatchCounter_Count = 0, BatchCounter_Size = 0;
                    // Fills one batch. The size estimate adds 10 per ID, so it reaches only 1000
                    // at 100 items and the count limit always ends the batch. With 250 IDs the
                    // batches are 0–100, 100–200 and 200–250.
                    for (; batchProcessedIndex < reallyModifiedItems.Count && BatchCounter_Count < MAX_BATCH_COUNT && BatchCounter_Size < MAX_BATCH_SIZE; ++BatchCounter_Count)
                    {
                        batchIDs.Add(reallyModifiedItems[batchProcessedIndex]);
                        BatchCounter_Size += 10; // predict reqest data size from req count
                        ++batchProcessedIndex;
                    }
                    Log.WriteLog("RemoteContactProvider", Level.INFO, "Prepare GetItemDataBatch " + (batchProcessedIndex - BatchCounter_Count) + "->" + batchProcessedIndex + " / " + reallyModifiedItems.Count + " ; BatchCounter_Count=" + BatchCounter_Count + " , BatchCounter_Size=" + BatchCounter_Size);
                    if (_remoteSyncCmdMgr.GetItemDataBatch(_syncType, batchIDs.ToArray(), ref results, ref remoteresults) && remoteresults != null)
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "GetItemDataBatch success");
                        for (int i = 0; i < batchIDs.Count; ++i)
                        {
                            // When the device returns fewer results than IDs, the index is moved
                            // back by the shortfall so the missing IDs go out again in the next
                            // batch. Example: IDs 200–299 sent, 80 results back, index rewound
                            // from 300 to 280.
                            if (i >= remoteresults.Length)
                            {
                                Log.WriteLog("RemoteContactProvider", Level.INFO, "GetItemDataBatch result count fewer than the request count " + remoteresults.Length + "<" + batchIDs.Count + ", offset batchProcessedIndex from " + batchProcessedIndex + " to " + (batchProcessedIndex - (batchIDs.Count - remoteresults.Length)));
                                batchProcessedIndex -= batchIDs.Count - remoteresults.Length;
                                break;
                            }
                            if (remoteresults[i] == RemoteDeviceError.E_DEVICE_ERROR_NONE)
                            {
                                BraraRo.ContactRecord contactRecord = new BraraRo.ContactRecord();
                                // A failed vCard conversion is only logged here. The record is
                                // still stored under its ID.
                                if (!BraraRo.VCard21.VCard2ContactRecord(results[i], ref contactRecord))
                                {
                                    Log.WriteLog("RemoteContactProvider", Level.INFO,
                                    System.Reflection.MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(VCard format) to an ContactRecord! event id:" + batchIDs[i]);
                                }
                                contactRecord.ContactID = batchIDs[i];
                                // A contact already loaded is kept, so a prefetch never overwrites
                                // a record.
                                if (localItems[batchIDs[i]] == null)
                                {
                                    localItems[batchIDs[i]] = contactRecord;
                                }
                            }
                            else
                            {
                                Log.WriteLog("RemoteContactProvider", Level.INFO, "GetItemDataBatch " + i + "->" + batchIDs[i] + " fail");
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "GetItemDataBatch return false or null");
                    }
                    // Progress is the index after any rewind, out of all prefetch IDs. The loop
                    // also stops early when cancelSync is set.
                    SendUpdateLocalProgressReport(this, batchProcessedIndex, reallyModifiedItems.Count);
                }
            }
            // Emptied, not nulled, so this instance does not ask the device for the change list
            // again.
            dictionaryChangeList.Clear();
        }

        /// <summary>
        /// Returns the cached contact, fetching it from the device if it has not been loaded yet.
        /// The int error code tells the caller why a null came back.
        /// </summary>
        protected override BraraRo.ContactRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            // A recorded sticky error wins over everything else, so no device call is made once
            // the session has failed.
            if (_errorGlobal != RemoteDeviceError.E_DEVICE_ERROR_NONE)
            {
                errorCode = (int)_errorGlobal;
                return null;
            }
            errorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_NONE;
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ", Remote Sync Command Manager is null");
                throw new IOException("0x0004 Cannot connect to remote device");
            }
            bool bConvertFailed = false;
            // A contact that is not in the cache also yields null, without a device call, and is
            // then reported as GET_ITEM_FAILED.
            BraraRo.ContactRecord contactRecord = GetCachedContact(itemUri, ref bConvertFailed);
            if (null != contactRecord)
            {
                return contactRecord;
            }
            // Separates a contact that came back but could not be parsed from one that could not
            // be fetched at all.
            if (bConvertFailed)
            {
                errorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_CONVERT_FAILED;
            }
            else
            {
                errorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_GET_ITEM_FAILED;
            }
            return null;
        }

        /// <summary>
        /// Save the item to local
        /// </summary>
        /// <param name="savingItem">Internal Item, which is the wrapper of the backup item</param>
        /// <param name="tc">The backup item for backup/restore, externally, we give it a better name for being Item</param>
        /// <param name="newLastWriteTimeUtc">The last modify time of the new saved item</param>
        /// <param name="errorCode">If there is any error, the error code should be specified</param>
        /// <returns>True if the item is successfully saved, False is a fatal error happens</returns>
        protected override bool SaveLocalItem(ItemMetadata savingItem, BraraRo.ContactRecord tc, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            // Outputs are reset first so every early return leaves defined values. A false return
            // with errorCode NONE means the save was skipped, not that the device failed.
            errorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_NONE;
            newLastWriteTimeUtc = DateTime.MinValue;
            if (_errorGlobal != RemoteDeviceError.E_DEVICE_ERROR_NONE)
            {
                errorCode = (int)_errorGlobal;
                return false;
            }

            RemoteDeviceError error = RemoteDeviceError.E_DEVICE_ERROR_NONE;
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ", Remote Sync Command Manager is null");
                throw new IOException("0x0004 Cannot connect to remote device");
            }

            bool bCreate = true;
            string strEventID = savingItem.Uri;
            // A URI already in the cache means update; any other URI means the contact is created
            // on the device.
            if (localItems.ContainsKey(strEventID))
            {
                bCreate = false;
                // Unless the device is known to lack timestamps, the current device copy is read
                // fresh, not from the cache, to compare its revision before writing.
                if (_bIsSupportTimeStamp == null || _bIsSupportTimeStamp.Value == true)
                {
                    bool bConvertFailed = false;
                    // A fetch failure returns the sticky error if one was recorded, otherwise
                    // CONVERT_FAILED.
                    BraraRo.ContactRecord contactRecord = GetRemoteContact(strEventID, ref bConvertFailed);
                    if (null == contactRecord)
                    {
                        if (_errorGlobal != RemoteDeviceError.E_DEVICE_ERROR_NONE)
                        {
                            errorCode = (int)_errorGlobal;
                        }
                        else
                        {
                            errorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_CONVERT_FAILED;
                        }
                        Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                        ", GetRemoteContact failed! " + strEventID);
                        return false;
                    }
                    // Fills an empty cache slot with the fresh copy so the merge below can reuse
                    // it; an already loaded record is kept.
                    if (localItems[strEventID] == null)
                    {
                        localItems[strEventID] = contactRecord;
                    }
                    // When the device revision differs from the recorded modification time, the
                    // contact changed after this pass began and the save is refused without
                    // writing. A missing revision skips this check.
                    if (contactRecord.Revision.HasValue && (contactRecord.Revision != localLastModificationTimesUtc[strEventID]))
                    {
                        return false;
                    }
                }
            }

            // When the item does not exist => create new item
            if (bCreate)
            {
                // The incoming record must convert to vCard lines before anything is sent; a
                // conversion failure throws IOException 0x6003 instead of returning an error code.
                List<string> lstReceivedVCard = new List<string>();
                if (!BraraRo.VCard21.ContactRecord2VCard(tc, ref lstReceivedVCard))
                {
                    throw new IOException("0x6003 Cannot recognize the information got from remote device!");
                }

                // An empty returned ID counts as failure. SetGlobalError decides whether the error
                // becomes sticky, and errors it does not classify are reported as INSERT_PIM_DB.
                string strEventIDInRemote = _remoteSyncCmdMgr.CreateItemData(_strPairID, _syncType, lstReceivedVCard.ToArray(), ref error);
                if (string.IsNullOrEmpty(strEventIDInRemote))
                {
                    if (!SetGlobalError(ref error))
                    {
                        error = RemoteDeviceError.E_DEVICE_ERROR_INSERT_PIM_DB;
                    }
                    errorCode = (int)error;
                    return false;
                }

                // NOTE: Save the new generated item ID from remote(Not the same as the id generated in SyncFxProvider)
                savingItem.Uri = strEventIDInRemote;

                // The device-assigned ID replaces both the metadata URI and the record's
                // ContactID, so later calls address the contact by the device's ID.
                tc.ContactID = strEventIDInRemote;
            }
            else
            {
                bool bTmpConvertFailed = false;
                // Update path: the cached copy, fetched now if still null, is the base the
                // incoming record is merged into.
                BraraRo.ContactRecord contactRecord = GetCachedContact(strEventID, ref bTmpConvertFailed);
                if (null == contactRecord)
                {
                    if (_errorGlobal != RemoteDeviceError.E_DEVICE_ERROR_NONE)
                    {
                        errorCode = (int)_errorGlobal;
                    }
                    else
                    {
                        errorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_CONVERT_FAILED;
                    }
                    Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                    ", GetRemoteContact for merge failed! This contact might be already deleted! " + strEventID);
                    return false;
                }

                bool bAllGroupsNewlyAdded = false;
                bool bAllContactsNewlyAdded = false;
                // Merges tc into the device's record in place. Its two flags report what the merge
                // added, and a failed merge is reported as INSERT_PIM_DB.
                if (!ConvertAndroidContact.ContactRecord2AndroidContact(tc, ref contactRecord, out bAllGroupsNewlyAdded, out bAllContactsNewlyAdded))
                {
                    Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                    ", ContactRecord2AndroidContact failed! " + strEventID);
                    errorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_INSERT_PIM_DB;
                    return false;
                }
                // The merged record replaces the cache entry before any device write, so later
                // reads in this pass see the merge.
                localItems[strEventID] = contactRecord;
                // When the merge reports bAllGroupsNewlyAdded as false, the method returns success
                // with the merged record only in the cache. The URI is recorded as modified but no
                // update command is sent.
                if (!bAllGroupsNewlyAdded)
                {
                    newLastWriteTimeUtc = DateTime.UtcNow;
                    this.modifiedItems.Add(savingItem.Uri);
                    return true;
                }

                List<string> lstReceivedVCard = new List<string>();
                // The cache entry converted here is the merged record stored just above.
                if (!BraraRo.VCard21.ContactRecord2VCard(localItems[strEventID], ref lstReceivedVCard))
                {
                    throw new IOException("0x6003 Cannot recognize the information got from remote device!");
                }

                // UpdateItemData can rewrite strEventID through ref; the value it leaves is copied
                // into savingItem.Uri below.
                if (!_remoteSyncCmdMgr.UpdateItemData(_strPairID, _syncType, ref strEventID, lstReceivedVCard.ToArray(), ref error))
                {
                    if (!SetGlobalError(ref error))
                    {
                        error = RemoteDeviceError.E_DEVICE_ERROR_INSERT_PIM_DB;
                    }
                    errorCode = (int)error;
                    return false;
                }
                savingItem.Uri = strEventID;
            }
            // Each successful save stamps the current UTC time and records the final URI in
            // modifiedItems.
            newLastWriteTimeUtc = DateTime.UtcNow;
            this.modifiedItems.Add(savingItem.Uri);
            return true;
        }

        /// <summary>
        /// Deletes a contact on the device. False with a code means failure; false with code NONE
        /// means the delete was refused because the contact changed after this pass began.
        /// </summary>
        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            // A sticky error fails the call at once with that code.
            if (_errorGlobal != RemoteDeviceError.E_DEVICE_ERROR_NONE)
            {
                errorCode = (int)_errorGlobal;
                return false;
            }

            errorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_NONE;
            RemoteDeviceError error = RemoteDeviceError.E_DEVICE_ERROR_NONE;
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ", Remote Sync Command Manager is null");
                throw new IOException("0x0004 Cannot connect to remote device");
            }
            // Only when the device is known to lack timestamps is the delete sent with no revision
            // check.
            if (_bIsSupportTimeStamp != null && !_bIsSupportTimeStamp.Value)
            {
                // On failure, a sticky error from SetGlobalError makes the call fail. Any other
                // failure is logged and the call still returns true.
                if (!_remoteSyncCmdMgr.DeleteItem(_strPairID, _syncType, itemUri, ref error))
                {
                    if (!SetGlobalError(ref error))
                    {
                        error = RemoteDeviceError.E_DEVICE_ERROR_INSERT_PIM_DB;
                    }

                    if (_errorGlobal != RemoteDeviceError.E_DEVICE_ERROR_NONE)
                    {
                        errorCode = (int)_errorGlobal;
                        return false;
                    }
                    else
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO,
                            System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to delete the contact, event id:" + itemUri);
                        return true;
                    }
                }
            }
            else
            {
                bool bConvertFailed = false;
                // Fetches the current device copy to read its revision. If the fetch fails and no
                // sticky error was set, the call reports INSERT_PIM_DB.
                BraraRo.ContactRecord contactRecord = GetRemoteContact(itemUri, ref bConvertFailed);
                if (null == contactRecord)
                {
                    if (_errorGlobal != RemoteDeviceError.E_DEVICE_ERROR_NONE)
                    {
                        errorCode = (int)_errorGlobal;
                    }
                    else
                    {
                        errorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_INSERT_PIM_DB;
                    }

                    Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                    ", GetRemoteContact failed! This contact might be already deleted! " + itemUri);
                    return false;
                }

                // Without a revision there is nothing to compare, so the delete is sent anyway.
                // Only a failure that sets a sticky error makes the call return false.
                if (contactRecord.Revision == null)
                {
                    Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                ", can not get the contact's revision, event id:" + itemUri);
                    if (!_remoteSyncCmdMgr.DeleteItem(_strPairID, _syncType, itemUri, ref error))
                    {
                        if (!SetGlobalError(ref error))
                        {
                            error = RemoteDeviceError.E_DEVICE_ERROR_INSERT_PIM_DB;
                        }

                        if (_errorGlobal != RemoteDeviceError.E_DEVICE_ERROR_NONE)
                        {
                            errorCode = (int)_errorGlobal;

                            Log.WriteLog("RemoteContactProvider", Level.INFO,
                                System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to delete the contact, event id:" + itemUri);
                            return false;
                        }
                    }
                }
                else if (contactRecord.Revision != null && contactRecord.Revision == localLastModificationTimesUtc[itemUri])
                {
                    // Deleted only when the device revision equals the recorded modification time.
                    // Reading localLastModificationTimesUtc[itemUri] throws KeyNotFoundException
                    // for a URI with no recorded time.
                    if (!_remoteSyncCmdMgr.DeleteItem(_strPairID, _syncType, itemUri, ref error))
                    {
                        if (!SetGlobalError(ref error))
                        {
                            error = RemoteDeviceError.E_DEVICE_ERROR_INSERT_PIM_DB;
                        }

                        if (_errorGlobal != RemoteDeviceError.E_DEVICE_ERROR_NONE)
                        {
                            errorCode = (int)_errorGlobal;
                            Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                   ", failed to delete the contact, event id:" + itemUri);
                            return false;
                        }
                    }
                }
                else
                {
                    // The revision differs, so the device copy changed after it was recorded.
                    // Nothing is deleted and the error code stays NONE.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Always asks the device and never reads or writes the cache; GetCachedContact and
        /// SaveLocalItem decide what to store. bConvertFailed is true only when data arrived but
        /// could not be parsed.
        /// </summary>
        private BraraRo.ContactRecord GetRemoteContact(string strEventID, ref bool bConvertFailed)
        {
            bConvertFailed = false;
            RemoteDeviceError error = RemoteDeviceError.E_DEVICE_ERROR_NONE;
            string[] strAndroidData = _remoteSyncCmdMgr.GetItemData(_strPairID, _syncType, strEventID, ref error);
            // No data: an error code the device set goes through SetGlobalError, which can make it
            // sticky. bConvertFailed stays false so callers report a fetch failure.
            if (null == strAndroidData)
            {
                if (error != RemoteDeviceError.E_DEVICE_ERROR_NONE)
                {
                    SetGlobalError(ref error);
                }
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ", Failed to get Item Data, event id:" + strEventID);
                return null;
            }

            // Any exception from parsing is logged with both stack traces and turned into a
            // convert failure, so it never reaches the caller.
            try
            {
                BraraRo.ContactRecord contactRecord = new BraraRo.ContactRecord();
                if (!BraraRo.VCard21.VCard2ContactRecord(strAndroidData, ref contactRecord))
                {
                    Log.WriteLog("RemoteContactProvider", Level.INFO,
                    System.Reflection.MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(VCard format) to an ContactRecord! event id:" + strEventID);
                    bConvertFailed = true;
                    return null;
                }
                // The record carries the device's ID, matching the key used in localItems.
                contactRecord.ContactID = strEventID;
                return contactRecord;
            }
            catch (Exception ex)
            {
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                    "VCard2ContactRecord, has Exception: " + ex.Message
                    + "\r\nStackTrace: " + ex.StackTrace
                    + "\r\nInnerException: " + (ex.InnerException == null ? "NONE" : ex.InnerException.Message)
                    + "\r\nInnerStackTrace: " + (ex.InnerException == null ? "NONE" : ex.InnerException.StackTrace));
                bConvertFailed = true;
                return null;
            }
        }

        /// <summary>
        /// Returns null for IDs not in the cache, without asking the device. For cached IDs still
        /// holding null it fetches and stores the result.
        /// </summary>
        private BraraRo.ContactRecord GetCachedContact(string strEventID, ref bool bConvertFailed)
        {
            if (localItems.ContainsKey(strEventID))
            {
                if (localItems[strEventID] == null)
                {
                    // A failed fetch stores null back, so the next call for the same ID tries the
                    // device again.
                    localItems[strEventID] = GetRemoteContact(strEventID, ref bConvertFailed);
                }
                return localItems[strEventID];
            }
            return null;
        }

        /// <summary>
        /// Applies a list of adds and deletes in batches. Each item's ErrorCode and, for creates,
        /// its URI and write time are set in place. It returns false only when there is no manager.
        /// </summary>
        protected override bool UpdateLocalBatchItems(List<GenericSyncProvider<BraraRo.ContactRecord>.UpdateItem> updateItems)
        {
            Log.WriteLog("RemoteContactProvider", Level.INFO, "*******UpdateLocalBatchItems Start*******");
            if (null == _remoteSyncCmdMgr)
            {
                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                    ", Remote Sync Command Manager is null");
                return false;
            }

            RemoteDeviceError[] results;
            // Keyed by each item's incoming URI. Dictionary.Add throws ArgumentException if two
            // items share a URI.
            Dictionary<string, GenericSyncProvider<BraraRo.ContactRecord>.UpdateItem> IDRemap = new Dictionary<string, GenericSyncProvider<BraraRo.ContactRecord>.UpdateItem>();
            // One timestamp for the whole call, given to every created item.
            DateTime generationTime = DateTime.UtcNow;
            List<string> lstUpdateIDs = new List<string>(), lstCreateIDs = new List<string>(), lstDeleteIDs = new List<string>(), lstInvalidIDs = new List<string>();
            for (int i = 0; i < updateItems.Count; ++i)
            {
                GenericSyncProvider<BraraRo.ContactRecord>.UpdateItem ci = updateItems[i];
                string id = ci.Item.Uri;
                // Every item starts marked CONVERT_FAILED. Items that never reach a successful
                // device result keep it, including those left over when a phase returns early.
                ci.ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_CONVERT_FAILED; // initial error code
                IDRemap.Add(id, ci);
                bool bExists = false, bDirty = false;
                if (localItems.ContainsKey(id))
                {
                    bExists = true;
                    if (localItems[id] != null)
                    {
                        bDirty = true;
                    }
                }
                // Only Add and Delete are handled. An Add for a cached ID becomes an update, and
                // any other change kind keeps the preset code.
                switch (ci.Kind)
                {
                    case SyncChangeKind.Add:
                        if (!bExists)
                        {
                            lstCreateIDs.Add(id);
                            break;
                        }
                        // lstInvalidIDs collects the existing contacts whose merged record is
                        // written back in the update phase.
                        lstInvalidIDs.Add(id);
                        // A not-yet-loaded contact must be fetched and merged before it can be
                        // written, so it also goes to lstUpdateIDs for the fetch phase.
                        if (!bDirty)
                        {
                            lstUpdateIDs.Add(id);
                        }
                        else
                        {
                            // An already loaded contact is merged with the incoming data at once.
                            // A failed merge drops it from the write-back list with INSERT_PIM_DB,
                            // while the cache still takes the merge result.
                            BraraRo.ContactRecord mergedContact = localItems[id];
                            bool bGroupsAdded = false, bContactsAdded = false;
                            if (!ConvertAndroidContact.ContactRecord2AndroidContact(ci.Data, ref mergedContact, out bGroupsAdded, out bContactsAdded))
                            {
                                Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                                ", ContactRecord2AndroidContact merge failed! " + id);
                                ci.ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_INSERT_PIM_DB;
                                lstInvalidIDs.Remove(id);
                            }
                            localItems[id] = mergedContact;
                        }
                        break;
                    case SyncChangeKind.Delete:
                        if (bExists)
                        {
                            lstDeleteIDs.Add(id);
                        }
                        else
                        {
                            // Deleting a contact this replica does not know is reported as
                            // TARGET_NOT_FOUND and never sent.
                            IDRemap[id].ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_TARGET_NOT_FOUND;
                        }
                        break;
                }
            }

            // Counts items handed to the create, update and delete phases for progress. The fetch
            // phase does not advance it.
            int itemCounter = 0; // item number counter
            // BATCH fetch and merge of existing items not yet loaded
            if (lstUpdateIDs.Count > 0)
            {
                int batchProcessedIndex = 0;
                // Fetch phase: loads and merges the contacts queued in lstUpdateIDs. It must run
                // before the update phase, which converts their cached records.
                while (batchProcessedIndex < lstUpdateIDs.Count)
                {
                    // Once cancelled, each remaining ID is marked SYNC_CANCEL one per loop turn,
                    // without device calls. The later phases handle cancellation the same way.
                    if (cancelSync)
                    {
                        IDRemap[lstUpdateIDs[batchProcessedIndex]].ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_SYNC_CANCEL;
                        batchProcessedIndex++;
                        continue;
                    }
                    List<string> batchIDs = new List<string> { };
                    string[][] itemDatas = null;
                    results = null;
                    int BatchCounter_Count = 0, BatchCounter_Size = 0;
                    // Same fixed 10-per-item size estimate as the UpdateLocalItems prefetch, so
                    // batches end at 100 items.
                    for (; batchProcessedIndex < lstUpdateIDs.Count && BatchCounter_Count < MAX_BATCH_COUNT && BatchCounter_Size < MAX_BATCH_SIZE;
                        ++BatchCounter_Count, BatchCounter_Size += 10, ++batchProcessedIndex)  // predict reqest data size from req count
                    {
                        batchIDs.Add(lstUpdateIDs[batchProcessedIndex]);
                    }
                    Log.WriteLog("RemoteContactProvider", Level.INFO, "Prepare GetItemDataBatch " + (batchProcessedIndex - BatchCounter_Count) + "->" + batchProcessedIndex + " / " + lstUpdateIDs.Count + " ; BatchCounter_Count=" + BatchCounter_Count + " , BatchCounter_Size=" + BatchCounter_Size);
                    if (_remoteSyncCmdMgr.GetItemDataBatch(_syncType, batchIDs.ToArray(), ref itemDatas, ref results) && results != null)
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "GetItemDataBatch success");
                        for (int i = 0; i < batchIDs.Count; ++i)
                        {
                            // A short result array rewinds the index so the unanswered IDs are
                            // fetched in the next batch.
                            if (i >= results.Length)
                            {
                                Log.WriteLog("RemoteContactProvider", Level.INFO, "GetItemDataBatch result count fewer than the request count " + results.Length + "<" + batchIDs.Count + ", offset batchProcessedIndex from " + batchProcessedIndex + " to " + (batchProcessedIndex - (batchIDs.Count - results.Length)));
                                batchProcessedIndex -= batchIDs.Count - results.Length;
                                break;
                            }
                            // Every ID in this batch was counted, so batchProcessedIndex -
                            // BatchCounter_Count + i points to batchIDs[i]. Example: a batch that
                            // ended at 300 with 100 items maps i = 5 to index 205.
                            IDRemap[lstUpdateIDs[batchProcessedIndex - BatchCounter_Count + i]].ErrorCode = (int)results[i];
                            if (results[i] == RemoteDeviceError.E_DEVICE_ERROR_NONE)
                            {
                                BraraRo.ContactRecord contactRecord = new BraraRo.ContactRecord();
                                if (!BraraRo.VCard21.VCard2ContactRecord(itemDatas[i], ref contactRecord))
                                {
                                    Log.WriteLog("RemoteContactProvider", Level.INFO,
                                    System.Reflection.MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(VCard format) to an ContactRecord! event id:" + batchIDs[i]);
                                    // An unparsable contact is removed from the write-back list
                                    // and keeps CONVERT_FAILED.
                                    IDRemap[lstUpdateIDs[batchProcessedIndex - BatchCounter_Count + i]].ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_CONVERT_FAILED;
                                    lstInvalidIDs.Remove(batchIDs[i]);
                                    continue;
                                }

                                bool bAllGroupsNewlyAdded = false;
                                bool bAllContactsNewlyAdded = false;
                                // Merges the incoming data into the fetched device record. A merge
                                // failure sets INSERT_PIM_DB, but the contact stays queued for
                                // write-back.
                                if (!ConvertAndroidContact.ContactRecord2AndroidContact(IDRemap[lstUpdateIDs[batchProcessedIndex - BatchCounter_Count + i]].Data, ref contactRecord, out bAllGroupsNewlyAdded, out bAllContactsNewlyAdded))
                                {
                                    Log.WriteLog("RemoteContactProvider", Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name +
                                                    ", ContactRecord2AndroidContact merge failed! " + lstUpdateIDs[batchProcessedIndex - BatchCounter_Count + i]);
                                    IDRemap[lstUpdateIDs[batchProcessedIndex - BatchCounter_Count + i]].ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_INSERT_PIM_DB;
                                }

                                contactRecord.ContactID = batchIDs[i];
                                // The merged record is cached only if the slot is still empty, so
                                // a record loaded earlier is not replaced.
                                if (localItems[batchIDs[i]] == null)
                                {
                                    localItems[batchIDs[i]] = contactRecord;
                                }
                            }
                            else
                            {
                                Log.WriteLog("RemoteContactProvider", Level.INFO, "GetItemDataBatch " + i + "->" + batchIDs[i] + " fail");
                                IDRemap[lstUpdateIDs[batchProcessedIndex - BatchCounter_Count + i]].ErrorCode = (int)results[i];
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "GetItemDataBatch return false or null");
                        // A failed batch call ends the whole method with true. Items not yet
                        // handled, including all creates, updates and deletes, keep the codes they
                        // have so far.
                        return true;
                    }
                    // Progress counts against all items in the call. Because the fetch phase does
                    // not advance itemCounter, these reports stay at zero.
                    SendBatchSyncProgressChanged(this, recordedProgress.ReportingProvider, recordedProgress.Stage, (uint)itemCounter, (uint)IDRemap.Count);
                }
            }

            // BATCH create
            if (lstCreateIDs.Count > 0)
            {
                // Create phase: converts each new contact to vCard and sends them in batches sized
                // by the real vCard character count.
                int batchProcessedIndex = 0;
                while (batchProcessedIndex < lstCreateIDs.Count)
                {
                    if (cancelSync)
                    {
                        IDRemap[lstCreateIDs[batchProcessedIndex]].ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_SYNC_CANCEL;
                        batchProcessedIndex++;
                        continue;
                    }
                    string[] outBatchIDs = null;
                    List<string[]> batchReqIDs = new List<string[]>();
                    List<string> batchCreateIDs = new List<string>();
                    results = null;
                    int BatchCounter_Count = 0, BatchCounter_Size = 0;
                    // BatchCounter_Count counts only items that converted to vCard, while
                    // batchProcessedIndex counts every item consumed. Results below are
                    // therefore matched through batchCreateIDs, which holds only converted items.
                    for (; batchProcessedIndex < lstCreateIDs.Count && BatchCounter_Count < MAX_BATCH_COUNT && BatchCounter_Size < MAX_BATCH_SIZE; ++batchProcessedIndex)
                    {
                        // Worked limit: with contacts of 2000 characters, 65 of them total 130000,
                        // still under 131072, so a 66th is added and the batch closes at 132000.
                        // The size check runs before an item is added, so a batch can run past the
                        // limit by one item.
                        List<string> lstReceivedVCard = new List<string>();
                        if (BraraRo.VCard21.ContactRecord2VCard(IDRemap[lstCreateIDs[batchProcessedIndex]].Data, ref lstReceivedVCard))
                        {
                            string[] vCardLines = lstReceivedVCard.ToArray();
                            batchReqIDs.Add(vCardLines);
                            batchCreateIDs.Add(lstCreateIDs[batchProcessedIndex]);
                            itemCounter++;
                            BatchCounter_Count++;
                            foreach (string s in vCardLines)
                            {
                                BatchCounter_Size += s.Length;
                            }
                        }
                        else
                        {
                            Log.WriteLog("RemoteContactProvider", Level.INFO,
                                System.Reflection.MethodBase.GetCurrentMethod().Name + ", Cannot recognize the information got from local pc! " + lstCreateIDs[batchProcessedIndex]);
                            // An unconvertible contact gets CONVERT_UNRECOGNIZED_FORMAT and is
                            // left out of the request, so it never reaches the device.
                            IDRemap[lstCreateIDs[batchProcessedIndex]].ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_CONVERT_UNRECOGNIZED_FORMAT;
                        }
                    }
                    Log.WriteLog("RemoteContactProvider", Level.INFO, "Prepare CreateItemDataBatch " + (batchProcessedIndex - BatchCounter_Count) + "->" + batchProcessedIndex + " / " + lstCreateIDs.Count + " ; BatchCounter_Count=" + BatchCounter_Count + " , BatchCounter_Size=" + BatchCounter_Size);
                    // The device returns one new ID and one result per sent vCard. They are
                    // matched to batchCreateIDs by position.
                    if (_remoteSyncCmdMgr.CreateItemDataBatch(_syncType, ref outBatchIDs, batchReqIDs.ToArray(), ref results) && results != null)
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "CreateItemDataBatch success");
                        // On success the device's ID becomes both the metadata URI and the
                        // record's ContactID, and the write time is the shared generationTime.
                        for (int i = 0; i < outBatchIDs.Length; ++i)
                        {
                            if (results[i] == RemoteDeviceError.E_DEVICE_ERROR_NONE)
                            {
                                IDRemap[batchCreateIDs[i]].ErrorCode = (int)results[i];
                                IDRemap[batchCreateIDs[i]].Item.Uri = outBatchIDs[i];
                                IDRemap[batchCreateIDs[i]].Data.ContactID = outBatchIDs[i];
                                IDRemap[batchCreateIDs[i]].LastWriteTimeUtc = generationTime;
                            }
                            else
                            {
                                Log.WriteLog("RemoteContactProvider", Level.INFO, "CreateItemDataBatch " + i + "->" + outBatchIDs[i] + " fail");
                                IDRemap[batchCreateIDs[i]].ErrorCode = (int)results[i];
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "CreateItemDataBatch return false or null");
                        // Returning here skips the remaining creates and every later update and
                        // delete.
                        return true;
                    }
                    SendBatchSyncProgressChanged(this, recordedProgress.ReportingProvider, recordedProgress.Stage, (uint)itemCounter, (uint)IDRemap.Count);
                }
            }
            // BATCH update of the items which already exist on the device
            if (lstInvalidIDs.Count > 0)
            {
                // Update phase: writes back the merged records in lstInvalidIDs. It reads them
                // from localItems, where the merge steps above stored them.
                int batchProcessedIndex = 0;
                while (batchProcessedIndex < lstInvalidIDs.Count)
                {
                    if (cancelSync)
                    {
                        IDRemap[lstInvalidIDs[batchProcessedIndex]].ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_SYNC_CANCEL;
                        batchProcessedIndex++;
                        continue;
                    }
                    List<string> batchIDs = new List<string> { };
                    List<string[]> batchReqDatas = new List<string[]>();
                    results = null;
                    int BatchCounter_Count = 0, BatchCounter_Size = 0;
                    // As with creates, only converted items add to BatchCounter_Count,
                    // batchIDs and batchReqDatas, so the ID and data lists stay aligned.
                    for (; batchProcessedIndex < lstInvalidIDs.Count && BatchCounter_Count < MAX_BATCH_COUNT && BatchCounter_Size < MAX_BATCH_SIZE; ++batchProcessedIndex)
                    {
                        List<string> lstReceivedVCard = new List<string>();
                        // Sizes are measured from the actual vCard lines, the same way as in the
                        // create phase.
                        if (BraraRo.VCard21.ContactRecord2VCard(localItems[lstInvalidIDs[batchProcessedIndex]], ref lstReceivedVCard))
                        {
                            string[] vCardLines = lstReceivedVCard.ToArray();
                            batchIDs.Add(lstInvalidIDs[batchProcessedIndex]);
                            batchReqDatas.Add(vCardLines);
                            itemCounter++;
                            BatchCounter_Count++;
                            foreach (string s in vCardLines)
                            {
                                BatchCounter_Size += s.Length;
                            }
                        }
                        else
                        {
                            Log.WriteLog("RemoteContactProvider", Level.INFO,
                                System.Reflection.MethodBase.GetCurrentMethod().Name + ", Cannot recognize the information got from local pc! " + lstInvalidIDs[batchProcessedIndex]);
                            IDRemap[lstInvalidIDs[batchProcessedIndex]].ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_CONVERT_UNRECOGNIZED_FORMAT;
                        }
                    }
                    Log.WriteLog("RemoteContactProvider", Level.INFO, "Prepare UpdateItemDataBatch " + (batchProcessedIndex - BatchCounter_Count) + "->" + batchProcessedIndex + " / " + lstInvalidIDs.Count + " ; BatchCounter_Count=" + BatchCounter_Count + " , BatchCounter_Size=" + BatchCounter_Size);
                    // Results are matched to batchIDs by position, and each result code, success
                    // or not, becomes that item's ErrorCode.
                    if (_remoteSyncCmdMgr.UpdateItemDataBatch(_syncType, batchIDs.ToArray(), batchReqDatas.ToArray(), ref results) && results != null)
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "UpdateItemDataBatch success");
                        for (int i = 0; i < batchIDs.Count; ++i)
                        {
                            if (results[i] == RemoteDeviceError.E_DEVICE_ERROR_NONE)
                            {
                                IDRemap[batchIDs[i]].ErrorCode = (int)results[i];
                            }
                            else
                            {
                                Log.WriteLog("RemoteContactProvider", Level.INFO, "UpdateItemDataBatch " + i + "->" + batchIDs[i] + " fail");
                                IDRemap[batchIDs[i]].ErrorCode = (int)results[i];
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "UpdateItemDataBatch return false or null");
                        // A failed call skips the remaining updates and all deletes. Those items
                        // keep their earlier codes.
                        return true;
                    }
                    SendBatchSyncProgressChanged(this, recordedProgress.ReportingProvider, recordedProgress.Stage, (uint)itemCounter, (uint)IDRemap.Count);
                }
            }
            // BATCH delete
            if (lstDeleteIDs.Count > 0)
            {
                // Delete phase: sends the deletes queued during classification in batches.
                int batchProcessedIndex = 0;
                while (batchProcessedIndex < lstDeleteIDs.Count)
                {
                    if (cancelSync)
                    {
                        IDRemap[lstDeleteIDs[batchProcessedIndex]].ErrorCode = (int)RemoteDeviceError.E_DEVICE_ERROR_SYNC_CANCEL;
                        batchProcessedIndex++;
                        continue;
                    }
                    List<string> batchIDs = new List<string> { };
                    results = null;
                    int BatchCounter_Count = 0, BatchCounter_Size = 0;
                    // Fixed 10-per-item estimate again, so the count limit of 100 ends each batch.
                    for (; batchProcessedIndex < lstDeleteIDs.Count && BatchCounter_Count < MAX_BATCH_COUNT && BatchCounter_Size < MAX_BATCH_SIZE;
                        ++BatchCounter_Count, BatchCounter_Size += 10, ++batchProcessedIndex)      // predict reqest data size from req count
                    {
                        batchIDs.Add(lstDeleteIDs[batchProcessedIndex]);
                        itemCounter++;
                    }
                    Log.WriteLog("RemoteContactProvider", Level.INFO, "Prepare DeleteItemDataBatch " + (batchProcessedIndex - BatchCounter_Count) + "->" + batchProcessedIndex + " / " + lstDeleteIDs.Count + " ; BatchCounter_Count=" + BatchCounter_Count + " , BatchCounter_Size=" + BatchCounter_Size);
                    if (_remoteSyncCmdMgr.DeleteItemDataBatch(_syncType, batchIDs.ToArray(), ref results) && results != null)
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "DeleteItemDataBatch success");
                        for (int i = 0; i < batchIDs.Count; ++i)
                        {
                            if (results[i] == RemoteDeviceError.E_DEVICE_ERROR_NONE)
                            {
                                // Every ID in the batch was counted, so the offset expression
                                // points to the same ID as batchIDs[i].
                                IDRemap[lstDeleteIDs[batchProcessedIndex - BatchCounter_Count + i]].ErrorCode = (int)results[i];
                            }
                            else
                            {
                                Log.WriteLog("RemoteContactProvider", Level.INFO, "DeleteItemDataBatch " + i + "->" + batchIDs[i] + " fail");
                                IDRemap[lstDeleteIDs[batchProcessedIndex - BatchCounter_Count + i]].ErrorCode = (int)results[i];
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog("RemoteContactProvider", Level.INFO, "DeleteItemDataBatch return false or null");
                        // On a failed call the undeleted items keep the preset CONVERT_FAILED.
                        return true;
                    }
                    SendBatchSyncProgressChanged(this, recordedProgress.ReportingProvider, recordedProgress.Stage, (uint)itemCounter, (uint)IDRemap.Count);
                }
            }
            Log.WriteLog("RemoteContactProvider", Level.INFO, "*******UpdateLocalBatchItems End*******");
            // True here does not mean every item succeeded; each item's ErrorCode holds its
            // outcome.
            return true;
        }
        /// <summary>
        /// Sorts a device error and records some as the sticky _errorGlobal. It returns false only
        /// for NONE and UNKNOWN, which is when callers fall back to INSERT_PIM_DB.
        /// </summary>
        private bool SetGlobalError(ref RemoteDeviceError enumErrorCode)
        {
            switch (enumErrorCode)
            {
                // Item-not-found is turned into INVALID_DATA for the caller and made sticky, so
                // later item calls in the pass fail fast with it.
                case RemoteDeviceError.E_DEVICE_ERROR_ITEM_NOT_FOUND:
                    enumErrorCode = RemoteDeviceError.E_DEVICE_ERROR_INVALID_DATA;
                    _errorGlobal = enumErrorCode;
                    break;
                case RemoteDeviceError.E_DEVICE_ERROR_NONE:
                case RemoteDeviceError.E_DEVICE_ERROR_UNKNOWN:
                    return false;
                // Disconnect and general failure become sticky unchanged, because no later device
                // call can be expected to succeed.
                case RemoteDeviceError.E_DEVICE_ERROR_DISCONNECTED:
                case RemoteDeviceError.E_DEVICE_ERROR_GENERAL_OPERATION_FAILED:
                    _errorGlobal = enumErrorCode;
                    break;
                // Other errors return true without becoming sticky. The caller keeps the device's
                // code, but only this call fails.
                default:
                    return true;
            }
            return true;
        }

        /// <summary>
        /// True only when both Init and the manager's IsSupportBatch check accepted batch mode
        /// during construction.
        /// </summary>
        public bool IsSupportBatch()
        {
            return _IsSupportBatch;
        }
    }
}
