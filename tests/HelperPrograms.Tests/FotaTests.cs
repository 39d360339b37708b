using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using FOTA;
using Xunit;

public class FotaTests
{
    private static void WriteDevice(string folder, string imei, string model, string checkin)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "deviceInfo.xml"), "<DeviceInfo><IMEI>" + imei + "</IMEI>" + model
            + "<SKU>WW</SKU><FirmwareVersion>V1</FirmwareVersion><FotaServerURI>" + checkin + "</FotaServerURI></DeviceInfo>");
    }

    private static string FotaInfo(string folder, string node)
    {
        XmlDocument info = new XmlDocument();
        info.Load(Path.Combine(folder, "fotaInfo.xml"));
        return info.SelectSingleNode("/FotaInfo/" + node).InnerText;
    }

    [Fact]
    public void ChecksEveryDeviceFolderAndDownloadsOnlyNewerFirmware()
    {
        // The cache path is read once, maybe before the test starts: it is set here.
        string cache = Path.Combine(TestFolders.Fresh("fota"), "FOTA");
        FotaConstants.LocalUpdateCachePath = cache;
        using (LocalServer server = new LocalServer())
        {
            server.Files["/new"] = Encoding.UTF8.GetBytes("{\"checkin_interval\": \"7200\", \"new_firmware\": true, \"target_version\": \"V2\", \"image_size\": \"1\", \"url\": \""
                + server.Url + "/V2.zip\"}");
            server.Files["/current"] = Encoding.UTF8.GetBytes("{\"checkin_interval\": \"7200\", \"new_firmware\": false}");
            server.Files["/V2.zip"] = Encoding.UTF8.GetBytes("firmware V2");
            WriteDevice(Path.Combine(cache, "111111111111111"), "111111111111111", "<Model>Phone</Model>", server.Url + "/new");
            WriteDevice(Path.Combine(cache, "222222222222222"), "222222222222222", "<Model>Phone</Model>", server.Url + "/current");
            // No model: the device folder is skipped.
            WriteDevice(Path.Combine(cache, "333333333333333"), "333333333333333", "", server.Url + "/new");

            typeof(FotaDownloader).Assembly.GetType("FOTA.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            string updated = Path.Combine(cache, "111111111111111");
            Assert.Equal("0", FotaInfo(updated, "DownloadStatus"));
            Assert.Equal("V2", FotaInfo(updated, "NewFirmwareVersion"));
            Assert.Equal("firmware V2", File.ReadAllText(FotaInfo(updated, "NewFirmwareFilepath")));
            Assert.Equal(FDLib.SimpleCrypto.encryptIMEI("111111111111111") + ".zip", Path.GetFileName(FotaInfo(updated, "NewFirmwareFilepath").Replace('\\', '/')));
            string current = Path.Combine(cache, "222222222222222");
            Assert.Equal("4096", FotaInfo(current, "DownloadStatus"));
            Assert.Equal(2, Directory.GetFiles(current).Length);
            Assert.False(File.Exists(Path.Combine(cache, "333333333333333", "fotaInfo.xml")));
            Assert.Equal(1, server.Requests.FindAll(r => r.StartsWith("/V2.zip")).Count);
        }
    }

    [Fact]
    public void UnreachableCheckinServerRecordsANetworkErrorAndChecksAgainAtOnce()
    {
        string folder = Path.Combine(TestFolders.Fresh("fota-offline"), "444444444444444");
        WriteDevice(folder, "444444444444444", "<Model>Phone</Model>", "http://127.0.0.1:1/checkin");

        FotaDownloader downloader = FotaDownloader.CreateFotaDownloader(folder);
        Assert.False(downloader.NewFirmwareOnServer());
        downloader.SaveFotaInfo();

        Assert.Equal(((int)FotaConstants.DownloadStatus.NetworkError).ToString(), FotaInfo(folder, "DownloadStatus"));
        Assert.True(FotaDownloader.CreateFotaDownloader(folder).TimeToCheck());
    }
}
