/*
 * Keeps one shared manager that builds ActiveSyncProfileUI objects for the Pocket PC entries in
 * the profile info store and hands them out as a list. Whether ActiveSync is installed is read
 * from the registry once and cached for the life of the process. ActiveSyncProfileUI.ConfigPanel
 * uses that value to enable or disable each panel. Configuration panels call
 * ConfigurationPanelCreated from their constructors, which passes the panel and its device id on
 * to NotifyConfigurationPanelCreated subscribers.
 */
using System;
using System.Collections;
using Plugin;
using ProfileInfoStoreNS;
using Microsoft.Win32;

namespace ActiveSync
{
    public class ActiveSyncProfileUIManager: Plugin.ProfileUIManager
    {
        public event EventHandler NotifyConfigurationPanelCreated;

        static ActiveSyncProfileUIManager _Instance = null;
        private ProfileInfoStore _profileStore = null;
        private ArrayList _ProfileUIs = null;

        /// <summary>
        /// Cached result of the registry check: it stays 2 until IsActiveSyncInstalled is first
        /// read, then becomes 1 or 0 and is never checked again.
        /// </summary>
        static int _IsActiveSyncInstalled = 2;    // 0 "FALSE," 1 "TRUE," 2 "UNKNOWN

        private ActiveSyncProfileUIManager()
        {
            _ProfileUIs = new ArrayList();

            // In the constructor, there's no corresponding ProfileUI object.
            // In other words, there's no 'connected' state of any ProfileUI object.

            // update the _ProfileUIs from profile info store info
            _profileStore = ProfileInfoStore.Instance;
            _profileStore.OpenProfileInfoStore();

            // Every profile UI built here starts as not connected, and entries of any other OS
            // type are skipped.
            foreach (ProfileInfo pInfo in _profileStore)
            {
                if (pInfo.OSType == ProfileInfo.TargetType.WM_POCKETPC)
                {
                    // The stored Password value is passed as the connection interface, which
                    // ActiveSyncProfileUI.ConfigPanel compares with "WiFi" to choose between the
                    // two panel types.
                    ActiveSyncProfileUI profileUI = new ActiveSyncProfileUI(pInfo.ProfileName, pInfo.Id, pInfo.ProfileType, false, pInfo.Password);
                    _ProfileUIs.Add(profileUI);
                }
            }
        }

        /// <summary>
        /// Returns the manager's own list, so any change a caller makes is seen by every later
        /// caller.
        /// </summary>
        public ArrayList GetProfileUIs()
        {
            return _ProfileUIs;
        }

        /// <summary>
        /// Get the singleton instance
        /// </summary>
        static public ActiveSyncProfileUIManager GetInstance()
        {
            // The instance is created on the first call; later calls return the same one and do
            // not read the profile store again.
            if (_Instance == null)
            {
                _Instance = new ActiveSyncProfileUIManager();
            }
            return _Instance;
        }

        /// <summary>
        /// If ActiveSync is installed in this machine
        /// </summary>
        static public bool IsActiveSyncInstalled
        {
            get
            {
                // if this is the first query
                if (2 == _IsActiveSyncInstalled)
                {
                    // check if ActiveSync is installed
                    if (_ActiveSyncInstalled())
                    {
                        _IsActiveSyncInstalled = 1;
                    }
                    else
                    {
                        _IsActiveSyncInstalled = 0;
                    }
                }

                return (1 == _IsActiveSyncInstalled);
            }
        }

        static private bool _ActiveSyncInstalled()
        {
            // The result is true only when the key exists and holds all three of MajorVersion,
            // MinorVersion and BuildNumber; a key with only MajorVersion and BuildNumber gives
            // false.
            bool activeSyncInstalled = true;

            // assume that ActiveSync is installed if the version info key is found in the registry
            // HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows CE Services
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows CE Services");
            if (key != null)
            {
                bool foundMajorVersion = false;
                bool foundMinorVersion = false;
                bool foundBuildNumber = false;

                foreach (string val in key.GetValueNames())
                {
                    switch (val)
                    {
                        case "MajorVersion":
                            foundMajorVersion = true;
                            break;

                        case "MinorVersion":
                            foundMinorVersion = true;
                            break;

                        case "BuildNumber":
                            foundBuildNumber = true;
                            break;
                    }

                    // Scanning of value names stops once all three have been seen.
                    if (foundMajorVersion && foundMinorVersion && foundBuildNumber)
                    {
                        break;
                    }
                }

                if ((false == foundMajorVersion) || (false == foundMinorVersion) || (false == foundBuildNumber))
                {
                    activeSyncInstalled = false;
                }
            }
            else
            {
                activeSyncInstalled = false;
            }

            return activeSyncInstalled;
        }

        public void ConfigurationPanelCreated(string profileId, ProfileConfigurationPanel configPanel)
        {
            // With no subscribers, nothing is raised.
            if (NotifyConfigurationPanelCreated != null)
            {
                NotifyConfigurationPanelCreated(this, new ProfileConfigPanelEventArgs(profileId, configPanel));
            }
        }
    }
}
