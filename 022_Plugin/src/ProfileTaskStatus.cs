/*
 * States of a queued sync job. The upper-case names are the base values; the rest are aliases, so
 * SYNCING and BACKUPING both equal SYNCHRONIZING.
 */
namespace Plugin
{
    public enum ProfileTaskStatus
    {
        CANCELED = 3,
        COMPLETE = 2,
        FAILED = 4,
        SYNCHRONIZING = 1,
        TRYCANCEL = 5,
        WAITING = 0,
        Running = SYNCHRONIZING,
        Waiting = WAITING,
        Completed = COMPLETE,
        Cancelled = CANCELED,
        Failed = FAILED,
        SYNCING = SYNCHRONIZING,
        BACKUPING = SYNCHRONIZING
    }
}
