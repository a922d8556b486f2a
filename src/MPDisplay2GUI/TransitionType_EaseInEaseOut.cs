using System.Collections.Generic;

namespace MPDisplay2.MPDisplay2GUI
{
  public class TransitionType_EaseInEaseOut : TransitionType_UserDefined
  {
    /// <summary>
    /// Starts slowly, speeds up to the middle and slows again towards the transition time,
    /// when the destination is reached.
    /// </summary>
    public TransitionType_EaseInEaseOut(int iTransitionTime)
    {
      IList<TransitionElement> transitionList = new List<TransitionElement>();

      transitionList.Add(new TransitionElement(100, 100, InterpolationMethod.EaseInEaseOut));

      setup(transitionList, iTransitionTime);
    }
  }
}
