/*
 * Draws the profile column of one task row in an EXListView: a profile-type icon, a bold name and
 * a description, whose text SetName and SetDescription fill in. Every panel listens to the shared
 * view's SelectedIndexChanged and switches between a normal and a selected icon. It also sets
 * Selected, which its Paint handler turns into a highlight frame. A mouse press on the icon,
 * labels or background selects the owning list item, which in turn drives that highlight.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Plugin;
using Utilities;

namespace EvreLin
{
    public class TaskProfilePanel : Panel
    {   
        private PictureBox      _ProfileTypePictureBox;
        private Image           _NormalImage;
        private Image           _SelectedImage;
        private Label           _NameLabel;
        private Label           _DescriptionLabel;
        private EXControls.EXListView   _ParentView;
        private EXControls.EXListViewItem   _ParentItem;
        public bool Selected;
        
        public TaskProfilePanel(EXControls.EXListView view, EXControls.EXListViewItem item) 
        {
            _ParentView = view;
            _ParentItem = item;

            _ProfileTypePictureBox = new PictureBox();
            _ProfileTypePictureBox.Size = new Size(40,40);
            _ProfileTypePictureBox.Location = new Point(10, 14);
            _ProfileTypePictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            Controls.Add(_ProfileTypePictureBox);

            // The item's Tag must hold a ProfileTask; any other value makes the cast throw.
            ProfileTask task = (ProfileTask)item.Tag;
            Profile profile = task.Profile;

            // Resource names include the profile type as a three-digit number; the S_N name is the
            // normal icon and the S_F name, loaded next, is the selected one. A missing resource
            // leaves the field null, and the selection handler then keeps whatever icon is shown.
            string picture = DPIUtilities.SwitchDPI(String.Format("ProfileType_Image_S_N_{0:000}", (int)profile.GetProfileType()));
            try
            {
                _NormalImage = (Image)(Images.ResourceManager.GetObject(picture));
                _ProfileTypePictureBox.Image = _NormalImage;
            }
            catch
            {}

            picture = DPIUtilities.SwitchDPI(String.Format("ProfileType_Image_S_F_{0:000}", (int)profile.GetProfileType()));
            try
            {
                _SelectedImage = (Image)(Images.ResourceManager.GetObject(picture));
            }
            catch
            {}

            _NameLabel = new Label();
            _NameLabel.Font = new Font("Segoe UI", 11, FontStyle.Bold);
            _NameLabel.Location = new Point(58, 5);
            _NameLabel.Width = 232;
            _NameLabel.AutoSize = false;
            _NameLabel.AutoEllipsis = true;
            _NameLabel.ForeColor = Color.FromArgb(46, 130, 188);
            Controls.Add(_NameLabel);

            _DescriptionLabel = new Label();
            _DescriptionLabel.Font = new Font("Segoe UI", 10);
            _DescriptionLabel.Location = new Point(58, 25);
            _DescriptionLabel.Width = 232;
            _DescriptionLabel.AutoSize = false;
            _DescriptionLabel.AutoEllipsis = true;
            Controls.Add(_DescriptionLabel);

            // Child controls receive their own mouse presses, so each one is sent to the same
            // handler to make the whole panel clickable.
            _ProfileTypePictureBox.MouseDown += new MouseEventHandler(TaskProfilePanel_MouseDown);
            _NameLabel.MouseDown += new MouseEventHandler(TaskProfilePanel_MouseDown);
            _DescriptionLabel.MouseDown += new MouseEventHandler(TaskProfilePanel_MouseDown);
            MouseDown += new MouseEventHandler(TaskProfilePanel_MouseDown);
            _ParentView.SelectedIndexChanged += new EventHandler(_ParentView_SelectedIndexChanged);
            Resize += new EventHandler(TaskProfilePanel_Resize);
            Paint += new PaintEventHandler(TaskProfilePanel_Paint);

            DPIUtilities.ScaleControl(this);
        }

        private void TaskProfilePanel_Paint(object sender, PaintEventArgs e)
        {
            // Repaints the full background, then, for a selected row, draws scaled 4-pixel bars on
            // the top, left and bottom edges and leaves the right edge open; TaskStatusPanel draws
            // the top, right and bottom edges instead.
            e.Graphics.FillRectangle(new SolidBrush(BackColor), 0, 0, Width, Height);
            if (Selected) 
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(106,164,204)), 0, 0, Width, DPIUtilities.ScaleY(4));
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(106,164,204)), 0, 0, DPIUtilities.ScaleX(4), Height);
                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(106,164,204)), 0, Height - DPIUtilities.ScaleX(4), Width, DPIUtilities.ScaleY(4));
            }
        }

        private void TaskProfilePanel_Resize(object sender, EventArgs e) {
            // Labels stretch from their left offset to the panel's right edge, replacing the fixed
            // 232-pixel width set in the constructor.
            _NameLabel.Width =  Width - _NameLabel.Left;
            _DescriptionLabel.Width = Width - _DescriptionLabel.Left;
        }

        private void _ParentView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the first selected item counts: the panel is highlighted when that item is its
            // own row, and cleared when another row or nothing is selected; Invalidate makes the
            // frame redraw.
            if (_ParentView.SelectedItems.Count > 0)
            {
                if (_ParentView.SelectedItems[0] != _ParentItem)
                {
                    if (_NormalImage != null)
                    {
                        _ProfileTypePictureBox.Image = _NormalImage;
                    }
                    Selected = false;
                }
                else
                {
                    if (_SelectedImage != null)
                    {
                        _ProfileTypePictureBox.Image = _SelectedImage;
                    }
                    Selected = true;
                }
                Invalidate();
            }
            else
            {
                if (_NormalImage != null)
                {
                    _ProfileTypePictureBox.Image = _NormalImage;
                }
                Selected = false;
                Invalidate();
            }
        }

        private void TaskProfilePanel_MouseDown(object sender, MouseEventArgs e)
        {
            // Sends the click to the list view by marking the owning item selected;
            // _ParentView_SelectedIndexChanged then updates the highlight.
            _ParentItem.Selected = true;
        }

        public void SetName(string name)
        {
            _NameLabel.Text = name;
        }

        public void SetDescription(string description)
        {
            _DescriptionLabel.Text = description;
        }
    }
}
