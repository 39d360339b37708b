using System;
using System.Collections.Generic;
using System.IO;
using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using PimSync;
using Xunit;

namespace Google.Tests
{
    public class PimSyncTests : IDisposable
    {
        private readonly GoogleStoreFixture m_store = new GoogleStoreFixture();

        public void Dispose()
        {
            m_store.Dispose();
        }

        [Fact]
        public void SignInRefusesAnyOtherPasswordAndAcceptsTheListedAccount()
        {
            Assert.Equal(1, new CGooglePimSync(GoogleStoreFixture.User, "wrong", 0).nLoginReturnCode);
            Assert.Equal(1, new CGooglePimSync("nobody@gmail.com", GoogleStoreFixture.Password, 1).nLoginReturnCode);
            CGooglePimSync sync = new CGooglePimSync(GoogleStoreFixture.User, GoogleStoreFixture.Password, 0);
            Assert.Equal(0, sync.nLoginReturnCode);
            Assert.False(String.IsNullOrEmpty(sync.strToken));
        }

        [Fact]
        public void WithoutAConnectionSignInReportsTheNetworkAndQueriesARequestFailure()
        {
            CGooglePimSync calendar = new CGooglePimSync(GoogleStoreFixture.User, GoogleStoreFixture.Password, 1);
            Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", null);
            Assert.Equal(3, new CGooglePimSync(GoogleStoreFixture.User, GoogleStoreFixture.Password, 0).nLoginReturnCode);
            string message = String.Empty;
            int code = 0;
            Assert.Null(calendar.GetCalendars(ref message, ref code));
            Assert.Equal(2, code);
            Environment.SetEnvironmentVariable("EVRELIN_GOOGLE_STORE", m_store.Root);
        }

        [Fact]
        public void ContactsAreInsertedFoundChangedGivenAPhotoAndDeleted()
        {
            CGooglePimSync sync = new CGooglePimSync(GoogleStoreFixture.User, GoogleStoreFixture.Password, 0);
            string message = String.Empty;
            int code = 0;
            ContactEntry contact = new ContactEntry();
            contact.Name = new Name("Ann Lee");
            contact.Emails.Add(new EMail("ann@example.com", ContactsRelationships.IsHome));
            ContactEntry inserted = sync.InsertContact(contact, ref message, ref code);
            Assert.Equal(0, code);

            ContactsQuery query = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
            List<CGoogleContact> all = sync.GetAllContacts(query, ref message, ref code);
            Assert.Single(all);
            Assert.Equal("ann@example.com", all[0].m_ContactEntry.Emails[0].Address);
            Assert.Equal(String.Empty, all[0].m_strPhotoPath);

            inserted.Name.FullName = "Ann Lee-Smith";
            sync.UpdateContact(inserted, ref message, ref code);
            string photo = Path.Combine(m_store.Root, "ann.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            sync.UpdateContactPhoto(photo, new Uri(inserted.EditUri.Content), ref message, ref code);
            Assert.Equal(0, code);
            all = sync.GetAllContacts(new ContactsQuery(ContactsQuery.CreateContactsUri("default")), ref message, ref code);
            Assert.Equal("Ann Lee-Smith", all[0].m_ContactEntry.Name.FullName);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(all[0].m_strPhotoPath));

            sync.DeleteContact(inserted.EditUri.Content, all[0].m_ContactEntry.Etag, ref message, ref code);
            Assert.Equal(0, code);
            Assert.Null(sync.GetContact(inserted.SelfUri.Content, ref message, ref code));
            Assert.Equal(14, code);
        }

        [Fact]
        public void EventsOfTheAccountsCalendarRunInBatchesAndAStaleDeleteIsRefused()
        {
            CGooglePimSync sync = new CGooglePimSync(GoogleStoreFixture.User, GoogleStoreFixture.Password, 1);
            string message = String.Empty;
            int code = 0;
            CalendarFeed calendars = sync.GetCalendars(ref message, ref code);
            Assert.Single(calendars.Entries);
            string calendarUri = calendars.Entries[0].SelfUri.Content;

            EventEntry meeting = new EventEntry();
            meeting.Title.Text = "Meeting";
            meeting.Times.Add(new When(new DateTime(2024, 5, 6, 9, 0, 0), new DateTime(2024, 5, 6, 10, 0, 0)));
            EventEntry inserted = sync.InsertCalendarEvent(calendarUri, meeting, ref message, ref code);
            Assert.Equal(0, code);
            string readEtag = inserted.Etag;

            EventQuery query = new EventQuery(sync.GetCalendarUriToQueryEvents(calendarUri));
            Assert.Single(sync.GetAllCalendarEventsInCalendar(query, ref message, ref code));

            CGoogleCalEvent update = new CGoogleCalEvent();
            update.m_EventEntry.Title.Text = "Meeting moved";
            update.m_EventEntry.Times.Add(new When(new DateTime(2024, 5, 7, 9, 0, 0), new DateTime(2024, 5, 7, 10, 0, 0)));
            update.m_EventEntry.SelfUri = new AtomUri(inserted.SelfUri.Content);
            update.m_EventEntry.Etag = "*";
            update.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_UPDATE_ENTRY;
            CGoogleCalEvent missing = new CGoogleCalEvent();
            missing.m_EventEntry.SelfUri = new AtomUri(inserted.SelfUri.Content + "_20240513T090000Z");
            missing.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_INSERT_CANCEL;
            List<CGoogleCalEvent> results = sync.CalEventsBatch(new List<CGoogleCalEvent> { update, missing }, ref message, ref code);
            Assert.Equal(0, code);
            Assert.Equal(0, results[0].m_nReturnCode);
            Assert.Equal(14, results[1].m_nReturnCode);

            sync.DeleteCalendarEvent(inserted.SelfUri.Content, readEtag, ref message, ref code);
            Assert.Equal(2, code);
            code = 0;
            EventEntry stored = sync.GetCalendarEvent(inserted.SelfUri.Content, ref message, ref code);
            Assert.Equal("Meeting moved", stored.Title.Text);
            sync.DeleteCalendarEvent(inserted.SelfUri.Content, stored.Etag, ref message, ref code);
            Assert.Equal(0, code);
            Assert.Empty(sync.GetAllCalendarEventsInCalendar(new EventQuery(sync.GetCalendarUriToQueryEvents(calendarUri)), ref message, ref code));
        }
    }
}
