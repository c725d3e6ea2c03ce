/*
 * Holds the field listener add-in hosts of a field, stored under the "fieldListener" element name
 * and created either empty or from XML nodes. For the management UI, Add sends a create command to
 * the server, reads the new listener from the reply and inserts it at the index that the listener
 * reports.
 */
using System;
using System.Xml;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Server;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The listeners for a field.
	/// </summary>
	/// <category>Collection</category>
	internal class ENCFieldListeners : ENCAddinHosts, IManagedCollection
	{
		internal ENCFieldListeners(ENCField field)
			: base((ENCConnection)field.Connection, "fieldListener", field, null)
		{
		}

		internal ENCFieldListeners(ENCField field, XmlNodeList newData) : base((ENCConnection)field.Connection, "fieldListener", field, newData)
		{
		}

		#region ENCObjectCollection members

		protected override IAddinHost CreateENObject(XmlElement contents)
		{
			return new ENCFieldListener(HostContainer, this, contents);
		}

		#endregion

		#region IManagedCollection members

		/// <summary>
		/// Records a version entry on the owning collection, then a create command placed at "end"
		/// under the host container; position is written only when it is positive, so 0 leaves
		/// placement to "end".
		/// </summary>
		private XmlDocument GetAddCommand(string name, string progID, int position)
		{
			XmlDocument doc = new XmlDocument();
			((ENCCollection)this.HostContainer.Collection).AppendCreateVersionCommand(doc, "Add field listener \"" + name + "\"", false);
			XmlElement elem = XmlCommand.CreateCreateCommand(doc, "fieldListener", "end", HostContainer);
			XmlElement data = (XmlElement)elem.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("name", name);
			data.SetAttribute("progID", progID);
			if (position > 0)
				data.SetAttribute("position", position.ToString());
			return doc;
		}

		IManagedObject IManagedCollection.Add()
		{
			// The reply's child elements are passed to AppendConfigurationVersion, and the second
			// one (index 1) must hold the new fieldListener element; otherwise a
			// FrameworkException is thrown.
			XmlElement data = ((ENCConnection)Connection).DoCommands(this.GetAddCommand("Untitled Field Listener", "", 0));
			XmlNodeList modelNodeList = data.SelectNodes("*");
			((ENCCollection)this.HostContainer.Collection).AppendConfigurationVersion(modelNodeList);
			XmlElement fieldListenerElement = (XmlElement)modelNodeList[1].SelectSingleNode("fieldListener");
			if (fieldListenerElement == null)
			{
				throw new FrameworkException("the new field listener did not supply a valid xml response");
			}
			AddinHost fieldListener = new ENCFieldListener(this.HostContainer, this, fieldListenerElement);
			this.Add(fieldListener, fieldListener.Index);
			return (IManagedObject)fieldListener;
		}

		string IManagedCollection.Name
		{
			get { return "Field Listeners"; }
		}

		string IManagedCollection.SingularName
		{
			get { return "Field Listener"; }
		}

		bool IManagedCollection.IsNewVisible
		{
			get { return true; }
		}

		bool IManagedCollection.IsSorted
		{
			get { return false; }
		}

		#endregion
	}
}
