/*
 * Declares the object behind a section cell, which knows its section set, tracks a Saved flag and
 * appends its save command to a document.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IENSectionCellObject
	{
		ISectionCell SectionCell { get; }
		ISectionSet SectionSet { get; }
		bool Saved { get; set; }
		void AppendSaveCommand(XmlDocument doc);
	}
}
