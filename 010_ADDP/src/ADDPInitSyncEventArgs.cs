using System;

namespace ADDP
{
    /// <summary>
    /// The answer to a Connect (InitSyncType CONNECT) or to an InitSync request (INITSYNC) from
    /// the device; ErrorCode is the device's ADDPErrorCode when it refused an InitSync request.
    /// </summary>
    public class ADDPInitSyncEventArgs : EventArgs
    {
        public ADDPInitSyncType InitSyncType;
        public ADDPInitSyncStatus InitSyncStatus;
        public int ErrorCode;
        public ADDPPeer Peer;

        public ADDPInitSyncEventArgs(ADDPPeer peer, ADDPInitSyncType type, ADDPInitSyncStatus status, int errorCode)
        {
            Peer = peer;
            InitSyncType = type;
            InitSyncStatus = status;
            ErrorCode = errorCode;
        }
    }
}
