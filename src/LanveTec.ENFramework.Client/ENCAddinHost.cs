using System;
using System.Xml;
using System.Windows.Forms;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A client configuration object that hosts an add-in: it belongs to a set of hosts
	/// (<see cref="ENCAddinHosts"/>) of a container, and its changes, and those of its add-in,
	/// are saved as configuration changes of the container's collection.
	/// </summary>
	/// <category>Tool</category>
	public abstract class ENCAddinHost : AddinHost, IENConfigurationObject, IENCConfigurationObject, IENContainer
	{
		private IAddinHosts mHosts;
		private ICollection mCollection;

		/// <summary>
		/// Creates an add-in host.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		/// <param name="container">The object within which this host is contained.</param>
		/// <param name="hosts">The set of hosts to which this host belongs.</param>
		/// <param name="collection">The collection whose configuration this host is part of, if any.</param>
		/// <param name="key">The key of this host.</param>
		/// <param name="name">The name of this host.</param>
		/// <param name="index">The 0-based position of this host within its container.</param>
		/// <param name="implementationName">The name of the implementation of the add-in.</param>
		protected ENCAddinHost(IConnection connection, IENKeyedObject container, IAddinHosts hosts, ICollection collection,
			Key key, string name, int index, string implementationName)
			: base(connection, container, key, name, index, implementationName)
		{
			mHosts = hosts;
			mCollection = collection;
		}

		/// <summary>
		/// Gets the set of hosts to which this host belongs.
		/// </summary>
		public virtual IAddinHosts Hosts
		{
			get { return mHosts; }
		}

		/// <summary>
		/// Gets the collection whose configuration this host is part of; null if there is none.
		/// </summary>
		public ICollection Collection
		{
			get { return mCollection; }
		}

		#region Saving

		/// <summary>
		/// Saves the changes to the host.
		/// </summary>
		public override void Save()
		{
			// An unchanged host sends nothing.
			if (!Saved)
				SaveConfigurationObject(this, "Save changes to [Object]");
		}

		/// <summary>
		/// Saves the changes to a configuration object of this host (the host itself or its add-in),
		/// as a new configuration version of the collection when there is one.
		/// </summary>
		/// <param name="obj">The object to save.</param>
		/// <param name="annotation">The annotation of the change; "[Object]" is replaced with the object's description.</param>
		public void SaveConfigurationObject(IENCConfigurationObject obj, string annotation)
		{
			// With a collection, the save becomes a configuration version of that collection, and
			// nothing is sent from here. Without one, the command is sent directly.
			if (mCollection != null)
			{
				((ENCCollection)mCollection).SaveConfigurationObject(obj, annotation);
				return;
			}
			XmlDocument doc = new XmlDocument();
			obj.AppendSaveCommand(doc);
			// The command is sent only if AppendSaveCommand produced at least one command element.
			// Otherwise nothing is sent and OnSaved is not called.
			if (doc.DocumentElement != null && doc.DocumentElement.SelectNodes("*").Count > 0)
			{
				XmlElement result = ((ENCConnection)Connection).DoCommands(doc);
				// The first child element of the result is passed to OnSaved.
				obj.OnSaved((XmlElement)result.SelectSingleNode("*"));
			}
		}

		/// <summary>
		/// Appends the command that saves the host, if it has changed.
		/// </summary>
		public virtual void AppendSaveCommand(XmlDocument doc)
		{
			if (!Saved)
				XmlCommand.AppendSaveCommand(this, doc);
		}

		/// <summary>
		/// Called when the server has saved the host.
		/// </summary>
		public virtual void OnSaved(XmlElement resultParent)
		{
			Saved = true;
		}

		#endregion

		#region IENContainer Members

		/// <summary>
		/// Finds an object within this host: its add-in ("tag").
		/// </summary>
		public virtual IENObject Resolve(string toType, XmlNode whoseNode)
		{
			switch (toType)
			{
				// Only "tag" resolves, returning the add-in itself, which must implement
				// IENObject.
				case "tag":
					return (IENObject)Tag;
				default:
					throw new ResolveException(toType, this);
			}
		}

		#endregion

		#region Configuration

		/// <summary>
		/// Creates the control that chooses the implementation and edits the add-in's properties.
		/// </summary>
		protected override UserControl CreateControl()
		{
			AddinCtl ctl = new AddinCtl();
			ctl.Initialize(this);
			return ctl;
		}

		/// <summary>
		/// Releases the add-in and deletes the host from its set of hosts.
		/// </summary>
		protected override void Delete()
		{
			// The add-in is released before the host is removed from its set.
			Dispose();
			((ENCAddinHosts)Hosts).Remove(this);
		}

		/// <summary>
		/// Moves the host by delta places within its set of hosts.
		/// </summary>
		protected override void Move(int delta)
		{
			((ENCAddinHosts)Hosts).Move(this, delta);
		}

		#endregion
	}
}
