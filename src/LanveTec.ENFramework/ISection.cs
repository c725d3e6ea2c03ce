/*
 * Declares a named, ordered content object that exposes its section configuration, its cells, a
 * settable Name and an IAction called VersionCreated.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ISection : IENContentObject, IENOrderedObject, IENNamedObject
	{
		IAction VersionCreated { get; }
		ISectionConfiguration SectionConfiguration { get; }
		string Name { get; set; }
		ISectionCells SectionCells { get; }
	}
}
