/*
 * Sets up and runs a sync between a local folder and an FTP destination through the
 * Microsoft.Synchronization controller and two FTP stores. Sync reads or creates a Guid replica id
 * for the local folder and for a metadata folder chosen by SourceGUID, builds a source and a
 * destination store over each folder's knowledge, metadata and tick-count files, and hides those
 * files. Unless only setup is requested, it then runs the controller and collects skipped items
 * from both stores. During the run, conflicts go to syncController_ItemConflicting, which applies
 * a matching entry in SaveActions or else records the conflict in ConflictInfo.
 */
using System;
using System.Collections.Generic;
using FileSyncUtil;
using Microsoft.Synchronization;
using System.IO;
using ManagedFTPProvider;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace FileSync
{
    public class FtpSyncEngine
    {
        /// <summary>
        /// Allows only the Guid type name to bind and throws SerializationException for anything
        /// else, so Replica.Sync can only produce a Guid.
        /// </summary>
        private sealed class GuidOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(Guid).FullName)
                    return typeof(Guid);
                throw new SerializationException("Unexpected type in replica file.");
            }
        }

        /// <summary>
        /// Returns false with Guid.Empty when the folder has no Replica.Sync file; otherwise
        /// deserializes the stored Guid and returns true.
        /// </summary>
        private static bool TryGetReplicaId(string folderUri, out Guid replicaId)
        {
            string path = System.IO.Path.Combine(folderUri, @"Replica.Sync");
            if (!File.Exists(path))
            {
                replicaId = Guid.Empty;
                return false;
            }
            else
            {
                FileStream fs1 = new FileStream(path, FileMode.Open);
                BinaryFormatter formatter1 = new BinaryFormatter();
                formatter1.Binder = new GuidOnlyBinder();
                replicaId = (Guid)formatter1.Deserialize(fs1);
                fs1.Close();
                return true;
            }
        }

        /// <summary>
        /// Persists the id that TryGetReplicaId later reads back, so a folder keeps the same
        /// replica id across runs.
        /// </summary>
        private static void SetReplicaId(string folderUri, Guid replicaId)
        {
            FileStream fs;
            try
            {
                fs = new FileStream(System.IO.Path.Combine(folderUri, @"Replica.Sync"), FileMode.OpenOrCreate);
            }
            catch (UnauthorizedAccessException ex)
            {
                // A missing write right surfaces to callers as an IOException with this coded
                // message, keeping the original exception as the inner exception.
                throw new IOException("0x3001 Insufficient user right", ex);
            }
            BinaryFormatter formatter1 = new BinaryFormatter();
            formatter1.Serialize(fs, replicaId);
            fs.Close();
        }

        /// <summary>
        /// ConflictInfo holds conflicts left unresolved. SaveActions holds a chosen resolution for
        /// each LocalId/RemoteId pair, which the conflict handler applies before anything else.
        /// </summary>
        public List<SyncConflictEventArgs> ConflictInfo;
        public List<ConflictResolutionSave> SaveActions;
        private List<SkipItemInfo> skippedItems;

        public MySyncController SyncController;
        public MyFTPSrcStore LocalStore;
        public MyFTPDstStore RemoteStore;

        /// <summary>
        /// The largest uint value, passed to Synchronize as the batch size.
        /// </summary>
        protected uint RequestedBatchSize = 0xffffffff;

        private string _SourcePath = string.Empty;
        private string _DestinationPath = string.Empty;

        public FtpSyncEngine()
        {
            ConflictInfo = new List<SyncConflictEventArgs>();
            SaveActions = new List<ConflictResolutionSave>();
            skippedItems = new List<SkipItemInfo>();
            SyncController = new MySyncController();
        }

        public bool Sync(string SourceGUID, string strSourcePath, string strDestinationPath, string strDestinationIP, int nDestinationPort, string strDestinationUser, string strDestinationPasswd, string strDestinationADBDeviceSerialNumber, bool bDoSetupOnly)
        {
            int nDestinationIPPort = nDestinationPort;
            string strDestinationFTPFolder = strDestinationPath;
            string strDestinationFTPServer = strDestinationIP;
            string strUserName = strDestinationUser;
            string strPasswd = strDestinationPasswd;
            string strDevSerialNumber = strDestinationADBDeviceSerialNumber;

            _SourcePath = strSourcePath;
            _DestinationPath = strDestinationPath;

            string LocalFolderPath;
            string RemoteFolderPath;
            Guid LocalReplicaId;
            Guid RemoteReplicaId;
            
            LocalFolderPath = _SourcePath;
            // The destination's metadata sits in this directory, not on the FTP server, because
            // TryGetReplicaId and the store files use it as a file system path.
            RemoteFolderPath = FileSyncUtil.FileSyncUtil.GetRemoteMetadataDir(SourceGUID);

            // The handler must be attached before Synchronize so that every conflict raised during
            // the run goes through SaveActions and ConflictInfo.
            SyncController.ItemConflicting += syncController_ItemConflicting;
            SyncController.SetFTP(strDestinationFTPServer, nDestinationIPPort, strDestinationFTPFolder, strUserName, strPasswd, strDevSerialNumber);
            SyncController.SendInit();

            // On the first run for a folder, a new id is generated and written at once, so later
            // runs build the store with the same replica.
            if (!TryGetReplicaId(LocalFolderPath, out LocalReplicaId))
            {
                LocalReplicaId = Guid.NewGuid();
                SetReplicaId(LocalFolderPath, LocalReplicaId);
            }

            if (!TryGetReplicaId(RemoteFolderPath, out RemoteReplicaId))
            {
                RemoteReplicaId = Guid.NewGuid();
                SetReplicaId(RemoteFolderPath, RemoteReplicaId);
            }

            LocalStore = new ManagedFTPProvider.MyFTPSrcStore(LocalReplicaId, LocalFolderPath,
                System.IO.Path.Combine(LocalFolderPath, "Knowledge.Sync"),
                System.IO.Path.Combine(LocalFolderPath, "Metadata.Sync"),
                System.IO.Path.Combine(LocalFolderPath, "TickCount.Sync"));
            LocalStore.SetFTP(strDestinationFTPServer, nDestinationIPPort, strDestinationFTPFolder, strUserName, strPasswd, strDevSerialNumber);

            RemoteStore = new ManagedFTPProvider.MyFTPDstStore(RemoteReplicaId, RemoteFolderPath,
                System.IO.Path.Combine(RemoteFolderPath, "Knowledge.Sync"),
                System.IO.Path.Combine(RemoteFolderPath, "Metadata.Sync"),
                System.IO.Path.Combine(RemoteFolderPath, "TickCount.Sync"),
                LocalFolderPath);
            RemoteStore.SetFTP(strDestinationFTPServer, nDestinationIPPort, strDestinationFTPFolder, strUserName, strPasswd, strDevSerialNumber);

            // Runs after the stores are constructed; HideFile skips any of these files that do not
            // exist yet.
            HideFile(System.IO.Path.Combine(LocalFolderPath, "Replica.Sync"));
            HideFile(System.IO.Path.Combine(LocalFolderPath, "Knowledge.Sync"));
            HideFile(System.IO.Path.Combine(LocalFolderPath, "Metadata.Sync"));
            HideFile(System.IO.Path.Combine(LocalFolderPath, "TickCount.Sync"));
            HideFile(System.IO.Path.Combine(RemoteFolderPath, "Replica.Sync"));
            HideFile(System.IO.Path.Combine(RemoteFolderPath, "Knowledge.Sync"));
            HideFile(System.IO.Path.Combine(RemoteFolderPath, "Metadata.Sync"));
            HideFile(System.IO.Path.Combine(RemoteFolderPath, "TickCount.Sync"));

            // Setup-only calls stop here with replica ids, stores and hidden files in place, and
            // nothing is synchronized.
            if (bDoSetupOnly)
            {
                return true;
            }

            // A SaveAsFile choice is carried out before the run. If the recorded conflict belongs
            // to this same source and destination pair, the local item is copied and the action
            // becomes Destination, which the handler then applies when the conflict comes up
            // again.
            foreach (ConflictResolutionSave item in SaveActions)
            {
                if (item.Action == SyncConflictResolutionAction.SaveAsFile)
                {
                    SyncConflictEventArgs saveEventArgs = ConflictInfo.Find(delegate(SyncConflictEventArgs compareItem)
                    {
                        return compareItem.LocalId == item.LocalId && compareItem.RemoteId == item.RemoteId;
                    });
                    if (saveEventArgs.LocalPath == _SourcePath && saveEventArgs.RemotePath == _DestinationPath)
                    {
                        LocalStore.CopyItem(saveEventArgs.LocalUri, null);
                        item.Action = SyncConflictResolutionAction.Destination;
                    }
                }
            }
            // All changes run under the single scope name "GENERIC_SCOPE".
            SyncController.Synchronize(LocalStore, RemoteStore, RequestedBatchSize, "GENERIC_SCOPE");
            // Items are appended to the engine's list, so they accumulate across Sync calls on the
            // same instance.
            if (LocalStore.SkippedItems.Count > 0 || RemoteStore.SkippedItems.Count > 0)
            {
                skippedItems.AddRange(LocalStore.SkippedItems);
                skippedItems.AddRange(RemoteStore.SkippedItems);
            }

            return true;
        }

        /// <summary>
        /// Checks in order. A saved action for the same id pair wins. A conflict already in
        /// ConflictInfo returns without setting an action. Otherwise the sizes of any existing
        /// local and remote files are filled in, and if either file exists or either side reports a
        /// change, the conflict is recorded with DoNothing. Only when neither holds is Source
        /// chosen.
        /// </summary>
        void syncController_ItemConflicting(object sender, SyncConflictEventArgs e)
        {
            ConflictResolutionSave save = SaveActions.Find(delegate(ConflictResolutionSave compareItem)
            {
                return compareItem.LocalId == e.LocalId && compareItem.RemoteId == e.RemoteId;
            });
            if (save != null)
            {
                e.ResolutionAction = save.Action;
                return;
            }

            if (ConflictInfo.Exists(delegate(SyncConflictEventArgs compareItem)
            {
                return compareItem.LocalId == e.LocalId && compareItem.RemoteId == e.RemoteId;
            }))
            {
                return;
            }

            bool bLocalExists, bRemoteExists;
            bLocalExists = bRemoteExists = false;

            // Stamping the paths lets the SaveAsFile step in Sync match this conflict to the same
            // source and destination pair.
            e.LocalPath = _SourcePath;
            e.RemotePath = _DestinationPath;
            // For example, source "C:\Data" and LocalUri "a\b.txt" give "C:\Data\a\b.txt".
            string LocalNodePath = System.IO.Path.Combine(_SourcePath, e.LocalUri);
            if (System.IO.File.Exists(LocalNodePath))
            {
                FileInfo NodeInfo = new FileInfo(LocalNodePath);
                e.LocalSize = NodeInfo.Length;
                bLocalExists = true;
            }


            // The remote side is checked through the controller's FTP connection, not the local
            // file system.
            if (SyncController.IsFileExists(e.RemoteUri))
            {
                e.RemoteSize = SyncController.GetFileSize(e.RemoteUri);
                bRemoteExists = true;
            }

            if (bLocalExists || bRemoteExists)
            {
                ConflictInfo.Add(e);
                e.ResolutionAction = SyncConflictResolutionAction.DoNothing;
                return;
            }
            if (e.LocalChange != SyncChangeKind.None || e.RemoteChange != SyncChangeKind.None)
            {
                ConflictInfo.Add(e);
                e.ResolutionAction = SyncConflictResolutionAction.DoNothing;
                return;
            }

            // Reached only when neither file exists and both change kinds are None.
            e.ResolutionAction = SyncConflictResolutionAction.Source;

            return;
        }

        /// <summary>
        /// Throws SyncAbortedException if Sync has not yet created both stores, or if
        /// SyncController is null. Otherwise it cancels the source store, then the destination
        /// store, then the controller.
        /// </summary>
        public void CancelSync()
        {
            if (LocalStore == null || RemoteStore == null || SyncController == null)
            {
                throw new SyncAbortedException("The sync cannot be cancelled normally.");
            }

            if (LocalStore != null)
            {
                LocalStore.CancelSync();
            }

            if (RemoteStore != null)
            {
                RemoteStore.CancelSync();
            }

            if (SyncController != null)
            {
                SyncController.CancelSync();
            }
        }

        /// <summary>
        /// Adds the Hidden flag and keeps the file's other attributes; a missing file is ignored.
        /// </summary>
        private static void HideFile(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see items added by later Sync calls.
        /// </summary>
        public virtual List<SkipItemInfo> SkippedItems
        {
            get
            {
                return skippedItems;
            }
        }

        /// <summary>
        /// Builds a new list on each get, keeping only entries whose ErrorCode differs from
        /// ERROR_SUCCESS.
        /// </summary>
        public List<SkipItemInfo> SkippedFailedItems
        {
            get
            {
                List<SkipItemInfo> ret = new List<SkipItemInfo>();
                foreach (SkipItemInfo info in SkippedItems)
                {
                    if (info.ErrorCode != Error.ERROR_SUCCESS)
                        ret.Add(info);
                }
                return ret;
            }
        }
    }
}
