/*
 * Holds states both in order and by name, and also looks up an ITransitionType by Key or by name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IStates : IOrderedObjectCollection<IState>, INamedCollection<IState>
	{
		ITransitionType GetTransitionType(Key key);
		ITransitionType GetTransitionType(string name);
	}
}
