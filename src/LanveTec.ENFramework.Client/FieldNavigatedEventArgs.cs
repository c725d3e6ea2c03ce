using System;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Event arguments carrying information for the <see cref="IEditCollectionControl.FiledNavigated"/>
	/// </summary>
	public class FieldNavigatedEventArgs : EventArgs
	{
		/// <summary>
		/// Only this assembly can create these arguments. The values are stored as given, with no
		/// null checks.
		/// </summary>
		internal FieldNavigatedEventArgs(ICollectionView collectionView, string path, IENContentObject source)
		{
			this.collectionView = collectionView;
			this.path = path;
			this.source = source;
		}
		
		/// <summary>
		/// The CollecitonView that Raised this event
		/// </summary>
		public ICollectionView CollectionView
		{
			get { return collectionView; }
		}

		/// <summary>
		/// The path to the readonly object
		/// </summary>
		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// The readonly object
		/// </summary>
		public IENContentObject Source
		{
			get { return source; }
		}

		private ICollectionView collectionView;
		private string path;
		private IENContentObject source;
	}
}
