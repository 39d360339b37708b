/*
 * Reads Windows Mobile SystemState on every call, with nothing cached: battery level is passed
 * through, charging becomes a bool and the connection type becomes an integer code.
 */
namespace EvreLin
{
    internal class DeviceStatusHandle
    {
        public static Microsoft.WindowsMobile.Status.BatteryLevel DetectBatteryStatus()
        {
            return Microsoft.WindowsMobile.Status.SystemState.PowerBatteryStrength;
        }

        public static bool DetectBatteryCharging()
        {
            bool PowerSource = false;
            Microsoft.WindowsMobile.Status.BatteryState mBatteryState = Microsoft.WindowsMobile.Status.SystemState.PowerBatteryState;
            // Exact equality, so any state other than Charging returns false.
            if (mBatteryState == Microsoft.WindowsMobile.Status.BatteryState.Charging)
            {
                PowerSource = true;
            }
            return PowerSource;
        }

        /// <summary>
        /// Checks run in priority order: desktop gives 1, else connected WiFi gives 0, else
        /// cellular gives 2, otherwise 3; a cradled device with WiFi up returns 1.
        /// </summary>
        public static int DetectConnectionStatus()
        {
            if (Microsoft.WindowsMobile.Status.SystemState.ConnectionsDesktopCount > 0)
            {
                return 1;
            }
            else if (Microsoft.WindowsMobile.Status.SystemState.WiFiStateConnected)
            {
                return 0;
            }
            else if (Microsoft.WindowsMobile.Status.SystemState.ConnectionsCellularCount > 0)
            {
                return 2;
            }
            else
            {
                return 3;
            }
        }
    }
}
