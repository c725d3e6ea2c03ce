using System;
using System.Collections.Generic;
using System.Xml;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The login object of a connection: the host of the global add-ins (the commands
	/// configured for every collection), which are started once the connection is open.
	/// </summary>
	/// <remarks>
	/// The globals returned by the initialize command hold it as &lt;login&gt; with its
	/// &lt;command&gt; elements; paths to the global commands start with &lt;login/&gt;.
	/// </remarks>
	internal sealed class ENCLogin : IENContainer, IAddinHostContainer, IManagedContainer
	{
		private ENCConnection mConnection;
		private XmlNodeList mCommandNodeList;
		private ENCCommands mCommands;

		/// <summary>
		/// Creates the login object from its element of the globals
		/// </summary>
		/// <param name="connection">The connection of the login object</param>
		/// <param name="loginElement">The login element, or null to get the global commands from the business tier when needed</param>
		internal ENCLogin(ENCConnection connection, XmlElement loginElement)
		{
			this.mConnection = connection;
			// With no login element the node list stays null, and ENCCommands is built from null
			// when first needed.
			if (loginElement != null)
				this.mCommandNodeList = loginElement.SelectNodes("command");
		}

		/// <summary>
		/// The global add-ins
		/// </summary>
		internal IAddinHosts AddinHosts
		{
			get
			{
				// The commands are built once on first access. The node list is dropped
				// afterwards, so it is read only that one time.
				if (this.mCommands == null)
				{
					this.mCommands = new ENCCommands(this.mConnection, this, this.mCommandNodeList);
					this.mCommandNodeList = null;
				}
				return this.mCommands;
			}
		}

		/// <summary>
		/// Starts the global add-ins once the connection is open, loading each of them
		/// </summary>
		internal void AfterOpenConnection()
		{
			((ENCAddinHosts)this.AddinHosts).CheckTags();
		}

		#region IAddinHostContainer Members

		/// <summary>
		/// The global add-ins belong to no collection
		/// </summary>
		public ICollection Collection
		{
			get { return null; }
		}

		public string Description()
		{
			return this.Description(DescriptionUsages.None);
		}

		public string Description(DescriptionUsages flags)
		{
			// Case-modified, sentence-start and title usages get the capitalised form, and every
			// other usage gets lower case.
			if ((flags & (DescriptionUsages.CaseModify | DescriptionUsages.StartSentence | DescriptionUsages.Title)) != 0)
				return "Global Commands";
			return "global commands";
		}

		#endregion

		#region IENContainer Members

		/// <summary>
		/// The login object has no key of its own
		/// </summary>
		public Key Key
		{
			get { return null; }
		}

		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			switch (toType)
			{
				case "command":
					// Only "command" resolves; any other type throws ResolveException.
					return this.Commands.Resolve(toType, whoseNode);
				default:
					throw new ResolveException(toType, this);
			}
		}

		private ENCCommands Commands
		{
			get { return (ENCCommands)this.AddinHosts; }
		}

		/// <summary>
		/// Appends the login element with the data of the global commands
		/// </summary>
		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			// Creates the login element under rootNode, and each global command then writes its
			// own data beneath it.
			XmlElement loginElement = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("login"));
			foreach (IAddinHost command in this.Commands)
				((IENObject)command).AppendData(loginElement, depth);
			return loginElement;
		}

		public XmlElement AppendPath(XmlElement rootNode)
		{
			return this.AppendPath(rootNode, false);
		}

		/// <summary>
		/// Appends &lt;login/&gt;, the start of the paths to the global commands
		/// </summary>
		public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			// isPersistent has no effect here: the path is always a bare login element.
			return (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("login"));
		}

		#endregion

		#region IManagedContainer Members

		IEnumerable<IManagedCollection> IManagedContainer.GetManagedLists()
		{
			List<IManagedCollection> result = new List<IManagedCollection>();
			// The only managed list is the global add-ins, and reading AddinHosts builds them if
			// they do not yet exist.
			result.Add((IManagedCollection)this.AddinHosts);
			return result;
		}

		#endregion
	}
}
