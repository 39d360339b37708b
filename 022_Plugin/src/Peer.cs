/*
 * Describes a discovered device: its name, type, connection, pairing state and owning manager.
 */
namespace Plugin
{
    public interface Peer
    {
        ConnectionInterface GetConnectionInterface();
        Paired GetPaired();
        string GetName();
        PeerManager GetPeerManager();
        PeerType GetPeerType();
        void SetName(string name);
    }
}
