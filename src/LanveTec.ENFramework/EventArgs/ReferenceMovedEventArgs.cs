using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised after a reference has been moved within its container.
	/// </summary>
	public class ReferenceMovedEventArgs : ReferenceEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the ReferenceMovedEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		public ReferenceMovedEventArgs(IReference reference)
			: base(reference)
		{
		}
	}
}
