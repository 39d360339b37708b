using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvreLin;
using EXControls;
using Microsoft.Win32;
using Plugin;
using Xunit;

/// <summary>
/// One main window for the class, built on its own UI thread from a folder that holds the test
/// plug-in and a file that is no assembly.
/// </summary>
public class MainWindowFixture : IDisposable
{
    public MainWindow Window;
    public string AppData = Path.Combine(Path.GetTempPath(), "evrelin-main-" + Guid.NewGuid().ToString("N"));

    public MainWindowFixture()
    {
        string folder = Path.Combine(AppData, "plugins");
        Directory.CreateDirectory(folder);
        string bin = Path.GetDirectoryName(typeof(MainWindowFixture).Assembly.Location);
        File.Copy(Path.Combine(bin, "TestPlugin", "TestPlugin.dll"), Path.Combine(folder, "TestPlugin.dll"));
        File.WriteAllText(Path.Combine(folder, "Broken.dll"), "not an assembly");
        Environment.SetEnvironmentVariable("LOCALAPPDATA", AppData);
        ManualResetEvent ready = new ManualResetEvent(false);
        Thread ui = new Thread(delegate ()
        {
            Window = new MainWindow(false, folder);
            ready.Set();
            Application.Run();
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        ready.WaitOne();
    }

    public T OnUI<T>(Func<T> read)
    {
        return (T)Window.Invoke(read);
    }

    public void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !OnUI(condition); i++)
        {
            Thread.Sleep(50);
        }
        Assert.True(OnUI(condition));
    }

    public ProfileListBoxItem Item(string name)
    {
        return OnUI(() => Window._ProfileListBox.Items.Cast<ProfileListBoxItem>().FirstOrDefault(i => i.GetProfileUI().GetName() == name));
    }

    public void Dispose()
    {
        Window.BeginInvoke(new MethodInvoker(Application.ExitThread));
    }
}

public class MainWindowTests : IClassFixture<MainWindowFixture>
{
    private MainWindowFixture _Fixture;

    public MainWindowTests(MainWindowFixture fixture)
    {
        _Fixture = fixture;
    }

    private static T Static<T>(string name)
    {
        Type manager = ProfileManagerLoader.ProfileManagers.Cast<object>().Single().GetType();
        return (T)manager.GetField(name).GetValue(null);
    }

    /// <summary>A peer of the test plug-in, handed to its peer manager as the add dialog does.</summary>
    private void AddPeer(string name)
    {
        PeerManager peers = (PeerManager)PeerManagerLoader.PeerManagers.GetValue(0);
        Peer peer = (Peer)Activator.CreateInstance(peers.GetType().Assembly.GetType("TestPlugin.TestPeer"), name);
        _Fixture.OnUI(() => { peers.AddPeer(peer); return 0; });
    }

    [Fact]
    public void LoadedPluginsProfileIsListed_AndTheFileThatIsNoAssemblyIsSkipped()
    {
        ProfileListBoxItem item = _Fixture.Item("Test profile");
        Assert.NotNull(item);
        Assert.Single(PeerManagerLoader.PeerManagers);
        Assert.Same(_Fixture.Window, _Fixture.OnUI(() => _Fixture.Window.ShowTarget));
        Assert.NotNull(_Fixture.OnUI(() => item.GetProfileUI().GetProfileConfigurationPanel().Parent));
    }

    [Fact]
    public void ProfilesAddedAndRemovedByThePluginKeepTheListCurrent()
    {
        AddPeer("Second phone");
        ProfileListBoxItem item = _Fixture.Item("Second phone");
        Assert.NotNull(item);
        item.GetProfile().GetProfileManager().Delete(item.GetProfile());
        _Fixture.WaitFor(() => _Fixture.Item("Second phone") == null && _Fixture.Window.Enabled);
    }

    [Fact]
    public void QueueRunsTheTaskThroughItsProfileManager_AndItsRowShowsTheStatus()
    {
        Profile profile = _Fixture.Item("Test profile").GetProfile();
        Assert.True(ProfileTaskQueue.GetInstance().AddTask(profile, null, false, true));
        ProfileTask task = ProfileTaskQueue.GetInstance().Tasks.Cast<ProfileTask>().Last();
        _Fixture.WaitFor(() => task.Status == ProfileTaskStatus.Completed);
        Assert.Contains(profile, Static<System.Collections.ArrayList>("SyncedProfiles").ToArray());
        string status = _Fixture.OnUI(() =>
        {
            EXListViewItem row = _Fixture.Window._TaskListView.Items.Cast<EXListViewItem>().Single(r => r.Tag == task);
            Control panel = ((EXControlListViewSubItem)row.SubItems[1]).MyControl;
            return panel.Controls.OfType<Label>().Single().Text;
        });
        Assert.Equal(Utilities.StringTable.EvreLin_SyncProgressWindow_Completed, status);
    }

    [Fact]
    public void AProfileWhoseScheduleIsDueGetsARegularTaskThatRuns()
    {
        Profile profile = _Fixture.Item("Test profile").GetProfile();
        FieldInfo due = profile.GetType().GetField("Due");
        MethodInfo tick = typeof(MainWindow).GetMethod("_ScheduleTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
        due.SetValue(profile, DateTime.UtcNow.AddMinutes(-1));
        try
        {
            _Fixture.OnUI(() => tick.Invoke(_Fixture.Window, new object[] { null, EventArgs.Empty }));
        }
        finally
        {
            due.SetValue(profile, DateTime.MinValue);
        }
        ProfileTask task = ProfileTaskQueue.GetInstance().Tasks.Cast<ProfileTask>().Last();
        Assert.Same(profile, task.Profile);
        Assert.True(task.IsRegular);
        _Fixture.WaitFor(() => task.Status == ProfileTaskStatus.Completed);
    }

    [Fact]
    public void CancelledWaitingTaskLeavesTheQueue_AndIsNotRun()
    {
        ManualResetEvent gate = Static<ManualResetEvent>("Gate");
        Profile first = _Fixture.Item("Test profile").GetProfile();
        AddPeer("Waiting phone");
        Profile second = _Fixture.Item("Waiting phone").GetProfile();
        ProfileTaskQueue queue = ProfileTaskQueue.GetInstance();
        gate.Reset();
        try
        {
            Assert.True(queue.AddTask(first, null, false, true));
            ProfileTask running = queue.Tasks.Cast<ProfileTask>().Last();
            _Fixture.WaitFor(() => running.Status == ProfileTaskStatus.Running);
            // The running profile's panel is off until its sync ends.
            ProfileConfigurationPanel panel = _Fixture.Item("Test profile").GetProfileUI().GetProfileConfigurationPanel();
            _Fixture.WaitFor(() => !panel.Enabled);
            Assert.True(queue.AddTask(second, null, false, true));
            ProfileTask waiting = queue.Tasks.Cast<ProfileTask>().Last();
            Assert.True(queue.CancelWaitingTask(waiting));
            Assert.Equal(ProfileTaskStatus.Cancelled, waiting.Status);
            _Fixture.WaitFor(() => !queue.Tasks.Cast<ProfileTask>().Contains(waiting));
            gate.Set();
            _Fixture.WaitFor(() => running.Status == ProfileTaskStatus.Completed && panel.Enabled);
            Assert.DoesNotContain(second, Static<System.Collections.ArrayList>("SyncedProfiles").ToArray());
        }
        finally
        {
            gate.Set();
        }
    }

    [Fact]
    public void SettingsDialogSavesWhatItShows_AndShowsWhatIsSaved()
    {
        bool autoStartup = GlobalSetting.AutoStartup, preview = GlobalSetting.ShowPreview;
        try
        {
            GlobalSetting.AutoStartup = false;
            GlobalSetting.ShowPreview = true;
            bool shownPreview = false;
            SettingDialog dlg = _Fixture.OnUI(() => SettingDialog.GetInstance());
            EventHandler confirm = delegate
            {
                shownPreview = dlg.ShowPreview;
                dlg.AutoStartup = true;
                dlg.ShowPreview = false;
                dlg.DialogResult = DialogResult.OK;
            };
            dlg.Shown += confirm;
            _Fixture.OnUI(() => { _Fixture.Window.ShowSettings(); return 0; });
            dlg.Shown -= confirm;
            Assert.True(shownPreview);
            Assert.True(GlobalSetting.AutoStartup);
            Assert.False(GlobalSetting.ShowPreview);
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                Assert.EndsWith("/autostartup", (string)run.GetValue("Alririo AnySync"));
            }
        }
        finally
        {
            GlobalSetting.AutoStartup = autoStartup;
            GlobalSetting.ShowPreview = preview;
        }
    }
}
