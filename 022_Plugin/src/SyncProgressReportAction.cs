/*
 * Steps and end states reported through the ProgressReport callback. The base values are CONNECT
 * 0x11, ANALYZE 0x12, ADD, UPDATE and REMOVE 0x21 to 0x23, TRYCANCEL 0x30, CANCELLED 0xef and DONE
 * 0xff. Aliases collapse onto these values, so Error, OK and ProfileSyncStopped are all DONE, and
 * a receiver cannot tell them apart by the action alone.
 */
namespace Plugin
{
    public enum SyncProgressReportAction
    {
        ADD = 0x21,
        ANALYZE = 0x12,
        CANCELLED = 0xef,
        CONNECT = 0x11,
        DONE = 0xff,
        NONE = 0,
        REMOVE = 0x23,
        TRYCANCEL = 0x30,
        UPDATE = 0x22,
        None = NONE,
        CopyingFile = UPDATE,
        USBDrive_USBDriveProfileManager_SyncPreparing = CONNECT,
        USBDrive_USBDriveProfileManager_SyncSuccess = DONE,
        USBDrive_USBDriveProfileManager_SyncFinished = DONE,
        // the Android plug-in's names: a sync's ends (success, a failure or a cancel) and its steps
        SPR_CONNECT = CONNECT,
        SPR_FAIL_TO_START_AND_SHOW_ERROR = DONE,
        SPR_FINISHED = CANCELLED,
        ProfileSyncStopped = DONE,
        SYNC_ANDROID_SYNC_INFO = DONE,
        SYNC_ANDROID_SYNC_FILE_FAILED = DONE,
        SYNC_ANDROID_SYNC_FILE = ANALYZE,
        DETECT = ANALYZE,
        RECONCILE = UPDATE,
        COMPLETE = UPDATE,
        Add = ADD,
        Download = UPDATE,
        Delete = REMOVE,
        Start = CONNECT,
        Update = UPDATE,
        End = UPDATE,
        OK = DONE,
        Error = DONE,
        Cancel = CANCELLED
    }
}
