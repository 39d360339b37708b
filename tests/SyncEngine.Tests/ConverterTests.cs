using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BraraRo;
using Microsoft.Communications.Contacts;
using SyncEngine;
using Xunit;
using Contact = BraraRo.ContactRecord;

public class ConverterTests
{
    private static Contact Ann()
    {
        Contact contact = new Contact();
        contact.DefaultName = new NameBuilder("Ann Lee") { GivenName = "Ann", FamilyName = "Lee", Prefix = "Dr." }.ToName();
        contact.AddPhoneNumber(new LabelProperty("Cellular"), new PhoneNumber("0911 000 111"));
        contact.AddPhoneNumber(new LabelProperty("Business", "Voice"), new PhoneNumber("02 2700 1234"));
        contact.AddPhoneNumber(new LabelProperty("Personal", "Fax"), new PhoneNumber("02 2700 9999"));
        contact.AddPhoneNumber(new LabelProperty("TTY"), new PhoneNumber("02 2700 0000"));
        contact.AddEmailAddress(new LabelProperty("Business"), new EmailAddress("ann@example.com", "SMTP"));
        contact.AddPhysicalAddress(new LabelProperty("Personal"), new PhysicalAddressBuilder { Street = "1 Main St; Apt 2", City = "Taipei", ZipCode = "100", Country = "Taiwan" }.ToPhysicalAddress());
        contact.AddPhysicalAddress(new LabelProperty("Business"), new PhysicalAddressBuilder { Street = "9 Work Rd", City = "Hsinchu", State = "HC" }.ToPhysicalAddress());
        contact.AddNotes(null, "Met at the fair\nsecond line, ünïcode");
        contact.AddDate(new LabelProperty("wab:Birthday"), new DateTime(1990, 5, 17));
        return contact;
    }

    private static string[] Numbers(Contact contact, params string[] labels)
    {
        ArrayList list;
        return contact.PhoneNumbers.TryGetValue(new LabelProperty(labels), out list) ? list.Cast<PhoneNumber>().Select(p => p.Number).ToArray() : new string[0];
    }

    [Fact]
    public void AContactWithSeveralPhonesAndAddressesSurvivesAVCardRoundTrip()
    {
        List<string> lines = new List<string>();
        Assert.True(VCard21.ContactRecord2VCard(Ann(), ref lines));
        Assert.Contains("TEL;CELL:0911 000 111", lines);
        Assert.Contains("TEL;WORK;VOICE:02 2700 1234", lines);
        Assert.Contains(lines, l => l.StartsWith("NOTE;CHARSET=UTF-8;ENCODING=QUOTED-PRINTABLE:"));

        Contact back = new Contact();
        Assert.True(VCard21.VCard2ContactRecord(lines.ToArray(), ref back));
        Assert.Equal("Ann Lee", back.DefaultName.FormattedName);
        Assert.Equal("Lee", back.DefaultName.FamilyName);
        Assert.Equal("Dr.", back.DefaultName.Prefix);
        Assert.Equal(new[] { "0911 000 111" }, Numbers(back, "Cellular"));
        Assert.Equal(new[] { "02 2700 1234" }, Numbers(back, "Business", "Voice"));
        Assert.Equal(new[] { "02 2700 9999" }, Numbers(back, "Personal", "Fax"));
        Assert.Equal(new[] { "02 2700 0000" }, Numbers(back, "TTY"));
        PhysicalAddress home = (PhysicalAddress)back.Addresses[new LabelProperty("Personal")][0];
        Assert.Equal("1 Main St; Apt 2", home.Street);
        Assert.Equal("Taiwan", home.Country);
        Assert.Equal("Hsinchu", ((PhysicalAddress)back.Addresses[new LabelProperty("Business")][0]).City);
        Assert.Equal("ann@example.com", ((EmailAddress)back.EmailAddresses[new LabelProperty("Business")][0]).Address);
        Assert.Equal("Met at the fair\nsecond line, ünïcode", back.Notes[new LabelProperty(Contact.DefaultNotesLabel)][0]);
        Assert.Equal(new DateTime(1990, 5, 17), back.Dates[new LabelProperty("wab:Birthday")]);
    }

    [Fact]
    public void AnUnknownVCardPropertyIsKeptAndWrittenBack()
    {
        Contact contact = new Contact();
        Assert.True(VCard21.VCard2ContactRecord(new[] { "BEGIN:VCARD", "VERSION:2.1", "N:Wu;Bob;;;", "X-CUSTOM;TYPE=A:kept", "END:VCARD" }, ref contact));
        List<string> lines = new List<string>();
        VCard21.ContactRecord2VCard(contact, ref lines);
        Assert.Contains("X-CUSTOM;TYPE=A:kept", lines);
        Assert.False(VCard21.VCard2ContactRecord(new[] { "N:no card" }, ref contact));
    }

    [Fact]
    public void AWeeklySeriesWithADeletedOccurrenceSurvivesAnICalendarRoundTrip()
    {
        CalendarRecord series = new CalendarRecord();
        series.UID = "series-1";
        series.Summary = "Standup";
        series.StartTimeUTC = new DateTime(2026, 3, 3, 1, 0, 0, DateTimeKind.Utc);
        series.EndTimeUTC = new DateTime(2026, 3, 3, 1, 15, 0, DateTimeKind.Utc);
        series.IsRecurring = true;
        series.RecurrenceType = "WEEKLY";
        series.Interval = 2;
        series.DayOfWeekMask = (int)(CalendarRecord.acDaysOfWeek.acTuesday | CalendarRecord.acDaysOfWeek.acThursday);
        series.PatternStartDate = series.StartTimeUTC;
        series.Occurrences = 8;
        series.RecurrenceExceptions.Add(new CalendarRecord.RecurrenceException { Deleted = true, OriginalDateTime = new DateTime(2026, 3, 5, 1, 0, 0, DateTimeKind.Utc) });

        List<string> lines = new List<string>();
        Assert.True(iCalendarConverter.CalendarRecord2iCalendar(series, ref lines));
        Assert.Contains(lines, l => l.StartsWith("RRULE:") && l.Contains("FREQ=WEEKLY") && l.Contains("INTERVAL=2") && l.Contains("COUNT=8"));

        CalendarRecord back = new CalendarRecord();
        Assert.True(iCalendarConverter.iCalendar2CalendarRecord(lines.ToArray(), ref back));
        Assert.True(back.IsRecurring);
        Assert.Equal("Standup", back.Summary);
        Assert.Equal("WEEKLY", back.RecurrenceType);
        Assert.Equal(2, back.Interval);
        Assert.Equal(8, back.Occurrences);
        Assert.Equal(series.DayOfWeekMask, back.DayOfWeekMask);
        Assert.Equal(series.StartTimeUTC, back.StartTimeUTC);
        CalendarRecord.RecurrenceException deleted = back.RecurrenceExceptions.Single();
        Assert.True(deleted.Deleted);
        Assert.Equal(new DateTime(2026, 3, 5, 1, 0, 0), deleted.OriginalDateTime);
    }

    [Fact]
    public void MergeKeepsTheTargetsFieldsAndAddsTheSourcesAndTheKeyFieldIsTheName()
    {
        Contact target = new Contact();
        target.DefaultName = new NameBuilder("Ann Lee").ToName();
        target.AddPhoneNumber(new LabelProperty("Cellular"), new PhoneNumber("0911 000 111"));
        Contact source = new Contact();
        source.DefaultName = new NameBuilder("Ann Lee").ToName();
        source.AddEmailAddress(new LabelProperty("Business"), new EmailAddress("ann@example.com", "SMTP"));
        source.AddPosition(null, new PositionBuilder { Company = "Acme", JobTitle = "Engineer" }.ToPosition());
        Assert.Equal(target.KeyField(), source.KeyField());

        Contact merged = (Contact)source.Merge(target);
        Assert.Equal(new[] { "0911 000 111" }, Numbers(merged, "Cellular"));
        Assert.Equal("ann@example.com", ((EmailAddress)merged.EmailAddresses[new LabelProperty("Business")][0]).Address);
        ArrayList positions;
        merged.GetPositionList(null, out positions);
        Assert.Equal("Acme", ((Position)Assert.Single(positions)).Company);

        CalendarRecord a = new CalendarRecord { Summary = "Lunch  with Bob", StartTimeUTC = new DateTime(2026, 1, 1, 4, 0, 0), EndTimeUTC = new DateTime(2026, 1, 1, 5, 0, 0) };
        CalendarRecord b = new CalendarRecord { Summary = "Lunch with Bob", StartTimeUTC = a.StartTimeUTC, EndTimeUTC = a.EndTimeUTC };
        Assert.Equal(a.KeyField(), b.KeyField());
        b.StartTimeUTC = b.StartTimeUTC.AddHours(1);
        Assert.NotEqual(a.KeyField(), b.KeyField());
    }

    private class UriProbe : ContactProvider
    {
        public UriProbe() : base("probe") { }
        public string Uri(Contact contact) { return GetItemUri(contact); }
        protected override void GenerateRequiredLocalItems(List<string> itemUri) { }
        protected override void InitMetadataStore() { }
        protected override void UpdateLocalItems() { }
        protected override Contact GetLocalItem(string itemUri, ref int errorCode) { return null; }
        protected override bool SaveLocalItem(ItemMetadata savingItem, Contact item, out DateTime newLastWriteTimeUtc, ref int errorCode) { newLastWriteTimeUtc = DateTime.MinValue; return false; }
        protected override bool DeleteLocalItem(string itemUri, ref int errorCode) { return false; }
    }

    [Fact]
    public void AContactWithoutANameIsKnownByItsNumberOrByAnIdOfItsOwn()
    {
        Contact withPhone = new Contact();
        withPhone.AddPhoneNumber(new LabelProperty("Cellular"), new PhoneNumber("0911 000 111"));
        Assert.Equal("0911 000 111", new UriProbe().Uri(withPhone));

        string first = new UriProbe().Uri(new Contact());
        Assert.False(string.IsNullOrEmpty(first));
        Assert.NotEqual(first, new UriProbe().Uri(new Contact()));
    }

    [Fact]
    public void APimAddressUnderSeveralLabelsReplacesThePhonesAddress()
    {
        Contact pc = new Contact();
        pc.FromApp = Contact.FromApplication.AlririoPIM;
        pc.AddPhysicalAddress(new LabelProperty("Personal", "Postal"), new PhysicalAddressBuilder { Street = "1 Main St", City = "Taipei" }.ToPhysicalAddress());
        Contact phone = new Contact();
        phone.AddPhysicalAddress(new LabelProperty("Personal"), new PhysicalAddressBuilder { Street = "9 Old Rd", City = "Hsinchu" }.ToPhysicalAddress());

        Assert.True(ConvertAndroidContact.ContactRecord2AndroidContact(pc, ref phone));
        object home = Assert.Single(phone.Addresses[new LabelProperty("Personal")]);
        Assert.Equal("1 Main St", ((PhysicalAddress)home).Street);
    }

    [Fact]
    public void ACompanyNumberWithoutAWorkNumberIsKeptInOutlook()
    {
        Contact phone = new Contact();
        phone.FromApp = Contact.FromApplication.Android;
        phone.DefaultName = new NameBuilder("Ann Lee").ToName();
        phone.AddPhoneNumber(new LabelProperty("COMPANY"), new PhoneNumber("02 2700 5555"));
        Microsoft.Office.Interop.Outlook.ContactItem item = new Microsoft.Office.Interop.Outlook.ContactItem();

        Assert.True(ConvertOutlookContact.ContactRecord2OutlookContact(ConvertOutlookContact.OutlookVersion.Outlook2007, phone, ref item));
        Assert.Equal("02 2700 5555", item.CompanyMainTelephoneNumber);
    }

    [Fact]
    public void EqualUrlsCompareEqualAndALabelIsFoundWhateverTheOrderOfItsParts()
    {
        Dictionary<LabelProperty, ArrayList> a = new Dictionary<LabelProperty, ArrayList> { { new LabelProperty("Personal"), new ArrayList { "http://ann.example/" } } };
        Dictionary<LabelProperty, ArrayList> b = new Dictionary<LabelProperty, ArrayList> { { new LabelProperty("Personal"), new ArrayList { "http://ann.example/" } } };
        Assert.True(Contact.UrlEqual(a, b, "Personal", 1));

        Contact contact = new Contact();
        contact.AddPhoneNumber(new LabelProperty("Voice", "Business"), new PhoneNumber("02 2700 1234"));
        Assert.Equal(new[] { "02 2700 1234" }, Numbers(contact, "Business", "Voice"));
    }

    [Fact]
    public void ALowerCasePrivateEntryStaysPrivateOnThePhone()
    {
        CalendarRecord source = new CalendarRecord { Summary = "Doctor", Class = "private" };
        CalendarRecord phone = new CalendarRecord { Summary = "Doctor", Class = "PUBLIC" };
        bool dirty;
        Assert.True(ConvertAndroidCalendar.CalendarRecord2AndroidCalendar(source, ref phone, out dirty));
        Assert.True(dirty);
        Assert.Equal("PRIVATE", phone.Class);
    }

    [Fact]
    public void AnOutlookSeriesThatEndsOnADateKeepsItsEndDate_AndAnOccurrenceDeletedBeforeAndChangedNowMakesItDirty()
    {
        CalendarRecord series = new CalendarRecord { Summary = "Sprint", IsRecurring = true, RecurrenceType = "WEEKLY", Interval = 1 };
        series.StartTimeUTC = new DateTime(2026, 3, 3, 9, 0, 0, DateTimeKind.Utc);
        series.EndTimeUTC = series.StartTimeUTC.AddMinutes(30);
        series.DayOfWeekMask = (int)CalendarRecord.acDaysOfWeek.acTuesday;
        series.PatternStartDate = series.StartTimeUTC;
        series.PatternEndDate = new DateTime(2026, 4, 28, 9, 0, 0, DateTimeKind.Utc);
        Microsoft.Office.Interop.Outlook.AppointmentItem item = new Microsoft.Office.Interop.Outlook.AppointmentItem();
        Assert.True(OutlookCalendarConverter.CalendarRecord2OutlookCalendar(new Microsoft.Office.Interop.Outlook.Application(),
            OutlookCalendarConverter.OutlookVersion.Outlook2007, series, ref item, false));
        Microsoft.Office.Interop.Outlook.RecurrencePattern rp = item.GetRecurrencePattern();
        Assert.False(rp.NoEndDate);
        Assert.Equal(series.PatternEndDate.ToLocalTime().Date, rp.PatternEndDate);

        DateTime slot = new DateTime(2026, 3, 10, 9, 0, 0, DateTimeKind.Utc);
        CalendarRecord original = new CalendarRecord { Summary = "Sprint" };
        original.RecurrenceExceptions.Add(new CalendarRecord.RecurrenceException { Deleted = true, OriginalDateTime = slot });
        CalendarRecord updated = new CalendarRecord { Summary = "Sprint" };
        updated.RecurrenceExceptions.Add(new CalendarRecord.RecurrenceException { OriginalDateTime = slot,
            ExceptionCalendarRecord = new CalendarRecord { Summary = "Sprint moved", StartTimeUTC = slot.AddHours(2), EndTimeUTC = slot.AddHours(3) } });
        Assert.True(OutlookCalendarConverter.IsDirty(original, updated));
    }

    [Fact]
    public void AMonthlyLastFridaySeriesKeepsItsLastWeekInThePimCalendar()
    {
        CalendarRecord series = new CalendarRecord { Summary = "Close books", IsRecurring = true, RecurrenceType = "MONTHNTH", Interval = 1, Instance = -1, Occurrences = 6 };
        series.StartTimeUTC = new DateTime(2026, 3, 27, 1, 0, 0, DateTimeKind.Utc);
        series.EndTimeUTC = series.StartTimeUTC.AddHours(1);
        series.PatternStartDate = series.StartTimeUTC;
        series.DayOfWeekMask = (int)CalendarRecord.acDaysOfWeek.acFriday;
        DevExpress.XtraScheduler.Appointment apt = new DevExpress.XtraScheduler.Appointment(DevExpress.XtraScheduler.AppointmentType.Pattern);
        Assert.True(XtraSchedulerConverter.CalendarRecord2XtraScheduler(series, ref apt));
        Assert.Equal(DevExpress.XtraScheduler.WeekOfMonth.Last, apt.RecurrenceInfo.WeekOfMonth);
        Assert.Equal(DevExpress.XtraScheduler.WeekDays.Friday, apt.RecurrenceInfo.WeekDays);
    }

    [Fact]
    public void AFoldedDescriptionAndTheCalendarNameAreReadFromICalendar()
    {
        string[] lines = { "BEGIN:VCALENDAR", "VERSION:2.0", "X-WR-CALNAME:Work", "BEGIN:VEVENT", "UID:f-1", "SUMMARY:Plan",
            "DESCRIPTION:first half", "  and second half", "DTSTART:20260303T010000Z", "DTEND:20260303T020000Z", "END:VEVENT", "END:VCALENDAR" };
        CalendarRecord back = new CalendarRecord();
        Assert.True(iCalendarConverter.iCalendar2CalendarRecord(lines, ref back));
        Assert.Equal("first half and second half", back.Description);
        Assert.Equal("Work", back.CalName);
    }
}
