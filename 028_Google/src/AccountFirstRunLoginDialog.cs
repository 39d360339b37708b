/*
 * Collects a user name and password for first-run account setup, checks them in the background,
 * and reports the outcome through DialogResult. Text changes keep OK enabled only while both
 * fields are filled. OK copies the inputs into public fields, checks the internet connection,
 * locks the inputs, and starts a BackgroundWorker while a timer cycles a loading animation. The
 * worker logs in through CGooglePimSync and turns the return code into a message that is empty on
 * success. The completion handler maps that message to Yes or No, asking the user when needed.
 * Skip, or closing the window during a check, cancels a running worker.
 */
using System;
using System.Windows.Forms;
using Plugin;
using PimSync;
using System.Drawing;
using Utilities;
using EvreLin;

namespace Google
{
    /// <summary>
    /// Prompt user to login. To verify user account. For the case of first-time run setup.
    /// not extends AccountLoginDialog to preserve its appearance.
    /// </summary>
    public partial class AccountFirstRunLoginDialog : Form
    {
        // For using backgroundWorker and VerifyLogin.
        private System.ComponentModel.BackgroundWorker backgroundWorker;

        // Show loading animation when verifing.
        private int _LoadingCounter;
        /// <summary>
        /// Milliseconds between animation frames; with eight frames, one full cycle takes 1.6
        /// seconds.
        /// </summary>
        private const int _LoadingInterval = 200;
        private Timer _LoadingTimer;

        // Username and password for account sign-in.
        public string _username = string.Empty;
        /// <summary>
        /// Copies of the inputs taken when OK is pressed. DoWork runs off the UI thread, so the
        /// background login reads these fields rather than the text boxes.
        /// </summary>
        public string _password = string.Empty;
        public bool _savePassword = true;

        public AccountFirstRunLoginDialog()
        {
            InitializeComponent();

            // Use to show loading animation when verifying.
            _LoadingCounter = 1;
            // The timer is only created here; OK starts it, and Skip or the completion handler
            // stops it.
            _LoadingTimer = new Timer();
            _LoadingTimer.Tick += _LoadingCallback;
            _LoadingTimer.Interval = _LoadingInterval;

            // Scale position and size of window.
            DPIUtilities.ScaleControl(this);
        }

        public string Username
        {
            // Trimmed, so a whitespace-only entry reads as empty and keeps OK disabled. The
            // password is not trimmed, so spaces there count as input.
            get { return _UsernameTextBox.Text.Trim(); }
            set
            {
                // Null or empty is assigned as is, because calling Trim on null would throw.
                if (String.IsNullOrEmpty(value))
                    _UsernameTextBox.Text = value;
                else
                    _UsernameTextBox.Text = value.Trim();
            }
        }

        public string Password
        {
            get { return _PasswordTextBox.Text; }
            set { _PasswordTextBox.Text = value; }
        }

        public bool SavePassword
        {
            get { return _SavePasswordCheckBox.Checked; }
            set { _SavePasswordCheckBox.Checked = value; }
        }

        public string ErrorMessage
        {
            set { _ErrorMessageLabel.Text = value; }
        }

        /// <summary>
        /// Runs on every text change in either box and once at load, so OK starts disabled when
        /// either value is missing. Example: user "bob" with an empty password leaves OK disabled
        /// until a password character is typed.
        /// </summary>
        private void CheckOkCanBeEnabled(object sender, EventArgs e)
        {
            bool can_enable = true;

            if (String.IsNullOrEmpty(Username) || String.IsNullOrEmpty(Password))
            {
                can_enable = false;
            }

            _OkButton.Enabled = can_enable;
        }

        private void AccountLoginDialog_Load(object sender, EventArgs e)
        {
            CheckOkCanBeEnabled(sender, e);
        }

        /// <summary>
        /// Stays false until Shown fires, so Leave events raised while the form is still opening do
        /// not alter a prefilled name.
        /// </summary>
        private bool bIsShown = false;
        /// <summary>
        /// Appends the suffix only to a non-empty name lacking '@'; a name such as "user@host" is
        /// left unchanged.
        /// </summary>
        private void VerifyUsername(object sender, EventArgs e)
        {
            if (!bIsShown)
                return;

            // Add gmail suffix if username doesn't have account feed provider(EX: gmail.com, hotmail.com, yahoo.com...).
            if (!String.IsNullOrEmpty(_UsernameTextBox.Text) && !_UsernameTextBox.Text.Contains("@"))
                _UsernameTextBox.Text += GoogleProfile.GMAIL_ACCOUNT_NAME_SUFFIX;
        }

        /// <summary>
        /// Moves focus to the first empty field: the user name if blank, else the password if
        /// blank, else focus stays where it is.
        /// </summary>
        private void AccountLoginDialog_Shown(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(Username))
                _UsernameTextBox.Focus();
            else if (String.IsNullOrEmpty(Password))
                _PasswordTextBox.Focus();

            bIsShown = true;
        }

        private void _OkButton_Click(object sender, EventArgs e)
        {
            // Called directly because pressing Enter fires AcceptButton without the user name box
            // losing focus, so Leave would not have added the suffix.
            VerifyUsername(sender, e);

            _username = Username;
            _password = Password;
            _savePassword = SavePassword;

            // Without a connection the login is not tried. The user's Yes or No becomes Yes or
            // Abort, and the form is disposed at once.
            if (NetworkConnection.IsConnectedToInternet() == false)
            {
                string strCaption = StringTable.Google_GoogleProfile_AddProfileCaption;
                DialogResult result1 = MessageBox.Show(StringTable.Google_GoogleProfile_FirstRunNetworkError,
                                strCaption, MessageBoxButtons.YesNo);
                if (result1 == DialogResult.No)
                {
                    // Don't change, or DataModel will catch unknown result.
                    DialogResult = DialogResult.Abort;
                    Dispose();
                    return;
                }
                else
                {
                    // Don't change, or DataModel will catch unknown result.
                    DialogResult = DialogResult.Yes;
                    Dispose();
                    return;
                }
            }

            // Disable things in this dialog when verifying the username & password.
            _CancelButton.Visible = false;
            // Skip replaces Cancel while verifying, and no code re-enables these controls
            // afterwards.
            _SkipButton.Visible = true;
            _VerifyLabel.Visible = true;
            _UsernameTextBox.Enabled = false;
            _PasswordTextBox.Enabled = false;
            _SavePasswordCheckBox.Enabled = false;
            _OkButton.Enabled = false;

            // Use to close connection when _SkipButton is clicked.
            backgroundWorker = new System.ComponentModel.BackgroundWorker();
            // Both Skip and FormClosed check this flag before calling CancelAsync.
            backgroundWorker.WorkerSupportsCancellation = true;

            // To verify account and password would take a little time.
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            // A new worker is created per click; OK was disabled above, so another click cannot
            // start a second run while this one is busy.
            backgroundWorker.RunWorkerAsync();

            _LoadingTimer.Start();
        }

        /// <summary>
        /// Cancellation only sets a flag: the login call in DoWork is not interrupted, and the
        /// completion handler returns early once it sees the cancelled state.
        /// </summary>
        private void _SkipButton_Click(object sender, EventArgs e)
        {
            if (backgroundWorker != null && backgroundWorker.WorkerSupportsCancellation)
            {
                if (backgroundWorker.IsBusy)
                {
                    backgroundWorker.CancelAsync();
                }
            }

            _LoadingTimer.Stop();

            Dispose();
        }

        /// <summary>
        /// Runs on a worker thread. It performs the login through the CGooglePimSync constructor
        /// and maps its return code to a user-facing message, leaving the message empty only for
        /// OK.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string strErrorMsg = String.Empty;

            // Evaluate login account and password.
            EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE ret_code = EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_ERR_UNKNOWN;
            CGooglePimSync objGooglePimSync = new CGooglePimSync(_username, _password, 0);
            ret_code = (EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE)objGooglePimSync.nLoginReturnCode;
            Log.WriteLog("Google", Level.Info, System.Reflection.MethodBase.GetCurrentMethod().Name + ", account: " + _username + ", CGooglePimSync(ENUM_GOOGLE_PIM_CONTACT) ret: " + ret_code.ToString("G"));
            switch (ret_code)
            {
                case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_ERR_LOGIN_FAIL:
                    strErrorMsg = StringTable.Google_GoogleProfile_FirstRunLoginFail;
                    break;
                // Joins the Error_0x4006 resource text with the add-profile question. The newline
                // is added only when the first part is non-empty; for example, text "E" and
                // question "Q" give "E\nQ".
                case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_ERR_RECREATE:
                    System.Text.StringBuilder sbErrorMessage = new System.Text.StringBuilder();
                    sbErrorMessage.Append((String)ErrorCodes.ResourceManager.GetObject("Error_0x4006"));
                    if (sbErrorMessage.Length > 0)
                        sbErrorMessage.Append("\n");
                    sbErrorMessage.Append(StringTable.Google_GoogleProfile_FirstRunAskAddProfile);
                    strErrorMsg = sbErrorMessage.ToString();
                    break;
                case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_ERR_TIMEOUT:
                case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.ALRIRIO_ERR_NX_SSL_EXCEPTION:
                    strErrorMsg = StringTable.Google_GoogleProfile_FirstRunNetworkError;
                    break;
                case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.OK:
                    break;
                default:
                    // Something wrong in Google PIM Sync, we assume it is network error.
                    strErrorMsg = StringTable.Google_GoogleProfile_FirstRunNetworkError;
                    break;
            }

            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            // The flag is checked only after the blocking login returns, so a Skip during the call
            // marks the run cancelled without shortening it.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }

            // A null message is stored as empty, which the completion handler treats as success.
            if (String.IsNullOrEmpty(strErrorMsg))
            {
                e.Result = String.Empty;
            }
            else
            {
                e.Result = strErrorMsg;
            }
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            _LoadingTimer.Stop();

            // This must come first, because reading e.Result on a cancelled run throws
            // InvalidOperationException. DialogResult is left untouched here, since Skip or
            // FormClosed has already settled it.
            if (e.Cancelled)
            {
                Console.WriteLine(System.Reflection.MethodBase.GetCurrentMethod().Name + ", cancelled!!!");
                return;
            }

            String strErrorMsg = null;
            // Empty text means the login succeeded and yields Yes. Any other text is shown with
            // Yes/No, so the user can still accept the profile despite the error.
            if (e.Result is String)
            {
                strErrorMsg = e.Result as String;
                if (String.IsNullOrEmpty(strErrorMsg))
                {
                    DialogResult = DialogResult.Yes;
                    Dispose();
                    return;
                }

                string strCaption = StringTable.Google_GoogleProfile_AddProfileCaption;
                DialogResult result = MessageBox.Show(strErrorMsg,
                                strCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

                if (result == DialogResult.Yes)
                {
                    DialogResult = DialogResult.Yes;
                    Dispose();
                    return;
                }
            }

            // Reached when the user answers No or the result is not a string; both report No.
            DialogResult = DialogResult.No;
            Dispose();
        }

        /// <summary>
        /// Leaves any result already set unchanged. Otherwise, such as Cancel from the title-bar
        /// close, it cancels a running check and reports Ignore, but only once a worker exists;
        /// before the first OK, the existing result stays.
        /// </summary>
        private void AccountFirstRunLoginDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.Retry ||   // Press 'Ok' button.
                DialogResult == DialogResult.Abort ||   // Network error.
                DialogResult == DialogResult.Ignore ||  // Press 'Skip' button, window was closed.
                DialogResult == DialogResult.No ||      // Account/password error.
                DialogResult == DialogResult.Yes)       // Press 'X' button on up-right corner. All the other OK except for 'Yes' result.
            {
                return;
            }

            // Check if background process is busy.
            if (backgroundWorker != null)
            {
                if (backgroundWorker.WorkerSupportsCancellation)
                {
                    if (backgroundWorker.IsBusy)
                    {
                        backgroundWorker.CancelAsync();
                    }
                }

                // Set result so DataModel can recognized what's the result this dialog returned.
                DialogResult = DialogResult.Ignore;
            }
        }

        /// <summary>
        /// Advances the loading animation one frame per tick, building the resource name from the
        /// counter. For example, counter 3 gives "AddDialog_Loading_03" before
        /// DPIUtilities.SwitchDPI adjusts it.
        /// </summary>
        private void _LoadingCallback(Object sender, EventArgs e)
        {
            // A failed lookup or cast is ignored, so the previous frame stays shown and the
            // counter still advances.
            try
            {
                Image img = (Image)LoadingImages.ResourceManager.GetObject(DPIUtilities.SwitchDPI(String.Format("AddDialog_Loading_{0:00}", _LoadingCounter)));
                _LoadingPictureBox.Image = img;
            }
            catch (Exception)
            {
                // do nothing.
            }

            _LoadingCounter++;
            // The counter runs from 1 to 8; reaching 9 resets it to 1.
            if (_LoadingCounter >= 9)
            {
                _LoadingCounter = 1;
            }
        }
    }
}
