// Stand-in for the Sync Framework core (Microsoft.Synchronization): the provider base classes, the
// change applier that decides per item between save, skip and conflict, and the orchestrator that
// runs a source provider's batches into a destination provider.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Synchronization
{
    public abstract class SyncProvider
    {
    }

    public abstract class KnowledgeSyncProvider : SyncProvider
    {
        private readonly SyncProviderConfiguration configuration = new SyncProviderConfiguration();
        private readonly SyncCallbacks destinationCallbacks = new SyncCallbacks();

        public SyncProviderConfiguration Configuration { get { return configuration; } }
        public SyncCallbacks DestinationCallbacks { get { return destinationCallbacks; } }

        public abstract SyncIdFormatGroup IdFormats { get; }
        public abstract void BeginSession(SyncProviderPosition position, SyncSessionContext syncSessionContext);
        public abstract void EndSession(SyncSessionContext syncSessionContext);
        public abstract void GetSyncBatchParameters(out uint batchSize, out SyncKnowledge knowledge);
        public abstract ChangeBatch GetChangeBatch(uint batchSize, SyncKnowledge destinationKnowledge, out object changeDataRetriever);
        public abstract FullEnumerationChangeBatch GetFullEnumerationChangeBatch(uint batchSize, SyncId lowerEnumerationBound, SyncKnowledge knowledgeForDataRetrieval, out object changeDataRetriever);
        public abstract void ProcessChangeBatch(ConflictResolutionPolicy resolutionPolicy, ChangeBatch sourceChanges, object changeDataRetriever, SyncCallbacks syncCallbacks, SyncSessionStatistics sessionStatistics);
        public abstract void ProcessFullEnumerationChangeBatch(ConflictResolutionPolicy resolutionPolicy, FullEnumerationChangeBatch sourceChanges, object changeDataRetriever, SyncCallbacks syncCallbacks, SyncSessionStatistics sessionStatistics);
    }

    public interface IChangeDataRetriever
    {
        SyncIdFormatGroup IdFormats { get; }
        object LoadChangeData(LoadChangeContext loadChangeContext);
    }

    public interface INotifyingChangeApplierTarget
    {
        SyncIdFormatGroup IdFormats { get; }
        ulong GetNextTickCount();
        IChangeDataRetriever GetDataRetriever();
        bool TryGetDestinationVersion(ItemChange sourceChange, out ItemChange destinationVersion);
        void SaveItemChange(SaveChangeAction saveChangeAction, ItemChange change, SaveChangeContext context);
        void SaveChangeWithChangeUnits(ItemChange change, SaveChangeWithChangeUnitsContext context);
        void SaveConflict(ItemChange conflictingChange, object conflictingChangeData, SyncKnowledge conflictingChangeKnowledge);
        void StoreKnowledgeForScope(SyncKnowledge knowledge, ForgottenKnowledge forgottenKnowledge);
    }

    /// <summary>
    /// Applies a source batch to a destination: a change whose version the destination knows is
    /// passed over; one made without knowing the destination's own version is a conflict, settled
    /// by the policy or by the ItemConflicting handler; the rest is saved through SaveItemChange.
    /// The destination then learns the batch's knowledge, less the items that were skipped or failed.
    /// </summary>
    public class NotifyingChangeApplier
    {
        public NotifyingChangeApplier(SyncIdFormatGroup idFormats)
        {
            IdFormats = idFormats;
        }

        public SyncIdFormatGroup IdFormats { get; private set; }

        public void ApplyChanges(ConflictResolutionPolicy resolutionPolicy, ChangeBatch sourceChanges, IChangeDataRetriever dataRetriever,
            IEnumerable<ItemChange> destinationVersions, SyncKnowledge destinationKnowledge, ForgottenKnowledge destinationForgottenKnowledge,
            INotifyingChangeApplierTarget changeApplierTarget, SyncSessionContext syncSessionContext, SyncCallbacks syncCallbacks)
        {
            SyncKnowledge knownBefore = destinationKnowledge.Clone();
            SyncKnowledge knowledge = destinationKnowledge;
            SyncKnowledge sourceKnowledge = sourceChanges.LearnedKnowledge;
            Dictionary<SyncId, ItemChange> destinations = new Dictionary<SyncId, ItemChange>();
            foreach (ItemChange destination in destinationVersions)
            {
                destinations[destination.ItemId] = destination;
            }
            List<SyncId> notApplied = new List<SyncId>();
            SyncProviderPosition position = syncSessionContext == null ? SyncProviderPosition.Unknown : syncSessionContext.Position;
            uint total = (uint)sourceChanges.Count();
            uint completed = 0;

            foreach (ItemChange change in sourceChanges)
            {
                SyncId madeBy = MadeBy(change.ChangeVersion, change.SourceReplicaId, sourceKnowledge);
                ItemChange mapped = new ItemChange(IdFormats, change.SourceReplicaId, change.ItemId, change.ChangeKind,
                    Map(change.CreationVersion, change.SourceReplicaId, sourceKnowledge, knowledge),
                    Map(change.ChangeVersion, change.SourceReplicaId, sourceKnowledge, knowledge));
                mapped.WorkEstimate = change.WorkEstimate;

                if (!knowledge.ContainsVersion(madeBy, change.ItemId, change.ChangeVersion.TickCount))
                {
                    ItemChange destination;
                    destinations.TryGetValue(change.ItemId, out destination);
                    bool exists = destination != null && destination.ChangeKind != ChangeKind.UnknownItem;
                    bool conflict = exists && sourceKnowledge != null
                        && !sourceKnowledge.ContainsVersion(MadeBy(destination.ChangeVersion, knowledge.ReplicaId, knowledge), change.ItemId, destination.ChangeVersion.TickCount);

                    SaveChangeAction action = change.ChangeKind == ChangeKind.Deleted ? SaveChangeAction.DeleteAndStoreTombstone
                        : (exists ? SaveChangeAction.UpdateVersionAndData : SaveChangeAction.Create);
                    bool save = true;
                    if (conflict)
                    {
                        ItemConflictingEventArgs args = new ItemConflictingEventArgs(change, destination, () => LoadData(dataRetriever, change));
                        syncCallbacks.OnItemConflicting(args);
                        ConflictResolutionAction resolution = resolutionPolicy == ConflictResolutionPolicy.SourceWins ? ConflictResolutionAction.SourceWins
                            : resolutionPolicy == ConflictResolutionPolicy.DestinationWins ? ConflictResolutionAction.DestinationWins
                            : args.Resolution;
                        switch (resolution)
                        {
                            case ConflictResolutionAction.SourceWins:
                                break;
                            case ConflictResolutionAction.Merge:
                                if (change.ChangeKind != ChangeKind.Deleted)
                                {
                                    action = SaveChangeAction.UpdateVersionAndMergeData;
                                }
                                break;
                            case ConflictResolutionAction.DestinationWins:
                                // The destination keeps its item; the source's version is known from now on.
                                save = false;
                                break;
                            case ConflictResolutionAction.SaveConflict:
                                changeApplierTarget.SaveConflict(mapped, LoadData(dataRetriever, change), sourceKnowledge);
                                save = false;
                                notApplied.Add(change.ItemId);
                                break;
                            default:
                                save = false;
                                notApplied.Add(change.ItemId);
                                syncCallbacks.OnItemChangeSkipped(new ItemChangeSkippedEventArgs(mapped, null));
                                break;
                        }
                    }

                    if (save)
                    {
                        syncCallbacks.OnItemChanging(new ItemChangingEventArgs(mapped, action));
                        SyncKnowledge current = knowledge;
                        SaveChangeContext context = new SaveChangeContext(
                            () => change.ChangeKind == ChangeKind.Deleted ? null : LoadData(dataRetriever, change),
                            () =>
                            {
                                SyncKnowledge updated = current.Clone();
                                updated.AddItemVersion(madeBy, change.ItemId, change.ChangeVersion.TickCount);
                                return updated;
                            },
                            destinationForgottenKnowledge);
                        changeApplierTarget.SaveItemChange(action, mapped, context);
                        if (context.RecoverableError != null)
                        {
                            notApplied.Add(change.ItemId);
                            syncCallbacks.OnItemChangeSkipped(new ItemChangeSkippedEventArgs(mapped, context.RecoverableError));
                        }
                    }
                    if (!notApplied.Contains(change.ItemId))
                    {
                        knowledge.AddItemVersion(madeBy, change.ItemId, change.ChangeVersion.TickCount);
                    }
                }
                completed++;
                syncCallbacks.OnProgressChanged(new SyncStagedProgressEventArgs(position, SessionProgressStage.ChangeApplication, completed, total));
            }

            // The source's whole knowledge is learned only with its last batch: an earlier batch
            // does not hold the changes still to come.
            if (sourceKnowledge != null && sourceChanges.IsLastBatch)
            {
                knowledge.Combine(sourceKnowledge);
            }
            foreach (SyncId itemId in notApplied)
            {
                knowledge.RestrictItem(itemId, knownBefore);
            }
            changeApplierTarget.StoreKnowledgeForScope(knowledge, destinationForgottenKnowledge);
        }

        private static object LoadData(IChangeDataRetriever dataRetriever, ItemChange change)
        {
            return dataRetriever == null ? null : dataRetriever.LoadChangeData(new LoadChangeContext(change));
        }

        private static SyncId MadeBy(SyncVersion version, SyncId owner, SyncKnowledge keySpace)
        {
            return version.ReplicaKey == 0 || keySpace == null ? owner : keySpace.ReplicaIdOf(version.ReplicaKey);
        }

        private static SyncVersion Map(SyncVersion version, SyncId sourceReplicaId, SyncKnowledge sourceKnowledge, SyncKnowledge destinationKnowledge)
        {
            if (version == null || version.Equals(SyncVersion.UnknownVersion))
            {
                return version;
            }
            return new SyncVersion(destinationKnowledge.KeyOf(MadeBy(version, sourceReplicaId, sourceKnowledge)), version.TickCount);
        }
    }

    /// <summary>
    /// Runs a sync between LocalProvider and RemoteProvider in the Direction given: Upload sends
    /// the local provider's changes to the remote one, Download the other way, and the two-way
    /// orders do both, one after the other.
    /// </summary>
    public class SyncOrchestrator
    {
        private volatile bool cancelRequested;

        public SyncOrchestrator()
        {
            Direction = SyncDirectionOrder.UploadAndDownload;
            State = SyncOrchestratorState.Ready;
        }

        public SyncProvider LocalProvider { get; set; }
        public SyncProvider RemoteProvider { get; set; }
        public SyncDirectionOrder Direction { get; set; }
        public SyncOrchestratorState State { get; private set; }

        public void Cancel()
        {
            if (State != SyncOrchestratorState.Ready && State != SyncOrchestratorState.Canceled)
            {
                cancelRequested = true;
                State = SyncOrchestratorState.Canceling;
            }
        }

        public SyncOperationStatistics Synchronize()
        {
            KnowledgeSyncProvider local = LocalProvider as KnowledgeSyncProvider;
            KnowledgeSyncProvider remote = RemoteProvider as KnowledgeSyncProvider;
            if (local == null || remote == null)
            {
                throw new InvalidOperationException("Both LocalProvider and RemoteProvider must be knowledge sync providers.");
            }
            cancelRequested = false;
            SyncOperationStatistics statistics = new SyncOperationStatistics();
            statistics.SyncStartTime = DateTime.Now;
            try
            {
                if (Direction == SyncDirectionOrder.Download || Direction == SyncDirectionOrder.DownloadAndUpload)
                {
                    statistics.DownloadChangesApplied = Run(remote, local, SyncOrchestratorState.Downloading);
                }
                if (Direction != SyncDirectionOrder.Download)
                {
                    statistics.UploadChangesApplied = Run(local, remote, SyncOrchestratorState.Uploading);
                }
                if (Direction == SyncDirectionOrder.UploadAndDownload)
                {
                    statistics.DownloadChangesApplied = Run(remote, local, SyncOrchestratorState.Downloading);
                }
                State = SyncOrchestratorState.Ready;
            }
            catch
            {
                State = cancelRequested ? SyncOrchestratorState.Canceled : SyncOrchestratorState.Ready;
                throw;
            }
            statistics.SyncEndTime = DateTime.Now;
            return statistics;
        }

        private int Run(KnowledgeSyncProvider source, KnowledgeSyncProvider destination, SyncOrchestratorState state)
        {
            State = state;
            SyncProviderPosition sourcePosition = source == LocalProvider ? SyncProviderPosition.Local : SyncProviderPosition.Remote;
            SyncProviderPosition destinationPosition = sourcePosition == SyncProviderPosition.Local ? SyncProviderPosition.Remote : SyncProviderPosition.Local;
            SyncSessionContext sourceContext = new SyncSessionContext(source.IdFormats, sourcePosition);
            SyncSessionContext destinationContext = new SyncSessionContext(destination.IdFormats, destinationPosition);
            SyncSessionStatistics sessionStatistics = new SyncSessionStatistics();
            int applied = 0;
            source.BeginSession(sourcePosition, sourceContext);
            destination.BeginSession(destinationPosition, destinationContext);
            bool ended = false;
            try
            {
                uint batchSize;
                SyncKnowledge destinationKnowledge;
                destination.GetSyncBatchParameters(out batchSize, out destinationKnowledge);
                ChangeBatch batch;
                do
                {
                    CheckCancel();
                    object dataRetriever;
                    batch = source.GetChangeBatch(batchSize, destinationKnowledge, out dataRetriever);
                    CheckCancel();
                    destination.ProcessChangeBatch(destination.Configuration.ConflictResolutionPolicy, batch, dataRetriever,
                        destination.DestinationCallbacks, sessionStatistics);
                    applied += batch.Count();
                }
                while (!batch.IsLastBatch);
                ended = true;
                source.EndSession(sourceContext);
                destination.EndSession(destinationContext);
            }
            finally
            {
                if (!ended)
                {
                    EndQuietly(source, sourceContext);
                    EndQuietly(destination, destinationContext);
                }
            }
            return applied;
        }

        private void CheckCancel()
        {
            if (cancelRequested)
            {
                throw new SyncAbortedException("The sync is cancelled");
            }
        }

        private static void EndQuietly(KnowledgeSyncProvider provider, SyncSessionContext context)
        {
            try
            {
                provider.EndSession(context);
            }
            catch (Exception)
            {
                // The first failure is the one passed on.
            }
        }
    }
}
