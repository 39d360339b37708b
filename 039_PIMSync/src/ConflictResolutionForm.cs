/*
 * Modal dialog that asks how to settle one sync conflict between the PC copy and the Android copy
 * of an item. The constructor chooses the option wording by checking which side's info list is
 * empty. It fills each side's panel with up to three non-empty info lines and sets up an "apply to
 * the rest" checkbox. Clicking anywhere on a side's panel stores that side as the resolution and
 * closes with OK, Skip closes with Ignore, and the designer's Cancel button closes with Cancel.
 * Callers should read ResolutionAction only after an OK result, and ApplyAllItems mirrors the
 * checkbox.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SyncEngine;
using Utilities;

namespace PIMSync
{
    public partial class ConflictResolution : Form
    {
        /// <summary>
        /// Each panel shows at most this many info lines. Longer lists are cut to their first three
        /// entries, and empty entries among those are dropped rather than replaced by later ones.
        /// </summary>
        private const int MAX_FIELD_COUNT = 3;

        public SyncConflictResolutionAction ResolutionAction
        {
            get
            {
                return _Resolution;
            }
        }

        public bool ApplyAllItems
        {
            get
            {
                return cbxConflicts.Checked;
            }
        }
        
        /// <summary>
        /// Assigned only by the two panel click handlers, so it keeps the enum's default value when
        /// the dialog closes through Skip or Cancel.
        /// </summary>
        private SyncConflictResolutionAction _Resolution;
        
        public ConflictResolution(string profilename, List<String> LocalItemInfoList, List<String> RemoteItemInfoList, int CurrentItem, int TotalItems)
        {
            InitializeComponent();

            // An empty local list words the PC option as a delete and the Android option as a
            // recover, and an empty remote list mirrors this. If both lists are empty, this first
            // branch wins.
            if (LocalItemInfoList.Count == 0)
            {
                lblKeepPc.Text = StringTable.PIMSync_ConflictResolution_KeepPCDELETE;
                lblKeepPcDescription.Text = string.Format(StringTable.PIMSync_ConflictResolution_KeepPcDescriptionDELETE, profilename);

                lblKeepAndroid.Text = string.Format(StringTable.PIMSync_ConflictResolution_KeepAndroid, profilename);
                lblKeepAndroidDescription.Text = string.Format(StringTable.PIMSync_ConflictResolution_KeepPcDescriptionRECOVER, profilename);
            }
            else if (RemoteItemInfoList.Count == 0)
            {
                lblKeepPc.Text = StringTable.PIMSync_ConflictResolution_KeepPC;
                lblKeepPcDescription.Text = string.Format(StringTable.PIMSync_ConflictResolution_KeepAndroidDescriptionRECOVER, profilename);

                lblKeepAndroid.Text = string.Format(StringTable.PIMSync_ConflictResolution_KeepAndroidDELETE, profilename);
                lblKeepAndroidDescription.Text = string.Format(StringTable.PIMSync_ConflictResolution_KeepAndroidDescriptionDELETE, profilename);
            }
            else
            {
                lblKeepPc.Text = StringTable.PIMSync_ConflictResolution_KeepPC;
                lblKeepPcDescription.Text = string.Format(StringTable.PIMSync_ConflictResolution_KeepPcDescription, profilename);

                lblKeepAndroid.Text = string.Format(StringTable.PIMSync_ConflictResolution_KeepAndroid, profilename);
                lblKeepAndroidDescription.Text = string.Format(StringTable.PIMSync_ConflictResolution_KeepAndroidDescription, profilename);
            }

            // For CurrentItem 3 and TotalItems 10, count is 7 and goes into the checkbox text.
            // When CurrentItem equals TotalItems, count is 0 and the checkbox is hidden;
            // TotalItems 0 hides it as well.
            int count = TotalItems - CurrentItem;
            if (count == 0 || TotalItems == 0)
            {
                cbxConflicts.Visible = false;
            }
            else
            {
                cbxConflicts.Text = string.Format(StringTable.PIMSync_ConflictResolution_NextCo, count.ToString());
            }

            if (LocalItemInfoList.Count > 0)
            {
                int fieldcount = MAX_FIELD_COUNT;
                if (fieldcount > LocalItemInfoList.Count)
                {
                    fieldcount = LocalItemInfoList.Count;
                }

                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                // For the list ["A", "", "B", "C"], fieldcount is 3, so "C" is never looked at.
                // The empty entry is skipped, the builder ends as "A\nB\n", and the trim below
                // leaves "A\nB".
                for (int index = 0; index < fieldcount; index++)
                {
                    if (!String.IsNullOrEmpty(LocalItemInfoList[index]))
                    {
                        builder.Append(LocalItemInfoList[index]).Append("\n");
                    }
                }

                // Remove the last \n
                if (builder.Length > 1)
                {
                    builder.Remove(builder.Length - 1, 1);
                }

                // If every entry considered is empty, the builder stays empty and the label is set
                // to an empty string.
                lblKeepPcField.Text = builder.ToString();
            }

            // The remote panel is filled exactly as the local one above, using the same cap and
            // the same trimming.
            if (RemoteItemInfoList.Count > 0)
            {
                int fieldcount = MAX_FIELD_COUNT;
                if (fieldcount > RemoteItemInfoList.Count)
                {
                    fieldcount = RemoteItemInfoList.Count;
                }

                System.Text.StringBuilder builder = new System.Text.StringBuilder();

                for (int index = 0; index < fieldcount; index++)
                {
                    if (!String.IsNullOrEmpty(RemoteItemInfoList[index]))
                    {
                        builder.Append(RemoteItemInfoList[index]).Append("\n");
                    }
                }

                // Remove the last \n
                if (builder.Length > 1)
                {
                    builder.Remove(builder.Length - 1, 1);
                }

                lblKeepAndroidField.Text = builder.ToString();
            }

            DPIUtilities.ScaleControl(this);
        }

        /// <summary>
        /// Wired to the panel and to all of its child labels and its picture, so a click anywhere
        /// in the PC box picks the local copy. The OK result lets the caller tell a real choice
        /// apart from Skip or Cancel.
        /// </summary>
        private void plComputer_Click(object sender, EventArgs e)
        {
            this._Resolution = SyncConflictResolutionAction.UseLocal;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void plAndroid_Click(object sender, EventArgs e)
        {
            this._Resolution = SyncConflictResolutionAction.UseRemote;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// MouseEnter is wired only on the panels. Entering one gives it the focus background and
        /// its "_F" image, and resets the other panel to no background and its "_N" image.
        /// </summary>
        private void plComputer_MouseEnter(object sender, EventArgs e)
        {
            plComputer.BackgroundImage = global::PIMSync.Images_96DPI.ConflictResolution_FocusBackground;
            plComputer.BackgroundImageLayout = ImageLayout.Stretch;
            picComputer.Image = global::PIMSync.Images_96DPI.ConflictResolution_ReplaceByLocal_F;

            plAndroid.BackgroundImage = null;
            picAndroid.Image = global::PIMSync.Images_96DPI.ConflictResolution_ReplaceByRemote_N;
        }

        private void plAndroid_MouseEnter(object sender, EventArgs e)
        {
            plComputer.BackgroundImage = null;
            picComputer.Image = global::PIMSync.Images_96DPI.ConflictResolution_ReplaceByLocal_N;

            plAndroid.BackgroundImage = global::PIMSync.Images_96DPI.ConflictResolution_FocusBackground;
            plAndroid.BackgroundImageLayout = ImageLayout.Stretch;
            picAndroid.Image = global::PIMSync.Images_96DPI.ConflictResolution_ReplaceByRemote_F;
        }

        /// <summary>
        /// Closes with Ignore without touching _Resolution, so ResolutionAction stays at its
        /// default.
        /// </summary>
        private void btnSkip_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Ignore;
            this.Close();
        }
    }
}
