/*
 * Picker control that exposes its selected collection as a read-only property.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	public interface IENCollectionPickerControl
	{
		ICollection SelectedCollection { get; }
	}

}
