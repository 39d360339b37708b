/*
 * Owner-draws a list box of peers grouped under category header rows. Each entry is a
 * PeerListBoxItem holding either a category name or a Peer. OnMeasureItem gives headers and device
 * rows their heights. OnDrawItem paints either a shaded header or a device row with type and
 * interface images, name and pairing text. OnSelectedIndexChanged moves a selection off a header
 * onto the next row, and the fonts and brushes made in the constructor are reused on every draw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Utilities;
using Plugin;

namespace EvreLin
{
    public class PeerListBox : System.Windows.Forms.ListBox
    {
        /// <summary>
        /// The device name and pairing fonts are built from these sizes once, in the constructor,
        /// so changing a size afterwards does not change what is drawn.
        /// </summary>
        int _DeviceNameFontSize = 10;      Font _DeviceNameFont;              Color _DeviceNameColor = Color.FromArgb(0, 0, 0);
        int _DevicePairedFontSize = 10;    Font _DevicePairedFont;            Color _DevicePairedColor = Color.FromArgb(0, 0, 0);

        Font _CategoryFont;
        SolidBrush _CategoryBrush;
        SolidBrush _DeviceSelectedBrush;
        
        public PeerListBox()
        {
            // OnMeasureItem is only called per item in OwnerDrawVariable mode, which is what lets
            // headers and device rows have different heights.
            DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;

            _CategoryFont = new Font("Segoe UI", 10, FontStyle.Bold);
            Color CategoryColor = Color.FromArgb(0xE1, 0xEC, 0xF1);
            _CategoryBrush = new SolidBrush(CategoryColor);

            _DeviceNameFont = new Font("Segoe UI", _DeviceNameFontSize, FontStyle.Bold);
            _DevicePairedFont = new Font("Segoe UI", _DevicePairedFontSize);

            Color DeviceSelectedColor = Color.FromArgb(0xA4, 0xCE, 0xF2);
            _DeviceSelectedBrush = new SolidBrush(DeviceSelectedColor);
        }

        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
        {
            PeerListBoxItem peer;
            Rectangle r = e.Bounds;

            try
            {
                // An index of -1, as when the list is empty, or an item that is not a
                // PeerListBoxItem, throws here and is swallowed by the outer catch, so nothing is
                // painted for that call.
                peer = ((PeerListBoxItem)Items[e.Index]);

                if (peer.type == PeerListBoxItemType.CATEGORY)
                {
                    e.Graphics.FillRectangle(_CategoryBrush, r);

                    // Text direction is taken from the culture of the current input language, not
                    // from the control's RightToLeft property.
                    if (InputLanguage.CurrentInputLanguage.Culture.TextInfo.IsRightToLeft)
                    {
                        TextRenderer.DrawText(e.Graphics, peer.GetName(), _CategoryFont, new Point(r.Left + 6, r.Top + 2), this.ForeColor, TextFormatFlags.EndEllipsis | TextFormatFlags.RightToLeft);
                    }
                    else
                    {
                        TextRenderer.DrawText(e.Graphics, peer.GetName(), _CategoryFont, new Point(r.Left + 6, r.Top + 2), this.ForeColor, TextFormatFlags.EndEllipsis);
                    }
                }
                else
                {
                    Plugin.Peer p = peer.GetPeer();
                    
                    // Draw item background.

                    e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(0xFF, 0xFF, 0xFF)), r);
                    
                    // A one-pixel grey separator runs along the bottom edge of every device row
                    // except the last item in the list.
                    if (e.Index != (Items.Count - 1))
                    {
                        e.Graphics.DrawLine(new Pen(new SolidBrush(Color.FromArgb(0xB1, 0xB1, 0xB1)), 1), r.Left, r.Top + r.Height - 1, r.Right, r.Top + r.Height - 1);
                    }
                    
                    // Draw frame on selected item.

                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        // The selection frame is a 5-pixel pen inset from the row bounds by scaled
                        // offsets, so it sits inside the separator line.
                        e.Graphics.DrawRectangle(new Pen(Color.FromArgb(0x6A, 0xA4, 0xCC), 5), r.Left + DPIUtilities.ScaleX(2), r.Top + DPIUtilities.ScaleY(3), r.Width - DPIUtilities.ScaleX(6), r.Height - DPIUtilities.ScaleY(8));
                    }

                    // Get peer type large image & connection interface small image resources.

                    string strImageL;
                    string strImageS;
                    
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        // Selected rows use the _F_ resource names and other rows use _N_, with
                        // the enum value padded to three digits; for example, peer type 7 gives
                        // PeerType_Image_L_F_007 before DPIUtilities.SwitchDPI is applied.
                        strImageL = DPIUtilities.SwitchDPI(String.Format(@"PeerType_Image_L_F_{0:000}", (int)p.GetPeerType()));
                        strImageS = DPIUtilities.SwitchDPI(String.Format(@"ConnectionInterface_Image_S_F_{0:000}", (int)p.GetConnectionInterface()));
                    }
                    else
                    {
                        strImageL = DPIUtilities.SwitchDPI(String.Format(@"PeerType_Image_L_N_{0:000}", (int)p.GetPeerType()));
                        strImageS = DPIUtilities.SwitchDPI(String.Format(@"ConnectionInterface_Image_S_N_{0:000}", (int)p.GetConnectionInterface()));
                    }

                    // Draw peer type large image on item.

                    try
                    {
                        // A missing resource returns null and is skipped, and any exception from
                        // the lookup or the draw is swallowed, so the rest of the row still
                        // paints.
                        Image imageL = (System.Drawing.Image)Images.ResourceManager.GetObject(strImageL);

                        if (imageL != null)
                        {
                            e.Graphics.DrawImage(imageL, r.Left + DPIUtilities.ScaleX(7), r.Top + DPIUtilities.ScaleY(1), DPIUtilities.ScaleX(64), DPIUtilities.ScaleX(64));
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    
                    // Draw connection interface small image on item.

                    try
                    {
                        Image imageS = (System.Drawing.Image)Images.ResourceManager.GetObject(strImageS);

                        if (imageS != null)
                        {
                            // The small image is right-aligned using its own pixel width, but it
                            // is drawn at a scaled 28 by 28 size.
                            e.Graphics.DrawImage(imageS, r.Left + r.Width - imageS.Width - DPIUtilities.ScaleX(8), r.Top + DPIUtilities.ScaleY(21), DPIUtilities.ScaleX(28), DPIUtilities.ScaleY(28));
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    // Draw peer name on item.

                    if (InputLanguage.CurrentInputLanguage.Culture.TextInfo.IsRightToLeft)
                    {
                        // The name and the pairing text share one column that starts at a scaled
                        // 87 from the left and is narrowed by a scaled 120, leaving room for both
                        // images. EndEllipsis cuts long names.
                        TextRenderer.DrawText(e.Graphics, p.GetName(), _DeviceNameFont, new Rectangle(r.Left + DPIUtilities.ScaleX(87), r.Top + DPIUtilities.ScaleY(16), r.Width - DPIUtilities.ScaleX(120), r.Height), _DeviceNameColor, TextFormatFlags.EndEllipsis | TextFormatFlags.RightToLeft);
                    }
                    else
                    {
                        TextRenderer.DrawText(e.Graphics, p.GetName(), _DeviceNameFont, new Rectangle(r.Left + DPIUtilities.ScaleX(87), r.Top + DPIUtilities.ScaleY(16), r.Width - DPIUtilities.ScaleX(120), r.Height), _DeviceNameColor, TextFormatFlags.EndEllipsis);
                    }
                    
                    // Draw pair information on item.

                    switch (p.GetPaired())
                    {
                        // LINKED shows the PairedYes text and CONNECTED shows the PairedNo text;
                        // any other Paired value leaves the second line blank.
                        case Paired.LINKED:
                            {
                                if (InputLanguage.CurrentInputLanguage.Culture.TextInfo.IsRightToLeft)
                                {
                                    TextRenderer.DrawText(e.Graphics, StringTable.EvreLin_AddDialog_PairedYes, _DevicePairedFont, new Rectangle(r.Left + DPIUtilities.ScaleX(87), r.Top + DPIUtilities.ScaleY(34), r.Width - DPIUtilities.ScaleX(120), r.Height), _DevicePairedColor, TextFormatFlags.EndEllipsis | TextFormatFlags.RightToLeft);
                                }
                                else
                                {
                                    TextRenderer.DrawText(e.Graphics, StringTable.EvreLin_AddDialog_PairedYes, _DevicePairedFont, new Rectangle(r.Left + DPIUtilities.ScaleX(87), r.Top + DPIUtilities.ScaleY(34), r.Width - DPIUtilities.ScaleX(120), r.Height), _DevicePairedColor, TextFormatFlags.EndEllipsis);
                                }
                            }
                            break;

                        case Paired.CONNECTED:
                            {
                                if (InputLanguage.CurrentInputLanguage.Culture.TextInfo.IsRightToLeft)
                                {
                                    TextRenderer.DrawText(e.Graphics, StringTable.EvreLin_AddDialog_PairedNo, _DevicePairedFont, new Rectangle(r.Left + DPIUtilities.ScaleX(87), r.Top + DPIUtilities.ScaleY(34), r.Width - DPIUtilities.ScaleX(120), r.Height), _DevicePairedColor, TextFormatFlags.EndEllipsis | TextFormatFlags.RightToLeft);
                                }
                                else
                                {
                                    TextRenderer.DrawText(e.Graphics, StringTable.EvreLin_AddDialog_PairedNo, _DevicePairedFont, new Rectangle(r.Left + DPIUtilities.ScaleX(87), r.Top + DPIUtilities.ScaleY(34), r.Width - DPIUtilities.ScaleX(120), r.Height), _DevicePairedColor, TextFormatFlags.EndEllipsis);
                                }
                            }
                            break;
                    }
                }
            }
            catch
            {
            }
            
            // The base handler is called even when drawing failed part way, so the DrawItem event
            // still fires.
            base.OnDrawItem(e);
        }

        /// <summary>
        /// Only defers to the ListBox sort, which orders items by their ToString text.
        /// </summary>
        protected override void Sort() 
        {
            base.Sort();
        }
        
        protected override void OnMeasureItem(System.Windows.Forms.MeasureItemEventArgs e)
        {
            try
            {
                PeerListBoxItem peer = ((PeerListBoxItem)Items[e.Index]);

                if (peer.type == PeerListBoxItemType.CATEGORY)
                {
                    // The header height is a fixed 27 and is not passed through DPI scaling,
                    // unlike device rows; if the cast fails, the item keeps the default height.
                    e.ItemHeight = 27;
                }

                if (peer.type == PeerListBoxItemType.DEVICE)
                {
                    e.ItemHeight = DPIUtilities.ScaleY(70);
                }
            }
            catch
            {
            }

            base.OnMeasureItem(e);
        }

        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            // -1 means nothing is selected, and the item lookup would fail with it.
            if (this.SelectedIndex != -1)
            {
                PeerListBoxItem peer = ((PeerListBoxItem)Items[this.SelectedIndex]);

                if (peer.type == PeerListBoxItemType.CATEGORY)
                {
                    // Selecting a header moves the selection to the next item, or clears it when
                    // the header is last. Setting SelectedIndex re-enters this method, so a run of
                    // consecutive headers is skipped one at a time until a device row or the end
                    // of the list is reached.
                    this.SelectedIndex = (this.SelectedIndex + 1 < Items.Count) ? this.SelectedIndex + 1 : -1;
                }
            }

            base.OnSelectedIndexChanged(e);
        }
    }

    public enum PeerListBoxItemType
    {
        CATEGORY = 1,
        DEVICE = 2
    }

    /// <summary>
    /// Wraps either a category name or a Peer; type records which constructor built it, and only
    /// the matching field is set.
    /// </summary>
    public class PeerListBoxItem
    {
        public PeerListBoxItemType type;

        Peer _Peer;
        string _CategoryName;

        public PeerListBoxItem(string category)
        {
            type = PeerListBoxItemType.CATEGORY;

            _CategoryName = category;
        }

        public PeerListBoxItem(Peer peer)
        {
            type = PeerListBoxItemType.DEVICE;

            _Peer = peer;
        }

        public override string ToString()
        {
            if (type == PeerListBoxItemType.CATEGORY)
            {
                return _CategoryName;
            }
            else
            {
                // For device items, the displayed and sorted text is the peer's own name.
                return _Peer.GetName();
            }
        }

        public Peer GetPeer()
        {
            return _Peer;
        }

        /// <summary>
        /// Returns only the category name, which is null for device items; device names come from
        /// GetPeer().GetName().
        /// </summary>
        public string GetName()
        {
            return _CategoryName;
        }
    }
}
