using System.ComponentModel;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Contains the IENSectionCellObject which the user is preparing to
	/// change, and allows the event to be cancelled.
	/// </summary>
	public class SectionCellObjectChangingEventArgs : CancelEventArgs
	{
		/// <summary>
		/// Handlers set Cancel, inherited from CancelEventArgs, to stop the change. The object is
		/// exposed read-only.
		/// </summary>
		private IENSectionCellObject sectionCellObject;

		/// <summary>
		/// Initializes a new instance of the SectionCellObjectChanging class.
		/// </summary>
		/// <param name="sectionCellObject">The section cell object being changed.</param>
		public SectionCellObjectChangingEventArgs(IENSectionCellObject sectionCellObject)
		{
			this.sectionCellObject = sectionCellObject;
		}
		
		/// <summary>
		/// The IENSectionCellObject that the user is preparing to change.
		/// </summary>
		public IENSectionCellObject SectionCellObject
		{
			get
			{
				return sectionCellObject;
			}
		}
	}
}
