using System;
using Google.GData.Calendar;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Microsoft.WindowsMobile.PocketOutlook;
using PimSync;
using Xunit;

namespace Google.Tests
{
    public class PimConverterTests
    {
        [Fact]
        public void AContactGoesToGoogleAndBackWithItsFields()
        {
            Contact phone = new Contact();
            phone.FirstName = "Ann";
            phone.LastName = "Lee";
            phone.Email1Address = "ann@home.example";
            phone.Email2Address = "ann@work.example";
            phone.MobileTelephoneNumber = "0911";
            phone.BusinessFaxNumber = "0222";
            phone.CompanyName = "Acme";
            phone.HomeAddressCity = "Taipei";
            phone.Birthday = new DateTime(1980, 2, 3);
            phone.Spouse = "Bo";
            string message = String.Empty;
            int code = 0;

            ContactEntry entry = new ContactEntry();
            entry.IMs.Add(new IMAddress("ann@chat"));
            PimConverter.ContactToGContactEntry(phone, ref entry, ref message, ref code);
            Assert.Equal(0, code);
            Assert.Equal("Ann Lee", entry.Name.FullName);
            Assert.Equal(ContactsRelationships.IsWork, entry.Emails[1].Rel);
            Assert.Equal(ContactsRelationships.IsWorkFax, entry.Phonenumbers.Find(p => p.Value == "0222").Rel);
            Assert.Equal("1980-02-03", entry.Birthday);
            Assert.Single(entry.IMs);

            Contact back = new Contact();
            back.PagerNumber = "stale";
            PimConverter.GContactEntryToContact(entry, ref back, ref message, ref code);
            Assert.Equal(0, code);
            Assert.Equal("Ann", back.FirstName);
            Assert.Equal("Lee", back.LastName);
            Assert.Equal("ann@work.example", back.Email2Address);
            Assert.Equal("0911", back.MobileTelephoneNumber);
            Assert.Equal("0222", back.BusinessFaxNumber);
            Assert.Equal(String.Empty, back.PagerNumber);
            Assert.Equal("Acme", back.CompanyName);
            Assert.Equal("Taipei", back.HomeAddressCity);
            Assert.Equal(new DateTime(1980, 2, 3), back.Birthday);
            Assert.Equal("Bo", back.Spouse);
        }

        [Fact]
        public void ARecurringAppointmentGoesToGoogleAsARuleAndBack()
        {
            Appointment phone = new Appointment();
            phone.Subject = "Standup";
            phone.Start = new DateTime(2024, 5, 6, 9, 0, 0);
            phone.End = new DateTime(2024, 5, 6, 9, 15, 0);
            phone.ReminderSet = true;
            phone.ReminderMinutesBeforeStart = 10;
            phone.Sensitivity = Sensitivity.Private;
            phone.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
            phone.RecurrencePattern.DaysOfWeekMask = DaysOfWeek.Monday | DaysOfWeek.Wednesday;
            phone.RecurrencePattern.Interval = 2;
            phone.RecurrencePattern.NoEndDate = false;
            phone.RecurrencePattern.PatternEndDate = new DateTime(2024, 7, 1);
            string message = String.Empty;
            int code = 0;

            EventEntry entry = new EventEntry();
            PimConverter.AppointmentToGEventEntry(phone, ref entry, ref message, ref code);
            Assert.Equal(0, code);
            Assert.Empty(entry.Times);
            Assert.Contains("RRULE:FREQ=WEEKLY;BYDAY=MO,WE;INTERVAL=2;UNTIL=20240701", entry.Recurrence.Value);
            Assert.Equal(EventEntry.Visibility.PRIVATE.Value, entry.EventVisibility.Value);
            Assert.Equal(10, entry.Reminder.Minutes);

            Appointment back = new Appointment();
            PimConverter.GEventEntryToAppointment(entry, ref back, ref message, ref code);
            Assert.Equal(0, code);
            Assert.Equal(phone.Start, back.Start);
            Assert.Equal(phone.End, back.End);
            Assert.Equal(RecurrenceType.Weekly, back.RecurrencePattern.RecurrenceType);
            Assert.Equal(DaysOfWeek.Monday | DaysOfWeek.Wednesday, back.RecurrencePattern.DaysOfWeekMask);
            Assert.Equal(2, back.RecurrencePattern.Interval);
            Assert.Equal(new DateTime(2024, 7, 1), back.RecurrencePattern.PatternEndDate);
            Assert.Equal(Sensitivity.Private, back.Sensitivity);
            Assert.True(back.ReminderSet);
        }

        [Fact]
        public void AnEventOfOneDayComesToThePhoneAsASingleAllDayAppointment()
        {
            EventEntry entry = new EventEntry();
            entry.Title.Text = "Holiday";
            entry.Times.Add(new When(new DateTime(2024, 10, 10), new DateTime(2024, 10, 11), true));
            entry.EventTransparency = EventEntry.Transparency.TRANSPARENT;
            Appointment phone = new Appointment();
            phone.RecurrencePattern.RecurrenceType = RecurrenceType.Daily;
            string message = String.Empty;
            int code = 0;

            PimConverter.GEventEntryToAppointment(entry, ref phone, ref message, ref code);
            Assert.Equal(0, code);
            Assert.False(phone.IsRecurring);
            Assert.True(phone.AllDayEvent);
            Assert.Equal(new DateTime(2024, 10, 10), phone.Start);
            Assert.Equal(BusyStatus.Free, phone.BusyStatus);
            Assert.False(phone.ReminderSet);
        }
    }
}
