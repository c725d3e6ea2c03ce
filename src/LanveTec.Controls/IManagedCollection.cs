/*
 * Enumerable collection that creates new managed objects through Add and reports its names,
 * whether it is sorted, and whether a new item can be shown.
 */
using System.Collections.Generic;
using System.Collections;

namespace LanveTec.Controls
{
	public interface IManagedCollection : IEnumerable
	{
		IManagedObject Add();
		string Name { get; }
		string SingularName { get; }
		bool IsNewVisible { get; }
		bool IsSorted { get; }
	}
}
