using System;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Provides data for the events raised about an action of a collection's history.
	/// </summary>
	public class ActionEventArgs : EventArgs
	{
		private IAction action;

		/// <summary>
		/// Initializes a new instance of the ActionEventArgs class.
		/// </summary>
		/// <param name="action">The action concerned.</param>
		public ActionEventArgs(IAction action)
		{
			this.action = action;
		}

		/// <summary>
		/// The action concerned.
		/// </summary>
		public IAction Action
		{
			get { return action; }
		}
	}
}
