/*
 * Enumerates section forms, returns one by integer index, and resolves a type name plus an XML
 * node to an IENObject.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ISectionForms : IEnumerable<ISectionForm>
	{
		ISectionForm this[int index] { get; }
		IENObject Resolve(string toType, XmlNode whoseNode);
	}
}
