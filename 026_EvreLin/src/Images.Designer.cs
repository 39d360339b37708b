namespace EvreLin {
    /// <summary>
    ///   Classe de ressource fortement types, pour la recherche des cha&#238;nes localis&#233;es, etc.
    /// </summary>
    // Cette classe a &#233;t&#233; g&#233;n&#233;r&#233;e automatiquement par la classe StronglyTypedResourceBuilder.
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Images {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Images() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvreLin.Images", typeof(Images).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap AboutDialog_Logo {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AboutDialog_Logo"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap AddDialog_BackgroundSymbol {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AddDialog_BackgroundSymbol"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap AddDialog_Loading_01 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AddDialog_Loading_01"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap AddDialog_Loading_02 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AddDialog_Loading_02"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap AddDialog_Loading_03 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AddDialog_Loading_03"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap AddDialog_Loading_04 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AddDialog_Loading_04"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap AddDialog_Loading_05 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AddDialog_Loading_05"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap AddDialog_Loading_06 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AddDialog_Loading_06"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap AddDialog_Loading_07 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AddDialog_Loading_07"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap AddDialog_Loading_08 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("AddDialog_Loading_08"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ConnectionInterface_Image_S_F_001 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ConnectionInterface_Image_S_F_001"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ConnectionInterface_Image_S_F_003 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ConnectionInterface_Image_S_F_003"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ConnectionInterface_Image_S_F_004 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ConnectionInterface_Image_S_F_004"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ConnectionInterface_Image_S_N_001 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ConnectionInterface_Image_S_N_001"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ConnectionInterface_Image_S_N_003 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ConnectionInterface_Image_S_N_003"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ConnectionInterface_Image_S_N_004 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ConnectionInterface_Image_S_N_004"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AboutDialog_Logo {
            get {
                object obj = ResourceManager.GetObject("DPI120_AboutDialog_Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AddDialog_BackgroundSymbol {
            get {
                object obj = ResourceManager.GetObject("DPI120_AddDialog_BackgroundSymbol", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AddDialog_Loading_01 {
            get {
                object obj = ResourceManager.GetObject("DPI120_AddDialog_Loading_01", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AddDialog_Loading_02 {
            get {
                object obj = ResourceManager.GetObject("DPI120_AddDialog_Loading_02", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AddDialog_Loading_03 {
            get {
                object obj = ResourceManager.GetObject("DPI120_AddDialog_Loading_03", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AddDialog_Loading_04 {
            get {
                object obj = ResourceManager.GetObject("DPI120_AddDialog_Loading_04", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AddDialog_Loading_05 {
            get {
                object obj = ResourceManager.GetObject("DPI120_AddDialog_Loading_05", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AddDialog_Loading_06 {
            get {
                object obj = ResourceManager.GetObject("DPI120_AddDialog_Loading_06", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AddDialog_Loading_07 {
            get {
                object obj = ResourceManager.GetObject("DPI120_AddDialog_Loading_07", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_AddDialog_Loading_08 {
            get {
                object obj = ResourceManager.GetObject("DPI120_AddDialog_Loading_08", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ConnectionInterface_Image_S_F_001 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ConnectionInterface_Image_S_F_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ConnectionInterface_Image_S_F_003 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ConnectionInterface_Image_S_F_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ConnectionInterface_Image_S_F_004 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ConnectionInterface_Image_S_F_004", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ConnectionInterface_Image_S_N_001 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ConnectionInterface_Image_S_N_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ConnectionInterface_Image_S_N_003 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ConnectionInterface_Image_S_N_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ConnectionInterface_Image_S_N_004 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ConnectionInterface_Image_S_N_004", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_FirstRunWindow_AddButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI120_FirstRunWindow_AddButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_FirstRunWindow_AddButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI120_FirstRunWindow_AddButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_FirstRunWindow_AddButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI120_FirstRunWindow_AddButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_FirstRunWindow_AddButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI120_FirstRunWindow_AddButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_FirstRunWindow_Background {
            get {
                object obj = ResourceManager.GetObject("DPI120_FirstRunWindow_Background", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_FirstRunWindow_Logo {
            get {
                object obj = ResourceManager.GetObject("DPI120_FirstRunWindow_Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_FirstRunWindow_Step {
            get {
                object obj = ResourceManager.GetObject("DPI120_FirstRunWindow_Step", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_LogWindow_01 {
            get {
                object obj = ResourceManager.GetObject("DPI120_LogWindow_01", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_LogWindow_02 {
            get {
                object obj = ResourceManager.GetObject("DPI120_LogWindow_02", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_LogWindow_03 {
            get {
                object obj = ResourceManager.GetObject("DPI120_LogWindow_03", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_LogWindow_04 {
            get {
                object obj = ResourceManager.GetObject("DPI120_LogWindow_04", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_AddButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_AddButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_AddButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_AddButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_AddButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_AddButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_AddButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_AddButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_DeleteButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_DeleteButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_DeleteButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_DeleteButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_DeleteButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_DeleteButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_DeleteButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_DeleteButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_HelpButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_HelpButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_HelpButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_HelpButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_HelpButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_HelpButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_HelpButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_HelpButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_Logo {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_SettingButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_SettingButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_SettingButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_SettingButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_SettingButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_SettingButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_SettingButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_SettingButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_SyncButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_SyncButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_SyncButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_SyncButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_SyncButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_SyncButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_SyncButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_SyncButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI120_MainWindow_TrayIcon_01 {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_TrayIcon_01", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI120_MainWindow_TrayIcon_02 {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_TrayIcon_02", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI120_MainWindow_TrayIcon_03 {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_TrayIcon_03", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI120_MainWindow_TrayIcon_04 {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_TrayIcon_04", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI120_MainWindow_TrayIcon_05 {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_TrayIcon_05", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI120_MainWindow_TrayIcon_06 {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_TrayIcon_06", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI120_MainWindow_TrayIcon_07 {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_TrayIcon_07", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI120_MainWindow_TrayIcon_08 {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_TrayIcon_08", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_MainWindow_VSplitter {
            get {
                object obj = ResourceManager.GetObject("DPI120_MainWindow_VSplitter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_F_001 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_F_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_F_003 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_F_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_F_005 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_F_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_F_006 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_F_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_F_007 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_F_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_F_008 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_F_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_F_009 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_F_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_N_001 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_N_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_N_003 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_N_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_N_005 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_N_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_N_006 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_N_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_N_007 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_N_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_N_008 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_N_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_PeerType_Image_L_N_009 {
            get {
                object obj = ResourceManager.GetObject("DPI120_PeerType_Image_L_N_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_D_001 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_D_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_D_003 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_D_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_D_005 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_D_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_D_006 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_D_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_D_007 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_D_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_D_008 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_D_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_D_009 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_D_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_F_001 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_F_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_F_003 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_F_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_F_005 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_F_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_F_006 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_F_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_F_007 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_F_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_F_008 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_F_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_F_009 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_F_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_N_001 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_N_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_N_003 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_N_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_N_005 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_N_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_N_006 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_N_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_N_007 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_N_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_N_008 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_N_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_L_N_009 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_L_N_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_F_001 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_F_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_F_003 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_F_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_F_005 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_F_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_F_006 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_F_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_F_007 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_F_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_F_008 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_F_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_F_009 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_F_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_N_001 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_N_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_N_003 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_N_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_N_005 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_N_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_N_006 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_N_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_N_007 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_N_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_N_008 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_N_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_ProfileType_Image_S_N_009 {
            get {
                object obj = ResourceManager.GetObject("DPI120_ProfileType_Image_S_N_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI120_SyncProcessWindow_BackgroundSymbol {
            get {
                object obj = ResourceManager.GetObject("DPI120_SyncProcessWindow_BackgroundSymbol", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AboutDialog_Logo {
            get {
                object obj = ResourceManager.GetObject("DPI144_AboutDialog_Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AddDialog_BackgroundSymbol {
            get {
                object obj = ResourceManager.GetObject("DPI144_AddDialog_BackgroundSymbol", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AddDialog_Loading_01 {
            get {
                object obj = ResourceManager.GetObject("DPI144_AddDialog_Loading_01", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AddDialog_Loading_02 {
            get {
                object obj = ResourceManager.GetObject("DPI144_AddDialog_Loading_02", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AddDialog_Loading_03 {
            get {
                object obj = ResourceManager.GetObject("DPI144_AddDialog_Loading_03", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AddDialog_Loading_04 {
            get {
                object obj = ResourceManager.GetObject("DPI144_AddDialog_Loading_04", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AddDialog_Loading_05 {
            get {
                object obj = ResourceManager.GetObject("DPI144_AddDialog_Loading_05", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AddDialog_Loading_06 {
            get {
                object obj = ResourceManager.GetObject("DPI144_AddDialog_Loading_06", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AddDialog_Loading_07 {
            get {
                object obj = ResourceManager.GetObject("DPI144_AddDialog_Loading_07", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_AddDialog_Loading_08 {
            get {
                object obj = ResourceManager.GetObject("DPI144_AddDialog_Loading_08", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ConnectionInterface_Image_S_F_001 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ConnectionInterface_Image_S_F_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ConnectionInterface_Image_S_F_003 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ConnectionInterface_Image_S_F_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ConnectionInterface_Image_S_F_004 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ConnectionInterface_Image_S_F_004", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ConnectionInterface_Image_S_N_001 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ConnectionInterface_Image_S_N_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ConnectionInterface_Image_S_N_003 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ConnectionInterface_Image_S_N_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ConnectionInterface_Image_S_N_004 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ConnectionInterface_Image_S_N_004", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_FirstRunWindow_AddButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI144_FirstRunWindow_AddButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_FirstRunWindow_AddButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI144_FirstRunWindow_AddButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_FirstRunWindow_AddButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI144_FirstRunWindow_AddButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_FirstRunWindow_AddButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI144_FirstRunWindow_AddButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_FirstRunWindow_Background {
            get {
                object obj = ResourceManager.GetObject("DPI144_FirstRunWindow_Background", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_FirstRunWindow_Logo {
            get {
                object obj = ResourceManager.GetObject("DPI144_FirstRunWindow_Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_FirstRunWindow_Step {
            get {
                object obj = ResourceManager.GetObject("DPI144_FirstRunWindow_Step", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_LogWindow_01 {
            get {
                object obj = ResourceManager.GetObject("DPI144_LogWindow_01", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_LogWindow_02 {
            get {
                object obj = ResourceManager.GetObject("DPI144_LogWindow_02", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_LogWindow_03 {
            get {
                object obj = ResourceManager.GetObject("DPI144_LogWindow_03", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_LogWindow_04 {
            get {
                object obj = ResourceManager.GetObject("DPI144_LogWindow_04", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_AddButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_AddButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_AddButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_AddButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_AddButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_AddButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_AddButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_AddButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_DeleteButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_DeleteButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_DeleteButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_DeleteButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_DeleteButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_DeleteButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_DeleteButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_DeleteButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_HelpButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_HelpButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_HelpButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_HelpButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_HelpButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_HelpButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_HelpButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_HelpButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_Logo {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_SettingButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_SettingButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_SettingButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_SettingButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_SettingButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_SettingButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_SettingButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_SettingButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_SyncButton_D {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_SyncButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_SyncButton_H {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_SyncButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_SyncButton_N {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_SyncButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_SyncButton_P {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_SyncButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI144_MainWindow_TrayIcon_01 {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_TrayIcon_01", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI144_MainWindow_TrayIcon_02 {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_TrayIcon_02", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI144_MainWindow_TrayIcon_03 {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_TrayIcon_03", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI144_MainWindow_TrayIcon_04 {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_TrayIcon_04", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI144_MainWindow_TrayIcon_05 {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_TrayIcon_05", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI144_MainWindow_TrayIcon_06 {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_TrayIcon_06", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI144_MainWindow_TrayIcon_07 {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_TrayIcon_07", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon DPI144_MainWindow_TrayIcon_08 {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_TrayIcon_08", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_MainWindow_VSplitter {
            get {
                object obj = ResourceManager.GetObject("DPI144_MainWindow_VSplitter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_F_001 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_F_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_F_003 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_F_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_F_005 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_F_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_F_006 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_F_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_F_007 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_F_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_F_008 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_F_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_F_009 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_F_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_N_001 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_N_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_N_003 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_N_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_N_005 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_N_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_N_006 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_N_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_N_007 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_N_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_N_008 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_N_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_PeerType_Image_L_N_009 {
            get {
                object obj = ResourceManager.GetObject("DPI144_PeerType_Image_L_N_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_D_001 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_D_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_D_003 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_D_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_D_005 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_D_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_D_006 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_D_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_D_007 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_D_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_D_008 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_D_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_D_009 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_D_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_F_001 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_F_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_F_003 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_F_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_F_005 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_F_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_F_006 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_F_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_F_007 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_F_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_F_008 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_F_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_F_009 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_F_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_N_001 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_N_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_N_003 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_N_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_N_005 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_N_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_N_006 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_N_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_N_007 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_N_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_N_008 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_N_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_L_N_009 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_L_N_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_F_001 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_F_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_F_003 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_F_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_F_005 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_F_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_F_006 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_F_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_F_007 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_F_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_F_008 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_F_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_F_009 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_F_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_N_001 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_N_001", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_N_003 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_N_003", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_N_005 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_N_005", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_N_006 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_N_006", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_N_007 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_N_007", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_N_008 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_N_008", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_ProfileType_Image_S_N_009 {
            get {
                object obj = ResourceManager.GetObject("DPI144_ProfileType_Image_S_N_009", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap DPI144_SyncProcessWindow_BackgroundSymbol {
            get {
                object obj = ResourceManager.GetObject("DPI144_SyncProcessWindow_BackgroundSymbol", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap FirstRunWindow_AddButton_D {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("FirstRunWindow_AddButton_D"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap FirstRunWindow_AddButton_H {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("FirstRunWindow_AddButton_H"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap FirstRunWindow_AddButton_N {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("FirstRunWindow_AddButton_N"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap FirstRunWindow_AddButton_P {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("FirstRunWindow_AddButton_P"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap FirstRunWindow_Background {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("FirstRunWindow_Background"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap FirstRunWindow_Logo {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("FirstRunWindow_Logo"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap FirstRunWindow_Step {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("FirstRunWindow_Step"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap LogWindow_01 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("LogWindow_01"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap LogWindow_02 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("LogWindow_02"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap LogWindow_03 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("LogWindow_03"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap LogWindow_04 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("LogWindow_04"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_AddButton_D {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_AddButton_D"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_AddButton_H {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_AddButton_H"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_AddButton_N {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_AddButton_N"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_AddButton_P {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_AddButton_P"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_DeleteButton_D {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_DeleteButton_D"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_DeleteButton_H {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_DeleteButton_H"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_DeleteButton_N {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_DeleteButton_N"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_DeleteButton_P {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_DeleteButton_P"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_HelpButton_D {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_HelpButton_D"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_HelpButton_H {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_HelpButton_H"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_HelpButton_N {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_HelpButton_N"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_HelpButton_P {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_HelpButton_P"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_Logo {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_Logo"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_SettingButton_D {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_SettingButton_D"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_SettingButton_H {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_SettingButton_H"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_SettingButton_N {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_SettingButton_N"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_SettingButton_P {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_SettingButton_P"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_SyncButton_D {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_SyncButton_D"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_SyncButton_H {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_SyncButton_H"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_SyncButton_N {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_SyncButton_N"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_SyncButton_P {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_SyncButton_P"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon MainWindow_TrayIcon_01 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_TrayIcon_01"), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon MainWindow_TrayIcon_02 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_TrayIcon_02"), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon MainWindow_TrayIcon_03 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_TrayIcon_03"), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon MainWindow_TrayIcon_04 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_TrayIcon_04"), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon MainWindow_TrayIcon_05 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_TrayIcon_05"), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon MainWindow_TrayIcon_06 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_TrayIcon_06"), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon MainWindow_TrayIcon_07 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_TrayIcon_07"), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon MainWindow_TrayIcon_08 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_TrayIcon_08"), resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap MainWindow_VSplitter {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("MainWindow_VSplitter"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_F_001 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_F_001"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_F_003 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_F_003"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_F_005 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_F_005"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_F_006 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_F_006"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_F_007 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_F_007"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_F_008 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_F_008"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_F_009 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_F_009"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_N_001 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_N_001"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_N_003 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_N_003"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_N_005 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_N_005"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_N_006 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_N_006"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_N_007 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_N_007"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_N_008 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_N_008"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap PeerType_Image_L_N_009 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("PeerType_Image_L_N_009"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_D_001 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_D_001"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_D_003 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_D_003"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_D_005 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_D_005"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_D_006 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_D_006"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_D_007 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_D_007"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_D_008 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_D_008"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_D_009 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_D_009"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_F_001 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_F_001"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_F_003 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_F_003"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_F_005 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_F_005"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_F_006 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_F_006"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_F_007 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_F_007"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_F_008 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_F_008"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_F_009 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_F_009"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_N_001 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_N_001"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_N_003 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_N_003"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_N_005 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_N_005"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_N_006 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_N_006"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_N_007 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_N_007"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_N_008 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_N_008"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_L_N_009 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_L_N_009"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_F_001 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_F_001"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_F_003 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_F_003"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_F_005 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_F_005"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_F_006 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_F_006"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_F_007 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_F_007"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_F_008 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_F_008"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_F_009 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_F_009"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_N_001 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_N_001"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_N_003 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_N_003"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_N_005 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_N_005"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_N_006 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_N_006"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_N_007 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_N_007"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_N_008 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_N_008"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ProfileType_Image_S_N_009 {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("ProfileType_Image_S_N_009"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap SyncProcessWindow_BackgroundSymbol {
            get {
                object obj = ResourceManager.GetObject(Utilities.DPIUtilities.SwitchDPI("SyncProcessWindow_BackgroundSymbol"), resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
