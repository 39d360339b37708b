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
            // Mono answers /usr/share for the common application data folder; %ProgramData%,
            // which Windows sets to that folder, comes first where it is set.
            string programData = Environment.GetEnvironmentVariable("ProgramData");
            if (csidl == CSIDL.CSIDL_COMMON_APPDATA && !string.IsNullOrEmpty(programData))
            {
                return programData;
            }
            // Environment.SpecialFolder carries the CSIDL numbers.
            return Environment.GetFolderPath((Environment.SpecialFolder)(int)csidl);
        }
    }
}
