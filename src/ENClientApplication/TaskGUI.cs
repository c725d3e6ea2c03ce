using System.Windows.Forms;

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
