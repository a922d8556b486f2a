// Stand-in host program. It does only what the real host does for a process plugin: it sets its
// folders, loads the plugin assemblies in its plugins folder and calls IPlugin.Start on each; then
// it reads commands from standard input that change its state as the real host would, and prints
// each call the plugin makes into it. "quit" calls Stop and exits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using MediaPortal.Util;
using MediaPortal.Visualization;

namespace MediaPortal
{
  public static class Host
  {
    public const string Commands =
      "window <id>                          activate a host window\n" +
      "dialog <id> | dialog close           open or close a host dialog\n" +
      "play <music|radio|cda|video|dvd|tv|recording> <file> [seconds]\n" +
      "stop | end                           stop playback, or let it end\n" +
      "fullscreen on|off                    full-screen video\n" +
      "property <tag> [value]               set a property\n" +
      "action <number>                      a user action\n" +
      "channel                              a TV channel change\n" +
      "facade <window> <item>[;<item>...]   list items: name, folder/, name=thumbnail\n" +
      "menu <window> <text>:<id>[;...]      home menu buttons and their plugin windows\n" +
      "buttons <window> <label>[;...]       a button group\n" +
      "record on|off                        the TV server records\n" +
      "volume <0-100>                       the host's volume\n" +
      "spectrum <level> ...                 the spectrum of what plays, levels 0 to 1\n" +
      "quit";

    private static readonly List<IPlugin> plugins = new List<IPlugin>();

    /// <summary>The stand-in TV server's recording state.</summary>
    public static bool Recording { get; private set; }

    [DllImport("libc", SetLastError = true)]
    private static extern int symlink(string target, string link);

    public static int Main(string[] args)
    {
      // Folder settings: Base=..., Config=..., Log=..., Plugins=...
      foreach (string arg in args)
      {
        string[] pair = arg.Split(new[] { '=' }, 2);
        Config.SetFolder((Config.Dir)Enum.Parse(typeof(Config.Dir), pair[0], true), pair[1]);
      }
      Prepare();
      // In this stub, plugin assemblies are read straight from the plugins folder and every
      // non-abstract IPlugin type found is started, whereas MediaPortal looks for process plugins
      // in the process subfolder of its plugins folder.
      foreach (string file in Directory.GetFiles(Config.GetFolder(Config.Dir.Plugins), "*.dll"))
      {
        foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract))
        {
          IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
          Console.WriteLine("Starting " + type.FullName);
          plugin.Start();
          plugins.Add(plugin);
        }
      }
      Console.WriteLine(Commands);
      string line;
      while ((line = Console.ReadLine()) != null && Execute(line))
      {
      }
      foreach (IPlugin plugin in plugins)
        plugin.Stop();
      return 0;
    }

    /// <summary>
    /// Installs the TV stand-ins where the host keeps them, turns the TV server on when they are
    /// there, and makes the files under the config folder reachable under their backslash names.
    /// </summary>
    public static void Prepare()
    {
      Directory.CreateDirectory(Config.GetFolder(Config.Dir.Log));
      string own = Path.GetDirectoryName(typeof(Host).Assembly.Location);
      string tvControl = Config.GetFile(Config.Dir.Base, "TvControl.dll");
      if (File.Exists(Path.Combine(own, "TvControl.dll")) && !File.Exists(tvControl))
        File.Copy(Path.Combine(own, "TvControl.dll"), tvControl);
      if (File.Exists(Path.Combine(own, "TvPlugin.dll")))
      {
        string windows = Directory.CreateDirectory(Config.GetSubFolder(Config.Dir.Plugins, "Windows")).FullName;
        File.Copy(Path.Combine(own, "TvPlugin.dll"), Path.Combine(windows, "TvPlugin.dll"), true);
      }
      Utils.UsingTvServer = File.Exists(tvControl);

      // libgdiplus opens a path as it is given, so "<config>/MPDisplay2\Skin\..." must exist as a
      // name of its own in the config folder.
      string config = Config.GetFolder(Config.Dir.Config);
      if (Path.DirectorySeparatorChar == '\\' || !Directory.Exists(config))
        return;
      foreach (string file in Directory.GetFiles(config, "*", SearchOption.AllDirectories))
      {
        string relative = file.Substring(config.Length + 1);
        // File.Exists can't tell whether the link is there, as MONO_IOMAP maps the name back to the
        // file; symlink leaves an existing name alone.
        if (relative.Contains('/') && !relative.Contains('\\'))
          symlink(file, Path.Combine(config, relative.Replace('/', '\\')));
      }
    }

    /// <summary>Runs one command line; false for quit.</summary>
    public static bool Execute(string line)
    {
      string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      if (words.Length == 0)
        return true;
      string rest = words.Length > 2 ? string.Join(" ", words.Skip(2)) : "";
      try
      {
        switch (words[0].ToLowerInvariant())
        {
          case "quit":
            return false;
          case "window":
            GUIWindowManager.Activate(int.Parse(words[1]));
            break;
          case "dialog":
            GUIWindowManager.ShowDialog(words[1] == "close" ? -1 : int.Parse(words[1]));
            break;
          case "play":
            string[] play = rest.Split(' ');
            double seconds;
            if (!(play.Length > 1 && double.TryParse(play.Last(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)))
              seconds = 300;
            else
              rest = string.Join(" ", play.Take(play.Length - 1));
            g_Player.Play(words[1].ToLowerInvariant(), rest, seconds);
            break;
          case "stop":
            g_Player.Stop();
            break;
          case "end":
            g_Player.End();
            break;
          case "fullscreen":
            GUIGraphicsContext.IsFullScreenVideo = words[1] == "on";
            break;
          case "property":
            GUIPropertyManager.SetProperty(words[1], rest);
            break;
          case "action":
            GUIGraphicsContext.NewAction(new GUI.Library.Action((GUI.Library.Action.ActionType)int.Parse(words[1]), 0, 0));
            break;
          case "channel":
            g_Player.ChangeChannel();
            break;
          case "facade":
            GUIFacadeControl facade = new GUIFacadeControl { GetID = 50 };
            facade.ListLayout.IsFocused = true;
            foreach (string entry in Items(rest))
            {
              string[] item = entry.Split('=');
              bool folder = item[0].EndsWith("/");
              string label = item[0].TrimEnd('/');
              facade.ListLayout.ListItems.Add(new GUIListItem { Label = label, Path = label, IsFolder = folder, ThumbnailImage = item.Length > 1 ? item[1] : "" });
            }
            SetWindow(words[1], facade);
            break;
          case "menu":
            GUIMenuControl menu = new GUIMenuControl();
            foreach (string entry in Items(rest))
            {
              string[] button = entry.Split(':');
              menu.ButtonInfos.Add(new MenuButtonInfo(button[0], int.Parse(button[1])));
            }
            SetWindow(words[1], menu);
            break;
          case "buttons":
            GUIGroup group = new GUIGroup();
            foreach (string entry in Items(rest))
              group.Children.Add(new GUIButtonControl { Label = entry });
            SetWindow(words[1], group);
            break;
          case "record":
            Recording = words[1] == "on";
            break;
          case "volume":
            g_Player.SetVolume(int.Parse(words[1]));
            break;
          case "spectrum":
            Spectrum.SetLevels(words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray());
            break;
          default:
            Console.WriteLine("? " + words[0] + "\n" + Commands);
            break;
        }
      }
      catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
      {
        Console.WriteLine("? " + line + ": " + e.Message);
      }
      return true;
    }

    private static IEnumerable<string> Items(string list)
    {
      return list.Split(';').Select(s => s.Trim()).Where(s => s != "");
    }

    private static void SetWindow(string windowId, GUIControl control)
    {
      GUIWindow window = new GUIWindow(int.Parse(windowId));
      window.Children.Add(control);
      GUIWindowManager.SetWindow(window);
    }
  }
}
