using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DevExpress.XtraScheduler;

using AlririoPIM.CalendarAccess;

using Microsoft.Synchronization;

using TelriRen;

namespace SyncEngine
{
    /// <summary>
    /// AlririoPIMCalendarProvider is a data provider for Calendar in Alririo PIM Engine(XtraScheduler).
    /// It implements all the abstract methods in the base class CalendarProvider.
    /// </summary>
    public class AlririoPIMCalendarProvider : CalendarProvider
    {
        AlririoPIMCalendarAccess calAccess;
        bool dicAutoUpdateFailed;

        protected override void GenerateRequiredLocalItems(List<string> itemUri)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="providerUri">Name of the provider</param>
        public AlririoPIMCalendarProvider(string providerUri)
            : base(providerUri)
        {
            //  calAccess is an AlririoPIM's component for processing calendar item.

            // Sync with the default PIM database
            calAccess = new AlririoPIMCalendarAccess();
        }

        protected override void InitMetadataStore()
        {
            string metaDataFolder = GenericSyncProvider.MetadataDir + @"\" + providerUri;
            Directory.CreateDirectory(metaDataFolder);
            KnowledgeFilePath = Path.Combine(metaDataFolder, "Knowledge.msf");
            MetadataFilePath = Path.Combine(metaDataFolder, "Metadata.msf");
            ReplicaIdFilePath = Path.Combine(metaDataFolder, "ReplicaId.msf");
            TickCountFilePath = Path.Combine(metaDataFolder, "TickCount.msf");
        }

        List<string> modifiedItems = new List<string>();

        public bool OnlyDefaultFolder = true;       //Default: only sync appointments in default folder

        /// <summary>
        /// Update localItems, localLastModificationTimesUtc, localKeyFieldItems.
        /// </summary>
        protected override void UpdateLocalItems()
        {
            // The cached dictionaries are reused while they hold items and no earlier save failed
            // to refresh them; an empty cache or a failed refresh forces a full reload from the
            // scheduler.
            if (!dicAutoUpdateFailed && localItems.Count > 0)
            {
                return;
            }
            // The flag is cleared before reloading, so a later save failure has to set it again to
            // force another rebuild.
            dicAutoUpdateFailed = false;

            localItems.Clear();
            localLastModificationTimesUtc.Clear();
            localKeyFieldItems.Clear();
            modifiedItems.Clear();


            // We should not modify appointments while enumerating them,
            // so duplicated appointments are collected here and deleted after the loop.
            List<Appointment> apts = calAccess.GetAppointmentsWithLabelId(0);

            List<string> needRemovedUids = new List<string>();

            foreach (Appointment apt in apts)
            {
                string uid = calAccess.AppointmentUID(apt);
                DateTime lastModifiedTimeUTC = calAccess.AppointmentLastModifiedTimeUTC(apt);

                // Appointments with no last-modified time are left out entirely, so they never
                // reach the sync metadata and cannot be compared against later.
                if (lastModifiedTimeUTC == DateTime.MinValue)
                {
                    continue;
                }

                CalendarRecord ac = new CalendarRecord();

                // A failed conversion is only reported; the loop goes on and still indexes the
                // partly filled calendar under its key field.
                if (!XtraSchedulerConverter.XtraScheduler2CalendarRecord(apt, uid, lastModifiedTimeUTC, ref ac))
                {
                    SendErrorReport(this, (int)ErrorCode.UnSucceededXtraScheduler2CalendarRecordConversion, new Exception("Cannot convert the XtraScheduler appointment to an CalendarRecord!"));
                }

                string keyField = ac.KeyField();

                // Several appointments may share one key field, so each key maps to a list of UIDs
                // rather than a single UID.
                if (localKeyFieldItems.ContainsKey(keyField))
                {
                    // Merge Mode
                    if (EnableAutoRemoveDuplicated)
                    {
                        bool foundDuplicate = false;
                        foreach (string storedUid in localKeyFieldItems[keyField])
                        {
                            CalendarRecord storedAc = null;
                            // Not found, it should be an internal error!
                            if (localItems.TryGetValue(storedUid, out storedAc))
                            {
                                // A matching key field alone is not enough to call it a duplicate;
                                // the full contents must also be equal before the appointment is
                                // removed.
                                if (ac.Equals(storedAc))
                                {
                                    // The duplicate is written to the backup folder before
                                    // deletion, so removing it never loses data that existed only
                                    // locally.
                                    ac.Backup(GenericSyncProvider.MetadataDir + @"\" + @"Backup");
                                    // remove the duplicated appointment
                                    needRemovedUids.Add(uid);
                                    // Set the found bit
                                    foundDuplicate = true;
                                    break;
                                }
                            }
                        }
                        // A duplicate gets no entry in any dictionary, so the sync never sees it
                        // and the later delete does not leave a dangling entry.
                        if (foundDuplicate)
                        {
                            // The apt is duplicate, skip to next!
                            continue;
                        }
                    }
                    // Not Merge Mode & multiple items with the same KeyField..., we need to add it.
                    // Or, duplicate and multiple items with the same KeyField..., we need to add it.
                    localKeyFieldItems[keyField].Add(uid);
                }
                else
                {
                    // Not Merge Mode... we need to add it.
                    // Or, Merge Mode for the first item, we need to add it.
                    //Add the item if we can not find duplicate item
                    localKeyFieldItems.Add(keyField, new List<string>(new string[] { uid }));
                }


                // Unique, AddItem
                localItems.Add(uid, ac);
                localLastModificationTimesUtc.Add(uid, lastModifiedTimeUTC);
                //Send Progress Message
                SendUpdateLocalProgressReport(this, localItems.Count, apts.Count);

            }

            // Deletion waits until enumeration of the appointment list is over; each UID is looked
            // up again and skipped if it is already gone.
            foreach (string uid in needRemovedUids)
            {
                Appointment apt = calAccess.AppointmentGet(uid);
                if (apt != null)
                {
                    calAccess.AppointmentDelete(apt);
                }
            }
        }

        /// <summary>
        /// Gets CalendarRecord instance with the specified itemUri parameter.
        /// </summary>
        /// <param name="itemUri">the specified itemUri</param>
        /// <param name="errorCode">errorCode, usually should be 0, nonzero represents error</param>
        /// <returns>CalendarRecord instance</returns>
        protected override CalendarRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;

            Appointment apt = calAccess.AppointmentGet(itemUri);
            if (apt == null)
            {
                return null;
            }
            // If the appointment changed after the cache was built, returning null stops stale
            // cached data from being sent as the current version.
            if (calAccess.AppointmentLastModifiedTimeUTC(apt) != localLastModificationTimesUtc[itemUri])
            {
                return null;
            }

            return localItems[itemUri];
        }

        /// <summary>
        /// Save an CalendarRecord item to our Local Database.
        /// </summary>
        /// <param name="savingItem">the metadata of savingItem</param>
        /// <param name="ac">savingItem</param>
        /// <param name="newLastWriteTimeUtc">the LastModificationTime of the savingitem</param>
        /// <param name="errorCode">errorCode, usually should be 0, nonzero represents error</param>
        /// <remarks>
        /// Support modes:
        /// Replace/Skip
        /// Keep/Replace/Merge
        /// </remarks>
        /// <returns></returns>
        protected override bool SaveLocalItem(ItemMetadata savingItem, CalendarRecord ac, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            // Filled in only when the UID changes during an update, so that the new UID's metadata
            // entry can be rewritten.
            ItemMetadata oldSavingItem = default(ItemMetadata);

            errorCode = 0;

            newLastWriteTimeUtc = DateTime.MinValue;

            //We skip the appointment containing the invalid RecurrenceException
            if (ac.IsRecurrenceExceptionInvalid)
            {
                errorCode = (int)ErrorCode.UnSucceededCalendarRecord2XtraSchedulerConversion;
                return false;
            }

            CalendarRecord ac2 = null;    //ac2: the saved appointment converted back, used to update the dictionaries
            Appointment apt = null;

            bool isNewProcess = true;       //是否為新增工作
            bool isMetaDataDirty = true;    //Whether the item has changed


            ///Add a new appointment
            string uri = savingItem.Uri;

            // A URI already in the cache means update mode; otherwise the item is created as a new
            // appointment.
            if (localItems.ContainsKey(uri))
            {
                //First, we check if the uri exists or not,
                //If exists, the isNewProcess bit = false; 如果Uri沒有被改動 那就是修改Appointment
                if (!ac.OnlyCalName)
                {

                    apt = calAccess.AppointmentGet(uri);
                    if (apt == null)
                    {
                        return false;
                    }
                    //If exists, we then check if the LastModificationTime is the 
                    //same as the record in the dictionary or not.
                    //This checking is within the checking of uri.
                    if (calAccess.AppointmentLastModifiedTimeUTC(apt) != localLastModificationTimesUtc[uri])
                    {
                        return false;
                    }


                    //This is to deal with the data residing originally in PIM,Hasn't been sync with outlook 這個原本就存在PIM的工作,並沒有跟Outlook相關聯
                    //The appoinmtents sending to outlook need the Data which is original in PIM 讓這個要傳回Outlook的Appointment擁有原本不在PIM內的資料
                    if (localItems[uri] == null)
                    {
                        ac2 = new CalendarRecord();//暫存用
                        if (!XtraSchedulerConverter.XtraScheduler2CalendarRecord(apt, uri, localLastModificationTimesUtc[uri], ref ac2))
                        {
                            SendErrorReport(this, (int)ErrorCode.UnSucceededXtraScheduler2CalendarRecordConversion, new Exception("Cannot convert the XtraScheduler appointment to an CalendarRecord!"));
                        }
                        localItems[uri] = ac2;
                    }

                }
                //Process the update/replace data in the local database, 
                // we reuse this variable to represent we are processing update
                isNewProcess = false;
            }

            string newUid = string.Empty;

            //We check the isNewProcess bit here
            if (isNewProcess)
            {
                if (!ac.OnlyCalName)
                {
                    //After we set the isNewProcess bit to the true, we then add this new appointment to PIM through these functions below.
                    apt = calAccess.AppointmentNew(ac.IsRecurring);

                    try
                    {
                        if (!XtraSchedulerConverter.CalendarRecord2XtraScheduler(ac, ref apt))
                        {
                            throw new Exception("Cannot convert the CalendarRecord to XtraScheduler appointment!");
                        }
                    }
                    catch (Exception e)
                    {

                        Log.WriteLog("AlririoPIMCalendarProvider",
                            TelriRen.Level.Error,
                            MethodBase.GetCurrentMethod().Name
                                + ", Fail in CalendarRecord2XtraScheduler, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                        errorCode = (int)ErrorCode.UnSucceededCalendarRecord2XtraSchedulerConversion;
                        return false;
                    }

                    // Exceptions are applied before the first save and again after it, because the
                    // saved appointment is fetched again under its new UID.
                    if (ac.IsRecurring && ac.RecurrenceExceptions.Count > 0)
                    {
                        try
                        {
                            if (!XtraSchedulerConverter.CalendarRecordExcep2XtraScheduler(ref ac, ref apt))
                            {
                                throw new Exception("Fail in CalendarRecordExcep2XtraScheduler.");
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLog("AlririoPIMCalendarProvider",
                                TelriRen.Level.Error,
                                MethodBase.GetCurrentMethod().Name
                                    + ", Fail in CalendarRecordExcep2XtraScheduler, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                            errorCode = (int)ErrorCode.UnSucceededCalendarRecord2XtraSchedulerConversion;
                            return false;
                        }
                    }

                    //here we convert the appointment back to update the dictionaries
                    try
                    {
                        ac2 = new CalendarRecord();
                        // The copy read back feeds the cache; if it fails, the save goes on and
                        // the flag forces a full reload next time.
                        if (!XtraSchedulerConverter.XtraScheduler2CalendarRecord(apt, string.Empty, DateTime.MinValue, ref ac2))
                        {
                            throw new Exception("Fail in XtraScheduler2CalendarRecord.");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteLog("AlririoPIMCalendarProvider",
                            TelriRen.Level.Error,
                            MethodBase.GetCurrentMethod().Name
                                + ", Fail in XtraScheduler2CalendarRecord for updating the dictionaries, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                        dicAutoUpdateFailed = true;
                    }


                    calAccess.AppointmentSave(apt);
                    newUid = calAccess.AppointmentUID(apt);
                    // The scheduler assigns the UID on save, so the sync metadata is pointed at
                    // that UID instead of the incoming one.
                    savingItem.Uri = newUid;

                    if (ac.IsRecurring && ac.RecurrenceExceptions.Count > 0)
                    {
                        apt = calAccess.AppointmentGet(newUid);

                        try
                        {
                            if (!XtraSchedulerConverter.CalendarRecordExcep2XtraScheduler(ref ac, ref apt))
                            {
                                throw new Exception("Fail in CalendarRecordExcep2XtraScheduler.");
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLog("AlririoPIMCalendarProvider",
                                TelriRen.Level.Error,
                                MethodBase.GetCurrentMethod().Name
                                    + ", Fail in CalendarRecordExcep2XtraScheduler, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                            errorCode = (int)ErrorCode.UnSucceededCalendarRecord2XtraSchedulerConversion;
                            return false;
                        }
                        calAccess.AppointmentSave(apt);
                    }


                    if (ac.ForceSyncBack)
                    {
                        // A version built from the current tick count marks the item as changed
                        // here, so it is sent back to the other replicas.
                        savingItem.ChangeVersion = new SyncVersion(0, tickCount);
                        metadataStore.SetItemInfo(savingItem);
                    }

                }//if (!ac.OnlyCalName)

            }
            //If Update mode
            else
            {
                try
                {
                    // If the dirty check throws, the item is treated as changed, so a comparison
                    // failure leads to a rewrite rather than a lost update.
                    isMetaDataDirty = XtraSchedulerConverter.IsDirty(localItems[uri], ac);
                }
                catch (Exception e)
                {
                    Log.WriteLog("AlririoPIMCalendarProvider",
                        TelriRen.Level.Error,
                        MethodBase.GetCurrentMethod().Name
                            + ", Fail in IsDirty, Exception: " + e.Message + "\r\nStackTrace: " + e.StackTrace);
                    isMetaDataDirty = true;
                }

                if (isMetaDataDirty)
                {
                    if (!ac.OnlyCalName)
                    {
                        bool useNewUid = false;
                        bool useReCreate = false;

                        newUid = calAccess.AppointmentUID(apt);
                        // The stored UID can differ from the metadata URI; in that case the old
                        // entry must be replaced under the current UID.
                        useNewUid = newUid != savingItem.Uri;


                        //If it changes from recurring to non-recurring or 
                        //it changes from non-recurring to recurring, we have to delete and then create a new one.
                        // The old appointment is kept until the new one has been converted, and is
                        // deleted just before the new one is saved.
                        Appointment oldApt = null;
                        if (apt.IsRecurring != ac.IsRecurring)
                        {
                            oldApt = apt;
                            apt = calAccess.AppointmentNew(ac.IsRecurring);
                            useReCreate = true;
                        }


                        try
                        {
                            if (!XtraSchedulerConverter.CalendarRecord2XtraScheduler(ac, ref apt))
                            {
                                throw new Exception("Cannot convert the CalendarRecord to XtraScheduler appointment!");
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLog("AlririoPIMCalendarProvider",
                                TelriRen.Level.Error,
                                MethodBase.GetCurrentMethod().Name
                                    + ", Fail in CalendarRecord2XtraScheduler, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                            errorCode = (int)ErrorCode.UnSucceededCalendarRecord2XtraSchedulerConversion;
                            return false;
                        }

                        if (ac.IsRecurring && ac.RecurrenceExceptions.Count > 0)
                        {
                            try
                            {
                                if (!XtraSchedulerConverter.CalendarRecordExcep2XtraScheduler(ref ac, ref apt))
                                {
                                    throw new Exception("Fail in CalendarRecordExcep2XtraScheduler.");
                                }
                            }
                            catch (Exception e)
                            {
                                Log.WriteLog("AlririoPIMCalendarProvider",
                                    TelriRen.Level.Error,
                                    MethodBase.GetCurrentMethod().Name
                                        + ", Fail in CalendarRecordExcep2XtraScheduler, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                                errorCode = (int)ErrorCode.UnSucceededCalendarRecord2XtraSchedulerConversion;
                                return false;
                            }
                        }
                        else if (apt.HasExceptions)
                        {
                            apt.DeleteExceptions();
                        }

                        //here we convert the appointment back to update the dictionaries
                        try
                        {
                            ac2 = new CalendarRecord();
                            if (!XtraSchedulerConverter.XtraScheduler2CalendarRecord(apt, string.Empty, DateTime.MinValue, ref ac2))
                            {
                                throw new Exception("Fail in XtraScheduler2CalendarRecord.");
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLog("AlririoPIMCalendarProvider",
                                TelriRen.Level.Error,
                                MethodBase.GetCurrentMethod().Name
                                    + ", Fail in XtraScheduler2CalendarRecord for updating the dictionaries, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                            dicAutoUpdateFailed = true;
                        }

                        if (null != oldApt)
                        {
                            calAccess.AppointmentDelete(oldApt);
                        }
                        calAccess.AppointmentSave(apt);

                        //the appointment uid was changed, so we delete the original appointment 
                        if (useNewUid)
                        {
                            // A failed lookup is only reported; oldSavingItem then keeps its
                            // default value and is still filled in and stored below.
                            if (!metadataStore.TryGetItem(newUid, out oldSavingItem))
                            {
                                SendErrorReport(this,
                                    (int)ErrorCode.UnSucceededXtraScheduler2CalendarRecordConversion,
                                    new Exception("Dictionary and MetaData are mismatching! It is impossible!"));
                            }

                            //Save the original item to the metadataStore
                            DateTime newAptLastModifyAt = calAccess.AppointmentLastModifiedTimeUTC(apt);

                            // A re-created appointment has a different UID from the one read
                            // before saving, so it is read again.
                            if (useReCreate)
                            {
                                newUid = calAccess.AppointmentUID(apt);
                            }

                            if (newAptLastModifyAt == DateTime.MinValue)
                            {
                                return false;
                            }

                            oldSavingItem.ChangeVersion = new SyncVersion(0, tickCount);
                            oldSavingItem.Uri = newUid;
                            oldSavingItem.LastWriteTimeUtc = newAptLastModifyAt;

                            //仍然產生一次的操作期望是透過delete的結果保存下來
                            savingItem.IsTombstone = true;
                            savingItem.Uri = string.Empty;

                            savingItem.ChangeVersion = new SyncVersion(0, tickCount);
                            metadataStore.SetItemInfo(oldSavingItem);
                            metadataStore.SetItemInfo(savingItem);

                        }
                        else if (useReCreate)
                        {
                            newUid = calAccess.AppointmentUID(apt);
                            savingItem.Uri = newUid;
                        }
                        //if recurring and exceptions occur, we check and make it force sync backed
                        else if (ac.RecurrenceExceptions.Count > 0 || ac.ForceSyncBack)
                        {
                            savingItem.ChangeVersion = new SyncVersion(0, tickCount);
                            metadataStore.SetItemInfo(savingItem);
                        }

                    }//if (!ac.OnlyCalName)
                }//if (dirty)
                else
                {
                    if (ac.ForceSyncBack)
                    {
                        savingItem.ChangeVersion = new SyncVersion(0, tickCount);
                        metadataStore.SetItemInfo(savingItem);
                    }
                }

            }//End (update mode)


            if (isMetaDataDirty)
            {
                if (!ac.OnlyCalName)
                {
                    // The write time comes from the saved appointment; a missing time (MinValue)
                    // fails the save, because the sync could not detect later changes without it.
                    newLastWriteTimeUtc = calAccess.AppointmentLastModifiedTimeUTC(apt);

                    if (newLastWriteTimeUtc == DateTime.MinValue)
                    {
                        return false;
                    }

                    // For OnlyCalName items this adds newUid, which is still the empty string at
                    // this point.
                    modifiedItems.Add(newUid);
                }

                if (!dicAutoUpdateFailed)
                {
                    try
                    {
                        ac2.UID = newUid;
                        ac2.LastModifiedTimeUTC = newLastWriteTimeUtc;

                        // An existing entry under the new UID is overwritten; otherwise the item
                        // is added and, when auto merge is on, indexed by key field for later
                        // duplicate checks.
                        if (localItems.ContainsKey(newUid))
                        {
                            localItems[newUid] = ac2;
                            localLastModificationTimesUtc[newUid] = newLastWriteTimeUtc;
                        }
                        else
                        {
                            if (EnableAutoMerge && ac2 != null)
                            {
                                string keyField = ac2.KeyField();
                                if (localKeyFieldItems.ContainsKey(keyField))
                                {
                                    localKeyFieldItems[keyField].Add(newUid);
                                }
                                else
                                {
                                    localKeyFieldItems.Add(keyField, new List<string>(new string[] { newUid }));
                                }
                            }
                            localItems.Add(newUid, ac2);
                            localLastModificationTimesUtc.Add(newUid, newLastWriteTimeUtc);
                        }

                    }
                    catch (Exception e)
                    {
                        Log.WriteLog("AlririoPIMCalendarProvider",
                            TelriRen.Level.Error,
                            MethodBase.GetCurrentMethod().Name
                                + ", Fail in XtraScheduler2CalendarRecord when update the dictionaries, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                        dicAutoUpdateFailed = true;
                    }
                }
            }
            else
            {
                // An unchanged item keeps its cached write time, so the metadata records no new
                // local modification.
                newLastWriteTimeUtc = localLastModificationTimesUtc[uri];
                modifiedItems.Add(uri);
            }

            return true;
        }

        /// <summary>
        /// Delete the item with the specified itemUri parameter.
        /// </summary>
        /// <param name="itemUri">the specified itemUri</param>
        /// <param name="errorCode">errorCode, usually should be 0, nonzero represents error</param>
        /// <returns>if successful, return true, otherwise return false</returns>
        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;

            Appointment apt = calAccess.AppointmentGet(itemUri);
            if (apt == null)
            {
                return false;
            }
            // A delete is refused if the appointment changed locally after the cache was loaded,
            // so unsynced edits are not lost.
            if (calAccess.AppointmentLastModifiedTimeUTC(apt) != localLastModificationTimesUtc[itemUri])
            {
                return false;
            }

            bool result = calAccess.AppointmentDelete(apt);
            if (result)
            {
                localItems.Remove(itemUri);
                localLastModificationTimesUtc.Remove(itemUri);
            }

            return result;
        }

        public void SyncStart()
        {
            calAccess.SyncStart();
        }
        public void SyncEnd()
        {
            calAccess.SyncEnd();
        }
    }
}
