using System;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;


namespace LanveTec.ENFramework.Client
{
	public sealed class ENCCommands : ENCAddinHosts, LanveTec.Controls.IManagedCollection
	{
		#region constructor

		/// <summary>
		/// Constructs an ENCCommands instance using the specified data from the specified connection within the specified host container.
		/// </summary>
		/// <param name="connection">The connection within which to construct the ENCCommands instance</param>
		/// <param name="container">The host container that will own the new ENCCommands instance</param>
		/// <param name="newData">The data to be used to initialize the new ENCCommands instance according to the current schema</param>
		public ENCCommands(IConnection connection, IAddinHostContainer container, XmlNodeList newData) : base(connection, "command", container, newData) {}
		public ENCCommands(IConnection connection, IAddinHostContainer container) : base(connection, "command", container, null) {}

		#endregion
		/// <summary>
		/// The base class calls this for each "command" element, and this collection is passed in
		/// as the new command's owner.
		/// </summary>
		protected override IAddinHost CreateENObject(XmlElement contents) {return new ENCCommand(this.Connection, contents, this.HostContainer, this); }

		/// <summary>
		/// Adds a new command enabler to the collection.
		/// </summary>
		/// <param name="name">The name of the new command</param>
		/// <param name="implementationName">The implementation name of the new command</param>
		/// <returns>The newly added command enabler</returns>
		public ICommand Add(string name, string implementationName)
		{
			XmlElement root = ((ENCConnection)this.Connection).DoCommands(this.GetAddCommand(name, implementationName, 0));
			XmlNodeList contents = root.SelectNodes("*");
			XmlElement child;
			if (this.HostContainer.Collection != null)
			{
				((ENCCollection)(this.HostContainer.Collection)).AppendConfigurationVersion(contents);
				// A request built under a collection starts with a version command, so the created
				// command is read from the second result element, not the first.
				child = (XmlElement)contents[1].SelectSingleNode("command");
			}
			else
			{
				child = (XmlElement)contents[0].SelectSingleNode("command");
			}
			ENCCommand result = new ENCCommand(this.Connection, child, this.HostContainer, this);
			// Inserted at the index the new command reports, so local order follows its Index
			// rather than the end of the list.
			this.Add(result, result.Index);
			return result;
		}

		/// <summary>
		/// Builds one document holding an optional version command followed by the create command
		/// for a single command entry.
		/// </summary>
		XmlDocument GetAddCommand(string name, string progID, int position)
		{
			XmlDocument root = new XmlDocument();
			if (this.HostContainer.Collection != null)
				((ENCCollection)this.HostContainer.Collection).AppendCreateVersionCommand(root, "Create command \"" + name + "\" in " + this.HostContainer.Description(), false);
			XmlElement command = XmlCommand.CreateCreateCommand(root, "command", "end", this.HostContainer);
            XmlElement data = (XmlElement)command.AppendChild(root.CreateElement("data"));
			data.SetAttribute("name", name);
			data.SetAttribute("progID", progID);
			// A position of zero or less leaves the attribute out; Add always passes 0.
			if (position > 0)
				data.SetAttribute("position", position.ToString());
			return root;
		}
		#region LanveTec.Controls.IManagedCollection Members

		LanveTec.Controls.IManagedObject LanveTec.Controls.IManagedCollection.Add()
		{
			return (LanveTec.Controls.IManagedObject)this.Add("Untitled Command", "");
		}

		string LanveTec.Controls.IManagedCollection.Name
		{
			get { return "Commands"; }
		}

		string LanveTec.Controls.IManagedCollection.SingularName
		{
			get { return "Command"; }
		}

		bool LanveTec.Controls.IManagedCollection.IsNewVisible
		{
			get { return true; }
		}

		bool LanveTec.Controls.IManagedCollection.IsSorted
		{
			// Items stay in their Index order rather than being sorted.
			get { return false; }
		}

		#endregion
	}
}
