/*
 * Named root object bound to a connection that can be renamed and saved, and that receives the XML
 * result of a save.
 */
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	interface IENRootObject : IENNamedObject
	{
		IConnection Connection { get; }
		void UpdateName(string newName);
		void Save();
		bool Saved { get; }
		void OnSaved(XmlElement resultParent);
	}



}
