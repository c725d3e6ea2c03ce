/*
 * Declares an ordered form that exposes its section configuration, a root IBox and an image
 * IField.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface ISectionForm : IENOrderedObject
	{
		IField ImageField { get; }
		ISectionConfiguration SectionConfiguration { get; }
		IBox RootBox { get; }
	}
}
