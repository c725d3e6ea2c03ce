using System.ComponentModel;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the cancelable events raised before a reference is changed.
	/// </summary>
	public class ReferenceCancelEventArgs : CancelEventArgs
	{
		private IReference reference;

		/// <summary>
		/// Initializes a new instance of the ReferenceCancelEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		public ReferenceCancelEventArgs(IReference reference)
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
