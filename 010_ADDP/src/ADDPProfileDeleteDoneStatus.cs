namespace ADDP
{
    /// <summary>
    /// Status values for profile deletion
    /// </summary>
    public enum ADDPProfileDeleteDoneStatus
    {
        /// <summary>
        /// Undefined status, initial value
        /// </summary>
        UNDEFINED = 0,                             
        /// <summary>
        /// Profile deletion succeeded
        /// </summary>
        SUCCESS = 1,                       
        /// <summary>
        /// Profile deletion failed
        /// </summary>
        FAILED = 2,                        
        /// <summary>
        /// Profile deletion rejected
        /// </summary>
        REJECTED = 3,
        DELETE_DONE = SUCCESS,
        /// <summary>
        /// The device holds no such profile, so it rejects the deletion.
        /// </summary>
        NOT_FOUND_ERROR = REJECTED,
    };
}
