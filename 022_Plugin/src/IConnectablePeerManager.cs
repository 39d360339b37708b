/*
 * Peer-manager contract with events for a peer connecting and disconnecting.
 */
namespace Plugin
{
    using System;

    public interface IConnectablePeerManager
    {
        event EventHandler PeerConnected;

        event EventHandler PeerDisconnected;
    }
}
