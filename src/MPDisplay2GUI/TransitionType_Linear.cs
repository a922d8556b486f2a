using System.Collections.Generic;

namespace MPDisplay2.MPDisplay2GUI
{
  public class TransitionType_Linear : TransitionType_UserDefined
  {
    /// <summary>
    /// Moves at a constant speed, reaching the destination at the transition time.
    /// </summary>
    public TransitionType_Linear(int iTransitionTime)
    {
      IList<TransitionElement> transitionList = new List<TransitionElement>();

      transitionList.Add(new TransitionElement(100, 100, InterpolationMethod.Linear));

      setup(transitionList, iTransitionTime);
    }
  }
}
