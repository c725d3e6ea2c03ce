using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IFields
	{
		int Count { get; set; }
		bool ContainsName(string name);
	}
}
