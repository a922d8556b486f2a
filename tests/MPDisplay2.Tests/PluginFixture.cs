using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MediaPortal;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MPDisplay2.Controls;
using MPDisplay2.MPDisplay2GUI;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using ActionType = MediaPortal.GUI.Library.Action.ActionType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MPDisplay2.Tests
{
  /// <summary>
  /// Sets the host's folders as the stand-in host does (the shipped configuration copied beside the
  /// tests, a log and plugins folder of their own) and starts the plugin through IPlugin.
  /// </summary>
  public class PluginFixture
  {
    public readonly IPlugin Plugin = new MPD2Plugin();
    public readonly Thread GuiThread;

    public PluginFixture()
    {
      string home = Path.Combine(Path.GetTempPath(), "mpdisplay2-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);
      Config.SetFolder(Config.Dir.Base, AppDomain.CurrentDomain.BaseDirectory);
      Config.SetFolder(Config.Dir.Config, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config"));
      Config.SetFolder(Config.Dir.Log, Path.Combine(home, "Log"));
      Config.SetFolder(Config.Dir.Plugins, Path.Combine(home, "Plugins"));
      Host.Prepare();
      // Mono sends the control under a resting pointer a mouse move when its window shows, and a
      // move restarts the plugin's window timeout: the pointer rests in a corner no control covers.
      Cursor.Position = new Point(Screen.PrimaryScreen.Bounds.Right - 1, Screen.PrimaryScreen.Bounds.Bottom - 1);
      Plugin.Start();
      WaitFor(() => GUIBase.GUIBaseRef != null && GUIBase.GUIBaseRef.IsHandleCreated);
      GuiThread = OnUI(() => Thread.CurrentThread);
      WaitForWindow(0);
    }

    public static T OnUI<T>(Func<T> work)
    {
      return (T)GUIBase.GUIBaseRef.Invoke(work);
    }

    public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
    {
      DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
      while (!condition())
      {
        if (DateTime.Now > end)
          throw new TimeoutException("condition not met in " + milliseconds + " ms");
        Thread.Sleep(50);
      }
    }

    /// <summary>Waits until the window is the one on screen and no switch is running.</summary>
    public static void WaitForWindow(int windowId)
    {
      WaitFor(() => OnUI(() => !GUIBase.IsWindowAnimating && MPD2Utils.GetCurretWindow() != null &&
                               MPD2Utils.GetCurretWindow().WindowID == windowId));
    }

    public static Control SkinControl(int windowId, string name)
    {
      return OnUI(() => MPD2Utils.GetWindowByID(windowId).Controls[name]);
    }

    /// <summary>Presses a control as a touch does, at the given point, or moves over it with "OnMouseMove".</summary>
    public static void Press(Control control, int x, int y, string handler = "OnMouseDown")
    {
      OnUI(() => typeof(Control).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) }));
    }

    /// <summary>Runs the work, which sees the list as it fills, and returns the actions the plugin sent the host meanwhile.</summary>
    public static List<ActionType> ActionsDuring(System.Action<List<ActionType>> work)
    {
      var actions = new List<ActionType>();
      OnActionHandler record = a => actions.Add(a.wID);
      GUIGraphicsContext.OnNewAction += record;
      try
      {
        work(actions);
      }
      finally
      {
        GUIGraphicsContext.OnNewAction -= record;
      }
      return actions;
    }

    /// <summary>What the screen shows where a skin control lies in its window.</summary>
    public static Bitmap OnScreen(Control control)
    {
      Rectangle bounds = OnUI(() => control.Parent.RectangleToScreen(control.Bounds));
      var shot = new Bitmap(bounds.Width, bounds.Height);
      using (Graphics graphics = Graphics.FromImage(shot))
        graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
      return shot;
    }

    /// <summary>Whether the screen shows bright text pixels across the control, mid-height.</summary>
    public static bool HasText(Control control)
    {
      using (Bitmap shot = OnScreen(control))
        return Enumerable.Range(0, shot.Width).Any(x => shot.GetPixel(x, shot.Height / 2).GetBrightness() > 0.5f);
    }

    /// <summary>Waits until the screen over the control shows the colour at each fraction of its width, mid-height.</summary>
    public static void WaitForColours(Control control, params (double across, Color colour)[] expected)
    {
      WaitFor(() =>
      {
        using (Bitmap shot = OnScreen(control))
          return expected.All(e => Near(shot.GetPixel((int)(shot.Width * e.across), shot.Height / 2), e.colour));
      });
    }

    private static bool Near(Color a, Color b)
    {
      return Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B) < 40;
    }

    /// <summary>Brings host and plugin back to the home window with nothing playing.</summary>
    public static void Reset()
    {
      foreach (string command in new[] { "stop", "dialog close", "record off", "fullscreen off", "window 0" })
        Host.Execute(command);
      WaitFor(() => OnUI(() =>
      {
        if (!GUIBase.IsWindowAnimating && MPD2Utils.GetCurretWindow().WindowID != 0)
          MPD2Utils.ShowMPD2window(0);
        return !GUIBase.IsWindowAnimating && MPD2Utils.GetCurretWindow().WindowID == 0;
      }));
    }
  }

  /// <summary>
  /// Runs the test of the music window's first opening before the others of its class, and the
  /// test that stops the plugin after them.
  /// </summary>
  public class PluginTestOrderer : ITestCaseOrderer
  {
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
    {
      return testCases.OrderBy(t => t.TestMethod.Method.Name == nameof(PluginTests.ProgressBarShowsItsPropertyTheFirstTimeItsWindowOpens) ? 0
                                  : t.TestMethod.Method.Name == nameof(PluginTests.StopEndsTheGuiThread) ? 2 : 1);
    }
  }
}
