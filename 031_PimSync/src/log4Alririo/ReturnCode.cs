/*
 * Result codes for log4Alririo operations: 0 means success, and 1 to 7 name other outcomes.
 */
namespace log4Alririo
{
    public enum ReturnCode
    {
        SUCCEED = 0,
        HAD_INIT = 1,
        FILE_LOCKED = 2,
        OUT_OF_MEMORY = 3,
        TIMEOUT = 4,
        FILENOTEXIST = 5,
        TRANSCODEFAILED = 6,
        NOT_INIT = 7
    }
}
