/*
 * Groups three integer fields, Value, Falloff and Speed, into one value type.
 */
using System.Drawing.Imaging;
using System.Windows.Forms;
using MediaPortal.GUI.Library;
using MPDisplay2.MPDisplay2GUI;
using MediaPortal.Util;


namespace MPDisplay2.Controls
{
  #region structs
  struct EQData
  {
    public int Value;
    public int Falloff;
    public int Speed;
  }
  #endregion
}
