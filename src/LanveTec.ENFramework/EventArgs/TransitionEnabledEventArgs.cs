using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks whether a transition of the given type is visible, or enabled, for a collection.
	/// </summary>
	public class TransitionEnabledEventArgs : QuestionEventArgs
	{
		private ICollection collection;
		private ITransitionType transitionType;

		/// <summary>
		/// Initializes a new instance of the TransitionEnabledEventArgs class.
		/// </summary>
		/// <param name="collection">The collection concerned.</param>
		/// <param name="transitionType">The transition type concerned.</param>
		public TransitionEnabledEventArgs(ICollection collection, ITransitionType transitionType)
			: base(true)
		{
			this.collection = collection;
			this.transitionType = transitionType;
		}

		/// <summary>
		/// The collection concerned.
		/// </summary>
		public ICollection Collection
		{
			get { return collection; }
		}

		/// <summary>
		/// The transition type concerned.
		/// </summary>
		public ITransitionType TransitionType
		{
			get { return transitionType; }
		}
	}
}
