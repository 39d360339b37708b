using System;
using System.IO;

/// <summary>
/// Points the program's data folder and the stand-in stores (Outlook, Windows Contacts, the PIM
/// application's calendar) at one fresh folder for the test run.
/// </summary>
public static class TestStores
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "evrelin-sync-" + Guid.NewGuid().ToString("N"));

    static TestStores()
    {
        Environment.SetEnvironmentVariable("LOCALAPPDATA", Path.Combine(Root, "LocalAppData"));
        Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Root, "AppData"));
        // The engine's phone sync server and the phone stand-in each get a port of their own.
        Environment.SetEnvironmentVariable("QUARARO_SERVER_PORT", FreePort().ToString());
        Environment.SetEnvironmentVariable("QUARARO_PHONE_PORT", FreePort().ToString());
        // The engine copies its template from the program's folder; the test host runs from
        // elsewhere, so the template that ships beside SyncEngine.dll is put in place first.
        string template = Path.Combine(Path.GetDirectoryName(typeof(SyncEngine.SyncEngine).Assembly.Location), "Data", "PairTable.sdf");
        Directory.CreateDirectory(DataFolder);
        File.Copy(template, Path.Combine(DataFolder, "PairTable.sdf"), true);
    }

    private static int FreePort()
    {
        System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static string DataFolder
    {
        get { return Path.Combine(Root, "LocalAppData", "Alririo", "EvreLin", "Data", "SyncManager"); }
    }

    /// <summary>A new pair, with no metadata left from an earlier test's pair of the same kind.</summary>
    public static string NewPair(string localApp, string device, string password, string syncType, string defaultAction)
    {
        SyncEngine.SyncEngine engine = SyncEngine.SyncEngine.Instance;
        engine.DeletePair(localApp, device, syncType);
        string pid = engine.CreatePair(localApp, device, password, syncType);
        engine.EditPair(pid, password, defaultAction, SyncEngine.ScheduleSync.Never);
        return pid;
    }

    /// <summary>Empties the stores, so each test starts with no items.</summary>
    public static void Reset()
    {
        string run = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("OUTLOOK_STORE", Path.Combine(run, "Outlook"));
        Environment.SetEnvironmentVariable("CONTACTS_STORE", Path.Combine(run, "Contacts"));
        Environment.SetEnvironmentVariable("ALRIRIO_PIM_STORE", Path.Combine(run, "AlririoPIM"));
    }
}
