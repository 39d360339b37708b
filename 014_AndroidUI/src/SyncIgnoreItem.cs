namespace AndroidUI
{
    /// <summary>
    /// Whether a sync leaves out the PIM data (contacts, calendar, tasks), as it does when no PIM
    /// application can take it.
    /// </summary>
    public enum SyncIgnoreItem
    {
        None = 0,
        SYNC_IGNORE_ITEM = 1,
        SYNC_IGNORE_ITEM_NONE = None,
        PIMApplicationNone = SYNC_IGNORE_ITEM,
        IGNORE_CONTACT_EVENT = SYNC_IGNORE_ITEM,
        SYNC_IGNORE_ITEM_CALENDER_CONTACTS_TASK = SYNC_IGNORE_ITEM
    }
}
