using System;

namespace MPDisplay2.MPDisplay2GUI
{
    /// <summary>
    /// This transition type moves at a constant speed, reaching 100% at the end time.
    /// </summary>
    public class TransitionType_Linear : ITransitionType
    {
        private double m_dTransitionTime = 0;

		public TransitionType_Linear (int iTransitionTime)
		{
            if (iTransitionTime <= 0)
                throw new Exception ("Transition time must be greater than zero.");
            m_dTransitionTime = (double)iTransitionTime;
        }

		#region ITransitionType interface
		public void onTimer (int iTime, out double dPercentage, out bool bCompleted)
		{
            double x = (iTime / m_dTransitionTime);
            dPercentage = TransitionType_UserDefined.curve(x, InterpolationMethod.Linear);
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
