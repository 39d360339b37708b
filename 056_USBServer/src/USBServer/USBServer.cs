/*
 * Runs request/reply exchanges with a phone over one USB COM port, through the shared
 * USBServerManager instance. Each public operation builds a space-separated UTF-8 text payload and
 * sends it with SendData under a request opcode. It then calls ReceiveData, which reads through
 * the manager and copies that port's reply into UsbResponse, and turns the reply opcode and its
 * tokens into an int result code. SendData replaces UsbResponse before writing, so every operation
 * that waits for an answer pairs one SendData with the ReceiveData right after it. Private helpers
 * rebuild device names and firmware fields that the phone quoted and the space split broke into
 * several tokens.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using Utilities;

namespace USBServer
{
    public class USBServer
    {
        /// <summary>
        /// Log tag used by every log entry written from this class.
        /// </summary>
        private const string SERVER_TAG = "USBServer";
        /// <summary>
        /// Joins request fields and splits replies; a PC name containing it is sent inside double
        /// quotes so the phone can keep it as one field.
        /// </summary>
        private const string USB_COMMAND_SEPARATOR = " ";
        private const string USB_COMMAND_DOUBLE_QUOTATION = "\"";
        /// <summary>
        /// SimpleRequest counts a reply as success only when its payload is exactly this text,
        /// compared case-sensitively.
        /// </summary>
        private const string OP_RC_OK = "OK";

        /// <summary>
        /// Set only by the constructor, which rejects null or empty, and used as the key for every
        /// Write, Read and Response call on the manager.
        /// </summary>
        private string _strComPort;
        /// <summary>
        /// Fetched again from USBServerManager.GetInstance on every send and receive rather than
        /// cached at construction.
        /// </summary>
        private USBServerManager _usbServerMgr;
        /// <summary>
        /// Replaced by a new object on each SendData and filled by a successful ReceiveData; it
        /// holds only the latest reply.
        /// </summary>
        public USBResponse UsbResponse;

        /// <summary>
        /// Wire opcodes; values are neither contiguous nor declared in numeric order (the profile
        /// codes 32–35 follow the batch codes 50–54).
        /// </summary>
        public enum OPCode
        {
            UNDEFINED = 0,

            PairReq = 1,
            PairSucc = 2,
            PairReply = 3,

            SyncCnctReq = 4,
            SyncCnctSucc = 5,

            SyncInitReq = 6,
            SyncInitReply = 7,

            /// <summary>
            /// Reply opcode whose payload carries an error text such as ERR_BUSY, ERR_UNPAIRED or
            /// ERR_INITSYNC; ResponseUnPairedPeer also sends it to the phone.
            /// </summary>
            OPFailed = 8,

            //for sync operations
            Init = 10,
            IsSupportTimeStamp = 11,
            GetChangeList = 12,
            GetChangeListByTimeStamp = 13,
            GetItemData = 14,
            CreateItemData = 15,
            UpdateItemData = 16,
            DeleteItem = 17,
            ResetStatus = 18,
            Finish = 19,
            ResetServerStatus = 20,
            TriggerRemoteSync = 21,

            // for GMS
            GMS = 22,
            ProgressReport = 23,
            ConflictInfo = 24,

            IsSupportWorkingThread = 25,
            GetSuccessList = 26,
            GetErrorList = 27,
            PrepareReadCacheList = 28,
            ErrorReport = 29,
            SkippedItemsReport = 30,

            IsSupportKeepAlive = 49,

            //for sync batch
            IsSupportBatch = 50,
            GetItemDataBatch = 51,
            CreateItemDataBatch = 52,
            UpdateItemDataBatch = 53,
            DeleteItemBatch = 54,

            // for profile sync
            ProfCnctReq = 32,
            ProfCnctSucc = 33,
            ProfDel = 34,
            ProfDelFinish = 35,

            // feature for release USB file transfer
            UsbFileFinish = 48,

            // for upgrade firmware
            SupportFOTA = 64,
            GetFirmwareVersion = 65,
            UploadFirmwareReq = 66,
            UpgradeFirmwareReq = 67,
            LockSyncForFOTA = 68,
            UnlockSyncForFOTA = 69,
            MountSD = 70,
            UnmountSD = 71,
            UploadFirmwareFail = 72,

            // the names the PIM command managers use
            INVALID = UNDEFINED,
            TRAN_INIT = Init,
            TRAN_GET_CHANGE_LIST = GetChangeList,
            TRAN_GET_CHANGE_LIST_BY_TIMESTAMP = GetChangeListByTimeStamp,
            TRAN_GET_ITEM_DATA = GetItemData,
            TRAN_CREATE_ITEM = CreateItemData,
            TRAN_UPDATE_ITEM = UpdateItemData,
            TRAN_DELETE_ITEM = DeleteItem,
            TRAN_RESET_SYNC_STATUS = ResetStatus,
            TRAN_FINISH = Finish,
            TRAN_RESET_SERVER_STATUS = ResetServerStatus,
            TRAN_GET_SERVER_MAIL_ADDRESS = GMS,
            TRAN_PROGRESS_REPORT = ProgressReport,
            TRAN_CONFLICT_INFO = ConflictInfo,
            TRAN_SUPPORT_WORKING_THREAD = IsSupportWorkingThread,
            TRAN_GET_SUCCESS_LIST = GetSuccessList,
            TRAN_GET_ERROR_LIST = GetErrorList,
            TRAN_ERROR_REPORT = ErrorReport,
            TRAN_SKIPPED_ITEMS = SkippedItemsReport,
            TRAN_SUPPORT_KEEP_ALIVE = IsSupportKeepAlive,
            TRAN_SUPPORT_BATCH = IsSupportBatch,
            TRAN_GET_ITEM_BATCH = GetItemDataBatch,
            TRAN_CREATE_ITEM_BATCH = CreateItemDataBatch,
            TRAN_UPDATE_ITEM_BATCH = UpdateItemDataBatch,
            TRAN_DELETE_ITEM_BATCH = DeleteItemBatch,

            // the phone's storage opened to the PC for a file transfer, and released again
            SendInit = 47,
            /// <summary>
            /// SendFinish shares value 48 with UsbFileFinish, while SendInit is 47.
            /// </summary>
            SendFinish = UsbFileFinish,
        };

        /// <summary>
        /// One reply: its opcode and raw payload bytes; Copy assigns the array reference, so after
        /// a copy both objects share the same byte array.
        /// </summary>
        public class USBResponse
        {
            public OPCode OPCode;
            public byte[] Response;
            public void Copy(USBResponse source)
            {
                this.OPCode = source.OPCode;
                this.Response = source.Response;
            }
        };

        /// <summary>
        /// Throws IOException for a null or empty port name, so every instance that exists holds a
        /// non-empty _strComPort.
        /// </summary>
        public USBServer(string strComPort)
        {
            if (string.IsNullOrEmpty(strComPort))
            {
                throw new IOException("0x0003 Com Port is empty");
            }
            _strComPort = strComPort;
        }

        public string ComPort
        {
            get { return _strComPort; }
        }

        /// <summary>
        /// Encodes the text as UTF-8; callers pass string.Empty for "no payload", which yields a
        /// zero-length byte array.
        /// </summary>
        public bool SendData(OPCode opCode, string strRequest)
        {
            return SendData(opCode, System.Text.Encoding.UTF8.GetBytes(strRequest));
        }

        /// <summary>
        /// Returns the manager's Write result unchanged; the UsbResponse reset happens before the
        /// write, so it takes place even when the write then fails.
        /// </summary>
        public bool SendData(OPCode opCode, byte[] bytesRequest)
        {
            if (string.IsNullOrEmpty(_strComPort))
            {
                return false;
            }

            _usbServerMgr = USBServerManager.GetInstance();

            // The hash code logged here matches the one ReceiveData logs for the same object,
            // which lets a send be paired with its reply in the log.
            UsbResponse = new USBResponse();
            Log.WriteLog(SERVER_TAG, Level.DBG, string.Concat(MethodBase.GetCurrentMethod().Name, ", UsbResponse: ", UsbResponse.GetHashCode()));

            bool success = _usbServerMgr.Write(_strComPort, opCode, bytesRequest);
            return success;
        }

        /// <summary>
        /// Reads one reply for this port; on success the opcode and payload are written to the ref
        /// arguments, while on failure or exception they keep the caller's values and false is
        /// returned.
        /// </summary>
        public bool ReceiveData(
                ref OPCode opCode,
                ref byte[] bytesResponse)
        {
            if (string.IsNullOrEmpty(_strComPort))
            {
                return false;
            }

            _usbServerMgr = USBServerManager.GetInstance();
            try
            {
                if (UsbResponse == null)
                {
                    // Covers a ReceiveData call made without a preceding SendData on this
                    // instance.
                    UsbResponse = new USBResponse();
                }
                Log.WriteLog(SERVER_TAG, Level.DBG, string.Concat(MethodBase.GetCurrentMethod().Name, ", UsbResponse: ", UsbResponse.GetHashCode()));

                bool success = _usbServerMgr.Read(_strComPort);

                if (success)
                {
                    // If the manager returns a null response here, Copy throws, the catch below
                    // logs it and the method returns false.
                    UsbResponse.Copy(_usbServerMgr.Response(_strComPort));
                    opCode = UsbResponse.OPCode;
                    // The payload may be null, so each caller tests for null before decoding it.
                    bytesResponse = UsbResponse.Response;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Every exception is swallowed after logging, so callers only ever see false for
                // read errors.
                Log.WriteLog(SERVER_TAG, Level.DBG, string.Concat(
                        MethodBase.GetCurrentMethod().Name, ", has Exception: ", ex.Message,
                        "\r\nStackTrace: ", ex.StackTrace,
                        "\r\nInnerException: ", (ex.InnerException != null) ? ex.InnerException.Message : "NONE",
                        "\r\nInnerStackTrace: ", (ex.InnerException != null) ? ex.InnerException.StackTrace : "NONE"));
            }

            return false;
        }

        /// <summary>
        /// start USB connection flow
        /// </summary>
        /// <param name="strGUID"></param>
        /// <returns></returns>
        public int Start_Pair(
                string strGUID,
                string strPCName,
                ref string strDeviceGUID,
                ref string strDeviceName,
                ref string strUserName)
        {
            // Sends "GUID PCName" with PairReq and waits for the reply. It returns 0 when
            // PairReply carries the code "51", 1 for OPFailed with exactly "ERR_BUSY", and -1 for
            // anything else. Example: GUID abc and PC name My PC give the request abc "My PC".
            string strRequest = string.Empty;
            {
                strRequest = strGUID;
                // Names without the separator are appended bare; names with it get quotes so they
                // survive the phone's split.
                if (strPCName.Contains(USB_COMMAND_SEPARATOR))
                {
                    strRequest = strRequest + " \"" + strPCName + "\"";
                }
                else
                {
                    strRequest = strRequest + USB_COMMAND_SEPARATOR + strPCName;
                }
            }

            if (SendData(OPCode.PairReq, strRequest))
            {
                OPCode opCodeResponse = OPCode.UNDEFINED;
                byte[] pDataResponse = null;
                if (ReceiveData(ref opCodeResponse, ref pDataResponse))
                {
                    string strResponse = (null == pDataResponse) ? string.Empty : System.Text.Encoding.UTF8.GetString(pDataResponse);
                    if (OPCode.PairReply == opCodeResponse)
                    {
                        // RemoveEmptyEntries collapses runs of spaces, but a quoted name still
                        // arrives spread over several tokens and is rejoined below.
                        string[] szResponse = strResponse.Split(new string[] { USB_COMMAND_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                        // Needs at least a GUID, one name token and an error code; anything
                        // shorter falls through to the log and -1.
                        if (szResponse.Length >= 3)		// GUID DeviceName ErrorCode[ UserName]
                        {
                            strDeviceGUID = szResponse[0];
                            int nParseIndex = 1;
                            // Starts at index 1 and advances nParseIndex past every token of the
                            // name. strUserName is only set when the name contains '/'.
                            ParseDeviceUserName(ref szResponse, ref nParseIndex, ref strDeviceName, ref strUserName);

                            // When the name used up all remaining tokens there is no error code,
                            // and the result is -1.
                            if (nParseIndex < szResponse.Length)
                            {
                                string strErrorCode = szResponse[nParseIndex];
                                // Trace: reply g1 "Phone X" 51 splits into g1, "Phone, X", 51; the
                                // name becomes Phone X, the index lands on 51, and the method
                                // returns 0.
                                if (strErrorCode == "51")
                                {// ERR_WORKING
                                    return 0;
                                }
                            }
                        }
                    }
                    else if ((opCodeResponse == OPCode.OPFailed)
                        && strResponse == "ERR_BUSY")
                    {
                        return 1;
                    }

                    // Reached for every reply that did not return above, including a PairReply
                    // with a different code; the method then returns -1.
                    Log.WriteLog(SERVER_TAG, Level.DBG, string.Concat(
                                MethodBase.GetCurrentMethod().Name,
                                ", opCode:", opCodeResponse.ToString("G"),
                                "(", opCodeResponse.ToString("X"), ")",
                                ", response: ", strResponse));
                }
            }
            return -1;		// ERR_ConnectFail
        }

        /// <summary>
        /// Sends the GUID with SyncCnctReq and sets strDeviceName from a SyncCnctSucc reply. It
        /// returns 0 when the reply's code is "51", 1 for ERR_BUSY, 2 for ERR_UNPAIRED and -1
        /// otherwise, logging every reply that did not return.
        /// </summary>
        public int Start_Connect(string strGUID, ref string strDeviceName)
        {
            if (SendData(OPCode.SyncCnctReq, strGUID))
            {
                OPCode opCodeResponse = OPCode.UNDEFINED;
                byte[] pDataResponse = null;
                if (ReceiveData(ref opCodeResponse, ref pDataResponse))
                {
                    string strResponse = (null == pDataResponse) ? string.Empty : System.Text.Encoding.UTF8.GetString(pDataResponse);
                    if (opCodeResponse == OPCode.SyncCnctSucc)
                    {
                        string[] szResponse = strResponse.Split(new string[] { USB_COMMAND_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                        if (szResponse.Length >= 2)
                        {
                            int nIndex = 0;

                            // Exactly two tokens means the name and the code; more than two means
                            // the name may span tokens, so RefineDeviceName rejoins it starting at
                            // index 0.
                            if (szResponse.Length > 2)
                            {
                                RefineDeviceName(ref szResponse, ref nIndex, ref strDeviceName);
                            }
                            else
                            {
                                strDeviceName = szResponse[nIndex];
                                nIndex++;
                            }

                            // If the rebuilt name consumed every token there is no code, and the
                            // result is -1.
                            if (nIndex < szResponse.Length)
                            {
                                string strErrorCode = szResponse[nIndex];
                                if (strErrorCode == "51")
                                {// ERR_WORKING
                                    return 0;
                                }
                            }
                        }
                    }
                    else if (opCodeResponse == OPCode.OPFailed)
                    {
                        // The error texts must match exactly; any other OPFailed payload is logged
                        // and gives -1.
                        if (strResponse == "ERR_BUSY")
                        {
                            return 1;
                        }
                        else if (strResponse == "ERR_UNPAIRED")
                        {
                            return 2;
                        }
                    }
                    Log.WriteLog(SERVER_TAG, Level.DBG, MethodBase.GetCurrentMethod().Name + " failed, opCode:" + opCodeResponse.ToString("G")
                        + "(" + opCodeResponse.ToString("X") + ")" + ", response: " + strResponse);
                }
            }
            return -1;
        }

        /// <summary>
        /// Sends the sync type as decimal text with SyncInitReq. A SyncInitReply gives 0; an
        /// OPFailed reply of the form ERR_INITSYNC n returns n; anything else returns -1.
        /// </summary>
        public int Init_Sync(string strGUID, int SyncType)
        {
            OPCode opCodeResponse;
            byte[] pDataResponse;
            string strResponse;

            if (SendData(OPCode.SyncInitReq, SyncType.ToString()))
            {
                opCodeResponse = OPCode.UNDEFINED;
                pDataResponse = null;
                if (ReceiveData(ref opCodeResponse, ref pDataResponse))
                {
                    strResponse = (null == pDataResponse) ? string.Empty : System.Text.Encoding.UTF8.GetString(pDataResponse);
                    if (opCodeResponse == OPCode.SyncInitReply)
                    {
                        return 0;
                    }
                    else if (opCodeResponse == OPCode.OPFailed)
                    {
                        string[] szResponse = strResponse.Split(new string[] { USB_COMMAND_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                        // Example: the payload "ERR_INITSYNC 3" splits into ERR_INITSYNC and 3, so
                        // the method returns 3.
                        if ((szResponse.Length >= 2) && (szResponse[0] == "ERR_INITSYNC"))
                        {
                            try
                            {
                                // A non-numeric or out-of-range token makes Convert.ToInt32 throw;
                                // the empty catch lets execution fall through to the log and -1.
                                int nSyncTypeCode = Convert.ToInt32(szResponse[1]);
                                return nSyncTypeCode;
                            }
                            catch { }
                        }
                    }

                    Log.WriteLog(SERVER_TAG, Level.DBG, MethodBase.GetCurrentMethod().Name + " failed, opCode:" + opCodeResponse.ToString("G")
                        + "(" + opCodeResponse.ToString("X") + ")" + ", response: " + strResponse);
                }
            }

            return -1;
        }

        public int Interrupt_InitSync()
        {
            return -1;
        }

        /// <summary>
        /// Sends the GUID with ProfCnctReq; only a ProfCnctSucc reply gives 0, and its payload is
        /// decoded only for the log, where a null payload prints as nothing.
        /// </summary>
        public int Add_Profile(string strGUID)
        {
            if (SendData(OPCode.ProfCnctReq, strGUID))
            {
                OPCode opCodeResponse = OPCode.UNDEFINED;
                byte[] pDataResponse = null;
                if (ReceiveData(ref opCodeResponse, ref pDataResponse))
                {
                    string strResponse = (null == pDataResponse) ? null : System.Text.Encoding.UTF8.GetString(pDataResponse);
                    if (opCodeResponse == OPCode.ProfCnctSucc)
                    {
                        return 0;
                    }
                    Log.WriteLog(SERVER_TAG, Level.DBG, MethodBase.GetCurrentMethod().Name + " failed, opCode:" + opCodeResponse.ToString("G")
                        + "(" + opCodeResponse.ToString("X") + ")" + ", response: " + strResponse);
                }
            }
            return -1;
        }

        /// <summary>
        /// Same exchange as Add_Profile, but with ProfDel, and ProfDelFinish is the one reply that
        /// gives 0.
        /// </summary>
        public int Delete_Profile(string strGUID)
        {
            if (SendData(OPCode.ProfDel, strGUID))
            {
                OPCode opCodeResponse = OPCode.UNDEFINED;
                byte[] pDataResponse = null;
                if (ReceiveData(ref opCodeResponse, ref pDataResponse))
                {
                    string strResponse = (null == pDataResponse) ? null : System.Text.Encoding.UTF8.GetString(pDataResponse);
                    if (opCodeResponse == OPCode.ProfDelFinish)
                    {
                        return 0;
                    }
                    Log.WriteLog(SERVER_TAG, Level.DBG, MethodBase.GetCurrentMethod().Name + " failed, opCode:" + opCodeResponse.ToString("G")
                        + "(" + opCodeResponse.ToString("X") + ")" + ", response: " + strResponse);
                }
            }
            return -1;
        }

        /// <summary>
        /// Sends ProfCnctSucc with an empty payload and reads no reply; 0 means only that the write
        /// succeeded.
        /// </summary>
        public int ProfileConnectSuccess()
        {
            if (SendData(OPCode.ProfCnctSucc, string.Empty))
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Like ProfileConnectSuccess, but for ProfDelFinish: one write, no reply read.
        /// </summary>
        public int ProfileDeleteFinish()
        {
            if (SendData(OPCode.ProfDelFinish, string.Empty))
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Sends the same ERR_UNPAIRED error text that Start_Connect maps to 2, followed by the
        /// GUID, and waits for no reply.
        /// </summary>
        public int ResponseUnPairedPeer(string strGUID)
        {
            string strRequest = "ERR_UNPAIRED" + USB_COMMAND_SEPARATOR + strGUID;		//"ERR_UNPAIRED" <GUID> 
            if (SendData(OPCode.OPFailed, strRequest))
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Builds the same GUID and PC name payload as Start_Pair, with the same quoting rule, and
        /// sends it with PairSucc without reading a reply.
        /// </summary>
        public int ResponsePairSuccess(string strGUID, string strPCName)
        {
            string strRequest = string.Empty;
            {
                strRequest = strGUID;
                if (strPCName.Contains(USB_COMMAND_SEPARATOR))
                {
                    strRequest = strRequest + " \"" + strPCName + "\"";
                }
                else
                {
                    strRequest = strRequest + USB_COMMAND_SEPARATOR + strPCName;
                }
            }

            if (SendData(OPCode.PairSucc, strRequest))
            {
                return 0;
            }
            Log.WriteLog(SERVER_TAG, Level.DBG, MethodBase.GetCurrentMethod().Name + " failed, opCode:" + OPCode.PairSucc.ToString("G")
                + "(" + OPCode.PairSucc.ToString("X") + ")" + ", request: " + strRequest);
            return -1;
        }

        /// <summary>
        /// Return value means:
        /// 0 - Success
        /// 1 - unexpected response
        /// -1- communication fail
        /// </summary>
        public int GetFirmwareVersion(
                ref string strModel,
                ref string strSku,
                ref string strIMEI,
                ref string strFwVersion,
                ref string strFotaServerURI)
        {
            // The reply must repeat the GetFirmwareVersion opcode and hold at least model, IMEI
            // and version. On success strSku is set to empty, and strFotaServerURI changes only
            // when a fourth field exists. Any reply that fails these checks returns 1, even one
            // with the right opcode.
            if (SendData(OPCode.GetFirmwareVersion, string.Empty))
            {
                OPCode opCodeResponse = OPCode.UNDEFINED;
                byte[] pDataResponse = null;
                if (ReceiveData(ref opCodeResponse, ref pDataResponse))
                {
                    string strResponse = (null == pDataResponse) ? string.Empty : System.Text.Encoding.UTF8.GetString(pDataResponse);
                    if (opCodeResponse == OPCode.GetFirmwareVersion)
                    {
                        // StringSplitOptions.None keeps empty tokens, which count toward the field
                        // positions. Example: M1 123 "1.0 beta" refines to M1, 123, 1.0 beta, so
                        // the version is 1.0 beta.
                        string[] szResponse = strResponse.Split(new string[] { USB_COMMAND_SEPARATOR }, StringSplitOptions.None);
                        szResponse = RefineResponseToken(szResponse);

                        if (szResponse.Length >= 3)
                        {// 0: Model Number, 1: IMEI, 2: Firmware Version, optional 3: FOTA Server URL
                            strModel = szResponse[0];
                            strIMEI = szResponse[1];
                            strFwVersion = szResponse[2];
                            if (szResponse.Length >= 4)
                            {
                                strFotaServerURI = szResponse[3];
                            }
                            strSku = string.Empty;
                            return 0;
                        }
                    }
                    Log.WriteLog(SERVER_TAG, Level.DBG, MethodBase.GetCurrentMethod().Name
                        + " failed, opCode:" + opCodeResponse.ToString("G")
                        + "(" + opCodeResponse.ToString("X") + ")"
                        + ", response: " + strResponse
                        );
                    // A reply arrived but could not be used; -1 below is kept for a failed send or
                    // receive.
                    return 1;
                }
            }
            Log.WriteLog(SERVER_TAG, Level.DBG, MethodBase.GetCurrentMethod().Name
                        + " failed, opCode:" + OPCode.GetFirmwareVersion.ToString("G")
                        + "(" + OPCode.GetFirmwareVersion.ToString("X") + ")"
                        );
            return -1;
        }

        /// <summary>
        /// Each FOTA and SD wrapper returns SimpleRequest's code: 0 when the phone repeats the
        /// opcode with OK, 1 for any other reply, -1 when sending or receiving fails.
        /// </summary>
        public int SupportFOTA()
        {
            return SimpleRequest(OPCode.SupportFOTA, string.Empty);
        }

        /// <summary>
        /// The file path is sent as raw UTF-8 text with no quoting, even if it contains spaces.
        /// </summary>
        public int UploadFirmwareReq(string strFwFilepath)
        {
            return SimpleRequest(OPCode.UploadFirmwareReq, strFwFilepath);
        }

        /// <summary>
        /// The flag travels as the single character "1" when didCopy is true and "0" when it is
        /// false.
        /// </summary>
        public int UploadFirmwareFail(bool didCopy)
        {
            string reason = (didCopy == true) ? "1" : "0";
            return SimpleRequest(OPCode.UploadFirmwareFail, reason);
        }

        public int UpgradeFirmwareReq()
        {
            return SimpleRequest(OPCode.UpgradeFirmwareReq, string.Empty);
        }

        public int LockSyncForFOTA()
        {
            return SimpleRequest(OPCode.LockSyncForFOTA, string.Empty);
        }

        public int UnlockSyncForFOTA()
        {
            return SimpleRequest(OPCode.UnlockSyncForFOTA, string.Empty);
        }

        public int MountSD()
        {
            return SimpleRequest(OPCode.MountSD, string.Empty);
        }

        public int UnmountSD()
        {
            return SimpleRequest(OPCode.UnmountSD, string.Empty);
        }

        /// <summary>
        /// Success needs both the echoed request opcode and the payload OK. A null payload leaves
        /// strResponse null, the comparison fails, and the result is 1.
        /// </summary>
        private int SimpleRequest(OPCode opCodeReq, string strRequest)
        {
            if (SendData(opCodeReq, strRequest))
            {
                OPCode opCodeResponse = OPCode.UNDEFINED;
                byte[] pDataResponse = null;
                if (ReceiveData(ref opCodeResponse, ref pDataResponse))
                {
                    string strResponse = (null == pDataResponse) ? null : System.Text.Encoding.UTF8.GetString(pDataResponse);
                    if ((opCodeResponse == opCodeReq) && (OP_RC_OK == strResponse))
                    {
                        return 0;
                    }
                    Log.WriteLog(SERVER_TAG, Level.DBG, MethodBase.GetCurrentMethod().Name + ", opCode Response:" + opCodeResponse.ToString("G")
                        + "(" + opCodeResponse.ToString("X") + ")" + ", response: " + strResponse);
                    return 1;
                }
            }
            Log.WriteLog(SERVER_TAG, Level.DBG, MethodBase.GetCurrentMethod().Name + " failed, opCode Request:" + opCodeReq.ToString("G")
                        + "(" + opCodeReq.ToString("X") + ")" + ", request: " + strRequest);
            return -1;
        }

        /// <summary>
        /// device name from the phone can be
        ///    simple
        ///    "device name with space"
        ///    with username
        ///        "device name with username was wrongly separated/xxx"
        /// </summary>
        private void ParseDeviceUserName(
            ref string[] szResponse,
            ref int nIndex,
            ref string strDeviceName,
            ref string strUserName)
        {
            // After RefineDeviceName rejoins the name, the first '/' splits it into device name
            // and user name. A leading quote is cut from the user name and a trailing quote from
            // the device name. Example: Phone X/Bob gives the device name Phone X and the user
            // name Bob.
            RefineDeviceName(ref szResponse, ref nIndex, ref strDeviceName);

            int sepPos = strDeviceName.IndexOf('/');
            if (sepPos < 0)
            {
                return;
            }

            // When '/' is the last character, strUserName keeps the caller's value and only the
            // device name is cut.
            if (sepPos + 1 < strDeviceName.Length)
            {
                strUserName = strDeviceName.Substring(sepPos + 1);
                if (strUserName.StartsWith("\""))
                {
                    if (strUserName.Length > 1)
                    {
                        strUserName = strUserName.Substring(1);
                    }
                    else
                    {
                        strUserName = string.Empty;
                    }
                }
            }
            strDeviceName = strDeviceName.Substring(0, sepPos);
            if (strDeviceName.EndsWith("\""))
            {
                strDeviceName = strDeviceName.Remove(strDeviceName.Length - 1);
            }
        }

        /// <summary>
        /// Rebuilds a device name starting at szResponse[nIndex] and leaves nIndex on the first
        /// token after it. An unquoted token without '/' is the whole name. A token with a leading
        /// quote loses that quote, and the following tokens are joined with spaces until one ends
        /// in a quote, which is dropped. An unquoted token containing '/' starts the same joining
        /// from itself.
        /// </summary>
        private void RefineDeviceName(
                ref string[] szResponse,
                ref int nIndex,
                ref string strDeviceName)
        {
            bool startWithQuot = true;
            if (!szResponse[nIndex].StartsWith("\""))
            {
                startWithQuot = false;
                int sepPos = szResponse[nIndex].IndexOf('/');
                if (sepPos < 0)
                {
                    strDeviceName = szResponse[nIndex];
                    nIndex++;
                    return;
                }
            }

            StringBuilder sbDevName = new StringBuilder();

            if (startWithQuot)
            {
                sbDevName.Append(szResponse[nIndex].Substring(1));
                nIndex++;
            }

            int len = -1;
            // Stops one short of the last token, so the trailing error code is never taken into
            // the name, even when no closing quote appears.
            while (nIndex < szResponse.Length - 1)
            {
                len = szResponse[nIndex].Length - 1;
                // An empty token ends the scan.
                if (len < 0)
                {
                    break;
                }

                if (startWithQuot)
                {
                    sbDevName.Append(" ");
                }
                else
                {
                    // For an unquoted name containing '/', the first token needs no leading space;
                    // from the next token on, spaces are added.
                    startWithQuot = true;
                }

                if ('"' == szResponse[nIndex][len])
                {
                    sbDevName.Append(szResponse[nIndex].Substring(0, len));
                    nIndex++;
                    break;
                }
                else
                {
                    sbDevName.Append(szResponse[nIndex]);
                }

                nIndex++;
            }
            strDeviceName = sbDevName.ToString();
        }

        /// <summary>
        /// We got the command:  USB_SRV_CMD_FW_VER [OP Code]<Model><Attached Model><IMEI><Version|XcodeVersion>
        /// A version may contain spaces and then arrives quoted and split
        /// into several tokens, so the quoted tokens are joined again.
        /// </summary>
        /// <param name="szResponse">May contain versions with space character</param>
        private string[] RefineResponseToken(string[] szResponse)
        {
            // Rejoins quoted groups: a token that starts with a quote opens a group, and later
            // tokens are added with single spaces until one ends in a quote. The group then
            // becomes one entry without its quotes. Tokens outside groups are copied as they are.
            // A group that never closes is not added to the result.
            bool collecting = false;
            StringBuilder sbTemp = new StringBuilder();
            List<string> refinedList = new List<string>();
            foreach (string token in szResponse)
            {
                if (token.StartsWith(USB_COMMAND_DOUBLE_QUOTATION))
                {
                    collecting = true;
                    sbTemp.Append(token.Substring(1));
                }
                else if (collecting)
                {
                    sbTemp.Append(" ");
                    if (token.EndsWith(USB_COMMAND_DOUBLE_QUOTATION))
                    {
                        sbTemp.Append(token.Substring(0, token.Length - 1));
                        refinedList.Add(sbTemp.ToString());
                        sbTemp.Clear();
                        collecting = false;
                    }
                    else
                    {
                        sbTemp.Append(token);
                    }
                }
                else
                {
                    refinedList.Add(token);
                }
            }
            return refinedList.ToArray();
        }
    };
}
