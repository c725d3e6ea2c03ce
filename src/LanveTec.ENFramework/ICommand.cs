/*
 * Declares an add-in host container that also appends its data beneath an XML root.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface ICommand : IAddinHostContainer
	{
		XmlElement AppendData(XmlElement rootNode, string depth);
	}
}
