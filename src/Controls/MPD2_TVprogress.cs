/*
 * Draws a three-layer TV progress bar (timeshift, recording and live) under an optional overlay
 * image, and lets a drag on it seek the player. Images come first from the TVProgress section of
 * the default skin's GlobalSettings.xml. LoadSettings can then replace them and set size and
 * position from a named section of another skin file. LoadSettings and a visible parent start a
 * 500 ms thread-pool timer whose callback marshals DrawProgress onto the UI thread, where three
 * percentage properties and the stream duration are copied into fields. OnPaint turns the
 * percentages into bar widths, while the mouse handlers share ProX and ProSeek to step the seek
 * position one unit per move.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using MediaPortal.Player;
using MediaPortal.GUI.Library;
using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2.Controls
{
  public class MPD2_TVprogress : Control
  {
    private IContainer components = null;
    /// <summary>
    /// Each image flag is set only when its file exists; OnPaint draws a layer only when its flag
    /// is set.
    /// </summary>
    private bool HasOverlayImg = false;
    private bool HasBARimgTimeShif = false;
    private bool HasBARimgLive = false;
    private bool HasBARimgProgram = false;
    private Image OVERLAY;
    private Image BARTimeShift;
    private Image BARProgram;
    private Image BARLive;
    /// <summary>
    /// Upper limit for drag seeking, taken from the truncated player duration on each tick while
    /// playing.
    /// </summary>
    private int maximum = 100;
    private int provalue = 0;
    /// <summary>
    /// Read each tick from #TV.Record.percent1, percent2 and percent3; OnPaint takes each as a
    /// share of 100 of the control width.
    /// </summary>
    private int percent1 = 0;
    private int percent2 = 0;
    private int percent3 = 100;
    /// <summary>
    /// Null while not polling; the null checks in StartThread and StopThread keep at most one timer
    /// alive.
    /// </summary>
    private System.Threading.Timer timer = null;

    // Mouse seek-bar
    private bool proMouseDown;
    /// <summary>
    /// X of the pointer at the last step; the next step needs the pointer to pass it.
    /// </summary>
    private int ProX;
    /// <summary>
    /// Seek position moved by the drag; it is cleared when playback starts and set from the played
    /// position on mouse down.
    /// </summary>
    private int ProSeek;

    public MPD2_TVprogress()
    {
      // User painting with double buffering and a transparent back colour lets the images be drawn
      // over the parent without flicker.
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
    private void LoadDefault()
    {
      // Subscribes to a static player event; Dispose removes it with a new delegate for the same
      // method, which delegate equality matches.
      MediaPortal.Player.g_Player.PlayBackStarted += new g_Player.StartedHandler(g_Player_PlayBackStarted);

      // Fallback images from the TVProgress section; an image whose file is missing keeps its flag
      // false, so that layer is not drawn.
      MPD2XmlReadWrite xmlSkin = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml");
      try
      {
        string OPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString("TVProgress", "OverlayImage", "");
        string PPathTimeshift = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString("TVProgress", "ProgressImageTimeshift", "");
        string PPathProgram = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString("TVProgress", "ProgressImageProgram", "");
        string PPathLive = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString("TVProgress", "ProgressImageLive", "");

        if (System.IO.File.Exists(OPath))
        {
          HasOverlayImg = true;
          OVERLAY = Image.FromFile(OPath);
        }

        if (System.IO.File.Exists(PPathTimeshift))
        {
          HasBARimgTimeShif = true;
          BARTimeShift = Image.FromFile(PPathTimeshift);
        }

        if (System.IO.File.Exists(PPathProgram))
        {
          HasBARimgProgram = true;
          BARProgram = Image.FromFile(PPathProgram);
        }

        if (System.IO.File.Exists(PPathLive))
        {
          HasBARimgLive = true;
          BARLive = Image.FromFile(PPathLive);
        }
      }
      finally
      {
        if (xmlSkin != null)
          xmlSkin.Dispose();
      }
    }

    void g_Player_PlayBackStarted(g_Player.MediaType type, string filename)
    {
      // A new stream starts the drag position at zero.
      ProSeek = 0;
    }

    /// <summary>
    /// Loads section ctrlName of skinXml. Each image found replaces the current one, which is
    /// disposed first, and images not found keep the fallback. Width, Height, PosX and PosY each
    /// default to 50 when absent. The control then repaints and starts polling; a repeated call
    /// does not add a second timer.
    /// </summary>
    public void LoadSettings(string skinXml, string ctrlName)
    {
      MPD2XmlReadWrite xmlSkin = new MPD2XmlReadWrite(MPD2Utils.PathSkin + skinXml);
      try
      {
        string OPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString(ctrlName, "OverlayImage", "");
        string PPathTimeshift = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString(ctrlName, "ProgressImageTimeshift", "");
        string PPathProgram = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString(ctrlName, "ProgressImageProgram", "");
        string PPathLive = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString(ctrlName, "ProgressImageLive", "");

        if (System.IO.File.Exists(OPath))
        {
          HasOverlayImg = true;
          if (OVERLAY != null) OVERLAY.Dispose();
          OVERLAY = Image.FromFile(OPath);
        }

        if (System.IO.File.Exists(PPathTimeshift))
        {
          HasBARimgTimeShif = true;
          if (BARTimeShift != null) BARTimeShift.Dispose();
          BARTimeShift = Image.FromFile(PPathTimeshift);
        }

        if (System.IO.File.Exists(PPathProgram))
        {
          HasBARimgProgram = true;
          if (BARProgram != null) BARProgram.Dispose();
          BARProgram = Image.FromFile(PPathProgram);
        }

        if (System.IO.File.Exists(PPathLive))
        {
          HasBARimgLive = true;
          if (BARLive != null) BARLive.Dispose();
          BARLive = Image.FromFile(PPathLive);
        }

        Size = new Size(xmlSkin.GetValueAsInt(ctrlName, "Width", 50), xmlSkin.GetValueAsInt(ctrlName, "Height", 50));
        Location = new Point(xmlSkin.GetValueAsInt(ctrlName, "PosX", 50), xmlSkin.GetValueAsInt(ctrlName, "PosY", 50));

        Invalidate();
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

      Rectangle rect = ClientRectangle;

      // Layers are painted in order live, program, timeshift, each from the left edge, so a later
      // bar covers an earlier one where they overlap; the overlay is drawn last over all. For
      // example, width 200 and percent3 80 give a live bar 160 px wide.
      if (HasBARimgLive)
      {
        int g = rect.Width * percent3 / 100;
        Rectangle rectGreen = new Rectangle(rect.X, rect.Y, g, rect.Height);
        e.Graphics.DrawImage(BARLive, rectGreen);
      }

      if (HasBARimgProgram)
      {
        int b = rect.Width * percent2 / 100;
        Rectangle rectBlue = new Rectangle(rect.X, rect.Y, b, rect.Height);
        e.Graphics.DrawImage(BARProgram, rectBlue);
      }

      if (HasBARimgTimeShif)
      {
        int r = rect.Width * percent1 / 100;
        Rectangle rectRed = new Rectangle(rect.X, rect.Y, r, rect.Height);
        e.Graphics.DrawImage(BARTimeShift, rectRed);
      }

      if (HasOverlayImg)
      {
        e.Graphics.DrawImage(OVERLAY, ClientRectangle);
      }
    }
    private int GetValue(int value)
    {
      if (value > 0)
      {
        int newvalue = maximum > 0 ? ClientRectangle.Width * value / maximum : 1;
        if (provalue >= maximum && maximum > 0)
        {
          return ClientRectangle.Width;
        }
        else
        {
          return newvalue;
        }
      }
      else
      {
        return 0;
      }
    }
    private void StartThread()
    {
      // The first tick comes after 500 ms, then every 500 ms on a thread-pool thread.
      if (timer == null)
      {
        timer = new System.Threading.Timer(new TimerCallback(UpdateProgress), null, 500, 500);
      }
    }
    private void StopThread()
    {
      if (timer != null)
      {
        // Clears the drag position and repaints before the timer is dropped; the three percentages
        // keep their values.
        provalue = 0;
        Invalidate();
        timer.Dispose();
        timer = null;
      }
    }
    private void UpdateProgress(object state)
    {
      // Skips the update while MediaPortal is stopping or the display's main thread is not
      // running.
      if (GUIGraphicsContext.CurrentState != GUIGraphicsContext.State.STOPPING && GUIBase.IsMainThreadRunning)
      {
        DrawProgress();
      }
    }
    private void DrawProgress()
    {
      // Timer ticks arrive off the UI thread. Invoke runs DrawProgress again on the UI thread, and
      // the tick waits until it finishes.
      if (InvokeRequired)
      {
        Invoke(new MethodInvoker(DrawProgress));
        return;
      }
      try
      {

        // Nothing updates while the parent is hidden.
        if (Parent.Visible)
        {
          if (g_Player.Playing && !g_Player.IsExternalPlayer)
          {
            // Supports: Timeshift, Record, Live

            // Timeshifting (Red-bar)
            // An empty or non-numeric property throws here; the catch below then leaves all three
            // percentages at their old values.
            percent1 = Convert.ToInt32(Convert.ToDouble(GUIPropertyManager.GetProperty("#TV.Record.percent1")));

            // Recording + Playing (Blue-bar)
            percent2 = Convert.ToInt32(Convert.ToDouble(GUIPropertyManager.GetProperty("#TV.Record.percent2")));

            // Live (Green-bar)
            percent3 = Convert.ToInt32(Convert.ToDouble(GUIPropertyManager.GetProperty("#TV.Record.percent3")));

            // Dragging seeks over the stream's whole length.
            maximum = (int)g_Player.Duration;
            Invalidate();
          }
          else if (!g_Player.Playing)
          {
            provalue = 0;
            // Stopped playback empties all three bars on the next paint.
            percent1 = percent2 = percent3 = 0;
            Invalidate();
          }
        }
      }
      catch
      {
        // must catch exception due to closing problems
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      // Only a playing stream starts a drag; otherwise the base handler is not called either.
      if (MediaPortal.Player.g_Player.Playing)
      {
        base.OnMouseDown(e);
        proMouseDown = true;
        ProX = e.X;
        // The drag goes on from the played position.
        ProSeek = (int)g_Player.CurrentPosition;
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (proMouseDown)
      {
        // Each move event steps one unit however far the pointer went. For example, ProSeek 100
        // and a move from X 40 to 60 seek to 101. Forward movement stops at maximum and backward
        // movement at 0, and a move with equal X does nothing.
        if (e.X > ProX)
        {
          if (ProSeek < maximum)
          {
            ProSeek++;
            g_Player.SeekAbsolute(ProSeek);
            provalue = ProSeek;
            ProX = e.X;
            Invalidate();
          }
        }
        else
        {
          if (e.X < ProX)
          {
            if (ProSeek > 0)
            {
              ProSeek--;
              g_Player.SeekAbsolute(ProSeek);
              provalue = ProSeek;
              ProX = e.X;
              Invalidate();
            }
          }
        }
      }
      GUIBase.ResetWindowTimeout(); // MPD2 Wakeup
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      // Releasing the button or leaving the control ends the drag, so later moves do not seek
      // until the next press.
      proMouseDown = false;
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      proMouseDown = false;
    }

    protected override void OnParentVisibleChanged(EventArgs e)
    {
      base.OnParentVisibleChanged(e);
      // Polling follows the parent's visibility: hiding the parent stops the timer, and showing it
      // starts the timer again.
      if (Parent.Visible == true)
      {
        StartThread();
      }
      else
      {
        StopThread();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      if (disposing)
      {
        // Stops polling before releasing the static event subscription and the four images.
        StopThread();
        MediaPortal.Player.g_Player.PlayBackStarted -= new g_Player.StartedHandler(g_Player_PlayBackStarted);
        if (OVERLAY != null) OVERLAY.Dispose();
        if (BARTimeShift != null) BARTimeShift.Dispose();
        if (BARProgram != null) BARProgram.Dispose();
        if (BARLive != null) BARLive.Dispose();
      }
      base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }
  }
}
