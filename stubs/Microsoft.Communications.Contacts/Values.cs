// Stand-in for the Windows Contacts library (Microsoft.Communications.Contacts): the property
// values of a contact (names, numbers, addresses, ...), which are value types compared field by
// field, their builders, and the labels.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Communications.Contacts
{
    public enum Gender { Unspecified = 0, Female = 1, Male = 2, Unknown = Unspecified }

    /// <summary>A property that does not fit the contact schema.</summary>
    public class SchemaException : Exception
    {
        public SchemaException(string message) : base(message) { }
    }

    internal static class ValueText
    {
        /// <summary>A value as text: a stream by its bytes, anything else by ToString.</summary>
        public static string Of(object value)
        {
            Stream stream = value as Stream;
            if (stream == null)
            {
                return value == null ? null : value.ToString();
            }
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

        public static bool Same(object[] a, object[] b, StringComparison comparison)
        {
            return a.Zip(b, (x, y) => string.Equals(Of(x) ?? string.Empty, Of(y) ?? string.Empty, comparison)).All(s => s);
        }

        public static int Hash(object[] values)
        {
            return values.Aggregate(17, (hash, v) => hash * 31 + (Of(v) ?? string.Empty).GetHashCode());
        }
    }

    /// <summary>A property value of reference type, compared field by field.</summary>
    public abstract class ContactValue
    {
        internal abstract object[] Values { get; }

        public bool Equals(ContactValue other, StringComparison comparison)
        {
            return !ReferenceEquals(other, null) && other.GetType() == GetType() && ValueText.Same(Values, other.Values, comparison);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ContactValue, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return ValueText.Hash(Values);
        }

        public static bool operator ==(ContactValue a, ContactValue b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ContactValue a, ContactValue b)
        {
            return !(a == b);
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

        internal override object[] Values { get { return new object[] { FormattedName, Phonetic, Prefix, PersonalTitle, FamilyName, MiddleName, GivenName, Generation, Suffix, Nickname }; } }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(FormattedName))
            {
                return FormattedName;
            }
            return string.Join(" ", new[] { Prefix, GivenName, MiddleName, FamilyName, Generation, Suffix }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public class NameBuilder
    {
        public NameBuilder() { }

        public NameBuilder(Name value)
        {
            FormattedName = value.FormattedName;
            Phonetic = value.Phonetic;
            Prefix = value.Prefix;
            PersonalTitle = value.PersonalTitle;
            FamilyName = value.FamilyName;
            MiddleName = value.MiddleName;
            GivenName = value.GivenName;
            Generation = value.Generation;
            Suffix = value.Suffix;
            Nickname = value.Nickname;
        }

        public NameBuilder(string formattedName)
        {
            FormattedName = formattedName;
        }

        public NameBuilder(string formattedName, string phonetic, string prefix, string personalTitle, string familyName,
            string middleName, string givenName, string generation, string suffix, string nickname)
            : this(new Name(formattedName, phonetic, prefix, personalTitle, familyName, middleName, givenName, generation, suffix, nickname))
        {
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

        public Name ToName()
        {
            Name value = new Name();
            value.FormattedName = FormattedName;
            value.Phonetic = Phonetic;
            value.Prefix = Prefix;
            value.PersonalTitle = PersonalTitle;
            value.FamilyName = FamilyName;
            value.MiddleName = MiddleName;
            value.GivenName = GivenName;
            value.Generation = Generation;
            value.Suffix = Suffix;
            value.Nickname = Nickname;
            return value;
        }

        public static implicit operator Name(NameBuilder builder)
        {
            return builder.ToName();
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

        internal override object[] Values { get { return new object[] { Number, Alternate }; } }

        public override string ToString()
        {
            return Number;
        }
    }

    public class PhoneNumberBuilder
    {
        public PhoneNumberBuilder() { }

        public PhoneNumberBuilder(PhoneNumber value)
        {
            Number = value.Number;
            Alternate = value.Alternate;
        }

        public string Number { get; set; }
        public string Alternate { get; set; }

        public PhoneNumber ToPhoneNumber()
        {
            PhoneNumber value = new PhoneNumber();
            value.Number = Number;
            value.Alternate = Alternate;
            return value;
        }

        public static implicit operator PhoneNumber(PhoneNumberBuilder builder)
        {
            return builder.ToPhoneNumber();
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

        internal override object[] Values { get { return new object[] { Address, AddressType }; } }

        public override string ToString()
        {
            return Address;
        }
    }

    public class EmailAddressBuilder
    {
        public EmailAddressBuilder() { }

        public EmailAddressBuilder(EmailAddress value)
        {
            Address = value.Address;
            AddressType = value.AddressType;
        }

        public string Address { get; set; }
        public string AddressType { get; set; }

        public EmailAddress ToEmailAddress()
        {
            EmailAddress value = new EmailAddress();
            value.Address = Address;
            value.AddressType = AddressType;
            return value;
        }

        public static implicit operator EmailAddress(EmailAddressBuilder builder)
        {
            return builder.ToEmailAddress();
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

        internal override object[] Values { get { return new object[] { Handle, Protocol }; } }

        public override string ToString()
        {
            return Handle;
        }
    }

    public class IMAddressBuilder
    {
        public IMAddressBuilder() { }

        public IMAddressBuilder(IMAddress value)
        {
            Handle = value.Handle;
            Protocol = value.Protocol;
        }

        public string Handle { get; set; }
        public string Protocol { get; set; }

        public IMAddress ToIMAddress()
        {
            IMAddress value = new IMAddress();
            value.Handle = Handle;
            value.Protocol = Protocol;
            return value;
        }

        public static implicit operator IMAddress(IMAddressBuilder builder)
        {
            return builder.ToIMAddress();
        }
    }

    public struct PhysicalAddress
    {


        public string AddressLabel { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string POBox { get; set; }
        public string ExtendedAddress { get; set; }

        internal object[] Values { get { return new object[] { AddressLabel, Street, City, State, ZipCode, Country, POBox, ExtendedAddress }; } }

        public bool Equals(PhysicalAddress other, StringComparison comparison)
        {
            return ValueText.Same(Values, other.Values, comparison);
        }

        public override bool Equals(object obj)
        {
            return obj is PhysicalAddress && Equals((PhysicalAddress)obj, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return ValueText.Hash(Values);
        }

        public static bool operator ==(PhysicalAddress a, PhysicalAddress b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(PhysicalAddress a, PhysicalAddress b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return string.Join(" ", new[] { POBox, ExtendedAddress, Street, City, State, ZipCode, Country }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public class PhysicalAddressBuilder
    {
        public PhysicalAddressBuilder() { }

        public PhysicalAddressBuilder(PhysicalAddress value)
        {
            AddressLabel = value.AddressLabel;
            Street = value.Street;
            City = value.City;
            State = value.State;
            ZipCode = value.ZipCode;
            Country = value.Country;
            POBox = value.POBox;
            ExtendedAddress = value.ExtendedAddress;
        }

        public string AddressLabel { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string POBox { get; set; }
        public string ExtendedAddress { get; set; }

        public PhysicalAddress ToPhysicalAddress()
        {
            PhysicalAddress value = new PhysicalAddress();
            value.AddressLabel = AddressLabel;
            value.Street = Street;
            value.City = City;
            value.State = State;
            value.ZipCode = ZipCode;
            value.Country = Country;
            value.POBox = POBox;
            value.ExtendedAddress = ExtendedAddress;
            return value;
        }

        public static implicit operator PhysicalAddress(PhysicalAddressBuilder builder)
        {
            return builder.ToPhysicalAddress();
        }
    }

    public struct Position
    {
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

        internal object[] Values { get { return new object[] { Organization, Role, Company, Department, Office, JobTitle, Profession }; } }

        public bool Equals(Position other, StringComparison comparison)
        {
            return ValueText.Same(Values, other.Values, comparison);
        }

        public override bool Equals(object obj)
        {
            return obj is Position && Equals((Position)obj, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return ValueText.Hash(Values);
        }

        public static bool operator ==(Position a, Position b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Position a, Position b)
        {
            return !a.Equals(b);
        }
    }

    public class PositionBuilder
    {
        public PositionBuilder() { }

        public PositionBuilder(Position value)
        {
            Organization = value.Organization;
            Role = value.Role;
            Company = value.Company;
            Department = value.Department;
            Office = value.Office;
            JobTitle = value.JobTitle;
            Profession = value.Profession;
        }

        public PositionBuilder(string organization, string role, string company, string department, string office, string jobTitle, string profession)
            : this(new Position(organization, role, company, department, office, jobTitle, profession))
        {
        }

        public string Organization { get; set; }
        public string Role { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string Office { get; set; }
        public string JobTitle { get; set; }
        public string Profession { get; set; }

        public Position ToPosition()
        {
            Position value = new Position();
            value.Organization = Organization;
            value.Role = Role;
            value.Company = Company;
            value.Department = Department;
            value.Office = Office;
            value.JobTitle = JobTitle;
            value.Profession = Profession;
            return value;
        }

        public static implicit operator Position(PositionBuilder builder)
        {
            return builder.ToPosition();
        }
    }

    public struct Photo
    {


        public Stream Value { get; set; }
        public string ValueType { get; set; }
        public Uri Url { get; set; }

        internal object[] Values { get { return new object[] { Value, ValueType, Url }; } }

        public bool Equals(Photo other, StringComparison comparison)
        {
            return ValueText.Same(Values, other.Values, comparison);
        }

        public override bool Equals(object obj)
        {
            return obj is Photo && Equals((Photo)obj, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return ValueText.Hash(Values);
        }

        public static bool operator ==(Photo a, Photo b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Photo a, Photo b)
        {
            return !a.Equals(b);
        }
    }

    public class PhotoBuilder
    {
        public PhotoBuilder() { }

        public PhotoBuilder(Photo value)
        {
            Value = value.Value;
            ValueType = value.ValueType;
            Url = value.Url;
        }

        public Stream Value { get; set; }
        public string ValueType { get; set; }
        public Uri Url { get; set; }

        public Photo ToPhoto()
        {
            Photo value = new Photo();
            value.Value = Value;
            value.ValueType = ValueType;
            value.Url = Url;
            return value;
        }

        public static implicit operator Photo(PhotoBuilder builder)
        {
            return builder.ToPhoto();
        }
    }

    public struct Person
    {
        private string _Name;

        public Person(string name)
            : this()
        {
            Name = name;
        }

        public Person(string name, string personId)
            : this()
        {
            Name = name;
            PersonId = personId;
        }

        /// <summary>Empty for a person the contact does not have, as the converters read it.</summary>
        public string Name
        {
            get { return _Name ?? string.Empty; }
            set { _Name = value; }
        }
        public string PersonId { get; set; }

        internal object[] Values { get { return new object[] { Name, PersonId }; } }

        public bool Equals(Person other, StringComparison comparison)
        {
            return ValueText.Same(Values, other.Values, comparison);
        }

        public override bool Equals(object obj)
        {
            return obj is Person && Equals((Person)obj, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return ValueText.Hash(Values);
        }

        public static bool operator ==(Person a, Person b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Person a, Person b)
        {
            return !(a == b);
        }
    }

    public struct Certificate
    {


        public Stream Value { get; set; }
        public string ValueType { get; set; }
        public Stream Thumbprint { get; set; }

        internal object[] Values { get { return new object[] { Value, ValueType, Thumbprint }; } }

        public bool Equals(Certificate other, StringComparison comparison)
        {
            return ValueText.Same(Values, other.Values, comparison);
        }

        public override bool Equals(object obj)
        {
            return obj is Certificate && Equals((Certificate)obj, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return ValueText.Hash(Values);
        }

        public static bool operator ==(Certificate a, Certificate b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Certificate a, Certificate b)
        {
            return !(a == b);
        }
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
