namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// How a state lets its collections be changed and annotated. The first four values
	/// are the choices of the state editor (StateCtl), in its order.
	/// </summary>
	public enum AnnotationLevel
	{
		/// <summary>Read-only.</summary>
		UNSAVABLE = 0,
		/// <summary>Read-only: the client's checks name it so (no sections may be added, nothing is saved).</summary>
		None = UNSAVABLE,
		/// <summary>Writable with optional annotation.</summary>
		WITHOUT_ANNOTATIONS = 1,
		/// <summary>Writable with prompted optional annotation.</summary>
		Optional = 2,
		Medium = Optional,
		/// <summary>Writable with required annotation.</summary>
		ANNOTATE_AT_SAVE = 3,
		Major = ANNOTATE_AT_SAVE,
		APPEND_ONLY = 4,
		ANNOTATE_AT_TRANSITION = 5,
		ANNOTATE_EVERY_NEW_VERSION = 6,
		/// <summary>The collection is still being written by its owner.</summary>
		BeingWritten = 7
	}
}
