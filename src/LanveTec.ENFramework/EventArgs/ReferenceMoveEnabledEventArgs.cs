using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks whether a reference may be moved within its container.
	/// </summary>
	public class ReferenceMoveEnabledEventArgs : ReferenceQuestionEventArgs
	{
		private int delta;

		/// <summary>
		/// Initializes a new instance of the ReferenceMoveEnabledEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		/// <param name="delta">The number of positions to move the reference by (negative to move it up).</param>
		public ReferenceMoveEnabledEventArgs(IReference reference, int delta)
			: base(reference)
		{
			this.delta = delta;
		}

		/// <summary>
		/// The number of positions to move the reference by (negative to move it up).
		/// </summary>
		public int Delta
		{
			get { return delta; }
		}
	}
}
