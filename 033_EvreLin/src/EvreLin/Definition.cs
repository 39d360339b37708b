/*
 * Holds the shared constants, layout numbers and enumerations that the rest of the program reads
 * instead of writing literals inline. Registry key paths and value names come first, then the
 * fixed text stored in those values, device file paths, pixel layouts grouped by screen type and
 * orientation, null-terminated status messages, shell folder identifiers and the enums for dialog
 * modes, sync states and error codes. Nothing here runs code or keeps instance state: every field
 * is static and most are const, so the compiler copies their values into each caller, and changing
 * one means rebuilding everything that uses it. The few non-const static fields are shared and
 * writable at runtime.
 */
namespace EvreLin
{
    /// <summary>
    /// Sealed and holding only static fields and nested enums, so nothing derives from it; its
    /// implicit public constructor can still create an instance, but that instance holds no data of
    /// its own.
    /// </summary>
    public sealed class Definition
    {
        #region; // Registry path & key //
        /// <summary>
        /// Absolute form that starts with the hive name, the shape taken by calls that accept a
        /// whole key path as one string, such as Microsoft.Win32.Registry.GetValue. The relative
        /// twin on the next line names the same key for code that first picks a root key and then
        /// opens a subkey, so moving the key means editing both strings.
        /// </summary>
        public const string STRING_REGISTRYPATH_EVRELIN_ACCOUNTEDIT_FULL = @"HKEY_CURRENT_USER\Software\Alririo\EvreLin\AccountEdit";
        public const string STRING_REGISTRYPATH_EVRELIN_ACCOUNTEDIT = @"Software\Alririo\EvreLin\AccountEdit";
        /// <summary>
        /// Each of these relative paths starts at Software and has no hive prefix, so the caller
        /// supplies the root key they are opened from.
        /// </summary>
        public const string STRING_REGISTRYPATH_EVRELIN_AP_EXIST = @"Software\Alririo\EvreLin\APExist";
        public const string STRING_REGISTRYPATH_EVRELIN_REGULARSYNC = @"Software\Alririo\EvreLin\RegularSync";
        public const string STRING_REGISTRYPATH_EVRELIN_SERVICEPROFILE = @"Software\Alririo\EvreLin\ServiceProfile";
        /// <summary>
        /// Same key as the line above with a trailing backslash, so a subkey name can be appended
        /// by plain concatenation: this string plus N gives ServiceProfile\N. The form without the
        /// backslash is for opening the parent key itself.
        /// </summary>
        public const string STRING_REGISTRYPATH_EVRELIN_SERVICEPROFILE_ = @"Software\Alririo\EvreLin\ServiceProfile\";
        public const string STRING_REGISTRYPATH_EVRELIN_SERVICEPROFILEBACKUP = @"Software\Alririo\EvreLin\ServiceProfileBackUp";
        public const string STRING_REGISTRYPATH_EVRELIN_SYNCNOTIFY = @"Software\Alririo\EvreLin\SyncNotify";
        /// <summary>
        /// Ends in a backslash below AccountList, so appending a subkey name yields the full
        /// relative path of that child key in one concatenation.
        /// </summary>
        public const string STRING_REGISTRYPATH_EVRELIN_SYNCNOTIFY_ACCOUNTLIST_ = @"Software\Alririo\EvreLin\SyncNotify\AccountList\";
        /// <summary>
        /// Points outside this program's own key tree but uses the same relative form, so it
        /// resolves against whatever root key the caller opens it under.
        /// </summary>
        public const string STRING_REGISTRYPATH_ACTIVESYNC_PARTNERS = @"Software\Microsoft\ActiveSync\Partners";
        /// <summary>
        /// These three paths have no Software prefix, so they resolve against whatever root key the
        /// caller opens them under, which need not be the root used for the paths above. Each
        /// Services key shares the value name Dll, defined twice further down under separate
        /// constants.
        /// </summary>
        public const string STRING_REGISTRYPATH_MUI = @"MUI";
        public const string STRING_REGISTRYPATH_SERVICE_EVRELIN = @"Services\evreLin";
        public const string STRING_REGISTRYPATH_SERVICE_POOMMONITOR = @"Services\alririoPoomMonitor";
        public const string STRING_REGISTRYPATH_EVRELIN = @"Software\Alririo\EvreLin";

        /// <summary>
        /// Value names looked up inside one profile key. The constant name and the stored name do
        /// not always match, so code must go by the string: the connection type constant reads the
        /// value LinkType, and the schedule constant reads RegSyncPeriod.
        /// </summary>
        public const string STRING_PARTNERSHIP_REGISTRYKEY_ACCOUNT = @"Account";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_PASSWORD = @"Password";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SAVEPASSWORD = @"SavePassword";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SYNCCONTACT = @"SyncContact";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SYNCCALENDAR = @"SyncCalendar";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SYNCTASK = @"SyncTask";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SYNCPHOTO = @"SyncPhoto";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SYNCVIDEO = @"SyncVideo";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_CONFLICTMASTER = @"ConflictMaster";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SYNCPHOTOPATH = @"SyncPhotoPath";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SYNCVIDEOPATH = @"SyncVideoPath";
        /// <summary>
        /// Time names cover the overall sync plus contacts and calendar only, while the result
        /// names below add photo and video, giving five result values against three time values.
        /// </summary>
        public const string STRING_PARTNERSHIP_REGISTRYKEY_LASTSYNCTIME = @"LastSyncTime";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_LASTSYNCTIMECONTACT = @"LastSyncTimeContact";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_LASTSYNCTIMECALENDAR = @"LastSyncTimeCalendar";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_LASTSYNCRESULT = @"LastSyncResult";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_LASTSYNCRESULTCONTACT = @"LastSyncResultContact";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_LASTSYNCRESULTCALENDAR = @"LastSyncResultCalendar";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_LASTSYNCRESULTPHOTO = @"LastSyncResultPhoto";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_LASTSYNCRESULTVIDEO = @"LastSyncResultVideo";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SERVER = @"Server";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_CONNECTIONTYPE = @"LinkType";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_PHOTOALBUMNAME = @"PhotoAlbumName";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_PHOTOALBUMPRIVACY = @"PhotoAlbumPrivacy";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_PHOTOALBUMSYNCID = @"PhotoAlbumSyncId";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_YOUTUBEID = @"YoutubeID";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SCHEDULE = @"RegSyncPeriod";

        
        //AccountEdit
        public const string STRING_PARTNERSHIP_REGISTRYKEY_ACCOUNTEDIT = @"AccountEdit";
        //APExist
        public const string STRING_PARTNERSHIP_REGISTRYKEY_AP_EXIST = @"APExist";
        //ServiceProfileBackUp
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SERVICEPROFILEBACKUPVALUE = @"BackUpValue";
        /// <summary>
        /// Backup value names all carry the BackUp prefix, so none of these four equals a live name
        /// such as Account and the two sets never overwrite each other within one key.
        /// </summary>
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SERVICEPROFILEBACKUPVALUE_ACCOUNT = @"BackUpAccount";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SERVICEPROFILEBACKUPVALUE_REMOVETIME = @"BackUpRemoveTime";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SERVICEPROFILEBACKUPVALUE_CONTACTSYNCTIME = @"BackUpContactSyncTime";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_SERVICEPROFILEBACKUPVALUE_CALENDARSYNCTIME = @"BackUpCalendarSyncTime";

        //SyncNotify
        public const string STRING_EVRELIN_SYNCNOTIFY_REGISTRYKEY_NOTIFY = @"Notify";
        /// <summary>
        /// Value names for the SyncNotify key path given above; they are plain names and carry no
        /// type, so whatever writes and reads them must agree on how each is stored.
        /// </summary>
        public const string STRING_EVRELIN_SYNCNOTIFY_REGISTRYKEY_REMOTE = @"Remote";
        public const string STRING_EVRELIN_SYNCNOTIFY_REGISTRYKEY_MANUAL = @"Manual";

        //MUI Registry
        public const string STRING_MUI_REGISTRYKEY_CURLANG = @"SysLang";
        
        //01-EVRELIN dll registry
        public const string STRING_REGISTRYKEY_EVRELINDLL_DLL = @"Dll";
        //02-APM dll registry
        public const string STRING_REGISTRYKEY_APMDLL_DLL = @"Dll";
        
        
        #endregion
        
        
        public const string STRING_PARTNERSHIP_REGISTRYKEY_ENABLEMERGE = @"EnableMerge";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_ENABLELOG = @"EnableLog";
        public const string STRING_PARTNERSHIP_REGISTRYKEY_ALLCONTACTS = @"AllContacts";
        /// <summary>
        /// Settings are stored as text, and C# string equality is ordinal and case-sensitive, so a
        /// stored value of Local or SERVER would not equal these constants when compared with == or
        /// string.Equals.
        /// </summary>
        public const string STRING_REGISTRYCONTENT_CONFLICTMASTER_LOCAL = @"local";
        public const string STRING_REGISTRYCONTENT_CONFLICTMASTER_SERVER = @"server";
        public const string STRING_REGISTRYCONTENT_PHOTOALBUMPRIVACY_PUBLIC = @"public";
        public const string STRING_REGISTRYCONTENT_PHOTOALBUMPRIVACY_PRIVATE = @"private";
        public const string STRING_REGISTRYCONTENT_PHOTOALBUMPRIVACY_PROTECTED = @"protected";
        public const string STRING_REGISTRYCONTENT_PHOTOALBUMNAME_DEFAULT = @"My Picasa Album";
        public const string STRING_REGISTRYCONTENT_SERVER_GOOGLE = @"google";
        /// <summary>
        /// Flags are kept as the texts True and False, which are exactly what bool.ToString
        /// produces and what bool.Parse accepts, so a stored flag can be either compared with these
        /// strings or parsed to a bool.
        /// </summary>
        public const string STRING_REGISTRYCONTENT_TRUE = @"True";
        public const string STRING_REGISTRYCONTENT_FALSE = @"False";
        /// <summary>
        /// A time value holding this text is not a date, so DateTime.Parse on it throws
        /// FormatException; compare against this string before parsing a stored sync time.
        /// </summary>
        public const string STRING_REGISTRYCONTENT_LASTSYNCTIME_NONE = @"None";

        #region; // File path //
        /// <summary>
        /// Both paths begin with a backslash and have no drive letter, a root-relative form. The
        /// database path is the folder path below plus the file name, so relocating the folder
        /// means changing both constants.
        /// </summary>
        public const string STRING_FILEPATH_PICASADB = @"\Program Files\EvreLin\PicasaSyncDb.sdf";
        /// <summary>
        /// Trailing backslash lets a file name be appended directly: this folder plus a name plus
        /// the extension on the next line gives a full database path under the same folder.
        /// </summary>
        public const string STRING_FILEPATH_EVRELIN_ = @"\Program Files\EvreLin\";
        public const string STRING_FILEPATH_SDF = @".sdf";
        #endregion

        #region; // UI resource //
        /// <summary>
        /// Static rather than const, so any code can assign a new text at runtime and every later
        /// reader sees it; the Finish text below behaves the same way.
        /// </summary>
        public static string STRING_UI_FILEMGR_TITLEBAR_TEXT = "File Manager";
        
        public const string STRING_UI_AP_ABOUT_VERSION = "1.01.3012";

        
        public static string STRING_UI_MENUITEM_FINISH_TEXT = "Finish";
        /// <summary>
        /// Digits drawn beside the two intro blocks of the welcome screen, placed by the
        /// INTRO1NUMBER and INTRO2NUMBER coordinates in each layout group.
        /// </summary>
        public const string STRING_UI_WELCOMEDIALOG_INTRO1_NUMBER =  "1";
        public const string STRING_UI_WELCOMEDIALOG_INTRO2_NUMBER = "2";
        
        /// <summary>
        /// Layout numbers are pixel positions and sizes grouped by screen type. Names without PORT
        /// or LAND have no orientation-specific counterparts here: the title bar image keeps X 0, Y
        /// 0 and height 52 in both orientations, and only its width is set per orientation, to 480
        /// or 800.
        /// </summary>
        public const int INT_UI_WVGA_LOCT_X_TITLEBAR_IMAGE = 0;
        public const int INT_UI_WVGA_LOCT_Y_TITLEBAR_IMAGE = 0;
        public const int INT_UI_WVGA_HEIGHT_TITLEBAR_IMAGE = 52;
        /// <summary>
        /// The 39 by 39 help image fits inside the title bar: at portrait X 430 and Y 3 it reaches
        /// X 469 and Y 42, within the 480-wide, 52-high bar.
        /// </summary>
        public const int INT_UI_WVGA_WIDTH_HELP_IMAGE = 39;
        public const int INT_UI_WVGA_HEIGHT_HELP_IMAGE = 39;
        
        /// <summary>
        /// Offset and size of the status icon inside each sync item row on WVGA screens; the WQVGA
        /// set further down uses 7, 8 and 13 by 13.
        /// </summary>
        public const int INT_UI_WVGA_LOCT_X_MAIN_ITEMSTATUS_IMAGE = 13;
        public const int INT_UI_WVGA_LOCT_Y_MAIN_ITEMSTATUS_IMAGE = 15;
        public const int INT_UI_WVGA_WIDTH_MAIN_ITEMSTATUS_IMAGE = 30;
        public const int INT_UI_WVGA_HEIGHT_MAIN_ITEMSTATUS_IMAGE = 30;
        /// <summary>
        /// The connect icon is 44 by 44 here and exactly half that, 22 by 22, in the WQVGA set.
        /// </summary>
        public const int INT_UI_WVGA_WIDTH_MAIN_CONNECT_IMAGE = 44;
        public const int INT_UI_WVGA_HEIGHT_MAIN_CONNECT_IMAGE = 44;
        public const int INT_UI_WVGA_LOCT_X_TITLEBAR_TEXT_STRING = 12;
        public const int INT_UI_WVGA_LOCT_Y_TITLEBAR_TEXT_STRING = 7;

        // 480 x 800 //
        //main window
        public const int INT_UI_WVGA_PORT_WIDTH_TITLEBAR_IMAGE = 480;
        public const int INT_UI_WVGA_PORT_LOCT_X_HELP_IMAGE = 430;
        public const int INT_UI_WVGA_PORT_LOCT_Y_HELP_IMAGE = 3;
        /// <summary>
        /// Y of the four sync item rows in portrait, 52 apart; the first row sits 8 pixels under
        /// the separator, which ends at 186. As a static array any code can overwrite an element,
        /// and every reader sees the change.
        /// </summary>
        public static int[] INTARRAY_UI_WVGA_PORT_LOCT_Y_MAIN_DATAITEM_STRING = { 194, 246, 298, 350 };
        /// <summary>
        /// Each intro block is made of a back image, a number, an icon and two text lines. In
        /// portrait every intro2 item is its intro1 item moved down 135 pixels, for example back
        /// image Y 335 to 470 and second text line Y 379 to 514.
        /// </summary>
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1BACK_IMAGE = 30;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1BACK_IMAGE = 335;
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1ICON_IMAGE = 87;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1ICON_IMAGE = 347;
        public const int INT_UI_WVGA_PORT_WIDTH_WELCOMEDIALOG_INTRO1ICON_IMAGE = 60;
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1NUMBER_STRING = 53;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1NUMBER_STRING = 352;
        /// <summary>
        /// Both text lines share X 160, and the second sits 32 pixels under the first, 347 to 379,
        /// the same step used in the intro2 block.
        /// </summary>
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1TEXT1_STRING = 160;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1TEXT1_STRING = 347;
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1TEXT2_STRING = 160;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1TEXT2_STRING = 379;
        
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2BACK_IMAGE = 30;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2BACK_IMAGE = 470;
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2ICON_IMAGE = 87;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2ICON_IMAGE = 482;
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2NUMBER_STRING = 53;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2NUMBER_STRING = 487;
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2TEXT1_STRING = 160;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2TEXT1_STRING = 482;
        public const int INT_UI_WVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2TEXT2_STRING = 160;
        public const int INT_UI_WVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2TEXT2_STRING = 514;

        
        /// <summary>
        /// Centred across the 480 width: X 115 plus width 250 ends at 365, leaving 115 pixels on
        /// each side.
        /// </summary>
        public const int INT_UI_WVGA_PORT_LOCT_X_ACCOUNTDIALOG_GOOGLE_IMAGE = 115;
        public const int INT_UI_WVGA_PORT_LOCT_Y_ACCOUNTDIALOG_GOOGLE_IMAGE = 76;
        public const int INT_UI_WVGA_PORT_WIDTH_ACCOUNTDIALOG_GOOGLE_IMAGE = 250;
        public const int INT_UI_WVGA_PORT_HEIGHT_ACCOUNTDIALOG_GOOGLE_IMAGE = 91;

        public const int INT_UI_WVGA_PORT_LOCT_X_MAIN_SEPERATE_IMAGE = 0;
        public const int INT_UI_WVGA_PORT_LOCT_Y_MAIN_SEPERATE_IMAGE = 184;
        public const int INT_UI_WVGA_PORT_WIDTH_MAIN_SEPERATE_IMAGE = 480;
        public const int INT_UI_WVGA_PORT_HEIGHT_MAIN_SEPERATE_IMAGE = 2;
        /// <summary>
        /// Icon box stays on screen: X 280 plus 183 reaches 463, and Y 490 plus 190 reaches 680,
        /// inside 480 by 800.
        /// </summary>
        public const int INT_UI_WVGA_PORT_LOCT_X_MAIN_SYNCICON_IMAGE = 280;
        public const int INT_UI_WVGA_PORT_LOCT_Y_MAIN_SYNCICON_IMAGE = 490;
        public const int INT_UI_WVGA_PORT_WIDTH_MAIN_SYNCICON_IMAGE = 183;
        public const int INT_UI_WVGA_PORT_HEIGHT_MAIN_SYNCICON_IMAGE = 190;
        /// <summary>
        /// Account and status strings share X 16 and sit 52 pixels apart, the same step as the sync
        /// item rows.
        /// </summary>
        public const int INT_UI_WVGA_PORT_LOCT_X_MAIN_ACCOUNT_STRING = 16;
        public const int INT_UI_WVGA_PORT_LOCT_Y_MAIN_ACCOUNT_STRING = 76;
        public const int INT_UI_WVGA_PORT_LOCT_X_MAIN_STATUS_STRING = 16;
        public const int INT_UI_WVGA_PORT_LOCT_Y_MAIN_STATUS_STRING = 128;
        public const int INT_UI_WVGA_PORT_LOCT_X_MAIN_SYNCDATAITEM_STRING = 6;
        /// <summary>
        /// At X 426 the 44-pixel connect icon ends at 470, inside the 480 width, on the same Y 76
        /// as the account string.
        /// </summary>
        public const int INT_UI_WVGA_PORT_LOCT_X_MAIN_CONNECT_IMAGE = 426;
        public const int INT_UI_WVGA_PORT_LOCT_Y_MAIN_CONNECT_IMAGE = 76;

        //about dialog
        public const int INT_UI_WVGA_PORT_LOCT_X_ABOUT_LOGO_IMAGE = 169;
        /// <summary>
        /// About logo at 169, 150 in WVGA portrait; the WQVGA portrait values 84 and 78 are roughly
        /// half.
        /// </summary>
        public const int INT_UI_WVGA_PORT_LOCT_Y_ABOUT_LOGO_IMAGE = 150;

        //file manager
        public const int INT_UI_WVGA_PORT_WIDTH_TREEVIEW_CONTROL = 480;
        /// <summary>
        /// Tree view starts at Y 45 and is 748 high, ending at 793 of the 800-pixel height; the
        /// WQVGA one ends at 23 plus 374, or 397 of 400.
        /// </summary>
        public const int INT_UI_WVGA_PORT_HEIGHT_TREEVIEW_CONTROL= 748;
        public const int INT_UI_WVGA_PORT_LOCT_X_TREEVIEW_CONTROL = 0;
        public const int INT_UI_WVGA_PORT_LOCT_Y_TREEVIEW_CONTROL= 45;

        // 800*480
        public const int INT_UI_WVGA_LAND_WIDTH_TITLEBAR_IMAGE = 800;
        /// <summary>
        /// Landscape welcome text: the second text is given a box 750 wide and 95 high starting at
        /// Y 97.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_TEXT1_STRING = 8;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_TEXT1_STRING = 60;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_TEXT2_STRING = 97;
        public const int INT_UI_WVGA_LAND_WIDTH_WELCOMEDIALOG_TEXT2_STRING = 750;
        public const int INT_UI_WVGA_LAND_HEIGHT_WELCOMEDIALOG_TEXT2_STRING = 95;
        
        /// <summary>
        /// Landscape intro blocks use a 92-pixel step: intro2 back image Y 282 is 190 plus 92, and
        /// every other intro2 Y value shifts by the same 92.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1BACK_IMAGE = 205;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1BACK_IMAGE = 190;
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1NUMBER_STRING = 238;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1NUMBER_STRING = 212;
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1ICON_IMAGE = 272;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1ICON_IMAGE = 212;
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1TEXT1_STRING = 335;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1TEXT1_STRING = 207;
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1TEXT2_STRING = 335;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1TEXT2_STRING = 239;
        
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO2BACK_IMAGE = 205;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2BACK_IMAGE = 282;
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO2NUMBER_STRING = 238;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2NUMBER_STRING = 304;
        /// <summary>
        /// Value 272 equals the landscape intro1 icon X, so the two intro icons share one column.
        /// </summary>
        public const int INT_UI_LAND_PORT_LOCT_X_WELCOMEDIALOG_INTRO2ICON_IMAGE = 272;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2ICON_IMAGE = 304;
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO2TEXT1_STRING = 335;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2TEXT1_STRING = 299;
        public const int INT_UI_WVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO2TEXT2_STRING = 335;
        public const int INT_UI_WVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2TEXT2_STRING = 331;

        
        /// <summary>
        /// Each account textbox sits 4 pixels above its label, mail at 181 against 185 and password
        /// at 233 against 237, and the two rows are 52 apart; the mail textbox spans X 250 to 600.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_ACCOUNTDIALOG_GOOGLE_IMAGE = 275;
        public const int INT_UI_WVGA_LAND_LOCT_Y_ACCOUNTDIALOG_GOOGLE_IMAGE = 72;
        public const int INT_UI_WVGA_LAND_LOCT_X_ACCOUNT_MAIL_STRING = 125;
        public const int INT_UI_WVGA_LAND_LOCT_Y_ACCOUNT_MAIL_STRING = 185;
        public const int INT_UI_WVGA_LAND_LOCT_X_ACCOUNT_MAIL_TEXTBOX = 250;
        public const int INT_UI_WVGA_LAND_LOCT_Y_ACCOUNT_MAIL_TEXTBOX = 181;
        public const int INT_UI_WVGA_LAND_WIDTH_ACCOUNT_MAIL_TEXTBOX = 350;
        public const int INT_UI_WVGA_LAND_LOCT_X_ACCOUNT_PASSWORD_STRING = 125;
        public const int INT_UI_WVGA_LAND_LOCT_Y_ACCOUNT_PASSWORD_STRING = 237;
        public const int INT_UI_WVGA_LAND_LOCT_X_ACCOUNT_PASSWORD_TEXTBOX = 250;
        public const int INT_UI_WVGA_LAND_LOCT_Y_ACCOUNT_PASSWORD_TEXTBOX = 233;
        public const int INT_UI_WVGA_LAND_LOCT_X_ACCOUNT_SAVEPASSWORD_CHECKBOX = 140;
        public const int INT_UI_WVGA_LAND_LOCT_Y_ACCOUNT_SAVEPASSWORD_CHECKBOX = 285;
        public const int INT_UI_WVGA_LAND_LOCT_X_ACCOUNT_SAVEPASSWORD_STRING = 178;
        public const int INT_UI_WVGA_LAND_LOCT_Y_ACCOUNT_SAVEPASSWORD_STRING = 325;

        /// <summary>
        /// The type panel covers 16, 107 to 416, 357, and the setting button at 620, 320 lies to
        /// its right.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_DATATYPE_SELECT_STRING = 16;
        public const int INT_UI_WVGA_LAND_LOCT_Y_DATATYPE_SELECT_STRING = 66;
        public const int INT_UI_WVGA_LAND_LOCT_X_DATATYPE_TYPE_PANEL = 16;
        public const int INT_UI_WVGA_LAND_LOCT_Y_DATATYPE_TYPE_PANEL = 107;
        public const int INT_UI_WVGA_LAND_WIDTH_DATATYPE_TYPE_PANEL = 400;
        public const int INT_UI_WVGA_LAND_HEIGHT_DATATYPE_TYPE_PANEL = 250;
        public const int INT_UI_WVGA_LAND_LOCT_X_DATATYPE_SETTING_BUTTON = 620;
        public const int INT_UI_WVGA_LAND_LOCT_Y_DATATYPE_SETTING_BUTTON = 320;

        /// <summary>
        /// Setting entries indent by level: titles at X 16, sub-titles at X 40, and 600-wide
        /// textboxes from X 42, which end at 642.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_SETTING_SETTINGTITLE_STRING = 16;
        public const int INT_UI_WVGA_LAND_LOCT_X_SETTING_SUBSETTINGTITLE_STRING = 40;
        public const int INT_UI_WVGA_LAND_LOCT_X_SETTING_TEXTBOX = 42;
        public const int INT_UI_WVGA_LAND_WIDTH_SETTING_TEXTBOX = 600;
        public const int INT_UI_WVGA_LAND_HEIGHT_SETTING_TEXTBOX = 19;
        public const int INT_UI_WVGA_LAND_LOCT_Y_SETTING_PICASASETTING_STRING = 10;
        public const int INT_UI_WVGA_LAND_LOCT_Y_SETTING_ALBUMNAME_STRING = 40;
        public const int INT_UI_WVGA_LAND_LOCT_Y_SETTING_ALBUMNAME_TEXTBOX = 72;
        /// <summary>
        /// Photo and video browse buttons share X 507 and are 165 pixels apart vertically, 307 and
        /// 472.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_SETTING_PHOTOBROWSE_BUTTON = 507;
        public const int INT_UI_WVGA_LAND_LOCT_Y_SETTING_PHOTOBROWSE_BUTTON = 307;
        public const int INT_UI_WVGA_LAND_LOCT_X_SETTING_VIDEOBROWSE_BUTTON = 507;
        public const int INT_UI_WVGA_LAND_LOCT_Y_SETTING_VIDEOBROWSE_BUTTON = 472;
        /// <summary>
        /// Notes panel 700 by 80 and notes text 700 by 30; the WQVGA values, 350 by 40 and 350 by
        /// 15, are exactly half.
        /// </summary>
        public const int INT_UI_WVGA_LAND_WIDTH_SETTING_NOTES_PANEL = 700;
        public const int INT_UI_WVGA_LAND_HEIGHT_SETTING_NOTES_PANEL = 80;
        public const int INT_UI_WVGA_LAND_WIDTH_SETTING_NOTES2_STRING = 700;
        public const int INT_UI_WVGA_LAND_HEIGHT_SETTING_NOTES2_STRING = 30;

        /// <summary>
        /// Landscape separator spans Y 151 to 153, and the first sync item row starts at 153, right
        /// at its bottom edge.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_MAIN_SEPERATE_IMAGE = 0;
        public const int INT_UI_WVGA_LAND_LOCT_Y_MAIN_SEPERATE_IMAGE = 151;
        public const int INT_UI_WVGA_LAND_WIDTH_MAIN_SEPERATE_IMAGE = 800;
        public const int INT_UI_WVGA_LAND_HEIGHT_MAIN_SEPERATE_IMAGE = 2;
        /// <summary>
        /// Landscape sync icon ends at X 600 plus 183, or 783, and Y 176 plus 197, or 373, inside
        /// 800 by 480.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_MAIN_SYNCICON_IMAGE = 600;
        public const int INT_UI_WVGA_LAND_LOCT_Y_MAIN_SYNCICON_IMAGE = 176;
        public const int INT_UI_WVGA_LAND_WIDTH_MAIN_SYNCICON_IMAGE = 183;
        public const int INT_UI_WVGA_LAND_HEIGHT_MAIN_SYNCICON_IMAGE = 197;
        /// <summary>
        /// Account and status strings share X 26, 43 pixels apart; the status string gets a 700 by
        /// 30 box.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_MAIN_ACCOUNT_STRING = 26;
        public const int INT_UI_WVGA_LAND_LOCT_Y_MAIN_ACCOUNT_STRING = 62;
        public const int INT_UI_WVGA_LAND_LOCT_X_MAIN_STATUS_STRING = 26;
        public const int INT_UI_WVGA_LAND_LOCT_Y_MAIN_STATUS_STRING = 105;
        public const int INT_UI_WVGA_LAND_WIDTH_MAIN_STATUS_STRING = 700;
        public const int INT_UI_WVGA_LAND_HEIGHT_MAIN_STATUS_STRING = 30;
        /// <summary>
        /// Landscape rows are 53 apart, 153 through 312; like the portrait array this one is shared
        /// and writable.
        /// </summary>
        public static int[] INTARRAY_UI_WVGA_LAND_LOCT_Y_MAIN_DATAITEM_STRING = { 153, 206, 259, 312 };
        public const int INT_UI_WVGA_LAND_LOCT_X_MAIN_SYNCDATAITEM_STRING = 16;

        /// <summary>
        /// Landscape connect icon position, with no landscape-specific size defined, so its size
        /// comes from the shared WVGA 44 by 44.
        /// </summary>
        public const int INT_UI_WVGA_LAND_LOCT_X_MAIN_CONNECT_IMAGE = 370;
        public const int INT_UI_WVGA_LAND_LOCT_Y_MAIN_CONNECT_IMAGE = 32;




        // 400 x 240 ==QVGA
        public const int INT_UI_WQVGA_LOCT_X_TITLEBAR_TEXT_STRING = 5;
        /// <summary>
        /// The WQVGA title text offset 5, 4 is defined again under a PORT name further down with
        /// the same values; they are separate constants, so changing one leaves the other
        /// unchanged.
        /// </summary>
        public const int INT_UI_WQVGA_LOCT_Y_TITLEBAR_TEXT_STRING = 4;
        public const int INT_UI_WQVGA_WIDTH_HELP_IMAGE = 20;
        public const int INT_UI_WQVGA_HEIGHT_HELP_IMAGE = 20;

        public const int INT_UI_WQVGA_WIDTH_MAIN_CONNECT_IMAGE = 22;
        public const int INT_UI_WQVGA_HEIGHT_MAIN_CONNECT_IMAGE = 22;

        // 240 x 400 //
        // main window
        public const int INT_UI_WQVGA_PORT_LOCT_X_HELP_IMAGE = 215;
        /// <summary>
        /// Portrait help image at X 215 ends at 235 of 240, and Y 2 plus 20 reaches 22, inside the
        /// 26-high title bar.
        /// </summary>
        public const int INT_UI_WQVGA_PORT_LOCT_Y_HELP_IMAGE = 2;
        /// <summary>
        /// Rows are 26 apart, half the WVGA step; the first row at 97 is 3 pixels under the
        /// separator end at 94.
        /// </summary>
        public static int[] INTARRAY_UI_WQVGA_PORT_LOCT_Y_MAIN_DATAITEM_STRING = { 97, 123, 149, 175 };
        // welcome window
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_TEXT1_STRING = 37;
        /// <summary>
        /// Second welcome text box is 225 by 88 starting at Y 68.
        /// </summary>
        public const int INT_UI_WQVGA_PORT_WIDTH_WELCOMEDIALOG_TEXT2_STRING = 225;
        public const int INT_UI_WQVGA_PORT_HEIGHT_WELCOMEDIALOG_TEXT2_STRING = 88;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_TEXT2_STRING = 68;

        /// <summary>
        /// Portrait intro2 items sit 60 below their intro1 items: back image 173 to 233, icon 179
        /// to 239, number and first text 180 to 240, second text 195 to 255.
        /// </summary>
        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1BACK_IMAGE = 8;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1BACK_IMAGE = 173;
        public const int INT_UI_WQVGA_PORT_WIDTH_WELCOMEDIALOG_INTRO1BACK_IMAGE = 222;
        public const int INT_UI_WQVGA_PORT_HEIGHT_WELCOMEDIALOG_INTRO1BACK_IMAGE = 40;
        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1ICON_IMAGE = 52;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1ICON_IMAGE = 179;
        public const int INT_UI_WQVGA_PORT_WIDTH_WELCOMEDIALOG_INTRO1ICON_IMAGE = 22;
        public const int INT_UI_WQVGA_PORT_HEIGHT_WELCOMEDIALOG_INTRO1ICON_IMAGE = 22;
        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1NUMBER_STRING = 30;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1NUMBER_STRING = 180;
        /// <summary>
        /// Text lines share X 90, 15 pixels apart.
        /// </summary>
        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1TEXT1_STRING = 90;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1TEXT1_STRING = 180;
        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO1TEXT2_STRING = 90;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO1TEXT2_STRING = 195;

        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2BACK_IMAGE = 8;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2BACK_IMAGE = 233;
        public const int INT_UI_WQVGA_PORT_WIDTH_WELCOMEDIALOG_INTRO2BACK_IMAGE = 220;
        public const int INT_UI_WQVGA_PORT_HEIGHT_WELCOMEDIALOG_INTRO2BACK_IMAGE = 45;
        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2ICON_IMAGE = 52;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2ICON_IMAGE = 239;
        public const int INT_UI_WQVGA_PORT_WIDTH_WELCOMEDIALOG_INTRO2ICON_IMAGE = 30;
        public const int INT_UI_WQVGA_PORT_HEIGHT_WELCOMEDIALOG_INTRO2ICON_IMAGE = 22;
        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2NUMBER_STRING = 30;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2NUMBER_STRING = 240;
        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2TEXT1_STRING = 90;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2TEXT1_STRING = 240;
        public const int INT_UI_WQVGA_PORT_LOCT_X_WELCOMEDIALOG_INTRO2TEXT2_STRING = 90;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_WELCOMEDIALOG_INTRO2TEXT2_STRING = 255;

        // account dialog
        public const int INT_UI_WQVGA_PORT_LOCT_X_ACCOUNTDIALOG_GOOGLE_IMAGE = 57;
        /// <summary>
        /// Logo at X 57 plus width 125 ends at 182, leaving 57 pixels on the left and 58 on the
        /// right of the 240 width.
        /// </summary>
        public const int INT_UI_WQVGA_PORT_LOCT_Y_ACCOUNTDIALOG_GOOGLE_IMAGE = 38;
        public const int INT_UI_WQVGA_PORT_WIDTH_ACCOUNTDIALOG_GOOGLE_IMAGE = 125;
        public const int INT_UI_WQVGA_PORT_HEIGHT_ACCOUNTDIALOG_GOOGLE_IMAGE = 45;


        // -title bar
        public const int INT_UI_WQVGA_PORT_LOCT_X_TITLEBAR_TEXT_STRING = 5;
        /// <summary>
        /// Title bar image fills the top of the portrait screen, 240 by 26 from the origin.
        /// </summary>
        public const int INT_UI_WQVGA_PORT_LOCT_Y_TITLEBAR_TEXT_STRING = 4;
        public const int INT_UI_WQVGA_PORT_LOCT_X_MAIN_TITLEBAR_IMAGE = 0;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_MAIN_TITLEBAR_IMAGE = 0;
        public const int INT_UI_WQVGA_PORT_WIDTH_MAIN_TITLEBAR_IMAGE = 240;
        public const int INT_UI_WQVGA_PORT_HEIGHT_MAIN_TITLEBAR_IMAGE = 26;

        //main window
        public const int INT_UI_WQVGA_PORT_LOCT_X_MAIN_SEPERATE_IMAGE = 0;
        /// <summary>
        /// Separator spans the full 240 width from Y 92 to 94; the sync icon box below ends at X
        /// 232 and Y 340.
        /// </summary>
        public const int INT_UI_WQVGA_PORT_LOCT_Y_MAIN_SEPERATE_IMAGE = 92;
        public const int INT_UI_WQVGA_PORT_WIDTH_MAIN_SEPERATE_IMAGE = 240;
        public const int INT_UI_WQVGA_PORT_HEIGHT_MAIN_SEPERATE_IMAGE = 2;
        public const int INT_UI_WQVGA_PORT_LOCT_X_MAIN_SYNCICON_IMAGE = 140;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_MAIN_SYNCICON_IMAGE = 245;
        public const int INT_UI_WQVGA_PORT_WIDTH_MAIN_SYNCICON_IMAGE = 92;
        public const int INT_UI_WQVGA_PORT_HEIGHT_MAIN_SYNCICON_IMAGE = 95;
        public const int INT_UI_WQVGA_PORT_LOCT_X_MAIN_SYNCDATAITEM_STRING = 3;
        public const int INT_UI_WQVGA_LOCT_X_MAIN_ITEMSTATUS_IMAGE = 7;
        public const int INT_UI_WQVGA_LOCT_Y_MAIN_ITEMSTATUS_IMAGE = 8;
        public const int INT_UI_WQVGA_WIDTH_MAIN_ITEMSTATUS_IMAGE = 13;
        public const int INT_UI_WQVGA_HEIGHT_MAIN_ITEMSTATUS_IMAGE = 13;
        /// <summary>
        /// At X 213 the 22-pixel connect icon ends at 235, inside the 240 width.
        /// </summary>
        public const int INT_UI_WQVGA_PORT_LOCT_X_MAIN_CONNECT_IMAGE = 213;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_MAIN_CONNECT_IMAGE = 37;
        
        // about dialog
        public const int INT_UI_WQVGA_PORT_LOCT_X_ABOUT_LOGO_IMAGE = 84;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_ABOUT_LOGO_IMAGE = 78;

        // file manager
        public const int INT_UI_WQVGA_PORT_WIDTH_TREEVIEW_CONTROL = 240;
        public const int INT_UI_WQVGA_PORT_HEIGHT_TREEVIEW_CONTROL = 374;
        public const int INT_UI_WQVGA_PORT_LOCT_X_TREEVIEW_CONTROL = 0;
        public const int INT_UI_WQVGA_PORT_LOCT_Y_TREEVIEW_CONTROL = 23;

        // 400 x 240 //
        public const int INT_UI_WQVGA_LAND_LOCT_X_HELP_IMAGE = 369;
        /// <summary>
        /// In landscape the help image at X 369 ends at 389 of 400, and Y 2 plus 20 fills the
        /// 22-high title bar exactly.
        /// </summary>
        public const int INT_UI_WQVGA_LAND_LOCT_Y_HELP_IMAGE = 2;
        public const int INT_UI_WQVGA_LAND_HEIGHT_TITLE_BAR = 22;
        public const int INT_UI_WQVGA_LAND_WIDTH_TITLEBAR_IMAGE = 400;

        /// <summary>
        /// Second welcome text box is 385 by 43 from Y 45, ending at 88, just above the first intro
        /// back image at 90.
        /// </summary>
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_TEXT1_STRING = 28;
        public const int INT_UI_WQVGA_LAND_WIDTH_WELCOMEDIALOG_TEXT2_STRING = 385;
        public const int INT_UI_WQVGA_LAND_HEIGHT_WELCOMEDIALOG_TEXT2_STRING = 43;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_TEXT2_STRING = 45;
        /// <summary>
        /// Landscape intro blocks are 50 apart: back images at Y 90 and 140, both 300 by 40 from X
        /// 40, ending at 340.
        /// </summary>
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1BACK_IMAGE = 40;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1BACK_IMAGE = 90;
        public const int INT_UI_WQVGA_LAND_WIDTH_WELCOMEDIALOG_INTRO1BACK_IMAGE = 300;
        public const int INT_UI_WQVGA_LAND_HEIGHT_WELCOMEDIALOG_INTRO1BACK_IMAGE = 40;
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1ICON_IMAGE = 120;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1ICON_IMAGE = 102;
        public const int INT_UI_WQVGA_LAND_WIDTH_WELCOMEDIALOG_INTRO1ICON_IMAGE = 22;
        public const int INT_UI_WQVGA_LAND_HEIGHT_WELCOMEDIALOG_INTRO1ICON_IMAGE = 22;
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1NUMBER_STRING = 90;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1NUMBER_STRING = 100;
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1TEXT1_STRING = 125;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1TEXT1_STRING = 98;
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO1TEXT2_STRING = 125;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO1TEXT2_STRING = 112;
        
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO2BACK_IMAGE = 40;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2BACK_IMAGE = 140;
        public const int INT_UI_WQVGA_LAND_WIDTH_WELCOMEDIALOG_INTRO2BACK_IMAGE = 300;
        public const int INT_UI_WQVGA_LAND_HEIGHT_WELCOMEDIALOG_INTRO2BACK_IMAGE = 40;
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO2ICON_IMAGE = 120;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2ICON_IMAGE = 152;
        public const int INT_UI_WQVGA_LAND_WIDTH_WELCOMEDIALOG_INTRO2ICON_IMAGE = 22;
        public const int INT_UI_WQVGA_LAND_HEIGHT_WELCOMEDIALOG_INTRO2ICON_IMAGE = 22;
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO2NUMBER_STRING = 90;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2NUMBER_STRING = 150;
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO2TEXT1_STRING = 125;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2TEXT1_STRING = 148;
        public const int INT_UI_WQVGA_LAND_LOCT_X_WELCOMEDIALOG_INTRO2TEXT2_STRING = 125;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_WELCOMEDIALOG_INTRO2TEXT2_STRING = 162;

        public const int INT_UI_WQVGA_LAND_LOCT_X_ACCOUNTDIALOG_GOOGLE_IMAGE = 133;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_ACCOUNTDIALOG_GOOGLE_IMAGE = 30;
        public const int INT_UI_WQVGA_LAND_WIDTH_ACCOUNTDIALOG_GOOGLE_IMAGE = 125;
        public const int INT_UI_WQVGA_LAND_HEIGHT_ACCOUNTDIALOG_GOOGLE_IMAGE = 45;
        /// <summary>
        /// Textboxes sit 2 pixels above their labels, 83 against 85 and 109 against 111; rows are
        /// 26 apart, and the mail textbox spans X 99 to 313.
        /// </summary>
        public const int INT_UI_WQVGA_LAND_LOCT_X_ACCOUNT_MAIL_STRING = 35;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_ACCOUNT_MAIL_STRING = 85;
        public const int INT_UI_WQVGA_LAND_LOCT_X_ACCOUNT_MAIL_TEXTBOX = 99;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_ACCOUNT_MAIL_TEXTBOX = 83;
        public const int INT_UI_WQVGA_LAND_WIDTH_ACCOUNT_MAIL_TEXTBOX = 214;
        public const int INT_UI_WQVGA_LAND_LOCT_X_ACCOUNT_PASSWORD_STRING = 35;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_ACCOUNT_PASSWORD_STRING = 111;
        public const int INT_UI_WQVGA_LAND_LOCT_X_ACCOUNT_PASSWORD_TEXTBOX = 99;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_ACCOUNT_PASSWORD_TEXTBOX = 109;
        public const int INT_UI_WQVGA_LAND_LOCT_X_ACCOUNT_SAVEPASSWORD_CHECKBOX = 39;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_ACCOUNT_SAVEPASSWORD_CHECKBOX = 140;
        public const int INT_UI_WQVGA_LAND_LOCT_X_ACCOUNT_SAVEPASSWORD_STRING = 58;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_ACCOUNT_SAVEPASSWORD_STRING = 158;

        /// <summary>
        /// Type panel covers 8, 46 to 390, 158, and the setting button at Y 164 starts 6 pixels
        /// under it.
        /// </summary>
        public const int INT_UI_WQVGA_LAND_LOCT_X_DATATYPE_SELECT_STRING = 8;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_DATATYPE_SELECT_STRING = 27;
        public const int INT_UI_WQVGA_LAND_LOCT_X_DATATYPE_TYPE_PANEL = 8;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_DATATYPE_TYPE_PANEL = 46;
        public const int INT_UI_WQVGA_LAND_WIDTH_DATATYPE_TYPE_PANEL = 382;
        public const int INT_UI_WQVGA_LAND_HEIGHT_DATATYPE_TYPE_PANEL = 112;
        public const int INT_UI_WQVGA_LAND_LOCT_X_DATATYPE_SETTING_BUTTON = 290;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_DATATYPE_SETTING_BUTTON = 164;

        /// <summary>
        /// Setting textbox keeps height 19 from the WVGA set while its width drops to 300; photo
        /// and video buttons share X 253 and are 82 apart.
        /// </summary>
        public const int INT_UI_WQVGA_LAND_WIDTH_SETTING_TEXTBOX = 300;
        public const int INT_UI_WQVGA_LAND_HEIGHT_SETTING_TEXTBOX = 19;
        public const int INT_UI_WQVGA_LAND_LOCT_X_SETTING_PHOTOBROWSE_BUTTON = 253;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_SETTING_PHOTOBROWSE_BUTTON = 154;
        public const int INT_UI_WQVGA_LAND_LOCT_X_SETTING_VIDEOBROWSE_BUTTON = 253;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_SETTING_VIDEOBROWSE_BUTTON = 236;
        public const int INT_UI_WQVGA_LAND_WIDTH_SETTING_NOTES_PANEL = 350;
        public const int INT_UI_WQVGA_LAND_HEIGHT_SETTING_NOTES_PANEL = 40;
        public const int INT_UI_WQVGA_LAND_WIDTH_SETTING_NOTES2_STRING = 350;
        public const int INT_UI_WQVGA_LAND_HEIGHT_SETTING_NOTES2_STRING = 15;

        /// <summary>
        /// Separator spans Y 75 to 77 and the first row starts at 77; the row steps are 26, 27 and
        /// 26, not one fixed value.
        /// </summary>
        public const int INT_UI_WQVGA_LAND_LOCT_X_MAIN_SEPERATE_IMAGE = 0;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_MAIN_SEPERATE_IMAGE = 75;
        public const int INT_UI_WQVGA_LAND_WIDTH_MAIN_SEPERATE_IMAGE = 400;
        public const int INT_UI_WQVGA_LAND_HEIGHT_MAIN_SEPERATE_IMAGE = 2;
        /// <summary>
        /// Sync icon box ends at X 392 and Y 183, inside 400 by 240.
        /// </summary>
        public const int INT_UI_WQVGA_LAND_LOCT_X_MAIN_SYNCICON_IMAGE = 300;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_MAIN_SYNCICON_IMAGE = 88;
        public const int INT_UI_WQVGA_LAND_WIDTH_MAIN_SYNCICON_IMAGE = 92;
        public const int INT_UI_WQVGA_LAND_HEIGHT_MAIN_SYNCICON_IMAGE = 95;
        /// <summary>
        /// Account and status strings are 24 apart; the 350 by 15 status box is half the WVGA 700
        /// by 30.
        /// </summary>
        public const int INT_UI_WQVGA_LAND_LOCT_X_MAIN_ACCOUNT_STRING = 13;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_MAIN_ACCOUNT_STRING = 31;
        public const int INT_UI_WQVGA_LAND_LOCT_X_MAIN_STATUS_STRING = 13;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_MAIN_STATUS_STRING = 55;
        public const int INT_UI_WQVGA_LAND_WIDTH_MAIN_STATUS_STRING = 350;
        public const int INT_UI_WQVGA_LAND_HEIGHT_MAIN_STATUS_STRING = 15;
        public static int[] INTARRAY_UI_WQVGA_LAND_LOCT_Y_MAIN_DATAITEM_STRING = { 77, 103, 130, 156 };
        public const int INT_UI_WQVGA_LAND_LOCT_X_MAIN_SYNCDATAITEM_STRING = 8;

        public const int INT_UI_WQVGA_LAND_LOCT_X_MAIN_CONNECT_IMAGE = 13;
        public const int INT_UI_WQVGA_LAND_LOCT_Y_MAIN_CONNECT_IMAGE = 31;

        // 480 x 320 //
        public const int INT_UI_HVGA_PORT_LOCT_X_HELP_IMAGE = 290;
        /// <summary>
        /// Only the help image is placed for HVGA: portrait X 290 plus 22 ends at 312 of 320,
        /// landscape X 453 plus 22 ends at 475 of 480.
        /// </summary>
        public const int INT_UI_HVGA_PORT_LOCT_Y_HELP_IMAGE = 2;
        public const int INT_UI_HVGA_WIDTH_HELP_IMAGE = 22;
        public const int INT_UI_HVGA_HEIGHT_HELP_IMAGE = 22;
        public const int INT_UI_HVGA_LAND_LOCT_X_HELP_IMAGE = 453;
        public const int INT_UI_HVGA_LAND_LOCT_Y_HELP_IMAGE = 2;
        


        #endregion

        #region; // UDP message //
        /// <summary>
        /// Each status message is nine letters plus a NUL, ten characters in total. String equality
        /// counts the NUL, so a received text matches these only if it carries the same terminator
        /// or the comparison strips it from both sides.
        /// </summary>
        public const string STRING_UDPMSG_STATUS_CONTACTSYNCING = "consycing" + "\0";
        public const string STRING_UDPMSG_STATUS_CONTACTCOMPLETE = "consycovr" + "\0";
        public const string STRING_UDPMSG_STATUS_CONTACTCOMPLETEERROR = "consycerr" + "\0";
        public const string STRING_UDPMSG_STATUS_CALENDARSYNCING = "calsycing" + "\0";
        public const string STRING_UDPMSG_STATUS_CALENDARCOMPLETE = "calsycovr" + "\0";
        public const string STRING_UDPMSG_STATUS_CALENDARCOMPLETEERROR = "calsycerr" + "\0";
        public const string STRING_UDPMSG_STATUS_PHOTOSYNCING = "phosycing" + "\0";
        public const string STRING_UDPMSG_STATUS_PHOTOCOMPLETE = "phosycovr" + "\0";
        public const string STRING_UDPMSG_STATUS_PHOTOCOMPLETEERROR = "phosycerr" + "\0";
        public const string STRING_UDPMSG_STATUS_VIDEOSYNCING = "vidsycing" + "\0";
        public const string STRING_UDPMSG_STATUS_VIDEOCOMPLETE = "vidsycovr" + "\0";
        public const string STRING_UDPMSG_STATUS_VIDEOCOMPLETEERROR = "vidsycerr" + "\0";
        /// <summary>
        /// Extra video state beside the three per-type ones, giving video four messages while the
        /// other data types have three.
        /// </summary>
        public const string STRING_UDPMSG_STATUS_VIDEOCOMPLETENOACCOUNT = "vidnulact" + "\0";
        /// <summary>
        /// Overall run messages, not tied to one data type; with these three the set holds sixteen
        /// messages.
        /// </summary>
        public const string STRING_UDPMSG_STATUS_COMPLETE = "synchover" + "\0";
        public const string STRING_UDPMSG_STATUS_COMPLETEERROR = "syncerror" + "\0";
        public const string STRING_UDPMSG_STATUS_START = "syncstart" + "\0";
        #endregion

        public const int INT_COUNT_MONITORTYPE = 2;

        /// <summary>
        /// Values follow the Windows shell CSIDL folder identifiers.
        /// </summary>
        public const int CSIDL_MYPICTURES = 0x0027;   // My Pictures folder //
        public const int CSIDL_MYVIDEO = 0x000e;
        public const int CSIDL_PERSONAL = 0x0005;
        /// <summary>
        /// Written in decimal while the others use hex: 38 is 0x26 and 36 is 0x24.
        /// </summary>
        public const int CSIDL_PROGRAM_FILES = 38;
        public const int CSIDL_WINDOWS = 36;
        

        /// <summary>
        /// Five dialog modes numbered 0 to 4 in declaration order; inserting a member renumbers
        /// every later one.
        /// </summary>
        public enum ENUM_ACCOUNTDLG_MODE
        {
            ACCOUNTDLG_MODE_ADD,
            ACCOUNTDLG_MODE_EDIT,
            ACCOUNTDLG_MODE_FILLPASSWORD,
            ACCOUNTDLG_MODE_INVALID_FROM_MAIN,
            ACCOUNTDLG_MODE_INVALID_WHEN_NO_UI
        };

        public enum ENUM_AP_LAUNCH_MODE
        {
            LAUNCH_MODE_NORMAL,
            LAUNCH_MODE_EDIT_ACCOUNT
        };

        /// <summary>
        /// OK is 0, the default of any enum field, so an unassigned result of this type reads as
        /// OK.
        /// </summary>
        public enum ENUM_BACK_2_MAIN_RESULT
        {
            BACK_2_MAIN_RESULT_OK,
            BACK_2_MAIN_RESULT_CANCEL
        };

        public enum ENUM_CLOSE_ACTIVATE
        {
            CLOSE_ACTIVATE_UI,
            CLOSE_ACTIVATE_OTHER
        }

        /// <summary>
        /// WIFI is 0 and so is the default of an unassigned field, while NONE is 3; code must not
        /// take the default to mean no connection.
        /// </summary>
        public enum ENUM_CONNECTION_TYPE
        {
            CONNECTION_WIFI,
            CONNECTION_USBPC,
            CONNECTION_3G,
            CONNECTION_NONE
        };

        public enum ENUM_MAINUI_IMAGELIST
        {
            MAINUI_IMG_SEPERATOR,
            MAINUI_IMG_SYNCICON
        };

        /// <summary>
        /// Four states numbered 0 to 3 beside an image list name; the trailing comma adds no
        /// member.
        /// </summary>
        public enum ENUM_MAINUI_ITEMSTATUS_IMAGELIST
        {
            MAINUI_IMG_WAITING,
            MAINUI_IMG_SUCCESS,
            MAINUI_IMG_FAILED,
            MAINUI_IMG_FIRSTRUN,
        };

        /// <summary>
        /// Orientation alternates by value: even numbers 0, 2 and 4 are portrait and odd numbers 1,
        /// 3 and 5 landscape, for three screen types.
        /// </summary>
        public enum ENUM_MONITOR_TYPE
        {
            WVGA_800x480_PROTRAIT,
            WVGA_800x480_LANDSCAPE,
            WQVGA_400x240_PROTRAIT,
            WQVGA_400x240_LANDSCAPE,
            HVGA_480x320_PROTRAIT,
            HVGA_480x320_LANDSCAPE
        };

        public enum ENUM_STCTDATAIEM_MEMBER
        {
            DATAITEM_MEMBER_TYPE,
            DATAITEM_MEMBER_STATUS
        };

        /// <summary>
        /// The four concrete data types are 0 to 3 and DATA_ALL is 4; each row Y array above has
        /// four entries, one per concrete type.
        /// </summary>
        public enum ENUM_SYNCDATA_TYPE
        {
            DATA_CONTACT,
            DATA_CALENDAR,
            DATA_PHOTO,
            DATA_VIDEO,
            DATA_ALL
        };

        /// <summary>
        /// Every code carries an explicit number, so reordering or inserting members leaves
        /// existing values unchanged wherever the integer is stored or compared; ERROR_SUCCESS is
        /// 0, the enum default.
        /// </summary>
        public enum ENUM_SYNC_ERROR_CODE
        {
            ERROR_SUCCESS = 0,
            ERROR_LOGIN_FAIL = 1,           // = 1 : all datas     //
            ERROR_REQUEST_FAIL = 2,         // = 2 : all datas     //
            ERROR_NETWORK_ERROR = 3,        // = 3 : all datas     //
            ERROR_IO_ERROR = 4,             // = 4 : all datas     //
            ERROR_OOM_ERROR = 5,            // = 5 : all datas     //
            ERROR_MEMORY_ERROR = 6,         // = 6 : all datas     //
            ERROR_ACCOUNT_NOT_EXIST = 7,    // = 7 : all datas     //
            
            ERROR_PHOTO_SYNC_FALSE = 8,     // = 8 : photo         //
            ERROR_POWER_LOW = 9,            // = 9 : photo         //
            
            ERROR_REJECT_BY_SERVER = 10,     // = 10 : contact      //

            ERROR_TIME_SETTING_ERROR = 11,  // = 11 : time setting //
            ERROR_NO_LINKED_YOUTUBE_ACCOUNT = 12,
            ERROR_DIR_NOT_EXIST = 13,       // = 13 : dir not exit //
            ERROR_UNKNOWN = 14,              // = 14 : unknown     //
            ERROR_UNKNOWN_WAITING = 15
        };

        /// <summary>
        /// NORMAL is 0, so an unassigned status reads as NORMAL rather than NONEXIST.
        /// </summary>
        public enum ENUM_SYNC_STATUS
        {
            STATUS_NORMAL,
            STATUS_WAITING,
            STATUS_SYNCHRONIZING,
            STATUS_COMPLETE,
            STATUS_FAILED,
            STATUS_NONEXIST
        };

        /// <summary>
        /// Sixteen members in the same order as the sixteen UDP status strings above, from contact
        /// syncing through sync start, so the two lists line up position by position.
        /// </summary>
        public enum ENUM_SYNC_STATUS_EACH
        {
            STATUS_CONTACT_ING,
            STATUS_CONTACT_COMPLETE,
            STATUS_CONTACT_ERROR,
            STATUS_CALENDAR_ING,
            STATUS_CALENDAR_COMPLETE,
            STATUS_CALENDAR_ERROR,
            STATUS_PHOTO_ING,
            STATUS_PHOTO_COMPLETE,
            STATUS_PHOTO_ERROR,
            STATUS_VIDEO_ING,
            STATUS_VIDEO_COMPLETE,
            STATUS_VIDEO_ERROR,
            STATUS_VIDEO_NO_YOUTUBE_ACCOUNT,
            STATUS_ALL_COMPLETE,
            STATUS_ALL_ERROR,
            STATUS_ALL_START
        }

        /// <summary>
        /// Five pages numbered 0 to 4; WELCOME is 0 and is the default of an unassigned field.
        /// </summary>
        public enum ENUM_UI_PAGE
        {
            UI_PAGE_WELCOME,
            UI_PAGE_ACCOUNT,
            UI_PAGE_DATATYPE,
            UI_PAGE_SETTING,
            UI_PAGE_MAIN
        };
      
    }
}
