/*
 * Runs a two-way Microsoft Sync Framework session between a MyFTPSrcStore and a MyFTPDstStore, and
 * turns the framework's conflict and progress callbacks into this controller's own ItemConflicting
 * and ProgressChanged events. Synchronize sets the batch size on both stores, hooks the handlers
 * to both providers' destination callbacks, gives each store this controller, then runs a new
 * SyncOrchestrator. The conflict handlers read syncAgent's State, Direction and providers, so they
 * only work once Synchronize has assigned it. SetFTP must run before GetFileSize or IsFileExists,
 * which use FtpCli with no null check; SendInit, SendFinish and CancelSync do nothing while FtpCli
 * is null.
 */
using System;
using Microsoft.Synchronization;
using FileSyncUtil;
using FTPLibraryNS;
using ManagedNTFSProvider;

namespace ManagedFTPProvider {
    public class MySyncController {
        
        /// <summary>
        /// Raised from three places: OnItemConflicting for framework conflicts, and
        /// OnSrcItemConflicting and OnDstItemConflicting for conflicts passed in by the stores. In
        /// the OnItemConflicting path, the handler's ResolutionAction on the args is read back
        /// after the call.
        /// </summary>
        public event EventHandler<SyncConflictEventArgs> ItemConflicting;
        /// <summary>
        /// Raised from OnProgressChanged with the reporting provider, stage, completed work and
        /// total work copied from the framework's args.
        /// </summary>
        public event EventHandler<SyncProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Stays null until SetFTP is called.
        /// </summary>
        public FTPLib FtpCli;

        /// <summary>
        /// Replaced on every Synchronize call; the conflict handlers look up the current session's
        /// state and providers through it.
        /// </summary>
        public SyncOrchestrator syncAgent;

        /// <summary>
        /// The destination provider must be a MyFTPDstStore and the source provider a
        /// MyFTPSrcStore. Otherwise the as-cast yields null and the assignment that follows throws
        /// before any session starts.
        /// </summary>
        public void Synchronize(KnowledgeSyncProvider sourceProvider, KnowledgeSyncProvider destinationProvider, uint batchSize,
            string scopeName){

            (destinationProvider as MyFTPDstStore).RequestedBatchSize = batchSize;
            (sourceProvider as MyFTPSrcStore).RequestedBatchSize = batchSize;
            // Clients want to use their own conflict resolution code if necessary.
            destinationProvider.Configuration.ConflictResolutionPolicy = ConflictResolutionPolicy.ApplicationDefined;
            sourceProvider.Configuration.ConflictResolutionPolicy = ConflictResolutionPolicy.ApplicationDefined;
            // Handlers are added on every call and never removed here, so passing the same
            // provider objects to a second Synchronize attaches them again.
            sourceProvider.DestinationCallbacks.ItemConflicting +=
                new EventHandler<ItemConflictingEventArgs>(OnItemConflicting);

            sourceProvider.DestinationCallbacks.ItemChanging +=
                new EventHandler<ItemChangingEventArgs>(OnItemChanging);

            sourceProvider.DestinationCallbacks.ProgressChanged +=
                new EventHandler<SyncStagedProgressEventArgs>(OnProgressChanged);

            destinationProvider.DestinationCallbacks.ItemConflicting +=
                new EventHandler<ItemConflictingEventArgs>(OnItemConflicting);
            destinationProvider.DestinationCallbacks.ItemChanging +=
                new EventHandler<ItemChangingEventArgs>(OnItemChanging);
            destinationProvider.DestinationCallbacks.ProgressChanged +=
                new EventHandler<SyncStagedProgressEventArgs>(OnProgressChanged);

            // Built before the stores get the controller, because conflict callbacks that arrive
            // during the run read this instance.
            syncAgent = new SyncOrchestrator();

            syncAgent.LocalProvider = sourceProvider;
            syncAgent.RemoteProvider = destinationProvider;

            // Both ways: first the changes of RemoteProvider (the destinationProvider argument, the
            // phone) into LocalProvider (the sourceProvider argument, the PC folder), then back.
            syncAgent.Direction = SyncDirectionOrder.DownloadAndUpload;


            (destinationProvider as MyFTPDstStore).SetSyncController(this);
            (sourceProvider as MyFTPSrcStore).SetSyncController(this);

            // Returns only when the session ends; the conflict and progress handlers above run
            // while this call is in progress.
            syncAgent.Synchronize();
        }

        
        /// <summary>
        /// Passes the values straight to the FTPLib constructor and replaces any earlier client.
        /// </summary>
        public void SetFTP(string IP, int Port, string RemoteDir, string User, string Passwd, string ADBDeviceSerialNumber)
        {
            FtpCli = new FTPLib(IP, Port, RemoteDir, User, Passwd, ADBDeviceSerialNumber);  

        }
        /// <summary>
        /// Does nothing if SetFTP has not been called yet.
        /// </summary>
        public void SendInit()
        {
            if (FtpCli != null) { FtpCli.SendInit(); }
        }
        public void SendFinish()
        {
            if (FtpCli != null) { FtpCli.SendFinish(); }
        }
        /// <summary>
        /// Needs SetFTP to have been called first, since FtpCli is used without a null check.
        /// </summary>
        public long GetFileSize(string strFilePath)
        {
            return FtpCli.getFileSize(strFilePath);
        }

        public bool IsFileExists(string strFilePath)
        {
            return FtpCli.getFileExists(strFilePath);
        }


        /// <summary>
        /// Only closes the FTP client; syncAgent is not stopped here.
        /// </summary>
        public void CancelSync()
        {
            if (FtpCli != null) { FtpCli.close(); }
        }

        /// <summary>
        /// Maps Deleted to Delete and Update to Update. UnknownItem and any other kind become None;
        /// for example, ChangeKind.Update returns SyncChangeKind.Update.
        /// </summary>
        public SyncChangeKind SyncChangeKindToProviderChangeKind(ChangeKind changeKind)
        {
            switch (changeKind)
            {
                case ChangeKind.UnknownItem:
                    return SyncChangeKind.None;
                case ChangeKind.Deleted:
                    return SyncChangeKind.Delete; // The item is deleted.
                case ChangeKind.Update:
                    return SyncChangeKind.Update; // The item is an update.
                default: return SyncChangeKind.None;
            }
        }

        /// <summary>
        /// Normalises the framework's source/destination pair so the dst fields always describe the
        /// item in LocalProvider and the src fields the item in RemoteProvider. DirectionOrder
        /// records which of the two was the framework's destination, so the user's local/remote
        /// choice can be turned into SourceWins or DestinationWins.
        /// </summary>
        public void OnItemConflicting(object sender,
            ItemConflictingEventArgs e)
        {

            Console.WriteLine("OnItemConflicting");
            string dstItemPath = string.Empty;
            string srcItemPath = string.Empty;
            string dstHash = string.Empty;
            DateTime dstModifyTime = DateTime.MinValue;
            string srcHash = string.Empty;
            DateTime srcModifyTime = DateTime.MinValue;
            // Nothing below fills in either size, so the event always carries 0 for both.
            uint dstFileSizeB = 0;
            uint srcFileSizeB = 0;
            SyncChangeKind dstChangeKind = SyncChangeKind.None;
            SyncChangeKind srcChangeKind = SyncChangeKind.None;
            SyncDirectionOrder DirectionOrder = SyncDirectionOrder.DownloadAndUpload;

            // Stays SkipChange when there is no subscriber or the chosen action is not mapped
            // below.
            ConflictResolutionAction ConflictAction = ConflictResolutionAction.SkipChange;

            try
            {
                // While downloading, the framework's destination is the local side, so
                // DestinationChange is looked up in LocalProvider.
                if (syncAgent.State == SyncOrchestratorState.Downloading) // Download
                {
                    dstItemPath = e.DestinationChange.ItemId.ToString();
                    srcItemPath = e.SourceChange.ItemId.ToString();
                    (syncAgent.LocalProvider as MyFTPSrcStore).GetConflictInfo(e.DestinationChange.ItemId, out dstHash,out dstModifyTime);
                    (syncAgent.RemoteProvider as MyFTPDstStore).GetConflictInfo(e.SourceChange.ItemId, out srcHash, out srcModifyTime);
                    dstChangeKind = SyncChangeKindToProviderChangeKind(e.DestinationChange.ChangeKind);
                    srcChangeKind = SyncChangeKindToProviderChangeKind(e.SourceChange.ChangeKind);
                    DirectionOrder = SyncDirectionOrder.DownloadAndUpload;
                }
                else if (syncAgent.State == SyncOrchestratorState.Uploading) // Upload
                {
                    // While uploading, the roles are reversed: the local item is the framework's
                    // source, so SourceChange goes to LocalProvider.
                    dstItemPath = e.SourceChange.ItemId.ToString();
                    srcItemPath = e.DestinationChange.ItemId.ToString();
                    (syncAgent.LocalProvider as MyFTPSrcStore).GetConflictInfo(e.SourceChange.ItemId, out dstHash, out dstModifyTime);
                    (syncAgent.RemoteProvider as MyFTPDstStore).GetConflictInfo(e.DestinationChange.ItemId, out srcHash, out srcModifyTime);
                    dstChangeKind = SyncChangeKindToProviderChangeKind(e.SourceChange.ChangeKind);
                    srcChangeKind = SyncChangeKindToProviderChangeKind(e.DestinationChange.ChangeKind);
                    DirectionOrder = SyncDirectionOrder.UploadAndDownload;
                }
                else
                {
                    Console.WriteLine("<DestinationCallbacks_ItemConflicting> Unexpected state: "
                        + syncAgent.State.ToString());
                    // In any other state the configured Direction decides the mapping. Synchronize
                    // always sets DownloadAndUpload, so sessions started there take this branch.
                    if (syncAgent.Direction == SyncDirectionOrder.DownloadAndUpload ||
                        syncAgent.Direction == SyncDirectionOrder.Download)
                    {
                        dstItemPath = e.DestinationChange.ItemId.ToString();
                        srcItemPath = e.SourceChange.ItemId.ToString();
                        (syncAgent.LocalProvider as MyFTPSrcStore).GetConflictInfo(e.DestinationChange.ItemId, out dstHash, out dstModifyTime);
                        (syncAgent.RemoteProvider as MyFTPDstStore).GetConflictInfo(e.SourceChange.ItemId, out srcHash, out srcModifyTime);
                        dstChangeKind = SyncChangeKindToProviderChangeKind(e.DestinationChange.ChangeKind);
                        srcChangeKind = SyncChangeKindToProviderChangeKind(e.SourceChange.ChangeKind);
                        DirectionOrder = SyncDirectionOrder.DownloadAndUpload;
                    }
                    else
                    {
                        dstItemPath = e.SourceChange.ItemId.ToString();
                        srcItemPath = e.DestinationChange.ItemId.ToString();
                        (syncAgent.LocalProvider as MyFTPSrcStore).GetConflictInfo(e.SourceChange.ItemId, out dstHash, out dstModifyTime);
                        (syncAgent.RemoteProvider as MyFTPDstStore).GetConflictInfo(e.DestinationChange.ItemId, out srcHash, out srcModifyTime);
                        dstChangeKind = SyncChangeKindToProviderChangeKind(e.SourceChange.ChangeKind);
                        srcChangeKind = SyncChangeKindToProviderChangeKind(e.DestinationChange.ChangeKind);
                        DirectionOrder = SyncDirectionOrder.UploadAndDownload;
                    }
                }
            }
            catch (Exception eee)
            {
                // Any failure in the lookups or casts above comes out as a plain Exception
                // carrying only the message; the original exception is not attached as
                // InnerException.
                throw new Exception("Cannot find the ItemId in metadata: " + eee.Message);
            }


            // With no subscriber, the resolution stays SkipChange.
            if (ItemConflicting != null)
            {
                SyncConflictEventArgs confict1 = new SyncConflictEventArgs(dstItemPath, srcItemPath,
                    dstHash, srcHash, dstModifyTime, srcModifyTime, dstFileSizeB, srcFileSizeB,
                    dstChangeKind, srcChangeKind);

                ItemConflicting(this, confict1);

                //resolve

                if (DirectionOrder == SyncDirectionOrder.DownloadAndUpload)
                {
                    // Here the framework's destination is local, so ApplyLocal means
                    // DestinationWins and ApplyRemote means SourceWins.
                    switch (confict1.ResolutionAction)
                    {
                        case SyncConflictResolutionAction.SkipChange:
                            ConflictAction = ConflictResolutionAction.SkipChange;
                            break;
                        case SyncConflictResolutionAction.ApplyLocal:
                            ConflictAction = ConflictResolutionAction.DestinationWins;
                            break;
                        case SyncConflictResolutionAction.ApplyRemote:
                            ConflictAction = ConflictResolutionAction.SourceWins;
                            break;
                        case SyncConflictResolutionAction.Merge:
                            ConflictAction = ConflictResolutionAction.Merge;
                            break;
                        case SyncConflictResolutionAction.LatestWins:
                            // Example: local modified at 10:05 and remote at 10:00 gives
                            // DestinationWins, which keeps the local file. Equal times also favour
                            // the local side.
                            if (dstModifyTime >= srcModifyTime)
                            {
                                ConflictAction = ConflictResolutionAction.DestinationWins;
                            }
                            else
                            {
                                ConflictAction = ConflictResolutionAction.SourceWins;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (DirectionOrder == SyncDirectionOrder.UploadAndDownload)
                {
                    // Here the framework's source is local, so the mapping is mirrored: ApplyLocal
                    // means SourceWins and ApplyRemote means DestinationWins.
                    switch (confict1.ResolutionAction)
                    {
                        case SyncConflictResolutionAction.SkipChange:
                            ConflictAction = ConflictResolutionAction.SkipChange;
                            break;
                        case SyncConflictResolutionAction.ApplyLocal:
                            ConflictAction = ConflictResolutionAction.SourceWins;
                            break;
                        case SyncConflictResolutionAction.ApplyRemote:
                            ConflictAction = ConflictResolutionAction.DestinationWins;
                            break;
                        case SyncConflictResolutionAction.Merge:
                            ConflictAction = ConflictResolutionAction.Merge;
                            break;
                        case SyncConflictResolutionAction.LatestWins:
                            // A newer or equal local time gives SourceWins, because in this
                            // direction the local item is the framework's source.
                            if (dstModifyTime >= srcModifyTime)
                            {
                                ConflictAction = ConflictResolutionAction.SourceWins;
                            }
                            else
                            {
                                ConflictAction = ConflictResolutionAction.DestinationWins;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            // Always set, so the framework gets an answer even when nothing subscribed.
            e.SetResolutionAction(ConflictAction);
        }

        /// <summary>
        /// Subscribed for both providers in Synchronize but takes no action, so changes go ahead
        /// unaltered.
        /// </summary>
        public void OnItemChanging(object sender,
            ItemChangingEventArgs args)
        {

        }

        /// <summary>
        /// Writes progress to the console as completed over total, such as "3/10", before
        /// forwarding it to ProgressChanged.
        /// </summary>
        public void OnProgressChanged(object sender,
            Microsoft.Synchronization.SyncStagedProgressEventArgs args)
        {
            uint cmp = args.CompletedWork;           
            Console.WriteLine(cmp.ToString() + "/" + args.TotalWork.ToString());

            if (ProgressChanged != null)
            {
                SyncProgressEventArgs pd;
                pd = new SyncProgressEventArgs(args.ReportingProvider, args.Stage, args.CompletedWork, args.TotalWork);
                ProgressChanged(this, pd);
            }
        }



        /// <summary>
        /// Fills in any modified time still at DateTime.MinValue, which is treated as unset, by
        /// looking up the item's URI in the matching provider; the SyncId from the lookup is
        /// discarded. The lookups go through syncAgent, so this works only during or after
        /// Synchronize. No resolution is read back; the caller keeps the args and reads the result
        /// itself.
        /// </summary>
        internal void OnSrcItemConflicting(MyFTPSrcStore myStore, SyncConflictEventArgs conflict)
        {
            if (ItemConflicting != null)
            {
                //init
                SyncId SyncId1;
                DateTime dt = DateTime.MinValue;
                if (conflict.LocalModifiedTime == DateTime.MinValue)
                {
                    (syncAgent.LocalProvider as MyFTPSrcStore).GetConflictInfo(conflict.LocalUri,out SyncId1,out dt);
                    conflict.LocalModifiedTime = dt;
                }
                if (conflict.RemoteModifiedTime == DateTime.MinValue)
                {
                    (syncAgent.RemoteProvider as MyFTPDstStore).GetConflictInfo(conflict.RemoteUri, out SyncId1, out dt);
                    conflict.RemoteModifiedTime = dt;
                }
                ItemConflicting(this, conflict);
            }
        }

        /// <summary>
        /// Same lookup and forwarding as OnSrcItemConflicting, reached from the destination store:
        /// local times come from LocalProvider and remote times from RemoteProvider, whichever
        /// store calls.
        /// </summary>
        internal void OnDstItemConflicting(MyFTPDstStore myStore, SyncConflictEventArgs conflict)
        {
            if (ItemConflicting != null)
            {
                //init
                SyncId SyncId1;
                DateTime dt = DateTime.MinValue;
                if (conflict.LocalModifiedTime == DateTime.MinValue)
                {
                    (syncAgent.LocalProvider as MyFTPSrcStore).GetConflictInfo(conflict.LocalUri, out SyncId1, out dt);
                    conflict.LocalModifiedTime = dt;
                }
                if (conflict.RemoteModifiedTime == DateTime.MinValue)
                {
                    (syncAgent.RemoteProvider as MyFTPDstStore).GetConflictInfo(conflict.RemoteUri, out SyncId1, out dt);
                    conflict.RemoteModifiedTime = dt;
                }
                ItemConflicting(this, conflict);
            }
        }

    }
}
