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
/// there. Phones are the phone stand-in's android command, one process a test, and one plugged in
/// on USB before the plug-ins load, paired before the profile manager loads, as the main window's
/// loading of the other plug-ins lets it.
/// </summary>
public sealed class AndroidFixture : PluginHost
{
    public static readonly string Bin = Path.GetDirectoryName(typeof(AndroidProfileManager).Assembly.Location);
    public readonly string Root = Path.Combine(Path.GetTempPath(), "android-" + Guid.NewGuid().ToString("N"));
    public AndroidProfileManager Profiles;
    public ADDP.ADDPPeerManager WiFi;
    public USBAndroid.USBPeerManager Usb;
    public readonly Phone PresentAtStart;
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
        // The firmware flow's watcher, as the README's start command sets it.
        Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "1");
        // ADBParser runs the cmd.exe of the program's folder.
        Environment.SetEnvironmentVariable("PATH", Bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        GlobalSetting.PIMApplication = "AlririoPIM";
        string data = Path.Combine(Root, "local", "Alririo", "EvreLin", "Data", "SyncManager");
        Directory.CreateDirectory(data);
        File.Copy(Path.Combine(Bin, "Data", "PairTable.sdf"), Path.Combine(data, "PairTable.sdf"));
        PresentAtStart = StartPhone("Startphone", "usb:COM3");
        StartUI(delegate ()
        {
            foreach (string file in new[] { "ADDP.dll", "USBAndroid.dll" })
            {
                PeerManagerLoader.GetPeerManagerInstance(Path.Combine(Bin, file));
            }
            WiFi = ADDP.ADDPPeerManager.GetInstance();
            Usb = USBAndroid.USBPeerManager.GetInstance();
            WaitFor(() => Usb.GetPeerList().Cast<USBAndroid.USBPeer>().Any(p => p.ComPort == "COM3"));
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
        phone.AddOverWiFi(this, WiFi);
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
        PresentAtStart.Dispose();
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
