/*
 * Exposes the default Outlook calendar folder as a sync provider of CalendarRecord items, each
 * keyed by its appointment's GlobalAppointmentID. The Outlook application, MAPI namespace and
 * calendar folder are created lazily on first access and cached in fields, and creating the
 * application also records the Outlook version passed to every converter call. GetChange and
 * GetDataStatus scan the whole folder to report changes and the newest modification time, while
 * the item methods find their target by a linear scan comparing IDs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SyncEngine;
using QUARARO;

using OutlookApp = Microsoft.Office.Interop.Outlook.Application;
using Outlook = Microsoft.Office.Interop.Outlook;

using System.Xml.Serialization;

namespace RemoteSyncServer
{
    public class OutlookCalendarProvider : SyncProvider<CalendarRecord>
    {
        public OutlookCalendarProvider()
            : base()
        {
        }


        #region Implementation

        #region Outlook utility

        private OutlookApp _outlookApp = null;
        private Outlook.NameSpace _outlookNS = null;
        private Outlook.MAPIFolder _outlookFolder = null;
        /// <summary>
        /// Set only when the application is first created, and only for version strings beginning
        /// "11." or "12."; any other version leaves the enum's default value.
        /// </summary>
        private OutlookCalendarConverter.OutlookVersion _version;

        private OutlookApp outlookApp
        {
            get
            {
                if (_outlookApp == null)
                {
                    try
                    {
                        _outlookApp = new OutlookApp();
                        // A version string such as "12.0.0.6425" matches the "12." prefix and
                        // selects Outlook2007.
                        if (_outlookApp.Version.StartsWith("11."))
                            _version = OutlookCalendarConverter.OutlookVersion.Outlook2003;
                        else if (_outlookApp.Version.StartsWith("12."))
                            _version = OutlookCalendarConverter.OutlookVersion.Outlook2007;
                    }
                    catch (COMException e)
                    {
                        throw e;
                    }
                }
                return _outlookApp;
            }
        }

        private Outlook.MAPIFolder outlookFolder
        {
            get
            {
                if (_outlookFolder == null)
                {
                    try
                    {
                        // Going through outlookApp here makes sure the application, and with it
                        // _version, exists before the folder is used.
                        _outlookNS = outlookApp.GetNamespace("MAPI");
                        _outlookFolder = _outlookNS.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderCalendar);
                    }
                    catch (COMException e)
                    {
                        throw e;
                    }
                }
                return _outlookFolder;
            }
        }
        #endregion

        #region SyncProvider implementation


        /// <summary>
        /// oldTable holds the IDs known at the previous sync and is consumed in place: each ID
        /// still in the folder is removed from it, so whatever remains afterwards is reported as
        /// Removed. Example: oldTable {A, B}, folder holds A (modified after lastTime) and C,
        /// giving A Modified, C Added, B Removed.
        /// </summary>
        public override List<ChangeInfo> GetChange(DateTime lastTime, List<string> oldTable)
        {
            List<ChangeInfo> changeList = new List<ChangeInfo>();

            foreach (Outlook.AppointmentItem appItem in outlookFolder.Items)
            {
                // Remove returns true only when the ID was in the old table, which separates
                // existing items from new ones in one step.
                if (oldTable.Remove(appItem.GlobalAppointmentID))
                {
                    DateTime mtime = appItem.LastModificationTime;
                    // Modification times are converted to UTC before comparing, so lastTime is
                    // expected in UTC.
                    if (mtime.ToUniversalTime() > lastTime)
                        changeList.Add(new ChangeInfo(appItem.GlobalAppointmentID, ChangeKind.Modified));
                }
                else
                    changeList.Add(new ChangeInfo(appItem.GlobalAppointmentID, ChangeKind.Added));
            }

            foreach (string delId in oldTable)
                changeList.Add(new ChangeInfo(delId, ChangeKind.Removed));

            return changeList;
        }

        /// <summary>
        /// Returns the first appointment with a matching ID; both a missing ID and a failed
        /// conversion raise an exception rather than returning null.
        /// </summary>
        public override CalendarRecord GetItem(string Id)
        {
            foreach (Outlook.AppointmentItem appItem in outlookFolder.Items)
            {
                if (appItem.GlobalAppointmentID == Id)
                {
                    CalendarRecord ac = new CalendarRecord();
                    if (OutlookCalendarConverter.OutlookCalendar2CalendarRecord(_version, appItem, ref ac, false))
                        return ac;
                    else
                        throw new Exception("Cannot convert the OutlookCalendar to an CalendarRecord!");
                }
            }

            throw new Exception("Cannot find the calendar event with Id: " + Id);
        }

        public override string CreateItem(CalendarRecord tc)
        {
            Outlook.AppointmentItem appItem = (Outlook.AppointmentItem)outlookApp.CreateItem(Outlook.OlItemType.olAppointmentItem);
            if (OutlookCalendarConverter.CalendarRecord2OutlookCalendar(outlookApp, _version, tc, ref appItem, false))
            {
                // The item is saved before its GlobalAppointmentID is read, and that ID is what
                // the caller stores for later lookups.
                appItem.Save();
                return appItem.GlobalAppointmentID;
            }
            else
                throw new Exception("Cannot convert the CalendarRecord to an OutlookCalendar!");
        }

        /// <summary>
        /// Returns true on success; every failure path throws, so false is never returned.
        /// </summary>
        public override bool SaveItem(string Id, CalendarRecord tc)
        {
            Outlook.AppointmentItem appItem = null;

            foreach (Outlook.AppointmentItem appItem2 in outlookFolder.Items)
            {
                if (appItem2.GlobalAppointmentID == Id)
                {
                    appItem = appItem2;
                    if (OutlookCalendarConverter.CalendarRecord2OutlookCalendar(outlookApp, _version, tc, ref appItem, false))
                    {
                        appItem.Save();
                        return true;
                    }
                    else
                        throw new Exception("Cannot convert the CalendarRecord to an OutlookCalendar!");
                }
            }

            throw new Exception("Cannot find the contact with Id: " + Id);
        }


        /// <summary>
        /// Unlike GetItem and SaveItem, an unknown ID yields false instead of an exception.
        /// </summary>
        public override bool DeleteItem(string Id)
        {
            foreach (Outlook.AppointmentItem appItem in outlookFolder.Items)
            {
                if (appItem.GlobalAppointmentID == Id)
                {
                    appItem.Delete();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exist is cleared and refilled with every appointment ID. With an empty folder,
        /// LastSyncTime stays DateTime.MinValue; with items modified at 10:00 and 12:00 UTC it
        /// becomes 12:00.
        /// </summary>
        public override void GetDataStatus(ref DateTime LastSyncTime, ref List<string> Exist)
        {
            LastSyncTime = DateTime.MinValue;
            Exist.Clear();

            foreach (Outlook.AppointmentItem appItem1 in outlookFolder.Items)
            {
                Exist.Add(appItem1.GlobalAppointmentID);

                // MinValue serves as the "no item seen yet" marker, so the first appointment
                // always sets the initial maximum.
                if (LastSyncTime == DateTime.MinValue)
                    LastSyncTime = appItem1.LastModificationTime.ToUniversalTime();
                else if (LastSyncTime < appItem1.LastModificationTime.ToUniversalTime())
                    LastSyncTime = appItem1.LastModificationTime.ToUniversalTime();
            }
        }

        #endregion

        #endregion
    }
}
