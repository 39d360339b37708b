/*
 * Lets the user pick a folder from a tree of the device's directories and hands the chosen path to
 * the shared settings dialog as either a photo folder or a video folder. Reset must run first: it
 * clears the tree and loads the top-level folders, and the SelectedPath setter then walks that
 * tree. Child folders load lazily: selecting a node with no children lists its subfolders, and
 * expanding a node selects each child in turn so their subfolders load too. nCloseActivate decides
 * whether closing the form ends the application or returns to the settings dialog.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using EvreLin.Properties;
using Microsoft.WindowsCE.Forms;
using EvreLin.common;
using log4Alririo; 
namespace EvreLin
{
    public class FolderBrowser : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the selected node's FullPath, which uses the tree's two-backslash PathSeparator
        /// and has no leading backslash; doneMenuItem_Click normalises it before handing it on.
        /// </summary>
        private string m_selectedpath;
        private System.ComponentModel.IContainer components;
        private MainMenu folderBrowseMainMenu;
        private MenuItem cancelMenuItem;
        private MenuItem doneMenuItem;

        /// <summary>
        /// Chooses where doneMenuItem_Click sends the path: 2 sets the photo folder, and any other
        /// value sets the video folder.
        /// </summary>
        public int m_nMode;

        public FolderBrowser()
        {
            InitializeComponent();
            this.cancelMenuItem.Text = global::EvreLin.Resources.stringResources.Cancel;
            this.doneMenuItem.Text = global::EvreLin.Resources.stringResources.Select;
        }
        
        /// <summary>
        /// Setting a path that is not an existing directory changes nothing. Otherwise the stored
        /// path becomes the FullPath of the node where the walk ends, not the value given. The walk
        /// starts from Nodes[0], so the tree needs at least one root node, as loaded by Reset; if
        /// the first piece matches no root, the selection stays on Nodes[0].
        /// </summary>
        public string SelectedPath
        {
            get
            {
                return m_selectedpath;
            }
            set
            {
                 if (Directory.Exists(value))
                 {
                     m_selectedpath = value;
                     string[] strfolder;
                     strfolder = value.Split('\\');
                     TreeNode tnFind = folderTreeView.Nodes[0];
                     bool bTopLevel = true;

                     foreach (string f in strfolder)
                     {
                         // Empty pieces from a leading or doubled backslash are skipped. The first
                         // piece is matched against the root nodes. Each lower level is reloaded
                         // before matching, and the match is exact and
                         // case-sensitive. A piece with no match leaves the selection at the
                         // deepest node found so far.
                         if (f != "")
                         {
                              TreeNodeCollection tncSearch = folderTreeView.Nodes;
                              if (!bTopLevel)
                              {
                                   AddFolders(tnFind);
                                   tncSearch = tnFind.Nodes;
                              }
                              bTopLevel = false;
                              foreach (TreeNode tn in tncSearch)
                              {
                                   if (tn.Text == f)
                                   {
                                        tnFind = tn;
                                        break;
                                   }
                              }
                         }
                     }
                     // For example, \Storage\Photos splits into "", "Storage" and "Photos". If
                     // both names match, the stored path becomes Storage, then two backslashes,
                     // then Photos.
                     folderTreeView.SelectedNode = tnFind;
                     m_selectedpath = tnFind.FullPath;
                 }
            }
        }
        /// <summary>
        /// Adds one root node for each directory directly under the filesystem root, named by the
        /// text after its last backslash. It then passes the count to ExpandFolders so the first
        /// level of subfolders loads. With no root subdirectories, the tree stays empty and nothing
        /// is selected.
        /// </summary>
        private void AddRoot()
        {
            folderTreeView.BeginUpdate();
            int nNodeCount=0;
            string strBaseDir = "\\";
            TreeNode tnNew;
            foreach (string folder in Directory.GetDirectories(strBaseDir))
            {
                tnNew = new TreeNode();
                // For \Storage (length 8), the last backslash is at index 0, so the substring
                // starts at 1 with length 8 - 0 - 1 = 7, giving Storage.
                tnNew.Text = folder.Substring(folder.LastIndexOf("\\") + 1,folder.Length - folder.LastIndexOf("\\") - 1);
                tnNew.ImageIndex = 0;
                tnNew.SelectedImageIndex = 0;

                folderTreeView.Nodes.Add(tnNew);
                nNodeCount++;
            }
            folderTreeView.EndUpdate();
            if (nNodeCount > 0)
            {
                 ExpandFolders(nNodeCount);
            }
        }
        /// <summary>
        /// Replaces tn's children with one node for each subdirectory of tn.FullPath, using the
        /// root \ when FullPath is empty. Because the children are cleared first, a second call
        /// rebuilds the list and drops any grandchildren loaded earlier; the SelectedPath setter
        /// makes such calls at each level.
        /// </summary>
        private void AddFolders(TreeNode tn)
        {
            folderTreeView.BeginUpdate();
            string strBaseDir;
            if (tn.FullPath == "")
            {
                 strBaseDir = @"\";
            }
            else
            {
                 strBaseDir = tn.FullPath;
            }
            tn.Nodes.Clear();
            TreeNode tnNew;
            foreach (string folder in Directory.GetDirectories(strBaseDir))
            {
                tnNew = new TreeNode();
                tnNew.Text = folder.Substring(folder.LastIndexOf(@"\") + 1, folder.Length - folder.LastIndexOf(@"\") - 1);
                tn.Nodes.Add(tnNew);
            }
            folderTreeView.EndUpdate();
        }
        /// <summary>
        /// Selecting each root node in turn fires folderTreeView_AfterSelect, which loads that
        /// node's children when it has none. The selection then returns to the first root.
        /// nNodeCount must not exceed the number of root nodes.
        /// </summary>
        private void ExpandFolders(int nNodeCount)
        {
            folderTreeView.BeginUpdate();
            for(int i=0;i<nNodeCount;i++)
            {
                 folderTreeView.SelectedNode = folderTreeView.Nodes[i];
            }
            folderTreeView .SelectedNode = folderTreeView.Nodes[0];
            folderTreeView.EndUpdate();
        }
        /// <summary>
        /// Counts tn's subdirectories on disk, selects that many of tn's children in order so
        /// AfterSelect loads each child's subfolders, and then reselects tn. Because the count
        /// comes from disk, tn.Nodes must already hold at least that many children.
        /// </summary>
        private void ExpandFolders(TreeNode tn)
        {
            folderTreeView.BeginUpdate();
            int nNodeCount=0;
            string strBaseDir = tn.FullPath;
            foreach (string folder in Directory.GetDirectories(strBaseDir))
            {
                 nNodeCount++;
            }
            if (nNodeCount > 0)
            {
                 for (int i = 0; i < nNodeCount; i++)
                 {
                     folderTreeView.SelectedNode = tn.Nodes[i];
                 }
                 folderTreeView.SelectedNode = tn;
            }
            folderTreeView.EndUpdate();
        }

        /// <summary>
        /// Clears the stored path and the tree, then reloads the top level. Call it before setting
        /// SelectedPath, whose walk reads Nodes[0].
        /// </summary>
        public void Reset()
        {
            m_selectedpath = "";
            folderTreeView.Nodes.Clear();
            AddRoot();
        }
        /// <summary>
        /// While nCloseActivate is still nonzero (it starts at 1), closing ends the whole
        /// application. The cancel and select handlers set it to 0 first, so closing from them
        /// returns to the settings dialog instead.
        /// </summary>
        private void FolderBrowser_Closed(object sender, EventArgs e)
        {
            if(nCloseActivate != 0){
                MainWindow mw = MainWindow.GetInstance();
                mw.ApplicationTerminate();
            }
        }
        /// <summary>
        /// Sets the hardware button's AssociatedControl to null and then to this form, so
        /// ApplicationKey2 is bound here while the form is active. It then hides the SIP button,
        /// disables the input panel while ignoring any exception, and applies the portrait lock on
        /// a screen 0x320 (800) pixels wide.
        /// </summary>
        private void FolderBrowser_Activated(object sender, EventArgs e)
        {
            m_HardwareButton.AssociatedControl = null;
            m_HardwareButton.AssociatedControl = this;
            SIPOp.SetSipButton(false);
            try
            {
                mInputPanel.Enabled = false;
            }
            catch
            { };
            int nMWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            int nMHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            if (0x320 == nMWidth)
            {
                ScreenRotation.FixedToPortraitModeThread();
            }
        }
        /// <summary>
        /// Records the type code that OnPaint reads and sizes the tree to match. A 480x800 screen
        /// gets code 0 and a 480x748 tree at y 45 with 32-pixel icons. Any unlisted size gets code
        /// 2 and a 240x374 tree at y 23 with 24-pixel icons. 400x240 and 800x480 only set a code
        /// and leave the tree as it was.
        /// </summary>
        private void FolderBrowser_Resize(object sender, System.EventArgs e)
        {
            int nScreenWidth;
            int nScreenHeight;
            nScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            nScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            if (nScreenHeight == 240 && nScreenWidth == 400)
            {
                MainWindow.nMonitorType = 2;
            }
            else if (nScreenHeight == 800 && nScreenWidth == 480)
            {
                MainWindow.nMonitorType = 0;
                folderTreeView.Size = new System.Drawing.Size(480, 748);
                folderTreeView.Location = new System.Drawing.Point(0, 45);
                folderTreeView.ImageList = folderImageListWVGA;
            }
            else if (nScreenHeight == 480 && nScreenWidth == 800)
            {
                MainWindow.nMonitorType = 0;
            }
            else//default is WQVGA
            {
                MainWindow.nMonitorType = 2;
                folderTreeView.Size = new System.Drawing.Size(240, 374);
                folderTreeView.Location = new System.Drawing.Point(0, 23);
                folderTreeView.ImageList = folderImageListWQVGA;
            }

            if (0x320 == nScreenWidth)
            {
                ScreenRotation.FixedToPortraitModeThread();
            }
        }
        /// <summary>
        /// Stretches a title-bar resource image to the width for MainWindow.nMonitorType, with pure
        /// white made transparent by the colour key. It then writes Browse_Folders over the image,
        /// in a serif font when GetMUIValue returns 1028 and in sans-serif otherwise. Codes outside
        /// 0 to 3 draw no title bar.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            Pen p = new System.Drawing.Pen(System.Drawing.Color.Black, 1);
            ImageAttributes imgAttr = new ImageAttributes();
            imgAttr.SetColorKey(Color.FromArgb(255, 255, 255), Color.FromArgb(255, 255, 255));
            Graphics pEventGraphic = this.CreateGraphics();
            Font myFont;
            if (RegistryHandle.GetMUIValue() == 1028)
            {
                myFont = new Font(FontFamily.GenericSerif, 9, FontStyle.Bold);
            }
            else
            {
                myFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);
            }
            SolidBrush sb = new SolidBrush(System.Drawing.Color.Black);
            int nMonitorType = MainWindow.nMonitorType;

            if (2 == nMonitorType)/*WQVGA*/
            {
                mTitleBarPictureBox.Image=global::EvreLin.Properties.Resources.TitleBar_WQVGA;
                g.DrawImage(mTitleBarPictureBox.Image,
                        new System.Drawing.Rectangle(0, 0, 240, 26),
                        0, 0, mTitleBarPictureBox.Image.Width, mTitleBarPictureBox.Image.Height,
                        GraphicsUnit.Pixel, imgAttr);
                g.DrawString(Resources.stringResources.Browse_Folders, myFont, sb, 5, 4);
            }
            else if (3 == nMonitorType)/*WQVGA_H*/
            {
                mTitleBarPictureBox.Image = global::EvreLin.Properties.Resources.TitleBar_WQVGA;
                g.DrawImage(mTitleBarPictureBox.Image,
                        new System.Drawing.Rectangle(0, 0, 400, 26),
                        0, 0, mTitleBarPictureBox.Image.Width, mTitleBarPictureBox.Image.Height,
                        GraphicsUnit.Pixel, imgAttr);
                g.DrawString(Resources.stringResources.Browse_Folders, myFont, sb, 5, 4);
            }
            else if (0 == nMonitorType)/*WVGA*/
            {
                mTitleBarPictureBox.Image = global::EvreLin.Properties.Resources.TitleBar_WVGA;
                g.DrawImage(mTitleBarPictureBox.Image,
                        new System.Drawing.Rectangle(0, 0, 480, 52),
                        0, 0, mTitleBarPictureBox.Image.Width, mTitleBarPictureBox.Image.Height,
                        GraphicsUnit.Pixel, imgAttr);
                g.DrawString(Resources.stringResources.Browse_Folders, myFont, sb, 12 , 7);
            }
            else if (1 == nMonitorType)/* WVGA_H */
            {
                mTitleBarPictureBox.Image = global::EvreLin.Properties.Resources.TitleBar_WVGA;
                g.DrawImage(mTitleBarPictureBox.Image,
                        new System.Drawing.Rectangle(0, 0, 800, 52),
                        0, 0, mTitleBarPictureBox.Image.Width, mTitleBarPictureBox.Image.Height,
                        GraphicsUnit.Pixel, imgAttr);
                g.DrawString(Resources.stringResources.Browse_Folders, myFont, sb, 12, 7);
            }
            p.Dispose();
            g.Dispose();
            pEventGraphic.Dispose();
            myFont.Dispose();
            sb.Dispose();

        }
        /// <summary>
        /// Stores the selection's FullPath, or \ when it is empty, and loads the node's subfolders
        /// when it has no children. A folder without subfolders stays childless, so it is listed
        /// again on every later selection.
        /// </summary>
        private void folderTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            int nEnableLog = RegistryHandle.GetEnableLog();
            if (1 == nEnableLog)
            {
                Logger.WriteLog(LogLevel.TRACE,
                                              "FolderBrowseDialog",
                                              "folderTreeView_AfterSelect");
            }
            if (folderTreeView.SelectedNode.FullPath == "")
            {
                m_selectedpath = @"\";
            }
            else
            {
                m_selectedpath = folderTreeView.SelectedNode.FullPath;
            }
            if (folderTreeView.SelectedNode.Nodes.Count == 0)
            {
                 AddFolders(folderTreeView.SelectedNode);
            }
        }
        private void folderTreeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            int nEnableLog = RegistryHandle.GetEnableLog();
            if (1 == nEnableLog)
            {
                Logger.WriteLog(LogLevel.TRACE,
                                              "FolderBrowseDialog",
                                              "folderTreeView_AfterExpand");
            }
            ExpandFolders(e.Node);
        }
        private System.Windows.Forms.PictureBox mTitleBarPictureBox;
        public int nCloseActivate = 1;

        /// <summary>
        /// Clears nCloseActivate before closing so that FolderBrowser_Closed does not end the
        /// application. The settings dialog is shown again with no path passed.
        /// </summary>
        private void cancelMenuItem_Click(object sender, EventArgs e)
        {
            int nEnableLog = RegistryHandle.GetEnableLog();
            if (1 == nEnableLog)
            {
                Logger.WriteLog(LogLevel.TRACE,
                                              "FolderBrowseDialog",
                                              "cancelMenuItem_Click");
            }

            nCloseActivate = 0;
            GoogleSettingDlg g = GoogleSettingDlg.GetInstance();
            g.Show();
            this.Close();
        }

        private void doneMenuItem_Click(object sender, EventArgs e)
        {
            int nEnableLog = RegistryHandle.GetEnableLog();
            if (1 == nEnableLog)
            {
                Logger.WriteLog(LogLevel.TRACE,
                                              "FolderBrowseDialog",
                                              "doneMenuItem_Click");
            }

            nCloseActivate = 0;
            // Collapses the two-backslash separator to one and adds a leading backslash, so
            // Storage, two backslashes, Photos becomes \Storage\Photos. A stored root \ becomes
            // two backslashes.
            m_selectedpath = m_selectedpath.Replace("\\\\", "\\");
            m_selectedpath = "\\" + m_selectedpath;

            GoogleSettingDlg g = GoogleSettingDlg.GetInstance();
            if (m_nMode == 2)
            {
                g.SetPhotoFolderPathText(m_selectedpath.ToString());
            }
            else
            {
                g.SetVideoFolderPathText(m_selectedpath.ToString());
            }
                g.Show();
                this.Close();
        }
        /// <summary>
        /// With KeyPreview on, releasing ApplicationKey2 anywhere in the form acts as Cancel; other
        /// keys are ignored.
        /// </summary>
        private void FolderBrowser_KeyUp(object sender, KeyEventArgs e)
        {
            HardwareKeys k1 = (HardwareKeys)e.KeyCode;
            switch (k1)
            {
                case HardwareKeys.ApplicationKey2:
                    cancelMenuItem_Click(sender, e);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Restores the SIP button and detaches the hardware button so it no longer targets this
        /// form while another one is active.
        /// </summary>
        private void FolderBrowser_Deactivate(object sender, EventArgs e)
        {
            SIPOp.SetSipButton(true);
            m_HardwareButton.AssociatedControl = null;
        }

        #region Windows Form Designer generated code
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Sets the tree's PathSeparator to two backslashes, the separator that every FullPath in
		/// this class carries. The hidden title-bar picture box only holds the image that OnPaint
		/// draws.
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FolderBrowser));
            this.folderBrowseMainMenu = new System.Windows.Forms.MainMenu();
            this.cancelMenuItem = new System.Windows.Forms.MenuItem();
            this.doneMenuItem = new System.Windows.Forms.MenuItem();
            this.folderTreeView = new System.Windows.Forms.TreeView();
            this.folderImageListWQVGA = new System.Windows.Forms.ImageList();
            this.folderImageListWVGA = new System.Windows.Forms.ImageList();
            this.mTitleBarPictureBox = new System.Windows.Forms.PictureBox();
            this.m_HardwareButton = new Microsoft.WindowsCE.Forms.HardwareButton();
            this.mInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.SuspendLayout();
            //
            //folderBrowseMainMenu
            //
            this.folderBrowseMainMenu.MenuItems.Add(this.cancelMenuItem);
            this.folderBrowseMainMenu.MenuItems.Add(this.doneMenuItem);
            //
            //cancelMenuItem
            //
            this.cancelMenuItem.Text ="Cancel";
            this.cancelMenuItem.Click += new System.EventHandler(this.cancelMenuItem_Click);
            //
            //doneMenuItem
            //
            this.doneMenuItem.Text = "Select";
            this.doneMenuItem.Click += new System.EventHandler(this.doneMenuItem_Click);
            //
            //folderTreeView
            //
            this.folderTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.folderTreeView.ImageIndex = 0;
            this.folderTreeView.ImageList = this.folderImageListWQVGA;
            this.folderTreeView.Indent = 27;
            this.folderTreeView.Location = new System.Drawing.Point(0, 0);
            this.folderTreeView.Name = "folderTreeView";
            this.folderTreeView.PathSeparator = "\\\\";
            this.folderTreeView.SelectedImageIndex = 0;
            this.folderTreeView.ShowLines = false;
            this.folderTreeView.Size = new System.Drawing.Size(240, 268);
            this.folderTreeView.TabIndex = 0;
            this.folderTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.folderTreeView_AfterSelect);
            this.folderTreeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.folderTreeView_AfterExpand);
            //
            //folderImageListWQVGA
            //
            this.folderImageListWQVGA.ImageSize = new System.Drawing.Size(24, 24);
            this.folderImageListWQVGA.Images.Clear();
            this.folderImageListWQVGA.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            //
            //folderImageListWVGA
            //
            this.folderImageListWVGA.ImageSize = new System.Drawing.Size(32, 32);
            this.folderImageListWVGA.Images.Clear();
            this.folderImageListWVGA.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));

            //TitleBar
            this.mTitleBarPictureBox.Location = new System.Drawing.Point(0, 0);
            this.mTitleBarPictureBox.Name = "mTitleBarPictureBox";
            this.mTitleBarPictureBox.Size = new System.Drawing.Size(240, 26);
            this.mTitleBarPictureBox.Visible = false;
            //
            //m_HardwareButton
            //
            this.m_HardwareButton.HardwareKey = Microsoft.WindowsCE.Forms.HardwareKeys.ApplicationKey2;
            //
            //FolderBrowser
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.Controls.Add(this.mTitleBarPictureBox);
            this.Controls.Add(this.folderTreeView);
            this.KeyPreview = true;
            this.Menu = this.folderBrowseMainMenu;
            this.MinimizeBox = false;
            this.Name = "FolderBrowser";
            this.Text = "EvreLin";
            this.Deactivate += new System.EventHandler(this.FolderBrowser_Deactivate);
            this.Closed += new System.EventHandler(this.FolderBrowser_Closed);
            this.Activated += new System.EventHandler(this.FolderBrowser_Activated);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FolderBrowser_KeyUp);
            this.Resize += new System.EventHandler(this.FolderBrowser_Resize);
            this.ResumeLayout(false);

        }
		#endregion

        private System.Windows.Forms.TreeView folderTreeView;
        private System.Windows.Forms.ImageList folderImageListWQVGA;
        private System.Windows.Forms.ImageList folderImageListWVGA;
        private Microsoft.WindowsCE.Forms.HardwareButton m_HardwareButton;
        private InputPanel mInputPanel;
    }
}
