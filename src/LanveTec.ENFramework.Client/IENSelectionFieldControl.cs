/*
 * Field control that also exposes the object currently selected in it.
 */
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	public interface IENSelectionFieldControl : IENFieldControl
	{
		IENObject SelectedObject { get; }
	}

}
