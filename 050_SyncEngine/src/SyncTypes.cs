using System;

namespace SyncEngine
{
    /// <summary>
    /// A record that two providers exchange (a contact or a calendar item): it can be merged into
    /// another record, matched by its key field, and backed up as a file.
    /// </summary>
    public interface ITransferClass
    {
        object Merge(object tc);
        string KeyField();
        void Backup(string path);
    }

    /// <summary>The schedule of a pair, stored as a number in the pair table.</summary>
    public enum ScheduleSync
    {
        Never = 0,
        OneHour,
        TwoHour,
        FourHour,
        EightHour,
        TwelveHour,
        OneDay,
        OneWeek,
        NONE = Never,
        Manually = Never,
        None = Never,
        SyncAll1Hour = OneHour,
        SyncAll2Hours = TwoHour,
        SyncAll4Hours = FourHour,
        SyncAll8Hours = EightHour,
        SyncAll12Hours = TwelveHour,
        SyncAllEveryday = OneDay,
        SyncAllEveryWeek = OneWeek
    }

    /// <summary>How an item changed on one side of a conflict.</summary>
    public enum SyncChangeKind
    {
        DestinationChangeDominates,
        Create,
        Update,
        Delete,
        Add = Create
    }

    /// <summary>How a conflict is settled: by the user, the pair's default or the device.</summary>
    public enum SyncConflictResolutionAction
    {
        Skip,
        LocalWins,
        DeviceWins,
        Merge,
        LastWriteWin,
        UseLocal = LocalWins,
        UseRemote = DeviceWins
    }

    /// <summary>The stages that SyncProgress reports.</summary>
    public enum SyncProgressStage
    {
        ChangeDetection,
        ChangeEnumeration,
        ChangeApplication,
        Completed,
        Start,
        Process,
        End,
        EnumeratingChanges = ChangeEnumeration,
        ReconcilingChanges = ChangeApplication
    }

    /// <summary>What a QUARARO server session is doing, as QUARAROStatusChanged reports it.</summary>
    public enum QUARAROStatus
    {
        None,
        Init,
        ListChanges,
        GetItem,
        CreateItem,
        UpdateItem,
        DeleteItem,
        Finish
    }

    /// <summary>Where a provider's work runs: in this process, on the device, or either.</summary>
    public enum CodePosition
    {
        Local,
        Remote,
        Any
    }

    /// <summary>Why a provider could not hand over or save one item.</summary>
    public enum SyncErrorCodes
    {
        SyncErrorCodes_Success = 0,
        SyncErrorCodes_ConvertDataFail = 0x5001,
        SyncErrorCodes_ConvertLocalDataFail = 0x5002,
        SyncErrorCodes_MissingItem = 0x5003,
        SyncErrorCodes_UpdateFail = 0x5004
    }

    public class SyncData
    {
        public enum TransferObjectType
        {
            Undefined,
            Contact,
            Calendar,
            File
        }
    }

    /// <summary>Thrown by SyncPair when the sync was cancelled.</summary>
    public class SyncCancelledException : Exception
    {
        public SyncCancelledException() : base("The sync is cancelled") { }
        public SyncCancelledException(string message) : base(message) { }
    }

    /// <summary>An item that a sync skipped: its URI, what it is, and why (0: skipped, else an error code).</summary>
    public class SkipItemInfo
    {
        public SkipItemInfo(string uri, string info, int errorCode)
        {
            URI = uri;
            Info = info;
            ErrorCode = errorCode;
        }

        public string URI { get; set; }
        public string Info { get; set; }
        public int ErrorCode { get; set; }
    }

    public class ChangeDetectedEventArgs : EventArgs
    {
        public ChangeDetectedEventArgs() { }

        public ChangeDetectedEventArgs(string itemUri)
        {
            ItemUri = itemUri;
        }

        public string ItemUri { get; private set; }
    }

    /// <summary>A conflict between the local and the remote version of an item, and how to settle it.</summary>
    public class ConflictDetectedEventArgs : EventArgs
    {
        public ConflictDetectedEventArgs(string localProvider, string remoteProvider, string localId, string remoteId,
            string localUri, string remoteUri, SyncChangeKind localChange, SyncChangeKind remoteChange,
            DateTime localChangeTime, DateTime remoteChangeTime, SyncData.TransferObjectType objectType,
            object localObject, object remoteObject)
        {
            LocalProvider = localProvider;
            RemoteProvider = remoteProvider;
            LocalId = localId;
            RemoteId = remoteId;
            LocalUri = localUri;
            RemoteUri = remoteUri;
            LocalChange = localChange;
            RemoteChange = remoteChange;
            LocalChangeTime = localChangeTime;
            RemoteChangeTime = remoteChangeTime;
            ObjectType = objectType;
            LocalObject = localObject;
            RemoteObject = remoteObject;
            ResolutionAction = SyncConflictResolutionAction.Skip;
        }

        public string LocalProvider { get; set; }
        public string RemoteProvider { get; set; }
        public string LocalId { get; set; }
        public string RemoteId { get; set; }
        public string LocalUri { get; set; }
        public string RemoteUri { get; set; }
        public SyncChangeKind LocalChange { get; set; }
        public SyncChangeKind RemoteChange { get; set; }
        public DateTime LocalChangeTime { get; set; }
        public DateTime RemoteChangeTime { get; set; }
        public SyncData.TransferObjectType ObjectType { get; set; }
        public object LocalObject { get; set; }
        public object RemoteObject { get; set; }
        public SyncConflictResolutionAction ResolutionAction { get; set; }
    }
}
