using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace QUARARO
{
    #region Enumerators

    /// <summary>
    /// None is -1 so that Create keeps the value 0; the values may travel as plain integers, so
    /// renumbering breaks peers.
    /// </summary>
    public enum ChangeKind
    {
        None = -1,
        Create = 0,
        Update = 1,
        Delete = 2,
        // the spellings of the providers
        Add = Create,
        Added = Create,
        New = Create,
        Modification = Update,
        Modified = Update,
        Replace = Update,
        Deletion = Delete,
        Deleted = Delete,
        Remove = Delete,
        Removed = Delete
    }

    /// <summary>
    /// Members after None take implicit sequential values, so inserting or reordering one shifts
    /// every later code seen by the remote side; append new commands at the end.
    /// </summary>
    public enum CommandType
    {
        None = 0,
        GetSyncSupportList,  // x[empty] => x[Supported] then x[Not_Support/ServerInfo]
        InitSyncPIM,       // x[PartnerID, int], x[SupportedSyncType:PIMSync] => x[int:SyncType, ServerInfo] or x[Not_Support]
        InitSyncFile,      // x[PartnerID, int], x[SupportedSyncType:FileSync] => x[int:SyncType, ServerInfo] or x[Not_Support]
        PIMSyncInit,       // x[SyncType] => 200[SyncProgress/SyncStatus] or x[Not_Ready]
        FileSyncInit,      // x[SyncType] => 200[SyncProgress/SyncStatus] or x[Not_Ready]
        IsSupportTimeStamp, // x[PartnerID, SyncType] => x[Yes/No]
        GetChangeList,     // x[SyncType, bool] x[changeKind] => x[List<ChangeInfo>]
        /// <summary>
        /// Carries no request/response note of its own, unlike the commands around it.
        /// </summary>
        GetChangeListByTimeStamp,
        GetItemData,       // x[changeInfo] => x[Size, data] (data must be base64 encoded)
        CreateItemData,     // x[int:size, VcalendarString/data] => x[Newly created Item ID]
        UpdateItemData, // x[int:size, VcalendarString/data, id] => x[OK/Fail]
        DeleteItem,    // x[changeInfo/id] => x[OK/Fail]
        ResetStatus,       // x[PartnerID, SyncType] 
        Finish,        // x[PartnerID] 
        ProgressReport,    // x[PartnerID, SyncType, bool, int:completedWork, int:totalWork]
        ResetServerStatus, // none => none
        TriggerRemoteSync, // PartnerID, SyncType=>none
        ConflictInfo,      // {PartnerID, ConflictInfo}=>{List<ConflictResolutionSave>}
        ErrorReport,      // {PartnerID, ErrorInfo}=>{OK/Fail}
        SkippedItemsReport // PartnerID, SkippedItems=>{OK/Fail}
    }

    public enum ErrorCode
    {
        None = 0,
    	/// <summary>
    	/// Flag values, so a caller can combine them with bitwise OR and test each bit on its own;
    	/// None (0) sets no bit.
    	/// </summary>
    	Bad = 1 << 0,
	    Failed = 1 << 1,
        // the names the server uses
        SUCCESS = None,
        SYNCSERVER_INTERNAL_ERROR = Failed,
        SYNCSERVER_ALREADY_SERVING = Failed
    }

    public enum ServerStatus
    {
        None,
        Start,
        Stop,
        ConnStart,
        ConnStop,
        Timeout,
        IDLE = Timeout
    }

    public enum SupportedSyncMethod
    {
        None,
        FTP,
        Samba,
        TCP,
        ContactsAndCalendarPushing = TCP
    }


    public enum SupportedSyncType
    {
        None,
        PIMSync,
        FileSync,
        AdvancedQUARARO = PIMSync,
        FilePushing = FileSync
    }


    /// <summary>
    /// Update covers both add and modify, so a receiver cannot tell a new item from a changed one
    /// by this value alone.
    /// </summary>
    public enum SyncChangeKind
    {
        Update,    // == Add or Modify
        Deleted,
        UnknownItem,  // Statement of the change is that item "x" is not known. 
        Create = Update,
        Delete = Deleted
    }

    public enum SyncConflictResolutionAction
    {
        SkipChange,
        LocalWins,
        RemoteWins,
        Merge,
        KeepNewer,
        Skip = SkipChange,
        DeviceWins = RemoteWins,
        LastWriteWin = KeepNewer
    }


    /// <summary>
    /// Synchronization progress report stage.
    /// </summary>
    public enum SyncProgressStage
    {
        /// <summary>
        /// Detecting type of sync session performed in the previous cycle;
        /// detecting changes made since the previous sync session.
        /// </summary>
        ChangeDetection,


        /// <summary>
        /// Enumerating the changes detected in ChangeDetection stage.
        /// </summary>
        ChangeEnumeration,


        /// <summary>
        /// Applying detected changes.
        /// </summary>
        ChangeApplication,
    }

    public enum SyncProviderPosition
    {
        /// <summary>
        /// The sync provider in the local device
        /// </summary>
        Local,
        /// <summary>
        /// The sync provider in the remote device
        /// </summary>
        Remote,
        /// <summary>
        /// The sync provider whose position is unknown.
        /// </summary>
        Unknown,
        Source = Remote,
        Destination = Unknown
    }

    /// <summary>
    /// None is -1, which leaves Contacts at 0; adding a member before File changes File's value.
    /// </summary>
    public enum SyncType
    {
        None = -1,
        Contacts,
		Calendar,
		Tasks,
        File,
        NA = None,
        NO_SYNC = None,
        Contact = Contacts,
        Task = Tasks,
        To_do = Tasks
    }

    public enum TransferObjectType
    {
        Unknown,
        BraraRo,
		TalvaLin,
        CallaTo,
        Undefined = Unknown,
        Contact = BraraRo,
        Calendar = TalvaLin,
        File = CallaTo
    }
    #endregion Enumerators

    #region Delegates

    #region Events
    /// <summary>
    /// Handlers report results through ref parameters rather than a return value, so the server
    /// reads conflictRes and error after the call; leaving error at None means success.
    /// </summary>
    public delegate void ConflictHandler(
        object sender,
        string partnerId,
        List<ConflictInfo> conflictInfo,
        ref List<ConflictResolutionSave> conflictRes,
        ref ErrorCode error);

    /// <summary>
    /// The handler sets id to the identifier of the newly created item, which the CreateItemData
    /// reply sends back.
    /// </summary>
    public delegate void CreateItemHandler(
        object sender,
        QUARAROArgs args,
        ref string id,
        ref ErrorCode error);

    /// <summary>
    /// errorCode here is a plain int, distinct from the ErrorCode result the handler sets in error.
    /// </summary>
    public delegate void ErrorReportHandler(
        object sender,
        string partnerId,
        int errorCode,
        ref ErrorCode error);

    public delegate void GetChangesHandler(
        object sender,
        QUARAROArgs args,
        ref List<ChangeInfo> changeList,
        ref ErrorCode error);

    /// <summary>
    /// size and data are both returned; per the GetItemData note the data must be base64 encoded.
    /// </summary>
    public delegate void GetItemHandler(
        object sender,
        QUARAROArgs args,
        ref int size,
        ref string data,
        ref ErrorCode error);

    public delegate void InitSyncHandler(
        object sender,
        string partnerId,
        SupportedSyncType type,
        ref List<ServerInfo> infoList,
        ref ErrorCode error);

    public delegate void IsOkHandler(
        object sender,
        QUARAROArgs args,
        ref ErrorCode error);

    /// <summary>
    /// completedWork and totalWork are raw counts, e.g. 30 of 120 gives 25% done; when totalWork is
    /// 0 a percentage can't be derived.
    /// </summary>
    public delegate void ProgressReportHandler(
        object sender,
        string partnerId,
        SyncType type,
        SyncProviderPosition position,
        SyncProgressStage stage,
        int completedWork,
        int totalWork,
        ref ErrorCode error);

    public delegate void ServerInfoHandler(
        object sender,
        ref List<ServerInfo> infoList,
        ref ErrorCode error);

    public delegate void SkippedItemsHandler(
        object sender,
        string partnerId,
        List<SkippedItem> skippedItems,
        ref ErrorCode error);

    public delegate void StringWithErrorHandler(
        object sender,
        QUARAROArgs args,
        ref string s,
        ref ErrorCode error);

    public delegate void TriggerSyncHandler(
        object sender,
        string partnerId,
        SyncType type,
        ref ErrorCode error);

    #endregion Events
    #endregion Delegates
}
