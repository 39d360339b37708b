using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ProfileInfoStoreNS;
using USBDrive;
using Xunit;

/// <summary>
/// The rules under the plug-in's jobs: how a conflict choice is applied, items that fail, a drive
/// pulled out during a sync, the preview with nothing to copy.
/// </summary>
[Collection("USB drive")]
public class RuleTests
{
    private readonly USBDriveFixture _Fixture;

    public RuleTests(USBDriveFixture fixture)
    {
        _Fixture = fixture;
    }

    /// <summary>A profile for a PC folder of the given files, with its pair on the drive.</summary>
    private USBDriveProfile Drive(string name, out string pc, out string driveFolder, params string[] files)
    {
        pc = Path.Combine(_Fixture.Root, "pc-" + name);
        Directory.CreateDirectory(pc);
        foreach (string file in files)
        {
            USBDriveFixture.Write(Path.Combine(pc, file), file);
        }
        string drive = _Fixture.NewDrive(name);
        driveFolder = Path.Combine(drive, "Files");
        return _Fixture.AddDrive(drive, USBDriveFixture.Pair(pc, "Files"));
    }

    private static void Write(string file, string text, int minutes)
    {
        USBDriveFixture.Write(file, text);
        File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(minutes));
    }

    [Fact]
    public void ConflictChoicesOfThePanelAndForDeletionsAreAppliedWithoutAsking()
    {
        bool asked = false;
        _Fixture.Answer("ConflictResolution", form => { asked = true; form.Close(); });
        string pc, driveFolder;
        USBDriveProfile profile = Drive("CHOICES", out pc, out driveFolder, "pc-wins.txt", "drive-wins.txt", "both.txt", "deleted.txt");
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));

        Action<string, string, string> conflict = (file, pcText, driveText) =>
        {
            Write(Path.Combine(pc, file), pcText, 1);
            Write(Path.Combine(driveFolder, file), driveText, 2);
        };
        conflict("pc-wins.txt", "PC 1", "drive 1");
        profile.ProfileUI.DefaultAction = ProfileInfo.ConflictAction.KeepOriginal;
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
        Assert.Equal("PC 1", File.ReadAllText(Path.Combine(driveFolder, "pc-wins.txt")));

        conflict("drive-wins.txt", "PC 2", "drive 2");
        profile.ProfileUI.DefaultAction = ProfileInfo.ConflictAction.UseRemote;
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
        Assert.Equal("drive 2", File.ReadAllText(Path.Combine(pc, "drive-wins.txt")));

        // Keep both: the older version stays under a new name, on both sides.
        conflict("both.txt", "PC 3", "drive 3");
        profile.ProfileUI.DefaultAction = ProfileInfo.ConflictAction.KeepBoth;
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
        foreach (string folder in new string[] { pc, driveFolder })
        {
            Assert.Equal("drive 3", File.ReadAllText(Path.Combine(folder, "both.txt")));
            Assert.Equal("PC 3", File.ReadAllText(Path.Combine(folder, "Copy - both.txt")));
        }

        // A file deleted on one side and changed on the other comes back with the change.
        Write(Path.Combine(pc, "deleted.txt"), "PC 4", 1);
        File.Delete(Path.Combine(driveFolder, "deleted.txt"));
        profile.ProfileUI.DefaultAction = ProfileInfo.ConflictAction.Ask;
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
        Assert.Equal("PC 4", File.ReadAllText(Path.Combine(driveFolder, "deleted.txt")));
        Assert.False(asked);
    }

    [Fact]
    public void ItemsThatFailAreReportedWithTheirErrorAndTheRestIsCopied()
    {
        string pc, driveFolder;
        USBDriveProfile profile = Drive("FAILED", out pc, out driveFolder, "a.txt", "b.txt", "c.txt");
        string[] vanished = null;
        // Once the first file has reached the drive, the others go from the PC before they are copied.
        string result = _Fixture.Sync(profile, progress =>
        {
            if (progress > 50 && vanished == null)
            {
                vanished = Directory.GetFiles(pc).Where(file => !File.Exists(Path.Combine(driveFolder, Path.GetFileName(file)))).ToArray();
                Array.ForEach(vanished, File.Delete);
            }
        });

        Assert.Equal("DONE 0x0016", result);
        Assert.Equal(2, vanished.Length);
        Assert.Single(Directory.GetFiles(driveFolder, "*.txt"));
        // The details of the run are written after its end is reported.
        Func<string> details = () => string.Join("", Directory.GetFiles(Path.Combine(_Fixture.Root, "local", "Alririo", "EvreLin", "Log", "LogWindow"))
            .Select(File.ReadAllText));
        Func<bool> written = () => vanished.All(file => details().Contains(Path.GetFileName(file) + "<"));
        for (int i = 0; i < 50 && !written(); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(written());
        Assert.Contains("Failed to upload file to remote device.", details());
    }

    [Fact]
    public void DriveRemovedDuringTheSyncEndsItWithAnError_AndThePCFilesStay()
    {
        string pc, driveFolder;
        USBDriveProfile profile = Drive("PULLED", out pc, out driveFolder, "a.txt", "b.txt", "c.txt");
        string drive = Path.GetDirectoryName(driveFolder);
        bool pulled = false;
        // Pulled out when the first file has reached it: its path leads nowhere from then on.
        string result = _Fixture.Sync(profile, progress =>
        {
            if (progress > 50 && !pulled)
            {
                pulled = true;
                Directory.Delete(drive, true);
                File.WriteAllText(drive, "");
            }
        });

        Assert.True(pulled);
        Assert.Equal("DONE 0x3000", result);
        Assert.Equal(3, Directory.GetFiles(pc, "*.txt").Length);
        for (int i = 0; i < 50 && profile.IsConnected(); i++)
        {
            Thread.Sleep(100);
        }
        Assert.False(profile.IsConnected());
    }

    [Fact]
    public void PreviewWithNothingToCopyAsksForFolders_AndOffersNoSync()
    {
        string drive = _Fixture.NewDrive("EMPTY");
        USBDriveProfile profile = _Fixture.AddDrive(drive, USBDriveFixture.Pair(_Fixture.Root, "Off", false));
        string[] shown = _Fixture.OnUI(() =>
        {
            using (PreviewChange preview = new PreviewChange(profile))
            {
                return new string[] { preview.Controls["_HintLabel"].Text, preview.Controls["_SyncButton"].Enabled.ToString(),
                    ((ListView)preview.Controls.Find("_FolderList", true)[0]).Items.Count.ToString() };
            }
        });
        Assert.Equal(new string[] { "Select folder to sync", "False", "0" }, shown);
    }
}
