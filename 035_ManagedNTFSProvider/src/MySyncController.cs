using System;
using Microsoft.Synchronization;
using FileSyncUtil;

namespace ManagedNTFSProvider
{
    /// <summary>
    /// Syncs two folder stores both ways: the local one (the PC folder) first takes the remote
    /// one's changes, then sends its own, so that progress runs through the local half (0 to 50 in
    /// FileSyncEngine) before the remote half. Conflicts reach ItemConflicting as
    /// SyncConflictEventArgs, with local always the PC side; the choice set there goes back to
    /// the Sync Framework in the terms of the direction being run.
    /// </summary>
    public class MySyncController
    {
        public event EventHandler<SyncConflictEventArgs> ItemConflicting;
        public event EventHandler<SyncProgressEventArgs> ProgressChanged;

        public SyncOrchestrator syncAgent;

        /// <summary>
        /// Both providers must be MyStore; the call returns when the session has ended.
        /// </summary>
        public void Synchronize(KnowledgeSyncProvider sourceProvider, KnowledgeSyncProvider destinationProvider, uint batchSize, string scopeName)
        {
            syncAgent = new SyncOrchestrator();
            syncAgent.LocalProvider = sourceProvider;
            syncAgent.RemoteProvider = destinationProvider;
            syncAgent.Direction = SyncDirectionOrder.DownloadAndUpload;
            foreach (MyStore store in new MyStore[] { (MyStore)sourceProvider, (MyStore)destinationProvider })
            {
                store.RequestedBatchSize = batchSize;
                store.Configuration.ConflictResolutionPolicy = ConflictResolutionPolicy.ApplicationDefined;
                store.DestinationCallbacks.ItemConflicting += new EventHandler<ItemConflictingEventArgs>(OnItemConflicting);
                store.DestinationCallbacks.ProgressChanged += new EventHandler<SyncStagedProgressEventArgs>(OnProgressChanged);
                store.SetSyncController(this);
            }
            syncAgent.Synchronize();
        }

        private MyStore Local
        {
            get { return (MyStore)syncAgent.LocalProvider; }
        }

        private MyStore Remote
        {
            get { return (MyStore)syncAgent.RemoteProvider; }
        }

        private static SyncChangeKind ToSyncChangeKind(ChangeKind changeKind)
        {
            switch (changeKind)
            {
                case ChangeKind.Deleted:
                    return SyncChangeKind.Delete;
                case ChangeKind.Update:
                    return SyncChangeKind.Update;
                default:
                    return SyncChangeKind.None;
            }
        }

        /// <summary>
        /// An item that both sides changed since they last met. A folder changed on both sides
        /// (files added on each) is merged without asking. Without a handler, or with a choice
        /// that names no side, the change is skipped and comes back at the next sync.
        /// </summary>
        public void OnItemConflicting(object sender, ItemConflictingEventArgs e)
        {
            bool downloading = syncAgent.State == SyncOrchestratorState.Downloading;
            ItemChange localChange = downloading ? e.DestinationChange : e.SourceChange;
            ItemChange remoteChange = downloading ? e.SourceChange : e.DestinationChange;
            ItemMetadata localItem = Local.GetItem(localChange.ItemId) ?? new ItemMetadata();
            ItemMetadata remoteItem = Remote.GetItem(remoteChange.ItemId) ?? new ItemMetadata();
            SyncChangeKind localKind = ToSyncChangeKind(localChange.ChangeKind);
            SyncChangeKind remoteKind = ToSyncChangeKind(remoteChange.ChangeKind);

            if (localItem.IsDir && remoteItem.IsDir && localKind == SyncChangeKind.Update && remoteKind == SyncChangeKind.Update)
            {
                e.SetResolutionAction(ConflictResolutionAction.Merge);
                return;
            }

            // A tombstone may have lost its path; the other side's names the item.
            string localUri = localItem.Uri != String.Empty ? localItem.Uri : remoteItem.Uri;
            string remoteUri = remoteItem.Uri != String.Empty ? remoteItem.Uri : localItem.Uri;
            SyncConflictEventArgs conflict = new SyncConflictEventArgs(localChange.ItemId.ToString(), remoteChange.ItemId.ToString(),
                localUri, remoteUri, localItem.LastWriteTimeUtc, remoteItem.LastWriteTimeUtc, 0, 0, localKind, remoteKind);

            ConflictResolutionAction action = ConflictResolutionAction.SkipChange;
            if (ItemConflicting != null)
            {
                ItemConflicting(this, conflict);
                SyncConflictResolutionAction choice = conflict.ResolutionAction;
                if (choice == SyncConflictResolutionAction.KeepNewer)
                {
                    choice = localItem.LastWriteTimeUtc >= remoteItem.LastWriteTimeUtc ? SyncConflictResolutionAction.LocalWins : SyncConflictResolutionAction.RemoteWins;
                }
                switch (choice)
                {
                    case SyncConflictResolutionAction.LocalWins:
                        // Downloading, the local store is the destination.
                        action = downloading ? ConflictResolutionAction.DestinationWins : ConflictResolutionAction.SourceWins;
                        break;
                    case SyncConflictResolutionAction.RemoteWins:
                        action = downloading ? ConflictResolutionAction.SourceWins : ConflictResolutionAction.DestinationWins;
                        break;
                    case SyncConflictResolutionAction.Merge:
                        action = ConflictResolutionAction.Merge;
                        break;
                }
            }
            e.SetResolutionAction(action);
        }

        /// <summary>
        /// Two items made on their own at the same path, found by the store that receives one of
        /// them: the handler's choice, SkipChange when there is no handler.
        /// </summary>
        internal SyncConflictResolutionAction OnStoreItemConflicting(MyStore store, ItemMetadata existing, ItemMetadata incoming)
        {
            bool storeIsLocal = store == syncAgent.LocalProvider;
            ItemMetadata localItem = storeIsLocal ? existing : incoming;
            ItemMetadata remoteItem = storeIsLocal ? incoming : existing;
            SyncConflictEventArgs conflict = new SyncConflictEventArgs(localItem.ItemId.ToString(), remoteItem.ItemId.ToString(),
                localItem.Uri, remoteItem.Uri, localItem.LastWriteTimeUtc, remoteItem.LastWriteTimeUtc, 0, 0,
                SyncChangeKind.Update, SyncChangeKind.Update);
            if (ItemConflicting != null)
            {
                ItemConflicting(this, conflict);
            }
            if (conflict.ResolutionAction == SyncConflictResolutionAction.KeepNewer)
            {
                return localItem.LastWriteTimeUtc >= remoteItem.LastWriteTimeUtc ? SyncConflictResolutionAction.LocalWins : SyncConflictResolutionAction.RemoteWins;
            }
            return conflict.ResolutionAction;
        }

        public void OnProgressChanged(object sender, SyncStagedProgressEventArgs args)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new SyncProgressEventArgs(args.ReportingProvider, args.Stage, args.CompletedWork, args.TotalWork));
            }
        }
    }
}
