/*
 * Manages the collection-listener add-in hosts of one host container's collection, building each
 * listener from server XML and exposing the set to a managed-collection UI. Adding a listener
 * builds one command document that records a configuration version and then creates the listener.
 * That document goes through the connection in a single call. The version is then applied from the
 * responses, and the created element is wrapped as a new item. Display names are fixed, and the
 * list is shown unsorted with its New action visible.
 */
using System;
using System.Xml;
using LanveTec.ENFramework;
using LanveTec.ENController;

namespace LanveTec.ENFramework.Client
{
	internal class ENCCollectionListeners : ENCAddinHosts, LanveTec.Controls.IManagedCollection
	{
		internal ENCCollectionListeners(ENCConnection connection, IAddinHostContainer hostContainer, XmlNodeList newData)
            : base(connection, "collectionListener", hostContainer, newData)
		{
		}
		#region IENOrderedNamedObjectFactory Members
		protected override IAddinHost CreateENObject(XmlElement contents)
		{
			return new ENCCollectionListener(HostContainer, (ENCCollection)HostContainer.Collection, this, contents);
		}
		#endregion

		/// <summary>
		/// Builds the add request: a create-version command described with the listener's name,
		/// then a create command placed at "end" of the host container. A position of 0 or less
		/// leaves the position attribute off, which is what Add passes.
		/// </summary>
		private XmlDocument GetAddCommand(string name, string progID, int position) {
			XmlDocument src = new XmlDocument();
			((ENCCollection)HostContainer.Collection).AppendCreateVersionCommand(src, "Add collection listener \"" + name + "\"", false);
            XmlElement command = XmlCommand.CreateCreateCommand(src, "collectionListener", "end", HostContainer);
			XmlElement data = (XmlElement)command.AppendChild(src.CreateElement("data"));
			data.SetAttribute("name", name);
			data.SetAttribute("storageProgID", progID);
			if (position > 0) {
				data.SetAttribute("position", position.ToString());
			}
			return src;
		}

		#region IManagedCollection Members
		LanveTec.Controls.IManagedObject LanveTec.Controls.IManagedCollection.Add()
		{
			// New listeners always start named "Untitled Collection Listener" with an empty
			// storage ProgID.
			XmlElement response = ((ENCConnection)this.Connection).DoCommands(this.GetAddCommand("Untitled Collection Listener", "", 0));
			XmlNodeList responses = response.SelectNodes("*");
			ENCCollection collection = (ENCCollection)HostContainer.Collection;
			collection.AppendConfigurationVersion(responses);
			// Relies on response order: the create response is second, after the version command's
			// response, and holds the new collectionListener element.
			XmlElement newData = (XmlElement)responses[1].SelectSingleNode("collectionListener");
			AddinHost target = new ENCCollectionListener(HostContainer, collection, this, newData);
			// The item is inserted at the index reported by the newly built listener, not
			// appended.
			Add(target, target.Index);
			return (LanveTec.Controls.IManagedObject)target;
		}

		string LanveTec.Controls.IManagedCollection.Name
		{
			get
			{
				return "Collection Listeners";
			}
		}

		string LanveTec.Controls.IManagedCollection.SingularName
		{
			get
			{
				return "Collection Listener";
			}
		}

		bool LanveTec.Controls.IManagedCollection.IsNewVisible
		{
			get
			{
				return true;
			}
		}

		bool LanveTec.Controls.IManagedCollection.IsSorted
		{
			get
			{
				return false;
			}
		}

		#endregion
	}

}
