/*
 * Enumerates section types and finds one by Key or by name. ContainsName and TryGet test or fetch
 * a name, and Resolve maps a type name and XML node to an IENObject.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ISectionTypes : IEnumerable<ISectionType>
	{
		ISectionType this[Key key] { get; }
		ISectionType this[string name] { get; }
		bool TryGet(string name, out ISectionType result);
		IENObject Resolve(string toType, XmlNode whoseNode);
		bool ContainsName(string name);
	}
}
