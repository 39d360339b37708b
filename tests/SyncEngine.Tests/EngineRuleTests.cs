using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Communications.Contacts;
using SyncEngine;
using Xunit;
using Engine = SyncEngine.SyncEngine;

public class EngineRuleTests
{
    public EngineRuleTests()
    {
        TestStores.Reset();
    }

    private static string ContactsPair(string defaultAction)
    {
        return TestStores.NewPair("Outlook", "AlririoPIM", string.Empty, "Contacts", defaultAction);
    }

    [Fact]
    public void AConflictWithoutADefaultIsListedSkippedAndSettledByTheResolutionGivenLater()
    {
        Engine engine = Engine.Instance;
        PairSyncTests.AddOutlookContact("Dan", "Yu", "0944 000 444");
        string pid = ContactsPair(null);
        Assert.True(engine.SyncPair(pid, false));

        System.Threading.Thread.Sleep(1100);
        Microsoft.Office.Interop.Outlook.ContactItem dan = PairSyncTests.OutlookContact("Dan Yu");
        dan.MobileTelephoneNumber = "0944 111 111";
        dan.Save();
        Contact pimDan = PairSyncTests.PimContacts()["Dan Yu"];
        pimDan.PhoneNumbers[0] = new PhoneNumber("0944 222 222");
        pimDan.CommitChanges();

        int asked = 0;
        Engine.ConflictDetectedEventHandler answer = (sender, e) => { asked++; e.ResolutionAction = SyncConflictResolutionAction.LocalWins; };
        engine.ConflictDetected += answer;
        try
        {
            List<ConflictDetectedEventArgs> conflicts = new List<ConflictDetectedEventArgs>();
            Assert.True(engine.SyncPair(pid, false, ref conflicts));
            ConflictDetectedEventArgs conflict = conflicts.Single();
            Assert.Equal(SyncData.TransferObjectType.Contact, conflict.ObjectType);
            Assert.Equal("0944 111 111", ((BraraRo.ContactRecord)conflict.LocalObject).PhoneNumbers.Values.SelectMany(l => l.Cast<PhoneNumber>()).Single().Number);
            Assert.Equal("0944 222 222", PairSyncTests.PimContacts()["Dan Yu"].PhoneNumbers[0].Number);

            // The skipped conflict comes again; the saved resolution settles it for Outlook.
            List<ConflictResolutionSave> resolutions = new List<ConflictResolutionSave>
            {
                new ConflictResolutionSave(conflict.LocalId, conflict.RemoteId, SyncConflictResolutionAction.LocalWins)
            };
            Assert.True(engine.SyncPair(pid, false, resolutions));
            Assert.Equal("0944 111 111", PairSyncTests.PimContacts()["Dan Yu"].PhoneNumbers[0].Number);
            Assert.Equal(0, asked);

            // The handler attached before the skipping runs answers the next conflict.
            System.Threading.Thread.Sleep(1100);
            dan = PairSyncTests.OutlookContact("Dan Yu");
            dan.MobileTelephoneNumber = "0944 333 333";
            dan.Save();
            pimDan = PairSyncTests.PimContacts()["Dan Yu"];
            pimDan.PhoneNumbers[0] = new PhoneNumber("0944 444 444");
            pimDan.CommitChanges();
            Assert.True(engine.SyncPair(pid, false));
            Assert.Equal(1, asked);
            Assert.Equal("0944 333 333", PairSyncTests.PimContacts()["Dan Yu"].PhoneNumbers[0].Number);
        }
        finally
        {
            engine.ConflictDetected -= answer;
        }
    }

    [Fact]
    public void AnItemThatFailsIsListedAsSkippedAndSentAgainUntilItIsSaved()
    {
        Engine engine = Engine.Instance;
        PairSyncTests.AddOutlookContact("Eve", "Lin", "0955 000 555");
        Microsoft.Office.Interop.Outlook.ContactItem bad = PairSyncTests.AddOutlookContact("Fay", "Chen", "0966 000 666");
        bad.PersonalHomePage = "http://bad host";
        bad.Save();
        string pid = ContactsPair("LocalWin");

        Assert.True(engine.SyncPair(pid, false));
        Assert.Equal(new[] { "Eve Lin" }, PairSyncTests.PimContacts().Keys);
        SkipItemInfo skipped = engine.SkippedFailedItems.Single();
        Assert.Equal("Fay Chen", skipped.Info);
        Assert.NotEqual(0, skipped.ErrorCode);

        Assert.True(engine.SyncPair(pid, false));
        Assert.Single(engine.SkippedFailedItems);

        System.Threading.Thread.Sleep(1100);
        bad = PairSyncTests.OutlookContact("Fay Chen");
        bad.PersonalHomePage = "http://fay.example.com";
        bad.Save();
        Assert.True(engine.SyncPair(pid, false));
        Assert.Empty(engine.SkippedFailedItems);
        Assert.Equal(new[] { "Eve Lin", "Fay Chen" }, PairSyncTests.PimContacts().Keys.OrderBy(k => k));
    }

    [Fact]
    public void CancelSyncStopsTheSyncAndTheNextSyncFinishesIt()
    {
        Engine engine = Engine.Instance;
        for (int i = 0; i < 5; i++)
        {
            PairSyncTests.AddOutlookContact("Guy" + i, "Ma", "0977 000 00" + i);
        }
        string pid = ContactsPair("LocalWin");
        List<int> errors = new List<int>();
        Engine.ErrorReportHandler onError = (sender, error, e) => errors.Add(error);
        EventHandler<SyncProgressEventArgs> cancelAtTwo = (sender, e) =>
        {

            if (e.Stage == SyncProgressStage.ChangeApplication && e.CompletedWork == 2)
            {
                engine.CancelSync();
            }
        };
        engine.ErrorReport += onError;
        engine.SyncProgress += cancelAtTwo;
        try
        {
            Assert.Throws<SyncCancelledException>(() => engine.SyncPair(pid, false));
        }
        finally
        {
            engine.SyncProgress -= cancelAtTwo;
            engine.ErrorReport -= onError;
        }
        Assert.Contains(14, errors);
        Assert.Equal(2, PairSyncTests.PimContacts().Count);

        Assert.True(engine.SyncPair(pid, false));
        Assert.Equal(5, PairSyncTests.PimContacts().Count);
    }
}

public class DuplicateTests
{
    [Fact]
    public void TheSecondCopyOfAContactInTheLocalStoreIsBackedUpAndRemovedBeforeTheSync()
    {
        TestStores.Reset();
        ContactManager store = new ContactManager();
        for (int i = 0; i < 2; i++)
        {
            Contact copy = new Contact();
            copy.Names.Default = new NameBuilder("Hal Ko").ToName();
            copy.PhoneNumbers.Add(new PhoneNumber("0988 000 888"), "Cellular");
            store.AddContactByRef(ref copy);
        }
        string pid = TestStores.NewPair("AlririoPIM", "Outlook", string.Empty, "Contacts", "LocalWin");
        Assert.True(Engine.Instance.SyncPair(pid, false));

        Assert.Single(store.GetContactCollection());
        Assert.Equal("0988 000 888", PairSyncTests.OutlookContact("Hal Ko").MobileTelephoneNumber);
        string backup = System.IO.Path.Combine(GenericSyncProvider.MetadataDir, "Backup");
        string vcf = System.IO.Directory.GetFiles(backup, "*.vcf", System.IO.SearchOption.AllDirectories).Single();
        Assert.Contains("TEL;CELL:0988 000 888", System.IO.File.ReadAllLines(vcf));
    }
}
