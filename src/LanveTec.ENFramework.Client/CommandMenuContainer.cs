/*
 * Builds the clickable entries under one command's menu item and sends their clicks back to the
 * ConnectionView. Each Add creates a drop-down item under mParent carrying the given enabled,
 * checked and tag state, and records it in the supplied list. A click finds the command through
 * the clicked item's parent Tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using ENClient = LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework.Client
{
	internal class CommandMenuContainer : IMenuContainer
	{

		private ToolStripMenuItem mParent;
		private IList<ToolStripItem> mArrayList;
		private ConnectionView mConnectionView;

		internal CommandMenuContainer(ConnectionView connectionView, ToolStripMenuItem parent, IList<ToolStripItem> arrayList)
		{
			mConnectionView = connectionView;
			mParent = parent;
			mArrayList = arrayList;
		}

		private void commandSubMenuItem_Click(System.Object sender, System.EventArgs e)
		{
			ToolStripMenuItem menuItem = (ToolStripMenuItem) sender;
			// OwnerItem is the parent item this container added to, so the command is read from
			// that parent's Tag, which the cast requires to be an ICommand.
			ToolStripMenuItem commandMenu = (ToolStripMenuItem) menuItem.OwnerItem;
			ENClient.ICommand command = (ENClient.ICommand) commandMenu.Tag;

			try
			{
				mConnectionView.DoSubcommandTask(command, menuItem.Text, menuItem.Enabled, menuItem.Checked, menuItem.Tag);
			}
			catch (Exception ex)
			{
				ErrorReport.Show( ex, menuItem.Text, mConnectionView.Connection);
			}
		}

		void IMenuContainer.Add(string name, bool isEnabled, bool isChecked, object tag)
		{
			ToolStripMenuItem item = ( ToolStripMenuItem )mParent.DropDownItems.Add(name, null, new EventHandler(commandSubMenuItem_Click));
			item.Enabled = isEnabled;
			item.Checked = isChecked;
			item.Tag = tag;

			// Only clickable items are recorded in the list; separators go into the drop-down but
			// not into mArrayList.
			mArrayList.Add(item);
		}

		void IMenuContainer.AddSeparator()
		{
			ToolStripSeparator separator = new ToolStripSeparator();

			mParent.DropDownItems.Add(separator);
		}
	}
}
