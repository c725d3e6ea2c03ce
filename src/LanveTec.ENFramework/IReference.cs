/*
 * Declares a named, keyed, ordered object that links a container collection to a target
 * collection, with an IsOriginal flag and a Path.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface IReference : IENNamedKeyedObject, IENOrderedObject
	{
		ICollection Target { get; }
		ICollection Container { get; }
		bool IsOriginal { get; }
		object Path { get; }
	}
}
