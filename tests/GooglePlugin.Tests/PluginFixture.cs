using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Google;
using Plugin;
using Xunit;

/// <summary>
/// Fresh stores for the run (the Google store with one account, the PIM application's contacts and
/// calendar, the program's data folder) and the plug-in loaded from bin/ by the loaders as the main
/// window loads it, with a UI thread for its dialogs. The PIM application is the one chosen in the
/// settings while the fixture lives (in the registry of the test host's own home folder, which
/// GooglePlugin.runsettings gives it).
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
    /// Runs the action while the answers are given, in turn, to the dialogs that the plug-in opens
    /// on the UI thread: an answer names a text the dialog shows and the button to press once the
    /// dialog is ready, after choosing the option of that text when a third is given, or filling
    /// the login fields when a fourth is.
    /// </summary>
    public void Answering(Action action, params string[][] answers)
    {
        Queue<string[]> queue = new Queue<string[]>(answers);
        System.Windows.Forms.Timer timer = OnUI(() => new System.Windows.Forms.Timer { Interval = 200 });
        timer.Tick += delegate
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (queue.Count == 0 || !form.Visible || !form.Enabled || form.UseWaitCursor || !Texts(form).Contains(queue.Peek()[0]))
                {
                    continue;
                }
                string[] answer = queue.Peek();
                if (answer.Length == 3)
                {
                    Controls(form).OfType<RadioButton>().Single(r => r.Text == answer[2]).Checked = true;
                }
                else if (answer.Length == 4)
                {
                    form.Controls.OfType<TextBox>().Single(t => !t.UseSystemPasswordChar).Text = answer[2];
                    form.Controls.OfType<TextBox>().Single(t => t.UseSystemPasswordChar).Text = answer[3];
                }
                Button button = Controls(form).OfType<Button>().FirstOrDefault(b => b.Text == answer[1] && b.Visible && b.Enabled);
                if (button != null)
                {
                    // Clicked after the tick, since a click may open a dialog of its own.
                    queue.Dequeue();
                    form.BeginInvoke(new MethodInvoker(button.PerformClick));
                    return;
                }
            }
        };
        OnUI(() => { timer.Start(); return 0; });
        try
        {
            action();
        }
        finally
        {
            OnUI(() => { timer.Dispose(); return 0; });
        }
        Assert.Empty(queue);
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
        Answering(() => OnUI(() => { Peers.AddPeer(peer); return 0; }),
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
    /// Syncs the profile through its manager as the main window's task runner does, answering the
    /// dialogs on the way, and returns the end it reports: DONE or CANCELLED and its code. The
    /// call after the start runs on the UI thread right after Sync returns.
    /// </summary>
    public string Sync(GoogleProfile profile, Action afterStart, params string[][] answers)
    {
        ManualResetEvent ended = new ManualResetEvent(false);
        string end = null;
        ProgressReport report = delegate (Profile p, int progress, SyncProgressReportAction action, SyncProgressReportContent content, string description)
        {
            if ((action == SyncProgressReportAction.DONE || action == SyncProgressReportAction.CANCELLED) && end == null)
            {
                end = (action == SyncProgressReportAction.DONE ? "DONE " : "CANCELLED ") + description;
                ended.Set();
            }
        };
        Answering(delegate
        {
            Assert.True(OnUI(() =>
            {
                bool started = Profiles.Sync(profile, null, report, (p, s, t) => 0, (p, m) => { });
                if (afterStart != null)
                {
                    afterStart();
                }
                return started;
            }));
            Assert.True(ended.WaitOne(TimeSpan.FromMinutes(2)));
        }, answers);
        // The sync thread writes the profile to the store after its last report.
        Thread thread = (Thread)Profiles.GetType().GetField("_syncThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Profiles);
        if (thread != null)
        {
            thread.Join(TimeSpan.FromMinutes(1));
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
