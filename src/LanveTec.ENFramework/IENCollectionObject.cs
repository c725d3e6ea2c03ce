using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	public interface IENCollectionObject
	{
		void OnSaved(XmlElement resultParent);
	}
}
