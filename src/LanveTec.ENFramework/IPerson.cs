/*
 * Declares a named, keyed person with a settable UserName and an ICollection exposed as
 * HomeCollection.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IPerson : IENNamedKeyedObject
	{
		Key Key { get; }
		string UserName { get; set; }
		ICollection HomeCollection { get; }
	}
}
