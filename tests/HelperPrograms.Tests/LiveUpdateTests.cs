using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroLor;
using SharpBits.Base;
using Xunit;

public class LiveUpdateTests : IDisposable
{
    private const string ProductGuid = "1FA08A70-6E60-4E06-90B6-7B96A741E9E0";
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{" + ProductGuid + "}";
    private static readonly string[] Arguments = { "EvreLin", "-ui" };
    private readonly LocalServer _server = new LocalServer();
    private readonly string _root;
    private readonly string _cache;

    public LiveUpdateTests()
    {
        _root = TestFolders.Fresh("liveupdate");
        _cache = Path.Combine(_root, "Alririo", "EvreLin", "EvreLinLiveUpdate");
        Environment.SetEnvironmentVariable("ALRIRIO_LIVEUPDATE_SERVER", _server.Url);
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + UninstallKey, "DisplayVersion", "1.0.0.0");
    }

    public void Dispose()
    {
        _server.Dispose();
        Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
    }

    private static byte[] Zip(string name, byte[] content)
    {
        MemoryStream stream = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        using (Stream entry = zip.CreateEntry(name).Open())
        {
            entry.Write(content, 0, content.Length);
        }
        return stream.ToArray();
    }

    /// <summary>The server offers this version: a zip that holds the install package zip.</summary>
    private void Offer(string version, long fileSize)
    {
        _server.Files["/EvreLin_X01_en.xml"] = Encoding.UTF8.GetBytes("<AlririoLiveUpdate><Application><Node Version=\"" + version
            + "\" InstallFile=\"updates/EvreLin_" + version + ".zip\" GUID=\"{" + ProductGuid + "}\" FileSize=\"" + fileSize + "\" /></Application></AlririoLiveUpdate>");
        _server.Files["/updates/EvreLin_" + version + ".zip"] = Zip("EvreLinUpdate.zip", Zip("ReleaseNotes.txt", Encoding.UTF8.GetBytes(version)));
    }

    private static Form1.LiveUpdateState Run(out string[] log)
    {
        using (Form1 form = new Form1(Arguments))
        {
            ListBox list = (ListBox)typeof(Form1).GetField("listBox_info", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            log = list.Items.Cast<string>().ToArray();
            return form.State;
        }
    }

    private static int QueuedJobs()
    {
        return new BitsManager().EnumJobs(JobOwner.CurrentUser).Values.Count(j => j.DisplayName == "EvreLinLiveUpdateJob");
    }

    [Fact]
    public void NewerOfferIsQueuedThenUnzippedOnTheNextRun()
    {
        string[] log;
        Offer("1.1.0.0", 1000);

        Assert.Equal(Form1.LiveUpdateState.Downloading, Run(out log));
        Assert.Equal(1, QueuedJobs());
        Assert.Equal("", InstallUpdate.CheckUpdateReadyFilePath("EvreLin"));

        Assert.Equal(Form1.LiveUpdateState.Success, Run(out log));
        Assert.Equal(0, QueuedJobs());
        string update = Path.Combine(_cache, "1.1.0.0", "EvreLinUpdate.zip");
        Assert.True(File.Exists(update));
        Assert.False(File.Exists(Path.Combine(_cache, "1.1.0.0", "EvreLin_1.1.0.0.zip")));
        Assert.True(File.Exists(Path.Combine(_cache, "LocalDeviceInfo.xml")));
        Assert.True(File.Exists(Path.Combine(_cache, "UpdateInfo.xml")));
        string[] ready = InstallUpdate.CheckUpdateReadyFilePath("EvreLin").Split(',');
        Assert.Equal(update, Path.GetFullPath(ready[0]));
        Assert.Equal(Path.Combine(Application.StartupPath, "EvreLin.exe"), ready[1]);
    }

    [Fact]
    public void InstallWindowUnzipsTheReadyUpdateIntoTheProductFolder()
    {
        string[] log;
        Offer("1.2.0.0", 1000);
        Run(out log);
        Run(out log);
        string[] ready = InstallUpdate.CheckUpdateReadyFilePath("EvreLin").Split(',');
        string product = Path.Combine(_root, "Program", "EvreLin.exe");

        Application.Run(new InstallUpdate("EvreLin", ready[0], product, "/bin/true"));

        Assert.Equal("1.2.0.0", File.ReadAllText(Path.Combine(_root, "Program", "ReleaseNotes.txt")));
        Assert.Equal("1.2.0.0", InstallUpdate.GetAppVersion(ProductGuid));
        Assert.Equal("", InstallUpdate.CheckUpdateReadyFilePath("EvreLin"));
    }

    [Fact]
    public void OfferNotNewerEndsTheCheckAndNoServerIsAskedAgainWithinADay()
    {
        string[] log;
        Offer("1.0.0.0", 1000);

        Assert.Equal(Form1.LiveUpdateState.Success, Run(out log));
        Assert.Equal(0, QueuedJobs());
        int asked = _server.Requests.Count;

        Assert.Equal(Form1.LiveUpdateState.UnknownError, Run(out log));
        Assert.Equal(asked, _server.Requests.Count);
        Assert.Contains("CheckEnvirmentCondition = False, exit...", log);
    }

    [Fact]
    public void ServerErrorsEndTheCheckWithTheirErrorText()
    {
        string[] log;
        Assert.Equal(Form1.LiveUpdateState.UnknownError, Run(out log));
        Assert.Contains(log, line => line.Contains("NoResultError szErrorMsg:502"));

        Environment.SetEnvironmentVariable("ALRIRIO_LIVEUPDATE_SERVER", "http://127.0.0.1:1");
        Assert.Equal(Form1.LiveUpdateState.UnknownError, Run(out log));
        Assert.Contains(log, line => line.Contains("GDUnavailable szErrorMsg:503"));
        Assert.Equal(0, QueuedJobs());
    }

    [Fact]
    public void NewerOfferLargerThanTheFreeSpaceIsNotQueued()
    {
        string[] log;
        Offer("1.1.0.0", long.MaxValue / 8);

        Assert.Equal(Form1.LiveUpdateState.SpaceNotEnough, Run(out log));
        Assert.Equal(0, QueuedJobs());
    }
}
