/*
 * Declares an object that is notified, with the parent element of the result, once it has been
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface IENCollectionObject : IENObject
	{
		void OnSaved(XmlElement resultParent);
	}
}
