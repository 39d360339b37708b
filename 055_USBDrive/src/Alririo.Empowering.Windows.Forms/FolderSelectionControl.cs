using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Alririo.Empowering.Windows.Forms
{
    /// <summary>
    /// The list of a profile's sync folders: large icons with check boxes. Each item's Tag is the
    /// PC folder, or "source|destination" for a folder pair.
    /// </summary>
    public class FolderSelectionControl : ListView
    {
        /// <summary>
        /// Opens the selected item's PC folder in the file browser.
        /// </summary>
        public void openSelectedFolder()
        {
            if (SelectedItems.Count == 0 || SelectedItems[0].Tag == null)
            {
                return;
            }
            string folder = SelectedItems[0].Tag.ToString().Split('|')[0];
            try
            {
                Process.Start(folder);
            }
            catch (Exception ex)
            {
                Utilities.Log.WriteLog("USBDrive", Utilities.Level.Error, "open folder " + folder + ": " + ex.Message);
            }
        }
    }

    /// <summary>
    /// An item of FolderSelectionControl; a default folder (one of the standard folders) can't be
    /// edited or deleted.
    /// </summary>
    public class FolderSelectionListViewItem : ListViewItem
    {
        public FolderSelectionListViewItem(bool isDefaultFolder, int imageIndex, string name)
            : base(name, imageIndex)
        {
            IsDefaultFolder = isDefaultFolder;
        }

        public bool IsDefaultFolder { get; private set; }
    }
}
