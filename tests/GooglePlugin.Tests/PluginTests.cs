using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Google;
using Plugin;
using PicasaUtility;
using ProfileInfoStoreNS;
using Utilities;
using Xunit;

[Collection("Plugin")]
public class PluginTests
{
    private readonly PluginFixture _Fixture;

    public PluginTests(PluginFixture fixture)
    {
        _Fixture = fixture;
    }

    /// <summary>A profile that syncs only the photos of a folder of its own.</summary>
    private GoogleProfile PhotoProfile(string folder)
    {
        GoogleProfile profile = _Fixture.AddProfile();
        Directory.CreateDirectory(folder);
        _Fixture.OnUI(() =>
        {
            GoogleProfileConfigurationPanel panel = (GoogleProfileConfigurationPanel)profile.GetConfigurationUI();
            panel.SyncPicasa = true;
            panel.PhotoPath = folder;
            return panel.Save();
        });
        return profile;
    }

    [Fact]
    public void TheGooglePeerIsOffered_AWrongPasswordAddsNoProfile_AndTheRightOneAddsItsProfile()
    {
        Peer peer = _Fixture.Found();
        Assert.Equal(PeerType.Google, peer.GetPeerType());
        int before = _Fixture.Profiles.GetProfiles().Length;
        _Fixture.Answering(() => _Fixture.OnUI(() => { _Fixture.Peers.AddPeer(peer); return 0; }),
            new[] { "AccountFirstRunLoginDialog", "OK", PluginFixture.User, "wrong" },
            new[] { StringTable.Google_GoogleProfile_AddProfileCaption, "No" });
        Assert.Equal(before, _Fixture.Profiles.GetProfiles().Length);

        GoogleProfile profile = _Fixture.AddProfile();
        ProfileInfo stored;
        Assert.True(ProfileInfoStore.Instance.TryGetProfileInfo(profile.GetGUID(), out stored));
        Assert.Equal(ProfileInfo.TargetType.Google, stored.OSType);
        Assert.Equal(PluginFixture.User, stored.DeviceName);
        // The password is in the store's file, but not as plain text.
        ProfileInfoStore.Instance.CloseProfileInfoStore();
        string file = Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), "Alririo", "EvreLin", "Data", ProfileInfoStore.PISFileName);
        Assert.DoesNotContain(PluginFixture.Password, System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(file)));
        ProfileInfoStore.Instance.OpenProfileInfoStore();
        Assert.True(ProfileInfoStore.Instance.TryGetProfileInfo(profile.GetGUID(), out stored));
        Assert.Equal(PluginFixture.Password, stored.Password);
        // The main window lists it through the plug-in's profile UI manager.
        Assert.Contains(GoogleProfileUIManager.GetInstance().GetProfileUIs().Cast<ProfileUI>(), ui => ui.GetProfile() == profile);
    }

    [Fact]
    public void ThePanelsChoicesAreSavedWithTheProfile()
    {
        GoogleProfile profile = _Fixture.AddProfile();
        string videos = Path.Combine(_Fixture.Root, "PanelVideos");
        _Fixture.OnUI(() =>
        {
            GoogleProfileConfigurationPanel panel = (GoogleProfileConfigurationPanel)profile.GetConfigurationUI();
            panel.SyncCalendar = true;
            panel.SyncYoutube = true;
            panel.VideoPath = videos;
            panel.DefaultGoogleWin = true;
            panel.ScheduleSyncSetting = ProfileInfo.ScheduleSync.SyncAllEveryday;
            return panel.Save();
        });
        ProfileInfo stored;
        Assert.True(ProfileInfoStore.Instance.TryGetProfileInfo(profile.GetGUID(), out stored));
        Assert.Equal(ProfileInfo.SyncItemType.Calendar | ProfileInfo.SyncItemType.Youtube, stored.SyncItems);
        Assert.Equal(videos, stored.LocalYoutube);
        Assert.Equal(ProfileInfo.ConflictAction.RemoteWins, stored.DefaultAction);
        Assert.Equal(ProfileInfo.ScheduleSync.OneDay, stored.Schedule);
        Assert.Equal("Calendar, Youtube", profile.GetShortContentDescription());
    }

    [Fact]
    public void TheAlbumDialogSetsThePrivacyOfThePhotoFoldersAlbums()
    {
        string folder = Path.Combine(_Fixture.Root, "AlbumPhotos");
        Directory.CreateDirectory(Path.Combine(folder, "Party"));
        GoogleProfile profile = PhotoProfile(folder);
        _Fixture.Answering(() => _Fixture.OnUI(() =>
            {
                GoogleProfileConfigurationPanel panel = (GoogleProfileConfigurationPanel)profile.GetConfigurationUI();
                ToolStripMenuItem item = (ToolStripMenuItem)typeof(GoogleProfileConfigurationPanel).GetField("editAlbumVisibilityToolStripMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
                item.PerformClick();
                return 0;
            }),
            new[] { "PicasaAlbumPrivacyDialog", StringTable.Google_PicasaAlbumPrivacyDialog_StartButton },
            new[] { "PicasaAlbumPrivacyApplyAllDialog", "OK", StringTable.Google_PicasaAlbumPrivacyDialog_SignInRequestToView },
            new[] { "PicasaAlbumPrivacyDialog", "Save" });
        // The albums are set on a thread of their own.
        Dictionary<string, PhotoItem> albums = null;
        for (int i = 0; i < 100 && (albums == null || albums["Party"].strSelfUri == String.Empty); i++)
        {
            Thread.Sleep(100);
            PicasaUtility.PicasaUtility.GetAlbumList(PluginFixture.User, PluginFixture.Password, folder, out albums);
        }
        Assert.NotEqual(String.Empty, albums["Party"].strSelfUri);
        Assert.Equal(ENUM_ALBUM_ACCESS.PRIVATE, albums["Party"].ALBUM_Access);
    }

    [Fact]
    public void ARefusedSignInAsksForTheAccountAgain_AndTheSyncGoesOnWithTheRightPassword()
    {
        GoogleProfile profile = PhotoProfile(Path.Combine(_Fixture.Root, "RetryPhotos"));
        GoogleProfileConfigurationPanel panel = (GoogleProfileConfigurationPanel)profile.GetConfigurationUI();
        _Fixture.OnUI(() => panel.Password = "wrong");
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile, null,
            new[] { "AccountLoginDialog", "OK", PluginFixture.User, PluginFixture.Password }));
        Assert.Equal(PluginFixture.Password, profile.Password);
        Assert.Equal(PluginFixture.Password, _Fixture.OnUI(() => panel.Password));

        _Fixture.OnUI(() => panel.Password = "wrong");
        Assert.Equal("DONE 0x4000", _Fixture.Sync(profile, null, new[] { "AccountLoginDialog", "Cancel" }));
    }

    [Fact]
    public void WithoutTheServerTheSyncEndsWithTheNetworkError()
    {
        GoogleProfile profile = PhotoProfile(Path.Combine(_Fixture.Root, "OfflinePhotos"));
        Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", Path.Combine(_Fixture.Root, "Unreachable"));
        try
        {
            Assert.Equal("DONE 0x0003", _Fixture.Sync(profile, null));
        }
        finally
        {
            Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", _Fixture.GoogleStore);
        }
    }

    [Fact]
    public void ASyncCancelledWhileTheAccountIsCheckedEndsCancelled()
    {
        GoogleProfile profile = PhotoProfile(Path.Combine(_Fixture.Root, "CancelPhotos"));
        Assert.Equal("CANCELLED 0x000E", _Fixture.Sync(profile, () => _Fixture.Profiles.CancelSync(profile)));
    }

    [Fact]
    public void DeletingAProfileRemovesItsPairsAndItsStoredEntry_AndTellsTheWindow()
    {
        string folder = Path.Combine(_Fixture.Root, "DeletedPhotos");
        GoogleProfile profile = PhotoProfile(folder);
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile, null));
        Assert.NotEqual(String.Empty, SyncEngine.SyncEngine.Instance.SearchPair(folder, PluginFixture.User, "Picasa"));
        Profile removed = null;
        EventHandler handler = (sender, e) => removed = ((ProfileEventArgs)e).profile;
        _Fixture.Profiles.ProfileRemoved += handler;
        _Fixture.OnUI(() => { _Fixture.Profiles.Delete(profile); return 0; });
        _Fixture.Profiles.ProfileRemoved -= handler;
        Assert.Same(profile, removed);
        Assert.DoesNotContain(profile, _Fixture.Profiles.GetProfiles().Cast<Profile>());
        Assert.Equal(String.Empty, SyncEngine.SyncEngine.Instance.SearchPair(folder, PluginFixture.User, "Picasa"));
        ProfileInfo stored;
        Assert.False(ProfileInfoStore.Instance.TryGetProfileInfo(profile.GetGUID(), out stored));
    }
}

public class ScheduleTests
{
    [Fact]
    public void TheNextSyncIsDueTheScheduledTimeAfterTheLastOrTheProfilesCreation_AndAnOverdueOneNow()
    {
        GoogleProfile profile = new GoogleProfile(null);
        profile.Schedule = ProfileInfo.ScheduleSync.SyncAll4Hours;
        Assert.Equal(DateTime.MinValue, profile.NextScheduleTime());
        profile.SyncItems = ProfileInfo.SyncItemType.Picasa;
        Assert.Equal(profile.ProfileCreateTimeUtc.AddHours(4), profile.NextScheduleTime());

        profile.ProfileCreateTimeUtc = DateTime.UtcNow.AddDays(-2);
        DateTime synced = DateTime.UtcNow.AddHours(-1);
        profile.LastSyncTimeUtc_Picasa = synced;
        profile.LastSyncTimeUtc_Contacts = synced.AddDays(-1);
        Assert.Equal(synced.AddHours(4), profile.NextScheduleTime());
        profile.Schedule = ProfileInfo.ScheduleSync.SyncAllEveryWeek;
        Assert.Equal(synced.AddDays(7), profile.NextScheduleTime());
        profile.Schedule = ProfileInfo.ScheduleSync.SyncAll1Hour;
        Assert.InRange(profile.NextScheduleTime(), DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow);
        profile.Schedule = ProfileInfo.ScheduleSync.Manually;
        Assert.Equal(DateTime.MinValue, profile.NextScheduleTime());
    }
}
