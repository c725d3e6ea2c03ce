/*
 * Declares a keyed object, owned by a collection, that describes itself either plainly or
 * according to usage flags.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IAddinHostContainer : IENKeyedObject
	{
		string Description();
		string Description(DescriptionUsages flags);
		ICollection Collection { get; }
	}
}
