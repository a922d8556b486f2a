using System;
using System.Reflection;

namespace MPDisplay2.MPDisplay2GUI
{
  /// <summary>
  /// Calls into an assembly of the host's that the plugin does not reference, found by its path.
  /// </summary>
  static class MPD2DynaInvoke
  {
    /// <summary>
    /// Loads the assembly, finds the class by name and calls the method, static or on a new
    /// instance; returns its result.
    /// </summary>
    public static object InvokeMethod(string assemblyPath, string className, string methodName, object[] args)
    {
      Assembly assembly = Assembly.LoadFrom(assemblyPath);
      foreach (Type type in assembly.GetTypes())
      {
        if (type.IsClass && (type.Name == className || type.FullName == className))
        {
          MethodInfo method = type.GetMethod(methodName);
          object instance = method.IsStatic ? null : Activator.CreateInstance(type);
          return method.Invoke(instance, args);
        }
      }
      throw new MissingMemberException(className, methodName);
    }
  }
}
