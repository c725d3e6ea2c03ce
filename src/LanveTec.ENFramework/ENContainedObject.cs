/*
 * Base for a keyed object inside a container that writes itself into XML. AppendData adds the
 * object's own element, with a key attribute only when a key exists. AppendPath first asks the
 * container for its path, then hangs this object's keyed element below the element the container
 * returns. Paths therefore nest from the outermost container down. Subclasses supply only the
 * element name.
 */
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A keyed object without a name of its own that belongs to a container.
	/// </summary>
	public abstract class ENContainedObject
	{
		private IConnection mConnection;
		private IENKeyedObject mContainer;
		private Key mKey;
		private bool mSaved;

		protected ENContainedObject(IConnection connection, IENKeyedObject container, Key key)
		{
			mConnection = connection;
			mContainer = container;
			mKey = key;
			// A null key marks an object not yet stored, so it starts unsaved.
			mSaved = key != null;
		}

		public IConnection Connection
		{
			get { return mConnection; }
		}

		public IENKeyedObject Container
		{
			get { return mContainer; }
		}

		public Key Key
		{
			get { return mKey; }
		}

		public virtual bool Saved
		{
			get { return mSaved; }
			set { mSaved = value; }
		}

		/// <summary>The name of the object's element in the XML.</summary>
		protected abstract string NodeName { get; }

		public virtual string Description()
		{
			return ToString();
		}

		/// <summary>
		/// The flags are not used here, so both overloads give ToString().
		/// </summary>
		public virtual string Description(DescriptionUsages flags)
		{
			return ToString();
		}

		public virtual XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement node = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement(NodeName));
			if (mKey != null)
				node.SetAttribute("key", mKey.ToString());
			return node;
		}

		public virtual XmlElement AppendPath(XmlElement rootNode)
		{
			return AppendPath(rootNode, false);
		}

		public virtual XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement node = (XmlElement)mContainer.AppendPath(rootNode, isPersistent).AppendChild(rootNode.OwnerDocument.CreateElement(NodeName));
			node.SetAttribute("key", mKey.ToString());
			return node;
		}
	}
}
