using System;
using System.Collections;
using System.Collections.Generic;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Enumerates the items of an <see cref="ENCObjectCollection&lt;T&gt;"/> in their present order,
	/// taking each item from the collection's cache and asking the business tier only
	/// for those items that have not been cached yet.
	/// </summary>
	/// <typeparam name="T">the type of the items of the collection</typeparam>
	internal sealed class DBObjectCacheEnumerator<T> : IEnumerator<T>
				where T : IENKeyedObject
	{
		private ENCObjectCollection<T> mCollection;
		private int mIndex;
		private T mCurrent;

		/// <summary>
		/// Creates an enumerator positioned before the first item of a collection
		/// </summary>
		/// <param name="collection">the collection whose items are enumerated</param>
		internal DBObjectCacheEnumerator(ENCObjectCollection<T> collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			this.mCollection = collection;
			// -1 marks the position before the first item, and Current throws until MoveNext has
			// been called.
			this.mIndex = -1;
			this.mCurrent = default(T);
		}

		#region IEnumerator<T> Members

		/// <summary>
		/// Gets the item at the current position of the enumerator
		/// </summary>
		public T Current
		{
			get
			{
				if (this.mIndex < 0)
				{
					throw new InvalidOperationException("the enumeration has not started; call MoveNext first");
				}
				return this.mCurrent;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return this.Current;
			}
		}

		/// <summary>
		/// Advances the enumerator to the next item of the collection, 
		/// loading it from the business tier when it is not cached
		/// </summary>
		/// <returns>
		/// true if the enumerator was advanced to the next item;
		/// false if the enumerator has passed the end of the collection
		/// </returns>
		public bool MoveNext()
		{
			// mCollection is null only after Dispose, and Reset does not restore it, so a disposed
			// enumerator always throws here.
			if (this.mCollection == null)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}
			// the count is read each time, as it loads the collection the first time it is asked for
			if (this.mIndex + 1 >= this.mCollection.Count)
			{
				// Parking the index at Count keeps later MoveNext calls returning false. Current
				// then returns default(T) instead of throwing, because it only rejects a negative
				// index.
				this.mIndex = this.mCollection.Count;
				this.mCurrent = default(T);
				return false;
			}
			this.mIndex++;
			this.mCurrent = this.mCollection[this.mIndex];
			return true;
		}

		/// <summary>
		/// Sets the enumerator to its initial position, before the first item of the collection
		/// </summary>
		public void Reset()
		{
			this.mIndex = -1;
			this.mCurrent = default(T);
		}

		/// <summary>
		/// Releases the enumerator's reference to its collection
		/// </summary>
		public void Dispose()
		{
			this.mCurrent = default(T);
			this.mCollection = null;
		}

		#endregion
	}
}
