namespace ADDP
{
    /// <summary>
    /// Why a device refused an InitSync request: the code it sends with the failure, over ADDP
    /// and over USB alike. Zero and -1 are not used, since the USB link returns them for success
    /// and for a failed exchange.
    /// </summary>
    public enum ADDPErrorCode
    {
        /// <summary>The device has nothing of the requested kind, such as no default calendar.</summary>
        ITEM_EMPTY = 1,
        /// <summary>The device may not share its data folders.</summary>
        PERMISSION_DENIED = 2,
        /// <summary>The device's storage is full.</summary>
        NO_FREE_SPACE = 3,
        /// <summary>The device's storage is read-only.</summary>
        READ_ONLY = 4,
    };
}
