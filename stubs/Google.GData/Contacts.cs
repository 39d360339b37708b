// Stand-in for the Google Data client library's contacts API (namespaces Google.GData.Contacts
// and Google.Contacts): the contacts service, its queries, feeds and entries (contacts and
// groups), and the request class that sets a contact's photo. Contacts live in the local store
// under www.google.com/m8/feeds/contacts/<account>/full, their photos under
// www.google.com/m8/feeds/photos/media/<account>/<id>.
using System;
using System.IO;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Contacts
{
    [Serializable]
    public class Website : CommonAttributes
    {
        public string Href { get; set; }
    }

    /// <summary>
    /// A dated event of a contact (an anniversary and the like).
    /// </summary>
    [Serializable]
    public class Event
    {
        public Event() { When = new When(); }
        public string Relation { get; set; }
        public string Label { get; set; }
        public When When { get; set; }
    }

    [Serializable]
    public class Relation
    {
        public string Value { get; set; }
        public string Rel { get; set; }
        public string Label { get; set; }
    }

    [Serializable]
    public class ContactEntry : AtomEntry
    {
        public ContactEntry()
        {
            Emails = new ExtensionCollection<EMail>();
            Phonenumbers = new ExtensionCollection<PhoneNumber>();
            PostalAddresses = new ExtensionCollection<StructuredPostalAddress>();
            IMs = new ExtensionCollection<IMAddress>();
            Organizations = new ExtensionCollection<Organization>();
            GroupMembership = new ExtensionCollection<GroupMembership>();
            Websites = new ExtensionCollection<Website>();
            Events = new ExtensionCollection<Event>();
            Relations = new ExtensionCollection<Relation>();
        }

        public Name Name { get; set; }
        public string Nickname { get; set; }
        public string Birthday { get; set; }
        public string Location { get; set; }
        public ExtensionCollection<EMail> Emails { get; private set; }
        public ExtensionCollection<PhoneNumber> Phonenumbers { get; private set; }
        public ExtensionCollection<StructuredPostalAddress> PostalAddresses { get; private set; }
        public ExtensionCollection<IMAddress> IMs { get; private set; }
        public ExtensionCollection<Organization> Organizations { get; private set; }
        public ExtensionCollection<GroupMembership> GroupMembership { get; private set; }
        public ExtensionCollection<Website> Websites { get; private set; }
        public ExtensionCollection<Event> Events { get; private set; }
        public ExtensionCollection<Relation> Relations { get; private set; }
        public bool Deleted { get; set; }

        internal override void MarkDeleted()
        {
            Deleted = true;
        }

        /// <summary>
        /// The contact's photo, or null while it has none.
        /// </summary>
        public Uri PhotoUri { get; set; }
        public string PhotoEtag { get; set; }

        public StructuredPostalAddress PrimaryPostalAddress
        {
            get
            {
                foreach (StructuredPostalAddress address in PostalAddresses)
                {
                    if (address.Primary)
                    {
                        return address;
                    }
                }
                return null;
            }
        }
    }

    [Serializable]
    public class GroupEntry : AtomEntry
    {
        /// <summary>
        /// The name of a system group (Contacts, Friends, ...), or null for one made by the user.
        /// </summary>
        public string SystemGroup { get; set; }
        public bool Deleted { get; set; }

        public new GroupEntry Update()
        {
            return (GroupEntry)base.Update();
        }
    }

    public class ContactsFeed : AtomFeed
    {
    }

    public class GroupsFeed : AtomFeed
    {
    }

    public class ContactsQuery : FeedQuery
    {
        public const string contactsBaseUri = "http://www.google.com/m8/feeds/contacts/";

        public ContactsQuery(string queryUri) : base(queryUri) { }

        public static string CreateContactsUri(string userID)
        {
            return contactsBaseUri + userID + "/full";
        }

        public string OrderBy { get; set; }
        public string SortOrder { get; set; }
        public bool ShowDeleted { get; set; }
        public string Group { get; set; }

        internal override bool ShowsDeleted
        {
            get { return ShowDeleted; }
        }

        internal override bool Matches(AtomEntry entry)
        {
            ContactEntry contact = entry as ContactEntry;
            if (!String.IsNullOrEmpty(Group) && contact != null && !contact.GroupMembership.Exists(g => g.HRef == Group))
            {
                return false;
            }
            return base.Matches(entry);
        }
    }

    public class GroupsQuery : FeedQuery
    {
        public const string groupsBaseUri = "http://www.google.com/m8/feeds/groups/";

        public GroupsQuery(string queryUri) : base(queryUri) { }

        public static string CreateGroupsUri(string userID)
        {
            return groupsBaseUri + userID + "/full";
        }
    }

    /// <summary>
    /// The contacts and groups of the signed-in account.
    /// </summary>
    public class ContactsService : Service
    {
        public const string GContactService = "contacts";

        public ContactsService(string applicationName) : base(GContactService, applicationName)
        {
        }

        public ContactsFeed Query(ContactsQuery feedQuery)
        {
            return Query(feedQuery, new ContactsFeed());
        }

        public GroupsFeed Query(GroupsQuery feedQuery)
        {
            return Query(feedQuery, new GroupsFeed());
        }

        protected override string MediaUriOf(AtomEntry entry)
        {
            ContactEntry contact = entry as ContactEntry;
            return contact != null && contact.PhotoUri != null ? contact.PhotoUri.ToString() : null;
        }

        /// <summary>
        /// Stores a contact's photo and points the contact at it.
        /// </summary>
        internal void SetPhoto(ContactEntry contact, Stream photo)
        {
            LocalStore.Account account = Account;
            ContactEntry stored = (ContactEntry)LocalStore.Load(account, contact.EditUri.Content);
            string id = stored.SelfUri.Content.Substring(stored.SelfUri.Content.LastIndexOf('/') + 1);
            stored.PhotoUri = new Uri("http://www.google.com/m8/feeds/photos/media/" + account.Name + "/" + id);
            LocalStore.SaveMedia(account, stored.PhotoUri.ToString(), photo);
            stored.PhotoEtag = "\"" + DateTime.UtcNow.Ticks.ToString("x") + "\"";
            LocalStore.Save(account, stored);
            contact.PhotoUri = stored.PhotoUri;
            contact.PhotoEtag = stored.PhotoEtag;
            contact.Etag = stored.Etag;
        }
    }
}

namespace Google.Contacts
{
    using Google.GData.Contacts;

    public class Contact : Entry
    {
        public ContactEntry ContactEntry { get { return (ContactEntry)AtomEntry; } }
    }

    public class ContactsRequest : FeedRequest<ContactsService>
    {
        public ContactsRequest(RequestSettings settings) : base(settings, new ContactsService(settings.Application))
        {
        }

        public void SetPhoto(Contact contact, Stream photo)
        {
            Service.SetPhoto(contact.ContactEntry, photo);
        }
    }
}
