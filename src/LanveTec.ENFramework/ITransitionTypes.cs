/*
 * Enumerates transition types, finds one by Key or by name, reports whether a Key is cached, and
 * resolves a type name plus XML node.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ITransitionTypes : IEnumerable<ITransitionType>
	{
		ITransitionType this[Key key] { get; }
		ITransitionType this[string name] { get; }
		IENObject Resolve(string toType, XmlNode whoseNode);
		bool IsCached(Key key);
	}
}
