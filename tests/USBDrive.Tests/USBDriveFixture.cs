using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Plugin;
using USBDrive;
using Xunit;

/// <summary>
/// The USB drive plug-in loaded by the plug-in loaders on a thread of its own that runs a message
/// loop, as the main window loads it, with its profiles in a fresh LOCALAPPDATA. Stand-in drives
/// are folders named in EVRELIN_USB_DRIVES. Dialogs that the plug-in opens are answered by
/// handlers given by type name; message boxes are closed.
/// </summary>
public sealed class USBDriveFixture : PluginHost
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "usbdrive-" + Guid.NewGuid().ToString("N"));
    public USBDrivePeerManager Peers;
    public USBDriveProfileManager Profiles;
    public readonly List<ProfileUIEventArgs> Removed = new List<ProfileUIEventArgs>();
    private readonly List<string> _Drives = new List<string>();

    public USBDriveFixture()
    {
        Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "local"));
        Environment.SetEnvironmentVariable("EVRELIN_USB_DRIVES", null);
        // Files that a sync deletes go to the trash in here.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        string plugin = typeof(USBDrivePeerManager).Assembly.Location;
        StartUI(delegate ()
        {
            Peers = (USBDrivePeerManager)PeerManagerLoader.GetPeerManagerInstance(plugin);
            Profiles = (USBDriveProfileManager)ProfileManagerLoader.GetProfileManagerInstance(plugin);
            Profiles.ProfileRemoved += delegate (object sender, EventArgs e) { lock (Removed) Removed.Add((ProfileUIEventArgs)e); };
        });
    }

    /// <summary>
    /// A stand-in drive: the folder, named in the setting, with the given files; returned once
    /// the plug-in has seen it arrive.
    /// </summary>
    public string NewDrive(string name, params string[] files)
    {
        string folder = Path.Combine(Root, name);
        ManualResetEvent arrived = new ManualResetEvent(false);
        EventHandler connected = delegate (object sender, EventArgs e)
        {
            if (((USBDrivePeer)((PeerEventArgs)e).peer).Drive == folder + Path.DirectorySeparatorChar) arrived.Set();
        };
        Peers.PeerConnected += connected;
        foreach (string file in files)
        {
            Write(Path.Combine(folder, file), name + " " + file);
        }
        Directory.CreateDirectory(folder);
        lock (_Drives)
        {
            _Drives.Add(folder);
            Environment.SetEnvironmentVariable("EVRELIN_USB_DRIVES", string.Join(Path.PathSeparator.ToString(), _Drives));
        }
        Assert.True(arrived.WaitOne(10000), "the drive did not arrive");
        Peers.PeerConnected -= connected;
        return folder + Path.DirectorySeparatorChar;
    }

    public static void Write(string file, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    /// <summary>The peer of a drive as discovery finds it.</summary>
    public USBDrivePeer Discover(string drive)
    {
        List<USBDrivePeer> found = new List<USBDrivePeer>();
        EventHandler handler = delegate (object sender, EventArgs e) { found.Add((USBDrivePeer)((PeerEventArgs)e).peer); };
        Peers.PeerFound += handler;
        Peers.StartDiscover();
        Peers.StopDiscover();
        Peers.PeerFound -= handler;
        return found.SingleOrDefault(peer => peer.Drive == drive);
    }

    /// <summary>The drive added as the add dialog adds it; its new profile.</summary>
    public USBDriveProfile AddDrive(string drive, params USBDriveProfileUI.FolderPair[] folders)
    {
        USBDrivePeer peer = Discover(drive);
        int count = Profiles.GetProfiles().Length;
        OnUI(() => { Peers.AddPeer(peer); return 0; });
        USBDriveProfile profile = (USBDriveProfile)Profiles.GetProfiles().GetValue(count);
        profile.Folders.AddRange(folders);
        return profile;
    }

    public static USBDriveProfileUI.FolderPair Pair(string source, string destination, bool activated = true)
    {
        USBDriveProfileUI.FolderPair pair = new USBDriveProfileUI.FolderPair();
        pair.Name = Path.GetFileName(source);
        pair.Source = source;
        pair.Destination = destination;
        pair.Activated = activated;
        return pair;
    }

    /// <summary>
    /// Syncs the profile as the task runner does and waits for the end: the result code of the
    /// DONE report. onProgress sees the other reports, on the sync's thread.
    /// </summary>
    public string Sync(USBDriveProfile profile, Action<int> onProgress = null)
    {
        string result = null;
        ManualResetEvent done = new ManualResetEvent(false);
        ProgressReport report = delegate (Profile p, int progress, SyncProgressReportAction action, SyncProgressReportContent content, string description)
        {
            if (action == SyncProgressReportAction.DONE || action == SyncProgressReportAction.CANCELLED)
            {
                result = (action == SyncProgressReportAction.DONE ? "DONE " : "CANCELLED ") + description;
                done.Set();
            }
            else if (onProgress != null)
            {
                onProgress(progress);
            }
        };
        Assert.True(Profiles.Sync(profile, null, report, null, null));
        Assert.True(done.WaitOne(60000), "the sync did not end");
        return result;
    }

    public static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }

    public static void Call(object owner, string method)
    {
        owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new object[] { owner, EventArgs.Empty });
    }

    public override void Dispose()
    {
        base.Dispose();
        Environment.SetEnvironmentVariable("EVRELIN_USB_DRIVES", null);
        try
        {
            Directory.Delete(Root, true);
        }
        catch (IOException)
        {
        }
    }
}

[CollectionDefinition("USB drive")]
public class USBDriveCollection : ICollectionFixture<USBDriveFixture>
{
}
