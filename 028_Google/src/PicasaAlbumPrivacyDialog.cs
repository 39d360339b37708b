/*
 * Shows each album in mDictAlbums as a grid row with its name and a visibility choice, and writes
 * the user's choice back into that album's PhotoItem as soon as a visibility cell is clicked. The
 * caller must assign mDictAlbums before SetPicasaAlbumGridView fills the grid. Save reports OK,
 * while Cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Plugin;
using Utilities;

using PicasaUtility;
// This dialog is only for Picasa plugin.

namespace Google
{
    public partial class PicasaAlbumPrivacyDialog : Form
    {
        /// <summary>
        /// Edits go straight into these PhotoItem objects, which are reference types since a
        /// property is assigned through a foreach variable, so Cancel does not undo them.
        /// </summary>
        public Dictionary<string, PhotoItem> mDictAlbums = null;

        public PicasaAlbumPrivacyDialog()
        {
            InitializeComponent();

            // Scale size and position of controls.
            DPIUtilities.ScaleControl(this);
            // Widths and row height are set again after scaling so they follow the current DPI;
            // 230, 250 and 24 are the base values passed to ScaleX and ScaleY.
            NameColumn.Width = DPIUtilities.ScaleX(230);
            VisibilityColumn.Width = DPIUtilities.ScaleX(250);

            _AlbumDataGridView.RowTemplate.Height = DPIUtilities.ScaleY(24);
        }

        private void PicasaAlbumPrivacyDialog_Load(object sender, EventArgs e)
        {
            _AlbumDataGridView.AutoResizeRows();

            // Make color of ColumnHeaders be black.
            _AlbumDataGridView.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.Black;
        }

        /// <summary>
        /// Adds rows in dictionary enumeration order; an album whose access is none of the three
        /// listed values gets no row.
        /// </summary>
        public void SetPicasaAlbumGridView()
        {
            foreach (KeyValuePair<string, PhotoItem> pair in mDictAlbums)
            {
                if (pair.Value.ALBUM_Access == ENUM_ALBUM_ACCESS.PRIVATE)
                    _AlbumDataGridView.Rows.Add(pair.Key, StringTable.Google_PicasaAlbumPrivacyDialog_SignInRequestToView);
                else if (pair.Value.ALBUM_Access == ENUM_ALBUM_ACCESS.UNLISTED)
                    _AlbumDataGridView.Rows.Add(pair.Key, StringTable.Google_PicasaAlbumPrivacyDialog_Unlisted);
                else if (pair.Value.ALBUM_Access == ENUM_ALBUM_ACCESS.PUBLIC)
                    _AlbumDataGridView.Rows.Add(pair.Key, StringTable.Google_PicasaAlbumPrivacyDialog_Public);
            }
        }

        private void _CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _SaveButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Finds the album by counting entries in the same order used to fill the grid, so row n
        /// maps to the nth album only while every album has a row. The pending cell text is read
        /// through EditedFormattedValue and compared with the three localized labels; any other
        /// text changes nothing.
        /// </summary>
        private void _AlbumDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            int index = 0;
            foreach (var pair in mDictAlbums)
            {
                if (index == e.RowIndex)
                {
                    if (_AlbumDataGridView.SelectedCells[1].EditedFormattedValue.ToString() == StringTable.Google_PicasaAlbumPrivacyDialog_SignInRequestToView)
                        pair.Value.ALBUM_Access = PicasaUtility.ENUM_ALBUM_ACCESS.PRIVATE;
                    else if (_AlbumDataGridView.SelectedCells[1].EditedFormattedValue.ToString() == StringTable.Google_PicasaAlbumPrivacyDialog_Unlisted)
                        pair.Value.ALBUM_Access = PicasaUtility.ENUM_ALBUM_ACCESS.UNLISTED;
                    else if (_AlbumDataGridView.SelectedCells[1].EditedFormattedValue.ToString() == StringTable.Google_PicasaAlbumPrivacyDialog_Public)
                        pair.Value.ALBUM_Access = PicasaUtility.ENUM_ALBUM_ACCESS.PUBLIC;
                    break;
                }
                else
                    index++;
            }
        }
    }
}
