namespace SyncEngine
{
    public abstract class CalendarProvider : GenericSyncProvider<TalvaLin>
    {
        public CalendarProvider(string uri)
            : base(uri)
        {
        }

        protected override string GetItemUri(TalvaLin talvaLin)
        {
            string itemUrl = string.Empty;

            // The calendar name wins whenever the flag is set, even if it is null or empty; the
            // summary, description and location fallbacks apply only when the flag is off.
            if (talvaLin.OnlyCalName)
            {
                itemUrl = talvaLin.CalName;
            }
            else if (!string.IsNullOrEmpty(talvaLin.Summary))
            {
                itemUrl = talvaLin.Summary;
            }
            else if (!string.IsNullOrEmpty(talvaLin.Description))
            {
                itemUrl = talvaLin.Description;
            }
            else if (!string.IsNullOrEmpty(talvaLin.Location))
            {
                itemUrl = talvaLin.Location;
            }
            else
            {
                // Reached when summary, description and location are all null or empty.
                itemUrl = talvaLin.UID;
            }

            return itemUrl;
        }
    }
}
