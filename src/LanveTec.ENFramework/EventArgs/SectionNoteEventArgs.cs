namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the events raised when a note of a section is added, removed or changed.
	/// </summary>
	public class SectionNoteEventArgs : SectionEventArgs
	{
		private IENNotedObject notedObject;

		/// <summary>
		/// Initializes a new instance of the SectionNoteEventArgs class.
		/// </summary>
		/// <param name="section">The section concerned.</param>
		/// <param name="notedObject">The object of the section whose note was added, removed or changed.</param>
		public SectionNoteEventArgs(ISection section, IENNotedObject notedObject)
			: base(section)
		{
			this.notedObject = notedObject;
		}

		/// <summary>
		/// The object of the section whose note was added, removed or changed.
		/// </summary>
		public IENNotedObject NotedObject
		{
			get { return notedObject; }
		}
	}
}
