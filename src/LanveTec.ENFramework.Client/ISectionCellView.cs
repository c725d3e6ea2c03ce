/*
 * View that exposes its currently selected section cell as a read-only property.
 */
namespace LanveTec.ENFramework.Client
{
	public interface ISectionCellView
	{
		ISectionCell SelectedSectionCell { get;  }
	}
}
