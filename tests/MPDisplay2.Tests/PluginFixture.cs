using System;
using System.Collections.Generic;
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

    /// <summary>Presses a control as a touch does, at the given point.</summary>
    public static void Press(Control control, int x, int y)
    {
      OnUI(() => typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) }));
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

  /// <summary>Runs the test that stops the plugin after the others of its class.</summary>
  public class StopLastOrderer : ITestCaseOrderer
  {
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
    {
      return testCases.OrderBy(t => t.TestMethod.Method.Name == nameof(PluginTests.StopEndsTheGuiThread));
    }
  }
}
