/*
 * Converts calendar entries between the DevExpress scheduler's Appointment objects and the sync
 * engine's CalendarRecord, in both directions, and decides whether two CalendarRecords differ
 * enough to need syncing. XtraScheduler2CalendarRecord reads an appointment, its recurrence
 * pattern, its exceptions and its first reminder into a record, storing times in UTC.
 * CalendarRecord2XtraScheduler writes a record's own fields onto an existing appointment in local
 * time. CalendarRecordExcep2XtraScheduler is a separate step that rebuilds exceptions on a master
 * appointment and finds occurrences through that appointment's RecurrenceInfo, so the pattern must
 * be in place first. Both directions share the frequency strings, the seven-bit day mask, the
 * Instance value -1 for the last week, and one rule for keying exceptions: local date for all-day
 * series, UTC start otherwise.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;
using DevExpress.XtraScheduler;
using System.Diagnostics;
namespace SyncEngine
{
    /// <summary>
    /// Holds only static conversion and comparison methods and constants, with no instance state,
    /// so calls can be made in any order without setup.
    /// </summary>
    public class XtraSchedulerConverter
    {
        /// <summary>
        /// These strings are written to CalendarRecord.RecurrenceType by the reader and matched by
        /// the switch in CalendarRecord2XtraScheduler. MONTHNTH and YEARNTH mark patterns tied to
        /// the Nth weekday of a month rather than a fixed day number, with the week held in
        /// Instance.
        /// </summary>
        protected const string FREQ_DAILY    = "DAILY";
        protected const string FREQ_WEEKLY   = "WEEKLY";
        protected const string FREQ_MONTHLY  = "MONTHLY";
        protected const string FREQ_YEARLY   = "YEARLY";
        protected const string FREQ_MONTHNTH = "MONTHNTH";
        protected const string FREQ_YEARNTH  = "YEARNTH";

        /// <summary>
        /// Packs the scheduler's weekday flags into the record's mask, with Sunday as bit 1 up to
        /// Saturday as bit 64. For example, Monday and Wednesday give 2 + 8 = 10, and Monday to
        /// Friday give 62. The ref value is reset to 0 first, so a value the caller passed in never
        /// leaks into the result.
        /// </summary>
        private static void XtraSchedulerWeekDays2CalendarRecordDayOfWeek(DevExpress.XtraScheduler.WeekDays weekDays, ref int nDayOfWeekMask)
        {
            nDayOfWeekMask = 0;
            if((weekDays & DevExpress.XtraScheduler.WeekDays.Sunday) > 0)
                nDayOfWeekMask |= 1;
            if((weekDays & DevExpress.XtraScheduler.WeekDays.Monday) > 0)
                nDayOfWeekMask |= 2;
            if((weekDays & DevExpress.XtraScheduler.WeekDays.Tuesday) > 0)
                nDayOfWeekMask |= 4;
            if((weekDays & DevExpress.XtraScheduler.WeekDays.Wednesday) > 0)
                nDayOfWeekMask |= 8;
            if((weekDays & DevExpress.XtraScheduler.WeekDays.Thursday) > 0)
                nDayOfWeekMask |= 16;
            if((weekDays & DevExpress.XtraScheduler.WeekDays.Friday) > 0)
                nDayOfWeekMask |= 32;
            if((weekDays & DevExpress.XtraScheduler.WeekDays.Saturday) > 0)
                nDayOfWeekMask |= 64;
        }

        /// <summary>
        /// Inverse of the packing above. Only the low seven bits are read, so a mask of -1, which
        /// has every bit set and is what non-recurring records carry, yields all seven days, while
        /// 0 yields no days at all.
        /// </summary>
        private static void CalendarRecordDayOfWeek2XtraSchedulerWeekDays(int nDayOfWeekMask, ref DevExpress.XtraScheduler.WeekDays weekDays)
        {
            weekDays = 0;
            if((nDayOfWeekMask & 1) > 0)
                weekDays |= DevExpress.XtraScheduler.WeekDays.Sunday;
            if((nDayOfWeekMask & 2) > 0)
                weekDays |= DevExpress.XtraScheduler.WeekDays.Monday;
            if((nDayOfWeekMask & 4) > 0)
                weekDays |= DevExpress.XtraScheduler.WeekDays.Tuesday;
            if((nDayOfWeekMask & 8)> 0)
                weekDays |= DevExpress.XtraScheduler.WeekDays.Wednesday;
            if((nDayOfWeekMask & 16)>0)
                weekDays |= DevExpress.XtraScheduler.WeekDays.Thursday;
            if((nDayOfWeekMask & 32)>0)
                weekDays |= DevExpress.XtraScheduler.WeekDays.Friday;
            if((nDayOfWeekMask & 64)>0)
                weekDays |= DevExpress.XtraScheduler.WeekDays.Saturday;
        }

        /// <summary>
        /// Fills the ref record from the appointment and returns true. It returns false only when
        /// converting one of its exceptions fails. UID and last-modified time come from the caller,
        /// not from the appointment. Fields that the chosen branch does not set keep whatever the
        /// record already held.
        /// </summary>
        public static bool XtraScheduler2CalendarRecord(DevExpress.XtraScheduler.Appointment xCalendar, string xCalUID, DateTime xCalLMT, ref CalendarRecord aCalendar)
        {
            // Tags the record with the application it was read from. IsDirty later checks FromApp
            // to treat exceptions from other sources differently.
            aCalendar.FromApp = CalendarRecord.FromApplication.AlririoPIM;

            // An unset start or end (MinValue) is skipped, so the record keeps its previous value
            // instead of getting a converted MinValue.
            if( xCalendar.Start != DateTime.MinValue)
                aCalendar.StartTimeUTC = xCalendar.Start.ToUniversalTime();
            if (xCalendar.End != System.DateTime.MinValue)
                aCalendar.EndTimeUTC = xCalendar.End.ToUniversalTime();            
            aCalendar.LastModifiedTimeUTC = xCalLMT;
            aCalendar.Summary = xCalendar.Subject;
            aCalendar.Description = xCalendar.Description;
            aCalendar.UID = xCalUID;
            aCalendar.Location = xCalendar.Location;
            aCalendar.Sequence = 0;
            // Sequence and transparency are constants for every record produced here; nothing on
            // the appointment feeds them.
            aCalendar.Transp = "OPAQUE";            
            aCalendar.AllDayEvent = xCalendar.AllDay;
            // Duration is stored in whole minutes, rounded by Convert.ToInt32. For example, 1 h 30
            // min gives 90.
            aCalendar.Duration = Convert.ToInt32(xCalendar.Duration.TotalMinutes);
            // Tracks whether the pattern is one the record can express. It is reset to false for
            // minutely and hourly series, so the clean-up block after the switch wipes the pattern
            // fields.
            bool boolIsRecurring=false;
            // Only the master of a series is read as recurring. Occurrences marked as exceptions
            // go through as single events, which is how the recursive call for each exception
            // below treats them.
            if (xCalendar.IsException == false && xCalendar.IsRecurring)
            {
                boolIsRecurring= true;
                aCalendar.IsRecurring = true;

                DevExpress.XtraScheduler.RecurrenceInfo pRecurrenceInfo = xCalendar.RecurrenceInfo;
                // The pattern's AllDay flag overrides the value taken from the appointment just
                // above.
                aCalendar.AllDayEvent = pRecurrenceInfo.AllDay;
                if (pRecurrenceInfo.Start != DateTime.MinValue)
                    aCalendar.PatternStartDate = pRecurrenceInfo.Start.ToUniversalTime();
                // EndByDate fills PatternEndDate and OccurrenceCount fills Occurrences. NoEndDate
                // sets neither. CalendarRecord2XtraScheduler reads the range back by testing
                // PatternEndDate against MinValue first, then Occurrences against -1.
                switch(pRecurrenceInfo.Range)
                {
                    case DevExpress.XtraScheduler.RecurrenceRange.EndByDate:
                        aCalendar.PatternEndDate = pRecurrenceInfo.End.ToUniversalTime();
                        break;
                    case DevExpress.XtraScheduler.RecurrenceRange.OccurrenceCount:
                        aCalendar.Occurrences = pRecurrenceInfo.OccurrenceCount;
                        break;
                    case DevExpress.XtraScheduler.RecurrenceRange.NoEndDate:
                        break;
                }
                int DayOfWeekMask = 0;
                switch(pRecurrenceInfo.Type)
                {
                    // Minutely and hourly series have no frequency string here. Clearing the flag
                    // makes the block at the end reset IsRecurring and the pattern fields, so such
                    // a series leaves as a single event even though IsRecurring was set true
                    // above.
                    case DevExpress.XtraScheduler.RecurrenceType.Minutely:
                        boolIsRecurring = false;
                        break;
                    case DevExpress.XtraScheduler.RecurrenceType.Hourly:
                        boolIsRecurring = false;
                        break;
                    case DevExpress.XtraScheduler.RecurrenceType.Daily:
                        aCalendar.RecurrenceType = FREQ_DAILY;
                        // A daily series limited to Monday through Friday is stored with interval
                        // 1 whatever its Periodicity. For example, a weekday-only series with
                        // Periodicity 3 still gets Interval 1.
                        if (pRecurrenceInfo.WeekDays == (DevExpress.XtraScheduler.WeekDays.Monday |
                                                          DevExpress.XtraScheduler.WeekDays.Tuesday |
                                                          DevExpress.XtraScheduler.WeekDays.Wednesday |
                                                          DevExpress.XtraScheduler.WeekDays.Thursday |
                                                          DevExpress.XtraScheduler.WeekDays.Friday))
                        {
                            aCalendar.Interval = 1;
                        }
                        else
                        {
                            aCalendar.Interval = pRecurrenceInfo.Periodicity;
                        }
                        // The mask is written only when the days are not all seven. A plain
                        // every-day series leaves DayOfWeekMask as the record already had it,
                        // while Monday to Friday writes 62.
                        if (pRecurrenceInfo.WeekDays != (DevExpress.XtraScheduler.WeekDays.Monday |
                                                          DevExpress.XtraScheduler.WeekDays.Tuesday |
                                                          DevExpress.XtraScheduler.WeekDays.Wednesday |
                                                          DevExpress.XtraScheduler.WeekDays.Thursday |
                                                          DevExpress.XtraScheduler.WeekDays.Friday |
                                                          DevExpress.XtraScheduler.WeekDays.Saturday |
                                                          DevExpress.XtraScheduler.WeekDays.Sunday))
                        {
                            XtraSchedulerWeekDays2CalendarRecordDayOfWeek(pRecurrenceInfo.WeekDays, ref DayOfWeekMask);
                            aCalendar.DayOfWeekMask = DayOfWeekMask;
                        }
                        break;
                    case DevExpress.XtraScheduler.RecurrenceType.Weekly:
                        // Weekly keeps Periodicity as the interval and all selected weekdays in
                        // the mask.
                        aCalendar.RecurrenceType = FREQ_WEEKLY;
                        aCalendar.Interval = pRecurrenceInfo.Periodicity;
                        XtraSchedulerWeekDays2CalendarRecordDayOfWeek(pRecurrenceInfo.WeekDays, ref DayOfWeekMask);
                        aCalendar.DayOfWeekMask = DayOfWeekMask;
                        // Both the event start and the pattern start move to the first day on or
                        // after RecurrenceInfo.Start whose weekday is in the pattern. This
                        // replaces the StartTimeUTC taken from the appointment's Start above. For
                        // example, a Tuesday start with Monday and Thursday selected lands on
                        // Thursday, two days later, at the same time of day.
                        aCalendar.StartTimeUTC = FindFirstOccurDate(pRecurrenceInfo.Start, pRecurrenceInfo.WeekDays).ToUniversalTime();
                        aCalendar.PatternStartDate = FindFirstOccurDate(pRecurrenceInfo.Start, pRecurrenceInfo.WeekDays).ToUniversalTime();
                        break;
                    case DevExpress.XtraScheduler.RecurrenceType.Monthly:
                        aCalendar.Interval = pRecurrenceInfo.Periodicity;
                        // WeekOfMonth None means a fixed day number such as the 15th, stored as
                        // MONTHLY with DayOfMonth. Any other value means the Nth weekday, stored
                        // as MONTHNTH with the day mask and Instance 1 to 4, or -1 for the last
                        // week.
                        if (pRecurrenceInfo.WeekOfMonth == DevExpress.XtraScheduler.WeekOfMonth.None)
                        {
                            aCalendar.RecurrenceType = FREQ_MONTHLY;
                            aCalendar.DayOfMonth = pRecurrenceInfo.DayNumber;
                        }
                        else
                        {
                            aCalendar.RecurrenceType = FREQ_MONTHNTH;
                            XtraSchedulerWeekDays2CalendarRecordDayOfWeek(pRecurrenceInfo.WeekDays, ref DayOfWeekMask);
                            aCalendar.DayOfWeekMask = DayOfWeekMask;
                            // The None case cannot be reached here because the branch above
                            // already handled it. The other weeks map to their ordinal.
                            switch (pRecurrenceInfo.WeekOfMonth)
                            {
                                case DevExpress.XtraScheduler.WeekOfMonth.None:
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.First:
                                    aCalendar.Instance = 1;
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.Second:
                                    aCalendar.Instance = 2;
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.Third:
                                    aCalendar.Instance = 3;
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.Fourth:
                                    aCalendar.Instance = 4;
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.Last:
                                    // The last week of the month is stored as Instance -1;
                                    // CalendarRecord2XtraScheduler reads -1 back as Last.
                                    aCalendar.Instance = -1;    // Instance=-1 is before (My code convention)
                                    break;
                            }
                            
                        }
                        break;
                    case DevExpress.XtraScheduler.RecurrenceType.Yearly:
                        // Yearly follows the monthly shape, with MonthOfYear always copied from
                        // the pattern's Month.
                        aCalendar.Interval = pRecurrenceInfo.Periodicity;
                        aCalendar.MonthOfYear = pRecurrenceInfo.Month;
                        // A fixed day in a fixed month becomes YEARLY with DayOfMonth. An Nth
                        // weekday in that month becomes YEARNTH with the mask and Instance.
                        if (pRecurrenceInfo.WeekOfMonth == DevExpress.XtraScheduler.WeekOfMonth.None)
                        {
                            aCalendar.RecurrenceType = FREQ_YEARLY;
                            aCalendar.DayOfMonth = pRecurrenceInfo.DayNumber;
                        }
                        else
                        {
                            aCalendar.RecurrenceType = FREQ_YEARNTH;
                            XtraSchedulerWeekDays2CalendarRecordDayOfWeek(pRecurrenceInfo.WeekDays, ref DayOfWeekMask);
                            aCalendar.DayOfWeekMask = DayOfWeekMask;
                            switch (pRecurrenceInfo.WeekOfMonth)
                            {
                                case DevExpress.XtraScheduler.WeekOfMonth.None:
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.First:
                                    aCalendar.Instance = 1;
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.Second:
                                    aCalendar.Instance = 2;
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.Third:
                                    aCalendar.Instance = 3;
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.Fourth:
                                    aCalendar.Instance = 4;
                                    break;
                                case DevExpress.XtraScheduler.WeekOfMonth.Last:
                                    // The last week again maps to -1, matching the monthly branch
                                    // and the reverse mapping.
                                    aCalendar.Instance = -1;    // Instance=-1 is before (My code convention)
                                    break;
                            }
                        }
                        break;
                }
                #region Add Recurrence Exception for Recurrence
                // Each exception of the series is converted into its own record and attached with
                // the original slot time it replaces.
                if (xCalendar.HasExceptions)
                {
                    DevExpress.XtraScheduler.AppointmentBaseCollection appointments = xCalendar.GetExceptions();
                    foreach (Appointment appExceptionBase in appointments)
                    {

                        // A fresh record per exception, converted with an empty UID and MinValue
                        // as last-modified time, since only the master carries those.
                        CalendarRecord aCalenarException = new CalendarRecord();
                        // A failure on any exception aborts the whole conversion with false.
                        // aCalendar keeps the fields set so far and any exceptions already added.
                        if (!XtraScheduler2CalendarRecord(appExceptionBase, string.Empty, DateTime.MinValue, ref aCalenarException))
                        {
                            TelriRen.Log.WriteLog("XtraScheduler2CalendarRecord", TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + @", Fail to XtraScheduler2CalendarRecord with AppointmentException.");
                            return false;
                        }
                        // The exception record is forced non-recurring, so writing it back through
                        // CalendarRecord2XtraScheduler skips the recurrence branch.
                        aCalenarException.IsRecurring = false;
                        CalendarRecord.RecurrenceException recurrenceException = new CalendarRecord.RecurrenceException();
                        recurrenceException.ExceptionCalendarRecord = aCalenarException;
                        // Deleted occurrences are only flagged. Changed ones carry their converted
                        // fields in ExceptionCalendarRecord.
                        recurrenceException.Deleted = appExceptionBase.Type == AppointmentType.DeletedOccurrence ? true : false;
                        // The calculator rebuilt from the exception's pattern gives the start the
                        // occurrence would have had at its RecurrenceIndex. The key is therefore
                        // the original slot, not the moved start time.
                        OccurrenceCalculator occCalc = OccurrenceCalculator.CreateInstance(appExceptionBase.RecurrencePattern.RecurrenceInfo);
                        // All-day exceptions keep the local date with no time; timed ones are kept
                        // in UTC. CalendarRecordExcep2XtraScheduler and IsDirty rely on this rule.
                        if (xCalendar.AllDay)
                        {
                            recurrenceException.OriginalDateTime = occCalc.CalcOccurrenceStartTime(appExceptionBase.RecurrenceIndex).Date;
                        }
                        else
                        {
                            recurrenceException.OriginalDateTime = occCalc.CalcOccurrenceStartTime(appExceptionBase.RecurrenceIndex).ToUniversalTime();
                        }

                        // The list is appended to and never cleared here, so exceptions already
                        // present in aCalendar.RecurrenceExceptions stay alongside these.
                        aCalendar.RecurrenceExceptions.Add(recurrenceException);//add RepurrenceException
                    }
                }
                #endregion
            }
            // Clears the pattern with sentinels: MinValue dates, -1 numbers and an empty
            // frequency. This runs for single events, exception appointments and minutely or
            // hourly series. MinValue PatternEndDate together with Occurrences -1 is what the
            // reverse mapping reads as no end date.
            if (boolIsRecurring == false)
            {
                aCalendar.IsRecurring = false;
                aCalendar.PatternStartDate = DateTime.MinValue;
                aCalendar.PatternEndDate = DateTime.MinValue;
                aCalendar.MonthOfYear = -1;
                aCalendar.DayOfMonth = -1;
                aCalendar.DayOfWeekMask = -1;
                aCalendar.Interval = -1;
                aCalendar.Occurrences = -1;
                aCalendar.RecurrenceType = string.Empty;
            }
            // Defaults mean no reminder. They are replaced only if the appointment has one.
            aCalendar.ReminderSet = false;
            aCalendar.ReminderMinutesBeforeSet = -1;


            
            if (xCalendar.HasReminder)
            {
                // Only the first reminder is copied; the loop breaks after it. Minutes are rounded
                // as Duration is, so 15 minutes before start gives 15.
                foreach(Reminder pReMinder in xCalendar.Reminders)
                {
                    aCalendar.ReminderSet = true;
                    TimeSpan ReinderBefore = pReMinder.TimeBeforeStart;
                    aCalendar.ReminderMinutesBeforeSet = Convert.ToInt32(ReinderBefore.TotalMinutes);
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the record's fields to an existing appointment inside BeginUpdate and EndUpdate,
        /// converting UTC times to local. Text fields pass through the line-ending normalizer.
        /// Recurrence fields are written only when IsRecurring is set, and then the appointment
        /// must already have a RecurrenceInfo or the method returns false. Exceptions are not
        /// touched here; CalendarRecordExcep2XtraScheduler handles them.
        /// </summary>
        public static bool CalendarRecord2XtraScheduler(CalendarRecord aCalendar, ref DevExpress.XtraScheduler.Appointment xCalendar)
        {
            xCalendar.BeginUpdate();
            xCalendar.AllDay = aCalendar.AllDayEvent;
            // MinValue means unset, so the appointment keeps its current start or end.
            if (DateTime.MinValue != aCalendar.StartTimeUTC)
                xCalendar.Start = aCalendar.StartTimeUTC.ToLocalTime();
            if (DateTime.MinValue != aCalendar.EndTimeUTC)
                xCalendar.End = aCalendar.EndTimeUTC.ToLocalTime();
            // Text is normalized so that every bare newline becomes a carriage return plus newline
            // before it reaches the appointment.
            xCalendar.Subject = AlririoPIMStringFormatting(aCalendar.Summary);
            xCalendar.Description = AlririoPIMStringFormatting(aCalendar.Description);
            xCalendar.Location = AlririoPIMStringFormatting(aCalendar.Location);
            // Minutes become ticks at 10,000,000 ticks per second. For example, 90 gives 90 × 60 ×
            // 10,000,000 = 54,000,000,000 ticks, which is 1 h 30 min. The cast to long before
            // multiplying keeps large minute counts from overflowing int. Zero or negative
            // durations are ignored.
            if(aCalendar.Duration>0)
                xCalendar.Duration = new TimeSpan(((long)aCalendar.Duration * 60 * 10000000));
            if (aCalendar.IsRecurring)
            {
                // A recurring record cannot be applied to an appointment that has no recurrence
                // object to fill.
                if (xCalendar.RecurrenceInfo==null)
                {
                    Console.WriteLine("Have Recurrence but RecurrenceInfo = null. Error using in AppointmentNew!");
                    return false;
                }
                DevExpress.XtraScheduler.RecurrenceInfo pRecurrenceInfo = xCalendar.RecurrenceInfo;
                pRecurrenceInfo.AllDay = aCalendar.AllDayEvent;
                if (DateTime.MinValue != aCalendar.PatternStartDate)
                    pRecurrenceInfo.Start = aCalendar.PatternStartDate.ToLocalTime();
                // The range is chosen by precedence. A set PatternEndDate wins, then any
                // Occurrences above -1, including 0, and otherwise the series has no end.
                if (DateTime.MinValue != aCalendar.PatternEndDate)
                {
                    pRecurrenceInfo.Range = DevExpress.XtraScheduler.RecurrenceRange.EndByDate;
                    pRecurrenceInfo.End = aCalendar.PatternEndDate.ToLocalTime();
                }
                else if(aCalendar.Occurrences > -1)
                {
                    pRecurrenceInfo.Range = DevExpress.XtraScheduler.RecurrenceRange.OccurrenceCount;
                    pRecurrenceInfo.OccurrenceCount = aCalendar.Occurrences;
                }
                else
                {
                    pRecurrenceInfo.Range = DevExpress.XtraScheduler.RecurrenceRange.NoEndDate;
                }
                // Accumulator filled by the mask helper through ref, and reused by whichever
                // branch runs.
                DevExpress.XtraScheduler.WeekDays WeekDaysPatern = 0;
                switch(aCalendar.RecurrenceType)
                {
                    case FREQ_DAILY:
                        pRecurrenceInfo.Type = DevExpress.XtraScheduler.RecurrenceType.Daily;
                        // An interval of 0 or below is treated as 1. Every branch below applies
                        // the same rule.
                        pRecurrenceInfo.Periodicity = (aCalendar.Interval <= 0 ? 1 : aCalendar.Interval);
                        CalendarRecordDayOfWeek2XtraSchedulerWeekDays(aCalendar.DayOfWeekMask, ref WeekDaysPatern);
                        // A daily mask of Saturday only, Sunday only, or both becomes the weekend
                        // pair.
                        switch (WeekDaysPatern)
                        {
                            case DevExpress.XtraScheduler.WeekDays.Saturday:
                            case DevExpress.XtraScheduler.WeekDays.Sunday:
                            case (DevExpress.XtraScheduler.WeekDays.Sunday | DevExpress.XtraScheduler.WeekDays.Saturday):	// Google Calendar Recurrence of daily pattern of COUNT on every Sunday and Saturday
                                pRecurrenceInfo.WeekDays = (DevExpress.XtraScheduler.WeekDays.Sunday | DevExpress.XtraScheduler.WeekDays.Saturday);
                                break;
                            default:
                                // Any other day set between Sunday and the Monday-to-Friday
                                // combination becomes Monday to Friday; for example, Monday and
                                // Tuesday give all five weekdays. Everything else, including an
                                // empty mask of 0, a mask of -1, or weekdays mixed with Saturday,
                                // becomes every day.
                                if (WeekDaysPatern > DevExpress.XtraScheduler.WeekDays.Sunday && WeekDaysPatern <= (DevExpress.XtraScheduler.WeekDays.Monday | DevExpress.XtraScheduler.WeekDays.Tuesday | DevExpress.XtraScheduler.WeekDays.Wednesday | DevExpress.XtraScheduler.WeekDays.Thursday | DevExpress.XtraScheduler.WeekDays.Friday))
                                {
                                    pRecurrenceInfo.WeekDays = (DevExpress.XtraScheduler.WeekDays.Monday | DevExpress.XtraScheduler.WeekDays.Tuesday | DevExpress.XtraScheduler.WeekDays.Wednesday | DevExpress.XtraScheduler.WeekDays.Thursday | DevExpress.XtraScheduler.WeekDays.Friday);
                                }
                                else
                                {
                                    pRecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.EveryDay;
                                }
                                break;
                        }
                        break;
                    case FREQ_WEEKLY:
                        pRecurrenceInfo.Type = DevExpress.XtraScheduler.RecurrenceType.Weekly;
                        pRecurrenceInfo.Periodicity = (aCalendar.Interval <= 0 ? 1 : aCalendar.Interval);
                        CalendarRecordDayOfWeek2XtraSchedulerWeekDays(aCalendar.DayOfWeekMask, ref WeekDaysPatern);
                        // Weekly copies the mask's days exactly, with no rounding to a standard
                        // set.
                        pRecurrenceInfo.WeekDays = WeekDaysPatern;
                        break;
                    case FREQ_MONTHNTH:
                        pRecurrenceInfo.Type = DevExpress.XtraScheduler.RecurrenceType.Monthly;
                        // Nth-weekday monthly uses the shared interval rule before the week and
                        // days are decided.
                        pRecurrenceInfo.Periodicity = (aCalendar.Interval <= 0 ? 1 : aCalendar.Interval);
                        // For Nth-weekday patterns the week and days are set only when Instance is
                        // positive or -1, which stands for the last week.
                        if (aCalendar.Instance > 0 || aCalendar.Instance == -1)
                        {
                            // Instance 1 to 4 and -1 map to a week. Any other positive number,
                            // such as 5, falls to None.
                            switch (aCalendar.Instance)
                            {
                                case 1:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.First;
                                    break;
                                case 2:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.Second;
                                    break;
                                case 3:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.Third;
                                    break;
                                case 4:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.Fourth;
                                    break;
                                case -1:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.Last;
                                    break;
                                default:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.None;
                                    break;
                            }
                            // The weekdays come from the mask and apply only together with a week
                            // set just above.
                            CalendarRecordDayOfWeek2XtraSchedulerWeekDays(aCalendar.DayOfWeekMask, ref WeekDaysPatern);
                            pRecurrenceInfo.WeekDays = WeekDaysPatern;
                        }
                        break;
                    case FREQ_MONTHLY:
                        pRecurrenceInfo.Type = DevExpress.XtraScheduler.RecurrenceType.Monthly;
                        pRecurrenceInfo.Periodicity = (aCalendar.Interval <= 0 ? 1 : aCalendar.Interval);
                        // A missing day number falls back to the local day of PatternStartDate.
                        // For example, a pattern starting on the 15th gives DayNumber 15.
                        if(aCalendar.DayOfMonth>0)
                            pRecurrenceInfo.DayNumber = aCalendar.DayOfMonth;
                        else
                            pRecurrenceInfo.DayNumber = aCalendar.PatternStartDate.ToLocalTime().Day;
                        // WeekOfMonth None tells the scheduler to use DayNumber rather than a
                        // weekday rule.
                        pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.None;
                        break;
                    case FREQ_YEARNTH:
                        pRecurrenceInfo.Type = DevExpress.XtraScheduler.RecurrenceType.Yearly;
                        pRecurrenceInfo.Periodicity = (aCalendar.Interval <= 0 ? 1 : aCalendar.Interval);
                        // YEARNTH sets month, week and days only for Instance above 0 or -1. Other
                        // values leave those pattern fields as they were.
                        if (aCalendar.Instance > 0 || aCalendar.Instance == -1)
                        {
                            // A missing month falls back to PatternStartDate's month, read from
                            // the UTC value without local conversion.
                            if(aCalendar.MonthOfYear>0)
                                pRecurrenceInfo.Month = aCalendar.MonthOfYear;
                            else
                                pRecurrenceInfo.Month = aCalendar.PatternStartDate.Month;
                            switch (aCalendar.Instance)
                            {
                                case 1:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.First;
                                    break;
                                case 2:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.Second;
                                    break;
                                case 3:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.Third;
                                    break;
                                case 4:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.Fourth;
                                    break;
                                case -1:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.Last;
                                    break;
                                default:
                                    pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.None;
                                    break;
                            }
                            CalendarRecordDayOfWeek2XtraSchedulerWeekDays(aCalendar.DayOfWeekMask, ref WeekDaysPatern);
                            pRecurrenceInfo.WeekDays = WeekDaysPatern;
                        }
                        break;
                    case FREQ_YEARLY:
                        pRecurrenceInfo.Type = DevExpress.XtraScheduler.RecurrenceType.Yearly;
                        pRecurrenceInfo.Periodicity = (aCalendar.Interval <= 0 ? 1 : aCalendar.Interval);
                        // Fixed-date yearly uses the same fallbacks: month from PatternStartDate,
                        // day from its local day.
                        if (aCalendar.MonthOfYear > 0)
                            pRecurrenceInfo.Month = aCalendar.MonthOfYear;
                        else
                            pRecurrenceInfo.Month = aCalendar.PatternStartDate.Month;
                        if (aCalendar.DayOfMonth > 0)
                            pRecurrenceInfo.DayNumber = aCalendar.DayOfMonth;
                        else
                            pRecurrenceInfo.DayNumber = aCalendar.PatternStartDate.ToLocalTime().Day;
                        pRecurrenceInfo.WeekOfMonth = DevExpress.XtraScheduler.WeekOfMonth.None;
                        break;
                }
            }
             // A reminder is applied only when it is flagged and its minutes are above 0.
             // Otherwise any existing reminder is switched off, so ReminderSet with 0 minutes
             // removes it.
             if (aCalendar.ReminderSet && aCalendar.ReminderMinutesBeforeSet > 0)
            {
                Reminder pReMinder = null;
                if (xCalendar.HasReminder == false)
                {
                    xCalendar.HasReminder = true;
                }
                // The reminder object is read after HasReminder is forced on, and its lead time
                // uses the same minutes-to-ticks conversion as Duration.
                pReMinder = xCalendar.Reminder;
                pReMinder.TimeBeforeStart = new TimeSpan(((long)aCalendar.ReminderMinutesBeforeSet * 60 * 10000000));
            }
            else if (xCalendar.HasReminder == true)
            {
                xCalendar.HasReminder = false;
            }
            // Closes the update begun at the top of the method.
            xCalendar.EndUpdate();
            return true;
        }
        /// <summary>
        /// Rebuilds a master appointment's exceptions from the record. For each one it restores any
        /// existing exception in that slot, finds the occurrence index, and creates a deleted or
        /// changed occurrence. Exceptions that cannot be placed are removed from aCalendar and
        /// ForceSyncBack is set, so the caller can tell the record changed. It returns false only
        /// when the scheduler returns no exception object or copying the fields fails. An empty
        /// list returns true without opening an update.
        /// </summary>
        public static bool CalendarRecordExcep2XtraScheduler(ref CalendarRecord aCalendar, ref DevExpress.XtraScheduler.Appointment xCalendar)
        {
            List<CalendarRecord.RecurrenceException> exceptionList = aCalendar.RecurrenceExceptions;
            if (exceptionList.Count > 0)
            {
                xCalendar.BeginUpdate();
                // Walks from the end, so removing the current item at i only shifts items already
                // visited and the remaining indices stay valid.
                for (int i = exceptionList.Count - 1; i > -1; i--)
                {

                    CalendarRecord.RecurrenceException recurrenceException = exceptionList[i];
                    // Built from the master's RecurrenceInfo, so CalcOccurrenceStartTime and
                    // FindOccurrenceIndex use the series' own pattern.
                    DevExpress.XtraScheduler.OccurrenceCalculator occCalucator = DevExpress.XtraScheduler.OccurrenceCalculator.CreateInstance(xCalendar.RecurrenceInfo);
                    #region restore deleted exception if exception is already exist
                    // An existing exception for the same original slot is restored to a plain
                    // occurrence first, so a new exception can be created at that index. Only the
                    // first match is restored.
                    if (xCalendar.HasExceptions)
                    {
                        DevExpress.XtraScheduler.AppointmentBaseCollection appointments = xCalendar.GetExceptions();
                        foreach (Appointment appExceptionBase in appointments)
                        {

                            bool isSameOccurence = false;
                            if (xCalendar.AllDay)
                            {
                                // All-day exceptions are keyed by local date, timed ones by UTC
                                // start, the same way XtraScheduler2CalendarRecord fills
                                // OriginalDateTime; both sides must keep this rule or no match is
                                // found.
                                isSameOccurence = recurrenceException.OriginalDateTime == occCalucator.CalcOccurrenceStartTime(appExceptionBase.RecurrenceIndex).Date;
                            }
                            else
                            {
                                isSameOccurence = recurrenceException.OriginalDateTime == occCalucator.CalcOccurrenceStartTime(appExceptionBase.RecurrenceIndex).ToUniversalTime();
                            }
                            if (isSameOccurence)
                            {
                                appExceptionBase.RestoreOccurrence();
                                break;
                            }
                        }
                    }
                    #endregion
                    // FindOccurrenceIndex is given local time. All-day keys are already local
                    // dates, and timed keys are converted from UTC. A result of -1 means the
                    // pattern has no occurrence starting at that time.
                    int eIndex = xCalendar.AllDay ? occCalucator.FindOccurrenceIndex(recurrenceException.OriginalDateTime, xCalendar) : occCalucator.FindOccurrenceIndex(recurrenceException.OriginalDateTime.ToLocalTime(), xCalendar);
                    if (eIndex == -1)
                    {
                        TelriRen.Log.WriteLog("CalendarRecordExcep2XtraScheduler", TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + @", Cannot find the occurrence index with the start time: " + recurrenceException.OriginalDateTime.ToLocalTime().ToString());
                        #region restore deleted exception if exception is already exist
                        // If no occurrence is found, the match is loosened to the same calendar
                        // day, compared as short date strings in local time. Any existing
                        // exception on that day is restored even if its time differs.
                        if (xCalendar.HasExceptions)
                        {
                            DevExpress.XtraScheduler.AppointmentBaseCollection appointments = xCalendar.GetExceptions();
                            foreach (Appointment appExceptionBase in appointments)
                            {
                                bool isSameOccurence = false;
                                if (!xCalendar.AllDay)
                                {
                                    isSameOccurence = recurrenceException.OriginalDateTime.ToLocalTime().ToShortDateString() == occCalucator.CalcOccurrenceStartTime(appExceptionBase.RecurrenceIndex).ToLocalTime().ToShortDateString();
                                }
                                else
                                {
                                    isSameOccurence = recurrenceException.OriginalDateTime.ToShortDateString() == occCalucator.CalcOccurrenceStartTime(appExceptionBase.RecurrenceIndex).ToShortDateString();
                                }
                                if (isSameOccurence)
                                {
                                    appExceptionBase.RestoreOccurrence();
                                    break;
                                }
                            }
                        }
                        #endregion


                        // The exception is dropped from the record and ForceSyncBack is set, then
                        // the loop moves on to the next item.
                        aCalendar.RecurrenceExceptions.Remove(recurrenceException);
                        aCalendar.ForceSyncBack = true;
                        continue;
                    }
                    try
                    {
                        if (recurrenceException.Deleted) //new EXDATE for deletion
                        {
                            // A deleted occurrence at eIndex hides that slot of the series.
                            Appointment deletedException = xCalendar.CreateException(AppointmentType.DeletedOccurrence, eIndex);
                            if (deletedException == null)
                            {
                                TelriRen.Log.WriteLog("CalendarRecordExcep2XtraScheduler", TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + @", Cannot create the deleted exception with index: " + eIndex);
                                return false;
                            }
                            string originalDescription = deletedException.Description;
                            deletedException.Description = "Deleted";
                            deletedException.Description = originalDescription;
                        }
                        else//create RecurrenceException with original ce, and incorporate diff.
                        {
                            // A changed occurrence is created at eIndex and then receives the
                            // exception's own fields. Records built by
                            // XtraScheduler2CalendarRecord have IsRecurring false, so only plain
                            // fields and the reminder are applied.
                            Appointment occException = xCalendar.CreateException(AppointmentType.ChangedOccurrence, eIndex);
                            if (occException == null)
                            {
                                TelriRen.Log.WriteLog("CalendarRecordExcep2XtraScheduler", TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + @", Cannot create the exception with index: " + eIndex);
                                return false;
                            }
                            if (false == CalendarRecord2XtraScheduler(recurrenceException.ExceptionCalendarRecord, ref occException))
                            {
                                TelriRen.Log.WriteLog("CalendarRecordExcep2XtraScheduler", TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + @", Fail to CalendarRecord2XtraScheduler with ExceptionCalendarRecord.");
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Anything thrown while creating or filling the exception is logged with
                        // index and time. The exception is then removed from the record with
                        // ForceSyncBack set, and the loop continues with the remaining items.
                        TelriRen.Log.WriteLog("CalendarRecordExcep2XtraScheduler", TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + @", find the occurrence index: " + eIndex + @", but cannot create exception, start time: " + recurrenceException.OriginalDateTime.ToLocalTime().ToString());
                        TelriRen.Log.WriteLog("CalendarRecordExcep2XtraScheduler", TelriRen.Level.Error,
                            MethodBase.GetCurrentMethod().Name + @", detailed Exception: " + ex.Message + "\r\n" +
                            "StackTrace: " + ex.StackTrace + "\r\n" +
                            "InnerException: " + (ex.InnerException == null ? "" : ex.InnerException.Message) + "\r\n" +
                            "InnerStackTrace: " + (ex.InnerException == null ? "" : ex.InnerException.StackTrace));
                        aCalendar.RecurrenceExceptions.Remove(recurrenceException);
                        aCalendar.ForceSyncBack = true;
                    }
                }
                // Reached after every item has been handled or dropped. The early false returns
                // inside the loop leave before this line.
                xCalendar.EndUpdate();
            }
            return true;
        }
        /// <summary>
        /// Returns true as soon as one tracked difference is found, logging which one, and false
        /// when all checks pass. Null input throws. The checks run in this order: recurring flag,
        /// recurrence pattern and dates, reminders, the master's text and times, exceptions. When
        /// both records have OnlyCalName set, the result is false whatever the names and
        /// descriptions say, since both branches return false.
        /// </summary>
        public static bool IsDirty(CalendarRecord original, CalendarRecord updated)
        {
            if (original == null || updated == null)
            {
                throw new ArgumentNullException("Input original or updated is null.");
            }

            if (original.OnlyCalName && updated.OnlyCalName)
            {
                if (string.Equals(original.CalName, updated.CalName, StringComparison.InvariantCultureIgnoreCase) && string.Equals(original.CalDesc, updated.CalDesc, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                else
                {
                    return false;
                }

            }
            int i;
            // A series on one side and a single event on the other always counts as a change.
            if (original.IsRecurring != updated.IsRecurring)
            {
                TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=>original.IsRecurring: " + original.IsRecurring.ToString() + ",updated.IsRecurring: " + updated.IsRecurring.ToString());
                return true;
            }
            if (original.IsRecurring && updated.IsRecurring)
            {
                // EqualsRecurrence, called on the original, compares the two pattern definitions.
                // Date bounds are checked separately below.
                if (false == original.EqualsRecurrence(original, updated))
                {
                    TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Recurrence in original is different from updated");
                    return true;
                }
                // Pattern bounds are compared by date part only. For example, 09:00 and 10:00 on
                // the same day count as equal.
                if ((original.PatternStartDate.Date.CompareTo(updated.PatternStartDate.Date) != 0) ||
                    (original.PatternEndDate.Date.CompareTo(updated.PatternEndDate.Date) != 0))
                {
                    TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=>original.PatternStartDate: " + original.PatternStartDate.ToLocalTime().ToString() + ",original.PatternEndDate: " + original.PatternEndDate.ToLocalTime().ToString() + ",updated.PatternStartDate: " + updated.PatternStartDate.ToLocalTime().ToString() + ",updated.PatternEndDate: " + updated.PatternEndDate.ToLocalTime().ToString());
                    return true;
                }
            }
            // A change of the reminder flag is dirty. Minutes are compared only when both sides
            // have a reminder, so when both are off their minutes are ignored.
            if (original.ReminderSet != updated.ReminderSet)
            {
                TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=>original.ReminderSet: " + original.ReminderSet.ToString() + ",updated.ReminderSet: " + updated.ReminderSet.ToString());
                return true;
            }
            else if (original.ReminderSet && updated.ReminderSet)
            {
                if (original.ReminderMinutesBeforeSet != updated.ReminderMinutesBeforeSet)
                {
                    TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=>original.ReminderMinutesBeforeSet: " + original.ReminderMinutesBeforeSet.ToString() + ",updated.ReminderMinutesBeforeSet: " + updated.ReminderMinutesBeforeSet.ToString());
                    return true;
                }
            }

            // The master's summary, description, location, all-day flag and exact times.
            if (IsOccurrenceDirty(original, updated))
            {
                return true;
            }

            // Any exceptions on an updated record whose source is FromApplication.Google make it
            // dirty, whatever they contain.
            if (updated.RecurrenceExceptions.Count > 0 && updated.FromApp == CalendarRecord.FromApplication.Google)
            {
                TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=> updated.RecurrenceExceptions.Count: " + updated.RecurrenceExceptions.Count.ToString() + ", updated.FromApp == CalendarRecord.FromApplication.Google");
                return true;
            }

            // Differing exception counts are dirty. With equal counts, each updated exception must
            // then find a partner below.
            if (original.RecurrenceExceptions.Count != updated.RecurrenceExceptions.Count)
            {
                TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=> original.RecurrenceExceptions.Count: " + original.RecurrenceExceptions.Count.ToString() + ", updated.RecurrenceExceptions.Count: " + updated.RecurrenceExceptions.Count.ToString());
                return true;
            }

            for (i = 0; i < updated.RecurrenceExceptions.Count; i++)
            {
                int origOneIndex = -1;
                
                // Matches by OriginalDateTime formatted to the minute for timed series, or to the
                // day for all-day ones, as decided by original.AllDayEvent. For example, 10:30:00
                // and 10:30:45 match. The T is a literal. FindIndex runs the delegate before i
                // changes, so it reads the current updated item. The first match wins.
                origOneIndex = original.RecurrenceExceptions.FindIndex(delegate(CalendarRecord.RecurrenceException compareItem)
                {
                    if (!original.AllDayEvent)
                    {
                        return compareItem.OriginalDateTime.ToString("yyyyMMddTHHmm") == updated.RecurrenceExceptions[i].OriginalDateTime.ToString("yyyyMMddTHHmm");
                    }
                    else
                    {
                        return compareItem.OriginalDateTime.ToString("yyyyMMdd") == updated.RecurrenceExceptions[i].OriginalDateTime.ToString("yyyyMMdd");
                    }
                });
                if (origOneIndex < 0)
                {
                    TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=> Cannot find the occurence of the exception from updated in original.");
                    return true;
                }
                // A deletion in the update needs a deletion in the original. An update that is not
                // deleted is compared field by field with IsOccurrenceDirty, whatever the
                // original's Deleted flag.
                if (updated.RecurrenceExceptions[i].Deleted)
                {
                    if (!original.RecurrenceExceptions[origOneIndex].Deleted)
                    {
                        TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=> original.RecurrenceExceptions[origOneIndex].Deleted: " + original.RecurrenceExceptions[origOneIndex].Deleted.ToString() + ", updated.RecurrenceExceptions[i].Deleted: " + updated.RecurrenceExceptions[i].Deleted.ToString());
                        return true;
                    }
                }
                else
                {
                    if (IsOccurrenceDirty(original.RecurrenceExceptions[origOneIndex].ExceptionCalendarRecord, updated.RecurrenceExceptions[i].ExceptionCalendarRecord))
                    {
                        return true;
                    }
                }

            }
            // Every tracked field and every exception matched.
            return false;
        }

        /// <summary>
        /// Compares the per-occurrence fields shared by masters and exceptions: summary,
        /// description and location through the original's EqualsStringValue, then the all-day flag
        /// and exact UTC start and end. Any mismatch is logged and returns true. Recurrence and
        /// reminders are not looked at here.
        /// </summary>
        private static bool IsOccurrenceDirty(CalendarRecord original, CalendarRecord updated)
        {
            if (!original.EqualsStringValue(original.Summary, updated.Summary))
            {
                TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=>original.Summary: " + original.Summary + ",updated.Summary: " + updated.Summary);
                return true;
            }
            if (!original.EqualsStringValue(original.Description, updated.Description))
            {
                TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=>original.Description: " + original.Description + ",updated.Description: " + updated.Description);
                return true;
            }
            if (!original.EqualsStringValue(original.Location, updated.Location))
            {
                TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=>original.Location: " + original.Location + ",updated.Location: " + updated.Location);
                return true;
            }
            // Times must match to the tick. A one-second shift is dirty here, unlike the date-only
            // comparison of pattern bounds in IsDirty.
            if (original.AllDayEvent == updated.AllDayEvent && (original.StartTimeUTC.CompareTo(updated.StartTimeUTC) == 0) && (original.EndTimeUTC.CompareTo(updated.EndTimeUTC) == 0))
            {
                return false;
            }
            {
                // This block runs only when the all-day flag or a time differs, because the equal
                // case returned above.
                TelriRen.Log.WriteLog("XtraSchedulerConverter", TelriRen.Level.Error, @"Not equal=>original.AllDayEvent: " + original.AllDayEvent.ToString() + ",original.StartTimeUTC: " + original.StartTimeUTC.ToLocalTime().ToString() + ",original.EndTimeUTC: " + original.EndTimeUTC.ToLocalTime().ToString() + ",updated.AllDayEvent: " + updated.AllDayEvent.ToString() + ",updated.StartTimeUTC: " + updated.StartTimeUTC.ToLocalTime().ToString() + ",updated.EndTimeUTC: " + updated.EndTimeUTC.ToLocalTime().ToString());
                return true;
            }
        }
        /// <summary>
        /// Turns every bare newline into a carriage return plus newline and keeps existing pairs,
        /// so "a\nb\r\nc" becomes "a\r\nb\r\nc". Null or empty input gives an empty string.
        /// </summary>
        private static string AlririoPIMStringFormatting(string orig)
        {
            if (string.IsNullOrEmpty(orig))
            {
                return string.Empty;
            }
            // Insert returns a new string, so orig itself is never changed.
            string Transform = (string)orig.Clone();
            int pos = 0;
            int nxtPos = 0;
            // pos jumps past each newline just handled, so an inserted carriage return is never
            // scanned again. Tracing "a\nb": the newline is found at 1, the character before it is
            // 'a', so "\r" is inserted to give "a\r\nb", and the search resumes at 3 and finds
            // nothing. A newline at index 0 has no previous character and always gets a carriage
            // return.
            while ((nxtPos = Transform.IndexOf("\n", pos)) >= 0)
            {
                if (nxtPos > 0 && Transform[nxtPos - 1] == '\r')
                {
                    pos = nxtPos + 1;
                }
                else
                {
                    Transform = Transform.Insert(nxtPos, "\r");
                    pos = nxtPos + 2;
                }
            }
            return Transform;
        }

        /// <summary>
        /// Scans StartDate and the six days after it and returns the first whose weekday is in the
        /// pattern, keeping the time of day. An empty pattern matches nothing, so StartDate comes
        /// back unchanged.
        /// </summary>
        private static DateTime FindFirstOccurDate(DateTime StartDate, DevExpress.XtraScheduler.WeekDays WeekDaysPatern)
        {
            DateTime date = StartDate;
            for (int i = 0; i < 7; i++)
            {
                // Each candidate is offset from the original StartDate rather than from the
                // previous candidate, so i is the distance in days.
                date = StartDate.AddDays(i);
                DevExpress.XtraScheduler.WeekDays checkWeekPattern = 0;
                // Converts the .NET weekday to the single matching scheduler flag so it can be
                // tested against the pattern with a bitwise AND.
                switch (date.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        checkWeekPattern |= DevExpress.XtraScheduler.WeekDays.Sunday;
                        break;
                    case DayOfWeek.Monday:
                        checkWeekPattern |= DevExpress.XtraScheduler.WeekDays.Monday;
                        break;
                    case DayOfWeek.Tuesday:
                        checkWeekPattern |= DevExpress.XtraScheduler.WeekDays.Tuesday;
                        break;
                    case DayOfWeek.Wednesday:
                        checkWeekPattern |= DevExpress.XtraScheduler.WeekDays.Wednesday;
                        break;
                    case DayOfWeek.Thursday:
                        checkWeekPattern |= DevExpress.XtraScheduler.WeekDays.Thursday;
                        break;
                    case DayOfWeek.Friday:
                        checkWeekPattern |= DevExpress.XtraScheduler.WeekDays.Friday;
                        break;
                    case DayOfWeek.Saturday:
                        checkWeekPattern |= DevExpress.XtraScheduler.WeekDays.Saturday;
                        break;
                }
                if ((checkWeekPattern & WeekDaysPatern) > 0)
                {
                    return date;
                }
            }
            return StartDate;
        }
    }
}
