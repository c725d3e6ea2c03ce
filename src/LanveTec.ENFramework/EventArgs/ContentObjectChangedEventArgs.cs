using System;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Provides data for the event raised after a content object has changed.
	/// </summary>
	public class ContentObjectChangedEventArgs : EventArgs
	{
		private IENContentObject contentObject;
		private string description;

		/// <summary>
		/// Initializes a new instance of the ContentObjectChangedEventArgs class.
		/// </summary>
		/// <param name="contentObject">The content object that changed.</param>
		/// <param name="description">A description of the change.</param>
		public ContentObjectChangedEventArgs(IENContentObject contentObject, string description)
		{
			this.contentObject = contentObject;
			this.description = description;
		}

		/// <summary>
		/// The content object that changed.
		/// </summary>
		public IENContentObject ContentObject
		{
			get { return contentObject; }
		}

		/// <summary>
		/// A description of the change.
		/// </summary>
		public string Description
		{
			get { return description; }
		}
	}
}
