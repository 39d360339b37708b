namespace Android
{
    /// <summary>
    /// Where a profile's sync is. The order matters: the stages from SET_PHONE_INFO to SYNC_TASK
    /// are those of the exchange with the phone before the data moves, whose cancel the phone is
    /// told of.
    /// </summary>
    public enum SyncStage
    {
        UNDEFINED = 0,
        PAIRED,
        SET_PHONE_INFO,
        CONNECT,
        INIT_BUSY,
        INIT_BUSY_FINISH,
        INIT_PIM_CONTACTS,
        INIT_PIM_CALENDAR,
        INIT_PIM_TASKS,
        INIT_DATA,
        INIT_FINISH,
        SYNC_TASK,
        SYNCING,
        CANCELLED,
        /// <summary>No sync is running: a sync the phone asks for may start.</summary>
        NONE = UNDEFINED
    }
}
