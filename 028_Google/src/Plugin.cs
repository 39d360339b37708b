using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

using Plugin;
using Utilities;

namespace Google
{
	/// <summary>
	/// ListViewItem class that can represent folders in Google
	/// The item text should be set to a folder name
	/// The folder selection dialog has set small icons for this item to indicate folder type (e.g.: contacts or calendar events)
	/// </summary>
	public class FolderSelectionListViewItem : ListViewItem
	{
		private bool _IsDefaultFolder;

		public FolderSelectionListViewItem(bool isDefaultFolder, FolderType folderType, string name)
		{
			_IsDefaultFolder = isDefaultFolder;
			// The folder type is stored only as the image index, so the dialog's small image list
			// must be ordered to match the FolderType values.
			ImageIndex = (int)folderType;
			Text = name;
		}

		/// <summary>
		/// Determine whether the folder item is a default folder.
		/// Default folder == Google built-in folder i.e. Contacts folder for FolderType.Contacts
		/// </summary>
		public bool IsDefaultFolder
		{
			get
			{
				return _IsDefaultFolder;
			}
		}

		/// <summary>
		/// Get the folder type of this folder item
		/// </summary>
		public FolderType FolderType
		{
			get
			{
				// Changing ImageIndex elsewhere also changes the folder type reported here.
				return (FolderType)ImageIndex;
			}
		}
	}

	/// <summary>
	/// EventArgs that contains a FolderSelectionListViewItem
	/// </summary>
	public class FolderSelectionListViewItemEventArgs : EventArgs
	{
		public FolderSelectionListViewItem Item;

		public FolderSelectionListViewItemEventArgs(FolderSelectionListViewItem item)
		{
			Item = item;
		}
	}

	/// <summary>
	/// PeerManager class that manages GooglePeer
	/// </summary>
	class GooglePeerManager : PeerManager, IConnectablePeerManager
	{
		public event EventHandler PeerFound;
		public event EventHandler PeerDisappeared;
		public event EventHandler PeerAdded;
		public event EventHandler PeerConnected;
		public event EventHandler PeerDisconnected;

		private GooglePeer _Peer;

		/// <summary>
		/// Initialize a GooglePeer and determine whether to notify controller that 
		/// connection is lost or not.
		/// </summary>
		public GooglePeerManager()
		{
			// One peer exists per manager, and every event below reports this same instance except
			// PeerAdded.
			_Peer = new GooglePeer(this);

			// initialize the network connection instance
			NetworkConnection network = NetworkConnection.GetInstance();
			network.NetworkConnected += new EventHandler(networkConnection_NetworkConnected);
			network.NetworkDisconnected += new EventHandler(networkConnection_NetworkDisconnected);
		}

		/// <summary>
		/// Handler invoked when network disconnected
		/// Raise event PeerDisconnected to the controller
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void networkConnection_NetworkDisconnected(object sender, EventArgs e)
		{
			// Events go only to current subscribers; a state change seen before the controller
			// subscribes is not replayed.
			if (PeerDisconnected != null)
			{
				// notify the controller that the peers connection is lost
				PeerEventArgs args = new PeerEventArgs(_Peer);
				PeerDisconnected(this, args);
			}
		}

		/// <summary>
		/// Handler invoked when network connected
		/// Raise event PeerConnected to the controller
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void networkConnection_NetworkConnected(object sender, EventArgs e)
		{
			if (PeerConnected != null)
			{
				// notify the controller that the peers connection is restored
				PeerEventArgs args = new PeerEventArgs(_Peer);
				PeerConnected(this, args);
			}
		}
	
		#region PeerManager APIs

		public string GetConnectionInterface()
		{
			return "Google";
		}

		public void StartDiscover()
		{
			// No search is done: each call reports the single peer synchronously.
			if (PeerFound != null)
			{
				PeerEventArgs e = new PeerEventArgs(_Peer);
				PeerFound(this, e);
			}
		}

		public void StopDiscover()
		{
			// No-OP
		}

		public void AddPeer(Peer peer)
		{
			if (PeerAdded != null)
			{
				PeerEventArgs e = new PeerEventArgs(peer);
				// Every peer is accepted, and the event carries the peer passed in rather than
				// _Peer.
				e.AddResult = true;
				PeerAdded(this, e);
			}
		}

		#endregion
	}


	#region NetworkConnection class

	/// <summary>
	/// Network connection class that detects Internet connection 
	/// </summary>
	public class NetworkConnection
	{
		private const string _GoogleHttpServer	= "http://www.google.com";
		private const string _GoogleDnsHost		= "www.google.com";

		public event EventHandler NetworkConnected;
		public event EventHandler NetworkDisconnected;

		private bool _ConnectToGoogle;
		private static NetworkConnection _Instance = null;
		// Pinvoke function declared to check the Internet connectivity status.
		[DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
		static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

		public NetworkConnection() 
		{
			// Starting as disconnected means the first check raises NetworkConnected if the
			// network is up, and nothing if it is down.
			_ConnectToGoogle = false;

			BackgroundWorker bgWorker = new BackgroundWorker();
			bgWorker.WorkerSupportsCancellation = false;
			bgWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);	
			bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
			// Completion is raised on the creating thread when that thread has a synchronization
			// context, such as the UI thread.
			bgWorker.RunWorkerAsync();
		}

		// NetworkConnection Singleton, get this instance
		public static NetworkConnection GetInstance()
		{
			if (_Instance == null)
			{
				_Instance = new NetworkConnection();
			}

			return _Instance;
		}

		// Check Internet connection.
		public bool ConnectToGoogle
		{
			get { return _ConnectToGoogle; }
		}

		/// <summary>
		/// Worker thread to check network connection
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Check connectivity
			bool networkUp = IsConnectedToInternet();
			e.Result = networkUp;
		}
		
		/// <summary>
		/// Handler invoked when the network connection check is done
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs once. Address changes are watched only after this first result is applied, so
			// earlier changes show up only through this result.
			bool networkUp = (bool)e.Result;
			// Events fire only on a transition, never for a repeated state.
			if (networkUp != _ConnectToGoogle)
			{
				// network connection has changed
				_ConnectToGoogle = networkUp;
				if (_ConnectToGoogle)
				{
					if (NetworkConnected != null)
					{
						// Handlers receive null EventArgs and must not read them.
						NetworkConnected(this, null);
					}
				}
				else
				{
					if (NetworkDisconnected != null)
					{
						NetworkDisconnected(this, null);
					}
				}
			}

			// Subscribe to network address change event to detect network connection change
			System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += 
				new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(AddressChangedCallback);
		}
			
		/// Callback method when the address changed.
		private void AddressChangedCallback(object sender, EventArgs e)
		{
			// NetworkAddressChanged may be raised on a thread-pool thread, so the check runs there
			// and connection events reach handlers on that thread.
			bool networkUp = IsConnectedToInternet();
			// Address changes that leave connectivity as it was raise nothing.
			if (networkUp == _ConnectToGoogle)
			{
				return;
			}
			_ConnectToGoogle = networkUp;
			
			// network state changed
			if (_ConnectToGoogle)
			{
				// Connected
				if (NetworkConnected != null)
				{
					NetworkConnected(this, null);
				}
			}
			else
			{
				// Disconnected
				if (NetworkDisconnected != null)
				{
					NetworkDisconnected(this, null);
				}
			}
		}

		/// <summary>
		/// Try resolving the DNS hostname and return the result
		/// </summary>
		/// <param name="strDnsHost">DNS hostname to be tested</param>
		/// <returns>true if DnsGetHostEntry could resolve the DNS hostname; false otherwise</returns>
		private static bool DnsGetHost(string strDnsHost)
		{
			bool bResult = false;
			
			// Check the Dns.GetHostEntry result
			try
			{
				// The returned entry is discarded; only whether resolution throws decides the
				// result.
				System.Net.Dns.GetHostEntry(strDnsHost);
				bResult = true;
				Log.WriteLog("NetworkConnection", Level.Verbose, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Dns.GetHostEntry on " + strDnsHost +" succeed");
			}
			catch (Exception exception)
			{
				bResult = false;
				Log.WriteLog("NetworkConnection", Level.Verbose, System.Reflection.MethodBase.GetCurrentMethod().Name + ", Dns.GetHostEntry on " + strDnsHost +" Failed: " + exception.Message +
				"\r\nStackTrace: " + exception.StackTrace +
				"\r\nInnerException: " + (exception.InnerException != null ? exception.InnerException.Message : "") +
				"\r\nInnerStackTrace: " + (exception.InnerException != null ? exception.InnerException.StackTrace : ""));
			}

			return bResult;
		}
		
		/// <summary>
		/// Try connecting to a HTTP server and return the result
		/// </summary>
		/// <param name="strHttpServer">HTTP server to be tested</param>
		/// <returns>true if HTTP connect attempt succeeded; false otherwise</returns>
		private static bool WebRequestHost(string strHttpServer)
		{
			bool bResult = false;

			// Check to see if HTTP 'Request -> Response' succeeds
			Uri uri = new Uri(strHttpServer);
			
			// Get the URI from the Url string
			System.Net.WebRequest webReq = System.Net.WebRequest.Create(uri);
			// 45000 ms, so GetResponse can block the calling thread for up to 45 seconds.
			webReq.Timeout = 45000; // 45 second timeout
			
			System.Net.WebResponse webResp;
			// Success needs the final response URI, after any redirect, to be on port 80; a
			// redirect to port 443 gives false, and an error status throws and also gives false.
			try
			{
				// Get HTTP response from the host.
				webResp = webReq.GetResponse();

				// Make sure we have a valid HttpWebResponse Port number. 80 is HTTP
				if (80 == webResp.ResponseUri.Port)
				{
					// Connected
					bResult = true;
				}
				Log.WriteLog("NetworkConnection", Level.Verbose, System.Reflection.MethodBase.GetCurrentMethod().Name + ", WebReq.GetResponse on " + strHttpServer + " response Resp.ResponseUri.Port: " + webResp.ResponseUri.Port);

				// Close Http Response
				webResp.Close();
				webReq = null;
			}
			catch (Exception exception)
			{
				// Set the WebResponse port test to false
				Log.WriteLog("NetworkConnection", Level.Verbose, System.Reflection.MethodBase.GetCurrentMethod().Name + ", WebReq.GetResponse Failed: " + exception.Message +
				"\r\nStackTrace: " + exception.StackTrace +
				"\r\nInnerException: " + (exception.InnerException != null ? exception.InnerException.Message : "") +
				"\r\nInnerStackTrace: " + (exception.InnerException != null ? exception.InnerException.StackTrace : ""));
				webReq = null;
				bResult = false;
			}
			
			return bResult; 
		}
		
		// Check Internet connection.
		public static bool IsConnectedToInternet()
		{
			int Desc;
			// Only the return value is used; the connection flags written to Desc are ignored.
			bool connected = InternetGetConnectedState(out Desc, 0);
			Log.WriteLog("NetworkConnection", Level.Verbose, System.Reflection.MethodBase.GetCurrentMethod().Name + ", InternetGetConnectedState: " + connected);
			return connected;
		}	
	}

	#endregion
}
