/*
 * Lets transitions animate double properties: copy unboxes and reboxes the value, and an
 * intermediate value is a linear blend of start and end by the given fraction.
 */
using System;

namespace MPDisplay2.MPDisplay2GUI
{
    class ManagedType_Double : IManagedType
    {
        #region IManagedType interface
        public Type getManagedType()
        {
            return typeof(double);
        }

        public object copy (object o)
        {
            return (double)o;
        }

        public object getIntermediateValue(object start, object end, double dPercentage)
        {
            return Utility.interpolate((double)start, (double)end, dPercentage);
        }
        #endregion
    }
}
