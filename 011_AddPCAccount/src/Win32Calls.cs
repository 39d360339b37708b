using System;
using System.Runtime.InteropServices;

namespace AddPCAccount
{
    /// <summary>
    /// coredll's named mutex functions; AddPCAccount and 033's RegistryHandle lock the account keys with them.
    /// </summary>
    public class Win32Calls
    {
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr CreateMutex(
                                            IntPtr lpMutexAttributes,
                                            bool bInitialOwner,
                                            string lpName);
        [DllImport("coredll.dll")]
        public static extern bool ReleaseMutex(IntPtr hMutex);
        
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr Handle, int Wait);
        
        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr hMutex);
        
        public const int ERROR_ALREADY_EXISTS = 183;
    }
}
