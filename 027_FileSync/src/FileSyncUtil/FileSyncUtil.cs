using System;
using System.IO;

namespace FileSyncUtil
{
    /// <summary>
    /// Helpers shared by the folder (FileSyncEngine) and FTP (FtpSyncEngine) syncs.
    /// </summary>
    public class FileSyncUtil
    {
        /// <summary>
        /// The folder on this PC that keeps the sync metadata of a device, for destinations that
        /// cannot hold it themselves: %LOCALAPPDATA%\Alririo\EvreLin\Data\FileSync\{device GUID}.
        /// It is created when missing.
        /// </summary>
        public static string GetRemoteMetadataDir(string deviceGuid)
        {
            string dir = Path.Combine(Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + @"\Alririo\EvreLin\Data\FileSync", deviceGuid);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Error codes of skipped items. Anything but ERROR_SUCCESS is a failure.
    /// </summary>
    public static class Error
    {
        public const int ERROR_SUCCESS = 0;
    }

    /// <summary>
    /// An item that a sync left out: its path relative to the sync folder, the full path shown to
    /// the user, and the error code ("Error_0x{code:X4}" in ErrorCodes).
    /// </summary>
    public class SkipItemInfo
    {
        public string URI;
        public string Info;
        public int ErrorCode;

        public SkipItemInfo(string uri, string info, int errorCode)
        {
            URI = uri;
            Info = info;
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// How an item changed on one side of a conflict.
    /// </summary>
    public enum SyncChangeKind
    {
        None = 0,
        Update = 1,
        Delete = 2,
        Neutral = 3,

        Modified = Update,
        Deleted = Delete,
    }

    /// <summary>
    /// The choice for a conflict. The dialog, the engines and the stores name the same choice in
    /// their own words; those names are aliases of one value, so that a choice made in the dialog
    /// reaches the store that applies it. Local is the PC side (the engine's source), remote the
    /// device side.
    /// </summary>
    public enum SyncConflictResolutionAction
    {
        /// <summary>Neither side changes now; the conflict comes back at the next sync.</summary>
        SkipChange = 0,
        /// <summary>The local version replaces the remote one.</summary>
        LocalWins = 1,
        /// <summary>The remote version replaces the local one.</summary>
        RemoteWins = 2,
        /// <summary>The incoming version is applied, as the Sync Framework's merge.</summary>
        Merge = 3,
        /// <summary>The version written last wins.</summary>
        KeepNewer = 4,
        /// <summary>Both versions are kept on both sides: the older one under a new name.</summary>
        ResolveAsKeepBoth = 5,
        /// <summary>Backup: the destination file is kept under a new name beside the copy.</summary>
        KeepBothFilesUnidirectional = 6,

        Skip = SkipChange,
        SkipAll = SkipChange,
        Defer = SkipChange,
        DoNothing = SkipChange,
        ConflictResolutionSkip = SkipChange,
        ApplyLocal = LocalWins,
        ResolveAsLocalWins = LocalWins,
        ReplaceByLocalBidirectional = LocalWins,
        ConflictResolutionOverwriteBySource = LocalWins,
        ConflictResolutionOverwriteAllBySource = LocalWins,
        Source = LocalWins,
        ApplyRemote = RemoteWins,
        ResolveAsRemoteWins = RemoteWins,
        ReplaceByRemoteUnidirectional = RemoteWins,
        ConflictResolutionOverwriteByDestination = RemoteWins,
        ConflictResolutionOverwriteAllByDestination = RemoteWins,
        Destination = RemoteWins,
        KeepRemote = RemoteWins,
        ConflictResolutionMerge = Merge,
        LatestWins = KeepNewer,
        KeepBothFilesBidirectional = ResolveAsKeepBoth,
        SaveAsFile = ResolveAsKeepBoth,
        Rename = KeepBothFilesUnidirectional,
    }

    /// <summary>
    /// A choice made for one conflict, found again by the two item ids at the next run.
    /// </summary>
    public class ConflictResolutionSave
    {
        public string LocalId;
        public string RemoteId;
        public SyncConflictResolutionAction Action;

        public ConflictResolutionSave(string localId, string remoteId, SyncConflictResolutionAction action)
        {
            LocalId = localId;
            RemoteId = remoteId;
            Action = action;
        }
    }

    /// <summary>
    /// One conflict as the controllers report it: the item ids, the paths relative to each sync
    /// folder, the times, sizes and kinds of change of both sides, and the choice that the handler
    /// sets (SkipChange unless set). LocalPath and RemotePath are the two sync folders, which the
    /// engines fill in.
    /// </summary>
    public class SyncConflictEventArgs : EventArgs
    {
        public string LocalId;
        public string RemoteId;
        public string LocalUri;
        public string RemoteUri;
        public DateTime LocalModifiedTime;
        public DateTime RemoteModifiedTime;
        public long LocalSize;
        public long RemoteSize;
        public SyncChangeKind LocalChange;
        public SyncChangeKind RemoteChange;
        public string LocalPath;
        public string RemotePath;
        public SyncConflictResolutionAction ResolutionAction;

        public SyncConflictEventArgs(string localId, string remoteId, string localUri, string remoteUri,
            DateTime localModifiedTime, DateTime remoteModifiedTime, long localSize, long remoteSize,
            SyncChangeKind localChange, SyncChangeKind remoteChange)
        {
            LocalId = localId;
            RemoteId = remoteId;
            LocalUri = localUri;
            RemoteUri = remoteUri;
            LocalModifiedTime = localModifiedTime;
            RemoteModifiedTime = remoteModifiedTime;
            LocalSize = localSize;
            RemoteSize = remoteSize;
            LocalChange = localChange;
            RemoteChange = remoteChange;
        }
    }
}
