using System;
using System.Linq;
using BraraRo;
using Google.GData.Calendar;
using Google.GData.Extensions;
using Microsoft.Communications.Contacts;
using PimSync;
using SyncEngine;
using Xunit;
using ContactsRelationships = Google.GData.Extensions.ContactsRelationships;
using PhoneNumber = Microsoft.Communications.Contacts.PhoneNumber;
using Name = Microsoft.Communications.Contacts.Name;

/// <summary>The desktop engine's conversions between the PC's records and Google's, both ways.</summary>
public class ConverterTests
{
    [Fact]
    public void AContactGoesToGoogleAndBack_AndAnUnchangedOneIsNotDirty()
    {
        Contact pc = new Contact();
        pc.Names.Add(new Name("Ann Lee") { GivenName = "Ann", FamilyName = "Lee" });
        pc.PhoneNumbers.Add(new PhoneNumber("0911 000 111"), Labels.PhoneNumber.Cellular);
        pc.EmailAddresses.Add(new EmailAddress("ann@work.example"), Labels.Email.Business);
        BraraRo.ContactRecord local = new BraraRo.ContactRecord();
        Assert.True(ConvertWindowContact.WindowContact2ContactRecord(pc, ref local));

        CGoogleContact google = new CGoogleContact();
        bool dirty;
        Assert.True(ConvertGoogleContact.ContactRecord2CGoogleContact(local, ref google, out dirty));
        Assert.True(dirty);
        Assert.Equal("Ann Lee", google.m_ContactEntry.Name.FullName);
        Assert.Equal(ContactsRelationships.IsMobile, google.m_ContactEntry.Phonenumbers.Find(p => p.Value == "0911 000 111").Rel);
        Assert.Equal(ContactsRelationships.IsWork, google.m_ContactEntry.Emails.Find(e => e.Address == "ann@work.example").Rel);
        Assert.True(ConvertGoogleContact.ContactRecord2CGoogleContact(local, ref google, out dirty));
        Assert.False(dirty);

        BraraRo.ContactRecord back = new BraraRo.ContactRecord();
        Assert.True(ConvertGoogleContact.CGoogleContact2ContactRecord(google, ref back));
        Assert.Equal("Ann Lee", back.DefaultName.FormattedName);
        Assert.Contains("0911 000 111", back.PhoneNumbers.Values.SelectMany(l => l.Cast<PhoneNumber>()).Select(n => n.Number));
        Assert.Contains("ann@work.example", back.EmailAddresses.Values.SelectMany(l => l.Cast<EmailAddress>()).Select(e => e.Address));

        // A birthday that Google keeps without a year keeps it so both ways.
        google.m_ContactEntry.Birthday = "--05-17";
        back = new BraraRo.ContactRecord();
        Assert.True(ConvertGoogleContact.CGoogleContact2ContactRecord(google, ref back));
        Assert.Equal("--05-17", google.m_ContactEntry.Birthday);
        local.AddDate(new LabelProperty("wab:Birthday"), back.Dates[new LabelProperty("wab:Birthday")]);
        Assert.True(ConvertGoogleContact.ContactRecord2CGoogleContact(local, ref google, out dirty));
        Assert.Equal("--05-17", google.m_ContactEntry.Birthday);
    }

    [Fact]
    public void AnEventGoesToGoogleAndBack_AndAnUnchangedOneIsNotDirty()
    {
        CalendarRecord local = new CalendarRecord();
        local.Summary = "Review";
        local.Location = "Room 1";
        local.Description = "Quarterly";
        local.StartTimeUTC = new DateTime(2026, 3, 2, 10, 0, 0, DateTimeKind.Utc);
        local.EndTimeUTC = new DateTime(2026, 3, 2, 11, 30, 0, DateTimeKind.Utc);

        CalendarEntry calendar = new CalendarEntry();
        EventEntry google = new EventEntry();
        bool dirty;
        Assert.True(GoogleCalendarConverter.CalendarRecord2GoogleCalendar(local, ref calendar, ref google, out dirty));
        Assert.True(dirty);
        Assert.Equal("Review", google.Title.Text);
        Assert.Equal(local.StartTimeUTC, google.Times[0].StartTime.ToUniversalTime());
        Assert.True(GoogleCalendarConverter.CalendarRecord2GoogleCalendar(local, ref calendar, ref google, out dirty));
        Assert.False(dirty);

        CalendarRecord back = new CalendarRecord();
        Assert.True(GoogleCalendarConverter.GoogleCalendar2CalendarRecord(null, google, ref back));
        Assert.Equal("Review", back.Summary);
        Assert.Equal("Room 1", back.Location);
        Assert.Equal("Quarterly", back.Description);
        Assert.Equal(local.StartTimeUTC, back.StartTimeUTC);
        Assert.Equal(local.EndTimeUTC, back.EndTimeUTC);
        Assert.False(back.AllDayEvent);
    }

    [Fact]
    public void AWeeklyEventComesBackFromGoogleAsWeekly_AndARenamedCalendarIsDirty()
    {
        CalendarRecord local = new CalendarRecord { Summary = "Standup", IsRecurring = true, RecurrenceType = "WEEKLY", Interval = 1 };
        local.StartTimeUTC = new DateTime(2026, 3, 3, 1, 0, 0, DateTimeKind.Utc);
        local.EndTimeUTC = local.StartTimeUTC.AddMinutes(90);
        local.PatternStartDate = local.StartTimeUTC;
        local.DayOfWeekMask = (int)CalendarRecord.acDaysOfWeek.acTuesday;
        CalendarEntry calendar = new CalendarEntry();
        EventEntry google = new EventEntry();
        bool dirty;
        Assert.True(GoogleCalendarConverter.CalendarRecord2GoogleCalendar(local, ref calendar, ref google, out dirty));

        CalendarRecord back = new CalendarRecord();
        Assert.True(GoogleCalendarConverter.GoogleCalendar2CalendarRecord(null, google, ref back));
        Assert.True(back.IsRecurring);
        Assert.Equal("WEEKLY", back.RecurrenceType);
        Assert.Equal(local.EndTimeUTC, back.EndTimeUTC);

        CalendarRecord work = new CalendarRecord { OnlyCalName = true, CalName = "Work" };
        CalendarRecord renamed = new CalendarRecord { OnlyCalName = true, CalName = "Office" };
        Assert.True(GoogleCalendarConverter.IsDirty(work, renamed));
    }
}
