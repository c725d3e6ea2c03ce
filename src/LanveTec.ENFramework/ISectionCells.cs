/*
 * Enumerates cells, counts them and returns the cell that belongs to a given IField.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ISectionCells : IEnumerable<ISectionCell>
	{
		ISectionCell this[IField field] { get; }
		int Count { get; }
	}
}
