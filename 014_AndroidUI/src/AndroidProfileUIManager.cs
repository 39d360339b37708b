using System;
using System.Collections;
using Plugin;
using ProfileInfoStoreNS;

namespace AndroidUI
{
    /// <summary>
    /// Keeps the profile UIs of the phones: those of the profile store's phone records, read once
    /// on the first GetInstance, and those made for newly added phones.
    /// </summary>
    public class AndroidProfileUIManager : ProfileUIManager
    {
        private static AndroidProfileUIManager _Instance;
        private readonly ArrayList _ProfileUIs = new ArrayList();

        private AndroidProfileUIManager()
        {
            ProfileInfoStore store = ProfileInfoStore.Instance;
            store.OpenProfileInfoStore();
            foreach (ProfileInfo info in store)
            {
                if (info.OSType == ProfileInfo.TargetType.KJAVA)
                {
                    _ProfileUIs.Add(new AndroidProfileUI(info));
                }
            }
        }

        public static AndroidProfileUIManager GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new AndroidProfileUIManager();
            }
            return _Instance;
        }

        public ArrayList GetProfileUIs()
        {
            return _ProfileUIs;
        }

        /// <summary>A new profile UI for the phone, kept with the others.</summary>
        public AndroidProfileUI CreatProfileUI(string guid, string name)
        {
            AndroidProfileUI ui = new AndroidProfileUI(guid, name);
            _ProfileUIs.Add(ui);
            return ui;
        }
    }
}
