using System.ServiceProcess;

namespace BraneVio
{
	static class Program
	{
		/// <summary>
		/// Runs the service under the service control manager (mono-service here).
		/// </summary>
		static void Main()
		{
			ServiceBase.Run( new BraneVioWinService() );
		}
	}
}
