/*
 * Declares a named, keyed command whose AppendData writes its XML under rootNode for the given
 * depth text and returns an element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IFormTool : IENNamedKeyedObject, ICommand
	{
		XmlElement AppendData(XmlElement rootNode, string depth);
	}
}
