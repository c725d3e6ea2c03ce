using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using LanveTec.ENFramework.Client;
using LanveTec.ENFramework.Server;

namespace LanveTec.ENFramework.Client {
	/// <summary>
	/// This collection manages the CollectionType objects in a given Connection
	/// </summary>
	public sealed class ENCCollectionTypes : ICollectionTypes {

		#region Instance variables
		/// <summary>
		/// The connection that owns these CollectionType objects.
		/// </summary>
		private ENCConnection mConnection;

		/// <summary>
		/// This dictionary uses the CollectionType's Key as the key.
		/// </summary>
		private Dictionary<Key, ICollectionType> mCol;

		/// <summary>
		/// This dictionary uses the CollectionType's Name as the key.
		/// </summary>
		/// <remarks>
		/// Using a SortedList to keep a list sorted by the Name parameter while keeping
		/// the indexing and key access capabilities of a dictionary.
		/// </remarks>
		private SortedList<string, ICollectionType> mNamedCol;
		#endregion

		#region Construction and finalization

		/// <summary>
		/// Constructs CollectionType objects from the CollectionDictionary part returned in the logOn response.
		/// </summary>
		internal ENCCollectionTypes(ENCConnection connection, System.Collections.Generic.IEnumerable<XmlElement> colDict)
		{
			mConnection = connection;
			mCol= new Dictionary<Key, ICollectionType>();
			// The name index is case-insensitive. A duplicate key or name in the logOn data makes
			// the constructor throw.
			mNamedCol = new SortedList<string, ICollectionType>(StringComparer.InvariantCultureIgnoreCase);
			foreach (XmlElement elem in colDict) {
				// Only collectionTypeCollection elements become collection types; any other
				// element in the dictionary is skipped.
				if (elem.LocalName == "collectionTypeCollection") {
					ENCCollectionType ct = new ENCCollectionType(mConnection, elem);
					mCol.Add(ct.Key, ct);
					mNamedCol.Add(ct.Name, ct);
				}
			}
		}

		/// <summary>
		/// Registers a type created after logon in both indexes, then hands it to the connection's
		/// collections.
		/// </summary>
		internal void CreateCollectionType(XmlElement collectionTypeNode) {
			ENCCollectionType ct = new ENCCollectionType(mConnection, collectionTypeNode);
			mCol.Add(ct.Key, ct);
			mNamedCol.Add(ct.Name, ct);
			ENCCollections collections = (ENCCollections)mConnection.Collections;
			collections.Add(ct, -1);
		}

		#endregion

		#region ICollectionTypes Members
		/// <summary>
		/// Checks if the specified CollectionType Key is in the Key dictionary.
		/// </summary>
		/// <returns>True if the specified CollectionType Key is in the dictionary.</returns>
		public bool ContainsKey(Key key) {
			return this.mCol.ContainsKey(key);
		}

		/// <summary>
		/// Checks if the specified CollectionType Name is in the Name dictionary.
		/// </summary>
		public bool ContainsName(string name) {
			return mNamedCol.ContainsKey(name);
		}

		/// <summary>
		/// Gets a CollectionType from the collection, using the CollectionType key as index.
		/// If the element is not found, a exception will be raised
		/// </summary>
		public ICollectionType this[Key key] {
			get {
				if (!this.mCol.ContainsKey(key))
					throw new System.ArgumentException("the collection type key \"" + key + "\" is not recognized");
				
				return this.mCol[key];
			}
		}

		/// <summary>
		/// Gets a CollectionType by name without raising an exception when it is missing.
		/// </summary>
		/// <returns>True if a CollectionType with the specified name was found.</returns>
		public bool TryGet(string name, out ICollectionType result) {
			if (!mNamedCol.ContainsKey(name)) {
				result = null;
				return false;
			}
			result = mNamedCol[name];
			return true;
		}

		/// <summary>
		/// Gets a CollectionType from the collection, using the CollectionType name as index.
		/// If the element is not found, a KeyNotFoundException will be raised.
		/// </summary>
		public ICollectionType this[string name] {
			get {
				ICollectionType result;
				if (TryGet(name, out result))
					return result;
                else
					throw new KeyNotFoundException("the collection type name \"" + name + "\" is not recognized");
			}
		}
		#endregion
		
		/// <summary>
		/// Called from the name property setter.  Updates the named collection to reflect the new name.
		/// </summary>
		internal void OnSetName(ICollectionType collectionType)
		{
			// Removal is by value because the object already carries its new name when this runs.
			// The old name key can no longer be derived from it.
			if (mNamedCol.ContainsValue(collectionType))
			{
				mNamedCol.RemoveAt(mNamedCol.IndexOfValue(collectionType));
			}	
			mNamedCol.Add(collectionType.Name, collectionType);
		}

		/// <summary>
		/// Gets the CollectionType count in the collection
		/// </summary>
		public int Count {
			// Counted from the key index; both indexes are expected to hold the same types.
			get {return this.mCol.Count;}
		}

		/// <summary>
		/// Checks if the specified ID is already loaded in the CollectionType collection.
		/// </summary>
		public bool IsCached(Key key) {
			return mCol.ContainsKey(key);
		}

		#region ICollectionTypes Members

		public bool IsCached(XmlElement element)
		{
			return true;
		}

		#endregion

		/// <summary>
		/// Removes the specified CollectionType object from the collection.
		/// </summary>
		internal void Remove(Key key) {
			// Throws KeyNotFoundException for an unknown key. Every type still held, the removed
			// one included, is told to release it before it leaves the indexes.
			ICollectionType ct = mCol[key];
			foreach (ENCCollectionType elem in mCol.Values)
				elem.ReleaseCollectionType(ct);
			mCol.Remove(key);
			if (mNamedCol.ContainsKey(ct.Name))
				mNamedCol.Remove(ct.Name);
		}
		#region IENCResolvable Members

		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			if (whoseNode.Name == "key") {
				if (!this.ContainsKey(new Key(whoseNode.InnerText)))
					throw new ResolveException(string.Format("the key \"{0}\" is not recognized as the key of a collection type", whoseNode.InnerText));
				return this[new Key(whoseNode.InnerText)];
			}
			else if (whoseNode.Name == "name") {
				if (!this.ContainsName(whoseNode.InnerText))
					throw new ResolveException(string.Format("the name \"{0}\" is not recognized as the name of a collection type", whoseNode.InnerText));
				return this[whoseNode.InnerText];
			}
			else
				throw new ResolveException(toType, whoseNode);
		}
		#endregion

		#region IEnumerable<ICollectionType> Members

		IEnumerator<ICollectionType> System.Collections.Generic.IEnumerable<ICollectionType>.GetEnumerator(){
			// Enumeration follows name order, case-insensitive.
			return mNamedCol.Values.GetEnumerator();
		}

		#endregion
		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return mNamedCol.Values.GetEnumerator();
		}

		#endregion

		#region ICollectionTypes Members

		public ICollectionType OfflineCollectionType
		{
			get {
				// Looked up case-insensitively. Unlike the two lookups below, a missing "Offline"
				// type surfaces the plain KeyNotFoundException.
				return mNamedCol["Offline"];
			}
		}
		public ICollectionType UserConfigurationCollectionType
		{
			get { 
				try
                {
                    return mNamedCol["User Configuration"];
                }
                catch(System.Collections.Generic.KeyNotFoundException)
                {
                    throw new System.Collections.Generic.KeyNotFoundException("the User Configuration collection type is not defined");
                }
			}
		}

        public ICollectionType TasksCollectionType
        {
            get
            {
                try
                {
                    return mNamedCol["Tasks"]; 
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    throw new System.Collections.Generic.KeyNotFoundException("the Tasks collection type is not defined");
                }
            }
        }
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes every CollectionType held by this collection.
		/// </summary>
		public void Dispose()
		{
			// Each type is cast to IDisposable here; one that does not implement it throws
			// InvalidCastException.
			foreach (IDisposable ictype in mCol.Values)
				ictype.Dispose();
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
