/*
 * Defines the logger's severity levels, ordered from TRACE up to OFF, plus a separate set of
 * result codes.
 */
namespace log4Alririo
{
    public enum LogLevel
    {
        TRACE,
        DEBUG,
        INFO,
        WARN,
        ERROR,
        FATAL,
        OFF
    }
    public enum Ret
    {
        SUCCEED,
        HAD_INIT,
        FILE_LOCKED,
        OUT_OF_MEMORY,
        TIMEOUT,
        FILENOTEXIST,
        TRANSCODEFAILED,
        NOT_INIT
    };

}
