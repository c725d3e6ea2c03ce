using System.ComponentModel;
using System.Xml;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a section is added; handlers can
	/// cancel the addition or change its name and position.
	/// </summary>
	public class SectionAddingEventArgs : CancelEventArgs
	{
		private ISectionSet sectionSet;
		private ISectionConfiguration sectionConfiguration;
		private string newName;
		private int index;
		private XmlElement newData;

		/// <summary>
		/// Initializes a new instance of the SectionAddingEventArgs class.
		/// </summary>
		/// <param name="sectionSet">The section set the section is added to.</param>
		/// <param name="sectionConfiguration">The configuration of the section to add.</param>
		/// <param name="newName">The name of the new section.</param>
		/// <param name="index">The position of the new section within the section set.</param>
		/// <param name="newData">The initial data of the new section (may be null).</param>
		public SectionAddingEventArgs(ISectionSet sectionSet, ISectionConfiguration sectionConfiguration, string newName, int index, XmlElement newData)
		{
			this.sectionSet = sectionSet;
			this.sectionConfiguration = sectionConfiguration;
			this.newName = newName;
			this.index = index;
			this.newData = newData;
		}

		/// <summary>
		/// The section set the section is added to.
		/// </summary>
		public ISectionSet SectionSet
		{
			get { return sectionSet; }
		}

		/// <summary>
		/// The configuration of the section to add.
		/// </summary>
		public ISectionConfiguration SectionConfiguration
		{
			get { return sectionConfiguration; }
		}

		/// <summary>
		/// The name of the new section.
		/// </summary>
		public string NewName
		{
			get { return newName; }
			set { newName = value; }
		}

		/// <summary>
		/// The position of the new section within the section set.
		/// </summary>
		public int Index
		{
			get { return index; }
			set { index = value; }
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
