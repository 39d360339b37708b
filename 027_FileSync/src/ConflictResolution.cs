/*
 * Walks a list of sync conflicts and appends one ConflictResolutionSave per decided conflict to
 * the list passed in by the caller, which holds the result. In sync mode only conflicts where both
 * sides are Modified are shown, and delete conflicts are settled by fixed rules as the cursor
 * passes them; in backup mode every conflict is shown and any chosen action applies to it as is.
 * _ConflictIndex is the shared cursor: GetNextConflict displays the entry it points at, and each
 * panel click records a choice, advances it, then either applies the same choice to all remaining
 * entries (when the checkbox is ticked) or asks GetNextConflict for the next one. The form closes
 * itself when the cursor runs past the end or after a bulk apply, which can happen inside the
 * constructor before it is ever shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using FileSyncUtil;
using Utilities;

namespace FileSync
{
    public partial class ConflictResolution : System.Windows.Forms.Form
    {
        /// <summary>
        /// Conflicts to resolve, read in order by the _ConflictIndex cursor; this class never
        /// changes the list itself.
        /// </summary>
        private List<SyncConflictEventArgs> _ConflictInfo;
        /// <summary>
        /// Output list; this code only appends to it, so entries recorded before Cancel or Skip
        /// stay in it.
        /// </summary>
        private List<ConflictResolutionSave> _SaveActions;
        /// <summary>
        /// Index of the conflict on screen; starts at 0, and in sync mode CheckDeleteConflict can
        /// jump it forward past delete conflicts.
        /// </summary>
        private int _ConflictIndex;
        /// <summary>
        /// Receives the count of Modified/Modified conflicts from index 0, set once by the
        /// constructor.
        /// </summary>
        private int _TotalNormalConflict;
        private int _ResovedNormalConflict;
        /// <summary>
        /// True selects backup mode, which changes how conflicts are filtered, which panels show
        /// and which keep-both action is recorded.
        /// </summary>
        private bool bBackup;

        public ConflictResolution(List<SyncConflictEventArgs> conflictInfo, List<ConflictResolutionSave> saveActions, string profilename, SyncConflictResolutionAction action, bool backup)
        {
            InitializeComponent();

            _ConflictInfo = conflictInfo;
            _SaveActions = saveActions;
            bBackup = backup;

            // Backup mode must set panel layout before any conflict is displayed.
            if (bBackup)
            {
                this.SetUIforBackup();

                this.lbRename.Text = Utilities.StringTable.FileSync_ConflictResolution_lbRenameforBackup;

                // Any preset other than SkipAll is applied to every conflict and the form closes
                // at once; the return also skips the shared label texts and scaling below.
                if (action != SyncConflictResolutionAction.SkipAll)
                {
                    this.SetRemainingConflictResolutionforBackup(action);
                    return;
                }
                else
                {
                    this.GetNextConflict();
                }
            }
            else
            {
                // With no Modified/Modified conflict there is nothing to ask, so delete conflicts
                // are settled by rule and the form closes without showing.
                if (!HasNormalConflict(0, out _TotalNormalConflict))
                {
                    ResolveDeleteConflicts(0);
                    this.Close();
                    return;
                }
                else
                {
                    // These presets resolve everything without asking; any other action, such as
                    // SkipAll, falls through to the interactive path.
                    if (action == SyncConflictResolutionAction.ReplaceByLocalBidirectional || action == SyncConflictResolutionAction.ReplaceByRemoteUnidirectional ||
                        action == SyncConflictResolutionAction.KeepBothFilesBidirectional || action == SyncConflictResolutionAction.KeepBothFilesUnidirectional)
                    {
                        // Sync mode records keep-both as the bidirectional action (see
                        // plKeepBoth_Click), so a unidirectional preset is mapped to it.
                        if (action == SyncConflictResolutionAction.KeepBothFilesUnidirectional)
                        {
                            this.SetRestConflictResolution(SyncConflictResolutionAction.KeepBothFilesBidirectional);
                        }
                        else
                        {
                            this.SetRestConflictResolution(action);
                        }
                        return;
                    }
                }

                // All three choices are offered in sync mode; backup mode only sets plUsbDrive and
                // plKeepBoth visible and leaves plComputer to its designer setting.
                plComputer.Visible = true;
                plUsbDrive.Visible = true;
                plKeepBoth.Visible = true;

                lbKeepPC.Text = Utilities.StringTable.FileSync_ConflictResolution_lbKeepPC;
                lbDeleteDrive.Text = string.Format(Utilities.StringTable.USBDrive_ConflictResolution_DeleteDrive, profilename);
                lbRename.Text = Utilities.StringTable.FileSync_ConflictResolution_lbRenameforSync;

                // At least one Modified/Modified conflict exists here, so this finds and shows it
                // rather than closing.
                this.GetNextConflict();
            }

            // Texts shared by both modes are set after the mode-specific ones.
            lbKeepDrive.Text = string.Format(Utilities.StringTable.USBDrive_ConflictResolution_KeepDrive, profilename);
            lbDeletePC.Text = Utilities.StringTable.FileSync_ConflictResolution_lbDeletePC;
            this.lbKeepBoth.Text = Utilities.StringTable.FileSync_ConflictResolution_lbKeepBoth;

            // Called last so it sees the final texts and the positions set by SetUIforBackup.
            Utilities.DPIUtilities.ScaleControl(this);
        }

        /// <summary>
        /// Positions are fixed pixel values applied before DPI scaling; plUsbDrive gets the focus
        /// background so it starts out looking selected.
        /// </summary>
        private void SetUIforBackup()
        {
            plUsbDrive.Visible = true;
            plUsbDrive.BackgroundImage = Images_96DPI.ConflictResolution_FocusBackground;
            plUsbDrive.Location = new Point(9, 71);
            plKeepBoth.Visible = true;
            plKeepBoth.Location = new Point(9, 191);
        }

        // Start Index start from 0
        private bool HasNormalConflict(int startIndex, out int normalConflictCount)
        {
            // The result is simply whether count ended above zero.
            bool bHasNormalConflict = false;
            int count = 0;

            // Only entries from startIndex on are counted, so passing _ConflictIndex + 1 counts
            // those after the current one.
            for (int i = startIndex; i < _ConflictInfo.Count; i++)
            {
                // Only Modified on both sides counts; for entries [M/M, Deleted/M, M/M] and
                // startIndex 1 the result is true with a count of 1.
                if (_ConflictInfo[i].LocalChange == SyncChangeKind.Modified && _ConflictInfo[i].RemoteChange == SyncChangeKind.Modified)
                {
                    bHasNormalConflict = true;
                    count++;
                }
            }

            normalConflictCount = count;
            return bHasNormalConflict;
        }

        /// <summary>
        /// Same rules as CheckDeleteConflict and SetRestConflictResolution: both deleted or only
        /// remote deleted keeps local, only local deleted takes remote; entries matching none of
        /// these get no record.
        /// </summary>
        private void ResolveDeleteConflicts(int startIndex)
        {
            for (int i = startIndex; i < _ConflictInfo.Count; i++)
            {
                if (_ConflictInfo[i].LocalChange == SyncChangeKind.Deleted && _ConflictInfo[i].RemoteChange == SyncChangeKind.Deleted)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(_ConflictInfo[i].LocalId, _ConflictInfo[i].RemoteId, SyncConflictResolutionAction.ReplaceByLocalBidirectional);
                    _SaveActions.Add(save);
                }
                else if (_ConflictInfo[i].LocalChange == SyncChangeKind.Deleted)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(_ConflictInfo[i].LocalId, _ConflictInfo[i].RemoteId, SyncConflictResolutionAction.ReplaceByRemoteUnidirectional);
                    _SaveActions.Add(save);
                }
                else if (_ConflictInfo[i].RemoteChange == SyncChangeKind.Deleted)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(_ConflictInfo[i].LocalId, _ConflictInfo[i].RemoteId, SyncConflictResolutionAction.ReplaceByLocalBidirectional);
                    _SaveActions.Add(save);
                }
            }
        }

        /// <summary>
        /// Shows the conflict at the cursor or closes the form when none is left; every click
        /// handler and Skip end here unless a bulk apply closed the form first.
        /// </summary>
        private void GetNextConflict()
        {
            if (!bBackup)
            {
                // Moves the cursor onto the next Modified/Modified entry, recording delete
                // conflicts on the way, or onto Count when none remains.
                CheckDeleteConflict();
                if (_ConflictIndex < _ConflictInfo.Count)
                {
                    int normalConflictCount = 0;
                    // The checkbox offers to apply the choice to the normal conflicts after this
                    // one; once hidden it is never shown again by this code.
                    if (HasNormalConflict(_ConflictIndex + 1, out normalConflictCount))
                    {
                        cbxConflicts.Text = string.Format(Utilities.StringTable.USBDrive_ConflictResolution_NextConflicts, normalConflictCount.ToString());
                    }
                    else
                    {
                        cbxConflicts.Visible = false;
                    }

                    // Times are converted to local time for display; the formatted sizes go
                    // through the localized FileSize template.
                    SyncConflictEventArgs conflictInfo = _ConflictInfo[_ConflictIndex];
                    lbLocalFileName.Text = conflictInfo.LocalUri;
                    lbLocalFileSize.Text = string.Format(Utilities.StringTable.USBDrive_ConflictResolution_FileSize, conflictInfo.LocalSize.ToString());
                    lbLocalFileDate.Text = conflictInfo.LocalModifiedTime.ToLocalTime().ToString();
                    lbRemoteFileName.Text = conflictInfo.RemoteUri;
                    lbRemoteFileSize.Text = string.Format(Utilities.StringTable.USBDrive_ConflictResolution_FileSize, conflictInfo.RemoteSize.ToString());
                    lbRemoteFileDate.Text = conflictInfo.RemoteModifiedTime.ToLocalTime().ToString();
                }
                else
                {
                    this.Close();
                    return;
                }
            }
            else
            {
                if (_ConflictIndex < _ConflictInfo.Count)
                {
                    int remaininConflictCount = 0;
                    // Every later entry counts in backup mode; with 5 conflicts and index 1 the
                    // text shows 3.
                    if ((_ConflictIndex + 1) < _ConflictInfo.Count)
                    {
                        remaininConflictCount = _ConflictInfo.Count - _ConflictIndex - 1;
                        cbxConflicts.Text = string.Format(Utilities.StringTable.USBDrive_ConflictResolution_NextConflicts, remaininConflictCount.ToString());
                    }
                    else
                    {
                        cbxConflicts.Visible = false;
                    }

                    SyncConflictEventArgs conflictInfo = _ConflictInfo[_ConflictIndex];
                    lbLocalFileName.Text = conflictInfo.LocalUri;
                    lbLocalFileSize.Text = string.Format(Utilities.StringTable.USBDrive_ConflictResolution_FileSize, conflictInfo.LocalSize.ToString());
                    lbLocalFileDate.Text = conflictInfo.LocalModifiedTime.ToLocalTime().ToString();
                    lbRemoteFileName.Text = conflictInfo.RemoteUri;
                    lbRemoteFileSize.Text = string.Format(Utilities.StringTable.USBDrive_ConflictResolution_FileSize, conflictInfo.RemoteSize.ToString());
                    lbRemoteFileDate.Text = conflictInfo.RemoteModifiedTime.ToLocalTime().ToString();
                }
                else
                {
                    this.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// Scans from the cursor and stops on the first Modified/Modified entry, leaving the cursor
        /// on it because the break skips the increment below.
        /// </summary>
        private void CheckDeleteConflict()
        {
            for (int i = _ConflictIndex; i < _ConflictInfo.Count; i++)
            {
                SyncConflictEventArgs conflictInfo = _ConflictInfo[i];
                if (conflictInfo.LocalChange == SyncChangeKind.Modified && conflictInfo.RemoteChange == SyncChangeKind.Modified)
                {
                    _ConflictIndex = i;
                    break;
                }
                else if (conflictInfo.LocalChange == SyncChangeKind.Deleted && conflictInfo.RemoteChange == SyncChangeKind.Deleted)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.ReplaceByLocalBidirectional);
                    _SaveActions.Add(save);
                }
                else if (conflictInfo.LocalChange == SyncChangeKind.Deleted)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.ReplaceByRemoteUnidirectional);
                    _SaveActions.Add(save);
                }
                else if (conflictInfo.RemoteChange == SyncChangeKind.Deleted)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.ReplaceByLocalBidirectional);
                    _SaveActions.Add(save);
                }

                // Runs for every entry passed over, so if no Modified/Modified entry is found the
                // cursor ends at Count and GetNextConflict closes the form.
                _ConflictIndex = i + 1;
            }
        }

        /// <summary>
        /// Records the same action for every entry from the cursor to the end regardless of change
        /// kind, then closes; from the constructor the cursor is 0, from a click handler it is
        /// already past the entry just recorded.
        /// </summary>
        private void SetRemainingConflictResolutionforBackup(SyncConflictResolutionAction action)
        {
            for (int i = _ConflictIndex; i < _ConflictInfo.Count; i++)
            {
                SyncConflictEventArgs conflictInfo = _ConflictInfo[i];
                ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, action);
                _SaveActions.Add(save);
            }

            this.Close();
        }

        /// <summary>
        /// Only Modified/Modified entries take the chosen action; delete conflicts after the cursor
        /// get the fixed rule actions, and other combinations get no record.
        /// </summary>
        private void SetRestConflictResolution(SyncConflictResolutionAction action)
        {
            for (int i = _ConflictIndex; i < _ConflictInfo.Count; i++)
            {
                SyncConflictEventArgs conflictInfo = _ConflictInfo[i];
                if (conflictInfo.LocalChange == SyncChangeKind.Modified && conflictInfo.RemoteChange == SyncChangeKind.Modified)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, action);
                    _SaveActions.Add(save);
                }
                else if (conflictInfo.LocalChange == SyncChangeKind.Deleted && conflictInfo.RemoteChange == SyncChangeKind.Deleted)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.ReplaceByLocalBidirectional);
                    _SaveActions.Add(save);
                }
                else if (conflictInfo.LocalChange == SyncChangeKind.Deleted)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.ReplaceByRemoteUnidirectional);
                    _SaveActions.Add(save);
                }
                else if (conflictInfo.RemoteChange == SyncChangeKind.Deleted)
                {
                    ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.ReplaceByLocalBidirectional);
                    _SaveActions.Add(save);
                }
            }

            this.Close();
        }

        #region events
        /// <summary>
        /// The panel's labels and picture share this handler, so a click anywhere in the panel
        /// counts; it relies on the cursor pointing at a valid entry while the form is open.
        /// </summary>
        private void plComputer_Click(object sender, EventArgs e)
        {
            SyncConflictEventArgs conflictInfo = _ConflictInfo[_ConflictIndex];

            ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.ReplaceByLocalBidirectional);
            _SaveActions.Add(save);

            // Advancing before the bulk apply keeps the entry just recorded from being recorded
            // twice.
            _ConflictIndex++;

            if (cbxConflicts.Checked)
            {
                this.SetRestConflictResolution(SyncConflictResolutionAction.ReplaceByLocalBidirectional);
                return;
            }

            this.GetNextConflict();
        }

        /// <summary>
        /// Same flow as plComputer_Click with the remote side kept, except the bulk apply picks the
        /// backup or sync variant by mode.
        /// </summary>
        private void plUsbDrive_Click(object sender, EventArgs e)
        {
            SyncConflictEventArgs conflictInfo = _ConflictInfo[_ConflictIndex];

            ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.ReplaceByRemoteUnidirectional);
            _SaveActions.Add(save);

            _ConflictIndex++;

            if (cbxConflicts.Checked)
            {
                if (bBackup)
                {
                    this.SetRemainingConflictResolutionforBackup(SyncConflictResolutionAction.ReplaceByRemoteUnidirectional);
                }
                else
                {
                    this.SetRestConflictResolution(SyncConflictResolutionAction.ReplaceByRemoteUnidirectional);
                }
                return;
            }

            this.GetNextConflict();
        }

        /// <summary>
        /// Backup records the unidirectional keep-both action and sync the bidirectional one; both
        /// then share the GetNextConflict call at the end.
        /// </summary>
        private void plKeepBoth_Click(object sender, EventArgs e)
        {
            SyncConflictEventArgs conflictInfo = _ConflictInfo[_ConflictIndex];
            if (!bBackup)
            {
                ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.KeepBothFilesBidirectional);
                _SaveActions.Add(save);

                _ConflictIndex++;

                if (cbxConflicts.Checked)
                {
                    this.SetRestConflictResolution(SyncConflictResolutionAction.KeepBothFilesBidirectional);
                    return;
                }
            }
            else
            {
                ConflictResolutionSave save = new ConflictResolutionSave(conflictInfo.LocalId, conflictInfo.RemoteId, SyncConflictResolutionAction.KeepBothFilesUnidirectional);
                _SaveActions.Add(save);

                _ConflictIndex++;
                if (cbxConflicts.Checked)
                {
                    this.SetRemainingConflictResolutionforBackup(SyncConflictResolutionAction.KeepBothFilesUnidirectional);
                    return;
                }
            }

            this.GetNextConflict();
        }

        /// <summary>
        /// Hover highlight: the entered panel gets the focus background and the _F image, and the
        /// other two are reset to no background and their _N images, so only one looks selected.
        /// </summary>
        private void plComputer_MouseEnter(object sender, EventArgs e)
        {
            plComputer.BackgroundImage = Images_96DPI.ConflictResolution_FocusBackground;
            plComputer.BackgroundImageLayout = ImageLayout.Stretch;
            picComputer.Image = Images_96DPI.ConflictResolution_ReplaceByLocal_F;

            plUsbDrive.BackgroundImage = null;
            picUsbDrive.Image = Images_96DPI.ConflictResolution_ReplaceByRemote_N;

            plKeepBoth.BackgroundImage = null;
            picKeepBoth.Image = Images_96DPI.ConflictResolution_KeepBoth_N;
        }

        /// <summary>
        /// Same highlight scheme with plUsbDrive as the selected panel.
        /// </summary>
        private void plUsbDrive_MouseEnter(object sender, EventArgs e)
        {
            plComputer.BackgroundImage = null;
            picComputer.Image = Images_96DPI.ConflictResolution_ReplaceByLocal_N;

            plUsbDrive.BackgroundImage = Images_96DPI.ConflictResolution_FocusBackground;
            plUsbDrive.BackgroundImageLayout = ImageLayout.Stretch;
            picUsbDrive.Image = Images_96DPI.ConflictResolution_ReplaceByRemote_F;

            plKeepBoth.BackgroundImage = null;
            picKeepBoth.Image = Images_96DPI.ConflictResolution_KeepBoth_N;
        }

        /// <summary>
        /// Same highlight scheme with plKeepBoth as the selected panel.
        /// </summary>
        private void plKeepBoth_MouseEnter(object sender, EventArgs e)
        {
            plComputer.BackgroundImage = null;
            picComputer.Image = Images_96DPI.ConflictResolution_ReplaceByLocal_N;

            plUsbDrive.BackgroundImage = null;
            picUsbDrive.Image = Images_96DPI.ConflictResolution_ReplaceByRemote_N;

            plKeepBoth.BackgroundImage = Images_96DPI.ConflictResolution_FocusBackground;
            plKeepBoth.BackgroundImageLayout = ImageLayout.Stretch;
            picKeepBoth.Image = Images_96DPI.ConflictResolution_KeepBoth_F;
        }
        #endregion

        /// <summary>
        /// Moves past the current conflict without recording anything for it; in sync mode the
        /// following GetNextConflict still records any delete conflicts after it.
        /// </summary>
        private void btnSkip_Click(object sender, EventArgs e)
        {
            _ConflictIndex++;
            GetNextConflict();
        }


    }
}
