using System;
using System.IO;
using Xunit;
using Engine = SyncEngine.SyncEngine;

public class PairTableTests
{
    public PairTableTests()
    {
        TestStores.Reset();
    }

    [Fact]
    public void PairsAreCreatedEditedFoundAndDeletedThroughTheEngine()
    {
        Engine engine = Engine.Instance;
        string device = "Android:" + Guid.NewGuid().ToString("N");
        string contacts = engine.CreatePair("Outlook", device, "1;pair;127.0.0.1", "Contacts");
        Assert.False(string.IsNullOrEmpty(contacts));
        // The same triple gives the same pair.
        Assert.Equal(contacts, engine.CreatePair("Outlook", device, "other", "Contacts"));
        Assert.Equal(contacts, engine.SearchPair("Outlook", device, "Contacts"));
        Assert.Equal(new DateTime(1753, 1, 1), engine.GetLastSyncTime(contacts));

        Assert.True(engine.EditPair(contacts, "new password", "LocalWin", SyncEngine.ScheduleSync.OneDay));
        Engine.PairInfo pair = engine.SyncPairs.Find(p => p.pairID == contacts);
        Assert.Equal("LocalWin", pair.defaultAction);
        Assert.Equal("new password", pair.password);

        string calendar = engine.CreatePair("AlririoPIM", device, "x", "Calendar");
        string other = engine.CreatePair("AlririoPIM", "Google user", "x", "Calendar");
        Assert.True(engine.DeleteDevice(device));
        Assert.Equal(string.Empty, engine.SearchPair("Outlook", device, "Contacts"));
        Assert.Equal(string.Empty, engine.SearchPair("AlririoPIM", device, "Calendar"));
        Assert.Equal(other, engine.SearchPair("AlririoPIM", "Google user", "Calendar"));
        Assert.True(engine.DeletePair(other));
        Assert.Equal(DateTime.MinValue, engine.GetLastSyncTime(other));

        engine.CreatePair("AlririoPIM", "one", "x", "Contacts");
        engine.CreatePair("AlririoPIM", "two", "x", "Contacts");
        Assert.True(engine.DeleteApp("AlririoPIM"));
        Assert.Equal(string.Empty, engine.SearchPair("AlririoPIM", "two", "Contacts"));
    }
}
