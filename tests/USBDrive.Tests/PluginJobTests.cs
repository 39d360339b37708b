using System;
using System.IO;
using System.Linq;
using System.Threading;
using Plugin;
using USBDrive;
using Xunit;

/// <summary>
/// The plug-in's jobs as the main window runs them: a drive found and added, syncs, the conflict
/// dialog, the panel's edits, the preview and the deletion.
/// </summary>
[Collection("USB drive")]
public class PluginJobTests
{
    private readonly USBDriveFixture _Fixture;

    public PluginJobTests(USBDriveFixture fixture)
    {
        _Fixture = fixture;
    }

    private static void WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(condition());
    }

    [Fact]
    public void DriveThatAppearsIsFoundAndConnected_AddingItCreatesItsProfileOnce()
    {
        string drive = _Fixture.NewDrive("KINGSTON", "notes.txt");
        USBDrivePeer peer = _Fixture.Discover(drive);
        Assert.Equal("KINGSTON (" + drive + ")", peer.GetName());
        Assert.Equal(PeerType.DISK, peer.GetPeerType());

        USBDriveProfile profile = _Fixture.AddDrive(drive);
        Assert.Equal("KINGSTON", profile.GetName());
        Assert.True(profile.IsConnected());
        Assert.Equal(_Fixture.Profiles.GetReplicaId(drive, false), profile.USBDriveGUID);
        Assert.Contains(profile.ProfileUI, USBDriveProfileUIManager.GetInstance().GetProfileUIs().Cast<object>());

        int count = _Fixture.Profiles.GetProfiles().Length;
        _Fixture.OnUI(() => { _Fixture.Peers.AddPeer(peer); return 0; });
        Assert.Equal(count, _Fixture.Profiles.GetProfiles().Length);
    }

    [Fact]
    public void SyncCopiesTheFoldersToTheDriveAndBack_AndTheSecondSyncCopiesOnlyChanges()
    {
        string pc = Path.Combine(_Fixture.Root, "pc-sync");
        USBDriveFixture.Write(Path.Combine(pc, "letter.txt"), "from the PC");
        USBDriveFixture.Write(Path.Combine(pc, "photos", "cat.txt"), "cat");
        string drive = _Fixture.NewDrive("SYNC", Path.Combine("Backup", "from-drive.txt"));
        USBDriveProfile profile = _Fixture.AddDrive(drive, USBDriveFixture.Pair(pc, "Backup"));

        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
        Assert.Equal("from the PC", File.ReadAllText(Path.Combine(drive, "Backup", "letter.txt")));
        Assert.Equal("cat", File.ReadAllText(Path.Combine(drive, "Backup", "photos", "cat.txt")));
        Assert.Equal("SYNC " + Path.Combine("Backup", "from-drive.txt"), File.ReadAllText(Path.Combine(pc, "from-drive.txt")));
        Assert.True(profile.LastSyncTime > DateTime.UtcNow.AddMinutes(-1));

        // A copy on the drive that the sync would overwrite if it copied the file again.
        string unchanged = Path.Combine(drive, "Backup", "photos", "cat.txt");
        DateTime written = File.GetLastWriteTimeUtc(unchanged);
        File.WriteAllText(unchanged, "not copied again");
        File.SetLastWriteTimeUtc(unchanged, written);
        USBDriveFixture.Write(Path.Combine(pc, "letter.txt"), "changed on the PC");
        File.SetLastWriteTimeUtc(Path.Combine(pc, "letter.txt"), DateTime.UtcNow.AddMinutes(1));
        File.Delete(Path.Combine(drive, "Backup", "from-drive.txt"));

        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
        Assert.Equal("changed on the PC", File.ReadAllText(Path.Combine(drive, "Backup", "letter.txt")));
        Assert.Equal("not copied again", File.ReadAllText(unchanged));
        Assert.False(File.Exists(Path.Combine(pc, "from-drive.txt")));
        Assert.True(File.Exists(Path.Combine(_Fixture.Root, "Trash", "files", "from-drive.txt")));
    }

    /// <summary>A drive with a profile for the PC folder, after a first sync of one file.</summary>
    private USBDriveProfile SyncedDrive(string name, out string pc, out string driveFolder)
    {
        pc = Path.Combine(_Fixture.Root, "pc-" + name);
        USBDriveFixture.Write(Path.Combine(pc, "plan.txt"), "first plan");
        string drive = _Fixture.NewDrive(name);
        USBDriveProfile profile = _Fixture.AddDrive(drive, USBDriveFixture.Pair(pc, "Plans"));
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
        driveFolder = Path.Combine(drive, "Plans");
        return profile;
    }

    /// <summary>The file changed on both sides, the drive's copy written last.</summary>
    private static void ChangeOnBothSides(string pc, string driveFolder)
    {
        USBDriveFixture.Write(Path.Combine(pc, "plan.txt"), "PC plan");
        File.SetLastWriteTimeUtc(Path.Combine(pc, "plan.txt"), DateTime.UtcNow.AddMinutes(1));
        USBDriveFixture.Write(Path.Combine(driveFolder, "plan.txt"), "drive plan");
        File.SetLastWriteTimeUtc(Path.Combine(driveFolder, "plan.txt"), DateTime.UtcNow.AddMinutes(2));
    }

    [Fact]
    public void FileChangedOnBothSidesOpensTheConflictDialog_AndTheChoiceIsApplied()
    {
        string pc, driveFolder;
        USBDriveProfile profile = SyncedDrive("CONFLICT", out pc, out driveFolder);
        ChangeOnBothSides(pc, driveFolder);
        string shown = null;
        _Fixture.Answer("ConflictResolution", form =>
        {
            shown = ((System.Windows.Forms.Label)USBDriveFixture.Field(form, "lbLocalFileName")).Text + "|" +
                ((System.Windows.Forms.Label)USBDriveFixture.Field(form, "lbRemoteFileSize")).Text;
            USBDriveFixture.Call(form, "plUsbDrive_Click");
        });

        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
        Assert.Equal("plan.txt|File size 10", shown);
        Assert.Equal("drive plan", File.ReadAllText(Path.Combine(pc, "plan.txt")));
        Assert.Equal("drive plan", File.ReadAllText(Path.Combine(driveFolder, "plan.txt")));
    }

    [Fact]
    public void PanelEditsTakeEffect_TheyAreSavedAndTheNextSyncUsesThem()
    {
        string pc = Path.Combine(_Fixture.Root, "pc-panel");
        USBDriveFixture.Write(Path.Combine(pc, "old", "a.txt"), "a");
        USBDriveFixture.Write(Path.Combine(pc, "new", "b.txt"), "b");
        string drive = _Fixture.NewDrive("PANEL");
        USBDriveProfile profile = _Fixture.AddDrive(drive, USBDriveFixture.Pair(Path.Combine(pc, "old"), "Old"));
        USBDriveProfileConfigurationPanel panel = _Fixture.OnUI(() => (USBDriveProfileConfigurationPanel)profile.GetConfigurationUI());
        _Fixture.Answer("AddFolder", form =>
        {
            form.Controls["_PCDirBox"].Text = Path.Combine(pc, "new");
            form.Controls["_DeviceDirBox"].Text = "";
            ((System.Windows.Forms.Button)form.Controls["_OKButton"]).PerformClick();
        });

        _Fixture.OnUI(() =>
        {
            panel.txtProfileName.Text = "Panel drive";
            panel._radioButton_localwin.Checked = true;
            USBDriveFixture.Call(panel, "_AddButton_Click");
            System.Windows.Forms.ListView folders = (System.Windows.Forms.ListView)USBDriveFixture.Field(panel, "FoldersCtrl");
            folders.Items[5].Checked = false;
            return panel.Save();
        });

        Assert.Equal("Panel drive", profile.GetName());
        Assert.Equal(ProfileInfoStoreNS.ProfileInfo.ConflictAction.KeepOriginal, profile.ProfileUI.DefaultAction);
        string saved = File.ReadAllText(Path.Combine(_Fixture.Root, "local", "Alririo", "EvreLin", "DriveProfile.xml"));
        Assert.Contains("Alririo Sync Folders\\new", saved);
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
        Assert.Equal("b", File.ReadAllText(Path.Combine(drive, "Alririo Sync Folders", "new", "b.txt")));
        Assert.False(Directory.Exists(Path.Combine(drive, "Old")));
    }

    [Fact]
    public void PreviewOnConnectListsTheFoldersThatTheSyncCopies_AndQueuesTheSyncOnOK()
    {
        string pc = Path.Combine(_Fixture.Root, "pc-preview");
        Directory.CreateDirectory(pc);
        string drive = _Fixture.NewDrive("PREVIEW");
        USBDriveProfile profile = _Fixture.AddDrive(drive, USBDriveFixture.Pair(pc, "Chosen"), USBDriveFixture.Pair(pc, "Left out", false));
        Directory.Delete(drive, true);
        WaitFor(() => !profile.IsConnected());
        string[] listed = null;
        _Fixture.Answer("PreviewChange", form =>
        {
            System.Windows.Forms.ListView list = (System.Windows.Forms.ListView)form.Controls.Find("_FolderList", true)[0];
            listed = list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(item => item.SubItems[2].Text).ToArray();
            ((System.Windows.Forms.Button)form.Controls["_SyncButton"]).PerformClick();
        });
        bool preview = GlobalSetting.ShowPreview;
        GlobalSetting.ShowPreview = true;
        try
        {
            Directory.CreateDirectory(drive);
            File.WriteAllText(Path.Combine(drive, "drive.id"), profile.GetGUID());
            WaitFor(() => listed != null);
        }
        finally
        {
            GlobalSetting.ShowPreview = preview;
        }

        Assert.Equal(new string[] { drive + "Chosen" }, listed);
        Assert.True(profile.IsConnected());
        // The task is queued once the dialog has closed.
        ProfileTask task = null;
        WaitFor(() => (task = ProfileTaskQueue.GetInstance().Tasks.Cast<ProfileTask>().SingleOrDefault(t => t.Profile == profile)) != null);
        ProfileTaskQueue.GetInstance().RemoveTask(task);
    }

    [Fact]
    public void DeleteRemovesTheProfile_AndTellsTheWindowEvenWhenThereIsNothingToRemove()
    {
        string drive = _Fixture.NewDrive("DELETE");
        USBDriveProfile profile = _Fixture.AddDrive(drive);
        _Fixture.OnUI(() => profile.GetConfigurationUI().Save());
        string file = Path.Combine(_Fixture.Root, "local", "Alririo", "EvreLin", "DriveProfile.xml");
        Assert.Contains(profile.GetGUID(), File.ReadAllText(file));
        lock (_Fixture.Removed) _Fixture.Removed.Clear();

        _Fixture.Profiles.Delete(profile);
        _Fixture.Profiles.Delete(profile);

        Assert.DoesNotContain(profile, _Fixture.Profiles.GetProfiles().Cast<Profile>());
        Assert.DoesNotContain(profile.ProfileUI, USBDriveProfileUIManager.GetInstance().GetProfileUIs().Cast<object>());
        Assert.DoesNotContain(profile.GetGUID(), File.ReadAllText(file));
        Assert.Equal(new object[] { profile.ProfileUI, null }, _Fixture.Removed.Select(e => (object)e.ProfileUI).ToArray());
    }
}
