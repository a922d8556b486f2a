/*
 * Draws one line of text on a transparent, double-buffered panel as a cached bitmap with gradient
 * fills and optional offset layers. The constructor takes styling from the HeaderLabels section of
 * GlobalSettings.xml. LoadSettings then applies one control's position, size, visibility, label
 * and overrides from a skin file. Resizing, a settings load, a new label or the parent becoming
 * visible rebuilds the bitmap through CreateTextBitmap, and OnPaint only copies that bitmap into
 * place by the alignment setting. Because the font size comes from Height, the bitmap changes
 * whenever the control is resized.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MediaPortal.Visualization;
using MediaPortal.Configuration;
using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2.Controls
{
  public class MPD2_HeaderLabel : System.Windows.Forms.Panel
  {
    #region Colors & Gfx

    /// <summary>
    /// Gradient start and end colours for the front, middle and back text layers, matching the
    /// Front, Middle and Back keys; each one carries textAlpha as its alpha channel.
    /// </summary>
    private Color f_Color1;
    private Color f_Color2;
    private Color m_Color1;
    private Color m_Color2;
    private Color b_Color1;
    private Color b_Color2;

    #endregion

    #region Layout and Positioning

    private string label = "Label";
    private int gradientAngle = 45;
    private string fontName = "Microsoft Sans Serif";
    private int textAlpha = 255;
    private string gfxQuality = "Low";
    private string textAlign = "Left";
    /// <summary>
    /// Cached rendering of the label that OnPaint copies; it is null when rendering failed, and
    /// each rebuild replaces it with a new object.
    /// </summary>
    private Bitmap textBitmap;

    #endregion

    private System.ComponentModel.IContainer components = null;

    public MPD2_HeaderLabel()
    {
      // SupportsTransparentBackColor must be set before BackColor becomes Transparent, which
      // Windows Forms otherwise rejects; the other styles send all drawing through OnPaint into a
      // back buffer.
      this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      this.BackColor = Color.Transparent;
      LoadDefault();
    }

    private void LoadDefault()
    {
      using (MPD2XmlReadWrite xml = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml"))
      {
        gradientAngle = xml.GetValueAsInt("HeaderLabels", "GradientAngle(0-360)", 45);

        // The font changes only when the configured name exactly equals an installed family name;
        // otherwise the earlier name stays.
        foreach (FontFamily family in FontFamily.Families)
          if (family.Name == xml.GetValueAsString("HeaderLabels", "Font", "Microsoft Sans Serif"))
            fontName = family.Name;

        // Only the upper bound is enforced, so a configured 300 becomes 255.
        textAlpha = xml.GetValueAsInt("HeaderLabels", "Alpha(0-255)", 255);
        if (textAlpha > 255)
          textAlpha = 255;

        // FromArgb keeps the named colour's RGB and puts textAlpha in front, so all six colours
        // share one transparency.
        f_Color1 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString("HeaderLabels", "ColorFrontStart", "Silver")));
        f_Color2 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString("HeaderLabels", "ColorFrontEnd", "Black")));
        m_Color1 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString("HeaderLabels", "ColorMiddleStart", "Black")));
        m_Color2 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString("HeaderLabels", "ColorMiddleEnd", "Blue")));
        b_Color1 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString("HeaderLabels", "ColorBackStart", "Blue")));
        b_Color2 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString("HeaderLabels", "ColorBackEnd", "Blue")));

        // The quality level is read only here, from the General section, so a skin file cannot
        // change how many layers are drawn.
        gfxQuality = xml.GetValueAsString("General", "GFX-Quality(High,Medium,Low)", "Medium");
        textAlign = xml.GetValueAsString("HeaderLabels", "TextAlign", "Left");

        CreateTextBitmap();
        this.Invalidate();
      }
    }

    /// <summary>
    /// Angle, font and alpha fall back to the current field values, and colours fall back to the
    /// global HeaderLabels values. Visibility, label and alignment fall back to fixed defaults
    /// (hidden, empty, Left) instead.
    /// </summary>
    public void LoadSettings(string skinXml, string ctrlName)
    {
      using (MPD2XmlReadWrite xml = new MPD2XmlReadWrite(MPD2Utils.PathSkin + skinXml))
      {
        // When the size changes, OnResize rebuilds the bitmap once with the old label and colours;
        // the rebuild at the end picks up everything read here.
        this.Size = new Size(xml.GetValueAsInt(ctrlName, "Width", 50), xml.GetValueAsInt(ctrlName, "Height", 50));
        this.Location = new System.Drawing.Point(xml.GetValueAsInt(ctrlName, "PosX", 50), xml.GetValueAsInt(ctrlName, "PosY", 50));
        gradientAngle = xml.GetValueAsInt(ctrlName, "GradientAngle(0-360)", this.gradientAngle);

        foreach (FontFamily family in FontFamily.Families)
          if (family.Name == xml.GetValueAsString(ctrlName, "Font", this.fontName))
            this.fontName = family.Name;

        textAlpha = xml.GetValueAsInt(ctrlName, "Alpha(0-255)", this.textAlpha);
        if (textAlpha > 255)
          textAlpha = 255;

        // The global file serves only as the fallback for colours; a key present under ctrlName
        // wins.
        using (MPD2XmlReadWrite xmlGlobal = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml"))
        {
          f_Color1 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString(ctrlName, "ColorFrontStart", xmlGlobal.GetValueAsString("HeaderLabels", "ColorFrontStart", "Silver"))));
          f_Color2 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString(ctrlName, "ColorFrontEnd", xmlGlobal.GetValueAsString("HeaderLabels", "ColorFrontEnd", "Black"))));
          m_Color1 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString(ctrlName, "ColorMiddleStart", xmlGlobal.GetValueAsString("HeaderLabels", "ColorMiddleStart", "Black"))));
          m_Color2 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString(ctrlName, "ColorMiddleEnd", xmlGlobal.GetValueAsString("HeaderLabels", "ColorMiddleEnd", "Blue"))));
          b_Color1 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString(ctrlName, "ColorBackStart", xmlGlobal.GetValueAsString("HeaderLabels", "ColorBackStart", "Blue"))));
          b_Color2 = Color.FromArgb(textAlpha, Color.FromName(xml.GetValueAsString(ctrlName, "ColorBackEnd", xmlGlobal.GetValueAsString("HeaderLabels", "ColorBackEnd", "Blue"))));
        }

        // A control with no Visible entry stays hidden.
        this.Visible = xml.GetValueAsBool(ctrlName, "Visible", false);
        label = xml.GetValueAsString(ctrlName, "Label", "");
        textAlign = xml.GetValueAsString(ctrlName, "TextAlign", "Left");

        CreateTextBitmap();
        this.Invalidate();
      }
    }

    /// <summary>
    /// The bitmap is as wide as the measured text and as tall as the control, and it is swapped
    /// into textBitmap. Example: Height 34 gives a font size of 34 * 3 / 3.4 = 30 pixels.
    /// </summary>
    private void CreateTextBitmap()
    {
      // Any failure leaves no bitmap, so nothing shows, for example a zero-width bitmap from an
      // empty label.
      try
      {
        using (Font font = new Font(fontName, ((this.Height * 3) / 3.4f), FontStyle.Regular, GraphicsUnit.Pixel))
        using (Graphics screen = this.CreateGraphics())
        using (Bitmap textBmp = new Bitmap((int)(screen.MeasureString(label, font).Width), this.Height, screen))
        {
          using (Graphics textGrafx = Graphics.FromImage(textBmp))
          {

            #region Settings

            textGrafx.CompositingQuality = CompositingQuality.HighQuality;
            textGrafx.InterpolationMode = InterpolationMode.HighQualityBicubic;
            textGrafx.PixelOffsetMode = PixelOffsetMode.HighQuality;
            textGrafx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            textGrafx.SmoothingMode = SmoothingMode.AntiAlias;
            textGrafx.PixelOffsetMode = PixelOffsetMode.HighQuality;

            #endregion

            #region Draw the Text

            // The gradients span the whole bitmap, so the colour at a glyph depends on where it
            // sits in the text, not on the glyph itself.
            Rectangle drawingRectangle = new Rectangle(0, 0, textBmp.Width, textBmp.Height);

            // Layers go back to front and each DrawString paints over the earlier ones, so the
            // back and middle copies, shifted right and up by up to 3 pixels, show only around the
            // front text.
            if (gfxQuality == "High")
            {
              using (Brush back = new LinearGradientBrush(drawingRectangle, b_Color1, b_Color2, gradientAngle))
                textGrafx.DrawString(label, font, back, 3, -3);
              using (Brush middle = new LinearGradientBrush(drawingRectangle, m_Color1, m_Color2, gradientAngle))
              {
                textGrafx.DrawString(label, font, middle, 2, -2);
                textGrafx.DrawString(label, font, middle, 1, -1);
              }
              using (Brush front = new LinearGradientBrush(drawingRectangle, f_Color1, f_Color2, gradientAngle))
                textGrafx.DrawString(label, font, front, 0, 0);
            }
            else if (gfxQuality == "Medium")
            {
              using (Brush back = new LinearGradientBrush(drawingRectangle, b_Color1, b_Color2, gradientAngle))
                textGrafx.DrawString(label, font, back, 1, -1);
              using (Brush front = new LinearGradientBrush(drawingRectangle, f_Color1, f_Color2, gradientAngle))
                textGrafx.DrawString(label, font, front, 0, 0);
            }
            else
            {
              // Low and any other unrecognised quality string draw only the front layer.
              using (Brush front = new LinearGradientBrush(drawingRectangle, f_Color1, f_Color2, gradientAngle))
                textGrafx.DrawString(label, font, front, 0, 0);
            }

            #endregion
          }

          // The copy is made before the using block disposes textBmp, and the old bitmap is
          // disposed only after the swap, so textBitmap never refers to a disposed image.
          Bitmap oldBitmap = textBitmap;
          textBitmap = new Bitmap(textBmp);
          if (oldBitmap != null) oldBitmap.Dispose();
        }
      }
      catch
      {
        // The previous bitmap goes too, so OnPaint draws nothing rather than stale text.
        if (textBitmap != null) textBitmap.Dispose();
        textBitmap = null;
      }
    }

    protected override void OnPaint(PaintEventArgs pe)
    {
      base.OnPaint(pe);
      if (textBitmap == null)
        return;
      Rectangle textRectangle;
      // Only exactly "Right" and "Center" are recognised, and anything else aligns left. Example:
      // client width 200 and bitmap width 120 give x = 80 for Right and 40 for Center; a wider
      // bitmap gets a negative x and is clipped.
      if (textAlign == "Right")
      {
        textRectangle = new Rectangle(this.ClientRectangle.Width - textBitmap.Width, this.ClientRectangle.Y, textBitmap.Width, textBitmap.Height);
        pe.Graphics.DrawImageUnscaledAndClipped(textBitmap, textRectangle);
      }
      else if (textAlign == "Center")
      {
        textRectangle = new Rectangle((this.ClientRectangle.Width - textBitmap.Width) / 2, this.ClientRectangle.Y, textBitmap.Width, textBitmap.Height);
        pe.Graphics.DrawImageUnscaledAndClipped(textBitmap, textRectangle);
      }
      else
      {
        textRectangle = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, textBitmap.Width, textBitmap.Height);
        pe.Graphics.DrawImageUnscaledAndClipped(textBitmap, textRectangle);
      }
    }

    protected override void OnResize(EventArgs eventargs)
    {
      base.OnResize(eventargs);
      // The font size follows Height, so the bitmap is rebuilt for the new height.
      CreateTextBitmap();
    }

    protected override void OnParentVisibleChanged(EventArgs e)
    {
      base.OnParentVisibleChanged(e);
      // Rebuilds only when the parent has become visible, not when it is hidden.
      if (this.Parent.Visible)
        CreateTextBitmap();
    }

    #region Properties

    public string Label
    {
      get { return label; }
      set
      {
        // Every assignment rebuilds and repaints, even when the text is unchanged.
        label = value;
        CreateTextBitmap();
        this.Invalidate();
      }
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
      // components stays null unless InitializeComponent has run.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }
  }
}
