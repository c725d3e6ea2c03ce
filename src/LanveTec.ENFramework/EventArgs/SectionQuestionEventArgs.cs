namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks the handlers a yes/no question about a section; the answer is
	/// <see cref="QuestionEventArgs.Response"/> (true unless a handler says otherwise).
	/// </summary>
	public class SectionQuestionEventArgs : QuestionEventArgs
	{
		private ISection section;

		/// <summary>
		/// Initializes a new instance of the SectionQuestionEventArgs class.
		/// </summary>
		/// <param name="section">The section concerned.</param>
		public SectionQuestionEventArgs(ISection section)
			: base(true)
		{
			this.section = section;
		}

		/// <summary>
		/// The section concerned.
		/// </summary>
		public ISection Section
		{
			get { return section; }
		}
	}
}
