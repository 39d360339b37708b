using Microsoft.Win32;
using System.Security.Principal;
using System.ServiceProcess;

/// <summary>
/// Each remote call builds a fresh instance, so no instance state carries across calls.
/// </summary>
public class ActiveSync
{
	public ActiveSync()
	{
	}
}
