/*
 * Managed mirror of a native memory-status record for P/Invoke. The sequential layout keeps field
 * order, and the constructor stores the marshaled size in Length.
 */
using System.Runtime.InteropServices;
using SocketForIPC;

namespace googlepimsync
{
    [StructLayout(LayoutKind.Sequential)]
    public class MemoryStatus
    {
        public int Length;
        public int MemoryLoad;
        /// <summary>
        /// U4 marshals these fields as unsigned 32-bit values. A count above Int32.MaxValue reads
        /// back as negative in these int fields.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public int TotalPhysical;
        [MarshalAs(UnmanagedType.U4)]
        public int AvailPhysical;
        [MarshalAs(UnmanagedType.U4)]
        public int TotalPageFile;
        [MarshalAs(UnmanagedType.U4)]
        public int AvailPageFile;
        [MarshalAs(UnmanagedType.U4)]
        public int TotalVirtual;
        [MarshalAs(UnmanagedType.U4)]
        public int AvailVirtual;

        public MemoryStatus()
        {
            // Eight four-byte fields make this 32.
            Length = Marshal.SizeOf(this);
        }
    }

}
