/*
 * CalendarRecord holds one calendar event, or an entry that stands for a whole calendar, in flat
 * form: UTC times, text fields, recurrence pattern values and reminder settings, next to constants
 * that name iCalendar property and component tags. Equals decides whether two records are the same
 * event: start, end, summary and location are compared ignoring whitespace and case, and
 * EqualsRecurrence checks the recurrence pattern. Merge fills the empty fields of one record from
 * another and returns null on the first conflict. Setting EndTimeUTC, PatternEndDate or
 * ReminderSet switches the reminder off when the event ended more than
 * GlobalSetting.EffectiveReminder months ago; the check uses isRecurring as it stands when that
 * setter runs. KeyField, GetCalendarRecordDifferenceInfo and Backup build a lookup key,
 * side-by-side display lines and a dated .ics copy of the record.
 */
using DDay.iCal;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using TelriRen;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SyncEngine
{
    /// <summary>
    /// A mutable record that is compared and merged in place. Merge(object), KeyField and Backup
    /// are its public instance entry points besides the properties.
    /// </summary>
    public class CalendarRecord : ITransferClass
    {
        #region "Constants"
        /// <summary>
        /// Property names and BEGIN/END component delimiters as written in iCalendar text. None of
        /// the methods in this class read these constants.
        /// </summary>
        public const string tagBeginCalendar = "BEGIN:VCALENDAR";
        public const string tagEndCalendar = "END:VCALENDAR";
        public const string tagBeginEvent = "BEGIN:VEVENT";
        public const string tagEndEvent = "END:VEVENT";
        public const string tagCategories = "CATEGORIES";
        public const string tagClass = "CLASS";
        public const string tagDescription = "DESCRIPTION";
        public const string tagLocation = "LOCATION";
        public const string tagPriority = "PRIORITY";
        public const string tagSummary = "SUMMARY";
        public const string tagDtStart = "DTSTART";
        public const string tagDtEnd = "DTEND";
        public const string tagDuration = "DURATION";
        public const string tagTransp = "TRANSP";
        public const string tagCreated = "CREATED";
        public const string tagDtStamp = "DTSTAMP";
        public const string tagLastModified = "LAST-MODIFIED";
        public const string tagSequence = "SEQUENCE";
        public const string tagUid = "UID";
        public const string tagRRule = "RRULE";
        public const string tagRecurrenceId = "RECURRENCE-ID";
        public const string tagExdate = "EXDATE";
        /// <summary>
        /// Names starting with X- are non-standard extension properties, kept next to the standard
        /// ones.
        /// </summary>
        public const string tagMSDesc = "X-ALT-DESC";
        public const string tagMSBusyStatus = "X-MICROSOFT-CDO-BUSYSTATUS";
        public const string tagMSImportance = "X-MICROSOFT-CDO-IMPORTANCE";
        public const string tagMSDisallowCounter = "X-MICROSOFT-DISALLOW-COUNTER";
        public const string tagMSAllowExternCheck = "X-MS-OLK-ALLOWEXTERNCHECK";
        public const string tagMSAutoFillLocation = "X-MS-OLK-AUTOFILLLOCATION";
        public const string tagMSConfType = "X-MS-OLK-CONFTYPE";
        public const string tagALRIRIOStartTimeZone = "X-ALRIRIO-STARTTIMEZONE";
        public const string tagALRIRIOEndTimeZone = "X-ALRIRIO-ENDTIMEZONE";
        public const string tagWRRelCalId = "X-WR-RELCALID";
        public const string tagWRCalName = "X-WR-CALNAME";
        public const string tagWRCalDesc = "X-WR-CALDESC";
        public const string tagPrimaryCalendar = "X-PRIMARY-CALENDAR";
        /// <summary>
        /// VALARM delimits an alarm component nested in an event; TRIGGER and ACTION are its
        /// properties.
        /// </summary>
        public const string tagBeginAlarm = "BEGIN:VALARM";
        public const string tagEndAlarm = "END:VALARM";
        public const string tagTrigger = "TRIGGER";
        public const string tagAction = "ACTION";

        #endregion
        #region "Variables"

        /// <summary>
        /// When true the record stands for a calendar, not an event: Equals, KeyField and
        /// GetCalendarRecordDifferenceInfo then look only at CalName (and PrimaryCalendar in
        /// Equals).
        /// </summary>
        private bool onlyCalName;
        private string calName;
        private string calDesc;
        private string calID;
        private bool primaryCalendar;
        /// <summary>
        /// Opaque value that is carried along; no method here reads it.
        /// </summary>
        private Object calMetadataId;
        /// <summary>
        /// Every DateTime field starts at DateTime.MinValue, which the setters and Merge treat as
        /// "not set".
        /// </summary>
        private DateTime startTimeUTC;
        private DateTime endTimeUTC;
        private DateTime timeStampUTC;
        private DateTime createdTimeUTC;
        private DateTime lastModifiedUTC;
        private string summary;
        private string description;
        private string uid;
        private string categories;
        private string classes;
        private string location;
        /// <summary>
        /// Initialize sets -1 as the unset marker; Merge copies the source priority only while the
        /// target still holds -1.
        /// </summary>
        private int priority;
        private int sequence;
        private string transp;
        private bool allDayEvent;
        /// <summary>
        /// -1 means unknown, and Merge skips the duration check when either side holds it.
        /// </summary>
        private int duration;
        private bool isRecurring;
        private DateTime patternStartDate;
        private DateTime patternEndDate;
        /// <summary>
        /// The recurrence numbers start at -1. Merge ignores a MonthOfYear or DayOfMonth mismatch
        /// unless both sides are above 0.
        /// </summary>
        private int monthOfYear;
        private int dayOfMonth;
        /// <summary>
        /// Bitwise OR of acDaysOfWeek values; 0 means no days, and ExtractDaysOfWeek returns null
        /// for it.
        /// </summary>
        private int dayofWeekMask;
        private int instance;
        private int interval;
        private int occurrences;
        /// <summary>
        /// EqualsRecurrence and Merge recognise YEARLY, MONTHLY, WEEKLY, DAILY, MONTHNTH and
        /// YEARNTH here.
        /// </summary>
        private string recurrenceType;
        private string msolBusyStatus;
        private string msolImportance;
        private string startTimeZone;
        private string endTimeZone;
        /// <summary>
        /// The reminder pair is reset together by the setters' age check: reminderSet becomes false
        /// and the minutes become 0.
        /// </summary>
        private bool reminderSet;
        private int reminderMinutesBeforeStart;

        /// <summary>
        /// Public flags set from outside; nothing in this class reads them.
        /// </summary>
        public bool IsBaseReccurenceEventNotChanged;
        public bool IsRecurrenceExceptionInvalid;

        #endregion
        #region "Properties"

        public bool OnlyCalName
        {
            get
            {
                return onlyCalName;
            }
            set
            {
                onlyCalName = value;
            }
        }
        public string CalName
        {
            get
            {
                return calName;
            }
            set
            {
                calName = value;
            }
        }
        public string CalDesc
        {
            get
            {
                return calDesc;
            }
            set
            {
                calDesc = value;
            }
        }
        public string CalID
        {
            get
            {
                return calID;
            }
            set
            {
                calID = value;
            }
        }
        public bool PrimaryCalendar
        {
            get
            {
                return primaryCalendar;
            }
            set
            {
                primaryCalendar = value;
            }
        }
        public Object CalMetadataId
        {
            get
            {
                return calMetadataId;
            }
            set
            {
                calMetadataId = value;
            }
        }

        /// <summary>
        /// Unlike EndTimeUTC, this setter runs no reminder check.
        /// </summary>
        public DateTime StartTimeUTC
        {
            get
            {
                return startTimeUTC;
            }
            set
            {
                startTimeUTC = value;
            }
        }
        /// <summary>
        /// Stores the end time, then for a non-recurring event with a reminder checks whether the
        /// end lies too far in the past to keep the reminder.
        /// </summary>
        public DateTime EndTimeUTC
        {
            get
            {
                return endTimeUTC;
            }
            set
            {
                endTimeUTC = value;
                if (reminderSet && !isRecurring && endTimeUTC != DateTime.MinValue)
                {
                    // EffectiveReminder is read as a number of months; a negative value turns the
                    // age check off and leaves the reminder as it is.
                    int reminder = GlobalSetting.EffectiveReminder;

                    if (reminder < 0)
                    {
                        return;
                    }
                    // The limit is measured from the local clock, so its length depends on the
                    // month. With reminder = 1, the span is 28 to 31 days; with 0 it is zero, and
                    // any end time in the past clears the reminder.
                    TimeSpan endToNow = DateTime.Now.AddMonths(reminder) - DateTime.Now;
                    // Elapsed time since the end. An end in the future gives a negative span,
                    // which never exceeds the limit. Example with reminder = 3: an event that
                    // ended about 120 days ago exceeds the limit of roughly 90 to 92 days, so its
                    // reminder is removed.
                    if (DateTime.Now.ToUniversalTime() - endTimeUTC > endToNow)
                    {
                        reminderSet = false;
                        reminderMinutesBeforeStart = 0;
                    }
                }
            }
        }
        public DateTime TimeStampUTC
        {
            get
            {
                return timeStampUTC;
            }
            set
            {
                timeStampUTC = value;
            }
        }
        public DateTime CreatedTimeUTC
        {
            get
            {
                return createdTimeUTC;
            }
            set
            {
                createdTimeUTC = value;
            }
        }
        public DateTime LastModifiedTimeUTC
        {
            get
            {
                return lastModifiedUTC;
            }
            set
            {
                lastModifiedUTC = value;
            }
        }
        public string Summary
        {
            get
            {
                return summary;
            }
            set
            {
                summary = value;
            }
        }
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        public string UID
        {
            get
            {
                return uid;
            }
            set
            {
                uid = value;
            }
        }
        public string Categories
        {
            get
            {
                return categories;
            }
            set
            {
                categories = value;
            }
        }
        public string Class
        {
            get
            {
                return classes;
            }
            set
            {
                classes = value;
            }
        }
        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }
        public int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }
        public int Sequence
        {
            get
            {
                return sequence;
            }
            set
            {
                sequence = value;
            }
        }
        public string Transp
        {
            get
            {
                return transp;
            }
            set
            {
                transp = value;
            }
        }
        public bool AllDayEvent
        {
            get
            {
                return allDayEvent;
            }
            set
            {
                allDayEvent = value;
            }
        }
        public int Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
            }
        }
        /// <summary>
        /// Setting this does not rerun the reminder check, so it has to be set before the end dates
        /// or ReminderSet for the check to pick the right end.
        /// </summary>
        public bool IsRecurring
        {
            get
            {
                return isRecurring;
            }
            set
            {
                isRecurring = value;
            }
        }
        public DateTime PatternStartDate
        {
            get
            {
                return patternStartDate;
            }
            set
            {
                patternStartDate = value;
            }
        }
        /// <summary>
        /// Same age check as EndTimeUTC, but for recurring events, where the end of the whole
        /// series decides.
        /// </summary>
        public DateTime PatternEndDate
        {
            get
            {
                return patternEndDate;
            }
            set
            {
                patternEndDate = value;
                // Only runs when the record is already marked recurring and has a reminder;
                // otherwise the new pattern end is stored with no effect on the reminder.
                if (reminderSet && isRecurring && patternEndDate != DateTime.MinValue)
                {
                    int reminder = GlobalSetting.EffectiveReminder;

                    if (reminder < 0)
                    {
                        return;
                    }
                    TimeSpan endToNow = DateTime.Now.AddMonths(reminder) - DateTime.Now;
                    if (DateTime.Now.ToUniversalTime() - patternEndDate > endToNow)
                    {
                        reminderSet = false;
                        reminderMinutesBeforeStart = 0;
                    }
                }
            }
        }
        public int MonthOfYear
        {
            get
            {
                return monthOfYear;
            }
            set
            {
                monthOfYear = value;
            }
        }
        public int DayOfMonth
        {
            get
            {
                return dayOfMonth;
            }
            set
            {
                dayOfMonth = value;
            }
        }
        public int DayOfWeekMask
        {
            get
            {
                return dayofWeekMask;
            }
            set
            {
                dayofWeekMask = value;
            }
        }
        public int Instance
        {
            get
            {
                return instance;
            }
            set
            {
                instance = value;
            }
        }
        public int Interval
        {
            get
            {
                return interval;
            }
            set
            {
                interval = value;
            }
        }
        public int Occurrences
        {
            get
            {
                return occurrences;
            }
            set
            {
                occurrences = value;
            }
        }
        public string RecurrenceType
        {
            get
            {
                return recurrenceType;
            }
            set
            {
                recurrenceType = value;
            }
        }
        public string MSOLBusyStatus
        {
            get
            {
                return msolBusyStatus;
            }
            set
            {
                msolBusyStatus = value;
            }
        }
        public string MSOLImportance
        {
            get
            {
                return msolImportance;
            }
            set
            {
                msolImportance = value;
            }
        }
        public string StartTimeZone
        {
            get
            {
                return startTimeZone;
            }
            set
            {
                startTimeZone = value;
            }
        }
        public string EndTimeZone
        {
            get
            {
                return endTimeZone;
            }
            set
            {
                endTimeZone = value;
            }
        }

        /// <summary>
        /// Setting true can immediately turn the reminder back off if the relevant end (pattern end
        /// when recurring, event end otherwise) is older than the EffectiveReminder limit.
        /// </summary>
        public bool ReminderSet
        {
            get
            {
                return reminderSet;
            }
            set
            {
                reminderSet = value;
                // This local variable hides the field of the same name; it holds whichever end
                // date the check should use.
                DateTime endTimeUTC = DateTime.MinValue;
                if (isRecurring)
                {
                    endTimeUTC = this.patternEndDate;
                }
                else
                {
                    endTimeUTC = this.endTimeUTC;
                }
                // An unset end (MinValue) skips the check, so a reminder set before any end date
                // is assigned stays on until an end setter runs.
                if (reminderSet && endTimeUTC != DateTime.MinValue)
                {
                    int reminder = GlobalSetting.EffectiveReminder;

                    if (reminder < 0)
                    {
                        return;
                    }
                    TimeSpan endToNow = DateTime.Now.AddMonths(reminder) - DateTime.Now;
                    if (DateTime.Now.ToUniversalTime() - endTimeUTC > endToNow)
                    {
                        reminderSet = false;
                        reminderMinutesBeforeStart = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Starts at -1 after Initialize and drops to 0 when an age check clears the reminder.
        /// </summary>
        public int ReminderMinutesBeforeSet
        {
            get
            {
                return reminderMinutesBeforeStart;
            }
            set
            {
                reminderMinutesBeforeStart = value;
            }
        }
        #endregion

        /// <summary>
        /// Holds the series' deleted or replaced occurrences. Equals and Merge do not compare this
        /// list.
        /// </summary>
        public List<RecurrenceException> RecurrenceExceptions = new List<RecurrenceException>();
        /// <summary>
        /// MinValue is the unset default; no method here reads it.
        /// </summary>
        public DateTime RecurrenceID = DateTime.MinValue;

        /// <summary>
        /// Flag values, one bit per day from Sunday (1) to Saturday (64). acWorkDays 62 =
        /// 2+4+8+16+32 (Monday to Friday), acWeekendDays 65 = 1+64, and acEveryDay 127 has all
        /// seven bits.
        /// </summary>
        public enum acDaysOfWeek
        {
            acSunday = 1,
            acMonday = 2,
            acTuesday = 4,
            acWednesday = 8,
            acThursday = 16,
            acFriday = 32,
            acWorkDays = 62,
            acSaturday = 64,
            acWeekendDays = 65,
            acEveryDay = 127
        }

        /// <summary>
        /// Not set by Initialize, so it is UNDEFINED (0) until assigned. EqualsRecurrence and Merge
        /// loosen some recurrence checks depending on it.
        /// </summary>
        public FromApplication FromApp;
        /// <summary>
        /// Public flag that no method here reads.
        /// </summary>
        public bool ForceSyncBack;
        public enum FromApplication
        {
            UNDEFINED = 0,
            AlririoPIM = 1,
            Outlook = 2,
            Google = 3,
            Android = 4
        }
        #region "Methods"
        /// <summary>
        /// Every new record starts from the defaults in Initialize.
        /// </summary>
        public CalendarRecord()
        {
            Initialize();
        }

        /******************************************
         * Initialize
         * Description
         *      Reset all fields to their default values
         ******************************************/
        private void Initialize()
        {
            this.onlyCalName = false;
            this.calName = string.Empty;
            this.calDesc = string.Empty;
            this.calID = string.Empty;
            this.primaryCalendar = false;
            this.calMetadataId = null;
            this.startTimeUTC = DateTime.MinValue;
            this.endTimeUTC = DateTime.MinValue;
            this.timeStampUTC = DateTime.MinValue;
            this.createdTimeUTC = DateTime.MinValue;
            this.lastModifiedUTC = DateTime.MinValue;
            this.summary = string.Empty;
            this.description = string.Empty;
            this.uid = string.Empty;
            this.categories = string.Empty;
            this.classes = string.Empty;
            this.location = string.Empty;
            this.priority = -1;//0 undefined, 1 highest, 5 normal, 9 is lowest
            this.sequence = -1;
            this.transp = string.Empty;
            this.allDayEvent = false;
            this.duration = -1;
            this.isRecurring = false;
            this.patternStartDate = DateTime.MinValue;
            this.patternEndDate = DateTime.MinValue;
            this.monthOfYear = -1;
            this.dayOfMonth = -1;
            // The day mask starts at 0 (no days) rather than -1, so bitwise tests on it find no
            // days.
            this.dayofWeekMask = 0;
            this.instance = -1;
            this.interval = -1;
            this.occurrences = -1;
            this.recurrenceType = string.Empty;
            this.msolBusyStatus = string.Empty;
            // startTimeZone and endTimeZone are not assigned here, so they start as null rather
            // than empty.
            this.msolImportance = string.Empty;

            this.reminderSet = false;
            // -1 marks the reminder lead time as unset; the age checks in the setters use 0 when
            // they clear it.
            this.reminderMinutesBeforeStart = -1;
        }

        /******************************************
         * EqualsStringValue
         * Description
         *      
         *      strValue1:The first string value for comparsion
         *      strValue2:The second string value for comparsion
         *      Compare Ignore Special Character
         ******************************************/
        public bool EqualsStringValue(string strValue1, string strValue2)
        {
            // Two null or empty values count as equal, and one empty value against a non-empty one
            // does not. A value made only of spaces is not empty, so " " against "" returns false
            // even though both strip to nothing.
            if (string.IsNullOrEmpty(strValue1) && string.IsNullOrEmpty(strValue2))
            {
                return true;
            }
            else if (!string.IsNullOrEmpty(strValue1) && !string.IsNullOrEmpty(strValue2))
            {
                // Spaces, CR, LF and tabs are removed before a case-insensitive compare, so "Team
                // Meeting" and "team meeting\r\n" both become "teammeeting" and match.
                string str1 = DiscardSpecialCharacter(strValue1);
                string str2 = DiscardSpecialCharacter(strValue2);
                if (str1.Equals(str2, StringComparison.InvariantCultureIgnoreCase))
                {       return true;                }
            }
            return false;
        }
        /// <summary>
        /// Both records must agree on IsRecurring; two non-recurring records match at once.
        /// Recurring records need equal pattern fields in the first block, or pass the looser
        /// second block for records whose FromApp is member 2 of FromApplication. Any exception,
        /// for example from a null RecurrenceType, is swallowed and the result is false.
        /// </summary>
        public bool EqualsRecurrence(CalendarRecord srcCalendarRecord, CalendarRecord comCalendarRecord)
        {       
            if (srcCalendarRecord.IsRecurring == comCalendarRecord.IsRecurring)
            {
                if (srcCalendarRecord.IsRecurring)
                {
                    try
                    {
                        // Intervals match when equal or when both are 1 or less, so an unset -1
                        // and an explicit 1 count as the same.
                        if ((srcCalendarRecord.Interval == comCalendarRecord.Interval) ||
                            (srcCalendarRecord.Interval <= 1 && comCalendarRecord.Interval <= 1)
                           )
                        {
                            // Occurrence counts must be exactly equal here, including the -1 unset
                            // marker.
                            if (srcCalendarRecord.Occurrences == comCalendarRecord.Occurrences)
                            {
                                if (srcCalendarRecord.RecurrenceType.Equals(comCalendarRecord.RecurrenceType, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // A yearly pattern needs nothing beyond the interval and count
                                    // checks above.
                                    if (srcCalendarRecord.RecurrenceType.Equals("YEARLY"))
                                    {
                                        return true;
                                    }
                                    else if (srcCalendarRecord.RecurrenceType.Equals("MONTHLY"))
                                    {
                                        // Day of month and day mask must be equal. The Instance
                                        // values may differ only while both are 0 or less: -1
                                        // against 0 passes, 2 against -1 fails.
                                        if (srcCalendarRecord.DayOfMonth != comCalendarRecord.DayOfMonth ||
                                            (srcCalendarRecord.Instance != comCalendarRecord.Instance && (srcCalendarRecord.Instance > 0 || comCalendarRecord.Instance > 0)) ||
                                            srcCalendarRecord.DayOfWeekMask != comCalendarRecord.DayOfWeekMask)
                                        {  }
                                        else
                                            return true;
                                    }
                                    else if(srcCalendarRecord.RecurrenceType.Equals("WEEKLY"))
                                    {
                                        // Weekly patterns are told apart only by their day masks.
                                        if (srcCalendarRecord.DayOfWeekMask != comCalendarRecord.DayOfWeekMask)
                                        {  }
                                        else
                                            return true;
                                    }
                                    else if (srcCalendarRecord.RecurrenceType.Equals("DAILY"))
                                    {
                                        // Daily patterns are also compared only by day mask.
                                        if (srcCalendarRecord.DayOfWeekMask != comCalendarRecord.DayOfWeekMask)
                                        {  }
                                        else
                                            return true;
                                    }
                                    else if (srcCalendarRecord.RecurrenceType.Equals("MONTHNTH"))
                                    {
                                        // Nth-weekday monthly patterns need the same weekday mask
                                        // and the same Instance, unless both Instances are 0 or
                                        // less.
                                        if ((srcCalendarRecord.Instance != comCalendarRecord.Instance && (srcCalendarRecord.Instance > 0 || comCalendarRecord.Instance > 0)) ||
                                            (srcCalendarRecord.DayOfWeekMask != comCalendarRecord.DayOfWeekMask))
                                        { }
                                        else
                                            return true;
                                    }
                                    else if (srcCalendarRecord.RecurrenceType.Equals("YEARNTH"))
                                    {
                                        // Nth-weekday yearly patterns use the same Instance and
                                        // mask rule as MONTHNTH; MonthOfYear is not compared.
                                        if ((srcCalendarRecord.Instance != comCalendarRecord.Instance && (srcCalendarRecord.Instance > 0 || comCalendarRecord.Instance > 0)) ||
                                            (srcCalendarRecord.DayOfWeekMask != comCalendarRecord.DayOfWeekMask))
                                        { }
                                        else
                                            return true;
                                    }
                                }
                                else
                                {
                                    // DAILY and WEEKLY are accepted as the same pattern when the
                                    // DAILY side comes from AlririoPIM and both day masks are
                                    // equal.
                                    if (srcCalendarRecord.RecurrenceType.Equals("DAILY", StringComparison.InvariantCultureIgnoreCase) &&
                                        comCalendarRecord.RecurrenceType.Equals("WEEKLY", StringComparison.InvariantCultureIgnoreCase) &&
                                        srcCalendarRecord.FromApp == FromApplication.AlririoPIM)
                                    {
                                        if (srcCalendarRecord.DayOfWeekMask == comCalendarRecord.DayOfWeekMask)
                                            return true;
                                    }
                                    else if (comCalendarRecord.RecurrenceType.Equals("DAILY", StringComparison.InvariantCultureIgnoreCase) &&
                                        srcCalendarRecord.RecurrenceType.Equals("WEEKLY", StringComparison.InvariantCultureIgnoreCase) &&
                                        comCalendarRecord.FromApp == FromApplication.AlririoPIM)
                                    {
                                        if (srcCalendarRecord.DayOfWeekMask == comCalendarRecord.DayOfWeekMask)
                                            return true;
                                    }
                                }
                            }//if(srcCalendarRecord.Occurrences == comCalendarRecord.Occurrences)
                        }

                        //From Oulook
                        if (srcCalendarRecord.FromApp == FromApplication.Outlook || comCalendarRecord.FromApp == FromApplication.Outlook)
                        {
                            if (srcCalendarRecord.RecurrenceType.Equals(comCalendarRecord.RecurrenceType, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (srcCalendarRecord.RecurrenceType.Equals("YEARLY"))
                                {
                                    return true;
                                }
                                else if (srcCalendarRecord.RecurrenceType.Equals("YEARNTH"))
                                {
                                    // The Instance test is inverted from the first block but means
                                    // the same thing: equal, or both 0 or less.
                                    if ((srcCalendarRecord.Instance == comCalendarRecord.Instance || (srcCalendarRecord.Instance <= 0 && comCalendarRecord.Instance <= 0)) &&
                                        (srcCalendarRecord.DayOfWeekMask == comCalendarRecord.DayOfWeekMask))
                                    { return true; }
                                }
                            }
                        }//if (srcCalendarRecord.FromApp == FromApplication.Outlook || comCalendarRecord.FromApp == FromApplication.Outlook)
                    }
                    catch { }
                }//if (srcCalendarRecord.IsRecurring)
                else
                {
                    return true;
                }
            }
            return false;
        }


        /******************************************
         * Equals
         * Description
         *      Compare files:STARTTIME && ENDTIME && SUMMARY && LOCATION
         ******************************************/
        public override bool Equals(object obj)
        {
            // A non-CalendarRecord argument makes the cast below throw InvalidCastException
            // instead of returning false.
            if (obj == null)
            {
                return false;
            }
            CalendarRecord comCalendarRecord = (CalendarRecord)obj;
            // The calendar-only comparison applies only when both sides are calendar-only. If just
            // one side is, the event fields below are compared.
            if (OnlyCalName && comCalendarRecord.OnlyCalName)
            {
                if (PrimaryCalendar && comCalendarRecord.PrimaryCalendar)//ignore check calendar name, for google primary calendar's name user can change
                {
                    return true;
                }
                else if (CalName == comCalendarRecord.CalName)
                {
                    return true;
                }
                return false;
            }
            
            DateTime returnStartTime = StartTimeUTC;
            // CompareTo compares ticks only, so the two start times must be identical to the tick,
            // whatever their DateTimeKind. Description, categories and reminders do not take part
            // in equality.
            if (returnStartTime.CompareTo(comCalendarRecord.StartTimeUTC) == 0)
            {
                if (EndTimeUTC.CompareTo(comCalendarRecord.EndTimeUTC) == 0 &&
                    EqualsStringValue(Summary, comCalendarRecord.Summary) &&
                    EqualsStringValue(Location, comCalendarRecord.Location) &&
                    EqualsRecurrence(this, comCalendarRecord))
                {
                    return true;
                }
            }           
            return false;
        }

        /// <summary>
        /// Works in place on srcCalendarRecord2, which is returned as the merged result;
        /// srcCalendarRecord only supplies values. Fields filled before a later conflict stay
        /// filled in srcCalendarRecord2 even when the method then returns null.
        /// </summary>
        public static CalendarRecord Merge(CalendarRecord srcCalendarRecord2, CalendarRecord srcCalendarRecord)
        {           
            CalendarRecord targetCalendarRecord = srcCalendarRecord2;
            DateTime returnStartTime = targetCalendarRecord.StartTimeUTC;
            if (returnStartTime.CompareTo(srcCalendarRecord.StartTimeUTC) != 0)
            {
                return null;
            }
            DateTime returnEndTime = targetCalendarRecord.EndTimeUTC;
            if (returnEndTime.CompareTo(srcCalendarRecord.EndTimeUTC) != 0)
            {
                return null;
            }

            // An empty target summary takes the source's. Otherwise EqualsStringValue must match,
            // so an empty source summary against a non-empty target is a conflict.
            if (string.IsNullOrEmpty(targetCalendarRecord.Summary))
            {
                targetCalendarRecord.Summary = srcCalendarRecord.Summary;
            }
            else if (!srcCalendarRecord.EqualsStringValue(srcCalendarRecord.Summary, targetCalendarRecord.Summary))
            {
                return null;
            }

            // Looser than Summary: an empty source description keeps the target's and is not a
            // conflict. Only two non-empty descriptions that differ after stripping whitespace
            // fail.
            if (string.IsNullOrEmpty(targetCalendarRecord.Description))
            {
                targetCalendarRecord.Description = srcCalendarRecord.Description;
            }
            else if(!string.IsNullOrEmpty(srcCalendarRecord.Description))
            {
                string str1 = DiscardSpecialCharacter(targetCalendarRecord.Description);
                string str2 = DiscardSpecialCharacter(srcCalendarRecord.Description);

                if (!str1.Equals(str2, StringComparison.InvariantCultureIgnoreCase))
                {                    
                    return null;
                }
            }

            // Categories are overwritten by any non-empty source value, with no conflict check.
            if (!string.IsNullOrEmpty(srcCalendarRecord.Categories))
            {
                targetCalendarRecord.Categories = srcCalendarRecord.Categories;
            }

            if (string.IsNullOrEmpty(targetCalendarRecord.Class))
            {
                targetCalendarRecord.Class = srcCalendarRecord.Class;
            }
            else if (!string.IsNullOrEmpty(srcCalendarRecord.Class))
            {
                // Two non-empty classes must match case-insensitively, except that DEFAULT and
                // PUBLIC are accepted in either order. Example: PRIVATE against PUBLIC returns
                // null.
                if (!targetCalendarRecord.Class.Equals(srcCalendarRecord.Class, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!(srcCalendarRecord.Class == "DEFAULT" && targetCalendarRecord.Class == "PUBLIC"))//public==default for platform
                    {
                        if (!(srcCalendarRecord.Class == "PUBLIC" && targetCalendarRecord.Class == "DEFAULT"))//public==default for platform
                        {
                            return null;
                        }
                    }
                }
            }

            // Same rule as Summary: an empty source location against a non-empty target is a
            // conflict.
            if (string.IsNullOrEmpty(targetCalendarRecord.Location))
            {
                targetCalendarRecord.Location = srcCalendarRecord.Location;
            }
            else if (!srcCalendarRecord.EqualsStringValue(srcCalendarRecord.Location, targetCalendarRecord.Location))
            {
                return null;
            }

            // Only an unset target priority is filled; two different set priorities are not a
            // conflict, and the target's value is kept.
            if (targetCalendarRecord.Priority == -1)
            {
                targetCalendarRecord.Priority = srcCalendarRecord.Priority;
            }

            if (targetCalendarRecord.AllDayEvent != srcCalendarRecord.AllDayEvent)
            {
                return null;
            }

            // -1 on either side is a wildcard. Two set durations must be equal, and an unset
            // target takes the source's.
            if (targetCalendarRecord.Duration == -1)
            {
                targetCalendarRecord.Duration = srcCalendarRecord.Duration;
            }
            else if (srcCalendarRecord.Duration != -1)
            {
                if (targetCalendarRecord.Duration != srcCalendarRecord.Duration)
                {
                    return null;
                }
            }

            if (targetCalendarRecord.IsRecurring != srcCalendarRecord.IsRecurring)
            {
                return null;
            }

            if (targetCalendarRecord.IsRecurring)
            {
                // Different recurrence types pass only for a DAILY/WEEKLY pair with equal day
                // masks whose DAILY side has FromApp 1. The target keeps its own type; nothing is
                // copied over.
                if (!targetCalendarRecord.RecurrenceType.Equals(srcCalendarRecord.RecurrenceType, StringComparison.InvariantCultureIgnoreCase))
                {
                    bool bRecurrenceTypeSet = false;
                    if (targetCalendarRecord.DayOfWeekMask == srcCalendarRecord.DayOfWeekMask)
                    {
                        if (targetCalendarRecord.RecurrenceType.Equals("DAILY", StringComparison.InvariantCultureIgnoreCase) &&
                            srcCalendarRecord.RecurrenceType.Equals("WEEKLY", StringComparison.InvariantCultureIgnoreCase) &&
                            targetCalendarRecord.FromApp == FromApplication.AlririoPIM)
                        {
                            bRecurrenceTypeSet = true;
                        }
                        if (srcCalendarRecord.RecurrenceType.Equals("DAILY", StringComparison.InvariantCultureIgnoreCase) &&
                            targetCalendarRecord.RecurrenceType.Equals("WEEKLY", StringComparison.InvariantCultureIgnoreCase) &&
                            srcCalendarRecord.FromApp == FromApplication.AlririoPIM)
                        {
                            bRecurrenceTypeSet = true;
                        }
                    }

                    if (!bRecurrenceTypeSet)
                    {
                        return null;
                    }
                }
                // Conflicts only when both months are set above 0; 3 against -1 passes and leaves
                // the target's value as it is.
                if (targetCalendarRecord.MonthOfYear != srcCalendarRecord.MonthOfYear && (targetCalendarRecord.MonthOfYear > 0 && srcCalendarRecord.MonthOfYear > 0))
                {
                    return null;
                }
                if (targetCalendarRecord.DayOfMonth != srcCalendarRecord.DayOfMonth && (targetCalendarRecord.DayOfMonth > 0 && srcCalendarRecord.DayOfMonth > 0))
                {
                    return null;
                }
                // A mask difference is fatal only when the target type is WEEKLY, MONTHNTH or
                // YEARNTH; DAILY, MONTHLY and YEARLY targets tolerate it.
                if (targetCalendarRecord.DayOfWeekMask != srcCalendarRecord.DayOfWeekMask && (targetCalendarRecord.RecurrenceType.Equals("WEEKLY", StringComparison.InvariantCultureIgnoreCase) ||
                    targetCalendarRecord.RecurrenceType.Equals("MONTHNTH", StringComparison.InvariantCultureIgnoreCase) ||
                    targetCalendarRecord.RecurrenceType.Equals("YEARNTH", StringComparison.InvariantCultureIgnoreCase)))
                {
                    return null;
                }
                if (targetCalendarRecord.Interval != srcCalendarRecord.Interval && (targetCalendarRecord.Interval > 1 && targetCalendarRecord.Interval > 1))
                {
                    bool bUpdateInterval = false;
                    // A differing interval is tolerated when the source has FromApp 2 with type
                    // YEARLY, or the target has FromApp 2 with type YEARNTH.
                    if (srcCalendarRecord.FromApp == FromApplication.Outlook && 
                        srcCalendarRecord.RecurrenceType.Equals("YEARLY"))
                    {
                        bUpdateInterval = true;
                    }
                    if (targetCalendarRecord.FromApp == FromApplication.Outlook &&
                        targetCalendarRecord.RecurrenceType.Equals("YEARNTH"))
                    {
                        bUpdateInterval = true;
                    }
                    if (!bUpdateInterval)
                    {
                        return null;
                    }
                }
                else if (targetCalendarRecord.Instance != srcCalendarRecord.Instance && (targetCalendarRecord.Instance > 1 && srcCalendarRecord.Instance > 1))
                {
                    return null;
                }
                // Different occurrence counts are accepted when both series end on the same
                // PatternEndDate, for example 10 occurrences against -1 with the same end.
                if (targetCalendarRecord.Occurrences != srcCalendarRecord.Occurrences)
                {
                    if(targetCalendarRecord.PatternEndDate.CompareTo(srcCalendarRecord.PatternEndDate) != 0)
                    {
                        return null;
                    }
                }                
                // The series start must be identical in every case.
                if (targetCalendarRecord.PatternStartDate.CompareTo(srcCalendarRecord.PatternStartDate) != 0)
                {
                    return null;
                }
            }

            // Busy status and importance are overwritten by any non-empty source value.
            if (!string.IsNullOrEmpty(srcCalendarRecord.MSOLBusyStatus))
            {
                targetCalendarRecord.MSOLBusyStatus = srcCalendarRecord.MSOLBusyStatus;
            }
            if (!string.IsNullOrEmpty(srcCalendarRecord.MSOLImportance))
            {
                targetCalendarRecord.MSOLImportance = srcCalendarRecord.MSOLImportance;
            }
            if (srcCalendarRecord.ReminderSet)
            {
                // This runs the ReminderSet setter's age check, which may turn the reminder off
                // again and zero the minutes. The next line then copies the source minutes
                // regardless.
                targetCalendarRecord.ReminderSet = true;
                targetCalendarRecord.ReminderMinutesBeforeSet = srcCalendarRecord.ReminderMinutesBeforeSet;
            }

            return targetCalendarRecord;
        }

        /// <summary>
        /// Tests the seven single-day bits in Sunday-to-Saturday order; combined members such as
        /// acWorkDays never appear in the result. A mask of 65 yields [acSunday, acSaturday]. A
        /// mask with none of the bits 1 to 64 set, such as 0 or 128, returns null rather than an
        /// empty array.
        /// </summary>
        public static acDaysOfWeek[] ExtractDaysOfWeek(int daysOfWeekMask)
        {
            List<acDaysOfWeek> daysOfWeek = new List<acDaysOfWeek>();
            if ((daysOfWeekMask & (int)acDaysOfWeek.acSunday) == (int)acDaysOfWeek.acSunday)
                daysOfWeek.Add(acDaysOfWeek.acSunday);
            if ((daysOfWeekMask & (int)acDaysOfWeek.acMonday) == (int)acDaysOfWeek.acMonday)
                daysOfWeek.Add(acDaysOfWeek.acMonday);
            if ((daysOfWeekMask & (int)acDaysOfWeek.acTuesday) == (int)acDaysOfWeek.acTuesday)
                daysOfWeek.Add(acDaysOfWeek.acTuesday);
            if ((daysOfWeekMask & (int)acDaysOfWeek.acWednesday) == (int)acDaysOfWeek.acWednesday)
                daysOfWeek.Add(acDaysOfWeek.acWednesday);
            if ((daysOfWeekMask & (int)acDaysOfWeek.acThursday) == (int)acDaysOfWeek.acThursday)
                daysOfWeek.Add(acDaysOfWeek.acThursday);
            if ((daysOfWeekMask & (int)acDaysOfWeek.acFriday) == (int)acDaysOfWeek.acFriday)
                daysOfWeek.Add(acDaysOfWeek.acFriday);
            if ((daysOfWeekMask & (int)acDaysOfWeek.acSaturday) == (int)acDaysOfWeek.acSaturday)
                daysOfWeek.Add(acDaysOfWeek.acSaturday);
            if (daysOfWeek.Count == 0)
                return null;
            return daysOfWeek.ToArray();
        }

        //[Ctrl+Z][Redo][Manual Sync] check identical record when insert multiple entries
        public static void GetCalendarRecordDifferenceInfo(CalendarRecord calendarRecord1, CalendarRecord calendarRecord2, ref List<string> Info1, ref List<string> Info2)
        {
            if (calendarRecord1.OnlyCalName || calendarRecord2.onlyCalName)
            {
                Info1.Add(calendarRecord1.CalName);
                Info2.Add(calendarRecord2.CalName);
                return;
            }

            // Trim set is space, CR and LF; tabs are not trimmed.
            string trim = ' ' + "\r\n";//discard begining blanks
            if (!string.IsNullOrEmpty(calendarRecord1.Summary))
            {
                // Leading blanks are dropped, CRLF is turned into LF, and the text is cut at the
                // first LF. "  Lunch\r\nwith team" gives "Lunch"; a lone CR is not treated as a
                // line break.
                string strSplited1 = calendarRecord1.Summary.TrimStart(trim.ToCharArray());
                strSplited1 = strSplited1.Replace("\r\n", "\n");
                int nBr1 = strSplited1.IndexOf("\n");
                // When IndexOf finds a break, its index is always below the length, so the second
                // test never changes the outcome.
                if (nBr1 >= 0 && nBr1 < strSplited1.Length)
                {
                    Info1.Add(strSplited1.Substring(0, nBr1));
                }
                else
                {
                    Info1.Add(strSplited1);
                }
            }
            else
            {
                Info1.Add(string.Empty);
            }

            if (!string.IsNullOrEmpty(calendarRecord2.Summary))
            {
                string sStoredfirstName = calendarRecord2.Summary.TrimStart(trim.ToCharArray());
                sStoredfirstName = sStoredfirstName.Replace("\r\n", "\n");
                int nBr2 = sStoredfirstName.IndexOf("\n");
                if (nBr2 >= 0 && nBr2 < sStoredfirstName.Length)
                {
                    Info2.Add(sStoredfirstName.Substring(0, nBr2));
                }
                else
                {
                    Info2.Add(sStoredfirstName);
                }
            }
            else
            {
                Info2.Add(string.Empty);
            }

            {
                StringBuilder strTimeLabel1 = new StringBuilder();
                // An all-day event shows only its local start date in short format. Other events
                // show local start " ~ " local end, formatted in the current culture.
                if (calendarRecord1.allDayEvent)
                    strTimeLabel1.Append(calendarRecord1.StartTimeUTC.ToLocalTime().ToShortDateString());
                else
                    strTimeLabel1.Append(calendarRecord1.StartTimeUTC.ToLocalTime()).Append(" ~ ").Append(calendarRecord1.EndTimeUTC.ToLocalTime());

                StringBuilder strTimeLabel2 = new StringBuilder();
                if(calendarRecord2.allDayEvent)
                    strTimeLabel2.Append(calendarRecord2.StartTimeUTC.ToLocalTime().ToShortDateString());
                else
                    strTimeLabel2.Append(calendarRecord2.StartTimeUTC.ToLocalTime()).Append(" ~ ").Append(calendarRecord2.EndTimeUTC.ToLocalTime());

                Info1.Add(strTimeLabel1.ToString());
                Info2.Add(strTimeLabel2.ToString());
            }


            // Description and Location below use the same first-line rule as Summary.
            if (!string.IsNullOrEmpty(calendarRecord1.Description))
            {
                string strSplited1 = calendarRecord1.Description.TrimStart(trim.ToCharArray());
                strSplited1 = strSplited1.Replace("\r\n", "\n");
                int nBr1 = strSplited1.IndexOf("\n");
                if (nBr1 >= 0 && nBr1 < strSplited1.Length)
                {
                    Info1.Add(strSplited1.Substring(0, nBr1));
                }
                else
                {
                    Info1.Add(strSplited1);
                }
            }
            else
            {
                Info1.Add(string.Empty);
            }

            if (!string.IsNullOrEmpty(calendarRecord2.Description))
            {
                string sStoredMiddleName = calendarRecord2.Description.TrimStart(trim.ToCharArray());
                sStoredMiddleName = sStoredMiddleName.Replace("\r\n", "\n");
                int nBr2 = sStoredMiddleName.IndexOf("\n");
                if (nBr2 >= 0 && nBr2 < sStoredMiddleName.Length)
                {
                    Info2.Add(sStoredMiddleName.Substring(0, nBr2));
                }
                else
                {
                    Info2.Add(sStoredMiddleName);
                }
            }
            else
            {
                Info2.Add(string.Empty);
            }

            if (!string.IsNullOrEmpty(calendarRecord1.Location))
            {
                string strSplited1 = calendarRecord1.Location.TrimStart(trim.ToCharArray());
                strSplited1 = strSplited1.Replace("\r\n", "\n");
                int nBr1 = strSplited1.IndexOf("\n");
                if (nBr1 >= 0 && nBr1 < strSplited1.Length)
                {
                    Info1.Add(strSplited1.Substring(0, nBr1));
                }
                else
                {
                    Info1.Add(strSplited1);
                }
            }
            else
            {
                Info1.Add(string.Empty);
            }

            if (!string.IsNullOrEmpty(calendarRecord2.Location))
            {
                string sStoredLastName = calendarRecord2.Location.TrimStart(trim.ToCharArray());
                sStoredLastName = sStoredLastName.Replace("\r\n", "\n");
                int nBr2 = sStoredLastName.IndexOf("\n");
                if (nBr2 >= 0 && nBr2 < sStoredLastName.Length)
                {
                    Info2.Add(sStoredLastName.Substring(0, nBr2));
                }
                else
                {
                    Info2.Add(sStoredLastName);
                }
            }
            else
            {
                Info2.Add(string.Empty);
            }

            // Index 0 (the summary) is never moved. nSameRecordCount is the slot where the next
            // differing line goes. Example: [S, T1, D, L1] against [S, T2, D, L2]: index 1 differs
            // and is already in slot 1; index 3 differs and moves to slot 2, giving [S, T1, L1,
            // D].
            int nTmpInfoCount = 1;//first item must be same(summary)
            int nSameRecordCount = 1;//first item must be same(summary)
            for (; nTmpInfoCount < Info1.Count && nTmpInfoCount < Info2.Count; nTmpInfoCount++)
            {
                if (Info1[nTmpInfoCount] != Info2[nTmpInfoCount])
                {
                    if (nTmpInfoCount != nSameRecordCount)
                    {
                        string TmpInfo = Info1[nTmpInfoCount];
                        string TmpInfoNext = Info2[nTmpInfoCount];
                        // Removing and inserting at equal or lower indices keeps the loop index
                        // pointing to the next unread pair, because the moved item lands before
                        // it.
                        Info1.RemoveAt(nTmpInfoCount);
                        Info2.RemoveAt(nTmpInfoCount);
                        Info1.Insert(nSameRecordCount, TmpInfo);
                        Info2.Insert(nSameRecordCount, TmpInfoNext);
                    }
                    nSameRecordCount++;
                }
            }
            // Empty lines are removed from the end backwards so the remaining indices stay valid.
            // Each list is filtered separately, so after this step the two lists can differ in
            // length and no longer line up by index.
            for (int i = Info1.Count-1; i >= 0; i--)
            {
                if(string.IsNullOrEmpty(Info1[i]))
                    Info1.RemoveAt(i);
            }
            for (int i = Info2.Count-1; i >= 0; i--)
            {
                if (string.IsNullOrEmpty(Info2[i]))
                    Info2.RemoveAt(i);
            }
        }

        /******************************************
         * DiscardSpecialCharacter
         * Description
         *      Discard:space && \r && \n && \t
         ******************************************/
        public static string DiscardSpecialCharacter(string strOri)
        {
            // Null and empty input both give an empty string, so callers can compare the result
            // without null checks.
            if (string.IsNullOrEmpty(strOri))
            { 
                return string.Empty;
            }
            StringBuilder strResult = new StringBuilder();
            int i = 0;
            for (i = 0; i < strOri.Length; i++)
            {
                // Only these four characters are removed; other whitespace such as a non-breaking
                // space stays. "a b\tc\r\n" becomes "abc".
                if (strOri[i] != ' ' && strOri[i] != '\r' && strOri[i] != '\n' && strOri[i] != '\t')
                {
                    strResult.Append(strOri[i]);
                }
            }
            return strResult.ToString();
        }
        /// <summary>
        /// The roles are reversed compared to the static call: tc is the record that gets filled
        /// and returned, and this record supplies values. A non-CalendarRecord argument throws
        /// InvalidCastException.
        /// </summary>
        public object Merge(object tc)
        {
            if(tc == null)
                return null;
            return Merge((CalendarRecord)tc, this);
        }

        public string KeyField()
        {
            if (OnlyCalName)
            {
                return CalName;
            }
            // The key keeps the summary's case and ignores location and recurrence, so two records
            // that Equals accepts can still get different keys. Example: summary "Team Sync"
            // contributes "TeamSync" before the two invariant-culture times.
            return DiscardSpecialCharacter(Summary) + "-" + StartTimeUTC.ToString(CultureInfo.InvariantCulture)+ "-" + EndTimeUTC.ToString(CultureInfo.InvariantCulture);
        }

        public void Backup(string path)
        {
            try
            {
                // One folder per local date (yyyyMMdd) under path; creating a folder that already
                // exists is not an error, so repeated backups on one day share it.
                string strInternalBackupPath = path + @"\" + System.DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                System.IO.Directory.CreateDirectory(strInternalBackupPath);
                // Counts every subfolder of path, including the one just created and any folder
                // not made by this method.
                string[] dir = System.IO.Directory.GetDirectories(path);
                // When there are more than five, only the folder with the earliest creation time
                // is deleted, with all its contents. Six folders drop to five, and one deletion
                // happens per call.
                if (dir.Length > 5)
                {
                    string obsoleteDir = string.Empty;
                    DateTime obsoleteTime = DateTime.MaxValue;
                    foreach (string d in dir)
                    {
                        DateTime tmpCreationTime = System.IO.Directory.GetCreationTimeUtc(d);
                        if (tmpCreationTime < obsoleteTime)
                        {
                            obsoleteTime = tmpCreationTime;
                            obsoleteDir = d;
                        }
                    }
                    if (!string.IsNullOrEmpty(obsoleteDir))
                    {
                        System.IO.Directory.Delete(obsoleteDir, true);
                    }
                }
                // Each backup gets a new GUID file name, so several backups of the same record on
                // one day do not overwrite each other.
                iCalendarConverter.CalendarRecord2iCalendarFile(this, strInternalBackupPath + @"\" + Guid.NewGuid().ToString() + ".ics");
            }
            catch (Exception e)
            {
                // Any failure in creating, pruning or writing is only logged with the class and
                // method names; the caller gets no exception.
                TelriRen.Log.WriteLog(MethodBase.GetCurrentMethod().DeclaringType.Name, Level.All, MethodBase.GetCurrentMethod().Name + ", Fail in Backup, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
            }
        }
        #endregion


        /// <summary>
        /// One occurrence of a series that was either deleted or replaced by the event held in
        /// ExceptionCalendarRecord.
        /// </summary>
        public class RecurrenceException
        {
            public bool Deleted;
            /// <summary>
            /// Identifies the occurrence of the series this entry refers to. No method in
            /// CalendarRecord reads these three fields.
            /// </summary>
            public DateTime OriginalDateTime;
            public CalendarRecord ExceptionCalendarRecord;
        }
    }
}
