/*
 * Represents a privilege on the collections within a container collection that are of one
 * collection type and in one state of it. The constructor resolves that state from the nested
 * collectionType/state key elements through the connection's collection types. AppendWhoseNode and
 * AppendData write the state back out in the same nesting, and the Description overloads build
 * text from the privilege, the state and the type's plural name.
 */
using System;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A privilege granted on the collections within a collection that are of a given collection type
	/// and in a given state of that type.
	/// </summary>
	internal class ENCAccessStateGrant : ENCPrivilegeInstance
	{
		private IState state;

		internal ENCAccessStateGrant(ENCCollection container, string nodeName, XmlElement contents) : base(container, nodeName, contents)
		{
			this.state = null;

			XmlElement collectionTypeNode = (XmlElement)contents.SelectSingleNode("collectionType");
			// The state is found only when there is a collectionType element with a key the
			// connection knows and, inside it, a state element with a key. Any other shape leaves
			// the state null and ends in the ArgumentException below, so a grant that has been
			// constructed always has a state.
			if (collectionTypeNode != null && collectionTypeNode.HasAttribute("key"))
			{
				ICollectionType collectionType = this.Container.Connection.CollectionTypes[new Key(collectionTypeNode.GetAttribute("key"))];
				XmlElement stateNode = (XmlElement)collectionTypeNode.SelectSingleNode("state");
				if (collectionType != null && stateNode != null && stateNode.HasAttribute("key"))
				{
					this.state = collectionType.States[new Key(stateNode.GetAttribute("key"))];
				}
			}

			if (this.state == null)
			{
				throw new ArgumentException("there is no collection type and state key specified");
			}
		}

		/// <summary>
		/// Gets the state of the collections to which the privilege applies.
		/// </summary>
		public IState State
		{
			get {return this.state;}
		}

		protected override void AppendWhoseNode(XmlElement resultNode)
		{
			// The grant is identified by its target key and by both the key and the name of its
			// collection type and state, nested as whose/collectionType/state.
			XmlElement whoseNode = (XmlElement)resultNode.AppendChild(resultNode.OwnerDocument.CreateElement("whose"));
			whoseNode.SetAttribute("key", this.TargetKey.ToString());

			XmlElement collectionTypeNode = (XmlElement)whoseNode.AppendChild(resultNode.OwnerDocument.CreateElement("collectionType"));
			collectionTypeNode.SetAttribute("key", this.State.CollectionType.Key.ToString());
			collectionTypeNode.SetAttribute("name", this.State.CollectionType.Name);

			XmlElement stateNode = (XmlElement)collectionTypeNode.AppendChild(resultNode.OwnerDocument.CreateElement("state"));
			stateNode.SetAttribute("key", this.State.Key.ToString());
			stateNode.SetAttribute("name", this.State.Name);
		}

		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement newRootNode = base.AppendData(rootNode, depth);
			if (this.State != null)
			{
				XmlElement collectionTypeNode = (XmlElement)newRootNode.AppendChild(rootNode.OwnerDocument.CreateElement("collectionType"));
				XmlElement stateNode = (XmlElement)collectionTypeNode.AppendChild(rootNode.OwnerDocument.CreateElement("state"));
				// For depth "export" only names are written; for any other depth only keys are
				// written, in the collectionType/state nesting that the constructor reads.
				if (depth == "export")
				{
					collectionTypeNode.SetAttribute("name", this.State.CollectionType.Name);
					stateNode.SetAttribute("name", this.State.Name);
				}
				else
				{
					collectionTypeNode.SetAttribute("key", this.State.CollectionType.Key.ToString());
					stateNode.SetAttribute("key", this.State.Key.ToString());
				}
			}
			return newRootNode;
		}

		public override string Description(DescriptionUsages flags)
		{
			string returnStr = string.Format("{0} {1} {2}", this.Privilege.Name, this.State.Name, this.State.CollectionType.PluralName);
			// The test holds only when flags has no bit other than HighLevel. With flags =
			// HighLevel, only the privilege, state and plural type name are returned; any other
			// bit also appends the container's description.
			if ((flags | DescriptionUsages.HighLevel) == DescriptionUsages.HighLevel)
			{
				return returnStr;
			}

			return returnStr + " of " + ((IENObject)this.Container).Description(flags);
		}

		/// <summary>
		/// Returns a string that describes this instance
		/// </summary>
		/// <returns>A string that describes this instance</returns>
		public override string Description()
		{
			string returnStr = string.Format("{0} {1} {2}", this.Privilege.Name, this.State.Name, this.State.CollectionType.PluralName);
			return returnStr + " of " + ((IENObject)this.Container).Description();
		}
	}
}
