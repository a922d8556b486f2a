using System;
using MediaPortal.GUI.Library;

namespace MPDisplay2.MPDisplay2GUI
{
    /// <summary>
    /// One implementation per animatable type, with getManagedType naming the type it handles. With
    /// ManagedType_Double, progress 0.25 from 10 to 20 gives 12.5.
    /// </summary>
    interface IManagedType
    {
        /// <summary>
        /// Get the type to manage.
        /// </summary>
        /// <returns>The type to manage.</returns>
        Type getManagedType ();

        /// <summary>
        /// Make a deep copy of the given object.
        /// </summary>
        /// <param name="o">The object to copy.</param>
        /// <returns>A deep copy of the given object.</returns>
        object copy (object o);

        /// <summary>
        /// Get the managed item part way through its transition.
        /// </summary>
        /// <param name="start">The starting value.</param>
        /// <param name="end">The ending value.</param>
        /// <param name="dPercentage">The percentage to the end value.</param>
        /// <returns>The intermediate value.</returns>
        object getIntermediateValue(object start, object end, double dPercentage);
    }
}
