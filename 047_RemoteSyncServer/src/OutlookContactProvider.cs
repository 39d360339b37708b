/*
 * Adapts the default Outlook contacts folder to the generic SyncProvider contract, exchanging
 * ContactRecord values keyed by Outlook EntryID. Outlook is started lazily through the outlookApp
 * property, and outlookFolder builds on it to open the MAPI contacts folder; both are cached on
 * first use. GetDataStatus captures the current IDs and the newest modification time, which a
 * caller can later pass back to GetChange to derive New, Modified and Deleted entries. Every
 * lookup walks the whole folder, skipping items that are not ContactItem.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using BraraRo;

namespace RemoteSyncServer
{
    public class OutlookContactProvider : SyncProvider<BraraRo.ContactRecord>
    {
        Microsoft.Office.Interop.Outlook.Application _outlookApp = null;
        Microsoft.Office.Interop.Outlook.NameSpace _outlookNS = null;
        Microsoft.Office.Interop.Outlook.MAPIFolder _outlookFolder = null;
        /// <summary>
        /// Set only when Outlook reports a version beginning with "11." or "12."; any other version
        /// leaves the enum's default value, which is then passed to every
        /// ContactRecord2OutlookContact call.
        /// </summary>
        BraraRo.ConvertOutlookContact.OutlookVersion _version;

        private Microsoft.Office.Interop.Outlook.Application outlookApp
        {
            get
            {
                if (_outlookApp == null)
                {
                    try
                    {
                        // Runs once per provider instance; later reads return the cached
                        // application and do not re-check the version.
                        _outlookApp = new Microsoft.Office.Interop.Outlook.Application();
                        if (_outlookApp.Version.StartsWith("11."))
                            _version = ConvertOutlookContact.OutlookVersion.v11;
                        else if (_outlookApp.Version.StartsWith("12."))
                            _version = ConvertOutlookContact.OutlookVersion.v12;
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        throw e;
                    }
                }
                return _outlookApp;
            }
        }

        private Microsoft.Office.Interop.Outlook.MAPIFolder outlookFolder
        {
            get
            {
                if (_outlookFolder == null)
                {
                    try
                    {
                        // Opening the folder goes through outlookApp, so the first folder access
                        // also starts Outlook and sets _version.
                        _outlookNS = outlookApp.GetNamespace("MAPI");
                        _outlookFolder = _outlookNS.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        throw e;
                    }
                }
                return _outlookFolder;
            }
        }

        /// <summary>
        /// Mutates oldTable: each ID still present is removed, so whatever remains afterwards is
        /// reported as Deleted. Example: oldTable {A,B} and folder {A,C} gives C New, B Deleted,
        /// and A Modified only if it changed after lastTime.
        /// </summary>
        public override List<QUARARO.ChangeInfo> GetChange(DateTime lastTime, List<string> oldTable)
        {
            System.Collections.Generic.List<QUARARO.ChangeInfo> cil = new List<QUARARO.ChangeInfo>();
            foreach (object o in outlookFolder.Items)
            {
                ContactItem item = o as ContactItem;
                if (item == null)
                    continue;
                if (oldTable.Remove(item.EntryID))
                {
                    DateTime time = item.LastModificationTime;
                    // The local modification time is converted to UTC before comparing, so
                    // lastTime must be in UTC, as GetDataStatus produces it.
                    if (time.ToUniversalTime() > lastTime)
                        cil.Add(new QUARARO.ChangeInfo(item.EntryID, QUARARO.ChangeKind.Modified));
                }
                else
                {
                    cil.Add(new QUARARO.ChangeInfo(item.EntryID, QUARARO.ChangeKind.New));
                }
            }
            foreach (string entryId in oldTable)
            {
                cil.Add(new QUARARO.ChangeInfo(entryId, QUARARO.ChangeKind.Deleted));
            }
            return cil;
        }

        public override BraraRo.ContactRecord GetItem(string Id)
        {
            foreach (object o in outlookFolder.Items)
            {
                ContactItem cItem = o as ContactItem;
                if (cItem == null)
                    continue;
                // The ID match is ordinal and case-sensitive; the first match wins.
                if (cItem.EntryID == Id)
                {
                    BraraRo.ContactRecord lct = new BraraRo.ContactRecord();
                    if (ConvertOutlookContact.OutlookContact2ContactRecord(cItem, ref lct) == false)
                        throw (new System.Exception("Cannot convert the Outlook Contact to an ContactRecord!"));
                    return lct;
                }
            }
            // A missing contact is an exception here, unlike DeleteItem, which returns false.
            throw (new System.Exception("Cannot find the contact with Id: " + Id));
        }

        public override string CreateItem(BraraRo.ContactRecord tc)
        {
            ContactItem cItem = (ContactItem)outlookFolder.Items.Add(OlItemType.olContactItem);
            if (ConvertOutlookContact.ContactRecord2OutlookContact(this._version, tc, ref cItem) == false)
                throw (new System.Exception("Cannot convert the ContactRecord to an OutlookContact!"));
            // The item is saved before EntryID is read, because Outlook assigns an EntryID to a
            // new item only once it is saved.
            cItem.Save();
            return cItem.EntryID;
        }

        /// <summary>
        /// Returns true on success and otherwise throws, both when no contact has the ID and when
        /// conversion fails.
        /// </summary>
        public override bool SaveItem(string Id, BraraRo.ContactRecord tc)
        {
            ContactItem cItem = null;
            foreach (object o in outlookFolder.Items)
            {
                ContactItem ci = o as ContactItem;
                if (ci == null)
                    continue;
                if (ci.EntryID == Id)
                {
                    cItem = ci;
                    if (ConvertOutlookContact.ContactRecord2OutlookContact(this._version,tc, ref cItem) == false)
                        throw (new System.Exception("Cannot convert the ContactRecord to an OutlookContact!"));
                    cItem.Save();
                    return true;
                }
            }
            throw (new System.Exception("Cannot find the contact with Id: " + Id));
        }

        public override bool DeleteItem(string Id)
        {
            foreach (object o in outlookFolder.Items)
            {
                ContactItem ci = o as ContactItem;
                if (ci == null)
                    continue;
                if (ci.EntryID == Id)
                {
                    ci.Delete();
                    return true;
                }
            }
            // An unknown ID is not an error for deletion; the caller gets false.
            return false;
        }

        /// <summary>
        /// Exist must be non-null; it is cleared and refilled with every contact's EntryID.
        /// LastSyncTime becomes the latest UTC modification time, or stays DateTime.MinValue when
        /// the folder holds no contacts.
        /// </summary>
        public override void GetDataStatus(ref DateTime LastSyncTime, ref List<string> Exist)
        {
            LastSyncTime = DateTime.MinValue;
            Exist.Clear();
            foreach (object o in outlookFolder.Items)
            {
                ContactItem ci = o as ContactItem;
                if (ci == null)
                    continue;
                Exist.Add(ci.EntryID);
                if (LastSyncTime == DateTime.MinValue)
                    LastSyncTime = ci.LastModificationTime.ToUniversalTime();
                else
                    if (LastSyncTime < ci.LastModificationTime.ToUniversalTime())
                    LastSyncTime = ci.LastModificationTime.ToUniversalTime();
            }
        }
    }
}
