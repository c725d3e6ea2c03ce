using System.ComponentModel;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the cancelable events raised before a section is changed or left.
	/// </summary>
	public class SectionCancelEventArgs : CancelEventArgs
	{
		private ISection section;

		/// <summary>
		/// Initializes a new instance of the SectionCancelEventArgs class.
		/// </summary>
		/// <param name="section">The section concerned.</param>
		public SectionCancelEventArgs(ISection section)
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
