using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Utilities;

namespace UIControls
{
    /// <summary>
    /// Picks a folder on this computer for a sync pair. SelectedPath is "" unless the user chose a
    /// folder and pressed OK. System folders and the system drive's root cannot be chosen.
    /// </summary>
    public class FolderBrowser : Form
    {
        private TreeView _FolderTreeView;
        private Button _NewFolderButton;
        private Button _OKButton;
        private Button _CancelButton;
        private string _SelectedPath = "";

        public FolderBrowser(string initialPath)
        {
            InitializeComponent();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady)
                {
                    _FolderTreeView.Nodes.Add(CreateNode(drive.RootDirectory.FullName, drive.RootDirectory.FullName));
                }
            }
            if (!string.IsNullOrEmpty(initialPath))
            {
                SelectPath(initialPath);
            }
            DPIUtilities.ScaleControl(this);
        }

        public string SelectedPath
        {
            get { return _SelectedPath; }
        }

        private void InitializeComponent()
        {
            _FolderTreeView = new TreeView();
            _NewFolderButton = new Button();
            _OKButton = new Button();
            _CancelButton = new Button();
            SuspendLayout();
            _FolderTreeView.Location = new Point(12, 12);
            _FolderTreeView.Size = new Size(320, 300);
            _FolderTreeView.HideSelection = false;
            _FolderTreeView.BeforeExpand += new TreeViewCancelEventHandler(_FolderTreeView_BeforeExpand);
            _NewFolderButton.Location = new Point(12, 322);
            _NewFolderButton.Size = new Size(100, 25);
            _NewFolderButton.Text = StringTable.UIControls_FolderBrowser_NewFolder;
            _NewFolderButton.Click += new EventHandler(_NewFolderButton_Click);
            _OKButton.Location = new Point(176, 322);
            _OKButton.Size = new Size(75, 25);
            _OKButton.Text = "OK";
            _OKButton.Click += new EventHandler(_OKButton_Click);
            _CancelButton.Location = new Point(257, 322);
            _CancelButton.Size = new Size(75, 25);
            _CancelButton.Text = "Cancel";
            _CancelButton.DialogResult = DialogResult.Cancel;
            AcceptButton = _OKButton;
            CancelButton = _CancelButton;
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(344, 359);
            Controls.Add(_FolderTreeView);
            Controls.Add(_NewFolderButton);
            Controls.Add(_OKButton);
            Controls.Add(_CancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FolderBrowser";
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        private static TreeNode CreateNode(string text, string path)
        {
            TreeNode node = new TreeNode(text);
            node.Tag = path;
            // A placeholder child makes the node expandable until its folders are read.
            node.Nodes.Add(new TreeNode());
            return node;
        }

        private static void FillNode(TreeNode node)
        {
            if (node.Nodes.Count != 1 || node.Nodes[0].Tag != null)
            {
                return;
            }
            node.Nodes.Clear();
            try
            {
                string[] folders = Directory.GetDirectories((string)node.Tag);
                Array.Sort(folders, StringComparer.OrdinalIgnoreCase);
                foreach (string folder in folders)
                {
                    node.Nodes.Add(CreateNode(Path.GetFileName(folder), folder));
                }
            }
            catch (Exception)
            {
                // An unreadable folder shows no children.
            }
        }

        private void _FolderTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            FillNode(e.Node);
        }

        /// <summary>
        /// Expands the tree down to the given folder and selects it.
        /// </summary>
        public void SelectPath(string path)
        {
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            TreeNodeCollection nodes = _FolderTreeView.Nodes;
            TreeNode found = null;
            bool descended = true;
            while (descended)
            {
                descended = false;
                foreach (TreeNode node in nodes)
                {
                    string nodePath = ((string)node.Tag).TrimEnd(Path.DirectorySeparatorChar);
                    if (string.Equals(nodePath, full, StringComparison.OrdinalIgnoreCase)
                        || full.StartsWith(nodePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                        || nodePath.Length == 0)
                    {
                        found = node;
                        if (nodePath.Length < full.Length)
                        {
                            FillNode(node);
                            node.Expand();
                            nodes = node.Nodes;
                            descended = true;
                        }
                        break;
                    }
                }
            }
            if (found != null)
            {
                _FolderTreeView.SelectedNode = found;
            }
        }

        private static bool IsUnder(string path, Environment.SpecialFolder folder)
        {
            string root = Environment.GetFolderPath(folder);
            return root.Length > 0 && (string.Equals(path, root, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The reason the folder cannot be a sync folder, or null when it can.
        /// </summary>
        private static string CheckFolder(string path)
        {
            string systemDirectory = Environment.SystemDirectory;
            if (systemDirectory.Length > 0 && string.Equals(path, Path.GetPathRoot(systemDirectory), StringComparison.OrdinalIgnoreCase))
            {
                return StringTable.UIControls_FolderBrowser_CanNotSelectSystemDriveRoot;
            }
            if (IsUnder(path, Environment.SpecialFolder.System))
            {
                return StringTable.UIControls_FolderBrowser_CanNotSelectSystemFolder;
            }
            if (IsUnder(path, Environment.SpecialFolder.Windows))
            {
                return StringTable.UIControls_FolderBrowser_CanNotSelectWindowsFolder;
            }
            if (IsUnder(path, Environment.SpecialFolder.ProgramFiles) || IsUnder(path, Environment.SpecialFolder.ProgramFilesX86))
            {
                return StringTable.UIControls_FolderBrowser_CanNotSelectProgramFilesFolder;
            }
            return null;
        }

        private void _NewFolderButton_Click(object sender, EventArgs e)
        {
            TreeNode parent = _FolderTreeView.SelectedNode;
            if (parent == null)
            {
                return;
            }
            string path = Path.Combine((string)parent.Tag, StringTable.UIControls_FolderBrowser_NewFolder);
            if (Directory.Exists(path))
            {
                ErrorDialog.ShowDialog(StringTable.UIControls_FolderBrowser_NewFolderExists, Text, ErrorIcon.Warning);
                return;
            }
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowDialog(ex.Message, Text, ErrorIcon.Error);
                return;
            }
            FillNode(parent);
            TreeNode node = CreateNode(Path.GetFileName(path), path);
            parent.Nodes.Add(node);
            parent.Expand();
            _FolderTreeView.SelectedNode = node;
        }

        private void _OKButton_Click(object sender, EventArgs e)
        {
            TreeNode node = _FolderTreeView.SelectedNode;
            if (node == null)
            {
                return;
            }
            string path = (string)node.Tag;
            string reason = CheckFolder(path);
            if (reason != null)
            {
                ErrorDialog.ShowDialog(reason, Text, ErrorIcon.Warning);
                return;
            }
            _SelectedPath = path;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
