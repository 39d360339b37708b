/*
 * Keeps a Windows Contacts store in step with a sync framework by caching converted contact
 * records by contact Id, together with each file's last write time and an index of Ids per key
 * field. UpdateLocalItems builds these caches and can delete duplicate contacts. GetLocalItem,
 * SaveLocalItem and DeleteLocalItem compare a file's current write time with the cached one before
 * reading, writing or removing, so outside edits are detected. SaveLocalItem writes a record back,
 * trims the saved file, refreshes the caches and, when an incoming item resolves to a contact with
 * another Id, folds the two metadata entries into one. While auto sync is on, a file watcher on
 * the store folder turns file events into change notifications.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

using TelriRen;
using Microsoft.Synchronization;

using contactLib = Microsoft.Communications.Contacts;
using contactAlririo = BraraRo;
using System.Collections.Generic;

namespace SyncEngine
{
    public class WindowsContactsProvider : ContactProvider
    {
        private const string ContactFileExtension = ".contact";
        /// <summary>
        /// Field initializers run before the base constructor, so _mgr and the watcher already
        /// exist here. The watcher raises events only if auto sync is already on; otherwise it
        /// stays idle until the AutoSyncEnabled setter turns it on.
        /// </summary>
        public WindowsContactsProvider(string providerUri)
            : base(providerUri)
        {
            fileSystemWatcher.Path = _mgr.RootDirectory;
            fileSystemWatcher.Filter = "*" + ContactFileExtension;
            fileSystemWatcher.Created += new FileSystemEventHandler(fileSystemWatcher_Created);
            fileSystemWatcher.Deleted += new FileSystemEventHandler(fileSystemWatcher_Deleted);
            fileSystemWatcher.Renamed += new RenamedEventHandler(fileSystemWatcher_Renamed);
            fileSystemWatcher.Changed += new FileSystemEventHandler(fileSystemWatcher_Changed);
            fileSystemWatcher.EnableRaisingEvents = this.autoSyncEnabled; 
        }

        public override bool AutoSyncEnabled
        {
            get
            {
                return base.AutoSyncEnabled;
            }
            set
            {
                base.AutoSyncEnabled = value;
                // The watcher follows the autoSyncEnabled field as it stands after the base setter
                // has run, so turning auto sync off also stops file events.
                fileSystemWatcher.EnableRaisingEvents = this.autoSyncEnabled;
            }
        }

        protected override void GenerateRequiredLocalItems(List<string> itemUri)
        {
        }

        /// <summary>
        /// Each provider Uri gets its own subfolder under the metadata directory, holding the four
        /// store files; CreateDirectory leaves an existing folder as it is.
        /// </summary>
        protected override void InitMetadataStore()
        {
            string folder = GenericSyncProvider.MetadataDir + "\\" + providerUri;
            Directory.CreateDirectory(folder);
            KnowledgeFilePath = Path.Combine(folder, "Knowledge.msf");
            MetadataFilePath = Path.Combine(folder, "Metadata.msf");
            ReplicaIdFilePath = Path.Combine(folder, "ReplicaId.msf");
            TickCountFilePath = Path.Combine(folder, "TickCount.msf");
        }

        /// <summary>
        /// The caches are rebuilt only when an earlier dictionary update in SaveLocalItem failed or
        /// nothing is cached yet; otherwise this call does nothing.
        /// </summary>
        protected override void UpdateLocalItems()
        {
            if (dicAutoUpdateFailed || localItems.Count == 0)
            {
                dicAutoUpdateFailed = false;
                localItems.Clear();
                localLastModificationTimesUtc.Clear();
                localKeyFieldItems.Clear();

                modifiedItems.Clear();

                System.Collections.IEnumerable contacts = _mgr.GetContactCollection();
                List<string> remo = new List<string>();
                foreach (contactLib.Contact item in contacts)
                {
                    contactAlririo.ContactRecord tc = new contactAlririo.ContactRecord();
                    // A failed conversion is reported, but the loop goes on and the record is
                    // still cached in whatever state tc holds.
                    if (!contactAlririo.ConvertWindowContact.WindowContact2ContactRecord(item, ref tc))
                    {
                        SendErrorReport(this, (int)GenericSyncProvider.Message.ERROR_GETITEM_FAIL, new Exception("Cannot convert the WindowsContacts to an ContactRecord!"));
                    }
                    string id = item.Id;
                    string keyField = tc.KeyField();
                    // Ids are grouped by key field. A duplicate is only possible when an earlier
                    // contact in this pass produced the same key field.
                    if (localKeyFieldItems.ContainsKey(keyField))
                    {
                        if (EnableAutoRemoveDuplicated)
                        {
                            bool removeLater = false;
                            foreach (string itemid in localKeyFieldItems[keyField])
                            {
                                contactAlririo.ContactRecord backupItem = null;
                               
                                if (localItems.TryGetValue(itemid, out backupItem))
                                {
                                    // Example: if contacts A and B share a key field and B equals
                                    // A, then B is backed up, queued for removal and left out of
                                    // every cache. A later C with the same key field but other
                                    // content is appended to the Id list.
                                    if (tc.Equals(backupItem))
                                    {                                   
                                        tc.Backup(GenericSyncProvider.MetadataDir + "\\Backup");                                        
                                        remo.Add(id);       
                                        removeLater = true;                                   
                                        break;
                                    }
                                }
                            }
                            // A skipped duplicate gets no cache entry, so the manager can remove
                            // it afterwards without leaving a stale record behind.
                            if (removeLater)
                                continue;
                        }
                        localKeyFieldItems[keyField].Add(id);
                    }
                    else
                    {
                        List<string> ids = new List<string>();
                        ids.Add(id);
                        localKeyFieldItems.Add(keyField, ids);
                    }

                    localItems.Add(id, tc);
                    FileInfo fi = new FileInfo(item.Path);
                    localLastModificationTimesUtc.Add(id, fi.LastWriteTimeUtc);
                    // The progress report passes the running count with a total of 0.
                    SendUpdateLocalProgressReport(this, localItems.Count, 0);
                }
                // Removal waits until the enumeration has finished, so the contact collection is
                // not changed while it is being iterated.
                foreach (string r in remo)
                {
                    _mgr.Remove(r);
                }
            }
        }

        /// <summary>
        /// Returns null when the manager has no contact for the Id, as well as in the stale cases
        /// below; errorCode is always 0 on return.
        /// </summary>
        protected override contactAlririo.ContactRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            contactLib.Contact contact;

            if (!_mgr.TryGetContact(itemUri, out contact))
            {
                return null;
            }

            FileInfo fi = new FileInfo(contact.Path);
            // A changed write time marks an outside edit since loading. Returning null makes the
            // caller treat the cached copy as stale. An Id with no recorded time also returns null.
            DateTime recordedUtc;
            if (!localLastModificationTimesUtc.TryGetValue(itemUri, out recordedUtc) || fi.LastWriteTimeUtc != recordedUtc)
            {
                return null;
            }

            return localItems[itemUri];

        }

        /// <summary>
        /// Returns false when a cached contact is gone or was edited outside since loading, and
        /// when conversion fails; only the conversion failure sets errorCode. Otherwise it returns
        /// true and reports the file's new write time.
        /// </summary>
        protected override bool SaveLocalItem(ItemMetadata savingItem, contactAlririo.ContactRecord tc, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            newLastWriteTimeUtc = DateTime.MinValue;
            errorCode = 0;

            contactLib.Contact contact = null;
            bool create = true;    
            bool commit = true;      
            string contactPath = null;
            FileInfo fi = null;

            string savingId = savingItem.Uri;

            // There are three cases: the Id is cached (update unless changed outside), the Id is
            // only known to the manager (update if the recorded time matches, else create), or the
            // Id is unknown (create).
            if (localItems.ContainsKey(savingId))
            {
                if (!_mgr.TryGetContact(savingId, out contact))
                {
                    return false;
                }
                contactPath = contact.Path;
                fi = new FileInfo(contactPath);
                // A differing write time means the file was edited outside since it was cached;
                // refusing the save keeps that edit.
                if (fi.LastWriteTimeUtc != localLastModificationTimesUtc[savingId])
                {
                    return false;
                }
                create = false;
            }
            else if (_mgr.TryGetContact(savingId, out contact)) 
            {
                contactPath = contact.Path;
                fi = new FileInfo(contactPath);
                // This looks up the dictionary by contact.Id even though savingId was not found in
                // localItems. An Id with no recorded write time is treated as a mismatch.
                DateTime recordedUtc;
                if (localLastModificationTimesUtc.TryGetValue(contact.Id, out recordedUtc) && fi.LastWriteTimeUtc == recordedUtc)
                {
                    create = false;
                }
                else
                {
                    contact = null;
                }
            }

            if (contact == null)
            {
                contact = new contactLib.Contact();               
            }
            else
            {
                // An existing contact is written only if the record differs from the cached one;
                // if the comparison throws, it is treated as dirty.
                try
                {
                    commit = contactAlririo.ConvertWindowContact.IsDirty(localItems[contact.Id], tc);
                }
                catch (Exception e)
                {
                    TelriRen.Log.WriteLog("WindowsContactsProvider", TelriRen.Level.E_WARNING, MethodBase.GetCurrentMethod().Name + ", Fail in IsDirty, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                    commit = true;
                }
            }

            if (commit)
            {
                try
                {
                    // A false result from the converter is turned into an exception, so both
                    // failure kinds take the same logging and error-code path.
                    if (!contactAlririo.ConvertWindowContact.ContactRecord2WindowContact(tc, ref contact))
                    {
                        throw new Exception("Cannot convert the ContactRecord to a WindowsContacts!");
                    }
                }
                catch (Exception e) 
                {
                    TelriRen.Log.WriteLog("WindowsContactsProvider", TelriRen.Level.E_WARNING, MethodBase.GetCurrentMethod().Name + ", Fail in ContactRecord2WindowContact, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                    errorCode = (int)GenericSyncProvider.Message.ERROR_SAVEITEM_FAIL;
                    return false;
                }
            }

            if (create)
            {
                // A new contact gets its Id from the manager, so the sync item's Uri is moved over
                // to it once the contact has a file path.
                _mgr.AddContactByRef(ref contact);

                if (!String.IsNullOrEmpty(contact.Path))
                {
                    savingItem.Uri = contact.Id;
                    contactPath = contact.Path;
                    fi = new FileInfo(contactPath);
                }
            }
            else
            {
                // The Id is read before CommitChanges, which lets the code detect a contact whose
                // Id changes on commit.
                string oldUri = contact.Id;
                if (commit)
                {
                    contact.CommitChanges();
                }
                // Example: if savingItem.Uri is "X" but it resolved to a contact with Id "Y", the
                // metadata for "Y" (following any new Id) takes the change, and "X" becomes a
                // tombstone with an empty Uri.
                if (oldUri != savingItem.Uri)
                {
                    ItemMetadata metaData = new ItemMetadata();
                    if (!metadataStore.TryGetItem(oldUri, out metaData))
                    {
                        SendErrorReport(this, (int)GenericSyncProvider.Message.ERROR_GETITEM_FAIL, new Exception("Dictionary and MetaData are mismatching! It is impossible!"));
                    }

                    if (oldUri != contact.Id)
                    {
                        metaData.Uri = contact.Id;                     
                        contactPath = contact.Path;
                        fi = new FileInfo(contactPath);
                    }
                    // Both entries get a new change version from the current tickCount, so the
                    // merge is seen as a local change on the next sync.
                    metaData.ChangeVersion = new SyncVersion(0, tickCount);
                    fi.Refresh();
                    metaData.LastWriteTimeUtc = fi.LastWriteTimeUtc;
                    savingItem.IsTombstone = true;
                    savingItem.Uri = string.Empty;
                    savingItem.ChangeVersion = new SyncVersion(0, tickCount);
                    metadataStore.SetItemInfo(metaData);
                    metadataStore.SetItemInfo(savingItem);

                }
                else if (oldUri != contact.Id)
                {
                    savingItem.Uri = contact.Id;
                    contactPath = contact.Path;
                    fi = new FileInfo(contactPath);
                }
            }

            // The saved Id is recorded whether or not anything was written; the list is cleared on
            // each rebuild in UpdateLocalItems.
            modifiedItems.Add(contact.Id);       

            if (commit)
            {
                string content = "";
                TextReader trReader = null;
                TextWriter trWriter = null;

                try
                {
                    string contactTag = "</c:contact>";
                    bool changed = false;

                    // The reader is closed and set to null right away, so the finally block does
                    // not close it again and the file is free to be rewritten.
                    trReader = File.OpenText(contactPath);
                    content = trReader.ReadToEnd();
                    trReader.Close();
                    trReader = null;

                    if (content.IndexOf("file:///") > 0)
                    {
                        content = content.Replace("file:///", "");
                        changed = true;
                    }

                    // The saved file is cut off right after the closing contact tag. If the tag is
                    // missing, the content is left as it is.
                    int idx = content.IndexOf(contactTag);
                    int last = idx + contactTag.Length;
                    if (idx >= 0 && content.Length > last)
                    {
                        content = content.Substring(0, last);
                        changed = true;
                    }

                    // The file is rewritten only when the text changed, so an untouched file keeps
                    // its write time.
                    if (changed)
                    {
                        trWriter = new StreamWriter(contactPath);
                        trWriter.Write(content);
                    }
                }
                finally
                {
                    // The writer is closed here, which flushes the new content to disk before the
                    // write time is read below.
                    if (trReader != null)
                    {
                        trReader.Close();
                    }

                    if (trWriter != null)
                    {
                        trWriter.Close();
                    }
                }

                // The write time is read after this method's own edits, so later checks do not
                // mistake them for an outside edit.
                fi.Refresh();
                newLastWriteTimeUtc = fi.LastWriteTimeUtc;

                try
                {
                    contactAlririo.ContactRecord newContactRecord = new contactAlririo.ContactRecord();
                    if (!contactAlririo.ConvertWindowContact.WindowContact2ContactRecord(contact, ref newContactRecord))
                    {
                        throw new Exception("Cannot convert the WindowsContacts to an ContactRecord!");
                    }

                    // The record is rebuilt from the saved contact rather than taken from tc, so
                    // the cache matches what the store now holds.
                    if (localItems.ContainsKey(contact.Id))
                    {
                        localItems[contact.Id] = newContactRecord;
                        localLastModificationTimesUtc[contact.Id] = newLastWriteTimeUtc;
                    }
                    else
                    {
                        // A new Id enters the key-field index only when EnableAutoMerge is set;
                        // localItems and the write-time cache are filled either way.
                        if (EnableAutoMerge)
                        {
                            if (newContactRecord != null)
                            {
                                string keyField = newContactRecord.KeyField();
                                if (localKeyFieldItems.ContainsKey(keyField))
                                {
                                    localKeyFieldItems[keyField].Add(contact.Id);
                                }
                                else
                                {
                                    List<string> ids = new List<string>();
                                    ids.Add(contact.Id);
                                    localKeyFieldItems.Add(keyField, ids);
                                }
                            }
                        }
                        localItems.Add(contact.Id, newContactRecord);
                        localLastModificationTimesUtc.Add(contact.Id, newLastWriteTimeUtc);
                    }
                }
                catch (Exception e)
                {
                    // This failure is only logged. The flag makes the next UpdateLocalItems
                    // rebuild every cache from scratch.
                    TelriRen.Log.WriteLog("WindowsContactsProvider", TelriRen.Level.E_WARNING, MethodBase.GetCurrentMethod().Name + ", Fail in WindowContact2ContactRecord when update the dictionaries, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                    dicAutoUpdateFailed = true;
                }
            }

            // True is returned even when the dictionary update failed; when nothing was committed,
            // newLastWriteTimeUtc stays DateTime.MinValue and the caches are untouched.
            return true;
        }

        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            contactLib.Contact contact;

            // A contact the manager no longer knows is not removed from the caches here; the call
            // just fails.
            if (!_mgr.TryGetContact(itemUri, out contact))
            {
                return false;
            }

            string contactPath = contact.Path;
            FileInfo fi = new FileInfo(contactPath);
            // The delete is refused when the file was edited after loading, so an outside change
            // is not lost, or when no write time was recorded. The key-field index is not updated here.
            DateTime recordedUtc;
            if (!localLastModificationTimesUtc.TryGetValue(itemUri, out recordedUtc) || fi.LastWriteTimeUtc != recordedUtc)
            {
                return false;
            }

            // The contact is removed from the store before its cache entries, so the caches change
            // only after the check above has passed.
            _mgr.Remove(itemUri);

            localItems.Remove(itemUri);
            localLastModificationTimesUtc.Remove(itemUri);

            return true;
        }

        /// <summary>
        /// All four watcher events lead to the same notification; FileSystemWatcher raises them on
        /// thread-pool threads, not on the thread that built the provider.
        /// </summary>
        private void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            ContactChangeDetected(e);
        }

        private void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            ContactChangeDetected(e);
        }

        private void fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            ContactChangeDetected(e);
        }

        private void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            ContactChangeDetected(e);
        }

        /// <summary>
        /// The Id is the file name up to its first dot: "abc.def.contact" gives "abc". For a
        /// rename, e.Name is the new name.
        /// </summary>
        private void ContactChangeDetected(FileSystemEventArgs e)
        {
            string fileName = e.Name;
            string[] args = fileName.Split('.');
            FireChangeDetectedEvent(args[0]);
        }

        /// <summary>
        /// The contact manager created with each provider; its RootDirectory is the folder the
        /// watcher watches.
        /// </summary>
        contactLib.ContactManager _mgr = new contactLib.ContactManager();
        FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
        /// <summary>
        /// Set when SaveLocalItem could not refresh the caches, and cleared at the start of the
        /// next full rebuild.
        /// </summary>
        bool dicAutoUpdateFailed = false;
        List<string> modifiedItems = new List<string>();
    }
}
