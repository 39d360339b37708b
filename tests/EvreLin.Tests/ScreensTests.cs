using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvreLin;
using EXControls;
using Utilities;
using Xunit;

public class ScreensTests
{
    private static T Field<T>(object form, string name)
    {
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    [Fact]
    public void LogWindowListsWhatWriteXmlRecorded_AndItsDetailWindowListsTheItems()
    {
        string appData = Path.Combine(Path.GetTempPath(), "evrelin-log-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("LOCALAPPDATA", appData);
        Guid guid = Guid.NewGuid();
        Log.WriteXML("Phone", DateTime.Now, Status.Failed, 0x4006, guid);
        Log.WriteDetailXML(guid, "Contact: Ann", "Not copied");

        using (LogWindow window = new LogWindow())
        {
            EXListView list = Field<EXListView>(window, "lvLog");
            EXListViewItem row = (EXListViewItem)list.Items.Cast<ListViewItem>().Single();
            Assert.Equal(guid, row.Tag);
            Assert.Equal("Phone", row.SubItems[1].Text);
            // The description cell links to the detail, since its file exists.
            Control description = ((EXControlListViewSubItem)row.SubItems[3]).MyControl;
            Assert.Contains(description.Controls[0].Controls.OfType<LinkLabel>(), link => link.Text == StringTable.EvreLin_LogWindow_More);
        }
        string detail = Path.Combine(appData, "Alririo", "EvreLin", "Log", "LogWindow", guid + ".xml");
        using (LogDetailWindow window = new LogDetailWindow("Phone", detail))
        {
            ListViewItem item = Field<ListView>(window, "lvLog").Items.Cast<ListViewItem>().Single();
            Assert.Equal("Contact: Ann", item.Text);
            Assert.Equal("Not copied", item.SubItems[1].Text);
        }
    }

    [Fact]
    public void AboutBoxShowsTheProgramsNameAndVersion()
    {
        EvreLinAboutBox box = EvreLinAboutBox.GetInstance();
        Assert.Equal("EvreLin", Field<Label>(box, "labelProductName").Text);
        Assert.Equal(string.Format(StringTable.EvreLin_EvreLinAboutBox_Version, "1.0.0.0", "Copyright © Alririo"), Field<Label>(box, "labelVersion").Text);
    }
}
