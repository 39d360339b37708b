namespace Google
{
	partial class AccountLoginDialog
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccountLoginDialog));
			this._SavePasswordCheckBox = new System.Windows.Forms.CheckBox();
			this._PasswordTextBox = new System.Windows.Forms.TextBox();
			this._UsernameTextBox = new System.Windows.Forms.TextBox();
			this._PasswordLabel = new System.Windows.Forms.Label();
			this._UsernameLabel = new System.Windows.Forms.Label();
			this._OkButton = new System.Windows.Forms.Button();
			this._CancelButton = new System.Windows.Forms.Button();
			this._ErrorMessageLabel = new System.Windows.Forms.Label();
			this._GoogleLogoPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this._GoogleLogoPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// _SavePasswordCheckBox
			// 
			resources.ApplyResources(this._SavePasswordCheckBox, "_SavePasswordCheckBox");
			this._SavePasswordCheckBox.Checked = true;
			this._SavePasswordCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this._SavePasswordCheckBox.Name = "_SavePasswordCheckBox";
			this._SavePasswordCheckBox.UseVisualStyleBackColor = true;
			// 
			// _PasswordTextBox
			// 
			resources.ApplyResources(this._PasswordTextBox, "_PasswordTextBox");
			this._PasswordTextBox.Name = "_PasswordTextBox";
			this._PasswordTextBox.TextChanged += new System.EventHandler(this.CheckOkCanBeEnabled);
			// 
			// _UsernameTextBox
			// 
			resources.ApplyResources(this._UsernameTextBox, "_UsernameTextBox");
			this._UsernameTextBox.Name = "_UsernameTextBox";
			this._UsernameTextBox.TextChanged += new System.EventHandler(this.CheckOkCanBeEnabled);
			this._UsernameTextBox.Leave += new System.EventHandler(this.VerifyUsername);
			// 
			// _PasswordLabel
			// 
			resources.ApplyResources(this._PasswordLabel, "_PasswordLabel");
			this._PasswordLabel.Name = "_PasswordLabel";
			// 
			// _UsernameLabel
			// 
			resources.ApplyResources(this._UsernameLabel, "_UsernameLabel");
			this._UsernameLabel.Name = "_UsernameLabel";
			// 
			// _OkButton
			// 
			this._OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this._OkButton, "_OkButton");
			this._OkButton.Name = "_OkButton";
			this._OkButton.UseVisualStyleBackColor = true;
			this._OkButton.Click += new System.EventHandler(this.VerifyUsername);
			// 
			// _CancelButton
			// 
			this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._CancelButton, "_CancelButton");
			this._CancelButton.Name = "_CancelButton";
			this._CancelButton.UseVisualStyleBackColor = true;
			// 
			// _ErrorMessageLabel
			// 
			resources.ApplyResources(this._ErrorMessageLabel, "_ErrorMessageLabel");
			this._ErrorMessageLabel.Name = "_ErrorMessageLabel";
			// 
			// _GoogleLogoPictureBox
			// 
			this._GoogleLogoPictureBox.Image = Images_96DPI.Google_Logo;
			resources.ApplyResources(this._GoogleLogoPictureBox, "_GoogleLogoPictureBox");
			this._GoogleLogoPictureBox.Name = "_GoogleLogoPictureBox";
			this._GoogleLogoPictureBox.TabStop = false;
			// 
			// AccountLoginDialog
			// 
			this.AcceptButton = this._OkButton;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
			this.CancelButton = this._CancelButton;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this._ErrorMessageLabel);
			this.Controls.Add(this._CancelButton);
			this.Controls.Add(this._OkButton);
			this.Controls.Add(this._SavePasswordCheckBox);
			this.Controls.Add(this._GoogleLogoPictureBox);
			this.Controls.Add(this._PasswordTextBox);
			this.Controls.Add(this._UsernameTextBox);
			this.Controls.Add(this._PasswordLabel);
			this.Controls.Add(this._UsernameLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AccountLoginDialog";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.AccountLoginDialog_Load);
			this.Shown += new System.EventHandler(this.AccountLoginDialog_Shown);
			((System.ComponentModel.ISupportInitialize)(this._GoogleLogoPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.CheckBox _SavePasswordCheckBox;
		private System.Windows.Forms.TextBox _PasswordTextBox;
		private System.Windows.Forms.TextBox _UsernameTextBox;
		private System.Windows.Forms.Label _PasswordLabel;
		private System.Windows.Forms.Label _UsernameLabel;
		private System.Windows.Forms.PictureBox _GoogleLogoPictureBox;
		private System.Windows.Forms.Button _OkButton;
		private System.Windows.Forms.Button _CancelButton;
		private System.Windows.Forms.Label _ErrorMessageLabel;
	}
}
