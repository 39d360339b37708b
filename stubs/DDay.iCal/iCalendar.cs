// Stand-in for DDay.iCal, the iCalendar library that the converters were written on: its object
// model (calendar, events, alarms, recurrence rules) and a reader of iCalendar text (RFC 5545:
// folded lines, parameters, escaped text, dates, durations, RRULE and EXDATE).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DDay.iCal.Components;
using DDay.iCal.DataTypes;

namespace DDay.iCal
{
    public class Property
    {
        public Property(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }

    public class PropertyList
    {
        private readonly List<Property> properties = new List<Property>();

        /// <summary>The property of that name, or null.</summary>
        public Property this[string name]
        {
            get { return properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        internal void Add(Property property)
        {
            properties.Add(property);
        }
    }

    public class iCalendar
    {
        public iCalendar()
        {
            Properties = new PropertyList();
            Events = new List<Event>();
        }

        public PropertyList Properties { get; private set; }
        public List<Event> Events { get; private set; }

        public void AddProperty(string name, string value)
        {
            Properties.Add(new Property(name, value));
        }

        public static iCalendar LoadFromStream(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return Parse(reader.ReadToEnd());
            }
        }

        public static iCalendar LoadFromFile(string path)
        {
            return Parse(File.ReadAllText(path, Encoding.UTF8));
        }

        /// <summary>Reads the first VCALENDAR in the text.</summary>
        public static iCalendar Parse(string text)
        {
            iCalendar calendar = new iCalendar();
            Event currentEvent = null;
            Alarm currentAlarm = null;
            foreach (ContentLine line in ContentLine.Unfold(text))
            {
                if (line.Name == "BEGIN")
                {
                    if (line.Value.Equals("VEVENT", StringComparison.OrdinalIgnoreCase))
                    {
                        currentEvent = new Event(calendar);
                    }
                    else if (line.Value.Equals("VALARM", StringComparison.OrdinalIgnoreCase) && currentEvent != null)
                    {
                        currentAlarm = new Alarm();
                    }
                }
                else if (line.Name == "END")
                {
                    if (line.Value.Equals("VALARM", StringComparison.OrdinalIgnoreCase) && currentAlarm != null)
                    {
                        currentEvent.Alarms.Add(currentAlarm);
                        currentAlarm = null;
                    }
                    else if (line.Value.Equals("VEVENT", StringComparison.OrdinalIgnoreCase) && currentEvent != null)
                    {
                        calendar.Events.Add(currentEvent);
                        currentEvent = null;
                    }
                    else if (line.Value.Equals("VCALENDAR", StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }
                }
                else if (currentAlarm != null)
                {
                    if (line.Name == "TRIGGER")
                    {
                        currentAlarm.Trigger = new Trigger(Duration.Parse(line.Value));
                    }
                }
                else if (currentEvent != null)
                {
                    currentEvent.Read(line);
                }
                else
                {
                    calendar.AddProperty(line.Name, line.Text);
                }
            }
            return calendar;
        }
    }

    /// <summary>One unfolded line: NAME;PARAM=VALUE:VALUE.</summary>
    internal class ContentLine
    {
        public string Name;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Value;

        /// <summary>The value with TEXT escapes undone.</summary>
        public string Text
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Value.Length; i++)
                {
                    if (Value[i] == '\\' && i + 1 < Value.Length)
                    {
                        char next = Value[++i];
                        sb.Append(next == 'n' || next == 'N' ? '\n' : next);
                    }
                    else
                    {
                        sb.Append(Value[i]);
                    }
                }
                return sb.ToString();
            }
        }

        public static IEnumerable<ContentLine> Unfold(string text)
        {
            List<string> lines = new List<string>();
            foreach (string raw in text.Replace("\r\n", "\n").Split('\n'))
            {
                if ((raw.StartsWith(" ") || raw.StartsWith("\t")) && lines.Count > 0)
                {
                    lines[lines.Count - 1] += raw.Substring(1);
                }
                else if (raw.Length > 0)
                {
                    lines.Add(raw);
                }
            }
            foreach (string line in lines)
            {
                ContentLine parsed = Parse(line);
                if (parsed != null)
                {
                    yield return parsed;
                }
            }
        }

        private static ContentLine Parse(string line)
        {
            // The value starts at the first colon outside a quoted parameter value.
            bool quoted = false;
            int colon = -1;
            for (int i = 0; i < line.Length && colon < 0; i++)
            {
                if (line[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (line[i] == ':' && !quoted)
                {
                    colon = i;
                }
            }
            if (colon < 0)
            {
                return null;
            }
            ContentLine result = new ContentLine();
            string[] head = line.Substring(0, colon).Split(';');
            result.Name = head[0].Trim().ToUpperInvariant();
            foreach (string parameter in head.Skip(1))
            {
                int eq = parameter.IndexOf('=');
                if (eq > 0)
                {
                    result.Parameters[parameter.Substring(0, eq)] = parameter.Substring(eq + 1).Trim('"');
                }
            }
            result.Value = line.Substring(colon + 1);
            return result;
        }
    }
}

namespace DDay.iCal.Components
{
    public class Alarm
    {
        public Trigger Trigger { get; set; }
    }

    public class Event
    {
        public Event(iCalendar parent)
        {
            iCalendar = parent;
            Sequence = new Integer(0);
            Alarms = new List<Alarm>();
            Transp = Transparency.Opaque;
        }

        public iCalendar iCalendar { get; private set; }
        public iCalDateTime DTStart { get; set; }
        public iCalDateTime DTEnd { get; set; }
        public iCalDateTime DTStamp { get; set; }
        public iCalDateTime Created { get; set; }
        public iCalDateTime Last_Modified { get; set; }
        public iCalDateTime Recurrence_ID { get; set; }
        public Text Summary { get; set; }
        public Text Description { get; set; }
        public Text UID { get; set; }
        public Text Class { get; set; }
        public Text Location { get; set; }
        public string Category { get; set; }
        public Integer Priority { get; set; }
        public Integer Sequence { get; set; }
        public Transparency Transp { get; set; }
        public bool IsAllDay { get; set; }
        public Duration Duration { get; set; }
        public RecurrencePattern[] RRule { get; set; }
        public RecurrenceDates[] ExDate { get; set; }
        public List<Alarm> Alarms { get; set; }

        internal void Read(ContentLine line)
        {
            switch (line.Name)
            {
                case "DTSTART":
                    DTStart = iCalDateTime.Parse(line.Value, line.Parameters);
                    IsAllDay = !DTStart.HasTime;
                    break;
                case "DTEND":
                    DTEnd = iCalDateTime.Parse(line.Value, line.Parameters);
                    break;
                case "DTSTAMP":
                    DTStamp = iCalDateTime.Parse(line.Value, line.Parameters);
                    break;
                case "CREATED":
                    Created = iCalDateTime.Parse(line.Value, line.Parameters);
                    break;
                case "LAST-MODIFIED":
                    Last_Modified = iCalDateTime.Parse(line.Value, line.Parameters);
                    break;
                case "RECURRENCE-ID":
                    Recurrence_ID = iCalDateTime.Parse(line.Value, line.Parameters);
                    break;
                case "SUMMARY":
                    Summary = new Text(line.Text);
                    break;
                case "DESCRIPTION":
                    Description = new Text(line.Text);
                    break;
                case "UID":
                    UID = new Text(line.Text);
                    break;
                case "CLASS":
                    Class = new Text(line.Text);
                    break;
                case "LOCATION":
                    Location = new Text(line.Text);
                    break;
                case "CATEGORIES":
                    Category = line.Text;
                    break;
                case "PRIORITY":
                    Priority = new Integer(int.Parse(line.Value, CultureInfo.InvariantCulture));
                    break;
                case "SEQUENCE":
                    Sequence = new Integer(int.Parse(line.Value, CultureInfo.InvariantCulture));
                    break;
                case "TRANSP":
                    Transp = line.Value.Trim().Equals("TRANSPARENT", StringComparison.OrdinalIgnoreCase) ? Transparency.Transparent : Transparency.Opaque;
                    break;
                case "DURATION":
                    Duration = new Duration(Duration.Parse(line.Value));
                    break;
                case "RRULE":
                    RRule = (RRule ?? new RecurrencePattern[0]).Concat(new[] { new RecurrencePattern(line.Value) }).ToArray();
                    break;
                case "EXDATE":
                    RecurrenceDates dates = new RecurrenceDates();
                    foreach (string value in line.Value.Split(','))
                    {
                        dates.Periods.Add(new Period(iCalDateTime.Parse(value, line.Parameters)));
                    }
                    ExDate = (ExDate ?? new RecurrenceDates[0]).Concat(new[] { dates }).ToArray();
                    break;
            }
        }
    }
}

namespace DDay.iCal.DataTypes
{
    public enum Transparency { Opaque, Transparent }

    public enum FrequencyType { None, Secondly, Minutely, Hourly, Daily, Weekly, Monthly, Yearly }

    public class Text
    {
        public Text(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public override string ToString()
        {
            return Value;
        }
    }

    public class Integer
    {
        public Integer(int value)
        {
            Value = value;
        }

        public int Value { get; set; }
    }

    public class Duration
    {
        public Duration(TimeSpan value)
        {
            Value = value;
        }

        public TimeSpan Value { get; set; }

        /// <summary>Reads [+-]P[nW][nD][T[nH][nM][nS]].</summary>
        public static TimeSpan Parse(string text)
        {
            text = text.Trim().ToUpperInvariant();
            bool negative = text.StartsWith("-");
            TimeSpan result = TimeSpan.Zero;
            string number = string.Empty;
            bool inTime = false;
            foreach (char c in text.TrimStart('+', '-'))
            {
                if (char.IsDigit(c))
                {
                    number += c;
                    continue;
                }
                int n = number.Length > 0 ? int.Parse(number, CultureInfo.InvariantCulture) : 0;
                number = string.Empty;
                switch (c)
                {
                    case 'T': inTime = true; break;
                    case 'W': result += TimeSpan.FromDays(7 * n); break;
                    case 'D': result += TimeSpan.FromDays(n); break;
                    case 'H': result += TimeSpan.FromHours(n); break;
                    case 'M': result += inTime ? TimeSpan.FromMinutes(n) : TimeSpan.Zero; break;
                    case 'S': result += TimeSpan.FromSeconds(n); break;
                }
            }
            return negative ? result.Negate() : result;
        }
    }

    public class Trigger
    {
        public Trigger(TimeSpan duration)
        {
            Duration = new Duration(duration);
        }

        public Duration Duration { get; set; }
    }

    /// <summary>A date or a date-time: UTC (a Z), local (a TZID or nothing) or a whole day.</summary>
    public class iCalDateTime
    {
        public iCalDateTime(DateTime value)
        {
            Value = value;
            HasTime = true;
        }

        public iCalDateTime(string value) : this(Parse(value, null)) { }

        private iCalDateTime(iCalDateTime other)
        {
            Value = other.Value;
            HasTime = other.HasTime;
        }

        private iCalDateTime() { }

        public DateTime Value { get; set; }
        public bool HasTime { get; private set; }
        public bool IsUniversalTime { get { return Value.Kind == DateTimeKind.Utc; } }
        public DateTime Date { get { return Value.Date; } }
        public DateTime UTC { get { return Value.Kind == DateTimeKind.Utc ? Value : DateTime.SpecifyKind(Value, DateTimeKind.Local).ToUniversalTime(); } }
        public DateTime Local { get { return UTC.ToLocalTime(); } }

        internal static iCalDateTime Parse(string text, IDictionary<string, string> parameters)
        {
            text = text.Trim();
            iCalDateTime result = new iCalDateTime();
            if (text.Length == 8)
            {
                result.Value = DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
                result.Value = DateTime.SpecifyKind(result.Value, DateTimeKind.Local);
                result.HasTime = false;
                return result;
            }
            bool utc = text.EndsWith("Z", StringComparison.OrdinalIgnoreCase);
            DateTime parsed = DateTime.ParseExact(text.TrimEnd('Z', 'z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            string zone;
            if (!utc && parameters != null && parameters.TryGetValue("TZID", out zone))
            {
                TimeZoneInfo info = FindZone(zone);
                if (info != null)
                {
                    parsed = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(parsed, DateTimeKind.Unspecified), info);
                    utc = true;
                }
            }
            result.Value = DateTime.SpecifyKind(parsed, utc ? DateTimeKind.Utc : DateTimeKind.Local);
            result.HasTime = true;
            return result;
        }

        private static TimeZoneInfo FindZone(string id)
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class Period
    {
        public Period(iCalDateTime start)
        {
            StartTime = start;
        }

        public iCalDateTime StartTime { get; set; }
    }

    public class RecurrenceDates
    {
        public RecurrenceDates()
        {
            Periods = new List<Period>();
        }

        public List<Period> Periods { get; private set; }
    }

    public class DaySpecifier
    {
        public DaySpecifier(DayOfWeek day) : this(day, int.MinValue) { }

        public DaySpecifier(DayOfWeek day, int num)
        {
            DayOfWeek = day;
            Num = num;
        }

        public DayOfWeek DayOfWeek { get; set; }

        /// <summary>The week in the month or year (2 in 2TU, -1 in -1FR); int.MinValue when none.</summary>
        public int Num { get; set; }
    }

    public class RecurrencePattern
    {
        private static readonly string[] Days = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        public RecurrencePattern()
        {
            Interval = 1;
            Count = int.MinValue;
            ByDay = new List<DaySpecifier>();
            ByMonthDay = new List<int>();
            ByMonth = new List<int>();
            BySetPos = new List<int>();
        }

        /// <summary>Reads an RRULE value such as FREQ=MONTHLY;INTERVAL=2;BYDAY=2TU;COUNT=5.</summary>
        public RecurrencePattern(string value) : this()
        {
            foreach (string part in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string name = part.Substring(0, eq).ToUpperInvariant();
                string[] items = part.Substring(eq + 1).Split(',');
                switch (name)
                {
                    case "FREQ":
                        FrequencyType frequency;
                        Frequency = Enum.TryParse(items[0], true, out frequency) ? frequency : FrequencyType.None;
                        break;
                    case "INTERVAL":
                        Interval = int.Parse(items[0], CultureInfo.InvariantCulture);
                        break;
                    case "COUNT":
                        Count = int.Parse(items[0], CultureInfo.InvariantCulture);
                        break;
                    case "UNTIL":
                        Until = iCalDateTime.Parse(items[0], null);
                        break;
                    case "BYDAY":
                        foreach (string item in items)
                        {
                            string day = item.Substring(item.Length - 2).ToUpperInvariant();
                            string num = item.Substring(0, item.Length - 2);
                            ByDay.Add(new DaySpecifier((DayOfWeek)Array.IndexOf(Days, day), num.Length > 0 ? int.Parse(num, CultureInfo.InvariantCulture) : int.MinValue));
                        }
                        break;
                    case "BYMONTHDAY":
                        ByMonthDay.AddRange(items.Select(i => int.Parse(i, CultureInfo.InvariantCulture)));
                        break;
                    case "BYMONTH":
                        ByMonth.AddRange(items.Select(i => int.Parse(i, CultureInfo.InvariantCulture)));
                        break;
                    case "BYSETPOS":
                        BySetPos.AddRange(items.Select(i => int.Parse(i, CultureInfo.InvariantCulture)));
                        break;
                }
            }
        }

        public FrequencyType Frequency { get; set; }
        public int Interval { get; set; }
        public int Count { get; set; }
        public iCalDateTime Until { get; set; }
        public List<DaySpecifier> ByDay { get; private set; }
        public List<int> ByMonthDay { get; private set; }
        public List<int> ByMonth { get; private set; }
        public List<int> BySetPos { get; private set; }
    }
}
