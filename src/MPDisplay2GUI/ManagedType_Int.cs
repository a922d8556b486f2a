using System;

namespace MPDisplay2.MPDisplay2GUI
{
  /// <summary>
  /// Lets transitions animate int values, such as a control's Left, Top, Width and Height.
  /// </summary>
  class ManagedType_Int : IManagedType
  {
    public Type getManagedType()
    {
      return typeof(int);
    }

    public object copy(object o)
    {
      int i = (int)o;
      return i;
    }

    public object getIntermediateValue(object start, object end, double dPercentage)
    {
      int iStart = (int)start;
      int iEnd = (int)end;
      return (int)Math.Round(Utility.interpolate(iStart, iEnd, dPercentage));
    }
  }
}
