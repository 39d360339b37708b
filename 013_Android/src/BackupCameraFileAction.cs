using System;
using ProfileInfoStoreNS;

namespace Android
{
    /// <summary>One camera file of the phone and what its backup does on the PC.</summary>
    public class BackupCameraFileAction
    {
        public string SourceFilePath;
        public long SourceFileSize;
        public DateTime SourceFileCreationTime;
        public DateTime SourceFileLastModifyTime;
        /// <summary>The dated folder's file on the PC: destination\yyyy-MM-dd\name.</summary>
        public string DestinationFilePath;
        public DateTime DestinationLastModifyTime;
        /// <summary>What to do when the destination file is there already.</summary>
        public ProfileInfo.ConflictAction ConflictResolutionAction;
        /// <summary>The PC holds the file already (copied now or before).</summary>
        public bool BackupFinished;
    }
}
