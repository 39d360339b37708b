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

    /// <summary>Runs the stand-in with the test's phone store and ports.</summary>
    private Process Phone(params string[] args)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "PhoneStandIn.exe") + "\" " + string.Join(" ", args));
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        start.EnvironmentVariables["PHONE_STORE"] = phoneStore;
        return Process.Start(start);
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
        SyncEngine.CalendarRecord review = new SyncEngine.CalendarRecord();
        review.Summary = "Review";
        review.StartTimeUTC = new DateTime(2026, 3, 12, 1, 0, 0, DateTimeKind.Utc);
        review.EndTimeUTC = review.StartTimeUTC.AddHours(1);
        SyncProvider<SyncEngine.CalendarRecord> pimCalendar = (SyncProvider<SyncEngine.CalendarRecord>)SyncProviderLoader.SyncProviders[SyncProviderType.AlririoPIMCalendar];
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
        // whose setting keeps its own version; Bob is deleted on the phone. (Outlook's times are
        // to the second.)
        Thread.Sleep(1100);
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

    [Fact]
    public void ADeviceContactsPairSendsThePcsContactsToThePhoneThroughTheRemoteContactProvider()
    {
        Engine engine = Engine.Instance;
        PairSyncTests.AddOutlookContact("Ann", "Lee", "0911 000 111");
        PairSyncTests.AddOutlookContact("Bob", "Wu", "0922 000 222");
        PairSyncTests.AddOutlookContact("Dan", "Ma", "0944 000 444");
        PhoneItem("Contacts", "cat.vcf", Card("Cat", "Ho", "0933 000 333"));
        ServePhone("phone2", "Skip");
        string pid = TestStores.NewPair("Outlook", "Device-Client:phone2", "1;pair2;127.0.0.1", "Contacts", "DeviceWin");

        Assert.True(engine.SyncPair(pid, false));
        Assert.Equal(new[] { "Ann Lee", "Bob Wu", "Cat Ho", "Dan Ma" }, PhoneNames());

        // Ann changes on the PC, Bob is deleted there, and Dan changes on both sides: the pair's
        // DeviceWin keeps the phone's Dan.
        Thread.Sleep(1100);
        Outlook.ContactItem ann = PairSyncTests.OutlookContact("Ann Lee");
        ann.MobileTelephoneNumber = "0911 999 999";
        ann.Save();
        PairSyncTests.OutlookContact("Bob Wu").Delete();
        Outlook.ContactItem dan = PairSyncTests.OutlookContact("Dan Ma");
        dan.MobileTelephoneNumber = "0944 111 111";
        dan.Save();
        KeyValuePair<string, string> phoneDan = PhoneItems("Contacts").Single(i => i.Value.Contains("Dan"));
        PhoneItem("Contacts", phoneDan.Key, phoneDan.Value.Replace("0944 000 444", "0944 222 222"));
        Assert.True(engine.SyncPair(pid, false));

        Assert.Equal(new[] { "Ann Lee", "Cat Ho", "Dan Ma" }, PhoneNames());
        Assert.Contains("0911 999 999", PhoneItems("Contacts").Values.Single(v => v.Contains("Ann")));
        Assert.Contains("0944 222 222", PhoneItems("Contacts")[phoneDan.Key]);
    }

    [Fact]
    public void ADeviceCalendarPairSendsAppointmentsAndAsksThePhoneToSettleAConflict()
    {
        Engine engine = Engine.Instance;
        Outlook.Items calendar = PairSyncTests.OutlookFolder(Outlook.OlDefaultFolders.olFolderCalendar).Items;
        Outlook.AppointmentItem review = (Outlook.AppointmentItem)calendar.Add(Outlook.OlItemType.olAppointmentItem);
        review.Subject = "Review";
        review.Start = new DateTime(2026, 3, 2, 10, 0, 0);
        review.Duration = 60;
        review.Save();
        ServePhone("phone3", "LocalWins");
        string pid = TestStores.NewPair("Outlook", "Device-Client:phone3", "1;pair3;127.0.0.1", "Calendar", "None");

        Assert.True(engine.SyncPair(pid, false));
        KeyValuePair<string, string> onPhone = PhoneItems("Calendar").Single();
        Assert.Contains(":Review", onPhone.Value);

        // The meeting changes on both sides: with no default the conflict is sent to the phone,
        // whose answer (the PC's version) settles it on the next sync.
        Thread.Sleep(1100);
        review.Location = "Room 2";
        review.Save();
        PhoneItem("Calendar", onPhone.Key, onPhone.Value.Replace(":Review", ":Phone review"));
        List<SyncEngine.ConflictDetectedEventArgs> conflicts = new List<SyncEngine.ConflictDetectedEventArgs>();
        List<SyncEngine.ConflictResolutionSave> answers = new List<SyncEngine.ConflictResolutionSave>();
        Assert.True(engine.SyncPair(pid, false, ref conflicts, ref answers));
        Assert.Equal(SyncEngine.SyncConflictResolutionAction.LocalWins, answers.Single().Action);
        Assert.Contains("Phone review", PhoneItems("Calendar")[onPhone.Key]);

        Assert.True(engine.SyncPair(pid, false, answers));
        Assert.Contains(":Review", PhoneItems("Calendar")[onPhone.Key]);
        Assert.Contains("Room 2", PhoneItems("Calendar")[onPhone.Key]);
    }

    [Fact]
    public void TheServerRefusesUnknownPartnersStrangeRequestsAndASecondPartnerAndOutlivesADroppedConnection()
    {
        Engine engine = Engine.Instance;
        TestStores.NewPair("AlririoPIM", "Device-Server:other", "1;127.0.0.1;127.0.0.1", "Contacts", "None");
        TestStores.NewPair("AlririoPIM", "Device-Server:known", "1;127.0.0.1;127.0.0.1", "Contacts", "None");
        using (Server server = new Server())
        {
            Assert.Equal(new[] { "NO 0002" }, server.Ask("PIMSyncInit stranger 0"));
            Assert.Equal(new[] { "BAD" }, server.Ask("Nonsense known 0"));
            Assert.Equal(new[] { "AlririoPIM", "OK" }, server.Ask("PIMSyncInit known 0"));
            // The phone goes away inside an item.
            server.Send("CreateItemData known 0\r\n500\r\nBEGIN:VCARD\r\n");
        }
        using (Server server = new Server())
        {
            // known's session is still open: another partner is turned away until it ends.
            Assert.Equal(new[] { "NO 0002" }, server.Ask("PIMSyncInit other 0"));
            Assert.Equal(new[] { "YES", "OK" }, server.Ask("ResetServerStatus known"));
            Assert.Equal(new[] { "AlririoPIM", "OK" }, server.Ask("PIMSyncInit other 0"));
            Assert.Equal(new[] { "OK" }, server.Ask("Finish other"));
        }
    }

    [Fact]
    public void ThePcsCommandsSeeTheRefusalsOfThePhoneAndAPhoneThatDropsTheConnection()
    {
        Engine engine = Engine.Instance;
        ServePhone("phone4", "DeviceWins");
        RemoteSyncCommandManager.WiFiCommandManager phone = new RemoteSyncCommandManager.WiFiCommandManager("127.0.0.1", 0);
        SyncEngine.RemoteDeviceError error = SyncEngine.RemoteDeviceError.Success;
        Assert.True(phone.Init("pair4"));
        Assert.Null(phone.GetItemData("pair4", RemoteSyncCommandManager.PIMCommandManager.SYNC_TYPE.CONTACT, "missing", ref error));
        Assert.Equal(SyncEngine.RemoteDeviceError.E_DEVICE_ERROR_ITEM_NOT_FOUND, error);
        string account = null;
        Assert.False(phone.GetGmsAccount(ref account, ref error));
        phone.CleanUpResources();

        // A phone that takes the connection and drops it fails the Device pair's sync.
        serving.Kill();
        serving.WaitForExit();
        System.Net.Sockets.TcpListener dropping = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, QUARARO.TcpServer.PortSetting("QUARARO_PHONE_PORT"));
        dropping.Start();
        new Thread(() => { try { while (true) dropping.AcceptTcpClient().Close(); } catch (Exception) { } }) { IsBackground = true }.Start();
        string pid = TestStores.NewPair("Outlook", "Device-Client:phone4", "1;pair4;127.0.0.1", "Contacts", "None");
        IOException failed = Assert.Throws<IOException>(() => engine.SyncPair(pid, false));
        Assert.StartsWith(string.Format("0x{0:X4}", (int)SyncEngine.RemoteDeviceError.E_DEVICE_ERROR_DISCONNECTED), failed.Message);
        dropping.Stop();
    }

    /// <summary>A connection to the engine's sync server, as a phone opens it.</summary>
    private class Server : IDisposable
    {
        private readonly System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient("127.0.0.1", QUARARO.TcpServer.PortSetting("QUARARO_SERVER_PORT"));

        public void Send(string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>The reply's lines up to its status line.</summary>
        public List<string> Ask(string request)
        {
            Send(request + "\r\n");
            List<string> lines = new List<string>();
            string line;
            do
            {
                line = QUARARO.TcpServer.ReadLine(client.GetStream());
                lines.Add(line);
            }
            while (line != "OK" && line != "BAD" && !line.StartsWith("NO "));
            return lines;
        }

        public void Dispose()
        {
            client.Close();
        }
    }

    private IEnumerable<string> PhoneNames()
    {
        return PhoneItems("Contacts").Values.Select(v => v.Split('\n').Single(l => l.StartsWith("FN")).Split(':')[1].Trim()).OrderBy(n => n);
    }

    private static IEnumerable<string> OutlookNames()
    {
        return PairSyncTests.OutlookFolder(Outlook.OlDefaultFolders.olFolderContacts).Items.Cast<Outlook.ContactItem>().Select(c => c.FirstName + " " + c.LastName).OrderBy(n => n);
    }
}
