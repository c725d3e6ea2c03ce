/*
 * Declares the client view of a collection: a named, keyed object that is also a section container
 * and a section set root. It exposes its place in the hierarchy through container, parent and
 * child references, along with its type, state, actions, versions and security grants. A family of
 * Can… queries says whether references or originals may be added, moved, duplicated or removed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface ICollection : IENNamedKeyedObject, IENSectionContainer, IENSectionSetRoot
	{
		int MaxAutosaveInterval { get; set; }
		bool CanDelete(IReference reference);
		IConnection Connection { get; }
		IState State { get; }
		ICollectionType CollectionType { get; }
		bool IsTemplate { get; }
		IReference Container { get; }
		IList<IReference> Children { get; }
		bool IsEditable { get; }
		bool IsViewable { get; }
		bool CanAddOriginal(ICollectionType targetType, bool isTemplate);
		ICollection GetChildCollection(ICollectionType childCollectionType);
		bool CanDuplicateOriginal(ICollection source, bool isTemplate);
		IList<IReference> Parents { get; }
		bool IsAuditable { get; }
		IActions Actions { get; }
		bool CanAddReference(ICollection target);
		bool CanRemoveReference(ICollection target, bool isTemplate);
		bool CanMoveIn(IReference reference);
		bool CanRemoveOriginal(ICollection target, bool isTemplate);
		IAction BaselineVersion { get; }
		IAction CurrentAction { get; }
		IPrivilegeInstances CollectionGrants { get; }
		Key OwnerKey { get; }
		BiasedDate CreationDate { get; }
		BiasedDate ModifiedDate { get; }
		IPrivilegeInstances TransitionTypeGrants { get; }
		int AutosaveInterval { get; }
		bool IsAdministrable { get; }
		ISectionSet SectionSet { get; }
		/// <summary>
		/// InheritsSecurity and MaxAutosaveInterval are the only members here with setters;
		/// everything else is read-only through this interface.
		/// </summary>
		bool InheritsSecurity { get; set; }
		PrivilegeLevel PrivilegeLevel { get; }
		Key ContainerKey { get; }
		bool IsDeletable { get; }
		bool HasInboxSections { get; }
		IInbox Inbox { get; }
		bool HasChildren { get; }
	}
}
