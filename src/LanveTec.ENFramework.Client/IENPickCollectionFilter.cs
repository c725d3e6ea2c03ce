/*
 * Predicate that decides whether a given collection may be picked.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	public interface IENPickCollectionFilter
	{
		bool CanPick(ICollection collection);
	}

}
