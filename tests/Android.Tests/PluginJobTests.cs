using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Android;
using AndroidUI;
using Microsoft.Communications.Contacts;
using Plugin;
using ProfileInfoStoreNS;
using Xunit;

[CollectionDefinition("Android")]
public class AndroidCollection : ICollectionFixture<AndroidFixture>
{
}

/// <summary>
/// The plug-in's jobs as the main window runs them, with the phone stand-in on WiFi, USB or adb:
/// a phone added, its panel's edits, syncs of PIM data, folders and camera files, the camera
/// clash's dialog, cancel, deletion on either side, a sync that the phone asks for, the firmware.
/// </summary>
[Collection("Android")]
public class PluginJobTests
{
    private readonly AndroidFixture _Fixture;

    public PluginJobTests(AndroidFixture fixture)
    {
        _Fixture = fixture;
    }

    /// <summary>The profile set to sync the PC folder and to back up the camera into the backup folder.</summary>
    private string[] SyncEverything(AndroidProfile profile, string name)
    {
        string pc = Path.Combine(_Fixture.Root, name + "-pc"), backup = Path.Combine(_Fixture.Root, name + "-camera");
        AndroidProfileUI ui = profile.ProfileUI;
        ui.SyncItems = ProfileInfo.SyncItemType.Contacts | ProfileInfo.SyncItemType.Calendar;
        ui.SyncFolderPairs[0].SourcePath = pc;
        ui.SyncFolderPairs[0].Activated = true;
        ui.BackupItems = ProfileInfo.BackupItemType.Camera;
        ui.BackupFolderPairs[0].DestinationPath = backup;
        return new[] { pc, backup };
    }

    [Fact]
    public void UsbPhoneIsPairedAndGetsItsProfile_ThePanelsEditsAreStored()
    {
        using (Phone phone = _Fixture.StartPhone("Usbphone", "usb:COM5"))
        {
            AndroidProfile profile = _Fixture.ProfileOf(phone);
            Assert.Equal("Usbphone", profile.GetName());
            Assert.True(profile.IsConnected());
            Assert.Equal(ConnectionInterface.USB, profile.GetConnectionInterface());
            phone.WaitForLine("Profile of " + _Fixture.Usb.GUID + " kept");
            Assert.Contains(profile.ProfileUI, AndroidProfileUIManager.GetInstance().GetProfileUIs().Cast<object>());

            AndroidProfileConfigurationPanel panel = _Fixture.OnUI(() => (AndroidProfileConfigurationPanel)profile.ProfileUI.GetProfileConfigurationPanel());
            _Fixture.OnUI(() =>
            {
                panel.SyncContacts = true;
                panel.SyncCalendar = true;
                panel.SyncFile = true;
                ((ListView)AndroidFixture.Field(panel, "_FolderSelectionControl")).Items[2].Checked = true;
                return panel.Save();
            });
            ProfileInfo info;
            Assert.True(ProfileInfoStore.Instance.TryGetProfileInfo(profile.GetGUID(), out info));
            Assert.Equal(ProfileInfo.SyncItemType.Contacts | ProfileInfo.SyncItemType.Calendar, info.SyncItems);
            Assert.Equal(ProfileInfo.BackupItemType.Camera, info.BackupItems);
            ProfileInfo.FolderPair folder = (ProfileInfo.FolderPair)info.SyncFolderPairs.GetValue(0);
            Assert.True(folder.Activated);
            Assert.Equal(AndroidProfileUI.DEFAULT_REMOTE_FOLDER_PATH_EVRELIN, folder.DestinationPath);
        }
    }

    [Fact]
    public void UsbPhonePluggedInBeforeTheStartGetsItsProfileOnce()
    {
        Phone phone = _Fixture.PresentAtStart;
        AndroidProfile profile = _Fixture.ProfileOf(phone);
        Assert.True(profile.IsConnected());
        Assert.Equal("COM3", profile.UsbPeer.ComPort);
        phone.WaitForLine("Profile of " + _Fixture.Usb.GUID + " kept");
        Assert.Single(_Fixture.Profiles.GetProfiles().Cast<AndroidProfile>(), p => p.GetGUID() == phone.Guid);
        Assert.Single(phone.Lines, l => l.StartsWith("Profile of "));
    }

    [Fact]
    public void UsbPhoneSyncsFoldersAndCameraThroughItsStorage()
    {
        using (Phone phone = _Fixture.StartPhone("Storagephone", "usb:COM8"))
        {
            AndroidFixture.Write(phone.Sdcard("EvreLin", "notes.txt"), "on the phone's storage");
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", "IMG_20190102_030405.jpg"), "usb photo");
            File.SetLastWriteTimeUtc(phone.Sdcard("DCIM", "Camera", "IMG_20190102_030405.jpg"), new DateTime(2019, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            AndroidProfile profile = _Fixture.ProfileOf(phone);
            string[] pc = SyncEverything(profile, "usb");
            profile.ProfileUI.SyncItems = ProfileInfo.SyncItemType.None;
            AndroidFixture.Write(Path.Combine(pc[0], "Docs", "pc.txt"), "from the PC");

            Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
            Assert.Equal(Connection.USB, profile.SyncConnection);
            Assert.Equal("on the phone's storage", File.ReadAllText(Path.Combine(pc[0], "notes.txt")));
            Assert.Equal("from the PC", File.ReadAllText(phone.Sdcard("EvreLin", "Docs", "pc.txt")));
            Assert.Equal("usb photo", File.ReadAllText(Path.Combine(pc[1], "2019-01-02", "IMG_20190102_030405.jpg")));
        }
    }

    [Fact]
    public void WiFiPhoneAddedWithThePasskey_SyncsPimDataFoldersAndCamera_TheSecondSyncOnlyChanges()
    {
        using (Phone phone = _Fixture.StartPhone("Wifiphone", "wifi"))
        {
            AndroidFixture.Write(phone.Sdcard("EvreLin", "Notes", "phone.txt"), "from the phone");
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", "IMG_20150623_101010.jpg"), "photo 1");
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", "holiday.jpg"), "photo 2");
            File.SetLastWriteTimeUtc(phone.Sdcard("DCIM", "Camera", "holiday.jpg"), new DateTime(2016, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            Contact ann = new Contact();
            ann.Names.Add(new Name("Ann Lee", null, null, null, "Lee", null, "Ann", null, null, null));
            new ContactManager().AddContactByRef(ref ann);

            AndroidProfile profile = _Fixture.AddOverWiFi(phone);
            Assert.True(profile.IsConnected());
            string[] pc = SyncEverything(profile, "wifi");
            AndroidFixture.Write(Path.Combine(pc[0], "Docs", "Deep", "pc.txt"), "from the PC");

            Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
            Assert.Contains("FN:Ann Lee", File.ReadAllText(Directory.GetFiles(Path.Combine(phone.Store, "Contacts")).Single()));
            Assert.Equal("from the phone", File.ReadAllText(Path.Combine(pc[0], "Notes", "phone.txt")));
            Assert.Equal("from the PC", File.ReadAllText(phone.Sdcard("EvreLin", "Docs", "Deep", "pc.txt")));
            Assert.Equal("photo 1", File.ReadAllText(Path.Combine(pc[1], "2015-06-23", "IMG_20150623_101010.jpg")));
            Assert.Equal("photo 2", File.ReadAllText(Path.Combine(pc[1], "2016-01-02", "holiday.jpg")));

            int seen = phone.Lines.Count;
            AndroidFixture.Write(phone.Sdcard("EvreLin", "Notes", "phone.txt"), "changed on the phone");
            File.SetLastWriteTimeUtc(phone.Sdcard("EvreLin", "Notes", "phone.txt"), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
            Assert.Equal("changed on the phone", File.ReadAllText(Path.Combine(pc[0], "Notes", "phone.txt")));
            string[] moved = phone.Lines.Skip(seen).Where(l => l.StartsWith("FTP: RETR") || l.StartsWith("FTP: STOR")).ToArray();
            Assert.Equal(new[] { @"FTP: RETR Notes\phone.txt" }, moved);
        }
    }

    [Fact]
    public void CameraFileThatClashesOpensTheConflictDialog_KeepingBothRenamesTheNewOne()
    {
        using (Phone phone = _Fixture.StartPhone("Clashphone", "wifi"))
        {
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", "IMG_20170304_101010.jpg"), "the phone's photo");
            AndroidProfile profile = _Fixture.AddOverWiFi(phone);
            string backup = SyncEverything(profile, "clash")[1];
            profile.ProfileUI.SyncItems = ProfileInfo.SyncItemType.None;
            profile.ProfileUI.SyncFolderPairs[0].Activated = false;
            AndroidFixture.Write(Path.Combine(backup, "2017-03-04", "IMG_20170304_101010.jpg"), "another photo");
            string shown = null;
            _Fixture.Answer("ConflictResolution", form =>
            {
                shown = ((Label)AndroidFixture.Field(form, "lbRemoteFileName")).Text;
                form.GetType().GetMethod("plKeepBoth_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
            });

            Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
            Assert.Contains("IMG_20170304_101010.jpg", shown);
            Assert.Equal("another photo", File.ReadAllText(Path.Combine(backup, "2017-03-04", "IMG_20170304_101010.jpg")));
            Assert.Equal("the phone's photo", File.ReadAllText(Path.Combine(backup, "2017-03-04", "IMG_20170304_101010-1.jpg")));
        }
    }

    [Fact]
    public void AdbPhoneSyncsThroughTheAdbServersForwards()
    {
        using (Phone phone = _Fixture.StartPhone("Adbphone", "adb"))
        {
            AndroidFixture.Write(phone.Sdcard("EvreLin", "notes.txt"), "over adb");
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", "IMG_20180506_070809.jpg"), "adb photo");
            AndroidProfile profile = _Fixture.ProfileOf(phone);
            Assert.StartsWith("ADB_127.0.0.1:", profile.UsbPeer.ComPort);
            string[] pc = SyncEverything(profile, "adb");

            Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
            Assert.Equal(Connection.ADB, profile.SyncConnection);
            Assert.Equal("over adb", File.ReadAllText(Path.Combine(pc[0], "notes.txt")));
            Assert.Equal("adb photo", File.ReadAllText(Path.Combine(pc[1], "2018-05-06", "IMG_20180506_070809.jpg")));
            Assert.Contains(phone.Lines, l => l == "USB: 6 1");
        }
    }

    [Fact]
    public void APhoneOnAdbIsFoundAfterTheAdbServerHasEnded()
    {
        using (System.Diagnostics.Process kill = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("adb", "kill-server") { UseShellExecute = false }))
        {
            kill.WaitForExit();
        }
        using (Phone phone = _Fixture.StartPhone("Lateadbphone", "adb"))
        {
            Assert.StartsWith("ADB_127.0.0.1:", _Fixture.ProfileOf(phone).UsbPeer.ComPort);
        }
    }

    [Fact]
    public void CancelledSyncEndsCancelled()
    {
        using (Phone phone = _Fixture.StartPhone("Cancelphone", "wifi"))
        {
            AndroidProfile profile = _Fixture.AddOverWiFi(phone);
            string pc = SyncEverything(profile, "cancel")[0];
            for (int i = 0; i < 5; i++)
            {
                AndroidFixture.Write(Path.Combine(pc, "file" + i + ".txt"), "file " + i);
            }
            bool cancelled = false;
            string result = _Fixture.Sync(profile, action =>
            {
                if (action == SyncProgressReportAction.ANALYZE && !cancelled)
                {
                    cancelled = true;
                    _Fixture.Profiles.CancelSync(profile);
                }
            });
            Assert.Equal("CANCELLED 0x000E", result);
            Assert.True(!Directory.Exists(phone.Sdcard("EvreLin")) || Directory.GetFiles(phone.Sdcard("EvreLin")).Length < 5);
        }
    }

    [Fact]
    public void DeletedProfileIsToldToThePhone_AndAPhoneDeletingItsProfileRemovesItHere()
    {
        using (Phone wifi = _Fixture.StartPhone("Deletephone", "wifi"))
        {
            AndroidProfile profile = _Fixture.AddOverWiFi(wifi);
            _Fixture.OnUI(() => { _Fixture.Profiles.Delete(profile); return 0; });
            wifi.WaitForLine("Profile of " + _Fixture.WiFi.GUID + " deleted");
            Assert.DoesNotContain(profile, _Fixture.Profiles.GetProfiles().Cast<object>());
            Assert.False(ProfileInfoStore.Instance.Has(profile.GetGUID()));
            Assert.Contains(_Fixture.Removed, e => e.ProfileUI == profile.ProfileUI);
        }
        // Plugged in once the WiFi phone is done, so that the two phones' "added" boxes don't meet.
        using (Phone usb = _Fixture.StartPhone("Dropphone", "usb:COM6"))
        {
            AndroidProfile dropped = _Fixture.ProfileOf(usb);
            usb.Type("delete");
            AndroidFixture.WaitFor(() => !_Fixture.Profiles.GetProfiles().Cast<object>().Contains(dropped));
            usb.WaitForLine("The PC answers: ");
        }
    }

    [Fact]
    public void SyncThatThePhoneAsksForIsQueued()
    {
        using (Phone phone = _Fixture.StartPhone("Askphone", "wifi"))
        {
            AndroidProfile profile = _Fixture.AddOverWiFi(phone);
            phone.Type("sync");
            AndroidFixture.WaitFor(() => ProfileTaskQueue.GetInstance().Tasks.Cast<ProfileTask>().Any(t => t.Profile.Equals(profile)));
            ProfileTask task = ProfileTaskQueue.GetInstance().Tasks.Cast<ProfileTask>().First(t => t.Profile.Equals(profile));
            ProfileTaskQueue.GetInstance().RemoveTask(task);
        }
    }

    [Fact]
    public void UsbPhonesFirmwareIsRecordedForTheFirmwareCheck()
    {
        Environment.SetEnvironmentVariable("PHONE_FIRMWARE", "2.5");
        Environment.SetEnvironmentVariable("PHONE_FOTA_URI", "http://127.0.0.1:1/fota");
        try
        {
            using (Phone phone = _Fixture.StartPhone("Fotaphone", "usb:COM4"))
            {
                AndroidProfile profile = _Fixture.ProfileOf(phone);
                AndroidFixture.WaitFor(() => profile.UsbPeer.FotaUpgrader != null);
                Assert.Equal("2.5", profile.UsbPeer.FirmwareVersion);
                string info = Path.Combine(Environment.GetEnvironmentVariable("ProgramData"), "Alririo", "EvreLin", "FOTA", profile.UsbPeer.IMEI, "deviceInfo.xml");
                AndroidFixture.WaitFor(() => File.Exists(info));
                Assert.Contains("2.5", File.ReadAllText(info));
                Assert.Contains("http://127.0.0.1:1/fota", File.ReadAllText(info));
                Assert.Equal("NONE", profile.UsbPeer.FotaUpgradeState.ToString());
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("PHONE_FIRMWARE", null);
            Environment.SetEnvironmentVariable("PHONE_FOTA_URI", null);
        }
    }

    [Fact]
    public void PhoneOnUsbAndAdbAtOnceRunsOneFirmwareFlowForAnUpdate()
    {
        Environment.SetEnvironmentVariable("PHONE_FIRMWARE", "2.5");
        Environment.SetEnvironmentVariable("PHONE_FOTA_URI", "http://127.0.0.1:1/fota");
        try
        {
            using (Phone phone = _Fixture.StartPhone("Twolinkphone", "usb:COM10", "adb"))
            {
                // Each link asks the phone's firmware; the flow's watcher starts on the answer.
                AndroidFixture.WaitFor(() => phone.Lines.Count(l => l.StartsWith("USB: 65")) == 2, 60);
                USBAndroid.USBPeer[] links = _Fixture.Usb.GetPeerList().Cast<USBAndroid.USBPeer>().Where(p => p.Guid == phone.Guid).ToArray();
                Assert.Equal(2, links.Length);
                AndroidFixture.WaitFor(() => links.Any(p => p.FotaUpgrader != null));
                string folder = Path.Combine(Environment.GetEnvironmentVariable("ProgramData"), "Alririo", "EvreLin", "FOTA", links[0].IMEI);
                // FOTA.exe's record of newer firmware downloaded; the flow's question is closed unanswered.
                File.WriteAllText(Path.Combine(folder, "fotaInfo.xml"), "<FotaInfo><OldFirmwareVersion>2.5</OldFirmwareVersion><NewFirmwareVersion>3.0</NewFirmwareVersion><DownloadStatus>0</DownloadStatus></FotaInfo>");
                AndroidFixture.WaitFor(() => links.Any(p => p.BackgroundWorkerFOTA != null && !p.BackgroundWorkerFOTA.IsBusy));

                Assert.Single(links, p => p.BackgroundWorkerFOTA != null);
                Assert.All(links, p => Assert.Equal("NONE", p.FotaUpgradeState.ToString()));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("PHONE_FIRMWARE", null);
            Environment.SetEnvironmentVariable("PHONE_FOTA_URI", null);
        }
    }

    [Fact]
    public void PhoneOnUsbAndAdbWhoseAdbLinkPairsFirstGetsItsFirmwareCopiedToItsStorage()
    {
        Environment.SetEnvironmentVariable("PHONE_FIRMWARE", "2.5");
        Environment.SetEnvironmentVariable("PHONE_FOTA_URI", "http://127.0.0.1:1/fota");
        // The phone's serial port is plugged in (shown in the USB host's folder) once its adb link has paired.
        string usb = Environment.GetEnvironmentVariable("EVRELIN_USB"), unplugged = Path.Combine(_Fixture.Root, "usb-later");
        Directory.CreateDirectory(unplugged);
        try
        {
            using (Phone phone = new Phone(Path.Combine(_Fixture.Root, "phone-Adbfirstphone"), "Adbfirstphone", "android Adbfirstphone usb:COM12 adb", unplugged))
            {
                AndroidFixture.WaitFor(() => _Fixture.Usb.GetPeerList().Cast<USBAndroid.USBPeer>().Any(p => p.Guid == phone.Guid && p.FotaUpgrader != null), 60);
                foreach (string file in new[] { "COM12", "COM12.usb" })
                {
                    System.Diagnostics.Process.Start("ln", "-s \"" + Path.Combine(unplugged, file) + "\" \"" + Path.Combine(usb, file) + "\"").WaitForExit();
                }
                AndroidFixture.WaitFor(() => _Fixture.Usb.GetPeerList().Cast<USBAndroid.USBPeer>().Count(p => p.Guid == phone.Guid) == 2, 60);
                USBAndroid.USBPeer adb = _Fixture.Usb.GetPeerList().Cast<USBAndroid.USBPeer>().First(p => p.Guid == phone.Guid && p.FotaUpgrader != null);
                Assert.StartsWith("ADB_", adb.ComPort);
                // FOTA.exe's record of newer firmware downloaded; both upgrade questions are answered yes.
                string folder = Path.Combine(Environment.GetEnvironmentVariable("ProgramData"), "Alririo", "EvreLin", "FOTA", adb.IMEI), image = Path.Combine(folder, "firmware_3.0.zip");
                File.WriteAllText(image, "firmware 3.0");
                _Fixture.Answer("MessageBoxForm", form => form.DialogResult = DialogResult.Yes);
                File.WriteAllText(Path.Combine(folder, "fotaInfo.xml"), "<FotaInfo><OldFirmwareVersion>2.5</OldFirmwareVersion><NewFirmwareVersion>3.0</NewFirmwareVersion><NewFirmwareFilepath>" + image + "</NewFirmwareFilepath><NewFirmwareSize>1</NewFirmwareSize><DownloadStatus>0</DownloadStatus></FotaInfo>");
                phone.WaitForLine("USB: 67");

                Assert.Equal("firmware 3.0", File.ReadAllText(phone.Sdcard("firmware_3.0.zip")));
                Assert.Single(phone.Lines, l => l.StartsWith("USB: 66"));
            }
        }
        finally
        {
            _Fixture.Answer("MessageBoxForm", form => form.Close());
            Environment.SetEnvironmentVariable("PHONE_FIRMWARE", null);
            Environment.SetEnvironmentVariable("PHONE_FOTA_URI", null);
        }
    }
}
