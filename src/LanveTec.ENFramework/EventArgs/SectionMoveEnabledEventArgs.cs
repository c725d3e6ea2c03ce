namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks whether a section may be moved within its section set.
	/// </summary>
	public class SectionMoveEnabledEventArgs : SectionQuestionEventArgs
	{
		private int delta;

		/// <summary>
		/// Initializes a new instance of the SectionMoveEnabledEventArgs class.
		/// </summary>
		/// <param name="section">The section concerned.</param>
		/// <param name="delta">The number of positions to move the section by (negative to move it up).</param>
		public SectionMoveEnabledEventArgs(ISection section, int delta)
			: base(section)
		{
			this.delta = delta;
		}

		/// <summary>
		/// The number of positions to move the section by (negative to move it up).
		/// </summary>
		public int Delta
		{
			get { return delta; }
		}
	}
}
