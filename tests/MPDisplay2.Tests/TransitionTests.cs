/*
 * Tests the transition curves by calling onTimer directly with chosen elapsed times, without a
 * running timer. One test then runs a TransitionChain for real on its own timing, using a Target
 * whose setters log the order in which they are called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MPDisplay2.MPDisplay2GUI;
using Xunit;

namespace MPDisplay2.Tests
{
  public class TransitionTests
  {
    /// <summary>
    /// Gives the curve's value for the given elapsed milliseconds and reports through completed
    /// whether the transition is over.
    /// </summary>
    private static double At(ITransitionType type, int time, out bool completed)
    {
      double percentage;
      type.onTimer(time, out percentage, out completed);
      return percentage;
    }

    [Fact]
    public void CurvesStartAtTheStartAndEndAtTheDestination()
    {
      bool completed;
      foreach (ITransitionType type in new ITransitionType[] { new TransitionType_Linear(200), new TransitionType_EaseInEaseOut(200), new TransitionType_Deceleration(200) })
      {
        Assert.Equal(0, At(type, 0, out completed), 6);
        Assert.False(completed);
        Assert.InRange(At(type, 100, out completed), 0.25, 0.75);
        Assert.Equal(1, At(type, 200, out completed), 6);
        Assert.True(completed);
      }
      Assert.Equal(0.5, At(new TransitionType_Linear(200), 100, out completed), 6);
      Assert.Equal(0.5, At(new TransitionType_EaseInEaseOut(200), 100, out completed), 6);
      // At 40 of 200 ms the ease-in-ease-out curve is still starting slowly, so it must be behind
      // the straight line.
      Assert.True(At(new TransitionType_EaseInEaseOut(200), 40, out completed) < At(new TransitionType_Linear(200), 40, out completed));
    }

    [Fact]
    public void UserDefinedWalksItsElements()
    {
      bool completed;
      var elements = new List<TransitionElement>
      {
        new TransitionElement(25, 50, InterpolationMethod.Linear),
        new TransitionElement(100, 80, InterpolationMethod.Linear)
      };
      var type = new TransitionType_UserDefined();
      type.setup(elements, 1000);
      // The elements reach 0.5 at 25% of the time and 0.8 at 100%. At 100 of 1000 ms, 10/25 × 0.5
      // gives 0.2.
      Assert.Equal(0.2, At(type, 100, out completed), 6);
      Assert.Equal(0.5, At(type, 250, out completed), 6);
      // At 625 ms the curve is (62.5 − 25)/75, halfway along the second element, so the value is
      // 0.5 + 0.5 × 0.3 = 0.65.
      Assert.Equal(0.65, At(type, 625, out completed), 6);
      Assert.False(completed);
      // A time past the end stays at the last element's 0.8 and reports the transition as
      // completed.
      Assert.Equal(0.8, At(type, 1200, out completed), 6);
      Assert.True(completed);
    }

    [Fact]
    public void BounceThrowAndCatchAndFlashPeakThenReturnToTheStart()
    {
      bool completed;
      foreach (ITransitionType type in new ITransitionType[] { new TransitionType_Bounce(200), new TransitionType_ThrowAndCatch(200) })
      {
        Assert.Equal(1, At(type, 100, out completed), 6);
        Assert.Equal(0, At(type, 200, out completed), 6);
        Assert.True(completed);
      }
      // Acceleration is behind the straight line at a quarter, deceleration ahead of it.
      Assert.True(At(new TransitionType_Bounce(200), 50, out completed) < 0.5);
      Assert.True(At(new TransitionType_ThrowAndCatch(200), 50, out completed) > 0.5);

      // With the arguments 2 and 100, the value peaks at 50 and 150 ms, drops to 0 at 100 and 200
      // ms, and completes at 200 ms.
      var flash = new TransitionType_Flash(2, 100);
      Assert.Equal(1, At(flash, 50, out completed), 6);
      Assert.Equal(0, At(flash, 100, out completed), 6);
      Assert.Equal(1, At(flash, 150, out completed), 6);
      Assert.Equal(0, At(flash, 200, out completed), 6);
      Assert.True(completed);
    }

    public class Target
    {
      public readonly List<string> Sets = new List<string>();
      private double a, b;
      /// <summary>
      /// Each set is logged under a lock, because the chain runs apart from the test thread and the
      /// log is read only after it finishes.
      /// </summary>
      public double A { get { return a; } set { a = value; lock (Sets) Sets.Add("A"); } }
      public double B { get { return b; } set { b = value; lock (Sets) Sets.Add("B"); } }
    }

    [Fact]
    public void ChainRunsItsTransitionsOneAfterAnother()
    {
      var target = new Target();
      var first = new Transition(new TransitionType_Linear(100));
      first.add(target, "A", 10.0);
      var second = new Transition(new TransitionType_Linear(100));
      second.add(target, "B", 20.0);
      var done = new ManualResetEvent(false);
      // This handler is added before the chain is built, because building the chain alone starts
      // it.
      second.TransitionCompletedEvent += (s, e) => done.Set();

      new TransitionChain(first, second);

      Assert.True(done.WaitOne(5000));
      Assert.Equal(10.0, target.A);
      Assert.Equal(20.0, target.B);
      // The first set of B comes straight after the last set of A, so the second transition starts
      // only once the first is done, and the two never interleave.
      Assert.Equal(target.Sets.LastIndexOf("A") + 1, target.Sets.IndexOf("B"));
    }
  }
}
