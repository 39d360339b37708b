namespace USBDrive {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Images_96DPI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Images_96DPI() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager tmp = new global::System.Resources.ResourceManager("USBDrive.Images_96DPI", typeof(Images_96DPI).Assembly);

                    if (global::Utilities.DPIUtilities.DPIX > 120) {
                        tmp = new global::System.Resources.ResourceManager("USBDrive.Images_144DPI", typeof(Images_144DPI).Assembly);
                    } else if (global::Utilities.DPIUtilities.DPIX > 96) {
                        tmp = new global::System.Resources.ResourceManager("USBDrive.Images_120DPI", typeof(Images_120DPI).Assembly);
                    }

                    resourceMan = tmp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static System.Drawing.Bitmap AddFolderDialog_AddButton {
            get {
                object obj = ResourceManager.GetObject("AddFolderDialog_AddButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap AddFolderDialog_BackgroundSymbol {
            get {
                object obj = ResourceManager.GetObject("AddFolderDialog_BackgroundSymbol", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap AddFolderDialog_InternetDisk {
            get {
                object obj = ResourceManager.GetObject("AddFolderDialog_InternetDisk", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap AddFolderDialog_PC {
            get {
                object obj = ResourceManager.GetObject("AddFolderDialog_PC", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap AddFolderDialog_SyncIcon_D {
            get {
                object obj = ResourceManager.GetObject("AddFolderDialog_SyncIcon_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap AddFolderDialog_SyncIcon_N {
            get {
                object obj = ResourceManager.GetObject("AddFolderDialog_SyncIcon_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap AddFolderDialog_USB {
            get {
                object obj = ResourceManager.GetObject("AddFolderDialog_USB", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap PreviewChange_Android_N {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_Android_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_Background {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_Background", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_Google_N {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_Google_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap PreviewChange_InternetDisk_N {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_InternetDisk_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_ItemsPanelBackground {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_ItemsPanelBackground", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_Logo {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_Mobile_N {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_Mobile_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_PC_N {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_PC_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap PreviewChange_SyncButton_D {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_SyncButton_D", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_SyncButton_H {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_SyncButton_H", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_SyncButton_N {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_SyncButton_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_SyncButton_P {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_SyncButton_P", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap PreviewChange_USB_N {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_USB_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap PreviewChange_WindowsMobile_N {
            get {
                object obj = ResourceManager.GetObject("PreviewChange_WindowsMobile_N", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap USBDriveProfileConfigurationPanel_CustomFolder {
            get {
                object obj = ResourceManager.GetObject("USBDriveProfileConfigurationPanel_CustomFolder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap USBDriveProfileConfigurationPanel_Documents {
            get {
                object obj = ResourceManager.GetObject("USBDriveProfileConfigurationPanel_Documents", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap USBDriveProfileConfigurationPanel_Favorites {
            get {
                object obj = ResourceManager.GetObject("USBDriveProfileConfigurationPanel_Favorites", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap USBDriveProfileConfigurationPanel_Music {
            get {
                object obj = ResourceManager.GetObject("USBDriveProfileConfigurationPanel_Music", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap USBDriveProfileConfigurationPanel_Photo {
            get {
                object obj = ResourceManager.GetObject("USBDriveProfileConfigurationPanel_Photo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap USBDriveProfileConfigurationPanel_Title {
            get {
                object obj = ResourceManager.GetObject("USBDriveProfileConfigurationPanel_Title", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap USBDriveProfileConfigurationPanel_Video {
            get {
                object obj = ResourceManager.GetObject("USBDriveProfileConfigurationPanel_Video", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
