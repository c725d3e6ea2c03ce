/*
 * Event argument types that carry the IENSectionSetRoot an event is about: a plain reference, a
 * reference with a point for clicks, a flag saying whether the path is changing before a
 * selection, and a drag variant. The drag variant copies the values of an existing DragEventArgs
 * and adds a drop target and a writable NewSelection that starts as null. A handler can use
 * NewSelection to pass a selection back to the code that raised the event.
 */
using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
  internal class ObjectEventArgs: EventArgs
  {
    private IENSectionSetRoot mClickedItem;

    internal ObjectEventArgs(IENSectionSetRoot clickedItem)
    {
      mClickedItem = clickedItem;
    }

    public IENSectionSetRoot ClickedItem
    {
      get
      {
        return mClickedItem;
      }
    }
  }

  internal class ObjectClickEventArgs: ObjectEventArgs
  {
    private System.Drawing.Point mLocation;

    internal ObjectClickEventArgs(IENSectionSetRoot clickedItem, System.Drawing.Point location):
      base(clickedItem)
    {
      mLocation = location;
    }

    public System.Drawing.Point Location
    {
      get
      {
        return mLocation;
      }
    }
  }

  internal class ObjectDragEventArgs: DragEventArgs
  {
    private IENSectionSetRoot mDropTarget;
    private IReference mNewSelection;

    /// <summary>
    /// The base values are copied from e when this object is built, so later changes to e.Effect do
    /// not show up here.
    /// </summary>
    internal ObjectDragEventArgs(IENSectionSetRoot dropTarget, DragEventArgs e):
      base(e.Data, e.KeyState, e.X, e.Y, e.AllowedEffect, e.Effect)
    {
      mDropTarget = dropTarget;
      mNewSelection = null;
    }

    public IENSectionSetRoot DropTarget
    {
      get
      {
        return mDropTarget;
      }
    }

    public IReference NewSelection
    {
      get
      {
        return mNewSelection;
      }
      set
      {
        mNewSelection = value;
      }
    }
  }

  internal class BeforeObjectSelectedEventArgs: ObjectEventArgs
  {
    private bool mChangingPath;

    internal BeforeObjectSelectedEventArgs(IENSectionSetRoot clickedItem, bool changingPath):
      base(clickedItem)
    {
      mChangingPath = changingPath;
    }

    public bool ChangingPath
    {
      get
      {
        return mChangingPath;
      }
    }
  }
}
