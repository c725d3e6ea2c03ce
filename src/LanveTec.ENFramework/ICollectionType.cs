/*
 * Declares a collection type, which is itself an ICollection. It adds icon and plural names,
 * add-in hosts for commands, form tools and listeners, its states, and settable flags for which
 * collection and section types or references it may contain. CanAddReference gains an overload
 * that takes a type and a template flag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ICollectionType : ICollection
	{
		string IconName { get; set; }
		IAddinHosts Commands { get; }
		string PluralName { get; set; }
		bool CanAddOriginal(ICollectionType targetType, bool isTemplate);
		bool CanContainCollectionTypeReferences { get; set; }
		bool CanContainSectionTypeReferences { get; set; }
		bool CanAddReference(ICollection target);
		bool CanAddReference(ICollectionType targetType, bool isTemplate);
		bool CanContainCollectionTypes { get; set; }
		bool CanContainSectionTypes { get; set; }
		string Description(DescriptionUsages flags);
		IStates States { get; }
		IAddinHosts FormTools { get; }
		IAddinHosts CollectionListeners { get; }
		bool IsAuditableType { get; set; }
		bool IsViewable { get; }
		ISectionSet SectionSet { get; }
	}
}
