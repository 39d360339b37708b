using System;
using System.Windows.Forms;

namespace Google
{
	/// <summary>
	/// A form intended for login into Google accounts
	/// </summary>
 	public partial class AccountLoginDialog : Form
	{
		private bool bIsShown;

		/// <summary>
		/// Constructor for AccountLoginDialog, which scales up properly for visually impaired users
		/// </summary>
		public AccountLoginDialog()
		{
			InitializeComponent();
			// Runs after InitializeComponent so the controls exist; the designer sets
			// AutoScaleMode to None, leaving all scaling to this call.
			Utilities.DPIUtilities.ScaleControl(this);
		}

		/// <summary>
		/// Username, trimmed of whitespace
		/// </summary>
		public string Username
		{
			// Trimming makes a whitespace-only name count as empty when enabling OK.
			get {return _UsernameTextBox.Text.Trim();}
			set
			{
				// Null or empty is assigned as is, since Trim would throw on null.
				if (String.IsNullOrEmpty(value)) _UsernameTextBox.Text = value;
				else _UsernameTextBox.Text = value.Trim();
			}
		}

		/// <summary>
		/// Password
		/// The server will give an error if it's the wrong password, so we don't check it here.
		/// </summary>
		public string Password
		{
			get { return _PasswordTextBox.Text; }
			set { _PasswordTextBox.Text = value; }
		}

		/// <summary>
		/// Whether the password should be saved to the ProfileInfoStore database after successful login
		/// </summary>
		public bool SavePassword
		{
			get { return _SavePasswordCheckBox.Checked; }
			set { _SavePasswordCheckBox.Checked = value; }
		}

		/// <summary>
		/// Displayed error message, displayed on top of sign in button.
		/// </summary>
		public string ErrorMessage
		{
			set { _ErrorMessageLabel.Text = value; }
		}

		// Enables the "OK" button whenever all fields are nonnull
		private void CheckOkCanBeEnabled(object sender, EventArgs e)
		{
			bool inputsAreComplete = true;
			if (String.IsNullOrEmpty(Username) || String.IsNullOrEmpty(Password)) inputsAreComplete = false;
			_OkButton.Enabled = inputsAreComplete;
		}

		private void AccountLoginDialog_Load(object sender, EventArgs e)
		{
			CheckOkCanBeEnabled(sender, e);
		}

		// Adds a "@gmail.com" in case the email handle is left on the textbox.
		private void VerifyUsername(object sender, EventArgs e)
		{
			// Leave can fire while focus is set up before Shown; completion waits until the form
			// is shown.
			if (!bIsShown) return;
			if (!String.IsNullOrEmpty(_UsernameTextBox.Text) && !_UsernameTextBox.Text.Contains("@"))
			{
				// Also wired to the OK click, so a bare name is completed before the caller reads
				// Username.
				_UsernameTextBox.Text = _UsernameTextBox.Text + GoogleProfile.GMAIL_ACCOUNT_NAME_SUFFIX;
			}
		}

		private void AccountLoginDialog_Shown(object sender, EventArgs e)
		{
			if (String.IsNullOrEmpty(Username)) _UsernameTextBox.Focus();
			else if (String.IsNullOrEmpty(Password)) _PasswordTextBox.Focus();
			bIsShown = true;
		}
	}
}
