/*
 * Event data that carries the list item an action applies to.
 */
namespace Google
{
    using System;

    public class FolderSelectionListViewItemEventArgs : EventArgs
    {
        public FolderSelectionListViewItem Item;

        public FolderSelectionListViewItemEventArgs(FolderSelectionListViewItem item)
        {
            this.Item = item;
        }
    }
}
