using System;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the events raised when a privilege instance is added, changed or deleted.
	/// </summary>
	public class PrivilegeEventArgs : EventArgs
	{
		private IPrivilegeInstance privilegeInstance;

		/// <summary>
		/// Initializes a new instance of the PrivilegeEventArgs class.
		/// </summary>
		/// <param name="privilegeInstance">The privilege instance concerned.</param>
		public PrivilegeEventArgs(IPrivilegeInstance privilegeInstance)
		{
			this.privilegeInstance = privilegeInstance;
		}

		/// <summary>
		/// The privilege instance concerned.
		/// </summary>
		public IPrivilegeInstance PrivilegeInstance
		{
			get { return privilegeInstance; }
		}
	}
}
