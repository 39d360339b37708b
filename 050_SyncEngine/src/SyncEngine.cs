using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;
using System.IO;
using System.Reflection;

using System.Data.SqlServerCe;

using SyncEngine.Data.PairTableDataSetTableAdapters;

using Microsoft.Synchronization;
using SyncProvider = Microsoft.Synchronization.SyncProvider;
using ChangeKind = Microsoft.Synchronization.ChangeKind;
using SyncProviderPosition = Microsoft.Synchronization.SyncProviderPosition;

// General utilities
using TelriRen;

// for UI providers
using BraraRo;

// for QUARARO
using QUARARO;
using RemoteSyncServer;
using RemoteSyncCommandManager;
using RemotePIMProvider;

// for file providers

// for gmail providers

// for windows.pim. and Alririo.OutlookPIM providers

// for Device providers

// for Alririo Calendar

// for Youtube

// for Picasa

using System.Windows.Forms;

using System.Threading;

namespace SyncEngine
{
    /// <summary>
    /// SyncEngine is a single instance class with "Instance" property to get the instance from outside.
    /// SyncEngine manages a table for all the sync pairs, and also a list of providers.
    /// SyncEngine also provides methods for pair table and sync action opereations.
    /// For external applications, SyncEngine is the highest level to deal with.
    /// </summary>
    public class SyncEngine : IDisposable
    {
        #region Member

        // Singleton design pattern
        private static SyncEngine syncEngine = null;
        /// <summary>
        /// Static, so one server is shared by every engine instance. QUARAROServerInstance creates
        /// it on first use, which happens in the constructor, and each new engine attaches its own
        /// set of handlers to it.
        /// </summary>
        private static SyncServer quararoServer = null;

        private static DateTime nextAllowableChange = DateTime.MinValue;

        /// <summary>
        /// One orchestrator serves every pair. SyncPairThread assigns the pair's providers just
        /// before Synchronize and sets both back to null when a run ends, and CancelSync uses those
        /// null checks to tell whether an orchestrated run is active.
        /// </summary>
        private SyncOrchestrator syncOrchestrator = new SyncOrchestrator();
        /// <summary>
        /// Holds the provider objects GetProvider has built since the last UpdateSyncPairs.
        /// FindProvider searches it for reuse, the Delete methods remove providers of deleted pairs
        /// from it, and ResetProviders walks it.
        /// </summary>
        private List<SyncProvider> providerList = new List<SyncProvider>();

        /// <summary>
        /// Holds the pair table adapter bound to the .sdf file. PairTableInit replaces it whenever
        /// a query throws, so the next call works with a new adapter and connection instead of the
        /// one that failed.
        /// </summary>
        private TableAdapterManager tablemanager;

        /// <summary>
        /// The worker running SyncPairThread. SyncPair aborts and joins a still-running worker
        /// before it creates the next one, and CancelSync may abort it and set this field to null.
        /// </summary>
        private Thread syncThread;
        /// <summary>
        /// Manual-reset handoff between the worker and SyncPair. The worker sets it once its result
        /// fields are written, and SyncPair waits on it and then resets it so the next run starts
        /// unsignalled.
        /// </summary>
        private ManualResetEvent syncThreadDone = new ManualResetEvent(false);
        /// <summary>
        /// Result of the last worker run. It is written before syncThreadDone is set, and SyncPair
        /// returns it only when syncThreadExcep is null.
        /// </summary>
        private bool syncThreadReturn;
        /// <summary>
        /// Exception from the last worker run. When it is non-null, SyncPair rethrows it on the
        /// caller's thread instead of returning syncThreadReturn.
        /// </summary>
        private Exception syncThreadExcep;

        /// <summary>
        /// CancelSync sets this flag and SyncPairThread reads it just before Synchronize. SyncPair
        /// clears it when it starts a run and again before it rethrows a worker exception.
        /// </summary>
        private bool cancelling;

        private bool skipConflictThenResolveLater;
        /// <summary>
        /// True only while the 4-argument SyncPair runs. In that mode a successful SyncPairThread
        /// leaves the orchestrator's providers and syncingProviderPair in place for the conflict
        /// report.
        /// </summary>
        private bool skipConflictThenResolveRemote;
        /// <summary>
        /// Saved resolutions, set only by the resolution overload of SyncPair and null in every
        /// other mode. When it is non-null, SyncPairThread also turns on IsConflictHandling for
        /// both providers.
        /// </summary>
        private List<ConflictResolutionSave> skipConflictResolutions;
        /// <summary>
        /// Conflicts recorded by skipConflictThenResolveLater_ConflictDetected, at most one per
        /// LocalId and RemoteId combination. Each skip overload clears it before its run, and
        /// SyncPairThread checks its count when deciding whether to release the remote command
        /// managers.
        /// </summary>
        private List<ConflictDetectedEventArgs> skipConflictItems = new List<ConflictDetectedEventArgs>();

        /// <summary>
        /// Display text used as the progress side when the pair's local app is "AlririoPIM", or
        /// when the QUARARO server's application type is AlririoPIM.
        /// </summary>
        private string AlririoPIMString = "Alririo PIM";

        /* Event */
        public event EventHandler<ChangeDetectedEventArgs> ChangeDetected;
        /// <summary>
        /// Raised for conflicts the engine can't settle from a default action. The skip overloads
        /// of SyncPair replace its whole invocation list for one run, so handlers attached by
        /// callers see nothing during those runs.
        /// </summary>
        public event ConflictDetectedEventHandler ConflictDetected;
        /// <summary>
        /// Carries progress from the orchestrator, from batching providers and from the QUARARO
        /// server. Orchestrator progress for Google or Android remotes is dropped when the remote's
        /// MaxBatchSyncSize is above 1, so those remotes report only through the batch handler.
        /// </summary>
        public event EventHandler<SyncProgressEventArgs> SyncProgress;
        /// <summary>
        /// Receives error codes from providers, from the QUARARO server and from SyncPair itself.
        /// With no subscriber, SyncEngine_ErrorReport and QUARAROServerInstance_MErrorReport throw
        /// instead, while QUARAROServerInstance_SyncError only logs.
        /// </summary>
        public event ErrorReportHandler ErrorReport;
        /// <summary>
        /// Forwards per-item progress from the providers, with the syncing pair's sync type added.
        /// </summary>
        public event UpdateLocalProgressReportHandler UpdateLocalProgressReport;
        /// <summary>
        /// QUARARO server action changes, converted to the engine's status type. The application
        /// and sync type arrive as empty strings when the server reports NA.
        /// </summary>
        public event QUARAROStatusChangeEventHandler QUARAROStatusChanged;
        /// <summary>
        /// Lets the application answer conflicts a device reports through the QUARARO server. The
        /// handler fills the resolution list it receives by reference.
        /// </summary>
        public event QUARAROConflictDetectedHandler QUARAROConflictDetected;

        /// <summary>
        /// Cache of the table rows. UpdatePairsInfo rebuilds it, CreatePair adds to it directly and
        /// the Delete methods remove from it. GetProviderPair and GetProvidersMetadataPath look
        /// pairs up here, not in the table.
        /// </summary>
        private List<PairInfo> pairs = new List<PairInfo>();
        /// <summary>
        /// The pair being synchronized. SyncPairThread sets it after the availability and metadata
        /// checks pass. The progress, conflict and remote report code relies on it being set while
        /// Synchronize runs. It is cleared when a run ends, except in remote-resolve mode.
        /// </summary>
        private ProviderPair syncingProviderPair;
        /// <summary>
        /// Copied to every provider in providerList by the AutoSyncEnabled setter, and to both
        /// providers of each run by SyncPairThread.
        /// </summary>
        private bool autoSync = false;

        /// <summary>
        /// Progress handlers restart the Alririo PIM calendar session each time CompletedWork is a
        /// multiple of this value.
        /// </summary>
        private int numSyncedToRefreshUI = 20; // Refresh UI every N syncs

        /// <summary>
        /// Groups of local and remote provider tied to a cached PairInfo. The Delete methods find a
        /// pair's providers here by reference equality, and UpdateSyncPairs clears it together with
        /// providerList.
        /// </summary>
        private List<ProviderPair> providerPairs = new List<ProviderPair>();

        /// <summary>
        /// Reset at the start of every run. It becomes true only when the inner try around
        /// Synchronize in SyncPairThread fails.
        /// </summary>
        private bool hadErrors;
        /// <summary>
        /// Skipped items of the latest run. They are filled from both providers after a successful
        /// Synchronize, or from the server's SkippedItemsReport in server mode. The list is cleared
        /// at every run start, and on the server's Initial status when QUARAROStatusChanged has
        /// subscribers.
        /// </summary>
        private List<SkipItemInfo> skippedItems = new List<SkipItemInfo>();

        /// <summary>
        /// True once QUARAROServerTriggerRemote has handed the run to the server. SyncPairThread
        /// resets it at every start, and CancelSync checks it to stop the server first.
        /// </summary>
        private bool AsQUARAROServer;
        /// <summary>
        /// Chooses provider URIs and metadata folders named directly under MetadataDir (true) or
        /// nested under the pair id (false). GetProvider and GetProvidersMetadataPath both read it.
        /// If it changes between a sync and the deletion of that pair, the deletion looks in
        /// folders other than the ones the providers used.
        /// </summary>
        public bool LoopSyncSupport; // Support delivery query

        // Modify it to assosiate with __APPDATA__ because vista patch only can access __APPDATA__
        private string dataFilePath = String.Empty;
        /// <summary>
        /// File name of the pair table. The constructor appends it to dataFilePath, and copies a
        /// template with the same name from the application's Data folder when the file is missing.
        /// </summary>
        private string dataFileName = "PairTable.sdf";

        #endregion

        #region Contructor
        /// <summary>
        /// Constructor
        /// </summary>
        public SyncEngine()
        {
            // The order of startup steps matters. The data folder is chosen from the OS version,
            // the table file is ensured and the adapter is built, and only then are the server
            // hooked up and the pairs loaded, because UpdateSyncPairs needs the adapter. Any
            // failure outside the inner server block is logged and rethrown, so Instance throws
            // and leaves syncEngine null for a retry on the next access.
            try
            {
                // Check OS
                OperatingSystem os = System.Environment.OSVersion;
                // Under Mono the OS reports Unix: run as the newest Windows supported (7).
                if (os.Platform == PlatformID.Unix) os = new OperatingSystem(PlatformID.Win32NT, new Version(6, 1));
                // Only Win32NT passes this check. Any other PlatformID value, apart from the Unix
                // case rewritten above, ends construction here.
                if (os.Platform != PlatformID.Win32NT)
                {
                    throw new Exception("The OS is not Windows NT or later!");
                }

                // Only version 5.1 uses the roaming %APPDATA% folder, and any 6.x version uses
                // %LOCALAPPDATA%. Every other version, for example 5.2 or 10.0, reaches the throw
                // below. Both paths end with a backslash, so dataFileName can be appended
                // directly.
                if (os.Version.Major == 5 && os.Version.Minor == 1)//XP
                {
                    dataFilePath = System.Environment.ExpandEnvironmentVariables("%APPDATA%") + "\\Alririo\\EvreLin\\Data\\SyncManager\\";
                }
                else if (os.Version.Major == 6)//Vista or 7
                {
                    dataFilePath = System.Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\Data\\SyncManager\\";
                }
                else
                {
                    throw new Exception("Only support XP and Vista now.");
                }

                // The template is copied only when the file is missing, with overwrite on. An
                // existing table, and the pairs stored in it, are never replaced by this check.
                if (!File.Exists(dataFilePath + dataFileName))
                {
                    Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, "Table file does not exist: " + dataFilePath + dataFileName);

                    // Copy sdt file
                    Directory.CreateDirectory(dataFilePath);
                    // Directory.CreateDirectory creates the whole folder chain and does nothing if
                    // it already exists, so the copy target is ready. The template is read from
                    // the Data folder next to the executable.
                    File.Copy(Application.StartupPath + "\\Data\\" + dataFileName, dataFilePath + dataFileName, true);
                }
                else
                {
                    // Logged at ERROR level although the file is present; only the message text
                    // tells this case apart from the missing-file case.
                    Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, "Table file exists: " + dataFilePath + dataFileName);
                }

                // TableAdapterManager initialization
                this.PairTableInit();

                // Create QUARARO server instance to listen remote trigger.
                try
                {
                    // A failure to start the QUARARO server is logged and swallowed, so the engine
                    // can still run local syncs without remote triggering.
                    QUARAROServerInstance.ActionStatusChanged += new SyncServer.ActionStatusChangeEventHandler(QUARAROServerInstance_ActionStatusChanged);
                    QUARAROServerInstance.SyncProgress += new SyncServer.SyncProgressEventHandler(QUARAROServerInstance_SyncProgress);
                    QUARAROServerInstance.Conflict += new ConflictHandler(QUARAROServerInstance_Conflict);
                    QUARAROServerInstance.SyncError += new SyncServer.ErrorEventHandler(QUARAROServerInstance_SyncError);
                    QUARAROServerInstance.MErrorReport += new SyncServer.MErrorReportHandler(QUARAROServerInstance_MErrorReport);
                    QUARAROServerInstance.SkippedItemsReport += new SyncServer.SkippedItemsHandler(QUARAROServerInstance_SkippedItemsReport);
                    // The server is started only after all six handlers are attached. A failure
                    // anywhere in this block leaves the engine without remote triggering, but the
                    // local pair table and syncs still work.
                    QUARAROServerInstance.QUARAROServerStart(0);
                }
                catch (Exception ex)
                {
                    Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                }
                // Direction starts as Upload. SyncPairThread changes it only for Youtube pairs and
                // sets Upload again once Synchronize has returned or failed.
                syncOrchestrator.Direction = SyncDirectionOrder.Upload;
                // Loads the pair cache and empties both provider lists. A table read error is
                // logged inside UpdatePairsInfo and leaves pairs empty or partial, rather than
                // failing construction.
                UpdateSyncPairs();
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                // Logging before the rethrow keeps the original stack trace in the log, because
                // throw ex starts a new trace at this line.
                throw ex;
            }
        }

        /// <summary>
        /// destructor to stop the QUARARO server.
        /// </summary>
        ~SyncEngine()
        {
            // The QUARARO server is static and shared. Disposing any engine instance disposes it for
            // all instances, and the property getter does not create a new one while the field
            // still holds the disposed server.
            if (QUARAROServerInstance != null)
                QUARAROServerInstance.Dispose();
        }

        /// <summary>
        /// To release QUARARO server when SyncEngine is disposed.
        /// </summary>
        public void Dispose()
        {
            // Does the same teardown as the finalizer. The SuppressFinalize call below then stops
            // the finalizer from disposing the shared server a second time for this instance.
            if (QUARAROServerInstance != null)
                QUARAROServerInstance.Dispose();
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Property
        /// <summary>
        /// Singleton design pattern to return the instance.
        /// </summary>
        public static SyncEngine Instance
        {
            get
            {
                // Created on first access. If the constructor throws, the field stays null and the
                // next access tries again, and DeleteInstance also sets it back to null.
                if (syncEngine == null)
                {
                    syncEngine = new SyncEngine();
                }
                return syncEngine;
            }
        }

        /// <summary>
        /// an instance of SyncServer.
        /// </summary>
        public static SyncServer QUARAROServerInstance
        {
            get
            {
                if (quararoServer == null)
                {
                    quararoServer = new SyncServer();
                }
                return quararoServer;
            }
        }

        /// <summary>
        /// Returns the live cache, not a copy, so its contents change whenever the pairs are
        /// reloaded, created or deleted.
        /// </summary>
        public List<PairInfo> SyncPairs
        {
            get { return pairs; }
        }

        public bool AutoSyncEnabled
        {
            set
            {
                autoSync = value;
                // Every provider in providerList must be a ContactProvider, or this cast
                // throws InvalidCastException.
                foreach (SyncProvider provider in providerList)
                {
                    ContactProvider contactProvider = (ContactProvider)provider;
                    contactProvider.AutoSyncEnabled = this.autoSync;
                }
            }
            get { return autoSync; }
        }

        public bool HadErrors
        {
            // Reset to false at the start of every sync. A run that fails before Synchronize, for
            // example on an unknown pid or an unavailable provider, still reads false here.
            get { return this.hadErrors; }
        }

        public virtual List<SkipItemInfo> SkippedItems
        {
            // Returns the live list, not a copy. The next sync or a server Initial status clears
            // it, and server reports append to it.
            get { return skippedItems; }
        }

        public List<SkipItemInfo> SkippedFailedItems
        {
            get
            {
                // Builds a new list on every read, keeping only entries with a non-zero ErrorCode.
                // For example, items with codes 0, 5 and 0 give a one-item list.
                List<SkipItemInfo> failedItems = new List<SkipItemInfo>();
                foreach (SkipItemInfo sii in this.SkippedItems)
                {
                    if (sii.ErrorCode != 0)
                    {
                        failedItems.Add(sii);
                    }
                }
                return failedItems;
            }
        }

        /// <summary>
        /// Provider list only will be changed when there are new pairs created or deletion.
        /// </summary>
        public List<SyncProvider> ProviderList
        {
            // Returns the live list. Callers see it emptied at every sync start and by EditPair,
            // both through UpdateSyncPairs.
            get { return providerList; }
        }

        #endregion

        #region Function

        /// <summary>
        /// Release the single instance.
        /// </summary>
        public static void DeleteInstance()
        {
            // Drops the reference only. The QUARARO server is not stopped, and the next Instance call
            // builds a new engine that attaches its handlers to the same static server again.
            syncEngine = null;
        }

        /// <summary>
        /// read table info into structure
        /// </summary>
        private void PairTableInit()
        {
            // Builds a new connection and adapter without opening or testing them, so a bad path
            // shows up only at the first query. Every query path calls this again after a failure,
            // so later calls start from a fresh connection.
            SqlCeConnection dbConn = new SqlCeConnection("Data Source=" + dataFilePath + dataFileName);
            tablemanager = new TableAdapterManager();

            PairTableTableAdapter pairtableadapter = new PairTableTableAdapter();
            pairtableadapter.Connection = dbConn;
            tablemanager.PairTableTableAdapter = pairtableadapter;
        }

        /// <summary>
        /// Update the pair information in memory.
        /// </summary>
        private void UpdatePairsInfo()
        {
            // Clears the cache first, so a failure partway through leaves only the rows read
            // before it. A row without a default action throws, which ends loading at that row,
            // and the rows after it stay missing until the next successful reload.
            pairs.Clear();

            try
            {
                Data.PairTableDataSet.PairTableDataTable pairtable;
                try
                {
                    // On failure the adapter is rebuilt and the exception is rethrown into the
                    // outer catch, which logs it and leaves pairs empty.
                    pairtable = tablemanager.PairTableTableAdapter.GetAllData();
                }
                catch (Exception ex)
                {
                    PairTableInit();
                    throw ex;
                }
                // An empty table is not an error; it simply leaves pairs empty.
                if (pairtable.Rows.Count > 0)
                {
                    PairInfo pair;
                    foreach (Data.PairTableDataSet.PairTableRow row in pairtable)
                    {
                        pair = new PairInfo();
                        pair.pairID = row.PID;
                        pair.localApp = row.LocalApp;
                        pair.device = row.Device;
                        // A null password column leaves the cached password at String.Empty, which
                        // GetProvider then passes to providers that take a password.
                        if (!row.IsPasswordNull())
                        {
                            pair.password = row.Password;
                        }
                        pair.syncType = row.SyncType;
                        // The sentinel time CreatePair writes for a pair that never synced is not
                        // copied, so lastSyncTime stays at its DateTime.MinValue default.
                        if (!row.LastSyncTimeL.Equals(new DateTime(1753, 1, 1)))
                        {
                            pair.lastSyncTime = row.LastSyncTimeL;
                        }
                        // Every row is expected to carry a default action. CreatePair writes
                        // "None" and EditPair turns empty input into "None", so only rows written
                        // some other way fail here.
                        if (row.IsDefaultActionNull() || string.IsNullOrEmpty(row.DefaultAction))
                        {
                            throw new Exception("Impossible: " + "Table default action = null or empty.");
                        }
                        else
                        {
                            pair.defaultAction = row.DefaultAction;
                        }
                        pairs.Add(pair);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Update the information of sync pairs.
        /// </summary>
        private void UpdateSyncPairs()
        {
            // Clearing the provider lists makes GetProvider build new provider objects on the next
            // run, with values from the reloaded rows. The pair cache itself is then reloaded from
            // the table.
            providerList.Clear();
            providerPairs.Clear();
            UpdatePairsInfo();
        }

        #endregion

        #region External API
        /// <summary>
        /// Create a pair by the "string" type input arguments.
        /// </summary>
        /// <param name="localApp"></param>
        /// <param name="device"></param>
        /// <param name="password"></param>
        /// <param name="syncType"></param>
        /// <returns></returns>
        public string CreatePair(string localApp, string device, string password, string syncType)
        {
            // A pair with the same localApp, device and syncType returns the first existing row's
            // id instead of inserting, so repeated calls create only one row. A failed lookup
            // returns String.Empty without attempting the insert.
            Data.PairTableDataSet.PairTableDataTable pairtable;
            try
            {
                try
                {
                    pairtable = tablemanager.PairTableTableAdapter.GetData(localApp, device, syncType);
                }
                catch (Exception ex)
                {
                    PairTableInit();
                    throw ex;
                }
                if (pairtable.Rows.Count > 0)
                {
                    Data.PairTableDataSet.PairTableRow exist_row = (Data.PairTableDataSet.PairTableRow)pairtable.Rows[0];
                    // An existing row is returned as is; the password passed in is not compared or
                    // stored in this case.
                    return exist_row.PID;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Input parameter is wrong in GetData, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                return String.Empty;
            }

            string pid;
            DateTime defaultTime;

            try
            {
                // generate new pair id
                pid = Guid.NewGuid().ToString();
                // initialized the last sync time as invalid datetime, so the first sync will be fast sync.
                defaultTime = new DateTime(1753, 1, 1);
                // insert pair record to table
                tablemanager.PairTableTableAdapter.Insert1(pid, localApp, device, password, syncType, defaultTime, defaultTime, "None", 0);
                // The cached PairInfo gets only the fields set below. Its defaultAction stays
                // empty and its lastSyncTime stays MinValue until UpdatePairsInfo reloads the row,
                // which SyncPairThread does at the start of every sync.
                PairInfo newpair = new PairInfo();
                newpair.pairID = pid;
                newpair.localApp = localApp;
                newpair.device = device;
                newpair.password = password;
                newpair.syncType = syncType;
                // The device string has the form "Device-Server:<id>". For example,
                // "Device-Server:abc" splits into ["Device-Server", "abc"], and the token after
                // the first non-empty word, "abc", is registered as the QUARARO partner.
                if (device.StartsWith("Device-Server:"))
                {
                    string[] separators = { ":" };
                    string[] words = device.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    string deviceId = String.Empty;

                    for (int i = 0; i < words.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(words[i]))
                        {
                            deviceId = words[i + 1];
                            break;
                        }
                    }
                    QUARAROServerInstance.AddPartner(deviceId);
                }
                pairs.Add(newpair);
                return pid;
            }
            catch (Exception ex)
            {
                // Insert and partner failures land here and return String.Empty, so callers can't
                // tell them apart from a failed lookup.
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in InsertData, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                return String.Empty;
            }
        }

        /// <summary>
        /// Edit the pair in case to save the sync setting.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="password"></param>
        /// <param name="defaultAction"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        public bool EditPair(string pid, string password, string defaultAction, ScheduleSync schedule)
        {
            // Empty input becomes "None", the value UpdatePairsInfo expects to find in every row.
            if (String.IsNullOrEmpty(defaultAction))
            {
                defaultAction = "None";
            }
            try
            {
                // Check if input argument is fine
                Data.PairTableDataSet.PairTableDataTable pairtable;
                try
                {
                    pairtable = tablemanager.PairTableTableAdapter.GetDataByPID(pid);
                }
                catch (Exception ex)
                {
                    PairTableInit();
                    throw ex;
                }
                // A pid with no row returns false before anything is written, and the cache is not
                // reloaded in this case.
                if (pairtable.Count <= 0)
                {
                    Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Cannot find the pair with input pid: " + pid);
                    return false;
                }
                Data.PairTableDataSet.PairTableRow pair = (Data.PairTableDataSet.PairTableRow)pairtable.Rows[0];
                // change relative information
                if (pair.Password != password)
                {
                    // Each column is written only when its value differs. The password update is
                    // addressed by the pair's device string rather than by its pid.
                    tablemanager.PairTableTableAdapter.UpdatePassword(pair.Device, password);
                }
                if (pair.DefaultAction != defaultAction)
                {
                    tablemanager.PairTableTableAdapter.UpdateDefaultAction(pid, defaultAction);
                }
                // The schedule is compared and stored as its integer value.
                if (pair.ScheduleSync != (int)schedule)
                {
                    tablemanager.PairTableTableAdapter.UpdateScheduleSync(pid, (int)schedule);
                }

                // Add the this app as QUARARO server, for QUARARO device sync
                if (pair.Device.StartsWith("Device-Server"))
                {
                    // Uses the same colon parsing as CreatePair, but matches the prefix without
                    // the colon. The partner becomes the server's active one, and the server's
                    // application type follows the pair's local app; any local app other than the
                    // two listed leaves the type unchanged.
                    string[] separators = { ":" };
                    string[] words = pair.Device.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    string deviceId = String.Empty;

                    for (int i = 0; i < words.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(words[i]))
                        {
                            deviceId = words[i + 1];
                            break;
                        }
                    }
                    QUARAROServerInstance.SetSyncingPartner(deviceId);

                    if (pair.LocalApp == "AlririoPIM")
                        QUARAROServerInstance.SetApplication(ApplicationType.AlririoPIM);
                    else if (pair.LocalApp == "Outlook")
                        QUARAROServerInstance.SetApplication(ApplicationType.Outlook);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in EditPair, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                // A failure returns false without reloading, so the cache keeps its old values.
                // Columns already updated before the failure stay updated in the table.
                return false;
            }
            // The reload also empties providerList and providerPairs, so the next sync builds
            // providers from the edited row.
            UpdateSyncPairs();
            return true;
        }

        /// <summary>
        /// Delete the corresponding pair to the pid.
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public bool DeletePair(string pid)
        {
            // The table row goes first; if that delete fails, nothing else changes and false is
            // returned. The cached pair must still exist while DeleteMetadataFiles runs, because
            // GetProvidersMetadataPath resolves the folders from pairs.
            try
            {
                tablemanager.PairTableTableAdapter.DeleteByPID(pid);
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in DeleteByPID, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                return false;
            }

            // First, delete the metadata files
            try
            {
                DeleteMetadataFiles(pid);
            }
            catch (Exception ex)
            {
                // A failed folder deletion is only logged; the pair is still removed from the
                // cache and the method still returns true.
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Fail to delete the metadata files, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
            }

            // Decreace the providers not used, and refresh pairs.
            foreach (PairInfo tmppair in pairs)
            {
                // The pair's providers are found through providerPairs by reference equality with
                // this cached PairInfo object.
                if (tmppair.pairID == pid)
                {
                    foreach (ProviderPair tmppro in providerPairs)
                    {
                        if (tmppro.pairInfo == tmppair)
                        {
                            providerList.Remove(tmppro.Local);
                            providerList.Remove(tmppro.Remote);
                            providerPairs.Remove(tmppro);
                        }
                    }
                    // The break right after removing from pairs ends the outer loop, so it never
                    // enumerates the list it just changed.
                    pairs.Remove(tmppair);
                    break;
                }
            }
            // The result is true even when no cached pair had this pid, because only the table
            // delete decides it.
            return true;
        }

        /// <summary>
        /// Delete the corresponding pair to the input parameters.
        /// </summary>
        /// <param name="localApp"></param>
        /// <param name="device"></param>
        /// <param name="syncType"></param>
        /// <returns></returns>
        public bool DeletePair(string localApp, string device, string syncType)
        {
            // dPID receives the id of the cached pair matching all three strings. It stays empty
            // when nothing matched, and then no metadata deletion is attempted.
            string dPID = String.Empty;
            try
            {
                tablemanager.PairTableTableAdapter.Delete1(localApp, device, syncType);
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in Delete1, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                // Returns false only when the table delete throws; an unmatched triple still
                // counts as success.
                return false;
            }
            // Decreace the providers not used, and refresh pairs.
            foreach (PairInfo tmppair in pairs)
            {
                if (tmppair.localApp == localApp && tmppair.device == device && tmppair.syncType == syncType)
                {
                    dPID = tmppair.pairID;
                    foreach (ProviderPair tmppro in providerPairs)
                    {
                        if (tmppro.pairInfo == tmppair)
                        {
                            providerList.Remove(tmppro.Local);
                            providerList.Remove(tmppro.Remote);
                            providerPairs.Remove(tmppro);
                        }
                    }
                    pairs.Remove(tmppair);
                    // As in the pid overload, the break keeps the loop from enumerating pairs
                    // after it changed.
                    break;
                }
            }
            if (!String.IsNullOrEmpty(dPID))
            {
                // First, delete the metadata files
                try
                {
                    DeleteMetadataFiles(dPID);
                }
                catch (Exception ex)
                {
                    Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Fail to delete the metadata files, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                }
            }
            return true;
        }

        /// <summary>
        /// Delete all the pairs about the input device.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool DeleteDevice(string device)
        {
            // Deletes every row for the device in one table call; the cache and the metadata
            // folders are then cleaned pair by pair.
            try
            {
                tablemanager.PairTableTableAdapter.DeleteDevice(device);
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in DeleteDevice, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                return false;
            }
            // Matching pairs are collected and removed after the loop, because removing from pairs
            // while enumerating it would throw. Their metadata folders are deleted inside the
            // loop, while each pair is still cached, as GetProvidersMetadataPath requires.
            List<PairInfo> templist = new List<PairInfo>();
            // Decreace the providers not used, and refresh pairs.
            foreach (PairInfo tmppair in pairs)
            {
                if (tmppair.device == device)
                {
                    foreach (ProviderPair tmppro in providerPairs)
                    {
                        if (tmppro.pairInfo == tmppair)
                        {
                            providerList.Remove(tmppro.Local);
                            providerList.Remove(tmppro.Remote);
                            providerPairs.Remove(tmppro);
                        }
                    }

                    // First, delete the metadata files
                    try
                    {
                        DeleteMetadataFiles(tmppair.pairID);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Fail to delete the metadata files, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                    }

                    templist.Add(tmppair);
                }
            }
            foreach (PairInfo tmppair in templist)
            {
                pairs.Remove(tmppair);
            }
            templist.Clear();

            // Remove partner for QUARARO device sync
            if (device.StartsWith("Device-Server"))
            {
                // Only a "Device-Server" device has a QUARARO partner. Its id is the token after
                // the first colon, as in CreatePair, and the partner is removed only after the
                // pairs are gone from the cache.
                string[] separators = { ":" };
                string[] words = device.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                string deviceId = String.Empty;

                for (int i = 0; i < words.Length; i++)
                {
                    if (!String.IsNullOrEmpty(words[i]))
                    {
                        deviceId = words[i + 1];
                        break;
                    }
                }

                QUARAROServerInstance.DeletePartner(deviceId);
            }
            // Returns true once the table delete has succeeded; metadata failures are only logged.
            return true;
        }

        /// <summary>
        /// Delete all the pair of the input type.
        /// </summary>
        /// <param name="localApp"></param>
        /// <returns></returns>
        public bool DeleteApp(string localApp)
        {
            // Works like DeleteDevice but matches the local application instead of the device, and
            // has no QUARARO partner to remove.
            try
            {
                tablemanager.PairTableTableAdapter.DeleteApp(localApp);
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in DeleteApp, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                return false;
            }
            List<PairInfo> templist = new List<PairInfo>();
            // Decreace the providers not used, and refresh pairs.
            foreach (PairInfo tmppair in pairs)
            {
                // Exact, case-sensitive comparison, so the cache is cleaned only for the same
                // spelling of localApp that was passed to the table delete.
                if (tmppair.localApp == localApp)
                {
                    foreach (ProviderPair tmppro in providerPairs)
                    {
                        if (tmppro.pairInfo == tmppair)
                        {
                            providerList.Remove(tmppro.Local);
                            providerList.Remove(tmppro.Remote);
                            providerPairs.Remove(tmppro);
                        }
                    }

                    // First, delete the metadata files
                    try
                    {
                        DeleteMetadataFiles(tmppair.pairID);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Fail to delete the metadata files, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                    }

                    templist.Add(tmppair);
                }
            }
            foreach (PairInfo tmppair in templist)
            {
                pairs.Remove(tmppair);
            }
            templist.Clear();
            return true;
        }

        /// <summary>
        /// Search pair information according the input parameters.
        /// </summary>
        /// <param name="localApp"></param>
        /// <param name="device"></param>
        /// <param name="syncType"></param>
        /// <returns></returns>
        public string SearchPair(string localApp, string device, string syncType)
        {
            // Read-only form of CreatePair's lookup. It returns the first row's id for the triple,
            // or String.Empty when there is no row or the query fails.
            Data.PairTableDataSet.PairTableDataTable pairtable;
            try
            {
                try
                {
                    pairtable = tablemanager.PairTableTableAdapter.GetData(localApp, device, syncType);
                }
                catch (Exception ex)
                {
                    PairTableInit();
                    throw ex;
                }
                if (pairtable.Rows.Count > 0)
                {
                    Data.PairTableDataSet.PairTableRow row = (Data.PairTableDataSet.PairTableRow)pairtable.Rows[0];
                    return row.PID;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in SearchPair, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
            }
            return String.Empty;
        }

        /// <summary>
        /// Check the latest sync time of one specific pair.
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public DateTime GetLastSyncTime(string pid)
        {
            // Returns the stored LastSyncTimeL column as is. A pair that never synced therefore
            // returns the sentinel CreatePair wrote, not DateTime.MinValue; DateTime.MinValue here
            // means no such pid or a failed query.
            try
            {
                Data.PairTableDataSet.PairTableDataTable pairtable;
                try
                {
                    pairtable = tablemanager.PairTableTableAdapter.GetDataByPID(pid);
                }
                catch (Exception ex)
                {
                    PairTableInit();
                    throw ex;
                }
                if (pairtable.Rows.Count > 0)
                {
                    Data.PairTableDataSet.PairTableRow pair = (Data.PairTableDataSet.PairTableRow)pairtable.Rows[0];
                    return pair.LastSyncTimeL;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in GetDataByPID, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                return DateTime.MinValue;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Overloading function to check the latest sync time of one specific pair by input pair information.
        /// </summary>
        /// <param name="localApp"></param>
        /// <param name="device"></param>
        /// <param name="syncType"></param>
        /// <returns></returns>
        public DateTime GetLastSyncTime(string localApp, string device, string syncType)
        {
            // Same as the pid overload, except that the row is found by localApp, device and
            // syncType and the first match is used.
            try
            {
                Data.PairTableDataSet.PairTableDataTable pairtable;
                try
                {
                    pairtable = tablemanager.PairTableTableAdapter.GetData(localApp, device, syncType);
                }
                catch (Exception ex)
                {
                    PairTableInit();
                    throw ex;
                }
                if (pairtable.Rows.Count > 0)
                {
                    Data.PairTableDataSet.PairTableRow pair = (Data.PairTableDataSet.PairTableRow)pairtable.Rows[0];
                    return pair.LastSyncTimeL;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in GetData, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                return DateTime.MinValue;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// To Sync, skipping conflicted items and storing them for resolving later.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="slow"></param>
        /// <param name="conflictList"></param>
        /// <returns></returns>
        public bool SyncPair(string pid, bool slow, ref List<ConflictDetectedEventArgs> conflictList)
        {
            // For this run only the skip handler sees conflicts. The handlers the caller attached
            // are put back after it.
            this.skipConflictThenResolveLater = true;
            // Conflicts recorded by an earlier run are dropped. With skipConflictResolutions null,
            // every conflict in this run is skipped and recorded, and none is resolved.
            this.skipConflictItems.Clear();
            this.skipConflictResolutions = null;
            ConflictDetectedEventHandler callerHandlers = ConflictDetected;
            ConflictDetected = new ConflictDetectedEventHandler(this.skipConflictThenResolveLater_ConflictDetected);
            // cleanup is false, so when conflicts were recorded SyncPairThread leaves the remote
            // command managers open after the run.
            bool ret = SyncPair(pid, slow, false);
            ConflictDetected = callerHandlers;
            // Recorded conflicts are appended, so the caller's list keeps whatever it already
            // held.
            conflictList.AddRange(this.skipConflictItems);
            this.skipConflictThenResolveLater = false;
            return ret;
        }

        /// <summary>
        /// To Sync, resolving conflicted items by the given resolutions and skipping the others.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="slow"></param>
        /// <param name="conflictResolutionList"></param>
        /// <returns></returns>
        public bool SyncPair(string pid, bool slow, List<ConflictResolutionSave> conflictResolutionList)
        {
            // The handler looks each conflict up in conflictResolutionList by LocalId and RemoteId
            // and applies the saved action. Conflicts not in the list are skipped and recorded,
            // but those records are not returned to the caller.
            this.skipConflictThenResolveLater = true;
            this.skipConflictItems.Clear();
            this.skipConflictResolutions = conflictResolutionList;
            // The caller's handlers are saved, and the skip handler becomes the only subscriber
            // for this run. They are put back after the inner SyncPair returns normally.
            ConflictDetectedEventHandler callerHandlers = ConflictDetected;
            ConflictDetected = new ConflictDetectedEventHandler(this.skipConflictThenResolveLater_ConflictDetected);
            // cleanup is true, so the remote command managers are released after a successful
            // Synchronize.
            bool ret = SyncPair(pid, slow, true);
            ConflictDetected = callerHandlers;
            this.skipConflictThenResolveLater = false;
            this.skipConflictResolutions = null;
            return ret;
        }

        /// <summary>
        /// To Sync, skipping conflicted items and letting the remote device resolve them.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="slow"></param>
        /// <param name="conflictList"></param>
        /// <param name="conflictResolutionList"></param>
        /// <returns></returns>
        public bool SyncPair(string pid, bool slow, ref List<ConflictDetectedEventArgs> conflictList, ref List<ConflictResolutionSave> conflictResolutionList)
        {
            // In this mode SyncPairThread keeps the orchestrator providers and syncingProviderPair
            // after the sync, so QUARAROConflictReport can reach the device. They are cleared here
            // once the report is done.
            this.skipConflictThenResolveRemote = true;
            // Runs like the first overload, then sends the recorded conflicts to the device
            // through QUARAROConflictReport.
            this.skipConflictItems.Clear();
            this.skipConflictResolutions = null;
            ConflictDetectedEventHandler callerHandlers = ConflictDetected;
            ConflictDetected = new ConflictDetectedEventHandler(this.skipConflictThenResolveLater_ConflictDetected);
            bool ret = SyncPair(pid, slow, false);
            ConflictDetected = callerHandlers;
            conflictList.AddRange(this.skipConflictItems);
            // The report is sent only after a successful sync. The device's answers are appended
            // to conflictResolutionList, and ret becomes the report's own result.
            if (ret)
            {
                ret = QUARAROConflictReport(conflictList, ref conflictResolutionList);
            }
            syncOrchestrator.LocalProvider = null;
            syncOrchestrator.RemoteProvider = null;
            syncingProviderPair = null;
            this.skipConflictThenResolveRemote = false;
            return ret;
        }

        /// <summary>
        /// To Sync pair by the input pair id, "slow" indicate to "force slow sync".
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="slow"></param>
        /// <returns></returns>
        public bool SyncPair(string pid, bool slow)
        {
            // Plain sync with cleanup on; the conflict handlers the caller attached stay in place.
            return SyncPair(pid, slow, true);
        }

        /// <summary>
        /// To Sync pair by the input pair id, "cleanup" indicate to clean up the remote command manager after sync.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="slow"></param>
        /// <param name="cleanup"></param>
        /// <returns></returns>
        public bool SyncPair(string pid, bool slow, bool cleanup)
        {
            // A worker that is running or waiting is aborted. The state flags exclude threads that
            // have ended, are ending or were never started. Because the caller then waits on
            // syncThreadDone, this method is synchronous even though the work runs on another
            // thread.
            if (syncThread != null
                && (syncThread.ThreadState & ThreadState.Aborted) == 0
                && (syncThread.ThreadState & ThreadState.AbortRequested) == 0
                && (syncThread.ThreadState & ThreadState.Stopped) == 0
                && (syncThread.ThreadState & ThreadState.StopRequested) == 0
                && (syncThread.ThreadState & ThreadState.Unstarted) == 0
                )
            {
                syncThread.Abort();
            }
            // The previous thread, aborted here or still ending a cancel, is let end first, so
            // that the result and the signal it still gives are not taken for this run's.
            if (syncThread != null && syncThread.IsAlive)
            {
                syncThread.Join();
            }

            // The previous run's results are cleared, so a run that signals without writing them
            // reads as false with no exception.
            syncThreadReturn = false;
            syncThreadExcep = null;

            cancelling = false;

            // The worker is a background thread, so it doesn't keep the process alive, and it is
            // given a single-threaded apartment before it starts.
            syncThread = new Thread(this.SyncPairThread);
            syncThread.IsBackground = true;
            // If the apartment state can't be set, the method returns false without running
            // anything. syncThread is cleared so the next call doesn't treat it as a live worker.
            if (!syncThread.TrySetApartmentState(ApartmentState.STA))
            {
                syncThread = null;
                return false;
            }

            // The reset before Start keeps any signal left over from an earlier worker from
            // satisfying this wait. WaitOne has no timeout, so the caller blocks until
            // SyncPairThread sets the event.
            syncThreadDone.Reset();
            syncThread.Start(new SyncThreadParameters(pid, slow, cleanup));
            syncThreadDone.WaitOne();
            // The event is manual-reset and would stay signalled, so it is reset again for the
            // next run.
            syncThreadDone.Reset();

            // A worker exception is rethrown on the caller's thread, after the worker has already
            // released its providers.
            if (syncThreadExcep != null)
            {
                // Resolve the "aborting" problem
                if ((syncThreadExcep is Microsoft.Synchronization.SyncAbortedException)
                    || (syncThreadExcep is System.Threading.ThreadAbortException))
                {
                    // Aborts and cancels are reported to ErrorReport with code 14 and then surface
                    // as SyncCancelledException, so callers catch one type for both. With no
                    // ErrorReport subscriber, SyncEngine_ErrorReport throws here and that
                    // exception leaves instead.
                    this.SyncEngine_ErrorReport(this, 14, syncThreadExcep);
                    syncThreadExcep = new SyncCancelledException();
                }
                cancelling = false;
                throw syncThreadExcep;
            }

            return syncThreadReturn;
        }

        private void SyncPairThread(object p)
        {
            try
            {
                // Runs on the worker. It resets per-run state, reloads pairs and builds providers,
                // prepares both providers and the orchestrator, synchronizes, then tears down and
                // stores the result. SyncPair waits on syncThreadDone without a timeout, so any
                // new exit path must set it.
                this.AsQUARAROServer = false;
                this.hadErrors = false;
                // The reload drops every cached provider, so GetProviderPair below builds new ones
                // for this pair from the current table row.
                UpdateSyncPairs();
                this.skippedItems.Clear();

                string pid = ((SyncThreadParameters)p).Pid;
                bool cleanup = ((SyncThreadParameters)p).Cleanup;
                // For a "Device-Server" pair this call has already triggered the remote sync
                // through QUARAROServerTriggerRemote and returns null.
                ProviderPair pp = GetProviderPair(pid);
                if (pp == null)
                {
                    // GetProviderPair returns null for a "Device-Server" pair after it triggers
                    // the remote sync and sets AsQUARAROServer. That case counts as success, because
                    // the QUARARO server events do the rest of the work.
                    if (this.AsQUARAROServer)
                    {
                        Log.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, MethodBase.GetCurrentMethod().Name + ", As QUARARO server now, just only need to deal with events from QUARARO server.");
                        syncThreadReturn = true;
                    }
                    else
                    {
                        Log.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Cannot find the input pid: " + pid);
                        // Also reached when the pid exists in the table but is missing from pairs,
                        // for example because UpdatePairsInfo stopped early on a row without a
                        // default action.
                        syncThreadReturn = false;
                    }
                    syncThreadDone.Set();
                    return;
                }

                // Both providers must report available. Otherwise the run ends with false and no
                // exception, before any handler is registered.
                if (!((GenericSyncProvider)pp.Local).IsProviderAvailable || !((GenericSyncProvider)pp.Remote).IsProviderAvailable)
                {
                    Log.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, MethodBase.GetCurrentMethod().Name + ", The providers of the input pid(" + pid + ") are not available!");
                    syncThreadReturn = false;
                    syncThreadDone.Set();
                    return;
                }

                // MetaData Check
                Exception excep = null;
                // Both checks run even if the first fails, because the second call is a statement
                // of its own rather than a short-circuit. They share excep, so whichever check
                // assigns it last decides what ErrorReport gets.
                bool ischeck = !((GenericSyncProvider)pp.Local).MetaDataCheck(ref excep);
                ischeck = ischeck | !((GenericSyncProvider)pp.Remote).MetaDataCheck(ref excep);
                if (ischeck)
                {
                    // On this path only the remote side's command manager is released. The error
                    // is then reported with code 1, and the run ends as a SyncCancelledException.
                    if (pp.Remote is IRemotePIMProvider)
                    {
                        IRemotePIMProvider pimProvider = pp.Remote as IRemotePIMProvider;
                        pimProvider.CleanUpRemoteCommandManager(false);
                    }
                    this.SyncEngine_ErrorReport(this, 1, excep);
                    // Goes to the outer catch. syncingProviderPair is still null at this point, so
                    // that catch backs up no metadata.
                    throw new SyncCancelledException();
                }

                // From here on, a failure outside the inner try reaches the outer catch, which
                // backs up metadata and clears these three fields.
                syncingProviderPair = pp;
                syncOrchestrator.LocalProvider = pp.Local;
                syncOrchestrator.RemoteProvider = pp.Remote;

                // Youtube pairs use the Download direction for this run only; the success and
                // failure paths below both set Upload again.
                if (pp.pairInfo.syncType == "Youtube")
                {
                    syncOrchestrator.Direction = SyncDirectionOrder.Download;
                }

                // Only the resolution overload of SyncPair sets skipConflictResolutions, so only
                // its runs turn on IsConflictHandling.
                if (skipConflictResolutions != null)
                {
                    ((GenericSyncProvider)pp.Local).IsConflictHandling = true;
                    ((GenericSyncProvider)pp.Remote).IsConflictHandling = true;
                }

                // Register events
                ((GenericSyncProvider)pp.Local).SetSyncOrchestrator(syncOrchestrator);
                ((GenericSyncProvider)pp.Local).ConflictDetected += new EventHandler<ConflictDetectedEventArgs>(SyncEngine_ConflictDetected);
                ((GenericSyncProvider)pp.Local).ChangeDetected += new EventHandler<ChangeDetectedEventArgs>(provider_ChangeDetected);
                ((GenericSyncProvider)pp.Local).DestinationCallbacks.ItemConflicting += new EventHandler<ItemConflictingEventArgs>(DestinationCallbacks_ItemConflicting);
                ((GenericSyncProvider)pp.Local).DestinationCallbacks.ProgressChanged += new EventHandler<SyncStagedProgressEventArgs>(DestinationCallbacks_ProgressChanged);
                ((GenericSyncProvider)pp.Local).ErrorReport += new GenericSyncProvider.ErrorReportHandler(SyncEngine_ErrorReport);
                ((GenericSyncProvider)pp.Local).UpdateLocalProgressReport += new GenericSyncProvider.UpdateLocalProgressReportHandler(SyncEngine_UpdateLocalProgressReport);
                ((GenericSyncProvider)pp.Local).Configuration.ConflictResolutionPolicy = ConflictResolutionPolicy.ApplicationDefined;
                ((GenericSyncProvider)pp.Local).AutoSyncEnabled = autoSync;
                ((GenericSyncProvider)pp.Remote).SetSyncOrchestrator(syncOrchestrator);
                ((GenericSyncProvider)pp.Remote).ConflictDetected += new EventHandler<ConflictDetectedEventArgs>(SyncEngine_ConflictDetected);
                ((GenericSyncProvider)pp.Remote).ChangeDetected += new EventHandler<ChangeDetectedEventArgs>(provider_ChangeDetected);
                ((GenericSyncProvider)pp.Remote).DestinationCallbacks.ItemConflicting += new EventHandler<ItemConflictingEventArgs>(DestinationCallbacks_ItemConflicting);
                ((GenericSyncProvider)pp.Remote).DestinationCallbacks.ProgressChanged += new EventHandler<SyncStagedProgressEventArgs>(DestinationCallbacks_ProgressChanged);
                ((GenericSyncProvider)pp.Remote).ErrorReport += new GenericSyncProvider.ErrorReportHandler(this.SyncEngine_ErrorReport);
                ((GenericSyncProvider)pp.Remote).UpdateLocalProgressReport += new GenericSyncProvider.UpdateLocalProgressReportHandler(SyncEngine_UpdateLocalProgressReport);
                ((GenericSyncProvider)pp.Remote).Configuration.ConflictResolutionPolicy = ConflictResolutionPolicy.ApplicationDefined;
                ((GenericSyncProvider)pp.Remote).AutoSyncEnabled = autoSync;
                ((GenericSyncProvider)pp.Local).EnableAutoMerge = true;
                ((GenericSyncProvider)pp.Local).EnableAutoRemoveDuplicated = true;
                // Google contacts and calendar remotes report in batches of up to 100, and
                // batch-capable remote PIM providers in one batch of unlimited size. Their
                // progress then arrives through SyncEngine_BatchSyncProgressChanged.
                if (pp.Remote is GoogleContactsProvider || pp.Remote is GoogleCalendarProvider)
                {
                    ((GenericSyncProvider)pp.Remote).BatchSyncProgressChanged += new GenericSyncProvider.BatchSyncProgressReportHandler(this.SyncEngine_BatchSyncProgressChanged);
                    ((GenericSyncProvider)pp.Remote).MaxBatchSyncSize = 100;
                }
                else if (pp.Remote is IRemotePIMProvider && (pp.Remote as IRemotePIMProvider).IsSupportBatch())
                {
                    ((GenericSyncProvider)pp.Remote).BatchSyncProgressChanged += new GenericSyncProvider.BatchSyncProgressReportHandler(this.SyncEngine_BatchSyncProgressChanged);
                    ((GenericSyncProvider)pp.Remote).BatchSyncTimes = 1;
                    ((GenericSyncProvider)pp.Remote).MaxBatchSyncSize = Int32.MaxValue;
                }

                // Inner try: a failure from here through Synchronize is handled by the catch
                // below, which tears down and returns, not by the outer catch.
                try
                {
                    // The AlririoPIMCalendarProvider session is opened before Synchronize; both
                    // the success and the failure paths close it with SyncEnd.
                    if (pp.Local is AlririoPIMCalendarProvider)
                    {
                        (pp.Local as AlririoPIMCalendarProvider).SyncStart();
                    }
                    if (pp.Remote is AlririoPIMCalendarProvider)
                    {
                        (pp.Remote as AlririoPIMCalendarProvider).SyncStart();
                    }

                    // Checked once, right before Synchronize. A cancel that arrives during
                    // Synchronize is handled by CancelSync itself.
                    if (cancelling)
                    {
                        // Lands in the catch below, which tears down and stores the exception.
                        // SyncPair then reports code 14 and throws SyncCancelledException.
                        throw new SyncAbortedException("The sync is cancelled");
                    }
                    // Runs the whole session on this worker thread, and the conflict, progress and
                    // error handlers registered above run during it.
                    syncOrchestrator.Synchronize();

                    ((GenericSyncProvider)pp.Local).ConflictDetected -= new EventHandler<ConflictDetectedEventArgs>(SyncEngine_ConflictDetected);
                    ((GenericSyncProvider)pp.Remote).ConflictDetected -= new EventHandler<ConflictDetectedEventArgs>(SyncEngine_ConflictDetected);
                    ((GenericSyncProvider)pp.Local).ChangeDetected -= new EventHandler<ChangeDetectedEventArgs>(provider_ChangeDetected);
                    ((GenericSyncProvider)pp.Local).DestinationCallbacks.ItemConflicting -= new EventHandler<ItemConflictingEventArgs>(DestinationCallbacks_ItemConflicting);
                    ((GenericSyncProvider)pp.Remote).ChangeDetected -= new EventHandler<ChangeDetectedEventArgs>(provider_ChangeDetected);
                    ((GenericSyncProvider)pp.Remote).DestinationCallbacks.ItemConflicting -= new EventHandler<ItemConflictingEventArgs>(DestinationCallbacks_ItemConflicting);
                    ((GenericSyncProvider)pp.Local).ErrorReport -= new GenericSyncProvider.ErrorReportHandler(SyncEngine_ErrorReport);
                    ((GenericSyncProvider)pp.Remote).ErrorReport -= new GenericSyncProvider.ErrorReportHandler(SyncEngine_ErrorReport);
                    ((GenericSyncProvider)pp.Local).UpdateLocalProgressReport -= new GenericSyncProvider.UpdateLocalProgressReportHandler(SyncEngine_UpdateLocalProgressReport);
                    ((GenericSyncProvider)pp.Remote).UpdateLocalProgressReport -= new GenericSyncProvider.UpdateLocalProgressReportHandler(SyncEngine_UpdateLocalProgressReport);

                    // Handlers are detached only after a normal return; an exception goes to the
                    // catch, which detaches the same set.
                    if (pp.Remote is GoogleContactsProvider)
                    {
                        ((GenericSyncProvider)pp.Remote).BatchSyncProgressChanged -= new GenericSyncProvider.BatchSyncProgressReportHandler(SyncEngine_BatchSyncProgressChanged);
                    }
                }
                catch (Exception ex)
                {
                    this.hadErrors = true;

                    // Upload is restored first, so a failed Youtube run doesn't leave the next
                    // pair in the Download direction.
                    if (this.syncOrchestrator.Direction != SyncDirectionOrder.Upload)
                    {
                        this.syncOrchestrator.Direction = SyncDirectionOrder.Upload;
                    }

                    ((GenericSyncProvider)pp.Local).ConflictDetected -= new EventHandler<ConflictDetectedEventArgs>(SyncEngine_ConflictDetected);
                    ((GenericSyncProvider)pp.Remote).ConflictDetected -= new EventHandler<ConflictDetectedEventArgs>(SyncEngine_ConflictDetected);
                    ((GenericSyncProvider)pp.Local).ChangeDetected -= new EventHandler<ChangeDetectedEventArgs>(provider_ChangeDetected);
                    ((GenericSyncProvider)pp.Local).DestinationCallbacks.ItemConflicting -= new EventHandler<ItemConflictingEventArgs>(DestinationCallbacks_ItemConflicting);
                    ((GenericSyncProvider)pp.Remote).ChangeDetected -= new EventHandler<ChangeDetectedEventArgs>(provider_ChangeDetected);
                    ((GenericSyncProvider)pp.Remote).DestinationCallbacks.ItemConflicting -= new EventHandler<ItemConflictingEventArgs>(DestinationCallbacks_ItemConflicting);
                    ((GenericSyncProvider)pp.Local).ErrorReport -= new GenericSyncProvider.ErrorReportHandler(SyncEngine_ErrorReport);
                    ((GenericSyncProvider)pp.Remote).ErrorReport -= new GenericSyncProvider.ErrorReportHandler(SyncEngine_ErrorReport);
                    ((GenericSyncProvider)pp.Local).UpdateLocalProgressReport -= new GenericSyncProvider.UpdateLocalProgressReportHandler(SyncEngine_UpdateLocalProgressReport);
                    ((GenericSyncProvider)pp.Remote).UpdateLocalProgressReport -= new GenericSyncProvider.UpdateLocalProgressReportHandler(SyncEngine_UpdateLocalProgressReport);

                    if (pp.Remote is GoogleContactsProvider)
                    {
                        ((GenericSyncProvider)pp.Remote).BatchSyncProgressChanged -= new GenericSyncProvider.BatchSyncProgressReportHandler(SyncEngine_BatchSyncProgressChanged);
                    }

                    // Command managers are released without truncating the log, and failures here
                    // are ignored so that cleanup of the other side and of the providers still
                    // runs.
                    bool truncateCommandLog = false;
                    if ((pp.Local as IRemotePIMProvider) != null)
                    {
                        IRemotePIMProvider pimProvider = pp.Local as IRemotePIMProvider;
                        try
                        {
                            pimProvider.CleanUpRemoteCommandManager(truncateCommandLog);
                        }
                        catch
                        {
                        }
                    }
                    if ((pp.Remote as IRemotePIMProvider) != null)
                    {
                        IRemotePIMProvider pimProvider = pp.Remote as IRemotePIMProvider;
                        try
                        {
                            pimProvider.CleanUpRemoteCommandManager(truncateCommandLog);
                        }
                        catch
                        {
                        }
                    }

                    // Local teardown depends on the provider type: the calendar session is closed,
                    // picture temp files are removed, or the Outlook providers are disposed. Other
                    // types need nothing.
                    if (pp.Local is AlririoPIMCalendarProvider)
                    {
                        (pp.Local as AlririoPIMCalendarProvider).SyncEnd();
                    }
                    else if (pp.Local is GoogleContactsProvider)
                    {
                        (pp.Local as GoogleContactsProvider).ClearPicTempFiles();
                    }
                    else if (pp.Local is OutlookContactProvider)
                    {
                        (pp.Local as OutlookContactProvider).Dispose();
                    }
                    else if (pp.Local is OutlookCalendarProvider)
                    {
                        (pp.Local as OutlookCalendarProvider).Dispose();
                    }

                    if (pp.Remote is AlririoPIMCalendarProvider)
                    {
                        (pp.Remote as AlririoPIMCalendarProvider).SyncEnd();
                    }
                    else if (pp.Remote is GoogleContactsProvider)
                    {
                        (pp.Remote as GoogleContactsProvider).ClearPicTempFiles();
                    }
                    // Metadata is backed up only when neither provider reports a database error.
                    if (!((GenericSyncProvider)pp.Local).DataBaseError && !((GenericSyncProvider)pp.Remote).DataBaseError)
                    {
                        ((GenericSyncProvider)pp.Local).MetaDataBk();
                        ((GenericSyncProvider)pp.Remote).MetaDataBk();
                    }
                    syncOrchestrator.LocalProvider = null;
                    syncOrchestrator.RemoteProvider = null;
                    syncingProviderPair = null;
                    // The exception is stored for SyncPair to rethrow. syncThreadReturn stays
                    // false from the reset SyncPair did before the start.
                    syncThreadExcep = ex;
                    syncThreadDone.Set();
                    return;
                }

                if (this.syncOrchestrator.Direction != SyncDirectionOrder.Upload)
                {
                    this.syncOrchestrator.Direction = SyncDirectionOrder.Upload;
                }

                // Skipped items from both providers are kept in skippedItems. For a non-Android
                // remote PIM provider, only those with a non-zero ErrorCode are sent back to the
                // device. A failed report is logged and doesn't fail the run.
                if (((GenericSyncProvider)pp.Local).SkippedItems.Count > 0 || ((GenericSyncProvider)pp.Remote).SkippedItems.Count > 0)
                {
                    this.skippedItems.AddRange(((GenericSyncProvider)pp.Local).SkippedItems);
                    this.skippedItems.AddRange(((GenericSyncProvider)pp.Remote).SkippedItems);

                    try
                    {
                        if (syncingProviderPair.Remote is RemotePIMProvider.IRemotePIMProvider 
                            && !syncingProviderPair.pairInfo.device.StartsWith("Android"))
                        {
                            List<SkipItemInfo> skippedFailedItems = SkippedFailedItems;
                            List<QUARARO.SkippedItem> skippedItems = new List<QUARARO.SkippedItem>();
                            for (int i = 0; i < skippedFailedItems.Count; ++i)
                            {
                                SkipItemInfo sii = skippedFailedItems[i];
                                QUARARO.SkippedItem ski = new QUARARO.SkippedItem(sii.URI, sii.Info, sii.ErrorCode);
                                skippedItems.Add(ski);
                            }
                            (syncingProviderPair.Remote as IRemotePIMProvider).SkippedItemsReport(skippedItems);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR,
                            System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Fail to SkippedItemsReport, " + "Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + ((ex.InnerException != null) ? ex.InnerException.StackTrace : "NONE")
                            );
                    }
                }

                // The remote command manager is kept open only when cleanup is false and conflicts
                // were recorded, so that QUARAROConflictReport can still talk to the device after
                // this returns.
                if (cleanup || skipConflictItems.Count == 0)
                {
                    if (pp.Local is IRemotePIMProvider)
                    {
                        IRemotePIMProvider pimProvider = pp.Local as IRemotePIMProvider;
                        pimProvider.CleanUpRemoteCommandManager(false);
                    }
                    if (pp.Remote is IRemotePIMProvider)
                    {
                        IRemotePIMProvider pimProvider = pp.Remote as IRemotePIMProvider;
                        pimProvider.CleanUpRemoteCommandManager(false);
                    }
                }

                // Same provider teardown as on the failure path.
                if (pp.Local is AlririoPIMCalendarProvider)
                {
                    (pp.Local as AlririoPIMCalendarProvider).SyncEnd();
                }
                else if (pp.Local is GoogleContactsProvider)
                {
                    (pp.Local as GoogleContactsProvider).ClearPicTempFiles();
                }
                else if (pp.Local is OutlookContactProvider)
                {
                    (pp.Local as OutlookContactProvider).Dispose();
                }
                else if (pp.Local is OutlookCalendarProvider)
                {
                    (pp.Local as OutlookCalendarProvider).Dispose();
                }

                if (pp.Remote is AlririoPIMCalendarProvider)
                {
                    (pp.Remote as AlririoPIMCalendarProvider).SyncEnd();
                }
                else if (pp.Remote is GoogleContactsProvider)
                {
                    (pp.Remote as GoogleContactsProvider).ClearPicTempFiles();
                }

                // Stores the current UTC time together with the remote provider's own last sync
                // time, writing the sentinel when the remote value is DateTime.MinValue. On the
                // next run GetProvider passes the row's LastSyncTimeD to Google providers.
                DateTime time = (((GenericSyncProvider)pp.Remote).LastSyncTime == DateTime.MinValue) ? new DateTime(1753, 1, 1) : ((GenericSyncProvider)pp.Remote).LastSyncTime;
                tablemanager.PairTableTableAdapter.UpdateLastSyncTime(pid, DateTime.Now.ToUniversalTime(), time);

                ((GenericSyncProvider)pp.Local).MetaDataBk();
                ((GenericSyncProvider)pp.Remote).MetaDataBk();

                // In remote-resolve mode the orchestrator keeps its providers and
                // syncingProviderPair, because QUARAROConflictReport needs them. The 4-argument
                // SyncPair clears them afterwards.
                if (!skipConflictThenResolveRemote)
                {
                    syncOrchestrator.LocalProvider = null;
                    syncOrchestrator.RemoteProvider = null;
                    syncingProviderPair = null;
                }

                // Reloads pairs so that the cached lastSyncTime matches the table. The reload
                // doesn't touch providerList or providerPairs.
                UpdatePairsInfo();

                // Written before the final Set below, so SyncPair reads true.
                syncThreadReturn = true;
            }
            catch (Exception ex)
            {
                // syncingProviderPair is set only after the availability and metadata checks, so
                // failures before that point skip both the backup and the clearing.
                if (syncingProviderPair != null)
                {
                    if (!((GenericSyncProvider)syncingProviderPair.Local).DataBaseError && !((GenericSyncProvider)syncingProviderPair.Remote).DataBaseError)
                    {
                        ((GenericSyncProvider)syncingProviderPair.Local).MetaDataBk();
                        ((GenericSyncProvider)syncingProviderPair.Remote).MetaDataBk();
                    }
                    syncOrchestrator.LocalProvider = null;
                    syncOrchestrator.RemoteProvider = null;
                    syncingProviderPair = null;
                }

                syncThreadReturn = false;
                syncThreadExcep = ex;
                syncThreadDone.Set();
                return;
            }

            syncThreadDone.Set();
        }

        public void CancelQUARAROService()
        {
            // Clears the server flag and stops the shared server; the engine's handlers stay
            // attached to it.
            this.AsQUARAROServer = false;
            QUARAROServerInstance.Stop();
        }

        public void CancelSync()
        {
            // SyncPair blocks its caller until the worker ends, so this method has to be called
            // from another thread. In server mode the server is stopped first, and the
            // orchestrator checks below still run.
            if (this.AsQUARAROServer)
            {
                this.CancelQUARAROService();
            }

            // The flag only takes effect if the worker hasn't reached Synchronize yet.
            this.cancelling = true;

            // While the orchestrator is in the DownloadingAndUploading or Canceling state, the
            // method returns with only the flag set.
            if (syncOrchestrator.State == SyncOrchestratorState.DownloadingAndUploading
                || syncOrchestrator.State == SyncOrchestratorState.Canceling
                )
            {
                return;
            }

            // Null providers mean no orchestrated run is active, because SyncPairThread clears
            // them when a run ends.
            if (syncOrchestrator.LocalProvider == null || syncOrchestrator.RemoteProvider == null)
            {
                return;
            }

            // The abort path is taken in three cases: the local provider runs in
            // CodePosition.Local; the remote one does and isn't a RemoteContactProvider or
            // RemoteCalendarProvider; or a Youtube or Picasa provider on either side runs in
            // CodePosition.Any. In every other case both providers are asked to cancel themselves.
            if (((GenericSyncProvider)syncOrchestrator.LocalProvider).RunInPosition == CodePosition.Local
                || (((GenericSyncProvider)syncOrchestrator.RemoteProvider).RunInPosition == CodePosition.Local
                && !(syncOrchestrator.RemoteProvider is RemoteContactProvider)
                && !(syncOrchestrator.RemoteProvider is RemoteCalendarProvider)
                )
                || ((syncOrchestrator.LocalProvider is YoutubeFileProvider || syncOrchestrator.LocalProvider is GooglePicasaProvider)
                && ((GenericSyncProvider)syncOrchestrator.LocalProvider).RunInPosition == CodePosition.Any)
                || ((syncOrchestrator.RemoteProvider is YoutubeFileProvider || syncOrchestrator.RemoteProvider is GooglePicasaProvider)
                && ((GenericSyncProvider)syncOrchestrator.RemoteProvider).RunInPosition == CodePosition.Any)
                )
            {
                // The worker is aborted, syncThread is dropped, and both provider sessions are
                // ended with a null state. Catch blocks still run on an aborted thread, so the
                // worker stores the ThreadAbortException and sets syncThreadDone, and SyncPair
                // turns it into SyncCancelledException.
                if (syncThread != null)
                {
                    if ((syncThread.ThreadState & ThreadState.Aborted) == 0
                        && (syncThread.ThreadState & ThreadState.AbortRequested) == 0
                        && (syncThread.ThreadState & ThreadState.Stopped) == 0
                        && (syncThread.ThreadState & ThreadState.StopRequested) == 0
                        && (syncThread.ThreadState & ThreadState.Unstarted) == 0
                        )
                    {
                        syncThread.Abort();
                    }
                    syncThread = null;
                }

                if (syncOrchestrator.LocalProvider != null)
                    ((KnowledgeSyncProvider)syncOrchestrator.LocalProvider).EndSession(null);
                if (syncOrchestrator.RemoteProvider != null)
                    ((KnowledgeSyncProvider)syncOrchestrator.RemoteProvider).EndSession(null);
            }
            else
            {
                ((GenericSyncProvider)syncOrchestrator.LocalProvider).CancelSync();
                ((GenericSyncProvider)syncOrchestrator.RemoteProvider).CancelSync();
            }
        }

        // Reset all providers.
        public void ResetProviders()
        {
            // Resets only the providers in providerList that report available. The list is emptied
            // at every sync start and by EditPair, so this reaches only providers built since
            // then.
            foreach (SyncProvider provider in this.providerList)
            {
                if (((GenericSyncProvider)provider).IsProviderAvailable)
                {
                    ((GenericSyncProvider)provider).Reset();
                }
            }
        }

        public bool ErrorReportToRemote(string pairID, string remoteIP, int remotePort, int error)
        {
            try
            {
                // While a pair with a remote PIM provider is syncing, the error goes through that
                // provider, and remoteIP and remotePort are not used. For an Android device
                // nothing is sent and false is returned.
                if (syncingProviderPair != null && syncingProviderPair.Remote is IRemotePIMProvider)
                {
                    if (!syncingProviderPair.pairInfo.device.StartsWith("Android"))
                    {
                        return (syncingProviderPair.Remote as IRemotePIMProvider).ErrorCodeReport(error);
                    }
                    else
                    {
                        return false;
                    }
                }

                // Otherwise a separate WiFi command session is opened for the pair id. If Init
                // fails, the server status is reset and Init is tried exactly once more.
                WiFiCommandManager wifiManager = new WiFiCommandManager(remoteIP, remotePort);
                if (!wifiManager.Init(pairID))
                {
                    if (wifiManager.ResetServerStatus(pairID))
                    {
                        // retry, wifiManager.Init(Request)
                        if (!wifiManager.Init(pairID))
                        {
                            Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", QUARARO Init failed");
                            return false;
                        }
                    }
                    else
                    {
                        Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", QUARARO ResetServerStatus failed");
                        return false;
                    }
                }

                // ErrorReport
                bool ret = wifiManager.ErrorReport(pairID, error);

                // Finish
                ret = wifiManager.Finish(pairID);
                // The result comes from Finish; the value ErrorReport returned is overwritten
                // before it is checked.
                return ret;
            }
            catch (Exception ex)
            {
                Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                    + "\r\nInnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "NONE")
                    + "\r\nInnerStackTrace: " + ((ex.InnerException != null) ? ex.InnerException.StackTrace : "NONE")
                    );
            }
            // Reached after any exception has been logged with its inner details.
            return false;
        }

        private bool QUARAROConflictReport(List<ConflictDetectedEventArgs> conflictList, ref List<ConflictResolutionSave> resList)
        {
            // Converts the recorded conflicts into QUARARO conflict infos, asks the remote PIM
            // provider for answers and appends them to resList. It needs syncingProviderPair,
            // which the 4-argument SyncPair keeps set for this call.
            List<QUARARO.ConflictInfo> cList = new List<QUARARO.ConflictInfo>();

            for (int i = 0; i < conflictList.Count; i++)
            {
                ConflictDetectedEventArgs e1 = conflictList[i];
                QUARARO.ConflictInfo info1 = new QUARARO.ConflictInfo();
                info1.LocalItemInfoList = new List<string>();
                info1.RemoteItemInfoList = new List<string>();
                // A conflict whose records can't be described gets a Skip entry in resList and is
                // left out of the report. For example, a Tasks conflict has object type Undefined,
                // for which GetItemDifferenceInfo returns false.
                if (!GetItemDifferenceInfo(e1.ObjectType, e1.LocalObject, e1.RemoteObject, ref info1.LocalItemInfoList, ref info1.RemoteItemInfoList))
                {
                    // reset this conflict item
                    ConflictResolutionSave csave = new ConflictResolutionSave(e1.LocalId, e1.RemoteId, SyncConflictResolutionAction.Skip);
                    resList.Add(csave);
                    continue;
                }

                // copy conflict info
                switch (e1.LocalChange)
                {
                    // Only Create and Delete map directly. Every other change kind, including
                    // DestinationChangeDominates, goes to the device as Update.
                    case SyncChangeKind.Create:
                        info1.LocalChange = QUARARO.SyncChangeKind.Create;
                        break;
                    case SyncChangeKind.Delete:
                        info1.LocalChange = QUARARO.SyncChangeKind.Delete;
                        break;
                    default:
                        info1.LocalChange = QUARARO.SyncChangeKind.Update;
                        break;
                }
                switch (e1.RemoteChange)
                {
                    case SyncChangeKind.Create:
                        info1.RemoteChange = QUARARO.SyncChangeKind.Create;
                        break;
                    case SyncChangeKind.Delete:
                        info1.RemoteChange = QUARARO.SyncChangeKind.Delete;
                        break;
                    default:
                        info1.RemoteChange = QUARARO.SyncChangeKind.Update;
                        break;
                }
                switch (e1.ObjectType)
                {
                    case SyncData.TransferObjectType.Contact:
                        info1.ObjectType = QUARARO.TransferObjectType.Contact;
                        break;
                    case SyncData.TransferObjectType.Calendar:
                        info1.ObjectType = QUARARO.TransferObjectType.Calendar;
                        break;
                    case SyncData.TransferObjectType.File:
                        info1.ObjectType = QUARARO.TransferObjectType.File;
                        break;
                    default:
                        info1.ObjectType = QUARARO.TransferObjectType.Undefined;
                        break;
                }
                // Ids, URIs, times and provider names are copied unchanged, so the device's
                // answers can be matched back by LocalId and RemoteId.
                info1.LocalChangeTime = e1.LocalChangeTime;
                info1.LocalId = e1.LocalId;
                info1.LocalProvider = e1.LocalProvider;
                info1.LocalUri = e1.LocalUri;
                info1.RemoteChangeTime = e1.RemoteChangeTime;
                info1.RemoteId = e1.RemoteId;
                info1.RemoteProvider = e1.RemoteProvider;
                info1.RemoteUri = e1.RemoteUri;
                cList.Add(info1);
            }

            // reset all the conflict items
            if (cList.Count == 0)
            {
                // Returns true without sending anything when the list was empty or every conflict
                // was skipped above; those Skip entries are already in resList.
                return true;
            }

            List<QUARARO.ConflictResolutionSave> ackList = new List<QUARARO.ConflictResolutionSave>();

            if (syncingProviderPair != null && syncingProviderPair.Remote is IRemotePIMProvider)
            {
                // Android devices get no report and the result is false, even though Skip entries
                // may already have been added to resList.
                if (syncingProviderPair.pairInfo.device.StartsWith("Android"))
                {
                    return false;
                }
                // The device fills ackList. Each answer is mapped back, with any action outside
                // the five listed ending as Skip, and appended to resList.
                bool ret = ((IRemotePIMProvider)syncingProviderPair.Remote).ConflictReport(cList, ref ackList);

                for (int i = 0; i < ackList.Count; i++)
                {
                    QUARARO.ConflictResolutionSave ackItem = ackList[i];
                    SyncConflictResolutionAction action = SyncConflictResolutionAction.Skip;
                    switch (ackItem.Action)
                    {
                        case QUARARO.SyncConflictResolutionAction.Skip:
                            action = SyncConflictResolutionAction.Skip;
                            break;
                        case QUARARO.SyncConflictResolutionAction.LocalWins:
                            action = SyncConflictResolutionAction.LocalWins;
                            break;
                        case QUARARO.SyncConflictResolutionAction.DeviceWins:
                            action = SyncConflictResolutionAction.DeviceWins;
                            break;
                        case QUARARO.SyncConflictResolutionAction.LastWriteWin:
                            action = SyncConflictResolutionAction.LastWriteWin;
                            break;
                        case QUARARO.SyncConflictResolutionAction.Merge:
                            action = SyncConflictResolutionAction.Merge;
                            break;
                    }
                    ConflictResolutionSave newItem = new ConflictResolutionSave(ackItem.LocalId, ackItem.RemoteId, action);
                    resList.Add(newItem);
                }
                return ret;
            }
            // Returns false when no pair with a remote PIM provider is syncing.
            return false;
        }

        private void QUARAROServerTriggerRemote(string parameter, string application, string syncType)
        {
            // parameter is the pair's password field, split on semicolons. A token of 1 reads the
            // next two tokens as remote and local address with port -1; any other value only logs.
            // Every token is parsed, including the ones already read as addresses. For example,
            // "1;a;b" sets remote "a", local "b" and port -1, then "a" and "b" fail to parse, are
            // logged and reach the default case.
            string[] splitChar = { ";" };
            string[] words = parameter.Split(splitChar, StringSplitOptions.RemoveEmptyEntries);
            string remoteIP = string.Empty;
            string localIP = string.Empty;
            int remotePort = 0;

            for (int i = 0; i < words.Length; i++)
            {
                if (!String.IsNullOrEmpty(words[i]))
                {
                    // Read Connection Interface
                    int cinterface = 0;
                    try
                    {
                        cinterface = Convert.ToInt32(words[i]);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Parse connectino interface failed: " + words[i] + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                    }

                    switch (cinterface)
                    {
                        case 1: // Bluetooth
                            {
                                // If several type-1 groups appear, the last one decides the
                                // values.
                                remoteIP = words[i + 1];
                                localIP = words[i + 2];
                                remotePort = -1; // for Bluetooth mode, -1 is always.
                            }
                            break;
                        case 4: // USB
                            {
                                Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", IMCommandManager.CreatePIMCommandManager, USB connection interface not support yet");
                            }
                            break;
                        case 2:
                            {
                                Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", IMCommandManager.CreatePIMCommandManager, USB connection interface not support yet");
                            }
                            break;
                        case 3: // BT
                            {
                                Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", IMCommandManager.CreatePIMCommandManager, BT connection interface not support yet");
                            }
                            break;
                        default:
                            {
                                Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", IMCommandManager.CreatePIMCommandManager, connection interface not support yet");
                            }
                            break;
                    }

                }
            }

            // Unrecognised application or sync type strings stay NA.
            ApplicationType appType = ApplicationType.NA;
            QUARARO.SyncType syncT = QUARARO.SyncType.NA;

            if (application == "AlririoPIM")
                appType = ApplicationType.AlririoPIM;
            else if (application == "Outlook")
                appType = ApplicationType.Outlook;

            if (syncType == "Contacts")
                syncT = QUARARO.SyncType.Contact;
            else if (syncType == "Calendar")
                syncT = QUARARO.SyncType.Calendar;
            else if (syncType == "Tasks")
                syncT = QUARARO.SyncType.Task;

            QUARAROServerInstance.SetApplication(appType);
            // The parsed values are passed even when no type-1 token was found, in which case both
            // addresses are empty and the port is 0.
            QUARAROServerInstance.TriggerRemoteSync(remoteIP, localIP, remotePort, syncT);

            // Marks this engine as the QUARARO server, so SyncPairThread treats the null provider
            // pair as success and CancelSync stops the server.
            this.AsQUARAROServer = true;
        }

        /// <summary>
        /// Delete metadata folder only.
        /// </summary>
        /// <param name="pid"></param>
        private void DeleteMetadataFiles(string pid)
        {
            string localMetadataPath = string.Empty;
            string remoteMetadataPath = string.Empty;
            // QUARARO server pairs have no local metadata, so nothing is deleted for them.
            if (GetProvidersMetadataPath(pid, ref localMetadataPath, ref remoteMetadataPath))
            {
                // The local folder is removed recursively if it exists.
                if (Directory.Exists(localMetadataPath))
                {
                    Directory.Delete(localMetadataPath, true);
                }
                // A remote path ending in "-" is a prefix, not a folder: every top-level folder
                // under MetadataDir whose name starts with it is deleted. With LoopSyncSupport on,
                // MetadataDir\Device-Contacts- gives the search pattern "Device-Contacts-*".
                if (remoteMetadataPath.EndsWith("-"))
                {
                    string search = remoteMetadataPath.Substring(GenericSyncProvider.MetadataDir.Length + 1) + "*";
                    string[] directories = Directory.GetDirectories(GenericSyncProvider.MetadataDir, search, System.IO.SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < directories.Length; i++)
                    {
                        if (Directory.Exists(directories[i]))
                        {
                            Directory.Delete(directories[i], true);
                        }
                    }
                }
                else
                {
                    if (Directory.Exists(remoteMetadataPath))
                    {
                        Directory.Delete(remoteMetadataPath, true);
                    }
                }
            }
        }

        private bool GetProvidersMetadataPath(string pid, ref string localP, ref string remoteP)
        {
            // Rebuilds the relative names GetProvider uses as provider URIs and prefixes them with
            // GenericSyncProvider.MetadataDir, so the two methods must stay in step. Returns false
            // for an unknown pid or a "Device-Server" pair.
            string localProvider = String.Empty;
            string remoteProvider = string.Empty;

            foreach (PairInfo tmppair in pairs)
            {
                if (tmppair.pairID == pid)
                {
                    //local provider
                    // Android (plugin) is a device app
                    string deviceType = tmppair.device;
                    // A device containing both "@" and "." is treated as a Google account, the
                    // same test GetProviderPair uses.
                    if (tmppair.device.Contains("@") && tmppair.device.Contains("."))
                    {
                        deviceType = "Google";
                    }
                    else if (tmppair.device.StartsWith("Device-Server"))
                    {
                        return false;
                    }
                    else if (tmppair.device.StartsWith("Device-Client") || tmppair.device.StartsWith("Android"))
                    {
                        deviceType = "Device";
                    }

                    // Picasa and Youtube pairs use a local file provider named File-<type>,
                    // whatever the local app.
                    if (tmppair.syncType == "Picasa")
                    {
                        localProvider = "File" + "-" + tmppair.syncType;
                    }
                    else if (tmppair.syncType == "Youtube")
                    {
                        localProvider = "File" + "-" + tmppair.syncType;
                    }
                    else
                    {
                        localProvider = tmppair.localApp + "-" + tmppair.syncType;
                    }

                    remoteProvider = deviceType + "-" + tmppair.syncType;
                    // Only Device-Client devices, not Android ones, get the trailing "-" that
                    // DeleteMetadataFiles turns into a prefix search. For example, localApp
                    // "AlririoPIM", device "Device-Client:x", syncType "Contacts" and
                    // LoopSyncSupport off give MetadataDir\<pid>\AlririoPIM-Contacts and
                    // MetadataDir\<pid>\Device-Contacts-.
                    if (tmppair.device.StartsWith("Device-Client"))
                    {
                        //Device-Client-Contacts-
                        remoteProvider += "-";
                    }
                    if (LoopSyncSupport)
                    {
                        localP = GenericSyncProvider.MetadataDir + "\\" + localProvider;
                        remoteP = GenericSyncProvider.MetadataDir + "\\" + remoteProvider;
                    }
                    else
                    {
                        localP = GenericSyncProvider.MetadataDir + "\\" + pid + "\\" + localProvider;
                        remoteP = GenericSyncProvider.MetadataDir + "\\" + pid + "\\" + remoteProvider;
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// To Get Sync Providers for the sync pair.
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private ProviderPair GetProviderPair(string pid)
        {
            // Maps a cached pair to its two providers by building provider names from the device
            // and sync type. Returns null when the pid isn't cached, and for a "Device-Server"
            // pair once the remote sync has been triggered.
            foreach (PairInfo tmppair in pairs)
            {
                if (tmppair.pairID == pid)
                {
                    //local provider
                    // Android (plugin) is a device app
                    string deviceType = tmppair.device;
                    string deviceAccount = String.Empty;
                    if (tmppair.device.Contains("@") && tmppair.device.Contains("."))
                    {
                        // The lower-cased account string is used for both providers of a Google
                        // pair; for other devices it stays empty.
                        deviceAccount = tmppair.device.ToLower();
                        deviceType = "Google";
                    }
                    else if (tmppair.device.StartsWith("Device-Server"))
                    {
                        // QUARARO
                        QUARAROServerTriggerRemote(tmppair.password, tmppair.localApp, tmppair.syncType);
                        return null;
                    }
                    else if (tmppair.device.StartsWith("Device-Client")
                        || tmppair.device.StartsWith("Android"))
                    {
                        // Device-Client and Android devices both map to the Device providers. Any
                        // other device string is used as the provider prefix as is, and
                        // GetProvider throws for names it doesn't list.
                        deviceType = "Device";
                    }

                    ProviderPair pp = new ProviderPair();
                    // For Picasa and Youtube pairs the localApp field is passed as the account,
                    // which GetProvider stores as the local file provider's strRootPath.
                    if (tmppair.syncType == "Picasa")
                    {
                        pp.Local = GetProvider("File" + "-" + tmppair.syncType, tmppair.localApp, tmppair.password, pid);
                    }
                    else if (tmppair.syncType == "Youtube")
                    {
                        pp.Local = GetProvider("File" + "-" + tmppair.syncType, tmppair.localApp, tmppair.password, pid);
                    }
                    else
                    {
                        pp.Local = GetProvider(tmppair.localApp + "-" + tmppair.syncType, deviceAccount, tmppair.password, pid);
                    }
                    // The remote provider gets deviceAccount and the pair's password. GetProvider
                    // uses the password only for the Device providers and the Google-* providers.
                    pp.Remote = GetProvider(deviceType + "-" + tmppair.syncType, deviceAccount, tmppair.password, pid);
                    // pairInfo is the cached object itself, which the Delete methods compare by
                    // reference.
                    pp.pairInfo = tmppair;
                    return pp;
                }
            }

            return null;
        }

        /// <summary>
        /// To Get Single Provider for the sync pair.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        private SyncProvider GetProvider(string provider, string account, string password, string pid)
        {
            // Looks up or creates the provider for a name of the form <side>-<syncType>. The URI
            // is the bare name or the name prefixed with the pid and a backslash, following
            // LoopSyncSupport.
            SyncProvider me = null;
            System.Type typeUI = null;
            string uri = string.Empty;
            if (LoopSyncSupport)
            {
                uri = provider;
            }
            else
            {
                uri = pid + "\\" + provider;
            }
            // This first switch picks the runtime type FindProvider compares against. Names listed
            // without a type leave it null, and any unlisted name throws.
            switch (provider)
            {
                case "File-Youtube":
                    typeUI = typeof(LocalFileProvider);
                    break;
                case "File-Picasa":
                    typeUI = typeof(LocalFileProvider);
                    break;
                case "Outlook-Contacts":
                    typeUI = typeof(OutlookContactProvider);
                    break;
                case "Outlook-Calendar":
                    typeUI = typeof(OutlookCalendarConverter);
                    break;
                case "AlririoPIM-Contacts":
                    typeUI = typeof(WindowsContactsProvider);
                    break;
                // For AlririoPIM Calendar Provider
                case "AlririoPIM-Calendar":
                    typeUI = typeof(AlririoPIMCalendarProvider);
                    break;
                // For Gmail Contacts Provider
                case "Google-Contacts":
                    typeUI = typeof(GoogleContactsProvider);
                    break;
                // For Gmail Calendar Provider
                case "Google-Calendar":
                    typeUI = typeof(GoogleCalendarProvider);
                    break;
                case "Google-Picasa":
                    typeUI = typeof(GooglePicasaProvider);
                    break;
                case "Google-Youtube":
                    typeUI = typeof(YoutubeFileProvider);
                    break;
                case "Device-Contacts":
                    typeUI = typeof(RemoteContactProvider);
                    break;
                case "Device-Calendar":
                    typeUI = typeof(RemoteCalendarProvider);
                    break;
                // These names are accepted but have no provider class: typeUI stays null, nothing
                // is built, and the method returns null.
                case "File-Contacts":
                case "Outlook-Tasks":
                case "AlririoPIM-Tasks":
                case "PC-Contacts":
                case "PC-Calendar":
                case "PC-Tasks":
                case "Device-Tasks":
                    break;
                default:
                    throw new Exception("Unkown Provider: " + provider);
            }

            // A provider already in providerList with exactly this type and URI is reused, and the
            // creation and account setup below are skipped for it.
            me = FindProvider(typeUI, uri);
            if (me == null)
            {
                switch (provider)
                {
                    case "File-Picasa":
                        {
                            me = new LocalFileProvider(uri);
                        }
                        break;
                    case "File-Youtube":
                        {
                            me = new LocalFileProvider(uri);
                        }
                        break;
                    case "Outlook-Contacts":
                        {
                            me = new OutlookContactProvider(uri);
                        }
                        break;
                    case "Outlook-Calendar":
                        {
                            me = new OutlookCalendarProvider(uri);
                        }
                        break;
                    case "AlririoPIM-Contacts":
                        {
                            me = new WindowsContactsProvider(uri);
                        }
                        break;
                    case "AlririoPIM-Calendar":
                        {
                            me = new AlririoPIMCalendarProvider(uri);
                        }
                        break;
                    case "Google-Contacts":
                        {
                            me = new GoogleContactsProvider(uri);
                        }
                        break;
                    case "Google-Calendar":
                        {
                            me = new GoogleCalendarProvider(uri);
                        }
                        break;
                    case "Google-Picasa":
                        {
                            me = new GooglePicasaProvider(uri);
                        }
                        break;
                    case "Google-Youtube":
                        {
                            me = new YoutubeFileProvider(uri);
                        }
                        break;
                    case "Device-Contacts":
                    case "Device-Calendar":
                        {
                            // The Device providers take the pair's password in their constructor.
                            if ("Device-Contacts" == provider)
                            {
                                me = new RemoteContactProvider(uri, password);
                            }
                            else
                            {
                                me = new RemoteCalendarProvider(uri, password);
                            }
                        }
                        break;
                    case "File-Contacts":
                    case "Outlook-Tasks":
                    case "AlririoPIM-Tasks":
                    case "PC-Contacts":
                    case "PC-Calendar":
                    case "PC-Tasks":
                    case "Device-Tasks":
                        break;
                    default:
                        {
                            throw new Exception("Unkown Provider: " + provider);
                        }
                }

                // Account setup runs for new providers only. Google providers get the account and
                // password, and the local file providers take the account string as their root
                // path, the Youtube one also flagged as a video provider.
                if (me != null)
                {
                    switch (provider)
                    {
                        case "Google-Contacts":
                            {
                                (me as GoogleContactsProvider).SetAccountPassword(account, password);
                            }
                            break;
                        case "Google-Calendar":
                            {
                                (me as GoogleCalendarProvider).SetAccountPassword(account, password);
                            }
                            break;
                        case "Google-Picasa":
                            {
                                (me as GooglePicasaProvider).SetAccountPassword(account, password);
                            }
                            break;
                        case "File-Picasa":
                            LocalFileProvider alririoProvider = (me as LocalFileProvider);
                            alririoProvider.strRootPath = account;
                            break;
                        case "Google-Youtube":
                            {
                                (me as YoutubeFileProvider).SetAccountPassword(account, password);
                            }
                            break;
                        case "File-Youtube":
                            LocalFileProvider cacerProvider = (me as LocalFileProvider);
                            cacerProvider.strRootPath = account;
                            cacerProvider.isVideoProvider = true;
                            break;
                    }
                }

                // The new provider is cached here for FindProvider until the next UpdateSyncPairs.
                providerList.Add((SyncProvider)me);
            }

            // Runs for reused and new providers alike: Google contacts and calendar providers get
            // the row's LastSyncTimeD unless it holds the sentinel of a pair that never synced.
            // Lookup errors are logged and the provider is still returned.
            if (me != null)
            {
                try
                {
                    Data.PairTableDataSet.PairTableDataTable pairtable;
                    try
                    {
                        pairtable = tablemanager.PairTableTableAdapter.GetDataByPID(pid);
                    }
                    catch (Exception ex)
                    {
                        PairTableInit();
                        throw ex;
                    }

                    if (pairtable.Rows.Count > 0)
                    {
                        Data.PairTableDataSet.PairTableRow pair = (Data.PairTableDataSet.PairTableRow)pairtable.Rows[0];
                        if (pair.LastSyncTimeD != new DateTime(1753, 1, 1))
                        {
                            switch (provider)
                            {
                                case "Google-Contacts":
                                    (me as GoogleContactsProvider).SetLastSyncTime(pair.LastSyncTimeD);
                                    break;
                                case "Google-Calendar":
                                    (me as GoogleCalendarProvider).SetLastSyncTime(pair.LastSyncTimeD);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Failed in GetDataByPID, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                }
            }
            return (SyncProvider)me;
        }

        /// <summary>
        /// To find Providers in the provider list.
        /// </summary>
        /// <param name="providerType"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        private SyncProvider FindProvider(Type providerType, string uri)
        {
            // The type match is exact, so a subclass instance doesn't match its base type, and the
            // URI comparison is ordinal and case-sensitive.
            foreach (SyncProvider provider in providerList)
            {
                if (((GenericSyncProvider)provider).GetType() == providerType
                    && ((GenericSyncProvider)provider).ProviderUri == uri)
                {
                    return provider;
                }
            }
            return null;
        }

        private SyncChangeKind SyncChangeKindToProviderChangeKind(ChangeKind changeKind)
        {
            // Only ChangeKind.Deleted becomes Delete, which is what the delete checks in
            // DestinationCallbacks_ItemConflicting test. Update becomes Create, while UnknownItem
            // and any other value become DestinationChangeDominates.
            switch (changeKind)
            {
                case ChangeKind.UnknownItem:
                    return SyncChangeKind.DestinationChangeDominates;
                case ChangeKind.Deleted:
                    return SyncChangeKind.Delete;
                case ChangeKind.Update:
                    return SyncChangeKind.Create;
                default:
                    return SyncChangeKind.DestinationChangeDominates;
            }
        }

        #region Events
        private void DestinationCallbacks_ItemConflicting(object sender, ItemConflictingEventArgs e)
        {
            // Handles conflicts raised by the orchestrator. A pair's default action resolves them
            // at once. Otherwise, if ConflictDetected has subscribers, the ids, URIs, times and
            // objects are gathered and the subscriber's answer is mapped to the orchestrator's
            // action. With no default and no subscriber, the item is skipped.
            string LocalId = string.Empty;
            string LocalUri = string.Empty;
            DateTime LocalModifiedTime = DateTime.MinValue;
            string RemoteId = string.Empty;
            string RemoteUri = string.Empty;
            DateTime RemoteModifiedTime = DateTime.MinValue;
            SyncChangeKind LocalChange = SyncChangeKind.DestinationChangeDominates;
            SyncChangeKind RemoteChange = SyncChangeKind.DestinationChangeDominates;
            // The default action is mapped by which side is the destination: while uploading the
            // local provider is the source, so "LocalWin" maps to SourceWins (the Download case
            // below); otherwise the local provider is the destination and "LocalWin" maps to
            // DestinationWins.
            SyncDirectionOrder syncDirection = syncOrchestrator.State == SyncOrchestratorState.Uploading ? SyncDirectionOrder.Download : SyncDirectionOrder.UploadAndDownload;
            // SkipChange is the fallback for a missing syncing pair, for unmapped answers, and for
            // conflicts with neither a default nor a subscriber.
            ConflictResolutionAction action = ConflictResolutionAction.SkipChange; // Skip these conflict items
            SyncData.TransferObjectType ObjectType = SyncData.TransferObjectType.Undefined;
            object localConflictObject = null;
            object remoteConflictObject = null;

            // Without a syncingProviderPair, hasDefaultResolution stays true with action
            // SkipChange, so the item is skipped without asking anyone.
            bool hasDefaultResolution = true;
            if (this.syncingProviderPair != null)
            {
                switch (this.syncingProviderPair.pairInfo.syncType)
                {
                    case "Tasks":
                        ObjectType = SyncData.TransferObjectType.Undefined;
                        break;
                    case "Contacts":
                        ObjectType = SyncData.TransferObjectType.Contact;
                        break;
                    case "Calendar":
                        ObjectType = SyncData.TransferObjectType.Calendar;
                        break;
                    case "Picasa":
                    case "Youtube":
                        ObjectType = SyncData.TransferObjectType.File;
                        break;
                    default:
                        ObjectType = SyncData.TransferObjectType.Undefined;
                        break;
                }

                // LocalWin and DeviceWin depend on which side is the destination. "None" and any
                // other text, including an empty string, fall through to the event.
                switch (this.syncingProviderPair.pairInfo.defaultAction)
                {
                    case "Skip":
                        action = ConflictResolutionAction.SkipChange; // Skip these conflict items
                        break;
                    case "LocalWin":
                        if (syncDirection == SyncDirectionOrder.UploadAndDownload)
                        {
                            action = ConflictResolutionAction.DestinationWins;
                        }
                        else if (syncDirection == SyncDirectionOrder.Download)
                        {
                            action = ConflictResolutionAction.SourceWins;
                        }
                        break;
                    case "DeviceWin":
                        if (syncDirection == SyncDirectionOrder.UploadAndDownload)
                        {
                            action = ConflictResolutionAction.SourceWins;
                        }
                        else if (syncDirection == SyncDirectionOrder.Download)
                        {
                            action = ConflictResolutionAction.DestinationWins;
                        }
                        break;
                    case "Merge":
                        action = ConflictResolutionAction.Merge;
                        break;
                    case "None":
                        hasDefaultResolution = false;
                        break;
                    default:
                        hasDefaultResolution = false;
                        break;
                }
            }

            // When a default action applies, this block is skipped and the action chosen above is
            // set at the end.
            if (!hasDefaultResolution && ConflictDetected != null)
            {
                try
                {
                    // While downloading, the local provider receives changes, so its item is the
                    // destination change; while uploading, its item is the source change.
                    if (syncOrchestrator.State == SyncOrchestratorState.Downloading)
                    {
                        // localId -> destination
                        LocalId = e.DestinationChange.ItemId.ToString();
                        RemoteId = e.SourceChange.ItemId.ToString();
                        ((GenericSyncProvider)syncOrchestrator.LocalProvider).GetConflictInfo(e.DestinationChange.ItemId, ref LocalUri, ref LocalModifiedTime);
                        ((GenericSyncProvider)syncOrchestrator.RemoteProvider).GetConflictInfo(e.SourceChange.ItemId, ref RemoteUri, ref RemoteModifiedTime);
                        LocalChange = SyncChangeKindToProviderChangeKind(e.DestinationChange.ChangeKind);
                        RemoteChange = SyncChangeKindToProviderChangeKind(e.SourceChange.ChangeKind);
                        syncDirection = SyncDirectionOrder.UploadAndDownload;
                    }
                    else if (syncOrchestrator.State == SyncOrchestratorState.Uploading)
                    {
                        // localId -> source
                        LocalId = e.SourceChange.ItemId.ToString();
                        RemoteId = e.DestinationChange.ItemId.ToString();
                        ((GenericSyncProvider)syncOrchestrator.LocalProvider).GetConflictInfo(e.SourceChange.ItemId, ref LocalUri, ref LocalModifiedTime);
                        ((GenericSyncProvider)syncOrchestrator.RemoteProvider).GetConflictInfo(e.DestinationChange.ItemId, ref RemoteUri, ref RemoteModifiedTime);
                        LocalChange = SyncChangeKindToProviderChangeKind(e.SourceChange.ChangeKind);
                        RemoteChange = SyncChangeKindToProviderChangeKind(e.DestinationChange.ChangeKind);
                        syncDirection = SyncDirectionOrder.Download;
                    }
                    else
                    {
                        // In any other state the sides are judged from the configured Direction.
                        // Upload and UploadAndDownload treat the local item as the destination,
                        // and Download treats it as the source.
                        Log.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Unexpected state: " + syncOrchestrator.State);
                        if (syncOrchestrator.Direction == SyncDirectionOrder.UploadAndDownload
                            || syncOrchestrator.Direction == SyncDirectionOrder.Upload)
                        {
                            // localId -> destination
                            LocalId = e.DestinationChange.ItemId.ToString();
                            RemoteId = e.SourceChange.ItemId.ToString();
                            ((GenericSyncProvider)syncOrchestrator.LocalProvider).GetConflictInfo(e.DestinationChange.ItemId, ref LocalUri, ref LocalModifiedTime);
                            ((GenericSyncProvider)syncOrchestrator.RemoteProvider).GetConflictInfo(e.SourceChange.ItemId, ref RemoteUri, ref RemoteModifiedTime);
                            LocalChange = SyncChangeKindToProviderChangeKind(e.DestinationChange.ChangeKind);
                            RemoteChange = SyncChangeKindToProviderChangeKind(e.SourceChange.ChangeKind);
                            syncDirection = SyncDirectionOrder.UploadAndDownload;
                        }
                        else
                        {
                            // localId -> source
                            LocalId = e.SourceChange.ItemId.ToString();
                            RemoteId = e.DestinationChange.ItemId.ToString();
                            ((GenericSyncProvider)syncOrchestrator.LocalProvider).GetConflictInfo(e.SourceChange.ItemId, ref LocalUri, ref LocalModifiedTime);
                            ((GenericSyncProvider)syncOrchestrator.RemoteProvider).GetConflictInfo(e.DestinationChange.ItemId, ref RemoteUri, ref RemoteModifiedTime);
                            LocalChange = SyncChangeKindToProviderChangeKind(e.SourceChange.ChangeKind);
                            RemoteChange = SyncChangeKindToProviderChangeKind(e.DestinationChange.ChangeKind);
                            syncDirection = SyncDirectionOrder.Download;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType.Name, Level.ERROR, MethodBase.GetCurrentMethod().Name + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                    // A failure while collecting ids, URIs or times is rethrown, which fails the
                    // orchestrator session.
                    throw new Exception("<DestinationCallbacks_ItemConflicting> Cannot find the ItemId in metadata: " + ex.Message, ex);
                }

                bool isResolveConflictAsDetecting = true;
                // Two deletes need no decision, so SourceWins is applied and the event isn't
                // raised.
                if (LocalChange == SyncChangeKind.Delete && RemoteChange == SyncChangeKind.Delete)
                {
                    // no need merge, skip it
                    e.SetResolutionAction(ConflictResolutionAction.SourceWins);
                    return;
                }
                else if (LocalChange == SyncChangeKind.Delete || RemoteChange == SyncChangeKind.Delete)
                {
                    // no need merge, but also need item details in returned args
                    int order = 0;
                    // Only the side that still exists is loaded. If it can't be found and LocalId
                    // parses as a decimal number, the item is skipped. Otherwise the conflict
                    // later resolves to SourceWins without the event.
                    if (LocalChange != SyncChangeKind.Delete)
                    {
                        // remote is delete
                        localConflictObject = ((GenericSyncProvider)syncOrchestrator.LocalProvider).GetItemObj(LocalUri, ref order);
                        if (localConflictObject == null)
                        {
                            // ERROR: localConflictObject shouldn't be null.
                            decimal conflictId;
                            if (decimal.TryParse(LocalId, out conflictId))
                            {
                                // Item not found
                                Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", Item not found, just return, not solving conflict.");
                                // item is not existed, so we should skip this item.
                                e.SetResolutionAction(ConflictResolutionAction.SkipChange);
                                return;
                            }
                            Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", Sync Engine doesn't support this type of conflict items(Remote update, and local not the outlook {it's not better to say: local }) in DEBUG mode");
                            isResolveConflictAsDetecting = false;
                        }
                    }
                    if (RemoteChange != SyncChangeKind.Delete)
                    {
                        // local is delete
                        remoteConflictObject = ((GenericSyncProvider)syncOrchestrator.RemoteProvider).GetItemObj(RemoteUri, ref order);
                        if (remoteConflictObject == null)
                        {
                            // ERROR: remoteConflictObject shouldn't be null.
                            decimal conflictId;
                            if (decimal.TryParse(LocalId, out conflictId))
                            {
                                // Item not found
                                Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", Item not found, just return, not solving conflict.");
                                // item is not existed, so we should skip this item.
                                e.SetResolutionAction(ConflictResolutionAction.SkipChange);
                                return;
                            }
                            Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", Sync Engine doesn't support this type of conflict items(Local update, and remote not the outlook {it's not better to say: remote }) in DEBUG mode");
                            isResolveConflictAsDetecting = false;
                        }
                    }
                }
                else
                {
                    // Both records are loaded. If either is missing and LocalId parses as a
                    // decimal, the item is skipped; if LocalId doesn't parse, the event is still
                    // raised with the missing object left null.
                    int order = 0;
                    localConflictObject = ((GenericSyncProvider)syncOrchestrator.LocalProvider).GetItemObj(LocalUri, ref order);
                    remoteConflictObject = ((GenericSyncProvider)syncOrchestrator.RemoteProvider).GetItemObj(RemoteUri, ref order);
                    if (localConflictObject == null || remoteConflictObject == null)
                    {
                        // ERROR: remoteConflictObject and localConflictObject shouldn't be null.
                        decimal conflictId;
                        if (decimal.TryParse(LocalId, out conflictId))
                        {
                            // Item not found
                            Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", Item not found, just return, not solving conflict.");
                            // item is not existed, so we should skip this item.
                            e.SetResolutionAction(ConflictResolutionAction.SkipChange);
                            return;
                        }
                        Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", Sync Engine doesn't support this type of conflict items(Both update: remote is not the outlook) in DEBUG mode");
                    }
                    else if (syncOrchestrator.LocalProvider is GoogleContactsProvider)
                    {
                        if (BraraRo.ConvertGoogleContact.IsDirty(localConflictObject as BraraRo.ContactRecord, remoteConflictObject as BraraRo.ContactRecord) == false)
                        {
                            isResolveConflictAsDetecting = false;
                        }
                    }
                    else if (syncOrchestrator.LocalProvider is OutlookContactProvider)
                    {
                        if (BraraRo.ConvertOutlookContact.IsDirty(localConflictObject as BraraRo.ContactRecord, remoteConflictObject as BraraRo.ContactRecord) == false)
                        {
                            isResolveConflictAsDetecting = false;
                        }
                    }
                    else if (syncOrchestrator.LocalProvider is WindowsContactsProvider)
                    {
                        if (BraraRo.ConvertWindowContact.IsDirty(localConflictObject as BraraRo.ContactRecord, remoteConflictObject as BraraRo.ContactRecord) == false)
                        {
                            isResolveConflictAsDetecting = false;
                        }
                    }
                    else if (syncOrchestrator.LocalProvider is GoogleCalendarProvider)
                    {
                        if (GoogleCalendarConverter.IsDirty(localConflictObject as CalendarRecord, remoteConflictObject as CalendarRecord) == false)
                        {
                            isResolveConflictAsDetecting = false;
                        }
                    }
                    else if (syncOrchestrator.LocalProvider is OutlookCalendarProvider)
                    {
                        if (OutlookCalendarConverter.IsDirty(localConflictObject as CalendarRecord, remoteConflictObject as CalendarRecord) == false)
                        {
                            isResolveConflictAsDetecting = false;
                        }
                    }
                    else if (syncOrchestrator.LocalProvider is AlririoPIMCalendarProvider)
                    {
                        if (XtraSchedulerConverter.IsDirty(localConflictObject as CalendarRecord, remoteConflictObject as CalendarRecord) == false)
                        {
                            isResolveConflictAsDetecting = false;
                        }
                    }
                    // YouTube and Picasa don't have metadata to detect conflict.
                }

                if (isResolveConflictAsDetecting)
                {
                    // Notify to manager
                    ConflictDetectedEventArgs args = new ConflictDetectedEventArgs(((KnowledgeSyncProvider)syncOrchestrator.LocalProvider).ToString(), ((KnowledgeSyncProvider)syncOrchestrator.RemoteProvider).ToString(),
                        LocalId, RemoteId, LocalUri, RemoteUri, LocalChange, RemoteChange,
                        LocalModifiedTime, RemoteModifiedTime, ObjectType, localConflictObject, remoteConflictObject);
                    // Subscribers set args.ResolutionAction. In the skip modes of SyncPair the
                    // only subscriber is skipConflictThenResolveLater_ConflictDetected.
                    ConflictDetected(this, args);
                    // The answer is mapped by which side the local item was on. When local is the
                    // destination, LocalWins means DestinationWins; when local is the source,
                    // LocalWins means SourceWins. Any answer not listed keeps SkipChange.
                    if (syncDirection == SyncDirectionOrder.UploadAndDownload || syncDirection == SyncDirectionOrder.Upload)
                    {
                        switch (args.ResolutionAction)
                        {
                            case SyncConflictResolutionAction.Skip:
                                action = ConflictResolutionAction.SkipChange;
                                break;
                            case SyncConflictResolutionAction.LocalWins:
                                action = ConflictResolutionAction.DestinationWins;
                                break;
                            case SyncConflictResolutionAction.DeviceWins:
                                action = ConflictResolutionAction.SourceWins;
                                break;
                            case SyncConflictResolutionAction.Merge:
                                action = ConflictResolutionAction.Merge;
                                break;
                            case SyncConflictResolutionAction.LastWriteWin:
                                // Ties go to the local item. For example, local at 10:05 and
                                // remote at 10:00 give DestinationWins here and SourceWins in the
                                // download mapping below, with the local item winning both times.
                                if (LocalModifiedTime >= RemoteModifiedTime)
                                {
                                    action = ConflictResolutionAction.DestinationWins;
                                }
                                else
                                {
                                    action = ConflictResolutionAction.SourceWins;
                                }
                                break;
                        }
                    }
                    else if (syncDirection == SyncDirectionOrder.Download)
                    {
                        // PC <- Device
                        switch (args.ResolutionAction)
                        {
                            case SyncConflictResolutionAction.Skip:
                                action = ConflictResolutionAction.SkipChange;
                                break;
                            case SyncConflictResolutionAction.LocalWins:
                                action = ConflictResolutionAction.SourceWins;
                                break;
                            case SyncConflictResolutionAction.DeviceWins:
                                action = ConflictResolutionAction.DestinationWins;
                                break;
                            case SyncConflictResolutionAction.Merge:
                                action = ConflictResolutionAction.Merge;
                                break;
                            case SyncConflictResolutionAction.LastWriteWin:
                                if (LocalModifiedTime >= RemoteModifiedTime)
                                {
                                    action = ConflictResolutionAction.SourceWins;
                                }
                                else
                                {
                                    action = ConflictResolutionAction.DestinationWins;
                                }
                                break;
                        }
                    }
                }
                else
                {
                    // Conflicts judged not worth raising resolve to SourceWins.
                    action = ConflictResolutionAction.SourceWins;
                }
            }
            // One resolution is set per call, either here or on one of the early returns above.
            e.SetResolutionAction(action);
        }

        private void DestinationCallbacks_ProgressChanged(object sender, SyncStagedProgressEventArgs e)
        {
            if (SyncProgress != null)
            {
                SyncProgressStage stage = SyncProgressStage.ChangeDetection;
                string side = String.Empty;
                // Relies on syncingProviderPair being set, as it is while SyncPairThread runs
                // Synchronize.
                string type = this.syncingProviderPair.pairInfo.syncType;
                switch (e.Stage)
                {
                    case SessionProgressStage.ChangeDetection:
                        stage = SyncProgressStage.ChangeDetection;
                        break;
                    case SessionProgressStage.ChangeEnumeration:
                        stage = SyncProgressStage.ChangeEnumeration;
                        break;
                    case SessionProgressStage.ChangeApplication:
                        stage = SyncProgressStage.ChangeApplication;
                        break;
                }

                // to check if UI report point is reached
                bool beyondReportPoint = ((e.CompletedWork % numSyncedToRefreshUI) == 0);

                // The local side is named by the local app, or by AlririoPIMString for AlririoPIM.
                // The remote side is named by the sync type for Picasa and Youtube, "Google" for
                // account devices, "Android", or else the device string. With numSyncedToRefreshUI
                // at 20, the report points fall at CompletedWork 0, 20, 40 and so on, not at 19 or
                // 21.
                switch (e.ReportingProvider)
                {
                    case SyncProviderPosition.Local:
                        if (syncingProviderPair.pairInfo.localApp == "AlririoPIM")
                        {
                            side = AlririoPIMString;
                            // At each report point, the Alririo PIM calendar session is closed and
                            // reopened so the changes made so far are saved in steps.
                            if (this.syncingProviderPair.Local is AlririoPIMCalendarProvider)
                            {
                                if (beyondReportPoint)
                                {
                                    (this.syncingProviderPair.Local as AlririoPIMCalendarProvider).SyncEnd();
                                    (this.syncingProviderPair.Local as AlririoPIMCalendarProvider).SyncStart();
                                }
                            }
                        }
                        else
                        {
                            side = syncingProviderPair.pairInfo.localApp;
                        }
                        break;
                    case SyncProviderPosition.Remote:
                        if (type == "Picasa" || type == "Youtube")
                        {
                            side = type;
                        }
                        else if (syncingProviderPair.pairInfo.device.Contains("@") && syncingProviderPair.pairInfo.device.Contains("."))
                        {
                            side = "Google";
                        }
                        else if (syncingProviderPair.pairInfo.device.StartsWith("Android"))
                        {
                            side = "Android";
                        }
                        else
                        {
                            side = syncingProviderPair.pairInfo.device;
                        }
                        break;
                    case SyncProviderPosition.Unknown:
                        break;
                }

                // Google and Android remotes with batching report through
                // SyncEngine_BatchSyncProgressChanged, so the staged report is dropped here. The
                // return also skips the remote forwarding below.
                if (side == "Google"
                    && ((GenericSyncProvider)this.syncingProviderPair.Remote).MaxBatchSyncSize > 1)
                {
                    return;
                }
                else if (side == "Android"
                    && ((GenericSyncProvider)this.syncingProviderPair.Remote).MaxBatchSyncSize > 1)
                {
                    return;
                }

                SyncProgressEventArgs args = new SyncProgressEventArgs(side, type, stage, e.CompletedWork, e.TotalWork);
                SyncProgress(this, args);
            }

            // Non-Android remote PIM providers receive every staged progress report that gets this
            // far, whether or not SyncProgress has subscribers.
            if (this.syncingProviderPair.Remote is IRemotePIMProvider && !syncingProviderPair.pairInfo.device.StartsWith("Android"))
            {
                (this.syncingProviderPair.Remote as IRemotePIMProvider).RemoteProgressReport(e.ReportingProvider,
                    e.Stage, e.CompletedWork, e.TotalWork);
            }
        }

        /// <summary>
        /// Handler for the ChangeDetected events.
        /// </summary>
        private void provider_ChangeDetected(object sender, ChangeDetectedEventArgs e)
        {
            // The provider's own args are dropped; subscribers get a fresh empty
            // ChangeDetectedEventArgs with the engine as sender.
            if (ChangeDetected != null)
            {
                ChangeDetected(this, new ChangeDetectedEventArgs());
            }
        }

        private void SyncEngine_ConflictDetected(object sender, ConflictDetectedEventArgs e)
        {
            SyncId syncId = null;

            // Handles conflicts raised by the providers themselves, as opposed to the
            // orchestrator's ItemConflicting. Missing change times are filled from each provider's
            // metadata and the object type is set from the pair's sync type before the same args
            // are passed on.
            if (ConflictDetected != null)
            {
                // Perform a lazy load from the backing store to provide the conflict details.
                DateTime modifiedTime = DateTime.MinValue;

                // Assign modified time for local item if not found
                if (e.LocalChangeTime == DateTime.MinValue)
                {
                    ((GenericSyncProvider)syncOrchestrator.LocalProvider).GetConflictInfo(e.LocalUri, ref syncId, ref modifiedTime);
                    e.LocalChangeTime = modifiedTime;
                }
                // Assign modified time for remote item if not found
                if (e.RemoteChangeTime == DateTime.MinValue)
                {
                    ((GenericSyncProvider)syncOrchestrator.RemoteProvider).GetConflictInfo(e.RemoteUri, ref syncId, ref modifiedTime);
                    e.RemoteChangeTime = modifiedTime;
                }

                switch (this.syncingProviderPair.pairInfo.syncType)
                {
                    case "Tasks":
                        e.ObjectType = SyncData.TransferObjectType.Undefined;
                        break;
                    case "Contacts":
                        e.ObjectType = SyncData.TransferObjectType.Contact;
                        break;
                    case "Calendar":
                        e.ObjectType = SyncData.TransferObjectType.Calendar;
                        break;
                    case "Picasa":
                    case "Youtube":
                        e.ObjectType = SyncData.TransferObjectType.File;
                        break;
                    default:
                        e.ObjectType = SyncData.TransferObjectType.Undefined;
                        break;
                }
                // Event triggered
                ConflictDetected(this, e);
            }
        }

        private void skipConflictThenResolveLater_ConflictDetected(object sender, ConflictDetectedEventArgs e)
        {
            // Saved resolutions come first: a conflict matching a saved entry by LocalId and
            // RemoteId gets that action and is not recorded.
            if (this.skipConflictResolutions != null)
            {
                ConflictResolutionSave resolution = this.skipConflictResolutions.Find(compareItem => compareItem.LocalId == e.LocalId && compareItem.RemoteId == e.RemoteId);
                if (resolution != null)
                {
                    e.ResolutionAction = resolution.Action;
                    return;
                }
            }
            // A conflict already recorded in this run, for example one reported a second time,
            // isn't added again, and its ResolutionAction is left as the args carried it.
            if (this.skipConflictItems.Exists(compareItem => compareItem.LocalId == e.LocalId && compareItem.RemoteId == e.RemoteId))
            {
                return;
            }
            this.skipConflictItems.Add(e);
            // A new conflict is recorded and skipped for this run.
            e.ResolutionAction = SyncConflictResolutionAction.Skip;
        }

        private void SyncEngine_ErrorReport(object sender, int error, Exception excep)
        {
            // Without subscribers, the error becomes an exception whose message starts with the
            // code as four hex digits; for example, 14 gives "0x000E".
            if (ErrorReport != null)
            {
                ErrorReport(sender, error, excep);
            }
            else
            {
                throw new Exception(string.Format("0x{0:X4}", error) + " " + excep.Message);
            }
        }

        private void SyncEngine_UpdateLocalProgressReport(object sender, int nth, int total)
        {
            // Adds the pair's sync type by reading syncingProviderPair, which is set while a run
            // is active.
            if (UpdateLocalProgressReport != null)
            {
                UpdateLocalProgressReport(sender, this.syncingProviderPair.pairInfo.syncType, nth, total);
            }
        }

        private void SyncEngine_BatchSyncProgressChanged(object sender, SyncProviderPosition reportingProvider, SessionProgressStage stage, uint completedWork, uint totalWork)
        {
            // Uses the same stage mapping, report points and side naming as
            // DestinationCallbacks_ProgressChanged, but without the Google and Android filter,
            // since this is the path batching providers report through.
            if (SyncProgress != null)
            {
                SyncProgressStage tmpStage = SyncProgressStage.ChangeDetection;
                string side = String.Empty;
                string type = this.syncingProviderPair.pairInfo.syncType;
                switch (stage)
                {
                    case SessionProgressStage.ChangeDetection:
                        tmpStage = SyncProgressStage.ChangeDetection;
                        break;
                    case SessionProgressStage.ChangeEnumeration:
                        tmpStage = SyncProgressStage.ChangeEnumeration;
                        break;
                    case SessionProgressStage.ChangeApplication:
                        tmpStage = SyncProgressStage.ChangeApplication;
                        break;
                }

                // to check if UI report point is reached
                bool beyondReportPoint = ((completedWork % numSyncedToRefreshUI) == 0);

                switch (reportingProvider)
                {
                    case SyncProviderPosition.Local:
                        if (syncingProviderPair.pairInfo.localApp == "AlririoPIM")
                        {
                            side = AlririoPIMString;
                            if (this.syncingProviderPair.Local is AlririoPIMCalendarProvider)
                            {
                                if (beyondReportPoint)
                                {
                                    (this.syncingProviderPair.Local as AlririoPIMCalendarProvider).SyncEnd();
                                    (this.syncingProviderPair.Local as AlririoPIMCalendarProvider).SyncStart();
                                }
                            }
                        }
                        else
                        {
                            side = syncingProviderPair.pairInfo.localApp;
                        }
                        break;
                    case SyncProviderPosition.Remote:
                        if (type == "Picasa" || type == "Youtube")
                        {
                            side = type;
                        }
                        else if (syncingProviderPair.pairInfo.device.Contains("@") && syncingProviderPair.pairInfo.device.Contains("."))
                        {
                            side = "Google";
                        }
                        else if (syncingProviderPair.pairInfo.device.StartsWith("Android"))
                        {
                            side = "Android";
                        }
                        else
                        {
                            side = syncingProviderPair.pairInfo.device;
                        }
                        break;
                    case SyncProviderPosition.Unknown:
                        break;
                }

                SyncProgressEventArgs args = new SyncProgressEventArgs(side, type, tmpStage, completedWork, totalWork);
                SyncProgress(this, args);
            }

            // As with staged progress, non-Android remote PIM providers are told about every batch
            // report.
            if (this.syncingProviderPair.Remote is IRemotePIMProvider && !syncingProviderPair.pairInfo.device.StartsWith("Android"))
            {
                (this.syncingProviderPair.Remote as IRemotePIMProvider).RemoteProgressReport(reportingProvider, stage, completedWork, totalWork);
            }
        }

        private void QUARAROServerInstance_ActionStatusChanged(object sender, string partner, RemoteSyncServer.ActionStatus status, ApplicationType app, QUARARO.SyncType type, string itemName, int progress)
        {
            // Nothing is converted or cleared when QUARAROStatusChanged has no subscribers,
            // including the skippedItems clear on Initial.
            if (this.QUARAROStatusChanged != null)
            {
                QUARAROStatus tmpStatus = QUARAROStatus.None;
                string tmpAppType = string.Empty;
                string tmpSyncType = string.Empty;
                switch (status)
                {
                    case RemoteSyncServer.ActionStatus.Initial:
                        tmpStatus = QUARAROStatus.Init;
                        // Initial clears skippedItems, so SkippedItemsReport fills the list afresh
                        // for the server run.
                        this.skippedItems.Clear();
                        break;
                    case RemoteSyncServer.ActionStatus.ListChanges:
                        tmpStatus = QUARAROStatus.ListChanges;
                        break;
                    case RemoteSyncServer.ActionStatus.GetItem:
                        tmpStatus = QUARAROStatus.GetItem;
                        break;
                    case RemoteSyncServer.ActionStatus.CreateItem:
                        tmpStatus = QUARAROStatus.CreateItem;
                        break;
                    case RemoteSyncServer.ActionStatus.UpdateItem:
                        tmpStatus = QUARAROStatus.UpdateItem;
                        break;
                    case RemoteSyncServer.ActionStatus.DeleteItem:
                        tmpStatus = QUARAROStatus.DeleteItem;
                        break;
                    case RemoteSyncServer.ActionStatus.Finish:
                        tmpStatus = QUARAROStatus.Finish;
                        break;
                    default:
                        tmpStatus = QUARAROStatus.None;
                        break;
                }
                // NA becomes an empty string; any other value is sent as its enum name.
                if (app != ApplicationType.NA)
                {
                    tmpAppType = app.ToString();
                }
                if (type != QUARARO.SyncType.NA)
                {
                    tmpSyncType = type.ToString();
                }
                QUARAROStatusChanged(this, partner, tmpStatus, tmpAppType, tmpSyncType, itemName, progress);
            }
        }

        private void QUARAROServerInstance_SyncProgress(object sender, string partnerId, QUARARO.SyncType type, QUARARO.SyncProviderPosition position, QUARARO.SyncProgressStage stage, int completedWork, int totalWork)
        {
            if (SyncProgress != null)
            {
                SyncProgressStage tmpStage = SyncProgressStage.ChangeDetection;
                string side = String.Empty;
                string tmpType = type.ToString();
                switch (stage)
                {
                    case QUARARO.SyncProgressStage.ChangeDetection:
                        tmpStage = SyncProgressStage.ChangeDetection;
                        break;
                    case QUARARO.SyncProgressStage.ChangeEnumeration:
                        tmpStage = SyncProgressStage.ChangeEnumeration;
                        break;
                    case QUARARO.SyncProgressStage.ChangeApplication:
                        tmpStage = SyncProgressStage.ChangeApplication;
                        break;
                }

                // Source is shown as "Remote", and Destination as the server's application, using
                // AlririoPIMString for AlririoPIM. Local and any other position leave the side
                // empty.
                switch (position)
                {
                    case QUARARO.SyncProviderPosition.Source:
                        side = "Remote";
                        break;
                    case QUARARO.SyncProviderPosition.Destination:
                        if (QUARAROServerInstance.AppType == ApplicationType.AlririoPIM)
                        {
                            side = AlririoPIMString;
                        }
                        else
                        {
                            side = QUARAROServerInstance.AppType.ToString();
                        }
                        break;
                    case QUARARO.SyncProviderPosition.Local:
                        break;
                }

                // In the default unchecked context the int counts are cast to uint without a
                // check, so a negative value such as -1 becomes 4294967295.
                SyncProgressEventArgs args = new SyncProgressEventArgs(side, tmpType, tmpStage, (uint)completedWork, (uint)totalWork);
                SyncProgress(this, args);
            }
        }

        /// <summary>
        /// Sends device-reported conflicts to QUARAROConflictDetected and copies its answers into
        /// conflictRes. With no subscriber, conflictRes is left unchanged.
        /// </summary>
        private void QUARAROServerInstance_Conflict(object sender, string partnerId, List<QUARARO.ConflictInfo> conflictInfo, ref List<QUARARO.ConflictResolutionSave> conflictRes, ref QUARARO.ErrorCode error)
        {
            if (QUARAROConflictDetected != null)
            {
                List<ConflictDetectedEventArgs> cList = new List<ConflictDetectedEventArgs>();
                List<ConflictResolutionSave> ackList = new List<ConflictResolutionSave>();

                // Only Create and Delete map back; Update and anything else stay
                // DestinationChangeDominates, and unknown object types stay Undefined.
                for (int i = 0; i < conflictInfo.Count; i++)
                {
                    QUARARO.ConflictInfo info1 = conflictInfo[i];
                    SyncChangeKind localChange = SyncChangeKind.DestinationChangeDominates;
                    SyncChangeKind remoteChange = SyncChangeKind.DestinationChangeDominates;
                    SyncData.TransferObjectType ObjectType = SyncData.TransferObjectType.Undefined;

                    switch (info1.LocalChange)
                    {
                        case QUARARO.SyncChangeKind.Create:
                            localChange = SyncChangeKind.Create;
                            break;
                        case QUARARO.SyncChangeKind.Delete:
                            localChange = SyncChangeKind.Delete;
                            break;
                    }
                    switch (info1.RemoteChange)
                    {
                        case QUARARO.SyncChangeKind.Create:
                            remoteChange = SyncChangeKind.Create;
                            break;
                        case QUARARO.SyncChangeKind.Delete:
                            remoteChange = SyncChangeKind.Delete;
                            break;
                    }
                    switch (info1.ObjectType)
                    {
                        case QUARARO.TransferObjectType.Contact:
                            ObjectType = SyncData.TransferObjectType.Contact;
                            break;
                        case QUARARO.TransferObjectType.Calendar:
                            ObjectType = SyncData.TransferObjectType.Calendar;
                            break;
                        case QUARARO.TransferObjectType.File:
                            ObjectType = SyncData.TransferObjectType.File;
                            break;
                    }

                    // The item info string lists go in the positions that hold the conflict
                    // objects for orchestrator conflicts, so QUARAROConflictDetected handlers find
                    // lists of strings there.
                    ConflictDetectedEventArgs e1 = new ConflictDetectedEventArgs(info1.LocalProvider, info1.RemoteProvider, info1.LocalId, info1.RemoteId, info1.LocalUri, info1.RemoteUri, localChange, remoteChange, info1.LocalChangeTime, info1.RemoteChangeTime, ObjectType, info1.LocalItemInfoList, info1.RemoteItemInfoList);
                    cList.Add(e1);
                }

                // The handler fills ackList and may set error. Each answer is then converted back
                // to the QUARARO types.
                QUARAROConflictDetected(this, partnerId, cList, ref ackList, ref error);

                // Answers are copied in order; an action other than the five mapped ones leaves
                // resolveItem.Action at its default.
                for (int i = 0; i < ackList.Count; i++)
                {
                    ConflictResolutionSave ackItem = ackList[i];
                    QUARARO.ConflictResolutionSave resolveItem = new QUARARO.ConflictResolutionSave();
                    switch (ackItem.Action)
                    {
                        case SyncConflictResolutionAction.LastWriteWin:
                            resolveItem.Action = QUARARO.SyncConflictResolutionAction.LastWriteWin;
                            break;
                        case SyncConflictResolutionAction.Merge:
                            resolveItem.Action = QUARARO.SyncConflictResolutionAction.Merge;
                            break;
                        case SyncConflictResolutionAction.LocalWins:
                            resolveItem.Action = QUARARO.SyncConflictResolutionAction.LocalWins;
                            break;
                        case SyncConflictResolutionAction.DeviceWins:
                            resolveItem.Action = QUARARO.SyncConflictResolutionAction.DeviceWins;
                            break;
                        case SyncConflictResolutionAction.Skip:
                            resolveItem.Action = QUARARO.SyncConflictResolutionAction.Skip;
                            break;
                    }
                    resolveItem.LocalId = ackItem.LocalId;
                    resolveItem.RemoteId = ackItem.RemoteId;
                    conflictRes.Add(resolveItem);
                }
            }
        }

        private void QUARAROServerInstance_SyncError(object sender, string partnerId, int error)
        {
            // Unlike MErrorReport, codes go out unchanged, and a missing subscriber only logs the
            // code in hex.
            Exception ex = new Exception("QUARARO SyncError");
            if (ErrorReport != null)
            {
                ErrorReport(sender, error, ex);
            }
            else
            {
                Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, MethodBase.GetCurrentMethod().Name + ", ErrorReport is not connected. Get error code: " + string.Format("0x{0:X4}", error));
            }
        }

        private void QUARAROServerInstance_MErrorReport(object sender, string partnerId, int error)
        {
            // Codes 0x6001 to 0x6008 inclusive are dropped without any report.
            if (error >= 0x6001 && error <= 0x6008)
            {
                return;
            }

            // Some server codes are renumbered before reporting. The listed low codes move into
            // the 0x7000 range, so 0x0001 becomes 0x7001 and 0x0018 becomes 0x7018, while 0x3000,
            // 0x3001 and 0x3002 become 0x3006, 0x3005 and 0x3004. Any other code, such as 0x0004,
            // passes unchanged.
            switch (error)
            {
                case 0x0001:
                    error = 0x7001;
                    break;
                case 0x0002:
                    error = 0x7002;
                    break;
                case 0x0003:
                    error = 0x7003;
                    break;
                case 0x0005:
                    error = 0x7005;
                    break;
                case 0x0006:
                    error = 0x7006;
                    break;
                case 0x0007:
                    error = 0x7007;
                    break;
                case 0x0008:
                    error = 0x7008;
                    break;
                case 0x000A:
                    error = 0x700A;
                    break;
                case 0x000B:
                    error = 0x700B;
                    break;
                case 0x000F:
                    error = 0x700F;
                    break;
                case 0x0018:
                    error = 0x7018;
                    break;
                case 0x3000:
                    error = 0x3006;
                    break;
                case 0x3001:
                    error = 0x3005;
                    break;
                case 0x3002:
                    error = 0x3004;
                    break;
                default:
                    break;
            }

            Exception ex = new Exception("QUARARO MErrorReport");
            if (ErrorReport != null)
            {
                ErrorReport(sender, error, ex);
            }
            else
            {
                // Unlike QUARAROServerInstance_SyncError, a missing subscriber here makes the code an
                // exception, which is thrown on the server's calling thread.
                throw new Exception(string.Format("0x{0:X4}", error) + " " + ex.Message);
            }
        }

        private void QUARAROServerInstance_SkippedItemsReport(object sender, string partnerId, List<QUARARO.SkippedItem> skippedItems)
        {
            // Appends each reported item as a SkipItemInfo. Nothing is cleared here, so reports
            // accumulate until a sync start or an Initial status clears the list.
            for (int i = 0; i < skippedItems.Count; ++i)
            {
                QUARARO.SkippedItem tmpSkippedItem = skippedItems[i];
                SkipItemInfo sii = new SkipItemInfo(tmpSkippedItem.URI, tmpSkippedItem.Info, tmpSkippedItem.ErrorCode);
                this.skippedItems.Add(sii);
            }
        }

        #endregion

        public static bool GetItemDifferenceInfo(SyncData.TransferObjectType ObjectType, object LocalObject, object RemoteObject, ref List<string> LocalItemInfoList, ref List<string> RemoteItemInfoList)
        {
            // For contacts and calendar records, fills the two lists through the record type's
            // difference method. A missing object is replaced by an empty record so the comparison
            // can run, and its list is cleared afterwards; for a delete conflict with no local
            // object, LocalItemInfoList ends empty. Files return true with the lists untouched,
            // while other types and any exception return false.
            switch (ObjectType)
            {
                case SyncData.TransferObjectType.Contact:
                    try
                    {
                        bool newLocalContact = false;
                        bool newRemoteContact = false;
                        BraraRo.ContactRecord localContact = LocalObject as BraraRo.ContactRecord;
                        BraraRo.ContactRecord remoteContact = RemoteObject as BraraRo.ContactRecord;
                        if (localContact == null)
                        {
                            localContact = new BraraRo.ContactRecord();
                            newLocalContact = true;
                        }
                        if (remoteContact == null)
                        {
                            remoteContact = new BraraRo.ContactRecord();
                            newRemoteContact = true;
                        }
                        BraraRo.ContactRecord.GetContactRecordDifferenceInfo(localContact, remoteContact, ref LocalItemInfoList, ref RemoteItemInfoList);
                        if (newLocalContact)
                        {
                            LocalItemInfoList.Clear();
                        }
                        if (newRemoteContact)
                        {
                            RemoteItemInfoList.Clear();
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + ((ex.InnerException != null) ? ex.InnerException.StackTrace : "NONE")
                            );
                        return false;
                    }
                case SyncData.TransferObjectType.Calendar:
                    try
                    {
                        bool newLocalCalender = false;
                        bool newRemoteCalender = false;
                        CalendarRecord localCalender = LocalObject as CalendarRecord;
                        CalendarRecord remoteCalender = RemoteObject as CalendarRecord;
                        if (localCalender == null)
                        {
                            localCalender = new CalendarRecord();
                            newLocalCalender = true;
                        }
                        if (remoteCalender == null)
                        {
                            remoteCalender = new CalendarRecord();
                            newRemoteCalender = true;
                        }
                        CalendarRecord.GetCalendarRecordDifferenceInfo(localCalender, remoteCalender, ref LocalItemInfoList, ref RemoteItemInfoList);
                        if (newLocalCalender)
                        {
                            LocalItemInfoList.Clear();
                        }
                        if (newRemoteCalender)
                        {
                            RemoteItemInfoList.Clear();
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.ERROR, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace
                            + "\r\nInnerException: " + ((ex.InnerException != null) ? ex.InnerException.Message : "NONE")
                            + "\r\nInnerStackTrace: " + ((ex.InnerException != null) ? ex.InnerException.StackTrace : "NONE")
                            );
                        return false;
                    }
                case SyncData.TransferObjectType.File:
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region SubClass
        /// <summary>
        /// Sub class to store the information of sync pair, won't operate DB at all
        /// </summary>
        public class PairInfo
        {
            /// <summary>
            /// Cached copy of one table row, filled by UpdatePairsInfo and CreatePair. lastSyncTime
            /// is DateTime.MinValue for a pair that never synced, and password is String.Empty when
            /// the column is null.
            /// </summary>
            public ScheduleSync schedule;
            public string pairID = String.Empty;
            public string localApp = String.Empty;
            public string device = String.Empty;
            public string password = String.Empty;
            public string syncType = String.Empty;
            public DateTime lastSyncTime = DateTime.MinValue;
            /// <summary>
            /// Empty until the row is loaded from the table. An empty value, like "None", means no
            /// default in DestinationCallbacks_ItemConflicting.
            /// </summary>
            public string defaultAction = String.Empty;

            public PairInfo()
            {
            }
        }

        /// <summary>
        /// Sub class to store all providers of one specific sync pair.
        /// </summary>
        private class ProviderPair
        {
            /// <summary>
            /// Groups the two providers of one pair with the cached PairInfo they were built from;
            /// the Delete methods match on that reference.
            /// </summary>
            public SyncProvider Local;
            public SyncProvider Remote;
            public PairInfo pairInfo;

            public ProviderPair()
            {
            }
        }

        private class SyncThreadParameters
        {
            /// <summary>
            /// Carries SyncPair's arguments into SyncPairThread through the single object parameter
            /// of Thread.Start.
            /// </summary>
            public string Pid;
            public bool Slow;
            public bool Cleanup;

            public SyncThreadParameters(string pid, bool slow, bool cleanup)
            {
                this.Pid = pid;
                this.Slow = slow;
                this.Cleanup = cleanup;
            }
        }

        #endregion

        #region Delegate
        /// <summary>
        /// The int is the engine's error code, as passed by providers, by SyncPair, or after
        /// MErrorReport's renumbering.
        /// </summary>
        public delegate void ErrorReportHandler(object sender, int error, Exception excep);
        public delegate void ConflictDetectedEventHandler(object sender, ConflictDetectedEventArgs e);
        public delegate void UpdateLocalProgressReportHandler(object sender, string type, int nth, int total);
        public delegate void QUARAROStatusChangeEventHandler(object sender, string partner, QUARAROStatus status, string appType, string syncType, string itemName, int progress);
        /// <summary>
        /// Handlers add one entry to conflictRes per answered conflict, matched by LocalId and
        /// RemoteId. They may also set error, which is passed back to the server through
        /// QUARAROServerInstance_Conflict.
        /// </summary>
        public delegate void QUARAROConflictDetectedHandler(object sender, string partner, List<ConflictDetectedEventArgs> conflictInfo, ref List<ConflictResolutionSave> conflictRes, ref QUARARO.ErrorCode error);
        #endregion

    }

}
