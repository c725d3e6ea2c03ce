using System;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Provides data for the <see cref="LanveTec.ChemBioOffice.ELN.ENServerConnection.Status"/> event
	/// </summary>
	public class StatusEventArgs : EventArgs
	{
		private string mStartStatus;
		private string mEndStatus;
    
		internal StatusEventArgs(string startStatus)
		{
			mStartStatus = startStatus;
			// This starts as an empty string, not null, so handlers can read EndStatus before
			// anything sets it.
			mEndStatus = "";
		}

		/// <summary>
		/// Text that describes the activity whose progress is being reported
		/// </summary>
		public string StartStatus
		{
			get
			{
				return mStartStatus;
			}
		}

		/// <summary>
		/// Text that describes the completion of the activity whose progress is being reported
		/// </summary>
		public string EndStatus
		{
			get
			{
				return mEndStatus;
			}
			set
			{
				mEndStatus = value;
			}
		}
	}
}
