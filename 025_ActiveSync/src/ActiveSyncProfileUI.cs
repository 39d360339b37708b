using System;
using Plugin;

namespace ActiveSync
{
    /// <summary>
    /// Lazily builds one configuration panel per profile, choosing its kind by connection
    /// interface, and forwards connection and sync state to the bound Profile.
    /// </summary>
    public class ActiveSyncProfileUI: ProfileUI
    {
        private Profile _Profile = null;
        private ProfileConfigurationPanel _ConfigPanel = null;
        private bool _IsConfigPanelCreated = false;

        // attributes
        /// <summary>
        /// The profile name
        /// </summary>
        private string _Name;

        private ProfileType _ProfileType = ProfileType.ACTIVESYNC_MOBILE;
        private string _DeviceID = null;
        private string _ConnectionInterface = null;
        private bool _Connected = false;

        /// <summary>
        /// Holds DateTime.MaxValue until a sync time is set.
        /// </summary>
        private DateTime _LastSyncTime = DateTime.MaxValue;

        /// <summary>
        /// Defaults to NO_CONN, the enum's zero value.
        /// </summary>
        private ConnectionStatus _Status;

        /// <summary>
        /// The profile name
        /// </summary>
        /// <remarks>
        /// This name must be unique among all the profiles.
        /// </remarks>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// The time of last synchronization
        /// </summary>
        public DateTime LastSyncTime
        {
            get { return _LastSyncTime; }
            set { _LastSyncTime = value; }
        }

        /// <summary>
        /// Porfile type (ActiveSync Mobile or ActiveSync Internet)
        /// </summary>
        public ProfileType ProfileType
        {
            get { return _ProfileType; }
            set { _ProfileType = value; }
        }

        public string DeviceID
        {
            get { return _DeviceID; }
            set { _DeviceID = value; }
        }

        public string ConnectionInterface
        {
            get { return _ConnectionInterface; }
            set { _ConnectionInterface = value; }
        }

        public bool Connected
        {
            get { return _Connected; }
            set { _Connected = value; }
        }

        public ConnectionStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ActiveSyncProfileUI(string name, string id, ProfileType type, bool connected, string connectionInterface)
        {
            _Name = name;
            _DeviceID = id;
            _ProfileType = type;
            _Connected = connected;
            _ConnectionInterface = connectionInterface;
        }

        /// <summary>
        /// If the configuration panel has been created
        /// </summary>
        public bool IsConfigPanelCreated
        {
            get { return _IsConfigPanelCreated; }
        }

        /// <summary>
        /// The configuration panel associated with this ProfileUI object
        /// </summary>
        public ProfileConfigurationPanel ConfigPanel
        {
            get
            {
                // create only when needed
                if (_ConfigPanel == null)
                {
                    // Exact, case-sensitive match. Any other interface, including null, gets the
                    // Bluetooth panel, which has no disconnect button.
                    if (this.ConnectionInterface == "WiFi")
                    {
                        // This constructor raises the manager's NotifyConfigurationPanelCreated
                        // before Enabled is set below. The Bluetooth panel raises no such event.
                        _ConfigPanel = new ActiveSyncProfileConfigurationPanel(this);
                    }
                    else
                    {
                        _ConfigPanel = new ActiveSyncBTProfileConfigurationPanel();
                    }
                    // Read once, when the panel is created. The panel is kept for the life of this
                    // object, so a later install does not enable it.
                    _ConfigPanel.Enabled = ActiveSyncProfileUIManager.IsActiveSyncInstalled;

                    _IsConfigPanelCreated = true;
                }

                return _ConfigPanel;
            }
        }

        /// <summary>
        /// Set the associated profile
        /// </summary>
        /// <remarks>
        /// This function would be called when need to bind ProfileUI to Profile
        /// </remarks>
        public void SetProfile(Profile profile)
        {
            _Profile = profile;
        }

        /// <summary>
        /// Get the associated profile
        /// </summary>
        override public Profile GetProfile()
        {
            return _Profile;
        }

        /// <summary>
        /// Get the configuration panel
        /// </summary>
        override public ProfileConfigurationPanel GetProfileConfigurationPanel()
        {
            return ConfigPanel;
        }

        /// <summary>
        /// Get last sync time
        /// </summary>
        override public DateTime GetLastSyncTime()
        {
            return LastSyncTime;
        }

        /// <summary>
        /// get name for ActiveSyncProfileUI
        /// </summary>
        override public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// get if current the active sysc connection is alive or not.
        /// </summary>
        override public bool IsConnected()
        {
            // Without a bound profile this reports not connected.
            if (_Profile != null) return _Profile.IsConnected();
            return false;
        }


        override public bool GetSyncing()
        {
            // Without a bound profile this reports not syncing.
            if (_Profile != null) return _Profile.GetSyncing();
            return false;
        }

        override public ProfileType GetProfileType()
        {
            return ProfileType.ACTIVESYNC_MOBILE;
        }
    }
}
