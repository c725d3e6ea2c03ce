using System;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Asks the handlers of an event a yes/no question (for instance whether a tool is
	/// enabled, or whether an object may be deleted). Handlers answer it by setting
	/// <see cref="Response"/>.
	/// </summary>
	public class QuestionEventArgs : EventArgs
	{
		private bool response;

		/// <summary>
		/// Initializes a new instance of the QuestionEventArgs class, with a response of true.
		/// </summary>
		protected QuestionEventArgs()
			: this(true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the QuestionEventArgs class.
		/// </summary>
		/// <param name="response">The response given unless a handler changes it.</param>
		public QuestionEventArgs(bool response)
		{
			this.response = response;
		}

		/// <summary>
		/// The answer to the question.
		/// </summary>
		public bool Response
		{
			get { return response; }
			set { response = value; }
		}
	}
}
