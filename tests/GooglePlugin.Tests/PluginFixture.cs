using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Google;
using Plugin;
using Xunit;

/// <summary>
/// Fresh stores for the run (the Google store with one account, the PIM application's contacts and
/// calendar, the program's data folder) and the plug-in loaded from bin/ by the loaders as the main
/// window loads it, with a UI thread for its dialogs. The PIM application is the one chosen in the
/// settings while the fixture lives.
/// </summary>
public class PluginFixture : IDisposable
{
    public const string User = "alice@gmail.com";
    public const string Password = "secret";

    public readonly string Root = Path.Combine(Path.GetTempPath(), "evrelin-google-" + Guid.NewGuid().ToString("N"));
    public readonly PeerManager Peers;
    public readonly ProfileManager Profiles;
    private readonly string _PIMApplication;
    private Form _UI;

    public PluginFixture()
    {
        Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "Local"));
        Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "AppData"));
        Environment.SetEnvironmentVariable("CONTACTS_STORE", Path.Combine(Root, "Contacts"));
        Environment.SetEnvironmentVariable("ALRIRIO_PIM_STORE", Path.Combine(Root, "AlririoPIM"));
        Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", GoogleStore);
        Directory.CreateDirectory(GoogleStore);
        File.WriteAllText(Path.Combine(GoogleStore, "accounts.txt"), User + " " + Password + "\n");
        string bin = Path.GetDirectoryName(typeof(PluginFixture).Assembly.Location);
        string data = Path.Combine(Root, "Local", "Alririo", "EvreLin", "Data", "SyncManager");
        Directory.CreateDirectory(data);
        File.Copy(Path.Combine(bin, "Data", "PairTable.sdf"), Path.Combine(data, "PairTable.sdf"));
        // As EvreLin.exe.config points Google's host at the stand-in.
        WebRequest.RegisterPrefix("http://www.google.com", new Google.GData.Client.GoogleHostRequestCreator());
        _PIMApplication = GlobalSetting.PIMApplication;
        GlobalSetting.PIMApplication = "AlririoPIM";

        ManualResetEvent ready = new ManualResetEvent(false);
        Thread ui = new Thread(delegate ()
        {
            _UI = new Form();
            IntPtr handle = _UI.Handle;
            ready.Set();
            Application.Run();
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        ready.WaitOne();
        string plugin = Path.Combine(bin, "Google.dll");
        Peers = PeerManagerLoader.GetPeerManagerInstance(plugin);
        Profiles = ProfileManagerLoader.GetProfileManagerInstance(plugin);
    }

    public string GoogleStore
    {
        get { return Path.Combine(Root, "Google"); }
    }

    public T OnUI<T>(Func<T> call)
    {
        return (T)_UI.Invoke(call);
    }

    /// <summary>
    /// Runs the call on the UI thread while the answers are given, in turn, to the dialogs it opens:
    /// each answer names the text a dialog shows and the button to press, after filling the login
    /// dialog's fields when a password is given.
    /// </summary>
    public T Answering<T>(Func<T> call, params string[][] answers)
    {
        Queue<string[]> queue = new Queue<string[]>(answers);
        System.Windows.Forms.Timer timer = OnUI(() => new System.Windows.Forms.Timer { Interval = 200 });
        timer.Tick += delegate
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (queue.Count > 0 && form.Visible && form.Enabled && Texts(form).Contains(queue.Peek()[0]))
                {
                    string[] answer = queue.Dequeue();
                    if (answer.Length > 3)
                    {
                        form.Controls.OfType<TextBox>().Single(t => !t.UseSystemPasswordChar).Text = answer[2];
                        form.Controls.OfType<TextBox>().Single(t => t.UseSystemPasswordChar).Text = answer[3];
                    }
                    Controls(form).OfType<Button>().First(b => b.Text == answer[1] && b.Visible).PerformClick();
                    return;
                }
            }
        };
        OnUI(() => { timer.Start(); return 0; });
        try
        {
            return OnUI(call);
        }
        finally
        {
            OnUI(() => { timer.Dispose(); return 0; });
            Assert.Empty(queue);
        }
    }

    private static IEnumerable<Control> Controls(Control parent)
    {
        foreach (Control child in parent.Controls)
        {
            yield return child;
            foreach (Control grandChild in Controls(child))
            {
                yield return grandChild;
            }
        }
    }

    private static IEnumerable<string> Texts(Form form)
    {
        return Controls(form).Select(c => c.Text).Concat(new[] { form.Text, form.GetType().Name });
    }

    /// <summary>A new profile of the account, added through the peer as the add dialog hands it over.</summary>
    public GoogleProfile AddProfile()
    {
        Peer peer = Found();
        int before = Profiles.GetProfiles().Length;
        Answering(() => { Peers.AddPeer(peer); return 0; },
            new[] { "AccountFirstRunLoginDialog", "OK", User, Password },
            new[] { Utilities.StringTable.Google_GoogleProfile_AddProfileCaption, "OK" });
        Assert.Equal(before + 1, Profiles.GetProfiles().Length);
        return (GoogleProfile)Profiles.GetProfiles().GetValue(before);
    }

    /// <summary>The peer that discovery finds.</summary>
    public Peer Found()
    {
        Peer found = null;
        EventHandler handler = delegate (object sender, EventArgs e) { found = ((PeerEventArgs)e).peer; };
        Peers.PeerFound += handler;
        Peers.StartDiscover();
        Peers.PeerFound -= handler;
        return found;
    }

    /// <summary>
    /// Syncs the profile through its manager as the main window's task runner does and returns the
    /// end it reports: the action (DONE or CANCELLED) and its code.
    /// </summary>
    public string Sync(GoogleProfile profile, Action<SyncProgressReportAction> onProgress = null)
    {
        ManualResetEvent ended = new ManualResetEvent(false);
        string end = null;
        ProgressReport report = delegate (Profile p, int progress, SyncProgressReportAction action, SyncProgressReportContent content, string description)
        {
            if (onProgress != null)
            {
                onProgress(action);
            }
            if ((action == SyncProgressReportAction.DONE || action == SyncProgressReportAction.CANCELLED) && end == null)
            {
                end = (action == SyncProgressReportAction.DONE ? "DONE " : "CANCELLED ") + description;
                ended.Set();
            }
        };
        Assert.True(OnUI(() => Profiles.Sync(profile, null, report, (p, s, t) => 0, (p, m) => { })));
        Assert.True(ended.WaitOne(TimeSpan.FromMinutes(2)));
        // The manager writes the profile to the store after its last report.
        for (int i = 0; i < 100 && profile.LastSyncTimeUtc == DateTime.MinValue; i++)
        {
            Thread.Sleep(50);
        }
        return end;
    }

    public void Dispose()
    {
        GlobalSetting.PIMApplication = _PIMApplication;
        _UI.BeginInvoke(new MethodInvoker(Application.ExitThread));
    }
}

[CollectionDefinition("Plugin")]
public class PluginCollection : ICollectionFixture<PluginFixture>
{
}
