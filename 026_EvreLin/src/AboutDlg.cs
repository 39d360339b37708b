/*
 * Shows an About form with a logo and fixed text labels, and places the logo for the current
 * screen resolution each time the form resizes. Resize also records a screen type code in the
 * shared MainWindow.nMonitorType, which other forms read when drawing. Activation hides the SIP
 * button and disables the input panel. Losing activation restores the button and closes the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using EvreLin.Properties;
using log4Alririo;

namespace EvreLin
{
    public class AboutDlg : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        InputPanel mInputPanel;

        /// <summary>
        /// The designer setup leaves the version label blank, so its text is filled in here after
        /// InitializeComponent has created it.
        /// </summary>
        public AboutDlg()
        {
            this.InitializeComponent();

            mVersionLabel.Text = "1.01.3012";
        }
        private void AboutDlg_Resize(object sender, System.EventArgs e)
        {
            int nScreenWidth;
            int nScreenHeight;
            nScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            nScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            // Both HVGA orientations are laid out by HVGA_Screen_Layout and return early, so for
            // them nMonitorType keeps its previous value and the portrait lock below is not
            // applied.
            if ((nScreenHeight == 320 && nScreenWidth == 480) || (nScreenHeight == 480 && nScreenWidth == 320))
            {
                this.HVGA_Screen_Layout(nScreenWidth, nScreenHeight);
                return;
            }

            // Each remaining size picks a type code and a logo. A 480x800 screen gets code 0, the
            // WVGA logo and position (169, 150). An 800x480 screen only sets code 0 and leaves the
            // logo as it was.
            if (nScreenHeight == 240 && nScreenWidth == 400)
            {
                MainWindow.nMonitorType = 3;
                mLogoPictureBox.Image = global::EvreLin.Properties.Resources.AlririoLogo_WQVGA;
                mLogoPictureBox.Location = new System.Drawing.Point(160, 77);
            }
            else if (nScreenHeight == 800 && nScreenWidth == 480)
            {
                MainWindow.nMonitorType = 0;
                mLogoPictureBox.Image = global::EvreLin.Properties.Resources.AlririoLogo_WVGA;
                mLogoPictureBox.Location = new System.Drawing.Point(169, 150);
            }
            else if (nScreenHeight == 480 && nScreenWidth == 800 )
            {
                MainWindow.nMonitorType = 0;
            }
            else//default is WQVGA
            {
                MainWindow.nMonitorType = 2;
                mLogoPictureBox.Image = global::EvreLin.Properties.Resources.AlririoLogo_WQVGA;
                mLogoPictureBox.Location = new System.Drawing.Point(84, 78);
            }

            // 0x320 is 800, so only a screen 800 pixels wide triggers the portrait lock.
            if (0x320 == nScreenWidth)
            {
                ScreenRotation.FixedToPortraitModeThread();
            }
        }
        /// <summary>
        /// Losing activation closes the dialog, so switching to another window dismisses it.
        /// </summary>
        private void AboutDlg_Deactivate(object sender, System.EventArgs e)
        {
            SIPOp.SetSipButton(true);
            this.Close();
        }
        private void AboutDlg_Activated(object sender, System.EventArgs e)
        {
            SIPOp.SetSipButton(false);
            // Any exception from disabling the input panel is swallowed, so activation still
            // reaches the portrait check.
            try
            {
                mInputPanel.Enabled = false;
            }
            catch 
            {};
            int nMWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            int nMHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            if(0x320 == nMWidth)
            {
                ScreenRotation.FixedToPortraitModeThread();
            }
        }

        private void HVGA_Screen_Layout(int screenWidth, int screenHeight)
        {
            int x = 0;
            int y = 0;

            if ((screenHeight == 320) && (screenWidth == 480))
            {
                mLogoPictureBox.Image = global::EvreLin.Properties.Resources.AlririoLogo_WQVGA;
                x = 199;
                y = 109;
            }
            else if ((screenHeight == 480) && (screenWidth == 320))
            {
                mLogoPictureBox.Image = global::EvreLin.Properties.Resources.AlririoLogo_WQVGA;
                x = 120;
                y = 110;
            }
            this.mLogoPictureBox.Location = new System.Drawing.Point(x, y);
        }

        #region Windows Form Designer generated code
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.mApNameLabel = new System.Windows.Forms.Label();
            this.mVersionLabel = new System.Windows.Forms.Label();
            this.mCopyrightLabel = new System.Windows.Forms.Label();
            this.mIncLabel = new System.Windows.Forms.Label();
            this.mInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.SuspendLayout();
            // 
            // mLogoPictureBox
            // 
            this.mLogoPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mLogoPictureBox.Location = new System.Drawing.Point(45, 47);
            this.mLogoPictureBox.Name = "mLogoPictureBox";
            this.mLogoPictureBox.Size = new System.Drawing.Size(152, 39);
            // 
            // mApNameLabel
            // 
            this.mApNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mApNameLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.mApNameLabel.Location = new System.Drawing.Point(45, 100);
            this.mApNameLabel.Name = "mApNameLabel";
            this.mApNameLabel.Size = new System.Drawing.Size(150, 13);
            this.mApNameLabel.Text = "EvreLin";
            this.mApNameLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // mVersionLabel
            // 
            this.mVersionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mVersionLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.mVersionLabel.Location = new System.Drawing.Point(45, 116);
            this.mVersionLabel.Name = "mVersionLabel";
            this.mVersionLabel.Size = new System.Drawing.Size(150, 13);
            this.mVersionLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // mCopyrightLabel
            // 
            this.mCopyrightLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mCopyrightLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.mCopyrightLabel.Location = new System.Drawing.Point(45, 141);
            this.mCopyrightLabel.Name = "mCopyrightLabel";
            this.mCopyrightLabel.Size = new System.Drawing.Size(150, 13);
            this.mCopyrightLabel.Text = "Copyright (c) 2009";
            this.mCopyrightLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // mIncLabel
            // 
            this.mIncLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mIncLabel.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.mIncLabel.Location = new System.Drawing.Point(45, 157);
            this.mIncLabel.Name = "mIncLabel";
            this.mIncLabel.Size = new System.Drawing.Size(150, 13);
            this.mIncLabel.Text = "Alririo Incorporated";
            this.mIncLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // AboutDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.mIncLabel);
            this.Controls.Add(this.mCopyrightLabel);
            this.Controls.Add(this.mVersionLabel);
            this.Controls.Add(this.mApNameLabel);
            this.Controls.Add(this.mLogoPictureBox);
            this.Menu = this.mainMenu1;
            this.Name = "AboutDlg";
            this.Text = "EvreLin";
            this.Deactivate += new System.EventHandler(this.AboutDlg_Deactivate);
            this.Activated += new System.EventHandler(this.AboutDlg_Activated);
            this.Resize += new System.EventHandler(this.AboutDlg_Resize);
            this.ResumeLayout(false);
		}
		#endregion

        #region Members
        private MainMenu mainMenu1;

        private PictureBox mLogoPictureBox;
        private Label mApNameLabel;
        private Label mVersionLabel;
        private Label mCopyrightLabel;
        private Label mIncLabel;
        #endregion
    }
}
