namespace ObroLor.StringTable {
    /// <summary>
    ///   The texts of the scheduled tasks that TaskMaintainer registers (descriptions and authors).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ObroLorStringTable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ObroLorStringTable() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObroLor.StringTable.ObroLorStringTable", typeof(ObroLorStringTable).Assembly);
                    resourceMan = temp;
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
        
        public static string TaskScheduler_TasiMaintainer_TaskAuthor_AlririoPIM {
            get {
                return ResourceManager.GetString("TaskScheduler_TasiMaintainer_TaskAuthor_AlririoPIM", resourceCulture);
            }
        }
        
        public static string TaskScheduler_TasiMaintainer_TaskAuthor_EvreLin {
            get {
                return ResourceManager.GetString("TaskScheduler_TasiMaintainer_TaskAuthor_EvreLin", resourceCulture);
            }
        }
        
        public static string TaskScheduler_TasiMaintainer_TaskAuthor_FOTA {
            get {
                return ResourceManager.GetString("TaskScheduler_TasiMaintainer_TaskAuthor_FOTA", resourceCulture);
            }
        }
        
        public static string TaskScheduler_TasiMaintainer_TaskDescription_AlririoApp {
            get {
                return ResourceManager.GetString("TaskScheduler_TasiMaintainer_TaskDescription_AlririoApp", resourceCulture);
            }
        }
        
        public static string TaskScheduler_TasiMaintainer_TaskDescription_FOTA {
            get {
                return ResourceManager.GetString("TaskScheduler_TasiMaintainer_TaskDescription_FOTA", resourceCulture);
            }
        }
    }
}
