/*
 * Carries the peer an event refers to, plus an AddResult flag that the one-argument constructor
 * leaves false.
 */
namespace Plugin
{
    using System;

    public class PeerEventArgs : EventArgs
    {
        public bool AddResult;
        public Plugin.Peer peer;

        public PeerEventArgs(Plugin.Peer peer)
        {
            this.peer = peer;
        }

        public PeerEventArgs(Plugin.Peer peer, bool AddResult)
        {
            this.peer = peer;
            this.AddResult = AddResult;
        }
    }
}
