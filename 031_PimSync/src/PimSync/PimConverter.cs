using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Google.GData.Calendar;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Microsoft.WindowsMobile.PocketOutlook;
using EvreLin;

// CPOOMSync is internal to this library and used by the googlepimsync program.
[assembly: InternalsVisibleTo("googlepimsync")]

namespace PimSync
{
    /// <summary>
    /// Converts the phone's contacts and appointments to Google contact and event entries and back.
    /// Each direction sets every field it maps (an empty phone field clears the Google one and the
    /// other way round) and leaves the fields it does not map as they were, so an entry or item can
    /// be converted onto the one it updates. A failure leaves the message in strErrorMsg and
    /// OMAErrorCode.SYNCML_DM_FAIL in nReturnCode.
    /// </summary>
    public class PimConverter
    {
        private const string REL_HOME_PAGE = "home-page";
        private const string REL_ANNIVERSARY = "anniversary";
        private const string REL_SPOUSE = "spouse";

        /// <summary>
        /// The phone fields in the order their numbers go to Google, each with its rel.
        /// </summary>
        private static readonly string[][] PhoneFields = new string[][]
        {
            new string[] { "MobileTelephoneNumber", ContactsRelationships.IsMobile },
            new string[] { "HomeTelephoneNumber", ContactsRelationships.IsHome },
            new string[] { "Home2TelephoneNumber", ContactsRelationships.IsHome },
            new string[] { "BusinessTelephoneNumber", ContactsRelationships.IsWork },
            new string[] { "Business2TelephoneNumber", ContactsRelationships.IsWork },
            new string[] { "HomeFaxNumber", ContactsRelationships.IsHomeFax },
            new string[] { "BusinessFaxNumber", ContactsRelationships.IsWorkFax },
            new string[] { "PagerNumber", ContactsRelationships.IsPager },
        };

        private static readonly string[] EmailRels = new string[]
        {
            ContactsRelationships.IsHome, ContactsRelationships.IsWork, ContactsRelationships.IsOther
        };

        private static readonly string[] DayNames = new string[] { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        private static string Property(Contact contact, string name)
        {
            return (string)typeof(Contact).GetProperty(name).GetValue(contact, null);
        }

        private static void SetProperty(Contact contact, string name, string value)
        {
            typeof(Contact).GetProperty(name).SetValue(contact, value ?? String.Empty, null);
        }

        public static void ContactToGContactEntry(Contact contact, ref ContactEntry entry, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                if (entry == null)
                {
                    entry = new ContactEntry();
                }
                Name name = new Name();
                name.NamePrefix = contact.Title;
                name.GivenName = contact.FirstName;
                name.AdditionalName = contact.MiddleName;
                name.FamilyName = contact.LastName;
                name.NameSuffix = contact.Suffix;
                name.FullName = Join(" ", contact.Title, contact.FirstName, contact.MiddleName, contact.LastName, contact.Suffix);
                entry.Name = name;
                entry.Title.Text = String.IsNullOrEmpty(contact.FileAs) ? name.FullName : contact.FileAs;
                entry.Nickname = contact.Nickname;
                entry.Content.Content = contact.Body;

                entry.Emails.Clear();
                string[] emails = new string[] { contact.Email1Address, contact.Email2Address, contact.Email3Address };
                for (int i = 0; i < emails.Length; i++)
                {
                    if (!String.IsNullOrEmpty(emails[i]))
                    {
                        EMail email = new EMail(emails[i], EmailRels[i]);
                        email.Primary = entry.Emails.Count == 0;
                        entry.Emails.Add(email);
                    }
                }

                entry.Phonenumbers.Clear();
                foreach (string[] field in PhoneFields)
                {
                    string number = Property(contact, field[0]);
                    if (!String.IsNullOrEmpty(number))
                    {
                        PhoneNumber phone = new PhoneNumber(number);
                        phone.Rel = field[1];
                        phone.Primary = entry.Phonenumbers.Count == 0;
                        entry.Phonenumbers.Add(phone);
                    }
                }

                entry.PostalAddresses.Clear();
                AddAddress(entry, ContactsRelationships.IsHome, contact.HomeAddressStreet, contact.HomeAddressCity,
                           contact.HomeAddressState, contact.HomeAddressPostalCode, contact.HomeAddressCountry);
                AddAddress(entry, ContactsRelationships.IsWork, contact.BusinessAddressStreet, contact.BusinessAddressCity,
                           contact.BusinessAddressState, contact.BusinessAddressPostalCode, contact.BusinessAddressCountry);

                entry.Organizations.Clear();
                if (!String.IsNullOrEmpty(contact.CompanyName) || !String.IsNullOrEmpty(contact.JobTitle) || !String.IsNullOrEmpty(contact.Department))
                {
                    Organization organization = new Organization();
                    organization.Rel = ContactsRelationships.IsWork;
                    organization.Primary = true;
                    organization.Name = contact.CompanyName;
                    organization.Title = contact.JobTitle;
                    organization.Department = contact.Department;
                    entry.Organizations.Add(organization);
                }

                entry.Websites.RemoveAll(w => w.Rel == REL_HOME_PAGE);
                if (!String.IsNullOrEmpty(contact.WebPage))
                {
                    Website website = new Website();
                    website.Href = contact.WebPage;
                    website.Rel = REL_HOME_PAGE;
                    entry.Websites.Add(website);
                }

                entry.Birthday = contact.Birthday == DateTime.MinValue ? null : contact.Birthday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                entry.Events.RemoveAll(e => e.Relation == REL_ANNIVERSARY);
                if (contact.Anniversary != DateTime.MinValue)
                {
                    Event anniversary = new Event();
                    anniversary.Relation = REL_ANNIVERSARY;
                    anniversary.When = new When(contact.Anniversary.Date, contact.Anniversary.Date, true);
                    entry.Events.Add(anniversary);
                }

                entry.Relations.RemoveAll(r => r.Rel == REL_SPOUSE);
                if (!String.IsNullOrEmpty(contact.Spouse))
                {
                    Relation spouse = new Relation();
                    spouse.Rel = REL_SPOUSE;
                    spouse.Value = contact.Spouse;
                    entry.Relations.Add(spouse);
                }
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = OMAErrorCode.SYNCML_DM_FAIL;
            }
        }

        private static void AddAddress(ContactEntry entry, string rel, string street, string city, string region, string postcode, string country)
        {
            if (String.IsNullOrEmpty(Join("", street, city, region, postcode, country)))
            {
                return;
            }
            StructuredPostalAddress address = new StructuredPostalAddress();
            address.Rel = rel;
            address.Primary = entry.PostalAddresses.Count == 0;
            address.Street = street;
            address.City = city;
            address.Region = region;
            address.Postcode = postcode;
            address.Country = country;
            address.FormattedAddress = Join("\n", street, Join(" ", city, region, postcode), country);
            entry.PostalAddresses.Add(address);
        }

        public static void GContactEntryToContact(ContactEntry entry, ref Contact contact, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                if (contact == null)
                {
                    contact = new Contact();
                }
                Name name = entry.Name ?? new Name(entry.Title.Text);
                contact.Title = name.NamePrefix;
                contact.FirstName = name.GivenName;
                contact.MiddleName = name.AdditionalName;
                contact.LastName = name.FamilyName;
                contact.Suffix = name.NameSuffix;
                if (String.IsNullOrEmpty(Join("", name.GivenName, name.AdditionalName, name.FamilyName)))
                {
                    // A contact known only by a full name keeps it as its first name.
                    contact.FirstName = name.FullName;
                }
                contact.FileAs = entry.Title.Text;
                contact.Nickname = entry.Nickname;
                contact.Body = entry.Content.Content;

                contact.Email1Address = entry.Emails.Count > 0 ? entry.Emails[0].Address : null;
                contact.Email2Address = entry.Emails.Count > 1 ? entry.Emails[1].Address : null;
                contact.Email3Address = entry.Emails.Count > 2 ? entry.Emails[2].Address : null;

                foreach (string[] field in PhoneFields)
                {
                    SetProperty(contact, field[0], null);
                }
                foreach (PhoneNumber phone in entry.Phonenumbers)
                {
                    foreach (string[] field in PhoneFields)
                    {
                        if (field[1] == phone.Rel && String.IsNullOrEmpty(Property(contact, field[0])))
                        {
                            SetProperty(contact, field[0], phone.Value);
                            break;
                        }
                    }
                }

                StructuredPostalAddress home = entry.PostalAddresses.Find(a => a.Rel == ContactsRelationships.IsHome);
                StructuredPostalAddress work = entry.PostalAddresses.Find(a => a.Rel == ContactsRelationships.IsWork);
                contact.HomeAddressStreet = home == null ? null : (home.Street ?? home.FormattedAddress);
                contact.HomeAddressCity = home == null ? null : home.City;
                contact.HomeAddressState = home == null ? null : home.Region;
                contact.HomeAddressPostalCode = home == null ? null : home.Postcode;
                contact.HomeAddressCountry = home == null ? null : home.Country;
                contact.BusinessAddressStreet = work == null ? null : (work.Street ?? work.FormattedAddress);
                contact.BusinessAddressCity = work == null ? null : work.City;
                contact.BusinessAddressState = work == null ? null : work.Region;
                contact.BusinessAddressPostalCode = work == null ? null : work.Postcode;
                contact.BusinessAddressCountry = work == null ? null : work.Country;

                Organization organization = entry.Organizations.Count > 0 ? entry.Organizations[0] : null;
                contact.CompanyName = organization == null ? null : organization.Name;
                contact.JobTitle = organization == null ? null : organization.Title;
                contact.Department = organization == null ? null : organization.Department;

                Website website = entry.Websites.Find(w => w.Rel == REL_HOME_PAGE) ?? (entry.Websites.Count > 0 ? entry.Websites[0] : null);
                contact.WebPage = website == null ? null : website.Href;

                DateTime birthday;
                contact.Birthday = DateTime.TryParseExact(entry.Birthday, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday)
                    ? birthday : DateTime.MinValue;
                Event anniversary = entry.Events.Find(e => e.Relation == REL_ANNIVERSARY);
                contact.Anniversary = anniversary == null ? DateTime.MinValue : anniversary.When.StartTime.Date;
                Relation spouse = entry.Relations.Find(r => r.Rel == REL_SPOUSE);
                contact.Spouse = spouse == null ? null : spouse.Value;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = OMAErrorCode.SYNCML_DM_FAIL;
            }
        }

        public static void AppointmentToGEventEntry(Appointment appointment, ref EventEntry entry, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                if (entry == null)
                {
                    entry = new EventEntry();
                }
                entry.Title.Text = appointment.Subject;
                entry.Content.Content = appointment.Body;
                entry.Locations.Clear();
                if (!String.IsNullOrEmpty(appointment.Location))
                {
                    entry.Locations.Add(new Where(String.Empty, String.Empty, appointment.Location));
                }

                entry.Times.Clear();
                entry.Recurrence = null;
                if (appointment.IsRecurring)
                {
                    entry.Recurrence = new Recurrence(ToRecurrence(appointment));
                }
                else
                {
                    entry.Times.Add(new When(appointment.Start, appointment.End, appointment.AllDayEvent));
                }

                Reminder reminder = null;
                if (appointment.ReminderSet)
                {
                    reminder = new Reminder();
                    reminder.Minutes = appointment.ReminderMinutesBeforeStart;
                    reminder.Method = Reminder.ReminderMethod.alert;
                }
                entry.Reminder = reminder;

                entry.EventVisibility = (appointment.Sensitivity == Sensitivity.Private || appointment.Sensitivity == Sensitivity.Confidential)
                    ? EventEntry.Visibility.PRIVATE : EventEntry.Visibility.DEFAULT;
                entry.EventTransparency = appointment.BusyStatus == BusyStatus.Free
                    ? EventEntry.Transparency.TRANSPARENT : EventEntry.Transparency.OPAQUE;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = OMAErrorCode.SYNCML_DM_FAIL;
            }
        }

        public static void GEventEntryToAppointment(EventEntry entry, ref Appointment appointment, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                if (appointment == null)
                {
                    appointment = new Appointment();
                }
                appointment.Subject = entry.Title.Text;
                appointment.Body = entry.Content.Content;
                appointment.Location = entry.Locations.Count > 0 ? entry.Locations[0].ValueString : null;

                if (entry.Recurrence != null && !String.IsNullOrEmpty(entry.Recurrence.Value))
                {
                    FromRecurrence(entry.Recurrence.Value, appointment);
                }
                else
                {
                    appointment.RecurrencePattern.Clear();
                    if (entry.Times.Count > 0)
                    {
                        appointment.AllDayEvent = entry.Times[0].AllDay;
                        appointment.Start = Local(entry.Times[0].StartTime);
                        appointment.End = Local(entry.Times[0].EndTime);
                    }
                }

                Reminder reminder = entry.Reminder;
                appointment.ReminderSet = reminder != null && reminder.Method != Reminder.ReminderMethod.none;
                if (appointment.ReminderSet)
                {
                    appointment.ReminderMinutesBeforeStart = reminder.Minutes + 60 * (reminder.Hours + 24 * reminder.Days);
                }

                appointment.Sensitivity = (entry.EventVisibility != null
                    && (entry.EventVisibility.Value == EventEntry.Visibility.PRIVATE.Value || entry.EventVisibility.Value == EventEntry.Visibility.CONFIDENTIAL.Value))
                    ? Sensitivity.Private : Sensitivity.Normal;
                appointment.BusyStatus = (entry.EventTransparency != null && entry.EventTransparency.Value == EventEntry.Transparency.TRANSPARENT.Value)
                    ? BusyStatus.Free : BusyStatus.Busy;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = OMAErrorCode.SYNCML_DM_FAIL;
            }
        }

        private static DateTime Local(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
        }

        private static string Join(string separator, params string[] parts)
        {
            List<string> present = new List<string>();
            foreach (string part in parts)
            {
                if (!String.IsNullOrEmpty(part))
                {
                    present.Add(part);
                }
            }
            return String.Join(separator, present.ToArray());
        }

        private static string Stamp(DateTime time, bool allDay)
        {
            return allDay ? ";VALUE=DATE:" + time.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                          : ":" + time.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
        }

        private static string Days(DaysOfWeek mask, string prefix)
        {
            List<string> days = new List<string>();
            for (int i = 0; i < DayNames.Length; i++)
            {
                if (((int)mask & (1 << i)) != 0)
                {
                    days.Add(prefix + DayNames[i]);
                }
            }
            return String.Join(",", days.ToArray());
        }

        /// <summary>
        /// The iCalendar lines of a recurring appointment: DTSTART, DTEND and an RRULE with its
        /// frequency, interval, days and end (COUNT or UNTIL).
        /// </summary>
        private static string ToRecurrence(Appointment appointment)
        {
            RecurrencePattern pattern = appointment.RecurrencePattern;
            StringBuilder rule = new StringBuilder("RRULE:FREQ=");
            string instance = (pattern.Instance == WeekOfMonth.Last ? -1 : (int)pattern.Instance).ToString();
            switch (pattern.RecurrenceType)
            {
                case RecurrenceType.Daily:
                    rule.Append("DAILY");
                    break;
                case RecurrenceType.Weekly:
                    rule.Append("WEEKLY;BYDAY=").Append(Days(pattern.DaysOfWeekMask, ""));
                    break;
                case RecurrenceType.Monthly:
                    rule.Append("MONTHLY;BYMONTHDAY=").Append(pattern.DayOfMonth);
                    break;
                case RecurrenceType.MonthByNumber:
                    rule.Append("MONTHLY;BYDAY=").Append(Days(pattern.DaysOfWeekMask, instance));
                    break;
                case RecurrenceType.Yearly:
                    rule.Append("YEARLY;BYMONTH=").Append(pattern.MonthOfYear).Append(";BYMONTHDAY=").Append(pattern.DayOfMonth);
                    break;
                case RecurrenceType.YearByNumber:
                    rule.Append("YEARLY;BYMONTH=").Append(pattern.MonthOfYear).Append(";BYDAY=").Append(Days(pattern.DaysOfWeekMask, instance));
                    break;
            }
            rule.Append(";INTERVAL=").Append(pattern.Interval);
            if (!pattern.NoEndDate)
            {
                if (pattern.Occurrences > 0)
                {
                    rule.Append(";COUNT=").Append(pattern.Occurrences);
                }
                else
                {
                    rule.Append(";UNTIL=").Append(pattern.PatternEndDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                }
            }
            return "DTSTART" + Stamp(appointment.Start, appointment.AllDayEvent) + "\r\n"
                 + "DTEND" + Stamp(appointment.End, appointment.AllDayEvent) + "\r\n"
                 + rule + "\r\n";
        }

        private static DateTime ParseStamp(string value)
        {
            if (value.EndsWith("Z"))
            {
                return DateTime.ParseExact(value, "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture,
                                           DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).ToLocalTime();
            }
            return DateTime.ParseExact(value, value.Length > 8 ? "yyyyMMdd'T'HHmmss" : "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        private static void FromRecurrence(string recurrence, Appointment appointment)
        {
            RecurrencePattern pattern = appointment.RecurrencePattern;
            Dictionary<string, string> rule = new Dictionary<string, string>();
            foreach (string raw in recurrence.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string line = raw.Trim();
                string value = line.Substring(line.IndexOf(':') + 1);
                if (line.StartsWith("DTSTART"))
                {
                    appointment.AllDayEvent = line.Contains("VALUE=DATE") && !line.Contains("DATE-TIME");
                    appointment.Start = ParseStamp(value);
                }
                else if (line.StartsWith("DTEND"))
                {
                    appointment.End = ParseStamp(value);
                }
                else if (line.StartsWith("RRULE"))
                {
                    foreach (string part in value.Split(';'))
                    {
                        string[] kv = part.Split('=');
                        rule[kv[0]] = kv.Length > 1 ? kv[1] : String.Empty;
                    }
                }
            }

            string byDay = rule.ContainsKey("BYDAY") ? rule["BYDAY"] : String.Empty;
            int mask = 0;
            string instance = String.Empty;
            foreach (string day in byDay.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                mask |= 1 << Array.IndexOf(DayNames, day.Substring(day.Length - 2));
                instance = day.Substring(0, day.Length - 2);
            }
            string freq = rule.ContainsKey("FREQ") ? rule["FREQ"] : "DAILY";
            switch (freq)
            {
                case "WEEKLY":
                    pattern.RecurrenceType = RecurrenceType.Weekly;
                    break;
                case "MONTHLY":
                    pattern.RecurrenceType = instance.Length > 0 ? RecurrenceType.MonthByNumber : RecurrenceType.Monthly;
                    break;
                case "YEARLY":
                    pattern.RecurrenceType = instance.Length > 0 ? RecurrenceType.YearByNumber : RecurrenceType.Yearly;
                    break;
                default:
                    pattern.RecurrenceType = RecurrenceType.Daily;
                    break;
            }
            pattern.DaysOfWeekMask = (DaysOfWeek)mask;
            if (instance.Length > 0)
            {
                int n = Convert.ToInt32(instance);
                pattern.Instance = n < 0 ? WeekOfMonth.Last : (WeekOfMonth)n;
            }
            pattern.DayOfMonth = rule.ContainsKey("BYMONTHDAY") ? Convert.ToInt32(rule["BYMONTHDAY"]) : 0;
            pattern.MonthOfYear = rule.ContainsKey("BYMONTH") ? Convert.ToInt32(rule["BYMONTH"]) : 0;
            pattern.Interval = rule.ContainsKey("INTERVAL") ? Convert.ToInt32(rule["INTERVAL"]) : 1;
            pattern.Occurrences = rule.ContainsKey("COUNT") ? Convert.ToInt32(rule["COUNT"]) : 0;
            pattern.NoEndDate = !rule.ContainsKey("COUNT") && !rule.ContainsKey("UNTIL");
            if (rule.ContainsKey("UNTIL"))
            {
                pattern.PatternEndDate = ParseStamp(rule["UNTIL"]).Date;
            }
            pattern.PatternStartDate = appointment.Start.Date;
        }
    }
}
