using System;
using System.Runtime.InteropServices;

namespace EvreLin
{
    /// <summary>
    /// Finds the sync manager's window and posts commands to it (coredll's window functions).
    /// </summary>
    public class WindowsMessageProcess
    {
        [DllImport("coredll.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(IntPtr lpClassName, string lpWindowName);

        [DllImport("coredll.dll", EntryPoint = "PostMessageW")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
    }

    /// <summary>
    /// The phone's PIM item database that PoomManagerDll keeps for each partnership.
    /// </summary>
    public class PoomManagerDB
    {
        [DllImport("PoomManagerDll.dll", CharSet = CharSet.Auto)]
        public static extern int DeletePoomDB(string strPartnerID);
    }
}
