/*
 * Holds the client-side set of collection type icons in two indexes that must stay in step: a
 * case-insensitive sorted list keyed by name and a sorted list keyed by Key. The constructor fills
 * both from XML elements. Add sends a create command through the connection and stores the element
 * the server returns. Remove deletes on the server first and then drops the icon from both
 * indexes. Integer indexing and enumeration follow name order, and RootObjectEnumerator exposes
 * the same items as IENRootObject.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using LanveTec.ENFramework.Server;

namespace LanveTec.ENFramework.Client {
	internal class ENCCollectionTypeIcons: IRootCollection, ICollectionTypeIcons {
		
		/// <summary>
		/// Name index with a case-insensitive comparer, so "Icon" and "icon" are the same key; its
		/// sort order fixes integer positions and enumeration order.
		/// </summary>
		private SortedList<string, ICollectionTypeIcon> mDictionary;
		/// <summary>
		/// Key index; every add and remove in this class touches it together with mDictionary.
		/// </summary>
		private SortedList<Key, ICollectionTypeIcon> mKeyDictionary;		
		private ENCConnection mConnection; 

		internal ENCCollectionTypeIcons (ENCConnection connection, XmlNodeList newData)
		{
			mConnection = connection;
			mDictionary = new SortedList<string, ICollectionTypeIcon>(StringComparer.InvariantCultureIgnoreCase);
			mKeyDictionary = new SortedList<Key, ICollectionTypeIcon>();
			// A duplicate name (case-insensitive) or duplicate key among the elements makes
			// SortedList.Add throw, which aborts construction.
			foreach (XmlElement element in newData)
			{
				ICollectionTypeIcon currentItem = new ENCCollectionTypeIcon(connection, element);
				mDictionary.Add(currentItem.Name, currentItem);
				mKeyDictionary.Add(currentItem.Key, currentItem);
			}
			
		}
		private ENCConnection ENCConnection
		{
			get {return mConnection;}
		}
		
		/// <summary>
		/// An unknown key throws KeyNotFoundException from the sorted list.
		/// </summary>
		public ENCCollectionTypeIcon this[Key Key] 
		{
			get {return (ENCCollectionTypeIcon) mKeyDictionary[Key];}
		}
		
		#region INameCollection Members

		public ICollectionTypeIcon this[string name]
		{
			get {return mDictionary[name];}
		}

		#endregion
			

		#region ICollection Members
				
		/// <summary>
		/// Zero-based position in name order: with names "b" and "A", index 0 is "A".
		/// </summary>
		public ICollectionTypeIcon this[int index]
		{
			get {return mDictionary.Values[index];}
		}
		
		public int Count
		{
			get {return mDictionary.Count;}
		}

		#endregion
	
		/// <summary>
		/// Checks if the specified collection type icon name is in the name dictionary.
		/// </summary>
		public bool ContainsName(string name) {
			return mDictionary.ContainsKey(name);
		}
		
		#region IEnumerable Members
		public IEnumerator<ICollectionTypeIcon> GetEnumerator()
		{
			return mDictionary.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return mDictionary.Values.GetEnumerator();
		}
		#endregion


		#region IENCResolvable Members

		/// <summary>
		/// Dispatches on the node name: an unknown "key" yields a NonexistentObject instead of
		/// throwing, "position" is one-based or "all", and an unknown "name" throws
		/// ResolveException.
		/// </summary>
		internal IENObject Resolve(string toType, XmlNode whoseNode)
		{ 
			if (whoseNode.LocalName == "key")
			{
				ICollectionTypeIcon found;
				IENObject obj = mKeyDictionary.TryGetValue(new Key(whoseNode.InnerText), out found) ? found : null;
				if (obj == null){
					return new NonexistentObject(null,toType);
				}
				return obj;
			}
			else if (whoseNode.LocalName == "position")
			{
				if (whoseNode.InnerText == "all")
				{
					// "all" builds a new list of every icon in name order.
					ENList<ENCCollectionTypeIcon> al = new ENList<ENCCollectionTypeIcon>();
					foreach (ENCCollectionTypeIcon i in mDictionary.Values)
						al.Add(i);
					return al;
				}
				else
				{
					try {
						// Position is one-based, so "1" maps to Values[0]; only a non-numeric text
						// is turned into ResolveException, and a number outside 1..Count surfaces
						// as the sorted list's own exception.
						return mDictionary.Values[int.Parse(whoseNode.InnerText) - 1];
					}
					catch (System.FormatException) {
						throw new ResolveException("the position \"" + whoseNode.InnerText + "\" is not recognized");
					}
				}
			}
			else if (whoseNode.Name == "name")
			{
				if (!mDictionary.ContainsKey(whoseNode.InnerText))
					throw new ResolveException("the " + toType + " name \"" + whoseNode.InnerText +  "\" is not recognized");
				return mDictionary[whoseNode.InnerText];
				
			}
			throw new ResolveException("the type \"" + toType + "\" cannot be resolved with the specified " + whoseNode.Name  + " node");
		}

		#endregion
	

		#region IModifiableCollection Members

		/// <summary>
		/// The server call comes first, and the local indexes change only after DoCommands returns,
		/// so a failing command leaves them untouched.
		/// </summary>
		public ENCCollectionTypeIcon Add(string name, string icon)
		{
			XmlDocument commands = GetAddCommand(name, icon);

			XmlElement result = this.ENCConnection.DoCommands(commands);
			
			XmlElement createdItem = (XmlElement) result.SelectSingleNode("create/collectionTypeIcon");

			ENCCollectionTypeIcon addedItem = new ENCCollectionTypeIcon (this.ENCConnection, createdItem);

			mDictionary.Add (addedItem.Name, addedItem);
			mKeyDictionary.Add(addedItem.Key, addedItem);

			return addedItem;
		}
		
		private XmlDocument GetAddCommand(string name, string icon)
		{	
			XmlDocument commandList = new XmlDocument();
			// One create command of type "collectionTypeIcon" with position "end"; the data child
			// carries the name and icon as attributes.
			XmlElement createCommand = XmlCommand.CreateCreateCommand(commandList, "collectionTypeIcon", "end", null);				
			XmlElement addProps = (XmlElement)createCommand.AppendChild(commandList.CreateElement("data"));
			addProps.SetAttribute("name", name);
			addProps.SetAttribute("icon", icon);								
		
			return commandList;
		}

		public void Remove(ENCCollectionTypeIcon oldIcon)
		{
			//Remove from server first:
			XmlCommand.DeleteObject(oldIcon, null, this.mConnection);
			mDictionary.Remove(oldIcon.Name);
			mKeyDictionary.Remove(oldIcon.Key);
		}		
		
		#endregion

		/// <summary>
		/// Updates the name dictionary after an icon has been renamed.
		/// </summary>
		internal void NameChanged(ENCCollectionTypeIcon i, string oldName) {
			// Only the name index is re-keyed because the Key does not change; i.Name must already
			// hold the new name.
			mDictionary.Remove(oldName);
			mDictionary.Add(i.Name, i);
		}
	

        #region IRootCollection Members

        IENRootObject IRootCollection.Add()
        {
            // Creates the icon on the server with a default name and an empty icon.
            return Add("Untitled CollectionTypeIcon", "");
        }

        void IRootCollection.Remove(IENRootObject oldObject)
        {
            XmlCommand.DeleteObject(oldObject, null, this.mConnection);
            mDictionary.Remove(oldObject.Name);
            // The key is read through the IENKeyedObject interface, so the object must implement
            // it.
            mKeyDictionary.Remove(((IENKeyedObject)oldObject).Key);
        }

        #endregion

        #region INamedCollection<ICollectionTypeIcon> Members

        bool INamedCollection<ICollectionTypeIcon>.TryGet(string name, out ICollectionTypeIcon result)
        {
            ICollectionTypeIcon outValue;
            // Name lookup is case-insensitive, as with every name access here.
            if (this.mDictionary.TryGetValue(name, out outValue))
            {
                result = outValue;
                return true;
            }
            result = null;
            return false;
        }

        ICollectionTypeIcon INamedCollection<ICollectionTypeIcon>.this[string name] {
            get { return mDictionary[name]; }
        }

        #endregion

        #region INamedCollection<IENRootObject> Members

        bool INamedCollection<IENRootObject>.TryGet(string name, out IENRootObject result)
        {
            ICollectionTypeIcon outValue;
            if (this.mDictionary.TryGetValue(name, out outValue))
            {
                result = ((IENRootObject)outValue);
                return true;
            }
            result = null;
            return false;
        }

        IENRootObject INamedCollection<IENRootObject>.this[string name] {
            get { return (IENRootObject)mDictionary[name]; }
        }

        #endregion

        #region IEnumerable<IENRootObject> Members

        IEnumerator<IENRootObject> IEnumerable<IENRootObject>.GetEnumerator()
        {
            // Wraps the non-generic enumerator so that each item is cast to IENRootObject when
            // read.
            return new RootObjectEnumerator(this.mDictionary.Values.GetEnumerator());
        }

        #endregion
    }

    /// <summary>
    /// Forwards every enumerator call to the wrapped enumerator and casts only the generic Current.
    /// </summary>
    internal class RootObjectEnumerator: IEnumerator<IENRootObject>
    {
        IEnumerator enumerator;

        internal RootObjectEnumerator(IEnumerator enumerator)
        {
            this.enumerator = enumerator;
        }

        IENRootObject IEnumerator<IENRootObject>.Current
        {
            get { return (IENRootObject) this.enumerator.Current; }
        }

        void IDisposable.Dispose()
        {
            // Disposes the wrapped enumerator only when it implements IDisposable.
            if (enumerator is IDisposable)
                ((IDisposable)enumerator).Dispose();
        }

        object IEnumerator.Current
        {
            get { return this.enumerator.Current; }
        }

        bool IEnumerator.MoveNext()
        {
            return this.enumerator.MoveNext();
        }

        void IEnumerator.Reset()
        {
            this.enumerator.Reset();
        }
    }
}
