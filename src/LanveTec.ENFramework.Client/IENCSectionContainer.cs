/*
 * Callback that receives the section view when a section set is shown.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IENCSectionContainer
	{
		void ShowingSectionSet(ISectionView sectionView);
	}
}
