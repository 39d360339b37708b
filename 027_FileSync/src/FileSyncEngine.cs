/*
 * Runs a two-way file synchronization between a source folder and a destination folder, and
 * reports progress and conflicts to the caller. Sync first makes sure the folders exist and loads
 * or creates a replica id for each side. It then builds a MyStore provider for each side and hands
 * both to MySyncController. Controller callbacks turn raw progress into a 0–100 percentage, and
 * either apply a stored conflict resolution or defer the conflict into ConflictInfo. Callers read
 * SkippedItems and StorageFull after Sync returns, and they fill SaveActions between runs to
 * resolve the conflicts that were deferred.
 */
using System;
using System.Collections.Generic;
using ManagedNTFSProvider;
using Microsoft.Synchronization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using FileSyncUtil;

using Plugin;

namespace FileSync
{
    public class SyncEngineEventArgs : EventArgs
    {
        /// <summary>
        /// Local-side reports map to 0–50 and remote-side reports map to 50–100.
        /// </summary>
        public int Progress;
        public SyncProgressReportAction ChangeType;
        public string Status;
        public uint CompletedWork;
        public uint TotalWork;

        public SyncEngineEventArgs()
        {
            Progress = 0;
            ChangeType = SyncProgressReportAction.None;
            Status = "";
            CompletedWork = 0;
            TotalWork = 0;
        }
    }
    public class FileSyncEngine
    {
        #region Members and Properties
        /// <summary>
        /// Backing delegate for the explicit event accessors; syncController_ProgressChanged is the
        /// only place that raises it.
        /// </summary>
        private EventHandler _SyncProgress;
        public event EventHandler SyncProgress
        {
            add { _SyncProgress += value; }
            remove { _SyncProgress -= value; }
        }
        /// <summary>
        /// Each Sync call replaces both stores, and both stay null until Sync first runs.
        /// </summary>
        public MyStore LocalProvider;
        public MyStore RemoteProvider;
        /// <summary>
        /// uint.MaxValue, passed unchanged to Synchronize as the batch size.
        /// </summary>
        protected uint RequestedBatchSize = 0xffffffff;
        public string _SourcePath = "";
        public string _DestinationPath = "";
        /// <summary>
        /// When this is non-empty, the destination's metadata files go in the folder from
        /// GetRemoteMetadataDir rather than in _DestinationPath.
        /// </summary>
        public string _DestinationDeviceGUID = String.Empty;
        /// <summary>
        /// Holds the conflicts deferred during a run; entries are matched to SaveActions by the
        /// LocalId and RemoteId pair.
        /// </summary>
        public List<SyncConflictEventArgs> ConflictInfo;
        public List<ConflictResolutionSave> SaveActions;
        private bool _storageFull;
        private List<SkipItemInfo> skippedItems;
        #endregion Members and Properties

        #region Init
        public FileSyncEngine()
        {
            ConflictInfo = new List<SyncConflictEventArgs>();
            SaveActions = new List<ConflictResolutionSave>();
            skippedItems = new List<SkipItemInfo>();
        }
        #endregion
        #region Get & Set ReplicaId
        /// <summary>
        /// Binding fails with a SerializationException for any type in the stream other than Guid,
        /// so a Replica.Sync holding another type is not turned into an object.
        /// </summary>
        private sealed class GuidOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(Guid).FullName)
                {
                    return typeof(Guid);
                }
                throw new SerializationException("Unexpected type in replica id file: " + typeName);
            }
        }

        /// <summary>
        /// Returns false with Guid.Empty when the folder has no Replica.Sync, and the caller then
        /// creates and stores a fresh id.
        /// </summary>
        private bool TryGetReplicaId(string folderUri, out Guid replicaId)
        {
            string idFile = Path.Combine(folderUri, "Replica.Sync");

            if (!File.Exists(idFile))
            {
                replicaId = Guid.Empty;
                return false;
            }

            FileStream file = new FileStream(idFile, FileMode.Open);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new GuidOnlyBinder();
            replicaId = (Guid)bf.Deserialize(file);
            file.Close();

            return true;
        }

        /// <summary>
        /// Sync calls this only after TryGetReplicaId found no id file, so the id persists and
        /// later runs reuse it.
        /// </summary>
        private void SetReplicaId(string folderUri, Guid replicaId)
        {
            FileStream file = new FileStream(Path.Combine(folderUri, "Replica.Sync"), FileMode.OpenOrCreate);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(file, replicaId);
            file.Close();
        }
        #endregion
        #region SkippedItems

        public virtual List<SkipItemInfo> SkippedItems
        {
            get
            {
                return skippedItems;
            }
        }
        /// <summary>
        /// Builds a new list on each read, keeping only the entries whose ErrorCode is non-zero.
        /// </summary>
        public List<SkipItemInfo> SkippedFailedItems
        {
            get
            {
                List<SkipItemInfo> l = new List<SkipItemInfo>();
                foreach (SkipItemInfo info in SkippedItems)
                {
                    if (info.ErrorCode != 0)
                    {
                        l.Add(info);
                    }
                }
                return l;
            }
        }

        #endregion
        #region Help method
        /// <summary>
        /// A missing path is ignored, and the Hidden bit is added to the file's existing
        /// attributes.
        /// </summary>
        private void HideFile(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
            }
        }
        #endregion

        public void Sync()
        {
            // Remove the '\' at the end of the source path, to fix scope version conflict.
            if (this._SourcePath.EndsWith(@"\"))
            {
                // Only one trailing backslash is removed; for example, "C:\Data\" becomes
                // "C:\Data".
                this._SourcePath = this._SourcePath.Remove(this._SourcePath.Length - 1);
            }

            if (this._DestinationPath.EndsWith(@"\"))
            {
                this._DestinationPath = this._DestinationPath.Remove(this._DestinationPath.Length - 1);
            }
            string dirLocal = _SourcePath;
            string dirRemote;

            //if device guid is not empty,then use DestinationDeviceGUID to get the metadata dir, which will be used later.
            if (!string.IsNullOrEmpty(_DestinationDeviceGUID))
            {
                //create remote path directory if not there
                if (!Directory.Exists(_DestinationPath))
                {
                    Directory.CreateDirectory(_DestinationPath);
                }

                // In this case the destination content folder and the destination metadata folder
                // are different directories, and each is created if it is absent.
                dirRemote = FileSyncUtil.FileSyncUtil.GetRemoteMetadataDir(_DestinationDeviceGUID);
            }
            else
            {
                dirRemote = _DestinationPath;
            }

            //create local folder if not there
            if (!Directory.Exists(dirLocal))
            {
                Directory.CreateDirectory(dirLocal);
            }
            if (!Directory.Exists(dirRemote))
            {
                Directory.CreateDirectory(dirRemote);
            }

            #region Load/initialize Replica ID

            Guid localReplicaId;
            // A folder without an id file gets a new Guid that is written at once, which ties that
            // folder's knowledge and metadata files to the id.
            if (!TryGetReplicaId(dirLocal, out localReplicaId))
            {
                localReplicaId = Guid.NewGuid();
                SetReplicaId(dirLocal, localReplicaId);
            }

            Guid remoteReplicaId;

            if (!TryGetReplicaId(dirRemote, out remoteReplicaId))
            {
                remoteReplicaId = Guid.NewGuid();
                SetReplicaId(dirRemote, remoteReplicaId);
            }
            #endregion
            #region set-up the SyncProviders
            // create knowledge and metadata storage
            LocalProvider = new MyStore(localReplicaId, _SourcePath, Path.Combine(dirLocal, "Knowledge.Sync"), Path.Combine(dirLocal, "Metadata.Sync"), Path.Combine(dirLocal, "TickCount.Sync"), _DestinationPath);

            // Each store gets its own content path, its own metadata file paths and, as the last
            // argument, the other side's content path.
            RemoteProvider = new MyStore(remoteReplicaId, _DestinationPath, Path.Combine(dirRemote, "Knowledge.Sync"), Path.Combine(dirRemote, "Metadata.Sync"), Path.Combine(dirRemote, "TickCount.Sync"), _SourcePath);

            // Hide the metadata files
            HideFile(Path.Combine(dirLocal, "Replica.Sync"));
            // These calls run after the stores are constructed; HideFile skips any metadata file
            // that does not exist at this point.
            HideFile(Path.Combine(dirLocal, "Knowledge.Sync"));
            HideFile(Path.Combine(dirLocal, "Metadata.Sync"));
            HideFile(Path.Combine(dirLocal, "TickCount.Sync"));

            HideFile(Path.Combine(dirRemote, "Replica.Sync"));
            HideFile(Path.Combine(dirRemote, "Knowledge.Sync"));
            HideFile(Path.Combine(dirRemote, "Metadata.Sync"));
            HideFile(Path.Combine(dirRemote, "TickCount.Sync"));

            #endregion

            #region pre-process save actions
            // A KeepBoth choice is rewritten before syncing: CopyItem is called on the side with
            // the older or equal-timestamp file, and the action becomes a plain win for the other
            // side. The conflict handler then applies that rewritten action.
            foreach (ConflictResolutionSave save in SaveActions)
            {
                if (save.Action == SyncConflictResolutionAction.ResolveAsKeepBoth)
                {
                    SyncConflictEventArgs conflict = ConflictInfo.Find(delegate(SyncConflictEventArgs compareItem)
                    { return (compareItem.LocalId == save.LocalId && compareItem.RemoteId == save.RemoteId); });

                    // The save is processed only if the stored conflict was recorded for the same
                    // source and destination paths as this run.
                    if (conflict.LocalPath == this._SourcePath && conflict.RemotePath == this._DestinationPath)
                    {
                        // For example, if the local time is 10:05 and the remote time is 10:00,
                        // the remote item is passed to CopyItem and the local side wins; equal
                        // times also take this branch.
                        if (conflict.LocalModifiedTime >= conflict.RemoteModifiedTime)
                        {
                            this.RemoteProvider.CopyItem(conflict.RemoteUri, null);
                            save.Action = SyncConflictResolutionAction.ResolveAsLocalWins;
                        }
                        else
                        {
                            this.LocalProvider.CopyItem(conflict.LocalUri, null);
                            save.Action = SyncConflictResolutionAction.ResolveAsRemoteWins;
                        }
                    }
                }
            }

            #endregion

            // set up the provider synchronization info
            MySyncController sctrl = new MySyncController();
            // Both handlers must be attached before Synchronize, because they fire during that
            // call.
            sctrl.ProgressChanged += new EventHandler<SyncProgressEventArgs>(syncController_ProgressChanged);
            sctrl.ItemConflicting += new EventHandler<SyncConflictEventArgs>(syncController_ItemConflicting);

            // kick off the synchronization
            sctrl.Synchronize(LocalProvider, RemoteProvider, RequestedBatchSize, "GENERIC_SCOPE");

            //collect skip items
            if (LocalProvider.SkippedItems.Count > 0 || RemoteProvider.SkippedItems.Count > 0)
            {
                // The list is appended to and never cleared here, so repeated Sync calls on one
                // engine accumulate entries.
                skippedItems.AddRange(LocalProvider.SkippedItems);
                skippedItems.AddRange(RemoteProvider.SkippedItems);
            }

            if (LocalProvider.StorageFull || RemoteProvider.StorageFull)
            {
                // The flag is only ever set to true, so it stays true for the engine's lifetime
                // once either store reports storage full.
                _storageFull = true;
            }
        }
        private void syncController_ProgressChanged(
            object sender,
            ManagedNTFSProvider.SyncProgressEventArgs args)
        {
            SyncEngineEventArgs e = new SyncEngineEventArgs();
            e.ChangeType = SyncProgressReportAction.CopyingFile;

            if (args.ReportingProvider == SyncProviderPosition.Local)
            {
                if (args.TotalWork == 0)
                {
                    e.Progress = 0;
                }
                else
                {
                    // This uses unsigned integer division. For example, CompletedWork 3 and
                    // TotalWork 8 give 150 / 8 = 18.
                    e.Progress = (int)(50 * args.CompletedWork / args.TotalWork);
                }
                e.Status = _SourcePath;
            }
            else
            {
                if (args.TotalWork == 0)
                {
                    // With no remote work to report, progress shows that the local half is
                    // complete.
                    e.Progress = 50;
                }
                else
                {
                    e.Progress = 50 + (int)(50 * args.CompletedWork / args.TotalWork);
                }
                e.Status = _DestinationPath;
            }
            e.CompletedWork = args.CompletedWork;
            e.TotalWork = args.TotalWork;

            if (_SyncProgress != null)
            {
                _SyncProgress(this, e);
            }
        }
        private void syncController_ItemConflicting(
            object sender,
            SyncConflictEventArgs e)
        {
            // A saved action from an earlier run takes priority, and no further checks are made.
            ConflictResolutionSave save = SaveActions.Find(delegate(ConflictResolutionSave compareItem)
                { return (compareItem.LocalId == e.LocalId && compareItem.RemoteId == e.RemoteId); });

            if (save != null)
            {
                e.ResolutionAction = save.Action;
                return;
            }

            // A conflict already recorded in this engine returns without changing
            // e.ResolutionAction, and it is not added to ConflictInfo again.
            if (ConflictInfo.Exists(delegate(SyncConflictEventArgs compareItem)
                { return (compareItem.LocalId == e.LocalId && compareItem.RemoteId == e.RemoteId); }))
            {
                return;
            }

            // Paths and sizes are stored on the event so that a later Sync can match the conflict
            // in its pre-processing step.
            e.LocalPath = _SourcePath;
            e.RemotePath = _DestinationPath;

            bool localDone = false;
            bool remoteDone = false;

            if (File.Exists(Path.Combine(_SourcePath, e.LocalUri)))
            {
                FileInfo localFileInfo = new FileInfo(Path.Combine(_SourcePath, e.LocalUri));
                e.LocalSize = localFileInfo.Length;
                localDone = true;
            }
            if (File.Exists(Path.Combine(_DestinationPath, e.RemoteUri)))
            {
                FileInfo remoteFileInfo = new FileInfo(Path.Combine(_DestinationPath, e.RemoteUri));
                e.RemoteSize = remoteFileInfo.Length;
                remoteDone = true;
            }

            // The conflict is deferred for the caller if a file exists on either side.
            if (localDone || remoteDone)
            {
                ConflictInfo.Add(e);
                e.ResolutionAction = SyncConflictResolutionAction.Defer;
            }
            else
            {
                // If neither file exists, the conflict is still deferred when either side reports
                // a change; it is skipped only when neither side changed.
                if (e.LocalChange != SyncChangeKind.None || e.RemoteChange != SyncChangeKind.None)
                {
                    ConflictInfo.Add(e);
                    e.ResolutionAction = SyncConflictResolutionAction.Defer;
                }
                else
                {
                    e.ResolutionAction = SyncConflictResolutionAction.Skip;
                }
            }
        }

        #region cancel sync
        // Request to make the sync engine cancel.
        public void CancelSync()
        {
            // Before the first Sync both providers are null, so this does nothing.
            if (LocalProvider != null)
            {
                LocalProvider.CancelSync();
            }
            if (RemoteProvider != null)
            {
                RemoteProvider.CancelSync();
            }
        }
        #endregion
        #region StorageFull
        /// <summary>
        /// Reflects the providers' StorageFull flags from the most recent Sync call, or an earlier
        /// one.
        /// </summary>
        public bool StorageFull
        {
            get
            {
                return _storageFull;
            }
        }
        #endregion
    }
}
