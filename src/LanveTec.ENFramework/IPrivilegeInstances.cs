/*
 * Holds privilege instances in Items: each Add builds one from a privilege Key and a grantee
 * collection, with or without a transition type, and Remove takes one out.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IPrivilegeInstances
	{
		IPrivilegeInstance Add(Key privilegeKey, ICollection grantee);
		IPrivilegeInstance Add(ITransitionType transitionType, Key privilegeKey, ICollection grantee);
		ICollection<IPrivilegeInstance> Items { get; }
		void Remove(IPrivilegeInstance privilegeInstance);
	}
}
