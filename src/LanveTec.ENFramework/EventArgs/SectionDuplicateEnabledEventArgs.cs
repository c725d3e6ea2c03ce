namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks whether a section may be duplicated into a section set.
	/// </summary>
	public class SectionDuplicateEnabledEventArgs : SectionQuestionEventArgs
	{
		private ISectionSet sectionSet;

		/// <summary>
		/// Initializes a new instance of the SectionDuplicateEnabledEventArgs class.
		/// </summary>
		/// <param name="section">The section to duplicate.</param>
		/// <param name="sectionSet">The section set the duplicate would be added to.</param>
		public SectionDuplicateEnabledEventArgs(ISection section, ISectionSet sectionSet)
			: base(section)
		{
			this.sectionSet = sectionSet;
		}

		/// <summary>
		/// The section set the duplicate would be added to.
		/// </summary>
		public ISectionSet SectionSet
		{
			get { return sectionSet; }
		}
	}
}
