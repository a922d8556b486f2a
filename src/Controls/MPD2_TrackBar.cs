/*
 * Draws a single progress image that fills from the left in proportion to the player's position,
 * with an optional overlay on top, and lets a drag on it seek. Default images come from the
 * TrackBar section of the default skin's GlobalSettings.xml; LoadSettings can replace them and set
 * size and position. A 500 ms thread-pool timer, started by LoadSettings or a visible parent,
 * marshals DrawProgress to the UI thread, where provalue and maximum are taken from the player.
 * OnPaint converts provalue to a pixel width through GetValue. The drag handlers step ProSeek and
 * write it back to provalue, so the bar follows the drag at once.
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
  public class MPD2_TrackBar : Control
  {
    private IContainer components = null;
    private bool HasOverlayImg = false;
    private bool HasBARimg = false;
    private Image BAR;
    private Image OVERLAY;
    /// <summary>
    /// Truncated player duration; GetValue divides by it and drag seeking stops at it.
    /// </summary>
    private int maximum = 100;
    /// <summary>
    /// Position shown by the bar, set from the player on ticks or from a drag.
    /// </summary>
    private int provalue = 0;
    private System.Threading.Timer timer = null;

    // Mouse seek-bar
    private bool proMouseDown;
    private int ProX;
    private int ProSeek;

    public MPD2_TrackBar()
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
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      if (disposing)
      {
        // Stops polling before releasing the static event subscription and both images.
        StopThread();
        MediaPortal.Player.g_Player.PlayBackStarted -= new g_Player.StartedHandler(g_Player_PlayBackStarted);
        if (OVERLAY != null) OVERLAY.Dispose();
        if (BAR != null) BAR.Dispose();
      }
      base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }
    private void LoadDefault()
    {
      // Subscribes to a static event; Dispose unsubscribes.
      MediaPortal.Player.g_Player.PlayBackStarted += new g_Player.StartedHandler(g_Player_PlayBackStarted);

      // Fallback images; one whose file is missing leaves its flag false and is not drawn.
      MPD2XmlReadWrite xmlSkin = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml");
      try
      {
        string OPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString("TrackBar", "OverlayImage", "");
        string PPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString("TrackBar", "ProgressImage", "");

        if (System.IO.File.Exists(OPath))
        {
          HasOverlayImg = true;
          OVERLAY = Image.FromFile(OPath);
        }

        if (System.IO.File.Exists(PPath))
        {
          HasBARimg = true;
          BAR = Image.FromFile(PPath);
        }        
      }
      finally
      {
        if(xmlSkin != null)
          xmlSkin.Dispose();
      }
    }

    void g_Player_PlayBackStarted(g_Player.MediaType type, string filename)
    {
      ProSeek = 0;
    }

    /// <summary>
    /// Loads section ctrlName of skinXml. Each image found replaces the old one, which is disposed
    /// first, and missing images keep the fallback. Size and position default to 50 each, then the
    /// control repaints and polling starts.
    /// </summary>
    public void LoadSettings(string skinXml, string ctrlName)
    {
      MPD2XmlReadWrite xmlSkin = new MPD2XmlReadWrite(MPD2Utils.PathSkin + skinXml);
      try
      {
        string OPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString(ctrlName, "OverlayImage", "");
        string PPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString(ctrlName, "ProgressImage", "");
        
        if (System.IO.File.Exists(OPath))
        {
          HasOverlayImg = true;
          if (OVERLAY != null) OVERLAY.Dispose();
          OVERLAY = Image.FromFile(OPath);
        }

        if (System.IO.File.Exists(PPath))
        {
          HasBARimg = true;
          if (BAR != null) BAR.Dispose();
          BAR = Image.FromFile(PPath);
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

      if (HasBARimg)
      {
        // The image is stretched to the full control size and slid left so only GetValue(provalue)
        // pixels show. For example, width 300, maximum 600 and provalue 150 give 75, so the image
        // starts at x -225 and its right 75 px cover 0 to 75.
        e.Graphics.DrawImage(BAR, new Rectangle(-Width + GetValue(provalue), 0, Width, Height));
      }

      if (HasOverlayImg)
      {
        e.Graphics.DrawImage(OVERLAY, ClientRectangle);
      }
    }
    /// <summary>
    /// Maps a position to pixels. Zero or less gives 0, provalue at or past a positive maximum
    /// gives the full width, and a maximum of 0 or less gives 1 px. Otherwise the result is
    /// width*value/maximum with integer division. The full-width test reads provalue, not the
    /// argument.
    /// </summary>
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
      if (timer == null)
      {
        // The first tick comes after 500 ms, then every 500 ms on a thread-pool thread; the null
        // check keeps a single timer.
        timer = new System.Threading.Timer(new TimerCallback(UpdateProgress), null, 500, 500);
      }
    }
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
    private void UpdateProgress(object state)
    {
      // Ticks are ignored while MediaPortal is stopping or the display's main thread is down.
      if (GUIGraphicsContext.CurrentState != GUIGraphicsContext.State.STOPPING && GUIBase.IsMainThreadRunning)
      {
        DrawProgress();
      }
    }
    private void DrawProgress()
    {
      if (InvokeRequired)
      {
        // Runs the update on the UI thread; the tick waits for it to finish.
        Invoke(new MethodInvoker(DrawProgress));
        return;
      }
      try
      {
        if (Parent.Visible)
        {
          if (MediaPortal.Player.g_Player.Playing)
          {
            // An external player leaves the bar unchanged.
            if (!MediaPortal.Player.g_Player.IsExternalPlayer)
            {
              maximum = (int)MediaPortal.Player.g_Player.Duration;
              // maximum is updated first, but the position is taken only once both position and
              // duration pass 0.1, so right after a start the bar keeps its earlier value.
              if (MediaPortal.Player.g_Player.CurrentPosition > 0.1 && MediaPortal.Player.g_Player.Duration > 0.1)
              {
                provalue = (int)MediaPortal.Player.g_Player.CurrentPosition;
                Invalidate();
              }
            }
          }
          else
          {
            // Stopped playback empties the bar.
            provalue = 0;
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
      if (MediaPortal.Player.g_Player.Playing)
      {
        base.OnMouseDown(e);
        proMouseDown = true;
        ProX = e.X;
        // The drag goes on from the position the bar shows.
        ProSeek = provalue;
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (proMouseDown)
      {
        // One unit per move event, whatever the distance: ProSeek 100 and a move from X 40 to 60
        // seek to 101. Forward movement stops at maximum and backward movement at 0.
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
      // Releasing the button or leaving the control ends the drag.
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
      // Polling follows the parent's visibility.
      if (Parent.Visible == true)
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
