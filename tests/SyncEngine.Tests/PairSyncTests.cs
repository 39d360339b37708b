using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Communications.Contacts;
using Xunit;
using Engine = SyncEngine.SyncEngine;
using Outlook = Microsoft.Office.Interop.Outlook;

public class PairSyncTests
{
    public PairSyncTests()
    {
        TestStores.Reset();
    }

    internal static Outlook.MAPIFolder OutlookFolder(Outlook.OlDefaultFolders kind)
    {
        return new Outlook.Application().GetNamespace("MAPI").GetDefaultFolder(kind);
    }

    internal static Outlook.ContactItem AddOutlookContact(string first, string last, string mobile)
    {
        Outlook.ContactItem contact = (Outlook.ContactItem)OutlookFolder(Outlook.OlDefaultFolders.olFolderContacts).Items.Add(Outlook.OlItemType.olContactItem);
        contact.FirstName = first;
        contact.LastName = last;
        contact.FullName = first + " " + last;
        contact.MobileTelephoneNumber = mobile;
        contact.Save();
        return contact;
    }

    internal static Outlook.ContactItem OutlookContact(string fullName)
    {
        return OutlookFolder(Outlook.OlDefaultFolders.olFolderContacts).Items.Cast<Outlook.ContactItem>().Single(c => c.FullName == fullName);
    }

    internal static Dictionary<string, Contact> PimContacts()
    {
        return new ContactManager().GetContactCollection().ToDictionary(c => c.Names.Default.FormattedName);
    }

    [Fact]
    public void OutlookContactsReachThePimApplicationWithChangesConflictsAndDeletions()
    {
        Engine engine = Engine.Instance;
        AddOutlookContact("Ann", "Lee", "0911 000 111");
        AddOutlookContact("Bob", "Wu", "0922 000 222");
        string pid = TestStores.NewPair("Outlook", "AlririoPIM", string.Empty, "Contacts", "LocalWin");

        Assert.True(engine.SyncPair(pid, false));
        Dictionary<string, Contact> pim = PimContacts();
        Assert.Equal(new[] { "Ann Lee", "Bob Wu" }, pim.Keys.OrderBy(k => k));
        Assert.Equal("0911 000 111", pim["Ann Lee"].PhoneNumbers[0].Number);
        Assert.NotEqual(new DateTime(1753, 1, 1), engine.GetLastSyncTime(pid));

        // Nothing changed: the second run writes nothing.
        DateTime annWritten = System.IO.File.GetLastWriteTimeUtc(pim["Ann Lee"].Path);
        DateTime bobWritten = System.IO.File.GetLastWriteTimeUtc(pim["Bob Wu"].Path);
        System.Threading.Thread.Sleep(1100);
        Assert.True(engine.SyncPair(pid, false));
        Assert.Equal(annWritten, System.IO.File.GetLastWriteTimeUtc(pim["Ann Lee"].Path));

        // A change in Outlook, a conflicting change on both sides (the pair's LocalWin keeps
        // Outlook's), a deletion and a new contact.
        Outlook.ContactItem ann = OutlookContact("Ann Lee");
        ann.MobileTelephoneNumber = "0911 999 999";
        ann.Save();
        Outlook.ContactItem bob = OutlookContact("Bob Wu");
        bob.MobileTelephoneNumber = "0922 333 333";
        bob.Save();
        Contact pimBob = PimContacts()["Bob Wu"];
        pimBob.PhoneNumbers[0] = new PhoneNumber("0922 444 444");
        pimBob.CommitChanges();
        AddOutlookContact("Cat", "Ho", "0933 000 333");
        Assert.True(engine.SyncPair(pid, false));

        pim = PimContacts();
        Assert.Equal(new[] { "Ann Lee", "Bob Wu", "Cat Ho" }, pim.Keys.OrderBy(k => k));
        Assert.Equal("0911 999 999", pim["Ann Lee"].PhoneNumbers[0].Number);
        Assert.Equal("0922 333 333", pim["Bob Wu"].PhoneNumbers[0].Number);

        OutlookContact("Cat Ho").Delete();
        Assert.True(engine.SyncPair(pid, false));
        Assert.Equal(new[] { "Ann Lee", "Bob Wu" }, PimContacts().Keys.OrderBy(k => k));
    }
}

public class CalendarPairTests
{
    public CalendarPairTests()
    {
        TestStores.Reset();
    }

    private static Outlook.Items OutlookCalendar()
    {
        return new Outlook.Application().GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar).Items;
    }

    private static List<DevExpress.XtraScheduler.Appointment> PimAppointments()
    {
        return new AlririoPIM.CalendarAccess.AlririoPIMCalendarAccess().GetAppointmentsWithLabelId(0);
    }

    [Fact]
    public void OutlookAppointmentsWithARecurringSeriesReachThePimCalendar()
    {
        Engine engine = Engine.Instance;
        Outlook.AppointmentItem meeting = (Outlook.AppointmentItem)OutlookCalendar().Add(Outlook.OlItemType.olAppointmentItem);
        meeting.Subject = "Review";
        meeting.Location = "Room 1";
        meeting.Start = new DateTime(2026, 3, 2, 10, 0, 0);
        meeting.Duration = 60;
        meeting.Save();
        Outlook.AppointmentItem weekly = (Outlook.AppointmentItem)OutlookCalendar().Add(Outlook.OlItemType.olAppointmentItem);
        weekly.Subject = "Standup";
        weekly.Start = new DateTime(2026, 3, 3, 9, 0, 0);
        weekly.Duration = 15;
        Outlook.RecurrencePattern pattern = weekly.GetRecurrencePattern();
        pattern.RecurrenceType = Outlook.OlRecurrenceType.olRecursWeekly;
        pattern.DayOfWeekMask = Outlook.OlDaysOfWeek.olTuesday | Outlook.OlDaysOfWeek.olThursday;
        pattern.Interval = 1;
        pattern.NoEndDate = false;
        pattern.Occurrences = 6;
        weekly.Save();

        string pid = TestStores.NewPair("Outlook", "AlririoPIM", string.Empty, "Calendar", "LocalWin");
        Assert.True(engine.SyncPair(pid, false));

        List<DevExpress.XtraScheduler.Appointment> pim = PimAppointments();
        Assert.Equal(new[] { "Review", "Standup" }, pim.Select(a => a.Subject).OrderBy(s => s));
        DevExpress.XtraScheduler.Appointment review = pim.Single(a => a.Subject == "Review");
        Assert.Equal("Room 1", review.Location);
        Assert.Equal(new DateTime(2026, 3, 2, 10, 0, 0), review.Start);
        Assert.Equal(TimeSpan.FromMinutes(60), review.Duration);
        DevExpress.XtraScheduler.Appointment standup = pim.Single(a => a.Subject == "Standup");
        Assert.True(standup.IsRecurring);
        Assert.Equal(DevExpress.XtraScheduler.RecurrenceType.Weekly, standup.RecurrenceInfo.Type);
        Assert.Equal(DevExpress.XtraScheduler.WeekDays.Tuesday | DevExpress.XtraScheduler.WeekDays.Thursday, standup.RecurrenceInfo.WeekDays);
        Assert.Equal(6, standup.RecurrenceInfo.OccurrenceCount);

        // A moved meeting and a deleted series reach the PIM calendar; nothing else is rewritten.
        Outlook.AppointmentItem moved = OutlookCalendar().Cast<Outlook.AppointmentItem>().Single(a => a.Subject == "Review");
        moved.Start = new DateTime(2026, 3, 2, 14, 0, 0);
        moved.Save();
        OutlookCalendar().Cast<Outlook.AppointmentItem>().Single(a => a.Subject == "Standup").Delete();
        Assert.True(engine.SyncPair(pid, false));
        pim = PimAppointments();
        Assert.Equal(new DateTime(2026, 3, 2, 14, 0, 0), pim.Single().Start);
    }
}

public class PhotoFolderPairTests
{
    [Fact]
    public void APhotoFolderIsUploadedToAlbumsAndOnlyNewPhotosGoTheSecondTime()
    {
        TestStores.Reset();
        string google = System.IO.Path.Combine(TestStores.Root, "Google" + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(google);
        System.IO.File.WriteAllText(System.IO.Path.Combine(google, "accounts.txt"), "photos@example.com secret\n");
        Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", google);
        string folder = System.IO.Path.Combine(TestStores.Root, "Pictures" + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder, "Trip"));
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "Trip", "beach.jpg"), new byte[] { 0xFF, 0xD8, 1, 2, 3 });
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "Trip", "notes.txt"), new byte[] { 1 });

        Engine engine = Engine.Instance;
        string pid = engine.CreatePair(folder, "photos@example.com", "secret", "Picasa");
        Assert.True(engine.SyncPair(pid, false));
        string[] media = System.IO.Directory.GetFiles(google, "*.media", System.IO.SearchOption.AllDirectories);
        Assert.Single(media);

        System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "Trip", "sunset.png"), new byte[] { 0x89, 0x50, 4, 5 });
        Assert.True(engine.SyncPair(pid, false));
        Assert.Equal(2, System.IO.Directory.GetFiles(google, "*.media", System.IO.SearchOption.AllDirectories).Length);
        // The photos stay in the folder.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, "Trip", "beach.jpg")));
    }
}
