// Stand-in for the Sync Framework core (Microsoft.Synchronization): item changes, change batches,
// the contexts handed to providers, the event arguments and the callbacks that raise them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Synchronization
{
    /// <summary>One item's change: its id, kind and versions in the key space of the replica that sends it.</summary>
    public class ItemChange
    {
        public ItemChange(SyncIdFormatGroup idFormats, SyncId sourceReplicaId, SyncId itemId, ChangeKind changeKind,
            SyncVersion creationVersion, SyncVersion changeVersion)
        {
            IdFormats = idFormats;
            SourceReplicaId = sourceReplicaId;
            ItemId = itemId;
            ChangeKind = changeKind;
            CreationVersion = creationVersion;
            ChangeVersion = changeVersion;
            WorkEstimate = 1;
        }

        public SyncIdFormatGroup IdFormats { get; private set; }
        public SyncId SourceReplicaId { get; private set; }
        public SyncId ItemId { get; private set; }
        public ChangeKind ChangeKind { get; private set; }
        public SyncVersion CreationVersion { get; private set; }
        public SyncVersion ChangeVersion { get; private set; }
        public uint WorkEstimate { get; set; }
    }

    /// <summary>
    /// The changes a source sends in one batch, with the knowledge they were made with
    /// (EndUnorderedGroup), which the destination learns once the changes are applied.
    /// </summary>
    public class ChangeBatch : IEnumerable<ItemChange>
    {
        private readonly List<ItemChange> changes = new List<ItemChange>();

        public ChangeBatch(SyncIdFormatGroup idFormats, SyncKnowledge destinationKnowledge, ForgottenKnowledge sourceForgottenKnowledge)
        {
            IdFormats = idFormats;
            DestinationKnowledge = destinationKnowledge;
            SourceForgottenKnowledge = sourceForgottenKnowledge;
        }

        public SyncIdFormatGroup IdFormats { get; private set; }
        public SyncKnowledge DestinationKnowledge { get; private set; }
        public ForgottenKnowledge SourceForgottenKnowledge { get; private set; }
        public SyncKnowledge LearnedKnowledge { get; private set; }
        public bool IsLastBatch { get; private set; }
        public bool IsEmpty { get { return changes.Count == 0; } }
        public uint BatchWorkEstimate { get; set; }
        public uint RemainingSessionWorkEstimate { get; set; }

        public void BeginUnorderedGroup() { }

        public void AddChanges(IEnumerable<ItemChange> itemChanges)
        {
            changes.AddRange(itemChanges);
        }

        public void EndUnorderedGroup(SyncKnowledge madeWithKnowledge, bool isLastBatch)
        {
            LearnedKnowledge = madeWithKnowledge.Clone();
            if (isLastBatch)
            {
                IsLastBatch = true;
            }
        }

        public void SetLastBatch()
        {
            IsLastBatch = true;
        }

        public IEnumerator<ItemChange> GetEnumerator()
        {
            return changes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Full enumeration is never asked for here: tombstones are never forgotten.</summary>
    public class FullEnumerationChangeBatch : ChangeBatch
    {
        public FullEnumerationChangeBatch(SyncIdFormatGroup idFormats, SyncKnowledge destinationKnowledge, ForgottenKnowledge sourceForgottenKnowledge)
            : base(idFormats, destinationKnowledge, sourceForgottenKnowledge) { }
    }

    public class SyncProviderConfiguration
    {
        public ConflictResolutionPolicy ConflictResolutionPolicy { get; set; }
    }

    public class SyncSessionContext
    {
        public SyncSessionContext(SyncIdFormatGroup idFormats, SyncProviderPosition position)
        {
            IdFormats = idFormats;
            Position = position;
        }

        public SyncIdFormatGroup IdFormats { get; private set; }
        public SyncProviderPosition Position { get; private set; }
    }

    public class SyncSessionStatistics
    {
        public uint ChangesApplied { get; internal set; }
        public uint ChangesFailed { get; internal set; }
    }

    public class SyncOperationStatistics
    {
        public DateTime SyncStartTime { get; internal set; }
        public DateTime SyncEndTime { get; internal set; }
        public int UploadChangesApplied { get; internal set; }
        public int UploadChangesFailed { get; internal set; }
        public int UploadChangesTotal { get { return UploadChangesApplied + UploadChangesFailed; } }
        public int DownloadChangesApplied { get; internal set; }
        public int DownloadChangesFailed { get; internal set; }
        public int DownloadChangesTotal { get { return DownloadChangesApplied + DownloadChangesFailed; } }
    }

    /// <summary>Why an item could not be saved; the item stays unknown to the destination and is sent again.</summary>
    public class RecoverableErrorData
    {
        public RecoverableErrorData(Exception exception)
        {
            Exception = exception;
        }

        public RecoverableErrorData(Exception exception, string itemDisplayName, string errorDescription)
        {
            Exception = exception;
            ItemDisplayName = itemDisplayName;
            ErrorDescription = errorDescription;
        }

        public Exception Exception { get; private set; }
        public string ItemDisplayName { get; private set; }
        public string ErrorDescription { get; private set; }
    }

    public class LoadChangeContext
    {
        public LoadChangeContext(ItemChange itemChange)
        {
            ItemChange = itemChange;
        }

        public ItemChange ItemChange { get; private set; }
        public RecoverableErrorData RecoverableError { get; private set; }

        public void RecordRecoverableErrorForChange(RecoverableErrorData recoverableErrorData)
        {
            RecoverableError = recoverableErrorData;
        }
    }

    /// <summary>What SaveItemChange gets beside the change: the source's data, loaded on first read.</summary>
    public class SaveChangeContext
    {
        private readonly Func<object> loadData;
        private bool loaded;
        private object changeData;
        private readonly Func<SyncKnowledge> updatedKnowledge;
        private readonly ForgottenKnowledge forgottenKnowledge;

        internal SaveChangeContext(Func<object> loadData, Func<SyncKnowledge> updatedKnowledge, ForgottenKnowledge forgottenKnowledge)
        {
            this.loadData = loadData;
            this.updatedKnowledge = updatedKnowledge;
            this.forgottenKnowledge = forgottenKnowledge;
        }

        public object ChangeData
        {
            get
            {
                if (!loaded)
                {
                    changeData = loadData();
                    loaded = true;
                }
                return changeData;
            }
        }

        public RecoverableErrorData RecoverableError { get; private set; }

        public void RecordRecoverableErrorForItem(RecoverableErrorData recoverableErrorData)
        {
            RecoverableError = recoverableErrorData;
        }

        public void SetChangeData(object data)
        {
            changeData = data;
            loaded = true;
        }

        /// <summary>The destination knowledge with this item's new version in it.</summary>
        public void GetUpdatedDestinationKnowledge(out SyncKnowledge knowledge, out ForgottenKnowledge forgotten)
        {
            knowledge = updatedKnowledge();
            forgotten = forgottenKnowledge;
        }
    }

    /// <summary>Change units are not used by the providers of this program.</summary>
    public class SaveChangeWithChangeUnitsContext
    {
        public object ChangeData { get; internal set; }
    }

    public class ItemConflictingEventArgs : EventArgs
    {
        public ItemConflictingEventArgs(ItemChange sourceChange, ItemChange destinationChange, Func<object> sourceChangeData)
        {
            SourceChange = sourceChange;
            DestinationChange = destinationChange;
            this.sourceChangeData = sourceChangeData;
            Resolution = ConflictResolutionAction.SkipChange;
        }

        private readonly Func<object> sourceChangeData;

        public ItemChange SourceChange { get; private set; }
        public ItemChange DestinationChange { get; private set; }
        public object SourceChangeData { get { return sourceChangeData(); } }
        public ConflictResolutionAction Resolution { get; private set; }
        internal bool ResolutionSet { get; private set; }

        public void SetResolutionAction(ConflictResolutionAction action)
        {
            Resolution = action;
            ResolutionSet = true;
        }
    }

    public class ItemChangingEventArgs : EventArgs
    {
        public ItemChangingEventArgs(ItemChange item, SaveChangeAction action)
        {
            Item = item;
            Action = action;
        }

        public ItemChange Item { get; private set; }
        public SaveChangeAction Action { get; private set; }
    }

    public class ItemChangeSkippedEventArgs : EventArgs
    {
        public ItemChangeSkippedEventArgs(ItemChange item, RecoverableErrorData error)
        {
            Item = item;
            RecoverableError = error;
        }

        public ItemChange Item { get; private set; }
        public RecoverableErrorData RecoverableError { get; private set; }
    }

    public class SyncStagedProgressEventArgs : EventArgs
    {
        public SyncStagedProgressEventArgs(SyncProviderPosition reportingProvider, SessionProgressStage stage, uint completedWork, uint totalWork)
        {
            ReportingProvider = reportingProvider;
            Stage = stage;
            CompletedWork = completedWork;
            TotalWork = totalWork;
        }

        public SyncProviderPosition ReportingProvider { get; private set; }
        public SessionProgressStage Stage { get; private set; }
        public uint CompletedWork { get; private set; }
        public uint TotalWork { get; private set; }
    }

    /// <summary>The events a provider raises while changes are applied to it.</summary>
    public class SyncCallbacks
    {
        public event EventHandler<ItemConflictingEventArgs> ItemConflicting;
        public event EventHandler<ItemChangingEventArgs> ItemChanging;
        public event EventHandler<ItemChangeSkippedEventArgs> ItemChangeSkipped;
        public event EventHandler<SyncStagedProgressEventArgs> ProgressChanged;

        public virtual void OnItemConflicting(ItemConflictingEventArgs args)
        {
            EventHandler<ItemConflictingEventArgs> handler = ItemConflicting;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public virtual void OnItemChanging(ItemChangingEventArgs args)
        {
            EventHandler<ItemChangingEventArgs> handler = ItemChanging;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public virtual void OnItemChangeSkipped(ItemChangeSkippedEventArgs args)
        {
            EventHandler<ItemChangeSkippedEventArgs> handler = ItemChangeSkipped;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public virtual void OnProgressChanged(SyncStagedProgressEventArgs args)
        {
            EventHandler<SyncStagedProgressEventArgs> handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
