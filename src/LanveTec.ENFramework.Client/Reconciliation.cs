/*
 * Holds one reconciliation entry: a Key and OfflineKey, descriptive text, offline XML data, and
 * Name for display.
 */
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	class Reconciliation
	{
		internal Key Key;
		internal Key OfflineKey;
		internal string Description;
		internal string Name;
		internal string Changes;
		internal string ChangeDescriptions;
		internal XmlElement OfflineData;
		internal XmlElement dataNode;

		internal Reconciliation()
		{
		}

		override public string ToString()
		{
			return Name;
		}
	}
}
