using MediaPortal.GUI.Library;
using MediaPortal.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MPDisplay2.MPDisplay2GUI;

namespace MPDisplay2.MPDisplay2GUI
{
  /// <summary>
  /// Animates properties of objects from their values at run() to destination values, along the
  /// curve of an ITransitionType. A timer asks the transition type for the percentage at the elapsed
  /// time; the properties are set, and TransitionCompletedEvent raised once at the end, on the UI
  /// thread of the animated control.
  /// </summary>
  public class Transition
  {
    public class Args : EventArgs
    {
    }

    public event EventHandler<Args> TransitionCompletedEvent;

    private class TransitionedProperty
    {
      public object Target;
      public PropertyInfo Property;
      public IManagedType ManagedType;
      public object StartValue;
      public object DestinationValue;
    }

    private static readonly IManagedType[] managedTypes = { new ManagedType_Int(), new ManagedType_Float(), new ManagedType_Double() };

    private const int interval = 15;

    private readonly ITransitionType transitionType;
    private readonly List<TransitionedProperty> properties = new List<TransitionedProperty>();
    private readonly Stopwatch stopwatch = new Stopwatch();
    private readonly object tickLock = new object();
    private System.Threading.Timer timer;
    private bool completed;

    public Transition(ITransitionType transitionType)
    {
      this.transitionType = transitionType;
    }

    public void add(object target, string propertyName, object destinationValue)
    {
      PropertyInfo property = target.GetType().GetProperty(propertyName);
      IManagedType managedType = Array.Find(managedTypes, m => m.getManagedType() == property.PropertyType);
      if (managedType == null)
        throw new ArgumentException("Transitions cannot animate properties of type " + property.PropertyType.Name);
      properties.Add(new TransitionedProperty
      {
        Target = target,
        Property = property,
        ManagedType = managedType,
        DestinationValue = managedType.copy(destinationValue)
      });
    }

    public void run()
    {
      foreach (TransitionedProperty p in properties)
        p.StartValue = p.ManagedType.copy(p.Property.GetValue(p.Target, null));
      stopwatch.Start();
      timer = new System.Threading.Timer(onTimer, null, 0, interval);
    }

    private void onTimer(object state)
    {
      // A tick that arrives while the previous one is still being applied is skipped.
      if (!Monitor.TryEnter(tickLock))
        return;
      try
      {
        if (completed)
          return;
        double percentage;
        bool done;
        transitionType.onTimer((int)stopwatch.ElapsedMilliseconds, out percentage, out done);
        if (done)
        {
          completed = true;
          timer.Dispose();
        }
        onUIThread(() =>
        {
          foreach (TransitionedProperty p in properties)
            p.Property.SetValue(p.Target, p.ManagedType.getIntermediateValue(p.StartValue, p.DestinationValue, percentage), null);
          if (done && TransitionCompletedEvent != null)
            TransitionCompletedEvent(this, new Args());
        });
      }
      finally
      {
        Monitor.Exit(tickLock);
      }
    }

    private void onUIThread(MethodInvoker work)
    {
      Control control = null;
      foreach (TransitionedProperty p in properties)
      {
        for (control = p.Target as Control; control != null && !control.IsHandleCreated; control = control.Parent)
        {
        }
        if (control != null)
          break;
      }
      if (control == null || !control.InvokeRequired)
      {
        work();
        return;
      }
      try
      {
        control.Invoke(work);
      }
      catch (InvalidOperationException)
      {
        // The control went away while it was animated: the transition ends with it.
        completed = true;
        timer.Dispose();
      }
    }
  }
}
