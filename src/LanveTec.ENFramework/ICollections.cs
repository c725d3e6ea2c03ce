/*
 * Declares an ordered set of collections that reports whether a collection, given by key, index or
 * element, is cached.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ICollections : IOrderedObjectCollection<ICollection>
	{
		bool ContainsKey(Key key);
		bool IsCached(Key key);
		bool IsCached(int index);
		bool IsCached(XmlElement element);
	}
}
