/*
 * Translates calendar entries between Outlook AppointmentItem objects and CalendarRecord objects,
 * in both directions, and decides whether two CalendarRecords differ enough to need a sync.
 * OutlookCalendar2CalendarRecord reads a master item and passes its Outlook exceptions to
 * TranslateOutlookException2CalendarRecordException. That method calls
 * OutlookCalendar2CalendarRecord again, in occurrence mode, for each modified occurrence. The
 * opposite direction writes the master with CalendarRecord2OutlookCalendar, and
 * CalendarRecordException2OutlookCalendarException reuses it for each occurrence. Both directions
 * share two lazily built static time-zone maps, one the inverse of the other, and the
 * OutlookVersion argument picks between the UTC properties and local-time conversions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using TelriRen;

namespace SyncEngine
{
    /// <summary>
    /// Converts between Outlook AppointmentItem and CalendarRecord in both directions, including
    /// recurrence patterns and their exceptions, and decides whether two CalendarRecord records differ
    /// enough to need syncing. Times on the CalendarRecord side are kept in UTC.
    /// </summary>
    public class OutlookCalendarConverter
    {
        /// <summary>
        /// Backing store for AndroidTimeZoneDictionary. It stays null until the first get, and
        /// assigning null through the setter makes the next get rebuild the built-in table.
        /// </summary>
        private static Dictionary<string, string> _androidTimeZoneDictionary = null;
        /// <summary>
        /// Maps zone IDs in the IANA Area/City form to the Windows zone names that Outlook's
        /// TimeZones collection is indexed by. CalendarRecord2OutlookCalendar reads it through
        /// AndroidTimeZone2OutlookTimeZone, and OutlookTimeZoneDictionary is derived from it.
        /// </summary>
        public static Dictionary<string, string> AndroidTimeZoneDictionary
        {
            set { _androidTimeZoneDictionary = value; }
            get
            {
                // The table is filled only once. If filling throws, the catch keeps whatever
                // entries were added so far. Because the field is then non-null, every later get
                // returns that partial table.
                if (_androidTimeZoneDictionary == null)
                {
                    try
                    {
                        Log.WriteLog("OutlookCalendarConverter", Level.Debug, "init _androidTimeZoneDictionary Start");
                        // A new dictionary with the default comparer matches keys
                        // case-sensitively, so "asia/taipei" would not find the Asia/Taipei entry.
                        _androidTimeZoneDictionary = new Dictionary<string, string>();
                        _androidTimeZoneDictionary.Add("Pacific/Majuro", "Dateline Standard Time"); // UTC-12:00  [GMT-12:00] International Date Line West  
                        _androidTimeZoneDictionary.Add("Pacific/Midway", "Samoa Standard Time"); // UTC-11:00 [GMT-11:00] Midway Island, Samoa  
                        _androidTimeZoneDictionary.Add("Pacific/Honolulu", "Hawaiian Standard Time"); // UTC-10:00 [GMT-10:00] Hawaii 
                        _androidTimeZoneDictionary.Add("America/Anchorage", "Alaskan Standard Time"); //UTC-09:00 [GMT-09:00] Alaska 
                        _androidTimeZoneDictionary.Add("America/Los_Angeles", "Pacific Standard Time"); // UTC-08:00 [GMT-08:00] Pacific Time (US & Canada)  
                        _androidTimeZoneDictionary.Add("America/Tijuana", "Pacific Standard Time (Mexico)"); // UTC-08:00  [GMT-08:00] Tijuana, Baja California  
                        _androidTimeZoneDictionary.Add("America/Phoenix", "US Mountain Standard Time"); // UTC-07:00 [GMT-07:00] Arizona  
                        _androidTimeZoneDictionary.Add("America/Chihuahua", "Mountain Standard Time (Mexico)"); // UTC-07:00 [GMT-07:00] Chihuahua, La Paz, Mazatlan  
                        _androidTimeZoneDictionary.Add("America/Denver", "Mountain Standard Time"); // UTC-07:00  [GMT-07:00] Mountain Time (US & Canada)  
                        _androidTimeZoneDictionary.Add("America/Costa_Rica", "Central America Standard Time"); // UTC-06:00 [GMT-06:00] Central America  
                        _androidTimeZoneDictionary.Add("America/Chicago", "Central Standard Time"); // UTC-06:00 [GMT-06:00] Central Time (US & Canada)  
                        _androidTimeZoneDictionary.Add("America/Mexico_City", "Central Standard Time (Mexico)"); // UTC-06:00 [GMT-06:00] Guadalajara, Mexico City, Monterrey  
                        _androidTimeZoneDictionary.Add("America/Regina", "Canada Central Standard Time"); // UTC-06:00 [GMT-06:00] Saskatchewan  
                        _androidTimeZoneDictionary.Add("America/Bogota", "SA Pacific Standard Time"); // UTC-05:00 [GMT-05:00] Bogota, Lima, Quito  
                        _androidTimeZoneDictionary.Add("America/New_York", "Eastern Standard Time"); // UTC-05:00 [GMT-05:00] Eastern Time (US & Canada)  
                        _androidTimeZoneDictionary.Add("America/Caracas", "Venezuela Standard Time"); // UTC-04:30 [GMT-04:30] Caracas  
                        _androidTimeZoneDictionary.Add("America/Barbados", "Atlantic Standard Time"); // UTC-04:00 [GMT-04:00] Atlantic Time (Canada)  
                        _androidTimeZoneDictionary.Add("America/Manaus", "SA Western Standard Time"); // UTC-04:00 [GMT-04:00] La Paz  
                        _androidTimeZoneDictionary.Add("America/Santiago", "Pacific SA Standard Time"); // UTC-04:00 [GMT-04:00] Santiago  
                        _androidTimeZoneDictionary.Add("America/St_Johns", "Newfoundland Standard Time"); // UTC-03:30 [GMT-03:30] Newfoundland  
                        _androidTimeZoneDictionary.Add("America/Sao_Paulo", "E. South America Standard Time"); // UTC-03:00 [GMT-03:00] Brasilia  
                        _androidTimeZoneDictionary.Add("America/Argentina/Buenos_Aires", "Argentina Standard Time"); // UTC-03:00 [GMT-03:00] Buenos Aires  , Georgetown 
                        _androidTimeZoneDictionary.Add("America/Godthab", "Greenland Standard Time"); // UTC-03:00 [GMT-03:00] Greenland  
                        _androidTimeZoneDictionary.Add("America/Montevideo", "Montevideo Standard Time"); // UTC-03:00  [GMT-03:00] Montevideo  
                        _androidTimeZoneDictionary.Add("Atlantic/South_Georgia", "Mid-Atlantic Standard Time"); // UTC-02:00 [GMT-02:00] Mid-Atlantic  
                        _androidTimeZoneDictionary.Add("Atlantic/Azores", "Azores Standard Time"); // UTC-01:00  [GMT-01:00] Azores  
                        _androidTimeZoneDictionary.Add("Atlantic/Cape_Verde", "Cape Verde Standard Time"); // UTC-01:00 [GMT-01:00] Cape Verde Is.  
                        _androidTimeZoneDictionary.Add("Africa/Casablanca", "Morocco Standard Time"); // UTC [GMT] Casablanca, Monrovia, Reykjavik  
                        _androidTimeZoneDictionary.Add("Europe/London", "GMT Standard Time"); // UTC [GMT] Greenwich Mean Time: Dublin, Edinburgh, Lisbon, London 
                        _androidTimeZoneDictionary.Add("Europe/Amsterdam", "W. Europe Standard Time"); // UTC+01:00 [GMT+01:00] Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna  
                        _androidTimeZoneDictionary.Add("Europe/Belgrade", "Central Europe Standard Time"); // UTC+01:00 [GMT+01:00] Belgrade, Bratislava, Budapest, Ljubljana, Prague  
                        _androidTimeZoneDictionary.Add("Europe/Brussels", "Romance Standard Time"); // UTC+01:00 [GMT+01:00] Brussels, Copenhagen, Madrid, Paris  
                        _androidTimeZoneDictionary.Add("Europe/Sarajevo", "Central European Standard Time"); // UTC+01:00 [GMT+01:00] Sarajevo, Skopje, Sofija, Vilnius, Warsaw, Zagreb  
                        // Europe/Brussels and Europe/Paris share this value, so the inverse map
                        // can keep only one of them for Romance Standard Time. The same holds for
                        // Asia/Shanghai and Asia/Hong_Kong below.
                        _androidTimeZoneDictionary.Add("Europe/Paris", "Romance Standard Time"); // UTC+01:00 [GMT+01:00] Brussels, Copenhagen, Madrid, Paris  
                        _androidTimeZoneDictionary.Add("Africa/Windhoek", "Namibia Standard Time"); // UTC+01:00 [GMT+01:00] Windhoek  
                        _androidTimeZoneDictionary.Add("Africa/Brazzaville", "W. Central Africa Standard Time"); // UTC+01:00 [GMT+01:00] West Central Africa  
                        _androidTimeZoneDictionary.Add("Asia/Amman", "Jordan Standard Time"); // UTC+02:00 [GMT+02:00] Amman  
                        _androidTimeZoneDictionary.Add("Europe/Athens", "GTB Standard Time"); // UTC+02:00 [GMT+02:00] Athens, Bucharest, Istanbul  
                        _androidTimeZoneDictionary.Add("Asia/Beirut", "Middle East Standard Time"); // UTC+02:00 [GMT+02:00] Beirut  
                        _androidTimeZoneDictionary.Add("Africa/Cairo", "Egypt Standard Time"); // UTC+02:00 [GMT+02:00] Cairo  
                        _androidTimeZoneDictionary.Add("Europe/Helsinki", "FLE Standard Time"); // UTC+02:00 [GMT+02:00] Helsinki, Kiev, Riga, Sofia, Tallinn, Vilnius  
                        _androidTimeZoneDictionary.Add("Asia/Jerusalem", "Israel Standard Time"); // UTC+02:00 [GMT+02:00] Jerusalem  
                        _androidTimeZoneDictionary.Add("Europe/Minsk", "E. Europe Standard Time"); // UTC+02:00 [GMT+02:00] Minsk  
                        _androidTimeZoneDictionary.Add("Africa/Harare", "South Africa Standard Time"); // UTC+02:00[GMT+02:00] Harare, Pretoria  
                        _androidTimeZoneDictionary.Add("Asia/Baghdad", "Arabic Standard Time"); // UTC+03:00 [GMT+03:00] Baghdad  
                        _androidTimeZoneDictionary.Add("Europe/Moscow", "Russian Standard Time"); // UTC+03:00 [GMT+03:00] Moscow, St. Petersburg, Volgograd  
                        _androidTimeZoneDictionary.Add("Asia/Kuwait", "Arab Standard Time"); // UTC+03:00 [GMT+03:00] Kuwait, Riyadh  
                        _androidTimeZoneDictionary.Add("Africa/Nairobi", "E. Africa Standard Time"); // UTC+03:00 [GMT+03:00] Nairobi  
                        _androidTimeZoneDictionary.Add("Asia/Tehran", "Iran Standard Time"); // UTC+03:30 [GMT+03:30] Tehran  
                        _androidTimeZoneDictionary.Add("Asia/Baku", "Azerbaijan Standard Time"); // UTC+04:00 [GMT+04:00] Baku  
                        _androidTimeZoneDictionary.Add("Asia/Tbilisi", "Georgian Standard Time"); // UTC+04:00 [GMT+04:00] Tbilisi  
                        _androidTimeZoneDictionary.Add("Asia/Yerevan", "Caucasus Standard Time"); // UTC+04:00[GMT+04:00] Yerevan  
                        _androidTimeZoneDictionary.Add("Asia/Dubai", "Arabian Standard Time"); // UTC+04:00 [GMT+04:00] Abu Dhabi, Muscat  
                        _androidTimeZoneDictionary.Add("Asia/Kabul", "Afghanistan Standard Time"); // UTC+04:30 [GMT+04:30] Kabul  
                        _androidTimeZoneDictionary.Add("Asia/Karachi", "Pakistan Standard Time"); // UTC+05:00 [GMT+05:00] Islamabad, Karachi  
                        // The empty value makes AndroidTimeZone2OutlookTimeZone return "", which
                        // callers treat as an unsupported zone. It also puts an entry keyed by the
                        // empty string into OutlookTimeZoneDictionary.
                        _androidTimeZoneDictionary.Add("Asia/Oral", ""); // UTC+05:00 (no data)  
                        _androidTimeZoneDictionary.Add("Asia/Yekaterinburg", "Ekaterinburg Standard Time"); // UTC+05:00 [GMT+05:00] Ekaterinburg  
                        _androidTimeZoneDictionary.Add("Asia/Calcutta", "India Standard Time"); // UTC+05:30 [GMT+05:30] Chennai, Kolkata, Mumbai, New Delhi  
                        _androidTimeZoneDictionary.Add("Asia/Colombo", "Sri Lanka Standard Time"); // UTC+05:30 [GMT+05:30] Sri Jayawardenepura 改變於2006/04/01  
                        _androidTimeZoneDictionary.Add("Asia/Katmandu", "Nepal Standard Time"); // UTC+05:45 [GMT+05:45] Kathmandu  
                        _androidTimeZoneDictionary.Add("Asia/Almaty", "Central Asia Standard Time"); // UTC+06:00 [GMT+06:00] Almaty  
                        _androidTimeZoneDictionary.Add("Asia/Rangoon", "Myanmar Standard Time"); // UTC+06:30 [GMT+06:30] Yangon (Rangoon)  
                        _androidTimeZoneDictionary.Add("Asia/Krasnoyarsk", "North Asia Standard Time"); // UTC+07:00 [GMT+07:00] Krasnoyarsk  
                        _androidTimeZoneDictionary.Add("Asia/Bangkok", "SE Asia Standard Time"); // UTC+07:00[GMT+07:00] Bangkok, Hanoi, Jakarta  
                        _androidTimeZoneDictionary.Add("Asia/Shanghai", "China Standard Time"); // UTC+08:00[GMT+08:00] Beijing, Chongqing, Hong Kong SAR, Urumqi  
                        _androidTimeZoneDictionary.Add("Asia/Hong_Kong", "China Standard Time"); // UTC+08:00[GMT+08:00] Beijing, Chongqing, Hong Kong SAR, Urumqi  
                        _androidTimeZoneDictionary.Add("Asia/Irkutsk", "North Asia East Standard Time"); // UTC+08:00[GMT+08:00] Irkutsk  
                        _androidTimeZoneDictionary.Add("Asia/Kuala_Lumpur", "Singapore Standard Time"); // UTC+08:00[GMT+08:00] Kuala Lumpur, Singapore  
                        _androidTimeZoneDictionary.Add("Australia/Perth", "W. Australia Standard Time"); // UTC+08:00[GMT+08:00] Perth  
                        _androidTimeZoneDictionary.Add("Asia/Taipei", "Taipei Standard Time"); // UTC+08:00[GMT+08:00] Taipei  
                        _androidTimeZoneDictionary.Add("Asia/Seoul", "Korea Standard Time"); // UTC+09:00[GMT+09:00] Seoul  
                        _androidTimeZoneDictionary.Add("Asia/Tokyo", "Tokyo Standard Time"); // UTC+09:00[GMT+09:00] Osaka, Sapporo, Tokyo  
                        _androidTimeZoneDictionary.Add("Asia/Yakutsk", "Yakutsk Standard Time"); // UTC+09:00[GMT+09:00] Yakutsk  
                        _androidTimeZoneDictionary.Add("Australia/Adelaide", "Cen. Australia Standard Time"); // UTC+09:30[GMT+09:30] Adelaide  
                        _androidTimeZoneDictionary.Add("Australia/Darwin", "AUS Central Standard Time"); // UTC+09:30[GMT+09:30] Darwin  
                        _androidTimeZoneDictionary.Add("Australia/Brisbane", "E. Australia Standard Time"); // UTC+10:00 [GMT+10:00] Brisbane  
                        _androidTimeZoneDictionary.Add("Australia/Hobart", "Tasmania Standard Time"); // create manually// UTC+10:00[GMT+10:00] Hobart  
                        _androidTimeZoneDictionary.Add("Australia/Sydney", "AUS Eastern Standard Time"); // UTC+10:00[GMT+10:00] Canberra, Melbourne, Sydney  
                        _androidTimeZoneDictionary.Add("Asia/Vladivostok", "Vladivostok Standard Time"); // UTC+10:00[GMT+10:00] Vladivostok  
                        _androidTimeZoneDictionary.Add("Pacific/Guam", "West Pacific Standard Time"); // UTC+10:00[GMT+10:00] Guam, Port Moresby  
                        _androidTimeZoneDictionary.Add("Asia/Magadan", "Central Pacific Standard Time"); // UTC+10:00[GMT+10:00] Magadan, Solomon is., New Caledonia  
                        _androidTimeZoneDictionary.Add("Pacific/Auckland", "New Zealand Standard Time"); // UTC+12:00[GMT+12:00] Auckland, Wellington  
                        _androidTimeZoneDictionary.Add("Pacific/Fiji", "Fiji Standard Time"); // UTC+12:00[GMT+12:00] Fijji Is., Kamchatka, Marshall Is.  
                        _androidTimeZoneDictionary.Add("Pacific/Tongatapu", "Tonga Standard Time"); // UTC+13:00[GMT+13:00] Nuku\'alofa  
                        Log.WriteLog("OutlookCalendarConverter", Level.Debug, "init _androidTimeZoneDictionary Complete, Count:" + _androidTimeZoneDictionary.Count);
                    }
                    catch (System.Exception ex)
                    {
                        // Logs the count reached before the failure, which shows how much of the
                        // table the partial dictionary holds.
                        Log.WriteLog("OutlookCalendarConverter", Level.Debug, "init _androidTimeZoneDictionary Fail, Count:" + _androidTimeZoneDictionary.Count 
                            + " Exception:" + ex.ToString());
                    }
                }
                return _androidTimeZoneDictionary;
            }
        }
        /// <summary>
        /// Backing store for OutlookTimeZoneDictionary. It stays null until first read, and the
        /// setter can replace it or reset it to null.
        /// </summary>
        private static Dictionary<string, string> _outlookTimeZoneDictionary = null;
        /// <summary>
        /// Inverse of AndroidTimeZoneDictionary, from Windows zone name back to an IANA-style ID,
        /// used by OutlookCalendar2CalendarRecord through OutlookTimeZone2AndroidTimeZone. Reading
        /// it forces AndroidTimeZoneDictionary to be built first.
        /// </summary>
        public static Dictionary<string, string> OutlookTimeZoneDictionary
        {
            set { _outlookTimeZoneDictionary = value; }
            get
            {
                if (_outlookTimeZoneDictionary == null)
                {
                    try
                    {
                        Log.WriteLog("OutlookCalendarConverter", Level.Debug, "init _outlookTimeZoneDictionary Start");
                        _outlookTimeZoneDictionary = new Dictionary<string, string>();
                        // init 
                        foreach (KeyValuePair<string, string> pair in AndroidTimeZoneDictionary)
                        {
                            // Uses indexer assignment rather than Add, so two IDs that share a
                            // Windows name do not throw. Whichever key is enumerated later
                            // overwrites the earlier one.
                            _outlookTimeZoneDictionary[pair.Value] = pair.Key;
                        }
                        Log.WriteLog("OutlookCalendarConverter", Level.Debug, "init _outlookTimeZoneDictionary Complete, Count:" + _outlookTimeZoneDictionary.Count);
                    }
                    catch (System.Exception ex)
                    {
                        Log.WriteLog("OutlookCalendarConverter", Level.Debug, "init _outlookTimeZoneDictionary Fail, Count:" + _outlookTimeZoneDictionary.Count
                            + " Exception:" + ex.ToString());
                    }
                }
                return _outlookTimeZoneDictionary;
            }
        }
        /// <summary>
        /// Versions are compared with &gt;= throughout, so declaration order matters. Unknown and
        /// Outlook2003 both take the local-time branches, while Outlook2007 and Outlook2010 use
        /// StartUTC/EndUTC and time-zone objects. Only Outlook2010 gets the yearly Interval rewrite
        /// in CalendarRecord2OutlookCalendar.
        /// </summary>
        public enum OutlookVersion
        {
            Unknown,
            Outlook2003,
            Outlook2007,
            Outlook2010            
        }
       
        /// <summary>
        /// Copies an Outlook item into the caller's CalendarRecord and always returns true; any
        /// failure in the COM calls comes out as an exception. With bIsHandleRecurrenceException
        /// set, the item is treated as a single modified occurrence. Its recurrence fields are
        /// reset to the non-recurring sentinels and no exceptions are read.
        /// TranslateOutlookException2CalendarRecordException calls it this way for each modified
        /// occurrence.
        /// </summary>
        public static bool OutlookCalendar2CalendarRecord(OutlookVersion version, AppointmentItem oCalendar, ref CalendarRecord aCalendar, bool bIsHandleRecurrenceException)
        {
            // Marks where the record came from. IsDirty checks FromApp on the updated record to
            // decide whether Class is compared at all.
            aCalendar.FromApp = CalendarRecord.FromApplication.Outlook;
            // For an occurrence on 2007 or later, both ends come straight from the UTC properties.
            // On 2003 an occurrence still goes through the else branch, which converts Start and
            // End from local time.
            if (bIsHandleRecurrenceException && version >= OutlookVersion.Outlook2007)
            {
                /*	For the non-occurrence items and common event, using ComText.TranslateDateTimeFromOutlookToCalendarRecord to convert
                        can have the correct local time, but for the occurrence item (exception event), your start/end time would be
                         translated by the default logic. */
                aCalendar.StartTimeUTC = oCalendar.StartUTC;
                aCalendar.EndTimeUTC = oCalendar.EndUTC;
            }
            else
            {
                if (version >= OutlookVersion.Outlook2007)
                {
                    aCalendar.StartTimeUTC = oCalendar.StartUTC;
                }
                else
                {
                    // Before 2007 there is no StartUTC, so Start is taken as machine-local time
                    // and converted. A 09:00 start on a UTC+8 machine becomes 01:00 UTC.
                    aCalendar.StartTimeUTC = oCalendar.Start.ToUniversalTime();
                }
                if (version >= OutlookVersion.Outlook2007)
                {
                    aCalendar.EndTimeUTC = oCalendar.EndUTC;
                }
                else
                {
                    aCalendar.EndTimeUTC = oCalendar.End.ToUniversalTime();
                }
            }            
            aCalendar.CreatedTimeUTC = oCalendar.CreationTime;            
            aCalendar.LastModifiedTimeUTC = oCalendar.LastModificationTime;            
            aCalendar.Summary = oCalendar.Subject;
            Log.WriteLog("OutlookCalendarConverter", Level.Debug, MethodInfo.GetCurrentMethod().Name
              + ", Summary:" + aCalendar.Summary);
            aCalendar.Description = oCalendar.Body;

            if (version >= OutlookVersion.Outlook2007)
            {
                // Prefers GlobalAppointmentID and falls back to EntryID when it is null or empty,
                // so UID always holds one of the two.
                aCalendar.UID = string.IsNullOrEmpty(oCalendar.GlobalAppointmentID) ? oCalendar.EntryID : oCalendar.GlobalAppointmentID;         
            }
            else
            {
                aCalendar.UID = oCalendar.EntryID;                                      
            }
            // Categories is Outlook's delimited string, copied whole. IsDirty compares it only
            // when both records have a non-empty value.
            aCalendar.Categories = oCalendar.Categories;
            // olNormal and any unlisted sensitivity both become PUBLIC, so only the three Class
            // strings below are ever produced here. CalendarRecord2OutlookCalendar maps them back
            // case-insensitively.
            if (oCalendar.Sensitivity == OlSensitivity.olNormal)
            {
                aCalendar.Class = "PUBLIC";
            }
            else if (oCalendar.Sensitivity == OlSensitivity.olPrivate)
            {
                aCalendar.Class = "PRIVATE";
            }
            else if (oCalendar.Sensitivity == OlSensitivity.olConfidential)
            {
                aCalendar.Class = "CONFIDENTIAL";
            }
            else
            {
                aCalendar.Class = "PUBLIC";
            }
            aCalendar.Location = oCalendar.Location;
            if (oCalendar.Importance == OlImportance.olImportanceHigh)
            {
                // Importance becomes a priority of 1, 5 or 9. CalendarRecord2OutlookCalendar maps back by
                // splitting at 5, so this survives a round trip.
                aCalendar.Priority = 1;
            }
            else if (oCalendar.Importance == OlImportance.olImportanceLow)
            {
                aCalendar.Priority = 9;
            }
            else
            {
                aCalendar.Priority = 5;
            }
            // Sequence and Transp are fixed values; nothing read from the Outlook item changes
            // them.
            aCalendar.Sequence = 0;
            aCalendar.Transp = "OPAQUE";
            // AllDayEvent is copied only when Outlook flags the item as all-day and its Duration
            // is a whole number of days. For example, 2880 minutes passes and 1500 does not. When
            // the test fails the field keeps whatever value the record already had; it is not
            // cleared to false.
            if (oCalendar.AllDayEvent && (oCalendar.Duration % (24 * 60)) == 0)
            {
                aCalendar.AllDayEvent = oCalendar.AllDayEvent;
            }

            Log.WriteLog("OutlookCalendarConverter", Level.Debug, MethodInfo.GetCurrentMethod().Name
                + ", oCalendar.AllDayEvent:" + oCalendar.AllDayEvent);
            Log.WriteLog("OutlookCalendarConverter", Level.Debug, MethodInfo.GetCurrentMethod().Name
                + ", aCalendar.AllDayEvent:" + aCalendar.AllDayEvent);
            // Duration is in minutes and is copied as is. CalendarRecord2OutlookCalendar writes it
            // back only when it is positive.
            aCalendar.Duration = oCalendar.Duration;
            Log.WriteLog("OutlookCalendarConverter", Level.Debug, MethodInfo.GetCurrentMethod().Name
              + ", Duration:" + aCalendar.Duration);
            // Recurrence is read only in master mode. An item passed with
            // bIsHandleRecurrenceException true falls to the else branch whatever IsRecurring
            // reports.
            if (bIsHandleRecurrenceException == false && oCalendar.IsRecurring) // Exception: false;
            {
                aCalendar.IsRecurring = true;
                /* PatternStartDate */
                if (version >= OutlookVersion.Outlook2007)
                {
                    // PatternStartDate is the master's full start instant, time of day included.
                    // Its local time of day is reused below to build the end date.
                    aCalendar.PatternStartDate = oCalendar.StartUTC;
                }
                else
                {
                    aCalendar.PatternStartDate = oCalendar.Start.ToUniversalTime();
                }
                /* PatternEndDate */
                if (!oCalendar.GetRecurrencePattern().NoEndDate)
                {
                    // User set PatternEndDate by time, and PatternStartDate and PatternEndDate will be 23:00//
                    // use LocalTime to calculate, and then change to UTC time
                    DateTime d = oCalendar.GetRecurrencePattern().PatternEndDate;
                    // Example: for a series starting at 09:30 local, the end becomes the pattern's
                    // last day at 09:30 local, then converted to UTC. When NoEndDate is true,
                    // neither PatternEndDate nor Occurrences is assigned, so both keep the values
                    // the record came in with.
                    DateTime ds = aCalendar.PatternStartDate.ToLocalTime();
                    // A MinValue end date is read as a series that ends after a count, so
                    // Occurrences is copied instead of an end date.
                    if (d != DateTime.MinValue)
                    {
                        aCalendar.PatternEndDate =
                            new DateTime(d.Year, d.Month, d.Day, ds.Hour, ds.Minute, ds.Second, DateTimeKind.Local)
                            .ToUniversalTime();
                    }
                    else
                    {
                        // PatternEndDate == DateTime.MinValue means RecurrenceEnum.specifyEventCount
                        aCalendar.Occurrences = oCalendar.GetRecurrencePattern().Occurrences;
                    }
                }                                
                // These pattern fields are copied raw for every recurrence type, including fields
                // that type does not use. DayOfWeekMask is the OlDaysOfWeek flag value cast to
                // int, with Sunday 0x01 up to Saturday 0x40. CalendarRecord2OutlookCalendar
                // decodes the same layout.
                aCalendar.MonthOfYear = oCalendar.GetRecurrencePattern().MonthOfYear;
                aCalendar.DayOfMonth = oCalendar.GetRecurrencePattern().DayOfMonth;
                aCalendar.DayOfWeekMask = (int)oCalendar.GetRecurrencePattern().DayOfWeekMask;
                aCalendar.Instance = oCalendar.GetRecurrencePattern().Instance;

                OlRecurrenceType outlookRecurrenceType = oCalendar.GetRecurrencePattern().RecurrenceType;
                // Any type other than the five tested, olRecursYearNth included, ends up as
                // "YEARNTH". CalendarRecord2OutlookCalendar likewise sends any unmatched string to
                // olRecursYearNth.
                if (outlookRecurrenceType == OlRecurrenceType.olRecursDaily)
                {
                    aCalendar.RecurrenceType = "DAILY";
                }
                else if (outlookRecurrenceType == OlRecurrenceType.olRecursWeekly)
                {
                    aCalendar.RecurrenceType = "WEEKLY";
                }
                else if (outlookRecurrenceType == OlRecurrenceType.olRecursMonthly)
                {
                    aCalendar.RecurrenceType = "MONTHLY";
                }
                else if (outlookRecurrenceType == OlRecurrenceType.olRecursYearly)
                {
                    aCalendar.RecurrenceType = "YEARLY";
                }
                else if (outlookRecurrenceType == OlRecurrenceType.olRecursMonthNth)
                {
                    aCalendar.RecurrenceType = "MONTHNTH";
                }
                else
                {
                    aCalendar.RecurrenceType = "YEARNTH";
                }     

                /* because outlook2010 bug; interval value for outlook2010 yearly is divided by 12; 
                */
                if (outlookRecurrenceType == OlRecurrenceType.olRecursYearly ||
                    outlookRecurrenceType == OlRecurrenceType.olRecursYearNth)
                {
                    // For yearly types, Outlook reports the interval in months. For example, 24 is
                    // stored as 2 (years). CalendarRecord2OutlookCalendar multiplies by 12 again when
                    // writing back.
                    aCalendar.Interval = oCalendar.GetRecurrencePattern().Interval / 12;
                }
                else
                {
                    // Daily, weekly and monthly intervals pass through unchanged. In the yearly
                    // branch above the division is integer, so a month count that is not a
                    // multiple of 12 loses its remainder: 18 becomes 1.
                    aCalendar.Interval = oCalendar.GetRecurrencePattern().Interval;
                }

                //# Translate occurrence exceptions to exceptions in CalendarRecord
                List<CalendarRecord.RecurrenceException> lstExceptions = new List<CalendarRecord.RecurrenceException>();
                // The list is filled in place and then replaces RecurrenceExceptions. A recurring
                // master with no Outlook exceptions therefore ends with an empty list, never a
                // leftover one.
                TranslateOutlookException2CalendarRecordException(version, oCalendar.GetRecurrencePattern().Exceptions, ref oCalendar, ref lstExceptions);
                aCalendar.RecurrenceExceptions = lstExceptions;
            }
            else
            {
                // Non-recurring items and occurrences get sentinels: MinValue dates, -1 for the
                // numeric fields, 0 for the mask and an empty type. CalendarRecord2OutlookCalendar
                // treats values not above zero as unset. RecurrenceExceptions is not touched in
                // this branch.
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
            // Outlook's olTentative, and any status not listed above, become "Tentative".
            if (oCalendar.BusyStatus == OlBusyStatus.olBusy)
            {
                aCalendar.MSOLBusyStatus = "Busy";
            }
            else if (oCalendar.BusyStatus == OlBusyStatus.olFree)
            {
                aCalendar.MSOLBusyStatus = "Free";
            }
            else if (oCalendar.BusyStatus == OlBusyStatus.olOutOfOffice)
            {
                aCalendar.MSOLBusyStatus = "OutOfOffice";
            }
            else
            {
                aCalendar.MSOLBusyStatus = "Tentative";
            }
            // MSOLImportance repeats, as text, the importance already carried in Priority.
            // CalendarRecord2OutlookCalendar applies it after Priority, so when both are set this
            // one decides.
            if (oCalendar.Importance == OlImportance.olImportanceHigh)
            {
                aCalendar.MSOLImportance = "High";
            }
            else if (oCalendar.Importance == OlImportance.olImportanceLow)
            {
                aCalendar.MSOLImportance = "Low";
            }
            else
            {
                aCalendar.MSOLImportance = "Normal";
            }            
            // Zone IDs are read only from 2007 on. An Outlook zone missing from the map leaves
            // StartTimeZone as it was and is only logged, so a record can carry UTC times with no
            // zone name.
            if (version >= OutlookVersion.Outlook2007)
            {              
                string sAndroidTimeZoneID = OutlookTimeZone2AndroidTimeZone(oCalendar.StartTimeZone.ID);
                if (!string.IsNullOrEmpty(sAndroidTimeZoneID))
                {
                    aCalendar.StartTimeZone = sAndroidTimeZoneID;
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Assigned StartTimeZone :"
                        + sAndroidTimeZoneID);
                }
                else
                {
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Unsupport StartTimeZone :"
                        + oCalendar.StartTimeZone.ID);
                }
            }
            // The same lookup for the end zone. Start and end may map to different zones or one
            // may fail alone.
            if (version >= OutlookVersion.Outlook2007)
            {
                string sAndroidTimeZoneID = OutlookTimeZone2AndroidTimeZone(oCalendar.EndTimeZone.ID);
                if (!string.IsNullOrEmpty(sAndroidTimeZoneID))
                {
                    aCalendar.EndTimeZone = sAndroidTimeZoneID;
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Assigned EndTimeZone :"
                        + sAndroidTimeZoneID);
                }
                else
                {
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Unsupport EndTimeZone :"
                        + oCalendar.EndTimeZone.ID);
                }
            }
           
            // -1 marks no reminder. A reminder set 0 minutes before start is stored as 0, and
            // CalendarRecord2OutlookCalendar ignores that value when writing back.
            if (oCalendar.ReminderSet)
            {
                aCalendar.ReminderSet = true;
                aCalendar.ReminderMinutesBeforeSet = oCalendar.ReminderMinutesBeforeStart;
            }
            else
            {
                aCalendar.ReminderSet = false;
                aCalendar.ReminderMinutesBeforeSet = -1;
            }
            return true;
        }

        /// <summary>
        /// Writes a CalendarRecord into an existing Outlook item passed by ref, always returns
        /// true, and does not call Save. In master mode the recurrence pattern is cleared first and
        /// rebuilt from the record. In occurrence mode (bIsHandleRecurrenceException true),
        /// recurrence, Categories and Sensitivity are left alone. Class, RecurrenceType,
        /// MSOLBusyStatus and MSOLImportance are compared with Equals called on them, so the record
        /// must hold non-null strings for those the path reaches.
        /// </summary>
        public static bool CalendarRecord2OutlookCalendar(Microsoft.Office.Interop.Outlook.Application outlookApp, 
            OutlookVersion version, CalendarRecord aCalendar, ref AppointmentItem oCalendar, bool bIsHandleRecurrenceException)
        {
            
            if (bIsHandleRecurrenceException == false) // If it is not an exception
            {
                #region clear recurrence pattern
                // Clearing first means a record with IsRecurring false turns a recurring Outlook
                // item into a single appointment, because the pattern is rebuilt below only for
                // recurring records.
                oCalendar.ClearRecurrencePattern();
                #endregion
            }

            /* Do the time zone assignment first. */
            // UTC time is immutable once time zone is assigned.            
            if (version >= OutlookVersion.Outlook2007 && !string.IsNullOrEmpty(aCalendar.StartTimeZone))
            {
                // An unmapped IANA ID gives an empty string. That skips the TimeZones lookup,
                // leaves the item's zone unchanged and logs the ID.
                string sOutlookStartTimeZoneID = AndroidTimeZone2OutlookTimeZone(aCalendar.StartTimeZone);
                Microsoft.Office.Interop.Outlook.TimeZone tzStart = string.IsNullOrEmpty(sOutlookStartTimeZoneID)
                    ? null : outlookApp.TimeZones[sOutlookStartTimeZoneID];
                if (tzStart != null)
                {
                    oCalendar.StartTimeZone = tzStart;
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Assigned StartTimeZone :"
                        + tzStart.ID);
                }
                else
                {
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Unsupport StartTimeZone :"
                        + aCalendar.StartTimeZone);
                }
            }
            // The end zone is handled the same way, independently of the start zone.
            if (version >= OutlookVersion.Outlook2007 && !string.IsNullOrEmpty(aCalendar.EndTimeZone))
            {
                string sOutlookEndTimeZoneID = AndroidTimeZone2OutlookTimeZone(aCalendar.EndTimeZone);
                Microsoft.Office.Interop.Outlook.TimeZone tzEnd = string.IsNullOrEmpty(sOutlookEndTimeZoneID)
                    ? null : outlookApp.TimeZones[sOutlookEndTimeZoneID];
                if (tzEnd != null)
                {
                    oCalendar.EndTimeZone = tzEnd;
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Assigned EndTimeZone :"
                        + tzEnd.ID);
                }
                else
                {
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Unsupport EndTimeZone :"
                        + aCalendar.EndTimeZone);
                }
            }


            // Pre-2007 items get local times instead. A 01:00 UTC start on a UTC+8 machine is
            // written to Start as 09:00.
            if (version >= OutlookVersion.Outlook2007)
            {
                oCalendar.StartUTC = aCalendar.StartTimeUTC;
            }
            else
            {
                oCalendar.Start = aCalendar.StartTimeUTC.ToLocalTime();
            }
            if (version >= OutlookVersion.Outlook2007)
            {
                oCalendar.EndUTC = aCalendar.EndTimeUTC;
            }
            else
            {
                oCalendar.End = aCalendar.EndTimeUTC.ToLocalTime();
            }                        
            oCalendar.Subject = aCalendar.Summary;
            oCalendar.Body = aCalendar.Description;
            // Categories and Sensitivity are written only in master mode; an occurrence write
            // leaves them as Outlook has them.
            if (bIsHandleRecurrenceException == false) // Not exception
            {
                oCalendar.Categories = aCalendar.Categories;
            }                 
            if (bIsHandleRecurrenceException == false) // Not exception
            {
                // Class is compared case-insensitively. A value outside the three known names
                // leaves Sensitivity unchanged rather than resetting it.
                if (aCalendar.Class.Equals("PRIVATE", StringComparison.OrdinalIgnoreCase))
                {
                    oCalendar.Sensitivity = OlSensitivity.olPrivate;
                }
                else if (aCalendar.Class.Equals("CONFIDENTIAL", StringComparison.OrdinalIgnoreCase))
                {
                    oCalendar.Sensitivity = OlSensitivity.olConfidential;
                }
                else if (aCalendar.Class.Equals("PUBLIC", StringComparison.OrdinalIgnoreCase))
                {
                    oCalendar.Sensitivity = OlSensitivity.olNormal;
                }
            }            
            oCalendar.Location = aCalendar.Location;
            // -1 means no priority. Values below 5 give High and values above 5 give Low: 3 gives
            // High, 7 gives Low, and 5 gives Normal. A recognised MSOLImportance further down
            // overrides this.
            if (aCalendar.Priority != -1)
            {
                if (aCalendar.Priority < 5)
                {
                    oCalendar.Importance = OlImportance.olImportanceHigh;
                }
                else if (aCalendar.Priority > 5)
                {
                    oCalendar.Importance = OlImportance.olImportanceLow;
                }
                else
                {
                    oCalendar.Importance = OlImportance.olImportanceNormal;
                }
            }            
            // AllDayEvent is always written, and it is written before Duration.
            oCalendar.AllDayEvent = aCalendar.AllDayEvent;

            // A zero or negative Duration is skipped, leaving Outlook's current Duration in place.
            if (aCalendar.Duration > 0)
            {
                oCalendar.Duration = aCalendar.Duration;
            }   
 
            // The pattern is rebuilt only for a recurring master. Because it was cleared at the
            // top, any field not set below is whatever GetRecurrencePattern gives a freshly
            // cleared item.
            if (bIsHandleRecurrenceException == false && aCalendar.IsRecurring) // Exception: false
            {                             
                /* Need to handle overlay fields */
                RecurrencePattern rcp = oCalendar.GetRecurrencePattern();

                // String matches here are ordinal and case-sensitive. A DAILY record with any
                // weekday bits is written as weekly so the days are kept. For example, mask 0x3E,
                // Monday to Friday, on a DAILY record becomes a weekly pattern on those five days.
                if (aCalendar.RecurrenceType.Equals("DAILY"))
                {
                    if (aCalendar.DayOfWeekMask > 0)
                    {
                        rcp.RecurrenceType = OlRecurrenceType.olRecursWeekly;
                    }
                    else
                    {
                        rcp.RecurrenceType = OlRecurrenceType.olRecursDaily;
                    }
                }
                else if (aCalendar.RecurrenceType.Equals("WEEKLY"))
                {
                    rcp.RecurrenceType = OlRecurrenceType.olRecursWeekly;
                }
                else if (aCalendar.RecurrenceType.Equals("MONTHLY"))
                {
                    rcp.RecurrenceType = OlRecurrenceType.olRecursMonthly;
                }
                else if (aCalendar.RecurrenceType.Equals("YEARLY"))
                {                    
                    rcp.RecurrenceType = OlRecurrenceType.olRecursYearly;  
                }
                else if (aCalendar.RecurrenceType.Equals("MONTHNTH"))
                {
                    rcp.RecurrenceType = OlRecurrenceType.olRecursMonthNth;
                }
                else
                {
                    rcp.RecurrenceType = OlRecurrenceType.olRecursYearNth;
                }
                // MonthOfYear and DayOfMonth are written only when the pattern still holds 0 and
                // the record has a positive value. The -1 sentinel is therefore never written.
                if (rcp.MonthOfYear == 0 && aCalendar.MonthOfYear > 0)
                {
                    rcp.MonthOfYear = aCalendar.MonthOfYear;
                }
                if (rcp.DayOfMonth == 0 && aCalendar.DayOfMonth > 0)
                {
                    rcp.DayOfMonth = aCalendar.DayOfMonth;
                }
                // The weekday mask is applied only to weekly and nth-weekday patterns, with each
                // record bit mapped to its named flag. For example, 0x22 sets Monday (0x02) and
                // Friday (0x20). A mask with none of the seven bits leaves Outlook's mask in
                // place.
                if (rcp.RecurrenceType == OlRecurrenceType.olRecursWeekly ||
                    rcp.RecurrenceType == OlRecurrenceType.olRecursMonthNth ||
                    rcp.RecurrenceType == OlRecurrenceType.olRecursYearNth)
                {
                    OlDaysOfWeek dayOfWeekMask  = (OlDaysOfWeek)0;                    
                    if ((aCalendar.DayOfWeekMask & 0x01) == 0x01)
                    {
                        dayOfWeekMask |= Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olSunday;
                    }
                    if ((aCalendar.DayOfWeekMask & 0x02) == 0x02)
                    {
                        dayOfWeekMask |= Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olMonday;
                    }
                    if ((aCalendar.DayOfWeekMask & 0x04) == 0x04)
                    {
                        dayOfWeekMask |= Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olTuesday;
                    }
                    if ((aCalendar.DayOfWeekMask & 0x08) == 0x08)
                    {
                        dayOfWeekMask |= Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olWednesday;
                    }
                    if ((aCalendar.DayOfWeekMask & 0x10) == 0x10)
                    {
                        dayOfWeekMask |= Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olThursday;
                    }
                    if ((aCalendar.DayOfWeekMask & 0x20) == 0x20)
                    {
                        dayOfWeekMask |= Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olFriday;
                    }
                    if ((aCalendar.DayOfWeekMask & 0x40) == 0x40)
                    {
                        dayOfWeekMask |= Microsoft.Office.Interop.Outlook.OlDaysOfWeek.olSaturday;
                    }
                    if (dayOfWeekMask > 0)
                    {
                        rcp.DayOfWeekMask = dayOfWeekMask;
                    }
                }
                // Only a positive Instance is written; 0 or -1 leaves Outlook's value.
                if (aCalendar.Instance > 0)
                {
                    rcp.Instance = aCalendar.Instance;
                }
                // Interval is set only when positive. For Outlook 2010 yearly types, a value not
                // divisible by 12 is taken as years and scaled to months, so 2 is written as 24. A
                // value such as 24 is written as is.
                if (aCalendar.Interval > 0)
                {
                    /* Issue:
                     * interval value for outlook2010 yearly is divided by 12; e.g. every 2 years, the value is 24.
                     * but outlook2010 set the every 2 years correctly. Just drop the 2nd is invalid, and occur error.
                     * We just need to change the value to meet the hidden rule as belows:
                     */
                    if (version == OutlookVersion.Outlook2010 &&
                        (rcp.RecurrenceType == OlRecurrenceType.olRecursYearly ||
                         rcp.RecurrenceType == OlRecurrenceType.olRecursYearNth) &&
                        aCalendar.Interval % 12 != 0)
                    {
                        rcp.Interval = aCalendar.Interval * 12;
                    }
                    else
                    {
                        // Other versions and types try the value directly. If Outlook rejects it,
                        // a second try multiplies by 12, so a yearly 2 becomes 24. If that also
                        // throws, the interval Outlook already holds is kept and logged.
                        try
                        {
                            rcp.Interval = aCalendar.Interval;
                        }
                        catch (System.Exception exp)
                        {
                            Log.WriteLog("OutlookCalendarConverter", Level.Warning,
                                MethodInfo.GetCurrentMethod().Name + ", failed to set Interval: "
                                + aCalendar.Interval + ", exception: " + exp.Message);
                            // Can't change to 100 years for yearly recurrence.
                            try
                            {
                                rcp.Interval = aCalendar.Interval * 12;
                                Log.WriteLog("OutlookCalendarConverter", Level.Warning,
                                    MethodInfo.GetCurrentMethod().Name + ", set Interval to " + aCalendar.Interval + " * 12");
                            }
                            catch (System.Exception e)
                            {
                                Log.WriteLog("OutlookCalendarConverter", Level.Warning,
                                    MethodInfo.GetCurrentMethod().Name + ", failed to set Interval to aCalendar.Interval*12: "
                                    + (aCalendar.Interval*12) + ", exception: " + e.Message);
                                // discard it.                                        
                                Log.WriteLog("OutlookCalendarConverter", Level.Warning,
                                    MethodInfo.GetCurrentMethod().Name + ", Interval is set to " + rcp.Interval + " by Outlook");
                            }
                        }
                    }
                }
                // A positive count takes priority over any end date, which is then not written.
                if (aCalendar.Occurrences > 0)
                {
                    rcp.Occurrences = aCalendar.Occurrences;
                }
                // With no count, the end date decides. Its time of day is dropped because
                // OutlookCalendar2CalendarRecord adds the start's time of day back when reading
                // the series.
                if (aCalendar.Occurrences <= 0)
                {
                    // MinValue and MaxValue both mean "no end" here. Any other PatternEndDate is
                    // written as the series' last local date.
                    if (aCalendar.PatternEndDate == DateTime.MinValue
                                || aCalendar.PatternEndDate == DateTime.MaxValue)
                    {
                        rcp.NoEndDate = true;
                    }
                    else
                    {
                        // ToLocalTime comes before Date, so the local calendar day is used. A UTC
                        // end at 23:00 on a UTC+8 machine falls on the following local day.
                        rcp.PatternEndDate = aCalendar.PatternEndDate.ToLocalTime().Date;
                    }
                }                
            }
            // An ordinal, case-sensitive match on the exact strings OutlookCalendar2CalendarRecord
            // writes. Any other text leaves BusyStatus unchanged.
            if (aCalendar.MSOLBusyStatus.Equals("Busy"))
            {
                oCalendar.BusyStatus = OlBusyStatus.olBusy;
            }
            else if (aCalendar.MSOLBusyStatus.Equals("Free"))
            {
                oCalendar.BusyStatus = OlBusyStatus.olFree;
            }
            else if (aCalendar.MSOLBusyStatus.Equals("OutOfOffice"))
            {
                oCalendar.BusyStatus = OlBusyStatus.olOutOfOffice;
            }
            else if (aCalendar.MSOLBusyStatus.Equals("Tentative"))
            {
                oCalendar.BusyStatus = OlBusyStatus.olTentative;
            }

            // Applied after Priority, so a recognised MSOLImportance replaces the importance
            // Priority chose, and an unrecognised one keeps it.
            if (aCalendar.MSOLImportance.Equals("High"))
            {
                oCalendar.Importance = OlImportance.olImportanceHigh;
            }
            else if (aCalendar.MSOLImportance.Equals("Low"))
            {
                oCalendar.Importance = OlImportance.olImportanceLow;
            }
            else if (aCalendar.MSOLImportance.Equals("Normal"))
            {
                oCalendar.Importance = OlImportance.olImportanceNormal;
            }

            // When ReminderSet is true but the minutes are 0 or -1, only the flag is set and
            // Outlook's existing lead time stays.
            if (aCalendar.ReminderSet)
            {
                oCalendar.ReminderSet = true;
                if (aCalendar.ReminderMinutesBeforeSet > 0)
                {
                    oCalendar.ReminderMinutesBeforeStart = aCalendar.ReminderMinutesBeforeSet;
                }
            }
            else
            {
                oCalendar.ReminderSet = false;
            }
            return true;
        }

        /// <summary>
        /// Apply the ExceptionCalendarRecord to the Outlook's occurrence event.
        /// </summary>
        /// <param name="outlookApp"></param>
        /// <param name="version"></param>
        /// <param name="aCalendar"></param>
        /// <param name="oCalendar"></param>
        public static void CalendarRecordException2OutlookCalendarException(Microsoft.Office.Interop.Outlook.Application outlookApp,
            OutlookVersion version, CalendarRecord aCalendar, AppointmentItem oCalendar)
        {
            // Each exception is found in this pattern by its original time and then deleted or
            // overwritten in place; no occurrence is created. The record's list can shrink during
            // the loop. Walking it from the end means removing the current item never shifts an
            // index not yet visited.
            RecurrencePattern outlookRP = oCalendar.GetRecurrencePattern();

            int nLenException = aCalendar.RecurrenceExceptions.Count;
            if (nLenException > 0)
            {
                // Start from the end to the front
                for (int i = nLenException - 1; i > -1; i--)
                {
                    // Each entry is either a deletion or carries an ExceptionCalendarRecord with
                    // the occurrence's new fields.
                    CalendarRecord.RecurrenceException exceptionEvent = aCalendar.RecurrenceExceptions[i];

                    DateTime dtOriginalTime;
                    /* When time value of the PIM's local time and Outlook's local time had the different value of the 1st exception, 
                     * the modified outlook master event wouldn't sync to the device. */
                    if (oCalendar.AllDayEvent)
                    {
                        // All-day occurrences are looked up by bare date, the same form
                        // TranslateOutlookException2CalendarRecordException stores them in. Timed
                        // ones turn the stored UTC instant into the local instant passed to
                        // GetOccurrence.
                        dtOriginalTime = exceptionEvent.OriginalDateTime.Date;
                    }
                    else
                    {
                        dtOriginalTime = exceptionEvent.OriginalDateTime.ToLocalTime();
                    }

                    AppointmentItem oOccurrenceCalendar = null;
                    try
                    {
                        // Make sure the occurrence exists until it can be got
                        //   by RecurrencePattern::GetOccurrence without exception.
                        oOccurrenceCalendar = outlookRP.GetOccurrence(dtOriginalTime);
                    }
                    catch (System.Exception)
                    {
                        if (exceptionEvent.Deleted)
                        {
                            // means deleted, but occurrence doesn't exist...
                            Log.WriteLog("OutlookCalendarConverter", Level.Warning,
                                MethodInfo.GetCurrentMethod().Name + ", Cannot find the Occurrence: " + dtOriginalTime.ToString()
                                + " to delete. Assume that it has been deleted; skip it.");
                            continue;
                            /* Not Dead End; Otherwise, some configuration combination could cause the data base between them will be mismatched. */
                        }

                        /* If the occurrence is an NON-exist event, then it should be deleted from master event. */
                        aCalendar.RecurrenceExceptions.Remove(exceptionEvent);

                        // # To get the master event of the exceptions from Outlook, and this message could be 
                        //   3-way, so need to force Android sync to its PIM.
                        aCalendar.ForceSyncBack = true;
                        // A modified exception whose occurrence is missing is dropped from the
                        // record and ForceSyncBack is set, so the other side receives the trimmed
                        // record. This removal is why the loop runs backwards.
                        continue;
                    }

                    if (exceptionEvent.Deleted)
                    {
                        // Deleting the fetched occurrence removes that single occurrence from the
                        // series.
                        oOccurrenceCalendar.Delete();
                    }
                    else
                    {
                        // Modify the occurrence event 
                        // Convert all fields of the exception time to the Outlook's occurrence as if the master event.                       
                        if (OutlookCalendarConverter.CalendarRecord2OutlookCalendar(outlookApp, version, exceptionEvent.ExceptionCalendarRecord, ref oOccurrenceCalendar, true))
                        {
                            // The occurrence is written in occurrence mode, which skips
                            // recurrence, Categories and Sensitivity, and each occurrence is saved
                            // on its own.
                            oOccurrenceCalendar.Save();
                        }
                        else
                        {
                            Log.WriteLog("OutlookCalendarConverter", Level.Debug,
                                MethodInfo.GetCurrentMethod().Name + ", Failed to convert Alririo2Outlook, exception original date:" + dtOriginalTime);
                        }
                    }
                }
            }
        }





        /// <summary>
        /// Translate outlk's exceptions to Alririo's exceptions which are all UTCs, and started in translation process,
        ///   It should modify the original date to consider the cross TZS (i.e the start of occurrence maybe crossed 
        ///   to the next/before day from the original date). Although, the un-complete startTimeUTC and Duration's
        ///   value might affect the AppointmentItem which TZS is not same with base event's TZS, 
        ///   the un-correct translation wouldn't except to try to change the time value of base event.
        /// 
        /// Note that this method doesn't include handing Recurrence Pattern.
        /// </summary>
        /// <param name="exs"></param>
        /// <param name="lstExceptions"></param>
        /// <returns>NOT Modify the base time base event;</returns>
        public static bool TranslateOutlookException2CalendarRecordException(
            OutlookVersion version, Microsoft.Office.Interop.Outlook.Exceptions exs, ref AppointmentItem oCalendar, ref List<CalendarRecord.RecurrenceException> lstCalendarRecordExceptions)
        {
            // Set when any modified exception's original time of day, in UTC, differs from the
            // master's UTC start. Deleted and all-day exceptions never set it.
            bool bIsBaseTimeOccurred = false;
            // Every Outlook exception, deleted or modified, adds one entry to the caller's list.
            // Entries already in the list are kept, not cleared.
            foreach (Microsoft.Office.Interop.Outlook.Exception e in exs)
            {
                CalendarRecord.RecurrenceException alririoException = new CalendarRecord.RecurrenceException();

                if (e.Deleted)
                {
                    alririoException.Deleted = true;
                    if (oCalendar.AllDayEvent)
                    {
                        // For all-day series, only the date is kept, with no UTC conversion.
                        // CalendarRecordException2OutlookCalendarException looks these up by date in the
                        // same way.
                        alririoException.OriginalDateTime = e.OriginalDate.Date;
                    }
                    else
                    {
                        // A deleted occurrence is rebuilt from its original day plus the master's
                        // local start time. Example: a series starting 09:00 local on a UTC+2
                        // machine records the deleted occurrence as 07:00 UTC on its original day.
                        // The new DateTime has Unspecified kind, which ToUniversalTime treats as
                        // local.
                        DateTime baseTime = DateTime.MinValue;
                        if (version >= OutlookVersion.Outlook2007)
                        {
                            baseTime = oCalendar.StartUTC.ToLocalTime();
                        }
                        else
                        {
                            baseTime = oCalendar.Start;
                        }
                        DateTime originalDateTime = new DateTime(e.OriginalDate.Year, e.OriginalDate.Month, e.OriginalDate.Day,
                            baseTime.Hour, baseTime.Minute, baseTime.Second);
                        alririoException.OriginalDateTime = originalDateTime.ToUniversalTime();                        
                    }
                }
                else // Modified
                {
                    alririoException.Deleted = false;
                    if (oCalendar.AllDayEvent)
                    {
                        alririoException.OriginalDateTime = e.OriginalDate.Date;
                    }
                    else
                    {
                        // A modified occurrence keeps Outlook's own original instant, converted
                        // from local to UTC, instead of being rebuilt from the master's time of
                        // day.
                        alririoException.OriginalDateTime = e.OriginalDate.ToUniversalTime();
                        DateTime baseTimeUTC = DateTime.MinValue;
                        if (version >= OutlookVersion.Outlook2007)
                        {
                            baseTimeUTC = oCalendar.StartUTC;
                        }
                        else
                        {
                            baseTimeUTC = oCalendar.Start.ToUniversalTime();
                        }
                        // Only hour, minute and second are compared, so different days never trip
                        // the flag. Example: a master at 01:00 UTC and an exception originally at
                        // 02:00 UTC set it.
                        if ((baseTimeUTC.Hour != alririoException.OriginalDateTime.Hour)
                            || (baseTimeUTC.Minute != alririoException.OriginalDateTime.Minute)
                            || (baseTimeUTC.Second != alririoException.OriginalDateTime.Second))
                        {
                            bIsBaseTimeOccurred = true;
                            Log.WriteLog("OutlookCalendarConverter", Level.Debug,
                                MethodInfo.GetCurrentMethod().Name + ", exception's time " + baseTimeUTC.ToString("hh:mm:ss") + " is not equal to the base event " 
                                + alririoException.OriginalDateTime.ToString("hh:mm:ss"));
                        }
                    }                    
                    // Each modified occurrence is read as a standalone record in occurrence mode,
                    // so its own recurrence fields hold the non-recurring sentinels.
                    CalendarRecord aExceptionCalendar = new CalendarRecord();
                    if (OutlookCalendarConverter.OutlookCalendar2CalendarRecord(version, e.AppointmentItem, ref aExceptionCalendar, true))
                    {
                        alririoException.ExceptionCalendarRecord = aExceptionCalendar;
                    }
                    else
                    {
                        Log.WriteLog("OutlookCalendarConverter", Level.Debug,
                        MethodInfo.GetCurrentMethod().Name + ", Failed to convert Outlook2Alririo, exception original date:" + e.OriginalDate);
                    }
                }
                // Every exception is added, including one whose conversion failed. In that case
                // ExceptionCalendarRecord stays null.
                lstCalendarRecordExceptions.Add(alririoException);
            }
            return bIsBaseTimeOccurred;
        }

        /// <summary>
        /// Adds to aCalendar each exception whose original time, to the minute, is not already
        /// present; existing entries win. The key ignores seconds, so 09:30:15 and 09:30:45 count
        /// as the same occurrence. Entries added earlier in the loop are seen by later checks, so
        /// duplicates within the incoming list are added once.
        /// </summary>
        public static void MergeOriginalException2CalendarRecord(ref List<CalendarRecord.RecurrenceException> lstCalendarRecordExceptions, ref CalendarRecord aCalendar)
        {
            // An empty input returns before aCalendar.RecurrenceExceptions is touched.
            if (lstCalendarRecordExceptions.Count == 0)
                return;
            foreach (CalendarRecord.RecurrenceException re in lstCalendarRecordExceptions)
            {
                if (!aCalendar.RecurrenceExceptions.Exists(compareItem => compareItem.OriginalDateTime.ToString("yyyyMMddTHHmm") == re.OriginalDateTime.ToString("yyyyMMddTHHmm")))
                {
                    aCalendar.RecurrenceExceptions.Add(re);
                }
            }
        }

        /// <summary>
        /// Returns true on the first difference found and logs which field differed. Checks run
        /// from header fields through recurrence, reminders and the event's own fields to each
        /// exception. Both records are required, and a null throws ArgumentNullException.
        /// </summary>
        public static bool IsDirty(CalendarRecord original, CalendarRecord updated)
        {
            if (original == null || updated == null)
            {
                throw new ArgumentNullException("Input original or updated is null.");
            }
            // Records that both hold only a calendar name are never reported as changed.
            if (original.OnlyCalName && updated.OnlyCalName)
            {
                return false;
            }

            // Categories are compared only when both sides have a value. A change from a value to
            // empty, or from empty to a value, is not caught here.
            if (!string.IsNullOrEmpty(original.Categories) && !string.IsNullOrEmpty(updated.Categories))
            {
                if (!original.EqualsStringValue(original.Categories, updated.Categories))
                {
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.Categories: " + original.Categories + ",updated.Categories: " + updated.Categories);
                    return true;
                }
            }

            /* Issue:
             * Can't compare the 'class' of Google Event, because its initial value is 'PUBLIC',
             * when the value is set to 'PRIVATE', the original value 'PUBLIC' is return from server;
             * but, if the value is not empty, and the user set it to 'PUBLIC' directly, the server
             * could return with the value 'DEFAULT'. */
            if (updated.FromApp != CalendarRecord.FromApplication.AlririoPIM) 
            {
                // The Class check is skipped entirely when the updated record comes from
                // AlririoPIM. Otherwise case is ignored, and an updated record from
                // FromApplication.Google reading DEFAULT against an original PUBLIC counts as
                // equal.
                if (!string.Equals(original.Class, updated.Class, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!(updated.FromApp == CalendarRecord.FromApplication.Google &&
                        original.Class == "PUBLIC" && updated.Class == "DEFAULT"))
                    {
                        Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.Class: " + original.Class + ",updated.Class: " + updated.Class);
                        return true;
                    }
                }
            }

            // A change between single and recurring is always dirty, before any pattern detail is
            // looked at.
            if (original.IsRecurring != updated.IsRecurring)
            {
                 Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.IsRecurring: " + original.IsRecurring + ",updated.IsRecurring: " + updated.IsRecurring);
                return true;
            }
            //NoEndDate == true, PatternStartDate = "2009/08/16 23:59:59", PatternEndDate = ""  
            if (original.IsRecurring && updated.IsRecurring)
            {
                if (!original.EqualsRecurrence(original, updated))
                {
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Recurrence in original is different from updated");
                    return true;
                }
                // Pattern bounds are compared by the calendar day of their stored values, so a
                // shift in time of day within the same day is ignored. Two MinValue end dates
                // match.
                if (original.PatternStartDate.Date.CompareTo(updated.PatternStartDate.Date) != 0 ||
                    original.PatternEndDate.Date.CompareTo(updated.PatternEndDate.Date) != 0)
                {
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.PatternStartDate: " + original.PatternStartDate.ToLocalTime() + ",original.PatternEndDate: " + original.PatternEndDate.ToLocalTime() + ",updated.PatternStartDate: " + updated.PatternStartDate.ToLocalTime() + ",updated.PatternEndDate: " + updated.PatternEndDate.ToLocalTime());
                    return true;
                }
            }

            // Lead times are compared only when both sides have a reminder, so the -1 stored for
            // no reminder never counts.
            if (original.ReminderSet != updated.ReminderSet)
            {
                Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.ReminderSet: " + original.ReminderSet + ",updated.ReminderSet: " + updated.ReminderSet);
                return true;
            }
            if (original.ReminderSet && updated.ReminderSet
                && original.ReminderMinutesBeforeSet != updated.ReminderMinutesBeforeSet)
            {
                Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.ReminderMinutesBeforeSet: " + original.ReminderMinutesBeforeSet + ",updated.ReminderMinutesBeforeSet: " + updated.ReminderMinutesBeforeSet);
                return true;
            }

            // Compares the master's own fields: text, priority, the all-day flag, exact start and
            // end, busy status and importance.
            if (IsOccurrenceDirty(original, updated))
            {
                return true;
            }

            /* Issue:
             * 1.To Compare occurrence: in original, iterate the exception, and find the one updated with the
                same occurrence time, and compare this exception; 
             * 2.It is also to iterate the updated exception, find the same occurrence one, and compare this exception;
             */
            if (original.RecurrenceExceptions.Count != updated.RecurrenceExceptions.Count)
            {
                Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=> original.RecurrenceExceptions.Count: " + original.RecurrenceExceptions.Count + ", updated.RecurrenceExceptions.Count: " + updated.RecurrenceExceptions.Count);
                return true;
            }
            // The counts already match, so the loop only has to look up each updated exception in
            // the original by its minute key.
            for (int i = 0; i < updated.RecurrenceExceptions.Count; i++)
            {
                // Exceptions are paired by original time to the minute, using the same key as
                // MergeOriginalException2CalendarRecord.
                int origOneIndex = original.RecurrenceExceptions.FindIndex(compareItem => compareItem.OriginalDateTime.ToString("yyyyMMddTHHmm") == updated.RecurrenceExceptions[i].OriginalDateTime.ToString("yyyyMMddTHHmm"));
                if (origOneIndex < 0) // Not found!
                {
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=> Cannot find the occurence of the exception from updated in original.");
                    return true;
                }
                // Both sides deleted is a match. Deleted on one side and modified on the other is
                // dirty either way: this branch handles updated-deleted, and the else branch
                // handles original-deleted.
                if (updated.RecurrenceExceptions[i].Deleted) //exception is deleted
                {
                    if (original.RecurrenceExceptions[origOneIndex].Deleted == false)
                    {
                        Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=> original.RecurrenceExceptions[origOneIndex].Deleted: " + original.RecurrenceExceptions[origOneIndex].Deleted + ", updated.RecurrenceExceptions[i].Deleted: " + updated.RecurrenceExceptions[i].Deleted);
                        return true;
                    }

                }
                else // exception is modified
                {
                    /* comparing occurence time has ready been done in the for condition. */
                    if (original.RecurrenceExceptions[origOneIndex].Deleted
                        || IsOccurrenceDirty(original.RecurrenceExceptions[origOneIndex].ExceptionCalendarRecord, updated.RecurrenceExceptions[i].ExceptionCalendarRecord))
                    {
                        return true;
                    }

                }

            }
            // No difference was found in the fields, pattern, reminders or exceptions.
            return false;
        }

        /// <summary>
        /// Compares the fields an occurrence can change apart from its series; used for the master
        /// and for each paired modified exception. Text goes through original's EqualsStringValue,
        /// and the other fields are compared directly.
        /// </summary>
        private static bool IsOccurrenceDirty(CalendarRecord original, CalendarRecord updated)
        {
            if (!original.EqualsStringValue(original.Summary, updated.Summary))
            {
                Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.Summary: " + original.Summary + ",updated.Summary: " + updated.Summary);
                return true;
            }
            if (!original.EqualsStringValue(original.Description, updated.Description))
            {
                Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.Description: " + original.Description + ",updated.Description: " + updated.Description);
                return true;
            }
            if (!original.EqualsStringValue(original.Location, updated.Location))
            {
                Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.Location: " + original.Location + ",updated.Location: " + updated.Location);
                return true;
            }

            // Priorities count as changed only when they fall in different bands split at 5, and 5
            // differs from anything else. For example, 1 against 3 and 7 against 9 are equal,
            // while 1 against 5, 5 against 9 and 3 against 7 are dirty. An updated -1 is never
            // compared.
            if (updated.Priority != -1 && original.Priority != updated.Priority) // idea: High; normal; low => 1, 5, 9 => 1 to 5, 5 to 9
            {
                if ((original.Priority >= 5 && updated.Priority <= 5)
                    || (original.Priority <= 5 && updated.Priority >= 5))
                {
                    Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.Priority: " + original.Priority + ",updated.Priority: " + updated.Priority);
                    return true;
                }
            }

            // Start and end are compared exactly, to the tick, as stored UTC values.
            if (original.AllDayEvent != updated.AllDayEvent
                || original.StartTimeUTC.CompareTo(updated.StartTimeUTC) != 0
                || original.EndTimeUTC.CompareTo(updated.EndTimeUTC) != 0)
            {
                Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.AllDayEvent: " + original.AllDayEvent + ",original.StartTimeUTC: " + original.StartTimeUTC.ToLocalTime() + ",original.EndTimeUTC: " + original.EndTimeUTC.ToLocalTime()
                     + ",updated.AllDayEvent: " + updated.AllDayEvent + ",updated.StartTimeUTC: " + updated.StartTimeUTC.ToLocalTime() + ",updated.EndTimeUTC: " + updated.EndTimeUTC.ToLocalTime());
                return true;
            }

            // An empty updated status is treated as no information and skipped; otherwise case is
            // ignored.
            if (!string.IsNullOrEmpty(updated.MSOLBusyStatus) && !string.Equals(original.MSOLBusyStatus, updated.MSOLBusyStatus, StringComparison.InvariantCultureIgnoreCase))
            {
                Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.MSOLBusyStatus: " + original.MSOLBusyStatus + ",updated.MSOLBusyStatus: " + updated.MSOLBusyStatus);
                return true;
            }

            // Importance text follows the same rule: skipped when the updated value is empty,
            // case-insensitive otherwise.
            if (!string.IsNullOrEmpty(updated.MSOLImportance) && !string.Equals(original.MSOLImportance, updated.MSOLImportance, StringComparison.InvariantCultureIgnoreCase))
            {
                Log.WriteLog("OutlookCalendarConverter", Level.Debug, "Not equal=>original.MSOLImportance: " + original.MSOLImportance + ",updated.MSOLImportance: " + updated.MSOLImportance);
                return true;
            }

            return false;
        }

        
        /// <summary>
        /// Returns the Windows zone name for an IANA-style ID. It returns an empty string when the
        /// ID is unknown or mapped to empty, as Asia/Oral is. Callers check the ID for null or
        /// empty first, since ContainsKey throws on a null key.
        /// </summary>
        private static string AndroidTimeZone2OutlookTimeZone(string AndroidTimeZoneID)
        {
            string OutlookTimeZoneID = "";
            if (AndroidTimeZoneDictionary.ContainsKey(AndroidTimeZoneID))
            {
                OutlookTimeZoneID = AndroidTimeZoneDictionary[AndroidTimeZoneID];
            }
            Log.WriteLog("OutlookCalendarConverter", Level.Debug, "AndroidTimeZone2OutlookTimeZone:" + AndroidTimeZoneID + " => " + OutlookTimeZoneID);
            return OutlookTimeZoneID;
        }

        /// <summary>
        /// Inverse lookup that returns empty for a Windows zone name the table lacks.
        /// OutlookCalendar2CalendarRecord then leaves the record's zone unchanged and logs it.
        /// </summary>
        private static string OutlookTimeZone2AndroidTimeZone(string OutlookTimeZoneID)
        {
            string AndroidTimeZoneID = "";
            if (OutlookTimeZoneDictionary.ContainsKey(OutlookTimeZoneID))
            {
                AndroidTimeZoneID = OutlookTimeZoneDictionary[OutlookTimeZoneID];
            }
            Log.WriteLog("OutlookCalendarConverter", Level.Debug, "OutlookTimeZone2AndroidTimeZone:" + OutlookTimeZoneID + " => " + AndroidTimeZoneID);
            return AndroidTimeZoneID;
        }
    }
}
