using System.ComponentModel;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a reference is added; handlers can
	/// cancel the addition or change its name, path and position.
	/// </summary>
	public class ReferenceAddingEventArgs : CancelEventArgs
	{
		private ICollection container;
		private ICollection target;
		private string newName;
		private string path;
		private int index;

		/// <summary>
		/// Initializes a new instance of the ReferenceAddingEventArgs class.
		/// </summary>
		/// <param name="container">The collection the reference is added to.</param>
		/// <param name="target">The collection the reference refers to.</param>
		/// <param name="newName">The name of the new reference.</param>
		/// <param name="path">The path of the new reference.</param>
		/// <param name="index">The position of the new reference within its container.</param>
		public ReferenceAddingEventArgs(ICollection container, ICollection target, string newName, string path, int index)
		{
			this.container = container;
			this.target = target;
			this.newName = newName;
			this.path = path;
			this.index = index;
		}

		/// <summary>
		/// The collection the reference is added to.
		/// </summary>
		public ICollection Container
		{
			get { return container; }
		}

		/// <summary>
		/// The collection the reference refers to.
		/// </summary>
		public ICollection Target
		{
			get { return target; }
		}

		/// <summary>
		/// The name of the new reference.
		/// </summary>
		public string NewName
		{
			get { return newName; }
			set { newName = value; }
		}

		/// <summary>
		/// The path of the new reference.
		/// </summary>
		public string Path
		{
			get { return path; }
			set { path = value; }
		}

		/// <summary>
		/// The position of the new reference within its container.
		/// </summary>
		public int Index
		{
			get { return index; }
			set { index = value; }
		}
	}
}
