/*
 * Syncs a Google Calendar account, reached through CGooglePimSync and the GData calendar types,
 * with the CalendarProvider sync base class. UpdateLocalItems fills the shared localItems and
 * localLastModificationTimesUtc dictionaries from the server: a full read on a first sync,
 * otherwise a merge of the metadata store with entries changed since recordedLastSyncTime.
 * GetLocalItem loads entries that were cached as null. SaveLocalItem, DeleteLocalItem and
 * UpdateLocalBatchItems write changes back, one item at a time or as batched requests.
 * SetAccountPassword must run before any of these, since it creates googlePimSync; calendarFeed is
 * fetched by whichever method first needs it and then reused. A write that fails after more than
 * two minutes sets dataRequestTimeout, and later writes are then rescheduled without a server
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Microsoft.Synchronization;

using PimSync;
using Google.GData.Calendar;
using Google.GData.Client;
using Google.GData.Extensions;

using TelriRen;

namespace SyncEngine
{
    /// <summary>
    /// Calendars and events are both items in the same dictionaries, each keyed by its server self
    /// URI. A calendar is a record with OnlyCalName set, and an event is a record built from an
    /// EventEntry. Recurrence exceptions are not separate items: they are folded into the
    /// RecurrenceExceptions list of their base event's record, and on the way back they are rebuilt
    /// as occurrence entries whose ids derive from the base URI.
    /// </summary>
    public class GoogleCalendarProvider : CalendarProvider
    {
        /// <summary>
        /// Stays null until SetAccountPassword runs; every server request in this class goes
        /// through it.
        /// </summary>
        private CGooglePimSync googlePimSync;
        private string _account = string.Empty;
        private string _password = string.Empty;
        /// <summary>
        /// Assigned only while it is null, so the calendar list read by the first method that needs
        /// it is reused for the rest of this instance's life.
        /// </summary>
        private CalendarFeed calendarFeed;
        /// <summary>
        /// Cleared when UpdateLocalItems starts, then given the self URI of each calendar or event
        /// that a save or batch writes, or that a batch found unchanged.
        /// </summary>
        private List<string> modifiedItems = new List<string>();
        /// <summary>
        /// Newest server Updated stamp seen so far. DateTime.MinValue forces UpdateLocalItems into
        /// a full first-sync read; any other value becomes the StartDate of the incremental query.
        /// </summary>
        private DateTime recordedLastSyncTime = DateTime.MinValue;
        /// <summary>
        /// Set to true when a write fails after more than two minutes; UpdateLocalItems is the only
        /// place that clears it. While it is true, SaveLocalItem and UpdateLocalBatchItems return
        /// OperationRescheduled at once.
        /// </summary>
        private bool dataRequestTimeout;

        /// <summary>
        /// Copies recordedLastSyncTime into the base field lastSyncTime on every read, so the base
        /// class sees the stamp as the latest UpdateLocalItems or SetLastSyncTime left it.
        /// </summary>
        public override DateTime LastSyncTime
        {
            get
            {
                lastSyncTime = recordedLastSyncTime;
                return lastSyncTime;
            }
        }

        /// <summary>
        /// When true, only the first entry of the calendar feed is read, calendars are not added as
        /// items, and new events are inserted into that first calendar. When false, every calendar
        /// is read and each one becomes an item of its own.
        /// </summary>
        public bool OnlyDefaultFolder = true;
        /// <summary>
        /// Number of exception-occurrence requests gathered in UpdateLocalBatchItems before
        /// ProcessExceptionBatch is called; with 100, 230 occurrences go out as 100, 100 and 30.
        /// </summary>
        public int nMaxBatchNum = 100;
        /// <summary>
        /// Substring that UpdateLocalBatchItems uses to recognise calendar URIs in delete requests;
        /// URIs containing it are skipped rather than deleted.
        /// </summary>
        public string CALENDAR_KEY = "owncalendars";
                
        public GoogleCalendarProvider( string providerUri )
            : base( providerUri )
        {
        }

        /// <summary>
        /// Builds a new CGooglePimSync from the credentials on every call and subscribes to its
        /// progress event. It must be called before any sync step, because every other method
        /// dereferences googlePimSync.
        /// </summary>
        public void SetAccountPassword( string account, string password )
        {
            _account = account;
            _password = password;
            googlePimSync = new CGooglePimSync( _account, _password, 1 );
            googlePimSync.ProgressReport += new CGooglePimSync.ProgressReportHandler( googlePimSync_ProgressReport );
        }

        /// <summary>
        /// Forwards the library's progress count as the first number of the base progress report;
        /// the second number passed is always 0.
        /// </summary>
        void googlePimSync_ProgressReport( object sender, int num )
        {
            SendUpdateLocalProgressReport( this, num, 0 );
        }

        /// <summary>
        /// Sets both the base field and the recorded stamp. A value other than DateTime.MinValue,
        /// together with a non-empty metadata store, makes the next UpdateLocalItems incremental.
        /// </summary>
        public void SetLastSyncTime( DateTime time )
        {
            lastSyncTime = time;
            recordedLastSyncTime = time;
        }

        /// <summary>
        /// Empty on purpose: the enumeration in UpdateLocalItems already produces every item the
        /// engine needs.
        /// </summary>
        protected override void GenerateRequiredLocalItems( List<string> itemUri )
        {
            //No need to generate extra items.
        }

        /// <summary>
        /// Keeps each provider's sync metadata in its own folder, MetadataDir plus "\" plus
        /// providerUri. CreateDirectory does nothing if the folder already exists, so this can run
        /// again safely, and the four file paths are then set inside that folder.
        /// </summary>
        protected override void InitMetadataStore()
        {
            string metadataPath = MetadataDir + "\\" + providerUri;
            Directory.CreateDirectory( metadataPath );

            KnowledgeFilePath = Path.Combine( metadataPath, "Knowledge.msf" );
            MetadataFilePath = Path.Combine( metadataPath, "Metadata.msf" );
            ReplicaIdFilePath = Path.Combine( metadataPath, "ReplicaId.msf" );
            TickCountFilePath = Path.Combine( metadataPath, "TickCount.msf" );
        }
        
        /// <summary>
        /// Translates a CGooglePimSync return code into an engine error code. Success and general
        /// exceptions map to named constants, the rest to fixed numbers that are passed on
        /// unchanged. Several library codes share one result: invalid parameter and general network
        /// exception both give 16384, and both format errors, server exception and any unlisted
        /// code give 4095.
        /// </summary>
        private int GooglePimSyncErrorCodeToSyncErrorCode( ENUM_ALRIRIO_RETURN_CODE error )
        {
            switch( error )
            {
                case ENUM_ALRIRIO_RETURN_CODE.RST_SUCCESS:
                    return ERR_SUCCESS;
                case ENUM_ALRIRIO_RETURN_CODE.RST_INVALID_PARAMETER:
                    return 16384;
                case ENUM_ALRIRIO_RETURN_CODE.RST_GENERAL_EXCEPTION:
                    return SyncErrorCode.OperationFailure;
                case ENUM_ALRIRIO_RETURN_CODE.RST_WRONG_USERNAME_PASSWORD:
                    return 4;
                case ENUM_ALRIRIO_RETURN_CODE.RST_WRONG_SOURCE_URI:
                    return 9;
                case ENUM_ALRIRIO_RETURN_CODE.RST_WRONG_FORMAT:
                case ENUM_ALRIRIO_RETURN_CODE.RST_DATA_FORMAT_ERROR:
                    return 4095;
                case ENUM_ALRIRIO_RETURN_CODE.RST_GENERAL_NETWORK_EXCEPTION:
                    return 16384;
                case ENUM_ALRIRIO_RETURN_CODE.RST_SERVER_EXCEPTION:
                    return 4095;
                case ENUM_ALRIRIO_RETURN_CODE.RST_WRONG_CREDENTIAL:
                    return 10;
                case ENUM_ALRIRIO_RETURN_CODE.RST_DATA_TOO_LARGE:
                    return 16389;
                case ENUM_ALRIRIO_RETURN_CODE.RST_REQUEST_TIMEOUT:
                    return 16390;
                case ENUM_ALRIRIO_RETURN_CODE.RST_MAX_RETRY_LIMIT_EXCEEDED:
                    return 16402;
                case ENUM_ALRIRIO_RETURN_CODE.RST_RESOURCE_EXCEDED:
                    return 16393;
                case ENUM_ALRIRIO_RETURN_CODE.RST_NOT_FOUND:
                    return 23;
                default:
                    return 4095;
            }
        }

        /// <summary>
        /// Rebuilds the cache the engine enumerates. First it chooses between a first sync and an
        /// incremental pass, then gets the calendar feed, fills localItems with records keyed by
        /// self URI and localLastModificationTimesUtc with the matching stamps, and raises
        /// recordedLastSyncTime to the newest Updated seen. At the end one cached item is probed on
        /// the server, and if that fails the whole method runs again as a first sync.
        /// </summary>
        protected override void UpdateLocalItems()
        {
            // An empty metadata store means no earlier sync has been stored, so everything must be
            // read.
            bool bFirstSync = (metadataStore.NumEntries <= 0) ? true : false;
            bool primaryCalendar = true;
            string message = "";
            int nReturnCode = 0;
            bool checkOnlyKnowledge = false;
            
            // A fresh instance, or the probe at the end of this method, leaves the recorded time
            // at MinValue, and that also forces a full read.
            if (recordedLastSyncTime == DateTime.MinValue)
            {
                bFirstSync = true;
            }

            // When this provider is the remote side of a download-only session and the cache
            // already holds items from an earlier pass, the cache is kept and only merged into
            // instead of being cleared.
            if (!bFirstSync && syncOrchestrator.Direction == SyncDirectionOrder.Download && this == syncOrchestrator.RemoteProvider && localItems.Count > 0)
            {
                checkOnlyKnowledge = true;
            }

            // Each enumeration gives writes a fresh chance after an earlier timeout, because this
            // is the only place the flag is cleared.
            dataRequestTimeout = false;
            if (calendarFeed == null)
            {
                calendarFeed = googlePimSync.GetCalendars(ref message, ref nReturnCode);
            }
            // When calendarFeed was already cached no call is made and nReturnCode stays 0, so a
            // feed error can only come from a fetch made on this pass.
            if (nReturnCode != 0)
            {
                SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode), new Exception("<UpdateLocalItems> " + message));
                // Without the calendar list the items cannot be read, and the sync ends here with
                // the same code.
                throw new Exception(String.Format("0x{0:X4}", GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode)) + " <UpdateLocalItems> " + message);
            }

            // Both dictionaries are cleared together so that they always hold the same set of
            // keys.
            if (!checkOnlyKnowledge)
            {
                localItems.Clear();
                localLastModificationTimesUtc.Clear();
            }

            modifiedItems.Clear();
            // First-sync branch: reads every event of each calendar with no time limit, so all
            // data comes from the server and nothing from the metadata store.
            if (bFirstSync)
            {
                foreach (CalendarEntry calentry in calendarFeed.Entries)
                {
                    // The library turns the calendar's self URI into the URI its event query
                    // needs.
                    string calendarId = googlePimSync.GetCalendarUriToQueryEvents(calentry.SelfUri.Content);

                    EventQuery query = new EventQuery(calendarId);
                    // UTC keeps the Updated stamps comparable with each other and with
                    // recordedLastSyncTime; each query asks for 100 entries.
                    query.TimeZone = "UTC";
                    query.NumberToRetrieve = 100;

                    List<EventEntry> entries1 = googlePimSync.GetAllCalendarEventsInCalendar(query, ref message, ref nReturnCode); ;
                    // A failed read is reported but does not stop the loop; the code goes on with
                    // whatever list the call returned.
                    if (nReturnCode != 0)
                    {
                        SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode), new Exception("<UpdateLocalItems> " + message));
                    }
                    // Calendars become items only in multi-calendar mode. Their Updated stamps
                    // also count toward the recorded time, and a calendar record is converted with
                    // a null event.
                    if (!OnlyDefaultFolder)
                    {
                        // Keeps a running maximum: starting from MinValue, stamps of 10:00, then
                        // 09:30, then 10:15 leave 10:15.
                        if (recordedLastSyncTime == DateTime.MinValue)
                        {
                            recordedLastSyncTime = calentry.Updated;
                        }
                        else if (recordedLastSyncTime < calentry.Updated)
                        {
                            recordedLastSyncTime = calentry.Updated;
                        }
                        CalendarRecord calendarCal = new CalendarRecord();
                        if (!GoogleCalendarConverter.GoogleCalendar2CalendarRecord(calentry, null, ref calendarCal))
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot convert the GoogleEvent to an CalendarRecord!"));
                        }

                        // Set PrimaryCalendar, Fake Google to let the CalendarSyncProvider has only one default calendar.
                        if (primaryCalendar)
                        {
                            calendarCal.PrimaryCalendar = primaryCalendar;
                        }
                        // Dictionary.Add throws on a key that is already there; the duplicate is
                        // reported and the first record stays.
                        try
                        {
                            localItems.Add(calentry.SelfUri.Content, calendarCal);
                            localLastModificationTimesUtc.Add(calentry.SelfUri.Content, calentry.Updated);
                        }
                        catch (Exception ex)
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, ex);
                        }
                    }

                    // Splits the calendar's entries into base events and recurrence exceptions,
                    // which are entries that carry an OriginalEvent.
                    List<EventEntry> baseEntries = new List<EventEntry>();
                    List<EventEntry> exceptionEvents = new List<EventEntry>();
                    int i;
                    for (i = 0; i < entries1.Count; i++)
                    {
                        // Every entry, kept or not, advances the recorded time, so a canceled
                        // event still moves the next incremental query forward.
                        if (recordedLastSyncTime == DateTime.MinValue)
                        {
                            recordedLastSyncTime = entries1[i].Updated;
                        }
                        else if (recordedLastSyncTime < entries1[i].Updated)
                        {
                            recordedLastSyncTime = entries1[i].Updated;
                        }

                        // An entry is kept unless it is a canceled base event. Canceled exceptions
                        // are kept, because they mark deleted occurrences of a series that still
                        // exists.
                        if ((!entries1[i].Status.Value.Equals("http://schemas.google.com/g/2005#event.canceled")) || (entries1[i].OriginalEvent != null))
                        {
                            if (entries1[i].OriginalEvent != null)
                            {
                                exceptionEvents.Add(entries1[i]);
                            }
                            else
                            {
                                baseEntries.Add(entries1[i]);
                            }
                        }
                    }

                    // Process the base events and add exception to each event
                    for (i = baseEntries.Count - 1; i >= 0; i--)
                    {
                        EventEntry eventEntry = baseEntries[i];
                        CalendarRecord localCal = new CalendarRecord();
                        // A failed conversion is reported, but the partly filled record is still
                        // cached below.
                        if (!GoogleCalendarConverter.GoogleCalendar2CalendarRecord(calentry, eventEntry, ref localCal))
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot convert the GoogleEvent to an CalendarRecord!"));
                        }

                        // Add exception event to CalendarRecord
                        if (eventEntry.Recurrence != null)
                        {
                            // Walks the exception list backwards, because matched exceptions are
                            // removed with RemoveAt and a backward walk keeps the remaining
                            // indexes valid.
                            for (int j = exceptionEvents.Count - 1; j >= 0; j--)
                            {
                                // An exception belongs to this series when its OriginalEvent.Href
                                // equals the base event's self URI.
                                if (eventEntry.SelfUri.Content == exceptionEvents[j].OriginalEvent.Href)
                                {
                                    CalendarRecord.RecurrenceException re = new CalendarRecord.RecurrenceException();
                                    // An exception without an original start time gets no
                                    // RecurrenceException but is still removed from the list
                                    // below.
                                    if (exceptionEvents[j].OriginalEvent.OriginalStartTime != null)
                                    {
                                        // All-day occurrences are identified by date alone; timed
                                        // ones by their UTC start, so an occurrence at 15:00 local
                                        // time in a UTC+1 zone is stored as 14:00 UTC.
                                        if (localCal.AllDayEvent)
                                        {
                                            re.OriginalDateTime = exceptionEvents[j].OriginalEvent.OriginalStartTime.StartTime.Date;
                                        }
                                        else
                                        {
                                            re.OriginalDateTime = exceptionEvents[j].OriginalEvent.OriginalStartTime.StartTime.ToUniversalTime();
                                        }
                                        // A canceled occurrence is stored only as a Deleted marker
                                        // with no record of its own.
                                        if (exceptionEvents[j].Status.Value.Equals("http://schemas.google.com/g/2005#event.canceled"))
                                        {
                                            re.Deleted = true;
                                            localCal.RecurrenceExceptions.Add(re);
                                        }
                                        else
                                        {
                                            re.Deleted = false;
                                            CalendarRecord exceptionCal = new CalendarRecord();
                                            // A changed occurrence carries its own converted
                                            // record; if conversion fails the exception is
                                            // reported and left out of the series.
                                            if (GoogleCalendarConverter.GoogleCalendar2CalendarRecord(calentry, exceptionEvents[j], ref exceptionCal))
                                            {
                                                re.ExceptionCalendarRecord = exceptionCal;
                                                localCal.RecurrenceExceptions.Add(re);
                                            }
                                            else
                                            {
                                                SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot convert the GoogleEvent to an CalendarRecord while handling recurrence exception!"));
                                            }
                                        }
                                    }
                                    // Removing the match means the next base event searches a
                                    // shorter list. Exceptions whose base event is not in this
                                    // read are never matched and are dropped.
                                    exceptionEvents.RemoveAt(j);
                                }
                            }
                        }

                        // Set PrimaryCalendar, Fake Google to let the CalendarSyncProvider has only one default calendar.
                        if (primaryCalendar)
                        {
                            localCal.PrimaryCalendar = primaryCalendar;
                        }
                        try
                        {
                            localItems.Add(eventEntry.SelfUri.Content, localCal);
                            localLastModificationTimesUtc.Add(eventEntry.SelfUri.Content, eventEntry.Updated);
                        }
                        catch (Exception ex)
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, ex);
                        }
                    }
                    // Only the first calendar of the feed is marked primary; in default-folder
                    // mode the loop ends after that calendar.
                    primaryCalendar = false;
                    if (OnlyDefaultFolder)
                    {
                        break;
                    }
                }

            }
            else
            {
				// Incremental branch: the cache starts from the metadata store, then the changes
				// the server reports since recordedLastSyncTime are merged on top.
				if(!checkOnlyKnowledge)
				{
	                // fill local item list from the metadata list, skipping tombstones and calendars.
	                foreach (ItemMetadata record in metadataStore)
                    {
                        // Items from metadata are cached with a null record, which GetLocalItem
                        // and SaveLocalItem treat as not loaded yet, and with the stored
                        // LastWriteTimeUtc as their modification stamp. Calendar items under the
                        // fixed feed prefix are left out here and are re-added from the feed below
                        // when calendars are synced.
                        if (!record.IsTombstone
		                && !record.Uri.StartsWith("http://www.google.com/calendar/feeds/default/owncalendars")
		                )  
						{
		                    try
		                    {
		                        localItems.Add(record.Uri, null);
		                        localLastModificationTimesUtc.Add(record.Uri, record.LastWriteTimeUtc);
		                    }
		                    catch(Exception ex)    
		                    {    
		                        SendErrorReport(this, SyncErrorCode.OperationFailure, ex);
		                    }
		                }
		            }
		        }

                // Reads each calendar's entries with recordedLastSyncTime, converted to UTC, as
                // the query StartDate, so only changes relative to the last recorded stamp are
                // expected.
                foreach (CalendarEntry calentry in calendarFeed.Entries)
                {
                    string calendarId = googlePimSync.GetCalendarUriToQueryEvents(calentry.SelfUri.Content);

                    EventQuery query = new EventQuery(calendarId);
                    query.TimeZone = "UTC";
                    query.StartDate = recordedLastSyncTime.ToUniversalTime();
                    query.NumberToRetrieve = 100;

                    List<EventEntry> entries1 = googlePimSync.GetAllCalendarEventsInCalendar(query, ref message, ref nReturnCode); ;
                    // Unlike the first-sync branch, this one checks the message text instead of
                    // the return code, and reports a failure without stopping.
                    if (message.Length != 0)
                    {
                        SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("<UpdateLocalItems> " + message));
                    }

                    // Holds the calendar's metadata ItemId. Records built for this calendar's
                    // events carry it as CalMetadataId, and SaveLocalItem later uses it to find
                    // which calendar a new or reinserted event goes to.
                    object calId = null;

                    if (!OnlyDefaultFolder)
                    {
                        if (recordedLastSyncTime == DateTime.MinValue)
                        {
                            recordedLastSyncTime = calentry.Updated;
                        }
                        else if (recordedLastSyncTime < calentry.Updated)
                        {
                            recordedLastSyncTime = calentry.Updated;
                        }

                        CalendarRecord calendarCal = new CalendarRecord();
                        if (!GoogleCalendarConverter.GoogleCalendar2CalendarRecord(calentry, null, ref calendarCal))
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot convert the GoogleEvent to an CalendarRecord!"));
                        }

                        // Set PrimaryCalendar, Fake Google to let the CalendarSyncProvider has only one default calendar.
                        if (primaryCalendar)
                        {
                            calendarCal.PrimaryCalendar = primaryCalendar;
                        }

                        //Check if we have a tombstone with the same UID that we know...
                        if (localItems.ContainsKey(calentry.SelfUri.Content))	// old item
                        {
                            localItems[calentry.SelfUri.Content] = calendarCal;
                            localLastModificationTimesUtc[calentry.SelfUri.Content] = calentry.Updated;
                        }
                        else															// New item
                        {
                            try
                            {
                                localItems.Add(calentry.SelfUri.Content, calendarCal);
                                localLastModificationTimesUtc.Add(calentry.SelfUri.Content, calentry.Updated);
                            }
                            catch (Exception ex)
                            {
                                SendErrorReport(this, SyncErrorCode.OperationFailure, ex);
                            }
                        }

                        // Preserve the calendar SyncId if the local metadata exists
                        ItemMetadata meta;
                        // Giving the calendar record the existing ItemId keeps one sync identity
                        // for the calendar across runs.
                        if (metadataStore.TryGetItem(calentry.SelfUri.Content, out meta))
                        {
                            calId = meta.ItemId;
                            calendarCal.CalMetadataId = calId;
                        }
                    }

                    // Sorts the changed entries: canceled base events leave the cache, exceptions
                    // are collected, and the URIs of cached base events that had only exceptions
                    // changed go into exceptionBaseEventId.
                    List<EventEntry> baseEntries = new List<EventEntry>();
                    List<EventEntry> exceptEntries = new List<EventEntry>();
                    List<string> exceptionBaseEventId = new List<string>();
                    foreach (EventEntry eeEntry in entries1)
                    {
                        // remove item if status is canceled. 
                        if (eeEntry.Status.Value.Equals("http://schemas.google.com/g/2005#event.canceled") && eeEntry.OriginalEvent == null)
                        {
                            // A base event canceled on the server is removed from both
                            // dictionaries, so the engine sees it as missing from the enumeration.
                            localItems.Remove(eeEntry.SelfUri.Content);
                            localLastModificationTimesUtc.Remove(eeEntry.SelfUri.Content);
                        }
                        else if (eeEntry.OriginalEvent != null)
                        {
                            exceptEntries.Add(eeEntry);
                            if (eeEntry.OriginalEvent.Href != null)
                            {                 
                                // Only base events that are already cached are recorded, and each
                                // URI only once however many of its exceptions changed.
                                if (localItems.ContainsKey(eeEntry.OriginalEvent.Href) && !exceptionBaseEventId.Contains(eeEntry.OriginalEvent.Href))
                                {
                                    exceptionBaseEventId.Add(eeEntry.OriginalEvent.Href);
                                }
                            }
                            else
                            {
                                SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot get UID from exception's original event!"));
                            }
                        }
                        else
                        {
                            baseEntries.Add(eeEntry);
                            // A base event that appears in this read is already loaded, so it no
                            // longer needs a separate fetch.
                            if (exceptionBaseEventId.Contains(eeEntry.SelfUri.Content))
                            {
                                exceptionBaseEventId.Remove(eeEntry.SelfUri.Content);
                            }
                        }
                    }
                    
                    // Fetches each listed base event that is not among the changed entries, so its
                    // changed exceptions can be attached. A base that cannot be fetched is logged
                    // and skipped, and its exceptions then stay unmatched.
                    foreach (string strBaseEventID in exceptionBaseEventId)
                    {
                        if (!baseEntries.Exists(compareItem => compareItem.SelfUri.Content == strBaseEventID))
                        {
                            EventEntry baseCalEvent = googlePimSync.GetCalendarEvent(strBaseEventID, ref message, ref nReturnCode);
                            if (message.Length != 0)
                            {
                                Log.WriteLog("GoogleCalendarProvider", Level.Info, 
                                    MethodBase.GetCurrentMethod().Name + ", Cannot GetCalendarEvent with id: " + strBaseEventID);
                                continue;
                            }

                            baseEntries.Add(baseCalEvent);
                        }
                    }
                    
                    // Per-series stamp: it starts at the base event's Updated and is raised by
                    // newer exceptions. With a base at 09:00 and an exception at 09:30, the series
                    // is stored as modified at 09:30, so a changed occurrence alone makes the
                    // whole record count as changed.
                    DateTime latestModifiedOfBatch = DateTime.MinValue;
                    // Process the base events and add exception to each event
                    for (int i = baseEntries.Count - 1; i >= 0; i--)
                    {
                        EventEntry eventEntry = baseEntries[i];
                        latestModifiedOfBatch = eventEntry.Updated;
                        CalendarRecord localCal = new CalendarRecord();
                        if (!GoogleCalendarConverter.GoogleCalendar2CalendarRecord(calentry, eventEntry, ref localCal))
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot convert the GoogleEvent to an CalendarRecord!"));
                        }

                        // If exception event exists and event has changed, update it.
                        if (exceptionBaseEventId.Contains(eventEntry.SelfUri.Content))
                        {
                            localCal.IsBaseReccurenceEventNotChanged = true;
                            exceptionBaseEventId.Remove(eventEntry.SelfUri.Content);
                        }

                        // Add exception event to CalendarRecord
                        if (eventEntry.Recurrence != null)
                        {
                            // Same backward matching as in the first-sync branch, except that each
                            // matched exception can also raise the series stamp.
                            for (int j = exceptEntries.Count - 1; j >= 0; j--)
                            {
                                if (eventEntry.SelfUri.Content == exceptEntries[j].OriginalEvent.Href)
                                {
                                    CalendarRecord.RecurrenceException re = new CalendarRecord.RecurrenceException();
                                    if (exceptEntries[j].OriginalEvent.OriginalStartTime != null)
                                    {
                                        if (exceptEntries[j].Updated > latestModifiedOfBatch)
                                        {
                                            latestModifiedOfBatch = exceptEntries[j].Updated;
                                        }

                                        if (localCal.AllDayEvent)
                                        {                                            
                                            re.OriginalDateTime = exceptEntries[j].OriginalEvent.OriginalStartTime.StartTime.Date;
                                        }
                                        else
                                        {
                                            re.OriginalDateTime = exceptEntries[j].OriginalEvent.OriginalStartTime.StartTime.ToUniversalTime();
                                        }
                                        if (exceptEntries[j].Status.Value.Equals("http://schemas.google.com/g/2005#event.canceled"))
                                        {
                                            re.Deleted = true;
                                            localCal.RecurrenceExceptions.Add(re);
                                        }
                                        else
                                        {
                                            re.Deleted = false;
                                            CalendarRecord exceptionCal = new CalendarRecord();
                                            if (GoogleCalendarConverter.GoogleCalendar2CalendarRecord(calentry, exceptEntries[j], ref exceptionCal))
                                            {
                                                re.ExceptionCalendarRecord = exceptionCal;
                                                localCal.RecurrenceExceptions.Add(re);
                                            }
                                            else
                                            {
                                                SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot convert the GoogleEvent to an CalendarRecord while handling recurrence exception!"));
                                            }
                                        }
                                    }
                                    exceptEntries.RemoveAt(j);
                                }
                            }
                        }

                        // A cached item is replaced only when the series stamp is newer than the
                        // cached one. With a cached 10:00, a series stamp of 10:05 replaces the
                        // record, while 09:50 keeps the old record and drops the new one. Items
                        // not in the cache are added.
                        DateTime dtsource = DateTime.MinValue;
                        if (localLastModificationTimesUtc.TryGetValue(eventEntry.SelfUri.Content, out dtsource))
                        {
                            if (latestModifiedOfBatch > dtsource)
                            {
                                // Set PrimaryCalendar, Fake Google to let the CalendarSyncProvider has only one default calendar.
                                if (primaryCalendar)
                                {
                                    localCal.PrimaryCalendar = primaryCalendar;
                                }
                                localItems[eventEntry.SelfUri.Content] = localCal;
                                localLastModificationTimesUtc[eventEntry.SelfUri.Content] = latestModifiedOfBatch;
                                // Events are tied to their calendar's metadata id only when the
                                // record is stored; calId stays null in default-folder mode.
                                localCal.CalMetadataId = calId;
                            }
                        }
                        else
                        {
                            // Set PrimaryCalendar, Fake Google to let the CalendarSyncProvider has only one default calendar.
                            if (primaryCalendar)
                            {
                                localCal.PrimaryCalendar = primaryCalendar;
                            }
                            try
                            {
                                localItems.Add(eventEntry.SelfUri.Content, localCal);
                                localLastModificationTimesUtc.Add(eventEntry.SelfUri.Content, latestModifiedOfBatch);                                                                
                            }
                            catch (Exception ex)
                            {
                                SendErrorReport(this, SyncErrorCode.OperationFailure, ex);
                            }
                            localCal.CalMetadataId = calId;
                        }
                        
                        // The series stamp, which already includes exception updates, advances the
                        // recorded time.
                        if (recordedLastSyncTime == DateTime.MinValue)
                        {
                            recordedLastSyncTime = latestModifiedOfBatch;
                        }
                        else if (recordedLastSyncTime < latestModifiedOfBatch)
                        {
                            recordedLastSyncTime = latestModifiedOfBatch;
                        }
                    }
                    primaryCalendar = false;
                    if (OnlyDefaultFolder)
                    {
                        break;
                    }
                }
            }
            // With nothing cached there is no item to probe.
            if (localItems.Count == 0)
            {
                return;
            }
            //-------------------------------------------------------------------------------------
            // Verify the existence of calendar
            //-------------------------------------------------------------------------------------
            string eventURI = string.Empty;
            // Picks the first non-empty key as the probe item.
            foreach (KeyValuePair<string, CalendarRecord> keyValue in localItems)
            {
                if (!string.IsNullOrEmpty(keyValue.Key))
                {
                    eventURI = keyValue.Key;
                    break;
                }
            }
            if (string.IsNullOrEmpty(eventURI))
            {
                return;
            }

            // Fetches one cached item as a probe. If that fails, the calendar is treated as gone:
            // the recorded time is reset and the method runs again as a first sync. A first sync
            // has just read every event, so its probe starts no further run.
            googlePimSync.GetCalendarEvent(eventURI, ref message, ref nReturnCode);
            // In the nested call recordedLastSyncTime is MinValue, so bFirstSync is true,
            // checkOnlyKnowledge is false, and both dictionaries are cleared and refilled from a
            // full read.
            if (message.Length != 0 && !bFirstSync)
            {
                Log.WriteLog("GoogleCalendarProvider", Level.Info, 
                    MethodBase.GetCurrentMethod().Name + ", Has the calendar been deleted? Try to get all events again.");
                recordedLastSyncTime = DateTime.MinValue;
                UpdateLocalItems();
            }
        }

        /// <summary>
        /// Returns the record the engine reads for itemUri, which must already be a key in
        /// localItems, since the indexer would throw otherwise. A cached calendar is checked
        /// against the feed; a null placeholder is fetched from the server and converted. A null
        /// return means the server copy changed after caching.
        /// </summary>
        protected override CalendarRecord GetLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = SyncErrorCode.Success;
            string message = "";
            int nReturnCode = 0;
            // Calendar branch: the cached calendar is returned if its feed entry still carries the
            // cached stamp.
            if ((localItems[itemUri] != null) && localItems[itemUri].OnlyCalName)
            {
                // If get calendar, the PIM has an editing on that calendar, return calendar dectionary directly
                if (calendarFeed == null)
                {
                    calendarFeed = googlePimSync.GetCalendars(ref message, ref nReturnCode);
                }
                if (nReturnCode != 0)
                {
                    SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode), new Exception("<GetLocalItem> " + message));
                }
                foreach (CalendarEntry calentry in calendarFeed.Entries)
                {
                    if (calentry.SelfUri.Content == itemUri)
                    {
                        // The stamps must match exactly; any difference, older or newer, means the
                        // calendar changed after the cache was filled.
                        if (calentry.Updated != localLastModificationTimesUtc[itemUri])
                        {
                            Log.WriteLog("GoogleCalendarProvider", Level.Info,
                                MethodBase.GetCurrentMethod().Name + ", The calendar has been modified after filled in dictionary!");
                            return null;
                        }

                        // Preserve the calendar SyncId if the local metadata exists
                        ItemMetadata meta;
                        // The metadata id is filled in only once and only in multi-calendar mode,
                        // so later events of this calendar can find it.
                        if ((!OnlyDefaultFolder) && (localItems[itemUri].CalMetadataId == null))
                        {
                            if (metadataStore.TryGetItem(calentry.SelfUri.Content, out meta))
                            {
                                localItems[itemUri].CalMetadataId = meta.ItemId;
                            }
                        }

                        break;
                    }
                }
            }
            else if (localItems[itemUri] == null)
            {
                // Placeholder branch: the event is fetched; a non-empty message counts as failure,
                // and null is returned.
                EventEntry eventEntry = googlePimSync.GetCalendarEvent(itemUri, ref message, ref nReturnCode);
                if (message.Length != 0)
                {
                    Log.WriteLog("GoogleCalendarProvider", Level.Info, MethodBase.GetCurrentMethod().Name + ", Cannot GetCalendarEvent with id: " + itemUri);
                    return null;
                }
                // An event updated on the server after its cached stamp is refused; an equal or
                // older stamp is accepted.
                if (eventEntry.Updated > localLastModificationTimesUtc[itemUri])
                {
                    Log.WriteLog("GoogleCalendarProvider", Level.Info,
                        MethodBase.GetCurrentMethod().Name + ", The event has been modified after filled in dictionary!");
                    return null;
                }

                if ((localItems[itemUri] == null) || (localItems[itemUri].CalMetadataId == null))
                {
                    CalendarRecord localCal = new CalendarRecord();
                    if (!GoogleCalendarConverter.GoogleCalendar2CalendarRecord(null, eventEntry, ref localCal))
                    {
                        SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot convert the GoogleEvent to an CalendarRecord!"));
                    }

                    // The event inherits the name, description, id, primary flag and metadata id
                    // of the last calendar record met before itemUri while enumerating localItems.
                    // This relies on each calendar having been added ahead of its events, as
                    // UpdateLocalItems does.
                    if (!OnlyDefaultFolder)
                    {
                        CalendarRecord preCal = null;
                        foreach (KeyValuePair<string, CalendarRecord> record in localItems)
                        {
                            if (record.Key == itemUri)
                            {
                                break;
                            }
                            if (record.Value != null && record.Value.OnlyCalName)
                            {
                                preCal = record.Value;
                            }
                        }

                        if (preCal != null)
                        {
                            localCal.CalName = preCal.CalName;
                            localCal.CalDesc = preCal.CalDesc;
                            localCal.CalID = preCal.CalID;
                            localCal.PrimaryCalendar = preCal.PrimaryCalendar;

                            ItemMetadata meta;
                            if (metadataStore.TryGetItem(preCal.CalID, out meta))
                            {
                                localCal.CalMetadataId = meta.ItemId;
                            }
                        }
                    }

                    // Replacing the placeholder means the next request for this URI returns the
                    // loaded record without another fetch.
                    localItems[itemUri] = localCal;
                }
            }
            return localItems[itemUri];
        }

        /// <summary>
        /// Writes record tc to the server and returns true with newLastWriteTimeUtc set to a server
        /// stamp, or false with errorCode set. New calendars and events are inserted, with
        /// exceptions written as occurrence updates or deletions. Changed calendars are updated,
        /// but the primary one is never written. Changed events are updated, or, if they carry
        /// exceptions, deleted and reinserted. An unchanged item keeps its cached stamp.
        /// </summary>
        protected override bool SaveLocalItem(ItemMetadata savingItem, CalendarRecord tc, out DateTime newLastWriteTimeUtc, ref int errorCode)
        {
            newLastWriteTimeUtc = DateTime.MinValue;

            // After one slow failure, every remaining save is rescheduled without contacting the
            // server.
            if (dataRequestTimeout)
            {
                errorCode = SyncErrorCode.OperationRescheduled;
                return false;
            }

            errorCode = SyncErrorCode.Success;
            CalendarEntry calEntry = new CalendarEntry();
            EventEntry eventEntry = new EventEntry();
            bool bNew = true;
            string message = "";
            int nReturnCode = 0;
            bool bFakeLast = false;
            bool bDirty = true;

            // Records the converter marked as having invalid exceptions are refused before any
            // server call.
            if (tc.IsRecurrenceExceptionInvalid)
            {
                errorCode = SyncErrorCode.UnsupportedDataOperation;
                return false;
            }

            DateTime operationTime;
            string oldRRule = string.Empty;

            string syncUri = savingItem.Uri;
            // Existing item: the server copy is checked against the cached stamp, a placeholder
            // record is loaded, and IsDirty decides whether anything needs writing.
            if (localItems.ContainsKey(syncUri))	// old item
            {
                bNew = false;

                if (tc.OnlyCalName)
                {
                    // The primary calendar is never renamed or updated; the cached stamp is
                    // reported as if the write had happened.
                    if (tc.PrimaryCalendar)
                    {
                        newLastWriteTimeUtc = localLastModificationTimesUtc[syncUri];
                        return true;
                    }

                    // If get calendar, the PIM has an editing on that calendar, return calendar dectionary directly
                    if (calendarFeed == null)
                    {
                        calendarFeed = googlePimSync.GetCalendars(ref message, ref nReturnCode);
                    }
                    if (nReturnCode != 0)
                    {
                        SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode), new Exception("<SaveLocalItem> " + message));
                    }
                    foreach (CalendarEntry calentry in calendarFeed.Entries)
                    {
                        if (calentry.SelfUri.Content == syncUri)
                        {
                            // A calendar changed on the server since caching makes the save return
                            // false while errorCode is still Success.
                            if (calentry.Updated != localLastModificationTimesUtc[syncUri])
                            {
                                Log.WriteLog("GoogleCalendarProvider", Level.Info,
                                    MethodBase.GetCurrentMethod().Name + ", The calendar has been modified after filled in dictionary!");
                                return false;
                            }

                            calEntry = calentry;
                            break;
                        }
                    }

                    if (calEntry == null)
                    {
                        Log.WriteLog("GoogleCalendarProvider", Level.Info,
                            MethodBase.GetCurrentMethod().Name + ", The calendar<" + tc.CalName + "> has been deleted in server!");
                        return false;
                    }
                }
                else
                {
                    eventEntry = googlePimSync.GetCalendarEvent(syncUri, ref message, ref nReturnCode);
                    if (message.Length != 0)
                    {
                        Log.WriteLog("GoogleCalendarProvider", Level.Info, 
                            MethodBase.GetCurrentMethod().Name + ", Cannot GetCalendarEvent with id: " + syncUri + ". " + message);
                        return false;
                    }
                    // A server event newer than the cached stamp means both sides changed, and the
                    // save fails with OperationFailure.
                    if (eventEntry.Updated > localLastModificationTimesUtc[syncUri])
                    {
                        errorCode = SyncErrorCode.OperationFailure;
                        return false;
                    }

                    // A placeholder is loaded and given its calendar's fields the same way as in
                    // GetLocalItem, so IsDirty compares against a full record.
                    if (localItems[syncUri] == null)
                    {
                        CalendarRecord localCal = new CalendarRecord();
                        if (!GoogleCalendarConverter.GoogleCalendar2CalendarRecord(null, eventEntry, ref localCal))
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot convert the GoogleEvent to an CalendarRecord!"));
                        }

                        if (!OnlyDefaultFolder)
                        {
                            CalendarRecord preCal = null;
                            foreach (KeyValuePair<string, CalendarRecord> record in localItems)
                            {
                                if (record.Key == syncUri)
                                {
                                    break;
                                }
                                if (record.Value.OnlyCalName)
                                {
                                    preCal = record.Value;
                                }
                            }

                            if (preCal != null)
                            {
                                localCal.CalName = preCal.CalName;
                                localCal.CalDesc = preCal.CalDesc;
                                localCal.CalID = preCal.CalID;
                                localCal.PrimaryCalendar = preCal.PrimaryCalendar;

                                ItemMetadata meta;
                                if (metadataStore.TryGetItem(preCal.CalID, out meta))
                                {
                                    localCal.CalMetadataId = meta.ItemId;
                                }
                            }
                        }

                        localItems[syncUri] = localCal;
                    }
                }

                try
                {
                    // If the comparison throws, the item is treated as changed so that the write
                    // still happens.
                    bDirty = GoogleCalendarConverter.IsDirty(localItems[syncUri], tc);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("GoogleCalendarProvider", Level.Error,
                        MethodBase.GetCurrentMethod().Name + ", Fail in IsDirty, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                    bDirty = true;
                }
            }

            bool bMappingChanged = false;
            string oldEntryId = string.Empty;
            // An existing event with exceptions is not patched: its server entry is deleted and a
            // fresh EventEntry is built, and the non-empty oldEntryId later sends it down the
            // reinsert path. bMappingChanged records that the server URI differs from the one in
            // metadata, which is then fixed at the end.
            if( (!bNew) && (tc.RecurrenceExceptions.Count > 0) )
            {
                oldEntryId = eventEntry.SelfUri.Content;
                if (oldEntryId != savingItem.Uri)
                {
                    bMappingChanged = true;
                }
                eventEntry.Delete();
                eventEntry = new EventEntry();
                bDirty = true;
            }
            
            // Fills calEntry or eventEntry from tc; a false result and a thrown error both end in
            // UnsupportedDataOperation.
            if( bDirty )	// modified item
            {
                try
                {
                    if( !GoogleCalendarConverter.CalendarRecord2GoogleCalendar(tc, ref calEntry, ref eventEntry) )
                    {
                        throw new Exception("Cannot convert the CalendarRecord to a Google Evevnt!");
                    }
                }
                catch ( Exception ex )
                {
                    Log.WriteLog("GoogleCalendarProvider", Level.Error,
                        MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2GoogleCalendar, Exception: "
                        + ex.Message + ", StackTrace: " + ex.StackTrace);

                    errorCode = SyncErrorCode.UnsupportedDataOperation;
                    return false;
                }
            }

            string calendarURI = string.Empty;
            if (bNew)
            {
                if (tc.OnlyCalName)
                {
                    // Each server write records its start time; see the two-minute rule at the
                    // failure check below.
                    operationTime = DateTime.Now;
                    calEntry = googlePimSync.InsertCalendar(calEntry, ref message, ref nReturnCode);
                    if (nReturnCode != 0)
                    {
                        Log.WriteLog("GoogleCalendarProvider", Level.Error, 
                            MethodBase.GetCurrentMethod().Name + ", Failed to add new event to Google: " + message);

                        // A failure that arrives more than two minutes after the request began
                        // counts as a timeout: a request started at 10:00:00 that fails at
                        // 10:02:30 is rescheduled and sets dataRequestTimeout, while one that
                        // fails at 10:00:05 reports the mapped library code.
                        if (operationTime.AddMinutes(2) < DateTime.Now)
                        {
                            errorCode = SyncErrorCode.OperationRescheduled;
                            dataRequestTimeout = true;
                        }
                        else
                        {
                            errorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                        }
                        return false;
                    }

                    // The metadata entry now points at the URI the server assigned.
                    savingItem.Uri = calEntry.SelfUri.Content;
                    newLastWriteTimeUtc = calEntry.Updated;
                }
                else
                {
                    // Get event id of calendar dectionary to identify which calendar the event belongs to
                    if (OnlyDefaultFolder)
                    {
                        // Just insert the default calendar to the FIRST (only one default) calendar.
                        if (calendarFeed == null)
                        {                           
                            calendarFeed = googlePimSync.GetCalendars(ref message, ref nReturnCode);
                        }
                        if (nReturnCode != 0)
                        {
                            SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode), new Exception("<SaveLocalItem> " + message));
                        }

                        // The first feed entry is taken as the default calendar.
                        foreach (CalendarEntry calentry in calendarFeed.Entries)
                        {
                            calendarURI = calentry.SelfUri.Content;
                            break;
                        }
                    }
                    else
                    {
                        // In multi-calendar mode the target calendar is found through the metadata
                        // id carried in CalMetadataId, and its metadata Uri is the calendar URI to
                        // insert into.
                        ItemMetadata pre = null;
                        if (!metadataStore.TryGetItem((SyncId)tc.CalMetadataId, out pre))
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot find the calendar in MetaData! Dictionary sequence error?"));
                        }
                        calendarURI = pre.Uri;
                    }

                    // The recurrence rule text is kept only so a failure log can show it.
                    oldRRule = (eventEntry.Recurrence == null) ? string.Empty 
                        : ( (eventEntry.Recurrence.Value == null) ? string.Empty : eventEntry.Recurrence.Value);

                    operationTime = DateTime.Now;
                    eventEntry = googlePimSync.InsertCalendarEvent(calendarURI, eventEntry, ref message, ref nReturnCode);
                    if( nReturnCode != 0 ) 
                    {
                        Log.WriteLog("GoogleCalendarProvider", Level.Error, 
                            MethodBase.GetCurrentMethod().Name + ", Failed to add new event to Google: "
                            + message + "\r\nThe rrule: " + oldRRule);

                        if (operationTime.AddMinutes(2) < DateTime.Now)
                        {
                            errorCode = SyncErrorCode.OperationRescheduled;
                            dataRequestTimeout = true;
                        }
                        else
                        {
                            errorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                        }
                        return false;
                    }

                    newLastWriteTimeUtc = eventEntry.Updated;
                    // Once the base series exists, each exception is applied to its occurrence on
                    // the server. The occurrence id is the base URI, "_", then either eight date
                    // digits for all-day events or the UTC start as yyyyMMddTHHmmssZ, so a timed
                    // occurrence at 14:30 UTC ends in T143000Z.
                    if (tc.RecurrenceExceptions.Count > 0)
                    {
                        string strBaseEventID = eventEntry.SelfUri.Content;

                        foreach (CalendarRecord.RecurrenceException re in tc.RecurrenceExceptions)
                        {
                            if (re.Deleted)
                            {
                                When eventTime = new When();
                                eventTime.AllDay = tc.AllDayEvent;
                                eventTime.StartTime = re.OriginalDateTime;

                                string exceptionEventID = string.Empty;
                                if (tc.AllDayEvent)
                                {
                                    exceptionEventID = strBaseEventID + "_" + re.OriginalDateTime.ToString("yyyyMMdd");
                                }
                                else
                                {
                                    exceptionEventID = strBaseEventID + "_" + re.OriginalDateTime.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                                }
                                EventEntry deletedCalEvent = googlePimSync.GetCalendarEvent(exceptionEventID, ref message, ref nReturnCode);
                                // A missing occurrence sets OperationFailure but does not stop the
                                // loop; the rest of the method still runs and returns false at the
                                // end.
                                if (nReturnCode != 0)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Info,
                                        MethodBase.GetCurrentMethod().Name + ", Failed to get occurrence event from Google: " + exceptionEventID + ", " + message);
                                    errorCode = SyncErrorCode.OperationFailure;
                                    continue;
                                }

                                // An occurrence that is already canceled is left alone. Otherwise
                                // it is linked to the base through OriginalEvent and deleted.
                                if (!deletedCalEvent.Status.Value.Equals("http://schemas.google.com/g/2005#event.canceled"))
                                {
                                    OriginalEvent originalEvent = new OriginalEvent();
                                    originalEvent.OriginalStartTime = eventTime;
                                    originalEvent.IdOriginal = eventEntry.EventId;
                                    originalEvent.Href = eventEntry.SelfUri.Content;
                                    deletedCalEvent.OriginalEvent = originalEvent;
                                    deletedCalEvent.Delete();

                                    // The write stamp follows the newest server response. When an
                                    // exception write does not move it forward, bFakeLast asks for
                                    // a fresh stamp afterwards; only the last exception processed
                                    // decides the flag.
                                    if (newLastWriteTimeUtc < deletedCalEvent.Updated)
                                    {
                                        newLastWriteTimeUtc = deletedCalEvent.Updated;
                                        bFakeLast = false;
                                    }
                                    else
                                    {
                                        bFakeLast = true;
                                    }
                                }
                            }
                            else
                            {
                                When eventTime = new When();
                                eventTime.AllDay = tc.AllDayEvent;
                                eventTime.StartTime = re.OriginalDateTime;

                                string exceptionEventID = string.Empty;
                                if (tc.AllDayEvent)
                                {
                                    exceptionEventID = strBaseEventID + "_" + re.OriginalDateTime.ToString("yyyyMMdd");
                                }
                                else
                                {
                                    exceptionEventID = strBaseEventID + "_" + re.OriginalDateTime.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                                }
                                EventEntry exceptionEvent = googlePimSync.GetCalendarEvent(exceptionEventID, ref message, ref nReturnCode);
                                if (nReturnCode != 0)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Info,
                                        MethodBase.GetCurrentMethod().Name + ", Failed to get occurrence event from Google: " + exceptionEventID + ", " + message);
                                    errorCode = SyncErrorCode.OperationFailure;
                                    continue;
                                }

                                // A changed occurrence is linked to the new base, filled from its
                                // exception record and updated on the server.
                                OriginalEvent originalEvent = new OriginalEvent();
                                originalEvent.OriginalStartTime = eventTime;
                                originalEvent.IdOriginal = eventEntry.EventId;
                                originalEvent.Href = eventEntry.SelfUri.Content;
                                exceptionEvent.OriginalEvent = originalEvent;
                                
                                try
                                {
                                    if (!GoogleCalendarConverter.CalendarRecord2GoogleCalendar(re.ExceptionCalendarRecord, ref calEntry, ref exceptionEvent))
                                    {
                                        throw new Exception("<SaveLocalItem> Cannot convert the CalendarRecord to a Google Evevnt!");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Error,
                                        MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2GoogleCalendar, Exception: "
                                        + ex.Message + ", StackTrace: " + ex.StackTrace);
                                    errorCode = SyncErrorCode.UnsupportedDataOperation;
                                    return false;
                                }

                                operationTime = DateTime.Now;
                                googlePimSync.UpdateCalendarEvent(exceptionEvent, ref message, ref nReturnCode);
                                if (nReturnCode != 0)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Error, 
                                        MethodBase.GetCurrentMethod().Name + ", Failed to update changed recurrence exception event to Google: " + message);

                                    if (operationTime.AddMinutes(2) < DateTime.Now)
                                    {
                                        errorCode = SyncErrorCode.OperationRescheduled;
                                        dataRequestTimeout = true;
                                    }
                                    else
                                    {
                                        errorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                                    }
                                    return false;
                                }

                                if (newLastWriteTimeUtc < exceptionEvent.Updated)
                                {
                                    newLastWriteTimeUtc = exceptionEvent.Updated;
                                    bFakeLast = false;
                                }
                                else
                                {
                                    bFakeLast = true;
                                }                                
                            }
                        }
                    }
                    // The metadata entry takes the new base event's URI.
                    savingItem.Uri = eventEntry.SelfUri.Content;
                }
            }
            else if (bDirty)
            {
                if (tc.OnlyCalName)
                {
                    // Due to the limitation of Calendar API, rename primaryCalendar will through exception.
                    if (tc.PrimaryCalendar)
                    {
                        // Even without a server write, a feed URI that differs from the metadata
                        // URI is copied into the metadata entry.
                        if (calEntry.SelfUri.Content != savingItem.Uri)
                        {
                            savingItem.Uri = calEntry.SelfUri.Content;                            
                        }
                        newLastWriteTimeUtc = calEntry.Updated;
                        return true;
                    }

                    operationTime = DateTime.Now;
                    calEntry = googlePimSync.UpdateCalendar(calEntry, ref message, ref nReturnCode);
                    if (nReturnCode != 0)
                    {
                        Log.WriteLog("GoogleCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + ", Failed to update the calendar to Google: " + message);
                        if (operationTime.AddMinutes(2) < DateTime.Now)
                        {
                            errorCode = SyncErrorCode.OperationRescheduled;
                            dataRequestTimeout = true;
                        }
                        else
                        {
                            errorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                        }
                        return false;
                    }
                    newLastWriteTimeUtc = calEntry.Updated;

                    // If the updated calendar came back under another URI, the metadata entry for
                    // that URI gets a new version and stamp, and the saving entry becomes a
                    // tombstone with an empty URI. Both are written to the store here.
                    if (calEntry.SelfUri.Content != savingItem.Uri)
                    {
                        ItemMetadata replicat;
                        if (!metadataStore.TryGetItem(calEntry.SelfUri.Content, out replicat))
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Dictionary and MetaData are mismatching! It is impossible!"));
                        }

                        replicat.ChangeVersion = new SyncVersion(0, tickCount);
                        replicat.LastWriteTimeUtc = newLastWriteTimeUtc;

                        savingItem.IsTombstone = true;
                        savingItem.Uri = string.Empty;
                        savingItem.ChangeVersion = new SyncVersion(0, tickCount);

                        metadataStore.SetItemInfo(replicat);
                        metadataStore.SetItemInfo(savingItem);
                    }
                }
                else
                {
                    // An empty oldEntryId means no exceptions were involved, so the event is
                    // updated in place.
                    if (string.IsNullOrEmpty(oldEntryId))
                    {
                        oldRRule = (eventEntry.Recurrence == null) ? string.Empty 
                            : ( (eventEntry.Recurrence.Value == null) ? string.Empty : eventEntry.Recurrence.Value);

                        operationTime = DateTime.Now;
                        googlePimSync.UpdateCalendarEvent(eventEntry, ref message, ref nReturnCode);
                        if (nReturnCode != 0)
                        {
                            Log.WriteLog("GoogleCalendarProvider", Level.Error, 
                                MethodBase.GetCurrentMethod().Name + ", Failed to update the calendar to Google: "
                                + message + "\r\nThe rrule: " + oldRRule);

                            if (operationTime.AddMinutes(2) < DateTime.Now)
                            {
                                errorCode = SyncErrorCode.OperationRescheduled;
                                dataRequestTimeout = true;
                            }
                            else
                            {
                                errorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                            }
                            return false;
                        }
                        newLastWriteTimeUtc = eventEntry.Updated;
                    }
                    else
                    {
                        // Get event id of calendar dectionary to identify which calendar the event belongs to
                        if (OnlyDefaultFolder && string.IsNullOrEmpty(calendarURI))
                        {
                            // Just insert the default calendar to the FIRST (only one default) calendar.
                            if (calendarFeed == null)
                            {
                                calendarFeed = googlePimSync.GetCalendars(ref message, ref nReturnCode);
                            }
                            if (nReturnCode != 0)
                            {
                                SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode), new Exception("<SaveLocalItem> " + message));
                            }

                            foreach (CalendarEntry calentry in calendarFeed.Entries)
                            {
                                calendarURI = calentry.SelfUri.Content;
                                break;
                            }
                        }
                        else
                        {
                            ItemMetadata pre = null;
                            if (!metadataStore.TryGetItem((SyncId)tc.CalMetadataId, out pre))
                            {
                                SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Cannot find the calendar in MetaData! Dictionary sequence error?"));
                            }
                            calendarURI = pre.Uri;
                        }

                        oldRRule = (eventEntry.Recurrence == null) ? string.Empty 
                            : ( (eventEntry.Recurrence.Value == null) ? string.Empty : eventEntry.Recurrence.Value);

                        operationTime = DateTime.Now;
                        // Reinserts the series whose old server entry was deleted above.
                        eventEntry = googlePimSync.InsertCalendarEvent(calendarURI, eventEntry, ref message, ref nReturnCode);
                        if (nReturnCode != 0)
                        {
                            Log.WriteLog("GoogleCalendarProvider", Level.Error, 
                                MethodBase.GetCurrentMethod().Name + ", [Deal with exceptions] Failed to add new event to Google: "
                                + message + "\r\nThe rrule: " + oldRRule);

                            if (operationTime.AddMinutes(2) < DateTime.Now)
                            {
                                errorCode = SyncErrorCode.OperationRescheduled;
                                dataRequestTimeout = true;
                            }
                            else
                            {
                                errorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                            }
                            return false;
                        }
                        newLastWriteTimeUtc = eventEntry.Updated;
                        string strBaseEventID = eventEntry.SelfUri.Content;
                        // When the URI mapping has not changed, the saving entry takes the new URI
                        // directly; otherwise the metadata swap below handles it.
                        if (!bMappingChanged)
                        {
                            savingItem.Uri = strBaseEventID;
                        }

                        foreach (CalendarRecord.RecurrenceException re in tc.RecurrenceExceptions)
                        {
                            if (re.Deleted)
                            {
                                #region To delete an exception event

                                When eventTime = new When();
                                eventTime.AllDay = tc.AllDayEvent;
                                eventTime.StartTime = re.OriginalDateTime;

                                string exceptionEventID = string.Empty;
                                if (tc.AllDayEvent)
                                {
                                    exceptionEventID = strBaseEventID + "_" + re.OriginalDateTime.ToString("yyyyMMdd");
                                }
                                else
                                {
                                    exceptionEventID = strBaseEventID + "_" + re.OriginalDateTime.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                                }
                                EventEntry deletedCalEvent = googlePimSync.GetCalendarEvent(exceptionEventID, ref message, ref nReturnCode);
                                // Return codes 2 and 14 are skipped without touching errorCode;
                                // any other failure is logged and marks OperationFailure.
                                if (nReturnCode == 2 || nReturnCode == 14)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Info,
                                        MethodBase.GetCurrentMethod().Name + ", Failed to get occurrence event from Google: " + exceptionEventID + ", " + message);
                                    continue;
                                }

                                if (nReturnCode != 0)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Info,
                                        MethodBase.GetCurrentMethod().Name + ", Failed to get occurrence event from Google: " + exceptionEventID + ", " + message);
                                    errorCode = SyncErrorCode.OperationFailure;
                                    continue;
                                }
                                
                                if (!deletedCalEvent.Status.Value.Equals("http://schemas.google.com/g/2005#event.canceled"))
                                {
                                    OriginalEvent originalEvent = new OriginalEvent();
                                    originalEvent.OriginalStartTime = eventTime;
                                    originalEvent.IdOriginal = eventEntry.EventId;
                                    originalEvent.Href = eventEntry.SelfUri.Content;
                                    deletedCalEvent.OriginalEvent = originalEvent;
                                    deletedCalEvent.Delete();

                                    if (newLastWriteTimeUtc < deletedCalEvent.Updated)
                                    {
                                        newLastWriteTimeUtc = deletedCalEvent.Updated;
                                        bFakeLast = false;
                                    }
                                    else
                                    {
                                        bFakeLast = true;
                                    }
                                }
                                
                                #endregion To delete an exception event
                            }
                            else
                            {
                                #region To insert|update|delete an exception event

                                When eventTime = new When();
                                eventTime.AllDay = tc.AllDayEvent;
                                eventTime.StartTime = re.OriginalDateTime;

                                string exceptionEventID = string.Empty;
                                if (tc.AllDayEvent)
                                {
                                    exceptionEventID = strBaseEventID + "_" + re.OriginalDateTime.ToString("yyyyMMdd");
                                }
                                else
                                {
                                    exceptionEventID = strBaseEventID + "_" + re.OriginalDateTime.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                                }
                                EventEntry exceptionCalEvent = googlePimSync.GetCalendarEvent(exceptionEventID, ref message, ref nReturnCode);
                                if (nReturnCode != 0)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Info,
                                        MethodBase.GetCurrentMethod().Name + ", Failed to get occurrence event from Google: " + exceptionEventID + ", " + message);
                                    errorCode = SyncErrorCode.OperationFailure;
                                    continue;
                                }

                                OriginalEvent originalEvent = new OriginalEvent();
                                originalEvent.OriginalStartTime = eventTime;
                                originalEvent.IdOriginal = eventEntry.EventId;
                                originalEvent.Href = eventEntry.SelfUri.Content;
                                exceptionCalEvent.OriginalEvent = originalEvent;


                                try
                                {
                                    if (!GoogleCalendarConverter.CalendarRecord2GoogleCalendar(re.ExceptionCalendarRecord, ref calEntry, ref exceptionCalEvent))
                                    {
                                        throw new Exception("<SaveLocalItem> Cannot convert the CalendarRecord to a Google Evevnt!");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Error, 
                                        MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2GoogleCalendar, Exception: " 
                                        + ex.Message + ", StackTrace: " + ex.StackTrace);
                                    errorCode = SyncErrorCode.UnsupportedDataOperation;
                                    return false;
                                }

                                operationTime = DateTime.Now;
                                googlePimSync.UpdateCalendarEvent(exceptionCalEvent, ref message, ref nReturnCode);
                                if (nReturnCode != 0)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Error, 
                                        MethodBase.GetCurrentMethod().Name + ", Failed to update changed recurrence exception event to Google: " + message);

                                    if (operationTime.AddMinutes(2) < DateTime.Now)
                                    {
                                        errorCode = SyncErrorCode.OperationRescheduled;
                                        dataRequestTimeout = true;
                                    }
                                    else
                                    {
                                        errorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                                    }
                                    return false;
                                }

                                if (newLastWriteTimeUtc < exceptionCalEvent.Updated)
                                {
                                    newLastWriteTimeUtc = exceptionCalEvent.Updated;
                                    bFakeLast = false;
                                }
                                else
                                {
                                    bFakeLast = true;
                                }

                                #endregion To insert|update|delete an exception event
                            }
                        }
                    }
                    // The metadata entry found under the old server URI is pointed at the
                    // reinserted series with a new version and stamp, and the saving entry becomes
                    // a tombstone with an empty URI.
                    if( bMappingChanged )
                    {
                        ItemMetadata replicat;
                        if (!metadataStore.TryGetItem(oldEntryId, out replicat))
                        {
                            SendErrorReport(this, SyncErrorCode.OperationFailure, new Exception("Dictionary and MetaData are mismatching! It is impossible!"));
                        }
                        replicat.Uri = eventEntry.SelfUri.Content;
                        replicat.ChangeVersion = new SyncVersion(0, tickCount);
                        replicat.LastWriteTimeUtc = newLastWriteTimeUtc;

                        savingItem.IsTombstone = true;
                        savingItem.Uri = string.Empty;
                        savingItem.ChangeVersion = new SyncVersion(0, tickCount);

                        metadataStore.SetItemInfo(replicat);
                        metadataStore.SetItemInfo(savingItem);
                    }
                }
            }
            else
            {
                // No change was needed, so the cached stamp is reported.
                newLastWriteTimeUtc = localLastModificationTimesUtc[syncUri];
            }

            // When the final exception write did not move the stamp forward, a one-hour event
            // titled "fake" starting now is inserted into the target calendar, or the first
            // calendar if none was chosen. It is then deleted, and its Updated stamp becomes the
            // write time. If the insert fails, DateTime.Now is used instead.
            if( bFakeLast )	// fulfill last sync time requirement
            {
                if (string.IsNullOrEmpty(calendarURI))
                {
                    if (calendarFeed == null)
                    {
                        calendarFeed = googlePimSync.GetCalendars(ref message, ref nReturnCode);
                    }
                    if (nReturnCode != 0)
                    {
                        SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode), new Exception("<SaveLocalItem> " + message));
                    }

                    foreach (CalendarEntry calentry in calendarFeed.Entries)
                    {
                        calendarURI = calentry.SelfUri.Content;
                        break;
                    }
                }

                EventEntry fakeCalEvent = new EventEntry();
                fakeCalEvent.Title.Text = "fake";
                fakeCalEvent.Recurrence = null;
                When eventTime = new When();
                eventTime.AllDay = false;
                eventTime.StartTime = DateTime.UtcNow;
                eventTime.EndTime = DateTime.UtcNow.AddHours(1);
                fakeCalEvent.Times.Add(eventTime);
                fakeCalEvent = googlePimSync.InsertCalendarEvent(calendarURI, fakeCalEvent, ref message, ref nReturnCode);
                if (nReturnCode != 0)
                {
                    Log.WriteLog("GoogleCalendarProvider", Level.Error, 
                        MethodBase.GetCurrentMethod().Name + ", Failed to add fake event to Google: " + message + ", use DateTime.Now as newLastWriteTimeUtc.");
                    newLastWriteTimeUtc = DateTime.Now;
                }
                else
                {
                    fakeCalEvent.Delete();
                    newLastWriteTimeUtc = fakeCalEvent.Updated;
                }
            }

            // Records the written calendar or event URI.
            if (tc.OnlyCalName)
            {
                modifiedItems.Add(calEntry.SelfUri.Content);
            }
            else
            {
                modifiedItems.Add(eventEntry.SelfUri.Content);
            }
            
            // Skipped occurrence fetches leave errorCode set, so the save reports failure even
            // though the base writes went through.
            if (errorCode != SyncErrorCode.Success)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes a cached calendar or event on the server. A calendar is deleted only if the feed
        /// entry still carries the cached stamp, and returns false with Success otherwise. For an
        /// event, return codes 2 and 14 count as already gone and give true. Other fetch errors, or
        /// a server copy newer than the cached stamp, give OperationFailure. itemUri must be a key
        /// in localLastModificationTimesUtc.
        /// </summary>
        protected override bool DeleteLocalItem(string itemUri, ref int errorCode)
        {
            errorCode = SyncErrorCode.Success;
            string message = "";
            int nReturnCode = 0;

            if (calendarFeed == null)
            {
                calendarFeed = googlePimSync.GetCalendars(ref message, ref nReturnCode);
            }
            if (nReturnCode != 0)
            {
                SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode), new Exception("<DeleteLocalItem> " + message));
            }
            CalendarEntry calEntry = null;
            foreach (CalendarEntry calentry in calendarFeed.Entries)
            {
                if (calentry.SelfUri.Content == itemUri)
                {
                    calEntry = calentry;
                    break;
                }
            }
            if (calEntry != null)
            {
                if (calEntry.Updated != localLastModificationTimesUtc[itemUri])
                {
                    return false;
                }
                calEntry.Delete();
            }
            else
            {
                EventEntry eventEntry = googlePimSync.GetCalendarEvent(itemUri, ref message, ref nReturnCode);
                if (nReturnCode == 2 || nReturnCode == 14)
                {
                    return true;
                }
                if (nReturnCode != 0)
                {
                    SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode), new Exception("<DeleteLocalItem> Failed to Get the event from Google: " + message));
                    errorCode = SyncErrorCode.OperationFailure;
                    return false;
                }

                if (eventEntry.Updated > localLastModificationTimesUtc[itemUri])
                {
                    errorCode = SyncErrorCode.OperationFailure;
                    return false;
                }
                eventEntry.Delete();
            }
            return true;
        }

        /// <summary>
        /// Writes a batch in phases. Items are first sorted into a query batch, for placeholders to
        /// fetch and compare, and a write batch for creates, updates and deletes. The query results
        /// are converted, and changed ones move to the write batch. The write batch then runs and
        /// stamps are recorded. Old entries of recreated series are deleted. Last, the exception
        /// occurrences of each recreated or new series are written in chunks through
        /// ProcessExceptionBatch.
        /// </summary>
        protected override bool UpdateLocalBatchItems(List<UpdateItem> updateItems)
        {
            if (dataRequestTimeout)
            {
                foreach (UpdateItem item in updateItems)
                {
                    item.ErrorCode = SyncErrorCode.OperationRescheduled;
                }
                return false;
            }

            // dicUpdateItems finds each input item by its original URI; dicNeedCheckResult holds
            // series whose exceptions still need writing; dicUpdatedSuccess holds existing series
            // recreated as new entries, whose old entries are deleted afterwards.
            Dictionary<string, UpdateItem> dicUpdateItems = new Dictionary<string, UpdateItem>();
            Dictionary<string, UpdateItem> dicNeedCheckResult = new Dictionary<string, UpdateItem>();
            Dictionary<string, UpdateItem> dicUpdatedSuccess = new Dictionary<string, UpdateItem>();

            // These ID lists run in step with the batch lists: the i-th URI belongs to the i-th
            // request, and results are matched back by that same position.
            List<string> createOrUpdateLocalID = new List<string>();
            List<string> deleteLocalID = new List<string>();

            List<CGoogleCalEvent> lstGoogleQueryBatch = new List<CGoogleCalEvent>();
            List<CGoogleCalEvent> lstGoogleCreateOrUpdateBatch = new List<CGoogleCalEvent>();
            List<CGoogleCalEvent> lstGoogleBatch = null;
            string message = null;
            int nReturnCode = 0;
            DateTime operationTime = DateTime.MinValue;

            // Go through the input updateItems
            foreach (UpdateItem item in updateItems)
            {
                string syncUri = item.Item.Uri;
                // The batch must not hold two items with the same URI, since Dictionary.Add would
                // throw.
                dicUpdateItems.Add(syncUri, item);

                bool bSyncUriExisted = false;
                bool bNotNullValueSyncUriExisted = false;
                if (item.Data != null && item.Data.IsRecurrenceExceptionInvalid)
                {
                    dicUpdateItems[syncUri].ErrorCode = SyncErrorCode.UnsupportedDataOperation;
                    continue;
                }

                if (localItems.ContainsKey(syncUri))
                {
                    bSyncUriExisted = true;
                    if (localItems[syncUri] != null)
                    {
                        bNotNullValueSyncUriExisted = true;
                    }
                }

                switch (item.Kind)
                {
                    case SyncChangeKind.Create:
                        // Create for a URI not in the cache: calendars are inserted at once,
                        // outside the batch, and events are queued as creates.
                        if (!bSyncUriExisted)
                        {
                            if (item.Data.OnlyCalName)
                            {
                                if (item.Data.PrimaryCalendar)
                                {
                                    dicUpdateItems[syncUri].LastWriteTimeUtc = localLastModificationTimesUtc[syncUri];
                                    continue;
                                }

                                CalendarEntry calEntry = new CalendarEntry();
                                EventEntry eventEntry = new EventEntry();
                                operationTime = DateTime.Now;
                                if (!GoogleCalendarConverter.CalendarRecord2GoogleCalendar(item.Data, ref calEntry, ref eventEntry))
                                {
                                    throw new Exception("Cannot convert the CalendarRecord to a CGoogleCalEvent!");
                                }

                                calEntry = googlePimSync.InsertCalendar(calEntry, ref message, ref nReturnCode);
                                if (nReturnCode != 0)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Error, MethodBase.GetCurrentMethod().Name + 
                                        ", Failed to add new calendar to Google: " + message);

                                    // Same two-minute rule as in SaveLocalItem, applied to one
                                    // item's ErrorCode.
                                    if (operationTime.AddMinutes(2) < DateTime.Now)
                                    {
                                        dicUpdateItems[syncUri].ErrorCode = SyncErrorCode.OperationRescheduled;
                                        dataRequestTimeout = true;
                                    }
                                    else
                                    {
                                        dicUpdateItems[syncUri].ErrorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                                    }
                                    continue;
                                }

                                dicUpdateItems[syncUri].Item.Uri = calEntry.SelfUri.Content;
                                dicUpdateItems[syncUri].LastWriteTimeUtc = calEntry.Updated;
                            }
                            else
                            {
                                CalendarEntry calEntry = new CalendarEntry();
                                CGoogleCalEvent googleCalEvent = new CGoogleCalEvent();
                                try
                                {
                                    if (!GoogleCalendarConverter.CalendarRecord2GoogleCalendar(item.Data, ref calEntry, ref googleCalEvent.m_EventEntry))
                                    {
                                        throw new Exception("Cannot convert the CalendarRecord to a CGoogleCalEvent!");
                                    }
                                    googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_CREATE_ENTRY;

                                    lstGoogleCreateOrUpdateBatch.Add(googleCalEvent);
                                    createOrUpdateLocalID.Add(syncUri);

                                    // A new series with exceptions is also listed for the
                                    // exception phase at the end.
                                    if (CheckSpecialCaseEvent(item.Data, googleCalEvent.m_EventEntry))
                                    {
                                        dicNeedCheckResult.Add(syncUri, item);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLog("GoogleCalendarProvider", Level.Error,
                                        MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2GoogleCalendar, Exception: "
                                        + ex.Message + ", StackTrace: " + ex.StackTrace);
                                    dicUpdateItems[syncUri].ErrorCode = SyncErrorCode.UnsupportedDataOperation;
                                }
                            }
                        }
                        else
                        {
                            // Create for a URI already cached is handled as an update. Calendars
                            // are skipped. A series without exceptions that IsDirty finds
                            // unchanged keeps its cached stamp and is not sent.
                            if (bNotNullValueSyncUriExisted)
                            {
                                if (item.Data.OnlyCalName)
                                {
                                    continue;
                                }

                                if (item.Data.RecurrenceExceptions.Count == 0)
                                {
                                    // Compare the input content and the local cache.
                                    try
                                    {
                                        if (!GoogleCalendarConverter.IsDirty(localItems[syncUri], item.Data))
                                        {
                                            item.LastWriteTimeUtc = localLastModificationTimesUtc[syncUri];
                                            modifiedItems.Add(item.Item.Uri);
                                            continue;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLog("GoogleCalendarProvider", Level.Error,
                                            MethodBase.GetCurrentMethod().Name + ", Fail in IsDirty, Exception: " + ex.Message + "\r\nStackTrace: " + ex.StackTrace);
                                    }
                                }

                                CGoogleCalEvent googleCalEvent = new CGoogleCalEvent();
                                try
                                {
                                    CalendarEntry calEntry = new CalendarEntry();
                                    if (!GoogleCalendarConverter.CalendarRecord2GoogleCalendar(item.Data, ref calEntry, ref googleCalEvent.m_EventEntry))
                                    {
                                        throw new Exception("Cannot convert the CalendarRecord to a CGoogleCalEvent!");
                                    }

                                    // A series with exceptions is recreated as a new entry and
                                    // listed for the old-entry delete and the exception phase. Any
                                    // other event is updated in place, with the "*" Etag so the
                                    // update is not tied to one server version.
                                    if (CheckSpecialCaseEvent(item.Data, googleCalEvent.m_EventEntry))
                                    {
                                        googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_CREATE_ENTRY;
                                        dicNeedCheckResult.Add(syncUri, item);
                                        dicUpdatedSuccess.Add(syncUri, item);
                                    }
                                    else
                                    {
                                        googleCalEvent.m_EventEntry.SelfUri = new AtomUri(syncUri);
                                        googleCalEvent.m_EventEntry.Id = new AtomId(syncUri);
                                        googleCalEvent.m_EventEntry.Etag = "*";
                                        googleCalEvent.m_EventEntry.Service = googlePimSync.m_CalendarService;
                                        googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_UPDATE_ENTRY;
                                    }
                                }

                                catch (Exception ex)
                                {
                                    Log.WriteLog("GoogleCalendarProvider.cs", Level.Error,
                                        MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2GoogleCalendar, Exception: "
                                        + ex.Message + ", StackTrace: " + ex.StackTrace);
                                    dicUpdateItems[syncUri].ErrorCode = SyncErrorCode.UnsupportedDataOperation;
                                    continue;
                                }
                                lstGoogleCreateOrUpdateBatch.Add(googleCalEvent);
                                createOrUpdateLocalID.Add(syncUri);
                            }
                            else
                            {
                                // Placeholder record: a series with exceptions takes the same
                                // recreate path, and any other event is queued for the query batch
                                // so its server copy can be read and compared first.
                                if (item.Data.OnlyCalName)
                                {
                                    continue;
                                }

                                CGoogleCalEvent googleCalEvent = new CGoogleCalEvent();
                                if (CheckSpecialCaseEvent(item.Data, googleCalEvent.m_EventEntry))
                                {
                                    try
                                    {
                                        CalendarEntry calEntry = new CalendarEntry();
                                        if (!GoogleCalendarConverter.CalendarRecord2GoogleCalendar(item.Data, ref calEntry, ref googleCalEvent.m_EventEntry))
                                        {
                                            throw new Exception("Cannot convert the CalendarRecord to a CGoogleCalEvent!");
                                        }

                                        googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_CREATE_ENTRY;
                                        lstGoogleCreateOrUpdateBatch.Add(googleCalEvent);
                                        createOrUpdateLocalID.Add(syncUri);

                                        dicNeedCheckResult.Add(syncUri, item);
                                        dicUpdatedSuccess.Add(syncUri, item);
                                    }

                                    catch (Exception ex)
                                    {
                                        Log.WriteLog("GoogleCalendarProvider", Level.Error,
                                            MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2GoogleCalendar, Exception: "
                                            + ex.Message + ", StackTrace: " + ex.StackTrace);
                                        dicUpdateItems[syncUri].ErrorCode = SyncErrorCode.UnsupportedDataOperation;
                                    }
                                }
                                else
                                {
                                    googleCalEvent.m_EventEntry.SelfUri = new AtomUri(syncUri);
                                    googleCalEvent.m_EventEntry.Id = new AtomId(syncUri);
                                    googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_INSERT_CANCEL;
                                    lstGoogleQueryBatch.Add(googleCalEvent);
                                    deleteLocalID.Add(syncUri);
                                }
                            }
                        }
                        break;
                    // Deleting an item that is not cached is refused. Calendar URIs are skipped,
                    // and events are queued as deletes with the "*" Etag.
                    case SyncChangeKind.Delete:
                        if (!bSyncUriExisted)
                        {
                            dicUpdateItems[syncUri].ErrorCode = SyncErrorCode.UnsupportedDataOperation;
                        }
                        else
                        {
                            if (syncUri.IndexOf(CALENDAR_KEY) < 0)
                            {
                                CGoogleCalEvent googleCalEvent = new CGoogleCalEvent();
                                googleCalEvent.m_EventEntry.SelfUri = new AtomUri(syncUri);
                                googleCalEvent.m_EventEntry.Id = new AtomId(syncUri);
                                googleCalEvent.m_EventEntry.Etag = "*";
                                googleCalEvent.m_EventEntry.Service = googlePimSync.m_CalendarService;
                                googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_DELETE_ENTRY;
                                lstGoogleCreateOrUpdateBatch.Add(googleCalEvent);
                                createOrUpdateLocalID.Add(syncUri);
                            }
                        }
                        break;
                }
            }

            // Post query request
            if (lstGoogleQueryBatch.Count > 0)
            {
                operationTime = DateTime.Now;
                lstGoogleBatch = googlePimSync.CalEventsBatch(lstGoogleQueryBatch, ref message, ref nReturnCode);
                if (nReturnCode != 0)
                {
                    if (operationTime.AddMinutes(2) < DateTime.Now)
                    {
                        nReturnCode = SyncErrorCode.OperationRescheduled;
                        dataRequestTimeout = true;
                    }
                    else
                    {
                        nReturnCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                    }

                    foreach (UpdateItem item in updateItems)
                    {
                        item.ErrorCode = nReturnCode;
                    }

                    return false;
                }

                // Results are paired with deleteLocalID by position, which relies on the returned
                // list being in request order.
                for (int i = 0; i < lstGoogleBatch.Count; i++)
                {
                    CGoogleCalEvent googleCalEvent = lstGoogleBatch[i];
                    string syncUri = deleteLocalID[i];

                    nReturnCode = googleCalEvent.m_nReturnCode;

                    if (nReturnCode != 0)
                    {
                        dicUpdateItems[syncUri].ErrorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                    }
                    else
                    {
                        bool bDirty = true;

                        try
                        {
                            // Compare the input content and the local cache
                            CalendarEntry calEntry = new CalendarEntry();
                            // This overload converts the record onto the fetched server entry and
                            // reports through bDirty whether anything changed; unchanged items
                            // keep their cached stamp and are not written.
                            if (!GoogleCalendarConverter.CalendarRecord2GoogleCalendar(dicUpdateItems[syncUri].Data, ref calEntry, ref googleCalEvent.m_EventEntry, out bDirty))
                            {
                                throw new Exception("Cannot convert the CalendarRecord to a CGoogleCalEvent!");
                            }
                            if (!bDirty)
                            {
                                dicUpdateItems[syncUri].LastWriteTimeUtc = localLastModificationTimesUtc[syncUri];
                                modifiedItems.Add(dicUpdateItems[syncUri].Item.Uri);
                                continue;
                            }

                            googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_UPDATE_ENTRY;
                            lstGoogleCreateOrUpdateBatch.Add(googleCalEvent);
                            createOrUpdateLocalID.Add(syncUri);
                        }

                        catch (Exception ex)
                        {
                            Log.WriteLog("GoogleCalendarProvider.cs", Level.Error,
                                MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2GoogleCalendar, Exception: "
                                + ex.Message + ", StackTrace: " + ex.StackTrace);
                            dicUpdateItems[syncUri].ErrorCode = SyncErrorCode.UnsupportedDataOperation;
                        }
                    }
                }
                lstGoogleQueryBatch.Clear();
                deleteLocalID.Clear();
                lstGoogleBatch.Clear();
            }

            // Post create, update and delete request
            lstGoogleQueryBatch = new List<CGoogleCalEvent>();
            deleteLocalID = new List<string>();
            lstGoogleBatch = new List<CGoogleCalEvent>();
            // Runs the creates, updates and deletes as one batch, with the same whole-batch
            // failure handling as the query batch.
            if (lstGoogleCreateOrUpdateBatch.Count > 0)
            {
                operationTime = DateTime.Now;
                lstGoogleBatch = googlePimSync.CalEventsBatch(lstGoogleCreateOrUpdateBatch, ref message, ref nReturnCode);
                if (nReturnCode != 0)
                {
                    if (operationTime.AddMinutes(2) < DateTime.Now)
                    {
                        nReturnCode = SyncErrorCode.OperationRescheduled;
                        dataRequestTimeout = true;
                    }
                    else
                    {
                        nReturnCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                    }

                    foreach (UpdateItem item in updateItems)
                    {
                        item.ErrorCode = nReturnCode;
                    }

                    return false;
                }
                DateTime latestModified = DateTime.MinValue;
                for (int i = 0; i < lstGoogleBatch.Count; i++)
                {
                    CGoogleCalEvent googleCalEvent = lstGoogleBatch[i];
                    latestModified = DateTime.MinValue;
                    string syncUri = createOrUpdateLocalID[i];

                    nReturnCode = googleCalEvent.m_nReturnCode;

                    if (nReturnCode != 0)
                    {
                        dicUpdateItems[syncUri].ErrorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                    }
                    else
                    {
                        latestModified = googleCalEvent.m_EventEntry.Updated;

                        nReturnCode = ERR_SUCCESS;

                        // A created entry replaces the item's URI with the one the server
                        // assigned; the dictionaries stay keyed by the old URI.
                        if (googleCalEvent.m_OperateType == ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_CREATE_ENTRY)
                        {
                            dicUpdateItems[syncUri].Item.Uri = googleCalEvent.m_EventEntry.SelfUri.Content;
                        }

                        dicUpdateItems[syncUri].ErrorCode = nReturnCode;
                        dicUpdateItems[syncUri].LastWriteTimeUtc = latestModified;

                        // Deletes are not added to modifiedItems.
                        if (googleCalEvent.m_OperateType == ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_CREATE_ENTRY ||
                            googleCalEvent.m_OperateType == ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_UPDATE_ENTRY)
                        {
                            modifiedItems.Add(googleCalEvent.m_EventEntry.SelfUri.Content);
                        }
                    }
                }
                lstGoogleCreateOrUpdateBatch.Clear();
                createOrUpdateLocalID.Clear();
                lstGoogleBatch.Clear();
            }

            // Fake update
            lstGoogleCreateOrUpdateBatch = new List<CGoogleCalEvent>();
            createOrUpdateLocalID = new List<string>();
            lstGoogleBatch = new List<CGoogleCalEvent>();
            // Deletes the old server entries of existing series that were recreated, keyed by
            // their old URI. The delete response's stamp becomes the item's write time.
            foreach (KeyValuePair<string, UpdateItem> item in dicUpdatedSuccess)
            {
                if (item.Value.ErrorCode == ERR_SUCCESS)
                {
                    CGoogleCalEvent googleCalEvent = new CGoogleCalEvent();
                    googleCalEvent.m_EventEntry.SelfUri = new AtomUri(item.Key);
                    googleCalEvent.m_EventEntry.Id = new AtomId(item.Key);
                    googleCalEvent.m_EventEntry.Etag = "*";
                    googleCalEvent.m_EventEntry.Service = googlePimSync.m_CalendarService;
                    googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_DELETE_ENTRY;
                    lstGoogleCreateOrUpdateBatch.Add(googleCalEvent);
                    createOrUpdateLocalID.Add(item.Key);
                }
            }
            if (lstGoogleCreateOrUpdateBatch.Count > 0)
            {
                operationTime = DateTime.Now;
                lstGoogleBatch = googlePimSync.CalEventsBatch(lstGoogleCreateOrUpdateBatch, ref message, ref nReturnCode);
                if (nReturnCode != 0)
                {
                    if (operationTime.AddMinutes(2) < DateTime.Now)
                    {
                        nReturnCode = SyncErrorCode.OperationRescheduled;
                        dataRequestTimeout = true;
                    }
                    else
                    {
                        nReturnCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                    }

                    foreach (KeyValuePair<string, UpdateItem> item in dicUpdatedSuccess)
                    {
                        item.Value.ErrorCode = nReturnCode;
                    }

                    return false;
                }
                DateTime latestModified = DateTime.MinValue;
                for (int i = 0; i < lstGoogleBatch.Count; i++)
                {
                    CGoogleCalEvent googleCalEvent = lstGoogleBatch[i];
                    latestModified = DateTime.MinValue;
                    string syncUri = createOrUpdateLocalID[i];

                    nReturnCode = googleCalEvent.m_nReturnCode;

                    if (nReturnCode != 0)
                    {
                        dicUpdateItems[syncUri].ErrorCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode); ;
                    }
                    else
                    {
                        latestModified = googleCalEvent.m_EventEntry.Updated;

                        nReturnCode = ERR_SUCCESS;

                        dicUpdateItems[syncUri].ErrorCode = nReturnCode;
                        dicUpdateItems[syncUri].LastWriteTimeUtc = latestModified;
                    }
                }
                lstGoogleCreateOrUpdateBatch.Clear();
                createOrUpdateLocalID.Clear();
                lstGoogleBatch.Clear();
            }

            lstGoogleCreateOrUpdateBatch = new List<CGoogleCalEvent>();
            createOrUpdateLocalID = new List<string>();
            lstGoogleBatch = new List<CGoogleCalEvent>();
            Dictionary<string, CalendarRecord> dctBatchExcepEvent = new Dictionary<string, CalendarRecord>();
            // For each series whose base write succeeded, builds occurrence requests from the
            // item's new URI using the same id scheme as SaveLocalItem. Deletions go to the front
            // of the batch; changed occurrences are queued as fetches, and their records are kept
            // in dctBatchExcepEvent under the occurrence id.
            foreach (KeyValuePair<string, UpdateItem> item in dicNeedCheckResult)
            {
                if (item.Value.ErrorCode == ERR_SUCCESS)
                {
                    string syncUri = item.Value.Item.Uri;
                    CalendarRecord calendarRecord = item.Value.Data;
                    dctBatchExcepEvent.Clear();
                    // The series stamp starts at the base write time and can only be raised by the
                    // exception writes.
                    DateTime latestModifiedOfBatch = item.Value.LastWriteTimeUtc;
                    foreach (CalendarRecord.RecurrenceException re in calendarRecord.RecurrenceExceptions)
                    {
                        CGoogleCalEvent googleCalEvent = new CGoogleCalEvent();

                        if (re.Deleted)
                        {
                            #region for delete exception events

                            When eventTime = new When();
                            eventTime.AllDay = calendarRecord.AllDayEvent;
                            eventTime.StartTime = re.OriginalDateTime;

                            string exceptionEventID = string.Empty;
                            if (calendarRecord.AllDayEvent)
                            {
                                exceptionEventID = syncUri + "_" + re.OriginalDateTime.ToString("yyyyMMdd");
                            }
                            else
                            {
                                exceptionEventID = syncUri + "_" + re.OriginalDateTime.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                            }
                            googleCalEvent.m_EventEntry.SelfUri = new AtomUri(exceptionEventID);
                            googleCalEvent.m_EventEntry.Id = new AtomId(exceptionEventID);
                            googleCalEvent.m_EventEntry.Etag = "*";
                            googleCalEvent.m_EventEntry.Service = googlePimSync.m_CalendarService;
                            googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_DELETE_ENTRY;
                            lstGoogleQueryBatch.Insert(0, googleCalEvent);
                            #endregion
                        }
                        else
                        {
                            #region for create or edit exception events

                            When eventTime = new When();
                            eventTime.AllDay = calendarRecord.AllDayEvent;
                            eventTime.StartTime = re.OriginalDateTime;

                            string exceptionEventID = string.Empty;
                            if (calendarRecord.AllDayEvent)
                            {
                                exceptionEventID = syncUri + "_" + re.OriginalDateTime.ToString("yyyyMMdd");
                            }
                            else
                            {
                                exceptionEventID = syncUri + "_" + re.OriginalDateTime.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
                            }

                            googleCalEvent.m_EventEntry.SelfUri = new AtomUri(exceptionEventID);
                            googleCalEvent.m_EventEntry.Id = new AtomId(exceptionEventID);
                            googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_INSERT_CANCEL;
                            lstGoogleQueryBatch.Add(googleCalEvent);
                            dctBatchExcepEvent.Add(exceptionEventID, re.ExceptionCalendarRecord);
                            #endregion

                        }

                        // Flushes a full chunk. The dictionary of occurrence records is cleared
                        // only per series, so it still holds earlier chunks' entries.
                        if (lstGoogleQueryBatch.Count >= nMaxBatchNum)
                        {
                            bool bReturn = ProcessExceptionBatch(lstGoogleQueryBatch, dctBatchExcepEvent, ref latestModifiedOfBatch, ref nReturnCode);
                            lstGoogleQueryBatch.Clear();
                            // A failed chunk marks the series. A reschedule ends the whole method;
                            // any other failure stops this series' remaining exceptions.
                            if (!bReturn)
                            {
                                dicUpdateItems[item.Key].ErrorCode = nReturnCode;
                                if (SyncErrorCode.OperationRescheduled == nReturnCode)
                                {
                                    return false;
                                }
                                break;
                            }
                        }
                    }

                    // Execute the rest exception events if any
                    if (lstGoogleQueryBatch.Count > 0)
                    {
                        bool bReturn = ProcessExceptionBatch(lstGoogleQueryBatch, dctBatchExcepEvent, ref latestModifiedOfBatch, ref nReturnCode);
                        lstGoogleQueryBatch.Clear();

                        if (!bReturn)
                        {
                            dicUpdateItems[item.Key].ErrorCode = nReturnCode;
                            if (SyncErrorCode.OperationRescheduled == nReturnCode)
                            {
                                return false;
                            }
                            // This break leaves the loop over dicNeedCheckResult, so series after
                            // this one get no exception writes.
                            break;
                        }
                    }

                    if (latestModifiedOfBatch > DateTime.MinValue)
                    {
                        dicUpdateItems[item.Key].LastWriteTimeUtc = latestModifiedOfBatch;
                    }
                    // The series takes the code left by its last ProcessExceptionBatch call.
                    dicUpdateItems[item.Key].ErrorCode = nReturnCode;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true exactly when tc has at least one recurrence exception. Such series are
        /// written as a base entry plus separate occurrence entries, so callers route them to the
        /// recreate-and-exception path.
        /// </summary>
        public bool CheckSpecialCaseEvent(CalendarRecord tc, EventEntry eventEntry)
        {
            // Special case that must be completed with two rights, occurrence event and exception entry.
            if (tc.RecurrenceExceptions.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies one chunk of occurrence requests in two server batches. The first batch runs the
        /// deletions and fetches the occurrences to change. Fetched occurrences are filled from
        /// their records in dctBatchExcepEvent and sent as updates in the second batch.
        /// newLastWriteTimeUtc is raised to the newest stamp returned. Returns false with
        /// nReturnCode set on a batch failure, or on the first failed update.
        /// </summary>
        public bool ProcessExceptionBatch(List<CGoogleCalEvent> lstQueryBatchGoogleCalEvent,
            Dictionary<string, CalendarRecord> dctBatchExcepEvent, ref DateTime newLastWriteTimeUtc, ref int nReturnCode)
        {
            // Start time for the two-minute rule applied to the first batch.
            DateTime operationTime = DateTime.Now;
            List<CGoogleCalEvent> lstUpdateWriteBatchGoogleCalEvent = new List<CGoogleCalEvent>();
            List<CGoogleCalEvent> lstBatchGoogleCalEvent = null;
            string stMessage = string.Empty;
            nReturnCode = 0;
            CGoogleCalEvent googleCalEvent = new CGoogleCalEvent();
            bool bFake = false;
            // Query the event entry, for preparation of update.
            lstBatchGoogleCalEvent = googlePimSync.CalEventsBatch(lstQueryBatchGoogleCalEvent, ref stMessage, ref nReturnCode);
            if (nReturnCode != 0)
            {
                if (operationTime.AddMinutes(2) < DateTime.Now)
                {
                    nReturnCode = SyncErrorCode.OperationRescheduled;
                    dataRequestTimeout = true;
                }
                else
                {
                    nReturnCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                }
                return false;
            }
            for (int i = 0; i < lstBatchGoogleCalEvent.Count; i++)
            {
                googleCalEvent = lstBatchGoogleCalEvent[i];
                // Deletion results only move the stamp and are not converted; their own return
                // codes are not checked here.
                if (googleCalEvent.m_OperateType == ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_DELETE_ENTRY)
                {
                    if (googleCalEvent.m_EventEntry.Updated > newLastWriteTimeUtc)
                    {
                        newLastWriteTimeUtc = googleCalEvent.m_EventEntry.Updated;
                        bFake = false;
                    }
                    else
                    {
                        bFake = true;
                    }
                    continue;
                }
                if (googleCalEvent.m_nReturnCode == 0)
                {
                    try
                    {
                        string syncUri = googleCalEvent.m_EventEntry.SelfUri.Content;
                        CalendarEntry calendarEntry = new CalendarEntry();
                        // The fetched occurrence is found in the dictionary by the self URI it
                        // returned with. A conversion failure is logged and that occurrence is
                        // left out of the update batch without failing the chunk.
                        if (!GoogleCalendarConverter.CalendarRecord2GoogleCalendar(dctBatchExcepEvent[syncUri],
                            ref calendarEntry, ref googleCalEvent.m_EventEntry))
                        {
                            throw new Exception("<SaveLocalItem> Cannot convert the CalendarRecord to a Google Evevnt!");
                        }
                        googleCalEvent.m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.ENUM_ALRIRIO_OPERATE_UPDATE_ENTRY;
                        lstUpdateWriteBatchGoogleCalEvent.Add(googleCalEvent);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("GoogleCalendarProvider", Level.Error,
                            MethodBase.GetCurrentMethod().Name + ", Fail in CalendarRecord2GoogleCalendar, Exception: "
                            + ex.Message + ", StackTrace: " + ex.StackTrace);
                    }
                }
            }
            lstBatchGoogleCalEvent.Clear();

            if (lstUpdateWriteBatchGoogleCalEvent.Count > 0)
            {
                operationTime = DateTime.Now;
                lstBatchGoogleCalEvent = googlePimSync.CalEventsBatch(lstUpdateWriteBatchGoogleCalEvent, ref stMessage, ref nReturnCode);
                if (nReturnCode != 0)
                {
                    if (operationTime.AddMinutes(2) < DateTime.Now)
                    {
                        nReturnCode = SyncErrorCode.OperationRescheduled;
                        dataRequestTimeout = true;
                    }
                    else
                    {
                        nReturnCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturnCode);
                    }
                    return false;
                }
                for (int i = 0; i < lstBatchGoogleCalEvent.Count; i++)
                {
                    googleCalEvent = lstBatchGoogleCalEvent[i];
                    // The first failed update ends the chunk with its mapped code.
                    if (googleCalEvent.m_nReturnCode != 0)
                    {
                        nReturnCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)googleCalEvent.m_nReturnCode);
                        return false;
                    }
                    if (googleCalEvent.m_EventEntry.Updated > newLastWriteTimeUtc)
                    {
                        newLastWriteTimeUtc = googleCalEvent.m_EventEntry.Updated;
                        bFake = false;
                    }
                    else
                    {
                        bFake = true;
                    }
                    // On success nReturnCode holds the mapped success code of the last update.
                    nReturnCode = GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)googleCalEvent.m_nReturnCode);
                }
                lstUpdateWriteBatchGoogleCalEvent.Clear();
                lstBatchGoogleCalEvent.Clear();
            }



            // For fulfill last sync time requirement.
            if (bFake)	
            {
                // If the last result did not move the stamp forward, the same throwaway-event step
                // as in SaveLocalItem runs, here always in the first calendar of the feed.
                string calendarURI = string.Empty;
                int nReturn = 0;
                if (calendarFeed == null)
                {
                    calendarFeed = googlePimSync.GetCalendars(ref stMessage, ref nReturn);
                }
                if (nReturn != 0)
                {
                    SendErrorReport(this, GooglePimSyncErrorCodeToSyncErrorCode((ENUM_ALRIRIO_RETURN_CODE)nReturn), new Exception("<SaveLocalItem> " + stMessage));
                }

                foreach (CalendarEntry calentry in calendarFeed.Entries)
                {
                    calendarURI = calentry.SelfUri.Content;
                    break;
                }

                EventEntry fakeCalEvent = new EventEntry();
                fakeCalEvent.Title.Text = "fake";
                fakeCalEvent.Recurrence = null;
                When eventTime = new When();
                eventTime.AllDay = false;
                eventTime.StartTime = DateTime.UtcNow;
                eventTime.EndTime = DateTime.UtcNow.AddHours(1);
                fakeCalEvent.Times.Add(eventTime);
                fakeCalEvent = googlePimSync.InsertCalendarEvent(calendarURI, fakeCalEvent, ref stMessage, ref nReturn);
                if (nReturn != 0)
                {
                    Log.WriteLog("GoogleCalendarProvider", Level.Error, 
                        MethodBase.GetCurrentMethod().Name + ", Failed to add fake event to Google: " + stMessage + ", use DateTime.Now as newLastWriteTimeUtc.");
                    newLastWriteTimeUtc = DateTime.Now;
                }
                else
                {
                    fakeCalEvent.Delete();
                    newLastWriteTimeUtc = fakeCalEvent.Updated;
                }

            }
            return true;
        }
    }
}
