// Stand-in for the host's audio visualisation: the spectrum of what plays, as levels from 0 to 1
// that the stand-in host's spectrum command sets.
using MediaPortal.Player;

namespace MediaPortal.Visualization
{
  public static class Spectrum
  {
    private static float[] levels = new float[0];

    /// <summary>The current levels, low frequencies first; none while nothing plays.</summary>
    public static float[] GetLevels()
    {
      return g_Player.Playing ? (float[])levels.Clone() : new float[0];
    }

    internal static void SetLevels(float[] newLevels)
    {
      levels = newLevels;
    }
  }
}
