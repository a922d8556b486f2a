// Stand-in for the host's GUI library: the plugin interface, the graphics context and actions,
// properties, windows and the host controls that the plugin reads. State is kept for real and
// events are raised when it changes; the stand-in host's commands change it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MediaPortal.GUI.Library
{
  /// <summary>A process plugin: the host calls Start once it has loaded it, and Stop when it exits.</summary>
  public interface IPlugin
  {
    void Start();
    void Stop();
  }

  public class Log
  {
    public static void Error(string format, params object[] arg)
    {
      // This stub prints errors to the console's error stream, while MediaPortal's Log writes them
      // to its log files.
      Console.Error.WriteLine("Error: " + (arg.Length > 0 ? string.Format(format, arg) : format));
    }

    /// <summary>Prints a call that the plugin made into the host.</summary>
    internal static void Call(string call)
    {
      Console.WriteLine("< " + call);
    }
  }

  public class Action
  {
    public enum ActionType
    {
      ACTION_INVALID = 0,
      ACTION_MOVE_LEFT = 1,
      ACTION_MOVE_RIGHT = 2,
      ACTION_MOVE_UP = 3,
      ACTION_MOVE_DOWN = 4,
      ACTION_SELECT_ITEM = 7,
    }

    public ActionType wID;
    public float fAmount1;
    public float fAmount2;

    public Action(ActionType action, float amount1, float amount2)
    {
      wID = action;
      fAmount1 = amount1;
      fAmount2 = amount2;
    }
  }

  public delegate void OnActionHandler(Action action);

  public class GUIGraphicsContext
  {
    public enum State { STARTING, RUNNING, STOPPING }

    public static State CurrentState = State.RUNNING;
    public static bool IsFullScreenVideo;
    public static string Skin = "";

    public static bool IsPlayingVideo
    {
      get { return MediaPortal.Player.g_Player.Playing && (MediaPortal.Player.g_Player.IsVideo || MediaPortal.Player.g_Player.IsTV); }
    }

    /// <summary>Raised for each action the host handles.</summary>
    public static event OnActionHandler OnNewAction;

    /// <summary>Hands an action to the host, which handles it like one from the remote.</summary>
    public static void OnAction(Action action)
    {
      Log.Call("OnAction " + (int)action.wID + " " + action.wID);
      NewAction(action);
    }

    internal static void NewAction(Action action)
    {
      OnActionHandler handler = OnNewAction;
      if (handler != null)
        handler(action);
    }
  }

  public class GUIPropertyManager
  {
    public delegate void OnPropertyChangedHandler(string tag, string tagValue);

    public static event OnPropertyChangedHandler OnPropertyChanged;

    private static readonly Dictionary<string, string> properties = new Dictionary<string, string>();

    public static void SetProperty(string tag, string tagValue)
    {
      lock (properties)
      {
        string old;
        if (properties.TryGetValue(tag, out old) && old == tagValue)
          return;
        properties[tag] = tagValue;
      }
      OnPropertyChangedHandler changed = OnPropertyChanged;
      if (changed != null)
        changed(tag, tagValue);
    }

    /// <summary>The property's value, or "" for a tag never set.</summary>
    public static string GetProperty(string tag)
    {
      lock (properties)
      {
        string value;
        return properties.TryGetValue(tag, out value) ? value : "";
      }
    }
  }

  public class GUIWindowManager
  {
    public delegate void WindowActivationHandler(int windowId);

    public static event WindowActivationHandler OnActivateWindow;

    private static readonly Dictionary<int, GUIWindow> windows = new Dictionary<int, GUIWindow>();
    private static int activeWindow;
    private static int dialog = -1;

    public static int ActiveWindow { get { return activeWindow; } }

    /// <summary>The active window, or the host dialog shown over it.</summary>
    public static int ActiveWindowEx { get { return dialog != -1 ? dialog : activeWindow; } }

    /// <summary>True while a host dialog takes the input.</summary>
    public static bool IsRouted { get { return dialog != -1; } }

    public static void ActivateWindow(int windowId, bool replaceWindow)
    {
      // replaceWindow is ignored in this stub; in MediaPortal it makes the new window take the
      // current one's place in the back-navigation history instead of being added to it.
      Log.Call("ActivateWindow " + windowId);
      Activate(windowId);
    }

    internal static void Activate(int windowId)
    {
      activeWindow = windowId;
      WindowActivationHandler activated = OnActivateWindow;
      if (activated != null)
        activated(windowId);
    }

    internal static void ShowDialog(int dialogId)
    {
      dialog = dialogId;
    }

    /// <summary>The window's controls; an empty window for an id that has none.</summary>
    public static GUIWindow GetWindow(int windowId)
    {
      lock (windows)
      {
        GUIWindow window;
        return windows.TryGetValue(windowId, out window) ? window : new GUIWindow(windowId);
      }
    }

    internal static void SetWindow(GUIWindow window)
    {
      lock (windows)
        windows[window.GetID] = window;
    }
  }

  public class GUIWindow
  {
    public enum Window { WINDOW_HOME = 0 }

    public GUIWindow(int windowId)
    {
      GetID = windowId;
      Children = new List<GUIControl>();
    }

    public int GetID { get; private set; }
    public List<GUIControl> Children { get; private set; }
  }

  public class GUIControl
  {
    public int GetID { get; set; }
    public virtual bool Focus { get; set; }
    public bool IsVisible { get; set; } = true;
    public bool IsEnabled { get; set; } = true;

    /// <summary>Selects an item of a list control, as the user would, and updates #selecteditem.</summary>
    public static void SelectItemControl(int windowId, int controlId, int itemIndex)
    {
      Log.Call("SelectItemControl " + windowId + " " + controlId + " " + itemIndex);
      GUIFacadeControl facade = FindFacade(windowId, controlId);
      if (facade == null || itemIndex < 0 || itemIndex >= facade.Count)
        return;
      facade.SelectedListItemIndex = itemIndex;
      GUIPropertyManager.SetProperty("#selecteditem", facade.ListLayout.ListItems[itemIndex].Label);
    }

    public static GUIListItem GetListItem(int windowId, int controlId, int itemIndex)
    {
      GUIFacadeControl facade = FindFacade(windowId, controlId);
      if (facade == null || itemIndex < 0 || itemIndex >= facade.Count)
        return null;
      return facade.ListLayout.ListItems[itemIndex];
    }

    private static GUIFacadeControl FindFacade(int windowId, int controlId)
    {
      return GUIWindowManager.GetWindow(windowId).Children.OfType<GUIFacadeControl>().FirstOrDefault(f => f.GetID == controlId);
    }
  }

  public class GUIGroup : GUIControl
  {
    public List<GUIControl> Children { get; } = new List<GUIControl>();
    public int Count { get { return Children.Count; } }
  }

  public class GUIActionGroup : GUIGroup
  {
  }

  public class GUIListItem
  {
    public string Label { get; set; } = "";
    public string Path { get; set; } = "";
    public bool IsFolder { get; set; }
    public string ThumbnailImage { get; set; } = "";
    public bool HasThumbnail { get { return ThumbnailImage != ""; } }
    public object TVTag { get; set; } = "";
  }

  public class GUIListControl : GUIControl
  {
    public List<GUIListItem> ListItems { get; } = new List<GUIListItem>();
    public bool IsFocused { get; set; }
  }

  public class GUICoverFlow : GUIControl
  {
    public bool IsFocused { get; set; }
  }

  public class GUIFacadeControl : GUIControl
  {
    public enum Layout { List, CoverFlow }

    public GUIListControl ListLayout { get; } = new GUIListControl();
    public GUICoverFlow CoverFlowLayout { get; } = new GUICoverFlow();
    public Layout CurrentLayout { get; set; }
    public int SelectedListItemIndex { get; set; }
    public int Count { get { return ListLayout.ListItems.Count; } }
  }

  public class MenuButtonInfo
  {
    public MenuButtonInfo(string text, int pluginId)
    {
      Text = text;
      PluginID = pluginId;
    }

    public string Text { get; private set; }
    public int PluginID { get; private set; }
  }

  public class GUIMenuControl : GUIControl
  {
    public List<MenuButtonInfo> ButtonInfos { get; } = new List<MenuButtonInfo>();
  }

  public class GUIButtonControl : GUIControl
  {
    public string Label { get; set; } = "";

    /// <summary>Focusing a button makes it the highlighted one.</summary>
    public override bool Focus
    {
      get { return base.Focus; }
      set
      {
        if (value && !base.Focus)
          Log.Call("Focus " + Label);
        base.Focus = value;
        if (value)
          GUIPropertyManager.SetProperty("#highlightedbutton", Label);
      }
    }
  }

  public class GUISortButtonControl : GUIButtonControl { }
  public class GUIToggleButtonControl : GUIButtonControl { }
  public class GUISelectButtonControl : GUIButtonControl { }
  public class GUIUpDownButton : GUIButtonControl { }

  public class GUICheckButton : GUIButtonControl { }
}
