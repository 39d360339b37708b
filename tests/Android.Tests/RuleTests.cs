using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Android;
using FTPLibraryNS;
using ProfileInfoStoreNS;
using USBServer;
using Xunit;

/// <summary>
/// The rules under the jobs: the USB link's frames, the adb server's replies, the phone's FTP
/// listings, the camera backup's names and clashes, the init steps, busy and unpaired phones.
/// </summary>
[Collection("Android")]
public class RuleTests
{
    private readonly AndroidFixture _Fixture;

    public RuleTests(AndroidFixture fixture)
    {
        _Fixture = fixture;
    }

    private static byte[] Read(Stream stream, int count)
    {
        byte[] bytes = new byte[count];
        for (int read = 0; read < count; read += stream.Read(bytes, read, count - read))
        {
        }
        return bytes;
    }

    [Fact]
    public void UsbFramesAreMarkedAndSized_AndTheReplyIsFoundAfterNoise()
    {
        // A port that the peer manager does not take for a phone (its name is no COMn).
        string path = Path.Combine(Environment.GetEnvironmentVariable("EVRELIN_USB"), "PORT9");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        Socket listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        listener.Bind(new Mono.Unix.UnixEndPoint(path));
        listener.Listen(1);
        string guid = null, device = null, user = null;
        Task<int> pair = Task.Run(() => new USBServer.USBServer("PORT9").Start_Pair("pc-guid", "My PC", ref guid, ref device, ref user));
        using (Socket phone = listener.Accept())
        using (NetworkStream stream = new NetworkStream(phone))
        {
            byte[] head = Read(stream, 10);
            Assert.Equal(new byte[] { 0x2B, 0x24, 0x29, 0x2A, 0x3C, 1, 0, 0, 0, 15 }, head);
            Assert.Equal("pc-guid \"My PC\"", Encoding.UTF8.GetString(Read(stream, 15)));
            byte[] reply = Encoding.UTF8.GetBytes("phone-guid \"EvreLinPhone/Ann Phone\" 51");
            byte[] frame = new byte[] { 0x2B, 0x24, 0x7E, 0x2B, 0x24, 0x29, 0x2A, 0x3E, 3, 0, 0, 0, (byte)reply.Length }.Concat(reply).ToArray();
            stream.Write(frame, 0, frame.Length);
            Assert.Equal(0, pair.Result);
        }
        listener.Close();
        File.Delete(path);
        Assert.Equal("phone-guid", guid);
        Assert.Equal("EvreLinPhone", device);
        Assert.Equal("Ann Phone", user);
    }

    [Fact]
    public void AdbServersRefusalsAreParsedAsFailures()
    {
        Assert.True(ADBParser.TryStartServer());
        Assert.False(ADBParser.IsADBSupported("no-such-phone"));
        Assert.False(ADBParser.SetADBForward(ADBParser.ADBForwardAction.FORWARD, "no-such-phone", "60999", "20093"));
    }

    [Fact]
    public void PhonesFtpListingsGiveNamesWithSpacesSizesAndTimes()
    {
        using (Phone phone = _Fixture.StartPhone("Ftpphone", "wifi"))
        {
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", "a b.jpg"), "12345");
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", "Sub", "c.jpg"), "c");
            File.SetLastWriteTimeUtc(phone.Sdcard("DCIM", "Camera", "a b.jpg"), new DateTime(2019, 8, 7, 6, 5, 4, DateTimeKind.Utc));
            FTPLib ftp = new FTPLib("127.0.0.1", 2121, "/sdcard", "evrelin", "evrelin", "");
            ftp.login();
            Assert.True(ftp.logined);
            ftp.InitTraversal();
            Assert.True(ftp.TraverseFTP("/DCIM"));
            Assert.Equal(new[] { @"/DCIM\Camera\Sub\c.jpg", @"/DCIM\Camera\a b.jpg" }, ftp.GetAllFiles().OrderBy(f => f, StringComparer.Ordinal).ToArray());
            Assert.Equal(5, ftp.getFileSize(@"/DCIM\Camera\a b.jpg"));
            Assert.Equal(new DateTime(2019, 8, 7, 6, 5, 4), ftp.GetFileTimestamp(@"/DCIM\Camera\a b.jpg"));
            ftp.close();

            FTPLib stranger = new FTPLib("127.0.0.1", 2121, "/sdcard", "evrelin", "wrong", "");
            stranger.login();
            Assert.False(stranger.logined);
        }
    }

    [Fact]
    public void CameraClashIsRenamedByTheRule_AnEarlierCopyIsNotCopiedAgain_ThePhonesCopiesAreCleared()
    {
        using (Phone phone = _Fixture.StartPhone("Rulephone", "wifi"))
        {
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", "IMG_20200102_030405.jpg"), "new shot");
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", "IMG_20200103_030405.jpg"), "kept shot");
            AndroidFixture.Write(phone.Sdcard("DCIM", "Camera", ".thumbnails", "IMG_1.jpg"), "thumb");
            DateTime kept = new DateTime(2020, 1, 3, 3, 4, 5, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(phone.Sdcard("DCIM", "Camera", "IMG_20200103_030405.jpg"), kept);
            AndroidProfile profile = _Fixture.AddOverWiFi(phone);
            profile.ProfileUI.SyncItems = ProfileInfo.SyncItemType.None;
            profile.ProfileUI.BackupItems = ProfileInfo.BackupItemType.Camera;
            profile.ProfileUI.BackupDefaultAction = ProfileInfo.ConflictAction.RenameDestination;
            profile.ProfileUI.ClearCameraFiles = true;
            string backup = profile.ProfileUI.BackupFolderPairs[0].DestinationPath = Path.Combine(_Fixture.Root, "rule-camera");
            AndroidFixture.Write(Path.Combine(backup, "2020-01-02", "IMG_20200102_030405.jpg"), "old shot");
            AndroidFixture.Write(Path.Combine(backup, "2020-01-03", "IMG_20200103_030405-1.jpg"), "kept shot");
            File.SetLastWriteTimeUtc(Path.Combine(backup, "2020-01-03", "IMG_20200103_030405-1.jpg"), kept);
            AndroidFixture.Write(Path.Combine(backup, "2020-01-03", "IMG_20200103_030405.jpg"), "another");

            Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
            Assert.Equal("old shot", File.ReadAllText(Path.Combine(backup, "2020-01-02", "IMG_20200102_030405.jpg")));
            Assert.Equal("new shot", File.ReadAllText(Path.Combine(backup, "2020-01-02", "IMG_20200102_030405-1.jpg")));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(backup, "2020-01-03")).Length);
            Assert.DoesNotContain(phone.Lines, l => l.Contains("RETR") && l.Contains("IMG_20200103"));
            Assert.Contains(phone.Lines, l => l.StartsWith("FTP: DELELIST deleteFileList-"));
            Assert.Equal(new[] { "IMG_1.jpg" }, Directory.GetFiles(phone.Sdcard("DCIM"), "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray());
        }
    }

    [Fact]
    public void InitStepsAskForTheRequestedItemsOnly_InOrder()
    {
        using (Phone phone = _Fixture.StartPhone("Stepphone", "wifi"))
        {
            AndroidProfile profile = _Fixture.AddOverWiFi(phone);
            profile.ProfileUI.SyncItems = ProfileInfo.SyncItemType.Calendar;
            profile.ProfileUI.BackupItems = ProfileInfo.BackupItemType.Camera;
            profile.ProfileUI.BackupFolderPairs[0].DestinationPath = Path.Combine(_Fixture.Root, "step-camera");

            Assert.Equal("DONE 0x0000", _Fixture.Sync(profile));
            Assert.Equal(new[] { "WiFi: INITSYNC 2", "WiFi: INITSYNC 16", "WiFi: INITSYNC 255" }, phone.Lines.Where(l => l.StartsWith("WiFi: INITSYNC")).ToArray());
        }
    }

    [Fact]
    public void BusyPhoneStopsTheSync_PhoneThatForgotThePCLosesItsProfile()
    {
        AndroidProfile profile;
        Phone phone = _Fixture.StartPhone("Busyphone", "wifi");
        using (phone)
        {
            profile = _Fixture.AddOverWiFi(phone);
            phone.Type("busy");
            phone.WaitForLine("Busy");
            Assert.Equal("DONE 0x6000", _Fixture.Sync(profile));
        }
        // The phone forgets the PCs it was paired with.
        string record = Path.Combine(phone.Store, "android.txt");
        File.WriteAllLines(record, File.ReadAllLines(record).Take(1));
        using (Phone forgetful = new Phone(phone.Store, phone.Name, new[] { "wifi" }))
        {
            AndroidFixture.WaitFor(() => profile.IsConnected() && profile.AddpPeer != null);
            // The profile's deletion, on a worker of its own, may cancel the sync before the
            // unpaired code is reported.
            Assert.Contains(_Fixture.Sync(profile), new[] { "DONE 0x2002", "CANCELLED 0x000E" });
            AndroidFixture.WaitFor(() => !_Fixture.Profiles.GetProfiles().Cast<object>().Contains(profile));
        }
    }

    [Fact]
    public void AnFtpServersGreetingOverSeveralLinesIsReadOnce_AndTheLoginGoesOn()
    {
        TcpListener listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        Task server = Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            {
                Stream stream = client.GetStream();
                byte[] greeting = Encoding.ASCII.GetBytes("220-Welcome\r\n220 Ready\r\n");
                stream.Write(greeting, 0, greeting.Length);
                for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT"); )
                {
                    string answer = line.StartsWith("USER") ? "331 Password please" : line.StartsWith("PASS") ? "230 Logged in" : line.StartsWith("CWD") ? "250 Done" : "200 OK";
                    byte[] bytes = Encoding.ASCII.GetBytes(answer + "\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        });
        FTPLib ftp = new FTPLib("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port, "/sdcard", "evrelin", "evrelin", "");
        ftp.login();
        Assert.True(ftp.logined);
        ftp.close();
        listener.Stop();
    }
}
