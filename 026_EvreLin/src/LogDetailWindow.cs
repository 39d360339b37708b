/*
 * Shows one profile's log entries in a two-column list read from an XML file. The constructor sets
 * the localized header texts, stores the file path and fills the list at once. If the file does
 * not exist, the list stays empty.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Utilities;

namespace EvreLin
{
	/// <summary>
	/// Represents the EvreLin LogDetailWindow
	/// </summary>
	public class LogDetailWindow : Form
	{
		#region Member Variables
		private string _FileName;
		#endregion Member Variables

		#region Constructor
		public LogDetailWindow(string profilename, string filename)
		{
			InitializeComponent();
			DPIUtilities.ScaleControl(this);
			lbProfileName.Text = string.Format("{0}: {1}", StringTable.EvreLin_LogWindow_ProfileName, profilename);
            chItemName.Text = StringTable.EvreLin_LogDetailWindow_ItemName;
            chDescription.Text = StringTable.EvreLin_LogWindow_Description;
			_FileName = filename;
			// A width of -2 makes the last column fill the remaining width of the list.
			chDescription.Width = -2;
			LogToListView();
		}
		#endregion Constructor

		#region Protected UI Controls Member Variables
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion Protected UI Controls Member Variables

		#region UI Controls and Related Functions
		System.ComponentModel.IContainer components;
		private ListView lvLog;
		private Label lbProfileName;
		private ColumnHeader chItemName;
		private ColumnHeader chDescription;

		/// <summary>
		/// Each child of the root becomes one row, tagged with a Guid parsed from its name
		/// attribute. ItemName sets the row text and tooltip, Description adds a subitem, and other
		/// names are ignored. A missing name attribute or a value that is not a Guid throws out of
		/// the constructor.
		/// </summary>
		private void LogToListView()
		{
			if (File.Exists(_FileName))
			{
				lvLog.Items.Clear();
				XmlDocument xmldoc = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched while loading.
				xmldoc.XmlResolver = null;
				xmldoc.Load(_FileName);
				XmlNode root = xmldoc.DocumentElement;
				foreach (XmlNode node in root.ChildNodes)
				{
					ListViewItem lvi = new ListViewItem();
					lvi.Tag = new Guid(node.Attributes["name"].Value);
					foreach (XmlNode item in node.ChildNodes)
					{
						// We should add the items by cloumns order
						if (item.Attributes["name"].Value == "ItemName")
						{
							lvi.Text = item.InnerText;
							lvi.ToolTipText = lvi.Text;
						}
						if (item.Attributes["name"].Value == "Description")
						{
							ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
							subItem.Text = item.InnerText;
							lvi.SubItems.Add(subItem);
						}
					}
					lvLog.Items.Add(lvi);
				}
			}
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogDetailWindow));
			this.lvLog = new System.Windows.Forms.ListView();
			this.chItemName = new System.Windows.Forms.ColumnHeader();
			this.chDescription = new System.Windows.Forms.ColumnHeader();
			this.lbProfileName = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lvLog
			// 
			this.lvLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chItemName,
            this.chDescription});
			resources.ApplyResources(this.lvLog, "lvLog");
			this.lvLog.FullRowSelect = true;
			this.lvLog.GridLines = true;
			this.lvLog.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvLog.MultiSelect = false;
			this.lvLog.Name = "lvLog";
			this.lvLog.ShowItemToolTips = true;
			this.lvLog.UseCompatibleStateImageBehavior = false;
			this.lvLog.View = System.Windows.Forms.View.Details;
			// 
			// chItemName
			// 
			resources.ApplyResources(this.chItemName, "chItemName");
			// 
			// chDescription
			// 
			resources.ApplyResources(this.chDescription, "chDescription");
			// 
			// lbProfileName
			// 
			resources.ApplyResources(this.lbProfileName, "lbProfileName");
			this.lbProfileName.Name = "lbProfileName";
			// 
			// LogDetailWindow
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lbProfileName);
			this.Controls.Add(this.lvLog);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogDetailWindow";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion UI Controls and Related Functions
	}
}
