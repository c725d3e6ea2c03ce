using System;
using System.Collections.Generic;
using System.Xml;
using System.Security;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Summary description for ENCPrivilegeInstances.
	/// </summary>
	public class ENCPrivilegeInstances : IPrivilegeInstances
	{
		private ENCConnection mConnection;
		private string mNodeName;
		private ENCCollection mContainer;

		private List<IPrivilegeInstance> items;

		internal ENCPrivilegeInstances(IConnection connection, ENCCollection container, string nodeName)
		{
			this.mConnection = (ENCConnection) connection;
			this.mContainer = container;
			this.mNodeName = nodeName;
			
		}

		internal ENCCollection Container
		{
			get {return mContainer;}
		}

		internal virtual ENCPrivilegeInstance CreatePrivilegeInstance(XmlElement contents)
		{
			return null;
		}

		internal List<IPrivilegeInstance> LoadPrivilegeInstances(XmlNodeList nodeList)
		{
			List<IPrivilegeInstance> returnList = new List<IPrivilegeInstance>();
			foreach (XmlElement el in nodeList)
			{
				ENCPrivilegeInstance privInst = CreatePrivilegeInstance(el);
				returnList.Add(privInst);
			}
			return returnList;
		}

		internal void LoadItems(XmlElement rootNode)
		{
			//only collection have privilege instances
			this.items = LoadPrivilegeInstances(rootNode.SelectNodes(mNodeName));
		}

		internal void AppendXmlElementCommand(XmlDocument src, string elementType)
		{
			XmlElement commandNode = XmlCommand.AppendCommand(src, "getData");
			XmlElement resultCollectionNode = src.CreateElement(elementType);
			resultCollectionNode.SetAttribute("position", "all");
			this.mContainer.AppendPath(commandNode).AppendChild(resultCollectionNode);
		}

		internal IPrivilegeInstance Add(IPrivilegeInstance pi)
		{
			this.items.Add(pi);
			PrivilegeEventArgs eventArgs = new PrivilegeEventArgs(pi);
			if (mContainer as IConfigurationCollection == null)
			{
				((ENCCollectionType)mContainer.CollectionType).OnAddedPrivilege(eventArgs);
			}
			mContainer.Connection.OnPrivilegeAdded(pi);

			return pi;
		}

		/// <summary>
		/// Adding privilege to collection instance, this type of privilege instances will automatically grant the privilege to the collections in this container.
		/// </summary>
		/// <param name="privilegeKey">The Privilege key</param>
		/// <param name="grantee">The Collection to be granted to this privilege</param>
		/// <returns></returns>
		public virtual IPrivilegeInstance Add(Key privilegeKey, ICollection grantee)
		{
			return null;

		}

		/// <summary>
		/// Adding privilege to transition instance, this type of privilege instances will automatically grant the privilege which is based on the given collection type and the transition type to the collections in this section.
		/// </summary>
		/// <param name="transitionType">The transition type to be granted privilege</param>
		/// <param name="privilegeKey">The Privilege key</param>
		/// <param name="grantee">The state to be granted to the given privilege</param>
		/// <returns></returns>
		public virtual IPrivilegeInstance Add(ITransitionType transitionType, Key privilegeKey, ICollection grantee)
		{
			return null;

		}

		internal virtual void AddMissingPrivilege(IPrivilegeInstance srcPI)
		{
		}

		public void Remove(IPrivilegeInstance privilegeInstance)
		{
			if (this.mContainer.PrivilegeLevel != PrivilegeLevel.FullAccess)
			{
				if (!(this.Container.PrivilegeLevel == PrivilegeLevel.Write && this.Container.State != null
					&& ((ENCState)this.Container.State).CanWriterGrantRead && ((IENKeyedObject)privilegeInstance.Privilege).Key.Value == (int)CoreObjectsPrivilege.Read))
				{//only session won't cause a change in privilege level.
					throw new SecurityException(string.Format("the currently logged in user does not have permission to change the privileges of {0}", this.mContainer.Description()) );
				}
			}
			XmlCommand.DeleteObject(privilegeInstance, null, this.mConnection);
			
			if (this.items.Contains(privilegeInstance))
			{
				this.items.Remove(privilegeInstance);
			}
			PrivilegeEventArgs eventArgs = new PrivilegeEventArgs(privilegeInstance);
			if (mContainer as IConfigurationCollection == null)
			{
				((ENCCollectionType)mContainer.CollectionType).OnDeletedPrivilege(eventArgs);
			}
			
			mContainer.Connection.OnPrivilegeDeleted(privilegeInstance);
		}
		public ICollection<IPrivilegeInstance> UsedGroups
		{
			get
			{
				List<IPrivilegeInstance> list = new List<IPrivilegeInstance>();
				foreach (IPrivilegeInstance pInst in items)
				{
					if (pInst.Target.CollectionType.Key != Container.Connection.UserCollectionTypeKey)
					{
						list.Add(pInst);
					}
				}
				return list.AsReadOnly();
			}
		}
		public ICollection<IPrivilegeInstance> UsedPeople
		{
			get
			{
				List<IPrivilegeInstance> list = new List<IPrivilegeInstance>();
				foreach (IPrivilegeInstance pInst in items)
				{
					if (pInst.Target.CollectionType.Key == Container.Connection.UserCollectionTypeKey)
					{
						list.Add(pInst);
					}
				}
				return list.AsReadOnly();
			}
		}

		public ICollection<IPrivilegeInstance> Items
		{
			get {return items.AsReadOnly();}
		}

		internal Boolean IsLoaded
		{
			get { return this.items != null; }
		}

	}
}
