/*
 * Holds one contact for sync and lets callers add, compare, merge, back up and print it. Each
 * field group lives in a lazily created dictionary from a label to its entries. The Capabilities
 * map records which labels each group uses, and Merge walks that map to decide what to copy. Every
 * Add and Get list method first registers its label there, then stores or returns the live list,
 * so the two maps stay in step. The static Equal helpers compare two dictionaries of one group,
 * optionally only the first N entries. FromApp changes how names, notes and positions are matched
 * and merged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Communications.Contacts;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace BraraRo
{
    /// <summary>
    /// Transfer object passed between sync endpoints. It implements the engine's merge-and-key
    /// contract through Merge(object) and KeyField below, and it has no explicit constructor: every
    /// collection is created on first access by its property.
    /// </summary>
    public class ContactRecord : SyncEngine.ITransferClass
    {
        /// <summary>
        /// Source program of the record. Equals, Merge, AddPosition and KeyField branch on it to
        /// choose matching and merge rules. UNDEFINED is the default value of a new record's
        /// FromApp field.
        /// </summary>
        public enum FromApplication
        {
            UNDEFINED,
            AlririoPIM,
            Outlook,
            Google,
            Android,
            Android2_1,
            /// <summary>
            /// Alias that shares Outlook's numeric value, so a record tagged Outlook2007 takes
            /// every Outlook branch.
            /// </summary>
            Outlook2007 = Outlook
        }

        /// <summary>
        /// Keys of the Capabilities map, one per field group. Merge handles EmailAddress, Name,
        /// PhysicalAddress, IMAddress, Date, PhoneNumber, Photo, Notes, Mailer and Position. Any
        /// other key, such as Gender, Revision, Url or Certificate, reaches its default branch and
        /// is only logged.
        /// </summary>
        public enum Capability
        {
            PhysicalAddress = 0,
            EmailAddress = 1,
            IMAddress = 2,
            Date = 3,
            PhoneNumber = 4,
            Photo = 5,
            Name = 6,
            Notes = 7,
            Mailer = 8,
            Gender = 9,
            Position = 10,
            Certificate = 11,
            Revision = 12,
            Url = 13
        }

        /// <summary>
        /// Module tag passed with every log entry this class writes.
        /// </summary>
        private const string contactRecordModuleName = "ContactRecord";

        /// <summary>
        /// Null until the Revision setter runs, so a record that never had a revision reads back as
        /// null rather than a default date.
        /// </summary>
        private System.Nullable<DateTime> _revision = null;
        public string Spouse = "";
        public List<string> NicknameList = new List<string>();

        /// <summary>
        /// Label for work positions. GetPositionList falls back to it when given no label, and
        /// GetContactRecordDifferenceInfo reuses it as the business label for email, phone and
        /// address lookups.
        /// </summary>
        public const string DefaultPositionLabel = "Business";
        /// <summary>
        /// Notes always go under this label, because AddNotes and Merge both request the notes list
        /// with a null label.
        /// </summary>
        public const string DefaultNotesLabel = "DefaultNotes";

        /// <summary>
        /// IM addresses with no label are filed under this label, and IMAddressEqual and Merge
        /// consult only this label, so IM entries under other labels are skipped there.
        /// </summary>
        public const string DefaultIMAddressLabel = "DefaultIMAddressLabel";
        public const string DefaultContactName = "ContactName";

        /// <summary>
        /// Backing store for Capabilities, created on first use.
        /// </summary>
        private Dictionary<Capability, ArrayList> _capabilitiesDictionary;
        /// <summary>
        /// Maps each capability to the labels under which this record holds data. Merge enumerates
        /// this map to decide what to copy. Keep it in step with the data dictionaries: a label
        /// stored in a data dictionary but missing here is never merged.
        /// </summary>
        public Dictionary<Capability, ArrayList> Capabilities
        {
            get
            {
                if (_capabilitiesDictionary == null)
                {
                    _capabilitiesDictionary = new Dictionary<Capability, ArrayList>();
                }
                return _capabilitiesDictionary;
            }
        }

        /// <summary>
        /// Backing store for PhoneNumbers, created on first use.
        /// </summary>
        private Dictionary<LabelProperty, ArrayList> _phoneDictionary;
        /// <summary>
        /// Phone numbers grouped by label, each value an ArrayList of PhoneNumber kept in insertion
        /// order. Adding through AddPhoneNumber keeps Capabilities in step; writing to this
        /// dictionary directly does not.
        /// </summary>
        public Dictionary<LabelProperty, ArrayList> PhoneNumbers
        {
            get
            {
                if (_phoneDictionary == null)
                {
                    _phoneDictionary = new Dictionary<LabelProperty, ArrayList>();
                }
                return _phoneDictionary;
            }
        }

        /// <summary>
        /// Backing store for Addresses, created on first use.
        /// </summary>
        private Dictionary<LabelProperty, ArrayList> _addressDictionary;
        /// <summary>
        /// Postal addresses grouped by label, each value an ArrayList of PhysicalAddress.
        /// AddPhysicalAddress drops blank entries and entries whose text form already appears under
        /// the same label.
        /// </summary>
        public Dictionary<LabelProperty, ArrayList> Addresses
        {
            get
            {
                if (_addressDictionary == null)
                {
                    _addressDictionary = new Dictionary<LabelProperty, ArrayList>();
                }
                return _addressDictionary;
            }
        }

        /// <summary>
        /// Backing stores for the remaining groups, each created by its property or method on first
        /// use. Photos and dates hold one value per label, while the other groups hold an ArrayList
        /// per label.
        /// </summary>
        private Dictionary<LabelProperty, ArrayList> _emailDictionary;
        private Dictionary<LabelProperty, ArrayList> _imDictionary;
        private Dictionary<LabelProperty, ArrayList> _nameDictionary;
        private Dictionary<LabelProperty, Photo> _photoDictionary;
        private Dictionary<LabelProperty, DateTime> _dateDictionary;
        private Dictionary<LabelProperty, ArrayList> _urlDictionary;
        private Dictionary<LabelProperty, ArrayList> _positionDictionary;     //Position
        private Dictionary<LabelProperty, ArrayList> _notesDictionary;         //Merdeka
        /// <summary>
        /// vCard properties that the record has no group for. Backup writes the record through
        /// VCard21.
        /// </summary>
        private List<VCard21._Property> _unsupportedFields;

        private string _contactId;
        private string _mailer;
        private Gender _gender;

        /// <summary>
        /// Source program of this record. It is public and is not changed by any method here, and
        /// Merge reads the target's value to choose merge rules.
        /// </summary>
        public FromApplication FromApp;

        /// <summary>
        /// Reads DefaultName only for its side effect, which guarantees _nameDictionary exists and
        /// holds a DefaultName entry before it is returned.
        /// </summary>
        public Dictionary<LabelProperty, ArrayList> Names
        {
            get
            {
                Name name = this.DefaultName;   // to make sure _nameDictionary is not null
                return _nameDictionary;
            }
        }

        /// <summary>
        /// Returns the Name at index 0 of the "DefaultName" list, creating the dictionary, the list
        /// and an empty Name as needed. Reading it can therefore change the record, yet it never
        /// registers Capability.Name; only the setter does that.
        /// </summary>
        public Name DefaultName
        {
            get
            {
                string[] tempLabel = new string[] { "DefaultName" };
                LabelProperty labelProperty = new LabelProperty(tempLabel);
                if (_nameDictionary == null)
                {
                    _nameDictionary = new Dictionary<LabelProperty, ArrayList>();
                }

                Name name = null;

                bool isContinue = false;
                ArrayList list;
                // The dictionary key is a new LabelProperty each call, so the lookup depends on
                // LabelProperty's own equality and hash code.
                if (_nameDictionary.ContainsKey(labelProperty) &&
                    _nameDictionary.TryGetValue(labelProperty, out list))
                {
                    // A snapshot of the list is taken only to read the first element's type.
                    Array values = list.ToArray();

                    if (values.Length > 0)
                    {
                        if (values.GetValue(0) is Name)
                        {
                            name = (Name)values.GetValue(0);
                            isContinue = true;
                        }
                        else
                        {
                            // A non-Name at index 0 is dropped. If the list then has a Name at the
                            // new index 0, it is not reused, because isContinue stays false and a
                            // fresh empty Name is inserted in front of it.
                            list.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    list = new ArrayList();
                    _nameDictionary.Add(labelProperty, list);
                }

                if (isContinue == false)
                {
                    // An empty NameBuilder cast to Name gives a name with no parts. The caller
                    // gets that instance, and it is also stored at index 0.
                    name = (Name)new NameBuilder("");
                    list.Insert(0, name);
                }

                return name;
            }
            // Replaces index 0 of the "DefaultName" list with the given value and registers
            // Capability.Name with the "DefaultName" label, which is what lets Merge copy the
            // name.
            set
            {
                if (_nameDictionary == null)
                {
                    // Reading the getter creates the dictionary and the list, so the lookup below
                    // finds an existing list.
                    Name name = DefaultName;
                }
                if (_nameDictionary == null)
                {
                    TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, "[setDefaultName] Error!! the _nameDictionary is null");
                    return;
                }

                string[] tempLabel = new string[] { "DefaultName" };
                LabelProperty labelProperty = new LabelProperty(tempLabel);

                ArrayList arr;
                // The Contains check stops a second "DefaultName" label being added on repeated
                // sets.
                if (Capabilities.ContainsKey(Capability.Name) &&
                    Capabilities.TryGetValue(Capability.Name, out arr))
                {
                    if (arr.Contains(labelProperty) == false)
                    {
                        arr.Add(labelProperty);
                    }
                }
                else
                {
                    arr = new ArrayList();
                    Capabilities.Add(Capability.Name, arr);
                    arr.Add(labelProperty);
                }

                ArrayList list;
                if (_nameDictionary.ContainsKey(labelProperty) &&
                    _nameDictionary.TryGetValue(labelProperty, out list))
                {
                    Array values = list.ToArray();
                    if (values.Length > 0)
                    {
                        // Only index 0 is removed before the insert, so any other names in the
                        // list keep their places after the default name.
                        list.RemoveAt(0);
                    }
                    list.Insert(0, value);
                }
                else
                {
                    // Logged at Status level even though the message says Error.
                    TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Status, "[setDefaultName] Error!! the related list for DefaultName is null in the _nameDictionary");
                }
            }
        }

        /// <summary>
        /// One date per label; AddDate replaces an earlier date under the same label.
        /// </summary>
        public Dictionary<LabelProperty, DateTime> Dates
        {
            get
            {
                if (_dateDictionary == null)
                {
                    _dateDictionary = new Dictionary<LabelProperty, DateTime>();
                }
                return _dateDictionary;
            }
        }

        /// <summary>
        /// IM addresses grouped by label. Null-label adds do not store anything here, because
        /// AddIMAddress returns after registering the default label.
        /// </summary>
        public Dictionary<LabelProperty, ArrayList> IMAddresses
        {
            get
            {
                if (_imDictionary == null)
                {
                    _imDictionary = new Dictionary<LabelProperty, ArrayList>();
                }
                return _imDictionary;
            }
        }

        /// <summary>
        /// Email addresses grouped by label, each value an ArrayList of EmailAddress in insertion
        /// order.
        /// </summary>
        public Dictionary<LabelProperty, ArrayList> EmailAddresses
        {
            get
            {
                if (_emailDictionary == null)
                {
                    _emailDictionary = new Dictionary<LabelProperty, ArrayList>();
                }
                return _emailDictionary;
            }
        }

        /// <summary>
        /// One photo per label. GetDefaultPhotoPath reads only the "UserTile" label.
        /// </summary>
        public Dictionary<LabelProperty, Photo> Photos
        {
            get
            {
                if (_photoDictionary == null)
                {
                    _photoDictionary = new Dictionary<LabelProperty, Photo>();
                }
                return _photoDictionary;
            }
        }

        /// <summary>
        /// Assigning null makes the next read generate a new id. Once read, the same id is returned
        /// until it is assigned again.
        /// </summary>
        public string ContactID
        {
            get
            {
                if (_contactId == null)
                {
                    // Guid.NewGuid gives a fresh id, so every unset contact gets a distinct
                    // string.
                    _contactId = System.Guid.NewGuid().ToString();
                }
                return _contactId;
            }
            set { _contactId = value; }
        }

        /// <summary>
        /// Work positions grouped by label, filled through GetPositionList, which defaults to the
        /// "Business" label.
        /// </summary>
        public Dictionary<LabelProperty, ArrayList> Positions                 //Position
        {
            get
            {
                if (_positionDictionary == null)
                {
                    _positionDictionary = new Dictionary<LabelProperty, ArrayList>();
                }
                return _positionDictionary;
            }
        }

        /// <summary>
        /// Plain string value. The setter also registers Capability.Mailer under "DefaultMailer" so
        /// that Merge will copy it. Setting null or empty still registers the capability, but Merge
        /// copies only a non-empty mailer.
        /// </summary>
        public string Mailer
        {
            get { return _mailer; }
            set
            {
                // Fixed label used only to mark the capability; the value itself is kept in
                // _mailer, not in any dictionary.
                string[] tempLabel = new string[] { "DefaultMailer" };
                LabelProperty labelProperty = new LabelProperty(tempLabel);

                ArrayList arr;
                if (Capabilities.ContainsKey(Capability.Mailer) &&
                    Capabilities.TryGetValue(Capability.Mailer, out arr))
                {
                    if (arr.Contains(labelProperty) == false)
                    {
                        arr.Add(labelProperty);
                    }
                }
                else
                {
                    arr = new ArrayList();
                    Capabilities.Add(Capability.Mailer, arr);
                    arr.Add(labelProperty);
                }

                _mailer = value;
            }
        }

        public Dictionary<LabelProperty, ArrayList> Notes            //Merdeka
        {
            get
            {
                if (_notesDictionary == null)
                {
                    _notesDictionary = new Dictionary<LabelProperty, ArrayList>();
                }
                return _notesDictionary;
            }
        }

        /// <summary>
        /// Setting the gender registers Capability.Gender under "DefaultGender". Merge treats that
        /// key as invalid and logs it, so gender is not carried across a merge.
        /// </summary>
        public Gender Gender
        {
            get { return _gender; }
            set
            {
                string[] tempLabel = new string[] { "DefaultGender" };
                LabelProperty labelProperty = new LabelProperty(tempLabel);

                ArrayList arr;
                if (Capabilities.ContainsKey(Capability.Gender) &&
                    Capabilities.TryGetValue(Capability.Gender, out arr))
                {
                    if (arr.Contains(labelProperty) == false)
                    {
                        arr.Add(labelProperty);
                    }
                }
                else
                {
                    arr = new ArrayList();
                    Capabilities.Add(Capability.Gender, arr);
                    arr.Add(labelProperty);
                }

                _gender = value;
            }
        }

        /// <summary>
        /// Setting registers Capability.Revision under "DefaultRevision", even when the value is
        /// null. Merge logs Revision as an invalid key, so the revision is not merged.
        /// </summary>
        public DateTime? Revision
        {
            get { return _revision; }
            set
            {
                string[] tempLabel = new string[] { "DefaultRevision" };
                LabelProperty labelProperty = new LabelProperty(tempLabel);

                ArrayList arr;
                if (Capabilities.ContainsKey(Capability.Revision) &&
                    Capabilities.TryGetValue(Capability.Revision, out arr))
                {
                    if (arr.Contains(labelProperty) == false)
                    {
                        arr.Add(labelProperty);
                    }
                }
                else
                {
                    arr = new ArrayList();
                    Capabilities.Add(Capability.Revision, arr);
                    arr.Add(labelProperty);
                }

                _revision = value;
            }

        }

        /// <summary>
        /// Web addresses as strings grouped by label. UrlEqual reads one label's list, chosen by
        /// its protocol argument.
        /// </summary>
        public Dictionary<LabelProperty, ArrayList> Urls
        {
            get
            {
                if (_urlDictionary == null)
                {
                    _urlDictionary = new Dictionary<LabelProperty, ArrayList>();
                }
                return _urlDictionary;
            }
        }

        /// <summary>
        /// Created on first access and returned live, so callers add to it directly.
        /// </summary>
        public List<VCard21._Property> UnsupportedFields
        {
            get
            {
                if (_unsupportedFields == null)
                {
                    _unsupportedFields = new List<VCard21._Property>();
                }
                return _unsupportedFields;
            }
        }

        #region Add operation.

        /// <summary>
        /// Reports whether an address should be treated as already present in addressList. Each
        /// entry is compared through its TranslatePhysicalAddressToString text, trimmed and
        /// compared case-insensitively, so "1 Main St" and "1 MAIN ST " match.
        /// </summary>
        public bool PhysicalAddressExist(ArrayList addressList, PhysicalAddress physicalAddress)
        {
            string orginStr = TranslatePhysicalAddressToString(physicalAddress).Trim();
            string newStr = string.Empty;

            // An address with no text counts as present, so AddPhysicalAddress never stores a
            // blank address.
            if (string.IsNullOrEmpty(orginStr))
            {
                return true;
            }

            for (int i = 0; i < addressList.Count; ++i)
            {
                // Every element is cast to PhysicalAddress, so the list must hold only that type.
                newStr = TranslatePhysicalAddressToString((PhysicalAddress)addressList[i]).Trim();
                if (string.Equals(newStr, orginStr, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }   //END:: PhysicalAddressExist

        /// <summary>
        /// For PhysicalAddress
        /// </summary>
        /// <param name="label"></param>
        /// <param name="physicalAddress"></param>
        public void AddPhysicalAddress(LabelProperty label, PhysicalAddress physicalAddress)
        {
            // Registers the label under Capability.PhysicalAddress before storing, which Merge
            // depends on. A null label still creates the capability entry, after which the method
            // returns without storing anything.
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.PhysicalAddress) &&
                Capabilities.TryGetValue(Capability.PhysicalAddress, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.PhysicalAddress, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (label == null)
            {
                return;
            }

            ArrayList addressList;
            // Gets or creates the label's list. The new list is added to Addresses before the
            // duplicate test, so even a rejected address leaves an empty list under its label.
            if (Addresses.ContainsKey(label) == false ||
                Addresses.TryGetValue(label, out addressList) == false)
            {
                addressList = new ArrayList();
                Addresses.Add(label, addressList);
            }

            // Drops blank addresses and ones whose text equals an existing entry under this label;
            // entries under other labels are not checked.
            if (PhysicalAddressExist(addressList, physicalAddress))
            {
                return;
            }

            addressList.Add(physicalAddress);
        }

        public void AddEmailAddress(LabelProperty label, EmailAddress emailAddress)
        {
            // Same registration rule as the other Add methods: capability first, then data, and a
            // null label stores nothing.
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.EmailAddress) &&
                Capabilities.TryGetValue(Capability.EmailAddress, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.EmailAddress, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (label == null)
            {
                return;
            }

            ArrayList addressList;
            if (EmailAddresses.ContainsKey(label) == false ||
                EmailAddresses.TryGetValue(label, out addressList) == false)
            {
                addressList = new ArrayList();
                EmailAddresses.Add(label, addressList);
            }

            foreach (EmailAddress email in addressList)
            {
                if (email.Address == emailAddress.Address)
                {
                    return;
                }
            }
            addressList.Add(emailAddress);
        }

        public void AddIMAddress(LabelProperty label, IMAddress imAddress)
        {
            // Marks that the caller gave no label. In that case the default IM label is registered
            // in Capabilities, but the address is not stored.
            bool DefaultLabelFlag = false;
            if (label == null)
            {
                DefaultLabelFlag = true;
                string[] tempLabel = new string[] { DefaultIMAddressLabel };     //v2.1 Scenario.39
                label = new LabelProperty(tempLabel);    //v2.1 Scenario.39
            }

            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.IMAddress) &&
                Capabilities.TryGetValue(Capability.IMAddress, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.IMAddress, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (DefaultLabelFlag == true)
            {
                return;
            }

            ArrayList addressList;
            if (IMAddresses.ContainsKey(label) == false ||
                IMAddresses.TryGetValue(label, out addressList) == false)
            {
                addressList = new ArrayList();
                IMAddresses.Add(label, addressList);
            }

            // ArrayList.Contains uses the element's Equals, so duplicate detection follows
            // IMAddress equality.
            if (addressList.Contains(imAddress) == false)
            {
                addressList.Add(imAddress);
            }

        }

        public void AddPhoneNumber(LabelProperty label, PhoneNumber phoneNumber)
        {
            // Registers the phone label under Capability.PhoneNumber; a null label stops after
            // registration.
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.PhoneNumber) &&
                Capabilities.TryGetValue(Capability.PhoneNumber, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.PhoneNumber, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (label == null)
            {
                return;
            }

            ArrayList phoneList;
            if (PhoneNumbers.ContainsKey(label) == false ||
                PhoneNumbers.TryGetValue(label, out phoneList) == false)
            {
                phoneList = new ArrayList();
                PhoneNumbers.Add(label, phoneList);
            }

            // Duplicates are found through PhoneNumber's Equals, within this label only.
            if (phoneList.Contains(phoneNumber) == false)
            {
                phoneList.Add(phoneNumber);
            }
        }

        public void AddPhoto(LabelProperty label, Photo photo)
        {
            // A photo replaces any earlier photo under the same label; a null label stops after
            // registration.
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.Photo) &&
                Capabilities.TryGetValue(Capability.Photo, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.Photo, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (label == null)
            {
                return;
            }

            // The old photo is removed before the new one is checked. A new photo with neither
            // data nor a URL therefore clears the label's photo instead of keeping the old one.
            if (Photos.ContainsKey(label))
            {
                Photos.Remove(label);
            }

            // A photo is stored when its Value has a non-zero length. Otherwise it is stored only
            // if its Url converts to a non-empty string.
            if (photo.Value != null && 0 != photo.Value.Length)
            {
                Photos.Add(label, photo);
                return;
            }
            if (null != photo.Url && string.IsNullOrEmpty(photo.Url.ToString()) == false)
            {
                Photos.Add(label, photo);
                return;
            }
        }

        public void AddDate(LabelProperty label, DateTime bday)
        {
            // Registers the date label under Capability.Date; a null label stops after
            // registration.
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.Date) &&
                Capabilities.TryGetValue(Capability.Date, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.Date, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (label == null)
            {
                return;
            }
            // One date per label, so a second call with the same label overwrites, for example a
            // later birthday replaces the earlier one.
            if (Dates.ContainsKey(label))
            {
                Dates.Remove(label);
            }
            Dates.Add(label, bday);
        }

        public void AddUrl(LabelProperty label, string url)
        {
            // Registers the URL label under Capability.Url; a null label stops after registration.
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.Url) &&
                Capabilities.TryGetValue(Capability.Url, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.Url, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (label == null)
            {
                return;
            }

            ArrayList urlList;
            if (Urls.ContainsKey(label) == false ||
                Urls.TryGetValue(label, out urlList) == false)
            {
                urlList = new ArrayList();
                Urls.Add(label, urlList);
            }

            // String Contains is ordinal and case-sensitive, so URLs that differ only in case are
            // both kept.
            if (urlList.Contains(url) == false)
            {
                urlList.Add(url);
            }
        }

        public void AddNotes(LabelProperty label, string strNotes)     //Merdeka
        {
            ArrayList notesList;
            // GetNotesList with null registers Capability.Notes under DefaultNotesLabel and
            // returns the live list, which this method then appends to.
            GetNotesList(null, out notesList);

            // An empty note is skipped only when the list has no notes yet. After the first note,
            // an empty string can still be added once.
            if (notesList.Count == 0 && string.IsNullOrEmpty(strNotes))
            {
                return;
            }

            // Exact string match prevents the same note text being added twice.
            if (notesList.Contains(strNotes) == false)
            {
                notesList.Add(strNotes);
            }
        }

        /// <summary>
        ///  get information (company、department、jobtitle、office、organization、profession、role) of work can be empty 
        /// </summary>
        /// <param name="label"></param>
        public void AddPosition(LabelProperty label, Microsoft.Communications.Contacts.Position position)
        {
            // GetPositionList swaps a null label for "Business" and registers Capability.Position
            // before returning the live list.
            ArrayList positionList;
            GetPositionList(label, out positionList);
            // An all-default Position is not stored as the first entry. After some entry exists it
            // goes through the duplicate check below like any other.
            if (positionList.Count == 0 && default(Position).Equals(position))
            {
                return;
            }

            bool existed = false;
            foreach (Position existing in positionList)
            {
                // For Android and Google sources a position counts as a duplicate when Company and
                // JobTitle both match, whatever its other fields hold.
                if (FromApp == FromApplication.Android || FromApp == FromApplication.Android2_1 || FromApp == FromApplication.Google)
                {
                    if (position.Company != existing.Company)
                        continue;
                    if (position.JobTitle != existing.JobTitle)
                        continue;

                    // duplicated
                    existed = true;
                    break;
                }
                else if (position != existing)
                {
                    existed = true;
                    break;
                }
            }

            if (!existed)
                positionList.Add(position);
        }

        #endregion Add operation.

        #region Find operation.

        /// <summary>
        /// Searches every label's list for a number equal to strValue, ignoring case. Entries with
        /// empty numbers are skipped, and a null or empty strValue or a null dictionary gives
        /// false.
        /// </summary>
        public bool FindPhoneNumber(string strValue, Dictionary<LabelProperty, ArrayList> dictionary)
        {
            if (String.IsNullOrEmpty(strValue) || dictionary == null)
            {
                return false;
            }

            foreach (KeyValuePair<LabelProperty, ArrayList> kvp in dictionary)
            {
                Array phoneNumbers = kvp.Value.ToArray();

                for (int i = 0; i < phoneNumbers.Length; ++i)
                {
                    PhoneNumber phone = (PhoneNumber)phoneNumbers.GetValue(i);
                    if (string.IsNullOrEmpty(phone.Number))
                    {
                        continue;
                    }

                    // Match is case-insensitive but otherwise exact, so "+1 555" and "1555" are
                    // different numbers.
                    if (strValue.Equals(((PhoneNumber)phoneNumbers.GetValue(i)).Number, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool FindEmail(string strValue, Dictionary<LabelProperty, ArrayList> dictionary)
        {
            if (String.IsNullOrEmpty(strValue) || dictionary == null)
            {
                return false;
            }

            foreach (KeyValuePair<LabelProperty, ArrayList> kvp in dictionary)
            {
                Array emailAddresses = kvp.Value.ToArray();

                for (int i = 0; i < emailAddresses.Length; ++i)
                {
                    EmailAddress email = (EmailAddress)emailAddresses.GetValue(i);
                    if (string.IsNullOrEmpty(email.Address))
                    {
                        continue;
                    }

                    if (strValue.Equals(((EmailAddress)emailAddresses.GetValue(i)).Address, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion Find operation.

        #region IsEqual operation.

        /// <summary>
        /// For EmailAddress.
        /// </summary>
        /// <param name="emailAddresses1">EmailAddress </param>
        /// <param name="emailAddresses2">EmailAddress </param>
        /// <param name="label">if it is null. Don't care about label type.</param>
        /// <param name="firstN">[Important]Take the top n entries. 0: all</param>
        /// <returns></returns>
        ///Note: if the value of firstN greater than the entry of EmailAddress, that operation will force to ignore take operation.
        public static bool EMailEqual(Dictionary<LabelProperty, ArrayList> emailAddresses1, Dictionary<LabelProperty, ArrayList> emailAddresses2, LabelProperty label, int firstN)
        {
            // A missing dictionary is equal to another missing one or to an empty one, but not to
            // one that holds any label.
            if (null == emailAddresses1 && null == emailAddresses2)
            {
                return true;
            }
            if (null == emailAddresses1)
            {
                if (null != emailAddresses2 && 0 == emailAddresses2.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (null == emailAddresses2)
            {
                if (null != emailAddresses1 && 0 == emailAddresses1.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // firstN 0 returns true without comparing anything. A positive firstN compares at most
            // that many leading entries, and a negative firstN compares all entries and needs
            // equal counts.
            if (0 == firstN)
            {
                return true;
            }

            ArrayList tempEmail1;
            ArrayList tempEmail2;
            // -1 marks compare-all mode. firstCount is decremented per matched pair, so it reaches
            // 0 only in first-N mode and stays negative otherwise.
            int firstCount = (firstN > 0) ? firstN : -1;

            if (label != null)
            {
                // "INTERNET" is stripped from the wanted label, so a request for {INTERNET,
                // Personal} matches any key that contains {Personal}.
                if (label.ContainsLabel("INTERNET"))
                {
                    List<string> labelList = new List<string>();
                    foreach (string item in label.GetLabels())
                    {
                        if (item != "INTERNET")
                            labelList.Add(item);
                    }
                    label = new LabelProperty(labelList.ToArray());
                }

                tempEmail1 = null;
                tempEmail2 = null;
                // Every key containing the label is visited and each hit overwrites tempEmail1, so
                // the last matching key in enumeration order supplies the list. No match returns
                // false.
                foreach (LabelProperty key in emailAddresses1.Keys)
                {
                    if (key.Contains(label))
                    {
                        if (false == emailAddresses1.TryGetValue(key, out tempEmail1))
                        {
                            return false;
                        }
                    }
                }
                if (null == tempEmail1)
                {
                    return false;
                }
                foreach (LabelProperty key in emailAddresses2.Keys)
                {
                    if (key.Contains(label))
                    {
                        if (false == emailAddresses2.TryGetValue(key, out tempEmail2))
                        {
                            return false;
                        }
                    }
                }
                if (null == tempEmail2)
                {
                    return false;
                }
            }
            else
            {
                // With no label, all lists are joined in dictionary enumeration order, so the
                // comparison is positional across labels.
                tempEmail1 = new ArrayList();
                foreach (ArrayList item in emailAddresses1.Values)
                {
                    tempEmail1.AddRange(item);
                }
                tempEmail2 = new ArrayList();
                foreach (ArrayList item in emailAddresses2.Values)
                {
                    tempEmail2.AddRange(item);
                }
            }

            // In compare-all mode unequal totals fail at once, for example two addresses against
            // three.
            if (firstCount < 0)
            {
                if (tempEmail1.Count != tempEmail2.Count)
                {
                    return false;
                }
            }

            // Pairs are compared by position, ignoring case. With firstN 2, [a,b,c] against
            // [a,b,d] returns true when i reaches 2 because firstCount has fallen to 0.
            for (int i = 0; i < tempEmail1.Count; ++i)
            {
                if (0 == firstCount)
                {
                    return true;
                }

                // List 2 ran out before list 1 while the limit was not yet reached, for example
                // firstN 3 with lists [a,b] and [a].
                if (tempEmail2.Count <= i)
                {
                    return false;
                }

                EmailAddress tempEmailAddr1 = (EmailAddress)tempEmail1[i];
                EmailAddress tempEmailAddr2 = (EmailAddress)tempEmail2[i];
                if (false == string.Equals(tempEmailAddr1.Address, tempEmailAddr2.Address, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                --firstCount;
            }

            // The loop ended before the limit was used up, so the lists must also be the same
            // size. With firstN 3, [a] against [a,b] fails here because 1 is not equal to 2.
            if (0 != firstCount)
            {
                if (tempEmail1.Count != tempEmail2.Count)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For PhysicalAddress.
        /// </summary>
        /// <param name="addresses1"></param>
        /// <param name="addresses2"></param>
        /// <param name="label"></param>
        /// <param name="firstN"></param>
        /// <returns></returns>
        public static bool PhysicalAddressEqual(Dictionary<LabelProperty, ArrayList> addresses1, Dictionary<LabelProperty, ArrayList> addresses2, LabelProperty label, int firstN)
        {
            // Same null and empty rules as EMailEqual: null matches null or an empty dictionary
            // only.
            if (null == addresses1 && null == addresses2)
            {
                return true;
            }
            if (null == addresses1)
            {
                if (null != addresses2 && 0 == addresses2.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (null == addresses2)
            {
                if (null != addresses1 && 0 == addresses1.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // firstN 0 means nothing to compare, so the result is true.
            if (0 == firstN)
            {
                return true;
            }

            ArrayList tempAddress1;
            ArrayList tempAddress2;
            int firstCount = (firstN > 0) ? firstN : -1;

            // Unlike EMailEqual, the label is looked up as an exact key, with no "INTERNET"
            // stripping and no containment test. Both dictionaries must hold it.
            if (label != null)
            {
                if (false == addresses1.ContainsKey(label))
                {
                    return false;
                }
                if (false == addresses1.TryGetValue(label, out tempAddress1))
                {
                    return false;
                }

                if (false == addresses2.ContainsKey(label))
                {
                    return false;
                }
                if (false == addresses2.TryGetValue(label, out tempAddress2))
                {
                    return false;
                }
            }
            else
            {
                // With no label, all address lists are joined in enumeration order and compared
                // position by position.
                tempAddress1 = new ArrayList();
                foreach (ArrayList item in addresses1.Values)
                {
                    tempAddress1.AddRange(item);
                }
                tempAddress2 = new ArrayList();
                foreach (ArrayList item in addresses2.Values)
                {
                    tempAddress2.AddRange(item);
                }
            }

            if (firstCount < 0)
            {
                if (tempAddress1.Count != tempAddress2.Count)
                {
                    return false;
                }
            }

            for (int i = 0; i < tempAddress1.Count; ++i)
            {
                if (0 == firstCount)
                {
                    return true;
                }
                if (tempAddress2.Count <= i)
                {
                    return false;
                }
                PhysicalAddress tempPhysicalAddr1 = (PhysicalAddress)tempAddress1[i];
                PhysicalAddress tempPhysicalAddr2 = (PhysicalAddress)tempAddress2[i];

                // Addresses are compared through their text form ignoring case. Fields that text
                // omits, such as a ZipCode without a State, do not affect equality.
                if (false == string.Equals(TranslatePhysicalAddressToString(tempPhysicalAddr1), TranslatePhysicalAddressToString(tempPhysicalAddr2), StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                --firstCount;
            }

            if (0 != firstCount)
            {
                if (tempAddress1.Count != tempAddress2.Count)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For IMAddress.
        /// </summary>
        /// <param name="IMAddresses1"></param>
        /// <param name="IMAddresses2"></param>
        /// <param name="protocol"></param>
        /// <param name="firstN">[Important]Take the top n entries.</param>
        /// <returns></returns>
        public static bool IMAddressEqual(Dictionary<LabelProperty, ArrayList> IMAddresses1, Dictionary<LabelProperty, ArrayList> IMAddresses2, string protocol, int firstN)
        {
            if (null == IMAddresses1 && null == IMAddresses2)
            {
                return true;
            }
            if (null == IMAddresses1)
            {
                if (null != IMAddresses2 && 0 == IMAddresses2.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (null == IMAddresses2)
            {
                if (null != IMAddresses1 && 0 == IMAddresses1.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (0 == firstN)
            {
                return true;
            }

            ArrayList tempIM1;
            ArrayList tempIM2;
            // -1 selects compare-all mode; a positive value counts down once per compared entry of
            // the wanted protocol.
            int firstCount = (firstN > 0) ? firstN : -1;

            LabelProperty label;
            // The label is always the default IM label, so only that list of each dictionary is
            // compared, and both must contain it.
            string[] tempLabel = new string[] { DefaultIMAddressLabel };
            label = new LabelProperty(tempLabel);
            if (null != label)
            {
                if (false == IMAddresses1.ContainsKey(label))
                {
                    return false;
                }
                if (false == IMAddresses1.TryGetValue(label, out tempIM1))
                {
                    return false;
                }

                if (false == IMAddresses2.ContainsKey(label))
                {
                    return false;
                }
                if (false == IMAddresses2.TryGetValue(label, out tempIM2))
                {
                    return false;
                }
            }
            else
            {
                tempIM1 = new ArrayList();
                foreach (ArrayList item in IMAddresses1.Values)
                {
                    tempIM1.AddRange(item);
                }
                tempIM2 = new ArrayList();
                foreach (ArrayList item in IMAddresses2.Values)
                {
                    tempIM2.AddRange(item);
                }
            }

            // In compare-all mode the total counts must match, including entries of other
            // protocols.
            if (firstCount < 0)
            {
                if (tempIM1.Count != tempIM2.Count)
                {
                    return false;
                }
            }

            // j advances through the second list, skipping other protocols, to find the next entry
            // of this protocol. It is advanced after a match, so each later entry of list 1 is
            // checked against the next list-2 entry.
            int j = 0;
            for (int i = 0; i < tempIM1.Count; ++i)
            {
                if (0 == firstCount)
                {
                    return true;
                }
                IMAddress tempIMAddr1 = (IMAddress)tempIM1[i];
                // Entries of other protocols in list 1 are skipped and do not count towards
                // firstN.
                if (false == string.Equals(tempIMAddr1.Protocol, protocol, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                if (tempIM2.Count <= j)
                {
                    return false;
                }

                while (j < tempIM2.Count)
                {
                    IMAddress tempIMAddr2 = (IMAddress)tempIM2[j];
                    if (false == string.Equals(tempIMAddr2.Protocol, protocol, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ++j;
                        continue;
                    }

                    if (false == string.Equals(tempIMAddr1.Handle, tempIMAddr2.Handle, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                    ++j;
                    break;
                }

                --firstCount;
            }

            // After the loop in compare-all mode, any further entry of this protocol left in list
            // 2 means list 2 has extras. For example, [AIM:x] against [AIM:x, AIM:y] fails here.
            if (0 != firstCount)
            {
                for (; j < tempIM2.Count; ++j)
                {
                    IMAddress tempIMAddr2 = (IMAddress)tempIM2[j];
                    if (string.Equals(tempIMAddr2.Protocol, protocol, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the single date stored under the label named by protocol. Null and empty
        /// dictionaries follow the same rules as the other Equal helpers.
        /// </summary>
        public static bool DateEqual(Dictionary<LabelProperty, DateTime> Date1, Dictionary<LabelProperty, DateTime> Date2, string protocol)
        {
            if (null == Date1 && null == Date2)
            {
                return true;
            }
            if (null == Date1)
            {
                if (null != Date2 && 0 == Date2.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (null == Date2)
            {
                if (null != Date1 && 0 == Date1.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // protocol becomes a one-element label, for example "Birthday" becomes the label
            // {Birthday}.
            LabelProperty contactLabel;
            string[] tempLabel = new string[] { protocol };
            contactLabel = new LabelProperty(tempLabel);
            // Both start as the default DateTime, so when neither dictionary has the label the
            // dates compare equal and the result is true.
            DateTime tempDate1 = new DateTime();
            DateTime tempDate2 = new DateTime();
            bool hitFlag1 = false;
            bool hitFlag2 = false;
            if (Date1.ContainsKey(contactLabel))
            {
                hitFlag1 = true;
                if (false == Date1.TryGetValue(contactLabel, out tempDate1))
                {
                    return false;
                }
            }

            if (Date2.ContainsKey(contactLabel))
            {
                hitFlag2 = true;
                if (false == Date2.TryGetValue(contactLabel, out tempDate2))
                {
                    return false;
                }
            }

            // The label present on one side only means not equal.
            if (hitFlag1 != hitFlag2)
            {
                return false;
            }

            // DateTime.Equals compares ticks only, so equal times with different Kind values still
            // match.
            if (tempDate1.Equals(tempDate2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For Url server.
        /// </summary>
        /// <param name="URL1"></param>
        /// <param name="URL2"></param> 
        /// <param name="protocol">[Important]Label type</param>
        /// <param name="firstN"></param>
        /// <returns></returns>
        public static bool UrlEqual(Dictionary<LabelProperty, ArrayList> URL1, Dictionary<LabelProperty, ArrayList> URL2, string protocol, int firstN)
        {
            if (null == URL1 && null == URL2)
            {
                return true;
            }
            if (null == URL1)
            {
                if (null != URL2 && 0 == URL2.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (null == URL2)
            {
                if (null != URL1 && 0 == URL1.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (0 == firstN)
            {
                return true;
            }

            ArrayList tempUrl1;
            ArrayList tempUrl2;
            int firstCount = (firstN > 0) ? firstN : -1;

            // protocol is used as the one label to compare; both URL dictionaries must contain it
            // or the result is false.
            LabelProperty contactLabel;
            string[] tempLabel = new string[] { protocol };
            contactLabel = new LabelProperty(tempLabel);
            if (null != contactLabel)
            {
                if (false == URL1.ContainsKey(contactLabel))
                {
                    return false;
                }
                if (false == URL1.TryGetValue(contactLabel, out tempUrl1))
                {
                    return false;
                }

                if (false == URL2.ContainsKey(contactLabel))
                {
                    return false;
                }
                if (false == URL2.TryGetValue(contactLabel, out tempUrl2))
                {
                    return false;
                }
            }
            else
            {
                tempUrl1 = new ArrayList();
                foreach (ArrayList item in URL1.Values)
                {
                    tempUrl1.AddRange(item);
                }
                tempUrl2 = new ArrayList();
                foreach (ArrayList item in URL2.Values)
                {
                    tempUrl2.AddRange(item);
                }
            }

            if (firstCount < 0)
            {
                if (tempUrl1.Count != tempUrl2.Count)
                {
                    return false;
                }
            }

            // firstCount counts down once per list-1 entry. With firstN 1, only the first URL pair
            // is checked before the next pass returns true.
            for (int i = 0, j = 0; i < tempUrl1.Count; --firstCount, ++i)
            {
                if (0 == firstCount)
                {
                    return true;
                }
                string orginUrl = (string)tempUrl1[i];

                if (tempUrl2.Count <= j)
                {
                    return false;
                }

                // The body runs at most once per outer step, comparing list-1 entry i with list-2
                // entry j, where j equals i. The URLs must match ignoring case, so the comparison
                // is strictly positional.
                while (j < tempUrl2.Count)
                {
                    string newUrl = (string)tempUrl2[j];
                    if (string.Equals(orginUrl, newUrl, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ++j;
                        break;
                    }
                    if (false == string.Equals(orginUrl, newUrl, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                    ++j;
                    break;
                }
            }

            // Completing the loop returns true when the firstN limit was reached or both lists
            // have the same size.
            return 0 == firstCount || tempUrl1.Count == tempUrl2.Count;
        }

        /// <summary>
        /// For PhoneNumber.
        /// </summary>
        /// <param name="phoneNumbers1"></param>
        /// <param name="phoneNumbers2"></param>
        /// <param name="label"></param>
        /// <param name="firstN">[Important]Take the top n entries.</param>
        /// <returns></returns>
        public static bool PhoneNumberEqual(Dictionary<LabelProperty, ArrayList> phoneNumbers1, Dictionary<LabelProperty, ArrayList> phoneNumbers2, LabelProperty label, int firstN)
        {
            if (null == phoneNumbers1 && null == phoneNumbers2)
            {
                return true;
            }
            if (null == phoneNumbers1)
            {
                if (null != phoneNumbers2 && 0 == phoneNumbers2.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (null == phoneNumbers2)
            {
                if (null != phoneNumbers1 && 0 == phoneNumbers1.Count)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (0 == firstN)
            {
                return true;
            }

            ArrayList tempPhone1;
            ArrayList tempPhone2;
            int firstCount = (firstN > 0) ? firstN : -1;

            if (label != null)
            {
                if (false == phoneNumbers1.ContainsKey(label))
                {
                    return false;
                }
                if (false == phoneNumbers1.TryGetValue(label, out tempPhone1))
                {
                    return false;
                }

                if (false == phoneNumbers2.ContainsKey(label))
                {
                    return false;
                }
                if (false == phoneNumbers2.TryGetValue(label, out tempPhone2))
                {
                    return false;
                }
            }
            else
            {
                tempPhone1 = new ArrayList();
                foreach (ArrayList item in phoneNumbers1.Values)
                {
                    tempPhone1.AddRange(item);
                }
                tempPhone2 = new ArrayList();
                foreach (ArrayList item in phoneNumbers2.Values)
                {
                    tempPhone2.AddRange(item);
                }
            }

            if (firstCount < 0)
            {
                if (tempPhone1.Count != tempPhone2.Count)
                {
                    return false;
                }
            }

            for (int i = 0; i < tempPhone1.Count; ++i)
            {
                if (0 == firstCount)
                {
                    return true;
                }

                if (tempPhone2.Count <= i)
                {
                    return false;
                }
                PhoneNumber tempPhoneNumber1 = (PhoneNumber)tempPhone1[i];
                PhoneNumber tempPhoneNumber2 = (PhoneNumber)tempPhone2[i];
                // Two empty numbers count as equal. One empty and one filled number is a mismatch,
                // and two filled numbers must match ignoring case.
                if (false == string.IsNullOrEmpty(tempPhoneNumber1.Number) || false == string.IsNullOrEmpty(tempPhoneNumber2.Number))
                {
                    if (string.IsNullOrEmpty(tempPhoneNumber1.Number) && false == string.IsNullOrEmpty(tempPhoneNumber2.Number))
                    {
                        return false;
                    }
                    if (false == string.IsNullOrEmpty(tempPhoneNumber1.Number) && string.IsNullOrEmpty(tempPhoneNumber2.Number))
                    {
                        return false;
                    }
                    if (false == string.Equals(tempPhoneNumber1.Number, tempPhoneNumber2.Number, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                }
                --firstCount;
            }

            if (0 != firstCount)
            {
                if (tempPhone1.Count != tempPhone2.Count)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion IsEqual operation.

        /// <summary>
        /// Treats two records as the same contact when any email of this record appears in the
        /// other, otherwise when any phone number does. Only when this record has neither does it
        /// compare names, so the test is a loose identity match, not field equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // This is a direct cast, so passing a non-ContactRecord object throws InvalidCastException
            // instead of returning false.
            ContactRecord tempObj = (ContactRecord)obj;
            // Set as soon as this record has any email or phone entry, even an empty one. That
            // alone stops the name fallback.
            bool hitTarget = false;

            // Email addresses are tried first; one case-insensitive hit in the other record
            // returns true immediately.
            if (this.EmailAddresses != null && tempObj.EmailAddresses != null)
            {
                foreach (KeyValuePair<LabelProperty, ArrayList> kvp in this.EmailAddresses)
                {
                    Array emailAddresses = kvp.Value.ToArray();

                    for (int i = 0; i < emailAddresses.Length; ++i)
                    {
                        // Flag set before the search, so an entry with no match still blocks the
                        // name comparison.
                        hitTarget = true;
                        if (FindEmail(((EmailAddress)emailAddresses.GetValue(i)).Address, tempObj.EmailAddresses))
                        {
                            return true;
                        }
                    }
                }
            }

            if (this.PhoneNumbers != null && tempObj.PhoneNumbers != null)
            {
                foreach (KeyValuePair<LabelProperty, ArrayList> kvp in this.PhoneNumbers)
                {
                    Array phoneNumbers = kvp.Value.ToArray();

                    for (int i = 0; i < phoneNumbers.Length; ++i)
                    {
                        hitTarget = true;
                        if (FindPhoneNumber(((PhoneNumber)phoneNumbers.GetValue(i)).Number, tempObj.PhoneNumbers))
                        {
                            return true;
                        }
                    }
                }
            }

            // Name fallback for records with no email or phone entries at all, for example two
            // contacts that hold only names.
            if (hitTarget == false)
            {
                string srcName;
                string destName;
                srcName = this.DefaultName.FormattedName;
                destName = tempObj.DefaultName.FormattedName;

                // An Android record with no formatted name is matched by family name instead; each
                // side uses its own FromApp.
                if (string.IsNullOrEmpty(srcName) && FromApp == FromApplication.Android)
                {
                    srcName = this.DefaultName.FamilyName;
                }

                if (string.IsNullOrEmpty(destName) && tempObj.FromApp == FromApplication.Android)
                {
                    destName = tempObj.DefaultName.FamilyName;
                }

                // Ordinal string equality, so two empty or two null names also count as a match.
                if (srcName == destName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies fields from srcContactRecord into srcContactRecord2 and returns srcContactRecord2 itself. The first
        /// argument is changed in place. A Position conflict returns null after earlier
        /// capabilities have already been merged.
        /// </summary>
        public static ContactRecord Merge(ContactRecord srcContactRecord2, ContactRecord srcContactRecord)
        {
            // No copy is made: tempContact is the same object as srcContactRecord2, and it is also
            // the value returned.
            ContactRecord tempContact = srcContactRecord2;

            // The Capabilities getter never returns null, so in practice the loop below always
            // runs.
            if (null == srcContactRecord.Capabilities)
            {
                return tempContact;
            }
            // Capabilities are processed in dictionary enumeration order. Each case copies the
            // source's data for the labels listed under that capability.
            foreach (KeyValuePair<Capability, ArrayList> kpop in srcContactRecord.Capabilities)
            {
                Capability capa = kpop.Key;
                switch (capa)
                {
                    // Emails are copied label by label through AddEmailAddress, which drops
                    // duplicates by Address within the label.
                    case Capability.EmailAddress:
                        if (null == srcContactRecord.EmailAddresses)
                        {
                            TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", no EmailAddresses");
                            break;
                        }

                        // A label registered in Capabilities but absent from EmailAddresses is
                        // logged and skipped.
                        foreach (LabelProperty label in kpop.Value)
                        {
                            ArrayList emailAddresses;
                            if (srcContactRecord.EmailAddresses.ContainsKey(label) && srcContactRecord.EmailAddresses.TryGetValue(label, out emailAddresses))
                            {
                                foreach (EmailAddress emailAddress in emailAddresses)
                                {
                                    // Entries with no address text are not copied.
                                    if (string.IsNullOrEmpty(emailAddress.Address) == false)
                                    {
                                        tempContact.AddEmailAddress(label, emailAddress);
                                    }
                                }
                                continue;
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, "<EmailAddress> failed to get list");
                            }
                        }
                        break;
                    // Name merge. When the two default names differ ignoring case, a combined name
                    // is built where each part comes from the source if non-empty and otherwise
                    // from the target.
                    case Capability.Name:
                        if (null == tempContact.DefaultName)
                        {
                            tempContact.DefaultName = srcContactRecord.DefaultName;
                        }
                        else if (null != srcContactRecord.DefaultName)
                        {
                            // Equal names, ignoring case, leave the target untouched.
                            if (false == tempContact.DefaultName.Equals(srcContactRecord.DefaultName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // A source formatted name wins when present. Otherwise the
                                // target's formatted name is kept.
                                string formatName = string.IsNullOrEmpty(srcContactRecord.DefaultName.FormattedName) ? tempContact.DefaultName.FormattedName : srcContactRecord.DefaultName.FormattedName;
                                string firstName = string.Empty, lastName = string.Empty;
                                // When either side is an Android record and both formatted names
                                // are equal and non-empty, merging stops here and the target name
                                // stays as it was.
                                if (tempContact.FromApp == FromApplication.Android)
                                {
                                    if (false == string.IsNullOrEmpty(tempContact.DefaultName.FormattedName)
                                            && tempContact.DefaultName.FormattedName.Equals(srcContactRecord.DefaultName.FormattedName))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        firstName = string.IsNullOrEmpty(srcContactRecord.DefaultName.GivenName) ? tempContact.DefaultName.FamilyName : srcContactRecord.DefaultName.GivenName;
                                        lastName = string.IsNullOrEmpty(srcContactRecord.DefaultName.FamilyName) ? tempContact.DefaultName.GivenName : srcContactRecord.DefaultName.FamilyName;
                                    }
                                }
                                else if (srcContactRecord.FromApp == FromApplication.Android)
                                {
                                    if (false == string.IsNullOrEmpty(srcContactRecord.DefaultName.FormattedName)
                                            && srcContactRecord.DefaultName.FormattedName.Equals(tempContact.DefaultName.FormattedName))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        firstName = string.IsNullOrEmpty(srcContactRecord.DefaultName.FamilyName) ? tempContact.DefaultName.FamilyName : srcContactRecord.DefaultName.GivenName;
                                        lastName = string.IsNullOrEmpty(srcContactRecord.DefaultName.GivenName) ? tempContact.DefaultName.GivenName : srcContactRecord.DefaultName.FamilyName;
                                    }
                                }
                                else
                                {
                                    // For other sources the parts follow the same rule, for
                                    // example a source with only a FamilyName gives the source's
                                    // family name together with the target's given name.
                                    firstName = string.IsNullOrEmpty(srcContactRecord.DefaultName.FamilyName) ? tempContact.DefaultName.FamilyName : srcContactRecord.DefaultName.FamilyName;
                                    lastName = string.IsNullOrEmpty(srcContactRecord.DefaultName.GivenName) ? tempContact.DefaultName.GivenName : srcContactRecord.DefaultName.GivenName;
                                }
                                // The remaining parts use the same rule: the source value if
                                // non-empty, otherwise the target's.
                                string middleName = string.IsNullOrEmpty(srcContactRecord.DefaultName.MiddleName) ? tempContact.DefaultName.MiddleName : srcContactRecord.DefaultName.MiddleName;
                                string nickName = string.IsNullOrEmpty(srcContactRecord.DefaultName.Nickname) ? tempContact.DefaultName.Nickname : srcContactRecord.DefaultName.Nickname;
                                string phonetic = string.IsNullOrEmpty(srcContactRecord.DefaultName.Phonetic) ? tempContact.DefaultName.Phonetic : srcContactRecord.DefaultName.Phonetic;
                                string prefix = string.IsNullOrEmpty(srcContactRecord.DefaultName.Prefix) ? tempContact.DefaultName.Prefix : srcContactRecord.DefaultName.Prefix;
                                string personalTitle = string.IsNullOrEmpty(srcContactRecord.DefaultName.PersonalTitle) ? tempContact.DefaultName.PersonalTitle : srcContactRecord.DefaultName.PersonalTitle;
                                string generation = string.IsNullOrEmpty(srcContactRecord.DefaultName.Generation) ? tempContact.DefaultName.Generation : srcContactRecord.DefaultName.Generation;
                                string suffix = string.IsNullOrEmpty(srcContactRecord.DefaultName.Suffix) ? tempContact.DefaultName.Suffix : srcContactRecord.DefaultName.Suffix;
                                // The combined name replaces index 0 of the target's "DefaultName"
                                // list through the DefaultName setter.
                                NameBuilder nameBuilder = new NameBuilder(formatName, phonetic, prefix, personalTitle, lastName, middleName, firstName, generation, suffix, nickName);
                                tempContact.DefaultName = nameBuilder.ToName();
                            }
                        }
                        break;
                    // Addresses are copied through AddPhysicalAddress, which drops blanks and text
                    // duplicates per label.
                    case Capability.PhysicalAddress:
                        if (null == srcContactRecord.Addresses)
                        {
                            TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", no PhysicalAddress");
                            break;
                        }

                        foreach (LabelProperty label in kpop.Value)
                        {
                            ArrayList physicalAddresses;
                            if (srcContactRecord.Addresses.ContainsKey(label) && srcContactRecord.Addresses.TryGetValue(label, out physicalAddresses))
                            {
                                foreach (PhysicalAddress physicalAddress in physicalAddresses)
                                {
                                    tempContact.AddPhysicalAddress(label, physicalAddress);
                                }
                                continue;
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, "<PhysicalAddress> failed to get list");
                            }
                        }
                        break;
                    // Only the default IM label is merged. Entries under any other label are
                    // logged as invalid and skipped.
                    case Capability.IMAddress:
                        if (null == srcContactRecord.IMAddresses)
                        {
                            TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", no IMAddresses");
                            break;
                        }

                        foreach (LabelProperty label in kpop.Value)
                        {
                            // A fresh LabelProperty is compared with Equals, so this relies on
                            // LabelProperty value equality.
                            if (label.Equals(new LabelProperty(new string[] { DefaultIMAddressLabel })))
                            {
                                ArrayList IMAddresses;
                                if (srcContactRecord.IMAddresses.ContainsKey(label) && srcContactRecord.IMAddresses.TryGetValue(label, out IMAddresses))
                                {
                                    foreach (IMAddress IMAddress in IMAddresses)
                                    {
                                        // An IM entry is copied only when it has both a handle and
                                        // a protocol. The label passed is non-null, so
                                        // AddIMAddress stores it.
                                        if (string.IsNullOrEmpty(IMAddress.Handle) == false && string.IsNullOrEmpty(IMAddress.Protocol) == false)
                                        {
                                            tempContact.AddIMAddress(label, IMAddress);
                                        }
                                    }
                                    continue;
                                }
                                else
                                {
                                    TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", <IMAddress> Empty IM");
                                }
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", <IMAddress> invalid label property: " + label.ToString());
                            }
                        }
                        break;
                    // Each source date goes through AddDate, so it overwrites the target's date
                    // under the same label.
                    case Capability.Date:
                        if (null == srcContactRecord.Dates)
                        {
                            TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", no Dates");
                            break;
                        }
                        foreach (LabelProperty label in kpop.Value)
                        {
                            DateTime day;
                            if (srcContactRecord.Dates.ContainsKey(label) && srcContactRecord.Dates.TryGetValue(label, out day))
                            {
                                tempContact.AddDate(label, day);
                                continue;
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, "<Dates> failed to get day");
                            }
                        }
                        break;
                    // Phone numbers are copied label by label; AddPhoneNumber skips ones the
                    // target already holds under that label.
                    case Capability.PhoneNumber:
                        if (null == srcContactRecord.PhoneNumbers)
                        {
                            TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", no PhoneNumbers");
                            break;
                        }

                        foreach (LabelProperty label in kpop.Value)
                        {
                            ArrayList phoneNumbers;
                            if (srcContactRecord.PhoneNumbers.ContainsKey(label) && srcContactRecord.PhoneNumbers.TryGetValue(label, out phoneNumbers))
                            {
                                foreach (PhoneNumber phoneNumber in phoneNumbers)
                                {
                                    tempContact.AddPhoneNumber(label, phoneNumber);
                                }
                                continue;
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, "<PhoneNumber> failed to get list");
                            }
                        }
                        break;
                    // The source photo replaces the target's photo under the same label through
                    // AddPhoto.
                    case Capability.Photo:
                        if (null == srcContactRecord.Photos)
                        {
                            TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", no Photos");
                            break;
                        }

                        foreach (LabelProperty label in kpop.Value)
                        {
                            Photo photo;
                            if (srcContactRecord.Photos.ContainsKey(label) && srcContactRecord.Photos.TryGetValue(label, out photo))
                            {
                                tempContact.AddPhoto(label, photo);
                                continue;
                            }
                            else
                            {
                                TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, "<Photo> failed to get list");
                            }
                        }
                        break;
                    // Notes under the default notes label are merged. The rule depends on the
                    // target's FromApp, not the source's.
                    case Capability.Notes:           //original Note              Merdeka
                        ArrayList notesFrom;
                        ArrayList notesTo;
                        srcContactRecord.GetNotesList(null, out notesFrom);
                        tempContact.GetNotesList(null, out notesTo);
                        // For AlririoPIM, Outlook and Google targets, the source's first note
                        // overwrites the target's first note; other notes on either side are not
                        // touched.
                        if (tempContact.FromApp == FromApplication.AlririoPIM)
                        {
                            if (notesFrom.Count > 0)
                            {
                                if (notesTo.Count == 0)
                                {
                                    notesTo.Add(notesFrom[0]);
                                }
                                else
                                {
                                    notesTo[0] = notesFrom[0];
                                }
                            }
                        }
                        else if(tempContact.FromApp == FromApplication.Outlook || tempContact.FromApp == FromApplication.Google)         //Scenario 41
                        {
                            if (notesFrom.Count > 0)
                            {
                                if (notesTo.Count == 0)
                                {
                                    notesTo.Add(notesFrom[0]);
                                }
                                else
                                {
                                    notesTo[0] = notesFrom[0];
                                }
                            }
                        }
                        else
                        {
                            // For other targets the merge is a union: each source note not already
                            // present, by exact text, is appended.
                            foreach (string note in notesFrom)
                            {
                                if (notesTo.Contains(note) == false)
                                {
                                    notesTo.Add(note);
                                }
                            }
                        }
                        break;

                    // The mailer is copied only when the source has a non-empty one. The setter
                    // also registers Capability.Mailer on the target.
                    case Capability.Mailer:
                        if (string.IsNullOrEmpty(srcContactRecord.Mailer) == false)
                        {
                            tempContact.Mailer = srcContactRecord.Mailer;
                        }
                        break;

                    // Position merge uses only the first entry of each "Business" list. Both
                    // GetPositionList calls register Capability.Position on both records as a side
                    // effect.
                    case Capability.Position: //Position work info
                        ArrayList positionFrom;
                        ArrayList positionTo;
                        srcContactRecord.GetPositionList(null, out positionFrom);
                        tempContact.GetPositionList(null, out positionTo);
                        // A source with no position is only logged; the target keeps its own.
                        if (positionFrom == null || positionFrom.Count == 0)
                        {
                            TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", Position is null");
                        }
                        else if (positionTo == null || positionTo.Count == 0 || positionFrom[0] == null)
                        {
                            // A target with no position takes the source's first position as it
                            // is.
                            if (positionTo != null && positionTo.Count == 0 && positionFrom[0] != null)
                            {
                                positionTo.Add(positionFrom[0]);
                            }
                            break;
                        }
                        else
                        {
                            // Positions equal ignoring case need no change. Otherwise each field
                            // is checked for a conflict.
                            if ((((Position)positionTo[0]).Equals((Position)positionFrom[0], StringComparison.InvariantCultureIgnoreCase)) == false)
                            {
                                // A conflict is a field that is non-empty on both sides with
                                // different text. Any such field makes the whole merge return
                                // null.
                                if ((string.IsNullOrEmpty(((Position)positionFrom[0]).Company) == false) && (string.IsNullOrEmpty(((Position)positionTo[0]).Company) == false))
                                {
                                    if (((Position)positionFrom[0]).Company != ((Position)positionTo[0]).Company)
                                    {
                                        return null;
                                    }
                                }
                                if ((string.IsNullOrEmpty(((Position)positionFrom[0]).Department) == false) && (string.IsNullOrEmpty(((Position)positionTo[0]).Department) == false))
                                {
                                    if (((Position)positionFrom[0]).Department != ((Position)positionTo[0]).Department)
                                    {
                                        return null;
                                    }
                                }
                                if ((string.IsNullOrEmpty(((Position)positionFrom[0]).JobTitle) == false) && (string.IsNullOrEmpty(((Position)positionTo[0]).JobTitle) == false))
                                {
                                    if (((Position)positionFrom[0]).JobTitle != ((Position)positionTo[0]).JobTitle)
                                    {
                                        return null;
                                    }
                                }
                                if ((string.IsNullOrEmpty(((Position)positionFrom[0]).Office) == false) && (string.IsNullOrEmpty(((Position)positionTo[0]).Office) == false))
                                {
                                    if (((Position)positionFrom[0]).Office != ((Position)positionTo[0]).Office)
                                    {
                                        return null;
                                    }
                                }
                                if ((string.IsNullOrEmpty(((Position)positionFrom[0]).Organization) == false) && (string.IsNullOrEmpty(((Position)positionTo[0]).Organization) == false))
                                {
                                    if (((Position)positionFrom[0]).Organization != ((Position)positionTo[0]).Organization)
                                    {
                                        return null;
                                    }
                                }
                                if ((string.IsNullOrEmpty(((Position)positionFrom[0]).Profession) == false) && (string.IsNullOrEmpty(((Position)positionTo[0]).Profession) == false))
                                {
                                    if (((Position)positionFrom[0]).Profession != ((Position)positionTo[0]).Profession)
                                    {
                                        return null;
                                    }
                                }
                                if ((string.IsNullOrEmpty(((Position)positionFrom[0]).Role) == false) && (string.IsNullOrEmpty(((Position)positionTo[0]).Role) == false))
                                {
                                    if (((Position)positionFrom[0]).Role != ((Position)positionTo[0]).Role)
                                    {
                                        return null;
                                    }
                                }

                                // With no conflict the fields are combined: the source value when
                                // non-empty, otherwise the target's. For example, a source with
                                // only a Department and a target with only a Company yield both.
                                string company = string.IsNullOrEmpty(((Position)positionFrom[0]).Company) ? ((Position)positionTo[0]).Company : ((Position)positionFrom[0]).Company;
                                string department = string.IsNullOrEmpty(((Position)positionFrom[0]).Department) ? ((Position)positionTo[0]).Department : ((Position)positionFrom[0]).Department;
                                string jobTitle = string.IsNullOrEmpty(((Position)positionFrom[0]).JobTitle) ? ((Position)positionTo[0]).JobTitle : ((Position)positionFrom[0]).JobTitle;
                                string office = string.IsNullOrEmpty(((Position)positionFrom[0]).Office) ? ((Position)positionTo[0]).Office : ((Position)positionFrom[0]).Office;
                                string organization = string.IsNullOrEmpty(((Position)positionFrom[0]).Organization) ? ((Position)positionTo[0]).Organization : ((Position)positionFrom[0]).Organization;
                                string profession = string.IsNullOrEmpty(((Position)positionFrom[0]).Profession) ? ((Position)positionTo[0]).Profession : ((Position)positionFrom[0]).Profession;
                                string role = string.IsNullOrEmpty(((Position)positionFrom[0]).Role) ? ((Position)positionTo[0]).Role : ((Position)positionFrom[0]).Role;
                                // The combined position replaces only the first entry of the
                                // target list.
                                PositionBuilder positionBuilder = new PositionBuilder(organization, role, company, department, office, jobTitle, profession);
                                positionTo[0] = positionBuilder.ToPosition();
                            }
                        }
                        break;

                    // Gender, Revision, Url and Certificate have no case here, so they are logged
                    // and skipped.
                    default:
                        TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", invalid key: " + capa.ToString());
                        break;
                }
            }

            return tempContact;
        }
        /// <summary>
        /// Builds two parallel lists of display strings that show how two records differ. Index 0
        /// is each record's name, followed by at most one entry per group for email, phone and
        /// address, and empty strings are removed at the end. Results are appended to Info1 and
        /// Info2, not written over them.
        /// </summary>
        public static void GetContactRecordDifferenceInfo(ContactRecord contactRecord1, ContactRecord contactRecord2, ref List<string> Info1, ref List<string> Info2)
        {
            #region label=definition
            // Fixed labels used as exact dictionary keys. The emails under a group are looked up
            // both with and without "INTERNET".
            LabelProperty Personal = new LabelProperty(new string[] { "Personal" });
            LabelProperty Business = new LabelProperty(new string[] { DefaultPositionLabel });
            LabelProperty Preferred = new LabelProperty(new string[] { "Preferred" });
            LabelProperty INTERNETPersonal = new LabelProperty(new string[] { "INTERNET", "Personal" });
            LabelProperty INTERNETBusiness = new LabelProperty(new string[] { "INTERNET", DefaultPositionLabel });
            LabelProperty INTERNETPreferred = new LabelProperty(new string[] { "INTERNET", "Preferred" });
            LabelProperty Postal = new LabelProperty(new string[] { "Postal" });
            LabelProperty PersonalVoice = new LabelProperty(new string[] { "Personal", "Voice" });
            LabelProperty BusinessVoice = new LabelProperty(new string[] { DefaultPositionLabel, "Voice" });
            LabelProperty Cellular = new LabelProperty(new string[] { "Cellular" });
            LabelProperty PersonalFax = new LabelProperty(new string[] { "Personal", "Fax" });
            LabelProperty BusinessFax = new LabelProperty(new string[] { DefaultPositionLabel, "Fax" });
            LabelProperty Voice = new LabelProperty(new string[] { "Voice" });
            LabelProperty PreferredVoice = new LabelProperty(new string[] { "Preferred", "Voice" });
            LabelProperty Pager = new LabelProperty(new string[] { "Pager" });
            LabelProperty Car = new LabelProperty(new string[] { "Car" });
            #endregion label=definition

            //Name
            if (contactRecord1.DefaultName != null)
            {
                // The formatted name is preferred; if it is empty, the Name's ToString is used
                // instead. Name entries are added unconditionally, so index 0 always holds the
                // names.
                if (!string.IsNullOrEmpty(contactRecord1.DefaultName.FormattedName))
                    Info1.Add(contactRecord1.DefaultName.FormattedName);
                else
                    Info1.Add(contactRecord1.DefaultName.ToString());
            }
            else Info1.Add(string.Empty);

            if (contactRecord2.DefaultName != null)
            {
                if (!string.IsNullOrEmpty(contactRecord2.DefaultName.FormattedName))
                    Info2.Add(contactRecord2.DefaultName.FormattedName);
                else
                    Info2.Add(contactRecord2.DefaultName.ToString());
            }
            else Info2.Add(string.Empty);

            // The group is checked when either record has emails. The getters create empty
            // dictionaries, so the TryGetValue calls below are valid on both sides.
            if ((contactRecord1.EmailAddresses != null && contactRecord1.EmailAddresses.Count > 0) ||
                (contactRecord2.EmailAddresses != null && contactRecord2.EmailAddresses.Count > 0))
            {
                ArrayList emailList = null;
                string tmpInfo1 = string.Empty;
                string tmpInfo2 = string.Empty;

                // The Personal label is tried before INTERNET+Personal, and the first address in
                // the first non-empty list is used.
                if ((contactRecord1.EmailAddresses.TryGetValue(Personal, out emailList) && emailList.Count > 0) ||
                    (contactRecord1.EmailAddresses.TryGetValue(INTERNETPersonal, out emailList) && emailList.Count > 0))
                    tmpInfo1 = ((EmailAddress)emailList[0]).Address;
                else
                    tmpInfo1 = string.Empty;

                if ((contactRecord2.EmailAddresses.TryGetValue(Personal, out emailList) && emailList.Count > 0) ||
                    (contactRecord2.EmailAddresses.TryGetValue(INTERNETPersonal, out emailList) && emailList.Count > 0))
                    tmpInfo2 = ((EmailAddress)emailList[0]).Address;
                else
                    tmpInfo2 = string.Empty;
                // The labels are tried in the order Personal, Business, Preferred. Only the first
                // label whose addresses differ is recorded, so if Personal differs, Business and
                // Preferred are not looked at.
                if (tmpInfo1 != tmpInfo2)
                {
                    Info1.Add(tmpInfo1);
                    Info2.Add(tmpInfo2);
                }
                else
                {
                    // Reached only when the personal addresses are equal, including when both are
                    // empty.
                    if ((contactRecord1.EmailAddresses.TryGetValue(Business, out emailList) && emailList.Count > 0) ||
                        (contactRecord1.EmailAddresses.TryGetValue(INTERNETBusiness, out emailList) && emailList.Count > 0))
                        tmpInfo1 = ((EmailAddress)emailList[0]).Address;
                    else
                        tmpInfo1 = string.Empty;

                    if ((contactRecord2.EmailAddresses.TryGetValue(Business, out emailList) && emailList.Count > 0) ||
                        (contactRecord2.EmailAddresses.TryGetValue(INTERNETBusiness, out emailList) && emailList.Count > 0))
                        tmpInfo2 = ((EmailAddress)emailList[0]).Address;
                    else
                        tmpInfo2 = string.Empty;
                    if (tmpInfo1 != tmpInfo2)
                    {
                        Info1.Add(tmpInfo1);
                        Info2.Add(tmpInfo2);
                    }
                    else
                    {
                        if ((contactRecord1.EmailAddresses.TryGetValue(Preferred, out emailList) && emailList.Count > 0) ||
                            (contactRecord1.EmailAddresses.TryGetValue(INTERNETPreferred, out emailList) && emailList.Count > 0))
                            tmpInfo1 = ((EmailAddress)emailList[0]).Address;
                        else
                            tmpInfo1 = string.Empty;

                        if ((contactRecord2.EmailAddresses.TryGetValue(Preferred, out emailList) && emailList.Count > 0) ||
                            (contactRecord2.EmailAddresses.TryGetValue(INTERNETPreferred, out emailList) && emailList.Count > 0))
                            tmpInfo2 = ((EmailAddress)emailList[0]).Address;
                        else
                            tmpInfo2 = string.Empty;
                        if (tmpInfo1 != tmpInfo2)
                        {
                            Info1.Add(tmpInfo1);
                            Info2.Add(tmpInfo2);
                        }
                    }
                }
            }

            if ((contactRecord1.PhoneNumbers != null && contactRecord1.PhoneNumbers.Count > 0) ||
                (contactRecord2.PhoneNumbers != null && contactRecord2.PhoneNumbers.Count > 0))
            {
                ArrayList numberList = null;
                string tmpInfo1 = string.Empty;
                string tmpInfo2 = string.Empty;

                // Phone labels are tried in the order Personal Voice, Business Voice, Cellular,
                // Personal Fax, Business Fax, Voice, Preferred Voice, Pager, Car. The first pair
                // that differs is recorded and the search stops.
                if (contactRecord1.PhoneNumbers.TryGetValue(PersonalVoice, out numberList) && numberList.Count > 0)
                    tmpInfo1 = ((PhoneNumber)numberList[0]).Number;
                else
                    tmpInfo1 = string.Empty;
                if (contactRecord2.PhoneNumbers.TryGetValue(PersonalVoice, out numberList) && numberList.Count > 0)
                    tmpInfo2 = ((PhoneNumber)numberList[0]).Number;
                else
                    tmpInfo2 = string.Empty;
                if (tmpInfo1 != tmpInfo2)
                {
                    Info1.Add(tmpInfo1);
                    Info2.Add(tmpInfo2);
                }
                else
                {
                    if (contactRecord1.PhoneNumbers.TryGetValue(BusinessVoice, out numberList) && numberList.Count > 0)
                        tmpInfo1 = ((PhoneNumber)numberList[0]).Number;
                    else
                        tmpInfo1 = string.Empty;
                    if (contactRecord2.PhoneNumbers.TryGetValue(BusinessVoice, out numberList) && numberList.Count > 0)
                        tmpInfo2 = ((PhoneNumber)numberList[0]).Number;
                    else
                        tmpInfo2 = string.Empty;
                    if (tmpInfo1 != tmpInfo2)
                    {
                        Info1.Add(tmpInfo1);
                        Info2.Add(tmpInfo2);
                    }
                    else
                    {
                        if (contactRecord1.PhoneNumbers.TryGetValue(Cellular, out numberList) && numberList.Count > 0)
                            tmpInfo1 = ((PhoneNumber)numberList[0]).Number;
                        else
                            tmpInfo1 = string.Empty;
                        if (contactRecord2.PhoneNumbers.TryGetValue(Cellular, out numberList) && numberList.Count > 0)
                            tmpInfo2 = ((PhoneNumber)numberList[0]).Number;
                        else
                            tmpInfo2 = string.Empty;
                        if (tmpInfo1 != tmpInfo2)
                        {
                            Info1.Add(tmpInfo1);
                            Info2.Add(tmpInfo2);
                        }
                        else
                        {
                            if (contactRecord1.PhoneNumbers.TryGetValue(PersonalFax, out numberList) && numberList.Count > 0)
                                tmpInfo1 = ((PhoneNumber)numberList[0]).Number;
                            else
                                tmpInfo1 = string.Empty;
                            if (contactRecord2.PhoneNumbers.TryGetValue(PersonalFax, out numberList) && numberList.Count > 0)
                                tmpInfo2 = ((PhoneNumber)numberList[0]).Number;
                            else
                                tmpInfo2 = string.Empty;
                            if (tmpInfo1 != tmpInfo2)
                            {
                                Info1.Add(tmpInfo1);
                                Info2.Add(tmpInfo2);
                            }
                            else
                            {
                                if (contactRecord1.PhoneNumbers.TryGetValue(BusinessFax, out numberList) && numberList.Count > 0)
                                    tmpInfo1 = ((PhoneNumber)numberList[0]).Number;
                                else
                                    tmpInfo1 = string.Empty;
                                if (contactRecord2.PhoneNumbers.TryGetValue(BusinessFax, out numberList) && numberList.Count > 0)
                                    tmpInfo2 = ((PhoneNumber)numberList[0]).Number;
                                else
                                    tmpInfo2 = string.Empty;
                                if (tmpInfo1 != tmpInfo2)
                                {
                                    Info1.Add(tmpInfo1);
                                    Info2.Add(tmpInfo2);
                                }
                                else
                                {
                                    if (contactRecord1.PhoneNumbers.TryGetValue(Voice, out numberList) && numberList.Count > 0)
                                        tmpInfo1 = ((PhoneNumber)numberList[0]).Number;
                                    else
                                        tmpInfo1 = string.Empty;
                                    if (contactRecord2.PhoneNumbers.TryGetValue(Voice, out numberList) && numberList.Count > 0)
                                        tmpInfo2 = ((PhoneNumber)numberList[0]).Number;
                                    else
                                        tmpInfo2 = string.Empty;
                                    if (tmpInfo1 != tmpInfo2)
                                    {
                                        Info1.Add(tmpInfo1);
                                        Info2.Add(tmpInfo2);
                                    }
                                    else
                                    {
                                        if (contactRecord1.PhoneNumbers.TryGetValue(PreferredVoice, out numberList) && numberList.Count > 0)
                                            tmpInfo1 = ((PhoneNumber)numberList[0]).Number;
                                        else
                                            tmpInfo1 = string.Empty;
                                        if (contactRecord2.PhoneNumbers.TryGetValue(PreferredVoice, out numberList) && numberList.Count > 0)
                                            tmpInfo2 = ((PhoneNumber)numberList[0]).Number;
                                        else
                                            tmpInfo2 = string.Empty;
                                        if (tmpInfo1 != tmpInfo2)
                                        {
                                            Info1.Add(tmpInfo1);
                                            Info2.Add(tmpInfo2);
                                        }
                                        else
                                        {
                                            if (contactRecord1.PhoneNumbers.TryGetValue(Pager, out numberList) && numberList.Count > 0)
                                                tmpInfo1 = ((PhoneNumber)numberList[0]).Number;
                                            else
                                                tmpInfo1 = string.Empty;
                                            if (contactRecord2.PhoneNumbers.TryGetValue(Pager, out numberList) && numberList.Count > 0)
                                                tmpInfo2 = ((PhoneNumber)numberList[0]).Number;
                                            else
                                                tmpInfo2 = string.Empty;
                                            if (tmpInfo1 != tmpInfo2)
                                            {
                                                Info1.Add(tmpInfo1);
                                                Info2.Add(tmpInfo2);
                                            }
                                            else
                                            {
                                                if (contactRecord1.PhoneNumbers.TryGetValue(Car, out numberList) && numberList.Count > 0)
                                                    tmpInfo1 = ((PhoneNumber)numberList[0]).Number;
                                                else
                                                    tmpInfo1 = string.Empty;
                                                if (contactRecord2.PhoneNumbers.TryGetValue(Car, out numberList) && numberList.Count > 0)
                                                    tmpInfo2 = ((PhoneNumber)numberList[0]).Number;
                                                else
                                                    tmpInfo2 = string.Empty;
                                                if (tmpInfo1 != tmpInfo2)
                                                {
                                                    Info1.Add(tmpInfo1);
                                                    Info2.Add(tmpInfo2);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if ((contactRecord1.Addresses != null && contactRecord1.Addresses.Count > 0) ||
                (contactRecord2.Addresses != null && contactRecord2.Addresses.Count > 0))
            {
                ArrayList addressList = null;
                string tmpInfo1 = string.Empty;
                string tmpInfo2 = string.Empty;
                // Addresses are tried in the order Personal, Business, Postal, using each record's
                // first address in text form. The first pair that differs is recorded.
                if (contactRecord1.Addresses.TryGetValue(Personal, out addressList) && addressList.Count > 0)
                    tmpInfo1 = TranslatePhysicalAddressToString((PhysicalAddress)addressList[0]);
                else
                    tmpInfo1 = string.Empty;
                if (contactRecord2.Addresses.TryGetValue(Personal, out addressList) && addressList.Count > 0)
                    tmpInfo2 = TranslatePhysicalAddressToString((PhysicalAddress)addressList[0]);
                else
                    tmpInfo2 = string.Empty;
                if (tmpInfo1 != tmpInfo2)
                {
                    Info1.Add(tmpInfo1);
                    Info2.Add(tmpInfo2);
                }
                else
                {
                    if (contactRecord1.Addresses.TryGetValue(Business, out addressList) && addressList.Count > 0)
                        tmpInfo1 = TranslatePhysicalAddressToString((PhysicalAddress)addressList[0]);
                    else
                        tmpInfo1 = string.Empty;
                    if (contactRecord2.Addresses.TryGetValue(Business, out addressList) && addressList.Count > 0)
                        tmpInfo2 = TranslatePhysicalAddressToString((PhysicalAddress)addressList[0]);
                    else
                        tmpInfo2 = string.Empty;
                    if (tmpInfo1 != tmpInfo2)
                    {
                        Info1.Add(tmpInfo1);
                        Info2.Add(tmpInfo2);
                    }
                    else
                    {
                        if (contactRecord1.Addresses.TryGetValue(Postal, out addressList) && addressList.Count > 0)
                            tmpInfo1 = TranslatePhysicalAddressToString((PhysicalAddress)addressList[0]);
                        else
                            tmpInfo1 = string.Empty;
                        if (contactRecord2.Addresses.TryGetValue(Postal, out addressList) && addressList.Count > 0)
                            tmpInfo2 = TranslatePhysicalAddressToString((PhysicalAddress)addressList[0]);
                        else
                            tmpInfo2 = string.Empty;
                        if (tmpInfo1 != tmpInfo2)
                        {
                            Info1.Add(tmpInfo1);
                            Info2.Add(tmpInfo2);
                        }
                    }
                }
            }

            #region remove same field among 1~4 entries, and sort it
            // Stable partition from index 1: pairs whose entries differ are moved in front of
            // equal pairs, keeping their order. count2 is the next slot for a differing pair.
            int count = 1;
            int count2 = 1;
            // Pairs added above always differ, so with fresh lists count and count2 stay equal and
            // nothing moves. Entries already in the lists on entry can be reordered.
            while (count < Info1.Count)
            {
                if (Info1[count] != Info2[count])
                {
                    if (count == count2)
                    {
                        ++count2;
                    }
                    else
                    {
                        string source = Info1[count];
                        string target = Info2[count];
                        Info1.RemoveAt(count);
                        Info2.RemoveAt(count);
                        Info1.Insert(count2, source);
                        Info2.Insert(count2, target);
                        ++count2;
                    }
                }
                ++count;
            }

            // Each list loses its empty entries on its own, walking backwards so removal keeps the
            // indexes valid. The two lists can end up with different lengths: an email pair
            // ("a@x", "") leaves Info1 one entry longer.
            for (int i = Info1.Count - 1; i >= 0; --i)
            {
                if (string.IsNullOrEmpty(Info1[i]))
                {
                    Info1.RemoveAt(i);
                }
            }
            for (int i = Info2.Count - 1; i >= 0; --i)
            {
                if (string.IsNullOrEmpty(Info2[i]))
                {
                    Info2.RemoveAt(i);
                }
            }
            #endregion remove same field among 1~4 entries, and sort it
        }

        /// <summary>
        /// Returns the local file path of the photo under the "UserTile" label, or an empty string
        /// when there is no such photo or it has no URL path.
        /// </summary>
        public string GetDefaultPhotoPath()
        {
            if (Photos.Count == 0)
            {
                return string.Empty;
            }

            Photo photo;
            // Only the "UserTile" photo is considered, even when photos exist under other labels.
            LabelProperty tempLabel = new LabelProperty(new string[] { "UserTile" });

            string prefix = "file:///";
            if (Photos.ContainsKey(tempLabel) &&
                Photos.TryGetValue(tempLabel, out photo) &&
                null != photo.Url &&
                string.IsNullOrEmpty(photo.Url.LocalPath) == false)
            {
                if (photo.Url.LocalPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return photo.Url.LocalPath.Substring(prefix.Length);
                }
                return photo.Url.LocalPath;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the live email list for the label, creating it if needed. Anything the caller
        /// adds goes straight into the record, and the label is already registered for Merge. The
        /// label must not be null, because Dictionary keys cannot be null.
        /// </summary>
        public void GetEmailAddressList(LabelProperty label, out ArrayList addressList)
        {
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.EmailAddress) &&
                Capabilities.TryGetValue(Capability.EmailAddress, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.EmailAddress, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            // An existing list is returned as it is; otherwise an empty one is stored under the
            // label.
            if (EmailAddresses.ContainsKey(label) &&
                EmailAddresses.TryGetValue(label, out addressList))
            {
                return;
            }

            addressList = new ArrayList();
            EmailAddresses.Add(label, addressList);
        }

        /// <summary>
        /// Live address list for the label, created if needed. Entries added through it bypass the
        /// blank and duplicate checks in AddPhysicalAddress.
        /// </summary>
        public void GetPhysicalAddressList(LabelProperty label, out ArrayList addressList)
        {
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.PhysicalAddress) &&
                Capabilities.TryGetValue(Capability.PhysicalAddress, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.PhysicalAddress, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (Addresses.ContainsKey(label) &&
                Addresses.TryGetValue(label, out addressList))
            {
                return;
            }

            addressList = new ArrayList();
            Addresses.Add(label, addressList);
        }

        /// <summary>
        /// Live phone list for the label, created if needed. The caller's additions are not checked
        /// for duplicates.
        /// </summary>
        public void GetPhoneNumberList(LabelProperty label, out ArrayList phoneList)
        {
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.PhoneNumber) &&
                Capabilities.TryGetValue(Capability.PhoneNumber, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.PhoneNumber, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (PhoneNumbers.ContainsKey(label) &&
                PhoneNumbers.TryGetValue(label, out phoneList))
            {
                return;
            }

            phoneList = new ArrayList();
            PhoneNumbers.Add(label, phoneList);
        }

        /// <summary>
        /// A null label means the default IM label, the only one that IMAddressEqual and Merge
        /// read. The label is always registered, then the live list is returned.
        /// </summary>
        public void GetIMAddressList(LabelProperty label, out ArrayList addressList)
        {
            if (label == null)
            {
                string[] tempLabel = new string[] { DefaultIMAddressLabel };     //v2.1 Scenario.39
                label = new LabelProperty(tempLabel);    //v2.1 Scenario.39
            }

            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.IMAddress) &&
                Capabilities.TryGetValue(Capability.IMAddress, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.IMAddress, arr);

                arr.Add(label);
            }

            if (IMAddresses.ContainsKey(label) &&
                IMAddresses.TryGetValue(label, out addressList))
            {
                return;
            }

            addressList = new ArrayList();
            IMAddresses.Add(label, addressList);
        }

        /// <summary>
        /// Live URL list for the label, created if needed, with the label registered under
        /// Capability.Url.
        /// </summary>
        public void GetUrlList(LabelProperty label, out ArrayList urlList)
        {
            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.Url) &&
                Capabilities.TryGetValue(Capability.Url, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.Url, arr);

                if (label != null)
                {
                    arr.Add(label);
                }
            }

            if (Urls.ContainsKey(label) &&
                Urls.TryGetValue(label, out urlList))
            {
                return;
            }

            urlList = new ArrayList();
            Urls.Add(label, urlList);
        }

        /// <summary>
        /// A null label means DefaultNotesLabel, which is what AddNotes and Merge always pass.
        /// Registration happens even when the caller only reads.
        /// </summary>
        public void GetNotesList(LabelProperty label, out ArrayList notesList)
        {
            if (label == null)      //Merdeka
            {
                string[] tempLabel = new string[] { DefaultNotesLabel };     //v2.1 Scenario.39
                label = new LabelProperty(tempLabel);    //v2.1 Scenario.39
            }

            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.Notes) &&
                Capabilities.TryGetValue(Capability.Notes, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.Notes, arr);

                arr.Add(label);
            }

            if (Notes.ContainsKey(label) &&
                Notes.TryGetValue(label, out notesList))
            {
                return;
            }

            notesList = new ArrayList();
            Notes.Add(label, notesList);
        }

        /// <summary>
        ///  Position     work info
        /// </summary>
        /// <param name="label"></param>
        /// <param name="positionList"></param>
        public void GetPositionList(LabelProperty label, out ArrayList positionList)
        {
            // A null label means "Business", the list AddPosition and Merge use.
            // Capability.Position is registered on every call.
            if (label == null)
            {
                string[] tempLabel = new string[] { DefaultPositionLabel };     //v2.1 Scenario.39
                label = new LabelProperty(tempLabel);    //v2.1 Scenario.39
            }

            ArrayList arr;
            if (Capabilities.ContainsKey(Capability.Position) &&
                Capabilities.TryGetValue(Capability.Position, out arr))
            {
                if (arr.Contains(label) == false)
                {
                    arr.Add(label);
                }
            }
            else
            {
                arr = new ArrayList();
                Capabilities.Add(Capability.Position, arr);

                arr.Add(label);
            }

            if (Positions.ContainsKey(label) &&
                Positions.TryGetValue(label, out positionList))
            {
                return;
            }

            positionList = new ArrayList();
            Positions.Add(label, positionList);
        }


        // for Adaptive BAM
        public object Merge(object tc)
        {
            // Engine entry point: merges this record into tc and returns tc, or null when tc is
            // null or the positions conflict.
            if (tc == null)
            {
                return null;
            }

            // Argument order matters: the static Merge changes its first argument, so tc is
            // changed in place and this record is only read.
            return Merge((ContactRecord)tc, this);
        }

        /// <summary>
        /// Key the sync engine matches records on: the default name's formatted name. Reading
        /// DefaultName creates an empty name when there is none.
        /// </summary>
        public string KeyField()
        {
            if (FromApp == FromApplication.Android)
            {
                // Android records with no formatted name fall back to the Name's ToString.
                if (string.IsNullOrEmpty(this.DefaultName.FormattedName))
                {
                    return this.DefaultName.ToString();
                }
            }

            return this.DefaultName.FormattedName;
        }

        /// <summary>
        /// Writes this record as a vCard into a folder named by today's date under path, then
        /// prunes old folders. Any failure is logged and swallowed.
        /// </summary>
        public void Backup(string path)
        {
            try
            {
                // The folder name is yyyyMMdd in invariant culture, so one folder is kept per
                // local day. Several backups on the same day share it, with a GUID file name each.
                string folderPath = path + "\\" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                System.IO.Directory.CreateDirectory(folderPath);
                string[] directoryPath = System.IO.Directory.GetDirectories(path);
                // More than five subfolders, counting today's, triggers deletion of the one with
                // the earliest UTC creation time. Only one folder is deleted per call, so six
                // folders become five.
                if (directoryPath.Length > 5)
                {
                    string directoryName = string.Empty;
                    DateTime tmpPath = DateTime.MaxValue;
                    foreach (string tmpPathName in directoryPath)
                    {
                        // Creation time is compared, not the folder name, so renamed or copied
                        // folders are pruned by when they were created.
                        DateTime createTime = System.IO.Directory.GetCreationTimeUtc(tmpPathName);
                        if (createTime < tmpPath)
                        {
                            tmpPath = createTime;
                            directoryName = tmpPathName;
                        }
                    }
                    if (string.IsNullOrEmpty(directoryName) == false)
                    {
                        System.IO.Directory.Delete(directoryName, true);
                    }
                }

                // The file name is a new GUID with a .vcf extension, so backups never overwrite
                // each other.
                VCard21.ContactRecord2VCardFile(this, folderPath + "\\" + Guid.NewGuid() + ".vcf");
            }
            catch (Exception e)
            {
                TelriRen.Log.WriteLog(contactRecordModuleName, TelriRen.Level.Error, MethodBase.GetCurrentMethod().Name + ", Fail in Backup, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
            }
        }

        /// <summary>
        /// Builds one space-separated line in the order PO box, street, city, state, zip, country,
        /// extended address, skipping empty fields. PhysicalAddressExist, PhysicalAddressEqual and
        /// the difference report all compare this text.
        /// </summary>
        public static string TranslatePhysicalAddressToString(PhysicalAddress physicalAddress)
        {
            StringBuilder strAddress = new StringBuilder();

            if (string.IsNullOrEmpty(physicalAddress.POBox) == false)
            {
                strAddress.Append(physicalAddress.POBox).Append(" ");
            }

            if (string.IsNullOrEmpty(physicalAddress.Street) == false)
            {
                strAddress.Append(physicalAddress.Street).Append(" ");
            }

            if (string.IsNullOrEmpty(physicalAddress.City) == false)
            {
                strAddress.Append(physicalAddress.City).Append(" ");
            }

            if (string.IsNullOrEmpty(physicalAddress.State) == false)
            {
                strAddress.Append(physicalAddress.State).Append(" ");

                // The zip code is written only after a non-empty state. City "Springfield" with
                // zip "12345" and no state gives just "Springfield".
                if (string.IsNullOrEmpty(physicalAddress.ZipCode) == false)
                {
                    strAddress.Append(physicalAddress.ZipCode).Append(" ");
                }
            }

            if (string.IsNullOrEmpty(physicalAddress.Country) == false)
            {
                strAddress.Append(physicalAddress.Country).Append(" ");
            }

            if (string.IsNullOrEmpty(physicalAddress.ExtendedAddress) == false)
            {
                strAddress.Append(physicalAddress.ExtendedAddress).Append(" ");
            }

            // Removes the single trailing space left by the last appended field.
            if (strAddress.Length > 0)
            {
                strAddress.Remove(strAddress.Length - 1, 1);
            }

            return strAddress.ToString();
        }

        #region Show operation.

        /// <summary>
        /// Prints each label and its entries to the console. The property string selects the
        /// formatting: "name" and "position" print field by field, and any other value prints the
        /// element's ToString.
        /// </summary>
        public void ShowProperty(string property, Dictionary<LabelProperty, ArrayList> dictionary)
        {
            Console.WriteLine("\n======================= show {0} =======================", property);

            if (dictionary == null)
            {
                Console.WriteLine("no {0}", property);
                return;
            }

            Array tempArray;
            foreach (KeyValuePair<LabelProperty, ArrayList> kvp in dictionary)
            {
                tempArray = kvp.Value.ToArray();
                Console.WriteLine("Key = " + kvp.Key);
                for (int j = 0; j < tempArray.Length; ++j)
                {
                    // Exact, case-sensitive match; elements under "name" must be Name and under
                    // "position" must be Position, or the cast throws.
                    if (property == "name")
                    {
                        ShowName((Name)tempArray.GetValue(j));
                    }
                    else if (property == "position")
                    {
                        ShowPosition((Position)tempArray.GetValue(j));
                    }
                    else
                    {
                        Console.WriteLine("Value ({0}) = {1}", j, tempArray.GetValue(j));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the backing field directly, so unlike Dates this never creates the dictionary.
        /// </summary>
        public void ShowDate()
        {
            Console.WriteLine("\n======================= show date =======================");

            if (_dateDictionary == null)
            {
                Console.WriteLine("no date");
                return;
            }

            foreach (KeyValuePair<LabelProperty, DateTime> kvp in _dateDictionary)
            {
                Console.WriteLine("Value ({0}) = {1}", kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Only "mailer" and "contactid" print anything. The contact id is read from the field, so
        /// an id that was never generated shows as empty.
        /// </summary>
        public void ShowString(string key)
        {
            if (key == "mailer")
            {
                Console.WriteLine("\n======================= show {0} =======================\n{1}", key, _mailer);
            }
            if (key == "contactid")
            {
                Console.WriteLine("\n======================= show {0} =======================\n{1}", key, _contactId);
            }
        }

        /// <summary>
        /// Prints the name parts; the nickname is not included.
        /// </summary>
        public void ShowName(Name name)
        {
            Console.WriteLine("======================= show name =======================");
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

        /// <summary>
        /// Prints all seven position fields.
        /// </summary>
        public void ShowPosition(Position position)
        {
            Console.WriteLine("======================= show position =======================");
            Console.WriteLine("company = {0}", position.Company);
            Console.WriteLine("department = {0}", position.Department);
            Console.WriteLine("job title = {0}", position.JobTitle);
            Console.WriteLine("office = {0}", position.Office);
            Console.WriteLine("organization = {0}", position.Organization);
            Console.WriteLine("profession = {0}", position.Profession);
            Console.WriteLine("role = {0}", position.Role);
        }

        /// <summary>
        /// Dumps the whole record to the console in a fixed order, and any exception prints only
        /// its message. Reading Names and the other getters can create empty collections and a
        /// default name on the record.
        /// </summary>
        public static void ShowContactRecord(ref ContactRecord contactRecord)
        {
            try
            {
                Console.WriteLine("================= {0} =================", System.Reflection.MethodBase.GetCurrentMethod().Name);
                // "phonoe" matches neither special case, so phone entries print through ToString
                // like other generic values.
                contactRecord.ShowProperty("phonoe", contactRecord.PhoneNumbers);
                contactRecord.ShowProperty("address", contactRecord.Addresses);
                contactRecord.ShowProperty("name", contactRecord.Names);
                contactRecord.ShowProperty("im", contactRecord.IMAddresses);
                contactRecord.ShowProperty("email", contactRecord.EmailAddresses);
                contactRecord.ShowDate();
                contactRecord.ShowString("mailer");
                contactRecord.ShowProperty("notes", contactRecord.Notes);
                contactRecord.ShowProperty("position", contactRecord.Positions);    //Position
                Console.WriteLine("Gender, {0}", contactRecord.Gender);
                contactRecord.ShowString("contactid");
                // ShowString has no "certificate" case, so this call prints nothing.
                contactRecord.ShowString("certificate");
                Console.WriteLine("==========================================================");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        #endregion Show operation.
    }
}
