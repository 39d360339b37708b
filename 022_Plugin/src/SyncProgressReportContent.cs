/*
 * Kind of content a progress report is about. The upper-case names are the base values, 0 to 7,
 * and every other name is an alias, so WaitingForSync, Cancel and None all equal NONE.
 */
namespace Plugin
{
    public enum SyncProgressReportContent
    {
        CALENDAR = 2,
        CONTACT = 1,
        DATA = 7,
        MUSIC = 5,
        NONE = 0,
        PHOTO = 4,
        TASK = 3,
        VIDEO = 6,
        CONTENT_DATA = DATA,
        CONTENT_NONE = NONE,
        None = NONE,
        WaitingForSync = NONE,
        Cancel = NONE,
        STR_CONTENT_EMPTY = NONE,
        STR_CONTENT_INFO = NONE,
        Percent = DATA,
        FILE = DATA,
        Contacts = CONTACT,
        Calendar = CALENDAR,
        Tasks = TASK,
        Picasa = PHOTO,
        Youtube = VIDEO
    }
}
