using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// A collection of keyed objects, loaded from the business tier as they are asked for.
	/// </summary>
	public interface IObjectCollection<T> : IEnumerable<T>
	{
		int Count { get; }
		bool ContainsKey(Key key);
		T this[Key key] { get; }
		IENObject Resolve(string toType, XmlNode whoseNode);
	}
}
