using System.Collections.Generic;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// A collection whose members are found by name.
	/// </summary>
	public interface INamedCollection<T> : IEnumerable<T>
	{
		bool ContainsName(string name);
		bool TryGet(string name, out T result);
		T this[string name] { get; }
	}
}
