/*
 * Event argument types for the client's tool and section-cell events.
 * ToolMenuItemClickingEventArgs carries a read-only snapshot of a clicked menu item's name,
 * enabled and checked state, and tag, all set once in the constructor. SectionCellHandledEventArgs
 * carries the affected section cell and starts with Handled false, so a handler sets it to true to
 * claim the event.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
  public class ToolMenuItemClickingEventArgs : ToolClickingEventArgs
  {
    private string name;
    private bool isEnabled;
    private bool isChecked;
    private object menuTag;

    public ToolMenuItemClickingEventArgs(string name, bool isEnabled, bool isChecked, object menuTag)
    {
      this.name = name;
      this.isEnabled = isEnabled;
      this.isChecked = isChecked;
      this.menuTag = menuTag;
    }

    public string Name
    {
      get { return name; }
    }

    public bool IsEnabled
    {
      get { return isEnabled; }
    }

    public bool IsChecked
    {
      get { return isChecked; }
    }

    public object MenuTag
    {
      get { return menuTag; }
    }
  }

  public class SectionCellHandledEventArgs : HandledEventArgs
  {
    private ISectionCell sectionCell;

    public SectionCellHandledEventArgs(ISectionCell sectionCell)
      : base(false)
    {
      this.sectionCell = sectionCell;
    }

    public ISectionCell SectionCell
    {
      get { return this.sectionCell; }
    }
  }
}
