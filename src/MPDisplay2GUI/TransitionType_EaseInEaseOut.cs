using System;

namespace MPDisplay2.MPDisplay2GUI
{
    /// <summary>
    /// This transition type starts slowly, speeds up to the middle and slows again towards the end
    /// time, when 100% is output.
    /// </summary>
    public class TransitionType_EaseInEaseOut : ITransitionType
    {
        private double m_dTransitionTime = 0;

		public TransitionType_EaseInEaseOut (int iTransitionTime)
		{
            if (iTransitionTime <= 0)
                throw new Exception ("Transition time must be greater than zero.");
            m_dTransitionTime = (double)iTransitionTime;
        }

		#region ITransitionType interface
		public void onTimer (int iTime, out double dPercentage, out bool bCompleted)
		{
            double x = (iTime / m_dTransitionTime);
            dPercentage = TransitionType_UserDefined.curve(x, InterpolationMethod.EaseInEaseOut);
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
