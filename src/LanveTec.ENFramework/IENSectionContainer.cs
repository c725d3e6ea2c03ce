/*
 * Declares an owner of sections. It answers whether sections may be added, deleted, renamed or
 * edited, and is told when content is changing, has changed or is unchanged and when a section is
 * being added. It supplies its collection, its version, the noun used in section titles and the
 * XML node names for sections and section sets.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IENSectionContainer : IENObject
	{
		void OnContentUnchanged(IENContentObject contentObject);
		void OnContentChanged(IENContentObject contentObject, string description);
		bool CanAddDefaultSection();
		bool CanAddSection(ISectionConfiguration sectionConfiguration);
		bool CanDeleteSection(ISection section);
		bool CanRenameSection(ISection section);
		void OnSectionAdding(ISectionSet sectionSet);
		void OnContentChanging(IENContentObject contentObject);
		bool IsSectionEditable(ISection section);
		string SectionTitleNoun { get; }
		IAction Version { get; }
		ISectionSet VersionSectionSet(ISectionSet sectionSet, IAction action);
		ICollection Collection { get; }
		string ContainerTypeName { get; }
		string SectionNodeName { get; }
		string SectionSetNodeName { get; }
	}
}
