/*
 * Names the ordered, keyed collection of IPrivilege objects as its own type, adding no members.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IPrivileges : IOrderedObjectCollection<IPrivilege>
	{
	}
}
