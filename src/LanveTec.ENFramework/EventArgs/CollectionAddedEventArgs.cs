using System;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised after a collection has been added.
	/// </summary>
	public class CollectionAddedEventArgs : EventArgs
	{
		private ICollection container;
		private ICollection target;
		private XmlElement newData;

		/// <summary>
		/// Initializes a new instance of the CollectionAddedEventArgs class.
		/// </summary>
		/// <param name="container">The collection the new collection was added to (null at the top level).</param>
		/// <param name="target">The collection that was added.</param>
		/// <param name="newData">The initial data of the new collection (may be null).</param>
		public CollectionAddedEventArgs(ICollection container, ICollection target, XmlElement newData)
		{
			this.container = container;
			this.target = target;
			this.newData = newData;
		}

		/// <summary>
		/// The collection the new collection was added to (null at the top level).
		/// </summary>
		public ICollection Container
		{
			get { return container; }
		}

		/// <summary>
		/// The collection that was added.
		/// </summary>
		public ICollection Target
		{
			get { return target; }
		}

		/// <summary>
		/// The initial data of the new collection (may be null).
		/// </summary>
		public XmlElement NewData
		{
			get { return newData; }
		}
	}
}
