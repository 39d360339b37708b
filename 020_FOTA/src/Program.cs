/*
 * Runs one pass of the background downloader. It ensures the cache root exists, exits at once if
 * another instance holds the named mutex, then visits each per-IMEI subfolder in turn. For each
 * folder it builds a FotaDownloader and logs and skips folders where that fails. Only when the
 * check interval has passed does it ask the server for newer firmware, download it if one is
 * found, and save the folder's info either way.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Utilities;
using LitJson;

namespace FOTA
{
    static class Program
    {
        private static Mutex s_Mutex;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {           
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (!Directory.Exists(FotaConstants.LocalUpdateCachePath))
            {                
                Directory.CreateDirectory(FotaConstants.LocalUpdateCachePath);
            }

            // The static field keeps the mutex alive for the whole process. A second launch cannot
            // acquire it, so WaitOne(0) fails and that launch returns without touching any folder.
            s_Mutex = new Mutex(true, "FotaDownloaderMutex");
            if (!s_Mutex.WaitOne(0, false))
            {
                return;
            }
           
            String[] folders = Directory.GetDirectories(FotaConstants.LocalUpdateCachePath);
            FotaDownloader fotaDownloader = null;
            
            foreach (String folder in folders)
            {
                fotaDownloader = FotaDownloader.CreateFotaDownloader(folder);
                if (fotaDownloader == null)
                {
                    Log.WriteLog("FOTADownloader", Level.Info, "failed to create fotaDownloader in IMEI folder: " + folder);                                        
                    continue;
                }

                Log.WriteLog("FOTADownloader", Level.Info, "check IMEI folder: " + folder);
                if (fotaDownloader.TimeToCheck())
                {
                    if (fotaDownloader.NewFirmwareOnServer())
                    {
                        fotaDownloader.Download();
                    }                    
                    // This runs after every check, whether or not a download happened.
                    fotaDownloader.SaveFotaInfo();
                }
                else
                {
                    Log.WriteLog("FOTADownloader", Level.Info, "not need to check");
                }
                Log.WriteLog("FOTADownloader", Level.Info, "===============================");                
            }                     
        }       
    }   
}
