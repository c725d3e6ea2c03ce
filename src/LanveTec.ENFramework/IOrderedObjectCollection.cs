/*
 * Extends the keyed object collection so that items can be read by integer position as well as by
 * Key.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IOrderedObjectCollection<T> : IObjectCollection<T>
	{
		T this[int index] { get; }
	}
}
