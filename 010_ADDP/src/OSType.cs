using System;

namespace ADDP
{
    /// <summary>
    /// Host OS Type
    /// </summary>
    public enum OSType
    {
        /// <summary>
        /// Values are explicit, so reordering the members keeps their numbers.
        /// </summary>
        Windows = 0,  
        Linux = 1,         
        WindowsMobile = 2, 
        Android = 3,
        WIN_MOBILE = WindowsMobile
    };
}
