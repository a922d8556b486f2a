using System.Threading;
using System.Windows.Forms;
using MediaPortal.GUI.Library;
using MediaPortal.Plugins.MPDisplay2;
using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2
{
  /// <summary>
  /// The process plugin the host loads and starts. GUIBase runs on a UI thread of its own, since the
  /// host's thread must not block.
  /// </summary>
  public class MPD2Plugin : IPlugin
  {
    public static string Version = typeof(MPD2Plugin).Assembly.GetName().Version.ToString();
    public static SplashScreen splashscreen;

    private GUIBase gui;
    private Thread guiThread;

    public void Start()
    {
      MPD2Log.StartLogging();
      splashscreen = new SplashScreen();
      splashscreen.ShowSplashScreen();

      guiThread = new Thread(RunGUI);
      guiThread.Name = "MPDisplay2";
      guiThread.IsBackground = true;
      guiThread.SetApartmentState(ApartmentState.STA);
      guiThread.Start();
    }

    private void RunGUI()
    {
      gui = new GUIBase();
      Application.Run(gui);
    }

    public void Stop()
    {
      if (gui != null)
      {
        gui.StopGUIthread();
        gui.Invoke(new MethodInvoker(gui.Close));
        guiThread.Join();
      }
    }
  }
}
