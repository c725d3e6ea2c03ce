using System;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the events raised about an inbox.
	/// </summary>
	public class InboxEventArgs : EventArgs
	{
		private IInbox inbox;

		/// <summary>
		/// Initializes a new instance of the InboxEventArgs class.
		/// </summary>
		/// <param name="inbox">The inbox concerned.</param>
		public InboxEventArgs(IInbox inbox)
		{
			this.inbox = inbox;
		}

		/// <summary>
		/// The inbox concerned.
		/// </summary>
		public IInbox Inbox
		{
			get { return inbox; }
		}
	}
}
