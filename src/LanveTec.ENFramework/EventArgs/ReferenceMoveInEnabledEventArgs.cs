using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks whether a reference may be moved into another collection.
	/// </summary>
	public class ReferenceMoveInEnabledEventArgs : ReferenceQuestionEventArgs
	{
		private ICollection location;

		/// <summary>
		/// Initializes a new instance of the ReferenceMoveInEnabledEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		/// <param name="location">The collection the reference would be moved into.</param>
		public ReferenceMoveInEnabledEventArgs(IReference reference, ICollection location)
			: base(reference)
		{
			this.location = location;
		}

		/// <summary>
		/// The collection the reference would be moved into.
		/// </summary>
		public ICollection Location
		{
			get { return location; }
		}
	}
}
