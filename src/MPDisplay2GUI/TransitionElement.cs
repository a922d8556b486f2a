namespace MPDisplay2.MPDisplay2GUI
{
  /// <summary>
  /// One step of a user-defined transition: by EndTime (percent of the transition time) the value
  /// reaches EndValue (percent of the way to the destination), moving along InterpolationMethod.
  /// </summary>
  public class TransitionElement
  {
    public TransitionElement(double endTime, double endValue, InterpolationMethod interpolationMethod)
    {
      EndTime = endTime;
      EndValue = endValue;
      InterpolationMethod = interpolationMethod;
    }

    public double EndTime { get; set; }
    public double EndValue { get; set; }
    public InterpolationMethod InterpolationMethod { get; set; }
  }
}
