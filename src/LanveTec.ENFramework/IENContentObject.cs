/*
 * Declares a keyed, saveable content object that belongs to a section set, reports whether it is
 * editable and receives content-changing notifications.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IENContentObject : IENKeyedObject, IENCollectionObject
	{
		void OnContentChanging(IENContentObject contentObject);
		ISectionSet SectionSet { get; }
		bool IsEditable { get; }
	}
}
