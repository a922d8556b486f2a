using System;

namespace MPDisplay2.MPDisplay2GUI
{
    /// <summary>
    /// This transition type starts off quickly and slows in inclination
    /// as it approaches the end time, when 100% is output.
    /// </summary>
    public class TransitionType_Deceleration : ITransitionType
    {
        private double m_dTransitionTime = 0;

		public TransitionType_Deceleration (int iTransitionTime)
		{
            // A zero time would divide by zero in onTimer.
            if (iTransitionTime <= 0)
                throw new Exception ("Transition time must be greater than zero.");
            m_dTransitionTime = iTransitionTime;
        }

		#region ITransitionType interface
		public void onTimer (int iTime, out double dPercentage, out bool bCompleted)
		{
            // With x the elapsed fraction, x(2-x) starts at slope 2 and flattens to 0 at the end.
            // For example, x = 0.5 gives 0.75. Once x reaches 1 the output is held at 1 and the
            // transition completes.
            double x = (iTime / m_dTransitionTime);
            dPercentage =  x * (2 - x);
            if (x >= 1)
            {
                dPercentage = 1;
                bCompleted = true;
            }
            else
                bCompleted = false;
        }
		#endregion
	}
}
