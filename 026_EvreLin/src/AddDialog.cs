/*
 * Shows one reused dialog that lists the peers found by every loaded PeerManager and lets the user
 * pick one to add, leaving the choice in SelectedPeer. Each time the dialog becomes visible, it
 * clears the list and starts a background thread. That thread subscribes to each manager's
 * PeerFound and PeerDisappeared events and starts discovery. Those events are marshalled onto the
 * UI thread, where they insert or remove PeerListBoxItem entries, keeping peers of the same
 * runtime type together. A user close hides the form instead of disposing it, so GetInstance can
 * show the same object again with its Android naming table kept. Three UI timers drive an
 * eight-frame loading animation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Reflection;

using Utilities;
using Plugin;

namespace EvreLin
{
    public class AddDialog
        : Form
    {
        /// <summary>
        /// Milliseconds between animation frames; with eight frames, one full loop takes 1.6
        /// seconds.
        /// </summary>
        private static int _LoadingInterval = 200;

        /// <summary>
        /// How long, in milliseconds, the animation stays hidden after a stop tick before
        /// _StartLoadingTimer shows it again (90 s).
        /// </summary>
        private static int _StartLoadingInterval = 90000;
        /// <summary>
        /// How long, in milliseconds, the animation stays visible before _StopLoadingTimer hides it
        /// (30 s); the two timers restart each other, so the animation is shown for 30 s and hidden
        /// for 90 s.
        /// </summary>
        private static int _StopLoadingInterval = 30000;

        /// <summary>
        /// Delegate types used with Invoke so that discovery events raised on other threads run
        /// _AddItem and _RemoveItem on the UI thread.
        /// </summary>
        private delegate void AddItemCallback(EventArgs e);
        private delegate void RemoveItemCallback(EventArgs e);

        private System.ComponentModel.IContainer components = null;
        private Button _AddButton;
        private Button _ScanButton;
        private PeerListBox _PeerListBox;
        private Label _HeaderLabel;
        private Button _StopButton;
        private PictureBox _LoadingPictureBox;
        private PictureBox _BackGroundIconPictureBox;
        private Label _LoadingLabel;

        /// <summary>
        /// The one instance handed out by GetInstance; it survives user closes because FormClosing
        /// cancels them and hides the form.
        /// </summary>
        private static AddDialog _Instance;
        private bool _IsScanning;
        private int _LoadingCounter;
        private Timer _LoadingTimer;
        private Timer _StartLoadingTimer;
        private Timer _StopLoadingTimer;
        /// <summary>
        /// Result for the caller: reset to null on each show and set only by _AddButton_Click.
        /// </summary>
        public Peer SelectedPeer;
        /// <summary>
        /// Thread that subscribes to the managers and starts discovery; it sets this field to null
        /// when it finishes, so FormClosing only aborts it while it is still running.
        /// </summary>
        private System.Threading.Thread _ScanExistingPeerThread;
        /// <summary>
        /// Maps an Android base name to the IMEI-like suffixes seen for it, in first-seen order; a
        /// suffix's position in its list decides its numeric label in RefineAndroidName and is kept
        /// across shows.
        /// </summary>
        private Dictionary<string, List<string>> _AndroidNamingTable;
        /// <summary>
        /// Animation frames; a slot stays null when its resource fails to load.
        /// </summary>
        private Image[] _LoadingImages = new Image[8];

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddDialog));
            this._AddButton = new Button();
            this._ScanButton = new Button();
            this._HeaderLabel = new Label();
            this._PeerListBox = new PeerListBox();
            this._StopButton = new Button();
            this._LoadingPictureBox = new PictureBox();
            this._BackGroundIconPictureBox = new PictureBox();
            this._LoadingLabel = new Label();
            ((System.ComponentModel.ISupportInitialize)(this._LoadingPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._BackGroundIconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _AddButton
            // 
            resources.ApplyResources(this._AddButton, "_AddButton");
            this._AddButton.Name = "_AddButton";
            this._AddButton.UseVisualStyleBackColor = true;
            this._AddButton.Click += new EventHandler(this._AddButton_Click);
            // 
            // _ScanButton
            // 
            resources.ApplyResources(this._ScanButton, "_ScanButton");
            this._ScanButton.Name = "_ScanButton";
            this._ScanButton.UseVisualStyleBackColor = true;
            this._ScanButton.Click += new EventHandler(this._ScanButton_Click);
            // 
            // _HeaderLabel
            // 
            resources.ApplyResources(this._HeaderLabel, "_HeaderLabel");
            this._HeaderLabel.BackColor = Color.Transparent;
            this._HeaderLabel.ForeColor = Color.Black;
            this._HeaderLabel.Name = "_HeaderLabel";
            // 
            // _PeerListBox
            // 
            this._PeerListBox.DrawMode = DrawMode.OwnerDrawFixed;
            this._PeerListBox.FormattingEnabled = true;
            resources.ApplyResources(this._PeerListBox, "_PeerListBox");
            this._PeerListBox.Name = "_PeerListBox";
            this._PeerListBox.SelectedIndexChanged += new EventHandler(this._PeerListBox_SelectedIndexChanged);
            this._PeerListBox.DoubleClick += new EventHandler(this._PeerListBox_DoubleClick);
            // 
            // _StopButton
            // 
            resources.ApplyResources(this._StopButton, "_StopButton");
            this._StopButton.Name = "_StopButton";
            this._StopButton.UseVisualStyleBackColor = true;
            this._StopButton.Click += new EventHandler(this._StopButton_Click);
            // 
            // _LoadingPictureBox
            // 
            this._LoadingPictureBox.BackColor = Color.Transparent;
            resources.ApplyResources(this._LoadingPictureBox, "_LoadingPictureBox");
            this._LoadingPictureBox.Name = "_LoadingPictureBox";
            this._LoadingPictureBox.TabStop = false;
            // 
            // _BackGroundIconPictureBox
            // 
            this._BackGroundIconPictureBox.Image = Images.AddDialog_BackgroundSymbol;
            resources.ApplyResources(this._BackGroundIconPictureBox, "_BackGroundIconPictureBox");
            this._BackGroundIconPictureBox.Name = "_BackGroundIconPictureBox";
            this._BackGroundIconPictureBox.TabStop = false;
            // 
            // _LoadingLabel
            // 
            resources.ApplyResources(this._LoadingLabel, "_LoadingLabel");
            this._LoadingLabel.Name = "_LoadingLabel";
            // 
            // AddDialog
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.BackColor = Color.FromArgb(240, 240, 240);
            this.Controls.Add(this._LoadingLabel);
            this.Controls.Add(this._LoadingPictureBox);
            this.Controls.Add(this._StopButton);
            this.Controls.Add(this._HeaderLabel);
            this.Controls.Add(this._PeerListBox);
            this.Controls.Add(this._ScanButton);
            this.Controls.Add(this._AddButton);
            this.Controls.Add(this._BackGroundIconPictureBox);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddDialog";
            this.ShowInTaskbar = false;
            this.VisibleChanged += new EventHandler(this.AddDialog_Shown);
            this.FormClosing += new FormClosingEventHandler(this.AddDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this._LoadingPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._BackGroundIconPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Builds the controls, loads frames 01 to 08 into slots 0 to 7, and creates the three
        /// timers without starting any of them.
        /// </summary>
        public AddDialog()
        {
            InitializeComponent();
            _IsScanning = false;
            _StopLoadingTimer = new Timer();
            _StopLoadingTimer.Tick += new EventHandler(_StopLoadingTimer_Tick);
            _StopLoadingTimer.Interval = _StopLoadingInterval;
            for (int i = 1; i <= 8; i++)
            {
                try
                {
                    _LoadingImages[i-1] = (Image)(Images.ResourceManager.GetObject(DPIUtilities.SwitchDPI(String.Format("AddDialog_Loading_{0:00}", i))));
                }
                catch (Exception)
                {
                    // A frame that fails to load is logged and left null, and construction goes on
                    // with the remaining frames.
                    Log.WriteLog("MainWindow", Level.Error, MethodInfo.GetCurrentMethod().Name + ", failed to load image: " + String.Format("AddDialog_Loading_{0:00}", i));
                }
            }
            _LoadingCounter = 0;
            _LoadingTimer = new Timer();
            _LoadingTimer.Tick += new EventHandler(_LoadingCallback);
            _LoadingTimer.Interval = _LoadingInterval;
            _StartLoadingTimer = new Timer();
            _StartLoadingTimer.Interval = _StartLoadingInterval;
            _StartLoadingTimer.Tick += new EventHandler(_StartLoadingTimer_Tick);

            DPIUtilities.ScaleControl(this);
            // The owner-drawn list uses fixed-height rows, so ItemHeight is scaled here along with
            // the rest of the form.
            _PeerListBox.ItemHeight = DPIUtilities.ScaleY(_PeerListBox.ItemHeight);

            _AndroidNamingTable = new Dictionary<string, List<string>>();
        }

        public static AddDialog GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new AddDialog();
            }
            return _Instance;
        }

        /// <summary>
        /// Wired to VisibleChanged, so it runs on both hide and show; the hide case returns at
        /// once, while every show resets the list, selection and SelectedPeer and starts the
        /// animation and the discovery thread.
        /// </summary>
        private void AddDialog_Shown(object sender, EventArgs e)
        {
            if (!this.Visible)
            {
                return;
            }
            _PeerListBox.Items.Clear();
            _IsScanning = true;
            _AddButton.Enabled = false;
            // Start a new thread for background
            _ScanExistingPeerThread = new System.Threading.Thread(_ScanExistingPeer);
            // A background thread does not keep the process alive if the application exits during
            // the scan.
            _ScanExistingPeerThread.IsBackground = true;
            _LoadingTimer.Start();
            _LoadingPictureBox.Visible = true;
            _LoadingLabel.Visible = true;
            SelectedPeer = null;
            _ScanExistingPeerThread.Start();
        }

        /// <summary>
        /// Subscribes before starting discovery on each manager, so a PeerFound raised right away
        /// is not missed; each show adds these handlers again, and the user-close path in
        /// FormClosing removes them.
        /// </summary>
        private void _ScanExistingPeer()
        {
            foreach (PeerManager pm in PeerManagerLoader.PeerManagers)
            {
                pm.PeerFound += new EventHandler(PeerFound);
                pm.PeerDisappeared += new EventHandler(PeerDisappeared);
                pm.StartDiscover();
            }
            _ScanExistingPeerThread = null;
        }

        private void PeerFound(object sender, EventArgs e)
        {
            try
            {
                // May be called on a discovery thread; Invoke blocks that thread until _AddItem
                // has run on the UI thread.
                if (_PeerListBox.InvokeRequired)
                {
                    AddItemCallback t = new AddItemCallback(_AddItem);
                    this.Invoke(t, new object[] { e });
                }
                else
                {
                    _AddItem(e);
                }
            }
            catch (Exception)
            {
                // suppress exception, it will be likely happened if the window is closed
                // while peer is still be fount
            }
        }

        private void _AddItem(EventArgs e)
        {
            PeerEventArgs arg = (PeerEventArgs)e;
            PeerListBoxItem item = new PeerListBoxItem(arg.peer);
            // Peers that are already paired are never listed.
            if (arg.peer.GetPaired() == Plugin.Paired.PAIRED)
            {
                return;
            }
            // The Android devie: Carbon, remain the "Galaxy Nexus" or "Nexus S" or "HTC One X"
            // The others, give them a unique ID, if their IMEI are different, add the index as suffix.
            if (PeerType.Android == arg.peer.GetPeerType())
            {
                RefineAndroidName(arg.peer);
            }
            // A new entry goes right after the last DEVICE item whose peer has the same runtime
            // type, otherwise at the end; e.g. with [A1, B1], where the new A2 has A1's type, A2
            // is inserted at index 1, giving [A1, A2, B1].
            PeerListBoxItem itemOfSameType = null;
            int currenPlace = -1;
            // The loop keeps overwriting its match, so the last item of that type wins and the new
            // item lands after the whole group.
            foreach (PeerListBoxItem existingItem in _PeerListBox.Items)
            {
                if (existingItem.type == PeerListBoxItemType.DEVICE &&
                    existingItem.GetPeer().GetType() == arg.peer.GetType())
                {
                    itemOfSameType = existingItem;
                }
            }
            if (itemOfSameType == null)
            {
                currenPlace = _PeerListBox.Items.Count;
                _PeerListBox.Items.Add(item);
            }
            else
            {
                currenPlace = _PeerListBox.Items.IndexOf(itemOfSameType) + 1;
                _PeerListBox.Items.Insert(currenPlace, item);
            }
            // The first item listed is selected; later Android and Google peers take the selection
            // at their new index, while other types leave the selection where it is.
            if (_PeerListBox.Items.Count == 1)
            {
                _PeerListBox.SelectedIndex = 0;
            }
            else if (PeerType.Android == arg.peer.GetPeerType())
            {
                _PeerListBox.SelectedIndex = currenPlace;
            }
            else if (PeerType.Google == arg.peer.GetPeerType())
            {
                _PeerListBox.SelectedIndex = currenPlace;
            }
        }

        private void PeerDisappeared(object sender, EventArgs e)
        {
            try
            {
                // Same marshalling as PeerFound, for removals.
                if (_PeerListBox.InvokeRequired)
                {
                    RemoveItemCallback t = new RemoveItemCallback(_RemoveItem);
                    this.Invoke(t, new object[] { e });
                }
                else
                {
                    _RemoveItem(e);
                }
            }
            catch (Exception)
            {
                // suppress exception, it will be likely happened if the window is closed
                // while peer is still be fount
            }
        }

        /// <summary>
        /// Removes the first DEVICE item whose peer has the same type and is Equal to the departing
        /// peer; index ends as that item's former position, or as the item count when nothing
        /// matched.
        /// </summary>
        private void _RemoveItem(EventArgs e)
        {
            PeerEventArgs arg = (PeerEventArgs)e;
            int index = 0;
            foreach (PeerListBoxItem item in _PeerListBox.Items)
            {
                if (item.type == PeerListBoxItemType.DEVICE &&
                    item.GetPeer().GetType() == arg.peer.GetType() &&
                    item.GetPeer().Equals(arg.peer))
                {
                    _PeerListBox.Items.Remove(item);
                    break;
                }
                index++;
            }
            _PeerListBox.Refresh();
            // If nothing is selected now, select the item that moved into the freed slot, or else
            // the new last item; e.g. removing index 2 of three items leaves two, so index 1 is
            // selected.
            if (_PeerListBox.SelectedIndex < 0)
            {
                if (index < _PeerListBox.Items.Count)
                {                    
                    _PeerListBox.SelectedIndex = index;
                }
                else if( _PeerListBox.Items.Count > 0 )
                {
                    _PeerListBox.SelectedIndex = _PeerListBox.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Reached only with a selection, because the button is enabled only when SelectedIndex is
        /// not -1 and the double-click handler checks the same; SelectedPeer is set before Close,
        /// so it is already in place when the closing handler runs.
        /// </summary>
        private void _AddButton_Click(object sender, EventArgs e)
        {
            this.Visible = false;
            PeerListBoxItem item = (PeerListBoxItem)_PeerListBox.SelectedItem;
            Peer peer = item.GetPeer();
            SelectedPeer = peer;
            this.Close();
        }

        /// <summary>
        /// Turns a user close into a hide so the single instance stays usable: discovery stops, the
        /// handlers are removed, the close is cancelled, and the animation and any running
        /// subscribe thread are stopped. Any other close reason, such as application shutdown, is
        /// let through.
        /// </summary>
        private void AddDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // if the closing is initialted by user
            if (e.CloseReason == CloseReason.UserClosing)
            {
                _IsScanning = false;
                foreach (PeerManager pm in PeerManagerLoader.PeerManagers)
                {
                    pm.StopDiscover();
                    // Removing a newly built delegate works because delegates compare equal by
                    // target and method, so this detaches the handlers added in _ScanExistingPeer.
                    pm.PeerFound -= new EventHandler(PeerFound);
                    pm.PeerDisappeared -= new EventHandler(PeerDisappeared);
                }
                e.Cancel = true;
                this.Hide();
                // Mono gives the forms that a modal dialog disabled back only when it closes, and
                // this one only hides.
                foreach (Form form in Application.OpenForms)
                {
                    if (form != this)
                    {
                        form.Enabled = true;
                    }
                }
                _LoadingTimer.Stop();
                if ( (_ScanExistingPeerThread != null) && (_ScanExistingPeerThread.IsAlive) )
                {
                    _ScanExistingPeerThread.Abort();
                }
            }
            // Or just the main window would like to terminate the application.
            // Therefore, do not cancel the close
            else
            {
                e.Cancel = false;
            }
        }

        /// <summary>
        /// Rescan: clears the list and restarts discovery on managers that were already subscribed
        /// when the dialog was shown; each click creates its own 30 s timer, and its tick hides the
        /// animation and begins the hidden/shown cycle.
        /// </summary>
        private void _ScanButton_Click(object sender, EventArgs e)
        {
            _PeerListBox.Items.Clear();
            _IsScanning = true;
            _AddButton.Enabled = false;
            foreach (PeerManager pm in PeerManagerLoader.PeerManagers)
            {
                pm.StartDiscover();
            }
            Timer timer = new Timer();
            timer.Tick += new EventHandler(_StopLoadingTimer_Tick);
            timer.Interval = 30*1000; // 30 secs
            timer.Start();
        }

        /// <summary>
        /// Handles both the per-click timer and _StopLoadingTimer; stopping the sender makes either
        /// timer fire once, and starting _StartLoadingTimer brings the animation back after 90 s.
        /// </summary>
        private void _StopLoadingTimer_Tick(object sender, EventArgs e)
        {
            _IsScanning = false;
            Timer t = (Timer)sender;
            t.Stop();
            _LoadingTimer.Stop();
            _LoadingPictureBox.Visible = false;
            _LoadingLabel.Visible = false;
            _StartLoadingTimer.Start();
        }

        /// <summary>
        /// Shows the animation again on top of the other controls and arms _StopLoadingTimer to
        /// hide it after 30 s, which continues the cycle.
        /// </summary>
        private void _StartLoadingTimer_Tick(object sender, EventArgs e)
        {
            Timer t = (Timer)sender;
            t.Stop();
            _IsScanning = false;
            _LoadingTimer.Start();
            _LoadingPictureBox.Visible = true;
            _LoadingLabel.Visible = true;
            _LoadingPictureBox.BringToFront();
            _StopLoadingTimer.Start();
        }

        /// <summary>
        /// Shows frame _LoadingCounter and advances it modulo 8, so frames run 0 to 7 and wrap; a
        /// null slot shows an empty picture for one 200 ms step.
        /// </summary>
        private void _LoadingCallback(object sender, EventArgs e)
        {
            _LoadingPictureBox.Image = _LoadingImages[_LoadingCounter];
            _LoadingCounter++;
            _LoadingCounter %= 8;
        }

        /// <summary>
        /// Keeps Add enabled exactly when a row is selected, which _AddButton_Click relies on to
        /// find a selected item.
        /// </summary>
        private void _PeerListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_PeerListBox.SelectedIndex != -1)
            {
                _AddButton.Enabled = true;
            }
            else
            {
                _AddButton.Enabled = false;
            }
        }

        /// <summary>
        /// Stops discovery but keeps the event subscriptions, the listed peers and the animation
        /// timers.
        /// </summary>
        private void _StopButton_Click(object sender, EventArgs e)
        {
            _IsScanning = false;
            foreach (PeerManager pm in PeerManagerLoader.PeerManagers)
            {
                pm.StopDiscover();
            }
        }

        /// <summary>
        /// Double-clicking a row acts like pressing Add, but only when a row is selected.
        /// </summary>
        private void _PeerListBox_DoubleClick(object sender, EventArgs e)
        {
            if (_PeerListBox.SelectedIndex != -1)
            {
                _AddButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Renames Android peers whose name ends in an IMEI-like part: the name needs at least two
        /// space-separated parts, and the last part must have 15 or more characters that
        /// Convert.ToUInt64 accepts. Any other name, including a digit string too large for UInt64,
        /// is left unchanged.
        /// </summary>
        private void RefineAndroidName(Peer peer)
        {
            try
            {
                String[] names = peer.GetName().Split(new char[] { ' ' });
                // case: Aster, might not contain the end ID, e.x. Galaxy S3
                if (names.Length < 2)
                {
                    return;
                }

                // case: Aster, might not contain the end ID, e.x. HTC One X
                if (names[names.Length - 1].Length < 15)
                {
                    return;
                }

                // if the pass of the end of name is not a string of number,
                // it could not be a IMEI partial data
                try
                {
                    UInt64 n = Convert.ToUInt64(names[names.Length - 1]);
                }
                catch
                {
                    return;
                }

                int index = 0;
                // joining the devie name
                StringBuilder sbDeviceName = new StringBuilder();
                // Rejoins every part except the last with single spaces; e.g. "Nexus S
                // 123456789012345" has three parts, so the loop appends "Nexus " and stops at
                // index 1, then "S" is appended, giving "Nexus S".
                for (; index < names.Length - 2; index++)
                {
                    sbDeviceName.Append(names[index]).Append(' ');
                }
                sbDeviceName.Append(names[index]); // skip the last space
                string name = sbDeviceName.ToString();

                // the IMEI digits at the end of the name
                string IMEI = names[names.Length - 1];

                // Returning name
                StringBuilder sbReturning = new StringBuilder();

                // Creates and stores an empty suffix list the first time a base name is seen.
                List<String> IMEIs = null;
                if (!(_AndroidNamingTable.ContainsKey(name)) ||
                    (!(_AndroidNamingTable.TryGetValue(name, out IMEIs))))
                {
                    IMEIs = new List<string>();
                    _AndroidNamingTable[name] = IMEIs;
                }
                // A suffix already seen keeps its position; a new one is appended and takes the
                // last position.
                index = IMEIs.FindIndex((String lstStr) => { return IMEI.Equals(lstStr); });
                if (index < 0)
                {
                    IMEIs.Add(IMEI);
                    index = IMEIs.Count - 1;
                }
                // IndexOf(IMEIs[0]) is always 0, so only the first suffix seen for a base name
                // gets the bare name; later ones get their position appended, e.g. a second device
                // becomes "Nexus S 1".
                if (index <= IMEIs.IndexOf(IMEIs[0]))
                {
                    sbReturning.Append(name);
                }
                else
                {
                    sbReturning.Append(name).Append(" ").Append(index);
                }

                Log.WriteLog("AddDeviceDialog", Level.Error, MethodInfo.GetCurrentMethod().Name + ", from " + peer.GetName() + " to " + sbReturning.ToString());
                peer.SetName(sbReturning.ToString());
            }
            catch (Exception exp)
            {
                // Failures are logged, including any inner exception, instead of being passed on
                // to _AddItem.
                Log.WriteLog("AddDeviceDialog", Level.Error, MethodInfo.GetCurrentMethod().Name + ", has Exception: " + exp.Message + "\r\nStackTrace: " + exp.StackTrace + "\r\nInnerException: " + (exp.InnerException != null?exp.InnerException.Message:"NONE") +  "\r\nInnerStackTrace: " + (exp.InnerException != null?exp.InnerException.StackTrace:"NONE"));
            }
        }
    }
}
