/*
 * Picker control that exposes its selected section as a read-only property.
 */
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	public interface IENSectionPickerControl
	{
		ISection SelectedSection { get; }
	}
}
