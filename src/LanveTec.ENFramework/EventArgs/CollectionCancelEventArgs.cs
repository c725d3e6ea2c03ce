using System.ComponentModel;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the cancelable events raised before a collection is changed.
	/// </summary>
	public class CollectionCancelEventArgs : CancelEventArgs
	{
		private ICollection collection;

		/// <summary>
		/// Initializes a new instance of the CollectionCancelEventArgs class.
		/// </summary>
		/// <param name="collection">The collection concerned.</param>
		public CollectionCancelEventArgs(ICollection collection)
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
