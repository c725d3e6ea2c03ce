using System;
using System.Collections.Generic;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Contains the information of IENContentObjects which content
	/// chages.
	/// </summary>
	public class ContentChangedEventArgs : EventArgs
	{
		private ICollection<IENContentObject> changedContents;

		/// <summary>
		/// Internal, so only code inside this assembly can raise the event with these arguments.
		/// </summary>
		internal ContentChangedEventArgs(ICollection<IENContentObject> changedContents)
		{
			// The collection is kept by reference, so later changes to it show through
			// ChangedContents.
			this.changedContents = changedContents;
		}
		
		/// <summary>
		///Collection of IENContentObjects witch content chages.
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
