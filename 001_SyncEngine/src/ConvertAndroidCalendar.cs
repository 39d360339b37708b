/*
 * Compares a source calendar record with a target record passed by reference and copies every
 * differing field onto the target, reporting through dirty whether anything changed. A record
 * flagged OnlyCalName is a calendar-level entry, for which only its name, description and primary
 * flag are compared. Any other record is an event, which is compared by summary, class, location,
 * times, time zones, recurrence, exceptions and reminders. Recurrence exceptions are handled by
 * calling the same method again on each pair of exception records. The result is false when the
 * two records' OnlyCalName flags differ, in either the top-level pair or a nested exception pair.
 */
using System;

namespace SyncEngine
{
    /// <summary>
    /// Copies calendar entries from a source CalendarRecord onto its phone counterpart field by field. It
    /// is static and keeps no state between calls.
    /// </summary>
    public class ConvertAndroidCalendar
    {
        #region CalendarRecord 2 AndroidCalendar

        /// <summary>
        /// 將傳進來的CalendarRecord物件和AndroidCalendar object比對是否一樣,
        /// 如果不一樣則ref進來的參數adCalendar會更新成和傳入的acCalendar物件一樣
        /// dirty表示adCalendar是否有被更新
        /// </summary>
        /// <param name="acCalendar">CalendarRecord(S)</param>
        /// <param name="adCalendar">this.ID號碼相同的Android Calendar(s)</param>
        /// <returns>比對更新成功回傳true, OnlyCalName不一致時回傳false.</returns>
        public static bool CalendarRecord2AndroidCalendar(CalendarRecord acCalendar, ref CalendarRecord adCalendar, out bool dirty)
        {
            // Set before any check so that every return path, including the early false returns,
            // gives the caller a defined value.
            dirty = false;

            if (acCalendar == null || adCalendar == null)
            {
                throw new ArgumentNullException("Input acCalendar or adCalendar is null.");
            }

            #region Check forceSyncBack

            // check forceSync in adCalendar flag
            if (acCalendar.ForceSyncBack || adCalendar.ForceSyncBack)
            {
                TelriRen.Log.WriteLog("ConvertAndroidCalendar", TelriRen.Level.Debug, String.Format("Not equal=>acCalendar.ForceSyncBack: {0},adCalendar.ForceSyncBack: {1}", acCalendar.ForceSyncBack, adCalendar.ForceSyncBack));

                // ForceSyncBack on either side marks the target dirty even if every field matches,
                // so the caller treats it as changed. The flag stays true even when the next check
                // returns false.
                dirty = true;
            }
            #endregion

            // A calendar-level record is never compared with an event record. The target is
            // returned untouched, but dirty may already be true from the ForceSyncBack check.
            if (adCalendar.OnlyCalName != acCalendar.OnlyCalName)
            {
                // something wrong, it returns
                return false;
            }

            // Calendar-only mode compares CalName and CalDesc ignoring case, so "Work" and "WORK"
            // count as equal and nothing is copied. The event fields below are skipped entirely.
            if (acCalendar.OnlyCalName)
            {
                // Comparing cal_name and cal_display_namem, and cal_primary
                if (!String.Equals(acCalendar.CalName, adCalendar.CalName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The flag only moves from false to true, so once any field differs it stays
                    // set for the rest of the method.
                    if (!dirty) dirty = true;
                    adCalendar.CalName = acCalendar.CalName;
                }
                if (!String.Equals(acCalendar.CalDesc, adCalendar.CalDesc, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!dirty) dirty = true;
                    adCalendar.CalDesc = acCalendar.CalDesc;
                }
                if (acCalendar.PrimaryCalendar != adCalendar.PrimaryCalendar)
                {
                    if (!dirty) dirty = true;
                    adCalendar.PrimaryCalendar = acCalendar.PrimaryCalendar;
                }

                return true;
            }

            #region Comparing Summary
            // EqualsStringValue is called on the source instance, but both values are passed in;
            // its equality rules decide what counts as a change here.
            if (!acCalendar.EqualsStringValue(acCalendar.Summary, adCalendar.Summary))
            {
                TelriRen.Log.WriteLog("ConvertAndroidCalendar", TelriRen.Level.Debug, "Not equal=>acCalendar.Summary: " + acCalendar.Summary + ",adCalendar.Summary: " + adCalendar.Summary);

                if (!dirty) dirty = true;
                adCalendar.Summary = acCalendar.Summary;
            }
            #endregion

            #region Comparing Description
            if (!acCalendar.EqualsStringValue(acCalendar.Description, adCalendar.Description))
            {
                TelriRen.Log.WriteLog("ConvertAndroidCalendar", TelriRen.Level.Debug, "Not equal=>acCalendar.Description: " + acCalendar.Description + ",adCalendar.Description: " + adCalendar.Description);

                if (!dirty) dirty = true;
                adCalendar.Description = acCalendar.Description;
            }
            #endregion

            #region Comparing Class
            // The comparison ignores case, so "private" against "PRIVATE" is a match and the
            // source keeps its lower-case spelling unchanged.
            if (!String.Equals(acCalendar.Class, adCalendar.Class, StringComparison.InvariantCultureIgnoreCase))
            {
                TelriRen.Log.WriteLog("ConvertAndroidCalendar", TelriRen.Level.Debug, "Not equal=>acCalendar.Class: " + acCalendar.Class + ",adCalendar.Class: " + adCalendar.Class);

                // The switch runs only after a mismatch is found, and it rewrites the source
                // object itself. The four known values are matched in any case and stored in
                // upper case; any other value becomes "PUBLIC". If the phone already holds
                // "PUBLIC", dirty is still set.
                switch (acCalendar.Class != null ? acCalendar.Class.ToUpperInvariant() : null)
                {
                    case "CONFIDENTIAL":
                    case "PRIVATE":
                    case "DEFAULT":
                    case "PUBLIC":
                        acCalendar.Class = acCalendar.Class.ToUpperInvariant();
                        break;
                    default:
                        acCalendar.Class = "PUBLIC";
                        break;
                }

                if (!dirty) dirty = true;
                adCalendar.Class = acCalendar.Class;
            }
            #endregion

            #region Comparing Location
            if (!acCalendar.EqualsStringValue(acCalendar.Location, adCalendar.Location))
            {
                TelriRen.Log.WriteLog("ConvertAndroidCalendar", TelriRen.Level.Debug, "Not equal=>acCalendar.Location: " + acCalendar.Location + ",adCalendar.Location: " + adCalendar.Location);

                if (!dirty) dirty = true;
                adCalendar.Location = acCalendar.Location;
            }
            #endregion

            #region Comparing AllDayEvent
            // allDayEvent
            if (adCalendar.AllDayEvent != acCalendar.AllDayEvent)
            {
                if (!dirty) dirty = true;
                adCalendar.AllDayEvent = acCalendar.AllDayEvent;
            }
            #endregion

            #region Comparing StartTimeUTC
            // Start and end times are compared as whole values, unlike the pattern dates further
            // down, which are compared by day only.
            if (adCalendar.StartTimeUTC != acCalendar.StartTimeUTC)
            {
                if (!dirty) dirty = true;
                adCalendar.StartTimeUTC = acCalendar.StartTimeUTC;
            }
            #endregion

            #region Comparing EndTimeUTC
            if (adCalendar.EndTimeUTC != acCalendar.EndTimeUTC)
            {
                if (!dirty) dirty = true;
                adCalendar.EndTimeUTC = acCalendar.EndTimeUTC;
            }
            #endregion

            #region Comparing StartTimeZone
            if (adCalendar.StartTimeZone != acCalendar.StartTimeZone)
            {
                if (!dirty) dirty = true;
                adCalendar.StartTimeZone = acCalendar.StartTimeZone;
            }
            #endregion

            #region Comparing EndTimeZone
            if (adCalendar.EndTimeZone != acCalendar.EndTimeZone)
            {
                if (!dirty) dirty = true;
                adCalendar.EndTimeZone = acCalendar.EndTimeZone;
            }
            #endregion

            #region Comparing IsRecurring
            if (acCalendar.IsRecurring != adCalendar.IsRecurring)
            {
                TelriRen.Log.WriteLog("ConvertAndroidCalendar", TelriRen.Level.Debug, "Not equal=>acCalendar.IsRecurring: " + acCalendar.IsRecurring.ToString() + ",adCalendar.IsRecurring: " + adCalendar.IsRecurring.ToString());

                if (!dirty) dirty = true;
                adCalendar.IsRecurring = acCalendar.IsRecurring;
            }
            #endregion

            // A non-recurring source leaves the target's pattern fields as they are and only
            // empties its exception list.
            if (!acCalendar.IsRecurring)
            {
                if (adCalendar.RecurrenceExceptions.Count > 0)
                {
                    if (!dirty) dirty = true;
                    adCalendar.RecurrenceExceptions.Clear();
                }
            }
            else
            {
                #region Processing Recurrence
                // Recurrence
                if (!acCalendar.EqualsRecurrence(acCalendar, adCalendar))
                {
                    TelriRen.Log.WriteLog("ConvertAndroidCalendar", TelriRen.Level.Debug, "Recurrence in acCalendar is different from adCalendar");

                    if (!dirty) dirty = true;
                    adCalendar.RecurrenceType = acCalendar.RecurrenceType;
                    adCalendar.Interval = acCalendar.Interval;
                    adCalendar.Occurrences = acCalendar.Occurrences;
                    adCalendar.Instance = acCalendar.Instance;
                    adCalendar.DayOfWeekMask = acCalendar.DayOfWeekMask;
                    adCalendar.DayOfMonth = acCalendar.DayOfMonth;
                    adCalendar.MonthOfYear = acCalendar.MonthOfYear;
                }

                // Pattern Start Date
                if (acCalendar.PatternStartDate.Date.CompareTo(adCalendar.PatternStartDate.Date) != 0)
                {
                    if (!dirty) dirty = true;
                    adCalendar.PatternStartDate = acCalendar.PatternStartDate;
                }

                // Pattern End Date
                if (acCalendar.PatternEndDate.Date.CompareTo(adCalendar.PatternEndDate.Date) != 0)
                {
                    if (!dirty) dirty = true;
                    adCalendar.PatternEndDate = acCalendar.PatternEndDate;
                }
                #endregion

                #region Processing Recurrence Exception
                // Recurrence Exceptions
                if (adCalendar.RecurrenceExceptions.Count != acCalendar.RecurrenceExceptions.Count)
                {
                    if (!dirty) dirty = true;
                    adCalendar.RecurrenceExceptions.Clear();
                    adCalendar.RecurrenceExceptions.AddRange(acCalendar.RecurrenceExceptions.ToArray());
                }
                else
                {
                    // With equal counts, exceptions are paired by position. A list holding the
                    // same exceptions in a different order is updated slot by slot rather than
                    // replaced.
                    for (int i = 0; i < acCalendar.RecurrenceExceptions.Count; i++)
                    {
                        if (adCalendar.RecurrenceExceptions[i].OriginalDateTime.CompareTo(acCalendar.RecurrenceExceptions[i].OriginalDateTime) != 0)
                        {
                            if (!dirty) dirty = true;
                            adCalendar.RecurrenceExceptions[i].OriginalDateTime = acCalendar.RecurrenceExceptions[i].OriginalDateTime;
                        }

                        // if both of the Recurrence Exceptions are not deleted
                        // then update the CalendarRecord of the Recurrence Exception
                        // the ExceptionCalendarRecord should be the same ID with adCalendar
                        // so we don't set ID to the CalendarRecord of Recurrence Exception
                        if (!adCalendar.RecurrenceExceptions[i].Deleted && !acCalendar.RecurrenceExceptions[i].Deleted && (!ReferenceEquals(adCalendar.RecurrenceExceptions[i].ExceptionCalendarRecord, acCalendar.RecurrenceExceptions[i].ExceptionCalendarRecord)))
                        {
                            bool dirtyCopy = false;

                            // A false from the nested call aborts the whole comparison. Fields and
                            // earlier exceptions already copied onto the target stay copied.
                            if (!CalendarRecord2AndroidCalendar(acCalendar.RecurrenceExceptions[i].ExceptionCalendarRecord, ref adCalendar.RecurrenceExceptions[i].ExceptionCalendarRecord, out dirtyCopy))
                            {
                                return false;
                            }

                            // The nested call's changes count as a change to the parent, so an
                            // edit inside a single exception marks the whole series dirty.
                            if (!dirty && dirtyCopy)
                            {
                                dirty = true;
                            }
                        }
                        else
                        {
                            // Reached when either side is deleted or both point to the same
                            // record. The deleted flag and the record reference are then synced
                            // directly, without a field-by-field comparison.
                            if (adCalendar.RecurrenceExceptions[i].Deleted != acCalendar.RecurrenceExceptions[i].Deleted)
                            {
                                if (!dirty) dirty = true;
                                adCalendar.RecurrenceExceptions[i].Deleted = acCalendar.RecurrenceExceptions[i].Deleted;
                            }

                            if (!ReferenceEquals(adCalendar.RecurrenceExceptions[i].ExceptionCalendarRecord, acCalendar.RecurrenceExceptions[i].ExceptionCalendarRecord))
                            {
                                if (!dirty) dirty = true;
                                // After this assignment, the target's exception shares the
                                // source's record object, so later edits to either one show in
                                // both.
                                adCalendar.RecurrenceExceptions[i].ExceptionCalendarRecord = acCalendar.RecurrenceExceptions[i].ExceptionCalendarRecord;
                            }
                        }
                    }// end for
                }// end else 
                #endregion
            }

            #region Comparing ReminderSet
            // reminder
            if (acCalendar.ReminderSet != adCalendar.ReminderSet)
            {
                TelriRen.Log.WriteLog("ConvertAndroidCalendar", TelriRen.Level.Debug, "Not equal=>acCalendar.ReminderSet: " + acCalendar.ReminderSet.ToString() + ",adCalendar.ReminderSet: " + adCalendar.ReminderSet.ToString());

                if (!dirty) dirty = true;
                adCalendar.ReminderSet = acCalendar.ReminderSet;
            }

            // Minutes are copied only while the source has a reminder set. When the reminder is
            // turned off, the target keeps its old minutes value.
            if (acCalendar.ReminderSet && acCalendar.ReminderMinutesBeforeSet != adCalendar.ReminderMinutesBeforeSet)
            {
                if (!dirty) dirty = true;
                adCalendar.ReminderMinutesBeforeSet = acCalendar.ReminderMinutesBeforeSet;
            }
            #endregion

            // True means the comparison ran to the end. Whether the target was changed is reported
            // only through dirty.
            return true;
        }
        #endregion
    }
}
