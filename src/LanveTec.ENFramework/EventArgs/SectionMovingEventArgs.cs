namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a section is moved within its section set;
	/// handlers can cancel the move or change its extent.
	/// </summary>
	public class SectionMovingEventArgs : SectionCancelEventArgs
	{
		private int delta;

		/// <summary>
		/// Initializes a new instance of the SectionMovingEventArgs class.
		/// </summary>
		/// <param name="section">The section concerned.</param>
		/// <param name="delta">The number of positions to move the section by (negative to move it up).</param>
		public SectionMovingEventArgs(ISection section, int delta)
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
			set { delta = value; }
		}
	}
}
