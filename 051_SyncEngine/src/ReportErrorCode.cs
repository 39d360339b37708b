using System;
using System.ComponentModel;

namespace SyncEngine
{
    /// <summary>
    /// Description of reports in error code
    /// </summary>
    public class SyncErrorCode
    {
        // What a provider's item operation came to, as the Google providers report it.
        public const int Success = 0;
        public const int NoError = 0;
        public const int OperationFailure = 0x5101;
        public const int OperationRescheduled = 0x5102;
        public const int UnsupportedDataOperation = 0x5103;
        public const int ItemModifiedOutsideSync = 0x5104;

        /// <summary>
        /// Get the description by target enum
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetEnumDescription(Enum value)
        {
            // ToString yields the member name for a defined value, so GetField finds the matching
            // public static field and its attributes can be read. A value with no named member,
            // such as (GeneralError)5000, formats as its digits ("5000"). No field has that name,
            // so GetField returns null. Every enum here assigns each number to one name only, so
            // the lookup cannot land on another member's description. A null argument throws here,
            // before any fallback is reached.
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
            // Undefined numeric values end up here and are shown as their plain number instead of
            // a message. Callers that pass raw codes received from a remote device or a service
            // will therefore see digits for any code not declared in these enums.
            if (fi == null)
                return value.ToString();
            // GetCustomAttributes with a type argument returns an array of that attribute type, so
            // the cast holds. The false flag skips inherited attributes, but enum fields have no
            // base field to inherit from, so only attributes written directly on the member count.
            System.ComponentModel.DescriptionAttribute[] attributes =
             (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            // DescriptionAttribute does not allow multiple use, so a member carries at most one
            // and index 0 is the only candidate. A member without a Description attribute falls
            // back to its identifier, for example "Success" rather than "Success.". New codes need
            // the attribute if users are meant to see readable text.
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }
    }

    /// <summary>
    /// General Report Error which is independent the operations
    /// </summary>
    public enum GeneralError
    {
        /// <summary>
        /// Success
        /// </summary>
        [DescriptionAttribute("Success.")]
        Success = 0,
        /// <summary>
        /// Database internally error
        /// </summary>
        [DescriptionAttribute("Database error. It will be reset.")]
        DatabaseError = 1,
        /// <summary>
        /// Another syncing is running.
        /// </summary>
        [DescriptionAttribute("Another sync is running.")]
        AnotherSyncRunning = 2,
        /// <summary>
        /// Failed to connect
        /// </summary>
        [DescriptionAttribute("Failed to connect.")]
        ConnectError = 3,
        /// <summary>
        /// Failed to connect, due to network is not stable.
        /// </summary>
        [DescriptionAttribute("Network is unstable.")]
        NetworkUnstable,
        /// <summary>
        /// Failed to update outlook document
        /// </summary>
        [DescriptionAttribute("Failed to update the contact in Outlook.")]
        OutlookContactUpdateError,
        /// <summary>
        /// Outlook sommand error
        /// </summary>
        [DescriptionAttribute("Failed to update the calendar in Outlook.")]
        OutlookCalendarUpdateError,
        /// <summary>
        /// Acerpim sommand error
        /// </summary>
        [DescriptionAttribute("Failed to update the contact in AlririoPIM.")]
        AlririoPIMContactUpdateError,
        /// <summary>
        /// Acerpim calendar sync error
        /// </summary>
        [DescriptionAttribute("Failed to update the calendar in AlririoPIM.")]
        AlririoPIMCalendarUpdateError,
        /// <summary>
        /// File system access fail
        /// </summary>
        [DescriptionAttribute("Could not access the file system.")]
        FileSystemError,
        /// <summary>
        /// Power too low
        /// </summary>
        [DescriptionAttribute("System power is too low.")]
        PowerTooLow,
        /// <summary>
        /// Outlook database broken
        /// </summary>
        [DescriptionAttribute("Please finish the Outlook configuration to enable its database.")]
        OutlookDatabaseError,
        /// <summary>
        /// Cannot get the data in time
        /// </summary>
        [DescriptionAttribute("Request data time out.")]
        DataRequestTimeout,
        /// <summary>
        /// Cannot access the remote service.
        /// </summary>
        [DescriptionAttribute("Unable to access service.")]
        ServiceAccessError,
        /// <summary>
        /// Cancelled by user operation, ex, operation 'First sync confirmation dialog' set to cancel.
        /// </summary>
        [DescriptionAttribute("Cancelled by user.")]
        CancelledByUser,
        /// <summary>
        /// Upsync failed since ActiveSync is busy.
        /// </summary>
        [DescriptionAttribute("Cancelled because ActiveSync is busy.")]
        ActiveSyncBusy,
        /// <summary>
        /// No item to Sync
        /// </summary>
        [DescriptionAttribute("No item selected to sync.")]
        NoItemSelected,
        /// <summary>
        /// Directory does not exist
        /// </summary>
        [DescriptionAttribute("Directory does not exist.")]
        DirectoryNotExisting,
        /// <summary>
        /// File modified
        /// </summary>
        [DescriptionAttribute("File is modified while synchronizing.")]
        FileModified,
        /// <summary>
        /// Directory modified
        /// </summary>
        [DescriptionAttribute("Directory is modified while synchronizing.")]
        DirectoryModified,
        /// <summary>
        /// File Name too long
        /// </summary>
        [DescriptionAttribute("File name is too long.")]
        FileNameTooLong,
        /// <summary>
        /// Directory Name too long
        /// </summary>
        [DescriptionAttribute("Directory is too long.")]
        DirectoryTooLong,
        /// <summary>
        /// Complete with some skipped
        /// </summary>
        [DescriptionAttribute("Complete with some skipped items.")]
        CompleteWithSkip,
        /// <summary>
        /// file not exist
        /// </summary>
        [DescriptionAttribute("File does not exist.")]
        FileNotExisting,

        /// <summary>
        /// Evrelin don't installed completely 
        /// </summary>
        [DescriptionAttribute("Alririo Sync is not properly installed. Please re-install Alririo Sync again.")]
        ReinstallAgain,

        /// <summary>
        /// Format is not supported in AlririoPIM
        /// </summary>
        [DescriptionAttribute("Data format is not supported by AlririoPIM.")]
        FormatNotSupportInAlririoPIM,

        /// <summary>
        /// Format is not supported in Outlook
        /// </summary>
        [DescriptionAttribute("Data format is not supported by Outlook.")]
        FormatNotSupportInOutlook,

        /*
         * Error in remote device
         * */
        /// <summary>
        /// Database internally error
        /// </summary>
        [DescriptionAttribute("Remote device database error. It will be reset.")]
        DatabaseError_Remote = 28673, // 0x7001
        /// <summary>
        /// Another syncing is running.
        /// </summary>
        [DescriptionAttribute("Another sync is running in remote device.")]
        AnotherSyncRunning_Remote,
        /// <summary>
        /// Failed to connect
        /// </summary>
        [DescriptionAttribute("Connection error in remote device.")]
        ConnectError_Remote,
        /// <summary>
        /// Failed to update outlook document
        /// </summary>
        [DescriptionAttribute("Failed to update the contact in Outlook of remote device.")]
        OutlookContactUpdateError_Remote = 28677, // 0x7005
        /// <summary>
        /// Outlook sommand error
        /// </summary>
        [DescriptionAttribute("Failed to update the calendar in Outlook of remote device.")]
        OutlookCalendarUpdateError_Remote,
        /// <summary>
        /// Acerpim sommand error
        /// </summary>
        [DescriptionAttribute("Failed to update the contact in AlririoPIM of remote device.")]
        AlririoPIMContactUpdateError_Remote,
        /// <summary>
        /// Acerpim calendar sync error
        /// </summary>
        [DescriptionAttribute("Failed to update the calendar in AlririoPIM of remote device.")]
        AlririoPIMCalendarUpdateError_Remote,
        /// <summary>
        /// Power too low
        /// </summary>
        [DescriptionAttribute("System power is too low in remote device.")]
        PowerTooLow_Remote = 28682, // 0x700A
        /// <summary>
        /// Outlook database broken
        /// </summary>
        [DescriptionAttribute("Please finish the Outlook configuration in remote device to enable its database.")]
        OutlookDatabaseError_Remote,
        /// <summary>
        /// Failed to connect, due to remote ActiveSync busy
        /// </summary>
        [DescriptionAttribute("Cancelled because ActiveSync of remote device is busy.")]
        ActiveSyncBusy_Remote = 28687, // 0x700F
        /// <summary>
        /// Evrelin don't installed completely 
        /// </summary>
        [DescriptionAttribute("Alririo Sync of remote device is not properly installed. Please re-install Alririo Sync in remote device again.")]
        ReinstallAgain_Remote = 28696, // 0x7018
        /// <summary>
        /// Unknown error
        /// </summary>
        [DescriptionAttribute("Unknown error.")]
        Unknown = (1 << 12) - 1
    };

    /// <summary>
    /// Report Error which is independent the operations
    /// </summary>
    public enum GoogleError
    {
        /// <summary>
        /// Account or password is wrong for Google Account.
        /// </summary>
        [DescriptionAttribute("Account or password is wrong.")]
        AccountPasswordError = 16384, // 0x4000
        /// <summary>
        /// Google Contact update error
        /// </summary>
        [DescriptionAttribute("Failed to update the contact in server.")]
        GoogleContactUpdateError,
        /// <summary>
        /// Google Calendar update error
        /// </summary>
        [DescriptionAttribute("Failed to update the calendar in server.")]
        GoogleCalendarUpdateError,
        /// <summary>
        /// Google Picasa update error
        /// </summary>
        [DescriptionAttribute("Failed to update the Picasa in server.")]
        PicasaUpdateError,
        /// <summary>
        /// Google YouTube update error
        /// </summary>
        [DescriptionAttribute("Failed to update the YouTube in server.")]
        YouTubeUpdateError,
        /// <summary>
        /// Reject Video or Photo contents
        /// </summary>
        [DescriptionAttribute("This file is rejected by server.")]
        FileRejectedByServer,
        /// <summary>
        /// System time error
        /// </summary>
        [DescriptionAttribute("System Time setting of your computer is incorrect.")]
        SystemTimeError,
        /// <summary>
        /// Picasa service not enabled
        /// </summary>
        [DescriptionAttribute("Please login to Picasa to enable your account.")]
        PicasaEnableRequest,
        /// <summary>
        /// YouTube account not enabled or associate with google account
        /// </summary>
        [DescriptionAttribute("This YouTube account doesn't exist. Please make sure your YouTube account is associated with your Google.")]
        YouTubeAssociatedRequest,
        /// <summary>
        /// Directory does not exist
        /// </summary>
        [DescriptionAttribute("Directory does not exist.")]
        DirectoryError,
        /// <summary>
        /// Picasa album limit exceeded
        /// </summary>
        [DescriptionAttribute("Picasa album limit exceeded")]
        PicasaAlbumLimit,
        /// <summary>
        /// Picasa file size limit
        /// </summary>
        [DescriptionAttribute("Picasa photo file size limit")]
        PicasaFileSizeLimit,
        /// <summary>
        /// Youtube video size limit exceeded
        /// </summary>
        [DescriptionAttribute("Youtube video file size limit exceeded")]
        YouTubeFileSizeLimit,
        /// <summary>
        /// Youtube video format is not supported
        /// </summary>
        [DescriptionAttribute("Youtube video format is not supported")]
        YouTubeFormatNotSupport,
        /// <summary>
        /// Local out of memory
        /// </summary>
        [DescriptionAttribute("Out of memory when upload video file to YouTube")]
        YouTubeOutOfMemory,
        /// <summary>
        /// The largest photos will be uploaded before your account quota exceeded
        /// </summary>
        [DescriptionAttribute("Account quota exceeded")]
        AccountQuotaExceeded,
        /// <summary>
        /// Picasa and Youtube sync error
        /// </summary>
        [DescriptionAttribute("Failed to sync Picasa and Youtube. You may need to log in to Picasa to enable it, or make sure your YouTube account is associated with your Google account.")]
        PicasaYouTubeAssociatedRequest,
        /// <summary>
        /// Format is not supported by Google
        /// </summary>
        [DescriptionAttribute("Data format is not supported by Google.")]
        FormatNotSupport,
        /// <summary>
        /// Calendar service not enabled
        /// </summary>
        [DescriptionAttribute("Please login to your Google account to enable your calendar service.")]
        CalendarEnableRequest,
    };

    /// <summary>
    /// PC Syncher Report Error which is independent the operations
    /// </summary>
    public enum PCSyncError
    {
        /// <summary>
        /// Failed to access the device due to access denied
        /// </summary>
        [DescriptionAttribute("Access denied")]
        AccessDeniedError = 12288, // 0x3000
        /// <summary>
        /// Failed to access the device due to invalid user right
        /// </summary>
        [DescriptionAttribute("Insufficient user rights")]
        UserRightError = 12289, // 0x3001
        /// <summary>
        /// Failed to sync due to storage full
        /// </summary>
        [DescriptionAttribute("Storage is full.")]
        StorageFullError = 12290, // 0x3002
        /// <summary>
        /// Failed to sync due to no device
        /// </summary>
        [DescriptionAttribute("Device has been removed.")]
        DeviceRemovedError = 12291, // 0x3003

        /// <summary>
        /// Failed to sync due to storage full in remote device
        /// </summary>
        [DescriptionAttribute("Remote storage is full.")]
        StorageFullError_Remote, // 0x3004
        /// <summary>
        /// Failed to sync due to invalid user right in remote device
        /// </summary>
        [DescriptionAttribute("Insufficient user rights in remote device")]
        UserRightError_Remote , // 0x3005
        /// <summary>
        /// Failed to sync due to access denied remote device
        /// </summary>
        [DescriptionAttribute("Access denied in remote device")]
        AccessDeniedError_Remote,  // 0x3006
    };

    /// <summary>
    /// Remote Device Report Error which is independent the operations
    /// </summary>
    public enum RemoteDeviceError
    {
        /// <summary>
        /// Success, General From GeneralError
        /// </summary>
        [DescriptionAttribute("Success.")]
        Success = (int)GeneralError.Success,
        /// <summary>
        /// Failed to connect, General From GeneralError
        /// </summary>
        [DescriptionAttribute("Failed to connect.")]
        ConnectError = (int)GeneralError.ConnectError,
        /// <summary>
        /// Cannot get the data in time, General From GeneralError
        /// </summary>
        [DescriptionAttribute("Request data time out.")]
        DataRequestTimeout = (int)GeneralError.DataRequestTimeout,

        /// <summary>
        /// Failed to update specific item to remote device.
        /// </summary>
        [DescriptionAttribute("Failed to update specific item to remote device.")]
        UpdateItemError = 24577,// 0x6001
        /// <summary>
        /// Remote paired information is missing.
        /// </summary>
        [DescriptionAttribute("Remote paired information is missing.")]
        UnPairedError,// 0x6002
        /// <summary>
        /// Remote error due to unrecognize remote item
        /// </summary>
        [DescriptionAttribute("Data is unrecognized on remote device.")]
        UnrecognizeRemoteItemError,// 0x6003
        /// <summary>
        /// The item will be cancelled, due to local error due to unrecognize local item
        /// </summary>
        [DescriptionAttribute("Data is unrecognized on local PC.")]
        UnrecognizeLocalItemError,// 0x6004
        /// <summary>
        /// Failed to access remote device file
        /// </summary>
        [DescriptionAttribute("Failed to access files on remote device.")]
        AccessRemoteFileError,// 0x6005
        /// <summary>
        /// Failed to access remote device via usb connection
        /// </summary>
        [DescriptionAttribute("Failed to access remote device via USB.")]
        AccessRemoteViaUsbError,// 0x6006
        /// <summary>
        /// Failed to access usb device port
        /// </summary>
        [DescriptionAttribute("USB COM port can not be accessed.")]
        AccessUsbComPortError,// 0x6007
        /// <summary>
        /// Failed to find remote device disk
        /// </summary>
        [DescriptionAttribute("Failed to find a remote storage device.")]
        FindRemoteStorageError,// 0x6008
        /// <summary>
        /// Memory card not found on remote device
        /// </summary>
        [DescriptionAttribute("No memory card in remote device.")]
        NoRemoteMemCard,// 0x6009
    
        /// <summary>
        /// Memory card not mounted on remote device
        /// </summary>
        [DescriptionAttribute("Memory card is not mounted on remote device.")]
        MemCardNotMountRemote = 24592,// 0x6010
        /// <summary>
        /// Memory card not mounted on PC
        /// </summary>
        [DescriptionAttribute("Memory card is not mounted on PC.")]
        MemCardNotMountLocal,// 0x6011

        /// <summary>
        /// Google Account is not logged in
        /// </summary>
        [DescriptionAttribute("Please log in to your Google account via your Android mobile device to enable your calendar service.")]
        GmsNotLoginRemote,// 0x6012


        /// <summary>
        /// Failed to download file from remote
        /// </summary>
        [DescriptionAttribute("Failed to download file from remote device.")]
        DownloadRemoteFileFail = 24595,// 0x6013
        /// <summary>
        /// Failed to upload file to remote device
        /// </summary>
        [DescriptionAttribute("Failed to upload file to remote device.")]
        UploadRemoteFileFail,// 0x6014
        /// <summary>
        /// Failed to delete remote device file
        /// </summary>
        [DescriptionAttribute("Failed to delete file on remote device.")]
        DeleteRemoteFileFail,// 0x6015
        /// <summary>
        /// Failed to create directory at remote devices
        /// </summary>
        [DescriptionAttribute("Failed to create directory on remote device.")]
        CreateRemoteDirFail,// 0x6016
        /// <summary>
        /// Failed to delete remote devices directory
        /// </summary>
        [DescriptionAttribute("Failed to delete directory on remote device.")]
        DeleteRemoteDirFail,// 0x6017
        /// <summary>
        /// Failed to delete local files
        /// </summary>
        [DescriptionAttribute("Failed to delete local file.")]
        DeleteLocalFileFail,// 0x6018
        /// <summary>
        /// Failed to create local directory
        /// </summary>
        [DescriptionAttribute("Failed to create local directory.")]
        CreateLocalDirFail,// 0x6019
        /// <summary>
        /// Failed to delete local directory
        /// </summary>
        [DescriptionAttribute("Failed to delete local directory.")]
        DeleteLocalDirFail,// 0x601A
        /// <summary>
        /// Interruptted caused by other another proccess, ex, calling, out of power
        /// </summary>
        [DescriptionAttribute("Interruptted on remote device.")]
        InterruptOnRemoteDevice,// 0x601B

        /// <summary>
        /// Another sync is running
        /// </summary>
        [DescriptionAttribute("Remote device is busy.")]
        InterruptOnRemoteDevice_tempMUI = 4099,// 0x1003

        /// <summary>
        /// Unknown error
        /// </summary>
        [DescriptionAttribute("Unknown error.")]
        Unknown = (int)GeneralError.Unknown,

        // the names the remote providers and command managers use
        ERROR_WCMM_SUCCESS = Success,
        E_DEVICE_ERROR_NONE = Success,
        RemoteDeviceError_Success = Success,
        ERROR_WCMM_INVALID_RESPONSE = UnrecognizeRemoteItemError,
        RemoteDeviceError_NonDLNA_Common_ConnectionPause = DataRequestTimeout,
        ERROR_WCMM_UNKNOWN = Unknown,
        E_DEVICE_ERROR_UNKNOWN = Unknown,
        E_DEVICE_ERROR_DISCONNECTED = ConnectError,
        RemoteDeviceError_DLNA_Common_ConnectionLost = ConnectError,
        RemoteDeviceError_NonDLNA_Common_ConnectionLost = ConnectError,
        RemoteDeviceError_DLNA_Pair_Unknown = UnPairedError,
        RemoteDeviceError_DLNA_x07_MBRBusy = InterruptOnRemoteDevice_tempMUI,
        E_DEVICE_ERROR_SYNC_CANCEL = InterruptOnRemoteDevice,
        E_DEVICE_ERROR_GENERAL_OPERATION_FAILED = UpdateItemError,
        E_DEVICE_ERROR_INSERT_PIM_DB = UpdateItemError,
        E_DEVICE_ERROR_ITEM_NOT_FOUND = UnrecognizeRemoteItemError,
        E_DEVICE_ERROR_TARGET_NOT_FOUND = UnrecognizeRemoteItemError,
        E_DEVICE_ERROR_INVALID_DATA = UnrecognizeRemoteItemError,
        E_DEVICE_ERROR_CONVERT_UNRECOGNIZED_FORMAT = UnrecognizeRemoteItemError,
        RemoteDeviceError_ConvertDataToErrorCodeFail = UnrecognizeRemoteItemError,
        E_DEVICE_ERROR_CONVERT_FAILED = UnrecognizeLocalItemError,
        E_DEVICE_ERROR_GET_ITEM_FAILED = AccessRemoteFileError,
    };
}
