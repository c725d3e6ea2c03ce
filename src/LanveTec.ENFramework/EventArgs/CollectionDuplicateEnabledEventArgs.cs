using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks whether a collection may be duplicated into a collection.
	/// </summary>
	public class CollectionDuplicateEnabledEventArgs : QuestionEventArgs
	{
		private ICollection container;
		private ICollection source;
		private bool isTemplate;

		/// <summary>
		/// Initializes a new instance of the CollectionDuplicateEnabledEventArgs class.
		/// </summary>
		/// <param name="container">The collection the duplicate would be added to.</param>
		/// <param name="source">The collection to duplicate.</param>
		/// <param name="isTemplate">True if the duplicate would be a template.</param>
		public CollectionDuplicateEnabledEventArgs(ICollection container, ICollection source, bool isTemplate)
			: base(true)
		{
			this.container = container;
			this.source = source;
			this.isTemplate = isTemplate;
		}

		/// <summary>
		/// The collection the duplicate would be added to.
		/// </summary>
		public ICollection Container
		{
			get { return container; }
		}

		/// <summary>
		/// The collection to duplicate.
		/// </summary>
		public ICollection Source
		{
			get { return source; }
		}

		/// <summary>
		/// True if the duplicate would be a template.
		/// </summary>
		public bool IsTemplate
		{
			get { return isTemplate; }
		}
	}
}
