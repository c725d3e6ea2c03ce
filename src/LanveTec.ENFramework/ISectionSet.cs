/*
 * Combines ordered, keyed and named lookup of sections with content and container roles, and adds
 * versioning of a section against an action, a Saved flag, format-tagged SetData, and access to
 * the containers, collection and connection.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ISectionSet : IENContentObject, IENContainer, IOrderedObjectCollection<ISection>, INamedCollection<ISection>
	{
		ISection VersionSection(ISection section, IAction action);
		bool Saved { get; set; }
		void SetData(string format, object contents);
		IENSectionContainer Container { get; }
		ICollection Collection { get; }
		IENSectionContainer RootContainer { get; }
		string SectionNodeName { get; }
		/// <summary>
		/// IsCached has one overload for each way a section is found: by Key, by index or by XML
		/// element.
		/// </summary>
		bool IsCached(Key key);
		bool IsCached(int index);
		bool IsCached(XmlElement element);
		IConnection Connection { get; }
	}
}
