/*
 * Declares a named, keyed configuration that exposes fields, forms, form tools, command add-ins,
 * default data, a collection and an encoded icon. It also gives text descriptions and writes a
 * reference to XML at a given depth.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ISectionConfiguration : IENNamedKeyedObject
	{
		IAddinHosts FormTools { get; }
		IAddinHosts Commands { get; }
		ISectionForms SectionForms { get; }
		IFields Fields { get; }
		ISection DefaultData { get; }
		ICollection Collection { get; }
		string EncodedIcon { get; }
		string Description();
		string Description(DescriptionUsages flags);
		void AppendReference(XmlElement rootNode, string depth);
	}
}
