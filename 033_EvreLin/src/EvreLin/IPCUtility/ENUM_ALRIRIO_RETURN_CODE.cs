namespace EvreLin.IPCUtility
{
    /// <summary>
    /// Result codes of the Google, Picasa and YouTube helpers. Values 0 to 15 are those of the
    /// PimSync library's codes (CGooglePimSync's login codes are cast to this type), the rest
    /// follow in the order ReturnCodeConverter maps them. Each part of the program spells the
    /// codes its own way; those spellings are aliases of one value, so the numbers that are cast,
    /// logged and sent over UDP stay the same.
    /// </summary>
    public enum ENUM_ALRIRIO_RETURN_CODE
    {
        SUCCEED = 0,
        LOGIN_FAIL = 1,
        REQUEST_FAIL = 2,
        NETWORK_ERROR = 3,
        IO_ERROR = 4,
        OOM_ERROR = 5,
        MEMORY_ERROR = 6,
        ACCOUNT_NOT_EXIST = 7,
        PHOTO_SYNC_FALSE = 8,
        POWER_LOW = 9,
        REJECT_BY_SERVER = 10,
        TIME_SETTING_ERROR = 11,
        NO_LINKED_ACCOUNT = 12,
        DIR_NOT_EXIST = 13,
        FILE_NOT_EXIST = 14,
        UNKNOWN = 15,
        ALBUM_LIMIT_EXCEEDED = 16,
        PHOTO_FILE_SIZE_LIMIT = 17,
        VIDEO_LENGTH_LIMIT = 18,
        VIDEO_FILE_SIZE_LIMIT = 19,
        ACCOUNT_QUOTA_EXCEEDED = 20,
        DIR_NAME_IS_TOO_LONG = 21,
        FILE_NAME_IS_TOO_LONG = 22,
        FORMAT_NOT_SUPPORT = 23,
        SYNC_CANCEL = 24,
        UNKNOWN_CONFLICT = 25,

        // Success.
        SUCCESS = SUCCEED,
        OK = SUCCEED,
        ALRIRIO_SUCCESS = SUCCEED,
        ALRIRIO_NOERROR = SUCCEED,
        ALRIRIO_RET_OK = SUCCEED,
        RETURN_SUCCESS = SUCCEED,
        CODE_SUCCESS = SUCCEED,
        SYNC_SUCCESS = SUCCEED,
        AlririoRes_Success = SUCCEED,

        // Wrong account or password.
        GENERAL_FAIL = LOGIN_FAIL,
        ALRIRIO_ERR_LOGIN_FAIL = LOGIN_FAIL,
        ALRIRIO_RET_ERROR_NTF_AUTHENTICATION_FAIL = LOGIN_FAIL,
        RETURN_INVALID_USER = LOGIN_FAIL,
        CODE_LOGIN_FAIL = LOGIN_FAIL,
        CODE_FAIL = LOGIN_FAIL,
        EVRELIN_ERROR_FAIL = LOGIN_FAIL,
        ALRIRIO_GDATA_ILLEGAL_USERPWD = LOGIN_FAIL,
        AUTH_FAILURE = ACCOUNT_NOT_EXIST,
        GENERAL_FAIL_INVALID_AUTHORIZATION = ACCOUNT_NOT_EXIST,

        // The server refused or failed a request.
        GENERAL_FAIL_PICASA_CONNECT = REQUEST_FAIL,
        ALRIRIO_GDATA_UPDATE_ALBUM_FAILED = REQUEST_FAIL,
        CLOUD_CONNECT_FAIL = REQUEST_FAIL,
        EVRELIN_ERROR_INVALID_PARA = REQUEST_FAIL,
        ALRIRIO_ERR_NX_SSL_EXCEPTION = REQUEST_FAIL,
        CODE_YOUTUBE_SERVER_FAIL = REQUEST_FAIL,
        CODE_TIMEOUT = REQUEST_FAIL,
        CODE_PROCESSING_VIDEO = REJECT_BY_SERVER,

        // No connection.
        NETWORK_DISCONNECT = NETWORK_ERROR,
        GENERAL_FAIL_RESOLVE_HOST = NETWORK_ERROR,
        CLOUD_READ_NETWORK_ERROR = NETWORK_ERROR,
        ALRIRIO_ERR_TIMEOUT = NETWORK_ERROR,
        ALRIRIO_RET_ERROR_GENERIC_NTF_CONNECTION_FAILED = NETWORK_ERROR,
        RETURN_INVALID_SERVER_RESPONSE = NETWORK_ERROR,
        CODE_INTERNET_FAIL = NETWORK_ERROR,

        // Out of memory.
        E_OUT_OF_MEMORY = MEMORY_ERROR,
        CODE_OUT_OF_RESOURCE = MEMORY_ERROR,
        CLOUD_OUT_OF_FREE_SPACE = MEMORY_ERROR,

        // The album list of the account could not be read.
        GENERAL_FAIL_CHECK_STORAGE = PHOTO_SYNC_FALSE,
        RETURN_INVALID_ARGUMENT = PHOTO_SYNC_FALSE,
        ALRIRIO_RET_ERROR_GENERIC_UNKNOWN_ERROR = PHOTO_SYNC_FALSE,

        // A sign-in that gave no token: the device clock is wrong.
        ALRIRIO_ERR_RECREATE = TIME_SETTING_ERROR,
        ALRIRIO_RET_ERROR_GENERIC_UNEXPECTED_RESPONSE = TIME_SETTING_ERROR,
        RETURN_SERVER_NOT_FOUND = TIME_SETTING_ERROR,

        // The account has no Picasa or YouTube service.
        GENERAL_FAIL_STORE_NOT_PUBLIC = NO_LINKED_ACCOUNT,
        ALRIRIO_ERROR_WRONG_USER_ACCOUNT = NO_LINKED_ACCOUNT,
        ALRIRIO_RET_ERROR_TSC_INVALID_TOKEN = NO_LINKED_ACCOUNT,
        RETURN_INVALID_PASSWORD = NO_LINKED_ACCOUNT,
        CODE_YOUTUBE2RUN = NO_LINKED_ACCOUNT,

        // Missing folders and files.
        E_FOLDER_NOT_FOUND = DIR_NOT_EXIST,
        ALBUM_NOT_FOUND = DIR_NOT_EXIST,
        ALRIRIO_UTILITY_READ_PATH_FAILED = DIR_NOT_EXIST,
        AlririoRes_LocalFolderNotExist = DIR_NOT_EXIST,
        SYNC_PATH_INVALID = DIR_NOT_EXIST,
        E_FILE_NOT_FOUND = FILE_NOT_EXIST,
        FILE_NOT_FOUND = FILE_NOT_EXIST,

        // Anything else.
        UNKOWN = UNKNOWN,
        E_GENERAL = UNKNOWN,
        ALRIRIO_ERR_UNKNOWN = UNKNOWN,
        RETURN_UNKNOWN_ERROR = UNKNOWN,
        EVRELIN_ERROR_EXCEPTION = UNKNOWN,
        SYNC_INTERNAL_ERROR = UNKNOWN,
        AlririoRes_SyncFail = UNKNOWN,

        // Limits of the service.
        E_PICASA_PHOTO_LIMIT_REACH = ALBUM_LIMIT_EXCEEDED,
        E_PICASA_EXCEED_QUOTA = ACCOUNT_QUOTA_EXCEEDED,
        E_NAME_TOO_LONG = FILE_NAME_IS_TOO_LONG,

        AlririoRes_UserCancelTask = SYNC_CANCEL,
    }

    /// <summary>
    /// The kind of data a return code belongs to; ReturnCodeConverter gives some codes a different
    /// sync error per kind. PICASA is the photo kind under the name the engine uses.
    /// </summary>
    public enum ENUM_SYNC_TYPE
    {
        CONTACT = 0,
        CALENDAR = 1,
        PHOTO = 2,
        VIDEO = 3,
        PICASA = PHOTO,
    }
}
