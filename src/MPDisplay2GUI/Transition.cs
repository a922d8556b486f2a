using MediaPortal.GUI.Library;
using MediaPortal.Util;
using System.Windows.Forms;
using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2.MPDisplay2GUI
{   
}
