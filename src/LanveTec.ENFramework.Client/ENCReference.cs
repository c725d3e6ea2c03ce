using System;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The placement of a collection (its <see cref="Target"/>) at a position within another
	/// collection (its <see cref="Container"/>).  A collection has one original placement, the
	/// reference that created it, and any number of other references (links) to it.
	/// </summary>
	/// <remarks>
	/// The business tier describes a reference as
	/// &lt;reference key="" name="" position="" collectionKey="" targetKey=""&gt;, with the
	/// path within the target that the reference shows and, when asked for, the target's
	/// own element within &lt;target&gt;.
	/// A reference made offline for a new offline collection has no key.
	/// </remarks>
	public class ENCReference : ENNamedObject, IReference, IENSectionSetRoot, IENSectionSetHost, IENContainer, IENRootObject
	{
		#region private fields

		private int mIndex;
		private Key mContainerKey;
		private ICollection mContainer;
		private Key mTargetKey;
		private ICollection mTarget;
		private string mPath;
		private bool mIsOriginalChecked;
		private bool mIsOriginal;

		#endregion

		#region constructors

		/// <summary>
		/// Creates a reference from its element in a reply of the business tier or in the offline store
		/// </summary>
		/// <param name="connection">The connection of the reference</param>
		/// <param name="rootNode">The reference element</param>
		internal ENCReference(ENCConnection connection, XmlElement rootNode)
			: base(connection, ReadKey(rootNode, "key"), rootNode.GetAttribute("name"))
		{
			// a reference listed without its position gets one from its container's list of children
			this.mIndex = NonNull.NonNullNumber(rootNode.GetAttribute("position")) - 1;
			this.mContainerKey = ReadKey(rootNode, "collectionKey");
			this.mTargetKey = ReadKey(rootNode, "targetKey");

			XmlElement targetElement = (XmlElement)rootNode.SelectSingleNode("target/*");
			if (targetElement != null)
			{
				if (this.mTargetKey == null)
					this.mTargetKey = ReadKey(targetElement, "key");
				// cache the target collection with the data sent along with its reference
				if (targetElement.LocalName == "collection" && targetElement.HasAttribute("key"))
					((ENCCollections)connection.Collections).InitializeItem(targetElement);
			}

			XmlElement pathElement = (XmlElement)rootNode.SelectSingleNode("path");
			if (pathElement != null)
				this.mPath = pathElement.InnerXml;
			else
				this.mPath = rootNode.HasAttribute("path") ? rootNode.GetAttribute("path") : null;

			if (rootNode.HasAttribute("isOriginal"))
			{
				this.mIsOriginal = ENXmlConvert.ToBoolean(rootNode.GetAttribute("isOriginal"));
				this.mIsOriginalChecked = true;
			}
		}

		/// <summary>
		/// Creates the original placement of a collection made offline
		/// </summary>
		/// <param name="container">The collection that contains the new collection</param>
		/// <param name="target">The new collection</param>
		/// <param name="name">The name of the reference</param>
		/// <param name="index">The zero-based position within the container</param>
		/// <param name="connection">The connection of the reference</param>
		internal ENCReference(ICollection container, ICollection target, string name, int index, ENCConnection connection)
			: base(connection, null, name)
		{
			this.mContainer = container;
			this.mContainerKey = container.Key;
			this.mTarget = target;
			this.mTargetKey = target.Key;
			this.mIndex = index;
			this.mPath = null;
			// offline collections have only the placement they were created with
			this.mIsOriginal = true;
			this.mIsOriginalChecked = true;
		}

		private static Key ReadKey(XmlElement element, string attributeName)
		{
			string text = element.GetAttribute(attributeName);
			if (text.Length == 0 || text == "0")
				return null;
			return new Key(text);
		}

		#endregion

		#region properties

		private ENCConnection ClientConnection
		{
			get { return (ENCConnection)this.Connection; }
		}

		/// <summary>
		/// The collection placed by this reference
		/// </summary>
		public ICollection Target
		{
			get
			{
				if (this.mTarget == null && this.mTargetKey != null)
					this.mTarget = ((ENCCollections)this.Connection.Collections)[this.mTargetKey];
				return this.mTarget;
			}
		}

		/// <summary>
		/// The collection within which the target is placed
		/// </summary>
		public ICollection Container
		{
			get
			{
				if (this.mContainer == null && this.mContainerKey != null)
					this.mContainer = ((ENCCollections)this.Connection.Collections)[this.mContainerKey];
				return this.mContainer;
			}
		}

		/// <summary>
		/// The key of the collection within which the target is placed
		/// </summary>
		public Key ContainerKey
		{
			get { return this.mContainerKey; }
		}

		/// <summary>
		/// The zero-based position of the reference among the children of its container, or -1 if it is not known yet
		/// </summary>
		public int Index
		{
			get { return this.mIndex; }
			set { this.mIndex = value; }
		}

		/// <summary>
		/// Returns true if this is the placement that created the target, false if it is a link to it
		/// </summary>
		public bool IsOriginal
		{
			get
			{
				if (!this.mIsOriginalChecked)
				{
					this.mIsOriginal = (this.Key != null && this.Target != null && this.Target.ContainerKey == this.Key);
					this.mIsOriginalChecked = true;
				}
				return this.mIsOriginal;
			}
		}

		/// <summary>
		/// The XML of the path within the target that the reference shows
		/// (&lt;collection&gt; holding the path of the object to show), or null when it shows the whole target
		/// </summary>
		public string Path
		{
			get { return string.IsNullOrEmpty(this.mPath) ? null : this.mPath; }
		}

		object IReference.Path
		{
			get { return this.Path; }
		}

		/// <summary>
		/// Returns true if the target of the reference is kept in the offline store
		/// </summary>
		public bool IsMirrored
		{
			get
			{
				if (this.ClientConnection.OfflineConnection == null)
					return false;
				if (this.mTarget == null)
				{
					if (this.mTargetKey == null || !((ENCCollections)this.Connection.Collections).IsCached(this.mTargetKey))
						return false;
				}
				return ((ENCCollection)this.Target).IsMirrored;
			}
		}

		protected override string DescriptionNoun
		{
			get { return "reference"; }
		}

		protected override string TitleNoun
		{
			get { return "Reference"; }
		}

		protected override string NodeName
		{
			get { return "reference"; }
		}

		#endregion

		#region methods

		/// <summary>
		/// Sets the position that the business tier has given the reference
		/// </summary>
		/// <param name="newIndex">The new zero-based position within the container</param>
		internal void CleanupPosition(int newIndex)
		{
			this.mIndex = newIndex;
		}

		/// <summary>
		/// Moves the reference by delta places, as its container does when another reference moves past it
		/// </summary>
		public void IncrementPosition(int delta)
		{
			this.mIndex += delta;
		}

		/// <summary>
		/// Records the collection into which the reference has been moved
		/// </summary>
		internal void SetContainer(ENCCollection container)
		{
			this.mContainer = container;
			this.mContainerKey = container.Key;
		}

		private bool IsConfigurationTarget
		{
			get { return this.Target is IConfigurationCollection; }
		}

		/// <summary>
		/// Returns true if the reference may be renamed, as the handlers of its target's collection type answer
		/// </summary>
		public bool CanRename()
		{
			if (this.IsConfigurationTarget)
				return true;
			ReferenceQuestionEventArgs e = new ReferenceQuestionEventArgs(this);
			((ENCCollectionType)this.Target.CollectionType).OnRenameReferenceEnabled(e);
			return e.Response;
		}

		/// <summary>
		/// Returns true if the reference may be removed from its container
		/// </summary>
		public bool CanDelete()
		{
			if (this.Container == null || !this.Container.CanDelete(this))
				return false;
			if (this.IsConfigurationTarget)
				return true;
			ReferenceQuestionEventArgs e = new ReferenceQuestionEventArgs(this);
			((ENCCollectionType)this.Target.CollectionType).OnDeleteReferenceEnabled(e);
			return e.Response;
		}

		/// <summary>
		/// Renames the reference at the central database
		/// </summary>
		/// <param name="newName">The new name of the reference</param>
		/// <exception cref="ArgumentException">Another child of the container has the name</exception>
		public void Rename(string newName)
		{
			if (!this.ClientConnection.IsConnected)
				throw new InvalidOperationException("references can not be renamed offline");

			// the original placement follows its collection, whose renaming raises the collection type's events
			bool raiseEvents = !this.IsOriginal && !this.IsConfigurationTarget;
			if (raiseEvents)
			{
				ReferenceRenamingEventArgs rrargs = new ReferenceRenamingEventArgs(this, newName);
				((ENCCollectionType)this.Target.CollectionType).OnRenamingReference(rrargs);
				if (rrargs.Cancel)
					return;
			}

			foreach (IReference r in this.Container.Children)
			{
				if (r != this && string.Compare(r.Name, newName, true) == 0)
					throw new ArgumentException("the name \"" + newName + "\" is already in use within the " + this.Container.Description());
			}

			string oldName = this.Name;
			this.Name = newName;
			try
			{
				((IENRootObject)this).Save();
			}
			catch (Exception)
			{
				this.InitializeName(oldName);
				this.Saved = true;
				throw;
			}

			if (((ENCCollection)this.Container).HasMirroredChildren)
				this.ClientConnection.OfflineConnection.Mirror(this, false);

			if (raiseEvents)
			{
				ReferenceEventArgs rargs = new ReferenceEventArgs(this);
				((ENCCollectionType)this.Target.CollectionType).OnReferenceRenamed(rargs);
				((ENCCollectionType)this.Container.CollectionType).OnChildReferenceRenamed(rargs);
			}
			this.ClientConnection.OnReferenceRenamed(this);
		}

		/// <summary>
		/// Appends the reference element, with its position, container, target and path
		/// </summary>
		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement node = base.AppendData(rootNode, depth);
			node.SetAttribute("position", (this.mIndex + 1).ToString());
			if (this.ContainerKey != null)
				node.SetAttribute("collectionKey", this.ContainerKey.ToString());
			Key targetKey = this.mTarget != null ? this.mTarget.Key : this.mTargetKey;
			if (targetKey != null)
				node.SetAttribute("targetKey", targetKey.ToString());
			if (this.mPath != null && this.mPath.Length > 0)
				node.SetAttribute("path", this.mPath);
			return node;
		}

		/// <summary>
		/// Appends the element that finds the reference: by its key, or by its position
		/// within its container while it has none
		/// </summary>
		public override XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			if (this.Key != null)
				return base.AppendPath(rootNode, isPersistent);
			XmlElement containerElement = this.Container.AppendPath(rootNode, isPersistent);
			XmlElement node = (XmlElement)containerElement.AppendChild(rootNode.OwnerDocument.CreateElement("childReference"));
			node.SetAttribute("position", (this.mIndex + 1).ToString());
			return node;
		}

		#endregion

		#region IENContainer Members

		/// <summary>
		/// Resolves the target collection of the reference (&lt;targetCollection&gt;), and the steps within it through the target
		/// </summary>
		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			switch (toType)
			{
				case "targetCollection":
				case "target":
					if (this.Target == null)
						return new NonexistentObject(this, toType);
					return this.Target;
				default:
					return ((IENContainer)this.Target).Resolve(toType, whoseNode);
			}
		}

		#endregion

		#region IENSectionSetHost Members

		/// <summary>
		/// The sections of the target collection
		/// </summary>
		public ISectionSet SectionSet
		{
			get { return ((IENSectionSetHost)this.Target).SectionSet; }
		}

		#endregion

		#region IENSectionSetRoot Members

		/// <summary>
		/// Returns true if the sections of the target can not be changed
		/// </summary>
		public bool ReadOnly
		{
			get { return ((IENSectionSetRoot)this.Target).ReadOnly; }
		}

		/// <summary>
		/// The part of the tree's node paths that stands for the reference: its key,
		/// or the suffix of its offline target while it has none
		/// </summary>
		public string KeySuffix
		{
			get
			{
				if (this.Key != null)
					return this.Key.ToString();
				return ((IENSectionSetRoot)this.Target).KeySuffix;
			}
		}

		#endregion

		#region IENRootObject Members

		void IENRootObject.UpdateName(string newName)
		{
			this.InitializeName(newName);
		}

		void IENRootObject.Save()
		{
			if (!this.Saved)
				XmlCommand.Save(this);
		}

		bool IENRootObject.Saved
		{
			get { return this.Saved; }
		}

		void IENRootObject.OnSaved(XmlElement resultParent)
		{
			this.Saved = true;
		}

		#endregion
	}
}
