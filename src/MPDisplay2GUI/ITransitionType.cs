/*
 * Maps elapsed milliseconds to a progress fraction and a completion flag.
 */
namespace MPDisplay2.MPDisplay2GUI
{
	public interface ITransitionType
	{
		void onTimer (int iTime, out double dPercentage, out bool bCompleted);
	}
}
