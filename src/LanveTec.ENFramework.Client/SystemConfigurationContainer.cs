using System;
using System.Collections.Generic;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The root of the system configuration tree of <see cref="frmAdmin"/>: the collection types
	/// and the section types of a connection, each managed through its own control.
	/// </summary>
	internal sealed class SystemConfigurationContainer : IManagedContainer
	{
		private IConnection mConnection;

		/// <summary>
		/// Creates the root of the configuration tree of a connection.
		/// </summary>
		/// <param name="connection">the connection whose types are configured</param>
		internal SystemConfigurationContainer(IConnection connection)
		{
			mConnection = connection;
		}

		/// <summary>
		/// Returns the lists of collection types and of section types.
		/// </summary>
		public IEnumerable<IManagedCollection> GetManagedLists()
		{
			// The lists are returned in this order, collection types first, then section types.
			List<IManagedCollection> lists = new List<IManagedCollection>();
			lists.Add(new ManagedObjectList("Collection Types", "Collection Type", mConnection.CollectionTypes));
			lists.Add(new ManagedObjectList("Section Types", "Section Type", mConnection.SectionTypes));
			return lists;
		}

		/// <summary>
		/// The text of the root node.
		/// </summary>
		public override string ToString()
		{
			return "Types";
		}
	}
}
