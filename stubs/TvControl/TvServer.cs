// Stand-in for the TV server: it answers the stand-in host's recording state.
public class TvServer
{
  public bool IsAnyCardRecording()
  {
    return MediaPortal.Host.Recording;
  }
}
