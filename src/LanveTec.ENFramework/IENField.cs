/*
 * Declares a field add-in that names its editor type and creates a section cell's object from XML
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IENField : IENAddin, IENObject
	{
		Type EditType { get; }
		IENSectionCellObject CreateSectionCellObject(ISectionCell sectionCell, XmlElement contents);
	}
}
