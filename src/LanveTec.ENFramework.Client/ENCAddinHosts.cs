/*
 * Holds the addin hosts of one container, loaded from XML or from the server on demand. Remove and
 * Move send the server command first, then update the local cache. ENCCommandListeners is the
 * command-listener version. Its Add sends an optional version-creation command and a create
 * command together, then takes the new listener from the matching reply element.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Contains all the <see cref="AddinHost"/>s associated with this <see cref="IAddinHostContainer"/>
	/// </summary>
	public abstract class ENCAddinHosts : ENCObjectCollection<IAddinHost>, IAddinHosts
	{
		private IAddinHostContainer hostContainer;
		internal ENCAddinHosts(IConnection connection, string nodeName, 
			IAddinHostContainer hostContainer, XmlNodeList newData) : 
				base(connection, nodeName, hostContainer)
		{
			this.hostContainer = hostContainer;
			// With no data the collection stays unloaded, so the first Count or enumeration loads
			// it from the server.
			if (newData != null)
			{
				this.LoadXmlNodeList(newData);
			}
		}
		#region IAddinHosts Members
		/// <summary>
		/// Gets the <see cref="IAddinHostContainer"/> within which this 
		/// <see cref="IAddinHosts"/> is contained
		/// </summary>
		public IAddinHostContainer HostContainer
		{
			get
			{
				return hostContainer;
			}
		}
		#endregion
		/// <summary>
		/// Deletes on the server, then drops the host from the cache, which moves later cached
		/// positions down by one, and marks the host as saved.
		/// </summary>
		internal void Remove(IAddinHost host)
		{
			XmlCommand.DeleteObject(host, (ENCCollection)this.hostContainer.Collection, Connection);
			base.Remove(host.Key);
			((IENConfigurationObject)host).Saved = true;
		}
		/// <summary>
		/// Only the sign of delta reaches the server; zero counts as toward the beginning. The base
		/// Move then shifts cached neighbours. For delta 2 at index 1, the host goes to 3 and the
		/// items at 2 and 3 go to 1 and 2.
		/// </summary>
		internal void Move(ENCAddinHost host, int delta)
		{
			string direction;
			if (delta > 0)
			{
				direction = "toward end";
			}
			else
			{
				direction = "toward beginning";
			}
			XmlCommand.MoveObject(host, direction, this.hostContainer, this.hostContainer.Collection, 
                Connection);
			base.Move(host, delta);		
		}
		internal void CheckTags()
		{
			// Enumerating can load the collection from the server first.
			foreach (AddinHost host in this)
			{
				host.CheckTag();
			}
		}
		/// <summary>
		/// The name of the XML attribute that identifies the type of addin to be associated with elements of this <see cref="IAddinHosts"/>
		/// </summary>
		protected virtual string ImplementationAttributeName
		{
			get
			{
				return "storageProgID";
			}
		}
	}
	#region ENCCommandListeners (internal)
	/// <summary>
	/// Command listeners of a single command, stored under the commandListener node name.
	/// </summary>
	internal class ENCCommandListeners : ENCAddinHosts, 
						LanveTec.Controls.IManagedCollection, System.Collections.IEnumerable

	{
		internal ENCCommandListeners(ENCConnection connection, ICommand command, 
																XmlNodeList newData) :
			base(connection, "commandListener", command, newData)
		{
		}
		internal ENCCommandListeners(ENCConnection connection, ICommand command) :
			base(connection, "commandListener", command, null)
		{
		}
		protected override IAddinHost CreateENObject(XmlElement contents)
		{
			return new ENCCommandListener(this.HostContainer, this, this.HostContainer.Collection, contents);
		}

		/// <summary>
		/// When the container belongs to a collection, a version-creation command comes first, so
		/// the reply has two child elements. A position of 0 or less leaves the attribute out.
		/// </summary>
		private XmlDocument GetAddCommand(string name, string progID, int position)
		{
			XmlDocument command = new XmlDocument();
			if (this.HostContainer.Collection != null)
				((ENCCollection)this.HostContainer.Collection).AppendCreateVersionCommand(command, 
					"Add command listener \"" + name + "\"", false);
			
			XmlElement create = XmlCommand.CreateCreateCommand(command, "commandListener", "end", 
				this.HostContainer);
			XmlElement data = (XmlElement)create.AppendChild(command.CreateElement("data"));
			data.SetAttribute("name", name);
			data.SetAttribute("storageProgID", progID);
			if (position > 0)
			{
				data.SetAttribute("position", position.ToString());
			}
			return command;
		}
		/// <summary>
		/// Creates a listener with a default name and an empty progID, without a position. With a
		/// collection, nodes[0] is the version reply and goes to AppendConfigurationVersion, while
		/// nodes[1] holds the listener. Without one, nodes[0] does. The listener is cached at its
		/// own Index, which shifts later cached items up.
		/// </summary>
		LanveTec.Controls.IManagedObject 
			LanveTec.Controls.IManagedCollection.Add()
		{
			XmlElement result = ((ENCConnection)this.Connection).DoCommands(
				this.GetAddCommand("Untitled Command Listener", "", 0));
			XmlNodeList nodes = result.SelectNodes("*");
			XmlElement newNode;
			if (this.HostContainer.Collection != null)
			{
				((ENCCollection)this.HostContainer.Collection).AppendConfigurationVersion(nodes);
				newNode = (XmlElement)nodes[1].SelectSingleNode("commandListener");
			}
			else
			{
				newNode = (XmlElement)nodes[0].SelectSingleNode("commandListener");
			}

			IAddinHost newListener = CreateENObject(newNode);
			Add(newListener, ((IENOrderedObject)newListener).Index);
			return (LanveTec.Controls.IManagedObject)newListener;
		}

		string LanveTec.Controls.IManagedCollection.Name
		{
			get
			{
				return "Command Listeners";
			}
		}

		string LanveTec.Controls.IManagedCollection.SingularName
		{
			get
			{
				return "Command Listener";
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

	}
	#endregion
}
