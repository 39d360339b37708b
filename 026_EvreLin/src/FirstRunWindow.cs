/*
 * Shows a first-run window with a logo, three step entries and a round add button. Clicking the
 * button opens the shared add dialog, hands the chosen peer to that peer's own manager, and then
 * shows the main window's target. One instance is handed out through GetInstance. When the user
 * closes the window it is only hidden, so that same instance can be shown again. On load it waits
 * for the splash screen to finish fading in and then closes it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Drawing2D;
using Utilities;
using Plugin;
using UIControls;

namespace EvreLin
{
	/// <summary>
	/// Represents the EvreLin FirstRunWindow
	/// </summary>
	public class FirstRunWindow : Form
	{
		#region Global Variables

		/// <summary>
		/// Created on the first GetInstance call and only assigned there, so every later call gets
		/// the same form.
		/// </summary>
		private static FirstRunWindow _Instance = null;

		#endregion

		#region UI Controls

		private System.ComponentModel.IContainer components = null;

		private PictureBox _LogoPictureBox;
		private Label _NotifyLabel;
		private ImageButton _AddButtonPictureBox;
		private FlowLayoutPanel panel1;
		private PictureBox _Step1PictureBox;
		private Label _Step1TextLabel;
		private Label _Step1DescriptionLabel;
		private PictureBox _Step2PictureBox;
		private Label _Step2TextLabel;
		private Label _Step2DescriptionLabel;
		private PictureBox _Step3PictureBox;
		private Label _Step3TextLabel;
		private Label _Step3DescriptionLabel;

		#endregion UI Controls

		#region Member Function
		/// <summary>
		/// Returns the the singleton instance of FirstRunWindow.
		/// </summary>
		/// <returns>FirstRunWindow</returns>
		public static FirstRunWindow GetInstance()
		{
			if (_Instance == null)
			{
				_Instance = new FirstRunWindow();
			}
			return _Instance;
		}

		/// <summary>
		/// Set by the constructor. It reports whether any FirstRunWindow has been constructed, not
		/// whether GetInstance has been called.
		/// </summary>
		private static bool _Initialzied = false;

		/// <summary>
		/// Peforms an inquiry. Is FirstRunWindow initial or not.
		/// </summary>
		/// <returns>true if it is initialized, false otherwise.</returns>
		public static bool IsInitialized()
		{
			return _Initialzied;
		}

		/// <summary>
		/// The constructor of FirstRunWindows
		/// </summary>
		public FirstRunWindow()
		{
			_Initialzied = true;
			InitializeComponent();
			// Scaling runs after InitializeComponent so the designer sizes exist. The ellipse
			// below is built from the scaled button size.
			DPIUtilities.ScaleControl(this);

			// Clips the add button to the ellipse inside its bounds, so painting and clicks only
			// count inside the circle.
			GraphicsPath path = new GraphicsPath();
			path.AddEllipse(0, 0, _AddButtonPictureBox.Width, _AddButtonPictureBox.Height);
			_AddButtonPictureBox.Region = new Region(path);
		}
		#endregion Member Function

		#region Event Handler

		private void FirstRunWindow_FormClosing(object sender, FormClosingEventArgs e)
		{
			//
			// Cancel the FormClosing operation if user called to close this form
			//
			if (e.CloseReason == CloseReason.UserClosing)
			{
				// Hiding keeps the form undisposed for GetInstance to reuse. Other close reasons,
				// such as shutdown, let the close go ahead.
				Hide();
				e.Cancel = true;
			}
			else
			{
				e.Cancel = false;
			}
		}

		private void _AddButtonPictureBox_Click(object sender, EventArgs e)
		{
			AddDialog dlg = AddDialog.GetInstance();
			// If the add dialog is already open, it is brought forward rather than shown modally a
			// second time.
			if (dlg.Visible == false)
			{
				dlg.ShowDialog();
				// ShowDialog blocks until the dialog closes. A null SelectedPeer means nothing was
				// chosen, so nothing is added.
				if (dlg.SelectedPeer != null)
				{
					Peer p = dlg.SelectedPeer;
					PeerManager peerManager = p.GetPeerManager();
					peerManager.AddPeer(p);
				}

				// Runs whether or not a peer was added.
				MainWindow.GetInstance().ShowTarget.Show();
				MainWindow.GetInstance().ShowTarget.BringToFront();
			}
			else
			{
				dlg.BringToFront();
			}
		}

		private void FirstRunWindow_Load(object sender, EventArgs e)
		{
			// The splash is closed only after it has fully faded in. DoEvents keeps messages
			// pumped on this thread while polling every 100 ms, and the loop ends when Opacity
			// reaches 1.0, or when a message handled meanwhile (a plug-in's dialog) closed it.
			if (SplashScreen.SplashForm != null)
			{
				while (SplashScreen.SplashForm != null && SplashScreen.SplashForm.Opacity < 1.0)
				{
					Application.DoEvents();
					Thread.Sleep(100);
				}
				SplashScreen.CloseForm();
			}
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirstRunWindow));
			this._LogoPictureBox = new System.Windows.Forms.PictureBox();
			this._NotifyLabel = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.FlowLayoutPanel();
			this._Step1PictureBox = new System.Windows.Forms.PictureBox();
			this._Step1TextLabel = new System.Windows.Forms.Label();
			this._Step1DescriptionLabel = new System.Windows.Forms.Label();
			this._Step2PictureBox = new System.Windows.Forms.PictureBox();
			this._Step2TextLabel = new System.Windows.Forms.Label();
			this._Step2DescriptionLabel = new System.Windows.Forms.Label();
			this._Step3PictureBox = new System.Windows.Forms.PictureBox();
			this._Step3TextLabel = new System.Windows.Forms.Label();
			this._Step3DescriptionLabel = new System.Windows.Forms.Label();
			this._AddButtonPictureBox = new ImageButton();
			((System.ComponentModel.ISupportInitialize)(this._LogoPictureBox)).BeginInit();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._Step1PictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._Step2PictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._Step3PictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._AddButtonPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _LogoPictureBox
			// 
			this._LogoPictureBox.BackColor = System.Drawing.Color.Transparent;
			this._LogoPictureBox.Image = Images.FirstRunWindow_Logo;
			resources.ApplyResources(this._LogoPictureBox, "_LogoPictureBox");
			this._LogoPictureBox.Name = "_LogoPictureBox";
			this._LogoPictureBox.TabStop = false;
			// 
			// _NotifyLabel
			// 
			this._NotifyLabel.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this._NotifyLabel, "_NotifyLabel");
			this._NotifyLabel.Name = "_NotifyLabel";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.Controls.Add(this._Step1PictureBox);
			this.panel1.Controls.Add(this._Step1TextLabel);
			this.panel1.Controls.Add(this._Step1DescriptionLabel);
			this.panel1.Controls.Add(this._Step2PictureBox);
			this.panel1.Controls.Add(this._Step2TextLabel);
			this.panel1.Controls.Add(this._Step2DescriptionLabel);
			this.panel1.Controls.Add(this._Step3PictureBox);
			this.panel1.Controls.Add(this._Step3TextLabel);
			this.panel1.Controls.Add(this._Step3DescriptionLabel);
			this.panel1.Name = "panel1";
			// 
			// _Step1PictureBox
			// 
			resources.ApplyResources(this._Step1PictureBox, "_Step1PictureBox");
			this._Step1PictureBox.Image = Images.FirstRunWindow_Step;
			this._Step1PictureBox.Name = "_Step1PictureBox";
			this._Step1PictureBox.TabStop = false;
			// 
			// _Step1TextLabel
			// 
			resources.ApplyResources(this._Step1TextLabel, "_Step1TextLabel");
			this._Step1TextLabel.BackColor = System.Drawing.Color.Transparent;
			this._Step1TextLabel.ForeColor = System.Drawing.Color.White;
			this._Step1TextLabel.Name = "_Step1TextLabel";
			// 
			// _Step1DescriptionLabel
			// 
			resources.ApplyResources(this._Step1DescriptionLabel, "_Step1DescriptionLabel");
			this._Step1DescriptionLabel.BackColor = System.Drawing.Color.Transparent;
			this._Step1DescriptionLabel.ForeColor = System.Drawing.Color.FromArgb(56, 56, 56);
			this._Step1DescriptionLabel.Name = "_Step1DescriptionLabel";
			// 
			// _Step2PictureBox
			// 
			resources.ApplyResources(this._Step2PictureBox, "_Step2PictureBox");
			this._Step2PictureBox.Image = Images.FirstRunWindow_Step;
			this._Step2PictureBox.Name = "_Step2PictureBox";
			this._Step2PictureBox.TabStop = false;
			// 
			// _Step2TextLabel
			// 
			resources.ApplyResources(this._Step2TextLabel, "_Step2TextLabel");
			this._Step2TextLabel.BackColor = System.Drawing.Color.Transparent;
			this._Step2TextLabel.ForeColor = System.Drawing.Color.White;
			this._Step2TextLabel.Name = "_Step2TextLabel";
			// 
			// _Step2DescriptionLabel
			// 
			resources.ApplyResources(this._Step2DescriptionLabel, "_Step2DescriptionLabel");
			this._Step2DescriptionLabel.BackColor = System.Drawing.Color.Transparent;
			this._Step2DescriptionLabel.ForeColor = System.Drawing.Color.FromArgb(56, 56, 56);
			this._Step2DescriptionLabel.Name = "_Step2DescriptionLabel";
			// 
			// _Step3PictureBox
			// 
			resources.ApplyResources(this._Step3PictureBox, "_Step3PictureBox");
			this._Step3PictureBox.Image = Images.FirstRunWindow_Step;
			this._Step3PictureBox.Name = "_Step3PictureBox";
			this._Step3PictureBox.TabStop = false;
			// 
			// _Step3TextLabel
			// 
			resources.ApplyResources(this._Step3TextLabel, "_Step3TextLabel");
			this._Step3TextLabel.BackColor = System.Drawing.Color.Transparent;
			this._Step3TextLabel.ForeColor = System.Drawing.Color.White;
			this._Step3TextLabel.Name = "_Step3TextLabel";
			// 
			// _Step3DescriptionLabel
			// 
			resources.ApplyResources(this._Step3DescriptionLabel, "_Step3DescriptionLabel");
			this._Step3DescriptionLabel.BackColor = System.Drawing.Color.Transparent;
			this._Step3DescriptionLabel.ForeColor = System.Drawing.Color.FromArgb(56, 56, 56);
			this._Step3DescriptionLabel.Name = "_Step3DescriptionLabel";
			// 
			// _AddButtonPictureBox
			// 
			this._AddButtonPictureBox.BackColor = System.Drawing.Color.Transparent;
			this._AddButtonPictureBox.DisableImage = null;
			this._AddButtonPictureBox.HoverImage = Images.FirstRunWindow_AddButton_H;
			this._AddButtonPictureBox.Image = Images.FirstRunWindow_AddButton_N;
			resources.ApplyResources(this._AddButtonPictureBox, "_AddButtonPictureBox");
			this._AddButtonPictureBox.InitialImage = Images.FirstRunWindow_AddButton_N;
			this._AddButtonPictureBox.Name = "_AddButtonPictureBox";
			this._AddButtonPictureBox.PressImage = Images.FirstRunWindow_AddButton_P;
			this._AddButtonPictureBox.TabStop = false;
			this._AddButtonPictureBox.Click += new System.EventHandler(this._AddButtonPictureBox_Click);
			// 
			// FirstRunWindow
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackgroundImage = Images.FirstRunWindow_Background;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel1);
			this.Controls.Add(this._AddButtonPictureBox);
			this.Controls.Add(this._NotifyLabel);
			this.Controls.Add(this._LogoPictureBox);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FirstRunWindow";
			this.Load += new System.EventHandler(this.FirstRunWindow_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FirstRunWindow_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this._LogoPictureBox)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._Step1PictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._Step2PictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._Step3PictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._AddButtonPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion Component Designer generated code
	}
}
