using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Calendar;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Microsoft.WindowsMobile.PocketOutlook;
using PimSync;
using Xunit;

namespace DevicePrograms.Tests
{
    public class GooglePimSyncTests : IDisposable
    {
        private readonly DevicePhone m_phone = new DevicePhone();

        public void Dispose()
        {
            m_phone.Dispose();
        }

        private CGooglePimSync Google(int type)
        {
            return new CGooglePimSync(m_phone.Account, DevicePhone.Password, type);
        }

        private ContactEntry AddGoogleContact(string name, string address)
        {
            string message = "";
            int code = 0;
            ContactEntry contact = new ContactEntry();
            contact.Name = new Name(name);
            contact.Emails.Add(new EMail(address, ContactsRelationships.IsHome));
            return Google(0).InsertContact(contact, ref message, ref code);
        }

        [Fact]
        public void AContactAndAnEventMoveEachWayAndEachPassIsReported()
        {
            string message = "";
            int code = 0;
            AddGoogleContact("Ann Lee", "ann@example.com");
            CGooglePimSync calendar = Google(1);
            string calendarUri = calendar.GetCalendars(ref message, ref code).Entries[0].SelfUri.Content;
            EventEntry dentist = new EventEntry();
            dentist.Title.Text = "Dentist";
            dentist.Times.Add(new When(new DateTime(2030, 5, 6, 9, 0, 0), new DateTime(2030, 5, 6, 10, 0, 0)));
            calendar.InsertCalendarEvent(calendarUri, dentist, ref message, ref code);
            OutlookSession phone = new OutlookSession();
            phone.Contacts.Items.Add(new Contact { FirstName = "Bob", LastName = "Phone", Email1Address = "bob@example.com" });
            phone.Appointments.Items.Add(new Appointment { Subject = "Lunch", Start = new DateTime(2030, 5, 7, 12, 0, 0), End = new DateTime(2030, 5, 7, 13, 0, 0) });
            Assert.Equal(0, code);

            DevicePhone.Run("googlepimsync", m_phone.AddPartnership(p => { }));

            List<CGoogleContact> contacts = Google(0).GetAllContacts(new ContactsQuery(ContactsQuery.CreateContactsUri("default")), ref message, ref code);
            Assert.Contains("bob@example.com", contacts.Select(c => c.m_ContactEntry.Emails[0].Address));
            List<EventEntry> events = calendar.GetAllCalendarEventsInCalendar(new EventQuery(calendar.GetCalendarUriToQueryEvents(calendarUri)), ref message, ref code);
            Assert.Equal(new[] { "Dentist", "Lunch" }, events.Select(e => e.Title.Text).OrderBy(t => t));
            Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, phone.Contacts.Items.Cast<Contact>().Select(c => c.Email1Address).OrderBy(e => e));
            Assert.Contains(phone.Appointments.Items.Cast<Appointment>(), a => a.Subject == "Dentist" && a.Start == new DateTime(2030, 5, 6, 9, 0, 0));
            string[] reports = m_phone.TakeReports();
            Assert.Equal(new[] { "-1:0:0", "0:0:0" }, reports.Take(2));
            Assert.Contains("0:2:0", reports);
            Assert.Equal("1:2:0", reports.Last());
            Assert.Equal("0", m_phone.Setting("LastSyncResult"));
        }

        [Fact]
        public void AContactDeletedOnGoogleLeavesThePhone_AndOneDeletedOnThePhoneIsSentOnce()
        {
            string message = "";
            int code = 0;
            ContactEntry ann = AddGoogleContact("Ann Lee", "ann@example.com");
            OutlookSession phone = new OutlookSession();
            phone.Contacts.Items.Add(new Contact { FirstName = "Bob", LastName = "Phone", Email1Address = "bob@example.com" });
            string guid = m_phone.AddPartnership(p => { });
            DevicePhone.Run("googlepimsync", guid);
            Assert.Equal(2, phone.Contacts.Items.Count);

            Google(0).DeleteContact(ann.EditUri.Content, ann.Etag, ref message, ref code);
            phone.Contacts.Items.Cast<Contact>().Single(c => c.FirstName == "Bob").Delete();
            m_phone.TakeReports();
            DevicePhone.Run("googlepimsync", guid);
            Assert.Equal(0, phone.Contacts.Items.Count);
            Assert.Empty(Google(0).GetAllContacts(new ContactsQuery(ContactsQuery.CreateContactsUri("default")), ref message, ref code));
            Assert.Contains("0:1:2", m_phone.TakeReports());

            DevicePhone.Run("googlepimsync", guid);
            Assert.DoesNotContain(m_phone.TakeReports(), r => r.StartsWith("0:1:"));
        }

        [Fact]
        public void WithoutAGuidItStopsAndARefusedOrAbsentAccountFinishesBothPassesWithTheSignInError()
        {
            Assert.Throws<IndexOutOfRangeException>(() => DevicePhone.Run("googlepimsync"));

            string guid = m_phone.AddPartnership(p => { });
            m_phone.ChangeGooglePassword();
            DevicePhone.Run("googlepimsync", guid);
            Assert.Equal(new[] { "-1:0:0", "0:2:1", "1:2:1" }, m_phone.TakeReports());
            Assert.Equal("1", m_phone.Setting("LastSyncResult"));

            DevicePhone.Run("googlepimsync", System.Guid.NewGuid().ToString());
            Assert.Equal(new[] { "-1:0:0", "0:2:1", "1:2:1" }, m_phone.TakeReports());
        }
    }
}
