using System;
using System.Drawing;
using System.Windows.Forms;
using Utilities;

namespace EvreLin
{
    /// <summary>
    /// Shown on the UI thread while the main window is built. It fades in on a timer that the
    /// message pump drives (Application.DoEvents in Program and in the first window's Load), and
    /// the first window that opens closes it.
    /// </summary>
    public class SplashScreen : Form
    {
        private static SplashScreen _SplashForm;
        private Timer _FadeTimer;

        /// <summary>
        /// The splash while it is shown, null before and after.
        /// </summary>
        public static Form SplashForm
        {
            get { return _SplashForm; }
        }

        public static void ShowSplashScreen()
        {
            if (_SplashForm != null)
            {
                return;
            }
            _SplashForm = new SplashScreen();
            _SplashForm.Show();
        }

        public static void CloseForm()
        {
            if (_SplashForm == null)
            {
                return;
            }
            _SplashForm._FadeTimer.Stop();
            _SplashForm.Close();
            _SplashForm = null;
        }

        private SplashScreen()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            BackColor = Color.White;
            ClientSize = new Size(360, 160);
            Opacity = 0;

            PictureBox logo = new PictureBox();
            logo.Image = Images.MainWindow_Logo;
            logo.SizeMode = PictureBoxSizeMode.CenterImage;
            logo.Bounds = new Rectangle(20, 20, 320, 70);
            Controls.Add(logo);

            Label name = new Label();
            name.Text = StringTable.EvreLin_MainWindow_ApplicationName;
            name.Font = new Font("Segoe UI", 16, FontStyle.Bold);
            name.ForeColor = Color.FromArgb(0x00, 0x68, 0xaa);
            name.TextAlign = ContentAlignment.MiddleCenter;
            name.Bounds = new Rectangle(20, 96, 320, 44);
            Controls.Add(name);

            DPIUtilities.ScaleControl(this);

            // Ten steps of 50 ms; the last one sets exactly 1.0, which the first window waits for.
            _FadeTimer = new Timer();
            _FadeTimer.Interval = 50;
            _FadeTimer.Tick += new EventHandler(_FadeTimer_Tick);
            _FadeTimer.Start();
        }

        private void _FadeTimer_Tick(object sender, EventArgs e)
        {
            double opacity = Opacity + 0.1;
            if (opacity >= 0.95)
            {
                opacity = 1.0;
                _FadeTimer.Stop();
            }
            Opacity = opacity;
        }
    }
}
