/*
 * Keeps implementation records in two sorted indexes, one by name ignoring case and one by key,
 * and answers lookups by key, name, one-based position or zero-based index. Entries come either
 * from XML elements given to the constructor or from server replies to the create command sent by
 * Add. NameChanged and the remove member keep the indexes in step with renames and deletions.
 * Resolve turns a key, position or name reference node into an object, a list or a
 * ResolveException.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	internal class ENCImplementations: IEnumerable<ENCImplementation>, IRootCollection, INamedCollection<IENRootObject>, IEnumerable<IENRootObject>
	{
		/// <summary>
		/// Name index; its Values order, sorted by name, defines both the zero-based indexer and
		/// the one-based positions used by Resolve.
		/// </summary>
		private SortedList<string, ENCImplementation> mDictionary;
		/// <summary>
		/// Key index; it has to hold the same objects as mDictionary so lookups by key and by name
		/// agree.
		/// </summary>
		private SortedList<Key, ENCImplementation> mKeyDictionary;
		private ENCConnection mConnection;
		
		internal ENCImplementations(ENCConnection connection, XmlNodeList newData)
		{
			mConnection = connection;
			// Because the comparer ignores case, "Alpha" and "alpha" are the same name, and
			// SortedList.Add throws on such a duplicate.
			mDictionary = new SortedList<string, ENCImplementation>(StringComparer.InvariantCultureIgnoreCase);
			mKeyDictionary = new SortedList<Key, ENCImplementation>();
			foreach (XmlElement lElement in newData)
			{
				ENCImplementation lI = new ENCImplementation(connection, lElement);
				Add(lI);
			}
		}
		
		public ENCImplementation this[Key key]
		{
			get
			{
				return mKeyDictionary[key];
			}
		}
		
		public ENCImplementation this[string name]
		{
			get
			{
				return mDictionary[name];
			}
		}
		
		public bool ContainsName(string name)
		{
			return mDictionary.ContainsKey(name);
		}
		
		/// <summary>
		/// Zero-based and in name order, not in load order.
		/// </summary>
		public ENCImplementation this[int index]
		{
			get
			{
				return mDictionary.Values[index];
			}
		}
		
		public int Count
		{
			get
			{
				return mDictionary.Count;
			}
		}
		
		/// <summary>
		/// Both indexes must receive the entry; a duplicate name or key makes SortedList.Add throw.
		/// </summary>
		internal void Add(ENCImplementation i)
		{
			mDictionary.Add(i.Name, i);
			mKeyDictionary.Add(i.Key, i);
		}
		
		public IEnumerator<ENCImplementation> GetEnumerator()
		{
			return mDictionary.Values.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return mDictionary.Values.GetEnumerator();
		}
		
		internal IENObject Resolve(string toType, XmlNode whoseNode)
		{
			if (whoseNode.LocalName == "key")
			{
				ENCImplementation lObject;
				// A missing key, or a null stored value, yields a NonexistentObject of the
				// requested type instead of an exception.
				if (!mKeyDictionary.TryGetValue(new Key(whoseNode.InnerText), out lObject) || lObject == null)
				{
					return new NonexistentObject(null, toType);
				}
				else
				{
					return lObject;
				}
			}
			else if (whoseNode.LocalName == "position")
			{
				// "all" returns a new list holding every entry in name order.
				if (whoseNode.InnerText == "all")
				{
					ENList<ENCImplementation> lList = new ENList<ENCImplementation>();
					foreach (ENCImplementation lChild in mDictionary.Values)
					{
						lList.Add(lChild);
					}
					return lList;
				}
				else
				{
					try
					{
						// Positions are one-based, so "1" maps to Values[0]; non-numeric text
						// becomes a ResolveException, while a number outside the range, such as
						// "0" giving index -1, makes the SortedList throw an exception that is not
						// caught here.
						return mDictionary.Values[int.Parse(whoseNode.InnerText) - 1];
					}
					catch (FormatException)
					{
						throw new ResolveException("the position \"" + whoseNode.InnerText + "\" is not recognized");
					}
				}
			}
			else if (whoseNode.Name == "name")
			{
				// An unknown name raises ResolveException rather than the KeyNotFoundException the
				// indexer would give.
				if (!mDictionary.ContainsKey(whoseNode.InnerText))
				{
					throw new ResolveException("the " + toType + " name \"" + whoseNode.InnerText + "\" is not recognized");
				}
				return mDictionary[whoseNode.InnerText];
			}
			else
			{
				// Any other node kind cannot address an implementation.
				throw new ResolveException("the type \"" + toType + "\" cannot be resolved with the specified " + whoseNode.Name + " node");
			}
		}
		
		private XmlDocument GetAddCommand(string name, string netServerAssembly, string netServerClass, string netClientAssembly, string netClientClass)
		{
			XmlDocument lDocument = new XmlDocument();
			XmlElement lCommand = XmlCommand.CreateCreateCommand(lDocument, "implementation", "end", null);
			XmlElement lData = (XmlElement) lCommand.AppendChild(lDocument.CreateElement("data"));
			lData.SetAttribute("name", name);
			lData.SetAttribute("netServerAssembly", netServerAssembly);
			lData.SetAttribute("netServerClass", netServerClass);
			lData.SetAttribute("netClientAssembly", netClientAssembly);
			lData.SetAttribute("netClientClass", netClientClass);
			return lDocument;
		}
		
		/// <summary>
		/// The stored name comes from the server's reply; if that name already exists, ignoring
		/// case, the existing entry is returned and no new object is created.
		/// </summary>
		public ENCImplementation Add(string name, string netServerAssembly, string netServerClass, string netClientAssembly, string netClientClass)
		{
			XmlDocument lCommandDocument = GetAddCommand(name, netServerAssembly, netServerClass, netClientAssembly, netClientClass);
			XmlElement lResultsDocElement = mConnection.DoCommands(lCommandDocument);
			XmlElement lImplementationElement = (XmlElement) lResultsDocElement.SelectSingleNode("create/implementation");
			if (mDictionary.ContainsKey(lImplementationElement.GetAttribute("name")))
			{
				return mDictionary[lImplementationElement.GetAttribute("name")];
			}
			else
			{
				ENCImplementation lImplementation = new ENCImplementation(mConnection, lImplementationElement);
				mDictionary.Add(lImplementation.Name, lImplementation);
				mKeyDictionary.Add(lImplementation.Key, lImplementation);
				return lImplementation;
			}
		}
		
		/// <summary>
		/// Must be called after the object's Name has changed, passing the old name; only the name
		/// index is rekeyed, so renaming "A" to "B" removes "A" and adds the same object under "B",
		/// while the key index is left as it is.
		/// </summary>
		internal void NameChanged(ENCImplementation i, string oldName)
		{
			mDictionary.Remove(oldName);
			mDictionary.Add(i.Name, i);
		}
		IENRootObject IRootCollection.Add()
		{
			// Sends all-empty values, so the name of the new entry is whatever the server returns.
			return Add("", "", "", "", "");
		}
		
		void IRootCollection.Remove(IENRootObject oldObject)
		{
			// The server delete runs first; the entry is then dropped from both indexes by its
			// name and key.
			XmlCommand.DeleteObject(oldObject, null, mConnection);
			mDictionary.Remove(((IENNamedObject)oldObject).Name);
			mKeyDictionary.Remove(((IENKeyedObject)oldObject).Key);
		}

		bool INamedCollection<IENRootObject>.ContainsName(string name)
		{
			return mDictionary.ContainsKey(name);
		}
		
		bool INamedCollection<IENRootObject>.TryGet(string name, out IENRootObject result)
		{
			ENCImplementation lImplementation;
			
			if (mDictionary.TryGetValue(name, out lImplementation))
			{
				result = lImplementation;
				return true;
			}
			else
			{
				result = null;
				return false;
			}
		}
		
		IENRootObject INamedCollection<IENRootObject>.this[string name]
		{
			get
			{
				return mDictionary[name];
			}
		}

		IEnumerator<IENRootObject> IEnumerable<IENRootObject>.GetEnumerator()
		{
			// Wraps the name-ordered enumerator so callers of this interface see root objects.
			return new RootObjectEnumerator(mDictionary.Values.GetEnumerator());
		}
	}
}
