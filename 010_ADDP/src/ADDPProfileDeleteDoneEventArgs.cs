using System;

namespace ADDP
{
    /// <summary>The device's answer to the deletion of its profile.</summary>
    public class ADDPProfileDeleteDoneEventArgs : EventArgs
    {
        public ADDPProfileDeleteDoneStatus Status;
        public ADDPPeer Peer;

        public ADDPProfileDeleteDoneEventArgs(ADDPPeer peer, ADDPProfileDeleteDoneStatus status)
        {
            Peer = peer;
            Status = status;
        }
    }
}
