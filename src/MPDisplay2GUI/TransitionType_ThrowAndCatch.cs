using System.Collections.Generic;

namespace MPDisplay2.MPDisplay2GUI
{
  public class TransitionType_ThrowAndCatch : TransitionType_UserDefined
  {
    /// <summary>
    /// Thrown out to the destination by half time, decelerating, and caught back at the start,
    /// accelerating, so the animated values end where they began.
    /// </summary>
    public TransitionType_ThrowAndCatch(int iTransitionTime)
    {
      IList<TransitionElement> transitionList = new List<TransitionElement>();

      transitionList.Add(new TransitionElement(50, 100, InterpolationMethod.Deceleration));
      transitionList.Add(new TransitionElement(100, 0, InterpolationMethod.Accleration));

      setup(transitionList, iTransitionTime);
    }
  }
}
