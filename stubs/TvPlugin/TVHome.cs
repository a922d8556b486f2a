// Stand-in for the host's TV plugin: it sets the TV progress properties from what the stand-in
// player plays: percent1 (time-shift) and percent2 (programme) are the share played, percent3
// (live) is full while TV plays.
using MediaPortal.GUI.Library;
using MediaPortal.Player;

public class TVHome
{
  public static void UpdateProgressPercentageBar()
  {
    double played = g_Player.Duration > 0 ? g_Player.CurrentPosition * 100 / g_Player.Duration : 0;
    GUIPropertyManager.SetProperty("#TV.Record.percent1", played.ToString("0"));
    GUIPropertyManager.SetProperty("#TV.Record.percent2", played.ToString("0"));
    GUIPropertyManager.SetProperty("#TV.Record.percent3", g_Player.IsTV ? "100" : "0");
  }
}
