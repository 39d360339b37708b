/*
 * Shows a fixed-size error dialog whose message, link text, link target and logo the caller sets
 * before showing it; from the designer code, Continue closes it with OK (also the Enter key) and
 * Skip with Cancel (also Escape). Clicking the link opens the stored URL through the shell.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace Google
{
    public partial class ErrorAccountLoginDialog : Form
    {
        private string _url = string.Empty;
        public ErrorAccountLoginDialog()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent, because the controls must exist before they can be
            // scaled.
            Utilities.DPIUtilities.ScaleControl(this);
        }

        public string ErrorMessage
        {
            set
            {
                this._Label.Text = value;
            }

        }

        public string LinkedMessage
        {
            set
            {
                this._LinkLabel.Text = value;
            }
        }

        public string LinkedURL
        {
            get
            {
                return this._url;
            }
            set
            {
                this._url = value;
            }
        }

        public void SetImageBox(bool bIsPicasa)
        {
            if (bIsPicasa)
            {
                this._PictureBox.Image = Images_96DPI.Picasa_Logo;
            }
            else
            {
                this._PictureBox.Image = Images_96DPI.Youtube_Logo;
            }
        }

        private void _LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The URL starts empty, so unless LinkedURL was set, a click does nothing.
            if (!string.IsNullOrEmpty(this._url))
            {
                this._LinkLabel.LinkVisited = true;

                Process proc = new Process();

                //Causes to Open HTML in Default Browser
                proc.StartInfo.UseShellExecute = true;
                // The URL is given as the file name, so the shell picks the program that opens it.
                proc.StartInfo.FileName = this._url;
                proc.Start();
            }
        }
    }
}
