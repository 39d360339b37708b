using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace ObroLor
{
    /// <summary>
    /// Unpacks a downloaded update.
    /// </summary>
    public static class UnZipper
    {
        /// <summary>
        /// Writes every file of the zip under the folder, keeping the zip's subfolders and
        /// replacing files that are there, and returns the paths written in the zip's order.
        /// </summary>
        public static string[] UnZipTo(string zipPath, string folder)
        {
            List<string> written = new List<string>();
            using (ZipArchive zip = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (entry.Name == "")
                    {
                        continue;
                    }
                    string target = Path.Combine(folder, entry.FullName.Replace('\\', '/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                    written.Add(target);
                }
            }
            return written.ToArray();
        }
    }
}
