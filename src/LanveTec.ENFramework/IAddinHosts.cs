/*
 * Enumerates add-in hosts and resolves an XML node to an object by type name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IAddinHosts : IEnumerable<IAddinHost>
	{
		IENObject Resolve(string toType, XmlNode whoseNode);
	}
}
