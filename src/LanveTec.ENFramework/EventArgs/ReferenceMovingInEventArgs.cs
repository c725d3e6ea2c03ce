using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a reference is moved into another collection.
	/// </summary>
	public class ReferenceMovingInEventArgs : ReferenceCancelEventArgs
	{
		private ICollection newContainer;

		/// <summary>
		/// Initializes a new instance of the ReferenceMovingInEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		/// <param name="newContainer">The collection the reference is moved into.</param>
		public ReferenceMovingInEventArgs(IReference reference, ICollection newContainer)
			: base(reference)
		{
			this.newContainer = newContainer;
		}

		/// <summary>
		/// The collection the reference is moved into.
		/// </summary>
		public ICollection NewContainer
		{
			get { return newContainer; }
		}
	}
}
