using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using MediaPortal.Player;
using MediaPortal.GUI.Library;
using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2.Controls
{
  /// <summary>
  /// Volume bar: the progress image slides in from the left by the host's volume (0..100), under
  /// the overlay image. Pressing or dragging sets the volume from the touch point.
  /// </summary>
  public class MPD2_VolumeBar : Control
  {
    private bool HasOverlayImg = false;
    private bool HasBARimg = false;
    private Image BAR;
    private Image OVERLAY;
    private int provalue = 0;
    private System.Threading.Timer timer = null;

    // Mouse volume drag
    private bool proMouseDown;

    public MPD2_VolumeBar()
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
        if (OVERLAY != null) OVERLAY.Dispose();
        if (BAR != null) BAR.Dispose();
      }
      base.Dispose(disposing);
    }
    private void LoadDefault()
    {
      MPD2XmlReadWrite xmlSkin = new MPD2XmlReadWrite(MPD2Utils.PathSkin + "GlobalSettings.xml");
      try
      {
        string OPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString("VolumeBar", "OverlayImage", "");
        string PPath = MPD2Utils.PathSkinImages + xmlSkin.GetValueAsString("VolumeBar", "ProgressImage", "");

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
        if (xmlSkin != null)
          xmlSkin.Dispose();
      }
    }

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

        // Missing skin values fall back to a 50x50 control at 50,50.
        Size = new Size(xmlSkin.GetValueAsInt(ctrlName, "Width", 50), xmlSkin.GetValueAsInt(ctrlName, "Height", 50));
        Location = new Point(xmlSkin.GetValueAsInt(ctrlName, "PosX", 50), xmlSkin.GetValueAsInt(ctrlName, "PosY", 50));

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

      if (HasBARimg)
      {
        // The bar image is full width and shifted left, so only volume/100 of it shows; at 0 it
        // sits wholly off the control.
        e.Graphics.DrawImage(BAR, new Rectangle(-Width + GetValue(provalue), 0, Width, Height));
      }

      if (HasOverlayImg)
      {
        e.Graphics.DrawImage(OVERLAY, ClientRectangle);
      }
    }
    private int GetValue(int value)
    {
      // Example: width 200, volume 25 gives 50 pixels.
      return ClientRectangle.Width * Math.Max(0, Math.Min(100, value)) / 100;
    }
    private int VolumeAt(int x)
    {
      // The touch point's share of the width, clamped, since a drag can run past either end.
      return Math.Max(0, Math.Min(100, x * 100 / Width));
    }
    private void SetVolume(int value)
    {
      provalue = value;
      g_Player.Volume = value;
      Invalidate();
    }
    private void StartThread()
    {
      if (timer == null)
      {
        // The first read comes at once so the bar is right when the window shows, then one every
        // 500 ms on a thread-pool thread; ReadVolume marshals back to the UI thread.
        timer = new System.Threading.Timer(new TimerCallback(UpdateVolume), null, 0, 500);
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
    private void UpdateVolume(object state)
    {
      // Skips updates while MediaPortal is stopping or the main loop is down, to avoid invoking
      // into closing forms.
      if (GUIGraphicsContext.CurrentState != GUIGraphicsContext.State.STOPPING && GUIBase.IsMainThreadRunning)
      {
        ReadVolume();
      }
    }
    private void ReadVolume()
    {
      try
      {
        if (InvokeRequired)
        {
          Invoke(new MethodInvoker(ReadVolume));
          return;
        }
        if (Parent.Visible)
        {
          int volume = g_Player.Volume;
          if (volume != provalue)
          {
            provalue = volume;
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
      base.OnMouseDown(e);
      proMouseDown = true;
      SetVolume(VolumeAt(e.X));
      GUIBase.ResetWindowTimeout(); // MPD2 Wakeup
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (proMouseDown)
      {
        // Only a change is sent, so the host is not set again for every move within one step.
        int volume = VolumeAt(e.X);
        if (volume != provalue)
        {
          SetVolume(volume);
        }
        GUIBase.ResetWindowTimeout(); // MPD2 Wakeup
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      proMouseDown = false;
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      // Leaving the control ends the drag, so a later move without a press cannot set the volume.
      proMouseDown = false;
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
