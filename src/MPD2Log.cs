/*
 * Writes timestamped lines to MPDisplay2.log in the MediaPortal log folder, each tagged with its
 * level and the calling thread's name. StartLogging overwrites the file with a header holding the
 * plugin and host versions, so every run begins a fresh log; Error, Info and Debug then append to
 * it.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using MediaPortal.Configuration;

namespace MPDisplay2
{
  /// <summary>
  /// Each call opens the file, appends one line and closes it again. Calls from several threads
  /// take turns, as the file is opened for one writer at a time.
  /// </summary>
  class MPD2Log
  {
    public static string LogFile = Config.GetFile(Config.Dir.Log, "MPDisplay2.log");
    /// <summary>
    /// StartLogging holds this lock too, so its overwrite can't cut into an append.
    /// </summary>
    private static readonly object FileLock = new object();

    #region Log

    #region Helper Functions

    public static string logDateTime
    {
      // Local short date followed by the time of day, including fractional seconds.
      get { return DateTime.Now.ToShortDateString() + " " + DateTime.Now.TimeOfDay.ToString(); }
    }

    public static string logThreadName
    {
      // A thread without a name gives empty brackets.
      get { return "[" + Thread.CurrentThread.Name + "]: "; }
    }
    #endregion

    #region Logwriter

    public static void Error(string error)
    {
      lock (FileLock)
      using (StreamWriter w = File.AppendText(LogFile))
      {
        w.WriteLine(logDateTime + " [Error]" + logThreadName + error);
      }
    }

    public static void Info(string message)
    {
      lock (FileLock)
      using (StreamWriter w = File.AppendText(LogFile))
      {
        w.WriteLine(logDateTime + " [Info]" + logThreadName + message);
      }
    }

    public static void Debug(string message)
    {
      lock (FileLock)
      using (StreamWriter w = File.AppendText(LogFile))
      {
        w.WriteLine(logDateTime + " [Debug]" + logThreadName + message);
      }
    }

    #endregion

    #region LogExtendedInfo

    #region File and Version Info

    public static void StartLogging()
    {
      String MPinfos = logDateTime + ": MPDisplay2 (" + MPD2Plugin.Version + ") Starting on MediaPortal version:(" + FileVersionInfo.GetVersionInfo(Application.ExecutablePath).ProductVersion + ")" + Environment.NewLine;
      lock (FileLock)
        File.WriteAllText(LogFile, MPinfos);
    }
    #endregion

    #endregion
    #endregion
  }
}
