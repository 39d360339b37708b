// Stand-in for the phone's Pocket Outlook object model (Microsoft.WindowsMobile.PocketOutlook):
// the session, its contacts and appointments folders, their collections with Restrict, contacts
// with a picture, appointments with a recurrence pattern, and item ids. The phone is not here: the
// items are kept in the folder named by the environment variable POCKETOUTLOOK_STORE, one file an
// item (contacts/<id>.item, appointments/<id>.item), each a table of its properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class ItemId
    {
        public ItemId(int oid) { Value = oid; }
        internal int Value { get; private set; }
        public override string ToString() { return Value.ToString(); }
        public override bool Equals(object obj) { return obj is ItemId && ((ItemId)obj).Value == Value; }
        public override int GetHashCode() { return Value; }
    }

    /// <summary>
    /// An item of a folder: its properties by name, read from and written to its file.
    /// </summary>
    public abstract class PimItem
    {
        private Dictionary<string, object> m_properties = new Dictionary<string, object>();

        protected PimItem() { }

        /// <summary>
        /// The stored item with that id; an id that is not there throws.
        /// </summary>
        protected PimItem(ItemId itemId)
        {
            string file = FileOf(itemId.Value);
            if (!File.Exists(file))
            {
                throw new ArgumentException("No item with id " + itemId);
            }
            using (FileStream stream = File.OpenRead(file))
            {
                m_properties = (Dictionary<string, object>)new BinaryFormatter().Deserialize(stream);
            }
            ItemId = itemId;
        }

        public ItemId ItemId { get; private set; }

        protected abstract string FolderName { get; }

        internal static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("POCKETOUTLOOK_STORE");
                if (String.IsNullOrEmpty(root))
                {
                    throw new InvalidOperationException("POCKETOUTLOOK_STORE is not set.");
                }
                return root;
            }
        }

        private string FileOf(int oid)
        {
            return Path.Combine(Path.Combine(Root, FolderName), oid + ".item");
        }

        internal object this[string name]
        {
            get
            {
                object value;
                return m_properties.TryGetValue(name, out value) ? value : null;
            }
            set { m_properties[name] = value; }
        }

        protected string Text(string name) { return (string)this[name] ?? String.Empty; }
        protected DateTime Date(string name) { return this[name] == null ? DateTime.MinValue : (DateTime)this[name]; }

        /// <summary>
        /// Writes the item; a new one gets an id that its folder never gave before (the last one
        /// given is kept in the folder's "lastid" file).
        /// </summary>
        public void Update()
        {
            string folder = Path.Combine(Root, FolderName);
            Directory.CreateDirectory(folder);
            if (ItemId == null)
            {
                string last = Path.Combine(folder, "lastid");
                int oid = File.Exists(last) ? Convert.ToInt32(File.ReadAllText(last)) + 1 : 1;
                foreach (string file in Directory.GetFiles(folder, "*.item"))
                {
                    oid = Math.Max(oid, Convert.ToInt32(Path.GetFileNameWithoutExtension(file)) + 1);
                }
                File.WriteAllText(last, oid.ToString());
                ItemId = new ItemId(oid);
            }
            this["LastModificationTime"] = DateTime.Now;
            using (FileStream stream = File.Create(FileOf(ItemId.Value)))
            {
                new BinaryFormatter().Serialize(stream, m_properties);
            }
        }

        public void Delete()
        {
            File.Delete(FileOf(ItemId.Value));
        }
    }

    public class Contact : PimItem
    {
        public Contact() { }
        public Contact(ItemId itemId) : base(itemId) { }

        protected override string FolderName { get { return "contacts"; } }

        public string FirstName { get { return Text("FirstName"); } set { this["FirstName"] = value; } }
        public string MiddleName { get { return Text("MiddleName"); } set { this["MiddleName"] = value; } }
        public string LastName { get { return Text("LastName"); } set { this["LastName"] = value; } }
        public string Title { get { return Text("Title"); } set { this["Title"] = value; } }
        public string Suffix { get { return Text("Suffix"); } set { this["Suffix"] = value; } }
        public string Nickname { get { return Text("Nickname"); } set { this["Nickname"] = value; } }
        public string FileAs { get { return Text("FileAs"); } set { this["FileAs"] = value; } }
        public string Email1Address { get { return Text("Email1Address"); } set { this["Email1Address"] = value; } }
        public string Email2Address { get { return Text("Email2Address"); } set { this["Email2Address"] = value; } }
        public string Email3Address { get { return Text("Email3Address"); } set { this["Email3Address"] = value; } }
        public string MobileTelephoneNumber { get { return Text("MobileTelephoneNumber"); } set { this["MobileTelephoneNumber"] = value; } }
        public string HomeTelephoneNumber { get { return Text("HomeTelephoneNumber"); } set { this["HomeTelephoneNumber"] = value; } }
        public string Home2TelephoneNumber { get { return Text("Home2TelephoneNumber"); } set { this["Home2TelephoneNumber"] = value; } }
        public string BusinessTelephoneNumber { get { return Text("BusinessTelephoneNumber"); } set { this["BusinessTelephoneNumber"] = value; } }
        public string Business2TelephoneNumber { get { return Text("Business2TelephoneNumber"); } set { this["Business2TelephoneNumber"] = value; } }
        public string HomeFaxNumber { get { return Text("HomeFaxNumber"); } set { this["HomeFaxNumber"] = value; } }
        public string BusinessFaxNumber { get { return Text("BusinessFaxNumber"); } set { this["BusinessFaxNumber"] = value; } }
        public string PagerNumber { get { return Text("PagerNumber"); } set { this["PagerNumber"] = value; } }
        public string CompanyName { get { return Text("CompanyName"); } set { this["CompanyName"] = value; } }
        public string JobTitle { get { return Text("JobTitle"); } set { this["JobTitle"] = value; } }
        public string Department { get { return Text("Department"); } set { this["Department"] = value; } }
        public string HomeAddressStreet { get { return Text("HomeAddressStreet"); } set { this["HomeAddressStreet"] = value; } }
        public string HomeAddressCity { get { return Text("HomeAddressCity"); } set { this["HomeAddressCity"] = value; } }
        public string HomeAddressState { get { return Text("HomeAddressState"); } set { this["HomeAddressState"] = value; } }
        public string HomeAddressPostalCode { get { return Text("HomeAddressPostalCode"); } set { this["HomeAddressPostalCode"] = value; } }
        public string HomeAddressCountry { get { return Text("HomeAddressCountry"); } set { this["HomeAddressCountry"] = value; } }
        public string BusinessAddressStreet { get { return Text("BusinessAddressStreet"); } set { this["BusinessAddressStreet"] = value; } }
        public string BusinessAddressCity { get { return Text("BusinessAddressCity"); } set { this["BusinessAddressCity"] = value; } }
        public string BusinessAddressState { get { return Text("BusinessAddressState"); } set { this["BusinessAddressState"] = value; } }
        public string BusinessAddressPostalCode { get { return Text("BusinessAddressPostalCode"); } set { this["BusinessAddressPostalCode"] = value; } }
        public string BusinessAddressCountry { get { return Text("BusinessAddressCountry"); } set { this["BusinessAddressCountry"] = value; } }
        public string WebPage { get { return Text("WebPage"); } set { this["WebPage"] = value; } }
        public string Spouse { get { return Text("Spouse"); } set { this["Spouse"] = value; } }
        public string Body { get { return Text("Body"); } set { this["Body"] = value; } }
        public DateTime Birthday { get { return Date("Birthday"); } set { this["Birthday"] = value; } }
        public DateTime Anniversary { get { return Date("Anniversary"); } set { this["Anniversary"] = value; } }

        /// <summary>
        /// The contact's photo, or null.
        /// </summary>
        public Image Picture
        {
            get
            {
                byte[] bytes = (byte[])this["Picture"];
                return bytes == null ? null : Image.FromStream(new MemoryStream(bytes));
            }
        }

        public void SetPicture(string fileName)
        {
            this["Picture"] = File.ReadAllBytes(fileName);
        }
    }

    public enum RecurrenceType
    {
        NoRecurrence = -1,
        Daily = 0,
        Weekly = 1,
        Monthly = 2,
        MonthByNumber = 3,
        Yearly = 5,
        YearByNumber = 6,
    }

    [Flags]
    public enum DaysOfWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
    }

    public enum WeekOfMonth
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5,
    }

    public enum Sensitivity
    {
        Normal = 0,
        Personal = 1,
        Private = 2,
        Confidential = 3,
    }

    public enum BusyStatus
    {
        Free = 0,
        Tentative = 1,
        Busy = 2,
        OutOfOffice = 3,
    }

    /// <summary>
    /// How an appointment repeats; its values are kept with the appointment.
    /// </summary>
    public class RecurrencePattern
    {
        private readonly Appointment m_appointment;

        internal RecurrencePattern(Appointment appointment) { m_appointment = appointment; }

        private object Get(string name, object empty) { return m_appointment["Recurrence." + name] ?? empty; }
        private void Set(string name, object value) { m_appointment["Recurrence." + name] = value; }

        public RecurrenceType RecurrenceType { get { return (RecurrenceType)Get("Type", RecurrenceType.NoRecurrence); } set { Set("Type", value); } }
        public int Interval { get { return (int)Get("Interval", 1); } set { Set("Interval", value); } }
        public DaysOfWeek DaysOfWeekMask { get { return (DaysOfWeek)Get("DaysOfWeekMask", (DaysOfWeek)0); } set { Set("DaysOfWeekMask", value); } }
        public int DayOfMonth { get { return (int)Get("DayOfMonth", 0); } set { Set("DayOfMonth", value); } }
        public WeekOfMonth Instance { get { return (WeekOfMonth)Get("Instance", WeekOfMonth.First); } set { Set("Instance", value); } }
        public int MonthOfYear { get { return (int)Get("MonthOfYear", 0); } set { Set("MonthOfYear", value); } }
        public DateTime PatternStartDate { get { return (DateTime)Get("PatternStartDate", m_appointment.Start.Date); } set { Set("PatternStartDate", value); } }
        public DateTime PatternEndDate { get { return (DateTime)Get("PatternEndDate", DateTime.MaxValue.Date); } set { Set("PatternEndDate", value); } }
        public bool NoEndDate { get { return (bool)Get("NoEndDate", true); } set { Set("NoEndDate", value); } }
        public int Occurrences { get { return (int)Get("Occurrences", 0); } set { Set("Occurrences", value); } }

        /// <summary>
        /// Makes the appointment a single one again.
        /// </summary>
        public void Clear()
        {
            RecurrenceType = RecurrenceType.NoRecurrence;
        }
    }

    public class Appointment : PimItem
    {
        public Appointment() { }
        public Appointment(ItemId itemId) : base(itemId) { }

        protected override string FolderName { get { return "appointments"; } }

        public string Subject { get { return Text("Subject"); } set { this["Subject"] = value; } }
        public string Location { get { return Text("Location"); } set { this["Location"] = value; } }
        public string Body { get { return Text("Body"); } set { this["Body"] = value; } }
        public DateTime Start { get { return Date("Start"); } set { this["Start"] = value; } }
        public DateTime End { get { return Date("End"); } set { this["End"] = value; } }
        public bool AllDayEvent { get { return this["AllDayEvent"] != null && (bool)this["AllDayEvent"]; } set { this["AllDayEvent"] = value; } }
        public bool ReminderSet { get { return this["ReminderSet"] != null && (bool)this["ReminderSet"]; } set { this["ReminderSet"] = value; } }
        public int ReminderMinutesBeforeStart { get { return this["ReminderMinutesBeforeStart"] == null ? 15 : (int)this["ReminderMinutesBeforeStart"]; } set { this["ReminderMinutesBeforeStart"] = value; } }
        public Sensitivity Sensitivity { get { return this["Sensitivity"] == null ? Sensitivity.Normal : (Sensitivity)this["Sensitivity"]; } set { this["Sensitivity"] = value; } }
        public BusyStatus BusyStatus { get { return this["BusyStatus"] == null ? BusyStatus.Busy : (BusyStatus)this["BusyStatus"]; } set { this["BusyStatus"] = value; } }
        public RecurrencePattern RecurrencePattern { get { return new RecurrencePattern(this); } }
        public bool IsRecurring { get { return RecurrencePattern.RecurrenceType != RecurrenceType.NoRecurrence; } }
    }

    /// <summary>
    /// The items of a folder as stored when the collection was read.
    /// </summary>
    public class PimItemCollection : IEnumerable
    {
        protected readonly List<PimItem> m_items;
        private readonly Func<ItemId, PimItem> m_load;

        internal PimItemCollection(string folderName, Func<ItemId, PimItem> load)
        {
            m_load = load;
            m_items = new List<PimItem>();
            string folder = Path.Combine(PimItem.Root, folderName);
            if (Directory.Exists(folder))
            {
                List<int> ids = new List<int>();
                foreach (string file in Directory.GetFiles(folder, "*.item"))
                {
                    ids.Add(Convert.ToInt32(Path.GetFileNameWithoutExtension(file)));
                }
                ids.Sort();
                foreach (int oid in ids)
                {
                    m_items.Add(load(new ItemId(oid)));
                }
            }
        }

        protected PimItemCollection(List<PimItem> items) { m_items = items; }

        public int Count { get { return m_items.Count; } }

        /// <summary>
        /// Stores the item and returns its index in the collection.
        /// </summary>
        public int Add(PimItem item)
        {
            item.Update();
            m_items.Add(item);
            return m_items.Count - 1;
        }

        public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }

        /// <summary>
        /// The items for which one of the terms "[Property]=\"value\"", joined by OR, holds.
        /// </summary>
        protected List<PimItem> Select(string query)
        {
            List<KeyValuePair<string, string>> terms = new List<KeyValuePair<string, string>>();
            foreach (string term in query.Split(new string[] { " OR " }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = term.Trim().Split(new char[] { '=' }, 2);
                if (parts.Length != 2 || !parts[0].StartsWith("[") || !parts[0].EndsWith("]"))
                {
                    throw new ArgumentException("Unsupported restriction: " + term);
                }
                terms.Add(new KeyValuePair<string, string>(parts[0].Trim('[', ']'), parts[1].Trim().Trim('"')));
            }
            return m_items.FindAll(item => terms.Exists(t => item[t.Key] != null && item[t.Key].ToString() == t.Value));
        }
    }

    public class ContactCollection : PimItemCollection
    {
        internal ContactCollection() : base("contacts", id => new Contact(id)) { }
        private ContactCollection(List<PimItem> items) : base(items) { }

        public Contact this[int index] { get { return (Contact)m_items[index]; } }

        public ContactCollection Restrict(string restriction) { return new ContactCollection(Select(restriction)); }
    }

    public class AppointmentCollection : PimItemCollection
    {
        internal AppointmentCollection() : base("appointments", id => new Appointment(id)) { }
        private AppointmentCollection(List<PimItem> items) : base(items) { }

        public Appointment this[int index] { get { return (Appointment)m_items[index]; } }

        public AppointmentCollection Restrict(string restriction) { return new AppointmentCollection(Select(restriction)); }
    }

    public class ContactFolder
    {
        public ContactCollection Items { get { return new ContactCollection(); } }
    }

    public class AppointmentFolder
    {
        public AppointmentCollection Items { get { return new AppointmentCollection(); } }
    }

    public class OutlookSession : IDisposable
    {
        public OutlookSession()
        {
            Contacts = new ContactFolder();
            Appointments = new AppointmentFolder();
        }

        public ContactFolder Contacts { get; private set; }
        public AppointmentFolder Appointments { get; private set; }

        public void Dispose() { }
    }
}
