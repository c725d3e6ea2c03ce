/*
 * Finds references by Key or by XML element, and reports through IsCached whether a Key is already
 * cached.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IReferences
	{
		bool IsCached(Key key);
		IReference this[Key key] { get; }
		IReference this[XmlElement element] { get; }
	}
}
