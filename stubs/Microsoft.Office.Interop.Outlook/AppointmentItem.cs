// Stand-in for Outlook's interop library (Microsoft.Office.Interop.Outlook): an appointment with
// its recurrence pattern and the exceptions that changed or deleted occurrences leave in it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    [Serializable]
    public class TimeZone
    {
        public string ID { get; internal set; }
        public string Name { get { return ID; } }
    }

    public class TimeZones
    {
        /// <summary>The time zone of that Windows id; every non-empty id is known here.</summary>
        public TimeZone this[string id]
        {
            get { return string.IsNullOrEmpty(id) ? null : new TimeZone { ID = id }; }
        }

        public TimeZone CurrentTimeZone
        {
            get { return new TimeZone { ID = TimeZoneInfo.Local.Id }; }
        }
    }

    [Serializable]
    public class AppointmentItem : OutlookItem
    {
        private DateTime start;
        private int duration = 30;
        private RecurrencePattern pattern;

        [NonSerialized]
        internal AppointmentItem Master;
        internal DateTime OriginalDate;

        public AppointmentItem()
        {
            DateTime now = DateTime.Now;
            start = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Local);
            BusyStatus = OlBusyStatus.olBusy;
            ReminderMinutesBeforeStart = 15;
            StartTimeZone = new TimeZones().CurrentTimeZone;
            EndTimeZone = StartTimeZone;
        }

        /// <summary>Local start; moving it keeps the duration.</summary>
        public DateTime Start
        {
            get { return start; }
            set { start = DateTime.SpecifyKind(value, DateTimeKind.Local); }
        }

        public DateTime End
        {
            get { return start.AddMinutes(duration); }
            set { duration = (int)(DateTime.SpecifyKind(value, DateTimeKind.Local) - start).TotalMinutes; }
        }

        public DateTime StartUTC
        {
            get { return start.ToUniversalTime(); }
            set { Start = DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime(); }
        }

        public DateTime EndUTC
        {
            get { return End.ToUniversalTime(); }
            set { End = DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime(); }
        }

        public int Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public bool AllDayEvent { get; set; }
        public string Location { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public bool ReminderSet { get; set; }
        public OlBusyStatus BusyStatus { get; set; }
        public TimeZone StartTimeZone { get; set; }
        public TimeZone EndTimeZone { get; set; }

        public string GlobalAppointmentID
        {
            get { return string.IsNullOrEmpty(EntryID) ? string.Empty : "040000008200E00074C5B7101A82E008" + EntryID; }
        }

        public bool IsRecurring { get { return pattern != null; } }

        /// <summary>As in Outlook, asking for the pattern makes the appointment recurring (weekly by default).</summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            if (pattern == null)
            {
                pattern = new RecurrencePattern(this);
            }
            pattern.Owner = this;
            return pattern;
        }

        public void ClearRecurrencePattern()
        {
            pattern = null;
        }

        /// <summary>Saving an occurrence stores it as an exception of its series.</summary>
        public override void Save()
        {
            if (Master != null)
            {
                Master.GetRecurrencePattern().SetException(OriginalDate, this, false);
                Master.Save();
                return;
            }
            base.Save();
        }

        public override void Delete()
        {
            if (Master != null)
            {
                Master.GetRecurrencePattern().SetException(OriginalDate, null, true);
                Master.Save();
                return;
            }
            base.Delete();
        }
    }

    [Serializable]
    public class RecurrencePattern
    {
        [NonSerialized]
        internal AppointmentItem Owner;
        private readonly Exceptions exceptions = new Exceptions();

        internal RecurrencePattern(AppointmentItem owner)
        {
            Owner = owner;
            RecurrenceType = OlRecurrenceType.olRecursWeekly;
            Interval = 1;
            DayOfWeekMask = (OlDaysOfWeek)(1 << (int)owner.Start.DayOfWeek);
            DayOfMonth = owner.Start.Day;
            MonthOfYear = owner.Start.Month;
            Instance = 1;
            PatternStartDate = owner.Start.Date;
            patternEndDate = new DateTime(4501, 1, 1);
            NoEndDate = true;
        }

        public OlRecurrenceType RecurrenceType { get; set; }
        public int Interval { get; set; }
        public OlDaysOfWeek DayOfWeekMask { get; set; }
        public int DayOfMonth { get; set; }
        public int MonthOfYear { get; set; }
        public int Instance { get; set; }
        public DateTime PatternStartDate { get; set; }

        /// <summary>The series ends on this date; DateTime.MinValue when it ends by a count instead.</summary>
        public DateTime PatternEndDate
        {
            get { return patternEndDate; }
            set
            {
                patternEndDate = value;
                NoEndDate = false;
                occurrences = 0;
            }
        }

        public bool NoEndDate { get; set; }

        /// <summary>The series ends after this many occurrences.</summary>
        public int Occurrences
        {
            get { return occurrences; }
            set
            {
                occurrences = value;
                NoEndDate = false;
                patternEndDate = DateTime.MinValue;
            }
        }

        private DateTime patternEndDate;
        private int occurrences;
        public Exceptions Exceptions { get { return exceptions; } }

        /// <summary>The occurrence that starts at the given local time, to change or delete.</summary>
        public AppointmentItem GetOccurrence(DateTime startDate)
        {
            AppointmentItem occurrence = new AppointmentItem();
            occurrence.Master = Owner;
            occurrence.OriginalDate = startDate;
            occurrence.Subject = Owner.Subject;
            occurrence.Body = Owner.Body;
            occurrence.Location = Owner.Location;
            occurrence.AllDayEvent = Owner.AllDayEvent;
            occurrence.Start = startDate;
            occurrence.Duration = Owner.Duration;
            return occurrence;
        }

        internal void SetException(DateTime originalDate, AppointmentItem changed, bool deleted)
        {
            exceptions.Set(originalDate, changed, deleted);
        }
    }

    [Serializable]
    public class Exception
    {
        public DateTime OriginalDate { get; internal set; }
        public bool Deleted { get; internal set; }
        public AppointmentItem AppointmentItem { get; internal set; }
    }

    [Serializable]
    public class Exceptions : IEnumerable
    {
        private readonly List<Exception> list = new List<Exception>();

        public int Count { get { return list.Count; } }

        public Exception this[int index] { get { return list[index - 1]; } }

        internal void Set(DateTime originalDate, AppointmentItem changed, bool deleted)
        {
            list.RemoveAll(e => e.OriginalDate == originalDate);
            if (changed != null)
            {
                changed.Master = null;
            }
            list.Add(new Exception { OriginalDate = originalDate, Deleted = deleted, AppointmentItem = changed });
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
