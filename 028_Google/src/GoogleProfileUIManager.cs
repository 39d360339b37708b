using System;
using System.Collections;
using Plugin;

namespace Google
{
    /// <summary>
    /// Hands the main window one profile UI per profile of the Google profile manager. A profile
    /// keeps its UI object from call to call, so the window finds its list item again.
    /// </summary>
    public class GoogleProfileUIManager : ProfileUIManager
    {
        private static GoogleProfileUIManager _Instance;
        private ArrayList _ProfileUIs = new ArrayList();

        public static GoogleProfileUIManager GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new GoogleProfileUIManager();
            }
            return _Instance;
        }

        public ArrayList GetProfileUIs()
        {
            ArrayList profileUIs = new ArrayList();
            ProfileManager manager = GoogleProfileManager.GetInstance();
            if (manager != null)
            {
                foreach (GoogleProfile profile in manager.GetProfiles())
                {
                    GoogleProfileUI profileUI = null;
                    foreach (GoogleProfileUI known in _ProfileUIs)
                    {
                        if (known.GetProfile() == profile)
                        {
                            profileUI = known;
                        }
                    }
                    profileUIs.Add(profileUI != null ? profileUI : new GoogleProfileUI(profile));
                }
            }
            _ProfileUIs = profileUIs;
            return profileUIs;
        }
    }

    /// <summary>
    /// The main window's view of a Google profile: everything is read from the profile.
    /// </summary>
    public class GoogleProfileUI : ProfileUI
    {
        private GoogleProfile _Profile;

        public GoogleProfileUI(GoogleProfile profile)
        {
            _Profile = profile;
        }

        public override Profile GetProfile()
        {
            return _Profile;
        }

        public override ProfileConfigurationPanel GetProfileConfigurationPanel()
        {
            return _Profile.GetConfigurationUI();
        }

        public override DateTime GetLastSyncTime()
        {
            return _Profile.GetLastSyncTime();
        }

        public override string GetName()
        {
            return _Profile.GetName();
        }

        public override bool IsConnected()
        {
            return _Profile.IsConnected();
        }

        /// <summary>True while a task of the profile is synchronizing.</summary>
        public override bool GetSyncing()
        {
            return _Profile.GetSyncing();
        }

        public override ProfileType GetProfileType()
        {
            return _Profile.GetProfileType();
        }
    }
}
