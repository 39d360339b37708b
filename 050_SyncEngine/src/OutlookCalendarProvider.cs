using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Outlook = Microsoft.Office.Interop.Outlook;
using TelriRen;

namespace SyncEngine
{
    /// <summary>
    /// The appointments of Outlook's default calendar, keyed by EntryID, for the
    /// "Outlook-Calendar" side of a pair. A changed or deleted occurrence of a series travels as a
    /// recurrence exception of its series.
    /// </summary>
    public class OutlookCalendarProvider : CalendarProvider, IDisposable
    {
        private Outlook.Application outlookApp;
        private Outlook.MAPIFolder folder;
        private OutlookCalendarConverter.OutlookVersion version;

        public OutlookCalendarProvider(string providerUri)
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
                    version = outlookApp.Version.StartsWith("11.") ? OutlookCalendarConverter.OutlookVersion.Outlook2003 : OutlookCalendarConverter.OutlookVersion.Outlook2007;
                    folder = outlookApp.GetNamespace("MAPI").GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                }
                return folder;
            }
        }

        private Outlook.AppointmentItem Find(string entryId)
        {
            foreach (object item in Folder.Items)
            {
                Outlook.AppointmentItem appointment = item as Outlook.AppointmentItem;
                if (appointment != null && appointment.EntryID == entryId)
                {
                    return appointment;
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
                Outlook.AppointmentItem appointment = item as Outlook.AppointmentItem;
                if (appointment == null)
                {
                    continue;
                }
                Remember(appointment);
                SendUpdateLocalProgressReport(this, localItems.Count, Folder.Items.Count);
            }
        }

        private CalendarRecord Remember(Outlook.AppointmentItem appointment)
        {
            CalendarRecord ac = new CalendarRecord();
            if (!OutlookCalendarConverter.OutlookCalendar2CalendarRecord(version, appointment, ref ac, false))
            {
                SendErrorReport(this, (int)GenericSyncProvider.Message.ERROR_GETITEM_FAIL, new Exception("Cannot convert the Outlook appointment to an CalendarRecord!"));
            }
            string id = appointment.EntryID;
            localItems[id] = ac;
            localLastModificationTimesUtc[id] = appointment.LastModificationTime.ToUniversalTime();
            IndexKeyField(id, ac);
            return ac;
        }

        /// <summary>The appointment as read, or null when it is gone or changed since.</summary>
        protected override CalendarRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            Outlook.AppointmentItem appointment = Find(itemUri);
            if (appointment == null || !localItems.ContainsKey(itemUri)
                || appointment.LastModificationTime.ToUniversalTime() != localLastModificationTimesUtc[itemUri])
            {
                return null;
            }
            return localItems[itemUri];
        }

        protected override bool SaveLocalItem(ItemMetadata savingItem, CalendarRecord ac, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            newLastWriteTimeUtc = DateTime.MinValue;
            errorCode = 0;
            if (ac.OnlyCalName)
            {
                // A calendar's name record has no appointment in Outlook's single calendar.
                return true;
            }
            Outlook.AppointmentItem appointment = null;
            if (localItems.ContainsKey(savingItem.Uri))
            {
                appointment = Find(savingItem.Uri);
                // An appointment changed in Outlook after it was read is not overwritten.
                if (appointment == null || appointment.LastModificationTime.ToUniversalTime() != localLastModificationTimesUtc[savingItem.Uri])
                {
                    return false;
                }
                try
                {
                    if (!OutlookCalendarConverter.IsDirty(localItems[savingItem.Uri], ac))
                    {
                        newLastWriteTimeUtc = localLastModificationTimesUtc[savingItem.Uri];
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLog("OutlookCalendarProvider", Level.Warning, MethodBase.GetCurrentMethod().Name + ", Fail in IsDirty, Exception: " + e.Message);
                }
            }
            else
            {
                appointment = (Outlook.AppointmentItem)Folder.Items.Add(Outlook.OlItemType.olAppointmentItem);
            }
            try
            {
                if (!OutlookCalendarConverter.CalendarRecord2OutlookCalendar(outlookApp, version, ac, ref appointment, false))
                {
                    throw new Exception("Cannot convert the CalendarRecord to an Outlook appointment!");
                }
                appointment.Save();
                if (ac.IsRecurring && ac.RecurrenceExceptions.Count > 0)
                {
                    OutlookCalendarConverter.CalendarRecordException2OutlookCalendarException(outlookApp, version, ac, appointment);
                    appointment = Find(appointment.EntryID);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("OutlookCalendarProvider", Level.Warning, MethodBase.GetCurrentMethod().Name + ", Exception: " + e.Message + ", StackTrace: " + e.StackTrace);
                errorCode = (int)GenericSyncProvider.Message.ERROR_SAVEITEM_FAIL;
                return false;
            }
            savingItem.Uri = appointment.EntryID;
            if (ac.ForceSyncBack)
            {
                // Exceptions that could not be written: the series goes back as it is now.
                savingItem.ChangeVersion = new Microsoft.Synchronization.SyncVersion(0, tickCount);
            }
            Remember(appointment);
            newLastWriteTimeUtc = localLastModificationTimesUtc[appointment.EntryID];
            return true;
        }

        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = 0;
            Outlook.AppointmentItem appointment = Find(itemUri);
            if (appointment == null || !localLastModificationTimesUtc.ContainsKey(itemUri)
                || appointment.LastModificationTime.ToUniversalTime() != localLastModificationTimesUtc[itemUri])
            {
                return false;
            }
            appointment.Delete();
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
