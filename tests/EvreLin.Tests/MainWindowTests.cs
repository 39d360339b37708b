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
/// plug-in, the USB drive plug-in and a file that is no assembly. Message boxes are closed.
/// </summary>
public class MainWindowFixture : PluginHost
{
    public MainWindow Window;
    public string AppData = Path.Combine(Path.GetTempPath(), "evrelin-main-" + Guid.NewGuid().ToString("N"));

    public MainWindowFixture()
    {
        string folder = Path.Combine(AppData, "plugins");
        Directory.CreateDirectory(folder);
        string bin = Path.GetDirectoryName(typeof(MainWindowFixture).Assembly.Location);
        File.Copy(Path.Combine(bin, "TestPlugin", "TestPlugin.dll"), Path.Combine(folder, "TestPlugin.dll"));
        File.Copy(Path.Combine(bin, "USBDrive.dll"), Path.Combine(folder, "USBDrive.dll"));
        File.WriteAllText(Path.Combine(folder, "Broken.dll"), "not an assembly");
        Environment.SetEnvironmentVariable("LOCALAPPDATA", AppData);
        StartUI(() => Window = new MainWindow(false, folder));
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
        Type manager = ProfileManagerLoader.ProfileManagers.Cast<object>().Single(m => m.GetType().Name == "TestProfileManager").GetType();
        return (T)manager.GetField(name).GetValue(null);
    }

    /// <summary>A peer of the test plug-in, handed to its peer manager as the add dialog does.</summary>
    private void AddPeer(string name)
    {
        PeerManager peers = PeerManagerLoader.PeerManagers.Cast<PeerManager>().Single(m => m.GetConnectionInterface() == "Test");
        Peer peer = (Peer)Activator.CreateInstance(peers.GetType().Assembly.GetType("TestPlugin.TestPeer"), name);
        _Fixture.OnUI(() => { peers.AddPeer(peer); return 0; });
    }

    [Fact]
    public void LoadedPluginsProfileIsListed_AndTheFileThatIsNoAssemblyIsSkipped()
    {
        ProfileListBoxItem item = _Fixture.Item("Test profile");
        Assert.NotNull(item);
        Assert.Equal(2, PeerManagerLoader.PeerManagers.Length);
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
        Assert.Equal(Utilities.StringTable.EvreLin_SyncProgressWindow_Completed, RowStatus(task));
    }

    /// <summary>The status text of the task's row, or null while its progress bar shows.</summary>
    private string RowStatus(ProfileTask task)
    {
        return _Fixture.OnUI(() =>
        {
            EXListViewItem row = _Fixture.Window._TaskListView.Items.Cast<EXListViewItem>().Single(r => r.Tag == task);
            Control panel = ((EXControlListViewSubItem)row.SubItems[1]).MyControl;
            return panel.Controls.OfType<ProgressBar>().Single().Visible ? null : panel.Controls.OfType<Label>().Single().Text;
        });
    }

    [Fact]
    public void ARunningSyncCancelledWithTheSyncButtonEndsCancelled_AndItsRowStaysSo()
    {
        ManualResetEvent gate = Static<ManualResetEvent>("Gate");
        ProfileListBoxItem item = _Fixture.Item("Test profile");
        ProfileTaskQueue queue = ProfileTaskQueue.GetInstance();
        MethodInfo click = typeof(MainWindow).GetMethod("_SyncButton_Click", BindingFlags.NonPublic | BindingFlags.Instance);
        gate.Reset();
        try
        {
            Assert.True(queue.AddTask(item.GetProfile(), null, false, true));
            ProfileTask task = queue.Tasks.Cast<ProfileTask>().Last();
            _Fixture.WaitFor(() => task.Status == ProfileTaskStatus.Running);
            // Yes in the cancel confirmation: the plug-in reports DONE 0x000E on this thread,
            // while its sync thread's last update waits to be shown.
            _Fixture.Answer("MessageBoxForm", form => form.DialogResult = DialogResult.Yes);
            _Fixture.OnUI(() =>
            {
                _Fixture.Window._ProfileListBox.SelectedItem = item;
                return click.Invoke(_Fixture.Window, new object[] { null, EventArgs.Empty });
            });
            Assert.Equal(ProfileTaskStatus.Cancelled, task.Status);
            Assert.Equal(Utilities.StringTable.EvreLin_SyncProgressWindow_Cancelled, RowStatus(task));
        }
        finally
        {
            gate.Set();
        }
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
            _Fixture.Answer("MessageBoxForm", form => form.Close());
            gate.Set();
        }
    }

    [Fact]
    public void AConflictThatADrivesPresetSettlesLeavesTheWindowEnabled()
    {
        string pc = Path.Combine(_Fixture.AppData, "pc"), drive = Path.Combine(_Fixture.AppData, "KINGSTON");
        Directory.CreateDirectory(pc);
        Directory.CreateDirectory(drive);
        File.WriteAllText(Path.Combine(pc, "note.txt"), "PC 1");
        // The drive added as the add dialog adds it; its folder pair and preset as its panel sets them.
        PeerManager drives = PeerManagerLoader.PeerManagers.Cast<PeerManager>().Single(m => m.GetConnectionInterface() == "USBDrive");
        Peer peer = null;
        EventHandler found = (sender, e) => peer = ((PeerEventArgs)e).peer;
        drives.PeerFound += found;
        Environment.SetEnvironmentVariable("EVRELIN_USB_DRIVES", drive);
        drives.StartDiscover();
        drives.StopDiscover();
        drives.PeerFound -= found;
        _Fixture.OnUI(() => { drives.AddPeer(peer); return 0; });
        Profile profile = _Fixture.Item("KINGSTON").GetProfile();
        object ui = profile.GetType().GetField("ProfileUI").GetValue(profile);
        Type pairType = ui.GetType().GetNestedType("FolderPair");
        object pair = Activator.CreateInstance(pairType);
        pairType.GetField("Name").SetValue(pair, "pc");
        pairType.GetField("Source").SetValue(pair, pc);
        pairType.GetField("Destination").SetValue(pair, "Files");
        pairType.GetField("Activated").SetValue(pair, true);
        ((System.Collections.IList)profile.GetType().GetProperty("Folders").GetValue(profile)).Add(pair);
        FieldInfo preset = ui.GetType().GetField("DefaultAction");
        preset.SetValue(ui, Enum.Parse(preset.FieldType, "UseRemote"));
        _Fixture.OnUI(() => { _Fixture.Window.Show(); return 0; });
        Func<ProfileTask> sync = () =>
        {
            Assert.True(ProfileTaskQueue.GetInstance().AddTask(profile, null, false, true));
            ProfileTask task = ProfileTaskQueue.GetInstance().Tasks.Cast<ProfileTask>().Last();
            _Fixture.WaitFor(() => task.Status == ProfileTaskStatus.Completed);
            return task;
        };
        sync();
        foreach (string folder in new[] { pc, Path.Combine(drive, "Files") })
        {
            File.WriteAllText(Path.Combine(folder, "note.txt"), folder == pc ? "PC 2" : "drive 2");
            File.SetLastWriteTimeUtc(Path.Combine(folder, "note.txt"), DateTime.UtcNow.AddMinutes(folder == pc ? 1 : 2));
        }
        sync();
        Assert.Equal("drive 2", File.ReadAllText(Path.Combine(pc, "note.txt")));
        Assert.True(_Fixture.OnUI(() => _Fixture.Window.Enabled));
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
