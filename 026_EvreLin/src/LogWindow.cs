/*
 * Lists sync history from an XML log file in a per-user folder. Each row has a status icon, a
 * profile name, a sync time and a description panel. The constructor chooses the folder, sets and
 * sizes the columns, loads the file through LogToListView, then raises the column minimums to fit
 * the loaded text. lvLog_ColumnWidthChanging enforces those minimums when the user drags a column.
 * Clear All deletes the whole log folder after confirmation. LogPath is static, so the folder a
 * constructor picks is shared by every instance.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Utilities;
using EXControls;

namespace EvreLin
{
	/// <summary>
	/// Represents the EvreLin LogWindow
	/// </summary>
	public class LogWindow : Form
	{
		#region Member Variables
		/// <summary>
		/// Default folder. The constructor may replace it depending on the OS version.
		/// </summary>
		private static string LogPath = string.Format("{0}\\Alririo\\EvreLin\\Log\\LogWindow\\", Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"));
		private static string XmlFile = "EvreLinLogWindow.xml";
		/// <summary>
		/// Minimum widths in pixels. The constructor and LogToListView overwrite them from measured
		/// text, and the resize handler compares drags against them.
		/// </summary>
		private int _MinStatusWidth = 80;
		private int _MinProfileNameWidth = 100;
		private int _MinSyncTimeWidth = 130;
		private int _MinDescriptionWidth = 180;
		/// <summary>
		/// Spacing given to each description panel's more-text layout, and counted twice in the
		/// minimum description width.
		/// </summary>
		private int _Padding = 15;
		#endregion Member Variables

		#region Constructor
		public LogWindow()
		{
			OperatingSystem osVersion = Environment.OSVersion;
			// Version 5.1 uses %APPDATA% and major version 6 uses %LOCALAPPDATA%. Any other
			// version keeps the default path.
			if (osVersion.Version.Major == 5 && osVersion.Version.Minor == 1)
			{
				LogPath = string.Format("{0}\\Alririo\\EvreLin\\Log\\LogWindow\\", Environment.ExpandEnvironmentVariables("%APPDATA%"));
			}
			else if (osVersion.Version.Major == 6)
			{
				LogPath = string.Format("{0}\\Alririo\\EvreLin\\Log\\LogWindow\\", Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%"));
			}

			InitializeComponent();
			DPIUtilities.ScaleControl(this);

			lvLog.MySortBrush = SystemBrushes.Control;
			lvLog.MyHighlightBrush = new SolidBrush(Color.White);
			lvLog.GridLines = true;
			lvLog.ControlPadding = 1;
			lvLog.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			lvLog.MultiSelect = false;

			chStatus.Text = StringTable.EvreLin_LogWindow_Status;
			chProfileName.Text = StringTable.EvreLin_LogWindow_ProfileName;
			chSyncTime.Text = StringTable.EvreLin_LogWindow_SyncTime;
			chDescription.Text = StringTable.EvreLin_LogWindow_Description;

			// Starting widths are scaled for DPI. Below, they only grow if the content needs more
			// room.
			chStatus.Width = DPIUtilities.ScaleX(100);
			chProfileName.Width = DPIUtilities.ScaleX(120);
			chSyncTime.Width = DPIUtilities.ScaleX(150);
			chDescription.Width = -2;

			// Icons are used by position. LogToListView maps Completed and unknown statuses to 0,
			// Failed to 1, Cancelled to 2 and Conflict to 3.
			imlStatus.ImageSize = new Size(DPIUtilities.ScaleX(20), DPIUtilities.ScaleY(20));
			imlStatus.Images.Add(Images.LogWindow_01);
			imlStatus.Images.Add(Images.LogWindow_02);
			imlStatus.Images.Add(Images.LogWindow_03);
			imlStatus.Images.Add(Images.LogWindow_04);

			lvLog.ColumnWidthChanging += lvLog_ColumnWidthChanging;

			// A load failure is only written to the debug log. Rows added before the failure stay,
			// and the window still opens.
			try
			{
				LogToListView();
			}
			catch (Exception ex)
			{
				Log.WriteLog("LogWindow", Level.DEBUG,
					MethodBase.GetCurrentMethod().Name +
					", exception caught in LogToListView(): " + ex.Message + "\r\nStackTrace: " + ex.StackTrace +
					"\r\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : "NONE") +
					"\r\nInnerStackTrace: " + (ex.InnerException != null ? ex.InnerException.StackTrace : "NONE"));
			}

			// Find out the best width of each column.
			_MinStatusWidth = GetFitWidth(0) + DPIUtilities.ScaleX(20);
			// The status minimum above also adds 20 scaled pixels for the icon. The profile and
			// time minimums are the measured text alone.
			_MinProfileNameWidth = GetFitWidth(1);
			_MinSyncTimeWidth = GetFitWidth(2);

			// Each column is widened to its minimum, never narrowed. A 100-pixel status column
			// with a measured minimum of 92 stays 100; with a minimum of 130 it becomes 130.
			chStatus.Width = chStatus.Width < _MinStatusWidth ? _MinStatusWidth : chStatus.Width;
			chProfileName.Width = chProfileName.Width < _MinProfileNameWidth ? _MinProfileNameWidth : chProfileName.Width;
			chSyncTime.Width = chSyncTime.Width < _MinSyncTimeWidth ? _MinSyncTimeWidth : chSyncTime.Width;

			// temp is the room left for the description column. For example, a 600-wide list with
			// columns of 100, 120 and 150 leaves 230. With a 300 minimum the description becomes
			// 300; otherwise its current width is kept.
			int temp = lvLog.Width - chStatus.Width - chProfileName.Width - chSyncTime.Width;
			chDescription.Width = temp < _MinDescriptionWidth ? _MinDescriptionWidth : chDescription.Width;
			Log.WriteLog("LogWindow", Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", chDescription.Width: " + chDescription.Width);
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
		private Label label1;
		private Button btnClose;
		private ToolTip lvLogToolTip;
		private ImageList imlStatus;
		private EXListView lvLog;
		private EXColumnHeader chProfileName;
		private EXColumnHeader chSyncTime;
		private EXColumnHeader chStatus;
		private EXColumnHeader chDescription;
		private Button btnClearAll;

		/// <summary>
		/// Picks the longest string by character count, not by drawn width, from the header and
		/// each row's subitem at this index. It then measures that string in the list font and adds
		/// 10 pixels. Index 0 is the row's own text.
		/// </summary>
		private int GetFitWidth(int column_index)
		{
			string temp = lvLog.Columns[column_index].Text;
			foreach (EXListViewItem item in lvLog.Items)
			{
				if (item.SubItems[column_index].Text.Length > temp.Length)
				{
					temp = item.SubItems[column_index].Text;
				}
			}
			Size size = TextRenderer.MeasureText(temp, lvLog.Font);
			return size.Width + 10;
		}

		/// <summary>
		/// If a drag would take a column below its minimum, the change is cancelled and NewWidth is
		/// reset to the current width. Columns after index 3 are not checked.
		/// </summary>
		private void lvLog_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{
			if (e.ColumnIndex == 0)
			{
				if (e.NewWidth < _MinStatusWidth)
				{
					// If the width is narrower than the minimum width, cancel this operation.
					e.Cancel = true;
					e.NewWidth = ((ListView)sender).Columns[e.ColumnIndex].Width;
				}
			}
			else if (e.ColumnIndex == 1)
			{
				if (e.NewWidth < _MinProfileNameWidth)
				{
					// If the width is narrower than the minimum width, cancel this operation.
					e.Cancel = true;
					e.NewWidth = ((ListView)sender).Columns[e.ColumnIndex].Width;
				}
			}
			else if (e.ColumnIndex == 2)
			{
				if (e.NewWidth < _MinSyncTimeWidth)
				{
					// If the width is narrower than the minimum width, cancel this operation.
					e.Cancel = true;
					e.NewWidth = ((ListView)sender).Columns[e.ColumnIndex].Width;
				}
			}
			else if (e.ColumnIndex == 3)
			{
				if (e.NewWidth < _MinDescriptionWidth)
				{
					// If the width is narrower than the minimum width, cancel this operation.
					e.Cancel = true;
					e.NewWidth = ((ListView)sender).Columns[e.ColumnIndex].Width;
					Log.WriteLog("LogWindow", Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", set e.NewWidth to " + ((ListView)sender).Columns[e.ColumnIndex].Width);
				}
			}
			// Repaints after every change, cancelled or not. The list is owner-drawn and hosts
			// panels in its description cells.
			lvLog.Invalidate();
		}

		/// <summary>
		/// Each root child becomes a row tagged with the Guid from its name attribute. Child
		/// elements add subitems in the order they appear, so the file must list them in column
		/// order. Status sets the row's own text and icon. The method also sets
		/// _MinDescriptionWidth from the longest description, and enables Clear All only if at
		/// least one row was loaded.
		/// </summary>
		private void LogToListView()
		{
			string XmlFilePath = LogPath + XmlFile;
			bool hasLog = false;
			if (File.Exists(XmlFilePath))
			{
				lvLog.Items.Clear();
				XmlDocument xmldoc = new XmlDocument();
				xmldoc.XmlResolver = null;
				xmldoc.Load(XmlFilePath);
				XmlNode root = xmldoc.DocumentElement;
				int adjustDescriptionWidth = 0;
				string maxDescriptionString = "";
				foreach (XmlNode node in root.ChildNodes)
				{
					EXImageListViewItem lvi = new EXImageListViewItem();
					lvi.Tag = new Guid(node.Attributes["name"].Value);
					foreach (XmlNode item in node.ChildNodes)
					{
						// We should add the items by cloumns order
						if (item.Attributes["name"].Value == "ProfileName")
						{
							EXListViewSubItem lvsi = new EXListViewSubItem(item.InnerText);
							lvsi.Tag = lvsi.Text;
							lvi.SubItems.Add(lvsi);
						}

						if (item.Attributes["name"].Value == "SyncTime")
						{
							// SyncTime holds a Windows file time. A value that cannot be parsed
							// leaves DateTime.MinValue, and that value is still shown.
							DateTime dateResult = DateTime.MinValue;
							try
							{
								long timeInt64 = Convert.ToInt64(item.InnerText);
								dateResult = DateTime.FromFileTime(timeInt64);
							}
							catch
							{
							}
							DateTime tempDateTime = dateResult.ToLocalTime();
							EXListViewSubItem lvsi = new EXListViewSubItem(tempDateTime.ToString());
							lvsi.Tag = lvsi.Text;
							lvi.SubItems.Add(lvsi);
						}

						// The "Status" must be created before ErrorCode
						if (item.Attributes["name"].Value == "Status")
						{
							// The row text is looked up in ErrorCodes using the raw status as the
							// key. If the lookup throws, the raw status is kept.
							string statusMessage = item.InnerText;
							try
							{
								statusMessage = (string)ErrorCodes.ResourceManager.GetObject(item.InnerText);
							}
							catch
							{
							}
							lvi.Text = statusMessage;
							// The icon is chosen from the raw status, not the localized text. An
							// unknown status gets the Completed icon.
							switch (item.InnerText)
							{
								case "Completed":
									lvi.MyImage = imlStatus.Images[0];
									break;
								case "Failed":
									lvi.MyImage = imlStatus.Images[1];
									break;
								case "Cancelled":
									lvi.MyImage = imlStatus.Images[2];
									break;
								case "Conflict":
									lvi.MyImage = imlStatus.Images[3];
									break;
								default:
									lvi.MyImage = imlStatus.Images[0];
									break;
							}
						}

						if (item.Attributes["name"].Value == "ErrorCode")
						{
							// The key is "Error_" plus the code, so code 5 looks up Error_5. A
							// missing key returns null, which becomes empty text and is written to
							// the debug log.
							string descriptionString = "";
							try
							{
								descriptionString = (string)ErrorCodes.ResourceManager.GetObject("Error_" + item.InnerText);
							}
							catch
							{
							}

							if (descriptionString == null)
							{
								descriptionString = String.Empty;
								Log.WriteLog("LogWindow", Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", cannot convert error message from Error_" + item.InnerText);
							}

							// There may be "read more" below.
							EXControlListViewSubItem eclvsi = new EXControlListViewSubItem();
							// The description is shown in a DescriptionPanel placed in an
							// otherwise empty subitem. SetMoreText reports whether a more link was
							// added.
							DescriptionPanel dp = new DescriptionPanel(lvLog, lvi);
							dp.SetLogPath(LogPath);
							dp.SetDescription(descriptionString);
							bool hasReadMore = dp.SetMoreText(StringTable.EvreLin_LogWindow_More, _Padding);
							if (hasReadMore == true)
							{
								// Get read more width, add it to adjustDescriptionWidth later
								adjustDescriptionWidth = DPIUtilities.ScaleX(20);
							}

							// The longest description is chosen by character count, including the
							// more text when the link is shown.
							string compareString = hasReadMore == true ? descriptionString + StringTable.EvreLin_LogWindow_More : descriptionString;
							if (compareString.Length > maxDescriptionString.Length)
							{
								maxDescriptionString = compareString;
							}

							lvi.SubItems.Add(eclvsi);
							lvLog.AddControlToSubItem(dp, eclvsi);
						}
					}
					lvLog.Items.Add(lvi);
					hasLog = true;
				}
				// Get the max string width according to its font.
				Size size = TextRenderer.MeasureText(maxDescriptionString, lvLog.Font);
				// For example, text measuring 250, padding 15 and a link adjustment of 20 give 250
				// + 30 + 20 = 300.
				_MinDescriptionWidth = size.Width + (2 * _Padding) + adjustDescriptionWidth;
				Log.WriteLog("LogWindow", Level.DEBUG, MethodBase.GetCurrentMethod().Name + ", max_string: " + maxDescriptionString + ", font: " + lvLog.Font + ", DescriptnWidth = " + size.Width + " + 2*" + _Padding + " + " + adjustDescriptionWidth);
			}
			btnClearAll.Enabled = hasLog;
		}

		private void btnClearAll_Click(object sender, EventArgs e)
		{
			// Only a Yes answer continues. The folder is deleted recursively, including anything
			// else in it. Errors are swallowed, leaving the list unchanged.
			DialogResult result = MessageBox.Show(StringTable.EvreLin_LogWindow_ConfirmClearAll, StringTable.USBDrive_USBDriveProfileManager_Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (result == DialogResult.No)
			{
				return;
			}

			try
			{
				if (Directory.Exists(LogPath) == true)
				{
					Directory.Delete(LogPath, true);
					lvLog.Items.Clear();
					btnClearAll.Enabled = false;
				}
			}
			catch
			{
			}
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogWindow));
			this.label1 = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.lvLogToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.imlStatus = new System.Windows.Forms.ImageList(this.components);
			this.btnClearAll = new System.Windows.Forms.Button();
			this.lvLog = new EXControls.EXListView();
			this.chStatus = new EXControls.EXColumnHeader();
			this.chProfileName = new EXControls.EXColumnHeader();
			this.chSyncTime = new EXControls.EXColumnHeader();
			this.chDescription = new EXControls.EXColumnHeader();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.Name = "btnClose";
			this.btnClose.UseVisualStyleBackColor = true;
			// 
			// imlStatus
			// 
			this.imlStatus.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.imlStatus, "imlStatus");
			this.imlStatus.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// btnClearAll
			// 
			resources.ApplyResources(this.btnClearAll, "btnClearAll");
			this.btnClearAll.Name = "btnClearAll";
			this.btnClearAll.UseVisualStyleBackColor = true;
			this.btnClearAll.Click += new System.EventHandler(this.btnClearAll_Click);
			// 
			// lvLog
			// 
			this.lvLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chStatus,
            this.chProfileName,
            this.chSyncTime,
            this.chDescription});
			this.lvLog.ControlPadding = 4;
			resources.ApplyResources(this.lvLog, "lvLog");
			this.lvLog.FullRowSelect = true;
			this.lvLog.GridLines = true;
			this.lvLog.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvLog.MultiSelect = false;
			this.lvLog.Name = "lvLog";
			this.lvLog.OwnerDraw = true;
			this.lvLog.UseCompatibleStateImageBehavior = false;
			this.lvLog.View = System.Windows.Forms.View.Details;
			// 
			// chStatus
			// 
			resources.ApplyResources(this.chStatus, "chStatus");
			// 
			// chProfileName
			// 
			resources.ApplyResources(this.chProfileName, "chProfileName");
			// 
			// chSyncTime
			// 
			resources.ApplyResources(this.chSyncTime, "chSyncTime");
			// 
			// chDescription
			// 
			resources.ApplyResources(this.chDescription, "chDescription");
			// 
			// LogWindow
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lvLog);
			this.Controls.Add(this.btnClearAll);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogWindow";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion UI Controls and Related Functions
	}
}
