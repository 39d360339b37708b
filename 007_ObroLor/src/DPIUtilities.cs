using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Utilities
{
    /// <summary>
    /// A class containing static utilities for dealing with DPI-scaling
    /// </summary>
    public class DPIUtilities
    {
        /// <summary>
        /// Values match the GDI GetDeviceCaps indexes and are passed straight through as ints, so
        /// they must not be renumbered.
        /// </summary>
        public enum DeviceCap
        {
            /// <summary>
            ///  Device driver version
            /// </summary>
            DRIVERVERSION = 0,
            /// <summary>
            /// Device classification
            /// </summary>
            TECHNOLOGY = 2,
            /// <summary>
            /// Horizontal size in millimeters
            /// </summary>
            HORZSIZE = 4,
            /// <summary>
            /// Vertical size in millimeters
            /// </summary>
            VERTSIZE = 6,
            /// <summary>
            /// Horizontal width in pixels
            /// </summary>
            HORZRES = 8,
            /// <summary>
            /// Vertical height in pixels
            /// </summary>
            VERTRES = 10,
            /// <summary>
            /// Number of bits per pixel
            /// </summary>
            BITSPIXEL = 12,
            /// <summary>
            /// Number of planes
            /// </summary>
            PLANES = 14,
            /// <summary>
            /// Number of brushes the device has
            /// </summary>
            NUMBRUSHES = 16,
            /// <summary>
            /// Number of pens the device has
            /// </summary>
            NUMPENS = 18,
            /// <summary>
            /// Number of markers the device has
            /// </summary>
            NUMMARKERS = 20,
            /// <summary>
            /// Number of fonts the device has
            /// </summary>
            NUMFONTS = 22,
            /// <summary>
            /// Number of colors the device supports
            /// </summary>
            NUMCOLORS = 24,
            /// <summary>
            /// Size required for device descriptor
            /// </summary>
            PDEVICESIZE = 26,
            /// <summary>
            /// Curve capabilities
            /// </summary>
            CURVECAPS = 28,
            /// <summary>
            /// Line capabilities
            /// </summary>
            LINECAPS = 30,
            /// <summary>
            /// Polygonal capabilities
            /// </summary>
            POLYGONALCAPS = 32,
            /// <summary>
            /// Text capabilities
            /// </summary>
            TEXTCAPS = 34,
            /// <summary>
            /// Clipping capabilities
            /// </summary>
            CLIPCAPS = 36,
            /// <summary>
            /// Bitblt capabilities
            /// </summary>
            RASTERCAPS = 38,
            /// <summary>
            /// Length of the X leg
            /// </summary>
            ASPECTX = 40,
            /// <summary>
            /// Length of the Y leg
            /// </summary>
            ASPECTY = 42,
            /// <summary>
            /// Length of the hypotenuse
            /// </summary>
            ASPECTXY = 44,
            /// <summary>
            /// Shading and Blending caps
            /// </summary>
            SHADEBLENDCAPS = 45,
            /// <summary>
            /// Logical pixels inch in X
            /// </summary>
            LOGPIXELSX = 88,
            /// <summary>
            /// Logical pixels inch in Y
            /// </summary>
            LOGPIXELSY = 90,
            /// <summary>
            /// Number of entries in physical palette
            /// </summary>
            SIZEPALETTE = 104,
            /// <summary>
            /// Number of reserved entries in palette
            /// </summary>
            NUMRESERVED = 106,
            /// <summary>
            /// Actual color resolution
            /// </summary>
            COLORRES = 108,
            // Printing related DeviceCaps. These replace the appropriate Escapes
            /// <summary>
            /// Physical Width in device units
            /// </summary>
            PHYSICALWIDTH = 110,
            /// <summary>
            /// Physical Height in device units
            /// </summary>
            PHYSICALHEIGHT = 111,
            /// <summary>
            /// Physical Printable Area x margin
            /// </summary>
            PHYSICALOFFSETX = 112,
            /// <summary>
            /// Physical Printable Area y margin
            /// </summary>
            PHYSICALOFFSETY = 113,
            /// <summary>
            /// Scaling factor x
            /// </summary>
            SCALINGFACTORX = 114,
            /// <summary>
            /// Scaling factor y
            /// </summary>
            SCALINGFACTORY = 115,
            /// <summary>
            /// Current vertical refresh rate of the display device (for displays only) in Hz
            /// </summary>
            VREFRESH = 116,
            /// <summary>
            /// Vertical height of entire desktop in pixels
            /// </summary>
            DESKTOPVERTRES = 117,
            /// <summary>
            /// Horizontal width of entire desktop in pixels
            /// </summary>
            DESKTOPHORZRES = 118,
            /// <summary>
            /// Preferred blt alignment
            /// </summary>
            BLTALIGNMENT = 119
        }

        /// <summary>
        /// This must be called before the first scaling call, because the DPI is read once and
        /// cached.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool SetProcessDPIAware();

        [DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr Hwnd);
        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        static Boolean _Initialized = false;
        static int _dpiX;
        static int _dpiY;
        static int cxScreen;
        static int cyScreen;

        /// <summary>
        /// Caches the primary display's logical DPI and the primary screen size on first use. The
        /// values are never refreshed, so a later change to the scaling setting goes unseen until
        /// restart. The cached DPI reflects scaling only if SetProcessDPIAware was called before
        /// this first runs. Otherwise a virtualized process reports 96.
        /// </summary>
        static void _Initialize()
        {
            // The zero handle gives the device context for the whole screen. It is not released
            // here.
            IntPtr screen = DPIUtilities.GetDC(IntPtr.Zero);
            DPIUtilities._dpiX = DPIUtilities.GetDeviceCaps(screen, Convert.ToInt32(DeviceCap.LOGPIXELSX));
            DPIUtilities._dpiY = DPIUtilities.GetDeviceCaps(screen, Convert.ToInt32(DeviceCap.LOGPIXELSY));
            // The screen size is taken from the primary screen only. It is cached alongside the
            // DPI but is not used by any member shown.
            Rectangle r = Screen.PrimaryScreen.Bounds;
            DPIUtilities.cxScreen = r.Width;
            DPIUtilities.cyScreen = Screen.PrimaryScreen.Bounds.Height;
            // The flag is set last, so a failure above leaves it false and the next call retries.
            // It is not synchronized, so two threads could both run this. Each writes the same
            // values.
            _Initialized = true;
        }

        /// <summary>
        /// The current screen dpi
        /// </summary>
        public static int DPIX
        {
            get
            {
                // Every public accessor triggers initialization, so callers need no setup call.
                if (!_Initialized) { _Initialize(); }
                return _dpiX;
            }
        }
        /// <summary>
        /// Scale an input x value
        /// </summary>
        /// <param name="x">The input x value</param>
        /// <returns></returns>
        public static int ScaleX(int x)
        {
            if (!_Initialized) { _Initialize(); }
            // The DPI is divided by 96, so at 96 DPI values pass through unchanged. Example: 100
            // at 144 DPI becomes 150.
            return DPIUtilities.MulDiv(x, DPIUtilities._dpiX, 96 );
        }
        /// <summary>
        /// Scale an input y value
        /// </summary>
        /// <param name="y">The input y value</param>
        /// <returns></returns>
        public static int ScaleY(int y)
        {
            if (!_Initialized) { _Initialize(); }
            // This uses the vertical DPI. On ordinary displays it equals the horizontal one, but
            // it is read separately.
            return DPIUtilities.MulDiv(y, DPIUtilities._dpiY, 96 );
        }

        /// <summary>
        /// Scale a float value by the current x dpi
        /// </summary>
        /// <param name="x">The float value</param>
        /// <returns>float value scaled with dpi</returns>
        public static float ScaleFloat(float x)
        {
            if (!_Initialized) { _Initialize(); }
            // No truncation here, so fractional results such as font sizes keep their precision.
            // Only the horizontal DPI is used.
            return DPIUtilities.MulDivFloat(x, DPIUtilities._dpiX, 96 );
        }

        /// <summary>
        /// Scale a coordinate or length from one dpi to another dpi
        /// </summary>
        /// <param name="original">The original length or coordinate</param>
        /// <param name="CurrentDpi">The destination dpi</param>
        /// <param name="BaseDpi">The original dpi</param>
        /// <returns>The scaled length or coordinate</returns>
        public static int MulDiv(int original, int CurrentDpi, int BaseDpi)
        {
            // The result is truncated toward zero, not rounded. Example: 15 at 120 DPI is 15 *
            // 1.25 = 18.75, which becomes 18. A negative value, such as a location left of its
            // parent, moves toward zero. BaseDpi must not be zero. With a float divisor of zero
            // the ratio becomes infinite or NaN rather than throwing.
            float ratio = ((float)CurrentDpi / (float)BaseDpi);
            return (int)((float)original * ratio);
        }

        /// <summary>
        /// Scale a coordinate or length from one dpi to another dpi
        /// </summary>
        /// <param name="original">The original length or coordinate</param>
        /// <param name="CurrentDpi">The destination dpi</param>
        /// <param name="BaseDpi">The original dpi</param>
        /// <returns>The scaled length or coordinate (float)</returns>
        public static float MulDivFloat(float original, int CurrentDpi, int BaseDpi)
        {
            float ratio = ((float)CurrentDpi / (float)BaseDpi);
            return ((float)original * ratio);
        }

        /// <summary>
        /// Scale a control by the current x and y dpi
        /// </summary>
        /// <param name="control">The control to be scaled</param>
        public static void ScaleControl(Control control)
        {
            if (!_Initialized) { _Initialize(); }
            // Size is set before Location, and each reads the control's current values. Calling
            // this twice on the same tree scales it twice, so each tree must be scaled exactly
            // once.
            control.Size = new System.Drawing.Size(DPIUtilities.ScaleX( control.Width ), DPIUtilities.ScaleY( control.Height ));
            control.Location = new Point(DPIUtilities.ScaleX(control.Location.X), DPIUtilities.ScaleY(control.Location.Y));
            // Children are scaled in their parent's client coordinates, so each level's positions
            // are scaled independently. Anchoring or docking on a child may move it again when the
            // parent's size changes.
            foreach (Control c in control.Controls) DPIUtilities.ScaleControl(c);
        }

        /// <summary>
        /// Switch between different resources based on the DPI of the current display.
        /// 
        /// If the dpi is greater than 120 add "DPI144_" to the front of the resource name, ie resource.jpg will become "DPI144_resource.jpg".
        /// Further if the dpi is greater than 96 then add "DPI120_" to the front of the resource name.
        /// If the DPI is 96 or less then do nothing.
        /// </summary>
        /// <param name="name">The original resource name</param>
        /// <returns>The original name with the DPI</returns>
        public static string SwitchDPI(string name)
        {
            String newName = null;
            if (!_Initialized) { _Initialize(); }
            // Both the above-144 and above-120 branches give the "DPI144_" prefix, so any DPI over
            // 120 picks that variant. Example: 168 DPI turns "logo.png" into "DPI144_logo.png".
            if (DPIUtilities._dpiX > 144)
            {
                newName = String.Format("DPI144_{0}", name);
            }
            else if (DPIUtilities._dpiX > 120)
            {
                newName = String.Format("DPI144_{0}", name);
            }
            else if (DPIUtilities._dpiX > 96)
            {
                newName = String.Format("DPI120_{0}", name);
            }
            else
            {
                // At 96 DPI or below, and for any unexpectedly low value, the name is returned
                // unchanged, so the base resource must always exist.
                newName = name;
            }
            return newName;
        }
    }
}
