/*
 * Contract for a plug-in that discovers peers over one connection interface and reports them
 * through events.
 */
namespace Plugin
{
    using System;

    public interface PeerManager
    {
        void AddPeer(Peer peer);
        string GetConnectionInterface();
        void StartDiscover();
        void StopDiscover();

        event EventHandler PeerAdded;

        event EventHandler PeerDisappeared;

        event EventHandler PeerFound;
    }
}
