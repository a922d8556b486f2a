/*
 * Shows a borderless, topmost splash on a thread of its own with its own message loop. A timer
 * copies GUIBase.splashmsg into the label every 100 ms, so loading code only has to change that
 * string. ShowSplashScreen blocks until the form's Shown event, so the form exists on screen
 * before CloseSplashScreen can be called. CloseSplashScreen queues the close onto the splash
 * thread when it is called from another thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MPDisplay2.MPDisplay2GUI;

namespace MediaPortal.Plugins.MPDisplay2
{
  /// <summary>
  /// A small form, on a thread of its own, that shows GUIBase.splashmsg while GUIBase loads.
  /// </summary>
  public class SplashScreen : Form
  {
    private readonly Label message = new Label();
    private readonly System.Windows.Forms.Timer refresh = new System.Windows.Forms.Timer();
    private readonly ManualResetEvent shown = new ManualResetEvent(false);

    public SplashScreen()
    {
      FormBorderStyle = FormBorderStyle.None;
      StartPosition = FormStartPosition.CenterScreen;
      ShowInTaskbar = false;
      TopMost = true;
      BackColor = Color.Black;
      Size = new Size(400, 80);
      message.Dock = DockStyle.Fill;
      message.ForeColor = Color.Silver;
      message.TextAlign = ContentAlignment.MiddleCenter;
      message.Text = GUIBase.splashmsg;
      Controls.Add(message);
      refresh.Interval = 100;
      refresh.Tick += (sender, e) => message.Text = GUIBase.splashmsg;
      // The timer starts only once the form is showing, and the same event releases the thread
      // waiting in ShowSplashScreen.
      Shown += (sender, e) => { refresh.Start(); shown.Set(); };
    }

    /// <summary>Shows the splash screen and returns once it is on screen.</summary>
    public void ShowSplashScreen()
    {
      Thread thread = new Thread(() => Application.Run(this));
      thread.Name = "MPDisplay2 splash";
      // A background thread does not keep the process alive if the splash is never closed.
      thread.IsBackground = true;
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      // Blocks the caller until Shown has fired, so the form's handle exists and InvokeRequired
      // and BeginInvoke work in CloseSplashScreen.
      shown.WaitOne();
    }

    public void CloseSplashScreen()
    {
      // From any thread but the splash one, Close is queued on the splash thread's loop and this
      // call returns without waiting.
      if (InvokeRequired)
      {
        BeginInvoke(new MethodInvoker(Close));
        return;
      }
      refresh.Stop();
      Close();
    }
  }
}
