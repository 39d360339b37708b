namespace ADDP
{
    /// <summary>
    /// Every value fits in one byte, and the control markers count down from 255.
    /// </summary>
    public enum ADDPInitSyncContentType
    {
        UNDEFINED = 0,             
        CONTACT_SYNC = 1,
        CALENDAR_SYNC = 2,
        TASK_SYNC = 3,
        DATA_SYNC = 16,
        DATA_SYNC_ADD = 17,        
        FINISH_WITH_RESET = 252,  
        NO_REQUIRED_APPLICATION = 253,
        BUSY = 254,              
        FINISH = 255            
    };
}
