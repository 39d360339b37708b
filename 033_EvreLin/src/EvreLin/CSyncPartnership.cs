using System.IO;

namespace EvreLin
{	/// <summary>
    /// Sync Partnership Class
    /// </summary>
    public class CSyncPartnership
	{
		/// <summary>
		/// Every setting, flag included, is held as a string; the booleans use the literal text
		/// "True" or "False", so any comparison has to match that casing.
		/// </summary>
		public string m_strPartnershipGUID;
		public string m_strAccountName;
		public string m_strPassword;
		public string m_strSavePassword;
		public string m_strSyncContact;
		public string m_strSyncCalendar;
		public string m_strSyncTask;
		public string m_strSyncPhoto;
		public string m_strSyncVideo;
		public string m_strSyncConflictMaster;
		public string m_strSyncSchedule;
		public string m_strSyncPhotoPath;
		public string m_strPhotoAlbumName;
		public string m_strPhotoAlbumSyncID;
		public string m_strPhotoAlbumPrivacy;
		public string m_strSyncVideoPath;
        public string m_strYoutubeID;
		public string m_strLastSyncTime;
		public string m_strLastSyncTimeContact;
		public string m_strLastSyncTimeCalendar;
		public string m_strLastSyncResult;
		/// <summary>
		/// The four per-type results start at 14, both in the constructor and after any reset, so
		/// 14 marks a type that has no recorded result yet.
		/// </summary>
		public int m_nLastSyncResultContact;
		public int m_nLastSyncResultCalendar;
		public int m_nLastSyncResultPhoto;
		public int m_nLastSyncResultVideo;
		public string m_strServer;
		public string m_strLinkType;
		public int m_nEnableMerge;
		public int m_nAllContacts;

		/// <summary>
		/// Partnership Constructor
		/// </summary>
		public CSyncPartnership()
		{	m_strPartnershipGUID = "";						// type: guid -{XXXXXXXXXX-XXXX-XXXX-XXXXXXXXXX}, for example, {35B08527-418D-4695-B077-6461E8986317}
			m_strAccountName = "";
			m_strPassword = "";
			m_strSavePassword = "True";
			m_strSyncContact = "True";
			m_strSyncCalendar = "True";
			m_strSyncTask = "False";
			m_strSyncPhoto = "False";
			m_strSyncVideo = "False";
			m_strSyncConflictMaster = "local";			//type: local/remote
			m_strSyncSchedule = "0";					// every time
			// The default folders are looked up when the object is built, so they depend on the
			// device this code runs on.
			m_strSyncPhotoPath = GetDefaultFolderPath( SysFolderPath.Folder_My_Pictures );
			m_strPhotoAlbumName = "My Picasa Album";
			m_strPhotoAlbumSyncID = "";						// Picasa Web Album ID
			m_strPhotoAlbumPrivacy = "public";
			m_strSyncVideoPath = GetDefaultFolderPath( SysFolderPath.Folder_My_Videos );
            m_strYoutubeID = "";
			m_strLastSyncTime = "";							// format: yyyymmdd hhmm
			m_strLastSyncTimeContact = "";					// format: yyyymmdd hhmm
			m_strLastSyncTimeCalendar = "";					// format: yyyymmdd hhmm
			m_strLastSyncResult = "0";
			m_nLastSyncResultContact = 14;
			m_nLastSyncResultCalendar = 14;
			m_nLastSyncResultPhoto = 14;
			m_nLastSyncResultVideo = 14;
			m_strServer = "google";
			m_strLinkType = "";								// google apps: "GoogleApps"
			m_nEnableMerge = 0;								// only for ActiveSync to Google
			m_nAllContacts = 0;
        }

		/// <summary>
		/// Sync Partnership Clean all
		/// </summary>
		public void CleanPartnership()
		{	m_strPartnershipGUID = "";						// type: guid -{XXXXXXXXXX-XXXX-XXXX-XXXXXXXXXX}, for example, {35B08527-418D-4695-B077-6461E8986317}
			m_strAccountName = "";
			m_strPassword = "";
			m_strSavePassword = "True";
			m_strSyncContact = "True";
			m_strSyncCalendar = "True";
			m_strSyncTask = "False";
			m_strSyncPhoto = "False";
			m_strSyncVideo = "False";
			m_strSyncConflictMaster = "local";			//type: local/remote
			m_strSyncSchedule = "0";					// every time
			m_strSyncPhotoPath = GetDefaultFolderPath( SysFolderPath.Folder_My_Pictures );
			m_strPhotoAlbumName = "My Picasa Album";
			m_strPhotoAlbumSyncID = "";						// Picasa Web Album ID
			m_strPhotoAlbumPrivacy = "public";
			m_strSyncVideoPath = GetDefaultFolderPath( SysFolderPath.Folder_My_Videos );
            m_strYoutubeID = "";
			m_strLastSyncTime = "";							// format: yyyymmdd hhmm
			m_strLastSyncTimeContact = "";					// format: yyyymmdd hhmm
			m_strLastSyncTimeCalendar = "";					// format: yyyymmdd hhmm
			m_strLastSyncResult = "0";
			m_nLastSyncResultContact = 14;
			m_nLastSyncResultCalendar = 14;
			m_nLastSyncResultPhoto = 14;
			m_nLastSyncResultVideo = 14;
			m_strServer = "google";
			m_strLinkType = "";								// google apps: "GoogleApps"
			m_nEnableMerge = 0;								// only for ActiveSync to Google
			m_nAllContacts = 0;
        }

		/// <summary>
		/// Sync Partnership Duplicate
		/// </summary>
		/// <param name="target">Data Partnership</param>
		public void DuplicatePartnership( CSyncPartnership target )
		{	m_strPartnershipGUID = target.m_strPartnershipGUID;						// type: guid -{XXXXXXXXXX-XXXX-XXXX-XXXXXXXXXX}, for example, {35B08527-418D-4695-B077-6461E8986317}
			// The album sync ID is copied out of declaration order; a new field has to be added
			// here by hand, because nothing detects one that is missing.
			m_strPhotoAlbumSyncID = target.m_strPhotoAlbumSyncID;
			m_strAccountName = target.m_strAccountName;
			m_strPassword = target.m_strPassword;
			m_strSavePassword = target.m_strSavePassword;
			m_strSyncContact = target.m_strSyncContact;
			m_strSyncCalendar = target.m_strSyncCalendar;
			m_strSyncTask = target.m_strSyncTask;
			m_strSyncPhoto = target.m_strSyncPhoto;
			m_strSyncVideo = target.m_strSyncVideo;
			m_strSyncConflictMaster = target.m_strSyncConflictMaster;			//type: local/remote
			m_strSyncSchedule = target.m_strSyncSchedule;					// every time
			m_strSyncPhotoPath = target.m_strSyncPhotoPath;
			m_strPhotoAlbumName = target.m_strPhotoAlbumName;
			m_strPhotoAlbumPrivacy = target.m_strPhotoAlbumPrivacy;
			m_strSyncVideoPath = target.m_strSyncVideoPath;
            m_strYoutubeID = target.m_strYoutubeID;
			m_strLastSyncTime = target.m_strLastSyncTime;							// format: yyyymmdd hhmm
			m_strLastSyncTimeContact = target.m_strLastSyncTimeContact;					// format: yyyymmdd hhmm
			m_strLastSyncTimeCalendar = target.m_strLastSyncTimeCalendar;					// format: yyyymmdd hhmm
			m_strLastSyncResult = target.m_strLastSyncResult;
			m_nLastSyncResultContact = target.m_nLastSyncResultContact;
			m_nLastSyncResultCalendar = target.m_nLastSyncResultCalendar;
			m_nLastSyncResultPhoto = target.m_nLastSyncResultPhoto;
			m_nLastSyncResultVideo = target.m_nLastSyncResultVideo;
			m_strServer = target.m_strServer;
			m_strLinkType = target.m_strLinkType;								// google apps: "GoogleApps"
			m_nEnableMerge = target.m_nEnableMerge;								// only for ActiveSync to Google
			m_nAllContacts = target.m_nAllContacts;
        }

		/// <summary>
		/// Sync Partnership Clean Partial Data
		/// </summary>
		public void CleanPartialPartnership()
		{	m_strLastSyncTime = "";						// format: yyyymmdd hhmm
			m_strLastSyncTimeContact = "";				// format: yyyymmdd hhmm
			m_strLastSyncTimeCalendar = "";				// format: yyyymmdd hhmm
			m_strYoutubeID = "";
			m_strPhotoAlbumSyncID = "";
			m_strLastSyncResult = "0";
			m_nLastSyncResultContact = 14;
			m_nLastSyncResultCalendar = 14;
			m_nLastSyncResultPhoto = 14;
			m_nLastSyncResultVideo = 14;
        }

		/// <summary>
		/// Sync Partnership Clean Partial Photo/Video
		/// </summary>
		public void CleanPartialPartnershipForPhotoVideo()
		{	m_strYoutubeID = "";
			m_strPhotoAlbumSyncID = "";
        }

		/// <summary>
		/// Get Default Folder's Path
		/// </summary>
		/// <param name="folder">Folder ID</param>
		/// <returns>Folder's Path</returns>
		public string GetDefaultFolderPath( int folder )
		{	string folderString = SystemFolderPath.getPath( folder );	// For Windows Mobile 6.x

			// An empty result here means the folder is not defined on this system; the fallback
			// then keeps the stored path from being empty.
			if ( folderString == "" )									// For Windows Mobile 5.0, replace default
			{	folderString = SystemFolderPath.getPath(SysFolderPath.Folder_My_Documents);}

			return folderString;
		}
	}
}
