using System.Windows.Forms;
using System.Drawing;

namespace Google
{
    partial class ErrorAccountLoginDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Google.ErrorAccountLoginDialog));
            this._ContinueButton = new System.Windows.Forms.Button();
            this._SkipButton = new System.Windows.Forms.Button();
            this._Label = new System.Windows.Forms.Label();
            this._LinkLabel = new System.Windows.Forms.LinkLabel();
            this._PictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this._PictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _ContinueButton
            // 
            this._ContinueButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._ContinueButton, "_ContinueButton");
            this._ContinueButton.Name = "_ContinueButton";
            this._ContinueButton.UseVisualStyleBackColor = true;
            // 
            // _SkipButton
            // 
            this._SkipButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._SkipButton, "_SkipButton");
            this._SkipButton.Name = "_SkipButton";
            this._SkipButton.UseVisualStyleBackColor = true;
            // 
            // _Label
            // 
            resources.ApplyResources(this._Label, "_Label");
            this._Label.Name = "_Label";
            // 
            // _LinkLabel
            // 
            resources.ApplyResources(this._LinkLabel, "_LinkLabel");
            this._LinkLabel.Name = "_LinkLabel";
            this._LinkLabel.TabStop = true;
            this._LinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._LinkLabel_LinkClicked);
            // 
            // _PictureBox
            // 
            resources.ApplyResources(this._PictureBox, "_PictureBox");
            this._PictureBox.Name = "_PictureBox";
            this._PictureBox.TabStop = false;
            // 
            // ErrorAccountLoginDialog
            // 
            this.AcceptButton = this._ContinueButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.CancelButton = this._SkipButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._PictureBox);
            this.Controls.Add(this._LinkLabel);
            this.Controls.Add(this._Label);
            this.Controls.Add(this._SkipButton);
            this.Controls.Add(this._ContinueButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorAccountLoginDialog";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._PictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion
        private System.Windows.Forms.Button _ContinueButton;
        private System.Windows.Forms.Button _SkipButton;
        private System.Windows.Forms.Label _Label;
        private System.Windows.Forms.LinkLabel _LinkLabel;
        private System.Windows.Forms.PictureBox _PictureBox;
    }
}
