using System;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// Event Args for ToolClicked event
  /// </summary>
  public class ToolClickedEventArgs: EventArgs
  {
    /// <summary>
    /// Set by the constructor. The public setter lets a handler replace it.
    /// </summary>
    private object tag;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="tag">tool converted to System.Object</param>
    public ToolClickedEventArgs(object tag)
    {
      this.tag = tag;
    }

    /// <summary>
    /// Tag
    /// </summary>
    public object Tag
    {
      set
      {
        tag = value;
      }
      get
      {
        return tag;
      }
    }
  }

  /// <summary>
  /// Event Args for ToolClickedEvent
  /// containing items for commands that own menu items
  /// </summary>
  public class ToolMenuItemClickedEventArgs: ToolClickedEventArgs
  {
    /// <summary>
    /// Name, enabled state and check state record the chosen menu item when the event is raised,
    /// and they are read-only afterwards.
    /// </summary>
    private string name;
    private bool isEnabled;
    private bool isChecked;
    private object menuTag;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">the (chosen) menu item's name</param>
    /// <param name="isEnabled">the (chosen) menu item's enabled state</param>
    /// <param name="isChecked">the (chosen) menu item's check state</param>
    /// <param name="menuTag">the menu item's Tag</param>
    /// <param name="tag">the command converted to System.Object</param>
    public ToolMenuItemClickedEventArgs(string name, bool isEnabled, bool isChecked, object menuTag, object tag)
      :base(tag)
    {
      // menuTag is the menu item's own Tag, while the base Tag holds the command.
      this.name = name;
      this.isEnabled = isEnabled;
      this.isChecked = isChecked;
      this.menuTag = menuTag;
    }

    /// <summary>
    /// The (chosen) menu item's name
    /// </summary>
    public string Name
    {
      get
      {
        return name;
      }
    }

    /// <summary>
    /// The (chosem) menu item's enabled state
    /// </summary>
    public bool IsEnabled
    {
      get
      {
        return isEnabled;
      }
    }

    /// <summary>
    /// The (chosen) menu item's check state
    /// </summary>
    public bool IsChecked
    {
      get
      {
        return isChecked;
      }
    }

    /// <summary>
    /// The menu item's Tag
    /// </summary>
    public object MenuTag
    {
      get
      {
        return menuTag;
      }
    }
  }
}
