/*
 * Linear blend of start and end: 0.5 between 10 and 20 gives 15.
 */
namespace MPDisplay2.MPDisplay2GUI
{
    class Utility
    {
        public static double interpolate (double dStart, double dEnd, double dPercentage)
        {
			return dStart + ((dEnd - dStart)*dPercentage);
        }

       
    }
}
