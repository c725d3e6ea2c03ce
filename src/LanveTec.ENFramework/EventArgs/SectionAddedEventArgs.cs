using System.Xml;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised after a section has been added.
	/// </summary>
	public class SectionAddedEventArgs : SectionEventArgs
	{
		private ISectionSet sectionSet;
		private XmlElement newData;

		/// <summary>
		/// Initializes a new instance of the SectionAddedEventArgs class.
		/// </summary>
		/// <param name="sectionSet">The section set the section was added to.</param>
		/// <param name="section">The section that was added.</param>
		/// <param name="newData">The initial data of the new section (may be null).</param>
		public SectionAddedEventArgs(ISectionSet sectionSet, ISection section, XmlElement newData)
			: base(section)
		{
			this.sectionSet = sectionSet;
			this.newData = newData;
		}

		/// <summary>
		/// The section set the section was added to.
		/// </summary>
		public ISectionSet SectionSet
		{
			get { return sectionSet; }
		}

		/// <summary>
		/// The initial data of the new section (may be null).
		/// </summary>
		public XmlElement NewData
		{
			get { return newData; }
		}
	}
}
