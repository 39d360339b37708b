/*
 * Keeps a list of sync profiles in memory and persists it as one binary-serialized file in a
 * per-user data folder. OpenProfileInfoStore locates or creates that file, holds it open
 * exclusively, and either loads the list or starts an empty one. A file that cannot be read as a
 * profile list is deleted and recreated empty. The lookup and edit methods work only on the
 * in-memory list; nothing reaches disk until SaveProfileInfoStore or CloseProfileInfoStore runs.
 * Problems opening or deleting the file are reported through the ProfileInfoStoreError event
 * before the exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace ProfileInfoStoreNS
{   
    /// <summary>
    /// Event data for ProfileInfoStoreError, pairing an error code with a readable message that
    /// names the store's file.
    /// </summary>
    public class ProfileInfoErrorArgs : EventArgs
    {
        /// <summary>
        /// These messages are built from ProfileInfoStore.PISFileName each time an instance is
        /// created, so they always name the current file name.
        /// </summary>
        private string fileFormatError = "The database file(" + ProfileInfoStore.PISFileName + ") format is wrong.";
        private string fileBeLocked = "The database file(" + ProfileInfoStore.PISFileName + ") is used by another Application.";
        private string fileCannotCreate = "Cannot create the database file(" + ProfileInfoStore.PISFileName + ").";

        public enum ErrorCode
        {
            None = 0,
            FileFormatError,
            FileBeLocked,
            FileCannotCreate
        }
        public ErrorCode Error;
        public string ErrorMessage = String.Empty;
        /// <summary>
        /// Fills ErrorMessage from the code; ErrorCode.None matches no case and leaves the message
        /// empty.
        /// </summary>
        public ProfileInfoErrorArgs(ErrorCode error)
        {
            Error = error;
            switch(Error)
            {
                case ErrorCode.FileFormatError:
                    ErrorMessage = fileFormatError;
                    break;
                case ErrorCode.FileBeLocked:
                    ErrorMessage = fileBeLocked;
                    break;
                case ErrorCode.FileCannotCreate:
                    ErrorMessage = fileCannotCreate;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Takes a caller-supplied message instead of one of the built-in texts, so the message
        /// need not agree with the code.
        /// </summary>
        public ProfileInfoErrorArgs(ErrorCode error, string message)
        {
            Error = error;
            ErrorMessage = message;
        }
    }

    /// <summary>
    /// Enumerating yields the stored objects themselves, while every lookup method returns a copy.
    /// </summary>
    public class ProfileInfoStore : IEnumerable<ProfileInfo>
    {
        #region Static Instance
        /// <summary>
        /// Created on the first read of Instance and reused by every later read.
        /// </summary>
        private static ProfileInfoStore profileInfoStore = null;
        public static ProfileInfoStore Instance
        {
            get
            {
                if (profileInfoStore == null)
                    profileInfoStore = new ProfileInfoStore();
                return profileInfoStore;
            }
        }

        private static string pisFileName = "ProfileInfoStore.dat";
        public static string PISFileName
        {
            get 
            {
                return pisFileName;
            }
        }
        #endregion Static Instance

        #region Event
        private EventHandler<ProfileInfoErrorArgs> eventPISError;
        /// <summary>
        /// Handlers are added and removed under a lock on this instance, so concurrent subscribers
        /// cannot lose each other's registration.
        /// </summary>
        public event EventHandler<ProfileInfoErrorArgs> ProfileInfoStoreError
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                eventPISError += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                eventPISError -= value;
            }
        }
        #endregion Event

        #region Public Properties - FileStream
        private FileStream fileStream;
        public FileStream FileStream
        {
            get 
            {
                // Throws until Create or Load has assigned a stream, rather than returning null.
                if (fileStream == null)
                    throw new InvalidOperationException("FileStream is not set until profile info store is created / loaded.");
                return fileStream;
            }
            private set
            {
                fileStream = value;
            }
        }
        #endregion Public Properties

        #region Private Properties - Data
        /// <summary>
        /// Stays null until Create or Load runs; from then on every use of Data goes through the
        /// throwing getter.
        /// </summary>
        private List<ProfileInfo> data;
        private List<ProfileInfo> Data
        {
            get
            {
                if (data == null)
                    throw new InvalidOperationException("Profile info store contains no data (need to load or create).");
                return data;
            }
            set
            {
                data = value;
            }
        }
        #endregion Public Properties - Data
        
        #region Constructor & Load and save
        /// <summary>
        /// Starts an empty list and writes it at once, so the new file already holds a valid empty
        /// store that Load can read back.
        /// </summary>
        public void Create(FileStream fileStream)
        {
            FileStream = fileStream;
            Data = new List<ProfileInfo>();
            Save();
        }

        /// <summary>
        /// The stream is kept in FileStream before deserializing, so it is still held if the read
        /// fails.
        /// </summary>
        public void Load(FileStream inputStream)
        {
            FileStream = inputStream;
            // Rewinds first, so the read starts at the beginning of the file even if the stream
            // was read or written before.
            inputStream.Seek(0, SeekOrigin.Begin);
            BinaryFormatter bf = new BinaryFormatter();
            // The binder runs only on reads; Save writes without one.
            bf.Binder = new ProfileInfoBinder();
            // The 'as' cast gives null when the file holds some other allowed type, and the check
            // below turns that into an exception, just as a corrupt file would.
            Data = bf.Deserialize(inputStream) as List<ProfileInfo>;
            if (data == null)
                throw new InvalidOperationException("Profile info store contains no data (need to load or create).");
        }

        /// <summary>
        /// Replaces the whole file with the current list. Callers must run Create or Load first,
        /// because the field is used directly without the property's check.
        /// </summary>
        public void Save()
        {
            // Truncating to zero also moves the position to zero, so the serialized list is
            // written from the start and no old bytes remain past its end.
            fileStream.SetLength(0);
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(fileStream, Data);
            fileStream.Flush();
        }

        /// <summary>
        /// Limits which types a stored file may name when it is read back; any other type stops the
        /// read with a SerializationException.
        /// </summary>
        private sealed class ProfileInfoBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the name against the assembly recorded in the file; a type that cannot
                // be found is rejected in the same way as a disallowed one.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Unexpected type in profile info store: " + typeName);
                return type;
            }

            /// <summary>
            /// Checks a type recursively. For example, List&lt;ProfileInfo&gt; passes because its
            /// generic definition is List&lt;&gt; and its one argument, ProfileInfo, lives in this
            /// assembly. A FolderPair[] passes through its element type.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                // List<> is the only generic type accepted; any other generic definition fails
                // even when its arguments would pass.
                if (type.IsGenericType)
                {
                    if (type.GetGenericTypeDefinition() != typeof(List<>))
                        return false;
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                            return false;
                    }
                    return true;
                }
                // Primitives, every enum (from any assembly), string and DateTime are the plain
                // values a profile holds.
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime))
                    return true;
                // Any other type passes only if it is declared in the same assembly as
                // ProfileInfo.
                return type.Assembly == typeof(ProfileInfo).Assembly;
            }
        }
        #endregion Constructor Load and save

        #region Methods
        /// <summary>
        /// Find returns the first entry whose DeviceName matches, so if two profiles share a
        /// device, later ones cannot be reached here.
        /// </summary>
        public bool TryGetProfileInfoByDevice(string deviceName, out ProfileInfo profileInfo)
        {
            ProfileInfo piFound = Data.Find((compareItem) => compareItem.DeviceName == deviceName);
            if (piFound == null)
            {
                profileInfo = null;
                return false;
            }

            // Returns a shallow copy: field changes on it stay out of the store, but the
            // folder-pair arrays are shared with the stored entry.
            profileInfo = piFound.Clone();
            return true;
        }
        public bool TryGetProfileInfoByName(string profileName, out ProfileInfo profileInfo)
        {
            ProfileInfo piFound = Data.Find((compareItem) => compareItem.ProfileName == profileName);
            if (piFound == null)
            {
                profileInfo = null;
                return false;
            }

            profileInfo = piFound.Clone();
            return true;
        }
        public bool TryGetProfileInfo(string id, out ProfileInfo profileInfo)
        {
            ProfileInfo piFound = Data.Find((compareItem) => compareItem.Id == id);
            if (piFound == null)
            {
                profileInfo = null;
                return false;
            }

            profileInfo = piFound.Clone();
            return true;
        }
        /// <summary>
        /// An index outside 0 to NumEntries − 1 throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public ProfileInfo GetProfileInfo(int index)
        {
            return Data[index].Clone();
        }

        /// <summary>
        /// Matches on Id alone, the same key that SetProfileInfo uses.
        /// </summary>
        public bool Has(string id)
        {
            return Data.Exists((compareItem) => compareItem.Id == id);
        }
        public int NumEntries { get { return Data.Count; } }

        /// <summary>
        /// Acts as an upsert keyed on Id. A new Id is appended at the end; a known Id overwrites
        /// that slot in place. Either way a copy is stored, so later edits to the argument do not
        /// reach the store.
        /// </summary>
        public void SetProfileInfo(ProfileInfo profileInfo)
        {
            int index = Data.FindIndex((compareItem) => compareItem.Id == profileInfo.Id);
            if (index < 0)
                Data.Add(profileInfo.Clone());
            else
                Data[index] = profileInfo.Clone();
        }

        /// <summary>
        /// Lets an entry change its Id while keeping its position. For example, an oldId of "a" and
        /// an entry whose Id is "b" leave "b" in the slot "a" held.
        /// </summary>
        public void ReplaceProfileInfo(string oldId, ProfileInfo profileInfo)
        {
            int index = Data.FindIndex((compareItem) => compareItem.Id == oldId);
            if (index < 0)
                throw new KeyNotFoundException("Entry with Id == oldId not found.");
            else
                Data[index] = profileInfo.Clone();
        }

        /// <summary>
        /// Removes only the first entry with this name and reports whether any was found.
        /// </summary>
        public bool DeleteProfileInfoByName(string profileName)
        {
            ProfileInfo profileInfo = Data.Find((compareItem) => compareItem.ProfileName == profileName);
            if (profileInfo == null)
                return false;
            Data.Remove(profileInfo);
            return true;
        }

        public bool DeleteProfileInfo(string id)
        {
            ProfileInfo profileInfo = Data.Find((compareItem) => compareItem.Id == id);
            if (profileInfo == null)
                return false;
            Data.Remove(profileInfo);
            return true;
        }

        /// <summary>
        /// An index out of range throws from RemoveAt.
        /// </summary>
        public void DeleteProfileInfo(int index)
        {
            Data.RemoveAt(index);
        }
        #endregion Methods

        #region Interface -> IEnumerable<ProfileInfo>
        /// <summary>
        /// Hands out the live list's enumerator, so changing the store during a foreach makes the
        /// next step throw InvalidOperationException.
        /// </summary>
        public IEnumerator<ProfileInfo> GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Data.GetEnumerator();
        }
        #endregion Interface

        #region File operation method
        /// <summary>
        /// Worked out on the first successful open and reused afterwards, including by
        /// DeleteProfileInfoStore.
        /// </summary>
        private string pisDataDir = String.Empty;
        /// <summary>
        /// Does nothing if a file is already open. Close the store first to reopen it.
        /// </summary>
        public void OpenProfileInfoStore()
        {
            if (fileStream != null)
                return;

            if (String.IsNullOrEmpty(pisDataDir))
            {
                OperatingSystem osInfo = System.Environment.OSVersion;
                // Under Mono the OS reports Unix: run as the newest Windows supported (7).
                if (osInfo.Platform == PlatformID.Unix) osInfo = new OperatingSystem(PlatformID.Win32NT, new Version(6, 1));
                // For example, Unix becomes version 6.1 above, so it takes the Major == 6 branch.
                // A real 5.1 takes the APPDATA branch, and any other version, such as 5.2, throws.
                if (osInfo.Platform != PlatformID.Win32NT)
                    throw new Exception("The OS is not Windows NT or later!");
                else if (osInfo.Version.Major == 5 && osInfo.Version.Minor == 1)
                {
                    //For Win XP
                    pisDataDir = Environment.ExpandEnvironmentVariables("%APPDATA%") + @"\Alririo\EvreLin\Data";
                }
                else if (osInfo.Version.Major == 6)
                {
                    //For Vista
                    pisDataDir = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + @"\Alririo\EvreLin\Data";
                }
                else
                {
                    throw new Exception("Only support XP and Vista now.");
                }
            }

            // The OS check and the folder creation happen outside the try below, so their errors
            // reach the caller without raising ProfileInfoStoreError.
            Directory.CreateDirectory(pisDataDir);
            string fileStreamPath = Path.Combine(pisDataDir, pisFileName);
            try
            {
                // Checked before opening, because OpenOrCreate would otherwise hide whether the
                // file had to be made.
                bool bPreExist = File.Exists(fileStreamPath);
                // FileShare.None holds the file exclusively; a second open from anywhere fails
                // with an IOException, which the outer catch reports as FileBeLocked.
                FileStream fileStream = File.Open(fileStreamPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                if (bPreExist)
                {
                    try
                    {
                        // Any failure here, whether a bad format, a rejected type or an empty cast
                        // result, is handled as a format error.
                        Load(fileStream);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("The file format of " + fileStreamPath + " is wrong; delete it and create new one: " + ex.Message);
                        if (eventPISError != null)
                            eventPISError(this, new ProfileInfoErrorArgs(ProfileInfoErrorArgs.ErrorCode.FileFormatError));

                        // The handle must be closed before the file can be deleted. Every profile
                        // stored in the bad file is lost once the file is recreated empty.
                        try
                        {
                            fileStream.Close();
                            File.Delete(fileStreamPath);
                        }
                        catch (IOException ioEx)
                        {
                            throw ioEx;
                        }

                        // Create replaces the stream that Load stored in FileStream with this new
                        // one.
                        fileStream = File.Open(fileStreamPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                        Create(fileStream);
                    }
                }
                else
                {
                    Create(fileStream);
                }
            }
            catch (IOException ex)
            {
                // IOExceptions from inside this try, including a failed delete above, end up here
                // and are reported as a locked file.
                if (eventPISError != null)
                    eventPISError(this, new ProfileInfoErrorArgs(ProfileInfoErrorArgs.ErrorCode.FileBeLocked));
                throw new Exception("There is a sync session already in progress, please try again later: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Non-IO failures, such as UnauthorizedAccessException, are reported as
                // FileCannotCreate and then rethrown.
                if (eventPISError != null)
                    eventPISError(this, new ProfileInfoErrorArgs(ProfileInfoErrorArgs.ErrorCode.FileCannotCreate));
                throw ex;
            }
        }

        /// <summary>
        /// Safe to call when closed: it quietly does nothing rather than throwing.
        /// </summary>
        public void SaveProfileInfoStore()
        {
            //Call Save() only when FileStream is ready
            if (fileStream != null)
                Save();
        }

        /// <summary>
        /// Saves before releasing the file. The list stays in memory after closing, but no save can
        /// happen until the store is opened again.
        /// </summary>
        public void CloseProfileInfoStore()
        {
            SaveProfileInfoStore();
            //Close the fileStream
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }
        }
        /// <summary>
        /// The path is worked out before closing; the close saves the file one last time and
        /// releases the exclusive handle, which would otherwise block the delete.
        /// </summary>
        public void DeleteProfileInfoStore()
        {
            string fileStreamPath = Path.Combine(pisDataDir, pisFileName);
            CloseProfileInfoStore();
            try
            {
                if(File.Exists(fileStreamPath))
                    File.Delete(fileStreamPath);
            }
            catch (IOException ioEx)
            {
                // Raises the same locked-file report as OpenProfileInfoStore, then passes the
                // IOException on.
                if (eventPISError != null)
                    eventPISError(this, new ProfileInfoErrorArgs(ProfileInfoErrorArgs.ErrorCode.FileBeLocked));

                throw ioEx;
            }
        }

        #endregion File operation method

    }

    #region Serializable Class
    /// <summary>
    /// One stored profile. Every field, apart from the plain-password copy, is written to the store
    /// file.
    /// </summary>
    [Serializable]
    public class ProfileInfo
    {
        // properties
        public string Id = String.Empty;
        public Plugin.ProfileType ProfileType = (Plugin.ProfileType)255;
        public enum TargetType
        {
            None = 0,
            Windows,
            WindowsMobile,
            Linux,
            Android,
            Google,
            USBDrive,
            KJAVA = Android,
            ACTIVESYNC = WindowsMobile,
            WM = WindowsMobile,
            WM_POCKETPC = WindowsMobile
        };
        public TargetType OSType;
        public string ProfileName = String.Empty;
        public string DeviceName = String.Empty;
        public string Password = String.Empty;
        public string LocalContacts = String.Empty;
        public string LocalCalendar = String.Empty;
        public string LocalTasks = String.Empty;
        public string LocalPicasa = String.Empty;
        public string LocalYoutube = String.Empty;
        public string ContactsPairId = String.Empty;
        public string CalendarPairId = String.Empty;
        public string TasksPairId = String.Empty;
        public string PicasaPairId = String.Empty;
        public string YoutubePairId = String.Empty;
        public bool bPicasaAlbumsPrivate = false;
        /// <summary>
        /// The values are powers of two, so they combine as flags: Contacts | Calendar is 3, and
        /// Picasa | Youtube is 24.
        /// </summary>
        public enum SyncItemType
        {
            None = 0,
            Contacts = 1,
            Calendar = 2,
            Tasks = 4,
            Picasa = 8,
            Youtube = 16,
            NONE = None,
            CONTACT = Contacts,
            Calendars = Calendar,
            Pictures = Picasa,
            Video = Youtube
        };
        public SyncItemType SyncItems;
        /// <summary>
        /// Many names here are aliases for the same value, so they compare equal, and ToString may
        /// return any one of the names that share a value.
        /// </summary>
        public enum ConflictAction
        {
            SkipChange = 0,
            LocalWins,
            RemoteWins,
            Merge,
            UserChoose,
            KeepBoth,
            Source_Prevails_All,
            Destination_Prevails_All,
            KeepOriginal = LocalWins,
            Source_Prevails = LocalWins,
            UseRemote = RemoteWins,
            Destination_Prevails = RemoteWins,
            Ask = UserChoose,
            Skip = SkipChange,
            ConflictActionForceLocal = LocalWins,
            ConflictActionForceRemote = RemoteWins,
            ConflictActionIgnore = SkipChange,
            // a camera backup's clash: the phone's file replaces the PC's, is saved beside it
            // renamed, is skipped, or the user is asked
            DeleteDestination = RemoteWins,
            RenameDestination = KeepBoth,
            SkipSourceFile = SkipChange,
            RenameSource = UserChoose,
            SynAlways = UserChoose,
            LocalWin = LocalWins,
            SyncToLocal = LocalWins,
            SyncToRemote = RemoteWins
        };
        public ConflictAction DefaultAction = ConflictAction.UserChoose;
        public ConflictAction BackupDefaultAction = ConflictAction.UserChoose;
        public DateTime LastSyncTimeUtc_Contacts = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_Calendar = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_Tasks = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_Picasa = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_Youtube = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_File = DateTime.MinValue;
        public DateTime LastSyncTimeUtc_Failed = DateTime.MinValue;
        public enum ScheduleSync
        {
            None = 0,
            OneHr,
            TwoHr,
            FourHr,
            EightHr,
            HalfDay,
            OneDay,
            OneWeek,
            NONE = None,
            Manually = None,
            SyncAll1Hour = OneHr,
            SyncAll2Hours = TwoHr,
            SyncAll4Hours = FourHr,
            SyncAll8Hours = EightHr,
            SyncAll12Hours = HalfDay,
            SyncAllEveryday = OneDay,
            SyncAllEveryWeek = OneWeek,
            // The Google panel's schedule list, item by item.
            OnClose = None,
            OnOpen = OneHr,
            Time5Sec = TwoHr,
            Time1Mins = FourHr,
            Time5Mins = EightHr,
            Time30Mins = HalfDay,
            Time1Hour = OneDay,
            Time1Day = OneWeek
        };
        public ScheduleSync Schedule;
        public enum BackupItemType
        {
            None = 0,
            Camera = 1,
            NONE = None
        };
        public BackupItemType BackupItems;
        public bool SavePassword;
        public DateTime ProfileCreateTimeUtc = DateTime.MinValue;

        /// <summary>
        /// Every field is a string, a bool or an enum, so the shallow copy from Clone shares
        /// nothing that can be changed in place.
        /// </summary>
        [Serializable]
        public class FolderPair
        {
            public Plugin.FolderType FolderType = unchecked((Plugin.FolderType) (-1));
            public string Name = String.Empty;
            public string SourcePath = String.Empty;
            public string DestinationPath = String.Empty;
            public bool Activated = false;

            public FolderPair Clone()
            {
                return (FolderPair)this.MemberwiseClone();
            }

        }


        /// <summary>
        /// Declared as Array, so the binder checks each stored array by its element type; a
        /// FolderPair[] is accepted because FolderPair is declared in this assembly.
        /// </summary>
        public Array SyncFolderPairs;
        public Array BackupFolderPairs;

        public bool ClearCameraFiles = false;

        /// <summary>
        /// A shallow copy: the two Array fields still refer to the same arrays as the original.
        /// </summary>
        public ProfileInfo Clone()
        {
            return (ProfileInfo)this.MemberwiseClone();
        }

        /// <summary>
        /// Holds the plain text only while serialization runs; NonSerialized keeps it out of the
        /// file.
        /// </summary>
        [NonSerialized]
        private string plainPassword;

        /// <summary>
        /// The password goes into the file encrypted for the current Windows user, and is plain
        /// again in memory once the save is done.
        /// </summary>
        [OnSerializing]
        private void ProtectPassword(StreamingContext context)
        {
            // Saved before encrypting so RestorePassword can put it back. The encrypted bytes are
            // Base64-encoded because the field is a string.
            plainPassword = Password;
            if (!String.IsNullOrEmpty(Password))
                Password = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Password), null, DataProtectionScope.CurrentUser));
        }

        [OnSerialized]
        private void RestorePassword(StreamingContext context)
        {
            // Runs after writing, so the in-memory object again holds the plain password.
            Password = plainPassword;
        }

        [OnDeserialized]
        private void UnprotectPassword(StreamingContext context)
        {
            try
            {
                // Reverses ProtectPassword: Base64 decode, decrypt for the current user, then read
                // as UTF-8. A file encrypted by another Windows user fails here too and keeps the
                // value as read.
                Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Password), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                // An empty password, or a file saved before passwords were encrypted, keeps the
                // value as it was read.
            }
        }
    }
    #endregion SerializableClass
}
