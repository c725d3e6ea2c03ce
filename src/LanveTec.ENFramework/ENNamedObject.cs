using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The base of the client's keyed and named objects: it holds the connection, key, name
	/// and saved state, and writes the object's element and path for the commands sent to the server.
	/// </summary>
	public abstract class ENNamedObject
	{
		private IConnection mConnection;
		private Key mKey;
		private string mName;
		private bool mSaved;

		/// <summary>
		/// Creates an object; one without a key is new, and so not saved.
		/// </summary>
		protected ENNamedObject(IConnection connection, Key key, string name)
		{
			mConnection = connection;
			mKey = key;
			mName = name;
			mSaved = key != null;
		}

		public IConnection Connection
		{
			get { return mConnection; }
		}

		/// <summary>
		/// The key; a new object gets its key when the server has saved it.
		/// </summary>
		public Key Key
		{
			get { return mKey; }
			protected set { mKey = value; }
		}

		/// <summary>
		/// The name; changing it leaves the object unsaved.
		/// </summary>
		public virtual string Name
		{
			get { return mName; }
			set
			{
				if (mName != value)
				{
					mName = value;
					Saved = false;
				}
			}
		}

		/// <summary>
		/// Sets the name as the server sent it, without marking the object changed.
		/// </summary>
		protected void InitializeName(string name)
		{
			mName = name;
		}

		public virtual bool Saved
		{
			get { return mSaved; }
			set { mSaved = value; }
		}

		/// <summary>The noun that describes the object in a sentence ("section").</summary>
		protected virtual string DescriptionNoun
		{
			get { return "object"; }
		}

		/// <summary>The noun that starts a title or a sentence ("Section").</summary>
		protected virtual string TitleNoun
		{
			get { return "Object"; }
		}

		/// <summary>The name of the object's element in the XML.</summary>
		protected virtual string NodeName
		{
			get { return "object"; }
		}

		public virtual string Description()
		{
			// not through Description(flags): an override of it may fall back on this one
			return DescriptionNoun + " \"" + Name + "\"";
		}

		public virtual string Description(DescriptionUsages flags)
		{
			string noun = (flags & (DescriptionUsages.CaseModify | DescriptionUsages.StartSentence | DescriptionUsages.Title)) != 0 ? TitleNoun : DescriptionNoun;
			if ((flags & DescriptionUsages.TypeOnly) != 0)
				return noun;
			return noun + " \"" + Name + "\"";
		}

		/// <summary>
		/// Appends the object's element, with its key and name, to rootNode.
		/// </summary>
		public virtual XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement node = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement(NodeName));
			if (mKey != null)
				node.SetAttribute("key", mKey.ToString());
			if (mName != null)
				node.SetAttribute("name", mName);
			return node;
		}

		public virtual XmlElement AppendPath(XmlElement rootNode)
		{
			return AppendPath(rootNode, false);
		}

		/// <summary>
		/// Appends the element that finds the object on the server.
		/// </summary>
		public virtual XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement node = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement(NodeName));
			node.SetAttribute("key", mKey.ToString());
			return node;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
