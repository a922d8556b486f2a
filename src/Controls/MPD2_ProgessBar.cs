/*
 * A WinForms control that draws a progress bar from two skin images: a bar image slid in from the
 * left by the current value, and an overlay stretched over the whole control. The constructor
 * loads default images from the global skin settings. LoadSettings then reads per-control images,
 * size, position, maximum and value source, and starts a half-second timer. Each tick, while the
 * host is not stopping, reads the value on the UI thread, stores it in provalue and repaints. The
 * timer starts and stops with the parent's visibility and is released on dispose.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using MediaPortal.GUI.Library;
using MPDisplay2.MPDisplay2GUI;
using System.Threading;

namespace MPDisplay2.Controls
{
  public class MPD2_ProgessBar : Control
  {

    #region Private Variables

    private Boolean HasOverlayImg = false;
    private Boolean HasBARimg = false;
    private int maximum = 100;
    /// <summary>
    /// Last accepted value, in the same units as maximum; StopThread resets it to 0.
    /// </summary>
    private int provalue = 0;
    /// <summary>
    /// Either a literal number or, when it begins with "#", the name of a GUI property that is read
    /// on every tick.
    /// </summary>
    private string property = "";
    /// <summary>
    /// Calls UpdateProgress on a thread-pool thread every 500 ms; null while stopped.
    /// </summary>
    System.Threading.Timer timer;
    private Image BAR;
    private Image OVERLAY;

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
      if ((disposing) && (components != null))
      {
        components.Dispose();
      }
      if (disposing)
      {
        StopThread();
        if (OVERLAY != null) OVERLAY.Dispose();
        if (BAR != null) BAR.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

    private System.ComponentModel.IContainer components = null;

    #endregion

    #region Konstructor
    public MPD2_ProgessBar()
    {
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      this.SetStyle(ControlStyles.ResizeRedraw, true);
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      this.DoubleBuffered = true;
      this.BackColor = Color.Transparent;
      this.UpdateStyles();
      LoadDefault();
    }

    /// <summary>
    /// Reads the ProgressBar section of GlobalSettings.xml. An image is loaded only if the joined
    /// path is an existing file, so a missing entry leaves its flag false and nothing is drawn for
    /// it.
    /// </summary>
    private void LoadDefault()
    {
      using (MPD2XmlReadWrite MPD2_GlobalSkinXML = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml"))
      {
        string OverlayImagePath = MPD2Utils.PathSkinImages + MPD2_GlobalSkinXML.GetValueAsString("ProgressBar", "OverlayImage", "");
        string BARimgPath = MPD2Utils.PathSkinImages + MPD2_GlobalSkinXML.GetValueAsString("ProgressBar", "ProgressImage", "");

        if (System.IO.File.Exists(OverlayImagePath))
        {
          HasOverlayImg = true;
          OVERLAY = Image.FromFile(OverlayImagePath);
        }
        if (System.IO.File.Exists(BARimgPath))
        {
          HasBARimg = true;
          BAR = Image.FromFile(BARimgPath);
        }
      }
    }

    public void LoadSettings(string skinXml, string ctrlName)
    {
      using (MPD2XmlReadWrite xmlSkin = new MPD2XmlReadWrite(MPD2Utils.PathSkin + skinXml))
      {
        string OverlayImagePath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString(ctrlName, "OverlayImage", "");
        string BARimgPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString(ctrlName, "ProgressImage", "");

        // A per-control image replaces the default one, which is disposed first; if the file
        // doesn't exist, the default stays.
        if (System.IO.File.Exists(OverlayImagePath))
        {
          HasOverlayImg = true;
          if (OVERLAY != null) OVERLAY.Dispose();
          OVERLAY = Image.FromFile(OverlayImagePath);
        }
        if (System.IO.File.Exists(BARimgPath))
        {
          HasBARimg = true;
          if (BAR != null) BAR.Dispose();
          BAR = Image.FromFile(BARimgPath);
        }

        this.Size = new System.Drawing.Size(xmlSkin.GetValueAsInt(ctrlName, "Width", 50), xmlSkin.GetValueAsInt(ctrlName, "Height", 50));

        this.Location = new System.Drawing.Point(xmlSkin.GetValueAsInt(ctrlName, "PosX", 50), xmlSkin.GetValueAsInt(ctrlName, "PosY", 50));

        maximum = xmlSkin.GetValueAsInt(ctrlName, "Maximum", 100);
        property = xmlSkin.GetValueAsString(ctrlName, "Value", "");
        this.Invalidate();
        // Creates the timer only if none is running, so calling LoadSettings again doesn't stack
        // timers.
        StartThread();
      }
    }
    #endregion

    #region Events

    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
      base.OnPaint(e);

      if (HasBARimg)
      {
        // The bar is drawn at full size but shifted left so that only GetValue pixels show. With
        // Width 200, maximum 100 and value 25, it is drawn from x = -150, leaving 50 pixels
        // visible.
        e.Graphics.DrawImage(BAR, new Rectangle(-Width + GetValue(provalue), 0, Width, Height));
      }
      if (HasOverlayImg)
      {
        e.Graphics.DrawImage(OVERLAY, ClientRectangle);
      }
    }

    /// <summary>
    /// Maps a value to a pixel width as Width * value / maximum in integer math, clamped to the
    /// full width once provalue reaches maximum. A maximum of zero or less gives 1 pixel, and a
    /// value of zero or less gives 0.
    /// </summary>
    private int GetValue(int value)
    {
      if (value > 0)
      {
        int num = maximum > 0 ? ((ClientRectangle.Width * value) / maximum) : 1;
        if (provalue >= (maximum) && maximum > 0)
        {
          return ClientRectangle.Width;
        }
        else
        {
          return num;
        }
      }
      else
      {
        return 0;
      }
    }

    private void StartThread()
    {
      if (timer == null)
        timer = new System.Threading.Timer(UpdateProgress, null, 500, 500);
    }

    /// <summary>
    /// Clears the value and repaints before disposing the timer, so the bar is empty when it is
    /// shown again.
    /// </summary>
    private void StopThread()
    {
      if (timer != null)
      {
        provalue = 0;
        Invalidate();
        timer.Dispose();
        timer = null;
      }
    }

    /// <summary>
    /// Skips the read once the GUI is stopping or its main thread has ended.
    /// </summary>
    private void UpdateProgress(object state)
    {
      if ((GUIGraphicsContext.CurrentState != GUIGraphicsContext.State.STOPPING) && (GUIBase.IsMainThreadRunning))
      {
        ConvertValueFromString();
      }
    }

    private void ConvertValueFromString()
    {
      // Timer ticks arrive off the UI thread, so the whole method is re-run through a blocking
      // Invoke; the property read and the repaint happen on the control's thread.
      if (this.InvokeRequired)
      {
        this.Invoke(new MethodInvoker(this.ConvertValueFromString));
        return;
      }
      // Nothing is read while the control or its parent is hidden.
      if (Visible && Parent.Visible)
      {
        string myStr = property;
        if (property.StartsWith("#"))
        {
          myStr = GUIPropertyManager.GetProperty(property);
        }
        if (myStr != "")
        {
          // Values containing '.' are parsed as double, with '.' as the decimal point in any
          // culture, and truncated, and only values above 1 are taken. A zero, negative or
          // unparsable value keeps the previous value on screen.
          if (myStr.Contains('.'))
          {
            try
            {
              double myValue = Convert.ToDouble(myStr, System.Globalization.CultureInfo.InvariantCulture);
              if (myValue > 1)
              {
                provalue = (int)myValue;
                Invalidate();
              }
            }
            catch
            { }
          }
          else
          {
            try
            {
              // Plain integer text is parsed with the current culture, and any value above zero is
              // taken.
              int intValue = Convert.ToInt32(myStr);
              if (intValue > 0)
              {
                provalue = intValue;
                Invalidate();
              }
            }
            catch
            { }
          }
        }
      }
    }
    #endregion

    #region Properties

    /// <summary>
    /// Ties the timer to the parent's visibility, so a hidden page stops polling and its bar is
    /// reset to empty.
    /// </summary>
    protected override void OnParentVisibleChanged(EventArgs e)
    {
      base.OnParentVisibleChanged(e);
      if (Parent.Visible)
        StartThread();
      else
        StopThread();
    }
    #endregion

  }
}
