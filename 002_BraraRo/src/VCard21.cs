using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Communications.Contacts;
using QP = QuotedPrintable.QuotedPrintable;

namespace BraraRo
{
    /// <summary>
    /// vCard 2.1 reading and writing of a contact. The contact's labels (Personal, Business,
    /// Cellular, ...) travel as vCard types (HOME, WORK, CELL, ...); a label with no vCard type is
    /// written as itself. Properties that have no place in the contact are kept in
    /// UnsupportedFields and written back unchanged.
    /// </summary>
    public class VCard21
    {
        /// <summary>One vCard line: NAME;PARAM;PARAM:VALUE, with the value decoded.</summary>
        public class _Property
        {
            public string Name = string.Empty;
            public List<string> Parameters = new List<string>();
            public string Value = string.Empty;

            public override string ToString()
            {
                return Name + string.Concat(Parameters.Select(p => ";" + p)) + ":" + Value;
            }
        }

        private const string BirthdayLabel = "wab:Birthday";
        private const string AnniversaryLabel = "wab:Anniversary";
        private const string PhotoLabel = "UserTile";

        // contact label <-> vCard type
        private static readonly string[,] TypeNames =
        {
            { "Personal", "HOME" }, { "Business", "WORK" }, { "Preferred", "PREF" }, { "Cellular", "CELL" },
            { "Voice", "VOICE" }, { "Fax", "FAX" }, { "Pager", "PAGER" }, { "Car", "CAR" }, { "ISDN", "ISDN" },
            { "Video", "VIDEO" }, { "Modem", "MODEM" }, { "BBS", "BBS" }, { "Message", "MSG" }, { "Postal", "POSTAL" },
            { "Parcel", "PARCEL" }, { "Domestic", "DOM" }, { "International", "INTL" }
        };

        private static string TypeOf(string label)
        {
            for (int i = 0; i < TypeNames.GetLength(0); i++)
            {
                if (string.Equals(TypeNames[i, 0], label, StringComparison.OrdinalIgnoreCase))
                {
                    return TypeNames[i, 1];
                }
            }
            return label;
        }

        private static string LabelOf(string type)
        {
            for (int i = 0; i < TypeNames.GetLength(0); i++)
            {
                if (string.Equals(TypeNames[i, 1], type, StringComparison.OrdinalIgnoreCase))
                {
                    return TypeNames[i, 0];
                }
            }
            return type;
        }

        #region Reading
        public static bool VCard2ContactRecord(string[] vcard, ref ContactRecord contact)
        {
            try
            {
                if (contact == null)
                {
                    contact = new ContactRecord();
                }
                bool inCard = false;
                foreach (_Property property in Parse(vcard))
                {
                    if (property.Name == "BEGIN")
                    {
                        inCard = true;
                    }
                    else if (property.Name == "END")
                    {
                        break;
                    }
                    else if (inCard && property.Name != "VERSION")
                    {
                        Read(contact, property);
                    }
                }
                return inCard;
            }
            catch (Exception ex)
            {
                TelriRen.Log.WriteLog("VCard21", TelriRen.Level.Error, "VCard2ContactRecord, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>Unfolds the lines (folded whitespace and QUOTED-PRINTABLE soft breaks) and decodes each value.</summary>
        private static List<_Property> Parse(IEnumerable<string> vcard)
        {
            List<string> lines = new List<string>();
            foreach (string raw in vcard.SelectMany(l => (l ?? string.Empty).Replace("\r\n", "\n").Split('\n')))
            {
                if (lines.Count > 0 && lines[lines.Count - 1].EndsWith("=") && lines[lines.Count - 1].ToUpperInvariant().Contains("QUOTED-PRINTABLE"))
                {
                    lines[lines.Count - 1] = lines[lines.Count - 1].Substring(0, lines[lines.Count - 1].Length - 1) + raw;
                }
                else if (lines.Count > 0 && (raw.StartsWith(" ") || raw.StartsWith("\t")))
                {
                    lines[lines.Count - 1] += raw.Substring(1);
                }
                else if (raw.Length > 0)
                {
                    lines.Add(raw);
                }
            }
            List<_Property> properties = new List<_Property>();
            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                _Property property = new _Property();
                string[] head = line.Substring(0, colon).Split(';');
                property.Name = head[0].Trim().ToUpperInvariant();
                property.Parameters.AddRange(head.Skip(1).Where(p => p.Length > 0));
                string value = line.Substring(colon + 1);
                if (property.Parameters.Any(p => p.ToUpperInvariant().EndsWith("QUOTED-PRINTABLE")))
                {
                    value = QP.Decode(value);
                    property.Parameters.RemoveAll(p => p.ToUpperInvariant().StartsWith("ENCODING=") || p.ToUpperInvariant() == "QUOTED-PRINTABLE" || p.ToUpperInvariant().StartsWith("CHARSET="));
                }
                property.Value = value;
                properties.Add(property);
            }
            return properties;
        }

        /// <summary>The contact labels of a property's types (TYPE=HOME or HOME alike); INTERNET and encodings are not labels.</summary>
        private static LabelProperty Labels(_Property property)
        {
            List<string> labels = new List<string>();
            foreach (string parameter in property.Parameters)
            {
                string upper = parameter.ToUpperInvariant();
                if (upper.StartsWith("ENCODING=") || upper.StartsWith("CHARSET=") || upper == "BASE64" || upper == "INTERNET" || upper.StartsWith("VALUE="))
                {
                    continue;
                }
                foreach (string type in (upper.StartsWith("TYPE=") ? parameter.Substring(5) : parameter).Split(','))
                {
                    labels.Add(LabelOf(type.Trim()));
                }
            }
            return new LabelProperty(labels.ToArray());
        }

        private static string[] Parts(string value, int count)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length && value[i + 1] == ';')
                {
                    current.Append(';');
                    i++;
                }
                else if (value[i] == ';')
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(value[i]);
                }
            }
            parts.Add(current.ToString());
            while (parts.Count < count)
            {
                parts.Add(string.Empty);
            }
            return parts.ToArray();
        }

        private static void Read(ContactRecord contact, _Property property)
        {
            string value = property.Value;
            switch (property.Name)
            {
                case "N":
                    {
                        string[] n = Parts(value, 5);
                        NameBuilder name = new NameBuilder(contact.DefaultName);
                        name.FamilyName = n[0];
                        name.GivenName = n[1];
                        name.MiddleName = n[2];
                        name.Prefix = n[3];
                        name.Suffix = n[4];
                        contact.DefaultName = name.ToName();
                    }
                    break;
                case "FN":
                    {
                        NameBuilder name = new NameBuilder(contact.DefaultName);
                        name.FormattedName = value;
                        contact.DefaultName = name.ToName();
                    }
                    break;
                case "NICKNAME":
                    {
                        NameBuilder name = new NameBuilder(contact.DefaultName);
                        name.Nickname = value;
                        contact.DefaultName = name.ToName();
                    }
                    break;
                case "TEL":
                    contact.AddPhoneNumber(Labels(property), new PhoneNumber(value));
                    break;
                case "EMAIL":
                    contact.AddEmailAddress(Labels(property), new EmailAddress(value, "SMTP"));
                    break;
                case "ADR":
                    {
                        string[] a = Parts(value, 7);
                        PhysicalAddressBuilder address = new PhysicalAddressBuilder();
                        address.POBox = a[0];
                        address.ExtendedAddress = a[1];
                        address.Street = a[2];
                        address.City = a[3];
                        address.State = a[4];
                        address.ZipCode = a[5];
                        address.Country = a[6];
                        contact.AddPhysicalAddress(Labels(property), address.ToPhysicalAddress());
                    }
                    break;
                case "URL":
                    contact.AddUrl(Labels(property), value);
                    break;
                case "NOTE":
                    contact.AddNotes(null, value);
                    break;
                case "BDAY":
                case "X-ANNIVERSARY":
                    {
                        DateTime date;
                        if (DateTime.TryParseExact(value.Replace("-", string.Empty).Substring(0, Math.Min(8, value.Replace("-", string.Empty).Length)), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        {
                            contact.AddDate(new LabelProperty(property.Name == "BDAY" ? BirthdayLabel : AnniversaryLabel), date);
                        }
                    }
                    break;
                case "ORG":
                case "TITLE":
                case "ROLE":
                case "X-PROFESSION":
                    {
                        LabelProperty label = new LabelProperty(ContactRecord.DefaultPositionLabel);
                        ArrayList positions;
                        PositionBuilder position = new PositionBuilder(contact.Positions.TryGetValue(label, out positions) && positions.Count > 0 ? (Position)positions[0] : default(Position));
                        if (property.Name == "ORG")
                        {
                            string[] org = Parts(value, 3);
                            position.Company = org[0];
                            position.Department = org[1];
                            position.Office = org[2];
                        }
                        else if (property.Name == "TITLE")
                        {
                            position.JobTitle = value;
                        }
                        else if (property.Name == "ROLE")
                        {
                            position.Role = value;
                        }
                        else
                        {
                            position.Profession = value;
                        }
                        if (positions != null)
                        {
                            positions.Clear();
                        }
                        contact.AddPosition(label, position.ToPosition());
                    }
                    break;
                case "PHOTO":
                    if (property.Parameters.Any(p => p.ToUpperInvariant().Contains("BASE64")))
                    {
                        PhotoBuilder photo = new PhotoBuilder();
                        photo.Value = new MemoryStream(Convert.FromBase64String(value));
                        photo.ValueType = "image/jpeg";
                        contact.AddPhoto(new LabelProperty(PhotoLabel), photo.ToPhoto());
                    }
                    break;
                case "X-IM":
                    contact.AddIMAddress(new LabelProperty(ContactRecord.DefaultIMAddressLabel), new IMAddress(value, property.Parameters.FirstOrDefault() ?? string.Empty));
                    break;
                case "MAILER":
                    contact.Mailer = value;
                    break;
                case "X-SPOUSE":
                    contact.Spouse = value;
                    break;
                case "X-GENDER":
                    Gender gender;
                    if (Enum.TryParse(value, out gender))
                    {
                        contact.Gender = gender;
                    }
                    break;
                default:
                    contact.UnsupportedFields.Add(property);
                    break;
            }
        }
        #endregion

        #region Writing
        public static bool ContactRecord2VCard(ContactRecord contact, ref List<string> vcard)
        {
            try
            {
                if (vcard == null)
                {
                    vcard = new List<string>();
                }
                vcard.Add("BEGIN:VCARD");
                vcard.Add("VERSION:2.1");
                Name name = contact.DefaultName;
                vcard.Add(Line("N", null, Join(name.FamilyName, name.GivenName, name.MiddleName, name.Prefix, name.Suffix)));
                vcard.Add(Line("FN", null, name.FormattedName));
                if (!string.IsNullOrEmpty(name.Nickname))
                {
                    vcard.Add(Line("NICKNAME", null, name.Nickname));
                }
                foreach (KeyValuePair<LabelProperty, ArrayList> entry in contact.PhoneNumbers)
                {
                    foreach (PhoneNumber number in entry.Value)
                    {
                        vcard.Add(Line("TEL", Types(entry.Key), number.Number));
                    }
                }
                foreach (KeyValuePair<LabelProperty, ArrayList> entry in contact.EmailAddresses)
                {
                    foreach (EmailAddress address in entry.Value)
                    {
                        vcard.Add(Line("EMAIL", new[] { "INTERNET" }.Concat(Types(entry.Key)), address.Address));
                    }
                }
                foreach (KeyValuePair<LabelProperty, ArrayList> entry in contact.Addresses)
                {
                    foreach (PhysicalAddress address in entry.Value)
                    {
                        vcard.Add(Line("ADR", Types(entry.Key), Join(address.POBox, address.ExtendedAddress, address.Street, address.City, address.State, address.ZipCode, address.Country)));
                    }
                }
                foreach (KeyValuePair<LabelProperty, ArrayList> entry in contact.Urls)
                {
                    foreach (object url in entry.Value)
                    {
                        vcard.Add(Line("URL", Types(entry.Key), url.ToString()));
                    }
                }
                foreach (KeyValuePair<LabelProperty, ArrayList> entry in contact.Positions)
                {
                    foreach (Position position in entry.Value)
                    {
                        if (!string.IsNullOrEmpty(position.Company) || !string.IsNullOrEmpty(position.Department) || !string.IsNullOrEmpty(position.Office))
                        {
                            vcard.Add(Line("ORG", null, Join(position.Company, position.Department, position.Office)));
                        }
                        AddIfSet(vcard, "TITLE", position.JobTitle);
                        AddIfSet(vcard, "ROLE", position.Role);
                        AddIfSet(vcard, "X-PROFESSION", position.Profession);
                    }
                }
                foreach (KeyValuePair<LabelProperty, DateTime> date in contact.Dates)
                {
                    if (date.Key.ContainsLabel(BirthdayLabel) || date.Key.ContainsLabel(AnniversaryLabel))
                    {
                        vcard.Add((date.Key.ContainsLabel(BirthdayLabel) ? "BDAY:" : "X-ANNIVERSARY:") + date.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                    }
                }
                foreach (KeyValuePair<LabelProperty, ArrayList> entry in contact.Notes)
                {
                    foreach (object note in entry.Value)
                    {
                        AddIfSet(vcard, "NOTE", note as string);
                    }
                }
                foreach (KeyValuePair<LabelProperty, ArrayList> entry in contact.IMAddresses)
                {
                    foreach (IMAddress address in entry.Value)
                    {
                        vcard.Add(Line("X-IM", string.IsNullOrEmpty(address.Protocol) ? null : new[] { address.Protocol }, address.Handle));
                    }
                }
                foreach (Photo photo in contact.Photos.Values)
                {
                    if (photo.Value != null)
                    {
                        MemoryStream copy = new MemoryStream();
                        photo.Value.Position = 0;
                        photo.Value.CopyTo(copy);
                        photo.Value.Position = 0;
                        vcard.Add("PHOTO;ENCODING=BASE64;TYPE=JPEG:" + Convert.ToBase64String(copy.ToArray()));
                    }
                }
                AddIfSet(vcard, "MAILER", contact.Mailer);
                AddIfSet(vcard, "X-SPOUSE", contact.Spouse);
                if (contact.Gender != Gender.Unspecified)
                {
                    vcard.Add("X-GENDER:" + contact.Gender);
                }
                foreach (_Property property in contact.UnsupportedFields)
                {
                    vcard.Add(Line(property.Name, property.Parameters, property.Value));
                }
                vcard.Add("END:VCARD");
                return true;
            }
            catch (Exception ex)
            {
                TelriRen.Log.WriteLog("VCard21", TelriRen.Level.Error, "ContactRecord2VCard, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                return false;
            }
        }

        public static bool ContactRecord2VCardFile(ContactRecord contact, string path)
        {
            List<string> vcard = new List<string>();
            if (!ContactRecord2VCard(contact, ref vcard))
            {
                return false;
            }
            File.WriteAllText(path, string.Join("\r\n", vcard) + "\r\n", Encoding.UTF8);
            return true;
        }

        private static IEnumerable<string> Types(LabelProperty label)
        {
            return label.GetLabels().Select(TypeOf);
        }

        private static string Join(params string[] parts)
        {
            return string.Join(";", parts.Select(p => (p ?? string.Empty).Replace(";", "\\;")));
        }

        private static void AddIfSet(List<string> vcard, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                vcard.Add(Line(name, null, value));
            }
        }

        /// <summary>A value that is not plain printable ASCII on one line is written QUOTED-PRINTABLE in UTF-8.</summary>
        private static string Line(string name, IEnumerable<string> parameters, string value)
        {
            value = value ?? string.Empty;
            StringBuilder sb = new StringBuilder(name);
            foreach (string parameter in parameters ?? Enumerable.Empty<string>())
            {
                sb.Append(';').Append(parameter);
            }
            if (value.Any(c => c > 126 || c < 32))
            {
                sb.Append(";CHARSET=UTF-8;ENCODING=QUOTED-PRINTABLE");
                value = QP.Encode(value);
            }
            return sb.Append(':').Append(value).ToString();
        }
        #endregion
    }
}
