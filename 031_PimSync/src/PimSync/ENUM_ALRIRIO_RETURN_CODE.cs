/*
 * Numeric result codes from 0 to 15 for sync operations, plus a second set of names that reuse the
 * same numbers, so either name set compares and casts to one value.
 */
namespace PimSync
{
    public enum ENUM_ALRIRIO_RETURN_CODE
    {
        ACCOUNT_NOT_EXIST = 7,
        DIR_NOT_EXIST = 13,
        ENUM_RETURN_IO_ERROR = 4,
        ENUM_RETURN_LOGIN_FAIL = 1,
        ENUM_RETURN_MEMORY_ERROR = 6,
        ENUM_RETURN_NETWORK_ERROR = 3,
        ENUM_RETURN_OOM_ERROR = 5,
        ENUM_RETURN_REQUEST_FAIL = 2,
        ENUM_RETURN_SUCCEED = 0,
        ENUM_RETURN_UNKNOWN = 15,
        FILE_NOT_EXIST = 14,
        NO_LINKED_ACCOUNT = 12,
        PHOTO_SYNC_FALSE = 8,
        POWER_LOW = 9,
        REJECT_BY_SERVER = 10,
        TIME_SETTING_ERROR = 11,

        // The calendar provider's names for the same codes, in the order of their values.
        RST_SUCCESS = ENUM_RETURN_SUCCEED,
        /// <summary>
        /// Each alias equals its target, so RST_INVALID_PARAMETER == ENUM_RETURN_LOGIN_FAIL is
        /// true, and turning 1 back into a name may give either one, since .NET does not define
        /// which duplicate name ToString picks.
        /// </summary>
        RST_INVALID_PARAMETER = ENUM_RETURN_LOGIN_FAIL,
        RST_GENERAL_EXCEPTION = ENUM_RETURN_REQUEST_FAIL,
        RST_WRONG_USERNAME_PASSWORD = ENUM_RETURN_NETWORK_ERROR,
        RST_WRONG_SOURCE_URI = ENUM_RETURN_IO_ERROR,
        RST_WRONG_FORMAT = ENUM_RETURN_OOM_ERROR,
        RST_DATA_FORMAT_ERROR = ENUM_RETURN_MEMORY_ERROR,
        RST_GENERAL_NETWORK_EXCEPTION = ACCOUNT_NOT_EXIST,
        RST_SERVER_EXCEPTION = PHOTO_SYNC_FALSE,
        RST_WRONG_CREDENTIAL = POWER_LOW,
        RST_DATA_TOO_LARGE = REJECT_BY_SERVER,
        RST_REQUEST_TIMEOUT = TIME_SETTING_ERROR,
        RST_MAX_RETRY_LIMIT_EXCEEDED = NO_LINKED_ACCOUNT,
        RST_RESOURCE_EXCEDED = DIR_NOT_EXIST,
        /// <summary>
        /// No alias maps to 15, so ENUM_RETURN_UNKNOWN has only its own name.
        /// </summary>
        RST_NOT_FOUND = FILE_NOT_EXIST,
    }
}
