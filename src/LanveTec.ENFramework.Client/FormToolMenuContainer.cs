/*
 * Fills the drop-down of one toolbar button with items and separators passed in through
 * IMenuContainer. A click on any of those items goes back to the SectionSetView as a subcommand of
 * the form tool given at construction. The constructor sets the three fields once, and both the
 * builder methods and the click handler share them.
 */
using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// class used to build contextual menu branches for IFormTools
  /// within a SectionSetView
  /// </summary>
  internal class FormToolMenuContainer : IMenuContainer
  {
    ToolStripDropDownButton mButton;
    IFormTool mFormTool;
    SectionSetView mSectionSetView;

    internal FormToolMenuContainer(SectionSetView sectionSetView, ToolStripDropDownButton button, IFormTool formTool)
    {
      mSectionSetView = sectionSetView;
      mButton = button;
      mFormTool = formTool;
    }

    /// <summary>
    /// Passes the clicked item's text, enabled state and tag, with false as the checked flag. Any
    /// exception is shown through ErrorReport so it does not escape the event handler.
    /// </summary>
    private void commandSubMenuItem_Click( 
      object sender, 
      EventArgs e )
    {
      ToolStripItem item = (ToolStripItem)sender;
      try
      {
        // do subcommand task
        mSectionSetView.DoSubcommandTask(mFormTool, item.Text, 
          item.Enabled, false, item.Tag);
      }
      catch (Exception exception)
      {
        ErrorReport.Show(exception, item.Text, mSectionSetView.SectionSet.Connection);
      }
    }

    void IMenuContainer.Add(string name, bool isEnabled, bool isChecked, object tag)
    {
      ToolStripMenuItem item = new ToolStripMenuItem(name);
      item.Click += new EventHandler(commandSubMenuItem_Click);
      mButton.DropDown.Items.Add(item);
      item.Text = name;
      item.Enabled = isEnabled;
      item.Checked = isChecked;
      item.Tag = tag;
      item.DisplayStyle = ToolStripItemDisplayStyle.Text;
    }

    void IMenuContainer.AddSeparator()
    {
      ToolStripSeparator toolMenuSeparator = new ToolStripSeparator();
      mButton.DropDown.Items.Add(toolMenuSeparator);
    }
  }
}
