using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ActiveSync;
using Microsoft.Win32;
using Plugin;
using ProfileInfoStoreNS;
using Utilities;
using Xunit;

[CollectionDefinition("ActiveSync")]
public class ActiveSyncCollection : ICollectionFixture<ActiveSyncFixture>
{
}

/// <summary>
/// The plug-in's jobs as the main window runs them, with a Windows Mobile phone over WiFi: the
/// phone added, the link that its sync request makes through the BraneVio service and ActiveSync,
/// Disconnect, Delete; then what stops the link: ActiveSync not installed or busy, the service
/// out of reach, the pipe refused.
/// </summary>
[Collection("ActiveSync")]
public class PluginJobTests
{
    private const string WiFiSettings = "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows CE Services";
    private const string WiFiSerialPort = "HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows CE Services\\ExtendedSerial\\{81EFB324-825A-48c5-A6AB-BD600D947799}";
    private readonly ActiveSyncFixture _Fixture;

    /// <summary>Each test starts with no phone linked to ActiveSync.</summary>
    public PluginJobTests(ActiveSyncFixture fixture)
    {
        _Fixture = fixture;
        Directory.CreateDirectory(Path.GetDirectoryName(_Fixture.StateFile));
        File.WriteAllLines(_Fixture.StateFile, NoLink);
        ActiveSyncFixture.WaitFor(() => _Fixture.Profiles.CurrentWiFiStatus == ConnectionStatus.NO_CONN);
    }

    private ActiveSyncProfileConfigurationPanel WiFiPanel(ActiveSyncProfile profile)
    {
        return (ActiveSyncProfileConfigurationPanel)_Fixture.Panel(profile);
    }

    private bool DisconnectEnabled(ActiveSyncProfileConfigurationPanel panel)
    {
        return _Fixture.OnUI(() => panel.DisconnectButton.Enabled);
    }

    private static readonly string[] NoLink = { "0.0.0.0", "0", "0" };

    [Fact]
    public void PhoneFoundOverWiFi_GetsAProfileListedWithItsWiFiPanel()
    {
        using (Phone phone = _Fixture.StartPhone("Touch"))
        {
            ActiveSyncProfile profile = _Fixture.Add(phone);
            Assert.Equal("Touch", profile.GetName());
            Assert.True(profile.IsConnected());
            Assert.Contains(profile.ProfileUI, ActiveSyncProfileUIManager.GetInstance().GetProfileUIs().Cast<object>());
            Assert.Same(profile, profile.ProfileUI.GetProfile());
            ActiveSyncProfileConfigurationPanel panel = WiFiPanel(profile);
            Assert.Same(panel, profile.GetConfigurationUI());
            Assert.True(panel.Enabled);
            Assert.False(DisconnectEnabled(panel));
            ProfileInfo stored;
            Assert.True(ProfileInfoStore.Instance.TryGetProfileInfo(phone.Guid, out stored));
            Assert.Equal(ProfileInfo.TargetType.WindowsMobile, stored.OSType);
            Assert.Equal("WiFi", stored.Password);
        }
    }

    [Fact]
    public void PhonesSyncRequest_SetsActiveSyncThroughTheService_LinksThePhone_AndShowsTheDeviceCenter()
    {
        using (Phone phone = _Fixture.StartPhone("Sync"))
        {
            ActiveSyncProfileConfigurationPanel panel = WiFiPanel(_Fixture.Add(phone));
            int service = ActiveSyncFixture.ServiceProcess(ActiveSyncFixture.DeviceCenter);
            _Fixture.SyncFromPhone(phone);
            Assert.Contains("WiFi: INITSYNC 1", phone.Lines);
            Assert.Equal(new[] { "127.0.0.1", "2", "0" }, _Fixture.State);
            Assert.Equal(10, Registry.GetValue(WiFiSettings, "ConnectTypesAllowed", null));
            Assert.Equal(1, Registry.GetValue(WiFiSettings, "Dual-Home", null));
            Assert.Equal("Wi-Fi", Registry.GetValue(WiFiSettings, "SerialPort", null));
            Assert.Equal("Wi-Fi", Registry.GetValue(WiFiSerialPort, "", null));
            Assert.Equal(0, Registry.GetValue(WiFiSerialPort, "Disabled", null));
            Assert.NotEqual(service, ActiveSyncFixture.ServiceProcess(ActiveSyncFixture.DeviceCenter));
            Assert.Contains("/show", File.ReadAllLines(_Fixture.Launched));
            ActiveSyncFixture.WaitFor(() => DisconnectEnabled(panel));
        }
    }

    [Fact]
    public void Disconnect_DropsTheLink_AndTurnsItselfOff()
    {
        using (Phone phone = _Fixture.StartPhone("Disconnect"))
        {
            ActiveSyncProfileConfigurationPanel panel = WiFiPanel(_Fixture.Add(phone));
            _Fixture.SyncFromPhone(phone);
            ActiveSyncFixture.WaitFor(() => DisconnectEnabled(panel));

            _Fixture.OnUI(() => { panel.DisconnectButton.PerformClick(); return 0; });
            Assert.Equal(NoLink, _Fixture.State);
            ActiveSyncFixture.WaitFor(() => !DisconnectEnabled(panel));
        }
    }

    [Fact]
    public void Delete_DropsTheLink_DeletesThePCsProfileOnThePhone_ThenHere()
    {
        using (Phone phone = _Fixture.StartPhone("Delete"))
        {
            ActiveSyncProfile profile = _Fixture.Add(phone);
            _Fixture.SyncFromPhone(phone);
            ActiveSyncFixture.WaitFor(() => profile.Status == ConnectionStatus.CONNECTED);

            _Fixture.OnUI(() => { _Fixture.Profiles.Delete(profile); return 0; });
            Assert.Equal(NoLink, _Fixture.State);
            ActiveSyncFixture.WaitFor(() => { lock (_Fixture.Removed) return _Fixture.Removed.Any(e => e.profile == profile); });
            Assert.Contains("WiFi: PROFDEL " + _Fixture.WiFi.GUID, phone.Lines);
            Assert.DoesNotContain(profile, _Fixture.Profiles.GetProfiles().Cast<object>());
            Assert.DoesNotContain(profile.ProfileUI, ActiveSyncProfileUIManager.GetInstance().GetProfileUIs().Cast<object>());
            Assert.False(ProfileInfoStore.Instance.Has(phone.Guid));
        }
    }

    [Fact]
    public void ActiveSyncNotInstalled_DisablesThePanel_AndTellsThePhone()
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows CE Services", true))
        {
            key.DeleteValue("BuildNumber");
        }
        ActiveSyncFixture.ForgetWhetherActiveSyncIsInstalled();
        try
        {
            using (Phone phone = _Fixture.StartPhone("NoActiveSync"))
            {
                ActiveSyncProfile profile = _Fixture.Add(phone);
                Assert.False(WiFiPanel(profile).Enabled);
                Assert.False(profile.IsConnected());
                _Fixture.SyncFromPhone(phone);
                Assert.Contains("WiFi: INITSYNC 253", phone.Lines);
                Assert.DoesNotContain("WiFi: INITSYNC 1", phone.Lines);
                Assert.Equal(NoLink, _Fixture.State);
            }
        }
        finally
        {
            Registry.SetValue(ActiveSyncFixture.ActiveSyncKey, "BuildNumber", 6965);
            ActiveSyncFixture.ForgetWhetherActiveSyncIsInstalled();
        }
    }

    [Fact]
    public void DeviceOnActiveSyncsCable_TellsThePhoneActiveSyncIsBusy()
    {
        string device = Path.Combine(_Fixture.Root, "cable-device");
        Directory.CreateDirectory(device);
        Environment.SetEnvironmentVariable("RAPI_DEVICE_FOLDER", device);
        try
        {
            using (Phone phone = _Fixture.StartPhone("Busy"))
            {
                _Fixture.Add(phone);
                _Fixture.SyncFromPhone(phone);
                Assert.Contains("WiFi: INITSYNC 254", phone.Lines);
                Assert.DoesNotContain("WiFi: INITSYNC 1", phone.Lines);
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("RAPI_DEVICE_FOLDER", null);
        }
    }

    [Fact]
    public void ServiceOutOfReach_LeavesActiveSyncAsItIs_ButThePhoneIsLinked()
    {
        Registry.CurrentUser.DeleteSubKeyTree("Software\\Microsoft\\Windows CE Services", false);
        ActiveSyncFixture.StopService(ActiveSyncFixture.BraneVio);
        int service = ActiveSyncFixture.ServiceProcess(ActiveSyncFixture.DeviceCenter);
        try
        {
            using (Phone phone = _Fixture.StartPhone("NoService"))
            {
                _Fixture.Add(phone);
                _Fixture.SyncFromPhone(phone);
                Assert.Equal(new[] { "127.0.0.1", "2", "0" }, _Fixture.State);
                Assert.Null(Registry.GetValue(WiFiSettings, "ConnectTypesAllowed", null));
                Assert.Equal(service, ActiveSyncFixture.ServiceProcess(ActiveSyncFixture.DeviceCenter));
            }
        }
        finally
        {
            ActiveSyncFixture.StartService(ActiveSyncFixture.BraneVio);
        }
    }

    [Fact]
    public void PipeRefused_ShowsTheDriverError_AndTheSessionEnds()
    {
        List<string> errors = new List<string>();
        _Fixture.Answer("ErrorDialog", form => { lock (errors) errors.Add(((Label)ActiveSyncFixture.Field(form, "_MessageLabel")).Text); form.Close(); });
        // ActiveSync's service is gone, so the BraneVio service can't start it again (it reads the
        // registry as it starts).
        ActiveSyncFixture.StopService(ActiveSyncFixture.DeviceCenter);
        Registry.LocalMachine.DeleteSubKeyTree("SYSTEM\\CurrentControlSet\\Services\\WcesComm");
        RestartBraneVio();
        try
        {
            using (Phone phone = _Fixture.StartPhone("NoPipe"))
            {
                _Fixture.Add(phone);
                _Fixture.SyncFromPhone(phone);
                ActiveSyncFixture.WaitFor(() => { lock (errors) return errors.Count > 0; });
                Assert.Equal(new[] { StringTable.ActiveSync_ActiveSyncProfileManager_InitDriverFail }, errors);
                Assert.Equal(NoLink, _Fixture.State);
            }
        }
        finally
        {
            ActiveSyncFixture.Run("mono", "\"" + ActiveSyncFixture.DeviceCenter + "\" /install");
            ActiveSyncFixture.StartService(ActiveSyncFixture.DeviceCenter);
            RestartBraneVio();
        }
    }

    private static void RestartBraneVio()
    {
        ActiveSyncFixture.StopService(ActiveSyncFixture.BraneVio);
        ActiveSyncFixture.StartService(ActiveSyncFixture.BraneVio);
    }
}
