/*
 * Turns a user name into its Key with GetKeyByUserName, then turns that Key into the IPerson
 * through the indexer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	public interface IPeople
	{
		Key GetKeyByUserName(string userName);
		IPerson this[Key key] { get; }
	}
}
