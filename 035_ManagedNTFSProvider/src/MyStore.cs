using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Synchronization;
using FileSyncUtil;
using TransferMechanism = ManagedFTPProvider.TransferMechanism;

namespace ManagedNTFSProvider
{
    /// <summary>
    /// A folder on this computer or on a drive as a sync provider, the folder-to-folder twin of the
    /// FTP stores. It finds the folder's changes by comparing the tree with its item metadata, lends
    /// its files to the other side by path, and applies the other side's changes by copying,
    /// creating folders and deleting into the recycle bin. Ids, versions, knowledge and the tick
    /// count are kept in the files named at construction. otherFolderPath is the other side's
    /// folder: an item gone from both folders is forgotten instead of being sent as a delete.
    /// </summary>
    public class MyStore : KnowledgeSyncProvider, INotifyingChangeApplierTarget, IChangeDataRetriever
    {
        private const uint FO_DELETE = 3;
        private const ushort FOF_SILENT = 0x4, FOF_NOCONFIRMATION = 0x10, FOF_ALLOWUNDO = 0x40;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            public int fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>Set when a copy failed for want of space; the session then stops.</summary>
        public bool StorageFull;
        /// <summary>Public so that a cancel can wait until a save has ended.</summary>
        public MetadataStore metadataStore;

        private readonly SyncId replicaId;
        private readonly string folderPath;
        private readonly string otherFolderPath;
        private readonly string knowledgeFilePath;
        private readonly string metadataFilePath;
        private readonly string tickCountFilePath;
        private readonly List<SkipItemInfo> skippedItems = new List<SkipItemInfo>();
        private ulong tickCount = 1;
        private SyncKnowledge myKnowledge;
        private ForgottenKnowledge myForgottenKnowledge;
        private SyncIdFormatGroup idFormats;
        private SyncSessionContext currentSessionContext;
        private MySyncController syncController;
        private bool isLocal;
        private volatile bool bSyncInterrupted;

        public MyStore(Guid replicaId, string folderPath, string knowledgeFilePath, string metadataFilePath, string tickCountFilePath, string otherFolderPath)
        {
            this.replicaId = new SyncId(replicaId);
            this.folderPath = folderPath;
            this.otherFolderPath = otherFolderPath;
            this.knowledgeFilePath = knowledgeFilePath;
            this.metadataFilePath = metadataFilePath;
            this.tickCountFilePath = tickCountFilePath;
            RequestedBatchSize = 1;

            metadataStore = new MetadataStore();
            if (File.Exists(metadataFilePath))
            {
                metadataStore.Load(metadataFilePath);
            }
            else
            {
                metadataStore.Create(metadataFilePath);
            }

            if (File.Exists(tickCountFilePath))
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(tickCountFilePath)))
                {
                    tickCount = reader.ReadUInt64();
                }
            }
            else
            {
                SaveTickCount();
            }

            if (File.Exists(knowledgeFilePath))
            {
                using (FileStream stream = File.OpenRead(knowledgeFilePath))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    myKnowledge = (SyncKnowledge)formatter.Deserialize(stream);
                    myForgottenKnowledge = (ForgottenKnowledge)formatter.Deserialize(stream);
                }
                if (myKnowledge.ReplicaId != this.replicaId)
                {
                    throw new InvalidDataException("The knowledge in " + knowledgeFilePath + " is not this replica's.");
                }
            }
            else
            {
                myKnowledge = new SyncKnowledge(IdFormats, this.replicaId, tickCount);
                myForgottenKnowledge = new ForgottenKnowledge(IdFormats, myKnowledge);
                SaveKnowledge();
            }
        }

        public uint RequestedBatchSize { get; set; }

        public List<SkipItemInfo> SkippedItems
        {
            get { return skippedItems; }
        }

        /// <summary>
        /// Item ids are 24 bytes, the SyncGlobalId(0, Guid) of each new item; replica ids are the
        /// 16-byte Guid of Replica.Sync.
        /// </summary>
        public override SyncIdFormatGroup IdFormats
        {
            get
            {
                if (idFormats == null)
                {
                    idFormats = new SyncIdFormatGroup();
                    SetFixedLength(idFormats.ChangeUnitIdFormat, 1);
                    SetFixedLength(idFormats.ReplicaIdFormat, 16);
                    SetFixedLength(idFormats.ItemIdFormat, 24);
                }
                return idFormats;
            }
        }

        private static void SetFixedLength(SyncIdFormat format, ushort length)
        {
            format.IsVariableLength = false;
            format.Length = length;
        }

        public ulong GetNextTickCount()
        {
            return ++tickCount;
        }

        /// <summary>
        /// Makes every later call of the session throw SyncAbortedException.
        /// </summary>
        public void CancelSync()
        {
            bSyncInterrupted = true;
        }

        private void CheckInterrupted()
        {
            if (bSyncInterrupted)
            {
                throw new SyncAbortedException("0x000E The sync is cancelled");
            }
        }

        private void SaveTickCount()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(tickCountFilePath)))
            {
                writer.Write(tickCount);
            }
        }

        private void SaveKnowledge()
        {
            using (FileStream stream = File.Create(knowledgeFilePath))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, myKnowledge);
                formatter.Serialize(stream, myForgottenKnowledge);
            }
        }

        #region Session

        public override void BeginSession(SyncProviderPosition position, SyncSessionContext syncSessionContext)
        {
            CheckInterrupted();
            isLocal = position == SyncProviderPosition.Local;
            currentSessionContext = syncSessionContext;
        }

        /// <summary>
        /// Writes the metadata whatever the batching left unsaved.
        /// </summary>
        public override void EndSession(SyncSessionContext syncSessionContext)
        {
            metadataStore.BatchSaveCount = 1;
            metadataStore.Save();
            metadataStore.BatchSaveCount = 0;
        }

        public override void GetSyncBatchParameters(out uint batchSize, out SyncKnowledge knowledge)
        {
            CheckInterrupted();
            myKnowledge.SetLocalTickCount(tickCount);
            batchSize = RequestedBatchSize;
            knowledge = myKnowledge.Clone();
        }

        internal void SetSyncController(MySyncController controller)
        {
            syncController = controller;
        }

        #endregion

        #region Source side

        /// <summary>
        /// Scans the folder under a new tick, then sends every item with a path whose version the
        /// destination does not know, up to batchSize items.
        /// </summary>
        public override ChangeBatch GetChangeBatch(uint batchSize, SyncKnowledge destinationKnowledge, out object changeDataRetriever)
        {
            CheckInterrupted();
            GetNextTickCount();
            FindLocalFileChanges();
            myKnowledge.SetLocalTickCount(tickCount);
            SaveTickCount();

            SyncKnowledge known = myKnowledge.MapRemoteKnowledgeToLocal(destinationKnowledge);
            List<ItemChange> changes = new List<ItemChange>();
            foreach (ItemMetadata item in metadataStore)
            {
                if (changes.Count == batchSize)
                {
                    break;
                }
                if (item.Uri != String.Empty && !known.Contains(replicaId, item.ItemId, item.ChangeVersion))
                {
                    changes.Add(new ItemChange(IdFormats, replicaId, item.ItemId,
                        item.IsTombstone ? ChangeKind.Deleted : ChangeKind.Update, item.CreationVersion, item.ChangeVersion));
                }
            }

            ChangeBatch batch = new ChangeBatch(IdFormats, destinationKnowledge, myForgottenKnowledge);
            batch.BeginUnorderedGroup();
            batch.AddChanges(changes);
            batch.BatchWorkEstimate = (uint)changes.Count;
            batch.RemainingSessionWorkEstimate = batch.BatchWorkEstimate;
            bool lastBatch = changes.Count < batchSize;
            if (lastBatch)
            {
                batch.SetLastBatch();
            }
            batch.EndUnorderedGroup(myKnowledge, lastBatch);
            changeDataRetriever = this;
            return batch;
        }

        public override FullEnumerationChangeBatch GetFullEnumerationChangeBatch(uint batchSize, SyncId lowerEnumerationBound, SyncKnowledge knowledgeForDataRetrieval, out object changeDataRetriever)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The file or folder of a live item, by its full path and its path in the sync folder.
        /// </summary>
        public object LoadChangeData(LoadChangeContext loadChangeContext)
        {
            CheckInterrupted();
            ItemMetadata item = GetItem(loadChangeContext.ItemChange.ItemId);
            if (item == null || item.IsTombstone)
            {
                throw new InvalidOperationException("No data for a deleted or unknown item.");
            }
            return new TransferMechanism(Path.Combine(folderPath, item.Uri), item.Uri);
        }

        /// <summary>
        /// Records new files and folders, new versions of those whose last write time moved by
        /// more than a second (file systems round it differently), and tombstones for those gone.
        /// Reparse points, system items, the *.sync metadata files and Thumbs.db are left out.
        /// </summary>
        private void FindLocalFileChanges()
        {
            DirectoryInfo root = new DirectoryInfo(folderPath);
            List<ItemMetadata> changed = new List<ItemMetadata>();
            WalkDirectoryTree(root, root.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1, changed);

            foreach (ItemMetadata item in metadataStore)
            {
                CheckInterrupted();
                if (!item.IsTombstone && item.Uri != String.Empty && !Exists(folderPath, item.Uri))
                {
                    item.IsTombstone = true;
                    item.ChangeVersion = new SyncVersion(0, tickCount);
                    if (!Exists(otherFolderPath, item.Uri))
                    {
                        item.Uri = String.Empty;
                    }
                    changed.Add(item);
                }
            }
            foreach (ItemMetadata item in changed)
            {
                metadataStore.SetItemInfo(item);
            }
            metadataStore.Save();
        }

        private static bool Exists(string folder, string uri)
        {
            string path = Path.Combine(folder, uri);
            return File.Exists(path) || Directory.Exists(path);
        }

        private void WalkDirectoryTree(DirectoryInfo folder, int rootLength, List<ItemMetadata> changed)
        {
            CheckInterrupted();
            List<FileSystemInfo> entries = new List<FileSystemInfo>();
            try
            {
                foreach (DirectoryInfo dir in folder.GetDirectories())
                {
                    if ((dir.Attributes & (FileAttributes.ReparsePoint | FileAttributes.System)) == 0)
                    {
                        entries.Add(dir);
                    }
                }
                foreach (FileInfo file in folder.GetFiles())
                {
                    if ((file.Attributes & FileAttributes.System) == 0 &&
                        !file.Extension.Equals(".sync", StringComparison.OrdinalIgnoreCase) &&
                        !file.Name.Equals("Thumbs.db", StringComparison.OrdinalIgnoreCase))
                    {
                        entries.Add(file);
                    }
                }
            }
            catch (Exception e)
            {
                Utilities.Log.WriteLog("NTFSProvider", Utilities.Level.Debug, "WalkDirectoryTree: " + folder.FullName + ": " + e.Message);
                return;
            }

            foreach (FileSystemInfo entry in entries)
            {
                string uri = entry.FullName.Substring(rootLength);
                ItemMetadata item;
                if (!metadataStore.TryGetItem(uri, out item))
                {
                    item = new ItemMetadata();
                    item.ItemId = new SyncId(new SyncGlobalId(0, Guid.NewGuid()));
                    item.CreationVersion = new SyncVersion(0, tickCount);
                    item.ChangeVersion = item.CreationVersion;
                    item.Uri = uri;
                    item.IsDir = entry is DirectoryInfo;
                    item.LastWriteTimeUtc = entry.LastWriteTimeUtc;
                    changed.Add(item);
                }
                else if (item.IsTombstone || Math.Abs((entry.LastWriteTimeUtc - item.LastWriteTimeUtc).TotalSeconds) > 1)
                {
                    item.IsTombstone = false;
                    item.ChangeVersion = new SyncVersion(0, tickCount);
                    item.LastWriteTimeUtc = entry.LastWriteTimeUtc;
                    changed.Add(item);
                }
                if (entry is DirectoryInfo)
                {
                    WalkDirectoryTree((DirectoryInfo)entry, rootLength, changed);
                }
            }
        }

        #endregion

        #region Destination side

        /// <summary>
        /// Scans the folder under a new tick, so that the versions held here are current, then
        /// lets the change applier compare each incoming change with them.
        /// </summary>
        public override void ProcessChangeBatch(ConflictResolutionPolicy resolutionPolicy, ChangeBatch sourceChanges, object changeDataRetriever, SyncCallbacks syncCallbacks, SyncSessionStatistics sessionStatistics)
        {
            CheckInterrupted();
            ulong newTickCount = GetNextTickCount();
            FindLocalFileChanges();
            myKnowledge.SetLocalTickCount(newTickCount);
            SaveTickCount();

            List<ItemChange> destinationVersions = new List<ItemChange>();
            foreach (ItemChange change in sourceChanges)
            {
                ItemMetadata item = GetItem(change.ItemId);
                ItemChange version = item == null
                    ? new ItemChange(IdFormats, replicaId, change.ItemId, ChangeKind.UnknownItem, SyncVersion.UnknownVersion, SyncVersion.UnknownVersion)
                    : new ItemChange(IdFormats, replicaId, item.ItemId, item.IsTombstone ? ChangeKind.Deleted : ChangeKind.Update, item.CreationVersion, item.ChangeVersion);
                version.WorkEstimate = change.WorkEstimate;
                destinationVersions.Add(version);
            }

            NotifyingChangeApplier applier = new NotifyingChangeApplier(IdFormats);
            applier.ApplyChanges(resolutionPolicy, sourceChanges, changeDataRetriever as IChangeDataRetriever, destinationVersions,
                myKnowledge.Clone(), new ForgottenKnowledge(IdFormats, myKnowledge), this, currentSessionContext, syncCallbacks);
        }

        public override void ProcessFullEnumerationChangeBatch(ConflictResolutionPolicy resolutionPolicy, FullEnumerationChangeBatch sourceChanges, object changeDataRetriever, SyncCallbacks syncCallbacks, SyncSessionStatistics sessionStatistics)
        {
            throw new NotSupportedException();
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
            CheckInterrupted();
        }

        public void StoreKnowledgeForScope(SyncKnowledge knowledge, ForgottenKnowledge forgottenKnowledge)
        {
            CheckInterrupted();
            myKnowledge = knowledge;
            myForgottenKnowledge = forgottenKnowledge;
            SaveKnowledge();
        }

        /// <summary>
        /// Applies one change of the other side. An item that both sides made at the same path on
        /// their own is a conflict for the controller's handler: the losing id becomes a tombstone
        /// without a path. A failed copy, folder or delete is a recoverable error, kept among the
        /// skipped items, and the item is sent again at the next sync; the metadata and knowledge
        /// are saved only once the disk is changed. A copy that fails for want of space stops the
        /// session with IOException "0x3002".
        /// </summary>
        public void SaveItemChange(SaveChangeAction saveAction, ItemChange change, SaveChangeContext context)
        {
            CheckInterrupted();
            bool deleted = change.ChangeKind == ChangeKind.Deleted;
            TransferMechanism data = deleted ? null : context.ChangeData as TransferMechanism;
            // A new record: the stored one changes only once the change is applied.
            ItemMetadata item = new ItemMetadata();
            if (saveAction == SaveChangeAction.UpdateVersionOnly || deleted)
            {
                ItemMetadata stored = GetItem(change.ItemId);
                if (stored != null)
                {
                    item.Uri = stored.Uri;
                    item.IsDir = stored.IsDir;
                    item.LastWriteTimeUtc = stored.LastWriteTimeUtc;
                }
            }
            else
            {
                item.Uri = data.Uri;
                item.IsDir = Directory.Exists(data.DataPath);
                if (!IsPathInsideFolder(item.Uri))
                {
                    context.RecordRecoverableErrorForItem(new RecoverableErrorData(new Exception("Item path is outside the sync folder: " + item.Uri)));
                    return;
                }
                item.LastWriteTimeUtc = item.IsDir ? Directory.GetLastWriteTimeUtc(data.DataPath) : File.GetLastWriteTimeUtc(data.DataPath);
            }
            item.ItemId = change.ItemId;
            item.CreationVersion = change.CreationVersion;
            item.ChangeVersion = change.ChangeVersion;
            item.IsTombstone = deleted;

            ItemMetadata existing;
            if (!metadataStore.Has(item.ItemId) && metadataStore.TryGetItem(item.Uri, out existing))
            {
                bool existingWins = false;
                if (!existing.IsTombstone && !(existing.IsDir && item.IsDir))
                {
                    SyncConflictResolutionAction action = syncController == null ? SyncConflictResolutionAction.Merge
                        : syncController.OnStoreItemConflicting(this, existing, item);
                    if (action == SyncConflictResolutionAction.SkipChange)
                    {
                        context.RecordRecoverableErrorForItem(new RecoverableErrorData(new Exception("Skip item: " + item.Uri)));
                        return;
                    }
                    existingWins = (action == SyncConflictResolutionAction.LocalWins && isLocal) ||
                        (action == SyncConflictResolutionAction.RemoteWins && !isLocal);
                }
                ItemMetadata loser = existingWins ? item : existing;
                loser.IsTombstone = true;
                loser.Uri = String.Empty;
                loser.ChangeVersion = new SyncVersion(0, tickCount);
                metadataStore.SetItemInfo(existing);
            }

            string path = Path.Combine(folderPath, item.Uri);
            int failure = 0;
            if (item.Uri == String.Empty)
            {
                // Nothing on disk: the item lost a conflict, or its path is gone from both sides.
            }
            else if (!deleted && saveAction != SaveChangeAction.UpdateVersionOnly)
            {
                failure = item.IsDir ? CreateFolder(path, item) : CopyFile(data.DataPath, path, item);
            }
            else if (deleted && (File.Exists(path) || Directory.Exists(path)) && !DeleteFilesToRecycleBin(path))
            {
                failure = item.IsDir ? (int)(isLocal ? FileSyncError.FailDeleteLocalDir : FileSyncError.FailDeleteRemoteDir)
                    : (int)(isLocal ? FileSyncError.FailDeleteLocalFile : FileSyncError.FailDeleteRemoteFile);
            }
            if (failure != 0)
            {
                context.RecordRecoverableErrorForItem(new RecoverableErrorData(new Exception("Couldn't apply the change of " + item.Uri)));
                skippedItems.Add(new SkipItemInfo(item.Uri, path, failure));
                return;
            }

            metadataStore.SetItemInfo(item);
            metadataStore.Save();
            context.GetUpdatedDestinationKnowledge(out myKnowledge, out myForgottenKnowledge);
        }

        private int CreateFolder(string path, ItemMetadata item)
        {
            try
            {
                Directory.CreateDirectory(path);
                item.LastWriteTimeUtc = Directory.GetLastWriteTimeUtc(path);
                return 0;
            }
            catch (Exception e)
            {
                Utilities.Log.WriteLog("NTFSProvider", Utilities.Level.Debug, "Create folder " + path + ": " + e.Message);
                return (int)(isLocal ? FileSyncError.FailCreateLocalDir : FileSyncError.FailCreateRemoteDir);
            }
        }

        private int CopyFile(string source, string path, ItemMetadata item)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(source, path, true);
                item.LastWriteTimeUtc = File.GetLastWriteTimeUtc(path);
                return 0;
            }
            catch (IOException e)
            {
                Utilities.Log.WriteLog("NTFSProvider", Utilities.Level.Debug, "Copy " + source + " to " + path + ": " + e.Message);
                // ERROR_DISK_FULL and ERROR_HANDLE_DISK_FULL; Mono passes on the system's ENOSPC.
                int code = e.HResult & 0xFFFF;
                if (code == 0x70 || code == 0x27 || code == 0x1C)
                {
                    StorageFull = true;
                    throw new IOException("0x3002", e);
                }
            }
            catch (Exception e)
            {
                Utilities.Log.WriteLog("NTFSProvider", Utilities.Level.Debug, "Copy " + source + " to " + path + ": " + e.Message);
            }
            return (int)(isLocal ? FileSyncError.FailDownloadFile : FileSyncError.FailUploadFile);
        }

        /// <summary>
        /// Deletes through the shell with undo, so that the file or folder goes to the recycle bin.
        /// </summary>
        public static bool DeleteFilesToRecycleBin(string path)
        {
            SHFILEOPSTRUCT operation = new SHFILEOPSTRUCT();
            operation.wFunc = FO_DELETE;
            operation.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT;
            // The shell reads a list of paths ended by an empty one.
            operation.pFrom = path + "\0";
            try
            {
                return SHFileOperation(ref operation) == 0;
            }
            catch (Exception e)
            {
                Utilities.Log.WriteLog("NTFSProvider", Utilities.Level.Debug, "Delete " + path + ": " + e.Message);
                return false;
            }
        }

        private bool IsPathInsideFolder(string relativePath)
        {
            string basePath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(Path.Combine(folderPath, relativePath)).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Conflicts

        internal ItemMetadata GetItem(SyncId itemId)
        {
            ItemMetadata item;
            return metadataStore.TryGetItem(itemId, out item) ? item : null;
        }

        /// <summary>
        /// For keeping both versions of a conflict: copies a file of the folder under a new name,
        /// "Copy - " before its name in the same folder unless newUri is given, and records the copy
        /// as a new item.
        /// </summary>
        public void CopyItem(string uri, string newUri)
        {
            ItemMetadata item;
            if (!metadataStore.TryGetItem(uri, out item))
            {
                throw new InvalidOperationException("Couldn't find file for uri: " + uri);
            }
            if (String.IsNullOrEmpty(newUri))
            {
                string folder = Path.GetDirectoryName(uri);
                newUri = Path.Combine(folder, "Copy - " + Path.GetFileName(uri));
                while (File.Exists(Path.Combine(folderPath, newUri)))
                {
                    newUri = Path.Combine(folder, "Copy - " + Path.GetFileName(newUri));
                }
            }
            File.Copy(Path.Combine(folderPath, uri), Path.Combine(folderPath, newUri), true);

            ItemMetadata copy = new ItemMetadata();
            copy.ItemId = new SyncId(new SyncGlobalId(0, Guid.NewGuid()));
            copy.CreationVersion = new SyncVersion(0, GetNextTickCount());
            copy.ChangeVersion = copy.CreationVersion;
            copy.Uri = newUri;
            copy.LastWriteTimeUtc = File.GetLastWriteTimeUtc(Path.Combine(folderPath, newUri));
            metadataStore.SetItemInfo(copy);
            metadataStore.Save();
        }

        #endregion
    }
}
