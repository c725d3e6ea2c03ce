using System;
using System.Xml;
using LanveTec.ENFramework;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The form tools of a collection type, section type or box.
	/// </summary>
	/// <category>Collection</category>
	public sealed class ENCFormTools : ENCAddinHosts, IManagedCollection
	{
		/// <summary>
		/// Names the attribute that holds a tool's implementation, both in the XML that is read and
		/// in the add command. It is "storageProgID" unless the four-argument constructor gives
		/// another name.
		/// </summary>
		private string mImplementationAttributeName;

		/// <summary>
		/// Creates the form tools of a container from their XML.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		/// <param name="container">The object whose form tools these are.</param>
		/// <param name="newData">The form tool elements; null to get them from the server when needed.</param>
		internal ENCFormTools(IConnection connection, IAddinHostContainer container, XmlNodeList newData)
			: this(connection, "storageProgID", container, newData)
		{
		}

		/// <summary>
		/// Creates the form tools of a container, got from the server when needed.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		/// <param name="container">The object whose form tools these are.</param>
		internal ENCFormTools(IConnection connection, IAddinHostContainer container)
			: this(connection, "storageProgID", container, null)
		{
		}

		/// <summary>
		/// Creates the form tools of a container from their XML.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		/// <param name="implementationAttributeName">The XML attribute that names a form tool's implementation.</param>
		/// <param name="container">The object whose form tools these are.</param>
		/// <param name="newData">The form tool elements; null to get them from the server when needed.</param>
		internal ENCFormTools(IConnection connection, string implementationAttributeName, IAddinHostContainer container, XmlNodeList newData)
			: base(connection, "formTool", container, null)
		{
			// The base constructor is given null data so that it creates no form tools yet.
			// CreateENObject needs this name, so it must be set before LoadXmlNodeList runs.
			if (implementationAttributeName == null)
				throw new ArgumentNullException("implementationAttributeName");
			mImplementationAttributeName = implementationAttributeName;
			// the form tools are created only now that the attribute name is known
			if (newData != null)
				LoadXmlNodeList(newData);
		}

		protected override string ImplementationAttributeName
		{
			get { return mImplementationAttributeName; }
		}

		protected override IAddinHost CreateENObject(XmlElement contents)
		{
			return new ENCFormTool(Connection, HostContainer, mImplementationAttributeName, this, contents);
		}

		private XmlDocument GetAddCommand(string name, string implementationName, int position)
		{
			XmlDocument doc = new XmlDocument();
			// A container without a collection gets no create-version command. That moves the
			// create answer from response 1 to response 0 in Add.
			if (HostContainer.Collection != null)
				((ENCCollection)HostContainer.Collection).AppendCreateVersionCommand(doc, "Add form tool \"" + name + "\"", false);
			XmlElement command = XmlCommand.CreateCreateCommand(doc, "formTool", "end", HostContainer);
			XmlElement data = (XmlElement)command.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("name", name);
			data.SetAttribute(mImplementationAttributeName, implementationName);
			if (position > 0)
				data.SetAttribute("position", position.ToString());
			return doc;
		}

		#region IManagedCollection Members

		IManagedObject IManagedCollection.Add()
		{
			XmlElement result = ((ENCConnection)Connection).DoCommands(GetAddCommand("Untitled Form Tool", "", 0));
			XmlNodeList responses = result.SelectNodes("*");
			XmlElement newData;
			// This must test the same condition as GetAddCommand, because that condition decides
			// which response holds the new tool.
			if (HostContainer.Collection != null)
			{
				((ENCCollection)HostContainer.Collection).AppendConfigurationVersion(responses);
				newData = (XmlElement)responses[1].SelectSingleNode("formTool");
			}
			else
			{
				newData = (XmlElement)responses[0].SelectSingleNode("formTool");
			}
			if (newData == null)
				throw new FrameworkException("the new form tool did not supply a valid xml response");
			ENCFormTool formTool = new ENCFormTool(Connection, HostContainer, mImplementationAttributeName, this, newData);
			// The tool is added at the Index carried in the server's element.
			Add(formTool, formTool.Index);
			return formTool;
		}

		string IManagedCollection.Name
		{
			get { return "Form Tools"; }
		}

		string IManagedCollection.SingularName
		{
			get { return "Form Tool"; }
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
