/*
 * Converts contacts both ways between a Google Data contact entry, held in
 * CGoogleContact.m_ContactEntry together with a local photo path in m_strPhotoPath, and a
 * ContactRecord. CGoogleContact2ContactRecord empties and rebuilds each field of the record from
 * the entry, adding a null-labelled placeholder where Google had nothing usable.
 * ContactRecord2CGoogleContact walks the record's Capabilities map and edits the Google entry in
 * place, capping how many items of each type it keeps according to FromApp, and reports through
 * its dirty flag whether any edit was made, by way of SetSame. IsDirty compares two records with
 * the same per-type caps and stops at the first difference. Private helpers translate IM protocol
 * and website rel strings and test whether an item is already in a Google collection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Drawing;
using System.IO;
using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.Contacts;
using Microsoft.Communications.Contacts;
using ContactsRelationships = Google.GData.Extensions.ContactsRelationships;
using PhoneNumber = Google.GData.Extensions.PhoneNumber;
using IMAddress = Google.GData.Extensions.IMAddress;
using Capability = BraraRo.ContactRecord.Capability;
using FromApplication = BraraRo.ContactRecord.FromApplication;
using PimSync;

namespace BraraRo
{
    /// <summary>
    /// Converts contacts in both directions between the Google Data contact entry wrapped by
    /// CGoogleContact and the ContactRecord contact. All members are static, and no state is kept between
    /// calls.
    /// </summary>
    public class ConvertGoogleContact
    {
        #region const string
        // the prefix for google IM protocol
        const string GOOGLE_IM_PROTOCOL_PREFIX = "http://schemas.google.com/g/2005#";
        #endregion

        #region CGoogleContact2ContactRecord
        /// <summary>
        /// Fills acontact from gcontact and returns true once it reaches the end. Each field group
        /// is cleared first and then refilled, so values from an earlier conversion into the same
        /// record do not remain. Nothing here catches exceptions: an unparseable birthday makes
        /// DateTime.Parse throw, and a photo path that is not an absolute path makes new Uri throw,
        /// so the caller sees a failure instead of a false return. Google items whose rel or
        /// protocol has no mapping below are logged or dropped and are not carried into the record.
        /// </summary>
        public static bool CGoogleContact2ContactRecord(
            PimSync.CGoogleContact gcontact,
            ref ContactRecord acontact)
        {
            // Starts from an empty capability map, so the capability list of the record reflects
            // only what the Add calls below put back for this conversion.
            acontact.Capabilities.Clear();
            // FromApp is set to Google, while the reverse direction accepts only the local source
            // or Outlook. An ContactRecord produced here makes those limit switches throw if it is
            // passed back.
            acontact.FromApp = FromApplication.Google;

            // isExsit is one flag reused by every section: it is reset to false before each group
            // and set to true when at least one usable item was converted, and a false value at
            // the end of a group adds a placeholder entry with a null label.
            bool isExsit = false;
            // email address
            acontact.EmailAddresses.Clear();
            String strEmail = string.Empty;
            foreach (EMail em in gcontact.m_ContactEntry.Emails)
            {
                // An email with an empty address or an empty rel is skipped and does not set
                // isExsit. A skipped email counts as absent, so a contact whose only email lacks a
                // rel still receives the placeholder further down.
                if (!string.IsNullOrEmpty(em.Address) && !string.IsNullOrEmpty(em.Rel))
                {
                    isExsit = true;
                    // Rel is compared with Equals against the library constants, an exact and
                    // case-sensitive match. Home maps to Email.Personal, work to Email.Business
                    // and other to Email.Preferred; the reverse converter looks for those same
                    // three labels when it writes emails back.
                    if (em.Rel.Equals(ContactsRelationships.IsHome))
                    {
                        // The label array holds one label, and the same string is stored as
                        // AddressType, so the label key and the address type of each converted
                        // email always agree.
                        string[] sLabel = { Microsoft.Communications.Contacts.Labels.Email.Personal };
                        LabelProperty labelKey = new LabelProperty(sLabel);
                        EmailAddressBuilder emailValue = new EmailAddressBuilder();
                        emailValue.Address = em.Address;
                        emailValue.AddressType = sLabel[0];
                        acontact.AddEmailAddress(labelKey, emailValue.ToEmailAddress());

                        // Get default email, it will be abolished in the furture.
                        if (string.IsNullOrEmpty(strEmail))
                        {
                            strEmail = em.Address;
                        }
                    }
                    else if (em.Rel.Equals(ContactsRelationships.IsWork))
                    {
                        // Same steps as the home branch, using the Business label for a work
                        // email.
                        string[] sLabel = { Microsoft.Communications.Contacts.Labels.Email.Business };
                        LabelProperty labelKey = new LabelProperty(sLabel);
                        EmailAddressBuilder emailValue = new EmailAddressBuilder();
                        emailValue.Address = em.Address;
                        emailValue.AddressType = sLabel[0];
                        acontact.AddEmailAddress(labelKey, emailValue.ToEmailAddress());

                        // Get default email, it will be abolished in the furture.
                        if (string.IsNullOrEmpty(strEmail))
                        {
                            strEmail = em.Address;
                        }
                    }
                    else if (em.Rel.Equals(ContactsRelationships.IsOther))
                    {
                        // An email whose rel is other becomes a Preferred email here, and the
                        // reverse converter maps Preferred back to other, so this pair stays
                        // symmetric.
                        string[] sLabel = { Microsoft.Communications.Contacts.Labels.Email.Preferred };
                        LabelProperty labelKey = new LabelProperty(sLabel);
                        EmailAddressBuilder emailValue = new EmailAddressBuilder();
                        emailValue.Address = em.Address;
                        emailValue.AddressType = sLabel[0];
                        acontact.AddEmailAddress(labelKey, emailValue.ToEmailAddress());

                        // Get default email, it will be abolished in the furture.
                        if (string.IsNullOrEmpty(strEmail))
                        {
                            strEmail = em.Address;
                        }
                    }
                    else
                    {
                        // An unknown rel is only logged. isExsit was already set above this chain,
                        // so an email with an unrecognized rel still counts as found and no
                        // placeholder is added for the group.
                        TelriRen.Log.WriteLog(
                            "ConvertGoogleContact",
                            TelriRen.Level.high,
                            "<EmailAddress> Invalid ContactsRelationships: " + em.Rel);
                    }
                }
            }

            // Nothing usable was found, so a single entry with a null label and a null address is
            // added.
            if (!isExsit)
            {
                // The cast to EmailAddress selects which AddEmailAddress overload receives the
                // null value.
                acontact.AddEmailAddress(null, (EmailAddress)null);
            }

            // name
            isExsit = false;
            // The name is rebuilt only when Google has a non-empty full name. With no full name,
            // DefaultName keeps whatever value the record already had, because this branch is the
            // only place it is assigned.
            if ((null != gcontact.m_ContactEntry.Name &&
                !string.IsNullOrEmpty(gcontact.m_ContactEntry.Name.FullName)))
            {
                // Google's structured given and family parts are not read. The full name becomes
                // both the formatted name and the given name, and the middle and family names stay
                // empty.
                string strGiven = string.Empty;
                string strMiddle = string.Empty;
                string strFamily = string.Empty;
                // Formatted name is our fullName and given name.
                strGiven = gcontact.m_ContactEntry.Name.FullName;

                // Build name from the google information.
                NameBuilder nameBuild = new NameBuilder();
                nameBuild.FormattedName = gcontact.m_ContactEntry.Name.FullName;
                // Example: a Google full name of "Ann Lee" yields FormattedName "Ann Lee",
                // GivenName "Ann Lee" and empty middle and family names. Because FormattedName is
                // not empty, the reverse converter writes this name back from FormattedName and
                // never joins the parts.
                nameBuild.GivenName = strGiven;
                nameBuild.MiddleName = strMiddle;
                nameBuild.FamilyName = strFamily;
                // The nickname is copied as it stands, including a null value.
                nameBuild.Nickname = gcontact.m_ContactEntry.Nickname;

                // Get default name, it will be abolished in the furture.
                acontact.DefaultName = nameBuild.ToName();
            }

            // physical address
            isExsit = false;
            // The Adresss don't have the primary address
            acontact.Addresses.Clear();
            // Addresses are added only when the PostalAddresses collection exists. The primary
            // address handled after the loop is added as a separate entry, and it is not checked
            // against the addresses the loop has already added.
            if (null != gcontact.m_ContactEntry.PostalAddresses)
            {
                foreach (StructuredPostalAddress address in gcontact.m_ContactEntry.PostalAddresses)
                {
                    // Only the formatted text and the rel are read. Structured parts such as
                    // street or city are not used, and an address with empty formatted text is
                    // skipped without setting isExsit.
                    if (!string.IsNullOrEmpty(address.FormattedAddress) && !string.IsNullOrEmpty(address.Rel))
                    {
                        isExsit = true;
                        if (address.Rel.Equals(ContactsRelationships.IsHome))
                        {
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.Address.Personal };
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhysicalAddressBuilder phyAddr = new PhysicalAddressBuilder();
                            // The whole formatted address, including any line breaks in it, goes
                            // into the Street field; it is not split into separate parts.
                            phyAddr.Street = address.FormattedAddress;
                            acontact.AddPhysicalAddress(labelKey, phyAddr.ToPhysicalAddress());
                        }
                        else if (address.Rel.Equals(ContactsRelationships.IsWork))
                        {
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.Address.Business };
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhysicalAddressBuilder phyAddr = new PhysicalAddressBuilder();
                            phyAddr.Street = address.FormattedAddress;
                            acontact.AddPhysicalAddress(labelKey, phyAddr.ToPhysicalAddress());
                        }
                        else if (address.Rel.Equals(ContactsRelationships.IsOther))
                        {
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.Address.Postal };
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhysicalAddressBuilder phyAddr = new PhysicalAddressBuilder();
                            phyAddr.Street = address.FormattedAddress;
                            acontact.AddPhysicalAddress(labelKey, phyAddr.ToPhysicalAddress());
                        }
                        else
                        {
                            TelriRen.Log.WriteLog(
                                "ConvertGoogleContact",
                                TelriRen.Level.high,
                                "<PhysicalAddress> Invalid ContactsRelationships: {0}" + address.Rel);
                        }
                    }
                }// foreach

                // Add the primary address
                if (null != gcontact.m_ContactEntry.PrimaryPostalAddress &&
                    !string.IsNullOrEmpty(gcontact.m_ContactEntry.PrimaryPostalAddress.FormattedAddress))
                {
                    // The primary address has its own rel mapping: home becomes Personal, work
                    // becomes Business, and any other rel falls through to Postal.
                    LabelProperty labelKey = null;

                    if (gcontact.m_ContactEntry.PrimaryPostalAddress.Rel.Equals(ContactsRelationships.IsHome))
                    {
                        string[] sLabel = { Microsoft.Communications.Contacts.Labels.Address.Personal };
                        labelKey = new LabelProperty(sLabel);
                    }
                    else if (gcontact.m_ContactEntry.PrimaryPostalAddress.Rel.Equals(ContactsRelationships.IsWork))
                    {
                        string[] sLabel = { Microsoft.Communications.Contacts.Labels.Address.Business };
                        labelKey = new LabelProperty(sLabel);
                    }
                    else
                    {
                        string[] sLabel = { Microsoft.Communications.Contacts.Labels.Address.Postal };
                        labelKey = new LabelProperty(sLabel);
                    }
                    // Adding the primary address does not set isExsit, so when it is the only
                    // address the placeholder below is added as well.
                    PhysicalAddressBuilder phyAddr = new PhysicalAddressBuilder();
                    phyAddr.Street = gcontact.m_ContactEntry.PrimaryPostalAddress.FormattedAddress;
                    acontact.AddPhysicalAddress(labelKey, phyAddr.ToPhysicalAddress());
                }// if
            }
            // No usable address was converted, so a placeholder with a null label and a default
            // PhysicalAddress is added.
            if (!isExsit)
            {
                acontact.AddPhysicalAddress(null, default(PhysicalAddress));
            }

            // im address
            isExsit = false;
            // IM addresses never receive a placeholder; when nothing is converted the collection
            // is simply left empty.
            acontact.IMAddresses.Clear();

            if (null != gcontact.m_ContactEntry.IMs)
            {
                // Every IM is stored under the one DefaultIMAddressLabel, whatever rel it had in
                // Google. The reverse converter accepts only that label when it writes IMs back.
                string[] sLabel = { ContactRecord.DefaultIMAddressLabel };
                LabelProperty labelKey = new LabelProperty(sLabel);

                foreach (IMAddress ia in gcontact.m_ContactEntry.IMs)
                {
                    // A fresh builder is used for each IM; ConvertImProtocol2Alririo clears it and
                    // then writes the record-side protocol name into it.
                    StringBuilder aProtolo = new StringBuilder();
                    // An IM whose Google protocol contains none of the known protocol names is
                    // dropped. Example: a protocol ending in "#SKYPE" contains SKYPE and becomes
                    // "X-SKYPE-USERNAME".
                    if (ConvertImProtocol2Alririo(ia.Protocol, ref aProtolo))
                    {
                        IMAddressBuilder im = new IMAddressBuilder();
                        im.Handle = ia.Address;
                        im.Protocol = aProtolo.ToString();
                        acontact.AddIMAddress(labelKey, im.ToIMAddress());
                    }
                }
            }

            // url, only the first personal and the first business one
            isExsit = false;
            // A website is kept only when its rel maps through ConvertUrlProtocol2Alririo.
            // Personal and Business are capped at one each, while ftp, blog, profile and other are
            // added without a cap.
            acontact.Urls.Clear();
            // These two flags are set at the first personal and the first business URL, so a later
            // URL of the same kind is skipped.
            bool bPersonalUrl = false;
            bool bBusinessUrl = false;
            if (null != gcontact.m_ContactEntry.Websites)
            {
                foreach (Website website in gcontact.m_ContactEntry.Websites)
                {
                    // strType has to start as an empty string and not null, because
                    // ConvertUrlProtocol2Alririo reads its Length before anything else.
                    string strType = "";
                    if (ConvertUrlProtocol2Alririo(website.Rel, ref strType))
                    {
                        // Example: websites with rels home, home, work and blog in that order give
                        // the first home URL, the work URL and the blog URL; the second home URL
                        // is skipped by continue.
                        if (strType.Equals(Microsoft.Communications.Contacts.Labels.Url.Personal))
                        {
                            if (bPersonalUrl)
                            {
                                continue;
                            }
                            bPersonalUrl = true;
                        }
                        else if (strType.Equals(Microsoft.Communications.Contacts.Labels.Url.Business))
                        {
                            if (bBusinessUrl)
                            {
                                continue;
                            }
                            bBusinessUrl = true;
                        }

                        // The mapped label, for example Url.Personal or a plain word such as
                        // "blog", becomes the only label of the URL.
                        string[] sLabel = { strType };
                        LabelProperty labelKey = new LabelProperty(sLabel);
                        acontact.AddUrl(labelKey, website.Href);
                        // isExsit is set only after a URL is actually added, so websites whose rel
                        // has no mapping count as absent.
                        isExsit = true;
                    }
                }
            }
            if (!isExsit)
            {
                // No website was converted, so a placeholder with a null label and a null URL is
                // added.
                acontact.AddUrl(null, null);
            }

            // dates.
            isExsit = false;
            acontact.Dates.Clear();
            // At most one birthday and one anniversary become dates, under the wab:Birthday and
            // wab:Anniversary labels that the reverse converter and IsDirty look for.
            if (null != gcontact.m_ContactEntry.Birthday)
            {
                string[] sLabel = { "wab:Birthday" };
                LabelProperty labelKey = new LabelProperty(sLabel);
                // if you write birthday as 1948-02-5, it becomes 0000-02-05 in DateTime.
                // to trim 0000- from the string to avoid the exception
                string[] strArr = gcontact.m_ContactEntry.Birthday.Split('-');
                // With four or more dash-separated parts, only the third and fourth are kept and
                // joined with a dash. For example, parts a-b-c-d become "c-d". With three parts or
                // fewer, the string is parsed unchanged. The Google entry keeps its own value.
                string strBirthday = gcontact.m_ContactEntry.Birthday;
                if (strArr.Length > 3)
                {
                    strBirthday = strArr[2] + "-" + strArr[3];
                }
                // Google writes a birthday without a year as "--MM-DD". That form splits into four
                // parts, the first two empty, so the trimming above keeps "MM-DD" and
                // DateTime.Parse reads it under the current culture. A full "1948-02-05" has three
                // parts and is parsed unchanged. An unparseable string throws FormatException out
                // of this method.
                DateTime dateTime = DateTime.Parse(strBirthday);
                acontact.AddDate(labelKey, dateTime);
                isExsit = true;
            }// Birthday

            // Events are read only when the collection exists. The first event whose Relation is
            // exactly "anniversary" becomes the anniversary date, and the break keeps any later
            // anniversaries out of the record.
            if (null != gcontact.m_ContactEntry.Events)
            {
                foreach (Event event_ in gcontact.m_ContactEntry.Events)
                {
                    LabelProperty labelKey = null;
                    if (event_.Relation.Equals("anniversary"))
                    {
                        string[] sLabel = { "wab:Anniversary" };
                        labelKey = new LabelProperty(sLabel);
                        // The date comes from the event's When.StartTime, so the record holds a
                        // full DateTime even when the Google event is an all-day value.
                        acontact.AddDate(labelKey, event_.When.StartTime);
                        TelriRen.Log.WriteLog(
                            "ConvertGoogleContact",
                            TelriRen.Level.high,
                            MethodBase.GetCurrentMethod().Name + ", <acontact.AddDate> event_.When.StartTime = " + event_.When.StartTime.ToString());
                        isExsit = true;
                        break;
                    }
                }
            }// Events

            // Neither a birthday nor an anniversary was found, so a placeholder date of
            // DateTime.MinValue with a null label is added.
            if (!isExsit)
            {
                acontact.AddDate(null, DateTime.MinValue);
            }

            // phone number
            isExsit = false;
            // Phone rels map to label sets: home to Personal and Voice, home fax to Personal and
            // Fax, mobile to Cellular, work to Business and Voice, work fax to Business and Fax,
            // pager to Pager, other to Voice. The reverse converter compares whole label sets with
            // Equals, so these exact combinations are what it recognizes.
            acontact.PhoneNumbers.Clear();
            if (null != gcontact.m_ContactEntry.Phonenumbers)
            {
                foreach (PhoneNumber phone in gcontact.m_ContactEntry.Phonenumbers)
                {
                    // A phone with an empty value or an empty rel is skipped and does not set
                    // isExsit.
                    if (!string.IsNullOrEmpty(phone.Value) && !string.IsNullOrEmpty(phone.Rel))
                    {
                        isExsit = true;
                        if (phone.Rel.Equals(ContactsRelationships.IsHome))
                        {
                            // Two labels are needed because a Personal label on its own does not
                            // tell a voice line from a fax line; the Voice label marks it as a
                            // voice number.
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.PhoneNumber.Personal,
                                                                Microsoft.Communications.Contacts.Labels.PhoneNumber.Voice};
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhoneNumberBuilder pn = new PhoneNumberBuilder();
                            pn.Number = phone.Value;
                            acontact.AddPhoneNumber(labelKey, pn.ToPhoneNumber());
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsHomeFax))
                        {
                            // Home fax shares the Personal label with the home phone and is told
                            // apart from it by the Fax label.
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.PhoneNumber.Personal,
                                                                Microsoft.Communications.Contacts.Labels.PhoneNumber.Fax};
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhoneNumberBuilder pn = new PhoneNumberBuilder();
                            pn.Number = phone.Value;
                            acontact.AddPhoneNumber(labelKey, pn.ToPhoneNumber());
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsMobile))
                        {
                            // Mobile numbers get the single Cellular label. On the way back, any
                            // label set containing Cellular is treated as mobile.
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.PhoneNumber.Cellular };
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhoneNumberBuilder pn = new PhoneNumberBuilder();
                            pn.Number = phone.Value;
                            acontact.AddPhoneNumber(labelKey, pn.ToPhoneNumber());
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsWork))
                        {
                            // Work voice numbers pair Business with Voice, mirroring the home
                            // phone mapping.
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.PhoneNumber.Business,
                                                                Microsoft.Communications.Contacts.Labels.PhoneNumber.Voice};
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhoneNumberBuilder pn = new PhoneNumberBuilder();
                            pn.Number = phone.Value;
                            acontact.AddPhoneNumber(labelKey, pn.ToPhoneNumber());
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsWorkFax))
                        {
                            // Work fax numbers pair Business with Fax.
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.PhoneNumber.Business,
                                                                Microsoft.Communications.Contacts.Labels.PhoneNumber.Fax};
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhoneNumberBuilder pn = new PhoneNumberBuilder();
                            pn.Number = phone.Value;
                            acontact.AddPhoneNumber(labelKey, pn.ToPhoneNumber());
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsPager))
                        {
                            // Pager numbers get the single Pager label.
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.PhoneNumber.Pager };
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhoneNumberBuilder pn = new PhoneNumberBuilder();
                            pn.Number = phone.Value;
                            acontact.AddPhoneNumber(labelKey, pn.ToPhoneNumber());
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsOther))
                        {
                            // An other phone becomes a plain Voice number, the only phone label
                            // set without a Personal or Business part.
                            string[] sLabel = { Microsoft.Communications.Contacts.Labels.PhoneNumber.Voice };
                            LabelProperty labelKey = new LabelProperty(sLabel);
                            PhoneNumberBuilder pn = new PhoneNumberBuilder();
                            pn.Number = phone.Value;
                            acontact.AddPhoneNumber(labelKey, pn.ToPhoneNumber());
                        }
                        else
                        {
                            // Rels with no mapping, such as car or general, are logged and
                            // dropped, but isExsit was already set above this chain, so they still
                            // count as found.
                            TelriRen.Log.WriteLog(
                                "ConvertGoogleContact",
                                TelriRen.Level.high,
                                "<PhoneNumber> Invalid ContactsRelationships: " + phone.Rel);
                        }
                    }
                }// foreach
            }
            // No usable phone was found, so a null-labelled entry with a null number is added; the
            // cast picks the record-side PhoneNumber overload.
            if (!isExsit)
            {
                acontact.AddPhoneNumber(null, (Microsoft.Communications.Contacts.PhoneNumber)null);
            }

            // Photo ONLY support download mode
            isExsit = false;
            // A photo is built only from a local file path in m_strPhotoPath; the Google entry's
            // own photo data is not read here.
            acontact.Photos.Clear();
            // An empty path means no photo, and the placeholder below is added instead.
            if (!string.IsNullOrEmpty(gcontact.m_strPhotoPath))
            {
                string[] sLabel = { Microsoft.Communications.Contacts.Labels.Image.UserTile };
                LabelProperty labelKey = new LabelProperty(sLabel);
                PhotoBuilder phBuild = new PhotoBuilder();
                // The path is turned into a Uri; new Uri throws UriFormatException for a relative
                // path, and nothing here catches it.
                phBuild.Url = new Uri(gcontact.m_strPhotoPath);

                //For setting Binary data of the photo item <Test Case>	
                try
                {
                    // The image file is loaded so that its bytes can also be stored in the photo;
                    // a missing or unreadable file is caught below.
                    Image newImage = Image.FromFile(gcontact.m_strPhotoPath);
                    MemoryStream ms = new MemoryStream();
                    // Saving in the image's RawFormat writes the bytes back in the format the file
                    // was loaded in.
                    newImage.Save(ms, newImage.RawFormat);//RawFormat:Gets the file format of this System.Drawing.Image.
                    // The MemoryStream becomes the photo's binary value.
                    phBuild.Value = ms;
                }
                catch (Exception ex)
                {
                    // A load failure is only logged, and the photo is still added below, carrying
                    // just the Url.
                    TelriRen.Log.WriteLog(
                        "ConvertGoogleContact",
                        TelriRen.Level.high,
                        MethodBase.GetCurrentMethod().Name + ", failed to save " + gcontact.m_strPhotoPath + " to a photo binary: " + ex.Message);
                }

                // The UserTile label is the one ContactRecord2CGoogleContact and IsDirty look for
                // when they handle photos.
                acontact.AddPhoto(labelKey, phBuild.ToPhoto());
                isExsit = true;
            }// ContactsPhoto.IsDefault
            if (!isExsit)
            {
                acontact.AddPhoto(null, default(Photo));
            }

            // Notes
            isExsit = false;
            // Notes come from the entry's Content text; with no Content an empty note is added, so
            // the record always holds one note entry.
            if (null != gcontact.m_ContactEntry.Content)
            {
                acontact.AddNotes(null, gcontact.m_ContactEntry.Content.Content);
            }
            else
            {
                acontact.AddNotes(null, string.Empty);
            }

            // mailer
            isExsit = false;
            // Mailer has no Google counterpart here and is set to an empty string.
            acontact.Mailer = "";

            // Position
            isExsit = false;
            // Only the first organization is read, through the immediate break. If the collection
            // exists but is empty, no position is added at all; the empty position in the else
            // branch is used only when the collection is null.
            if (null != gcontact.m_ContactEntry.Organizations)
            {
                foreach (Organization org in gcontact.m_ContactEntry.Organizations)
                {
                    // We only get first one
                    PositionBuilder position = new PositionBuilder();
                    // The organization name becomes the company and its title becomes the job
                    // title; the reverse Position case writes them back the same way.
                    position.Company = org.Name;
                    position.JobTitle = org.Title;
                    acontact.AddPosition(null, position.ToPosition());
                    break;
                }
            }
            else
            {
                PositionBuilder position = new PositionBuilder();
                acontact.AddPosition(null, position.ToPosition());
            }

            // Gender!!
            isExsit = false;
            // Gender is not read from Google and is always set to Unspecified.
            acontact.Gender = Gender.Unspecified;

            // Spouse
            isExsit = false;
            // The spouse becomes the value of the first relation whose Rel is exactly "spouse", or
            // stays empty when there is none.
            acontact.Spouse = "";
            foreach (Relation rel in gcontact.m_ContactEntry.Relations)
            {
                if (rel.Rel.Equals("spouse"))
                {
                    acontact.Spouse = rel.Value;
                    break;
                }
            }

            // Reached on every run that does not throw, so callers cannot use the return value to
            // detect skipped or dropped fields.
            return true;
        }
        #endregion

        #region ContactRecord2CGoogleContact
        /// <summary>
        /// Convenience overload for callers that do not need to know whether the Google entry
        /// changed.
        /// </summary>
        public static bool ContactRecord2CGoogleContact(
        ContactRecord acontact,
        ref PimSync.CGoogleContact gcontact)
        {
            // The initial value is discarded, since the out parameter is always assigned by the
            // overload it calls.
            bool dirty = true;
            return ContactRecord2CGoogleContact(acontact, ref gcontact, out dirty);
        }

        /// <summary>
        /// Writes the record into gcontact.m_ContactEntry in place. Only capabilities listed in
        /// acontact.Capabilities are touched; the spouse is synced afterwards in every call. dirty
        /// is true when at least one SetSame(false) ran. Returns false only when Capabilities is
        /// null. The email, address and phone cases throw NotImplementedException when FromApp is
        /// neither AlririoPIM nor Outlook, which includes records built by
        /// CGoogleContact2ContactRecord.
        /// </summary>
        public static bool ContactRecord2CGoogleContact(
            ContactRecord acontact,
            ref PimSync.CGoogleContact gcontact,
            out bool dirty)
        {
            // same starts true, and SetSame switches it to false whenever an edit or a difference
            // is found; nothing in this method sets it back.
            bool same = true;
            // The birthday and anniversary flags live outside the loop because the Date case
            // checks them after its own key loop to decide whether to clear Google's values.
            bool bBirthday = false;
            bool bAnniversary = false;

            // Without a capability map there is nothing to compare, so the entry is left untouched
            // and dirty comes back false.
            if (acontact.Capabilities == null)
            {
                dirty = !same;
                return false;
            }

            // The Name case writes FullName directly, so a missing Name element is created before
            // the loop.
            if (null == gcontact.m_ContactEntry.Name)
            {
                gcontact.m_ContactEntry.Name = new Google.GData.Extensions.Name();
            }

            // Each pair holds one capability and the list of LabelProperty keys the record has for
            // it; the switch handles one capability per pair.
            foreach (KeyValuePair<Capability,ArrayList> pairs in acontact.Capabilities)
            {
                // The multi-value cases follow one pattern: choose caps by FromApp, remove Google
                // items when the record has none, match each record value to a Google item of the
                // same rel, then trim unused Google items of types whose cap is not used up.
                switch (pairs.Key)
                {
                    case Capability.EmailAddress: // multiple
                        #region Email Address

                        #region Setup limit
                        // A cap of -1 would mean no limit in the per-label loops, which test nMax
                        // >= 0, but every case of the switch below replaces it or throws.
                        int nMaxPersonal = -1;
                        int nMaxBusiness = -1;
                        int nMaxPrefer = -1;

                        // AlririoPIM keeps one personal and one business email and no other email;
                        // Outlook keeps one of each of the three types.
                        switch (acontact.FromApp)
                        {
                            case FromApplication.AlririoPIM:
                                // AlririoPIM call google
                                nMaxPersonal = 1;
                                nMaxBusiness = 1;
                                nMaxPrefer = 0;
                                break;

                            case FromApplication.Outlook:
                                // Outlook call google, Max 1 Home, 1 Work, 1 Other
                                nMaxPersonal = 1;
                                nMaxBusiness = 1;
                                nMaxPrefer = 1;
                                break;

                            default:
                                throw new NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Google");
                        }
                        #endregion

                        // These counters count the slots of each type used in this capability
                        // pass, both record values written and Google items removed; a type whose
                        // counter reaches its cap is left alone from then on.
                        int nPersonal = 0; // current items in google, IsHome
                        int nBusiness = 0; // current items in google, IsWork
                        int nPrefer = 0;  // current items in google, IsOther

                        // The record has no emails, so Google emails are removed up to each type's
                        // cap, and break then skips the per-label matching and the final trim.
                        if ((acontact.EmailAddresses == null) ||
                         (acontact.EmailAddresses.Count == 0))
                        {
                            TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            MethodBase.GetCurrentMethod().Name + ", no EmailAddresses");

                            // The list is walked from the end so that RemoveAt does not shift the
                            // items still to be visited. Example with Outlook caps and Google
                            // emails home A, home B, work C: C is removed, then B, and A stays
                            // because the home cap is used up.
                            for (int i = (gcontact.m_ContactEntry.Emails.Count - 1); i >= 0; --i)
                            {
                                EMail em = gcontact.m_ContactEntry.Emails[i];
                                // Once every cap is used up, no further item can be removed, so
                                // the walk stops early.
                                if ((nMaxPersonal - nPersonal <= 0) &&
                                    (nMaxBusiness - nBusiness <= 0) &&
                                    (nMaxPrefer - nPrefer <= 0))
                                {
                                    break;
                                }

                                if ((em.Rel == ContactsRelationships.IsHome) && (nMaxPersonal - nPersonal > 0))
                                {
                                    SetSame(false, ref same, "em.Rel == ContactsRelationships.IsHome && nMaxHome - nHome > 0");

                                    gcontact.m_ContactEntry.Emails.RemoveAt(i);
                                    nPersonal++;
                                }
                                else if ((em.Rel == ContactsRelationships.IsWork) && (nMaxBusiness - nBusiness > 0))
                                {
                                    SetSame(false, ref same, "em.Rel == ContactsRelationships.IsWork && nMaxWork - nWork > 0");

                                    gcontact.m_ContactEntry.Emails.RemoveAt(i);
                                    nBusiness++;
                                }
                                else if ((em.Rel == ContactsRelationships.IsOther) && (nMaxPrefer - nPrefer > 0))
                                {
                                    SetSame(false, ref same, "em.Rel == ContactsRelationships.IsOther && nMaxPrefer - nPrefer > 0");

                                    gcontact.m_ContactEntry.Emails.RemoveAt(i);
                                    nPrefer++;
                                }
                            }
                            // Leaves the switch section for EmailAddress and moves on to the next
                            // capability.
                            break;
                        }

                        #region Iterating all emails
                        // Keys are matched with Contains, so a key carrying extra labels still
                        // matches. Personal is tested first, so a key holding both Personal and
                        // Business is handled as personal.
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // Home - IsHome
                            if (key.Contains(
                                new LabelProperty(
                                            new string[] { Microsoft.Communications.Contacts.Labels.Email.Personal })))
                            {
                                // The key came from the capability list, but its entry can still
                                // be missing from EmailAddresses, in which case nothing is written
                                // for it.
                                if (acontact.EmailAddresses.ContainsKey(key) &&
                                    acontact.EmailAddresses.TryGetValue(key, out ArrayList OutlookAlririoEmails))
                                {
                                    // j is a cursor into the Google email list for this key; each
                                    // record value writes over the first home email at or after j,
                                    // so successive values fill successive home emails. It is
                                    // reset to 0 for every key.
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.EmailAddress value in OutlookAlririoEmails)
                                    {
                                        // With the AlririoPIM or Outlook cap of 1, only the first
                                        // personal value is handled and the rest are ignored.
                                        if (nMaxPersonal >= 0) // nMaxXXX < 0 means ignoring the max limit 
                                        {
                                            if (nPersonal >= nMaxPersonal)
                                            {
                                                break;
                                            }
                                        }

                                        // An empty address means the record cleared this slot, so
                                        // the first home email at or after j is removed; the slot
                                        // counts toward the cap even if no Google email was found.
                                        // j is not advanced because RemoveAt moves the next item
                                        // into position j.
                                        if (string.IsNullOrEmpty(value.Address))
                                        {
                                            for (; j < gcontact.m_ContactEntry.Emails.Count; ++j)
                                            {
                                                if (gcontact.m_ContactEntry.Emails[j].Rel == ContactsRelationships.IsHome)
                                                {
                                                    SetSame(false, ref same, "remove the IsHome email in google contact");

                                                    gcontact.m_ContactEntry.Emails.RemoveAt(j);
                                                    break;
                                                }
                                            }
                                            nPersonal++;
                                            continue;
                                        }
                                        // The candidate carries the record's address with the home
                                        // rel, so the existence test and the append below both
                                        // work on the Google form of the value.
                                        EMail email = new EMail(value.Address,
                                            ContactsRelationships.IsHome);

                                        // EMailAlreadyExist matches rel and address exactly,
                                        // anywhere in the list. A match needs no write; j moves on
                                        // by one position, whatever the index of the match.
                                        if (EMailAlreadyExist(gcontact.m_ContactEntry.Emails, email))
                                        {
                                            j++;
                                            nPersonal++;
                                            continue;
                                        }

                                        // Writes over the address of the first home email at or
                                        // after j; the existing EMail object keeps its other
                                        // properties.
                                        for (; j < gcontact.m_ContactEntry.Emails.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.Emails[j].Rel == ContactsRelationships.IsHome)
                                            {
                                                SetSame(false, ref same, "home email not exist, overwrite the email");

                                                gcontact.m_ContactEntry.Emails[j].Address = email.Address;
                                                break;
                                            }
                                        }
                                        // j reaching Count means no home email was left to write
                                        // over, so the address is appended; the j++ below then
                                        // leaves j past the end, so any later values for this key
                                        // are appended too.
                                        if (j == gcontact.m_ContactEntry.Emails.Count)
                                        {
                                            SetSame(false, ref same, "no IsHome email, so add it directly");
                                            gcontact.m_ContactEntry.Emails.Add(email);
                                        }

                                        j++;
                                        nPersonal++;
                                    }
                                }
                            }
                            // Work ID, Enterprise Account (IsWork)
                            else if (key.Contains(
                                (new LabelProperty(
                                    new string[] { Microsoft.Communications.Contacts.Labels.Email.Business }))))
                            {
                                // Same steps as the home branch, using the work rel and the
                                // business counter and cap.
                                if (acontact.EmailAddresses.ContainsKey(key) &&
                                    acontact.EmailAddresses.TryGetValue(key, out ArrayList OutlookAlririoEmails))
                                {
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.EmailAddress value in OutlookAlririoEmails)
                                    {
                                        if (nMaxBusiness >= 0)
                                        {
                                            if (nBusiness >= nMaxBusiness)
                                            {
                                                break;
                                            }
                                        }
                                        if (string.IsNullOrEmpty(value.Address))
                                        {
                                            for (; j < gcontact.m_ContactEntry.Emails.Count; ++j)
                                            {
                                                if (gcontact.m_ContactEntry.Emails[j].Rel == ContactsRelationships.IsWork)
                                                {
                                                    SetSame(false, ref same, "remove the IsWork email in google contact");

                                                    gcontact.m_ContactEntry.Emails.RemoveAt(j);
                                                    break;
                                                }
                                            }
                                            nBusiness++;
                                            continue;
                                        }

                                        EMail email = new EMail(value.Address,
                                            ContactsRelationships.IsWork);

                                        if (EMailAlreadyExist(gcontact.m_ContactEntry.Emails, email))
                                        {
                                            j++;
                                            nBusiness++;
                                            continue;
                                        }

                                        for (; j < gcontact.m_ContactEntry.Emails.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.Emails[j].Rel == ContactsRelationships.IsWork)
                                            {
                                                SetSame(false, ref same, "work email not exist, overwrite the email");

                                                gcontact.m_ContactEntry.Emails[j].Address = email.Address;
                                                break;
                                            }
                                        }
                                        if (j == gcontact.m_ContactEntry.Emails.Count)
                                        {
                                            SetSame(false, ref same, "no IsWork email, so add it directly");

                                            gcontact.m_ContactEntry.Emails.Add(email);
                                        }

                                        j++;
                                        nBusiness++;
                                    }
                                }
                            }
                            // Prefer Contact for Contact.(IsOther)
                            else if (key.Contains(
                                (new LabelProperty(
                                    new string[] { Microsoft.Communications.Contacts.Labels.Email.Preferred }))))
                            {
                                // Same steps as the home branch, using the other rel and the
                                // preferred counter and cap; with AlririoPIM the cap of 0 makes
                                // the loop stop before the first value.
                                if (acontact.EmailAddresses.ContainsKey(key) &&
                                    acontact.EmailAddresses.TryGetValue(key, out ArrayList OutlookAlririoEmails))
                                {
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.EmailAddress value in OutlookAlririoEmails)
                                    {
                                        if (nMaxPrefer >= 0)
                                        {
                                            if (nPrefer >= nMaxPrefer)
                                            {
                                                break;
                                            }
                                        }
                                        if (string.IsNullOrEmpty(value.Address))
                                        {
                                            for (; j < gcontact.m_ContactEntry.Emails.Count; ++j)
                                            {
                                                if (gcontact.m_ContactEntry.Emails[j].Rel == ContactsRelationships.IsOther)
                                                {
                                                    SetSame(false, ref same, "remove the IsOther email in google contact");

                                                    gcontact.m_ContactEntry.Emails.RemoveAt(j);
                                                    break;
                                                }
                                            }
                                            nPrefer++;
                                            continue;
                                        }

                                        EMail email = new EMail(value.Address,
                                        ContactsRelationships.IsOther);

                                        if (EMailAlreadyExist(gcontact.m_ContactEntry.Emails, email))
                                        {
                                            j++;
                                            nPrefer++;
                                            continue;
                                        }

                                        for (; j < gcontact.m_ContactEntry.Emails.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.Emails[j].Rel == ContactsRelationships.IsOther)
                                            {
                                                SetSame(false, ref same, "Other email not exist, overwrite the email");

                                                gcontact.m_ContactEntry.Emails[j].Address = email.Address;
                                                break;
                                            }
                                        }
                                        if (j == gcontact.m_ContactEntry.Emails.Count)
                                        {
                                            SetSame(false, ref same, "no IsOther email, so add it directly");

                                            gcontact.m_ContactEntry.Emails.Add(email);

                                        }

                                        j++;
                                        nPrefer++;
                                    }
                                }
                            }
                            else
                            {
                                // A key carrying none of the three email labels is logged and
                                // skipped.
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <EmailAddress> invalid label property: " + key.ToString());
                            }
                        }
                        #endregion
                        // Final trim: walking from the end, a Google email is removed while its
                        // type still has an unused cap slot, so types the record did not fill are
                        // removed from Google. Example with Outlook caps and a record holding only
                        // a personal email: Google's last other email and last work email are
                        // removed.
                        for (int i = (gcontact.m_ContactEntry.Emails.Count - 1); i >= 0; --i)
                        {
                            EMail em = gcontact.m_ContactEntry.Emails[i];
                            // All caps used up means no email can still be removed, so the walk
                            // stops.
                            if ((nMaxPersonal - nPersonal <= 0) &&
                                (nMaxBusiness - nBusiness <= 0) &&
                                (nMaxPrefer - nPrefer <= 0))
                            {
                                break;
                            }

                            // Only one email per free slot is removed. Example: Google has two
                            // work emails and the record has none; with a work cap of 1, only the
                            // later one is removed and the earlier one stays.
                            if ((em.Rel == ContactsRelationships.IsHome) && (nMaxPersonal - nPersonal > 0))
                            {
                                SetSame(false, ref same, "Twice check em.Rel == ContactsRelationships.IsHome && nMaxHome - nHome > 0");

                                gcontact.m_ContactEntry.Emails.RemoveAt(i);
                                nPersonal++;
                            }
                            else if ((em.Rel == ContactsRelationships.IsWork) && (nMaxBusiness - nBusiness > 0))
                            {
                                SetSame(false, ref same, "Twice check em.Rel == ContactsRelationships.IsWork && nMaxWork - nWork > 0");

                                gcontact.m_ContactEntry.Emails.RemoveAt(i);
                                nBusiness++;
                            }
                            else if ((em.Rel == ContactsRelationships.IsOther) && (nMaxPrefer - nPrefer > 0))
                            {
                                SetSame(false, ref same, "Twice check em.Rel == ContactsRelationships.IsOther && nMaxPrefer - nPrefer > 0");

                                gcontact.m_ContactEntry.Emails.RemoveAt(i);
                                nPrefer++;
                            }
                        }

                        #endregion // Email Address
                        break;

                    case Capability.Name: // only one
                        #region Name
                        // DefaultName is the single name written back; Google's full name comes
                        // from its formatted name when there is one, otherwise from the joined
                        // parts.
                        Microsoft.Communications.Contacts.Name name = acontact.DefaultName;
                        // A non-empty formatted name wins over the separate parts.
                        if ((name != null) && (!string.IsNullOrEmpty(name.FormattedName)))
                        {
                            // EqualsStringValue trims and ignores case, so "ann lee " and "Ann
                            // Lee" count as equal and do not mark dirty, yet FullName is still
                            // assigned the record's text below.
                            if (!EqualsStringValue(gcontact.m_ContactEntry.Name.FullName, name.FormattedName))
                            {
                                SetSame(false, ref same, "Not equal,m_ContactEntry.Name.FullName: " + gcontact.m_ContactEntry.Name.FullName +
                                                                                                ",name.FormattedName: " + name.FormattedName);
                            }

                            gcontact.m_ContactEntry.Name.FullName = name.FormattedName;
                            // The entry title is kept in step with the full name, but only when a
                            // Title element already exists.
                            if (gcontact.m_ContactEntry.Title != null)
                            {
                                gcontact.m_ContactEntry.Title.Text = name.FormattedName;
                            }

                        }
                        else
                        {
                            // Without a formatted name, a full name is joined from whichever of
                            // the given, middle and family names are non-empty.
                            if ((name != null) &&
                               ((!string.IsNullOrEmpty(name.GivenName)) ||
                                (!string.IsNullOrEmpty(name.MiddleName)) ||
                                (!string.IsNullOrEmpty(name.FamilyName))))
                            {
                                // Single spaces go only between non-empty parts. Example: given
                                // "Ann", empty middle, family "Lee" gives "Ann Lee", and a lone
                                // family name "Lee" gives "Lee" with no leading space.
                                string strFullName = string.Empty;
                                if (!string.IsNullOrEmpty(name.GivenName))
                                {
                                    strFullName = name.GivenName;
                                }
                                if (!string.IsNullOrEmpty(name.MiddleName))
                                {
                                    if (strFullName.Length > 0)
                                    {
                                        strFullName += " ";
                                    }
                                    strFullName += name.MiddleName;
                                }
                                if (!string.IsNullOrEmpty(name.FamilyName))
                                {
                                    if (strFullName.Length > 0)
                                    {
                                        strFullName += " ";
                                    }
                                    strFullName += name.FamilyName;
                                }

                                if (!EqualsStringValue(gcontact.m_ContactEntry.Name.FullName, strFullName))
                                {
                                    SetSame(false, ref same, "Not equal,m_ContactEntry.Name.FullName: " + gcontact.m_ContactEntry.Name.FullName +
                                                                                                    ",name.GivenName+MiddleName+FamilyName: " + strFullName);
                                }

                                gcontact.m_ContactEntry.Name.FullName = strFullName;
                                if (gcontact.m_ContactEntry.Title != null)
                                {
                                    gcontact.m_ContactEntry.Title.Text = strFullName;
                                }
                            }
                            else
                            {
                                // With no usable name the Google full name is left as it is, and
                                // the record name is handed to ShowName.
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <Name> no formatted name and given name");

                                acontact.ShowName(name);
                            }
                        }
                        // The nickname is copied without calling SetSame, so a nickname difference
                        // alone does not make dirty true.
                        if ((name != null) && (name.Nickname != gcontact.m_ContactEntry.Nickname))
                        {
                            gcontact.m_ContactEntry.Nickname = name.Nickname;
                        }

                        #endregion // Name
                        break;

                    case Capability.PhysicalAddress: // multiple
                        #region PhysicalAddress

                        // The address caps follow the same table as emails: AlririoPIM keeps one
                        // home and one work address and no other, and Outlook keeps one of each.
                        int nMaxHome = -1;
                        int nMaxWork = -1;
                        int nMaxOther = -1;

                        switch (acontact.FromApp)
                        {
                            case FromApplication.AlririoPIM:
                                // AlririoPIM call google                                
                                nMaxHome = 1;
                                nMaxWork = 1;
                                nMaxOther = 0;
                                break;

                            case FromApplication.Outlook:
                                // Outlook call google, Max 1 Home, 1 Work, 1 other
                                nMaxHome = 1;
                                nMaxWork = 1;
                                nMaxOther = 1;
                                break;

                            default:
                                throw new NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Google");
                        }

                        int nHome = 0;
                        int nWork = 0;
                        int nOther = 0;

                        // The record has no addresses, so Google addresses are removed from the
                        // end up to each type's cap, in the same way as emails, and break skips
                        // the matching and the trim.
                        if ((acontact.Addresses == null) ||
                        (acontact.Addresses.Count == 0))
                        {
                            TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            MethodBase.GetCurrentMethod().Name + ", no PhysicalAddress");

                            // Walking backwards keeps RemoveAt from shifting the addresses that
                            // are still to be visited.
                            for (int i = (gcontact.m_ContactEntry.PostalAddresses.Count - 1); i >= 0; --i)
                            {
                                StructuredPostalAddress address = gcontact.m_ContactEntry.PostalAddresses[i];
                                if ((nMaxHome - nHome <= 0) &&
                                    (nMaxWork - nWork <= 0) &&
                                    (nMaxOther - nOther <= 0))
                                {
                                    break;
                                }

                                if ((address.Rel == ContactsRelationships.IsHome) && (nMaxHome - nHome > 0))
                                {
                                    SetSame(false, ref same, "address.Rel == ContactsRelationships.IsHome && nMaxHome - nHome > 0");

                                    gcontact.m_ContactEntry.PostalAddresses.RemoveAt(i);
                                    nHome++;
                                }
                                else if ((address.Rel == ContactsRelationships.IsWork) && (nMaxWork - nWork > 0))
                                {
                                    SetSame(false, ref same, "address.Rel == ContactsRelationships.IsWork && nMaxWork - nWork > 0");

                                    gcontact.m_ContactEntry.PostalAddresses.RemoveAt(i);
                                    nWork++;
                                }
                                else if ((address.Rel == ContactsRelationships.IsOther) && (nMaxOther - nOther > 0))
                                {
                                    SetSame(false, ref same, "address.Rel == ContactsRelationships.IsOther && nMaxOther - nOther > 0");

                                    gcontact.m_ContactEntry.PostalAddresses.RemoveAt(i);
                                    nOther++;
                                }
                            }
                            break;
                        }

                        #region Iterating all addresses
                        // Address keys are matched with Contains, in the order Personal, Business,
                        // Postal; Postal maps to Google's other rel.
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // 1st Home - IsHome
                            if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Address.Personal })))
                            {
                                // When the key has values, the loop ends with continue so the
                                // "Empty Home" log below is reached only when the key had no entry
                                // in Addresses.
                                if (acontact.Addresses.ContainsKey(key) &&
                                    acontact.Addresses.TryGetValue(key, out ArrayList OutlookAlririoAddresss))
                                {
                                    // j is the forward cursor into PostalAddresses for this key,
                                    // reset for every key, as in the email case.
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.PhysicalAddress value in OutlookAlririoAddresss)
                                    {
                                        if (nMaxHome >= 0)
                                        {
                                            if (nHome >= nMaxHome)
                                            {
                                                break;
                                            }
                                        }

                                        // The record address is flattened to one string, and that
                                        // string is what gets compared with and written into
                                        // FormattedAddress.
                                        string strValue = ContactRecord.TranslatePhysicalAddressToString(value);

                                        // An empty flattened address removes the first home
                                        // address at or after j and still uses up a cap slot.
                                        if (string.IsNullOrEmpty(strValue))
                                        {
                                            for (; j < gcontact.m_ContactEntry.PostalAddresses.Count; ++j)
                                            {
                                                if (gcontact.m_ContactEntry.PostalAddresses[j].Rel == ContactsRelationships.IsHome)
                                                {
                                                    SetSame(false, ref same, "remove the IsHome address in google contact");

                                                    gcontact.m_ContactEntry.PostalAddresses.RemoveAt(j);
                                                    break;
                                                }
                                            }
                                            nHome++;
                                            continue;
                                        }
                                        // The candidate is built only with a rel and formatted
                                        // text; the structured Google fields stay unset.
                                        StructuredPostalAddress address = new StructuredPostalAddress();
                                        address.Rel = ContactsRelationships.IsHome;
                                        address.FormattedAddress = strValue;

                                        // PostalAddressAlreadyExist needs the rel and the
                                        // formatted text to match exactly; a match needs no write.
                                        if (PostalAddressAlreadyExist(gcontact.m_ContactEntry.PostalAddresses, address))
                                        {
                                            j++;
                                            nHome++;
                                            continue;
                                        }

                                        // Unlike the email case, the whole Google address object
                                        // at j is replaced, so any structured fields it had are
                                        // dropped.
                                        for (; j < gcontact.m_ContactEntry.PostalAddresses.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.PostalAddresses[j].Rel == ContactsRelationships.IsHome)
                                            {
                                                SetSame(false, ref same, "home address not exist, overwrite the address");

                                                gcontact.m_ContactEntry.PostalAddresses[j] = address;
                                                break;
                                            }
                                        }
                                        // No home address was left to replace, so the candidate is
                                        // appended.
                                        if (j == gcontact.m_ContactEntry.PostalAddresses.Count)
                                        {
                                            SetSame(false, ref same, "no IsHome address, so add it directly");
                                            gcontact.m_ContactEntry.PostalAddresses.Add(address);
                                        }

                                        j++;
                                        nHome++;
                                    }
                                    continue;
                                }
                                TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhysicalAddress> Empty Home");
                            }
                            // 1st Work ID, Enterprise Account
                            else if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Address.Business })))
                            {
                                // Same steps as the home branch, using the work rel and counter.
                                if (acontact.Addresses.ContainsKey(key) &&
                                    acontact.Addresses.TryGetValue(key, out ArrayList OutlookAlririoAddresss))
                                {
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.PhysicalAddress value in OutlookAlririoAddresss)
                                    {
                                        if (nMaxWork >= 0)
                                        {
                                            if (nWork >= nMaxWork)
                                            {
                                                break;
                                            }
                                        }

                                        string strValue = ContactRecord.TranslatePhysicalAddressToString(value);

                                        if (string.IsNullOrEmpty(strValue))
                                        {
                                            for (; j < gcontact.m_ContactEntry.PostalAddresses.Count; ++j)
                                            {
                                                if (gcontact.m_ContactEntry.PostalAddresses[j].Rel == ContactsRelationships.IsWork)
                                                {
                                                    SetSame(false, ref same, "remove the IsWork address in google contact");

                                                    gcontact.m_ContactEntry.PostalAddresses.RemoveAt(j);
                                                    break;
                                                }
                                            }
                                            nWork++;
                                            continue;
                                        }
                                        StructuredPostalAddress address = new StructuredPostalAddress();
                                        address.Rel = ContactsRelationships.IsWork;
                                        address.FormattedAddress = strValue;

                                        if (PostalAddressAlreadyExist(gcontact.m_ContactEntry.PostalAddresses, address))
                                        {
                                            j++;
                                            nWork++;
                                            continue;
                                        }

                                        for (; j < gcontact.m_ContactEntry.PostalAddresses.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.PostalAddresses[j].Rel == ContactsRelationships.IsWork)
                                            {
                                                SetSame(false, ref same, "work address not exist, overwrite the address");

                                                gcontact.m_ContactEntry.PostalAddresses[j] = address;
                                                break;
                                            }
                                        }
                                        if (j == gcontact.m_ContactEntry.PostalAddresses.Count)
                                        {
                                            SetSame(false, ref same, "no IsWork address, so add it directly");
                                            gcontact.m_ContactEntry.PostalAddresses.Add(address);
                                        }

                                        j++;
                                        nWork++;
                                    }
                                    continue;
                                }
                                TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhysicalAddress> Empty Work");
                            }
                            // 1st Prefer Contact for Contact.
                            else if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Address.Postal })))
                            {
                                // Same steps as the home branch, using the other rel; with
                                // AlririoPIM the cap of 0 stops the loop before its first value.
                                if (acontact.Addresses.ContainsKey(key) &&
                                    acontact.Addresses.TryGetValue(key, out ArrayList OutlookAlririoAddresss))
                                {
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.PhysicalAddress value in OutlookAlririoAddresss)
                                    {
                                        if (nMaxOther >= 0)
                                        {
                                            if (nOther >= nMaxOther)
                                            {
                                                break;
                                            }
                                        }

                                        string strValue = ContactRecord.TranslatePhysicalAddressToString(value);

                                        if (string.IsNullOrEmpty(strValue))
                                        {
                                            for (; j < gcontact.m_ContactEntry.PostalAddresses.Count; ++j)
                                            {
                                                if (gcontact.m_ContactEntry.PostalAddresses[j].Rel == ContactsRelationships.IsOther)
                                                {
                                                    SetSame(false, ref same, "remove the IsOther address in google contact");

                                                    gcontact.m_ContactEntry.PostalAddresses.RemoveAt(j);
                                                    break;
                                                }
                                            }
                                            nOther++;
                                            continue;
                                        }
                                        StructuredPostalAddress address = new StructuredPostalAddress();
                                        address.Rel = ContactsRelationships.IsOther;
                                        address.FormattedAddress = strValue;

                                        if (PostalAddressAlreadyExist(gcontact.m_ContactEntry.PostalAddresses, address))
                                        {
                                            j++;
                                            nOther++;
                                            continue;
                                        }

                                        for (; j < gcontact.m_ContactEntry.PostalAddresses.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.PostalAddresses[j].Rel == ContactsRelationships.IsOther)
                                            {
                                                SetSame(false, ref same, "other address not exist, overwrite the address");

                                                gcontact.m_ContactEntry.PostalAddresses[j] = address;
                                                break;
                                            }
                                        }
                                        if (j == gcontact.m_ContactEntry.PostalAddresses.Count)
                                        {
                                            SetSame(false, ref same, "no IsOther address, so add it directly");
                                            gcontact.m_ContactEntry.PostalAddresses.Add(address);
                                        }

                                        j++;
                                        nOther++;
                                    }

                                    continue;
                                }
                                TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhysicalAddress> Empty Other");
                            }
                            else
                            {
                                // A key carrying none of the three address labels is logged and
                                // skipped.
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <PhysicalAddress> invalid label property: " + key.ToString());
                            }
                        }
                        #endregion
                        // Final trim, as for emails: from the end, one Google address is removed
                        // per unused cap slot of its type, so address types the record did not
                        // fill are removed from Google.
                        for (int i = (gcontact.m_ContactEntry.PostalAddresses.Count - 1); i >= 0; --i)
                        {
                            StructuredPostalAddress address = gcontact.m_ContactEntry.PostalAddresses[i];
                            if ((nMaxHome - nHome <= 0) &&
                                (nMaxWork - nWork <= 0) &&
                                (nMaxOther - nOther <= 0))
                            {
                                break;
                            }

                            if ((address.Rel == ContactsRelationships.IsHome) && (nMaxHome - nHome > 0))
                            {
                                SetSame(false, ref same, "Twice check address.Rel == ContactsRelationships.IsHome && nMaxHome - nHome > 0");

                                gcontact.m_ContactEntry.PostalAddresses.RemoveAt(i);
                                nHome++;
                            }
                            else if ((address.Rel == ContactsRelationships.IsWork) && (nMaxWork - nWork > 0))
                            {
                                SetSame(false, ref same, "Twice check address.Rel == ContactsRelationships.IsWork && nMaxWork - nWork > 0");

                                gcontact.m_ContactEntry.PostalAddresses.RemoveAt(i);
                                nWork++;
                            }
                            else if ((address.Rel == ContactsRelationships.IsOther) && (nMaxOther - nOther > 0))
                            {
                                SetSame(false, ref same, "Twice check address.Rel == ContactsRelationships.IsOther && nMaxOther - nOther > 0");

                                gcontact.m_ContactEntry.PostalAddresses.RemoveAt(i);
                                nOther++;
                            }
                        }

                        #endregion // PhysicalAddress
                        break;

                    case Capability.IMAddress: // multiple
                        #region IMAddress
                        // A null IM map leaves Google's IMs as they are; an empty map still runs
                        // the loop and the MSN step below.
                        if (acontact.IMAddresses == null)
                        {
                            TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            MethodBase.GetCurrentMethod().Name + ", no IMAddresses");
                            break;
                        }

                        // Records whether the record had an X-MSN handle; without one, the
                        // Outlook-only step below removes an MSN IM from Google.
                        bool bGetMsnIm = false;
                        int iNoMSN_IM = 0;
                        // im address "IsOther".
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // The alririo write the default type "DefaultIMAddressLabel"
                            if (key.Equals(new LabelProperty(
                                new string[] { ContactRecord.DefaultIMAddressLabel })))
                            {
                                // IMs are only added: a Google IM missing from the record is not
                                // removed here, except by the MSN step after the loop.
                                if (acontact.IMAddresses.ContainsKey(key) &&
                                    acontact.IMAddresses.TryGetValue(key, out ArrayList values))
                                {
                                    foreach (Microsoft.Communications.Contacts.IMAddress value in values)
                                    {
                                        // An IM with an empty handle is ignored.
                                        if (!string.IsNullOrEmpty(value.Handle))
                                        {
                                            if (value.Protocol == "X-MSN")
                                            {
                                                bGetMsnIm = true;
                                            }
                                                
                                            StringBuilder strType = new StringBuilder();
                                            // Record protocols such as "X-YAHOO" become
                                            // GOOGLE_IM_PROTOCOL_PREFIX followed by YAHOO. An
                                            // unknown protocol is passed through as it stands.
                                            if (!ConvertImProtocol2Google(value.Protocol, ref strType))
                                            {
                                                // ConvertImProtocol2Google appends the prefix before
                                                // it checks the protocol, so on an unknown protocol
                                                // the builder already holds the prefix; it is
                                                // cleared so that only the raw protocol is written.
                                                strType.Remove(0, strType.Length);
                                                strType.Append(value.Protocol);
                                            }

                                            // New IMs are always written with the other rel, and
                                            // IMAddressAlreadyExist also requires the rel to
                                            // match, so a Google IM with the same handle but a
                                            // home or work rel counts as missing.
                                            IMAddress im = new IMAddress(value.Handle);
                                            im.Rel = ContactsRelationships.IsOther;
                                            im.Protocol = strType.ToString();

                                            if (!IMAddressAlreadyExist(gcontact.m_ContactEntry.IMs, im))
                                            {
                                                SetSame(false, ref same, "im address not exist in m_ContactEntry.IMs");

                                                // A missing IM is appended to Google's list; no
                                                // existing item is replaced.
                                                gcontact.m_ContactEntry.IMs.Add(im);
                                            }
                                        }
                                    }
                                    continue;
                                }
                                TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            MethodBase.GetCurrentMethod().Name + ", <IMAddress> Empty IM");
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <IMAddress> invalid label property: " + key.ToString());
                            }
                        }

                        // The Windows Live Messenger is removed form Vista/Win7 from safety sake.
                        // So we need to remove the MSN IM in Alririo PIM. 
                        if ((acontact.FromApp != FromApplication.Outlook) || (bGetMsnIm))
                        {
                            // The MSN step runs only for Outlook records that had no X-MSN handle.
                            break;
                        }
                        
                        // Removes the first Google IM whose protocol contains "MSN". This removal
                        // does not call SetSame, so on its own it leaves dirty unchanged.
                        for (iNoMSN_IM = 0; iNoMSN_IM < gcontact.m_ContactEntry.IMs.Count; ++iNoMSN_IM)
                        {
                            if (!string.IsNullOrEmpty(gcontact.m_ContactEntry.IMs[iNoMSN_IM].Protocol) &&
                                gcontact.m_ContactEntry.IMs[iNoMSN_IM].Protocol.Contains("MSN"))
                            {
                                // The break right after RemoveAt keeps the loop from skipping the
                                // item that moves into this index.
                                gcontact.m_ContactEntry.IMs.RemoveAt(iNoMSN_IM);
                                break;
                            }
                        }
                        #endregion // IMAddress
                        break;

                    case Capability.Url: // multiple
                        #region Url
                        // A null URL map leaves Google's websites untouched, including the removal
                        // steps below.
                        if (acontact.Urls == null)
                        {
                            TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            MethodBase.GetCurrentMethod().Name + ", no Urls");
                            break;
                        }

                        // These flags record whether the record supplied any personal or business
                        // URL; the steps after the loop remove one Google website of each kind the
                        // record lacked.
                        bool bPersonalUrl = false;
                        bool bWorkUrl = false;
                        int idx = 0;
                        // indexFirstMatchedType is the zero-based ordinal of the current URL among
                        // the record's URLs of its kind, and UrlAlreadyExist uses it to find the
                        // Google website of the same rank. The Date case reuses this variable,
                        // since all switch sections share one scope.
                        int indexFirstMatchedType = -1;
                        int indexHomeType = -1;
                        int indexWorkType = -1;
                        // Only keys equal to exactly Url.Personal or exactly Url.Business are
                        // handled; any other key is logged.
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // 1st Homepage
                            if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Url.Personal }))
                               || key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Url.Business })))
                            {
                                // <Url> Empty Url
                                if (acontact.Urls.ContainsKey(key) &&
                                    acontact.Urls.TryGetValue(key, out ArrayList values))
                                {
                                    // The URL values are cast to string, which is the form AddUrl
                                    // receives them in CGoogleContact2ContactRecord.
                                    foreach (String value in values)
                                    {
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            Website url = new Website();
                                            if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Url.Personal })))
                                            {
                                                // The first personal URL gets index 0, the second
                                                // index 1, and so on; work URLs count separately in
                                                // indexWorkType.
                                                indexHomeType++;
                                                indexFirstMatchedType = indexHomeType;

                                                // The rel string starts empty and not null, because
                                                // ConvertUrlProtocol2Google reads its Length;
                                                // "Personal" maps to the rel "home".
                                                string strType = "";
                                                ConvertUrlProtocol2Google("Personal", ref strType);
                                                url.Rel = strType;
                                                bPersonalUrl = true;

                                                TelriRen.Log.WriteLog(
                                                            "ConvertGoogleContact",
                                                            TelriRen.Level.high,
                                                            MethodBase.GetCurrentMethod().Name + ", <Url> Personal Type, website.Href = " + value);
                                            }
                                            else
                                            {
                                                // Same as the personal branch, with the work
                                                // counter; "Business" maps to the rel "work".
                                                indexWorkType++;
                                                indexFirstMatchedType = indexWorkType;

                                                string strType = "";
                                                ConvertUrlProtocol2Google("Business", ref strType);
                                                url.Rel = strType;
                                                bWorkUrl = true;
                                                
                                                TelriRen.Log.WriteLog(
                                                            "ConvertGoogleContact",
                                                            TelriRen.Level.high,
                                                            MethodBase.GetCurrentMethod().Name + ", <Url> Business Type, website.Href = " + value);
                                            }

                                            url.Href = value;

                                            // idx is reset so a value left over from the previous
                                            // URL cannot be mistaken for a match.
                                            idx = -1;
                                            // Example: record personal URLs a and b; Google has
                                            // home x at 0, work y at 1 and home z at 2. For a,
                                            // rank 0 finds index 0, so x becomes a. For b, rank 1
                                            // finds index 2, so z becomes b. A URL found with the
                                            // same rel and href needs no write.
                                            if (!UrlAlreadyExist(gcontact.m_ContactEntry.Websites, url, indexFirstMatchedType, ref idx))
                                            {
                                                SetSame(false, ref same, "url not exist in m_ContactEntry.Websites");

                                                TelriRen.Log.WriteLog(
                                                            "ConvertGoogleContact",
                                                            TelriRen.Level.high,
                                                            MethodBase.GetCurrentMethod().Name + ", <Url> indexFirstMatchedType = " + idx);
                                                // If google has the same type but different URL, use it to overwite the old one.
                                                if (idx != -1)
                                                {
                                                    // Only Href is replaced; the Google website keeps
                                                    // its rel and other properties.
                                                    gcontact.m_ContactEntry.Websites[idx].Href = url.Href;
                                                }
                                                else
                                                {
                                                    // Google has fewer websites of this rel than the
                                                    // record's rank, so the URL is appended.
                                                    gcontact.m_ContactEntry.Websites.Add(url);
                                                }
                                            }
                                        }
                                    }// foreach
                                    // Skips the "Empty Url" log, which is meant for a key that has
                                    // no entry in Urls.
                                    continue;
                                }// if

                                TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <Url> Empty Url");
                                continue;
                            } // 1st Homepage
                            else
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <Url> other label property: " + key.ToString());
                            }
                        }

                        // Clear the url if it don't have any url
                        if (!bPersonalUrl)
                        {
                            // Removes the first Google website with a non-empty href whose rel
                            // contains "home"; only that one website is removed, and only when the
                            // record had no personal URL.
                            for (idx = 0; idx < gcontact.m_ContactEntry.Websites.Count; ++idx)
                            {
                                if (!string.IsNullOrEmpty(gcontact.m_ContactEntry.Websites[idx].Href) &&
                                    gcontact.m_ContactEntry.Websites[idx].Rel.Contains("home"))
                                {
                                    SetSame(false, ref same, "remove url(home) in m_ContactEntry.Websites");

                                    // The break directly after RemoveAt ends the loop before the
                                    // shifted index is used.
                                    gcontact.m_ContactEntry.Websites.RemoveAt(idx);
                                    break;
                                }
                            }
                        }

                        // The record supplied a work URL, so there is nothing to remove for work
                        // and the section ends here.
                        if (bWorkUrl)
                        {
                            break;
                        }

                        // Removes the first Google website with a non-empty href whose rel
                        // contains "work".
                        for (idx = 0; idx < gcontact.m_ContactEntry.Websites.Count; ++idx)
                        {
                            if (!string.IsNullOrEmpty(gcontact.m_ContactEntry.Websites[idx].Href)
                                && gcontact.m_ContactEntry.Websites[idx].Rel.Contains("work"))
                            {
                                SetSame(false, ref same, "remove url(work) in m_ContactEntry.Websites");

                                gcontact.m_ContactEntry.Websites.RemoveAt(idx);
                                break;
                            }
                        }
                        #endregion // Url
                        break;

                    case Capability.Date: // multiple, Birthday and Annihilation
                        #region Date
                        // Counts anniversary keys: the first one has rank 0, and DateAlreadyExist
                        // uses the rank to find the Google anniversary of the same position.
                        indexFirstMatchedType = -1;
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // Dates use the exact labels wab:Birthday and wab:Anniversary, the
                            // same labels the forward converter writes.
                            if (key.Equals(new LabelProperty(new string[] { "wab:Birthday" })))
                            {
                                bBirthday = true;
                                // A birthday key with a value is written as year-MM-DD text
                                // through ConvertDateTimeFormat.
                                if (acontact.Dates.ContainsKey(key) &&
                                    acontact.Dates.TryGetValue(key, out DateTime value))
                                {
                                    // Example: a record date of 2010-02-05 becomes "2010-02-05".
                                    // If Google holds "--02-05", its Substring(1) is "-02-05",
                                    // which the new text ends with, so the yearless form is kept.
                                    string strBirth = ConvertDateTimeFormat(value);
                                    // A Google birthday without a year, "--MM-DD", stays so while
                                    // the month and day are the same.
                                    if (gcontact.m_ContactEntry.Birthday != null && gcontact.m_ContactEntry.Birthday.StartsWith("--") && strBirth.EndsWith(gcontact.m_ContactEntry.Birthday.Substring(1)))
                                    {
                                        strBirth = gcontact.m_ContactEntry.Birthday;
                                    }
                                    // Google's birthday is replaced only when the texts differ
                                    // under EqualsStringValue, that is after trimming and ignoring
                                    // case.
                                    if (!EqualsStringValue(gcontact.m_ContactEntry.Birthday, strBirth))
                                    {
                                        SetSame(false, ref same, "date(Birthday) not exist in m_ContactEntry.Events");

                                        gcontact.m_ContactEntry.Birthday = strBirth;
                                    }
                                }
                                else
                                {
                                    // A birthday key with no value clears Google's birthday to an
                                    // empty string, and marks dirty only when Google had one.
                                    if (gcontact.m_ContactEntry.Birthday != null &&
                                        gcontact.m_ContactEntry.Birthday.Length > 0)
                                    {
                                        SetSame(false, ref same, "date(Birthday) not exist in m_ContactEntry.Events");
                                    }

                                    // This branch leaves an empty string, while the no-key case
                                    // below sets null.
                                    gcontact.m_ContactEntry.Birthday = "";

                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <Date> Empty Birthday date");
                                }
                            }
                            else if (key.Equals(new LabelProperty(new string[] { "wab:Anniversary" })))
                            {
                                bAnniversary = true;
                                if (acontact.Dates.ContainsKey(key) &&
                                    acontact.Dates.TryGetValue(key, out DateTime value))
                                {
                                    // The anniversary is written as an all-day event whose start
                                    // time is the record date.
                                    Event event_ = new Event();
                                    event_.Relation = "anniversary";
                                    event_.When = new Google.GData.Extensions.When();
                                    event_.When.StartTime = value;
                                    event_.When.AllDay = true;

                                    // Rank 0 for the first anniversary key, 1 for the second; the
                                    // rank picks which Google anniversary to update.
                                    indexFirstMatchedType++;
                                    idx = -1;
                                    // A Google anniversary with the same exact StartTime counts as
                                    // already present and needs no write.
                                    if (!DateAlreadyExist(gcontact.m_ContactEntry.Events, event_, indexFirstMatchedType, ref idx))
                                    {
                                        SetSame(false, ref same, "date(Anniversary) not exist in m_ContactEntry.Events");

                                        if (idx != -1)
                                        {
                                            // Updates the start time of the Google anniversary at
                                            // the matching rank, leaving its other fields
                                            // unchanged.
                                            gcontact.m_ContactEntry.Events[idx].When.StartTime = event_.When.StartTime;
                                        }
                                        else
                                        {
                                            // No Google anniversary at that rank exists, so the
                                            // new event is appended.
                                            gcontact.m_ContactEntry.Events.Add(event_);
                                        }
                                    }
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <Date> Empty Anniversary date");
                                }
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <Date> invalid label property: " + key.ToString());
                            }
                        }

                        // No birthday key at all in the Date capability removes the Google
                        // birthday by setting it to null.
                        if (!bBirthday)
                        {
                            if (gcontact.m_ContactEntry.Birthday != null &&
                                gcontact.m_ContactEntry.Birthday.Length > 0)
                            {
                                TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        "ContactRecord.Capability.Date: remove m_ContactEntry.Birthday");

                                SetSame(false, ref same, "date(Birthday) not exist in m_ContactEntry.Birthday");

                                gcontact.m_ContactEntry.Birthday = null;
                            }
                        }

                        // An anniversary key was present, so Google's anniversaries are left as
                        // they are.
                        if (bAnniversary)
                        {
                            break;
                        }

                        // With no anniversary key, the first Google event whose Relation is
                        // "anniversary" is removed; later ones stay.
                        if (gcontact.m_ContactEntry.Events != null && gcontact.m_ContactEntry.Events.Count > 0)
                        {
                            TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "ContactRecord.Capability.Date: remove 1st anniversary in m_ContactEntry.Events");

                            for (idx = 0; idx < gcontact.m_ContactEntry.Events.Count; ++idx)
                            {
                                if (gcontact.m_ContactEntry.Events[idx].Relation.Equals("anniversary"))
                                {
                                    SetSame(false, ref same, "date(Anniversary) not exist in m_ContactEntry.Events");

                                    // The break right after RemoveAt keeps the loop from reading a
                                    // shifted index.
                                    gcontact.m_ContactEntry.Events.RemoveAt(idx);
                                    break;
                                }
                            }
                        }
                        #endregion // Date
                        break;

                    case Capability.PhoneNumber: // multiple
                        #region PhoneNumber

                        #region Setup limit
                        // One cap per Google phone rel; as elsewhere, -1 is replaced by the switch
                        // below or the switch throws.
                        int nMaxHomePhone = -1;
                        int nMaxWorkPhone = -1;
                        int nMaxHomeFax = -1;
                        int nMaxWorkFax = -1;
                        int nMaxMobile = -1;
                        int nMaxPager = -1;
                        int nMaxOth = -1;

                        // AlririoPIM keeps one home, one work, one work fax and one mobile, and no
                        // home fax, pager or other phone. Outlook allows two home, three work and
                        // one of each other type.
                        switch (acontact.FromApp)
                        {
                            case FromApplication.AlririoPIM:
                                // AlririoPIM call google                                
                                nMaxHomePhone = 1;
                                nMaxWorkPhone = 1;
                                nMaxHomeFax = 0;
                                nMaxWorkFax = 1;
                                nMaxMobile = 1;
                                nMaxPager = 0;
                                nMaxOth = 0;
                                break;

                            case FromApplication.Outlook:
                                // Outlook call google, Max 2 Home, 3 Work, 1 HomeFax, 1 WorkFax, 1 Mobile, 1 Pager, 1 Other
                                nMaxHomePhone = 2;
                                nMaxWorkPhone = 3;
                                nMaxHomeFax = 1;
                                nMaxWorkFax = 1;
                                nMaxMobile = 1;
                                nMaxPager = 1;
                                nMaxOth = 1;
                                break;

                            default:
                                throw new NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Google");
                        }
                        #endregion// Setup limit

                        // These counters count the slots used per phone type in this pass: record
                        // numbers matched or written, and Google phones queued for removal.
                        int nHomePhones = 0; // current items in google, IsHome
                        int nWorkPhones = 0; // current items in google, IsWork
                        int nHomeFax = 0;  // current items in google, IsHomeFax
                        int nWorkFax = 0; // current items in google, IsWorkFax
                        int nMobile = 0;  // current items in google, IsMobile
                        int nPager = 0;  // current items in google, IsPager
                        int nOtherPhones = 0;  // current items in google, IsOther

                        // The record has no phones, so Google phones are removed from the end up
                        // to each type's cap, and break skips the matching and the trim.
                        if ((acontact.PhoneNumbers == null) ||
                        (acontact.PhoneNumbers.Count == 0))
                        {
                            TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            MethodBase.GetCurrentMethod().Name + ", no PhoneNumbers");

                            // Walking backwards keeps RemoveAt from shifting phones still to be
                            // visited; rels such as car or general never match and are kept.
                            for (int i = (gcontact.m_ContactEntry.Phonenumbers.Count - 1); i >= 0; --i)
                            {
                                PhoneNumber p = gcontact.m_ContactEntry.Phonenumbers[i];
                                if ((nMaxHomePhone - nHomePhones <= 0) &&
                                    (nMaxWorkPhone - nWorkPhones <= 0) &&
                                    (nMaxHomeFax - nHomeFax <= 0) &&
                                    (nMaxWorkFax - nWorkFax <= 0) &&
                                    (nMaxMobile - nMobile <= 0) &&
                                    (nMaxPager - nPager <= 0) &&
                                    (nMaxOth - nOtherPhones <= 0))
                                {
                                    break;
                                }

                                if ((p.Rel == ContactsRelationships.IsHome) && (nMaxHomePhone - nHomePhones > 0))
                                {
                                    SetSame(false, ref same, "phoneNumber.Rel == ContactsRelationships.IsHome && nMaxHome - nHome > 0");

                                    gcontact.m_ContactEntry.Phonenumbers.RemoveAt(i);
                                    nHomePhones++;
                                }
                                else if ((p.Rel == ContactsRelationships.IsWork) &&
                                            (nMaxWorkPhone - nWorkPhones > 0))
                                {
                                    SetSame(false, ref same, "phoneNumber.Rel == ContactsRelationships.IsWork && nMaxWork - nWork > 0");

                                    gcontact.m_ContactEntry.Phonenumbers.RemoveAt(i);
                                    nWorkPhones++;
                                }
                                else if ((p.Rel == ContactsRelationships.IsHomeFax) &&
                                            (nMaxHomeFax - nHomeFax > 0))
                                {
                                    SetSame(false, ref same, "phoneNumber.Rel == ContactsRelationships.IsHomeFax && nMaxHomeFax - nHomeFax > 0");

                                    gcontact.m_ContactEntry.Phonenumbers.RemoveAt(i);
                                    nHomeFax++;
                                }
                                else if ((p.Rel == ContactsRelationships.IsWorkFax) &&
                                            (nMaxWorkFax - nWorkFax > 0))
                                {
                                    SetSame(false, ref same, "phoneNumber.Rel == ContactsRelationships.IsWorkFax && nMaxWorkFax - nWorkFax > 0");

                                    gcontact.m_ContactEntry.Phonenumbers.RemoveAt(i);
                                    nWorkFax++;
                                }
                                else if ((p.Rel == ContactsRelationships.IsMobile) &&
                                            (nMaxMobile - nMobile > 0))
                                {
                                    SetSame(false, ref same, "phoneNumber.Rel == ContactsRelationships.IsMobile && nMaxMobile - nMobile > 0");

                                    gcontact.m_ContactEntry.Phonenumbers.RemoveAt(i);
                                    nMobile++;
                                }
                                else if ((p.Rel == ContactsRelationships.IsPager) &&
                                            (nMaxPager - nPager > 0))
                                {
                                    SetSame(false, ref same, "phoneNumber.Rel == ContactsRelationships.IsPager && nMaxPager - nPager > 0");

                                    gcontact.m_ContactEntry.Phonenumbers.RemoveAt(i);
                                    nPager++;
                                }
                                else if ((p.Rel == ContactsRelationships.IsOther) &&
                                            (nMaxOth - nOtherPhones > 0))
                                {
                                    SetSame(false, ref same, "phoneNumber.Rel == ContactsRelationships.IsOther && nMaxOther - nOther > 0");

                                    gcontact.m_ContactEntry.Phonenumbers.RemoveAt(i);
                                    nOtherPhones++;
                                }
                            }
                            break;
                        }

                        // Indices of Google phones already claimed in this pass, by a match or by
                        // a write, so that a later record number of another type does not claim
                        // the same Google item. It also protects these items in the final trim.
                        ArrayList itemMappedList = new ArrayList();
                        itemMappedList.Clear();

                        #region Iterating all phones
                        // Phone keys are compared as whole label sets, except mobile, which
                        // accepts any key containing Cellular; the order of the branches decides
                        // where a key with extra labels ends up.
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // 1st  Home - IsHome
                            if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Personal,
                                                                            Microsoft.Communications.Contacts.Labels.PhoneNumber.Voice })))
                            {
                                // The else branch logs a key that has no entry in PhoneNumbers.
                                if (acontact.PhoneNumbers.ContainsKey(key) &&
                                    acontact.PhoneNumbers.TryGetValue(key, out ArrayList OutlookAlririoPhoneNumbers))
                                {
                                    // j is the forward cursor into the Google phone list for this
                                    // key and is reset for every key.
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhoneNumbers)
                                    {
                                        if (nMaxHomePhone >= 0)
                                        {
                                            if (nHomePhones >= nMaxHomePhone)
                                            {
                                                break;
                                            }
                                        }

                                        // An empty number is skipped without using a cap slot and
                                        // without removing a Google phone, unlike the email and
                                        // address cases.
                                        if (string.IsNullOrEmpty(value.Number))
                                        {
                                            continue;
                                        }
                                        // The candidate carries the record number with the home
                                        // rel for the existence test.
                                        PhoneNumber phone = new PhoneNumber(value.Number);
                                        phone.Rel = ContactsRelationships.IsHome;

                                        // A match on rel and exact value also adds that Google
                                        // index to itemMappedList inside PhoneNumberAlreadyExist.
                                        if (PhoneNumberAlreadyExist(gcontact.m_ContactEntry.Phonenumbers,
                                                                    phone,
                                                                    itemMappedList))
                                        {
                                            j++;
                                            nHomePhones++;
                                            continue;
                                        }

                                        // Writes over the first home phone at or after j that has
                                        // not been claimed yet, then claims it.
                                        for (; j < gcontact.m_ContactEntry.Phonenumbers.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.Phonenumbers[j].Rel == ContactsRelationships.IsHome &&
                                                itemMappedList.IndexOf(j) == -1)
                                            {
                                                SetSame(false, ref same, "home phone number not exist, overwrite the phone number");

                                                gcontact.m_ContactEntry.Phonenumbers[j].Value = phone.Value;
                                                itemMappedList.Add(j);
                                                break;
                                            }
                                        }
                                        // No unclaimed home phone was left. The append happens
                                        // when j equals the old Count, which is the index the new
                                        // phone takes, so adding j to itemMappedList claims the
                                        // new item.
                                        if (j == gcontact.m_ContactEntry.Phonenumbers.Count)
                                        {
                                            SetSame(false, ref same, "no IsHome phone number, so add it directly");
                                            gcontact.m_ContactEntry.Phonenumbers.Add(phone);
                                            itemMappedList.Add(j);
                                        }

                                        // j moves past the item just handled, and the home counter
                                        // uses one slot of the cap.
                                        j++;
                                        nHomePhones++;
                                    }// foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhoneNumbers)
                                }// if
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> Empty Home");
                                }
                            } // 1st Home, 
                            // Home Fax
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Personal,
                                                                                    Microsoft.Communications.Contacts.Labels.PhoneNumber.Fax })))
                            {
                                // Same steps as the home branch, with the home fax rel and
                                // counter; the AlririoPIM cap of 0 stops the loop before its first
                                // value.
                                if (acontact.PhoneNumbers.ContainsKey(key) &&
                                    acontact.PhoneNumbers.TryGetValue(key, out ArrayList OutlookAlririoPhones))
                                {                                    
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhones)
                                    {
                                        if (nMaxHomeFax >= 0)
                                        {
                                            if (nHomeFax >= nMaxHomeFax)
                                            {
                                                break;
                                            }
                                        }

                                        if (string.IsNullOrEmpty(value.Number))
                                        {
                                            continue;
                                        }

                                        PhoneNumber phone = new PhoneNumber(value.Number);
                                        phone.Rel = ContactsRelationships.IsHomeFax;

                                        if (PhoneNumberAlreadyExist(gcontact.m_ContactEntry.Phonenumbers,
                                                                    phone,
                                                                    itemMappedList))
                                        {
                                            j++;
                                            nHomeFax++;
                                            continue;
                                        }

                                        for (; j < gcontact.m_ContactEntry.Phonenumbers.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.Phonenumbers[j].Rel == ContactsRelationships.IsHomeFax &&
                                                itemMappedList.IndexOf(j) == -1)
                                            {
                                                SetSame(false, ref same, "HomeFax phone number not exist, overwrite the phone number");

                                                gcontact.m_ContactEntry.Phonenumbers[j].Value = phone.Value;
                                                itemMappedList.Add(j);
                                                break;
                                            }
                                        }
                                        if (j == gcontact.m_ContactEntry.Phonenumbers.Count)
                                        {
                                            SetSame(false, ref same, "no IsHomeFax phone number, so add it directly");
                                            gcontact.m_ContactEntry.Phonenumbers.Add(phone);
                                            itemMappedList.Add(j);
                                        }
                                        j++;
                                        nHomeFax++;
                                    }
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> Empty HomeFax");
                                }
                            }
                            // Mobile (IsMobile)
                            else if (key.ContainsLabel(Microsoft.Communications.Contacts.Labels.PhoneNumber.Cellular))
                            {
                                // Same steps as the home branch, with the mobile rel and counter.
                                if (acontact.PhoneNumbers.ContainsKey(key) &&
                                    acontact.PhoneNumbers.TryGetValue(key, out ArrayList OutlookAlririoPhones))
                                {
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhones)
                                    {
                                        if (nMaxMobile >= 0)
                                        {
                                            if (nMobile >= nMaxMobile)
                                            {
                                                break;
                                            }
                                        }
                                        if (string.IsNullOrEmpty(value.Number))
                                        {
                                            continue;
                                        }

                                        PhoneNumber phone = new PhoneNumber(value.Number);
                                        phone.Rel = ContactsRelationships.IsMobile;

                                        if (PhoneNumberAlreadyExist(gcontact.m_ContactEntry.Phonenumbers,
                                                                    phone,
                                                                    itemMappedList))
                                        {
                                            j++;
                                            nMobile++;
                                            continue;
                                        }

                                        for (; j < gcontact.m_ContactEntry.Phonenumbers.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.Phonenumbers[j].Rel == ContactsRelationships.IsMobile &&
                                                itemMappedList.IndexOf(j) == -1)
                                            {
                                                SetSame(false, ref same, "Mobile phone number not exist, overwrite the phone number");

                                                gcontact.m_ContactEntry.Phonenumbers[j].Value = phone.Value;
                                                itemMappedList.Add(j);
                                                break;
                                            }
                                        }
                                        if (j == gcontact.m_ContactEntry.Phonenumbers.Count)
                                        {
                                            SetSame(false, ref same, "no IsMobile phone number, so add it directly");
                                            gcontact.m_ContactEntry.Phonenumbers.Add(phone);
                                            itemMappedList.Add(j);
                                        }
                                        j++;
                                        nMobile++;
                                    }
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> Empty Mobile");
                                }
                            }
                            // 1st Work - IsWork
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Business,
                                                                                    Microsoft.Communications.Contacts.Labels.PhoneNumber.Voice })))
                            {
                                // Same steps as the home branch, with the work rel and counter;
                                // under Outlook up to three work numbers are matched in turn.
                                if (acontact.PhoneNumbers.ContainsKey(key) &&
                                    acontact.PhoneNumbers.TryGetValue(key, out ArrayList OutlookAlririoPhones))
                                {
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhones)
                                    {
                                        if (nMaxWorkPhone >= 0)
                                        {
                                            if (nWorkPhones >= nMaxWorkPhone)
                                            {
                                                break;
                                            }
                                        }

                                        if (string.IsNullOrEmpty(value.Number))
                                        {
                                            continue;
                                        }
                                        PhoneNumber phone = new PhoneNumber(value.Number);
                                        phone.Rel = ContactsRelationships.IsWork;

                                        if (PhoneNumberAlreadyExist(gcontact.m_ContactEntry.Phonenumbers,
                                                                    phone,
                                                                    itemMappedList))
                                        {
                                            j++;
                                            nWorkPhones++;
                                            continue;
                                        }

                                        for (; j < gcontact.m_ContactEntry.Phonenumbers.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.Phonenumbers[j].Rel == ContactsRelationships.IsWork &&
                                                itemMappedList.IndexOf(j) == -1)
                                            {
                                                SetSame(false, ref same, "Work phone number not exist, overwrite the phone number");

                                                gcontact.m_ContactEntry.Phonenumbers[j].Value = phone.Value;
                                                itemMappedList.Add(j);
                                                break;
                                            }
                                        }
                                        if (j == gcontact.m_ContactEntry.Phonenumbers.Count)
                                        {
                                            SetSame(false, ref same, "no IsWork phone number, so add it directly");
                                            gcontact.m_ContactEntry.Phonenumbers.Add(phone);
                                            itemMappedList.Add(j);
                                        }

                                        j++;
                                        nWorkPhones++;
                                    }// foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhoneNumbers)
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> Empty Work");
                                }
                            }
                            // 1st Work Fax (IsWorkFax)
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Business,
                                                                                    Microsoft.Communications.Contacts.Labels.PhoneNumber.Fax })))
                            {
                                // Same steps as the home branch, with the work fax rel and
                                // counter.
                                if (acontact.PhoneNumbers.ContainsKey(key) &&
                                    acontact.PhoneNumbers.TryGetValue(key, out ArrayList OutlookAlririoPhones))
                                {
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhones)
                                    {
                                        if (nMaxWorkFax >= 0)
                                        {
                                            if (nWorkFax >= nMaxWorkFax)
                                            {
                                                break;
                                            }
                                        }

                                        if (string.IsNullOrEmpty(value.Number))
                                        {
                                            continue;
                                        }
                                        PhoneNumber phone = new PhoneNumber(value.Number);
                                        phone.Rel = ContactsRelationships.IsWorkFax;

                                        if (PhoneNumberAlreadyExist(gcontact.m_ContactEntry.Phonenumbers,
                                                                    phone,
                                                                    itemMappedList))
                                        {
                                            j++;
                                            nWorkFax++;
                                            continue;
                                        }

                                        for (; j < gcontact.m_ContactEntry.Phonenumbers.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.Phonenumbers[j].Rel == ContactsRelationships.IsWorkFax &&
                                                itemMappedList.IndexOf(j) == -1)
                                            {
                                                SetSame(false, ref same, "WorkFax phone number not exist, overwrite the phone number");

                                                gcontact.m_ContactEntry.Phonenumbers[j].Value = phone.Value;
                                                itemMappedList.Add(j);
                                                break;
                                            }
                                        }
                                        if (j == gcontact.m_ContactEntry.Phonenumbers.Count)
                                        {
                                            SetSame(false, ref same, "no IsWorkFax phone number, so add it directly");
                                            gcontact.m_ContactEntry.Phonenumbers.Add(phone);
                                            itemMappedList.Add(j);
                                        }
                                        j++;
                                        nWorkFax++;
                                    }// foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhoneNumbers)
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> Empty WorkFax");
                                }
                            }
                            // Pager (IsPager)
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Pager })))
                            {
                                // Pagers are handled differently from the other types: there is no
                                // cap test inside the loop and no overwriting, so a pager missing
                                // from Google is appended.
                                if (acontact.PhoneNumbers.ContainsKey(key) &&
                                    acontact.PhoneNumbers.TryGetValue(key, out ArrayList OutlookAlririoPhones))
                                {
                                    foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhones)
                                    {
                                        if (string.IsNullOrEmpty(value.Number))
                                        {
                                            continue;
                                        }

                                        PhoneNumber phone = new PhoneNumber(value.Number);
                                        phone.Rel = ContactsRelationships.IsPager;

                                        // The claimed index is recorded both on a match, inside
                                        // PhoneNumberAlreadyExist, and on an append, as the new
                                        // last index.
                                        if (!PhoneNumberAlreadyExist(gcontact.m_ContactEntry.Phonenumbers,
                                                                        phone,
                                                                        itemMappedList))
                                        {
                                            SetSame(false, ref same, "Pager not exist in m_ContactEntry.Phonenumbers");

                                            gcontact.m_ContactEntry.Phonenumbers.Add(phone);
                                            itemMappedList.Add(gcontact.m_ContactEntry.Phonenumbers.Count - 1);
                                        }
                                        // Each non-empty pager number uses a slot, whether or not
                                        // it was appended, which keeps the trim below from
                                        // removing Google pagers while slots are filled.
                                        nPager++;
                                    }// foreach
                                }// if
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> Empty Pager");
                                }
                            }
                            // Other
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Voice })))
                            {
                                // Other
                                if (acontact.PhoneNumbers.ContainsKey(key) &&
                                    acontact.PhoneNumbers.TryGetValue(key, out ArrayList OutlookAlririoPhones))
                                {
                                    // Same steps as the home branch, with the other rel and
                                    // counter; the AlririoPIM cap of 0 stops the loop before its
                                    // first value.
                                    int j = 0;
                                    foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhones)
                                    {
                                        if (nMaxOth >= 0)
                                        {
                                            if (nOtherPhones >= nMaxOth)
                                            {
                                                break;
                                            }
                                        }

                                        if (string.IsNullOrEmpty(value.Number))
                                        {
                                            continue;
                                        }

                                        PhoneNumber phone = new PhoneNumber(value.Number);
                                        phone.Rel = ContactsRelationships.IsOther;

                                        if (PhoneNumberAlreadyExist(gcontact.m_ContactEntry.Phonenumbers,
                                                                    phone,
                                                                    itemMappedList))
                                        {
                                            j++;
                                            nOtherPhones++;
                                            continue;
                                        }

                                        for (; j < gcontact.m_ContactEntry.Phonenumbers.Count; ++j)
                                        {
                                            if (gcontact.m_ContactEntry.Phonenumbers[j].Rel == ContactsRelationships.IsOther &&
                                                itemMappedList.IndexOf(j) == -1)
                                            {
                                                SetSame(false, ref same, "other phone number not exist, overwrite the phone number");

                                                gcontact.m_ContactEntry.Phonenumbers[j].Value = phone.Value;
                                                itemMappedList.Add(j);
                                                break;
                                            }
                                        }
                                        if (j == gcontact.m_ContactEntry.Phonenumbers.Count)
                                        {
                                            SetSame(false, ref same, "no IsOther phone number, so add it directly");
                                            gcontact.m_ContactEntry.Phonenumbers.Add(phone);
                                            itemMappedList.Add(j);
                                        }

                                        j++;
                                        nOtherPhones++;
                                    }// foreach (Microsoft.Communications.Contacts.PhoneNumber value in OutlookAlririoPhoneNumbers)
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> Empty WorkFax");
                                }
                            }
                            else
                            {
                                // A key matching none of the seven phone label sets is logged and
                                // skipped.
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> invalid label property: " + key.ToString());
                            }
                        }
                        #endregion

                        // Indices to delete are collected first and removed afterwards, so that
                        // the itemMappedList indices stay valid while the list is being scanned.
                        ArrayList toDelPhoneItems = new ArrayList();
                        toDelPhoneItems.Clear();
                        // check and confirm all limit
                        for (int i = (gcontact.m_ContactEntry.Phonenumbers.Count - 1); i >= 0; --i)
                        {
                            PhoneNumber p = gcontact.m_ContactEntry.Phonenumbers[i];
                            // All caps used up means no phone can still be queued, so the scan
                            // stops.
                            if ((nMaxHomePhone - nHomePhones <= 0) &&
                                 (nMaxWorkPhone - nWorkPhones <= 0) &&
                                 (nMaxHomeFax - nHomeFax <= 0) &&
                                 (nMaxWorkFax - nWorkFax <= 0) &&
                                 (nMaxMobile - nMobile <= 0) &&
                                 (nMaxPager - nPager <= 0) &&
                                 (nMaxOth - nOtherPhones <= 0))
                            {
                                break;
                            }

                            // A Google phone is queued only when its type has a free slot and no
                            // record number claimed it. A claimed phone does not use a slot, so
                            // the scan goes on looking for an unclaimed one of the same type.
                            if ((p.Rel == ContactsRelationships.IsHome) && (nMaxHomePhone - nHomePhones > 0))
                            {
                                SetSame(false, ref same, "current home phone remove");

                                // Example with Outlook caps: one record home number was written
                                // into Google index 0, so nHomePhones is 1; Google also has an
                                // unclaimed home phone at index 3. Scanning from the end, index 3
                                // is queued and nHomePhones becomes 2.
                                if (itemMappedList.IndexOf(i) == -1)
                                {
                                    toDelPhoneItems.Add(i);
                                    nHomePhones++;
                                };
                            }
                            else if ((p.Rel == ContactsRelationships.IsWork) &&
                                        (nMaxWorkPhone - nWorkPhones > 0))
                            {
                                SetSame(false, ref same, "current work phone remove");

                                if (itemMappedList.IndexOf(i) == -1)
                                {
                                    toDelPhoneItems.Add(i);
                                    nWorkPhones++;
                                }
                            }
                            else if ((p.Rel == ContactsRelationships.IsHomeFax) &&
                                        (nMaxHomeFax - nHomeFax > 0))
                            {
                                SetSame(false, ref same, "current home fax phone remove");

                                if (itemMappedList.IndexOf(i) == -1)
                                {
                                    toDelPhoneItems.Add(i);
                                    nHomeFax++;
                                }
                            }
                            else if ((p.Rel == ContactsRelationships.IsWorkFax) &&
                                        (nMaxWorkFax - nWorkFax > 0))
                            {
                                SetSame(false, ref same, "current work fax phone remove");

                                if (itemMappedList.IndexOf(i) == -1)
                                {
                                    toDelPhoneItems.Add(i);
                                    nWorkFax++;
                                }
                            }
                            else if ((p.Rel == ContactsRelationships.IsMobile) &&
                                        (nMaxMobile - nMobile > 0))
                            {
                                SetSame(false, ref same, "current mobile phone remove");

                                if (itemMappedList.IndexOf(i) == -1)
                                {
                                    toDelPhoneItems.Add(i);
                                    nMobile++;
                                }
                            }
                            else if ((p.Rel == ContactsRelationships.IsPager) &&
                                        (nMaxPager - nPager > 0))
                            {
                                SetSame(false, ref same, "current pager phone remove");

                                if (itemMappedList.IndexOf(i) == -1)
                                {
                                    toDelPhoneItems.Add(i);
                                    nPager++;
                                }
                            }
                            else if ((p.Rel == ContactsRelationships.IsOther) &&
                                        (nMaxOth - nOtherPhones > 0))
                            {
                                SetSame(false, ref same, "current other phone remove");

                                if (itemMappedList.IndexOf(i) == -1)
                                {
                                    toDelPhoneItems.Add(i);
                                    nOtherPhones++;
                                }
                            }
                        }

                        // The indices were collected in descending order, so removing them in list
                        // order never shifts an index that is still to be removed.
                        for (int j = 0; j < toDelPhoneItems.Count; ++j)
                        {
                            int iDelItem = (int)toDelPhoneItems[j];
                            gcontact.m_ContactEntry.Phonenumbers.RemoveAt(iDelItem);
                        }
                        #endregion // PhoneNumber
                        break;

                    case Capability.Photo: // only one
                        #region Photo
                        // A null photo map clears the path; the path is what later code uses as
                        // the Google photo source.
                        if (acontact.Photos == null)
                        {
                            TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            MethodBase.GetCurrentMethod().Name + ", no Photos");
                            if (!string.IsNullOrEmpty(gcontact.m_strPhotoPath))
                            {
                                gcontact.m_strPhotoPath = string.Empty;
                            }
                            break;
                        }

                        // Tracks whether a usable photo was found; if not, the path is cleared
                        // after the loop.
                        bool bFinished = false;
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // Only keys containing the UserTile label are used. If several match,
                            // the last usable one sets the path.
                            if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Image.UserTile })))
                            {
                                if (acontact.Photos.ContainsKey(key) &&
                                    acontact.Photos.TryGetValue(key, out Photo value))
                                {
                                    // Binary photo data takes priority over the photo Url.
                                    if (value.Value != null && value.Value.Length > 0)
                                    {
                                        // A new, uniquely named .jpg in the temp folder; Image.Save
                                        // picks the format from that extension.
                                        String strFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".jpg");
                                        try
                                        {
                                            // The stream is decoded as an image; data that is not
                                            // an image throws and is caught below, which leaves
                                            // bFinished false.
                                            Image image = Image.FromStream(value.Value);
                                            // force temp jpg save, previous path is different with the last one, this is because save 
                                            // file as different format may cause miss.
                                            image.Save(strFilename);
                                            // The path points at the new temp file. Because the
                                            // file name is new on every run, the path differs on
                                            // every conversion that carries binary data.
                                            gcontact.m_strPhotoPath = strFilename;
                                            bFinished = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            // A decode or save failure is logged; unless a later
                                            // key succeeds, the path is cleared after the loop.
                                            TelriRen.Log.WriteLog(
                                                "ConvertGoogleContact",
                                                TelriRen.Level.high,
                                                MethodBase.GetCurrentMethod().Name + ", <Photo> binary value to " + strFilename + " failed: " + ex.Message);
                                        }
                                    }
                                    else if (null != value.Url && !string.IsNullOrEmpty(value.Url.LocalPath))
                                    {
                                        string strHeader = "file:///";
                                        if (value.Url.LocalPath.StartsWith(strHeader, StringComparison.OrdinalIgnoreCase))
                                        {
                                            string strLocal = value.Url.LocalPath.Substring(strHeader.Length);
                                            gcontact.m_strPhotoPath = strLocal;
                                            bFinished = true;
                                        }
                                        else
                                        {
                                            strHeader = "file://";
                                            if (value.Url.LocalPath.StartsWith(strHeader, StringComparison.OrdinalIgnoreCase))
                                            {
                                                string strLocal = value.Url.LocalPath.Substring(strHeader.Length);
                                                gcontact.m_strPhotoPath = strLocal;
                                                bFinished = true;
                                            }
                                            else
                                            {
                                                // Without either prefix the LocalPath is used
                                                // unchanged.
                                                gcontact.m_strPhotoPath = value.Url.LocalPath;
                                                bFinished = true;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // A photo with neither data nor a Url path is logged and
                                        // does not set bFinished.
                                        TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "TODO, " + MethodBase.GetCurrentMethod().Name + ", <Photo> invalid photo");
                                    }
                                }// if
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", <Photo> Empty photo");
                                }
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <Photo> invalid label property: " + key.ToString());
                            }
                        }

                        // No photo was usable, so any earlier path is cleared and Google's photo
                        // is treated as removed.
                        if ((!bFinished) && (!string.IsNullOrEmpty(gcontact.m_strPhotoPath)))
                        {
                            gcontact.m_strPhotoPath = string.Empty;
                        }
                        #endregion // Photo
                        break;

                    case Capability.Notes: // multiple
                        #region Notes
                        // Only the first note is written; further notes are ignored.
                        string strNote = string.Empty;
                        // Notes are read with a null label, the same way the forward converter
                        // adds them.
                        acontact.GetNotesList(null, out ArrayList allNotes);
                        if (allNotes.Count > 0)
                        {
                            strNote = (string)allNotes[0];
                        }

                        // The comparison is trimmed and ignores case, so a case-only difference
                        // does not mark dirty, but the record text is written below in either
                        // case.
                        if (!EqualsStringValue(gcontact.m_ContactEntry.Content.Content, strNote))
                        {
                            SetSame(false, ref same, "Not equal=>m_ContactEntry.Content.Content: " + gcontact.m_ContactEntry.Content.Content +
                                                                                            ",acontact.Notes:" + strNote);
                        }

                        // Content is assumed to exist on the entry here; its text is replaced by
                        // the note, or by an empty string when the record has no note.
                        gcontact.m_ContactEntry.Content.Content = strNote;
                        #endregion // Notes

                        break;

                    case Capability.Mailer: // only one
                        #region Mailer
                        #endregion // Mailer
                        // Mailer has no Google counterpart and is left unhandled.
                        break;

                    case Capability.Position: // only one
                        #region Position
                        Microsoft.Communications.Contacts.PositionBuilder position = new PositionBuilder();
                        // The first record position supplies the job title and company; with none,
                        // both stay empty.
                        acontact.GetPositionList(null, out ArrayList allPositionList);
                        if ((allPositionList != null) && (allPositionList.Count > 0))
                        {
                            position.JobTitle = ((Microsoft.Communications.Contacts.Position)allPositionList[0]).JobTitle;
                            position.Company = ((Microsoft.Communications.Contacts.Position)allPositionList[0]).Company;
                        }

                        // An empty Google organization list counts as a difference only when the
                        // record has a title or a company.
                        if (gcontact.m_ContactEntry.Organizations.Count == 0)
                        {
                            if (!string.IsNullOrEmpty(position.JobTitle) || !string.IsNullOrEmpty(position.Company))
                            {
                                SetSame(false, ref same, "m_ContactEntry.Organizations is empty, but acontact.Position has JobTitle or Company");
                            }
                        }

                        if (gcontact.m_ContactEntry.Organizations.Count > 0)
                        {
                            // The title is compared first; the company is compared only when the
                            // titles match, so one reason at most is logged.
                            if (!EqualsStringValue(gcontact.m_ContactEntry.Organizations[0].Title, position.JobTitle))
                            {
                                SetSame(false, ref same, "Not equal=>m_ContactEntry.Organizations[0].Title: " + gcontact.m_ContactEntry.Organizations[0].Title +
                                                                                                ",acontact.Position.JobTitle: " + position.JobTitle);
                            }
                            else if (!EqualsStringValue(gcontact.m_ContactEntry.Organizations[0].Name, position.Company))
                            {
                                SetSame(false, ref same, "Not equal=>m_ContactEntry.Organizations[0].Name: " + gcontact.m_ContactEntry.Organizations[0].Name +
                                                                                                ",acontact.Position.Company: " + position.Company);
                            }
                        }

                        // A fresh organization holding just the title, the company and the other
                        // rel is built.
                        Organization org = new Organization();
                        org.Title = position.JobTitle;
                        org.Name = position.Company;
                        org.Rel = ContactsRelationships.IsOther;

                        // Every Google organization is replaced by this one, even when nothing
                        // differed, so extra organizations and any other organization fields are
                        // dropped.
                        gcontact.m_ContactEntry.Organizations.Clear();
                        gcontact.m_ContactEntry.Organizations.Add(org);
                        #endregion // Position
                        break;

                    default:
                        // Capabilities without a case here are logged and ignored.
                        TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        MethodBase.GetCurrentMethod().Name + ", invalid key: " + pairs.Key.ToString());
                        break;
                }
            }

            // Spouse

            if (acontact.Spouse.Equals(""))
            {
                // An empty record spouse removes the first Google relation whose Rel is exactly
                // "spouse".
                int idx = 0;
                foreach (Relation rel in gcontact.m_ContactEntry.Relations)
                {
                    if (rel.Rel.Equals("spouse"))
                    {
                        // The break right after RemoveAt stops the foreach before it would move on
                        // over the changed collection.
                        gcontact.m_ContactEntry.Relations.RemoveAt(idx);
                        SetSame(false, ref same, "Not equal=>m_ContactEntry.Content.Content: Remove Spouse");
                        break;
                    }

                    idx++;
                }
            }
            else
            {
                // A non-empty spouse replaces the value of the first "spouse" relation, or a new
                // relation is added when there is none.
                int idx = 0;
                bool bFind = false;
                foreach (Relation rel in gcontact.m_ContactEntry.Relations)
                {
                    if (rel.Rel.Equals("spouse"))
                    {
                        bFind = true;
                        // The relation is written through the index, because idx tracks the
                        // position of the item currently visited in the foreach.
                        gcontact.m_ContactEntry.Relations[idx].Value = acontact.Spouse;
                        SetSame(false, ref same, "Not equal=>m_ContactEntry.Content.Content: Update Spouse");
                        break;
                    }

                    idx++;
                }

                if (!bFind)
                {
                    // No spouse relation existed, so one is created with the record's spouse as
                    // its value.
                    Relation r = new Relation();
                    r.Value = acontact.Spouse;
                    r.Rel = "spouse";
                    gcontact.m_ContactEntry.Relations.Add(r);
                    SetSame(false, ref same, "Not equal=>m_ContactEntry.Content.Content: Add Spouse");
                }
            }

            // dirty is the inverse of same: true once any SetSame(false) ran in this call.
            dirty = !same;
            return true;
        }
        #endregion


        #region IsDirty
        /// <summary>
        /// Reports whether updated differs from original in any field that
        /// ContactRecord2CGoogleContact would write to Google, going through the capabilities of
        /// updated only and returning true at the first difference. Capabilities present only in
        /// original are not checked. Null records or capability maps throw. The spouse is compared
        /// after the loop.
        /// </summary>
        public static bool IsDirty(ContactRecord original, ContactRecord updated)
        {
            // Both records must exist; the message text is passed as the exception's argument.
            if (null == original || null == updated)
            {
                throw new System.ArgumentNullException("Input original or updated is null.");
            }
            if (null == original.Capabilities || null == updated.Capabilities)
            {
                throw new System.ArgumentException("The Capabilities of original or updated is null.");
            }            

            // Capabilities listed only in original are never visited, since the loop runs over the
            // updated map.
            foreach (KeyValuePair<Capability, ArrayList> pairs in updated.Capabilities)
            {
                switch (pairs.Key)
                {
                    case Capability.PhysicalAddress: // multiple
                        #region PhysicalAddress
                        // A group that is empty on one side and not on the other is a change
                        // without further comparison; the check is skipped when either map is
                        // null.
                        if ((original.Addresses != null) && (updated.Addresses != null))
                        {
                            if (((original.Addresses.Count != 0) && (updated.Addresses.Count == 0)) ||
                                ((original.Addresses.Count == 0) && (updated.Addresses.Count != 0)))
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal => original.Addresses.Count: " + original.Addresses.Count.ToString() + 
                                        ", updated.Addresses.Count: " + updated.Addresses.Count.ToString());
                                return true;
                            }
                        }

                        // These caps repeat the ones in ContactRecord2CGoogleContact so that only the
                        // fields that will reach Google are compared. Changing one table without
                        // the other makes change detection and the write disagree.
                        int nMaxHome = -1;
                        int nMaxWork = -1;
                        int nMaxOther = -1;

                        // These caps decide how many items per label PhysicalAddressEqual
                        // compares, so items beyond a cap do not make the records differ.
                        switch (updated.FromApp)
                        {
                            case FromApplication.AlririoPIM:
                                // AlririoPIM call google                                
                                nMaxHome = 1;
                                nMaxWork = 1;
                                nMaxOther = 0;
                                break;

                            case FromApplication.Outlook:
                                // Outlook call google, Max 1 Home, 1 Work, 1 other
                                nMaxHome = 1;
                                nMaxWork = 1;
                                nMaxOther = 1;
                                break;

                            default:
                                throw new NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Google");
                        }

                        // Each address type is compared once even if several keys match it; the
                        // flags skip repeat keys.
                        bool bHome = false;
                        bool bWork = false;
                        bool bOther = false;

                        // Keys are matched with Contains, in the order Personal, Business, Postal,
                        // as in the writer.
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // 1st Home - IsHome
                            if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Address.Personal })))
                            {
                                if (bHome)
                                {
                                    continue;
                                }

                                // PhysicalAddressEqual compares the two maps for this key up to
                                // the cap.
                                if (!ContactRecord.PhysicalAddressEqual(original.Addresses,
                                                      updated.Addresses,
                                                      key,
                                                      nMaxHome))
                                {
                                    TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not equal => original.Addresses[Personal] != updated.Addresses[Personal]");
                                    return true;  // Not equal
                                }
                                bHome = true;
                            }
                            // 1st Work ID, Enterprise Account
                            else if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Address.Business })))
                            {
                                if (bWork)
                                {
                                    continue;
                                }

                                if (!ContactRecord.PhysicalAddressEqual(original.Addresses,
                                                      updated.Addresses,
                                                      key,
                                                      nMaxWork))
                                {
                                    TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not equal => original.Addresses[Business] != updated.Addresses[Business]");
                                    return true;  // Not equal
                                }
                                bWork = true;
                            }
                            // 1st Prefer Contact for Contact.
                            else if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Address.Postal })))
                            {
                                if (bOther)
                                {
                                    continue;
                                }

                                if (!ContactRecord.PhysicalAddressEqual(original.Addresses,
                                                      updated.Addresses,
                                                      key,
                                                      nMaxOther))
                                {
                                    TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not equal => original.Addresses[Other] != updated.Addresses[Other]");
                                    return true;  // Not equal
                                }
                                bOther = true;
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <PhysicalAddress> invalid label property: " + key.ToString());
                            }

                            // All three types compared means later keys cannot change the result,
                            // so the loop ends.
                            if (bHome && bWork && bOther)
                            {
                                break;
                            }
                        }
                        #endregion
                        break;

                    case Capability.EmailAddress: // multiple
                        #region Email Address
                        // Same empty-versus-filled test as for addresses.
                        if ((original.EmailAddresses != null) && (updated.EmailAddresses != null))
                        {
                            if (((original.EmailAddresses.Count != 0) && (updated.EmailAddresses.Count == 0)) ||
                                ((original.EmailAddresses.Count == 0) && (updated.EmailAddresses.Count != 0)))
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal => original.EmailAddresses.Count: " + original.EmailAddresses.Count.ToString() +
                                        ", updated.EmailAddresses.Count: " + updated.EmailAddresses.Count.ToString());
                                return true;
                            }
                        }

                        // Email caps repeat the table in the writer's EmailAddress case.
                        int nMaxPersonal = -1;
                        int nMaxBusiness = -1;
                        int nMaxPrefer = -1;

                        switch (updated.FromApp)
                        {
                            case FromApplication.AlririoPIM:
                                // AlririoPIM call google
                                nMaxPersonal = 1;
                                nMaxBusiness = 1;
                                nMaxPrefer = 0;
                                break;

                            case FromApplication.Outlook:
                                // Outlook call google, Max 1 Home, 1 Work, 1 Other
                                nMaxPersonal = 1;
                                nMaxBusiness = 1;
                                nMaxPrefer = 1;
                                break;

                            default:
                                throw new NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Google");
                        }

                        // One comparison per email type, as in the address case.
                        bool bPersonal = false;
                        bool bBusiness = false;
                        bool bPrefer = false;

                        // Keys are matched with Contains, in the order Personal, Business,
                        // Preferred.
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // Home - IsHome
                            if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Email.Personal })))
                            {
                                if (bPersonal)
                                {
                                    continue;
                                }

                                // EMailEqual compares this key's emails in both records, up to the
                                // cap.
                                if (!ContactRecord.EMailEqual(original.EmailAddresses,
                                                    updated.EmailAddresses,
                                                    key,
                                                    nMaxPersonal))
                                {
                                    TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not equal => original.EmailAddresses[Personal] != updated.EmailAddresses[Personal]");
                                    return true;
                                }
                                bPersonal = true;
                            }
                            // Work ID, Enterprise Account (IsWork)
                            else if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Email.Business })))
                            {
                                if (bBusiness)
                                {
                                    continue;
                                }

                                if (!ContactRecord.EMailEqual(original.EmailAddresses,
                                                    updated.EmailAddresses,
                                                    key,
                                                    nMaxBusiness))
                                {
                                    TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not equal => original.EmailAddresses[Business] != updated.EmailAddresses[Business]");
                                    return true;
                                }
                                bBusiness = true;
                            }
                            // Prefer Contact for Contact.(IsOther)
                            else if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Email.Preferred })))
                            {
                                if (bPrefer)
                                {
                                    continue;
                                }

                                if (!ContactRecord.EMailEqual(original.EmailAddresses,
                                                        updated.EmailAddresses,
                                                        key,
                                                        nMaxPrefer))
                                {
                                    TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not equal => original.EmailAddresses[Preferred] != updated.EmailAddresses[Preferred]");
                                    return true;
                                }
                                bPrefer = true;
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <EmailAddress> invalid label property: " + key.ToString());
                            }

                            if (bPersonal && bBusiness && bPrefer)
                            {
                                break;
                            }
                        }
                        #endregion // Email Address
                        break;

                    case Capability.IMAddress: // multiple
                        #region IMAddress
                        // An IM group that is empty on one side and not on the other is a change.
                        if ((original.IMAddresses != null) && (updated.IMAddresses != null))
                        {
                            if (((original.IMAddresses.Count != 0) && (updated.IMAddresses.Count == 0)) ||
                                ((original.IMAddresses.Count == 0) && (updated.IMAddresses.Count != 0)))
                            {
                                TelriRen.Log.WriteLog(
                                "ConvertGoogleContact",
                                TelriRen.Level.high,
                                "Not equal => original.IMAddresses.Count: " + original.IMAddresses.Count.ToString() +
                                    ", updated.IMAddresses.Count: " + updated.IMAddresses.Count.ToString());
                                return true;
                            }
                        }

                        // Only X-MSN handles are compared: none for AlririoPIM and one for
                        // Outlook. IMs of other protocols never make IsDirty return true beyond
                        // the empty-versus-filled test above.
                        int nMaxMSN = -1;

                        switch (updated.FromApp)
                        {
                            case FromApplication.AlririoPIM:
                                // AlririoPIM call google
                                nMaxMSN = 0;
                                break;

                            case FromApplication.Outlook:
                                // Outlook call google, Max 1 Other
                                nMaxMSN = 1;
                                break;

                            default:
                                throw new NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Google");
                        }

                        // im address "IsOther".
                        // Only in Outlook contact
                        if (!ContactRecord.IMAddressEqual(original.IMAddresses,
                                            updated.IMAddresses,
                                            "X-MSN",
                                            nMaxMSN))
                        {
                            // The X-MSN handles differ within the cap, which the Outlook MSN step
                            // of the writer would act on.
                            TelriRen.Log.WriteLog(
                                "ConvertGoogleContact",
                                TelriRen.Level.high,
                                "Not equal => original.IMAddresses[X-MSN] != updated.IMAddresses[X-MSN]");
                            return true;
                        }
                        #endregion
                        break;

                    case Capability.Date: // multiple, Birthday and Annihilation
                        #region Date
                        // A date group that is empty on one side and not on the other is a change.
                        if ((original.Dates != null) && (updated.Dates != null))
                        {
                            if (((original.Dates.Count != 0) && (updated.Dates.Count == 0)) ||
                                ((original.Dates.Count == 0) && (updated.Dates.Count != 0)))
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal => original.Dates.Count: " + original.Dates.Count.ToString() +
                                        ", updated.Dates.Count: " + updated.Dates.Count.ToString());
                                return true;
                            }
                        }

                        // Birthday and anniversary are compared by label; other date labels are
                        // not compared.
                        if (!ContactRecord.DateEqual(original.Dates,
                                        updated.Dates,
                                        "wab:Birthday"))
                        {
                            TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal(Birthday) => original.Dates[" + original.Dates + "] != updated.Dates[" + updated.Dates + "]");
                            return true;
                        }

                        if (!ContactRecord.DateEqual(original.Dates,
                                        updated.Dates,
                                        "wab:Anniversary"))
                        {
                            TelriRen.Log.WriteLog(
                                "ConvertGoogleContact",
                                TelriRen.Level.high,
                                "Not equal(Anniversary) => original.Dates[" + original.Dates + "] != updated.Dates[" + updated.Dates + "]");
                            return true;
                        }
                        #endregion // Date
                        break;

                    case Capability.PhoneNumber: // multiple
                        #region PhoneNumber
                        // A phone group that is empty on one side and not on the other is a
                        // change.
                        if ((updated.PhoneNumbers != null) && (original.PhoneNumbers != null))
                        {
                            if (((original.PhoneNumbers.Count != 0) && (updated.PhoneNumbers.Count == 0)) ||
                                ((original.PhoneNumbers.Count == 0) && (updated.PhoneNumbers.Count != 0)))
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal => original.PhoneNumbers.Count: " + original.PhoneNumbers.Count.ToString() +
                                        ", updated.PhoneNumbers.Count: " + updated.PhoneNumbers.Count.ToString());
                                return true;
                            }
                        }

                        #region Setup limit
                        // Phone caps repeat the writer's PhoneNumber table, so numbers beyond a
                        // cap do not make the records differ.
                        int nMaxHomePhone = -1;
                        int nMaxWorkPhone = -1;
                        int nMaxHomeFax = -1;
                        int nMaxWorkFax = -1;
                        int nMaxMobile = -1;
                        int nMaxPager = -1;
                        int nMaxOth = -1;

                        switch (updated.FromApp)
                        {
                            case FromApplication.AlririoPIM:
                                // AlririoPIM call google                                
                                nMaxHomePhone = 1;
                                nMaxWorkPhone = 1;
                                nMaxHomeFax = 0;
                                nMaxWorkFax = 1;
                                nMaxMobile = 1;
                                nMaxPager = 0;
                                nMaxOth = 0;
                                break;

                            case FromApplication.Outlook:
                                // Outlook call google, Max 2 Home, 3 Work, 1 HomeFax, 1 WorkFax, 1 Mobile, 1 Pager, 1 Other
                                nMaxHomePhone = 2;
                                nMaxWorkPhone = 3;
                                nMaxHomeFax = 1;
                                nMaxWorkFax = 1;
                                nMaxMobile = 1;
                                nMaxPager = 1;
                                nMaxOth = 1;
                                break;

                            default:
                                throw new NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Google");
                        }
                        #endregion // Setup limit


                        // One comparison per phone type; a later key that matches an already
                        // compared type is skipped.
                        bool bHomePhone = false;
                        bool bWorkPhone = false;
                        bool bHomeFax = false;
                        bool bWorkFax = false;
                        bool bMobile = false;
                        bool bPager = false;
                        bool bOtherPhone = false;

                        // Most phone keys must equal a whole label set, as in the writer.
                        foreach (LabelProperty key in pairs.Value)
                        {
                            // 1st  Home - IsHome
                            if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Personal,
                                                                            Microsoft.Communications.Contacts.Labels.PhoneNumber.Voice })))
                            {
                                if (bHomePhone)
                                {
                                    continue;
                                }

                                if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers,
                                                      updated.PhoneNumbers,
                                                      key,
                                                      nMaxHomePhone))
                                {
                                    TelriRen.Log.WriteLog(
                                                "ConvertGoogleContact",
                                                TelriRen.Level.high,
                                                "Not equal => original.PhoneNumbers[Home] != updated.PhoneNumbers[Home]");
                                    return true;
                                }
                                bHomePhone = true;
                            } // 1st Home, 
                            // Home Fax
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Personal,
                                                                                    Microsoft.Communications.Contacts.Labels.PhoneNumber.Fax })))
                            { 
                                if (bHomeFax)
                                {
                                    continue;
                                }

                                if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers,
                                                      updated.PhoneNumbers,
                                                      key,
                                                      nMaxHomeFax))
                                {
                                    TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not equal => original.PhoneNumbers[HomeFax] != updated.PhoneNumbers[HomeFax]");
                                    return true;
                                }
                                bHomeFax = true;
                            }
                            // Mobile (IsMobile)
                            else if ((key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Personal,
                                                                                Microsoft.Communications.Contacts.Labels.PhoneNumber.Cellular })))||
                                (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Cellular }))))
                            {
                                // Mobile here accepts only Cellular alone or Personal with
                                // Cellular, while the writer accepts any key containing Cellular.
                                if (bMobile)
                                {
                                    continue;
                                }

                                // PhoneNumberEqual compares this key's numbers in both records up
                                // to the mobile cap.
                                if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers,
                                                      updated.PhoneNumbers,
                                                      key,
                                                      nMaxMobile))
                                {
                                    TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not equal => original.PhoneNumbers[Mobile] != updated.PhoneNumbers[Mobile]");
                                    return true;
                                }
                                bMobile = true;
                            }
                            // 1st Work - IsWork
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Business,
                                                                                Microsoft.Communications.Contacts.Labels.PhoneNumber.Voice })))
                            {
                                if (bWorkPhone)
                                {
                                    continue;
                                }

                                if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers,
                                                      updated.PhoneNumbers,
                                                      key,
                                                      nMaxWorkPhone))
                                {
                                    TelriRen.Log.WriteLog(
                                            "ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not equal => original.PhoneNumbers[Work] != updated.PhoneNumbers[Work]");
                                    return true;
                                }
                                bWorkPhone = true;
                            }
                            // 1st Work Fax (IsWorkFax)
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Business,
                                                                            Microsoft.Communications.Contacts.Labels.PhoneNumber.Fax })))
                            {
                                if (bWorkFax)
                                {
                                    continue;
                                }

                                if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers,
                                                      updated.PhoneNumbers,
                                                      key,
                                                      nMaxWorkFax))
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        "Not equal => original.PhoneNumbers[WorkFax] != updated.PhoneNumbers[WorkFax]");
                                    return true;
                                }
                                bWorkFax = true; 
                            }
                            // Pager (IsPager)
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Pager })))
                            {
                                if (bPager)
                                {
                                    continue;
                                }

                                if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers,
                                                      updated.PhoneNumbers,
                                                      key,
                                                      nMaxPager))
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        "Not equal => original.PhoneNumbers[Pager] != updated.PhoneNumbers[Pager]");
                                    return true;
                                }
                                bPager = true;
                            }
                            // Other
                            else if (key.Equals(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.PhoneNumber.Voice })))
                            {
                                if (bOtherPhone)
                                {
                                    continue;
                                }

                                if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers,
                                                      updated.PhoneNumbers,
                                                      key,
                                                      nMaxOth))
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        "Not equal => original.PhoneNumbers[Other] != updated.PhoneNumbers[Other]");
                                    return true;
                                }
                                bOtherPhone = true;
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> invalid label property: " + key.ToString());
                            }

                            // All seven types compared means the result cannot change, so the loop
                            // ends.
                            if (bHomePhone && bWorkPhone && bHomeFax && bWorkFax && bMobile && bPager && bOtherPhone)
                            {
                                break;
                            }
                        }
                        #endregion // PhoneNumber
                        break;

                    case Capability.Photo: // only one
                        #region Photo
                        // A photo group that is empty on one side and not on the other is a
                        // change.
                        if ((original.Photos != null) && (updated.Photos != null))
                        {
                            if (((original.Photos.Count != 0) && (updated.Photos.Count == 0)) ||
                                ((original.Photos.Count == 0) && (updated.Photos.Count != 0)))
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal => original.Photos.Count: " + original.Photos.Count.ToString() +
                                        ", updated.Photos.Count: " + updated.Photos.Count.ToString());
                                return true;
                            }
                        }

                        // The photo content is not compared: the first UserTile key found in
                        // updated's photo map makes the method report a change.
                        foreach (LabelProperty key in pairs.Value)
                        {
                            if (key.Contains(new LabelProperty(new string[] { Microsoft.Communications.Contacts.Labels.Image.UserTile })))
                            {
                                if (updated.Photos.ContainsKey(key))
                                {
                                    // Any UserTile photo present in updated counts as a change.
                                    return true;
                                }
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <Photo> invalid label property: " + key.ToString());
                            }
                        }
                        #endregion // Photo
                        break;

                    case Capability.Name: // only one
                        #region Name
                        // The updated name is compared with the original's formatted name, whether
                        // it comes from its own formatted name or from its joined parts.
                        Microsoft.Communications.Contacts.Name name = updated.DefaultName;
                        if (!string.IsNullOrEmpty(name.FormattedName))
                        {
                            // continue inside the switch moves the outer foreach on to the next
                            // capability, since a switch section cannot fall through.
                            if (EqualsStringValue(original.DefaultName.FormattedName, name.FormattedName))
                            {
                                continue;
                            }

                            TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        "Not equal => original.DefaultName.FormattedName: " + original.DefaultName.FormattedName +
                                            ", updated.DefaultName.FormattedName: " + name.FormattedName);
                            return true;
                        }
                        else
                        {
                            // Without a formatted name, the given, middle and family names are
                            // joined with single spaces, as the writer does, before comparing.
                            if ((!string.IsNullOrEmpty(name.GivenName)) ||
                                (!string.IsNullOrEmpty(name.MiddleName)) ||
                                (!string.IsNullOrEmpty(name.FamilyName)))
                            {
                                string strFullName = string.Empty;
                                if (!string.IsNullOrEmpty(name.GivenName))
                                {
                                    strFullName = name.GivenName;
                                }
                                if (!string.IsNullOrEmpty(name.MiddleName))
                                {
                                    if (strFullName.Length > 0)
                                    {
                                        strFullName += " ";
                                    }
                                    strFullName += name.MiddleName;
                                }
                                if (!string.IsNullOrEmpty(name.FamilyName))
                                {
                                    if (strFullName.Length > 0)
                                    {
                                        strFullName += " ";
                                    }
                                    strFullName += name.FamilyName;
                                }

                                // Example: given "Ann" and family "Lee" give "Ann Lee", which
                                // equals an original formatted name of "ann lee" because the
                                // comparison ignores case.
                                if (EqualsStringValue(original.DefaultName.FormattedName, strFullName))
                                {
                                    continue;
                                }

                                TelriRen.Log.WriteLog(
                                        "ConvertGoogleContact",
                                        TelriRen.Level.high,
                                        "Not equal => original.DefaultName.FormattedName: " + original.DefaultName.FormattedName +
                                            ", updated.DefaultName.GivenName+MiddleName+FamilyName: " + strFullName);
                                return true;
                            }
                            else
                            {
                                // A name with no usable part is reported as a change after being
                                // handed to ShowName.
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    MethodBase.GetCurrentMethod().Name + ", <Name> no formatted name and given name");
                                updated.ShowName(name);
                                return true;
                            }
                        }
                        #endregion // Name

                    case Capability.Notes: // multiple
                        #region Notes
                        // Only the first note of each record is compared, matching what the writer
                        // sends.
                        original.GetNotesList(null, out ArrayList oriAllNotes);
                        updated.GetNotesList(null, out ArrayList updAllNotes);

                        string strOriNote = string.Empty;
                        string strUpdNote = string.Empty;
                        // A missing list or an empty list both count as an empty note, so two
                        // records without notes are equal.
                        if (oriAllNotes != null && oriAllNotes.Count > 0)
                        {
                            strOriNote = (string)oriAllNotes[0];
                        }
                        if (updAllNotes != null && updAllNotes.Count > 0)
                        {
                            strUpdNote = (string)updAllNotes[0];
                        }

                        // Equal notes move on to the next capability; different notes are reported
                        // as a change at once.
                        if (EqualsStringValue(strOriNote, strUpdNote))
                        {
                            continue;
                        }
                        return true;
                        #endregion // Notes

                    case Capability.Mailer: // only one
                        #region Mailer
                        #endregion // Mailer
                        break;

                    case Capability.Position: // only one
                        #region Position
                        // Only the first position of each record is compared.
                        original.GetPositionList(null, out ArrayList oriAllPos);
                        updated.GetPositionList(null, out ArrayList updAllPos);

                        Microsoft.Communications.Contacts.Position oriPos;
                        Microsoft.Communications.Contacts.Position updPos;
                        // A record without a position is compared as a default Position, whose
                        // fields the comparison below treats as empty.
                        if (oriAllPos != null && oriAllPos.Count > 0)
                        {
                            oriPos = (Microsoft.Communications.Contacts.Position)oriAllPos[0];
                        }
                        else
                        {
                            oriPos = new Microsoft.Communications.Contacts.Position();
                        }
                        if (updAllPos != null && updAllPos.Count > 0)
                        {
                            updPos = (Microsoft.Communications.Contacts.Position)updAllPos[0];
                        }
                        else
                        {
                            updPos = new Microsoft.Communications.Contacts.Position();
                        }

                        // Job title and company are each compared trimmed and ignoring case;
                        // either difference is a change.
                        if (!EqualsStringValue(oriPos.JobTitle, updPos.JobTitle))
                        {
                            TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal => oriPos.JobTitle: " + oriPos.JobTitle + ", updPos.JobTitle: " + updPos.JobTitle);
                            return true;
                        }
                        if (!EqualsStringValue(oriPos.Company, updPos.Company))
                        {
                            TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal => oriPos.Company: " + oriPos.Company + ", updPos.Company: " + updPos.Company);
                            return true;
                        }

                        #endregion // Position
                        break;

                    case Capability.Url: // multiple
                        #region Url

                        // A URL group that is empty on one side and not on the other is a change.
                        if ((original.Urls != null) && (updated.Urls != null))
                        {
                            if (((original.Urls.Count != 0) && (updated.Urls.Count == 0)) ||
                                ((original.Urls.Count == 0) && (updated.Urls.Count != 0)))
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal => original.Urls.Count: " + original.Urls.Count.ToString() +
                                        ", updated.Urls.Count: " + updated.Urls.Count.ToString());
                                return true;
                            }
                        }

                        // Both sources allow one personal and one business URL; other URL labels
                        // are not compared.
                        int nMaxP = -1;
                        int nMaxB = -1;

                        switch (updated.FromApp)
                        {
                            case FromApplication.AlririoPIM:
                                // AlririoPIM call google
                                nMaxP = 1;
                                nMaxB = 1;
                                break;

                            case FromApplication.Outlook:
                                // Outlook call google, Max 1 Personal, 1 Business
                                nMaxP = 1;
                                nMaxB = 1;
                                break;

                            default:
                                throw new NotImplementedException("Only Support ContactRecord converter from AlririoPIM/Outlook to Google");
                        }

                        // 1st Personal 
                        if (!ContactRecord.UrlEqual(original.Urls,
                                      updated.Urls,
                                      Microsoft.Communications.Contacts.Labels.Url.Personal,
                                      nMaxP))
                        {
                            // The personal URLs differ within the cap of one.
                            TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal(Personal) => original.Urls[" + original.Urls + "] != updated.Urls[" + updated.Urls + "]");
                            return true;
                        }

                        // 1st Business
                        if (!ContactRecord.UrlEqual(original.Urls,
                                      updated.Urls,
                                      Microsoft.Communications.Contacts.Labels.Url.Business,
                                        nMaxB))
                        {
                            TelriRen.Log.WriteLog(
                                    "ConvertGoogleContact",
                                    TelriRen.Level.high,
                                    "Not equal(Business) => original.Urls[" + original.Urls + "] != updated.Urls[" + updated.Urls + "]");
                            return true;
                        }
                        #endregion // Url
                        break;

                    default:
                        TelriRen.Log.WriteLog(
                                "ConvertGoogleContact",
                                TelriRen.Level.high,
                                MethodBase.GetCurrentMethod().Name + ", invalid key: " + pairs.Key.ToString());
                        break;
                }
            }

            // EqualsStringValue treats a null spouse and an empty spouse as equal, and ignores
            // case and outer spaces.
            if (!EqualsStringValue(original.Spouse, updated.Spouse))
            {
                return true;
            }

            // No compared field differed.
            return false;
        }
        #endregion //IsDirty

        #region Util functions
        /// <summary>
        /// Maps a record IM protocol to the Google protocol string: GOOGLE_IM_PROTOCOL_PREFIX
        /// followed by a name. Only the six exact record protocols shown are known. Returns false
        /// for an empty protocol with the builder untouched, and also for an unknown protocol, but
        /// by then the prefix is already in the builder.
        /// </summary>
        private static bool ConvertImProtocol2Google(string aProtocol, ref StringBuilder gProtocol)
        {
            if (string.IsNullOrEmpty(aProtocol))
            {
                return false;
            }
            // The builder is emptied so that text left from an earlier use is not kept in front of
            // the prefix.
            if (gProtocol.Length != 0)
            {
                gProtocol.Remove(0, gProtocol.Length);
            }
            gProtocol.Append(GOOGLE_IM_PROTOCOL_PREFIX);
            // Matching is exact and case-sensitive, so "x-aim" is not recognized.
            if (aProtocol == "X-AIM")
            {
                gProtocol.Append("AIM");
            }
            else if (aProtocol == "X-ICQ")
            {
                gProtocol.Append("ICQ");
            }
            else if (aProtocol == "X-JABBER")
            {
                gProtocol.Append("JABBER");
            }
            else if (aProtocol == "X-MSN")
            {
                gProtocol.Append("MSN");
            }
            else if (aProtocol == "X-SKYPE-USERNAME")
            {
                gProtocol.Append("SKYPE");
            }
            else if (aProtocol == "X-YAHOO")
            {
                gProtocol.Append("YAHOO");
            }
            else
            {
                // The prefix appended above stays in the builder on this path, which is why the
                // caller clears it before using the raw protocol.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a Google IM protocol string back to a record protocol by looking for a known name
        /// anywhere in it. Checks run in the order AIM, ICQ, JABBER, MSN, SKYPE, YAHOO and the
        /// first hit wins. Returns false, with the builder emptied, for any string that contains
        /// none of them.
        /// </summary>
        private static bool ConvertImProtocol2Alririo(string gProtocol, ref StringBuilder aProtocol)
        {
            if (string.IsNullOrEmpty(gProtocol))
            {
                return false;
            }
            if (aProtocol.Length != 0)
            {
                aProtocol.Remove(0, aProtocol.Length);
            }
            // Contains is case-sensitive, so a lower-case protocol name does not match.
            if (gProtocol.Contains("AIM"))
            {
                aProtocol.Append("X-AIM");
            }
            else if (gProtocol.Contains("ICQ"))
            {
                aProtocol.Append("X-ICQ");
            }
            else if (gProtocol.Contains("JABBER"))
            {
                aProtocol.Append("X-JABBER");
            }
            else if (gProtocol.Contains("MSN"))
            {
                aProtocol.Append("X-MSN");
            }
            else if (gProtocol.Contains("SKYPE"))
            {
                aProtocol.Append("X-SKYPE-USERNAME");
            }
            else if (gProtocol.Contains("YAHOO"))
            {
                aProtocol.Append("X-YAHOO");
            }
            else
            {
                // No known name was found; the caller then drops the IM.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a record URL kind to a Google website rel: a string containing Personal gives
        /// "home", Business gives "work", and ftp, blog, profile and other keep those words. The
        /// first matching check wins; anything else returns false. The result is given back by
        /// assigning the ref string, and the caller's string must not be null because its Length is
        /// read.
        /// </summary>
        private static bool ConvertUrlProtocol2Google(string gProtocol, ref string aProtocol)
        {
            if (string.IsNullOrEmpty(gProtocol))
            {
                return false;
            }
            // Strings are immutable, so the value is replaced by the assignments below.
            if (aProtocol.Length != 0)
            {
                aProtocol.Remove(0, aProtocol.Length);
            }
            // In this file the method is called only with "Personal" or "Business".
            if (gProtocol.Contains("Personal"))
            {
                aProtocol = "home";
            }
            else if (gProtocol.Contains("Business"))
            {
                aProtocol = "work";
            }
            else if (gProtocol.Contains("ftp"))
            {
                aProtocol = "ftp";
            }
            else if (gProtocol.Contains("blog"))
            {
                aProtocol = "blog";
            }
            else if (gProtocol.Contains("profile"))
            {
                aProtocol = "profile";
            }
            else if (gProtocol.Contains("other"))
            {
                aProtocol = "other";
            }
            else
            {
                // No match: aProtocol keeps the value the caller passed in.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Maps a Google website rel to a record URL label: a rel containing home gives
        /// Url.Personal, work gives Url.Business, and ftp, blog, profile and other are kept as
        /// plain words. The checks run in that order and the first hit wins; any other rel returns
        /// false and the website is dropped by the caller.
        /// </summary>
        private static bool ConvertUrlProtocol2Alririo(string gProtocol, ref string aProtocol)
        {
            if (string.IsNullOrEmpty(gProtocol))
            {
                return false;
            }
            if (aProtocol.Length != 0)
            {
                aProtocol.Remove(0, aProtocol.Length);
            }
            // Because home is tested first, a rel containing both home and work maps to Personal.
            if (gProtocol.Contains("home"))
            {
                aProtocol = Microsoft.Communications.Contacts.Labels.Url.Personal;
            }
            else if (gProtocol.Contains("work"))
            {
                aProtocol = Microsoft.Communications.Contacts.Labels.Url.Business;
            }
            else if (gProtocol.Contains("ftp"))
            {
                aProtocol = "ftp";
            }
            else if (gProtocol.Contains("blog"))
            {
                aProtocol = "blog";
            }
            else if (gProtocol.Contains("profile"))
            {
                aProtocol = "profile";
            }
            else if (gProtocol.Contains("other"))
            {
                aProtocol = "other";
            }
            else
            {
                return false;
            }
            return true;
        }
        #region Improved API for multiple list
        /// <summary>
        /// True when an address with the same rel and the same formatted text is already in the
        /// list. Both comparisons are exact and case-sensitive, so text that differs only in case
        /// or spacing counts as new.
        /// </summary>
        protected static bool PostalAddressAlreadyExist(ExtensionCollection<StructuredPostalAddress> list, StructuredPostalAddress address)
        {
            foreach (StructuredPostalAddress item in list)
            {
                if ((item.Rel == address.Rel) &&
                    (item.FormattedAddress == address.FormattedAddress))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when an email with the same rel and the same address is in the list. The comparison
        /// is exact, so "A@x" and "a@x" differ and the caller writes the new address and marks
        /// dirty.
        /// </summary>
        protected static bool EMailAlreadyExist(ExtensionCollection<EMail> list, EMail address)
        {
            foreach (EMail item in list)
            {
                if ((item.Rel == address.Rel) &&
                    (item.Address == address.Address))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when rel, handle and protocol all match exactly, so the same handle stored
        /// under another rel or protocol spelling counts as missing.
        /// </summary>
        protected static bool IMAddressAlreadyExist(ExtensionCollection<IMAddress> list, IMAddress address)
        {
            foreach (IMAddress item in list)
            {
                if ((item.Rel == address.Rel) &&
                    (item.Address == address.Address) &&
                    (item.Protocol == address.Protocol))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports whether a website with the same rel and href exists, and also finds the index of
        /// the website that has rank nHandleCount among those with the same rel; that index comes
        /// back in indexFirstMatchedType, or -1 when there are too few. Example: ranks are
        /// zero-based, so rank 1 in home, work, home gives index 2.
        /// </summary>
        protected static bool UrlAlreadyExist(ExtensionCollection<Website> list, Website address, int nHandleCount, ref int indexFirstMatchedType)
        {
            // -1 is returned whenever no website with this rel has the requested rank.
            indexFirstMatchedType = -1;
            int idx = -1;
            // nCount starts at -1 so that the first website of the rel gets rank 0.
            int nCount = -1;
            foreach (Website item in list)
            {
                idx++;
                if (item.Rel == address.Rel)
                {
                    nCount++;
                    // The rank match is recorded before the href test, so an overwrite target can
                    // be found even when no href matches.
                    if (nHandleCount == nCount)
                    {
                        indexFirstMatchedType = idx;
                    }

                    // An href match ends the search at once; the caller does not use the index
                    // when true comes back.
                    if (item.Href == address.Href)
                    {
                        return true;
                    }
                    
                }
            }
            return false;
        }

        /// <summary>
        /// Same scheme as UrlAlreadyExist, applied to events: matches on Relation and exact
        /// StartTime, and reports the index of the event with rank nHandleCount among events of the
        /// same relation.
        /// </summary>
        protected static bool DateAlreadyExist(ExtensionCollection<Event> list, Event event_, int nHandleCount, ref int indexFirstMatchedType)
        {
            indexFirstMatchedType = -1;
            int idx = -1;
            int nCount = -1;
            foreach (Event item in list)
            {
                idx++;
                // Relation is compared with Equals, so case matters.
                if (item.Relation.Equals(event_.Relation))
                {
                    nCount++;
                    if (nHandleCount == nCount)
                    {
                        indexFirstMatchedType = idx;
                    }

                    // DateTime equality compares ticks, so the same day at a different time of day
                    // counts as missing.
                    if (item.When.StartTime == event_.When.StartTime)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when a phone with the same rel and exact value exists; the index of the first such
        /// phone is added to itemMappingList so the caller's later overwrite and trim steps leave
        /// it alone. Values are compared as strings, so "555 1234" and "5551234" differ.
        /// </summary>
        protected static bool PhoneNumberAlreadyExist(ExtensionCollection<PhoneNumber> list, PhoneNumber phone,
                                                        ArrayList itemMappingList)
        {
            // idx follows the position of the current item so that the index recorded is the one
            // in the Google list.
            int idx = -1;
            foreach (PhoneNumber item in list)
            {
                idx++;
                if (item.Rel == phone.Rel) 
                {
                    if (item.Value == phone.Value)
                    {
                        // Used to avoid mapping the same googgle items to the different capability items
                        // Example: 
                        // 1. Home in google <--> Home and HomeFax in pim
                        // 2. Home in google <--> Mobile and Other in pim
                        //
                        // Basic algorithm for avoiding the critical issus above:
                        // only processing alririo capability: Home, HomeFax, WorkFax, Mobile, Company, and Other,
                        // all possible accounts in google: n * (Home) + m * (Work) + i * (HomeFax) + j * (WorkFax) + k * (Mobile) + p * (Pager) + q * (Other),
                        // because Google allows more account for normal purpose.
                        itemMappingList.Add(idx);
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Compares two strings as the converter sees them: null and empty are the same, an empty
        /// value never equals a non-empty one, and non-empty values are trimmed and compared
        /// ignoring case with the invariant culture.
        /// </summary>
        protected static bool EqualsStringValue(string strValue1, string strValue2)
        {
            // Example: null and "" are equal, so a cleared field on one side and a missing one on
            // the other do not count as a change.
            if (string.IsNullOrEmpty(strValue1) && string.IsNullOrEmpty(strValue2))
            {
                // used to abolish the google update
                return true;
            }
            // Example: " Ann Lee" and "ann lee" are equal after trimming and ignoring case.
            if (!string.IsNullOrEmpty(strValue1) && !string.IsNullOrEmpty(strValue2))
            {
                // ignore white space in the head and tail.
                strValue1 = strValue1.Trim();
                strValue2 = strValue2.Trim();
                return strValue1.Equals(strValue2, System.StringComparison.InvariantCultureIgnoreCase);
            }
            // Exactly one side is empty, for example "x" against "", so the values differ.
            return false;
        }

        /// <summary>
        /// Only ever called with false here. It marks the contact as changed and logs the reason,
        /// so a single call makes ContactRecord2CGoogleContact report dirty. Nothing in this class sets
        /// same back to true.
        /// </summary>
        public static void SetSame(bool value, ref bool same, string strReason)
        {
            // same takes the passed value; every call in this class passes false.
            same = value;
            TelriRen.Log.WriteLog("ConvertGoogleContact",
                                            TelriRen.Level.high,
                                            "Not the same. Reason => " + strReason);
        }
        #endregion

        #region Test code

        /// <summary>
        /// Writes the main fields of a Google contact to the console for testing, one line per
        /// email, address, IM, phone and organization. It reads Content.Content without a null
        /// check, so the entry needs content.
        /// </summary>
        public static void ShowGoogleContact(PimSync.CGoogleContact gcontact)
        {
            Console.WriteLine("================= {0} =================", System.Reflection.MethodBase.GetCurrentMethod().Name);
            // The email listing reports a null collection instead of walking it.
            if (null != gcontact.m_ContactEntry.Emails)
            {
                Console.WriteLine("EMail, size:{0}", gcontact.m_ContactEntry.Emails.Count);
                foreach (EMail email in gcontact.m_ContactEntry.Emails)
                {
                    if (string.IsNullOrEmpty(email.Address))
                    {
                        Console.WriteLine("<EMail, address is null");
                    }
                    else if (email.Rel.Equals(ContactsRelationships.IsHome))
                    {
                        Console.WriteLine("EMail, IsHome: {0}", email.Address);
                    }
                    else if (email.Rel.Equals(ContactsRelationships.IsWork))
                    {
                        Console.WriteLine("EMail, IsWork: {0}", email.Address);
                    }
                    else if (email.Rel.Equals(ContactsRelationships.IsOther))
                    {
                        Console.WriteLine("EMail, IsOther: {0}", email.Address);
                    }
                    else
                    {
                        Console.WriteLine("<EMail> Invalid ContactsRelationships: {0}", email.Rel);
                    }
                }
            }
            else
            {
                Console.WriteLine("EMail, is null");
            }

            if ((null != gcontact.m_ContactEntry.Name) && (!string.IsNullOrEmpty(gcontact.m_ContactEntry.Name.FullName)))
            {
                Console.WriteLine("Name, Title.Text: {0}", gcontact.m_ContactEntry.Name.FullName);
            }
            else
            {

                Console.WriteLine("Name, Title.Text: {0}", "null");
            }


            if (null != gcontact.m_ContactEntry.PostalAddresses)
            {
                Console.WriteLine("PhysicalAddresss, size:{0}", gcontact.m_ContactEntry.PostalAddresses.Count);
                foreach (StructuredPostalAddress address in gcontact.m_ContactEntry.PostalAddresses)
                {
                    if (address.Rel.Equals(ContactsRelationships.IsHome))
                    {
                        Console.WriteLine("PostalAddress, IsHome: {0}", address.FormattedAddress);
                    }
                    else if (address.Rel.Equals(ContactsRelationships.IsWork))
                    {
                        Console.WriteLine("PostalAddress, IsWork: {0}", address.FormattedAddress);
                    }
                    else if (address.Rel.Equals(ContactsRelationships.IsOther))
                    {
                        Console.WriteLine("PostalAddress, IsOther: {0}", address.FormattedAddress);
                    }
                    else
                    {
                        Console.WriteLine("<PostalAddress> Invalid ContactsRelationships: {0}", address.Rel);
                    }
                }

                if (null != gcontact.m_ContactEntry.PrimaryPostalAddress)
                {
                    Console.WriteLine("PostalAddress, PrimaryPostalAddress: {0}", gcontact.m_ContactEntry.PrimaryPostalAddress.FormattedAddress);
                }
            }
            else
            {
                Console.WriteLine("<PostalAddress> PostalAddresses is null");
            }


            if (null != gcontact.m_ContactEntry.IMs)
            {
                Console.WriteLine("IMAddress, size:{0}", gcontact.m_ContactEntry.IMs.Count);
                foreach (IMAddress im in gcontact.m_ContactEntry.IMs)
                {
                    Console.WriteLine("IMAddress, protocol: {0}, address: {1}", im.Protocol, im.Address);
                }
            }
            else
            {
                Console.WriteLine("<IMAddress> is null");
            }

            Console.WriteLine("Date, not supportted");


            if (null != gcontact.m_ContactEntry.Phonenumbers)
            {
                Console.WriteLine("PhoneNumber, size:{0}", gcontact.m_ContactEntry.Phonenumbers.Count);
                foreach (PhoneNumber phone in gcontact.m_ContactEntry.Phonenumbers)
                {
                    if (!string.IsNullOrEmpty(phone.Value))
                    {
                        if (phone.Rel.Equals(ContactsRelationships.IsHome))
                        {
                            Console.WriteLine("PhoneNumber, IsHome: {0}", phone.Value);
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsHomeFax))
                        {
                            Console.WriteLine("PhoneNumber, IsHomeFax: {0}", phone.Value);
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsMobile))
                        {
                            Console.WriteLine("PhoneNumber, IsMobile: {0}", phone.Value);
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsWork))
                        {
                            Console.WriteLine("PhoneNumber, IsWork: {0}", phone.Value);
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsWorkFax))
                        {
                            Console.WriteLine("PhoneNumber, IsWorkFax: {0}", phone.Value);
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsPager))
                        {
                            Console.WriteLine("PhoneNumber, IsPager: {0}", phone.Value);
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsCar))
                        {
                            Console.WriteLine("PhoneNumber, IsCar: {0}", phone.Value);
                        }
                        else if (phone.Rel.Equals(ContactsRelationships.IsGeneral))
                        {
                            Console.WriteLine("PhoneNumber, IsGeneral: {0}", phone.Value);
                        }
                        else
                        {
                            Console.WriteLine("<PhoneNumber> Invalid ContactsRelationships: {0}", phone.Rel);
                        }
                    }
                }
            }
            else
            {
                Console.WriteLine("<PhoneNumber> is null");
            }

            if (!string.IsNullOrEmpty(gcontact.m_strPhotoPath))
            {
                Console.WriteLine("Photo, Uri: {0}", gcontact.m_strPhotoPath);
            }

            // The notes line reads the content text directly.
            Console.WriteLine("Notes, content: {0}", gcontact.m_ContactEntry.Content.Content);

            Console.WriteLine("Mailer, not supportted");

            if (null != gcontact.m_ContactEntry.Organizations)
            {
                foreach (Organization org in gcontact.m_ContactEntry.Organizations)
                {
                    Console.WriteLine("Position, org.Name: {0}, org.Title: {1}", org.Name, org.Title);
                }
                Console.WriteLine("Position, ONLY the first one will be recorded");
            }

            Console.WriteLine("Gender, not supportted");
            Console.WriteLine("==========================================================");
        }

        /// <summary>
        /// Test helper: converts a record into a new CGoogleContact, prints the result or a failure
        /// line, then waits for a line of console input.
        /// </summary>
        public static void ContactRecord2CGoogleContactTest(ContactRecord acontact)
        {
            // A fresh CGoogleContact is the target, so nothing Google had before takes part in the
            // conversion.
            PimSync.CGoogleContact gcontact = new PimSync.CGoogleContact();
            if (ContactRecord2CGoogleContact(acontact, ref gcontact))
            {
                ShowGoogleContact(gcontact);
            }
            else
            {
                Console.WriteLine("Failed to convert the contact record to google contact");
            }
            // Blocks until a line is entered, which keeps the console output visible.
            Console.ReadLine();
        }
        #endregion

        #region work around
        /// <summary>
        /// Builds a "year-MM-DD" string with the month and day zero-padded to two digits. The year
        /// is not padded. For example, 1948-2-5 gives "1948-02-05", and year 5, month 11, day 3
        /// gives "5-11-03". The birthday comparison in ContactRecord2CGoogleContact compares this text
        /// against the stored Google birthday string, so a change to the format makes every
        /// birthday look changed.
        /// </summary>
        public static string ConvertDateTimeFormat(DateTime dateTime)
        {
            string strDate = "";

            strDate = dateTime.Year + "-";
            // Example: month 2 is below 10 and becomes "02", while month 11 is written as is; the
            // day is padded in the same way.
            if(dateTime.Month < 10)
            {
                strDate += "0";
            }
            strDate += dateTime.Month;

            strDate += "-";
            if(dateTime.Day < 10)
            {
                strDate += "0";
            }
            strDate += dateTime.Day;

            return strDate;
        }
        #endregion
    }
}
