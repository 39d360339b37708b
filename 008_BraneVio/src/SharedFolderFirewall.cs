/*
 * Gives remote callers the ActiveSync registry setup and service stop and start; each method makes
 * a new ActiveSync and passes its call and any result straight through.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Permissions;
using Microsoft.Win32;
using EvreLinInterface;

/// <summary>
/// MarshalByRefObject makes remote calls run here, in the hosting process, through a proxy.
/// </summary>
public class SharedFolderFirewall : MarshalByRefObject, EvreLinInterface.EvreLinSharedFolderFirewallInterface
{
	public SharedFolderFirewall()
	{
		
	}

	public virtual int SetActiveSyncRegistry()
	{
		int nReturn;
		ActiveSync OEvreLin = null;

		OEvreLin = new ActiveSync();

		nReturn = OEvreLin.SetDefaultRegistry();

		return nReturn;
	}

	public virtual void StopActiveSyncService()
	{
		ActiveSync OEvreLin = null;

		OEvreLin = new ActiveSync();

		OEvreLin.StopActiveSyncService();
	}

	public virtual void StartActiveSyncService()
	{
		ActiveSync OEvreLin = null;

		OEvreLin = new ActiveSync();

		OEvreLin.StartActiveSyncService();
	}
}
