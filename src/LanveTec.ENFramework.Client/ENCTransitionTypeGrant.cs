/*
 * Represents a privilege grant tied to one transition type, which is reached through a chain of
 * collection type, state and transition type. The constructor resolves that chain from the keys in
 * the contents XML. AppendWhoseNode and AppendData write the chain back out as XML, and
 * Description turns it into readable text.
 */
#region usings

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;


#endregion

namespace LanveTec.ENFramework.Client
{
	internal class ENCTransitionTypeGrant : ENCPrivilegeInstance
	{
		#region constructor
		/// <summary>
		/// If the collectionType element is missing, has no key or names an unknown type,
		/// mTransitionType stays null. Once the type is found, a missing state key throws, while an
		/// unknown state leaves the grant null; under a found state, a missing transition key
		/// throws.
		/// </summary>
		internal ENCTransitionTypeGrant(ENCCollection container, string nodeName, XmlElement contents) : base(container, nodeName, contents)
		{
			mTransitionType = null;
			XmlElement collectionTypeElement = (XmlElement)contents.SelectSingleNode("collectionType");
			ICollectionType ct = null;
			if (collectionTypeElement != null && collectionTypeElement.HasAttribute("key"))
			{
				ct = this.Container.Connection.CollectionTypes[new Key(collectionTypeElement.GetAttribute("key"))];
			}
			if (ct != null)
			{
				IState state;
				XmlNode xn = collectionTypeElement.SelectSingleNode("state/@key");
				state = null;
				if (xn != null)
				{
					state = ct.States[new Key(xn.InnerText)];
				}
				else
					throw new FrameworkException("there is no state key specified");
				if (state != null)
				{
					xn = collectionTypeElement.SelectSingleNode("state/transitionType/@key");
					if (xn != null)
					{
						this.mTransitionType = state.TransitionTypes[new Key(xn.InnerText)];
					}
					else
						throw new FrameworkException("there is no transitionType key specified");
				}
			}
		}

		#endregion

		ITransitionType mTransitionType;
		public override ITransitionType TransitionType
		{
			get
			{
				return this.mTransitionType;
			}
		}

		/// <summary>
		/// Requires a non-null TransitionType, since the source state and collection type are read
		/// from it without a check. The whose element nests collection type, state and transition
		/// type, each carrying both key and name.
		/// </summary>
		protected override void AppendWhoseNode(XmlElement resultNode)
		{
			#region append whose node
			XmlElement whose = (XmlElement)resultNode.AppendChild(resultNode.OwnerDocument.CreateElement("whose"));
			whose.SetAttribute("key", this.TargetKey.ToString());

			XmlElement xe;
			XmlElement collectionType = (XmlElement)whose.AppendChild(resultNode.OwnerDocument.CreateElement("collectionType"));
			IState st = this.TransitionType.SourceState;
			ICollectionType ct = st.CollectionType;
			collectionType.SetAttribute("key", ct.Key.ToString());
			collectionType.SetAttribute("name", ct.Name.ToString());
			xe = (XmlElement)collectionType.AppendChild(resultNode.OwnerDocument.CreateElement("state"));
			xe.SetAttribute("key", st.Key.ToString());
			xe.SetAttribute("name", st.Name.ToString());
			xe = (XmlElement)xe.AppendChild(resultNode.OwnerDocument.CreateElement("transitionType"));
			xe.SetAttribute("key", this.TransitionType.Key.ToString());
			xe.SetAttribute("name", this.TransitionType.Name.ToString());
			#endregion
		}


		/// <summary>
		/// When depth is "export", names are written; at any other depth, keys are written. A null
		/// transition type adds nothing beyond the base data.
		/// </summary>
		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement result = base.AppendData(rootNode, depth);

			if (this.TransitionType != null)
			{
				XmlElement ct = (XmlElement)result.AppendChild(rootNode.OwnerDocument.CreateElement("collectionType"));
				if (depth == "export")
				{
					ct.SetAttribute("name", this.TransitionType.SourceState.CollectionType.Name);
				}
				else
				{
					ct.SetAttribute("key", ((IENKeyedObject)this.TransitionType.SourceState.CollectionType).Key.ToString());
				}
				XmlElement st = (XmlElement)ct.AppendChild(rootNode.OwnerDocument.CreateElement("state"));
				if (depth == "export")
				{
					st.SetAttribute("name", this.TransitionType.SourceState.Name);
				}
				else
				{
					st.SetAttribute("key", ((IENKeyedObject)this.TransitionType.SourceState).Key.ToString());
				}
				XmlElement tt = (XmlElement)st.AppendChild(rootNode.OwnerDocument.CreateElement("transitionType"));
				if (depth == "export")
				{
					tt.SetAttribute("name", this.TransitionType.Name);
				}
				else
				{
					tt.SetAttribute("key", ((IENKeyedObject)this.TransitionType).Key.ToString());
				}
			}
			return result;
		}
		/// <summary>
		/// Returns a string that describes this instance
		/// </summary>
		/// <returns>A string that describes this instance</returns>
		public override string Description(DescriptionUsages flags)
		{
			// Transition "to Approved" from state "Draft" of type "Report" gives "Draft Report to
			// Approved", and a transition named "Approve" gives "Approve Draft Report". The NoPath
			// flag omits the " within ..." container suffix.
			string path;
			if (this.TransitionType == null)
				path = string.Empty;
			else if (this.TransitionType.Name.StartsWith("to "))
				path = this.TransitionType.SourceState.Name + " " + this.TransitionType.SourceState.CollectionType.Name + " " + this.TransitionType.Name;
			else
				path = this.TransitionType.Name + " " + this.TransitionType.SourceState.Name + " " + this.TransitionType.SourceState.CollectionType.Name;
			if (((int)flags & (int)DescriptionUsages.NoPath) == (int)DescriptionUsages.NoPath)
				return path;
			else
				return path + " within " + this.Container.Description(flags);
		}
		public override string Description()
		{
			return this.Description(DescriptionUsages.None);
		}
	}
}
