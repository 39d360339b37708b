/*
 * Converts calendar events in both directions between the program's CalendarRecord structure and
 * iCalendar text. On the way out, CalendarRecord2iCalendar writes VCALENDAR lines by hand: free
 * text is quoted-printable encoded, RRULE and EXDATE are built from the recurrence fields, and
 * each moved occurrence becomes an extra VEVENT from EvreLinecExcpt2iCalendar;
 * CalendarRecord2iCalendarFile saves those lines to disk. On the way in, iCalendar2CalendarRecord
 * cuts the text into one standalone calendar per VEVENT, and _iCalendar2CalendarRecord unfolds and
 * decodes each line through _GenerateiCalItem, sets the listed X- properties aside, and lets
 * DDay.iCal parse the rest. DDayiCalendar2CalendarRecord then maps the parsed Event onto a record,
 * and the first recurring record becomes the master that collects the others as exceptions.
 * CalendarRecord2DDayiCalendar fills a DDay Event directly, and GetBYDAY, GetDayOfWeekMask and
 * iCalSetDayOfWeek translate between day-of-week bit masks and BYDAY values.
 */
namespace SyncEngine
{
    using TelriRen;
    using DDay.iCal;
    using DDay.iCal.Components;
    using DDay.iCal.DataTypes;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Every member is static, so the class holds no per-instance state; the only shared mutable
    /// values are the two public static day-mask fields below, which the recurrence code in both
    /// directions reads.
    /// </summary>
    public class iCalendarConverter
    {
        /// <summary>
        /// X- properties that the DDay mapping does not carry. _iCalendar2CalendarRecord matches
        /// them by prefix, keeps them out of the stream it parses, and stores their values in a
        /// dictionary keyed by the text before the first colon. iCalendar2CalendarRecord(Event,
        /// ...) then copies them onto the record by exact key, and the writers emit them again as
        /// plain lines.
        /// </summary>
        protected static string[] szUnSupportedProperty = new string[] { "X-MICROSOFT-CDO-BUSYSTATUS", "X-MICROSOFT-CDO-IMPORTANCE", "X-ALRIRIO-STARTTIMEZONE", "X-ALRIRIO-ENDTIMEZONE" };

        /// <summary>
        /// Values stored in CalendarRecord.RecurrenceType. The writer turns each into an RRULE
        /// FREQ, and the DDay mapping picks one from the parsed frequency and whether BYSETPOS is
        /// present.
        /// </summary>
        protected const string FREQ_DAILY = "DAILY";
        protected const string FREQ_WEEKLY = "WEEKLY";
        protected const string FREQ_MONTHLY = "MONTHLY";
        protected const string FREQ_YEARLY = "YEARLY";
        /// <summary>
        /// MONTHNTH and YEARNTH carry an Instance number, so they are written as FREQ=MONTHLY or
        /// FREQ=YEARLY together with a numbered BYDAY or a BYSETPOS, and they are read back that
        /// way.
        /// </summary>
        protected const string FREQ_MONTHNTH = "MONTHNTH";
        protected const string FREQ_YEARNTH = "YEARNTH";

        /// <summary>
        /// Used to join several EXDATE lines inside one list entry and to end each line written to
        /// a file or stream; the stream writers pass a byte count of 2, which matches the UTF-8
        /// length of this string.
        /// </summary>
        protected const string Crlf = "\r\n";
        /// <summary>
        /// Parameter text as it appears in a property part. _GenerateiCalItem checks the uppercased
        /// text before the first colon with Contains for QUOTED-PRINTABLE and BASE64, while
        /// _iCalendar2CalendarRecord checks the whole line for QUOTED-PRINTABLE.
        /// </summary>
        private const string _DeclareEncoding = "ENCODING=";
        private const string _EncodingBase64 = "BASE64";
        private const string _EncodingQuotedPrintable = "QUOTED-PRINTABLE";
        private const string _DeclareCharset = "CHARSET=";
        private const string _CharsetUTF_8 = "UTF-8";

        /// <summary>
        /// Zero means no weekday bits are set. Both the RRULE writer and GetDayOfWeekMask use it as
        /// the empty mask.
        /// </summary>
        public static int acEmptyDay = 0;
        /// <summary>
        /// 127 is the low seven bits set. The daily RRULE branch treats a mask equal to it, with
        /// interval 1, as every day and leaves BYDAY off.
        /// </summary>
        public static int acSevenDays = 127;

        /// <summary>
        /// Convert CalendarRecord data structure to iCalendar content
        /// </summary>
        /// <param name="CalendarRecord aCalendar"></param>
        /// <param name="ref List<string> slstICalContent"></param>
        /// <returns></returns>
        public static bool CalendarRecord2iCalendar(CalendarRecord aCalendar, ref List<string> slstICalContent)
        {
            // The caller's list is reused as the output buffer, so its old contents are discarded.
            // Each entry becomes one output line once CalendarRecord2iCalendarFile appends CRLF
            // after it.
            slstICalContent.Clear();
            // The calendar header comes first; the event's VEVENT follows, then any
            // moved-occurrence VEVENTs, then END:VCALENDAR.
            slstICalContent.Add("BEGIN:VCALENDAR");
            slstICalContent.Add("VERSION:2.0");
            slstICalContent.Add("METHOD:PUBLISH");

            // The offset is taken for the current moment, not for the event's own date, so it
            // reflects the daylight-saving state at conversion time.
            TimeSpan t = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            StringBuilder sb = new StringBuilder();
            // Only a positive offset gets an explicit plus sign. For -05:00, Hours is -5 and
            // ToString("00") gives "-05", so the result is "GMT-05:00"; a zero offset gives
            // "GMT00:00"; +05:30 gives "GMT+05:30".
            if (t.Ticks > 0)
            {
                sb.Append("GMT+").Append(t.Hours.ToString("00")).Append(":").Append(t.Minutes.ToString("00"));
            }
            else
            {
                sb.Append("GMT").Append(t.Hours.ToString("00")).Append(":").Append(t.Minutes.ToString("00"));
            }
            // This X- line sits in the calendar header, outside the VEVENT, and the reading path
            // does not map it back onto a record.
            slstICalContent.Add("X-ALRIRIO-TIMEZONEOFFSET:" + sb.ToString());

            // Properties are written in a fixed order. Free-text properties are always written,
            // even when empty, while timestamps and numbers are skipped when they hold their unset
            // values (DateTime.MinValue or -1).
            slstICalContent.Add("BEGIN:VEVENT");
            // Categories
            if (!String.IsNullOrEmpty(aCalendar.Categories))
            {
                // CRLF is first collapsed to LF so each break is one character, then the value is
                // quoted-printable encoded, and finally KeepValueTheSameLine2 escapes backslashes
                // and any remaining bare LF so the value stays on one physical line. An empty
                // value is still written as a bare "CATEGORIES:".
                slstICalContent.Add("CATEGORIES;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8:" + KeepValueTheSameLine2(QuotedPrintable.QuotedPrintable.Encode(KeepValueTheSameLine1(aCalendar.Categories))));
            }
            else
            {   slstICalContent.Add("CATEGORIES:");    }
            // Class
            if (!String.IsNullOrEmpty(aCalendar.Class))
            {   slstICalContent.Add("CLASS:" + aCalendar.Class); }
            else
            {   slstICalContent.Add("CLASS:"); }
            // CreatedTimeUTC
            if (DateTime.MinValue != aCalendar.CreatedTimeUTC)
            {   slstICalContent.Add("CREATED:" + aCalendar.CreatedTimeUTC.ToString("yyyyMMddTHHmmssZ"));    }
            // Description
            if (!String.IsNullOrEmpty(aCalendar.Description))
            {
                // Same encoding pipeline as CATEGORIES; the reading path decodes it in
                // _iCalendar2CalendarRecord before DDay sees it.
                slstICalContent.Add("DESCRIPTION;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8:" + KeepValueTheSameLine2(QuotedPrintable.QuotedPrintable.Encode(KeepValueTheSameLine1(aCalendar.Description)))); 
            }
            else
            {   slstICalContent.Add("DESCRIPTION:");    }
            // TimeStampUTC
            if (DateTime.MinValue != aCalendar.TimeStampUTC)
            {   slstICalContent.Add("DTSTAMP:" + aCalendar.TimeStampUTC.ToString("yyyyMMddTHHmmssZ"));   }
            // StartTimeUTC
            if (DateTime.MinValue != aCalendar.StartTimeUTC)
            {
                // An all-day event writes a local calendar date. A start at local midnight, stored
                // as UTC, falls on the previous UTC day in zones east of UTC, and converting it
                // back to local time recovers the intended date.
                if (aCalendar.AllDayEvent)
                {   slstICalContent.Add("DTSTART;VALUE=DATE:" + aCalendar.StartTimeUTC.ToLocalTime().ToString("yyyyMMdd")); }
                else
                {   slstICalContent.Add("DTSTART:" + aCalendar.StartTimeUTC.ToString("yyyyMMddTHHmmssZ")); }
            }
            // EndTimeUTC
            if (DateTime.MinValue != aCalendar.EndTimeUTC)
            {
                // DTEND follows the same rule as DTSTART, so an all-day event gets a local date
                // and a timed event gets a UTC timestamp ending in Z.
                if (aCalendar.AllDayEvent)
                {   slstICalContent.Add("DTEND;VALUE=DATE:" + aCalendar.EndTimeUTC.ToLocalTime().ToString("yyyyMMdd"));    }
                else
                {   slstICalContent.Add("DTEND:" + aCalendar.EndTimeUTC.ToString("yyyyMMddTHHmmssZ"));  }
            }

            // LastModifiedTimeUTC
            if (DateTime.MinValue != aCalendar.LastModifiedTimeUTC)
            {   slstICalContent.Add("LAST-MODIFIED:" + aCalendar.LastModifiedTimeUTC.ToString("yyyyMMddTHHmmssZ"));    }
            // Duration
            if (-1 != aCalendar.Duration)
            {   slstICalContent.Add("DURATION:PT" + aCalendar.Duration + "M");  }
            // Location
            if (!String.IsNullOrEmpty(aCalendar.Location))
            {
                // LOCATION uses the same quoted-printable line pipeline as the other free-text
                // properties.
                slstICalContent.Add("LOCATION;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8:" + KeepValueTheSameLine2(QuotedPrintable.QuotedPrintable.Encode(KeepValueTheSameLine1(aCalendar.Location))));
            }
            else
            {   slstICalContent.Add("LOCATION:");   }
            // Priority
            if (-1 != aCalendar.Priority)
            {   slstICalContent.Add("PRIORITY:" + aCalendar.Priority);  }
            //
            // define unsupported strings
            //
            List<string> slstUnsupported = new List<string>();
            //
            // RRULE, EXDATE
            //
            if (aCalendar.IsRecurring)
            {
                // This flag decides whether the RRULE line is written at all. DAILY, MONTHLY and
                // YEARLY always set it. WEEKLY, MONTHNTH and YEARNTH set it only when the day mask
                // yields a BYDAY value. An unknown RecurrenceType leaves it false, so no RRULE is
                // written, but EXDATE and moved occurrences are still handled below.
                bool bProperty = false;
                // Each part is normally appended with a trailing semicolon. The last part is
                // sometimes written without one, and any semicolon left at the end is stripped
                // after the branches.
                string strRRULE = "RRULE:";
                if (FREQ_DAILY == aCalendar.RecurrenceType)
                {
                    strRRULE += "FREQ=DAILY;";
                    // MinValue means no end date: COUNT is written when Occurrences is positive,
                    // and otherwise the rule is open-ended. MaxValue is also treated as no end
                    // date and writes neither part. Any other date becomes UNTIL.
                    if (DateTime.MinValue == aCalendar.PatternEndDate)
                    {
                        if (aCalendar.Occurrences > 0)
                        {   strRRULE += "COUNT=" + aCalendar.Occurrences + ";";   }
                    }
                    else if (aCalendar.PatternEndDate != DateTime.MaxValue)   // not supported by specification
                    {
                        // UNTIL takes the same form as DTSTART: a UTC timestamp for timed events,
                        // or a local yyyyMMdd date for all-day events. Both use the invariant
                        // culture.
                        if (!aCalendar.AllDayEvent)
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture) + ";"; }
                        else
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ";"; }
                    }
                    // Unlike the other branches, INTERVAL here has no trailing semicolon, so BYDAY
                    // is added below with a leading one.
                    strRRULE += "INTERVAL=" + aCalendar.Interval;
                    if (acEmptyDay != aCalendar.DayOfWeekMask)
                    {
                        string strBYDAY = GetBYDAY(aCalendar.DayOfWeekMask);
                        if (!String.IsNullOrEmpty(strBYDAY))
                        {
                            // A mask of all seven days with interval 1 is the same as plain
                            // FREQ=DAILY, so BYDAY is left off. With interval 2 and the same mask,
                            // the full day list is still written after INTERVAL=2.
                            if (!(acSevenDays == aCalendar.DayOfWeekMask && aCalendar.Interval == 1))
                            {
                                strRRULE += ";BYDAY=";
                                strRRULE += strBYDAY;
                            }
                        }
                    }
                    bProperty = true;
                }
                else if (FREQ_WEEKLY == aCalendar.RecurrenceType)
                {
                    // With Interval 0 no INTERVAL part is written at all. For example, Mondays
                    // only with 4 occurrences gives "RRULE:FREQ=WEEKLY;COUNT=4;BYDAY=MO".
                    if (0 == aCalendar.Interval)
                    {
                        strRRULE += "FREQ=WEEKLY;";
                        if (DateTime.MinValue == aCalendar.PatternEndDate)
                        {
                            if (aCalendar.Occurrences > 0)
                            {   strRRULE += "COUNT=" + aCalendar.Occurrences + ";";   }
                        }
                        else if (aCalendar.PatternEndDate != DateTime.MaxValue)
                        {
                            if (!aCalendar.AllDayEvent)
                            { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture) + ";"; }
                            else
                            { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ";"; }
                        }
                        // Without a BYDAY value bProperty stays false and the weekly rule is
                        // dropped, because a weekly rule with no weekdays is not written here.
                        if (acEmptyDay != aCalendar.DayOfWeekMask)
                        {
                            string strBYDAY = GetBYDAY(aCalendar.DayOfWeekMask);
                            if (!String.IsNullOrEmpty(strBYDAY))
                            {
                                strRRULE += "BYDAY=" + strBYDAY;
                                bProperty = true;
                            }
                        }                    
                    }
                    else
                    {
                        // With a nonzero interval, INTERVAL=n; is written before BYDAY. For
                        // example, every second week on Mondays with no end gives
                        // "FREQ=WEEKLY;INTERVAL=2;BYDAY=MO".
                        strRRULE += "FREQ=WEEKLY;";
                        if (DateTime.MinValue == aCalendar.PatternEndDate)
                        {
                            if (aCalendar.Occurrences > 0)
                            {   strRRULE += "COUNT=" + aCalendar.Occurrences + ";";   }
                        }
                        else if (aCalendar.PatternEndDate != DateTime.MaxValue)
                        {
                            if (!aCalendar.AllDayEvent)
                            { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture) + ";"; }
                            else
                            { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ";"; }
                        }
                        strRRULE += "INTERVAL=" + aCalendar.Interval + ";";
                        if (acEmptyDay != aCalendar.DayOfWeekMask)
                        {
                            string strBYDAY = GetBYDAY(aCalendar.DayOfWeekMask);
                            if (!String.IsNullOrEmpty(strBYDAY))
                            {
                                strRRULE += "BYDAY=" + strBYDAY;
                                bProperty = true;
                            }
                        }
                    }
                }
                else if (FREQ_MONTHLY == aCalendar.RecurrenceType)
                {
                    // Day-of-month recurrence. For example, the 15th of every month forever gives
                    // "RRULE:FREQ=MONTHLY;INTERVAL=1;BYMONTHDAY=15". INTERVAL is always written
                    // here, whatever its value.
                    strRRULE += "FREQ=MONTHLY;";
                    if (DateTime.MinValue == aCalendar.PatternEndDate)
                    {
                        if (aCalendar.Occurrences > 0)
                        {   strRRULE += "COUNT=" + aCalendar.Occurrences + ";";   }
                    }
                    else if (aCalendar.PatternEndDate != DateTime.MaxValue)
                    {
                        if (!aCalendar.AllDayEvent)
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture) + ";"; }
                        else
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ";"; }
                    }
                    strRRULE += "INTERVAL=" + aCalendar.Interval + ";";
                    strRRULE += "BYMONTHDAY=" + aCalendar.DayOfMonth;
                    bProperty = true;
                }
                else if (FREQ_MONTHNTH == aCalendar.RecurrenceType)
                {
                    // Nth-weekday monthly recurrence. Instance selects which occurrence of the
                    // weekday inside the month is meant, and the two forms below express it.
                    strRRULE += "FREQ=MONTHLY;";
                    if (DateTime.MinValue == aCalendar.PatternEndDate)
                    {
                        if (aCalendar.Occurrences > 0)
                        {   strRRULE += "COUNT=" + aCalendar.Occurrences + ";";   }
                    }
                    else if (aCalendar.PatternEndDate != DateTime.MaxValue)
                    {
                        if (!aCalendar.AllDayEvent)
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture) + ";"; }
                        else
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ";"; }
                    }
                    strRRULE += "INTERVAL=" + aCalendar.Interval + ";";
                    if (acEmptyDay != aCalendar.DayOfWeekMask)
                    {
                        string strBYDAY = GetBYDAY(aCalendar.DayOfWeekMask);
                        if (!String.IsNullOrEmpty(strBYDAY))
                        {
                            // One weekday is written as a numbered BYDAY, so Instance 2 with
                            // Tuesday gives "BYDAY=2TU". Several weekdays are written as a plain
                            // list plus BYSETPOS=Instance, which picks the nth of all matching
                            // days in the month.
                            string[] sTemp = strBYDAY.Split(new char[] { ',' });
                            StringBuilder sbBYDAY = new StringBuilder();
                            if (sTemp.Length == 1)
                            {
                                sbBYDAY.Append(aCalendar.Instance).Append(sTemp[0]);
                                strRRULE += "BYDAY=" + sbBYDAY.ToString();
                                bProperty = true;
                            }
                            else
                            {
                                strRRULE += "BYDAY=" + strBYDAY + ";";
                                strRRULE += "BYSETPOS=" + aCalendar.Instance;
                                bProperty = true;
                            }
                        }
                    }
                }
                else if (FREQ_YEARLY == aCalendar.RecurrenceType)
                {
                    // Fixed-date yearly recurrence. INTERVAL is written only above 1 because 1 is
                    // the iCalendar default.
                    strRRULE += "FREQ=YEARLY;";
                    if (DateTime.MinValue == aCalendar.PatternEndDate)
                    {
                        if (aCalendar.Occurrences > 0)
                        {   strRRULE += "COUNT=" + aCalendar.Occurrences + ";";   }
                    }
                    else if (aCalendar.PatternEndDate != DateTime.MaxValue)
                    {
                        if (!aCalendar.AllDayEvent)
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture) + ";"; }
                        else
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ";"; }
                    }
                    if (aCalendar.Interval > 1)
                    {   strRRULE += "INTERVAL=" + aCalendar.Interval + ";";    }
                    // For example, DayOfMonth 4 and MonthOfYear 7 give "BYMONTHDAY=4;BYMONTH=7",
                    // the last part without a semicolon.
                    strRRULE += "BYMONTHDAY=" + aCalendar.DayOfMonth + ";";
                    strRRULE += "BYMONTH=" + aCalendar.MonthOfYear;
                    bProperty = true;
                }
                else if (FREQ_YEARNTH == aCalendar.RecurrenceType)
                {
                    // Nth-weekday yearly recurrence. The rule is written only when the mask yields
                    // BYDAY. For example, the fourth Thursday of month 11 gives
                    // "FREQ=YEARLY;BYDAY=TH;BYMONTH=11;BYSETPOS=4".
                    strRRULE += "FREQ=YEARLY;";
                    if (DateTime.MinValue == aCalendar.PatternEndDate)
                    {
                        if (aCalendar.Occurrences > 0)
                        {   strRRULE += "COUNT=" + aCalendar.Occurrences + ";";   }
                    }
                    else if (aCalendar.PatternEndDate != DateTime.MaxValue)
                    {
                        if (!aCalendar.AllDayEvent)
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture) + ";"; }
                        else
                        { strRRULE += "UNTIL=" + aCalendar.PatternEndDate.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ";"; }
                    }
                    if (acEmptyDay != aCalendar.DayOfWeekMask)
                    {
                        string strBYDAY = GetBYDAY(aCalendar.DayOfWeekMask);
                        if (!String.IsNullOrEmpty(strBYDAY))
                        {
                            strRRULE += "BYDAY=" + strBYDAY + ";";
                            bProperty = true;
                        }
                    }
                    if (aCalendar.Interval > 1)
                    {   strRRULE += "INTERVAL=" + aCalendar.Interval + ";";    }
                    strRRULE += "BYMONTH=" + aCalendar.MonthOfYear + ";";
                    strRRULE += "BYSETPOS=" + aCalendar.Instance;
                }
                // This strips a semicolon left at the end. For example,
                // "RRULE:FREQ=WEEKLY;COUNT=5;" becomes "RRULE:FREQ=WEEKLY;COUNT=5".
                if (strRRULE.EndsWith(";"))
                {   strRRULE = strRRULE.Remove(strRRULE.Length - 1, 1); }
                if (bProperty)
                { slstICalContent.Add(strRRULE); }
                // cancelled occurrence
                if (aCalendar.RecurrenceExceptions.Count > 0)
                {
                    // Deleted occurrences are gathered into one list entry holding CRLF-separated
                    // EXDATE lines. Since the file writer adds CRLF after each entry, each EXDATE
                    // still ends up on its own line.
                    StringBuilder sbEXDATELines = new StringBuilder();
                    foreach (CalendarRecord.RecurrenceException recExcpt in aCalendar.RecurrenceExceptions)
                    {
                        if (recExcpt.Deleted)
                        {
                            StringBuilder sbEXDATE = new StringBuilder("EXDATE");
                            // An all-day EXDATE uses the date of OriginalDateTime exactly as
                            // stored. A timed one is made UTC first; ToUniversalTime leaves a
                            // Utc-kind value unchanged and converts a Local or Unspecified one
                            // from local time.
                            if (aCalendar.AllDayEvent)
                            {   sbEXDATE.Append(";VALUE=DATE:").Append(recExcpt.OriginalDateTime.ToString("yyyyMMdd")); }
                            else
                            {    sbEXDATE.Append(":").Append(recExcpt.OriginalDateTime.ToUniversalTime().ToString("yyyyMMddTHHmmssZ")); }
                            sbEXDATELines.Append(sbEXDATE).Append(iCalendarConverter.Crlf);
                        }
                        // move the instance in the recurrence to the different time
                        else
                        {
                            // An occurrence that was moved, not deleted, becomes a full VEVENT
                            // carrying a RECURRENCE-ID. Its lines are held back in slstUnsupported
                            // and appended after the master's END:VEVENT, so they form sibling
                            // events in the same calendar.
                            List<string> slstRecExcptLines = new List<string>();
                            if (iCalendarConverter.EvreLinecExcpt2iCalendar(recExcpt.ExceptionCalendarRecord, aCalendar, recExcpt.OriginalDateTime, ref slstRecExcptLines))
                            {
                                foreach (string strRecExcptLine in slstRecExcptLines)
                                {   slstUnsupported.Add(strRecExcptLine);   }
                                continue;
                            }
                            // When the conversion reports failure, the message goes only to the
                            // console and the occurrence is left out of the output.
                            Console.WriteLine("failed to do EvreLinecExcpt2iCalendar");
                        }
                    }
                    if (sbEXDATELines.Length > 0)
                    {
                        // The trailing CRLF is removed so the list entry does not end in an empty
                        // line once the file writer adds its own CRLF.
                        sbEXDATELines = sbEXDATELines.Remove(sbEXDATELines.Length - iCalendarConverter.Crlf.Length, iCalendarConverter.Crlf.Length);
                        slstICalContent.Add(sbEXDATELines.ToString());
                    }
                }
            }
            // A Sequence of -1 means unset, so no SEQUENCE line is written; 0 is still written.
            if (-1 != aCalendar.Sequence)
            {   slstICalContent.Add("SEQUENCE:" + aCalendar.Sequence);  }
            // Summary
            if (!String.IsNullOrEmpty(aCalendar.Summary))
            {
                // SUMMARY uses the same quoted-printable line pipeline as the other free-text
                // properties.
                slstICalContent.Add("SUMMARY;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8:" + KeepValueTheSameLine2(QuotedPrintable.QuotedPrintable.Encode(KeepValueTheSameLine1(aCalendar.Summary))));
            }
            else
            {                
                slstICalContent.Add("SUMMARY:");
            }
            // Transp
            if (!String.IsNullOrEmpty(aCalendar.Transp))
            {   slstICalContent.Add("TRANSP:" + aCalendar.Transp.ToUpper());    }
            else
            {   slstICalContent.Add("TRANSP:"); }
            // UID
            if (!String.IsNullOrEmpty(aCalendar.UID))
            {   slstICalContent.Add("UID:" + aCalendar.UID);    }
            // Microsoft Outlook Busy Status
            if (!String.IsNullOrEmpty(aCalendar.MSOLBusyStatus))
            {   slstICalContent.Add("X-MICROSOFT-CDO-BUSYSTATUS:" + aCalendar.MSOLBusyStatus);   }
            // Microsoft Outlook Importance
            if (!String.IsNullOrEmpty(aCalendar.MSOLImportance))
            {   slstICalContent.Add("X-MICROSOFT-CDO-IMPORTANCE:" + aCalendar.MSOLImportance);  }
            // Start Timezone
            if (!String.IsNullOrEmpty(aCalendar.StartTimeZone))
            { slstICalContent.Add("X-ALRIRIO-STARTTIMEZONE:" + aCalendar.StartTimeZone); }
            // End Timezone
            if (!String.IsNullOrEmpty(aCalendar.EndTimeZone))
            { slstICalContent.Add("X-ALRIRIO-ENDTIMEZONE:" + aCalendar.EndTimeZone); }
            //
            // VALARM
            //
            if (aCalendar.ReminderSet)
            {
                // The reminder is written as a relative trigger before the start. For example, 15
                // minutes gives "TRIGGER:-PT15M"; DDayiCalendar2CalendarRecord negates the parsed
                // duration to get 15 back.
                slstICalContent.Add("BEGIN:VALARM");
                slstICalContent.Add("TRIGGER:-PT" + aCalendar.ReminderMinutesBeforeSet + "M");
                slstICalContent.Add("ACTION:DISPLAY");
                slstICalContent.Add("DESCRIPTION:Reminder");
                slstICalContent.Add("END:VALARM");
            }

            // The master event closes here, before the moved-occurrence VEVENTs that follow.
            slstICalContent.Add("END:VEVENT");
            //
            // Add unsupported strings
            //
            if (slstUnsupported.Count > 0)
            {
                // These lines come after the master's END:VEVENT and before END:VCALENDAR, so each
                // moved occurrence is its own VEVENT in the same calendar.
                foreach (string s in slstUnsupported)
                {   slstICalContent.Add(s); }
            }
            //
            // END:VCALENDAR
            //
            slstICalContent.Add("END:VCALENDAR");
            // A header with the method name, found by reflection, is logged first, followed by
            // every generated line at Info level, including the free-text values.
            Log.WriteLog("iCalendarConverter", Level.Info, "=====" + System.Reflection.MethodBase.GetCurrentMethod().Name + "=====");
            for (int i = 0; i < slstICalContent.Count; i++)
                Log.WriteLog("iCalendarConverter", Level.Info, slstICalContent[i]);
			// Every path through this method ends here with true.
			return true;
        }

        /// <summary>
        /// Convert iCalendar content to CalendarRecord data structure
        /// USE iCalendar LIB TO PARSE
        /// </summary>
        /// <param name="string[] szICalContent"></param>
        /// <param name="ref CalendarRecord aCalendar"></param>
        /// <returns></returns>
        public static bool iCalendar2CalendarRecord(string[] szICalContent, ref CalendarRecord aCalendar)
        {
            // The index i is shared by the loops below. The first loop copies the calendar header,
            // meaning everything before the first exact "BEGIN:VEVENT". The second loop cuts out
            // one event at a time, and each event is parsed as its own calendar made of that
            // header, the event lines and a closing END:VCALENDAR.
            int i = 0;
            List<CalendarRecord> sCalendarRecords = new List<CalendarRecord>();

            List<string> slstVCal = new List<string>();
            // vCal header
            for (; i < szICalContent.Length; i++)
            {
                // The comparison is exact and case-sensitive, so a line with other casing or
                // trailing spaces is kept as part of the header.
                if (szICalContent[i] == "BEGIN:VEVENT")
                { break; }
                slstVCal.Add(szICalContent[i]);
            }

            List<string> slstVEvent = new List<string>();
            // Each pass starts at the current line, so any lines between one END:VEVENT and the
            // next BEGIN:VEVENT join the next chunk. The loop ends at END:VCALENDAR or at the end
            // of the array. A chunk with no END:VEVENT runs to the end of the array and gets no
            // closing line.
            while (i < szICalContent.Length && szICalContent[i] != "END:VCALENDAR")
            {
                slstVEvent.Clear(); 
                for (; i < szICalContent.Length; i++)
                {
                    slstVEvent.Add(szICalContent[i]);
                    if (szICalContent[i] == "END:VEVENT")
                    {
                        // The closing END:VCALENDAR is added so each chunk, together with the
                        // header, forms a complete calendar for the parser.
                        slstVEvent.Add("END:VCALENDAR");
                        i++;
                        break;
                    }
                }

                if (slstVEvent.Count > 0)
                {
                    List<string> lstVEvent = new List<string>();
                    foreach (string strLine in slstVCal)
                    {   lstVEvent.Add(strLine); }
                    foreach (string strLine in slstVEvent)
                    {   lstVEvent.Add(strLine); }

                    CalendarRecord m = new CalendarRecord();
                    // A chunk that fails to parse is dropped, and the remaining events are still
                    // used.
                    if (_iCalendar2CalendarRecord(lstVEvent.ToArray(), ref m))
                    {   sCalendarRecords.Add(m);  }
                }
            }


            // With no parsed event the method fails. With exactly one event, that event is
            // returned as it is, recurring or not, and it is not treated as an exception.
            if (sCalendarRecords.Count == 0)
            {   return false;   }
            else if (sCalendarRecords.Count == 1)
            {   
                aCalendar = sCalendarRecords[0];
                return true;
            }
            //
            // Find master calendar
            //
            for (i = 0; i < sCalendarRecords.Count; i++)
            {
                // The first recurring record becomes the master and is removed from the list, so
                // everything left is treated as one of its exceptions. If none is recurring,
                // aCalendar is still the record the caller passed in, and its own IsRecurring
                // value decides the check below.
                if (sCalendarRecords[i].IsRecurring)
                {
                    aCalendar = sCalendarRecords[i];
                    sCalendarRecords.RemoveAt(i);
                    break;
                }
            }
            //
            // Not found, failed
            //
            if (!aCalendar.IsRecurring)
            {   return false;   }
            //
            // Process RecurrenceExceptions
            //
            for (i = 0; i < sCalendarRecords.Count; i++)
            {
                CalendarRecord.RecurrenceException Except = new CalendarRecord.RecurrenceException();
                // Without a RECURRENCE-ID, the original slot is rebuilt from the exception's own
                // local date and the master's local time of day. For example, a master at 09:00
                // local and an exception starting at 14:00 local on some day give 09:00 local on
                // that day, then converted to UTC.
                if (DateTime.MinValue == sCalendarRecords[i].RecurrenceID)
                {
                    DateTime datetimelocal = sCalendarRecords[i].StartTimeUTC.ToLocalTime();
                    DateTime localdatetime = aCalendar.StartTimeUTC.ToLocalTime();
                    Except.OriginalDateTime = new DateTime(datetimelocal.Year, datetimelocal.Month, datetimelocal.Day, localdatetime.Hour, localdatetime.Minute, localdatetime.Second).ToUniversalTime();
                }
                else if (aCalendar.AllDayEvent)
                {   Except.OriginalDateTime = sCalendarRecords[i].RecurrenceID.ToUniversalTime().ToLocalTime(); }
                else
                {   Except.OriginalDateTime = sCalendarRecords[i].RecurrenceID.ToUniversalTime();   }

                // Every event collected here counts as moved, not deleted; deleted occurrences
                // come only from EXDATE, in DDayiCalendar2CalendarRecord.
                Except.Deleted = false;
                Except.ExceptionCalendarRecord = sCalendarRecords[i];
                aCalendar.RecurrenceExceptions.Add(Except);
            }

            return true;
        }

        /// <summary>
        /// USE iCalendar LIB TO PARSE
        /// </summary>
        /// <param name="szICalContent"></param>
        /// <param name="aCalendar"></param>
        /// <returns></returns>
        private static bool _iCalendar2CalendarRecord(string[] szICalContent, ref CalendarRecord aCalendar)
        {
            // The lines are rewritten into an in-memory UTF-8 stream for DDay.iCal to parse.
            // _GenerateiCalItem advances i and returns one unfolded logical line per call, or null
            // at the end. The listed X- properties are kept out of the stream and collected in the
            // dictionary instead.
            int i = 0;
            Stream fin = new MemoryStream();
            string strLine = null;
            Dictionary<string, string> dictionaryUnsupportProperty = new Dictionary<string, string>();
            // parse unsupported properties
            while ((strLine = _GenerateiCalItem(szICalContent, ref i)) != null)
            {
                // Each matching prefix stores the value under the text before the first colon,
                // including any parameters. A line such as "X-MICROSOFT-CDO-BUSYSTATUS;A=1:x" is
                // therefore stored under a key that the exact-key lookups later do not find, and a
                // second line with the same key makes Dictionary.Add throw ArgumentException.
                if (strLine.StartsWith("X-") && IsUnSupportedProperty(strLine))
                {
                    foreach (string strUnSupportProperty in iCalendarConverter.szUnSupportedProperty)
                    {
                        if (strLine.StartsWith(strUnSupportProperty))
                        {
                            string strProperty = String.Empty;
                            string strValue = String.Empty;
                            if (ParsePropertyValue(strLine, ref strProperty, ref strValue))
                            {
                                dictionaryUnsupportProperty.Add(strProperty, iCalendarConverter.EscapeCharHandling(strValue));
                            }
                        }
                    }
                }
                else if (strLine.Contains(iCalendarConverter._EncodingQuotedPrintable))
                {
                    string strNewLine = strLine;
                    string strProperty = String.Empty;
                    string strValue = String.Empty;
                    if (ParsePropertyValue(strLine, ref strProperty, ref strValue))
                    {
                        string strValueQP = QuotedPrintable.QuotedPrintable.Decode(strValue);
                        strNewLine = strProperty + ":" + strValueQP;
                    }
                    // Lines reach the stream as UTF-8 bytes followed by CRLF, one logical property
                    // per physical line, so the parser never sees folding or soft breaks.
                    byte[] szByte = System.Text.Encoding.UTF8.GetBytes(iCalendarConverter.EscapeCharHandling(strNewLine));
                    fin.Write(szByte, 0, szByte.Length);
                    fin.Write(Encoding.UTF8.GetBytes(iCalendarConverter.Crlf), 0, 2);
                }
                else if (strLine.StartsWith("RRULE"))
                {
                    // When the character after RRULE is a colon, a trailing semicolon is removed
                    // before parsing. For example, "RRULE:FREQ=DAILY;" becomes "RRULE:FREQ=DAILY".
                    if (strLine["RRULE".Length] == ':' && strLine.EndsWith(";"))
                    {   strLine = strLine.Remove(strLine.Length - 1, 1);    }
                    byte[] szByte = System.Text.Encoding.UTF8.GetBytes(iCalendarConverter.EscapeCharHandling(strLine));
                    fin.Write(szByte, 0, szByte.Length);
                    fin.Write(Encoding.UTF8.GetBytes(iCalendarConverter.Crlf), 0, 2);
                }
                else
                {
                    byte[] szByte = System.Text.Encoding.UTF8.GetBytes(iCalendarConverter.EscapeCharHandling(strLine));
                    fin.Write(szByte, 0, szByte.Length);
                    fin.Write(Encoding.UTF8.GetBytes(iCalendarConverter.Crlf), 0, 2);
                }
            }
            // Writing leaves the position at the end of the stream, so it is moved back to the
            // start before the parser reads it.
            fin.Seek(0, SeekOrigin.Begin);
            //
            /////////////////iCalendar vEvent
            //
            iCalendar icalendar = iCalendar.LoadFromStream(fin);
            // Only the first event in the parsed calendar is used; the caller has already cut the
            // input so each chunk holds one VEVENT.
            if (icalendar.Events.Count > 0 && iCalendar2CalendarRecord(icalendar.Events[0], ref aCalendar, ref dictionaryUnsupportProperty))
            {   return true;    }
            else
            {   return false;   }
        }

        /// <summary>
        /// Convert iCalendar content to CalendarRecord data structure
        /// USE iCal Library to Parse
        /// </summary>
        /// <param name="Event iCalEvent"></param>
        /// <param name="CalendarRecord aCalendar"></param>
        /// <returns></returns>
        public static bool iCalendar2CalendarRecord(Event iCalEvent, ref CalendarRecord aCalendar, ref Dictionary<string, string> dictionaryUnsupportProperty)
        {
            // The origin is tagged on the record before mapping. The four set-aside X- values are
            // then copied only when their exact key is present, so values already in the record
            // stay otherwise.
            aCalendar.FromApp = CalendarRecord.FromApplication.Android;
        
            if (!DDayiCalendar2CalendarRecord(iCalEvent, ref aCalendar))
            {   return false;   }

            if (dictionaryUnsupportProperty.ContainsKey("X-MICROSOFT-CDO-BUSYSTATUS"))
            {   aCalendar.MSOLBusyStatus = dictionaryUnsupportProperty["X-MICROSOFT-CDO-BUSYSTATUS"]; }
            if (dictionaryUnsupportProperty.ContainsKey("X-MICROSOFT-CDO-IMPORTANCE"))
            {   aCalendar.MSOLImportance = dictionaryUnsupportProperty["X-MICROSOFT-CDO-IMPORTANCE"]; }
            // start/end timezone
            if (dictionaryUnsupportProperty.ContainsKey("X-ALRIRIO-STARTTIMEZONE"))
            {   aCalendar.StartTimeZone = dictionaryUnsupportProperty["X-ALRIRIO-STARTTIMEZONE"]; }
            if (dictionaryUnsupportProperty.ContainsKey("X-ALRIRIO-ENDTIMEZONE"))
            {   aCalendar.EndTimeZone = dictionaryUnsupportProperty["X-ALRIRIO-ENDTIMEZONE"]; }

            return true;
        }

        /// <summary>
        /// Maps the calendar-level X-WR properties and the default flag onto the record and marks
        /// it with OnlyCalName true, while the Event overload below marks false. bool.Parse accepts
        /// only true or false, ignoring case and surrounding spaces, and throws FormatException on
        /// anything else.
        /// </summary>
        public static bool DDayiCalendar2CalendarRecord(iCalendar cal, ref CalendarRecord aCalendar)
        {
            // iCalendar Name
            if (cal.Properties["X-WR-CALNAME"] != null)
            { aCalendar.CalName = cal.Properties["X-WR-CALNAME"].Value; }
            // iCalendar Description
            if (cal.Properties["X-WR-CALDESC"] != null)
            { aCalendar.CalDesc = cal.Properties["X-WR-CALDESC"].Value; }
            // Foundation ID
            if (cal.Properties["X-WR-RELCALID"] != null)
            { aCalendar.CalID = cal.Properties["X-WR-RELCALID"].Value; }
            if (cal.Properties["X-ALRIRIO-DEFAULT"] != null)
            { aCalendar.PrimaryCalendar = bool.Parse(cal.Properties["X-ALRIRIO-DEFAULT"].Value); }

            aCalendar.OnlyCalName = true;
            return true;
        }

        /// <summary>
        /// Copies a parsed DDay Event onto the record. Each optional property overwrites a field
        /// only when present, so absent ones keep the record's prior values. Transp is always
        /// overwritten with the enum's name, for example "Opaque". Recurrence fields are set from
        /// the first RRULE only.
        /// </summary>
        public static bool DDayiCalendar2CalendarRecord(Event iCalEvent, ref CalendarRecord aCalendar)
        {
            // iCalendar Name
            if (iCalEvent.iCalendar.Properties["X-WR-CALNAME"] != null)
            { aCalendar.CalName = iCalEvent.iCalendar.Properties["X-WR-CALNAME"].Value; }
            // iCalendar Description
            if (iCalEvent.iCalendar.Properties["X-WR-CALDESC"] != null)
            { aCalendar.CalDesc = iCalEvent.iCalendar.Properties["X-WR-CALDESC"].Value; }
            // Foundation ID
            if (iCalEvent.iCalendar.Properties["X-WR-RELCALID"] != null)
            { aCalendar.CalID = iCalEvent.iCalendar.Properties["X-WR-RELCALID"].Value; }
            if (iCalEvent.iCalendar.Properties["X-ALRIRIO-DEFAULT"] != null)
            { aCalendar.PrimaryCalendar = bool.Parse(iCalEvent.iCalendar.Properties["X-ALRIRIO-DEFAULT"].Value); }

            aCalendar.OnlyCalName = false;
            // Start DateTime
            if (iCalEvent.DTStart != null && DateTime.MinValue != iCalEvent.DTStart.Value)
            {   aCalendar.StartTimeUTC = iCalEvent.DTStart.UTC; }
            // End DateTime
            if (iCalEvent.DTEnd != null && DateTime.MinValue != iCalEvent.DTEnd.Value)
            {   aCalendar.EndTimeUTC = iCalEvent.DTEnd.UTC; }
            // Timestamp DateTime
            if (iCalEvent.DTStamp != null && DateTime.MinValue != iCalEvent.DTStamp.Value)
            {   aCalendar.TimeStampUTC = iCalEvent.DTStamp.UTC;   }
            // CreatedTimeUTC
            if (iCalEvent.Created != null)
            {   aCalendar.CreatedTimeUTC = iCalEvent.Created.UTC;  }
            // Last_Modified
            if (iCalEvent.Last_Modified != null)
            {   aCalendar.LastModifiedTimeUTC = iCalEvent.Last_Modified.UTC; }
            // Summary
            if (iCalEvent.Summary != null)
            {   aCalendar.Summary = iCalEvent.Summary.Value;  }
            // Description
            if (iCalEvent.Description != null)
            {   aCalendar.Description = iCalEvent.Description.Value;  }
            // UID
            if (iCalEvent.UID != null)
            {   aCalendar.UID = iCalEvent.UID.Value;  }
            // Category
            if (!String.IsNullOrEmpty(iCalEvent.Category))
            {   aCalendar.Categories = iCalEvent.Category; }
            // Class
            if (iCalEvent.Class != null)
            {   aCalendar.Class = iCalEvent.Class.Value;  }
            // Location
            if (iCalEvent.Location != null)
            {   aCalendar.Location = iCalEvent.Location.Value;    }
            // Priority
            if (iCalEvent.Priority != null)
            {   aCalendar.Priority = iCalEvent.Priority.Value;    }
            // Sequence
            if (iCalEvent.Sequence != null)
            {   aCalendar.Sequence = iCalEvent.Sequence.Value;    }
            // Transp
            aCalendar.Transp = iCalEvent.Transp.ToString();
            // IsAllDay
            aCalendar.AllDayEvent = iCalEvent.IsAllDay;
            // Duration
            if (iCalEvent.Duration != null)
            {   aCalendar.Duration = Convert.ToInt32(iCalEvent.Duration.Value.TotalMinutes);  }
            
            // bRecurrence starts false, is set true when an RRULE exists, and is cleared again for
            // frequencies this record cannot express. When it ends false, the block below resets
            // the pattern fields, even though IsRecurring was set true first.
            bool bRecurrence = false;
            if (iCalEvent.RRule != null && iCalEvent.RRule.Length > 0)
            {
                bRecurrence = true;
                aCalendar.IsRecurring = true;
                // Recurrencerule
                RecurrencePattern recurrencePattern = iCalEvent.RRule[0];
                // pattern start date
                if (iCalEvent.DTStart != null && DateTime.MinValue != iCalEvent.DTStart.Value)
                {   aCalendar.PatternStartDate = iCalEvent.DTStart.UTC; }
                // pattern end date
                if (recurrencePattern.Until != null)
                {
                    // UNTIL is moved to the start's local time of day. If that is later than UNTIL
                    // itself, one day is taken off, because that day's occurrence would fall past
                    // UNTIL. For example, with a start at 10:00 local and UNTIL at 08:00 local on
                    // day D, the end becomes 10:00 on the day before D; with UNTIL at 23:59 on D,
                    // it stays 10:00 on D.
                    DateTime endday = recurrencePattern.Until.Value.ToLocalTime();
                    // StartTimeUTC was filled from DTSTART above, so the time of day comes from
                    // this event's start.
                    DateTime pdatetimelocal = aCalendar.StartTimeUTC.ToLocalTime();
                    DateTime until = new DateTime(endday.Year, endday.Month, endday.Day, pdatetimelocal.Hour, pdatetimelocal.Minute, pdatetimelocal.Second, DateTimeKind.Local);
                    if (endday < until)
                    {   aCalendar.PatternEndDate = (until - new TimeSpan(1, 0, 0, 0)).ToUniversalTime(); }
                    else
                    {   aCalendar.PatternEndDate = until.ToUniversalTime(); }
                }
                else if (recurrencePattern.Count > -1)
                {   aCalendar.Occurrences = recurrencePattern.Count; }
                
                // DAILY and WEEKLY keep the interval and the BYDAY mask. MONTHLY and YEARLY split
                // on BYSETPOS into the NTH types or the fixed-date types.
                switch (recurrencePattern.Frequency)
                {
                    case FrequencyType.Daily:
                        aCalendar.RecurrenceType = FREQ_DAILY;
                        aCalendar.Interval = recurrencePattern.Interval;
                        aCalendar.DayOfWeekMask = GetDayOfWeekMask(recurrencePattern);
                        break;

                    case FrequencyType.Weekly:
                        aCalendar.RecurrenceType = FREQ_WEEKLY;
                        aCalendar.Interval = recurrencePattern.Interval;
                        aCalendar.DayOfWeekMask = GetDayOfWeekMask(recurrencePattern);
                        break;

                    case FrequencyType.Monthly:
                        // A monthly rule with BYSETPOS becomes MONTHNTH: the first BYSETPOS value
                        // is the Instance, and BYDAY gives the weekday mask.
                        if (recurrencePattern.BySetPos.Count > 0)
                        {   // MONTHNTH
                            aCalendar.RecurrenceType = FREQ_MONTHNTH;
                            aCalendar.Interval = recurrencePattern.Interval;
                            if (recurrencePattern.BySetPos.Count > 0)
                            {   aCalendar.Instance = recurrencePattern.BySetPos[0]; }
                            aCalendar.DayOfWeekMask = GetDayOfWeekMask(recurrencePattern);
                        }
                        else
                        {   // MONTHLY
                            aCalendar.RecurrenceType = FREQ_MONTHLY;
                            aCalendar.Interval = recurrencePattern.Interval;
                            if (recurrencePattern.ByMonthDay.Count > 0)
                            {
                                // Only the first BYMONTHDAY is kept.
                                aCalendar.DayOfMonth = recurrencePattern.ByMonthDay[0];
                                //patch
                                if (aCalendar.DayOfMonth != aCalendar.StartTimeUTC.ToLocalTime().Day)
                                {
                                    // When the start's local day differs from BYMONTHDAY, the
                                    // start is moved to that day in the same month at the same
                                    // local time, and the end is shifted by the same amount. For
                                    // example, a start on the 10th with BYMONTHDAY=15 gives ts =
                                    // -5 days, so both the start and the end move 5 days later.
                                    // ForceSyncBack is then set.
                                    DateTime tlocal = aCalendar.StartTimeUTC.ToLocalTime();
                                    DateTime onlydate = new DateTime(tlocal.Year, tlocal.Month, aCalendar.DayOfMonth, tlocal.Hour, tlocal.Minute, tlocal.Second, DateTimeKind.Local);
                                    aCalendar.StartTimeUTC = onlydate.ToUniversalTime();
                                    aCalendar.PatternStartDate = aCalendar.StartTimeUTC;

                                    TimeSpan ts = tlocal - onlydate;
                                    aCalendar.EndTimeUTC = aCalendar.EndTimeUTC - ts;
                                    aCalendar.ForceSyncBack = true;
                                }
                            }
                            else if (recurrencePattern.ByDay.Count == 1)
                            {
                                aCalendar.DayOfWeekMask = GetDayOfWeekMask(recurrencePattern);
                                aCalendar.Instance = recurrencePattern.ByDay[0].Num;
                                aCalendar.RecurrenceType = FREQ_MONTHNTH;
                            }
                        }
                        break;

                    case FrequencyType.Yearly:
                        // A yearly rule with BYSETPOS becomes YEARNTH, taking the first BYSETPOS,
                        // the first BYMONTH and the BYDAY mask. Otherwise it becomes YEARLY,
                        // taking the first BYMONTHDAY and the first BYMONTH.
                        if (recurrencePattern.BySetPos.Count > 0)
                        {   // YEARNTH
                            aCalendar.RecurrenceType = FREQ_YEARNTH;
                            aCalendar.Interval = recurrencePattern.Interval;
                            if (recurrencePattern.BySetPos.Count > 0)
                            {   aCalendar.Instance = recurrencePattern.BySetPos[0]; }
                            aCalendar.DayOfWeekMask = GetDayOfWeekMask(recurrencePattern);
                            if (recurrencePattern.ByMonth.Count > 0)
                            {   aCalendar.MonthOfYear = recurrencePattern.ByMonth[0];   }
                        }
                        else
                        { // YEARLY
                            aCalendar.RecurrenceType = FREQ_YEARLY;
                            aCalendar.Interval = recurrencePattern.Interval;
                            if (recurrencePattern.ByMonthDay.Count > 0)
                            {   aCalendar.DayOfMonth = recurrencePattern.ByMonthDay[0]; }
                            if (recurrencePattern.ByMonth.Count > 0)
                            {   aCalendar.MonthOfYear = recurrencePattern.ByMonth[0];   }
                        }
                        break;
                    // The record has no way to express sub-daily or unknown frequencies, so such
                    // events are stored as non-recurring.
                    case FrequencyType.Secondly:
                        bRecurrence = false;
                        break;
                    case FrequencyType.Minutely:
                        bRecurrence = false;
                        break;
                    case FrequencyType.Hourly:
                        bRecurrence = false;
                        break;
                    case FrequencyType.None:
                    default:
                        bRecurrence = false;
                        break;
                }
                //
                // Cancelled occurrence
                //
                if (iCalEvent.ExDate != null && iCalEvent.ExDate.Length > 0)
                {
                    // Each EXDATE period becomes a deleted exception. All-day events keep the date
                    // part of the period start with no zone conversion, matching how the writer
                    // emits VALUE=DATE exclusions.
                    foreach (RecurrenceDates recurrenceDate in iCalEvent.ExDate)
                    {
                        foreach (Period period in recurrenceDate.Periods)
                        {
                            CalendarRecord.RecurrenceException excpt = new CalendarRecord.RecurrenceException();
                            if (aCalendar.AllDayEvent)
                            {   excpt.OriginalDateTime = period.StartTime.Date; }
                            else
                            {   excpt.OriginalDateTime = period.StartTime.UTC; }
                            excpt.Deleted = true;
                            aCalendar.RecurrenceExceptions.Add(excpt);
                        }
                    }
                }
            }
            // Non-recurring records get sentinel values: MinValue dates, -1 numbers, a zero mask
            // and an empty type. The writers test for these to skip the recurrence output. A
            // RECURRENCE-ID is copied only on this path, and iCalendar2CalendarRecord uses it to
            // find the exception's original slot.
            if (!bRecurrence)
            {
                // Recurrence information
                aCalendar.IsRecurring = false;
                aCalendar.PatternStartDate = DateTime.MinValue;
                aCalendar.PatternEndDate = DateTime.MinValue;
                aCalendar.MonthOfYear = -1;
                aCalendar.DayOfMonth = -1;
                aCalendar.DayOfWeekMask = 0;
                aCalendar.Interval = -1;
                aCalendar.Occurrences = -1;
                aCalendar.RecurrenceType = String.Empty;
                // Calendar with Recurrence-ID
                if (iCalEvent.Recurrence_ID != null && DateTime.MinValue != iCalEvent.Recurrence_ID.UTC)
                {   aCalendar.RecurrenceID = iCalEvent.Recurrence_ID.UTC; }
            }
            //For reminder setting
            aCalendar.ReminderSet = false;
            // The reminder is reset before reading, so an event without a usable alarm ends with
            // no reminder. Only the first alarm counts, and only if its trigger has a duration;
            // for example, a duration of -15 minutes becomes 15.
            aCalendar.ReminderMinutesBeforeSet = -1;
            if (iCalEvent.Alarms.Count > 0)
            {
                Alarm m = iCalEvent.Alarms[0];
                if (m.Trigger != null && m.Trigger.Duration != null)
                {
                    aCalendar.ReminderSet = true;
                    TimeSpan duration = m.Trigger.Duration.Value;
                    aCalendar.ReminderMinutesBeforeSet = -Convert.ToInt32(duration.TotalMinutes);
                }
            }

            return true;
        }


        /// <summary>
        /// Convert CalendarRecord data structure to iCalendar content
        /// USE iCal Library to Convert
        /// </summary>
        /// <param name="aCalendar"></param>
        /// <param name="ref DDay.iCal.iCalendar cal"></param>
        /// <returns></returns>
        public static bool CalendarRecord2DDayiCalendar_cal(CalendarRecord aCalendar, ref iCalendar cal)
        {
            //
            // iCalendar Properties
            //
            // iCalendar Name
            if (cal.Properties["X-WR-CALNAME"] == null)
            {   cal.AddProperty("X-WR-CALNAME", aCalendar.CalName); }
            else
            {   cal.Properties["X-WR-CALNAME"].Value = aCalendar.CalName;   }
            // CalDesc
            if (cal.Properties["X-WR-CALDESC"] == null)
            {   cal.AddProperty("X-WR-CALDESC", aCalendar.CalDesc); }
            else
            {   cal.Properties["X-WR-CALDESC"].Value = aCalendar.CalDesc;   }

            // Only the calendar name and description are written. Each is added when missing and
            // otherwise overwritten, so repeated calls do not duplicate properties. The other
            // calendar properties read by DDayiCalendar2CalendarRecord are not written here.
            return true;
        }

        /// <summary>
        /// Fills a DDay Event from the record, so an already loaded event can be updated in place.
        /// Empty or MinValue fields leave the event's existing values alone. Priority is always
        /// set, with a non-positive value becoming 5. Sequence is only ever raised, never lowered.
        /// Duration is set only when positive, and the RRULE is rebuilt from scratch.
        /// </summary>
        public static bool CalendarRecord2DDayiCalendar(CalendarRecord aCalendar, ref Event iCalEvent)
        {
            // IsAllDay
            iCalEvent.IsAllDay = aCalendar.AllDayEvent;

            // StartTimeUTC
            if (DateTime.MinValue != aCalendar.StartTimeUTC)
            {
                // The date is built from a string so the library parses the same form the text
                // writer emits: a local yyyyMMdd date for all-day events, or a UTC timestamp
                // ending in Z.
                iCalEvent.DTStart = new iCalDateTime(aCalendar.AllDayEvent ? aCalendar.StartTimeUTC.ToLocalTime().ToString("yyyyMMdd") : aCalendar.StartTimeUTC.ToString("yyyyMMddTHHmmssZ"));
            }

            // EndTimeUTC
            if (DateTime.MinValue != aCalendar.EndTimeUTC)
            {
                iCalEvent.DTEnd = new iCalDateTime(aCalendar.AllDayEvent ? aCalendar.EndTimeUTC.ToLocalTime().ToString("yyyyMMdd") : aCalendar.EndTimeUTC.ToString("yyyyMMddTHHmmssZ"));
            }

            // TimeStampUTC
            if (DateTime.MinValue != aCalendar.TimeStampUTC)
            {   iCalEvent.DTStamp = new iCalDateTime(aCalendar.TimeStampUTC);  }

            // CreatedTimeUTC
            if (DateTime.MinValue != aCalendar.CreatedTimeUTC)
            {   iCalEvent.Created = new iCalDateTime(aCalendar.CreatedTimeUTC);   }

            // LastModifiedTimeUTC
            if (DateTime.MinValue != aCalendar.LastModifiedTimeUTC)
            {   iCalEvent.Last_Modified = new iCalDateTime(aCalendar.LastModifiedTimeUTC); }

            // Summary
            if (!String.IsNullOrEmpty(aCalendar.Summary))
            {   iCalEvent.Summary = new Text(aCalendar.Summary);   }

            // Description
            if (!String.IsNullOrEmpty(aCalendar.Description))
            {   iCalEvent.Description = new Text(aCalendar.Description);   }

            // Category
            if (!String.IsNullOrEmpty(aCalendar.Categories))
            {   iCalEvent.Category = aCalendar.Categories;  }

            // Class
            if (!String.IsNullOrEmpty(aCalendar.Class))
            {   iCalEvent.Class = new Text(aCalendar.Class);    }

            // Location
            if (!String.IsNullOrEmpty(aCalendar.Location))
            {   iCalEvent.Location = new Text(aCalendar.Location);  }

            // Priority
            iCalEvent.Priority = new Integer(aCalendar.Priority > 0 ? aCalendar.Priority : 5);
           
            // Sequence
            if (aCalendar.Sequence > iCalEvent.Sequence.Value)
            {   iCalEvent.Sequence = new Integer(aCalendar.Sequence);  }

            // Transp
            if (!String.IsNullOrEmpty(aCalendar.Transp))
            {
                // Only the exact uppercase forms match. A Transp read by
                // DDayiCalendar2CalendarRecord holds the enum name, for example "Opaque", so it
                // leaves the event's transparency as it was.
                if (aCalendar.Transp == "OPAQUE")
                {   iCalEvent.Transp = Transparency.Opaque;   }
                else if (aCalendar.Transp == "TRANSPARENT")
                {   iCalEvent.Transp = Transparency.Transparent;  }
            }

            // Duration
            if (aCalendar.Duration > 0)
            {   iCalEvent.Duration = new Duration(TimeSpan.FromMinutes(aCalendar.Duration));  }

            //
            // Recurrence
            //
            if (aCalendar.IsRecurring)
            {
                // Any existing rules are replaced by a single new pattern, so a second RRULE on
                // the event is lost.
                iCalEvent.RRule = new RecurrencePattern[1];
                RecurrencePattern recurrencePattern = iCalEvent.RRule[0] = new RecurrencePattern();

                // RRule StartTime, only patch, proper way need to remove for stability risk
                // If the recurring component has an "RRULE" property, then the "DTSTART"
                // property MUST also be included in the component.
                if (DateTime.MinValue != aCalendar.PatternStartDate)
                {
                    // When a pattern start exists, it overwrites DTSTART as a UTC timestamp, also
                    // for all-day events, replacing the date form set above. Below, a set
                    // PatternEndDate (MaxValue included) becomes UNTIL; otherwise an Occurrences
                    // value of 0 or more becomes COUNT.
                    iCalEvent.DTStart = new iCalDateTime(aCalendar.PatternStartDate.ToString("yyyyMMddTHHmmssZ"));
                }

                // End DateTime
                if (DateTime.MinValue != aCalendar.PatternEndDate)
                {   recurrencePattern.Until = new iCalDateTime(aCalendar.PatternEndDate.ToString("yyyyMMddTHHmmssZ")); }
                else if (aCalendar.Occurrences > -1)
                {   recurrencePattern.Count = aCalendar.Occurrences;  }

                // A zero or negative Interval becomes 1. An empty or unknown RecurrenceType
                // removes the RRULE, so the event is written as non-recurring even though
                // IsRecurring was true.
                switch (aCalendar.RecurrenceType)
                {
                    case FREQ_DAILY:
                        recurrencePattern.Frequency = FrequencyType.Daily;
                        recurrencePattern.Interval = aCalendar.Interval > 0 ? aCalendar.Interval : 1;
                        iCalSetDayOfWeek(aCalendar.DayOfWeekMask, ref recurrencePattern);
                        break;
                    case FREQ_WEEKLY:
                        recurrencePattern.Frequency = FrequencyType.Weekly;
                        recurrencePattern.Interval = aCalendar.Interval > 0 ? aCalendar.Interval : 1;
                        iCalSetDayOfWeek(aCalendar.DayOfWeekMask, ref recurrencePattern);
                        break;
                    case FREQ_MONTHNTH:
                        recurrencePattern.Frequency = FrequencyType.Monthly;
                        recurrencePattern.Interval = aCalendar.Interval > 0 ? aCalendar.Interval : 1;
                        // A zero or negative Instance leaves the monthly pattern with only
                        // frequency and interval, with no BYSETPOS or BYDAY.
                        if (aCalendar.Instance > 0)
                        {
                            if (recurrencePattern.BySetPos.Count > 0)
                            {   recurrencePattern.BySetPos[0] = aCalendar.Instance; }
                            else
                            {   recurrencePattern.BySetPos.Add(aCalendar.Instance); }
                            // iCalSetDayOfWeek clears ByDay before filling it, so weekdays from
                            // earlier patterns never mix in.
                            iCalSetDayOfWeek(aCalendar.DayOfWeekMask, ref recurrencePattern);
                        }
                        break;
                    case FREQ_MONTHLY:
                        recurrencePattern.Frequency = FrequencyType.Monthly;
                        recurrencePattern.Interval = aCalendar.Interval > 0 ? aCalendar.Interval : 1;
                        // A DayOfMonth of 0 or less writes no BYMONTHDAY. The first entry is
                        // replaced in place, so only one month day is kept.
                        if (aCalendar.DayOfMonth > 0)
                        {
                            // Clear all other select month day(s)
                            if (recurrencePattern.ByMonthDay.Count > 0)
                            {   recurrencePattern.ByMonthDay[0] = aCalendar.DayOfMonth; }
                            else
                            {   recurrencePattern.ByMonthDay.Add(aCalendar.DayOfMonth);    }
                        }
                        break;
                    case FREQ_YEARNTH:
                        recurrencePattern.Frequency = FrequencyType.Yearly;
                        recurrencePattern.Interval = aCalendar.Interval > 0 ? aCalendar.Interval : 1;

                        // YEARNTH needs a positive Instance to write BYSETPOS, BYDAY and BYMONTH;
                        // otherwise only the frequency and interval are set.
                        if (aCalendar.Instance > 0)
                        {
                            if (recurrencePattern.BySetPos.Count > 0)
                            {   recurrencePattern.BySetPos[0] = aCalendar.Instance; }
                            else
                            {   recurrencePattern.BySetPos.Add(aCalendar.Instance); }
                            iCalSetDayOfWeek(aCalendar.DayOfWeekMask, ref recurrencePattern);
                            // Add month
                            if (recurrencePattern.ByMonth.Count > 0)
                            {   recurrencePattern.ByMonth[0] = aCalendar.MonthOfYear; }
                            else
                            {   recurrencePattern.ByMonth.Add(aCalendar.MonthOfYear);  }
                        }
                        break;
                    case FREQ_YEARLY:
                        recurrencePattern.Frequency = FrequencyType.Yearly;
                        recurrencePattern.Interval = aCalendar.Interval > 0 ? aCalendar.Interval : 1;

                        // BYMONTH is written only together with BYMONTHDAY, so a yearly record
                        // with no DayOfMonth keeps neither.
                        if (aCalendar.DayOfMonth > 0)
                        {
                            // Clear all other select month day(s)
                            if (recurrencePattern.ByMonthDay.Count > 0)
                            {   recurrencePattern.ByMonthDay[0] = aCalendar.DayOfMonth; }
                            else
                            {   recurrencePattern.ByMonthDay.Add(aCalendar.DayOfMonth); }

                            // Add month
                            if (recurrencePattern.ByMonth.Count > 0)
                            {   recurrencePattern.ByMonth[0] = aCalendar.MonthOfYear; }
                            else
                            {   recurrencePattern.ByMonth.Add(aCalendar.MonthOfYear);  }
                        }
                        break;
                    default:
                        // Setting RRule to null drops the pattern created above, as well as any
                        // UNTIL or COUNT already stored in it.
                        iCalEvent.RRule = null;
                        break;
                }

            }
            //
            // Alarm
            //
            if (aCalendar.ReminderSet && aCalendar.ReminderMinutesBeforeSet > 0)
            {
                // A reminder is written only when it is set with a positive number of minutes. The
                // alarm list is created if missing, and the first alarm is reused, so its other
                // settings stay. For example, 15 minutes becomes a trigger of -15 minutes.
                if (iCalEvent.Alarms == null)
                {   iCalEvent.Alarms = new List<Alarm>();    }
                if (iCalEvent.Alarms.Count == 0)
                {   iCalEvent.Alarms.Add(new Alarm());   }
                iCalEvent.Alarms[0].Trigger = new Trigger(TimeSpan.FromMinutes(-aCalendar.ReminderMinutesBeforeSet));
            }
            return true;
        }

        /// <summary>
        /// Generate iCalendar item to cover format issue(like line folding, base64)
        /// </summary>
        /// <param name="classEvent"></param>
        /// <returns></returns>
        private static string _GenerateiCalItem(string[] szICalContent, ref int index)
        {
            // Returns the next logical property line starting at index and advances index past
            // every physical line it used. It returns null once index is past the end or when it
            // reaches a null entry, which ends the caller's read loop.
            if (index > szICalContent.Length - 1)
            {   return null;    }
            bool bEncodingQuotedPrintable;
            bool bEncodingBase64;
            string strLine;
            int nIndex;
            string strProperty;
            do
            {
                strLine = szICalContent[index++];
                if (null == strLine)
                {   return null;    }
                // The property part is the text before the first colon. With no colon, Math.Max
                // keeps the length at 0, so the part is empty and neither encoding flag is set.
                nIndex = strLine.IndexOf(':');
                nIndex = Math.Max(nIndex, 0);
                strProperty = strLine.Substring(0, nIndex);
                // Uppercasing lets a lowercase "encoding=quoted-printable" parameter match as
                // well.
                strProperty = strProperty.ToUpperInvariant();
                // Contains matches the marker anywhere in the property part. For example,
                // "DESCRIPTION;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8" sets the quoted-printable
                // flag.
                bEncodingQuotedPrintable = strProperty.Contains(_EncodingQuotedPrintable);
                bEncodingBase64 = strProperty.Contains(_EncodingBase64);
            }
            // Keeps reading while the line is empty, starts with a space (a folded continuation)
            // or carries both encodings. It stops at the first ordinary property line or at the
            // end of the array. A continuation line with no property line before it is skipped;
            // continuations after a property line are joined below.
            while (!(!string.IsNullOrEmpty(strLine)
                && !strLine.StartsWith(" ", StringComparison.Ordinal)
                && (!bEncodingQuotedPrintable || !bEncodingBase64))
                && index < szICalContent.Length);

            // Folded continuation lines, which start with a space or tab, are appended without
            // that first character, so "DESCRIPTION:Hel" followed by " lo" gives
            // "DESCRIPTION:Hello". This is skipped when a quoted-printable line ends with '=',
            // because the soft-break loop below joins those lines.
            while (!(bEncodingQuotedPrintable && strLine.EndsWith("=", StringComparison.Ordinal))
                && index < szICalContent.Length && szICalContent[index] != null
                && (szICalContent[index].StartsWith(" ", StringComparison.Ordinal) || szICalContent[index].StartsWith("\t", StringComparison.Ordinal)))
            {   strLine += szICalContent[index++].Substring(1); }

            StringBuilder sbLine = new StringBuilder();
            // A quoted-printable soft break is a trailing '='. It is removed, and the next raw
            // line is appended whatever it starts with. For example,
            // "SUMMARY;ENCODING=QUOTED-PRINTABLE:ab=" followed by "cd" gives
            // "SUMMARY;ENCODING=QUOTED-PRINTABLE:abcd". If the array ends first, the '=' is still
            // removed.
            if (bEncodingQuotedPrintable)
            {
                bool bSoftBreak;
                do
                {
                    bSoftBreak = strLine.EndsWith("=", StringComparison.Ordinal);
                    sbLine.Append(strLine, 0, strLine.Length - (bSoftBreak ? 1 : 0));
                    if (!bSoftBreak)
                    {   break;  }
                    string szNextLine;
                    if (index > szICalContent.Length - 1)
                    {   break;  }
                    szNextLine = szICalContent[index++];
                    strLine = szNextLine;
                }
                while (strLine != null);
            }
            else if (bEncodingBase64)
            {
                // Base64 content joins the following lines with no separator until an empty line
                // is read. That empty line is used up and not returned.
                do { sbLine.Append(strLine); strLine = szICalContent[index++]; } while (!String.IsNullOrEmpty(strLine) && index <= szICalContent.Length - 1);
            }
            else
            {
                sbLine.Append(strLine);
            }

            // The returned string is still encoded. Quoted-printable values are decoded later by
            // _iCalendar2CalendarRecord.
            return sbLine.ToString();
        }

        /// <summary>
        /// OutlookCalendar2iCalendar.BuildByDayString
        /// </summary>
        /// <param name="nDayOfWeekMask"></param>
        public static string GetBYDAY(int nDayOfWeekMask)
        {
            // Builds a comma-separated list of two-letter weekday codes, in the order
            // ExtractDaysOfWeek returns the days. For example, a mask with only the Monday bit
            // gives "MO". The trailing comma is removed, and a mask with no recognised days gives
            // null, which every caller checks with IsNullOrEmpty.
            CalendarRecord.acDaysOfWeek[] daysOfWeeks = CalendarRecord.ExtractDaysOfWeek(nDayOfWeekMask);
            if (daysOfWeeks != null && daysOfWeeks.Length > 0)
            {
                string strBYDAY = "";
                foreach (CalendarRecord.acDaysOfWeek dayOfWeek in daysOfWeeks)
                {
                    switch (dayOfWeek)
                    {
                        case CalendarRecord.acDaysOfWeek.acSunday:
                            strBYDAY += "SU,";
                            break;
                        case CalendarRecord.acDaysOfWeek.acMonday:
                            strBYDAY += "MO,";
                            break;
                        case CalendarRecord.acDaysOfWeek.acTuesday:
                            strBYDAY += "TU,";
                            break;
                        case CalendarRecord.acDaysOfWeek.acWednesday:
                            strBYDAY += "WE,";
                            break;
                        case CalendarRecord.acDaysOfWeek.acThursday:
                            strBYDAY += "TH,";
                            break;
                        case CalendarRecord.acDaysOfWeek.acFriday:
                            strBYDAY += "FR,";
                            break;
                        case CalendarRecord.acDaysOfWeek.acSaturday:
                            strBYDAY += "SA,";
                            break;
                        default:
                            break;
                    }
                }
                if (strBYDAY.Length != 0)
                {
                    strBYDAY = strBYDAY.Substring(0, strBYDAY.Length - 1);
                    return strBYDAY;
                }
            }
            return null;
        }

        /// <summary>
        /// ORs one bit per BYDAY entry, so duplicate weekdays have no extra effect and an empty
        /// BYDAY gives acEmptyDay. Any number in front of a weekday, as in 2TU, is ignored here;
        /// callers read it separately from ByDay[0].Num or BYSETPOS.
        /// </summary>
        private static int GetDayOfWeekMask(RecurrencePattern recurrencePattern)
        {
            int acDayOfWeekMask = acEmptyDay;
            if (recurrencePattern.ByDay.Count > 0)
            {
                foreach (DaySpecifier daySpecifier in recurrencePattern.ByDay)
                {
                    if (System.DayOfWeek.Sunday == daySpecifier.DayOfWeek)
                    {   acDayOfWeekMask |= (int)CalendarRecord.acDaysOfWeek.acSunday; }
                    else if (System.DayOfWeek.Monday == daySpecifier.DayOfWeek)
                    {   acDayOfWeekMask |= (int)CalendarRecord.acDaysOfWeek.acMonday; }
                    else if (System.DayOfWeek.Tuesday == daySpecifier.DayOfWeek)
                    {   acDayOfWeekMask |= (int)CalendarRecord.acDaysOfWeek.acTuesday;    }
                    else if (System.DayOfWeek.Wednesday == daySpecifier.DayOfWeek)
                    {   acDayOfWeekMask |= (int)CalendarRecord.acDaysOfWeek.acWednesday;  }
                    else if (System.DayOfWeek.Thursday == daySpecifier.DayOfWeek)
                    {   acDayOfWeekMask |= (int)CalendarRecord.acDaysOfWeek.acThursday; }
                    else if (System.DayOfWeek.Friday == daySpecifier.DayOfWeek)
                    {   acDayOfWeekMask |= (int)CalendarRecord.acDaysOfWeek.acFriday;   }
                    else if (System.DayOfWeek.Saturday == daySpecifier.DayOfWeek)
                    {   acDayOfWeekMask |= (int)CalendarRecord.acDaysOfWeek.acSaturday; }
                }
            }

            return acDayOfWeekMask;
        }

        /// <summary>
        /// Rebuilds ByDay from the mask in Sunday-to-Saturday order, with plain weekdays and no
        /// numbers. Nth-weekday rules therefore carry their Instance in BYSETPOS, which is the form
        /// iCalendar2CalendarRecord's MONTHNTH and YEARNTH branches read back.
        /// </summary>
        private static void iCalSetDayOfWeek(int nDayOfWeekMask, ref RecurrencePattern recurrencePattern)
        {
            recurrencePattern.ByDay.Clear();
            if ((nDayOfWeekMask & (int)CalendarRecord.acDaysOfWeek.acSunday) == (int)CalendarRecord.acDaysOfWeek.acSunday)
            {   recurrencePattern.ByDay.Add(new DaySpecifier(System.DayOfWeek.Sunday));  }
            if ((nDayOfWeekMask & (int)CalendarRecord.acDaysOfWeek.acMonday) == (int)CalendarRecord.acDaysOfWeek.acMonday)
            {   recurrencePattern.ByDay.Add(new DaySpecifier(System.DayOfWeek.Monday)); }
            if ((nDayOfWeekMask & (int)CalendarRecord.acDaysOfWeek.acTuesday) == (int)CalendarRecord.acDaysOfWeek.acTuesday)
            {   recurrencePattern.ByDay.Add(new DaySpecifier(System.DayOfWeek.Tuesday));   }
            if ((nDayOfWeekMask & (int)CalendarRecord.acDaysOfWeek.acWednesday) == (int)CalendarRecord.acDaysOfWeek.acWednesday)
            {   recurrencePattern.ByDay.Add(new DaySpecifier(System.DayOfWeek.Wednesday));   }
            if ((nDayOfWeekMask & (int)CalendarRecord.acDaysOfWeek.acThursday) == (int)CalendarRecord.acDaysOfWeek.acThursday)
            {   recurrencePattern.ByDay.Add(new DaySpecifier(System.DayOfWeek.Thursday));    }
            if ((nDayOfWeekMask & (int)CalendarRecord.acDaysOfWeek.acFriday) == (int)CalendarRecord.acDaysOfWeek.acFriday)
            {   recurrencePattern.ByDay.Add(new DaySpecifier(System.DayOfWeek.Friday)); }
            if ((nDayOfWeekMask & (int)CalendarRecord.acDaysOfWeek.acSaturday) == (int)CalendarRecord.acDaysOfWeek.acSaturday)
            {   recurrencePattern.ByDay.Add(new DaySpecifier(System.DayOfWeek.Saturday));   }
        }

        /// <summary>
        /// A console driver. It reads a fixed .ics path into lines, runs iCalendar2CalendarRecord
        /// on them and reports success or failure. Only ArgumentException is caught, for example
        /// from a duplicate X- property in one event.
        /// </summary>
        public static void Main(string[] args)
        {
            
            string strICalFile = @"C:\Users\admin\Desktop\Demo introduce sync framework.ics";
            if (File.Exists(strICalFile))
            {
                try
                {
                    StreamReader reader = new StreamReader(strICalFile);
                    List<string> reslst = new List<string>();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        reslst.Add(line);
                    }
                    reader.Close();
                    CalendarRecord calendarRecord = new CalendarRecord();
                    if (iCalendar2CalendarRecord(reslst.ToArray(), ref calendarRecord))
                    {   Console.WriteLine("parse successful");    }
                    else
                    {   Console.WriteLine("parse failed");    }
                }
                catch (ArgumentException excpt)
                {   Console.WriteLine(excpt.Message);    }
                // Waits for a key press so the console output stays visible.
                Console.ReadLine();
            }
            else
            {   Console.WriteLine("file not exist:" + strICalFile);   }
        }

        /// <summary>
        /// Collapses CRLF to a single LF before quoted-printable encoding; for example, "a\r\nb"
        /// becomes "a\nb".
        /// </summary>
        private static string KeepValueTheSameLine1(string strValue)
        {
            strValue = strValue.Replace(Crlf, "\n");
            return strValue;
        }

        /// <summary>
        /// Runs on quoted-printable output. Backslashes are doubled first, then each LF not
        /// preceded by '=' becomes the two characters backslash and n. An LF directly after '=', or
        /// at index 0, stays in place.
        /// </summary>
        private static string KeepValueTheSameLine2(string strValue)
        {
            strValue = strValue.Replace("\\", "\\\\");
            int index = 0;
            while ((index = strValue.IndexOf("\n", index)) > -1)
            {
                if (index > 0 && strValue[index - 1] != '=')
                {
                    strValue = strValue.Remove(index, 1);
                    strValue = strValue.Insert(index, "\\n");
                    // The inserted text is two characters long, so index moves past both: one step
                    // here and one below. The new backslash is never doubled, because doubling has
                    // already been done.
                    index += 1;
                }
                index += 1;
            }

            return strValue;
        }


        private static string EscapeCharHandling(string strValue)
        {
            // Returns its argument unchanged. Every line written to the parser stream and every
            // stored X- value passes through here.
            return strValue;
        }

        /// <summary>
        /// Prefix match against szUnSupportedProperty, so parameters or longer names after a listed
        /// prefix still count as a match.
        /// </summary>
        private static bool IsUnSupportedProperty(string strLine)
        {
            foreach (string strUnSupportProperty in szUnSupportedProperty)
            {
                if (strLine.StartsWith(strUnSupportProperty))
                {   return true;    }
            }
            return false;
        }
        
        /// <summary>
        /// Splits at every colon: the property is the text before the first colon, and the value is
        /// the rest joined back with colons. For example, "LOCATION:Room:2" gives "LOCATION" and
        /// "Room:2". A line with no colon returns false and leaves both ref values untouched; "X:"
        /// gives an empty value.
        /// </summary>
        private static bool ParsePropertyValue(string strLine, ref string strProperty, ref string strValue)
        {
            char[] charSplit = new char[] { ':' };
            string[] szProInfo = null;
            szProInfo = strLine.Split(charSplit, StringSplitOptions.None);
            if (szProInfo.Length < 2)
            {   return false;   }

            strProperty = szProInfo[0];
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i < szProInfo.Length; i++)
            {   sb.Append(szProInfo[i]).Append(':');    }
            if (sb.Length > 0)
            {   sb.Remove(sb.Length - 1, 1);    }
            strValue = sb.ToString();
            return true;
        }

        /// <summary>
        /// Builds a VEVENT for one moved occurrence, with the same line forms as
        /// CalendarRecord2iCalendar but no CATEGORIES, RRULE or EXDATE. It adds a RECURRENCE-ID
        /// from dtOrigDateTime. DTSTART and DTEND follow the exception's own all-day flag, while
        /// the RECURRENCE-ID form follows the master's. It returns true once the lines are built.
        /// </summary>
        public static bool EvreLinecExcpt2iCalendar(CalendarRecord aCalendar, CalendarRecord aCalendarBase, DateTime dtOrigDateTime, ref List<string> slstICalRecExcptContent)
        {
            // The caller's list is cleared first, so it holds only this event's lines.
            slstICalRecExcptContent.Clear();
            slstICalRecExcptContent.Add("BEGIN:VEVENT");
            // Class
            if (!String.IsNullOrEmpty(aCalendar.Class))
            {   slstICalRecExcptContent.Add("CLASS:" + aCalendar.Class); }
            else
            {   slstICalRecExcptContent.Add("CLASS:"); }
            // CreatedTimeUTC
            if (DateTime.MinValue != aCalendar.CreatedTimeUTC)
            {   slstICalRecExcptContent.Add("CREATED:" + aCalendar.CreatedTimeUTC.ToString("yyyyMMddTHHmmssZ"));    }
            // Description
            if (!String.IsNullOrEmpty(aCalendar.Description))
            {
                // DESCRIPTION uses the same quoted-printable line pipeline as the master event.
                slstICalRecExcptContent.Add("DESCRIPTION;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8:" + KeepValueTheSameLine2(QuotedPrintable.QuotedPrintable.Encode(KeepValueTheSameLine1(aCalendar.Description))));
            }
            else
            {   slstICalRecExcptContent.Add("DESCRIPTION:");    }
            // TimeStampUTC
            if (DateTime.MinValue != aCalendar.TimeStampUTC)
            {   slstICalRecExcptContent.Add("DTSTAMP:" + aCalendar.TimeStampUTC.ToString("yyyyMMddTHHmmssZ"));   }
            // StartTimeUTC
            if (DateTime.MinValue != aCalendar.StartTimeUTC)
            {
                if (aCalendar.AllDayEvent)
                {   slstICalRecExcptContent.Add("DTSTART;VALUE=DATE:" + aCalendar.StartTimeUTC.ToLocalTime().ToString("yyyyMMdd")); }
                else
                {   slstICalRecExcptContent.Add("DTSTART:" + aCalendar.StartTimeUTC.ToString("yyyyMMddTHHmmssZ")); }
            }
            // EndTimeUTC
            if (DateTime.MinValue != aCalendar.EndTimeUTC)
            {
                if (aCalendar.AllDayEvent)
                {   slstICalRecExcptContent.Add("DTEND;VALUE=DATE:" + aCalendar.EndTimeUTC.ToLocalTime().ToString("yyyyMMdd")); }
                else
                {   slstICalRecExcptContent.Add("DTEND:" + aCalendar.EndTimeUTC.ToString("yyyyMMddTHHmmssZ")); }
            }

            // Start Timezone
            if (!String.IsNullOrEmpty(aCalendar.StartTimeZone))
            { slstICalRecExcptContent.Add("X-ALRIRIO-STARTTIMEZONE:" + aCalendar.StartTimeZone); }
            // End Timezone
            if (!String.IsNullOrEmpty(aCalendar.EndTimeZone))
            { slstICalRecExcptContent.Add("X-ALRIRIO-ENDTIMEZONE:" + aCalendar.EndTimeZone); }

            // LastModifiedTimeUTC
            if (DateTime.MinValue != aCalendar.LastModifiedTimeUTC)
            {   slstICalRecExcptContent.Add("LAST-MODIFIED:" + aCalendar.LastModifiedTimeUTC.ToString("yyyyMMddTHHmmssZ"));    }
            // Duration
            if (-1 != aCalendar.Duration)
            {   slstICalRecExcptContent.Add("DURATION:PT" + aCalendar.Duration + "M");  }
            // Location
            if (!String.IsNullOrEmpty(aCalendar.Location))
            {  
                slstICalRecExcptContent.Add("LOCATION;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8:" + KeepValueTheSameLine2(QuotedPrintable.QuotedPrintable.Encode(KeepValueTheSameLine1(aCalendar.Location))));
            }
            else
            {   slstICalRecExcptContent.Add("LOCATION:");   }
            // Priority
            if (-1 != aCalendar.Priority)
            {   slstICalRecExcptContent.Add("PRIORITY:" + aCalendar.Priority);  }
            // RecurrenceID
            StringBuilder sbRecurrenceIDLine = new StringBuilder();
            // The master's all-day flag decides the form, so the RECURRENCE-ID matches the
            // master's DTSTART and EXDATE values. An all-day value uses the stored date with no
            // zone conversion; a timed one is converted to UTC.
            if (aCalendarBase.AllDayEvent)
            {
                sbRecurrenceIDLine.Append(";VALUE=DATE:").Append(dtOrigDateTime.ToString("yyyyMMdd"));
            }
            else
            {
                sbRecurrenceIDLine.Append(":").Append(dtOrigDateTime.ToUniversalTime().ToString("yyyyMMddTHHmmssZ"));
            }
            // For a timed master the result reads "RECURRENCE-ID:" followed by a UTC timestamp
            // ending in Z; for an all-day master it reads "RECURRENCE-ID;VALUE=DATE:" followed by
            // the date.
            slstICalRecExcptContent.Add("RECURRENCE-ID" + sbRecurrenceIDLine.ToString());
            // Sequence
            if (-1 != aCalendar.Sequence)
            {   slstICalRecExcptContent.Add("SEQUENCE:" + aCalendar.Sequence);  }
            // Summary
            if (!String.IsNullOrEmpty(aCalendar.Summary))
            {
                slstICalRecExcptContent.Add("SUMMARY;ENCODING=QUOTED-PRINTABLE;CHARSET=UTF-8:" + KeepValueTheSameLine2(QuotedPrintable.QuotedPrintable.Encode(KeepValueTheSameLine1(aCalendar.Summary))));
            }
            else
            {   slstICalRecExcptContent.Add("SUMMARY:");    }
            // Transp
            if (!String.IsNullOrEmpty(aCalendar.Transp))
            {   slstICalRecExcptContent.Add("TRANSP:" + aCalendar.Transp.ToUpper());    }
            else
            {   slstICalRecExcptContent.Add("TRANSP:"); }
            // UID
            if (!String.IsNullOrEmpty(aCalendar.UID))
            {   slstICalRecExcptContent.Add("UID:" + aCalendar.UID);    }
            // Microsoft Outlook Busy Status
            if (!String.IsNullOrEmpty(aCalendar.MSOLBusyStatus))
            {   slstICalRecExcptContent.Add("X-MICROSOFT-CDO-BUSYSTATUS:" + aCalendar.MSOLBusyStatus);   }
            // Microsoft Outlook Importance
            if (!String.IsNullOrEmpty(aCalendar.MSOLImportance))
            {   slstICalRecExcptContent.Add("X-MICROSOFT-CDO-IMPORTANCE:" + aCalendar.MSOLImportance);  }
            //
            // VALARM
            //
            if (aCalendar.ReminderSet)
            {
                // The exception carries its own reminder using the same TRIGGER form as the
                // master.
                slstICalRecExcptContent.Add("BEGIN:VALARM");
                slstICalRecExcptContent.Add("TRIGGER:-PT" + aCalendar.ReminderMinutesBeforeSet + "M");
                slstICalRecExcptContent.Add("ACTION:DISPLAY");
                slstICalRecExcptContent.Add("DESCRIPTION:Reminder");
                slstICalRecExcptContent.Add("END:VALARM");
            }

            slstICalRecExcptContent.Add("END:VEVENT");

            return true;
        }

        /// <summary>
        /// save ical content to file
        /// </summary>
        /// <param name="aCalendar"></param>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public static bool CalendarRecord2iCalendarFile(CalendarRecord aCalendar, string strFilePath)
        {
            // Generates the lines first, then writes each one followed by CRLF using ASCII
            // encoding. Free-text values are quoted-printable and so already ASCII; other values
            // are written as they are, and ASCIIEncoding replaces characters outside ASCII with
            // '?'.
            List<string> slstICalContent = new List<string>();
            if (!CalendarRecord2iCalendar(aCalendar, ref slstICalContent))
            {   return false;   }
            
            try
            {
                // writer data
                StreamWriter sw = new StreamWriter(strFilePath, false, System.Text.Encoding.ASCII);
                foreach (string strLine in slstICalContent)
                {
                    sw.Write(strLine);
                    sw.Write(Crlf);
                }
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {
                // Any failure while writing deletes the partly written file, ignores errors from
                // that deletion, and returns false, so no half-written file is left behind when
                // the delete succeeds.
                try
                {
                    if (File.Exists(strFilePath))
                    {   File.Delete(strFilePath);   }
                }
                catch (Exception) {   }

                return false;
            }

            return true;
        }
    }
}
