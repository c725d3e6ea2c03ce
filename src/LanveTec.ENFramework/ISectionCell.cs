/*
 * Pairs an ISection with one IField as a content object and reports whether that cell is editable.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ISectionCell : IENContentObject
	{
		ISection Section { get; }
		IField Field { get; }
		bool IsEditable { get; }
	}
}
