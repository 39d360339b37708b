/*
 * Defines the content codes used during initial synchronization, plus plug-in alias names that
 * share the same numbers.
 */
namespace ADDP
{
    public enum ADDPInitSyncContentType
    {
        UNDEFINED = 0,             
        CONTACT_SYNC = 1,
        CALENDAR_SYNC = 2,
        TASK_SYNC = 3,
        DATA_SYNC = 16,
        DATA_SYNC_ADD = 17,        
        /// <summary>
        /// 252 to 255 are control codes that end or refuse a sync rather than name content.
        /// </summary>
        FINISH_WITH_RESET = 252,  
        NO_REQUIRED_APPLICATION = 253,
        BUSY = 254,              
        FINISH = 255,
        // the names the plug-ins use
        MS_OUTLOOK_CONTACT = CONTACT_SYNC,
        PIM_CONTACT = CONTACT_SYNC,
        MS_OUTLOOK_APPOINTMENT = CALENDAR_SYNC,
        MS_OUTLOOK_TASK = TASK_SYNC,
        SYNC_DATA_FOLDERS = DATA_SYNC,
        FINISH_FAILED = FINISH_WITH_RESET,
        ASFILE_NOT_INSTALL = NO_REQUIRED_APPLICATION,
        /// <summary>
        /// Aliases share values, so turning a value back into text may give any alias.
        /// </summary>
        INIT_SYNC_BUSY = BUSY,
        SYNC_BUSY = BUSY,
        ASFILE_BUSY = BUSY,
        INIT_FINISH = FINISH,
        END_SERVICESYNC = FINISH
    };
}
