using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Synchronization;
using FileSyncUtil;
using FTPLibraryNS;
using Utilities;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;


namespace ManagedFTPProvider
{
    public class MyFTPSrcStore: KnowledgeSyncProvider, INotifyingChangeApplierTarget,IChangeDataRetriever
    {
        /// <summary>
        /// Flag values for the fFlags field of SHFILEOPSTRUCT, as the Windows shell defines them;
        /// DeleteFilesToRecycleBin combines FOF_SILENT, FOF_NOCONFIRMATION and FOF_ALLOWUNDO, 0x4 |
        /// 0x10 | 0x40 = 0x54.
        /// </summary>
        public class FILEOP_FLAGS
        {
            public const ushort FOF_MULTIDESTFILES = 0x1;
            public const ushort FOF_CONFIRMMOUSE = 0x2;
            public const ushort FOF_SILENT = 0x4;  // don't create progress/report
            public const ushort FOF_RENAMEONCOLLISION = 0x8;
            public const ushort FOF_NOCONFIRMATION = 0x10;  // Don't prompt the user.
            public const ushort FOF_WANTMAPPINGHANDLE = 0x20;  // Fill in SHFILEOPSTRUCT.hNameMappings
            // Must be freed using SHFreeNameMappings
            public const ushort FOF_ALLOWUNDO = 0x40;
            public const ushort FOF_FILESONLY = 0x80;  // on *.*, do only files
            public const ushort FOF_SIMPLEPROGRESS = 0x100;  // means don't show names of files
            public const ushort FOF_NOCONFIRMMKDIR = 0x200;  // don't confirm making any needed dirs
            public const ushort FOF_NOERRORUI = 0x400;  // don't put up error UI
            public const ushort FOF_NOCOPYSECURITYATTRIBS = 0x800;  // dont copy NT file Security Attributes
            public const ushort FOF_NORECURSION = 0x1000;  // don't recurse into directories.
            public const ushort FOF_NO_CONNECTED_ELEMENTS = 0x2000;  // don't operate on connected file elements.
            public const ushort FOF_WANTNUKEWARNING = 0x4000;  // during delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION)
            public const ushort FOF_NORECURSEREPARSE = 0x8000;  // treat reparse points as objects, not containers
        }

        /// <summary>
        /// Operation codes for the wFunc field of SHFILEOPSTRUCT; DeleteFilesToRecycleBin uses
        /// FO_DELETE, which together with FOF_ALLOWUNDO sends items to the Recycle Bin instead of
        /// removing them outright.
        /// </summary>
        public class FileOperation
        {
            public const ushort FO_MOVE = 0x1;
            public const ushort FO_COPY = 0x2;
            public const ushort FO_DELETE = 0x3;
            public const ushort FO_RENAME = 0x4;
        }

        // The CharSet must match the CharSet of the corresponding PInvoke signature
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEOPSTRUCT
        {
            /// <summary>
            /// Fields stay in this order because LayoutKind.Sequential marshals them exactly as
            /// declared. No owning window is set anywhere here, so hwnd stays zero.
            /// </summary>
            public IntPtr hwnd;
            public uint wFunc;
            /// <summary>
            /// pFrom is a list of paths, each ended by a null character, with the whole list ended
            /// by a second one; the caller appends "\0" so that the marshaled string, which gets
            /// its own terminator, ends in two.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;
            /// <summary>
            /// Not set for deletes, so it marshals as a null pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;
            /// <summary>
            /// A 16-bit field, the same width as the FILEOP_FLAGS constants, so their combined
            /// value fits after the cast.
            /// </summary>
            public ushort fFlags;
            /// <summary>
            /// Set nonzero by the shell when the user aborts some of the operations;
            /// DeleteFilesToRecycleBin judges success only by the return value and does not read
            /// it.
            /// </summary>
            public int fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// With CharSet.Unicode this binds to the SHFileOperationW entry point; it returns zero on
        /// success and a nonzero error code otherwise.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHFileOperation([MarshalAs(UnmanagedType.Struct)] ref SHFILEOPSTRUCT lpFileOp);
        /// <summary>
        /// Message of the exception ProcessChangeBatch throws when the FTP listing cannot be built,
        /// so callers can tell this failure apart from others.
        /// </summary>
        public const string ExceptionFTPFail = "FTP folder Traversal fail";

        /// <summary>
        /// Current knowledge of this replica and its forgotten knowledge; loaded or created by the
        /// constructor, written together by SaveKnowledgeFile, and replaced by SaveItemChange and
        /// StoreKnowledgeForScope as changes are applied.
        /// </summary>
        private SyncKnowledge myKnowledge = null;
        private ForgottenKnowledge myForgottenKnowledge = null;

        /// <summary>
        /// Built from the Guid passed to the constructor; LoadKnowledgeFile rejects a knowledge
        /// file written for any other replica.
        /// </summary>
        private SyncId replicaId;
        private SyncId ReplicaId
        {
            get { return replicaId; }
            set { replicaId = value; }
        }

        private string folderPath;
        /// <summary>
        /// Root of the local sync tree. Item Uris are relative to it, and WalkDirectoryTree derives
        /// them by cutting folderPath.Length + 1 characters off full paths.
        /// </summary>
        private string FolderPath
        {
            get { return folderPath; }
            set
            {
                // Null and empty paths are rejected as soon as they are assigned, so the
                // constructor fails before any file is read or created.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "FolderPath cannot be null.");
                }
                if (value == string.Empty)
                {
                    throw new ArgumentOutOfRangeException("value", "FolderPath cannot be the empty string.");
                }
                this.folderPath = value;
            }
        }

        private string metadataFilePath;
        /// <summary>
        /// File the MetadataStore is loaded from and saved to; FindLocalFileChanges reloads it
        /// before each scan.
        /// </summary>
        private string MetadataFilePath
        {
            get { return metadataFilePath; }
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
                this.metadataFilePath = value;
            }
        }

        private string tickCountFilePath;
        /// <summary>
        /// Holds the tick counter as the eight bytes BinaryWriter writes for a UInt64.
        /// </summary>
        private string TickCountFilePath
        {
            get { return tickCountFilePath; }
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
                this.tickCountFilePath = value;
            }
        }

        private string knowledgeFilePath;
        /// <summary>
        /// Holds the knowledge followed by the forgotten knowledge, in that order.
        /// </summary>
        private string KnowledgeFilePath
        {
            get { return knowledgeFilePath; }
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
                this.knowledgeFilePath = value;
            }
        }

        public bool StorageFull = false;
        /// <summary>
        /// Set only by CancelSync and reset only by the constructor, so once a sync is cancelled
        /// this instance throws SyncAbortedException from its checked entry points for the rest of
        /// its life.
        /// </summary>
        private bool bSyncInterrupted;
        /// <summary>
        /// Created by SetFTP. FileExists, FolderExists, AddFolderToList and CancelSync call it
        /// directly, so SetFTP must run before them, while GetRemoteList and the download in
        /// SaveItemChange skip their FTP work when it is null.
        /// </summary>
        private FTPLib FTPCli;

        /// <summary>
        /// Local logical clock, starting at 1 and persisted to TickCountFile. Every version stamped
        /// here is (0, tickCount), replica key 0 standing for this replica in its own knowledge.
        /// </summary>
        private ulong tickCount = 1;
        /// <summary>
        /// Batch size reported by GetSyncBatchParameters; with the default of 1, each change batch
        /// carries at most one change.
        /// </summary>
        private UInt32 requestedBatchSize = 1;
        private FileSyncUtil.MetadataStore metadataStore;
        private SyncSessionContext currentSessionContext;
        /// <summary>
        /// Set by SetSyncController; DetectChanges and SaveItemChange read the orchestrator state
        /// through it and raise progress and conflict events on it.
        /// </summary>
        private MySyncController syncController = null;
        /// <summary>
        /// Created on first use by IdFormats.
        /// </summary>
        private SyncIdFormatGroup idFormats;

        /// <summary>
        /// One of two ways of sizing the metadata store's save batches, with only one in effect at
        /// a time: setting either to a positive value zeroes the other, and zero or negative values
        /// are ignored. SetRemoteChangesCount reads both to set metadataStore.BatchSaveCount.
        /// </summary>
        private int batchSaveCount = 0;
        /// <summary>
        /// Filled by SaveItemChange with the path and a code chosen at each failure site; entries
        /// are never removed in this class.
        /// </summary>
        protected List<SkipItemInfo> skippedItems = new List<SkipItemInfo>();
        public virtual List<SkipItemInfo> SkippedItems { get { return skippedItems; } }

        /// <summary>
        /// With the default of 10, SetRemoteChangesCount divides the change count by 10: 250
        /// changes set metadataStore.BatchSaveCount to 25, and fewer than 10 set it to 0 by integer
        /// division.
        /// </summary>
        private int batchSaveTimes = 10;
        public int BatchSaveTimes
        {
            get { return batchSaveTimes; }
            set
            {
                // Clearing batchSaveCount makes SetRemoteChangesCount divide by this value.
                if (value > 0)
                {
                    batchSaveTimes = value;
                    batchSaveCount = 0;
                }
            }
        }
        public int BatchSaveCount
        {
            get { return batchSaveCount; }
            set
            {
                // Clearing batchSaveTimes makes SetRemoteChangesCount use this fixed count instead
                // of a division.
                if (value > 0)
                {
                    batchSaveCount = value;
                    batchSaveTimes = 0;
                }
            }
        }

        /// <summary>
        /// Validates and stores the paths, then loads or creates the metadata, tick count and
        /// knowledge files. The tick file is handled before the knowledge file because
        /// CreateKnowledgeBlob seeds new knowledge with tickCount; a missing tick file is written
        /// with the starting value 1.
        /// </summary>
        public MyFTPSrcStore(Guid replicaId, string folderPath,
            string knowledgeFilePath, string metadataFilePath, string tickCountFilePath)
        {
            this.ReplicaId = new SyncId(replicaId);
            this.FolderPath = folderPath;
            this.KnowledgeFilePath = knowledgeFilePath;
            this.MetadataFilePath = metadataFilePath;
            this.TickCountFilePath = tickCountFilePath;
            this.bSyncInterrupted = false;

            // A new store is created when no metadata file exists, so the first scan adds every
            // file and folder it finds as a new item.
            this.metadataStore = new MetadataStore();
            if (File.Exists(this.MetadataFilePath))
            {
                metadataStore.Load(this.MetadataFilePath);
            }
            else
            {
                metadataStore.Create(this.MetadataFilePath);
            }

            if (File.Exists(this.TickCountFilePath))
            {
                LoadTickCountFile();
            }
            else
            {
                SaveTickCountFile();
            }

            if (File.Exists(this.KnowledgeFilePath))
            {
                LoadKnowledgeFile();
            }
            else
            {
                CreateKnowledgeBlob();
            }

            this.syncController = null;
        }

        /// <summary>
        /// Calling it again replaces the client; the previous one is not closed here.
        /// </summary>
        public void SetFTP(string IP, int Port, string RemoteDir, string User, string Passwd, string ADBDeviceSerialNumber)
        {
            FTPCli = new FTPLib(IP, Port, RemoteDir, User, Passwd, ADBDeviceSerialNumber);
        }


        public UInt32 RequestedBatchSize
        {
            get { return this.requestedBatchSize; }
            set { this.requestedBatchSize = value; }
        }

        /// <summary>
        /// Pre-increments and returns the counter without persisting it: a count of 5 becomes 6 and
        /// 6 is returned. Callers that need the value saved call SaveTickCountFile afterwards.
        /// </summary>
        public ulong GetNextTickCount()
        {
            return ++this.tickCount;
        }

        /// <summary>
        /// Always throws; the cancellation check only decides which exception.
        /// </summary>
        public bool TryGetDestinationVersion(ItemChange sourceChange, out ItemChange destinationVersion)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// OpenOrCreate does not truncate, but the value is always the same eight bytes, so it
        /// replaces the old one in place.
        /// </summary>
        private void SaveTickCountFile()
        {
            FileStream fs = new FileStream(this.TickCountFilePath, System.IO.FileMode.OpenOrCreate);
            BinaryWriter w = new BinaryWriter(fs);
            w.Write(this.tickCount);
            w.Close();
        }

        /// <summary>
        /// Reads back the eight bytes SaveTickCountFile wrote; a shorter file makes ReadUInt64
        /// throw EndOfStreamException, which reaches the constructor's caller.
        /// </summary>
        private void LoadTickCountFile()
        {
            FileStream fs = new FileStream(this.TickCountFilePath, System.IO.FileMode.OpenOrCreate);
            BinaryReader r = new BinaryReader(fs);
            this.tickCount = r.ReadUInt64();
            r.Close();
        }

        /// <summary>
        /// Starts knowledge for this replica at the current tick and forgotten knowledge derived
        /// from it, then saves both so the next run loads them instead.
        /// </summary>
        private void CreateKnowledgeBlob()
        {
            this.myKnowledge = new SyncKnowledge(this.IdFormats, this.ReplicaId, this.tickCount);
            this.myForgottenKnowledge = new ForgottenKnowledge(this.IdFormats, this.myKnowledge);
            SaveKnowledgeFile();
        }

        /// <summary>
        /// SetLength(0) is needed because OpenOrCreate keeps old bytes, which would otherwise
        /// remain after the two new objects. The knowledge is written before the forgotten
        /// knowledge, the order LoadKnowledgeFile reads them in.
        /// </summary>
        private void SaveKnowledgeFile()
        {
            FileStream fs = new FileStream(this.KnowledgeFilePath, System.IO.FileMode.OpenOrCreate);
            fs.SetLength(0);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, this.myKnowledge);
            bf.Serialize(fs, myForgottenKnowledge);
            fs.Close();
        }

        /// <summary>
        /// Reads both objects in the order SaveKnowledgeFile wrote them and throws if either one
        /// carries a replica id other than the constructor's, as when a knowledge file is reused
        /// with a different Guid.
        /// </summary>
        private void LoadKnowledgeFile()
        {
            FileStream fs = new FileStream(this.KnowledgeFilePath, System.IO.FileMode.Open);
            fs.Seek(0, System.IO.SeekOrigin.Begin);
            BinaryFormatter bf = new BinaryFormatter();
            this.myKnowledge = (SyncKnowledge)bf.Deserialize(fs);
            if (this.myKnowledge.ReplicaId != this.ReplicaId)
            {
                throw new System.Exception("Replica id of loaded knowledge doesn't match replica id provided in constructor.");
            }
            this.myForgottenKnowledge = (ForgottenKnowledge)bf.Deserialize(fs);
            if (this.myForgottenKnowledge.ReplicaId != this.ReplicaId)
            {
                throw new System.Exception("Replica id of loaded forgotten knowledge doesn't match replica id provided in constructor.");
            }
            fs.Close();
        }

        /// <summary>
        /// With BatchSaveTimes positive the count is divided by it, so 80 changes and 10 give 8;
        /// otherwise a positive BatchSaveCount is used as is; with both at zero the store's setting
        /// is left unchanged.
        /// </summary>
        public void SetRemoteChangesCount(int count)
        {
            if (this.BatchSaveTimes > 0)
            {
                this.metadataStore.BatchSaveCount = count / this.BatchSaveTimes;
            }
            else if (this.BatchSaveCount > 0)
            {
                this.metadataStore.BatchSaveCount = this.BatchSaveCount;
            }
        }

        /// <summary>
        /// Sending side of a session: advances the clock, scans for local changes, stamps the
        /// knowledge with the new tick and persists the tick, then wraps the detected changes in
        /// one unordered group. Each call selects afresh from the whole store, filtered only by the
        /// destination knowledge passed in.
        /// </summary>
        public override ChangeBatch GetChangeBatch(uint batchSize, SyncKnowledge destinationKnowledge, out object dataRetriever)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            // Advanced before the scan so the versions stamped by WalkDirectoryTree and
            // FindLocalFileChanges use a tick no earlier item carries.
            GetNextTickCount();
            List<ItemChange> changes = DetectChanges(destinationKnowledge, batchSize);
            this.myKnowledge.SetLocalTickCount(this.tickCount);
            SaveTickCountFile();

            // The batch is built against the destination's knowledge and carries this replica's
            // forgotten knowledge.
            ChangeBatch changeBatch = new ChangeBatch(this.IdFormats, destinationKnowledge, this.myForgottenKnowledge);
            changeBatch.BeginUnorderedGroup();
            changeBatch.AddChanges(changes);

            // Every change from DetectChanges has WorkEstimate 1, so the estimate equals the
            // number of changes, and the remaining session work is reported as just this batch.
            changeBatch.BatchWorkEstimate = 0;
            foreach (ItemChange change in changes)
            {
                changeBatch.BatchWorkEstimate += change.WorkEstimate;
            }
            changeBatch.RemainingSessionWorkEstimate = changeBatch.BatchWorkEstimate;

            bool lastBatch = false;
            // A batch shorter than requested is the last one: with batchSize 10 and 3 changes
            // found the session ends here, while with batchSize 1 and one change found the source
            // is asked again. The Count == 0 test matters only when batchSize is 0.
            if (changes.Count < batchSize || changes.Count == 0)
            {
                changeBatch.SetLastBatch();
                lastBatch = true;
            }

            // myKnowledge must already carry the new tick when the group is closed, which is why
            // SetLocalTickCount runs before the batch is built.
            changeBatch.EndUnorderedGroup(this.myKnowledge, lastBatch);
            // The provider itself serves the change data through LoadChangeData.
            dataRetriever = this;
            return changeBatch;
        }

        /// <summary>
        /// Full enumeration is not offered; this always throws.
        /// </summary>
        public override FullEnumerationChangeBatch GetFullEnumerationChangeBatch(uint batchSize, SyncId lowerEnumerationBound, SyncKnowledge knowledgeForDataRetrieval, out object dataRetriever)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Receiving side: reports the requested batch size and a clone of the knowledge stamped
        /// with the current tick, so the source works on a copy and this instance's knowledge is
        /// not changed through it.
        /// </summary>
        public override void GetSyncBatchParameters(out uint batchSize, out SyncKnowledge destinationKnowledge)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            if (this.myKnowledge == null)
            {
                throw new System.InvalidOperationException("Knowledge not yet loaded.");
            }

            this.myKnowledge.SetLocalTickCount(this.tickCount);
            batchSize = this.RequestedBatchSize;
            destinationKnowledge = this.myKnowledge.Clone();
            return;
        }

        /// <summary>
        /// Only logs; neither the conflicting change nor its data or knowledge is stored.
        /// </summary>
        public virtual void SaveConflict(ItemChange conflictingChange, object data, SyncKnowledge knowledge)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "SaveConflict");
        }

        /// <summary>
        /// Receiving side. Before applying anything it lists the FTP tree, so FileExists and
        /// FolderExists have current answers, and rescans the local folder so stored versions
        /// reflect local edits. For each incoming change it builds this replica's view of the same
        /// item from the metadata store, then hands both lists to a NotifyingChangeApplier, which
        /// calls back into this instance's INotifyingChangeApplierTarget members such as
        /// SaveItemChange.
        /// </summary>
        public override void ProcessChangeBatch(ConflictResolutionPolicy resolutionPolicy, ChangeBatch sourceChanges, object dataRetriever, SyncCallbacks callbackProxy, SyncSessionStatistics syncSessionStatistics)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            // Taken before the scans, which stamp with this same tick, and then written to the
            // knowledge and the tick file.
            ulong newTickCount = GetNextTickCount();

            bool bTraverseFTPSuccess = GetRemoteList();
            if (!bTraverseFTPSuccess)
            {
                // A failed listing stops the batch with the ExceptionFTPFail message; a
                // cancellation during the listing arrives from GetRemoteList as
                // SyncAbortedException instead.
                throw new Exception(ExceptionFTPFail);
            }

            FindLocalFileChanges();

            this.myKnowledge.SetLocalTickCount(newTickCount);
            SaveTickCountFile();

            List<ItemChange> filteredChanges = new List<ItemChange>();
            ItemMetadata existingItem;
            ItemChange existingChange;

            foreach (ItemChange change in sourceChanges)
            {
                if (metadataStore.TryGetItem(change.ItemId, out existingItem))
                {
                    // A stored item is described with its stored versions, as Deleted when it is a
                    // tombstone and as Update otherwise.
                    existingChange = new ItemChange(this.IdFormats, this.ReplicaId, existingItem.ItemId,
                        existingItem.IsTombstone ? ChangeKind.Deleted : ChangeKind.Update,
                        existingItem.CreationVersion, existingItem.ChangeVersion);
                }
                else
                {
                    // An id this replica has never stored is described as UnknownItem with unknown
                    // versions.
                    existingChange = new ItemChange(this.IdFormats, replicaId, change.ItemId, ChangeKind.UnknownItem, SyncVersion.UnknownVersion, SyncVersion.UnknownVersion);
                }
                // Copied from the source change so both lists count work the same way.
                existingChange.WorkEstimate = change.WorkEstimate;
                filteredChanges.Add(existingChange);
            }

            // The applier gets fresh forgotten knowledge and a clone of the knowledge, so its
            // updates reach this instance only through SaveItemChange and StoreKnowledgeForScope.
            ForgottenKnowledge newForgottenKnowledge = new ForgottenKnowledge(this.IdFormats, myKnowledge);

            NotifyingChangeApplier changeApplier = new NotifyingChangeApplier(this.IdFormats);
            changeApplier.ApplyChanges(resolutionPolicy, sourceChanges, dataRetriever as IChangeDataRetriever, filteredChanges,
                    myKnowledge.Clone(), newForgottenKnowledge, this, this.currentSessionContext, callbackProxy);
        }

        /// <summary>
        /// Cancellation is checked first, so a cancelled session sees SyncAbortedException rather
        /// than NotSupportedException.
        /// </summary>
        public override void ProcessFullEnumerationChangeBatch(ConflictResolutionPolicy resolutionPolicy, FullEnumerationChangeBatch sourceChanges, object dataRetriever, SyncCallbacks callbackProxy, SyncSessionStatistics syncSessionStatistics)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the provider itself, which implements IChangeDataRetriever through
        /// LoadChangeData.
        /// </summary>
        public virtual IChangeDataRetriever GetDataRetriever()
        {
            return this;
        }

        /// <summary>
        /// Applies one incoming change to the local folder and the metadata store. Version-only
        /// updates and deletes reuse the stored entry, or a blank one with an empty Uri when the id
        /// is unknown; other changes get a new entry whose Uri comes from the source's
        /// TransferMechanism. A path collision with another stored item is resolved next, then the
        /// folder is created, the file downloaded or the deleted item recycled, and finally the
        /// metadata is saved and the knowledge taken from the context. Each failure is recorded as
        /// a recoverable error and returns early, so neither metadata nor knowledge changes for
        /// that item.
        /// </summary>
        public virtual void SaveItemChange(SaveChangeAction saveAction, ItemChange change, SaveChangeContext saveChangeContext)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            // The change data is expected as a TransferMechanism whose Uri is the item's path
            // relative to the sync root; the as cast yields null for any other type.
            TransferMechanism tm = saveChangeContext.ChangeData as TransferMechanism;
            ItemMetadata existingItem;
            if (saveAction == SaveChangeAction.UpdateVersionOnly || change.ChangeKind == ChangeKind.Deleted)
            {
                if (!metadataStore.TryGetItem(change.ItemId, out existingItem))
                {
                    existingItem = new ItemMetadata();
                    existingItem.Uri = String.Empty;
                }
            }
            else
            {
                existingItem = new ItemMetadata();
                existingItem.Uri = tm.Uri;
                // Rejects Uris such as "..\outside.txt" or absolute paths that resolve outside the
                // sync root before anything is created or downloaded; an empty Uri skips the
                // check.
                if (!String.IsNullOrEmpty(existingItem.Uri) && !IsPathInsideFolder(existingItem.Uri))
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Item path is outside the sync folder: " + existingItem.Uri);
                    RecoverableErrorData recoverableError = new RecoverableErrorData(
                            new Exception("Item path is outside the sync folder: " + existingItem.Uri));
                    saveChangeContext.RecordRecoverableErrorForItem(recoverableError);
                    return;
                }
                // Whether the item is a folder is decided by the FTP listing built in
                // GetRemoteList, not by the change itself.
                if (FolderExists(existingItem.Uri))
                {
                    existingItem.IsDir = true;
                }
            }

            // Ids and versions always come from the incoming change; LastWriteTimeUtc is reset to
            // MinValue and gets a real value only once the folder or file exists locally below.
            existingItem.ItemId = change.ItemId;
            existingItem.CreationVersion = change.CreationVersion;
            existingItem.ChangeVersion = change.ChangeVersion;
            existingItem.LastWriteTimeUtc = DateTime.MinValue;

            if (change.ChangeKind == ChangeKind.Deleted)
            {
                existingItem.IsTombstone = true;
            }

            ItemMetadata oldItem;
            // A collision: the incoming id is unknown, yet its Uri already belongs to a stored
            // item, for example a file created under the same name on both sides before their
            // first sync.
            if (!metadataStore.Has(existingItem.ItemId) && metadataStore.TryGetItem(existingItem.Uri, out oldItem))
            {
                bool oldItemWin = false;
                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Conflicting: " + existingItem.Uri);
                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Save " + tm.Uri + " change, action= " + saveAction.ToString() + " , change kind= " + change.ChangeKind.ToString());

                SyncConflictEventArgs e;
                // The two items swap positions in the event by orchestrator state: while Uploading
                // the incoming item takes the first position, otherwise the stored item does. The
                // same state test in the switch below maps LocalWins and RemoteWins back to which
                // item wins.
                if (syncController.syncAgent.State == SyncOrchestratorState.Uploading)
                {
                    e = new SyncConflictEventArgs(existingItem.ItemId.ToString(), oldItem.ItemId.ToString(),
                    existingItem.Uri, oldItem.Uri, existingItem.LastWriteTimeUtc, oldItem.LastWriteTimeUtc, 0, 0,
                    existingItem.IsTombstone ? SyncChangeKind.Delete : SyncChangeKind.Update,
                    oldItem.IsTombstone ? SyncChangeKind.Delete : SyncChangeKind.Update);
                }
                else
                {
                    e = new SyncConflictEventArgs(oldItem.ItemId.ToString(), existingItem.ItemId.ToString(),
                    oldItem.Uri, existingItem.Uri, oldItem.LastWriteTimeUtc, existingItem.LastWriteTimeUtc, 0, 0,
                    oldItem.IsTombstone ? SyncChangeKind.Delete : SyncChangeKind.Update,
                    existingItem.IsTombstone ? SyncChangeKind.Delete : SyncChangeKind.Update);
                }
                // Folders updated on both sides are resolved as Merge without calling the handler,
                // and the Merge case below leaves oldItemWin false, so the incoming folder keeps
                // the path and the stored entry is tombstoned.
                if (existingItem.IsDir && e.LocalChange == SyncChangeKind.Update && e.RemoteChange == SyncChangeKind.Update)
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Conflicting, SyncChangeKind=Update on both side: " + existingItem.Uri);
                    e.ResolutionAction = SyncConflictResolutionAction.Merge;
                }
                else
                {
                    // Otherwise the controller's handler decides by setting ResolutionAction on e.
                    syncController.OnSrcItemConflicting(this, e);
                }

                switch (e.ResolutionAction)
                {
                    // Skipping leaves both entries untouched and records the incoming item as a
                    // recoverable error.
                    case SyncConflictResolutionAction.SkipChange:
                        Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Conflicting: " + existingItem.Uri + " SkipChange");
                        RecoverableErrorData recoverableError = new RecoverableErrorData(
                                    new Exception("Skip item: " + existingItem.Uri));
                        saveChangeContext.RecordRecoverableErrorForItem(recoverableError);
                        return;
                    case SyncConflictResolutionAction.LocalWins:
                        // Under Uploading, LocalWins keeps the incoming item; in any other state
                        // it keeps the stored one. RemoteWins below is the mirror image.
                        if (syncController.syncAgent.State == SyncOrchestratorState.Uploading)
                        {
                            oldItemWin = false;
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Conflicting: LocalWins, oldItemWin = false");
                        }
                        else
                        {
                            oldItemWin = true;
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Conflicting: LocalWins, oldItemWin = true");
                        }
                        break;
                    case SyncConflictResolutionAction.RemoteWins:
                        if (syncController.syncAgent.State == SyncOrchestratorState.Uploading)
                        {
                            oldItemWin = true;
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Conflicting: RemoteWins, oldItemWin = true");
                        }
                        else
                        {
                            oldItemWin = false;
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Conflicting: RemoteWins, oldItemWin = false");
                        }
                        break;
                    // KeepNewer and Merge leave oldItemWin at false, so the incoming item wins,
                    // the same as when the handler sets no known action.
                    case SyncConflictResolutionAction.KeepNewer:
                        Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Conflicting: Not support KeepNewer now!");
                        break;
                    case SyncConflictResolutionAction.Merge:
                        Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Conflicting: Not support Merge now!");
                        break;
                }
                // The loser becomes a tombstone with an empty Uri, which frees the path and keeps
                // it out of DetectChanges, and gets a ChangeVersion at the current tick. When the
                // stored item wins, the incoming entry is the tombstone, so the content branch
                // below sees an empty Uri and downloads nothing.
                if (!oldItemWin)
                {
                    oldItem.IsTombstone = true;
                    oldItem.Uri = String.Empty;
                    oldItem.ChangeVersion = new SyncVersion(0, this.tickCount);
                }
                else
                {
                    existingItem.IsTombstone = true;
                    existingItem.Uri = String.Empty;
                    existingItem.ChangeVersion = new SyncVersion(0, this.tickCount);
                }
                // Both entries are written, so the loser's tombstone is stored along with the
                // winner.
                metadataStore.SetItemInfo(existingItem);
                metadataStore.SetItemInfo(oldItem);
            }

            // Content branch for creates and updates; an entry emptied by a lost conflict has no
            // Uri and skips it.
            if (saveAction != SaveChangeAction.UpdateVersionOnly && change.ChangeKind != ChangeKind.Deleted)
            {
                if (existingItem.Uri != string.Empty)
                {
                    if (existingItem.IsDir)
                    {
                        // Folders are created locally without FTP, and their local last write time
                        // is then recorded so the next WalkDirectoryTree does not see them as
                        // changed.
                        string localPath = Path.Combine(this.folderPath, existingItem.Uri);
                        if (!Directory.Exists(localPath))
                        {
                            try
                            {
                                Directory.CreateDirectory(localPath);
                            }
                            catch (Exception e)
                            {
                                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug,
                                    "<Sync> Create Directory failed: " + e.Message);
                                RecoverableErrorData recoverableError = new RecoverableErrorData(
                                    new Exception("Couldn't locally create directory: " + existingItem.Uri));
                                saveChangeContext.RecordRecoverableErrorForItem(recoverableError);
                                skippedItems.Add(new SkipItemInfo(existingItem.Uri, tm.DataPath, 8));
                                return;
                            }
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Create Directory on local: " + existingItem.Uri);
                        }

                        DirectoryInfo dirInfo = new DirectoryInfo(localPath);
                        existingItem.LastWriteTimeUtc = dirInfo.LastWriteTimeUtc;
                        Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Set " + existingItem.Uri + "'s LWT: " + existingItem.LastWriteTimeUtc.ToString());
                    }
                    else
                    {
                        // With no FTP client the file step is skipped, and the metadata below is
                        // saved with LastWriteTimeUtc still at MinValue.
                        if (FTPCli != null)
                        {
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Download from server: " + existingItem.Uri);

                            // The parent folder must already exist locally: for "docs\a.txt" the
                            // cut at the last backslash checks folderPath\docs, while a Uri with
                            // no backslash sits in the root and is not checked.
                            int dash = existingItem.Uri.LastIndexOf('\\');
                            if (dash != -1 && !Directory.Exists(Path.Combine(this.folderPath, existingItem.Uri.Substring(0, dash))))
                            {
                                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Download file but its folder path doesn't exists: "
                                    + Path.Combine(this.folderPath, existingItem.Uri.Substring(0, dash)));
                                RecoverableErrorData recoverableError = new RecoverableErrorData(
                                        new Exception("Couldn't Download file: " + existingItem.Uri));
                                saveChangeContext.RecordRecoverableErrorForItem(recoverableError);
                                return;
                            }

                            // Download receives the local root and the relative Uri.
                            bool bRes = FTPCli.Download(this.folderPath, existingItem.Uri);
                            if (!bRes)
                            {
                                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Download failed: " + existingItem.Uri);
                                RecoverableErrorData recoverableError = new RecoverableErrorData(
                                        new Exception("Couldn't download file: " + existingItem.Uri));
                                saveChangeContext.RecordRecoverableErrorForItem(recoverableError);
                                skippedItems.Add(new SkipItemInfo(existingItem.Uri, tm.DataPath, 1));
                                return;
                            }
                            // The downloaded file's time is stored so the next local scan finds no
                            // difference above one second and does not send the file back as a
                            // change.
                            FileInfo fileInfo = new FileInfo(Path.Combine(this.folderPath, existingItem.Uri));
                            existingItem.LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Set " + existingItem.Uri + "'s LWT: " + existingItem.LastWriteTimeUtc.ToString());
                        }
                    }
                }
            }
            else if (existingItem.IsTombstone && existingItem.Uri != string.Empty)
            {
                // Deletion branch for tombstones that still have a path; the path check is
                // repeated here because reused stored entries never passed the check above.
                if (!IsPathInsideFolder(existingItem.Uri))
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Item path is outside the sync folder: " + existingItem.Uri);
                    RecoverableErrorData recoverableError = new RecoverableErrorData(
                            new Exception("Item path is outside the sync folder: " + existingItem.Uri));
                    saveChangeContext.RecordRecoverableErrorForItem(recoverableError);
                    return;
                }
                string localPath = Path.Combine(this.folderPath, existingItem.Uri);
                // IsDir comes from the stored entry, since deletes reuse it. An item already gone
                // locally is left alone and counts as deleted.
                if (existingItem.IsDir)
                {
                    if (Directory.Exists(localPath))
                    {
                        Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Delete dir on local: " + existingItem.Uri);
                        // Deletion goes through the shell with undo allowed, so items removed on
                        // the remote side land in the Recycle Bin rather than being erased.
                        if (!DeleteFilesToRecycleBin(localPath))
                        {
                            RecoverableErrorData recoverableError = new RecoverableErrorData(
                                        new Exception("Couldn't locally delete directory: " + existingItem.Uri));
                            saveChangeContext.RecordRecoverableErrorForItem(recoverableError);
                            skippedItems.Add(new SkipItemInfo(existingItem.Uri, localPath, 8));
                            return;
                        }
                    }
                }
                else
                {
                    if (File.Exists(localPath))
                    {
                        Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "<Sync> Delete file on local: " + existingItem.Uri);
                        if (!DeleteFilesToRecycleBin(localPath))
                        {
                            RecoverableErrorData recoverableError = new RecoverableErrorData(
                                        new Exception("Couldn't locally delete file: " + existingItem.Uri));
                            saveChangeContext.RecordRecoverableErrorForItem(recoverableError);
                            skippedItems.Add(new SkipItemInfo(existingItem.Uri, localPath, 6));
                            return;
                        }
                    }
                }
            }

            // Reached only when no step above failed.
            metadataStore.SetItemInfo(existingItem);
            metadataStore.Save();

            // Takes the knowledge and forgotten knowledge the applier updated for this item; they
            // reach the knowledge file only through StoreKnowledgeForScope.
            saveChangeContext.GetUpdatedDestinationKnowledge(out this.myKnowledge, out this.myForgottenKnowledge);
        }

        /// <summary>
        /// Item changes with change units are not supported and always throw.
        /// </summary>
        public virtual void SaveChangeWithChangeUnits(ItemChange changeToSave, SaveChangeWithChangeUnitsContext changeContext)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Replaces both knowledge objects and writes them to KnowledgeFilePath, the only place
        /// after construction where the knowledge file is rewritten.
        /// </summary>
        public virtual void StoreKnowledgeForScope(SyncKnowledge knowledge, ForgottenKnowledge forgottenKnowledge)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            this.myKnowledge = knowledge;
            this.myForgottenKnowledge = forgottenKnowledge;
            SaveKnowledgeFile();
        }

        /// <summary>
        /// Keeps the session context that ProcessChangeBatch passes to the change applier.
        /// </summary>
        public override void BeginSession(SyncProviderPosition position, SyncSessionContext syncSessionContext)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            this.currentSessionContext = syncSessionContext;
        }

        /// <summary>
        /// Forces out pending metadata edits with a batch count of 1, as FindLocalFileChanges does,
        /// then sets the count to 0.
        /// </summary>
        public override void EndSession(Microsoft.Synchronization.SyncSessionContext syncSessionContext)
        {
            metadataStore.BatchSaveCount = 1;
            metadataStore.Save();
            metadataStore.BatchSaveCount = 0;
        }

        /// <summary>
        /// Brings the metadata store up to date with the local folder: flushes and reloads it, lets
        /// WalkDirectoryTree add new items and restamp modified ones, and then tombstones entries
        /// whose path is gone locally. Every version stamped here uses the current tickCount, so
        /// the callers advance the tick beforehand. The store is saved at the end.
        /// </summary>
        private void FindLocalFileChanges()
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "MySrcStore: FindLocalFileChanges");
            ulong newTickCount = this.tickCount;
            // Edits still pending from the batching are written before reloading, so the scan
            // starts from the persisted state without losing them.
            int pendingBatchSaveCount = this.metadataStore.BatchSaveCount;
            this.metadataStore.BatchSaveCount = 1;
            this.metadataStore.Save();
            this.metadataStore.BatchSaveCount = pendingBatchSaveCount;
            this.metadataStore.Load(this.MetadataFilePath);

            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "================== Before FindLocalChange, metadataStore ==================");
            // Logs the store before and after the scan; entries without a Uri are shown by their
            // id.
            foreach (ItemMetadata e in metadataStore)
            {
                if (e.Uri != String.Empty)
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, e.Uri + ", LWT= " + e.LastWriteTimeUtc.ToString());
                }
                else
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, e.ItemId.ToString() + ", LWT= " + e.LastWriteTimeUtc.ToString());
                }
            }
            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "================== End ==================");

            DirectoryInfo baseDirInfo = new DirectoryInfo(this.FolderPath);
            WalkDirectoryTree(baseDirInfo);

            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "================== After FindLocalChange, metadataStore ==================");
            foreach (ItemMetadata e in metadataStore)
            {
                if (e.Uri != String.Empty)
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, e.Uri + ", LWT= " + e.LastWriteTimeUtc.ToString());
                }
                else
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, e.ItemId.ToString() + ", LWT= " + e.LastWriteTimeUtc.ToString());
                }
            }
            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "================== End ==================");

            List<ItemMetadata> availableItems = new List<ItemMetadata>();
            foreach (ItemMetadata item in metadataStore)
            {
                if (this.bSyncInterrupted)
                {
                    throw new SyncAbortedException("0x000E The sync is cancelled");
                }
                // An empty Uri resolves to the sync root itself, which exists, so entries already
                // cleared are never revisited. Example: "docs\a.txt" missing locally and not yet a
                // tombstone becomes one at the current tick.
                if (!File.Exists(Path.Combine(this.FolderPath, item.Uri)) &&
                    !Directory.Exists(Path.Combine(this.FolderPath, item.Uri)) &&
                    !item.IsTombstone)
                {
                    item.IsTombstone = true;
                    item.ChangeVersion = new SyncVersion(0, newTickCount);
                    // Gone on both sides: the Uri is cleared, so DetectChanges will not send the
                    // deletion. If the remote side still has the item, the Uri is kept and the
                    // tombstone is sent as a local delete.
                    if (!FileExists(item.Uri) && !FolderExists(item.Uri))
                    {
                        Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "FindLocalChange, does not exist on local and remote devices: " + item.Uri);
                        item.Uri = string.Empty;
                    }
                    // Changed entries are collected and written back after the loop rather than
                    // while the store is being enumerated.
                    availableItems.Add(item);
                }
            }

            foreach (ItemMetadata item in availableItems)
            {
                this.metadataStore.SetItemInfo(item);
            }

            this.metadataStore.Save();
        }

        /// <summary>
        /// Rebuilds the FTP client's listing of the remote tree from its root, the empty path.
        /// Returns true when there is no FTP client, and false when traversal reports failure or
        /// throws anything but SyncAbortedException, which is passed on to stop the sync. The
        /// client's own cancellation flag is checked after traversal because CancelSync sets it.
        /// </summary>
        private bool GetRemoteList()
        {
            try
            {
                if (FTPCli != null)
                {
                    FTPCli.InitTraversal();
                    bool bRes = FTPCli.TraverseFTP(string.Empty);
                    if (FTPCli.bSyncInterrupted)
                    {
                        throw new SyncAbortedException("0x000E The sync is cancelled");
                    }
                    if (!bRes)
                    {
                        Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "TraverseFTP Fail");
                        return false;
                    }
                }
            }
            catch (SyncAbortedException ex)
            {
                throw ex;
            }
            catch (Exception ee)
            {
                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "TraverseFTP exception: " + ee.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both existence queries are answered by the FTP client's listing, so SetFTP must have run
        /// first.
        /// </summary>
        public bool FileExists(string fileName)
        {
            return this.FTPCli.FileExists(fileName);
        }

        public bool FolderExists(string folderName)
        {
            return this.FTPCli.FolderExists(folderName);
        }

        public void AddFolderToList(string folderName)
        {
            this.FTPCli.AddFolderToList(folderName);
        }

        /// <summary>
        /// Sets the flag checked throughout this class, closes the FTP connection and flags the
        /// client, so GetRemoteList turns an interrupted traversal into SyncAbortedException.
        /// Requires a client from SetFTP.
        /// </summary>
        public void CancelSync()
        {
            this.bSyncInterrupted = true;
            this.FTPCli.close();
            this.FTPCli.bSyncInterrupted = true;
        }

        /// <summary>
        /// Depth-first scan of one directory: it records its subfolders, recurses into them, then
        /// records its files. An entry not yet stored gets a fresh id and versions at the current
        /// tick; a stored one whose last write time differs by more than one second gets a new
        /// ChangeVersion and the new time. Errors are logged and swallowed, so an unreadable
        /// directory is skipped without stopping the scan.
        /// </summary>
        private void WalkDirectoryTree(DirectoryInfo root)
        {
            // Read once per call; the whole walk runs inside one FindLocalFileChanges, so every
            // version it stamps shares this tick.
            ulong newTickCount = this.tickCount;

            FileInfo[] files = null;
            DirectoryInfo[] subDirs = null;
            ItemMetadata existingItem;

            try
            {
                // An exception anywhere in this try, such as from GetDirectories, ends the folder
                // part for this level, but the file part below still runs.
                subDirs = root.GetDirectories();

                foreach (DirectoryInfo dirInfo in subDirs)
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Folder: " + dirInfo.FullName + " " + dirInfo.Attributes.ToString());
                    // Reparse points, such as junctions and symbolic links, and System folders are
                    // neither recorded nor entered, so the walk never follows a link out of or
                    // back into the tree.
                    if ((dirInfo.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint &&
                        (dirInfo.Attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        // The Uri is the path relative to the sync folder: the folder path plus
                        // one separator is cut off. This assumes folderPath has no trailing
                        // separator. Its folders are joined with "\", as the phone's side names
                        // them, whatever this system's separator.
                        if (!metadataStore.TryGetItem(dirInfo.FullName.Substring(this.folderPath.Length + 1).Replace('/', '\\'), out existingItem))
                        {
                            ItemMetadata itemMetadata = new ItemMetadata();

                            itemMetadata.IsDir = true;
                            itemMetadata.Uri = dirInfo.FullName.Substring(this.folderPath.Length + 1).Replace('/', '\\');
                            itemMetadata.IsTombstone = false;
                            // Prefix 0 plus a new Guid gives the 24-byte item id that IdFormats
                            // declares.
                            itemMetadata.ItemId = new SyncId(new SyncGlobalId(0, Guid.NewGuid()));
                            itemMetadata.CreationVersion = new SyncVersion(0, newTickCount);
                            itemMetadata.ChangeVersion = itemMetadata.CreationVersion;
                            itemMetadata.LastWriteTimeUtc = dirInfo.LastWriteTimeUtc;
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Create item: " + itemMetadata.Uri + ", set LWT to" + itemMetadata.LastWriteTimeUtc.ToString());

                            metadataStore.SetItemInfo(itemMetadata);
                        }
                        else
                        {
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Get " + existingItem.Uri + "'s LWT: " + dirInfo.LastWriteTimeUtc.ToString()
                                + " -> " + existingItem.LastWriteTimeUtc.ToString());
                            // Times within one second count as unchanged: stored 10:00:00.0 and
                            // found 10:00:00.8 give 0.8 and no change, while 10:00:02.0 gives 2.0
                            // and a new version.
                            double interval = Math.Abs(dirInfo.LastWriteTimeUtc.Subtract(existingItem.LastWriteTimeUtc).TotalSeconds);
                            if (interval > 1)
                            {
                                existingItem.ChangeVersion = new SyncVersion(0, newTickCount);
                                existingItem.LastWriteTimeUtc = dirInfo.LastWriteTimeUtc;
                                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Set " + existingItem.Uri + "'s LWT: " + existingItem.LastWriteTimeUtc.ToString());
                                metadataStore.SetItemInfo(existingItem);
                            }
                        }
                    }
                }

                // Recursion starts only after every subfolder of this level is recorded; each
                // deeper call catches its own errors.
                foreach (DirectoryInfo dirInfo in subDirs)
                {
                    if ((dirInfo.Attributes & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint &&
                        (dirInfo.Attributes & FileAttributes.System) != FileAttributes.System)
                    {
                        WalkDirectoryTree(dirInfo);
                    }
                }
            }
            catch (Exception ee)
            {
                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "WalkDirectoryTree, directory exception: " + ee.Message);
            }

            try
            {
                files = root.GetFiles("*.*");
                foreach (FileInfo fileInfo in files)
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "File: " + fileInfo.FullName + " " + fileInfo.Attributes.ToString());
                    // The comparisons go through ToUpperInvariant, so names such as "a.Sync" and
                    // "thumbs.db" are skipped as well.
                    if ((fileInfo.Attributes & FileAttributes.System) != FileAttributes.System &&
                        Path.GetExtension(fileInfo.Name).ToUpperInvariant() != ".SYNC" &&
                        fileInfo.Name.ToUpperInvariant() != "THUMBS.DB")
                    {
                        if (!metadataStore.TryGetItem(fileInfo.FullName.Substring(this.folderPath.Length + 1).Replace('/', '\\'), out existingItem))
                        {
                            ItemMetadata itemMetadata = new ItemMetadata();

                            itemMetadata.Uri = fileInfo.FullName.Substring(this.folderPath.Length + 1).Replace('/', '\\');
                            itemMetadata.IsTombstone = false;
                            itemMetadata.ItemId = new SyncId(new SyncGlobalId(0, Guid.NewGuid()));
                            itemMetadata.CreationVersion = new SyncVersion(0, newTickCount);
                            itemMetadata.ChangeVersion = itemMetadata.CreationVersion;
                            itemMetadata.LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Create item: " + itemMetadata.Uri + " LWT: " + itemMetadata.LastWriteTimeUtc.ToString());

                            metadataStore.SetItemInfo(itemMetadata);
                        }
                        else
                        {
                            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Get " + existingItem.Uri + "'s LWT: " + fileInfo.LastWriteTimeUtc.ToString()
                                + " -> " + existingItem.LastWriteTimeUtc.ToString());
                            // Same one-second tolerance as for folders.
                            double interval = Math.Abs(fileInfo.LastWriteTimeUtc.Subtract(existingItem.LastWriteTimeUtc).TotalSeconds);
                            if (interval > 1)
                            {
                                existingItem.ChangeVersion = new SyncVersion(0, newTickCount);
                                existingItem.LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
                                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Set " + existingItem.Uri + "'s LWT: " + existingItem.LastWriteTimeUtc.ToString());
                                metadataStore.SetItemInfo(existingItem);
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "WalkDirectoryTree, file UnauthorizedAccessException: " + e.Message);
            }
            catch (DirectoryNotFoundException eD)
            {
                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "WalkDirectoryTree, file DirectoryNotFoundException: " + eD.Message);
            }
            catch (System.Exception ee)
            {
                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "WalkDirectoryTree, file Exception: " + ee.Message);
            }
        }

        /// <summary>
        /// Rescans the folder and returns up to batchSize changes for items whose current version
        /// the destination knowledge, mapped onto this replica, does not contain. Items with an
        /// empty Uri are never sent, which covers lost conflicts and deletions gone on both sides.
        /// The number found is reported as change-detection progress and passed through
        /// SetRemoteChangesCount to the orchestrator's other provider, which must be a
        /// MyFTPDstStore.
        /// </summary>
        private List<ItemChange> DetectChanges(SyncKnowledge destinationKnowledge, uint batchSize)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            List<ItemChange> changeBatch = new List<ItemChange>();

            if (destinationKnowledge == null)
            {
                throw new ArgumentNullException("destinationKnowledge");
            }
            if (batchSize < 0)
            {
                throw new ArgumentOutOfRangeException("batchSize");
            }

            ulong newTickCount = this.tickCount;
            FindLocalFileChanges();

            // The knowledge claims everything up to the current tick before the destination
            // knowledge is mapped, so the mapped copy lines up with this replica's ids.
            this.myKnowledge.SetLocalTickCount(newTickCount);

            SyncKnowledge remoteKnowledge = myKnowledge.MapRemoteKnowledgeToLocal(destinationKnowledge);

            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "================== After MapRemoteKnowledgeToLocal, metadataStore ==================");
            foreach (ItemMetadata e in metadataStore)
            {
                if (e.Uri != String.Empty)
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, e.Uri + ", LWT= " + e.LastWriteTimeUtc.ToString());
                }
                else
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, e.ItemId.ToString() + ", LWT= " + e.LastWriteTimeUtc.ToString());
                }
            }
            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "================== End ==================");

            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "==================== changeBatch ====================");
            foreach (ItemMetadata item in metadataStore)
            {
                // Example: an item edited in this scan has ChangeVersion (0, current tick), which
                // a destination that synced earlier cannot contain, so it is sent; an unchanged
                // item already sent is contained and skipped.
                if (!remoteKnowledge.Contains(replicaId, item.ItemId, item.ChangeVersion) && item.Uri != string.Empty)
                {
                    ItemChange itemChange = new ItemChange(this.IdFormats, this.ReplicaId, item.ItemId,
                        item.IsTombstone ? ChangeKind.Deleted : ChangeKind.Update, item.CreationVersion, item.ChangeVersion);
                    itemChange.WorkEstimate = 1;
                    changeBatch.Add(itemChange);
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "changeBatch: " + item.Uri + ", IsTombstone: " + item.IsTombstone.ToString());
                }

                // Stops once the batch is full; the next GetChangeBatch scans again from the start
                // of the store.
                if (changeBatch.Count == batchSize)
                {
                    break;
                }
            }
            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "====================   End   ====================");


            // Progress is reported as Local while the orchestrator is Downloading and Remote
            // otherwise, with the change count as the total.
            SyncProviderPosition position = (syncController.syncAgent.State == SyncOrchestratorState.Downloading)
                ? SyncProviderPosition.Local : SyncProviderPosition.Remote;
            SyncStagedProgressEventArgs args = new SyncStagedProgressEventArgs(position, SessionProgressStage.ChangeDetection, 0, (uint)changeBatch.Count);
            syncController.OnProgressChanged(null, args);

            if (syncController != null)
            {
                // The other provider is whichever of LocalProvider and RemoteProvider is not this
                // instance.
                SyncProvider anotherProvider = (syncController.syncAgent.LocalProvider == this)
                    ? syncController.syncAgent.RemoteProvider : syncController.syncAgent.LocalProvider;
                ((MyFTPDstStore)anotherProvider).SetRemoteChangesCount(changeBatch.Count);
            }
            return changeBatch;
        }

        /// <summary>
        /// Serves the data for one outgoing change: the absolute path and the relative Uri wrapped
        /// in a TransferMechanism, the form SaveItemChange reads. Deleted items have no data and
        /// throw.
        /// </summary>
        public virtual object LoadChangeData(LoadChangeContext context)
        {
            if (this.bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
            ItemMetadata itemMetadata;
            metadataStore.TryGetItem(context.ItemChange.ItemId, out itemMetadata);
            if (itemMetadata.IsTombstone)
            {
                throw new InvalidOperationException("Cannot load change data for a deleted item.");
            }
            TransferMechanism retVal = null;
            retVal = new TransferMechanism(Path.Combine(this.FolderPath, itemMetadata.Uri), itemMetadata.Uri);
            return retVal;
        }

        /// <summary>
        /// A fixed 16-byte replica id holds the constructor's Guid, a fixed 24-byte item id holds
        /// the 8-byte prefix plus Guid of each SyncGlobalId, and the change unit id is one byte.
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
        /// Gives the stored Uri and last write time of an item found by id; throws when the store
        /// has no entry.
        /// </summary>
        public void GetConflictInfo(SyncId syncId, out string uri, out DateTime lastModificationUtc)
        {
            ItemMetadata itemMetadata = null;
            metadataStore.TryGetItem(syncId, out itemMetadata);
            if (itemMetadata == null)
            {
                throw new Exception("Couldn't find contact for SyncId");
            }

            uri = itemMetadata.Uri;
            lastModificationUtc = itemMetadata.LastWriteTimeUtc;
        }

        /// <summary>
        /// Reverse lookup by relative Uri, giving the id and last write time; throws likewise when
        /// nothing is stored under that path.
        /// </summary>
        public void GetConflictInfo(string uri, out SyncId syncId, out DateTime lastModificationUtc)
        {
            ItemMetadata itemMetadata = null;
            metadataStore.TryGetItem(uri, out itemMetadata);
            if (itemMetadata == null)
            {
                throw new Exception("Couldn't find contact for SyncId");
            }

            syncId = itemMetadata.ItemId;
            lastModificationUtc = itemMetadata.LastWriteTimeUtc;
        }

        /// <summary>
        /// Copies a stored file to a new relative path inside the sync root and registers the copy
        /// as a new item. With no new path given, the copy stays in the same folder under a name
        /// from GenerateDuplicatedItemUri: "docs\a.txt" becomes "docs\Copy - a.txt", and "a.txt"
        /// becomes "Copy - a.txt". An existing file at the target is overwritten.
        /// </summary>
        public void CopyItem(string uri, string newUri)
        {
            ItemMetadata itemMetadata = null;
            metadataStore.TryGetItem(uri, out itemMetadata);
            if (itemMetadata == null)
            {
                throw new Exception("Couldn't find file for uri: " + uri);
            }

            if (String.IsNullOrEmpty(newUri))
            {
                int dash = uri.LastIndexOf("\\");
                if (dash > 0)
                {
                    newUri = uri.Substring(0, dash) + "\\" + GenerateDuplicatedItemUri(uri.Substring(dash + 1));
                }
                else
                {
                    newUri = GenerateDuplicatedItemUri(uri.Substring(dash + 1));
                }
            }

            string oldFile = Path.Combine(folderPath, uri);
            string newFile = Path.Combine(folderPath, newUri);
            File.Copy(oldFile, newFile, true);
            Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Copy " + oldFile + " to " + newFile);

            itemMetadata = new ItemMetadata();
            itemMetadata.Uri = newUri;
            FileInfo fileInfo = new FileInfo(oldFile);
            itemMetadata.LastWriteTimeUtc = fileInfo.LastWriteTimeUtc;
            itemMetadata.IsTombstone = false;
            itemMetadata.ItemId = new SyncId(new SyncGlobalId(0, Guid.NewGuid()));
            // The tick is advanced and used at once, so the copy's version is newer than anything
            // stamped before it and DetectChanges will send it.
            GetNextTickCount();
            itemMetadata.CreationVersion = new SyncVersion(0, this.tickCount);
            itemMetadata.ChangeVersion = itemMetadata.CreationVersion;

            metadataStore.SetItemInfo(itemMetadata);
            metadataStore.Save();
        }

        /// <summary>
        /// Prefixes "Copy - " until no file of that name exists under folderPath: with a.txt and
        /// Copy - a.txt present, the result is Copy - Copy - a.txt.
        /// </summary>
        private string GenerateDuplicatedItemUri(string uri)
        {
            string newUri = uri;
            do
            {
                newUri = "Copy - " + newUri;
            }
            while (File.Exists(Path.Combine(folderPath, newUri)));
            return newUri;
        }

        /// <summary>
        /// Resolves the root and the combined path to full form and tests the prefix
        /// case-insensitively, so ".." segments and rooted paths are caught. With root C:\Sync,
        /// "docs\a.txt" gives C:\Sync\docs\a.txt and passes, while "..\x.txt" gives C:\x.txt and
        /// fails. The separator appended to the root keeps C:\SyncOther from passing as inside
        /// C:\Sync.
        /// </summary>
        private bool IsPathInsideFolder(string relativePath)
        {
            string basePath = Path.GetFullPath(this.folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(this.folderPath, relativePath));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Must be called before a sync, since DetectChanges and the conflict handling in
        /// SaveItemChange read the controller's agent state.
        /// </summary>
        internal void SetSyncController(MySyncController Controller)
        {
            this.syncController = Controller;
        }

        /// <summary>
        /// Deletes a file or a whole folder through the shell with undo allowed, no confirmation
        /// and no progress UI, sending it to the Recycle Bin. Returns false after logging when the
        /// shell returns nonzero or the call throws.
        /// </summary>
        private static bool DeleteFilesToRecycleBin(string filename)
        {
            SHFILEOPSTRUCT lpFileOp = new SHFILEOPSTRUCT();
            lpFileOp.wFunc = FileOperation.FO_DELETE;
            lpFileOp.fFlags = (ushort)(FILEOP_FLAGS.FOF_ALLOWUNDO | FILEOP_FLAGS.FOF_NOCONFIRMATION | FILEOP_FLAGS.FOF_SILENT);
            lpFileOp.pFrom = filename + "\0";

            try
            {
                int ret = SHFileOperation(ref lpFileOp);
                if (ret != 0)
                {
                    Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "error: " + ret + " while moving file " + filename + " to recycle bin");
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                Utilities.Log.WriteLog("FTPProvider_Src", Utilities.Level.Debug, "Exception: "
                    + ex.Message + ", while moving file " + filename + " to recycle bin");
                return false;
            }
            return true;
        }
    }
}
