using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Globalization;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Calendar;
using Google.GData.Extensions;
using System.IO;
using EvreLin;
using SocketForIPC;

namespace googlepimsync
{
    /// <summary>
    /// Every member here is static, so the class holds no instance state; Main drives a single run
    /// from start to finish and calls the helpers below in a fixed order for each data type.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Shared buffer that GlobalMemoryStatus fills in place on each call to
        /// CheckLessThanThresholdMem; only its AvailPhysical field is read afterwards.
        /// </summary>
        static MemoryStatus ms = new MemoryStatus();
        /// <summary>
        /// Main calls this once with a null handle, which under the Win32 cursor rules removes the
        /// current cursor image.
        /// </summary>
        [DllImport("coredll.dll")]
        private static extern IntPtr SetCursor(IntPtr hCursor);

        /// <summary>
        /// Fills the given MemoryStatus with the device's current memory figures; AvailPhysical
        /// comes back in bytes and is divided by 1024 before the threshold test.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern void GlobalMemoryStatus(MemoryStatus lpBuffer);

        /// <summary>
        /// Returns through strWAllItems the stored item mapping of one partnership, for contacts
        /// when the flag is true and for the calendar when false, as newline-separated records of
        /// four tab-separated fields that GetLocalPimItemList parses; the int result is not
        /// examined by the callers here.
        /// </summary>
        [DllImport("PoomManagerDll.dll", CharSet = CharSet.Auto)]
        public static extern int GetPoomItems(bool bIsContact, string strPartnerID, ref string strWAllItems);

        /// <summary>
        /// Stores a batch of mapping records for one partnership and type, in the same four-field,
        /// newline-terminated layout that UpdateLocalPimItemList builds.
        /// </summary>
        [DllImport("PoomManagerDll.dll", CharSet = CharSet.Auto)]
        public static extern int SetPoomItems(bool bIsContact, string strPartnerID, string strWAllItems);

        /// <summary>
        /// Type value sent only in the opening START message of a run, before either contacts or
        /// calendar has been chosen.
        /// </summary>
        const int ALL_PROGRAM = -1;
        /// <summary>
        /// Cadence shared by two mechanisms: upload loops checkpoint through
        /// UpdateItemsProfileToLocal whenever the running count reaches a multiple of 25, and
        /// CustomProgress reports every item while the first fetched chunk holds fewer than 25
        /// entries.
        /// </summary>
        const int period_for_gc = 25;
        /// <summary>
        /// Free physical memory in KB at or below which a sync stops: 3 * 1024 = 3072 KB, compared
        /// against AvailPhysical / 1024.
        /// </summary>
        const int THRESHOLD_MEMORY_FOR_SYNC = 3 * 1024;  //KByte

        /// <summary>
        /// indicate curent Item is just be newly created
        /// </summary>
        const int CREATED = 0;
        /// <summary>
        /// indicate curent Item is just be deleted
        /// </summary>
        const int DELETED = 1;
        /// <summary>
        /// indicate curent Item is just be changed
        /// </summary>
        const int CHANGED = 2;
        /// <summary>
        /// indicate curent Item is not be changed
        /// </summary>
        const int UNCHANGED = 3;
        /// <summary>
        /// indicate curent Item is recovery from conflict action
        /// </summary>
        const int RECOVERY = 4;

        /// <summary>
        /// Compared with Equals against m_strSyncConflictMaster; only this exact value selects the
        /// local-wins branches, so the server-wins branches run for "server" and for any other or
        /// differently cased value.
        /// </summary>
        const string LOCAL_IS_MASTER = "local";
        const string SERVER_IS_MASTER = "server";

        /// <summary>
        /// Type codes passed to the native item wrappers, the CGooglePimSync constructor, the UDP
        /// messages and UpdateItemsProfileToLocal; CONTACT_TYPE maps to bIsContact true and
        /// CALENDAR_TYPE to false.
        /// </summary>
        const int CONTACT_TYPE = 0x00;
        const int CALENDAR_TYPE = 0x01;

        /// <summary>
        /// Event status value that the calendar passes treat as a server-side deletion, in place of
        /// the Deleted flag that contact entries carry.
        /// </summary>
        const string EVENTSTATUS_CANCELED = "http://schemas.google.com/g/2005#event.canceled";

        const string FILE_FOR_READ_LOCAL_CONTACT_ITEMS = "READLOCAL_CONTACT_ITEMLIST.txt";
        const string FILE_FOR_UPDATE_LOCAL_CONTACT_ITEMS = "UPDATELOCAL_CONTACT_ITEMLIST.txt";
        const string FILE_FOR_READ_LOCAL_EVENT_ITEMS = "READLOCAL_EVENT_ITEMLIST.txt";
        const string FILE_FOR_UPDATE_LOCAL_EVENT_ITEMS = "UPDATELOCAL_EVENT_ITEMLIST.txt";

        /// <summary>
        /// Status values sent as integers over UDP: START opens a run or a data type with a count
        /// of 0, SYNC carries the running item count, and FINISH carries the final return code.
        /// </summary>
        public enum ENUM_SYNC_STATUS
        {
            ENUM_SYNC_STATUS_START = 0,
            ENUM_SYNC_STATUS_SYNC,
            ENUM_SYNC_STATUS_FINISH
        };

        /// <summary>
        /// Returns true when memory is too low to continue. AvailPhysical is converted to whole KB
        /// by integer division and must exceed 3072 to pass: 3,145,728 bytes gives 3072 KB and
        /// returns true, while 4,194,304 bytes gives 4096 KB and returns false. Callers map a true
        /// result to return code 6 and stop the current work.
        /// </summary>
        static bool CheckLessThanThresholdMem()
        {
            int nAvailablePhysicalMem = 0;
            GlobalMemoryStatus(ms);
            nAvailablePhysicalMem = ms.AvailPhysical / 1024;
            if (nAvailablePhysicalMem > THRESHOLD_MEMORY_FOR_SYNC)
            {
                return false;
            }
            else
            {
                // Logged only on the low-memory path, with the KB figure that caused the stop.
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync stop ", string.Format("Available Physical(KB): {0}", nAvailablePhysicalMem));
                return true;
            }
        }

        /// <summary>
        /// Records the end of a run that synced nothing: it stamps the overall last-sync time and
        /// the result code on the partnership and persists it, without touching the per-type
        /// timestamps or the item mapping.
        /// </summary>
        static void UpdateSimpleProfile(string strAccountID, CSyncPartnership syncPartnership, int nReturnCode)
        {
            // Local wall-clock time in a fixed invariant format; this display stamp is separate
            // from the per-type UTC times that drive the incremental queries.
            syncPartnership.m_strLastSyncTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            syncPartnership.m_strLastSyncResult = nReturnCode.ToString();

            RegistryHandle.UpdateSimplePartnership(strAccountID, syncPartnership);
        }

        /// <summary>
        /// Checkpoint for one data type. It advances the stored per-type last-sync time only when
        /// theLastItemUTCDateTime is later than the OriginalTime sentinel, stamps the overall time
        /// and the given result code, persists the partnership, then hands the pending mapping
        /// records to SetPoomItems and empties the batch. It returns SYNCML_DM_SUCCESS, 4 if
        /// writing the mapping threw, or 6 if memory is low afterwards; callers in the loops stop
        /// on any other value than success.
        /// </summary>
        static int UpdateItemsProfileToLocal(string strAccountID, int nType, ref CSyncPartnership syncPartnership, ref DateTime OriginalTime, ref DateTime theLastItemUTCDateTime, int nReturnCode, ref List<CLocalPimItem> lstUpdateLocalPimItem)
        {
            string strErrorMessages = String.Empty;

            switch (nType)
            {
                case CONTACT_TYPE:
                    // Equal to the sentinel means no server entry was processed yet, so the
                    // previously stored start time is kept instead of being pulled back.
                    if (theLastItemUTCDateTime.CompareTo(OriginalTime) > 0)
                    {
                        // Written with the current culture's default DateTime format and read back
                        // with DateTime.Parse in Main when the next incremental query is built, so
                        // both ends rely on the same device culture.
                        syncPartnership.m_strLastSyncTimeContact = theLastItemUTCDateTime.ToString();
                    }
                    break;
                case CALENDAR_TYPE:
                    if (theLastItemUTCDateTime.CompareTo(OriginalTime) > 0)
                    {
                        syncPartnership.m_strLastSyncTimeCalendar = theLastItemUTCDateTime.ToString();
                    }
                    break;
                default:
                    break;
            }

            // The overall stamp and result are refreshed at every checkpoint, not only at the end,
            // so each flush leaves the latest partial result persisted.
            syncPartnership.m_strLastSyncTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            syncPartnership.m_strLastSyncResult = nReturnCode.ToString();

            // The partnership, including the advanced start time, is persisted before the mapping
            // batch is written in the next step.
            RegistryHandle.UpdateSimplePartnership(strAccountID, syncPartnership);

            // Reset so that the returned code reflects only the mapping write and the memory
            // check, not the result that was just recorded.
            nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
            UpdateLocalPimItemList(strAccountID, nType, lstUpdateLocalPimItem, ref strErrorMessages, ref nReturnCode);
            // Emptying the batch after it is handed over means each checkpoint passes SetPoomItems
            // only the records changed since the previous one.
            lstUpdateLocalPimItem.Clear();
            GC.Collect();

            // Garbage collection runs first, so the memory test sees the space freed by the
            // cleared lists.
            if (CheckLessThanThresholdMem())
            {
                nReturnCode = 6;
            }

            return nReturnCode;
        }

        /// <summary>
        /// Loads the stored mapping for one data type into lstLocalPimItem. The native string is
        /// split into lines, each line into tab-separated fields: POOM item ID, server self URI,
        /// stored edit time and action code. A line reading 17, a self URI, a timestamp and 3
        /// becomes an item with ID "17" and action UNCHANGED. A line with fewer than four fields or
        /// a non-numeric action throws, which sets strErrorMsg and return code 4 and leaves the
        /// items parsed so far in the list.
        /// </summary>
        static void GetLocalPimItemList(string strAccountID, int nType, ref List<CLocalPimItem> lstLocalPimItem, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                // Any type other than the two known codes falls through with bIsContact still
                // true, so it is read as contacts.
                bool bIsContact = true;
                string strWAllList = string.Empty;

                if (nType == CONTACT_TYPE)
                {
                    bIsContact = true;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync", "This is contact Receive");
                }
                else if (CALENDAR_TYPE == nType)
                {
                    bIsContact = false;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync", "This is calendar Receive");
                }

                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "", "\r\n");

                // Emptied first, so the list holds only what the stored mapping returns now; items
                // left from a previous pass are dropped.
                lstLocalPimItem.Clear();
                GC.Collect();

                // Only the filled string is used; the native return value is ignored.
                GetPoomItems(bIsContact, strAccountID, ref strWAllList);
                // A trailing newline yields an empty last element, which the empty check below
                // skips, as it does blank lines.
                string[] strWSingleItemList = strWAllList.Split('\n');

                foreach (string strSingleItems in strWSingleItemList)
                {
                    if (String.IsNullOrEmpty(strSingleItems))
                    {
                        continue;
                    }

                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "", strSingleItems);

                    string[] strSingleItem = strSingleItems.Split('\t');

                    // The third field goes into m_strEditUri; despite the name, the code writes
                    // there the server's Updated time in the "yyyy-MM-ddTHH:mm:ss.fff" UTC format
                    // and compares it as a timestamp.
                    CLocalPimItem localPimItem = new CLocalPimItem(strSingleItem[0], strSingleItem[1], strSingleItem[2], Int32.Parse(strSingleItem[3]));

                    lstLocalPimItem.Add(localPimItem);
                }

                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "", "\r\n");
            }
            catch (Exception e)
            {
                // Any exception, from the split, the indexing or Int32.Parse, is reported through
                // the ref parameters instead of being thrown to Main.
                strErrorMsg = e.Message;
                nReturnCode = 4;
            }

            return;
        }

        /// <summary>
        /// Writes a batch of mapping records back through SetPoomItems and empties the batch. Each
        /// item becomes one line of ID, self URI, edit time and action as an integer, ended by a
        /// newline; an item with ID 17 and action CHANGED is written as 17, its self URI, its edit
        /// time and 2. An empty batch still calls SetPoomItems with an empty string. Exceptions set
        /// strErrorMsg and code 4 and leave the batch uncleared.
        /// </summary>
        static void UpdateLocalPimItemList(string strAccountID, int nType, List<CLocalPimItem> lstUpdateLocalPimItem, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                bool bIsContact = true;
                string strWAllList = string.Empty;

                if (nType == CONTACT_TYPE)
                {
                    bIsContact = true;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync", "This is contact Send");
                }
                else if (CALENDAR_TYPE == nType)
                {
                    bIsContact = false;
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync", "This is calendar Send");
                }

                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "", "\r\n");

                // The first loop only writes each pending record to the trace log; the second
                // builds the payload.
                foreach (CLocalPimItem Item in lstUpdateLocalPimItem)
                {
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "", string.Format("{0} {1} {2} {3}", Item.m_strPoomItemID, Item.m_strSelfUri, Item.m_strEditUri, Item.m_nAction));
                }

                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "", "\r\n");

                foreach (CLocalPimItem Item in lstUpdateLocalPimItem)
                {
                    // The format must stay in step with the parser in GetLocalPimItemList: four
                    // fields, tabs between them, one newline per record.
                    strWAllList += string.Format("{0}\t{1}\t{2}\t{3}\n", Item.m_strPoomItemID, Item.m_strSelfUri, Item.m_strEditUri, Item.m_nAction);
                }

                // The native return value is ignored; only managed exceptions reach the catch
                // below.
                SetPoomItems(bIsContact, strAccountID, strWAllList);

                // The caller's list object is the one cleared here, since List is a reference
                // type, so UpdateItemsProfileToLocal and Main see it empty afterwards.
                lstUpdateLocalPimItem.Clear();
                GC.Collect();
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 4;
            }

            return;
        }

        /// <summary>
        /// Paths of temporary photo files created while copying contact photos in either direction,
        /// deleted together after the contact pass. Some entries are empty strings added when no
        /// photo was fetched; DeleteUnusedPhoto skips those because File.Exists is false for them.
        /// </summary>
        static List<string> lstPhotoPath = new List<string>();
        /// <summary>
        /// Suspend flag shared by every loop in Main. It is passed by reference to udpSocket.Send
        /// and CustomProgress, and the download and upload loops break as soon as it reads true.
        /// </summary>
        static bool bSuspend = false;

        /// <summary>
        /// Returns true only when the entry carries a membership whose HRef equals the group ID and
        /// whose Deleted value is "false", compared case-insensitively. An empty or null group ID,
        /// no matching HRef, a Deleted value of "true" or any other Deleted value all return false.
        /// </summary>
        public static bool bInGroup(string MyContactGroupID, ExtensionCollection<GroupMembership> GroupMembership)
        {
            bool rtn = false;

            if (String.IsNullOrEmpty(MyContactGroupID))
            {
                return rtn;
            }

            foreach (GroupMembership member in GroupMembership)
            {
                // Only the first membership whose HRef equals the group ID is examined; every
                // branch inside ends the loop there.
                if (member.HRef.Equals(MyContactGroupID))
                {
                    if (member.Deleted.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                    {
                        rtn = false;
                        break;
                    }
                    // A Deleted value that is neither "true" nor "false" leaves the result at
                    // false.
                    if (!member.Deleted.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                    {
                        break;
                    }
                    rtn = true;
                    break;
                }
            }

            return rtn;
        }

        /// <summary>
        /// Puts the entry into the given group before it is sent back to the server. A matching
        /// membership flagged deleted is removed first, a matching membership not so flagged is
        /// left in place, and in every case past the empty check a new GroupMembership with the
        /// group HRef is appended. An empty group ID changes nothing.
        /// </summary>
        public static void SetInGroup(string MyContactGroupID, ref ContactEntry Entry)
        {
            if (String.IsNullOrEmpty(MyContactGroupID))
            {
                return;
            }

            foreach (GroupMembership member in Entry.GroupMembership)
            {
                if (member.HRef.Equals(MyContactGroupID))
                {
                    if (!member.Deleted.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                    {
                        break;
                    }

                    // Removing and then breaking at once keeps the enumerator from moving on over
                    // the changed collection.
                    Entry.GroupMembership.Remove(member);
                    break;
                }
            }

            // Reached for every non-empty group ID, including when an active membership was found
            // above.
            GroupMembership gpMember = new GroupMembership();
            gpMember.HRef = MyContactGroupID;
            Entry.GroupMembership.Add(gpMember);
        }

        /// <summary>
        /// Used during a first contact sync to pair a server contact with an existing local contact
        /// that shares an email address, instead of creating a duplicate. Returns false when
        /// merging is off or nothing matches. On a match it applies the conflict master: local data
        /// is pushed to the server entry, or server data is written into the local contact. It then
        /// records the pairing in lstUpdateLocalPimItem and removes the local item from
        /// lstLocalPimItem, so the later upload pass does not insert it again. nReturnCode carries
        /// the last operation's code back to Main, which stops on 3.
        /// </summary>
        static bool CheckContactConflictByEmail(CSyncPartnership syncPartnership, 
                                               ref List<CLocalPimItem> lstLocalPimItem, 
                                               ref List<CLocalPimItem> lstUpdateLocalPimItem, 
                                               PimSync.CPOOMSync poomsync, 
                                               PimSync.CGooglePimSync googleContactSync,
                                               ContactEntry entry,
                                               ref string strErrorMsg,
                                               ref int nReturnCode)
        {
            strErrorMsg = "";
            nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
            bool bRtn = false;

            // A zero merge setting disables pairing, so every server contact of a first sync is
            // then added as a new local contact.
            if (syncPartnership.m_nEnableMerge == 0)
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "CheckContactConflictByEmail ", "Do not do merge!!");
                return bRtn;
            }

            // Addresses are tried in the entry's order; the first address that reaches a
            // still-unpaired local contact ends the search.
            foreach (EMail email in entry.Emails)
            {
                if (email == null)
                {
                    continue;
                }

                // The same address is tested against all three local email fields in one
                // restriction, ORed together, so a match in any slot counts.
                string strContactRestrict = String.Format("[Email1Address]=\"{0}\" OR [Email2Address]=\"{0}\" OR [Email3Address]=\"{0}\"", email.Address);
                Microsoft.WindowsMobile.PocketOutlook.ContactCollection Contacts = poomsync.GetAllContactsByRestrict(strContactRestrict);
                if (Contacts != null && Contacts.Count > 0)
                {
                    foreach (Microsoft.WindowsMobile.PocketOutlook.Contact contact in Contacts)
                    {
                        // Local contacts whose mapping item was already removed by an earlier
                        // pairing return null here and are passed over.
                        CLocalPimItem item = lstLocalPimItem.Find(item1 => (item1.m_strPoomItemID.Equals(contact.ItemId.ToString())));

                        string strPhotoPath = String.Empty;
                        if (item != null)
                        {
                            strErrorMsg = "";
                            nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;

                            // Any master value other than LOCAL_IS_MASTER, including "server",
                            // takes the server-wins branch below.
                            if (syncPartnership.m_strSyncConflictMaster.Equals(LOCAL_IS_MASTER))
                            {
                                // The local contact's fields are written into the existing server
                                // entry object, so the update below targets that same server
                                // contact.
                                PimSync.PimConverter.ContactToGContactEntry(contact, ref entry, ref strErrorMsg, ref nReturnCode);

                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.UpdateContact ", string.Format("contacts title: {0}, contacts ID: {1}", entry.Title.Text, contact.ItemId.ToString()));

                                strErrorMsg = "";
                                nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
                                // The returned entry replaces the local variable, so the edit URI,
                                // self URI and Updated time used below come from the server's
                                // response.
                                entry = googleContactSync.UpdateContact(entry, ref strErrorMsg, ref nReturnCode);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContact()", strErrorMsg);
                                }

                                // The photo is uploaded only after a successful field update,
                                // since it needs the updated entry's edit URI.
                                if (strErrorMsg.Length == 0 && contact.Picture != null)
                                {
                                    strPhotoPath = poomsync.GetContactPhotoToFile(contact.Picture);
                                    if (!String.IsNullOrEmpty(strPhotoPath))
                                    {
                                        Uri PhotoEditUri = new Uri(entry.EditUri.Content);
                                        googleContactSync.UpdateContactPhoto(strPhotoPath, PhotoEditUri, ref strErrorMsg, ref nReturnCode);
                                        // Recorded so the temporary photo file is deleted after
                                        // the contact pass.
                                        lstPhotoPath.Add(strPhotoPath);

                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContactPhoto()", strErrorMsg);
                                        }
                                        else
                                        {
                                            //Update Again to ensure the update time is consistent with latest Photo update time
                                            ContactEntry entryUpdate = null;
                                            // If this refetch fails, its error message stays set
                                            // and the pairing is not written to the mapping batch.
                                            entryUpdate = googleContactSync.GetContact(entry.SelfUri.Content, ref strErrorMsg, ref nReturnCode);
                                            if (entryUpdate != null)
                                            {
                                                entry = entryUpdate;
                                            }
                                        }
                                    }
                                }

                                if (strErrorMsg.Length == 0)
                                {
                                    // UNCHANGED marks the pair as in step after the local data was
                                    // pushed to the server.
                                    item.m_nAction = UNCHANGED;
                                }
                            }

                            else
                            {
                                // Opening the contact by its existing ItemId loads the stored
                                // record, so the conversion edits it and UpdateContact saves it in
                                // place instead of adding a copy.
                                Microsoft.WindowsMobile.PocketOutlook.Contact newContact = new Microsoft.WindowsMobile.PocketOutlook.Contact(contact.ItemId);

                                // Errors from this conversion are cleared before the save below,
                                // so only a failed save keeps the item out of the mapping batch.
                                PimSync.PimConverter.GContactEntryToContact(entry, ref newContact, ref strErrorMsg, ref nReturnCode);

                                if (entry.PhotoUri != null && entry.PhotoEtag != null)
                                {
                                    strPhotoPath = googleContactSync.GetContactPhotoToFile(entry.PhotoUri);
                                    if (!String.IsNullOrEmpty(strPhotoPath))
                                    {
                                        strErrorMsg = "";
                                        nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        poomsync.SetContactPhotoFromFile(strPhotoPath, ref newContact, ref strErrorMsg, ref nReturnCode);

                                        if (strErrorMsg.Length == 0)
                                        {
                                            // When a server photo is applied, an extra CHANGED
                                            // record for the same local ID is queued here; the
                                            // main record added after the save follows it, so the
                                            // batch can hold two records for one contact.
                                            CLocalPimItem newPoomItem = new CLocalPimItem(item.m_strPoomItemID, entry.SelfUri.Content, entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff"), CHANGED);
                                            lstUpdateLocalPimItem.Add(newPoomItem);
                                        }
                                    }
                                }

                                strErrorMsg = "";
                                nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
                                // Errors from the photo step are also cleared just above, so this
                                // save alone decides whether the pairing is recorded.
                                poomsync.UpdateContact(newContact, ref strErrorMsg, ref nReturnCode);

                                // strPhotoPath may still be empty when the entry had no photo; the
                                // cleanup step tolerates that.
                                lstPhotoPath.Add(strPhotoPath);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.UpdateContact()", strErrorMsg);
                                }

                                if (strErrorMsg.Length == 0)
                                {
                                    // CHANGED records that the local contact was rewritten from
                                    // server data.
                                    item.m_nAction = CHANGED;
                                }

                            }

                            // On success the local item now points at the server contact: its self
                            // URI and the server's Updated time in UTC.
                            if (strErrorMsg.Length == 0)
                            {
                                // The stored time uses the "yyyy-MM-ddTHH:mm:ss.fff" pattern,
                                // which the incremental pass parses back with ParseExact to decide
                                // whether a later server entry is newer.
                                item.m_strSelfUri = entry.SelfUri.Content;
                                item.m_strEditUri = entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                lstUpdateLocalPimItem.Add(item);
                            }

                            // Removal happens whether or not the merge succeeded, so a failed
                            // merge is not retried as an insert by the upload pass.
                            lstLocalPimItem.Remove(item);
                            // True is returned once a local item was paired, even if the update
                            // itself failed; Main then skips the phone check and the add.
                            bRtn = true;
                            break;
                        }
                    }
                }

                if (bRtn)
                {
                    break;
                }
            }

            return bRtn;
        }

        /// <summary>
        /// Same pairing, master handling and bookkeeping as CheckContactConflictByEmail, but a
        /// local contact matches when any of eight phone and fax fields equals one of the entry's
        /// phone values. Main calls it only when the email check found no pair, so contacts already
        /// paired by email are no longer in lstLocalPimItem.
        /// </summary>
        static bool CheckContactConflictByPhone(CSyncPartnership syncPartnership,
                                               ref List<CLocalPimItem> lstLocalPimItem,
                                               ref List<CLocalPimItem> lstUpdateLocalPimItem,
                                               PimSync.CPOOMSync poomsync,
                                               PimSync.CGooglePimSync googleContactSync,
                                               ContactEntry entry,
                                               ref string strErrorMsg,
                                               ref int nReturnCode)
        {
            strErrorMsg = "";
            nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
            bool bRtn = false;

            if (syncPartnership.m_nEnableMerge == 0)
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "CheckContactConflictByPhone ", "Do not do merge!!");
                return bRtn;
            }

            // Numbers are tried in the entry's order; the first one that reaches an unpaired local
            // contact ends the search.
            foreach (PhoneNumber phone in entry.Phonenumbers)
            {
                if (phone == null)
                {
                    continue;
                }

                // The phone value is compared as text with each field, so the same number written
                // with different spacing or punctuation on the two sides does not match.
                string phoneRestrict = String.Format("[HomeTelephoneNumber]=\"{0}\" OR [Home2TelephoneNumber]=\"{0}\" OR [HomeFaxNumber]=\"{0}\" OR [MobileTelephoneNumber]=\"{0}\" OR [BusinessTelephoneNumber]=\"{0}\" OR [Business2TelephoneNumber]=\"{0}\" OR [BusinessFaxNumber]=\"{0}\" OR [PagerNumber]=\"{0}\"", phone.Value);
                Microsoft.WindowsMobile.PocketOutlook.ContactCollection Contacts = poomsync.GetAllContactsByRestrict(phoneRestrict);
                if (Contacts != null && Contacts.Count > 0)
                {
                    foreach (Microsoft.WindowsMobile.PocketOutlook.Contact contact in Contacts)
                    {
                        // Local contacts already paired by the email check or by an earlier server
                        // entry are no longer in lstLocalPimItem and are passed over.
                        CLocalPimItem item = lstLocalPimItem.Find(item1 => (item1.m_strPoomItemID.Equals(contact.ItemId.ToString())));

                        string strPhotoPath = String.Empty;
                        if (item != null)
                        {
                            strErrorMsg = "";
                            nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;

                            if (syncPartnership.m_strSyncConflictMaster.Equals(LOCAL_IS_MASTER))
                            {
                                PimSync.PimConverter.ContactToGContactEntry(contact, ref entry, ref strErrorMsg, ref nReturnCode);

                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.UpdateContact ", string.Format("contacts title: {0}, contacts ID: {1}", entry.Title.Text, contact.ItemId.ToString()));

                                strErrorMsg = "";
                                nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
                                // As in the email variant, the server's returned entry replaces
                                // the local variable and supplies the URIs and Updated time stored
                                // below.
                                entry = googleContactSync.UpdateContact(entry, ref strErrorMsg, ref nReturnCode);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContact()", strErrorMsg);
                                }

                                if (strErrorMsg.Length == 0 && contact.Picture != null)
                                {
                                    strPhotoPath = poomsync.GetContactPhotoToFile(contact.Picture);
                                    if (!String.IsNullOrEmpty(strPhotoPath))
                                    {
                                        Uri PhotoEditUri = new Uri(entry.EditUri.Content);
                                        googleContactSync.UpdateContactPhoto(strPhotoPath, PhotoEditUri, ref strErrorMsg, ref nReturnCode);
                                        lstPhotoPath.Add(strPhotoPath);

                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContactPhoto()", strErrorMsg);
                                        }
                                        else
                                        {
                                            //Update Again to ensure the update time is consistent with latest Photo update time
                                            ContactEntry entryUpdate = null;
                                            entryUpdate = googleContactSync.GetContact(entry.SelfUri.Content, ref strErrorMsg, ref nReturnCode);
                                            if (entryUpdate != null)
                                            {
                                                entry = entryUpdate;
                                            }
                                        }
                                    }
                                }

                                if (strErrorMsg.Length == 0)
                                {
                                    item.m_nAction = UNCHANGED;
                                }
                            }

                            else
                            {
                                // Loading by the existing ItemId makes the update below rewrite
                                // that local contact in place.
                                Microsoft.WindowsMobile.PocketOutlook.Contact newContact = new Microsoft.WindowsMobile.PocketOutlook.Contact(contact.ItemId);

                                PimSync.PimConverter.GContactEntryToContact(entry, ref newContact, ref strErrorMsg, ref nReturnCode);

                                if (entry.PhotoUri != null && entry.PhotoEtag != null)
                                {
                                    strPhotoPath = googleContactSync.GetContactPhotoToFile(entry.PhotoUri);
                                    if (!String.IsNullOrEmpty(strPhotoPath))
                                    {
                                        strErrorMsg = "";
                                        nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        poomsync.SetContactPhotoFromFile(strPhotoPath, ref newContact, ref strErrorMsg, ref nReturnCode);

                                        if (strErrorMsg.Length == 0)
                                        {
                                            // An extra CHANGED record is queued when the server
                                            // photo is applied, ahead of the main record added
                                            // after the save.
                                            CLocalPimItem newPoomItem = new CLocalPimItem(item.m_strPoomItemID, entry.SelfUri.Content, entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff"), CHANGED);
                                            lstUpdateLocalPimItem.Add(newPoomItem);
                                        }
                                    }
                                }

                                strErrorMsg = "";
                                nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
                                // Earlier conversion and photo errors were cleared, so this save
                                // alone decides whether the pairing is recorded.
                                poomsync.UpdateContact(newContact, ref strErrorMsg, ref nReturnCode);

                                lstPhotoPath.Add(strPhotoPath);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.UpdateContact()", strErrorMsg);
                                }

                                if (strErrorMsg.Length == 0)
                                {
                                    item.m_nAction = CHANGED;
                                }
                            }

                            if (strErrorMsg.Length == 0)
                            {
                                item.m_strSelfUri = entry.SelfUri.Content;
                                item.m_strEditUri = entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                lstUpdateLocalPimItem.Add(item);
                            }

                            // Removal happens whether or not the merge succeeded, so the upload
                            // pass does not insert this contact again.
                            lstLocalPimItem.Remove(item);
                            bRtn = true;
                            break;
                        }
                    }
                }

                if (bRtn)
                {
                    break;
                }
            }

            return bRtn;
        }

        /// <summary>
        /// Decides whether two appointments repeat the same way, as one of the conditions for
        /// pairing them. Different recurrence types never match. Daily and Monthly compare
        /// Interval; Weekly compares Interval and DaysOfWeekMask; MonthByNumber compares Interval,
        /// Instance and DaysOfWeekMask; YearByNumber compares Instance and DaysOfWeekMask but not
        /// Interval. Yearly and any other type match on the type alone. Any exception while reading
        /// the patterns is logged and counts as no match.
        /// </summary>
        static bool CheckRecurrencePatternConflict(Microsoft.WindowsMobile.PocketOutlook.Appointment newAppointment,
                                                   Microsoft.WindowsMobile.PocketOutlook.Appointment OldAppointment)
        {
            bool bRtn = false;

            try
            {
                // Example: a weekly and a daily appointment fail here no matter what else they
                // share.
                if (newAppointment.RecurrencePattern.RecurrenceType != OldAppointment.RecurrencePattern.RecurrenceType)
                {
                    bRtn = false;
                }
                else
                {
                    switch (newAppointment.RecurrencePattern.RecurrenceType)
                    {
                        case Microsoft.WindowsMobile.PocketOutlook.RecurrenceType.Daily:
                            if (newAppointment.RecurrencePattern.Interval != OldAppointment.RecurrencePattern.Interval)
                            {
                                bRtn = false;
                                break;
                            }
                            bRtn = true;
                            break;
                        case Microsoft.WindowsMobile.PocketOutlook.RecurrenceType.Weekly:
                            // Example: both weekly with interval 1, one on Monday and Wednesday
                            // and the other on Monday alone, differ in DaysOfWeekMask and do not
                            // match.
                            if (newAppointment.RecurrencePattern.Interval != OldAppointment.RecurrencePattern.Interval ||
                                newAppointment.RecurrencePattern.DaysOfWeekMask != OldAppointment.RecurrencePattern.DaysOfWeekMask)
                            {
                                bRtn = false;
                                break;
                            }
                            bRtn = true;
                            break;
                        case Microsoft.WindowsMobile.PocketOutlook.RecurrenceType.Monthly:
                            if (newAppointment.RecurrencePattern.Interval != OldAppointment.RecurrencePattern.Interval)
                            {
                                bRtn = false;
                                break;
                            }
                            bRtn = true;
                            break;
                        // Yearly patterns match on type alone; no interval, day or month is
                        // compared.
                        case Microsoft.WindowsMobile.PocketOutlook.RecurrenceType.Yearly:
                            bRtn = true;
                            break;
                        case Microsoft.WindowsMobile.PocketOutlook.RecurrenceType.MonthByNumber:
                            if (newAppointment.RecurrencePattern.Interval != OldAppointment.RecurrencePattern.Interval ||
                                newAppointment.RecurrencePattern.Instance != OldAppointment.RecurrencePattern.Instance ||
                                newAppointment.RecurrencePattern.DaysOfWeekMask != OldAppointment.RecurrencePattern.DaysOfWeekMask)
                            {
                                bRtn = false;
                                break;
                            }
                            bRtn = true;
                            break;
                        case Microsoft.WindowsMobile.PocketOutlook.RecurrenceType.YearByNumber:
                            // Interval is not part of this comparison, unlike MonthByNumber above.
                            if (newAppointment.RecurrencePattern.Instance != OldAppointment.RecurrencePattern.Instance ||
                                newAppointment.RecurrencePattern.DaysOfWeekMask != OldAppointment.RecurrencePattern.DaysOfWeekMask)
                            {
                                bRtn = false;
                                break;
                            }
                            bRtn = true;
                            break;
                        // Any recurrence type not listed above counts as a match without further
                        // checks.
                        default:
                            bRtn = true;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure reading either pattern is treated as a mismatch, so the appointment is
                // added as new rather than paired.
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "CheckRecurrencePatternConflict: ", e.Message);
                bRtn = false;
            }                              

            return bRtn;
        }

        /// <summary>
        /// Pairs a Google event with a local appointment that has the same subject, the same start,
        /// the same end and a matching recurrence pattern, then applies the chosen conflict master.
        /// True is returned only when a still-unpaired local item was paired, and the loop stops
        /// after that item has been handled.
        /// </summary>
        static bool CheckAppointmentConflict(CSyncPartnership syncPartnership,
                                             ref List<CLocalPimItem> lstLocalPimItem,
                                             ref List<CLocalPimItem> lstUpdateLocalPimItem,
                                             PimSync.CPOOMSync poomsync,
                                             PimSync.CGooglePimSync googleCalendarSync,
                                             EventEntry entry,
                                             Microsoft.WindowsMobile.PocketOutlook.Appointment newAppointment,
                                             ref string strErrorMsg,
                                             ref int nReturnCode)
        {
            strErrorMsg = "";
            nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
            bool bRtn = false;

            // A zero merge setting disables pairing, so every server event of a first sync is then
            // added as a new local appointment.
            if (syncPartnership.m_nEnableMerge == 0)
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "CheckAppointmentConflict ", "Do not do merge!!");
                return bRtn;
            }

            // Only the subject is used to query the local store; start, end and recurrence are
            // checked in memory on each result.
            string strAppointmentRestrict = String.Format("[Subject]=\"{0}\"", newAppointment.Subject);
            Microsoft.WindowsMobile.PocketOutlook.AppointmentCollection Appointments = poomsync.GetAllAppointmentsByRestrict(strAppointmentRestrict);

            if (Appointments != null && Appointments.Count > 0)
            {
                foreach (Microsoft.WindowsMobile.PocketOutlook.Appointment appointment in Appointments)
                {
                    // Start and end must be equal to the tick; an appointment shifted by any
                    // amount is not paired.
                    if (newAppointment.Start.CompareTo(appointment.Start) != 0)
                    {
                        continue;
                    }
                    if (newAppointment.End.CompareTo(appointment.End) != 0)
                    {
                        continue;
                    }

                    if (CheckRecurrencePatternConflict(newAppointment, appointment))
                    {
                        // Appointments whose mapping item was already removed by an earlier
                        // pairing return null here and are passed over.
                        CLocalPimItem item = lstLocalPimItem.Find(item1 => (item1.m_strPoomItemID.Equals(appointment.ItemId.ToString())));

                        if (item != null)
                        {
                            strErrorMsg = "";
                            nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;

                            // Any master value other than LOCAL_IS_MASTER takes the server-wins
                            // branch.
                            if (syncPartnership.m_strSyncConflictMaster.Equals(LOCAL_IS_MASTER))
                            {
                                // The local appointment's data is written into the server event
                                // object, which the update below sends back for that same event.
                                PimSync.PimConverter.AppointmentToGEventEntry(appointment, ref entry, ref strErrorMsg, ref nReturnCode);

                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleCalendarSync.UpdateCalendarEvent ", string.Format("events title: {0}, events ID: {1}", appointment.Subject, appointment.ItemId.ToString()));
                                strErrorMsg = "";
                                nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
                                AtomEntry atomEntry = googleCalendarSync.UpdateCalendarEvent(entry, ref strErrorMsg, ref nReturnCode);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.UpdateCalendarEvent()", strErrorMsg);
                                }
                                else
                                {
                                    item.m_nAction = UNCHANGED;
                                    // Copying the server's Updated value onto entry makes the edit
                                    // time stored below match the server state after this update.
                                    entry.Updated = atomEntry.Updated;
                                }                                                                
                            }

                            else
                            {
                                // Loading by the existing ItemId makes the update below rewrite
                                // that local appointment in place.
                                Microsoft.WindowsMobile.PocketOutlook.Appointment newLocalAppointment = new Microsoft.WindowsMobile.PocketOutlook.Appointment(appointment.ItemId);

                                PimSync.PimConverter.GEventEntryToAppointment(entry, ref newLocalAppointment, ref strErrorMsg, ref nReturnCode);

                                // Conversion errors are cleared here, so only a failed save keeps
                                // the pairing out of the mapping batch.
                                strErrorMsg = "";
                                nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
                                poomsync.UpdateAppointment(newLocalAppointment, ref strErrorMsg, ref nReturnCode);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.UpdateAppointment()", strErrorMsg);
                                }
                                else
                                {
                                    item.m_nAction = CHANGED;
                                }
                                                                
                            }

                            // On success the item points at the server event: its self URI and the
                            // server's Updated time in the stored UTC pattern.
                            if (strErrorMsg.Length == 0)
                            {
                                item.m_strSelfUri = entry.SelfUri.Content;
                                item.m_strEditUri = entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                lstUpdateLocalPimItem.Add(item);
                            }

                            // Removal happens whether or not the update succeeded, so the upload
                            // pass does not insert this appointment again.
                            lstLocalPimItem.Remove(item);
                            bRtn = true;
                            break;
                        }
                    }
                }
            }

            return bRtn;
        }

        /// <summary>
        /// Touches each listed contact again: it reopens the contact by its numeric ID, assigns the
        /// title to itself and saves it through poomsync.UpdateContact. Main fills the list with
        /// contacts that were inserted on the server but whose photo upload then failed. Error
        /// codes are neither reset nor checked between contacts.
        /// </summary>
        public static void ReUpdatePhotoContact(PimSync.CPOOMSync poomsync, List<string> lstNeedReUpdatePhotoContact)
        {
            try
            {
                string strErrMsg = "";
                int nErrCode = 0;

                foreach (string PoomItemID in lstNeedReUpdatePhotoContact)
                {
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "ReUpdatePhotoContact: ", String.Format("PoomItemID: {0}", PoomItemID));

                    // Convert.ToInt32 throws on a non-numeric ID; any exception jumps to the catch
                    // below and skips the remaining IDs.
                    Microsoft.WindowsMobile.PocketOutlook.Contact newContact = new Microsoft.WindowsMobile.PocketOutlook.Contact(new Microsoft.WindowsMobile.PocketOutlook.ItemId(Convert.ToInt32(PoomItemID)));
                    // The title is assigned to itself, so the save below writes the contact
                    // without changing any field value.
                    newContact.Title = (string)newContact.Title;

                    poomsync.UpdateContact(newContact, ref strErrMsg, ref nErrCode);
                }
            }
            catch
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "ReUpdatePhotoContact: ", "try catch error!!");
            }            
        }

        /// <summary>
        /// Deletes each recorded temporary photo file; per-file failures are swallowed in
        /// DeleteUnusedPhoto, and the outer catch covers the loop itself.
        /// </summary>
        public static void DeleteAllUnusedPhoto(List<string> lstPhotoPath)
        {
            try
            {
                foreach (string strPhotoPath in lstPhotoPath)
                {
                    DeleteUnusedPhoto(strPhotoPath);
                }
            }
            catch
            {
            }  
        }

        /// <summary>
        /// A missing file or an empty path is a no-op, because File.Exists returns false for both;
        /// delete failures are swallowed.
        /// </summary>
        public static void DeleteUnusedPhoto(string strPhotoPath)
        {
            try
            {
                if (File.Exists(strPhotoPath))
                {
                    File.Delete(strPhotoPath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Clears the static suspend flag and logs its value; no loop in Main resumes by itself
        /// after a break.
        /// </summary>
        public static void GetSuspendProc()
        {
            bSuspend = false;
            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "GetSuspendProc()", string.Format("Get bSuspend: {0}", bSuspend.ToString()));
        }

        /// <summary>
        /// Throttles progress messages for downloaded items. While bFirstGet is true and the
        /// current chunk holds fewer than 25 entries, every count is sent; otherwise only counts
        /// divisible by 5 are sent. With a first chunk of 10 entries, counts 1 to 10 all go out;
        /// with a first chunk of 100, only 5, 10, 15 and so on. The parameter bSuspend shadows the
        /// static field but is passed by reference from it.
        /// </summary>
        public static void CustomProgress(bool bFirstGet, int GetCount, UDPSocket udpSocket, string strAccountName, int nGooglePimType, int nSyncStatus, int nNum, ref bool bSuspend)
        {
            // Reset before any send, so the suspend request is seen only from a call that actually
            // sends and receives one; a skipped send leaves the flag false.
            bSuspend = false;

            if (bFirstGet && GetCount < period_for_gc)
            {
                udpSocket.Send(strAccountName, nGooglePimType, nSyncStatus, nNum, ref bSuspend);
                return;
            }

            // Example: counts 1 to 4 send nothing here, count 5 sends.
            if (nNum % 5 == 0)
            {
                udpSocket.Send(strAccountName, nGooglePimType, nSyncStatus, nNum, ref bSuspend);
            }
        }

        /// <summary>
        /// Returns the first calendar of the account's calendar feed, or null when the request
        /// reports an error or the feed has no entries.
        /// </summary>
        static CalendarEntry GetDefaultCalendarEntry(PimSync.CGooglePimSync googleCalendarSync, ref string strErrorMsg, ref int nReturnCode)
        {
            CalendarFeed resultFeed = googleCalendarSync.GetCalendars(ref strErrorMsg, ref nReturnCode);

            if (!String.IsNullOrEmpty(strErrorMsg))
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.GetCalendars()", strErrorMsg);
            }

            // On a failed request the feed is not read and null is returned, which makes Main skip
            // straight to the end of the calendar pass.
            if (strErrorMsg.Length == 0)
            {
                foreach (CalendarEntry entry in resultFeed.Entries)
                {
                    //only one Calendar in Google Calendar now, so get default one
                    return entry;
                }
            }

            return null;
        }


        /// <summary>
        /// Runs the whole sync for the partnership named by args[0], which must be present; it is
        /// both the key for the stored settings and the partner ID for the native mapping calls.
        /// Contacts run first, then the calendar; each ends at its own label, where pending mapping
        /// records are flushed and FINISH is sent. Early exits for low memory or failed login go to
        /// CUSTOM_END after saving only the result code.
        /// </summary>
        static void Main(string[] args)
        {
            // Logging is initialised at TRACE level only when the stored flag is 1.
            int nEnableLog = RegistryHandle.GetEnableLog();
            if (nEnableLog == 1)
            {
                log4Alririo.Logger.init("GooglePimSync.txt", log4Alririo.LogLevel.TRACE);
            }

            // strErrorMsg carries the last failure text between steps; an empty string is the
            // success test used throughout.
            string strErrorMsg = "";
            // nReturnCode is used for the memory and login exits; nRtn carries each operation's
            // code through the sync loops and is the value sent with each FINISH message.
            int nReturnCode = OMAErrorCode.SYNCML_DM_SUCCESS;
            int nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

            // Clears the cursor image once at start.
            SetCursor(IntPtr.Zero);

            // POOM IDs of contacts that were inserted on the server but whose photo upload then
            // failed; they are touched again by ReUpdatePhotoContact after the contact pass.
            List<string> lstNeedReUpdatePhotoContact = new List<string>();
            lstNeedReUpdatePhotoContact.Clear();

            // Self URIs of items that the local side re-created on the server after the server had
            // deleted them. Such a new server item has no mapping item left to find it by, so
            // without this list it would be imported again as a new local item when met later in
            // the feed. The list is not cleared between the contact and calendar passes.
            List<string> lstDeletedEventSelfUri = new List<string>();
            lstDeletedEventSelfUri.Clear();

            // Loads the stored settings for this partnership, including account, password, sync
            // switches, merge and group options, conflict master and the per-type last-sync times.
            CSyncPartnership syncPartnership = RegistryHandle.GetPartnership(args[0]);

            // lstLocalPimItem starts as the stored mapping; items are removed as server entries
            // are handled, so what is left after a download pass is what the following upload pass
            // works on.
            List<CLocalPimItem> lstLocalPimItem = new List<CLocalPimItem>();
            // lstUpdateLocalPimItem is the batch of changed mapping records that
            // UpdateItemsProfileToLocal flushes and clears at each checkpoint.
            List<CLocalPimItem> lstUpdateLocalPimItem = new List<CLocalPimItem>();

            // One local-store accessor serves both the contact and the calendar pass.
            PimSync.CPOOMSync poomsync = new PimSync.CPOOMSync();

            // Fixed UTC sentinel meaning no server entry has been processed yet;
            // UpdateItemsProfileToLocal stores theLastItemUTCDateTime only when it is later than
            // this value.
            DateTime OriginalTime = new DateTime(1981, 8, 13, 14, 57, 0, DateTimeKind.Utc);
            DateTime theLastItemUTCDateTime = OriginalTime;

            // A single membership object whose HRef is set to the My Contacts group ID; the same
            // instance is added to every contact inserted on the server while group filtering is
            // on.
            GroupMembership groupMbr = new GroupMembership();

            // The photo list is static, so it is cleared at the start of the run.
            lstPhotoPath.Clear();

            // Running count of handled items for one data type; it drives progress messages and
            // the multiple-of-25 checkpoints, and is reset before the calendar pass.
            int nCount = 0;

            // True until the first extra chunk has been fetched, which switches CustomProgress to
            // reporting every fifth item.
            bool bIsFirstGet = true;

            // Carries progress and finish messages, and through the Send overloads with a ref
            // argument may set bSuspend.
            UDPSocket udpSocket = new UDPSocket();

            // Opening message of the run; this overload takes no suspend flag.
            udpSocket.Send(syncPartnership.m_strAccountName, ALL_PROGRAM, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_START, 0);

            // With too little memory at start, FINISH with code 6 is sent for each enabled type
            // and only the result is saved before exiting.
            if (CheckLessThanThresholdMem())
            {
                nReturnCode = 6;
                // Sync switches are stored as strings; only the exact value "True" enables a type.
                if (syncPartnership.m_strSyncContact.Equals("True"))
                {
                    udpSocket.Send(syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_FINISH, nReturnCode, ref bSuspend);
                }
                if (syncPartnership.m_strSyncCalendar.Equals("True"))
                {
                    udpSocket.Send(syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_FINISH, nReturnCode, ref bSuspend);
                }
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Memory IS NOT ENOUGH to googlepimsync!!", "");
                // Saves only the time and result code; no mapping is written because nothing was
                // synced.
                UpdateSimpleProfile(args[0], syncPartnership, nReturnCode);
                goto CUSTOM_END;
            }

            if (syncPartnership.m_strSyncContact.Equals("True"))
            {
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Try to connect google contact!!", "");

                // Logging in happens in the constructor, and its outcome is read from
                // nLoginReturnCode.
                PimSync.CGooglePimSync googleContactSync = new PimSync.CGooglePimSync(syncPartnership.m_strAccountName, syncPartnership.m_strPassword, CONTACT_TYPE);

                if (googleContactSync.nLoginReturnCode != OMAErrorCode.SYNCML_DM_SUCCESS)
                {
                    nReturnCode = googleContactSync.nLoginReturnCode;
                    udpSocket.Send(syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_FINISH, nReturnCode, ref bSuspend);
                    // A contact login failure also reports the calendar as finished with the same
                    // code, because the jump below skips the calendar pass as well.
                    if (syncPartnership.m_strSyncCalendar.Equals("True"))
                    {
                        udpSocket.Send(syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_FINISH, nReturnCode, ref bSuspend);
                    }
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Login fail to googlepimsync!!", string.Format("Error: {0}", nReturnCode));
                    UpdateSimpleProfile(args[0], syncPartnership, nReturnCode);
                    // Ends the whole run, not just the contact pass.
                    goto CUSTOM_END;
                }

                // Loads the stored contact mapping; its code goes to nRtn, so a load failure is
                // what FINISH reports.
                GetLocalPimItemList(args[0], CONTACT_TYPE, ref lstLocalPimItem, ref strErrorMsg, ref nRtn);

                // A load error skips every step inside, but control still reaches
                // END_GOOGLECONTACTSYNC, which flushes the batch and sends FINISH.
                if (strErrorMsg.Length == 0)
                {
                    string MyContactGroupID = null;
                    // When m_nAllContacts is 0, the sync is limited to the account's system group
                    // whose SystemGroup value is "Contacts"; its Id URI becomes the filter used
                    // for queries, inserts and membership checks.
                    if (syncPartnership.m_nAllContacts == 0)
                    {
                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Get Contact Groups and get My Contacts group ID", "");

                        strErrorMsg = "";
                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                        // The "default" feed addresses the signed-in account's own groups.
                        GroupsQuery qGroups = new GroupsQuery(GroupsQuery.CreateGroupsUri("default"));
                        GroupsFeed resultFeedGroups = null;

                        resultFeedGroups = googleContactSync.GetContactGroups(resultFeedGroups, qGroups, ref strErrorMsg, ref nRtn);

                        if (!String.IsNullOrEmpty(strErrorMsg))
                        {
                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.GetContactGroups()", strErrorMsg);
                        }

                        if (strErrorMsg.Length != 0)
                        {
                            // A failed group request ends the contact pass through the common
                            // exit.
                            goto END_GOOGLECONTACTSYNC;
                        }

                        foreach (GroupEntry entry in resultFeedGroups.Entries)
                        {
                            // Only the first group with that SystemGroup value is used.
                            if (entry.SystemGroup == "Contacts")
                            {
                                MyContactGroupID = entry.Id.AbsoluteUri;
                                break;
                            }
                        }

                        // If no such group is found, MyContactGroupID stays null and every group
                        // check below is bypassed, so all contacts are synced.
                        if (!String.IsNullOrEmpty(MyContactGroupID))
                        {
                            groupMbr.HRef = MyContactGroupID;
                        }
                    }

                    // Sorted ascending by last modification, so theLastItemUTCDateTime, set from
                    // each entry in feed order, ends on the newest handled entry and becomes the
                    // start date of the next run.
                    ContactsQuery queryContacts = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
                    queryContacts.SortOrder = "ascending";
                    queryContacts.OrderBy = "lastmodified";
                    ContactsFeed resultFeed = null;

                    // Restricts the server query to the group's members.
                    if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null)
                    {
                        queryContacts.Group = MyContactGroupID;
                    }

                    // Opens the contact pass for progress reporting.
                    udpSocket.Send(syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_START, 0, ref bSuspend);

                    // An empty stored contact time means a first sync: download every server
                    // contact with merging, then insert the remaining local items. Otherwise the
                    // incremental branch below reads only server changes since the stored time.
                    if (string.IsNullOrEmpty(syncPartnership.m_strLastSyncTimeContact))
                    {
                        strErrorMsg = "";
                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                        // The previous feed, null here, is passed in; later calls pass the current
                        // feed so the next chunk can be fetched.
                        resultFeed = googleContactSync.GetContacts(resultFeed, queryContacts, ref strErrorMsg, ref nRtn);

                        if (!String.IsNullOrEmpty(strErrorMsg))
                        {
                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.GetContacts()", strErrorMsg);
                        }

                        if (strErrorMsg.Length != 0)
                        {
                            goto END_GOOGLECONTACTSYNC;
                        }

                        // One iteration per chunk; the loop ends when there is no next chunk or a
                        // fetched chunk is empty.
                        do
                        {
                            foreach (ContactEntry entry in resultFeed.Entries)
                            {
                                bool bIsConflict = false;

                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync syncing ", string.Format("Download contacts: {0}", nCount));

                                // Checked before each entry; the break leaves this chunk, and the
                                // check after the loop leaves the chunk loop too.
                                if (bSuspend)
                                {
                                    break;
                                }

                                strErrorMsg = "";
                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                // Pairing is tried by email first and then by phone, each only
                                // when the entry has that collection.
                                if (entry.Emails != null)
                                {
                                    bIsConflict = CheckContactConflictByEmail(syncPartnership, ref lstLocalPimItem, ref lstUpdateLocalPimItem, poomsync, googleContactSync, entry, ref strErrorMsg, ref nRtn);
                                }

                                // A return code of 3 from either conflict check ends the contact
                                // pass at once through the common exit.
                                if (3 == nRtn)
                                {
                                    goto END_GOOGLECONTACTSYNC;
                                }

                                if (!bIsConflict)
                                {
                                    if (entry.Phonenumbers != null)
                                    {
                                        bIsConflict = CheckContactConflictByPhone(syncPartnership, ref lstLocalPimItem, ref lstUpdateLocalPimItem, poomsync, googleContactSync, entry, ref strErrorMsg, ref nRtn);
                                    }
                                }

                                if (3 == nRtn)
                                {
                                    goto END_GOOGLECONTACTSYNC;
                                }

                                // No local match: the server contact is added as a new local
                                // contact, with its photo when one is available.
                                if (!bIsConflict)
                                {
                                    Microsoft.WindowsMobile.PocketOutlook.Contact newContact = new Microsoft.WindowsMobile.PocketOutlook.Contact();

                                    // Conversion errors are overwritten before AddContact, so only
                                    // a failed add skips the entry.
                                    PimSync.PimConverter.GContactEntryToContact(entry, ref newContact, ref strErrorMsg, ref nRtn);

                                    string strPhotoPath = String.Empty;
                                    if (entry.PhotoUri != null && entry.PhotoEtag != null)
                                    {
                                        strPhotoPath = googleContactSync.GetContactPhotoToFile(entry.PhotoUri);
                                        if (!String.IsNullOrEmpty(strPhotoPath))
                                        {
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            poomsync.SetContactPhotoFromFile(strPhotoPath, ref newContact, ref strErrorMsg, ref nRtn);
                                        }
                                    }

                                    strErrorMsg = "";
                                    nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                    // AddContact returns the new local ID, which becomes the first
                                    // field of the mapping record.
                                    string newPoomId = poomsync.AddContact(newContact, ref strErrorMsg, ref nRtn);            
                                    lstPhotoPath.Add(strPhotoPath);

                                    if (!String.IsNullOrEmpty(strErrorMsg))
                                    {
                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.AddContact()", strErrorMsg);
                                        // A failed add skips the entry without moving
                                        // theLastItemUTCDateTime or the count.
                                        continue;
                                    }

                                    // The new pair is recorded as CREATED with the server's self
                                    // URI and Updated time.
                                    CLocalPimItem newPoomItem = new CLocalPimItem(newPoomId, entry.SelfUri.Content, entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff"), CREATED);
                                    lstUpdateLocalPimItem.Add(newPoomItem);
                                }

                                // Set for merged and newly added entries alike; because the feed
                                // is ascending, this ends on the newest handled time.
                                theLastItemUTCDateTime = entry.Updated.ToUniversalTime();

                                nCount++;
                                if (nCount > 0)
                                {
                                    // resultFeed.Entries.Count is the size of the current chunk,
                                    // which CustomProgress compares with 25 while bIsFirstGet is
                                    // true.
                                    CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                }
                            }

                            // Propagates a suspend request out of the chunk loop.
                            if (bSuspend)
                            {
                                break;
                            }

                            // The next chunk is fetched first, and only after a successful fetch
                            // does the checkpoint flush the records and time of the chunk just
                            // finished.
                            if (resultFeed.NextChunk != null)
                            {
                                strErrorMsg = "";
                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                resultFeed = googleContactSync.GetContacts(resultFeed, queryContacts, ref strErrorMsg, ref nRtn);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.GetContacts()", strErrorMsg);
                                }

                                // The checkpoint runs only when the fetch succeeded, because of
                                // the short-circuit; its result is assigned to nRtn, so a mapping
                                // write failure (4) or low memory (6) ends the pass with that
                                // code.
                                if (strErrorMsg.Length != 0 || (nRtn = UpdateItemsProfileToLocal(args[0], CONTACT_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem)) != OMAErrorCode.SYNCML_DM_SUCCESS)
                                {
                                    goto END_GOOGLECONTACTSYNC;
                                }
                                bIsFirstGet = false;
                            }
                            else
                            {
                                // No next chunk: clearing the feed ends the do-while.
                                resultFeed = null;
                            }
                        }
                        while (resultFeed != null && resultFeed.Entries.Count > 0);

                        // Items still marked UNCHANGED are dropped, and every other item left from
                        // the mapping is inserted on the server below as a new contact, whatever
                        // its action code.
                        lstLocalPimItem.RemoveAll(item => item.m_nAction == UNCHANGED);

                        //that mean some update item conflict with data from google
                        foreach (CLocalPimItem itemLocal in lstLocalPimItem)
                        {
                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync syncing ", string.Format("Upload contacts: {0}", nCount));

                            if (bSuspend)
                            {
                                break;
                            }
                            
                            strErrorMsg = "";
                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                            Microsoft.WindowsMobile.PocketOutlook.Contact newContact = null;

                            try
                            {
                                // The local contact is reopened by its numeric ID; a missing
                                // contact or a non-numeric ID is logged and skipped.
                                newContact = new Microsoft.WindowsMobile.PocketOutlook.Contact(new Microsoft.WindowsMobile.PocketOutlook.ItemId(Convert.ToInt32(itemLocal.m_strPoomItemID)));
                            }
                            catch (Exception)
                            {
                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "First sync: Could not get Local Contact for Inserting to Google: ", itemLocal.m_strPoomItemID);
                                continue;
                            }

                            ContactEntry newEntry = new ContactEntry();
                            PimSync.PimConverter.ContactToGContactEntry(newContact, ref newEntry, ref strErrorMsg, ref nRtn);

                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.InsertContact ", string.Format("contacts title: {0}, contacts ID: {1}", newEntry.Title.Text, newContact.ItemId.ToString()));

                            strErrorMsg = "";
                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                            // With group filtering on, the new server contact is put into the My
                            // Contacts group so later filtered queries return it.
                            if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null)
                            {
                                newEntry.GroupMembership.Add(groupMbr);
                            }
                            bool bInsertSuccess = false;
                            // Inserting returns the created server entry, whose edit URI is needed
                            // for the photo upload and whose self URI and Updated time go into the
                            // mapping.
                            ContactEntry Entry = googleContactSync.InsertContact(newEntry, ref strErrorMsg, ref nRtn);

                            if (!String.IsNullOrEmpty(strErrorMsg))
                            {
                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.InsertContact()", strErrorMsg);
                            }
                            else
                            {
                                bInsertSuccess = true;
                            }

                            string strPhotoPath = String.Empty;
                            // The photo step runs only when the insert returned an entry.
                            if (newContact.Picture != null && Entry != null)
                            {
                                strPhotoPath = poomsync.GetContactPhotoToFile(newContact.Picture);
                                if (!String.IsNullOrEmpty(strPhotoPath))
                                {
                                    Uri PhotoEditUri = new Uri(Entry.EditUri.Content);
                                    googleContactSync.UpdateContactPhoto(strPhotoPath, PhotoEditUri, ref strErrorMsg, ref nRtn, 10);
                                    lstPhotoPath.Add(strPhotoPath);

                                    //google say that PhotoEtag may change when error occurs!!
                                    if (!String.IsNullOrEmpty(strErrorMsg))
                                    {
                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContactPhoto()", strErrorMsg);
                                        // When the insert succeeded but the photo failed, the
                                        // contact is queued for ReUpdatePhotoContact and the error
                                        // is cleared, so the mapping still records the new server
                                        // contact.
                                        if (bInsertSuccess)
                                        {
                                            lstNeedReUpdatePhotoContact.Add(itemLocal.m_strPoomItemID);
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        }                                        
                                    }
                                    else
                                    {
                                        //Update Again to ensure the update time is consistent with latest Photo update time
                                        ContactEntry entryUpdate = null;
                                        entryUpdate = googleContactSync.GetContact(Entry.SelfUri.Content, ref strErrorMsg, ref nRtn);
                                        if (entryUpdate != null)
                                        {
                                            Entry = entryUpdate;
                                        }
                                    }                                    
                                }
                            }

                            // On success the local item is paired with the new server contact and
                            // marked UNCHANGED.
                            if (strErrorMsg.Length == 0)
                            {
                                itemLocal.m_strSelfUri = Entry.SelfUri.Content;
                                itemLocal.m_strEditUri = Entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                itemLocal.m_nAction = UNCHANGED;
                                lstUpdateLocalPimItem.Add(itemLocal);

                                // Uploads move the last-sync time only when no download has set it
                                // yet; with an empty server feed, the first inserted contact's
                                // Updated time becomes the stored start time and later inserts
                                // leave it unchanged.
                                if (theLastItemUTCDateTime.CompareTo(OriginalTime) <= 0)
                                {
                                    theLastItemUTCDateTime = Entry.Updated.ToUniversalTime();
                                }
                            }

                            nCount++;
                            if (nCount > 0 )
                            {
                                // Upload progress is sent for every item, without the
                                // CustomProgress throttling.
                                udpSocket.Send(syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                            }

                            // nCount includes the downloaded entries, so with 30 contacts
                            // downloaded the 20th upload brings it to 50 and triggers a
                            // checkpoint; a checkpoint failure stops the uploads.
                            if (nCount != 0 && nCount % period_for_gc == 0)
                            {
                                if ((nRtn = UpdateItemsProfileToLocal(args[0], CONTACT_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem)) != OMAErrorCode.SYNCML_DM_SUCCESS)
                                {
                                    break;
                                }
                            }

                            // A return code of 3 from the last operation stops the uploads.
                            if (3 == nRtn)
                            {
                                break;
                            }
                        }                       
                    }
                    else
                    {
                        // The stored contact time, written by UpdateItemsProfileToLocal with the
                        // current culture, is parsed and marked as UTC to serve as the query's
                        // start date.
                        queryContacts.StartDate = DateTime.Parse(syncPartnership.m_strLastSyncTimeContact);
                        queryContacts.StartDate = DateTime.SpecifyKind(queryContacts.StartDate, System.DateTimeKind.Utc);
                        // Deleted server contacts are included so they can be applied locally;
                        // they arrive with Deleted set.
                        queryContacts.ShowDeleted = true;

                        strErrorMsg = "";
                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                        // First chunk of server changes since the stored start time.
                        resultFeed = googleContactSync.GetContacts(resultFeed, queryContacts, ref strErrorMsg, ref nRtn);

                        if (!String.IsNullOrEmpty(strErrorMsg))
                        {
                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.GetContacts()", strErrorMsg);
                        }

                        if (strErrorMsg.Length != 0)
                        {
                            goto END_GOOGLECONTACTSYNC;
                        }

                        do 
                        {
                            foreach (ContactEntry entry in resultFeed.Entries)
                            {
                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync syncing ", string.Format("Download contacts: {0}", nCount));

                                if (bSuspend)
                                {
                                    break;
                                }

                                strErrorMsg = "";
                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                string strPhotoPath = String.Empty;
                                
                                // Server entries are matched to the mapping by self URI; the item
                                // found, if any, is removed after handling, so it is not touched
                                // again by the upload pass.
                                CLocalPimItem item = lstLocalPimItem.Find(item1 => (item1.m_strSelfUri.Equals( entry.SelfUri.Content.ToString() ) ) );

                                // No mapping, or a mapping without a local ID: the entry is either
                                // new on the server or a deletion the local side never had.
                                if (item == null || String.IsNullOrEmpty(item.m_strPoomItemID))
                                {
                                    if (!entry.Deleted)
                                    {
                                        // Items that this run itself re-created on the server are
                                        // skipped instead of being imported back as duplicates.
                                        if (lstDeletedEventSelfUri.Contains(entry.SelfUri.Content))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Continue, because it is already recreated item: ", entry.SelfUri.Content);
                                            theLastItemUTCDateTime = entry.Updated.ToUniversalTime();
                                            continue;
                                        }
                                        // With group filtering on, an unmapped contact outside My
                                        // Contacts is ignored, but its time still advances the
                                        // last-sync marker.
                                        if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null && !bInGroup(MyContactGroupID, entry.GroupMembership))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "The contact which not in \"My Contact\" from google, and local could not find match", "");
                                            theLastItemUTCDateTime = entry.Updated.ToUniversalTime();
                                            continue;
                                        }
                                        // A fresh item gets its fields filled after the local add
                                        // succeeds.
                                        item = new CLocalPimItem();

                                        Microsoft.WindowsMobile.PocketOutlook.Contact newContact = new Microsoft.WindowsMobile.PocketOutlook.Contact();

                                        PimSync.PimConverter.GContactEntryToContact(entry, ref newContact, ref strErrorMsg, ref nRtn);
                                        if (entry.PhotoUri != null && entry.PhotoEtag != null)
                                        {
                                            strPhotoPath = googleContactSync.GetContactPhotoToFile(entry.PhotoUri);
                                            if (!String.IsNullOrEmpty(strPhotoPath))
                                            {
                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                // A photo error here is overwritten before
                                                // AddContact, so a failed photo copy alone does not
                                                // stop the add.
                                                poomsync.SetContactPhotoFromFile(strPhotoPath, ref newContact, ref strErrorMsg, ref nRtn);
                                            }
                                        }

                                        strErrorMsg = "";
                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        string newPoomId = poomsync.AddContact(newContact, ref strErrorMsg, ref nRtn);
                                        lstPhotoPath.Add(strPhotoPath);
                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.AddContact()", strErrorMsg);
                                            // A failed add skips the entry without moving
                                            // theLastItemUTCDateTime or the count.
                                            continue;
                                        }

                                        item.m_strPoomItemID = newPoomId;
                                        item.m_strSelfUri = entry.SelfUri.Content;
                                        item.m_strEditUri = entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                        // CREATED marks the record for the native side as a newly
                                        // added local contact.
                                        item.m_nAction = CREATED;
                                         
                                        lstUpdateLocalPimItem.Add(item);

                                        // A return code of 3 stops processing the rest of this
                                        // chunk.
                                        if (3 == nRtn)
                                        {
                                            break;
                                        }

                                        theLastItemUTCDateTime = entry.Updated.ToUniversalTime();
                                        nCount++;
                                        if (nCount > 0)
                                        {
                                            CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                        }
                                        // This branch does its own time, count and progress
                                        // updates, so it skips the common tail below.
                                        continue;
                                    }
                                    else
                                    {
                                        // A server deletion of a contact that has no local
                                        // counterpart needs no action beyond advancing the time.
                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Deleted contact from google, and local could not find match", "");
                                        theLastItemUTCDateTime = entry.Updated.ToUniversalTime();
                                        continue;
                                    }
                                }

                                // The mapped local contact is reopened by ID; when that fails, an
                                // empty contact stands in and the item is treated as deleted
                                // locally.
                                Microsoft.WindowsMobile.PocketOutlook.Contact contact1 = null;

                                try
                                {
                                    contact1 = new Microsoft.WindowsMobile.PocketOutlook.Contact(new Microsoft.WindowsMobile.PocketOutlook.ItemId(Convert.ToInt32(item.m_strPoomItemID)));
                                }
                                catch (Exception)
                                {
                                    contact1 = new Microsoft.WindowsMobile.PocketOutlook.Contact();
                                    if (item.m_nAction != DELETED)
                                    {
                                        item.m_nAction = DELETED;
                                    }
                                }

                                // The stored edit time is parsed with either the round-trip "o"
                                // pattern or the pattern this program writes; a parse failure
                                // falls back to the sentinel, so any server change then counts as
                                // newer.
                                DateTime TempOriginalTime = new DateTime(1981, 8, 13, 14, 57, 0, DateTimeKind.Utc);
                                try
                                {
                                    string[] formats = new string[] { @"o", @"yyyy-MM-ddTHH:mm:ss.fff" };

                                    TempOriginalTime = DateTime.ParseExact(item.m_strEditUri, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                                }
                                catch
                                {
                                    TempOriginalTime = new DateTime(1981, 8, 13, 14, 57, 0, DateTimeKind.Utc);
                                }

                                // Entries not newer than the stored edit time are skipped; since
                                // the stored time is the server's Updated value after this
                                // program's own writes, this drops the echo of those writes.
                                // DateTime.CompareTo compares ticks and ignores Kind, so the
                                // unspecified-kind parse result compares correctly with the UTC
                                // value.
                                if (entry.Updated.ToUniversalTime().CompareTo(TempOriginalTime) <= 0)
                                {
                                    theLastItemUTCDateTime = entry.Updated.ToUniversalTime();
                                    continue;
                                }


                                // The stored edit time moves to the new server time before the
                                // action-specific handling, which may overwrite it again after a
                                // write.
                                item.m_strEditUri = entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");

                                // The branch depends on what the local side did since the last
                                // sync, as recorded in the stored action code.
                                switch (item.m_nAction)
                                {
                                    case UNCHANGED:
                                        //Server changed, Local remain the same
                                        //Update to local
                                        strErrorMsg = "";
                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        // A server deletion removes the local contact; DELETED is
                                        // recorded only if the local delete succeeded.
                                        if (entry.Deleted)
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Deleted contact from google, try to delete local", "");
                                            poomsync.DeleteContact(contact1, ref strErrorMsg, ref nRtn);

                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.DeleteContact()", strErrorMsg);
                                            }

                                            if (strErrorMsg.Length == 0)
                                            {
                                                item.m_nAction = DELETED;
                                            }
                                        }
                                        else
                                        {
                                            // A contact moved out of My Contacts on the server is
                                            // removed locally; this branch removes the item,
                                            // advances the time and reports progress itself, then
                                            // skips the common tail.
                                            if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null && !bInGroup(MyContactGroupID, entry.GroupMembership))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "This modified contact is moved out from \"My Contacts\" in server: ", String.Format("{0}", item.m_strPoomItemID));
                                                poomsync.DeleteContact(contact1, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.DeleteContact()", strErrorMsg);
                                                }

                                                if (strErrorMsg.Length == 0)
                                                {
                                                    item.m_nAction = DELETED;
                                                    lstUpdateLocalPimItem.Add(item);
                                                }

                                                lstLocalPimItem.Remove(item);
                                                theLastItemUTCDateTime = entry.Updated.ToUniversalTime();
                                                nCount++;
                                                if (nCount > 0)
                                                {
                                                    CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                                }
                                                continue;
                                            }

                                            // Otherwise the server data overwrites the local
                                            // contact in place.
                                            PimSync.PimConverter.GContactEntryToContact(entry, ref contact1, ref strErrorMsg, ref nRtn);
                                            if (entry.PhotoUri != null && entry.PhotoEtag != null)
                                            {
                                                strPhotoPath = googleContactSync.GetContactPhotoToFile(entry.PhotoUri);
                                                if (!String.IsNullOrEmpty(strPhotoPath))
                                                {
                                                    strErrorMsg = "";
                                                    nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                    poomsync.SetContactPhotoFromFile(strPhotoPath, ref contact1, ref strErrorMsg, ref nRtn);

                                                    //Photo is different, has upate Edit URI, so should update local
                                                    if (strErrorMsg.Length == 0)
                                                    {
                                                        // When a server photo is applied, an extra CHANGED
                                                        // record is queued before the main one.
                                                        CLocalPimItem newPoomItem = new CLocalPimItem(item.m_strPoomItemID, entry.SelfUri.Content, entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff"), CHANGED);
                                                        lstUpdateLocalPimItem.Add(newPoomItem);
                                                    }
                                                }
                                            }

                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            poomsync.UpdateContact(contact1, ref strErrorMsg, ref nRtn);
                                            lstPhotoPath.Add(strPhotoPath);

                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.UpdateContact()", strErrorMsg);
                                            }

                                            // CHANGED is set whether or not the save succeeded;
                                            // the record is queued only on success, below.
                                            item.m_nAction = CHANGED;
                                        }
                                        
                                        if (strErrorMsg.Length == 0)
                                        {
                                            lstUpdateLocalPimItem.Add(item);
                                        }

                                        break;

                                    // Both sides changed. Under the local master the local data
                                    // wins; otherwise the server data is applied as in the
                                    // UNCHANGED case.
                                    case CHANGED:
                                        if (syncPartnership.m_strSyncConflictMaster.Equals(LOCAL_IS_MASTER))
                                        {
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                            // The server deleted a contact that was changed
                                            // locally, so under the local master the contact is
                                            // inserted again as a new server contact.
                                            if (entry.Deleted)
                                            {
                                                ContactEntry newEntry = new ContactEntry();
                                                PimSync.PimConverter.ContactToGContactEntry(contact1, ref newEntry, ref strErrorMsg, ref nRtn);

                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.InsertContact ", string.Format("contacts title: {0}, contacts ID: {1}", newEntry.Title.Text, contact1.ItemId.ToString()));

                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null)
                                                {
                                                    newEntry.GroupMembership.Add(groupMbr);
                                                }
                                                bool bInsertSuccess = false;
                                                // The new server contact gets a new self URI, stored
                                                // below, so later runs match the mapping to it.
                                                ContactEntry Entry = googleContactSync.InsertContact(newEntry, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.InsertContact()", strErrorMsg);
                                                }
                                                else
                                                {
                                                    bInsertSuccess = true;
                                                }
                                                if (bInsertSuccess)
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Local replace server, local recreate item to server while it is deleted item in server: ", Entry.SelfUri.Content);
                                                    // Remembered so the new server entry, if it appears
                                                    // later in this feed without a mapping item to
                                                    // match, is skipped instead of being added locally.
                                                    lstDeletedEventSelfUri.Add(Entry.SelfUri.Content);
                                                }

                                                if (contact1.Picture != null && Entry != null)
                                                {
                                                    strPhotoPath = poomsync.GetContactPhotoToFile(contact1.Picture);
                                                    if (!String.IsNullOrEmpty(strPhotoPath))
                                                    {
                                                        Uri PhotoEditUri = new Uri(Entry.EditUri.Content);
                                                        googleContactSync.UpdateContactPhoto(strPhotoPath, PhotoEditUri, ref strErrorMsg, ref nRtn, 10);
                                                        lstPhotoPath.Add(strPhotoPath);

                                                        //google say that PhotoEtag may change when error occurs!!
                                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                                        {
                                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContactPhoto()", strErrorMsg);
                                                            if (bInsertSuccess)
                                                            {
                                                                // A photo failure after a successful insert is
                                                                // queued for ReUpdatePhotoContact and cleared, so
                                                                // the pairing is still recorded.
                                                                lstNeedReUpdatePhotoContact.Add(item.m_strPoomItemID);
                                                                strErrorMsg = "";
                                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //Update Again to ensure the update time is consistent with latest Photo update time
                                                            ContactEntry entryUpdate = null;
                                                            entryUpdate = googleContactSync.GetContact(Entry.SelfUri.Content, ref strErrorMsg, ref nRtn);
                                                            if (entryUpdate != null)
                                                            {
                                                                Entry = entryUpdate;
                                                            }
                                                        }
                                                    }
                                                }

                                                // The item is pointed at the newly created server
                                                // contact.
                                                if (strErrorMsg.Length == 0)
                                                {
                                                    item.m_strSelfUri = Entry.SelfUri.Content;
                                                    item.m_strEditUri = Entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                                }
                                            }
                                            else
                                            {
                                                ContactEntry newEntry = new ContactEntry();
                                                // The feed entry's Updated time is saved before the
                                                // entry object is modified and sent, and is restored
                                                // after the update.
                                                DateTime AuthorityOriginalTime = new DateTime(1981, 8, 13, 14, 57, 0, DateTimeKind.Utc);
                                                AuthorityOriginalTime = entry.Updated;
                                                // newEntry refers to the feed entry itself, so the
                                                // local fields are written into that server entry
                                                // and the update targets the same contact.
                                                newEntry = entry;
                                                PimSync.PimConverter.ContactToGContactEntry(contact1, ref newEntry, ref strErrorMsg, ref nRtn);

                                                // If the server moved the contact out of My
                                                // Contacts, the local-wins update puts it back into
                                                // the group.
                                                if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null && !bInGroup(MyContactGroupID, entry.GroupMembership))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "This modified contact is moved out from \"My Contacts\" in server: ", String.Format("{0}", item.m_strPoomItemID));
                                                    SetInGroup(MyContactGroupID, ref newEntry);
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "reAdd to \"My Contacts\"", "");
                                                }

                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.UpdateContact ", string.Format("contacts title: {0}, contacts ID: {1}", newEntry.Title.Text, contact1.ItemId.ToString()));

                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                // The returned entry replaces newEntry; its edit
                                                // URI, self URI and Updated time are used for the
                                                // photo and the stored edit time.
                                                newEntry = googleContactSync.UpdateContact(newEntry, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContact()", strErrorMsg);
                                                }

                                                // With the saved time restored, the common tail sets
                                                // theLastItemUTCDateTime from the feed entry's own
                                                // time rather than from the time of this program's
                                                // update.
                                                entry.Updated = AuthorityOriginalTime; //for discarding unneeded sync

                                                if (strErrorMsg.Length == 0 && contact1.Picture != null)
                                                {
                                                    strPhotoPath = poomsync.GetContactPhotoToFile(contact1.Picture);
                                                    if (!String.IsNullOrEmpty(strPhotoPath))
                                                    {
                                                        Uri PhotoEditUri = new Uri(newEntry.EditUri.Content);
                                                        googleContactSync.UpdateContactPhoto(strPhotoPath, PhotoEditUri, ref strErrorMsg, ref nRtn);
                                                        lstPhotoPath.Add(strPhotoPath);
                                                        
                                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                                        {
                                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContactPhoto()", strErrorMsg);
                                                        }
                                                        else
                                                        {
                                                            //Update Again to ensure the update time is consistent with latest Photo update time
                                                            ContactEntry entryUpdate = null;
                                                            entryUpdate = googleContactSync.GetContact(newEntry.SelfUri.Content, ref strErrorMsg, ref nRtn);
                                                            if (entryUpdate != null)
                                                            {
                                                                newEntry = entryUpdate;
                                                            }
                                                        }
                                                    }
                                                }

                                                if (strErrorMsg.Length == 0)
                                                {
                                                    // Storing the server time after this program's own
                                                    // update makes the freshness check skip this change
                                                    // in the next run.
                                                    item.m_strEditUri = newEntry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                                }
                                            }

                                            // On success the pair is marked UNCHANGED and queued.
                                            if (strErrorMsg.Length == 0)
                                            {
                                                item.m_nAction = UNCHANGED;
                                                lstUpdateLocalPimItem.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            // Server master with both sides changed: the server
                                            // state is applied exactly as in the UNCHANGED case,
                                            // including deletion and the group check.
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                            if (entry.Deleted)
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Deleted contact from google, try to delete local", "");
                                                poomsync.DeleteContact(contact1, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.DeleteContact()", strErrorMsg);
                                                }

                                                if (strErrorMsg.Length == 0)
                                                {
                                                    item.m_nAction = DELETED;
                                                }
                                            }
                                            else
                                            {
                                                if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null && !bInGroup(MyContactGroupID, entry.GroupMembership))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "This modified contact is moved out from \"My Contacts\" in server: ", String.Format("{0}", item.m_strPoomItemID));
                                                    poomsync.DeleteContact(contact1, ref strErrorMsg, ref nRtn);

                                                    if (!String.IsNullOrEmpty(strErrorMsg))
                                                    {
                                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.DeleteContact()", strErrorMsg);
                                                    }

                                                    if (strErrorMsg.Length == 0)
                                                    {
                                                        item.m_nAction = DELETED;
                                                        lstUpdateLocalPimItem.Add(item);
                                                    }

                                                    // This branch removes the item, advances the time
                                                    // and reports progress itself, then skips the common
                                                    // tail.
                                                    lstLocalPimItem.Remove(item);
                                                    theLastItemUTCDateTime = entry.Updated.ToUniversalTime();
                                                    nCount++;
                                                    if (nCount > 0)
                                                    {
                                                        CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                                    }
                                                    continue;
                                                }

                                                PimSync.PimConverter.GContactEntryToContact(entry, ref contact1, ref strErrorMsg, ref nRtn);
                                                if (entry.PhotoUri != null && entry.PhotoEtag != null)
                                                {
                                                    strPhotoPath = googleContactSync.GetContactPhotoToFile(entry.PhotoUri);
                                                    if (!String.IsNullOrEmpty(strPhotoPath))
                                                    {
                                                        strErrorMsg = "";
                                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                        poomsync.SetContactPhotoFromFile(strPhotoPath, ref contact1, ref strErrorMsg, ref nRtn);

                                                        //Photo is different, has upate Edit URI, so should update local
                                                        if (strErrorMsg.Length == 0)
                                                        {
                                                            CLocalPimItem newPoomItem = new CLocalPimItem(item.m_strPoomItemID, entry.SelfUri.Content, entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff"), CHANGED);
                                                            lstUpdateLocalPimItem.Add(newPoomItem);
                                                        }
                                                    }
                                                }

                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                poomsync.UpdateContact(contact1, ref strErrorMsg, ref nRtn);
                                                lstPhotoPath.Add(strPhotoPath);
                                                
                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.UpdateContact()", strErrorMsg);
                                                }

                                                // CHANGED is set whether or not the save succeeded;
                                                // the record is queued only on success, below.
                                                item.m_nAction = CHANGED;
                                            }

                                            if (strErrorMsg.Length == 0)
                                            {
                                                lstUpdateLocalPimItem.Add(item);
                                            }
                                        }

                                        break;

                                    // The local contact was deleted since the last sync.
                                    case DELETED:
                                        // Deleted on both sides: the pair is simply marked
                                        // UNCHANGED.
                                        if (entry.Deleted)
                                        {
                                            item.m_nAction = UNCHANGED;
                                            lstUpdateLocalPimItem.Add(item);
                                        }
                                        else if (syncPartnership.m_strSyncConflictMaster.Equals(LOCAL_IS_MASTER))
                                        {
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.DeleteContact ", string.Format("contacts ID: {0}", item.m_strPoomItemID));
                                            // Local master: the server contact is deleted using
                                            // its edit URI and ETag; the pair is marked UNCHANGED
                                            // only if that succeeds.
                                            googleContactSync.DeleteContact(entry.EditUri.Content, entry.Etag, ref strErrorMsg, ref nRtn);
                                            
                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.DeleteContact()", strErrorMsg);
                                            }

                                            if (strErrorMsg.Length == 0)
                                            {
                                                item.m_nAction = UNCHANGED;
                                                lstUpdateLocalPimItem.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            // Server master, but the contact left My Contacts on
                                            // the server: nothing is restored locally and the pair
                                            // is marked UNCHANGED; the tail work is done here.
                                            if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null && !bInGroup(MyContactGroupID, entry.GroupMembership))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "This modified contact is moved out from \"My Contacts\" in server: ", String.Format("{0}", item.m_strPoomItemID));

                                                item.m_nAction = UNCHANGED;
                                                lstUpdateLocalPimItem.Add(item);

                                                lstLocalPimItem.Remove(item);
                                                theLastItemUTCDateTime = entry.Updated.ToUniversalTime();
                                                nCount++;
                                                if (nCount > 0)
                                                {
                                                    CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                                }
                                                continue;
                                            }

                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            PimSync.PimConverter.GContactEntryToContact(entry, ref contact1, ref strErrorMsg, ref nRtn);
                                            if (entry.PhotoUri != null && entry.PhotoEtag != null)
                                            {
                                                strPhotoPath = googleContactSync.GetContactPhotoToFile(entry.PhotoUri);
                                                if (!String.IsNullOrEmpty(strPhotoPath))
                                                {
                                                    strErrorMsg = "";
                                                    nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                    poomsync.SetContactPhotoFromFile(strPhotoPath, ref contact1, ref strErrorMsg, ref nRtn);
                                                }
                                            }

                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            string newPoomId = poomsync.AddContact(contact1, ref strErrorMsg, ref nRtn);
                                            lstPhotoPath.Add(strPhotoPath);

                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.AddContact()", strErrorMsg);
                                                // A failed add skips the entry, without the removal,
                                                // time and count updates of the common tail.
                                                continue;
                                            }

                                            // The restored contact gets a new local ID, recorded
                                            // with the RECOVERY action; the old record is not
                                            // written in this branch.
                                            CLocalPimItem newPoomItem = new CLocalPimItem(newPoomId, entry.SelfUri.Content, entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff"), RECOVERY);
                                            lstUpdateLocalPimItem.Add(newPoomItem);

                                        }
                                        break;

                                    default:
                                        break;
                                }
                                
                                // Common tail: the handled item leaves the list, so the upload
                                // pass does not see it.
                                lstLocalPimItem.Remove(item);

                                // A return code of 3 stops processing the rest of this chunk.
                                if (3 == nRtn)
                                {
                                    break;
                                }

                                // Advances the marker to this entry's time; with the ascending
                                // feed order this ends on the newest handled entry.
                                theLastItemUTCDateTime = entry.Updated.ToUniversalTime();

                                nCount++;
                                if (nCount > 0)
                                {
                                    CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                }
                            }

                            if (bSuspend)
                            {
                                break;
                            }

                            // Same chunk handling as in the first-sync branch: fetch, then
                            // checkpoint the previous chunk's work, ending the pass on any
                            // failure.
                            if (resultFeed.NextChunk != null)
                            {
                                strErrorMsg = "";
                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                resultFeed = googleContactSync.GetContacts(resultFeed, queryContacts, ref strErrorMsg, ref nRtn);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.GetContacts()", strErrorMsg);
                                }

                                if (strErrorMsg.Length != 0 || (nRtn = UpdateItemsProfileToLocal(args[0], CONTACT_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem)) != OMAErrorCode.SYNCML_DM_SUCCESS)
                                {
                                    goto END_GOOGLECONTACTSYNC;
                                }
                                bIsFirstGet = false;
                            }
                            else
                            {
                                resultFeed = null;
                            }
                        }
                        while (resultFeed != null && resultFeed.Entries.Count > 0);

                        // Remaining items marked UNCHANGED need no upload. The others had no feed
                        // entry handled for them, either because none arrived or because it was
                        // not newer than the stored time, so their local changes are pushed below.
                        lstLocalPimItem.RemoveAll(item => item.m_nAction == UNCHANGED);

                        //that mean some update item conflict with data from google
                        foreach (CLocalPimItem itemLocal in lstLocalPimItem)
                        {
                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync syncing ", string.Format("Upload contacts: {0}", nCount));

                            if (bSuspend)
                            {
                                break;
                            }

                            strErrorMsg = "";
                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                            string strPhotoPath = String.Empty;

                            Microsoft.WindowsMobile.PocketOutlook.Contact newContact = null;

                            try
                            {
                                newContact = new Microsoft.WindowsMobile.PocketOutlook.Contact(new Microsoft.WindowsMobile.PocketOutlook.ItemId(Convert.ToInt32(itemLocal.m_strPoomItemID)));
                            }
                            catch (Exception)
                            {
                                newContact = new Microsoft.WindowsMobile.PocketOutlook.Contact();
                                if (itemLocal.m_nAction != DELETED)
                                {
                                    itemLocal.m_nAction = DELETED;
                                }
                            }

                            // Items with an action code other than the three cases below, such as
                            // RECOVERY, run no server call and are simply rewritten as UNCHANGED.
                            switch (itemLocal.m_nAction)
                            {
                                case CHANGED: //Server changed, Local changed

                                    // The current server contact is fetched by its stored self URI
                                    // before the local data is applied to it.
                                    ContactEntry entry = googleContactSync.GetContact(itemLocal.m_strSelfUri, ref strErrorMsg, ref nRtn);
                                    
                                    if (!String.IsNullOrEmpty(strErrorMsg))
                                    {
                                        // A lookup failure with code 14, which is logged as not
                                        // found on the server, starts a recovery that depends on
                                        // the conflict master; any other failure leaves the error
                                        // set, so the item is not rewritten.
                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.GetContact()", strErrorMsg);

                                        //the item was not found in the server
                                        if (14 == nRtn)
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "UpdateContact but File NOT Found in server", "Start procedure");
                                            // Local master: the local contact is inserted as a new
                                            // server contact.
                                            if (syncPartnership.m_strSyncConflictMaster.Equals(LOCAL_IS_MASTER))
                                            {
                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                                ContactEntry entry1 = new ContactEntry();
                                                // Conversion errors are cleared just below, so only
                                                // the insert result decides the outcome.
                                                PimSync.PimConverter.ContactToGContactEntry(newContact, ref entry1, ref strErrorMsg, ref nRtn);

                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.InsertContact ", string.Format("contacts title: {0}, contacts ID: {1}", entry1.Title.Text, newContact.ItemId.ToString()));

                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null)
                                                {
                                                    entry1.GroupMembership.Add(groupMbr);
                                                }
                                                bool bInsertSuccess = false;
                                                // The new entry supplies the self URI and Updated
                                                // time stored below.
                                                ContactEntry Entry = googleContactSync.InsertContact(entry1, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.InsertContact()", strErrorMsg);
                                                }
                                                else
                                                {
                                                    bInsertSuccess = true;
                                                }

                                                if (newContact.Picture != null && Entry != null)
                                                {
                                                    strPhotoPath = poomsync.GetContactPhotoToFile(newContact.Picture);
                                                    if (!String.IsNullOrEmpty(strPhotoPath))
                                                    {
                                                        Uri PhotoEditUri = new Uri(Entry.EditUri.Content);
                                                        googleContactSync.UpdateContactPhoto(strPhotoPath, PhotoEditUri, ref strErrorMsg, ref nRtn, 10);
                                                        lstPhotoPath.Add(strPhotoPath);

                                                        //google say that PhotoEtag may change when error occurs!!
                                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                                        {
                                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContactPhoto()", strErrorMsg);
                                                            // A photo failure after a successful insert is
                                                            // queued for ReUpdatePhotoContact and cleared, so
                                                            // the pairing is still recorded.
                                                            if (bInsertSuccess)
                                                            {
                                                                lstNeedReUpdatePhotoContact.Add(itemLocal.m_strPoomItemID);
                                                                strErrorMsg = "";
                                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //Update Again to ensure the update time is consistent with latest Photo update time
                                                            ContactEntry entryUpdate = null;
                                                            entryUpdate = googleContactSync.GetContact(Entry.SelfUri.Content, ref strErrorMsg, ref nRtn);
                                                            if (entryUpdate != null)
                                                            {
                                                                Entry = entryUpdate;
                                                            }
                                                        }
                                                    }
                                                }

                                                // The item is pointed at the new server contact.
                                                if (strErrorMsg.Length == 0)
                                                {
                                                    itemLocal.m_strSelfUri = Entry.SelfUri.Content;
                                                    itemLocal.m_strEditUri = Entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                                }
                                            }
                                            else //delete
                                            {
                                                // Server master: a local contact whose server copy
                                                // is gone is deleted locally.
                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Deleted contact from google, try to delete local", "");
                                                poomsync.DeleteContact(newContact, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.DeleteContact()", strErrorMsg);
                                                }

                                                if (strErrorMsg.Length == 0)
                                                {
                                                    itemLocal.m_nAction = DELETED;
                                                    lstUpdateLocalPimItem.Add(itemLocal);
                                                    // A successful local delete records DELETED and
                                                    // skips the tail, so the item is not rewritten as
                                                    // UNCHANGED and is not counted.
                                                    continue;
                                                }                                                
                                            }
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "UpdateContact but File NOT Found in server", "Finish procedure");
                                        }
                                    }
                                    else
                                    {
                                        // The server contact exists: the local contact's fields
                                        // are written into it and sent as an update.
                                        PimSync.PimConverter.ContactToGContactEntry(newContact, ref entry, ref strErrorMsg, ref nRtn);

                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.UpdateContact ", string.Format("contacts title: {0}, contacts ID: {1}", entry.Title.Text, newContact.ItemId.ToString()));

                                        strErrorMsg = "";
                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                        entry = googleContactSync.UpdateContact(entry, ref strErrorMsg, ref nRtn);

                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContact()", strErrorMsg);
                                        }

                                        if (strErrorMsg.Length == 0 && newContact.Picture != null)
                                        {
                                            strPhotoPath = poomsync.GetContactPhotoToFile(newContact.Picture);
                                            if (!String.IsNullOrEmpty(strPhotoPath))
                                            {
                                                Uri PhotoEditUri = new Uri(entry.EditUri.Content);
                                                googleContactSync.UpdateContactPhoto(strPhotoPath, PhotoEditUri, ref strErrorMsg, ref nRtn);
                                                lstPhotoPath.Add(strPhotoPath);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContactPhoto()", strErrorMsg);
                                                }
                                                else
                                                {
                                                    //Update Again to ensure the update time is consistent with latest Photo update time
                                                    ContactEntry entryUpdate = null;
                                                    entryUpdate = googleContactSync.GetContact(entry.SelfUri.Content, ref strErrorMsg, ref nRtn);
                                                    if (entryUpdate != null)
                                                    {
                                                        entry = entryUpdate;
                                                    }
                                                }
                                            }
                                        }

                                        if (strErrorMsg.Length == 0)
                                        {
                                            // Storing the server time after this program's update
                                            // makes the next run's freshness check skip the echo
                                            // of this change.
                                            itemLocal.m_strEditUri = entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                        }
                                    }

                                    break;
                                case DELETED://Server changed, Local deleted
                                    {
                                        // The local contact was deleted; the server copy is
                                        // fetched first to get its edit URI, ETag and group
                                        // memberships.
                                        ContactEntry entry1 = googleContactSync.GetContact(itemLocal.m_strSelfUri, ref strErrorMsg, ref nRtn);

                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.GetContact()", strErrorMsg);
                                        }

                                        if (strErrorMsg.Length == 0)
                                        {
                                            //delete it
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.DeleteContact ", string.Format("contacts ID: {0}", itemLocal.m_strPoomItemID));

                                            // With group filtering on, a server contact already
                                            // outside My Contacts is not deleted; the pair is
                                            // marked UNCHANGED and counted here, including the
                                            // multiple-of-25 checkpoint.
                                            if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null && !bInGroup(MyContactGroupID, entry1.GroupMembership))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "This POOM modified contact in server is moved out from \"My Contacts\": ", String.Format("{0}", itemLocal.m_strPoomItemID));
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "", "Do nothing");
                                                itemLocal.m_nAction = UNCHANGED;
                                                lstUpdateLocalPimItem.Add(itemLocal);

                                                nCount++;
                                                if (nCount > 0)
                                                {
                                                    udpSocket.Send(syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                                }

                                                if (nCount != 0 && nCount % period_for_gc == 0)
                                                {
                                                    // A checkpoint failure here ends the contact pass
                                                    // through the common exit.
                                                    if ((nRtn = UpdateItemsProfileToLocal(args[0], CONTACT_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem)) != OMAErrorCode.SYNCML_DM_SUCCESS)
                                                    {
                                                        goto END_GOOGLECONTACTSYNC;
                                                    }
                                                }
                                                continue;
                                            }

                                            // The server contact is deleted using the fetched edit
                                            // URI and ETag.
                                            googleContactSync.DeleteContact(entry1.EditUri.Content, entry1.Etag, ref strErrorMsg, ref nRtn);

                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.DeleteContact()", strErrorMsg);
                                            }
                                        }

                                        // Code 14, from either the lookup or the delete, means the
                                        // server copy is already gone, so the error is cleared and
                                        // the pair is recorded as UNCHANGED.
                                        if (14 == nRtn)
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "DeleteContact but File NOT Found in server", "Start procedure");
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "DeleteContact but File NOT Found in server", "Finish procedure");
                                        }

                                        break;
                                    }

                                case CREATED:
                                    {
                                        //Server create no, Local create new
                                        //Create into sever
                                        ContactEntry newEntry = new ContactEntry();
                                        // The local contact is converted into a new server entry
                                        // and inserted.
                                        PimSync.PimConverter.ContactToGContactEntry(newContact, ref newEntry, ref strErrorMsg, ref nRtn);

                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleContactSync.InsertContact ", string.Format("contacts title: {0}, contacts ID: {1}", newEntry.Title.Text, newContact.ItemId.ToString()));

                                        strErrorMsg = "";
                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        if (syncPartnership.m_nAllContacts == 0 && MyContactGroupID != null)
                                        {
                                            newEntry.GroupMembership.Add(groupMbr);
                                        }
                                        bool bInsertSuccess = false;
                                        // Insert and photo handling match the first-sync upload,
                                        // including the queue for failed photos.
                                        ContactEntry Entry = googleContactSync.InsertContact(newEntry, ref strErrorMsg, ref nRtn);

                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.InsertContact()", strErrorMsg);
                                        }
                                        else
                                        {
                                            bInsertSuccess = true;
                                        }

                                        if (newContact.Picture != null && Entry != null)
                                        {
                                            strPhotoPath = poomsync.GetContactPhotoToFile(newContact.Picture);
                                            if (!String.IsNullOrEmpty(strPhotoPath))
                                            {
                                                Uri PhotoEditUri = new Uri(Entry.EditUri.Content);
                                                googleContactSync.UpdateContactPhoto(strPhotoPath, PhotoEditUri, ref strErrorMsg, ref nRtn, 10);
                                                lstPhotoPath.Add(strPhotoPath);

                                                //google say that PhotoEtag may change when error occurs!!
                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleContactSync.UpdateContactPhoto()", strErrorMsg);
                                                    if (bInsertSuccess)
                                                    {
                                                        lstNeedReUpdatePhotoContact.Add(itemLocal.m_strPoomItemID);
                                                        strErrorMsg = "";
                                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                    }
                                                }
                                                else
                                                {
                                                    //Update Again to ensure the update time is consistent with latest Photo update time
                                                    ContactEntry entryUpdate = null;
                                                    entryUpdate = googleContactSync.GetContact(Entry.SelfUri.Content, ref strErrorMsg, ref nRtn);
                                                    if (entryUpdate != null)
                                                    {
                                                        Entry = entryUpdate;
                                                    }
                                                }
                                            }
                                        }

                                        // On success the item points at the new server contact.
                                        if (strErrorMsg.Length == 0)
                                        {
                                            itemLocal.m_strSelfUri = Entry.SelfUri.Content;
                                            itemLocal.m_strEditUri = Entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                        }

                                        break;
                                    }
                            }

                            // Every successful upload leaves the pair marked UNCHANGED in the
                            // batch.
                            if (strErrorMsg.Length == 0)
                            {
                                itemLocal.m_nAction = UNCHANGED;
                                lstUpdateLocalPimItem.Add(itemLocal);
                            }

                            // Upload progress is sent for every item.
                            nCount++;
                            if (nCount > 0)
                            {
                                udpSocket.Send(syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                            }

                            // Checkpoint at every multiple of 25 of the running count, which
                            // includes the downloaded entries; a failure stops the uploads.
                            if (nCount != 0 && nCount % period_for_gc == 0)
                            {
                                if ((nRtn = UpdateItemsProfileToLocal(args[0], CONTACT_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem)) != OMAErrorCode.SYNCML_DM_SUCCESS)
                                {
                                    break;
                                }
                            }

                            // A return code of 3 from the last operation stops the uploads.
                            if (3 == nRtn)
                            {
                                break;
                            }
                        }
                    }
                }

                // Common exit of the contact pass, reached by falling through or by every goto
                // above. It touches contacts with failed photo uploads, deletes the temporary
                // photo files, flushes the remaining records and the newest time, and sends the
                // final count and FINISH with the current nRtn.
                END_GOOGLECONTACTSYNC:
                
                ReUpdatePhotoContact(poomsync, lstNeedReUpdatePhotoContact);

                //Delete PhotoFile
                DeleteAllUnusedPhoto(lstPhotoPath);

                UpdateItemsProfileToLocal(args[0], CONTACT_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem);
                if (nCount > 0)
                {
                    udpSocket.Send(syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                }
                // FINISH carries nRtn, so a jump here after a failure reports that failure's code.
                udpSocket.Send(syncPartnership.m_strAccountName, CONTACT_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_FINISH, nRtn, ref bSuspend);
            }

            // Per-type state is reset so the calendar pass starts from the sentinel time and a
            // zero count.
            nCount = 0;
            theLastItemUTCDateTime = OriginalTime;
            strErrorMsg = "";
            // Memory is checked again only when the calendar is enabled; on failure, code 6 is
            // reported and the run ends.
            if (CheckLessThanThresholdMem() && syncPartnership.m_strSyncCalendar.Equals("True"))
            {
                nRtn = 6;
                udpSocket.Send(syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_FINISH, nRtn, ref bSuspend);
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Memory IS NOT ENOUGH to googlepimsync!!", "");
                UpdateSimpleProfile(args[0], syncPartnership, nRtn);
                goto CUSTOM_END;
            }

            // The calendar pass gets its own first-chunk progress behaviour.
            bIsFirstGet = true;

            if (syncPartnership.m_strSyncCalendar.Equals("True"))
            {
                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Try to connect google calendar!!", "");
                // A separate login is made for the calendar service.
                PimSync.CGooglePimSync googleCalendarSync = new PimSync.CGooglePimSync(syncPartnership.m_strAccountName, syncPartnership.m_strPassword, CALENDAR_TYPE);

                if (googleCalendarSync.nLoginReturnCode != OMAErrorCode.SYNCML_DM_SUCCESS)
                {
                    nReturnCode = googleCalendarSync.nLoginReturnCode;
                    // A calendar login failure reports FINISH with the login code and ends the
                    // run.
                    udpSocket.Send(syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_FINISH, nReturnCode, ref bSuspend);
                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Login fail to googlepimsync!!", string.Format("Error: {0}", nReturnCode));
                    UpdateSimpleProfile(args[0], syncPartnership, nReturnCode);
                    goto CUSTOM_END;
                }

                // Both lists are rebuilt for the calendar; the contact batch was already flushed
                // at the contact exit.
                lstLocalPimItem.Clear(); 
                GC.Collect();
                // A mapping load failure skips to END_GOOGLECALENDARSYNC, which still flushes and
                // sends FINISH.
                GetLocalPimItemList(args[0], CALENDAR_TYPE, ref lstLocalPimItem, ref strErrorMsg, ref nRtn);

                if (strErrorMsg.Length != 0)
                {
                    goto END_GOOGLECALENDARSYNC;
                }

                lstUpdateLocalPimItem.Clear();   
                GC.Collect();
                // Events are read from and inserted into this one calendar only; a null result
                // skips straight to the calendar exit.
                CalendarEntry entry = GetDefaultCalendarEntry(googleCalendarSync, ref strErrorMsg, ref nRtn);                
                EventFeed resultFeed = null;

                if (entry != null)
                {
                    string Uri = entry.SelfUri.Content;
                    // The calendar's self URI is turned into the URI used to query its events; the
                    // self URI itself is kept for inserts.
                    Uri = googleCalendarSync.GetCalendarUriToQueryEvents(Uri);

                    EventQuery queryEvents = new EventQuery(Uri);
                    // Ascending order lets theLastItemUTCDateTime end on the newest handled event,
                    // as for contacts.
                    queryEvents.SortOrder = CalendarSortOrder.ascending;
                    // Event times are requested in UTC.
                    queryEvents.TimeZone = "UTC";

                    udpSocket.Send(syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_START, 0, ref bSuspend);

                    // An empty stored calendar time means a first sync with merging; otherwise
                    // only changes since the stored time are read.
                    if (string.IsNullOrEmpty(syncPartnership.m_strLastSyncTimeCalendar))
                    {
                        strErrorMsg = "";
                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                        resultFeed = googleCalendarSync.GetCalendarEvents(resultFeed, queryEvents, ref strErrorMsg, ref nRtn);

                        if (!String.IsNullOrEmpty(strErrorMsg))
                        {
                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.GetCalendarEvents()", strErrorMsg);
                        }

                        if (strErrorMsg.Length != 0)
                        {
                            goto END_GOOGLECALENDARSYNC;
                        }

                        do
                        {
                            foreach (EventEntry eventEntry in resultFeed.Entries)
                            {
                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync syncing ", string.Format("Download Events: {0}", nCount));

                                if (bSuspend)
                                {
                                    break;
                                }

                                strErrorMsg = "";
                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                Microsoft.WindowsMobile.PocketOutlook.Appointment newAppointment = new Microsoft.WindowsMobile.PocketOutlook.Appointment();
                                // The server event is converted first, because
                                // CheckAppointmentConflict matches on the converted subject,
                                // start, end and recurrence.
                                PimSync.PimConverter.GEventEntryToAppointment(eventEntry, ref newAppointment, ref strErrorMsg, ref nRtn);

                                bool bIsConflict = false;
                                // Returns true when a local appointment was paired; the conversion
                                // error above is reset inside the call.
                                bIsConflict = CheckAppointmentConflict(syncPartnership,
                                                                       ref lstLocalPimItem, 
                                                                       ref lstUpdateLocalPimItem, 
                                                                       poomsync, 
                                                                       googleCalendarSync, 
                                                                       eventEntry, 
                                                                       newAppointment,
                                                                       ref strErrorMsg,
                                                                       ref nRtn);

                                // A return code of 3 ends the calendar pass through the common
                                // exit.
                                if (3 == nRtn)
                                {
                                    goto END_GOOGLECALENDARSYNC;
                                }

                                // A paired event only advances the time and the count.
                                if (bIsConflict)
                                {
                                    theLastItemUTCDateTime = eventEntry.Updated.ToUniversalTime();
                                    nCount++;
                                    if (nCount > 0)
                                    {
                                        CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                    }
                                    continue;
                                }

                                strErrorMsg = "";
                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                // No local match: the converted appointment is added as a new
                                // local item.
                                string newPoomId = poomsync.AddAppointment(newAppointment, ref strErrorMsg, ref nRtn);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.AddAppointment()", strErrorMsg);
                                }

                                // A failed add skips the event without moving the time or the
                                // count.
                                if (strErrorMsg.Length == 0)
                                {
                                    CLocalPimItem newPoomItem = new CLocalPimItem(newPoomId, eventEntry.SelfUri.Content, eventEntry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff"), CREATED);
                                    lstUpdateLocalPimItem.Add(newPoomItem);                                    

                                    theLastItemUTCDateTime = eventEntry.Updated.ToUniversalTime();
                                    nCount++;
                                    if (nCount > 0)
                                    {
                                        CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                    }
                                }
                            }

                            if (bSuspend)
                            {
                                break;
                            }

                            if (resultFeed.NextChunk != null)
                            {
                                strErrorMsg = "";
                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                resultFeed = googleCalendarSync.GetCalendarEvents(resultFeed, queryEvents, ref strErrorMsg, ref nRtn);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.GetCalendarEvents()", strErrorMsg);
                                }

                                if (strErrorMsg.Length != 0 || (nRtn = UpdateItemsProfileToLocal(args[0], CALENDAR_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem)) != OMAErrorCode.SYNCML_DM_SUCCESS)
                                {
                                    goto END_GOOGLECALENDARSYNC;
                                }
                                bIsFirstGet = false;
                            }
                            else
                            {
                                resultFeed = null;
                            }
                        }
                        while (resultFeed != null && resultFeed.Entries.Count > 0);

                        // Items still marked UNCHANGED are dropped, and every other item left is
                        // inserted into the default calendar as a new event.
                        lstLocalPimItem.RemoveAll(item => item.m_nAction == UNCHANGED);
                        //that mean some update item conflict with data from google
                        foreach (CLocalPimItem itemLocal in lstLocalPimItem)
                        {
                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync syncing ", string.Format("Upload events: {0}", nCount));

                            if (bSuspend)
                            {
                                break;
                            }

                            strErrorMsg = "";
                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                            Microsoft.WindowsMobile.PocketOutlook.Appointment newAppointment = null;
                            
                            try
                            {
                                // The local appointment is reopened by its numeric ID; failures
                                // are logged and the item is skipped.
                                newAppointment = new Microsoft.WindowsMobile.PocketOutlook.Appointment(new Microsoft.WindowsMobile.PocketOutlook.ItemId(Convert.ToInt32(itemLocal.m_strPoomItemID)));
                            }
                            catch (Exception)
                            {
                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "First sync: Could not get Local Appointment for Inserting to Google: ", itemLocal.m_strPoomItemID);
                                continue;
                            }
                            
                            EventEntry newEntry = new EventEntry();
                            PimSync.PimConverter.AppointmentToGEventEntry(newAppointment, ref newEntry, ref strErrorMsg, ref nRtn);

                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleCalendarSync.InsertCalendarEvent ", string.Format("events title: {0}, events ID: {1}", newAppointment.Subject, newAppointment.ItemId.ToString()));

                            strErrorMsg = "";
                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                            // Inserts need the calendar's self URI, not the events query URI.
                            EventEntry Entry = googleCalendarSync.InsertCalendarEvent(entry.SelfUri.Content, newEntry, ref strErrorMsg, ref nRtn);

                            if (!String.IsNullOrEmpty(strErrorMsg))
                            {
                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.InsertCalendarEvent()", strErrorMsg);
                            }

                            if (strErrorMsg.Length == 0)
                            {
                                itemLocal.m_strSelfUri = Entry.SelfUri.Content;
                                itemLocal.m_strEditUri = Entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                itemLocal.m_nAction = UNCHANGED;
                                lstUpdateLocalPimItem.Add(itemLocal);

                                // As for contacts, uploads set the marker only when no download
                                // has set it yet.
                                if (theLastItemUTCDateTime.CompareTo(OriginalTime) <= 0)
                                {
                                    theLastItemUTCDateTime = Entry.Updated.ToUniversalTime();
                                }
                            }

                            nCount++;
                            if (nCount > 0)
                            {
                                udpSocket.Send(syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                            }

                            // Checkpoint at every multiple of 25 of the running count; a failure
                            // stops the uploads.
                            if (nCount != 0 && nCount % period_for_gc == 0)
                            {
                                if ((nRtn = UpdateItemsProfileToLocal(args[0], CALENDAR_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem)) != OMAErrorCode.SYNCML_DM_SUCCESS)
                                {
                                    break;
                                }
                            }

                            if (3 == nRtn)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The stored calendar time, written with the current culture, is parsed
                        // and marked as UTC to serve as the query's start date.
                        queryEvents.StartDate = DateTime.Parse(syncPartnership.m_strLastSyncTimeCalendar);
                        queryEvents.StartDate = DateTime.SpecifyKind(queryEvents.StartDate, System.DateTimeKind.Utc);

                        strErrorMsg = "";
                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                        resultFeed = googleCalendarSync.GetCalendarEvents(resultFeed, queryEvents, ref strErrorMsg, ref nRtn);

                        if (!String.IsNullOrEmpty(strErrorMsg))
                        {
                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.GetCalendarEvents()", strErrorMsg);
                        }

                        if (strErrorMsg.Length != 0)
                        {
                            goto END_GOOGLECALENDARSYNC;
                        }

                        do
                        {
                            foreach (EventEntry eventEntry in resultFeed.Entries)
                            {
                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync syncing ", string.Format("Download events: {0}", nCount));

                                if (bSuspend)
                                {
                                    break;
                                }

                                strErrorMsg = "";
                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                // Server events are matched to the mapping by self URI, as for
                                // contacts.
                                CLocalPimItem item = lstLocalPimItem.Find(item1 => (item1.m_strSelfUri.Equals(eventEntry.SelfUri.Content.ToString())));

                                if (item == null ||  String.IsNullOrEmpty(item.m_strPoomItemID))
                                {
                                    // Cancelled status stands in for deletion here; a cancelled
                                    // event with no local counterpart only advances the time.
                                    if (!eventEntry.Status.Value.Equals(EVENTSTATUS_CANCELED))
                                    {                                  
                                        // Events that this run re-created on the server are
                                        // skipped instead of being imported back.
                                        if (lstDeletedEventSelfUri.Contains(eventEntry.SelfUri.Content))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Continue, because it is already recreated item: ", eventEntry.SelfUri.Content);
                                            theLastItemUTCDateTime = eventEntry.Updated.ToUniversalTime();
                                            continue;
                                        }

                                        // Unlike contacts, calendar events have no group filter:
                                        // every unmapped, non-cancelled event is added locally.
                                        item = new CLocalPimItem();
                                        Microsoft.WindowsMobile.PocketOutlook.Appointment newPoomAppointment = new Microsoft.WindowsMobile.PocketOutlook.Appointment();
                                        PimSync.PimConverter.GEventEntryToAppointment(eventEntry, ref newPoomAppointment, ref strErrorMsg, ref nRtn);

                                        strErrorMsg = "";
                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        // Conversion errors were cleared just above, so only a
                                        // failed add skips the event.
                                        string newPoomId = poomsync.AddAppointment(newPoomAppointment, ref strErrorMsg, ref nRtn);

                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.AddAppointment()", strErrorMsg);
                                            continue;
                                        }

                                        item.m_strPoomItemID = newPoomId;
                                        item.m_strSelfUri = eventEntry.SelfUri.Content;
                                        item.m_strEditUri = eventEntry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                        item.m_nAction = CREATED;

                                        lstUpdateLocalPimItem.Add(item);

                                        // A return code of 3 stops processing the rest of this
                                        // chunk.
                                        if (3 == nRtn)
                                        {
                                            break;
                                        }

                                        theLastItemUTCDateTime = eventEntry.Updated.ToUniversalTime();
                                        nCount++;
                                        if (nCount > 0)
                                        {
                                            CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                        }
                                        continue;
                                    }
                                    else
                                    {
                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Deleted event from google, and local could not find match", "");
                                        theLastItemUTCDateTime = eventEntry.Updated.ToUniversalTime();
                                        continue;
                                    }
                                }

                                Microsoft.WindowsMobile.PocketOutlook.Appointment appointment1 = null;

                                try
                                {
                                    appointment1 = new Microsoft.WindowsMobile.PocketOutlook.Appointment(new Microsoft.WindowsMobile.PocketOutlook.ItemId(Convert.ToInt32(item.m_strPoomItemID)));
                                }
                                catch (Exception)
                                {
                                    appointment1 = new Microsoft.WindowsMobile.PocketOutlook.Appointment();
                                    if (item.m_nAction != DELETED)
                                    {
                                        item.m_nAction = DELETED;
                                    }
                                }

                                DateTime TempOriginalTime = new DateTime(1981, 8, 13, 14, 57, 0, DateTimeKind.Utc);
                                try
                                {
                                    string[] formats = new string[]{    @"o"
                                                                   ,   @"yyyy-MM-ddTHH:mm:ss.fff"
                                    };
                                    // Same parse as for contacts: either pattern is accepted, and
                                    // a failure falls back to the sentinel so the server change
                                    // counts as newer.
                                    TempOriginalTime = DateTime.ParseExact(item.m_strEditUri, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);                                
                                }
                                catch
                                {
                                    TempOriginalTime = new DateTime(1981, 8, 13, 14, 57, 0, DateTimeKind.Utc);
                                }
                                
                                // Server changes not newer than the stored edit time, including
                                // echoes of this program's own writes, are skipped.
                                if (eventEntry.Updated.ToUniversalTime().CompareTo(TempOriginalTime) <= 0)
                                {
                                    theLastItemUTCDateTime = eventEntry.Updated.ToUniversalTime();
                                    continue;
                                }


                                // The stored edit time moves to the new server time before the
                                // action-specific handling.
                                item.m_strEditUri = eventEntry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");

                                switch (item.m_nAction)
                                {
                                    case UNCHANGED:
                                        //Server changed, Local remain the same
                                        //Update to local
                                        strErrorMsg = "";
                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        // Server cancelled, local unchanged: the local appointment
                                        // is deleted and DELETED recorded on success.
                                        if (eventEntry.Status.Value.Equals(EVENTSTATUS_CANCELED))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Deleted event from google, try to delete local", "");
                                            poomsync.DeleteAppointment(appointment1, ref strErrorMsg, ref nRtn);

                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.DeleteAppointment()", strErrorMsg);
                                            }

                                            if (strErrorMsg.Length == 0)
                                            {
                                                item.m_nAction = DELETED;
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise the server data overwrites the local
                                            // appointment; conversion errors are cleared before
                                            // the save.
                                            PimSync.PimConverter.GEventEntryToAppointment(eventEntry, ref appointment1, ref strErrorMsg, ref nRtn);
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            poomsync.UpdateAppointment(appointment1, ref strErrorMsg, ref nRtn);

                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.UpdateAppointment()", strErrorMsg);
                                            }

                                            // Unlike the contact pass, CHANGED is set here only
                                            // when the save succeeded.
                                            if (strErrorMsg.Length == 0)
                                            {
                                                item.m_nAction = CHANGED;
                                            }
                                        }
                                        
                                        if (strErrorMsg.Length == 0)
                                        {
                                            lstUpdateLocalPimItem.Add(item);
                                        }

                                        break;

                                    case CHANGED:
                                        // Both sides changed; under the local master the local
                                        // data wins, otherwise the server data is applied.
                                        if (syncPartnership.m_strSyncConflictMaster.Equals(LOCAL_IS_MASTER))
                                        {
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                            // The server cancelled an event that was changed
                                            // locally, so under the local master it is inserted
                                            // again as a new event.
                                            if (eventEntry.Status.Value.Equals(EVENTSTATUS_CANCELED))
                                            {
                                                EventEntry newEntry = new EventEntry();
                                                PimSync.PimConverter.AppointmentToGEventEntry(appointment1, ref newEntry, ref strErrorMsg, ref nRtn);

                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleCalendarSync.InsertCalendarEvent ", string.Format("events title: {0}, events ID: {1}", appointment1.Subject, appointment1.ItemId.ToString()));

                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                bool bInsertSuccess = false;
                                                // The new event's self URI and Updated time are
                                                // stored on success, and its self URI is remembered
                                                // so the feed does not import it back.
                                                EventEntry Entry = googleCalendarSync.InsertCalendarEvent(entry.SelfUri.Content, newEntry, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.InsertCalendarEvent()", strErrorMsg);
                                                }
                                                else
                                                {
                                                    bInsertSuccess = true;
                                                }
                                                if (bInsertSuccess)
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Local replace server, local recreate item to server while it is deleted item in server: ", Entry.SelfUri.Content);
                                                    lstDeletedEventSelfUri.Add(Entry.SelfUri.Content);
                                                    item.m_strSelfUri = Entry.SelfUri.Content;
                                                    item.m_strEditUri = Entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                                }
                                            }
                                            else
                                            {
                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                EventEntry newEntry = new EventEntry();
                                                // newEntry refers to the feed entry itself, so the
                                                // local data is written into that server event and
                                                // the update targets it.
                                                newEntry = eventEntry;
                                                PimSync.PimConverter.AppointmentToGEventEntry(appointment1, ref newEntry, ref strErrorMsg, ref nRtn);
                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleCalendarSync.UpdateCalendarEvent ", string.Format("events title: {0}, events ID: {1}", appointment1.Subject, appointment1.ItemId.ToString()));

                                                // On success the stored edit time becomes the
                                                // server's time after this update, so the next run's
                                                // freshness check skips this echo.
                                                AtomEntry atomEntry = googleCalendarSync.UpdateCalendarEvent(newEntry, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.UpdateCalendarEvent()", strErrorMsg);
                                                }
                                                else
                                                {
                                                    //modify the Update time for discarding unneeded sync
                                                    item.m_strEditUri = atomEntry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                                }                                                
                                            }

                                            // On success the pair is marked UNCHANGED and queued.
                                            if (strErrorMsg.Length == 0)
                                            {
                                                item.m_nAction = UNCHANGED;
                                                lstUpdateLocalPimItem.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            // Server master with both sides changed: handled
                                            // exactly as in the UNCHANGED case.
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            if (eventEntry.Status.Value.Equals(EVENTSTATUS_CANCELED))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Deleted event from google, try to delete local", "");
                                                poomsync.DeleteAppointment(appointment1, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.DeleteAppointment()", strErrorMsg);
                                                }

                                                if (strErrorMsg.Length == 0)
                                                {
                                                    item.m_nAction = DELETED;
                                                }
                                            }
                                            else
                                            {
                                                PimSync.PimConverter.GEventEntryToAppointment(eventEntry, ref appointment1, ref strErrorMsg, ref nRtn);
                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                poomsync.UpdateAppointment(appointment1, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.UpdateAppointment()", strErrorMsg);
                                                }

                                                if (strErrorMsg.Length == 0)
                                                {
                                                    item.m_nAction = CHANGED;
                                                }
                                            }

                                            if (strErrorMsg.Length == 0)
                                            {
                                                lstUpdateLocalPimItem.Add(item);
                                            }
                                        }

                                        break;

                                    case DELETED:
                                        // Deleted locally and cancelled on the server: the pair is
                                        // marked UNCHANGED.
                                        if (eventEntry.Status.Value.Equals(EVENTSTATUS_CANCELED))
                                        {
                                            item.m_nAction = UNCHANGED;
                                            lstUpdateLocalPimItem.Add(item);
                                        }
                                        else if (syncPartnership.m_strSyncConflictMaster.Equals(LOCAL_IS_MASTER))
                                        {
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleCalendarSync.DeleteCalendarEvent ", string.Format("events ID: {0}", item.m_strPoomItemID));
                                            // Local master: the server event is deleted with its
                                            // edit URI and ETag; the pair is marked UNCHANGED only
                                            // on success.
                                            googleCalendarSync.DeleteCalendarEvent(eventEntry.EditUri.Content, eventEntry.Etag, ref strErrorMsg, ref nRtn);
                                            
                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.DeleteCalendarEvent()", strErrorMsg);
                                            }

                                            if (strErrorMsg.Length == 0)
                                            {
                                                item.m_nAction = UNCHANGED;
                                                lstUpdateLocalPimItem.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            PimSync.PimConverter.GEventEntryToAppointment(eventEntry, ref appointment1, ref strErrorMsg, ref nRtn);
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            string newPoomId = poomsync.AddAppointment(appointment1, ref strErrorMsg, ref nRtn);

                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.AddAppointment()", strErrorMsg);
                                                // A failed add skips the event without the removal,
                                                // time and count updates of the tail.
                                                continue;
                                            }

                                            CLocalPimItem newPoomItem = new CLocalPimItem(newPoomId, eventEntry.SelfUri.Content, eventEntry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff"), RECOVERY);
                                            lstUpdateLocalPimItem.Add(newPoomItem);
                                        }
                                        
                                        break;

                                    default:
                                        break;
                                }
                                
                                // Common tail: the handled item leaves the list, so the upload
                                // pass does not see it.
                                lstLocalPimItem.Remove(item);

                                // A return code of 3 stops processing the rest of this chunk.
                                if (3 == nRtn)
                                {
                                    break;
                                }

                                // Advances the marker to this event's time, ending on the newest
                                // handled event.
                                theLastItemUTCDateTime = eventEntry.Updated.ToUniversalTime();
                                nCount++;
                                if (nCount > 0)
                                {
                                    CustomProgress(bIsFirstGet, resultFeed.Entries.Count, udpSocket, syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                                }                                
                            }

                            if (bSuspend)
                            {
                                break;
                            }

                            // Same chunk handling as the first-sync branch: fetch, then
                            // checkpoint, ending the pass on any failure.
                            if (resultFeed.NextChunk != null)
                            {
                                strErrorMsg = "";
                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                resultFeed = googleCalendarSync.GetCalendarEvents(resultFeed, queryEvents, ref strErrorMsg, ref nRtn);

                                if (!String.IsNullOrEmpty(strErrorMsg))
                                {
                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.GetCalendarEvents()", strErrorMsg);
                                }

                                if (strErrorMsg.Length != 0 || (nRtn = UpdateItemsProfileToLocal(args[0], CALENDAR_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem)) != OMAErrorCode.SYNCML_DM_SUCCESS)
                                {
                                    goto END_GOOGLECALENDARSYNC;
                                }
                                bIsFirstGet = false;
                            }
                            else
                            {
                                resultFeed = null;
                            }
                        }
                        while (resultFeed != null && resultFeed.Entries.Count > 0);

                        // Remaining items marked UNCHANGED are dropped; the others had no feed
                        // entry handled for them and are pushed below by action.
                        lstLocalPimItem.RemoveAll(item => item.m_nAction == UNCHANGED);
                        //that mean some update item conflict with data from google
                        foreach (CLocalPimItem itemLocal in lstLocalPimItem)
                        {
                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync syncing ", string.Format("Upload events: {0}", nCount));

                            if (bSuspend)
                            {
                                break;
                            }

                            strErrorMsg = "";
                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                            Microsoft.WindowsMobile.PocketOutlook.Appointment newAppointment = null;
                            try
                            {
                                newAppointment = new Microsoft.WindowsMobile.PocketOutlook.Appointment(new Microsoft.WindowsMobile.PocketOutlook.ItemId(Convert.ToInt32(itemLocal.m_strPoomItemID)));
                            }
                            catch (Exception)
                            {
                                newAppointment = new Microsoft.WindowsMobile.PocketOutlook.Appointment();
                                if (itemLocal.m_nAction != DELETED)
                                {
                                    itemLocal.m_nAction = DELETED;
                                }
                            }

                            // Any action code outside the three cases, such as RECOVERY, runs no
                            // server call and is rewritten as UNCHANGED.
                            switch (itemLocal.m_nAction)
                            {
                                case CHANGED://Server changed, Local changed
                                    // The current server event is fetched by its stored self URI;
                                    // code 14, logged as not found on the server, starts the
                                    // recovery below.
                                    EventEntry eventEntry = googleCalendarSync.GetCalendarEvent(itemLocal.m_strSelfUri, ref strErrorMsg, ref nRtn);

                                    if (!String.IsNullOrEmpty(strErrorMsg))
                                    {
                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.GetCalendarEvent()", strErrorMsg);

                                        if (14 == nRtn)
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "UpdateCalendarEvent but File NOT Found in server", "Start procedure");
                                            // Local master: the local appointment is inserted as a
                                            // new event.
                                            if (syncPartnership.m_strSyncConflictMaster.Equals(LOCAL_IS_MASTER))
                                            {
                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;

                                                EventEntry entry1 = new EventEntry();
                                                PimSync.PimConverter.AppointmentToGEventEntry(newAppointment, ref entry1, ref strErrorMsg, ref nRtn);

                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleCalendarSync.InsertCalendarEvent ", string.Format("events title: {0}, events ID: {1}", newAppointment.Subject, newAppointment.ItemId.ToString()));

                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                // On success the item is pointed at the new event.
                                                EventEntry Entry = googleCalendarSync.InsertCalendarEvent(entry.SelfUri.Content, entry1, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.InsertCalendarEvent()", strErrorMsg);
                                                }

                                                if (strErrorMsg.Length == 0)
                                                {
                                                    itemLocal.m_strSelfUri = Entry.SelfUri.Content;
                                                    itemLocal.m_strEditUri = Entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                                }
                                            }
                                            else
                                            {
                                                // Server master: a local appointment whose server
                                                // event is gone is deleted locally.
                                                strErrorMsg = "";
                                                nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "Deleted event from google, try to delete local", "");
                                                poomsync.DeleteAppointment(newAppointment, ref strErrorMsg, ref nRtn);

                                                if (!String.IsNullOrEmpty(strErrorMsg))
                                                {
                                                    log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "poomsync.DeleteAppointment()", strErrorMsg);
                                                }

                                                if (strErrorMsg.Length == 0)
                                                {
                                                    itemLocal.m_nAction = DELETED;
                                                    lstUpdateLocalPimItem.Add(itemLocal);
                                                    // A successful local delete records DELETED and
                                                    // skips the tail.
                                                    continue;
                                                }                                                
                                            }
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "UpdateCalendarEvent but File NOT Found in server", "Finish procedure");
                                        }
                                    }
                                    else
                                    {
                                        // The server event exists: the local data is written into
                                        // it and sent as an update.
                                        PimSync.PimConverter.AppointmentToGEventEntry(newAppointment, ref eventEntry, ref strErrorMsg, ref nRtn);

                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleCalendarSync.UpdateCalendarEvent ", string.Format("events title: {0}, events ID: {1}", newAppointment.Subject, newAppointment.ItemId.ToString()));

                                        strErrorMsg = "";
                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        AtomEntry atomEntry = googleCalendarSync.UpdateCalendarEvent(eventEntry, ref strErrorMsg, ref nRtn);

                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.UpdateCalendarEvent()", strErrorMsg);
                                        }
                                        else
                                        {
                                            // Storing the server time after this update makes the
                                            // next run skip this echo.
                                            itemLocal.m_strEditUri = atomEntry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                        }
                                    }

                                    break;
                                case DELETED://Server changed, Local deleted
                                    {
                                        // The server event is fetched first to get its edit URI
                                        // and ETag for the delete.
                                        EventEntry entry1 = googleCalendarSync.GetCalendarEvent(itemLocal.m_strSelfUri, ref strErrorMsg, ref nRtn);

                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.GetCalendarEvent()", strErrorMsg);
                                        }

                                        if (strErrorMsg.Length == 0)
                                        {
                                            //delete it
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleCalendarSync.DeleteCalendarEvent ", string.Format("events ID: {0}", itemLocal.m_strPoomItemID));
                                            googleCalendarSync.DeleteCalendarEvent(entry1.EditUri.Content, entry1.Etag, ref strErrorMsg, ref nRtn);

                                            if (!String.IsNullOrEmpty(strErrorMsg))
                                            {
                                                log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.DeleteCalendarEvent()", strErrorMsg);
                                            }
                                        }

                                        // Code 14, from the lookup or the delete, means the event
                                        // is already gone, so the error is cleared and the pair is
                                        // recorded as UNCHANGED.
                                        if (14 == nRtn)
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "DeleteCalendarEvent but File NOT Found in server", "Start procedure");
                                            strErrorMsg = "";
                                            nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "DeleteCalendarEvent but File NOT Found in server", "Finish procedure");
                                        }

                                        break;
                                    }

                                case CREATED:
                                    {
                                        //Server create no, Local create new
                                        //Create into sever
                                        EventEntry newEntry = new EventEntry();
                                        // A locally created appointment is converted and inserted
                                        // into the default calendar.
                                        PimSync.PimConverter.AppointmentToGEventEntry(newAppointment, ref newEntry, ref strErrorMsg, ref nRtn);

                                        log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googleCalendarSync.InsertCalendarEvent ", string.Format("events title: {0}, events ID: {1}", newAppointment.Subject, newAppointment.ItemId.ToString()));

                                        strErrorMsg = "";
                                        nRtn = OMAErrorCode.SYNCML_DM_SUCCESS;
                                        EventEntry Entry = googleCalendarSync.InsertCalendarEvent(entry.SelfUri.Content, newEntry, ref strErrorMsg, ref nRtn);

                                        if (!String.IsNullOrEmpty(strErrorMsg))
                                        {
                                            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.ERROR, "googleCalendarSync.InsertCalendarEvent()", strErrorMsg);
                                        }

                                        // On success the item points at the new event.
                                        if (strErrorMsg.Length == 0)
                                        {
                                            itemLocal.m_strSelfUri = Entry.SelfUri.Content;
                                            itemLocal.m_strEditUri = Entry.Updated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff");
                                        }

                                        break;
                                    }
                            }

                            // Every successful upload leaves the pair marked UNCHANGED in the
                            // batch.
                            if (strErrorMsg.Length == 0)
                            {
                                itemLocal.m_nAction = UNCHANGED;
                                lstUpdateLocalPimItem.Add(itemLocal);
                            }

                            nCount++;
                            if (nCount > 0)
                            {
                                udpSocket.Send(syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                            }

                            // Checkpoint at every multiple of 25 of the running count; a failure
                            // stops the uploads.
                            if (nCount != 0 && nCount % period_for_gc == 0)
                            {
                                if ((nRtn = UpdateItemsProfileToLocal(args[0], CALENDAR_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem)) != OMAErrorCode.SYNCML_DM_SUCCESS)
                                {
                                    break;
                                }
                            }

                            // A return code of 3 from the last operation stops the uploads.
                            if (3 == nRtn)
                            {
                                break;
                            }
                        }
                    }
                }
                // Common exit of the calendar pass: remaining records and the newest time are
                // flushed, then the final count and FINISH with the current nRtn are sent.
                END_GOOGLECALENDARSYNC:
                UpdateItemsProfileToLocal(args[0], CALENDAR_TYPE, ref syncPartnership, ref OriginalTime, ref theLastItemUTCDateTime, nRtn, ref lstUpdateLocalPimItem);
                if (nCount > 0)
                {
                    udpSocket.Send(syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_SYNC, nCount, ref bSuspend);
                }
                // FINISH carries nRtn, so a jump here after a failure reports that failure's code.
                udpSocket.Send(syncPartnership.m_strAccountName, CALENDAR_TYPE, (int)ENUM_SYNC_STATUS.ENUM_SYNC_STATUS_FINISH, nRtn, ref bSuspend);
            }


            // Every path of the run ends here, including the memory and login exits.
            CUSTOM_END:
            log4Alririo.Logger.WriteLog(log4Alririo.LogLevel.TRACE, "googlepimsync finish", "");
            // The logger is shut down last, after the final log line.
            log4Alririo.Logger.unInit();
        }       
    }
}
