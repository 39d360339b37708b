namespace ADDP
{
    /// <summary>
    /// UNDEFINED is zero, so an uninitialised field reads as undefined rather than as success or
    /// failure.
    /// </summary>
    public enum ADDPInitSyncStatus
    {
        /// <summary>
        /// Undefined state
        /// </summary>
        UNDEFINED = 0,
        /// <summary>
        /// Initial Syncronization succeeded
        /// </summary>
        SUCCESS = 1,
        /// <summary>
        /// Initial Syncronization failed
        /// </summary>
        FAIL = 2,
        /// <summary>
        /// Initial Syncronization canceled
        /// </summary>
        CANCEL = 3,
        /// <summary>
        /// Initial Syncronization canceled due to other operations ongoing
        /// </summary>
        BUSY = 4,
        /// <summary>
        /// Initial Syncronization aborted since unpaired
        /// </summary>
        UNPAIRED = 5,
        UNPAIR = UNPAIRED,
        NOT_PAIR_ERROR = UNPAIRED,
    };
}
