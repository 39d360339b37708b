using System;

namespace EvreLin
{
    /// <summary>
    /// Shell folder ids (CSIDL numbers) of the folders a partnership syncs by default.
    /// </summary>
    public class SysFolderPath
    {
        public const int Folder_My_Documents = 5;
        public const int Folder_My_Videos = 14;
        public const int Folder_My_Pictures = 39;
    }

    /// <summary>
    /// Resolves a shell folder id to its path on this system. The ids are those of
    /// Environment.SpecialFolder; an id the system does not define gives an empty string.
    /// </summary>
    public class SystemFolderPath
    {
        public static string getPath(int folder)
        {
            return Environment.GetFolderPath((Environment.SpecialFolder)folder);
        }
    }
}
