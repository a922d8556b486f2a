/*
 * Builds a bounce transition from two elements, an accelerating one followed by a decelerating
 * one, and passes them with the total transition time to the inherited setup.
 */
using System.Collections.Generic;

namespace MPDisplay2.MPDisplay2GUI
{
  public class TransitionType_Bounce : TransitionType_UserDefined
  {
    /// <summary>
    /// Bouncing Effect.
    /// </summary>
    public TransitionType_Bounce(int iTransitionTime)
    {
      IList<TransitionElement> transitionList = new List<TransitionElement>();

      transitionList.Add(new TransitionElement(50, 100, InterpolationMethod.Accleration));
      transitionList.Add(new TransitionElement(100, 0, InterpolationMethod.Deceleration));

      setup(transitionList, iTransitionTime);
    }
  }
}
