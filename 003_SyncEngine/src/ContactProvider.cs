/*
 * Builds an identifying string for a contact record by trying sources in a fixed order: the
 * default name's formatted text, then an email address, then a phone number, and finally the
 * contact ID. Each stage runs only while the string so far is null or empty, so the first source
 * that yields text decides the result. The abstract class supplies this method to its generic sync
 * base, and its constructor passes the provider's own uri straight to that base.
 */
using System;
using System.Collections;

using BraraRo;
using Microsoft.Communications.Contacts;

namespace SyncEngine
{
    public abstract class ContactProvider : GenericSyncProvider<BraraRo.ContactRecord>
    {
        public ContactProvider(String uri) : base(uri) { }

        // This is called to generate the uri of the Item
        protected override String GetItemUri(BraraRo.ContactRecord contactRecord)
        {
            // Starting empty lets every later stage test only String.IsNullOrEmpty, which also
            // treats a null FormattedName as missing; a record with DefaultName set but
            // FormattedName null therefore falls through to email.
            String uri = String.Empty;

            // The value generated must be unique for each item
            if (contactRecord.DefaultName != null)
            {
                // A non-empty FormattedName wins; when it is empty, email and phone are consulted.
                uri = contactRecord.DefaultName.FormattedName;
            }
            if (String.IsNullOrEmpty(uri) && contactRecord.EmailAddresses != null && contactRecord.EmailAddresses.Count > 0)
            {
                LabelProperty preferred = new LabelProperty("Preferred");
                LabelProperty personal = new LabelProperty("Personal");
                LabelProperty business = new LabelProperty("Business");

                // Only the out value of TryGetValue matters here. The else-if chain stops at the
                // first label whose list is non-empty, leaving propEmail pointing at that list. A
                // label found with an empty list fails the Count test, and the next lookup
                // overwrites propEmail. For example, if Preferred has no addresses and Personal
                // has two, the first Personal address is used.
                ArrayList propEmail = null;
                if (contactRecord.EmailAddresses.TryGetValue(preferred, out propEmail) && propEmail.Count > 0)
                {
                }
                else if (contactRecord.EmailAddresses.TryGetValue(personal, out propEmail) && propEmail.Count > 0)
                {
                }
                else if (contactRecord.EmailAddresses.TryGetValue(business, out propEmail) && propEmail.Count > 0)
                {
                }
                // If no listed label has an address, uri stays empty and phone numbers or
                // ContactID are tried next.
                if (propEmail != null && propEmail.Count > 0)
                    uri = ((EmailAddress)propEmail[0]).Address;

            }
            if (String.IsNullOrEmpty(uri) && contactRecord.PhoneNumbers != null && contactRecord.PhoneNumbers.Count > 0)
            {
                LabelProperty preferred = new LabelProperty("Preferred");
                LabelProperty cellular = new LabelProperty("Cellular");
                LabelProperty personal = new LabelProperty("Personal");
                LabelProperty business = new LabelProperty("Business");
                LabelProperty pager = new LabelProperty("Pager");
                LabelProperty car = new LabelProperty("Car");
                LabelProperty preferred_voice = new LabelProperty("Preferred", "Voice");

                // The same first-non-empty rule applies to phone numbers, tried in this order:
                // Preferred, Cellular, Personal, Business, Pager, Car, then the two-part Preferred
                // and Voice label.
                ArrayList propPhoneNumbers = null;
                if (contactRecord.PhoneNumbers.TryGetValue(preferred, out propPhoneNumbers) && propPhoneNumbers.Count > 0)
                {
                }
                else if (contactRecord.PhoneNumbers.TryGetValue(cellular, out propPhoneNumbers) && propPhoneNumbers.Count > 0)
                {
                }
                else if (contactRecord.PhoneNumbers.TryGetValue(personal, out propPhoneNumbers) && propPhoneNumbers.Count > 0)
                {
                }
                else if (contactRecord.PhoneNumbers.TryGetValue(business, out propPhoneNumbers) && propPhoneNumbers.Count > 0)
                {
                }
                else if (contactRecord.PhoneNumbers.TryGetValue(pager, out propPhoneNumbers) && propPhoneNumbers.Count > 0)
                {
                }
                else if (contactRecord.PhoneNumbers.TryGetValue(car, out propPhoneNumbers) && propPhoneNumbers.Count > 0)
                {
                }
                else if (contactRecord.PhoneNumbers.TryGetValue(preferred_voice, out propPhoneNumbers) && propPhoneNumbers.Count > 0)
                {
                }
                // If no listed label has a number, uri stays empty and ContactID is used below.
                if (propPhoneNumbers != null && propPhoneNumbers.Count > 0)
                    uri = ((PhoneNumber)propPhoneNumbers[0]).Number;


            }
            if (String.IsNullOrEmpty(uri))
            {
                // Used when name, email addresses and phone numbers yield no value.
                uri = contactRecord.ContactID.ToString();
            }
            // Whichever stage first produced non-empty text is returned as is; values from
            // different stages are never combined.
            return uri;
        }
    }
}
