/*
 * Manages a single fixed peer: discovery reports that peer at once, and the shared network
 * monitor's connect and disconnect notifications are relayed as peer connected and disconnected
 * events carrying it. Added peers are acknowledged with a success result but not kept.
 */
using System;
using Plugin;
using Utilities;

namespace Google
{
	public class GooglePeerManager : PeerManager, IConnectablePeerManager
	{
		private GooglePeer _Peer;

		public event EventHandler PeerFound;
        public event EventHandler PeerDisappeared;
        public event EventHandler PeerAdded;
        public event EventHandler PeerConnected;
        public event EventHandler PeerDisconnected;

		public GooglePeerManager()
		{
			// The peer is built before the monitor subscriptions so the relay handlers always have
			// a peer to report.
			_Peer = new GooglePeer(this);
            // The first call creates the shared monitor, which starts its initial probe.
            NetworkConnection newNC = NetworkConnection.GetInstance();
            newNC.NetworkConnected += new EventHandler(networkConnection_NetworkConnected);
            newNC.NetworkDisconnected += new EventHandler(networkConnection_NetworkDisconnected);
		}
        private void networkConnection_NetworkDisconnected(object sender, EventArgs e)
        {
            if (PeerDisconnected != null)
            {
                PeerEventArgs args = new PeerEventArgs(_Peer);
                PeerDisconnected(this, args);
            }
        }
        private void networkConnection_NetworkConnected(object sender, EventArgs e)
        {
            if (PeerConnected != null)
            {
                PeerEventArgs args = new PeerEventArgs(_Peer);
                PeerConnected(this, args);
            }
        }
		public String GetConnectionInterface()
		{
			return "Google";
		}

		/// <summary>
		/// Raises PeerFound synchronously on every call with the same peer instance; there is no
		/// search to stop, so StopDiscover does nothing.
		/// </summary>
		public void StartDiscover()
		{
			if (PeerFound != null)
			{
				PeerEventArgs args = new PeerEventArgs(_Peer);
                PeerFound(this, args);
			}
		}

		public void StopDiscover()
		{
		}

		public void AddPeer(Peer peer)
		{
			if (PeerAdded != null)
			{
				PeerEventArgs args = new PeerEventArgs(peer);
                args.AddResult = true;
                PeerAdded(this, args);
			}
		}
	}
}
