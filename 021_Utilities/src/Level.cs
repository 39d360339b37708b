namespace Utilities
{
    /// <summary>
    /// Severity of a Log.WriteLog line. Callers across the tree spell the same level in several
    /// ways; those spellings are aliases of one value.
    /// </summary>
    public enum Level
    {
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Critical = 5,

        DEBUG = Debug,
        DBG = Debug,
        Verbose = Debug,
        Trace = Debug,
        INFO = Info,
        Normal = Info,
        USBDrive_USBDriveProfileManager_Info = Info,
        WARNING = Warning,
        ERROR = Error,
        Err = Error,
    }

    /// <summary>
    /// Result of a sync run as Log.WriteXML records it; LogWindow reads the name back
    /// (Completed, Failed, Cancelled, Conflict). Enum.ToString picks one name among equal values
    /// by binary search, so each group is ordered to make that name the recorded one.
    /// </summary>
    public enum Status
    {
        SUCCESS = 1,
        OK = 1,
        Completed = 1,
        PROCESS_COMPLETED_WITH_SKIPPED_ITEM = 1,
        USBDrive_USBDriveProfileManager_Success = 1,
        Failed = 2,
        FAILED = 2,
        ERROR = 2,
        Cancelled = 3,
        USBDrive_USBDriveProfileManager_Done = 3,
        Conflict = 4,
    }
}
