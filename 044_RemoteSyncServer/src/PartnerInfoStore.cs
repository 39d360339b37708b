/*
 * Keeps sync partner records in an in-memory list and stores them as one binary-serialized file in
 * a per-user data folder. A caller opens the store through the shared instance, which locks the
 * file and either loads it or creates an empty one when it is missing or unreadable. The query and
 * edit methods then work only on the in-memory list, and nothing reaches disk until Save,
 * SavePartnerInfoStore or ClosePartnerInfoStore runs. Records are keyed by partner ID, application
 * type and item type. File problems are raised through the error event and then thrown as
 * exceptions.
 */
namespace RemoteSyncServer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    //Event Argument
    public class PartnerInfoErrorArgs : EventArgs
    {
        /// <summary>
        /// With None, the one-argument constructor leaves ErrorMessage empty, because its switch
        /// has no case for that code.
        /// </summary>
        public enum ErrorCode
        {
            None,
            FileFormatError,
            FileBeLocked,
            FileCannotCreate
        };
        public PartnerInfoErrorArgs.ErrorCode Error;
        public string ErrorMessage = string.Empty;

        /// <summary>
        /// Picks the fixed message for the code. The field initializers below run before this body,
        /// so the three message strings are already set when the switch reads them.
        /// </summary>
        public PartnerInfoErrorArgs(PartnerInfoErrorArgs.ErrorCode error)
        {
            Error = error;
            switch (Error)
            {
                case PartnerInfoErrorArgs.ErrorCode.FileFormatError:
                    ErrorMessage = fileFormatError;
                    break;
                case PartnerInfoErrorArgs.ErrorCode.FileBeLocked:
                    ErrorMessage = fileBeLocked;
                    break;
                case PartnerInfoErrorArgs.ErrorCode.FileCannotCreate:
                    ErrorMessage = fileCannotCreate;
                    break;
            }
        }
        public PartnerInfoErrorArgs(PartnerInfoErrorArgs.ErrorCode error, string message)
        {
            Error = error;
            ErrorMessage = message;
        }
        /// <summary>
        /// These are built for each instance from the static file name, so the messages name the
        /// file but not its folder.
        /// </summary>
        private string fileFormatError = "The database file(" + PartnerInfoStore.PISFileName + ") format is wrong.";
        private string fileBeLocked = "The database file(" + PartnerInfoStore.PISFileName + ") is used by another Application.";
        private string fileCannotCreate = "Cannot create the database file(" + PartnerInfoStore.PISFileName + ").";
    }

    public class PartnerInfoStore : IEnumerable<PartnerInfo>
    {
        private string pisDataDir = string.Empty; //root path which the Database folder located in
        /// <summary>
        /// Backing field for Instance. It is created on first access and then shared by every
        /// caller that goes through Instance.
        /// </summary>
        private static PartnerInfoStore partnerInfoStore = null;
        private static string pisFileName = "PartnerInfoStore.dat";
        /// <summary>
        /// Null until Create or Load runs, and null again after ClosePartnerInfoStore.
        /// OpenPartnerInfoStore checks this field to decide whether the file is already open.
        /// </summary>
        private FileStream fileStream;
        private List<PartnerInfo> data;
        public event EventHandler<PartnerInfoErrorArgs> PartnerInfoStoreError;

        public PartnerInfoStore()
        {
        }
        public static PartnerInfoStore Instance
        {
            get
            {
                if (partnerInfoStore == null)
                {
                    partnerInfoStore = new PartnerInfoStore();
                }
                return partnerInfoStore;
            }
        }
        public static string PISFileName
        {
            get
            {
                return pisFileName;
            }
        }

        public FileStream FileStream
        {
            get
            {
                if (fileStream == null)
                {
                    throw new InvalidOperationException("FileStream is not set until partner info store is created / loaded.");
                }
                return fileStream;
            }
            private set
            {
                fileStream = value;
            }
        }

        /// <summary>
        /// Every query and edit goes through this property, so any of them throws
        /// InvalidOperationException before Create or Load has run.
        /// </summary>
        private List<PartnerInfo> Data
        {
            get
            {
                if (data == null)
                {
                    throw new InvalidOperationException("Partner info store contains no data (need to load or create).");
                }
                return data;
            }
            set
            {
                data = value;
            }
        }
        #region storage & retrieval
        /// <summary>
        /// Writes the empty list at once, so a new file always holds a valid serialized list and a
        /// later Load can read it.
        /// </summary>
        public void Create(FileStream fileStream)
        {
            FileStream = fileStream;
            Data = new List<PartnerInfo>();
            Save();
        }

        public void Load(FileStream inputStream)
        {
            FileStream = inputStream;
            // Rewinds before reading because the stream position may not be at the start. If the
            // stream holds anything other than List<PartnerInfo>, the cast yields null and the
            // check below throws.
            inputStream.Seek(0, SeekOrigin.Begin);

            BinaryFormatter formatter = new BinaryFormatter();
            // With this binder, any type it does not accept makes Deserialize throw
            // SerializationException.
            formatter.Binder = new PartnerInfoBinder();
            Data = formatter.Deserialize(inputStream) as List<PartnerInfo>;
            if (data == null)
            {
                throw new InvalidOperationException("Partner info store contains no data (need to load or create).");
            }
        }

        public void Save()
        {
            // Truncating drops old bytes that a shorter new serialization would otherwise leave
            // behind. FileStream also moves the position back to the new end, so writing starts at
            // offset zero.
            fileStream.SetLength(0);

            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(fileStream, Data);
            // Pushes buffered bytes to the file while the handle stays open and locked.
            fileStream.Flush();
        }

        /// <summary>
        /// Lists PartnerInfo's field types and the containers around them. If PartnerInfo gains a
        /// field of a type not listed here, Load fails, and OpenPartnerInfoStore then replaces the
        /// file with an empty one and its records are lost.
        /// </summary>
        private sealed class PartnerInfoBinder : SerializationBinder
        {
            private static readonly Type[] allowedTypes = new Type[]
            {
                typeof(List<PartnerInfo>),
                typeof(PartnerInfo),
                typeof(PartnerInfo[]),
                typeof(List<string>),
                typeof(string[]),
                typeof(string),
                typeof(DateTime),
                typeof(ApplicationType),
                typeof(QUARARO.SyncType)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the name recorded in the stream and accepts it only when the resolved
                // Type is one of the listed Type objects. An unresolvable name or an unlisted type
                // throws.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && Array.IndexOf(allowedTypes, type) >= 0)
                {
                    return type;
                }
                throw new SerializationException("Unexpected type in partner info store: " + typeName);
            }
        }
        #endregion

        #region query & edit
        /// <summary>
        /// Hands back the stored objects themselves, not clones, so changes made to them alter the
        /// store.
        /// </summary>
        public bool TryGetPartnerInfos(string partnerID, out List<PartnerInfo> profileInfoList)
        {
            List<PartnerInfo> partnerInfoList = Data.FindAll(delegate(PartnerInfo compareItem)
            {
                return compareItem.PartnerID == partnerID;
            });
            if (partnerInfoList == null)
            {
                profileInfoList = null;
                return false;
            }
            else
            {
                profileInfoList = partnerInfoList;
                return true;
            }
        }


        /// <summary>
        /// Public lookup by the three-part key. It returns a copy, so a caller's edits to scalar
        /// fields stay out of the store until the copy is passed to SetPartnerInfo.
        /// </summary>
        public bool TryGetPartnerInfo(string partnerID, ApplicationType appType, QUARARO.SyncType itemType, out PartnerInfo partnerInfo)
        {
            PartnerInfo info = new PartnerInfo();
            if (!TryGetPartnerInfo_(partnerID, appType, itemType, out info))
            {
                partnerInfo = null;
                return false;
            }
            else
            {
                partnerInfo = info.Clone();
                return true;
            }
        }


        /// <summary>
        /// Narrows in three steps: by partner ID, then by application type, then takes the first
        /// record with a matching item type. It returns the stored instance itself, which lets
        /// SetPartnerInfo and DeletePartnerInfo remove it by reference.
        /// </summary>
        private bool TryGetPartnerInfo_(string partnerID, ApplicationType appType, QUARARO.SyncType itemType, out PartnerInfo partnerInfo)
        {
            List<PartnerInfo> partnerInfoList = Data.FindAll(delegate(PartnerInfo compareItem)
            {
                return compareItem.PartnerID == partnerID;
            });
            if (partnerInfoList == null)
            {
                partnerInfo = null;
                return false;
            }

            List<PartnerInfo> appInfoList = partnerInfoList.FindAll(delegate(PartnerInfo compareItem)
            {
                return compareItem.AppType == appType;
            });
            if (appInfoList == null)
            {
                partnerInfo = null;
                return false;
            }

            PartnerInfo pInfo = appInfoList.Find(delegate(PartnerInfo compareItem)
            {
                return compareItem.ItemType == itemType;
            });
            if (pInfo == null)
            {
                partnerInfo = null;
                return false;
            }
            else
            {
                partnerInfo = pInfo;
                return true;
            }
        }

        /// <summary>
        /// The index follows list order, which SetPartnerInfo changes by appending replacements. An
        /// index out of range throws ArgumentOutOfRangeException.
        /// </summary>
        public PartnerInfo GetPartnerInfo(int index)
        {
            return Data[index].Clone();
        }

        public bool Has(string partnerID)
        {
            return Data.Exists(delegate(PartnerInfo compareItem)
            {
                return compareItem.PartnerID == partnerID;
            });
        }

        public int NumEntries
        {
            get
            {
                return Data.Count;
            }
        }

        /// <summary>
        /// Replaces a record with the same three-part key instead of adding a duplicate. Remove
        /// works by reference on the instance found, and the clone is appended at the end. For
        /// example, entries A,B,C become B,C,A' after replacing A, which shifts the indexes used by
        /// GetPartnerInfo and DeletePartnerInfo(int).
        /// </summary>
        public void SetPartnerInfo(PartnerInfo partnerInfo)
        {
            // if there's one PartnerInfo with same partnerID, appType and itemType, remove it!
            PartnerInfo info = new PartnerInfo();
            if (TryGetPartnerInfo_(partnerInfo.PartnerID, partnerInfo.AppType, partnerInfo.ItemType, out info))
            {
                Data.Remove(info);
            }

            // then add the new one
            Data.Add(partnerInfo.Clone());
        }

        /// <summary>
        /// Removes every record for the partner across all application and item types. It returns
        /// false only when nothing matched.
        /// </summary>
        public bool DeletePartnerInfoByPartnerID(string partnerID)
        {
            int deletedNum = Data.RemoveAll(delegate(PartnerInfo compareItem)
            {
                return compareItem.PartnerID == partnerID;
            });
            if (deletedNum == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes at most one record, the same one the three-part lookup would return.
        /// </summary>
        public bool DeletePartnerInfo(string partnerID, ApplicationType appType, QUARARO.SyncType itemType)
        {
            PartnerInfo info = new PartnerInfo();
            if (!TryGetPartnerInfo_(partnerID, appType, itemType, out info))
            {
                return false;
            }

            Data.Remove(info);
            return true;
        }

        /// <summary>
        /// The index is a position in the current list order. An index out of range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void DeletePartnerInfo(int index)
        {

            Data.RemoveAt(index);

        }
        #endregion

        /// <summary>
        /// Enumerates the stored objects, not copies. Adding or removing records during a foreach
        /// makes List throw InvalidOperationException.
        /// </summary>
        public IEnumerator<PartnerInfo> GetEnumerator()
        {

            return Data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {

            return ((IEnumerable)Data).GetEnumerator();
        }

        #region file operation
        /// <summary>
        /// Returns at once when a handle is already open, so repeated calls keep the same lock and
        /// the same in-memory data.
        /// </summary>
        public void OpenPartnerInfoStore()
        {
            if (fileStream != null)
            {
                return;
            }

            if (string.IsNullOrEmpty(pisDataDir))
            {
                // Picks the data folder by OS version: 5.1 uses APPDATA, any major version 6
                // (including the mapped Unix case) uses LOCALAPPDATA, and any other version
                // throws. These throws happen outside the try below, so no error event is raised
                // for them.
                OperatingSystem os = Environment.OSVersion;
                // Under Mono the OS reports Unix: run as the newest Windows supported (7).
                if (os.Platform == PlatformID.Unix) os = new OperatingSystem(PlatformID.Win32NT, new Version(6, 1));
                if (os.Platform != PlatformID.Win32NT)
                {
                    throw new Exception("The OS is not Windows NT or later!");
                }
                else if (os.Version.Major == 5 && os.Version.Minor == 1)    // XP
                {
                    pisDataDir = Environment.ExpandEnvironmentVariables("%APPDATA%") + "\\Alririo\\SyncServer\\Data";
                }
                else if (os.Version.Major == 6)  // Vista
                {
                    pisDataDir = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\SyncServer\\Data";
                }
                else
                {
                    throw new Exception("Only support XP and Vista now.");
                }
            }

            Directory.CreateDirectory(pisDataDir);
            // When the data folder was already set, that folder is used as it is.
            string pisFullPathFile = System.IO.Path.Combine(pisDataDir, pisFileName);
            try
            {
                // Existence must be checked before opening. OpenOrCreate creates an empty file, so
                // checking afterwards would always find one, and a new empty file would then fail
                // in Load instead of going to Create.
                bool existed = File.Exists(pisFullPathFile);
                // FileShare.None holds an exclusive lock for as long as the store stays open. A
                // second process opening the file then gets IOException, which is reported as
                // FileBeLocked below.
                FileStream fs = File.Open(pisFullPathFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                if (existed)
                {
                    try
                    {
                        Load(fs);
                    }
                    catch (Exception e)
                    {
                        // A failed Load is treated as a bad file. The event fires, the stream is
                        // closed to release the lock, and the file is deleted and recreated with
                        // an empty list, so its old records are gone.
                        Console.WriteLine("The file format of " + pisFullPathFile + " is wrong; delete it and create new one: " + e.Message);
                        if (PartnerInfoStoreError != null)
                        {
                            PartnerInfoStoreError(this, new PartnerInfoErrorArgs(PartnerInfoErrorArgs.ErrorCode.FileFormatError));
                        }
                        try
                        {
                            fs.Close();
                            File.Delete(pisFullPathFile);
                        }
                        catch (System.IO.IOException ioe)
                        {
                            throw ioe;
                        }
                        fs = File.Open(pisFullPathFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                        Create(fs);
                    }
                }
                else
                {
                    Create(fs);
                }
            }
            catch (System.IO.IOException ioe)
            {
                // Any IOException raised in the try is reported as a lock conflict, including one
                // from the delete or recreate path.
                if (PartnerInfoStoreError != null)
                {
                    PartnerInfoStoreError(this, new PartnerInfoErrorArgs(PartnerInfoErrorArgs.ErrorCode.FileBeLocked));
                }
                throw new Exception("There is a sync session already in progress, please try again later: " + ioe.Message);
            }
            catch (Exception e)
            {
                // Any other failure is reported as FileCannotCreate and rethrown.
                if (PartnerInfoStoreError != null)
                {
                    PartnerInfoStoreError(this, new PartnerInfoErrorArgs(PartnerInfoErrorArgs.ErrorCode.FileCannotCreate));
                }
                throw e;
            }
        }
        

        /// <summary>
        /// Does nothing when no file is open.
        /// </summary>
        public void SavePartnerInfoStore()
        {
            if (fileStream != null)
            {
                Save();
            }
        }

        /// <summary>
        /// Saves before closing so edits reach disk. The in-memory list is kept, and clearing the
        /// handle lets OpenPartnerInfoStore open the file again.
        /// </summary>
        public void ClosePartnerInfoStore()
        {
            SavePartnerInfoStore();
            if (fileStream != null)
            {
                fileStream.Close();
                fileStream = null;
            }
        }

        /// <summary>
        /// The path is built before closing. Closing saves first and then releases the exclusive
        /// lock, which File.Delete needs. If the store was never opened, pisDataDir is empty and
        /// the path is just the file name, resolved against the current directory.
        /// </summary>
        public void DeletePartnerInfoStore()
        {
            string pisFullPathFile = System.IO.Path.Combine(pisDataDir, pisFileName);
            ClosePartnerInfoStore();
            try
            {
                if (File.Exists(pisFullPathFile))
                {
                    File.Delete(pisFullPathFile);
                }
            }
            catch (System.IO.IOException ioe)
            {
                if (PartnerInfoStoreError != null)
                {
                    PartnerInfoStoreError(this, new PartnerInfoErrorArgs(PartnerInfoErrorArgs.ErrorCode.FileBeLocked));
                }
                throw ioe;
            }
        }
        #endregion
    }

    /// <summary>
    /// Stored with BinaryFormatter, so the type of each field here must appear in
    /// PartnerInfoBinder's list.
    /// </summary>
    [Serializable]
    public class PartnerInfo
    {
        public string PartnerID = string.Empty;
        public ApplicationType AppType;

        public QUARARO.SyncType ItemType = QUARARO.SyncType.NO_SYNC;

        public DateTime LastSyncTime = DateTime.MinValue;

        public List<string> ExistItems = new List<string>();


        public PartnerInfo()
        {
        }
        public PartnerInfo(string partnerID)
        {
            PartnerID = partnerID;
        }

        public PartnerInfo(string partnerID, ApplicationType app, QUARARO.SyncType type)
        {
            PartnerID = partnerID;
            AppType = app;
            ItemType = type;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares its ExistItems list with the original, so
        /// adding to that list through a copy also changes the stored record.
        /// </summary>
        public PartnerInfo Clone()
        {
            return (PartnerInfo)this.MemberwiseClone();
        }
    }
}
