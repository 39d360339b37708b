// Stand-in for DevExpress XtraScheduler (DevExpress.XtraScheduler), a third-party library that
// can't be had: the appointment model that the PIM application's calendar keeps, with recurrence
// info, changed and deleted occurrences, reminders, and the calculator of occurrence times.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.XtraScheduler
{
    public enum AppointmentType { Normal, Pattern, Occurrence, ChangedOccurrence, DeletedOccurrence }
    public enum RecurrenceType { Daily, Weekly, Monthly, Yearly, Minutely, Hourly }
    public enum RecurrenceRange { NoEndDate, OccurrenceCount, EndByDate }
    public enum WeekOfMonth { None = 0, First = 1, Second = 2, Third = 3, Fourth = 4, Last = 5 }

    [Flags]
    public enum WeekDays
    {
        Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64,
        WeekendDays = Sunday | Saturday,
        WorkDays = Monday | Tuesday | Wednesday | Thursday | Friday,
        EveryDay = WeekendDays | WorkDays
    }

    [Serializable]
    public class RecurrenceInfo
    {
        public RecurrenceInfo()
        {
            Type = RecurrenceType.Daily;
            Periodicity = 1;
            Range = RecurrenceRange.NoEndDate;
            OccurrenceCount = 1;
            WeekDays = WeekDays.Monday;
            DayNumber = 1;
            Month = 1;
        }

        public bool AllDay { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeSpan Duration { get; set; }
        public RecurrenceType Type { get; set; }
        public RecurrenceRange Range { get; set; }
        public int Periodicity { get; set; }
        public int OccurrenceCount { get; set; }
        public WeekDays WeekDays { get; set; }
        public WeekOfMonth WeekOfMonth { get; set; }
        public int DayNumber { get; set; }
        public int Month { get; set; }
    }

    [Serializable]
    public class Reminder
    {
        public Reminder()
        {
            TimeBeforeStart = TimeSpan.FromMinutes(15);
        }

        public TimeSpan TimeBeforeStart { get; set; }
    }

    [Serializable]
    public class ReminderCollection : List<Reminder> { }

    [Serializable]
    public class AppointmentBaseCollection : List<Appointment> { }

    [Serializable]
    public class Appointment
    {
        private DateTime start;
        private TimeSpan duration = TimeSpan.FromMinutes(30);
        private readonly ReminderCollection reminders = new ReminderCollection();
        private readonly AppointmentBaseCollection exceptions = new AppointmentBaseCollection();

        public Appointment() : this(AppointmentType.Normal) { }

        public Appointment(AppointmentType type)
        {
            Type = type;
            if (type == AppointmentType.Pattern)
            {
                RecurrenceInfo = new RecurrenceInfo();
            }
            DateTime now = DateTime.Now;
            Start = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            Subject = string.Empty;
            Description = string.Empty;
            Location = string.Empty;
        }

        public AppointmentType Type { get; private set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public bool AllDay { get; set; }
        public int LabelId { get; set; }
        public int StatusId { get; set; }

        /// <summary>Moving the start keeps the duration, as in XtraScheduler.</summary>
        public DateTime Start
        {
            get { return start; }
            set
            {
                start = value;
                if (RecurrenceInfo != null && Type == AppointmentType.Pattern)
                {
                    RecurrenceInfo.Start = value;
                }
            }
        }

        public DateTime End
        {
            get { return start + duration; }
            set { duration = value - start; }
        }

        public TimeSpan Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public RecurrenceInfo RecurrenceInfo { get; private set; }

        /// <summary>For a changed or deleted occurrence: its series and its index in it.</summary>
        public Appointment RecurrencePattern { get; private set; }
        public int RecurrenceIndex { get; private set; }

        public bool IsRecurring { get { return Type == AppointmentType.Pattern; } }
        public bool IsException { get { return Type == AppointmentType.ChangedOccurrence || Type == AppointmentType.DeletedOccurrence; } }
        public bool HasExceptions { get { return exceptions.Count > 0; } }

        public bool HasReminder
        {
            get { return reminders.Count > 0; }
            set
            {
                if (value && reminders.Count == 0)
                {
                    reminders.Add(new Reminder());
                }
                else if (!value)
                {
                    reminders.Clear();
                }
            }
        }

        public Reminder Reminder { get { return reminders.FirstOrDefault(); } }
        public ReminderCollection Reminders { get { return reminders; } }

        public void BeginUpdate() { }
        public void EndUpdate() { }

        public AppointmentBaseCollection GetExceptions()
        {
            AppointmentBaseCollection copy = new AppointmentBaseCollection();
            copy.AddRange(exceptions);
            return copy;
        }

        /// <summary>Replaces the occurrence at the index by a changed or deleted one.</summary>
        public Appointment CreateException(AppointmentType type, int recurrenceIndex)
        {
            if (!IsRecurring || recurrenceIndex < 0 || (type != AppointmentType.ChangedOccurrence && type != AppointmentType.DeletedOccurrence))
            {
                return null;
            }
            exceptions.RemoveAll(e => e.RecurrenceIndex == recurrenceIndex);
            Appointment exception = new Appointment(type);
            exception.RecurrencePattern = this;
            exception.RecurrenceIndex = recurrenceIndex;
            exception.Subject = Subject;
            exception.Description = Description;
            exception.Location = Location;
            exception.AllDay = AllDay;
            exception.Start = OccurrenceCalculator.CreateInstance(RecurrenceInfo).CalcOccurrenceStartTime(recurrenceIndex);
            exception.Duration = Duration;
            exceptions.Add(exception);
            return exception;
        }

        public void DeleteExceptions()
        {
            exceptions.Clear();
        }

        /// <summary>Turns a changed or deleted occurrence back into a plain one.</summary>
        public void RestoreOccurrence()
        {
            if (RecurrencePattern != null)
            {
                RecurrencePattern.exceptions.Remove(this);
            }
        }
    }

    /// <summary>Computes the start times of a series' occurrences from its recurrence info.</summary>
    public class OccurrenceCalculator
    {
        private const int Limit = 100000;
        private readonly RecurrenceInfo info;

        private OccurrenceCalculator(RecurrenceInfo info)
        {
            this.info = info;
        }

        public static OccurrenceCalculator CreateInstance(RecurrenceInfo info)
        {
            return new OccurrenceCalculator(info);
        }

        public DateTime CalcOccurrenceStartTime(int index)
        {
            int i = 0;
            foreach (DateTime start in Occurrences())
            {
                if (i++ == index)
                {
                    return start;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>The index of the occurrence that starts at the given time, or -1.</summary>
        public int FindOccurrenceIndex(DateTime date, Appointment pattern)
        {
            int i = 0;
            foreach (DateTime start in Occurrences())
            {
                if (start == date)
                {
                    return i;
                }
                if (start > date)
                {
                    break;
                }
                i++;
            }
            return -1;
        }

        private IEnumerable<DateTime> Occurrences()
        {
            int count = 0;
            int period = Math.Max(1, info.Periodicity);
            DateTime first = info.Start;
            TimeSpan time = first.TimeOfDay;
            for (int step = 0; step < Limit; step++)
            {
                foreach (DateTime day in Days(first.Date, step, period))
                {
                    DateTime start = day.Date + time;
                    if (start < first)
                    {
                        continue;
                    }
                    if ((info.Range == RecurrenceRange.OccurrenceCount && count >= info.OccurrenceCount)
                        || (info.Range == RecurrenceRange.EndByDate && start.Date > info.End.Date))
                    {
                        yield break;
                    }
                    count++;
                    yield return start;
                }
            }
        }

        /// <summary>The days of the step-th period of the series.</summary>
        private IEnumerable<DateTime> Days(DateTime first, int step, int period)
        {
            switch (info.Type)
            {
                case RecurrenceType.Daily:
                    if (info.WeekDays == WeekDays.EveryDay || info.WeekDays == 0)
                    {
                        yield return first.AddDays(step * period);
                    }
                    else if (HasDay(first.AddDays(step)))
                    {
                        yield return first.AddDays(step);
                    }
                    break;
                case RecurrenceType.Weekly:
                    DateTime weekStart = first.AddDays(-(int)first.DayOfWeek).AddDays(7 * step * period);
                    for (int d = 0; d < 7; d++)
                    {
                        if (HasDay(weekStart.AddDays(d)))
                        {
                            yield return weekStart.AddDays(d);
                        }
                    }
                    break;
                case RecurrenceType.Monthly:
                    DateTime month = new DateTime(first.Year, first.Month, 1).AddMonths(step * period);
                    DateTime monthly;
                    if (DayInMonth(month, out monthly))
                    {
                        yield return monthly;
                    }
                    break;
                case RecurrenceType.Yearly:
                    DateTime year = new DateTime(first.Year + step * period, Math.Max(1, Math.Min(12, info.Month)), 1);
                    DateTime yearly;
                    if (DayInMonth(year, out yearly))
                    {
                        yield return yearly;
                    }
                    break;
            }
        }

        private bool HasDay(DateTime day)
        {
            return ((int)info.WeekDays & (1 << (int)day.DayOfWeek)) != 0;
        }

        private bool DayInMonth(DateTime month, out DateTime day)
        {
            int days = DateTime.DaysInMonth(month.Year, month.Month);
            if (info.WeekOfMonth == WeekOfMonth.None)
            {
                day = month.AddDays(Math.Min(info.DayNumber, days) - 1);
                return info.DayNumber >= 1;
            }
            List<DateTime> matching = Enumerable.Range(0, days).Select(d => month.AddDays(d)).Where(HasDay).ToList();
            int index = info.WeekOfMonth == WeekOfMonth.Last ? matching.Count - 1 : (int)info.WeekOfMonth - 1;
            day = index >= 0 && index < matching.Count ? matching[index] : DateTime.MinValue;
            return day != DateTime.MinValue;
        }
    }
}
