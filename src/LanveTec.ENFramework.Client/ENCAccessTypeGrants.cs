using System;
using System.Collections.Generic;
using System.Security;
using System.Xml;
using System.Collections;

namespace LanveTec.ENFramework.Client
{
	/// <summary>A list of collection access type grant privileges.</summary>
	/// <remarks>
	///	<para>
	/// Collections are represented on the server by tables of keys. That is, each collection has a table containing
	/// a list of keys from a curated entity of a specific type. For this reason, it is impossible to give access to
	/// an individual key(s) of a collection. However individual elements of a collection may be carefully controlled
	/// (such as which elements can be seen by which individuals). Access to create collections is controlled by
	/// collection access type grants. You access the type privileges through a collection's
	/// <see cref="ENCCollection.AccessTypeGrants"/> property. Use this class's <see cref="Add"/> method to create a
	/// new <see cref="ENCAccessTypeGrant"/> on the server.
	///	</para>
	/// </remarks>
	internal class ENCAccessTypeGrants : ENCPrivilegeInstances
	{
		internal ENCAccessTypeGrants(IConnection connection, ENCCollection container, string nodeName)
			: base(connection, container, nodeName)
		{
		}

		internal override ENCPrivilegeInstance CreatePrivilegeInstance(System.Xml.XmlElement contents)
		{
			// The node name must match the element name the server returns for grants.
			return new ENCAccessTypeGrant(Container, "accessTypeGrant", contents);
		}

		private XmlDocument GetAddPrivilegeCommand(ICollectionType collectionType, Key privilegeKey, ICollection grantee)
		{
			XmlDocument result = new XmlDocument();
			// Builds a "create" command for an accessTypeGrant under the container. The data
			// element carries the grantee's key as targetKey, the privilege key, and the
			// collection type's path.
			XmlElement createCommand = XmlCommand.CreateCreateCommand(result, "accessTypeGrant", "end", this.Container);
			XmlElement data = (XmlElement) createCommand.AppendChild(result.CreateElement("data"));
			data.SetAttribute("targetKey", ((IENKeyedObject)grantee).Key.ToString());
			data.SetAttribute("privilegeKey", privilegeKey.ToString());
			((IENObject)collectionType).AppendPath(data);
			return result;
		}

		/// <summary>Grants a privilege to a grantee for creation of a collection type.</summary>
		/// <remarks>
		///	<para>
		/// The privilege will be persisted to the database and will affect the current and all future curation sessions.
		///	</para>
		/// <para>
		/// The privileges may be <see cref="EN.Administrator"/> or <see cref="EN.Writer"/>. Although the list is extensible, larger
		/// privilege values imply lower privileges. This method will fail if the logged in user does not have
		/// administration privilege to the collection.
		/// </para>
		/// </remarks>
		/// <param name="collectionType">The collection type whose creation you want to allow.</param>
		/// <param name="privilegeKey">The privilege to be granted.</param>
		/// <param name="grantee">The party to whom access is being granted, such as an ENCUser or
		/// <see cref="ENCPrivilegeGrouping"/>.</param>
		/// <exception cref="SecurityException">The logged in user does not have write access to the collection.</exception>
		/// <returns>The newly created <see cref="IPrivilegeInstance"/>.</returns>
		public IPrivilegeInstance Add(ICollectionType collectionType, Key privilegeKey, ICollection grantee)
		{
			if (collectionType == null)
			{
				throw new ArgumentNullException("state");
			}
			// Administrators may grant any privilege. A writer may grant only Read, and only when
			// the container has a state that allows writers to grant read. Anyone else fails here,
			// before any command reaches the server.
			if (this.Container.PrivilegeLevel != PrivilegeLevel.Administrator)
			{
				if (this.Container.PrivilegeLevel != PrivilegeLevel.Writer || this.Container.State == null
					|| ((ENCState)this.Container.State).CanWriterGrantRead == false
					|| privilegeKey.Value != (int)CoreObjectsPrivilege.Read)
				{
					throw new SecurityException(string.Format("the currently logged in user does not have permission to change the privileges of {0}", this.Container.Description()));
				}//if
			}//if
			// The server creates the grant. Only the returned "create/accessTypeGrant" element is
			// wrapped and added, so this list holds only grants the server confirmed.
			XmlElement element = this.Container.Connection.DoCommands(this.GetAddPrivilegeCommand(collectionType, privilegeKey, grantee));
			IPrivilegeInstance privilegeInstance = this.CreatePrivilegeInstance((XmlElement)element.SelectSingleNode("create/accessTypeGrant"));
			return this.Add(privilegeInstance);
		}

		internal override void AddMissingPrivilege(IPrivilegeInstance srcPI)
		{
			ENCAccessTypeGrant atg = (ENCAccessTypeGrant)srcPI;
			// A grant with the same target key, privilege key and collection type already in the
			// list ends the method, so copying grants from another list adds no duplicates.
			foreach (ENCAccessTypeGrant item in this.Items)
			{
				//compare target key and privilege key  and privilege value and collectiontype;
				// - for now we only have one privilege value so no need to compare
				if (((IENKeyedObject)srcPI.Target).Key == ((IENKeyedObject)item.Target).Key 
					&& ((IENKeyedObject)srcPI.Privilege).Key == ((IENKeyedObject)item.Privilege).Key
					&& atg.CollectionType == item.CollectionType)
				{
					return;
				}
			}
			// Goes through the public Add so the same permission checks and server command apply
			// to copied grants.
			this.Add(atg.CollectionType, ((IENKeyedObject)srcPI.Privilege).Key, srcPI.Target);
		}
	}
}
