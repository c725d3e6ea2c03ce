/*
 * Predicate that decides whether a given section may be picked.
 */
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	public interface IENPickSectionFilter
	{
		bool CanPick(ISection section);
	}

}
