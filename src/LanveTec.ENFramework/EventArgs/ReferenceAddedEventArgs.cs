using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised after a reference has been added.
	/// </summary>
	public class ReferenceAddedEventArgs : ReferenceEventArgs
	{
		private ICollection container;

		/// <summary>
		/// Initializes a new instance of the ReferenceAddedEventArgs class.
		/// </summary>
		/// <param name="container">The collection the reference was added to.</param>
		/// <param name="reference">The reference concerned.</param>
		public ReferenceAddedEventArgs(ICollection container, IReference reference)
			: base(reference)
		{
			this.container = container;
		}

		/// <summary>
		/// The collection the reference was added to.
		/// </summary>
		public ICollection Container
		{
			get { return container; }
		}
	}
}
