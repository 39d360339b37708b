/*
 * Pairs a local id and a remote id with the resolution action chosen for that conflict.
 */
using System;

namespace SyncEngine
{
    public class ConflictResolutionSave
    {
        public SyncConflictResolutionAction Action;
        public string LocalId = string.Empty;
        public string RemoteId = string.Empty;

        /// <summary>
        /// Null arguments replace the empty-string defaults.
        /// </summary>
        public ConflictResolutionSave(string localId, string remoteId, SyncConflictResolutionAction action)
        {
            LocalId = localId;
            RemoteId = remoteId;
            Action = action;
        }
    }
}
