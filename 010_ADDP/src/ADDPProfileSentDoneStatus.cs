namespace ADDP
{
    /// <summary>
    /// Status values for profile sent
    /// </summary>
    public enum ADDPProfileSentDoneStatus
    {
        /// <summary>
        /// Undefined status, initial value
        /// </summary>
        UNDEFINED = 0,                             
        /// <summary>
        /// Send action succeeded, acknowledgment received
        /// meaning both the transfer of the file and dispatching of the
        /// profile is done 
        /// </summary>
        SUCCESS = 1,                       
        /// <summary>
        /// Sending failed
        /// </summary>
        FAILED = 2,                        
    };
}
