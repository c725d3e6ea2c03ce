using System;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the events raised about a section.
	/// </summary>
	public class SectionEventArgs : EventArgs
	{
		private ISection section;

		/// <summary>
		/// Initializes a new instance of the SectionEventArgs class.
		/// </summary>
		/// <param name="section">The section concerned.</param>
		public SectionEventArgs(ISection section)
		{
			this.section = section;
		}

		/// <summary>
		/// The section concerned.
		/// </summary>
		public ISection Section
		{
			get { return section; }
		}
	}
}
