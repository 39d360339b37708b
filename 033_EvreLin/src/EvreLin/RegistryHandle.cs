/*
 * Stores sync account profiles in the current user's registry, one subkey per account named by a
 * GUID under ServiceProfile, plus shared keys for the sync period (RegularSync), a Notify flag
 * (SyncNotify) and a bounded list of removed accounts (ServiceProfileBackUp). The add, update and
 * remove paths write the profile and may then set Notify and post a WM_COMMAND to the manager
 * window, so the running manager reacts. That window is found by its title and cached in the one
 * static field. RemovePartnership copies the account name and the contact and calendar sync times
 * into the backup list before it deletes a profile. AddPartnership looks that list up by the name
 * before '@' to reuse the GUID and the times. Readers that take no GUID use the first subkey the
 * registry lists, and some readers create missing keys or values with defaults as a side effect.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AddPCAccount;


namespace EvreLin
{

    /// <summary>
    /// Static helpers that keep each sync account ("partnership") under
    /// HKCU\Software\Alririo\EvreLin\ServiceProfile\&lt;GUID&gt;. Every method opens its keys and
    /// closes them before returning. Methods named "This…" act on the first profile subkey only.
    /// </summary>
    public class RegistryHandle
    {
        #region variables
        /// <summary>
        /// Handle of the manager window. It is looked up with FindWindow the first time it is
        /// needed and then kept in this static field for the life of the process. Each notify path
        /// below checks it for zero, looks it up once if needed, and posts only when the lookup
        /// succeeded, so a missing window means no message is sent and no error is raised.
        /// </summary>
        static IntPtr prevInstance = IntPtr.Zero;
        /// <summary>
        /// Window title passed to FindWindow. Every WM_COMMAND post in this class depends on this
        /// lookup, so changing the string stops all of them from reaching the manager.
        /// </summary>
        private const string SYNC_MANAGER_WINDOW_NAME = "EvreLinManager";
        /// <summary>
        /// The WM_COMMAND message number. Commands are posted as wParam = WA_EVRELIN_FINISH + a
        /// command code, e.g. 256 + 2 = 258 asks the window to reset its period.
        /// </summary>
        private const int WM_COMMAND = 273;
        private const int WA_EVRELIN_FINISH = 256;
        /// <summary>
        /// Command codes added to WA_EVRELIN_FINISH to form wParam. StartSyncToSyncManager posts
        /// 256 + 1 = 257, SetNotifyRegistryValue posts 256 + 3 = 259, and the add, update and
        /// remove paths post 256 + 2 = 258.
        /// </summary>
        private const int WA_EVRELIN_START_SYNC = 1;
        private const int WA_EVRELIN_RESET_PERIOD = 2;
        private const int WA_EVRELIN_REMOVE_NOTIFY = 3;
        private const int WA_EVRELIN_STOP_SYNC = 4;
        #endregion

        #region Registry key handle from sync partnership number
        /// <summary>
        /// Returns the number of profile subkeys, or -1 when reading fails inside the try. Reading
        /// it has side effects: it creates RegularSync with RegSyncPeriod "0" and an empty
        /// ServiceProfile key when they are absent, so a fresh install reports 0 rather than -1.
        /// </summary>
        public static int SyncPartnershipCount
        {
            get
            {
                RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
                // RegularSync is opened only so that it can be created with a default period when
                // it is missing. Its value is not read here, and this part runs before the try, so
                // a failure here is not turned into -1.
                RegistryKey rkRegularSync = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\RegularSync", true);
                if (rkRegularSync == null)
                {
                    rkRegularSync = rkHKCU.CreateSubKey(@"Software\Alririo\EvreLin\RegularSync");
                    rkRegularSync.SetValue("RegSyncPeriod", "0");
                }

                RegistryKey rkServiceProfile = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfile", true);
                try
                {
                    int nProNCount = 0;
                    if (rkServiceProfile == null)
                    {
                        rkServiceProfile = rkHKCU.CreateSubKey(@"Software\Alririo\EvreLin\ServiceProfile");
                    }
                    // SubKeyCount counts GUID subkeys, not values, so a ServiceProfile key created
                    // just above yields 0.
                    nProNCount = rkServiceProfile.SubKeyCount;

                    if (rkHKCU != null)
                    {
                        rkHKCU.Close();
                    }

                    if (rkRegularSync != null)
                    {
                        rkRegularSync.Close();
                    }
                    if (rkServiceProfile != null)
                    {
                        rkServiceProfile.Close();
                    }
                    return nProNCount;
                }
                catch
                {
                    if (rkHKCU != null)
                    {
                        rkHKCU.Close();
                    }

                    if (rkRegularSync != null)
                    {
                        rkRegularSync.Close();
                    }
                    if (rkServiceProfile != null)
                    {
                        rkServiceProfile.Close();
                    }
                    // -1 separates a registry failure from an empty list, so a caller that
                    // compares the count with 0 has to handle -1 on its own.
                    return -1;
                }

            }
        }

        #endregion

        #region APIs for adding partnership

        /// <summary>
        /// Writes a full profile for the account and then adjusts shared state. The GUID comes from
        /// a backup of a removed account whose name before '@' matches, or a new one is made.
        /// RegSyncPeriod is always overwritten, and the Notify flag and the manager window are
        /// updated. Last, the service Dll values under HKLM are checked. If any of them changed, a
        /// helper is moved into the startup folder and run to completion before the keys are
        /// closed.
        /// </summary>
        public static void AddPartnership(CSyncPartnership partnership)
        {
            RegistryKey rkServiceProfileSub;
            RegistryKey rkServiceProfileRoot = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkLMRoot = Microsoft.Win32.Registry.LocalMachine;
            RegistryKey rkRegSyncRoot;

            string strProfileSubKey = "Software\\Alririo\\EvreLin\\ServiceProfile\\";

            CSyncPartnershipBackUp BackUpProfile = new CSyncPartnershipBackUp();
            // Looks up the backup list by the part of the account before '@'. The
            // CSyncPartnershipBackUp made on the line above is replaced by the object returned
            // here.
            BackUpProfile = BackUpServiceProfileWithAdd(partnership.m_strAccountName);
            Guid guid;
           

            if (!BackUpProfile.m_strPartnershipGUID.Equals(""))
            {
                partnership.m_strLastSyncTimeContact = BackUpProfile.m_strLastSyncTimeContact;
                partnership.m_strLastSyncTimeCalendar = BackUpProfile.m_strLastSyncTimeCalendar;
                strProfileSubKey = strProfileSubKey + BackUpProfile.m_strPartnershipGUID;
            }
            else
            {
                // No backup matched, so a fresh GUID in its default text form, 32 hex digits with
                // hyphens, names the subkey.
                guid = Guid.NewGuid();
                strProfileSubKey = strProfileSubKey + guid.ToString();
            }

            // OpenSubKey returns null when the key is absent, and creating it then covers both
            // cases. These are a new GUID, and a backup GUID whose profile RemovePartnership
            // already deleted.
            rkServiceProfileSub = rkServiceProfileRoot.OpenSubKey(strProfileSubKey, true);

            if (rkServiceProfileSub == null)
            {
                rkServiceProfileSub = rkServiceProfileRoot.CreateSubKey(strProfileSubKey);
            }

            // These SetValue calls take no kind, so string fields are stored as REG_SZ. A null
            // field makes SetValue throw, and the values after it are then not written.
            rkServiceProfileSub.SetValue("Account", partnership.m_strAccountName);
            rkServiceProfileSub.SetValue("SavePassword", partnership.m_strSavePassword);
            rkServiceProfileSub.SetValue("SyncContact", partnership.m_strSyncContact);
            rkServiceProfileSub.SetValue("SyncCalendar", partnership.m_strSyncCalendar);
            rkServiceProfileSub.SetValue("SyncTask", partnership.m_strSyncTask);
            rkServiceProfileSub.SetValue("SyncPhoto", partnership.m_strSyncPhoto);
            rkServiceProfileSub.SetValue("SyncVideo", partnership.m_strSyncVideo);
            rkServiceProfileSub.SetValue("ConflictMaster", partnership.m_strSyncConflictMaster);
            rkServiceProfileSub.SetValue("SyncPhotoPath", partnership.m_strSyncPhotoPath);
            rkServiceProfileSub.SetValue("PhotoAlbumName", partnership.m_strPhotoAlbumName);
            rkServiceProfileSub.SetValue("PhotoAlbumPrivacy", partnership.m_strPhotoAlbumPrivacy);
            rkServiceProfileSub.SetValue("SyncVideoPath", partnership.m_strSyncVideoPath);
            rkServiceProfileSub.SetValue("PhotoAlbumSyncId", partnership.m_strPhotoAlbumSyncID);  
            rkServiceProfileSub.SetValue("YoutubeID", partnership.m_strYoutubeID);  
            
            //Password EncryptionDecryption
            EncryptionDecryption EncryptDecrypt = new EncryptionDecryption();
            // Only the encoded form reaches the registry. GetThisPartnership and GetPartnership
            // call decode on this same value, so encode and decode must stay a matching pair.
            string strEncrypted = EncryptDecrypt.encode(partnership.m_strPassword);
            rkServiceProfileSub.SetValue("Password", strEncrypted);

            rkServiceProfileSub.SetValue("LastSyncTime", partnership.m_strLastSyncTime);
            rkServiceProfileSub.SetValue("LastSyncTimeContact", partnership.m_strLastSyncTimeContact);
            rkServiceProfileSub.SetValue("LastSyncTimeCalendar", partnership.m_strLastSyncTimeCalendar);            
            rkServiceProfileSub.SetValue("LastSyncResult", partnership.m_strLastSyncResult);
            // Per-type results are stored as DWORDs. The readers cast them back with (int), which
            // unboxes correctly only for a DWORD value.
            rkServiceProfileSub.SetValue("LastSyncResultContact", partnership.m_nLastSyncResultContact, RegistryValueKind.DWord);
            rkServiceProfileSub.SetValue("LastSyncResultCalendar", partnership.m_nLastSyncResultCalendar, RegistryValueKind.DWord);
            rkServiceProfileSub.SetValue("LastSyncResultPhoto", partnership.m_nLastSyncResultPhoto, RegistryValueKind.DWord);
            rkServiceProfileSub.SetValue("LastSyncResultVideo", partnership.m_nLastSyncResultVideo, RegistryValueKind.DWord);
            rkServiceProfileSub.SetValue("Server", partnership.m_strServer);
            rkServiceProfileSub.SetValue("LinkType", partnership.m_strLinkType);
            // EnableMerge and AllContacts are written here, but UpdatePartnership does not write
            // them. GetPartnership falls back to 0 when either is missing.
            rkServiceProfileSub.SetValue("EnableMerge", partnership.m_nEnableMerge, RegistryValueKind.DWord);
            rkServiceProfileSub.SetValue("AllContacts", partnership.m_nAllContacts, RegistryValueKind.DWord);

            //Sync schedule
            rkRegSyncRoot = rkServiceProfileRoot.OpenSubKey(@"Software\Alririo\EvreLin\RegularSync", true);
            if (rkRegSyncRoot == null)
            {
                rkRegSyncRoot = rkServiceProfileRoot.CreateSubKey(@"Software\Alririo\EvreLin\RegularSync");
            }
            // The period is one shared value for all profiles, so adding any account replaces the
            // period chosen for the others.
            rkRegSyncRoot.SetValue("RegSyncPeriod", partnership.m_strSyncSchedule);
            //evrelinmemo/2008-08-07
            //Software\Alririo\EvreLin\syncnotify
            RegistryKey rkSyncNotifyKey = rkServiceProfileRoot.OpenSubKey(@"Software\Alririo\EvreLin\SyncNotify", true);
            // SyncNotify is not created here; without it, the flag and message steps are skipped.
            // When the key is present, its Notify value must exist and hold text that
            // Convert.ToInt16 accepts, or the add stops with an exception after the profile has
            // been written.
            if (rkSyncNotifyKey != null)
            {
                string strValue = rkSyncNotifyKey.GetValue("Notify").ToString();
                //evrelinmemo/2008-05-22
                if (Convert.ToInt16(strValue) != 1) //is not in sync
                {
                    //evrelinmemo/2008-05-26
                    //0: decide by time alone
                    //1: decide by manual alone
                    //2: decide by both
                    rkSyncNotifyKey.SetValue("Notify", 2, RegistryValueKind.DWord);
                    //Software\Alririo\EvreLin\SyncNotify
                    rkSyncNotifyKey.Flush();

                    // The Flush above runs before the post, so Notify = 2 is on the store when the
                    // manager handles command 258. When Notify is already 1, neither the value nor
                    // the message changes.
                    if (prevInstance == IntPtr.Zero)
                    {
                        prevInstance = WindowsMessageProcess.FindWindow(
                            IntPtr.Zero, SYNC_MANAGER_WINDOW_NAME);
                    }
                    if (prevInstance != IntPtr.Zero)
                    {
                        WindowsMessageProcess.PostMessage(prevInstance,
                            WM_COMMAND, WA_EVRELIN_FINISH + WA_EVRELIN_RESET_PERIOD, 0);
                    }
                }
            }

            //start or stop evrelin service via registry.
            bool bModify = false;
            // The next two blocks compare each service's Dll value under HKLM\Services with a
            // fixed file name and rewrite it when it differs. bModify records whether either write
            // happened. A missing service key is skipped, but a key that has no Dll value throws
            // on ToString.
            RegistryKey rkLMService = rkLMRoot.OpenSubKey(@"Services\evreLin", true);
            if (rkLMService != null)
            {
                if (rkLMService.GetValue("Dll").ToString() != "BraneVio.dll")
                {
                    rkLMService.SetValue("Dll", "BraneVio.dll");
                    bModify = true;
                }
                // Flush puts the new Dll value on the store before the helper below is started.
                rkLMService.Flush();
            }
            RegistryKey rkPOOMService = rkLMRoot.OpenSubKey(@"Services\alririoPoomMonitor", true);
            if (rkPOOMService != null)
            {
                if (rkPOOMService.GetValue("Dll").ToString() != "AlririoPoomMonitorService.dll")
                {
                    rkPOOMService.SetValue("Dll", "AlririoPoomMonitorService.dll");
                    bModify = true;
                }
                rkPOOMService.Flush();
            }

            // This block runs only when a Dll value was rewritten. The helper is moved from the
            // application folder into the startup folder, replacing any copy already there, and is
            // then started from the startup path.
            if (bModify)
            {
                // Folder id 38 is passed to SystemFolderPath; the helper sits in its evrelin
                // subfolder. A failure to build the FileInfo is swallowed and leaves it null, so
                // the move is skipped.
                string strStartAlririoService = SystemFolderPath.getPath(38);
                strStartAlririoService += "\\evrelin\\StartAlririoService.exe";
                FileInfo fiStartAlririoService = null;
                try
                {
                    fiStartAlririoService = new FileInfo(strStartAlririoService);
                }
                catch
                {
                }
                
                string strStartup = null;
                try
                {
                    // Folder id 7 goes to the same helper. If that call throws, the path falls
                    // back to \windows\startup.
                    strStartup = SystemFolderPath.getPath(7);
                }
                catch
                {
                    strStartup = "\\windows\\startup";
                }
                strStartup += "\\StartAlririoService.exe";
                // The move is tried only when the source file exists. A failed delete or move is
                // swallowed, so the start below runs whatever file, if any, sits at the startup
                // path.
                if (fiStartAlririoService != null && fiStartAlririoService.Exists)
                {
                    try
                    {
                        if (File.Exists(strStartup))
                        {
                            File.Delete(strStartup);
                        }
                        fiStartAlririoService.MoveTo(strStartup);
                    }
                    catch
                    {
                    }
                }

                // Process.Start can return null when no new process is made, and the wait is then
                // skipped. WaitForExit has no timeout, so AddPartnership does not return until the
                // helper ends.
                Process proc = Process.Start(strStartup, "");
                if (proc != null)
                {
                    proc.WaitForExit();
                }
            }

            

            if (rkServiceProfileRoot != null)
            {
                rkServiceProfileRoot.Close();
            }
            if (rkLMRoot != null)
            {
                rkLMRoot.Close();
            }
            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.Close();
            }
            if (rkRegSyncRoot != null)
            {
                rkRegSyncRoot.Close();
            }
            if (rkSyncNotifyKey != null)
            {
                rkSyncNotifyKey.Close();
            }
            if (rkLMService != null)
            {
                rkLMService.Close();
            }
            if (rkPOOMService != null)
            {
                rkPOOMService.Close();
            }
        }
        #endregion

        #region APIs for updating profile

        /// <summary>
        /// Rewrites an existing profile in place. Nothing is created when
        /// ServiceProfile\&lt;GUID&gt; is missing; then only the root key is closed. Unlike
        /// AddPartnership, it leaves EnableMerge and AllContacts alone. It writes the period and
        /// notifies the manager only when RegularSync did not exist or the period changed.
        /// </summary>
        public static void UpdatePartnership(string strPartnershipGUID, CSyncPartnership partnership)
        {
            RegistryKey rkServiceProfileSub;
            RegistryKey rkServiceProfileRoot = Microsoft.Win32.Registry.CurrentUser;

            string strProfileSubKey = "Software\\Alririo\\EvreLin\\ServiceProfile\\";
            strProfileSubKey = strProfileSubKey + strPartnershipGUID;

            rkServiceProfileSub = rkServiceProfileRoot.OpenSubKey(strProfileSubKey, true);

            if (rkServiceProfileSub != null)
            {
                // Most fields go through ToString, so a null string field throws
                // NullReferenceException at that line. The three photo-album fields are passed as
                // they are.
                rkServiceProfileSub.SetValue("Account", partnership.m_strAccountName.ToString());
                rkServiceProfileSub.SetValue("SavePassword", partnership.m_strSavePassword.ToString());
                //Password EncryptionDecryption
                EncryptionDecryption EncryptDecrypt = new EncryptionDecryption();
                string strEncrypted = EncryptDecrypt.encode(partnership.m_strPassword.ToString());
                rkServiceProfileSub.SetValue("Password", strEncrypted);

                rkServiceProfileSub.SetValue("SyncContact", partnership.m_strSyncContact.ToString());
                rkServiceProfileSub.SetValue("SyncCalendar", partnership.m_strSyncCalendar.ToString());
                rkServiceProfileSub.SetValue("SyncTask", partnership.m_strSyncTask.ToString());
                rkServiceProfileSub.SetValue("SyncPhoto", partnership.m_strSyncPhoto.ToString());
                rkServiceProfileSub.SetValue("SyncVideo", partnership.m_strSyncVideo.ToString());
                rkServiceProfileSub.SetValue("ConflictMaster", partnership.m_strSyncConflictMaster.ToString());
                rkServiceProfileSub.SetValue("SyncPhotoPath", partnership.m_strSyncPhotoPath.ToString());
                rkServiceProfileSub.SetValue("PhotoAlbumName", partnership.m_strPhotoAlbumName);
                rkServiceProfileSub.SetValue("PhotoAlbumSyncId", partnership.m_strPhotoAlbumSyncID);
                rkServiceProfileSub.SetValue("PhotoAlbumPrivacy", partnership.m_strPhotoAlbumPrivacy);
                rkServiceProfileSub.SetValue("SyncVideoPath", partnership.m_strSyncVideoPath.ToString());
                rkServiceProfileSub.SetValue("YoutubeID", partnership.m_strYoutubeID.ToString());
                rkServiceProfileSub.SetValue("LastSyncTime", partnership.m_strLastSyncTime.ToString());
                rkServiceProfileSub.SetValue("LastSyncTimeContact", partnership.m_strLastSyncTimeContact.ToString());
                rkServiceProfileSub.SetValue("LastSyncTimeCalendar", partnership.m_strLastSyncTimeCalendar.ToString());
                rkServiceProfileSub.SetValue("LastSyncResult", partnership.m_strLastSyncResult.ToString());
                rkServiceProfileSub.SetValue("LastSyncResultContact", partnership.m_nLastSyncResultContact, RegistryValueKind.DWord);
                rkServiceProfileSub.SetValue("LastSyncResultCalendar", partnership.m_nLastSyncResultCalendar, RegistryValueKind.DWord);
                rkServiceProfileSub.SetValue("LastSyncResultPhoto", partnership.m_nLastSyncResultPhoto, RegistryValueKind.DWord);
                rkServiceProfileSub.SetValue("LastSyncResultVideo", partnership.m_nLastSyncResultVideo, RegistryValueKind.DWord);
                rkServiceProfileSub.SetValue("Server", partnership.m_strServer.ToString());
                rkServiceProfileSub.SetValue("LinkType", partnership.m_strLinkType.ToString());
                //Sync schedule
                RegistryKey rkRegSyncRoot = rkServiceProfileRoot.OpenSubKey(@"Software\Alririo\EvreLin\RegularSync", true);
                // RegularSync is missing, so it is created with the new period and the manager is
                // told. On this path SyncNotify is opened without a null check, so that key and
                // its Notify value must already exist.
                if (rkRegSyncRoot == null)
                {
                    rkRegSyncRoot = rkServiceProfileRoot.CreateSubKey(@"Software\Alririo\EvreLin\RegularSync");
                    rkRegSyncRoot.SetValue("RegSyncPeriod", partnership.m_strSyncSchedule);

                    //evrelinmemo/2008-08-07
                    //Software\Alririo\EvreLin\syncnotify
                    RegistryKey rkSyncNotifyKey = rkServiceProfileRoot.OpenSubKey(@"Software\Alririo\EvreLin\SyncNotify", true);
                    string strValue = rkSyncNotifyKey.GetValue("Notify").ToString();
                    //evrelinmemo/2008-05-22
                    if (Convert.ToInt16(strValue) != 1) //is not in sync
                    {
                        //evrelinmemo/2008-05-26
                        //0: decide by time alone
                        //1: decide by manual alone
                        //2: decide by both
                        rkSyncNotifyKey.SetValue("Notify", 2, RegistryValueKind.DWord); //Software\Alririo\EvreLin\SyncNotify
                        rkSyncNotifyKey.Flush();

                        if (prevInstance == IntPtr.Zero)
                        {
                            prevInstance = WindowsMessageProcess.FindWindow(
                                IntPtr.Zero, SYNC_MANAGER_WINDOW_NAME);
                        }
                        if (prevInstance != IntPtr.Zero)
                        {
                            WindowsMessageProcess.PostMessage(prevInstance,
                                WM_COMMAND, WA_EVRELIN_FINISH + WA_EVRELIN_RESET_PERIOD, 0);
                        }
                    }
                    if (rkSyncNotifyKey != null)
                    {
                        rkSyncNotifyKey.Close();
                    }
                }
                else
                {
                    // For example, stored "60" and new "60" leave everything as it is, and no 258
                    // message is sent. New "30" rewrites the value and, unless Notify is 1, sets
                    // Notify to 2 and posts 258. The comparison is exact string equality, so "060"
                    // counts as a change.
                    string strRegSyncPeriod = rkRegSyncRoot.GetValue("RegSyncPeriod").ToString();
                    if (strRegSyncPeriod != partnership.m_strSyncSchedule)
                    {
                        rkRegSyncRoot.SetValue("RegSyncPeriod", partnership.m_strSyncSchedule);

                        //evrelinmemo/2008-08-07
                        //Software\Alririo\EvreLin\syncnotify
                        RegistryKey rkSyncNotifyKey = rkServiceProfileRoot.OpenSubKey(@"Software\Alririo\EvreLin\SyncNotify", true);
                        string strValue = rkSyncNotifyKey.GetValue("Notify").ToString();
                        //evrelinmemo/2008-05-22
                        if (Convert.ToInt16(strValue) != 1) //is not in sync
                        {
                            //evrelinmemo/2008-05-26
                            //0: decide by time alone
                            //1: decide by manual alone
                            //2: decide by both
                            rkSyncNotifyKey.SetValue("Notify", 2, RegistryValueKind.DWord); //Software\Alririo\EvreLin\SyncNotify
                            rkSyncNotifyKey.Flush();

                            if (prevInstance == IntPtr.Zero)
                            {
                                prevInstance = WindowsMessageProcess.FindWindow(
                                    IntPtr.Zero, SYNC_MANAGER_WINDOW_NAME);
                            }
                            if (prevInstance != IntPtr.Zero)
                            {
                                WindowsMessageProcess.PostMessage(prevInstance,
                                    WM_COMMAND, WA_EVRELIN_FINISH + WA_EVRELIN_RESET_PERIOD, 0);
                            }
                        }
                        if (rkSyncNotifyKey != null)
                        {
                            rkSyncNotifyKey.Close();
                        }
                    }
                }
                if (rkRegSyncRoot != null)
                {
                    rkRegSyncRoot.Close();
                }

            }

            if (rkServiceProfileRoot != null)
            {
                rkServiceProfileRoot.Close();
            }
            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.Close();
            }
        }

        /// <summary>
        /// Writes six values for an existing profile: YoutubeID, PhotoAlbumSyncId, LastSyncTime,
        /// LastSyncResult and the contact and calendar sync times. The password, options, period
        /// and Notify flag are left alone. A missing profile is skipped, and a null string field
        /// other than the album sync id throws at ToString.
        /// </summary>
        public static void UpdateSimplePartnership(string strPartnershipGUID, CSyncPartnership partnership)
        {
            RegistryKey rkServiceProfileSub;
            RegistryKey rkServiceProfileRoot = Microsoft.Win32.Registry.CurrentUser;

            string strProfileSubKey = "Software\\Alririo\\EvreLin\\ServiceProfile\\";
            strProfileSubKey = strProfileSubKey + strPartnershipGUID;

            rkServiceProfileSub = rkServiceProfileRoot.OpenSubKey(strProfileSubKey, true);

            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.SetValue("YoutubeID", partnership.m_strYoutubeID.ToString());
                rkServiceProfileSub.SetValue("PhotoAlbumSyncId", partnership.m_strPhotoAlbumSyncID);
                rkServiceProfileSub.SetValue("LastSyncTime", partnership.m_strLastSyncTime.ToString());
                rkServiceProfileSub.SetValue("LastSyncResult", partnership.m_strLastSyncResult.ToString());
                rkServiceProfileSub.SetValue("LastSyncTimeContact", partnership.m_strLastSyncTimeContact.ToString());
                rkServiceProfileSub.SetValue("LastSyncTimeCalendar", partnership.m_strLastSyncTimeCalendar.ToString());
            }

            if (rkServiceProfileRoot != null)
            {
                rkServiceProfileRoot.Close();
            }
            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.Close();
            }
        }

        /// <summary>
        /// Stores the save-password flag and the encoded password for one profile. strSave goes in
        /// as given, and GetThisSavePassword later parses it with Convert.ToBoolean, so only "True"
        /// or "False" text reads back without an exception.
        /// </summary>
        public static void UpdateSimplePartnershipAccountData(string strPartnershipGUID, string strPassword, string strSave)
        {
            RegistryKey rkServiceProfileSub;
            RegistryKey rkServiceProfileRoot = Microsoft.Win32.Registry.CurrentUser;

            string strProfileSubKey = "Software\\Alririo\\EvreLin\\ServiceProfile\\";
            strProfileSubKey = strProfileSubKey + strPartnershipGUID;

            rkServiceProfileSub = rkServiceProfileRoot.OpenSubKey(strProfileSubKey, true);

            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.SetValue("SavePassword", strSave.ToString());
                //Password EncryptionDecryption
                EncryptionDecryption EncryptDecrypt = new EncryptionDecryption();
                string strEncrypted = EncryptDecrypt.encode(strPassword);
                rkServiceProfileSub.SetValue("Password", strEncrypted);
            }

            if (rkServiceProfileRoot != null)
            {
                rkServiceProfileRoot.Close();
            }
            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.Close();
            }
        }
        #endregion

        #region APIs for enabled and disabled PIM status change

        /// <summary>
        /// Writes the contact and calendar enable flags from the partnership. The four per-type
        /// result DWORDs are written only when bResetResult is true; with false, the stored results
        /// stay as they were. A missing profile is skipped.
        /// </summary>
        public static void DisablePIMPartnership(string strPartnershipGUID, CSyncPartnership partnership, bool bResetResult)
        {
            RegistryKey rkServiceProfileSub;
            RegistryKey rkServiceProfileRoot = Microsoft.Win32.Registry.CurrentUser;
            string strProfileSubKey = "Software\\Alririo\\EvreLin\\ServiceProfile\\";
            strProfileSubKey = strProfileSubKey + strPartnershipGUID;
            rkServiceProfileSub = rkServiceProfileRoot.OpenSubKey(strProfileSubKey, true);

            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.SetValue("SyncContact", partnership.m_strSyncContact.ToString());
                rkServiceProfileSub.SetValue("SyncCalendar", partnership.m_strSyncCalendar.ToString());
                if (bResetResult)
                {
                    rkServiceProfileSub.SetValue("LastSyncResultContact", partnership.m_nLastSyncResultContact, RegistryValueKind.DWord);
                    rkServiceProfileSub.SetValue("LastSyncResultCalendar", partnership.m_nLastSyncResultCalendar, RegistryValueKind.DWord);
                    rkServiceProfileSub.SetValue("LastSyncResultPhoto", partnership.m_nLastSyncResultPhoto, RegistryValueKind.DWord);
                    rkServiceProfileSub.SetValue("LastSyncResultVideo", partnership.m_nLastSyncResultVideo, RegistryValueKind.DWord);
                }
            }

            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.Close();
            }
            if (rkServiceProfileRoot != null)
            {
                rkServiceProfileRoot.Close();
            }

        }

        #endregion




        #region APIs for Check Active Sync Partners
        /// <summary>
        /// Returns true only when the Partners key exists and has at least one subkey. The key is
        /// opened read-only, and its values and the contents of its subkeys are not examined.
        /// </summary>
        public static bool HaveActiveSyncPartners()
        {
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkPartners = null; 
            bool bHavaPartners = true;

            rkPartners = rkHKCU.OpenSubKey(@"Software\Microsoft\ActiveSync\Partners", false);
            if(rkPartners == null || rkPartners.SubKeyCount == 0)
            {
                bHavaPartners = false ;
            }

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkPartners != null)
            {
                rkPartners.Close();
            }

            return bHavaPartners ; 
        }
        #endregion

        #region APIs for Check Same Account 
        /// <summary>
        /// Normalizes the part of an address before '@'. It drops everything from the first '+' and
        /// removes every '.', so "John.Doe+work" becomes "John.Doe" and then "JohnDoe". It does not
        /// change case; IsInPCSyncAccounts lowercases first.
        /// </summary>
        public static string GoogleAccountPolicy(string strAccountName)
        {
            return strAccountName.Split('+')[0].Replace(".", "");
        }

        public static bool IsInPCSyncAccounts(RegistryKey rkPCGUIDKey, string strAccountName)
        {
            bool bAlreadySync = false;
            if (rkPCGUIDKey != null)
            {
                string[] arrValues = rkPCGUIDKey.GetValueNames();
                int nDot;
                foreach (string strValue in arrValues)
                {
                    // nDot is only a copy of the index, so the test comes down to intIndex == 0.
                    nDot = -1;

                    int intIndex = strValue.IndexOf(strAccountName);
                    nDot = intIndex;
                    if (intIndex > -1 && nDot == 0)
                    {
                        bAlreadySync = true;
                        break;
                    }
                }
            }
            return bAlreadySync;
        }
        
        public static bool IsInPCSyncAccounts(string strAccountName)
        {
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkPCGUIDKeyRoot = null;
            bool bAlreadySync = false;

            if (!string.IsNullOrEmpty(strAccountName))
            {
                // The match against value names is case-sensitive, so after this step only
                // lowercase value names can match.
                strAccountName = strAccountName.ToLower();

                if (-1 == strAccountName.IndexOf('@'))
                {
                    strAccountName = GoogleAccountPolicy(strAccountName);
                    strAccountName += "@gmail.com";
                }
                else
                {
                    // Only the part before the first '@' gets the plus and dot rules. Element 1
                    // keeps the domain up to any second '@', and anything after that is dropped.
                    strAccountName = GoogleAccountPolicy(strAccountName.Split('@')[0]) + "@" + strAccountName.Split('@')[1];
                }

                IntPtr lpMutexAttributes = new IntPtr(0);
                IntPtr hMutex = new IntPtr(0);
                // A named mutex shared with other processes guards the PCEvreLin keys while they
                // are read. The wait is about 2^31 ms, which is effectively unbounded.
                hMutex = Win32Calls.CreateMutex(lpMutexAttributes, false, "MutexPCSyncAccount");
                Win32Calls.WaitForSingleObject(hMutex, 0x7fffffff);

                try
                {
                    // A missing key leaves bAlreadySync false. Any exception while reading is
                    // swallowed, so control always reaches the mutex release below.
                    rkPCGUIDKeyRoot = rkHKCU.OpenSubKey("Software\\\\ALRIRIO\\\\EvreLin\\\\PCEvreLin", false);
                    if (rkPCGUIDKeyRoot != null)
                    {
                        string[] arrSubKeys = rkPCGUIDKeyRoot.GetSubKeyNames();
                        foreach (string strSubKey in arrSubKeys)
                        {
                            RegistryKey rkPCGUIDSubKey = null;
                            rkPCGUIDSubKey = rkPCGUIDKeyRoot.OpenSubKey(strSubKey, false);
                            if (rkPCGUIDSubKey != null)
                            {
                                // The loop stops at the first subkey that matches, and each subkey
                                // is closed right after its check.
                                bAlreadySync = IsInPCSyncAccounts(rkPCGUIDSubKey, strAccountName);
                                rkPCGUIDSubKey.Close();
                            }
                            if (bAlreadySync)
                            {
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }

                // Release and close run after the try/catch on both the normal and the
                // swallowed-error path, so the mutex is not left held.
                Win32Calls.ReleaseMutex(hMutex);
                Win32Calls.CloseHandle(hMutex);

                if (rkHKCU != null)
                {
                    rkHKCU.Close();
                }
                if (rkPCGUIDKeyRoot != null)
                {
                    rkPCGUIDKeyRoot.Close();
                }
            }
            return bAlreadySync;
        }
        #endregion

        #region APIs for getting partnership, (applies only in MS ActiveSync and Google)

        /// <summary>
        /// Builds a partnership from the first name GetSubKeyNames returns. With several profiles,
        /// which one is read depends on the order the registry lists them. With no ServiceProfile
        /// key or no subkeys, it returns a fresh CSyncPartnership without reading the period.
        /// </summary>
        public static CSyncPartnership GetThisPartnership()
        {
            CSyncPartnership partnership = new CSyncPartnership();
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkService = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfile", true);
            if (rkService == null || rkService.SubKeyCount == 0)
            {
                if (rkHKCU != null)
                {
                    rkHKCU.Close();
                }
                if (rkService != null)
                {
                    rkService.Close();
                }

                return partnership;
            }

            RegistryKey rkServiceProfileSub;
            //Get first serial number of subkey
            int nCount = 0;
            string[] arrSubKeyNames = rkService.GetSubKeyNames();

            foreach (string strSubKeyName in arrSubKeyNames)
            {
                // nCount turns the foreach into a single pass: it is 1 after the first profile is
                // read, and the next iteration breaks.
                if (nCount > 0)
                {
                    break;
                }
                rkServiceProfileSub = rkService.OpenSubKey(strSubKeyName);
                partnership.m_strPartnershipGUID = strSubKeyName;
                // These values must exist. GetValue returns null for a missing name, and ToString
                // on null throws a NullReferenceException that this method does not catch.
                partnership.m_strAccountName = rkServiceProfileSub.GetValue("Account").ToString();
                partnership.m_strSavePassword = rkServiceProfileSub.GetValue("SavePassword").ToString();

                //Password EncryptionDecryption
                EncryptionDecryption EncryptDecrypt = new EncryptionDecryption();
                partnership.m_strPassword = EncryptDecrypt.decode(
                    rkServiceProfileSub.GetValue("Password").ToString());

                partnership.m_strSyncContact = rkServiceProfileSub.GetValue("SyncContact").ToString();
                partnership.m_strSyncCalendar = rkServiceProfileSub.GetValue("SyncCalendar").ToString();
                partnership.m_strSyncTask = rkServiceProfileSub.GetValue("SyncTask").ToString();
                partnership.m_strSyncPhoto = rkServiceProfileSub.GetValue("SyncPhoto").ToString();
                partnership.m_strSyncVideo = rkServiceProfileSub.GetValue("SyncVideo").ToString();
                partnership.m_strSyncConflictMaster = rkServiceProfileSub.GetValue("ConflictMaster").ToString();
                partnership.m_strSyncPhotoPath = rkServiceProfileSub.GetValue("SyncPhotoPath").ToString();
                partnership.m_strSyncVideoPath = rkServiceProfileSub.GetValue("SyncVideoPath").ToString();
                partnership.m_strLastSyncTime = rkServiceProfileSub.GetValue("LastSyncTime").ToString();
                partnership.m_strLastSyncResult = rkServiceProfileSub.GetValue("LastSyncResult").ToString();
                partnership.m_strLastSyncTimeContact = rkServiceProfileSub.GetValue("LastSyncTimeContact").ToString();
                partnership.m_strLastSyncTimeCalendar = rkServiceProfileSub.GetValue("LastSyncTimeCalendar").ToString();
                partnership.m_strServer = rkServiceProfileSub.GetValue("Server").ToString();
                partnership.m_strLinkType = rkServiceProfileSub.GetValue("LinkType").ToString();

                // The album, YouTube and result values may be missing. Each read is guarded, so a
                // missing value leaves that field as CSyncPartnership set it.
                try
                {
                    partnership.m_strPhotoAlbumName = rkServiceProfileSub.GetValue("PhotoAlbumName").ToString();
                }
                catch (NullReferenceException)
                {
                    //value does not exist => do nothing if the partner ship is an MS Active Partnership
                }
                try
                {
                    partnership.m_strPhotoAlbumPrivacy = rkServiceProfileSub.GetValue("PhotoAlbumPrivacy").ToString();
                }
                catch (NullReferenceException)
                {
                    //value does not exist => do nothing if the partner ship is an MS Active Partnership
                }
                try
                {
                    partnership.m_strPhotoAlbumSyncID = rkServiceProfileSub.GetValue("PhotoAlbumSyncId").ToString();
                }
                catch (NullReferenceException)
                {
                    //value does not exist => do nothing if the partner ship is an MS Active Partnership
                }
                try
                {
                    partnership.m_strYoutubeID = rkServiceProfileSub.GetValue("YoutubeID").ToString();
                }
                catch (NullReferenceException)
                {
                    //value does not exist => do nothing if the partner ship is an MS Active Partnership
                }
                try
                {
                    // (int) unboxes a stored DWORD. For a missing value the cast of null throws
                    // NullReferenceException, which is ignored here.
                    partnership.m_nLastSyncResultContact = (int)rkServiceProfileSub.GetValue("LastSyncResultContact");
                }
                catch (NullReferenceException)
                {
                }
                try
                {
                    partnership.m_nLastSyncResultCalendar = (int)rkServiceProfileSub.GetValue("LastSyncResultCalendar");
                }
                catch (NullReferenceException)
                {
                }
                try
                {
                    partnership.m_nLastSyncResultPhoto = (int)rkServiceProfileSub.GetValue("LastSyncResultPhoto");
                }
                catch (NullReferenceException)
                {
                }
                try
                {
                    partnership.m_nLastSyncResultVideo = (int)rkServiceProfileSub.GetValue("LastSyncResultVideo");
                }
                catch (NullReferenceException)
                {
                }
                nCount++;

                rkServiceProfileSub.Close();

            }

            //Sync schedule
            RegistryKey rkRegSync = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\RegularSync", true);
            // The period lives outside the profile. A missing RegularSync key is created with "0",
            // and the partnership gets "0" as well.
            if (rkRegSync == null)
            {
                rkRegSync = rkHKCU.CreateSubKey(@"Software\Alririo\EvreLin\RegularSync");
                rkRegSync.SetValue("RegSyncPeriod", "0");
                partnership.m_strSyncSchedule = "0";
            }
            else
            {
                partnership.m_strSyncSchedule = rkRegSync.GetValue("RegSyncPeriod").ToString();
            }

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }
            if (rkRegSync != null)
            {
                rkRegSync.Close();
            }
            if (rkService != null)
            {
                rkService.Close();
            }

            return partnership;
        }

        /// <summary>
        /// Reads one profile by GUID. The first check only tests that ServiceProfile has some
        /// subkey. rkService is then reused for the GUID's own key. When that key is missing, the
        /// returned partnership has no GUID and no values set, and the period is not read.
        /// </summary>
        public static CSyncPartnership GetPartnership(string strPartnershipGUID)
        {
            CSyncPartnership partnership = new CSyncPartnership();
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkService = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfile", true);
            if (rkService == null || rkService.SubKeyCount == 0)
            {
                if (rkHKCU != null)
                {
                    rkHKCU.Close();
                }
                if (rkService != null)
                {
                    rkService.Close();
                }

                return partnership;
            }

            //get partnership subkey // Software\Alririo\EvreLin\ServiceProfile
            string strGUIDRoot = @"Software\Alririo\EvreLin\ServiceProfile\";
            strGUIDRoot += strPartnershipGUID;
            // From here on rkService is the profile key, not the ServiceProfile key opened above.
            rkService = rkHKCU.OpenSubKey(strGUIDRoot, true);

            if (rkService != null)
            {
                partnership.m_strPartnershipGUID = strPartnershipGUID;
                partnership.m_strAccountName = rkService.GetValue("Account").ToString();
                partnership.m_strSavePassword = rkService.GetValue("SavePassword").ToString();

                //Password EncryptionDecryption
                EncryptionDecryption EncryptDecrypt = new EncryptionDecryption();
                partnership.m_strPassword = EncryptDecrypt.decode(rkService.GetValue("Password").ToString());

                partnership.m_strSyncContact = rkService.GetValue("SyncContact").ToString();
                partnership.m_strSyncCalendar = rkService.GetValue("SyncCalendar").ToString();
                partnership.m_strSyncTask = rkService.GetValue("SyncTask").ToString();
                partnership.m_strSyncPhoto = rkService.GetValue("SyncPhoto").ToString();
                partnership.m_strSyncVideo = rkService.GetValue("SyncVideo").ToString();
                partnership.m_strSyncConflictMaster = rkService.GetValue("ConflictMaster").ToString();
                partnership.m_strSyncPhotoPath = rkService.GetValue("SyncPhotoPath").ToString();
                partnership.m_strSyncVideoPath = rkService.GetValue("SyncVideoPath").ToString();
                // A missing YoutubeID reads as empty here; the guarded read below writes it back.
                partnership.m_strYoutubeID = Convert.ToString(rkService.GetValue("YoutubeID"));
                partnership.m_strLastSyncTime = rkService.GetValue("LastSyncTime").ToString();
                partnership.m_strLastSyncResult = rkService.GetValue("LastSyncResult").ToString();
                partnership.m_strLastSyncTimeContact = rkService.GetValue("LastSyncTimeContact").ToString();
                partnership.m_strLastSyncTimeCalendar = rkService.GetValue("LastSyncTimeCalendar").ToString();
                partnership.m_strServer = rkService.GetValue("Server").ToString();
                partnership.m_strLinkType = rkService.GetValue("LinkType").ToString();
                try
                {
                    partnership.m_strPhotoAlbumName = rkService.GetValue("PhotoAlbumName").ToString();
                }
                catch (NullReferenceException)
                {
                    //value does not exist => do nothing if the partner ship is an MS Active Partnership
                }
                try
                {
                    partnership.m_strPhotoAlbumPrivacy = rkService.GetValue("PhotoAlbumPrivacy").ToString();
                }
                catch (NullReferenceException)
                {
                    //value does not exist => do nothing if the partner ship is an MS Active Partnership
                }
                try
                {
                    // When YoutubeID is missing, an empty value is written back so that later
                    // reads find it. This write is why the profile key is opened writable.
                    partnership.m_strYoutubeID = rkService.GetValue("YoutubeID").ToString();
                }
                catch (NullReferenceException)
                {
                    rkService.SetValue("YoutubeID", "");
                    //value does not exist => do nothing if the partner ship is an MS Active Partnership
                }
                try
                {
                    partnership.m_strPhotoAlbumSyncID = rkService.GetValue("PhotoAlbumSyncId").ToString();
                }
                catch (NullReferenceException)
                {
                    //value does not exist => do nothing if the partner ship is an MS Active Partnership
                }
                try
                {
                    partnership.m_nLastSyncResultContact = (int)rkService.GetValue("LastSyncResultContact");
                }
                catch (NullReferenceException)
                {
                }
                try
                {
                    partnership.m_nLastSyncResultCalendar = (int)rkService.GetValue("LastSyncResultCalendar");
                }
                catch (NullReferenceException)
                {
                }
                try
                {
                    partnership.m_nLastSyncResultPhoto = (int)rkService.GetValue("LastSyncResultPhoto");
                }
                catch (NullReferenceException)
                {
                }
                try
                {
                    partnership.m_nLastSyncResultVideo = (int)rkService.GetValue("LastSyncResultVideo");
                }
                catch (NullReferenceException)
                {
                }
                // EnableMerge and AllContacts catch every exception, so a missing or non-DWORD
                // value reads as 0 instead of failing.
                try
                {
                    partnership.m_nEnableMerge = (int)rkService.GetValue("EnableMerge");
                }
                catch (Exception)
                {
                    partnership.m_nEnableMerge = 0;
                }
                try
                {
                    partnership.m_nAllContacts = (int)rkService.GetValue("AllContacts");
                }
                catch (Exception)
                {
                    partnership.m_nAllContacts = 0;
                }

                //Sync schedule
                RegistryKey rkRegSync = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\RegularSync", true);
                // The period is read only when the profile key was found. As in
                // GetThisPartnership, a missing RegularSync key is created with "0".
                if (rkRegSync == null)
                {
                    rkRegSync = rkHKCU.CreateSubKey(@"Software\Alririo\EvreLin\RegularSync");
                    rkRegSync.SetValue("RegSyncPeriod", "0");
                    partnership.m_strSyncSchedule = "0";
                }
                else
                {
                    partnership.m_strSyncSchedule = rkRegSync.GetValue("RegSyncPeriod").ToString();
                }
                if (rkRegSync != null)
                {
                    rkRegSync.Close();
                }
            }

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkService != null)
            {
                rkService.Close();
            }

            return partnership;
        }
        #endregion

        #region APIs for deleting profile 
        /// <summary>
        /// Deletes one profile after saving its account name and contact and calendar sync times to
        /// the backup list. A later AddPartnership with the same name before '@' can then reuse the
        /// GUID and the times. The shared period is reset to "0". If RegularSync already existed
        /// and Notify is not 1, Notify becomes 2 and command 258 is posted. Nothing happens when
        /// ServiceProfile is missing.
        /// </summary>
        public static void RemovePartnership(string partcership_guid)
        {
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;

            RegistryKey rkService = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfile", true);

            if (rkService != null)
            {
                // The profile subkey must exist: a null key fails at GetValue, and DeleteSubKey
                // with true throws for a missing key.
                RegistryKey rkServiceSub = rkService.OpenSubKey(partcership_guid, true);
                CSyncPartnershipBackUp RmvProfile = new CSyncPartnershipBackUp();
                object objAccount = rkServiceSub.GetValue("Account");
                object objContacts = rkServiceSub.GetValue("LastSyncTimeContact");
                object objCalendar = rkServiceSub.GetValue("LastSyncTimeCalendar");

                // Missing values leave the backup fields as CSyncPartnershipBackUp set them.
                // BackUpServiceProfileWithRemove calls ToString on all three, so they must be
                // non-null by the time it runs.
                if (objAccount != null)
                {
                    RmvProfile.m_strAccountName = objAccount.ToString();
                }
                if (objContacts != null)
                {
                    RmvProfile.m_strLastSyncTimeContact = objContacts.ToString();
                }
                if (objCalendar != null)
                {
                    RmvProfile.m_strLastSyncTimeCalendar = objCalendar.ToString();
                }
                if (rkServiceSub != null)
                {
                    rkServiceSub.Close();
                }

                // The backup is written before the profile is deleted. Its values were copied into
                // RmvProfile above because the subkey is gone after the next line.
                BackUpServiceProfileWithRemove(partcership_guid, RmvProfile);
                rkService.DeleteSubKey(partcership_guid, true);

                //Sync schedule
                RegistryKey rkRegSync = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\RegularSync", true);
                // Either way the period ends as "0". The Notify step runs only when RegularSync
                // already existed.
                if (rkRegSync == null)
                {
                    rkRegSync = rkHKCU.CreateSubKey(@"Software\Alririo\EvreLin\RegularSync");
                    rkRegSync.SetValue("RegSyncPeriod", "0");
                }
                else
                {
                    rkRegSync.SetValue("RegSyncPeriod", "0");

                    //evrelinmemo/2008-08-07
                    //Software\Alririo\EvreLin\syncnotify
                    RegistryKey rkSyncNotifyKey = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\SyncNotify", true);
                    //evrelinmemo/2008-05-22
                    if (rkSyncNotifyKey != null)
                    {
                        string strValue = rkSyncNotifyKey.GetValue("Notify").ToString();
                        if (Convert.ToInt16(strValue) != 1) //is not in sync
                        {
                            //evrelinmemo/2008-05-26
                            //0: decide by time alone
                            //1: decide by manual alone
                            //2: decide by both
                            rkSyncNotifyKey.SetValue("Notify", 2, RegistryValueKind.DWord); //Software\Alririo\EvreLin\SyncNotify
                            rkSyncNotifyKey.Flush();

                            if (prevInstance == IntPtr.Zero)
                            {
                                prevInstance = WindowsMessageProcess.FindWindow(
                                    IntPtr.Zero, SYNC_MANAGER_WINDOW_NAME);
                            }
                            if (prevInstance != IntPtr.Zero)
                            {
                                WindowsMessageProcess.PostMessage(prevInstance,
                                    WM_COMMAND, WA_EVRELIN_FINISH + WA_EVRELIN_RESET_PERIOD, 0);
                            }
                        }
                    }
                    if (rkSyncNotifyKey != null)
                    {
                        rkSyncNotifyKey.Close();
                    }
                }
                if (rkRegSync != null)
                {
                    rkRegSync.Close();
                }
            }

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkService != null)
            {
                rkService.Close();
            }
        }
        #endregion

        #region APIs for Getting Last Sync Data
        /// <summary>
        /// Reads the overall last sync time and result for one profile. A missing time becomes
        /// "Never", and a missing or empty result becomes 0. When the profile key itself is
        /// missing, the returned STLastSyncData keeps the values it was constructed with.
        /// </summary>
        public static STLastSyncData GetLastSyncData(string partnershipguid)
        {
            STLastSyncData LastSyncData;
            LastSyncData = new STLastSyncData();

            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;

            //get partnership subkey // Software\Alririo\EvreLin\ServiceProfile

            string strGUIDRoot = @"Software\Alririo\EvreLin\ServiceProfile\";
            strGUIDRoot += partnershipguid;
            RegistryKey rkService = rkHKCU.OpenSubKey(strGUIDRoot, true);

            if (rkService != null)
            {
                object objTime = rkService.GetValue("LastSyncTime");
                if (objTime != null)
                {
                    LastSyncData.strLastSyncTime = objTime.ToString();
                }
                else
                {
                    LastSyncData.strLastSyncTime = "Never";
                }
                object objResult = rkService.GetValue("LastSyncResult");
                if (objResult != null)
                {
                    if (objResult.ToString() != "")
                    {
                        // The stored result is text and is parsed as a 16-bit integer, so "3"
                        // gives 3. Text that is not a number in the Int16 range throws
                        // FormatException or OverflowException.
                        LastSyncData.nLastSyncResult = Convert.ToInt16(objResult.ToString());
                    }
                    else
                    {
                        LastSyncData.nLastSyncResult = 0;
                    }
                }
                else
                {
                    LastSyncData.nLastSyncResult = 0;
                }
            }

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkService != null)
            {
                rkService.Close();
            }

            return LastSyncData;
        }
        #endregion

        #region APIs for event observer for sync notification
        /// <summary>
        /// Requests a manual sync for one profile. It first marks the profile in
        /// SyncNotify\AccountList with Remote = 0, creating that subkey if needed. Then, unless
        /// Notify is already 1, it sets Notify and Manual to 1, flushes, and posts 256 + 1 = 257 to
        /// the manager window.
        /// </summary>
        public static void StartSyncToSyncManager(string sync_partnership_guid)
        {
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkServiceProfile, rkNotify;

            //evrelinmemo/2008-08-07
            //Software\Alririo\EvreLin\syncnotify
            string strProfileSubKey = "Software\\Alririo\\EvreLin\\SyncNotify\\AccountList\\";
            strProfileSubKey = strProfileSubKey + sync_partnership_guid.ToString();
            rkServiceProfile = rkHKCU.OpenSubKey(strProfileSubKey, true);

            if (rkServiceProfile == null)
            {
                rkServiceProfile = rkHKCU.CreateSubKey(strProfileSubKey); //Software\Alririo\EvreLin\SyncNotify\AccountList
            }
            // Remote is written on every call, even when Notify is already 1 and no message is
            // sent.
            rkServiceProfile.SetValue("Remote", 0, RegistryValueKind.DWord);
            if (rkServiceProfile != null)
            {
                rkServiceProfile.Close();
            }

            //evrelinmemo/2008-08-07
            //Software\Alririo\EvreLin\syncnotify
            rkNotify = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\SyncNotify", true);
            //evrelinmemo/2008-05-22
            if (rkNotify != null)
            {
                string strValue = rkNotify.GetValue("Notify").ToString();
                // A second call while Notify is still 1 sets nothing and posts nothing, so
                // repeated calls do not send extra 257 messages.
                if (Convert.ToInt16(strValue) != 1) //is not in sync
                {
                    // Manual = 1 is written together with Notify = 1, and only on this path; no
                    // method in this class resets Manual.
                    rkNotify.SetValue("Notify", 1, RegistryValueKind.DWord); //Software\Alririo\EvreLin\SyncNotify
                    //evrelinmemo/2008-05-26
                    //0: decide by time alone
                    //1: decide by manual alone
                    //2: decide by both
                    rkNotify.SetValue("Manual", 1, RegistryValueKind.DWord); //Software\Alririo\EvreLin\SyncNotify
                    rkNotify.Flush();

                    if (prevInstance == IntPtr.Zero)
                    {
                        prevInstance = WindowsMessageProcess.FindWindow(
                            IntPtr.Zero, SYNC_MANAGER_WINDOW_NAME);
                    }
                    if (prevInstance != IntPtr.Zero)
                    {
                        WindowsMessageProcess.PostMessage(prevInstance,
                            WM_COMMAND, WA_EVRELIN_FINISH + WA_EVRELIN_START_SYNC, 0);
                    }
                }
            }
            // Flushing HKCU pushes pending writes under the user hive, including the AccountList
            // value written above.
            rkHKCU.Flush();
            if (rkNotify != null)
            {
                rkNotify.Close();
            }
            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }
        }

        /// <summary>
        /// Returns true only when Notify reads 1. A missing SyncNotify key is created with Notify =
        /// 0, so the first call returns false and later callers find the key. The Flush calls write
        /// that creation to the store.
        /// </summary>
        public static bool CheckSynchronizationNow()
        {
            bool bManualSync = false;
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkNotify;

            rkNotify = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\SyncNotify", true);

            if (rkNotify == null)
            {
                rkNotify = rkHKCU.CreateSubKey(@"Software\Alririo\EvreLin\SyncNotify");
                rkNotify.SetValue("Notify", 0, RegistryValueKind.DWord);
            }
            string strValue = rkNotify.GetValue("Notify").ToString();
            if (Convert.ToInt16(strValue) != 1) //is not in sync
            {
                bManualSync = false;
            }
            else
            {
                bManualSync = true;
            }

            rkNotify.Flush();
            rkHKCU.Flush();
            if (rkNotify != null)
            {
                rkNotify.Close();
            }
            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            return bManualSync;
        }
        #endregion

        #region APIs for getting youtube user ID
        /// <summary>
        /// Returns the first profile's YoutubeID, or "" when there are no profiles. A missing value
        /// is written back as "" on that profile, so later reads of it succeed.
        /// </summary>
        public static string GetThisYoutubeID()
        {
            string strYoutubeID = "";
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkService = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfile", true);
            if (rkService == null || rkService.SubKeyCount == 0)
            {
                if (rkHKCU != null)
                {
                    rkHKCU.Close();
                }
                if (rkService != null)
                {
                    rkService.Close();
                }
                return strYoutubeID;
            }

            RegistryKey rkServiceProfileSub;
            //Get first serial number of subkey
            int nCount = 0;
            // Same single-pass loop as GetThisPartnership. The subkey is opened writable here so
            // that a missing YoutubeID can be added.
            string[] arrSubKeyNames = rkService.GetSubKeyNames();

            foreach (string strSubKeyName in arrSubKeyNames)
            {
                if (nCount > 0)
                {
                    break;
                }
                rkServiceProfileSub = rkService.OpenSubKey(strSubKeyName, true);

                try
                {
                    strYoutubeID = rkServiceProfileSub.GetValue("YoutubeID").ToString();
                }
                catch (NullReferenceException)
                {
                    rkServiceProfileSub.SetValue("YoutubeID", "");
                }
                nCount++;

                rkServiceProfileSub.Close();

            }


            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkService != null)
            {
                rkService.Close();
            }

            return strYoutubeID;
        }
        #endregion

        #region APIs for Checking no password
        /// <summary>
        /// Returns true when the first profile's stored Password value is non-empty. It checks the
        /// encoded text as stored and does not decode it. No profiles gives false, and a profile
        /// without a Password value throws at ToString.
        /// </summary>
        public static bool CheckThisPasswordExistence()
        {
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkService;
            string strPassword = "";
            rkService = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfile", true);

            if (rkService == null || rkService.SubKeyCount == 0)
            {
                if (rkHKCU != null)
                {
                    rkHKCU.Close();
                }
                if (rkService != null)
                {
                    rkService.Close();
                }

                return false;
            }

            RegistryKey rkServiceProfileSub;
            //Get first serial number of subkey
            int nCount = 0;
            string[] arrSubKeyNames = rkService.GetSubKeyNames();

            foreach (string strSubKeyName in arrSubKeyNames)
            {
                if (nCount > 0)
                {
                    break;
                }
                rkServiceProfileSub = rkService.OpenSubKey(strSubKeyName);

                strPassword = rkServiceProfileSub.GetValue("Password").ToString();

                nCount++;

                rkServiceProfileSub.Close();

            }

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkService != null)
            {
                rkService.Close();
            }
            
            if (strPassword == "")
            {
                return false;
            }

            return true;
        }
        #endregion

        #region APIs for Checking no password
        /// <summary>
        /// Returns false only when the first profile's SavePassword parses as false with
        /// Convert.ToBoolean. That call accepts "True" or "False" in any case, with surrounding
        /// white space. No profiles gives true, and any other text throws FormatException.
        /// </summary>
        public static bool GetThisSavePassword()
        {
            bool bSavePass = true;
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkService;
            rkService = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfile", true);

            if (rkService == null || rkService.SubKeyCount == 0)
            {
                if (rkHKCU != null)
                {
                    rkHKCU.Close();
                }
                if (rkService != null)
                {
                    rkService.Close();
                }

                return true;
            }

            RegistryKey rkServiceProfileSub;
            //Get first serial number of subkey
            int nCount = 0;
            string[] arrSubKeyNames = rkService.GetSubKeyNames();

            foreach (string strSubKeyName in arrSubKeyNames)
            {
                if (nCount > 0)
                {
                    break;
                }
                rkServiceProfileSub = rkService.OpenSubKey(strSubKeyName);

                if (!Convert.ToBoolean(rkServiceProfileSub.GetValue("SavePassword").ToString()))
                {
                    bSavePass = false;
                }

                nCount++;

                if (rkServiceProfileSub != null)
                {
                    rkServiceProfileSub.Close();
                }

            }

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkService != null)
            {
                rkService.Close();
            }

            return bSavePass;
        }
        #endregion

        #region APIs for set password
        /// <summary>
        /// Replaces only the encoded Password of one profile and leaves SavePassword as it is. A
        /// missing profile is skipped.
        /// </summary>
        public static void SetPartnershipPassword(string strPartnershipGUID, string password)
        {
            RegistryKey rkServiceProfileSub;
            RegistryKey rkServiceProfileRoot = Microsoft.Win32.Registry.CurrentUser;

            string strProfileSubKey = "Software\\Alririo\\EvreLin\\ServiceProfile\\";
            strProfileSubKey = strProfileSubKey + strPartnershipGUID;

            rkServiceProfileSub = rkServiceProfileRoot.OpenSubKey(strProfileSubKey, true);

            if (rkServiceProfileSub != null)
            {
                //Password EncryptionDecryption
                EncryptionDecryption EncryptDecrypt = new EncryptionDecryption();
                string strEncrypted = EncryptDecrypt.encode(password);
                rkServiceProfileSub.SetValue("Password", strEncrypted);
            }

            if (rkServiceProfileRoot != null)
            {
                rkServiceProfileRoot.Close();
            }
            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.Close();
            }
        }
        #endregion

        #region APIs for getting and setting sync result
        /// <summary>
        /// Maps nType to one of four result values of the first profile through SyncDataType. For
        /// example, nType equal to (int)SyncDataType.Calendar reads LastSyncResultCalendar. Any
        /// other nType, or no profiles, returns 0. A missing value for a matching type throws,
        /// because (int) of null fails.
        /// </summary>
        public static int GetThisDataTypeLastSyncResult(int nType)
        {
            int nResult = 0;
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkService = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfile", true);
            if (rkService == null || rkService.SubKeyCount == 0)
            {
                if (rkHKCU != null)
                {
                    rkHKCU.Close();
                }
                if (rkService != null)
                {
                    rkService.Close();
                }

                return nResult;
            }

            RegistryKey rkServiceProfileSub;
            //Get first serial number of subkey
            int nCount = 0;
            string[] arrSubKeyNames = rkService.GetSubKeyNames();

            foreach (string strSubKeyName in arrSubKeyNames)
            {
                if (nCount > 0)
                {
                    break;
                }
                rkServiceProfileSub = rkService.OpenSubKey(strSubKeyName);

                if (nType == (int)SyncDataType.Contact)
                {
                    nResult = (int)rkServiceProfileSub.GetValue("LastSyncResultContact");
                }
                else if (nType == (int)SyncDataType.Calendar)
                {
                    nResult = (int)rkServiceProfileSub.GetValue("LastSyncResultCalendar");
                }
                else if (nType == (int)SyncDataType.Photos)
                {
                    nResult = (int)rkServiceProfileSub.GetValue("LastSyncResultPhoto");
                }
                else if (nType == (int)SyncDataType.Videos)
                {
                    nResult = (int)rkServiceProfileSub.GetValue("LastSyncResultVideo");
                }

                nCount++;

                if (rkServiceProfileSub != null)
                {
                    rkServiceProfileSub.Close();
                }

            }

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkService != null)
            {
                rkService.Close();
            }

            return nResult;
        }

        /// <summary>
        /// Writes nResult as a DWORD into the value chosen by nType, the same mapping
        /// GetThisDataTypeLastSyncResult reads. It takes an explicit GUID instead of the first
        /// profile. An unmatched nType or a missing profile writes nothing.
        /// </summary>
        public static void SetThisDataTypeLastSyncResult(string strPartnershipGUID, int nType, int nResult)
        {
            RegistryKey rkServiceProfileSub;
            RegistryKey rkServiceProfileRoot = Microsoft.Win32.Registry.CurrentUser;

            string strProfileSubKey = "Software\\Alririo\\EvreLin\\ServiceProfile\\";
            strProfileSubKey = strProfileSubKey + strPartnershipGUID;
            rkServiceProfileSub = rkServiceProfileRoot.OpenSubKey(strProfileSubKey, true);

            if (rkServiceProfileSub != null)
            {
                if (nType == (int)SyncDataType.Contact)
                {
                    rkServiceProfileSub.SetValue("LastSyncResultContact", nResult, RegistryValueKind.DWord);
                }
                else if (nType == (int)SyncDataType.Calendar)
                {
                    rkServiceProfileSub.SetValue("LastSyncResultCalendar", nResult, RegistryValueKind.DWord);
                }
                else if (nType == (int)SyncDataType.Photos)
                {
                    rkServiceProfileSub.SetValue("LastSyncResultPhoto", nResult, RegistryValueKind.DWord);
                }
                else if (nType == (int)SyncDataType.Videos)
                {
                    rkServiceProfileSub.SetValue("LastSyncResultVideo", nResult, RegistryValueKind.DWord);
                }
            }

            if (rkServiceProfileRoot != null)
            {
                rkServiceProfileRoot.Close();
            }
            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.Close();
            }
        }
        #endregion

        #region APIs for set remove account or service starting registry value
        /// <summary>
        /// Sets Notify to 3 and posts 256 + 3 = 259 when Notify is not already 3. SyncNotify is not
        /// created here; with no key, the call only flushes and closes. CheckSynchronizationNow
        /// reads 3 as false. A later add, update or remove changes it to 2, since those skip only
        /// Notify = 1.
        /// </summary>
        public static void SetNotifyRegistryValue()
        {
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkNotify;

            //evrelinmemo/2008-08-07
            //Software\Alririo\EvreLin\syncnotify
            rkNotify = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\SyncNotify", true);
            //evrelinmemo/2008-05-22
            if (rkNotify != null)
            {
                string strValue = rkNotify.GetValue("Notify").ToString();
                if (Convert.ToInt16(strValue) != 3)
                {
                    rkNotify.SetValue("Notify", 3, RegistryValueKind.DWord); //Software\Alririo\EvreLin\SyncNotify
                    rkNotify.Flush();
                    if (prevInstance == IntPtr.Zero)
                    {
                        prevInstance = WindowsMessageProcess.FindWindow(
                            IntPtr.Zero, SYNC_MANAGER_WINDOW_NAME);
                    }
                    if (prevInstance != IntPtr.Zero)
                    {
                        WindowsMessageProcess.PostMessage(prevInstance,
                            WM_COMMAND, WA_EVRELIN_FINISH + WA_EVRELIN_REMOVE_NOTIFY, 0);
                    }
                }
            }
            rkHKCU.Flush();

            if (rkNotify != null)
            {
                rkNotify.Close();
            }

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }
        }
        #endregion

        #region APIs for accountedit registry value
        /// <summary>
        /// Resets the AccountEdit flag to 0 and creates its key on first use. It always writes 0
        /// and reads nothing.
        /// </summary>
        public static void EditAccountRegistryKeyHandle()
        {
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkAcList = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\AccountEdit", true);
            if (rkAcList == null)
            {
                rkAcList = rkHKCU.CreateSubKey(@"Software\Alririo\EvreLin\AccountEdit");
            }

            rkAcList.SetValue("AccountEdit", 0, RegistryValueKind.DWord);

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkAcList != null)
            {
                rkAcList.Close();
            }
        }
        #endregion

        #region APIs for apexistregkey registry value
        /// <summary>
        /// Stores nMode as the APExist DWORD as given and creates the key if needed.
        /// </summary>
        public static void APExistRegistryKeyHandle(int nMode)
        {
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkApExist = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\APExist", true);
            if (rkApExist == null)
            {
                rkApExist = rkHKCU.CreateSubKey(@"Software\Alririo\EvreLin\APExist");
            }

            rkApExist.SetValue("APExist", nMode, RegistryValueKind.DWord);

            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }

            if (rkApExist != null)
            {
                rkApExist.Close();
            }
        }
        #endregion

        #region APIs for Getting MUI Value
        /// <summary>
        /// Returns the SysLang DWORD from HKLM\MUI. The key is opened writable even though it is
        /// only read, and a missing key or value throws because nothing here is guarded.
        /// </summary>
        public static int GetMUIValue()
        {
            RegistryKey reg = Registry.LocalMachine;
            RegistryKey reg2 = reg.OpenSubKey("MUI", true);
            int nresult = 0;

            nresult = (int)reg2.GetValue("SysLang");

            if (reg != null)
            {
                reg.Close();
            }

            if (reg2 != null)
            {
                reg2.Close();
            }

            return nresult;
        }
        #endregion

        #region APIs for Enable Merge Option
        /// <summary>
        /// Returns the first profile's EnableMerge DWORD, or 0 when there are no profiles. Unlike
        /// GetPartnership, a missing value is not caught here and throws at the cast.
        /// </summary>
        public static int GetEnableMerge()
        {
            int nResult = 0;
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkService = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfile", true);
            if (rkService == null || rkService.SubKeyCount == 0)
            {
                if (rkHKCU != null)
                {
                    rkHKCU.Close();
                }
                if (rkService != null)
                {
                    rkService.Close();
                }
                return nResult;
            }

            RegistryKey rkServiceProfileSub;
            //Get first serial number of subkey
            int nCount = 0;
            string[] arrSubKeyNames = rkService.GetSubKeyNames();

            foreach (string strSubKeyName in arrSubKeyNames)
            {
                if (nCount > 0)
                {
                    break;
                }
                // Empty names are skipped without counting, so the first non-empty name is the one
                // read.
                if (!string.IsNullOrEmpty(strSubKeyName))
                {
                    rkServiceProfileSub = rkService.OpenSubKey(strSubKeyName);

                    nResult = (int)rkServiceProfileSub.GetValue("EnableMerge");

                    nCount++;

                    if (rkServiceProfileSub != null)
                    {
                        rkServiceProfileSub.Close();
                    }
                }
            }
            if (rkHKCU != null)
            {
                rkHKCU.Close();
                rkHKCU = null;
            }

            if (rkService != null)
            {
                rkService.Close();
                rkService = null;
            }

            return nResult;
        }

        /// <summary>
        /// Writes EnableMerge as a DWORD for one profile. GetEnableMerge reads only the first
        /// profile, so a change to another profile is not seen there.
        /// </summary>
        public static void SetEnableMerge(string strPartnershipGUID, int nResult)
        {
            RegistryKey rkServiceProfileSub;
            RegistryKey rkServiceProfileRoot = Microsoft.Win32.Registry.CurrentUser;

            string strProfileSubKey = "Software\\Alririo\\EvreLin\\ServiceProfile\\";
            strProfileSubKey = strProfileSubKey + strPartnershipGUID;
            rkServiceProfileSub = rkServiceProfileRoot.OpenSubKey(strProfileSubKey, true);

            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.SetValue("EnableMerge", nResult, RegistryValueKind.DWord);
            }

            if (rkServiceProfileRoot != null)
            {
                rkServiceProfileRoot.Close();
                rkServiceProfileRoot = null;
            }
            if (rkServiceProfileSub != null)
            {
                rkServiceProfileSub.Close();
                rkServiceProfileSub = null;
            }
        }
        #endregion

        #region APIs for Enable Log Option
        /// <summary>
        /// Reads EnableLog from the EvreLin root key. It returns 0 when the key is missing, when
        /// the key has no subkeys, or on any error, including a missing value.
        /// </summary>
        public static int GetEnableLog()
        {
            int nResult = 0;
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            try 
            {
                // EnableLog is read from the EvreLin key itself, shared by all profiles, not from
                // a profile subkey.
                RegistryKey rkService = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin", true);
                if (rkService == null || rkService.SubKeyCount == 0)
                {
                    if (rkHKCU != null)
                    {
                        rkHKCU.Close();
                    }
                    if (rkService != null)
                    {
                        rkService.Close();
                    }
                    return nResult;
                }

                nResult = (int)rkService.GetValue("EnableLog");

                if (rkHKCU != null)
                {
                    rkHKCU.Close();
                    rkHKCU = null;
                }

                if (rkService != null)
                {
                    rkService.Close();
                    rkService = null;
                }
            }
            catch
            {
    
            }

            return nResult;
        }
        #endregion

        #region APIs for backup service profile after removing account
        /// <summary>
        /// Keeps at most nBackUpValue entries under ServiceProfileBackUp. Each entry is named by a
        /// removed profile's GUID and holds the account, the contact and calendar sync times, and
        /// the removal time in UTC ticks. An existing entry for the GUID is updated. Otherwise a
        /// new entry is added if there is room, or one entry, chosen by removal time, is deleted
        /// with its database files first. The backup key is never created here, so without it
        /// nothing is saved.
        /// </summary>
        public static void BackUpServiceProfileWithRemove(string rmvGUID, CSyncPartnershipBackUp rmvProfile)
        {
            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkBackUp = null;
            RegistryKey rkBackUpSub = null;

            // The default capacity of 3 applies when BackUpValue is absent. A stored BackUpValue
            // must be a DWORD for the (int) cast.
            int nBackUpValue = 3;
            try
            {
                rkBackUp = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfileBackUp", true);
            }
            catch (Exception)
            {

            }

            if (rkBackUp != null)
            {

                object objValue = rkBackUp.GetValue("BackUpValue");
                if (objValue != null)
                {
                    nBackUpValue = (int)objValue;
                }

                try
                {
                    rkBackUpSub = rkBackUp.OpenSubKey(rmvGUID, true);
                }
                catch (Exception)
                {
                }
                // An existing entry for this GUID is overwritten in place, so removing the same
                // profile again refreshes its time without using another slot.
                if (rkBackUpSub != null)
                {
                    rkBackUpSub.SetValue("BackUpAccount", rmvProfile.m_strAccountName.ToString());
                    rkBackUpSub.SetValue("BackUpContactSyncTime", rmvProfile.m_strLastSyncTimeContact.ToString());
                    rkBackUpSub.SetValue("BackUpCalendarSyncTime", rmvProfile.m_strLastSyncTimeCalendar.ToString());
                    DateTime vTime = DateTime.UtcNow;
                    // Ticks of DateTime.UtcNow are stored as decimal text, so a later removal has
                    // a larger number. The eviction below compares these numbers.
                    rkBackUpSub.SetValue("BackUpRemoveTime", vTime.Ticks.ToString());
                }
                else
                {
                    // Eviction runs only when the list is exactly full. With more entries than the
                    // capacity, for example 5 entries after BackUpValue is lowered to 3, neither
                    // branch runs and the removed profile is not backed up.
                    if (rkBackUp.SubKeyCount == nBackUpValue)
                    {
                        string vResetMinKey = "";
                        long vResetMinValue = 0;
                        int nTimeCount = 0;
                        string[] arrSubKeyNames = rkBackUp.GetSubKeyNames();


                        // The first enumerated subkey, if it has a time, seeds the minimum, and
                        // each later one with a smaller BackUpRemoveTime replaces it. For example,
                        // ticks 500, 300, 400 in that order pick the second entry, since 300 < 500
                        // and 400 is not below 300.
                        foreach (string strSubKeyName in arrSubKeyNames)
                        {
                            RegistryKey rkBUPS = rkBackUp.OpenSubKey(strSubKeyName);
                            try
                            {
                                object objTime = rkBUPS.GetValue("BackUpRemoveTime");

                                if (objTime != null)
                                {
                                    string strTime = objTime.ToString();

                                    if (nTimeCount == 0)
                                    {
                                        vResetMinValue = Convert.ToInt64(strTime);
                                        vResetMinKey = strSubKeyName;
                                    }
                                    else
                                    {
                                        if (Convert.ToInt64(strTime) < vResetMinValue)
                                        {
                                            vResetMinValue = Convert.ToInt64(strTime);
                                            vResetMinKey = strSubKeyName;
                                        }
                                    }
                                }
                                if (rkBUPS != null)
                                {
                                    rkBUPS.Close();
                                }
                            }
                            finally
                            {
                                // The finally block disposes each subkey even when parsing its
                                // time throws. Close and Dispose release the same handle, and
                                // calling both is allowed.
                                if (rkBUPS != null)
                                {
                                    ((IDisposable)rkBUPS).Dispose();
                                }
                            }
                            nTimeCount++;
                        }
                        // DeleteSubKey with true throws if vResetMinKey names no existing subkey.
                        rkBackUp.DeleteSubKey(vResetMinKey, true);

                        // Each backup GUID can have a local .sdf database under Program
                        // Files\EvreLin. It is removed together with the entry, and a delete
                        // failure is ignored.
                        string strDB = "\\Program Files\\EvreLin\\";
                        strDB += vResetMinKey;
                        strDB += ".sdf";

                        try
                        {
                            if (File.Exists(strDB))
                            {
                                File.Delete(strDB);
                            }
                        }
                        catch
                        {

                        }

                        // The evicted GUID is also passed to PoomManagerDB.DeletePoomDB before the
                        // new entry takes its slot.
                        PoomManagerDB.DeletePoomDB(vResetMinKey);
                        rkBackUpSub = rkBackUp.CreateSubKey(rmvGUID);

                        rkBackUpSub.SetValue("BackUpAccount", rmvProfile.m_strAccountName.ToString());
                        rkBackUpSub.SetValue("BackUpContactSyncTime", rmvProfile.m_strLastSyncTimeContact.ToString());
                        rkBackUpSub.SetValue("BackUpCalendarSyncTime", rmvProfile.m_strLastSyncTimeCalendar.ToString());
                        DateTime vTime = DateTime.UtcNow;
                        rkBackUpSub.SetValue("BackUpRemoveTime", vTime.Ticks.ToString());
                    }
                    else if (rkBackUp.SubKeyCount < nBackUpValue)
                    {
                        // Below capacity, the new entry is simply added. For example, with
                        // capacity 3 and 2 entries this makes 3, and the next removal of a
                        // different GUID evicts one.
                        rkBackUpSub = rkBackUp.CreateSubKey(rmvGUID);
                        rkBackUpSub.SetValue("BackUpAccount", rmvProfile.m_strAccountName.ToString());
                        rkBackUpSub.SetValue("BackUpContactSyncTime", rmvProfile.m_strLastSyncTimeContact.ToString());
                        rkBackUpSub.SetValue("BackUpCalendarSyncTime", rmvProfile.m_strLastSyncTimeCalendar.ToString());
                        DateTime vTime = DateTime.UtcNow;
                        rkBackUpSub.SetValue("BackUpRemoveTime", vTime.Ticks.ToString());
                    }

                }

            }
            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }
            if (rkBackUp != null)
            {
                rkBackUp.Close();
            }
            if (rkBackUpSub != null)
            {
                rkBackUpSub.Close();
            }
        }
        #endregion

        #region APIs for backup service profile after adding account
        public static CSyncPartnershipBackUp BackUpServiceProfileWithAdd(string addAccount)
        {
            CSyncPartnershipBackUp fillProfile = new CSyncPartnershipBackUp();

            RegistryKey rkHKCU = Microsoft.Win32.Registry.CurrentUser;
            RegistryKey rkBackUp = null;

            try
            {
                rkBackUp = rkHKCU.OpenSubKey(@"Software\Alririo\EvreLin\ServiceProfileBackUp", true);
            }
            catch (Exception)
            {

            }

            if (rkBackUp != null)
            {
                foreach (string strSubKeyName in rkBackUp.GetSubKeyNames())
                {
                    RegistryKey rkBUPS = rkBackUp.OpenSubKey(strSubKeyName);
                    try
                    {
                        string objAccount = "";
                        // A missing BackUpAccount is treated as an empty name, so it matches only
                        // an addAccount that is empty before any '@'.
                        object objAccountTemp = rkBUPS.GetValue("BackUpAccount");
                        if (objAccountTemp != null)
                        {
                            objAccount = objAccountTemp.ToString();
                        }
                        string strAccount = ParseGoogleAccountName(objAccount);
                        // addAccount is parsed again on every iteration, and it must not be null,
                        // since IndexOf on null throws.
                        string strAddAccount = ParseGoogleAccountName(addAccount);
                        if (strAccount.Equals(strAddAccount))
                        {
                            fillProfile.m_strPartnershipGUID = strSubKeyName;
                            fillProfile.m_strAccountName = objAccount;
                            object objContacts = rkBUPS.GetValue("BackUpContactSyncTime");
                            object objCalendar = rkBUPS.GetValue("BackUpCalendarSyncTime");
                            if (objContacts != null)
                            {
                                fillProfile.m_strLastSyncTimeContact = objContacts.ToString();
                            }
                            if (objCalendar != null)
                            {
                                fillProfile.m_strLastSyncTimeCalendar = objCalendar.ToString();
                            }

                            if (rkBUPS != null)
                            {
                                rkBUPS.Close();
                            }
                            break;
                        }
                        else
                        {
                            if (rkBUPS != null)
                            {
                                rkBUPS.Close();
                            }
                        }
                    }
                    finally
                    {
                        // The finally block covers both the break on a match and the normal path,
                        // so each opened entry is released before the next one is opened.
                        if (rkBUPS != null)
                        {
                            ((IDisposable)rkBUPS).Dispose();
                        }
                    }
                }
            }
            if (rkHKCU != null)
            {
                rkHKCU.Close();
            }
            if (rkBackUp != null)
            {
                rkBackUp.Close();
            }
            return fillProfile;
        }
        #endregion
        #region APIs for parsing google account name
        public static string ParseGoogleAccountName(string inAccount)
        {
            string strRault = inAccount;
            int nAt = strRault.IndexOf("@");
            if (nAt > -1)
            {
                strRault = strRault.Substring(0, nAt);
            }
            return strRault;
        }
        #endregion 

    }
}
