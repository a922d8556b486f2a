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
      return (int)o;
    }

    public object getIntermediateValue(object start, object end, double dPercentage)
    {
      return (int)Math.Round(Utility.interpolate((int)start, (int)end, dPercentage));
    }
  }
}
