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
      // Unboxing and returning the float boxes it again, so the result is a separate object.
      float f = (float)o;
      return f;
    }

    public object getIntermediateValue(object start, object end, double dPercentage)
    {
      // Both arguments must be boxed floats, or the cast throws InvalidCastException.
      float intermediateStart = (float)start;
      float intermediateEnd = (float)end;

      return (float)Utility.interpolate(intermediateStart, intermediateEnd, dPercentage);
    }
  }
}
