/*
 * Describes one fixed network peer, named by a string table entry, that is never paired, uses the
 * network interface, has the general type and refuses renaming; it returns the manager passed to
 * its constructor.
 */
using System;
using Plugin;
using Utilities;

namespace Google
{
	internal class GooglePeer : Peer
	{
		private PeerManager _PeerManager;

		public GooglePeer(PeerManager peer_manager)
		{
			_PeerManager = peer_manager;
		}

		public String GetName()
		{
			return StringTable.Google_GooglePeer_GoogleServer;
		}

		public PeerManager GetPeerManager()
		{
			return _PeerManager;
		}

		public Paired GetPaired()
		{
			return Paired.NotApplicable;
		}

		public ConnectionInterface GetConnectionInterface()
		{
			return ConnectionInterface.Network;
		}

		public PeerType GetPeerType()
		{
			return PeerType.General;
		}

		public void SetName(String newName)
		{
		   throw new NotSupportedException();
		}
	}
}
