using System;
using System.Collections.Generic;

namespace QUARARO
{
    /// <summary>The arguments of one QUARARO request: the partner, the sync type and the item.</summary>
    public class QUARAROArgs : EventArgs
    {
        public QUARAROArgs(string partnerId, SyncType type)
        {
            PartnerID = partnerId;
            Type = type;
            ItemID = string.Empty;
            ItemData = string.Empty;
        }

        public string PartnerID { get; set; }
        public SyncType Type { get; set; }
        public string ItemID { get; set; }
        /// <summary>The item's lines (vCard or iCalendar), joined by TcpServer.SEPARATOR.</summary>
        public string ItemData { get; set; }
    }

    /// <summary>One changed item in a change list.</summary>
    [Serializable]
    public class ChangeInfo
    {
        public ChangeInfo() { }

        public ChangeInfo(string id, ChangeKind kind)
        {
            ID = id;
            Kind = kind;
        }

        public string ID;
        public ChangeKind Kind;
    }

    /// <summary>How a sync type is served: the method and where.</summary>
    [Serializable]
    public class ServerInfo
    {
        public SupportedSyncType SyncType;
        public SupportedSyncMethod SyncMethod;
        public string IP = string.Empty;
        public int Port;
    }

    /// <summary>A conflict sent to the device: both versions' ids, changes, times and field lists.</summary>
    [Serializable]
    public class ConflictInfo
    {
        public string LocalProvider = string.Empty;
        public string RemoteProvider = string.Empty;
        public string LocalId = string.Empty;
        public string RemoteId = string.Empty;
        public string LocalUri = string.Empty;
        public string RemoteUri = string.Empty;
        public SyncChangeKind LocalChange;
        public SyncChangeKind RemoteChange;
        public DateTime LocalChangeTime;
        public DateTime RemoteChangeTime;
        public TransferObjectType ObjectType;
        public List<string> LocalItemInfoList = new List<string>();
        public List<string> RemoteItemInfoList = new List<string>();
    }

    /// <summary>The device's answer to a conflict.</summary>
    [Serializable]
    public class ConflictResolutionSave
    {
        public ConflictResolutionSave() { }

        public ConflictResolutionSave(string localId, string remoteId, SyncConflictResolutionAction action)
        {
            LocalId = localId;
            RemoteId = remoteId;
            Action = action;
        }

        public SyncConflictResolutionAction Action;
        public string LocalId = string.Empty;
        public string RemoteId = string.Empty;
    }

    /// <summary>An item a sync skipped: its URI, what it is, and the error (0: skipped only).</summary>
    [Serializable]
    public class SkippedItem
    {
        public SkippedItem() { }

        public SkippedItem(string uri, string info, int errorCode)
        {
            URI = uri;
            Info = info;
            ErrorCode = errorCode;
        }

        public string URI;
        public string Info;
        public int ErrorCode;
    }
}
