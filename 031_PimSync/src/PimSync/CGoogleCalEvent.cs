/*
 * Defines an operation kind and a holder that pairs a calendar event entry with that operation, a
 * return code and an error message.
 */
using Google.GData.Client;
using Google.GData.Calendar;
using Google.GData.Extensions;

namespace PimSync
{
    public enum ENUM_ALRIRIO_OPERATE_TYPE
    {
        insert,
        update,
        delete,
        query,
        /// <summary>
        /// Has no alias below, so it marks an entry with no operation chosen.
        /// </summary>
        Default,
        // The calendar provider's names for the batch operations.
        ENUM_ALRIRIO_OPERATE_CREATE_ENTRY = insert,
        ENUM_ALRIRIO_OPERATE_UPDATE_ENTRY = update,
        ENUM_ALRIRIO_OPERATE_DELETE_ENTRY = delete,
        ENUM_ALRIRIO_OPERATE_INSERT_CANCEL = query,
    };

    public class CGoogleCalEvent
    {
        public int m_nReturnCode;
        /// <summary>
        /// The parameterless constructor keeps this empty entry; the other constructor replaces it
        /// with the given one.
        /// </summary>
        public EventEntry m_EventEntry = new EventEntry();
        public ENUM_ALRIRIO_OPERATE_TYPE m_OperateType = ENUM_ALRIRIO_OPERATE_TYPE.Default;
        public string m_strErrorMsg = string.Empty;

        public CGoogleCalEvent()
        {}

        public CGoogleCalEvent(EventEntry objEventEntry)
        {
            m_EventEntry = objEventEntry;
        }
    }
}
