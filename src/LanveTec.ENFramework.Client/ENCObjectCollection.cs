using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.ComponentModel;
using LanveTec.Controls;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Base class for all E-Notebook client side collection classes
	/// </summary>
	/// <typeparam name="T">
	/// the <see cref="IENObject"/> type of the items in this <see cref="ENCObjectCollection&lt;T&gt;"/>.
	/// </typeparam>
	public abstract class ENCObjectCollection<T> : IOrderedObjectCollection<T>, INamedCollection<T>, IDisposable 
				where T : IENKeyedObject
	{
		private IConnection mConnection;
		private IENKeyedObject mContainer;
		private string mNodeName;
		/// <summary>
		/// Only items with a non-null Key are stored here; items with a null Key can be reached by
		/// position only.
		/// </summary>
		private Dictionary<Key, T> mItemsByKey;  // keeps all the contained objects referenced by key value
		/// <summary>
		/// Slots may be sparse: an index can be missing until that item is fetched, so never assume
		/// 0..Count-1 are all present.
		/// </summary>
		private SortedDictionary<int, T> mItemsByIndex;  // only keeps a reference to those contained objects whose position value has been resolved explicitly
		/// <summary>
		/// -1 until the count is known; check mCountInitialized before relying on this value.
		/// </summary>
		private int mCount;
		private bool mCountInitialized;
		/// <summary>
		/// Set only by LoadXmlNodeList. Once true, a key missing from the cache is treated as
		/// absent and the server is not asked.
		/// </summary>
		private bool mIsLoaded;

		/// <summary>
		/// Creates an item of this collection from its XML representation
		/// </summary>
		/// <param name="contents">the XML representation of the item</param>
		/// <returns>the newly created item</returns>
		protected abstract T CreateENObject(XmlElement contents);

		/// <summary>
		/// The <see cref="ENCConnection"/> from which to obtain data when it is not already cached
		/// </summary>
		public IConnection Connection
		{
			get
			{
				return mConnection;
			}
		}

		/// <summary>
		/// The <see cref="IENObject"/> within which this collection of objects is contained
		/// </summary>
		protected IENKeyedObject Container
		{
			get
			{
				return mContainer;
			}
		}
		private XmlDocument GetAllItemsCommand()
		{
			XmlDocument command = new XmlDocument();

			XmlElement getData = XmlCommand.AppendCommand(command, "getData");
			XmlElement node = command.CreateElement(this.mNodeName);
			node.SetAttribute("position", "all");
			// A contained collection nests the request under its container's path; a top-level
			// collection asks for depth="initialize" instead.
			if (this.mContainer != null) this.mContainer.AppendPath(getData).AppendChild(node);
			else
			{
				getData.AppendChild(node);
				getData.SetAttribute("depth", "initialize");
			}

			return command;
		}

		/// <summary>
		/// Gets all the items of the collection from the database and populates the collection
		/// </summary>
		protected void LoadItems()
		{
			// The connection must be an ENCConnection; any other IConnection throws
			// InvalidCastException here.
			XmlElement result = ((ENCConnection)mConnection).DoCommands(GetAllItemsCommand());

			// verify that the data we got will resolve appropriately
			XmlElement getDataResult = (XmlElement)result.SelectSingleNode("getData");
			// A reply without getData throws, so the collection is never marked loaded from a bad
			// reply.
			if (getDataResult == null) throw new FrameworkException("the E-Notebook server command did not return an expected value");
			LoadXmlNodeList(getDataResult.SelectNodes("*"));
		}

		/// <summary>
		/// Loads an XmlNodeList into the cache of contained items
		/// </summary>
		/// <param name="newData">the XmlNodeList to load into the cache of contained items</param>
		protected void LoadXmlNodeList(XmlNodeList newData)
		{
			// Reply order sets the slot. Because the index passed to CacheIndexedItem is never
			// negative here, an item's own Index is ignored.
			int index = 0;
			foreach (XmlElement node in newData)
			{
				// If a key is already cached, the existing instance is kept and the new one gets
				// no slot. A slot that is already taken makes SortedDictionary.Add throw.
				this.CacheIndexedItem(this.CreateENObject(node), index);
				index++;
			}

			// The count is the number of reply elements, including any that were already cached by
			// key.
			this.mCount = newData.Count;
			this.mCountInitialized = true;
			this.mIsLoaded = true;
		}

		/// <summary>
		/// Create a new <see cref="ENCObjectCollection&lt;T&gt;"/>
		/// </summary>
		/// <param name="connection">
		/// the <see cref="IConnection"/> from which to obtain data 
		/// when it is not already cached
		/// </param>
		/// <param name="nodeName">
		/// the XML node name of the items within this <see cref="ENCObjectCollection&lt;T&gt;"/>
		/// </param>
		/// <param name="container">
		/// the <see cref="IENObject"/> within which this collection of objects is contained
		/// </param>
		protected ENCObjectCollection(IConnection connection, string nodeName, IENKeyedObject container)
		{
			this.mConnection = connection;
			this.mNodeName = nodeName;
			this.mContainer = container;
			this.mCount = -1;
			this.mCountInitialized = false;
			this.mItemsByKey = new Dictionary<Key, T>();
			this.mItemsByIndex = new SortedDictionary<int, T>();
		}

		/// <summary>
		/// Caches an object by both key and index
		/// </summary>
		/// <remarks>
		/// If the item has an explicit index, it is used in preference to the supplied index
		/// </remarks>
		/// <param name="item">the item to cache</param>
		/// <param name="index">the index at which to cache the item</param>
		/// <returns>the cached instance of the object</returns>
		private T CacheIndexedItem(T item, int index)
		{
			// Return value rule: when the key is already cached, the existing instance is
			// returned, so callers must use the result to keep one instance per key.
			if (item.Key != null)
			{
				if (this.mItemsByKey.ContainsKey(item.Key))
				{
					return this.mItemsByKey[item.Key];
				}
				else
				{
					this.mItemsByKey.Add(item.Key, item);
				}
			}
			// A non-negative supplied index takes precedence; an ordered item's own Index is used
			// only when the supplied index is negative.
			if (item is IENOrderedObject && index < 0)
			{
				index = ((IENOrderedObject)item).Index;
			}
			// With no index at all, the item goes at the end. For example, a known count of 3
			// places it at slot 3.
			if (index < 0 && this.mCountInitialized)
			{
				index = this.mCount;
			}
			// If the count is unknown and no index is given, the item is cached by key only.
			if (index >= 0)
			{
				this.mItemsByIndex.Add(index, item);
			}

			return item;
		}

		/// <summary>
		/// Add an entry to the <see cref="ENCObjectCollection&lt;T&gt;"/>.
		/// </summary>
		/// <param name="newObject">The new object to add.</param>
		/// <param name="newPosition">
		///  The 0 - based position at which to add the new item.
		///  Only used if relevent to a number of items.
		///  If the new item is itself a ordered object (it has position relevence)
		///  and its position is not negative, then the position parameter is ignored 
		/// </param >
		public void Add(T newObject, int newPosition)
		{
			if (newObject is IENOrderedObject && newPosition >= 0)
			{
				// The keys are copied because the loop removes and re-adds entries. Going from the
				// highest down keeps each target slot free. Example: slots 2, 3, 5 with
				// newPosition 3 become 2, 4, 6.
				List<int> cachedIndices = new List<int>(this.mItemsByIndex.Keys);
				for (int j = cachedIndices.Count - 1; j >= 0 && cachedIndices[j] >= newPosition; j--)
				{
					int i = cachedIndices[j];
					if (this.mItemsByIndex.ContainsKey(i))
					{
						IENOrderedObject entry = (IENOrderedObject)this.mItemsByIndex[i];
						this.mItemsByIndex.Remove(i);
						// The entry's own Index moves with its slot, because this[int] rejects an
						// item whose Index differs from its slot.
						entry.Index = entry.Index + 1;
						this.mItemsByIndex.Add(entry.Index, (T)entry);
					}
				}
			}
			// Runs after the shift, so slot newPosition is free when the new item is added there.
			this.CacheIndexedItem(newObject, newPosition);
			// An unknown count stays unknown; it is not started from zero.
			if (this.mCountInitialized)
			{
				this.mCount += 1;
			}
		}

		/// <summary>
		/// Outputs an XML representation of an E-Notebook command to get the number of objects in the collection
		/// </summary>
		/// <param name="aSource">the method name of the tabular command that identifies the collection</param>
		/// <param name="aContainer">a collection contained within another ENObject (such as a section or a state) or null otherwise</param>
		/// <returns>the E-Notebook command to get the number of objects</returns>
		private XmlDocument GetCountCommand(string aSource, IENObject aContainer)
		{			
			XmlDocument command = new XmlDocument();
			XmlCommand.CreateCountCommand(command, aSource, aContainer);
			return command;
		}

		/// <summary>
		/// The number of objects within this collection
		/// </summary>
		public virtual int Count
		{
			get
			{
				// Without a connection, the count is 0 and nothing is loaded.
				if (this.mConnection == null)
				{
					return 0;
				}
				if (!this.mCountInitialized)
				{
					// The first read may load every item from the server (see InitializeCount).
					this.InitializeCount();
				}
				return this.mCount;
			}
			set
			{
				// Marks the count as known without loading items; Add and Remove adjust from this
				// value afterwards.
				this.mCount = value;
				this.mCountInitialized = true;
			}
		}

		/// <summary>
		/// Loads the count property from the server
		/// </summary>
		protected virtual void InitializeCount()
		{
			// By default, finding the count means loading the whole collection, which also sets
			// mIsLoaded.
			this.LoadItems();
		}

		/// <summary>
		/// Determines whether a specified object has already been cached for this collection
		/// </summary>
		/// <param name="key">the <see cref="Key"/> of the object in question</param>
		/// <returns>
		/// true if the specified object has already been cached for this collection;
		/// false otherwise
		/// </returns>
		public bool IsCached(Key key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			return this.mItemsByKey.ContainsKey(key);
		}

		/// <summary>
		/// Determines whether an object for a specified position has already been cached for this collection
		/// </summary>
		/// <param name="index">
		/// the index in this collection of the object in question
		/// </param>
		/// <returns>
		/// true if an object for the specified position has already been cached for this collection;
		/// false otherwise
		/// </returns>
		public bool IsCached(int index)
		{
			return this.mItemsByIndex.ContainsKey(index);
		}

		/// <summary>
		/// Determines whether an object has already been cached for this collection based on the values of its XML representation
		/// </summary>
		/// <param name="element">the XML element from an E-Notebook server reply that represents an item of the collection</param>
		/// <returns>
		/// true if an object for the specified XML element has already been cached for this collection;
		/// false otherwise
		/// </returns>
		public bool IsCached(XmlElement element)
		{
			// The element must carry an integer "key" attribute; otherwise int.Parse throws
			// FormatException.
			return this.IsCached(new Key(int.Parse(element.GetAttribute("key"))));
		}

		private XmlDocument GetItemCommand(string name, string value)
		{
			XmlDocument command = new XmlDocument();

			XmlElement getData = XmlCommand.AppendCommand(command, "getData");
			XmlElement node = command.CreateElement(this.mNodeName);
			node.SetAttribute(name, value);
			if (this.mContainer != null) this.mContainer.AppendPath(getData).AppendChild(node);
			else
			{
				getData.AppendChild(node);
			}

			return command;
		}

		private T ItemWeb(string name, string value)
		{
			XmlElement result = ((ENCConnection)mConnection).DoCommands(GetItemCommand(name, value));

			// verify that we have the data expected
			XmlElement getDataResult = (XmlElement)result.SelectSingleNode("getData");
			if (getDataResult == null) throw new FrameworkException("the E-Notebook server command did not return an expected value");
			// Only the first child element of getData is used. If there is none, CreateENObject
			// receives null.
			return CreateENObject((XmlElement)getDataResult.SelectSingleNode("*"));
		}

		/// <summary>
		/// Determines whether the <see cref="ENCObjectCollection&lt;T&gt;"/> 
		/// contains an object with the specified <see cref="Key"/>
		/// </summary>
		/// <param name="key">The <see cref="Key"/> to check for.</param>
		/// <returns>true if an object with the given key is contained; otherwise false</returns>
		public virtual bool ContainsKey(Key key)
		{
			// A null key throws from the dictionary here, outside the try.
			if (this.mItemsByKey.ContainsKey(key))
			{
				return true;
			}
			// Any failure during the fetch, including connection errors, is reported as false.
			try
			{
				T item = this.ItemWeb("key", key.ToString());
				if (item is IENOrderedObject)
				{
					this.CacheIndexedItem(item, ((IENOrderedObject)item).Index);
				}
				else
				{
					this.CacheIndexedItem(item, -1);
				}
				return true;
			}
			catch (Exception)
			{
				// if item does not parse....
				return false;
			}
		}

		/// <summary>
		/// Returns an item of the <see cref="ENCObjectCollection&lt;T&gt;"/> with the specified <see cref="Key"/>.
		/// </summary>
		/// <param name="key">The <see cref="Key"/> of the item to return.</param>
		/// <returns>The item of the collection with the specified <see cref="Key"/></returns>
		public virtual T this[Key key]
		{
			get
			{
				if (key == null)
				{
					throw new ArgumentNullException("key");
				}

				if (!this.mItemsByKey.ContainsKey(key))
				{
					// After a full load, a cache miss is final.
					if (mIsLoaded)
					{
						throw new KeyNotFoundException(string.Format("the key \"{0}\" is not recognized within {1}", key.ToString(),
									mContainer != null ? mContainer.Description() : string.Format("the set of {0} objects", mNodeName)));
					}
					else
					{
						// When offline and not fully loaded, the lookup throws instead of going to
						// the server.
						if (!((ENCConnection)mConnection).IsConnected)
						{
							throw new KeyNotFoundException(string.Format("while working offline, the key \"{0}\" is not recognized within {1}", 
								key.ToString(),
								mContainer != null ? mContainer.Description() : string.Format("the set of {0} objects", mNodeName)));
						}
						else
						{
							T item = this.ItemWeb("key", key.ToString());
							if (item is IENOrderedObject)
							{
								return this.CacheIndexedItem(item, ((IENOrderedObject)item).Index);
							}
							else
							{
								return this.CacheIndexedItem(item, -1);
							}
						}
					}
				}
				else
				{
					return this.mItemsByKey[key];
				}
			}
		}

		/// <summary>
		/// Returns an object contained in the collection from its 0-based Index within the collection.
		/// </summary>
		/// <remarks>
		/// This method will throw an exception if the item at index is not an OrderedObject.
		/// </remarks>
		/// <param name="index">
		/// the 0-based index of the item to return
		/// </param>
		/// <returns>
		/// the item of the collection located at the specified index
		/// </returns>
		public virtual T this[int index]
		{
			get
			{
				T item;
				if (this.mItemsByIndex.ContainsKey(index))
				{
					item = this.mItemsByIndex[index];
				}
				else
				{
					// verify that this is an ordered collection
					if (typeof(T).GetInterface("LanveTec.ENFramework.IENOrderedObject", true) == null)
					{
						throw new ResolveException("objects of the class " + typeof(T).FullName + " are not ordered");
					}

					// get the item by position
					item = this.ItemWeb("position", (index + 1).ToString());
					// The item is cached under its own Index, not under the requested index.
					this.CacheIndexedItem(item, ((IENOrderedObject)item).Index);
				}
				// Guards that the item in a slot reports that slot. The message shows the 1-based
				// form, so index 2 reads "(3)".
				if (item is IENOrderedObject && ((IENOrderedObject)item).Index != index)
				{
                    throw new FrameworkException("the index of " + item.GetType().ToString() + "(key : " + item.Key.ToString() +
                        ") does not match the specified index (" + (index + 1).ToString() + ")");
				}
				return item;
			}
		}

		/// <summary>
		/// Determines whether the <see cref="ENCObjectCollection&lt;T&gt;"/> 
		/// contains an object with the specified name
		/// </summary>
		/// <param name="name">the name of the object to look for</param>
		/// <returns>
		/// true if an object with the specified name is contained within this collection; otherwise false
		/// </returns>
		public virtual bool ContainsName(string name)
		{
			// Enumeration may fetch from the server. Names compare ignoring case, and items that
			// are not IENNamedObject never match.
			foreach (T item in this)
			{
				if (item is IENNamedObject && string.Compare(((IENNamedObject)item).Name, name, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Attempts to retrieve an item by name
		/// </summary>
		/// <param name="name">
		/// the name of the item to retrieve
		/// </param>
		/// <param name="result">
		/// the item of the collection having the specified name, 
		/// or a null reference if no item in this 
		/// collection has a matching name
		/// </param>
		/// <returns>
		/// true if an item with a name matching the specified string 
		/// was found in this collection; otherwise false
		/// </returns>
		public virtual bool TryGet(string name, out T result)
		{
			foreach (T item in this)
			{
				if (item is IENNamedObject && string.Compare(((IENNamedObject)item).Name, name, true) == 0)
				{
					result = item;
					return true;
				}
			}
			result = default(T);
			return false;
		}

		/// <summary>
		/// Returns an item of the <see cref="ENCObjectCollection&lt;T&gt;"/> with the specified name.
		/// </summary>
		/// <param name="name">
		/// the name of the item to return
		/// </param>
		/// <returns>
		/// the item of the collection with the specified name
		/// </returns>
		public virtual T this[string name]
		{
			get
			{
				foreach (T item in this)
				{
					// When names differ only by case, the first match in enumeration order wins.
					if (item is IENNamedObject && string.Compare(((IENNamedObject)item).Name, name, true) == 0)
					{
						return item;
					}
				}
				throw new KeyNotFoundException(string.Format(
					"no {0} with the name \"{1}\" is contained within {2}", mNodeName,
					name, mContainer != null ? mContainer.Description() : string.Format("the set of {0} objects", mNodeName)));
			}
		}

		/// <summary>
		/// Returns an object contained in the collection from its XML serialized representation
		/// </summary>
		/// <remarks>
		/// The current implementation uses only the key for identifying the object to be returned, 
		/// disregarding any inconsistencies across the XML serialized form of the object
		/// </remarks>
		/// <param name="element">
		/// the XML representation of the object to be returned
		/// </param>
		/// <returns>
		/// the object serialized within the specified XML to its native form
		/// </returns>
		public virtual T this[XmlElement element]
		{
			get
			{
				// Without a key, a new object is built and cached on every call; it is never
				// matched to an existing instance.
				if (!element.HasAttribute("key"))
				{
					T item = this.CreateENObject(element);
					if (item is IENOrderedObject)
					{
						this.CacheIndexedItem(item, ((IENOrderedObject)item).Index);
					}
					else
					{
						this.CacheIndexedItem(item, -1);
					}
					return item;
				}
				Key key = new Key(int.Parse(element.GetAttribute("key")));
				// A cached instance is returned as is, even if the XML differs from it.
				if (!this.mItemsByKey.ContainsKey(key))
				{
					T item = this.CreateENObject(element);
					if (item is IENOrderedObject)
					{
						this.CacheIndexedItem(item, ((IENOrderedObject)item).Index);
					}
					else
					{
						this.CacheIndexedItem(item, -1);
					}
				}
				// This works only if CreateENObject gives the item the same Key as the attribute;
				// otherwise this lookup throws KeyNotFoundException.
				return this.mItemsByKey[key];
			}
		}

		/// <summary>
		/// Gets the items that have been loaded into this collection based on their key
		/// </summary>
		public IEnumerable<T> LoadedItemsByKey
		{
			get
			{
				// This is a live view of the dictionary: changing the collection while enumerating
				// it throws InvalidOperationException.
				return this.mItemsByKey.Values;
			}
		}

		/// <summary>
		/// Gets the items that have been loaded into this collection based on their position
		/// </summary>
		public IEnumerable<T> LoadedItemsByPosition
		{
			get
			{
				// Values come back in ascending index order and include only items that have a
				// slot.
				return this.mItemsByIndex.Values;
			}
		}

		/// <summary>
		/// Used to implement the MoveTowardEnd method in inherited Collection
		/// </summary>
		/// <param name="item">The item to be moved.</param>
		/// <param name="delta">The signed intger amount by which to change the item's position 
		/// within the containing collection.</param>
		protected void Move(T item, int delta)
		{
			// The item must be ordered and cached under its current Index.
			int oldIndex = ((IENOrderedObject)item).Index;
			// The item's own slot is freed first so a neighbour can shift into it.
			this.mItemsByIndex.Remove(oldIndex);
			((IENOrderedObject)item).IncrementPosition(delta);
			if (delta < 0)
			{
				// Moving toward the start: oldIndex 5 with delta -2 moves slots 4 and 3 to 5 and
				// 4, then the item takes 3.
				for (int i = oldIndex - 1; i >= oldIndex + delta; i--)
				{
					if (this.mItemsByIndex.ContainsKey(i))
					{
						IENOrderedObject entry = (IENOrderedObject)this.mItemsByIndex[i];
						this.mItemsByIndex.Remove(i);
						entry.IncrementPosition(1);
						this.mItemsByIndex.Add(entry.Index, (T)entry);
					}
				}
			}
			else
			{
				// Moving toward the end: oldIndex 2 with delta 2 moves slots 3 and 4 to 2 and 3,
				// then the item takes 4.
				for (int i = oldIndex + 1; i <= oldIndex + delta; i++)
				{
					if (this.mItemsByIndex.ContainsKey(i))
					{
						IENOrderedObject entry = (IENOrderedObject)this.mItemsByIndex[i];
						this.mItemsByIndex.Remove(i);
						entry.IncrementPosition(-1);
						this.mItemsByIndex.Add(entry.Index, (T)entry);
					}
				}
			}

			// The item is re-added under whatever Index it reports after IncrementPosition.
			this.mItemsByIndex.Add(((IENOrderedObject)item).Index, item);
		}

		/// <summary>
		/// Removes the item of the <see cref="ENCObjectCollection&lt;T&gt;"/> with the specified <see cref="Key"/>.
		/// </summary>
		/// <param name="key">The <see cref="Key"/> of the item to remove</param>
		/// <remarks>
		/// No exception is thrown if the specified <see cref="Key"/> does not identify an item in the collection.
		/// </remarks>
		public void Remove(Key key)
		{
			T item;
			// -1 means there is no slot to close, for example when the item is unordered or was
			// not cached.
			int index = -1;
			if (this.mItemsByKey.ContainsKey(key))
			{
				item = this.mItemsByKey[key];
				this.mItemsByKey.Remove(key);
				if (item is IENOrderedObject)
				{
					index = ((IENOrderedObject)item).Index;
				}
			}
			if (index >= 0)
			{
				this.mItemsByIndex.Remove(index);
				// Count may load the whole collection when the count is unknown. It is read before
				// the decrement, so the last slot (Count-1) is included. Going upward keeps each
				// target slot free: removing slot 2 of 5 moves 3 to 2, then 4 to 3.
				for (int i = index + 1; i < this.Count; i++)
				{
					if (this.mItemsByIndex.ContainsKey(i))
					{
						IENOrderedObject entry = (IENOrderedObject)this.mItemsByIndex[i];
						entry.Index = entry.Index - 1;
						this.mItemsByIndex.Remove(i);
						this.mItemsByIndex.Add(entry.Index, (T)entry);
					}
				}
			}
			if (this.mCountInitialized)
			{
				this.mCount--;
			}
		}

		/// <summary>
		/// Removes the item of the <see cref="ENCObjectCollection&lt;T&gt;"/> at the specified index.
		/// </summary>
		/// <param name="index">The position of the item to be removed</param>
		/// <remarks>
		/// No exception is thrown if the specified index does not identify a value in the collection.
		/// </remarks>
		public void RemoveAt(int index)
		{
			// An uncached index is ignored entirely: there is no server call and the count is
			// unchanged.
			if (this.mItemsByIndex.ContainsKey(index))
			{
				T item = this.mItemsByIndex[index];
				this.mItemsByIndex.Remove(index);
				if (item.Key != null)
				{
					this.mItemsByKey.Remove(item.Key);
				}
				for (int i = index + 1; i < this.Count; i++)
				{
					if (this.mItemsByIndex.ContainsKey(i))
					{
						IENOrderedObject entry = (IENOrderedObject)this.mItemsByIndex[i];
						entry.Index = entry.Index - 1;
						this.mItemsByIndex.Remove(i);
						this.mItemsByIndex.Add(entry.Index, (T)entry);
					}
				}
				if (this.mCountInitialized)
				{
					this.mCount--;
				}
			}
		}

		/// <summary>
		/// This method is used to re-register a items of the <see cref="ENCObjectCollection&lt;T&gt;"/> 
		/// within the collection when the key of an object in the collection has been set after 
		/// the item was created.  This will be called from within the object set methods since 
		/// we don't automatically determine a set of a key property.
		/// </summary>
		/// <param name="obj">The item to be removed, then re-added.</param>
		/// <remarks>
		/// This method will throw a NullReferenceException if obj is null.
		/// </remarks>
		protected void OnSetKey(T obj)
		{
			if (obj.Key != null)
			{
				// Replaces any object already registered under the same key.
				if (this.mItemsByKey.ContainsKey(obj.Key))
				{
					this.mItemsByKey.Remove(obj.Key);
				}
				this.mItemsByKey.Add(obj.Key, obj);
			}
		}

		/// <summary>
		/// Used to construct an <see cref="IENObject"/> of a specified type from an XML 
		/// representation of an identifier like a position
		/// </summary>
		/// <param name="toType">
		/// The text identifier of the type of object to be constructed
		/// </param>
		/// <param name="whoseNode">
		/// The XML node that might contain an identifier of the object
		/// </param>
		/// <returns>
		/// the specified resolved object, or an InvalidResolution 
		/// object if the resolution fails for a nonfatal reason
		/// </returns>
		public virtual IENObject Resolve(string toType, XmlNode whoseNode)
		{
			if (whoseNode == null)
			{
				throw new ResolveException("the type \"" + toType +
					"\" cannot be resolved without a whoseNode" +
					(this.mContainer == null ? "" : " from within " + this.mContainer.Description()));
			}
			if (whoseNode.Name == "key")
			{
				// Checking first turns a key unknown even to the server into a ResolveException.
				if (!this.ContainsKey(new Key(whoseNode.InnerText)))
				{
					throw new ResolveException("the key \"" + whoseNode.InnerText +
						"\" is not recognized for a " + toType);
				}

				IENObject obj = this[new Key(whoseNode.InnerText)];
				if (obj == null)
				{
					obj = new NonexistentObject(this.mContainer, toType);
				}

				return obj;
			}
			else if (whoseNode.Name == "position")
			{
				// "all" returns a new ENList holding every item, which may fetch from the server.
				if (whoseNode.InnerText == "all")
				{
					ENList<T> result = new ENList<T>();
					// add in all the items to the return collection
					foreach (T obj in this)
					{
						result.Add(obj);
					}
					return result;
				}
				else
				{
					try
					{
						// The text is 1-based, so "1" maps to this[0]. Only FormatException is
						// translated; other errors pass through.
						return this[int.Parse(whoseNode.InnerText) - 1];
					}
					catch (FormatException)
					{
						throw new ResolveException("the position \"" + whoseNode.InnerText +
							"\" is not recognized");
					}
				}
			}
			else if (whoseNode.Name == "name")
			{
				// Name matching ignores case.
				if (!this.ContainsName(whoseNode.InnerText))
				{
					throw new ResolveException("the name \"" + whoseNode.InnerText +
						"\" is not recognized for a " + toType);
				}
				return this[whoseNode.InnerText];
			}
			else
			{
				throw new ResolveException("the type \"" + toType +
					"\" cannot be resolved with the specified " + whoseNode.Name +
					" node" + (this.mContainer == null ? "" : " from within " + this.mContainer.Description()));
			}
		}
		#region IEnumerable<T> Members

		/// <summary>
		/// Gets an object that can be used to enumerate the members in this 
		/// <see cref="ENCObjectCollection&lt;T&gt;"/> in their present order
		/// </summary>
		/// <returns>the enumerator</returns>
		public virtual IEnumerator<T> GetEnumerator()
		{
			return new DBObjectCacheEnumerator<T>(this);
		}
		#endregion

		#region IEnumerable<T> Members
		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new DBObjectCacheEnumerator<T>(this);
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="ENCObjectCollection&lt;T&gt;"/> 
		/// and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">
		/// true to release both managed and unmanaged resources; 
		/// false to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// Only cached items are disposed; nothing is loaded for this.
			foreach (T item in this.LoadedItemsByKey)
			{
				if (item is IDisposable)
				{
					((IDisposable)item).Dispose();
				}
			}
		}
		/// <summary>
		/// Releases all resources used by the <see cref="ENCObjectCollection&lt;T&gt;"/>.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
