using System;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised after the object of a section cell has changed.
	/// </summary>
	public class SectionCellObjectChangedEventArgs : EventArgs
	{
		private IENSectionCellObject sectionCellObject;
		private string description;

		/// <summary>
		/// Initializes a new instance of the SectionCellObjectChangedEventArgs class.
		/// </summary>
		/// <param name="sectionCellObject">The section cell object that changed.</param>
		/// <param name="description">A description of the change.</param>
		public SectionCellObjectChangedEventArgs(IENSectionCellObject sectionCellObject, string description)
		{
			this.sectionCellObject = sectionCellObject;
			this.description = description;
		}

		/// <summary>
		/// The section cell object that changed.
		/// </summary>
		public IENSectionCellObject SectionCellObject
		{
			get { return sectionCellObject; }
		}

		/// <summary>
		/// A description of the change.
		/// </summary>
		public string Description
		{
			get { return description; }
		}
	}
}
