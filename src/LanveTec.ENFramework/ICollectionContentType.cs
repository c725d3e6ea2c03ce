/*
 * Declares a keyed content-type entry that points at a target collection type and carries settable
 * flags for creating, duplicating, moving, removing, deleting and template targets.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ICollectionContentType : IENNamedKeyedObject
	{
		bool IsTemplateTarget { get; set; }
		ICollectionType TargetType { get; }
		bool IsDeletable { get; set; }
		bool IsCreatable { get; set; }
		bool IsDuplicatable { get; set; }
		bool IsMovable { get; set; }
		bool IsRemovable { get; set; }
		Key Key { get; }
	}
}
