/*
 * Provides an owner-drawn list box that paints each profile entry as a card with a profile-type
 * icon, the profile name and a synchronization status line with the last sync time. Items are
 * ProfileListBoxItem wrappers, and on every repaint OnDrawItem asks the wrapped ProfileUI for its
 * connection state, type, name and last sync time. Fonts and colours come from two flags:
 * selection picks bold, and the connection state picks the colour family. The control also raises
 * Scroll from the vertical scroll message and exposes the width available for names in
 * MaxProfileNameWidth.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Plugin;
using Utilities;

namespace EvreLin
{
    public class ProfileListBox : ListBox
    {
        /// <summary>
        /// These are the Win32 vertical scroll message and the two scroll-bar codes, thumb drag and
        /// end of scrolling, that trigger Scroll.
        /// </summary>
        const int WM_VSCROLL = 0x115;
        const int SB_THUMBTRACK = 5;
        const int SB_ENDSCROLL = 8;

        Font _ProfileNameNormalFont;
        Font _ProfileNameFocusFont;
        Color _ProfileNameNormalColor;
        Color _ProfileNameFocusColor;
        Color _ProfileNameDisableColor;
        Color _ProfileNameDisableFocusColor;
        Font _ProfileSyncTimeNormalFont;
        Font _ProfileSyncTimeFocusFont;
        Color _ProfileSyncTimeNormalColor;
        Color _ProfileSyncTimeFocusColor;
        Color _ProfileSyncTimeDisableColor;
        Color _ProfileSyncTimeDisableFocusColor;

        /// <summary>
        /// It is recomputed during each item draw as the item width minus a scaled 50-pixel margin,
        /// and stays 0 until the first item is painted.
        /// </summary>
        public int MaxProfileNameWidth;
        /// <summary>
        /// Scroll is raised with null EventArgs, so handlers must not dereference the second
        /// argument.
        /// </summary>
        [Category("Action")]
        public event EventHandler Scroll;

        public ProfileListBox()
            : base()
        {
            // With fixed owner drawing every row shares ItemHeight, which must be tall enough for
            // the text rows placed at scaled offsets 17, 47 and 67.
            DrawMode = DrawMode.OwnerDrawFixed;
            // The fonts are created once here and reused by every draw call.
            _ProfileNameNormalFont = new Font("Segoe UI", 12);
            _ProfileNameFocusFont = new Font("Segoe UI", 12, FontStyle.Bold);
            _ProfileNameNormalColor = Color.FromArgb(0x50, 0x50, 0x50);
            _ProfileNameFocusColor = Color.FromArgb(0x00, 0x68, 0xaa);
            _ProfileNameDisableColor = Color.FromArgb(0x73, 0x73, 0x73);
            _ProfileNameDisableFocusColor = Color.FromArgb(0x28, 0x28, 0x28);
            _ProfileSyncTimeNormalFont = new Font("Segoe UI", 9);
            _ProfileSyncTimeFocusFont = new Font("Segoe UI", 9, FontStyle.Bold);
            _ProfileSyncTimeNormalColor = Color.FromArgb(0x00, 0x00, 0x00);
            _ProfileSyncTimeFocusColor = Color.FromArgb(0x00, 0x68, 0xaa);
            _ProfileSyncTimeDisableColor = Color.FromArgb(0x73, 0x73, 0x73);
            _ProfileSyncTimeDisableFocusColor = Color.FromArgb(0x00, 0x00, 0x00);
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so the list has already moved by the time Scroll fires.
            base.WndProc(ref m);
            if (m.Msg == WM_VSCROLL)
            {
                int scrollEvent;
                // The scroll code sits in the low word of WParam, and the high word carries the
                // thumb position. A drag with the thumb at position 3 sends 0x00030005, which
                // masks to 5.
                scrollEvent = (int)m.WParam & 0xffff;
                if (Scroll != null)
                {
                    if (scrollEvent == SB_THUMBTRACK || scrollEvent == SB_ENDSCROLL)
                    {
                        Scroll(this, null);
                    }
                }
            }
        }

        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
        {
            ProfileListBoxItem item;
            string text;
            Size size;
            Rectangle boxRectangle = e.Bounds;

            // The grey background is painted for every index, even when the drawing below fails.
            e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(0xc9, 0xc9, 0xc9)), boxRectangle);
            try
            {
                // When the list is empty, e.Index is -1 and this indexer throws, so the outer
                // catch leaves only the background.
                item = (ProfileListBoxItem)Items[e.Index];
                ProfileUI ui = item.GetProfileUI();
                string imageString;
                if (!ui.IsConnected())
                {
                    // Resource names embed a state letter and the profile type padded to three
                    // digits. The letter is D when disconnected, which overrides selection, F when
                    // selected and N otherwise. A selected, connected profile of type 7 becomes
                    // ProfileType_Image_L_F_007 before the DPI switch.
                    imageString = DPIUtilities.SwitchDPI(String.Format("ProfileType_Image_L_D_{0:000}", (int)ui.GetProfileType()));
                }
                else if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    imageString = DPIUtilities.SwitchDPI(String.Format("ProfileType_Image_L_F_{0:000}", (int)ui.GetProfileType()));
                }
                else
                {
                    imageString = DPIUtilities.SwitchDPI(String.Format("ProfileType_Image_L_N_{0:000}", (int)ui.GetProfileType()));
                }
                Image img = null;
                try
                {
                    // A missing image resource yields null and nothing is drawn; lookup exceptions
                    // are swallowed so the text still renders.
                    img = (Image)Images.ResourceManager.GetObject(imageString);
                    if (img != null)
                    {
                        e.Graphics.DrawImage(img, boxRectangle.Left + DPIUtilities.ScaleX(11), boxRectangle.Top + DPIUtilities.ScaleY(17), DPIUtilities.ScaleX(41), DPIUtilities.ScaleY(54));
                    }
                }
                catch (Exception)
                {
                }

                // Selection only switches to the bold font. Colour depends on connection:
                // disconnected rows use grey, or a darker grey when selected, and connected
                // selected rows use blue.
                Font font = _ProfileNameNormalFont;
                Color color = _ProfileNameNormalColor;
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    font = _ProfileNameFocusFont;
                }
                if (!ui.IsConnected())
                {
                    color = _ProfileNameDisableColor;
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        color = _ProfileNameDisableFocusColor;
                    }
                }
                else if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    color = _ProfileNameFocusColor;
                }

                //====== calculate width of string ======
                if (MaxProfileNameWidth != (boxRectangle.Width - DPIUtilities.ScaleX(50)))
                {
                    // This is the same margin arithmetic as the text clamp below, but with 50
                    // scaled pixels instead of 53.
                    MaxProfileNameWidth = (boxRectangle.Width - DPIUtilities.ScaleX(50));
                }
                Size strSize = TextRenderer.MeasureText(ui.GetName(), font);
                // The drawn width is clamped to the space right of the text column, so EndEllipsis
                // truncates long names. A name measuring 400 pixels in a 300-pixel row gets 300
                // minus ScaleX(53).
                int strWidth = strSize.Width > (boxRectangle.Width - DPIUtilities.ScaleX(53)) ? (boxRectangle.Width - DPIUtilities.ScaleX(53)) : strSize.Width;
                //======================================
                text = ui.GetName();
                // Text direction follows the current input language, not the UI culture or the
                // control's RightToLeft property.
                if (InputLanguage.CurrentInputLanguage.Culture.TextInfo.IsRightToLeft)
                {
                    TextRenderer.DrawText(e.Graphics, text, font, new Rectangle(boxRectangle.Left + DPIUtilities.ScaleX(53), boxRectangle.Top + DPIUtilities.ScaleY(17), strWidth, DPIUtilities.ScaleY(27)), color, TextFormatFlags.EndEllipsis | TextFormatFlags.RightToLeft);
                }
                else
                {
                    TextRenderer.DrawText(e.Graphics, text, font, new Rectangle(boxRectangle.Left + DPIUtilities.ScaleX(53), boxRectangle.Top + DPIUtilities.ScaleY(17), strWidth, DPIUtilities.ScaleY(27)), color, TextFormatFlags.EndEllipsis);
                }

                // This "not synchronized" text is the default. It survives only when the sync time
                // is neither MaxValue nor on or after the 1753 cutoff in UTC.
                text = StringTable.EvreLin_MainWindow_NotSynchronized;
                if (DateTime.MaxValue == ui.GetLastSyncTime())
                {
                    text = "";
                }
                else if (new DateTime(1753, 1, 1) <= ui.GetLastSyncTime().ToUniversalTime())
                {
                    // The label gets an empty time argument, because the actual time is drawn
                    // separately on the third line.
                    text = String.Format(StringTable.EvreLin_MainWindow_LastSynchronized, "");
                }
                // The status line follows the same selection and connection rules as the name,
                // using the smaller fonts and colours.
                font = _ProfileSyncTimeNormalFont;
                color = _ProfileSyncTimeNormalColor;
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    font = _ProfileSyncTimeFocusFont;
                }
                if (!ui.IsConnected())
                {
                    color = _ProfileSyncTimeDisableColor;
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        color = _ProfileSyncTimeDisableFocusColor;
                    }
                }
                else if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    color = _ProfileSyncTimeFocusColor;
                }

                //====== calculate width of string ======
                size = TextRenderer.MeasureText(text, font);
                // The status text gets the same clamp to the text column width as the name.
                strWidth = size.Width > (boxRectangle.Width - DPIUtilities.ScaleX(53)) ? (boxRectangle.Width - DPIUtilities.ScaleX(53)) : size.Width;
                //======================================

                if (InputLanguage.CurrentInputLanguage.Culture.TextInfo.IsRightToLeft)
                {
                    TextRenderer.DrawText(e.Graphics, text, font, new Rectangle(boxRectangle.Left + DPIUtilities.ScaleX(53), boxRectangle.Top + DPIUtilities.ScaleY(47), strWidth, DPIUtilities.ScaleY(47)), color, TextFormatFlags.EndEllipsis | TextFormatFlags.RightToLeft);
                }
                else
                {
                    TextRenderer.DrawText(e.Graphics, text, font, new Rectangle(boxRectangle.Left + DPIUtilities.ScaleX(53), boxRectangle.Top + DPIUtilities.ScaleY(47), strWidth, DPIUtilities.ScaleY(47)), color, TextFormatFlags.EndEllipsis);
                }
                // This repeats the condition that chose the "last synchronized" label, so the time
                // line appears exactly when that label is shown.
                if (DateTime.MaxValue != ui.GetLastSyncTime() && new DateTime(1753, 1, 1) <= ui.GetLastSyncTime().ToUniversalTime())
                {
                    // The time is converted to local time and formatted with the current culture's
                    // default date and time pattern.
                    text = ui.GetLastSyncTime().ToLocalTime().ToString();
                    font = _ProfileSyncTimeNormalFont;
                    color = _ProfileSyncTimeNormalColor;
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        font = _ProfileSyncTimeFocusFont;
                    }
                    if (!ui.IsConnected())
                    {
                        color = _ProfileSyncTimeDisableColor;
                        if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                        {
                            color = _ProfileSyncTimeDisableFocusColor;
                        }
                    }
                    else if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        color = _ProfileSyncTimeFocusColor;
                    }

                    //====== calculate width of string ======
                    size = TextRenderer.MeasureText(text, font);
                    strWidth = size.Width > (boxRectangle.Width - DPIUtilities.ScaleX(53)) ? (boxRectangle.Width - DPIUtilities.ScaleX(53)) : size.Width;
                    //======================================
                    
                    if (InputLanguage.CurrentInputLanguage.Culture.TextInfo.IsRightToLeft)
                    {
                        TextRenderer.DrawText(e.Graphics, text, font, new Rectangle(boxRectangle.Left + DPIUtilities.ScaleX(53), boxRectangle.Top + DPIUtilities.ScaleY(67), strWidth, DPIUtilities.ScaleY(67)), color, TextFormatFlags.EndEllipsis | TextFormatFlags.RightToLeft);
                    }
                    else
                    {
                        TextRenderer.DrawText(e.Graphics, text, font, new Rectangle(boxRectangle.Left + DPIUtilities.ScaleX(53), boxRectangle.Top + DPIUtilities.ScaleY(67), strWidth, DPIUtilities.ScaleY(67)), color, TextFormatFlags.EndEllipsis);
                    }
                }
            }
            catch
            {
            }
            // Calling the base last raises DrawItem after the custom painting, so external
            // handlers draw on top of it.
            base.OnDrawItem(e);
        }
    }

    /// <summary>
    /// Wraps one ProfileUI as a list entry. ToString returns the profile name, which ListBox uses
    /// for text lookups even though the painting is custom.
    /// </summary>
    public class ProfileListBoxItem
    {
        private ProfileUI _ProfileUI;

        public ProfileListBoxItem(ProfileUI profileUI)
        {
            _ProfileUI = profileUI;
        }

        public override string ToString()
        {
            return _ProfileUI.GetName();
        }

        public Profile GetProfile()
        {
            return _ProfileUI.GetProfile();
        }

        public ProfileUI GetProfileUI()
        {
            return _ProfileUI;
        }
    }
}
