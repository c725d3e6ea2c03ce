using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A named object that stands at a position within its container.
	/// </summary>
	public abstract class ENOrderedNamedObject : ENNamedObject
	{
		private IENKeyedObject mContainer;
		private int mIndex;

		protected ENOrderedNamedObject(IConnection connection, IENKeyedObject container, Key key, string name, int index)
			: base(connection, key, name)
		{
			mContainer = container;
			mIndex = index;
		}

		public IENKeyedObject Container
		{
			get { return mContainer; }
		}

		/// <summary>
		/// The zero-based position within the container.
		/// </summary>
		public virtual int Index
		{
			get { return mIndex; }
			set { mIndex = value; }
		}

		/// <summary>
		/// Moves the object by delta places, as its container does when another object moves past it.
		/// </summary>
		public void IncrementPosition(int delta)
		{
			mIndex += delta;
		}

		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement node = base.AppendData(rootNode, depth);
			node.SetAttribute("position", (mIndex + 1).ToString());
			return node;
		}

		/// <summary>
		/// The container's path, then this object by key, or by position while it has none.
		/// </summary>
		public override XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement node = rootNode.OwnerDocument.CreateElement(NodeName);
			if (Key == null)
				node.SetAttribute("position", (mIndex + 1).ToString());
			else
				node.SetAttribute("key", Key.ToString());
			mContainer.AppendPath(rootNode, isPersistent).AppendChild(node);
			return node;
		}
	}
}
