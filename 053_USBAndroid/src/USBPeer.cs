/*
 * Wraps a USBServer link to an Android device as a Peer, turning the server's integer status codes
 * into bools and caching the identity data that pairing and firmware queries return. Start_Pair,
 * Connect and SetName rewrite the peer's name and GUID, while SendInit and SendFinish run a framed
 * send-then-receive exchange and log the outcome. For firmware updates, GetFirmwareVersion must
 * succeed first, because its cached model, SKU, IMEI, version and server URI are the only inputs
 * MonitorFOTA gives the FotaUpgrader factory. MonitorFOTA then subscribes to upgrader events and
 * passes each one to USBPeerManager.RunFotaFlow. Upgrade and sync state are shared with other code
 * through mutable StringBuilder properties rather than setters.
 */
using System;
using System.Text;
using Plugin;
using USBServer;
using FOTA;
using System.ComponentModel;
using Utilities;
using TaskScheduler;

namespace USBAndroid
{
    /// <summary>
    /// Upgrade phases; only the name of NONE is used in this class, as the starting text of
    /// _FotaUpgradeState via ToString("G").
    /// </summary>
    public enum FOTA_UPGRADE_STATE
    {
        NONE = 0,
        PREP = 1,
        FOTA = 2
    }

    public class USBPeer : Peer
    {
#region private variables
        string _Name = string.Empty;
        string _DeviceName = string.Empty;
        string _Guid = string.Empty;
        /// <summary>
        /// Terminator appended to the GUID payload in SendInit and SendFinish.
        /// </summary>
        protected const string Crlf = "\r\n";
        private USBServer.USBServer _UsbServer = null;
        private Plugin.Paired _Paired;

        //FOTA                
        string _IMEI;
        string _modelName;
        string _SKU;
        string _fwVersion;
        string _fotaServerURI;
        private FotaUpgrader _fotaUpgrader = null;
        private BackgroundWorker _bwFOTA = null;        
        /// <summary>
        /// Exposed by a getter with no setter, so other code changes the state by editing this
        /// builder's contents in place; it starts as the text "NONE".
        /// </summary>
        StringBuilder _FotaUpgradeState = new StringBuilder(FOTA_UPGRADE_STATE.NONE.ToString("G"));        
        /// <summary>
        /// Shared the same way as _FotaUpgradeState, but starts empty.
        /// </summary>
        StringBuilder _IsSyncing = new StringBuilder();

        /// <summary>
        /// Only stored and returned here; this class never creates or shows the form.
        /// </summary>
        System.Windows.Forms.Form _fotaDialog = null;
        private string _errorMessage;
        private Profile _profile;
#endregion

#region Constructor
        /// <summary>
        /// The name falls back to the server's COM port, or stays empty if there is none, until
        /// Start_Pair, Connect or SetName replaces it.
        /// </summary>
        public USBPeer(USBServer.USBServer usbServer)
        {
            _UsbServer = usbServer;                                    
            _Paired = Paired.Paired;

            if (!string.IsNullOrEmpty(usbServer.ComPort))
            {
                _Name = usbServer.ComPort;
            }                      
        }
#endregion

#region Getter/Setter
        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Every peer reports the same singleton manager, which is also the one MonitorFOTA's event
        /// handler calls into.
        /// </summary>
        public PeerManager GetPeerManager()
        {
            return USBPeerManager.GetInstance();
        }

        public Paired GetPaired()
        {
            return _Paired;
        }

        public ConnectionInterface GetConnectionInterface()
        {
            return ConnectionInterface.USB;
        }

        public PeerType GetPeerType()
        {
            return PeerType.Android;
        }
#endregion

#region Peer Method Implementation
        public void SetName(string newName)
        {
            _Name = newName;
        }

        /// <summary>
        /// Equality depends only on the COM port. A non-USBPeer argument fails the cast, and a null
        /// argument or null port throws on the Equals call; both exceptions are caught and give
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                USBPeer peer = (USBPeer)obj;
                return this.ComPort.Equals(peer.ComPort);
            }
            catch(Exception)
            {}

            return false;
        }

        public override int GetHashCode()
        {
            // Resolves to the string Guid property, which is empty until Start_Pair succeeds.
            return Guid.GetHashCode();
        }
#endregion

#region Public Properties & Methods
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Guid
        {
            get { return _Guid; }
            set { _Guid = value; }
        }

        public Paired Paired
        {
            get { return _Paired; }
            set { _Paired = value; }
        }

        /// <summary>
        /// Read from the server on every access rather than cached, so Equals compares the server's
        /// current ports.
        /// </summary>
        public string ComPort
        {
            get { return this._UsbServer.ComPort; }
        }

        public string DeviceName
        {
            get { return _DeviceName; }
        }

        /// <summary>
        /// On status 0 the out values are copied in. If the device returns a nonempty device name,
        /// the two names are swapped: with peerName "A" and device name "B", Name becomes "B" and
        /// DeviceName becomes "A". Otherwise DeviceName keeps its earlier value.
        /// </summary>
        public bool Start_Pair(string strGUID, string strPCName)
        {
            string pcGUID = string.Empty;
            string peerName = string.Empty;
            string peerDeviceName = string.Empty;

            int ret = _UsbServer.Start_Pair(strGUID, strPCName, ref pcGUID, ref peerName, ref peerDeviceName);
            if (ret == 0)
            {
                _Guid = pcGUID;
                _Name = peerName;
                if (!String.IsNullOrEmpty(peerDeviceName))
                {
                    _Name = peerDeviceName;
                    _DeviceName = peerName;
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// On success the name is overwritten with the returned PC GUID and nErrorCode is left
        /// untouched. On failure it receives the nonzero status.
        /// </summary>
        public bool Connect(string strGUID, ref int nErrorCode)
        {
            string pcGUID = string.Empty;

            int ret = _UsbServer.Start_Connect(strGUID, ref pcGUID);
            if (ret == 0)
            {
                _Name = pcGUID; //name of the computer
                return true;
            }
            else
            {
                nErrorCode = ret;
                return false;
            }
        }

        /// <summary>
        /// As in Connect, the error number is written only when the status is nonzero, so callers
        /// should initialise it.
        /// </summary>
        public bool InitSync(string strGUID, int SyncType, ref int nErrorNum)
        {
            int ret = _UsbServer.Init_Sync(strGUID, SyncType);
            if (ret == 0)
                return true;
            else
                nErrorNum = ret;
            return false;
        }

        /// <summary>
        /// Like the pass-through wrappers that follow, any nonzero status, positive or negative,
        /// becomes false and the code itself is dropped.
        /// </summary>
        public bool SendProfile(string strGUID)
        {
            //Send
            int ret = _UsbServer.Add_Profile(strGUID);
            if (ret == 0)
                return true;
            else
                return false;
        }

        public bool DeleteProfile(string strGUID)
        {
            //Send
            int ret = _UsbServer.Delete_Profile(strGUID);
            if (ret == 0)
                return true;
            else
                return false;
        }

        public bool ProfileConnectSuccess()
        {
            //Send
            int ret = _UsbServer.ProfileConnectSuccess();
            if (ret == 0)
                return true;
            else
                return false;
        }

        public bool ProfileDeleteFinish()
        {
            //Send
            int ret = _UsbServer.ProfileDeleteFinish();
            if (ret == 0)
                return true;
            else
                return false;
        }

        public bool ResponseUnPairedPeer(string strGUID)
        {
            int ret = _UsbServer.ResponseUnPairedPeer(strGUID);

            if (ret == 0)
                return true;
            else
                return false;
        }

        public bool ResponsePairSuccess(string strGUID, string strPCName)
        {
            int ret = _UsbServer.ResponsePairSuccess(strGUID, strPCName);            
            
            if (ret == 0)            
                return true;                        
            else                            
                return false;                        
        }

        /// <summary>
        /// Sends the GUID plus CRLF under the SendInit opcode, then blocks on ReceiveData for the
        /// reply. Failures are logged at Info level and give false.
        /// </summary>
        public bool SendInit(string strGUID)
        {
            string strSend = strGUID;
            StringBuilder sbAppendStr = new StringBuilder();
            sbAppendStr.Append(strSend);
            sbAppendStr.Append(Crlf);
            bool bRet = _UsbServer.SendData(USBServer.USBServer.OPCode.SendInit, sbAppendStr.ToString());
            if (bRet == false)
            {
                Log.WriteLog("USBPeerManager", Level.Info, ", SendData op:" + USBServer.USBServer.OPCode.SendInit.ToString("G") + ", rep:" + sbAppendStr.ToString());
                return false;
            }

            // These are ref arguments, so they must be definitely assigned first; the defaults
            // also give the failure log a value if ReceiveData does not set them.
            USBServer.USBServer.OPCode opRetVal = default(USBServer.USBServer.OPCode);
            byte[] recvData = null;

            string strRecv = string.Empty;
            if (!_UsbServer.ReceiveData(ref opRetVal, ref recvData))               
            {
                // A failed receive may come back with no payload, so decoding is skipped to avoid
                // passing null to GetString.
                if (recvData != null)
                    strRecv = Encoding.UTF8.GetString(recvData);
                Log.WriteLog("USBPeerManager", Level.Info, ", ReceiveData failed op:" + opRetVal.ToString("G") + ", resp:" + strRecv);                 
                return false;
            }

            strRecv = Encoding.UTF8.GetString(recvData);
            // The reply opcode and text are only logged; success depends solely on ReceiveData's
            // return value, not on the reply's contents.
            Log.WriteLog("USBPeerManager", Level.Info, ", ReceiveData succeed op:" + opRetVal.ToString("G") + "response: " + strRecv);      
  
            return true;
        }

        /// <summary>
        /// Same exchange as SendInit with the SendFinish opcode. The failure log tells a missing
        /// reply apart from a decoded one, and the success log omits the payload.
        /// </summary>
        public bool SendFinish(string strGUID)
        {
            string strSend = strGUID;
            StringBuilder sbAppendStr = new StringBuilder();
            sbAppendStr.Append(strSend);
            sbAppendStr.Append(Crlf);
            bool bRet = _UsbServer.SendData(USBServer.USBServer.OPCode.SendFinish, sbAppendStr.ToString());
            if (bRet == false)
            {
                Log.WriteLog("USBPeerManager", Level.Info, ", SendData op:" + USBServer.USBServer.OPCode.SendFinish.ToString("G") + ", rep:" + sbAppendStr.ToString());
                return false;
            }

            USBServer.USBServer.OPCode opRetVal = default(USBServer.USBServer.OPCode);
            byte[] recvData = null;
            if (!_UsbServer.ReceiveData(ref opRetVal, ref recvData)) 
            {
                if (recvData != null)
                {
                    string strRecv = Encoding.UTF8.GetString(recvData);
                    Log.WriteLog("USBPeerManager", Level.Info, ", ReceiveData failed op:" + opRetVal.ToString("G") + ", resp:" + strRecv);                    
                }
                else
                {
                    Log.WriteLog("USBPeerManager", Level.Info, ", ReceiveData failed op:" + opRetVal.ToString("G") + ", resp: null (did not get any response)");                    
                }
                return false;
            }

            Log.WriteLog("USBPeerManager", Level.Info, ", ReceiveData succeed op:" + opRetVal.ToString("G"));                
                        
            return true;
        }

        #endregion


        #region FOTA Properties & Methods
        public bool SupportFOTA()
        {
            int ret = _UsbServer.SupportFOTA();
            if (ret == 0)
                return true;
            else
                return false;
        }

        public string IMEI
        {
            get { return _IMEI; }
        }

        public string ModelName
        {
            get { return _modelName; }
        }

        public string SKU
        {
            get { return _SKU; }
        }

        public string FirmwareVersion
        {
            get { return _fwVersion; }
        }

        public string FotaServerURI
        {
            get { return _fotaServerURI; }
        }

        /// <summary>
        /// The cached fields change only on status 0. A failed call keeps earlier values, which
        /// stay null if no call has ever succeeded, and MonitorFOTA would then pass nulls to the
        /// upgrader factory.
        /// </summary>
        public bool GetFirmwareVersion()
        {
            string imei = null;
            string modelName = null;
            string sku = null;
            string fwVersion = null;
            string fotaServerURI = null;
            int ret = _UsbServer.GetFirmwareVersion( ref modelName, ref sku, ref imei, ref fwVersion, ref fotaServerURI);
            if (ret == 0)
            {
                _modelName = modelName;
                _SKU = sku;
                _IMEI = imei;
                _fwVersion = fwVersion;
                _fotaServerURI = fotaServerURI;
                return true;
            }
            else
                return false;
        }

        public System.ComponentModel.BackgroundWorker BackgroundWorkerFOTA
        {
            get { return _bwFOTA; }
            set { _bwFOTA = value; }
        }

        public FotaUpgrader FotaUpgrader
        {
            get { return _fotaUpgrader; }
            set { _fotaUpgrader = value; }
        }

        public Profile Profile
        {
            get { return _profile; }
            set { _profile= value; }
        }        

        public bool UploadFirmwareReq(string newFwVersion)
        {
            int ret = _UsbServer.UploadFirmwareReq(newFwVersion);            
            if (ret == 0)
                return true;            
            else
                return false;
        }

        /// <summary>
        /// didCopy is forwarded unchanged to the server call.
        /// </summary>
        public bool UploadFirmwareFail(bool didCopy)
        {
            int ret = _UsbServer.UploadFirmwareFail(didCopy);
            if (ret == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The live builder is returned, so a change made by any holder is seen by all others.
        /// </summary>
        public StringBuilder FotaUpgradeState
        {
            get { return _FotaUpgradeState;  }            
        }

        public bool UpgradeFirmwareReq()
        {
            int ret = _UsbServer.UpgradeFirmwareReq();
            if (ret == 0)
                return true;
            else
                return false;
        }

        public StringBuilder IsSyncing
        {
            get { return _IsSyncing; }            
        }

        /// <summary>
        ///  send lock command to Android
        /// </summary>
        /// <returns>operation result</returns>
        public bool LockSyncForFOTA()
        {
            int ret = _UsbServer.LockSyncForFOTA();
            if (ret == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// send unlock command to Android
        /// </summary>
        /// <returns>operation result</returns>
        public bool UnlockSyncForFOTA()
        {
            int ret = _UsbServer.UnlockSyncForFOTA();
            if (ret == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Three outcomes: 0 gives true; a negative status sets disconnect and gives false; a
        /// positive status gives false and leaves disconnect as the caller set it, so callers
        /// should pass it in as false.
        /// </summary>
        public bool MountSD( ref bool disconnect)
        {
            int ret = _UsbServer.MountSD();
            if (ret == 0)
                return true;
            else if (ret < 0)
            {
                disconnect = true;
                return false;
            }
            else
                return false;
        }

        public bool UnmountSD()
        {
            int ret = _UsbServer.UnmountSD();
            if (ret == 0)
                return true;
            else
                return false;
        }

        public System.Windows.Forms.Form FotaDialog
        {
            get { return _fotaDialog; }
            set { _fotaDialog = value; }    
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }       
        }

        /// <summary>
        /// The upgrader is created lazily from the cached firmware data. If the factory returns
        /// null, the method returns early for both start and stop, with no watcher and no
        /// subscription.
        /// </summary>
        public void MonitorFOTA(bool start)
        {
            if (_fotaUpgrader == null)
            {
                _fotaUpgrader = FotaUpgrader.GetFotaUpgrader(this.IMEI, this.ModelName, this.SKU, this.FirmwareVersion, this.FotaServerURI);
                if (_fotaUpgrader == null)
                    return;
            }

            // Only StartFotaInfoWatcher can set this to true; it reports whether an update is
            // already available at start.
            bool isFotaAvailable = false;
            if (start)
            {
                _fotaUpgrader.StartFotaInfoWatcher(ref isFotaAvailable);
                // Subscribed after the watcher starts, so updates found later reach RunFotaFlow
                // through the handler below.
                _fotaUpgrader.FotaInfoUpdated += new EventHandler(_fotaUpgrader_FotaInfoUpdated);
                if (isFotaAvailable)
                {
                    //run the sync task handler immediately to start the FOTA process
                    EvreLinTaskHandler evreLin = TaskScheduler.EvreLinTaskHandler.GetInstance();
                    // An update that is already available does not wait for an event; the "FOTA"
                    // task is run at once instead.
                    evreLin.RunTaskNow(false, "FOTA");
                }
            }
            else
            {
                // Unsubscribes before stopping the watcher; each stop removes one subscription
                // added by a start call.
                _fotaUpgrader.FotaInfoUpdated -= _fotaUpgrader_FotaInfoUpdated;
                _fotaUpgrader.StopFotaInfoWatcher();
            }
        }

        /// <summary>
        /// Hands this peer to the manager singleton, which drives the rest of the upgrade.
        /// </summary>
        void _fotaUpgrader_FotaInfoUpdated(object sender, EventArgs e)
        {
            USBPeerManager.GetInstance().RunFotaFlow(this);
        }
#endregion          
    }
}
