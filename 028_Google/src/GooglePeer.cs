using Plugin;

namespace Google
{
    /// <summary>
    /// Summary description for GooglePeer.
    /// </summary>
    class GooglePeer : Peer
    {
        /// <summary>
        /// This represents the online service as a sync peer. It is never paired, always reported
        /// as wired, and of type Web.
        /// </summary>
        private PeerManager _PeerManager;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="peer_manager">The peer manager constructing this Peer.</param>
        public GooglePeer(PeerManager peer_manager)
        {
            // The manager is kept only to be handed back by GetPeerManager.
            _PeerManager = peer_manager;
        }

        /// <summary>
        /// Retrieve the name of the Peer.
        /// </summary>
        /// <returns>Localized name of the Peer.</returns>
        public string GetName()
        {
            return StringTable.Google_GooglePeer_GoogleServer;
        }

        /// <summary>
        /// Retrive the manager for the peer.
        /// </summary>
        /// <returns>The peer manager.</returns>
        public PeerManager GetPeerManager()
        {
            return _PeerManager;
        }

        /// <summary>
        /// Find out if this peer is a paired peer.
        /// </summary>
        /// <returns>Paired peer level.</returns>
        public Paired GetPaired()
        {
            // This is a constant; the shown code offers no way to pair this peer.
            return Paired.Never;
        }

        /// <summary>
        /// Find out how the peer is connected.
        /// </summary>
        /// <returns>The enumeration signalling how the peer is connected.</returns>
        public ConnectionInterface GetConnectionInterface()
        {
            // This is a constant Wired, whatever network the machine actually uses.
            return ConnectionInterface.Wired;
        }

        /// <summary>
        /// Get the Peer type.
        /// </summary>
        /// <returns>The peer type.</returns>
        public PeerType GetPeerType()
        {
            return PeerType.Web;
        }

    }
}
