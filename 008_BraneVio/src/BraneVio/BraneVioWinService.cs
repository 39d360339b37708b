using System.ServiceProcess;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Data.SqlClient;
using System.IO;

namespace BraneVio
{
	public partial class BraneVioWinService : System.ServiceProcess.ServiceBase
	{
		protected System.Runtime.Remoting.Channels.Ipc.IpcChannel m_IpcChan;
		private System.ComponentModel.Container components = null;
		public BraneVioWinService()
		{
			// This call is required by the designer.
			InitializeComponent();
		}

		// Dispose all clean resources.
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose, never on the finalizer
			// path.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		protected void Log(string textToAdd)
		{
			FileStream fs = null;
			StreamWriter sw = null;
			string logFile = null;
			
		}

		/// When stopping this service unregister the remoting channel
		protected override void OnStop()
		{
			// The field stays null until a channel is assigned; unregistering closes the endpoint
			// so no further calls arrive.
			if( m_IpcChan != null )
				ChannelServices.UnregisterChannel( m_IpcChan );
		}

		/// <summary>
		/// Publishes the SharedFolderFirewall object on the IPC port that EvreLinInterfaceWrapper
		/// calls; each call gets a fresh object.
		/// </summary>
		protected override void OnStart( string[] args )
		{
			m_IpcChan = new IpcChannel( EvreLinInterface.EvreLinInterfaceWrapper.PortName );
			ChannelServices.RegisterChannel( m_IpcChan, false );
			RemotingConfiguration.RegisterWellKnownServiceType( typeof( SharedFolderFirewall ), EvreLinInterface.EvreLinInterfaceWrapper.ObjectUri, WellKnownObjectMode.SingleCall );
		}

		protected void UninitService()
		{
			OnStop();
			m_IpcChan = null;
		}

		/// <summary>
		/// Call the uninitializer.
		/// </summary>
		protected override void OnShutdown()
		{
			UninitService();
		}
	}
}
