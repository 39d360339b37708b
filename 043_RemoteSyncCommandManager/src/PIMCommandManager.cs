/*
 * Implements the client side of a line-based request/reply protocol for syncing PIM items with a
 * remote device. A static factory turns a semicolon-separated device property string into a cached
 * WiFi or USB manager, or a new local one. Each command method encodes a request, either
 * CRLF-terminated UTF-8 text or, for the batch commands, a length-prefixed binary buffer, and
 * passes it to a virtual HandleCommand that subclasses override to reach the device. Most text
 * replies are split by ParseResponse, which requires an OK, BAD or "NO <hex>" status line second
 * to last, and ParseErrorCode turns that hex into a RemoteDeviceError. Failures surface as a ref
 * error code, a false, null or empty return, or an IOException whose message starts with a
 * 0x-prefixed hex code, while Init performs the TRAN_INIT handshake once and latches _AlreadyInit
 * until CleanUpResources clears it together with the static cache slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace RemoteSyncCommandManager
{
    /// <summary>
    /// PIM CommandManager, parent of WiFiCommandManager and UsbCommandManager
    /// </summary>
    public abstract class PIMCommandManager
    {
        /// <summary>
        /// Line terminator for every text request and reply. Requests end their header and data
        /// lines with it, and SEPARATOR splits replies on it, so a reply's final CRLF always leaves
        /// an empty last element after splitting.
        /// </summary>
        protected const string Crlf = "\r\n";
        /// <summary>
        /// Substring that AdjustVCardContent looks for, case-sensitively and anywhere in a vCard
        /// line, to treat that line and its space-indented continuation lines as one base64 value.
        /// </summary>
        private const string _EncodingBase64 = "BASE64";
        /// <summary>
        /// Substring that makes AdjustVCardContent treat a vCard line as quoted-printable, joining
        /// lines that end in a soft-break '=' with a bare LF.
        /// </summary>
        private const string _EncodingQuotedPrintable = "QUOTED-PRINTABLE";
        /// <summary>
        /// Component tag passed as the first argument of every TelriRen.Log.WriteLog call in this
        /// class.
        /// </summary>
        private const string LOG_COMPONENT = "PIMCommandManager";
        /// <summary>
        /// Pair id given to the LocalCommandManager built for the File interface, since a File
        /// property string carries no pair id of its own.
        /// </summary>
        private const string LocalPairID = "LocalPairID";

        //static method for given different interface to create specify command manager
        public static PIMCommandManager CreatePIMCommandManager(string strDeviceProperties, string strConnectionInterface)
        {
            // Splits the property string on DEVICE_PROPERTY_SEPARATOR and scans the tokens for the
            // first one that parses to a supported interface code, then reads the following tokens
            // by position. Example: "1;P1;host;2" gives tokens 1, P1, host and 2; token 0 maps to
            // WiFi, so the WiFi branch uses pair id P1, address host and application code 2
            // (Outlook). Returns null when no token leads to a WiFi, USB or File branch.
            String[] byProperty1 = { DEVICE_PROPERTY_SEPARATOR };
            // RemoveEmptyEntries drops empty fields instead of keeping them, so in "1;;host;2" the
            // address moves into the pair-id slot and every later field shifts one place left.
            string[] deviceProperties = strDeviceProperties.Split(byProperty1, StringSplitOptions.RemoveEmptyEntries);//remote_device_properties

            for (int i = 0; i < deviceProperties.Length; i++)
            {
                if (String.IsNullOrEmpty(deviceProperties[i]))
                {
                    continue;
                }

                // sevice property should be format as 
                // {ConnectionInterface};{PairID};...

                // 1. Connection Interface (WiFi/USB/BT/File)
                if (!String.IsNullOrEmpty(strConnectionInterface) && strConnectionInterface != deviceProperties[i])
                {
                    continue;
                }

                // parse type of connection interfcae
                ConnectionInterface nConnectionInterface = ConnectionInterface.UNDEFINED;

                try
                {
                    // Convert.ToInt32 throws FormatException for non-numeric text such as a pair
                    // id. The catch leaves the value UNDEFINED, so that token falls to the default
                    // branch and the scan moves on to the next token. Numbers with no enum member,
                    // and 0, also reach the default branch.
                    nConnectionInterface = (ConnectionInterface)Convert.ToInt32(deviceProperties[i]);
                }
                catch (Exception e)
                {
                    new System.IO.IOException("0x0FFF [" + e.Message + "] " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", parse connection interface failed: " + deviceProperties[i]);
                }

                // Only the WiFi, File and USB branches return; BT and unknown codes leave the
                // switch and the loop continues with the next token.
                switch (nConnectionInterface)
                {
                    case ConnectionInterface.WiFi:
                        {
                            // WiFi properties are positional: the pair id and the address must
                            // follow the interface token directly.
                            string strPairID = deviceProperties[i + 1]; // 2. PairID
                            string strIP = deviceProperties[i + 2]; // 3. IP
                            PIMApplication nPimApp = PIMApplication.UNDEFINED;
                            // The property string has no port field, so -1 is what
                            // WiFiCommandManager receives as its port.
                            int nPort = -1;

                            // The application code is optional for WiFi. Without a fourth field,
                            // or when it is not an integer and the bare catch swallows the
                            // exception, nPimApp stays UNDEFINED.
                            if ((i + 3) < deviceProperties.Length)
                            {
                                try
                                {
                                    string strAppCode = deviceProperties[i + 3];
                                    int nCode = Convert.ToInt32(strAppCode);
                                    // Codes above LAST_VALID_PIM are mapped to UNDEFINED; for
                                    // example 5 becomes UNDEFINED while 2 stays Outlook.
                                    if (PIMApplication.LAST_VALID_PIM < (PIMApplication)nCode)
                                    {
                                        nPimApp = PIMApplication.UNDEFINED;
                                    }
                                    else
                                    {
                                        nPimApp = (PIMApplication)nCode;
                                    }
                                }
                                catch
                                {
                                    ;
                                }
                            }

                            // The static cached WiFi manager is reused only when its pair id and
                            // its application both match this request and its IsValid override
                            // reports true. The base IsValid returns false, so without an override
                            // a new instance is always built.
                            if (null != _WiFiCmdMgr)
                            {
                                if (_WiFiCmdMgr._strPairID == strPairID && _WiFiCmdMgr._PimApplication == nPimApp)
                                {
                                    if (_WiFiCmdMgr.IsValid())
                                    {
                                        return _WiFiCmdMgr;
                                    }
                                    else
                                    {
                                        TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", WiFiCommandManager is invalid");
                                    }
                                }
                            }

                            // A fresh manager replaces the static cache entry, so a later call
                            // with the same pair id and application can reuse it; the previously
                            // cached instance is simply dropped from the field.
                            WiFiCommandManager pim = new WiFiCommandManager(strIP, nPort);
                            if (null != pim)
                            {
                                pim._strPairID = strPairID;
                                pim._PimApplication = nPimApp;

                                _WiFiCmdMgr = pim;
                                return pim;
                            }
                        }
                        i += 3;

                        break;
                    case ConnectionInterface.File:
                        {
                            // The File interface takes no further fields, gets no cache entry and
                            // is given the fixed LocalPairID, so every call builds a new
                            // LocalCommandManager.
                            LocalCommandManager pim = new LocalCommandManager(string.Empty, -1);

                            if (null != pim)
                            {
                                pim._strPairID = LocalPairID;

                                return pim;
                            }
                        }
                        i += 1;

                        break;
                    case ConnectionInterface.USB:
                        {
                            // USB uses the same positional layout as WiFi, with a device unique id
                            // in the third field in place of an address.
                            string strPairID = deviceProperties[i + 1];
                            string strUniqueId = deviceProperties[i + 2];
                            PIMApplication nPimApp = PIMApplication.UNDEFINED;

                            // Reading the fourth field sits inside the try, so a missing
                            // application code raises IndexOutOfRangeException, which the bare
                            // catch absorbs, leaving nPimApp UNDEFINED.
                            try
                            {
                                string strAppCode = deviceProperties[i + 3];
                                int nCode = Convert.ToInt32(strAppCode);
                                if (PIMApplication.LAST_VALID_PIM < (PIMApplication)nCode)
                                {
                                    nPimApp = PIMApplication.UNDEFINED;
                                }
                                else
                                {
                                    nPimApp = (PIMApplication)nCode;
                                }
                            }
                            catch
                            {
                                ;
                            }

                            // Same reuse rule as WiFi: pair id, application and IsValid must all
                            // agree before the cached USB manager is returned. Otherwise the
                            // invalid one is logged and a new manager takes its place.
                            if (null != _UsbCmdMgr)
                            {
                                if (_UsbCmdMgr._strPairID == strPairID && _UsbCmdMgr._PimApplication == nPimApp)
                                {
                                    if (_UsbCmdMgr.IsValid())
                                    {
                                        return _UsbCmdMgr;
                                    }
                                    else
                                    {
                                        TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", USBCommandManager is invalid");
                                    }
                                }
                            }

                            // The new USB manager is built from the unique id alone; pair id and
                            // application are set on it afterwards, and it then becomes the static
                            // cache entry.
                            USBCommandManager pim = new USBCommandManager(strUniqueId);

                            if (null != pim)
                            {
                                pim._strPairID = strPairID;
                                pim._PimApplication = nPimApp;

                                _UsbCmdMgr = pim;
                                return pim;
                            }
                        }
                        i += 3;

                        break;
                    // For BT and any other code the switch breaks and the scan carries on with the
                    // next token.
                    case ConnectionInterface.BT:
                        new System.NotImplementedException(System.Reflection.MethodBase.GetCurrentMethod().Name + ", BT connection interface not support yet");
                        break;
                    default:
                        new System.NotImplementedException(System.Reflection.MethodBase.GetCurrentMethod().Name + ", connection interface not support yet");
                        break;
                }
            }

            // Reached when the whole string is consumed without a WiFi, USB or File token,
            // including when the filter matched nothing or the string held no tokens.
            return null;
        }

        /// <summary>
        /// Public, static and writable, so any code that changes it changes how every later
        /// CreatePIMCommandManager call splits its input.
        /// </summary>
        public static String DEVICE_PROPERTY_SEPARATOR = ";";

        /* device properties is composed of
         *   (sync interface);(data 1); ... ;(data n)
         * for WiFi:
         *   1;(pair id);(remote IP);(PIM application)
         * for USB:
         *   2;(pair id);(remote unique key);(PIM application)
         * for BT:
         *   3;... not supported
         * for File:
         *   4
         */
        public enum ConnectionInterface
        {
            /// <summary>
            /// Members are numbered in declaration order, and the factory casts the parsed integer
            /// straight to this type, so inserting a member before File would renumber the codes
            /// that existing property strings use.
            /// </summary>
            UNDEFINED = 0,
            WiFi,
            USB,
            BT,
            File
        }

        /// <summary>
        /// remote PIM application
        /// </summary>
        public enum PIMApplication
        {
            /// <summary>
            /// Codes arrive as integers in the fourth property field. LAST_VALID_PIM is the upper
            /// bound the factory checks, and PIM_APPLICATION_NONE is only another name for
            /// UNDEFINED, which the change-list and success-list requests treat as leaving the
            /// application field out.
            /// </summary>
            UNDEFINED = 0,
            AlririoPIM,
            Outlook,
            LAST_VALID_PIM = Outlook,
            PIM_APPLICATION_NONE = UNDEFINED,
        }

        /// <summary>
        /// sync progress report provider position
        /// </summary>
        public enum SYNC_PROVIDER_POSITION
        {
            /// <summary>
            /// Sent in progress reports as its numeric value through ToString("D"). The aliases
            /// share the values 0, 1 and 2, so Unknown, SYNC_PROVIDER_POSITION_NONE and
            /// SYNC_PROVIDER_POSITION_OTHER all go out as 2.
            /// </summary>
            Local,
            Remote,
            Unknown,
            SYNC_PROVIDER_POSITION_LOCAL = Local,
            SYNC_PROVIDER_POSITION_REMOTE = Remote,
            SYNC_PROVIDER_POSITION_NONE = Unknown,
            SYNC_PROVIDER_POSITION_OTHER = Unknown,
        }

        /// <summary>
        /// sync progress report stage
        /// </summary>
        public enum SYNC_PROGRESS_STAGE
        {
            /// <summary>
            /// Also sent numerically. Each alias resolves to one of the three base stages, so
            /// PROGRESS_READING and PROGRESS_ROUND0 both go out as 0 and PROGRESS_UPDATING as 2.
            /// </summary>
            ChangeDetection,
            ChangeEnumeration,
            ChangeApplication,
            PROGRESS_ROUND0 = ChangeDetection,
            PROGRESS_READING = ChangeDetection,
            PROGRESS_WIRTING = ChangeEnumeration,
            PROGRESS_UPDATING = ChangeApplication,
            SYNC_PROGRESS_STAGE_PRE_PROCESSING = ChangeDetection,
            SYNC_PROGRESS_STAGE_PROCESSING = ChangeEnumeration,
            SYNC_PROGRESS_STAGE_POST_PROCESSING = ChangeApplication
        }

        // synchronize object type
        public enum SYNC_TYPE
        { 
            /// <summary>
            /// Sent as a decimal number in text requests and as a single byte in batch headers,
            /// which works because the values stay within 0 to 4. CONTACT and its aliases also
            /// route item data through AdjustVCardContent.
            /// </summary>
            CONTACT = 0,
            CALENDAR,
            TASK,
            FILE,
            UNSUPPORTED,
            SYNC_TYPE_CONTACT = CONTACT,
            CONTACTS = CONTACT,
            SYNC_TYPE_CALENDAR = CALENDAR
        }

        /// <summary>
        /// item status
        /// </summary>
        public enum ITEM_STATUS
        { 
            /// <summary>
            /// Status codes as they appear at the end of each change-list line.
            /// GetChangeListByTimeStamp keeps only CREATE (0), EDIT (1) and DELETE (2) and logs
            /// anything else, including NON_MODIFIED (3).
            /// </summary>
            CREATE = 0,
            EDIT, 
            DELETE,
            NON_MODIFIED,
            ITEM_ADDED = CREATE,
            ITEM_STATUS_ADDED = CREATE,
            ITEM_STATUS_MODIFIED = EDIT,
            ITEM_STATUS_DELETED = DELETE,
            ITEM_STATUS_EXISTED = NON_MODIFIED
        }

        //====================================================

        public String PairID
        {
            // Set by the factory, with LocalPairID for File. The command methods don't read it and
            // take their pair id as an argument instead, so callers must pass a matching value
            // themselves.
            get { return _strPairID; }
        }

        /// <summary>
        /// Empty until the factory assigns it; nothing else in this class writes it.
        /// </summary>
        private string _strPairID = string.Empty;

        /// <summary>
        /// One cached manager per transport for the whole process. CreatePIMCommandManager reads
        /// and replaces them, and CleanUpResources clears the one that matches the type of the
        /// instance being cleaned.
        /// </summary>
        private static WiFiCommandManager _WiFiCmdMgr = null;
        private static USBCommandManager _UsbCmdMgr = null;
        //====================================================
        // functions

        /// <summary>
        /// mandatory call as TRAN_INIT command + [PAIR ID]
        /// to tell server following command is privated for role and PairID
        /// </summary>
        public bool Init(String strPairID)
        {
            // Convenience overload that starts from success and no capabilities, then discards the
            // error code and the SupportKeepAlive and SupportBatch flags that the full overload
            // reports.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            bool bSupportKeepAlive = false;
            bool bSupportBatch = false;

            return Init(strPairID, ref enumErrorCode, ref bSupportKeepAlive, ref bSupportBatch);
        }

        /// <summary>
        /// Local application chosen in the device property string; appended to change-list and
        /// success-list requests only when it isn't UNDEFINED.
        /// </summary>
        private PIMApplication _PimApplication;
        /// <summary>
        /// Application the remote names in its TRAN_INIT reply. YES maps to UNDEFINED, AlririoPIM
        /// and Outlook map to their members, and a successful Finish or a YES from
        /// ResetServerStatus sets it back to UNDEFINED.
        /// </summary>
        private PIMApplication _RemotePimApplication;
        public PIMApplication RemotePimApplication
        {
            get
            {
                return _RemotePimApplication;
            }
        }
        
        /// <summary>
        /// Protected, so instances come only from subclasses, normally through
        /// CreatePIMCommandManager.
        /// </summary>
        protected PIMCommandManager()
        {

        }

        /// <summary>
        /// mandatory call as TRAN_INIT command + [PAIR ID]
        /// to tell server following command is privated for role and PairID
        /// </summary>
        public bool Init(String strPairID, ref SyncEngine.RemoteDeviceError enumErrorCode, ref bool bSupportKeepAlive, ref bool bSupportBatch)
        {
            // The error code starts at success so that only a failure further down changes it.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
            // After a successful handshake no request is sent again. The keep-alive flag comes
            // from the GetKeepAliveTimeOut override, which is false in the base class, and
            // bSupportBatch keeps whatever value the caller passed in.
            if (_AlreadyInit)
            {
                bSupportKeepAlive = GetKeepAliveTimeOut();
                return true;
            }

            bSupportKeepAlive = false;
            bSupportBatch = false;

            // The request body is just the pair id and CRLF; with pair id P1 the text sent is
            // "P1\r\n".
            StringBuilder sbRequest = new StringBuilder();
            sbRequest.Append(strPairID);
            sbRequest.Append(Crlf);

            // The virtual HandleCommand does the transport. The base version returns null with
            // success, which the next check turns into an invalid-response IOException.
            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_INIT, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            // A null or empty reply with an error code from the transport returns false with that
            // code. With success it becomes ERROR_WCMM_INVALID_RESPONSE and is thrown, so an empty
            // reply never counts as a successful handshake.
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }

                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            // ParseResponse returns null unless the second-to-last CRLF-separated element is OK,
            // BAD or starts with "NO ". A YES, AlririoPIM or Outlook reply must therefore still
            // carry one of those status lines before the final CRLF, as in "YES\r\nOK\r\n".
            String[] lines = ParseResponse(strRet);
            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }
            else if (2 <= lines.Length)
            {
                // Every line after the first is checked for the capability words, matched exactly
                // and case-sensitively. For "Outlook\r\nSupportKeepAlive\r\nOK\r\n" the elements
                // are Outlook, SupportKeepAlive, OK and an empty string, so only bSupportKeepAlive
                // becomes true. The flags are set before the first line is judged, so they are
                // reported even when the handshake then fails.
                for (int i = 1; i < lines.Length; ++i)
                {
                    if (bSupportKeepAlive == false && "SupportKeepAlive" == lines[i])
                    {
                        bSupportKeepAlive = true;
                    }
                    else if (bSupportBatch == false && "SupportBatch" == lines[i])
                    {
                        bSupportBatch = true;
                    }
                }
            }

            // Only these three first lines complete the handshake. Each sets _AlreadyInit, which
            // makes later Init calls on this instance return true without contacting the remote.
            if ("YES" == lines[0])
            {
                _AlreadyInit = true;
                _RemotePimApplication = PIMApplication.UNDEFINED;
                return true;
            }
            else if ("AlririoPIM" == lines[0])
            {
                _AlreadyInit = true;
                _RemotePimApplication = PIMApplication.AlririoPIM;
                return true;
            }
            else if ("Outlook" == lines[0])
            {
                _AlreadyInit = true;
                _RemotePimApplication = PIMApplication.Outlook;
                return true;
            }
            else if (lines[0].StartsWith("NO "))
            {
                // A "NO <hex>" first line returns false with the parsed code. If the code can't be
                // parsed, or equals ERROR_WCMM_UNKNOWN, the method throws instead.
                ParseErrorCode(lines[0], ref enumErrorCode);
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_UNKNOWN != enumErrorCode)
                {
                    return false;
                }
                else
                {
                    throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to parse error code: " + lines[0]);
                }
            }
            else if ("BAD" == lines[0])
            {
                // BAD returns false while enumErrorCode is still ERROR_WCMM_SUCCESS, so callers
                // must use the return value, not the code, to notice this refusal.
                return false;
            }
            else
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to analyze the first line of the response: " + lines[0]);
            }
        }

        /// <summary>
        /// mandatory call as TRAN_INIT command + [PAIR ID] + TYPE
        /// to tell server following command is privated for role and PairID
        /// </summary>
        public bool Init(String strPairID, String strType, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Shares the _AlreadyInit flag with the other overload, so whichever succeeds first
            // makes both return true at once. This overload doesn't report keep-alive or batch
            // support.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
            if (_AlreadyInit)
            {
                return true;
            }

            StringBuilder sbRequest = new StringBuilder();

            sbRequest.Append(strPairID);
            // The optional type is appended after a single space, so pair P1 with type T sends "P1
            // T\r\n". A null or empty type sends the same text as the other overload.
            if (!String.IsNullOrEmpty(strType))
            {
                sbRequest.Append(" ");
                sbRequest.Append(strType);
            }
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_INIT, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }

                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null");
            }
            
            String[] lines = ParseResponse(strRet);
            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            // Only lines[0] is inspected here; any capability words further down the reply are
            // ignored.
            if ("YES" == lines[0])
            {
                _AlreadyInit = true;
                _RemotePimApplication = PIMApplication.UNDEFINED;
                return true;
            }
            else if ("AlririoPIM" == lines[0])
            {
                _AlreadyInit = true;
                _RemotePimApplication = PIMApplication.AlririoPIM;
                return true;
            }
            else if ("Outlook" == lines[0])
            {
                _AlreadyInit = true;
                _RemotePimApplication = PIMApplication.Outlook;
                return true;
            }
            else if (lines[0].StartsWith("NO "))
            {
                ParseErrorCode(lines[0], ref enumErrorCode);
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_UNKNOWN != enumErrorCode)
                {
                    return false;
                }
                else
                {
                    throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", error line: " + lines[0]);
                }
            }
            else if ("BAD" == lines[0])
            {
                return false;
            }
            else
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to analyze the first line of the response: " + lines[0]);
            }
        }

        /// <summary>
        /// Not virtual and always false, so subclasses can't advertise timestamp support through
        /// this method.
        /// </summary>
        public bool IsSupportTimeStamp()
        {
            return false;
        }

        /// <summary>
        /// Hook for subclasses to switch the transport keep-alive on or off. The base does nothing,
        /// so ReSetKeepAliveTimeOut has no effect unless this is overridden.
        /// </summary>
        protected virtual void SetKeepAliveTimeOut(bool bSet)
        {
        }

        public void ReSetKeepAliveTimeOut(bool isSupportKeepAlive)
        {
            SetKeepAliveTimeOut(isSupportKeepAlive);
        }

        /// <summary>
        /// Supplies the keep-alive answer on repeated Init calls; the base always answers false.
        /// </summary>
        protected virtual bool GetKeepAliveTimeOut()
        {
            return false;
        }

        /// <summary>
        /// query remote device if support to adjust timeout of keep alive
        /// </summary>
        public bool IsSupportKeepAlive()
        {
            // Sends TRAN_SUPPORT_KEEP_ALIVE with an empty line. The transport error code is kept
            // local and dropped, so a null or empty reply simply reads as not supported.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();

            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_SUPPORT_KEEP_ALIVE, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);

            if (String.IsNullOrEmpty(strRet))
            {
                return false;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                return false;
            }

            // "YES\r\nOK\r\n" answers true. A bare "NO\r\n" never gets this far: it lacks both the
            // "NO " form with a space and an OK or BAD line, so ParseResponse yields null and
            // false is returned above.
            if ("YES" == lines[0])
            {
                return true;
            }
            else if ("NO" == lines[0])
            {
                return false;
            }
            else if ("BAD" == lines[0])
            {
                return false;
            }
            else
            {
                // Any other first line, such as a bare number, is treated as a protocol error and
                // thrown with the literal 0x6003 prefix.
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to analyze the first line of the response: " + lines[0]);
            }
        }

        /// <summary>
        /// query remote device if support batch opeartion for getting data、creating data、updating data and deleting data
        /// </summary>
        public bool IsSupportBatch()
        {
            // Follows IsSupportKeepAlive step for step and only the opcode differs: transport
            // failures and unparsable replies read as false, YES is true, NO and BAD are false,
            // and unknown first lines throw.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();

            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_SUPPORT_BATCH, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);

            if (String.IsNullOrEmpty(strRet))
            {
                return false;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                return false;
            }

            if ("YES" == lines[0])
            {
                return true;
            }
            else if ("NO" == lines[0])
            {
                return false;
            }
            else if ("BAD" == lines[0])
            {
                return false;
            }
            else
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to analyze the first line of the response: " + lines[0]);
            }
        }

        /// <summary>
        /// get the change list on remote device
        /// </summary>
        public Dictionary<string, ITEM_STATUS> GetChangeList(string strPairID, SYNC_TYPE syncType, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Passing a null timestamp makes GetChangeListByTimeStamp pick TRAN_GET_CHANGE_LIST
            // and leave the time field out of the request.
            return GetChangeListByTimeStamp(strPairID, syncType, null, ref enumErrorCode);
        }

        /// <summary>
        /// get the change list on remote device
        /// </summary>
        /// <param name="dtQuery">query time stamp or null</param>
        public Dictionary<string, ITEM_STATUS> GetChangeListByTimeStamp(string strPairID, SYNC_TYPE syncType, DateTime? dtQuery, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Builds "pair type [app] [time]" and returns a map from item id to CREATE, EDIT or
            // DELETE. It returns null only when the transport reports an error, and an empty map
            // when the remote reports zero changes. Every malformed reply throws IOException with
            // enumErrorCode set.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
            USBServer.USBServer.OPCode opCode = USBServer.USBServer.OPCode.INVALID;

            StringBuilder sbRequest = new StringBuilder();

            if (dtQuery.HasValue)
            {
                opCode = USBServer.USBServer.OPCode.TRAN_GET_CHANGE_LIST_BY_TIMESTAMP;
            }
            else
            {
                opCode = USBServer.USBServer.OPCode.TRAN_GET_CHANGE_LIST;
            }

            sbRequest.Append(strPairID);
            sbRequest.Append(" ");
            sbRequest.Append(syncType.ToString("D"));
            // The application number is inserted only for a known application, so with Outlook
            // selected and CONTACT the line starts "P1 0 2".
            if (PIMApplication.UNDEFINED != _PimApplication)
            {
                sbRequest.Append(" ");
                sbRequest.Append(_PimApplication.ToString("D"));
            }

            if (dtQuery.HasValue)
            {
                sbRequest.Append(" ");
                // The "s" format with the invariant culture gives the sortable yyyy-MM-ddTHH:mm:ss
                // form without any offset, whatever the machine's locale, so the DateTime's Kind
                // is not carried in the request.
                sbRequest.Append(dtQuery.Value.ToString("s", System.Globalization.CultureInfo.InvariantCulture));
            }

            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(opCode, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            // As in Init, an empty reply with a transport error returns null and with success
            // throws. The two throws differ only in the "(no timestamp)" tag, which tells the log
            // which opcode was used.
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return null;
                }

                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;

                if (dtQuery.HasValue)
                {
                    throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
                }
                else
                {
                    throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + "(no timestamp), response is null"); ;
                }
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            // The status line is second to last because the reply's final CRLF leaves an empty
            // last element. A "NO <hex>" status is parsed into enumErrorCode and still thrown, and
            // BAD is thrown as an invalid response.
            if ("OK" != lines[lines.Length - 2])
            {
                if (lines[lines.Length - 2].StartsWith("NO "))
                {
                    ParseErrorCode(lines[lines.Length - 2], ref enumErrorCode);
                    throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", error line: " + lines[lines.Length - 2]);
                }
                else
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;

                    if (dtQuery.HasValue)
                    {
                        throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is not ok:" + lines[lines.Length - 2]);
                    }
                    else
                    {
                        throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + "(no timestamp), response is not ok:" + lines[lines.Length - 2]);
                    }
                }
            }

            int nSize = 0;
            try
            {
                // The first line is the item count. For example "2\r\nid1 0\r\nid2 2\r\nOK\r\n"
                // gives nSize 2 and the elements 2, id1 0, id2 2, OK and an empty string,
                // producing id1 as CREATE and id2 as DELETE.
                nSize = Convert.ToInt32(lines[0]);//my be throw exception
            }
            catch (Exception e)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " [" + e.Message + "]" + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to convert string to int32:" + lines[0], e);
            }

            // The count only has to be smaller than the element count, so with 5 elements nSize
            // may be at most 4. A negative count also passes and yields an empty map, since the
            // loop below then runs zero times.
            if (nSize >= lines.Length)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                if (dtQuery.HasValue)
                {
                    throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response has invalid size:" + nSize + ", array length:" + lines.Length);
                }
                else
                {
                    throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + "(no timestamp), response has invalid size:" + nSize + ", array length:" + lines.Length);
                }
            }

            Dictionary<string, ITEM_STATUS> dicRet = new Dictionary<string, ITEM_STATUS>();

            dicRet.Clear();

            if (0 == nSize)
            {
                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", no item has been changed, nSize:" + nSize);
                return dicRet;
            }

            char[] charSeperators = new char[] { ' ' };
            string[] szTokens = null;
            // Each item line is split on single spaces; lines with fewer than two tokens are
            // skipped without error.
            for (int i = 1; i <= nSize; i++)
            {
                try
                {
                    szTokens = lines[i].Split(charSeperators);

                    if (2 > szTokens.Length)
                    {
                        continue;
                    }

                    string strIdKey = szTokens[0];

                    // The last token is the status, and all earlier tokens are rejoined with
                    // single spaces to form the id. "my item 1" gives id "my item" with EDIT, and
                    // runs of spaces survive because Split keeps the empty tokens between them.
                    for (int j = 1; j < szTokens.Length - 1; j++)
                    {
                        strIdKey += " " + szTokens[j];
                    }

                    int nStatus = Convert.ToInt32(szTokens[szTokens.Length - 1]);
                    // Integer values other than CREATE, EDIT and DELETE, including NON_MODIFIED,
                    // are logged and left out of the map rather than failing the call.
                    switch ((ITEM_STATUS)nStatus)
                    {
                        case ITEM_STATUS.CREATE:
                            dicRet.Add(strIdKey, ITEM_STATUS.CREATE);
                            break;
                        case ITEM_STATUS.DELETE:
                            dicRet.Add(strIdKey, ITEM_STATUS.DELETE);
                            break;
                        case ITEM_STATUS.EDIT:
                            dicRet.Add(strIdKey, ITEM_STATUS.EDIT);
                            break;
                        default:
                            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", event id:" + strIdKey + " has an invalid status:" + nStatus);
                            break;
                    }
                }
                catch (ArgumentException e)
                {
                    // Dictionary.Add throws ArgumentException for an id already in the map, so a
                    // duplicate id in the reply ends up here and is rethrown as an
                    // invalid-response IOException.
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                    if (dtQuery.HasValue)
                    {
                        throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " [" + e.Message + "] " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to split response with ' ', response:" + lines[i]);
                    }
                    else
                    {
                        throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " [" + e.Message + "] " + System.Reflection.MethodBase.GetCurrentMethod().Name + "(no timestamp), Failed to split response with ' ', response:" + lines[i]);
                    }
                }
                catch (Exception e)
                {
                    // A status token that isn't an integer makes Convert.ToInt32 throw
                    // FormatException, which is caught here. In every exception case the map built
                    // so far is discarded.
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                    if (dtQuery.HasValue)
                    {
                        throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " [" + e.Message + "] " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to convert status string to enum ' ', response:" + lines[i]);
                    }
                    else
                    {
                        throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " [" + e.Message + "] " + System.Reflection.MethodBase.GetCurrentMethod().Name + "(no timestamp), Failed to convert status string to enum ' ', response:" + lines[i]);
                    }
                }
            }

            return dicRet;
        }

        /// <summary>
        /// get the data lines of an item on remote device
        /// </summary>
        public string[] GetItemData(string strPairID, SYNC_TYPE syncType, string strEventID, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Sends "pair type id" and returns the item's lines without the count, the status and
            // the trailing empty element. It returns null both for a transport error and for a
            // non-OK status, with the code set, and an empty array when there is no data.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();
            sbRequest.Append(strPairID);
            sbRequest.Append(" ");
            sbRequest.Append(syncType.ToString("D"));
            sbRequest.Append(" ");
            sbRequest.Append(strEventID);
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_GET_ITEM_DATA, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return null;
                }

                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            // Unlike the change list, a non-OK status here is logged and returned as null instead
            // of thrown.
            if ("OK" != lines[lines.Length - 2])
            {
                if (lines[lines.Length - 2].StartsWith("NO "))
                {
                    ParseErrorCode(lines[lines.Length - 2], ref enumErrorCode);
                }
                else
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }

                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", result is not OK:" + lines[lines.Length - 2]);
                return null;
            }

            List<string> lsItemData = new List<string>();

            // A count of "0", or a reply of fewer than four elements (count, one data line,
            // status, empty), means no data. The empty array lets callers tell no data apart from
            // the null failure result.
            if ("0" == lines[0] || 4 > lines.Length)
            {
                return new string[0];
            }

            // The data span comes from the element count, not from the number in lines[0]. For
            // count, BEGIN:VCARD, END:VCARD, OK and an empty string, nItemDataSize is 3 and
            // elements 1 and 2 are returned.
            int nItemDataSize = lines.Length - 2;
            for (int i = 1; i < nItemDataSize; ++i)
            {
                lsItemData.Add(lines[i]);
            }

            return lsItemData.ToArray();
        }

        /// <summary>
        /// get the data lines of several items on remote device in one batch
        /// </summary>
        public bool GetItemDataBatch(SYNC_TYPE syncType, string[] strEventIDs, ref string[][] szItemDatas, ref SyncEngine.RemoteDeviceError[] enumErrorCodes)
        {
            // The output arrays are sized to the request first and replaced only if the reply
            // reports a different count. The transport's error code stays local, so the ref codes
            // are the only per-item result.
            szItemDatas = new string[strEventIDs.Length][];
            enumErrorCodes = new SyncEngine.RemoteDeviceError[strEventIDs.Length];
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " prepare to send "
                + strEventIDs.Length + " items.");
            ArrayList lArrData = new ArrayList();
            // Binary request header: one byte of sync type, a 4-byte item count in the machine's
            // byte order from BitConverter (little-endian on common hardware), then 4 zero bytes.
            lArrData.Add(Convert.ToByte(syncType.ToString("D")));
            lArrData.AddRange(BitConverter.GetBytes(strEventIDs.Length));
            byte[] baBuff2 = new byte[4];
            lArrData.AddRange(baBuff2);
            for (int i = 0; i < strEventIDs.Length; i++)
            {
                // Each id is sent as its UTF-8 byte length, again in machine order, followed by
                // the id and a trailing comma; for id "ab" that is the length 3 and then the bytes
                // of "ab,".
                byte[] baBuff = Encoding.UTF8.GetBytes(strEventIDs[i] + ",");
                byte[] PaketMesseageLength = BitConverter.GetBytes(baBuff.Length);
                lArrData.AddRange(PaketMesseageLength);
                lArrData.AddRange(baBuff);
            }
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_GET_ITEM_BATCH, (byte[])lArrData.ToArray(typeof(byte)), ref enumErrorCode);
            // A null reply returns false when the transport set an error and throws when it claims
            // success. Any other reply is decoded as binary here rather than through
            // ParseResponse.
            if (baRet == null)
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }
            int nStartpos = 0;
            byte[] bnum = new byte[4];
            // Reply integers are big-endian: the four bytes are reversed before BitConverter, so
            // 00 00 00 02 becomes 02 00 00 00 and reads as 2 on a little-endian machine.
            bnum[0] = baRet[nStartpos + 3];
            bnum[1] = baRet[nStartpos + 2];
            bnum[2] = baRet[nStartpos + 1];
            bnum[3] = baRet[nStartpos + 0];
            nStartpos += 4;
            int nRetSize = BitConverter.ToInt32(bnum, 0);
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " get return count\t" + nRetSize);
            // Each reported item needs at least its 4-byte length, so the count can't exceed the
            // remaining bytes divided by 4; a 12-byte reply allows at most (12-4)/4 = 2 items.
            // Negative or larger counts return false.
            if (nRetSize < 0 || nRetSize > (baRet.Length - nStartpos) / 4)
            {
                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " batch return count invalid\t" + nRetSize);
                return false;
            }
            // A count that differs from the request is logged but tolerated. The output arrays are
            // reallocated to the reply's count, so callers must check their length rather than
            // assume it equals strEventIDs.Length.
            if (nRetSize != strEventIDs.Length)
            {
                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " batch return count no match\t" + nRetSize + "!=" + strEventIDs.Length);
                szItemDatas = new string[nRetSize][];
                enumErrorCodes = new SyncEngine.RemoteDeviceError[nRetSize];
            }
            for (int i = 0; i < nRetSize; i++)
            {
                try
                {
                    bnum[0] = baRet[nStartpos + 3];
                    bnum[1] = baRet[nStartpos + 2];
                    bnum[2] = baRet[nStartpos + 1];
                    bnum[3] = baRet[nStartpos + 0];
                    nStartpos += 4;
                    Int32 currentsize = BitConverter.ToInt32(bnum, 0);
                    // Each record's big-endian length must fit in the bytes left; otherwise the
                    // IOException is caught below and the whole call returns false.
                    if (currentsize < 0 || currentsize > baRet.Length - nStartpos)
                    {
                        throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", item has invalid size:" + currentsize);
                    }
                    byte[] TempBuf = new byte[currentsize];
                    Array.Copy(baRet, nStartpos, TempBuf, 0, currentsize);

                    string strRet2 = Encoding.UTF8.GetString(TempBuf);
                    // Each record is "id,status,data", and the limit of 3 keeps commas inside the
                    // data. For "id1,OK,BEGIN:VCARD\r\nEND:VCARD\r\n" the parts are id1, OK and
                    // the vCard text. The id part is not used, so results are matched to requests
                    // by position.
                    string[] lines = strRet2.Split(",".ToCharArray(), 3, StringSplitOptions.None);
                    nStartpos += currentsize;
                    if (lines[1] == "OK")
                    {
                        enumErrorCodes[i] = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
                    }
                    else
                    {
                        enumErrorCodes[i] = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                        TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " Return result is not OK , NO." + i + " " + lines[1]);
                    }
                    // The data is split on CRLF with empty entries kept, so the example above
                    // yields BEGIN:VCARD, END:VCARD and a trailing empty string. An item with a
                    // non-OK status still gets its data array.
                    szItemDatas[i] = lines[2].Split(SEPARATOR, StringSplitOptions.None);
                }
                catch (Exception ex)
                {
                    // A malformed record, including one with fewer than three comma parts, stops
                    // parsing and returns false; slots filled before it keep their values.
                    TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " Parse return data fail at item NO." + i + " " + ex.ToString());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// create an item on remote device
        /// </summary>
        /// <param name="szItemData">
        ///     the format of sItemData
        ///     =============================================
        ///     BEGIN:VCARD
        ///     VERSION:3.0
        ///     ......
        ///     END:VCARD
        /// </param>
        /// <returns>Returns a NULL or empty string if failed</returns>
        public string CreateItemData(string strPairID, SYNC_TYPE syncType, string[] szItemData, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Sends one item and returns the id the remote assigned to it. Empty input throws
            // before anything is sent. A BAD or "NO" reply, or a transport error, returns an empty
            // string, with the code set for the last two, and any other malformed reply throws.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            int nTransferSize = 0;

            StringBuilder sbRequest = new StringBuilder();

            if (null == szItemData || 0 == szItemData.Length)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Invalid item data, NULL or Empty");
            }

            // Contact data goes through AdjustVCardContent to merge folded base64 and
            // quoted-printable lines; other types are sent line by line, each ended with CRLF.
            if (SYNC_TYPE.CONTACT == syncType)
            {
                AdjustVCardContent(szItemData, ref sbRequest);
            }
            else
            {
                foreach (string str in szItemData)
                {
                    sbRequest.Append(str).Append(Crlf);
                }
            }

            byte[] baTmp = Encoding.UTF8.GetBytes(sbRequest.ToString());
            // The size announced to the remote is the UTF-8 byte count, not the character count.
            // BEGIN:VCARD and END:VCARD with their CRLFs give 11+2+9+2 = 24 bytes, and any
            // non-ASCII character adds more than one byte.
            nTransferSize = baTmp.Length;
            if (nTransferSize == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Invalid transfer size:" + nTransferSize);
            }

            StringBuilder sbRequest2 = new StringBuilder();

            // Request layout: a "pair type" line, the byte-count line, the body, then an OK line
            // that marks its end.
            sbRequest2.Append(strPairID);
            sbRequest2.Append(" ");
            sbRequest2.Append(syncType.ToString("D"));
            sbRequest2.Append(Crlf);
            
            sbRequest2.Append(nTransferSize.ToString());
            sbRequest2.Append(Crlf);
            
            sbRequest2.Append(sbRequest.ToString());
            sbRequest2.Append("OK");
            sbRequest2.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_CREATE_ITEM, sbRequest2.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);

            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return string.Empty;
                }

                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            // The expected success reply is exactly "newId\r\nOK\r\n", three elements after
            // splitting. BAD is checked before the element count, and a "NO" first line only when
            // the count is not three.
            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }
            else if ("BAD" == lines[0])
            {
                return string.Empty;
            }
            else if (3 != lines.Length)
            {
                if (lines[0].StartsWith("NO "))
                {
                    ParseErrorCode(lines[0], ref enumErrorCode);
                    return string.Empty;
                }
                
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is not valid: " + strRet);
            }
            else if ("OK" != lines[1])
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is not ok: " + strRet);
            }

            // Returns the id from the first line. The non-throwing failure paths above return
            // string.Empty, so an empty result means nothing was created.
            return lines[0];
        }

        /// <summary>
        /// create several items on remote device in one batch
        /// </summary>
        public bool CreateItemDataBatch(SYNC_TYPE syncType, ref string[] strEventIDs, string[][] szItemDatas, ref SyncEngine.RemoteDeviceError[] enumErrorCodes)
        {
            // The event ids are an output here: the arrays are sized to szItemDatas and each slot
            // receives the id the remote assigned. Unlike GetItemDataBatch, a reply count that
            // differs from the request returns false.
            strEventIDs = new string[szItemDatas.Length];
            enumErrorCodes = new SyncEngine.RemoteDeviceError[szItemDatas.Length];
            
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " prepare to send " + strEventIDs.Length + " items.");

            ArrayList lArrData = new ArrayList();
            lArrData.Add(Convert.ToByte(syncType.ToString("D")));
            lArrData.AddRange(BitConverter.GetBytes(strEventIDs.Length));
            byte[] baBuff2 = new byte[4];
            lArrData.AddRange(baBuff2);

            for (int i = 0; i < strEventIDs.Length; i++)
            {
                StringBuilder sbRequest = new StringBuilder();
                if (SYNC_TYPE.CONTACT == syncType)
                {
                    AdjustVCardContent(szItemDatas[i], ref sbRequest);
                }
                else
                { 
                    foreach (string str in szItemDatas[i])
                    {
                        sbRequest.Append(str).Append(Crlf);
                    }
                }

                // The id slot is left empty, so each record starts with a comma followed by the
                // item text, for example ",BEGIN:VCARD\r\nEND:VCARD\r\n".
                byte[] baBuff = Encoding.UTF8.GetBytes("," + sbRequest.ToString());
                byte[] baBuff1 = BitConverter.GetBytes(baBuff.Length);
                lArrData.AddRange(baBuff1);
                lArrData.AddRange(baBuff);
            }

            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
            // The binary buffer goes straight to the byte overload of HandleCommand. The transport
            // code stays local to this method, so a caller only sees false when the transport
            // failed.
            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_CREATE_ITEM_BATCH, (byte[])lArrData.ToArray(typeof(byte)), ref enumErrorCode);

            if (baRet == null)
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            int nStartpos = 0;
            byte[] bnum = new byte[4];
            bnum[0] = baRet[nStartpos + 3];
            bnum[1] = baRet[nStartpos + 2];
            bnum[2] = baRet[nStartpos + 1];
            bnum[3] = baRet[nStartpos + 0];
            nStartpos += 4;
            int nRetSize = BitConverter.ToInt32(bnum, 0);
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " get return count\t" + nRetSize);
            // Only equality with the request count is required. A mismatch returns false before
            // any slot is filled.
            if (nRetSize != strEventIDs.Length)
            {
                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " batch return count no match\t" + nRetSize + "!=" + strEventIDs.Length);
                return false;
            }
            for (int i = 0; i < nRetSize; i++)
            {
                try
                {
                    bnum[0] = baRet[nStartpos + 3];
                    bnum[1] = baRet[nStartpos + 2];
                    bnum[2] = baRet[nStartpos + 1];
                    bnum[3] = baRet[nStartpos + 0];
                    nStartpos += 4;
                    Int32 currentsize = BitConverter.ToInt32(bnum, 0);
                    if (currentsize < 0 || currentsize > baRet.Length - nStartpos)
                    {
                        throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", item has invalid size:" + currentsize);
                    }
                    byte[] TempBuf = new byte[currentsize];
                    Array.Copy(baRet, nStartpos, TempBuf, 0, currentsize);

                    string strRet2 = Encoding.UTF8.GetString(TempBuf);
                    string[] lines = strRet2.Split(",".ToCharArray(), 3, StringSplitOptions.None);
                    nStartpos += currentsize;
                    // The first part of each record is the new id, stored whether or not the
                    // status is OK.
                    strEventIDs[i] = lines[0];
                    if (lines[1] == "OK")
                    {
                        enumErrorCodes[i] = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
                    }
                    else
                    {
                        enumErrorCodes[i] = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                        TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " Return result is not OK , NO." + i + " " + lines[1]);
                    }
                }
                catch (Exception ex)
                {
                    TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " Parse return data fail at item NO." + i + " " + ex.ToString());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// update an item on remote device
        /// </summary>
        /// <param name="szItemData">
        ///     the format of sItemData
        ///     =============================================
        ///     BEGIN:VCARD
        ///     VERSION:3.0
        ///     ......
        ///     END:VCARD
        /// </param>
        public bool UpdateItemData(string strPairID, SYNC_TYPE syncType, ref string strEventID, string[] szItemData, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Sends one item under its existing id. The id is passed by ref because the remote may
            // answer with a different one. Empty input throws, and a transport error returns false
            // with its code.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            int nTransferSize = 0;

            StringBuilder sbRequest = new StringBuilder();

            if (null == szItemData || 0 == szItemData.Length)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Invalid item data, NULL or Empty, id:" + strEventID);
            }

            if (SYNC_TYPE.CONTACT == syncType)
            {
                AdjustVCardContent(szItemData, ref sbRequest);
            }
            else
            {
                foreach (string str in szItemData)
                {
                    sbRequest.Append(str).Append(Crlf);
                }
            }

            byte[] baTmp = Encoding.UTF8.GetBytes(sbRequest.ToString());
            nTransferSize = baTmp.Length;

            if (nTransferSize == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Invalid transfer size:" + nTransferSize + ", id:" + strEventID);
            }

            // Same layout as CreateItemData except that the first line also carries the event id:
            // "pair type id", the byte count, the body, then OK.
            StringBuilder sbRequest2 = new StringBuilder();
            sbRequest2.Append(strPairID);
            sbRequest2.Append(" ");
            sbRequest2.Append(syncType.ToString("D"));
            sbRequest2.Append(" ");
            sbRequest2.Append(strEventID);
            sbRequest2.Append(Crlf);
            sbRequest2.Append(nTransferSize.ToString());
            sbRequest2.Append(Crlf);
            sbRequest2.Append(sbRequest.ToString());
            sbRequest2.Append("OK");
            sbRequest2.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_UPDATE_ITEM, sbRequest2.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);

            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }

                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);
            
            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            // Two success forms are accepted: "OK\r\n", which leaves strEventID unchanged, and
            // "newId\r\nOK\r\n", which replaces it. lines[1] always exists because ParseResponse
            // returns at least two elements.
            if ("OK" == lines[0])
            {
                // response without event id
                return true;
            }
            else if ("OK" == lines[1])
            {
                // response carries the resulting event id
                strEventID = lines[0];
                return true;
            }
            else 
            {
                // A BAD reply also lands here and returns false with enumErrorCode still
                // ERROR_WCMM_SUCCESS, since only "NO " lines set a code.
                if (lines[0].StartsWith("NO "))
                {
                    ParseErrorCode(lines[0], ref enumErrorCode);
                }

                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed, event id:" + strEventID + ", response:" + lines[0]);
                return false;
            }
        }

        /// <summary>
        /// update several items on remote device in one batch
        /// </summary>
        public bool UpdateItemDataBatch(SYNC_TYPE syncType, string[] strEventIDs, string[][] szItemDatas, ref SyncEngine.RemoteDeviceError[] enumErrorCodes)
        {
            // Each record carries the id, a comma and the item text. The reply must report exactly
            // as many records as were sent, and only the per-item status is read back.
            enumErrorCodes = new SyncEngine.RemoteDeviceError[strEventIDs.Length];
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " prepare to send " + strEventIDs.Length + " items.");
            ArrayList lArrData = new ArrayList();
            lArrData.Add(Convert.ToByte(syncType.ToString("D")));
            lArrData.AddRange(BitConverter.GetBytes(strEventIDs.Length));
            byte[] baBuff2 = new byte[4];
            lArrData.AddRange(baBuff2);

            for (int i = 0; i < strEventIDs.Length; i++)
            {
                StringBuilder sbRequest = new StringBuilder();
                if (SYNC_TYPE.CONTACT == syncType)
                {
                    AdjustVCardContent(szItemDatas[i], ref sbRequest);
                }
                else
                {
                    foreach (string str in szItemDatas[i])
                    {
                        sbRequest.Append(str).Append(Crlf);
                    }
                }

                // Unlike the create batch, the id comes before the comma, so a record for id x
                // with text A reads "x,A\r\n" before its 4-byte length prefix is added.
                byte[] baBuff = Encoding.UTF8.GetBytes(strEventIDs[i] + "," + sbRequest.ToString());

                byte[] baBuff1 = BitConverter.GetBytes(baBuff.Length);
                lArrData.AddRange(baBuff1);
                lArrData.AddRange(baBuff);
            }

            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_UPDATE_ITEM_BATCH, (byte[])lArrData.ToArray(typeof(byte)), ref enumErrorCode);

            if (baRet == null)
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            int nStartpos = 0;
            byte[] bnum = new byte[4];
            bnum[0] = baRet[nStartpos + 3];
            bnum[1] = baRet[nStartpos + 2];
            bnum[2] = baRet[nStartpos + 1];
            bnum[3] = baRet[nStartpos + 0];
            nStartpos += 4;
            int nRetSize = BitConverter.ToInt32(bnum, 0);
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " get return count\t" + nRetSize);
            if (nRetSize != strEventIDs.Length)
            {
                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " batch return count no match\t" + nRetSize + "!=" + strEventIDs.Length);
                return false;
            }
            for (int i = 0; i < nRetSize; i++)
            {
                try
                {
                    bnum[0] = baRet[nStartpos + 3];
                    bnum[1] = baRet[nStartpos + 2];
                    bnum[2] = baRet[nStartpos + 1];
                    bnum[3] = baRet[nStartpos + 0];
                    nStartpos += 4;
                    Int32 currentsize = BitConverter.ToInt32(bnum, 0);
                    if (currentsize < 0 || currentsize > baRet.Length - nStartpos)
                    {
                        throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", item has invalid size:" + currentsize);
                    }
                    byte[] TempBuf = new byte[currentsize];
                    Array.Copy(baRet, nStartpos, TempBuf, 0, currentsize);

                    string strRet2 = Encoding.UTF8.GetString(TempBuf);
                    string[] lines = strRet2.Split(",".ToCharArray(), 3, StringSplitOptions.None);
                    nStartpos += currentsize;
                    if (lines[1] == "OK")
                    {
                        enumErrorCodes[i] = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
                    }
                    else
                    {
                        enumErrorCodes[i] = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                        TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " Return result is not OK , NO." + i + " " + lines[1]);
                    }
                }
                catch (Exception ex)
                {
                    TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " Parse return data fail at item NO." + i + " " + ex.ToString());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// delete a specified event on remote device
        /// </summary>
        public bool DeleteItem(string strPairID, SYNC_TYPE syncType, string strEventID, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Sends "pair type id". OK as the first line means deleted; anything else returns
            // false, with a code only for "NO <hex>" replies.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();
            sbRequest.Append(strPairID);
            sbRequest.Append(" ");
            sbRequest.Append(syncType.ToString("D"));
            sbRequest.Append(" ");
            sbRequest.Append(strEventID);
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_DELETE_ITEM, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }

                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            if ("OK" == lines[0])
            {
                return true;
            }
            else
            {
                if (lines[0].StartsWith("NO "))
                {
                    ParseErrorCode(lines[0], ref enumErrorCode);
                }

                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed, event id:" + strEventID + ", response:" + lines[0]);
                return false;
            }
        }

        /// <summary>
        /// delete several items on remote device in one batch
        /// </summary>
        public bool DeleteItemDataBatch(SYNC_TYPE syncType, string[] strEventIDs, ref SyncEngine.RemoteDeviceError[] enumErrorCodes)
        {
            // Request records are the id and a comma with nothing after it, in the same binary
            // framing as GetItemDataBatch. The reply count must equal the request count, and each
            // record's second comma part gives the item status.
            enumErrorCodes = new SyncEngine.RemoteDeviceError[strEventIDs.Length];
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " prepare to send " + strEventIDs.Length + " items.");
            ArrayList lArrData = new ArrayList();
            lArrData.Add(Convert.ToByte(syncType.ToString("D")));
            lArrData.AddRange(BitConverter.GetBytes(strEventIDs.Length));
            byte[] baBuff2 = new byte[4];
            lArrData.AddRange(baBuff2);
            for (int i = 0; i < strEventIDs.Length; i++)
            {
                byte[] baBuff = Encoding.UTF8.GetBytes(strEventIDs[i] + ",");
                byte[] PaketMesseageLength = BitConverter.GetBytes(baBuff.Length);
                lArrData.AddRange(PaketMesseageLength);
                lArrData.AddRange(baBuff);
            }
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_DELETE_ITEM_BATCH, (byte[])lArrData.ToArray(typeof(byte)), ref enumErrorCode);
            if (baRet == null)
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;

                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }
            int nStartpos = 0;
            byte[] bnum = new byte[4];
            bnum[0] = baRet[nStartpos + 3];
            bnum[1] = baRet[nStartpos + 2];
            bnum[2] = baRet[nStartpos + 1];
            bnum[3] = baRet[nStartpos + 0];
            nStartpos += 4;
            int nRetSize = BitConverter.ToInt32(bnum, 0);
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " get return count\t" + nRetSize);
            if (nRetSize != strEventIDs.Length)
            {
                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " batch return count no match\t" + nRetSize + "!=" + strEventIDs.Length);
                return false;
            }
            for (int i = 0; i < nRetSize; i++)
            {
                try
                {
                    bnum[0] = baRet[nStartpos + 3];
                    bnum[1] = baRet[nStartpos + 2];
                    bnum[2] = baRet[nStartpos + 1];
                    bnum[3] = baRet[nStartpos + 0];
                    nStartpos += 4;
                    Int32 currentsize = BitConverter.ToInt32(bnum, 0);
                    if (currentsize < 0 || currentsize > baRet.Length - nStartpos)
                    {
                        throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", item has invalid size:" + currentsize);
                    }
                    byte[] TempBuf = new byte[currentsize];
                    Array.Copy(baRet, nStartpos, TempBuf, 0, currentsize);

                    string strRet2 = Encoding.UTF8.GetString(TempBuf);
                    string[] lines = strRet2.Split(",".ToCharArray(), 3, StringSplitOptions.None);
                    nStartpos += currentsize;
                    if (lines[1] == "OK")
                    {
                        enumErrorCodes[i] = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
                    }
                    else
                    {
                        enumErrorCodes[i] = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                        TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " Return result is not OK , NO." + i + " " + lines[1]);
                    }
                }
                catch (Exception ex)
                {
                    TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.EXCEPTION, System.Reflection.MethodBase.GetCurrentMethod().Name + " Parse return data fail at item NO." + i + " " + ex.ToString());
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// reset the status of a certain report item on remote device
        /// </summary>
        public bool ResetStatus(string strPairID, SYNC_TYPE syncType, string strEventID, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Same exchange as DeleteItem but with TRAN_RESET_SYNC_STATUS: the first line must be
            // OK, and a failure logs the event id and returns false.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();
            sbRequest.Append(strPairID);
            sbRequest.Append(" ");
            sbRequest.Append(syncType.ToString("D"));
            sbRequest.Append(" ");
            sbRequest.Append(strEventID);
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_RESET_SYNC_STATUS, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);

            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }

                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            if ("OK" == lines[0])
            {
                return true;
            }
            else
            {
                if (lines[0].StartsWith("NO "))
                {
                    ParseErrorCode(lines[0], ref enumErrorCode);
                }

                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed, event id:" + strEventID + ", response:" + lines[0]);
                return false;
            }
        }

        /// <summary>
        /// TRAN_FINISH to finish the HandShake for the synchronization progress
        /// </summary>
        public bool Finish(string strPairID)
        {
            // Drops the error code; use the other overload to see why the finish failed.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
            return Finish(strPairID, ref enumErrorCode);
        }
        /// <summary>
        /// TRAN_FINISH to finish the HandShake for the synchronization progress
        /// </summary>
        public bool Finish(string strPairID, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Ends the sync with TRAN_FINISH. Success clears the remote application but not
            // _AlreadyInit, so a later Init on this instance still returns true without a new
            // handshake until CleanUpResources runs.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();
            sbRequest.Append(strPairID);
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_FINISH, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS != enumErrorCode)
                {
                    return false;
                }

                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            if ("OK" == lines[0])
            {
                _RemotePimApplication = PIMApplication.UNDEFINED;
                return true;
            }
            else
            {
                if (lines[0].StartsWith("NO "))
                {
                    ParseErrorCode(lines[0], ref enumErrorCode);
                }

                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed, pair id:" + strPairID + ", response:" + lines[0]);
                return false;
            }
        }


        /// <summary>
        /// TRAN_RESET_SERVER_STATUS to reset remote server status
        /// </summary>
        public bool ResetServerStatus(string strPairID)
        {
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;
            return ResetServerStatus(strPairID, ref enumErrorCode);
        }

        /// <summary>
        /// TRAN_RESET_SERVER_STATUS to reset remote server status
        /// </summary>
        public bool ResetServerStatus(string strPairID, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Expects exactly "YES\r\nOK\r\n" for success; any other first line followed by OK
            // returns false.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();
            sbRequest.Append(strPairID);
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_RESET_SERVER_STATUS, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                // Unlike most commands, an empty reply throws even when the transport reported an
                // error; that code is kept as the transport set it, and only a success code is
                // replaced.
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }

                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            // Any reply that is not exactly three elements with OK second is thrown, including "NO
            // <hex>" replies, whose code is parsed first so that enumErrorCode and the message
            // carry it.
            if (null == lines || 3 != lines.Length || "OK" != lines[1])
            {
                if (null != lines && lines[0].StartsWith("NO "))
                {
                    ParseErrorCode(lines[0], ref enumErrorCode);
                }

                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            // YES also resets the remote application; _AlreadyInit is left as it is.
            if ("YES" == lines[0])
            {
                _RemotePimApplication = PIMApplication.UNDEFINED;
                return true;
            }

            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed with pair id: " + strPairID);
            return false;
        }

        public bool GetGmsAccount(ref string strGmsAccount, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            // Asks the remote for an account string with an empty request line and returns it
            // through the ref argument. Only a BAD reply returns false; empty replies, NO replies
            // and unknown first lines all throw.
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_GET_SERVER_MAIL_ADDRESS, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }

                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            // The account is the first line of "account\r\nOK\r\n"; strGmsAccount is left
            // untouched on every other path.
            if (1 < lines.Length && "OK" == lines[1])
            {
                strGmsAccount = lines[0];
                return true;
            }
            else if ("BAD" == lines[0])
            {
                return false;
            }
            else if (lines[0].StartsWith("NO "))
            {
                ParseErrorCode(lines[0], ref enumErrorCode);
            }
            else
            {
                enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
            }

            throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to analyze the first line of the response: " + lines[0]);
        }

        public bool ProgressReport(string strPairID, SYNC_TYPE syncType, SYNC_PROVIDER_POSITION syncProviderPosition, SYNC_PROGRESS_STAGE syncProgressStage, UInt32 completedWork, UInt32 totalWork)
        {
            // Reports progress in one line and ignores the transport code. An empty reply throws,
            // a first line of OK returns true, and anything else is logged and returns false.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();
            // All fields are numeric: pair P1, CONTACT, Remote, ChangeApplication and 5 of 10 give
            // "P1 0 1 2 5 10".
            sbRequest.Append(strPairID);
            sbRequest.Append(" ");
            sbRequest.Append(syncType.ToString("D"));
            sbRequest.Append(" ");
            sbRequest.Append(syncProviderPosition.ToString("D"));
            sbRequest.Append(" ");
            sbRequest.Append(syncProgressStage.ToString("D"));
            sbRequest.Append(" ");
            sbRequest.Append(completedWork.ToString());
            sbRequest.Append(" ");
            sbRequest.Append(totalWork.ToString());
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_PROGRESS_REPORT, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            if ("OK" == lines[0])
            {
                return true;
            }

            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed, command:" + sbRequest.ToString() + ", response:" + lines[0]);
            return false;
        }

        public bool ConflictInfo(string strPairID, List<QUARARO.ConflictInfo> lConflictList, ref List<QUARARO.ConflictResolutionSave> lResList)
        {
            // Sends the conflict list through the object overload of HandleCommand, which receives
            // it by ref. After the call the same variable must hold a
            // List<QUARARO.ConflictResolutionSave> for the method to succeed.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            object objSerialData = (object)(lConflictList);

            StringBuilder sbRequest = new StringBuilder();
            // The request is only the pair id, with no CRLF; the list itself travels in
            // objSerialData.
            sbRequest.Append(strPairID);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_CONFLICT_INFO, sbRequest.ToString(), ref enumErrorCode, ref objSerialData);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            // The reply is compared as raw text and must be exactly "OK\r\n"; ParseResponse is not
            // used here.
            if ("OK\r\n" == strRet)
            {
                try
                {
                    // If objSerialData still holds the sent conflict list, or any other type, the
                    // as-cast gives null. The exception thrown for that is caught and logged, and
                    // the method returns false.
                    lResList = objSerialData as List<QUARARO.ConflictResolutionSave>;

                    if (null == lResList)
                    {
                        throw new InvalidOperationException("The List<ConflictResolutionSave> info must not be null!");
                    }
                }
                catch (Exception ex)
                {
                    TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed, command:" + sbRequest.ToString() + ", response:" + strRet);
                    TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", fail to Deserialize, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);

                    return false;
                }

                return true;
            }

            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed, command:" + sbRequest.ToString() + ", response:" + strRet);
            return false;
        }

        public bool SkippedItemsReport(string strPairID, List<QUARARO.SkippedItem> lSkipList)
        {
            // Sends the skipped items the same way ConflictInfo sends conflicts. Nothing is read
            // back from objSerialData, and only a raw "OK\r\n" reply counts as success.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            object objSerialData = (object)(lSkipList);

            StringBuilder sbRequest = new StringBuilder();
            sbRequest.Append(strPairID);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_SKIPPED_ITEMS, sbRequest.ToString(), ref enumErrorCode, ref objSerialData);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            if ("OK\r\n" == strRet)
            {
                return true;
            }

            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed, command:" + sbRequest.ToString() + ", response:" + strRet);
            return false;
        }

        public bool ErrorReport(String strPairID, int error)
        {
            // Reports an error number as "pair number", for example "P1 5", with the same reply
            // handling as ProgressReport.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();
            sbRequest.Append(strPairID);
            sbRequest.Append(" ");
            sbRequest.Append(error.ToString());
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_ERROR_REPORT, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            if ("OK" == lines[0])
            {
                return true;
            }

            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed, command:" + sbRequest.ToString() + ", response:" + lines[0]);
            return false;
        }

        /// <summary>
        /// query the remote device if support working thread
        /// </summary>
        public bool IsSupportWorkingThread()
        {
            // Same exchange as IsSupportKeepAlive but with TRAN_SUPPORT_WORKING_THREAD, except
            // that an empty reply throws instead of returning false.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            StringBuilder sbRequest = new StringBuilder();

            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(USBServer.USBServer.OPCode.TRAN_SUPPORT_WORKING_THREAD, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }
                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            if ("YES" == lines[0])
            {
                return true;
            }
            else if ("NO" == lines[0])
            {
                return false;
            }
            else if ("BAD" == lines[0])
            {
                return false;
            }
            else
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to analyze the first line of the response: " + lines[0]);
            }
        }

        /// <summary>
        /// get the success list of synchronization progress
        /// </summary>
        public List<string> GetSuccessList(String strPairID, SYNC_TYPE syncType)
        {
            // Sends "pair type [app]" and returns the reported lines as they are. A negative count
            // returns null and zero an empty list. Empty replies, a non-OK status, a non-numeric
            // count or a count too large for the reply all throw, and no error code reaches the
            // caller.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            USBServer.USBServer.OPCode opCode = USBServer.USBServer.OPCode.INVALID;

            StringBuilder sbRequest = new StringBuilder();

            opCode = USBServer.USBServer.OPCode.TRAN_GET_SUCCESS_LIST;
            sbRequest.Append(strPairID);
            sbRequest.Append(" ");
            sbRequest.Append(syncType.ToString("D"));
            if (PIMApplication.UNDEFINED != _PimApplication)
            {
                sbRequest.Append(" ");
                sbRequest.Append(_PimApplication.ToString("D"));
            }

            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(opCode, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }

                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            if (2 <= lines.Length && "OK" != lines[lines.Length - 2])
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is not ok:" + lines[lines.Length - 2]);
            }

            int nSize = 0;
            try
            {
                // lines[0] is the count; "2\r\na\r\nb\r\nOK\r\n" splits into 2, a, b, OK and an
                // empty string, giving a and b.
                nSize = Convert.ToInt32(lines[0]);//my be throw exception
            }
            catch (Exception e)
            {
                throw new System.IO.IOException("0x6003 [" + e.Message + "]" + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to convert string to int32:" + lines[0], e);
            }

            // A negative count is treated as no list and returns null, which callers can tell
            // apart from the empty list returned for zero.
            if (0 > nSize)
            {
                return null;
            }

            if (nSize >= lines.Length)
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response has invalid size:" + nSize + ", array length:" + lines.Length);
            }

            List<string> lsRet = new List<string>();

            if (0 == nSize)
            {
                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", no items are handled successfully, nSize:" + nSize);
                return lsRet;
            }

            for (int i = 1; i <= nSize; i++)
            {
                lsRet.Add(lines[i]);
            }

            return lsRet;
        }

        /// <summary>
        /// Shared by ParseResponse and the batch readers for String.Split. It is static and not
        /// readonly, so reassigning it changes how every instance splits replies.
        /// </summary>
        protected static string[] SEPARATOR = new string[] { Crlf };

        /// <summary>
        /// get the failed list of synchronization progress
        /// </summary>
        public List<string> GetErrorList(String strPairID)
        {
            // Same reply format as GetSuccessList, without the type and application fields in the
            // request. Here a negative count throws instead of returning null.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            USBServer.USBServer.OPCode opCode = USBServer.USBServer.OPCode.INVALID;

            StringBuilder sbRequest = new StringBuilder();

            opCode = USBServer.USBServer.OPCode.TRAN_GET_ERROR_LIST;
            sbRequest.Append(strPairID);
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(opCode, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }

                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            if (2 <= lines.Length && "OK" != lines[lines.Length - 2])
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is not ok:" + lines[lines.Length - 2]);
            }

            int nSize = 0;
            try
            {
                nSize = Convert.ToInt32(lines[0]);//my be throw exception
            }
            catch (Exception e)
            {
                throw new System.IO.IOException("0x6003 [" + e.Message + "]" + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Failed to convert string to int32:" + lines[0], e);
            }

            if (0 > nSize)
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response has invalid size:" + nSize);
            }

            if (nSize >= lines.Length)
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response has invalid size:" + nSize + ", array length:" + lines.Length);
            }

            List<string> lsRet = new List<string>();

            if (0 == nSize)
            {
                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, System.Reflection.MethodBase.GetCurrentMethod().Name + ", no items are handled unsuccessfully, nSize:" + nSize);
                return lsRet;
            }

            for (int i = 1; i <= nSize; i++)
            {
                lsRet.Add(lines[i]);
            }

            return lsRet;
        }

        /// <summary>
        /// Prepare read cache list
        /// </summary>
        public bool PrepareReadCacheList(String strPairID, SYNC_TYPE syncType, List<string> lstReadCache)
        {
            // Sends the list as a "pair type" line, a count line, one line per entry and a closing
            // OK. Returns true once the reply is well formed with OK second to last; every other
            // outcome throws, so it never returns false.
            SyncEngine.RemoteDeviceError enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            USBServer.USBServer.OPCode opCode = USBServer.USBServer.OPCode.INVALID;

            StringBuilder sbRequest = new StringBuilder();

            opCode = USBServer.USBServer.OPCode.PrepareReadCacheList;
            sbRequest.Append(strPairID);
            sbRequest.Append(" ");
            sbRequest.Append(syncType.ToString("D"));
            sbRequest.Append(Crlf);
            // With entries a and b, pair P1 and CONTACT, the request is "P1
            // 0\r\n2\r\na\r\nb\r\nOK\r\n".
            int nSize = lstReadCache.Count;
            sbRequest.Append(nSize);
            sbRequest.Append(Crlf);
            for (int i = 0; i < nSize; i++)
            {
                sbRequest.Append(lstReadCache[i]);
                sbRequest.Append(Crlf);
            }
            sbRequest.Append("OK");
            sbRequest.Append(Crlf);

            byte[] baRet = HandleCommand(opCode, sbRequest.ToString(), ref enumErrorCode);
            string strRet = null == baRet ? null : Encoding.UTF8.GetString(baRet);
            if (String.IsNullOrEmpty(strRet))
            {
                if (SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS == enumErrorCode)
                {
                    enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_INVALID_RESPONSE;
                }

                throw new System.IO.IOException(String.Format("0x{0:X4}", (int)enumErrorCode) + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is null"); ;
            }

            String[] lines = ParseResponse(strRet);

            if (null == lines || lines.Length == 0)
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to parse the response: " + strRet);
            }

            if (2 <= lines.Length && "OK" != lines[lines.Length - 2])
            {
                throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", response is not ok:" + lines[lines.Length - 2]);
            }
            return true;
        }

        /// <summary>
        /// translate the VCARD item data to string
        /// </summary>
        /// <param name="szItemData">vCard lines</param>
        /// <param name="sbItemData">receives the translated content</param>
        private void AdjustVCardContent(string[] szItemData, ref StringBuilder sbItemData)
        {
            // Writes each vCard line with CRLF, except that folded base64 and quoted-printable
            // values are joined with a bare LF. The BASE64 test comes first, so a line containing
            // both markers is treated as base64.
            for (int i = 0; i < szItemData.Length; i++)
            {
                // Base64 example: PHOTO;ENCODING=BASE64:AAA, then " BBB", then END:VCARD become
                // "PHOTO;ENCODING=BASE64:AAA\n BBB\r\nEND:VCARD\r\n"; the leading space of the
                // continuation line is kept.
                if (szItemData[i].Contains(_EncodingBase64))
                {
                    // For vCard binary data append photo base64 string
                    while (true)
                    { 
                        sbItemData.Append(szItemData[i]);
                        // Because this check runs after every appended line, the last continuation
                        // line also needs a following element, normally END:VCARD.
                        if (i + 1 >= szItemData.Length) // the photo string must not be the ending line
                        {
                            throw new System.IO.IOException("0x6003 " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", the photo must not be the last line in the vCard");
                        }

                        if (!szItemData[i + 1].StartsWith(" "))
                        {
                            break;
                        }

                        // Continuation lines are recognised only by a leading space; a line
                        // indented with a tab ends the value.
                        sbItemData.Append("\n");
                        i++;
                    }

                    sbItemData.Append(Crlf);
                }
                else if (szItemData[i].Contains(_EncodingQuotedPrintable))
                {
                    // For QUOTED PRINTABLE string '='  it means that line is not complete, next line should be added without the line Crlf '\r\n'
                    while (szItemData[i].EndsWith("="))
                    {
                        // Quoted-printable example: NOTE;ENCODING=QUOTED-PRINTABLE:ab= followed by
                        // cd becomes "NOTE;ENCODING=QUOTED-PRINTABLE:ab\ncd\r\n". Continuation
                        // lines are not checked for the base64 marker, and a soft-break line must
                        // always be followed by another element.
                        sbItemData.Append(szItemData[i].Remove(szItemData[i].Length - 1));
                        sbItemData.Append("\n");
                        i++;
                    }

                    sbItemData.Append(szItemData[i]);
                    sbItemData.Append(Crlf);
                }
                else
                {
                    // Lines with neither marker are copied unchanged and ended with CRLF.
                    sbItemData.Append(szItemData[i]);
                    sbItemData.Append(Crlf);
                }
            }
        }

        /// <summary>
        /// Turns a text reply into its CRLF-separated elements, or null when it can't be a complete
        /// reply.
        /// </summary>
        private string[] ParseResponse(string strResponse)
        {
            if (String.IsNullOrEmpty(strResponse))
            {
                return null;
            }

            // Because replies end in CRLF, the last element is empty and the status sits second to
            // last: "1\r\nx\r\nOK\r\n" gives 1, x, OK and an empty string.
            String[] lines = strResponse.Split(SEPARATOR, StringSplitOptions.None);

            int len = lines.Length;
            if (2 > len)
            {
                return null;
            }

            // The accepted status lines are OK, BAD or "NO " with its trailing space. Only the
            // second-to-last element is judged, whatever the first line says.
            if ("OK" == lines[len - 2] || "BAD" == lines[len - 2])
            {
                return lines;
            }
            else if (true == lines[len - 2].StartsWith("NO "))
            {
                return lines;
            }

            return null;
        }

        /// <summary>
        /// Encodes the text request as UTF-8 and forwards it to the virtual byte overload, so one
        /// subclass override serves both text and binary commands.
        /// </summary>
        protected byte[] HandleCommand(USBServer.USBServer.OPCode opCode, string strRequest, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            byte[] baRequest = Encoding.UTF8.GetBytes(strRequest);
            return HandleCommand(opCode, baRequest, ref enumErrorCode);
        }

        /// <summary>
        /// Transport hook that subclasses override to send the bytes for opCode and return the raw
        /// reply. The base logs and returns null with success, which most callers turn into an
        /// invalid-response IOException.
        /// </summary>
        protected virtual byte[] HandleCommand(USBServer.USBServer.OPCode opCode, byte[] bytesRequest, ref SyncEngine.RemoteDeviceError enumErrorCode)
        {
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, "******************* Request Server *******************");
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, "******************* No Implement ********************");

            return null;                
        }

        /// <summary>
        /// Variant for commands that carry an object: a null objData falls back to the plain text
        /// overload, otherwise the base logs the request and returns null. ConflictInfo reads
        /// objData back after the call, so an override must leave its result there.
        /// </summary>
        protected virtual byte[] HandleCommand(USBServer.USBServer.OPCode opCode, string strRequest, ref SyncEngine.RemoteDeviceError enumErrorCode, ref object objData)
        {
            enumErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_SUCCESS;

            if (null == objData)
            {
                return HandleCommand(opCode, strRequest, ref enumErrorCode);
            }

            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, "******************* request server *******************");
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, strRequest);
            TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, "*******************************************************");

            return null;
        }

        /// <summary>
        /// Reads the error code from a "NO &lt;hex&gt;" status line: everything after the first
        /// three characters is parsed as base 16 and cast to RemoteDeviceError.
        /// </summary>
        private void ParseErrorCode(string strContent, ref SyncEngine.RemoteDeviceError nErrorCode)
        {
            try
            {
                // For "NO 1F" the text after index 3 is 1F, which parses to 31.
                string strErrorCode = strContent.Substring(3);
                TelriRen.Log.WriteLog(LOG_COMPONENT, TelriRen.Level.INFO, strErrorCode + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Error Code:" + strErrorCode);
                nErrorCode = (SyncEngine.RemoteDeviceError)Convert.ToInt32(strErrorCode, 16);
            }
            catch
            {
                // A short line or non-hex text sets ERROR_WCMM_UNKNOWN, which both Init overloads
                // use to decide to throw instead of returning false.
                nErrorCode = SyncEngine.RemoteDeviceError.ERROR_WCMM_UNKNOWN;
            }
        }

        //========================================================================================

        public virtual void CleanUpResources()
        {
            // Clearing the flag makes the next Init send TRAN_INIT again.
            _AlreadyInit = false;

            // Only the cache slot for this instance's transport is cleared, through an is-test so
            // subclasses count too; the slot is cleared even when it holds a different instance of
            // the same type.
            if (this is USBCommandManager)
            {
                _UsbCmdMgr = null;
            }
            else if (this is WiFiCommandManager)
            {
                _WiFiCmdMgr = null;
            }
        }

        /// <summary>
        /// The factory reuses a cached manager only when this returns true, so the base answer
        /// false means no reuse unless a subclass overrides it.
        /// </summary>
        public virtual bool IsValid()
        {
            return false;
        }

        /// <summary>
        /// Set by either Init overload on a YES, AlririoPIM or Outlook reply and cleared only by
        /// CleanUpResources; Finish and ResetServerStatus leave it set.
        /// </summary>
        private bool _AlreadyInit = false; //only true after successful handshake
    }
}
