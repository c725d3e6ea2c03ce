/*
 * Addin hook with the same single-method shape as IENCSectionContainer.
 */
namespace LanveTec.ENFramework.Client
{
	public interface IENSectionViewAddin
	{
		void ShowingSectionSet(ISectionView sectionView);
	}
}
