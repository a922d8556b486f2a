/*
 * Supports float values for IManagedType: reports the type, copies by unboxing and reboxing, and
 * interpolates between start and end at a percentage.
 */
using System;
using MediaPortal.GUI.Library;

namespace MPDisplay2.MPDisplay2GUI
{
  class ManagedType_Float : IManagedType
  {
    public Type getManagedType()
    {
      return typeof(float);
    }

    public object copy(object o)
    {
      return (float)o;
    }

    public object getIntermediateValue(object start, object end, double dPercentage)
    {
      return (float)Utility.interpolate((float)start, (float)end, dPercentage);
    }
  }
}
