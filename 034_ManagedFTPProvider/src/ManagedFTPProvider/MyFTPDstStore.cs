/*
 * Makes an FTP server act as a replica in a Microsoft Sync Framework knowledge-based session,
 * keeping sync knowledge, a tick counter and per-item metadata in three local files and mirroring
 * changes onto the server through an FTPLib client. The constructor loads or creates those files,
 * SetFTP supplies the client, and SetSyncController must be called before change detection or
 * conflict handling, because both read the controller's orchestrator state. As destination,
 * ProcessChangeBatch rescans the server and hands local versions to NotifyingChangeApplier, which
 * calls back SaveItemChange to create folders, upload or delete and then record metadata and
 * knowledge. As source, GetChangeBatch rescans through DetectChanges, and LoadChangeData returns
 * TransferMechanism objects. CancelSync sets a flag that most entry points check, making them
 * throw SyncAbortedException.
 */
namespace ManagedFTPProvider
{
    using Microsoft.Synchronization;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using FileSyncUtil;
    using Utilities;
    using FTPLibraryNS;

    /// <summary>
    /// Serves as provider, change-applier target and change-data retriever in one object, so the
    /// applier calls SaveItemChange and StoreKnowledgeForScope on this same instance, and
    /// GetChangeBatch hands itself out as the retriever for its own batches.
    /// </summary>
    public class MyFTPDstStore : KnowledgeSyncProvider, INotifyingChangeApplierTarget, IChangeDataRetriever
    {
        /// <summary>
        /// Shell32 entry point used by DeleteFilesToRecycleBin; the structure is passed by
        /// reference so the shell can write results such as fAnyOperationsAborted back into it.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHFileOperation([MarshalAs(UnmanagedType.Struct)] ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// Local logical clock: it starts at 1, is persisted in the tick count file and is advanced
        /// through GetNextTickCount; every version this class stamps on an item is built as replica
        /// key 0 plus this value.
        /// </summary>
        private ulong tickCount = 1;
        /// <summary>
        /// Returned to the other side by GetSyncBatchParameters as the batch size it should use.
        /// </summary>
        private uint requestedBatchSize = 1;
        /// <summary>
        /// Public so callers can recognise the exception FindLocalFileChanges throws when the
        /// remote traversal reports failure.
        /// </summary>
        public const string ExceptionFTPFail = "FTP folder Traversal fail";
        /// <summary>
        /// Replaced after each saved item from the applier's context and by StoreKnowledgeForScope;
        /// it reaches disk only through SaveKnowledgeFile.
        /// </summary>
        private SyncKnowledge myKnowledge;
        private ForgottenKnowledge myForgottenKnowledge;
        private SyncId replicaId;
        private string folderPath;
        private string metadataFilePath;
        private string tickCountFilePath;
        private string knowledgeFilePath;
        /// <summary>
        /// Combined with item Uris through Path.Combine and checked with File.Exists and
        /// Directory.Exists, so it names a folder on the local file system.
        /// </summary>
        private string remotefolderPath;
        /// <summary>
        /// Per-item records, looked up either by SyncId or by relative Uri; the Uri lookup is what
        /// SaveItemChange uses to detect name collisions.
        /// </summary>
        private MetadataStore metadataStore;
        /// <summary>
        /// Captured in BeginSession and passed on to the change applier in ProcessChangeBatch.
        /// </summary>
        private SyncSessionContext currentSessionContext;
        private MySyncController syncController;
        public bool StorageFull;
        /// <summary>
        /// Set only by CancelSync; each check throws SyncAbortedException, which ends the session.
        /// </summary>
        private bool bSyncInterrupted = false;
        /// <summary>
        /// Stays null until SetFTP is called.
        /// </summary>
        private FTPLibraryNS.FTPLib FTPCli;
        string[] m_szFileList;
        string[] m_szDirectoryList;

        /// <summary>
        /// Values for the wFunc field of SHFILEOPSTRUCT; DeleteFilesToRecycleBin uses FO_DELETE.
        /// </summary>
        public class FileOperation
        {
            public const ushort FO_MOVE = 0x0001;
            public const ushort FO_COPY = 0x0002;
            public const ushort FO_DELETE = 0x0003;
            public const ushort FO_RENAME = 0x0004;
        }

        /// <summary>
        /// Bit flags that are OR-ed together into fFlags; for example ALLOWUNDO, NOCONFIRMATION and
        /// SILENT give 0x0040 | 0x0010 | 0x0004 = 0x0054.
        /// </summary>
        public class FILEOP_FLAGS
        {
            public const ushort FOF_MULTIDESTFILES = 0x0001;
            public const ushort FOF_CONFIRMMOUSE = 0x0002;
            public const ushort FOF_SILENT = 0x0004;  // don't create progress/report
            public const ushort FOF_RENAMEONCOLLISION = 0x0008;
            public const ushort FOF_NOCONFIRMATION = 0x0010;  // Don't prompt the user.
            public const ushort FOF_WANTMAPPINGHANDLE = 0x0020;  // Fill in SHFILEOPSTRUCT.hNameMappings
            // Must be freed using SHFreeNameMappings
            public const ushort FOF_ALLOWUNDO = 0x0040;
            public const ushort FOF_FILESONLY = 0x0080;  // on *.*, do only files
            public const ushort FOF_SIMPLEPROGRESS = 0x0100;  // means don't show names of files
            public const ushort FOF_NOCONFIRMMKDIR = 0x0200;  // don't confirm making any needed dirs
            public const ushort FOF_NOERRORUI = 0x0400;  // don't put up error UI
            public const ushort FOF_NOCOPYSECURITYATTRIBS = 0x0800;  // dont copy NT file Security Attributes
            public const ushort FOF_NORECURSION = 0x1000;  // don't recurse into directories.
            public const ushort FOF_NO_CONNECTED_ELEMENTS = 0x2000;  // don't operate on connected file elements.
            public const ushort FOF_WANTNUKEWARNING = 0x4000;  // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
            public const ushort FOF_NORECURSEREPARSE = 0x8000;  // treat reparse points as objects not containers
        }

        /// <summary>
        /// Sequential Unicode layout so the marshaler lays the fields out in native order and
        /// passes each string as a wide, null-terminated pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEOPSTRUCT
        {

            public IntPtr hwnd;
            public uint wFunc; 
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;
            public ushort fFlags;
            /// <summary>
            /// Written by the shell when an operation is cancelled part way; read back through the
            /// ref parameter.
            /// </summary>
            public int fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Each path property setter rejects null with ArgumentNullException and the empty string
        /// with ArgumentOutOfRangeException, so a constructed store never holds an unusable path.
        /// </summary>
        private string RemoteFolderPath
        {
            get
            {
                return remotefolderPath;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "RemoteFolderPath cannot be null.");
                }
                if (value == string.Empty)
                {
                    throw new ArgumentOutOfRangeException("value", "RemoteFolderPath cannot be the empty string.");
                }
                remotefolderPath = value;
            }
        }
        private SyncId ReplicaId
        {
            get
            {
                return replicaId;
            }
            set
            {
                replicaId = value;
            }
        }

        private string FolderPath
        {
            get
            {
                return folderPath;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "FolderPath cannot be null.");
                }
                if (value == string.Empty)
                {
                    throw new ArgumentOutOfRangeException("value", "FolderPath cannot be the empty string.");
                }
                folderPath = value;
            }
        }

        private string MetadataFilePath
        {
            get
            {
                return metadataFilePath;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "MetadataFilePath cannot be null.");
                }
                if (value == string.Empty)
                {
                    throw new ArgumentOutOfRangeException("value", "MetadataFilePath cannot be the empty string.");
                }
                metadataFilePath = value;
            }
        }

        private string TickCountFilePath
        {
            get
            {
                return tickCountFilePath;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "TickCountFilePath cannot be null.");
                }
                if (value == string.Empty)
                {
                    throw new ArgumentOutOfRangeException("value", "TickCountFilePath cannot be the empty string.");
                }
                tickCountFilePath = value;
            }
        }

        private string KnowledgeFilePath
        {
            get
            {
                return knowledgeFilePath;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value", "KnowledgeFilePath cannot be null.");
                }
                if (value == string.Empty)
                {
                    throw new ArgumentOutOfRangeException("value", "KnowledgeFilePath cannot be the empty string.");
                }
                knowledgeFilePath = value;
            }
        }

        protected List<SkipItemInfo> skippedItems = new List<SkipItemInfo>();
        /// <summary>
        /// Returns the same list instance rather than a copy, so callers see the entries
        /// SaveItemChange appends; nothing in this class clears it.
        /// </summary>
        public virtual List<SkipItemInfo> SkippedItems
        {
            get
            {
                return skippedItems;
            }
        }

        /// <summary>
        /// BatchSaveTimes and BatchSaveCount exclude each other: setting either to a positive value
        /// zeroes the other, and zero or negative values are ignored. SetRemoteChangesCount checks
        /// which one is active.
        /// </summary>
        private int batchSaveTimes = 10;

        public int BatchSaveTimes
        {
            get
            {
                return batchSaveTimes;
            }
            set
            {
                if (value > 0)
                {
                    batchSaveTimes = value;
                    batchSaveCount = 0;
                }
            }
        }
        
        private int batchSaveCount = 0;
        public int BatchSaveCount
        {
            get
            {
                return batchSaveCount;
            }
            set
            {
                if (value > 0)
                {
                    batchSaveCount = value;
                    batchSaveTimes = 0;
                }
            }
        }

        /// <summary>
        /// The order matters: ReplicaId must be set before LoadKnowledgeFile compares against it,
        /// and the tick count must be loaded before CreateKnowledgeBlob builds new knowledge from
        /// the current tickCount.
        /// </summary>
        public MyFTPDstStore(Guid replicaId, string folderPath, string knowledgeFilePath, string metadataFilePath, string tickCountFilePath, string remotefolderPath)
        {
            this.ReplicaId = new SyncId(replicaId);
            this.FolderPath = folderPath;
            this.RemoteFolderPath = remotefolderPath;
            this.KnowledgeFilePath = knowledgeFilePath;
            this.MetadataFilePath = metadataFilePath;
            this.TickCountFilePath = tickCountFilePath;

            bSyncInterrupted = false;

            // An existing metadata file is loaded; otherwise a new store is created at that path.
            metadataStore = new MetadataStore();
            if (File.Exists(this.MetadataFilePath))
                metadataStore.Load(this.MetadataFilePath);
            else
                metadataStore.Create(this.MetadataFilePath);

            // On first run this writes the initial value 1, so later constructions load it
            // instead.
            if (File.Exists(this.TickCountFilePath))
                this.LoadTickCountFile();
            else
                this.SaveTickCountFile();

            // Loading throws if the stored knowledge belongs to a different replica id than the
            // one given here.
            if (File.Exists(this.KnowledgeFilePath))
            {
                this.LoadKnowledgeFile();
            }
            else
            {
                this.CreateKnowledgeBlob();
            }

            // Remains null until SetSyncController; DetectChanges and the conflict path of
            // SaveItemChange dereference it.
            this.syncController = null;
        }

        
       /// <summary>
       /// Each call replaces any earlier client with a new one; the remote directory given here is
       /// held by the client and is separate from RemoteFolderPath.
       /// </summary>
       public void SetFTP(string IP,int Port,string RemoteDir,string User,string Passwd, string ADBDeviceSerialNumber)
       {
           FTPCli = new FTPLibraryNS.FTPLib(IP, Port, RemoteDir, User, Passwd, ADBDeviceSerialNumber);
       }

        public uint RequestedBatchSize
        {
            get
            {
                return requestedBatchSize;
            }
            set
            {
                requestedBatchSize = value;
            }
        }


        /// <summary>
        /// Pre-increment, so the returned value is the new one: with tickCount at 1 it returns 2
        /// and the field holds 2.
        /// </summary>
        public ulong GetNextTickCount()
        {
            return ++tickCount;
        }
        
        public bool TryGetDestinationVersion(ItemChange sourceChange, out ItemChange destinationVersion)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");
        
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the counter as an 8-byte UInt64; OpenOrCreate does not truncate, but every write
        /// is exactly 8 bytes, so the old value is fully overwritten. Closing the writer closes the
        /// stream.
        /// </summary>
        private void SaveTickCountFile()
        {
            FileStream fs = new FileStream(this.TickCountFilePath, FileMode.OpenOrCreate);
            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write(this.tickCount);
            bw.Close();
        }

        /// <summary>
        /// Reads the first 8 bytes as the counter; a file shorter than 8 bytes makes ReadUInt64
        /// throw EndOfStreamException.
        /// </summary>
        private void LoadTickCountFile()
        {
            FileStream fs = new FileStream(this.TickCountFilePath, FileMode.OpenOrCreate);
            BinaryReader br = new BinaryReader(fs);
            this.tickCount = br.ReadUInt64();
            br.Close();
        }

        /// <summary>
        /// Starts knowledge for this replica at the current tick and derives the forgotten
        /// knowledge from it, then saves both at once so the next construction loads them rather
        /// than creating them again.
        /// </summary>
        private void CreateKnowledgeBlob()
        {
            this.myKnowledge = new SyncKnowledge(IdFormats, this.ReplicaId, this.tickCount);
            this.myForgottenKnowledge = new ForgottenKnowledge(this.IdFormats, this.myKnowledge);
            this.SaveKnowledgeFile();
        }

        /// <summary>
        /// SetLength(0) is needed because OpenOrCreate keeps old content and the new serialization
        /// may be shorter; the two objects are written in the order LoadKnowledgeFile reads them
        /// back.
        /// </summary>
        private void SaveKnowledgeFile()
        {
            FileStream fs = new FileStream(this.KnowledgeFilePath, FileMode.OpenOrCreate);
            fs.SetLength(0);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, myKnowledge);
            bf.Serialize(fs, myForgottenKnowledge);
            fs.Close();
        }

        /// <summary>
        /// Reads knowledge and then forgotten knowledge, rejecting either one if its replica id
        /// differs from the constructor's, so a file belonging to another replica is never adopted.
        /// </summary>
        private void LoadKnowledgeFile()
        {
            FileStream fs = new FileStream(this.KnowledgeFilePath, FileMode.Open);
            fs.Seek(0, SeekOrigin.Begin);
            BinaryFormatter bf = new BinaryFormatter();
            myKnowledge = (SyncKnowledge)bf.Deserialize(fs);
            if (!myKnowledge.ReplicaId.Equals(this.ReplicaId))
            {
                throw new Exception("Replica id of loaded knowledge doesn't match replica id provided in constructor.");
            }
            myForgottenKnowledge = (ForgottenKnowledge)bf.Deserialize(fs);
            if (!myForgottenKnowledge.ReplicaId.Equals(this.ReplicaId))
            {
                throw new Exception("Replica id of loaded forgotten knowledge doesn't match replica id provided in constructor.");
            }
            fs.Close();
        }
        /// <summary>
        /// Turns an expected change count into the metadata store's batch size. For example, with
        /// BatchSaveTimes 10 and count 250 it sets 25; integer division makes a count of 5 give 0.
        /// With BatchSaveTimes zeroed by a BatchSaveCount of 50, it uses 50 directly. DetectChanges
        /// calls the same-named method on the opposing provider.
        /// </summary>
        public void SetRemoteChangesCount(int count) {
            if (BatchSaveTimes > 0)
                metadataStore.BatchSaveCount = count / BatchSaveTimes;
            else if (BatchSaveCount > 0)
                metadataStore.BatchSaveCount = BatchSaveCount;
        }
        /// <summary>
        /// Builds one outgoing batch: advance the tick, rescan and collect changes, stamp and
        /// persist the tick, then wrap the changes in a single unordered group made with this
        /// replica's knowledge.
        /// </summary>
        public override ChangeBatch GetChangeBatch(uint batchSize, SyncKnowledge destinationKnowledge, out object dataRetriever)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");
            // Advancing first means items that the scan finds new or changed are stamped with a
            // tick higher than any version stamped earlier.
            this.GetNextTickCount();
            //  detect change.
            List<ItemChange> changeList = DetectChanges(destinationKnowledge, batchSize);
            
            myKnowledge.SetLocalTickCount(this.tickCount);
            this.SaveTickCountFile();
            
            ChangeBatch cb = new ChangeBatch(IdFormats, destinationKnowledge, myForgottenKnowledge);
            cb.BeginUnorderedGroup();

            // The work estimate is the sum of each change's WorkEstimate; DetectChanges sets that
            // to 1, so the estimate equals the number of changes. The remaining session estimate
            // is set to the same value, so only this batch is counted.
            cb.AddChanges(changeList);
            // calculate batch work work estimate
            cb.BatchWorkEstimate = 0;
            foreach (ItemChange change in changeList)
                cb.BatchWorkEstimate += change.WorkEstimate;
            
            cb.RemainingSessionWorkEstimate = cb.BatchWorkEstimate;
            
            bool bAllChanges = false;
            // A short batch means enumeration ran out: with batch size 1, one change leaves the
            // batch open and another call follows, while zero changes marks the last batch. The
            // flag also tells EndUnorderedGroup whether the group covers all changes.
            if ((uint)changeList.Count < batchSize || changeList.Count == 0)
            {
                cb.SetLastBatch();
                bAllChanges = true;
            }
            
            cb.EndUnorderedGroup(myKnowledge, bAllChanges);
            
            // The same instance is the retriever, so the applier on the other side calls this
            // class's LoadChangeData.
            dataRetriever = this;
            return cb;
        }

        public override FullEnumerationChangeBatch GetFullEnumerationChangeBatch(uint batchSize, SyncId lowerEnumerationBound, SyncKnowledge knowledgeForDataRetrieval, out object dataRetriever)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The tick is written into the knowledge before cloning so the other side sees the current
        /// local position; the clone keeps the caller from changing the stored knowledge.
        /// </summary>
        public override void GetSyncBatchParameters(out uint batchSize, out SyncKnowledge destinationKnowledge)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");
            if (this.myKnowledge == null)
            {
                throw new InvalidOperationException("Knowledge not yet loaded.");
            }
            this.myKnowledge.SetLocalTickCount(this.tickCount);
            batchSize = this.RequestedBatchSize;
            destinationKnowledge = this.myKnowledge.Clone();
        }
        /// <summary>
        /// Only logs; no conflict data is stored.
        /// </summary>
        public virtual void SaveConflict(ItemChange conflictingChange, object data, SyncKnowledge knowledge)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");

            Log.WriteLog("FTPProvider_Dst", Level.Info, "SaveConflict");
        }
        
        /// <summary>
        /// Applies one incoming batch: first advance the tick and rescan the server so local
        /// metadata matches the server, then give the applier a local version for every incoming
        /// item.
        /// </summary>
        public override void ProcessChangeBatch(ConflictResolutionPolicy resolutionPolicy, ChangeBatch sourceChanges, object dataRetriever, SyncCallbacks callbackProxy, SyncSessionStatistics syncSessionStatistics)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");

            // This local shadows the field but holds the same new value, since GetNextTickCount
            // also updates the field.
            ulong tickCount = this.GetNextTickCount();
            //  find change
            this.FindLocalFileChanges();
            myKnowledge.SetLocalTickCount(tickCount);
            this.SaveTickCountFile();

            List<ItemChange> changes = new List<ItemChange>();
            foreach (ItemChange sourceChange in sourceChanges)
            {
                ItemMetadata metadata;
                ItemChange change;
                // A known item reports its stored versions as Deleted or Update; an unknown one
                // reports UnknownItem with UnknownVersion, so the applier treats it as new to this
                // replica.
                if (metadataStore.TryGetItem(sourceChange.ItemId, out metadata))
                {
                    change = new ItemChange(
                       IdFormats, 
                        this.ReplicaId,
                        metadata.ItemId,
                        metadata.IsTombstone ? ChangeKind.Deleted : ChangeKind.Update,
                        metadata.CreationVersion,
                        metadata.ChangeVersion);
                }
                else
                {
                    change = new ItemChange(
                       IdFormats, 
                        this.replicaId,
                        sourceChange.ItemId,
                        ChangeKind.UnknownItem,
                        SyncVersion.UnknownVersion,
                        SyncVersion.UnknownVersion);
                }
                // The source's estimate is copied so progress reporting on both sides uses the
                // same units.
                change.WorkEstimate = sourceChange.WorkEstimate;
                changes.Add(change);
            }

            // The applier receives forgotten knowledge newly derived from the current knowledge
            // rather than the stored myForgottenKnowledge, a clone of the knowledge, this object
            // as target, and the session context from BeginSession.
            ForgottenKnowledge forgottenKnowledge = new ForgottenKnowledge(IdFormats, myKnowledge);
            NotifyingChangeApplier applier = new NotifyingChangeApplier(this.IdFormats);
            applier.ApplyChanges(resolutionPolicy, sourceChanges, dataRetriever as IChangeDataRetriever, changes, myKnowledge.Clone(), forgottenKnowledge, this, this.currentSessionContext, callbackProxy);
        }

        public override void ProcessFullEnumerationChangeBatch(ConflictResolutionPolicy resolutionPolicy, FullEnumerationChangeBatch sourceChanges, object dataRetriever, SyncCallbacks callbackProxy, SyncSessionStatistics syncSessionStatistics)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns this object because it also implements IChangeDataRetriever.
        /// </summary>
        public virtual IChangeDataRetriever GetDataRetriever()
        {
            return this;
        }

        /// <summary>
        /// Called by the applier once per item; it settles Uri collisions, applies the change on
        /// the server, then stores metadata and takes updated knowledge. Every early return records
        /// a recoverable error first and skips the final save, so that item's version is not
        /// recorded here.
        /// </summary>
        public virtual void SaveItemChange(SaveChangeAction saveAction, ItemChange change, SaveChangeContext saveChangeContext)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");

            // Carries the source-side local path (DataPath) and the relative Uri of the content;
            // LoadChangeData on the sending side creates it.
            TransferMechanism tm = saveChangeContext.ChangeData as TransferMechanism;

            ItemMetadata metadata;
            
            //  src is sender in current system
            if (saveAction == SaveChangeAction.UpdateVersionOnly  || ( change.ChangeKind & ChangeKind.Deleted) == ChangeKind.Deleted) {
                if (!metadataStore.TryGetItem(change.ItemId, out metadata))
                {
                    metadata = new ItemMetadata();
                    metadata.Uri = string.Empty;
                }
            }else {
                metadata = new ItemMetadata();
                metadata.Uri = tm.Uri;
                if (Directory.Exists(tm.DataPath))
                    metadata.IsDir = true;
            }

            metadata.ItemId = change.ItemId;
            metadata.CreationVersion = change.CreationVersion;
            metadata.ChangeVersion = change.ChangeVersion;
            // Reset to MinValue here; only a successful mkdir or upload below replaces it with the
            // server's timestamp.
            metadata.LastWriteTimeUtc = DateTime.MinValue;

         
            if ((change.ChangeKind & ChangeKind.Deleted) == ChangeKind.Deleted)
            {
                metadata.IsTombstone = true;
            }
            ItemMetadata matchedItem;
            // A collision is an incoming id this store has never recorded whose Uri already
            // belongs to another record, for example the same relative path created independently
            // on both sides before the first sync.
            if (!metadataStore.Has(metadata.ItemId) && metadataStore.TryGetItem(metadata.Uri, out matchedItem))
            {
                bool bLocalItemWin = false;
                Log.WriteLog("FTPProvider_Dst", Level.Info, "Conflicting: "+metadata.Uri);
                Log.WriteLog("FTPProvider_Dst", Level.Info, "Save " + tm.Uri + " change, action= " + saveAction.ToString() + " , change kind= " + change.ChangeKind.ToString());
                SyncConflictEventArgs args;
                // While the orchestrator is uploading, the incoming record fills the first set of
                // arguments and the stored record the second; otherwise the two are swapped.
                if (syncController.syncAgent.State == SyncOrchestratorState.Uploading)
                    args = new SyncConflictEventArgs(metadata.ItemId.ToString(), matchedItem.ItemId.ToString(),
                        metadata.Uri, matchedItem.Uri, metadata.LastWriteTimeUtc, matchedItem.LastWriteTimeUtc, 0, 0,
                        metadata.IsTombstone ? SyncChangeKind.Deleted : SyncChangeKind.Update,
                        matchedItem.IsTombstone ? SyncChangeKind.Deleted : SyncChangeKind.Update);
                else
                    args = new SyncConflictEventArgs(matchedItem.ItemId.ToString(), metadata.ItemId.ToString(),
                        matchedItem.Uri, metadata.Uri, matchedItem.LastWriteTimeUtc, metadata.LastWriteTimeUtc, 0, 0,
                        matchedItem.IsTombstone ? SyncChangeKind.Deleted : SyncChangeKind.Update,
                        metadata.IsTombstone ? SyncChangeKind.Deleted : SyncChangeKind.Update);
          
                // when file attribute is folder and local/remote change kind both update, resolve as Merge without asking
                if (metadata.IsDir && args.LocalChange == SyncChangeKind.Update && args.RemoteChange == SyncChangeKind.Update
                   )
                {
                    Log.WriteLog("FTPProvider_Dst", Level.Info, "Conflicting, SyncChangeKind=Update on both side: " + metadata.Uri);
                    args.ResolutionAction = SyncConflictResolutionAction.Merge;
                }


                else
                    syncController.OnDstItemConflicting(this, args);
                // SkipChange returns before any metadata changes. LocalWins and RemoteWins are
                // mapped through the orchestrator state to decide whether the stored record
                // survives: uploading with LocalWins gives false. KeepNewer and Merge only log, so
                // they leave the flag false and the incoming record wins.
                switch (args.ResolutionAction)
                {
                    case SyncConflictResolutionAction.SkipChange:
                        Log.WriteLog("FTPProvider_Dst", Level.Info, "Conflicting: "+metadata.Uri +" SkipChange");
                        RecoverableErrorData skipData = new RecoverableErrorData(new Exception("Skip item: " + metadata.Uri));
                        saveChangeContext.RecordRecoverableErrorForItem(skipData);
                        return;
                    case SyncConflictResolutionAction.LocalWins:
                        if (syncController.syncAgent.State == SyncOrchestratorState.Uploading)
                        {
                            bLocalItemWin = false;
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "Conflicting: LocalWins, oldItemWin = false");
                        }
                        else
                        {
                            bLocalItemWin = true;
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "Conflicting: LocalWins, oldItemWin = true");
                        }
                        break;
                    case SyncConflictResolutionAction.RemoteWins:
                        if (syncController.syncAgent.State == SyncOrchestratorState.Uploading)
                        {
                            bLocalItemWin = true;
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "Conflicting: RemoteWins, oldItemWin = true");
                        }
                        else
                        {
                            bLocalItemWin = false;
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "Conflicting: RemoteWins, oldItemWin = false");
                        }
                        break;
                    case SyncConflictResolutionAction.KeepNewer:
                        Log.WriteLog("FTPProvider_Dst", Level.Info, "Conflicting: Not support KeepNewer now!");
                        break;
                    case SyncConflictResolutionAction.Merge:
                        Log.WriteLog("FTPProvider_Dst", Level.Info, "Conflicting: Not support Merge now!");
                        break;
                }
                // The losing record becomes a tombstone stamped with the current tick, and its Uri
                // is cleared so a Uri lookup finds only the winner and DetectChanges never sends
                // it. Both records are stored.
                if (!bLocalItemWin)
                {
                    matchedItem.IsTombstone = true;
                    matchedItem.Uri = string.Empty;
                    matchedItem.ChangeVersion = new SyncVersion(0, this.tickCount);
                }
                else
                {
                    // When the stored record wins, the incoming one is tombstoned with an empty
                    // Uri, so the server step below is skipped while its version still gets
                    // recorded.
                    metadata.IsTombstone = true;
                    metadata.Uri = string.Empty;
                    metadata.ChangeVersion = new SyncVersion(0, this.tickCount);
                }
                metadataStore.SetItemInfo(metadata);
                metadataStore.SetItemInfo(matchedItem);

             }

            // Server work for creations and updates; the empty-Uri check skips items that lost a
            // collision or were never known.
            if (saveAction != SaveChangeAction.UpdateVersionOnly && (change.ChangeKind & ChangeKind.Deleted) == 0)
            {
                if (!String.Equals(metadata.Uri, string.Empty))
                {
                    if (metadata.IsDir)
                    {
                        bool bCheck = false;
                        // An existing folder is not created again, but its timestamp is still read
                        // below.
                        if (FolderExists(metadata.Uri))
                        {
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync>  Folder exists: " + metadata.Uri);
		                    bCheck = true;
	                    }
                        // A failed mkdir records a recoverable error, adds a skipped-item entry
                        // and returns without saving metadata.
                        if (false == bCheck && FTPCli != null)
                        {
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> MakeDir: " + metadata.Uri);
                            if (FTPCli.MakeDir(metadata.Uri) == false)
                            {                                
                                Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> MakeDir failed: " + metadata.Uri);
                                RecoverableErrorData createDirData = new RecoverableErrorData(new Exception("Couldn't create new directory: " + metadata.Uri));
                                saveChangeContext.RecordRecoverableErrorForItem(createDirData);
                                skippedItems.Add(new SkipItemInfo(metadata.Uri, FTPCli.getRemotePath(), 4));
                                return;
                            }
                            FTPCli.AddFolderToList(metadata.Uri);
                        }
                        // Taking the timestamp from the server means the next
                        // WalkRemoteDirectoryTree compares like with like and does not report this
                        // item as changed again.
                        DateTime fileTimestamp = FTPCli.GetFileTimestamp(metadata.Uri);
                        metadata.LastWriteTimeUtc = fileTimestamp.ToUniversalTime();
                        Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> Set " + metadata.Uri + "'s LWT: " + metadata.LastWriteTimeUtc.ToString());
                    }
                    else    //  is file
                    {
                        if (FTPCli != null)
                        {
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> Upload file: " + metadata.Uri);

                           
                            // Uris use backslash separators. A file in the root has no backslash
                            // and skips the check; for "docs\a.txt" uploaded before the folder
                            // "docs" exists on the server, the item fails recoverably without a
                            // skipped-item entry.
                            int idx = metadata.Uri.LastIndexOf('\\');
                            // the situation that some file upload first, other about file  are not
                            if (idx != -1 && !FolderExists(metadata.Uri.Substring(0, idx)))
                            {
                                Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> Upload file but its folder path doesn't exists: " + metadata.Uri.Substring(0, idx));
                                RecoverableErrorData badPathData = new RecoverableErrorData(new Exception("Couldn't upload file: " + metadata.Uri));
                                saveChangeContext.RecordRecoverableErrorForItem(badPathData);
                                return;
                            }
                            // Any existing remote file is deleted first, so the upload writes a
                            // new file rather than relying on overwrite behaviour.
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> delete " + metadata.Uri + " before upload");
                            if (FileExists(metadata.Uri))
                            {
                                FTPCli.deleteRemoteFile(metadata.Uri);
                                Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> delete " + metadata.Uri + " success");
                            }
                            else
                            {
                                Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> delete " + metadata.Uri + " before upload, not exists");
                            }

                            UpdateError uploadErr = FTPCli.Upload(tm.DataPath, metadata.Uri);
                            // Lack of storage is thrown as an IOException with a code in its
                            // message, aborting the session instead of failing only this item;
                            // other upload failures are recoverable and add a skipped-item entry.
                            if (uploadErr == UpdateError.InsufficientMemoryError)
                            {
                                Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> Upload failed(insufficient storage memory): " + metadata.Uri);
                                throw new IOException("0x3002");
                            }
                            else if (uploadErr != UpdateError.Success)
                            {
                                Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> Upload failed: " + metadata.Uri);
                                RecoverableErrorData badPathData = new RecoverableErrorData(new Exception("Couldn't upload file: " + metadata.Uri));
                                saveChangeContext.RecordRecoverableErrorForItem(badPathData);
                                skippedItems.Add(new SkipItemInfo(metadata.Uri, FTPCli.getRemotePath(), 2));
                                return;
                            }
                            DateTime fileTimestamp = FTPCli.GetFileTimestamp(metadata.Uri);
                            metadata.LastWriteTimeUtc = fileTimestamp.ToUniversalTime();
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> Set " + metadata.Uri + "'s LWT: " + metadata.LastWriteTimeUtc.ToString());
                        }
                    }
                }
            }
            else if (metadata.IsTombstone && (!String.Equals(metadata.Uri, string.Empty)))
            {
                if (metadata.IsDir)
                {
                    bool bCheck = false;
                    if (FolderExists(metadata.Uri))
                    {
                        bCheck = true;
                    }
                    if (bCheck == true && FTPCli != null)
                    {
                        Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> Remove dir " + metadata.Uri + " from server");
                        if (FTPCli.rmdir(metadata.Uri) == false)
                        {
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> Remove dir " + metadata.Uri + " failed");
                            RecoverableErrorData deleteFileData = new RecoverableErrorData(new Exception("Couldn't remove directory: " + metadata.Uri));
                            saveChangeContext.RecordRecoverableErrorForItem(deleteFileData);
                            skippedItems.Add(new SkipItemInfo(metadata.Uri, FTPCli.getRemotePath(), 5));
                            return;
                        }
                    }
                }
                else
                {
                    bool bCheck = false;
                    if (FileExists(metadata.Uri))
                    {
                        bCheck = true;
                    }
                    if (bCheck == true && FTPCli != null)
                    {
                        Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> delete " + metadata.Uri + " from server");
                        if (FTPCli.deleteRemoteFile(metadata.Uri) == false)
                        {
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "<Sync> delete " + metadata.Uri + " failed");
                            RecoverableErrorData deleteFileData = new RecoverableErrorData(new Exception("Couldn't delete file: " + metadata.Uri));
                            saveChangeContext.RecordRecoverableErrorForItem(deleteFileData);
                            skippedItems.Add(new SkipItemInfo(metadata.Uri, FTPCli.getRemotePath(), 3));
                            return;
                        }
                    }
                }
            }
            // Metadata is stored only after the server operation succeeded; EndSession writes out
            // whatever the batching leaves pending.
            metadataStore.SetItemInfo(metadata);
            metadataStore.Save();

            // Knowledge is refreshed after every item so it matches what has been applied; it is
            // written to disk only in StoreKnowledgeForScope.
            saveChangeContext.GetUpdatedDestinationKnowledge(out myKnowledge, out myForgottenKnowledge);
        }

        public virtual void SaveChangeWithChangeUnits(ItemChange changeToSave, SaveChangeWithChangeUnitsContext changeContext)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The applier calls this at the end of a batch; both knowledge objects are replaced and
        /// written to the knowledge file.
        /// </summary>
        public virtual void StoreKnowledgeForScope(SyncKnowledge knowledge, ForgottenKnowledge forgottenKnowledge)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");
            myKnowledge = knowledge;
            myForgottenKnowledge = forgottenKnowledge;
            this.SaveKnowledgeFile();
        }

        public override void BeginSession(SyncProviderPosition position, SyncSessionContext syncSessionContext)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");
            // Kept so ProcessChangeBatch can hand the same context to the applier.
            currentSessionContext = syncSessionContext;
        }

        /// <summary>
        /// This method has no cancellation check, so pending metadata is still written after
        /// CancelSync.
        /// </summary>
        public override void EndSession(SyncSessionContext syncSessionContext)
        {
            //  Save last part metadata modification
            metadataStore.BatchSaveCount = 1;
            metadataStore.Save();
            // Zeroed afterwards so the next session's batching starts from a clean state.
            metadataStore.BatchSaveCount = 0;
        }

        /// <summary>
        /// finds changes in the local folder
        /// </summary>
        private void FindLocalFileChanges()
        {
            // Brings the metadata store in line with the server: reload from disk, walk the server
            // adding or updating records, then tombstone records whose path no longer exists
            // remotely.
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");

            Log.WriteLog("FTPProvider_Dst", Level.Info, "MyDstStore, FindLocalFileChanges");
            // Captured before the walk so every record created, updated or tombstoned in this scan
            // carries the same tick.
            var currentTickCount = this.tickCount;

            // Edits still pending from the batching are written before reloading, so the scan
            // starts from the persisted state without losing them.
            int pendingBatchSaveCount = metadataStore.BatchSaveCount;
            // The pending batch setting is restored after the forced write so batching continues
            // unchanged.
            metadataStore.BatchSaveCount = 1;
            metadataStore.Save();
            metadataStore.BatchSaveCount = pendingBatchSaveCount;
            metadataStore.Load(this.MetadataFilePath);
            
            Log.WriteLog("FTPProvider_Dst", Level.Info, "================== Before FindLocalChange, metadataStore ==================");
            foreach (ItemMetadata m in metadataStore)
                if (!String.Equals(m.Uri, string.Empty))
                    Log.WriteLog("FTPProvider_Dst", Level.Info, m.Uri + ", LWT= " + m.LastWriteTimeUtc.ToString());
                else
                    Log.WriteLog("FTPProvider_Dst", Level.Info, m.ItemId.ToString() + ", LWT= " + m.LastWriteTimeUtc.ToString());
            Log.WriteLog("FTPProvider_Dst", Level.Info, "================== End ==================");
            
            // Only a traversal failure returns false; errors in the folder and file loops are
            // logged inside the walk and do not stop the scan.
            bool bCheck = this.WalkRemoteDirectoryTree();
            if (bCheck == false)
            {
                throw new Exception(MyFTPDstStore.ExceptionFTPFail);
            }

            Log.WriteLog("FTPProvider_Dst", Level.Info, "================== After FindLocalChange, metadataStore ==================");
            foreach (ItemMetadata m in metadataStore)
                if (!String.Equals(m.Uri, string.Empty))
                    Log.WriteLog("FTPProvider_Dst", Level.Info, m.Uri + ", LWT= " + m.LastWriteTimeUtc.ToString());
                else
                    Log.WriteLog("FTPProvider_Dst", Level.Info, m.ItemId.ToString() + ", LWT= " + m.LastWriteTimeUtc.ToString());  
            Log.WriteLog("FTPProvider_Dst", Level.Info, "================== End ==================");
            List<ItemMetadata> deletedItems = new List<ItemMetadata>();
            // A record that is neither a file nor a folder on the server and is not yet a
            // tombstone becomes one at the captured tick.
            foreach (ItemMetadata item in metadataStore)
            {
                if (bSyncInterrupted)
                    throw new SyncAbortedException("0x000E The sync is cancelled");
                if (false == FileExists(item.Uri) && false == FolderExists(item.Uri) && !item.IsTombstone)
                {

                    item.IsTombstone = true;
                    item.ChangeVersion = new SyncVersion(0, currentTickCount);

                    // If the path is also gone under RemoteFolderPath, the Uri is cleared, so
                    // DetectChanges never offers this tombstone; otherwise the Uri is kept and the
                    // deletion can be sent.
                    if (!File.Exists(Path.Combine(RemoteFolderPath, item.Uri)) && !Directory.Exists(Path.Combine(RemoteFolderPath, item.Uri)))
                    {
                        Log.WriteLog("FTPProvider_Dst", Level.Info, "FindLocalChange, does not exist on local and remote devices: " + item.Uri);
                        item.Uri = string.Empty;
                    }
                    deletedItems.Add(item);
                }
            }
            // Records are written back after the loop so the store is not changed while it is
            // being enumerated.
            foreach (ItemMetadata deletedItem in deletedItems)
                metadataStore.SetItemInfo(deletedItem);
            metadataStore.Save();
        }

        /// <summary>
        /// Both existence checks forward to the FTP client, so they need SetFTP to have been
        /// called.
        /// </summary>
        public bool FileExists(string fileName)
        {
            return FTPCli.FileExists(fileName);
        }
        public bool FolderExists(string folderName)
        {
            return FTPCli.FolderExists(folderName);
        }
        public void CancelSync()
        { 
            // The flag is set before closing the connection so any check reached from that point
            // on throws SyncAbortedException.
            bSyncInterrupted = true;
            FTPCli.close();
            // Setting the client's own flag lets a traversal in progress stop;
            // WalkRemoteDirectoryTree checks it right after TraverseFTP returns.
            FTPCli.bSyncInterrupted = true;
        }
        /// <summary>
        /// walks the remote directory tree and records each folder and file that it finds in the metadata store.
        /// </summary>
        private bool WalkRemoteDirectoryTree()
        {
            // Returns false only when the traversal fails or throws; SyncAbortedException is
            // always rethrown, while other exceptions in the folder and file loops are logged and
            // the method still returns true.
            bool ret = false;
            var currentTickCount = this.tickCount;

            try
            {
                if (FTPCli != null)
                {
                    // The folder and file loops below read the client's folder and file lists
                    // after this traversal of the whole tree from the root.
                    FTPCli.InitTraversal();
                    ret = FTPCli.TraverseFTP(String.Empty);
                    if (this.FTPCli.bSyncInterrupted == true)
                        throw new SyncAbortedException("0x000E The sync is cancelled");
                    if (ret == false)
                    {
                        Log.WriteLog("FTPProvider_Dst", Level.Info, "MyDstStore, TraverseFTP fail");
                        return ret;
                    }
                }

            }
            catch (SyncAbortedException ex)
            {
                throw ex;
            }
            catch (Exception e)
            {
                Log.WriteLog("FTPProvider_Dst", Level.Info, "TraverseFTP exception: " + e.Message);
                return false;
            }

            ItemMetadata mdTemp, mdNew;
            try
            {
                // Folders are processed before files, and each name is matched to a record by its
                // Uri.
                foreach (string szDir in FTPCli.m_arrayFolderList)
                {

                    if (bSyncInterrupted)
                        throw new SyncAbortedException("0x000E The sync is cancelled");
                    if (szDir.Length > 0)
                    {
                        if (!metadataStore.TryGetItem(szDir, out mdTemp))
                        {
                            mdNew = new ItemMetadata();
                            mdNew.Uri = szDir;
                            mdNew.IsDir = true;
                            mdNew.IsTombstone = false;
                            // A new record gets a fresh GUID-based id and a creation version equal
                            // to its change version at the captured tick.
                            mdNew.ItemId = new SyncId(new SyncGlobalId(0, Guid.NewGuid()));
                            mdNew.CreationVersion = new SyncVersion(0, currentTickCount);
                            mdNew.ChangeVersion = mdNew.CreationVersion;
                            // DateTime(1, 1, 1) is kept when there is no client; it is the same
                            // value the update branch treats as an unknown timestamp.
                            DateTime fileTimestamp = new DateTime(1, 1, 1);
                            if (FTPCli != null)
                            {
                                fileTimestamp = FTPCli.GetFileTimestamp(szDir);
                            }
                            mdNew.LastWriteTimeUtc = fileTimestamp.ToUniversalTime();
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "Create item: " + mdNew.Uri + ", set LWT to" + mdNew.LastWriteTimeUtc.ToString());
                            metadataStore.SetItemInfo(mdNew);
                        }
                        else
                        {
                            if (FTPCli != null)
                            {
                                DateTime fileTimestamp = FTPCli.GetFileTimestamp(szDir);

                                // An unknown timestamp leaves the record unchanged; otherwise only
                                // a difference over one second counts: stored 10:00:00 against
                                // 10:00:01.5 gives 1.5 s and a new version, while 10:00:00.8 is
                                // ignored.
                                if (!fileTimestamp.Equals(new DateTime(1, 1, 1)))
                                {
                                    Log.WriteLog("FTPProvider_Dst", Level.Info, "Get " + mdTemp.Uri + "'s LWT: " + fileTimestamp.ToUniversalTime().ToString() + " -> " + mdTemp.LastWriteTimeUtc.ToString());
                                    double deltaTime = Math.Abs(fileTimestamp.ToUniversalTime().Subtract(mdTemp.LastWriteTimeUtc).TotalSeconds);
                                    if (deltaTime > 1)
                                    {
                                        mdTemp.ChangeVersion = new SyncVersion(0, currentTickCount);
                                        mdTemp.LastWriteTimeUtc = fileTimestamp.ToUniversalTime();
                                        
                                        Log.WriteLog("FTPProvider_Dst", Level.Info, "Set " + mdTemp.Uri + "'s LWT: " + mdTemp.LastWriteTimeUtc.ToString());
                                        metadataStore.SetItemInfo(mdTemp);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SyncAbortedException ex)
            {
                throw ex;
            }
            catch (Exception e)
            {
                Log.WriteLog("FTPProvider_Dst", Level.Info, "Walk all folders exception: " + e.Message);
            }
            try
            {
                foreach (string szFile in FTPCli.m_arrayFileList)
                {

                    if (bSyncInterrupted)
                        throw new SyncAbortedException("0x000E The sync is cancelled");
                    if (szFile.Length > 0)
                    {
                        // Names with a .sync extension in any case are skipped; the Thumbs.db test
                        // compares the whole Uri, so it matches only a Uri that is exactly that
                        // name, and "a\Thumbs.db" is kept.
                        if (Path.GetExtension(szFile).ToUpperInvariant() == ".SYNC")
                        {
                            continue;
                        }
                        if (szFile.ToUpperInvariant() == "THUMBS.DB")
                        {
                            continue;
                        }
                        // File records follow the same create and timestamp rules as folders
                        // above, with IsDir false.
                        if (!metadataStore.TryGetItem(szFile, out mdTemp))
                        {
                            mdNew = new ItemMetadata();
                            mdNew.Uri = szFile;
                            mdNew.IsDir = false;
                            mdNew.IsTombstone = false;
                            mdNew.ItemId = new SyncId(new SyncGlobalId(0, Guid.NewGuid()));
                            mdNew.CreationVersion = new SyncVersion(0, currentTickCount);
                            mdNew.ChangeVersion = mdNew.CreationVersion;
                            DateTime fileTimestamp = new DateTime(1, 1, 1);
                            if (FTPCli != null)
                            {
                                fileTimestamp = FTPCli.GetFileTimestamp(szFile);
                            }
                            mdNew.LastWriteTimeUtc = fileTimestamp.ToUniversalTime();
                            Log.WriteLog("FTPProvider_Dst", Level.Info, "Create item: " + mdNew.Uri + ", set LWT to" + mdNew.LastWriteTimeUtc.ToString());
                            metadataStore.SetItemInfo(mdNew);
                        }
                        else
                        {
                            if (FTPCli != null)
                            {
                                DateTime fileTimestamp = FTPCli.GetFileTimestamp(szFile);

                                if (!fileTimestamp.Equals(new DateTime(1, 1, 1)))
                                {
                                    Log.WriteLog("FTPProvider_Dst", Level.Info, "Get " + mdTemp.Uri + "'s LWT: " + fileTimestamp.ToUniversalTime().ToString() + " -> " + mdTemp.LastWriteTimeUtc.ToString());
                                    double deltaTime = Math.Abs(fileTimestamp.ToUniversalTime().Subtract(mdTemp.LastWriteTimeUtc).TotalSeconds);
                                    if (deltaTime > 1)
                                    {
                                        mdTemp.ChangeVersion = new SyncVersion(0, currentTickCount);
                                        mdTemp.LastWriteTimeUtc = fileTimestamp.ToUniversalTime();

                                        Log.WriteLog("FTPProvider_Dst", Level.Info, "Set " + mdTemp.Uri + "'s LWT: " + mdTemp.LastWriteTimeUtc.ToString());
                                        metadataStore.SetItemInfo(mdTemp);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SyncAbortedException ex)
            {
                throw ex;
            }
            catch (Exception e)
            {
                Log.WriteLog("FTPProvider_Dst", Level.Info, "Walk all files exception: " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// detect changes in metadata storage as compared to the given knowledge
        /// </summary>
        /// <param name="destinationKnowledge"></param>
        /// <param name="batchSize"></param>
        /// <returns></returns>
        private List<ItemChange> DetectChanges(SyncKnowledge destinationKnowledge, uint batchSize)
        {
            // Rescans the server, then lists records whose current version the destination's
            // knowledge does not contain, up to batchSize, and tells the opposing provider how
            // many it found.
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");
            List<ItemChange> changeBatch = new List<ItemChange>();
            if (destinationKnowledge == null)
            {
                throw new ArgumentNullException("destinationKnowledge");
            }
            if (batchSize < 0)
            {
                throw new ArgumentOutOfRangeException("batchSize");
            }
            //  loading existing metadata
            var currentTickCount = this.tickCount;
            this.FindLocalFileChanges();
            myKnowledge.SetLocalTickCount(currentTickCount);
            // Mapping puts the destination's knowledge into this replica's id space so Contains
            // can test local item ids and versions.
            SyncKnowledge remoteKnowledge = myKnowledge.MapRemoteKnowledgeToLocal(destinationKnowledge);
            Log.WriteLog("FTPProvider_Dst", Level.Info, "================== After MapRemoteKnowledgeToLocal, metadataStore ==================");
            foreach (ItemMetadata m in metadataStore)
                if (!String.Equals(m.Uri, string.Empty))
                    Log.WriteLog("FTPProvider_Dst", Level.Info, m.Uri + ", LWT= " + m.LastWriteTimeUtc.ToString());
                else
                    Log.WriteLog("FTPProvider_Dst", Level.Info, m.ItemId.ToString() + ", LWT= " + m.LastWriteTimeUtc.ToString());
            Log.WriteLog("FTPProvider_Dst", Level.Info, "================== End ==================");
            Log.WriteLog("FTPProvider_Dst", Level.Info, "==================== changeBatch ====================");
            ItemChange change;
            // this loop covers creates, modifications, and deletes
            foreach (ItemMetadata itemMetadata in metadataStore)
            {
                // Records with an empty Uri are never sent, including tombstones whose path
                // vanished on both sides and collision losers.
                if (!remoteKnowledge.Contains(replicaId, itemMetadata.ItemId, itemMetadata.ChangeVersion)
                    && !String.Equals(itemMetadata.Uri ,string.Empty))
                {
                   change = new ItemChange(
                      IdFormats,
                       this.replicaId,
                       itemMetadata.ItemId,
                       itemMetadata.IsTombstone ? ChangeKind.Deleted : ChangeKind.Update,
                       itemMetadata.CreationVersion,
                       itemMetadata.ChangeVersion);
                    change.WorkEstimate = 1;
                    changeBatch.Add(change);

                    Log.WriteLog("FTPProvider_Dst", Level.Info, "changeBatch: " + itemMetadata.Uri + ", IsTombstone: " + itemMetadata.IsTombstone.ToString());
                }
                // Checked after each record, so the list never exceeds batchSize; with the default
                // size of 1 every batch holds at most one change.
                if (changeBatch.Count == batchSize) break;
            }
            Log.WriteLog("FTPProvider_Dst", Level.Info, "====================   End   ====================");

            // Reported as Local while the orchestrator downloads and as Remote otherwise, with 0
            // done and the number of changes found as the total.
            var syncDirection = syncController.syncAgent.State == SyncOrchestratorState.Downloading ? SyncProviderPosition.Local : SyncProviderPosition.Remote;
            var progressArg = new SyncStagedProgressEventArgs(syncDirection, SessionProgressStage.ChangeDetection,
                0, (uint)changeBatch.Count);
            syncController.OnProgressChanged(null, progressArg);

            if (this.syncController != null)
            {
                // Whichever provider in the orchestrator is not this one receives the change
                // count, so it can set its metadata batching; the cast requires it to be a
                // MyFTPSrcStore.
                SyncProvider remoteProvider = (syncController.syncAgent.LocalProvider == this) ? syncController.syncAgent.RemoteProvider : syncController.syncAgent.LocalProvider;

                ((MyFTPSrcStore)remoteProvider).SetRemoteChangesCount(changeBatch.Count);   //  Calculate batch save count
            }

            return changeBatch;
        }

        /// <summary>
        /// Looks the item up by id and rejects tombstones, because a deleted item has no content to
        /// send.
        /// </summary>
        public virtual object LoadChangeData(LoadChangeContext context)
        {
            if (bSyncInterrupted)
                throw new SyncAbortedException("0x000E The sync is cancelled");

            ItemMetadata itemdata;
            metadataStore.TryGetItem(context.ItemChange.ItemId, out itemdata);

            if (itemdata.IsTombstone)
            {
                throw new InvalidOperationException("Cannot load change data for a deleted item.");
            }

            TransferMechanism transferMechanism = null;
            {
                // DataPath is the item's path under FolderPath and Uri its relative path; the
                // receiving SaveItemChange reads both.
                transferMechanism = new TransferMechanism(Path.Combine(FolderPath, itemdata.Uri), itemdata.Uri);
            }
            return transferMechanism;
        }

        private SyncIdFormatGroup idFormats;

        /// <summary>
        /// Built once and cached; the fixed lengths are 16 bytes for replica ids, matching the Guid
        /// the constructor wraps, and 24 for item ids, matching a SyncGlobalId made of an 8-byte
        /// prefix and a 16-byte Guid.
        /// </summary>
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

        /// <summary>
        /// Throws when no record has the id; otherwise returns the stored Uri and timestamp.
        /// </summary>
        public void GetConflictInfo(SyncId syncId, out string uri, out DateTime lastModificationUtc)
        {
            ItemMetadata item = null;
            metadataStore.TryGetItem(syncId, out item);
            if (item == null)
                throw new Exception("Couldn't find contact for SyncId");
            uri = item.Uri;
            lastModificationUtc = item.LastWriteTimeUtc;
        }

        /// <summary>
        /// Same lookup as above, but by Uri, returning the id instead.
        /// </summary>
        public void GetConflictInfo(string uri, out SyncId syncId, out DateTime lastModificationUtc)
        {
            ItemMetadata item = null;
            metadataStore.TryGetItem(uri, out item);
            if (item == null)
                throw new Exception("Couldn't find contact for SyncId");
            syncId = item.ItemId;
            lastModificationUtc = item.LastWriteTimeUtc;
        }

        /// <summary>
        /// Renames the remote file and records a new item under the new Uri with a fresh id and
        /// tick; the old record is left as it is.
        /// </summary>
        public void CopyItem(string uri, string newUri)
        {
            ItemMetadata matchedItem = null;
            metadataStore.TryGetItem(uri, out matchedItem);
            if (matchedItem == null)
                throw new Exception("Couldn't find file for uri: " + uri);
            int idx;
            // With no new name given, one is generated from the last path segment only, so
            // "docs\a.txt" becomes "Copy - a.txt".
            if (String.IsNullOrEmpty(newUri))
            {
                idx = uri.LastIndexOf("\\");
                newUri = GenerateDuplicatedItemUri(uri.Substring(idx + 1));
            }
            string srcFilePath = Path.Combine(RemoteFolderPath, uri);
            string dstFilePath = Path.Combine(RemoteFolderPath, newUri);
            if (FTPCli != null)
            {
                FTPCli.renameRemoteFile(uri, newUri);
            }
            Log.WriteLog("FTPProvider_Dst", Level.Info, "Rename " + uri + " to " + newUri);
            matchedItem = new ItemMetadata();
            matchedItem.Uri = newUri;
            // The timestamp is read from the local file under RemoteFolderPath at the old Uri.
            FileInfo dstFileInfo = new FileInfo(srcFilePath);
            matchedItem.LastWriteTimeUtc = dstFileInfo.LastWriteTimeUtc;
            matchedItem.IsTombstone = false;
            matchedItem.ItemId = new SyncId(new SyncGlobalId(0, Guid.NewGuid()));
            // Advancing first makes the new record's version newer than any earlier one.
            this.GetNextTickCount();
            matchedItem.CreationVersion = new SyncVersion(0, this.tickCount);
            matchedItem.ChangeVersion = matchedItem.CreationVersion;
            metadataStore.SetItemInfo(matchedItem);
            metadataStore.Save();
        }

        /// <summary>
        /// Keeps adding the prefix until no file with that name exists under folderPath: "a.txt"
        /// becomes "Copy - a.txt", or "Copy - Copy - a.txt" if that one exists. Only the local
        /// folder is checked, not the server.
        /// </summary>
        private string GenerateDuplicatedItemUri(string uri)
        {
            string tmpString = uri;
            do
            {
                tmpString = "Copy - " + tmpString;
            }
            while (File.Exists(Path.Combine(folderPath, tmpString)));
            return tmpString;
        }

        /// <summary>
        /// Delete a file to recycle bin.
        /// </summary>
        private static bool DeleteFilesToRecycleBin(string filename)
        {
            // Sends a single path to the shell's recycle bin with undo allowed and no prompts or
            // progress; a nonzero result or any exception is logged and returns false.
            SHFILEOPSTRUCT shfOpStruct = new SHFILEOPSTRUCT();
            shfOpStruct.wFunc = FileOperation.FO_DELETE;
            shfOpStruct.fFlags = (FILEOP_FLAGS.FOF_ALLOWUNDO | FILEOP_FLAGS.FOF_NOCONFIRMATION | FILEOP_FLAGS.FOF_SILENT);
            // The shell expects a list ended by two nulls; the appended '\0' and the marshaler's
            // own terminator supply both.
            shfOpStruct.pFrom = filename + '\0';
           
            try
            {
                int iRet = SHFileOperation(ref shfOpStruct);
                if (0 != iRet)
                {
                    Log.WriteLog("FTPProvider_Dst", Level.Info, "error: " + iRet + " while moving file " + filename + " to recycle bin");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("FTPProvider_Dst", Level.Info, "Exception: " + ex.Message + ", while moving file " + filename + " to recycle bin");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check to see if a drive has enough free space.
        /// </summary>
        private bool CheckFreeSpace(string drivename, string filename)
        { 
            // The available space must be strictly greater than the file's length, so equal sizes
            // return false; any exception, such as a bad drive name or missing file, also returns
            // false.
            try
            {
                DriveInfo driveBinfo = new DriveInfo(drivename);
                FileInfo file = new FileInfo(filename);
                if (driveBinfo.AvailableFreeSpace > file.Length)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                Log.WriteLog("FTPProvider_Dst", Level.Info, "CheckFreeSpace exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Gives access to the orchestrator state, the conflict handler, progress reporting and the
        /// opposing provider.
        /// </summary>
        internal void SetSyncController(MySyncController Controller)
        {
            this.syncController = Controller;
        }
    }
}
