/*
 * Converts a sync library return code into the integer error code reported for a sync operation.
 * The code is chosen by the return code, and by the sync type only for REQUEST_FAIL, MEMORY_ERROR
 * and NO_LINKED_ACCOUNT. The single static method keeps no state, and each call logs its input and
 * result through Log.WriteLog.
 */
namespace EvreLin.IPCUtility
{
    using TelriRen;
       public class ReturnCodeConverter
    {
        /// <summary>
        /// Returns 0 for SUCCEED and a nonzero code otherwise. Network, IO, power, directory and
        /// file-name problems get small values. Account and service problems get values from 0x4000
        /// up. Anything unmapped gets 0xFFF.
        /// </summary>
        public static int AlririoReturnCodeToSyncErrorCode(ENUM_SYNC_TYPE type, ENUM_ALRIRIO_RETURN_CODE ret)
        {
            // The initial 0 is always overwritten, because every case and the default assign code.
            int code=0;
             switch(ret)
             {
                 case ENUM_ALRIRIO_RETURN_CODE.SUCCEED:
                     code=0; // Sucesss
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.LOGIN_FAIL:
                 case ENUM_ALRIRIO_RETURN_CODE.ACCOUNT_NOT_EXIST:
                     code=0x4000; // user account problem
                     break;
                  // For example, REQUEST_FAIL with PHOTO gives 0x4003, while a type not listed
                  // below falls back to 0xFFF, the same code as an unknown return code.
                  case ENUM_ALRIRIO_RETURN_CODE.REQUEST_FAIL: // meet server error
                     switch(type)
                     {
                          case ENUM_SYNC_TYPE.CONTACT:
                             code = 0x4001;
                             break;
                         case ENUM_SYNC_TYPE.CALENDAR:
                             code = 0x4002;
                             break;
                         case ENUM_SYNC_TYPE.PHOTO:
                             code = 0x4003;
                             break;
                         case ENUM_SYNC_TYPE.VIDEO:
                             code = 0x4004;
                             break;
                         default:
                             code = 0xFFF;
                             break;
                     }
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.NETWORK_ERROR:
                     code = 0x04;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.IO_ERROR:
                     code = 0x09;
                     break;
                 // Several results here match other cases. CALENDAR gives 0x4002, as REQUEST_FAIL
                 // does; PHOTO gives 0x400B, as PHOTO_FILE_SIZE_LIMIT does; other types give
                 // 0x4005, as REJECT_BY_SERVER does. The code alone therefore cannot tell these
                 // apart.
                 case ENUM_ALRIRIO_RETURN_CODE.MEMORY_ERROR:
                     switch (type)
                     {
                          case ENUM_SYNC_TYPE.CALENDAR:
                             code = 0x4002;
                             break;
                         case ENUM_SYNC_TYPE.PHOTO:
                             code = 0x400B;
                             break;
                         case ENUM_SYNC_TYPE.VIDEO:
                             code = 0x400E;
                             break;
                         default:
                             code = 0x4005;
                             break;
                     } 
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.POWER_LOW:
                     code = 0x0A;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.REJECT_BY_SERVER:
                     code = 0x4005;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.TIME_SETTING_ERROR:
                     code = 0x4006;
                     break;
                 // Types other than CALENDAR, PHOTO and VIDEO, CONTACT for example, get 0x4000,
                 // the same code as LOGIN_FAIL and ACCOUNT_NOT_EXIST.
                 case ENUM_ALRIRIO_RETURN_CODE.NO_LINKED_ACCOUNT:
                     switch(type)
                     {
                         case ENUM_SYNC_TYPE.CALENDAR:
                             code = 0x4012;
                             break;
                         case ENUM_SYNC_TYPE.PHOTO:
                             code = 0x4007;
                             break;
                         case ENUM_SYNC_TYPE.VIDEO:
                             code = 0x4008;
                             break;
                         default:
                             code = 0x4000;
                             break;
                     }
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.DIR_NOT_EXIST:
                     code = 0x11;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.FILE_NOT_EXIST:
                     code = 0x17;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.ALBUM_LIMIT_EXCEEDED:
                     code = 0x400A;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.PHOTO_FILE_SIZE_LIMIT:
                     code = 0x400B;
                     break;
                 // Both video limits map to 0x400C, so the result does not say whether length or
                 // size was exceeded.
                 case ENUM_ALRIRIO_RETURN_CODE.VIDEO_LENGTH_LIMIT:
                 case ENUM_ALRIRIO_RETURN_CODE.VIDEO_FILE_SIZE_LIMIT:
                     code = 0x400C;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.ACCOUNT_QUOTA_EXCEEDED:
                     code = 0x400F;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.DIR_NAME_IS_TOO_LONG:
                     code = 0x15;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.FILE_NAME_IS_TOO_LONG:
                     code = 0x14;
                     break;
                 case ENUM_ALRIRIO_RETURN_CODE.FORMAT_NOT_SUPPORT:
                     code = 0x4011;
                     break;
                 // Any enum value not named in a case above yields 0xFFF.
                 default:
                    code=0xFFF;
                    break;
             }
             // This runs for every call, success included, at Level.Error. Both numbers are
             // formatted in decimal, so a result of 0x4001 appears as SyncRet:16385.
             Log.WriteLog("AlririoReturnCodeToSyncErrorCode", Level.Error, string.Format("ENUM_ALRIRIO_RETURN_CODE:{0}, SyncRet:{1}", (int)ret, code));
             return code;
        }
    }
}
