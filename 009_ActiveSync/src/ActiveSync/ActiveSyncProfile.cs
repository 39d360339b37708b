/*
 * Keeps one ActiveSync device profile: its name, device ID, type and connection interface, plus
 * the peer found on the network and a Wi-Fi connection status. That status drives the Disconnect
 * button of the profile's configuration panel. On construction the profile subscribes to the
 * profile manager's WiFiStateChanged event and binds to the matching UI in the UI manager's list,
 * creating one if none has its device ID. Status changes come from two paths, assigning Peer and
 * the Wi-Fi event, and both reach the button through _SetDisconnectButton. When called from
 * another thread, that update is marshalled onto the panel's thread with Invoke. SetPanel must run
 * once the panel exists so the button picks up the status reached before then.
 */
using System;
using System.Collections;
using Plugin;
using ADDP;
using ProfileInfoStoreNS;
using Utilities;
using EvreLinInterface;
using System.Windows.Forms;
using RegistryUtils;

namespace ActiveSync
{
    /// <summary>
    /// Carries the IP address that a Wi-Fi state change refers to; the profile's handler compares
    /// it with its own peer's IP.
    /// </summary>
    public class WiFiStateEventArgs : EventArgs
    {
        public string IP;
        public WiFiStateEventArgs(string ip)
        {
            IP = ip;
        }
    }

    public class ActiveSyncProfile : Profile
    {
        private string _Name;
        private string _DeviceID;
        /// <summary>
        /// Stays at DateTime.MaxValue until a time is assigned through LastSyncTime or
        /// SetLastSyncTimeByCancel.
        /// </summary>
        private DateTime _LastSyncTime = DateTime.MaxValue;
        private Plugin.Peer _Peer;
        private ProfileConfigurationPanel _Panel;
        private ActiveSyncProfileUI _ProfileUI;
        /// <summary>
        /// Stored and exposed only through the Connected property; IsConnected does not read it.
        /// </summary>
        private bool _Connected;
        private string _ConnectionInterface;
        private ProfileType _ProfileType = ProfileType.ACTIVESYNC;
        /// <summary>
        /// Starts as NO_CONN, the enum's default value, and becomes CONNECTED only when Wi-Fi is up
        /// on this peer's IP. It returns to NO_CONN on a null peer or on a Wi-Fi event that does
        /// not match.
        /// </summary>
        private ConnectionStatus _Status;

        public string Name
        {
            set { _Name = value; }
            get { return _Name; }
        }

        public DateTime LastSyncTime 
        { 
            set { _LastSyncTime = value; } 
            get { return _LastSyncTime; } 
        }

        public ProfileType ProfileType 
        { 
            set { _ProfileType = value; } 
            get { return _ProfileType; }
        }

        public string DeviceID 
        { 
            set { _DeviceID = value; } 
            get { return _DeviceID; } 
        }

        public Plugin.Peer Peer
        {
            // The new value is stored first, so the Peer getter used in the check below already
            // reads it.
            set
            {
                _Peer = value;
                // Losing the peer always disables the button and clears the status, whatever the
                // Wi-Fi state.
                if (value == null)
                {
                    if (_Panel != null)
                    {
                        // Invoke runs the update on the thread that owns the panel, as Windows
                        // Forms controls must only be changed there, and it blocks until the
                        // update is done.
                        if (_Panel.InvokeRequired)
                        {
                            SetDisconnectButton setDisconnectButton = new SetDisconnectButton(_SetDisconnectButton);
                            _Panel.Invoke(setDisconnectButton, false);
                        }
                        else
                            _SetDisconnectButton(false);
                    }
                    _Status = ConnectionStatus.NO_CONN;
                }
                else 
                {
                    ActiveSyncProfileManager profileManager = ActiveSyncProfileManager.GetInstance() as ActiveSyncProfileManager;

                    if (profileManager.CurrentWiFiStatus == ConnectionStatus.CONNECTED && Peer != null && ((ADDP.ADDPPeer)Peer).Ip == profileManager.CurrentWiFiIP)
                    {
                        // The button is touched only when the status changes; the enabled argument
                        // repeats the CONNECTED test already passed above.
                        if (_Status != profileManager.CurrentWiFiStatus)
                        {
                            if (_Panel != null)
                            {
                                if (_Panel.InvokeRequired)
                                {
                                    SetDisconnectButton setDisconnectButton = new SetDisconnectButton(_SetDisconnectButton);
                                    _Panel.Invoke(setDisconnectButton, profileManager.CurrentWiFiStatus == ConnectionStatus.CONNECTED);
                                }
                                else
                                    _SetDisconnectButton(profileManager.CurrentWiFiStatus == ConnectionStatus.CONNECTED);
                            }
                        }

                        _Status = ConnectionStatus.CONNECTED;
                    }

                }
            }
            get 
            {
                return _Peer; 
            }
        }

        public string ConnectionInterface
        {
            set { _ConnectionInterface = value; }
            get { return _ConnectionInterface; }
        }

        public ActiveSyncProfile(string name, string id, ProfileType type, bool connected, string connectionInterface)
        {
            _Name = name;
            _DeviceID = id;
            _ProfileType = type;
            _Connected = connected;
            _ConnectionInterface = connectionInterface;

            ActiveSyncProfileManager profileManager = ActiveSyncProfileManager.GetInstance() as ActiveSyncProfileManager;
            // Each profile instance adds its own handler to the manager's event, and no code here
            // removes it.
            profileManager.WiFiStateChanged += new EventHandler(asProfileManager_WiFiStateChanged);

            // The profile's entry in the main window is its UI in the UI manager's list: the one
            // read from the store for a saved profile, a new one for a new profile.
            ArrayList profileUIs = ActiveSyncProfileUIManager.GetInstance().GetProfileUIs();
            // The loop does not stop at a match, so if several UIs share the device ID, the last
            // one in the list is used.
            foreach (ActiveSyncProfileUI profileUI in profileUIs)
            {
                if (profileUI.DeviceID == id)
                    _ProfileUI = profileUI;
            }
            if (_ProfileUI == null)
            {
                _ProfileUI = new ActiveSyncProfileUI(name, id, type, connected, connectionInterface);
                profileUIs.Add(_ProfileUI);
            }
            // SetProfile links the UI back to this profile; GetConfigurationUI relies on
            // _ProfileUI being set here.
            _ProfileUI.SetProfile(this);
        }

        public ActiveSyncProfileUI ProfileUI
        {
            get { return _ProfileUI; }
        }

        /// <summary>
        /// Takes the Wi-Fi panel that the profile's UI has just made, whose Disconnect button this
        /// profile's status drives from now on.
        /// </summary>
        internal void SetPanel(ProfileConfigurationPanel panel)
        {
            _Panel = panel;
            // Applies the status reached before the panel existed, for example CONNECTED from an
            // earlier Peer assignment.
            _SetDisconnectButton(_Status == ConnectionStatus.CONNECTED);
        }

        #region override functions

        public string GetName()
        {
            return _Name;
        }

        public void SetName(string name)
        {
            // A rename is saved at once through the manager's SaveProfile.
            _Name = name;
            ((ActiveSyncProfileManager)GetProfileManager()).SaveProfile(this);
        }

        /// <summary>
        /// The device ID serves as the GUID, which is the same key that Equals compares.
        /// </summary>
        public string GetGUID()
        {
            return _DeviceID;
        }

        public DateTime GetLastSyncTime()
        {
            return _LastSyncTime;
        }

        /// <summary>
        /// Both content descriptions are empty for this profile type.
        /// </summary>
        public string GetShortContentDescription()
        {
            return "";
        }

        public string GetLongContentDescription()
        {
            return "";
        }

        /// <summary>
        /// The panel of the profile's UI, built once, on first request. Only the exact string
        /// "WiFi" gets the panel with a Disconnect button. Enabled is read from
        /// IsActiveSyncInstalled only at creation.
        /// </summary>
        public ProfileConfigurationPanel GetConfigurationUI()
        {
            return _ProfileUI.GetProfileConfigurationPanel();
        }

        public ProfileManager GetProfileManager()
        {
            return ActiveSyncProfileManager.GetInstance();
        }

        /// <summary>
        /// Always UNKNOWN; the stored interface string is exposed through ConnectionInterface and
        /// ProfileInfo instead.
        /// </summary>
        public Plugin.ConnectionInterface GetConnectionInterface()
        {
            return Plugin.ConnectionInterface.UNKNOWN;
        }

        public ProfileType GetProfileType()
        {
            return _ProfileType;
        }

        public bool IsHardKeyProfile()
        {
            return false;
        }

        /// <summary>
        /// ActiveSync syncs the phone itself; the plug-in only links it.
        /// </summary>
        public bool GetSyncing()
        {
            return false;
        }

        public bool IsConnected()
        {
            // True only while a peer is set and ActiveSync is installed; _Status and _Connected
            // play no part.
            return (_Peer != null) && ActiveSyncProfileManager.IsActiveSyncInstalled;
        }

        public void SetLastSyncTimeByCancel(DateTime dateTime)
        {
            _LastSyncTime = dateTime;
        }

        public ProfileInfo ProfileInfo 
        {
            get 
            {
                // A new ProfileInfo is built on every read, with the connection interface string
                // carried in its Password field.
                ProfileInfo profileInfo = new ProfileInfo();
                profileInfo.Id = _DeviceID;
                profileInfo.OSType = ProfileInfo.TargetType.WM;
                profileInfo.ProfileType = ProfileType;
                profileInfo.ProfileName = Name;
                profileInfo.Password = ConnectionInterface; // don't call GetConnectionInterface()

                return profileInfo;
            }
        }

        public bool Connected
        {
            set { _Connected = value; }
            get { return _Connected; }
        }

        /// <summary>
        /// Two profiles are equal when their device IDs match as ordinal strings, whatever their
        /// names or types.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (!(obj is ActiveSyncProfile)) { return false; }

            return _DeviceID.Equals(((ActiveSyncProfile)obj)._DeviceID);
        }

        #endregion

        /// <summary>
        /// Recomputes the status on every Wi-Fi event, matching the peer against the IP in the
        /// event arguments, not the manager's CurrentWiFiIP.
        /// </summary>
        private void asProfileManager_WiFiStateChanged(object sender, EventArgs e)
        {
            WiFiStateEventArgs wiFiStateEventArgs = e as WiFiStateEventArgs;

            ActiveSyncProfileManager profileManager = ActiveSyncProfileManager.GetInstance() as ActiveSyncProfileManager;
            // e must be a WiFiStateEventArgs for its IP to be read, and Peer must be an ADDPPeer
            // for the cast.
            if (profileManager.CurrentWiFiStatus == ConnectionStatus.CONNECTED && Peer != null && ((ADDP.ADDPPeer)Peer).Ip == wiFiStateEventArgs.IP)
            {
                if (_Status != profileManager.CurrentWiFiStatus)
                {
                    if (_Panel != null)
                    {
                        if (_Panel.InvokeRequired)
                        {
                            SetDisconnectButton setDisconnectButton = new SetDisconnectButton(_SetDisconnectButton);
                            _Panel.Invoke(setDisconnectButton, profileManager.CurrentWiFiStatus == ConnectionStatus.CONNECTED);
                        }
                        else
                            _SetDisconnectButton(profileManager.CurrentWiFiStatus == ConnectionStatus.CONNECTED);
                    }
                }

                _Status = ConnectionStatus.CONNECTED;
            }
            else
            {
                // Every other event, whether Wi-Fi is down or the IP is not this peer's, disables
                // the button and sets NO_CONN.
                if (_Panel != null)
                {
                    if (_Panel.InvokeRequired)
                    {
                        SetDisconnectButton setDisconnectButton = new SetDisconnectButton(_SetDisconnectButton);
                        _Panel.Invoke(setDisconnectButton, false);
                    }
                    else
                        _SetDisconnectButton(false);
                }

                _Status = ConnectionStatus.NO_CONN;
            }
        }

        private delegate void SetDisconnectButton(bool enabled);

        /// <summary>
        /// Does nothing until an ActiveSyncProfileConfigurationPanel is set, since other panel
        /// types have no Disconnect button to drive.
        /// </summary>
        private void _SetDisconnectButton(bool enabled)
        {
            ActiveSyncProfileConfigurationPanel panel = _Panel as ActiveSyncProfileConfigurationPanel;
            if (panel != null)
                panel.DisconnectButton.Enabled = enabled;
        }

        /// <summary>
        /// Read by the panel's constructor to set the button's starting state.
        /// </summary>
        public ConnectionStatus Status
        {
            get { return _Status; }
        }
    }
}
