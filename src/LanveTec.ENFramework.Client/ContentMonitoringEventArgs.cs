using System.Collections.Generic;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Provides data for the ContentChanging and ContentSavingChange events.
	/// </summary>
	public class ContentMonitoringEventArgs : CollectionEventArgs
	{
		private ICollection<IENContentObject> changedContents;

		/// <summary>
		/// The changed contents are kept by reference; changes made to the collection after
		/// construction are visible through ChangedContents.
		/// </summary>
		internal ContentMonitoringEventArgs(ENCCollection collection, ICollection<IENContentObject> changedContents)
			: base(collection)
		{
			this.changedContents = changedContents;
		}
		
		/// <summary>
		/// Gets an System.Collections.Generic.ICollection<IENContentObject>
		/// that contains all the dataobjects that are being changed.
		/// </summary>
		public ICollection<IENContentObject> ChangedContents
		{
			get
			{
				return changedContents;
			}
		}
		
	}
}
