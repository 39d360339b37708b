// Stand-in for the Windows Contacts library (Microsoft.Communications.Contacts): a contact, its
// labeled property collections, and the manager of the contact folder. Each contact is one
// XML file, <id>.contact, in the folder named by the CONTACTS_STORE environment variable
// (default: the Contacts folder in the user's home), written on CommitChanges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.Communications.Contacts
{
    public interface ILabelCollection : IEnumerable<string>
    {
        int Count { get; }
        bool Contains(string label);
    }

    internal class LabelCollection : List<string>, ILabelCollection
    {
        public LabelCollection(IEnumerable<string> labels) : base(labels) { }

        public new bool Contains(string label)
        {
            return this.Any(l => string.Equals(l, label, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Values of one kind, each with its labels (e.g. a phone number labeled Business, Fax).</summary>
    public class LabeledPropertyCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> Values = new List<T>();
        internal readonly List<LabelCollection> LabelLists = new List<LabelCollection>();

        public int Count { get { return Values.Count; } }

        private static bool IsEmpty(T value)
        {
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }

        /// <summary>Setting the empty value removes the entry.</summary>
        public T this[int index]
        {
            get { return Values[index]; }
            set
            {
                if (IsEmpty(value))
                {
                    RemoveAt(index);
                }
                else
                {
                    Values[index] = value;
                }
            }
        }

        /// <summary>The first value that has all the labels; setting replaces it or adds one.</summary>
        public T this[params string[] labels]
        {
            get
            {
                int index = IndexOfLabels(labels);
                return index < 0 ? default(T) : Values[index];
            }
            set
            {
                int index = IndexOfLabels(labels);
                if (index >= 0)
                {
                    this[index] = value;
                }
                else if (!IsEmpty(value))
                {
                    Add(value, labels);
                }
            }
        }

        public int IndexOfLabels(params string[] labels)
        {
            for (int i = 0; i < Values.Count; i++)
            {
                if (labels.All(l => LabelLists[i].Contains(l)))
                {
                    return i;
                }
            }
            return -1;
        }

        public int Add(T value, params string[] labels)
        {
            Values.Add(value);
            LabelLists.Add(new LabelCollection(labels ?? new string[0]));
            return Values.Count - 1;
        }

        public int IndexOf(T value)
        {
            return Values.FindIndex(v => Equals(v, value));
        }

        public void RemoveAt(int index)
        {
            Values.RemoveAt(index);
            LabelLists.RemoveAt(index);
        }

        public void Clear()
        {
            Values.Clear();
            LabelLists.Clear();
        }

        public ILabelCollection GetLabelsAt(int index)
        {
            return LabelLists[index];
        }

        /// <summary>The value labeled Preferred, else the first one.</summary>
        public int DefaultIndex
        {
            get
            {
                int index = IndexOfLabels("Preferred");
                return index >= 0 ? index : (Values.Count > 0 ? 0 : -1);
            }
        }

        public T Default
        {
            get { return DefaultIndex < 0 ? default(T) : Values[DefaultIndex]; }
            set
            {
                if (DefaultIndex < 0)
                {
                    Add(value, "Preferred");
                }
                else
                {
                    Values[DefaultIndex] = value;
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Contact
    {
        private const string Ns = "http://schemas.microsoft.com/Contact";

        public Contact()
        {
            Names = new LabeledPropertyCollection<Name>();
            PhoneNumbers = new LabeledPropertyCollection<PhoneNumber>();
            EmailAddresses = new LabeledPropertyCollection<EmailAddress>();
            Addresses = new LabeledPropertyCollection<PhysicalAddress>();
            Positions = new LabeledPropertyCollection<Position>();
            Photos = new LabeledPropertyCollection<Photo>();
            Dates = new LabeledPropertyCollection<DateTime?>();
            Urls = new LabeledPropertyCollection<Uri>();
            IMAddresses = new LabeledPropertyCollection<IMAddress>();
            People = new LabeledPropertyCollection<Person>();
            Certificates = new LabeledPropertyCollection<Certificate>();
        }

        public string Id { get; internal set; }
        public string Path { get; internal set; }
        public LabeledPropertyCollection<Name> Names { get; private set; }
        public LabeledPropertyCollection<PhoneNumber> PhoneNumbers { get; private set; }
        public LabeledPropertyCollection<EmailAddress> EmailAddresses { get; private set; }
        public LabeledPropertyCollection<PhysicalAddress> Addresses { get; private set; }
        public LabeledPropertyCollection<Position> Positions { get; private set; }
        public LabeledPropertyCollection<Photo> Photos { get; private set; }
        public LabeledPropertyCollection<DateTime?> Dates { get; private set; }
        public LabeledPropertyCollection<Uri> Urls { get; private set; }
        public LabeledPropertyCollection<IMAddress> IMAddresses { get; private set; }
        public LabeledPropertyCollection<Person> People { get; private set; }
        public LabeledPropertyCollection<Certificate> Certificates { get; private set; }
        public string Notes { get; set; }
        public string Mailer { get; set; }
        public Gender Gender { get; set; }

        /// <summary>Writes the contact to its file.</summary>
        public void CommitChanges()
        {
            if (string.IsNullOrEmpty(Path))
            {
                throw new InvalidOperationException("The contact has not been added to a contact manager.");
            }
            XNamespace c = Ns;
            XElement root = new XElement(c + "contact", new XAttribute(XNamespace.Xmlns + "c", Ns),
                new XElement(c + "Notes", Notes ?? string.Empty),
                new XElement(c + "Mailer", Mailer ?? string.Empty),
                new XElement(c + "Gender", Gender.ToString()));
            foreach (PropertyInfo collection in Collections)
            {
                XElement list = new XElement(c + collection.Name);
                IEnumerable values = (IEnumerable)collection.GetValue(this, null);
                WriteValues(list, c, values);
                root.Add(list);
            }
            root.Save(Path);
        }

        private static PropertyInfo[] Collections
        {
            get { return typeof(Contact).GetProperties().Where(p => p.PropertyType.IsGenericType).ToArray(); }
        }

        private static void WriteValues(XElement list, XNamespace c, IEnumerable values)
        {
            Type type = values.GetType();
            IList items = (IList)type.GetField("Values", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(values);
            IList labels = (IList)type.GetField("LabelLists", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(values);
            for (int i = 0; i < items.Count; i++)
            {
                XElement entry = new XElement(c + "Entry", new XAttribute(c + "Labels", string.Join(" ", (IEnumerable<string>)labels[i])));
                object item = items[i];
                if (IsContactValue(item.GetType()))
                {
                    foreach (PropertyInfo field in Fields(item.GetType()))
                    {
                        string text = ValueText.Of(field.GetValue(item, null));
                        if (text != null)
                        {
                            entry.Add(new XElement(c + field.Name, text));
                        }
                    }
                }
                else if (item is DateTime)
                {
                    entry.Value = ((DateTime)item).ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    entry.Value = item.ToString();
                }
                list.Add(entry);
            }
        }

        /// <summary>The property values (Name, PhoneNumber, ...) are kept field by field.</summary>
        private static bool IsContactValue(Type type)
        {
            return type.Namespace == typeof(Contact).Namespace;
        }

        private static PropertyInfo[] Fields(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToArray();
        }

        internal static Contact Load(string path)
        {
            XNamespace c = Ns;
            XElement root = XElement.Load(path);
            Contact contact = new Contact();
            contact.Path = path;
            contact.Id = System.IO.Path.GetFileNameWithoutExtension(path);
            contact.Notes = (string)root.Element(c + "Notes");
            contact.Mailer = (string)root.Element(c + "Mailer");
            Gender gender;
            Enum.TryParse((string)root.Element(c + "Gender"), out gender);
            contact.Gender = gender;
            foreach (PropertyInfo collection in Collections)
            {
                XElement list = root.Element(c + collection.Name);
                if (list == null)
                {
                    continue;
                }
                object values = collection.GetValue(contact, null);
                Type itemType = collection.PropertyType.GetGenericArguments()[0];
                MethodInfo add = collection.PropertyType.GetMethod("Add");
                foreach (XElement entry in list.Elements(c + "Entry"))
                {
                    string[] labels = ((string)entry.Attribute(c + "Labels") ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    add.Invoke(values, new object[] { ReadValue(itemType, entry, c), labels });
                }
            }
            return contact;
        }

        private static object ReadValue(Type type, XElement entry, XNamespace c)
        {
            if (type == typeof(DateTime?))
            {
                return DateTime.Parse(entry.Value, null, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(Uri))
            {
                return new Uri(entry.Value, UriKind.RelativeOrAbsolute);
            }
            object value = Activator.CreateInstance(type);
            foreach (PropertyInfo field in Fields(type))
            {
                XElement element = entry.Element(c + field.Name);
                if (element == null)
                {
                    continue;
                }
                if (field.PropertyType == typeof(Stream))
                {
                    field.SetValue(value, new MemoryStream(Convert.FromBase64String(element.Value)), null);
                }
                else if (field.PropertyType == typeof(Uri))
                {
                    field.SetValue(value, new Uri(element.Value, UriKind.RelativeOrAbsolute), null);
                }
                else
                {
                    field.SetValue(value, element.Value, null);
                }
            }
            return value;
        }
    }

    /// <summary>The user's contact folder.</summary>
    public class ContactManager
    {
        public const string Extension = ".contact";

        public ContactManager()
        {
            string path = Environment.GetEnvironmentVariable("CONTACTS_STORE");
            if (string.IsNullOrEmpty(path))
            {
                path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Contacts");
            }
            Directory.CreateDirectory(path);
            RootDirectory = path;
        }

        public string RootDirectory { get; private set; }

        public IEnumerable<Contact> GetContactCollection()
        {
            List<Contact> contacts = new List<Contact>();
            foreach (string file in Directory.GetFiles(RootDirectory, "*" + Extension).OrderBy(f => f))
            {
                try
                {
                    contacts.Add(Contact.Load(file));
                }
                catch (System.Xml.XmlException)
                {
                    // A file that is not a contact is passed over, as Windows Contacts does.
                }
            }
            return contacts;
        }

        public bool TryGetContact(string id, out Contact contact)
        {
            contact = null;
            string path = System.IO.Path.Combine(RootDirectory, id + Extension);
            if (string.IsNullOrEmpty(id) || id.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path))
            {
                return false;
            }
            contact = Contact.Load(path);
            return true;
        }

        public Contact GetContact(string id)
        {
            Contact contact;
            if (!TryGetContact(id, out contact))
            {
                throw new ArgumentException("No contact has the id " + id);
            }
            return contact;
        }

        /// <summary>Stores a new contact and gives it its id and file.</summary>
        public void AddContactByRef(ref Contact contact)
        {
            contact.Id = Guid.NewGuid().ToString("D");
            contact.Path = System.IO.Path.Combine(RootDirectory, contact.Id + Extension);
            contact.CommitChanges();
        }

        public bool Remove(string id)
        {
            Contact contact;
            if (!TryGetContact(id, out contact))
            {
                return false;
            }
            File.Delete(contact.Path);
            return true;
        }
    }
}
