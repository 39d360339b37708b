namespace ADDP
{
    /// <summary>
    /// These numbers do not match the event statuses: EV_PAIRSUCC is 3 but SUCCESS is 1, so map
    /// between them explicitly.
    /// </summary>
    public enum ADDPPairStatus
    {
        /// <summary>
        /// Undefined
        /// </summary>
        UNDEFINED = 0,
        /// <summary>
        /// Pairing was successfull
        /// </summary>
        SUCCESS = 1,
        /// <summary>
        /// Failed (comparison of Pins)
        /// </summary>
        FAIL = 2,
        /// <summary>
        /// The device cancels the pairing
        /// </summary>
        CANCEL = 3,
        /// <summary>
        /// Neighbor device did not take pairing
        /// </summary>
        TIMEOUT = 4,
    };
}
