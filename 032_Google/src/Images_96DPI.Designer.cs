namespace Google
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using Utilities;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
    public class Images_96DPI
    {
        private static CultureInfo resourceCulture;
        private static ResourceManager resourceMan;

        internal Images_96DPI()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("Google.Images_96DPI", typeof(Images_96DPI).Assembly);
                    if (DPIUtilities.DPIX > 120)
                    {
                        manager = new ResourceManager("Google.Images_144DPI", typeof(Images_144DPI).Assembly);
                    }
                    else if (DPIUtilities.DPIX > 96)
                    {
                        manager = new ResourceManager("Google.Images_120DPI", typeof(Images_120DPI).Assembly);
                    }
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static Bitmap AddFolderDialog_AddButton
        {
            get
            {
                object obj2 = ResourceManager.GetObject("AddFolderDialog_AddButton", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap AddFolderDialog_BackgroundSymbol
        {
            get
            {
                object obj2 = ResourceManager.GetObject("AddFolderDialog_BackgroundSymbol", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap AddFolderDialog_PC
        {
            get
            {
                object obj2 = ResourceManager.GetObject("AddFolderDialog_PC", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap AddFolderDialog_SyncIcon_D
        {
            get
            {
                object obj2 = ResourceManager.GetObject("AddFolderDialog_SyncIcon_D", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap AddFolderDialog_SyncIcon_N
        {
            get
            {
                object obj2 = ResourceManager.GetObject("AddFolderDialog_SyncIcon_N", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap ErrorDialog_Icon
        {
            get
            {
                object obj2 = ResourceManager.GetObject("ErrorDialog_Icon", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        public static Bitmap Google_Logo
        {
            get
            {
                object obj2 = ResourceManager.GetObject("Google_Logo", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigurationPanel_Title
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigurationPanel_Title", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Calendar
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Calendar", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Calendar_D
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Calendar_D", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Contacts
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Contacts", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Contacts_D
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Contacts_D", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_CustomFolder
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_CustomFolder", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Documents
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Documents", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Favorites
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Favorites", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Music
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Music", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Picture
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Picture", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Tasks
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Tasks", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        internal static Bitmap GoogleProfileConfigureationPanel_Video
        {
            get
            {
                object obj2 = ResourceManager.GetObject("GoogleProfileConfigureationPanel_Video", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        public static Bitmap Picasa_Logo
        {
            get
            {
                object obj2 = ResourceManager.GetObject("Picasa_Logo", resourceCulture);
                return (Bitmap) obj2;
            }
        }

        public static Bitmap Youtube_Logo
        {
            get
            {
                object obj2 = ResourceManager.GetObject("Youtube_Logo", resourceCulture);
                return (Bitmap) obj2;
            }
        }
    }
}
