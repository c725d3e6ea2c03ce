/*
 * Declares a keyed configuration object tied to a connection, with a settable Saved flag.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IENConfigurationObject : IENKeyedObject
	{
		IConnection Connection { get; }
		bool Saved { get; set; }
	}
}
