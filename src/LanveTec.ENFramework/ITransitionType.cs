/*
 * Declares a named, keyed, ordered container that links a source state to a target state and
 * appends its own data to XML at a given depth.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ITransitionType : IENNamedKeyedObject, IENOrderedObject, IENContainer
	{
		IState TargetState { get; }
		XmlElement AppendData(XmlElement rootNode, string depth);
		IState SourceState { get; }
	}
}
