using System;
using System.IO;
using System.Linq;
using DevExpress.XtraScheduler;
using Google;
using Microsoft.Communications.Contacts;
using Plugin;
using Xunit;

[Collection("Plugin")]
public class SyncTests
{
    private readonly PluginFixture _Fixture;

    public SyncTests(PluginFixture fixture)
    {
        _Fixture = fixture;
    }

    private static Contact AddContact(string given, string family, string mobile)
    {
        Contact contact = new Contact();
        contact.Names.Add(new Name(given + " " + family) { GivenName = given, FamilyName = family });
        contact.PhoneNumbers.Add(new PhoneNumber(mobile), Labels.PhoneNumber.Cellular);
        ContactManager manager = new ContactManager();
        manager.AddContactByRef(ref contact);
        return contact;
    }

    private static Appointment AddAppointment(AlririoPIM.CalendarAccess.AlririoPIMCalendarAccess calendar, string subject, int day)
    {
        Appointment appointment = calendar.AppointmentNew(false);
        appointment.Subject = subject;
        appointment.Start = new DateTime(2026, 3, day, 10, 0, 0);
        appointment.Duration = TimeSpan.FromHours(1);
        calendar.AppointmentSave(appointment);
        return appointment;
    }

    private static string[] GoogleEventTitles()
    {
        Google.GData.Calendar.CalendarService service = new Google.GData.Calendar.CalendarService("Tests");
        service.setUserCredentials(PluginFixture.User, PluginFixture.Password);
        return service.Query(new Google.GData.Calendar.EventQuery("http://www.google.com/calendar/feeds/default/private/full"))
            .Entries.Select(e => e.Title.Text).ToArray();
    }

    private string[] GoogleFiles(string pattern)
    {
        return Directory.GetFiles(_Fixture.GoogleStore, pattern, SearchOption.AllDirectories);
    }

    [Fact]
    public void ASyncSendsContactsEventsAndPhotosToGoogle_AndTheSecondOnlyTheChanges()
    {
        GoogleProfile profile = _Fixture.AddProfile();
        AddContact("Ann", "Lee", "0911 000 111");
        Contact bob = AddContact("Bob", "Wu", "0922 000 222");
        AlririoPIM.CalendarAccess.AlririoPIMCalendarAccess calendar = new AlririoPIM.CalendarAccess.AlririoPIMCalendarAccess();
        Appointment review = calendar.AppointmentNew(false);
        review.Subject = "Review";
        review.Start = new DateTime(2026, 3, 2, 10, 0, 0);
        review.Duration = TimeSpan.FromHours(1);
        calendar.AppointmentSave(review);
        string photos = Path.Combine(_Fixture.Root, "Pictures");
        Directory.CreateDirectory(Path.Combine(photos, "Trip"));
        File.WriteAllBytes(Path.Combine(photos, "Trip", "beach.jpg"), new byte[] { 0xFF, 0xD8, 1, 2 });
        // The engine brings the account's videos to the video folder.
        string videos = Path.Combine(_Fixture.Root, "Videos");
        string clip = Path.Combine(_Fixture.Root, "clip.mp4");
        File.WriteAllBytes(clip, new byte[] { 0, 0, 0, 0x18, 0x66, 0x74 });
        YoutubeSyncApp.YoutubeAPI youtube = new YoutubeSyncApp.YoutubeAPI();
        string token, videoId;
        youtube.Connect(PluginFixture.User, PluginFixture.Password, out token);
        youtube.UploadVideo("Holiday", "", false, clip, out videoId);

        _Fixture.OnUI(() =>
        {
            GoogleProfileConfigurationPanel panel = (GoogleProfileConfigurationPanel)profile.GetConfigurationUI();
            panel.SyncContacts = true;
            panel.SyncCalendar = true;
            panel.SyncPicasa = true;
            panel.PhotoPath = photos;
            panel.SyncYoutube = true;
            panel.VideoPath = videos;
            return panel.Save();
        });
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile, null));
        Assert.Equal(2, GoogleFiles("*.entry").Count(f => f.Contains("contacts")));
        Assert.Single(GoogleFiles("*.entry").Where(f => f.Contains("private")));
        Assert.Single(GoogleFiles("*.media").Where(f => f.Contains("photo")));
        Assert.Equal(File.ReadAllBytes(clip), File.ReadAllBytes(Path.Combine(videos, "Holiday.mp4")));

        // Only the changed contact is written again.
        string[] contacts = GoogleFiles("*.entry").Where(f => f.Contains("contacts")).ToArray();
        DateTime[] written = contacts.Select(File.GetLastWriteTimeUtc).ToArray();
        System.Threading.Thread.Sleep(1100);
        bob.PhoneNumbers[0] = new PhoneNumber("0922 999 999");
        bob.CommitChanges();
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile, null));
        Assert.Equal(1, contacts.Where((f, i) => File.GetLastWriteTimeUtc(f) != written[i]).Count());
    }

    [Fact]
    public void ACalendarItemChangedOrDeletedHereIsChangedOrDeletedOnGoogle()
    {
        GoogleProfile profile = _Fixture.AddProfile();
        AlririoPIM.CalendarAccess.AlririoPIMCalendarAccess calendar = new AlririoPIM.CalendarAccess.AlririoPIMCalendarAccess();
        Appointment dentist = AddAppointment(calendar, "Dentist", 3);
        Appointment checkup = AddAppointment(calendar, "Checkup", 4);
        _Fixture.OnUI(() =>
        {
            GoogleProfileConfigurationPanel panel = (GoogleProfileConfigurationPanel)profile.GetConfigurationUI();
            panel.SyncCalendar = true;
            return panel.Save();
        });
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile, null));
        Assert.Single(GoogleEventTitles(), "Dentist");
        Assert.Single(GoogleEventTitles(), "Checkup");

        dentist.Subject = "Dentist moved";
        calendar.AppointmentSave(dentist);
        calendar.AppointmentDelete(checkup);
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile, null));
        string[] titles = GoogleEventTitles();
        Assert.Single(titles, "Dentist moved");
        Assert.DoesNotContain("Dentist", titles);
        Assert.DoesNotContain("Checkup", titles);

        // The changed event goes too, which leaves the calendars as they were.
        calendar.AppointmentDelete(dentist);
        Assert.Equal("DONE 0x0000", _Fixture.Sync(profile, null));
        Assert.DoesNotContain("Dentist moved", GoogleEventTitles());
    }
}
