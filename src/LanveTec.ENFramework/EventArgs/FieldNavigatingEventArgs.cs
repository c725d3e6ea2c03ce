using System.ComponentModel;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a field navigates (hyperlinks) to a path;
	/// handlers can cancel the navigation or change the path.
	/// </summary>
	public class FieldNavigatingEventArgs : CancelEventArgs
	{
		private ICollectionView collectionView;
		private string path;
		private IENContentObject source;

		/// <summary>
		/// Initializes a new instance of the FieldNavigatingEventArgs class.
		/// </summary>
		/// <param name="collectionView">The collection view that is to show the path.</param>
		/// <param name="path">The path to navigate to.</param>
		/// <param name="source">The content object the navigation starts from.</param>
		public FieldNavigatingEventArgs(ICollectionView collectionView, string path, IENContentObject source)
		{
			this.collectionView = collectionView;
			this.path = path;
			this.source = source;
		}

		/// <summary>
		/// The collection view that is to show the path.
		/// </summary>
		public ICollectionView CollectionView
		{
			get { return collectionView; }
		}

		/// <summary>
		/// The path to navigate to.
		/// </summary>
		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		/// <summary>
		/// The content object the navigation starts from.
		/// </summary>
		public IENContentObject Source
		{
			get { return source; }
		}
	}
}
