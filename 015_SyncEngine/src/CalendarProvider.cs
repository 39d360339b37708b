/*
 * Builds the item identifier that the generic sync base uses for calendar records, taking the
 * first non-empty text field in a fixed priority order.
 */
namespace SyncEngine
{
    public abstract class CalendarProvider : GenericSyncProvider<CalendarRecord>
    {
        public CalendarProvider(string uri)
            : base(uri)
        {
        }

        protected override string GetItemUri(CalendarRecord calendarRecord)
        {
            string itemUrl = string.Empty;

            // The name flag wins outright, so CalName is returned even when it is empty.
            if (calendarRecord.OnlyCalName)
            {
                itemUrl = calendarRecord.CalName;
            }
            else if (!string.IsNullOrEmpty(calendarRecord.Summary))
            {
                itemUrl = calendarRecord.Summary;
            }
            else if (!string.IsNullOrEmpty(calendarRecord.Description))
            {
                // A record with empty Summary and Description "Standup" yields "Standup".
                itemUrl = calendarRecord.Description;
            }
            else if (!string.IsNullOrEmpty(calendarRecord.Location))
            {
                itemUrl = calendarRecord.Location;
            }
            else
            {
                // Last resort: UID is returned unchecked, even if empty.
                itemUrl = calendarRecord.UID;
            }

            return itemUrl;
        }
    }
}
