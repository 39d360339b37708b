using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using PicasaUtility;
using DataGridViewRadioButtonElements;
// This dialog is only for Picasa plugin.

namespace Google
{
    public partial class PicasaAlbumPrivacyDialog : Form
    {
        internal System.ComponentModel.IContainer components;
        public Button _SaveButton;
        internal Button _CancelButton;
        private DataGridView _AlbumDataGridView;
        private Label _HeaderLabel;
        internal DataGridViewTextBoxColumn NameColumn;
        internal DataGridViewRadioButtonColumn VisibilityColumn;
        internal PictureBox _BackgroundSymbolPictureBox;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PicasaAlbumPrivacyDialog));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this._SaveButton = new System.Windows.Forms.Button();
            this._CancelButton = new System.Windows.Forms.Button();
            this._AlbumDataGridView = new System.Windows.Forms.DataGridView();
            this.NameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.VisibilityColumn = new DataGridViewRadioButtonElements.DataGridViewRadioButtonColumn();
            this._HeaderLabel = new System.Windows.Forms.Label();
            this._BackgroundSymbolPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this._AlbumDataGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._BackgroundSymbolPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // _SaveButton
            // 
            resources.ApplyResources(this._SaveButton, "_SaveButton");
            this._SaveButton.Name = "_SaveButton";
            this._SaveButton.UseVisualStyleBackColor = true;
            this._SaveButton.Click += new System.EventHandler(this._SaveButton_Click);
            // 
            // _CancelButton
            // 
            this._CancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._CancelButton, "_CancelButton");
            this._CancelButton.Name = "_CancelButton";
            this._CancelButton.UseVisualStyleBackColor = true;
            this._CancelButton.Click += new System.EventHandler(this._CancelButton_Click);
            // 
            // _AlbumDataGridView
            // 
            this._AlbumDataGridView.AllowUserToAddRows = false;
            this._AlbumDataGridView.AllowUserToDeleteRows = false;
            this._AlbumDataGridView.AllowUserToResizeColumns = false;
            this._AlbumDataGridView.AllowUserToResizeRows = false;
            this._AlbumDataGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this._AlbumDataGridView.BackgroundColor = System.Drawing.SystemColors.ButtonHighlight;
            this._AlbumDataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this._AlbumDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this._AlbumDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._AlbumDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NameColumn,
            this.VisibilityColumn});
            this._AlbumDataGridView.GridColor = System.Drawing.SystemColors.AppWorkspace;
            resources.ApplyResources(this._AlbumDataGridView, "_AlbumDataGridView");
            this._AlbumDataGridView.MultiSelect = false;
            this._AlbumDataGridView.Name = "_AlbumDataGridView";
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(235)))), ((int)(((byte)(243)))), ((int)(((byte)(249)))));
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this._AlbumDataGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this._AlbumDataGridView.RowHeadersVisible = false;
            this._AlbumDataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._AlbumDataGridView.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this._AlbumDataGridView.RowTemplate.Height = 24;
            this._AlbumDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._AlbumDataGridView.ShowCellErrors = false;
            this._AlbumDataGridView.ShowCellToolTips = false;
            this._AlbumDataGridView.ShowEditingIcon = false;
            this._AlbumDataGridView.ShowRowErrors = false;
            this._AlbumDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this._AlbumDataGridView_CellContentClick);
            // 
            // NameColumn
            // 
            resources.ApplyResources(this.NameColumn, "NameColumn");
            this.NameColumn.Name = "NameColumn";
            this.NameColumn.ReadOnly = true;
            this.NameColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.NameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // VisibilityColumn
            // 
            resources.ApplyResources(this.VisibilityColumn, "VisibilityColumn");
            this.VisibilityColumn.Items.AddRange(new object[] {
            "Public",
            "Unlisted",
            "Sign-in request to view"});
            this.VisibilityColumn.Name = "VisibilityColumn";
            this.VisibilityColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // _HeaderLabel
            // 
            resources.ApplyResources(this._HeaderLabel, "_HeaderLabel");
            this._HeaderLabel.Name = "_HeaderLabel";
            // 
            // _BackgroundSymbolPictureBox
            // 
            this._BackgroundSymbolPictureBox.Image = Images_96DPI.AddFolderDialog_BackgroundSymbol;
            resources.ApplyResources(this._BackgroundSymbolPictureBox, "_BackgroundSymbolPictureBox");
            this._BackgroundSymbolPictureBox.Name = "_BackgroundSymbolPictureBox";
            this._BackgroundSymbolPictureBox.TabStop = false;
            // 
            // PicasaAlbumPrivacyDialog
            // 
            this.AcceptButton = this._SaveButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.CancelButton = this._CancelButton;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._BackgroundSymbolPictureBox);
            this.Controls.Add(this._HeaderLabel);
            this.Controls.Add(this._AlbumDataGridView);
            this.Controls.Add(this._CancelButton);
            this.Controls.Add(this._SaveButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PicasaAlbumPrivacyDialog";
            this.Load += new System.EventHandler(this.PicasaAlbumPrivacyDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this._AlbumDataGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._BackgroundSymbolPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
