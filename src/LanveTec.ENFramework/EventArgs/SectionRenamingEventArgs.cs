namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a section is renamed; handlers can
	/// cancel the renaming or change the new name.
	/// </summary>
	public class SectionRenamingEventArgs : SectionCancelEventArgs
	{
		private string newName;

		/// <summary>
		/// Initializes a new instance of the SectionRenamingEventArgs class.
		/// </summary>
		/// <param name="section">The section concerned.</param>
		/// <param name="newName">The new name.</param>
		public SectionRenamingEventArgs(ISection section, string newName)
			: base(section)
		{
			this.newName = newName;
		}

		/// <summary>
		/// The new name.
		/// </summary>
		public string NewName
		{
			get { return newName; }
			set { newName = value; }
		}
	}
}
