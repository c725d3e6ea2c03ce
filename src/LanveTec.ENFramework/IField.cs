/*
 * Declares a named, keyed container object that exposes an IENField Tag and an IAddinHosts set
 * called FieldListeners.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IField : IENNamedKeyedObject, IENContainer
	{
		IENField Tag { get; }
		IAddinHosts FieldListeners { get; }
	}
}
