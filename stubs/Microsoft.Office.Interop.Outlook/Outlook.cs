// Stand-in for Outlook's interop library (Microsoft.Office.Interop.Outlook), a host program that
// can't be had here. The default contacts and calendar folders keep their items as files under
// the folder named by the OUTLOOK_STORE environment variable (default: the Outlook folder under
// LOCALAPPDATA), one file per item, so that a sync reads and writes real items that outlive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderCalendar = 9, olFolderContacts = 10 }
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2 }
    public enum OlGender { olUnspecified = 0, olFemale = 1, olMale = 2 }
    public enum OlImportance { olImportanceLow = 0, olImportanceNormal = 1, olImportanceHigh = 2 }
    public enum OlSensitivity { olNormal = 0, olPersonal = 1, olPrivate = 2, olConfidential = 3 }
    public enum OlBusyStatus { olFree = 0, olTentative = 1, olBusy = 2, olOutOfOffice = 3 }
    public enum OlRecurrenceType { olRecursDaily = 0, olRecursWeekly = 1, olRecursMonthly = 2, olRecursMonthNth = 3, olRecursYearly = 5, olRecursYearNth = 6 }

    [Flags]
    public enum OlDaysOfWeek { olSunday = 1, olMonday = 2, olTuesday = 4, olWednesday = 8, olThursday = 16, olFriday = 32, olSaturday = 64 }

    public class Application
    {
        public string Version { get { return "12.0.0.0"; } }

        public TimeZones TimeZones { get { return new TimeZones(); } }

        public NameSpace GetNamespace(string type)
        {
            return new NameSpace();
        }

        /// <summary>A new item of the type, in the default folder that holds that type.</summary>
        public object CreateItem(OlItemType type)
        {
            return new MAPIFolder(type == OlItemType.olContactItem ? OlDefaultFolders.olFolderContacts : OlDefaultFolders.olFolderCalendar).Items.Add(type);
        }

        /// <summary>The store's root folder: OUTLOOK_STORE, else LOCALAPPDATA\Outlook.</summary>
        public static string StorePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("OUTLOOK_STORE");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Outlook");
                }
                return path;
            }
        }
    }

    public class NameSpace
    {
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            return new MAPIFolder(folder);
        }
    }

    public class MAPIFolder
    {
        private readonly OlDefaultFolders kind;

        internal MAPIFolder(OlDefaultFolders kind)
        {
            this.kind = kind;
        }

        internal string Path
        {
            get
            {
                string path = System.IO.Path.Combine(Application.StorePath, kind == OlDefaultFolders.olFolderContacts ? "Contacts" : "Calendar");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The folder's items as stored now.</summary>
        public Items Items { get { return new Items(this); } }
    }

    public class Items : IEnumerable
    {
        private readonly MAPIFolder folder;
        private readonly List<object> items = new List<object>();

        internal Items(MAPIFolder folder)
        {
            this.folder = folder;
            foreach (string file in Directory.GetFiles(folder.Path, "*.item").OrderBy(f => f))
            {
                OutlookItem item = OutlookItem.Load(file);
                if (item != null)
                {
                    item.Folder = folder;
                    items.Add(item);
                }
            }
        }

        public int Count { get { return items.Count; } }

        /// <summary>One-based, as in Outlook.</summary>
        public object this[int index] { get { return items[index - 1]; } }

        public object Add(object type)
        {
            OutlookItem item = (OlItemType)type == OlItemType.olContactItem ? (OutlookItem)new ContactItem() : new AppointmentItem();
            item.Folder = folder;
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>What contacts and appointments share: the id, the times, save and delete.</summary>
    [Serializable]
    public abstract class OutlookItem
    {
        [NonSerialized]
        internal MAPIFolder Folder;

        public string EntryID { get; protected set; }
        public DateTime CreationTime { get; protected set; }
        public DateTime LastModificationTime { get; protected set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Categories { get; set; }
        public OlImportance Importance { get; set; }
        public OlSensitivity Sensitivity { get; set; }

        protected OutlookItem()
        {
            Importance = OlImportance.olImportanceNormal;
        }

        private string FilePath { get { return Path.Combine(Folder.Path, EntryID + ".item"); } }

        public virtual void Save()
        {
            if (string.IsNullOrEmpty(EntryID))
            {
                EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
                CreationTime = DateTime.Now;
            }
            // Outlook keeps modification times to the second; each save moves it on.
            DateTime now = DateTime.Now;
            DateTime stamp = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Local);
            LastModificationTime = stamp > LastModificationTime ? stamp : LastModificationTime.AddSeconds(1);
            using (FileStream stream = File.Create(FilePath))
            {
                new BinaryFormatter().Serialize(stream, this);
            }
        }

        public virtual void Delete()
        {
            if (!string.IsNullOrEmpty(EntryID) && File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }

        internal static OutlookItem Load(string file)
        {
            try
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    return (OutlookItem)new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }

    [Serializable]
    public class Attachment
    {
        public string DisplayName { get; internal set; }
        public string PathName { get; internal set; }
        internal byte[] Content;

        public void SaveAsFile(string path)
        {
            File.WriteAllBytes(path, Content);
        }
    }

    [Serializable]
    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> list = new List<Attachment>();

        public int Count { get { return list.Count; } }

        public Attachment this[int index] { get { return list[index - 1]; } }

        internal void Add(Attachment attachment)
        {
            list.Add(attachment);
        }

        internal void RemoveAll(Predicate<Attachment> match)
        {
            list.RemoveAll(match);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
