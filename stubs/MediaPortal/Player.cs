// Stand-in for the host's player: what plays, a position that runs with the clock, the volume,
// and the playback events. The stand-in host's commands change it.
using System;
using MediaPortal.GUI.Library;

namespace MediaPortal.Player
{
  public class g_Player
  {
    public enum MediaType { Video, TV, Radio, Music, Recording, Unknown }

    public delegate void StartedHandler(MediaType type, string filename);
    public delegate void StoppedHandler(MediaType type, int stoptime, string filename);
    public delegate void EndedHandler(MediaType type, string filename);
    public delegate void TVChannelChangeHandler();

    public static event StartedHandler PlayBackStarted;
    public static event StoppedHandler PlayBackStopped;
    public static event EndedHandler PlayBackEnded;
    public static event TVChannelChangeHandler TVChannelChanged;

    private static readonly object sync = new object();
    private static string kind;
    private static string file;
    private static double duration;
    private static double seekPosition;
    private static DateTime seekTime;
    private static int volume = 50;

    public static bool Playing { get { return kind != null; } }
    public static bool IsMusic { get { return kind == "music" || kind == "cda"; } }
    public static bool IsCDA { get { return kind == "cda"; } }
    public static bool IsRadio { get { return kind == "radio"; } }
    public static bool IsVideo { get { return kind == "video" || kind == "dvd"; } }
    public static bool IsDVD { get { return kind == "dvd"; } }
    /// <summary>
    /// In this stub the DVD menu state is always false, whereas MediaPortal's player reports
    /// whether a DVD menu is showing.
    /// </summary>
    public static bool IsDVDMenu { get { return false; } }
    public static bool IsTV { get { return kind == "tv" || kind == "recording"; } }
    public static bool IsTVRecording { get { return kind == "recording"; } }
    public static bool IsTimeShifting { get { return kind == "tv"; } }
    /// <summary>
    /// In this stub the external player state is always false, whereas MediaPortal reports whether
    /// an external player is in use.
    /// </summary>
    public static bool IsExternalPlayer { get { return false; } }

    public static MediaType CurrentMediaType
    {
      get
      {
        switch (kind)
        {
          case "music": case "cda": return MediaType.Music;
          case "radio": return MediaType.Radio;
          case "video": case "dvd": return MediaType.Video;
          case "tv": return MediaType.TV;
          case "recording": return MediaType.Recording;
          default: return MediaType.Unknown;
        }
      }
    }

    public static double Duration { get { return Playing ? duration : 0; } }

    public static double CurrentPosition
    {
      get
      {
        lock (sync)
        {
          if (!Playing)
            return 0;
          // In this stub the position is not read from any stream: it is the last seek point plus
          // the wall-clock seconds since, capped at the duration.
          return Math.Min(duration, seekPosition + (DateTime.Now - seekTime).TotalSeconds);
        }
      }
    }

    public static void SeekAbsolute(double position)
    {
      Log.Call("SeekAbsolute " + position);
      lock (sync)
      {
        seekPosition = Math.Max(0, Math.Min(duration, position));
        seekTime = DateTime.Now;
      }
    }

    /// <summary>The host's volume, 0 to 100.</summary>
    public static int Volume
    {
      get { return volume; }
      set
      {
        Log.Call("Volume " + value);
        SetVolume(value);
      }
    }

    internal static void SetVolume(int value)
    {
      volume = Math.Max(0, Math.Min(100, value));
    }

    internal static void Play(string mediaKind, string fileName, double seconds)
    {
      if (Playing)
        Stop();
      lock (sync)
      {
        kind = mediaKind;
        file = fileName;
        duration = seconds;
        seekPosition = 0;
        seekTime = DateTime.Now;
      }
      StartedHandler started = PlayBackStarted;
      if (started != null)
        started(CurrentMediaType, fileName);
    }

    internal static void Stop()
    {
      if (!Playing)
        return;
      MediaType type = CurrentMediaType;
      int position = (int)CurrentPosition;
      kind = null;
      StoppedHandler stopped = PlayBackStopped;
      if (stopped != null)
        stopped(type, position, file);
    }

    internal static void End()
    {
      if (!Playing)
        return;
      MediaType type = CurrentMediaType;
      kind = null;
      EndedHandler ended = PlayBackEnded;
      if (ended != null)
        ended(type, file);
    }

    internal static void ChangeChannel()
    {
      TVChannelChangeHandler changed = TVChannelChanged;
      if (changed != null)
        changed();
    }
  }
}
