using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a reference is moved within its container;
	/// handlers can cancel the move or change its extent.
	/// </summary>
	public class ReferenceMovingEventArgs : ReferenceCancelEventArgs
	{
		private int delta;

		/// <summary>
		/// Initializes a new instance of the ReferenceMovingEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		/// <param name="delta">The number of positions to move the reference by (negative to move it up).</param>
		public ReferenceMovingEventArgs(IReference reference, int delta)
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
			set { delta = value; }
		}
	}
}
