/*
 * Makes a PictureBox act as a button by swapping its Image and BackgroundImage between resting,
 * hover, press and disabled pictures as mouse, focus and enabled state change. The resting
 * foreground is captured on each mouse enter and when disabling. The resting background is
 * captured by the overridden BackgroundImage property. Hover, press and disabled backgrounds are
 * written through base.BackgroundImage, which skips that capture, while restores go through the
 * override. OnEnabledChanged sets _IsDisable, which the mouse handlers check, and _IsClick pairs a
 * left press with its release.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace EvreLin
{
public class ImageButton : PictureBox
{

  #region Initialize.

  /// <summary>
  /// Created by InitializeComponent and disposed only when Dispose runs with disposing true.
  /// </summary>
  System.ComponentModel.IContainer components = null;

  /// <summary> 
  /// Used for dispose component.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
    {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  /// <summary> 
  /// Used for initialize component.
  /// </summary>
  private void InitializeComponent()
  {
    this.components = new System.ComponentModel.Container();
  }

  #endregion

  #region Customized propertys.

  /// <summary>
  /// Resting foreground restored on mouse leave, left release, focus loss and enable; it is
  /// refreshed on every mouse enter while enabled.
  /// </summary>
  Image _OriginalImage;
  public Image HoverImage { get { return _HoverImage; } set { _HoverImage = value; } }
  Image _HoverImage;
  public Image PressImage { get { return _PressImage; } set { _PressImage = value; } }
  Image _PressImage;
  /// <summary>
  /// Set by a left press and cleared by a left release, so a release restores images only after a
  /// press this control saw.
  /// </summary>
  bool _IsClick;

  public Image DisableImage { get { return _DisableImage; } set { _DisableImage = value; } }

  Image _DisableImage = null;

  Image _OriginalBackgroundImage;
  public Image HoverBackgroundImage { get { return _HoverBackgroundImage; } set { _HoverBackgroundImage = value; } }
  Image _HoverBackgroundImage;
  public Image PressBackgroundImage { get { return _PressBackgroundImage; } set { _PressBackgroundImage = value; } }
  Image _PressBackgroundImage;
  /// <summary>
  /// Tracks Enabled as last seen by OnEnabledChanged; the mouse handlers read this instead of
  /// Enabled.
  /// </summary>
  bool _IsDisable;

  public Image DisableBackgroundImage { get { return _DisableBackgroundImage; } set { _DisableBackgroundImage = value; } }

  Image _DisableBackgroundImage = null;


  /// <summary>
  /// Overrided Property (Don't change here).
  /// </summary>
  public override System.Drawing.Image BackgroundImage
  {
    get
    {
      return base.BackgroundImage;
    }
    set
    {
      base.BackgroundImage = value;
      
      // Only the first non-null assignment is kept as the resting background. Mouse hover and
      // press assignments set the base property directly and never replace it.
      if (_OriginalBackgroundImage == null)
        _OriginalBackgroundImage = value;
    }
   
  }

  #endregion

  #region Constructor.

  public ImageButton()
  {
    InitializeComponent();
    _IsClick = false;
    // Captured before any caller assigns Image; the first mouse enter or disable captures it
    // again.
    _OriginalImage = Image;

    this.BackColor = Color.Transparent;

    _OriginalBackgroundImage = BackgroundImage;
    this.BackgroundImageLayout = ImageLayout.Stretch;

    _IsDisable = false;
  }

  #endregion

  #region Mouse event.

  protected override void OnMouseEnter(EventArgs e)
  {
    base.OnMouseEnter(e);
    if (_IsDisable) return;

    // Recaptured on every enter, so an Image set while the pointer was outside becomes the one
    // restored on leave.
    _OriginalImage = Image;
    Image = HoverImage;

    // Written through base so the hover background can never become the resting background, even
    // while none has been captured yet.
    base.BackgroundImage = HoverBackgroundImage;
  }

  protected override void OnMouseLeave(EventArgs e)
  {
    base.OnMouseLeave(e);
    if (_IsDisable) return;
    Image = _OriginalImage;
    BackgroundImage = _OriginalBackgroundImage;
  }

  protected override void OnMouseDown(MouseEventArgs e)
  {
    if (_IsDisable)
    {
      base.OnMouseDown(e);
      return;
    }

    // Only the left button shows the press images; other buttons go straight to the base handler.
    if (e.Button == MouseButtons.Left)
    {
      _IsClick = true;
      Image = PressImage;
      base.BackgroundImage = PressBackgroundImage;
    }

    base.OnMouseDown(e);
  }

  protected override void OnMouseUp(MouseEventArgs e)
  {
    if (_IsDisable)
    {
      base.OnMouseUp(e);
      return;
    }

    if (e.Button == MouseButtons.Left && _IsClick)
    {
      _IsClick = false;
      Image           = _OriginalImage;
      BackgroundImage = _OriginalBackgroundImage;
    }

    base.OnMouseUp(e);
  }

  #endregion

  #region Focus.

  /// <summary>
  /// This handler does not check _IsDisable, so focus shows the hover images in either state.
  /// </summary>
  protected override void OnGotFocus(EventArgs e)
  {
    Image           = HoverImage;
    base.BackgroundImage = HoverBackgroundImage;

    base.OnGotFocus(e);
  }

  protected override void OnLostFocus(EventArgs e)
  {
    Image           = _OriginalImage;
    BackgroundImage = _OriginalBackgroundImage;

    base.OnLostFocus(e);
  }

  #endregion

  #region Disabled.

  protected override void OnEnabledChanged(EventArgs e)
  {
    if (this.Enabled)
    {
      Image = _OriginalImage;
      _IsDisable = false;
    }
    else
    {
      // Store the current image first so enabling can restore it, unless a hover or press image is shown.
      if (Image != HoverImage && Image != PressImage)
        _OriginalImage = Image;
      Image = DisableImage;

      _IsDisable = true;
    }

    // A disabled control with no disabled background falls back to the resting one. The disabled
    // background goes through base so it is not kept as resting.
    if (((this.Enabled) || (_DisableBackgroundImage == null)))
      BackgroundImage = _OriginalBackgroundImage;
    else
      base.BackgroundImage = _DisableBackgroundImage;
    
    // The base event is raised after the images are set, so EnabledChanged handlers see the new
    // pictures.
    base.OnEnabledChanged(e);
  }

  #endregion
}
}
