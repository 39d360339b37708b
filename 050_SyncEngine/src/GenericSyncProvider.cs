using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Synchronization;
using TelriRen;

namespace SyncEngine
{
    /// <summary>
    /// The Sync Framework provider that every engine provider is built on. It keeps, per provider
    /// URI, a metadata store (one entry per item: sync id, Uri, versions, tombstone, write time),
    /// the knowledge and the tick count in files under MetadataDir. Local changes are found by
    /// comparing the items that the subclass lists (UpdateLocalItems) with the metadata; changes
    /// from the other side are applied through the subclass's Save/DeleteLocalItem.
    /// </summary>
    public abstract class GenericSyncProvider : KnowledgeSyncProvider, INotifyingChangeApplierTarget, IChangeDataRetriever
    {
        /// <summary>Messages that providers report through ErrorReport.</summary>
        public enum Message
        {
            ERROR_GETITEM_FAIL = 0x1001,
            ERROR_SAVEITEM_FAIL = 0x1002,
            ERROR_DELETEITEM_FAIL = 0x1003
        }

        /// <summary>Errors of the calendar conversions.</summary>
        public enum ErrorCode
        {
            Success = 0,
            UnSucceededXtraScheduler2CalendarRecordConversion = 0x4001,
            UnSucceededCalendarRecord2XtraSchedulerConversion = 0x4002
        }

        public delegate void ErrorReportHandler(object sender, int error, Exception excep);
        public delegate void UpdateLocalProgressReportHandler(object sender, int nth, int total);
        public delegate void BatchSyncProgressReportHandler(object sender, SyncProviderPosition reportingProvider, SessionProgressStage stage, uint completedWork, uint totalWork);

        public event EventHandler<ConflictDetectedEventArgs> ConflictDetected;
        public event EventHandler<ChangeDetectedEventArgs> ChangeDetected;
        public event ErrorReportHandler ErrorReport;
        public event UpdateLocalProgressReportHandler UpdateLocalProgressReport;
        public event BatchSyncProgressReportHandler BatchSyncProgressChanged;

        /// <summary>The folder that holds every provider's metadata, one sub-folder per provider URI.</summary>
        public static string MetadataDir
        {
            get { return Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\Data\\SyncManager\\Metadata"; }
        }

        protected string providerUri;
        protected SyncOrchestrator syncOrchestrator;
        protected bool autoSyncEnabled;
        protected bool cancelSync;
        protected ulong tickCount = 1;
        protected MetadataStore metadataStore = new MetadataStore();
        protected List<SkipItemInfo> skippedItems = new List<SkipItemInfo>();
        /// <summary>The last change-application progress, which batch savers report against.</summary>
        protected SyncStagedProgressEventArgs recordedProgress = new SyncStagedProgressEventArgs(SyncProviderPosition.Unknown, SessionProgressStage.ChangeApplication, 0, 0);

        protected SyncId replicaId;
        protected SyncKnowledge myKnowledge;
        protected ForgottenKnowledge myForgottenKnowledge;
        protected SyncSessionContext currentSessionContext;
        private SyncIdFormatGroup idFormats;
        private bool loaded;
        private bool changesDetected;
        private List<ItemChange> pendingChanges;

        protected GenericSyncProvider(string uri)
        {
            providerUri = uri;
            MaxBatchSyncSize = 1;
            BatchSyncTimes = 1;
            RequestedBatchSize = 100;
            RunInPosition = CodePosition.Local;
            IsProviderAvailable = true;
        }

        public string ProviderUri { get { return providerUri; } }
        public string KnowledgeFilePath { get; protected set; }
        public string MetadataFilePath { get; protected set; }
        public string ReplicaIdFilePath { get; protected set; }
        public string TickCountFilePath { get; protected set; }
        public uint RequestedBatchSize { get; set; }
        public virtual bool IsProviderAvailable { get; protected set; }
        protected bool isConflictHandling;
        /// <summary>True while a sync applies saved conflict resolutions.</summary>
        public bool IsConflictHandling
        {
            get { return isConflictHandling; }
            set { isConflictHandling = value; }
        }
        public bool DataBaseError { get; protected set; }
        public bool EnableAutoMerge { get; set; }
        public bool EnableAutoRemoveDuplicated { get; set; }
        public CodePosition RunInPosition { get; protected set; }
        /// <summary>How many saves are handed to UpdateLocalBatchItems at once; 1 saves item by item.</summary>
        public int MaxBatchSyncSize { get; set; }
        public int BatchSyncTimes { get; set; }
        public virtual List<SkipItemInfo> SkippedItems { get { return skippedItems; } }
        protected const int ERR_SUCCESS = 0;
        /// <summary>When the other side last changed, as the remote provider reports it.</summary>
        protected DateTime lastSyncTime = DateTime.MinValue;
        public virtual DateTime LastSyncTime { get { return lastSyncTime; } }

        public virtual bool AutoSyncEnabled
        {
            get { return autoSyncEnabled; }
            set { autoSyncEnabled = value; }
        }

        public ulong GetNextTickCount()
        {
            return ++tickCount;
        }

        public void SetSyncOrchestrator(SyncOrchestrator orchestrator)
        {
            syncOrchestrator = orchestrator;
        }

        public virtual void CancelSync()
        {
            cancelSync = true;
        }

        /// <summary>Forgets what was read from the store, so the next sync reads it again.</summary>
        public virtual void Reset()
        {
            cancelSync = false;
            changesDetected = false;
            ClearLocalItems();
        }

        protected abstract void ClearLocalItems();

        protected void CheckCancel()
        {
            if (cancelSync)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
        }

        #region Events
        public void SendErrorReport(object sender, int error, Exception excep)
        {
            if (ErrorReport != null)
            {
                ErrorReport(sender, error, excep);
            }
        }

        public void SendUpdateLocalProgressReport(object sender, int nth, int total)
        {
            if (UpdateLocalProgressReport != null)
            {
                UpdateLocalProgressReport(sender, nth, total);
            }
        }

        public void SendBatchSyncProgressChanged(object sender, SyncProviderPosition reportingProvider, SessionProgressStage stage, uint completedWork, uint totalWork)
        {
            if (BatchSyncProgressChanged != null)
            {
                BatchSyncProgressChanged(sender, reportingProvider, stage, completedWork, totalWork);
            }
        }

        /// <summary>Tells the engine that an item changed outside a sync (auto sync).</summary>
        protected void FireChangeDetectedEvent(string itemUri)
        {
            if (autoSyncEnabled && ChangeDetected != null)
            {
                ChangeDetected(this, new ChangeDetectedEventArgs(itemUri));
            }
        }
        #endregion

        #region Metadata files
        /// <summary>
        /// Loads the metadata, knowledge, tick count and replica id, creating them on first use.
        /// When they can't be read, the copies MetaDataBk made after the last sync are restored
        /// and read instead; false (with the exception) when that fails too.
        /// </summary>
        public bool MetaDataCheck(ref Exception excep)
        {
            try
            {
                LoadMetadata();
                return true;
            }
            catch (Exception first)
            {
                Log.WriteLog(GetType().Name, Level.ERROR, MethodBase.GetCurrentMethod().Name + ", metadata unreadable, restoring the backup: " + first.Message);
                try
                {
                    foreach (string file in MetadataFiles)
                    {
                        if (File.Exists(file + ".bk"))
                        {
                            File.Copy(file + ".bk", file, true);
                        }
                    }
                    LoadMetadata();
                    return true;
                }
                catch (Exception second)
                {
                    DataBaseError = true;
                    excep = second;
                    return false;
                }
            }
        }

        /// <summary>Keeps a copy of the metadata files as they are after a sync.</summary>
        public void MetaDataBk()
        {
            try
            {
                if (!loaded)
                {
                    return;
                }
                SaveMetadata();
                foreach (string file in MetadataFiles)
                {
                    if (File.Exists(file))
                    {
                        File.Copy(file, file + ".bk", true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(GetType().Name, Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message);
            }
        }

        private IEnumerable<string> MetadataFiles
        {
            get { return new[] { KnowledgeFilePath, MetadataFilePath, ReplicaIdFilePath, TickCountFilePath }.Where(f => !string.IsNullOrEmpty(f)); }
        }

        private void EnsureLoaded()
        {
            if (!loaded)
            {
                LoadMetadata();
            }
        }

        private void LoadMetadata()
        {
            InitMetadataStore();
            if (string.IsNullOrEmpty(MetadataFilePath))
            {
                // The provider keeps no files of its own: they go in the usual folder.
                string folder = MetadataDir + "\\" + providerUri;
                Directory.CreateDirectory(folder);
                KnowledgeFilePath = KnowledgeFilePath ?? Path.Combine(folder, "Knowledge.msf");
                MetadataFilePath = Path.Combine(folder, "Metadata.msf");
                ReplicaIdFilePath = ReplicaIdFilePath ?? Path.Combine(folder, "ReplicaId.msf");
                TickCountFilePath = TickCountFilePath ?? Path.Combine(folder, "TickCount.msf");
            }
            foreach (string file in MetadataFiles)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
            }

            if (File.Exists(ReplicaIdFilePath))
            {
                replicaId = new SyncId(new Guid(File.ReadAllBytes(ReplicaIdFilePath)));
            }
            else
            {
                Guid guid = Guid.NewGuid();
                File.WriteAllBytes(ReplicaIdFilePath, guid.ToByteArray());
                replicaId = new SyncId(guid);
            }

            tickCount = File.Exists(TickCountFilePath) ? BitConverter.ToUInt64(File.ReadAllBytes(TickCountFilePath), 0) : 1;

            if (File.Exists(MetadataFilePath))
            {
                metadataStore.Load(MetadataFilePath);
            }
            else
            {
                metadataStore.Create(MetadataFilePath);
            }

            if (File.Exists(KnowledgeFilePath))
            {
                using (FileStream stream = File.OpenRead(KnowledgeFilePath))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    myKnowledge = (SyncKnowledge)formatter.Deserialize(stream);
                    myForgottenKnowledge = (ForgottenKnowledge)formatter.Deserialize(stream);
                }
                if (myKnowledge.ReplicaId != replicaId)
                {
                    throw new Exception("Replica id of loaded knowledge doesn't match the provider's replica id.");
                }
            }
            else
            {
                myKnowledge = new SyncKnowledge(IdFormats, replicaId, tickCount);
                myForgottenKnowledge = new ForgottenKnowledge(IdFormats, myKnowledge);
            }
            loaded = true;
            SaveMetadata();
        }

        protected void SaveMetadata()
        {
            File.WriteAllBytes(TickCountFilePath, BitConverter.GetBytes(tickCount));
            metadataStore.Save();
            using (FileStream stream = File.Create(KnowledgeFilePath))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, myKnowledge);
                formatter.Serialize(stream, myForgottenKnowledge);
            }
        }
        #endregion

        #region Conflict details
        public void GetConflictInfo(SyncId syncId, ref string uri, ref DateTime lastModificationUtc)
        {
            EnsureLoaded();
            ItemMetadata item;
            if (!metadataStore.TryGetItem(syncId, out item))
            {
                throw new Exception("Couldn't find the item for SyncId " + syncId);
            }
            uri = item.Uri;
            lastModificationUtc = item.LastWriteTimeUtc;
        }

        public void GetConflictInfo(string uri, ref SyncId syncId, ref DateTime lastModificationUtc)
        {
            EnsureLoaded();
            ItemMetadata item;
            if (!metadataStore.TryGetItem(uri, out item))
            {
                throw new Exception("Couldn't find the item for uri " + uri);
            }
            syncId = item.ItemId;
            lastModificationUtc = item.LastWriteTimeUtc;
        }

        /// <summary>The item at that Uri as the provider holds it (a contact, an event, a file), or null.</summary>
        public abstract object GetItemObj(string uri, ref int order);
        #endregion

        #region Sync Framework provider
        public override SyncIdFormatGroup IdFormats
        {
            get
            {
                if (idFormats == null)
                {
                    idFormats = new SyncIdFormatGroup();
                    idFormats.ChangeUnitIdFormat.IsVariableLength = false;
                    idFormats.ChangeUnitIdFormat.Length = 1;
                    idFormats.ReplicaIdFormat.IsVariableLength = false;
                    idFormats.ReplicaIdFormat.Length = 16;
                    idFormats.ItemIdFormat.IsVariableLength = false;
                    idFormats.ItemIdFormat.Length = 24;
                }
                return idFormats;
            }
        }

        public override void BeginSession(SyncProviderPosition position, SyncSessionContext syncSessionContext)
        {
            CheckCancel();
            EnsureLoaded();
            currentSessionContext = syncSessionContext;
            changesDetected = false;
            pendingChanges = null;
        }

        public override void EndSession(SyncSessionContext syncSessionContext)
        {
            if (loaded)
            {
                FlushBatch();
                SaveMetadata();
            }
            currentSessionContext = null;
        }

        public override void GetSyncBatchParameters(out uint batchSize, out SyncKnowledge knowledge)
        {
            CheckCancel();
            EnsureLoaded();
            myKnowledge.SetLocalTickCount(tickCount);
            batchSize = RequestedBatchSize;
            knowledge = myKnowledge.Clone();
        }

        /// <summary>
        /// Reads the provider's items and brings the metadata up to date: new items get an entry,
        /// items whose write time moved get a new version, items gone become tombstones.
        /// </summary>
        protected virtual void DetectLocalChanges()
        {
            if (changesDetected)
            {
                return;
            }
            UpdateLocalItems();
            ulong tick = GetNextTickCount();
            foreach (KeyValuePair<string, DateTime> local in LocalWriteTimes())
            {
                CheckCancel();
                ItemMetadata item;
                if (metadataStore.TryGetItem(local.Key, out item) && !item.IsTombstone)
                {
                    if (item.LastWriteTimeUtc != local.Value)
                    {
                        item.ChangeVersion = new SyncVersion(0, tick);
                        item.LastWriteTimeUtc = local.Value;
                        metadataStore.SetItemInfo(item);
                    }
                }
                else
                {
                    item = new ItemMetadata();
                    item.ItemId = new SyncId(new SyncGlobalId(0, Guid.NewGuid()));
                    item.Uri = local.Key;
                    item.CreationVersion = new SyncVersion(0, tick);
                    item.ChangeVersion = item.CreationVersion;
                    item.LastWriteTimeUtc = local.Value;
                    metadataStore.SetItemInfo(item);
                }
            }
            foreach (ItemMetadata item in metadataStore)
            {
                if (!item.IsTombstone && !string.IsNullOrEmpty(item.Uri) && !HasLocalItem(item.Uri))
                {
                    item.IsTombstone = true;
                    item.ChangeVersion = new SyncVersion(0, tick);
                    metadataStore.SetItemInfo(item);
                }
            }
            myKnowledge.SetLocalTickCount(tickCount);
            SaveMetadata();
            changesDetected = true;
        }

        protected abstract IEnumerable<KeyValuePair<string, DateTime>> LocalWriteTimes();
        protected abstract bool HasLocalItem(string uri);

        public override ChangeBatch GetChangeBatch(uint batchSize, SyncKnowledge destinationKnowledge, out object changeDataRetriever)
        {
            CheckCancel();
            DetectLocalChanges();
            if (pendingChanges == null)
            {
                // Everything the destination does not know yet, found once per session and sent in batches.
                SyncKnowledge mapped = myKnowledge.MapRemoteKnowledgeToLocal(destinationKnowledge);
                pendingChanges = new List<ItemChange>();
                foreach (ItemMetadata item in metadataStore)
                {
                    if (!string.IsNullOrEmpty(item.Uri) && !mapped.Contains(replicaId, item.ItemId, item.ChangeVersion))
                    {
                        pendingChanges.Add(new ItemChange(IdFormats, replicaId, item.ItemId,
                            item.IsTombstone ? ChangeKind.Deleted : ChangeKind.Update, item.CreationVersion, item.ChangeVersion));
                    }
                }
                DestinationCallbacks.OnProgressChanged(new SyncStagedProgressEventArgs(Position, SessionProgressStage.ChangeDetection, 0, (uint)pendingChanges.Count));
            }
            int size = batchSize == 0 ? pendingChanges.Count : (int)Math.Min(batchSize, (uint)pendingChanges.Count);
            List<ItemChange> changes = pendingChanges.GetRange(0, size);
            pendingChanges.RemoveRange(0, size);

            GenerateRequiredLocalItems(changes.Where(c => c.ChangeKind != ChangeKind.Deleted).Select(c => UriOf(c.ItemId)).ToList());

            myKnowledge.SetLocalTickCount(tickCount);
            ChangeBatch batch = new ChangeBatch(IdFormats, destinationKnowledge, myForgottenKnowledge);
            batch.BeginUnorderedGroup();
            batch.AddChanges(changes);
            batch.BatchWorkEstimate = (uint)changes.Count;
            batch.RemainingSessionWorkEstimate = (uint)pendingChanges.Count;
            bool last = pendingChanges.Count == 0;
            if (last)
            {
                batch.SetLastBatch();
            }
            batch.EndUnorderedGroup(myKnowledge, last);
            changeDataRetriever = this;
            return batch;
        }

        public override FullEnumerationChangeBatch GetFullEnumerationChangeBatch(uint batchSize, SyncId lowerEnumerationBound, SyncKnowledge knowledgeForDataRetrieval, out object changeDataRetriever)
        {
            throw new NotSupportedException();
        }

        public override void ProcessChangeBatch(ConflictResolutionPolicy resolutionPolicy, ChangeBatch sourceChanges, object changeDataRetriever, SyncCallbacks syncCallbacks, SyncSessionStatistics sessionStatistics)
        {
            CheckCancel();
            DetectLocalChanges();
            List<ItemChange> destinationVersions = new List<ItemChange>();
            List<string> required = new List<string>();
            foreach (ItemChange change in sourceChanges)
            {
                ItemMetadata item;
                if (metadataStore.TryGetItem(change.ItemId, out item))
                {
                    destinationVersions.Add(new ItemChange(IdFormats, replicaId, item.ItemId,
                        item.IsTombstone ? ChangeKind.Deleted : ChangeKind.Update, item.CreationVersion, item.ChangeVersion));
                    if (!item.IsTombstone)
                    {
                        required.Add(item.Uri);
                    }
                }
                else
                {
                    destinationVersions.Add(new ItemChange(IdFormats, replicaId, change.ItemId, ChangeKind.UnknownItem,
                        SyncVersion.UnknownVersion, SyncVersion.UnknownVersion));
                }
            }
            GenerateRequiredLocalItems(required);
            recordedProgress = new SyncStagedProgressEventArgs(Position, SessionProgressStage.ChangeApplication, 0, (uint)destinationVersions.Count);
            knownBeforeBatch = myKnowledge.Clone();
            NotifyingChangeApplier applier = new NotifyingChangeApplier(IdFormats);
            applier.ApplyChanges(resolutionPolicy, sourceChanges, changeDataRetriever as IChangeDataRetriever, destinationVersions,
                myKnowledge.Clone(), myForgottenKnowledge, this, currentSessionContext, syncCallbacks);
        }

        public override void ProcessFullEnumerationChangeBatch(ConflictResolutionPolicy resolutionPolicy, FullEnumerationChangeBatch sourceChanges, object changeDataRetriever, SyncCallbacks syncCallbacks, SyncSessionStatistics sessionStatistics)
        {
            throw new NotSupportedException();
        }

        private SyncProviderPosition Position
        {
            get { return currentSessionContext == null ? SyncProviderPosition.Unknown : currentSessionContext.Position; }
        }

        protected string UriOf(SyncId itemId)
        {
            ItemMetadata item;
            return metadataStore.TryGetItem(itemId, out item) ? item.Uri : string.Empty;
        }

        public IChangeDataRetriever GetDataRetriever()
        {
            return this;
        }

        public bool TryGetDestinationVersion(ItemChange sourceChange, out ItemChange destinationVersion)
        {
            throw new NotSupportedException();
        }

        public void SaveChangeWithChangeUnits(ItemChange change, SaveChangeWithChangeUnitsContext context)
        {
            throw new NotSupportedException();
        }

        public void SaveConflict(ItemChange conflictingChange, object conflictingChangeData, SyncKnowledge conflictingChangeKnowledge)
        {
        }

        /// <summary>The item to send: the provider's own object for that Uri.</summary>
        public object LoadChangeData(LoadChangeContext loadChangeContext)
        {
            CheckCancel();
            return LoadItem(UriOf(loadChangeContext.ItemChange.ItemId));
        }

        protected abstract object LoadItem(string uri);

        private SyncKnowledge knownBeforeBatch;
        private readonly List<SyncId> failedInBatch = new List<SyncId>();

        public abstract void SaveItemChange(SaveChangeAction saveChangeAction, ItemChange change, SaveChangeContext context);

        /// <summary>Saves the queued batch; the items that failed are not learned.</summary>
        protected abstract void FlushBatch();

        protected void BatchItemFailed(SyncId itemId)
        {
            failedInBatch.Add(itemId);
        }

        public void StoreKnowledgeForScope(SyncKnowledge knowledge, ForgottenKnowledge forgottenKnowledge)
        {
            FlushBatch();
            foreach (SyncId itemId in failedInBatch)
            {
                knowledge.RestrictItem(itemId, knownBeforeBatch ?? myKnowledge);
            }
            failedInBatch.Clear();
            myKnowledge = knowledge;
            myForgottenKnowledge = forgottenKnowledge;
            SaveMetadata();
        }
        #endregion

        #region Provider operations
        protected abstract void GenerateRequiredLocalItems(List<string> itemUri);
        protected abstract void InitMetadataStore();
        protected abstract void UpdateLocalItems();
        #endregion
    }

    /// <summary>
    /// The provider of items of type T (contacts, calendar items, files): the subclass lists,
    /// reads, saves and deletes them; this class turns that into Sync Framework changes.
    /// </summary>
    public abstract class GenericSyncProvider<T> : GenericSyncProvider where T : class
    {
        /// <summary>One save (Add: create or update) or Delete queued for UpdateLocalBatchItems, with its outcome.</summary>
        public class UpdateItem
        {
            public ItemMetadata Item;
            public T Data;
            public SyncChangeKind Kind;
            public int ErrorCode;
            public DateTime LastWriteTimeUtc;
            internal ItemChange Change;
            internal bool IsNew;
        }

        protected Dictionary<string, T> localItems = new Dictionary<string, T>();
        protected Dictionary<string, DateTime> localLastModificationTimesUtc = new Dictionary<string, DateTime>();
        protected Dictionary<string, List<string>> localKeyFieldItems = new Dictionary<string, List<string>>();
        private readonly List<UpdateItem> batch = new List<UpdateItem>();

        protected GenericSyncProvider(string uri) : base(uri) { }

        protected abstract string GetItemUri(T item);
        protected abstract T GetLocalItem(string itemUri, ref int errorCode);
        protected abstract bool SaveLocalItem(ItemMetadata savingItem, T item, out DateTime newLastWriteTimeUtc, ref int errorCode);
        protected abstract bool DeleteLocalItem(string itemUri, ref int errorCode);

        /// <summary>Saves several items at once; each UpdateItem gets its ErrorCode (0 for success).</summary>
        protected virtual bool UpdateLocalBatchItems(List<UpdateItem> updateItems)
        {
            foreach (UpdateItem update in updateItems)
            {
                int errorCode = 0;
                DateTime written = DateTime.MinValue;
                bool done = update.Kind == SyncChangeKind.Delete
                    ? DeleteLocalItem(update.Item.Uri, ref errorCode)
                    : SaveLocalItem(update.Item, update.Data, out written, ref errorCode);
                update.ErrorCode = done ? 0 : (errorCode != 0 ? errorCode : (int)Message.ERROR_SAVEITEM_FAIL);
                update.LastWriteTimeUtc = written;
            }
            return true;
        }

        /// <summary>Lists the item under its key field, for duplicate checks and auto merge.</summary>
        protected void IndexKeyField(string id, T item)
        {
            ITransferClass transfer = item as ITransferClass;
            string keyField = (transfer == null ? null : transfer.KeyField()) ?? string.Empty;
            List<string> ids;
            if (!localKeyFieldItems.TryGetValue(keyField, out ids))
            {
                ids = new List<string>();
                localKeyFieldItems.Add(keyField, ids);
            }
            if (!ids.Contains(id))
            {
                ids.Add(id);
            }
        }

        protected override void ClearLocalItems()
        {
            localItems.Clear();
            localLastModificationTimesUtc.Clear();
            localKeyFieldItems.Clear();
        }

        protected override IEnumerable<KeyValuePair<string, DateTime>> LocalWriteTimes()
        {
            return localLastModificationTimesUtc.ToList();
        }

        protected override bool HasLocalItem(string uri)
        {
            return localLastModificationTimesUtc.ContainsKey(uri);
        }

        public override object GetItemObj(string uri, ref int order)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return null;
            }
            T item;
            if (localItems.TryGetValue(uri, out item) && item != null)
            {
                return item;
            }
            int errorCode = 0;
            return GetLocalItem(uri, ref errorCode);
        }

        protected override object LoadItem(string uri)
        {
            int errorCode = 0;
            T item = string.IsNullOrEmpty(uri) ? null : GetLocalItem(uri, ref errorCode);
            if (item == null)
            {
                skippedItems.Add(new SkipItemInfo(uri, uri, errorCode != 0 ? errorCode : (int)Message.ERROR_GETITEM_FAIL));
            }
            return item;
        }

        /// <summary>
        /// Applies one change from the other side. A new item whose key field matches a local
        /// item is merged into it when auto merge is on, so that two stores that held the same
        /// record do not end up with it twice.
        /// </summary>
        public override void SaveItemChange(SaveChangeAction saveChangeAction, ItemChange change, SaveChangeContext context)
        {
            CheckCancel();
            ItemMetadata item;
            bool known = metadataStore.TryGetItem(change.ItemId, out item);

            if (saveChangeAction == SaveChangeAction.UpdateVersionOnly)
            {
                if (known)
                {
                    item.ChangeVersion = change.ChangeVersion;
                    metadataStore.SetItemInfo(item);
                }
                return;
            }

            if (saveChangeAction == SaveChangeAction.DeleteAndStoreTombstone)
            {
                if (!known || item.IsTombstone || string.IsNullOrEmpty(item.Uri))
                {
                    ItemMetadata tombstone = item ?? new ItemMetadata { ItemId = change.ItemId, CreationVersion = change.CreationVersion };
                    tombstone.IsTombstone = true;
                    tombstone.ChangeVersion = change.ChangeVersion;
                    metadataStore.SetItemInfo(tombstone);
                    return;
                }
                Save(new UpdateItem { Item = item, Kind = SyncChangeKind.Delete, Change = change }, context);
                return;
            }

            T data = context.ChangeData as T;
            if (data == null)
            {
                context.RecordRecoverableErrorForItem(new RecoverableErrorData(new Exception("The item could not be read from the other side.")));
                return;
            }

            if (!known || item.IsTombstone)
            {
                ItemMetadata merged = known ? null : MergeWithLocal(change, ref data);
                if (merged != null)
                {
                    item = merged;
                }
                else
                {
                    item = new ItemMetadata { ItemId = change.ItemId, Uri = GetItemUri(data) ?? string.Empty };
                }
            }
            item.CreationVersion = change.CreationVersion;
            item.ChangeVersion = change.ChangeVersion;
            item.IsTombstone = false;
            if (saveChangeAction == SaveChangeAction.UpdateVersionAndMergeData)
            {
                // The merge is a new local version, which goes back to the other side.
                T local;
                if (localItems.TryGetValue(item.Uri, out local) && local is ITransferClass)
                {
                    data = (T)((ITransferClass)data).Merge(local);
                }
                item.ChangeVersion = new SyncVersion(0, GetNextTickCount());
            }
            Save(new UpdateItem { Item = item, Data = data, Kind = SyncChangeKind.Add, Change = change, IsNew = !known }, context);
        }

        /// <summary>
        /// With auto merge on, a new item whose key field matches a local item is saved onto that
        /// item: the local entry takes the new item's id, and the old entry becomes a tombstone
        /// with no Uri, which is never sent.
        /// </summary>
        private ItemMetadata MergeWithLocal(ItemChange change, ref T data)
        {
            ITransferClass transfer = data as ITransferClass;
            List<string> sameKey;
            if (!EnableAutoMerge || transfer == null || !localKeyFieldItems.TryGetValue(transfer.KeyField() ?? string.Empty, out sameKey))
            {
                return null;
            }
            foreach (string uri in sameKey)
            {
                ItemMetadata existing;
                if (localItems.ContainsKey(uri) && metadataStore.TryGetItem(uri, out existing) && !existing.IsTombstone)
                {
                    T local = localItems[uri];
                    if (local != null)
                    {
                        data = (T)transfer.Merge(local) ?? data;
                    }
                    existing.IsTombstone = true;
                    existing.Uri = string.Empty;
                    metadataStore.SetItemInfo(existing);
                    return new ItemMetadata { ItemId = change.ItemId, Uri = uri, LastWriteTimeUtc = existing.LastWriteTimeUtc };
                }
            }
            return null;
        }

        private void Save(UpdateItem update, SaveChangeContext context)
        {
            if (MaxBatchSyncSize > 1)
            {
                // Queued: the outcome is known when the batch is saved.
                batch.Add(update);
                metadataStore.SetItemInfo(update.Item);
                if (batch.Count >= MaxBatchSyncSize)
                {
                    FlushBatch();
                }
                context.GetUpdatedDestinationKnowledge(out myKnowledge, out myForgottenKnowledge);
                return;
            }
            int errorCode = 0;
            DateTime written = DateTime.MinValue;
            string uri = update.Item.Uri;
            bool done = update.Kind == SyncChangeKind.Delete
                ? DeleteLocalItem(uri, ref errorCode)
                : SaveLocalItem(update.Item, update.Data, out written, ref errorCode);
            if (!done)
            {
                skippedItems.Add(new SkipItemInfo(uri, update.Data != null ? GetItemUri(update.Data) : uri, errorCode));
                context.RecordRecoverableErrorForItem(new RecoverableErrorData(new Exception("The item " + uri + " was not saved, error " + errorCode)));
                return;
            }
            Saved(update, written);
            context.GetUpdatedDestinationKnowledge(out myKnowledge, out myForgottenKnowledge);
        }

        private void Saved(UpdateItem update, DateTime written)
        {
            if (update.Kind == SyncChangeKind.Delete)
            {
                update.Item.IsTombstone = true;
                update.Item.ChangeVersion = update.Change.ChangeVersion;
            }
            else if (written != DateTime.MinValue)
            {
                update.Item.LastWriteTimeUtc = written;
            }
            metadataStore.SetItemInfo(update.Item);
        }

        protected override void FlushBatch()
        {
            if (batch.Count == 0)
            {
                return;
            }
            List<UpdateItem> updates = new List<UpdateItem>(batch);
            batch.Clear();
            UpdateLocalBatchItems(updates);
            foreach (UpdateItem update in updates)
            {
                if (update.ErrorCode == 0 && !cancelSync)
                {
                    Saved(update, update.LastWriteTimeUtc);
                }
                else
                {
                    skippedItems.Add(new SkipItemInfo(update.Item.Uri, update.Data != null ? GetItemUri(update.Data) : update.Item.Uri, update.ErrorCode));
                    if (update.IsNew)
                    {
                        metadataStore.Remove(update.Item.ItemId);
                    }
                    BatchItemFailed(update.Item.ItemId);
                }
            }
        }
    }
}
