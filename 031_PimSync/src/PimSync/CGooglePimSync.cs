/*
 * Wraps the GData calendar and contacts services behind methods that report service failures
 * through ref error-message and return-code parameters instead of exceptions. The three-argument
 * constructor checks input and connectivity, then logs in to one service chosen by the PIM type
 * and leaves the other service field null, so callers must stay with the methods for that type.
 * Page readers take the previous page and follow its NextChunk link. The GetAll methods loop over
 * those readers, collecting entries until a page is empty, has no next link, or sets an error
 * message. Codes used are 1 for credentials, 2 for request failures, 3 for other failures, 11 for
 * an empty token, 12 for one specific HResult and 14 for not found.
 */
using System;
using System.Collections.Generic;
using Google.GData.Calendar;
using Google.GData.Extensions;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.Contacts;
using log4Alririo;
using System.Net;
using System.IO;
using System.Threading;

namespace PimSync
{
    public partial class CGooglePimSync
    {
        /// <summary>
        /// Only the service setup methods read this field, and they run from the three-argument
        /// constructor, so setting it afterwards does not change the credentials of a service that
        /// already exists.
        /// </summary>
        public string Username
        {
            get { return m_strUsername; }
            set { m_strUsername = value; }
        }

        public string Password
        {
            get { return m_strPassword; }
            set { m_strPassword = value; }
        }

        /// <summary>
        /// ProxyServer, ProxyPort and UseProxy are read only inside the service setup methods, so
        /// they affect a service only if they hold their values when that setup runs.
        /// </summary>
        public string ProxyServer
        {
            get { return m_strProxyServer; }
            set { m_strProxyServer = value; }
        }

        public int ProxyPort
        {
            get { return m_nProxyPort; }
            set { m_nProxyPort = value; }
        }

        public bool UseProxy
        {
            get { return m_bUseProxy; }
            set { m_bUseProxy = value; }
        }

        /// <summary>
        /// Makes a live HTTP request on every read, so each access costs a network round trip and
        /// can block until the request times out; it is true only when WebRequestHost returns true.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                bool bReturn = false;
                bReturn = WebRequestHost("http://www.google.com");
                return bReturn;
            }
        }

        /// <summary>
        /// Compared against the constructor's integer nPimType; only ENUM_GOOGLE_PIM_CALENDAR
        /// (value 1) selects the calendar service, and 0 or any other integer selects contacts.
        /// </summary>
        public enum ENUM_GOOGLE_PIM_TYPE
        {
            ENUM_GOOGLE_PIM_CONTACT = 0,
            ENUM_GOOGLE_PIM_CALENDAR
        };

        /// <summary>
        /// Created only by SetupGoogleCalendarService and otherwise null, so every calendar method
        /// needs an object constructed with the calendar type.
        /// </summary>
        public CalendarService m_CalendarService;
        /// <summary>
        /// Used by the group, contact and photo-download methods; created only by
        /// SetupGoogleContactsService.
        /// </summary>
        ContactsService m_ContactsService;
        /// <summary>
        /// requestSettings and contactsRequest are built only when the contacts token request does
        /// not throw; of the two, only contactsRequest is used, by UpdateContactPhoto.
        /// </summary>
        RequestSettings requestSettings;
        ContactsRequest contactsRequest;

        /// <summary>
        /// Holds the token returned at login. nLoginReturnCode stays 0 on success and becomes 1 for
        /// empty credentials or a failed token request, 3 when the connectivity check fails, and 11
        /// when the token comes back empty.
        /// </summary>
        public string strToken = String.Empty;
        public int nLoginReturnCode;
        private string m_strUsername = String.Empty;
        private string m_strPassword = String.Empty;
        private string m_strProxyServer = String.Empty;

        private int m_nProxyPort;
        private bool m_bUseProxy;

        /// <summary>
        /// Creates an object with no service. In this file the setup methods are called only from
        /// the other constructor, so methods that use m_CalendarService or m_ContactsService need
        /// that constructor.
        /// </summary>
        public CGooglePimSync()
        {
        }

        /// <summary>
        /// The checks run in order: an empty username or password returns with code 1, then a
        /// failed live connectivity check returns with code 3, and only then are the credentials
        /// stored and a service set up. The proxy fields still hold their defaults here, so a setup
        /// started from this constructor uses no proxy. Example: nPimType 1 builds the calendar
        /// service, while 0, 2 or -1 each build the contacts service.
        /// </summary>
        public CGooglePimSync(string strUsername, string strPassword, int nPimType)
        {
            if (String.IsNullOrEmpty(strUsername) || String.IsNullOrEmpty(strPassword))
            {
                nLoginReturnCode = 1;
                return;
            }

            if (false == CGooglePimSync.IsConnected)
            {
                nLoginReturnCode = 3;
                return;
            }
            
            m_strUsername = strUsername;
            m_strPassword = strPassword;

            if ((int)ENUM_GOOGLE_PIM_TYPE.ENUM_GOOGLE_PIM_CALENDAR == nPimType)
            {
                SetupGoogleCalendarService();
            }
            else
            {
                SetupGoogleContactsService();
            }
        }

        /// <summary>
        /// The feed of calendars the user owns; GetCalendars lists it and InsertCalendar posts new
        /// calendars to it.
        /// </summary>
        protected string DefaultUserOwnCalendarsFeedURI
        {
            get
            {
                return "http://www.google.com/calendar/feeds/default/owncalendars/full";
            }
        }

        /// <summary>
        /// Requests a token at once instead of waiting for the first query, so bad credentials show
        /// up in nLoginReturnCode during construction. Any exception from the token request becomes
        /// code 1, and the service object is kept even then.
        /// </summary>
        private void SetupGoogleCalendarService()
        {
            if (m_strUsername.Equals(String.Empty))
            {
                throw new Exception("Username not specified.");
            }
            m_CalendarService = new CalendarService("GooglePimSyncClient");
            // The proxy bypasses local addresses and authenticates with the process's default
            // credentials. The cast requires the service's request factory to be a
            // GDataRequestFactory.
            if (m_bUseProxy)
            {
                GDataRequestFactory requestFactory = (GDataRequestFactory)m_CalendarService.RequestFactory;
                WebProxy proxy = new WebProxy(m_strProxyServer, m_nProxyPort);
                proxy.BypassProxyOnLocal = true;
                proxy.Credentials = CredentialCache.DefaultCredentials;
                requestFactory.Proxy = proxy;
            }
            m_CalendarService.setUserCredentials(m_strUsername, m_strPassword);

            try
            {
                strToken = m_CalendarService.QueryAuthenticationToken();

                if ((String.IsNullOrEmpty(strToken)))
                {
                    nLoginReturnCode = 11;
                }
            }
            catch
            {
                nLoginReturnCode = 1;
            }
        }

        /// <summary>
        /// Follows the same login sequence as the calendar setup, then adds a RequestSettings with
        /// AutoPaging and a ContactsRequest built from the same credentials for photo uploads. If
        /// the token request throws, both stay null. They are still created when the token is
        /// merely empty (code 11).
        /// </summary>
        private void SetupGoogleContactsService()
        {
            if (m_strUsername.Equals(String.Empty))
            {
                throw new Exception("Username not specified.");
            }

            m_ContactsService = new ContactsService("GooglePimSyncClient");
            if (m_bUseProxy)
            {
                GDataRequestFactory requestFactory = (GDataRequestFactory)m_ContactsService.RequestFactory;
                WebProxy proxy = new WebProxy(m_strProxyServer, m_nProxyPort);
                proxy.BypassProxyOnLocal = true;
                proxy.Credentials = CredentialCache.DefaultCredentials;
                requestFactory.Proxy = proxy;
            }
            m_ContactsService.setUserCredentials(m_strUsername, m_strPassword);

            try
            {
                strToken = m_ContactsService.QueryAuthenticationToken();

                if ((String.IsNullOrEmpty(strToken)))
                {
                    nLoginReturnCode = 11;
                }

                requestSettings = new RequestSettings("GooglePimSyncClient", m_strUsername, m_strPassword);
                requestSettings.AutoPaging = true;
                contactsRequest = new ContactsRequest(requestSettings);
               
            }
            catch
            {
                nLoginReturnCode = 1;
            }
        }

        /// <summary>
        /// strUnUsedCalendarToken and strUsedCalendarToken are the two fragments that
        /// GetCalendarUriToQueryEvents swaps to turn a calendar's entry URI into its event feed
        /// URI.
        /// </summary>
        protected string strUnUsedCalendarToken
        {
            get
            {
                return "default/owncalendars/full/";
            }
        }

        protected string strUsedCalendarToken
        {
            get
            {
                return "/private/full";
            }
        }

        /// <summary>
        /// Removes every occurrence of the owned-calendars fragment and appends the private full
        /// projection. Example: ".../feeds/default/owncalendars/full/ABC" becomes
        /// ".../feeds/ABC/private/full". A URI without the fragment simply gets the suffix
        /// appended, and a null strUri throws.
        /// </summary>
        public string GetCalendarUriToQueryEvents(string strUri)
        {
            return strUri.Replace(strUnUsedCalendarToken, "") + strUsedCalendarToken;
        }



        /// <summary>
        /// Queries the owned-calendars feed once and turns each exception type into a code, with
        /// the message in strErrorMsg. The specific GData handlers must come before the final
        /// Exception handler or they would never run. On success, both ref values keep what the
        /// caller passed.
        /// </summary>
        public CalendarFeed GetCalendars(ref string strErrorMsg, ref int nReturnCode)
        {
            CalendarQuery query = new CalendarQuery(this.DefaultUserOwnCalendarsFeedURI);
            CalendarFeed ownCalendars = null;

            try
            {
                ownCalendars = m_CalendarService.Query(query);
            }
            catch (Google.GData.Client.InvalidCredentialsException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 1;
                return null;
            }
            catch (Google.GData.Client.GDataRequestException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 2;

                // HResult is read by reflection as a non-public instance property; when it equals
                // this value the code becomes 12 instead of the 2 set just above.
                int HRResult = (int)e.GetType().GetProperty("HResult", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(e, null);

                if (HRResult == unchecked((int)0x80131500))
                {
                    nReturnCode = 12;
                }

                return null;
            }
            catch (Google.GData.Client.ClientFeedException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }

            return ownCalendars;
        }

        /// <summary>
        /// Posts the new entry to the owned-calendars feed and returns the server's copy. Each
        /// handler prefers the inner exception's message when there is one. Request errors give
        /// code 2, web and all other errors give 3, and every failure returns null.
        /// </summary>
        public CalendarEntry InsertCalendar(CalendarEntry newCalendarEntry, ref string strErrorMsg, ref int nReturnCode)
        {
            Uri newEntryURI = new Uri(DefaultUserOwnCalendarsFeedURI);
            try
            {
                return m_CalendarService.Insert<CalendarEntry>(newEntryURI, newCalendarEntry);
            }
            catch (GDataRequestException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 2;
                return null;
            }
            catch (WebException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
        }

        /// <summary>
        /// Sends the change through the entry's own Update method rather than through
        /// m_CalendarService. The result is cast back to CalendarEntry and returned; on failure
        /// null is returned with code 2 or 3.
        /// </summary>
        public CalendarEntry UpdateCalendar(CalendarEntry updateCalendarEntry, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                updateCalendarEntry = (CalendarEntry)updateCalendarEntry.Update();
            }
            catch (GDataRequestException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 2;
                return null;
            }
            catch (WebException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
            return updateCalendarEntry;
        }

        /// <summary>
        /// Returns nothing, so the caller learns of success only because nReturnCode and
        /// strErrorMsg still hold the values they had before the call.
        /// </summary>
        public void DeleteCalendar(CalendarEntry deleteCalendarEntry, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                deleteCalendarEntry.Delete();
            }
            catch (GDataRequestException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 2;
            }
            catch (WebException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
            }
        }

        /// <summary>
        /// Fetches one page. On the first call eventFeed is null and eventQuery is used as given.
        /// On later calls, a feed with a NextChunk link replaces the query with one for that link,
        /// and its old entries are cleared and a collection forced before the next page loads. A
        /// feed without NextChunk simply reruns the passed query. Because the cleared feed is the
        /// caller's object, its entries are gone even if the following query fails.
        /// </summary>
        public EventFeed GetCalendarEvents(EventFeed eventFeed, EventQuery eventQuery, ref string strErrorMsg, ref int nReturnCode)
        {
            if (null != eventFeed)
            {
                if (null != eventFeed.NextChunk)
                {
                    eventQuery = new EventQuery(eventFeed.NextChunk);
                    eventFeed.Entries.Clear();
                    GC.Collect();
                }
            }

            try
            {
                eventFeed = m_CalendarService.Query(eventQuery);
            }
            catch (Google.GData.Client.InvalidCredentialsException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 1;
                return null;
            }
            catch (GDataRequestException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 2;
                return null;
            }
            catch (ClientFeedException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }
            return eventFeed;
        }

        /// <summary>
        /// Looks up one event by its self URI and returns the first entry of the resulting feed, or
        /// null when the feed is empty.
        /// </summary>
        public EventEntry GetCalendarEvent(string strSelfUri, ref string strErrorMsg, ref int nReturnCode)
        {
            EventQuery query = new EventQuery(strSelfUri);
            EventFeed feed = null;
            try
            {
                feed = m_CalendarService.Query(query);
            }
            catch (GDataRequestException e)
            {
                // The message is built by appending to whatever strErrorMsg already held. With no
                // inner exception and an empty input it becomes ",message,response".
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                strErrorMsg = strErrorMsg + "," + e.Message;
                strErrorMsg = strErrorMsg + "," + e.ResponseString;

                // GetResponseStatusCode falls back to 200 when it finds no status member, so
                // searching the text for "404" is the second way a missing event is detected.
                // Either match gives 14; anything else gives 2.
                int nStatusCode = GetResponseStatusCode(e.Response);

                if (404 == nStatusCode || (-1 != strErrorMsg.IndexOf("404")))
                {
                    nReturnCode = 14;
                }
                else
                {
                    nReturnCode = 2;
                }
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }

            // The loop returns on its first pass, which yields the first entry without indexing
            // into the collection.
            foreach (EventEntry calendarEvent in feed.Entries)
            {
                return calendarEvent;
            }
            return null;
        }

        /// <summary>
        /// Sorts by last modified, then pulls page after page through GetCalendarEvents, appending
        /// entries and passing the running count to ProgressReport after each page. Example: pages
        /// of 25, 25 and 7 entries report 25, 50 and 57 and return 57 events. If the first page
        /// fails, an empty list comes back with the error left in the ref parameters. strErrorMsg
        /// must be non-null and should be empty on entry, because any non-empty value after a later
        /// page stops the loop.
        /// </summary>
        public List<EventEntry> GetAllCalendarEventsInCalendar(EventQuery eventQuery, ref string strErrorMsg, ref int nReturnCode)
        {
            List<EventEntry> listGCalendarEvents = new List<EventEntry>();
            eventQuery.SortOrder = CalendarSortOrder.lastmodified;
            EventFeed eventFeed = null;

            eventFeed = GetCalendarEvents(eventFeed, eventQuery, ref strErrorMsg, ref nReturnCode);

            while ((null != eventFeed) && (eventFeed.Entries.Count > 0))
            {
                foreach (EventEntry gevent in eventFeed.Entries)
                {
                    listGCalendarEvents.Add(gevent);
                }
                if (null != ProgressReport)
                {
                    ProgressReport(this, listGCalendarEvents.Count);
                }

                // A failed later page returns null and sets strErrorMsg, which ends the loop here;
                // entries gathered from earlier pages are still returned.
                if (null != eventFeed.NextChunk)
                {
                    eventFeed = GetCalendarEvents(eventFeed, eventQuery, ref strErrorMsg, ref nReturnCode);

                    if (0 != strErrorMsg.Length)
                    {
                        eventFeed = null;
                    }
                }
                else
                {
                    eventFeed = null;
                }
            }
            return listGCalendarEvents;
        }

        /// <summary>
        /// Expects the calendar's entry URI from the owned-calendars feed and rewrites it into the
        /// event feed URI before posting. The Uri constructor runs before the try, so a malformed
        /// string throws to the caller instead of setting a code.
        /// </summary>
        public EventEntry InsertCalendarEvent(string strCalendarUri, EventEntry newEventEntry, ref string strErrorMsg, ref int nReturnCode)
        {
            strCalendarUri = GetCalendarUriToQueryEvents(strCalendarUri);
            Uri postUri = new Uri(strCalendarUri);
            try
            {
                return m_CalendarService.Insert<EventEntry>(postUri, newEventEntry);
            }
            catch (GDataRequestException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 2;
                return null;
            }
            catch (WebException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }
        }

        /// <summary>
        /// Returns the Update result as AtomEntry without casting it; on failure it returns null
        /// with code 2 for request errors and 3 otherwise.
        /// </summary>
        public AtomEntry UpdateCalendarEvent(EventEntry updateEventEntry, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                return updateEventEntry.Update();
            }
            catch (GDataRequestException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 2;
                return null;
            }
            catch (WebException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }
        }

        /// <summary>
        /// Deletes by edit URI and passes the ETag along, so the server can compare it with the
        /// stored version. As in the other delete methods, the Uri is built outside the try, and
        /// the outcome is reported only through the ref parameters.
        /// </summary>
        public void DeleteCalendarEvent(string strEditUri, string strEtag, ref string strErrorMsg, ref int nReturnCode)
        {
            Uri deleteUri = new Uri(strEditUri);
            try
            {
                m_CalendarService.Delete(deleteUri, strEtag);
            }
            catch (GDataRequestException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }

                nReturnCode = 2;
            }
            catch (WebException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
            }
        }

#region [Google Contact API]
        /// <summary>
        /// A null query always yields the first page of the default user's groups and ignores
        /// groupsFeed. Only with a non-null query does a feed's NextChunk replace that query.
        /// Unlike the event and contact readers, this method does not clear the previous page's
        /// entries. Every handler prefers the inner exception's message.
        /// </summary>
        public GroupsFeed GetContactGroups(GroupsFeed groupsFeed, GroupsQuery groupsQuery, ref string strErrorMsg, ref int nReturnCode)
        {
            if (null == groupsQuery)
            {
                groupsQuery = new GroupsQuery(GroupsQuery.CreateGroupsUri("default"));
            }

            else
            {
                if ((null != groupsFeed) && (null != groupsFeed.NextChunk))
                {
                    groupsQuery = new GroupsQuery(groupsFeed.NextChunk);
                }
            }

            try
            {
                return m_ContactsService.Query(groupsQuery);
            }
            catch (Google.GData.Client.InvalidCredentialsException e)
            {
                if (null != e.InnerException)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 1;
                return null;
            }
            catch (GDataRequestException e)
            {
                if (null != e.InnerException)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 2;
                return null;
            }
            catch (ClientFeedException e)
            {
                if (null != e.InnerException)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                if (null != e.InnerException)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
        }

        /// <summary>
        /// Works like GetCalendarEvent, except that a 404 is detected only by searching the
        /// combined message text, not by reading the response status.
        /// </summary>
        public GroupEntry GetContactGroup(string strSelfUri, ref string strErrorMsg, ref int nReturnCode)
        {
            GroupsQuery query = new GroupsQuery(strSelfUri);
            GroupsFeed feed = null;
            try
            {
                feed = m_ContactsService.Query(query);
            }
            catch (GDataRequestException e)
            {
                if (null != e.InnerException)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                strErrorMsg = strErrorMsg + "," + e.Message;
                strErrorMsg = strErrorMsg + "," + e.ResponseString;

                if (-1 != strErrorMsg.IndexOf("404"))
                {
                    nReturnCode = 14;
                }
                else
                {
                    nReturnCode = 2;
                }
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }

            foreach (GroupEntry GoogleGroup in feed.Entries)
            {
                return GoogleGroup;
            }
            return null;
        }

        /// <summary>
        /// Posts to the default user's groups feed and returns the created group, or null with code
        /// 2 or 3.
        /// </summary>
        public GroupEntry InsertContactGroup(GroupEntry newGroupEntry, ref string strErrorMsg, ref int nReturnCode)
        {
            Uri postUri = new Uri(GroupsQuery.CreateGroupsUri("default"));
            try
            {
                return m_ContactsService.Insert<GroupEntry>(postUri, newGroupEntry);
            }
            catch (GDataRequestException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 2;
                return null;
            }
            catch (WebException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
        }

        /// <summary>
        /// Returns the entry produced by the group's own Update call, or null with code 2 for
        /// request errors and 3 otherwise.
        /// </summary>
        public GroupEntry UpdateContactGroup(GroupEntry updateGroupEntry, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                return updateGroupEntry.Update();
            }
            catch (GDataRequestException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 2;
                return null;
            }
            catch (WebException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
                return null;
            }
        }

        /// <summary>
        /// Same ETag-checked delete as DeleteCalendarEvent, sent through the contacts service; the
        /// outcome shows only in the ref parameters.
        /// </summary>
        public void DeleteContactGroup(string strEditUri, string strEtag, ref string strErrorMsg, ref int nReturnCode)
        {
            Uri deleteUri = new Uri(strEditUri);
            try
            {
                m_ContactsService.Delete(deleteUri, strEtag);
            }
            catch (GDataRequestException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 2;
            }
            catch (WebException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
            }
            catch (Exception e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                else
                {
                    strErrorMsg = e.Message;
                }
                nReturnCode = 3;
            }
        }

        /// <summary>
        /// Follows GetCalendarEvents, except that, as in GetContactGroups, a null query restarts at
        /// the default user's contacts feed. Given a query and a feed with NextChunk, it clears the
        /// old page's entries and forces a collection before loading the next page.
        /// </summary>
        public ContactsFeed GetContacts(ContactsFeed contactsFeed, ContactsQuery contactsQuery, ref string strErrorMsg, ref int nReturnCode)
        {
            if (null == contactsQuery)
            {
                contactsQuery = new ContactsQuery(ContactsQuery.CreateContactsUri("default"));
            }
            else
            {
                if ((null != contactsFeed) && (null != contactsFeed.NextChunk))
                {
                    contactsQuery = new ContactsQuery(contactsFeed.NextChunk);
                    contactsFeed.Entries.Clear();
                    GC.Collect();
                }
            }

            try
            {
                contactsFeed = m_ContactsService.Query(contactsQuery);
            }
            catch (Google.GData.Client.InvalidCredentialsException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 1;
                return null;
            }
            catch (GDataRequestException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 2;
                return null;
            }
            catch (ClientFeedException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }

            return contactsFeed;
        }

        /// <summary>
        /// Streams the photo into a temp file in 4096-byte reads and returns its path, or an empty
        /// string on failure. Nothing here deletes a file that was written successfully; that is
        /// left to whoever receives the path.
        /// </summary>
        public string GetContactPhotoToFile(Uri PhotoUri)
        {
            byte[] buffer = new byte[4096];
            string strTempPhotoPath = String.Empty;
            Stream readerStream = null;
            FileStream writerStream = null;

            try
	        {        
                // A GDataRequestException from this query is raised before the path is assigned,
                // so its empty handler leaves the method returning an empty string.
                readerStream = m_ContactsService.Query(PhotoUri);
                // The photo is written to a new, uniquely named file in the temp folder.
                // OpenOrCreate without truncation is enough because the new name does not exist yet.
                strTempPhotoPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".jpg");
                writerStream = new FileStream(strTempPhotoPath, FileMode.OpenOrCreate);
                while (true)
                {
                    // Read returns 0 at the end of the stream, which ends the loop. A read can
                    // return fewer than 4096 bytes, so only n bytes are written each time.
                    int n = readerStream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                    {
                        break;
                    }
                    writerStream.Write(buffer, 0, n);
                }
                writerStream.Close();
                readerStream.Close();
            }
            catch (GDataRequestException)
            {
            }
            catch (Exception)
            {
                // Any other failure after the file has been opened closes and deletes the partial
                // file, then clears the path so the caller gets an empty string.
                if (null != writerStream)
                {
                    writerStream.Close();
                    File.Delete(strTempPhotoPath);
                }
                strTempPhotoPath = String.Empty;
            }
            finally
            {
                // The finally block closes both streams on every path, including the ones where
                // the catch blocks did not close them.
                if (null != writerStream)
                {
                    writerStream.Close();
                }
                if (null != readerStream)
                {
                    readerStream.Close();
                }
            }

            return strTempPhotoPath;
        }

        /// <summary>
        /// Looks up one contact by its self URI. It handles a 404 the same way as GetCalendarEvent,
        /// by response status or message text, and returns the first entry or null.
        /// </summary>
        public ContactEntry GetContact(string strSelfUri, ref string strErrorMsg, ref int nReturnCode)
        {
            ContactsQuery query = new ContactsQuery(strSelfUri);
            ContactsFeed feed = null;
            try
            {
                feed = m_ContactsService.Query(query);
            }
            catch (GDataRequestException e)
            {
                if (null != e.InnerException)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                strErrorMsg = strErrorMsg + "," + e.Message;
                strErrorMsg = strErrorMsg + "," + e.ResponseString;

                int nStatusCode = GetResponseStatusCode(e.Response);

                if (404 == nStatusCode || (-1 != strErrorMsg.IndexOf("404")))
                {
                    nReturnCode = 14;
                }
                else
                {
                    nReturnCode = 2;
                }
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }

            foreach (ContactEntry contact in feed.Entries)
            {
                return contact;
            }
            return null;
        }

        /// <summary>
        /// Orders ascending by last modified and pages through GetContacts. Each contact's photo is
        /// downloaded to a temp file before the contact is wrapped in a CGoogleContact. Unlike the
        /// event version, this method returns as soon as the first page reports an error.
        /// </summary>
        public List<CGoogleContact> GetAllContacts(ContactsQuery contactsQuery, ref string strErrorMsg, ref int nReturnCode)
        {
            List<CGoogleContact> GoogleContactList = new List<CGoogleContact>();

            contactsQuery.SortOrder = "ascending";
            contactsQuery.OrderBy = "lastmodified";

            ContactsFeed feed = null;
            feed = GetContacts(feed, contactsQuery, ref strErrorMsg, ref nReturnCode);

            // This check also fires when the caller passes a non-empty strErrorMsg, so the message
            // must be empty on entry or an empty list comes back at once.
            if (0 != strErrorMsg.Length)
            {
                return GoogleContactList;
            }

            while ((null != feed) && (feed.Entries.Count > 0))
            {
                foreach (ContactEntry gContact in feed.Entries)
                {
                    // A contact with no photo, or whose download fails, is wrapped with an empty
                    // path.
                    string strTempPhotoPath = string.Empty;
                    if (null != gContact.PhotoUri)
                    {
                        strTempPhotoPath = GetContactPhotoToFile(gContact.PhotoUri);
                    }

                    CGoogleContact myGoogleContact = new CGoogleContact(gContact, strTempPhotoPath);
                    GoogleContactList.Add(myGoogleContact);
                }

                // A failed later page sets strErrorMsg and ends the loop, and the contacts already
                // wrapped are still returned.
                if (null != feed.NextChunk)
                {
                    feed = GetContacts(feed, contactsQuery, ref strErrorMsg, ref nReturnCode);

                    if (0 != strErrorMsg.Length)
                    {
                        feed = null;
                    }
                }
                else
                {
                    feed = null;
                }
            }

            return GoogleContactList;
        }

        /// <summary>
        /// Posts to the default user's contacts feed and returns the created entry. Failures return
        /// null with code 2 for request errors and 3 for web or other errors.
        /// </summary>
        public ContactEntry InsertContact(ContactEntry newContactEntry, ref string strErrorMsg, ref int nReturnCode)
        {
            Uri postUri = new Uri(ContactsQuery.CreateContactsUri("default"));
            ContactEntry insertedContactEntry = null;
            try
            {
                insertedContactEntry = m_ContactsService.Insert<ContactEntry>(postUri, newContactEntry);
            }
            catch (GDataRequestException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 2;
                return null;
            }
            catch (WebException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }

            return insertedContactEntry;
        }

        /// <summary>
        /// Reads the contact feed at EditUri through contactsRequest and uploads the local file as
        /// the photo for every contact in that feed, opening a new stream for each one.
        /// contactsRequest exists only after a contacts-type login whose token request did not
        /// throw. Codes are 14 for a 404, 2 for other request errors, and 3 for anything else,
        /// including a missing file.
        /// </summary>
        public void UpdateContactPhoto(string strLocalPhotoPath, Uri EditUri, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                Feed<Google.Contacts.Contact> tempfeed = contactsRequest.Get<Google.Contacts.Contact>(EditUri);
                foreach (Contact c in tempfeed.Entries)
                {
                    using (FileStream PhotoStream = new FileStream(strLocalPhotoPath, FileMode.Open))
                    {
                        contactsRequest.SetPhoto(c, PhotoStream);
                    }
                }
            }
            catch (GDataRequestException e)
            {
                if (e.InnerException != null)
                {
                    strErrorMsg = e.InnerException.Message;
                }
                strErrorMsg = strErrorMsg + "," + e.Message;
                strErrorMsg = strErrorMsg + "," + e.ResponseString;

                int nStatusCode = GetResponseStatusCode(e.Response);

                if (404 == nStatusCode || (-1 != strErrorMsg.IndexOf("404")))
                {
                    nReturnCode = 14;
                }
                else
                {
                    nReturnCode = 2;
                }
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
            }
        }

        /// <summary>
        /// Resets both ref values and calls the four-argument overload up to reTryTimes times. It
        /// stops on success (0) or a non-request failure (3), while codes 2 and 14 are retried
        /// after logging the remaining count and sleeping one second. Example: with 3 and a failure
        /// every time, it makes three attempts and sleeps three seconds, the last sleep coming
        /// after the final attempt. With 0 or less, nothing runs and the ref values keep what the
        /// caller passed.
        /// </summary>
        public void UpdateContactPhoto(string strLocalPhotoPath, Uri EditUri, ref string strErrorMsg, ref int nReturnCode, int reTryTimes)
        {
            while(reTryTimes > 0)
            {
                nReturnCode = 0;
                strErrorMsg = string.Empty;

                UpdateContactPhoto(strLocalPhotoPath, EditUri, ref strErrorMsg, ref nReturnCode);
                if ((0 == nReturnCode) || (3 == nReturnCode))
                {
                    break;
                }

                reTryTimes--;
                Logger.WriteLog(LogLevel.ERROR, "UpdateContactPhoto: ", "Remain " + reTryTimes + " times");
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Casts the result of the entry's own Update call back to ContactEntry; request errors
        /// return null with code 2 and every other failure returns null with code 3.
        /// </summary>
        public ContactEntry UpdateContact(ContactEntry updatedContactEntry, ref string strErrorMsg, ref int nReturnCode)
        {
            try
            {
                updatedContactEntry = (ContactEntry)updatedContactEntry.Update();
            }
            catch (GDataRequestException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 2;
                return null;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
                return null;
            }

            return updatedContactEntry;
        }

        /// <summary>
        /// Same ETag-checked delete as DeleteContactGroup, but it keeps only the outer exception's
        /// message.
        /// </summary>
        public void DeleteContact(string strEditUri, string strEtag, ref string strErrorMsg, ref int nReturnCode)
        {
            Uri deleteUri = new Uri(strEditUri);
            try
            {
                m_ContactsService.Delete(deleteUri, strEtag);
            }
            catch (GDataRequestException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 2;
            }
            catch (WebException e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
            }
            catch (Exception e)
            {
                strErrorMsg = e.Message;
                nReturnCode = 3;
            }
        }
#endregion

        public static bool WebRequestHost(string strHttpServer)
        {
            /*
            *Input 1: [string]host name
            *Output : [bool]true -> there is web connect      false -> there is no web connection 
            *
            * It can check if the host is OK
            * it can check if there is a web connection
            * of the Pocket PC
            */
            Uri webReqUri = new Uri(strHttpServer);

            // The Uri constructor above runs outside the try, so a malformed address throws to the
            // caller instead of returning false.
            WebRequest webReq = WebRequest.Create(webReqUri);
            WebResponse webRes;
            bool IsOK = false;

            try
            {
                webRes = webReq.GetResponse();
                // Returns true only if a response arrives and its final URI uses port 80, so a
                // redirect to another port, such as 443 for HTTPS, gives false. GetResponse throws
                // on an HTTP error status, and that path also returns false.
                if (80 == webRes.ResponseUri.Port)
                {
                    IsOK = true;
                }
                webRes.Close();
                webReq = null;
                return IsOK;
            }
            catch
            {
                webReq = null;
                return false;
            }
        }

        /// <summary>
        /// Get the status code from the HttpWebResponse.
        /// </summary>
        /// <param name="Response">Response received from the server.</param>
        /// <returns>Http response status code.</returns>
        private static int GetResponseStatusCode(WebResponse Response)
        {
            int retValue = 200; // OK

            try
            {
                // Looks up the non-public m_statusCode member on the response's runtime type and
                // reads it as either a field or a property. If no such member exists, the default
                // 200 is kept. Any exception, including the one from a null Response, gives 400.
                System.Reflection.MemberInfo[] miResponse = Response.GetType().GetMember("m_statusCode",
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.Instance);

                if (miResponse.Length > 0)
                {
                    System.Reflection.MemberTypes memberType = miResponse[0].MemberType;
                    // Any member kind other than field or property leaves the default 200 in
                    // place.
                    switch (memberType)
                    {
                        case System.Reflection.MemberTypes.Field:
                            System.Reflection.FieldInfo statusFieldInfo =
                            (System.Reflection.FieldInfo)miResponse[0];
                            retValue = (int)statusFieldInfo.GetValue(Response);
                            break;

                        case System.Reflection.MemberTypes.Property:
                            System.Reflection.PropertyInfo statusPropertyInfo =
                            (System.Reflection.PropertyInfo)miResponse[0];
                            retValue = (int)statusPropertyInfo.GetValue(Response, null);
                            break;
                    }
                }
            }
            catch
            {
                retValue = 400; // Bad Request
            }

            return retValue;
        }

    }
}
