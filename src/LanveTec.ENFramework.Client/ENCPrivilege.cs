/*
 * Represents a privilege read from an element's key and name attributes, with its nouns fixed to
 * "privilege"; of its root-object members, only OnSaved has an effect, and it sets Saved to true.
 */
using System.Xml;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	public class ENCPrivilege : ENNamedObject, IENRootObject, IPrivilege
	{
		internal ENCPrivilege (IConnection connection, XmlElement contents) 
			: base(connection, new Key(contents.GetAttribute("key")), NonNull.NonNullString(contents.GetAttribute("name")))
		{}

		protected override string DescriptionNoun
		{
			get {return "privilege";}
		}

		protected override string TitleNoun
		{
			get {return "Privilege";}
		}

		protected override string NodeName
		{
			get {return "privilege";}
		}

		// No implementation at this time
		void IENRootObject.Save () {}

		// No implementation at this time
		void IENRootObject.UpdateName (string newName) {}

		public void OnSaved(XmlElement resultParent)
		{
			Saved = true;
		}
	}
}
