namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks whether a section of the given configuration may be added to a section set.
	/// </summary>
	public class SectionAddEnabledEventArgs : QuestionEventArgs
	{
		private ISectionSet sectionSet;
		private ISectionConfiguration sectionConfiguration;

		/// <summary>
		/// Initializes a new instance of the SectionAddEnabledEventArgs class.
		/// </summary>
		/// <param name="sectionSet">The section set the section would be added to.</param>
		/// <param name="sectionConfiguration">The configuration of the section to add.</param>
		public SectionAddEnabledEventArgs(ISectionSet sectionSet, ISectionConfiguration sectionConfiguration)
			: base(true)
		{
			this.sectionSet = sectionSet;
			this.sectionConfiguration = sectionConfiguration;
		}

		/// <summary>
		/// The section set the section would be added to.
		/// </summary>
		public ISectionSet SectionSet
		{
			get { return sectionSet; }
		}

		/// <summary>
		/// The configuration of the section to add.
		/// </summary>
		public ISectionConfiguration SectionConfiguration
		{
			get { return sectionConfiguration; }
		}
	}
}
