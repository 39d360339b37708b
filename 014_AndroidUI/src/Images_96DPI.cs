using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;

namespace AndroidUI
{
    /// <summary>
    /// The images of the profile panel and the folder dialogs, from the table
    /// "AndroidUI.Images_96DPI", each read by its property's name.
    /// </summary>
    internal static class Images_96DPI
    {
        private static readonly ResourceManager _Resources = new ResourceManager("AndroidUI.Images_96DPI", typeof(Images_96DPI).Assembly);

        private static Bitmap Get([CallerMemberName] string name = null)
        {
            return (Bitmap)_Resources.GetObject(name);
        }

        internal static Bitmap AndroidProfileConfigurationPanel_BackgroundImage => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Contacts => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Contacts_D => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Calendar => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Calendar_D => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Tasks => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Documents => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Favorites => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Music => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Photo => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_Video => Get();
        internal static Bitmap AndroidProfileConfigurationPanel_CustomFolder => Get();
        internal static Bitmap AddFolderDialog_AddButton => Get();
        internal static Bitmap AddFolderDialog_SyncIcon_N => Get();
        internal static Bitmap AddFolderDialog_Android => Get();
        internal static Bitmap AddFolderDialog_PC => Get();
        internal static Bitmap EditBackupFolderDialog_Arrow => Get();
        internal static Bitmap EditBackupFolderDialog_AndroidMobile => Get();
    }
}
