/*
 * Declares a keyed object with a settable index that can also be shifted by a delta.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IENOrderedObject : IENKeyedObject
	{
		void IncrementPosition(int delta);
		int Index { get; set; }
	}
}
