// A plug-in as the main program loads them: a peer manager, a profile manager that makes a
// profile for each added peer and syncs on a thread, and a profile UI manager.
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Plugin;
using Utilities;

namespace TestPlugin
{
    public class TestPeer : Peer
    {
        private string _Name;
        public TestPeer(string name) { _Name = name; }
        public ConnectionInterface GetConnectionInterface() { return ConnectionInterface.USB; }
        public Paired GetPaired() { return Paired.NO; }
        public string GetName() { return _Name; }
        public PeerManager GetPeerManager() { return TestPeerManager.Instance; }
        public PeerType GetPeerType() { return PeerType.PHONE; }
        public void SetName(string name) { _Name = name; }
    }

    public class TestPeerManager : PeerManager
    {
        public static TestPeerManager Instance;
        public TestPeerManager() { Instance = this; }
        public void AddPeer(Peer peer) { PeerAdded(this, new PeerEventArgs(peer, true)); }
        public string GetConnectionInterface() { return "Test"; }
        public void StartDiscover() { PeerFound?.Invoke(this, new PeerEventArgs(new TestPeer("Found phone"))); }
        public void StopDiscover() { }
        public event EventHandler PeerAdded;
        public event EventHandler PeerDisappeared;
        public event EventHandler PeerFound;
    }

    public class TestProfile : Profile, IScheduleProfile
    {
        private string _Name;
        /// <summary>When the next scheduled sync is due; MinValue, none.</summary>
        public DateTime Due = DateTime.MinValue;
        private DateTime _LastSync = DateTime.MinValue;
        public TestProfile(string name) { _Name = name; }
        public ConnectionInterface GetConnectionInterface() { return ConnectionInterface.USB; }
        public ProfileConfigurationPanel GetConfigurationUI() { return null; }
        public string GetGUID() { return _Name; }
        public DateTime GetLastSyncTime() { return _LastSync; }
        public string GetLongContentDescription() { return "Contacts and calendar"; }
        public string GetName() { return _Name; }
        public ProfileManager GetProfileManager() { return TestProfileManager.Instance; }
        public string GetShortContentDescription() { return "Contacts"; }
        public ProfileType GetProfileType() { return ProfileType.PHONE; }
        public bool IsConnected() { return true; }
        public bool GetSyncing() { return false; }
        public void SetLastSyncTimeByCancel(DateTime dateTime) { _LastSync = dateTime; }
        public void SetName(string name) { _Name = name; }
        public void Synced() { _LastSync = DateTime.UtcNow; }
        public DateTime NextScheduleTime() { return Due; }
    }

    public class TestConfigurationPanel : ProfileConfigurationPanel
    {
        public int Saves;
        public TestConfigurationPanel(string name) { Controls.Add(new Label { Text = name, AutoSize = true }); }
        public override bool Save() { Saves++; return true; }
        public override void SetPanelEnable(bool panelEnable) { Enabled = panelEnable; }
    }

    public class TestProfileUI : ProfileUI
    {
        private TestProfile _Profile;
        private TestConfigurationPanel _Panel;
        public TestProfileUI(TestProfile profile) { _Profile = profile; _Panel = new TestConfigurationPanel(profile.GetName()); }
        public override Profile GetProfile() { return _Profile; }
        public override ProfileConfigurationPanel GetProfileConfigurationPanel() { return _Panel; }
        public override DateTime GetLastSyncTime() { return _Profile.GetLastSyncTime(); }
        public override string GetName() { return _Profile.GetName(); }
        public override bool IsConnected() { return true; }
        public override bool GetSyncing() { return false; }
        public override ProfileType GetProfileType() { return ProfileType.PHONE; }
    }

    public class TestProfileUIManager : ProfileUIManager
    {
        private static TestProfileUIManager _Instance;
        private ArrayList _ProfileUIs = new ArrayList();
        public static TestProfileUIManager GetInstance() { return _Instance ?? (_Instance = new TestProfileUIManager()); }
        public ArrayList GetProfileUIs() { return _ProfileUIs; }
    }

    /// <summary>
    /// Sync reports CONNECT and UPDATE, waits for Gate, records the run in the log window's
    /// history and reports DONE. CancelSync, on the caller's thread, lets the sync thread report
    /// its last UPDATE, then records the cancel and reports DONE 0x000E itself.
    /// </summary>
    public class TestProfileManager : ProfileManager
    {
        public static TestProfileManager Instance;
        public static ManualResetEvent Gate = new ManualResetEvent(true);
        public static ArrayList SyncedProfiles = ArrayList.Synchronized(new ArrayList());
        private volatile bool _Cancelled;
        private ProgressReport _Report;
        private AutoResetEvent _Stopped = new AutoResetEvent(false);

        public TestProfileManager()
        {
            Instance = this;
            foreach (PeerManager pm in PeerManagerLoader.PeerManagers)
            {
                if (pm.GetConnectionInterface() == "Test")
                {
                    pm.PeerAdded += new EventHandler(_PeerAdded);
                }
            }
            TestProfileUIManager.GetInstance().GetProfileUIs().Add(new TestProfileUI(new TestProfile("Test profile")));
        }

        private void _PeerAdded(object sender, EventArgs e)
        {
            TestProfileUI ui = new TestProfileUI(new TestProfile(((PeerEventArgs)e).peer.GetName()));
            TestProfileUIManager.GetInstance().GetProfileUIs().Add(ui);
            ProfileAdded?.Invoke(this, new ProfileUIEventArgs(ui));
        }

        public void CancelSync(Profile profile)
        {
            _Cancelled = true;
            Gate.Set();
            _Stopped.WaitOne();
            Log.WriteXML(profile.GetName(), DateTime.Now, Status.Cancelled, 14);
            _Report(profile, 100, SyncProgressReportAction.DONE, SyncProgressReportContent.NONE, "0x000E");
        }

        public void Delete(Profile profile)
        {
            foreach (TestProfileUI ui in TestProfileUIManager.GetInstance().GetProfileUIs())
            {
                if (ui.GetProfile() == profile)
                {
                    TestProfileUIManager.GetInstance().GetProfileUIs().Remove(ui);
                    ProfileRemoved?.Invoke(this, new ProfileUIEventArgs(ui));
                    return;
                }
            }
        }

        public string[] GetConnectionInterfaces() { return new string[] { "Test" }; }

        public Array GetProfiles()
        {
            ArrayList profiles = new ArrayList();
            foreach (TestProfileUI ui in TestProfileUIManager.GetInstance().GetProfileUIs())
            {
                profiles.Add(ui.GetProfile());
            }
            return profiles.ToArray(typeof(Profile));
        }

        public bool Sync(Profile profile, ProfileOptions option, ProgressReport progress_report_func, ConflictHandle conflict_handle_func, ErrorReport error_report_func)
        {
            _Cancelled = false;
            _Report = progress_report_func;
            Thread thread = new Thread(delegate ()
            {
                progress_report_func(profile, 0, SyncProgressReportAction.CONNECT, SyncProgressReportContent.CONTACT, "");
                progress_report_func(profile, 50, SyncProgressReportAction.UPDATE, SyncProgressReportContent.CONTACT, "");
                Gate.WaitOne();
                if (_Cancelled)
                {
                    progress_report_func(profile, 60, SyncProgressReportAction.UPDATE, SyncProgressReportContent.CONTACT, "");
                    _Stopped.Set();
                    return;
                }
                SyncedProfiles.Add(profile);
                ((TestProfile)profile).Synced();
                Guid guid = Guid.NewGuid();
                Log.WriteXML(profile.GetName(), DateTime.Now, Status.OK, 0, guid);
                Log.WriteDetailXML(guid, "Contact: Ann", "Copied to the phone");
                progress_report_func(profile, 100, SyncProgressReportAction.DONE, SyncProgressReportContent.NONE, "0x0000");
            });
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        public bool SupportSync() { return true; }

        public event EventHandler NotifyProfileChanged;
        public event EventHandler ProfileAdded;
        public event EventHandler ProfileRemoved;
    }
}
