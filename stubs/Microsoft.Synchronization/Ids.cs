// Stand-in for the Sync Framework core (Microsoft.Synchronization): ids, versions, id formats and
// the enums that the providers and the orchestrator share.
using System;
using System.Linq;

namespace Microsoft.Synchronization
{
    // Deleted is a bit of its own: the FTP store tests it with "&".
    public enum ChangeKind { Update, Deleted, UnknownItem }
    public enum SaveChangeAction { Create, UpdateVersionOnly, UpdateVersionAndData, UpdateVersionAndMergeData, DeleteAndStoreTombstone, DeleteAndRemoveTombstone }
    public enum ConflictResolutionPolicy { ApplicationDefined, DestinationWins, SourceWins }
    public enum ConflictResolutionAction { SkipChange, DestinationWins, SourceWins, Merge, SaveConflict }
    public enum SyncDirectionOrder { Upload, Download, UploadAndDownload, DownloadAndUpload }
    public enum SyncOrchestratorState { Ready, Uploading, Downloading, UploadingAndDownloading, DownloadingAndUploading, Canceling, Canceled }
    public enum SyncProviderPosition { Unknown, Local, Remote }
    public enum SessionProgressStage { ChangeDetection, ChangeEnumeration, ChangeApplication, PreProcessingChanges = ChangeDetection, ProcessingChanges = ChangeEnumeration, PostProcessingChanges = ChangeApplication, Detecting = ChangeDetection, Reconciling = ChangeApplication, Completed }

    /// <summary>A 16-byte-prefix-free global id: a number followed by a Guid (24 bytes).</summary>
    [Serializable]
    public class SyncGlobalId
    {
        public ulong Prefix { get; private set; }
        public Guid UniqueId { get; private set; }

        public SyncGlobalId(ulong prefix, Guid uniqueId)
        {
            Prefix = prefix;
            UniqueId = uniqueId;
        }

        public byte[] GetBytes()
        {
            byte[] bytes = new byte[24];
            BitConverter.GetBytes(Prefix).CopyTo(bytes, 0);
            UniqueId.ToByteArray().CopyTo(bytes, 8);
            return bytes;
        }
    }

    /// <summary>An id of a replica or an item, compared by its bytes.</summary>
    [Serializable]
    public class SyncId : IComparable<SyncId>
    {
        private readonly byte[] id;
        private readonly bool isVariableLength;

        public SyncId(byte[] id, bool isVariableLength)
        {
            this.id = (byte[])id.Clone();
            this.isVariableLength = isVariableLength;
        }

        public SyncId(Guid id) : this(id.ToByteArray(), false) { }
        public SyncId(SyncGlobalId id) : this(id.GetBytes(), false) { }
        public SyncId(ulong id) : this(BitConverter.GetBytes(id), false) { }
        public SyncId(string id) : this(System.Text.Encoding.Unicode.GetBytes(id), true) { }

        public bool IsVariableLength { get { return isVariableLength; } }
        public byte[] RawId { get { return (byte[])id.Clone(); } }

        public Guid GetGuidId()
        {
            return new Guid(id.Take(16).ToArray());
        }

        public string GetStringId()
        {
            return System.Text.Encoding.Unicode.GetString(id);
        }

        public override bool Equals(object obj)
        {
            SyncId other = obj as SyncId;
            return !ReferenceEquals(other, null) && id.SequenceEqual(other.id);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (byte b in id)
            {
                hash = hash * 31 + b;
            }
            return hash;
        }

        public int CompareTo(SyncId other)
        {
            for (int i = 0; i < Math.Min(id.Length, other.id.Length); i++)
            {
                if (id[i] != other.id[i])
                {
                    return id[i].CompareTo(other.id[i]);
                }
            }
            return id.Length.CompareTo(other.id.Length);
        }

        public static bool operator ==(SyncId a, SyncId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(SyncId a, SyncId b)
        {
            return !(a == b);
        }

        public static explicit operator SyncId(byte[] id)
        {
            return new SyncId(id, false);
        }

        public static explicit operator SyncId(Guid id)
        {
            return new SyncId(id);
        }

        public override string ToString()
        {
            return isVariableLength ? GetStringId() : BitConverter.ToString(id).Replace("-", string.Empty);
        }
    }

    /// <summary>A version: the key of the replica that made it (0 is the owning replica) and its tick.</summary>
    [Serializable]
    public class SyncVersion
    {
        public static readonly SyncVersion UnknownVersion = new SyncVersion(uint.MaxValue, ulong.MaxValue);

        public uint ReplicaKey { get; private set; }
        public ulong TickCount { get; private set; }

        public SyncVersion(uint replicaKey, ulong tickCount)
        {
            ReplicaKey = replicaKey;
            TickCount = tickCount;
        }

        public override bool Equals(object obj)
        {
            SyncVersion other = obj as SyncVersion;
            return other != null && other.ReplicaKey == ReplicaKey && other.TickCount == TickCount;
        }

        public override int GetHashCode()
        {
            return ReplicaKey.GetHashCode() ^ TickCount.GetHashCode();
        }

        public override string ToString()
        {
            return ReplicaKey + ":" + TickCount;
        }
    }

    [Serializable]
    public class SyncIdFormat
    {
        public bool IsVariableLength { get; set; }
        public ushort Length { get; set; }
    }

    [Serializable]
    public class SyncIdFormatGroup
    {
        public SyncIdFormat ItemIdFormat { get; private set; }
        public SyncIdFormat ReplicaIdFormat { get; private set; }
        public SyncIdFormat ChangeUnitIdFormat { get; private set; }

        public SyncIdFormatGroup()
        {
            ItemIdFormat = new SyncIdFormat();
            ReplicaIdFormat = new SyncIdFormat();
            ChangeUnitIdFormat = new SyncIdFormat();
        }
    }

    public class SyncException : Exception
    {
        public SyncException() { }
        public SyncException(string message) : base(message) { }
        public SyncException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>Thrown by a provider to stop the session; the orchestrator ends both sessions and passes it on.</summary>
    public class SyncAbortedException : SyncException
    {
        public SyncAbortedException() : base("The sync is cancelled") { }
        public SyncAbortedException(string message) : base(message) { }
        public SyncAbortedException(string message, Exception inner) : base(message, inner) { }
    }
}
