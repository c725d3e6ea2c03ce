using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised after a reference has been moved into another collection.
	/// </summary>
	public class ReferenceMovedInEventArgs : ReferenceEventArgs
	{
		private ICollection oldContainer;

		/// <summary>
		/// Initializes a new instance of the ReferenceMovedInEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		/// <param name="oldContainer">The collection the reference was moved out of.</param>
		public ReferenceMovedInEventArgs(IReference reference, ICollection oldContainer)
			: base(reference)
		{
			this.oldContainer = oldContainer;
		}

		/// <summary>
		/// The collection the reference was moved out of.
		/// </summary>
		public ICollection OldContainer
		{
			get { return oldContainer; }
		}
	}
}
