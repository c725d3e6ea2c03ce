/*
 * Holds the connection's cache of collections, creating ENCCollection objects from server XML and
 * fetching uncached ones in batches. Items are addressed by key or XML element, and every by-name
 * lookup throws NotSupportedException. CheckCollections gathers getData commands for uncached
 * keys, sends them in one DoCommands call and caches each returned collection through
 * InitializeItem. Add raises the collection type's adding event, which may cancel or change the
 * name and owner. It then creates the collection on the server and raises the added event.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using LanveTec.ENFramework;
using LanveTec.ENController;

namespace LanveTec.ENFramework.Client
{
	public sealed class ENCCollections : ENCObjectCollection<ICollection>, ICollections
	{
		internal ENCCollections(ENCConnection connection)
		: base(connection, "collection", null)
		{
		}
		#region IENOrderedNamedObjectFactory Members
		protected override ICollection CreateENObject(XmlElement contents)
		{
			ENCCollection result = new ENCCollection((ENCConnection)this.Connection, contents);
			return result;
		}
		#endregion
		/// <summary>
		/// IsCached is checked before the indexer runs, because the indexer creates and caches a
		/// missing item from this element. A keyed element that was not yet cached gets no "cache"
		/// data. Elements without a key, or already cached ones, store the element under "cache".
		/// </summary>
		internal ENCCollection InitializeItem(XmlElement index) {
			ENCCollection result;
			if (!index.HasAttribute("key")) {
				result = (ENCCollection)this[index];
				result.SetData("cache", index);
			} else {
				if (IsCached(index)) {
					result = (ENCCollection)this[index];
					result.SetData("cache", index);
				} else {
					result = (ENCCollection)this[index];
				}
			}
			return result;
		}
		public override bool ContainsName(string name) 
		{
			throw new NotSupportedException("identifying collections associated with a collection by name is not supported");
		}
		public override ICollection this[string name] 
		{
			get{
				throw new NotSupportedException("identifying collections associated with a collection by name is not supported");
			}
		}
		public override bool TryGet(string name, out ICollection result) 
		{
			throw new NotSupportedException("identifying collections associated with a collection by name is not supported");
		}
		/// <summary>
		/// Appends a getData command for one collection at the given depth. Unless the depth is
		/// "tocTarget", it also appends a second getData at "save" depth that asks for the
		/// originalContainer, so one key usually yields two commands.
		/// </summary>
		private void AppendGetItemCommand(string name, string value, XmlDocument src, string depth) {
			XmlElement command = XmlCommand.AppendCommand(src, "getData");
			command.SetAttribute("depth", depth);
			XmlElement coll = src.CreateElement("collection");
			command.AppendChild(coll);
			coll.SetAttribute(name, value);
			if (depth != "tocTarget") {
				command = XmlCommand.AppendCommand(src, "getData");
				command.SetAttribute("depth", "save");
				coll = src.CreateElement("collection");
				command.AppendChild(coll);
				coll.SetAttribute(name, value);
				coll.AppendChild(src.CreateElement("originalContainer"));
			}
		}
		public void CheckCollections(IList<Key> indexes, string depth)
		{
			XmlDocument src = new XmlDocument();
			foreach (Key key in indexes){
				if (!IsCached(key)){
                    AppendGetItemCommand("key", key.ToString(), src, depth);
				}
			}
			// When every key is already cached, no command was appended and DocumentElement is
			// null, so no request is sent.
			if (src.DocumentElement != null && src.DocumentElement.ChildNodes.Count > 0) {
				XmlElement response = ((ENCConnection)this.Connection).DoCommands(src);
				// The null and nonExistentObject answers are skipped. Collections are cached, and
				// references are passed to the References indexer. Any other element aborts the
				// loop with a FrameworkException, leaving earlier items cached.
				foreach (XmlElement resp in response.SelectNodes("getData/*")) {
					switch (resp.LocalName) {
						case "null":
							continue;
						case "nonExistentObject":
							continue;
						case "collection":
						case "collectionTypeCollection":
							this.InitializeItem(resp);
							continue;
						case "reference":
							object reference = ((ENCReferences)this.Connection.References)[resp];
							continue;
						default:
							throw new FrameworkException("the E-Notebook server command returned a " + resp.LocalName + " when expecting a collection or reference");
					}
				}
			}
		}
		public ICollection Add(ICollectionType collectionType, bool isTemplate, Key ownerKey, string newName, XmlElement newData)
		{
			// No collection exists yet, so the event carries null and an index of -1; handlers may
			// set Cancel, NewName or OwnerKey.
			CollectionAddingEventArgs e1 = new CollectionAddingEventArgs((ICollection)null, collectionType, isTemplate, ownerKey, newName, -1, newData);
			((ENCCollectionType)collectionType).OnAddingCollection(e1);
			if (e1.Cancel)
			{
				throw new OperationCanceledException();
			}
			// Only the name and owner are taken back from the event; the type, template flag and
			// extra data stay as passed in.
			newName = e1.NewName;
			ownerKey = e1.OwnerKey;
			ICollection result = this.AddCollection(collectionType, isTemplate, ownerKey, newName, newData);
			
			CollectionAddedEventArgs e2 = new CollectionAddedEventArgs((ICollection)null, result, newData);
			((ENCCollectionType)collectionType).OnAddedCollection(e2);
			return result;			
		}
		
		private ICollection AddCollection(ICollectionType collectionType, bool isTemplate, Key ownerKey, string newName, XmlElement newData)
		{
			// Creating requires a live connection; offline calls throw before any command is
			// built.
			if (!((ENCConnection)this.Connection).IsConnected){
				throw new InvalidOperationException("unbound collections can not be created offline");
			} else {
				ICollection resultObject;
				XmlElement resp = ((ENCConnection)this.Connection).DoCommands(this.GetAddCollectionCommands(collectionType, isTemplate, ownerKey, newName, newData));
				// The server answer holds the new element under create/collection. The indexer
				// turns it into a cached item, whose children are then initialized with null.
				XmlElement newCollectionNode = (XmlElement)resp.SelectSingleNode("create/collection");
				resultObject = this[newCollectionNode];
				((ENCCollection)resultObject).InitChildren(null);
				return resultObject;
			}
		}

		private XmlDocument GetAddCollectionCommands(ICollectionType collectionType, bool isTemplate, Key ownerKey, string newName, XmlElement newData)
		{
			XmlDocument src = new XmlDocument();
			XmlElement command = XmlCommand.CreateCreateCommand(src, "collection", null, null);
			XmlElement data = (XmlElement)command.AppendChild(src.CreateElement("data"));
			data.SetAttribute("ownerKey", ownerKey.ToString());
			if (collectionType != null) {
                ((XmlElement)data.AppendChild(src.CreateElement("collectionType")))
                    .SetAttribute("key", collectionType.Key.ToString());
			}
			data.SetAttribute("isTemplate", XmlConvert.ToString(isTemplate));
			// A null or empty name omits the name attribute entirely.
			if (newName != null && newName.Length > 0) {
				data.SetAttribute("name", newName);
			}
			if (newData != null) {
				// The caller's element is deep-imported, so it is copied into the request document
				// rather than moved from its own document.
				data.AppendChild(src.ImportNode(newData, true));
			}
			return src;
		}
		internal void InvalidateCachedChildren()
		{
			// Only items already loaded by key are touched, and each one drops its own cached
			// children.
			foreach (ENCCollection collection in this.LoadedItemsByKey) {
				collection.InvalidateCachedChildren();
			}
		}
	}
}
