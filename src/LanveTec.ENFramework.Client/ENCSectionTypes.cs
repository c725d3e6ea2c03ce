using System;
using System.Collections.Generic;
using System.Collections;
using LanveTec.ENFramework;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
    /// <summary>
    /// A collection of <see cref="ENCSectionType"/> objects.
    /// </summary>
    public sealed class ENCSectionTypes : ISectionTypes
    {
    	private Dictionary<Key, ISectionType> mCol;
    	private SortedList<string, ISectionType> mNamedCol;
    	private ENCConnection mConnection;

    	/// <summary>
    	/// This constructor does not check names beforehand. A duplicate key makes Dictionary.Add
    	/// throw, and a duplicate name makes SortedList.Add throw ArgumentException. Names that
    	/// differ only in case count as duplicates.
    	/// </summary>
    	internal ENCSectionTypes(ENCConnection connection, XmlNodeList newData)
    	{
    	    mConnection = connection;
    		mCol = new Dictionary<Key, ISectionType>();
    		// mCol and mNamedCol index the same section types, by key and by name. Every add,
    		// remove and rename must update both.
    		mNamedCol = new SortedList<string, ISectionType>(StringComparer.InvariantCultureIgnoreCase);
    		ENCSectionType st;
    		foreach (XmlElement xmlElement in newData)
    		{
    			st = new ENCSectionType(mConnection, xmlElement);
    			mCol.Add(st.Key, st);
    			mNamedCol.Add(st.Name, st);
    		}
    }

        internal ENCSectionTypes(ENCConnection connection, IEnumerable<XmlElement> colDict)
        {
            mConnection = connection;
            mCol = new Dictionary<Key, ISectionType>();
            mNamedCol = new SortedList<string, ISectionType>(StringComparer.InvariantCultureIgnoreCase);
            ENCSectionType st;
            foreach (XmlElement xmlElement in colDict)
            {
                // && binds tighter than ||, so this accepts a "sectionType" element, or a
                // "collection" element that has a direct "sectionType" child. Every other element
                // is skipped.
                if (xmlElement.LocalName == "sectionType" || xmlElement.LocalName == "collection" && xmlElement.SelectSingleNode("sectionType") != null)
                {
                    st = new ENCSectionType(mConnection, xmlElement);
                    mCol.Add(st.Key, st);
                    // Names are compared ignoring case, so "Foo" and "foo" are rejected here as
                    // the same name.
                    if (mNamedCol.ContainsKey(st.Name))
                    {
                        throw new ArgumentException(string.Format("the system contains more than one section type with the name \"{0}\", which is not allowed", st.Name));
                    }
                    mNamedCol.Add(st.Name, st);
                }
            }
        }

        internal ISectionType CreateSectionType(XmlElement collectionNode)
    	{
    		ISectionType sectionType = new ENCSectionType(mConnection, collectionNode);
    	    mCol.Add(sectionType.Key, sectionType);
    	    mNamedCol.Add(sectionType.Name, sectionType);
            ((ENCCollections)mConnection.Collections).Add(sectionType, -1);
            return sectionType;
        }

    	#region IENObjectCollection<ISectionType> members
    	/// <summary>
    	/// Returns true if a section type specified by <paramref name="key"/> 
    	/// is in the collection. The default version of this collection does not
    	/// contact the database.
    	/// </summary>
    	/// <param name="key">A <see cref="Key"/> used to locate a section type</param>
    	/// <returns>true if the item specified by <paramref name="key"/> is
    	/// cached, otherwise false</returns>
    	public bool ContainsKey(Key key)
    	{
    		return IsCached(key);
    	}
    	/// <summary>
    	/// Gets the count of items in the collection
    	/// </summary>
    	public int Count
    	{
    		get
    		{
    			return mCol.Count;
    		}
    	}

		/// <summary>
		/// Determines if the item specified by <paramref name="key"/> is cached
		/// </summary>
		/// <param name="key">A <see cref="Key"/> used to locate a section type</param>
		/// <returns>true if the item is cached, otherwise false</returns>
    	public bool IsCached(Key key)
    	{
    		return mCol.ContainsKey(key);
    	}

		/// <summary>
		/// Determines if the item specified by <paramref name="element"/> is cached
		/// </summary>
		/// <param name="element">An element used to locate a section type</param>
		/// <returns>true if the item is cached, otherwise false</returns>
    	public bool IsCached(XmlElement element)
    	{
            return mCol.ContainsKey(new Key(element.GetAttribute("key")));
    	}

		/// <summary>
		/// Removes an item from the collection
		/// </summary>
		/// <param name="key">A <see cref="Key"/> used to locate a section type</param>
    	public void Remove(Key key)
    	{
            // The item is read before removal because its name is needed to clear the name index.
            // An unknown key throws KeyNotFoundException here.
            IENNamedObject obj = mCol[key];
    		mCol.Remove(key);
            if(mNamedCol.ContainsKey(obj.Name)) mNamedCol.Remove(obj.Name);
    	}

		/// <summary>
		/// Resolves a section type from a node holding its key or its name
		/// </summary>
		/// <param name="toType">The name of the type the section type would be resolved to</param>
		/// <param name="whoseNode">The <see cref="XmlNode"/> on which the locational information
		/// that identifies the section type resides</param>
		/// <returns>The section type identified by <paramref name="whoseNode"/></returns>
		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
            // XmlNode.Name is compared case-sensitively. Only "key" and "name" nodes can be
            // resolved.
            if (whoseNode.Name == "key")
            {
                if (!ContainsKey(new Key(whoseNode.InnerText)))
                {
                    throw new LanveTec.ENFramework.ResolveException(string.Format("the key \"{0}\" is not recognized as the key of a section type", whoseNode.InnerText));
                }
                else
                {
                    return this[new Key(whoseNode.InnerText)];
                }
            }
            else if (whoseNode.Name == "name")
            {
                if (!ContainsName(whoseNode.InnerText))
                {
                    throw new LanveTec.ENFramework.ResolveException(string.Format("the name \"{0}\" is not recognized as the name of a section type", whoseNode.InnerText));
                }
                else
                {
                    return this[whoseNode.InnerText];
                }
            }
            else
            {
                throw new LanveTec.ENFramework.ResolveException(toType, whoseNode);
            }
		}

		/// <summary>
		/// Gets a <see cref="ENCSectionType"/> from the collection
		/// </summary>
		/// <param name="key">A <see cref="Key"/> used to locate a section type</param>
		/// <returns>A <see cref="ENCSectionType"/></returns>
    	public ISectionType this[Key key]
    	{
    		get
    		{
    			if (!mCol.ContainsKey(key))
    			{
    				throw new KeyNotFoundException(string.Format("the key {0} is not recognized as the key of a section type", key));
    			}
                    ((ENCSectionType)mCol[key]).CheckAddinGuests();
    			return mCol[key];
    		}
    	}
    	#endregion

    	#region INamedObjectCollection<ISectionType> members
    	
    	/// <summary>
    	/// Determines if a section type specified by <paramref name="name"/>
    	/// is contained in the collection
    	/// </summary>
    	/// <param name="name">A section type name</param>
    	/// <returns>true if the item is cached, otherwise false</returns>
    	public bool ContainsName(string name)
    	{
    		return mNamedCol.ContainsKey(name);
    	}

		/// <summary>
		/// Tries to retrieve a <see cref="ISectionType"/> that uses <paramref name="name"/> as its name
		/// </summary>
		/// <param name="name">The name of a section type</param>
		/// <param name="result">An output parameter. A <see cref="ISectionType"/> or null if the collection
		/// does not contain a section type with the name.</param>
		/// <returns>true if a section type was able to be retrieved</returns>
        public bool TryGet(string name, out ISectionType result)
        {
            if (!mNamedCol.ContainsKey(name))
            {
                result = null;
                return false;
            }
            result = mNamedCol[name];
            ((ENCSectionType)result).CheckAddinGuests();
            return true;
        }

		/// <summary>
		/// Gets a <see cref="ISectionType"/> from the collection
		/// </summary>
		/// <param name="name">A section type name</param>
		/// <returns>A <see cref="ISectionType"/></returns>
    	public ISectionType this[string name]
    	{
    		get
    		{
    			if (!mNamedCol.ContainsKey(name))
    			{
    				throw new KeyNotFoundException("the section type name \"" + name + "\" is not recognized");
    			}
    		    ((ENCSectionType) mNamedCol[name]).CheckAddinGuests();
    			return mNamedCol[name];
    		}
    	}
        #endregion
        #region IENCollection<ISectionType> members
        /// <summary>
        /// Gets a ISectionType from the collection
        /// </summary>
        /// <param name="element">A element used to locate a section type</param>
        /// <returns>A ISectionType</returns>
        public ISectionType this[XmlElement element]
        {
            get
            {
                // A missing attribute gives an empty string, so "key" wins over "name". If neither
                // is present, null is returned rather than an exception.
                if (!string.IsNullOrEmpty(element.GetAttribute("key")))
                {
                    return this[new Key(element.GetAttribute("key"))];
                }
                if (!string.IsNullOrEmpty(element.GetAttribute("name")))
                {
                    return this[element.GetAttribute("name")];
                }
                return null;
            }
        }
    	#endregion
    	/// <summary>
    	/// Called after the name has changed, so the old entry cannot be found by name. It is found
    	/// by value with a linear scan and then re-added under the new name. Add throws if the new
    	/// name, ignoring case, is already taken.
    	/// </summary>
    	internal void OnSetName(ISectionType sectionType)
    	{
    		if (mNamedCol.ContainsValue(sectionType))
    			mNamedCol.RemoveAt(mNamedCol.IndexOfValue(sectionType));
    		mNamedCol.Add(sectionType.Name, sectionType);
    	}

        #region IEnumerable<ISectionType> Members

        IEnumerator<ISectionType> IEnumerable<ISectionType>.GetEnumerator()
        {
            // Enumeration runs over the name index, so items come back sorted by name, ignoring
            // case.
            return mNamedCol.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mNamedCol.Values.GetEnumerator();
        }

        #endregion

        #region IDisposeable member

        public void Dispose()
        {
            //clear out all cached objects
            foreach (IDisposable o in mCol.Values)
            {
                o.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
