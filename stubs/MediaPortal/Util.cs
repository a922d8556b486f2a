// Stand-in for the host's utility classes.
using System.Linq;
using System.Net.NetworkInformation;

namespace MediaPortal.Util
{
  public class Utils
  {
    /// <summary>True when the TV server's client assembly is installed (the stand-in host checks at start).</summary>
    public static bool UsingTvServer { get; internal set; }
  }

  public class Win32API
  {
    /// <summary>True when one of this machine's network interfaces, other than loopback, is up.</summary>
    public static bool IsConnectedToInternet()
    {
      return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
        n.OperationalStatus == OperationalStatus.Up &&
        n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
        n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
    }
  }
}
