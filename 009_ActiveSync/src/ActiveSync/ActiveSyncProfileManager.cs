/*
 * Keeps the list of ActiveSync profiles for Windows Mobile phones reached over Wi-Fi and drives
 * their connection to the PC. The constructor loads saved profiles from ProfileInfoStore, attaches
 * handlers to the Wi-Fi peer managers, and watches a state file whose three lines give the current
 * IP, connection status and error. Peer events add profiles and mark them connected or not. Sync,
 * or a trigger from the phone itself, starts a handshake whose replies arrive in
 * addpManager_InitSyncDone; that handler steps _SyncState along, prepares ActiveSync on the PC and
 * sends StartTcp down a named pipe. Deleting a profile whose phone is present waits for the peer
 * manager's ProfileDeleteDone reply, with the pending profile held in _ProfileToDelete.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Text;

using Plugin;
using EvreLinInterface;
using ADDP;
using Utilities;
using UIControls;
using ProfileInfoStoreNS;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;


namespace ActiveSync
{
    /// <summary>
    /// ActiveSync plug-in的接口實做。OS部分
    /// </summary>
    public class ActiveSyncProfileManager : ProfileManager
    {
        #region members

        /// <summary>
        /// Only peer managers whose GetConnectionInterface returns one of these names get this
        /// class's handlers in the constructor. GetConnectionInterfaces returns this same array
        /// object, not a copy.
        /// </summary>
        private string[] _ConnectionInterfaces = new string[] { "WiFi" };
        /// <summary>
        /// 系統彙總身份資訊列表
        /// </summary>
        private static ActiveSyncProfileManager _Instance;

        /// <summary>
        /// Holds only ActiveSyncProfile objects, added from the store in the constructor and by
        /// _PeerAdded. That is what lets the foreach loops below cast each element to
        /// ActiveSyncProfile.
        /// </summary>
        private ArrayList _Profiles;
        /// <summary>
        /// 通知sync進度的回呼函式
        /// </summary>
        private ProgressReport _progress_report_func;
        /// <summary>
        /// 通知檔案衝突的回呼函式
        /// </summary>
        private ConflictHandle _conflict_handle_func;
        /// <summary>
        /// 通知錯誤的回呼函式
        /// </summary>
        private ErrorReport _error_report_func;
        /// <summary>
        /// 有新增會亮
        /// </summary>
        public event EventHandler ProfileAdded;
        /// <summary>
        /// 刪除會亮
        /// </summary>
        public event EventHandler ProfileRemoved;
        /// <summary>
        /// 設備連接狀態改變時觸發，如連線或斷線。
        /// </summary>
        public event EventHandler NotifyProfileChanged;
        /// <summary>
        /// WiFi State改變時觸發，如改變IP
        /// </summary>
        public event EventHandler WiFiStateChanged;

        private bool _FirstPeerConnected = true;

        /// <summary>
        /// Step of the current handshake cycle. addpManager_InitSyncDone reads it to know which
        /// request a PROCESSING success answers: INIT_PIM, INIT_BUSY or INIT_FINISH.
        /// </summary>
        private SyncState _SyncState;

        /// <summary>
        /// Peer of the handshake cycle in progress, set by Sync or _ClientTriggerSync and cleared
        /// when the cycle ends or fails. While it is non-null Sync refuses to start another cycle,
        /// and the InitSyncDone handler sends every step to this peer's manager.
        /// </summary>
        private ADDPPeer _CurrentClientTriggerPeer;
        /// <summary>
        /// Used only on major version 6, to write the ActiveSync registry settings and restart its
        /// service.
        /// </summary>
        private EvreLinInterfaceWrapper _InterfaceWrapper;

        /// <summary>
        /// A shared store instance; the constructor opens it, and each add, edit or delete here
        /// saves it at once.
        /// </summary>
        private ProfileInfoStore _profileStore = ProfileInfoStore.Instance;

        /// <summary>
        /// Root folder that SHGetFolderPath writes in the constructor; the state file lives two
        /// folders below it, and ReadFile appends that relative path on each read.
        /// </summary>
        private StringBuilder _WiFiSyncStatePath;
        /// <summary>
        /// Last values read from the state file, or the no-connection defaults when the file is
        /// missing, unreadable, deleted or renamed. ReadFile compares against these to decide
        /// whether to raise WiFiStateChanged, and Sync and the handshake treat any status other
        /// than NO_CONN as busy.
        /// </summary>
        private string _CurrentIP;
        private ConnectionStatus _CurrentStatus;
        private ConnectionError _CurrentError;

        /// <summary>
        /// Profile whose removal waits for the peer manager's ProfileDeleteDone reply; null when no
        /// such removal is pending.
        /// </summary>
        private ActiveSyncProfile _ProfileToDelete;
        #endregion

        /// <summary>
        /// 一進來就建身份列表
        /// </summary>

        public ActiveSyncProfileManager()
        {
            // Order in the constructor matters. Saved profiles are loaded before the peer handlers
            // are attached, so a peer event arriving afterwards can be matched against saved
            // GUIDs. The Wi-Fi fields get their defaults before ReadFile, so its first comparison
            // has values to compare with.
            _Profiles = new ArrayList();

            _InterfaceWrapper = new EvreLinInterfaceWrapper(); ;
            _ProfileToDelete = null;

            _CurrentClientTriggerPeer = null;
            // Only the first instance becomes the one GetInstance returns.
            if (_Instance == null)
            {
                _Instance = this;
            }
            // The UI manager lists the profiles' UIs; the Wi-Fi panels that they make come back here.
            ActiveSyncProfileUIManager.GetInstance().NotifyConfigurationPanelCreated += new EventHandler(_ConfigurationPanelCreated);
            // Load profiles from DB.
            // So far the ActiveSyncProfile only stored in DB, 
            // not scan from OS, not like BT.
            _profileStore.OpenProfileInfoStore();
            // A failure partway through the store's enumeration is logged, and the profiles added
            // before it stay in the list.
            try
            {
                foreach (ProfileInfo pi in _profileStore)
                {
                    // Entries for other targets in the shared store are skipped. The fourth
                    // constructor argument is false here, while _PeerAdded passes true for a phone
                    // it has just found.
                    if (pi.OSType == ProfileInfo.TargetType.ACTIVESYNC)
                    {
                        ActiveSyncProfile profile = new ActiveSyncProfile(pi.ProfileName, pi.Id, pi.ProfileType,
                                                                          false, pi.Password);
                        _Profiles.Add(profile);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("ActiveSync", Level.ERROR, "When enumerate ActiveSync profiles: " + e.Message);
            }
            // If found ADDP PeerManager, register handler to get WiFi clients.
            foreach (PeerManager peerManager in PeerManagerLoader.PeerManagers)
            {
                // The nested loop attaches handlers only to managers that serve an interface in
                // _ConnectionInterfaces. Each capability interface a manager implements adds its
                // own events, so a manager that implements none of them still reports added peers.
                foreach (string connectionInterface in _ConnectionInterfaces)
                {
                    if (connectionInterface == peerManager.GetConnectionInterface())
                    {
                        peerManager.PeerAdded += new EventHandler(_PeerAdded);
                        if (peerManager is IConnectablePeerManager)
                        {
                            IConnectablePeerManager connectablePeerManager = peerManager as IConnectablePeerManager;
                            connectablePeerManager.PeerConnected += new EventHandler(_PeerConnected);
                            connectablePeerManager.PeerDisconnected += new EventHandler(_PeerDisconnected);
                        }
                        if (peerManager is IClientTriggerSyncPeerManager)
                        {
                            IClientTriggerSyncPeerManager clientTriggerSyncPeerManager = peerManager as IClientTriggerSyncPeerManager;
                            clientTriggerSyncPeerManager.ClientTriggerSync += new EventHandler(_ClientTriggerSync);
                        }

                        // ProfileDeleteDone completes the two-step deletion that Delete starts for
                        // a profile whose phone is present.
                        if (peerManager is IProfileExchangePeerManager)
                        {
                            IProfileExchangePeerManager pepm = peerManager as IProfileExchangePeerManager;
                            pepm.ProfileDeleteDone += new EventHandler(pepm_ProfileDeleteDone);
                        }

                    }
                }
            }
            // These defaults mean no Wi-Fi link; ReadFile keeps them when the state file is
            // absent.
            _CurrentIP = "0.0.0.0";
            _CurrentStatus = ConnectionStatus.NO_CONN;
            _CurrentError = ConnectionError.NO_CONN_ERROR;

            // Gives 260 characters of room for the folder path that the shell call writes into
            // this builder.
            _WiFiSyncStatePath = new StringBuilder(260);
            SHGetFolderPath(IntPtr.Zero, 35, IntPtr.Zero, 0, _WiFiSyncStatePath);
            // observe WiFiSync.file 's change
            ReadFile();
            // ReadFile runs before the watcher is set up because it creates the watched folder
            // when that folder is missing, and FileSystemWatcher refuses a Path that does not
            // exist. After that, the watcher re-reads the file on each change and resets to
            // defaults when the file is deleted or renamed away.
            FileSystemWatcher fsw = new FileSystemWatcher();
            fsw.Path = Path.Combine(_WiFiSyncStatePath.ToString(), "Alririo", "EvreLin");
            fsw.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
            fsw.Filter = "WiFiSync.state";
            fsw.Changed += new FileSystemEventHandler(fsw_Changed);
            fsw.Deleted += new FileSystemEventHandler(fsw_Deleted);
            fsw.Renamed += new RenamedEventHandler(fsw_Renamed);
            fsw.EnableRaisingEvents = true;
        }

        void monitor_Error(object sender, ErrorEventArgs e)
        {
        }

        void monitor_RegChanged(object sender, EventArgs e)
        {
        }


        #region ProfileManager interface
        /// <summary>
        /// Returns the first instance built, or null before any constructor has run.
        /// </summary>
        public static ProfileManager GetInstance()
        {
            return _Instance;
        }

        public string[] GetConnectionInterfaces()
        {
            return _ConnectionInterfaces;
        }

        public Array GetProfiles()
        {
            // Copies the list into a new Profile[] array, so callers get a snapshot that later
            // adds and removals do not change.
            return _Profiles.ToArray(typeof(Profile));
        }

        /// <summary>
        /// Delete has two paths. A profile without a Peer is removed at once: ProfileRemoved is
        /// raised first, then the store entry and pairing are deleted, and the profile leaves both
        /// this list and the UI manager's list. A profile with a Peer first has its Wi-Fi link
        /// stopped if its status shows one. It is then remembered in _ProfileToDelete while the
        /// peer manager is asked to delete it on the phone, and the local removal happens in
        /// pepm_ProfileDeleteDone. A profile not in the list is ignored.
        /// </summary>
        public void Delete(Profile profile)
        {
            // Check profile is in the group or not.
            if (_Profiles.Contains(profile))
            {
                ActiveSyncProfile _profile = profile as ActiveSyncProfile;
                if (_profile.Peer == null)
                {
                    if (ProfileRemoved != null)
                    {
                        ProfileEventArgs args = new ProfileEventArgs(profile);
                        ProfileRemoved(this, args);
                    }
                    _profileStore.DeleteProfileInfo(profile.GetGUID());
                    _profileStore.SaveProfileInfoStore();
                    ADDPPeerManager pepm = ADDPPeerManager.GetInstance();
                    pepm.DeletePairing(profile.GetGUID());
                    _Profiles.Remove(profile);
                    ActiveSyncProfileUIManager.GetInstance().GetProfileUIs().Remove(_profile.ProfileUI);
                    return;
                }

                // The link is stopped only when the profile's status shows one; a profile at
                // NO_CONN skips the pipe round-trip.
                if (_profile.Status != ConnectionStatus.NO_CONN)
                {
                    _StopTcp(_profile);
                }
                if (_profile.Peer != null)
                {
                    ADDPPeerManager pepm = ADDPPeerManager.GetInstance();
                    ADDPPeer peer = _profile.Peer as ADDPPeer;
                    // Set before DeleteProfile is called, so the reply handled in
                    // pepm_ProfileDeleteDone finds the pending profile even if it arrives during
                    // the call.
                    _ProfileToDelete = _profile;
                    pepm.DeleteProfile(peer.Guid.ToString());
                }
            }
        }

        /// <summary>
        /// Tells the Wi-Fi link's driver to drop the profile's phone.
        /// </summary>
        private void _StopTcp(ActiveSyncProfile profile)
        {
            // Opens a new client connection to the driver's control pipe on each call and sends a
            // text command naming the phone's IP. The profile's Peer must be an ADDPPeer, since
            // the IP is taken from it. If the pipe cannot be opened, the command is dropped and
            // only logged; a send error shows the driver error dialog.
            NamedClientPipe pipe = new NamedClientPipe();
            pipe.PipeName = "\\\\.\\Pipe\\TCP_CONN_CTRL";
            pipe.Connect();
            if (pipe.Connected)
            {
                try
                {
                    // The command is the word StopTcp, a space, the peer's IP text and a trailing
                    // NUL character, the same form StartTcp uses in addpManager_InitSyncDone.
                    pipe.SendMessage("StopTcp " + ((ADDPPeer)profile.Peer).Ip + '\0');
                }
                catch (Exception e)
                {
                    ErrorDialog.Show(StringTable.ActiveSync_ActiveSyncProfileManager_InitDriverFail, StringTable.ActiveSync_ActiveSyncProfileManager_Warning, ErrorIcon.Error);
                    Log.WriteLog("ActiveSync", Level.INFO, "Send pipe disconnect message error:" + e.Message);
                }
                Log.WriteLog("ActiveSync", Level.INFO, "Send pipe disconnect message success");
            }
            else
            {
                Log.WriteLog("ActiveSync", Level.INFO, "Can't connect pipe, do not send message");
            }
        }

        /// <summary>
        /// A Wi-Fi panel made by a profile's UI: its profile drives the Disconnect button, which
        /// asks here to drop the phone.
        /// </summary>
        private void _ConfigurationPanelCreated(object sender, EventArgs e)
        {
            // Links the new panel to each profile whose GUID matches the panel's ID, then
            // subscribes to the panel's ClientPipeHelper event whether or not a profile matched.
            // The cast requires each panel sent here to be an ActiveSyncProfileConfigurationPanel.
            ProfileConfigPanelEventArgs args = (ProfileConfigPanelEventArgs)e;
            foreach (ActiveSyncProfile profile in _Profiles)
            {
                if (profile.GetGUID() == args.ID)
                    profile.SetPanel(args.ConfigPanel);
            }
            ((ActiveSyncProfileConfigurationPanel)args.ConfigPanel).ClientPipeHelper += new EventHandler(_ClientPipeHelper);
        }

        private void _ClientPipeHelper(object sender, EventArgs e)
        {
            // The event arguments carry the profile UI; the profile it returns is the one whose
            // link _StopTcp stops.
            _StopTcp((ActiveSyncProfile)((ClientPipeHelperEventArgs)e).ActiveSyncProfileUI.GetProfile());
        }

        /// <summary>
        /// Sync only starts the connection: it returns false in every path, and the outcome of the
        /// handshake arrives later in addpManager_InitSyncDone. Profiles of any other type are
        /// rejected at once.
        /// </summary>
        public bool Sync(Plugin.Profile profile, ProfileOptions option, ProgressReport progress_report_func, ConflictHandle conflict_handle_func, ErrorReport error_report_func)
        {
            if (!(profile is ActiveSyncProfile))
                return false;
            // Refused with a warning when CeGetDeviceId reports a nonzero id, when another
            // handshake cycle holds _CurrentClientTriggerPeer, or when the Wi-Fi state file shows
            // any status other than NO_CONN.
            if (CEUtilWrapper.CeGetDeviceId() != 0 || _CurrentClientTriggerPeer != null || _CurrentStatus != ConnectionStatus.NO_CONN)
            {
                MessageBox.Show(StringTable.ActiveSync_ActiveSyncProfileManager_LocalAlreadyConnected,
                    StringTable.ActiveSync_ActiveSyncProfileManager_Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            ActiveSyncProfile activeSyncProfile = profile as ActiveSyncProfile;
            // A profile whose Peer is null or not an ADDPPeer, for example after _PeerDisconnected
            // cleared it, does nothing here and still returns false.
            if (activeSyncProfile.Peer is ADDPPeer)
            {
                ADDPPeer target = (ADDPPeer)activeSyncProfile.Peer;
                ADDPPeerManager addpPeerManager = (ADDPPeerManager)activeSyncProfile.Peer.GetPeerManager();
                _CurrentClientTriggerPeer = target;
                // The handler is attached before Connect so the handshake reply reaches it;
                // CONNECTING marks the start of the cycle.
                addpPeerManager.InitSyncDone += new EventHandler(addpManager_InitSyncDone);
                _SyncState = SyncState.CONNECTING;
                addpPeerManager.Connect(target);
            }
            return false;
        }

        public void CancelSync(Profile profile)
        {
        }

        public bool SupportSync()
        {
            return false;
        }

        #endregion

        #region _peermgr eventhandler

        /*

         * 在peer mgr加入peer，執行此段程式
         * 邏輯是先找出加入的peer是否為ActiveSyncProfile，
         *    是的話，看之前有沒有儲存  
         * 1.是：不做任何事
         * 2.否：新增一個ActiveSyncProfile
         *       加入的peer設定到新ActiveSyncProfile中
         *       再通知ProfileManager，使資料秀出

        */

        private void _PeerAdded(object sender, EventArgs e)
        {
            // Reacts only to ADDP peers that report WIN_MOBILE; other peers, and phones whose GUID
            // already has a profile, are left alone. For a saved profile, the Peer is set by
            // _PeerConnected instead. A new phone gets a profile that is saved to the store, then
            // added to the list, then announced through ProfileAdded.
            PeerEventArgs args = (PeerEventArgs)e;
            if (args.peer is ADDPPeer)
            {
                ADDPPeer addpPeer = (ADDPPeer)args.peer;
                ActiveSyncProfile activeSyncProfile = null;
                bool newProfile = true;
                if (addpPeer.OSType != OSType.WIN_MOBILE)
                {
                    return;
                }
                // GUIDs are compared as strings, with the peer's Guid turned into text by
                // ToString.
                foreach (ActiveSyncProfile profile in _Profiles)
                {
                    if (profile.GetGUID() == addpPeer.Guid.ToString())
                    {
                        activeSyncProfile = profile;
                        newProfile = false;
                        break;
                    }
                }
                if (newProfile)
                {
                    // The new profile takes the phone's name, GUID text, peer type and connection
                    // interface, and gets the peer attached at once.
                    activeSyncProfile = new ActiveSyncProfile(addpPeer.GetName(), addpPeer.Guid.ToString(), (ProfileType)args.peer.GetPeerType(), true, addpPeer.GetPeerManager().GetConnectionInterface());
                    activeSyncProfile.Peer = addpPeer;
                    ProfileInfo pi = activeSyncProfile.ProfileInfo;
                    // Saved before the list add and the event, so the store already holds the
                    // profile when ProfileAdded listeners run.
                    _profileStore.SetProfileInfo(pi);
                    _profileStore.SaveProfileInfoStore();
                    _Profiles.Add(activeSyncProfile);
                    if (ProfileAdded != null)
                    {
                        ProfileAdded(this, new ProfileEventArgs(activeSyncProfile));
                    }
                }
            }
        }

        /*
         * 在peer mgr連線成功，執行此段程式
         * 邏輯是找出連線的設備位於savedProfile中
        */

        private void _PeerConnected(object sender, EventArgs e)
        {
            // Marks each profile with a matching GUID as connected and attaches the peer. The loop
            // does not stop at the first match, so duplicates are all updated, and
            // NotifyProfileChanged is raised once per match.
            PeerEventArgs args = e as PeerEventArgs;
            if (args.peer is ADDPPeer)
            {
                ADDPPeer addpPeer = args.peer as ADDPPeer;
                foreach (ActiveSyncProfile profile in _Profiles)
                {
                    if (addpPeer.Guid.ToString() == profile.GetGUID())
                    {
                        profile.Connected = true;
                        profile.Peer = addpPeer;
                        if (NotifyProfileChanged != null)
                        {
                            NotifyProfileChanged(this, new ProfileEventArgs(profile));
                        }
                    }
                }
            }
        }

        /*
         * 在peer mgr斷線，執行此段程式
         * 邏輯是在savedProfile中找所斷線的設備
        */

        private void _PeerDisconnected(object sender, EventArgs e)
        {
            // Reverse of _PeerConnected. Clearing Peer is what later sends Delete down its
            // immediate-removal path and makes Sync do nothing for this profile.
            PeerEventArgs args = e as PeerEventArgs;
            if (args.peer is ADDPPeer)
            {
                ADDPPeer addpPeer = args.peer as ADDPPeer;
                foreach (ActiveSyncProfile profile in _Profiles)
                {
                    if (addpPeer.Guid.ToString() == profile.GetGUID())
                    {
                        profile.Connected = false;
                        profile.Peer = null;
                        if (NotifyProfileChanged != null)
                        {
                            NotifyProfileChanged(this, new ProfileEventArgs(profile));
                        }
                    }
                }
            }
        }

        private void _ClientTriggerSync(object sender, EventArgs e)
        {
            // Handles a phone's own request to sync, accepted only from an ADDPPeerManager sender
            // and a WIN_MOBILE peer. The busy checks for this path happen later, in the
            // HANDSHAKING branch of addpManager_InitSyncDone, which then answers ASFILE_BUSY.
            PeerEventArgs args = e as PeerEventArgs;
            if (sender is ADDPPeerManager)
            {
                ADDPPeer addpPeer = args.peer as ADDPPeer;
                if (addpPeer.OSType == OSType.WIN_MOBILE)
                {
                    ADDPPeerManager addpPeerManager = (ADDPPeerManager)addpPeer.GetPeerManager();
                    _CurrentClientTriggerPeer = addpPeer;
                    // Removing the handler before adding it keeps a single subscription. Delegate
                    // removal matches by target and method, so a handler left from an earlier
                    // cycle is dropped first and the reply is not handled twice.
                    addpPeerManager.InitSyncDone -= new EventHandler(addpManager_InitSyncDone);
                    addpPeerManager.InitSyncDone += new EventHandler(addpManager_InitSyncDone);
                    _SyncState = SyncState.CONNECTING;
                    addpPeerManager.Connect(addpPeer);
                    Log.WriteLog("ActiveSync", Level.INFO, "Receive ClientTrigger, call ADDPManager.Connect");
                }

            }
        }

        private void addpManager_InitSyncDone(object sender, EventArgs e)
        {
            // This handler is a state machine driven by the peer manager's replies. A HANDSHAKING
            // success picks the first request: ASFILE_NOT_INSTALL or ASFILE_BUSY with state
            // INIT_BUSY, or PIM_CONTACT with state INIT_PIM. A HANDSHAKING failure ends the cycle.
            // A PROCESSING success moves INIT_PIM or INIT_BUSY to INIT_FINISH by sending
            // END_SERVICESYNC, and the success that answers INIT_FINISH ends the cycle. Each end
            // detaches this handler and clears _CurrentClientTriggerPeer, so that peer must stay
            // set for as long as the cycle runs.
            ADDPInitSyncEventArgs args = e as ADDPInitSyncEventArgs;
            if (args.InitSyncType == ADDPInitSyncType.HANDSHAKING)
            {
                if (args.InitSyncStatus == ADDPInitSyncStatus.SUCCESS)
                {
                    // Checked before the busy test, so a PC without ActiveSync answers
                    // ASFILE_NOT_INSTALL even when it is also busy. IsActiveSyncInstalled caches
                    // its answer after the first check.
                    if (!IsActiveSyncInstalled)
                    {
                        Log.WriteLog("ActiveSync", Level.INFO, "ActiveSync not installed");
                        _SyncState = SyncState.CONNECTED;
                        // INIT_BUSY makes the next PROCESSING success go straight to
                        // END_SERVICESYNC, without touching the registry or the pipe.
                        _SyncState = SyncState.INIT_BUSY;
                        ADDPPeerManager addpManager = _CurrentClientTriggerPeer.GetPeerManager() as ADDPPeerManager;
                        addpManager.InitSync(_CurrentClientTriggerPeer, ADDPInitSyncContentType.ASFILE_NOT_INSTALL);
                        return;
                    }
                    // Repeats two of the conditions Sync checks, since a phone-triggered cycle
                    // reaches this point without passing through Sync; the log line records which
                    // condition applied.
                    if (CEUtilWrapper.CeGetDeviceId() != 0 || _CurrentStatus != ConnectionStatus.NO_CONN)
                    {
                        if (CEUtilWrapper.CeGetDeviceId() != 0)
                        {
                            Log.WriteLog("ActiveSync", Level.INFO, "Receive Connect Success but busy (DeviceID != 0), call InitSync busy");
                        }
                        else
                        {
                            Log.WriteLog("ActiveSync", Level.INFO, "Receive Connect Success but busy (Connection in progress), call InitSync busy");
                        }
                        _SyncState = SyncState.CONNECTED;
                        _SyncState = SyncState.INIT_BUSY;

                        ADDPPeerManager addpManager = _CurrentClientTriggerPeer.GetPeerManager() as ADDPPeerManager;
                        addpManager.InitSync(_CurrentClientTriggerPeer, ADDPInitSyncContentType.ASFILE_BUSY);
                    }
                    else
                    {
                        Log.WriteLog("ActiveSync", Level.INFO, "Receive Connect Success, call InitSync Contact");
                        _SyncState = SyncState.CONNECTED;
                        // INIT_PIM is the only state whose PROCESSING success runs the full PC
                        // setup.
                        _SyncState = SyncState.INIT_PIM;
                        ADDPPeerManager addpManager = _CurrentClientTriggerPeer.GetPeerManager() as ADDPPeerManager;
                        addpManager.InitSync(_CurrentClientTriggerPeer, ADDPInitSyncContentType.PIM_CONTACT);
                    }
                }
                else if (args.InitSyncStatus == ADDPInitSyncStatus.NOT_PAIR_ERROR)
                {
                    // NOT_PAIR_ERROR and every other failure end the cycle: the user is told, the
                    // handler is detached and the peer is cleared, so a new Sync or trigger can
                    // start.
                    string message = String.Format("You connect to an unpaired device. Please delete the profile and pair again");
                    ErrorDialog.Show(message, StringTable.ActiveSync_ActiveSyncProfileManager_Warning, ErrorIcon.Error);
                    Log.WriteLog("ActiveSync", Level.INFO, "Receive Connect Unpair");
                    _SyncState = SyncState.CONNECT_FAIL;
                    _SyncState = SyncState.CANCELLED;
                    ADDPPeerManager addpManager = _CurrentClientTriggerPeer.GetPeerManager() as ADDPPeerManager;
                    addpManager.InitSyncDone -= new EventHandler(addpManager_InitSyncDone);
                    _CurrentClientTriggerPeer = null;
                }
                else
                {
                    string message = String.Format(StringTable.ActiveSync_ActiveSyncProfileManager_ConnectFail, _CurrentClientTriggerPeer.Name);
                    ErrorDialog.Show(message, StringTable.ActiveSync_ActiveSyncProfileManager_Warning, ErrorIcon.Error);
                    Log.WriteLog("ActiveSync", Level.INFO, "Receive Connect Fail");
                    _SyncState = SyncState.CONNECT_FAIL;
                    _SyncState = SyncState.CANCELLED;
                    ADDPPeerManager addpManager = _CurrentClientTriggerPeer.GetPeerManager() as ADDPPeerManager;
                    addpManager.InitSyncDone -= new EventHandler(addpManager_InitSyncDone);
                    _CurrentClientTriggerPeer = null;
                }
            }
            else if (args.InitSyncType == ADDPInitSyncType.PROCESSING)
            {
                if (args.InitSyncStatus == ADDPInitSyncStatus.SUCCESS)
                {
                    // Full setup for INIT_PIM: prepare ActiveSync on the PC for Wi-Fi, tell the
                    // driver to start TCP to the phone, open the desktop sync program, and only
                    // then send END_SERVICESYNC. Failures along the way are shown or logged, but
                    // they do not stop the END_SERVICESYNC step.
                    if (_SyncState == SyncState.INIT_PIM)
                    {
                        Log.WriteLog("ActiveSync", Level.INFO, "Receive Init Conect Succ");
                        _SyncState = SyncState.SYNC_PIM;
                        // On major version 5 the ActiveSync values are set in the registry
                        // directly. Each value is written only when it is missing or different,
                        // and any write sets restart so the ActiveSync processes are restarted
                        // afterwards. A value stored with another registry type makes its cast
                        // throw; the outer catch logs that and skips the rest of this block.
                        if (Environment.OSVersion.Version.Major == 5)
                        {
                            try
                            {
                                bool restart = false;
                                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows CE Services", true);
                                if (rk == null)
                                {
                                    rk = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows CE Services");
                                }
                                // GetValue returns null for a missing value, and the null test
                                // comes first, so the cast is reached only for a value that
                                // exists.
                                if (rk.GetValue("ConnectTypesAllowed") == null || 0xa != (int)rk.GetValue("ConnectTypesAllowed"))
                                {
                                    restart = true;
                                    rk.SetValue("ConnectTypesAllowed", 0xa, RegistryValueKind.DWord);
                                    Log.WriteLog("ActiveSync", Level.INFO, "Set ConnectTypesAllowed to 10");
                                }
                                if (rk.GetValue("Dual-Home") == null || 1 != (int)rk.GetValue("Dual-Home"))
                                {
                                    restart = true;
                                    rk.SetValue("Dual-Home", 1, RegistryValueKind.DWord);
                                    Log.WriteLog("ActiveSync", Level.INFO, "Set Dual-Home to 1");
                                }
                                // The != operator on strings compares text, not references, so a
                                // stored "Wi-Fi" counts as equal.
                                if (rk.GetValue("SerialPort") == null || "Wi-Fi" != (string)rk.GetValue("SerialPort"))
                                {
                                    restart = true;
                                    rk.SetValue("SerialPort", "Wi-Fi", RegistryValueKind.String);
                                    Log.WriteLog("ActiveSync", Level.INFO, "Set SerialPort to Wi-Fi");
                                }
                                rk.Close();
                                // Opening this LocalMachine key for writing needs rights to
                                // HKEY_LOCAL_MACHINE. Without them OpenSubKey or CreateSubKey
                                // throws and the outer catch logs it; the current-user values
                                // written above stay.
                                rk = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows CE Services\\ExtendedSerial\\{81EFB324-825A-48c5-A6AB-BD600D947799}", true);
                                if (rk == null)
                                {
                                    rk = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Windows CE Services\\ExtendedSerial\\{81EFB324-825A-48c5-A6AB-BD600D947799}");
                                }
                                // An empty name reads and writes the key's default value.
                                if (rk.GetValue("") == null || "Wi-Fi" != (string)rk.GetValue(""))
                                {
                                    restart = true;
                                    rk.SetValue("", "Wi-Fi", RegistryValueKind.String);
                                    Log.WriteLog("ActiveSync", Level.INFO, "Set Default value to Wi-Fi");
                                }
                                if (rk.GetValue("Disabled") == null || (int)rk.GetValue("Disabled") != 0)
                                {
                                    restart = true;
                                    rk.SetValue("Disabled", 0, RegistryValueKind.DWord);
                                    Log.WriteLog("ActiveSync", Level.INFO, "Set Disable to 0");
                                }
                                rk.Close();

                                // Running copies of both ActiveSync processes are killed by name,
                                // and the manager is started again from the 32-bit Program Files
                                // folder, with a 300 ms sleep before and after the start.
                                if (restart)
                                {
                                    Process[] processArray = Process.GetProcessesByName("wcesmgr");
                                    foreach (Process process in processArray)
                                    {
                                        process.Kill();
                                        Log.WriteLog("ActiveSync", Level.INFO, "Kill " + process);
                                    }
                                    processArray = Process.GetProcessesByName("wcescomm");
                                    foreach (Process process in processArray)
                                    {
                                        process.Kill();
                                        Log.WriteLog("ActiveSync", Level.INFO, "Kill " + process);
                                    }
                                    String programFilesPathOfX86 = null;
                                    // ProgramFiles(x86) is used when this process is 64-bit
                                    // (IntPtr.Size 8) or is a 32-bit process on 64-bit Windows,
                                    // which sets PROCESSOR_ARCHITEW6432. Otherwise plain
                                    // ProgramFiles is already the 32-bit folder.
                                    if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                                    {
                                        programFilesPathOfX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                                    }
                                    else
                                    {
                                        programFilesPathOfX86 = Environment.GetEnvironmentVariable("ProgramFiles");
                                    }
                                    try
                                    {
                                        Thread.Sleep(300);
                                        Process.Start(programFilesPathOfX86 + "\\Microsoft ActiveSync\\wcesmgr.exe", "");
                                        Thread.Sleep(300);
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.Message);
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLog("ActiveSync", Level.INFO, "Restart ActiveSync fail: " + ex.Message);
                            }
                        }
                        else if (Environment.OSVersion.Version.Major == 6 && _InterfaceWrapper.SetActiveSyncRegistry() != -1)
                        {
                            // On major version 6 the wrapper writes the registry settings, and the
                            // service is restarted unless that call returns -1. Versions other
                            // than 5 and 6 skip the PC setup entirely.
                            Log.WriteLog("ActiveSync", Level.INFO, "Restart service");
                            _InterfaceWrapper.StopActiveSyncService();
                            _InterfaceWrapper.StartActiveSyncService();
                        }
                        // A one-second pause comes before the pipe step, whichever setup branch
                        // ran. Then StartTcp with the handshake peer's IP goes to the same control
                        // pipe that _StopTcp uses.
                        Thread.Sleep(1000);
                        NamedClientPipe pipe = new NamedClientPipe();
                        pipe.PipeName = "\\\\.\\Pipe\\TCP_CONN_CTRL";
                        pipe.Connect();
                        if (pipe.Connected)
                        {
                            try
                            {
                                pipe.SendMessage("StartTcp " + _CurrentClientTriggerPeer.Ip + '\0');
                            }
                            catch (Exception ex)
                            {
                                ErrorDialog.Show(StringTable.ActiveSync_ActiveSyncProfileManager_InitDriverFail, StringTable.ActiveSync_ActiveSyncProfileManager_Warning, ErrorIcon.Error);
                                Log.WriteLog("ActiveSync", Level.INFO, "Send pipe message error:" + ex.Message);
                            }
                            Log.WriteLog("ActiveSync", Level.INFO, "Send pipe message success");

                            // After the send, the desktop sync program is opened with /show:
                            // wcesmgr.exe from the ActiveSync folder on major version 5, and
                            // wmdc.exe under the Windows folder on any other version.
                            if (Environment.OSVersion.Version.Major == 5)
                            {
                                String programFilesPathOfX86 = null;
                                if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                                {
                                    programFilesPathOfX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                                }
                                else
                                {
                                    programFilesPathOfX86 = Environment.GetEnvironmentVariable("ProgramFiles");
                                }
                                try
                                {
                                    Process.Start(programFilesPathOfX86 + "\\Microsoft ActiveSync\\wcesmgr.exe", "/show");
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show(ex.Message);
                                }
                            }
                            else
                            {
                                try
                                {
                                    Process.Start(@Environment.GetEnvironmentVariable("windir") + "\\WindowsMobile\\wmdc.exe", "/show");
                                }
                                catch (Exception exception)
                                {
                                    MessageBox.Show(exception.Message);
                                }
                            }
                        }
                        else
                        {
                            // Without the pipe, neither StartTcp nor the program launch happens,
                            // but END_SERVICESYNC is still sent below.
                            ErrorDialog.Show(StringTable.ActiveSync_ActiveSyncProfileManager_InitDriverFail, StringTable.ActiveSync_ActiveSyncProfileManager_Warning, ErrorIcon.Error);
                            Log.WriteLog("ActiveSync", Level.INFO, "Can't connect pipe, do not send message");
                        }
                        ADDPPeerManager addpManager = _CurrentClientTriggerPeer.GetPeerManager() as ADDPPeerManager;
                        // The state is set before InitSync, so the reply to END_SERVICESYNC, when
                        // it reaches this handler, lands in the INIT_FINISH branch.
                        _SyncState = SyncState.INIT_FINISH;
                        addpManager.InitSync(_CurrentClientTriggerPeer, ADDPInitSyncContentType.END_SERVICESYNC);
                    }
                    else if (_SyncState == SyncState.INIT_BUSY)
                    {
                        ADDPPeerManager addpManager = _CurrentClientTriggerPeer.GetPeerManager() as ADDPPeerManager;
                        _SyncState = SyncState.INIT_FINISH;

                        addpManager.InitSync(_CurrentClientTriggerPeer, ADDPInitSyncContentType.END_SERVICESYNC);
                    }
                    else if (_SyncState == SyncState.INIT_FINISH)
                    {
                        // Success of END_SERVICESYNC ends a normal cycle.
                        ADDPPeerManager addpManager = _CurrentClientTriggerPeer.GetPeerManager() as ADDPPeerManager;
                        addpManager.InitSyncDone -= new EventHandler(addpManager_InitSyncDone);
                        Log.WriteLog("ActiveSync", Level.INFO, "Receive InitFinish Succ");
                        _CurrentClientTriggerPeer = null;
                    }
                }
                else
                {
                    // An error code of 0 shows the remote-busy message; any other code shows the
                    // init-failure message naming the phone. The INIT_PIM_FAIL or INIT_BUSY_FAIL
                    // step is recorded, and the state then ends as CANCELLED.
                    int ErrorCode;
                    ErrorCode = args.ErrorCode;
                    if (ErrorCode == 0)
                    {
                        ErrorDialog.Show(StringTable.ActiveSync_ActiveSyncProfileManager_RemoteDeviceBusy, StringTable.ActiveSync_ActiveSyncProfileManager_Warning, ErrorIcon.Error);
                    }
                    else
                    {
                        string message = String.Format(StringTable.ActiveSync_ActiveSyncProfileManager_InitFail, _CurrentClientTriggerPeer.Name);
                        ErrorDialog.Show(message, StringTable.ActiveSync_ActiveSyncProfileManager_Warning, ErrorIcon.Error);
                    }
                    Log.WriteLog("ActiveSync", Level.INFO, "Receive Init PIM Fail");
                    if (_SyncState == SyncState.INIT_PIM)
                    {
                        _SyncState = SyncState.INIT_PIM_FAIL;
                    }
                    else if (_SyncState == SyncState.INIT_BUSY)
                    {
                        _SyncState = SyncState.INIT_BUSY_FAIL;
                    }
                    _SyncState = SyncState.CANCELLED;

                    ADDPPeerManager addpManager = _CurrentClientTriggerPeer.GetPeerManager() as ADDPPeerManager;
                    // The handler is detached before END_SERVICESYNC is sent, so a later reply to
                    // that request is not handled by this method, whose peer field is cleared
                    // right after.
                    addpManager.InitSyncDone -= new EventHandler(addpManager_InitSyncDone);
                    addpManager.InitSync(_CurrentClientTriggerPeer, ADDPInitSyncContentType.END_SERVICESYNC);
                    _CurrentClientTriggerPeer = null;
                }
            }
        }

        private void pepm_ProfileDeleteDone(object sender, EventArgs e)
        {
            // Finishes the deletion that Delete started, and ignores replies when no profile is
            // pending. DELETE_DONE and NOT_FOUND_ERROR both count as success, so a phone that no
            // longer had the profile still lets it be removed here; other statuses leave the
            // profile in place. _ProfileToDelete is cleared at the end of each handled reply.
            ADDPProfileDeleteDoneEventArgs args = e as ADDPProfileDeleteDoneEventArgs;
            if (_ProfileToDelete == null)
            {
                return;
            }
            if (args.Status == ADDPProfileDeleteDoneStatus.DELETE_DONE ||
                args.Status == ADDPProfileDeleteDoneStatus.NOT_FOUND_ERROR)
            {
                ActiveSyncProfile foundProfile = null;
                foreach (ActiveSyncProfile profile in _Profiles)
                {
                    // The pending profile must still be in the list, and its DeviceID must equal
                    // the replying peer's GUID text; a reply about another phone removes nothing.
                    if (profile == _ProfileToDelete && args.Peer.Guid.ToString() == _ProfileToDelete.DeviceID)
                    {
                        foundProfile = profile;
                        break;
                    }
                }
                if (foundProfile != null)
                {
                    // Removal follows the same order as the immediate path in Delete: event first,
                    // then store, pairing, list and UI list.
                    if (ProfileRemoved != null)
                    {
                        ProfileEventArgs profileEventArgs = new ProfileEventArgs(foundProfile);
                        ProfileRemoved(this, profileEventArgs);
                    }
                    _profileStore.DeleteProfileInfo(foundProfile.GetGUID());
                    _profileStore.SaveProfileInfoStore();
                    ADDPPeerManager pepm = ADDPPeerManager.GetInstance();
                    pepm.DeletePairing(foundProfile.GetGUID());
                    _Profiles.Remove(foundProfile);
                    ActiveSyncProfileUIManager.GetInstance().GetProfileUIs().Remove(foundProfile.ProfileUI);

                }
                else
                {
                    Log.WriteLog("ActiveSync", Level.INFO, "Find nothing to delete");
                    // The main window waits for ProfileRemoved to end the deletion it asked for.
                    if (ProfileRemoved != null)
                    {
                        ProfileRemoved(this, new ProfileEventArgs(null));
                    }
                }
            }
            else
            {
                // A failed remote delete still raises ProfileRemoved with a null profile, so
                // listeners see the request end while the profile stays.
                if (ProfileRemoved != null)
                {
                    ProfileEventArgs profileEventArgs = new ProfileEventArgs(null);
                    ProfileRemoved(this, profileEventArgs);
                }
            }
            _ProfileToDelete = null;
        }
        #endregion

        //add for support Edit function
        public void SaveProfile(ActiveSyncProfile profile)
        {
            // Writes the profile's current ProfileInfo into the store and saves the store at once;
            // the list and the UI are not touched.
            ProfileInfo pi = profile.ProfileInfo;
            _profileStore.SetProfileInfo(pi);
            _profileStore.SaveProfileInfoStore();
        }


        /*****WIFI******/
        private void fsw_Renamed(object sender, RenamedEventArgs e)
        {
            // A rename or delete of the state file resets the Wi-Fi fields to the no-connection
            // defaults without raising WiFiStateChanged; a later ReadFile then compares against
            // these defaults.
            _CurrentIP = "0.0.0.0";
            _CurrentStatus = ConnectionStatus.NO_CONN;
            _CurrentError = ConnectionError.NO_CONN_ERROR;
        }

        private void fsw_Deleted(object sender, FileSystemEventArgs e)
        {
            _CurrentIP = "0.0.0.0";
            _CurrentStatus = ConnectionStatus.NO_CONN;
            _CurrentError = ConnectionError.NO_CONN_ERROR;
        }

        private void fsw_Created(object sender, FileSystemEventArgs e)
        {
            // Re-reads the state file, the same as fsw_Changed does.
            ReadFile();
        }

        private void fsw_Changed(object sender, FileSystemEventArgs e)
        {
            ReadFile();
        }

        /// <summary>
        /// Loads the state file, whose first three lines are the IP text, the status number and the
        /// error number, cast to ConnectionStatus and ConnectionError. A missing file gives the
        /// defaults and creates the folder. A missing line or a non-number makes Int32.Parse throw,
        /// which is logged and also gives the defaults.
        /// </summary>
        private void ReadFile()
        {
            string ip;
            ConnectionStatus status;
            ConnectionError error;
            try
            {
                // Half-second wait on every read, including the one in the constructor; for
                // watcher events it blocks the thread that raised the event.
                Thread.Sleep(500);
                if (System.IO.File.Exists(_WiFiSyncStatePath + "\\Alririo\\EvreLin\\WiFiSync.state"))
                {
                    // The file is closed however the read ends, so that the next write of the
                    // state is not refused.
                    using (TextReader textReader = new StreamReader(_WiFiSyncStatePath + "\\Alririo\\EvreLin\\WiFiSync.state"))
                    {
                        ip = textReader.ReadLine();
                        status = (ConnectionStatus)Int32.Parse(textReader.ReadLine());
                        error = (ConnectionError)Int32.Parse(textReader.ReadLine());
                    }
                }
                else
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(_WiFiSyncStatePath + "\\Alririo\\EvreLin");
                    if (!directoryInfo.Exists)
                    {
                        directoryInfo.Create();
                    }
                    ip = "0.0.0.0";
                    status = ConnectionStatus.NO_CONN;
                    error = ConnectionError.NO_CONN_ERROR;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("ActiveSync", Level.WARNING, "Read WiFiSync.State error:" + e.Message);
                ip = "0.0.0.0";
                status = ConnectionStatus.NO_CONN;
                error = ConnectionError.NO_CONN_ERROR;

            }
            if (_CurrentIP != ip || _CurrentStatus != status || _CurrentError != error)
            {
                _CurrentIP = ip;
                _CurrentStatus = status;
                _CurrentError = error;
                if (WiFiStateChanged != null)
                {
                    WiFiStateChanged(this, new WiFiStateEventArgs(_CurrentIP));
                }
            }
        }

        public string CurrentWiFiIP
        {
            get
            {
                return _CurrentIP;
            }
        }

        public ConnectionStatus CurrentWiFiStatus
        {
            get
            {
                return _CurrentStatus;
            }
        }

        public ConnectionError CurrentWiFiError
        {
            get
            {
                return _CurrentError;
            }
        }

        /// <summary>
        /// Three-state cache: 2 means not yet checked, 1 installed, 0 not installed, so the
        /// registry is read at most once per process.
        /// </summary>
        private static int _IsActiveSyncInstalled = 2;

        public static bool IsActiveSyncInstalled
        {
            get
            {
                if (2 == _IsActiveSyncInstalled)
                {
                    if (_ActiveSyncInstalled())
                    {
                        _IsActiveSyncInstalled = 1;
                    }
                    else
                    {
                        _IsActiveSyncInstalled = 0;
                    }
                }
                return 1 == _IsActiveSyncInstalled;
            }
        }

        /// <summary>
        /// SUCCEEDED and FAILED test the sign of the value read as a signed int, as for an HRESULT.
        /// Example: 0x80000000 becomes int.MinValue, so FAILED returns true and SUCCEEDED false; 0
        /// counts as success.
        /// </summary>
        public bool SUCCEEDED(uint Status)
        {
            return ((int)(Status) >= 0);
        }

        public bool FAILED(uint Status)
        {
            return ((int)(Status) < 0);
        }

        private static bool _ActiveSyncInstalled()
        {
            bool result = true;

            // Counts ActiveSync as installed only when its LocalMachine key exists and holds
            // values named MajorVersion, MinorVersion and BuildNumber; the loop stops once all
            // three are seen. A missing key or any missing name gives false.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows CE Services");
            if (rk != null)
            {
                String[] valueNames = rk.GetValueNames();

                bool has_major_version = false;
                bool has_minor_version = false;
                bool has_build_number = false;
                foreach (String valueName in valueNames)
                {
                    switch (valueName)
                    {
                        case "MajorVersion":
                            has_major_version = true;
                            break;
                        case "MinorVersion":
                            has_minor_version = true;
                            break;
                        case "BuildNumber":
                            has_build_number = true;
                            break;
                        default:
                            break;
                    }
                    if (has_major_version && has_minor_version && has_build_number)
                    {
                        break;
                    }
                }
                if (!(has_major_version && has_minor_version && has_build_number))
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// The shell writes the folder path into the StringBuilder, which must already have enough
        /// capacity; the constructor passes no owner window, no token and flags 0.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetFolderPath")]
        private static extern IntPtr SHGetFolderPath(IntPtr hwndOwner, int nFolder,
            IntPtr hToken, uint dwFlags, [Out] StringBuilder lpszPath);

        #region Nested type: SystemTime

        /// <summary>
        /// SYSTEMTIME structure
        /// </summary>
        /// 
        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            /// <summary>
            /// Fields follow the Win32 SYSTEMTIME order, and Sequential layout keeps that order
            /// when the struct is marshalled, so the fields must not be reordered.
            /// </summary>
            public Int16 year;
            public Int16 month;
            public Int16 dayOfWeek;
            public Int16 day;
            public Int16 hour;
            public Int16 minute;
            public Int16 second;
            public Int16 milliseconds;
        } ;

        #endregion
    }
}
