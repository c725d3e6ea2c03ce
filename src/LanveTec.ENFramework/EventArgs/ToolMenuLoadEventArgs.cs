using System;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised when the menu items of a tool are loaded.
	/// </summary>
	public class ToolMenuLoadEventArgs : EventArgs
	{
		private IMenuContainer menuContainer;

		/// <summary>
		/// Initializes a new instance of the ToolMenuLoadEventArgs class.
		/// </summary>
		/// <param name="menuContainer">The container the menu items are added to.</param>
		public ToolMenuLoadEventArgs(IMenuContainer menuContainer)
		{
			this.menuContainer = menuContainer;
		}

		/// <summary>
		/// The container the menu items are added to.
		/// </summary>
		public IMenuContainer MenuContainer
		{
			get { return menuContainer; }
		}
	}
}
