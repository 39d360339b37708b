// Stand-in for the Google Data client library's calendar API (namespace Google.GData.Calendar):
// the calendar service, the own-calendars feed and each calendar's event feed with their queries
// and entries. Calendars live in the local store under
// www.google.com/calendar/feeds/<account>/owncalendars/full/<calendar id>, the events of a
// calendar under www.google.com/calendar/feeds/<calendar id>/private/full; an account's first
// calendar is made on its first query and has the account's name as its id. As in Google's feed, a
// calendar's links name the user "default" (.../feeds/default/owncalendars/full/<calendar id>).
using System;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Calendar
{
    public enum CalendarSortOrder
    {
        lastmodified,
        starttime,
        ascending,
        descending,
    }

    [Serializable]
    public class CalendarEntry : AtomEntry
    {
    }

    [Serializable]
    public class EventEntry : AtomEntry
    {
        [Serializable]
        public class Visibility : EnumConstruct
        {
            public Visibility() { }
            public Visibility(string value) : base(value) { }
            public static readonly Visibility DEFAULT = new Visibility("http://schemas.google.com/g/2005#event.default");
            public static readonly Visibility PUBLIC = new Visibility("http://schemas.google.com/g/2005#event.public");
            public static readonly Visibility PRIVATE = new Visibility("http://schemas.google.com/g/2005#event.private");
            public static readonly Visibility CONFIDENTIAL = new Visibility("http://schemas.google.com/g/2005#event.confidential");
        }

        [Serializable]
        public class Transparency : EnumConstruct
        {
            public Transparency() { }
            public Transparency(string value) : base(value) { }
            public static readonly Transparency OPAQUE = new Transparency("http://schemas.google.com/g/2005#event.opaque");
            public static readonly Transparency TRANSPARENT = new Transparency("http://schemas.google.com/g/2005#event.transparent");
        }

        [Serializable]
        public class EventStatus : EnumConstruct
        {
            public EventStatus() { }
            public EventStatus(string value) : base(value) { }
            public static readonly EventStatus CONFIRMED = new EventStatus("http://schemas.google.com/g/2005#event.confirmed");
            public static readonly EventStatus TENTATIVE = new EventStatus("http://schemas.google.com/g/2005#event.tentative");
            public static readonly EventStatus CANCELED = new EventStatus("http://schemas.google.com/g/2005#event.canceled");
        }

        public EventEntry()
        {
            Times = new ExtensionCollection<When>();
            Locations = new ExtensionCollection<Where>();
            Reminders = new ExtensionCollection<Reminder>();
            // The server gives every event a status; a new one is confirmed.
            Status = EventStatus.CONFIRMED;
        }

        public ExtensionCollection<When> Times { get; private set; }
        public ExtensionCollection<Where> Locations { get; private set; }
        public ExtensionCollection<Reminder> Reminders { get; private set; }
        public Recurrence Recurrence { get; set; }
        public OriginalEvent OriginalEvent { get; set; }
        public Visibility EventVisibility { get; set; }
        public Transparency EventTransparency { get; set; }
        public EventStatus Status { get; set; }
        public Sequence Sequence { get; set; }

        /// <summary>
        /// The last part of the event's URI.
        /// </summary>
        public string EventId
        {
            get { return SelfUri == null ? null : SelfUri.Content.Substring(SelfUri.Content.LastIndexOf('/') + 1); }
        }

        /// <summary>
        /// A deleted event is canceled.
        /// </summary>
        internal override void MarkDeleted()
        {
            Status = EventStatus.CANCELED;
        }

        public Reminder Reminder
        {
            get { return Reminders.Count > 0 ? Reminders[0] : null; }
            set
            {
                Reminders.Clear();
                if (value != null)
                {
                    Reminders.Add(value);
                }
            }
        }
    }

    public class CalendarFeed : AtomFeed
    {
    }

    public class EventFeed : AtomFeed
    {
    }

    public class CalendarQuery : FeedQuery
    {
        public CalendarQuery(string queryUri) : base(queryUri) { }
    }

    /// <summary>
    /// Events of one calendar; StartTime and EndTime keep those that overlap the span.
    /// </summary>
    public class EventQuery : FeedQuery
    {
        public EventQuery() { }
        public EventQuery(string queryUri) : base(queryUri) { }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public CalendarSortOrder SortOrder { get; set; }

        /// <summary>
        /// The zone of the times in the answer; the store keeps times as they were sent.
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// An event feed asked for the changes since a time (updated-min) gives the events deleted
        /// since then too, canceled.
        /// </summary>
        internal override bool ShowsDeleted
        {
            get { return StartDate != DateTime.MinValue; }
        }

        internal override bool Matches(AtomEntry entry)
        {
            EventEntry ev = entry as EventEntry;
            if (ev != null && ev.Recurrence == null && ev.Times.Count > 0)
            {
                if (StartTime != DateTime.MinValue && ev.Times[0].EndTime.ToUniversalTime() < StartTime.ToUniversalTime())
                {
                    return false;
                }
                if (EndTime != DateTime.MinValue && ev.Times[0].StartTime.ToUniversalTime() >= EndTime.ToUniversalTime())
                {
                    return false;
                }
            }
            return base.Matches(entry);
        }
    }

    /// <summary>
    /// The calendars and events of the signed-in account.
    /// </summary>
    public class CalendarService : Service
    {
        public const string GCalendarService = "calendar";
        private const string OwnCalendars = "http://www.google.com/calendar/feeds/default/owncalendars/full";

        public CalendarService(string applicationName) : base(GCalendarService, applicationName)
        {
        }

        public CalendarFeed Query(CalendarQuery feedQuery)
        {
            LocalStore.Account account = Account;
            string primary = OwnCalendars + "/" + account.Name;
            if (!LocalStore.Exists(account, primary))
            {
                CalendarEntry calendar = new CalendarEntry();
                calendar.Title.Text = account.Name;
                calendar.Id = new AtomId(primary);
                calendar.SelfUri = new AtomUri(primary);
                calendar.EditUri = new AtomUri(primary);
                LocalStore.Save(account, calendar);
            }
            return Query(feedQuery, new CalendarFeed());
        }

        public EventFeed Query(EventQuery feedQuery)
        {
            return Query(feedQuery, new EventFeed());
        }

        /// <summary>
        /// A changed occurrence of a recurring event (one with an original event) is stored beside
        /// that event, under its id followed by "_" and the occurrence's original start.
        /// </summary>
        protected override void PrepareInsert(LocalStore.Account account, string feed, AtomEntry entry)
        {
            base.PrepareInsert(account, feed, entry);
            EventEntry ev = entry as EventEntry;
            if (ev != null && ev.OriginalEvent != null && !String.IsNullOrEmpty(ev.OriginalEvent.Href) && ev.OriginalEvent.OriginalStartTime != null)
            {
                When start = ev.OriginalEvent.OriginalStartTime;
                string uri = ev.OriginalEvent.Href + "_" + (start.AllDay ? start.StartTime.ToString("yyyyMMdd")
                    : start.StartTime.ToUniversalTime().ToString("yyyyMMddTHHmmssZ"));
                ev.Id = new AtomId(uri);
                ev.SelfUri = new AtomUri(uri);
                ev.EditUri = new AtomUri(uri);
            }
        }
    }
}
