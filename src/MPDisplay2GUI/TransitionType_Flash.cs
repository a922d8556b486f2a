/*
 * Builds a flashing curve from user-defined elements. The timeline, from 0 to 100, is cut into one
 * chunk per flash, and each chunk eases up to 100 at its middle and back to 0 at its end. With 2
 * flashes of 300 ms, peaks fall at 25 and 75 and lows at 50 and 100, over 600 ms.
 */
using System.Collections.Generic;

namespace MPDisplay2.MPDisplay2GUI
{
    /// <summary>
    /// Generate a flashing transition.
    /// </summary>
    public class TransitionType_Flash : TransitionType_UserDefined
    {
		public TransitionType_Flash( int iNumberOfFlashes, int iFlashTime)
		{
            double dChunk = 100.0 / iNumberOfFlashes;
            IList< TransitionElement > listElements = new List<TransitionElement> ();
            for (int i = 0; i < iNumberOfFlashes; i++)
            {
                double dStart = i * dChunk;
                double dEnd = dStart + dChunk;
     
                double dPeakStart = (dStart + dEnd) / 2.0;

                listElements.Add (new TransitionElement (dPeakStart, 100, InterpolationMethod.EaseInEaseOut));
                listElements.Add (new TransitionElement (dEnd, 0, InterpolationMethod.EaseInEaseOut));

            }
            setup (listElements, iFlashTime*iNumberOfFlashes);
		}
	}
}
