/*
 * Ties an IPrivilege to a container ICollection, a target ICollection and an ITransitionType, and
 * describes itself as text with or without DescriptionUsages flags.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IPrivilegeInstance
	{
		ICollection Container { get; }
		ICollection Target { get; }
		IPrivilege Privilege { get; }
		string Description(DescriptionUsages flags);
		string Description();
		ITransitionType TransitionType { get; }
	}
}
