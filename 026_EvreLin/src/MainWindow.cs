using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EXControls;
using Plugin;
using Utilities;

namespace EvreLin
{
    /// <summary>
    /// The main window: the sync profiles of every plug-in on the left, the selected profile's
    /// configuration panel beside them, the task queue below and the buttons on top. There is one
    /// per process; building it loads the plug-ins beside the program and starts the task runner.
    /// </summary>
    public class MainWindow : Form
    {
        private static MainWindow _Instance;

        private bool _IsAutoStartup;
        private ArrayList _ProfileUIManagers = new ArrayList();

        // The task runner: one task at a time, on its own thread.
        private Thread _TaskThread;
        private AutoResetEvent _TaskArrived = new AutoResetEvent(false);
        private ManualResetEvent _TaskFinished = new ManualResetEvent(false);
        private ProfileTask _RunningTask;
        private bool _RunningTaskFailed;

        private int _TrayIconFrame = 1;

        #region UI Controls

        private System.ComponentModel.IContainer components;
        private Panel _TopPanel;
        private PictureBox _LogoPictureBox;
        private ImageButton _AddButton;
        private ImageButton _DeleteButton;
        private ImageButton _SyncButton;
        private ImageButton _SettingButton;
        private ImageButton _HelpButton;
        private ToolTip _ToolTip;
        internal ProfileListBox _ProfileListBox;
        private PictureBox _SplitterPictureBox;
        private Panel _ConfigurationPanel;
        internal EXListView _TaskListView;
        private EXColumnHeader _TaskProfileColumn;
        private EXColumnHeader _TaskStatusColumn;
        private ImageList _TaskRowHeight;
        private NotifyIcon _TrayIcon;
        private System.Windows.Forms.Timer _TrayIconTimer;
        private System.Windows.Forms.Timer _ScheduleTimer;

        #endregion UI Controls

        /// <summary>
        /// True once the main window is built, its plug-ins loaded and its handle made, so that a
        /// second copy's request to show the window can be carried out.
        /// </summary>
        public static bool IsInitDone { get; private set; }

        public static MainWindow GetInstance()
        {
            return GetInstance(false);
        }

        /// <summary>
        /// The first call builds the window; isAutoStartup tells whether the program was started
        /// at logon with no window to show.
        /// </summary>
        public static MainWindow GetInstance(bool isAutoStartup)
        {
            if (_Instance == null)
            {
                new MainWindow(isAutoStartup, Application.StartupPath);
            }
            return _Instance;
        }

        /// <summary>
        /// The window that the user sees: the first-run window while there is no profile, this
        /// window otherwise.
        /// </summary>
        public Form ShowTarget
        {
            get
            {
                if (_ProfileListBox.Items.Count == 0)
                {
                    return FirstRunWindow.GetInstance();
                }
                return this;
            }
        }

        internal MainWindow(bool isAutoStartup, string pluginFolder)
        {
            // Set first: a plug-in or a second copy may ask for the instance while it is built.
            _Instance = this;
            _IsAutoStartup = isAutoStartup;
            InitializeComponent();
            DPIUtilities.ScaleControl(this);
            _ProfileListBox.ItemHeight = DPIUtilities.ScaleY(90);
            // The handle lets plug-in threads and the IPC channel reach this thread through
            // BeginInvoke, even while no window is shown.
            CreateHandle();

            LoadPlugins(pluginFolder);
            foreach (ProfileManager pm in ProfileManagerLoader.ProfileManagers)
            {
                pm.ProfileAdded += new EventHandler(_ProfileManager_ProfileAdded);
                pm.ProfileRemoved += new EventHandler(_ProfileManager_ProfileRemoved);
                pm.NotifyProfileChanged += new EventHandler(_ProfileManager_NotifyProfileChanged);
            }
            _AddNewProfileUIs();
            if (_ProfileListBox.Items.Count > 0)
            {
                _ProfileListBox.SelectedIndex = 0;
            }
            _UpdateButtons();

            ProfileTaskQueue queue = ProfileTaskQueue.GetInstance();
            queue.TaskAdded += new EventHandler(_Queue_TaskAdded);
            queue.TaskRemoved += new EventHandler(_Queue_TaskRemoved);
            queue.WaitingTaskCancelled += new EventHandler(_Queue_WaitingTaskCancelled);
            foreach (ProfileTask task in queue.Tasks)
            {
                _AddTaskRow(task);
            }
            _TaskThread = new Thread(new ThreadStart(_RunTasks));
            _TaskThread.IsBackground = true;
            _TaskThread.Start();

            FirstRunWindow.GetInstance().FormClosing += new FormClosingEventHandler(_ShowTarget_FormClosing);
            Application.ApplicationExit += new EventHandler(_Application_ApplicationExit);
            IsInitDone = true;
        }

        #region Plug-ins

        /// <summary>
        /// Loads the plug-in assemblies in the folder: every peer manager first, then every profile
        /// manager (they subscribe to the peer managers already loaded), then every profile UI
        /// manager through its static GetInstance. A file that fails to load is logged and skipped.
        /// The test assemblies that the build puts beside the program are no plug-ins.
        /// </summary>
        private void LoadPlugins(string folder)
        {
            ArrayList files = new ArrayList();
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                if (!file.EndsWith(".Tests.dll", StringComparison.OrdinalIgnoreCase))
                {
                    files.Add(file);
                }
            }
            foreach (string file in files)
            {
                if (PeerManagerLoader.GetPeerManagerInstance(file) != null)
                {
                    Log.WriteLog("MainWindow", Level.INFO, "peer manager loaded from " + file);
                }
            }
            foreach (string file in files)
            {
                if (ProfileManagerLoader.GetProfileManagerInstance(file) != null)
                {
                    Log.WriteLog("MainWindow", Level.INFO, "profile manager loaded from " + file);
                }
            }
            foreach (string file in files)
            {
                try
                {
                    foreach (Type type in Assembly.LoadFile(file).GetTypes())
                    {
                        if (type.IsClass && !type.IsAbstract && typeof(ProfileUIManager).IsAssignableFrom(type))
                        {
                            MethodInfo getInstance = type.GetMethod("GetInstance", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                            ProfileUIManager manager = (ProfileUIManager)getInstance.Invoke(null, null);
                            if (manager != null && !_ProfileUIManagers.Contains(manager))
                            {
                                _ProfileUIManagers.Add(manager);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Exception cause = ex.InnerException != null ? ex.InnerException : ex;
                    Log.WriteLog("MainWindow", Level.Error, "profile UI manager not loaded from " + file + ": " + cause.Message);
                }
            }
        }

        #endregion Plug-ins

        #region Profile list

        private void _AddNewProfileUIs()
        {
            foreach (ProfileUIManager manager in _ProfileUIManagers)
            {
                foreach (ProfileUI ui in manager.GetProfileUIs())
                {
                    _AddProfileUI(ui);
                }
            }
        }

        private void _AddProfileUI(ProfileUI ui)
        {
            if (ui != null && _FindItem(ui, null) == null)
            {
                _ProfileListBox.Items.Add(new ProfileListBoxItem(ui));
            }
        }

        /// <summary>
        /// The list item of the profile UI, or failing that of the profile; null when none.
        /// </summary>
        private ProfileListBoxItem _FindItem(ProfileUI ui, Profile profile)
        {
            foreach (ProfileListBoxItem item in _ProfileListBox.Items)
            {
                if (item.GetProfileUI() == ui || (profile != null && profile.Equals(item.GetProfile())))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Plug-ins tell of a profile by ProfileUIEventArgs or ProfileEventArgs. The UI of a
        /// ProfileUIEventArgs may be null: a plug-in sends that to end a deletion that found
        /// nothing to remove.
        /// </summary>
        private ProfileListBoxItem _FindItem(EventArgs e)
        {
            ProfileUIEventArgs uiArgs = e as ProfileUIEventArgs;
            if (uiArgs != null)
            {
                return uiArgs.ProfileUI == null ? null : _FindItem(uiArgs.ProfileUI, null);
            }
            ProfileEventArgs profileArgs = e as ProfileEventArgs;
            return profileArgs == null ? null : _FindItem(null, profileArgs.profile);
        }

        private void _OnUIThread(MethodInvoker method)
        {
            if (InvokeRequired)
            {
                BeginInvoke(method);
            }
            else
            {
                method();
            }
        }

        private void _ProfileManager_ProfileAdded(object sender, EventArgs e)
        {
            _OnUIThread(delegate
            {
                ProfileUIEventArgs uiArgs = e as ProfileUIEventArgs;
                if (uiArgs != null && uiArgs.ProfileUI != null)
                {
                    _AddProfileUI(uiArgs.ProfileUI);
                }
                else
                {
                    // The plug-in's UI manager holds the new profile's UI.
                    _AddNewProfileUIs();
                }
                if (_ProfileListBox.SelectedIndex < 0 && _ProfileListBox.Items.Count > 0)
                {
                    _ProfileListBox.SelectedIndex = _ProfileListBox.Items.Count - 1;
                }
                _UpdateShowTarget();
            });
        }

        private void _ProfileManager_ProfileRemoved(object sender, EventArgs e)
        {
            _OnUIThread(delegate
            {
                ProfileListBoxItem item = _FindItem(e);
                if (item != null)
                {
                    _ProfileListBox.Items.Remove(item);
                    if (_ProfileListBox.SelectedIndex < 0 && _ProfileListBox.Items.Count > 0)
                    {
                        _ProfileListBox.SelectedIndex = 0;
                    }
                    _ShowConfigurationPanel();
                }
                // The deletion asked for by the Delete button has ended.
                Enabled = true;
                Cursor = Cursors.Default;
                _UpdateShowTarget();
            });
        }

        private void _ProfileManager_NotifyProfileChanged(object sender, EventArgs e)
        {
            _OnUIThread(delegate
            {
                _ProfileListBox.Invalidate();
            });
        }

        private void _ProfileListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            _SaveConfiguration();
            _ShowConfigurationPanel();
        }

        private void _ShowConfigurationPanel()
        {
            _ConfigurationPanel.Controls.Clear();
            ProfileListBoxItem item = (ProfileListBoxItem)_ProfileListBox.SelectedItem;
            if (item != null)
            {
                ProfileConfigurationPanel panel = item.GetProfileUI().GetProfileConfigurationPanel();
                if (panel != null)
                {
                    panel.Dock = DockStyle.Fill;
                    _ConfigurationPanel.Controls.Add(panel);
                }
            }
            _UpdateButtons();
        }

        /// <summary>
        /// Saves the configuration panel on show, unless its profile is being synchronized.
        /// </summary>
        private void _SaveConfiguration()
        {
            if (_ConfigurationPanel.Controls.Count == 0)
            {
                return;
            }
            ProfileTask running = _RunningTask;
            ProfileConfigurationPanel panel = (ProfileConfigurationPanel)_ConfigurationPanel.Controls[0];
            foreach (ProfileListBoxItem item in _ProfileListBox.Items)
            {
                if (item.GetProfileUI().GetProfileConfigurationPanel() == panel)
                {
                    if (running == null || !running.Profile.Equals(item.GetProfile()))
                    {
                        panel.Save();
                    }
                    return;
                }
            }
        }

        private void _UpdateButtons()
        {
            bool selected = _ProfileListBox.SelectedIndex >= 0;
            _DeleteButton.Enabled = selected;
            _SyncButton.Enabled = selected;
        }

        /// <summary>
        /// Swaps the first-run window and this one when the last profile goes or the first comes,
        /// if the user sees one of them.
        /// </summary>
        private void _UpdateShowTarget()
        {
            Form target = ShowTarget;
            Form other = (target == this) ? (Form)FirstRunWindow.GetInstance() : this;
            if (other.Visible)
            {
                other.Hide();
                // Under Mono a modal dialog can leave a hidden window disabled when it closes.
                target.Enabled = true;
                target.Show();
                target.BringToFront();
            }
        }

        #endregion Profile list

        #region Buttons

        private void _AddButton_Click(object sender, EventArgs e)
        {
            AddDialog dlg = AddDialog.GetInstance();
            if (dlg.Visible)
            {
                dlg.BringToFront();
                return;
            }
            dlg.ShowDialog(this);
            // The peer's manager makes the new profile, which comes back through ProfileAdded.
            if (dlg.SelectedPeer != null)
            {
                dlg.SelectedPeer.GetPeerManager().AddPeer(dlg.SelectedPeer);
            }
        }

        private void _DeleteButton_Click(object sender, EventArgs e)
        {
            ProfileListBoxItem item = (ProfileListBoxItem)_ProfileListBox.SelectedItem;
            if (item == null)
            {
                return;
            }
            if (MessageBox.Show(this, StringTable.EvreLin_MainWindow_SureDeleteProfile, StringTable.EvreLin_MainWindow_DeleteProfile, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }
            // The window waits for the plug-in's ProfileRemoved, which may come from another thread.
            Enabled = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                Profile profile = item.GetProfile();
                profile.GetProfileManager().Delete(profile);
            }
            catch (Exception ex)
            {
                Log.WriteLog("MainWindow", Level.Error, "delete failed: " + ex.Message);
                Enabled = true;
                Cursor = Cursors.Default;
            }
        }

        private void _SyncButton_Click(object sender, EventArgs e)
        {
            ProfileListBoxItem item = (ProfileListBoxItem)_ProfileListBox.SelectedItem;
            if (item == null)
            {
                return;
            }
            _SaveConfiguration();
            Profile profile = item.GetProfile();
            ProfileTaskQueue queue = ProfileTaskQueue.GetInstance();
            if (queue.AddTask(profile, null, false, true))
            {
                return;
            }
            // The profile has a task already: a running one may be cancelled.
            foreach (ProfileTask task in queue.Tasks)
            {
                if (!task.Profile.Equals(profile))
                {
                    continue;
                }
                if (task.Status == ProfileTaskStatus.SYNCHRONIZING)
                {
                    if (MessageBox.Show(this, StringTable.EvreLin_SyncProgressWindow_CancelConfirmDescription, StringTable.EvreLin_SyncProgressWindow_CancelConfirmTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        task.Status = ProfileTaskStatus.TRYCANCEL;
                        _ShowTaskStatus(task, 0, StringTable.EvreLin_SyncProgressWindow_NowCancelling);
                        profile.GetProfileManager().CancelSync(profile);
                    }
                    return;
                }
                if (task.Status == ProfileTaskStatus.WAITING || task.Status == ProfileTaskStatus.TRYCANCEL)
                {
                    MessageBox.Show(this, StringTable.EvreLin_MainWindow_MoreThanOneTask, StringTable.EvreLin_MainWindow_ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
        }

        private void _SettingButton_Click(object sender, EventArgs e)
        {
            ShowSettings();
        }

        /// <summary>
        /// Shows the settings dialog with the saved settings and the PIM applications found on
        /// this computer, and saves what it shows when the user confirms.
        /// </summary>
        internal void ShowSettings()
        {
            SettingDialog dlg = SettingDialog.GetInstance();
            if (dlg.Visible)
            {
                dlg.BringToFront();
                return;
            }
            if (dlg.Tag == null)
            {
                dlg.Tag = "PIM applications listed";
                if (ApplicationChecker.IsPIMInstalled())
                {
                    dlg.AddAlririoPIMToPIMApplicationList();
                }
                if (ApplicationChecker.IsOutlookInstalled())
                {
                    dlg.AddOutlookToPIMApplicationList();
                }
            }
            dlg.AutoStartup = GlobalSetting.AutoStartup;
            dlg.ShowPreview = GlobalSetting.ShowPreview;
            dlg.PIMApplication = GlobalSetting.PIMApplication;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                GlobalSetting.AutoStartup = dlg.AutoStartup;
                GlobalSetting.ShowPreview = dlg.ShowPreview;
                GlobalSetting.PIMApplication = dlg.PIMApplication;
            }
        }

        private void _HelpButton_Click(object sender, EventArgs e)
        {
            EvreLinAboutBox box = EvreLinAboutBox.GetInstance();
            if (box.Visible)
            {
                box.BringToFront();
                return;
            }
            box.ShowDialog(this);
            // The box only hides, and Mono gives the window that a modal dialog disabled back
            // only when the dialog closes.
            Enabled = true;
        }

        #endregion Buttons

        #region Task list and runner

        private void _Queue_TaskAdded(object sender, EventArgs e)
        {
            ProfileTask task = ((ProfileTaskEventArgs)e).Task;
            _OnUIThread(delegate
            {
                // A profile's finished tasks leave the list when it is queued again.
                ProfileTaskQueue queue = ProfileTaskQueue.GetInstance();
                foreach (ProfileTask old in queue.Tasks)
                {
                    if (old != task && old.Profile.Equals(task.Profile) && _IsFinished(old))
                    {
                        queue.RemoveTask(old);
                    }
                }
                _AddTaskRow(task);
            });
            _TaskArrived.Set();
        }

        private void _Queue_TaskRemoved(object sender, EventArgs e)
        {
            ProfileTask task = ((ProfileTaskEventArgs)e).Task;
            _OnUIThread(delegate
            {
                EXListViewItem item = _FindTaskRow(task);
                if (item != null)
                {
                    _TaskListView.Items.Remove(item);
                }
            });
        }

        /// <summary>
        /// A cancelled waiting task leaves the queue, and its row the list.
        /// </summary>
        private void _Queue_WaitingTaskCancelled(object sender, EventArgs e)
        {
            ProfileTask task = ((ProfileTaskEventArgs)e).Task;
            _OnUIThread(delegate
            {
                ProfileTaskQueue.GetInstance().RemoveTask(task);
            });
        }

        private static bool _IsFinished(ProfileTask task)
        {
            return task.Status == ProfileTaskStatus.COMPLETE || task.Status == ProfileTaskStatus.CANCELED || task.Status == ProfileTaskStatus.FAILED;
        }

        private EXListViewItem _FindTaskRow(ProfileTask task)
        {
            foreach (EXListViewItem item in _TaskListView.Items)
            {
                if (item.Tag == task)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A row of two cells: the profile (TaskProfilePanel) and the status (TaskStatusPanel).
        /// Tasks queued as not visible get no row.
        /// </summary>
        private void _AddTaskRow(ProfileTask task)
        {
            if (!task.Visible || _FindTaskRow(task) != null)
            {
                return;
            }
            EXListViewItem item = new EXListViewItem();
            item.Tag = task;
            EXControlListViewSubItem profileCell = new EXControlListViewSubItem();
            EXControlListViewSubItem statusCell = new EXControlListViewSubItem();
            item.SubItems[0] = profileCell;
            item.SubItems.Add(statusCell);
            _TaskListView.Items.Add(item);

            TaskProfilePanel profilePanel = new TaskProfilePanel(_TaskListView, item);
            profilePanel.SetName(task.Profile.GetName());
            profilePanel.SetDescription(task.Profile.GetShortContentDescription());
            _TaskListView.AddControlToSubItem(profilePanel, profileCell);
            TaskStatusPanel statusPanel = new TaskStatusPanel(_TaskListView, item);
            statusPanel.SetStatus(task.Status, 0);
            _TaskListView.AddControlToSubItem(statusPanel, statusCell);
            _TaskListView.Invalidate();
        }

        /// <summary>
        /// Shows the task's status, and the progress while it runs; a description replaces the
        /// profile's own when given. Callable from any thread; a running state posted before the
        /// task ended is not shown over its end.
        /// </summary>
        private void _ShowTaskStatus(ProfileTask task, int progress, string description)
        {
            ProfileTaskStatus status = task.Status == ProfileTaskStatus.TRYCANCEL ? ProfileTaskStatus.SYNCHRONIZING : task.Status;
            progress = Math.Max(0, Math.Min(100, progress));
            _OnUIThread(delegate
            {
                EXListViewItem item = _FindTaskRow(task);
                if (item == null || (_IsFinished(task) && status != task.Status))
                {
                    return;
                }
                EXControlListViewSubItem statusCell = (EXControlListViewSubItem)item.SubItems[1];
                ((TaskStatusPanel)statusCell.MyControl).SetStatus(status, progress);
                if (description != null)
                {
                    EXControlListViewSubItem profileCell = (EXControlListViewSubItem)item.SubItems[0];
                    ((TaskProfilePanel)profileCell.MyControl).SetDescription(description);
                }
            });
        }

        private void _RunTasks()
        {
            while (true)
            {
                ProfileTask next = null;
                foreach (ProfileTask task in ProfileTaskQueue.GetInstance().Tasks)
                {
                    if (task.Status == ProfileTaskStatus.WAITING)
                    {
                        next = task;
                        break;
                    }
                }
                if (next == null)
                {
                    _TaskArrived.WaitOne();
                }
                else
                {
                    _RunTask(next);
                }
            }
        }

        /// <summary>
        /// Runs one task through its profile manager and waits for the end that the progress
        /// report tells (DONE or CANCELLED). With ShowPreview on, a manager that can preview asks
        /// the user first, on the UI thread; declining cancels the task.
        /// </summary>
        private void _RunTask(ProfileTask task)
        {
            Profile profile = task.Profile;
            ProfileOptions options = task.Options;
            _RunningTaskFailed = false;
            _RunningTask = task;
            task.Status = ProfileTaskStatus.SYNCHRONIZING;
            _ShowTaskStatus(task, 0, StringTable.EvreLin_SyncProgressWindow_Synchronizing);
            _SetPanelEnable(profile, false);
            try
            {
                ProfileManager manager = profile.GetProfileManager();
                IPreviewProfileManager preview = manager as IPreviewProfileManager;
                if (GlobalSetting.ShowPreview && preview != null)
                {
                    bool accepted = (bool)Invoke(new Func<bool>(delegate { return preview.GeneratePreview(profile, out options); }));
                    if (!accepted)
                    {
                        _FinishTask(task, ProfileTaskStatus.CANCELED);
                        return;
                    }
                }
                _TaskFinished.Reset();
                if (!manager.Sync(profile, options, new ProgressReport(_ProgressReport), new ConflictHandle(_ConflictHandle), new ErrorReport(_ErrorReport)))
                {
                    _FinishTask(task, ProfileTaskStatus.FAILED);
                    return;
                }
                _TaskFinished.WaitOne();
            }
            catch (Exception ex)
            {
                Log.WriteLog("MainWindow", Level.Error, "sync of " + profile.GetName() + " failed: " + ex.Message);
                _FinishTask(task, ProfileTaskStatus.FAILED);
            }
        }

        private void _FinishTask(ProfileTask task, ProfileTaskStatus status)
        {
            task.Status = status;
            _RunningTask = null;
            string description = StringTable.EvreLin_SyncProgressWindow_SynchronizeComplete;
            if (status == ProfileTaskStatus.CANCELED)
            {
                description = StringTable.EvreLin_SyncProgressWindow_SynchronizeCancelled;
            }
            else if (status == ProfileTaskStatus.FAILED)
            {
                description = StringTable.EvreLin_SyncProgressWindow_SyncFailed;
            }
            if (status == ProfileTaskStatus.CANCELED)
            {
                // A schedule counts from the cancelled run too.
                task.Profile.SetLastSyncTimeByCancel(DateTime.UtcNow);
            }
            _ShowTaskStatus(task, 100, description);
            _SetPanelEnable(task.Profile, true);
            _OnUIThread(delegate
            {
                _ProfileListBox.Invalidate();
                // Under Mono a plug-in's modal dialog that closed before it was shown (a conflict
                // settled by the profile's preset) leaves the window disabled; an open one keeps it so.
                Enabled = Enabled || !Application.OpenForms.Cast<Form>().Any(form => form.Modal);
            });
            _TaskFinished.Set();
        }

        /// <summary>A profile's configuration panel is off while the profile synchronizes.</summary>
        private void _SetPanelEnable(Profile profile, bool panelEnable)
        {
            _OnUIThread(delegate
            {
                ProfileListBoxItem item = _FindItem(null, profile);
                ProfileConfigurationPanel panel = item == null ? null : item.GetProfileUI().GetProfileConfigurationPanel();
                if (panel != null)
                {
                    panel.SetPanelEnable(panelEnable);
                }
            });
        }

        /// <summary>
        /// A sync that ends with DONE failed when it reported an error, or when its description is
        /// an error code other than "0x0000" (success), "0x0016" (complete with skipped items) and,
        /// for a sync that the user asked to cancel, "0x000E" (cancelled), as the history records them.
        /// </summary>
        private void _ProgressReport(Profile profile, int progress, SyncProgressReportAction action, SyncProgressReportContent content, string description)
        {
            ProfileTask task = _RunningTask;
            if (task == null || !task.Profile.Equals(profile))
            {
                return;
            }
            switch (action)
            {
                case SyncProgressReportAction.DONE:
                    int code = 0;
                    if (description != null && description.StartsWith("0x"))
                    {
                        int.TryParse(description.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code);
                    }
                    if (code == 0x000E && task.Status == ProfileTaskStatus.TRYCANCEL)
                    {
                        _FinishTask(task, ProfileTaskStatus.CANCELED);
                    }
                    else if (_RunningTaskFailed || (code != 0 && code != 0x0016))
                    {
                        _FinishTask(task, ProfileTaskStatus.FAILED);
                    }
                    else
                    {
                        _FinishTask(task, ProfileTaskStatus.COMPLETE);
                        if (code != 0)
                        {
                            _ShowTaskStatus(task, 100, ErrorCodes.ResourceManager.GetString("Error_" + description));
                        }
                    }
                    break;
                case SyncProgressReportAction.CANCELLED:
                    _FinishTask(task, ProfileTaskStatus.CANCELED);
                    break;
                default:
                    _ShowTaskStatus(task, progress, _ActionText(action));
                    break;
            }
        }

        private static string _ActionText(SyncProgressReportAction action)
        {
            switch (action)
            {
                case SyncProgressReportAction.CONNECT:
                    return StringTable.EvreLin_SyncProgressWindow_NowConnecting;
                case SyncProgressReportAction.ANALYZE:
                    return StringTable.EvreLin_SyncProgressWindow_NowAnalyzing;
                case SyncProgressReportAction.ADD:
                    return StringTable.EvreLin_SyncProgressWindow_NowAdding;
                case SyncProgressReportAction.UPDATE:
                    return StringTable.EvreLin_SyncProgressWindow_NowUpdating;
                case SyncProgressReportAction.REMOVE:
                    return StringTable.EvreLin_SyncProgressWindow_NowDeleting;
                case SyncProgressReportAction.TRYCANCEL:
                    return StringTable.EvreLin_SyncProgressWindow_NowCancelling;
                default:
                    return null;
            }
        }

        /// <summary>
        /// No plug-in asks the host about conflicts: each settles them by its own configuration.
        /// </summary>
        private int _ConflictHandle(Profile profile, string source_info, string target_info)
        {
            Log.WriteLog("MainWindow", Level.INFO, "conflict in " + profile.GetName() + ": " + source_info + " / " + target_info);
            return 0;
        }

        /// <summary>
        /// The error message is an error code ("0x1002"), shown with its text from ErrorCodes.
        /// </summary>
        private void _ErrorReport(Profile profile, string error_message)
        {
            ProfileTask task = _RunningTask;
            Log.WriteLog("MainWindow", Level.Error, "sync error " + error_message);
            if (task == null || !task.Profile.Equals(profile))
            {
                return;
            }
            _RunningTaskFailed = true;
            string text = ErrorCodes.ResourceManager.GetString("Error_" + error_message);
            _ShowTaskStatus(task, 0, text != null ? text : error_message);
        }

        private void _TrayIconTimer_Tick(object sender, EventArgs e)
        {
            // The icon turns while a task runs.
            int frame = (_RunningTask == null) ? 1 : (_TrayIconFrame % 8) + 1;
            if (frame != _TrayIconFrame)
            {
                _TrayIconFrame = frame;
                _TrayIcon.Icon = (Icon)Images.ResourceManager.GetObject(DPIUtilities.SwitchDPI(String.Format("MainWindow_TrayIcon_{0:00}", frame)));
            }
        }

        /// <summary>
        /// Queues a regular task for each profile that schedules its syncs (IScheduleProfile) and
        /// is due; the queue refuses a profile that has a task already.
        /// </summary>
        private void _ScheduleTimer_Tick(object sender, EventArgs e)
        {
            foreach (ProfileListBoxItem item in _ProfileListBox.Items)
            {
                IScheduleProfile scheduled = item.GetProfile() as IScheduleProfile;
                if (scheduled == null)
                {
                    continue;
                }
                DateTime next = scheduled.NextScheduleTime();
                if (next != DateTime.MinValue && next <= DateTime.UtcNow)
                {
                    ProfileTaskQueue.GetInstance().AddTask(item.GetProfile(), null, true, true);
                }
            }
        }

        #endregion Task list and runner

        #region Showing and closing

        private void MainWindow_Load(object sender, EventArgs e)
        {
            SplashScreen.CloseForm();
        }

        private void _TrayIcon_MouseClick(object sender, EventArgs e)
        {
            new RemoteObject().ShowMainWindow(sender, e);
        }

        /// <summary>
        /// The user closes the window that is shown: after an autostart the program stays, hidden,
        /// until asked again; otherwise it ends, and the dialogs that only hide on a user close end
        /// with it.
        /// </summary>
        private void _ShowTarget_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            _SaveConfiguration();
            e.Cancel = true;
            ((Form)sender).Hide();
            if (!_IsAutoStartup)
            {
                BeginInvoke(new MethodInvoker(Application.Exit));
            }
        }

        private void _Application_ApplicationExit(object sender, EventArgs e)
        {
            _TrayIcon.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Showing and closing

        private ImageButton _NewButton(string name, int left, string toolTip, EventHandler click)
        {
            ImageButton button = new ImageButton();
            button.Image = (Image)Images.ResourceManager.GetObject(DPIUtilities.SwitchDPI(name + "_N"));
            button.HoverImage = (Image)Images.ResourceManager.GetObject(DPIUtilities.SwitchDPI(name + "_H"));
            button.PressImage = (Image)Images.ResourceManager.GetObject(DPIUtilities.SwitchDPI(name + "_P"));
            button.DisableImage = (Image)Images.ResourceManager.GetObject(DPIUtilities.SwitchDPI(name + "_D"));
            button.SizeMode = PictureBoxSizeMode.CenterImage;
            button.Bounds = new Rectangle(left, 11, 52, 52);
            button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button.Click += click;
            _ToolTip.SetToolTip(button, toolTip);
            _TopPanel.Controls.Add(button);
            return button;
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            _ToolTip = new ToolTip(components);
            SuspendLayout();

            _TopPanel = new Panel();
            _TopPanel.Dock = DockStyle.Top;
            // The buttons keep to the right edge from this width on.
            _TopPanel.Size = new Size(796, 74);
            _TopPanel.BackColor = Color.White;
            _LogoPictureBox = new PictureBox();
            _LogoPictureBox.Image = Images.MainWindow_Logo;
            _LogoPictureBox.Bounds = new Rectangle(12, 7, 240, 60);
            _TopPanel.Controls.Add(_LogoPictureBox);
            _AddButton = _NewButton("MainWindow_AddButton", 508, StringTable.EvreLin_MainWindow_ToolTipAdd, new EventHandler(_AddButton_Click));
            _DeleteButton = _NewButton("MainWindow_DeleteButton", 564, StringTable.EvreLin_MainWindow_ToolTipRemove, new EventHandler(_DeleteButton_Click));
            _SyncButton = _NewButton("MainWindow_SyncButton", 620, StringTable.EvreLin_MainWindow_ToolTipSync, new EventHandler(_SyncButton_Click));
            _SettingButton = _NewButton("MainWindow_SettingButton", 676, StringTable.EvreLin_MainWindow_ToolTipSettings, new EventHandler(_SettingButton_Click));
            _HelpButton = _NewButton("MainWindow_HelpButton", 732, StringTable.EvreLin_MainWindow_ToolTipHelp, new EventHandler(_HelpButton_Click));

            _ProfileListBox = new ProfileListBox();
            _ProfileListBox.Dock = DockStyle.Left;
            _ProfileListBox.Width = 300;
            _ProfileListBox.BorderStyle = BorderStyle.None;
            _ProfileListBox.IntegralHeight = false;
            _ProfileListBox.BackColor = Color.FromArgb(0xc9, 0xc9, 0xc9);
            _ProfileListBox.SelectedIndexChanged += new EventHandler(_ProfileListBox_SelectedIndexChanged);

            _SplitterPictureBox = new PictureBox();
            _SplitterPictureBox.Dock = DockStyle.Left;
            _SplitterPictureBox.Width = 4;
            _SplitterPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            _SplitterPictureBox.Image = Images.MainWindow_VSplitter;

            _ConfigurationPanel = new Panel();
            _ConfigurationPanel.Dock = DockStyle.Fill;
            _ConfigurationPanel.AutoScroll = true;

            _TaskProfileColumn = new EXColumnHeader();
            _TaskProfileColumn.Text = StringTable.EvreLin_LogWindow_ProfileName;
            _TaskProfileColumn.Width = 420;
            _TaskStatusColumn = new EXColumnHeader();
            _TaskStatusColumn.Text = StringTable.EvreLin_SyncProgressWindow_Status;
            _TaskStatusColumn.Width = 350;
            // The small image list sets the height of the rows, which hold the task panels.
            _TaskRowHeight = new ImageList(components);
            _TaskRowHeight.ImageSize = new Size(1, 56);
            _TaskListView = new EXListView();
            _TaskListView.Columns.AddRange(new ColumnHeader[] { _TaskProfileColumn, _TaskStatusColumn });
            _TaskListView.SmallImageList = _TaskRowHeight;
            _TaskListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _TaskListView.MultiSelect = false;
            _TaskListView.MyHighlightBrush = new SolidBrush(Color.White);
            _TaskListView.Dock = DockStyle.Bottom;
            _TaskListView.Height = 180;

            _TrayIcon = new NotifyIcon(components);
            _TrayIcon.Icon = Images.MainWindow_TrayIcon_01;
            _TrayIcon.Text = StringTable.EvreLin_MainWindow_ApplicationName;
            _TrayIcon.MouseClick += new MouseEventHandler(_TrayIcon_MouseClick);
            _TrayIcon.Visible = true;
            _TrayIconTimer = new System.Windows.Forms.Timer(components);
            _TrayIconTimer.Interval = 200;
            _TrayIconTimer.Tick += new EventHandler(_TrayIconTimer_Tick);
            _TrayIconTimer.Start();
            _ScheduleTimer = new System.Windows.Forms.Timer(components);
            _ScheduleTimer.Interval = 60000;
            _ScheduleTimer.Tick += new EventHandler(_ScheduleTimer_Tick);
            _ScheduleTimer.Start();

            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(796, 580);
            MinimumSize = new Size(640, 480);
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.EvreLin_MainWindow_ApplicationName;
            Icon = Images.MainWindow_TrayIcon_01;
            BackColor = Color.FromArgb(240, 240, 240);
            // Docking goes from the last control added to the first.
            Controls.Add(_ConfigurationPanel);
            Controls.Add(_SplitterPictureBox);
            Controls.Add(_ProfileListBox);
            Controls.Add(_TaskListView);
            Controls.Add(_TopPanel);
            Name = "MainWindow";
            Load += new EventHandler(MainWindow_Load);
            FormClosing += new FormClosingEventHandler(_ShowTarget_FormClosing);
            ResumeLayout(false);
        }
    }
}
