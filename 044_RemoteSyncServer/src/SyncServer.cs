/*
 * Runs the desktop end of a sync session: it loads sync provider libraries, keeps a saved store of
 * sync state for each partner, and answers the requests that a TcpServer raises as events. Each
 * request handler checks that one syncing partner is set and matches the caller. It then picks a
 * provider from the current application type and the item type, converts between vCard or
 * iCalendar text lines and record objects, and reports results through its own public events. A
 * session opens through PIMSyncInit, FileSyncInit or SetSyncingPartner, is narrowed by
 * GetChangeList to one stored partner/application/type entry, and closes through Finish or
 * ResetServerStatus, which clear both the partner and the syncing type. QUARAROServerStart must
 * run before any request arrives, and TriggerRemoteSync works the other way, opening an outgoing
 * socket that asks a remote client to start.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

using TelriRen;
using QUARARO;
using BraraRo;
using SyncEngine;
using SyncProgressStage = QUARARO.SyncProgressStage;
using ConflictResolutionSave = QUARARO.ConflictResolutionSave;

namespace RemoteSyncServer
{
    public partial class SyncServer : IDisposable
    {
        //events
        public delegate void ActionStatusChangeEventHandler(object sender, string partner,
            ActionStatus status, ApplicationType app, SyncType type, string itemName, int progress);
        /// <summary>
        /// Raised only after a handler succeeds (init, list changes, get, create, update, delete,
        /// finish), carrying the item's display name where one is known and the last stored
        /// syncProgress value.
        /// </summary>
        public event ActionStatusChangeEventHandler ActionStatusChanged;

        /// <summary>
        /// Carries the same arguments the client sent with a progress report, passed on unchanged
        /// once the partner check passes.
        /// </summary>
        public delegate void SyncProgressEventHandler(object sender, string partnerId, SyncType type,
             SyncProviderPosition position, SyncProgressStage stage, int completedWork, int totalWork);
        /// <summary>
        /// Raised from tcpServer_ProgressReport after syncProgress has been updated.
        /// </summary>
        public event SyncProgressEventHandler SyncProgress;

        /// <summary>
        /// A subscriber fills the conflict resolutions and the error code by reference; with no
        /// subscriber both keep whatever value the TcpServer passed in.
        /// </summary>
        public event ConflictHandler Conflict;

        /// <summary>
        /// Relays an integer error code reported by the remote side, without translating it.
        /// </summary>
        public delegate void MErrorReportHandler(object sender, string partnerId, int error);
        public event MErrorReportHandler MErrorReport;

        /// <summary>
        /// Carries small integer codes: 2, 9 or 1 from partner store errors, and 3 when the server
        /// goes idle while a partner is still set.
        /// </summary>
        public delegate void ErrorEventHandler(object sender, string partnerId, int error);
        public event ErrorEventHandler SyncError;

        /// <summary>
        /// Relays the list of skipped items that the remote side reported for the current partner.
        /// </summary>
        public delegate void SkippedItemsHandler(object sender, string partnerId, List<SkippedItem> skippedItems);
        public event SkippedItemsHandler SkippedItemsReport;

        //variables
        private TcpServer tcpServer = null;
        /// <summary>
        /// Shared singleton store that holds one PartnerInfo entry per partner, application type
        /// and item type; the methods here call SavePartnerInfoStore after they change it, so the
        /// state is kept on disk.
        /// </summary>
        private PartnerInfoStore _partnerStore = PartnerInfoStore.Instance;
        /// <summary>
        /// None when no session is running, AdvancedQUARARO after PIM init or InitSync, FilePushing
        /// after file init; Finish reads it to decide whether provider data status must be saved.
        /// </summary>
        private SupportedSyncType syncingType = SupportedSyncType.None;
        /// <summary>
        /// Chooses which provider family serves contact, calendar and to-do requests; only
        /// SetApplication changes it, and while it is None PIMSyncInit refuses every partner.
        /// </summary>
        private ApplicationType appType = ApplicationType.None;
        /// <summary>
        /// Last progress value computed from a progress report; it is stamped onto every
        /// ActionStatusChanged event, so it holds its value from one report to the next.
        /// </summary>
        private int syncProgress = 0;
        /// <summary>
        /// Holds the most recent code raised through any loaded provider's SPError event.
        /// </summary>
        private int spErrorCode = 0;
        /// <summary>
        /// Backing field for the session; null means no partner is being served, and every request
        /// handler except init and reset fails with an internal error in that state.
        /// </summary>
        private PartnerInfo syncingPartner = null;
        /// <summary>
        /// Writes must go through this setter and not the field: it keeps the TcpServer's timeout
        /// in step with the session, arming it when a partner is set and resetting it when the
        /// session is cleared.
        /// </summary>
        private PartnerInfo SyncingPartner
        {
            get
            {
                return syncingPartner;
            }
            set
            {
                // Before QUARAROServerStart there is no server, so only the field changes and no
                // timeout is touched.
                if (null != tcpServer)
                {
                    if (null != value)
                    {
                        // Setting a partner again, as GetChangeList does, calls SetTimeout again
                        // for the replacement entry.
                        tcpServer.SetTimeout();
                    }
                    else
                    {
                        tcpServer.ResetTimeout();
                    }
                }

                // The field is stored only after the timeout is adjusted, so the server state and
                // the session always change within the same write.
                syncingPartner = value;
            }
        }

        #region construct and destruct
        /// <summary>
        /// Scans every DLL in the application's startup folder, offers each one to
        /// SyncProviderLoader, and wires the error handler of each provider it returns;
        /// GetSyncProvider later looks providers up in SyncProviderLoader.SyncProviders by
        /// SyncProviderType. The partner store is opened last.
        /// </summary>
        public SyncServer()
        {
            //Load sync providers
            string[] files = Directory.GetFiles(Application.StartupPath, "*.dll");
            // Checked once before the loop, so the COM and registry probe runs only one time and
            // not once per file.
            bool isOutlookInstalled = IsOutlookInstalled();

            // GetFiles returns full paths, so the Contains tests below match a name fragment
            // anywhere in the path.
            foreach (string file in files)
            {
                //check dll file
                if (file.Contains(@"Microsoft.Office.Interop.SmartTag.dll"))
                {
                    // The SmartTag interop assembly is never passed to the loader.
                    continue;
                }
                // When the probe finds nothing, any file whose path contains "rssOutlook" is
                // skipped, and GetSyncProvider then finds no provider for ApplicationType.Outlook
                // requests.
                if (!isOutlookInstalled)
                {
                    if (file.Contains(@"rssOutlook"))
                    {
                        continue;
                    }
                }

                // The loader returns null for a DLL that holds no provider; only non-null results
                // get the SPError handler.
                var syncProvider = SyncProviderLoader.GetSyncProviderInstance(file);
                if (null != syncProvider)
                {
                    //Attach event handler
                    syncProvider.SPError += syncProvider_SPError;
                }
            }

            //Attach event handler
            _partnerStore.PartnerInfoStoreError += new EventHandler<PartnerInfoErrorArgs>(_partnerStore_PartnerInfoStoreError);
            // The error handler is attached first, so a locked, uncreatable or badly formatted
            // store file found while loading passes through _partnerStore_PartnerInfoStoreError.
            _partnerStore.OpenPartnerInfoStore();   //load partner states
        }

        /// <summary>
        /// Unloads every provider held by SyncProviderLoader and suppresses the finalizer, so
        /// ClearAll runs once when Dispose is called.
        /// </summary>
        public void Dispose()
        {
            //Unload sync providers
            SyncProviderLoader.ClearAll();
            // Without this call the finalizer below would run ClearAll a second time during
            // collection.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Fallback for an instance that is never disposed; it unloads the providers when the
        /// object is collected.
        /// </summary>
        ~SyncServer()
        {
            //Unload sync providers
            SyncProviderLoader.ClearAll();
        }
        #endregion

        #region sub web
        //Check if Outlook is installed
        public static bool IsOutlookInstalled()
        {
            // The result is true only once sOutlookVer holds a version string. COM registration is
            // tried first, and the registry is read only when that finds no usable type.
            string sOutlookVer = string.Empty;

            //method 1
            // Mono has no COM activation: there the registry (method 2) tells.
            Type type = Environment.OSVersion.Platform == PlatformID.Unix ? null : Type.GetTypeFromProgID("Outlook.Application", false);
            // A non-null type means the ProgID is registered; it counts only if its assembly name
            // mentions Outlook.
            if (null != type)
            {
                // The assembly name is logged before it is checked, so the log shows what was
                // found even when it is rejected.
                string fullName = type.Assembly.FullName;
                Log.WriteLog("ApplicationChecker", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod()
                    + ", Outlook.Application's Assembly FullName is " + fullName);

                //"Microsoft.Office.Interop.Outlook, Version=12.0.4518.1014, Culture=neutral, PublicKeyToken=71e9bce111e9429c"
                if (!fullName.Contains("Outlook"))
                {
                    // A null type here sends control into the registry probe below.
                    type = null;
                }
                else
                {
                    // Only versions 12 and 11 are recorded. A name with "Version=14." keeps type
                    // non-null, skips the registry probe, leaves sOutlookVer empty and returns
                    // false.
                    if (fullName.Contains("Version=12."))
                    {
                        sOutlookVer = "12.0";
                    }
                    if (fullName.Contains("Version=11."))
                    {
                        sOutlookVer = "11.0";
                    }
                }
            }

            // Reached when no ProgID is registered, on Unix, or when the registered assembly is
            // not an Outlook one.
            if (null == type)
            {
                string sBaseKey = null;

                // An 8-byte IntPtr means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a
                // 32-bit process on 64-bit Windows; either case selects the Wow6432Node path.
                if (IntPtr.Size == 8 || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    sBaseKey = @"SOFTWARE\Wow6432Node\Microsoft\Office";
                }
                else
                {
                    sBaseKey = @"SOFTWARE\Microsoft\Office";
                }

                RegistryKey officeKey = null;
                RegistryKey outlookKey = null;
                try
                {
                    // Opened read-only; a missing key gives null, so the method returns false
                    // without entering the loop.
                    officeKey = Registry.LocalMachine.OpenSubKey(sBaseKey, false);
                    if (null != officeKey)
                    {
                        double dTemp = 0.0;
                        string sSubKey = null;
                        // The subkey names include version numbers such as "12.0" among other
                        // names.
                        string[] keyNames = officeKey.GetSubKeyNames();

                        for (int i = 0; i < keyNames.Length; i++)
                        {
                            Log.WriteLog("ApplicationChecker", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod()
                                + ", Get key names under SOFTWARE\\Microsoft\\Office:" + keyNames[i]);
                            try
                            {
                                // Parsing with the en-US format makes "12.0" read as 12 under any
                                // current culture; a name that is not a number throws and the
                                // empty catch below skips it.
                                dTemp = Convert.ToDouble(keyNames[i], CultureInfo.CreateSpecificCulture("en-US").NumberFormat);
                                if (12.0f == dTemp || 11.0f == dTemp)   //OutlookExpress fails because dTemp is 6.0.
                                {
                                    //since the officeKey may not the 64bit key path, so cannot use the path to query whether the
                                    //  key "InstallRoot" exists or not. we must query the key in specific software path.
                                    String sKeyName = keyNames[i];
                                    // For key name "12.0" this gives "12.0\Outlook\InstallRoot",
                                    // read relative to the chosen Office key.
                                    sSubKey = sKeyName + @"\Outlook\InstallRoot";

                                    outlookKey = officeKey.OpenSubKey(sSubKey, false); //outlookKey is @"Outlook\InstallRoot"
                                    if (null != outlookKey)
                                    {
                                        // The installation counts only if InstallRoot has a
                                        // non-empty "Path" value; a missing value skips it without
                                        // logging, and an empty one is logged.
                                        Object obj = outlookKey.GetValue("Path");
                                        if (null != obj)
                                        {
                                            String sPath = obj.ToString();
                                            if (!string.IsNullOrEmpty(sPath))
                                            {
                                                // The recorded version is the key name itself, for
                                                // example "12.0".
                                                sOutlookVer = sKeyName; //get the correct Outlook install path
                                            }
                                            else
                                            {
                                                Log.WriteLog("ApplicationChecker", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod()
                                                    + ", Failed to get \"Path\" from key:" + sSubKey);
                                            }
                                        }

                                        // The Outlook key is closed on the normal path before the
                                        // next key name is tried.
                                        outlookKey.Close();
                                    }
                                    else
                                    {
                                        Log.WriteLog("ApplicationChecker", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod()
                                            + ", Failed to get key:" + sSubKey);
                                    }
                                }
                            }
                            catch
                            {
                            }

                            // The first key that qualifies ends the loop, so an older version
                            // found later is never checked.
                            if (!string.IsNullOrEmpty(sOutlookVer))
                            {
                                break;
                            }
                        }

                        // The Office key is closed on the normal path after the loop.
                        officeKey.Close();
                    }
                }
                catch
                {
                    // Any failure while opening or listing the Office key closes it and leaves
                    // sOutlookVer empty, so the result is false.
                    if (null != officeKey)
                    {
                        officeKey.Close();
                    }
                }
            }

            Log.WriteLog("ApplicationChecker", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod()
                                            + ", OutlookVersion:" + sOutlookVer);

            // Any non-empty version, from either the COM check or the registry check, counts as
            // installed.
            return (!string.IsNullOrEmpty(sOutlookVer));
        }

        /// <summary>
        /// Turns partner store errors into SyncError codes: FileBeLocked gives 2, FileCannotCreate
        /// gives 9, FileFormatError gives 1; any other error code is only logged.
        /// </summary>
        private void _partnerStore_PartnerInfoStoreError(object sender, PartnerInfoErrorArgs e)
        {
            //if got errors, print log and send error event
            Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                ", Get PartnerInfoStoreError, ErrorCode: " + e.Error.ToString() + ", Message: " + e.ErrorMessage);

            if (null != SyncError)
            {
                // With no session, or a partner with an empty ID, subscribers receive an empty
                // partner ID.
                string partnerId = string.Empty;
                if ((null != SyncingPartner) && (!string.IsNullOrEmpty(SyncingPartner.PartnerID)))
                {
                    partnerId = SyncingPartner.PartnerID;
                }

                // No default branch, so an error code not listed here raises no event.
                switch (e.Error)
                {
                    case PartnerInfoErrorArgs.ErrorCode.FileBeLocked:
                        SyncError(this, partnerId, 2);
                        break;
                    case PartnerInfoErrorArgs.ErrorCode.FileCannotCreate:
                        SyncError(this, partnerId, 9);
                        break;
                    case PartnerInfoErrorArgs.ErrorCode.FileFormatError:
                        SyncError(this, partnerId, 1);
                        break;
                }
            }
        }

        //Attach to sync provider's event
        private void syncProvider_SPError(object sender, int error)
        {
            // Provider errors are logged and kept in spErrorCode; no public event is raised for
            // them.
            Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                ", Get SPError, ErrorCode: " + error.ToString());
            spErrorCode = error;
        }
        #endregion

        #region event handle interface
        /// <summary>
        /// Must be called before a PIM session, because PIMSyncInit refuses while this is None.
        /// Changing it during a session makes later requests use the other provider family.
        /// </summary>
        public void SetApplication(ApplicationType type)
        {
            appType = type;
        }

        /// <summary>
        /// Read-only view of the application type set by SetApplication.
        /// </summary>
        public ApplicationType AppType
        {
            get
            {
                return appType;
            }
        }
        /// <summary>
        /// Read-only view of the current syncing type; it is None between sessions.
        /// </summary>
        public SupportedSyncType SyncingType
        {
            get
            {
                return syncingType;
            }
        }
        /// <summary>
        /// Starts or restarts the TCP listener and routes every request event to this object. An
        /// earlier server is stopped and every handler is removed from it first, so the old
        /// instance can no longer call back in.
        /// </summary>
        public void QUARAROServerStart(int port)
        {
            // Each -= builds a new delegate for the same method; delegate equality matches by
            // target and method, so the existing subscription is removed.
            if (null != tcpServer)
            {
                tcpServer.Stop();
                tcpServer.StatusChange -= new TcpServer.ServerStatusChange(tcpServer_StatusChange);
                tcpServer.CreateItem -= new CreateItemHandler(tcpServer_CreateItem);
                tcpServer.DeleteItem -= new IsOkHandler(tcpServer_DeleteItem);
                tcpServer.Finish -= new IsOkHandler(tcpServer_Finish);
                tcpServer.GetChangeList -= new GetChangesHandler(tcpServer_GetChangeList);
                tcpServer.GetChangeListByTimeStamp -= new GetChangesHandler(tcpServer_GetChangeListByTimeStamp);
                tcpServer.GetItem -= new GetItemHandler(tcpServer_GetItem);
                tcpServer.GetSupportedList -= new ServerInfoHandler(tcpServer_GetSupportedList);
                tcpServer.InitSync -= new InitSyncHandler(tcpServer_InitSync);
                tcpServer.IsSupportTimeStamp -= new IsOkHandler(tcpServer_IsSupportTimeStamp);
                tcpServer.PIMSyncInit -= new StringWithErrorHandler(tcpServer_PIMSyncInit);
                tcpServer.FileSyncInit -= new IsOkHandler(tcpServer_FileSyncInit);
                tcpServer.ResetStatus -= new IsOkHandler(tcpServer_ResetStatus);
                tcpServer.UpdateItem -= new StringWithErrorHandler(tcpServer_UpdateItem);
                tcpServer.ProgressReport -= new ProgressReportHandler(tcpServer_ProgressReport);
                tcpServer.ResetServerStatus -= new IsOkHandler(tcpServer_ResetServerStatus);
                tcpServer.TriggerRemoteSync -= new TriggerSyncHandler(tcpServer_TriggerRemoteSync);
                tcpServer.Conflict -= new ConflictHandler(tcpServer_Conflict);
                tcpServer.MErrorReport -= new ErrorReportHandler(tcpServer_MErrorReport);
                tcpServer.SkippedItemsReport -= new QUARARO.SkippedItemsHandler(tcpServer_SkippedItemsReport);
            }
            // A port of zero or less is read from the "QUARARO_SERVER_PORT" setting.
            if (port <= 0)
            {
                port = TcpServer.PortSetting("QUARARO_SERVER_PORT");
            }

            // The new server replaces the field before any handler is attached, so
            // SyncingPartner's setter adjusts the timeout on this instance from now on.
            tcpServer = new TcpServer(port);
            tcpServer.StatusChange += new TcpServer.ServerStatusChange(tcpServer_StatusChange);
            // StatusChange is attached before Start, so status changes raised while starting reach
            // tcpServer_StatusChange.
            tcpServer.Start();

            // The request handlers are attached after Start; every handler below reads the shared
            // session fields of this object.
            tcpServer.CreateItem += new CreateItemHandler(tcpServer_CreateItem);
            tcpServer.DeleteItem += new IsOkHandler(tcpServer_DeleteItem);
            tcpServer.Finish += new IsOkHandler(tcpServer_Finish);
            tcpServer.GetChangeList += new GetChangesHandler(tcpServer_GetChangeList);
            tcpServer.GetChangeListByTimeStamp += new GetChangesHandler(tcpServer_GetChangeListByTimeStamp);
            tcpServer.GetItem += new GetItemHandler(tcpServer_GetItem);
            tcpServer.GetSupportedList += new ServerInfoHandler(tcpServer_GetSupportedList);
            tcpServer.InitSync += new InitSyncHandler(tcpServer_InitSync);
            tcpServer.IsSupportTimeStamp += new IsOkHandler(tcpServer_IsSupportTimeStamp);
            tcpServer.PIMSyncInit += new StringWithErrorHandler(tcpServer_PIMSyncInit);
            tcpServer.FileSyncInit += new IsOkHandler(tcpServer_FileSyncInit);
            tcpServer.ResetStatus += new IsOkHandler(tcpServer_ResetStatus);
            tcpServer.UpdateItem += new StringWithErrorHandler(tcpServer_UpdateItem);
            tcpServer.ProgressReport += new ProgressReportHandler(tcpServer_ProgressReport);
            tcpServer.ResetServerStatus += new IsOkHandler(tcpServer_ResetServerStatus);
            tcpServer.TriggerRemoteSync += new TriggerSyncHandler(tcpServer_TriggerRemoteSync);
            tcpServer.Conflict += new ConflictHandler(tcpServer_Conflict);
            tcpServer.MErrorReport += new ErrorReportHandler(tcpServer_MErrorReport);
            tcpServer.SkippedItemsReport += new QUARARO.SkippedItemsHandler(tcpServer_SkippedItemsReport);
        }

        /// <summary>
        /// Does nothing if the store already has any entry for this ID. Otherwise it creates seven
        /// entries, contact, calendar and to-do for both AlririoPIM and Outlook plus one File
        /// entry, and saves once at the end.
        /// </summary>
        public void AddPartner(string PartnerID)
        {
            // Has tests the partner ID only, so a partner that has even one entry gets no missing
            // ones added.
            if (_partnerStore.Has(PartnerID))
            {
                return;
            }
            // Each entry records one application and item type pair, and GetChangeList later looks
            // up the pair that matches the request.
            PartnerInfo pnInfo = new PartnerInfo(PartnerID, ApplicationType.AlririoPIM, SyncType.Contact);
            _partnerStore.SetPartnerInfo(pnInfo);

            pnInfo = new PartnerInfo(PartnerID, ApplicationType.AlririoPIM, SyncType.Calendar);
            _partnerStore.SetPartnerInfo(pnInfo);

            pnInfo = new PartnerInfo(PartnerID, ApplicationType.AlririoPIM, SyncType.To_do);
            _partnerStore.SetPartnerInfo(pnInfo);

            pnInfo = new PartnerInfo(PartnerID, ApplicationType.Outlook, SyncType.Contact);
            _partnerStore.SetPartnerInfo(pnInfo);

            pnInfo = new PartnerInfo(PartnerID, ApplicationType.Outlook, SyncType.Calendar);
            _partnerStore.SetPartnerInfo(pnInfo);

            pnInfo = new PartnerInfo(PartnerID, ApplicationType.Outlook, SyncType.To_do);
            _partnerStore.SetPartnerInfo(pnInfo);

            // File entries use ApplicationType.None, the same way GetSyncProvider ignores the
            // application type for files.
            pnInfo = new PartnerInfo(PartnerID, ApplicationType.None, SyncType.File);
            _partnerStore.SetPartnerInfo(pnInfo);

            // Saved once after all seven writes, not after each one.
            _partnerStore.SavePartnerInfoStore();
        }
        /// <summary>
        /// Removes every entry stored under this ID, whatever its application or type, and saves
        /// the store at once.
        /// </summary>
        public void DeletePartner(string PartnerID)
        {
            _partnerStore.DeletePartnerInfoByPartnerID(PartnerID);
            _partnerStore.SavePartnerInfoStore();
        }
        /// <summary>
        /// One ID is added for each entry the store enumerates, and repeats are not removed.
        /// </summary>
        public List<string> ListPartners()
        {
            List<string> pnIDs = new List<string>();
            foreach (PartnerInfo pn in _partnerStore)
            {
                pnIDs.Add(pn.PartnerID);
            }
            return pnIDs;
        }
        /// <summary>
        /// Returns whatever list the store hands back through the out parameter; the list created
        /// here is replaced by that call.
        /// </summary>
        public List<PartnerInfo> GetPartnerInfo(string PartnerID)
        {
            List<PartnerInfo> output = new List<PartnerInfo>();
            // The Boolean result is ignored, so on a failed lookup the caller gets the store's out
            // value as it is.
            _partnerStore.TryGetPartnerInfos(PartnerID, out output);
            return output;
        }
        /// <summary>
        /// Ends any current session, makes sure store entries exist for the ID, then starts a new
        /// session with an entry that holds only the ID.
        /// </summary>
        public void SetSyncingPartner(string PartnerID)
        {
            // Clearing the partner resets the timeout before the server is stopped; this path
            // needs QUARAROServerStart to have run.
            if (null != SyncingPartner)
            {
                SyncingPartner = null;
                tcpServer.Stop();
            }

            // Ensures the seven stored entries exist, so GetChangeList can later find the one it
            // needs.
            AddPartner(PartnerID);

            // This bare entry carries no application or item type; GetChangeList replaces it with
            // the matching stored entry.
            PartnerInfo pnInfo = new PartnerInfo(PartnerID);

            SyncingPartner = pnInfo;

            // Reset so the next init or InitSync sets the session type.
            syncingType = SupportedSyncType.None;
        }
        /// <summary>
        /// Stops the listener and clears the session; it needs QUARAROServerStart to have run,
        /// since tcpServer is used without a null check.
        /// </summary>
        public void Stop()
        {
            tcpServer.Stop();
            SyncingPartner = null;
            syncingType = SupportedSyncType.None;
        }
        /// <summary>
        /// Asks a remote client over a new IPv4 TCP connection to start a sync. For partner "p1"
        /// and Contact it sends "TriggerRemoteSync p1 Contact\r\n", and it returns true only when
        /// the reply ends with "OK\r\n".
        /// </summary>
        public Boolean TriggerRemoteSync(string partnerID, string ip, int port, SyncType synctype)
        {
            // A port of zero or less is read from the "QUARARO_PHONE_PORT" setting.
            if (port <= 0)
            {
                port = TcpServer.PortSetting("QUARARO_PHONE_PORT");
            }

            Socket socket = null;

            IPAddress ipAddr = null;
            try
            {
                // IPAddress.Parse takes a literal address only, not a host name; text that does
                // not parse throws and the method returns false.
                ipAddr = IPAddress.Parse(ip);
            }
            catch (Exception e)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                    ", Failed to get host entry, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                return false;
            }

            if (null == ipAddr)
            {
                return false;
            }

            IPEndPoint remoteEndPoint = new IPEndPoint(ipAddr, port);
            // The socket is created after the address is known to be valid, so the parse failure
            // paths open no socket.
            socket = new Socket(AddressFamily.InterNetwork,
                                    SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(remoteEndPoint);
            }
            catch (SocketException e)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                    ", Failed to connect socket, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                return false;
            }

            // Checked again after Connect returns; a socket that is not connected returns false.
            if (!socket.Connected)
            {
                return false;
            }

            string strRequest = "TriggerRemoteSync " +
                partnerID + " " + synctype.ToString() + "\r\n";

            // The request is encoded with the system default code page, while the reply below is
            // decoded as UTF-8.
            byte[] request = Encoding.Default.GetBytes(strRequest);

            try
            {
                // A send failure logs, shuts the socket down if still connected, closes it and
                // returns false.
                socket.Send(request, request.Length, SocketFlags.None);
            }
            catch (Exception e)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                    ", Failed in Send, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);

                //close socket
                try
                {
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }

                    // Close(5) waits up to five seconds for queued data to be sent before the
                    // socket is released.
                    socket.Close(5);
                }
                catch (Exception ee)
                {
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                        ", Failed in closing Socket, Exception: " + ee.Message + "\r\nStackTrace: " + ee.StackTrace);
                }

                return false;
            }

            // One Receive call reads at most 256 bytes, and only that chunk is checked for the OK
            // ending.
            const int BUFFER_SIZE = 256;
            Byte[] response = new Byte[BUFFER_SIZE];

            try
            {
                int BytesRead = socket.Receive(response, response.Length, SocketFlags.None);
                // Only the bytes actually read are decoded, so unused buffer space never reaches
                // the string.
                string temp = Encoding.UTF8.GetString(response, 0, BytesRead);

                // The test is EndsWith, so any text before "OK\r\n" in the same chunk is accepted.
                if (temp.EndsWith("OK" + "\r\n"))
                {
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                        ", Success to trigger remote client.");
                    //close socket
                    try
                    {
                        if (socket.Connected)
                        {
                            socket.Shutdown(SocketShutdown.Both);
                        }

                        socket.Close(5);
                    }
                    catch (Exception ee)
                    {
                        Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                            ", Failed in closing Socket, Exception: " + ee.Message + "\r\nStackTrace: " + ee.StackTrace);
                    }

                    // The socket is closed before returning true on the success path.
                    return true;
                }
                else
                {
                    // A reply without the OK ending is logged and the method falls through to
                    // return false.
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                        "Fail to trigger remote client.");
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                    ", Failed in Receive, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                //close socket
                try
                {
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }

                    socket.Close(5);
                }
                catch (Exception ee)
                {
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name +
                        ", Failed in closing Socket, Exception: " + ee.Message + "\r\nStackTrace: " + ee.StackTrace);
                }
            }
            // Reached for a non-OK reply or after a receive failure.
            return false;
        }
        #endregion

        /// <summary>
        /// Maps an application type and item type to a SyncProviderType key and returns the loaded
        /// provider or null. Callers cast the result with as to SyncProvider of ContactRecord or
        /// CalendarRecord.
        /// </summary>
        private object GetSyncProvider(ApplicationType apptype, SyncType synctype)
        {
            // For contact, calendar and to-do only AlririoPIM and Outlook have providers; any
            // other application type returns null.
            switch (synctype)
            {
                case SyncType.Contact:
                    if (apptype == ApplicationType.AlririoPIM)
                    {
                        if (SyncProviderLoader.SyncProviders.ContainsKey(SyncProviderType.AlririoPIMContacts))
                        {
                            return SyncProviderLoader.SyncProviders[SyncProviderType.AlririoPIMContacts];
                        }
                    }
                    else if (apptype == ApplicationType.Outlook)
                    {
                        if (SyncProviderLoader.SyncProviders.ContainsKey(SyncProviderType.OutlookContacts))
                        {
                            return SyncProviderLoader.SyncProviders[SyncProviderType.OutlookContacts];
                        }
                    }
                    break;
                case SyncType.Calendar:
                    if (apptype == ApplicationType.AlririoPIM)
                    {
                        if (SyncProviderLoader.SyncProviders.ContainsKey(SyncProviderType.AlririoPIMCalendar))
                        {
                            return SyncProviderLoader.SyncProviders[SyncProviderType.AlririoPIMCalendar];
                        }
                    }
                    else if (apptype == ApplicationType.Outlook)
                    {
                        if (SyncProviderLoader.SyncProviders.ContainsKey(SyncProviderType.OutlookCalendar))
                        {
                            return SyncProviderLoader.SyncProviders[SyncProviderType.OutlookCalendar];
                        }
                    }
                    break;
                case SyncType.To_do:
                    if (apptype == ApplicationType.AlririoPIM)
                    {
                        if (SyncProviderLoader.SyncProviders.ContainsKey(SyncProviderType.AlririoPIMTasks))
                        {
                            return SyncProviderLoader.SyncProviders[SyncProviderType.AlririoPIMTasks];
                        }
                    }
                    else if (apptype == ApplicationType.Outlook)
                    {
                        if (SyncProviderLoader.SyncProviders.ContainsKey(SyncProviderType.OutlookTasks))
                        {
                            return SyncProviderLoader.SyncProviders[SyncProviderType.OutlookTasks];
                        }
                    }
                    break;
                // File lookups ignore the application type, so they work while appType is None.
                case SyncType.File:
                    if (SyncProviderLoader.SyncProviders.ContainsKey(SyncProviderType.File))
                    {
                        return SyncProviderLoader.SyncProviders[SyncProviderType.File];
                    }
                    break;
                // An unknown sync type is logged and gives null, which callers report as an
                // internal error.
                default:
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Not support the SyncType: " + synctype.ToString());
                    break;
            }

            // Also reached when the matching provider was never loaded, for example Outlook ones
            // skipped at startup.
            return null;
        }

        #region private utilities
        /// <summary>
        /// Splits request item data into the lines the vCard and iCalendar converters expect;
        /// returns null for null or empty data, and that null is passed on to the converter
        /// unchanged.
        /// </summary>
        private string[] ParseResponse(string strResponse)
        {
            // Empty entries are kept with StringSplitOptions.None, so blank lines keep their
            // places in the record.
            if (string.IsNullOrEmpty(strResponse))
            {
                return null;
            }
            //VCard and VCalendar are all separated by "\r\n"
            string[] temp = strResponse.Split(TcpServer.SEPARATOR, StringSplitOptions.None);
            return temp;
        }

        /// <summary>
        /// Joins record lines, ending each with "\r\n": the lines "BEGIN:VCARD" and "END:VCARD"
        /// become "BEGIN:VCARD\r\nEND:VCARD\r\n". A null or empty array is logged and gives null.
        /// </summary>
        private string CreateItemData(string[] szItemData)
        {
            if (null == szItemData || szItemData.Length <= 0)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Invalid item data, NULL or Empty");
                return null;
            }

            StringBuilder strBuf = new StringBuilder();
            // Every line, the last one too, gets the terminator, so the result always ends with
            // "\r\n".
            foreach (string data in szItemData)
            {
                strBuf.Append(data);
                strBuf.Append("\r\n");
            }

            return strBuf.ToString();
        }
        #endregion

        //CallBack
        private void tcpServer_StatusChange(object sender, ServerStatus status)
        {
            // The status is logged for every change, whether or not a session is running.
            Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", ServerStatus: " + status.ToString());
            // Only an IDLE status while a partner is still set raises SyncError code 3; after
            // Finish or ResetServerStatus has cleared the partner, going idle raises nothing.
            if (ServerStatus.IDLE == status && null != SyncingPartner && null != SyncError)
            {
                SyncError(this, SyncingPartner.PartnerID, 3);
            }
        }

        /// <summary>
        /// Overwrites an existing item with the vCard or iCalendar data sent. The item ID goes back
        /// through s, which the provider's SaveItem may change; every refusal sets
        /// SYNCSERVER_INTERNAL_ERROR.
        /// </summary>
        private void tcpServer_UpdateItem(object sender, QUARAROArgs args, ref string s, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            string Sname = string.Empty;
            // s is set before the partner and provider checks, so refusals after this point return
            // the original item ID.
            s = args.ItemID;

            // Requests for any partner other than the one being served are refused, so one session
            // serves only one client.
            if (SyncingPartner.PartnerID != args.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + args.PartnerID + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The provider follows the current appType, not the partner entry's application type.
            object syncProvider = GetSyncProvider(appType, args.Type);
            if (null == syncProvider)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot get the " + appType.ToString() + " " + args.Type.ToString() + " provider!");
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // For contact and calendar types the data is split into lines before conversion; other
            // types never use the result.
            string[] szRecords = ParseResponse(args.ItemData);
            if (args.Type == SyncType.Contact)
            {
                // Cast outside the try; if the provider is of another type the cast gives null,
                // and the call inside the try throws and is caught as an internal error.
                SyncProvider<BraraRo.ContactRecord> contactProvider = syncProvider as SyncProvider<BraraRo.ContactRecord>;
                BraraRo.ContactRecord contact = new BraraRo.ContactRecord();
                try
                {
                    if (!VCard21.VCard2ContactRecord(szRecords, ref contact))
                    {
                        Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(VCard format) to an ContactRecord! item id: " + args.ItemID);
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                        return;
                    }

                    // SaveItem takes the ID by reference, so any ID it writes back is what the
                    // client receives.
                    if (!contactProvider.SaveItem(ref s, contact))
                    {
                        Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot save the ContactRecord!: " + contact.DefaultName.FormattedName);
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                    }
                    else
                    {
                        error = ErrorCode.SUCCESS;
                        Sname = contact.DefaultName.FormattedName;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot save the ContactRecord!, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                    error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                    return;
                }
            }
            else if (args.Type == SyncType.Calendar)
            {
                SyncProvider<SyncEngine.CalendarRecord> calendarProvider = syncProvider as SyncProvider<SyncEngine.CalendarRecord>;
                SyncEngine.CalendarRecord calendar = new SyncEngine.CalendarRecord();
                try
                {
                    if (!iCalendarConverter.iCalendar2CalendarRecord(szRecords, ref calendar))
                    {
                        Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(iCalendar format) to an CalendarRecord! item id: " + args.ItemID);
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                        return;
                    }

                    if (!calendarProvider.SaveItem(ref s, calendar))
                    {
                        Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot save the CalendarRecord!: " + calendar.Summary);
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                    }
                    else
                    {
                        error = ErrorCode.SUCCESS;
                        // Summary "Meeting" with Location "Room 1" gives the display name
                        // "Meeting(Room 1)"; with no location it is "Meeting".
                        Sname = calendar.Summary;
                        if (!String.IsNullOrEmpty(calendar.Location))
                        {
                            Sname += "(" + calendar.Location + ")";
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot save the CalendarRecord!, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                    error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                    return;
                }
            }
            else if (args.Type == SyncType.To_do)
            {
                // To-do, file and other types are refused here without touching the provider.
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }
            else if (args.Type == SyncType.File)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }
            else
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The event fires only on success and carries the display name built above.
            if ((ErrorCode.SUCCESS == error) && (null != ActionStatusChanged))
            {
                ActionStatusChanged(this, args.PartnerID, ActionStatus.UpdateItem,
                    appType, args.Type, Sname, syncProgress);
            }

            return;
        }

        /// <summary>
        /// Opens a PIM session when no other partner is being served and the partner exists in the
        /// store, returning the appType name as the application string. Every refusal, including an
        /// unknown partner or an unset appType, uses SYNCSERVER_ALREADY_SERVING.
        /// </summary>
        private void tcpServer_PIMSyncInit(object sender, QUARAROArgs args, ref string application, ref ErrorCode error)
        {
            // The same partner may init again while its session is open; a different partner is
            // refused.
            if ((null != SyncingPartner) && (SyncingPartner.PartnerID != args.PartnerID))
            {
                error = ErrorCode.SYNCSERVER_ALREADY_SERVING;
                return;
            }

            //get if partner exist
            if (_partnerStore.Has(args.PartnerID))
            {
                // An existing session keeps its entry; only an empty session gets a new ID-only
                // entry, which arms the timeout.
                if (null == SyncingPartner)
                {
                    PartnerInfo pnInfo = new PartnerInfo(args.PartnerID);

                    SyncingPartner = pnInfo;
                }

                // When appType is None the request is refused, but a partner set just above stays
                // set.
                if (appType != ApplicationType.None)
                {
                    application = appType.ToString();
                    error = ErrorCode.SUCCESS;
                    syncingType = SupportedSyncType.AdvancedQUARARO;

                    if (null != ActionStatusChanged)
                    {
                        ActionStatusChanged(this, args.PartnerID, ActionStatus.Init,
                            appType, args.Type, string.Empty, syncProgress);
                    }
                }
                else
                {
                    // An empty application string tells the client that no application is chosen.
                    application = string.Empty;
                    error = ErrorCode.SYNCSERVER_ALREADY_SERVING;
                    return;
                }
            }
            else
            {
                // Unknown partners are refused with the same code as a busy server, and no session
                // is started.
                error = ErrorCode.SYNCSERVER_ALREADY_SERVING;
                return;
            }
        }

        /// <summary>
        /// Opens a file-push session under the same partner rules as PIMSyncInit, but without
        /// needing appType, and marks the session FilePushing so Finish skips the data status step.
        /// </summary>
        private void tcpServer_FileSyncInit(object sender, QUARAROArgs args, ref ErrorCode error)
        {
            if ((null != SyncingPartner) && (SyncingPartner.PartnerID != args.PartnerID))
            {
                error = ErrorCode.SYNCSERVER_ALREADY_SERVING;
                return;
            }

            //get if partner exist
            if (_partnerStore.Has(args.PartnerID))
            {
                // As in PIM init, only an empty session gets a new ID-only partner entry.
                if (null == SyncingPartner)
                {
                    PartnerInfo pnInfo = new PartnerInfo(args.PartnerID);

                    SyncingPartner = pnInfo;
                }

                error = ErrorCode.SUCCESS;
                // FilePushing is what Finish checks to end the session without asking a provider
                // for data status.
                syncingType = SupportedSyncType.FilePushing;

                if (null != ActionStatusChanged)
                {
                    ActionStatusChanged(this, args.PartnerID, ActionStatus.Init,
                        appType, args.Type, string.Empty, syncProgress);
                }
            }
            else
            {
                // Unknown partners get the busy code here too.
                error = ErrorCode.SYNCSERVER_ALREADY_SERVING;
                return;
            }
        }

        /// <summary>
        /// Timestamp-based change listing is always refused, and tcpServer_GetChangeListByTimeStamp
        /// refuses it the same way.
        /// </summary>
        private void tcpServer_IsSupportTimeStamp(object sender, QUARAROArgs args, ref ErrorCode error)
        {
            error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
        }

        /// <summary>
        /// For a known partner asking for AdvancedQUARARO, returns one ServerInfo with this host's
        /// first resolved address and the listening port, and sets syncingType. SyncingPartner is
        /// not changed here.
        /// </summary>
        private void tcpServer_InitSync(object sender, string partnerId, SupportedSyncType type,
                                                        ref List<ServerInfo> infoList, ref ErrorCode error)
        {
            // The caller's list is cleared first, so on refusal it comes back empty; the list must
            // not be null.
            infoList.Clear();

            if (_partnerStore.Has(partnerId) && type == SupportedSyncType.AdvancedQUARARO)
            {
                ServerInfo info = new ServerInfo();
                IPHostEntry host;

                // Resolves this machine's own host name; only the first entry of AddressList is
                // used, whatever its address family.
                host = Dns.GetHostEntry(Dns.GetHostName());

                // The loop breaks after one entry; with an empty list info.IP is left at its
                // default.
                foreach (IPAddress ip in host.AddressList)
                {
                    info.IP = ip.ToString();
                    break;
                }

                // Reports the port of the running TcpServer, so QUARAROServerStart must have run.
                info.Port = tcpServer.Port;
                info.SyncMethod = SupportedSyncMethod.ContactsAndCalendarPushing;
                info.SyncType = SupportedSyncType.AdvancedQUARARO;

                infoList.Add(info);

                error = ErrorCode.SUCCESS;
                syncingType = SupportedSyncType.AdvancedQUARARO;

                return;
            }

            // Unknown partners and other sync types both end here.
            error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
        }

        /// <summary>
        /// Builds the same single ServerInfo as InitSync, for any caller, and leaves the session
        /// state as it is.
        /// </summary>
        private void tcpServer_GetSupportedList(object sender, ref List<ServerInfo> infoList, ref ErrorCode error)
        {
            infoList.Clear();

            ServerInfo info = new ServerInfo();
            IPHostEntry host;

            host = Dns.GetHostEntry(Dns.GetHostName());

            foreach (IPAddress ip in host.AddressList)
            {
                info.IP = ip.ToString();
                break;
            }

            info.Port = tcpServer.Port;
            info.SyncMethod = SupportedSyncMethod.ContactsAndCalendarPushing;
            info.SyncType = SupportedSyncType.AdvancedQUARARO;

            infoList.Add(info);

            error = ErrorCode.SUCCESS;
        }

        /// <summary>
        /// Reads one item by ID from the provider, turns it into vCard or iCalendar lines and
        /// returns them joined with CreateItemData, with size set to the character count of the
        /// joined text.
        /// </summary>
        private void tcpServer_GetItem(object sender, QUARAROArgs args, ref int size, ref string data, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            string Sname = string.Empty;

            if (args.PartnerID != SyncingPartner.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + args.PartnerID + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            object syncProvider = GetSyncProvider(appType, args.Type);
            if (null == syncProvider)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot get the " + appType.ToString() + " " + args.Type.ToString() + " provider!");
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            if (args.Type == SyncType.Contact)
            {
                SyncProvider<BraraRo.ContactRecord> contactProvider = syncProvider as SyncProvider<BraraRo.ContactRecord>;
                try
                {
                    // Any exception from the provider or the conversion is caught below and
                    // reported as an internal error.
                    BraraRo.ContactRecord contact = contactProvider.GetItem(args.ItemID);
                    List<string> vcardStrings = new List<string>();

                    if (!VCard21.ContactRecord2VCard(contact, ref vcardStrings))
                    {
                        Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot convert the ContactRecord to a VCardContent! ItemID: " + args.ItemID);
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                        return;
                    }

                    // The converter fills a list, and each line is ended with "\r\n" in the data
                    // sent back.
                    data = CreateItemData(vcardStrings.ToArray());
                    // size is the string's character count, not a byte count of any encoding.
                    size = data.Length;
                    error = ErrorCode.SUCCESS;
                    Sname = contact.DefaultName.FormattedName;
                }
                catch (Exception e)
                {
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot get the Contact data with the item id: " + args.ItemID + ", Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                    error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                    return;
                }
            }
            else if (args.Type == SyncType.Calendar)
            {
                SyncProvider<SyncEngine.CalendarRecord> calendarProvider = syncProvider as SyncProvider<SyncEngine.CalendarRecord>;
                try
                {
                    SyncEngine.CalendarRecord calendar = calendarProvider.GetItem(args.ItemID);
                    List<string> vICalendarStrings = new List<string>();

                    if (!iCalendarConverter.CalendarRecord2iCalendar(calendar, ref vICalendarStrings))
                    {
                        Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot convert the CalendarRecord to a iCalContent! ItemID: " + args.ItemID);
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                        return;
                    }

                    data = CreateItemData(vICalendarStrings.ToArray());
                    size = data.Length;
                    error = ErrorCode.SUCCESS;
                    Sname = calendar.Summary;
                    if (!String.IsNullOrEmpty(calendar.Location))
                    {
                        Sname += "(" + calendar.Location + ")";
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot get the Calendar data with the item id: " + args.ItemID + ", Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                    error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                    return;
                }
            }
            else if (args.Type == SyncType.To_do)
            {
                // To-do, file and other types are refused without touching the provider.
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }
            else if (args.Type == SyncType.File)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }
            else
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The event reports the item read, using the display name built from the record.
            if ((ErrorCode.SUCCESS == error) && (null != ActionStatusChanged))
            {
                ActionStatusChanged(this, args.PartnerID, ActionStatus.GetItem,
                    appType, args.Type, Sname, syncProgress);
            }

            return;
        }

        /// <summary>
        /// Always refuses, like tcpServer_IsSupportTimeStamp; changeList is left as it was passed
        /// in.
        /// </summary>
        private void tcpServer_GetChangeListByTimeStamp(object sender, QUARAROArgs args, ref List<ChangeInfo> changeList, ref ErrorCode error)
        {
            error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
        }

        /// <summary>
        /// Lists the changes since the last sync for the requested type and narrows the session to
        /// that stored entry. Right after listing it reads the provider's current data status into
        /// the entry and stores it, then saves the store.
        /// </summary>
        private void tcpServer_GetChangeList(object sender, QUARAROArgs args, ref List<ChangeInfo> changeList, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            if (args.PartnerID != SyncingPartner.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + args.PartnerID + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            object syncProvider = GetSyncProvider(appType, args.Type);
            if (null == syncProvider)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot get the " + appType.ToString() + " " + args.Type.ToString() + " provider!");
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The new object is replaced by the out value of the lookup.
            PartnerInfo pnInfo = new PartnerInfo();
            if (!_partnerStore.TryGetPartnerInfo(args.PartnerID, appType, args.Type, out pnInfo))
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot get the partner info with the partner " + args.PartnerID + " in " + appType.ToString() + " " + args.Type.ToString());
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // From here SyncingPartner.ItemType is the requested type, which Finish uses to choose
            // the provider; this write re-arms the server timeout.
            SyncingPartner = pnInfo;

            if (args.Type == SyncType.Contact)
            {
                SyncProvider<BraraRo.ContactRecord> contactProvider = syncProvider as SyncProvider<BraraRo.ContactRecord>;
                // The provider compares its data against the entry's LastSyncTime and ExistItems
                // from the previous sync.
                changeList = contactProvider.GetChange(pnInfo.LastSyncTime, pnInfo.ExistItems);

                // A null change list is reported as SYNCSERVER_ALREADY_SERVING and returns before
                // the store is saved, with the session already narrowed.
                if (null == changeList)
                {
                    error = ErrorCode.SYNCSERVER_ALREADY_SERVING;
                    return;
                }

                // LastSyncTime and ExistItems are fields passed by reference, so the provider
                // updates this entry in place before it is stored.
                contactProvider.GetDataStatus(ref pnInfo.LastSyncTime, ref pnInfo.ExistItems);
                //save sync data status
                _partnerStore.SetPartnerInfo(pnInfo);
                error = ErrorCode.SUCCESS;
            }
            else if (args.Type == SyncType.Calendar)
            {
                SyncProvider<SyncEngine.CalendarRecord> calendarProvider = syncProvider as SyncProvider<SyncEngine.CalendarRecord>;
                changeList = calendarProvider.GetChange(pnInfo.LastSyncTime, pnInfo.ExistItems);

                if (null == changeList)
                {
                    error = ErrorCode.SYNCSERVER_ALREADY_SERVING;
                    return;
                }

                calendarProvider.GetDataStatus(ref pnInfo.LastSyncTime, ref pnInfo.ExistItems);
                //save sync data status
                _partnerStore.SetPartnerInfo(pnInfo);
                error = ErrorCode.SUCCESS;
            }
            else if (args.Type == SyncType.To_do)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
            }
            else if (args.Type == SyncType.File)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
            }
            else
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
            }

            if ((ErrorCode.SUCCESS == error) && (null != ActionStatusChanged))
            {
                ActionStatusChanged(this, args.PartnerID, ActionStatus.ListChanges,
                    appType, args.Type, string.Empty, syncProgress);
            }

            // Saved on every path past the lookup that does not return early, including to-do and
            // file refusals.
            _partnerStore.SavePartnerInfoStore();

            return;
        }

        /// <summary>
        /// Ends the session for the serving partner. A file-push session ends without provider
        /// work. Otherwise the provider for SyncingPartner.ItemType writes its data status into the
        /// entry, which is stored and saved, and then the session is cleared.
        /// </summary>
        private void tcpServer_Finish(object sender, QUARAROArgs args, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            if (SyncingPartner.PartnerID != args.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + args.PartnerID + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // FilePushing sessions are closed here with success and the same Finish event, then
            // cleared.
            if (SupportedSyncType.FilePushing == syncingType)
            {
                //Do not need to do DataStatus update, will check when receive a item.

                error = ErrorCode.SUCCESS;
                if ((ErrorCode.SUCCESS == error) && (null != ActionStatusChanged))
                {
                    ActionStatusChanged(this, args.PartnerID, ActionStatus.Finish,
                        appType, SyncingPartner.ItemType, string.Empty, syncProgress);
                }

                SyncingPartner = null;
                syncingType = SupportedSyncType.None;

                return;
            }

            // Cleared before the provider lookup, so every path below leaves the syncing type
            // None.
            syncingType = SupportedSyncType.None;
            object syncProvider = GetSyncProvider(appType, SyncingPartner.ItemType);

            // A missing provider still reports success and ends the session without storing any
            // data status.
            if (null == syncProvider)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot get the " + appType.ToString() + " " + SyncingPartner.ItemType.ToString() + " provider!");
                // The session is cleared on this path as well, so the timeout is reset.
                error = ErrorCode.SUCCESS;
                SyncingPartner = null;
                syncingType = SupportedSyncType.None; 
                return;
            }

            // Relies on GetChangeList having narrowed SyncingPartner to a stored entry with this
            // item type.
            if (SyncingPartner.ItemType == SyncType.Contact)
            {
                SyncProvider<BraraRo.ContactRecord> contactProvider = syncProvider as SyncProvider<BraraRo.ContactRecord>;

                // The provider writes the current status straight into the session entry's fields
                // by reference, ready to be stored.
                contactProvider.GetDataStatus(ref SyncingPartner.LastSyncTime, ref SyncingPartner.ExistItems);
                //save sync data status
                _partnerStore.SetPartnerInfo(SyncingPartner);
                error = ErrorCode.SUCCESS;
            }
            else if (SyncingPartner.ItemType == SyncType.Calendar)
            {
                SyncProvider<SyncEngine.CalendarRecord> calendarProvider = syncProvider as SyncProvider<SyncEngine.CalendarRecord>;

                calendarProvider.GetDataStatus(ref SyncingPartner.LastSyncTime, ref SyncingPartner.ExistItems);
                //save sync data status
                _partnerStore.SetPartnerInfo(SyncingPartner);
                error = ErrorCode.SUCCESS;
            }
            else if (SyncingPartner.ItemType == SyncType.To_do)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
            }
            else if (SyncingPartner.ItemType == SyncType.File)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
            }
            else
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
            }

            // The store is saved even when the item type was refused, but only contact and
            // calendar entries were updated.
            _partnerStore.SavePartnerInfoStore();

            // The event reads SyncingPartner.ItemType, so it must fire before the session is
            // cleared.
            if ((ErrorCode.SUCCESS == error) && (null != ActionStatusChanged))
            {
                ActionStatusChanged(this, args.PartnerID, ActionStatus.Finish,
                    appType, SyncingPartner.ItemType, string.Empty, syncProgress);
            }

            // Clearing the partner resets the server timeout and leaves the server ready for
            // another init.
            SyncingPartner = null;
            syncingType = SupportedSyncType.None;
        }

        /// <summary>
        /// Deletes one item by ID through the contact or calendar provider; a false result from the
        /// provider becomes an internal error.
        /// </summary>
        private void tcpServer_DeleteItem(object sender, QUARAROArgs args, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // Never filled here, so the DeleteItem event always carries an empty display name.
            string Sname = string.Empty;

            if (args.PartnerID != SyncingPartner.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + args.PartnerID + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            object syncProvider = GetSyncProvider(appType, args.Type);
            if (null == syncProvider)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot get the " + appType.ToString() + " " + args.Type.ToString() + " provider!");
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The provider result decides success; no record is read, so the display name stays
            // empty.
            if (args.Type == SyncType.Contact)
            {
                SyncProvider<BraraRo.ContactRecord> contactProvider = syncProvider as SyncProvider<BraraRo.ContactRecord>;
                if (contactProvider.DeleteItem(args.ItemID))
                {
                    error = ErrorCode.SUCCESS;
                }
                else
                {
                    error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                }
            }
            else if (args.Type == SyncType.Calendar)
            {
                SyncProvider<SyncEngine.CalendarRecord> calendarProvider = syncProvider as SyncProvider<SyncEngine.CalendarRecord>;
                if (calendarProvider.DeleteItem(args.ItemID))
                {
                    error = ErrorCode.SUCCESS;
                }
                else
                {
                    error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                }
            }
            else if (args.Type == SyncType.To_do)
            {
                // To-do, file and other types are refused before the provider is called.
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;

            }
            else if (args.Type == SyncType.File)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }
            else
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The event fires only when the provider reported a successful delete.
            if ((ErrorCode.SUCCESS == error) && (null != ActionStatusChanged))
            {
                ActionStatusChanged(this, args.PartnerID, ActionStatus.DeleteItem,
                    appType, args.Type, Sname, syncProgress);
            }

            return;
        }

        /// <summary>
        /// Creates a new item from the vCard or iCalendar data sent and returns the provider's new
        /// ID through id; a null or empty ID counts as a failure.
        /// </summary>
        private void tcpServer_CreateItem(object sender, QUARAROArgs args, ref string id, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            string Sname = string.Empty;

            if (args.PartnerID != SyncingPartner.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + args.PartnerID + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            object syncProvider = GetSyncProvider(appType, args.Type);
            if (null == syncProvider)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot get the " + appType.ToString() + " " + args.Type.ToString() + " provider!");
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            string[] szRecords = ParseResponse(args.ItemData);
            if (args.Type == SyncType.Contact)
            {
                SyncProvider<BraraRo.ContactRecord> contactProvider = syncProvider as SyncProvider<BraraRo.ContactRecord>;
                BraraRo.ContactRecord contact = new BraraRo.ContactRecord();
                try
                {
                    if (!VCard21.VCard2ContactRecord(szRecords, ref contact))
                    {
                        Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(VCard format) to an ContactRecord! item id: " + args.ItemID);
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                        return;
                    }

                    // The provider chooses the ID; whatever it returns goes straight back to the
                    // client through the ref parameter.
                    id = contactProvider.CreateItem(contact);
                    // A null or empty ID is refused, so a provider that cannot create the item
                    // does not report success.
                    if (String.IsNullOrEmpty(id))
                    {
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                        return;
                    }

                    error = ErrorCode.SUCCESS;
                    Sname = contact.DefaultName.FormattedName;
                }
                catch (Exception e)
                {
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot save the ItemData(VCard format) to " + appType.ToString() + " " + args.Type.ToString() + ", Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                    // An exception sets the error without returning; the event check below then
                    // skips the event because the error is not SUCCESS.
                    error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                }
            }
            else if (args.Type == SyncType.Calendar)
            {
                SyncProvider<SyncEngine.CalendarRecord> calendarProvider = syncProvider as SyncProvider<SyncEngine.CalendarRecord>;
                SyncEngine.CalendarRecord calendar = new SyncEngine.CalendarRecord();
                try
                {
                    if (!iCalendarConverter.iCalendar2CalendarRecord(szRecords, ref calendar))
                    {
                        Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot convert the ItemData(iCalendar format) to an CalendarRecord! item id: " + args.ItemID);
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                        return;
                    }

                    id = calendarProvider.CreateItem(calendar);
                    if (String.IsNullOrEmpty(id))
                    {
                        error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                        return;
                    }

                    error = ErrorCode.SUCCESS;
                    Sname = calendar.Summary;
                    if (!String.IsNullOrEmpty(calendar.Location))
                    {
                        Sname += "(" + calendar.Location + ")";
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", Cannot save the ItemData(iCalendar format) to " + appType.ToString() + " " + args.Type.ToString() + ", Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                    error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                }
            }
            else if (args.Type == SyncType.To_do)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }
            else if (args.Type == SyncType.File)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }
            else
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The event carries the new item's display name, built from the record that was sent.
            if ((ErrorCode.SUCCESS == error) && (null != ActionStatusChanged))
            {
                ActionStatusChanged(this, args.PartnerID, ActionStatus.CreateItem,
                    appType, args.Type, Sname, syncProgress);
            }

            return;
        }

        /// <summary>
        /// Records progress for the serving partner and passes the report on through SyncProgress;
        /// the error is set to SUCCESS before the event is raised.
        /// </summary>
        private void tcpServer_ProgressReport(object sender, string partnerId, SyncType type,
            SyncProviderPosition position, SyncProgressStage stage, int completedWork, int totalWork, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            if (partnerId != SyncingPartner.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + partnerId + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // A totalWork of zero or less sets progress to 0 and avoids a division by zero.
            if (totalWork > 0)
            {
                syncProgress = completedWork / totalWork;
            }
            else
            {
                syncProgress = 0;
            }

            error = ErrorCode.SUCCESS;

            // The raw completed and total counts are forwarded, not the value stored in
            // syncProgress.
            if (null != SyncProgress)
            {
                SyncProgress(this, partnerId, type, position, stage, completedWork, totalWork);
            }
        }

        /// <summary>
        /// Ends any session at once, for any caller and without a partner check, and always reports
        /// success.
        /// </summary>
        private void tcpServer_ResetServerStatus(object sender, QUARAROArgs args, ref ErrorCode error)
        {
            SyncingPartner = null;
            syncingType = SupportedSyncType.None;
            error = ErrorCode.SUCCESS;
        }

        /// <summary>
        /// Passes conflicts for the serving partner to the Conflict subscriber, which fills the
        /// resolutions and the error; with no subscriber both stay as the caller passed them.
        /// </summary>
        private void tcpServer_Conflict(object sender, string partnerId, List<ConflictInfo> conflictInfo, ref List<ConflictResolutionSave> conflictRes, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            if (partnerId != SyncingPartner.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + partnerId + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The subscriber receives this object as sender, not the TcpServer.
            if (null != Conflict)
            {
                Conflict(this, partnerId, conflictInfo, ref conflictRes, ref error);
            }
        }

        /// <summary>
        /// Passes a remote error code for the serving partner to MErrorReport subscribers and
        /// reports success, even when no one is subscribed.
        /// </summary>
        private void tcpServer_MErrorReport(object sender, string partnerId, int errorCode, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            if (partnerId != SyncingPartner.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + partnerId + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The remote code goes through unchanged as an integer; the error code returned to the
            // client is set separately below.
            if (null != MErrorReport)
            {
                MErrorReport(this, partnerId, errorCode);
            }
            error = ErrorCode.SUCCESS;
        }

        /// <summary>
        /// Passes the remote side's skipped-item list for the serving partner to SkippedItemsReport
        /// subscribers and always reports success once the partner check passes.
        /// </summary>
        private void tcpServer_SkippedItemsReport(object sender, string partnerId, List<SkippedItem> skippedItems, ref ErrorCode error)
        {
            if (null == SyncingPartner)
            {
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            if (partnerId != SyncingPartner.PartnerID)
            {
                Log.WriteLog("SyncServer", (Level)Verbose.NORMAL, MethodBase.GetCurrentMethod().Name + ", The input partner ID: " + partnerId + " is not the syncing one: " + SyncingPartner.PartnerID);
                error = ErrorCode.SYNCSERVER_INTERNAL_ERROR;
                return;
            }

            // The list is passed on as received, without being checked or copied here.
            if (null != SkippedItemsReport)
            {
                SkippedItemsReport(this, partnerId, skippedItems);
            }
            error = ErrorCode.SUCCESS;
        }
    }
}
