/*
 * Groups a task's reference with its toolbar button and its section set view.
 */
using System.Windows.Forms;

using ENClient = LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework.Client
{
	class TaskGUI
	{
		#region public fields

		public ENClient.IReference Reference;
		public ToolStripButton ToolStripButton;
		public RootSectionSetView SectionSetView;

		#endregion
	}
}
