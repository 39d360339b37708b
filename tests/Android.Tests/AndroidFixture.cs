using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Android;
using Plugin;
using Xunit;

/// <summary>
/// The Android plug-in (with the WiFi and USB peer managers) loaded by the plug-in loaders as the
/// main window loads them, with its data in a fresh folder and the PIM application's stores
/// there. Phones are the phone stand-in's android command, one process a test.
/// </summary>
public sealed class AndroidFixture : PluginHost
{
    public static readonly string Bin = Path.GetDirectoryName(typeof(AndroidProfileManager).Assembly.Location);
    public readonly string Root = Path.Combine(Path.GetTempPath(), "android-" + Guid.NewGuid().ToString("N"));
    public AndroidProfileManager Profiles;
    public ADDP.ADDPPeerManager WiFi;
    public USBAndroid.USBPeerManager Usb;
    public readonly List<ProfileUIEventArgs> Removed = new List<ProfileUIEventArgs>();
    private readonly bool _AdbWasRunning = Process.GetProcessesByName("adb").Length > 0;

    public AndroidFixture()
    {
        Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "local"));
        Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "programdata"));
        Environment.SetEnvironmentVariable("CONTACTS_STORE", Path.Combine(Root, "contacts"));
        Environment.SetEnvironmentVariable("ALRIRIO_PIM_STORE", Path.Combine(Root, "pim"));
        Environment.SetEnvironmentVariable("EVRELIN_USB", Path.Combine(Root, "usb"));
        Environment.SetEnvironmentVariable("ADDP_PORT", FreePort().ToString());
        Environment.SetEnvironmentVariable("QUARARO_SERVER_PORT", FreePort().ToString());
        Environment.SetEnvironmentVariable("QUARARO_PHONE_PORT", FreePort().ToString());
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        // ADBParser runs the cmd.exe of the program's folder.
        Environment.SetEnvironmentVariable("PATH", Bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        GlobalSetting.PIMApplication = "AlririoPIM";
        string data = Path.Combine(Root, "local", "Alririo", "EvreLin", "Data", "SyncManager");
        Directory.CreateDirectory(data);
        File.Copy(Path.Combine(Bin, "Data", "PairTable.sdf"), Path.Combine(data, "PairTable.sdf"));
        StartUI(delegate ()
        {
            foreach (string file in new[] { "ADDP.dll", "USBAndroid.dll" })
            {
                PeerManagerLoader.GetPeerManagerInstance(Path.Combine(Bin, file));
            }
            WiFi = ADDP.ADDPPeerManager.GetInstance();
            Usb = USBAndroid.USBPeerManager.GetInstance();
            Profiles = (AndroidProfileManager)ProfileManagerLoader.GetProfileManagerInstance(Path.Combine(Bin, "Android.dll"));
            Profiles.ProfileRemoved += delegate (object sender, EventArgs e) { lock (Removed) Removed.Add((ProfileUIEventArgs)e); };
        });
    }

    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void WaitFor(Func<bool> condition, int seconds = 20)
    {
        for (int i = 0; i < seconds * 10 && !condition(); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(condition());
    }

    /// <summary>A phone stand-in with the links given, whose storage is a folder of its own.</summary>
    public Phone StartPhone(string name, params string[] links)
    {
        return new Phone(Path.Combine(Root, "phone-" + name), name, links);
    }

    /// <summary>The phone's profile once the plug-in has made it.</summary>
    public AndroidProfile ProfileOf(Phone phone)
    {
        AndroidProfile profile = null;
        WaitFor(() => (profile = Profiles.GetProfiles().Cast<AndroidProfile>().FirstOrDefault(p => p.GetGUID() == phone.Guid)) != null);
        return profile;
    }

    /// <summary>The phone added over WiFi as the add dialog adds it: paired with the passkey that the pairing dialog shows.</summary>
    public AndroidProfile AddOverWiFi(Phone phone)
    {
        ADDP.ADDPPeer peer = null;
        EventHandler found = (s, e) => { ADDP.ADDPPeer p = (ADDP.ADDPPeer)((PeerEventArgs)e).peer; if (p.Guid.ToString() == phone.Guid) peer = p; };
        OnUI(() => { WiFi.PeerFound += found; WiFi.StartDiscover(); return 0; });
        WaitFor(() => peer != null);
        OnUI(() => { WiFi.StopDiscover(); WiFi.PeerFound -= found; return 0; });
        Answer("ADDPPairingDialog", form => phone.Type("pin " + ((Label)Field(form, "_PassKeyLabel")).Text));
        LaterOnUI(() => WiFi.AddPeer(peer));
        return ProfileOf(phone);
    }

    /// <summary>
    /// Syncs the profile as the task runner does and waits for the end: DONE or CANCELLED and
    /// the report's code. onProgress sees the other reports.
    /// </summary>
    public string Sync(AndroidProfile profile, Action<SyncProgressReportAction> onProgress = null)
    {
        string result = null;
        ManualResetEvent done = new ManualResetEvent(false);
        ProgressReport report = delegate (Profile p, int progress, SyncProgressReportAction action, SyncProgressReportContent content, string description)
        {
            if (action == SyncProgressReportAction.DONE || action == SyncProgressReportAction.CANCELLED)
            {
                if (result == null)
                {
                    result = (action == SyncProgressReportAction.DONE ? "DONE " : "CANCELLED ") + description;
                }
                done.Set();
            }
            else if (onProgress != null)
            {
                onProgress(action);
            }
        };
        Assert.True(OnUI(() => Profiles.Sync(profile, null, report, null, (p, e) => { })));
        Assert.True(done.WaitOne(120000), "the sync did not end");
        // The sync's thread leaves its stage after the report (a cancel may end it as it stands).
        WaitFor(() => profile.SyncStage == SyncStage.UNDEFINED || profile.SyncStage == SyncStage.CANCELLED);
        return result;
    }

    public static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }

    public static void Write(string file, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    public override void Dispose()
    {
        base.Dispose();
        if (!_AdbWasRunning && Process.GetProcessesByName("adb").Length > 0)
        {
            Process.Start("adb", "kill-server").WaitForExit();
        }
        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
    }
}

/// <summary>A phone stand-in's process: its console is the phone's user.</summary>
public sealed class Phone : IDisposable
{
    public readonly string Store;
    public readonly string Name;
    public readonly string Guid;
    private readonly Process _Process;
    private readonly List<string> _Output = new List<string>();

    public Phone(string store, string name, string[] links)
    {
        Store = store;
        Name = name;
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AndroidFixture.Bin, "PhoneStandIn.exe") + "\" android " + name + " " + string.Join(" ", links));
        start.UseShellExecute = false;
        start.RedirectStandardInput = true;
        start.RedirectStandardOutput = true;
        start.EnvironmentVariables["PHONE_STORE"] = store;
        _Process = Process.Start(start);
        _Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_Output) _Output.Add(e.Data); };
        _Process.BeginOutputReadLine();
        string ready = WaitForLine("Ready: ");
        Guid = ready.Split(' ').Last();
    }

    /// <summary>The phone's user types a line on it.</summary>
    public void Type(string line)
    {
        _Process.StandardInput.WriteLine(line);
        _Process.StandardInput.Flush();
    }

    public string WaitForLine(string start)
    {
        string line = null;
        AndroidFixture.WaitFor(() => (line = Lines.FirstOrDefault(l => l.StartsWith(start))) != null, 30);
        return line;
    }

    public List<string> Lines
    {
        get { lock (_Output) return new List<string>(_Output); }
    }

    /// <summary>A file of the phone's storage (its /sdcard).</summary>
    public string Sdcard(params string[] path)
    {
        return Path.Combine(new[] { Store, "sdcard" }.Concat(path).ToArray());
    }

    public void Dispose()
    {
        Type("quit");
        if (!_Process.WaitForExit(10000))
        {
            _Process.Kill();
        }
    }
}
