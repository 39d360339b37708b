using System.Runtime.InteropServices;

namespace ActiveSync
{
    /// <summary>
    /// ActiveSync's ceutil.dll.
    /// </summary>
    public static class CEUtilWrapper
    {
        /// <summary>
        /// The id of the device that ActiveSync has connected; 0 when none is.
        /// </summary>
        [DllImport("ceutil.dll")]
        public static extern uint CeGetDeviceId();
    }
}
