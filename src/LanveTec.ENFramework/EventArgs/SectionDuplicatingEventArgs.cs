using System.ComponentModel;
using System.Xml;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a section is duplicated; handlers can
	/// cancel the duplication or change the name and position of the duplicate.
	/// </summary>
	public class SectionDuplicatingEventArgs : CancelEventArgs
	{
		private ISectionSet sectionSet;
		private ISection source;
		private string newName;
		private int index;
		private XmlElement newData;

		/// <summary>
		/// Initializes a new instance of the SectionDuplicatingEventArgs class.
		/// </summary>
		/// <param name="sectionSet">The section set the duplicate is added to.</param>
		/// <param name="source">The section being duplicated.</param>
		/// <param name="newName">The name of the duplicate.</param>
		/// <param name="index">The position of the duplicate within the section set.</param>
		/// <param name="newData">The initial data of the duplicate (may be null).</param>
		public SectionDuplicatingEventArgs(ISectionSet sectionSet, ISection source, string newName, int index, XmlElement newData)
		{
			this.sectionSet = sectionSet;
			this.source = source;
			this.newName = newName;
			this.index = index;
			this.newData = newData;
		}

		/// <summary>
		/// The section set the duplicate is added to.
		/// </summary>
		public ISectionSet SectionSet
		{
			get { return sectionSet; }
		}

		/// <summary>
		/// The section being duplicated.
		/// </summary>
		public ISection Source
		{
			get { return source; }
		}

		/// <summary>
		/// The name of the duplicate.
		/// </summary>
		public string NewName
		{
			get { return newName; }
			set { newName = value; }
		}

		/// <summary>
		/// The position of the duplicate within the section set.
		/// </summary>
		public int Index
		{
			get { return index; }
			set { index = value; }
		}

		/// <summary>
		/// The initial data of the duplicate (may be null).
		/// </summary>
		public XmlElement NewData
		{
			get { return newData; }
		}
	}
}
