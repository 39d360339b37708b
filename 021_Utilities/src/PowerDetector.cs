using System;
using Microsoft.Win32;

namespace Utilities
{
    /// <summary>
    /// Tells the plug-ins when the computer is about to suspend, so that a running sync can stop.
    /// </summary>
    public class PowerDetector
    {
        private static PowerDetector _Instance;
        private static readonly object _Lock = new object();

        public event EventHandler PowerSuspend;

        private PowerDetector()
        {
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }

        public static PowerDetector GetInstance()
        {
            lock (_Lock)
            {
                if (_Instance == null)
                {
                    _Instance = new PowerDetector();
                }
                return _Instance;
            }
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend && PowerSuspend != null)
            {
                PowerSuspend(this, EventArgs.Empty);
            }
        }
    }
}
