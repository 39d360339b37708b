using System;

namespace Utilities
{
    /// <summary>
    /// Shell special folders by their CSIDL number.
    /// </summary>
    public class SpecialFolder
    {
        public enum CSIDL
        {
            CSIDL_PERSONAL = 0x0005,
            MYDOCUMENTS = CSIDL_PERSONAL,
            CSIDL_MYVIDEO = 0x000e,
            CSIDL_COMMON_APPDATA = 0x0023,
            CSIDL_MYPICTURES = 0x0027,
        }

        /// <summary>
        /// The folder's path, or an empty string when the system has none.
        /// </summary>
        public static string GetSpecialFolderPath(CSIDL csidl)
        {
            // Environment.SpecialFolder carries the CSIDL numbers.
            return Environment.GetFolderPath((Environment.SpecialFolder)(int)csidl);
        }
    }
}
