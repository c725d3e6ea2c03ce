using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks whether a reference to a collection may be added to a collection.
	/// </summary>
	public class ReferenceAddEnabledEventArgs : QuestionEventArgs
	{
		private ICollection container;
		private ICollection target;

		/// <summary>
		/// Initializes a new instance of the ReferenceAddEnabledEventArgs class.
		/// </summary>
		/// <param name="container">The collection the reference would be added to.</param>
		/// <param name="target">The collection the reference would refer to.</param>
		public ReferenceAddEnabledEventArgs(ICollection container, ICollection target)
			: base(true)
		{
			this.container = container;
			this.target = target;
		}

		/// <summary>
		/// The collection the reference would be added to.
		/// </summary>
		public ICollection Container
		{
			get { return container; }
		}

		/// <summary>
		/// The collection the reference would refer to.
		/// </summary>
		public ICollection Target
		{
			get { return target; }
		}
	}
}
