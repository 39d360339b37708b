/*
 * Represents one Android device sync profile. It holds the device's current transport (a USB or
 * Wi-Fi peer), the connected and syncing flags, and the sync-engine pair ids, while name, GUID,
 * last sync time and configuration panel are read from and written to the attached
 * AndroidProfileUI. SetContactsPairId and SetCalendarPairId map the UI's local application choice
 * to a code, build a semicolon-separated device property string from whichever peer is set, then
 * create and edit a pair in the manager's sync engine. SetSyncing copies its flag into the USB
 * peer's shared IsSyncing buffer and wakes a thread waiting on it. Static helpers build property
 * strings, default sync folder paths and file-name-safe text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Synchronization;
using Plugin;
using ProfileInfoStoreNS;

namespace Android
{
    public class AndroidProfile : Profile
    {
        /// <summary>
        /// Pair names are built as DEVICE_PAIR_NAME + DEVICE_PAIR_NAME_SEP + GUID, that is
        /// "Android:" followed by the profile GUID, and property fields are joined with
        /// DEVICE_PROPERTY_SEPARATOR.
        /// </summary>
        public const string DEVICE_PAIR_NAME = "Android";
        public const string DEVICE_PAIR_NAME_SEP = ":";
        public const string DEVICE_PROPERTY_SEPARATOR = ";";

        private ProfileManager _profileManager;

        private ProfileUIManager _profileUIManager;

        /// <summary>
        /// Set only by the constructor through an as-cast, so it stays null when the passed UI is
        /// null or is not an AndroidProfileUI; every member that delegates to it then throws
        /// NullReferenceException.
        /// </summary>
        private AndroidUI.AndroidProfileUI _profileUI;

        public AndroidUI.AndroidProfileUI ProfileUI
        {
            get { return _profileUI; }
        }

        #region >members

        public SyncStage SyncStage;
        
        /// <summary>
        /// Copied into UsbPeer.IsSyncing by SetSyncing whenever a USB peer is present.
        /// </summary>
        private bool _IsSyncing;

        private bool _bIsConnected;

        public Connection SyncConnection;

        public ADDP.ADDPPeer AddpPeer;

        /// <summary>
        /// When set, this takes precedence over AddpPeer in GetConnectionInterface and
        /// GetPropertiesForPairID.
        /// </summary>
        public USBAndroid.USBPeer UsbPeer;

        /// <summary>
        /// Contacts and calendar ids start empty and are filled by SetContactsPairId and
        /// SetCalendarPairId from the value CreatePair returns.
        /// </summary>
        public string ContactsPairId = string.Empty;

        public string CalendarPairId = string.Empty;

        public string TasksPairId = string.Empty;
        #endregion

        #region >constructor
        public AndroidProfile(ProfileManager profileManager, ProfileUI profileUI)
        {
            _profileManager = profileManager;
            if (null != profileUI)
            {
                _profileUI = profileUI as AndroidUI.AndroidProfileUI;
            }
            else
            {                
                Utilities.Log.WriteLog("AndroidProfile", Utilities.Level.ERROR, System.Reflection.MethodBase.GetCurrentMethod().Name + ", _profileUI is null!! Shouldn't come here");                
            }
        }
        #endregion

        #region >interface
        public String GetName()
        {
            return _profileUI.GetName();
        }

        public void SetName(String name)
        {
            _profileUI.SetName(name);
        }

        public String GetGUID()
        {
            return _profileUI.GetGUID();
        }

        public DateTime GetLastSyncTime()
        {
            return _profileUI.GetLastSyncTime();
        }

        public ProfileConfigurationPanel GetConfigurationUI()
        {
            return _profileUI.GetProfileConfigurationPanel();
        }

        public ProfileManager GetProfileManager()
        {
            return _profileManager;
        }

        public void SetProfileManager(ProfileManager profileManager)
        {
            _profileManager = profileManager;
        }

        /// <summary>
        /// USB wins when both peers are set, and USB is also returned when neither is set, so the
        /// result alone does not show whether any peer exists.
        /// </summary>
        public ConnectionInterface GetConnectionInterface()
        {
            if (null != UsbPeer)
            {
                return ConnectionInterface.USB;
            }
            else if (null != AddpPeer)
            {
                return ConnectionInterface.Wifi;
            }
            return ConnectionInterface.USB;
        }

        public ProfileType GetProfileType()
        {
            return ProfileType.Android;
        }

        public bool IsConnected()
        {
            return _bIsConnected;
        }

        public bool GetSyncing()
        {
            return _IsSyncing;
        }

        public void SetSyncing(bool syncing)
        {
            _IsSyncing = syncing;

            if (null != UsbPeer)
            {
                // IsSyncing is a StringBuilder that serves both as the lock object and as the
                // shared text "True" or "False"; it is cleared and rewritten while the lock is
                // held. Monitor.Pulse must run inside that lock, and it wakes one waiting thread
                // so that thread can re-read the value.
                lock (UsbPeer.IsSyncing)
                {
                    if (_IsSyncing)
                    {
                        UsbPeer.IsSyncing.Remove(0, UsbPeer.IsSyncing.Length);
                        UsbPeer.IsSyncing.Append(bool.TrueString);
                    }
                    else
                    {
                        UsbPeer.IsSyncing.Remove(0, UsbPeer.IsSyncing.Length);
                        UsbPeer.IsSyncing.Append(bool.FalseString);
                    }
                    Utilities.Log.WriteLog("FotaUpgrader", Utilities.Level.ERROR, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Pulse IsSyncing to " + _IsSyncing);
                    System.Threading.Monitor.Pulse(UsbPeer.IsSyncing);
                }
            }
        }

        public ProfileInfoStoreNS.ProfileInfo.TargetType GetOSType()
        {
            return ProfileInfoStoreNS.ProfileInfo.TargetType.KJAVA;
        }

        public void SetConnectionStatus(bool bIsConnected)
        {
            _bIsConnected = bIsConnected;
        }

        public bool IsHardKeyProfile()
        {
            bool ret = false;
            return ret;
        }

        public AndroidUI.AndroidProfileConfigurationPanel ConfigPanel
        {
            get
            {
                return _profileUI.ConfigPanel;
            }
        }
        #endregion

        #region method for PairID
        /// <summary>
        /// Builds "&lt;connection number&gt;;&lt;first&gt;;&lt;second&gt;;&lt;app code&gt;", and a
        /// missing app code becomes "0". WiFi returns empty unless the first two properties are
        /// non-empty, while USB and ADB accept any values and both encode as Connection.USB's
        /// number. For example, WiFi with "h", "5000" and null gives WiFi's number followed by
        /// ";h;5000;0". Any connection value not in the switch returns an empty string.
        /// </summary>
        public static string ConstructDeviceProperties(Connection connection, string strProperty1, string strProperty2, string strProperty3)
        {
            string strDeviceProperties = string.Empty;
            switch (connection)
            {
                case Connection.WiFi:
                    string ip = strProperty1;
                    string port = strProperty2;
                    string pimApplication = strProperty3;

                    if (string.IsNullOrEmpty(ip)) return string.Empty;
                    if (string.IsNullOrEmpty(port)) return string.Empty;
                    if (string.IsNullOrEmpty(pimApplication))
                    {
                        pimApplication = "0";
                    }

                    // ToString("d") writes the enum's integer value as plain decimal digits.
                    strDeviceProperties = ((int)Connection.WiFi).ToString("d") + DEVICE_PROPERTY_SEPARATOR + ip + DEVICE_PROPERTY_SEPARATOR + port + DEVICE_PROPERTY_SEPARATOR + pimApplication;

                    break;
                case Connection.USB:
                case Connection.ADB:
                    string guid = strProperty1;
                    string comPort = strProperty2;
                    string pimApp = strProperty3;

                    if (string.IsNullOrEmpty(pimApp))
                    {
                        pimApp = "0";
                    }

                    strDeviceProperties = ((int)Connection.USB).ToString("d") + DEVICE_PROPERTY_SEPARATOR + guid + DEVICE_PROPERTY_SEPARATOR + comPort + DEVICE_PROPERTY_SEPARATOR + pimApp;

                    break;
            }

            return strDeviceProperties;
        }
        #endregion

        /// <summary>
        /// Marks the panel as deleted rather than removing it, and does nothing when no panel
        /// exists.
        /// </summary>
        public void DeleteProfileConfigurationPanel()
        {
            if (null == _profileUI.ConfigPanel) return;
            _profileUI.ConfigPanel.IsDeleted = true;
        }

        public void SetContactsPairId()
        {
            AndroidProfileManager profileManager = _profileManager as AndroidProfileManager;
            string pimApplication = null;
            // "AlririoPIM" maps to "1", "Outlook" to "2", and any other selection to empty, which
            // ConstructDeviceProperties turns into "0".
            switch (_profileUI.LocalContacts)
            {
                case "AlririoPIM":
                    pimApplication = "1";
                    break;
                case "Outlook":
                    pimApplication = "2";
                    break;
                default:
                    pimApplication = String.Empty;
                    break;
            }

            StringBuilder deviceProperties = new StringBuilder();
            StringBuilder defaultAction = new StringBuilder();
            SyncEngine.ScheduleSync scheduleSync = SyncEngine.ScheduleSync.NONE;
            GetPropertiesForPairID(pimApplication, ref deviceProperties, ref defaultAction, ref scheduleSync);

            // EditPair needs the id that CreatePair returns, so the two calls cannot be swapped.
            // EditPair re-applies the same properties together with the conflict action and
            // schedule.
            this.ContactsPairId = profileManager.SyncEngineInstance.CreatePair(_profileUI.LocalContacts, DEVICE_PAIR_NAME + DEVICE_PAIR_NAME_SEP + GetGUID(), deviceProperties.ToString(), "Contacts");
            // edit pair
            profileManager.SyncEngineInstance.EditPair(ContactsPairId, deviceProperties.ToString(), defaultAction.ToString(), scheduleSync);
        }

        /// <summary>
        /// Follows the same steps as SetContactsPairId, but is driven by LocalCalendar and stores
        /// its result in CalendarPairId.
        /// </summary>
        public void SetCalendarPairId()
        {
            AndroidProfileManager profileManager = _profileManager as AndroidProfileManager;
            string pimApplication = null;
            switch (_profileUI.LocalCalendar)
            {
                case "AlririoPIM":
                    pimApplication = "1";
                    break;
                case "Outlook":
                    pimApplication = "2";
                    break;
                default:
                    pimApplication = String.Empty;
                    break;
            }

            StringBuilder deviceProperties = new StringBuilder();
            StringBuilder defaultAction = new StringBuilder();
            SyncEngine.ScheduleSync scheduleSync = SyncEngine.ScheduleSync.NONE;
            GetPropertiesForPairID(pimApplication, ref deviceProperties, ref defaultAction, ref scheduleSync);

            this.CalendarPairId = profileManager.SyncEngineInstance.CreatePair(_profileUI.LocalCalendar, DEVICE_PAIR_NAME + DEVICE_PAIR_NAME_SEP + GetGUID(), deviceProperties.ToString(), "Calendar");
            // edit pair
            profileManager.SyncEngineInstance.EditPair(CalendarPairId, deviceProperties.ToString(), defaultAction.ToString(), scheduleSync);
        }

        /// <summary>
        /// Appends to the caller's builders. When neither peer is set, or the peer manager has no
        /// instance, deviceProperties stays empty and the pair is created with empty properties.
        /// </summary>
        private void GetPropertiesForPairID(string pimApplication, ref StringBuilder deviceProperties, ref StringBuilder defaultAction, ref SyncEngine.ScheduleSync scheduleSync)
        {
            if (null != UsbPeer)
            {
                USBAndroid.USBPeerManager pm = USBAndroid.USBPeerManager.GetInstance();
                if (pm != null)
                {
                    deviceProperties.Append(ConstructDeviceProperties(Connection.USB, pm.GUID, UsbPeer.ComPort, pimApplication));
                }
            }
            else if (null != AddpPeer)
            {
                ADDP.ADDPPeerManager pm = ADDP.ADDPPeerManager.GetInstance();
                if (pm != null)
                {
                    deviceProperties.Append(ConstructDeviceProperties(Connection.WiFi, pm.GUID, AddpPeer.Ip, pimApplication));
                }
            }

            // Forcing the local side maps to "LocalWin", forcing the device side maps to
            // "DeviceWin", and Ignore or any other value maps to "None".
            switch (this._profileUI.DefaultAction)
            {
                case ProfileInfoStoreNS.ProfileInfo.ConflictAction.ConflictActionForceLocal:
                    defaultAction.Append("LocalWin");
                    break;
                case ProfileInfoStoreNS.ProfileInfo.ConflictAction.ConflictActionForceRemote:
                    defaultAction.Append("DeviceWin");
                    break;
                case ProfileInfoStoreNS.ProfileInfo.ConflictAction.ConflictActionIgnore:
                default:
                    defaultAction.Append("None");
                    break;
            }

            // Scheduling is always reset to NONE, whatever the caller passed in.
            scheduleSync = SyncEngine.ScheduleSync.NONE;
        }

        public void SetLastSyncTimeByCancel(DateTime dateTime)
        {
            _profileUI.SetLastSyncTimeByCancel(dateTime);
        }

        public static string GetDefaultSyncFilePath(string childFolderName)
        {
            // Joins the My Documents path and the child folder with a backslash, for example
            // "<MyDocuments>\Backup" for "Backup".
            return Utilities.SpecialFolder.GetSpecialFolderPath(Utilities.SpecialFolder.CSIDL.MYDOCUMENTS) + "\\" + childFolderName;
        }

        /// <summary>
        /// Dots are removed first, and then splitting on every invalid file-name character and
        /// re-joining the pieces drops those characters. For example, "my.file?name" becomes
        /// "myfile?name" and then "myfilename". A null fileName throws on Replace.
        /// </summary>
        public static string RemoveInvalidFileNameChars(string fileName)
        {
            fileName = fileName.Replace(".", "");
            StringBuilder strBuilder = new StringBuilder();
            string[] arrString = fileName.Split(System.IO.Path.GetInvalidFileNameChars());
            for (int i = 0; i < arrString.Length; ++i)
            {
                strBuilder.Append(arrString[i]);
            }
            return strBuilder.ToString();
        }

        public string GetLongContentDescription()
        {
            return GetShortContentDescription();
        }

        /// <summary>
        /// Always returns empty, and GetLongContentDescription returns this same value.
        /// </summary>
        public string GetShortContentDescription()
        {
            return string.Empty;
        }
    }
}
