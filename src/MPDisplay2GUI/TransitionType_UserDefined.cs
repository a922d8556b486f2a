using System;
using System.Collections.Generic;

namespace MPDisplay2.MPDisplay2GUI
{
  /// <summary>
  /// A transition made of elements. From the end of the previous element (0, 0 at the start) to the
  /// end of the current one, the value is interpolated by the current element's method.
  /// </summary>
  public class TransitionType_UserDefined : ITransitionType
  {
    private IList<TransitionElement> m_Elements = null;
    private double m_dTransitionTime = 0;

    public TransitionType_UserDefined()
    {
    }

    public void setup(IList<TransitionElement> elements, int iTransitionTime)
    {
      if (iTransitionTime <= 0)
        throw new Exception("Transition time must be greater than zero.");
      m_Elements = elements;
      m_dTransitionTime = iTransitionTime;
    }

    public void onTimer(int iTime, out double dPercentage, out bool bCompleted)
    {
      double dTime = iTime * 100.0 / m_dTransitionTime;
      bCompleted = dTime >= 100;
      double dStartTime = 0;
      double dStartValue = 0;
      foreach (TransitionElement element in m_Elements)
      {
        if (dTime < element.EndTime)
        {
          double x = (dTime - dStartTime) / (element.EndTime - dStartTime);
          dPercentage = (dStartValue + (element.EndValue - dStartValue) * curve(x, element.InterpolationMethod)) / 100.0;
          return;
        }
        dStartTime = element.EndTime;
        dStartValue = element.EndValue;
      }
      dPercentage = dStartValue / 100.0;
    }

    /// <summary>Progress along one element, 0 to 1, for the elapsed fraction x of it.</summary>
    private static double curve(double x, InterpolationMethod method)
    {
      switch (method)
      {
        case InterpolationMethod.Accleration:
          return x * x;
        case InterpolationMethod.Deceleration:
          return x * (2 - x);
        case InterpolationMethod.EaseInEaseOut:
          return x < 0.5 ? 2 * x * x : 1 - 2 * (1 - x) * (1 - x);
        default:
          return x;
      }
    }
  }
}
