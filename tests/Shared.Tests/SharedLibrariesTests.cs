using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using UIControls;
using Utilities;
using Xunit;

public class SharedLibrariesTests
{
    [Fact]
    public void WriteXML_RecordsTheHistoryEntryThatTheLogWindowReads()
    {
        string appData = Path.Combine(Path.GetTempPath(), "evrelin-log-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("LOCALAPPDATA", appData);
        Environment.SetEnvironmentVariable("APPDATA", appData);
        Guid guid = Guid.NewGuid();
        DateTime when = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);

        Log.WriteXML("Phone", when, Status.FAILED, 0x4006, guid);
        Log.WriteXML("Drive", when, Status.USBDrive_USBDriveProfileManager_Done, 14, Guid.NewGuid());
        Log.WriteXML("Drive", when, Status.USBDrive_USBDriveProfileManager_Done, 12290, Guid.NewGuid());
        Log.WriteXML("Google", when, Status.OK, 0, Guid.NewGuid());

        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(appData, "Alririo", "EvreLin", "Log", "LogWindow", "EvreLinLogWindow.xml"));
        XmlNodeList sections = doc.DocumentElement.SelectNodes("section");
        Assert.Equal(4, sections.Count);
        XmlNode first = sections[0];
        Assert.Equal(guid.ToString(), first.Attributes["name"].Value);
        Assert.Equal("Phone", first.SelectSingleNode("entry[@name='ProfileName']").InnerText);
        Assert.Equal(when, DateTime.FromFileTimeUtc(long.Parse(first.SelectSingleNode("entry[@name='SyncTime']").InnerText)));
        Assert.Equal("0x4006", first.SelectSingleNode("entry[@name='ErrorCode']").InnerText);
        // The log window tells the outcome by these names.
        Assert.Equal(new[] { "Failed", "Cancelled", "Failed", "Completed" },
            new[] { 0, 1, 2, 3 }.Select(i => sections[i].SelectSingleNode("entry[@name='Status']").InnerText));
        Assert.Equal("System Time setting of your computer is incorrect.", ErrorCodes.ResourceManager.GetObject("Error_0x4006"));
    }

    [Fact]
    public void SwitchDPI_PicksTheResourceNameOfTheScreensDpi()
    {
        Assert.Equal("logo.png", DPIUtilities.SwitchDPI("logo.png"));
        Assert.Equal(96, DPIUtilities.DPIX);
        FieldInfo dpi = typeof(DPIUtilities).GetField("_dpiX", BindingFlags.NonPublic | BindingFlags.Static);
        try
        {
            dpi.SetValue(null, 120);
            Assert.Equal("DPI120_logo.png", DPIUtilities.SwitchDPI("logo.png"));
            Assert.Equal(150, DPIUtilities.ScaleX(120));
            dpi.SetValue(null, 168);
            Assert.Equal("DPI144_logo.png", DPIUtilities.SwitchDPI("logo.png"));
        }
        finally
        {
            dpi.SetValue(null, 96);
        }
    }

    [Fact]
    public void ErrorDialog_ShowsTheMessageAndTheIconAskedFor()
    {
        foreach (ErrorIcon icon in new[] { ErrorIcon.QUESTION, ErrorIcon.WARNING, ErrorIcon.INFO, ErrorIcon.OK, ErrorIcon.Error })
        {
            using (ErrorDialog dialog = ErrorDialog.GetErrorDialog("Disk full", "EvreLin", icon, null))
            {
                dialog.Show();
                Application.DoEvents();
                PictureBox picture = dialog.Controls.OfType<PictureBox>().Single();
                Assert.NotNull(picture.Image);
                Assert.Equal("Disk full", dialog.Controls.OfType<Label>().Single().Text);
                Assert.Equal("EvreLin", dialog.Text);
                dialog.Close();
            }
        }
    }

    [Fact]
    public void FolderBrowser_ReturnsTheFolderChosen()
    {
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evrelin-browse-" + Guid.NewGuid().ToString("N"), "Photos")).FullName;
        using (FolderBrowser browser = new FolderBrowser(folder))
        {
            Assert.Equal("", browser.SelectedPath);
            browser.Shown += (s, e) => browser.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            browser.ShowDialog();
            Assert.Equal(folder, browser.SelectedPath);
        }
    }
}
