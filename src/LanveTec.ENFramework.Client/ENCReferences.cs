using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The cache of the references of a connection, by key.
	/// </summary>
	/// <remarks>
	/// References are loaded from the replies of the business tier as the collections that list them
	/// (as children or parents) are read; a reference asked for by a key that is not cached is fetched.
	/// Unlike <see cref="ENCObjectCollection&lt;T&gt;"/>, the cache holds no list by position: the
	/// position of a reference is its place within its own container, and the references of many
	/// containers share this cache.
	/// </remarks>
	internal sealed class ENCReferences : IReferences, IDisposable
	{
		private ENCConnection mConnection;
		private Dictionary<Key, IReference> mItemsByKey;

		/// <summary>
		/// Creates the empty cache of the references of a connection
		/// </summary>
		/// <param name="connection">The connection from which to obtain references that are not cached</param>
		internal ENCReferences(ENCConnection connection)
		{
			this.mConnection = connection;
			this.mItemsByKey = new Dictionary<Key, IReference>();
		}

		/// <summary>
		/// The connection from which to obtain references that are not cached
		/// </summary>
		public IConnection Connection
		{
			get { return this.mConnection; }
		}

		/// <summary>
		/// Determines whether the reference with the specified key has been cached
		/// </summary>
		/// <param name="key">The key of the reference</param>
		public bool IsCached(Key key)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			return this.mItemsByKey.ContainsKey(key);
		}

		/// <summary>
		/// Returns the reference described by an element of a reply of the business tier
		/// (or of the offline store), creating and caching it when its key is not cached yet
		/// </summary>
		/// <param name="element">The reference element</param>
		/// <returns>The cached reference; a reference without a key is created each time and not cached</returns>
		public IReference this[XmlElement element]
		{
			get
			{
				if (!element.HasAttribute("key"))
					return new ENCReference(this.mConnection, element);

				Key key = new Key(element.GetAttribute("key"));
				IReference item;
				if (!this.mItemsByKey.TryGetValue(key, out item))
				{
					item = new ENCReference(this.mConnection, element);
					this.mItemsByKey.Add(key, item);
				}
				return item;
			}
		}

		/// <summary>
		/// Returns the reference with the specified key, from the cache, the offline store
		/// while working offline, or the business tier
		/// </summary>
		/// <param name="key">The key of the reference</param>
		/// <exception cref="KeyNotFoundException">No reference has the key</exception>
		public IReference this[Key key]
		{
			get
			{
				if (key == null)
					throw new ArgumentNullException("key");

				IReference item;
				if (this.mItemsByKey.TryGetValue(key, out item))
					return item;

				if (!this.mConnection.IsConnected)
				{
					ENCReference offlineReference = (this.mConnection.OfflineConnection == null)
						? null : this.mConnection.OfflineConnection.GetReference(key);
					if (offlineReference == null)
						throw new KeyNotFoundException(string.Format(
							"while working offline, the key \"{0}\" is not recognized within the set of reference objects", key.ToString()));
					return offlineReference;
				}

				XmlElement result = this.mConnection.DoCommands(this.GetItemCommand(key));
				XmlElement referenceElement = (XmlElement)result.SelectSingleNode("getData/reference");
				if (referenceElement == null)
					throw new KeyNotFoundException(string.Format(
						"the key \"{0}\" is not recognized within the set of reference objects", key.ToString()));
				return this[referenceElement];
			}
		}

		private XmlDocument GetItemCommand(Key key)
		{
			XmlDocument command = new XmlDocument();
			XmlElement getData = XmlCommand.AppendCommand(command, "getData");
			getData.SetAttribute("depth", "initialize");
			XmlElement node = (XmlElement)getData.AppendChild(command.CreateElement("reference"));
			node.SetAttribute("key", key.ToString());
			return command;
		}

		/// <summary>
		/// Forgets the references whose targets are not kept offline, so that only the
		/// references available offline are found in the cache once the connection has gone offline
		/// </summary>
		internal void WorkOffline()
		{
			List<Key> unavailable = new List<Key>();
			foreach (KeyValuePair<Key, IReference> pair in this.mItemsByKey)
			{
				if (!((ENCReference)pair.Value).IsMirrored)
					unavailable.Add(pair.Key);
			}
			foreach (Key key in unavailable)
				this.mItemsByKey.Remove(key);
		}

		#region IDisposable Members

		/// <summary>
		/// Releases the cached references
		/// </summary>
		public void Dispose()
		{
			this.mItemsByKey.Clear();
		}

		#endregion
	}
}
