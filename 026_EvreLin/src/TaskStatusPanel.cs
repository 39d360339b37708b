/*
 * Draws the status column of one task row in an EXListView, showing either a progress bar or a
 * status icon with a text label, depending on the task state passed to SetStatus. Like the profile
 * panel, it listens to the shared view's SelectedIndexChanged, sets Selected for its own row and
 * redraws a highlight frame in OnPaint. Mouse presses on the bar, label or background mark the
 * owning list item selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Plugin;
using Utilities;

namespace EvreLin
{
    public class TaskStatusPanel : Panel
    {        
        private ProgressBar         _ProgressBar;
        private PictureBox          _StatusIcon;
        private Label               _StatusLabel;
        private EXControls.EXListView       _ParentView;
        private EXControls.EXListViewItem   _ParentItem;
        public bool                 Selected;

        public TaskStatusPanel(EXControls.EXListView view, EXControls.EXListViewItem item)
        {
            _ParentView = view;
            _ParentItem = item;

            // The progress bar and the icon-and-label pair share the same row area, and SetStatus
            // keeps only one of them visible; until SetStatus is called, the icon and an empty
            // label are shown.
            _ProgressBar = new ProgressBar();
            _ProgressBar.Size = new Size(120, 15);
            _ProgressBar.Location = new Point(0, 26);
            _ProgressBar.Minimum = 0;
            _ProgressBar.Maximum = 100;
            _ProgressBar.Visible = false;
            Controls.Add(_ProgressBar);

            _StatusIcon = new PictureBox();
            _StatusIcon.Size = new Size(20,20);
            _StatusIcon.Location = new Point(2, 23);
            _StatusIcon.Visible = true;
            _StatusIcon.SizeMode = PictureBoxSizeMode.StretchImage;
            Controls.Add(_StatusIcon);

            _StatusLabel = new Label();
            _StatusLabel.Location = new Point(25, 26);
            _StatusLabel.Visible = true;
            _StatusLabel.AutoEllipsis = true;
            _StatusLabel.AutoSize = false;
            Controls.Add(_StatusLabel);

            _ProgressBar.MouseDown += new MouseEventHandler(TaskStatusPanel_MouseDown);
            _StatusLabel.MouseDown += new MouseEventHandler(TaskStatusPanel_MouseDown);
            MouseDown += new MouseEventHandler(TaskStatusPanel_MouseDown);
            Resize += new EventHandler(TaskStatusPanel_Resize);
            _ParentView.SelectedIndexChanged += new EventHandler(_ParentView_SelectedIndexChanged);

            DPIUtilities.ScaleControl(this);
        }

        private void _ParentView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the first selected item is compared with this panel's row; when nothing is
            // selected, the highlight is cleared.
            if (_ParentView.SelectedItems.Count > 0)
            {
                if (_ParentView.SelectedItems[0] != _ParentItem)
                {
                    Selected = false;
                }
                else
                {
                    Selected = true;
                }
                Invalidate();
            }
            else
            {
                Selected = false;
                Invalidate();
            }
        }

        /// <summary>
        /// Fills the background and, when selected, draws scaled 4-pixel bars on the top, right and
        /// bottom edges, leaving the left edge open; base.OnPaint runs last, so any Paint
        /// subscribers draw over the frame.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(BackColor), 0, 0, Width, Height);
            if (Selected)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(106, 164, 204)), 0, 0, Width, DPIUtilities.ScaleY(4));
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(106, 164, 204)), Width - DPIUtilities.ScaleX(4), 0, DPIUtilities.ScaleX(4), Height);
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(106, 164, 204)), 0, Height - DPIUtilities.ScaleY(4), Width, DPIUtilities.ScaleY(4));
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Draws the same background and frame as OnPaint.
        /// </summary>
        private void TaskStatusPanel_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(BackColor), 0, 0, Width, Height);
            if (Selected)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(106, 164, 204)), 0, 0, Width, DPIUtilities.ScaleY(4));
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(106, 164, 204)), Width - DPIUtilities.ScaleX(4), 0, DPIUtilities.ScaleX(4), Height);
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(106, 164, 204)), 0, Height - DPIUtilities.ScaleY(4), Width, DPIUtilities.ScaleY(4));
            }
        }

        private void TaskStatusPanel_Resize(object sender, EventArgs e)
        {
            // Widths follow the panel, leaving 24 and 29 scaled pixels to the right of the bar and
            // the label; Invalidate is needed because the frame's position depends on Width.
            _ProgressBar.Width = Width - _ProgressBar.Left - DPIUtilities.ScaleX(24);
            _StatusLabel.Width = Width - _StatusLabel.Left - DPIUtilities.ScaleX(29);
            Invalidate();
        }

        private void TaskStatusPanel_MouseDown(object sender, MouseEventArgs e)
        {
            // Marks the owning item selected, so a click here acts like a click on the row itself.
            _ParentItem.Selected = true;
        }

        /// <summary>
        /// Running shows the bar and sets it to progress, which ProgressBar requires to lie within
        /// 0 to 100 or it throws ArgumentOutOfRangeException. Any other status hides the bar and
        /// shows the icon and label; Waiting clears the icon, and a status outside the four listed
        /// cases keeps the previous icon and text.
        /// </summary>
        public void SetStatus(ProfileTaskStatus status, int progress)
        {
            if (status != ProfileTaskStatus.Running)
            {   
                _ProgressBar.Visible = false;
                _StatusIcon.Visible = true;
                _StatusLabel.Visible = true;                
                switch (status)
                {
                    case ProfileTaskStatus.Waiting:
                        _StatusIcon.Image = null;
                        _StatusLabel.Text = StringTable.EvreLin_SyncProgressWindow_Waiting;
                        break;
                    case ProfileTaskStatus.Completed:
                        _StatusIcon.Image = Images.LogWindow_01;
                        _StatusLabel.Text = StringTable.EvreLin_SyncProgressWindow_Completed;
                        break;
                    case ProfileTaskStatus.Cancelled:
                        _StatusIcon.Image = Images.LogWindow_02;
                        _StatusLabel.Text = StringTable.EvreLin_SyncProgressWindow_Cancelled;
                        break;
                    case ProfileTaskStatus.Failed:
                        _StatusIcon.Image = Images.LogWindow_03; 
                        _StatusLabel.Text = StringTable.EvreLin_SyncProgressWindow_Failed;
                        break;
                }                
            }
            else
            {
                _ProgressBar.Visible = true;
                _ProgressBar.Value = progress;
                _StatusIcon.Visible = false;
                _StatusLabel.Visible = false;
            }
        }
    }
}
