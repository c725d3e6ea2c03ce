/*
 * Declares the base object contract: an object describes itself, plainly or according to usage
 * flags, and appends its data or its path under an XML root.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface IENObject
	{
		string Description(DescriptionUsages flags);
		string Description();
		XmlElement AppendData(XmlElement rootNode, string depth);
		XmlElement AppendPath(XmlElement rootNode);
		XmlElement AppendPath(XmlElement rootNode, bool isPersistent);
	}
}
