using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before the changes to a collection are annotated;
	/// handlers can cancel, or change the annotation and whether one is required.
	/// </summary>
	public class CollectionAnnotatingEventArgs : CollectionCancelEventArgs
	{
		private bool inAutosave;
		private string annotation;
		private bool annotationRequired;

		/// <summary>
		/// Initializes a new instance of the CollectionAnnotatingEventArgs class.
		/// </summary>
		/// <param name="collection">The collection concerned.</param>
		/// <param name="inAutosave">True if the annotation is made during an autosave.</param>
		/// <param name="annotation">The annotation.</param>
		/// <param name="annotationRequired">True if an annotation is required.</param>
		public CollectionAnnotatingEventArgs(ICollection collection, bool inAutosave, string annotation, bool annotationRequired)
			: base(collection)
		{
			this.inAutosave = inAutosave;
			this.annotation = annotation;
			this.annotationRequired = annotationRequired;
		}

		/// <summary>
		/// True if the annotation is made during an autosave.
		/// </summary>
		public bool InAutosave
		{
			get { return inAutosave; }
		}

		/// <summary>
		/// The annotation.
		/// </summary>
		public string Annotation
		{
			get { return annotation; }
			set { annotation = value; }
		}

		/// <summary>
		/// True if an annotation is required.
		/// </summary>
		public bool AnnotationRequired
		{
			get { return annotationRequired; }
			set { annotationRequired = value; }
		}
	}
}
