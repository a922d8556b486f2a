// Stand-in for the host's folder settings: the host (or a test) sets each folder, the plugin reads them.
using System;
using System.Collections.Generic;
using System.IO;

namespace MediaPortal.Configuration
{
  public static class Config
  {
    public enum Dir { Base, Config, Log, Plugins }

    private static readonly Dictionary<Dir, string> folders = new Dictionary<Dir, string>();

    /// <summary>Sets a folder, as the host does from its arguments.</summary>
    public static void SetFolder(Dir dir, string path)
    {
      lock (folders)
        folders[dir] = Path.GetFullPath(path);
    }

    public static string GetFolder(Dir dir)
    {
      lock (folders)
      {
        string path;
        if (folders.TryGetValue(dir, out path))
          return path;
      }
      string baseDir = Path.GetDirectoryName(typeof(Config).Assembly.Location);
      return dir == Dir.Base ? baseDir : Path.Combine(baseDir, dir.ToString());
    }

    public static string GetSubFolder(Dir dir, string subDirectory)
    {
      return Path.Combine(GetFolder(dir), subDirectory);
    }

    public static string GetFile(Dir dir, string fileName)
    {
      return Path.Combine(GetFolder(dir), fileName);
    }
  }
}
