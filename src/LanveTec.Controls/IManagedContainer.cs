/*
 * Exposes the managed collections an object holds as an enumerable sequence.
 */
using System.Collections.Generic;

namespace LanveTec.Controls
{
	public interface IManagedContainer
	{
		IEnumerable<IManagedCollection> GetManagedLists();
	}
}
