using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using RemoteSyncServer;
using Xunit;
using Engine = SyncEngine.SyncEngine;
using Outlook = Microsoft.Office.Interop.Outlook;

/// <summary>
/// The phone jobs against the phone stand-in: the engine's QUARARO server that the phone drives,
/// and the Device pairs whose remote providers send the phone PIM commands.
/// </summary>
public class PhoneSyncTests : IDisposable
{
    private static readonly string Bin = Path.GetDirectoryName(typeof(Engine).Assembly.Location);
    private readonly string phoneStore = Path.Combine(TestStores.Root, "Phone-" + Guid.NewGuid().ToString("N"));
    private Process serving;

    public PhoneSyncTests()
    {
        TestStores.Reset();
    }

    public void Dispose()
    {
        if (serving != null && !serving.HasExited)
        {
            serving.Kill();
        }
    }

    /// <summary>Runs the stand-in with the test's stores and ports, and gives its output.</summary>
    private Process Phone(params string[] args)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "PhoneStandIn.exe") + "\" " + string.Join(" ", args));
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        start.EnvironmentVariables["PHONE_STORE"] = phoneStore;
        return Process.Start(start);
    }

    private string RunPhone(params string[] args)
    {
        Process phone = Phone(args);
        string output = phone.StandardOutput.ReadToEnd();
        phone.WaitForExit();
        return output;
    }

    /// <summary>Starts the stand-in's listener and waits until it takes connections.</summary>
    private void ServePhone(string partner, string setting)
    {
        serving = Phone("serve", partner, setting);
        Assert.StartsWith("Listening", serving.StandardOutput.ReadLine());
    }

    private void PhoneItem(string folder, string name, string data)
    {
        Directory.CreateDirectory(Path.Combine(phoneStore, folder));
        File.WriteAllText(Path.Combine(phoneStore, folder, name), data);
    }

    private Dictionary<string, string> PhoneItems(string folder)
    {
        return Directory.GetFiles(Path.Combine(phoneStore, folder)).ToDictionary(f => Path.GetFileName(f), f => File.ReadAllText(f));
    }

    private static string Card(string first, string last, string mobile)
    {
        return "BEGIN:VCARD\r\nVERSION:2.1\r\nN:" + last + ";" + first + "\r\nFN:" + first + " " + last + "\r\nTEL;CELL:" + mobile + "\r\nEND:VCARD\r\n";
    }

    private static string Event(string uid, string summary, int day)
    {
        return "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:" + uid + "\r\nSUMMARY:" + summary + "\r\nDTSTART:202603" + day.ToString("00") + "T010000Z\r\nDTEND:202603" + day.ToString("00") + "T020000Z\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
    }

    /// <summary>The server-side providers, from the rss*.dll that the server loads from the program's folder.</summary>
    private static void LoadServerProviders()
    {
        foreach (string file in Directory.GetFiles(Bin, "rss*.dll"))
        {
            SyncProviderLoader.GetSyncProviderInstance(file);
        }
    }

    /// <summary>A pair's sync that the server serves: the PC triggers the phone, which syncs, and this waits for its Finish.</summary>
    private static void TriggerAndWait(Engine engine, string pid)
    {
        ManualResetEvent finished = new ManualResetEvent(false);
        SyncEngine.SyncEngine.QUARAROStatusChangeEventHandler done = (s, partner, status, app, type, item, progress) =>
        {
            if (status == SyncEngine.QUARAROStatus.Finish)
            {
                finished.Set();
            }
        };
        engine.QUARAROStatusChanged += done;
        Assert.True(engine.SyncPair(pid, false));
        Assert.True(finished.WaitOne(60000), "the phone did not finish its sync");
        engine.QUARAROStatusChanged -= done;
    }

    [Fact]
    public void ThePhoneSyncsContactsAndCalendarThroughTheServerBothWaysWithItsConflictSetting()
    {
        Engine engine = Engine.Instance;
        LoadServerProviders();
        PairSyncTests.AddOutlookContact("Ann", "Lee", "0911 000 111");
        SyncEngine.TalvaLin review = new SyncEngine.TalvaLin();
        review.Summary = "Review";
        review.StartTimeUTC = new DateTime(2026, 3, 12, 1, 0, 0, DateTimeKind.Utc);
        review.EndTimeUTC = review.StartTimeUTC.AddHours(1);
        SyncProvider<SyncEngine.TalvaLin> pimCalendar = (SyncProvider<SyncEngine.TalvaLin>)SyncProviderLoader.SyncProviders[SyncProviderType.AlririoPIMCalendar];
        pimCalendar.CreateItem(review);
        PhoneItem("Contacts", "bob.vcf", Card("Bob", "Wu", "0922 000 222"));
        PhoneItem("Calendar", "lunch.ics", Event("lunch-1", "Lunch", 10));
        string contacts = TestStores.NewPair("Outlook", "Device-Server:phone1", "1;127.0.0.1;127.0.0.1", "Contacts", "None");
        string calendar = TestStores.NewPair("AlririoPIM", "Device-Server:phone1", "1;127.0.0.1;127.0.0.1", "Calendar", "None");
        ServePhone("phone1", "DeviceWins");

        TriggerAndWait(engine, contacts);
        TriggerAndWait(engine, calendar);
        Assert.Equal(new[] { "Ann Lee", "Bob Wu" }, OutlookNames());
        string ann = PhoneItems("Contacts").Single(i => i.Value.Contains("Ann")).Key;
        Assert.Contains("0911 000 111", PhoneItems("Contacts")[ann]);
        Assert.Equal(new[] { "Lunch", "Review" }, pimCalendar.GetChange(DateTime.MinValue, new List<string>()).Select(c => pimCalendar.GetItem(c.ID).Summary).OrderBy(n => n));
        Assert.Contains(PhoneItems("Calendar").Values, v => v.Contains("SUMMARY") && v.Contains(":Review"));

        // Ann changes on both sides: the PC hears of the conflict and leaves it to the phone,
        // whose setting keeps its own version; Bob is deleted on the phone.
        Outlook.ContactItem pcAnn = PairSyncTests.OutlookContact("Ann Lee");
        pcAnn.MobileTelephoneNumber = "0911 222 222";
        pcAnn.Save();
        PhoneItem("Contacts", ann, PhoneItems("Contacts")[ann].Replace("0911 000 111", "0911 333 333"));
        File.Delete(Path.Combine(phoneStore, "Contacts", "bob.vcf"));
        List<SyncEngine.ConflictDetectedEventArgs> heard = new List<SyncEngine.ConflictDetectedEventArgs>();
        Engine.QUARAROConflictDetectedHandler listen = (object sender, string partner, List<SyncEngine.ConflictDetectedEventArgs> conflicts, ref List<SyncEngine.ConflictResolutionSave> answers, ref QUARARO.ErrorCode error) => heard.AddRange(conflicts);
        engine.QUARAROConflictDetected += listen;
        TriggerAndWait(engine, contacts);
        engine.QUARAROConflictDetected -= listen;

        Assert.Equal(pcAnn.EntryID, heard.Single().LocalId);
        Assert.Equal(new[] { "Ann Lee" }, OutlookNames());
        Assert.Equal("0911 333 333", PairSyncTests.OutlookContact("Ann Lee").MobileTelephoneNumber);
    }

    private static IEnumerable<string> OutlookNames()
    {
        return PairSyncTests.OutlookFolder(Outlook.OlDefaultFolders.olFolderContacts).Items.Cast<Outlook.ContactItem>().Select(c => c.FirstName + " " + c.LastName).OrderBy(n => n);
    }
}
