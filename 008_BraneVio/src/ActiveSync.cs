using Microsoft.Win32;
using System.Security.Principal;
using System.ServiceProcess;

/// <summary>
/// Each remote call builds a fresh instance, so no instance state carries across calls.
/// </summary>
public class ActiveSync
{
	/// <summary>
	/// The connectivity service of Windows Mobile Device Center, which reads the registry below
	/// when it starts.
	/// </summary>
	private const string ServiceName = "WcesComm";

	private static readonly System.TimeSpan ServiceTimeout = System.TimeSpan.FromSeconds(30);

	public ActiveSync()
	{
	}

	/// <summary>
	/// Lets ActiveSync take connections over Wi-Fi: the connection types, dual homing and the
	/// serial port of the user's settings, and the Wi-Fi extended serial port of the machine.
	/// 0 when set, -1 when the registry could not be written.
	/// </summary>
	public int SetDefaultRegistry()
	{
		try
		{
			SetValues(Registry.CurrentUser, "Software\\Microsoft\\Windows CE Services", "ConnectTypesAllowed", 0xa, "Dual-Home", 1, "SerialPort", "Wi-Fi");
			SetValues(Registry.LocalMachine, "Software\\Microsoft\\Windows CE Services\\ExtendedSerial\\{81EFB324-825A-48c5-A6AB-BD600D947799}", "", "Wi-Fi", "Disabled", 0);
		}
		catch (System.Exception)
		{
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Writes name and value pairs into the key, made where missing: an int as a DWORD, a string
	/// as a string.
	/// </summary>
	private static void SetValues(RegistryKey root, string path, params object[] namesAndValues)
	{
		using (RegistryKey key = root.CreateSubKey(path))
		{
			for (int i = 0; i < namesAndValues.Length; i += 2)
			{
				key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
			}
		}
	}

	public void StopActiveSyncService()
	{
		ServiceController service = new ServiceController(ServiceName);
		if (service.Status != ServiceControllerStatus.Stopped)
		{
			service.Stop();
			service.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
		}
	}

	public void StartActiveSyncService()
	{
		ServiceController service = new ServiceController(ServiceName);
		if (service.Status != ServiceControllerStatus.Running)
		{
			service.Start();
			service.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
		}
	}
}
