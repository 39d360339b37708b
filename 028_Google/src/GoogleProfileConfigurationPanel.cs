/*
 * Edits one sync profile in a WinForms panel: the account name and password, which data types to
 * sync, local folders for pictures and videos, which side wins a conflict, and the sync schedule.
 * The constructor builds four checkable list items from the profile's SyncItems flags, and the
 * public properties then read and write those items and the other controls. For a file item, the
 * Tag holds a UI prefix plus a display name plus the local path, and PhotoPath and VideoPath strip
 * that prefix off again. Save checks the required fields and raises ConfigurationSaved, which is
 * also raised on a schedule change and when the parent form closes. Album visibility is edited in
 * two background steps: a BackgroundWorker loads the album list into a dialog, and after OK a
 * separate STA thread writes it back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Google
{
/// <summary>
/// A profile configuration page hosted by the plugin framework; it is built once per profile and
/// owns its own list items and dialogs.
/// </summary>
public class GoogleProfileConfigurationPanel : Plugin.ProfileConfigurationPanel
{
	// For UI only (cannot be used as rigint folder path)
	private const string UI_FOLDER_PREFIX_PIM = "PIM;";
	/// <summary>
	/// Display names appended after UI_FOLDER_PREFIX_PIM to form the Tag of the PIM items; the
	/// editFolder handler uses the PIM prefix to skip these items.
	/// </summary>
	private const string UI_FOLDER_NAME_CONTACTS = "Contacts";
	private const string UI_FOLDER_NAME_CALENDAR = "Calendar";
	private const string UI_FOLDER_NAME_TASKS = "Tasks";
	// For UI only (cannot be used as rigint folder path)
	private const string UI_FOLDER_PREFIX_FILE = "FILE;";
	/// <summary>
	/// Appended after UI_FOLDER_PREFIX_FILE and followed by the local path in the Tag, so the Tag
	/// reads prefix + name + path.
	/// </summary>
	private const string UI_FOLDER_NAME_PICTURES = "Pictures (Picasa)";
	private const string UI_FOLDER_NAME_VIDEOS = "Videos (YouTube)";

	/// <summary>
	/// The profile whose SyncItems flags set the initial checkboxes. The edit-folder handler writes
	/// chosen folders straight into it as soon as the dialog returns OK, not when Save runs.
	/// </summary>
	private GoogleProfile _Profile;
	/// <summary>
	/// These four items are created in AddFolderToListView; the property guards below log and fall
	/// back to a default if they are still null.
	/// </summary>
	private FolderSelectionListViewItem _itemContacts;
	private FolderSelectionListViewItem _itemCalendar;
	private FolderSelectionListViewItem _itemPictures;
	private FolderSelectionListViewItem _itemVideos;
	/// <summary>
	/// Shared by the UI handler, the worker's DoWork and the album-saving thread; each checks it
	/// for null before use, and a new dialog replaces it on every menu click.
	/// </summary>
	private PicasaAlbumPrivacyDialog _dlgPicasaAlbumPrivacy;
	/// <summary>
	/// When set, closing the parent form no longer raises ConfigurationSaved.
	/// </summary>
	public bool IsDeleted = false;

	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.TabPage _DataTabPage;
	private System.Windows.Forms.TabPage _AccountTabPage;
	private System.Windows.Forms.CheckBox _SavePasswordCheckBox;
	private System.Windows.Forms.PictureBox _GoogleLogoPictureBox;
	private System.Windows.Forms.TextBox _PasswordTextBox;
	private System.Windows.Forms.TextBox _UsernameTextBox;
	private System.Windows.Forms.Label _PasswordLabel;
	private System.Windows.Forms.Label _UsernameLabel;
	private System.Windows.Forms.TabControl _OptionTabControl;
	private System.Windows.Forms.GroupBox _SyncDataGroupBox;
	private System.Windows.Forms.GroupBox _SyncPIMGroupBox;
	private FolderSelectionControl _DataFoldersCtrl;
	private FolderSelectionControl _PIMFoldersCtrl;
	private System.Windows.Forms.ImageList imlFolder;
	private System.Windows.Forms.ContextMenuStrip cmFolderOption;
	private System.Windows.Forms.ToolStripMenuItem editFolderToolStripMenuItem;
	private System.Windows.Forms.ToolStripMenuItem editAlbumVisibilityToolStripMenuItem;
	private System.Windows.Forms.TabPage _OptionTabPage;
	private System.Windows.Forms.GroupBox groupBox1;
	private System.Windows.Forms.GroupBox _SyncOptionsGroupBox;
	private System.Windows.Forms.Label _SyncOptionsLabel;
	private System.Windows.Forms.ComboBox _ScheduledSyncComboBox;
	private System.Windows.Forms.RadioButton _GoogleWinRadioButton;
	private System.Windows.Forms.RadioButton _PCWinRadioButton;
	private System.Windows.Forms.Panel _ProfileNamePanel;
	private System.Windows.Forms.TextBox _ProfileNameTextBox;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Label label2;
	private System.Windows.Forms.ImageList imlFolderDisabled;
	private System.Windows.Forms.Label _GoogleLogoLabel;


	/// <summary>
	/// Raised with sender null for automatic saves (schedule change, form close, Save(true)) and
	/// with this panel as sender for an explicit Save().
	/// </summary>
	public event EventHandler ConfigurationSaved;

	/// <summary>
	/// Order matters here: _Profile must be assigned before AddFolderToListView, which reads
	/// SyncItems, and the items must exist before the PhotoPath and VideoPath setters in the bInit
	/// branch run.
	/// </summary>
	public GoogleProfileConfigurationPanel(GoogleProfile profile, bool bInit)
	{
		InitializeComponent();
		// Sets the image size, scaled for DPI from a 56-pixel base, before any image is added.
		imlFolder.ImageSize = new System.Drawing.Size(Utilities.DPIUtilities.ScaleX(56), Utilities.DPIUtilities.ScaleY(56));
		imlFolder.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Contacts);
		imlFolder.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Calendar);
		imlFolder.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Tasks);
		imlFolder.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Documents);
		imlFolder.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Favorites);
		imlFolder.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Music);
		imlFolder.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Picture);
		imlFolder.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Video);
		imlFolder.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_CustomFolder);

		// The disabled list holds only contact and calendar images, matching the two items shown
		// in the PIM control.
		this.imlFolderDisabled.ImageSize = new System.Drawing.Size(Utilities.DPIUtilities.ScaleX(56), Utilities.DPIUtilities.ScaleY(56));
		this.imlFolderDisabled.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Contacts_D);
		this.imlFolderDisabled.Images.Add(Images_96DPI.GoogleProfileConfigureationPanel_Calendar_D);

		_DataFoldersCtrl.ItemDoubleClicked += new EventHandler(_DataFoldersCtrl_ItemDoubleClicked);
		this.editFolderToolStripMenuItem.Enabled = true;
		this.editAlbumVisibilityToolStripMenuItem.Visible = false;
		_Profile = profile;
		_ProfileNameTextBox.Text = _Profile.GetName();
		AddFolderToListView();
		// bInit true is a new profile: the name panel is shown, the account tab is opened, default
		// folders are applied, and the PC side wins conflicts.
		if (bInit)
		{
			_ProfileNamePanel.Visible = true;
			_OptionTabControl.SelectedIndex = 0;

			// An empty value makes each setter store the default local folder and create it on
			// disk if it does not exist yet.
			PhotoPath = String.Empty;
			VideoPath = String.Empty;

			_PCWinRadioButton.Checked = true;
			_GoogleWinRadioButton.Checked = false;

		}
		else
		{
			_ProfileNamePanel.Visible = false;
			// Shrink window by removing the profile name panel
			System.Drawing.Rectangle orgBound = this._OptionTabControl.Bounds;
			// deltaY is the height freed by hiding the name panel. For example, with the tab
			// control at Y=60, deltaY is 54, the tab control moves up to Y=6, and the panel
			// becomes 54 pixels shorter.
			int deltaY = orgBound.Y - 6;
			_OptionTabControl.SetBounds(
				orgBound.X,
				6,
				orgBound.Width,
				orgBound.Height
				);
			orgBound = this.Bounds;
			this.SetBounds(
				orgBound.X,
				orgBound.Y,
				orgBound.Width,
				orgBound.Height - deltaY
				);
			// Index 1 is the Data tab, since InitializeComponent adds the Account, Data and Option
			// pages in that order. The account name is locked for an existing profile.
			_OptionTabControl.SelectedIndex = 1;
			this._UsernameTextBox.Enabled = false;
		}
		// Index 6 maps to Time1Hour in ScheduleSyncSetting. ParentForm is still null here, so the
		// SelectedIndexChanged handler does not save.
		_ScheduledSyncComboBox.SelectedIndex = 6;
		//General setting
		_SavePasswordCheckBox.Checked = false;

		//remove the useless context menu
		_DataFoldersCtrl.ContextMenuStrip = null;

		// Without the PIM application, the PIM items are drawn with the disabled images.
		if (Utilities.ApplicationChecker.IsPIMInstalled())
		{
			_PIMFoldersCtrl.LargeImageList = imlFolder;
		}
		else
		{
			_PIMFoldersCtrl.LargeImageList = this.imlFolderDisabled;
		}

		Utilities.DPIUtilities.ScaleControl(this);
	}


	/// <summary>
	/// Explicit save, so ConfigurationSaved gets this panel as its sender.
	/// </summary>
	public override bool Save()
	{
		return Save(false);
	}

	/// <summary>
	/// Returns false without raising the event when the visible name field or the account name is
	/// empty; the password is not checked. Otherwise it returns true even if nothing is subscribed.
	/// bForce only changes the sender to null.
	/// </summary>
	public bool Save(bool bForce)
	{
		if (ProfileNameVisible && _ProfileNameTextBox.Text.Length == 0)
		{
			return false;
		}
		if (_UsernameTextBox.Text.Length == 0)
		{
			return false;
		}
		if (!(ConfigurationSaved == null))
		{
			if (bForce)
			{
				ConfigurationSaved(null, null);
			}
			else
			{
				ConfigurationSaved(this, null);
			}
		}
		return true;
	}


	protected override void OnPaint(PaintEventArgs e)
	{
		// The title image fills a 481x30 band at the top-left, scaled for DPI. It is drawn before
		// base.OnPaint, so Paint handlers can draw over it.
		e.Graphics.DrawImage(Images_96DPI.GoogleProfileConfigurationPanel_Title, 0, 0, Utilities.DPIUtilities.ScaleX(481), Utilities.DPIUtilities.ScaleY(30));
		base.OnPaint(e);
	}


	public string Username
	{
		get
		{
			return _UsernameTextBox.Text;
		}
		set
		{
			_UsernameTextBox.Text = value;
		}
	}

	public string Password
	{
		get
		{
			return _PasswordTextBox.Text;
		}
		set
		{
			_PasswordTextBox.Text = value;
		}
	}

	public bool SavePassword
	{
		get
		{
			return _SavePasswordCheckBox.Checked;
		}
		set
		{
			_SavePasswordCheckBox.Checked = value;
		}
	}

	/// <summary>
	/// This and the next three Sync properties map directly to an item's Checked state. Before the
	/// items exist, the getter logs and returns false and the setter logs and ignores the value.
	/// </summary>
	public bool SyncContacts
	{
		get
		{
			if (_itemContacts == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return false;
			}
			return _itemContacts.Checked;
		}
		set
		{
			if (_itemContacts == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return;
			}
			_itemContacts.Checked = value;
		}
	}

	public bool SyncCalendar
	{
		get
		{
			if (_itemCalendar == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return false;
			}
			return _itemCalendar.Checked;
		}
		set
		{
			if (_itemCalendar == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return;
			}
			_itemCalendar.Checked = value;
		}
	}

	public bool SyncPicasa
	{
		get
		{
			if (_itemPictures == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return false;
			}
			return _itemPictures.Checked;
		}
		set
		{
			if (_itemPictures == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return;
			}
			_itemPictures.Checked = value;
		}
	}

	public bool PicasaAlbumsPrivate
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	public bool SyncYoutube
	{
		get
		{
			if (_itemVideos == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return false;
			}
			return _itemVideos.Checked;
		}
		set
		{
			if (_itemVideos == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return;
			}
			_itemVideos.Checked = value;
		}
	}

	/// <summary>
	/// The getter strips the file prefix from the Tag, so "FILE;Pictures (Picasa)" followed by a
	/// path yields just the path. The Tag set by AddFolderToListView has no path, so before any
	/// setter call this returns an empty string.
	/// </summary>
	public string PhotoPath
	{
		get
		{
			if (_itemPictures == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return String.Empty;
			}
			string strTag = (string)_itemPictures.Tag;
			string strPrefix = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_PICTURES;
			if (strTag.StartsWith(strPrefix))
			{
				strTag = strTag.Substring(strPrefix.Length);
			}
			return strTag;
		}
		set
		{
			if (_itemPictures == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return;
			}
			// Null or empty falls back to the profile's default picture folder.
			// Directory.CreateDirectory can throw on I/O or permission errors, and that exception
			// reaches the caller of the setter.
			if (String.IsNullOrEmpty(value))
			{
				_itemPictures.Tag = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_PICTURES + GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_PICTURES;
				_itemPictures.ToolTipText = GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_PICTURES;
				if (!String.IsNullOrEmpty(GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_PICTURES) && !System.IO.Directory.Exists(GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_PICTURES))
				{
					System.IO.Directory.CreateDirectory(GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_PICTURES);
				}
			}
			else
			{
				_itemPictures.Tag = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_PICTURES + value;
				_itemPictures.ToolTipText = value;
			}
		}
	}

	/// <summary>
	/// Works like PhotoPath, using the videos prefix and the default video folder.
	/// </summary>
	public string VideoPath
	{
		get
		{
			if (_itemVideos == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return String.Empty;
			}
			string strTag = (string)_itemVideos.Tag;
			string strPrefix = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_VIDEOS;
			if (strTag.StartsWith(strPrefix))
			{
				strTag = strTag.Substring(strPrefix.Length);
			}
			return strTag;
		}
		set
		{
			if (_itemVideos == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", FolderSelectionListViewItem is null");
				return;
			}
			if (String.IsNullOrEmpty(value))
			{
				_itemVideos.Tag = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_VIDEOS + GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_VIDEOS;
				_itemVideos.ToolTipText = GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_VIDEOS;
				if (!String.IsNullOrEmpty(GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_VIDEOS) && !System.IO.Directory.Exists(GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_VIDEOS))
				{
					System.IO.Directory.CreateDirectory(GoogleProfile.DEFAULT_LOCAL_FOLDER_PATH_VIDEOS);
				}
			}
			else
			{
				_itemVideos.Tag = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_VIDEOS + value;
				_itemVideos.ToolTipText = value;
			}
		}
	}

	/// <summary>
	/// Setting true clears the other radio button. Setting false leaves the other one unchanged, so
	/// both can end up unchecked.
	/// </summary>
	public bool DefaultPCWin
	{
		get
		{
			return _PCWinRadioButton.Checked;
		}
		set
		{
			_PCWinRadioButton.Checked = value;
			if (_PCWinRadioButton.Checked)
			{
				_GoogleWinRadioButton.Checked = false;
			}
		}
	}

	public bool DefaultGoogleWin
	{
		get
		{
			return _GoogleWinRadioButton.Checked;
		}
		set
		{
			_GoogleWinRadioButton.Checked = value;
			if (_GoogleWinRadioButton.Checked)
			{
				_PCWinRadioButton.Checked = false;
			}
		}
	}

	/// <summary>
	/// Converts between combo index and schedule value. Indices 0 to 7 map in order from OnClose to
	/// Time1Day, and anything else, including -1 for no selection, reads as OnClose. Once the panel
	/// is on a form, a setter call that changes the index fires SelectedIndexChanged and so
	/// Save(true).
	/// </summary>
	public ProfileInfoStoreNS.ProfileInfo.ScheduleSync ScheduleSyncSetting
	{
		get
		{
			if (_ScheduledSyncComboBox == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", _ScheduledSyncComboBox is null");
				return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OnClose;
			}
			switch (_ScheduledSyncComboBox.SelectedIndex)
			{
				case 0:
					return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OnClose;
				case 1:
					return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OnOpen;
				case 2:
					return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time5Sec;
				case 3:
					return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time1Mins;
				case 4:
					return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time5Mins;
				case 5:
					return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time30Mins;
				case 6:
					return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time1Hour;
				case 7:
					return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time1Day;
				default:
					return ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OnClose;
			}
		}
		set
		{
			if (_ScheduledSyncComboBox == null)
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", _ScheduledSyncComboBox is null");
				return;
			}
			switch (value)
			{
				case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OnOpen:
					this._ScheduledSyncComboBox.SelectedIndex = 1;
					break;
				case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time5Sec:
					this._ScheduledSyncComboBox.SelectedIndex = 2;
					break;
				case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time1Mins:
					this._ScheduledSyncComboBox.SelectedIndex = 3;
					break;
				case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time5Mins:
					this._ScheduledSyncComboBox.SelectedIndex = 4;
					break;
				case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time30Mins:
					this._ScheduledSyncComboBox.SelectedIndex = 5;
					break;
				case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time1Hour:
					this._ScheduledSyncComboBox.SelectedIndex = 6;
					break;
				case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.Time1Day:
					this._ScheduledSyncComboBox.SelectedIndex = 7;
					break;
				case ProfileInfoStoreNS.ProfileInfo.ScheduleSync.OnClose:
				default:
					this._ScheduledSyncComboBox.SelectedIndex = 0;
					break;
			}
		}
	}

	public string ProfileName
	{
		get
		{
			return _ProfileNameTextBox.Text;
		}
		set
		{
			_ProfileNameTextBox.Text = value;
		}
	}

	/// <summary>
	/// Also controls whether Save requires a profile name.
	/// </summary>
	public bool ProfileNameVisible
	{
		get
		{
			return _ProfileNamePanel.Visible;
		}
		set
		{
			_ProfileNamePanel.Visible = value;
		}
	}


	/// <summary>
	/// Creates contacts and calendar in the PIM control and pictures and videos in the data
	/// control. Each is checked by a bitwise test of SyncItems; for example, SyncItems = Contact |
	/// Picasa checks only contacts and pictures. The file items start with a Tag that holds no
	/// path; PhotoPath and VideoPath add one later. Setting Checked here may fire the ItemChecked
	/// handlers, which select the item.
	/// </summary>
	private void AddFolderToListView()
	{
		this._itemContacts = new FolderSelectionListViewItem(true, Plugin.FolderType.Contacts, Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Contacts);
		this._itemContacts.Tag = UI_FOLDER_PREFIX_PIM + UI_FOLDER_NAME_CONTACTS;
		this._itemContacts.ToolTipText = Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Contacts;
		if ((_Profile.SyncItems & GoogleProfile.TypeEnum.Contact) > 0)
		{
			this._itemContacts.Checked = true;
		}
		else
		{
			this._itemContacts.Checked = false;
		}
		this._PIMFoldersCtrl.Items.Add(this._itemContacts);

		this._itemCalendar = new FolderSelectionListViewItem(true, Plugin.FolderType.Calendar, Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Calendar);
		this._itemCalendar.Tag = UI_FOLDER_PREFIX_PIM + UI_FOLDER_NAME_CALENDAR;
		this._itemCalendar.ToolTipText = Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Calendar;
		if ((_Profile.SyncItems & GoogleProfile.TypeEnum.Calendar) > 0)
		{
			this._itemCalendar.Checked = true;
		}
		else
		{
			this._itemCalendar.Checked = false;
		}
		this._PIMFoldersCtrl.Items.Add(this._itemCalendar);

		this._itemPictures = new FolderSelectionListViewItem(true, Plugin.FolderType.Pictures, Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Picture);
		this._itemPictures.Tag = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_PICTURES;
		this._itemPictures.ToolTipText = Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Picture;
		if ((_Profile.SyncItems & GoogleProfile.TypeEnum.Picasa) > 0)
		{
			this._itemPictures.Checked = true;
		}
		else
		{
			this._itemPictures.Checked = false;
		}
		this._DataFoldersCtrl.Items.Add(this._itemPictures);

		this._itemVideos = new FolderSelectionListViewItem(true, Plugin.FolderType.Videos, Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Video);
		this._itemVideos.Tag = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_VIDEOS;
		this._itemVideos.ToolTipText = Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Video;
		if ((_Profile.SyncItems & GoogleProfile.TypeEnum.YouTube) > 0)
		{
			this._itemVideos.Checked = true;
		}
		else
		{
			this._itemVideos.Checked = false;
		}
		this._DataFoldersCtrl.Items.Add(this._itemVideos);
	}

	/// <summary>
	/// Edits the local folder of the selected data item. It pre-fills the dialog with the current
	/// path, and on OK it creates the folder if needed, checks the item, and updates the Tooltip,
	/// the Tag and the matching profile property.
	/// </summary>
	private void editFolderToolStripMenuItem_Click(object sender, EventArgs e)
	{
		Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name);

		if (this._DataFoldersCtrl.SelectedItems.Count > 0)
		{
			FolderSelectionListViewItem item = (FolderSelectionListViewItem)this._DataFoldersCtrl.SelectedItems[0];
			string folderPath = (string)item.Tag;
			// PIM items have no local folder, so there is nothing to edit.
			if (folderPath.StartsWith(UI_FOLDER_PREFIX_PIM))
			{
				return;
			}

			// Folder types other than Pictures and Videos keep the full Tag as the pre-filled
			// path.
			switch (item.FolderType)
			{
				case Plugin.FolderType.Pictures:
					string strPicturePrefix = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_PICTURES;
					if (folderPath.StartsWith(strPicturePrefix))
					{
						folderPath = folderPath.Substring(strPicturePrefix.Length);
					}
					break;
				case Plugin.FolderType.Videos:
					string strVideoPrefix = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_VIDEOS;
					if (folderPath.StartsWith(strVideoPrefix))
					{
						folderPath = folderPath.Substring(strVideoPrefix.Length);
					}
					break;
			}
			AddFolderDialog dlg = new AddFolderDialog(_Profile, item.FolderType);
			dlg.LocalFolder = folderPath;

			DialogResult result = dlg.ShowDialog();
			if (result == DialogResult.OK)
			{
				// The folder is created before it is stored, so later syncs and double-click
				// opening find it.
				if (!System.IO.Directory.Exists(dlg.LocalFolder))
				{
					System.IO.Directory.CreateDirectory(dlg.LocalFolder);
				}
				item.Checked = true;
				item.ToolTipText = dlg.LocalFolder;
				switch (item.FolderType)
				{
					case Plugin.FolderType.Pictures:
						item.Tag = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_PICTURES + dlg.LocalFolder;
						_Profile.LocalPicasa = dlg.LocalFolder;
						break;
					case Plugin.FolderType.Videos:
						item.Tag = UI_FOLDER_PREFIX_FILE + UI_FOLDER_NAME_VIDEOS + dlg.LocalFolder;
						_Profile.LocalYoutube = dlg.LocalFolder;
						break;
				}
			}
		}
	}

	/// <summary>
	/// Runs when the name box loses focus. A non-empty name without "@" gets the account suffix
	/// appended, so "name" becomes "name" + GMAIL_ACCOUNT_NAME_SUFFIX. Empty text and full
	/// addresses are left as they are.
	/// </summary>
	private void VerifyUsername(object sender, EventArgs e)
	{
		if (!String.IsNullOrEmpty(_UsernameTextBox.Text) && !_UsernameTextBox.Text.Contains("@"))
		{
			_UsernameTextBox.Text = _UsernameTextBox.Text + GoogleProfile.GMAIL_ACCOUNT_NAME_SUFFIX;
		}
	}

	/// <summary>
	/// Opens the album privacy dialog with Save disabled while a worker loads the album list, using
	/// the account and picture folder as they stand now. On OK, a background STA thread writes the
	/// edited list back with the same account. On any other result, cancellation is only requested;
	/// the running fetch is not interrupted.
	/// </summary>
	private void editAlbumVisibilityToolStripMenuItem_Click(object sender, System.EventArgs e)
	{
		_dlgPicasaAlbumPrivacy = new PicasaAlbumPrivacyDialog();
		_dlgPicasaAlbumPrivacy._SaveButton.Enabled = false;
		this._dlgPicasaAlbumPrivacy.UseWaitCursor = true;
		BackgroundWorker worker = new BackgroundWorker();
		// Allow cancel
		worker.WorkerSupportsCancellation = true;
		// Background get album list
		worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
		worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
		// The account and folder are read here, on the UI thread, and handed to the worker.
		worker.RunWorkerAsync(new string[] { this.Username, this.Password, this.PhotoPath });
		DialogResult result = _dlgPicasaAlbumPrivacy.ShowDialog();
		if (result == DialogResult.OK)
		{
			// IsBackground keeps this thread from holding the process open. The apartment state
			// must be set before Start, which is why a failure returns before the thread runs.
			System.Threading.Thread thSetPicasaAlbum = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.thSetPicasaAlbum));
			thSetPicasaAlbum.IsBackground = true;
			if (!thSetPicasaAlbum.TrySetApartmentState(System.Threading.ApartmentState.STA))
			{
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to run thSetPicasaAlbum as STA");
				_dlgPicasaAlbumPrivacy = null;
				return;
			}
			thSetPicasaAlbum.Start(new string[] { this.Username, this.Password });
		}
		else
		{
			if (worker.WorkerSupportsCancellation && worker.IsBusy)
			{
				// Cancel the asynchronous operation.
				worker.CancelAsync();
			}
		}
	}

	/// <summary>
	/// Runs on a thread-pool thread. GetAlbumList fills the dialog's mDictAlbums through the out
	/// parameter, and the return code becomes either an empty Result or a localized warning text
	/// for RunWorkerCompleted to show.
	/// </summary>
	private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		if (_dlgPicasaAlbumPrivacy == null)
		{
			Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", _dlgPicasaAlbumPrivacy is null");
			return;
		}
		// The Save button and the wait cursor were set on the UI thread before the worker
		// started; the account comes in the argument.
		string[] account = (string[])e.Argument;

		// The cast assumes the return codes share values with the Picasa utility's integer result.
		e.Cancel = false;
		BackgroundWorker w = sender as BackgroundWorker;
		EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE retCode = (EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE)PicasaUtility.PicasaUtility.GetAlbumList(
			account[0],
			account[1],
			account[2],
			out this._dlgPicasaAlbumPrivacy.mDictAlbums);
		string strError = String.Empty;
		switch (retCode)
		{
			case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.SUCCESS:
				break;
			case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.NETWORK_DISCONNECT:
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to get album list, error code: " + retCode.ToString("G"));
				strError = Utilities.StringTable.Google_GoogleProfileConfigurationPanel_SetPicasaWarning_NetworkError;
				break;
			case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.LOGIN_FAIL:
			case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.AUTH_FAILURE:
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to get album list, error code: " + retCode.ToString("G"));
				strError = Utilities.StringTable.Google_GoogleProfileConfigurationPanel_SetPicasaWarning_LoginFailed;
				break;
			default:
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to get album list, error code: " + retCode.ToString("G"));
				strError = Utilities.StringTable.Google_GoogleProfileConfigurationPanel_SetPicasaWarning;
				break;
		}
		// Checked only after GetAlbumList returns, so a cancelled run still finishes the fetch;
		// setting Cancel just makes the completed handler ignore the outcome.
		if (w.CancellationPending)
		{
			// Return user pressed Cancel
			e.Cancel = true;
		}
		if (!String.IsNullOrEmpty(strError))
		{
			e.Result = strError;
			return;
		}
		e.Result = String.Empty;
	}

	/// <summary>
	/// Runs on the thread that started the worker. Cancelled must be tested before Result is read,
	/// because reading Result of a cancelled or faulted run throws. An exception or a warning text
	/// shows a message and closes the dialog; success fills the grid and enables Save.
	/// </summary>
	private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		if (_dlgPicasaAlbumPrivacy == null)
		{
			return;
		}
		if (e.Cancelled)
		{
			return;
		}
		if (e.Error != null)
		{
			Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to get album list: " + e.Error.Message);
			MessageBox.Show(Utilities.StringTable.Google_GoogleProfileConfigurationPanel_SetPicasaWarning, Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			this._dlgPicasaAlbumPrivacy.Close();
			return;
		}
		string strResult = null;
		if (e.Result is String)
		{
			strResult = e.Result as String;
			if (!String.IsNullOrEmpty(strResult))
			{
				MessageBox.Show(strResult, Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				this._dlgPicasaAlbumPrivacy.Close();
				return;
			}
		}
		this._dlgPicasaAlbumPrivacy.SetPicasaAlbumGridView();
		this._dlgPicasaAlbumPrivacy._SaveButton.Enabled = true;
		this._dlgPicasaAlbumPrivacy.UseWaitCursor = false;
	}

	/// <summary>
	/// account is the two-element array {username, password} passed to Start. Success is silent;
	/// each failure code is logged and reported in a message box shown from this thread.
	/// </summary>
	private void thSetPicasaAlbum(object account)
	{
		if (_dlgPicasaAlbumPrivacy == null)
		{
			Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", _dlgPicasaAlbumPrivacy is null");
			return;
		}
		EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE retCode = (EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE)PicasaUtility.PicasaUtility.SetAlbumList(
			((string[])account)[0],
			((string[])account)[1],
			this._dlgPicasaAlbumPrivacy.mDictAlbums);
		switch (retCode)
		{
			case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.SUCCESS:
				break;
			case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.NETWORK_DISCONNECT:
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to set album list, error code: " + retCode.ToString("G"));
				MessageBox.Show(Utilities.StringTable.Google_GoogleProfileConfigurationPanel_SetPicasaWarning_NetworkError, Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				break;
			case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.LOGIN_FAIL:
			case EvreLin.IPCUtility.ENUM_ALRIRIO_RETURN_CODE.AUTH_FAILURE:
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to set album list, error code: " + retCode.ToString("G"));
				MessageBox.Show(Utilities.StringTable.Google_GoogleProfileConfigurationPanel_SetPicasaWarning_LoginFailed, Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				break;
			default:
				Utilities.Log.WriteLog("Google", Utilities.Level.Error, System.Reflection.MethodBase.GetCurrentMethod().Name + ", failed to set album list, error code: " + retCode.ToString("G"));
				MessageBox.Show(Utilities.StringTable.Google_GoogleProfileConfigurationPanel_SetPicasaWarning, Utilities.StringTable.Google_GoogleProfileConfigurationPanel_Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				break;
		}
	}

	/// <summary>
	/// With nothing selected the data control has no context menu. Otherwise the menu is attached,
	/// and its album visibility entry is shown only when the selected item is the pictures item.
	/// </summary>
	private void _FoldersCtrl_SelectedIndexChanged(object sender, EventArgs e)
	{
		bool pictures = false;
		if (this._DataFoldersCtrl.SelectedItems.Count == 0)
		{
			this._DataFoldersCtrl.ContextMenuStrip = null;
			return;
		}

		// Show / Hide Context menu: Edit Folder / Change Permission
		this._DataFoldersCtrl.ContextMenuStrip = this.cmFolderOption;
		FolderSelectionListViewItem item = (FolderSelectionListViewItem)this._DataFoldersCtrl.SelectedItems[0];
		if (item.FolderType == Plugin.FolderType.Pictures)
		{
			pictures = true;
		}

		if (pictures)
		{
			editAlbumVisibilityToolStripMenuItem.Visible = true;
		}
		else
		{
			editAlbumVisibilityToolStripMenuItem.Visible = false;
		}
	}

	public void FocusUsername()
	{
		_OptionTabControl.SelectedIndex = 0;
		_UsernameTextBox.Focus();
	}

	/// <summary>
	/// For folder types at or after Documents in the enum order, opens the item's tooltip text,
	/// which holds the local path, through the shell.
	/// </summary>
	private void _DataFoldersCtrl_ItemDoubleClicked(object sender, EventArgs e)
	{
		FolderSelectionListViewItemEventArgs itemEvent = e as FolderSelectionListViewItemEventArgs;
		if ((int)itemEvent.Item.FolderType >= (int)Plugin.FolderType.Documents)
		{
			System.Diagnostics.Process.Start(itemEvent.Item.ToolTipText);
		}
	}

	/// <summary>
	/// Skipped while the panel has no parent form, which covers the constructor's initial
	/// SelectedIndex.
	/// </summary>
	private void _ScheduledSyncComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (this.ParentForm != null)
		{
			this.Save(true);
		}
	}

	/// <summary>
	/// Hooks the parent's FormClosed here because ParentForm is not yet known in the constructor.
	/// </summary>
	private void GoogleProfileConfigurationPanel_Load(object sender, EventArgs e)
	{
		if (this.ParentForm != null)
		{
			this.ParentForm.FormClosed += new FormClosedEventHandler(ParentForm_FormClosed);
		}
	}

	/// <summary>
	/// Raises the event without the field checks done in Save, unless the profile was marked
	/// deleted.
	/// </summary>
	private void ParentForm_FormClosed(object sender, FormClosedEventArgs e)
	{
		if (!IsDeleted)
		{
			if (!(ConfigurationSaved == null))
			{
				ConfigurationSaved(null, null);
			}
		}
	}

	/// <summary>
	/// Checking an item also selects it; in the data control this runs
	/// _FoldersCtrl_SelectedIndexChanged and updates the context menu.
	/// </summary>
	private void _PIMFoldersCtrl_ItemChecked(object sender, ItemCheckedEventArgs e)
	{
		if (e != null)
		{
			if (e.Item != null)
			{
				e.Item.Selected = true;
			}
		}
	}

	private void _DataFoldersCtrl_ItemChecked(object sender, ItemCheckedEventArgs e)
	{
		if (e != null)
		{
			if (e.Item != null)
			{
				e.Item.Selected = true;
			}
		}
	}

	/// <summary>
	/// components owns the context menu and both image lists, so disposing it frees them along with
	/// the panel.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds the control tree and applies localized resources. The tab pages are added as Account,
	/// Data, Option, matching the indices used elsewhere. The eight schedule entries are added in
	/// the same order as the ScheduleSyncSetting mapping. The Save Password box is checked here,
	/// but the constructor clears it afterwards.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoogleProfileConfigurationPanel));
		this._ProfileNamePanel = new System.Windows.Forms.Panel();
		this._ProfileNameTextBox = new System.Windows.Forms.TextBox();
		this._DataTabPage = new System.Windows.Forms.TabPage();
		this._SyncDataGroupBox = new System.Windows.Forms.GroupBox();
		this._DataFoldersCtrl = new FolderSelectionControl();
		this.cmFolderOption = new System.Windows.Forms.ContextMenuStrip(this.components);
		this.editFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.editAlbumVisibilityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.imlFolder = new System.Windows.Forms.ImageList(this.components);
		this._SyncPIMGroupBox = new System.Windows.Forms.GroupBox();
		this._PIMFoldersCtrl = new FolderSelectionControl();
		this._AccountTabPage = new System.Windows.Forms.TabPage();
		this._GoogleLogoLabel = new System.Windows.Forms.Label();
		this._SavePasswordCheckBox = new System.Windows.Forms.CheckBox();
		this._GoogleLogoPictureBox = new System.Windows.Forms.PictureBox();
		this._PasswordTextBox = new System.Windows.Forms.TextBox();
		this._UsernameTextBox = new System.Windows.Forms.TextBox();
		this._PasswordLabel = new System.Windows.Forms.Label();
		this._UsernameLabel = new System.Windows.Forms.Label();
		this._OptionTabControl = new System.Windows.Forms.TabControl();
		this._OptionTabPage = new System.Windows.Forms.TabPage();
		this.groupBox1 = new System.Windows.Forms.GroupBox();
		this.label1 = new System.Windows.Forms.Label();
		this._GoogleWinRadioButton = new System.Windows.Forms.RadioButton();
		this._PCWinRadioButton = new System.Windows.Forms.RadioButton();
		this._SyncOptionsGroupBox = new System.Windows.Forms.GroupBox();
		this.label2 = new System.Windows.Forms.Label();
		this._SyncOptionsLabel = new System.Windows.Forms.Label();
		this._ScheduledSyncComboBox = new System.Windows.Forms.ComboBox();
		this.imlFolderDisabled = new System.Windows.Forms.ImageList(this.components);
		this._DataTabPage.SuspendLayout();
		this._SyncDataGroupBox.SuspendLayout();
		this.cmFolderOption.SuspendLayout();
		this._SyncPIMGroupBox.SuspendLayout();
		this._AccountTabPage.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this._GoogleLogoPictureBox)).BeginInit();
		this._OptionTabControl.SuspendLayout();
		this._OptionTabPage.SuspendLayout();
		this.groupBox1.SuspendLayout();
		this._SyncOptionsGroupBox.SuspendLayout();
		this.SuspendLayout();
		// 
		// _ProfileNamePanel
		// 
		resources.ApplyResources(this._ProfileNamePanel, "_ProfileNamePanel");
		this._ProfileNamePanel.Name = "_ProfileNamePanel";
		// 
		// _ProfileNameTextBox
		// 
		resources.ApplyResources(this._ProfileNameTextBox, "_ProfileNameTextBox");
		this._ProfileNameTextBox.Name = "_ProfileNameTextBox";
		// 
		// _DataTabPage
		// 
		this._DataTabPage.Controls.Add(this._SyncDataGroupBox);
		this._DataTabPage.Controls.Add(this._SyncPIMGroupBox);
		resources.ApplyResources(this._DataTabPage, "_DataTabPage");
		this._DataTabPage.Name = "_DataTabPage";
		this._DataTabPage.UseVisualStyleBackColor = true;
		// 
		// _SyncDataGroupBox
		// 
		this._SyncDataGroupBox.Controls.Add(this._DataFoldersCtrl);
		resources.ApplyResources(this._SyncDataGroupBox, "_SyncDataGroupBox");
		this._SyncDataGroupBox.Name = "_SyncDataGroupBox";
		this._SyncDataGroupBox.TabStop = false;
		// 
		// _DataFoldersCtrl
		// 
		this._DataFoldersCtrl.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this._DataFoldersCtrl.CheckBoxes = true;
		this._DataFoldersCtrl.ContextMenuStrip = this.cmFolderOption;
		this._DataFoldersCtrl.LargeImageList = this.imlFolder;
		resources.ApplyResources(this._DataFoldersCtrl, "_DataFoldersCtrl");
		this._DataFoldersCtrl.MultiSelect = false;
		this._DataFoldersCtrl.Name = "_DataFoldersCtrl";
		this._DataFoldersCtrl.ShowItemToolTips = true;
		this._DataFoldersCtrl.UseCompatibleStateImageBehavior = false;
		this._DataFoldersCtrl.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this._DataFoldersCtrl_ItemChecked);
		this._DataFoldersCtrl.SelectedIndexChanged += new System.EventHandler(this._FoldersCtrl_SelectedIndexChanged);
		// 
		// cmFolderOption
		// 
		this.cmFolderOption.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.editFolderToolStripMenuItem,
			this.editAlbumVisibilityToolStripMenuItem});
		this.cmFolderOption.Name = "cmFolderOption";
		resources.ApplyResources(this.cmFolderOption, "cmFolderOption");
		// 
		// editFolderToolStripMenuItem
		// 
		this.editFolderToolStripMenuItem.Name = "editFolderToolStripMenuItem";
		resources.ApplyResources(this.editFolderToolStripMenuItem, "editFolderToolStripMenuItem");
		this.editFolderToolStripMenuItem.Click += new System.EventHandler(this.editFolderToolStripMenuItem_Click);
		// 
		// editAlbumVisibilityToolStripMenuItem
		// 
		this.editAlbumVisibilityToolStripMenuItem.Name = "editAlbumVisibilityToolStripMenuItem";
		resources.ApplyResources(this.editAlbumVisibilityToolStripMenuItem, "editAlbumVisibilityToolStripMenuItem");
		this.editAlbumVisibilityToolStripMenuItem.Click += new System.EventHandler(this.editAlbumVisibilityToolStripMenuItem_Click);
		// 
		// imlFolder
		// 
		this.imlFolder.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
		resources.ApplyResources(this.imlFolder, "imlFolder");
		this.imlFolder.TransparentColor = System.Drawing.Color.Transparent;
		// 
		// _SyncPIMGroupBox
		// 
		this._SyncPIMGroupBox.Controls.Add(this._PIMFoldersCtrl);
		resources.ApplyResources(this._SyncPIMGroupBox, "_SyncPIMGroupBox");
		this._SyncPIMGroupBox.Name = "_SyncPIMGroupBox";
		this._SyncPIMGroupBox.TabStop = false;
		// 
		// _PIMFoldersCtrl
		// 
		this._PIMFoldersCtrl.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this._PIMFoldersCtrl.CheckBoxes = true;
		this._PIMFoldersCtrl.LargeImageList = this.imlFolder;
		resources.ApplyResources(this._PIMFoldersCtrl, "_PIMFoldersCtrl");
		this._PIMFoldersCtrl.MultiSelect = false;
		this._PIMFoldersCtrl.Name = "_PIMFoldersCtrl";
		this._PIMFoldersCtrl.ShowItemToolTips = true;
		this._PIMFoldersCtrl.UseCompatibleStateImageBehavior = false;
		this._PIMFoldersCtrl.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this._PIMFoldersCtrl_ItemChecked);
		// 
		// _AccountTabPage
		// 
		this._AccountTabPage.Controls.Add(this._GoogleLogoLabel);
		this._AccountTabPage.Controls.Add(this._SavePasswordCheckBox);
		this._AccountTabPage.Controls.Add(this._GoogleLogoPictureBox);
		this._AccountTabPage.Controls.Add(this._PasswordTextBox);
		this._AccountTabPage.Controls.Add(this._UsernameTextBox);
		this._AccountTabPage.Controls.Add(this._PasswordLabel);
		this._AccountTabPage.Controls.Add(this._UsernameLabel);
		resources.ApplyResources(this._AccountTabPage, "_AccountTabPage");
		this._AccountTabPage.Name = "_AccountTabPage";
		this._AccountTabPage.UseVisualStyleBackColor = true;
		// 
		// _GoogleLogoLabel
		// 
		resources.ApplyResources(this._GoogleLogoLabel, "_GoogleLogoLabel");
		this._GoogleLogoLabel.Name = "_GoogleLogoLabel";
		// 
		// _SavePasswordCheckBox
		// 
		resources.ApplyResources(this._SavePasswordCheckBox, "_SavePasswordCheckBox");
		this._SavePasswordCheckBox.Checked = true;
		this._SavePasswordCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
		this._SavePasswordCheckBox.Name = "_SavePasswordCheckBox";
		this._SavePasswordCheckBox.UseVisualStyleBackColor = true;
		// 
		// _GoogleLogoPictureBox
		// 
		this._GoogleLogoPictureBox.Image = Images_96DPI.Google_Logo;
		resources.ApplyResources(this._GoogleLogoPictureBox, "_GoogleLogoPictureBox");
		this._GoogleLogoPictureBox.Name = "_GoogleLogoPictureBox";
		this._GoogleLogoPictureBox.TabStop = false;
		// 
		// _PasswordTextBox
		// 
		resources.ApplyResources(this._PasswordTextBox, "_PasswordTextBox");
		this._PasswordTextBox.Name = "_PasswordTextBox";
		// 
		// _UsernameTextBox
		// 
		resources.ApplyResources(this._UsernameTextBox, "_UsernameTextBox");
		this._UsernameTextBox.Name = "_UsernameTextBox";
		this._UsernameTextBox.Leave += new System.EventHandler(this.VerifyUsername);
		// 
		// _PasswordLabel
		// 
		resources.ApplyResources(this._PasswordLabel, "_PasswordLabel");
		this._PasswordLabel.Name = "_PasswordLabel";
		// 
		// _UsernameLabel
		// 
		resources.ApplyResources(this._UsernameLabel, "_UsernameLabel");
		this._UsernameLabel.Name = "_UsernameLabel";
		// 
		// _OptionTabControl
		// 
		this._OptionTabControl.Controls.Add(this._AccountTabPage);
		this._OptionTabControl.Controls.Add(this._DataTabPage);
		this._OptionTabControl.Controls.Add(this._OptionTabPage);
		resources.ApplyResources(this._OptionTabControl, "_OptionTabControl");
		this._OptionTabControl.Name = "_OptionTabControl";
		this._OptionTabControl.SelectedIndex = 0;
		// 
		// _OptionTabPage
		// 
		this._OptionTabPage.Controls.Add(this.groupBox1);
		this._OptionTabPage.Controls.Add(this._SyncOptionsGroupBox);
		resources.ApplyResources(this._OptionTabPage, "_OptionTabPage");
		this._OptionTabPage.Name = "_OptionTabPage";
		this._OptionTabPage.UseVisualStyleBackColor = true;
		// 
		// groupBox1
		// 
		this.groupBox1.Controls.Add(this.label1);
		this.groupBox1.Controls.Add(this._GoogleWinRadioButton);
		this.groupBox1.Controls.Add(this._PCWinRadioButton);
		resources.ApplyResources(this.groupBox1, "groupBox1");
		this.groupBox1.Name = "groupBox1";
		this.groupBox1.TabStop = false;
		// 
		// label1
		// 
		resources.ApplyResources(this.label1, "label1");
		this.label1.Name = "label1";
		// 
		// _GoogleWinRadioButton
		// 
		resources.ApplyResources(this._GoogleWinRadioButton, "_GoogleWinRadioButton");
		this._GoogleWinRadioButton.Name = "_GoogleWinRadioButton";
		this._GoogleWinRadioButton.TabStop = true;
		this._GoogleWinRadioButton.UseVisualStyleBackColor = true;
		// 
		// _PCWinRadioButton
		// 
		resources.ApplyResources(this._PCWinRadioButton, "_PCWinRadioButton");
		this._PCWinRadioButton.Name = "_PCWinRadioButton";
		this._PCWinRadioButton.UseVisualStyleBackColor = true;
		// 
		// _SyncOptionsGroupBox
		// 
		this._SyncOptionsGroupBox.Controls.Add(this.label2);
		this._SyncOptionsGroupBox.Controls.Add(this._SyncOptionsLabel);
		this._SyncOptionsGroupBox.Controls.Add(this._ScheduledSyncComboBox);
		resources.ApplyResources(this._SyncOptionsGroupBox, "_SyncOptionsGroupBox");
		this._SyncOptionsGroupBox.Name = "_SyncOptionsGroupBox";
		this._SyncOptionsGroupBox.TabStop = false;
		// 
		// label2
		// 
		resources.ApplyResources(this.label2, "label2");
		this.label2.Name = "label2";
		// 
		// _SyncOptionsLabel
		// 
		resources.ApplyResources(this._SyncOptionsLabel, "_SyncOptionsLabel");
		this._SyncOptionsLabel.Name = "_SyncOptionsLabel";
		// 
		// _ScheduledSyncComboBox
		// 
		this._ScheduledSyncComboBox.DisplayMember = "1";
		this._ScheduledSyncComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this._ScheduledSyncComboBox.FormattingEnabled = true;
		this._ScheduledSyncComboBox.Items.AddRange(new object[] {
			resources.GetString("_ScheduledSyncComboBox.Items"),
			resources.GetString("_ScheduledSyncComboBox.Items1"),
			resources.GetString("_ScheduledSyncComboBox.Items2"),
			resources.GetString("_ScheduledSyncComboBox.Items3"),
			resources.GetString("_ScheduledSyncComboBox.Items4"),
			resources.GetString("_ScheduledSyncComboBox.Items5"),
			resources.GetString("_ScheduledSyncComboBox.Items6"),
			resources.GetString("_ScheduledSyncComboBox.Items7")});
		resources.ApplyResources(this._ScheduledSyncComboBox, "_ScheduledSyncComboBox");
		this._ScheduledSyncComboBox.Name = "_ScheduledSyncComboBox";
		this._ScheduledSyncComboBox.SelectedIndexChanged += new System.EventHandler(this._ScheduledSyncComboBox_SelectedIndexChanged);
		// 
		// imlFolderDisabled
		// 
		this.imlFolderDisabled.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
		resources.ApplyResources(this.imlFolderDisabled, "imlFolderDisabled");
		this.imlFolderDisabled.TransparentColor = System.Drawing.Color.Transparent;
		// 
		// GoogleProfileConfigurationPanel
		// 
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
		this.BackColor = System.Drawing.Color.White;
		resources.ApplyResources(this, "$this");
		this.Controls.Add(this._OptionTabControl);
		this.Name = "GoogleProfileConfigurationPanel";
		this.Load += new System.EventHandler(this.GoogleProfileConfigurationPanel_Load);
		this._DataTabPage.ResumeLayout(false);
		this._SyncDataGroupBox.ResumeLayout(false);
		this.cmFolderOption.ResumeLayout(false);
		this._SyncPIMGroupBox.ResumeLayout(false);
		this._AccountTabPage.ResumeLayout(false);
		this._AccountTabPage.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this._GoogleLogoPictureBox)).EndInit();
		this._OptionTabControl.ResumeLayout(false);
		this._OptionTabPage.ResumeLayout(false);
		this.groupBox1.ResumeLayout(false);
		this.groupBox1.PerformLayout();
		this._SyncOptionsGroupBox.ResumeLayout(false);
		this._SyncOptionsGroupBox.PerformLayout();
		this.ResumeLayout(false);
	}
}
}
