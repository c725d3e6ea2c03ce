/*
 * Builds the sub-items of a command's menu entry in a SectionSetView. Each added item goes under
 * the parent menu item and is also recorded in the caller's list. A click on any of them is passed
 * back to the view as a subcommand. The command is not stored here: the click handler reads it
 * from the Tag of the clicked item's owner, so the parent item's Tag must hold an ICommand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// class used to build tool menus for Commands within a SectionSetView
  /// </summary>
  internal class SectionCommandMenuContainer : IMenuContainer
  {
    private ToolStripMenuItem mParent;
    private List<ToolStripMenuItem> mArrayList;
    private SectionSetView mSectionSetView;

    internal SectionCommandMenuContainer(
      SectionSetView sectionSetView, 
      ToolStripMenuItem parent,
      List<ToolStripMenuItem> arrayList)
    {
      mSectionSetView = sectionSetView;
      mParent = parent;
      mArrayList = arrayList;
    }

    private void commandSubMenuItem_Click( 
      object sender,
      EventArgs e )
    {
      ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
      // OwnerItem is the parent item that Add placed this item under.
      ToolStripItem commandMenu = menuItem.OwnerItem;
      ICommand command = (ICommand)commandMenu.Tag;
      try
      {
        // Unlike the form-tool container, this one passes the item's real checked state.
        mSectionSetView.DoSubcommandTask(command, menuItem.Text, menuItem.Enabled, menuItem.Checked, menuItem.Tag);
      }
      catch (Exception exception)
      {
        ErrorReport.Show(exception, menuItem.Text, mSectionSetView.SectionSet.Connection);
      }
    }

    void IMenuContainer.Add(string name, bool isEnabled, bool isChecked, object tag)
    {
      ToolStripMenuItem toolMenu = new ToolStripMenuItem(name);
      toolMenu.Click += new EventHandler(commandSubMenuItem_Click);
      mParent.DropDownItems.Add(toolMenu);
      toolMenu.Enabled = isEnabled;
      toolMenu.Checked = isChecked;
      toolMenu.Tag = tag;
      mArrayList.Add(toolMenu);
    }

    void IMenuContainer.AddSeparator()
    {
      mParent.DropDownItems.Add(new ToolStripSeparator());
    }
  }
}
