using System.ComponentModel;

namespace ManagedNTFSProvider
{
  /// <summary>
  /// General error
  /// </summary>
  public enum GeneralError
  {
    /// <summary>
    /// Success.
    /// </summary>
    [Description("Success.")]
    Success = 0x0000,

    /// <summary>
    /// The database error. FW will reset the database automatically.
    /// </summary>
    [Description("Database error. It will be reset.")]
    DatabaseError = 0x0001,

    /// <summary>
    /// The sync operation was cancelled because another sync was already running.
    /// </summary>
    [Description("Another sync is running.")]
    AnotherSyncRunning = 0x0002,

    /// <summary>
    /// Failed to connect to the remote device.
    /// </summary>
    [Description("Fail to connect.")]
    ConnectError = 0x0003,

    /// <summary>
    /// Network is unstable and failed to send the data.
    /// </summary>
    [Description("Network is unstable.")]
    NetworkUnstable = 0x0004,

    /// <summary>
    /// Failed to update the contact data into Outlook.
    /// </summary>
    [Description("Fail to update the contact in Outlook.")]
    OutlookContactUpdateError = 0x0005,

    /// <summary>
    /// Failed to update the calendar data into Outlook.
    /// </summary>
    [Description("Fail to update the calendar in Outlook.")]
    OutlookCalendarUpdateError = 0x0006,

    /// <summary>
    /// Failed to update the contact data into AlririoPIM.
    /// </summary>
    [Description("Fail to update the contact in AlririoPIM.")]
    AlririoPIMContactUpdateError = 0x0007,

    /// <summary>
    /// Failed to update the calendar data into AlririoPIM.
    /// </summary>
    [Description("Fail to update the calendar in AlririoPIM.")]
    AlririoPIMCalendarUpdateError = 0x0008,

    /// <summary>
    /// Failed to access the file system of the device.
    /// </summary>
    [Description("Could not access the file system.")]
    FileSystemError = 0x0009,

    /// <summary>
    /// The power of the device is too low.
    /// </summary>
    [Description("System power is too low.")]
    PowerTooLow = 0x000A,

    /// <summary>
    /// The database of the Outlook is in error status. Ask the user to finish the wizard configuration of Outlook 
    /// firstly.
    /// </summary>
    [Description("Please finish the Outlook configuration to enable its database.")]
    OutlookDatabaseError = 0x000B,

    /// <summary>
    /// Request data time out.
    /// </summary>
    [Description("Request data time out.")]
    DataRequestTimeout = 0x000C,

    /// <summary>
    /// Unable to access a serivce.
    /// </summary>
    [Description("Unable to access service.")]
    ServiceAccessError = 0x000D,

    /// <summary>
    /// Syncing cancelled by the user.
    /// </summary>
    [Description("Cancelled by user.")]
    CancelledByUser = 0x000E,

    /// <summary>
    /// Sync cancelled because active sync busy.
    /// </summary>
    [Description("Cancelled because ActiveSync is busy.")]
    ActiveSyncBusy = 0x000F,

    /// <summary>
    /// No item selected to sync.
    /// </summary>
    [Description("No item selected to sync.")]
    NoItemSelected = 0x0010,
    
    /// <summary>
    /// Directory does not exist.
    /// </summary>
    [Description("Directory does not exist.")]
    DirectoryNotExisting = 0x0011,

    /// <summary>
    /// File is modified while synchronizing.
    /// </summary>
    [Description("File is modified while synchronizing.")]
    FileModified = 0x0012,

    /// <summary>
    /// Directory is modified while synchronizing.
    /// </summary>
    [Description("Directory is modified while synchronizing.")]
    DirectoryModified = 0x0013,

    /// <summary>
    /// File name is too long.
    /// </summary>
    [Description("File name is too long.")]
    FileNameTooLong = 0x0014,

    /// <summary>
    /// Directory is too long.
    /// </summary>
    [Description("Directory is too long.")]
    DirectoryTooLong = 0x0015,

    /// <summary>
    /// Complete with some skipped items.
    /// </summary>
    [Description("Complete with some skipped items.")]
    CompleteWithSkip = 0x0016,

    /// <summary>
    /// File does not exist.
    /// </summary>
    [Description("File does not exist.")]
    FileNotExisting = 0x0017,

    /// <summary>
    /// Alririo Sync is not properly installed and must be reinstalled.
    /// </summary>
    [Description("Alririo Sync is not properly installed. Please re-install Alririo Sync again.")]
    ReinstallAgain = 0x0018,

    /// <summary>
    /// Data format of contact is not supported in AlririoPIM.
    /// </summary>
    [Description("Data format is not supported by AlririoPIM.")]
    FormatNotSupportInAlririoPIM = 0x0019,

    /// <summary>
    /// Data format of contact is not supported in Outlook.
    /// </summary>
    [Description("Data format is not supported by Outlook.")]
    FormatNotSupportInOutlook = 0x001A,

    /// <summary>
    /// unknown error.
    /// </summary>
    [Description("Unknown error.")]
    Unknown = 0x0FFF
  }
}
