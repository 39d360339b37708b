using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using QUARARO;
using SyncEngine;
using AlririoPIM.CalendarAccess;
using TelriRen;
using DevExpress.XtraScheduler;

namespace RemoteSyncServer
{
    public class AlririoPIMCalendarProvider : SyncProvider<CalendarRecord>
    {
        private AlririoPIMCalendarAccess calAccess;

        /// <summary>
        /// The constructor of AlririoPIMCalendarProvider
        /// </summary>
        public AlririoPIMCalendarProvider()
        {
            calAccess = new AlririoPIMCalendarAccess();         
        }

        /// <summary>
        /// Get the change information from the last sync time.
        /// </summary>
        /// <param name="lastTime">The time of last sync operation.</param>
        /// <param name="oldTable">The keys of items in the original table</param>
        /// <returns>Change array.</returns>
        public override List<ChangeInfo> GetChange(DateTime lastTime, List<string> oldTable)
        {
            List<ChangeInfo> changeTable = new List<ChangeInfo>();
            // The same label filter (0) is used in GetDataStatus, so the key lists from both
            // methods describe the same set of appointments.
            List<Appointment> currentData = calAccess.GetAppointmentsWithLabelId(0);
            foreach (Appointment ap in currentData)
            {
                string UID = calAccess.AppointmentUID(ap);
                DateTime lastModifiedTime = calAccess.AppointmentLastModifiedTimeUTC(ap);

                // if it exist in the original Calendar data table
                if (oldTable.Remove(UID))
                {
                    // if it is modified during last syncing
                    if (lastModifiedTime > lastTime)
                    {
                        //modification, all items modified in the last sync operation.
                        changeTable.Add(new ChangeInfo(UID, ChangeKind.Modification));
                    }
                }
                else
                {
                    //add, all items added, if they do not appear in the previous items list.
                    changeTable.Add(new ChangeInfo(UID, ChangeKind.Add));
                }
            }

            // deletion, all items deleted in phone.
            foreach (string UID in oldTable)
            {
                changeTable.Add(new ChangeInfo(UID, ChangeKind.Deletion));
            }

            return changeTable;
        }

        /// <summary>
        /// Get an item from the database.
        /// </summary>
        /// <param name="Id">The key of the Calendar to be got.</param>
        /// <returns>Null if the item is not found.</returns>
        public override CalendarRecord GetItem(string Id)
        {
            // Returns null in two cases, a missing Id and a failed conversion, and each reports
            // its own error code.
            Appointment ap = calAccess.AppointmentGet(Id);
            if (null == ap)
            {
                Log.WriteLog("rssSelsaZo", Level.Error, MethodBase.GetCurrentMethod().Name + ", Cannot find the calendar event with Id: " + Id);
                SendSPError(23);
                return null;
            }

            string UID = calAccess.AppointmentUID(ap);
            DateTime lastModifiedTime = calAccess.AppointmentLastModifiedTimeUTC(ap);
            CalendarRecord tc = new CalendarRecord();
            try
            {
                // Convert XtraScheduler appointment to CalendarRecord
                if (false == XtraSchedulerConverter.XtraScheduler2CalendarRecord(ap, UID, lastModifiedTime, ref tc))
                {
                    throw new Exception("Cannot convert the XtraScheduler appointment to an CalendarRecord!");
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("rssSelsaZo", Level.Error, MethodBase.GetCurrentMethod().Name + ", Fail in XtraScheduler2CalendarRecord, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                SendSPError(8);
                return null;
            }

            return tc;
        }

        /// <summary>
        /// Create a new item in the database.
        /// </summary>
        /// <param name="tc">The calendar object to be added.</param>
        public override string CreateItem(CalendarRecord tc)
        {
            // The appointment type is fixed here from tc.IsRecurring. SaveItem depends on this,
            // because the type cannot be changed later.
            Appointment ap = calAccess.AppointmentNew(tc.IsRecurring); // Create a new one

            try
            {
                // Convert the CalendarRecord to an XtraScheduler object
                if (false == XtraSchedulerConverter.CalendarRecord2XtraScheduler(tc, ref ap))
                {
                    throw new Exception("Cannot convert the CalendarRecord to XtraScheduler appointment!");
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("rssSelsaZo", Level.Error, MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2XtraScheduler, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                SendSPError(25);
                // On any conversion failure nothing is saved, and the caller gets an empty string
                // instead of a UID.
                return string.Empty;
            }

            // Convert the CalendarRecord exception to an XtraScheduler object
            if (tc.IsRecurring && tc.RecurrenceExceptions.Count > 0)
            {
                try
                {
                    if (false == XtraSchedulerConverter.CalendarRecordExcep2XtraScheduler(ref tc, ref ap))
                    {
                        throw new Exception("Fail in CalendarRecordExcep2XtraScheduler.");
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("rssSelsaZo", Level.Error, MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecordExcep2XtraScheduler, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                    SendSPError(25);
                    return string.Empty;
                }
            }
            calAccess.AppointmentSave(ap);

            // The UID is read after saving, so the caller gets the key the store actually
            // assigned.
            return calAccess.AppointmentUID(ap);            
        }

        /// <summary>
        /// Save the data to the database.
        /// </summary>
        /// <param name="Id">The key of the item.</param>
        /// <param name="tc">The CalendarRecord object to be saved.</param>
        /// <returns>True on success.</returns>
        public override bool SaveItem(string Id, CalendarRecord tc)
        {
            // This overload drops any new Id that is produced when the recurring flag changes.
            // Callers that must track key changes need the ref overload.
            return SaveItem(ref Id, tc);
        }

        /// <summary>
        /// Save the data to the database.
        /// </summary>
        /// <param name="Id">The key of the item.</param>
        /// <param name="tc">The CalendarRecord object to be saved.</param>
        /// <returns>True on success.</returns>
        public override bool SaveItem(ref string Id, CalendarRecord tc)
        {
            Boolean isUIDChanged = false;

            Appointment ap = calAccess.AppointmentGet(Id);
            if (null == ap)
            {
                Log.WriteLog("rssSelsaZo", Level.Error, MethodBase.GetCurrentMethod().Name + ", Cannot find the calendar event with Id: " + Id);
                SendSPError(23);
                return false;
            }

            // Because there is no function to change AppointmentType, we have to delete it and create a new one if necessary
            Appointment oldAp = null;
            if (ap.IsRecurring != tc.IsRecurring)
            {
                // The old appointment is kept until the new one has been converted, and is
                // deleted just before the new one is saved.
                oldAp = ap;
                ap = calAccess.AppointmentNew(tc.IsRecurring);
                // The replacement appointment gets a new UID. The caller learns it through the ref
                // Id once the save succeeds.
                isUIDChanged = true;
            }

            try
            {
                // Convert the CalendarRecord to an XtraScheduler object
                if (false == XtraSchedulerConverter.CalendarRecord2XtraScheduler(tc, ref ap))
                {
                    throw new Exception("Cannot convert the CalendarRecord to XtraScheduler appointment!");
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("rssSelsaZo", Level.Error, MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2XtraScheduler, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                SendSPError(25);
                return false;
            }

            // Convert the CalendarRecord exception to an XtraScheduler object
            if (tc.IsRecurring && tc.RecurrenceExceptions.Count > 0)
            {
                try
                {
                    if (false == XtraSchedulerConverter.CalendarRecordExcep2XtraScheduler(ref tc, ref ap))
                    {
                        throw new Exception("Fail in CalendarRecordExcep2XtraScheduler.");
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("rssSelsaZo", Level.Error, MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecordExcep2XtraScheduler, Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                    SendSPError(25);
                    return false;
                }
            }
            else if (ap.HasExceptions) // if there is any exception in the XtraScheduler appointment but not in CalendarRecord, it should be removed
            {
                ap.DeleteExceptions();
            }
            if (null != oldAp)
            {
                calAccess.AppointmentDelete(oldAp);
            }
            calAccess.AppointmentSave(ap);
            if (isUIDChanged)
            {
                // Id is changed only after a successful save, so a failed call leaves the caller's
                // Id as it was.
                Id = calAccess.AppointmentUID(ap);
            }
            return true;
        }

        /// <summary>
        /// Delete an Appointment from the database.
        /// </summary>
        /// <param name="Id">The key of the target item.</param>
        /// <returns>True on success.</returns>
        public override bool DeleteItem(string Id)
        {
            Appointment ap = calAccess.AppointmentGet(Id);
            if (null == ap)
            {
                Log.WriteLog("rssSelsaZo", Level.Error, MethodBase.GetCurrentMethod().Name + ", Cannot find the calendar event with Id: " + Id);
                SendSPError(23);
                return false;
            }
            return calAccess.AppointmentDelete(ap);
        }

        /// <summary>
        /// Return the server's last sync time, and generate a keys list.
        /// </summary>
        /// <param name="LastSyncTime">Return the server's current time</param>
        /// <param name="Exist">A list of all existing keys in database.</param>
        public override void GetDataStatus(ref DateTime LastSyncTime, ref List<string> Exist)
        {
            // Get the server time (UTC)
            LastSyncTime = DateTime.Now.ToUniversalTime();

            // Generate the key list
            Exist.Clear();
            List<Appointment> ApList = calAccess.GetAppointmentsWithLabelId(0);
            foreach (Appointment ap in ApList)
            {
                Exist.Add(calAccess.AppointmentUID(ap));
            }
        }      
    }
}
