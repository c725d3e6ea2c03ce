using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks the handlers a yes/no question about a collection; the answer is
	/// <see cref="QuestionEventArgs.Response"/> (true unless a handler says otherwise).
	/// </summary>
	public class CollectionQuestionEventArgs : QuestionEventArgs
	{
		private ICollection collection;

		/// <summary>
		/// Initializes a new instance of the CollectionQuestionEventArgs class.
		/// </summary>
		/// <param name="collection">The collection concerned.</param>
		public CollectionQuestionEventArgs(ICollection collection)
			: base(true)
		{
			this.collection = collection;
		}

		/// <summary>
		/// The collection concerned.
		/// </summary>
		public ICollection Collection
		{
			get { return collection; }
		}
	}
}
