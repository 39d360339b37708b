using System;
using System.Windows.Forms;

namespace USBServer
{
	public class USBDef
	{
		public const int WM_USER = 0x400;

		// ---a/A own defined
		public const int WM_ANDROID = WM_USER + 768;
		/// <summary>
		/// 0x400 + 769 = 0x701; starting from WM_USER keeps custom messages clear of system message
		/// numbers.
		/// </summary>
		public const int WM_RECV = WM_USER + 769;

		// ---b/Device
		public const int DBT_DEVICEARRIVAL = 0x00008000;
		public const int DBT_DEVICEREMOVECOMPLETE = 0x00008004;

		public static String RECV_XP_PATH = System.Environment.ExpandEnvironmentVariables("%APPDATA%") + "\\Alririo\\EvreLin\\USBTemp";
		/// <summary>
		/// An undefined variable is left unexpanded, so the literal text stays in the path.
		/// </summary>
		public static String RECV_NT_PATH = System.Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\USBTemp";
		public static System.OperatingSystem osver = System.Environment.OSVersion;
	}
}
