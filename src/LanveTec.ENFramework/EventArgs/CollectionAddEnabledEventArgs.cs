using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks whether a new collection of the given type may be added to a collection.
	/// </summary>
	public class CollectionAddEnabledEventArgs : QuestionEventArgs
	{
		private ICollection container;
		private ICollectionType collectionType;
		private bool isTemplate;

		/// <summary>
		/// Initializes a new instance of the CollectionAddEnabledEventArgs class.
		/// </summary>
		/// <param name="container">The collection the new collection would be added to.</param>
		/// <param name="collectionType">The type of the collection to add.</param>
		/// <param name="isTemplate">True if the new collection would be a template.</param>
		public CollectionAddEnabledEventArgs(ICollection container, ICollectionType collectionType, bool isTemplate)
			: base(true)
		{
			this.container = container;
			this.collectionType = collectionType;
			this.isTemplate = isTemplate;
		}

		/// <summary>
		/// The collection the new collection would be added to.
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
		/// True if the new collection would be a template.
		/// </summary>
		public bool IsTemplate
		{
			get { return isTemplate; }
		}
	}
}
