/*
 * Shows a line of text taken from MediaPortal GUI properties or from literal skin text, drawn once
 * into a cached bitmap and scrolled sideways when it is wider than the control. The constructor
 * loads defaults from GlobalSettings.xml, and LoadSettings then applies a per-control skin
 * section. GetString picks the text source for the active window and UpdateLabel resolves it into
 * Label. Assigning Label rebuilds the bitmap, and StartTimer then starts or stops a thread-pool
 * timer whose ticks move textX on the UI thread. OnPaint draws the bitmap either aligned, when the
 * text fits, or at that offset.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Threading;

using MediaPortal.GUI.Library;
using MediaPortal.Configuration;
using MediaPortal.Player;

using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2.Controls
{
  public class MPD2_Label : System.Windows.Forms.Control
  {
    /// <summary>
    /// Set only by InitializeComponent; Dispose releases it when present.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Drives scrolling with a period of scrollSpeed ms; null whenever the text fits, scrolling is
    /// off, the parent is hidden or the control is disposed.
    /// </summary>
    private System.Threading.Timer m_Timer = null;

    /// <summary>
    /// Rendered text, textWidth by Height pixels; null when there is no text or rendering failed,
    /// and OnPaint then draws nothing.
    /// </summary>
    private Bitmap textBitmap = null;
    /// <summary>
    /// textX is the paint offset of the bitmap, 0 or negative while scrolling; scrollDelay counts
    /// the ticks left before scrolling starts. The 120 is replaced by LoadDefault in the
    /// constructor.
    /// </summary>
    private int textX = 0, textWidth = 0, scrollDelay = 120;

    /// <summary>
    /// Backing field of Label; trimmed and never null.
    /// </summary>
    private string label = "";
    /// <summary>
    /// Single source used when IsAddLabel is false: a property name if it starts with '#',
    /// otherwise literal text.
    /// </summary>
    private string prop = "";
    /// <summary>
    /// Parts of a '+'-joined source, each either a '#' property name or literal text; slots that
    /// are not in use hold "".
    /// </summary>
    private string propAdd1 = "", propAdd2 = "", propAdd3 = "", propAdd4 = "", propAdd5 = "", propAdd6 = "", propAdd7 = "", propAdd8 = "", propAdd9 = "", propAdd10 = "";
    /// <summary>
    /// Chooses between the propAdd parts and prop; set by GetString.
    /// </summary>
    private bool IsAddLabel = false;

    /// <summary>
    /// Number of ticks that scrollDelay is reset to before each scroll pass.
    /// </summary>
    private int Delay = 0;
    /// <summary>
    /// Skin file name relative to MPD2Utils.PathSkin, stored by LoadSettings so that GetString can
    /// read it again.
    /// </summary>
    private string SkinFile = "";

    /// <summary>
    /// Comes from the global LabelScrolling setting; the per-control Scroll key can then only turn
    /// it off.
    /// </summary>
    public bool TextScroll = true;
    /// <summary>
    /// scrollSpeed is the timer period in ms (configured value × 10); gradientAngle is the gradient
    /// brush angle in degrees.
    /// </summary>
    private int
      scrollSpeed = 10,
      gradientAngle = 45;
    /// <summary>
    /// Replaced only by a configured name that exactly matches an installed font family.
    /// </summary>
    private string
      fontName = "Microsoft Sans Serif";
    /// <summary>
    /// Alpha applied to all six colours; capped at 255 but not checked at the low end.
    /// </summary>
    private int textAlpha = 255;

    /// <summary>
    /// Start and end colours of the gradients for the front, middle and back text layers;
    /// gfxQuality decides which layers are drawn.
    /// </summary>
    private Color
      f_Color1, f_Color2,
      m_Color1, m_Color2,
      b_Color1, b_Color2;

    /// <summary>
    /// "High" draws three layers, "Medium" two and any other value only the front; LoadDefault
    /// replaces this initial value.
    /// </summary>
    private string gfxQuality = "Low";
    /// <summary>
    /// "Right" or "Center" align text that fits; any other value left-aligns it.
    /// </summary>
    private string textAlign = "Left";

    //--------------------------------------------------------------------------------------------------------
    #region Ctor's
    //--------------------------------------------------------------------------------------------------------
    public MPD2_Label()
    {
      // This call is required to prevent flickering
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      // WinForms accepts a transparent BackColor only after SupportsTransparentBackColor is set,
      // so this style must come before the next line.
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      BackColor = Color.Transparent;

      // Settings are loaded before the subscriptions below, so the first event already sees the
      // configured colours and timings.
      LoadDefault();

      // These are static events, so they keep the control reachable until Dispose removes the
      // handlers.
      GUIPropertyManager.OnPropertyChanged += new GUIPropertyManager.OnPropertyChangedHandler(GUIPropertyManager_OnPropertyChanged);
      GUIWindowManager.OnActivateWindow += new GUIWindowManager.WindowActivationHandler(GUIWindowManager_OnActivateWindow);
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------

    //--------------------------------------------------------------------------------------------------------
    #region LoadDefaults
    //--------------------------------------------------------------------------------------------------------
    private void LoadDefault()
    {
      // Global defaults; LoadSettings later overrides them per control.
      using (MPD2XmlReadWrite xWW = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml"))
      {
        int delay;
        delay = xWW.GetValueAsInt("General", "LabelScrollDelay(seconds)", 3) * 1000;
        scrollSpeed = xWW.GetValueAsInt("General", "LabelScrollSpeed(1-100)", 4) * 10;
        // Pause expressed in timer ticks; with the defaults, 3000 ms / 40 ms = 75 ticks.
        scrollDelay = delay / scrollSpeed;
        // Kept apart from scrollDelay because scrollDelay counts down and is reset from this
        // value.
        Delay = delay / scrollSpeed;
        gradientAngle = xWW.GetValueAsInt("Labels", "GradientAngle(0-360)", 45);
        // A configured name with no exact match among installed families leaves fontName
        // unchanged.
        foreach (System.Drawing.FontFamily xFontFamily in FontFamily.Families)
        {
          if (xFontFamily.Name == xWW.GetValueAsString("Labels", "Font", "Microsoft Sans Serif"))
            fontName = xFontFamily.Name;
        }
        textAlpha = xWW.GetValueAsInt("Labels", "Alpha(0-255)", 255);
        if (textAlpha > 255) textAlpha = 255;
        // FromArgb(alpha, colour) keeps the named colour's RGB and replaces its alpha with
        // textAlpha.
        f_Color1 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString("Labels", "ColorFrontStart", "Silver")));
        f_Color2 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString("Labels", "ColorFrontEnd", "Black")));
        m_Color1 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString("Labels", "ColorMiddleStart", "Black")));
        m_Color2 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString("Labels", "ColorMiddleEnd", "Blue")));
        b_Color1 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString("Labels", "ColorBackStart", "Blue")));
        b_Color2 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString("Labels", "ColorBackEnd", "Blue")));
        // Falls back to "Medium" here, unlike the field's initial "Low".
        gfxQuality = xWW.GetValueAsString("General", "GFX-Quality(High,Medium,Low)", "Medium");
        TextScroll = xWW.GetValueAsBool("General", "LabelScrolling", true);
        Invalidate();
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region Load Settings
    //--------------------------------------------------------------------------------------------------------
    public void LoadSettings(string skinXml, string ctrlName)
    {
      // Each value in the ctrlName section falls back to what LoadDefault loaded, so keys that are
      // omitted keep the global settings.
      using (MPD2XmlReadWrite xWW = new MPD2XmlReadWrite(MPD2Utils.PathSkin + skinXml))
      {
        SkinFile = skinXml;
        // When the size changes this raises OnResize, which rebuilds the bitmap for the current
        // text.
        Size = new Size(xWW.GetValueAsInt(ctrlName, "Width", 50), xWW.GetValueAsInt(ctrlName, "Height", 50));
        Location = new Point(xWW.GetValueAsInt(ctrlName, "PosX", 50), xWW.GetValueAsInt(ctrlName, "PosY", 50));
        gradientAngle = xWW.GetValueAsInt(ctrlName, "GradientAngle(0-360)", gradientAngle);
        foreach (System.Drawing.FontFamily xFontFamily in FontFamily.Families)
        {
          if (xFontFamily.Name == xWW.GetValueAsString(ctrlName, "Font", fontName))
            fontName = xFontFamily.Name;
        }
        textAlpha = xWW.GetValueAsInt(ctrlName, "Alpha(0-255)", textAlpha);
        if (textAlpha > 255) textAlpha = 255;
        // Colour names fall back to names read again from GlobalSettings.xml, so the per-control
        // alpha also applies to colours that are inherited.
        using (MPD2XmlReadWrite xWWG = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml"))
        {
          f_Color1 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString(ctrlName, "ColorFrontStart", xWWG.GetValueAsString("Labels", "ColorFrontStart", "Silver"))));
          f_Color2 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString(ctrlName, "ColorFrontEnd", xWWG.GetValueAsString("Labels", "ColorFrontEnd", "Black"))));
          m_Color1 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString(ctrlName, "ColorMiddleStart", xWWG.GetValueAsString("Labels", "ColorMiddleStart", "Black"))));
          m_Color2 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString(ctrlName, "ColorMiddleEnd", xWWG.GetValueAsString("Labels", "ColorMiddleEnd", "Blue"))));
          b_Color1 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString(ctrlName, "ColorBackStart", xWWG.GetValueAsString("Labels", "ColorBackStart", "Blue"))));
          b_Color2 = Color.FromArgb(textAlpha, Color.FromName(xWW.GetValueAsString(ctrlName, "ColorBackEnd", xWWG.GetValueAsString("Labels", "ColorBackEnd", "Blue"))));
        }
        // A global false skips the per-control key, so a control can turn scrolling off but cannot
        // turn it on against the global setting.
        if (TextScroll)
        {
          TextScroll = xWW.GetValueAsBool(ctrlName, "Scroll", true);
        }
        // Unlike the other keys, this has no global fallback and defaults to "Left".
        textAlign = xWW.GetValueAsString(ctrlName, "TextAlign", "Left");
        // Clears the text; UpdateLabel below sets it again with the new size, font and colours.
        Label = "";
        // Has to run after SkinFile is set, because GetString reads that file; UpdateLabel then
        // resolves the source that GetString picked.
        GetString();
        UpdateLabel();
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region Update Label
    //--------------------------------------------------------------------------------------------------------
    void UpdateLabel()
    {
      // Parts starting with '#' are replaced by the property's current value and other parts pass
      // through. For example, "#a+ - +#b" gives the value of #a, then " - ", then the value of #b;
      // only the joined result is trimmed, so inner spaces stay.
      if (IsAddLabel)
      {
        string altprop1 = propAdd1, altprop2 = propAdd2, altprop3 = propAdd3, altprop4 = propAdd4;
        string altprop5 = propAdd5, altprop6 = propAdd6, altprop7 = propAdd7, altprop8 = propAdd8;
        string altprop9 = propAdd9, altprop10 = propAdd10;
        if (propAdd1.StartsWith("#"))
          altprop1 = GUIPropertyManager.GetProperty(propAdd1);

        if (propAdd2.StartsWith("#"))
          altprop2 = GUIPropertyManager.GetProperty(propAdd2);

        if (propAdd3.StartsWith("#"))
          altprop3 = GUIPropertyManager.GetProperty(propAdd3);

        if (propAdd4.StartsWith("#"))
          altprop4 = GUIPropertyManager.GetProperty(propAdd4);

        if (propAdd5.StartsWith("#"))
          altprop5 = GUIPropertyManager.GetProperty(propAdd5);

        if (propAdd6.StartsWith("#"))
          altprop6 = GUIPropertyManager.GetProperty(propAdd6);

        if (propAdd7.StartsWith("#"))
          altprop7 = GUIPropertyManager.GetProperty(propAdd7);

        if (propAdd8.StartsWith("#"))
          altprop8 = GUIPropertyManager.GetProperty(propAdd8);

        if (propAdd9.StartsWith("#"))
          altprop9 = GUIPropertyManager.GetProperty(propAdd9);

        if (propAdd10.StartsWith("#"))
          altprop10 = GUIPropertyManager.GetProperty(propAdd10);

        // Assigning Label rebuilds the bitmap and restarts the scroll pause, even when the text
        // has not changed.
        Label = altprop1 + altprop2 + altprop3 + altprop4 + altprop5 + altprop6 + altprop7 + altprop8 + altprop9 + altprop10;
      }
      else
      {
        string altprop = this.prop;
        if (prop.StartsWith("#"))
          altprop = GUIPropertyManager.GetProperty(prop);
        Label = altprop;
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region Get String
    //--------------------------------------------------------------------------------------------------------
    private void GetString()
    {
      // The key depends on the active window, e.g. window 35 gives "Label-WinID-35". It is looked
      // up in the section named after the control's Name, not the ctrlName passed to LoadSettings.
      string xStr = "Label-WinID-" + GUIWindowManager.ActiveWindow.ToString();
      using (MPD2XmlReadWrite xWW = new MPD2XmlReadWrite(MPD2Utils.PathSkin + SkinFile))
      {
        // The window-specific entry wins; "Label-WinID-Global" is used only when that entry is
        // empty or missing.
        if (xWW.GetValueAsString(Name, xStr, "") != "")
        {
          if (xWW.GetValueAsString(Name, xStr, "").Contains('+'))
          {
            IsAddLabel = true;
            // Clears slots 3–10 so parts from an earlier source do not linger. Slots 1 and 2 are
            // always overwritten, because a string containing '+' splits into at least two pieces.
            propAdd3 = propAdd4 = propAdd5 = propAdd6 = propAdd7 = propAdd8 = propAdd9 = propAdd10 = "";
            // Empty pieces, as in "a++b", become empty parts that add nothing; pieces after the
            // tenth are ignored.
            string[] parts = xWW.GetValueAsString(Name, xStr, "").Split(new Char[] { '+' });
            propAdd1 = parts[0];
            propAdd2 = parts[1];
            if (parts.Length >= 3)
            {
              propAdd3 = parts[2];
              if (parts.Length >= 4)
              {
                propAdd4 = parts[3];
                if (parts.Length >= 5)
                {
                  propAdd5 = parts[4];
                  if (parts.Length >= 6)
                  {
                    propAdd6 = parts[5];
                    if (parts.Length >= 7)
                    {
                      propAdd7 = parts[6];
                      if (parts.Length >= 8)
                      {
                        propAdd8 = parts[7];
                        if (parts.Length >= 9)
                        {
                          propAdd9 = parts[8];
                          if (parts.Length >= 10)
                          {
                            propAdd10 = parts[9];
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
          else
          {
            IsAddLabel = false;
            // The propAdd slots keep their old values but go unused while IsAddLabel is false.
            prop = xWW.GetValueAsString(Name, xStr, "");
          }
        }
        else
        {
          // When neither entry exists, prop, the parts and IsAddLabel all keep their previous
          // values, so the earlier source stays in use.
          if (xWW.GetValueAsString(Name, "Label-WinID-Global", "") != "")
          {
            if (xWW.GetValueAsString(Name, "Label-WinID-Global", "").Contains('+'))
            {
              IsAddLabel = true;
              propAdd3 = propAdd4 = propAdd5 = propAdd6 = propAdd7 = propAdd8 = propAdd9 = propAdd10 = "";
              string[] parts = xWW.GetValueAsString(Name, "Label-WinID-Global", "").Split(new Char[] { '+' });
              propAdd1 = parts[0];
              propAdd2 = parts[1];
              if (parts.Length >= 3)
              {
                propAdd3 = parts[2];
                if (parts.Length >= 4)
                {
                  propAdd4 = parts[3];
                  if (parts.Length >= 5)
                  {
                    propAdd5 = parts[4];
                    if (parts.Length >= 6)
                    {
                      propAdd6 = parts[5];
                      if (parts.Length >= 7)
                      {
                        propAdd7 = parts[6];
                        if (parts.Length >= 8)
                        {
                          propAdd8 = parts[7];
                          if (parts.Length >= 9)
                          {
                            propAdd9 = parts[8];
                            if (parts.Length >= 10)
                            {
                              propAdd10 = parts[9];
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
            else
            {
              IsAddLabel = false;
              prop = xWW.GetValueAsString(Name, "Label-WinID-Global", "");
            }
          }
        }
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region Text Drawing
    //--------------------------------------------------------------------------------------------------------
    void CreateTextBitmap()
    {
      // The old bitmap is kept until its replacement is in place, and is released after the
      // try/catch even if rendering fails.
      Bitmap oldBitmap = textBitmap;
      try
      {
        // Each rebuild restarts the pause and moves the text back to the left edge.
        scrollDelay = Delay;
        textX = 0;
        // The font's pixel height is about 88% of the control height, e.g. Height 34 gives 34 * 3
        // / 3.4 = 30 px; a Height of 0 makes the Font constructor throw, and the catch handles
        // that.
        using (Font font = new Font(fontName, Height * 3 / 3.4F, FontStyle.Regular, GraphicsUnit.Pixel))
        {
          // The bitmap is exactly as wide as the text. Empty text measures 0 wide, the Bitmap
          // constructor then throws, and the catch below leaves no bitmap, so nothing shows.
          using (Graphics screen = this.CreateGraphics())
            textWidth = screen.MeasureString(Label, font).ToSize().Width;
          // Runs after the width is measured and before drawing, so the timer decision uses the
          // new width even if creating the bitmap then fails.
          StartTimer();
          using (Bitmap tempBitmap = new Bitmap(textWidth, Height, PixelFormat.Format32bppArgb))
          {
            using (Graphics textGraphics = Graphics.FromImage(tempBitmap))
            {
              textGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
              // The gradient spans the whole bitmap from its top-left corner, so the colour ramp
              // stretches over the full text whatever its length.
              Rectangle tempRect = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, tempBitmap.Width, tempBitmap.Height);
              // Layers are drawn from back to front, each offset one pixel right and up from the
              // one in front of it, so the front text at (0,0) sits on top of its coloured copies.
              if (gfxQuality == "High")
              {
                using (Brush b_Color = new LinearGradientBrush(tempRect, b_Color1, b_Color2, gradientAngle))
                {
                  textGraphics.DrawString(label, font, b_Color, 3, -3);
                }
                using (Brush m_Color = new LinearGradientBrush(tempRect, m_Color1, m_Color2, gradientAngle))
                {
                  textGraphics.DrawString(label, font, m_Color, 2, -2);
                  textGraphics.DrawString(label, font, m_Color, 1, -1);
                }
                using (Brush f_Color = new LinearGradientBrush(tempRect, f_Color1, f_Color2, gradientAngle))
                {
                  textGraphics.DrawString(label, font, f_Color, 0, 0);
                }
              }
              else if (gfxQuality == "Medium")
              {
                using (Brush b_Color = new LinearGradientBrush(tempRect, b_Color1, b_Color2, gradientAngle))
                {
                  textGraphics.DrawString(label, font, b_Color, 1, -1);
                }

                using (Brush f_Color = new LinearGradientBrush(tempRect, f_Color1, f_Color2, gradientAngle))
                {
                  textGraphics.DrawString(label, font, f_Color, 0, 0);
                }
              }
              else // Low quality
              {
                using (Brush f_Color = new LinearGradientBrush(tempRect, f_Color1, f_Color2, gradientAngle))
                {
                  textGraphics.DrawString(label, font, f_Color, 0, 0);
                }
              }
            }
            // Copied because tempBitmap is disposed when its using block ends.
            textBitmap = new Bitmap(tempBitmap);
          }
        }
        this.Invalidate();
      }
      catch
      {
        // Any failure while measuring or drawing leaves textBitmap null, so nothing is painted;
        // the timer state already set by StartTimer is kept.
        textBitmap = null;
        this.Invalidate();
      }
      // Property changes rebuild the text on the host's threads.
      MPD2Utils.DisposeOnUIThread(this, oldBitmap);
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------

    //--------------------------------------------------------------------------------------------------------
    #region Timer Event
    //--------------------------------------------------------------------------------------------------------

    void m_Timer_Elapsed(object sender)
    {
      // Ticks arrive on a thread-pool thread; they are skipped while MediaPortal is stopping or
      // its main thread is not running, so nothing is marshalled onto the UI thread then.
      if (GUIGraphicsContext.CurrentState == GUIGraphicsContext.State.STOPPING ||
          GUIBase.IsMainThreadRunning == false)
        return;

      if (this.DesignMode == false)
      {
        ScrollText();
      }

    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region Text Scrolling
    //--------------------------------------------------------------------------------------------------------
    private void ScrollText()
    {
      // Invoke blocks the timer thread until the UI thread has run the same method, which then
      // takes the else branch.
      if (this.InvokeRequired == true)
      {
        Invoke(new MethodInvoker(ScrollText));
      }
      else
      {
        try
        {
          // The pause counts down first: with Delay 75, scrollDelay reaches -1 on the 76th tick,
          // about 3 s at 40 ms. It keeps falling during the pass, so this test stays true.
          scrollDelay--;
          if (scrollDelay < 0)
          {
            // Moves one pixel per tick until the right end of the text passes the left edge;
            // textWidth 300 takes 300 ticks, or 12 s at 40 ms. The text then jumps back to 0 and
            // the pause starts again.
            if (textX > (-textWidth))
            {
              textX--;
              Invalidate();
            }
            else
            {
              scrollDelay = Delay;
              textX = 0;
              Invalidate();
            }
          }
        }
        catch
        {
        }
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region Timer
    //--------------------------------------------------------------------------------------------------------
    private void StartTimer()
    {
      // The timer runs only while scrolling is enabled and the text is wider than the control. An
      // existing timer is reused, so its period stays as it was when created.
      if (TextScroll)
      {
        if (textWidth > Width)
        {
          if (m_Timer == null)
          {
            // A due time of 0 fires the first tick at once; later ticks follow every scrollSpeed
            // ms.
            m_Timer = new System.Threading.Timer(new TimerCallback(m_Timer_Elapsed), null, 0, scrollSpeed);
          }
          scrollDelay = Delay;
          textX = 0;
        }
        else
        {
          // The text fits, so the timer stops and the text returns to the left edge.
          if (m_Timer != null)
          {
            m_Timer.Dispose();
            m_Timer = null;
          }
          textX = 0;
        }
      }
      else
      {
        // Scrolling is off, so the timer is disposed the same way; wide text then stays at 0 and
        // is cut off on the right.
        if (TextScroll == false)
        {
          if (m_Timer != null)
          {
            m_Timer.Dispose();
            m_Timer = null;
          }
          textX = 0;
        }
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region Paint
    //--------------------------------------------------------------------------------------------------------
    protected override void OnPaint(PaintEventArgs pe)
    {
      base.OnPaint(pe);
      if (textBitmap != null)
      {
        // Alignment applies only to text narrower than the control; wider or equal text is drawn
        // at textX, whatever textAlign says.
        if (textWidth < Width)
        {
          if (textAlign == "Right")
          {
            // Flush with the right edge: with Width 200 and a bitmap 120 wide, x = 80.
            Rectangle rect = new Rectangle(ClientRectangle.Width - textBitmap.Width, ClientRectangle.Y, textBitmap.Width, textBitmap.Height);
            pe.Graphics.DrawImageUnscaled(textBitmap, rect);
          }
          else if (textAlign == "Center")
          {
            // Centred: (200 − 120) / 2 = 40.
            Rectangle rect = new Rectangle((ClientRectangle.Width - textBitmap.Width) / 2, ClientRectangle.Y, textBitmap.Width, textBitmap.Height);
            pe.Graphics.DrawImageUnscaledAndClipped(textBitmap, rect);
          }
          else
          {
            Rectangle rect = new Rectangle(ClientRectangle.X, ClientRectangle.Y, textBitmap.Width, textBitmap.Height);
            pe.Graphics.DrawImageUnscaledAndClipped(textBitmap, rect);
          }
        }
        else
        {
          // A negative textX shifts the bitmap left, and the part outside the client area is
          // clipped.
          pe.Graphics.DrawImageUnscaledAndClipped(textBitmap, new Rectangle(textX, 0, textWidth, Height));
        }
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region OnResize
    //--------------------------------------------------------------------------------------------------------
    protected override void OnResize(System.EventArgs eventargs)
    {
      // The rebuild runs before base.OnResize because the font size depends on Height and the
      // scroll decision depends on Width.
      CreateTextBitmap();
      base.OnResize(eventargs);
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region On Parent Visible Changed
    //--------------------------------------------------------------------------------------------------------

    protected override void OnParentVisibleChanged(EventArgs e)
    {
      base.OnParentVisibleChanged(e);

      // Hiding clears the text field directly, without rebuilding the bitmap, and stops
      // scrolling. Showing resolves the text again, rebuilds the bitmap and restarts scrolling if
      // it is needed.
      if (Parent.Visible)
      {
        // Uses the source chosen by the last GetString; the skin file is not read again.
        UpdateLabel();
      }
      else
      {
        label = "";
        if (m_Timer != null)
        {
          m_Timer.Dispose();
          m_Timer = null;
        }
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region Events
    #region LabelIn
    [Description("The label text to be displayed"), Category("Appearance")]
    public string Label
    {
      get
      {
        return label;
      }
      set
      {
        // Null or empty values clear the text.
        if (value != null && value.Length > 0)
        {
          label = value.Trim();
        }
        else
        {
          label = "";
        }
        // Each assignment rebuilds the bitmap and resets the scroll position and pause.
        CreateTextBitmap();
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region On Activate Window
    private void GUIWindowManager_OnActivateWindow(int windowId)
    {
      // The window has changed, so the source for the new window id is picked first and then
      // resolved; reversing these calls would resolve the old window's source.
      GetString();
      UpdateLabel();
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region On Property Changed
    private void GUIPropertyManager_OnPropertyChanged(string tag, string tagValue)
    {
      // Tags are matched by exact, case-sensitive equality against the stored names. tagValue is
      // not used: the whole text is resolved again from every part.
      if (IsAddLabel)
      {
        if (tag.Equals(propAdd1) || tag.Equals(propAdd2) || tag.Equals(propAdd3) ||
          tag.Equals(propAdd4) || tag.Equals(propAdd5) || tag.Equals(propAdd6) ||
          tag.Equals(propAdd7) || tag.Equals(propAdd8) || tag.Equals(propAdd9) ||
          tag.Equals(propAdd10))
        {
          UpdateLabel();
        }
      }
      else
      {
        if (tag.Equals(prop))
        {
          UpdateLabel();
        }
      }
    }
    #endregion
    //--------------------------------------------------------------------------------------------------------
    #region Dispose
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      if (disposing)
      {
        // Removing with a new delegate instance works because delegates compare equal by target
        // and method; without this, the static events would keep calling into the disposed
        // control.
        GUIPropertyManager.OnPropertyChanged -= new GUIPropertyManager.OnPropertyChangedHandler(GUIPropertyManager_OnPropertyChanged);
        GUIWindowManager.OnActivateWindow -= new GUIWindowManager.WindowActivationHandler(GUIWindowManager_OnActivateWindow);
        if (m_Timer != null)
        {
          // Stops further ticks from reaching the disposed control.
          m_Timer.Dispose();
          m_Timer = null;
        }
      }
      base.Dispose(disposing);
    }
    #endregion
    #region InitializeComponent
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }
    #endregion
    #endregion
    //--------------------------------------------------------------------------------------------------------

  }
}
