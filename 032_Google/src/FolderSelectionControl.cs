/*
 * A checkbox list view with single selection that turns user actions into four events for the code
 * that owns it. Each event is backed by a private delegate field, and a handler method raises it
 * only when that field is non-null. Delete, edit and double-click events carry the first selected
 * item, wrapped in a FolderSelectionListViewItemEventArgs. A native double-click is caught in
 * WndProc and sent through OnDoubleClick to openSelectedFolder, so ItemDoubleClicked fires before
 * the base DoubleClick event.
 */
namespace Google
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class FolderSelectionControl : ListView
    {
        /// <summary>
        /// Native code for a left-button double-click; WndProc intercepts messages that match it.
        /// </summary>
        private const int WM_LBUTTONDBLCLK = 0x203;
        /// <summary>
        /// Backing fields for the explicit event accessors below; each stays null until something
        /// subscribes, which the handlers check before invoking.
        /// </summary>
        private EventHandler AddItemClickedEvent;
        private EventHandler DeleteItemClickedEvent;
        private EventHandler EditItemClickedEvent;
        private EventHandler ItemDoubleClickedEvent;
        private IContainer components = null;

        public event EventHandler AddItemClicked
        {
            add
            {
                this.AddItemClickedEvent = (EventHandler) Delegate.Combine(this.AddItemClickedEvent, value);
            }
            remove
            {
                this.AddItemClickedEvent = (EventHandler) Delegate.Remove(this.AddItemClickedEvent, value);
            }
        }

        public event EventHandler DeleteItemClicked
        {
            add
            {
                this.DeleteItemClickedEvent = (EventHandler) Delegate.Combine(this.DeleteItemClickedEvent, value);
            }
            remove
            {
                this.DeleteItemClickedEvent = (EventHandler) Delegate.Remove(this.DeleteItemClickedEvent, value);
            }
        }

        public event EventHandler EditItemClicked
        {
            add
            {
                this.EditItemClickedEvent = (EventHandler) Delegate.Combine(this.EditItemClickedEvent, value);
            }
            remove
            {
                this.EditItemClickedEvent = (EventHandler) Delegate.Remove(this.EditItemClickedEvent, value);
            }
        }

        public event EventHandler ItemDoubleClicked
        {
            add
            {
                this.ItemDoubleClickedEvent = (EventHandler) Delegate.Combine(this.ItemDoubleClickedEvent, value);
            }
            remove
            {
                this.ItemDoubleClickedEvent = (EventHandler) Delegate.Remove(this.ItemDoubleClickedEvent, value);
            }
        }

        public FolderSelectionControl()
        {
            this.InitializeComponent();
        }

        private void _AddToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.AddItemClickedEvent != null)
            {
                // AddItemClicked passes null as its EventArgs, unlike the other events, so
                // handlers must not read e.
                this.AddItemClickedEvent(this, null);
            }
        }

        private void _DeleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.DeleteItemClickedEvent != null)
            {
                try
                {
                    // With nothing selected no event is raised; MultiSelect is off, so index 0 is
                    // the only selection.
                    if (base.SelectedItems.Count > 0)
                    {
                        // The cast throws if a plain ListViewItem was added to the list; that
                        // exception, and any thrown by a handler, is caught below and only its
                        // message is written to the console.
                        FolderSelectionListViewItem item = (FolderSelectionListViewItem) base.SelectedItems[0];
                        this.DeleteItemClickedEvent(this, new FolderSelectionListViewItemEventArgs(item));
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                }
            }
        }

        private void _EditToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.EditItemClickedEvent != null)
            {
                try
                {
                    if (base.SelectedItems.Count > 0)
                    {
                        FolderSelectionListViewItem item = (FolderSelectionListViewItem) base.SelectedItems[0];
                        this.EditItemClickedEvent(this, new FolderSelectionListViewItemEventArgs(item));
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Turns on checkboxes, allows one selected item at a time and sets a default size of 208
        /// by 150.
        /// </summary>
        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.CheckBoxes = true;
            base.MultiSelect = false;
            base.Size = new Size(208, 150);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// openSelectedFolder runs before the base call, so ItemDoubleClicked subscribers are
        /// notified before DoubleClick subscribers. When reached from WndProc, e is null.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            this.openSelectedFolder();
            base.OnDoubleClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
        }

        /// <summary>
        /// Public, so callers can raise the same event as a double-click. Unlike the edit and
        /// delete handlers, any exception here, including one from a handler or a failed cast, is
        /// discarded without logging.
        /// </summary>
        public void openSelectedFolder()
        {
            if (this.ItemDoubleClickedEvent != null)
            {
                try
                {
                    if (base.SelectedItems.Count > 0)
                    {
                        FolderSelectionListViewItem item = (FolderSelectionListViewItem) base.SelectedItems[0];
                        this.ItemDoubleClickedEvent(this, new FolderSelectionListViewItemEventArgs(item));
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A left double-click is not passed to the base ListView, so the native control never sees
        /// it; OnDoubleClick is called directly with null arguments. Every other message goes
        /// through base.WndProc as usual.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDBLCLK)
            {
                this.OnDoubleClick(null);
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}
