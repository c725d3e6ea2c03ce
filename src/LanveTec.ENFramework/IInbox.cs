/*
 * Groups the container, named-object, section-container and section-set root and host roles into
 * one type that adds no members.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IInbox : IENContainer, IENNamedObject, IENSectionContainer, IENSectionSetRoot, IENSectionSetHost
	{
	}
}
