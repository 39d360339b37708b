/*
 * A fixed-size Windows Forms dialog that shows a message beside one of four icons and closes when
 * its button is clicked. The constructor builds the controls from resources, then fills the image
 * list with four DPI-scaled images; the ErrorIcon setter picks one by index, so it works only
 * after construction. Three static helpers set caption, message, icon and a centered position on a
 * new instance, then show it modelessly on top, show it modally, or return it unshown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using Utilities;

namespace UIControls
{
    public class ErrorDialog : Form
    {
        private IContainer components;
        private Button _OKButton;
        private Label _MessageLabel;
        private PictureBox _MessageIcon;
        /// <summary>
        /// Images are added in the order question, warning, info, OK, and the ErrorIcon setter
        /// relies on indexes 0 to 3 matching that order.
        /// </summary>
        private ImageList _ErrorIconImageList;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ErrorDialog));
            _OKButton = new Button();
            _MessageLabel = new Label();
            _MessageIcon = new PictureBox();
            _ErrorIconImageList = new ImageList(components);
            ((ISupportInitialize)(_MessageIcon)).BeginInit();
            SuspendLayout();
            // _OKButton
            resources.ApplyResources(_OKButton, "_OKButton");
            _OKButton.Name = "_OKButton";
            _OKButton.UseVisualStyleBackColor = true;
            _OKButton.Click += new EventHandler(_OKButton_Click);
            // _MessageLabel
            _MessageLabel.AutoEllipsis = true;
            resources.ApplyResources(_MessageLabel, "_MessageLabel");
            _MessageLabel.Name = "_MessageLabel";
            // _MessageIcon
            resources.ApplyResources(_MessageIcon, "_MessageIcon");
            _MessageIcon.Name = "_MessageIcon";
            _MessageIcon.TabStop = false;
            // _ErrorIconImageList
            _ErrorIconImageList.ColorDepth = ColorDepth.Depth32Bit;
            resources.ApplyResources(_ErrorIconImageList, "_ErrorIconImageList");
            _ErrorIconImageList.TransparentColor = Color.Transparent;
            // ErrorDialog
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(240, 240, 240);
            resources.ApplyResources(this, "$this");
            Controls.Add(_MessageIcon);
            Controls.Add(_MessageLabel);
            Controls.Add(_OKButton);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ErrorDialog";
            ((ISupportInitialize)(_MessageIcon)).EndInit();
            ResumeLayout(false);
        }


        public ErrorDialog()
        {
            InitializeComponent();
            // The size is set before the images are added, so each image is held at the scaled 56
            // size.
            _ErrorIconImageList.ImageSize = new Size(DPIUtilities.ScaleX(56), DPIUtilities.ScaleY(56));
            _ErrorIconImageList.Images.Add(Images_96DPI.ErrorDialog_Question);
            _ErrorIconImageList.Images.Add(Images_96DPI.ErrorDialog_Warning);
            _ErrorIconImageList.Images.Add(Images_96DPI.ErrorDialog_Info);
            _ErrorIconImageList.Images.Add(Images_96DPI.ErrorDialog_OK);
            DPIUtilities.ScaleControl(this);
        }

        private void _OKButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        public static void Show(string message,
            string caption,
            ErrorIcon icon,
            Icon formIcon = null)
        {
            ErrorDialog d = new ErrorDialog();
            d.Icon = formIcon;
            d.Text = caption;
            d.Message = message;
            d.ErrorIcon = icon;
            d.StartPosition = FormStartPosition.CenterScreen;
            // Returns at once without keeping a reference; TopMost and BringToFront are applied
            // after the form is visible.
            d.Show();
            d.TopMost = true;
            d.BringToFront();
        }

        public static void ShowDialog(string message,
            string caption,
            ErrorIcon icon,
            Icon formIcon = null)
        {
            ErrorDialog d = new ErrorDialog();
            d.Icon = formIcon;
            d.Text = caption;
            d.Message = message;
            d.ErrorIcon = icon;
            d.StartPosition = FormStartPosition.CenterScreen;
            // Blocks the caller until the dialog is closed, for example through the OK button.
            d.ShowDialog();
        }

        public static ErrorDialog GetErrorDialog(string message,
            string caption,
            ErrorIcon icon,
            Icon formIcon)
        {
            ErrorDialog d = new ErrorDialog();
            d.Icon = formIcon;
            d.Text = caption;
            d.Message = message;
            d.ErrorIcon = icon;
            d.StartPosition = FormStartPosition.CenterScreen;
            // Returned unshown, so the caller decides how and when to display it.
            return d;
        }

        /// <summary>
        /// Write-only; there is no getter for the message text.
        /// </summary>
        public string Message
        {
            set
            {
                _MessageLabel.Text = value;
            }
        }

        public ErrorIcon ErrorIcon
        {
            set
            {
                switch (value)
                {
                    case ErrorIcon.QUESTION:
                        _MessageIcon.Image = _ErrorIconImageList.Images[0];
                        break;
                    case ErrorIcon.WARNING:
                        _MessageIcon.Image = _ErrorIconImageList.Images[1];
                        break;
                    case ErrorIcon.INFO:
                        _MessageIcon.Image = _ErrorIconImageList.Images[2];
                        break;
                    case ErrorIcon.OK:
                        _MessageIcon.Image = _ErrorIconImageList.Images[3];
                        break;
                    // Any other value leaves the current image unchanged, which on a new dialog
                    // means no icon.
                    default:
                        break;
                }
            }
        }
    }

}
