using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IStates
	{
		ITransitionType GetTransitionType(Key key);
		ITransitionType GetTransitionType(string name);
		int Count { get; set; }
	}
}
