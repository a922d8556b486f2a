/*
 * Holds static helpers shared by the display's windows and controls. Paths point into an
 * MPDisplay2 folder under MediaPortal's configuration directory, with the Default skin as the
 * base. Window and dialog helpers scan only the direct children of GUIBase.GUIBaseRef for exact
 * MPD2_Window or MPD2_Dialog types, while actions and MediaPortal window changes pass straight to
 * MediaPortal. The TV helpers call into TvControl.dll and TvPlugin.dll through MPD2DynaInvoke only
 * when the TV server is in use and the file exists. Brightness is set through a gamma ramp, and
 * two methods capture a control into a new bitmap that the caller must dispose.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using MPDisplay2.Controls;

namespace MPDisplay2.MPDisplay2GUI
{
  static class MPD2Utils
  {
    /// <summary>
    /// Holds the last device context made by SetScreenBrightness, which deletes it before
    /// returning, so the stored handle is no longer valid afterwards.
    /// </summary>
    public static IntPtr DisplayContext;
    public static int CurrentScreenBright;

    // Dll External Method Imports

    [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
    private static extern bool GetDeviceGammaRamp(IntPtr hdc, [MarshalAs(UnmanagedType.LPArray)] ushort[,] lpRamp);

    [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
    private static extern bool SetDeviceGammaRamp(IntPtr hdc, [MarshalAs(UnmanagedType.LPArray)] ushort[,] lpRamp);

    [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpIntData);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteDC(IntPtr hdc);

    [DllImport("user32")]
    private static extern int PrintWindow(IntPtr hWnd, IntPtr dc, uint flags);

    public static string PathConfig = MediaPortal.Configuration.Config.GetSubFolder(MediaPortal.Configuration.Config.Dir.Config, "MPDisplay2") + "\\";
    public static string PathSkin = MediaPortal.Configuration.Config.GetSubFolder(MediaPortal.Configuration.Config.Dir.Config, "MPDisplay2") + "\\Skin\\Default\\";  // Basic Fallback
    public static string PathSkinImages = MediaPortal.Configuration.Config.GetSubFolder(MediaPortal.Configuration.Config.Dir.Config, "MPDisplay2") + "\\Skin\\Default\\Images\\"; // Basic Fallback
    /// <summary>
    /// Read from the current MediaPortal skin once, when the static fields are initialized, like
    /// the paths above.
    /// </summary>
    public static string PathMPSkin = MediaPortal.GUI.Library.GUIGraphicsContext.Skin + "\\Media\\";
    /// <summary>
    /// Window IDs read by ShowPrevMPD2window, which opens the last entry without removing it.
    /// </summary>
    public static List<int> PrevWindowList = new List<int>();

    public static Rectangle GetRectangle(Control ctrl)
    {
      return new Rectangle(ctrl.Location, ctrl.Size);
    }

    public static void SendAction(MediaPortal.GUI.Library.Action.ActionType action)
    {
      MediaPortal.GUI.Library.GUIGraphicsContext.OnAction(new MediaPortal.GUI.Library.Action(action, 0, 0));
    }

    public static void SendAction(int action)
    {
      // Any int is passed on as an ActionType.
      MediaPortal.GUI.Library.GUIGraphicsContext.OnAction(new MediaPortal.GUI.Library.Action((MediaPortal.GUI.Library.Action.ActionType)action, 0, 0));
    }

    public static void GoToMPWindow(MediaPortal.GUI.Library.GUIWindow.Window mpwindow)
    {
      MediaPortal.GUI.Library.GUIWindowManager.ActivateWindow((int)mpwindow, true);
    }

    public static void GoToMPWindow(int mpwindow)
    {
      MediaPortal.GUI.Library.GUIWindowManager.ActivateWindow(mpwindow, true);
    }

    public static void ShowMPD2window(int winID)
    {
      // Only direct children of exact type MPD2_Window are checked. The first one with winID is
      // opened after the video and music flags are cleared, and an unknown ID does nothing.
      foreach (Control ctrl in GUIBase.GUIBaseRef.Controls)
      {
        if (ctrl.GetType() == typeof(MPD2_Window))
        {
          MPD2_Window mpd2win = ctrl as MPD2_Window;
          if (mpd2win.WindowID == winID)
          {
            GUIBase.IsVideoWindow = false;
            GUIBase.IsMusicWindow = false;
            mpd2win.WindowOpen();
            GUIBase.ResetWindowTimeout();
            break;
          }        
        }
      }
    }

    public static void ShowPrevMPD2window()
    {
      // An empty list does nothing; otherwise the window matching the last entry is opened with
      // WindowOpen(true).
      if (PrevWindowList.Count > 0)
      {
        foreach (Control ctrl in GUIBase.GUIBaseRef.Controls)
        {
          if (ctrl.GetType() == typeof(MPD2_Window))
          {
            MPD2_Window mpd2win = ctrl as MPD2_Window;
            if (mpd2win.WindowID == PrevWindowList.ElementAt(PrevWindowList.Count - 1))
            {
              GUIBase.IsVideoWindow = false;
              GUIBase.IsMusicWindow = false;
              mpd2win.WindowOpen(true);
              GUIBase.ResetWindowTimeout();
              break;
            }
          }
        }
      }
    }

    public static void ShowMPD2dialog(int diaID)
    {
      foreach (Control ctrl in GUIBase.GUIBaseRef.Controls)
      {
        if (ctrl.GetType() == typeof(MPD2_Dialog))
        {
          MPD2_Dialog mpd2dia = ctrl as MPD2_Dialog;
          if (mpd2dia.DialogID == diaID)
          {
            mpd2dia.DialogOpen();
            break;
          }
        }
      }
    }

    public static MPD2_Window GetWindowByID(int winID)
    {
      foreach (Control ctrl in GUIBase.GUIBaseRef.Controls)
      {
        if (ctrl.GetType() == typeof(MPD2_Window))
        {
          MPD2_Window mpd2win = ctrl as MPD2_Window;
          if (mpd2win.WindowID == winID)
            return mpd2win;
        }
      }
      return null;
    }

    public static MPD2_Window GetCurretWindow()
    {
      foreach (Control ctrl in GUIBase.GUIBaseRef.Controls)
      {
        if (ctrl.GetType() == typeof(MPD2_Window))
        {
          MPD2_Window mpd2win = ctrl as MPD2_Window;
          // Returns the first visible window in child order, or null if none is visible.
          if (mpd2win.Visible)
            return mpd2win;
        }
      }
      return null;
    }

    public static bool IsCaptureCardRecording()
    {
      bool RecordingCheck = false;
      // Stays false unless the TV server is in use and TvControl.dll exists; otherwise
      // TvServer.IsAnyCardRecording is called through MPD2DynaInvoke and its result cast to bool.
      if (MediaPortal.Util.Utils.UsingTvServer && File.Exists(MediaPortal.Configuration.Config.GetFolder(MediaPortal.Configuration.Config.Dir.Base) + "\\TvControl.dll"))
        RecordingCheck = (bool)MPD2DynaInvoke.InvokeMethod(MediaPortal.Configuration.Config.GetFolder(MediaPortal.Configuration.Config.Dir.Base) + "\\TvControl.dll", "TvServer", "IsAnyCardRecording", null);

      return RecordingCheck;
    }

    public static void UpdateTVinfo()
    {
      string MPTVpath = MediaPortal.Configuration.Config.GetFolder(MediaPortal.Configuration.Config.Dir.Plugins) + @"\Windows\TvPlugin.dll";
      // Does nothing without the TV server or TvPlugin.dll; otherwise
      // TVHome.UpdateProgressPercentageBar is called through MPD2DynaInvoke.
      if (MediaPortal.Util.Utils.UsingTvServer && File.Exists(MPTVpath))
        MPD2DynaInvoke.InvokeMethod(MPTVpath, "TVHome", "UpdateProgressPercentageBar", null);
    }

	public static void SetScreenBrightness(int brightness)
    {
      try
      {
        // Brightness 100 maps to 128, giving a ramp of i*256 whose top entry is 65280. Brightness
        // 50 gives 64 and i*192, a dimmer curve. Values over 100 are clipped at 65535: 150 gives
        // i*320, capped from i 205 on.
        int brightLevel = brightness * 128 / 100;
        // Stores the percentage passed in, which ScreenBrightness compares with its settings.
        CurrentScreenBright = brightness;
        // A new device context is created for the configured screen on every call and deleted
        // after the ramp is set.
        DisplayContext = CreateDC(GUIBase.ScreenName, null, null, IntPtr.Zero);
        // Three rows of 256 entries, for red, green and blue, all filled with the same curve.
        ushort[,] gammaArray = new ushort[3, 256];
        for (int i = 0; i < 256; i++)
        {
          int rampValue = i * (brightLevel + 128);
          if (rampValue > 65535)
            rampValue = 65535;
          gammaArray[0, i] = gammaArray[1, i] = gammaArray[2, i] = (ushort)rampValue;
        }
        SetDeviceGammaRamp(DisplayContext, gammaArray);
        DeleteDC(DisplayContext);
      }
      catch (Exception e)
      {
        MediaPortal.GUI.Library.Log.Error("MPTouchV2: Set Screen Brightness (Error Code: " + e.ToString() + ", " + e.Message + ")");
      }
    }

    public static Bitmap GetWindowImage(Control ctrl)
    {
      try
      {
        // PrintWindow with flags 0 paints the window into the bitmap's device context. The
        // Graphics is freed before the bitmap is returned, and any exception yields null.
        Bitmap image = new Bitmap(ctrl.Width, ctrl.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        Graphics g = Graphics.FromImage(image);
        IntPtr hdc = g.GetHdc();
        PrintWindow(ctrl.Handle, hdc, 0);
        g.ReleaseHdc();
        g.Dispose();
        return image;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Disposes what a control has just stopped painting. Off the UI thread the dispose is queued
    /// there, so a paint under way finishes first; a control without a handle paints nothing, so
    /// it is disposed at once.
    /// </summary>
    public static void DisposeOnUIThread(Control owner, IDisposable replaced)
    {
      if (replaced == null)
        return;
      if (owner.InvokeRequired && owner.IsHandleCreated)
        owner.BeginInvoke(new MethodInvoker(replaced.Dispose));
      else
        replaced.Dispose();
    }

    public static Image GetAnimationImage(Control ctrl)
    {
      // slower with high cpu load but works on every skin
      if (ctrl != null)
      {
        Bitmap bmp = new Bitmap(ctrl.Width, ctrl.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        // Visible is forced on for DrawToBitmap and then off, so the control ends hidden whatever
        // its state before; the caller owns the bitmap.
        ctrl.Visible = true;
        ctrl.DrawToBitmap(bmp, ctrl.ClientRectangle);
        ctrl.Visible = false;
        return bmp;
      }
      else
      {
        return null;
      }
    }
  }
}
