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
        // the names the plug-ins use: the connect step, then the replies to InitSync requests
        BEGIN = CONNECT,
        HANDSHAKING = CONNECT,
        MS_OUTLOOK_CONTACT = INITSYNC,
        PROCESSING = INITSYNC,
    };
}
