/*
 * Source of tool strip items that can add, hide and check them on a given ToolStrip.
 */
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	public interface IENToolSource
	{
		void AddToolStripItems(ToolStrip toolStrip);
		void HideToolStripItems(ToolStrip toolStrip);
		void CheckToolStripItems(ToolStrip toolStrip);
	}
}
