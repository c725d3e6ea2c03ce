/*
 * Declares an ordered layout box that holds a field, an orientation and child boxes, so boxes form
 * a tree.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IBox : IENOrderedObject
	{
		IBoxes Children { get; }
		IField Field { get; }
		BoxOrientation Orientation { get; }
	}
}
