using System;
using System.Xml;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised after a section has been duplicated.
	/// </summary>
	public class SectionDuplicatedEventArgs : EventArgs
	{
		private ISectionSet sectionSet;
		private ISection source;
		private ISection target;
		private XmlElement newData;

		/// <summary>
		/// Initializes a new instance of the SectionDuplicatedEventArgs class.
		/// </summary>
		/// <param name="sectionSet">The section set the duplicate was added to.</param>
		/// <param name="source">The section that was duplicated.</param>
		/// <param name="target">The duplicate.</param>
		/// <param name="newData">The initial data of the duplicate (may be null).</param>
		public SectionDuplicatedEventArgs(ISectionSet sectionSet, ISection source, ISection target, XmlElement newData)
		{
			this.sectionSet = sectionSet;
			this.source = source;
			this.target = target;
			this.newData = newData;
		}

		/// <summary>
		/// The section set the duplicate was added to.
		/// </summary>
		public ISectionSet SectionSet
		{
			get { return sectionSet; }
		}

		/// <summary>
		/// The section that was duplicated.
		/// </summary>
		public ISection Source
		{
			get { return source; }
		}

		/// <summary>
		/// The duplicate.
		/// </summary>
		public ISection Target
		{
			get { return target; }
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
