/*
 * A settings form that shows this machine's host name and exposes its checkbox and combo box
 * states as properties for other code to read and set. The first instance built, whether through
 * the constructor or GetInstance, is kept in a static field and returned by GetInstance
 * afterwards. The PIM combo box stays disabled until an Add method puts an entry in it, and until
 * then the PIMApplication property ignores writes and reads back "None". Its entries are shown
 * under display names, and the property maps them to short keys in both directions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Windows.Forms;
using Plugin;
using Utilities;

namespace EvreLin
{
    public partial class SettingDialog : Form
    {
        /// <summary>
        /// Shared instance used by GetInstance. Later direct constructions do not replace it.
        /// </summary>
        private static SettingDialog _Instance;
        public SettingDialog()
        {
            if (_Instance == null)
            {
                _Instance = this;
            }
            // InitializeComponent must run before the worker starts, so the name text box exists
            // when the result comes back.
            InitializeComponent();
            //Name
            BackgroundWorker bwDns = new BackgroundWorker();
            // The host name lookup runs on a worker thread so the constructor does not wait on it.
            // The completed handler then fills the text box.
            bwDns.DoWork += new DoWorkEventHandler(bwDns_DoWork);
            bwDns.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwDns_RunWorkerCompleted);
            bwDns.RunWorkerAsync();
            //Size
            this.Height = DPIUtilities.ScaleY(360);
            // The width is the panel's width plus its left offset on each side, which gives equal
            // margins around the panel.
            this.Width = this.flowLayoutPanel1.Width + this.flowLayoutPanel1.Location.X * 2;
            this.AutoStartup = GlobalSetting.AutoStartup;
        }

        private void bwDns_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = Dns.GetHostName();
        }

        private void bwDns_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The "as" cast gives null if the result is not a string.
            _NameTextBox.Text = e.Result as string;
        }

        public static SettingDialog GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new SettingDialog();
            }
            return _Instance;
        }

        public bool ShowPreview
        {
            get
            {
                return _PreviewCheckBox.Checked;
            }
            set
            {
                _PreviewCheckBox.Checked = value;
            }
        }

        public string PIMApplication
        {
            get
            {
                if (false == _SyncPIMComboBox.Enabled)
                {
                    return "None";
                }
                // With no item selected, the getter returns "None".
                string item = "None";
                if (_SyncPIMComboBox.SelectedIndex != -1)
                {
                    item = _SyncPIMComboBox.Items[_SyncPIMComboBox.SelectedIndex].ToString();
                }
                // Display names are turned into keys. For example, "Alririo PIM" gives
                // "AlririoPIM", and any other item text is returned as it is.
                switch (item)
                {
                    case "Alririo PIM":
                        return "AlririoPIM";
                    case "Outlook 2003/2007/2010":
                        return "Outlook";
                    default:
                        return item;
                }
            }
            set
            {
                // Calls made before any Add method has run are dropped, so entries must be added
                // before this is set.
                if (false == _SyncPIMComboBox.Enabled)
                {
                    return;
                }
                string displayName = "None";
                switch (value)
                {
                    case "AlririoPIM":
                        displayName = "Alririo PIM";
                        break;
                    case "Outlook":
                        displayName = "Outlook 2003/2007/2010";
                        break;
                    default:
                        break;
                }
                // "None" clears the selection, leaving the combo box with no chosen item.
                if (value == "None")
                {
                    _SyncPIMComboBox.SelectedIndex = -1;
                    return;
                }
                for (int i = 0; i < _SyncPIMComboBox.Items.Count; i++)
                {
                    if (displayName.Equals(_SyncPIMComboBox.Items[i].ToString()))
                    {
                        _SyncPIMComboBox.SelectedIndex = i;
                        return;
                    }
                }
                // A key that matches no entry, such as an unknown value that maps to "None",
                // selects the first entry.
                _SyncPIMComboBox.SelectedIndex = 0;
            }
        }

        public void AddAlririoPIMToPIMApplicationList()
        {
            // Each call appends another entry, so calling it twice lists the name twice.
            _SyncPIMComboBox.Items.Add("Alririo PIM");
            _SyncPIMComboBox.Enabled = true;
        }

        public void AddOutlookToPIMApplicationList()
        {
            _SyncPIMComboBox.Items.Add("Outlook 2003/2007/2010");
            _SyncPIMComboBox.Enabled = true;
        }

        public bool AutoStartup
        {
            get
            {
                return _AutoStartupCheckBox.Checked;
            }
            set
            {
                _AutoStartupCheckBox.Checked = value;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // The symbol is drawn at the top, 10 pixels in from the right edge of the form's
                // bounds. Any failure is ignored so that base painting still runs.
                var image = Images.AddDialog_BackgroundSymbol;

                //Background symbol
                e.Graphics.DrawImage(image, Bounds.Width - image.Width - 10, 0);
            }
            catch (Exception)
            {
            }

            base.OnPaint(e);
        }

        private void _LogButton_Click(object sender, EventArgs e)
        {
            // The log window is opened modally, so this dialog waits until it closes.
            var logWindow = new LogWindow();
            logWindow.ShowDialog();
        }
    }
}
