using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using MediaPortal.Player;
using MediaPortal.Visualization;
using MediaPortal.GUI.Library;
using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2.Controls
{
  /// <summary>
  /// Spectrum bars: while music plays, the host's spectrum levels are folded into the bands and
  /// each band is drawn as a bar from the bottom with a peak mark that holds and then falls.
  /// </summary>
  public class MPD2_Equalizer : Control
  {
    // Ticks a peak mark stays put before it starts to fall.
    private const int HoldTicks = 10;

    // One entry per band; Value and Falloff are heights in pixels.
    internal EQData[] Bands = new EQData[16];
    private bool HasImg = false;
    private Image IMG;
    private System.Threading.Timer timer = null;

    public MPD2_Equalizer()
    {
      SetStyle(ControlStyles.AllPaintingInWmPaint, true);
      SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
      SetStyle(ControlStyles.ResizeRedraw, true);
      SetStyle(ControlStyles.UserPaint, true);
      SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      DoubleBuffered = true;
      BackColor = Color.Transparent;
      UpdateStyles();
      LoadDefault();  // Basic Fallback
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        StopThread();
        if (IMG != null) IMG.Dispose();
      }
      base.Dispose(disposing);
    }
    private void LoadDefault()
    {
      MPD2XmlReadWrite xmlSkin = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml");
      try
      {
        string IPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString("Equalizer", "Image", "");

        if (System.IO.File.Exists(IPath))
        {
          HasImg = true;
          IMG = Image.FromFile(IPath);
        }

        // At least one band, so the band width never divides by zero.
        Bands = new EQData[Math.Max(1, xmlSkin.GetValueAsInt("Equalizer", "Bands", 16))];
      }
      finally
      {
        if (xmlSkin != null)
          xmlSkin.Dispose();
      }
    }

    public void LoadSettings(string skinXml, string ctrlName)
    {
      MPD2XmlReadWrite xmlSkin = new MPD2XmlReadWrite(MPD2Utils.PathSkin + skinXml);
      try
      {
        string IPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString(ctrlName, "Image", "");

        if (System.IO.File.Exists(IPath))
        {
          HasImg = true;
          if (IMG != null) IMG.Dispose();
          IMG = Image.FromFile(IPath);
        }

        // Missing skin values fall back to a 50x50 control at 50,50; the band count to the global
        // one.
        Size = new Size(xmlSkin.GetValueAsInt(ctrlName, "Width", 50), xmlSkin.GetValueAsInt(ctrlName, "Height", 50));
        Location = new Point(xmlSkin.GetValueAsInt(ctrlName, "PosX", 50), xmlSkin.GetValueAsInt(ctrlName, "PosY", 50));
        Bands = new EQData[Math.Max(1, xmlSkin.GetValueAsInt(ctrlName, "Bands", Bands.Length))];

        Invalidate();
        // The timer is created once; later calls reuse it.
        StartThread();
      }
      finally
      {
        if (xmlSkin != null)
          xmlSkin.Dispose();
      }
    }
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      int bandWidth = Width / Bands.Length;
      // 1 px gap between bars, but never narrower than 1 px.
      int barWidth = Math.Max(1, bandWidth - 1);
      for (int i = 0; i < Bands.Length; i++)
      {
        int x = i * bandWidth;
        if (Bands[i].Value > 0)
        {
          Rectangle bar = new Rectangle(x, Height - Bands[i].Value, barWidth, Bands[i].Value);
          if (HasImg)
          {
            e.Graphics.DrawImage(IMG, bar);
          }
          else
          {
            e.Graphics.FillRectangle(Brushes.White, bar);
          }
        }
        if (Bands[i].Falloff > 0)
        {
          // The 2 px peak mark sits on top of the Falloff height, kept inside the control.
          e.Graphics.FillRectangle(Brushes.White, new Rectangle(x, Math.Max(0, Height - Bands[i].Falloff - 2), barWidth, 2));
        }
      }
    }
    private int LevelOf(float[] levels, int band)
    {
      float level = 0;
      if (levels.Length > 0)
      {
        if (levels.Length < Bands.Length)
        {
          // Fewer entries than bands: each band takes the entry below its position.
          level = levels[band * levels.Length / Bands.Length];
        }
        else
        {
          // Each band covers at least one entry and takes the highest of them.
          int first = band * levels.Length / Bands.Length;
          int last = (band + 1) * levels.Length / Bands.Length;
          for (int j = first; j < last; j++)
          {
            if (levels[j] > level)
              level = levels[j];
          }
        }
      }
      // Height in pixels, clamped; a NaN level compares false and falls to 0.
      float height = level * Height;
      if (!(height > 0))
        return 0;
      if (height >= Height)
        return Height;
      return (int)height;
    }
    private static EQData Tick(EQData band, int value)
    {
      band.Value = value;
      if (band.Value >= band.Falloff)
      {
        // A new peak: the mark jumps up and holds for HoldTicks ticks.
        band.Falloff = band.Value;
        band.Speed = -HoldTicks;
      }
      else
      {
        // After the hold the mark falls one pixel more each tick, never below the bar or 0.
        band.Speed++;
        if (band.Speed > 0)
          band.Falloff = Math.Max(0, Math.Max(band.Value, band.Falloff - band.Speed));
      }
      return band;
    }
    private void StartThread()
    {
      if (timer == null)
      {
        // Ticks every 50 ms on a thread-pool thread; DrawBands marshals back to the UI thread.
        timer = new System.Threading.Timer(new TimerCallback(UpdateBands), null, 50, 50);
      }
    }
    private void StopThread()
    {
      if (timer != null)
      {
        timer.Dispose();
        timer = null;
      }
    }
    private void UpdateBands(object state)
    {
      // Skips updates while MediaPortal is stopping or the main loop is down, to avoid invoking
      // into closing forms.
      if (GUIGraphicsContext.CurrentState != GUIGraphicsContext.State.STOPPING && GUIBase.IsMainThreadRunning)
      {
        DrawBands();
      }
    }
    private void DrawBands()
    {
      try
      {
        if (InvokeRequired)
        {
          Invoke(new MethodInvoker(DrawBands));
          return;
        }
        if (Parent.Visible)
        {
          // Without music the bars drop to zero and the peak marks fall after them.
          float[] levels = g_Player.Playing && g_Player.IsMusic ? Spectrum.GetLevels() : new float[0];
          bool changed = false;
          for (int i = 0; i < Bands.Length; i++)
          {
            EQData band = Tick(Bands[i], LevelOf(levels, i));
            if (band.Value != Bands[i].Value || band.Falloff != Bands[i].Falloff)
              changed = true;
            // EQData is a struct, so the changed copy is written back.
            Bands[i] = band;
          }
          if (changed)
            Invalidate();
        }
      }
      catch
      {
        // must catch exception due to closing problems
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      GUIBase.ResetWindowTimeout(); // MPD2 Wakeup
    }

    protected override void OnParentVisibleChanged(EventArgs e)
    {
      base.OnParentVisibleChanged(e);
      // The timer runs only while the parent window is shown.
      if (Parent.Visible)
      {
        StartThread();
      }
      else
      {
        StopThread();
      }
    }
  }
}
