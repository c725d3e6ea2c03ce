using System.ComponentModel;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a collection is added; handlers can
	/// cancel the addition or change its owner, name and position.
	/// </summary>
	public class CollectionAddingEventArgs : CancelEventArgs
	{
		private ICollection container;
		private ICollectionType collectionType;
		private bool isTemplate;
		private Key ownerKey;
		private string newName;
		private int index;
		private XmlElement newData;

		/// <summary>
		/// Initializes a new instance of the CollectionAddingEventArgs class.
		/// </summary>
		/// <param name="container">The collection the new collection is added to (null at the top level).</param>
		/// <param name="collectionType">The type of the collection to add.</param>
		/// <param name="isTemplate">True if the new collection is a template.</param>
		/// <param name="ownerKey">The key of the owner of the new collection.</param>
		/// <param name="newName">The name of the new collection.</param>
		/// <param name="index">The position of the new collection within its container.</param>
		/// <param name="newData">The initial data of the new collection (may be null).</param>
		public CollectionAddingEventArgs(ICollection container, ICollectionType collectionType, bool isTemplate, Key ownerKey, string newName, int index, XmlElement newData)
		{
			this.container = container;
			this.collectionType = collectionType;
			this.isTemplate = isTemplate;
			this.ownerKey = ownerKey;
			this.newName = newName;
			this.index = index;
			this.newData = newData;
		}

		/// <summary>
		/// The collection the new collection is added to (null at the top level).
		/// </summary>
		public ICollection Container
		{
			get { return container; }
		}

		/// <summary>
		/// The type of the collection to add.
		/// </summary>
		public ICollectionType CollectionType
		{
			get { return collectionType; }
		}

		/// <summary>
		/// True if the new collection is a template.
		/// </summary>
		public bool IsTemplate
		{
			get { return isTemplate; }
		}

		/// <summary>
		/// The key of the owner of the new collection.
		/// </summary>
		public Key OwnerKey
		{
			get { return ownerKey; }
			set { ownerKey = value; }
		}

		/// <summary>
		/// The name of the new collection.
		/// </summary>
		public string NewName
		{
			get { return newName; }
			set { newName = value; }
		}

		/// <summary>
		/// The position of the new collection within its container.
		/// </summary>
		public int Index
		{
			get { return index; }
			set { index = value; }
		}

		/// <summary>
		/// The initial data of the new collection (may be null).
		/// </summary>
		public XmlElement NewData
		{
			get { return newData; }
		}
	}
}
