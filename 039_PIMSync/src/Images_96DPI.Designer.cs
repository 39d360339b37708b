namespace PIMSync
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>The images of the conflict dialog.</summary>
    public class Images_96DPI
    {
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
                    resourceMan = new ResourceManager("PIMSync.Images_96DPI", typeof(Images_96DPI).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap ConflictResolution_FocusBackground
        {
            get { return (Bitmap)ResourceManager.GetObject("ConflictResolution_FocusBackground", CultureInfo.CurrentUICulture); }
        }

        internal static Bitmap ConflictResolution_ReplaceByLocal_F
        {
            get { return (Bitmap)ResourceManager.GetObject("ConflictResolution_ReplaceByLocal_F", CultureInfo.CurrentUICulture); }
        }

        internal static Bitmap ConflictResolution_ReplaceByLocal_N
        {
            get { return (Bitmap)ResourceManager.GetObject("ConflictResolution_ReplaceByLocal_N", CultureInfo.CurrentUICulture); }
        }

        internal static Bitmap ConflictResolution_ReplaceByRemote_F
        {
            get { return (Bitmap)ResourceManager.GetObject("ConflictResolution_ReplaceByRemote_F", CultureInfo.CurrentUICulture); }
        }

        internal static Bitmap ConflictResolution_ReplaceByRemote_N
        {
            get { return (Bitmap)ResourceManager.GetObject("ConflictResolution_ReplaceByRemote_N", CultureInfo.CurrentUICulture); }
        }
    }
}
