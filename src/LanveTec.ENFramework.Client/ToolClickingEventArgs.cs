using System.ComponentModel;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	///    Event data for the event raised prior to showing a piece of UI content by clicking its in a ribbon.
	/// </summary>
	public class ToolClickingEventArgs : CancelEventArgs
	{
		/// <summary>
		///    Constructor
		/// </summary>
		public ToolClickingEventArgs()
		{
			// Tag stays null until a handler sets it, and Cancel starts false as in
			// CancelEventArgs.
			tag = null;
		}

		/// <summary>
		///    An arbitrary object to hold information about the item being clicked.
		/// </summary>
		public object Tag
		{
			get{return tag;}
			set{tag = value;}
		}

		private object tag;

	}

}
