/*
 * Shows each album in mDictAlbums in a two-column grid (name and a radio-button visibility choice)
 * and writes the user's choices straight back into the same PhotoItem objects. The caller must
 * assign mDictAlbums and call SetPicasaAlbumGridView before showing the dialog. Clicking a
 * visibility cell updates one album at once, and the set-all button applies a choice from a second
 * dialog to every row and every album. Save returns OK, while Cancel only closes, so changes
 * already written to the items stay in place.
 */
using System;
using System.Windows.Forms;
using PicasaUtility;
using DataGridViewRadioButtonElements;
using Utilities;
using System.Collections.Generic;

namespace Google
{
    public partial class PicasaAlbumPrivacyDialog : Form
    {
        /// <summary>
        /// Input and Output
        /// </summary>
        public Dictionary<string, PicasaUtility.PhotoItem> mDictAlbums;

        public PicasaAlbumPrivacyDialog()
        {
            InitializeComponent();
            this._SetAllAsButton.Text = StringTable.Google_PicasaAlbumPrivacyDialog_StartButton;

            // Scales the whole form first; the column widths and row height below are then set
            // from fixed logical sizes, such as 230 and 250, scaled for the current DPI.
            DPIUtilities.ScaleControl(this);

            this.NameColumn.Width = DPIUtilities.ScaleX(230);
            this.VisibilityColumn.Width = DPIUtilities.ScaleX(250);
            this._AlbumDataGridView.RowTemplate.Height = DPIUtilities.ScaleY(24);
        }

        private void PicasaAlbumPrivacyDialog_Load(object sender, EventArgs e)
        {
            _AlbumDataGridView.AutoResizeRows();
            _AlbumDataGridView.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.Black;
        }

        /// <summary>
        /// Adds one row per album in dictionary enumeration order; an access value that is none of
        /// the three listed adds no row.
        /// </summary>
        public void SetPicasaAlbumGridView()
        {
            foreach (KeyValuePair<string, PicasaUtility.PhotoItem> pair in mDictAlbums)
            {
                if (pair.Value.ALBUM_Access == PicasaUtility.ENUM_ALBUM_ACCESS.PRIVATE)
                {
                    _AlbumDataGridView.Rows.Add(pair.Key, StringTable.Google_PicasaAlbumPrivacyDialog_SignInRequestToView);
                }
                else if (pair.Value.ALBUM_Access == PicasaUtility.ENUM_ALBUM_ACCESS.UNLISTED)
                {
                    _AlbumDataGridView.Rows.Add(pair.Key, StringTable.Google_PicasaAlbumPrivacyDialog_Unlisted);
                }
                else if(pair.Value.ALBUM_Access == PicasaUtility.ENUM_ALBUM_ACCESS.PUBLIC)
                {
                    _AlbumDataGridView.Rows.Add(pair.Key, StringTable.Google_PicasaAlbumPrivacyDialog_Public);
                }
            }
        }

        private void _CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void _SaveButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Finds the album by counting dictionary entries until the count equals the clicked row
        /// index, which relies on rows having been added in that same enumeration order.
        /// </summary>
        private void _AlbumDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            int nCount = 0;
            foreach (KeyValuePair<string, PicasaUtility.PhotoItem> pair in mDictAlbums)
            {
                if(nCount == e.RowIndex)
                {
                    // With full-row selection, the selected cells belong to the clicked row, and
                    // index 1 is read as the visibility column; EditedFormattedValue gives the
                    // choice just clicked even before the edit is committed.
                    if (_AlbumDataGridView.SelectedCells[1].EditedFormattedValue.ToString() == StringTable.Google_PicasaAlbumPrivacyDialog_SignInRequestToView)
                    {
                        pair.Value.ALBUM_Access = PicasaUtility.ENUM_ALBUM_ACCESS.PRIVATE;
                        break;
                    }
                    else if (_AlbumDataGridView.SelectedCells[1].EditedFormattedValue.ToString() == StringTable.Google_PicasaAlbumPrivacyDialog_Unlisted)
                    {
                        pair.Value.ALBUM_Access = PicasaUtility.ENUM_ALBUM_ACCESS.UNLISTED;
                        break;
                    }
                    else if(_AlbumDataGridView.SelectedCells[1].EditedFormattedValue.ToString() == StringTable.Google_PicasaAlbumPrivacyDialog_Public)
                    {
                        pair.Value.ALBUM_Access = PicasaUtility.ENUM_ALBUM_ACCESS.PUBLIC;
                        break;
                    }
                    // Stops at the matching row even when the text matches no option, leaving that
                    // album unchanged.
                    break;
                }

                ++nCount;
            }
        }

        private void _SetAllAsButton_Click(object sender, EventArgs e)
        {
            PicasaAlbumPrivacyApplyAllDialog PicasDialog = new PicasaAlbumPrivacyApplyAllDialog();

            // Nothing changes unless the apply-all dialog returns OK.
            if (PicasDialog.ShowDialog() == DialogResult.OK)
            {
                ENUM_ALBUM_ACCESS albumPrivacy = PicasDialog.privacy_apply_all_choice;

                // Updates the displayed text and the album objects separately, so the grid and
                // mDictAlbums agree without going through the cell-click handler.
                foreach (DataGridViewRow row in _AlbumDataGridView.Rows)
                {
                    if (albumPrivacy == PicasaUtility.ENUM_ALBUM_ACCESS.PRIVATE)
                    {
                        row.Cells[1].Value = StringTable.Google_PicasaAlbumPrivacyDialog_SignInRequestToView;
                    }
                    else if (albumPrivacy == PicasaUtility.ENUM_ALBUM_ACCESS.UNLISTED)
                    {
                        row.Cells[1].Value = StringTable.Google_PicasaAlbumPrivacyDialog_Unlisted;
                    }
                    else if(albumPrivacy == PicasaUtility.ENUM_ALBUM_ACCESS.PUBLIC)
                    {
                        row.Cells[1].Value = StringTable.Google_PicasaAlbumPrivacyDialog_Public;
                    }
                }

                foreach (KeyValuePair<string, PicasaUtility.PhotoItem> pair in mDictAlbums)
                {
                    pair.Value.ALBUM_Access = albumPrivacy;
                }
            }
        }
    }

}
