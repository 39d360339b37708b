// Stand-in for the Windows Contacts library (Microsoft.Communications.Contacts): the property
// values of a contact (names, numbers, addresses, ...) and their builders, and the labels.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Microsoft.Communications.Contacts
{
    public enum Gender { Unspecified = 0, Female = 1, Male = 2, Unknown = Unspecified }

    /// <summary>A property that does not fit the contact schema.</summary>
    public class SchemaException : Exception
    {
        public SchemaException(string message) : base(message) { }
    }

    /// <summary>Base of the property values: equal when all their public properties are.</summary>
    public abstract class ContactValue
    {
        internal PropertyInfo[] Fields
        {
            get { return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToArray(); }
        }

        internal void CopyFrom(object source)
        {
            foreach (PropertyInfo field in Fields)
            {
                PropertyInfo from = source.GetType().GetProperty(field.Name);
                if (from != null)
                {
                    field.SetValue(this, from.GetValue(source, null), null);
                }
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || Family(obj.GetType()) != Family(GetType()))
            {
                return false;
            }
            foreach (PropertyInfo field in Fields)
            {
                if (!Equals(Text(field.GetValue(this, null)), Text(field.GetValue(obj, null))))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Equal when all their text fields are, compared as given.</summary>
        public bool Equals(ContactValue other, StringComparison comparison)
        {
            return other != null && Family(other.GetType()) == Family(GetType())
                && Fields.All(field => string.Equals(Text(field.GetValue(this, null)), Text(field.GetValue(other, null)), comparison));
        }

        public override int GetHashCode()
        {
            return Fields.Aggregate(17, (hash, field) => hash * 31 + (Text(field.GetValue(this, null)) ?? string.Empty).GetHashCode());
        }

        /// <summary>A builder is the same kind of value as what it builds.</summary>
        private static Type Family(Type type)
        {
            while (type.BaseType != typeof(ContactValue))
            {
                type = type.BaseType;
            }
            return type;
        }

        internal static string Text(object value)
        {
            if (value is Stream)
            {
                Stream stream = (Stream)value;
                long position = stream.CanSeek ? stream.Position : 0;
                MemoryStream copy = new MemoryStream();
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                stream.CopyTo(copy);
                if (stream.CanSeek)
                {
                    stream.Position = position;
                }
                return Convert.ToBase64String(copy.ToArray());
            }
            return value == null ? null : value.ToString();
        }
    }

    public class Name : ContactValue
    {
        public Name() { }

        public Name(string formattedName)
        {
            FormattedName = formattedName;
        }

        public Name(string formattedName, string phonetic, string prefix, string personalTitle, string familyName,
            string middleName, string givenName, string generation, string suffix, string nickname)
        {
            FormattedName = formattedName; Phonetic = phonetic; Prefix = prefix; PersonalTitle = personalTitle;
            FamilyName = familyName; MiddleName = middleName; GivenName = givenName; Generation = generation;
            Suffix = suffix; Nickname = nickname;
        }

        public string FormattedName { get; set; }
        public string Phonetic { get; set; }
        public string Prefix { get; set; }
        public string PersonalTitle { get; set; }
        public string FamilyName { get; set; }
        public string MiddleName { get; set; }
        public string GivenName { get; set; }
        public string Generation { get; set; }
        public string Suffix { get; set; }
        public string Nickname { get; set; }

        /// <summary>The formatted name, else the parts that are set, joined by spaces.</summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(FormattedName))
            {
                return FormattedName;
            }
            return string.Join(" ", new[] { Prefix, GivenName, MiddleName, FamilyName, Generation, Suffix }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public class NameBuilder : Name
    {
        public NameBuilder() { }

        public NameBuilder(string formattedName) : base(formattedName) { }

        public NameBuilder(Name name)
        {
            if (name != null)
            {
                CopyFrom(name);
            }
        }

        public NameBuilder(string formattedName, string phonetic, string prefix, string personalTitle, string familyName,
            string middleName, string givenName, string generation, string suffix, string nickname)
            : base(formattedName, phonetic, prefix, personalTitle, familyName, middleName, givenName, generation, suffix, nickname) { }

        public Name ToName()
        {
            Name name = new Name();
            name.CopyFrom(this);
            return name;
        }
    }

    public class PhoneNumber : ContactValue
    {
        public PhoneNumber() { }

        public PhoneNumber(string number)
        {
            Number = number;
        }

        public PhoneNumber(string number, string alternate)
        {
            Number = number;
            Alternate = alternate;
        }

        public string Number { get; set; }
        public string Alternate { get; set; }

        public override string ToString()
        {
            return Number;
        }
    }

    public class PhoneNumberBuilder : PhoneNumber
    {
        public PhoneNumberBuilder() { }

        public PhoneNumberBuilder(PhoneNumber number)
        {
            if (number != null)
            {
                CopyFrom(number);
            }
        }

        public PhoneNumber ToPhoneNumber()
        {
            return new PhoneNumber(Number, Alternate);
        }
    }

    public class EmailAddress : ContactValue
    {
        public EmailAddress() { }

        public EmailAddress(string address)
        {
            Address = address;
        }

        public EmailAddress(string address, string addressType)
        {
            Address = address;
            AddressType = addressType;
        }

        public string Address { get; set; }
        public string AddressType { get; set; }

        public override string ToString()
        {
            return Address;
        }
    }

    public class EmailAddressBuilder : EmailAddress
    {
        public EmailAddressBuilder() { }

        public EmailAddressBuilder(EmailAddress address)
        {
            if (address != null)
            {
                CopyFrom(address);
            }
        }

        public EmailAddress ToEmailAddress()
        {
            return new EmailAddress(Address, AddressType);
        }
    }

    public class IMAddress : ContactValue
    {
        public IMAddress() { }

        public IMAddress(string handle)
        {
            Handle = handle;
        }

        public IMAddress(string handle, string protocol)
        {
            Handle = handle;
            Protocol = protocol;
        }

        public string Handle { get; set; }
        public string Protocol { get; set; }

        public override string ToString()
        {
            return Handle;
        }
    }

    public class IMAddressBuilder : IMAddress
    {
        public IMAddressBuilder() { }

        public IMAddressBuilder(IMAddress address)
        {
            if (address != null)
            {
                CopyFrom(address);
            }
        }

        public IMAddress ToIMAddress()
        {
            return new IMAddress(Handle, Protocol);
        }
    }

    public class PhysicalAddress : ContactValue
    {
        public string AddressLabel { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string POBox { get; set; }
        public string ExtendedAddress { get; set; }

        public override string ToString()
        {
            return string.Join(" ", new[] { POBox, ExtendedAddress, Street, City, State, ZipCode, Country }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public class PhysicalAddressBuilder : PhysicalAddress
    {
        public PhysicalAddressBuilder() { }

        public PhysicalAddressBuilder(PhysicalAddress address)
        {
            if (address != null)
            {
                CopyFrom(address);
            }
        }

        public PhysicalAddress ToPhysicalAddress()
        {
            PhysicalAddress address = new PhysicalAddress();
            address.CopyFrom(this);
            return address;
        }
    }

    public class Position : ContactValue
    {
        public Position() { }

        public Position(string organization, string role, string company, string department, string office, string jobTitle, string profession)
        {
            Organization = organization; Role = role; Company = company; Department = department;
            Office = office; JobTitle = jobTitle; Profession = profession;
        }

        public string Organization { get; set; }
        public string Role { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string Office { get; set; }
        public string JobTitle { get; set; }
        public string Profession { get; set; }
    }

    public class PositionBuilder : Position
    {
        public PositionBuilder() { }

        public PositionBuilder(Position position)
        {
            if (position != null)
            {
                CopyFrom(position);
            }
        }

        public PositionBuilder(string organization, string role, string company, string department, string office, string jobTitle, string profession)
            : base(organization, role, company, department, office, jobTitle, profession) { }

        public Position ToPosition()
        {
            Position position = new Position();
            position.CopyFrom(this);
            return position;
        }
    }

    public class Photo : ContactValue
    {
        public Stream Value { get; set; }
        public string ValueType { get; set; }
        public Uri Url { get; set; }
    }

    public class PhotoBuilder : Photo
    {
        public PhotoBuilder() { }

        public PhotoBuilder(Photo photo)
        {
            if (photo != null)
            {
                CopyFrom(photo);
            }
        }

        public Photo ToPhoto()
        {
            Photo photo = new Photo();
            photo.CopyFrom(this);
            return photo;
        }
    }

    public class Person : ContactValue
    {
        public Person() { }

        public Person(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string PersonId { get; set; }
    }

    public class Certificate : ContactValue
    {
        public Stream Value { get; set; }
        public string ValueType { get; set; }
        public Stream Thumbprint { get; set; }
    }

    /// <summary>The standard labels of the Windows Contacts schema.</summary>
    public static class Labels
    {
        public static class PhoneNumber
        {
            public const string Voice = "Voice";
            public const string Cellular = "Cellular";
            public const string Fax = "Fax";
            public const string Pager = "Pager";
            public const string Personal = "Personal";
            public const string Business = "Business";
        }

        public static class Address
        {
            public const string Personal = "Personal";
            public const string Business = "Business";
            public const string Postal = "Postal";
        }

        public static class Email
        {
            public const string Personal = "Personal";
            public const string Business = "Business";
            public const string Preferred = "Preferred";
        }

        public static class Url
        {
            public const string Personal = "Personal";
            public const string Business = "Business";
        }

        public static class Image
        {
            public const string UserTile = "UserTile";
        }
    }
}
