/*
 * Holds the transition listener add-in hosts of one transition type, loaded from XML elements, and
 * lets a managed-collection UI create new ones. Add builds an XML command document, runs it
 * through the connection's DoCommands, and passes the returned modifications to the owning
 * collection type's AppendConfigurationVersion. It then builds an ENCTransitionListener from the
 * returned XML and inserts it at that listener's own Index.
 */
using System;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	internal sealed class ENCTransitionListeners : ENCAddinHosts, IAddinHosts, LanveTec.Controls.IManagedCollection
	{
		#region Constructors

		internal ENCTransitionListeners(ENCTransitionType transitionType, XmlNodeList newData) :
			base(transitionType.Connection, "transitionListener", transitionType, newData)
		{ }

		internal ENCTransitionListeners(ENCTransitionType transitionType) :
			base(transitionType.Connection, "transitionListener", transitionType, null)
		{ }

		#endregion

		#region ENCObjectCollection Overrides

		/// <summary>
		/// Creates a transitionListener object.
		/// </summary>
		protected override IAddinHost CreateENObject(XmlElement contents)
		{
			return new ENCTransitionListener((ENCTransitionType)HostContainer, contents);
		}

		#endregion

		#region ENC interfaces implementation

		private XmlDocument GetAddCommand(string name, string progID, int position)
		{
			XmlDocument doc = new XmlDocument();
			((ENCCollectionType)HostContainer.Collection).AppendCreateVersionCommand(doc, "Add transition listener \"" + name + "\"", false);
			XmlElement createCommand = XmlCommand.CreateCreateCommand(doc, "transitionListener", "end", HostContainer);
			XmlElement data = (XmlElement)createCommand.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("name", name);
			data.SetAttribute("storageProgID", progID);
			// Zero or a negative position leaves the attribute out; Add always passes 0.
			if (position > 0)
				data.SetAttribute("position", position.ToString());
			return doc;
		}

		#endregion

		#region IManagedCollection Members

		LanveTec.Controls.IManagedObject LanveTec.Controls.IManagedCollection.Add()
		{
			XmlElement result = ((ENCConnection)Connection).DoCommands(
				this.GetAddCommand("Untitled Transition Listener", string.Empty, 0));
			XmlNodeList mods = result.SelectNodes("*");
			((ENCCollectionType)HostContainer.Collection).AppendConfigurationVersion(mods);
			// Expects at least two child elements in the result and reads the transitionListener
			// element from the second; with fewer, this lookup throws.
			XmlElement newData = (XmlElement)mods[1].SelectSingleNode("transitionListener");
			AddinHost newObj = new ENCTransitionListener((ENCTransitionType)HostContainer, newData);
			// The new host is inserted at the Index taken from the returned data, not appended at
			// the end.
			this.Add(newObj, newObj.Index);
			return newObj;
		}

		string LanveTec.Controls.IManagedCollection.Name
		{
			get { return "Transition Listeners"; }
		}

		string LanveTec.Controls.IManagedCollection.SingularName
		{
			get { return "Transition Listener"; }
		}

		bool LanveTec.Controls.IManagedCollection.IsNewVisible
		{
			get { return true; }
		}

		bool LanveTec.Controls.IManagedCollection.IsSorted
		{
			get { return false; }
		}

		#endregion
	}
}
