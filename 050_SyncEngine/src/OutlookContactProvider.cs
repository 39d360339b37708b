using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BraraRo;
using Outlook = Microsoft.Office.Interop.Outlook;
using TelriRen;

namespace SyncEngine
{
    /// <summary>
    /// The contacts of Outlook's default contacts folder, keyed by EntryID, for the
    /// "Outlook-Contacts" side of a pair. Like WindowsContactsProvider it refuses to overwrite or
    /// delete a contact that changed in Outlook after it was read.
    /// </summary>
    public class OutlookContactProvider : ContactProvider, IDisposable
    {
        private Outlook.Application outlookApp;
        private Outlook.MAPIFolder folder;
        private ConvertOutlookContact.OutlookVersion version;

        public OutlookContactProvider(string providerUri)
            : base(providerUri)
        {
        }

        private Outlook.MAPIFolder Folder
        {
            get
            {
                if (folder == null)
                {
                    outlookApp = new Outlook.Application();
                    version = outlookApp.Version.StartsWith("11.") ? ConvertOutlookContact.OutlookVersion.Outlook2003 : ConvertOutlookContact.OutlookVersion.Outlook2007;
                    folder = outlookApp.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
                }
                return folder;
            }
        }

        private Outlook.ContactItem Find(string entryId)
        {
            foreach (object item in Folder.Items)
            {
                Outlook.ContactItem contact = item as Outlook.ContactItem;
                if (contact != null && contact.EntryID == entryId)
                {
                    return contact;
                }
            }
            return null;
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
            foreach (object item in Folder.Items)
            {
                Outlook.ContactItem contact = item as Outlook.ContactItem;
                if (contact == null)
                {
                    continue;
                }
                BraraRo.ContactRecord tc = new BraraRo.ContactRecord();
                if (!ConvertOutlookContact.OutlookContact2ContactRecord(contact, ref tc))
                {
                    SendErrorReport(this, (int)GenericSyncProvider.Message.ERROR_GETITEM_FAIL, new Exception("Cannot convert the Outlook contact to an ContactRecord!"));
                }
                tc.ContactID = contact.EntryID;
                Remember(contact, tc);
                SendUpdateLocalProgressReport(this, localItems.Count, Folder.Items.Count);
            }
        }

        private void Remember(Outlook.ContactItem contact, BraraRo.ContactRecord tc)
        {
            string id = contact.EntryID;
            localItems[id] = tc;
            localLastModificationTimesUtc[id] = contact.LastModificationTime.ToUniversalTime();
            IndexKeyField(id, tc);
        }

        /// <summary>The contact as read, or null when it is gone or changed since.</summary>
        protected override BraraRo.ContactRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            Outlook.ContactItem contact = Find(itemUri);
            if (contact == null || !localItems.ContainsKey(itemUri)
                || contact.LastModificationTime.ToUniversalTime() != localLastModificationTimesUtc[itemUri])
            {
                return null;
            }
            return localItems[itemUri];
        }

        protected override bool SaveLocalItem(ItemMetadata savingItem, BraraRo.ContactRecord tc, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            newLastWriteTimeUtc = DateTime.MinValue;
            errorCode = 0;
            Outlook.ContactItem contact = null;
            if (localItems.ContainsKey(savingItem.Uri))
            {
                contact = Find(savingItem.Uri);
                // A contact changed in Outlook after it was read is not overwritten.
                if (contact == null || contact.LastModificationTime.ToUniversalTime() != localLastModificationTimesUtc[savingItem.Uri])
                {
                    return false;
                }
                try
                {
                    if (!ConvertOutlookContact.IsDirty(localItems[savingItem.Uri], tc))
                    {
                        newLastWriteTimeUtc = localLastModificationTimesUtc[savingItem.Uri];
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("OutlookContactProvider", Level.Warning, MethodBase.GetCurrentMethod().Name + ", Fail in IsDirty, Exception: " + e.Message);
                }
            }
            else
            {
                contact = (Outlook.ContactItem)Folder.Items.Add(Outlook.OlItemType.olContactItem);
            }
            try
            {
                if (!ConvertOutlookContact.ContactRecord2OutlookContact(version, tc, ref contact))
                {
                    throw new Exception("Cannot convert the ContactRecord to an Outlook contact!");
                }
                contact.Save();
            }
            catch (Exception e)
            {
                Log.WriteLog("OutlookContactProvider", Level.Warning, MethodBase.GetCurrentMethod().Name + ", Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                errorCode = (int)GenericSyncProvider.Message.ERROR_SAVEITEM_FAIL;
                return false;
            }
            savingItem.Uri = contact.EntryID;
            BraraRo.ContactRecord saved = new BraraRo.ContactRecord();
            ConvertOutlookContact.OutlookContact2ContactRecord(contact, ref saved);
            saved.ContactID = contact.EntryID;
            Remember(contact, saved);
            newLastWriteTimeUtc = localLastModificationTimesUtc[contact.EntryID];
            return true;
        }

        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            Outlook.ContactItem contact = Find(itemUri);
            if (contact == null || !localLastModificationTimesUtc.ContainsKey(itemUri)
                || contact.LastModificationTime.ToUniversalTime() != localLastModificationTimesUtc[itemUri])
            {
                return false;
            }
            contact.Delete();
            localItems.Remove(itemUri);
            localLastModificationTimesUtc.Remove(itemUri);
            return true;
        }

        /// <summary>Lets Outlook go after a sync.</summary>
        public void Dispose()
        {
            folder = null;
            outlookApp = null;
        }
    }
}
