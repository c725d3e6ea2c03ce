using System;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the events raised about a reference.
	/// </summary>
	public class ReferenceEventArgs : EventArgs
	{
		private IReference reference;

		/// <summary>
		/// Initializes a new instance of the ReferenceEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		public ReferenceEventArgs(IReference reference)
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
