/*
 * A checkbox list view limited to one selection, which turns double-clicks and context-menu
 * actions into the ItemDoubleClicked, EditItemClicked, DeleteItemClicked and AddItemClicked
 * events. Items are expected to be FolderSelectionListViewItem. Each event except Add wraps the
 * first selected item in FolderSelectionListViewItemEventArgs.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Google
{
    public class FolderSelectionControl : ListView
    {
        const int WM_LBUTTONDBLCLK = 0x203;

        private System.ComponentModel.IContainer components = null;

        public event EventHandler AddItemClicked;
        public event EventHandler EditItemClicked;
        public event EventHandler DeleteItemClicked;
        public event EventHandler ItemDoubleClicked;

        public FolderSelectionControl()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            //
            // FolderSelectionControl
            //
            this.SuspendLayout();
            this.CheckBoxes = true;
            this.MultiSelect = false;
            this.Size = new System.Drawing.Size(208, 150);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// A left-button double-click message goes straight to OnDoubleClick and never reaches
        /// base.WndProc, so the list view's own handling of that message is skipped. All other
        /// messages pass through.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDBLCLK)
            {
                // Passing null means DoubleClick subscribers receive null instead of an EventArgs.
                OnDoubleClick(null);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// This and OnSelectedIndexChanged only forward to the base class.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            if (ItemDoubleClicked != null)
            {
                // Any exception from the cast or from a handler is discarded silently, and
                // base.OnDoubleClick still runs afterwards.
                try
                {
                    // With MultiSelect off, SelectedItems[0] is the only selected item; with no
                    // selection, nothing is raised.
                    if (SelectedItems.Count > 0)
                    {
                        FolderSelectionListViewItem item = (FolderSelectionListViewItem)SelectedItems[0];
                        ItemDoubleClicked(this, new FolderSelectionListViewItemEventArgs(item));
                    }
                }
                catch
                {
                }
            }
            base.OnDoubleClick(e);
        }

        private void _AddToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (AddItemClicked != null)
            {
                // Adding needs no selection, so handlers receive null event data.
                this.AddItemClicked(this, null);
            }
        }

        private void _EditToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (EditItemClicked != null)
            {
                // Unlike the double-click path, failures here are written to the console rather
                // than discarded.
                try
                {
                    if (SelectedItems.Count > 0)
                    {
                        FolderSelectionListViewItem item = (FolderSelectionListViewItem)SelectedItems[0];
                        this.EditItemClicked(this, new FolderSelectionListViewItemEventArgs(item));
                    }
                }
                catch (Exception x)
                {
                    Console.WriteLine(x.Message);
                }
            }
        }
        
        private void _DeleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DeleteItemClicked != null)
            {
                try
                {
                    if (SelectedItems.Count > 0)
                    {
                        FolderSelectionListViewItem item = (FolderSelectionListViewItem)SelectedItems[0];
                        this.DeleteItemClicked(this, new FolderSelectionListViewItemEventArgs(item));
                    }
                }
                catch (Exception x)
                {
                    Console.WriteLine(x.Message);
                }
            }
            
        }
    }
}
