/*
 * Copies contact data between Outlook ContactItem objects and the label-keyed ContactRecord model,
 * and decides whether one ContactRecord differs from another during sync.
 * OutlookContact2ContactRecord reads every supported Outlook field into the record's collections
 * under fixed labels. ContactRecord2OutlookContact writes back only the capabilities listed in the
 * record's Capabilities map, then blanks Outlook slots that no label filled, in tiers that depend
 * on the record's FromApp. IsDirty walks the updated record's Capabilities and returns true at the
 * first difference, with per-source rules for which fields are compared. Helpers such as
 * EqualsStringValue and VerifyDateTime are shared by these paths, and ShowOutlookContact prints an
 * item to the console.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Drawing;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Communications.Contacts;
using TelriRen;
using System.Collections.Generic;

namespace BraraRo
{
    /// <summary>
    /// Because sometime Outlook2003 and Outlook2007 is too different,
    /// we rewrite this converter.
    /// </summary>
    public class ConvertOutlookContact
    {
        /// <summary>
        /// Selects which Outlook object model the reverse conversion writes to;
        /// ContactRecord2OutlookContact only tests whether the value equals Outlook2007, and for
        /// every other value it cuts home and business city, state and street to 256 characters.
        /// The v11 and v12 members are aliases that share the values 1 and 2.
        /// </summary>
        public enum OutlookVersion
        {
            /// <summary>
            /// Zero is the enum's default value; because it is not Outlook2007, passing it makes
            /// the reverse conversion apply the 256-character cut, exactly as Outlook2003 does.
            /// </summary>
            Unknown = 0,
            Outlook2003 = 1,
            Outlook2007 = 2,
            /// <summary>
            /// Aliases share their underlying numbers, so v11 compares equal to Outlook2003 and v12
            /// to Outlook2007; code cannot tell an alias from its target.
            /// </summary>
            v11 = Outlook2003,
            v12 = Outlook2007
        }
                
        #region "constructor"
        /// <summary>
        /// Fills acontact from the Outlook item one section at a time (email, name, addresses, IM,
        /// dates, phones, photo, notes, mailer, position, gender, URLs, spouse) and always returns
        /// true. Each section clears its collection on the record and then adds values under fixed
        /// labels that the reverse conversion and IsDirty look up again, so the label strings here
        /// must stay in step with those methods. Some sections also add a value with a null label,
        /// a placeholder date or a default photo when Outlook holds nothing. The record is modified
        /// only through its members.
        /// </summary>
        public static bool OutlookContact2ContactRecord(Microsoft.Office.Interop.Outlook.ContactItem ocontact, ref ContactRecord acontact)
        {            
                // Capabilities is emptied before any Add call, so entries left from an earlier use
                // of the same record do not mix with this conversion's results.
                acontact.Capabilities.Clear();

                #region "Email address"
                /** Window Domain only support 3 email address which must be Personal, Business, and Preferred
                 *  Reference web site:
                 *  http://www.outlookcode.com/d/code/emailaddress.htm
                 * 
                 */
                // change the sequenece of email because outlook put user1 as BraraRo.LabelProperty = "Preferred"
                // so must put "Preferred" at last.
                LabelProperty rLabelPersonelEmail = new LabelProperty(new string[] { "Personal" });
                // Outlook's three email slots map to fixed labels: Email1 to Personal, Email2 to
                // Business and Email3 to Preferred. ContactRecord2OutlookContact routes addresses
                // back using the same three labels, so renaming any of them breaks the round trip.
                LabelProperty rLabelBusinessEmail = new LabelProperty(new string[] { "Business" });
                LabelProperty rLabelPreferredEmail = new LabelProperty(new string[] { "Preferred" });

                // FromApp drives many branches later: the reverse conversion clears unmatched
                // phone slots in every tier for Outlook records, and IsDirty picks its Outlook
                // count tables and spouse comparison from this value.
                acontact.FromApp = ContactRecord.FromApplication.Outlook;
                acontact.EmailAddresses.Clear();
                string emailDisplayName = "";
                acontact.AddEmailAddress(null, null);
                
                // A slot is copied only when its address is non-empty, and each slot keeps its own
                // label instead of being packed; an empty Email1 with a filled Email2 still
                // produces a Business entry and no Personal entry.
                if (!string.IsNullOrEmpty(ocontact.Email1Address))
                {
                    // A new builder is made for each slot so no address or type carries over
                    // between slots; ToEmailAddress turns the builder into the EmailAddress value
                    // that is stored under the label.
                    Microsoft.Communications.Contacts.EmailAddressBuilder email = new Microsoft.Communications.Contacts.EmailAddressBuilder();                    
                    email.Address = ocontact.Email1Address;
                    email.AddressType = ocontact.Email1AddressType;

                    // The address type is stored alongside the address, and the reverse conversion
                    // writes it back into the matching EmailNAddressType field.
                    acontact.AddEmailAddress(rLabelPersonelEmail, email.ToEmailAddress());
                    if (string.IsNullOrEmpty(emailDisplayName) && !string.IsNullOrEmpty(ocontact.Email1DisplayName))
                    {
                        emailDisplayName = ocontact.Email1DisplayName;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.Email2Address))
                {
                    Microsoft.Communications.Contacts.EmailAddressBuilder email = new Microsoft.Communications.Contacts.EmailAddressBuilder();
                    email.Address = ocontact.Email2Address;
                    email.AddressType = ocontact.Email2AddressType;

                    acontact.AddEmailAddress(rLabelBusinessEmail, email.ToEmailAddress());
                    if (string.IsNullOrEmpty(emailDisplayName) && !string.IsNullOrEmpty(ocontact.Email2DisplayName))
                    {
                        emailDisplayName = ocontact.Email2DisplayName;
                    }
                }
                
                // Email3 is handled last and goes under Preferred, the ordering the note at the
                // top of this section asks for.
                if (!string.IsNullOrEmpty(ocontact.Email3Address))
                {
                    Microsoft.Communications.Contacts.EmailAddressBuilder email = new Microsoft.Communications.Contacts.EmailAddressBuilder();
                    email.Address = ocontact.Email3Address;
                    email.AddressType = ocontact.Email3AddressType;

                    acontact.AddEmailAddress(rLabelPreferredEmail, email.ToEmailAddress());
                    if (string.IsNullOrEmpty(emailDisplayName) && !string.IsNullOrEmpty(ocontact.Email3DisplayName))
                    {
                        emailDisplayName = ocontact.Email3DisplayName;
                    }
                }
                #endregion

                #region "Name"
                /** Window Domain only support labal=DefaultContactNameLabel
                 *  Reference web site:
                 *  http://www.outlookcode.com/d/code/name.htm
                 * 
                 * when outlook exports .vcf, it would generate structured name(N) of vcard
                 * otherwise it would generate formatted name(FN)
                 * the sequenece of outlook2007 : prefix "-" suffix "-" firstname "-" givenname "-" lastname
                 */
                bool hasStructuredName = false;
                // hasUnstructedName becomes true when any of six piece fields (first, middle,
                // last, suffix, nickname, title) is non-empty, while hasFormatedName only looks at
                // FullName; together they pick one of three name branches below.
                bool hasUnstructedName = false;
                bool hasFormatedName = false;
                Microsoft.Communications.Contacts.NameBuilder name;

                // FullName alone decides the formatted flag; an item with pieces but an empty
                // FullName still takes the structured branch, where FormattedName receives that
                // empty value.
                if (!string.IsNullOrEmpty(ocontact.FullName))
                {
                    hasFormatedName = true;
                }

                if (!string.IsNullOrEmpty(ocontact.FirstName) ||
                    !string.IsNullOrEmpty(ocontact.MiddleName) ||
                    !string.IsNullOrEmpty(ocontact.LastName) ||
                    !string.IsNullOrEmpty(ocontact.Suffix) ||
                    !string.IsNullOrEmpty(ocontact.NickName) ||
                    !string.IsNullOrEmpty(ocontact.Title))
                {
                    hasUnstructedName = true;
                }

                // Three outcomes: only FullName set gives a name whose only assigned field is
                // FormattedName; any piece set gives a structured name that also carries FullName
                // as FormattedName; nothing set leaves DefaultName as it was. For example FullName
                // "Ann Lee" with every piece empty takes this first branch, while FirstName "Ann"
                // alone takes the second.
                if (!hasUnstructedName && hasFormatedName)
                {
                    name = new Microsoft.Communications.Contacts.NameBuilder(acontact.DefaultName);
                    name.FormattedName = ocontact.FullName;

                    // The explicit cast converts the builder into the Name type that DefaultName
                    // holds; the record is not updated until this assignment.
                    acontact.DefaultName = (Microsoft.Communications.Contacts.Name)name;
                }
                else if (hasUnstructedName)
                {
                    name = new Microsoft.Communications.Contacts.NameBuilder(acontact.DefaultName);
                    // Every piece is assigned even when empty, so a structured name always
                    // reflects the current Outlook pieces, including blanks.
                    name.FormattedName = ocontact.FullName;
                    name.FamilyName = ocontact.LastName;
                    name.GivenName = ocontact.FirstName;
                    name.MiddleName = ocontact.MiddleName;
                    // Outlook's Title field feeds Prefix here, and the reverse conversion writes
                    // Prefix back into Title, so these two stay paired in both directions.
                    name.Prefix = ocontact.Title;
                    name.Suffix = ocontact.Suffix;
                    name.Nickname = ocontact.NickName;                    
                    // PersonalTitle is set empty because no Outlook field is mapped to it in this
                    // method; any value the starting name held there is dropped.
                    name.PersonalTitle = string.Empty;

                    acontact.DefaultName = (Microsoft.Communications.Contacts.Name)name;
                    hasStructuredName = true;
                }

                #endregion

                #region "Physical Address"

                // Home, business and other addresses map to Personal, Business and Postal; the
                // reverse conversion and IsDirty look up the same three labels, so they must
                // match.
                LabelProperty rLabelPersonePhyAddr = new LabelProperty(new string[] { "Personal" });
                LabelProperty rLabelWorkPhyAddr = new LabelProperty(new string[] { "Business" });
                LabelProperty rLabelOtherPhyAddr = new LabelProperty(new string[] { "Postal" });

                acontact.Addresses.Clear();
                acontact.AddPhysicalAddress(null, default(Microsoft.Communications.Contacts.PhysicalAddress));

                // HomeAddress
                bool containData = false;
                // containData tracks whether any of street, city, state, country or postal code is
                // non-empty; the address is only built and added when it is true, so an all-empty
                // home address adds nothing. The post office box fields are not read here.
                Microsoft.Communications.Contacts.PhysicalAddressBuilder pad = new Microsoft.Communications.Contacts.PhysicalAddressBuilder();
                if (!string.IsNullOrEmpty(ocontact.HomeAddressStreet))
                {
                    pad.Street = ocontact.HomeAddressStreet;
                    containData = true;
                }
                if (!string.IsNullOrEmpty(ocontact.HomeAddressCity))
                {
                    pad.City = ocontact.HomeAddressCity;
                    // The inner checks only ever set the flag to true and never reset it, so the
                    // order in which the five parts are tested does not change the result.
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.HomeAddressState))
                {
                    pad.State = ocontact.HomeAddressState;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.HomeAddressCountry))
                {
                    pad.Country = ocontact.HomeAddressCountry;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.HomeAddressPostalCode))
                {
                    pad.ZipCode = ocontact.HomeAddressPostalCode;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                // Only a home address with at least one filled part reaches the record; for
                // example a home address with just a postal code is still added, with the other
                // parts left unset.
                if (containData == true)
                {
                    acontact.AddPhysicalAddress(rLabelPersonePhyAddr, pad.ToPhysicalAddress());
                }

                // BusinessAddress
                containData = false;
                // A fresh builder is created for each address type, so parts set for the home
                // address cannot leak into the business address.
                pad = new Microsoft.Communications.Contacts.PhysicalAddressBuilder();
                if (!string.IsNullOrEmpty(ocontact.BusinessAddressStreet))
                {
                    pad.Street = ocontact.BusinessAddressStreet;
                    if (!containData)
                    {
                        containData = true;
                    }
                }
                if (!string.IsNullOrEmpty(ocontact.BusinessAddressCity))
                {
                    pad.City = ocontact.BusinessAddressCity;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.BusinessAddressState))
                {
                    pad.State = ocontact.BusinessAddressState;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.BusinessAddressCountry))
                {
                    pad.Country = ocontact.BusinessAddressCountry;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.BusinessAddressPostalCode))
                {
                    pad.ZipCode = ocontact.BusinessAddressPostalCode;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (containData == true)
                {
                    acontact.AddPhysicalAddress(rLabelWorkPhyAddr, pad.ToPhysicalAddress());
                }            

                // OtherAddress
                containData = false;
                // The other address follows the same pattern with its own builder and is stored
                // under the Postal label.
                pad = new Microsoft.Communications.Contacts.PhysicalAddressBuilder();
                if (!string.IsNullOrEmpty(ocontact.OtherAddressStreet))
                {
                    pad.Street = ocontact.OtherAddressStreet;
                    if (!containData)
                    {
                        containData = true;
                    }
                }
                if (!string.IsNullOrEmpty(ocontact.OtherAddressCity))
                {
                    pad.City = ocontact.OtherAddressCity;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.OtherAddressState))
                {
                    pad.State = ocontact.OtherAddressState;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.OtherAddressCountry))
                {
                    pad.Country = ocontact.OtherAddressCountry;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (!string.IsNullOrEmpty(ocontact.OtherAddressPostalCode))
                {
                    pad.ZipCode = ocontact.OtherAddressPostalCode;
                    if (!containData)
                    {
                        containData = true;
                    }
                }

                if (containData == true)
                {
                    acontact.AddPhysicalAddress(rLabelOtherPhyAddr, pad.ToPhysicalAddress());
                } 
                #endregion

                #region "IMAddress"
                LabelProperty rLabelIMAddress;
                acontact.IMAddresses.Clear();

                // One IM address is always added under DefaultIMAddressLabel with protocol X-MSN,
                // even when the Outlook IMAddress is empty. The reverse conversion accepts only
                // entries with that exact label, that protocol and a non-empty handle.
                IMAddressBuilder ima = new IMAddressBuilder();
                // The handle is copied without a null or empty check, so an item with no IM
                // address still yields an entry whose handle is whatever Outlook returned.
                ima.Handle = ocontact.IMAddress;
                ima.Protocol = "X-MSN";
                rLabelIMAddress = new LabelProperty(new string[] { "DefaultIMAddressLabel" });

                acontact.AddIMAddress(rLabelIMAddress, ima.ToIMAddress());

                #endregion

                #region "Date"
                LabelProperty rlabelDate;
                acontact.Dates.Clear();

                // Dates are stored under wab:Birthday and wab:Anniversary; the reverse conversion
                // and IsDirty read these same two label strings.
                rlabelDate = new LabelProperty(new string[] { "wab:Birthday" });

                bool containDate = false;
                // A date is kept only when VerifyDateTime accepts it, that is strictly between
                // 1601-03-31 and 4500-09-01. The 4501-01-01 value that the reverse conversion
                // writes for a missing date falls outside that window, so reading such an item
                // back does not turn it into a stored date.
                if (VerifyDateTime(ocontact.Birthday))
                {
                    containDate = true;
                    acontact.AddDate(rlabelDate, ocontact.Birthday);
                }

                rlabelDate = new LabelProperty(new string[] { "wab:Anniversary" });
                if (VerifyDateTime(ocontact.Anniversary))
                {
                    containDate = true;
                    acontact.AddDate(rlabelDate, ocontact.Anniversary);
                }

                // If neither date qualified, a single call adds DateTime.MinValue under a null
                // label instead of leaving the date section without any call.
                if (!containDate)
                {
                    acontact.AddDate(null, DateTime.MinValue);
                }

                #endregion

                #region "Phone Number"

                acontact.PhoneNumbers.Clear();
                acontact.AddPhoneNumber(null, null);

                // Home and Home2 both go under the same Personal+Voice label, Home first. The
                // reverse conversion reads element 0 of that list into HomeTelephoneNumber and
                // element 1 into Home2TelephoneNumber, so the add order decides which slot each
                // number returns to.
                LabelProperty rlabelPhone = new LabelProperty(new string[] { "Personal", "Voice" });

                if (!string.IsNullOrEmpty(ocontact.HomeTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.HomeTelephoneNumber;
                    // Alternate is set empty for every number built in this section; only Number
                    // carries Outlook data into the record.
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }
                                                
                // Home2 is added under the same label object as Home, after it; if Home is empty,
                // Home2 becomes the first element under that label.
                if (!string.IsNullOrEmpty(ocontact.Home2TelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.Home2TelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                } 
                                                
                // OtherTelephoneNumber goes under the bare Voice label. The reverse conversion
                // matches labels with Equals, so only this one-value Voice label, not
                // Personal+Voice or Business+Voice, maps back to OtherTelephoneNumber.
                rlabelPhone = new LabelProperty(new string[] { "Voice" });
                if (!string.IsNullOrEmpty(ocontact.OtherTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.OtherTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }
                                                
                // HomeFaxNumber goes under Personal+Fax, which the reverse conversion matches
                // exactly to fill HomeFaxNumber again.
                rlabelPhone = new LabelProperty(new string[] { "Personal", "Fax" });
                if (!string.IsNullOrEmpty(ocontact.HomeFaxNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.HomeFaxNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }
                                                
                // MobileTelephoneNumber goes under the one-value Cellular label; the reverse
                // conversion tests mobile labels with ContainsLabel rather than Equals.
                rlabelPhone = new LabelProperty(new string[] { "Cellular" });
                if (!string.IsNullOrEmpty(ocontact.MobileTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.MobileTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }
                                                
                // Business and Business2 share the Business+Voice label in that order, mirroring
                // the home pair: element 0 returns to BusinessTelephoneNumber and element 1 to
                // Business2TelephoneNumber.
                rlabelPhone = new LabelProperty(new string[] { "Business", "Voice" });
                if (!string.IsNullOrEmpty(ocontact.BusinessTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.BusinessTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                // Business2 reuses the label assigned for Business, since rlabelPhone is only
                // reassigned at the company number below.
                if (!string.IsNullOrEmpty(ocontact.Business2TelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.Business2TelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                // CompanyMainTelephoneNumber uses the upper-case COMPANY label; the reverse
                // conversion and IsDirty compare labels with Equals against the same upper-case
                // string.
                rlabelPhone = new LabelProperty(new string[] { "COMPANY" });
                if (!string.IsNullOrEmpty(ocontact.CompanyMainTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.CompanyMainTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                // BusinessFaxNumber goes under Business+Fax, distinct from the one-value Fax label
                // that carries OtherFaxNumber.
                rlabelPhone = new LabelProperty(new string[] { "Business", "Fax" });
                if (!string.IsNullOrEmpty(ocontact.BusinessFaxNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.BusinessFaxNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                // OtherFaxNumber goes under the bare Fax label, which the reverse conversion maps
                // back to OtherFaxNumber.
                rlabelPhone = new LabelProperty(new string[] { "Fax" });
                if (!string.IsNullOrEmpty(ocontact.OtherFaxNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.OtherFaxNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                // PagerNumber goes under Pager; in the reverse conversion its slot is blanked when
                // missing only for Android, Android2_1, Google and Outlook records.
                rlabelPhone = new LabelProperty(new string[] { "Pager" });
                if (!string.IsNullOrEmpty(ocontact.PagerNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.PagerNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                // CarTelephoneNumber goes under Car, and PrimaryTelephoneNumber below goes under
                // Preferred, the same word used for the third email label but in the phone
                // collection.
                rlabelPhone = new LabelProperty(new string[] { "Car" });
                if (!string.IsNullOrEmpty(ocontact.CarTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.CarTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                // PrimaryTelephoneNumber is stored under Preferred, which the reverse conversion
                // matches exactly to fill PrimaryTelephoneNumber.
                rlabelPhone = new LabelProperty(new string[] { "Preferred" });
                if (!string.IsNullOrEmpty(ocontact.PrimaryTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.PrimaryTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                // The last six Outlook numbers (TTY, assistant, callback, radio, telex and ISDN)
                // each get a one-value upper-case label; the reverse conversion blanks these slots
                // when missing only for Android2_1 and Outlook records.
                rlabelPhone = new LabelProperty(new string[] { "TTY" });
                if (!string.IsNullOrEmpty(ocontact.TTYTDDTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.TTYTDDTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                rlabelPhone = new LabelProperty(new string[] { "ASSISTANT" });
                if (!string.IsNullOrEmpty(ocontact.AssistantTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.AssistantTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                rlabelPhone = new LabelProperty(new string[] { "CALLBACK" });
                if (!string.IsNullOrEmpty(ocontact.CallbackTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.CallbackTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                rlabelPhone = new LabelProperty(new string[] { "RADIO" });
                if (!string.IsNullOrEmpty(ocontact.RadioTelephoneNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.RadioTelephoneNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                rlabelPhone = new LabelProperty(new string[] { "TELEX" });
                if (!string.IsNullOrEmpty(ocontact.TelexNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.TelexNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }

                rlabelPhone = new LabelProperty(new string[] { "ISDN" });
                if (!string.IsNullOrEmpty(ocontact.ISDNNumber))
                {
                    Microsoft.Communications.Contacts.PhoneNumberBuilder ph = new Microsoft.Communications.Contacts.PhoneNumberBuilder();
                    ph.Number = ocontact.ISDNNumber;
                    ph.Alternate = string.Empty;
                    acontact.AddPhoneNumber(rlabelPhone, ph.ToPhoneNumber());
                }
                else
                {
                    ArrayList alWabDefaultOutlook;
                    acontact.GetPhoneNumberList(rlabelPhone, out alWabDefaultOutlook);
                }
                
                #endregion

                #region "Photo"
                /** Window Domain would connvert to .vcf with Label=UserTiles
                 * http://www.outlookcode.com/codedetail.aspx?id=832
                 * Not fix how to get the binary data of picture under MS-Outlook,
                 * so only get the attachment from outlook.
                 */
                acontact.Photos.Clear();
                // containPhoto stays false unless a matching attachment is found, which triggers
                // the default photo added after the loop.
                bool containPhoto = false;
                if (ocontact.HasPicture)
                {
                    LabelProperty rLabelPhoto = new LabelProperty(new string[] { "UserTile" });
                    // Attachments are scanned because the picture is read from the contact's
                    // attachment list rather than from a picture property of the item.
                    foreach (Microsoft.Office.Interop.Outlook.Attachment tempAttach in ocontact.Attachments)
                    {
                        // Only an attachment whose DisplayName is exactly ContactPicture.jpg,
                        // compared case-sensitively, is taken as the contact photo; every other
                        // attachment is only logged.
                        if (tempAttach.DisplayName.Equals("ContactPicture.jpg"))
                        {
                            Microsoft.Communications.Contacts.PhotoBuilder photo = new Microsoft.Communications.Contacts.PhotoBuilder();

                            // With a PathName the image is read from that path and the path is
                            // also kept as the photo Url; without one the attachment is first
                            // saved to a temporary file and read from there.
                            if (!string.IsNullOrEmpty(tempAttach.PathName))
                            {
                                photo.Url = new Uri(tempAttach.PathName);
                                try
                                {
                                    // save URL file as Binary file
                                    using (Image img = Image.FromFile(tempAttach.PathName))
                                    {
                                        // The image is written into a MemoryStream using its own
                                        // RawFormat, so the stored binary keeps the attachment's
                                        // encoding instead of being converted to another format.
                                        MemoryStream ms = new MemoryStream();
                                        img.Save(ms, img.RawFormat);
                                        photo.Value = ms;
                                    }
                                    Console.WriteLine(acontact.DefaultName.ToString() + "has URL photo");
                                }
                                catch (System.Exception e)
                                {
                                    // A failed read only prints a message; the photo is still
                                    // added below, carrying just the Url in this branch.
                                    Console.WriteLine("{0}, failed to save {1} to a photo binary:" + e.Message, System.Reflection.MethodBase.GetCurrentMethod().Name, tempAttach.PathName);
                                }
                            }
                            else
                            {
                                // GetTempFileName creates a uniquely named empty file and returns
                                // its path; SaveAsFile then writes the attachment into that file.
                                string tempFilePath = System.IO.Path.GetTempFileName();
                                try
                                {
                                    // If saving or loading fails the catch prints a message and
                                    // the photo added below has neither Url nor Value.
                                    tempAttach.SaveAsFile(tempFilePath);

                                    using (Image img = Image.FromFile(tempFilePath))
                                    {
                                        MemoryStream ms = new MemoryStream();
                                        img.Save(ms, img.RawFormat);
                                        photo.Value = ms;
                                    }
                                    Console.WriteLine(acontact.DefaultName.ToString() + "has binary photo");
                                }
                                catch (System.Exception e)
                                {
                                    Console.WriteLine("{0}, failed to save {1} to a photo binary:" + e.Message, System.Reflection.MethodBase.GetCurrentMethod().Name, tempFilePath);
                                }
                                finally
                                {
                                    // Deleting in finally removes the temporary file on success
                                    // and failure alike; the image was disposed when its using
                                    // block ended, so the file is no longer held open when Delete
                                    // runs.
                                    System.IO.File.Delete(tempFilePath);
                                }
                            }
                                                        
                            // The photo is added even when loading failed, so a contact with
                            // ContactPicture.jpg always gets a UserTile entry and the default
                            // placeholder is skipped.
                            acontact.AddPhoto(rLabelPhoto, photo.ToPhoto());   
                            containPhoto = true;
                        }
                        else
                        {
                            // Other attachment names are reported but never become photos.
                            Console.WriteLine(acontact.DefaultName.ToString() + "has a special photo name:" + tempAttach.DisplayName);
                        }
                    }
                }

                // Without a matching attachment a default Photo is added under a null label
                // instead of any UserTile entry.
                if (!containPhoto)
                {
                    acontact.AddPhoto(null, default(Microsoft.Communications.Contacts.Photo));
                }                
                #endregion
                
                #region "Note"
                // outlook contain body for notes even format is html or rtf.
                if (!string.IsNullOrEmpty(ocontact.Body))
                {
                    // Notes use a null label; ContactRecord2OutlookContact and IsDirty read notes
                    // back with a null label and use only the first note.
                    acontact.AddNotes(null, ocontact.Body);
                }
                else
                {
                    // An empty Body still adds an empty note, so the notes call happens on every
                    // conversion.
                    acontact.AddNotes(null, string.Empty);
                }

                #endregion

                #region "Mailer - not supportts"
                // Mailer is always set to the empty string; IsDirty compares Mailer only when the
                // updated record comes from AlririoPIM.
                acontact.Mailer = "";
                #endregion

                #region "Position"
                // All six Outlook job fields are copied into one position under a null label; the
                // reverse conversion reads the first position with a null label.
                Microsoft.Communications.Contacts.PositionBuilder position = new Microsoft.Communications.Contacts.PositionBuilder();
                position.Company = ocontact.CompanyName;
                position.JobTitle = ocontact.JobTitle;
                position.Office = ocontact.OfficeLocation;
                position.Department = ocontact.Department;
                // OrganizationalIDNumber is stored as Organization, and the reverse conversion
                // writes Organization back into OrganizationalIDNumber for sources other than
                // Android, Android2_1 and Google.
                position.Organization = ocontact.OrganizationalIDNumber;
                position.Profession = ocontact.Profession;
                // Role has no Outlook source here and is set empty.
                position.Role = string.Empty;

                acontact.AddPosition(null, position.ToPosition());
                #endregion

                #region "Gender"
                // Female and male map directly; olUnspecified and any other value map to
                // Gender.Unknown, which the reverse conversion turns back into olUnspecified.
                switch (ocontact.Gender)
                {
                    case Microsoft.Office.Interop.Outlook.OlGender.olFemale:
                        acontact.Gender = Microsoft.Communications.Contacts.Gender.Female;                        
                        break;
                    case Microsoft.Office.Interop.Outlook.OlGender.olMale:
                        acontact.Gender = Microsoft.Communications.Contacts.Gender.Male;
                        break;
                    case Microsoft.Office.Interop.Outlook.OlGender.olUnspecified:
                    default:
                        acontact.Gender = Microsoft.Communications.Contacts.Gender.Unknown;
                        break;
                }

                #endregion

                #region "Url"
                // Both Personal and Business URLs are added on every call, with an empty string
                // when the Outlook home page is empty; the reverse conversion reads element 0
                // under each of these two labels.
                LabelProperty rLabel = new LabelProperty(new String[]{"Personal"}) ;
                if (!string.IsNullOrEmpty(ocontact.PersonalHomePage))
                {
                    acontact.AddUrl(rLabel, ocontact.PersonalHomePage);                    
                }
                else
                {
                    acontact.AddUrl(rLabel, string.Empty);
                }

                // The Business URL label is a new object with the same label text used for the
                // business email and address, but it is added only to the URL collection.
                rLabel = new LabelProperty(new String[] { "Business" });
                if (!string.IsNullOrEmpty(ocontact.BusinessHomePage))
                {
                    acontact.AddUrl(rLabel, ocontact.BusinessHomePage);                    
                }
                else
                {
                    acontact.AddUrl(rLabel, string.Empty);                    
                }
                #endregion

                #region "Spouse"
                // A null or empty spouse is stored as the empty string, so this path never leaves
                // a null spouse on the record.
                if (ocontact.Spouse == null || ocontact.Spouse.Length == 0)
                {                    
                    acontact.Spouse = "";
                }
                else
                {
                    acontact.Spouse = ocontact.Spouse;
                }
                #endregion

            // There is no failure path; any exception from the Outlook object model outside the
            // photo try blocks propagates to the caller.
            return true;

        }

        #endregion

        #region "de-contructor"
        /// <summary>
        /// Writes the capabilities listed in acontact.Capabilities onto the Outlook item;
        /// capabilities not listed leave their Outlook fields untouched, except spouse, which is
        /// handled after the loop for Google and Outlook records. Each entry's ArrayList holds the
        /// labels for that capability, and each case routes values under those labels to fixed
        /// Outlook slots, then blanks slots that no label filled. Returns false only when
        /// Capabilities is null, otherwise true even when fields were only logged. The item is
        /// modified in place and Save is never called here.
        /// </summary>
        public static bool ContactRecord2OutlookContact(OutlookVersion version, ContactRecord acontact, ref Microsoft.Office.Interop.Outlook.ContactItem ocontact)
        {
                // A null Capabilities map is the only early failure; all other missing data is
                // logged and skipped per capability.
                if (acontact.Capabilities == null)
                {
                    return false;
                }                

                // Inside this switch, continue and break both move on to the next capability,
                // because no code follows the switch in the loop body.
                foreach (KeyValuePair<ContactRecord.Capability, ArrayList> element in acontact.Capabilities)
                {
                    switch (element.Key)
                    {
                        case ContactRecord.Capability.EmailAddress:
                            #region "Convert EmailAddress"
                            // Without an EmailAddresses collection the email case is skipped
                            // entirely, leaving all three Outlook email slots as they were.
                            if (acontact.EmailAddresses == null)
                            {
                                Console.WriteLine("{0}, no EmailAddresses", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                continue;
                            }

                            // A flag turns true once its label is found in EmailAddresses; after
                            // the loop any slot whose flag is still false is blanked, so a record
                            // that lists only Personal clears Email2 and Email3.
                            bool hasPersonalEmailDone = false;
                            bool hasBusinessEmailDone = false;
                            bool hasPreferredEmailDone = false;

                            foreach (LabelProperty label in element.Value)
                            {
                                // Once all three slots are set, remaining labels are not examined,
                                // so extra labels after that point are not logged as invalid.
                                if (hasPersonalEmailDone && hasBusinessEmailDone && hasPreferredEmailDone)
                                {
                                    break;
                                }

                                // Labels are matched with Contains against one-value labels,
                                // Personal before Business before Preferred, so a label matching
                                // more than one of them is routed to the first in that order.
                                if (label.Contains(new LabelProperty(new string[] { "Personal" })))
                                {
                                    ArrayList alOutlookPersonalEmail;

                                    // The flag is not tested before this branch, so a later label
                                    // that also contains Personal overwrites Email1 again; the
                                    // flags only drive the early exit and the blanking after the
                                    // loop.
                                    if (acontact.EmailAddresses.ContainsKey(label)
                                        && acontact.EmailAddresses.TryGetValue(label, out alOutlookPersonalEmail))
                                    {
                                        // The flag is set even when the list under the label is
                                        // empty; the slot is then cleared in the else branch, not
                                        // by the after-loop block.
                                        hasPersonalEmailDone = true;
                                        if (alOutlookPersonalEmail.Count > 0)
                                        {
                                            // Only the first address under the label is used;
                                            // further addresses under the same label are ignored.
                                            Microsoft.Communications.Contacts.EmailAddress tempEmailAddress = (EmailAddress)alOutlookPersonalEmail[0];
                                            ocontact.Email1Address = tempEmailAddress.Address;
                                            ocontact.Email1AddressType = tempEmailAddress.AddressType;
                                        }
                                        else
                                        {
                                            ocontact.Email1Address = string.Empty;
                                            ocontact.Email1AddressType = string.Empty;
                                        }
                                    }
                                }
                                else if (label.Contains(new LabelProperty(new string[] { "Business" })))
                                {
                                    ArrayList alOutlookBusinessEmail;

                                    if (acontact.EmailAddresses.ContainsKey(label)
                                        && acontact.EmailAddresses.TryGetValue(label, out alOutlookBusinessEmail))
                                    {
                                        hasBusinessEmailDone = true;
                                        if (alOutlookBusinessEmail.Count > 0)
                                        {
                                            Microsoft.Communications.Contacts.EmailAddress tempEmailAddress = (EmailAddress)alOutlookBusinessEmail[0];
                                            ocontact.Email2Address = tempEmailAddress.Address;
                                            ocontact.Email2AddressType = tempEmailAddress.AddressType;
                                        }
                                        else
                                        {
                                            ocontact.Email2Address = string.Empty;
                                            ocontact.Email2AddressType = string.Empty;
                                        }
                                    }
                                }
                                else if (label.Contains(new LabelProperty(new string[] { "Preferred" })))
                                {
                                    ArrayList alOutlookPreferredEmail;
                                    if (acontact.EmailAddresses.ContainsKey(label)
                                        && acontact.EmailAddresses.TryGetValue(label, out alOutlookPreferredEmail))
                                    {
                                        hasPreferredEmailDone = true;
                                        if (alOutlookPreferredEmail.Count > 0)
                                        {
                                            Microsoft.Communications.Contacts.EmailAddress tempEmailAddress = (EmailAddress)alOutlookPreferredEmail[0];
                                            ocontact.Email3Address = tempEmailAddress.Address;
                                            ocontact.Email3AddressType = tempEmailAddress.AddressType;
                                        }
                                        else
                                        {
                                            ocontact.Email3Address = string.Empty;
                                            ocontact.Email3AddressType = string.Empty;
                                        }

                                    }
                                }
                                else
                                {
                                    // A label matching none of the three is reported and skipped;
                                    // it does not change any email slot.
                                    Console.WriteLine("{0}, <EmailAddress> invalid label property: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, label);
                                }
                            }

                            // Slots whose label never appeared, or appeared but was missing from
                            // EmailAddresses, are blanked along with their address type.
                            if (!hasPersonalEmailDone)
                            {
                                ocontact.Email1Address = string.Empty;
                                ocontact.Email1AddressType = string.Empty;
                            }

                            if (!hasBusinessEmailDone)
                            {
                                ocontact.Email2Address = string.Empty;
                                ocontact.Email2AddressType = string.Empty;
                            }

                            if (!hasPreferredEmailDone)
                            {
                                ocontact.Email3Address = string.Empty;
                                ocontact.Email3AddressType = string.Empty;
                            }                            

                            break;
                            #endregion

                        case ContactRecord.Capability.Name:
                            #region "Convert Name"

                            // For every source except Android2_1, the name is skipped when
                            // DefaultName's string form equals the Outlook FullName, so an
                            // unchanged full name leaves the item's name pieces alone; Android2_1
                            // records are always written.
                            if (acontact.FromApp != ContactRecord.FromApplication.Android2_1)
                            {
                                if ((Microsoft.Communications.Contacts.Name)null != acontact.DefaultName)
                                {
                                    // Comparing against FullName is ordinal string equality, so a
                                    // difference only in case or spacing still falls through to
                                    // the field-by-field write.
                                    if (acontact.DefaultName.ToString() == ocontact.FullName)
                                    {
                                        continue;
                                    }
                                }
                            }
                            
                            // Prefix
                            // Title
                            Microsoft.Communications.Contacts.Name name = acontact.DefaultName;
                            // A non-empty Suffix is always copied; an empty one clears the Outlook
                            // Suffix only for Android2_1, while other sources keep the item's
                            // current suffix.
                            if (!string.IsNullOrEmpty(name.Suffix))
                            {
                                ocontact.Suffix = name.Suffix;
                            }
                            else if(acontact.FromApp == ContactRecord.FromApplication.Android2_1)
                            {
                                ocontact.Suffix = "";
                            }


                            // Prefix goes back into Outlook's Title, mirroring
                            // OutlookContact2ContactRecord; an empty Prefix clears Title only for
                            // Android2_1.
                            if (!string.IsNullOrEmpty(name.Prefix))
                            {
                                ocontact.Title = name.Prefix;
                            }
                            else if(acontact.FromApp == ContactRecord.FromApplication.Android2_1)
                            {
                                ocontact.Title = "";
                            }
                            
                            
                            // An empty Nickname clears the Outlook NickName for Android2_1 and
                            // Google records; other sources keep the existing value.
                            if (!string.IsNullOrEmpty(name.Nickname))
                            {
                                ocontact.NickName = name.Nickname;
                            }
                            else if (acontact.FromApp == ContactRecord.FromApplication.Android2_1 || acontact.FromApp == ContactRecord.FromApplication.Google)
                            {
                                ocontact.NickName = "";
                            }

                            // If any of family, given or middle name is non-empty, all three are
                            // written, empty ones included; a record with only a given name
                            // therefore clears LastName and MiddleName. FullName is written only
                            // when all three pieces are empty and FormattedName is not.
                            if (!string.IsNullOrEmpty(name.FamilyName) ||
                                !string.IsNullOrEmpty(name.GivenName) ||
                                !string.IsNullOrEmpty(name.MiddleName))
                            {
                                ocontact.LastName = name.FamilyName;
                                ocontact.FirstName = name.GivenName;
                                ocontact.MiddleName = name.MiddleName;                               
                            }
                            else if (!string.IsNullOrEmpty(name.FormattedName))
                            {
                                // 因為outlook name欄位長度有所限制，以currentName.DefaultName為準 
                                ocontact.FullName = name.FormattedName;
                                

                            }

                            break;
                            #endregion

                        case ContactRecord.Capability.PhysicalAddress:
                            #region "Convert PhysicalAddress"
                            // Without an Addresses collection the whole address case is skipped,
                            // so home, business and other address fields stay unchanged.
                            if (acontact.Addresses == null)
                            {
                                Console.WriteLine("{0}, no PhysicalAddress", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                continue;
                            }

                            // Each flag marks that its Outlook address group has been written or
                            // cleared; groups still unmarked after the loop are cleared.
                            bool isHomeAddressDone = false;
                            bool isWorkAddressDone = false;
                            bool isOtherAddressDone = false;

                            foreach (LabelProperty label in element.Value)
                            {

                                // Unlike the email case, the Done flag is tested first, so only
                                // the first label containing Personal is used; a later one falls
                                // through to the Business and Postal tests and, if it matches
                                // neither, is logged as invalid.
                                if (isHomeAddressDone == false && label.Contains(new LabelProperty(new string[] { "Personal" })))
                                {
                                    ArrayList alHome;
                                    // The label is looked up as given, so the key stored in
                                    // Addresses must equal the label listed in Capabilities, not
                                    // just contain Personal.
                                    if (acontact.Addresses.ContainsKey(label)
                                        && acontact.Addresses.TryGetValue(label, out alHome))
                                    {
                                        isHomeAddressDone = true;
                                        string temp = string.Empty;

                                        if (alHome.Count > 0)
                                        {
                                            // TranslatePhysicalAddressToString turns the first
                                            // address into one text block for the combined
                                            // HomeAddress field; only element 0 is ever used.
                                            temp = ContactRecord.TranslatePhysicalAddressToString((PhysicalAddress)alHome[0]);                                            
                                        }
                                        // An empty list, or an address whose combined text is
                                        // empty, clears all seven home fields instead of writing
                                        // parts.
                                        if (alHome.Count > 0 && !string.IsNullOrEmpty(temp))
                                        {
                                            ocontact.HomeAddress = temp;

                                            temp = ((PhysicalAddress)alHome[0]).City;
                                            // For any version other than Outlook2007, including
                                            // Unknown, a city longer than 256 characters keeps
                                            // only its first 256; for example a 300-character city
                                            // loses its last 44 characters. A null city skips the
                                            // cut and is assigned as is.
                                            if (version != OutlookVersion.Outlook2007 && temp != null && temp.Length > 256)
                                            {
                                                ocontact.HomeAddressCity = temp.Substring(0, 256);
                                            }
                                            else
                                            {
                                                ocontact.HomeAddressCity = temp;
                                            }
                                                                                        

                                            // Country, postal code and post office box are written
                                            // without the 256-character cut applied to city, state
                                            // and street.
                                            ocontact.HomeAddressCountry = ((PhysicalAddress)alHome[0]).Country;
                                            ocontact.HomeAddressPostalCode = ((PhysicalAddress)alHome[0]).ZipCode;
                                            // POBox is written back here, although
                                            // OutlookContact2ContactRecord never reads the Outlook
                                            // post office box into the record.
                                            ocontact.HomeAddressPostOfficeBox = ((PhysicalAddress)alHome[0]).POBox;

                                            temp = ((PhysicalAddress)alHome[0]).State;
                                            if (version != OutlookVersion.Outlook2007 && temp != null && temp.Length > 256)
                                            {
                                                ocontact.HomeAddressState = temp.Substring(0, 256);
                                            }
                                            else
                                            {
                                                ocontact.HomeAddressState = temp;
                                            }

                                            temp = ((PhysicalAddress)alHome[0]).Street;
                                            if (version != OutlookVersion.Outlook2007 && temp != null && temp.Length > 256)
                                            {
                                                ocontact.HomeAddressStreet = temp.Substring(0, 256);
                                            }
                                            else
                                            {
                                                ocontact.HomeAddressStreet = temp;
                                            }

                                        }
                                        else
                                        {
                                            // All seven home fields are cleared together so no
                                            // stale part of an older address is left beside an
                                            // empty combined address.
                                            ocontact.HomeAddress = "";
                                            ocontact.HomeAddressCity = "";
                                            ocontact.HomeAddressCountry = "";
                                            ocontact.HomeAddressPostalCode = "";
                                            ocontact.HomeAddressPostOfficeBox = "";
                                            ocontact.HomeAddressState = "";
                                            ocontact.HomeAddressStreet = "";
                                        }
                                        // Moving to the next label here keeps this label from also
                                        // being tested against Business and Postal.
                                        continue;
                                    }
                                    else
                                    {
                                        // The label was listed in Capabilities but has no entry in
                                        // Addresses; the home fields are cleared and the flag set,
                                        // so the after-loop block does not clear them a second
                                        // time.
                                        Console.WriteLine("{0}, <PhysicalAddress> Empty Home", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                        ocontact.HomeAddress = "";
                                        ocontact.HomeAddressCity = "";
                                        ocontact.HomeAddressCountry = "";
                                        ocontact.HomeAddressPostalCode = "";
                                        ocontact.HomeAddressPostOfficeBox = "";
                                        ocontact.HomeAddressState = "";
                                        ocontact.HomeAddressStreet = "";

                                        isHomeAddressDone = true;
                                        continue;
                                    }
                                }

                                // The business branch runs with the same rules as home: the first
                                // label containing Business wins and later ones fall through.
                                if (isWorkAddressDone == false && label.Contains(new LabelProperty(new string[] { "Business" })))
                                {
                                    ArrayList alWork;
                                    if (acontact.Addresses.ContainsKey(label)
                                        && acontact.Addresses.TryGetValue(label, out alWork))
                                    {
                                        isWorkAddressDone = true;
                                        string temp = string.Empty;

                                        if (alWork.Count > 0)
                                        {
                                            temp = ContactRecord.TranslatePhysicalAddressToString((PhysicalAddress)alWork[0]);
                                        }
                                        // When the list is empty temp stays empty, so this one
                                        // test also covers the empty-list case before alWork[0] is
                                        // read.
                                        if (!string.IsNullOrEmpty(temp))
                                        {
                                            ocontact.BusinessAddress = temp;

                                            temp = ((PhysicalAddress)alWork[0]).City;
                                            if (version != OutlookVersion.Outlook2007 && temp != null && temp.Length > 256)
                                            {
                                                ocontact.BusinessAddressCity = temp.Substring(0, 256);
                                            }
                                            else
                                            {
                                                ocontact.BusinessAddressCity = temp;
                                            }

                                            ocontact.BusinessAddressCountry = ((PhysicalAddress)alWork[0]).Country;

                                            ocontact.BusinessAddressPostalCode = ((PhysicalAddress)alWork[0]).ZipCode;

                                            ocontact.BusinessAddressPostOfficeBox = ((PhysicalAddress)alWork[0]).POBox;


                                            temp = ((PhysicalAddress)alWork[0]).State;
                                            if (version != OutlookVersion.Outlook2007 && temp != null && temp.Length > 256)
                                            {
                                                ocontact.BusinessAddressState = temp.Substring(0, 256);
                                            }
                                            else
                                            {
                                                ocontact.BusinessAddressState = temp;
                                            }


                                            temp = ((PhysicalAddress)alWork[0]).Street;
                                            if (version != OutlookVersion.Outlook2007 && temp != null && temp.Length > 256)
                                            {
                                                ocontact.BusinessAddressStreet = temp.Substring(0, 256);
                                            }
                                            else
                                            {
                                                ocontact.BusinessAddressStreet = temp;
                                            }

                                        }
                                        else
                                        {
                                            ocontact.BusinessAddress = "";
                                            ocontact.BusinessAddressCity = "";
                                            ocontact.BusinessAddressCountry = "";
                                            ocontact.BusinessAddressPostalCode = "";
                                            ocontact.BusinessAddressPostOfficeBox = "";
                                            ocontact.BusinessAddressState = "";
                                            ocontact.BusinessAddressStreet = "";
                                        }

                                        continue;
                                    }
                                    else
                                    {
                                        Console.WriteLine("{0}, <PhysicalAddress> Empty Work", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                        ocontact.BusinessAddress = "";
                                        ocontact.BusinessAddressCity = "";
                                        ocontact.BusinessAddressCountry = "";
                                        ocontact.BusinessAddressPostalCode = "";
                                        ocontact.BusinessAddressPostOfficeBox = "";
                                        ocontact.BusinessAddressState = "";
                                        ocontact.BusinessAddressStreet = "";

                                        isWorkAddressDone = true;
                                        continue;
                                    }
                                }

                                // The other address is stored under Postal and follows the same
                                // first-label-wins rule as home and business.
                                if (isOtherAddressDone == false && label.Contains(new LabelProperty(new string[] { "Postal" })))
                                {
                                    ArrayList alOther;
                                    if (acontact.Addresses.ContainsKey(label)
                                        && acontact.Addresses.TryGetValue(label, out alOther))
                                    {
                                        isOtherAddressDone = true;
                                        string temp = string.Empty;

                                        if (alOther.Count > 0)
                                        {
                                            temp = ContactRecord.TranslatePhysicalAddressToString((PhysicalAddress)alOther[0]);
                                        }
                                        // Like the business branch, an empty list leaves temp
                                        // empty, so alOther[0] is only read when the list has an
                                        // address.
                                        if (!string.IsNullOrEmpty(temp))
                                        {
                                            // Other address parts are written without the
                                            // 256-character cut that home and business apply for
                                            // versions other than Outlook2007.
                                            ocontact.OtherAddress = temp;
                                            ocontact.OtherAddressCity = ((PhysicalAddress)alOther[0]).City;
                                            ocontact.OtherAddressCountry = ((PhysicalAddress)alOther[0]).Country;
                                            ocontact.OtherAddressPostalCode = ((PhysicalAddress)alOther[0]).ZipCode;
                                            ocontact.OtherAddressPostOfficeBox = ((PhysicalAddress)alOther[0]).POBox;
                                            ocontact.OtherAddressState = ((PhysicalAddress)alOther[0]).State;
                                            ocontact.OtherAddressStreet = ((PhysicalAddress)alOther[0]).Street;

                                        }
                                        else
                                        {
                                            ocontact.OtherAddress = "";
                                            ocontact.OtherAddressCity = "";
                                            ocontact.OtherAddressCountry = "";
                                            ocontact.OtherAddressPostalCode = "";
                                            ocontact.OtherAddressPostOfficeBox = "";
                                            ocontact.OtherAddressState = "";
                                            ocontact.OtherAddressStreet = "";
                                        }

                                        continue;
                                    }
                                    else
                                    {
                                        Console.WriteLine("{0}, <PhysicalAddress> Empty Other", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                        ocontact.OtherAddress = "";
                                        ocontact.OtherAddressCity = "";
                                        ocontact.OtherAddressCountry = "";
                                        ocontact.OtherAddressPostalCode = "";
                                        ocontact.OtherAddressPostOfficeBox = "";
                                        ocontact.OtherAddressState = "";
                                        ocontact.OtherAddressStreet = "";

                                        isOtherAddressDone = true;
                                        continue;
                                    }
                                }

                                // Reached when none of the three branches ran, either because the
                                // label matches none of them or because its group was already
                                // done.
                                Console.WriteLine("{0}, <PhysicalAddress> invalid label property: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, label);
                            }

                            // Groups with no listed label are cleared, so a record that lists only
                            // a Personal address wipes the item's business and other addresses.
                            if (!isHomeAddressDone)
                            {
                                ocontact.HomeAddress = "";
                                ocontact.HomeAddressCity = "";
                                ocontact.HomeAddressCountry = "";
                                ocontact.HomeAddressPostalCode = "";
                                ocontact.HomeAddressPostOfficeBox = "";
                                ocontact.HomeAddressState = "";
                                ocontact.HomeAddressStreet = "";
                            }

                            if (!isWorkAddressDone)
                            {
                                ocontact.BusinessAddress = "";
                                ocontact.BusinessAddressCity = "";
                                ocontact.BusinessAddressCountry = "";
                                ocontact.BusinessAddressPostalCode = "";
                                ocontact.BusinessAddressPostOfficeBox = "";
                                ocontact.BusinessAddressState = "";
                                ocontact.BusinessAddressStreet = "";
                            }

                            if (!isOtherAddressDone)
                            {
                                ocontact.OtherAddress = "";
                                ocontact.OtherAddressCity = "";
                                ocontact.OtherAddressCountry = "";
                                ocontact.OtherAddressPostalCode = "";
                                ocontact.OtherAddressPostOfficeBox = "";
                                ocontact.OtherAddressState = "";
                                ocontact.OtherAddressStreet = "";
                            }
                            
                            break;
                            #endregion

                        case ContactRecord.Capability.IMAddress:
                            #region "Convert IMAddress"
                            // Without an IMAddresses collection the IM case is skipped and the
                            // Outlook IMAddress keeps its value.
                            if (acontact.IMAddresses == null)
                            {
                                Console.WriteLine("{0}, no IMAddresses", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                continue;
                            }

                            // hasIMAddress becomes true once a handle has been written, which
                            // stops later labels from being examined for IM data.
                            bool hasIMAddress = false ;
                            foreach (LabelProperty label in element.Value)
                            {
                                if (hasIMAddress == false)
                                {
                                    // Equals is used, so only a label that is exactly
                                    // DefaultIMAddressLabel is accepted, and within it the first
                                    // entry with a non-empty handle and protocol X-MSN wins.
                                    if (label.Equals(new LabelProperty(new String[] { "DefaultIMAddressLabel" })))
                                    {
                                        ArrayList alIMAddresses;
                                        if (acontact.IMAddresses.ContainsKey(label)
                                            && acontact.IMAddresses.TryGetValue(label, out alIMAddresses))
                                        {
                                            // Entries with other protocols are skipped, so a list
                                            // holding only non-X-MSN entries leads to IMAddress
                                            // being cleared below.
                                            foreach (IMAddress tempAddress in alIMAddresses)
                                            {
                                                if (!string.IsNullOrEmpty(tempAddress.Handle)
                                                    && !string.IsNullOrEmpty(tempAddress.Protocol)
                                                    && "X-MSN" == tempAddress.Protocol)
                                                {                                                    
                                                    ocontact.IMAddress = tempAddress.Handle;
                                                    hasIMAddress = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // The accepted label was present but yielded no usable
                                        // entry, so the Outlook IMAddress is blanked. If
                                        // DefaultIMAddressLabel never appears in the label list,
                                        // IMAddress is left unchanged instead.
                                        if (!hasIMAddress)
                                        {
                                            Console.WriteLine("{0}, <IMAddress> Empty IM", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                            ocontact.IMAddress = string.Empty;
                                        }
                                        continue;
                                    }
                                }

                                // Once an address has been taken, every later label, including a
                                // second DefaultIMAddressLabel, is reported here.
                                Console.WriteLine("{0}, <IMAddress> invalid label property: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, label);
                            }
                            break;
                            #endregion

                        case ContactRecord.Capability.Date:
                            #region "Convert Date"
                            // The date case ignores the label list in Capabilities and reads the
                            // two fixed labels from Dates directly.
                            LabelProperty rlabelDate;
                            rlabelDate = new LabelProperty(new string[] { "wab:Birthday" });
                            DateTime tempDate;
                                                        
                            // Dates maps a label to a single DateTime rather than to a list, so
                            // TryGetValue returns the date itself.
                            if (acontact.Dates.ContainsKey(rlabelDate)
                                && acontact.Dates.TryGetValue(rlabelDate, out tempDate))
                            {
                                ocontact.Birthday = tempDate;    
                            }
                            else
                            {
                                // A missing birthday is written as 4501-01-01, parsed from a
                                // string; that value lies outside VerifyDateTime's window, so
                                // converting this item back does not store it as a date.
                                ocontact.Birthday = DateTime.Parse("4501/1/1");
                                Console.WriteLine("<Dates> failed to get birthday");
                            }

                            rlabelDate = new LabelProperty(new string[] { "wab:Anniversary" });
                            if (acontact.Dates.ContainsKey(rlabelDate)
                                && acontact.Dates.TryGetValue(rlabelDate, out tempDate))
                            {
                                ocontact.Anniversary = tempDate;
                            }
                            else
                            {
                                ocontact.Anniversary = DateTime.Parse("4501/1/1");
                                Console.WriteLine("<Dates> failed to get anniversay");
                            }
                            break;
                            #endregion

                        case ContactRecord.Capability.PhoneNumber:
                            #region "Convert PhoneNumber"
                            // Without a PhoneNumbers collection the phone case is skipped and no
                            // Outlook number is changed or cleared.
                            if (acontact.PhoneNumbers == null)
                            {
                                Console.WriteLine("{0}, no PhoneNumbers", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                continue;
                            }

                            // Seventeen flags, one per label group; the home and work groups each
                            // cover two Outlook numbers. The blocks after the loop use these flags
                            // to decide which slots to blank for each source.
                            bool hasPhoneHomeDone = false;
                            bool hasPhoneHomeFaxDone = false;
                            bool hasPhoneMobileDone = false;
                            bool hasPhoneWorkDone = false;
                            bool hasPhoneWorkFaxDone = false;
                            bool hasPhonePagerDone = false;
                            bool hasPhoneCarDone = false;
                            bool hasPhonePrefDone = false;
                            bool hasPhoneTtyDone = false;
                            bool hasPhoneFaxDone = false;
                            bool hasPhoneOtherDone = false;
                            bool hasPhoneCompanyDone = false;
                            bool hasPhoneAssistantDone = false;
                            bool hasPhoneCallbackDone = false;
                            bool hasPhoneRadioDone = false;
                            bool hasPhoneTelexDone = false;
                            bool hasPhoneIsdnDone = false;

                            foreach (LabelProperty label in element.Value)
                            {
                                // home

                                if (hasPhoneHomeDone == false && label.Equals(new LabelProperty(new string[] { "Personal", "Voice" })))
                                {
                                    // Personal+Voice must match exactly. Element 0 fills
                                    // HomeTelephoneNumber and element 1 Home2TelephoneNumber, each
                                    // cleared when missing; a list of three numbers keeps only the
                                    // first two.
                                    ArrayList alPhoneHome;

                                    if (acontact.PhoneNumbers.ContainsKey(label) && acontact.PhoneNumbers.TryGetValue(label, out alPhoneHome))
                                    {
                                        if (alPhoneHome.Count > 0)
                                        {
                                            ocontact.HomeTelephoneNumber = ((PhoneNumber)alPhoneHome[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.HomeTelephoneNumber = string.Empty;
                                        }

                                        // A one-element list clears Home2TelephoneNumber, so a
                                        // second home number disappears from the item once the
                                        // record holds only one.
                                        if (alPhoneHome.Count > 1)
                                        {
                                            ocontact.Home2TelephoneNumber = ((PhoneNumber)alPhoneHome[1]).Number;
                                        }
                                        else
                                        {
                                            ocontact.Home2TelephoneNumber = string.Empty;
                                        }
                                        hasPhoneHomeDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        // When the label is missing from PhoneNumbers the flag
                                        // stays false, so the blocks after the loop may clear the
                                        // home numbers, depending on FromApp.
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Home", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }
                                }

                                // Home fax takes only the first number under Personal+Fax; further
                                // numbers under that label are ignored.
                                if (hasPhoneHomeFaxDone == false && label.Equals(new LabelProperty(new string[] { "Personal", "Fax" })))
                                {
                                    ArrayList alHomeFax;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                        && acontact.PhoneNumbers.TryGetValue(label, out alHomeFax))
                                    {
                                        if (alHomeFax.Count > 0)
                                        {
                                            ocontact.HomeFaxNumber = ((PhoneNumber)alHomeFax[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.HomeFaxNumber = string.Empty;
                                        }

                                        hasPhoneHomeFaxDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty HomeFax", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }
                                }

                                // Mobile is the only phone label tested with ContainsLabel rather
                                // than Equals; IsDirty likewise treats both Personal+Cellular and
                                // Cellular as the mobile label.
                                if (hasPhoneMobileDone == false && label.ContainsLabel("Cellular"))
                                {
                                    ArrayList alPhoneMobile;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                         && acontact.PhoneNumbers.TryGetValue(label, out alPhoneMobile))
                                    {
                                        if (alPhoneMobile.Count > 0)
                                        {
                                            ocontact.MobileTelephoneNumber = ((PhoneNumber)alPhoneMobile[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.MobileTelephoneNumber = string.Empty;
                                        }

                                        hasPhoneMobileDone = true;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Mobile", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                    }
                                    // The continue sits after both branches here, which behaves
                                    // the same as the separate continue statements used in the
                                    // other phone branches.
                                    continue;
                                }

                                // Work mirrors home: element 0 of Business+Voice fills
                                // BusinessTelephoneNumber and element 1 Business2TelephoneNumber.
                                if (hasPhoneWorkDone == false && label.Equals(new LabelProperty(new string[] { "Business", "Voice" })))
                                {
                                    ArrayList alPhoneWork;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                         && acontact.PhoneNumbers.TryGetValue(label, out alPhoneWork))
                                    {
                                        if (alPhoneWork.Count > 0)
                                        {
                                            ocontact.BusinessTelephoneNumber = ((PhoneNumber)alPhoneWork[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.BusinessTelephoneNumber = string.Empty;
                                        }

                                        // A one-element work list clears Business2TelephoneNumber,
                                        // just as the home branch clears Home2.
                                        if (alPhoneWork.Count > 1)
                                        {
                                            ocontact.Business2TelephoneNumber = ((PhoneNumber)alPhoneWork[1]).Number;
                                        }
                                        else
                                        {
                                            ocontact.Business2TelephoneNumber = string.Empty;
                                        }
                                        hasPhoneWorkDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Work", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }
                                }

                                // COMPANY is matched exactly, so a label such as Business+COMPANY
                                // falls through to the invalid-label message at the end of the
                                // loop.
                                if (hasPhoneCompanyDone == false && label.Equals(new LabelProperty(new string[] { "COMPANY" })))
                                {
                                    ArrayList alPhoneCompany;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                        && acontact.PhoneNumbers.TryGetValue(label, out alPhoneCompany))
                                    {
                                        if (alPhoneCompany.Count > 0)
                                        {
                                            ocontact.CompanyMainTelephoneNumber = ((PhoneNumber)alPhoneCompany[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.CompanyMainTelephoneNumber = string.Empty;
                                        }

                                        hasPhoneCompanyDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Company", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }



                                }

                                // Business+Fax fills BusinessFaxNumber; a one-value Fax label is
                                // handled separately and goes to OtherFaxNumber.
                                if (hasPhoneWorkFaxDone == false && label.Equals(new LabelProperty(new string[] { "Business", "Fax" })))
                                {
                                    ArrayList alPhoneWorkFax;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                        && acontact.PhoneNumbers.TryGetValue(label, out alPhoneWorkFax))
                                    {
                                        if (alPhoneWorkFax.Count > 0)
                                        {
                                            ocontact.BusinessFaxNumber = ((PhoneNumber)alPhoneWorkFax[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.BusinessFaxNumber = string.Empty;
                                        }

                                        hasPhoneWorkFaxDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty WorkFax", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }


                                }

                                if (hasPhonePagerDone == false && label.Equals(new LabelProperty(new string[] { "Pager" })))
                                {
                                    ArrayList alPhonePager;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                         && acontact.PhoneNumbers.TryGetValue(label, out alPhonePager))
                                    {
                                        if (alPhonePager.Count > 0)
                                        {
                                            ocontact.PagerNumber = ((PhoneNumber)alPhonePager[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.PagerNumber = string.Empty;
                                        }

                                        hasPhonePagerDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Pager", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }


                                }

                                if (hasPhoneCarDone == false && label.Equals(new LabelProperty(new string[] { "Car" })))
                                {
                                    ArrayList alPhoneCar;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                         && acontact.PhoneNumbers.TryGetValue(label, out alPhoneCar))
                                    {
                                        if (alPhoneCar.Count > 0)
                                        {
                                            ocontact.CarTelephoneNumber = ((PhoneNumber)alPhoneCar[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.CarTelephoneNumber = string.Empty;
                                        }

                                        hasPhoneCarDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Car", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }


                                }

                                // Preferred fills PrimaryTelephoneNumber; the Preferred email
                                // label is unrelated because it lives in a different collection.
                                if (hasPhonePrefDone == false && label.Equals(new LabelProperty(new string[] { "Preferred" })))
                                {
                                    ArrayList alPhonePref;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                        && acontact.PhoneNumbers.TryGetValue(label, out alPhonePref))
                                    {
                                        if (alPhonePref.Count > 0)
                                        {
                                            ocontact.PrimaryTelephoneNumber = ((PhoneNumber)alPhonePref[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.PrimaryTelephoneNumber = string.Empty;
                                        }

                                        hasPhonePrefDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty pref voice", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }


                                }

                                if (hasPhoneTtyDone == false && label.Equals(new LabelProperty(new string[] { "TTY" })))
                                {
                                    ArrayList alPhoneTty;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                        && acontact.PhoneNumbers.TryGetValue(label, out alPhoneTty))
                                    {
                                        if (alPhoneTty.Count > 0)
                                        {
                                            ocontact.TTYTDDTelephoneNumber = ((PhoneNumber)alPhoneTty[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.TTYTDDTelephoneNumber = string.Empty;
                                        }

                                        hasPhoneTtyDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty tty", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }

                                }

                                // The one-value Fax label fills OtherFaxNumber; Personal+Fax and
                                // Business+Fax never reach here because earlier branches match
                                // them exactly first.
                                if (hasPhoneFaxDone == false && label.Equals(new LabelProperty(new string[] { "Fax" })))
                                {
                                    ArrayList alPhoneFax;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                        && acontact.PhoneNumbers.TryGetValue(label, out alPhoneFax))
                                    {
                                        if (alPhoneFax.Count > 0)
                                        {
                                            ocontact.OtherFaxNumber = ((PhoneNumber)alPhoneFax[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.OtherFaxNumber = string.Empty;
                                        }

                                        hasPhoneFaxDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Fax", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }


                                }

                                // The one-value Voice label fills OtherTelephoneNumber; since
                                // labels are compared with Equals, Personal+Voice and
                                // Business+Voice never land in this branch.
                                if (hasPhoneOtherDone == false && label.Equals(new LabelProperty(new string[] { "Voice" })))
                                {
                                    ArrayList alPhoneOther;
                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                        && acontact.PhoneNumbers.TryGetValue(label, out alPhoneOther))
                                    {
                                        if (alPhoneOther.Count > 0)
                                        {
                                            ocontact.OtherTelephoneNumber = ((PhoneNumber)alPhoneOther[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.OtherTelephoneNumber = string.Empty;
                                        }

                                        hasPhoneOtherDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Voice", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }


                                }

                                if (hasPhoneAssistantDone == false && label.Equals(new LabelProperty(new string[] { "ASSISTANT" })))
                                {
                                    ArrayList alPhoneAss;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                         && acontact.PhoneNumbers.TryGetValue(label, out alPhoneAss))
                                    {
                                        if (alPhoneAss.Count > 0)
                                        {
                                            ocontact.AssistantTelephoneNumber = ((PhoneNumber)alPhoneAss[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.AssistantTelephoneNumber = string.Empty;
                                        }

                                        hasPhoneAssistantDone = true;
                                        continue;
                                    }
                                    else
                                    {
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Assistant", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }

                                }

                                if (hasPhoneCallbackDone == false && label.Equals(new LabelProperty(new string[] { "CALLBACK" })))
                                {
                                    ArrayList alPhoneCallback;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                         && acontact.PhoneNumbers.TryGetValue(label, out alPhoneCallback))
                                    {
                                        if (alPhoneCallback.Count > 0)
                                        {
                                            ocontact.CallbackTelephoneNumber = ((PhoneNumber)alPhoneCallback[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.CallbackTelephoneNumber = string.Empty;
                                        }

                                        hasPhoneCallbackDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Callback", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }
                                }

                                if (hasPhoneRadioDone == false && label.Equals(new LabelProperty(new string[] { "RADIO" })))
                                {
                                    ArrayList alPhoneRadio;

                                    if (acontact.PhoneNumbers.ContainsKey(label)
                                        && acontact.PhoneNumbers.TryGetValue(label, out alPhoneRadio))
                                    {
                                        if (alPhoneRadio.Count > 0)
                                        {
                                            ocontact.RadioTelephoneNumber = ((PhoneNumber)alPhoneRadio[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.RadioTelephoneNumber = string.Empty;
                                        }

                                        hasPhoneRadioDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Radio", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }

                                }

                                if (hasPhoneTelexDone == false && label.Equals(new LabelProperty(new string[] { "TELEX" })))
                                {
                                    ArrayList alPhoneTelex;

                                    if (acontact.PhoneNumbers.ContainsKey(label) && acontact.PhoneNumbers.TryGetValue(label, out alPhoneTelex))
                                    {
                                        if (alPhoneTelex.Count > 0)
                                        {
                                            ocontact.TelexNumber = ((PhoneNumber)alPhoneTelex[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.TelexNumber = string.Empty;
                                        }

                                        hasPhoneTelexDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Telex", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }



                                }

                                if (hasPhoneIsdnDone == false && label.Equals(new LabelProperty(new string[] { "ISDN" })))
                                {
                                    ArrayList alPhoneIsdn;

                                    if (acontact.PhoneNumbers.ContainsKey(label) && acontact.PhoneNumbers.TryGetValue(label, out alPhoneIsdn))
                                    {
                                        if (alPhoneIsdn.Count > 0)
                                        {
                                            ocontact.ISDNNumber = ((PhoneNumber)alPhoneIsdn[0]).Number;
                                        }
                                        else
                                        {
                                            ocontact.ISDNNumber = string.Empty;
                                        }

                                        hasPhoneIsdnDone = true;
                                        continue;
                                    }
                                    else
                                    {                                        
                                        Console.WriteLine("{0}, <PhoneNumber> Empty Voice", System.Reflection.MethodBase.GetCurrentMethod().Name);                                        
                                        continue;
                                    }

                                }

                                // A label matching no branch, or repeating a group that is already
                                // done, is reported and skipped.
                                Console.WriteLine("{0}, <PhoneNumber> invalid label property: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, label);
                            }


                            // Unmatched slots are cleared in four tiers by source: home, work,
                            // home fax, mobile and work fax for AlririoPIM, Android, Android2_1,
                            // Google and Outlook; other and pager for the same list without
                            // AlririoPIM; other fax, car and primary for Android, Android2_1 and
                            // Outlook; the last seven for Android2_1 and Outlook only. Any other
                            // FromApp value clears nothing.
                            if (acontact.FromApp == ContactRecord.FromApplication.AlririoPIM || acontact.FromApp == ContactRecord.FromApplication.Android || acontact.FromApp == ContactRecord.FromApplication.Android2_1
                                || acontact.FromApp == ContactRecord.FromApplication.Google || acontact.FromApp == ContactRecord.FromApplication.Outlook)
                            {
                                if (!hasPhoneHomeDone)
                                {
                                    ocontact.HomeTelephoneNumber = string.Empty;
                                    ocontact.Home2TelephoneNumber = string.Empty;
                                }

                                // Both work numbers are cleared together because they come from
                                // one label group.
                                if (!hasPhoneWorkDone)
                                {
                                    ocontact.BusinessTelephoneNumber = string.Empty;
                                    ocontact.Business2TelephoneNumber = string.Empty;
                                    // A missing work label also clears the company main number for
                                    // these sources when the company label is missing too.
                                    if (!hasPhoneCompanyDone)
                                    {
                                        ocontact.CompanyMainTelephoneNumber = string.Empty;
                                    }
                                }

                                if (!hasPhoneHomeFaxDone)
                                {
                                    ocontact.HomeFaxNumber = string.Empty;
                                }

                                if (!hasPhoneMobileDone)
                                {
                                    ocontact.MobileTelephoneNumber = string.Empty;                                    
                                }

                                if (!hasPhoneWorkFaxDone)
                                {
                                    ocontact.BusinessFaxNumber = string.Empty;
                                }
                            }

                            // Other and pager numbers are cleared for a smaller set of sources;
                            // AlririoPIM is not in it.
                            if (acontact.FromApp == ContactRecord.FromApplication.Android || acontact.FromApp == ContactRecord.FromApplication.Android2_1 
                                || acontact.FromApp == ContactRecord.FromApplication.Google || acontact.FromApp == ContactRecord.FromApplication.Outlook)
                            {
                                // For an AlririoPIM record, a missing Voice or Pager label leaves
                                // OtherTelephoneNumber and PagerNumber as they were on the item.
                                if (!hasPhoneOtherDone)
                                {
                                    ocontact.OtherTelephoneNumber = string.Empty;
                                }

                                if (!hasPhonePagerDone)
                                {
                                   ocontact.PagerNumber = string.Empty;
                                }
                            }

                            // Google records are not in this tier, so a Google record without a
                            // Fax, Car or Preferred label keeps the item's existing
                            // OtherFaxNumber, CarTelephoneNumber and PrimaryTelephoneNumber.
                            if (acontact.FromApp == ContactRecord.FromApplication.Android || acontact.FromApp == ContactRecord.FromApplication.Android2_1 || acontact.FromApp == ContactRecord.FromApplication.Outlook)
                            {
                                if (!hasPhoneFaxDone)
                                {
                                    ocontact.OtherFaxNumber = string.Empty;
                                }

                                if (!hasPhoneCarDone)
                                {
                                    ocontact.CarTelephoneNumber = string.Empty;
                                }

                                if (!hasPhonePrefDone)
                                {
                                    ocontact.PrimaryTelephoneNumber = string.Empty;
                                }
                            }

                            // For example a Google record with no TTY label leaves
                            // TTYTDDTelephoneNumber unchanged, while an Outlook record with no TTY
                            // label clears it.
                            if (acontact.FromApp == ContactRecord.FromApplication.Android2_1 || acontact.FromApp == ContactRecord.FromApplication.Outlook)
                            {
                                if (!hasPhoneTtyDone)
                                {
                                    ocontact.TTYTDDTelephoneNumber = string.Empty;
                                }

                                if (!hasPhoneCompanyDone)
                                {
                                    ocontact.CompanyMainTelephoneNumber = string.Empty;
                                }

                                if (!hasPhoneAssistantDone)
                                {
                                    ocontact.AssistantTelephoneNumber = string.Empty;
                                }

                                if (!hasPhoneCallbackDone)
                                {
                                    ocontact.CallbackTelephoneNumber = string.Empty;
                                }

                                if (!hasPhoneRadioDone)
                                {
                                    ocontact.RadioTelephoneNumber = string.Empty;
                                }

                                if (!hasPhoneTelexDone)
                                {
                                    ocontact.TelexNumber = string.Empty;
                                }

                                if (!hasPhoneIsdnDone)
                                {
                                    ocontact.ISDNNumber = string.Empty;
                                }
                            }
                            
                            break;
                            #endregion

                        case ContactRecord.Capability.Photo:
                            #region "Convert Photo"
                            // A missing Photos collection is treated as no photo: any picture
                            // already on the item is removed before moving on.
                            if (acontact.Photos == null)
                            {
                                Console.WriteLine("{0}, no Photos", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                if (ocontact.HasPicture)
                                {
                                    ocontact.RemovePicture();
                                }
                                continue;
                            }

                            // containPicture is set only when a picture was added through one of
                            // the marked paths; if it stays false, the existing Outlook picture is
                            // removed after the loop.
                            bool containPicture = false;
                            foreach (LabelProperty label in element.Value)
                            {
                                // Only labels containing UserTile carry photos; any other label is
                                // reported as invalid.
                                if (label.Contains(new LabelProperty(new string[] { "UserTile" })))
                                {
                                    Microsoft.Communications.Contacts.Photo photo;

                                    // Photos maps a label to a single Photo rather than a list, so
                                    // each UserTile label yields at most one picture.
                                    if (acontact.Photos.ContainsKey(label)
                                        && acontact.Photos.TryGetValue(label, out photo))
                                    {
                                        // Binary data is preferred; the Url is used only when
                                        // Value is null or empty.
                                        if (null != photo.Value && photo.Value.Length > 0)
                                        {
                                            string tempFilePath = System.IO.Path.GetTempFileName();

                                            try
                                            {
                                                // The stream is decoded and written to a temporary
                                                // file because AddPicture takes a file path rather
                                                // than image data.
                                                using (Image img = Image.FromStream(photo.Value))
                                                {
                                                    img.Save(tempFilePath);
                                                }
                                                // containPicture is set only after AddPicture
                                                // returns, so a failure while decoding or saving
                                                // leaves the flag false.
                                                ocontact.AddPicture(tempFilePath);
                                                containPicture = true;
                                            }
                                            catch (System.Exception e)
                                            {
                                                Console.WriteLine("{0}, <Photo> binary value to {1} failed: " + e.Message, System.Reflection.MethodBase.GetCurrentMethod().Name, tempFilePath);
                                            }
                                            finally
                                            {
                                                // The temporary file is deleted in finally, after
                                                // AddPicture has already used it.
                                                System.IO.File.Delete(tempFilePath);
                                            }
                                        }
                                        else if (null != photo.Url && !string.IsNullOrEmpty(photo.Url.LocalPath))
                                        {
                                            string furl, oulookPath;
                                            furl = "file:///";
                                            if (photo.Url.LocalPath.StartsWith(furl, StringComparison.OrdinalIgnoreCase))
                                            {
                                                oulookPath = photo.Url.LocalPath.Substring(furl.Length);
                                                ocontact.AddPicture(oulookPath);
                                                containPicture = true;
                                            }
                                            else
                                            {
                                                furl = "file://";
                                                if (photo.Url.LocalPath.StartsWith(furl, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    oulookPath = photo.Url.LocalPath.Substring(furl.Length);
                                                    ocontact.AddPicture(oulookPath);
                                                }
                                                else
                                                {
                                                    ocontact.AddPicture(photo.Url.LocalPath);
                                                    containPicture = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A UserTile photo with neither binary data nor a
                                            // usable Url adds nothing and is only reported.
                                            Console.WriteLine("TODO, {0}, <Photo> invalid photo", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                        }
                                        
                                    }
                                    else
                                    {
                                        Console.WriteLine("{0}, <Photo> Empty photo", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                    }
                                }
                                else
                                {
                                    // Non-UserTile photo labels are reported but do not affect
                                    // containPicture.
                                    Console.WriteLine("{0}, <Photo> invalid label property: {1}", System.Reflection.MethodBase.GetCurrentMethod().Name, label);                                    
                                }
                            }

                            // When no picture was added in this pass, an existing Outlook picture
                            // is removed, so a record without a usable UserTile photo clears the
                            // item's picture.
                            if (!containPicture)
                            {
                                if (ocontact.HasPicture)
                                {
                                    ocontact.RemovePicture();
                                }
                            }
                            break;
                            #endregion

                        case ContactRecord.Capability.Notes:
                            #region "Convert Notes"

                            // 有些情況不適用 outLook 的方式
                            // 例如 Android 過來的聯絡人資訊，note 都是沒有 label 的，用 outlook 這個方式會轉換失敗
                            ArrayList alTempNotes;
                            // Notes are read with a null label, the same label
                            // OutlookContact2ContactRecord uses when it adds the note.
                            acontact.GetNotesList(null, out alTempNotes);

                            if (alTempNotes.Count > 0)
                            {
                                // Only the first note becomes the Outlook Body; further notes are
                                // dropped.
                                ocontact.Body = (string)alTempNotes[0];
                            }
                            else
                            {
                                ocontact.Body = string.Empty;
                            }
                            break;
                            #endregion

                        case ContactRecord.Capability.Position:
                            #region "Convert Position"
                            // A null Positions collection skips the position case, leaving all job
                            // fields on the item unchanged.
                            if (acontact.Positions == null)
                            {
                                Console.WriteLine("{0}, Position is null", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                continue;
                            }

                            Microsoft.Communications.Contacts.PositionBuilder pos = new Microsoft.Communications.Contacts.PositionBuilder();
                            ArrayList alAlririoPos;
                            // Positions are fetched with a null label and only the first one is
                            // used.
                            acontact.GetPositionList(null, out alAlririoPos);
                                                        
                            if (null != alAlririoPos && alAlririoPos.Count > 0)
                            {
                                // only handle the frist position
                                if (acontact.FromApp == ContactRecord.FromApplication.Android || acontact.FromApp == ContactRecord.FromApplication.Android2_1 || acontact.FromApp == ContactRecord.FromApplication.Google)
                                {
                                    // Android doesn't contain Position Label.
                                    ocontact.JobTitle = ((Microsoft.Communications.Contacts.Position)alAlririoPos[0]).JobTitle;
                                    // For Android, Android2_1 and Google only JobTitle and
                                    // CompanyName are written; continue skips the six-field write
                                    // below, so office, department, organization and profession
                                    // stay as they were.
                                    ocontact.CompanyName = ((Microsoft.Communications.Contacts.Position)alAlririoPos[0]).Company;
                                    continue;
                                }
                                else
                                {
                                    // For other sources the first position is copied into the
                                    // builder and written out by the assignments after this block.
                                    pos.JobTitle = ((Microsoft.Communications.Contacts.Position)alAlririoPos[0]).JobTitle;
                                    pos.Company = ((Microsoft.Communications.Contacts.Position)alAlririoPos[0]).Company;
                                    pos.Department = ((Microsoft.Communications.Contacts.Position)alAlririoPos[0]).Department;
                                    pos.Office = ((Microsoft.Communications.Contacts.Position)alAlririoPos[0]).Office;
                                    pos.Organization = ((Microsoft.Communications.Contacts.Position)alAlririoPos[0]).Organization;
                                    pos.Profession = ((Microsoft.Communications.Contacts.Position)alAlririoPos[0]).Profession;
                                    // Role is copied into the builder, but no Outlook field is
                                    // assigned from it.
                                    pos.Role = ((Microsoft.Communications.Contacts.Position)alAlririoPos[0]).Role;
                                }
                            }
                            else
                            {
                                
                                // clean contact
                                if (acontact.FromApp == ContactRecord.FromApplication.Android || acontact.FromApp == ContactRecord.FromApplication.Android2_1 || acontact.FromApp == ContactRecord.FromApplication.Google)
                                {
                                    // With no position, the Android-family and Google sources
                                    // clear only job title and company name.
                                    ocontact.JobTitle = string.Empty;
                                    ocontact.CompanyName = string.Empty;
                                    continue;
                                }
                            }


                            // Also reached when a non-Android-family record has no position; pos
                            // is then a fresh builder, so all six job fields are written from its
                            // unassigned values.
                            ocontact.JobTitle = pos.JobTitle;
                            ocontact.CompanyName = pos.Company;
                            ocontact.OfficeLocation = pos.Office;
                            ocontact.Department = pos.Department;
                            ocontact.OrganizationalIDNumber = pos.Organization;
                            ocontact.Profession = pos.Profession;

                            break;
                            #endregion

                        case ContactRecord.Capability.Gender:
                            #region "Convert Gender"
                            // Female and male map directly; Unknown and any other value become
                            // olUnspecified.
                            switch (acontact.Gender)
                            {
                                case Microsoft.Communications.Contacts.Gender.Female:
                                    ocontact.Gender = Microsoft.Office.Interop.Outlook.OlGender.olFemale;
                                    break;
                                case Microsoft.Communications.Contacts.Gender.Male:
                                    ocontact.Gender = Microsoft.Office.Interop.Outlook.OlGender.olMale;
                                    break;
                                case Microsoft.Communications.Contacts.Gender.Unknown:
                                default:
                                    ocontact.Gender = Microsoft.Office.Interop.Outlook.OlGender.olUnspecified;
                                    break;
                            }

                            break;
                            #endregion

                        case ContactRecord.Capability.Url:
                            #region "Convert Url"
                            // A null Urls collection skips the URL case and leaves both Outlook
                            // home pages unchanged.
                            if (acontact.Urls == null)
                            {
                                Console.WriteLine("{0}, no Urls", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                continue;
                            }

                            // Only the Personal and Business labels are read, whatever labels
                            // Capabilities lists for URLs, and element 0 under each becomes the
                            // home page.
                            LabelProperty rLabel = new LabelProperty(new String[] { "Personal" });
                            ArrayList alUrl;

                            // A missing label or an empty list clears the Outlook home page and
                            // logs the label.
                            if (acontact.Urls.ContainsKey(rLabel) && acontact.Urls.TryGetValue(rLabel, out alUrl) && alUrl.Count > 0)
                            {
                                ocontact.PersonalHomePage = (string)alUrl[0];
                            }
                            else
                            {
                                ocontact.PersonalHomePage = "";
                                Console.WriteLine("<Urls> failed to get url with label:{0}", rLabel.ToString());
                            }


                            rLabel = new LabelProperty(new String[] { "Business" });

                            if (acontact.Urls.ContainsKey(rLabel) && acontact.Urls.TryGetValue(rLabel, out alUrl) && alUrl.Count > 0)
                            {
                                ocontact.BusinessHomePage = (string)alUrl[0];
                            }
                            else
                            {
                                ocontact.BusinessHomePage = "";
                                Console.WriteLine("<Urls> failed to get url with label:{0}", rLabel.ToString());
                            }
                            break;
                            #endregion

                        case ContactRecord.Capability.Mailer:
                            #region "Convert Mailer - not support"
                            // Mailer has no Outlook field in this mapping, so the case does
                            // nothing.
                            break;
                            #endregion

                        default:
                            // Capability keys with no case here are reported and skipped without
                            // changing the item.
                            Console.WriteLine("{0}, invalid key:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, element.Key);
                            break;
                    }
                }

                // Spouse is written only for Google and Outlook records, regardless of whether
                // Capabilities lists it; a null or empty spouse clears the Outlook field.
                if (acontact.FromApp == ContactRecord.FromApplication.Google || acontact.FromApp == ContactRecord.FromApplication.Outlook) {

                    if (acontact.Spouse == null || acontact.Spouse.Equals("")) {
                        ocontact.Spouse = "";
                    } else {
                        ocontact.Spouse = acontact.Spouse;
                    }
                }
                // Reaching the end returns true even if some capabilities were skipped or only
                // logged.
                return true;
        }

        #endregion

        #region "compare function"
        /// <summary>
        /// For optimize contact sync.
        /// </summary>
        public static bool IsDirty(ContactRecord original, ContactRecord updated)
        {
            /**
             *  1. if updated dirty, update from android end to window domail and outlook
             *  2. if original, means window domain and outlook are same, doesn't need update(modify) for android.
             *  
             * There has two sync action. 
             * 1. Pull: window domain and outlook are the same, so compare win2a(win domain) and contact2(android)
             * 2. Push: original is from outlook, so compare win2(win domain) and contact1(outlook)
             */

            if (original == null || updated == null)
            {
                // Null records are rejected before any capability is compared.
                throw new ArgumentNullException("Input original or updated is null.");
            }

            if (original.Capabilities == null || updated.Capabilities == null)
            {
                // Both Capabilities maps must exist, although only updated's map is iterated
                // below.
                throw new ArgumentException("The Capabilities of original or updated is null.");
            }

            // Only capabilities listed in updated.Capabilities are compared against original; the
            // first difference returns true, and false comes only after every listed capability
            // and the final spouse check pass. A capability listed only in original is never
            // visited.
            foreach (KeyValuePair<ContactRecord.Capability, ArrayList> element in updated.Capabilities)
            {
                switch (element.Key)
                {
                    case ContactRecord.Capability.EmailAddress:

                        // Special Case
                        if (original.EmailAddresses != null && updated.EmailAddresses != null)
                        {
                            // A collection moving between empty and non-empty is a change before
                            // any label is checked; for example 0 original email labels against 1
                            // updated label returns true here. When both are empty, the label loop
                            // below still runs.
                            if ((original.EmailAddresses.Count == 0 && updated.EmailAddresses.Count > 0) ||
                                (original.EmailAddresses.Count > 0 && updated.EmailAddresses.Count == 0))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact",TelriRen.Level.Info, "Not equal => original.EmailAddresses.Count: " + original.EmailAddresses.Count + ", updated.EmailAddresses.Count: " + updated.EmailAddresses.Count);
                                return true;
                            }
                        }
                                                

                        // Outlook has a different matching rule: preferred outlook contact email null, and android has email value
                        int prefOutlookCount = 1;
                        int busOutlookCount = 1;
                        int perOutlookCount = 1;

                        // The count passed to ContactRecord.EMailEqual depends on updated.FromApp:
                        // AlririoPIM passes 0 for Preferred and 1 for the others, Outlook passes 1
                        // for all three, and any other source keeps the initial 1.
                        switch (updated.FromApp)
                        {
                            case ContactRecord.FromApplication.AlririoPIM:
                                // original     : webos email 1"android_personal" email 2"outlook_work"
                                // updated      : android email 1"android_personal" email 2"outlook_work"
                                // outlook      : outlook email 1"android_personal" email 2"outlook_work" email"empty-preferred"                                
                                perOutlookCount = 1;
                                busOutlookCount = 1;
                                prefOutlookCount = 0;
                                break;
                            case ContactRecord.FromApplication.Outlook:
                                // original     : {outlook, android} email 1"android_personal" email 2"outlook_work"
                                // updated      : outlook email 1"android_personal" email 2"outlook_work" email"empty-preferred"
                                // outlook      : outlook email 1"android_personal" email 2"outlook_work" email"empty-preferred"
                                perOutlookCount = 1;
                                busOutlookCount = 1;
                                prefOutlookCount = 1;
                                break;
                        }
                        
                        // Each flag ensures a label group is compared at most once, even when
                        // several labels contain the same word.
                        bool eCheckPerDone = false;
                        bool eCheckBusDone = false;
                        bool eCheckPrefDone = false;

                        foreach (LabelProperty innerLabel in element.Value)
                        {
                            if (eCheckPerDone && eCheckBusDone && eCheckPrefDone)
                            {
                                break;
                            }

                            // Personal is tested before Business and Preferred with Contains,
                            // matching the order the reverse conversion uses to route email
                            // labels.
                            if (innerLabel.Contains(new LabelProperty(new string[] {"Personal"})))
                            {
                                if(!eCheckPerDone)
                                {
                                    if (!ContactRecord.EMailEqual(original.EmailAddresses, updated.EmailAddresses, innerLabel, perOutlookCount))
                                    {                                        
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.EmailAddresses[Personal] != updated.EmailAddresses[Personal]");
                                        return true;
                                    }
                                    // The flag is set only after an equal comparison; a difference
                                    // has already returned true.
                                    eCheckPerDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Contains(new LabelProperty(new string[] { "Business" })))
                            {
                                if(!eCheckBusDone)
                                {
                                    if (!ContactRecord.EMailEqual(original.EmailAddresses, updated.EmailAddresses, innerLabel, busOutlookCount))
                                    {                                        
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.EmailAddresses[Business] != updated.EmailAddresses[Business]");
                                        return true;
                                    }
                                    eCheckBusDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Contains(new LabelProperty(new string[] { "Preferred" })))
                            {
                                if (!eCheckPrefDone)
                                {
                                    if (!ContactRecord.EMailEqual(original.EmailAddresses, updated.EmailAddresses, innerLabel, prefOutlookCount))
                                    {                                        
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.EmailAddresses[Preferred] != updated.EmailAddresses[Preferred]");
                                        return true;
                                    }
                                    eCheckPrefDone = true;
                                }                                
                                continue;
                            }
                            else
                            {
                                // Unknown email labels are logged and ignored; they never make the
                                // record dirty.
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , System.Reflection.MethodBase.GetCurrentMethod().Name + ", <EmailAddress> invalid label property: " + innerLabel.ToString());
                            }
                        }

                        break;
                    case ContactRecord.Capability.Name:
                        // FormattedName is compared for every source, the other six parts only
                        // when updated is neither Android nor Google. EqualsStringValue treats "
                        // Ann " and "ann" as equal and null as equal to empty.
                        Microsoft.Communications.Contacts.Name name = updated.DefaultName;

                        // The formatted name is checked first, so a difference there returns
                        // before any part is examined.
                        if (!EqualsStringValue(original.DefaultName.FormattedName, name.FormattedName))
                        {
                            TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.DefaultName.FormattedName: " + original.DefaultName.FormattedName + ", updated.DefaultName.FormattedName: " + updated.DefaultName.FormattedName);
                            return true;
                        }

                        // Android2_1 is not excluded here, so its names are compared part by part
                        // like Outlook and AlririoPIM names.
                        if (updated.FromApp != ContactRecord.FromApplication.Android && updated.FromApp != ContactRecord.FromApplication.Google) 
                        {

                            if (!EqualsStringValue(original.DefaultName.FamilyName, name.FamilyName))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.DefaultName.FamilyName: " + original.DefaultName.FamilyName + ", updated.DefaultName.FamilyName: " + updated.DefaultName.FamilyName);
                                return true;
                            }

                            if (!EqualsStringValue(original.DefaultName.MiddleName, name.MiddleName))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.DefaultName.MiddleName: " + original.DefaultName.MiddleName + ", updated.DefaultName.MiddleName: " + updated.DefaultName.MiddleName);
                                return true;
                            }

                            if (!EqualsStringValue(original.DefaultName.GivenName, name.GivenName))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.DefaultName.GivenName: " + original.DefaultName.GivenName + ", updated.DefaultName.GivenName: " + updated.DefaultName.GivenName);
                                return true;
                            }

                            if (!EqualsStringValue(original.DefaultName.Nickname, name.Nickname))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.DefaultName.Nickname: " + original.DefaultName.Nickname + ", updated.DefaultName.Nickname: " + updated.DefaultName.Nickname);
                                return true;
                            }

                            if (!EqualsStringValue(original.DefaultName.Prefix, name.Prefix))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.DefaultName.Prefix: " + original.DefaultName.Prefix + ", updated.DefaultName.Prefix: " + updated.DefaultName.Prefix);
                                return true;
                            }

                            // Suffix is compared only when the original did not come from
                            // AlririoPIM, since the comment below says that source returns no
                            // suffix and every such contact would otherwise look changed.
                            if (ContactRecord.FromApplication.AlririoPIM != original.FromApp)
                            {
                                // window domain don't support and return null data
                                if (!EqualsStringValue(original.DefaultName.Suffix, name.Suffix))
                                {
                                    TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.DefaultName.Suffix: " + original.DefaultName.Suffix + ", updated.DefaultName.Suffix: " + updated.DefaultName.Suffix);
                                    return true;
                                }
                            }
                        }

                        break;
                    case ContactRecord.Capability.PhysicalAddress:

                        // Special Case
                        if (original.Addresses != null && updated.Addresses != null)
                        {
                            // As with email, a change between empty and non-empty address
                            // collections is reported before label comparison.
                            if ((original.Addresses.Count == 0 && updated.Addresses.Count > 0) ||
                                (original.Addresses.Count > 0 && updated.Addresses.Count == 0))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.Addresses.Count: " + original.Addresses.Count + ", updated.Addresses.Count: " + updated.Addresses.Count);
                                return true;
                            }
                        }
                        
                        // Outlook : default label match value is
                        //
                        //  email    : preferred to preferred.
                        //  address  : personal to personal, business to business
                        //  notes    : no matter
                        //  ym       : personal to personal
                        //  photo    : not decided yet.
                        //  Ringtone : not support

                        int homeAddressOutlookCount = 1;
                        int workAddressOutlookCount = 1;
                        int otherAddressOutlookCount = 1;

                        // The count passed to PhysicalAddressEqual depends on updated.FromApp:
                        // AlririoPIM passes 0 for the Postal address and 1 for home and work,
                        // Outlook passes 1 for all, and other sources keep the initial 1.
                        switch (updated.FromApp)
                        {
                            case ContactRecord.FromApplication.AlririoPIM:
                                homeAddressOutlookCount = 1;
                                workAddressOutlookCount = 1;
                                // For AlririoPIM the Postal address is compared with 0, matching
                                // the 0 used for the Preferred e-mail.
                                otherAddressOutlookCount = 0;
                                break;
                            case ContactRecord.FromApplication.Outlook:
                                homeAddressOutlookCount = 1;
                                workAddressOutlookCount = 1;
                                otherAddressOutlookCount = 1;
                                break;
                        }

                        // Each address group is compared at most once, using the first label that
                        // contains its word.
                        bool hCheckHomeAddrDone = false;
                        bool hCheckWorkAddrDone = false;
                        bool hCheckOtherAddrDone = false;

                        foreach (LabelProperty innerLabel in element.Value)
                        {
                            if (hCheckHomeAddrDone && hCheckWorkAddrDone && hCheckOtherAddrDone)
                            {
                                break;
                            }

                            // Personal, Business and Postal are tested in the same order and with
                            // the same Contains matching used by the reverse conversion.
                            if (innerLabel.Contains(new LabelProperty(new string[] { "Personal" })))
                            {
                                if(!hCheckHomeAddrDone)
                                {
                                    if (!ContactRecord.PhysicalAddressEqual(original.Addresses, updated.Addresses, innerLabel, homeAddressOutlookCount))
                                    {                                        
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.Addresses[Personal] != updated.Addresses[Personal]");
                                        return true;
                                    }
                                    hCheckHomeAddrDone = true;
                                }                                
                                continue;
                            }
                            else if (innerLabel.Contains(new LabelProperty(new string[] { "Business" })))
                            {
                                if(!hCheckWorkAddrDone)
                                {
                                    if (!ContactRecord.PhysicalAddressEqual(original.Addresses, updated.Addresses, innerLabel, workAddressOutlookCount))
                                    {                                        
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.Addresses[Business] != updated.Addresses[Business]");
                                        return true;
                                    }
                                    hCheckWorkAddrDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Contains(new LabelProperty(new string[] { "Postal" })))
                            {
                                if(!hCheckOtherAddrDone)
                                {
                                    if (!ContactRecord.PhysicalAddressEqual(original.Addresses, updated.Addresses, innerLabel, otherAddressOutlookCount))
                                    {                                        
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.Addresses[Other] != updated.Addresses[Other]");
                                        return true;
                                    }
                                    hCheckOtherAddrDone = true;
                                }
                                continue;
                            }
                            else
                            {
                                // Unknown address labels are logged and never make the record
                                // dirty.
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , System.Reflection.MethodBase.GetCurrentMethod().Name + ", <PhysicalAddress> invalid label property: " + innerLabel.ToString());                                
                            }

                        }
                        break;
                    case ContactRecord.Capability.IMAddress:
                        
                        // Special Case
                        if (original.IMAddresses != null && updated.IMAddresses != null)
                        {
                            // Empty versus non-empty IM collections count as a change before any
                            // address is compared.
                            if ((original.IMAddresses.Count == 0 && updated.IMAddresses.Count > 0) ||
                                (original.IMAddresses.Count > 0 && updated.IMAddresses.Count == 0))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.IMAddresses.Count: " + original.IMAddresses.Count + ", updated.IMAddresses.Count: " + updated.IMAddresses.Count);
                                return true;
                            }
                        }

                        // The count passed to IMAddressEqual is 0 for AlririoPIM, 1 for Outlook
                        // and the initial 1 for every other source.
                        int imAddressOutlookCount = 1;
                        switch (updated.FromApp)
                        {
                            case ContactRecord.FromApplication.AlririoPIM:
                                imAddressOutlookCount = 0;
                                break;
                            case ContactRecord.FromApplication.Outlook:
                                imAddressOutlookCount = 1;
                                break;
                        }

                        // IM addresses are compared by the X-MSN protocol through IMAddressEqual,
                        // not by walking the label list.
                        if (!ContactRecord.IMAddressEqual(original.IMAddresses, updated.IMAddresses, "X-MSN", imAddressOutlookCount))
                        {                            
                            TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.IMAddresses[X-MSN] != updated.IMAddresses[X-MSN]");
                            return true;
                        }

                        break;
                    case ContactRecord.Capability.Date:


                        // Dates are not compared at all when updated comes from Android or
                        // Android2_1.
                        if (updated.FromApp != ContactRecord.FromApplication.Android && updated.FromApp != ContactRecord.FromApplication.Android2_1)
                        {
                            if (original.Dates != null && updated.Dates != null)
                            {
                                // A change between empty and non-empty date collections is
                                // reported as dirty.
                                if ((original.Dates.Count == 0 && updated.Dates.Count > 0) ||
                                    (original.Dates.Count > 0 && updated.Dates.Count == 0))
                                {
                                    TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers.Count: " + original.PhoneNumbers.Count + ", updated.PhoneNumbers.Count: " + updated.PhoneNumbers.Count);
                                    return true;
                                }

                                // When both sides have no dates, continue moves to the next
                                // capability without comparing labels.
                                if (original.Dates.Count == 0 && updated.Dates.Count == 0)
                                {
                                    continue;
                                }
                            }

                            // window doesn't support null
                            LabelProperty rlabelDate;
                            // Each of the two fixed date labels is compared only when both sides
                            // hold it.
                            rlabelDate = new LabelProperty(new string[] { "wab:Birthday" });
                            // A date present on only one side is not a change here; only a date
                            // both sides hold with different values returns true, without a log
                            // entry.
                            if (original.Dates.ContainsKey(rlabelDate) && updated.Dates.ContainsKey(rlabelDate))
                            {
                                // window domain doesn't support null, so if the value is different =>return true
                                if (original.Dates[rlabelDate] != updated.Dates[rlabelDate])
                                {
                                    return true;
                                }
                            }

                            rlabelDate = new LabelProperty(new string[] { "wab:Anniversary" });
                            if (original.Dates.ContainsKey(rlabelDate) && updated.Dates.ContainsKey(rlabelDate))
                            {
                                // window domain doesn't support null, so if the value is different =>return true
                                if (original.Dates[rlabelDate] != updated.Dates[rlabelDate])
                                {
                                    return true;
                                }
                            }
                        }
                        break;
                    case ContactRecord.Capability.PhoneNumber:

                        // Special Case
                        if (original.PhoneNumbers != null && updated.PhoneNumbers != null)
                        {
                            // Empty versus non-empty phone collections count as a change before
                            // any label is compared.
                            if ((original.PhoneNumbers.Count == 0 && updated.PhoneNumbers.Count > 0) ||
                                (original.PhoneNumbers.Count > 0 && updated.PhoneNumbers.Count == 0))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers.Count: " + original.PhoneNumbers.Count + ", updated.PhoneNumbers.Count: " + updated.PhoneNumbers.Count);
                                return true;
                            }
                        }

                        // Outlook : see outlook2003 online help, MailingAddress
                        //
                        // Home : Person + “Voice” == first of {HomePhone, HomePhone2} then second of {HomePhone,HomePhone2}
                        // HomeFax : Person + “Fax” == HomeFaxNumber
                        // Mobile : “Cellular” == MobileTelephoneNumber
                        // Work : Business + “Voice” == thier order {BusinessPhone, BusinessPhone2}
                        // CompanyPhone : Company == CompanyMainTelephoneNumber
                        // WorkFax : Business + Fax == BusinessFaxNumber
                        // Pager : “Pager” == PagerNumber
                        // Car : “Car” == CarTelephoneNumber
                        // Primary : undefined == Primary TelephoneNumber
                        // Tty : “TTY” == TTYTDDTelephoneNumber
                        // Fax : “Fax” == OtherFaxNumber
                        // Voice : “Voice” == OtherTelephoneNumber
                        // assistant : “ASSISTANT” == AssistantTelephoneNumber
                        // callback : “CALLBACK” == CallbackTelephoneNumber
                        // radio : “RADIO” == RadioTelephoneNumber
                        // telex : “TELEX” == TelexNumber
                        // isdn  : “ISDN” == ISDNNumber

                        // case matching rule : VERY IMPORTANT...Else the PIM contact is always dirty.
                        // 
                        int phoneHomeOutlookCount = 2;
                        int phoneHomeFaxOutlookCount = 1;
                        int phoneMobileOutlookCount = 1;
                        int phoneWorkOutlookCount = 3;
                        int phoneCompanyOutlookCount = 1;
                        int phoneWorkFaxOutlookCount = 1;
                        int phonePagerOutlookCount = 1;
                        int phoneCarOutlookCount = 1;
                        int phoneOtherOutlookCount = 1;
                        int phoneTtyOutlookCount = 1;
                        int phoneFaxOutlookCount = 1;
                        int phonePrefOutlookCount = 1;
                        int phoneAssistantOutlookCount = 1;
                        int phoneCallbackOutlookCount = 1;
                        int phoneRadioOutlookCount = 1;
                        int phoneTelexOutlookCount = 1;
                        int phoneIsdnOutlookCount = 1;

                        // The per-label count passed to PhoneNumberEqual is chosen by
                        // updated.FromApp; sources not listed in this switch, such as Android2_1,
                        // keep the initial values of 2 for home, 3 for work and 1 for every other
                        // label.
                        switch (updated.FromApp)
                        {
                            case ContactRecord.FromApplication.AlririoPIM:
                                // original     : webos home "1, android person"
                                //              : webos homeFax "2, android homeFax"
                                //              : webos mobile "3, android mobile"
                                //              : webos work "4, android work"
                                //              : webos workFax "5, android workFax"
                                //              : webos pager "6, android pager"
                                //              : webos car "7, android car"
                                //              : webos car "8, android general phone"                                //                                
                                // updated      : android home "1, android person"
                                //              : android homeFax "2, android homeFax"
                                //              : android mobile "3, android mobile"
                                //              : android work "4, android work"
                                //              : android workFax "5, android workFax"
                                //              : android pager "6, android pager"
                                //              : android car "7, android car"
                                //              : android pref "8, android general phone"
                                    
                                // outlook      : outlook home.No2 = "1, android person"
                                //              : outlook homeFax = "2, android homeFax"
                                //              : outlook mobile = "3, android mobile"
                                //              : outlook Business.No2 = "4, android work"
                                //              : outlook Compamny = "5, android workFax"
                                //              : outlook workFax = "6, android pager"
                                //              : outlook Pager = "7, android car"
                                //              : outlook Car = "8, android general phone"
                                //              : outlook primary = "empty"
                                //              : outlook tty = "empty"
                                //              : outlook fax = "empty"
                                //              : outlook voice = "empty"
                                //              : outlook assistance = "empty"
                                //              : outlook callback = "empty"
                                //              : outlook radio = "empty"
                                //              : outlook telex = "empty"
                                //              : outlook isdn = "empty”
                                //              
                                
                                phoneHomeOutlookCount = 1;
                                // For AlririoPIM, home, mobile, work and work fax pass 1 and every
                                // other phone label passes 0.
                                phoneHomeFaxOutlookCount = 0;
                                phoneMobileOutlookCount = 1;
                                phoneWorkOutlookCount = 1;
                                phoneCompanyOutlookCount = 0;
                                phoneWorkFaxOutlookCount = 1;
                                phonePagerOutlookCount = 0;
                                phoneCarOutlookCount = 0;
                                phoneOtherOutlookCount = 0;
                                phoneTtyOutlookCount = 0;
                                phoneFaxOutlookCount = 0;
                                phonePrefOutlookCount = 0;
                                phoneAssistantOutlookCount = 0;
                                phoneCallbackOutlookCount = 0;
                                phoneRadioOutlookCount = 0;
                                phoneTelexOutlookCount = 0;
                                phoneIsdnOutlookCount = 0;
                                break;
                            case ContactRecord.FromApplication.Outlook:
                                // original         :{outlook, webos} home.No2 "1, android person"
                                //                  :{outlook, webos} homeFax "2, android homeFax"
                                //                  :{outlook, webos} mobile "3, android mobile"
                                //                  :{outlook, webos} Business.No2 "4, android work"
                                //                  :{outlook, webos} Compamny "5, android workFax"
                                //                  :{outlook, webos} workFax "6, android pager"
                                //                  :{outlook, webos} Pager "7, android car"
                                //                  :{outlook, webos} Car "8, android general phone"
                                // updated          : outlook home.No2 = "1, android person"
                                //                  : outlook homeFax = "2, android homeFax"
                                //                  : outlook mobile = "3, android mobile"
                                //                  : outlook Business.No2 = "4, android work"
                                //                  : outlook Compamny = "5, android workFax"
                                //                  : outlook workFax = "6, android pager"
                                //                  : outlook Pager = "7, android car"
                                //                  : outlook Car = "8, android general phone"
                                //                  : outlook primary = "empty"
                                //                  : outlook tty = "empty"
                                //                  : outlook fax = "empty"
                                //                  : outlook voice = "empty"
                                //                  : outlook assistant = "empty"
                                //                  : outlook callback = "empty"
                                //                  : outlook radio = "empty"
                                //                  : outlook telex = "empty"
                                //                  : outlook isdn = "empty”                                         ;

                                phoneHomeOutlookCount = 2;
                                // The Outlook table repeats the initial values: 2 for home, 3 for
                                // work and 1 for the rest.
                                phoneHomeFaxOutlookCount = 1;
                                phoneMobileOutlookCount = 1;
                                phoneWorkOutlookCount = 3;
                                phoneCompanyOutlookCount = 1;
                                phoneWorkFaxOutlookCount = 1;
                                phonePagerOutlookCount = 1;
                                phoneCarOutlookCount = 1;
                                phoneOtherOutlookCount = 1;
                                phoneTtyOutlookCount = 1;
                                phoneFaxOutlookCount = 1;
                                phonePrefOutlookCount = 1;
                                phoneAssistantOutlookCount = 1;
                                phoneCallbackOutlookCount = 1;
                                phoneRadioOutlookCount = 1;
                                phoneTelexOutlookCount = 1;
                                phoneIsdnOutlookCount = 1;
                                break;
                            // Google and Android share one table: -1 for home, home fax, mobile,
                            // work, work fax, pager and other, and 0 for the remaining labels.
                            case ContactRecord.FromApplication.Google:
                                phoneHomeOutlookCount =  -1;
                                phoneHomeFaxOutlookCount = -1;
                                phoneMobileOutlookCount = -1;
                                phoneWorkOutlookCount = -1;
                                phoneCompanyOutlookCount = 0;
                                phoneWorkFaxOutlookCount = -1;
                                phonePagerOutlookCount = -1;
                                phoneCarOutlookCount = 0;
                                phoneOtherOutlookCount = -1;
                                phoneTtyOutlookCount = 0;
                                phoneFaxOutlookCount = 0;
                                phonePrefOutlookCount = 0;
                                phoneAssistantOutlookCount = 0;
                                phoneCallbackOutlookCount = 0;
                                phoneRadioOutlookCount = 0;
                                phoneTelexOutlookCount = 0;
                                phoneIsdnOutlookCount = 0;
                                break;
                            case ContactRecord.FromApplication.Android:
                                phoneHomeOutlookCount = -1;
                                phoneHomeFaxOutlookCount = -1;
                                phoneMobileOutlookCount = -1;
                                phoneWorkOutlookCount = -1;
                                phoneCompanyOutlookCount = 0;
                                phoneWorkFaxOutlookCount = -1;
                                phonePagerOutlookCount = -1;
                                phoneCarOutlookCount = 0;
                                phoneOtherOutlookCount = -1;
                                phoneTtyOutlookCount = 0;
                                phoneFaxOutlookCount = 0;
                                phonePrefOutlookCount = 0;
                                phoneAssistantOutlookCount = 0;
                                phoneCallbackOutlookCount = 0;
                                phoneRadioOutlookCount = 0;
                                phoneTelexOutlookCount = 0;
                                phoneIsdnOutlookCount = 0;
                                break;
                        }

                        // Each phone label group is compared at most once, so a repeated label is
                        // skipped after its first comparison.
                        bool pCheckHomeDone = false;
                        bool pCheckHomeFaxDone = false;
                        bool pCheckMobileDone = false;
                        bool pCheckWorkDone = false;
                        bool pCheckWorkFaxDone = false;
                        bool pCheckPagerDone = false;
                        bool pCheckCarDone = false;
                        bool pCheckPrefDone = false;
                        bool pCheckTtyDone = false;
                        bool pCheckFaxDone = false;
                        bool pCheckOtherDone = false;
                        bool pCheckCompanyDone = false;
                        bool pCheckAssistantDone = false;
                        bool pCheckCallbackDone = false;
                        bool pCheckRadioDone = false;
                        bool pCheckTelexDone = false;
                        bool pCheckIsdnDone = false;

                        foreach (LabelProperty innerLabel in element.Value)
                        {
                            // Once all seventeen groups are compared, the remaining labels are not
                            // examined or logged.
                            if (pCheckHomeDone && pCheckWorkDone && pCheckHomeFaxDone && pCheckWorkFaxDone
                                && pCheckMobileDone && pCheckPagerDone && pCheckOtherDone && pCheckCarDone
                                && pCheckPrefDone && pCheckFaxDone && pCheckTtyDone && pCheckCompanyDone
                                && pCheckAssistantDone && pCheckCallbackDone && pCheckRadioDone
                                && pCheckTelexDone && pCheckIsdnDone)
                            {
                                break;
                            }

                            // Phone labels are matched with Equals, so each branch needs the exact
                            // label set used when numbers were stored.
                            if (innerLabel.Equals(new LabelProperty(new string[] { "Personal", "Voice" })))
                            {
                                if (!pCheckHomeDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneHomeOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[Home] != updated.PhoneNumbers[Home]");                                    
                                        return true;
                                    }
                                    pCheckHomeDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "Personal", "Fax" })))
                            {
                                if (!pCheckHomeFaxDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneHomeFaxOutlookCount))
                                    {                                    
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[HomeFax] != updated.PhoneNumbers[HomeFax]");
                                        return true;
                                    }
                                    pCheckHomeFaxDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "Personal", "Cellular" })) || innerLabel.Equals(new LabelProperty(new string[] { "Cellular" })))
                            {
                                // Mobile accepts either Personal+Cellular or a plain Cellular
                                // label and compares whichever label appeared first.
                                if (!pCheckMobileDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneMobileOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[Mobile] != updated.PhoneNumbers[Mobile]");
                                        return true;
                                    }
                                    pCheckMobileDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "Business", "Voice" })))
                            {
                                if (!pCheckWorkDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneWorkOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[Work] != updated.PhoneNumbers[Work]");
                                        return true;
                                    }
                                    pCheckWorkDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "COMPANY" })))
                            {
                                if (!pCheckCompanyDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneCompanyOutlookCount))
                                    {                                    
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.PhoneNumbers[Company] != updated.PhoneNumbers[Company]");
                                        return true;
                                    }
                                    pCheckCompanyDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "Business", "Fax" })))
                            {
                                if (!pCheckWorkFaxDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneWorkFaxOutlookCount))
                                    {                                    
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[WorkFax] != updated.PhoneNumbers[WorkFax]");
                                        return true;
                                    }
                                    pCheckWorkFaxDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "Pager" })))
                            {
                                if (!pCheckPagerDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phonePagerOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[Pager] != updated.PhoneNumbers[Pager]");
                                        return true;
                                    }
                                    pCheckPagerDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "Car" })))
                            {
                                if (!pCheckCarDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneCarOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.PhoneNumbers[Car] != updated.PhoneNumbers[Car]");
                                        return true;
                                    }
                                    pCheckCarDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "Preferred" })))
                            {
                                if (!pCheckPrefDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phonePrefOutlookCount))
                                    {                                    
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.PhoneNumbers[General] != updated.PhoneNumbers[General]");
                                        return true;
                                    }
                                    pCheckPrefDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "Voice" })))
                            {
                                // The plain Voice label is the Outlook other number;
                                // Personal+Voice and Business+Voice were already caught by earlier
                                // exact matches.
                                if (!pCheckOtherDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneOtherOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.PhoneNumbers[Other] != updated.PhoneNumbers[Other]");
                                        return true;
                                    }
                                    pCheckOtherDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "TTY" })))
                            {
                                if (!pCheckTtyDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneTtyOutlookCount))
                                    {                                    
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[Tty] != updated.PhoneNumbers[Tty]");
                                        return true;
                                    }
                                    pCheckTtyDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "Fax" })))
                            {
                                if (!pCheckFaxDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneFaxOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[OtherFax] != updated.PhoneNumbers[OtherFax]");
                                        return true;
                                    }
                                    pCheckFaxDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "ASSISTANT" })))
                            {
                                if (!pCheckAssistantDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneAssistantOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.PhoneNumbers[Assistant] != updated.PhoneNumbers[Assistant]");
                                        return true;
                                    }
                                    pCheckAssistantDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "CALLBACK" })))
                            {
                                if (!pCheckCallbackDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneCallbackOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.PhoneNumbers[Callback] != updated.PhoneNumbers[Callback]");
                                        return true;
                                    }
                                    pCheckCallbackDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "RADIO" })))
                            {
                                if (!pCheckRadioDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneRadioOutlookCount))
                                    {                                    
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[Radio] != updated.PhoneNumbers[Radio]");
                                        return true;
                                    }
                                    pCheckRadioDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "TELEX" })))
                            {
                                if (!pCheckTelexDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneTelexOutlookCount))
                                    {                                    
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.PhoneNumbers[Telex] != updated.PhoneNumbers[Telex]");
                                        return true;
                                    }
                                    pCheckTelexDone = true;
                                }
                                continue;
                            }
                            else if (innerLabel.Equals(new LabelProperty(new string[] { "ISDN" })))
                            {
                                if (!pCheckIsdnDone)
                                {
                                    if (!ContactRecord.PhoneNumberEqual(original.PhoneNumbers, updated.PhoneNumbers, innerLabel, phoneIsdnOutlookCount))
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => original.PhoneNumbers[Isdn] != updated.PhoneNumbers[Isdn]");
                                        return true;
                                    }
                                    pCheckIsdnDone = true;
                                }
                                continue;
                            }
                            else
                            {
                                // Unknown phone labels are logged and ignored, so they never make
                                // a record dirty on their own.
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, System.Reflection.MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> invalid label property: " + innerLabel.ToString());
                            }
                        }

                        break;
                    case ContactRecord.Capability.Photo:

                        // Special Case
                        if (original.Photos != null && updated.Photos != null)
                        {
                            // Empty versus non-empty photo collections count as a change.
                            if ((original.Photos.Count == 0 && updated.Photos.Count > 0) ||
                                (original.Photos.Count > 0 && updated.Photos.Count == 0))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original.Photos.Count: " + original.Photos.Count + ", updated.Photos.Count: " + updated.Photos.Count);
                                return true;
                            }
                        }

                        // Any UserTile label that updated's Photos holds makes the record dirty;
                        // the photo contents themselves are not compared.
                        foreach (LabelProperty innerLabel in element.Value)
                        {
                            if (innerLabel.Contains(new LabelProperty(new string[] { "UserTile" }))) 
                            {
                                // Only updated's Photos is checked for the key, so the result here
                                // does not depend on what original holds under the label.
                                if (updated.Photos.ContainsKey(innerLabel))                                
                                {                                                                        
                                    return true;
                                }
                            }
                            else
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , System.Reflection.MethodBase.GetCurrentMethod().Name + ", <Photo> invalid label property: " + innerLabel.ToString());                                
                            }
                        }

                        break;
                    case ContactRecord.Capability.Notes:
                        // Notes are fetched with a null label on both sides, matching how the
                        // conversions store them.
                        ArrayList alOriNotes, alUpdNotes;
                        original.GetNotesList(null, out alOriNotes);
                        updated.GetNotesList(null, out alUpdNotes);

                        string tempOriNotes, tempUpMotes;
                        // A null or empty notes list counts as an empty note, so a missing note
                        // equals an empty one.
                        if (alOriNotes != null && alOriNotes.Count > 0)
                        {
                            tempOriNotes = (string)alOriNotes[0];
                        }
                        else
                        {
                            tempOriNotes = string.Empty;
                        }

                        if (alUpdNotes != null && alUpdNotes.Count > 0)
                        {
                            tempUpMotes = (string)alUpdNotes[0];
                        }
                        else
                        {
                            tempUpMotes = string.Empty;
                        }

                        // Only the first note on each side is compared, trimmed and
                        // case-insensitively.
                        if (!EqualsStringValue(tempOriNotes, tempUpMotes))
                        {
                            return true;
                        }
                        break;
                    case ContactRecord.Capability.Mailer:
                        // Mailer is compared only for AlririoPIM sources; conversion from the mail
                        // client always sets it to "".
                        if (updated.FromApp == ContactRecord.FromApplication.AlririoPIM)
                        {
                            // Mailer is compared only for AlririoPIM sources; conversion from the
                            // Outlook item always sets it to the empty string.
                            if (!EqualsStringValue(original.Mailer, updated.Mailer))
                            {
                                return true;
                            }
                        }
                        break;
                    case ContactRecord.Capability.Position:


                        // Only the first position on each side is compared, fetched with a null
                        // label.
                        ArrayList alOriPos, alUpdPos;
                        original.GetPositionList(null, out alOriPos);
                        updated.GetPositionList(null, out alUpdPos);

                        Microsoft.Communications.Contacts.Position oriPos, updPos;
                        // A side with no position is compared as a new default Position, so its
                        // fields count as empty in EqualsStringValue when they are null or empty.
                        if (alOriPos != null && alOriPos.Count > 0)
                        {
                            oriPos = (Microsoft.Communications.Contacts.Position)alOriPos[0];
                        }
                        else
                        {
                            oriPos = new Microsoft.Communications.Contacts.Position();
                        }

                        if (alUpdPos != null && alUpdPos.Count > 0)
                        {
                            updPos = (Microsoft.Communications.Contacts.Position)alUpdPos[0];
                        }
                        else
                        {
                            updPos = new Microsoft.Communications.Contacts.Position();
                        }

                        /**
                         * Android doesn't support profession, department....
                         * so just compare jobtitle and company
                         */
                        if (updated.FromApp == ContactRecord.FromApplication.Google || updated.FromApp == ContactRecord.FromApplication.Android || updated.FromApp == ContactRecord.FromApplication.Android2_1)
                        {
                            // For Google, Android and Android2_1 only job title and company are
                            // compared.
                            if (!EqualsStringValue(oriPos.JobTitle, updPos.JobTitle))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => oriPos.JobTitle: " + oriPos.JobTitle + ", updPos.JobTitle: " + updPos.JobTitle);
                                return true;
                            }
                            if (!EqualsStringValue(oriPos.Company, updPos.Company))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => oriPos.Company: " + oriPos.Company + ", updPos.Company: " + updPos.Company);
                                return true;
                            }
                        }
                        else if (updated.FromApp == ContactRecord.FromApplication.Outlook || updated.FromApp == ContactRecord.FromApplication.AlririoPIM)
                        {
                            // For Outlook and AlririoPIM six fields are compared, Role excepted; a
                            // source in neither group compares no position fields.
                            if (!EqualsStringValue(oriPos.JobTitle, updPos.JobTitle))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => oriPos.JobTitle: " + oriPos.JobTitle + ", updPos.JobTitle: " + updPos.JobTitle);
                                return true;
                            }

                            if (!EqualsStringValue(oriPos.Company, updPos.Company))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => oriPos.Company: " + oriPos.Company + ", updPos.Company: " + updPos.Company);
                                return true;
                            }

                            if (!EqualsStringValue(oriPos.Office, updPos.Office))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => oriPos.Office: " + oriPos.Office + ", updPos.Office: " + updPos.Office);
                                return true;
                            }

                            if (!EqualsStringValue(oriPos.Department, updPos.Department))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info, "Not equal => oriPos.Department: " + oriPos.Department + ", updPos.Department: " + updPos.Department);
                                return true;
                            }

                            if (!EqualsStringValue(oriPos.Organization, updPos.Organization))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => oriPos.Organization: " + oriPos.Organization + ", updPos.Organization: " + updPos.Organization);
                                return true;
                            }

                            if (!EqualsStringValue(oriPos.Profession, updPos.Profession))
                            {
                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => oriPos.Profession: " + oriPos.Profession + ", updPos.Profession: " + updPos.Profession);
                                return true;
                            }
                        }


                        break;
                    case ContactRecord.Capability.Url:
                        // If either side lacks a Urls collection, URLs are skipped rather than
                        // treated as a change.
                        if (original.Urls == null || updated.Urls == null)
                        {
                            Console.WriteLine("{0}, no Urls", System.Reflection.MethodBase.GetCurrentMethod().Name);
                            continue;
                        }

                        // Two empty URL collections are equal, so the label loop is skipped.
                        if (original.Urls.Count == 0 && updated.Urls.Count == 0)
                        {
                            continue;
                        }

                        // A different number of URL labels is a change before any value is
                        // compared.
                        if (original.Urls.Count != updated.Urls.Count)
                        {
                            TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original's url's lable count is " + original.Urls.Count + ", updated's url's label count is " + updated.Urls.Count);
                            return true;
                        }

                        // Both lists are reset for every label so values from the previous label
                        // cannot be compared by mistake.
                        ArrayList alOriUrl = null;
                        ArrayList alUpdUrl = null;
                        foreach (LabelProperty innerLabel in element.Value)
                        {
                            alOriUrl = null;
                            alUpdUrl = null;

                            if (original.Urls.ContainsKey(innerLabel)
                                && original.Urls.TryGetValue(innerLabel, out alOriUrl))
                            {
                                if (updated.Urls.ContainsKey(innerLabel)
                                    && updated.Urls.TryGetValue(innerLabel, out alUpdUrl))
                                {                                    
                                    // Lists of different length under the same label are a change.
                                    if (alUpdUrl.Count != alOriUrl.Count)
                                    {
                                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original's url count is " + alOriUrl.Count + ", updated's url count is " + alUpdUrl.Count);
                                        return true;
                                    }
                                    else
                                    {
                                        for (int j = 0; j < alOriUrl.Count; j++)
                                        {
                                            // object.Equals compares element by element in order
                                            // and case-sensitively, unlike EqualsStringValue;
                                            // ["a","b"] against ["b","a"] returns true, and so
                                            // does "Home" against "home".
                                            if (!object.Equals(alOriUrl[j], alUpdUrl[j]))
                                            {
                                                TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original's url " + alOriUrl[j] + ", updated's url " + alUpdUrl[j]);
                                                return true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A label that original holds but updated lacks is a change.
                                    TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => original url has label: " + innerLabel + ", updated url does not");
                                    return true;
                                }
                            }
                            else
                            {
                                // A label only updated holds is also a change, so the check is
                                // symmetric for labels listed in updated.Capabilities.
                                if (updated.Urls.ContainsKey(innerLabel)
                                    && updated.Urls.TryGetValue(innerLabel, out alUpdUrl))
                                {
                                    TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "Not equal => updated url has label: " + innerLabel + ", original url does not");
                                    return true;
                                }
                            }
                        }
                        break;
                    default:
                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , System.Reflection.MethodBase.GetCurrentMethod().Name + ", invalid key: " + element.Key.ToString());                        
                        break;
                }
            }

            // Spouse is compared only for Outlook and Google sources, matching the sources for
            // which the reverse conversion writes it.
            if (updated.FromApp == ContactRecord.FromApplication.Outlook || updated.FromApp == ContactRecord.FromApplication.Google)
            {
                if (!EqualsStringValue(original.Spouse, updated.Spouse)) {
                    return true;
                }
            }

            // False means every listed capability and the spouse check found no difference.
            return false;
        }


        /// <summary>
        /// Update OutlookContact to WinPIM or UpdateWinPIM to OutlookContact.
        /// Although this contact doesn't dirty, but we must overwrite ^_^ .
        /// Request: SRS_ALRIRIO_PI_5_0_0_0009 & SRS_ALRIRIO_PI_5_0_0_0010
        /// </summary>
        public static bool OverwriteContactFirstPhoto(ref ContactRecord aContact, ContactRecord bContact)
        {
            // When both records have photos and both hold a UserTile entry, aContact's photos are
            // replaced by bContact's UserTile photo, copied as binary or loaded from its file
            // path. Returns false only when both have photos but either lacks UserTile, and true
            // when either record has no photos at all, leaving them untouched.
            if (aContact.Photos.Count > 0 && bContact.Photos.Count > 0) // has photo
            {

                // Only the UserTile label is considered, the same label used for photos by both
                // conversions.
                LabelProperty rLabelPhoto = new LabelProperty(new string[] { "UserTile" });
                Microsoft.Communications.Contacts.Photo bContactOnePhoto;

                // window domain only support user tile type and upadte from appA to appB
                if (aContact.Photos.ContainsKey(rLabelPhoto)
                    && bContact.Photos.ContainsKey(rLabelPhoto)
                    && bContact.Photos.TryGetValue(rLabelPhoto, out bContactOnePhoto))
                {
                    // aContact's photos are cleared before the copy, so if the file load below
                    // fails aContact is left with no photos while the method still returns true.
                    aContact.Photos.Clear();

                    // Binary data is preferred and the Photo value is added as is; the Url is only
                    // used when no data is present.
                    if (bContactOnePhoto.Value != null && bContactOnePhoto.Value.Length > 0)
                    {
                        aContact.Photos.Add(rLabelPhoto, bContactOnePhoto);
                    }
                    else if (null != bContactOnePhoto.Url && !string.IsNullOrEmpty(bContactOnePhoto.Url.LocalPath))
                    {
                        // The file prefix is stripped in the same way ContactRecord2OutlookContact
                        // does before calling AddPicture.
                        string removeHeader = null;
                        string furl = "file:///";
                        if (bContactOnePhoto.Url.LocalPath.StartsWith(furl, StringComparison.OrdinalIgnoreCase))
                        {
                            string newPath = bContactOnePhoto.Url.LocalPath.Substring(furl.Length);
                            removeHeader = newPath;
                        }
                        else
                        {
                            furl = "file://";
                            if (bContactOnePhoto.Url.LocalPath.StartsWith(furl, StringComparison.OrdinalIgnoreCase))
                            {
                                string newPath = bContactOnePhoto.Url.LocalPath.Substring(furl.Length);
                                removeHeader = newPath;
                            }
                            else
                            {
                                removeHeader = bContactOnePhoto.Url.LocalPath;
                            }
                        }

                        // An empty path after stripping adds nothing, leaving aContact with no
                        // photos.
                        if (!string.IsNullOrEmpty(removeHeader))
                        {
                            // The file is loaded and re-encoded in its own RawFormat so aContact
                            // ends up with binary data rather than a path.
                            Microsoft.Communications.Contacts.PhotoBuilder photo = new Microsoft.Communications.Contacts.PhotoBuilder();
                            try
                            {
                                // save URL file as Binary file
                                Image img = Image.FromFile(removeHeader);
                                MemoryStream ms = new MemoryStream();
                                img.Save(ms, img.RawFormat);
                                photo.Value = ms;
                                // The builder is converted to a Photo with an explicit cast before
                                // being stored under UserTile.
                                aContact.Photos.Add(rLabelPhoto, (Microsoft.Communications.Contacts.Photo)photo);
                            }
                            catch (System.Exception e)
                            {
                                // A failed load only prints a message; aContact keeps the emptied
                                // photo collection.
                                Console.WriteLine("{0}, failed to save {1} to a photo binary:" + e.Message, System.Reflection.MethodBase.GetCurrentMethod().Name, removeHeader);
                            }
                        }
                    }
                    else
                    {
                        TelriRen.Log.WriteLog("ConvertOutlookContact", TelriRen.Level.Info , "TODO, " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", <Photo> invalid photo");
                    }

                    // True is returned whenever the UserTile branch ran, including when no photo
                    // ended up being added.
                    return true;
                }
                else
                {
                    // Both have photos but at least one lacks UserTile, so nothing is changed.
                    return false;
                }
            }

            // Either record has no photos; nothing is overwritten.
            return true;
        }
        #endregion

        #region "utility function"

        /// <summary>
        /// 比較兩電子郵件地址是否相同
        /// </summary>
        protected static bool EMailAlreadyExist(Microsoft.Office.Interop.Outlook.ContactItem ocontact, Microsoft.Communications.Contacts.EmailAddress address)
        {
            // Returns true when any of the three Outlook slots holds the same address, compared
            // with case-sensitive ==, and either the two types match or at least one type is
            // empty. For example slot 1 holding "A" with type "SMTP" against "A" with type "EX"
            // fails slot 1 but can still match slot 2.
            if (!string.IsNullOrEmpty(ocontact.Email1Address) && ocontact.Email1Address == address.Address)
            {
                // Types are compared only when both sides have one; an empty type on either side
                // accepts the address on its own.
                if (!string.IsNullOrEmpty(ocontact.Email1AddressType) && !string.IsNullOrEmpty(address.AddressType))
                {
                    if (ocontact.Email1AddressType == address.AddressType)
                    {
                        return true;
                    }

                }
                else
                {
                    return true;
                }
            }

            if (!string.IsNullOrEmpty(ocontact.Email2Address) && ocontact.Email2Address == address.Address)
            {
                if (!string.IsNullOrEmpty(ocontact.Email2AddressType) && !string.IsNullOrEmpty(address.AddressType))
                {
                    if (ocontact.Email2AddressType == address.AddressType)
                    {
                        return true;
                    }

                }
                else
                {
                    return true;
                }
            }


            if (!string.IsNullOrEmpty(ocontact.Email3Address) && ocontact.Email3Address == address.Address)
            {
                if (!string.IsNullOrEmpty(ocontact.Email3AddressType) && !string.IsNullOrEmpty(address.AddressType))
                {
                    if (ocontact.Email3AddressType == address.AddressType)
                    {
                        return true;
                    }

                }
                else
                {
                    return true;
                }

            }
            // No slot matched on address and type, so the address is treated as not present.
            return false;
        }

        /// <summary>
        /// Writes the email and its type into Outlook slot emailCount + 1 for counts 0, 1 and 2;
        /// any other count, negatives included, writes nothing and returns false.
        /// </summary>
        protected static bool SetEmailAddress(Microsoft.Office.Interop.Outlook.ContactItem ocontact, Microsoft.Communications.Contacts.EmailAddress email, int emailCount)
        {
            bool isSuccess = false;
            switch (emailCount)
            {
                case 0:
                    ocontact.Email1Address = email.Address;
                    ocontact.Email1AddressType = email.AddressType;
                    isSuccess = true;
                    break;
                case 1:
                    ocontact.Email2Address = email.Address;
                    ocontact.Email2AddressType = email.AddressType;
                    isSuccess = true;
                    break;
                case 2:
                    ocontact.Email3Address = email.Address;
                    ocontact.Email3AddressType = email.AddressType;
                    isSuccess = true;
                    break;
                // Outlook has only three email slots, so counts of 3 or more are reported and
                // dropped.
                default:
                    Console.WriteLine("<EmailAddress> count is bigger then 2");
                    break;
            }

            return isSuccess;
        }

        /// <summary>
        /// Accepts a date only when it lies strictly between 1601-03-31 00:00 and 4500-09-01 00:00;
        /// both bounds are exclusive, so 4500-09-01 itself is rejected, while 1601-03-31 00:00:01
        /// is accepted. OutlookContact2ContactRecord relies on this to skip out-of-range birthdays
        /// and anniversaries.
        /// </summary>
        private static bool VerifyDateTime(DateTime targetDay)
        {
            DateTime timeWabParameterMax = new DateTime(4500, 9 , 1);
            DateTime timeWabParameterMin = new DateTime(1601, 3, 31);
          
            // DateTime.MinValue, the placeholder added for a contact without dates, fails this
            // check because it is earlier than the lower bound.
            if (targetDay < timeWabParameterMax && targetDay > timeWabParameterMin)
            {
                // this is valid time
                return true;
            }

            return false;

        }

        /// <summary>
        /// 比較兩字串是否相等(不分大小寫、忽略「前/後」的空格)
        /// </summary>
        protected static bool EqualsStringValue(string strValue1, string strValue2)
        {
            // Null and empty count as equal to each other; one empty value against a non-empty one
            // is unequal. A string of spaces is not empty here, so null against "  " returns false
            // even though trimming would empty it.
            if (string.IsNullOrEmpty(strValue1) && string.IsNullOrEmpty(strValue2))
            {
                return true; // 兩者皆為空時，視為相等
            }

            // Both sides are trimmed and compared ignoring case under the invariant culture, so "
            // Bob " equals "BOB".
            if (!string.IsNullOrEmpty(strValue1) && !string.IsNullOrEmpty(strValue2))
            {
                // 去掉前後空白
                strValue1 = strValue1.Trim();
                strValue2 = strValue2.Trim();

                // 判斷字串，不區分大小寫
                return strValue1.Equals(strValue2, StringComparison.InvariantCultureIgnoreCase);
            }

            // 其餘不相等
            return false;
        }
        #endregion

        #region "print function for debug"
        /// <summary>
        /// 輸出 Outlook ContactItem 物件的內容
        /// </summary>
        public static void ShowOutlookContact(Microsoft.Office.Interop.Outlook.ContactItem ocontact)
        {
            // Prints the item's fields to the console for debugging and changes nothing on the
            // item.
            Console.WriteLine("================= {0} =================", System.Reflection.MethodBase.GetCurrentMethod().Name);
            // Email
            Console.WriteLine("*** EmailAddress ***");
            // Each email line shows type, address and display name for one slot, in slot order 1
            // to 3.
            Console.WriteLine("email 1 type:{" + ocontact.Email1AddressType + "}, addr:{" + ocontact.Email1Address + "], name:{" + ocontact.Email1DisplayName + "}");
            Console.WriteLine("email 2 type:{" + ocontact.Email2AddressType + "}, addr:{" + ocontact.Email2Address + "], name:{" + ocontact.Email2DisplayName + "}");
            Console.WriteLine("email 3 type:{" + ocontact.Email3AddressType + "}, addr:{" + ocontact.Email3Address + "], name:{" + ocontact.Email3DisplayName + "}");

            // Name
            Console.WriteLine("*** Name ***");
            Console.WriteLine("full name:" + ocontact.FullName);
            Console.WriteLine("last name:" + ocontact.LastName);
            Console.WriteLine("first name:" + ocontact.FirstName);
            Console.WriteLine("middle name:" + ocontact.MiddleName);
            Console.WriteLine("suffix:" + ocontact.Suffix);
            Console.WriteLine("NickName:" + ocontact.NickName);
            Console.WriteLine("title:" + ocontact.Title);

            // Physcial
            Console.WriteLine("*** PhysicalAddress ***");
            Console.WriteLine("Home, address", ocontact.HomeAddress);
            Console.WriteLine("Home, addressCity " + ocontact.HomeAddressCity);
            Console.WriteLine("Home, addressCountry " + ocontact.HomeAddressCountry);
            Console.WriteLine("Home, addressPostalCode " + ocontact.HomeAddressPostalCode);
            Console.WriteLine("Home, addressPostOfficeBox " + ocontact.HomeAddressPostOfficeBox);
            Console.WriteLine("Home, addressState " + ocontact.HomeAddressState);
            Console.WriteLine("Home, addressStreet " + ocontact.HomeAddressStreet);

            Console.WriteLine("Business address", ocontact.BusinessAddress);
            Console.WriteLine("Business addressCity " + ocontact.BusinessAddressCity);
            Console.WriteLine("Business addressCountry " + ocontact.BusinessAddressCountry);
            Console.WriteLine("Business addressPostalCode " + ocontact.BusinessAddressPostalCode);
            Console.WriteLine("Business addressPostOfficeBox " + ocontact.BusinessAddressPostOfficeBox);
            Console.WriteLine("Business addressState " + ocontact.BusinessAddressState);
            Console.WriteLine("Business addressStreet " + ocontact.BusinessAddressStreet);

            Console.WriteLine("Other address", ocontact.OtherAddress);
            Console.WriteLine("Other addressCity " + ocontact.OtherAddressCity);
            Console.WriteLine("Other addressCountry " + ocontact.OtherAddressCountry);
            Console.WriteLine("Other addressPostalCode " + ocontact.OtherAddressPostalCode);
            Console.WriteLine("Other addressPostOfficeBox " + ocontact.OtherAddressPostOfficeBox);
            Console.WriteLine("Other addressState " + ocontact.OtherAddressState);
            Console.WriteLine("Other addressStreet " + ocontact.OtherAddressStreet);

            // IM
            Console.WriteLine("*** IMAddress ***");
            Console.WriteLine("IMAddress: " + ocontact.IMAddress);

            // Date
            Console.WriteLine("*** Date ***");
            Console.WriteLine("birthday: " + ocontact.Birthday);
            Console.WriteLine("anniversary: " + ocontact.Anniversary);

            // Phone
            Console.WriteLine("*** Phone ***");
            Console.WriteLine("\tHomeTelephoneNumber\t: " + ocontact.HomeTelephoneNumber);
            Console.WriteLine("\tHome2TelephoneNumber\t: " + ocontact.Home2TelephoneNumber);
            Console.WriteLine("\tOtherTelephoneNumber\t: " + ocontact.OtherTelephoneNumber);
            Console.WriteLine("\tHomeFaxNumber\t: " + ocontact.HomeFaxNumber);
            Console.WriteLine("\tMobileTelephoneNumber\t: " + ocontact.MobileTelephoneNumber);
            Console.WriteLine("\tBusinessTelephoneNumber\t: " + ocontact.BusinessTelephoneNumber);
            Console.WriteLine("\tBusiness2TelephoneNumber\t: " + ocontact.Business2TelephoneNumber);
            Console.WriteLine("\tCompanyMainTelephoneNumber\t: " + ocontact.CompanyMainTelephoneNumber);
            Console.WriteLine("\tBusinessFaxNumber\t: " + ocontact.BusinessFaxNumber);
            Console.WriteLine("\tOtherFaxNumber\t: " + ocontact.OtherFaxNumber);
            Console.WriteLine("\tPagerNumber\t: " + ocontact.PagerNumber);
            Console.WriteLine("\tCarTelephoneNumber\t: " + ocontact.CarTelephoneNumber);
            Console.WriteLine("\tPrimaryTelephoneNumber\t: " + ocontact.PrimaryTelephoneNumber);

            // Photo

            Console.WriteLine("*** Photo ***");
            // Every attachment is listed, not only ContactPicture.jpg, which helps when checking
            // why no photo was found.
            foreach(Microsoft.Office.Interop.Outlook.Attachment tempAttach in ocontact.Attachments)
            {
                Console.WriteLine("display name:{0}, path:{1}", tempAttach.DisplayName, tempAttach.PathName);
            }


            // Notes
            Console.WriteLine("*** Notes ***");
            Console.WriteLine("Notes, content: {0}", ocontact.Body);


            // Mailer
            Console.WriteLine("*** Mailer ***");
            Console.WriteLine("Mailer, not supportted");

            // Position
            Console.WriteLine("*** Position ***");
            Console.WriteLine("\tCompanyName\t: " + ocontact.CompanyName);
            Console.WriteLine("\tJobTitle\t: " + ocontact.JobTitle);
            Console.WriteLine("\tOfficeLocation\t: " + ocontact.OfficeLocation);
            Console.WriteLine("\tDepartment\t: " + ocontact.Department);
            Console.WriteLine("\tOrganizationalIDNumber\t: " + ocontact.OrganizationalIDNumber);
            Console.WriteLine("\tProfession\t: " + ocontact.Profession);


            // Gender
            Console.WriteLine("*** Gender ***");
            // Any gender value other than female or male prints as unspecified, matching the
            // conversion mapping.
            switch (ocontact.Gender)
            {
                case Microsoft.Office.Interop.Outlook.OlGender.olFemale:
                    Console.WriteLine("  female");
                    break;
                case Microsoft.Office.Interop.Outlook.OlGender.olMale:
                    Console.WriteLine("  male");
                    break;
                case Microsoft.Office.Interop.Outlook.OlGender.olUnspecified:
                default:
                    Console.WriteLine("  unspecified");
                    break;
            }


            // Hobby
            Console.WriteLine("hobby:" + ocontact.Hobby);

            // Initial
            Console.WriteLine("initials:" + ocontact.Initials);

            // Mileage
            Console.WriteLine("Mileage:" + ocontact.Mileage);

            // ReferredBy
            Console.WriteLine("ReferredBy:" + ocontact.ReferredBy);

            // Subject
            Console.WriteLine("subject:" + ocontact.Subject);

            // User1
            Console.WriteLine("user1:" + ocontact.User1);

            // User2
            Console.WriteLine("user2:" + ocontact.User2);

            // User3
            Console.WriteLine("user3:" + ocontact.User3);

            // User4
            Console.WriteLine("user4:" + ocontact.User4);

            Console.WriteLine("==========================================================");
        }
        #endregion

        #region "add code for test"
        public static void ContactRecord2OutlookContactTest(ContactRecord acontact)
        {
            Console.ReadLine();

        }
        #endregion


    }
}
