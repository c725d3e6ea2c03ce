/*
 * Represents privilege grants on a collection as objects built from XML elements, and adds new
 * collection grants by sending a command to the server. ENCCollectionGrants first checks the
 * container's privilege level. It then sends a create command built by GetAddPrivilegeCommand
 * through the connection, wraps the returned "create/collectionGrant" element in an
 * ENCPrivilegeInstance, and registers it through the base Add, which raises the added-privilege
 * events. ENCPrivilegeInstance keeps only the target and privilege keys from its XML and looks up
 * the matching objects from the connection the first time they are read. ENCAccessTypeGrant adds a
 * required collection type, read from a child element, which also shapes its path XML, data XML
 * and description.
 */
using System;
using System.Xml;

using LanveTec.ENFramework.Configuration;

namespace LanveTec.ENFramework.Client
{
	internal class ENCCollectionGrants : ENCPrivilegeInstances
	{
		internal ENCCollectionGrants(IConnection connection, ENCCollection container, string nodeName): base(connection, container, nodeName)
		{
		}

		internal override ENCPrivilegeInstance CreatePrivilegeInstance(XmlElement contents)
		{
			// Loaded instances get the fixed node name "collectionGrant", the same element name
			// the add command creates and the result is read back from.
			return new ENCPrivilegeInstance(this.Container, "collectionGrant", contents);
		}

		private XmlDocument GetAddPrivilegeCommand(Key privilegeKey, ICollection grantee)
		{
			XmlDocument src = new XmlDocument();
			// The "data" child carries the grantee's key as targetKey and the privilege key as
			// privilegeKey, the same attribute names the ENCPrivilegeInstance constructor reads
			// back.
			XmlElement commandNode = XmlCommand.CreateCreateCommand(src, "collectionGrant", "end", this.Container);
			XmlElement dataNode = (XmlElement)commandNode.AppendChild(src.CreateElement("data"));

			dataNode.SetAttribute("targetKey", grantee.Key.ToString());
			dataNode.SetAttribute("privilegeKey", privilegeKey.ToString());

			return src;
		}

		/// <summary>
		/// Adding privilege to collection instance, this type of privilege instances will automatically grant the privilege to the collections in this container.
		/// </summary>
		/// <param name="privilegeKey">The Privilege key</param>
		/// <param name="grantee">The Collection to be granted to this privilege</param>
		/// <returns></returns>
		public override IPrivilegeInstance Add(Key privilegeKey, ICollection grantee)
		{
			// Full access always passes. A writer passes only when the container's state exists,
			// allows writers to grant read, and the key is the core Read privilege. For example,
			// Write level with CanWriterGrantRead true and the Read key is allowed, while the same
			// request with any other privilege throws. Either way the check runs before any
			// command is sent.
			if (this.Container.PrivilegeLevel != PrivilegeLevel.FullAccess)
			{
				if (!(this.Container.PrivilegeLevel == PrivilegeLevel.Write && this.Container.State != null
					&& ((ENCState)this.Container.State).CanWriterGrantRead && privilegeKey.Value == (int)CoreObjectsPrivilege.Read))
				{//only session won't cause a change in privilege level.
					throw new System.Security.SecurityException(string.Format("the currently logged in user does not have permission to change the privileges of {0}", this.Container.Description()) );
				}
			}

			XmlElement commandResult = this.Container.Connection.DoCommands(GetAddPrivilegeCommand(privilegeKey, grantee));

			// The instance is built from the element the server returns, so its keys come from the
			// server rather than from the arguments. The base Add appends it to the item list, so
			// LoadItems must have run first.
			IPrivilegeInstance pi = new ENCPrivilegeInstance(this.Container, "collectionGrant", (XmlElement)commandResult.SelectSingleNode("create/collectionGrant"));
			return this.Add(pi);
		}

		internal override void AddMissingPrivilege(IPrivilegeInstance srcPI)
		{
			// Only target keys are compared. Any existing grant to the same target makes this a
			// no-op, even if its privilege differs from the source's.
			foreach (IPrivilegeInstance pi in this.Items)
			{
				if (((IENKeyedObject)srcPI.Target).Key == ((IENKeyedObject)pi.Target).Key)
				{
					return;
				}
			}
			// Goes through the checked Add, so the same privilege-level rules and server command
			// apply as for a direct add.
			this.Add(((IENKeyedObject)srcPI.Privilege).Key, srcPI.Target);
		}
	}

	/// <summary>
	/// Summary description for PrivilegeInstance.
	/// </summary>
	public class ENCPrivilegeInstance : IPrivilegeInstance, IENRootObject, IENNamedObject, IENObject
	{
		private ENCConnection mConnection;
		private string mNodeName;
		private ENCCollection mContainer;
		private IPrivilege mPrivilege;
		private Key mPrivilegeKey;
		private ENCCollection mTarget;
		private Key mTargetKey;
		/// <summary>
		/// Starts true and is cleared only by SetPrivilege; OnSaved sets it back to true.
		/// </summary>
		private bool mSaved = true;

		internal ENCPrivilegeInstance(ENCCollection container, string nodeName, XmlElement contents)
		{
			this.mConnection = container.Connection;
			this.mContainer = container;
			this.mNodeName = nodeName;
			this.mSaved = true;
			this.mPrivilege = null;
			this.mTarget = null;

			// A missing attribute leaves its key null. Target then returns null, and Privilege
			// looks up with a null key.
			if (contents.HasAttribute("targetKey"))
			{
				this.mTargetKey = new Key(contents.GetAttribute("targetKey"));
			}

			if (contents.HasAttribute("privilegeKey"))
			{
				this.mPrivilegeKey = new Key(contents.GetAttribute("privilegeKey"));
			}
		}

		internal void SetPrivilege(IPrivilege privilege)
		{
			// Requires full access, with no exception for writers, unlike Add and Remove on the
			// collection.
			if (this.mContainer.PrivilegeLevel != PrivilegeLevel.FullAccess)
			{
				throw new System.Security.SecurityException(string.Format("the currently logged in user does not have permission to change the security of {0}", ((IENObject)this.mContainer).Description()));
			}

			this.mPrivilege = privilege;
			this.mPrivilegeKey = privilege.Key;
			// Marking the instance unsaved before calling Save is what makes Save actually send
			// the command; the events are raised only after that.
			this.mSaved = false;

			((IENRootObject)this).Save();

			PrivilegeEventArgs eventArgs = new PrivilegeEventArgs(this);

			// Configuration collections skip the collection-type event; the connection-level event
			// is raised in every case.
			if (this.mContainer as IConfigurationCollection == null)
			{
				((ENCCollectionType)this.mContainer.CollectionType).OnChangedPrivilege(eventArgs);
			}

			this.mContainer.Connection.OnPrivilegeChanged(this);
		}

		/// <summary>
		/// Get Collection owning the privilege.
		/// </summary>
		public ICollection Container
		{
			get {return this.mContainer;}
		}

		/// <summary>
		/// Get Privilege this instance represents.
		/// </summary>
		public IPrivilege Privilege
		{
			// The result of the lookup is cached. A null result is not cached, so the lookup is
			// repeated on the next read.
			get {return this.mPrivilege == null ? this.mPrivilege = this.mConnection.AccessPrivileges[this.mPrivilegeKey] : this.mPrivilege;}
		}

		/// <summary>
		/// Get the key of the collection or state to which the privilege is applied/granted.
		/// </summary>
		protected Key TargetKey
		{
			get {return this.mTargetKey;}
		}

		/// <summary>
		/// Get the collection or state to which the privilege is applied/granted.
		/// </summary>
		public ICollection Target
		{
			// Lazy like Privilege, but guarded by the key, so an instance without a targetKey
			// returns null without any lookup.
			get {return this.mTarget == null && this.mTargetKey != null ? this.mTarget = (ENCCollection)this.mConnection.Collections[this.mTargetKey] : this.mTarget;}
		}

		/// <summary>
		/// Get Transition Type
		/// </summary>
		public virtual ITransitionType TransitionType
		{
			get {return null;}
		}

		protected virtual void AppendWhoseNode(XmlElement resultNode)
		{
			// The base path identifies the instance by its target key alone.
			resultNode.SetAttribute("key", this.mTargetKey.ToString());
		}

		/// <summary>
		/// Append XMLElement to return path to this collection
		/// </summary>
		/// <param name="rootNode"></param>
		/// <returns></returns>
		public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			// The instance element is filled first, then attached under the element returned by
			// the container's own AppendPath, so the instance is nested inside the container's
			// path. The instance element is returned, not the root.
			XmlElement returnValue = rootNode.OwnerDocument.CreateElement(this.mNodeName);
			this.AppendWhoseNode(returnValue);

			((IENObject)this.Container).AppendPath(rootNode, isPersistent).AppendChild(returnValue);

			return returnValue;
		}

		/// <summary>
		/// Append XMLElement to return path to this collection
		/// </summary>
		/// <param name="rootNode"></param>
		/// <returns></returns>
		public XmlElement AppendPath(XmlElement rootNode)
		{
			return this.AppendPath(rootNode, false);
		}

		/// <summary>
		/// This method must be overridden to return the correct information
		/// </summary>
		/// <param name="flags"></param>
		/// <returns></returns>
		public virtual string Description(DescriptionUsages flags)
		{
			string containerString;
			if (this.Container is ICollectionType)
			{
				containerString = "This Collection Type";
			}
			else if (this.Container is ISectionType)
			{
				containerString = "This Section Type";
			}
			else if ((flags | DescriptionUsages.HighLevel) == DescriptionUsages.HighLevel)
			{
				containerString = "All Collections";
			}
			else
			{
				containerString = string.Format("All Collections within {0}", ((IENObject)this.Container).Description(flags));
			}

			return string.Format("{0} {1}", ((IENNamedObject)this.Privilege).Name, containerString);
		}

		/// <summary>
		/// must be overridden to return the correct information
		/// </summary>
		/// <returns></returns>
		public virtual string Description()
		{
			return this.Description(0);
		}

		public virtual XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement el = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement(this.mNodeName));
			// Both values are resolved through the lazy Target and Privilege lookups. The depth
			// argument is not used at this level.
			el.SetAttribute("targetKey", this.Target.Key.ToString());
			el.SetAttribute("privilegeKey", this.Privilege.Key.ToString());
			return el;
		}

		#region IENRootObject Members

		IConnection IENRootObject.Connection
		{
			get { return this.mConnection; }
		}

		void IENRootObject.UpdateName(String newName)
		{
			throw new NotSupportedException("The method or operation is not implemented.");
		}

		void IENRootObject.Save()
		{
			// Nothing is sent when the instance is already saved. After a save, the container's
			// privilege level is invalidated so that it reflects the new grant.
			if (!this.mSaved)
			{
				XmlCommand.Save(this);
				this.mContainer.InvalidatePrivilegeLevel();
			}
		}

		bool IENRootObject.Saved
		{
			get { return this.mSaved; }
		}

		void IENRootObject.OnSaved(XmlElement resultParent)
		{
			this.mSaved = true;
		}

		#endregion

		#region IENNamedObject Members

		String IENNamedObject.Name
		{
			// The instance's name is the name of the grantee it targets.
			get { return ((IENNamedObject)this.Target).Name; }
		}

		#endregion
	}

	internal class ENCAccessTypeGrant : ENCPrivilegeInstance
	{
		private LanveTec.ENFramework.ICollectionType collectionType;

		internal ENCAccessTypeGrant(ENCCollection container, string nodeName, XmlElement contents): base(container, nodeName, contents)
		{
			this.collectionType = null;

			XmlElement collectionTypeNode = (XmlElement)contents.SelectSingleNode("collectionType");
			if (collectionTypeNode != null && collectionTypeNode.HasAttribute("key"))
			{
				this.collectionType = this.Container.Connection.CollectionTypes[new Key(collectionTypeNode.GetAttribute("key"))];
			}

			// Construction fails unless a collectionType child with a key exists and the key
			// resolves through the connection's collection types.
			if (this.collectionType == null)
			{
				throw new ArgumentException("there is no collection type key specified");
			}
		}

		protected override void AppendWhoseNode(XmlElement resultNode)
		{
			// Access-type grants wrap the target key in a "whose" element that also carries the
			// collection type's key and name.
			XmlElement whoseNode = (XmlElement)resultNode.AppendChild(resultNode.OwnerDocument.CreateElement("whose"));
			whoseNode.SetAttribute("key", this.TargetKey.ToString());

			XmlElement collectionTypeNode = (XmlElement)whoseNode.AppendChild(resultNode.OwnerDocument.CreateElement("collectionType"));
			collectionTypeNode.SetAttribute("key", this.CollectionType.Key.ToString());
			collectionTypeNode.SetAttribute("name", this.CollectionType.Name);
		}
		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement newRootNode = base.AppendData (rootNode, depth);
			if(this.CollectionType != null)
			{
				XmlElement collectionNode = (XmlElement)newRootNode.AppendChild(rootNode.OwnerDocument.CreateElement("collectionType"));
				// An export depth writes the type's name; any other depth writes its key.
				if(depth == "export")
				{
					collectionNode.SetAttribute("name", this.CollectionType.Name);
				}
				else
				{
					collectionNode.SetAttribute("key", this.CollectionType.Key.ToString());
				}

			}
			return newRootNode;
		}
		public override string Description(DescriptionUsages flags)
		{
			string returnStr = string.Format("{0} {1}", this.Privilege.Name, this.CollectionType.PluralName);
			// At high level only the privilege and the type's plural name are given; otherwise "
			// of " and the container's description are appended.
			if ((flags | DescriptionUsages.HighLevel) == DescriptionUsages.HighLevel)
			{
				return returnStr;
			}

			return returnStr + " of " + ((IENObject)this.Container).Description(flags);
		}
		/// <summary>
		/// must be overridden to return the correct information
		/// </summary>
		/// <returns></returns>
		public override string Description()
		{
			// Unlike the flag overload called with 0, this always appends the container
			// description.
			string returnStr = string.Format("{0} {1}", this.Privilege.Name, this.CollectionType.PluralName);
			return returnStr + " of " + ((IENObject)this.Container).Description();
		}

		public ICollectionType CollectionType
		{
			get {return this.collectionType;}
		}
	}
}
