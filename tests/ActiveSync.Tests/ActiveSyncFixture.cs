using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ActiveSync;
using Plugin;

/// <summary>
/// The ActiveSync plug-in and the WiFi peer manager loaded by the plug-in loaders as the main
/// window loads them, with their data in a fresh folder; ActiveSync's stand-in installed and its
/// service and the BraneVio service run by mono-service. %windir%\WindowsMobile\wmdc.exe is a
/// script that records how it was started. Phones are the phone stand-in's windowsmobile command.
/// </summary>
public sealed class ActiveSyncFixture : PluginHost
{
    public static readonly string Bin = Path.GetDirectoryName(typeof(ActiveSyncProfileManager).Assembly.Location);
    public static readonly string BraneVio = Path.Combine(Bin, "BraneVio.exe");
    public static readonly string DeviceCenter = Path.Combine(Bin, "WindowsMobile", "wmdc.exe");
    public const string ActiveSyncKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows CE Services";
    public readonly string Root = Path.Combine(Path.GetTempPath(), "activesync-" + Guid.NewGuid().ToString("N"));
    public readonly List<ProfileEventArgs> Removed = new List<ProfileEventArgs>();
    public ActiveSyncProfileManager Profiles;
    public ADDP.ADDPPeerManager WiFi;

    public ActiveSyncFixture()
    {
        Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "local"));
        Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "programdata"));
        Environment.SetEnvironmentVariable("windir", Path.Combine(Root, "windir"));
        Environment.SetEnvironmentVariable("RAPI_DEVICE_FOLDER", null);
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable("ADDP_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
        listener.Stop();
        Directory.CreateDirectory(Path.Combine(Root, "windir", "WindowsMobile"));
        File.WriteAllText(Path.Combine(Root, "windir", "WindowsMobile", "wmdc.exe"), "#!/bin/sh\necho \"$@\" >> \"" + Launched + "\"\n");
        Run("chmod", "+x \"" + Path.Combine(Root, "windir", "WindowsMobile", "wmdc.exe") + "\"");
        Run("mono", "\"" + DeviceCenter + "\" /install");
        StartService(DeviceCenter);
        StartService(BraneVio);
        StartUI(delegate ()
        {
            PeerManagerLoader.GetPeerManagerInstance(Path.Combine(Bin, "ADDP.dll"));
            WiFi = ADDP.ADDPPeerManager.GetInstance();
            Profiles = (ActiveSyncProfileManager)ProfileManagerLoader.GetProfileManagerInstance(Path.Combine(Bin, "ActiveSync.dll"));
            Profiles.ProfileRemoved += delegate (object sender, EventArgs e) { lock (Removed) Removed.Add((ProfileEventArgs)e); };
        });
    }

    /// <summary>The arguments that the device center was started with, a line a start.</summary>
    public string Launched
    {
        get { return Path.Combine(Root, "launched.txt"); }
    }

    public string StateFile
    {
        get { return Path.Combine(Root, "programdata", "Alririo", "EvreLin", "WiFiSync.state"); }
    }

    public static void Run(string program, string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo(program, arguments);
        start.UseShellExecute = false;
        Process.Start(start).WaitForExit();
    }

    /// <summary>The process that mono-service runs the assembly in; 0 when none.</summary>
    public static int ServiceProcess(string assembly)
    {
        string lockFile = "/tmp/" + Path.GetFileName(assembly) + ".lock";
        int id;
        try
        {
            return File.Exists(lockFile) && int.TryParse(File.ReadAllText(lockFile).Trim(), out id) && Directory.Exists("/proc/" + id) ? id : 0;
        }
        catch (FileNotFoundException)
        {
            // A service that stops removes its lock file, also between the two looks above.
            return 0;
        }
    }

    /// <summary>Runs the service unless it runs, and waits for its socket: the pipe, or BraneVio's IPC port.</summary>
    public static void StartService(string assembly)
    {
        if (ServiceProcess(assembly) == 0)
        {
            File.Delete("/tmp/" + Path.GetFileName(assembly) + ".lock");
            Run("mono-service", "\"" + assembly + "\"");
        }
        string socket = Path.Combine(Path.GetTempPath(), assembly == BraneVio ? "BraneVio" : "TCP_CONN_CTRL");
        WaitFor(() => ServiceProcess(assembly) != 0 && File.Exists(socket));
    }

    public static void StopService(string assembly)
    {
        Run("kill", ServiceProcess(assembly).ToString());
        WaitFor(() => ServiceProcess(assembly) == 0);
    }

    /// <summary>A Windows Mobile phone, whose data are in a folder of its own.</summary>
    public Phone StartPhone(string name)
    {
        return new Phone(Path.Combine(Root, "phone-" + name), name, "windowsmobile " + name);
    }

    /// <summary>The phone added as the add dialog adds it: paired with the passkey that the pairing dialog shows.</summary>
    public ActiveSyncProfile Add(Phone phone)
    {
        phone.AddOverWiFi(this, WiFi);
        ActiveSyncProfile profile = null;
        WaitFor(() => (profile = Profiles.GetProfiles().Cast<ActiveSyncProfile>().FirstOrDefault(p => p.GetGUID() == phone.Guid)) != null);
        return profile;
    }

    /// <summary>The profile's panel, as the main window shows it.</summary>
    public ProfileConfigurationPanel Panel(ActiveSyncProfile profile)
    {
        return OnUI(() => { ProfileConfigurationPanel panel = profile.ProfileUI.GetProfileConfigurationPanel(); IntPtr handle = panel.Handle; return panel; });
    }

    /// <summary>The phone asks for a sync and the session with it ends.</summary>
    public void SyncFromPhone(Phone phone)
    {
        int sessions = phone.Lines.Count(l => l == "WiFi: INITSYNC 255");
        phone.Type("sync");
        WaitFor(() => phone.Lines.Count(l => l == "WiFi: INITSYNC 255") > sessions, 30);
    }

    public string[] State
    {
        get { return File.Exists(StateFile) ? File.ReadAllLines(StateFile) : new string[0]; }
    }

    /// <summary>ActiveSync as first asked about by each of the plug-in's managers.</summary>
    public static void ForgetWhetherActiveSyncIsInstalled()
    {
        foreach (Type type in new[] { typeof(ActiveSyncProfileManager), typeof(ActiveSyncProfileUIManager) })
        {
            type.GetField("_IsActiveSyncInstalled", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 2);
        }
    }

    public static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }

    public override void Dispose()
    {
        base.Dispose();
        StopService(BraneVio);
        StopService(DeviceCenter);
        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
    }
}
