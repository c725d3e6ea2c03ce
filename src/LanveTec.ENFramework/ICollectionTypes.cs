/*
 * Enumerates collection types, finds one by name or key, exposes the user-configuration and
 * offline types, and resolves XML nodes by type name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ICollectionTypes : IEnumerable<ICollectionType>
	{
		ICollectionType this[string name] { get; }
		ICollectionType this[Key key] { get; }
		ICollectionType UserConfigurationCollectionType { get; }
		ICollectionType OfflineCollectionType { get; }
		IENObject Resolve(string toType, XmlNode whoseNode);
		bool ContainsName(string name);
	}
}
