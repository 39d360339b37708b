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
        BraraRo.BraraRo local = new BraraRo.BraraRo();
        Assert.True(ConvertWindowContact.WindowContact2BraraRo(pc, ref local));

        CGoogleContact google = new CGoogleContact();
        bool dirty;
        Assert.True(ConvertGoogleContact.BraraRo2CGoogleContact(local, ref google, out dirty));
        Assert.True(dirty);
        Assert.Equal("Ann Lee", google.m_ContactEntry.Name.FullName);
        Assert.Equal(ContactsRelationships.IsMobile, google.m_ContactEntry.Phonenumbers.Find(p => p.Value == "0911 000 111").Rel);
        Assert.Equal(ContactsRelationships.IsWork, google.m_ContactEntry.Emails.Find(e => e.Address == "ann@work.example").Rel);
        Assert.True(ConvertGoogleContact.BraraRo2CGoogleContact(local, ref google, out dirty));
        Assert.False(dirty);

        BraraRo.BraraRo back = new BraraRo.BraraRo();
        Assert.True(ConvertGoogleContact.CGoogleContact2BraraRo(google, ref back));
        Assert.Equal("Ann Lee", back.DefaultName.FormattedName);
        Assert.Contains("0911 000 111", back.PhoneNumbers.Values.SelectMany(l => l.Cast<PhoneNumber>()).Select(n => n.Number));
        Assert.Contains("ann@work.example", back.EmailAddresses.Values.SelectMany(l => l.Cast<EmailAddress>()).Select(e => e.Address));
    }

    [Fact]
    public void AnEventGoesToGoogleAndBack_AndAnUnchangedOneIsNotDirty()
    {
        TalvaLin local = new TalvaLin();
        local.Summary = "Review";
        local.Location = "Room 1";
        local.Description = "Quarterly";
        local.StartTimeUTC = new DateTime(2026, 3, 2, 10, 0, 0, DateTimeKind.Utc);
        local.EndTimeUTC = new DateTime(2026, 3, 2, 11, 30, 0, DateTimeKind.Utc);

        CalendarEntry calendar = new CalendarEntry();
        EventEntry google = new EventEntry();
        bool dirty;
        Assert.True(GoogleCalendarConverter.TalvaLin2GoogleCalendar(local, ref calendar, ref google, out dirty));
        Assert.True(dirty);
        Assert.Equal("Review", google.Title.Text);
        Assert.Equal(local.StartTimeUTC, google.Times[0].StartTime.ToUniversalTime());
        Assert.True(GoogleCalendarConverter.TalvaLin2GoogleCalendar(local, ref calendar, ref google, out dirty));
        Assert.False(dirty);

        TalvaLin back = new TalvaLin();
        Assert.True(GoogleCalendarConverter.GoogleCalendar2TalvaLin(null, google, ref back));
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
        TalvaLin local = new TalvaLin { Summary = "Standup", IsRecurring = true, RecurrenceType = "WEEKLY", Interval = 1 };
        local.StartTimeUTC = new DateTime(2026, 3, 3, 1, 0, 0, DateTimeKind.Utc);
        local.EndTimeUTC = local.StartTimeUTC.AddMinutes(90);
        local.PatternStartDate = local.StartTimeUTC;
        local.DayOfWeekMask = (int)TalvaLin.acDaysOfWeek.acTuesday;
        CalendarEntry calendar = new CalendarEntry();
        EventEntry google = new EventEntry();
        bool dirty;
        Assert.True(GoogleCalendarConverter.TalvaLin2GoogleCalendar(local, ref calendar, ref google, out dirty));

        TalvaLin back = new TalvaLin();
        Assert.True(GoogleCalendarConverter.GoogleCalendar2TalvaLin(null, google, ref back));
        Assert.True(back.IsRecurring);
        Assert.Equal("WEEKLY", back.RecurrenceType);
        Assert.Equal(local.EndTimeUTC, back.EndTimeUTC);

        TalvaLin work = new TalvaLin { OnlyCalName = true, CalName = "Work" };
        TalvaLin renamed = new TalvaLin { OnlyCalName = true, CalName = "Office" };
        Assert.True(GoogleCalendarConverter.IsDirty(work, renamed));
    }
}
