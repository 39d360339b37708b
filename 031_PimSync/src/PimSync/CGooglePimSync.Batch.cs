using System;
using System.Collections.Generic;
using System.Net;
using Google.GData.Calendar;
using Google.GData.Client;

namespace PimSync
{
    public partial class CGooglePimSync
    {
        /// <summary>
        /// The calendar provider's name for the service type passed to the constructor.
        /// </summary>
        public enum ENUM_GOOGLE_PIM_MODE
        {
            ENUM_GOOGLE_PIM_CONTACT = ENUM_GOOGLE_PIM_TYPE.ENUM_GOOGLE_PIM_CONTACT,
            ENUM_GOOGLE_PIM_CALENDAR = ENUM_GOOGLE_PIM_TYPE.ENUM_GOOGLE_PIM_CALENDAR
        };

        public delegate void ProgressReportHandler(object sender, int num);

        /// <summary>
        /// Raised while events are read, with the number read so far.
        /// </summary>
        public event ProgressReportHandler ProgressReport;

        private const string DefaultCalendarEventsFeedURI = "http://www.google.com/calendar/feeds/default/private/full";

        /// <summary>
        /// Runs each event's operation in list order and returns the same events with their
        /// results: query reads the event at its SelfUri, insert adds it to the default calendar,
        /// update replaces and delete removes the event at its SelfUri (an Etag of "*" accepts any
        /// version). Each event gets m_nReturnCode 0, 14 when the event is not there or 2 when the
        /// server refuses it, and m_strErrorMsg. A sign-in failure (1) or no connection (3) stops
        /// the batch and is returned in nReturnCode; the events already run keep their results.
        /// </summary>
        public List<CGoogleCalEvent> CalEventsBatch(List<CGoogleCalEvent> lstCalEvents, ref string strErrorMsg, ref int nReturnCode)
        {
            foreach (CGoogleCalEvent calEvent in lstCalEvents)
            {
                calEvent.m_nReturnCode = 0;
                calEvent.m_strErrorMsg = String.Empty;
                try
                {
                    EventEntry entry = calEvent.m_EventEntry;
                    switch (calEvent.m_OperateType)
                    {
                        case ENUM_ALRIRIO_OPERATE_TYPE.query:
                            calEvent.m_EventEntry = (EventEntry)m_CalendarService.Get(entry.SelfUri.Content);
                            break;
                        case ENUM_ALRIRIO_OPERATE_TYPE.insert:
                            calEvent.m_EventEntry = m_CalendarService.Insert<EventEntry>(new Uri(DefaultCalendarEventsFeedURI), entry);
                            break;
                        case ENUM_ALRIRIO_OPERATE_TYPE.update:
                            entry.EditUri = new AtomUri(entry.SelfUri.Content);
                            calEvent.m_EventEntry = m_CalendarService.Update<EventEntry>(entry);
                            break;
                        case ENUM_ALRIRIO_OPERATE_TYPE.delete:
                            m_CalendarService.Delete(new Uri(entry.SelfUri.Content), entry.Etag);
                            break;
                    }
                }
                catch (InvalidCredentialsException e)
                {
                    strErrorMsg = e.Message;
                    nReturnCode = 1;
                    return lstCalEvents;
                }
                catch (GDataRequestException e)
                {
                    if (e.InnerException is WebException)
                    {
                        strErrorMsg = e.InnerException.Message;
                        nReturnCode = 3;
                        return lstCalEvents;
                    }
                    calEvent.m_strErrorMsg = e.Message + "," + e.ResponseString;
                    HttpWebResponse response = e.Response as HttpWebResponse;
                    calEvent.m_nReturnCode = (response != null && response.StatusCode == HttpStatusCode.NotFound) ? 14 : 2;
                }
            }
            return lstCalEvents;
        }
    }
}
