namespace ADDP
{
    /// <summary>
    /// UNDEFINED is zero, so the default value names no request.
    /// </summary>
    public enum ADDPInitSyncType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        UNDEFINED = 0,
        /// <summary>
        /// Connect to synchronization server
        /// </summary>
        CONNECT = 1,
        /// <summary>
        /// Request to initialisation synchronization
        /// </summary>
        INITSYNC = 2,
    };
}
