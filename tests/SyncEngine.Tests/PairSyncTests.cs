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

    private static Outlook.MAPIFolder OutlookFolder(Outlook.OlDefaultFolders kind)
    {
        return new Outlook.Application().GetNamespace("MAPI").GetDefaultFolder(kind);
    }

    private static Outlook.ContactItem AddOutlookContact(string first, string last, string mobile)
    {
        Outlook.ContactItem contact = (Outlook.ContactItem)OutlookFolder(Outlook.OlDefaultFolders.olFolderContacts).Items.Add(Outlook.OlItemType.olContactItem);
        contact.FirstName = first;
        contact.LastName = last;
        contact.FullName = first + " " + last;
        contact.MobileTelephoneNumber = mobile;
        contact.Save();
        return contact;
    }

    private static Outlook.ContactItem OutlookContact(string fullName)
    {
        return OutlookFolder(Outlook.OlDefaultFolders.olFolderContacts).Items.Cast<Outlook.ContactItem>().Single(c => c.FullName == fullName);
    }

    private static Dictionary<string, Contact> PimContacts()
    {
        return new ContactManager().GetContactCollection().ToDictionary(c => c.Names.Default.FormattedName);
    }

    [Fact]
    public void OutlookContactsReachThePimApplicationWithChangesConflictsAndDeletions()
    {
        Engine engine = Engine.Instance;
        AddOutlookContact("Ann", "Lee", "0911 000 111");
        AddOutlookContact("Bob", "Wu", "0922 000 222");
        string pid = engine.CreatePair("Outlook", "AlririoPIM", string.Empty, "Contacts");
        Assert.True(engine.EditPair(pid, string.Empty, "LocalWin", SyncEngine.ScheduleSync.Never));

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
