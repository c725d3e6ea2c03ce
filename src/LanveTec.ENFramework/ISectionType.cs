/*
 * Makes a section configuration that is also a collection, exposing its SectionSet and whether it
 * is viewable.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ISectionType : ICollection, ISectionConfiguration
	{
		ISectionSet SectionSet { get; }
		bool IsViewable { get; }
	}
}
