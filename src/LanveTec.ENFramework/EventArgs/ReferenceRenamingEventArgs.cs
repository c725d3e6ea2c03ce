using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a reference is renamed.
	/// </summary>
	public class ReferenceRenamingEventArgs : ReferenceCancelEventArgs
	{
		private string newName;

		/// <summary>
		/// Initializes a new instance of the ReferenceRenamingEventArgs class.
		/// </summary>
		/// <param name="reference">The reference concerned.</param>
		/// <param name="newName">The new name.</param>
		public ReferenceRenamingEventArgs(IReference reference, string newName)
			: base(reference)
		{
			this.newName = newName;
		}

		/// <summary>
		/// The new name.
		/// </summary>
		public string NewName
		{
			get { return newName; }
		}
	}
}
