// Stand-in for the Google Data client library's extension elements (namespace
// Google.GData.Extensions and its ExtensionCollection): the contact fields (e-mail, phone, postal
// address, name, organization, IM) and the calendar ones (when, where, reminder, recurrence,
// original event) that the program reads and writes, and the collection that holds them. They are
// plain values kept with their entry.
using System;
using System.Collections.Generic;
using Google.GData.Client;

namespace Google.GData.Extensions
{
    [Serializable]
    public class ExtensionCollection<T> : List<T>
    {
    }

    /// <summary>
    /// The rel values of contact fields.
    /// </summary>
    public class ContactsRelationships
    {
        public const string IsHome = "http://schemas.google.com/g/2005#home";
        public const string IsWork = "http://schemas.google.com/g/2005#work";
        public const string IsOther = "http://schemas.google.com/g/2005#other";
        public const string IsMobile = "http://schemas.google.com/g/2005#mobile";
        public const string IsHomeFax = "http://schemas.google.com/g/2005#home_fax";
        public const string IsWorkFax = "http://schemas.google.com/g/2005#work_fax";
        public const string IsPager = "http://schemas.google.com/g/2005#pager";
        public const string IsCar = "http://schemas.google.com/g/2005#car";
        public const string IsGeneral = "http://schemas.google.com/g/2005#general";
    }

    /// <summary>
    /// A typed contact field: its rel (or a free label) and whether it is the primary one.
    /// </summary>
    [Serializable]
    public class CommonAttributes
    {
        public string Rel { get; set; }
        public string Label { get; set; }
        public bool Primary { get; set; }
    }

    [Serializable]
    public class EMail : CommonAttributes
    {
        public EMail() { }
        public EMail(string address) { Address = address; }
        public EMail(string address, string rel) : this(address) { Rel = rel; }
        public string Address { get; set; }
    }

    [Serializable]
    public class PhoneNumber : CommonAttributes
    {
        public PhoneNumber() { }
        public PhoneNumber(string value) { Value = value; }
        public string Value { get; set; }
    }

    [Serializable]
    public class IMAddress : CommonAttributes
    {
        public IMAddress() { }
        public IMAddress(string address) { Address = address; }
        public string Address { get; set; }
        public string Protocol { get; set; }
    }

    [Serializable]
    public class StructuredPostalAddress : CommonAttributes
    {
        public string FormattedAddress { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }
    }

    [Serializable]
    public class Organization : CommonAttributes
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Department { get; set; }
        public string Location { get; set; }
    }

    [Serializable]
    public class Name
    {
        public Name() { }
        public Name(string fullName) { FullName = fullName; }
        public string FullName { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string AdditionalName { get; set; }
        public string NamePrefix { get; set; }
        public string NameSuffix { get; set; }
    }

    [Serializable]
    public class GroupMembership
    {
        public string HRef { get; set; }

        /// <summary>
        /// "true" once the contact has left the group.
        /// </summary>
        public string Deleted { get; set; }
    }

    [Serializable]
    public class Reminder
    {
        public enum ReminderMethod
        {
            unspecified,
            alert,
            email,
            sms,
            all,
            none,
        }

        public int Days { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public ReminderMethod Method { get; set; }
    }

    [Serializable]
    public class When
    {
        public When() { Reminders = new ExtensionCollection<Reminder>(); }

        public When(DateTime start, DateTime end) : this()
        {
            StartTime = start;
            EndTime = end;
        }

        public When(DateTime start, DateTime end, bool allDay) : this(start, end)
        {
            AllDay = allDay;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool AllDay { get; set; }
        public string ValueString { get; set; }
        public ExtensionCollection<Reminder> Reminders { get; private set; }
    }

    [Serializable]
    public class Where
    {
        public Where() { }

        public Where(string rel, string label, string value)
        {
            Rel = rel;
            Label = label;
            ValueString = value;
        }

        public string Rel { get; set; }
        public string Label { get; set; }
        public string ValueString { get; set; }
    }

    /// <summary>
    /// The iCalendar lines (DTSTART, DTEND, RRULE, ...) of a recurring event.
    /// </summary>
    [Serializable]
    public class Recurrence
    {
        public Recurrence() { }
        public Recurrence(string value) { Value = value; }
        public string Value { get; set; }
    }


    /// <summary>
    /// Marks an event as one changed occurrence of a recurring event.
    /// </summary>
    [Serializable]
    public class OriginalEvent
    {
        public OriginalEvent() { }

        public OriginalEvent(string id, string href, When originalStartTime)
        {
            IdOriginal = id;
            Href = href;
            OriginalStartTime = originalStartTime;
        }

        public string IdOriginal { get; set; }
        public string Href { get; set; }
        public When OriginalStartTime { get; set; }
    }

    /// <summary>
    /// The revision number of an event.
    /// </summary>
    [Serializable]
    public class Sequence
    {
        public int IntegerValue { get; set; }
    }

    /// <summary>
    /// Base of an enumerated value element (visibility, transparency, status).
    /// </summary>
    [Serializable]
    public class EnumConstruct
    {
        public EnumConstruct() { }
        public EnumConstruct(string value) { Value = value; }
        public string Value { get; set; }
    }
}
