using System;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Stands for an object that a path leads to but that does not exist,
	/// as a position past the last reference or a key of an object that has been deleted.
	/// </summary>
	public class NonexistentObject : IENObject
	{
		private IENObject mContainer;
		private string mToType;

		/// <summary>
		/// Creates the stand-in of a missing object
		/// </summary>
		/// <param name="container">The object within which the object was sought, or null for the connection</param>
		/// <param name="toType">The type of the object sought ("collection", "reference")</param>
		public NonexistentObject(IENObject container, string toType)
		{
			mContainer = container;
			mToType = toType;
		}

		/// <summary>
		/// Describes the missing object, as in "nonexistent reference in the collection "Home""
		/// </summary>
		public string Description()
		{
			return Description(DescriptionUsages.None);
		}

		/// <summary>
		/// Describes the missing object, as in "nonexistent reference in the collection "Home""
		/// </summary>
		public string Description(DescriptionUsages flags)
		{
			string result = "nonexistent " + mToType;
			if ((flags & DescriptionUsages.TypeOnly) == 0 && mContainer != null)
				result += " in the " + mContainer.Description();
			if ((flags & (DescriptionUsages.CaseModify | DescriptionUsages.StartSentence | DescriptionUsages.Title)) != 0)
				result = "N" + result.Substring(1);
			return result;
		}

		/// <summary>
		/// Appends an empty element named for the type of the missing object
		/// </summary>
		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			return (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement(mToType));
		}

		public XmlElement AppendPath(XmlElement rootNode)
		{
			return AppendPath(rootNode, false);
		}

		/// <summary>
		/// Appends the path of the container, and within it an element named for the type of the missing object
		/// </summary>
		public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement containerNode = mContainer == null ? rootNode : mContainer.AppendPath(rootNode, isPersistent);
			return (XmlElement)containerNode.AppendChild(rootNode.OwnerDocument.CreateElement(mToType));
		}

		public override string ToString()
		{
			return Description();
		}
	}
}
