/*
 * Converts contacts in both directions between the Windows contact API type and the program's
 * ContactRecord model, and decides whether an updated record differs from an original one.
 * WindowContact2ContactRecord reads each Windows collection into the record: email, name,
 * addresses, IM, dates, phones, photos, notes, mailer, position, gender, URLs and spouse. It adds
 * a placeholder entry when a collection yields nothing usable. ContactRecord2WindowContact walks
 * the record's Capabilities map, where each capability key lists the label sets to write, and
 * rewrites the matching Windows collection using rules chosen by the record's FromApp source.
 * IsDirty walks the updated record's Capabilities the same way and returns true at the first
 * difference, comparing strings through EqualsStringValue. The protected Find and AlreadyExist
 * helpers match Windows entries by label set and value, so the write-back skips duplicates and can
 * move an entry into an earlier slot.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Reflection;
using System.Drawing;
using System.IO;
using TelriRen;
using Microsoft.Communications.Contacts;

namespace BraraRo
{
    /// <summary>
    /// Converts contacts between the Windows address book and the ContactRecord model, and compares two
    /// ContactRecord versions to decide whether a write-back is needed.
    /// </summary>
    public class ConvertWindowContact
    {
        /// This function is to convert Window's contact into
        /// Alririo's contact
        /// 
        /// Syntax
        /// public static bool WindowContact2ContactRecord (
        ///      Microsoft.Communications.Contacts.Contact  wcontact,
        ///      ref BraraRo.ContactRecord    acontact
        /// );
        /// 
        /// Parameters
        /// wcontact
        /// 
        /// Type: Microsoft.Communications.Contacts.Contact
        /// The contact of Window
        /// 
        /// acontact
        /// 
        /// Type: BraraRo.ContactRecord
        /// The container to save outputs that contact success transform.
        /// 
        /// Remark:
        /// All some field in account is wrote by Alririo's definition.
        /// 
        /// Return Value
        /// Type: bool
        /// True if the conversion successes. False if the conversion fails.
        public static bool WindowContact2ContactRecord(Microsoft.Communications.Contacts.Contact wcontact, ref ContactRecord acontact)
        {
            /*
             * Clear the list to avoid value overwrited.
             */
            acontact.Capabilities.Clear();
            // The model is marked as coming from the Windows address book. Later steps in
            // ContactRecord2WindowContact and IsDirty branch on FromApp.
            acontact.FromApp = ContactRecord.FromApplication.AlririoPIM;

            // b_isAddrNull is reused below as a "kept at least one entry" flag for each collection
            // in turn. It is set to true when an entry is added to the record and checked
            // afterwards to decide whether a placeholder entry is added. Because it is shared, it
            // has to be reset to false before each collection, as is done before addresses, dates,
            // phones and photos.
            bool b_isAddrNull = false;
            b_isAddrNull = false;
            // Clearing first means a record reused for a second conversion ends up with only this
            // contact's addresses, since AddEmailAddress is called once per kept address and would
            // otherwise append to what was there.
            acontact.EmailAddresses.Clear();
            // Both the null check and the Count check guard the loop. When either fails, no
            // address is kept and the placeholder call further down runs.
            if ((wcontact.EmailAddresses != null) && (wcontact.EmailAddresses.Count != 0))
            {
                for (int i = 0; i < wcontact.EmailAddresses.Count; i++)
                {
                    // The labels are fetched with the same index as the value, so entry i and its
                    // label collection stay paired. The label set becomes the key under which the
                    // record stores the address.
                    ILabelCollection labels = wcontact.EmailAddresses.GetLabelsAt(i);
                    Microsoft.Communications.Contacts.EmailAddress email = wcontact.EmailAddresses[i];
                    // An entry with a null or empty Address is skipped entirely. It neither
                    // reaches the record nor sets the found flag, so a contact whose emails are
                    // all blank gets only the placeholder.
                    if (!String.IsNullOrEmpty(email.Address))
                    {
                        b_isAddrNull = true;
                        List<String> labelProperties = new List<String>();
                        // The Windows label collection is copied into a plain string list because
                        // LabelProperty is built from a string array. The same copy pattern
                        // repeats for addresses, dates, phones, photos and URLs.
                        foreach (String label in labels)
                        {
                            labelProperties.Add(label);
                        }

                        // The record stores the value under this label set.
                        // ContactRecord2WindowContact later looks values up by the same
                        // LabelProperty, so the labels must match exactly for a value to be
                        // written back.
                        LabelProperty property = new LabelProperty( labelProperties.ToArray() );
                        acontact.AddEmailAddress(property, email);
                    }
                }
            }

            // When no entry had an address, AddEmailAddress is called with a null label and a null
            // address as the placeholder, so the record still receives one email call for this
            // contact.
            if (!b_isAddrNull)
            {
                // add default email
                acontact.AddEmailAddress(null, null);
            }

            //list name
            {
                /*
                 * Currently it's not needed extracting all data in Names list
                 * so only takes first data as defult Name in Account.
                 */
                if (wcontact.Names.Count > 0)
                {
                    // Only one name reaches the record. If the Windows collection marks a default
                    // entry (DefaultIndex of zero or more), that entry is used; otherwise the
                    // first entry is. For example, DefaultIndex -1 with two names picks Names[0].
                    NameBuilder name = null;
                    if (wcontact.Names.DefaultIndex >= 0)
                    {
                        name = new NameBuilder(wcontact.Names[wcontact.Names.DefaultIndex]);
                    }
                    else
                    {
                        name = new NameBuilder(wcontact.Names[0]);
                    }
                    // The Windows PersonalTitle is moved into Prefix on the way in. The Android2_1
                    // branch of ContactRecord2WindowContact moves Prefix back into PersonalTitle, so
                    // both sides must keep this mapping.
                    name.Prefix = name.PersonalTitle;
                    name.PersonalTitle = String.Empty;

                    // ToName turns the edited builder into the Name stored as DefaultName. Only
                    // this default name is kept in the record; any other Windows names are not
                    // copied.
                    acontact.DefaultName = name.ToName();
                }
            }


            // The flag is reset because the email section may have left it true, which would
            // wrongly suppress the address placeholder.
            b_isAddrNull = false;
            //list phsyical address
            acontact.Addresses.Clear();
            // Unlike emails there is no Count check, because the for loop simply does not run when
            // Count is 0, and the placeholder is added afterwards in that case.
            if (wcontact.Addresses != null)
            {
                for (int i = 0; i < wcontact.Addresses.Count; i++)
                {
                    ILabelCollection labels = wcontact.Addresses.GetLabelsAt(i);
                    PhysicalAddress address = wcontact.Addresses[i];
                    // An address counts as present when its text form from
                    // TranslatePhysicalAddressToString is non-empty. An address whose fields all
                    // render to an empty string is dropped just like a missing one.
                    if (!String.IsNullOrEmpty(ContactRecord.TranslatePhysicalAddressToString(address)))
                    {
                        b_isAddrNull = true;
                        List<String> labelProperties = new List<String>();
                        foreach (String label in labels)
                        {
                            labelProperties.Add(label);
                        }

                        LabelProperty property = new LabelProperty(labelProperties.ToArray());
                        acontact.AddPhysicalAddress(property, address);
                    }
                }
            }

            // The placeholder for addresses is the default PhysicalAddress under a null label,
            // added only when no address was kept.
            if (!b_isAddrNull)
            {
                // add default physical address
                acontact.AddPhysicalAddress(null, default(PhysicalAddress));
            }


            //list IMAdress
            acontact.IMAddresses.Clear();
            // IM addresses get no emptiness test and no placeholder. Every entry is added as it
            // stands, even one with an empty handle or protocol; the write-back in
            // ContactRecord2WindowContact filters those.
            if (wcontact.IMAddresses != null)
            {
                // Every IM address is stored under this one fixed label, whatever labels it
                // carries in Windows. ContactRecord2WindowContact writes back only entries found
                // under this exact label set and rebuilds the Windows label from the protocol.
                String[] IMLabel = { "DefaultIMAddressLabel" };
                LabelProperty IMLabels = new LabelProperty(IMLabel);
                foreach (Microsoft.Communications.Contacts.IMAddress imaddress in wcontact.IMAddresses)
                {
                    // Add IMAddress to acontact
                    acontact.AddIMAddress(IMLabels, imaddress);
                }
            }

            //list date
            acontact.Dates.Clear();
            // Reset before dates so the flag reflects only dates actually added in this section.
            b_isAddrNull = false;
            if (wcontact.Dates != null)
            {
                for (int i = 0; i < wcontact.Dates.Count; i++)
                {
                    ILabelCollection labels = wcontact.Dates.GetLabelsAt(i);
                    DateTime date;
                    // Reading HasValue can throw for an unreadable entry. The try isolates each
                    // entry, so one bad date is logged to the console and skipped while the
                    // remaining dates still convert.
                    try
                    {
                        if (!wcontact.Dates[i].HasValue)
                        {
                            // An entry without a value is skipped silently: no log and no effect
                            // on the found flag.
                            continue;
                        }
                    }
                    catch (SchemaException ex)
                    {
                        // The log line carries the method name from reflection plus the exception
                        // message. The entry is then skipped with continue, the same as the
                        // NullReferenceException branch below.
                        Console.WriteLine("{0}, SchemaException thrown when accessing Date:{1}", 
                            MethodBase.GetCurrentMethod().Name,
                            ex.Message);

                        continue;
                    }
                    catch (NullReferenceException ex)
                    {
                        Console.WriteLine("{0}, NullReferenceException thrown when accessing Date:{1}",
                            MethodBase.GetCurrentMethod().Name,
                            ex.Message);

                        continue;
                    }

                    // Value is read outside the try only after HasValue was confirmed true for
                    // this index.
                    date = wcontact.Dates[i].Value;

                    List<String> labelProperties = new List<String>();
                    foreach (String label in labels)
                    {
                        labelProperties.Add(label);
                    }

                    LabelProperty property = new LabelProperty(labelProperties.ToArray());
                    acontact.AddDate(property, date);

                    // The flag is set after AddDate, so only dates that were actually added count
                    // toward suppressing the placeholder.
                    b_isAddrNull = true;
                }
            }

            // With no usable date, DateTime.MinValue under a null label is stored as the
            // placeholder.
            if (!b_isAddrNull)
            {
                // add default date
                acontact.AddDate(null, DateTime.MinValue);
            }



            //list phone number
            b_isAddrNull = false;
            // Phone numbers follow the email pattern: clear, keep entries whose Number is
            // non-empty, copy their labels, and add a placeholder when none was kept.
            acontact.PhoneNumbers.Clear();
            if (wcontact.PhoneNumbers != null)
            {
                for (int i = 0; i < wcontact.PhoneNumbers.Count; i++)
                {
                    ILabelCollection labels = wcontact.PhoneNumbers.GetLabelsAt(i);
                    PhoneNumber phone = wcontact.PhoneNumbers[i];
                    // A phone entry is kept only when Number has text. The Alternate value is not
                    // checked, so an entry with only an alternate number is dropped.
                    if (!String.IsNullOrEmpty(phone.Number))
                    {
                        b_isAddrNull = true;
                        List<String> labelProperties = new List<String>();
                        foreach (String label in labels)
                        {
                            labelProperties.Add(label);
                        }

                        LabelProperty property = new LabelProperty(labelProperties.ToArray());
                        acontact.AddPhoneNumber(property, phone);
                    }
                }
            }

            // The placeholder for phones is a null number under a null label.
            if (!b_isAddrNull)
            {
                // add default phone number
                acontact.AddPhoneNumber(null, null);
            }

            //list photo
            b_isAddrNull = false;
            acontact.Photos.Clear();
            if (wcontact.Photos != null)
            {
                // A photo is kept when it has a non-empty Url, a non-null Value, or both. An entry
                // with neither is skipped and does not set the found flag.
                for (int i = 0; i < wcontact.Photos.Count; i++)
                {
                    var labels = wcontact.Photos.GetLabelsAt(i);

                    PhotoBuilder photoBuilder = new PhotoBuilder();
                    var b_isValid = false;

                    // The Url is checked for null before ToString is called on it, so a photo
                    // without a Url cannot throw here.
                    if (null != wcontact.Photos[i].Url)
                    {
                        if (!String.IsNullOrEmpty(wcontact.Photos[i].Url.ToString()))
                        {
                            b_isValid = true;
                            photoBuilder.Url = wcontact.Photos[i].Url;
                        }
                    }
                    // When the photo already carries data in Value, that stream is used as is and
                    // no file is read below.
                    if (wcontact.Photos[i].Value != null)
                    {
                        b_isValid = true;
                        photoBuilder.Value = wcontact.Photos[i].Value;
                    }

                    if (true == b_isValid)
                    {
                        // When only a Url was present, the image bytes are loaded from that
                        // location so the record's photo still carries data in Value, not just a
                        // reference.
                        if (null == wcontact.Photos[i].Value)
                        {
                            String  file = photoBuilder.Url.ToString();
                            if (photoBuilder.Url.IsFile)
                            {
                                string strHeaderPrefix = "file:///";
                                if (file.StartsWith(strHeaderPrefix, StringComparison.OrdinalIgnoreCase))
                                {
                                    file = file.Substring(strHeaderPrefix.Length);
                                }
                                else
                                {
                                    strHeaderPrefix = "file://";
                                    if (file.StartsWith(strHeaderPrefix, StringComparison.OrdinalIgnoreCase))
                                    {
                                        file = file.Substring(strHeaderPrefix.Length);
                                    }
                                }                            
                            }

                            // Image.FromFile reads from disk, and nothing here catches its
                            // exceptions, so a missing or unreadable file propagates out of the
                            // conversion. Saving with RawFormat keeps the image's own file format
                            // rather than re-encoding it.
                            Image image = Image.FromFile(file);
                            MemoryStream ms = new MemoryStream();
                            image.Save(ms, image.RawFormat);
                            // The stream becomes the builder's Value. The Url stays set on the
                            // builder as well, so the stored photo carries both.
                            photoBuilder.Value = ms;
                        }

                        List<String> labelProperties = new List<String>();
                        foreach (String label in labels)
                        {
                            labelProperties.Add(label);
                        }

                        LabelProperty property = new LabelProperty(labelProperties.ToArray());
                        // ToPhoto produces the Photo stored under the copied label set. The found
                        // flag is set right after, so only added photos count.
                        acontact.AddPhoto(property, photoBuilder.ToPhoto());

                        b_isAddrNull = true;
                    }
                }
            }

            // When no photo had a Url or Value, the default Photo under a null label is stored as
            // the placeholder.
            if (!b_isAddrNull)
            {
                // add default photo
                acontact.AddPhoto(null, default(Microsoft.Communications.Contacts.Photo));
            }


            /***********************************************
             * Add notes to cover the origianl notes
             */
            acontact.AddNotes(null, wcontact.Notes);
            // Mailer is copied as is, including null or empty values, so it always reflects the
            // Windows contact after conversion.
            acontact.Mailer = wcontact.Mailer;

            //list Position
            if ((wcontact.Positions != null) && (wcontact.Positions.Count > 0))
            {
                // Only the first Windows position is kept. When there is none, the default
                // Position is stored, so the record still receives one position.
                acontact.AddPosition(null, wcontact.Positions[0]);
            }
            else
            {
                acontact.AddPosition(null, default(Microsoft.Communications.Contacts.Position));
            }

            /***********************************************
             * Add gender to cover the origianl gender
             */
            acontact.Gender = wcontact.Gender;
            

            {
                ArrayList originUrlList = null;
                ArrayList targetUrlList = null;

                LabelProperty property1 = new LabelProperty("Personal");
                LabelProperty property2 = new LabelProperty("Business");

                acontact.GetUrlList(property1, out originUrlList);
                acontact.GetUrlList(property2, out targetUrlList);


                //list url
                if ((wcontact.Urls != null) && (wcontact.Urls.Count > 0))
                {
                    // Each URL is stored under a copy of its own Windows labels. The URLs are not
                    // filtered for emptiness, and there is no placeholder.
                    for (int i = 0; i < wcontact.Urls.Count; i++)
                    {
                        ILabelCollection labels = wcontact.Urls.GetLabelsAt(i);

                        List<String> labelProperties = new List<String>();
                        foreach (String label in labels)
                        {
                            labelProperties.Add(label);
                        }

                        LabelProperty property = new LabelProperty(labelProperties.ToArray());
                        
                        // A null Uri entry is skipped without logging. It still costs the label
                        // copy above, which is discarded.
                        if (null != wcontact.Urls[i])
                        {
                            try
                            {
                                // AbsoluteUri throws for a relative Uri. The catch logs the
                                // failure at Verbose level and the loop continues, so one unusable
                                // URL does not stop the rest of the conversion.
                                acontact.AddUrl(property, wcontact.Urls[i].AbsoluteUri);
                            }
                            catch
                            {
                                TelriRen.Log.WriteLog(
                                "ConvertWindowContact",
                                Level.Verbose,
                                MethodBase.GetCurrentMethod().Name + ", [Url] Failed to get Uri's AbsoluteUri: " +
                                    wcontact.Urls[i]);
                            }
                        }
                    }
                }


                // Spouse is set to empty before the lookup, so a record reused for a contact
                // without People ends up with an empty spouse rather than a previous contact's
                // spouse.
                acontact.Spouse = "";
                if (wcontact.People != null)
                {
                    // The spouse is read as the Name of the person stored under the "wab:Spouse"
                    // key. This is the same key that ContactRecord2WindowContact writes for Google
                    // records.
                    acontact.Spouse = wcontact.People["wab:Spouse"].Name;
                }
            }

            // Every path that reaches the end returns true. Failures such as an unreadable photo
            // file surface as exceptions rather than as a false result.
            return true;
        }



        /// This function is to convert Alririo's contact into
        /// Window's contact
        /// 
        /// Syntax
        /// public static bool ContactRecord2WindowContact (
        ///      BraraRo.ContactRecord        acontact,
        ///      ref Microsoft.Communications.Contacts.Contact  wcontact
        /// );
        /// 
        /// Parameters
        /// acontact
        /// 
        /// Type: BraraRo.ContactRecord
        /// The contact of Alririo
        /// 
        /// wcontact
        /// 
        /// Type: Microsoft.Communications.Contacts.Contact
        /// The container to save output that contact success transform.
        /// 
        /// Remark:
        /// All some field in account is wrote by Alririo's definition.
        /// 
        /// Return Value
        /// Type: bool
        /// True if the conversion successes. False if the conversion fails.
        public static bool ContactRecord2WindowContact(
            ContactRecord    acontact,
            ref Microsoft.Communications.Contacts.Contact  wcontact)
        {
            // A record with no Capabilities map returns false before wcontact is touched. This is
            // the method's only false result.
            if (acontact.Capabilities == null)
            {
                return false;
            }

            // Capabilities drives the whole write-back. Each key names a field group and its
            // ArrayList holds the LabelProperty sets to write for that group. A group absent from
            // the map leaves the matching Windows collection as it was. A group that is present
            // can clear the Windows list even when nothing is written (email, address, phone,
            // URL).
            foreach (KeyValuePair<ContactRecord.Capability, ArrayList> item in acontact.Capabilities)
            {
                /**
                 * Advance Feature
                 * to find the target key and get the labelpropery
                 */
                ArrayList valueList;

                switch (item.Key)
                {
                #region ContactRecord.Capability.EmailAddress
                    // When the record holds no emails, the Windows list is emptied and nothing is
                    // written, so removing every email on the record side removes them in Windows
                    // too.
                    case ContactRecord.Capability.EmailAddress:
                        {
                            if ((acontact.EmailAddresses == null) || (acontact.EmailAddresses.Count == 0))
                            {
                                Console.WriteLine("{0}, no EmailAddresses", MethodBase.GetCurrentMethod().Name);
                                wcontact.EmailAddresses.Clear();
                                break;
                            }

                            // clear origianl email address
                            wcontact.EmailAddresses.Clear();

                            // For each label set listed under EmailAddress, the record's value
                            // list for that label set is looked up. Only its first element is
                            // written back, so a label set with several addresses contributes one.
                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                // A label set that appears in Capabilities but has no entry in
                                // EmailAddresses is only logged. Its Windows slot stays empty
                                // after the Clear above.
                                if (acontact.EmailAddresses.ContainsKey(labelProperty))
                                {
                                    if (acontact.EmailAddresses.TryGetValue(labelProperty, out valueList))
                                    {
                                        Microsoft.Communications.Contacts.EmailAddressBuilder addr = null;
                                        // A list with no elements leaves addr null, and the else
                                        // branch then writes an empty address under the labels so
                                        // the labelled slot still exists in Windows.
                                        if (valueList.Count > 0)
                                        {
                                            // The stored value is copied into a builder with just
                                            // Address and AddressType, the two fields this
                                            // conversion carries.
                                            Microsoft.Communications.Contacts.EmailAddress email = (Microsoft.Communications.Contacts.EmailAddress)valueList[0];
                                            addr = new EmailAddressBuilder();
                                            addr.Address = email.Address;
                                            addr.AddressType = email.AddressType;
                                        }

                                        if (addr != null)
                                        {
                                            // EMailAlreadyExist scans every current Windows email
                                            // and compares it with ==. Only when no entry equals
                                            // the builder is it assigned to the slot for this
                                            // label set. This stops a second label set that holds
                                            // the same address from writing it twice.
                                            if (!ConvertWindowContact.EMailAlreadyExist(wcontact, addr, labelProperty.GetLabels()))
                                            {
                                                wcontact.EmailAddresses[labelProperty.GetLabels()] = addr;
                                            }
                                        }
                                        else
                                        {
                                            wcontact.EmailAddresses[labelProperty.GetLabels()] = 
                                                new Microsoft.Communications.Contacts.EmailAddressBuilder
                                                { 
                                                    Address = String.Empty,
                                                    AddressType = String.Empty
                                                };
                                        }
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("<EmailAddress> failed to get list");
                                }
                            }
                        }
                        break;
                #endregion

                #region ContactRecord.Capability.Name
                    // Two flags decide what is written. defName is true when the record has a
                    // FormattedName; bempty is true when any component field (family, given,
                    // middle, nickname and so on) has text. With only a formatted name, a name
                    // carrying just that is written. With any component, a full name is built
                    // below. With neither, the Windows name is left untouched.
                    case ContactRecord.Capability.Name:
                        {
                            bool defName = false;
                            bool bempty = false;
                            // Length is read directly on each name field here and in the check
                            // below, so every one of these fields must be non-null when the Name
                            // capability is present.
                            if (acontact.DefaultName.FormattedName.Length > 0)
                            {
                                defName = true;
                            }

                            if (acontact.DefaultName.FamilyName.Length > 0 ||
                                acontact.DefaultName.Generation.Length > 0 ||
                                acontact.DefaultName.GivenName.Length > 0 ||
                                acontact.DefaultName.MiddleName.Length > 0 ||
                                acontact.DefaultName.Nickname.Length > 0 ||
                                acontact.DefaultName.PersonalTitle.Length > 0 ||
                                acontact.DefaultName.Phonetic.Length > 0 ||
                                acontact.DefaultName.Prefix.Length > 0 ||
                                acontact.DefaultName.Suffix.Length > 0)
                            {
                                bempty = true;
                            }

                            // This is the formatted-only case. The builder starts empty, so the
                            // Windows default name is replaced by one whose only non-empty field
                            // is FormattedName.
                            if (bempty == false && defName != false)
                            {
                                NameBuilder defNameBuilder = new NameBuilder();
                                defNameBuilder.FormattedName = acontact.DefaultName.FormattedName;
                                wcontact.Names.Default = defNameBuilder;

                            }

                            if (bempty)
                            {
                                // strname is the fallback formatted name, "Given Family" joined
                                // with one space. For example, Given "Ann" and Family "Lee" give
                                // "Ann Lee"; Family "Lee" alone gives "Lee"; neither gives an
                                // empty string.
                                String strname = String.Empty;

                                if (!String.IsNullOrEmpty(acontact.DefaultName.GivenName))
                                {
                                    strname = acontact.DefaultName.GivenName;
                                }

                                if (!String.IsNullOrEmpty(acontact.DefaultName.FamilyName))
                                {
                                    if (!String.IsNullOrEmpty(strname))
                                    {
                                        strname += " ";
                                    }

                                    strname = strname + acontact.DefaultName.FamilyName;
                                }

                                // For Android records the builder starts from the current Windows
                                // default name, so fields not set here keep their Windows values.
                                // Setting defName to true makes the final step take this
                                // FormattedName instead of strname.
                                if (acontact.FromApp == ContactRecord.FromApplication.Android)
                                {
                                    NameBuilder androidName = new NameBuilder(wcontact.Names.Default);
                                    
                                    if (defName)
                                    {
                                        androidName.FormattedName = acontact.DefaultName.FormattedName;
                                    }
                                    else
                                    {
                                        androidName.FormattedName = strname;
                                    }
                                    defName = true;

                                    androidName.FamilyName = String.Empty;
                                    androidName.MiddleName = String.Empty;
                                    androidName.GivenName = acontact.DefaultName.FamilyName;

                                    // Assigning DefaultName changes the caller's record. The final
                                    // NameBuilder further down reads every field from this
                                    // replaced name, not from the record's original one.
                                    acontact.DefaultName = androidName;
                                }
                                else if (acontact.FromApp == ContactRecord.FromApplication.Google)
                                {
                                    // For Google records only five fields are copied from the
                                    // record. Generation, PersonalTitle, Phonetic, Prefix and
                                    // Suffix keep the Windows values from the builder's starting
                                    // name, and those then flow into the final name below.
                                    NameBuilder googleName = new NameBuilder(wcontact.Names.Default);
                                    googleName.FormattedName = acontact.DefaultName.FormattedName;
                                    googleName.FamilyName = acontact.DefaultName.FamilyName;
                                    googleName.MiddleName = acontact.DefaultName.MiddleName;
                                    googleName.GivenName = acontact.DefaultName.GivenName;
                                    googleName.Nickname = acontact.DefaultName.Nickname;

                                    acontact.DefaultName = googleName;
                                }
                                else if (acontact.FromApp == ContactRecord.FromApplication.Android2_1)
                                {
                                    NameBuilder android21Name = new NameBuilder(wcontact.Names.Default);

                                    // Each flag is true when that field has text. The combination
                                    // picks the layout of the formatted name, with the family name
                                    // first.
                                    bool ifamNameEmpty = !String.IsNullOrEmpty(acontact.DefaultName.FamilyName);
                                    bool ifnameEmpty = !String.IsNullOrEmpty(acontact.DefaultName.GivenName);
                                    bool ifmidNameEmpty = !String.IsNullOrEmpty(acontact.DefaultName.MiddleName);

                                    StringBuilder fullName = new StringBuilder();

                                    // The layouts are: Family "Lee" alone gives "Lee"; Given "Ann"
                                    // alone gives "Ann"; Middle "Q" alone gives "Q"; Family with
                                    // Middle gives "Lee Q"; Given with Middle gives "Ann Q";
                                    // Family with Given gives "Lee, Ann"; all three fall to the
                                    // last branch and give "Lee, Ann Q".
                                    if (ifamNameEmpty && !ifnameEmpty && !ifmidNameEmpty)
                                    {
                                        fullName.Append(acontact.DefaultName.FamilyName);
                                    }
                                    else if (!ifamNameEmpty && ifnameEmpty && !ifmidNameEmpty)
                                    {
                                        fullName.Append(acontact.DefaultName.GivenName);
                                    }
                                    else if (!ifamNameEmpty && !ifnameEmpty && ifmidNameEmpty)
                                    {
                                        fullName.Append(acontact.DefaultName.MiddleName);
                                    }
                                    else if (ifamNameEmpty && !ifnameEmpty && ifmidNameEmpty)
                                    {
                                        fullName.Append(acontact.DefaultName.FamilyName);
                                        fullName.Append(" ");
                                        fullName.Append(acontact.DefaultName.MiddleName);
                                    }
                                    else if (!ifamNameEmpty && ifnameEmpty && ifmidNameEmpty)
                                    {
                                        fullName.Append(acontact.DefaultName.GivenName);
                                        fullName.Append(" ");
                                        fullName.Append(acontact.DefaultName.MiddleName);
                                    }
                                    else if (ifamNameEmpty && ifnameEmpty && !ifmidNameEmpty)
                                    {
                                        fullName.Append(acontact.DefaultName.FamilyName);
                                        fullName.Append(", ");
                                        fullName.Append(acontact.DefaultName.GivenName);                                    
                                    }
                                    else
                                    {
                                        fullName.Append(acontact.DefaultName.FamilyName);
                                        fullName.Append(", ");
                                        fullName.Append(acontact.DefaultName.GivenName);
                                        fullName.Append(" ");
                                        fullName.Append(acontact.DefaultName.MiddleName);
                                    }

                                    // defName is forced to true so the final step takes fullName
                                    // as the formatted name instead of strname.
                                    defName = true;
                                    android21Name.FormattedName = fullName.ToString();

                                    android21Name.FamilyName = acontact.DefaultName.FamilyName;
                                    android21Name.MiddleName = acontact.DefaultName.MiddleName;
                                    android21Name.GivenName = acontact.DefaultName.GivenName;
                                    // Reverses the PersonalTitle-to-Prefix move made in
                                    // WindowContact2ContactRecord.
                                    android21Name.PersonalTitle = acontact.DefaultName.Prefix;
                                    android21Name.Prefix = String.Empty;
                                    // Suffix and Nickname are copied from the record. Generation
                                    // and Phonetic are not set here, so they keep the Windows
                                    // values the builder started with.
                                    android21Name.Suffix = acontact.DefaultName.Suffix;
                                    android21Name.Nickname = acontact.DefaultName.Nickname;

                                    acontact.DefaultName = android21Name;
                                }

                                // The final name takes every field from acontact.DefaultName,
                                // which may have just been replaced above. FormattedName comes
                                // from strname only when defName is still false, that is, when the
                                // source is neither Android nor Android2_1 and the record had no
                                // formatted name. For example, an AlririoPIM record with Given
                                // "Ann", Family "Lee" and an empty formatted name gets "Ann Lee".
                                NameBuilder name = new NameBuilder();
                                name.FormattedName = !defName ? strname : acontact.DefaultName.FormattedName;
                                name.FamilyName = acontact.DefaultName.FamilyName;
                                name.Generation = acontact.DefaultName.Generation;
                                name.GivenName = acontact.DefaultName.GivenName;
                                name.MiddleName = acontact.DefaultName.MiddleName;
                                name.Nickname = acontact.DefaultName.Nickname;
                                name.PersonalTitle = acontact.DefaultName.PersonalTitle;
                                name.Phonetic = acontact.DefaultName.Phonetic;
                                name.Prefix = acontact.DefaultName.Prefix;
                                name.Suffix = acontact.DefaultName.Suffix;

                                // The Windows default name is replaced as a whole by this builder,
                                // so any Windows-only name field not carried in the record is
                                // lost.
                                wcontact.Names.Default = name;
                            }
                        }
                        break;
                #endregion

                #region ContactRecord.Capability.PhysicalAddress
                    // Physical addresses follow the email rules: with no record addresses the
                    // Windows list is emptied, and otherwise it is cleared before writing.
                    case ContactRecord.Capability.PhysicalAddress:
                        {

                            if ((acontact.Addresses == null) || (acontact.Addresses.Count == 0))
                            {
                                Console.WriteLine("{0}, no PhysicalAddress", MethodBase.GetCurrentMethod().Name);
                                wcontact.Addresses.Clear();
                                break;
                            }

                            // clear origianl physical address
                            wcontact.Addresses.Clear();

                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                if (acontact.Addresses.ContainsKey(labelProperty))
                                {
                                    if (acontact.Addresses.TryGetValue(labelProperty, out valueList))
                                    {
                                        // Every address in the label set's list is tried, but the
                                        // loop stops after the first one that gets written. So at
                                        // most one address per label set reaches Windows. An
                                        // address already present with the same labels is skipped
                                        // and the next one in the list is tried.
                                        foreach (Microsoft.Communications.Contacts.PhysicalAddress phyAdr in valueList)
                                        {
                                            PhysicalAddressBuilder var = new PhysicalAddressBuilder();
                                            var.AddressLabel = phyAdr.AddressLabel;
                                            var.City = phyAdr.City;
                                            var.Country = phyAdr.Country;
                                            var.ExtendedAddress = phyAdr.ExtendedAddress;
                                            var.POBox = phyAdr.POBox;
                                            var.State = phyAdr.State;
                                            var.Street = phyAdr.Street;
                                            var.ZipCode = phyAdr.ZipCode;

                                            // PhysicalAddressAlreadyExist relies on
                                            // FindPhysicalAddressIndex, which needs both the same
                                            // label set and an == match on the address.
                                            if (!ConvertWindowContact.PhysicalAddressAlreadyExist(wcontact, var, labelProperty.GetLabels()))
                                            {
                                                wcontact.Addresses[labelProperty.GetLabels()] = var;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("<PhysicalAddress> failed to get list");
                                }
                            }
                        }
                        break;
                #endregion

                #region ContactRecord.Capability.IMAddress
                // IM addresses are not cleared first. Existing Windows IM entries stay, and record
                // entries are appended unless an equal one is already present. Only a null map is
                // rejected; an empty map writes nothing.
                case ContactRecord.Capability.IMAddress:
                        {
                            if ((acontact.IMAddresses == null))
                            {
                                Console.WriteLine("{0}, no IMAddresses", MethodBase.GetCurrentMethod().Name);
                                break;
                            }

                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                // Only entries stored under the default IM label that
                                // WindowContact2ContactRecord uses are written back; other labels are
                                // only logged.
                                if (labelProperty.Equals(new LabelProperty(new String[] {"DefaultIMAddressLabel"})))
                                {

                                    if (acontact.IMAddresses.ContainsKey(labelProperty))
                                    {
                                        if (acontact.IMAddresses.TryGetValue(labelProperty, out valueList))
                                        {
                                            foreach (Microsoft.Communications.Contacts.IMAddress imAddress in valueList)
                                            {
                                                // An IM entry is written only when both Handle and
                                                // Protocol have text. Entries the read path stored
                                                // with empty values are dropped here.
                                                if (!String.IsNullOrEmpty(imAddress.Handle))
                                                {
                                                    if (!String.IsNullOrEmpty(imAddress.Protocol) && !ConvertWindowContact.IMAddressAlreadyExist(wcontact, imAddress))
                                                    {
                                                        // The protocol string becomes the entry's only
                                                        // Windows label, so the Windows label is rebuilt
                                                        // from the protocol rather than carried over from
                                                        // the record.
                                                        String[] labelIM = { imAddress.Protocol };
                                                        wcontact.IMAddresses.Add(imAddress, labelIM);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("{0}, <IMAddress> Empty IM", MethodBase.GetCurrentMethod().Name);
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("{0}, <IMAddress> invalid label property: {1}", MethodBase.GetCurrentMethod().Name, labelProperty);
                                }
                            }
                        }
                        break;
                #endregion

                #region ContactRecord.Capability.Date
                    // Dates are written back only for Google records. For any other source the
                    // Windows dates are left untouched, even though the capability is listed.
                    case ContactRecord.Capability.Date:
                        {
                            TelriRen.Log.WriteLog(
                                "ConvertWindowContact", Level.Verbose, MethodBase.GetCurrentMethod().Name + ", <ContactRecord.Capability.Date> ");

                            // For Google, the Windows dates are cleared before the emptiness
                            // check, so a Google record with no dates removes all Windows dates.
                            if (acontact.FromApp == ContactRecord.FromApplication.Google)
                            {
                                // clear origianl date
                                wcontact.Dates.Clear();

                                if ((acontact.Dates == null) || (acontact.Dates.Count == 0))
                                {
                                    Console.WriteLine("{0}, no Dates", MethodBase.GetCurrentMethod().Name);
                                    break;
                                }

                                // The Dates map holds a single DateTime per label set. Only the
                                // Birthday and Anniversary label sets are written back; any other
                                // labelled date in the record is ignored here.
                                LabelProperty IMLabels;
                                DateTime dateGet;
                                {
                                    String[] IMLabel = { "wab:Birthday" };
                                    IMLabels = new LabelProperty(IMLabel);

                                    if (acontact.Dates.ContainsKey(IMLabels))
                                    {
                                        if (acontact.Dates.TryGetValue(IMLabels, out dateGet))
                                        {
                                            wcontact.Dates.Add(dateGet, IMLabels.GetLabels());
                                        }
                                    }
                                }

                                {
                                    String[] IMLabel = { "wab:Anniversary" };
                                    IMLabels = new LabelProperty(IMLabel);

                                    if (acontact.Dates.ContainsKey(IMLabels))
                                    {
                                        if (acontact.Dates.TryGetValue(IMLabels, out dateGet))
                                        {
                                            wcontact.Dates.Add(dateGet, IMLabels.GetLabels());
                                        }
                                    }
                                }
                            }

                            break;
                        }
                #endregion

                #region ContactRecord.Capability.PhoneNumber
                    // Phone numbers follow the email rules: with no record numbers the Windows
                    // list is emptied, and otherwise it is cleared before writing.
                    case ContactRecord.Capability.PhoneNumber:
                        {
                            if ((acontact.PhoneNumbers == null) || (acontact.PhoneNumbers.Count == 0))
                            {
                                Console.WriteLine("{0}, no PhoneNumbers", MethodBase.GetCurrentMethod().Name);
                                wcontact.PhoneNumbers.Clear();
                                break;
                            }
                            
                            // clear origianl phone
                            wcontact.PhoneNumbers.Clear();

                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                if (acontact.PhoneNumbers.ContainsKey(labelProperty))
                                {
                                    if (acontact.PhoneNumbers.TryGetValue(labelProperty, out valueList))
                                    {
                                        // iFirst will hold the Windows index of the first number
                                        // from this label set's list. iTarget is the index of the
                                        // first Windows entry already carrying exactly these
                                        // labels, found before anything is added. A null target
                                        // makes FindPhoneNumberIndex return the first entry whose
                                        // labels match.
                                        int iFirst = -1;
                                        int iTarget = ConvertWindowContact.FindPhoneNumberIndex(wcontact, null, labelProperty.GetLabels());

                                        foreach (PhoneNumber phoneNumber in valueList)
                                        {
                                            // Unlike email, every number in the list is written. A
                                            // number already present under the same labels (label
                                            // match and ==) is not added a second time.
                                            if (!ConvertWindowContact.PhoneNumberAlreadyExist(wcontact, phoneNumber, labelProperty.GetLabels()))
                                            {
                                                wcontact.PhoneNumbers.Add(phoneNumber, labelProperty.GetLabels());
                                            }

                                            if (-1 == iFirst)
                                            {
                                                // IndexOf runs after a possible Add, so a number
                                                // that was already present still yields its existing
                                                // index. If the number cannot be found, iFirst stays
                                                // -1 and the next number is tried.
                                                iFirst = wcontact.PhoneNumbers.IndexOf(phoneNumber);
                                            }
                                        }

                                        // When both indexes were found, the two entries are
                                        // swapped so the first number of this label set's list
                                        // takes the earlier same-label slot. For example, iTarget
                                        // 0 and iFirst 3 exchange entries 0 and 3; equal indexes
                                        // leave the list unchanged.
                                        if ((-1 != iFirst) && (-1 != iTarget))
                                        {
                                            PhoneNumber target_temp = wcontact.PhoneNumbers[iTarget];
                                            wcontact.PhoneNumbers[iTarget] = wcontact.PhoneNumbers[iFirst];
                                            wcontact.PhoneNumbers[iFirst] = target_temp;
                                        }

                                    }
                                }
                                else
                                {
                                    Console.WriteLine("<PhoneNumber> failed to get list");
                                }
                            }
                        }
                        break;
                #endregion

                #region ContactRecord.Capability.Photo
                    // When the record has no photo map, every Windows photo slot is reset to the
                    // default Photo rather than removed, so the count of slots stays the same.
                    case ContactRecord.Capability.Photo:
                        {
                            if ((acontact.Photos == null))
                            {
                                Console.WriteLine("{0}, no Photos", MethodBase.GetCurrentMethod().Name);
                                // clear origianl photos
                                for (int i = 0; i < wcontact.Photos.Count; i++)
                                {
                                    wcontact.Photos[i] = default(Microsoft.Communications.Contacts.Photo);
                                }
                            }
                            else
                            {
                                // b_IsProcessing stays false only when the label list under Photo
                                // is empty. In that case every Windows photo slot is reset below,
                                // just as for a missing map.
                                bool b_IsProcessing = false;

                                foreach (LabelProperty labelProperty in item.Value)
                                {
                                    Microsoft.Communications.Contacts.Photo photo;
                                    // The Photos map holds a single Photo per label set. Both
                                    // ContainsKey and TryGetValue must succeed for the stored
                                    // photo to be used.
                                    if (acontact.Photos.ContainsKey(labelProperty) && acontact.Photos.TryGetValue(labelProperty, out photo))
                                    {
                                        // A photo with data is rebuilt from its Value alone, so
                                        // its Url is not written back. A photo without data is
                                        // written as stored.
                                        if (photo.Value != null)
                                        {
                                            Microsoft.Communications.Contacts.PhotoBuilder photoBuilder = new PhotoBuilder();
                                            photoBuilder.Value = photo.Value;
                                            photo = photoBuilder.ToPhoto();
                                        }

                                        wcontact.Photos[labelProperty.GetLabels()] = photo;
                                        b_IsProcessing = true;
                                    }
                                    else
                                    {
                                        Console.WriteLine("<Photo> failed to get list");
                                        // A label set listed in Capabilities with no stored photo
                                        // has its Windows slot reset to the default Photo. It
                                        // still counts as processed, so the reset-all step below
                                        // does not run.
                                        wcontact.Photos[labelProperty.GetLabels()] = default(Microsoft.Communications.Contacts.Photo);
                                        b_IsProcessing = true;
                                    }
                                }

                                if (!b_IsProcessing)
                                {
                                    for (int i = 0; i < wcontact.Photos.Count; i++)
                                    {
                                        wcontact.Photos[i] = default(Microsoft.Communications.Contacts.Photo);
                                    }
                                }
                            }
                        }
                        break;
                #endregion

                #region ContactRecord.Capability.Notes
                    case ContactRecord.Capability.Notes:
                        // Notes are written only for these five sources; any other FromApp leaves
                        // the Windows notes unchanged. The first notes entry is used, and an empty
                        // list writes an empty string.
                        if ((acontact.FromApp == ContactRecord.FromApplication.AlririoPIM) || (acontact.FromApp == ContactRecord.FromApplication.Android) || (acontact.FromApp == ContactRecord.FromApplication.Android2_1) || (acontact.FromApp == ContactRecord.FromApplication.Google) || (acontact.FromApp == ContactRecord.FromApplication.Outlook))
                        {
                            // Count is read on the returned list without a null check, so this
                            // branch depends on GetNotesList giving a non-null list for the null
                            // label.
                            acontact.GetNotesList(null, out valueList);
                            if (valueList.Count > 0)
                            {
                                wcontact.Notes = (String)valueList[0];
                            }
                            else
                            {
                                wcontact.Notes = String.Empty;
                            }
                        }

                        break;
                #endregion

                #region ContactRecord.Capability.Mailer
                    case ContactRecord.Capability.Mailer:
                    // Mailer is overwritten only when the record has a non-empty value. An empty
                    // mailer on the record leaves the Windows value in place.
                    if (!String.IsNullOrEmpty(acontact.Mailer))
                        {
                            wcontact.Mailer = acontact.Mailer;
                        }

                        break;
                #endregion

                #region ContactRecord.Capability.profession
                    case ContactRecord.Capability.Position:
                        // With no position list on the record, the case only logs and leaves the
                        // Windows positions untouched.
                        if (acontact.Positions == null)
                        {
                            Console.WriteLine("{0}, Position is null", MethodBase.GetCurrentMethod().Name);
                        }
                        else
                        {
                             // The builder starts from the Windows "Business" position, so any
                             // field not assigned below keeps its Windows value. For Android,
                             // Android2_1 and Google only JobTitle and Company are set; every
                             // other source sets all seven fields.
                             PositionBuilder positionBuilder = new PositionBuilder(wcontact.Positions["Business"]);

                            ArrayList value;
                            acontact.GetPositionList(null, out value);
                            // Only the first stored position is used. With no stored position, the
                            // same fields are blanked instead, split the same way by source.
                            if (value != null && value.Count > 0)
                            {
                                if (acontact.FromApp == ContactRecord.FromApplication.Android ||
                                    acontact.FromApp == ContactRecord.FromApplication.Android2_1 ||
                                    acontact.FromApp == ContactRecord.FromApplication.Google)
                                {
                                    positionBuilder.JobTitle = ((Microsoft.Communications.Contacts.Position)value[0]).JobTitle;
                                    positionBuilder.Company = ((Microsoft.Communications.Contacts.Position)value[0]).Company;
                                }
                                else
                                {
                                    positionBuilder.JobTitle = ((Microsoft.Communications.Contacts.Position)value[0]).JobTitle;
                                    positionBuilder.Company = ((Microsoft.Communications.Contacts.Position)value[0]).Company;
                                    positionBuilder.Department = ((Microsoft.Communications.Contacts.Position)value[0]).Department;
                                    positionBuilder.Office = ((Microsoft.Communications.Contacts.Position)value[0]).Office;
                                    positionBuilder.Organization = ((Microsoft.Communications.Contacts.Position)value[0]).Organization;
                                    positionBuilder.Profession = ((Microsoft.Communications.Contacts.Position)value[0]).Profession;
                                    positionBuilder.Role = ((Microsoft.Communications.Contacts.Position)value[0]).Role;
                                }
                            }
                            else
                            {
                                if (acontact.FromApp == ContactRecord.FromApplication.Android ||
                                    acontact.FromApp == ContactRecord.FromApplication.Android2_1 ||
                                    acontact.FromApp == ContactRecord.FromApplication.Google)
                                {
                                    positionBuilder.JobTitle = String.Empty;
                                    positionBuilder.Company = String.Empty;
                                }
                                else
                                {
                                    positionBuilder.JobTitle = String.Empty;
                                    positionBuilder.Company = String.Empty;
                                    positionBuilder.Department = String.Empty;
                                    positionBuilder.Office = String.Empty;
                                    positionBuilder.Organization = String.Empty;
                                    positionBuilder.Profession = String.Empty;
                                    positionBuilder.Role = String.Empty;
                                }
                            }
                            
                            // The result is stored under the "Business" label only. Positions with
                            // other labels in Windows are not touched.
                            wcontact.Positions["Business"] = positionBuilder.ToPosition();

                        }
                        break;
                #endregion
                       
                #region ContactRecord.Capability.url

                    case ContactRecord.Capability.Url:
                            // Windows URLs are cleared before anything else, unconditionally, so a
                            // record whose URL map is null or empty removes every Windows URL.
                            wcontact.Urls.Clear();

                            if ((acontact.Urls == null) || (acontact.Urls.Count == 0))
                            {
                                Console.WriteLine("{0}, no Urls", MethodBase.GetCurrentMethod().Name);
                                break;
                            }

                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                // A null label set in the capability list is skipped without
                                // logging.
                                if(labelProperty != null)
                                {
                                    ArrayList valueUrlList;
                                    if (acontact.Urls.ContainsKey(labelProperty))
                                    {
                                        if (acontact.Urls.TryGetValue(labelProperty, out valueUrlList))
                                        {
                                            if (null != valueUrlList && valueUrlList.Count > 0)
                                            {
                                                int iFirst = -1;
                                                // iTarget has the same meaning as for phones: the
                                                // first Windows URL already carrying exactly these
                                                // labels, found before this label set's URLs are
                                                // added.
                                                int iTarget = ConvertWindowContact.FindUrlIndex(wcontact, null, labelProperty.GetLabels());

                                                foreach (String url in valueUrlList)
                                                {
                                                    Console.WriteLine("<Urls> url:{0}", url);
                                                    // The mail client's converter adds "" for a page it does not have.
                                                    if (string.IsNullOrEmpty(url))
                                                    {
                                                        continue;
                                                    }
                                                    String strUrl;
                                                    if (!url.Contains("://"))
                                                    {
                                                        strUrl = "http://" + url;
                                                    }
                                                    else
                                                    {
                                                        strUrl = url;
                                                    }

                                                    Uri var = new Uri(strUrl);

                                                    // UrlAlreadyExist does a single lookup by label set
                                                    // and compares that entry's AbsoluteUri with strUrl.
                                                    // Only when they differ, or no entry exists, is the
                                                    // Uri added.
                                                    if (!ConvertWindowContact.UrlAlreadyExist(wcontact, strUrl, labelProperty.GetLabels()))
                                                    {
                                                        try
                                                        {
                                                            // The Add is wrapped in a try. A failure is logged
                                                            // at Verbose level with the URL text, and the loop
                                                            // moves on to the next URL.
                                                            wcontact.Urls.Add(var, labelProperty.GetLabels());
                                                        }
                                                        catch
                                                        {
                                                            TelriRen.Log.WriteLog(
                                                            "ConvertWindowContact",
                                                                Level.Verbose,
                                                                MethodBase.GetCurrentMethod().Name + ", [Url] Failed to create Uri: " + strUrl);
                                                        }
                                                    }

                                                    if (-1 == iFirst)
                                                    {
                                                        // IndexOf gives -1 when the Uri did not end up in
                                                        // the list, for example after a failed Add. iFirst
                                                        // then stays -1 and the next URL is tried.
                                                        iFirst = wcontact.Urls.IndexOf(var);
                                                    }
                                                }

                                                // The swap works as for phones: the first URL of
                                                // this label set's list takes the earlier same-label
                                                // slot when both indexes were found.
                                                if ((-1 != iFirst) && (-1 != iTarget))
                                                {
                                                    Uri target_temp = wcontact.Urls[iTarget];
                                                    wcontact.Urls[iTarget] = wcontact.Urls[iFirst];
                                                    wcontact.Urls[iFirst] = target_temp;
                                                }
                                            }
                                            else
                                            {
                                                Console.WriteLine("<Urls> failed to get url with label:{0}", labelProperty.ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("<Urls> failed to get url with label:{0}", labelProperty.ToString());
                                    }
                                }
                            }
                        break;
                #endregion

                    // Capabilities without a case here, Gender among them, are only logged. So
                    // this method never writes the gender back to Windows.
                    default:
                        Console.WriteLine("{0}, invalid key:{1}", MethodBase.GetCurrentMethod().Name, item.Key);
                        break;
                }
            }

            // Spouse is written after the loop, whatever Capabilities holds, and only for Google
            // records. An empty spouse writes a Person with an empty name instead of removing the
            // entry. Spouse must be non-null here, because Equals is called on it.
            if (acontact.FromApp == ContactRecord.FromApplication.Google)
            {
                if (acontact.Spouse.Equals(""))
                {
                    wcontact.People["wab:Spouse"] = new Microsoft.Communications.Contacts.Person("");
                }
                else
                {
                    wcontact.People["wab:Spouse"] = new Microsoft.Communications.Contacts.Person(acontact.Spouse);
                }
            }

            // Reaching the end always returns true, including when individual groups were skipped
            // or only logged.
            return true;
        }

        /// This function is to compare and find weather the origianl
        /// ContactRecord is dirty compared to the updated ContactRecord.
        /// 
        /// Syntax
        /// public static bool IsDirty(
        ///      BraraRo.ContactRecord        original,
        ///      BraraRo.ContactRecord        updated
        /// );
        /// 
        /// Parameters
        /// original
        /// 
        /// Type: BraraRo.ContactRecord
        /// The contact of original
        /// 
        /// updated
        /// 
        /// Type: BraraRo.ContactRecord
        /// The contact of updated
        /// 
        /// Remark:
        /// All some field in account is wrote by Alririo's definition.
        /// 
        /// Return Value
        /// Type: bool
        /// True if the updated contact differs from the original. False otherwise.
        public static bool IsDirty(
            ContactRecord    original,
            ContactRecord    updated)
        {
            /*
             * Check the input is valid.
             */
            if (original == null || updated == null)
            {
                throw new ArgumentNullException("Input original or updated is null.");
            }

            // A missing capability map is an argument error here, unlike ContactRecord2WindowContact,
            // which returns false.
            if ((original.Capabilities == null) || (updated.Capabilities == null))
            {
                throw new ArgumentException("The Capabilities of original or updated is null.");
            }

            // Only the updated record's Capabilities are walked, so a group listed only in the
            // original is never compared. Each case either returns true at the first difference,
            // logging the reason at Verbose level, or breaks to the next capability.
            foreach (KeyValuePair<ContactRecord.Capability, ArrayList> item in updated.Capabilities)
            {
                /**
                 * Advance Feature
                 * to find the target key and get the labelpropery
                 */

                switch (item.Key)
                {
                #region ContactRecord.Capability.EmailAddress
                    case ContactRecord.Capability.EmailAddress:
                            // The first test catches one side empty while the other is not. When
                            // either map is null this test is skipped, and the per-label
                            // comparison below receives the null map.
                            if ((original.EmailAddresses != null) && (updated.EmailAddresses != null))
                            {
                                if (((original.EmailAddresses.Count != 0) && (updated.EmailAddresses.Count == 0))
                                    ||
                                    ((original.EmailAddresses.Count == 0) && (updated.EmailAddresses.Count != 0)))
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertWindowContact", 
                                        Level.Verbose, 
                                        "Not equal => original.EmailAddresses.Count: " +
                                        original.EmailAddresses.Count.ToString() +
                                        ", updated.EmailAddresses.Count: " + 
                                        updated.EmailAddresses.Count.ToString());
                                    return true;
                                }
                            }

                            // These values are passed unchanged to EMailEqual. Every source passes
                            // -1, except Outlook, which passes 1 for all three groups.
                            int personalTargetVal = -1;
                            int businessTargetVal = -1;
                            int prederTargetVal = -1;

                            switch (updated.FromApp)
                            {
                                case ContactRecord.FromApplication.Outlook:
                                    personalTargetVal = 1;
                                    businessTargetVal = 1;
                                    prederTargetVal = 1;
                                    break;
                            }

                            bool b_PersonProcced = false;
                            bool b_BusinessProcced = false;
                            bool b_PreferProcced = false;

                            // Label sets are grouped by whether they contain Personal, Business or
                            // Preferred, tested in that order, so {"Personal","Preferred"} falls
                            // in the Personal group. Each group is compared once, using the first
                            // label set seen for it; later sets of the same group are skipped. Any
                            // other set is only logged.
                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                // *************************************************************************
                                // Personal
                                //
                                if (labelProperty.Contains(new LabelProperty(new String[] {"Personal"})))
                                {
                                    if (b_PersonProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.EMailEqual(original.EmailAddresses, updated.EmailAddresses, labelProperty, personalTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.EmailAddresses[Personal] != " +
                                                "updated.EmailAddresses[Personal]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_PersonProcced = true;
                                    }
                                }
                                // *************************************************************************
                                // Business
                                //
                                else if (labelProperty.Contains(new LabelProperty(new String[] {"Business"})))
                                {
                                    if (b_BusinessProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.EMailEqual(original.EmailAddresses, updated.EmailAddresses, labelProperty, businessTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.EmailAddresses[Business] != " +
                                                "updated.EmailAddresses[Business]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_BusinessProcced = true;
                                    }
                                }
                                // *************************************************************************
                                // Prefred
                                //
                                else if (labelProperty.Contains(new LabelProperty(new String[] {"Preferred"})))
                                {
                                    if (b_PreferProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.EMailEqual(original.EmailAddresses, updated.EmailAddresses, labelProperty, prederTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.EmailAddresses[Preferred] != " +
                                                "updated.EmailAddresses[Preferred]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_PreferProcced = true;
                                    }
                                }

                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertWindowContact",
                                        Level.Verbose,
                                        MethodBase.GetCurrentMethod().Name + ", <EmailAddress> invalid label property: " +
                                            labelProperty.ToString());
                                }

                                // The loop ends early once all three groups have been compared,
                                // because any further label set would be skipped anyway.
                                if ((b_PersonProcced != false) && (b_BusinessProcced != false) && (b_PreferProcced != false))
                                {
                                    break;
                                }
                            }
                        break;
                #endregion

                #region ContactRecord.Capability.Name
                    case ContactRecord.Capability.Name:
                            // The name fields are compared in this order: FormattedName; then,
                            // except for Android, Family, Middle, Given, Nickname and Prefix; then
                            // Suffix only when the original is not from AlririoPIM. Generation,
                            // PersonalTitle and Phonetic are never compared. Every comparison goes
                            // through EqualsStringValue.
                            Microsoft.Communications.Contacts.Name updatedName = updated.DefaultName;
                            
                            if (!ConvertWindowContact.EqualsStringValue(
                                original.DefaultName.FormattedName,
                                updatedName.FormattedName))
                            {
                                 TelriRen.Log.WriteLog(
                                     "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " + 
                                                "original.DefaultName.FormattedName: " +
                                                    original.DefaultName.FormattedName +
                                                ", updated.DefaultName.FormattedName: " + 
                                                    updatedName.FormattedName);
                                return true;
                            }

                            // For Android records only FormattedName decides whether the name is
                            // dirty.
                            if (updated.FromApp == ContactRecord.FromApplication.Android)
                            {
                                break;
                            }

                            if (!ConvertWindowContact.EqualsStringValue(
                                original.DefaultName.FamilyName,
                                updatedName.FamilyName))
                            {
                                 TelriRen.Log.WriteLog(
                                     "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " + 
                                                "original.DefaultName.FamilyName: " +
                                                    original.DefaultName.FamilyName +
                                                ", updated.DefaultName.FamilyName: " + 
                                                    updatedName.FamilyName);
                                return true;
                            }

                            if (!ConvertWindowContact.EqualsStringValue(
                                original.DefaultName.MiddleName,
                                updatedName.MiddleName))
                            {
                                 TelriRen.Log.WriteLog(
                                     "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " + 
                                                "original.DefaultName.MiddleName: " +
                                                    original.DefaultName.MiddleName +
                                                ", updated.DefaultName.MiddleName: " + 
                                                    updatedName.MiddleName);
                                return true;
                            }

                            if (!ConvertWindowContact.EqualsStringValue(
                                original.DefaultName.GivenName,
                                updatedName.GivenName))
                            {
                                 TelriRen.Log.WriteLog(
                                     "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " + 
                                                "original.DefaultName.GivenName: " +
                                                    original.DefaultName.GivenName +
                                                ", updated.DefaultName.GivenName: " + 
                                                    updatedName.GivenName);
                                return true;
                            }

                            if (!ConvertWindowContact.EqualsStringValue(
                                original.DefaultName.Nickname,
                                updatedName.Nickname))
                            {
                                 TelriRen.Log.WriteLog(
                                     "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " + 
                                                "original.DefaultName.Nickname: " +
                                                    original.DefaultName.Nickname +
                                                ", updated.DefaultName.Nickname: " + 
                                                    updatedName.Nickname);
                                return true;
                            }


                            if (!ConvertWindowContact.EqualsStringValue(
                                original.DefaultName.Prefix,
                                updatedName.Prefix))
                            {
                                 TelriRen.Log.WriteLog(
                                     "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " + 
                                                "original.DefaultName.Prefix: " +
                                                    original.DefaultName.Prefix +
                                                ", updated.DefaultName.Prefix: " + 
                                                    updatedName.Prefix);
                                return true;
                            }

                        // The Suffix test keys on original.FromApp, whereas the other source tests
                        // in this method key on updated.FromApp.
                        if (ContactRecord.FromApplication.AlririoPIM != original.FromApp)
                        {
                            if (!ConvertWindowContact.EqualsStringValue(
                                original.DefaultName.Suffix,
                                updatedName.Suffix))
                            {
                                 TelriRen.Log.WriteLog(
                                     "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " + 
                                                "original.DefaultName.Suffix: " +
                                                    original.DefaultName.Suffix +
                                                ", updated.DefaultName.Suffix: " + 
                                                    updatedName.Suffix);
                                return true;
                            }
                        }


                        break;
                #endregion

                #region ContactRecord.Capability.PhysicalAddress
                    case ContactRecord.Capability.PhysicalAddress:
                            // Addresses follow the email comparison exactly: the
                            // empty-versus-non-empty test, the same target values, and the same
                            // Personal, Business and Preferred grouping, with PhysicalAddressEqual
                            // doing the comparison.
                            if ((original.Addresses != null) && (updated.Addresses != null))
                            {
                                if (((original.Addresses.Count != 0) && (updated.Addresses.Count == 0))
                                    ||
                                    ((original.Addresses.Count == 0) && (updated.Addresses.Count != 0)))
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertWindowContact", 
                                        Level.Verbose, 
                                        "Not equal => original.Addresses.Count: " +
                                        original.Addresses.Count.ToString() +
                                        ", updated.Addresses.Count: " + 
                                        updated.Addresses.Count.ToString());
                                    return true;
                                }
                            }

                            // C# switch sections share one scope, so these reuse the email case's
                            // variables. They must be assigned here because the email case may not
                            // have run in this iteration.
                            personalTargetVal = -1;
                            businessTargetVal = -1;
                            prederTargetVal = -1;

                            switch (updated.FromApp)
                            {
                                case ContactRecord.FromApplication.Outlook:
                                    personalTargetVal = 1;
                                    businessTargetVal = 1;
                                    prederTargetVal = 1;
                                    break;
                            }

                            b_PersonProcced = false;
                            b_BusinessProcced = false;
                            b_PreferProcced = false;

                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                if (labelProperty.Contains(new LabelProperty(new String[] {"Personal"})))
                                {
                                    if (b_PersonProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhysicalAddressEqual(original.Addresses, updated.Addresses, labelProperty, personalTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.Addresses[Personal] != " +
                                                "updated.Addresses[Personal]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_PersonProcced = true;
                                    }
                                }
                                else if (labelProperty.Contains(new LabelProperty(new String[] {"Business"})))
                                {
                                    if (b_BusinessProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhysicalAddressEqual(original.Addresses, updated.Addresses, labelProperty, businessTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.Addresses[Business] != updated.Addresses[Business]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_BusinessProcced = true;
                                    }
                                }
                                else if (labelProperty.Contains(new LabelProperty(new String[] {"Preferred"})))
                                {
                                    if (b_PreferProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhysicalAddressEqual(original.Addresses, updated.Addresses, labelProperty, prederTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.Addresses[Preferred] != " +
                                                "updated.Addresses[Preferred]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_PreferProcced = true;
                                    }
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertWindowContact",
                                        Level.Verbose,
                                        MethodBase.GetCurrentMethod().Name + ", <PhysicalAddress> invalid label property: " +
                                            labelProperty.ToString());
                                }

                                if ((b_PersonProcced != false) && (b_BusinessProcced != false) && (b_PreferProcced != false))
                                {
                                    break;
                                }
                            }
                        break;
                #endregion

                #region ContactRecord.Capability.IMAddress
                    // IM addresses never make a record dirty, whatever they contain.
                    case ContactRecord.Capability.IMAddress:
                        // Because Outlook doesn't support custom IM Address protocol
                        //   Thus IMAddress doesn't need to be compared
                        break;
                #endregion

                #region ContactRecord.Capability.Date
                    case ContactRecord.Capability.Date:

                        // Dates are not compared for Android or Android2_1 sources.
                        if ((updated.FromApp == ContactRecord.FromApplication.Android) || (updated.FromApp == ContactRecord.FromApplication.Android2_1))
                        {
                            break;
                        }


                        // After the empty-versus-non-empty test, two empty maps count as equal and
                        // end the date comparison.
                        if ((original.Dates != null) && (updated.Dates != null))
                        {
                            if (((original.Dates.Count != 0) && (updated.Dates.Count == 0))
                                ||
                                ((original.Dates.Count == 0) && (updated.Dates.Count != 0)))
                            {
                                TelriRen.Log.WriteLog(
                                    "ConvertWindowContact", 
                                    Level.Verbose, 
                                    "Not equal => original.Dates.Count: " +
                                    original.Dates.Count.ToString() +
                                    ", updated.Dates.Count: " + 
                                    updated.Dates.Count.ToString());
                                return true;
                            }

                            if ((original.Dates.Count == 0) && (updated.Dates.Count == 0))
                            {
                                break;
                            }
                        }

                        LabelProperty IMLabels;
                        {
                            String[] IMLabel = { "wab:Birthday" };
                            IMLabels = new LabelProperty(IMLabel);
                            // A date is compared only when both sides hold the label; a date
                            // present on one side only does not make the record dirty unless the
                            // count test caught it. Birthday is tested before Anniversary, and
                            // neither difference is logged.
                            if (original.Dates.ContainsKey(IMLabels) && updated.Dates.ContainsKey(IMLabels) &&
                                original.Dates[IMLabels] != updated.Dates[IMLabels])
                            {
                                return true;
                            }
                        }

                        {
                            String[] IMLabel = { "wab:Anniversary" };
                            IMLabels = new LabelProperty(IMLabel);
                            if (original.Dates.ContainsKey(IMLabels) && updated.Dates.ContainsKey(IMLabels) &&
                                original.Dates[IMLabels] != updated.Dates[IMLabels])
                            {
                                return true;
                            }
                        }

                        break;
                #endregion

                #region ContactRecord.Capability.PhoneNumber
                    case ContactRecord.Capability.PhoneNumber:
                            // Phones start with the same empty-versus-non-empty test as the other
                            // list fields.
                            if ((original.PhoneNumbers != null) && (updated.PhoneNumbers != null))
                            {
                                if (((original.PhoneNumbers.Count != 0) && (updated.PhoneNumbers.Count == 0))
                                    ||
                                    ((original.PhoneNumbers.Count == 0) && (updated.PhoneNumbers.Count != 0)))
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertWindowContact", 
                                        Level.Verbose, 
                                        "Not equal => original.PhoneNumbers.Count: " +
                                        original.PhoneNumbers.Count.ToString() +
                                        ", updated.PhoneNumbers.Count: " + 
                                        updated.PhoneNumbers.Count.ToString());
                                    return true;
                                }
                            }

                            // The target values are passed unchanged to PhoneNumberEqual. Outlook
                            // uses 2 for home, 3 for work and 1 for the rest. Google uses 0 for
                            // car and general and -1 for the rest. Every other source uses -1
                            // throughout.
                            int homeTargetVal = -1;
                            int homeFaxTargetVal = -1;
                            int mobileTargetVal = -1;
                            int workTargetVal = -1;
                            int workFaxTargetVal = -1;
                            int pagerTargetVal = -1;
                            int carTargetVal = -1;
                            int generalTargetVal = -1;
                            int otherTargetVal = -1;

                            switch (updated.FromApp)
                            {
                                case ContactRecord.FromApplication.Outlook:
                                    homeTargetVal = 2;
                                    homeFaxTargetVal = 1;
                                    mobileTargetVal = 1;
                                    workTargetVal = 3;
                                    workFaxTargetVal = 1;
                                    pagerTargetVal = 1;
                                    carTargetVal = 1;
                                    generalTargetVal = 1;
                                    otherTargetVal = 1;
                                    break;

                                case ContactRecord.FromApplication.Google:
                                    homeTargetVal = -1;
                                    homeFaxTargetVal = -1;
                                    mobileTargetVal = -1;
                                    workTargetVal = -1;
                                    workFaxTargetVal = -1;
                                    pagerTargetVal = -1;
                                    carTargetVal = 0;
                                    generalTargetVal = 0;
                                    otherTargetVal = -1;
                                    break;
                            }

                            bool b_HomeProcced = false;
                            bool b_HomeFaxProcced = false;
                            bool b_MobileProcced = false;
                            bool b_WorkProcced = false;
                            bool b_WorkFaxProcced = false;
                            bool b_PagerProcced = false;
                            bool b_CarProcced = false;
                            bool b_GeneralProcced = false;
                            bool b_OtherProcced = false;

                            // Phone label sets are matched by exact set equality, not containment.
                            // Mobile accepts both {"Personal","Cellular"} and {"Cellular"},
                            // "General" is {"Preferred","Voice"} and "Other" is {"Voice"}. A set
                            // such as {"Business","Cellular"} matches none of them and is only
                            // logged.
                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                if (labelProperty.Equals(new LabelProperty(new String[] {"Personal", "Voice"})))
                                {
                                    if (b_HomeProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhoneNumberEqual(
                                        original.PhoneNumbers,
                                        updated.PhoneNumbers,
                                        labelProperty,
                                        homeTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.PhoneNumbers[Home] != " +
                                                "updated.PhoneNumbers[Home]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_HomeProcced = true;
                                    }
                                }
                                else if (labelProperty.Equals(new LabelProperty(new String[] {"Personal", "Fax"})))
                                {
                                    if (b_HomeFaxProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhoneNumberEqual(
                                        original.PhoneNumbers,
                                        updated.PhoneNumbers,
                                        labelProperty,
                                        homeFaxTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.PhoneNumbers[HomeFax] != " +
                                                "updated.PhoneNumbers[HomeFax]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_HomeFaxProcced = true;
                                    }
                                }
                                else if
                                    (labelProperty.Equals(new LabelProperty(new String[] {"Personal", "Cellular"})) ||
                                     labelProperty.Equals(new LabelProperty(new String[] {"Cellular"})))
                                {
                                    if (b_MobileProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhoneNumberEqual(
                                        original.PhoneNumbers,
                                        updated.PhoneNumbers,
                                        labelProperty,
                                        mobileTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.PhoneNumbers[Mobile] != " +
                                                "updated.PhoneNumbers[Mobile]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_MobileProcced = true;
                                    }
                                }
                                else if (labelProperty.Equals(new LabelProperty(new String[] {"Business", "Voice"})))
                                {
                                    if (b_WorkProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhoneNumberEqual(
                                        original.PhoneNumbers,
                                        updated.PhoneNumbers,
                                        labelProperty,
                                        workTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.PhoneNumbers[Work] != " +
                                                "updated.PhoneNumbers[Work]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_WorkProcced = true;
                                    }
                                }
                                else if (labelProperty.Equals(new LabelProperty(new String[] {"Business", "Fax"})))
                                {
                                    if (b_WorkFaxProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhoneNumberEqual(
                                        original.PhoneNumbers,
                                        updated.PhoneNumbers,
                                        labelProperty,
                                        workFaxTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.PhoneNumbers[WorkFax] != " +
                                                "updated.PhoneNumbers[WorkFax]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_WorkFaxProcced = true;
                                    }
                                }
                                else if (labelProperty.Equals(new LabelProperty(new String[] {"Pager"})))
                                {
                                    if (b_PagerProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhoneNumberEqual(
                                        original.PhoneNumbers,
                                        updated.PhoneNumbers,
                                        labelProperty,
                                        pagerTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.PhoneNumbers[Pager] != " +
                                                "updated.PhoneNumbers[Pager]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_PagerProcced = true;
                                    }
                                }
                                else if (labelProperty.Equals(new LabelProperty(new String[] {"Car"})))
                                {
                                    if (b_CarProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhoneNumberEqual(
                                        original.PhoneNumbers,
                                        updated.PhoneNumbers,
                                        labelProperty,
                                        carTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.PhoneNumbers[Car] != " +
                                                "updated.PhoneNumbers[Car]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_CarProcced = true;
                                    }
                                }
                                else if (labelProperty.Equals(new LabelProperty(new String[] {"Preferred", "Voice"})))
                                {
                                    if (b_GeneralProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhoneNumberEqual(
                                        original.PhoneNumbers,
                                        updated.PhoneNumbers,
                                        labelProperty,
                                        generalTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.PhoneNumbers[General] != " +
                                                "updated.PhoneNumbers[General]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_GeneralProcced = true;
                                    }
                                }
                                else if (labelProperty.Equals(new LabelProperty(new String[] {"Voice"})))
                                {
                                    if (b_OtherProcced)
                                    {
                                        continue;
                                    }

                                    if (!ContactRecord.PhoneNumberEqual(
                                        original.PhoneNumbers,
                                        updated.PhoneNumbers,
                                        labelProperty,
                                        otherTargetVal))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " +
                                                "original.PhoneNumbers[Other] != " +
                                                "updated.PhoneNumbers[Other]");
                                        return true;
                                    }
                                    else
                                    {
                                        b_OtherProcced = true;
                                    }
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertWindowContact",
                                        Level.Verbose,
                                        MethodBase.GetCurrentMethod().Name + ", <PhoneNumber> invalid label property: " +
                                            labelProperty.ToString());
                                }

                                // The loop ends once all nine groups have been compared.
                                if ((b_HomeProcced != false) && (b_HomeFaxProcced != false) && (b_MobileProcced != false) &&
                                    (b_WorkProcced != false) && (b_WorkFaxProcced != false) && (b_PagerProcced != false) &&
                                    (b_CarProcced != false) && (b_GeneralProcced != false) && (b_OtherProcced != false))
                                {
                                    break;
                                }
                            }
                        break;
                #endregion

                #region ContactRecord.Capability.Photo
                    case ContactRecord.Capability.Photo:
                            // Photos start with the empty-versus-non-empty test. After that, image
                            // content is never compared.
                            if ((original.Photos != null) && (updated.Photos != null))
                            {
                                if (((original.Photos.Count != 0) && (updated.Photos.Count == 0))
                                    ||
                                    ((original.Photos.Count == 0) && (updated.Photos.Count != 0)))
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertWindowContact", 
                                        Level.Verbose, 
                                        "Not equal => original.Photos.Count: " +
                                        original.Photos.Count.ToString() +
                                        ", updated.Photos.Count: " + 
                                        updated.Photos.Count.ToString());
                                    return true;
                                }
                            }

                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                // Any label set containing UserTile that the updated record holds
                                // makes the record dirty at once. So while the updated record
                                // keeps a UserTile photo, this capability reports dirty every time
                                // it is listed.
                                if (labelProperty.Contains(new LabelProperty(new String[] {"UserTile"})))
                                {
                                    if (updated.Photos.ContainsKey(labelProperty))
                                    {
                                        return true;
                                    }
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(
                                        "ConvertWindowContact",
                                        Level.Verbose,
                                        MethodBase.GetCurrentMethod().Name + ", <Photo> invalid label property: " +
                                            labelProperty.ToString());
                                }
                            }
                        break;
                #endregion

                #region ContactRecord.Capability.Notes
                    case ContactRecord.Capability.Notes:
                        // Only the first notes entry on each side is compared. A null or empty
                        // list counts as an empty string, so a missing note equals an empty one.
                        ArrayList originList;
                        ArrayList updatedList;

                        original.GetNotesList(null, out originList);
                        updated.GetNotesList(null, out updatedList);

                        String originNotes;
                        String updatedNotes;

                        if (null != originList && originList.Count > 0)
                        {
                            originNotes = (String)originList[0];
                        }
                        else
                        {
                            originNotes = String.Empty;
                        }

                        if (null != updatedList && updatedList.Count > 0)
                        {
                            updatedNotes = (String)updatedList[0];
                        }
                        else
                        {
                            updatedNotes = String.Empty;
                        }

                            if (!ConvertWindowContact.EqualsStringValue(originNotes, updatedNotes))
                            {
                                return true;
                            }
                        break;

                #endregion

                #region ContactRecord.Capability.Mailer
                case ContactRecord.Capability.Mailer:
                    // Mailer is compared only when the updated record comes from AlririoPIM. For
                    // every other source, a changed mailer does not make the record dirty.
                    if ((ContactRecord.FromApplication.AlririoPIM == updated.FromApp) &&
                        !ConvertWindowContact.EqualsStringValue(
                        original.Mailer,
                        updated.Mailer))
                    {
                        return true;
                    }
                        break;
                #endregion

                #region ContactRecord.Capability.Position
                    case ContactRecord.Capability.Position:

                            // Only the first position on each side is compared. A missing position
                            // is replaced by a default Position, so empty and missing lists
                            // compare alike.
                            ArrayList originPosList;
                            ArrayList updatedPosList;

                            original.GetPositionList(null, out originPosList);
                            updated.GetPositionList(null, out updatedPosList);

                            Microsoft.Communications.Contacts.Position oriPos;
                            Microsoft.Communications.Contacts.Position updPos;

                            if (null != originPosList && originPosList.Count > 0)
                            {
                                oriPos = (Microsoft.Communications.Contacts.Position)originPosList[0];
                            }
                            else
                            {
                                oriPos = new Microsoft.Communications.Contacts.Position();
                            }

                            if (null != updatedPosList && updatedPosList.Count > 0)
                            {
                                updPos = (Microsoft.Communications.Contacts.Position)updatedPosList[0];
                            }
                            else
                            {
                                updPos = new Microsoft.Communications.Contacts.Position();
                            }

                            // Which position fields are compared depends on the updated record's
                            // source: JobTitle and Company for Google and the Android sources;
                            // those two plus Office, Department, Organization and Profession for
                            // Outlook (Role is not among them); the whole value through != for
                            // AlririoPIM. Any other source skips the comparison.
                            if ((ContactRecord.FromApplication.Google == updated.FromApp) ||
                                (ContactRecord.FromApplication.Android == updated.FromApp) ||
                                (ContactRecord.FromApplication.Android2_1 == updated.FromApp))
                            {
                                if (!ConvertWindowContact.EqualsStringValue(oriPos.JobTitle, updPos.JobTitle))
                                {
                                    TelriRen.Log.WriteLog(
                                           "ConvertWindowContact", 
                                           Level.Verbose, 
                                           "Not equal => " +
                                               "oriPos.JobTitle: " +
                                               oriPos.JobTitle + ", updPos.JobTitle: " + updPos.JobTitle);
                                   return true;
                                }

                                if (!ConvertWindowContact.EqualsStringValue(oriPos.Company, updPos.Company))
                                {
                                    TelriRen.Log.WriteLog(
                                           "ConvertWindowContact", 
                                           Level.Verbose, 
                                           "Not equal => " +
                                               "oriPos.Company: " +
                                               oriPos.Company + ", updPos.Company: " + updPos.Company);
                                   return true;
                                }
                            }
                            else if (ContactRecord.FromApplication.Outlook == updated.FromApp)
                            {
                                if (!ConvertWindowContact.EqualsStringValue(oriPos.JobTitle, updPos.JobTitle))
                                {
                                    TelriRen.Log.WriteLog(
                                           "ConvertWindowContact", 
                                           Level.Verbose, 
                                           "Not equal => " +
                                               "oriPos.JobTitle: " +
                                               oriPos.JobTitle + ", updPos.JobTitle: " + updPos.JobTitle);
                                   return true;
                                }

                                if (!ConvertWindowContact.EqualsStringValue(oriPos.Company, updPos.Company))
                                {
                                    TelriRen.Log.WriteLog(
                                           "ConvertWindowContact", 
                                           Level.Verbose, 
                                           "Not equal => " +
                                               "oriPos.Company: " +
                                               oriPos.Company + ", updPos.Company: " + updPos.Company);
                                   return true;
                                }

                                if (!ConvertWindowContact.EqualsStringValue(oriPos.Office, updPos.Office))
                                {
                                    TelriRen.Log.WriteLog(
                                           "ConvertWindowContact", 
                                           Level.Verbose, 
                                           "Not equal => " +
                                               "oriPos.Office: " +
                                               oriPos.Office + ", updPos.Office: " + updPos.Office);
                                   return true;
                                }

                                if (!ConvertWindowContact.EqualsStringValue(oriPos.Department, updPos.Department))
                                {
                                    TelriRen.Log.WriteLog(
                                           "ConvertWindowContact", 
                                           Level.Verbose, 
                                           "Not equal => " +
                                               "oriPos.Department: " +
                                               oriPos.Department + ", updPos.Department: " + updPos.Department);
                                   return true;
                                }

                                if (!ConvertWindowContact.EqualsStringValue(oriPos.Organization, updPos.Organization))
                                {
                                    TelriRen.Log.WriteLog(
                                           "ConvertWindowContact", 
                                           Level.Verbose, 
                                           "Not equal => " +
                                               "oriPos.Organization: " +
                                               oriPos.Organization + ", updPos.Organization: " + updPos.Organization);
                                   return true;
                                }

                                if (!ConvertWindowContact.EqualsStringValue(oriPos.Profession, updPos.Profession))
                                {
                                    TelriRen.Log.WriteLog(
                                           "ConvertWindowContact", 
                                           Level.Verbose, 
                                           "Not equal => " +
                                               "oriPos.Profession: " +
                                               oriPos.Profession + ", updPos.Profession: " + updPos.Profession);
                                   return true;
                                }
                            }
                            else if (ContactRecord.FromApplication.AlririoPIM == updated.FromApp)
                            {
                                // For AlririoPIM the two positions are compared as whole values
                                // with the != operator, not field by field through
                                // EqualsStringValue.
                                if (oriPos != updPos)
                                {
                                    TelriRen.Log.WriteLog(
                                           "ConvertWindowContact", 
                                           Level.Verbose, 
                                           "Not equal => " +
                                               "oriPos: " +
                                               oriPos.ToString() + ", updPos: " + updPos.ToString());
                                   return true;
                                }
                            }

                        break;
                #endregion

                #region ContactRecord.Capability.url
                    case ContactRecord.Capability.Url:

                            // When either URL map is null, the case logs and treats the URLs as
                            // unchanged.
                            if ((original.Urls == null) || (updated.Urls == null))
                            {
                                Console.WriteLine("{0}, no Urls", MethodBase.GetCurrentMethod().Name);
                                break;
                            }

                            if ((original.Urls.Count == 0) && (updated.Urls.Count == 0))
                            {
                                break;
                            }

                            // Urls.Count counts label sets, not URLs. For example, an original
                            // holding {Personal} against an updated record holding {Personal} and
                            // {Business} gives 1 against 2, so the record is dirty.
                            if (original.Urls.Count != updated.Urls.Count)
                            {
                                 TelriRen.Log.WriteLog(
                                    "ConvertWindowContact", 
                                            Level.Verbose, 
                                            "Not equal => " + 
                                                "original's url's lable count is " +
                                                    original.Urls.Count +
                                                    ", updated's url's label count is " +
                                                        updated.Urls.Count);
                                return true;
                            }

                            ArrayList valueUrlList = null;
                            ArrayList valueUrlList2 = null;
                            foreach (LabelProperty labelProperty in item.Value)
                            {
                                valueUrlList = null;
                                valueUrlList2 = null;

                                if (original.Urls.ContainsKey(labelProperty) &&
                                    original.Urls.TryGetValue(labelProperty, out valueUrlList))
                                {
                                    if (updated.Urls.ContainsKey(labelProperty) &&
                                        updated.Urls.TryGetValue(labelProperty, out valueUrlList2))
                                    {
                                        // For a label set present on both sides, the number of
                                        // URLs must match before the URLs are compared one by one.
                                        if (valueUrlList2.Count != valueUrlList.Count)
                                        {
                                             TelriRen.Log.WriteLog(
                                                "ConvertWindowContact", 
                                                        Level.Verbose, 
                                                        "Not equal => " + 
                                                            "original's url count is " +
                                                                valueUrlList.Count +
                                                                ", updated's url count is " +
                                                                    valueUrlList2.Count);
                                            return true;
                                        }

                                        // URLs are compared by position, through ToString and
                                        // EqualsStringValue. Case and surrounding whitespace are
                                        // ignored, but order matters: ["a","b"] against ["b","a"]
                                        // is dirty at index 0.
                                        for (int i=0; i<valueUrlList.Count; i++)
                                        {
                                            if (!ConvertWindowContact.EqualsStringValue(valueUrlList[i].ToString(), valueUrlList2[i].ToString()))
                                            {
                                                 TelriRen.Log.WriteLog(
                                                    "ConvertWindowContact", 
                                                            Level.Verbose, 
                                                            "Not equal => " + 
                                                                "original's url " +
                                                                    valueUrlList[i] +
                                                                    ", updated's url " +
                                                                        valueUrlList2[i]);
                                                return true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact",
                                                Level.Verbose,
                                                "Not equal => " +
                                                    "original url has label: " + labelProperty +
                                                        ", updated url does not");
                                        return true;
                                    }
                                }
                                else
                                {
                                    // A label set held only by the updated record is dirty. One
                                    // held by neither side is passed over.
                                    if (updated.Urls.ContainsKey(labelProperty) &&
                                        updated.Urls.TryGetValue(labelProperty, out valueUrlList2))
                                    {
                                        TelriRen.Log.WriteLog(
                                            "ConvertWindowContact",
                                                Level.Verbose,
                                                "Not equal => " +
                                                    "updated url has label: " + labelProperty +
                                                        ", original url does not");
                                        return true;
                                    }
                                }
                            }
                        break;
                #endregion

                    // Gender, Certificate and Revision are only logged and never compared, so a
                    // change to one of them alone does not make the record dirty.
                    case ContactRecord.Capability.Gender:
                    case ContactRecord.Capability.Certificate:
                    case ContactRecord.Capability.Revision:
                    default:
                        TelriRen.Log.WriteLog(
                            "ConvertWindowContact", 
                            Level.Verbose, 
                            MethodBase.GetCurrentMethod().Name + ", invalid key: " + item.Key);
                        break;
                }
            }

            // Spouse is compared only for Google, matching the write-back in
            // ContactRecord2WindowContact.
            if ((updated.FromApp == ContactRecord.FromApplication.Google))
            {
                if (!ConvertWindowContact.EqualsStringValue(
                    original.Spouse,
                    updated.Spouse))
                {
                    return true;
                }
            }

            // False is returned only when no capability check and the Google spouse check found a
            // difference.
            return false;
        }

        /// <summary>
        /// Returns the first Windows address whose label set matches and which equals targetAddress
        /// by ==, or -1. Label matching works as follows: when the Windows entry has more labels,
        /// each of them must appear in labelProperty; otherwise each requested label must appear in
        /// the entry. For example, {"Business","Voice"} matches {"Voice","Business"}, while
        /// {"Voice"} matches neither {"Business","Voice"} nor an entry with no labels.
        /// </summary>
        protected static int FindPhysicalAddressIndex(
            Microsoft.Communications.Contacts.Contact wcontact, 
            Microsoft.Communications.Contacts.PhysicalAddress targetAddress,
            String[] labelProperty)
        {
            for (int cont_index = 0; cont_index < wcontact.Addresses.Count; cont_index++)
            {
                Microsoft.Communications.Contacts.PhysicalAddress address = wcontact.Addresses[cont_index];
                ILabelCollection contact_labels = wcontact.Addresses.GetLabelsAt(cont_index);

                bool isSame = false;

                // The branch picks which side's labels are checked against the other. An inner
                // search that fails ends the outer loop with isSame false.
                if (contact_labels.Count > labelProperty.Length)
                {
                    foreach (String str in contact_labels)
                    {
                        isSame = false;
                        foreach (String var in labelProperty)
                        {
                            if (str == var)
                            {
                                isSame = true;
                                break;
                            }
                        }
                        if (!isSame)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    foreach (String str in labelProperty)
                    {
                        isSame = false;
                        foreach (String var in contact_labels)
                        {
                            if (str == var)
                            {
                                isSame = true;
                                break;
                            }
                        }
                        if (!isSame)
                        {
                            break;
                        }
                    }
                }


                // isSame holds the result of the last label checked. It stays false when no label
                // was checked at all, such as two empty label sets, so such entries never match.
                if (isSame)
                {
                    if (targetAddress == address)
                    {
                        return cont_index;
                    }
                }
            }


            return -1;
        }


        /// <summary>
        /// True exactly when FindPhysicalAddressIndex returned an index within the current address
        /// list.
        /// </summary>
        protected static bool PhysicalAddressAlreadyExist(
            Microsoft.Communications.Contacts.Contact wcontact,
            Microsoft.Communications.Contacts.PhysicalAddress targetAddress,
            String[] labelProperty)
        {
            int index = FindPhysicalAddressIndex(wcontact, targetAddress, labelProperty);

            if (index < 0 || index >= wcontact.Addresses.Count)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Scans every Windows email and returns true on the first one equal to address by ==. The
        /// label argument plays no part in the result.
        /// </summary>
        protected static bool EMailAlreadyExist(
            Microsoft.Communications.Contacts.Contact wcontact,
            Microsoft.Communications.Contacts.EmailAddress address,
            String[] labelProperty)
        {
            for (int cont_index = 0; cont_index < wcontact.EmailAddresses.Count; cont_index++)
            {
                Microsoft.Communications.Contacts.EmailAddress var = wcontact.EmailAddresses[cont_index];

                if (var == address)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans every Windows IM entry and returns true on the first one equal to targetAddress by
        /// ==.
        /// </summary>
        protected static bool IMAddressAlreadyExist(
            Microsoft.Communications.Contacts.Contact wcontact,
            Microsoft.Communications.Contacts.IMAddress targetAddress)
        {
            for (int cont_index = 0; cont_index < wcontact.IMAddresses.Count; cont_index++)
            {
                Microsoft.Communications.Contacts.IMAddress var = wcontact.IMAddresses[cont_index];

                if (targetAddress == var)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same label-matching rule as FindPhysicalAddressIndex. With a null targetPhone,
        /// the first entry with a matching label set is returned, which is how the write-back finds
        /// iTarget. Otherwise the number must also match by ==.
        /// </summary>
        protected static int FindPhoneNumberIndex(
            Microsoft.Communications.Contacts.Contact wcontact, 
            Microsoft.Communications.Contacts.PhoneNumber targetPhone,
            String[] labelProperty)
        {
            for (int cont_index = 0; cont_index < wcontact.PhoneNumbers.Count; cont_index++)
            {
                Microsoft.Communications.Contacts.PhoneNumber address = wcontact.PhoneNumbers[cont_index];
                ILabelCollection contact_labels = wcontact.PhoneNumbers.GetLabelsAt(cont_index);

                bool isSame = false;

                if (contact_labels.Count > labelProperty.Length)
                {
                    foreach (String str in contact_labels)
                    {
                        isSame = false;
                        foreach (String var in labelProperty)
                        {
                            if (str == var)
                            {
                                isSame = true;
                                break;
                            }
                        }
                        if (!isSame)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    foreach (String str in labelProperty)
                    {
                        isSame = false;
                        foreach (String var in contact_labels)
                        {
                            if (str == var)
                            {
                                isSame = true;
                                break;
                            }
                        }
                        if (!isSame)
                        {
                            break;
                        }
                    }
                }


                if (isSame)
                {
                    if (null == targetPhone)
                    {
                        return cont_index;
                    }

                    if (targetPhone == address)
                    {
                        return cont_index;
                    }
                }
            }


            return -1;
        }


        /// <summary>
        /// True exactly when FindPhoneNumberIndex returned an index within the current phone list.
        /// </summary>
        protected static bool PhoneNumberAlreadyExist(
            Microsoft.Communications.Contacts.Contact wcontact,
            Microsoft.Communications.Contacts.PhoneNumber targetPhone,
            String[] labelProperty)
        {
            int index = FindPhoneNumberIndex(wcontact, targetPhone, labelProperty);

            if (index < 0 || index >= wcontact.PhoneNumbers.Count)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same label-matching rule as the other Find helpers. A null targetUri returns
        /// the first matching label set; otherwise Uri.Equals decides.
        /// </summary>
        protected static int FindUrlIndex(
            Microsoft.Communications.Contacts.Contact wcontact,
            Uri targetUri,
            String[] labelProperty)
        {
            for (int cont_index = 0; cont_index < wcontact.Urls.Count; cont_index++)
            {
                Uri address = wcontact.Urls[cont_index] as Uri;
                ILabelCollection contact_labels = wcontact.Urls.GetLabelsAt(cont_index);

                bool isSame = false;

                if (contact_labels.Count > labelProperty.Length)
                {
                    foreach (String str in contact_labels)
                    {
                        isSame = false;
                        foreach (String var in labelProperty)
                        {
                            if (str == var)
                            {
                                isSame = true;
                                break;
                            }
                        }
                        if (!isSame)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    foreach (String str in labelProperty)
                    {
                        isSame = false;
                        foreach (String var in contact_labels)
                        {
                            if (str == var)
                            {
                                isSame = true;
                                break;
                            }
                        }
                        if (!isSame)
                        {
                            break;
                        }
                    }
                }


                if (isSame)
                {
                    if (null == targetUri)
                    {
                        return cont_index;
                    }

                    if (targetUri.Equals(address))
                    {
                        return cont_index;
                    }
                }
            }


            return -1;
        }

        /// <summary>
        /// Looks up the single Windows URL stored for this label set. It returns true only when
        /// that Uri's AbsoluteUri equals targetUrl under the ordinal, case-sensitive comparison of
        /// String.Equals; a missing entry gives false.
        /// </summary>
        protected static bool UrlAlreadyExist(
            Microsoft.Communications.Contacts.Contact wcontact,
            String targetUrl,
            String[] labelProperty)
        {
            Uri uri = wcontact.Urls[labelProperty];
            if (null == uri)
            {
                return false;
            }

            if (!String.IsNullOrEmpty(uri.AbsoluteUri))
            {
                if (uri.AbsoluteUri.Equals(targetUrl))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// null and empty count as the same value. Otherwise both strings are trimmed and compared
        /// case-insensitively with the invariant culture. For example, " Ann " equals "ann", null
        /// equals "", and "" does not equal "x".
        /// </summary>
        protected static bool EqualsStringValue(String strValue1, String strValue2)
        {
            if (String.IsNullOrEmpty(strValue1) && String.IsNullOrEmpty(strValue2))
            {
                return true;
            }

            if (!String.IsNullOrEmpty(strValue1) && !String.IsNullOrEmpty(strValue2))
            {
                strValue1 = strValue1.Trim();
                strValue2 = strValue2.Trim();

                return strValue1.Equals(strValue2, StringComparison.InvariantCultureIgnoreCase);
            }

            return false;
        }

        /// <summary>
        /// Writes each Windows collection to the console in a fixed order (email, names, addresses,
        /// IM, dates, phones, photos, notes, mailer, positions, gender), noting a null collection
        /// instead of its entries.
        /// </summary>
        public static void ShowWindowContact(Microsoft.Communications.Contacts.Contact wcontact)
        {
            Console.WriteLine("================= {0} =================", MethodBase.GetCurrentMethod().Name);

            //list EMailAddress
            if (wcontact.EmailAddresses != null)
            {
                Console.WriteLine("EMail, size:{0}", wcontact.EmailAddresses.Count);
                for (int i = 0; i < wcontact.EmailAddresses.Count; i++)
                {
                    Microsoft.Communications.Contacts.EmailAddress email = wcontact.EmailAddresses[i];
                    Console.WriteLine("[" + i + ", type:" + email.AddressType + ", addr:" + email.Address);
                }
            }
            else
            {
                Console.WriteLine("EMail, is null");
            }

            //list Name
            if (wcontact.Names != null)
            {
                Console.WriteLine("Name, size:{0}", wcontact.Names.Count);
                for (int i = 0; i < wcontact.Names.Count; i++)
                {
                    Microsoft.Communications.Contacts.Name name = wcontact.Names[i];
                    Console.WriteLine("format name = {0}", name.FormattedName);
                    Console.WriteLine("family name = {0}", name.FamilyName);
                    Console.WriteLine("given  name = {0}", name.GivenName);
                    Console.WriteLine("middle name = {0}", name.MiddleName);
                    Console.WriteLine("prefix = {0}", name.Prefix);
                    Console.WriteLine("suffix = {0}", name.Suffix);
                    Console.WriteLine("phonetic = {0}", name.Phonetic);
                    Console.WriteLine("personal title = {0}", name.PersonalTitle);
                    Console.WriteLine("generation = {0}", name.Generation);
                }
            }
            else
            {
                Console.WriteLine("Name, is null");
            }


            //list PhysicalAddress
            if (wcontact.Addresses != null)
            {
                Console.WriteLine("PhysicalAddress, size:{0}", wcontact.Addresses.Count);
                for (int i = 0; i < wcontact.Addresses.Count; i++)
                {
                    Microsoft.Communications.Contacts.PhysicalAddress address = wcontact.Addresses[i];
                    Console.WriteLine("{0}, addr:{1}", i, ContactRecord.TranslatePhysicalAddressToString(address));
                }
            }
            else
            {
                Console.WriteLine("PhysicalAddress, is null");
            }

            //list IMAdress
            if (wcontact.IMAddresses != null)
            {
                Console.WriteLine("IMAddress, size:{0}", wcontact.IMAddresses.Count);

                for (int i = 0; i < wcontact.IMAddresses.Count; i++)
                {
                    Microsoft.Communications.Contacts.IMAddress imaddress = wcontact.IMAddresses[i];
                    Console.WriteLine("[" + i + "], prpl:" + imaddress.Protocol + ", addr:" + imaddress.Handle);
                }
            }
            else
            {
                Console.WriteLine("IMAddress, is null");
            }

            //list Date
            if (wcontact.Dates != null)
            {
                Console.WriteLine("Date, size:{0}", wcontact.Dates.Count);
                for (int i = 0; i < wcontact.Dates.Count; i++)
                {
                    // The cast assumes every date entry has a value. A null entry would throw
                    // here, unlike the guarded read in WindowContact2ContactRecord.
                    DateTime date = (DateTime)wcontact.Dates[i];
                    Console.WriteLine("{0}, date:{1}", i, date);
                }
            }
            else
            {
                Console.WriteLine("Date, is null");
            }

            //list PhoneNumber
            if (wcontact.PhoneNumbers != null)
            {
                Console.WriteLine("PhoneNumber, size:{0}", wcontact.PhoneNumbers.Count);
                for (int i = 0; i < wcontact.PhoneNumbers.Count; i++)
                {
                    Microsoft.Communications.Contacts.PhoneNumber phone = wcontact.PhoneNumbers[i];
                    Console.WriteLine("[" + i + ", phone:" + phone.Number + ", alter:" + phone.Alternate);
                }
            }
            else
            {
                Console.WriteLine("PhoneNumber, is null");
            }

            //list Photo
            if (wcontact.Photos != null)
            {
                Console.WriteLine("Photo, size:{0}", wcontact.Photos.Count);
                for (int i = 0; i < wcontact.Photos.Count; i++)
                {
                    Microsoft.Communications.Contacts.Photo photo = wcontact.Photos[i];
                    Console.WriteLine("[" + i + ", url" + photo.Url + ", type:" + photo.ValueType);
                }
            }
            else
            {
                Console.WriteLine("Photo, is null");
            }

            //Show Notes
            Console.WriteLine("Notes, {0}", wcontact.Notes);

            //Show Mailer
            Console.WriteLine("Mailer, {0}", wcontact.Mailer);

            //list Position
            if (wcontact.Positions != null)
            {
                Console.WriteLine("Position, size:{0}", wcontact.Positions.Count);
                for (int i = 0; i < wcontact.Positions.Count; i++)
                {
                    Microsoft.Communications.Contacts.Position pos = wcontact.Positions[i];
                    Console.WriteLine("{0} company = {1}", i, pos.Company);
                    Console.WriteLine("{0} department = {1}", i, pos.Department);
                    Console.WriteLine("{0} job title = {1}", i, pos.JobTitle);
                    Console.WriteLine("{0} office = {1}", i, pos.Office);
                    Console.WriteLine("{0} organization = {1}", i, pos.Organization);
                    Console.WriteLine("{0} profession = {1}", i, pos.Profession);
                    Console.WriteLine("{0} role = {1}", i, pos.Role);
                }
            }
            else
            {
                Console.WriteLine("Position, is null");
            }

            //Show Gender
            Console.WriteLine("Gender, {0}", wcontact.Gender);
        }

        /// <summary>
        /// Converts the record into a fresh Windows contact and prints it, or prints a failure line
        /// when the conversion returns false. It then waits for a line of console input before
        /// returning.
        /// </summary>
        public static void ContactRecord2WindowContactTest(ContactRecord acontact)
        {
            Microsoft.Communications.Contacts.Contact wcontact = new Microsoft.Communications.Contacts.Contact();

            if (ContactRecord2WindowContact(acontact, ref wcontact))
            {
                ShowWindowContact(wcontact);
            }
            else
            {
                Console.WriteLine("Failed to convert the contact record to window contact");
            }

            System.Console.ReadLine();
        }
    }
}
