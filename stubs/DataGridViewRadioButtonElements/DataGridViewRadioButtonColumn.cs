// Stand-in for the DataGridViewRadioButtonElements grid column (third-party): each cell shows one
// radio button per item of its column, one under the other, and holds the chosen item as its
// value. A click on an item chooses it before the grid reports the cell's content click. Only the
// members that the album privacy dialog calls.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace DataGridViewRadioButtonElements
{
    public class DataGridViewRadioButtonColumn : DataGridViewColumn
    {
        private ArrayList _Items = new ArrayList();

        public DataGridViewRadioButtonColumn() : base(new DataGridViewRadioButtonCell())
        {
        }

        /// <summary>The choices that every cell of the column offers.</summary>
        public ArrayList Items
        {
            get { return _Items; }
        }

        /// <summary>The rows of the grid grow to show every choice, as the grid's row sizing would.</summary>
        protected override void OnDataGridViewChanged()
        {
            base.OnDataGridViewChanged();
            if (DataGridView != null)
            {
                DataGridView.RowsAdded += delegate (object sender, DataGridViewRowsAddedEventArgs e)
                {
                    for (int i = e.RowIndex; i < e.RowIndex + e.RowCount; i++)
                    {
                        DataGridView.Rows[i].Height = Math.Max(DataGridView.Rows[i].Height, DataGridViewRadioButtonCell.HeightFor(_Items.Count));
                    }
                };
            }
        }
    }

    public class DataGridViewRadioButtonCell : DataGridViewCell
    {
        private const int ItemHeight = 18;
        private const int Margin = 2;

        public override Type ValueType
        {
            get { return typeof(string); }
        }

        public override Type FormattedValueType
        {
            get { return typeof(string); }
        }

        private ArrayList Items
        {
            get
            {
                DataGridViewRadioButtonColumn column = OwningColumn as DataGridViewRadioButtonColumn;
                return column == null ? new ArrayList() : column.Items;
            }
        }

        /// <summary>The item under a point of the cell, or -1.</summary>
        private int ItemAt(int y)
        {
            int index = (y - Margin) / ItemHeight;
            return (y >= Margin && index < Items.Count) ? index : -1;
        }

        internal static int HeightFor(int items)
        {
            return items * ItemHeight + 2 * Margin;
        }

        protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
        {
            return new Size(100, HeightFor(Items.Count));
        }

        protected override Rectangle GetContentBounds(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
        {
            if (DataGridView == null || rowIndex < 0 || ColumnIndex < 0)
            {
                return Rectangle.Empty;
            }
            return new Rectangle(Point.Empty, DataGridView.GetCellDisplayRectangle(ColumnIndex, rowIndex, false).Size);
        }

        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseDown(e);
            int index = ItemAt(e.Y);
            if (DataGridView != null && e.RowIndex >= 0 && index >= 0)
            {
                DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = Items[index];
                DataGridView.InvalidateCell(e.ColumnIndex, e.RowIndex);
            }
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            bool selected = (cellState & DataGridViewElementStates.Selected) != 0;
            using (Brush back = new SolidBrush(selected ? cellStyle.SelectionBackColor : cellStyle.BackColor))
            {
                graphics.FillRectangle(back, cellBounds);
            }
            PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
            Color fore = selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor;
            for (int i = 0; i < Items.Count; i++)
            {
                string text = Convert.ToString(Items[i]);
                Rectangle glyph = new Rectangle(cellBounds.X + 4, cellBounds.Y + Margin + i * ItemHeight + 2, 13, 13);
                ControlPaint.DrawRadioButton(graphics, glyph, text == Convert.ToString(formattedValue) ? ButtonState.Checked : ButtonState.Normal);
                TextRenderer.DrawText(graphics, text, cellStyle.Font, new Point(glyph.Right + 4, glyph.Y - 1), fore);
            }
        }
    }
}
