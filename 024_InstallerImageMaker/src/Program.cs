/*
 * Scales OriginalLeft.png to a height of 345 pixels at 96 DPI, adjusted for the screen's
 * horizontal DPI and keeping the aspect ratio, then saves it as a 24-bit Left.bmp tagged with that
 * DPI.
 */
using System.Windows.Forms;
using System.Drawing;
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace InstallerImageMaker
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The screen DPI is read from a temporary control's graphics surface.
            Control c = new Control();
            Graphics graph = c.CreateGraphics();
            float dpi = graph.DpiX;
            graph.Dispose();

            Image sourceImage = Image.FromFile("OriginalLeft.png");
            int origWidth = sourceImage.Width;
            int origHeight = sourceImage.Height;
            float multiplier = ((float)dpi / (float)96);
            float origDesiredWidth = (float)345;
            // At 144 DPI with a 500x1000 source, the multiplier is 1.5, the height is
            // floor(517.5)=517 and the width is floor(517.5*0.5)=258.
            int desiredWidth = (int)(Math.Floor(origDesiredWidth * multiplier * ((((float)origWidth) / ((float)origHeight)))));
            int desiredHeight = (int)(Math.Floor((double)(origDesiredWidth * multiplier)));

            using (Bitmap destImage = new Bitmap(desiredWidth, desiredHeight, PixelFormat.Format24bppRgb))
            {
                destImage.SetResolution(dpi, dpi);
                using(Graphics gr = Graphics.FromImage(destImage))
                {
                    gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    // The source skips its outer pixel, and the target overhangs the bitmap by one
                    // pixel on each side, so resampled edge pixels fall outside the saved image.
                    gr.DrawImage(sourceImage, new Rectangle(-1, -1, desiredWidth + 2, desiredHeight + 2), new Rectangle(1, 1, origWidth - 2, origHeight - 2), GraphicsUnit.Pixel);
                }
                destImage.Save("Left.bmp", ImageFormat.Bmp);
            }
        }
    }
}
