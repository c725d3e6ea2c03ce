using System;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised when the style of a tool is requested;
	/// handlers set <see cref="ToolType"/>.
	/// </summary>
	public class ToolGetTypeEventArgs : EventArgs
	{
		private ToolType toolType;

		/// <summary>
		/// Initializes a new instance of the ToolGetTypeEventArgs class, with the default tool type.
		/// </summary>
		public ToolGetTypeEventArgs()
		{
			this.toolType = ToolType.Default;
		}

		/// <summary>
		/// The type of the tool.
		/// </summary>
		public ToolType ToolType
		{
			get { return toolType; }
			set { toolType = value; }
		}
	}
}
