using System.Collections.Generic;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// A sorted list of the framework (the child references of a collection, by position).
	/// </summary>
	/// <typeparam name="K">The type of the keys</typeparam>
	/// <typeparam name="V">The type of the values</typeparam>
	public class ENSortedList<K, V> : SortedList<K, V>
	{
	}
}
