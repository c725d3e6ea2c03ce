using System;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the events raised about a collection.
	/// </summary>
	public class CollectionEventArgs : EventArgs
	{
		private ICollection collection;

		/// <summary>
		/// Initializes a new instance of the CollectionEventArgs class.
		/// </summary>
		/// <param name="collection">The collection concerned.</param>
		public CollectionEventArgs(ICollection collection)
		{
			this.collection = collection;
		}

		/// <summary>
		/// The collection concerned.
		/// </summary>
		public ICollection Collection
		{
			get { return collection; }
		}
	}
}
