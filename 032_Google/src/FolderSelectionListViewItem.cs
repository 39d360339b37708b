/*
 * A list view item that records a folder type, a default flag and a local folder path. The folder
 * type is stored in ImageIndex, so the type also chooses the item's icon.
 */
namespace Google
{
    using System.Windows.Forms;
    using Utilities;
    using FolderType = Plugin.FolderType;

    public class FolderSelectionListViewItem : ListViewItem
    {
        private bool _IsDefaultFolder;
        private string _LocalFolderPath;

        public FolderSelectionListViewItem(bool isDefaultFolder, FolderType folderType, string name)
        {
            this._IsDefaultFolder = isDefaultFolder;
            // The enum value is used as the image index. Changing ImageIndex later also changes
            // what FolderType returns.
            base.ImageIndex = (int) folderType;
            base.Text = name;
            // Picasa maps to a Picasa folder under My Pictures, and Youtube maps to a YouTube
            // folder under My Videos. Any other type gets an empty path, which can be set later
            // through LocalFolderPath.
            switch (folderType)
            {
                case FolderType.Picasa:
                    this._LocalFolderPath = SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_MYPICTURES) + @"\Picasa";
                    return;

                case FolderType.Youtube:
                    this._LocalFolderPath = SpecialFolder.GetSpecialFolderPath(SpecialFolder.CSIDL.CSIDL_MYVIDEO) + @"\YouTube";
                    return;
            }
            this._LocalFolderPath = string.Empty;
        }

        public FolderType FolderType
        {
            get
            {
                return (FolderType) base.ImageIndex;
            }
        }

        public bool IsDefaultFolder
        {
            get
            {
                return this._IsDefaultFolder;
            }
        }

        public string LocalFolderPath
        {
            get
            {
                return this._LocalFolderPath;
            }
            set
            {
                this._LocalFolderPath = value;
            }
        }
    }
}
