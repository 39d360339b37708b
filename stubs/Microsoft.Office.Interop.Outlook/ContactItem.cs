// Stand-in for Outlook's interop library (Microsoft.Office.Interop.Outlook): a contact item with
// the properties the converters read and write. Dates that are not set hold Outlook's "none"
// date, 4501-01-01. The picture is kept as an attachment named ContactPicture.jpg.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    [Serializable]
    public class ContactItem : OutlookItem
    {
        /// <summary>Outlook's value for a date that is not set.</summary>
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private readonly Attachments attachments = new Attachments();

        public ContactItem()
        {
            Anniversary = NoDate;
            Birthday = NoDate;
        }

        /// <summary>As Outlook does, a contact with name parts is saved with the full name they make.</summary>
        public override void Save()
        {
            string parts = string.Join(" ", new[] { FirstName, MiddleName, LastName, Suffix }.Where(p => !string.IsNullOrEmpty(p)));
            if (parts.Length > 0)
            {
                FullName = parts;
            }
            base.Save();
        }

        public DateTime Anniversary { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public DateTime Birthday { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessAddress { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string BusinessAddressPostOfficeBox { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string BusinessHomePage { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string Email1Address { get; set; }
        public string Email1AddressType { get; set; }
        public string Email1DisplayName { get; set; }
        public string Email2Address { get; set; }
        public string Email2AddressType { get; set; }
        public string Email2DisplayName { get; set; }
        public string Email3Address { get; set; }
        public string Email3AddressType { get; set; }
        public string Email3DisplayName { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public OlGender Gender { get; set; }
        public string Hobby { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeAddress { get; set; }
        public string HomeAddressCity { get; set; }
        public string HomeAddressCountry { get; set; }
        public string HomeAddressPostOfficeBox { get; set; }
        public string HomeAddressPostalCode { get; set; }
        public string HomeAddressState { get; set; }
        public string HomeAddressStreet { get; set; }
        public string HomeFaxNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string IMAddress { get; set; }
        public string ISDNNumber { get; set; }
        public string Initials { get; set; }
        public string JobTitle { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Mileage { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string NickName { get; set; }
        public string OfficeLocation { get; set; }
        public string OrganizationalIDNumber { get; set; }
        public string OtherAddress { get; set; }
        public string OtherAddressCity { get; set; }
        public string OtherAddressCountry { get; set; }
        public string OtherAddressPostOfficeBox { get; set; }
        public string OtherAddressPostalCode { get; set; }
        public string OtherAddressState { get; set; }
        public string OtherAddressStreet { get; set; }
        public string OtherFaxNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerNumber { get; set; }
        public string PersonalHomePage { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string Profession { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string ReferredBy { get; set; }
        public string Spouse { get; set; }
        public string Suffix { get; set; }
        public string TTYTDDTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string Title { get; set; }
        public string User1 { get; set; }
        public string User2 { get; set; }
        public string User3 { get; set; }
        public string User4 { get; set; }

        public Attachments Attachments { get { return attachments; } }

        public bool HasPicture { get; private set; }

        public void AddPicture(string path)
        {
            RemovePicture();
            Attachment picture = new Attachment();
            picture.DisplayName = "ContactPicture.jpg";
            picture.Content = File.ReadAllBytes(path);
            attachments.Add(picture);
            HasPicture = true;
        }

        public void RemovePicture()
        {
            attachments.RemoveAll(a => a.DisplayName == "ContactPicture.jpg");
            HasPicture = false;
        }
    }
}
