using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks the handlers a yes/no question about a reference; the answer is
	/// <see cref="QuestionEventArgs.Response"/> (true unless a handler says otherwise).
	/// </summary>
	public class ReferenceQuestionEventArgs : QuestionEventArgs
	{
		private IReference reference;

		/// <summary>
		/// Initializes a new instance of the ReferenceQuestionEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		public ReferenceQuestionEventArgs(IReference reference)
			: base(true)
		{
			this.reference = reference;
		}

		/// <summary>
		/// The reference concerned.
		/// </summary>
		public IReference Reference
		{
			get { return reference; }
		}
	}
}
