/*
 * Builds a panel for one list item: a description label followed by a link that opens a log detail
 * dialog. SetMoreText keeps the link only when an XML log file named after the item's Tag exists
 * in the log directory, and hides it otherwise. The click handler rebuilds the same path and opens
 * the dialog with the item's second-column text.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EXControls;

namespace EvreLin
{
    public class DescriptionPanel : Panel
    {
        private FlowLayoutPanel _TextPanel;
        private Label _Description;
        private LinkLabel _More;
        private EXListView _ParentView;
        private EXListViewItem _ParentItem;
        /// <summary>
        /// This is the default log directory, and it ends with a separator because file names are
        /// appended directly. Any path given to SetLogPath needs the same trailing separator.
        /// </summary>
        private string _LogPath = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%") + "\\Alririo\\EvreLin\\Log\\LogWindow\\";

        public DescriptionPanel(EXListView view, EXListViewItem item)
        {
            _ParentView = view;
            _ParentItem = item;

            // The label and the link are added in that order, so the flow panel places the link
            // after the description.
            _TextPanel = new FlowLayoutPanel();
            _TextPanel.FlowDirection = FlowDirection.LeftToRight;
            this.Controls.Add(_TextPanel);
            _TextPanel.Dock = DockStyle.Fill;

            _Description = new Label();
            _Description.Visible = true;
            _Description.AutoEllipsis = true;
            _Description.AutoSize = true;
            _TextPanel.Controls.Add(_Description);

            _More = new LinkLabel();
            _More.Visible = true;
            _More.AutoEllipsis = true;
            _More.AutoSize = true;
            _More.Click += new EventHandler(_More_Click);
            _TextPanel.Controls.Add(_More);
        }

        public void SetDescription(string description)
        {
            _Description.Text = description;
        }

        public bool SetMoreText(string more, int padding)
        {
            // A Tag of 42 gives "<log dir>42.xml". A null Tag gives "<log dir>.xml", because
            // String.Format renders null as empty.
            string logFile = String.Format("{0}{1}.xml", _LogPath, _ParentItem.Tag);
            if (File.Exists(logFile))
            {
                _More.Text = more;
                // The link is offset by the description's current width, so SetDescription should
                // run first for that width to reflect the text.
                _More.Location = new Point(_Description.Width + padding, 0);
                return true;
            }
            _More.Visible = false;
            return false;
        }

        public void SetLogPath(string path)
        {
            _LogPath = path;
        }

        private void _More_Click(object sender, EventArgs e)
        {
            string logFile = String.Format("{0}{1}.xml", _LogPath, _ParentItem.Tag);
            // SubItems[1] is the second column, so the item needs at least two subitems.
            // ShowDialog blocks until the dialog closes.
            LogDetailWindow window = new LogDetailWindow(_ParentItem.SubItems[1].Text, logFile);
            window.ShowDialog();
        }
    }
}
