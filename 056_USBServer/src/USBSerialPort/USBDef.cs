/*
 * Shared Windows message codes, device-change event codes, two per-user temporary folder paths and
 * the running OS version, all static and set when the class is first used.
 */
using System;

namespace USBSerialPort
{
	public class USBDef
	{
        // constants information can be found in:
        // http://msdn.microsoft.com/en-us/library/aa363480(VS.85).aspx
        public const int WM_USER = 0x0400;
        public const int WM_ANDROID = 0x0700;
        public const int WM_RECV = 0x0701;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
         
		/// <summary>
		/// ExpandEnvironmentVariables leaves an undefined variable as literal text, so each path is
		/// only usable where its variable exists.
		/// </summary>
		public static string	RECV_XP_PATH = System.Environment.ExpandEnvironmentVariables("%APPDATA%")+@"\Alririo\EvreLin\USBTemp" ;
		public static string	RECV_NT_PATH = System.Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%")+@"\Alririo\EvreLin\USBTemp" ;
           
		public static OperatingSystem   osver = System.Environment.OSVersion;
	}
}
