using System;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised after a collection has been duplicated.
	/// </summary>
	public class CollectionDuplicatedEventArgs : EventArgs
	{
		private ICollection container;
		private ICollection source;
		private ICollection target;
		private XmlElement newData;

		/// <summary>
		/// Initializes a new instance of the CollectionDuplicatedEventArgs class.
		/// </summary>
		/// <param name="container">The collection the duplicate was added to.</param>
		/// <param name="source">The collection that was duplicated.</param>
		/// <param name="target">The duplicate.</param>
		/// <param name="newData">The initial data of the duplicate (may be null).</param>
		public CollectionDuplicatedEventArgs(ICollection container, ICollection source, ICollection target, XmlElement newData)
		{
			this.container = container;
			this.source = source;
			this.target = target;
			this.newData = newData;
		}

		/// <summary>
		/// The collection the duplicate was added to.
		/// </summary>
		public ICollection Container
		{
			get { return container; }
		}

		/// <summary>
		/// The collection that was duplicated.
		/// </summary>
		public ICollection Source
		{
			get { return source; }
		}

		/// <summary>
		/// The duplicate.
		/// </summary>
		public ICollection Target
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
