/*
 * Holds the section listener add-in hosts that belong to one section type, built from the section
 * type's sectionListener XML elements or left empty. New listeners are created by sending a
 * command document through the connection: a version command comes first, then a create command
 * that appends the listener at the end. The returned configuration data is recorded on the owning
 * collection before the new listener is wrapped and indexed here. Fixed display names and flags
 * tell the configuration UI how to present the list.
 */
using LanveTec.Controls;
using LanveTec.ENFramework;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	internal class ENCSectionListeners : ENCAddinHosts, IManagedCollection
	{
		// Methods
        internal ENCSectionListeners(IConnection connection, IAddinHostContainer sectionType, XmlNodeList newData): base((ENCConnection)connection, "sectionListener", sectionType, newData) {

		}

		internal ENCSectionListeners(IConnection connection, IAddinHostContainer sectionType) : base((ENCConnection)connection, "sectionListener", sectionType, null) {
		}

		protected override IAddinHost CreateENObject(XmlElement contents)
		{
			return new ENCSectionListener(Connection,this.HostContainer, this,  contents);
		}

		/// <summary>
		/// Builds the command document in two steps: the create-version entry labelled with the
		/// listener name, then a create element for the host container whose data child carries the
		/// name and storage ProgID.
		/// </summary>
		private XmlDocument GetAddCommand(string name, string progID, int position)
		{
			XmlDocument document = new XmlDocument();
			((ENCCollection)this.HostContainer.Collection).AppendCreateVersionCommand(document, "Add section listener \"" + name + "\"", false);

			XmlElement element = LanveTec.ENFramework.Client.XmlCommand.CreateCreateCommand(document, "sectionListener", "end", this.HostContainer);
			XmlElement dataElement = (XmlElement) element.AppendChild(document.CreateElement("data"));
			dataElement.SetAttribute("name", name);
			dataElement.SetAttribute("storageProgID", progID);
			

			// Zero or negative positions leave the attribute off; Add always passes 0.
			if (position > 0)
			{
				dataElement.SetAttribute("position", position.ToString());
			}
			return document;
		}

		#region IManagedCollection Members
		//for configuration
		IManagedObject IManagedCollection.Add()
		{
			// The new listener gets a placeholder name and an empty ProgID.
			XmlElement result = ((ENCConnection)Connection).DoCommands(GetAddCommand("Untitled Section Listener", "", 0));
			XmlNodeList newData = result.SelectNodes("*");
			((ENCCollection) HostContainer.Collection).AppendConfigurationVersion(newData);

			// The listener element is read from the second child of the result, the one after the
			// answer to the version command.
			XmlElement resultElement = (XmlElement) newData[1].SelectSingleNode("sectionListener");
			
		      AddinHost sl =  new ENCSectionListener(Connection, HostContainer, this,  resultElement); 

			// The listener's own Index sets its slot in this collection.
			Add(sl, sl.Index);
			return ((IManagedObject)sl);
		}

		string IManagedCollection.Name
		{
			get { return "Section Listeners"; }
		}

		string IManagedCollection.SingularName
		{
			get { return "Section Listener"; }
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
