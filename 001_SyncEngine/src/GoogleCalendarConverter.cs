/*
 * Converts calendar data in both directions between the Google Data API's CalendarEntry/EventEntry
 * objects and the program's CalendarRecord, and decides whether two CalendarRecord values differ.
 * On the read side, GoogleCalendar2CalendarRecord copies plain fields and passes the event's
 * recurrence text to RecurrenceParse. RecurrenceParse reads the DTSTART, DTEND/DURATION,
 * TZOFFSETFROM and RRULE lines, and uses CountDateShift and ShiftDaysOfWeek to move weekday bits.
 * On the write side, both CalendarRecord2GoogleCalendar overloads set the event fields and call
 * RecurrenceGenerate, which builds the recurrence text and, for timed events, adds a VTIMEZONE
 * block from GenerateTimeZoneChunk. The overload with the dirty flag compares each field with the
 * entry's current value before overwriting it, and logs every difference through SetSame. Every
 * method is static, and the only shared state is the reminder cap MaxMinuteInReminder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.GData.Calendar;
using Google.GData.Extensions;
using TelriRen;
using System.Globalization;

namespace SyncEngine
{
    /// <summary>
    /// Converts between the program's CalendarRecord record and the Google Data API calendar and event
    /// entries. The first three public methods map fields, IsDirty compares two CalendarRecord records,
    /// and the rest are helpers for recurrence text, time zone text and weekday arithmetic.
    /// </summary>
    public class GoogleCalendarConverter
    {
        /// <summary>
        /// Fills aCalendar from a Google calendar and event. Both return paths return true, so the
        /// result never signals a conversion problem; a recurrence that cannot be parsed shows up
        /// only as IsRecurring being false. Fields are assigned onto the record that is passed in,
        /// so a field that is skipped because its source is absent keeps whatever value the
        /// caller's record already held.
        /// </summary>
        public static bool GoogleCalendar2CalendarRecord(CalendarEntry gCalendar, EventEntry gEvent, ref CalendarRecord aCalendar)
        {
            // IsDirty reads FromApp on the updated record to decide whether to relax the Class
            // comparison, so the source must be stamped here before the record is compared.
            aCalendar.FromApp = CalendarRecord.FromApplication.Google;
            //==== CalendarEntry ====
            if (gCalendar != null)
            {
                aCalendar.CalName = gCalendar.Title.Text;
                aCalendar.CalDesc = gCalendar.Summary.Text;
                aCalendar.CalID = gCalendar.SelfUri.Content;
            }

            //==== EventEntry ====
            if (gEvent == null) 
            {
                // With no event, the record stands for the calendar only.
                // CalendarRecord2GoogleCalendar then writes just the calendar title and summary,
                // and IsDirty compares just the names and descriptions.
                aCalendar.OnlyCalName = true;
                return true;
            }
            // retrieve earliest event times
            DateTime StartTime = DateTime.MinValue, EndTime = DateTime.MinValue;
            // When Times is missing or empty, start and end stay DateTime.MinValue here. For a
            // recurring event, RecurrenceParse may then set them from the DTSTART/DTEND lines of
            // the recurrence text.
            if (null != gEvent.Times && gEvent.Times.Count > 0)   // Recurrence event may not contains "Times"
            {
                // Several When entries can exist. The one with the earliest StartTime supplies the
                // start, the end and the all-day flag together, so those three values always come
                // from the same entry.
                When tmpWhen = GetEventEntryEarliestTime(gEvent.Times);
                aCalendar.AllDayEvent = tmpWhen.AllDay;
                StartTime = tmpWhen.StartTime.ToUniversalTime();
                EndTime = tmpWhen.EndTime.ToUniversalTime();
            }
            aCalendar.StartTimeUTC = StartTime;
            aCalendar.EndTimeUTC = EndTime;
            // Creation and modification stamps are stored in UTC, as the start and end are, so
            // IsDirty can compare them directly.
            aCalendar.CreatedTimeUTC = gEvent.Published.ToUniversalTime();
            aCalendar.LastModifiedTimeUTC = gEvent.Updated.ToUniversalTime();
            if (gEvent.Title != null)
            {
                aCalendar.Summary = gEvent.Title.Text;
            }
            else
            {
                // A missing title becomes an empty string rather than keeping the previous
                // summary. Description and UID below are assigned only when present, so for those
                // two fields an absent value keeps the old one.
                aCalendar.Summary = String.Empty;
            }
            if (gEvent.Content != null)
            {
                aCalendar.Description = gEvent.Content.Content;
            }
            if (gEvent.SelfUri != null)
            {
                aCalendar.UID = gEvent.SelfUri.Content;
            }
            // Each visibility URI maps to an upper-case class name. Any other value becomes
            // PUBLIC, which matches the default branch used when the record is written back, so an
            // unknown visibility round-trips as PUBLIC.
            if (gEvent.EventVisibility.Value == "http://schemas.google.com/g/2005#event.confidential")
            {
                aCalendar.Class = "CONFIDENTIAL";
            }
            else if (gEvent.EventVisibility.Value == "http://schemas.google.com/g/2005#event.private")
            {
                aCalendar.Class = "PRIVATE";
            }
            else if (gEvent.EventVisibility.Value == "http://schemas.google.com/g/2005#event.public")
            {
                aCalendar.Class = "PUBLIC";
            }
            else if (gEvent.EventVisibility.Value == "http://schemas.google.com/g/2005#event.default")
            {
                aCalendar.Class = "DEFAULT";
            }
            else
            {
                aCalendar.Class = "PUBLIC";
            }
            // Each non-empty location value is appended to whatever Location already holds,
            // followed by ", ". For example, locations "Room 1" and "Hall" give "Room 1, Hall, ",
            // and the trim below turns this into "Room 1, Hall".
            if (gEvent.Locations != null)
            {
                foreach (Where wh in gEvent.Locations)
                {
                    if (wh != null && !string.IsNullOrEmpty(wh.ValueString))
                    {
                        aCalendar.Location += string.Format("{0}, ", wh.ValueString);
                    }
                }
                // The trim removes the trailing separator only when something is longer than the
                // bare ", ". When no location was appended, the existing value is left alone.
                if (aCalendar.Location.Length > 2)
                {
                    aCalendar.Location = aCalendar.Location.Substring(0, aCalendar.Location.Length - 2);
                }
            }
            // Sequence is copied only when the event carries one; otherwise the record keeps its
            // current value.
            if (gEvent.Sequence != null)
            {
                aCalendar.Sequence = gEvent.Sequence.IntegerValue;
            }
            // Unrecognised transparency is stored as "UNKNOWN". When the record is written back,
            // that value falls into the OPAQUE default.
            if (gEvent.EventTransparency.Value == "http://schemas.google.com/g/2005#event.opaque")
            {
                aCalendar.Transp = "OPAQUE";
            }
            else if (gEvent.EventTransparency.Value == "http://schemas.google.com/g/2005#event.transparent")
            {
                aCalendar.Transp = "TRANSPARENT";
            }
            else
            {
                aCalendar.Transp = "UNKNOWN";
            }
            // retrieve recurrence info
            if (null == gEvent.Recurrence)  // single event
            {
                // A single event gets sentinel values: MinValue dates, -1 counters, an empty mask
                // and an empty type. RecurrenceGenerate treats an Interval of 0 or less as 1 and
                // an Occurrences of 0 or less as "no COUNT", but it is only called for recurring
                // records.
                aCalendar.IsRecurring = false;
                aCalendar.PatternStartDate = DateTime.MinValue;
                aCalendar.PatternEndDate = DateTime.MinValue;
                aCalendar.MonthOfYear = -1;
                aCalendar.DayOfMonth = -1;
                aCalendar.DayOfWeekMask = 0;
                aCalendar.Instance = -1;
                aCalendar.Interval = -1;
                aCalendar.Occurrences = -1;
                aCalendar.RecurrenceType = string.Empty;
            }
            else
            {
                // IsRecurring is set before parsing and reverted on failure. An unparseable rule
                // therefore leaves a single-event record, but any fields that RecurrenceParse had
                // already set before it failed remain set.
                aCalendar.IsRecurring = true;
                if (!RecurrenceParse(gEvent, ref aCalendar))
                {
                    aCalendar.IsRecurring = false;
                }
            }
            // retrieve reminder info
            Reminder reminder = gEvent.Reminder;
            if (null != reminder)
            {
                aCalendar.ReminderSet = true;
                // Only the minutes are copied; the reminder method is not read. When there is no
                // reminder, ReminderMinutesBeforeSet is left as it was and only ReminderSet goes
                // false.
                aCalendar.ReminderMinutesBeforeSet = reminder.Minutes;
            }
            else
            {
                aCalendar.ReminderSet = false;                
            }
            return true;
        }

        /// <summary>
        /// Writes the record into the existing Google objects in place and returns true on both
        /// paths. gCalendar is dereferenced on the calendar-only path. Otherwise gEvent and its
        /// Title, Content, Locations and Times are dereferenced, so they must exist. Unlike the
        /// overload below, it does not report whether anything changed.
        /// </summary>
        public static bool CalendarRecord2GoogleCalendar(CalendarRecord aCalendar, ref CalendarEntry gCalendar, ref EventEntry gEvent)
        {
            //==== EventEntry ====
            // Convert calendar name
            if (aCalendar.OnlyCalName)
            {
                // On the calendar-only path only the calendar's title and summary change; gEvent
                // is not touched.
                gCalendar.Title.Text = aCalendar.CalName;
                gCalendar.Summary.Text = aCalendar.CalDesc;
                return true;
            }
            // convert event summary
            gEvent.Title.Text = aCalendar.Summary;
            // convert event description
            gEvent.Content.Content = aCalendar.Description;
            // convert event class (visibility in google)
            switch (aCalendar.Class != null ? aCalendar.Class.ToUpperInvariant() : null)
            {
                // Class is upper-cased with the invariant culture, so "private" and "Private" both
                // match. A null Class is passed as null and lands in the default branch, which
                // writes PUBLIC.
                case "PUBLIC":
                    gEvent.EventVisibility = EventEntry.Visibility.PUBLIC;
                    break;
                case "CONFIDENTIAL":
                    gEvent.EventVisibility = EventEntry.Visibility.CONFIDENTIAL;
                    break;
                case "PRIVATE":
                    gEvent.EventVisibility = EventEntry.Visibility.PRIVATE;
                    break;
                case "DEFAULT":
                    gEvent.EventVisibility = EventEntry.Visibility.DEFAULT;
                    break;
                default:
                    gEvent.EventVisibility = EventEntry.Visibility.PUBLIC;
                    break;
            }
            // convert location
            gEvent.Locations.Clear();
            // Existing locations are replaced by exactly one Where holding the whole Location
            // string. A value read in as "Room 1, Hall" is therefore written back as a single
            // location, and a null or empty Location still produces one Where.
            Where location = new Where();
            location.ValueString = aCalendar.Location;
            gEvent.Locations.Add(location);
            // convert event transparency
            switch (aCalendar.Transp)
            {
                // Transp is compared case-sensitively, unlike Class. Anything other than exactly
                // "TRANSPARENT", including the "UNKNOWN" set on read, is written as OPAQUE.
                case "OPAQUE":
                    gEvent.EventTransparency = EventEntry.Transparency.OPAQUE;
                    break;
                case "TRANSPARENT":
                    gEvent.EventTransparency = EventEntry.Transparency.TRANSPARENT;
                    break;
                default:
                    gEvent.EventTransparency = EventEntry.Transparency.OPAQUE;
                    break;
            }
            
            // retrieve start/end time
            gEvent.Times.Clear();
            // Times was cleared just above, so a recurring event carries only its recurrence text,
            // and a single event carries exactly one When built from the record.
            if (aCalendar.IsRecurring)
            {
                // RecurrenceGenerate assigns a new Recurrence object, so any earlier rule on the
                // event is discarded rather than merged.
                RecurrenceGenerate(aCalendar, ref gEvent);
            }
            else
            {
                // Clearing Recurrence stops an event that used to repeat from keeping its old
                // rule. The UTC times go back to local because the read side converted the When
                // times to UTC.
                gEvent.Recurrence = null;
                When when = new When();
                when.AllDay = aCalendar.AllDayEvent;
                when.StartTime = aCalendar.StartTimeUTC.ToLocalTime();
                when.EndTime = aCalendar.EndTimeUTC.ToLocalTime();
                gEvent.Times.Add(when);
            }
            
            // update reminder
            if (aCalendar.ReminderSet)
            {
                // An existing reminder object is reused, so only its minutes and method are
                // changed; a new reminder is created only when the event had none.
                Reminder reminder = gEvent.Reminder;
                if (null == reminder)
                {
                    reminder = new Reminder();
                    gEvent.Reminder = reminder;
                }
                // Minutes above the cap are clamped. For example, 50000 is stored as 40320, while
                // 30 is stored unchanged. IsDirty treats a stored 40320 against a requested larger
                // value as equal, so the clamp does not count as a change later.
                if (aCalendar.ReminderMinutesBeforeSet <= MaxMinuteInReminder)
                {
                    reminder.Minutes = aCalendar.ReminderMinutesBeforeSet;
                }
                else
                {
                    reminder.Minutes = MaxMinuteInReminder;
                }
                // seems google only support email reminder, let's hard-code it now.
                reminder.Method = Reminder.ReminderMethod.email;
            }
            else
            {
                // When the record has no reminder, any reminder already on the event is removed.
                gEvent.Reminder = null;
            }

            return true;
        }

        /// <summary>
        /// Performs the same writes as the overload above, but before each overwrite it compares
        /// the target value with what gEvent currently holds. Each difference is logged through
        /// SetSame. dirty is true when at least one comparison failed. Both return paths return
        /// true.
        /// </summary>
        public static bool CalendarRecord2GoogleCalendar(CalendarRecord aCalendar, ref CalendarEntry gCalendar, ref EventEntry gEvent, out bool dirty)
        {
            // same starts true, and every SetSame call in this method passes false, so once a
            // difference is found same stays false for the rest of the call.
            bool same = true;

            // Convert calendar name
            if (aCalendar.OnlyCalName)
            {
                gCalendar.Title.Text = aCalendar.CalName;
                gCalendar.Summary.Text = aCalendar.CalDesc;
                // The calendar-only path makes no comparisons, so dirty is false here even when
                // the calendar name or description actually changes.
                dirty = !same;
                return true;
            }
            // convert event summary
            if (false == aCalendar.EqualsStringValue(gEvent.Title.Text, aCalendar.Summary))
            {
                SetSame(false, ref same, "Not equal=>gEvent.Title.Text: " + gEvent.Title.Text + ",aCalendar.Summary: "
                    + aCalendar.Summary);
            }
            // The comparison just above must run before this assignment. If the two steps were
            // swapped, the values would always be equal and the title would never be reported.
            gEvent.Title.Text = aCalendar.Summary;
            // convert event description
            if (false == aCalendar.EqualsStringValue(gEvent.Content.Content, aCalendar.Description))
            {
                SetSame(false, ref same, "Not equal=>gEvent.Content.Content: " + gEvent.Content.Content + ",aCalendar.Description: "
                    + aCalendar.Description);
            }
            // As with the title, the description is compared first and overwritten second.
            gEvent.Content.Content = aCalendar.Description;
            // convert event class (visibility in google)
            switch (aCalendar.Class != null ? aCalendar.Class.ToUpperInvariant() : null)
            {
                case "PUBLIC":
                    if (EventEntry.Visibility.PUBLIC != gEvent.EventVisibility)
                    {
                        SetSame(false, ref same, "EventEntry.Visibility.PUBLIC != gEvent.EventVisibility");
                    }
                    gEvent.EventVisibility = EventEntry.Visibility.PUBLIC;
                    break;
                case "CONFIDENTIAL":
                    if (EventEntry.Visibility.CONFIDENTIAL != gEvent.EventVisibility)
                    {
                        SetSame(false, ref same, "EventEntry.Visibility.CONFIDENTIAL != gEvent.EventVisibility");
                    }
                    gEvent.EventVisibility = EventEntry.Visibility.CONFIDENTIAL;
                    break;
                case "PRIVATE":
                    if (EventEntry.Visibility.PRIVATE != gEvent.EventVisibility)
                    {
                        SetSame(false, ref same, "EventEntry.Visibility.PRIVATE != gEvent.EventVisibility");
                    }
                    gEvent.EventVisibility = EventEntry.Visibility.PRIVATE;
                    break;
                case "DEFAULT":
                    if (EventEntry.Visibility.DEFAULT != gEvent.EventVisibility)
                    {
                        SetSame(false, ref same, "EventEntry.Visibility.DEFAULT != gEvent.EventVisibility");
                    }
                    gEvent.EventVisibility = EventEntry.Visibility.DEFAULT;
                    break;
                // An unknown or null Class is compared against PUBLIC and written as PUBLIC, just
                // as in the first overload's default branch.
                default:
                    if (EventEntry.Visibility.PUBLIC != gEvent.EventVisibility)
                    {
                        SetSame(false, ref same, "EventEntry.Visibility.PUBLIC != gEvent.EventVisibility");
                    }
                    gEvent.EventVisibility = EventEntry.Visibility.PUBLIC;
                    break;
            }
            // convert location
            if (0 == gEvent.Locations.Count && !string.IsNullOrEmpty(aCalendar.Location))
            {
                // Three location cases count as different: the event has no locations while the
                // record has one, the event has locations while the record's is empty, or both
                // have values and the first location's text differs. Locations after the first are
                // never compared.
                SetSame(false, ref same, "gEvent.Locations is empty BUT aCalendar.Location is not empty");
            }
            else if (0 != gEvent.Locations.Count && string.IsNullOrEmpty(aCalendar.Location))
            {
                SetSame(false, ref same, "gEvent.Locations is not empty BUT aCalendar.Location is empty");
            }
            else if (0 != gEvent.Locations.Count && !string.IsNullOrEmpty(aCalendar.Location)
                && false == aCalendar.EqualsStringValue(gEvent.Locations[0].ValueString, aCalendar.Location))
            {
                SetSame(false, ref same, "Not equal=>gEvent.Locations[0].ValueString: " + gEvent.Locations[0].ValueString + "aCalendar.Location:" + aCalendar.Location);
            }
            // The event's locations are then replaced by a single Where in the same way as the
            // first overload.
            gEvent.Locations.Clear();
            Where location = new Where();
            location.ValueString = aCalendar.Location;
            gEvent.Locations.Add(location);
            // convert event transparency
            switch (aCalendar.Transp)
            {
                // As in the first overload, Transp is matched case-sensitively, and the default
                // branch is compared and written as OPAQUE.
                case "TRANSPARENT":
                    if (EventEntry.Transparency.TRANSPARENT != gEvent.EventTransparency)
                    {
                        SetSame(false, ref same, "EventEntry.Transparency.TRANSPARENT != gEvent.EventTransparency");
                    }
                    gEvent.EventTransparency = EventEntry.Transparency.TRANSPARENT;
                    break;
                case "OPAQUE":
                    if (EventEntry.Transparency.OPAQUE != gEvent.EventTransparency)
                    {
                        SetSame(false, ref same, "EventEntry.Transparency.OPAQUE != gEvent.EventTransparency");
                    }
                    gEvent.EventTransparency = EventEntry.Transparency.OPAQUE;
                    break;
                default:
                    if (EventEntry.Transparency.OPAQUE != gEvent.EventTransparency)
                    {
                        SetSame(false, ref same, "EventEntry.Transparency.OPAQUE != gEvent.EventTransparency");
                    }
                    gEvent.EventTransparency = EventEntry.Transparency.OPAQUE;
                    break;
            }

            // compare recurrence info
            if (null == gEvent.Recurrence && aCalendar.IsRecurring)
            {
                // Recurrence is compared in four cases. If only one side repeats, that is a
                // difference. If both repeat, the rules are compared. If neither repeats, the
                // single time slot is compared.
                SetSame(false, ref same, "null == gEvent.Recurrence && true == aCalendar.IsRecurring");
            }
            else if (null != gEvent.Recurrence && !aCalendar.IsRecurring)
            {
                SetSame(false, ref same, "null != gEvent.Recurrence && false == aCalendar.IsRecurring");
            }
            else if (null != gEvent.Recurrence && aCalendar.IsRecurring)
            {
                // The event's recurrence text is parsed into a fresh record so that the pattern
                // and the times written in DTSTART/DTEND can be compared field by field. If
                // parsing fails, no difference is recorded for this part.
                CalendarRecord aCalFromgEvent = new CalendarRecord();
                if (RecurrenceParse(gEvent, ref aCalFromgEvent))
                {
                    if (false == aCalendar.EqualsRecurrence(aCalendar, aCalFromgEvent))
                    {
                        SetSame(false, ref same, "Recurrence in CalendarRecord is different with gEvent");
                    }
                    // Start and end are compared exactly, in UTC, together with the all-day flag.
                    // The parsed side's times come from the recurrence text, not from
                    // gEvent.Times.
                    if (aCalFromgEvent.AllDayEvent != aCalendar.AllDayEvent || aCalFromgEvent.StartTimeUTC.CompareTo(aCalendar.StartTimeUTC) != 0
                        || aCalFromgEvent.EndTimeUTC.CompareTo(aCalendar.EndTimeUTC) != 0)
                    {
                        SetSame(false, ref same, "Not equal=>aCalFromgEvent.AllDayEvent: " + aCalFromgEvent.AllDayEvent.ToString() + ",aCalFromgEvent.StartTimeUTC: "
                            + aCalFromgEvent.StartTimeUTC.ToString() + ",aCalFromgEvent.EndTimeUTC: " + aCalFromgEvent.EndTimeUTC.ToString()
                            + ",aCalendar.AllDayEvent: " + aCalendar.AllDayEvent.ToString() + ",aCalendar.StartTimeUTC: "
                            + aCalendar.StartTimeUTC.ToLocalTime().ToString() + ",aCalendar.EndTimeUTC: " + aCalendar.EndTimeUTC.ToLocalTime().ToString());
                    }
                }
            }
            else if (null == gEvent.Recurrence && !aCalendar.IsRecurring)
            {
                // For a single event, an empty Times list counts as a difference. Otherwise only
                // the first When is compared with the record's times converted to local, the same
                // conversion used when they are written.
                if (0 == gEvent.Times.Count)
                {
                    SetSame(false, ref same, "single gEvent.Times.Count is empty");
                }
                else
                {
                    if (gEvent.Times[0].AllDay != aCalendar.AllDayEvent || gEvent.Times[0].StartTime.CompareTo(aCalendar.StartTimeUTC.ToLocalTime()) != 0
                        || gEvent.Times[0].EndTime.CompareTo(aCalendar.EndTimeUTC.ToLocalTime()) != 0)
                    {
                        SetSame(false, ref same, "Not equal=>gEvent.Times[0].AllDay: " + gEvent.Times[0].AllDay.ToString() + ",gEvent.Times[0].StartTime: " 
                            + gEvent.Times[0].StartTime.ToString() + ",gEvent.Times[0].EndTime: " + gEvent.Times[0].EndTime.ToString()
                            + ",aCalendar.AllDayEvent: " + aCalendar.AllDayEvent.ToString() + ",aCalendar.StartTime: " + aCalendar.StartTimeUTC.ToLocalTime().ToString()
                            + ",aCalendar.EndTime: " + aCalendar.EndTimeUTC.ToLocalTime().ToString());
                    }
                }
            }
            // regenerate recurrence info
            gEvent.Times.Clear();
            // The comparisons above read the old values, so the event is rebuilt only now, using
            // the same code path as the first overload.
            if (aCalendar.IsRecurring)
            {
                RecurrenceGenerate(aCalendar, ref gEvent);
            }
            else
            {
                gEvent.Recurrence = null;
                When when = new When();
                when.AllDay = aCalendar.AllDayEvent;
                when.StartTime = aCalendar.StartTimeUTC.ToLocalTime();
                when.EndTime = aCalendar.EndTimeUTC.ToLocalTime();
                gEvent.Times.Add(when);
            }

            // update reminder
            bool oldReminderSet = false;
            // The current reminder is captured before the write below can replace or remove it. It
            // serves both for the comparison and as the object that gets reused.
            Reminder reminder = gEvent.Reminder;
            if (null != reminder)
            {
                oldReminderSet = true;
            }
            if (!oldReminderSet && aCalendar.ReminderSet)
            {
                SetSame(false, ref same, "gEvent.Reminder is null BUT aCalendar.ReminderSet is true");
            }
            else if (oldReminderSet && !aCalendar.ReminderSet)
            {
                SetSame(false, ref same, "gEvent.Reminder is not null BUT aCalendar.ReminderSet is false");
            }
            else if (oldReminderSet && aCalendar.ReminderSet && reminder.Minutes != aCalendar.ReminderMinutesBeforeSet 
                && aCalendar.ReminderMinutesBeforeSet <= MaxMinuteInReminder)
            {
                // A minutes difference is reported only when the record's value is within the cap.
                // For example, record 50000 against a stored 40320 is not reported, because
                // writing would clamp it to 40320 again.
                SetSame(false, ref same, "gEvent.Reminder.Minutes != aCalendar.ReminderMinutesBeforeSet");

            }
            // update reminder
            if (aCalendar.ReminderSet)
            {
                // The reminder captured above is reused when it exists, so its method and minutes
                // are updated in place.
                if (!oldReminderSet)
                {
                    reminder = new Reminder();
                    gEvent.Reminder = reminder;
                }
                if (aCalendar.ReminderMinutesBeforeSet <= MaxMinuteInReminder)
                {
                    reminder.Minutes = aCalendar.ReminderMinutesBeforeSet;
                }
                else
                {
                    reminder.Minutes = MaxMinuteInReminder;
                }
                // seems google only support email reminder, let's hard-code it now.
                reminder.Method = Reminder.ReminderMethod.email;
            }
            else
            {
                gEvent.Reminder = null;
            }

            // dirty reflects whether any SetSame call happened during this conversion.
            dirty = !same;
            return true;
        }

        /// <summary>
        /// Compares two records in a fixed order and returns true at the first difference, after
        /// logging it: names, then summary, description, class, location, recurrence, times and
        /// reminder. It returns false when nothing differs. A null argument throws
        /// ArgumentNullException.
        /// </summary>
        public static bool IsDirty(CalendarRecord original, CalendarRecord updated)
        {
            if (original == null || updated == null)
            {
                throw new ArgumentNullException("Input original or updated is null.");
            }

            // for calendar entry
            if (original.OnlyCalName && updated.OnlyCalName)
            {
                // When both records are calendar-only, names and descriptions are compared
                // case-insensitively with the invariant culture. If only one side is
                // calendar-only, the method falls through to the event comparisons below.
                if (string.Equals(original.CalName, updated.CalName, StringComparison.InvariantCultureIgnoreCase) 
                    && string.Equals(original.CalDesc, updated.CalDesc, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                // For two primary calendars, a name or description difference is not treated as a
                // change.
                if(original.PrimaryCalendar && updated.PrimaryCalendar)
                {
                    return false;
                }
                return true;
            }

            //For event entry
            if (false == original.EqualsStringValue(original.Summary, updated.Summary))
            {
                Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not equal=>original.Summary: " + original.Summary + ",updated.Summary: "
                    + updated.Summary);
                return true;
            }
            if (false == original.EqualsStringValue(original.Description, updated.Description))
            {
                Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not equal=>original.Description: " + original.Description + ",updated.Description: " 
                    + updated.Description);
                return true;
            }
            // Class is not compared when the update comes from AlririoPIM. An Outlook update of
            // PUBLIC against an original DEFAULT is also accepted as equal.
            if (updated.FromApp != CalendarRecord.FromApplication.AlririoPIM 
                && false == string.Equals(original.Class, updated.Class, StringComparison.InvariantCultureIgnoreCase))
            {
                if (!(updated.FromApp == CalendarRecord.FromApplication.Outlook && original.Class == "DEFAULT" && 
                    updated.Class == "PUBLIC"))
                {
                    Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not equal=>original.Class: " + original.Class + ",updated.Class: " + updated.Class);
                    return true;
                }
            }
            // Locations are compared as whole strings, so the joined form produced on read must
            // match the other side's text exactly as EqualsStringValue judges it.
            if (false == original.EqualsStringValue(original.Location, updated.Location))
            {
                Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not equal=>original.Location: " + original.Location + ",updated.Location: " + updated.Location);
                return true;
            }
            // check recurrence
            if (original.IsRecurring != updated.IsRecurring)
            {
                // A change between single and recurring is always dirty, whatever the other
                // recurrence fields hold.
                Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not equal=>original.IsRecurring: " + original.IsRecurring.ToString() + ",updated.IsRecurring: "
                    + updated.IsRecurring.ToString());
                return true;
            }
            if (updated.IsRecurring && original.IsRecurring)
            {
                // Detailed pattern fields are compared only when both sides repeat, using
                // CalendarRecord's own EqualsRecurrence.
                if (!original.EqualsRecurrence(original, updated))
                {
                    Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Recurrence in original is different from updated");
                    return true;
                }
                // Pattern bounds are compared by calendar date only, so a different time of day on
                // the same UTC date counts as equal.
                if ((original.PatternStartDate.Date.CompareTo(updated.PatternStartDate.Date) != 0) ||
                    (original.PatternEndDate.Date.CompareTo(updated.PatternEndDate.Date) != 0))
                {
                    Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not equal=>original.PatternStartDate: " + original.PatternStartDate.ToLocalTime().ToString()
                        + ",original.PatternEndDate: " + original.PatternEndDate.ToLocalTime().ToString() + ",updated.PatternStartDate: " 
                        + updated.PatternStartDate.ToLocalTime().ToString() + ",updated.PatternEndDate: " + updated.PatternEndDate.ToLocalTime().ToString());
                    return true;
                }                
            }
            
            // check start/end date
            if (original.AllDayEvent != updated.AllDayEvent || original.StartTimeUTC.CompareTo(updated.StartTimeUTC) != 0
                || original.EndTimeUTC.CompareTo(updated.EndTimeUTC) != 0)
            {
                // Start and end are compared exactly, to the tick, together with the all-day flag.
                // For recurring records this is the first occurrence's time slot.
                Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not equal=>original.AllDayEvent: " + original.AllDayEvent.ToString() + ",original.StartTimeUTC: "
                    + original.StartTimeUTC.ToLocalTime().ToString() + ",original.EndTimeUTC: " + original.EndTimeUTC.ToLocalTime().ToString()
                    + ",updated.AllDayEvent: " + updated.AllDayEvent.ToString() + ",updated.StartTimeUTC: " + updated.StartTimeUTC.ToLocalTime().ToString()
                    + ",updated.EndTimeUTC: " + updated.EndTimeUTC.ToLocalTime().ToString());
                return true;
            }

            // check reminder
            if (original.ReminderSet != updated.ReminderSet)
            {
                // A reminder being turned on or off is always a difference.
                Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not equal=>original.ReminderSet: " + original.ReminderSet.ToString() + ",updated.ReminderSet: "
                    + updated.ReminderSet.ToString());
                return true;
            }
            if (original.ReminderSet && updated.ReminderSet && original.ReminderMinutesBeforeSet != updated.ReminderMinutesBeforeSet)
            {
                // The one tolerated pair is a stored cap against a larger requested value. For
                // example, original 40320 and updated 50000 count as equal, while original 100 and
                // updated 50000 count as dirty.
                if (!(original.ReminderMinutesBeforeSet == MaxMinuteInReminder && updated.ReminderMinutesBeforeSet > MaxMinuteInReminder))
                {
                    Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not equal=>original.ReminderMinutesBeforeSet: " + original.ReminderMinutesBeforeSet.ToString() + ",updated.ReminderMinutesBeforeSet: "
                        + updated.ReminderMinutesBeforeSet.ToString());
                    return true;
                }
            }
            // No compared field differed. Fields such as Transp, Sequence and the timestamps are
            // not examined in this method.
            return false;
        }

        /// <summary>
        /// Returns the When with the smallest StartTime, or null for a null or empty collection.
        /// The comparison is strict, so among equal start times the first one in the collection
        /// wins.
        /// </summary>
        private static When GetEventEntryEarliestTime(ExtensionCollection<When> eventTimes)
        {
            When when = null;
            if (null != eventTimes && eventTimes.Count > 0)
            {
                when = eventTimes[0];
                foreach (When tmp in eventTimes)
                {
                    if (tmp.StartTime.CompareTo(when.StartTime) < 0)
                    {
                        when = tmp;
                    }
                }
            }
            
            return when;
        }

        /// <summary>
        /// Reads the DURATION value of the recurrence text, for example "PT5400S".
        /// </summary>
        private static TimeSpan GetRecurrenceDuration(string sRecurrence)
        {
            const string sDurationTag = "DURATION:";
            // The value is taken from just after the tag. A missing tag makes IndexOf return -1,
            // so the text taken is wrong and the parse below fails. Inside RecurrenceParse that
            // exception is caught.
            string sDuration = sRecurrence.Substring(sRecurrence.IndexOf(sDurationTag) + sDurationTag.Length);
            // The value runs to the next CRLF, or to the end of the text when DURATION is on the
            // last line.
            int nEnd = sDuration.IndexOf("\r\n");
            if (nEnd >= 0)
            {
                sDuration = sDuration.Substring(0, nEnd);
            }
            // XmlConvert parses an xsd:duration; for example, "PT5400S" gives 1 hour 30 minutes.
            return System.Xml.XmlConvert.ToTimeSpan(sDuration);
        }

        /// <summary>
        /// Parses the iCalendar-style recurrence text of gCalendar into aCalendar. The text must
        /// contain a CRLF, a DTEND or DURATION line and an "RRULE:" line. If any of these is missing, or a
        /// value is malformed, the exception is caught and the method returns false. It also
        /// returns false when an UNTIL value has an unexpected length.
        /// </summary>
        private static bool RecurrenceParse(EventEntry gCalendar, ref CalendarRecord aCalendar)
        {
            // bRet becomes false only through an unexpected UNTIL length or a caught exception.
            // Fields assigned before either of these stay assigned.
            bool bRet = true;

            try
            {
                // bDateOnly stays true unless the DTSTART line carries a TZID. It controls whether
                // BYDAY weekdays are shifted between the local and UTC days.
                bool bDateOnly = true;
                // pull out recurrence info
                string sRecurrence = gCalendar.Recurrence.Value;
                string sRecurrenceStart = "RRULE:";
                string sRecurrenceEndTag = "\r\n";
                // Position of the rule text just after "RRULE:"; the RRULE value is read from here
                // further below.
                int nStartIndex = sRecurrence.IndexOf(sRecurrenceStart) + sRecurrenceStart.Length;
                // The first line of the recurrence text is expected to be DTSTART. If the text has
                // no CRLF, Substring receives a negative length and throws, and the catch below
                // returns false.
                string sTimeInfo = sRecurrence.Substring(0, sRecurrence.IndexOf("\r\n"));
                // Takes the text from DTEND up to the CRLF in front of "RRULE:", so DTEND must
                // come before RRULE. Without DTEND the end comes from DURATION.
                string sDTEnd = -1 == sRecurrence.IndexOf("DTEND") ? string.Empty : sRecurrence.Substring(sRecurrence.IndexOf("DTEND"), sRecurrence.IndexOf("RRULE:") - 2 - sRecurrence.IndexOf("DTEND"));
                // With no TZID, the DTSTART value is either a plain date or a basic date-time
                // string, and it is parsed directly. With a TZID, the offset is taken from the
                // TZOFFSETFROM line in the VTIMEZONE block instead.
                if (-1 == sTimeInfo.IndexOf("TZID"))
                {
                    // may be repeated AllDayEvent or all simple format event
                    // eg. DTSTART;VALUE=DATE:20100403\r\nDTEND;VALUE=DATE:20100412\r\nRRULE:FREQ=DAILY;BYDAY=MO,TU,WE,TH,FR
                    // eg. DTSTART:20100420T070000Z\r\nDTEND:20100420T080000Z
                    // eg. DTSTART;VALUE=DATE:20100413\r\nDTEND;VALUE=DATE:20100414
                    string sStartTime = sTimeInfo.Substring(sTimeInfo.LastIndexOf(":") + 1);
                    string sEndTime = sDTEnd.Substring(sDTEnd.LastIndexOf(":") + 1);
                    // The value after the last colon is tried against the round-trip "o" format, a
                    // plain yyyyMMdd date, and a basic date-time with literal T and Z.
                    string[] dtFormat = { "o", "yyyyMMdd", "yyyyMMddTHHmmssZ" };
                    aCalendar.StartTimeUTC = DateTime.ParseExact(sStartTime, dtFormat, CultureInfo.InvariantCulture, DateTimeStyles.None).ToUniversalTime();
                    // The end comes from DTEND when that line was found. Otherwise it is the start
                    // plus the DURATION value, which is the form RecurrenceGenerate writes for
                    // timed events.
                    aCalendar.EndTimeUTC = sDTEnd.Length > 0 ? DateTime.ParseExact(sEndTime, dtFormat, CultureInfo.InvariantCulture, DateTimeStyles.None).ToUniversalTime() : aCalendar.StartTimeUTC + GetRecurrenceDuration(sRecurrence);
                    // get date information.
                    if (-1 == sStartTime.IndexOf("T"))
                    {
                        // A start value without a 'T', such as "20100403", marks the event as
                        // all-day.
                        aCalendar.AllDayEvent = true;
                    }
                }
                else
                {
                    // other repeated format
                    // eg. DTSTART;TZID=/mozilla.org/20070129_1/America/Los_Angeles:20100331T080000\r\n
                    // DTEND;TZID=/mozilla.org/20070129_1/America/Los_Angeles:20100331T083000\r\n
                    // RRULE:FREQ=WEEKLY;BYDAY=WE
                    string sStartTime = sTimeInfo.Substring(sTimeInfo.LastIndexOf(":") + 1);
                    string sEndTime = sDTEnd.Substring(sDTEnd.LastIndexOf(":") + 1);
                    // In the TZID branch, the value is a wall-clock time with no Z, for example
                    // "20100331T080000", or a round-trip "o" value.
                    string[] dtFormat = { "o", "yyyyMMddTHHmmss" };
                    DateTime dtStart = DateTime.ParseExact(sStartTime, dtFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
                    // As in the other branch, a missing DTEND falls back to start plus DURATION.
                    DateTime dtEnd = sDTEnd.Length > 0 ? DateTime.ParseExact(sEndTime, dtFormat, CultureInfo.InvariantCulture, DateTimeStyles.None) : dtStart + GetRecurrenceDuration(sRecurrence);
                    // set to local and convert to utc time
                    DateTime dStart = dtStart.ToUniversalTime();
                    DateTime dEnd = dtEnd.ToUniversalTime();
                    // get time zone offset
                    int nHourOffset = 0;
                    int nMinuteOffset = 0;
                    string sRecurrenceTmp = gCalendar.Recurrence.Value;
                    // Splitting on CR and LF separately leaves empty entries between them; the
                    // IsNullOrEmpty check skips those.
                    string[] saRecurrence = sRecurrenceTmp.Split(new char[] { '\r', '\n' });
                    bool bBreak = false;
                    foreach (string s in saRecurrence)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            // Only the parts before and after the first colon are used. A
                            // non-empty line with no colon throws IndexOutOfRange, which the catch
                            // turns into a false result.
                            string[] pairs = s.Split(':');
                            string sKey = pairs[0];
                            string sValue = pairs[1];
                            if (!string.IsNullOrEmpty(sKey) && !string.IsNullOrEmpty(sValue))
                            {
                                switch (sKey.ToUpper())
                                {
                                    // The first TZOFFSETFROM line wins. Both hour and minute carry
                                    // the sign. For example, "+0530" gives 5 and 30, and "-0330"
                                    // gives -3 and -30, which makes an offset of -3 hours 30
                                    // minutes.
                                    case "TZOFFSETFROM":
                                        {
                                            if ('+' == sValue[0])
                                            {
                                                string sHourOffset = sValue.Substring(0, 3);
                                                string sMinuteOffset = sValue.Substring(3, 2);
                                                nHourOffset = int.Parse(sHourOffset);
                                                nMinuteOffset = int.Parse(sMinuteOffset);
                                            }
                                            else if ('-' == sValue[0])
                                            {
                                                string sHourOffset = sValue.Substring(0, 3);
                                                string sMinuteOffset = sValue.Substring(3, 2);
                                                nHourOffset = int.Parse(sHourOffset);
                                                nMinuteOffset = -1 * int.Parse(sMinuteOffset);
                                            }
                                            // The search stops at this key even when the value
                                            // starts with neither sign; in that case the offsets
                                            // stay 0 and the wall-clock time is used as UTC.
                                            bBreak = true;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            if (bBreak)
                            {
                                break;
                            }
                        }
                    }
                    if (bBreak)
                    {
                        // Subtracting the zone offset turns wall-clock time into UTC. For example,
                        // 08:00 at -0800 becomes 08:00 minus -8 hours, which is 16:00 UTC.
                        System.TimeSpan tsOffset = new System.TimeSpan(nHourOffset, nMinuteOffset, 0);
                        dStart = DateTime.SpecifyKind(dtStart - tsOffset, DateTimeKind.Utc);
                        dEnd = DateTime.SpecifyKind(dtEnd - tsOffset, DateTimeKind.Utc);
                    }
                    // The values already carry Utc kind when the offset was applied, so
                    // ToUniversalTime leaves them unchanged.
                    aCalendar.StartTimeUTC = dStart.ToUniversalTime();
                    aCalendar.EndTimeUTC = dEnd.ToUniversalTime();

                    // Times with a TZID already map to a UTC start, and BYDAY days are read
                    // without shifting.
                    bDateOnly = false;
                }

                // For a timed event without a TZID, the start's local date can differ from its UTC
                // date. BYDAY days are then moved by that difference in days, as counted by
                // CountDateShift. All-day and TZID events use a shift of 0.
                int nDayLightShift = 0;
                if (bDateOnly && !aCalendar.AllDayEvent)
                {
                    nDayLightShift = CountDateShift(aCalendar.StartTimeUTC.ToLocalTime());
                }
                // An all-day event whose end equals its start is widened to one full day.
                if (aCalendar.AllDayEvent && aCalendar.EndTimeUTC == aCalendar.StartTimeUTC)
                {
                    aCalendar.EndTimeUTC = aCalendar.EndTimeUTC.AddDays(1);
                }
                
                if (nStartIndex >= 0)
                {
                    // The RRULE value ends at the next CRLF, or at the end of the text when RRULE
                    // is the last line.
                    int n = sRecurrence.IndexOf(sRecurrenceEndTag, nStartIndex);
                    if (n > nStartIndex)
                    {
                        sRecurrence = sRecurrence.Substring(nStartIndex, n - nStartIndex);
                    }
                    else
                    {
                        sRecurrence = sRecurrence.Substring(nStartIndex);
                    }
                    string[] tmp = sRecurrence.Split(';');
                    // The pattern starts at the first occurrence. A PatternEndDate of MinValue
                    // means "no end" unless UNTIL sets one below; RecurrenceGenerate writes no
                    // UNTIL for MinValue.
                    aCalendar.PatternStartDate = aCalendar.StartTimeUTC;
                    aCalendar.PatternEndDate = DateTime.MinValue;
                    foreach (string s in tmp)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            // Each rule part is split at '='. A part without '=' throws, which the
                            // catch turns into false. Unknown keys are ignored.
                            string[] pairs = s.Split('=');
                            string sKey = pairs[0];
                            string sValue = pairs[1];
                            switch (sKey.ToUpper())
                            {
                                // MONTHLY and YEARLY also take the day, and for YEARLY the month,
                                // from the start in local time. Any other FREQ value leaves
                                // RecurrenceType unchanged.
                                case "FREQ":
                                    switch (sValue.ToUpper())
                                    {
                                        case "DAILY":
                                            aCalendar.RecurrenceType = "DAILY";
                                            break;
                                        case "WEEKLY":
                                            aCalendar.RecurrenceType = "WEEKLY";
                                            break;
                                        case "MONTHLY":
                                            aCalendar.RecurrenceType = "MONTHLY";
                                            aCalendar.DayOfMonth = aCalendar.StartTimeUTC.ToLocalTime().Day;
                                            break;
                                        case "YEARLY":
                                            aCalendar.RecurrenceType = "YEARLY";
                                            aCalendar.MonthOfYear = aCalendar.StartTimeUTC.ToLocalTime().Month;
                                            aCalendar.DayOfMonth = aCalendar.StartTimeUTC.ToLocalTime().Day;
                                            break;
                                    }
                                    break;
                                // For a WEEKLY or DAILY rule, BYDAY is a list of days that are OR-ed into
                                // the mask. For any other frequency, BYDAY means "nth weekday" and
                                // switches the type to MONTHNTH or YEARNTH. That switch relies on
                                // FREQ appearing before BYDAY.
                                case "BYDAY":
                                    if (aCalendar.RecurrenceType == "WEEKLY" || aCalendar.RecurrenceType == "DAILY")
                                    {
                                        string[] vn = sValue.Split(',');
                                        foreach (string d in vn)
                                        {
                                            switch (d.ToUpper())
                                            {
                                                case "SU":
                                                    aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acSunday, nDayLightShift);
                                                    break;
                                                case "MO":
                                                    aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acMonday, nDayLightShift);
                                                    break;
                                                case "TU":
                                                    aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acTuesday, nDayLightShift);
                                                    break;
                                                case "WE":
                                                    aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acWednesday, nDayLightShift);
                                                    break;
                                                case "TH":
                                                    aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acThursday, nDayLightShift);
                                                    break;
                                                case "FR":
                                                    aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acFriday, nDayLightShift);
                                                    break;
                                                case "SA":
                                                    aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acSaturday, nDayLightShift);
                                                    break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        string sWeekDay = String.Empty;
                                        if (aCalendar.RecurrenceType == "MONTHLY")
                                        {
                                            aCalendar.RecurrenceType = "MONTHNTH";
                                        }
                                        else if (aCalendar.RecurrenceType == "YEARLY")
                                        {
                                            aCalendar.RecurrenceType = "YEARNTH";
                                        }
                                        // Nth-weekday rules do not use a fixed day of month, so
                                        // DayOfMonth is cleared to -1 here.
                                        aCalendar.DayOfMonth = -1;
                                        // A leading minus always gives Instance -1, and the
                                        // weekday is read from positions 2–3; for example, "-1SU"
                                        // gives -1 and SU. Otherwise a single digit is the
                                        // instance; for example, "2TU" gives 2 and TU. Only one
                                        // weekday is read.
                                        if ('-' == sValue[0])
                                        {
                                            aCalendar.Instance = -1;
                                            sWeekDay = sValue.Substring(2, 2);
                                        }
                                        else
                                        {
                                            string instanceValue = sValue.Substring(0, 1);
                                            aCalendar.Instance = Convert.ToInt32(instanceValue);
                                            sWeekDay = sValue.Substring(1, 2);
                                        }

                                        switch (sWeekDay.ToUpper())
                                        {
                                            case "SU":
                                                aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acSunday, nDayLightShift);
                                                break;
                                            case "MO":
                                                aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acMonday, nDayLightShift);
                                                break;
                                            case "TU":
                                                aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acTuesday, nDayLightShift);
                                                break;
                                            case "WE":
                                                aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acWednesday, nDayLightShift);
                                                break;
                                            case "TH":
                                                aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acThursday, nDayLightShift);
                                                break;
                                            case "FR":
                                                aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acFriday, nDayLightShift);
                                                break;
                                            case "SA":
                                                aCalendar.DayOfWeekMask |= (int)ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek.acSaturday, nDayLightShift);
                                                break;
                                        }
                                    }
                                    break;
                                case "INTERVAL":
                                    // INTERVAL is stored as given. A missing INTERVAL leaves the
                                    // record's value, which RecurrenceGenerate writes back as 1
                                    // when it is 0 or less.
                                    aCalendar.Interval = Convert.ToInt32(sValue);
                                    break;
                                case "UNTIL":
                                    DateTime pEnd = DateTime.MinValue;
                                    // The UNTIL form is chosen by its length. 8 characters means a
                                    // local date, 15 characters means a date-time with no zone,
                                    // and 16 characters means a date-time ending in Z, read as
                                    // UTC.
                                    if (sValue.Length == 8)  // "20100430" -> DateTime assumed as local time , convert it to universal time
                                    {
                                        pEnd = DateTime.ParseExact(sValue.Substring(0, 8), "yyyyMMdd", null, DateTimeStyles.AssumeLocal).ToUniversalTime();
                                    }
                                    else if (sValue.Length == 15)  // "20100720T153000" -> convert it to universal time
                                    {
                                        pEnd = DateTime.ParseExact(sValue.Substring(0, 15), "yyyyMMddTHHmmss", null).ToUniversalTime();
                                    }
                                    else if (sValue.Length == 16)  // "20100428T153000Z" -> DateTime assumed as UTC time
                                    {
                                        pEnd = DateTime.ParseExact(sValue.Substring(0, 15), "yyyyMMddTHHmmss", null, DateTimeStyles.AssumeUniversal).ToUniversalTime();
                                    }
                                    else
                                    {
                                        // Any other length marks the parse as failed, but the
                                        // break only leaves the switch. The remaining rule parts
                                        // are still processed, and the pattern dates keep their
                                        // defaults.
                                        bRet = false;
                                        break;
                                    }

                                    // UNTIL sets the end bound; the start bound is the first
                                    // occurrence again.
                                    aCalendar.PatternStartDate = aCalendar.StartTimeUTC;
                                    aCalendar.PatternEndDate = pEnd;
                                    break;

                                case "COUNT":
                                    // COUNT is stored as Occurrences; RecurrenceGenerate writes
                                    // COUNT in preference to UNTIL when it is positive.
                                    aCalendar.Occurrences = Convert.ToInt32(sValue);
                                    break;
                                case "WKST":
                                    // no need to deal yet.
                                    // It followed by two-letter weekday
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is written to the console, not to Log. Fields assigned before the
                // failure stay on the record.
                Console.WriteLine("Fail to parse the recurrence info in EventEntry: " + ex.Message);
                bRet = false;
            }
            
            return bRet;
        }

        /// <summary>
        /// Turns the weekday bit mask into BYDAY text in Sunday-to-Saturday order, with bit 0x1 for
        /// SU through 0x40 for SA. For example, 0x2|0x8|0x20 = 42 gives "MO,WE,FR". A mask of 0
        /// gives an empty string, and bits above 0x40 are ignored.
        /// </summary>
        private static string CalendarRecordDayOfWeek2EventEntryWeekDays(int nDayOfWeekMask)
        {
            string DaysOfWeek = string.Empty;
            if ((nDayOfWeekMask & 0x1) > 0)
            {
                DaysOfWeek = "SU";
            }
            if ((nDayOfWeekMask & 0x2) > 0)
            {
                if (!string.IsNullOrEmpty(DaysOfWeek))
                {
                    DaysOfWeek += ",";
                }
                DaysOfWeek += "MO";
            }
            if ((nDayOfWeekMask & 0x4) > 0)
            {
                if (!string.IsNullOrEmpty(DaysOfWeek))
                {
                    DaysOfWeek += ",";
                }
                DaysOfWeek += "TU";
            }
            if ((nDayOfWeekMask & 0x8) > 0)
            {
                if (!string.IsNullOrEmpty(DaysOfWeek))
                {
                    DaysOfWeek += ",";
                }
                DaysOfWeek += "WE";
            }
            if ((nDayOfWeekMask & 0x10) > 0)
            {
                if (!string.IsNullOrEmpty(DaysOfWeek))
                {
                    DaysOfWeek += ",";
                }
                DaysOfWeek += "TH";
            }
            if ((nDayOfWeekMask & 0x20) > 0)
            {
                if (!string.IsNullOrEmpty(DaysOfWeek))
                {
                    DaysOfWeek += ",";
                }
                DaysOfWeek += "FR";
            }
            if ((nDayOfWeekMask & 0x40) > 0)
            {
                if (!string.IsNullOrEmpty(DaysOfWeek))
                {
                    DaysOfWeek += ",";
                }
                DaysOfWeek += "SA";
            }

            return DaysOfWeek;
        }

        /// <summary>
        /// Builds the event's iCalendar-style recurrence text from the record and assigns it to a
        /// new Recurrence object. Timed events get a DTSTART with a private TZID, a DURATION, the
        /// RRULE and a VTIMEZONE block. All-day events get date-only DTSTART and DTEND lines
        /// followed by the RRULE. RecurrenceParse can read back both layouts.
        /// </summary>
        private static void RecurrenceGenerate(CalendarRecord aCalendar, ref EventEntry gCalendar)
        {
            gCalendar.Recurrence = new Recurrence();
            // Here we hard-code the time zone as private extension
            const string strTimezone = "AlririoGoogleTimeZone";
            String strRecurrence = string.Empty;
            String sDate = String.Empty;
            String sTimeStart = String.Empty;
            if (!aCalendar.AllDayEvent)
            {
                sDate = aCalendar.StartTimeUTC.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                sTimeStart = aCalendar.StartTimeUTC.ToLocalTime().ToString("HHmmss", CultureInfo.InvariantCulture);
            }
            else
            {
                sDate = aCalendar.StartTimeUTC.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                sTimeStart = aCalendar.StartTimeUTC.ToLocalTime().ToString("HHmmss", CultureInfo.InvariantCulture);
            }
            string sSubInfo = string.Empty;
            string sRecur = String.Empty;
            string sInterval = String.Empty;
            string sUntil = String.Empty;
            // Written as whole seconds for timed events; for example, a 90-minute event gives
            // "PT5400S". Fractions of a second are dropped by the int cast.
            TimeSpan tsDuration = aCalendar.EndTimeUTC.Subtract(aCalendar.StartTimeUTC);
 
            // calculate recurrence info for google
            if (aCalendar.RecurrenceType.Equals("WEEKLY")
                || (aCalendar.RecurrenceType.Equals("DAILY") && aCalendar.DayOfWeekMask == 62))
            {
                // WEEKLY, and also DAILY with mask 62 (0x2 through 0x20, Monday to Friday), are
                // written as a weekly rule with BYDAY. For example, mask 62 gives
                // "BYDAY=MO,TU,WE,TH,FR".
                sRecur = "WEEKLY";
                sSubInfo = "BYDAY=" + CalendarRecordDayOfWeek2EventEntryWeekDays(aCalendar.DayOfWeekMask).ToUpper();
            }
            else if (aCalendar.RecurrenceType.Equals("MONTHLY"))
            {
                sRecur = "MONTHLY";
                // MONTHLY gets BYMONTHDAY only when DayOfMonth is positive; the -1 sentinel
                // produces no sub-rule. YEARLY and plain DAILY get no sub-rule at all.
                if (aCalendar.DayOfMonth > 0)
                {
                    sSubInfo = "BYMONTHDAY=" + aCalendar.DayOfMonth.ToString();
                }
            }
            else if (aCalendar.RecurrenceType.Equals("YEARLY"))
            {
                sRecur = "YEARLY";
            }
            else if (aCalendar.RecurrenceType.Equals("DAILY"))
            {
                sRecur = "DAILY";
            }
            else if (aCalendar.RecurrenceType.Equals("MONTHNTH"))
            {
                sRecur = "MONTHLY";
                // The instance is placed directly in front of the day codes. For example, Instance
                // 2 with mask 0x4 gives "BYDAY=2TU", and Instance -1 with 0x2 gives "BYDAY=-1MO",
                // which is the form RecurrenceParse reads back.
                sSubInfo = "BYDAY=" + aCalendar.Instance.ToString();
                sSubInfo += CalendarRecordDayOfWeek2EventEntryWeekDays(aCalendar.DayOfWeekMask).ToUpper();
            }
            else if (aCalendar.RecurrenceType.Equals("YEARNTH"))
            {
                sRecur = "YEARLY";
                // For example, MonthOfYear 3, Instance -1 and mask 0x1 give
                // "BYMONTH=3;BYDAY=-1SU".
                sSubInfo = "BYMONTH=" + aCalendar.MonthOfYear.ToString() + ";";
                sSubInfo += "BYDAY=" + aCalendar.Instance.ToString();
                sSubInfo += CalendarRecordDayOfWeek2EventEntryWeekDays(aCalendar.DayOfWeekMask).ToUpper();
            }
            
            // An Interval of 0 or less, including the -1 sentinel, is written as 1, so every rule
            // carries an INTERVAL part.
            sInterval = "INTERVAL=" + (aCalendar.Interval > 0 ? aCalendar.Interval.ToString() : "1");
            // A positive Occurrences value wins over an end date. MinValue and MaxValue end dates
            // both mean "no end", and in that case neither COUNT nor UNTIL is written.
            if (aCalendar.Occurrences > 0)
            {
                sUntil = "COUNT=" + aCalendar.Occurrences.ToString();
            }
            else if (aCalendar.PatternEndDate != DateTime.MinValue && aCalendar.PatternEndDate != DateTime.MaxValue)
            {
                if (!aCalendar.AllDayEvent)
                {
                    // The timed form is 16 characters ending in a literal Z, which RecurrenceParse
                    // reads through its UTC branch.
                    sUntil = "UNTIL=" + aCalendar.PatternEndDate.ToString("yyyyMMddTHHmmssZ", CultureInfo.InvariantCulture);
                }
                else
                {
                    // The all-day form is an 8-character local date, which RecurrenceParse reads
                    // as local midnight.
                    sUntil = "UNTIL=" + aCalendar.PatternEndDate.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                }
            }

            // generate recurrence info
            String sRecurrencePattern = String.Empty;
            if (!aCalendar.AllDayEvent)
            {
                // The VTIMEZONE block carries the same TZID as DTSTART. When the text is read
                // back, RecurrenceParse takes its TZOFFSETFROM to turn the local DTSTART into UTC.
                string strTZChunk = GenerateTimeZoneChunk(strTimezone);
                // DAILY lists INTERVAL before COUNT/UNTIL, while the other frequencies list
                // COUNT/UNTIL first; the sub-rule always comes last. For example, a weekly rule
                // gives "RRULE:FREQ=WEEKLY;COUNT=5;INTERVAL=2;BYDAY=MO,WE".
                if (sRecur == "DAILY")
                {
                    if (!String.IsNullOrEmpty(sInterval))
                    {
                        sRecurrencePattern = sInterval;
                    }
                    if (!String.IsNullOrEmpty(sUntil))
                    {
                        sRecurrencePattern = String.IsNullOrEmpty(sRecurrencePattern) ? sUntil : sRecurrencePattern + ";" + sUntil;
                    }
                    if (!String.IsNullOrEmpty(sSubInfo))
                    {
                        sRecurrencePattern = string.IsNullOrEmpty(sRecurrencePattern) ? sSubInfo : sRecurrencePattern + ";" + sSubInfo;
                    }
                    // Example result: "DTSTART;TZID=AlririoGoogleTimeZone:20100331T080000", then
                    // "DURATION:PT1800S", "RRULE:FREQ=DAILY;INTERVAL=1", and the VTIMEZONE block,
                    // each on its own CRLF-separated line.
                    strRecurrence = string.Format("DTSTART;TZID={0}:{1}T{2}\r\nDURATION:PT{3}S\r\nRRULE:FREQ={4};{5}\r\n{6}", new Object[] { strTimezone, sDate, sTimeStart, (int)tsDuration.TotalSeconds, sRecur, sRecurrencePattern, strTZChunk });

                }
                else
                {
                    if (!String.IsNullOrEmpty(sUntil))
                    {
                        sRecurrencePattern = sUntil;
                    }
                    if (!String.IsNullOrEmpty(sInterval))
                    {
                        sRecurrencePattern = String.IsNullOrEmpty(sRecurrencePattern) ? sInterval : sRecurrencePattern + ";" + sInterval;
                    }
                    if (!String.IsNullOrEmpty(sSubInfo))
                    {
                        sRecurrencePattern = string.IsNullOrEmpty(sRecurrencePattern) ? sSubInfo : sRecurrencePattern + ";" + sSubInfo;
                    }
                    // This has the same layout as the DAILY branch; only the order of the rule
                    // parts differs.
                    strRecurrence = string.Format("DTSTART;TZID={0}:{1}T{2}\r\nDURATION:PT{3}S\r\nRRULE:FREQ={4};{5}\r\n{6}", new Object[] { strTimezone, sDate, sTimeStart, (int)tsDuration.TotalSeconds, sRecur, sRecurrencePattern, strTZChunk });
                }
            }
            else
            {
                // All-day rules use no time zone block and no DURATION. The DTEND line sits before
                // RRULE, which is the position RecurrenceParse relies on when it cuts out DTEND.
                if (sRecur == "DAILY")
                {
                    if (!String.IsNullOrEmpty(sInterval))
                    {
                        sRecurrencePattern = sInterval;
                    }
                    if (!String.IsNullOrEmpty(sUntil))
                    {
                        sRecurrencePattern = String.IsNullOrEmpty(sRecurrencePattern) ? sUntil : sRecurrencePattern + ";" + sUntil;
                    }
                    if (!String.IsNullOrEmpty(sSubInfo))
                    {
                        sRecurrencePattern = string.IsNullOrEmpty(sRecurrencePattern) ? sSubInfo : sRecurrencePattern + ";" + sSubInfo;
                    }
                    // Start and end are both written as local dates. For example, an all-day event
                    // on 2010-04-03 gives "DTSTART;VALUE=DATE:20100403", then
                    // "DTEND;VALUE=DATE:20100404", then the RRULE.
                    strRecurrence = string.Format("DTSTART;VALUE=DATE:{0}\r\nDTEND;VALUE=DATE:{1}\r\nRRULE:FREQ={2};{3}", new Object[] { sDate, aCalendar.EndTimeUTC.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture), sRecur, sRecurrencePattern });
                }
                else
                {
                    if (!String.IsNullOrEmpty(sUntil))
                    {
                        sRecurrencePattern = sUntil;
                    }
                    if (!String.IsNullOrEmpty(sInterval))
                    {
                        sRecurrencePattern = String.IsNullOrEmpty(sRecurrencePattern) ? sInterval : sRecurrencePattern + ";" + sInterval;
                    }
                    if (!String.IsNullOrEmpty(sSubInfo))
                    {
                        sRecurrencePattern = string.IsNullOrEmpty(sRecurrencePattern) ? sSubInfo : sRecurrencePattern + ";" + sSubInfo;
                    }
                    // This has the same layout as the DAILY branch above, with COUNT/UNTIL listed
                    // before INTERVAL.
                    strRecurrence = string.Format("DTSTART;VALUE=DATE:{0}\r\nDTEND;VALUE=DATE:{1}\r\nRRULE:FREQ={2};{3}", new Object[] { sDate, aCalendar.EndTimeUTC.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture), sRecur, sRecurrencePattern });
                }
            }

            // An unrecognised RecurrenceType leaves sRecur empty, so the rule is written as
            // "FREQ=;" followed by the interval and any end part.
            gCalendar.Recurrence.Value = strRecurrence;        
        }

        /// <summary>
        /// Returns a VTIMEZONE block with one STANDARD section in which TZOFFSETFROM and TZOFFSETTO
        /// are both the machine's UTC offset at the moment of the call. No daylight-saving
        /// transitions are described.
        /// </summary>
        public static String GenerateTimeZoneChunk(String strTimezone)
        {
            String strRetTz = String.Empty;
            // Fixed starting point of the single STANDARD section.
            String sDateStart = "19700101T000000";
           
            const String TZOFFSETFROM = "+0000";
            String TZOFFSETNAME = "STANDARD";

            // get calendar's last timezone  
            DateTime dtTmp = System.DateTime.Now;      
            TimeZone curTimeZone = TimeZone.CurrentTimeZone;
            // The offset is taken for the current moment, not for the event's date.
            TimeSpan offset = curTimeZone.GetUtcOffset(dtTmp);
            String strOffset = TZOFFSETFROM;
            // The sign is chosen from the hour part. For example, +5:30 is formatted as "+0530".
            if (offset.Hours > 0)
            {
                strOffset = String.Format("+{0:D2}{1:D2}", offset.Hours, offset.Minutes);
            }
            else if (offset.Hours < 0)
            {
                // Both parts of a negative offset format with a minus sign. For example, -3:30
                // gives "-03-30", and removing the second minus gives "-0330". For -8:00 the
                // result "-0800" has only the leading minus, so nothing is removed.
                strOffset = String.Format("{0:D2}{1:D2}", offset.Hours, offset.Minutes);
                if (0 != strOffset.LastIndexOf("-"))
                {
                    strOffset = strOffset.Remove(strOffset.LastIndexOf("-"), 1);
                }
            }

            // TZOFFSETFROM and TZOFFSETTO share the same value through the {2} placeholder.
            strRetTz = String.Format("BEGIN:VTIMEZONE\r\nTZID:{0}\r\nBEGIN:{1}\r\nTZOFFSETFROM:{2}\r\nTZOFFSETTO:{2}\r\nDTSTART:{3}\r\nEND:{1}\r\nEND:VTIMEZONE",
                strTimezone, TZOFFSETNAME, strOffset, sDateStart);

            return strRetTz;
        }

        /// <summary>
        /// Returns the number of days between the local calendar date of the input and its UTC
        /// calendar date. For example, 19:00 on the 19th at UTC-7 is 02:00 on the 20th in UTC, so
        /// the result is 19 minus 20, which is -1. At UTC+9, 08:00 on the 20th is 23:00 on the 19th
        /// in UTC, so the result is +1.
        /// </summary>
        public static int CountDateShift(DateTime dCurrentDate)
        {
            // Only the dates are kept; times are zeroed so the difference comes out in whole days.
            DateTime dt = dCurrentDate.ToUniversalTime();
            DateTime dtOld = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
            DateTime dtNew = new DateTime(dCurrentDate.Year, dCurrentDate.Month, dCurrentDate.Day, 0, 0, 0);
            return dtNew.Subtract(dtOld).Days;
        }

        /// <summary>
        /// Moves one weekday flag by nShift days. The flag is first mapped to a number from 1 to 7
        /// with Sunday as 1, the shift is applied with wrap-around, and the number is mapped back
        /// to a flag. For example, Saturday shifted by +1 gives Sunday, and Sunday shifted by -1
        /// gives Saturday. A value that is not a single known flag is treated as Sunday.
        /// </summary>
        public static CalendarRecord.acDaysOfWeek ShiftDaysOfWeek(CalendarRecord.acDaysOfWeek daysOfWeek, int nShift)
        {
            // The switches default to Sunday, so an out-of-range input or result never produces an
            // undefined flag.
            int nWeekDayBase = 1;
            CalendarRecord.acDaysOfWeek DaysOfWeekResult = CalendarRecord.acDaysOfWeek.acSunday;
            switch (daysOfWeek)
            {
                case CalendarRecord.acDaysOfWeek.acSunday:
                    nWeekDayBase = 1;
                    break;
                case CalendarRecord.acDaysOfWeek.acMonday:
                    nWeekDayBase = 2;
                    break;
                case CalendarRecord.acDaysOfWeek.acTuesday:
                    nWeekDayBase = 3;
                    break;
                case CalendarRecord.acDaysOfWeek.acWednesday:
                    nWeekDayBase = 4;
                    break;
                case CalendarRecord.acDaysOfWeek.acThursday:
                    nWeekDayBase = 5;
                    break;
                case CalendarRecord.acDaysOfWeek.acFriday:
                    nWeekDayBase = 6;
                    break;
                case CalendarRecord.acDaysOfWeek.acSaturday:
                    nWeekDayBase = 7;
                    break;
                default:
                    nWeekDayBase = 1;
                    break;
            }
            // CountWeekDay keeps the result in the range 1 to 7 for shifts between -7 and +7.
            nWeekDayBase = CountWeekDay(nWeekDayBase, nShift);
            switch (nWeekDayBase)
            {
                case 1:
                    DaysOfWeekResult = CalendarRecord.acDaysOfWeek.acSunday;
                    break;
                case 2:
                    DaysOfWeekResult = CalendarRecord.acDaysOfWeek.acMonday;
                    break;
                case 3:
                    DaysOfWeekResult = CalendarRecord.acDaysOfWeek.acTuesday;
                    break;
                case 4:
                    DaysOfWeekResult = CalendarRecord.acDaysOfWeek.acWednesday;
                    break;
                case 5:
                    DaysOfWeekResult = CalendarRecord.acDaysOfWeek.acThursday;
                    break;
                case 6:
                    DaysOfWeekResult = CalendarRecord.acDaysOfWeek.acFriday;
                    break;
                case 7:
                    DaysOfWeekResult = CalendarRecord.acDaysOfWeek.acSaturday;
                    break;
                default:
                    DaysOfWeekResult = CalendarRecord.acDaysOfWeek.acSunday;
                    break;
            }
            return DaysOfWeekResult;
        }

        /// <summary>
        /// Adds the shift and wraps once by 7. For example, 7 + 1 = 8 becomes 1, and 1 - 1 = 0
        /// becomes 7. A single wrap is enough for inputs from 1 to 7 and shifts from -7 to +7.
        /// </summary>
        public static int CountWeekDay(int nWeekDay, int nShift)
        {
            nWeekDay = nWeekDay + nShift;
            if (nWeekDay > 0)
            {
                if (nWeekDay > 7)
                {
                    nWeekDay = nWeekDay - 7;
                }
            }
            else
            {
                nWeekDay = nWeekDay + 7;
            }
            return nWeekDay;
        }

        /// <summary>
        /// Stores value in same and logs the reason whatever value is passed. The callers in this
        /// class always pass false, so each call marks a difference.
        /// </summary>
        public static void SetSame(Boolean value, ref bool same, string strReason)
        {
            same = value;
            Log.WriteLog("GoogleCalendarConverter", Level.INFO, "Not the same. Reason => " + strReason);
        }
        /// <summary>
        /// Shared limit on reminder minutes. The write overloads clamp larger values to it, and
        /// IsDirty treats a stored value equal to it as matching any larger requested value.
        /// </summary>
        private static int MaxMinuteInReminder = 40320;        // preserved for google, if reminder minute is greater than google, we just set it to 40320.       
    }


}
