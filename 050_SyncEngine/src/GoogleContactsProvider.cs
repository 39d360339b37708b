using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BraraRo;
using Google.Contacts;
using Google.GData.Contacts;
using PimSync;
using TelriRen;

namespace SyncEngine
{
    /// <summary>
    /// The contacts of a Google account, keyed by their self URI, for the "Google-Contacts" side
    /// of a pair; written like GoogleCalendarProvider on 031's CGooglePimSync and
    /// ConvertGoogleContact. The photos of the read contacts are kept in temporary files until
    /// ClearPicTempFiles.
    /// </summary>
    public class GoogleContactsProvider : ContactProvider
    {
        private CGooglePimSync googlePimSync;
        private string _account = string.Empty;
        private string _password = string.Empty;
        private DateTime recordedLastSyncTime = DateTime.MinValue;
        private readonly Dictionary<string, CGoogleContact> entries = new Dictionary<string, CGoogleContact>();

        public GoogleContactsProvider(string providerUri)
            : base(providerUri)
        {
        }

        public override DateTime LastSyncTime
        {
            get
            {
                lastSyncTime = recordedLastSyncTime;
                return lastSyncTime;
            }
        }

        public void SetAccountPassword(string account, string password)
        {
            _account = account;
            _password = password;
            googlePimSync = new CGooglePimSync(_account, _password, 0);
        }

        public void SetLastSyncTime(DateTime time)
        {
            lastSyncTime = time;
            recordedLastSyncTime = time;
        }

        /// <summary>Deletes the photo files that reading the contacts left behind.</summary>
        public void ClearPicTempFiles()
        {
            foreach (CGoogleContact contact in entries.Values)
            {
                try
                {
                    if (!string.IsNullOrEmpty(contact.m_strPhotoPath) && File.Exists(contact.m_strPhotoPath))
                    {
                        File.Delete(contact.m_strPhotoPath);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog("GoogleContactsProvider", Level.Warning, MethodBase.GetCurrentMethod().Name + ", " + ex.Message);
                }
            }
        }

        protected override void GenerateRequiredLocalItems(List<string> itemUri)
        {
        }

        /// <summary>The metadata files go in the usual folder, MetadataDir and the provider URI.</summary>
        protected override void InitMetadataStore()
        {
        }

        protected override void UpdateLocalItems()
        {
            ClearLocalItems();
            entries.Clear();
            string message = string.Empty;
            int returnCode = 0;
            List<CGoogleContact> contacts = googlePimSync.GetAllContacts(new ContactsQuery(ContactsQuery.CreateContactsUri("default")), ref message, ref returnCode);
            if (message.Length != 0)
            {
                DataBaseError = true;
                SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("<UpdateLocalItems> " + message));
                return;
            }
            foreach (CGoogleContact contact in contacts)
            {
                CheckCancel();
                Remember(contact);
                SendUpdateLocalProgressReport(this, localItems.Count, contacts.Count);
            }
        }

        private void Remember(CGoogleContact contact)
        {
            BraraRo.ContactRecord tc = new BraraRo.ContactRecord();
            if (!ConvertGoogleContact.CGoogleContact2ContactRecord(contact, ref tc))
            {
                SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot convert the Google contact to an ContactRecord!"));
            }
            string id = contact.m_ContactEntry.SelfUri.Content;
            tc.ContactID = id;
            entries[id] = contact;
            localItems[id] = tc;
            localLastModificationTimesUtc[id] = contact.m_ContactEntry.Updated.ToUniversalTime();
            if (contact.m_ContactEntry.Updated.ToUniversalTime() > recordedLastSyncTime)
            {
                recordedLastSyncTime = contact.m_ContactEntry.Updated.ToUniversalTime();
            }
            IndexKeyField(id, tc);
        }

        protected override BraraRo.ContactRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = SyncErrorCode.Success;
            BraraRo.ContactRecord item;
            return localItems.TryGetValue(itemUri, out item) ? item : null;
        }

        protected override bool SaveLocalItem(ItemMetadata savingItem, BraraRo.ContactRecord tc, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            newLastWriteTimeUtc = DateTime.MinValue;
            errorCode = SyncErrorCode.Success;
            string message = string.Empty;
            int returnCode = 0;
            CGoogleContact contact;
            bool exists = entries.TryGetValue(savingItem.Uri, out contact);
            if (!exists)
            {
                contact = new CGoogleContact();
            }
            bool dirty;
            if (!ConvertGoogleContact.ContactRecord2CGoogleContact(tc, ref contact, out dirty))
            {
                errorCode = SyncErrorCode.UnsupportedDataOperation;
                return false;
            }
            if (exists && !dirty)
            {
                newLastWriteTimeUtc = localLastModificationTimesUtc[savingItem.Uri];
                return true;
            }
            ContactEntry saved = exists
                ? googlePimSync.UpdateContact(contact.m_ContactEntry, ref message, ref returnCode)
                : googlePimSync.InsertContact(contact.m_ContactEntry, ref message, ref returnCode);
            if (saved == null || message.Length != 0)
            {
                errorCode = SyncErrorCode.OperationFailure;
                return false;
            }
            if (!string.IsNullOrEmpty(contact.m_strPhotoPath) && File.Exists(contact.m_strPhotoPath))
            {
                googlePimSync.UpdateContactPhoto(contact.m_strPhotoPath, saved.EditUri.Content == null ? null : new Uri(saved.EditUri.Content), ref message, ref returnCode);
            }
            CGoogleContact read = new CGoogleContact(saved, contact.m_strPhotoPath);
            savingItem.Uri = saved.SelfUri.Content;
            Remember(read);
            newLastWriteTimeUtc = localLastModificationTimesUtc[savingItem.Uri];
            return true;
        }

        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = SyncErrorCode.Success;
            CGoogleContact contact;
            if (!entries.TryGetValue(itemUri, out contact))
            {
                return false;
            }
            string message = string.Empty;
            int returnCode = 0;
            googlePimSync.DeleteContact(contact.m_ContactEntry.EditUri.Content, contact.m_ContactEntry.Etag, ref message, ref returnCode);
            if (message.Length != 0)
            {
                errorCode = SyncErrorCode.OperationFailure;
                return false;
            }
            entries.Remove(itemUri);
            localItems.Remove(itemUri);
            localLastModificationTimesUtc.Remove(itemUri);
            return true;
        }
    }
}
