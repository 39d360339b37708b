namespace Utilities {
    /// <summary>
    ///   一個強類型的資源類別，用於查詢當地語系化的字串等等。
    /// </summary>
    // 這個類別是自動產生的，用於類似 StronglyTypedResourceBuilder
    // 類別透過像是 ResGen 或 Visual Studio 這類工具。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (利用 /str 選項)，或重建 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class StringTable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StringTable() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Utilities.StringTable.StringTable", typeof(StringTable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫這個類別之 CurrentUICulture 屬性的目前執行緒。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string EvreLin_EvreLin_RoleNotSupportIsGuest {
            get {
                return ResourceManager.GetString("EvreLin_EvreLin_RoleNotSupportIsGuest", resourceCulture);
            }
        }
        
        public static string EvreLin_EvreLin_RoleNotSupportIsNotAdmin {
            get {
                return ResourceManager.GetString("EvreLin_EvreLin_RoleNotSupportIsNotAdmin", resourceCulture);
            }
        }
        
        public static string EvreLin_EvreLin_SingleUserWarning {
            get {
                return ResourceManager.GetString("EvreLin_EvreLin_SingleUserWarning", resourceCulture);
            }
        }
        
        public static string EvreLin_EvreLinAboutBox_About {
            get {
                return ResourceManager.GetString("EvreLin_EvreLinAboutBox_About", resourceCulture);
            }
        }
        
        public static string EvreLin_EvreLinAboutBox_AllRightsReserved {
            get {
                return ResourceManager.GetString("EvreLin_EvreLinAboutBox_AllRightsReserved", resourceCulture);
            }
        }
        
        public static string EvreLin_EvreLinAboutBox_Version {
            get {
                return ResourceManager.GetString("EvreLin_EvreLinAboutBox_Version", resourceCulture);
            }
        }
        
        public static string EvreLin_AddDialog_PairedNo {
            get {
                return ResourceManager.GetString("EvreLin_AddDialog_PairedNo", resourceCulture);
            }
        }
        
        public static string EvreLin_AddDialog_PairedYes {
            get {
                return ResourceManager.GetString("EvreLin_AddDialog_PairedYes", resourceCulture);
            }
        }
        
        public static string EvreLin_LogDetailWindow_ItemName {
            get {
                return ResourceManager.GetString("EvreLin_LogDetailWindow_ItemName", resourceCulture);
            }
        }
        
        public static string EvreLin_LogWindow_ConfirmClearAll {
            get {
                return ResourceManager.GetString("EvreLin_LogWindow_ConfirmClearAll", resourceCulture);
            }
        }
        
        public static string EvreLin_LogWindow_Description {
            get {
                return ResourceManager.GetString("EvreLin_LogWindow_Description", resourceCulture);
            }
        }
        
        public static string EvreLin_LogWindow_More {
            get {
                return ResourceManager.GetString("EvreLin_LogWindow_More", resourceCulture);
            }
        }
        
        public static string EvreLin_LogWindow_ProfileName {
            get {
                return ResourceManager.GetString("EvreLin_LogWindow_ProfileName", resourceCulture);
            }
        }
        
        public static string EvreLin_LogWindow_Status {
            get {
                return ResourceManager.GetString("EvreLin_LogWindow_Status", resourceCulture);
            }
        }
        
        public static string EvreLin_LogWindow_SyncTime {
            get {
                return ResourceManager.GetString("EvreLin_LogWindow_SyncTime", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_ApplicationName {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_ApplicationName", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_DeleteProfile {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_DeleteProfile", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_LastSynchronized {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_LastSynchronized", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_MoreThanOneTask {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_MoreThanOneTask", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_NotSynchronized {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_NotSynchronized", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_SetProfileNameWhenSyncing {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_SetProfileNameWhenSyncing", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_SureDeleteProfile {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_SureDeleteProfile", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_ToolTipAdd {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_ToolTipAdd", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_ToolTipHelp {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_ToolTipHelp", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_ToolTipRemove {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_ToolTipRemove", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_ToolTipSettings {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_ToolTipSettings", resourceCulture);
            }
        }
        
        public static string EvreLin_MainWindow_ToolTipSync {
            get {
                return ResourceManager.GetString("EvreLin_MainWindow_ToolTipSync", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_Account {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_Account", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_AddButton {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_AddButton", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_AddFolder {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_AddFolder", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_ConflictSettings {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_ConflictSettings", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_Data {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_Data", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_DeleteFolder {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_DeleteFolder", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_EditFolder {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_EditFolder", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_HeaderLabel {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_HeaderLabel", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_OpenFolder {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_OpenFolder", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_Option {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_Option", resourceCulture);
            }
        }
        
        public static string EvreLin_ProfileConfigurationPanel_UseTheFollowingToSloveConflicts {
            get {
                return ResourceManager.GetString("EvreLin_ProfileConfigurationPanel_UseTheFollowingToSloveConflicts", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_CancelConfirmDescription {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_CancelConfirmDescription", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_CancelConfirmTitle {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_CancelConfirmTitle", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_Cancelled {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_Cancelled", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_Completed {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_Completed", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_Data {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_Data", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_Failed {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_Failed", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_NowAdding {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_NowAdding", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_NowAnalyzing {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_NowAnalyzing", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_NowCancelling {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_NowCancelling", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_NowConnecting {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_NowConnecting", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_NowDeleting {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_NowDeleting", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_NowUpdating {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_NowUpdating", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_Progress {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_Progress", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_Status {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_Status", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_SyncFailed {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_SyncFailed", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_SynchronizeCancelled {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_SynchronizeCancelled", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_SynchronizeComplete {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_SynchronizeComplete", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_Synchronizing {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_Synchronizing", resourceCulture);
            }
        }
        
        public static string EvreLin_SyncProgressWindow_Waiting {
            get {
                return ResourceManager.GetString("EvreLin_SyncProgressWindow_Waiting", resourceCulture);
            }
        }
        
        public static string ActiveSync_ActiveSyncProfileConfigurationPanel_ActiveSync {
            get {
                return ResourceManager.GetString("ActiveSync_ActiveSyncProfileConfigurationPanel_ActiveSync", resourceCulture);
            }
        }
        
        public static string ActiveSync_ActiveSyncProfileConfigurationPanel_LaunchActiveSync {
            get {
                return ResourceManager.GetString("ActiveSync_ActiveSyncProfileConfigurationPanel_LaunchActiveSync", resourceCulture);
            }
        }
        
        public static string ActiveSync_ActiveSyncProfileManager_ConnectFail {
            get {
                return ResourceManager.GetString("ActiveSync_ActiveSyncProfileManager_ConnectFail", resourceCulture);
            }
        }
        
        public static string ActiveSync_ActiveSyncProfileManager_InitDriverFail {
            get {
                return ResourceManager.GetString("ActiveSync_ActiveSyncProfileManager_InitDriverFail", resourceCulture);
            }
        }
        
        public static string ActiveSync_ActiveSyncProfileManager_InitFail {
            get {
                return ResourceManager.GetString("ActiveSync_ActiveSyncProfileManager_InitFail", resourceCulture);
            }
        }
        
        public static string ActiveSync_ActiveSyncProfileManager_LocalAlreadyConnected {
            get {
                return ResourceManager.GetString("ActiveSync_ActiveSyncProfileManager_LocalAlreadyConnected", resourceCulture);
            }
        }
        
        public static string ActiveSync_ActiveSyncProfileManager_RemoteDeviceBusy {
            get {
                return ResourceManager.GetString("ActiveSync_ActiveSyncProfileManager_RemoteDeviceBusy", resourceCulture);
            }
        }
        
        public static string ActiveSync_ActiveSyncProfileManager_Warning {
            get {
                return ResourceManager.GetString("ActiveSync_ActiveSyncProfileManager_Warning", resourceCulture);
            }
        }
        
        public static string ADDP_ADDPPairingDialog_MobileDeviceNotification {
            get {
                return ResourceManager.GetString("ADDP_ADDPPairingDialog_MobileDeviceNotification", resourceCulture);
            }
        }
        
        public static string ADDP_ADDPPeerManager_AddDevice {
            get {
                return ResourceManager.GetString("ADDP_ADDPPeerManager_AddDevice", resourceCulture);
            }
        }
        
        public static string ADDP_ADDPPeerManager_ConnectFail {
            get {
                return ResourceManager.GetString("ADDP_ADDPPeerManager_ConnectFail", resourceCulture);
            }
        }
        
        public static string ADDP_ADDPPeerManager_DeviceAdded {
            get {
                return ResourceManager.GetString("ADDP_ADDPPeerManager_DeviceAdded", resourceCulture);
            }
        }
        
        public static string ADDP_ADDPPeerManager_PairFail {
            get {
                return ResourceManager.GetString("ADDP_ADDPPeerManager_PairFail", resourceCulture);
            }
        }
        
        public static string ADDP_ADDPPeerManager_RemoteCancel {
            get {
                return ResourceManager.GetString("ADDP_ADDPPeerManager_RemoteCancel", resourceCulture);
            }
        }
        
        public static string ADDP_ADDPPeerManager_Timeout {
            get {
                return ResourceManager.GetString("ADDP_ADDPPeerManager_Timeout", resourceCulture);
            }
        }
        
        public static string ADDPClient_ADDPClientPeerManager_AddDeviceCaption {
            get {
                return ResourceManager.GetString("ADDPClient_ADDPClientPeerManager_AddDeviceCaption", resourceCulture);
            }
        }
        
        public static string ADDPClient_ADDPClientPeerManager_DeviceAdded {
            get {
                return ResourceManager.GetString("ADDPClient_ADDPClientPeerManager_DeviceAdded", resourceCulture);
            }
        }
        
        public static string ADDPClient_ADDPClientPeerManager_RemoteCancel {
            get {
                return ResourceManager.GetString("ADDPClient_ADDPClientPeerManager_RemoteCancel", resourceCulture);
            }
        }
        
        public static string ADDPClient_ADDPClientPeerManager_Timeout {
            get {
                return ResourceManager.GetString("ADDPClient_ADDPClientPeerManager_Timeout", resourceCulture);
            }
        }
        
        public static string ADDPClient_ADDPClientPeerManager_WrongPassKey {
            get {
                return ResourceManager.GetString("ADDPClient_ADDPClientPeerManager_WrongPassKey", resourceCulture);
            }
        }
        
        public static string ADDPClient_ADDPPassKeyWindow_RequestPassKey {
            get {
                return ResourceManager.GetString("ADDPClient_ADDPPassKeyWindow_RequestPassKey", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_backup_radioButton_autoRename {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_backup_radioButton_autoRename", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_BackupFolderLabel {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_BackupFolderLabel", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_BackupGroupBox {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_BackupGroupBox", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_BrowserButton {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_BrowserButton", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_HeaderLabel {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_HeaderLabel", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_label_BackupConflictSettings {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_label_BackupConflictSettings", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_label_ConflictSettings {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_label_ConflictSettings", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_PictureVideo {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_PictureVideo", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_SyncGroupBox {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_SyncGroupBox", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_ToolTipAlririoPIMCalendar {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_ToolTipAlririoPIMCalendar", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_ToolTipAlririoPIMContacts {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_ToolTipAlririoPIMContacts", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_ToolTipCamera {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_ToolTipCamera", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_ToolTipFileSync {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_ToolTipFileSync", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_ToolTipOutlookCalendar {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_ToolTipOutlookCalendar", resourceCulture);
            }
        }
        
        public static string Android_AndroidConfigurationPanel_ToolTipOutlookContacts {
            get {
                return ResourceManager.GetString("Android_AndroidConfigurationPanel_ToolTipOutlookContacts", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfile_DefaultProfileName {
            get {
                return ResourceManager.GetString("Android_AndroidProfile_DefaultProfileName", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileConfigurationPanel_Calendar {
            get {
                return ResourceManager.GetString("Android_AndroidProfileConfigurationPanel_Calendar", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileConfigurationPanel_Contacts {
            get {
                return ResourceManager.GetString("Android_AndroidProfileConfigurationPanel_Contacts", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileConfigurationPanel_Error {
            get {
                return ResourceManager.GetString("Android_AndroidProfileConfigurationPanel_Error", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileConfigurationPanel_NoPrivilege {
            get {
                return ResourceManager.GetString("Android_AndroidProfileConfigurationPanel_NoPrivilege", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileConfigurationPanel_radioButton_ask {
            get {
                return ResourceManager.GetString("Android_AndroidProfileConfigurationPanel_radioButton_ask", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileConfigurationPanel_radioButton_keepboth {
            get {
                return ResourceManager.GetString("Android_AndroidProfileConfigurationPanel_radioButton_keepboth", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileConfigurationPanel_radioButton_localwin {
            get {
                return ResourceManager.GetString("Android_AndroidProfileConfigurationPanel_radioButton_localwin", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileConfigurationPanel_radioButton_remotewin {
            get {
                return ResourceManager.GetString("Android_AndroidProfileConfigurationPanel_radioButton_remotewin", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileConfigurationPanel_Tasks {
            get {
                return ResourceManager.GetString("Android_AndroidProfileConfigurationPanel_Tasks", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileManager_Cancel {
            get {
                return ResourceManager.GetString("Android_AndroidProfileManager_Cancel", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileManager_ConnectUnpairedDevice {
            get {
                return ResourceManager.GetString("Android_AndroidProfileManager_ConnectUnpairedDevice", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileManager_DeleteProfile {
            get {
                return ResourceManager.GetString("Android_AndroidProfileManager_DeleteProfile", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileManager_DeleteProfileFail {
            get {
                return ResourceManager.GetString("Android_AndroidProfileManager_DeleteProfileFail", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileManager_DialogCaption {
            get {
                return ResourceManager.GetString("Android_AndroidProfileManager_DialogCaption", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileManager_DisablePimSinceGMS {
            get {
                return ResourceManager.GetString("Android_AndroidProfileManager_DisablePimSinceGMS", resourceCulture);
            }
        }
        
        public static string Android_AndroidProfileManager_OK {
            get {
                return ResourceManager.GetString("Android_AndroidProfileManager_OK", resourceCulture);
            }
        }
        
        public static string Android_EditBackupFolderDialog_ClearCameraCheckBox {
            get {
                return ResourceManager.GetString("Android_EditBackupFolderDialog_ClearCameraCheckBox", resourceCulture);
            }
        }
        
        public static string Android_EditBackupFolderDialog_HeaderLlabel {
            get {
                return ResourceManager.GetString("Android_EditBackupFolderDialog_HeaderLlabel", resourceCulture);
            }
        }
        
        public static string Android_EditBackupFolderDialog_RemoteFolderTextBox {
            get {
                return ResourceManager.GetString("Android_EditBackupFolderDialog_RemoteFolderTextBox", resourceCulture);
            }
        }
        
        public static string Android_EditBackupFolderDialog_Title {
            get {
                return ResourceManager.GetString("Android_EditBackupFolderDialog_Title", resourceCulture);
            }
        }
        
        public static string Bluetooth_BluetoothPeerManager_AddDevice {
            get {
                return ResourceManager.GetString("Bluetooth_BluetoothPeerManager_AddDevice", resourceCulture);
            }
        }
        
        public static string Bluetooth_BluetoothPeerManager_DeviceAdded {
            get {
                return ResourceManager.GetString("Bluetooth_BluetoothPeerManager_DeviceAdded", resourceCulture);
            }
        }
        
        public static string Bluetooth_BluetoothPeerManager_PairFail {
            get {
                return ResourceManager.GetString("Bluetooth_BluetoothPeerManager_PairFail", resourceCulture);
            }
        }
        
        public static string Bluetooth_BluetoothPeerManager_PairSuccess {
            get {
                return ResourceManager.GetString("Bluetooth_BluetoothPeerManager_PairSuccess", resourceCulture);
            }
        }
        
        public static string FileSync_ConflictResolution_lbDeletePC {
            get {
                return ResourceManager.GetString("FileSync_ConflictResolution_lbDeletePC", resourceCulture);
            }
        }
        
        public static string FileSync_ConflictResolution_lbKeepBoth {
            get {
                return ResourceManager.GetString("FileSync_ConflictResolution_lbKeepBoth", resourceCulture);
            }
        }
        
        public static string FileSync_ConflictResolution_lbKeepPC {
            get {
                return ResourceManager.GetString("FileSync_ConflictResolution_lbKeepPC", resourceCulture);
            }
        }
        
        public static string FileSync_ConflictResolution_lbRenameforBackup {
            get {
                return ResourceManager.GetString("FileSync_ConflictResolution_lbRenameforBackup", resourceCulture);
            }
        }
        
        public static string FileSync_ConflictResolution_lbRenameforSync {
            get {
                return ResourceManager.GetString("FileSync_ConflictResolution_lbRenameforSync", resourceCulture);
            }
        }
        
        public static string Google_GoogleConfigurationPanel_ToolTipAlririoPIMCalendar {
            get {
                return ResourceManager.GetString("Google_GoogleConfigurationPanel_ToolTipAlririoPIMCalendar", resourceCulture);
            }
        }
        
        public static string Google_GoogleConfigurationPanel_ToolTipAlririoPIMContacts {
            get {
                return ResourceManager.GetString("Google_GoogleConfigurationPanel_ToolTipAlririoPIMContacts", resourceCulture);
            }
        }
        
        public static string Google_GoogleConfigurationPanel_ToolTipOutlookCalendar {
            get {
                return ResourceManager.GetString("Google_GoogleConfigurationPanel_ToolTipOutlookCalendar", resourceCulture);
            }
        }
        
        public static string Google_GoogleConfigurationPanel_ToolTipOutlookContacts {
            get {
                return ResourceManager.GetString("Google_GoogleConfigurationPanel_ToolTipOutlookContacts", resourceCulture);
            }
        }
        
        public static string Google_GoogleConfigurationPanel_ToolTipPictures {
            get {
                return ResourceManager.GetString("Google_GoogleConfigurationPanel_ToolTipPictures", resourceCulture);
            }
        }
        
        public static string Google_GoogleConfigurationPanel_ToolTipVideos {
            get {
                return ResourceManager.GetString("Google_GoogleConfigurationPanel_ToolTipVideos", resourceCulture);
            }
        }
        
        public static string Google_GooglePeer_GoogleServer {
            get {
                return ResourceManager.GetString("Google_GooglePeer_GoogleServer", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_AddProfileCaption {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_AddProfileCaption", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_AddProfileNoVerify {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_AddProfileNoVerify", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_AddProfileSucceed {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_AddProfileSucceed", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_FirstRunAskAddProfile {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_FirstRunAskAddProfile", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_FirstRunLoginFail {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_FirstRunLoginFail", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_FirstRunNetworkError {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_FirstRunNetworkError", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_LoginEmptyPassword {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_LoginEmptyPassword", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_LoginFail {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_LoginFail", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_LoginPicasaError {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_LoginPicasaError", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_LoginPicasaLink {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_LoginPicasaLink", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_LoginYoutubeError {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_LoginYoutubeError", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfile_LoginYoutubeLink {
            get {
                return ResourceManager.GetString("Google_GoogleProfile_LoginYoutubeLink", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_Calendar {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_Calendar", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_Contacts {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_Contacts", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_GetPicasaWarning {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_GetPicasaWarning", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_GetPicasaWarning_LoginFailed {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_GetPicasaWarning_LoginFailed", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_GetPicasaWarning_NetworkError {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_GetPicasaWarning_NetworkError", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_Picture {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_Picture", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_SetPicasaWarning {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_SetPicasaWarning", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_SetPicasaWarning_LoginFailed {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_SetPicasaWarning_LoginFailed", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_SetPicasaWarning_NetworkError {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_SetPicasaWarning_NetworkError", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_Video {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_Video", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileConfigurationPanel_Warning {
            get {
                return ResourceManager.GetString("Google_GoogleProfileConfigurationPanel_Warning", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileManager_AlririoAnySyncProfileSetting {
            get {
                return ResourceManager.GetString("Google_GoogleProfileManager_AlririoAnySyncProfileSetting", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileManager_AnalyzeNthItems {
            get {
                return ResourceManager.GetString("Google_GoogleProfileManager_AnalyzeNthItems", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileManager_OutlookChecking {
            get {
                return ResourceManager.GetString("Google_GoogleProfileManager_OutlookChecking", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileManager_SyncDownloading {
            get {
                return ResourceManager.GetString("Google_GoogleProfileManager_SyncDownloading", resourceCulture);
            }
        }
        
        public static string Google_GoogleProfileManager_SyncUploading {
            get {
                return ResourceManager.GetString("Google_GoogleProfileManager_SyncUploading", resourceCulture);
            }
        }
        
        public static string Google_PicasaAlbumPrivacyDialog_ApplyAll {
            get {
                return ResourceManager.GetString("Google_PicasaAlbumPrivacyDialog_ApplyAll", resourceCulture);
            }
        }
        
        public static string Google_PicasaAlbumPrivacyDialog_FormTitle {
            get {
                return ResourceManager.GetString("Google_PicasaAlbumPrivacyDialog_FormTitle", resourceCulture);
            }
        }
        
        public static string Google_PicasaAlbumPrivacyDialog_Public {
            get {
                return ResourceManager.GetString("Google_PicasaAlbumPrivacyDialog_Public", resourceCulture);
            }
        }
        
        public static string Google_PicasaAlbumPrivacyDialog_SignInRequestToView {
            get {
                return ResourceManager.GetString("Google_PicasaAlbumPrivacyDialog_SignInRequestToView", resourceCulture);
            }
        }
        
        public static string Google_PicasaAlbumPrivacyDialog_StartButton {
            get {
                return ResourceManager.GetString("Google_PicasaAlbumPrivacyDialog_StartButton", resourceCulture);
            }
        }
        
        public static string Google_PicasaAlbumPrivacyDialog_Unlisted {
            get {
                return ResourceManager.GetString("Google_PicasaAlbumPrivacyDialog_Unlisted", resourceCulture);
            }
        }
        
        public static string PCSync_AddFolderDialog_EditFolderPair {
            get {
                return ResourceManager.GetString("PCSync_AddFolderDialog_EditFolderPair", resourceCulture);
            }
        }
        
        public static string PCSync_PCSyncProfileManager_Calendar {
            get {
                return ResourceManager.GetString("PCSync_PCSyncProfileManager_Calendar", resourceCulture);
            }
        }
        
        public static string PCSync_PCSyncProfileManager_ConnectionCanNotEsti {
            get {
                return ResourceManager.GetString("PCSync_PCSyncProfileManager_ConnectionCanNotEsti", resourceCulture);
            }
        }
        
        public static string PCSync_PCSyncProfileManager_Contacts {
            get {
                return ResourceManager.GetString("PCSync_PCSyncProfileManager_Contacts", resourceCulture);
            }
        }
        
        public static string PCSync_PCSyncProfileManager_DeleteProfile {
            get {
                return ResourceManager.GetString("PCSync_PCSyncProfileManager_DeleteProfile", resourceCulture);
            }
        }
        
        public static string PCSync_PCSyncProfileManager_Documents {
            get {
                return ResourceManager.GetString("PCSync_PCSyncProfileManager_Documents", resourceCulture);
            }
        }
        
        public static string PCSync_PCSyncProfileManager_Favorites {
            get {
                return ResourceManager.GetString("PCSync_PCSyncProfileManager_Favorites", resourceCulture);
            }
        }
        
        public static string PCSync_PCSyncProfileManager_Music {
            get {
                return ResourceManager.GetString("PCSync_PCSyncProfileManager_Music", resourceCulture);
            }
        }
        
        public static string PCSync_PCSyncProfileManager_Pictures {
            get {
                return ResourceManager.GetString("PCSync_PCSyncProfileManager_Pictures", resourceCulture);
            }
        }
        
        public static string PCSync_PCSyncProfileManager_Videos {
            get {
                return ResourceManager.GetString("PCSync_PCSyncProfileManager_Videos", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepAndroid {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepAndroid", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepAndroidDELETE {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepAndroidDELETE", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepAndroidDescription {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepAndroidDescription", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepAndroidDescriptionDELETE {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepAndroidDescriptionDELETE", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepAndroidDescriptionRECOVER {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepAndroidDescriptionRECOVER", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepPC {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepPC", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepPCDELETE {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepPCDELETE", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepPcDescription {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepPcDescription", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepPcDescriptionDELETE {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepPcDescriptionDELETE", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_KeepPcDescriptionRECOVER {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_KeepPcDescriptionRECOVER", resourceCulture);
            }
        }
        
        public static string PIMSync_ConflictResolution_NextCo {
            get {
                return ResourceManager.GetString("PIMSync_ConflictResolution_NextCo", resourceCulture);
            }
        }
        
        public static string ProfileInfoStore_ProfileInfoStore_FileBeLocked {
            get {
                return ResourceManager.GetString("ProfileInfoStore_ProfileInfoStore_FileBeLocked", resourceCulture);
            }
        }
        
        public static string ProfileInfoStore_ProfileInfoStore_FileCanNotCreate {
            get {
                return ResourceManager.GetString("ProfileInfoStore_ProfileInfoStore_FileCanNotCreate", resourceCulture);
            }
        }
        
        public static string ProfileInfoStore_ProfileInfoStore_FileFormatError {
            get {
                return ResourceManager.GetString("ProfileInfoStore_ProfileInfoStore_FileFormatError", resourceCulture);
            }
        }
        
        public static string UIControls_FolderBrowser_CanNotSelectProgramFilesFolder {
            get {
                return ResourceManager.GetString("UIControls_FolderBrowser_CanNotSelectProgramFilesFolder", resourceCulture);
            }
        }
        
        public static string UIControls_FolderBrowser_CanNotSelectSystemDriveRoot {
            get {
                return ResourceManager.GetString("UIControls_FolderBrowser_CanNotSelectSystemDriveRoot", resourceCulture);
            }
        }
        
        public static string UIControls_FolderBrowser_CanNotSelectSystemFolder {
            get {
                return ResourceManager.GetString("UIControls_FolderBrowser_CanNotSelectSystemFolder", resourceCulture);
            }
        }
        
        public static string UIControls_FolderBrowser_CanNotSelectWindowsFolder {
            get {
                return ResourceManager.GetString("UIControls_FolderBrowser_CanNotSelectWindowsFolder", resourceCulture);
            }
        }
        
        public static string UIControls_FolderBrowser_NewFolder {
            get {
                return ResourceManager.GetString("UIControls_FolderBrowser_NewFolder", resourceCulture);
            }
        }
        
        public static string UIControls_FolderBrowser_NewFolderExists {
            get {
                return ResourceManager.GetString("UIControls_FolderBrowser_NewFolderExists", resourceCulture);
            }
        }
        
        public static string USBDrive_AddFolder_ChooseFolder {
            get {
                return ResourceManager.GetString("USBDrive_AddFolder_ChooseFolder", resourceCulture);
            }
        }
        
        public static string USBDrive_ConflictResolution_DeleteDrive {
            get {
                return ResourceManager.GetString("USBDrive_ConflictResolution_DeleteDrive", resourceCulture);
            }
        }
        
        public static string USBDrive_ConflictResolution_FileSize {
            get {
                return ResourceManager.GetString("USBDrive_ConflictResolution_FileSize", resourceCulture);
            }
        }
        
        public static string USBDrive_ConflictResolution_KeepDrive {
            get {
                return ResourceManager.GetString("USBDrive_ConflictResolution_KeepDrive", resourceCulture);
            }
        }
        
        public static string USBDrive_ConflictResolution_NextConflicts {
            get {
                return ResourceManager.GetString("USBDrive_ConflictResolution_NextConflicts", resourceCulture);
            }
        }
        
        public static string USBDrive_PreviewChange_Documents {
            get {
                return ResourceManager.GetString("USBDrive_PreviewChange_Documents", resourceCulture);
            }
        }
        
        public static string USBDrive_PreviewChange_Favorites {
            get {
                return ResourceManager.GetString("USBDrive_PreviewChange_Favorites", resourceCulture);
            }
        }
        
        public static string USBDrive_PreviewChange_LastSyncTime {
            get {
                return ResourceManager.GetString("USBDrive_PreviewChange_LastSyncTime", resourceCulture);
            }
        }
        
        public static string USBDrive_PreviewChange_Music {
            get {
                return ResourceManager.GetString("USBDrive_PreviewChange_Music", resourceCulture);
            }
        }
        
        public static string USBDrive_PreviewChange_NeverSynced {
            get {
                return ResourceManager.GetString("USBDrive_PreviewChange_NeverSynced", resourceCulture);
            }
        }
        
        public static string USBDrive_PreviewChange_Pictures {
            get {
                return ResourceManager.GetString("USBDrive_PreviewChange_Pictures", resourceCulture);
            }
        }
        
        public static string USBDrive_PreviewChange_Videos {
            get {
                return ResourceManager.GetString("USBDrive_PreviewChange_Videos", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfile_ProfileName {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfile_ProfileName", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_CannotAccessTargetFolder {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_CannotAccessTargetFolder", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_DocFodlerName {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_DocFodlerName", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_FavFodlerName {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_FavFodlerName", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_MusicFodlerName {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_MusicFodlerName", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_PicFodlerName {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_PicFodlerName", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_radioButton_ask {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_radioButton_ask", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_radioButton_keepboth {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_radioButton_keepboth", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_radioButton_localwin {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_radioButton_localwin", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_radioButton_remotewin {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_radioButton_remotewin", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileConfigurationPanel_VidFodlerName {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileConfigurationPanel_VidFodlerName", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileManager_Cancel {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileManager_Cancel", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileManager_DeviceHasBeenAdd {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileManager_DeviceHasBeenAdd", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileManager_NoPrivilegeCreate {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileManager_NoPrivilegeCreate", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileManager_OK {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileManager_OK", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileManager_SelectFolderToSync {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileManager_SelectFolderToSync", resourceCulture);
            }
        }
        
        public static string USBDrive_USBDriveProfileManager_Warning {
            get {
                return ResourceManager.GetString("USBDrive_USBDriveProfileManager_Warning", resourceCulture);
            }
        }
        
        public static string USBPeerManager_FOTA_ConfirmUpgrade {
            get {
                return ResourceManager.GetString("USBPeerManager_FOTA_ConfirmUpgrade", resourceCulture);
            }
        }
        
        public static string USBPeerManager_FOTA_CopyToPhone {
            get {
                return ResourceManager.GetString("USBPeerManager_FOTA_CopyToPhone", resourceCulture);
            }
        }
        
        public static string USBPeerManager_FOTA_FormTitle {
            get {
                return ResourceManager.GetString("USBPeerManager_FOTA_FormTitle", resourceCulture);
            }
        }
        
        public static string USBPeerManager_FOTA_InstallUpgrade {
            get {
                return ResourceManager.GetString("USBPeerManager_FOTA_InstallUpgrade", resourceCulture);
            }
        }
        
        public static string USBPeerManager_FOTA_MountStorageFailed {
            get {
                return ResourceManager.GetString("USBPeerManager_FOTA_MountStorageFailed", resourceCulture);
            }
        }
        
        public static string USBPeerManager_FOTA_NoMemoryCard {
            get {
                return ResourceManager.GetString("USBPeerManager_FOTA_NoMemoryCard", resourceCulture);
            }
        }
        
        public static string USBPeerManager_FOTA_PcSpaceNotEnough {
            get {
                return ResourceManager.GetString("USBPeerManager_FOTA_PcSpaceNotEnough", resourceCulture);
            }
        }
        
        public static string USBPeerManager_FOTA_PhoneSpaceNotEnough {
            get {
                return ResourceManager.GetString("USBPeerManager_FOTA_PhoneSpaceNotEnough", resourceCulture);
            }
        }
        
        public static string USBPeerManager_FOTA_USBDisconnect {
            get {
                return ResourceManager.GetString("USBPeerManager_FOTA_USBDisconnect", resourceCulture);
            }
        }
    }
}
