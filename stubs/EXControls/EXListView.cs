// Stand-in for the EXControls list view library: a details ListView, drawn by its owner, whose
// first cell may show an image and whose cells may hold a control. Only the members that the
// main program calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EXControls
{
    public class EXListView : ListView
    {
        private List<EXControlListViewSubItem> _ControlSubItems = new List<EXControlListViewSubItem>();

        /// <summary>Paints the column headers.</summary>
        public Brush MySortBrush { get; set; }

        /// <summary>Paints the background of the selected row.</summary>
        public Brush MyHighlightBrush { get; set; }

        /// <summary>Room left between a cell's edge and the control it holds.</summary>
        public int ControlPadding { get; set; }

        public EXListView()
        {
            OwnerDraw = true;
            View = View.Details;
            FullRowSelect = true;
            MySortBrush = SystemBrushes.Control;
            MyHighlightBrush = SystemBrushes.Highlight;
        }

        /// <summary>
        /// Puts the control over the cell. The control lies on the list's parent, above the list
        /// (under Mono, what lies on a list view and was hidden once does not show again), follows
        /// the cell when the list is drawn, and leaves when its item does.
        /// </summary>
        public void AddControlToSubItem(Control control, EXControlListViewSubItem subItem)
        {
            subItem.MyControl = control;
            // Out of sight until its cell is drawn.
            control.Location = new Point(-10000, -10000);
            _ControlSubItems.Add(subItem);
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.Graphics.FillRectangle(MySortBrush, e.Bounds);
            e.Graphics.DrawRectangle(SystemPens.ControlDark, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
            TextRenderer.DrawText(e.Graphics, e.Header.Text, Font, e.Bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            base.OnDrawColumnHeader(e);
        }

        /// <summary>The part of the list that shows rows: below the headers.</summary>
        private Rectangle ItemArea()
        {
            int top = (TopItem != null) ? TopItem.Bounds.Top : 0;
            return Rectangle.FromLTRB(0, top, ClientSize.Width, ClientSize.Height);
        }

        /// <summary>
        /// The controls of the rows that have scrolled out of sight leave with them.
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            Rectangle area = ItemArea();
            foreach (EXControlListViewSubItem subItem in _ControlSubItems)
            {
                if (subItem.Owner != null && subItem.Owner.ListView == this && !area.IntersectsWith(subItem.Owner.Bounds))
                {
                    subItem.MyControl.Location = new Point(-10000, -10000);
                }
            }
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            Rectangle bounds = e.Bounds;
            // The first cell's bounds span the whole row; it is drawn within its own column.
            if (e.ColumnIndex == 0 && Columns.Count > 0)
            {
                bounds.Width = Columns[0].Width;
            }
            e.Graphics.FillRectangle(e.Item.Selected ? MyHighlightBrush : new SolidBrush(BackColor), bounds);
            EXControlListViewSubItem controlSubItem = e.SubItem as EXControlListViewSubItem;
            if (controlSubItem != null && controlSubItem.MyControl != null)
            {
                Control control = controlSubItem.MyControl;
                Rectangle cell = Rectangle.Inflate(bounds, -ControlPadding, -ControlPadding);
                if (control.Parent != Parent)
                {
                    Parent.Controls.Add(control);
                    control.BringToFront();
                }
                cell.Intersect(ItemArea());
                cell.Location = Parent.PointToClient(PointToScreen(cell.Location));
                if (cell.Height <= 0)
                {
                    cell = new Rectangle(-10000, -10000, control.Width, control.Height);
                }
                if (control.Bounds != cell)
                {
                    control.Bounds = cell;
                }
            }
            else
            {
                EXImageListViewItem imageItem = e.Item as EXImageListViewItem;
                if (e.ColumnIndex == 0 && imageItem != null && imageItem.MyImage != null)
                {
                    int side = Math.Min(imageItem.MyImage.Height, bounds.Height);
                    e.Graphics.DrawImage(imageItem.MyImage, bounds.X + 2, bounds.Y + (bounds.Height - side) / 2, side, side);
                    bounds.X += side + 4;
                    bounds.Width -= side + 4;
                }
                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, Font, bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            if (GridLines)
            {
                e.Graphics.DrawRectangle(SystemPens.ControlLight, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
            base.OnDrawSubItem(e);
        }

        /// <summary>
        /// The list redraws itself whenever its items change: the controls of the cells whose item
        /// has left the list leave with it.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            foreach (EXControlListViewSubItem subItem in _ControlSubItems.ToArray())
            {
                // A cell may get its control before its item joins the list.
                if (subItem.Owner == null)
                {
                    subItem.Owner = FindOwner(subItem);
                }
                else if (subItem.Owner.ListView != this)
                {
                    _ControlSubItems.Remove(subItem);
                    subItem.MyControl.Dispose();
                }
            }
            base.OnInvalidated(e);
        }

        private ListViewItem FindOwner(ListViewItem.ListViewSubItem subItem)
        {
            foreach (ListViewItem item in Items)
            {
                if (item.SubItems.Contains(subItem))
                {
                    return item;
                }
            }
            return null;
        }
    }

    public class EXColumnHeader : ColumnHeader
    {
    }

    public class EXListViewItem : ListViewItem
    {
    }

    /// <summary>An item whose first cell shows an image before its text.</summary>
    public class EXImageListViewItem : EXListViewItem
    {
        public Image MyImage;
    }

    public class EXListViewSubItem : ListViewItem.ListViewSubItem
    {
        public EXListViewSubItem()
        {
        }

        public EXListViewSubItem(string text)
        {
            Text = text;
        }
    }

    /// <summary>A cell that holds a control instead of text.</summary>
    public class EXControlListViewSubItem : EXListViewSubItem
    {
        public Control MyControl;
        internal ListViewItem Owner;
    }
}
