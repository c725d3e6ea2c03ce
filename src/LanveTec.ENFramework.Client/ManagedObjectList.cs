using System;
using System.Collections;
using System.Collections.Generic;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A named list of managed objects shown by a <see cref="ContainerObjectControl"/>, for
	/// configuration objects whose collections are not themselves managed collections
	/// (such as the collection types and the section types of a connection). New objects
	/// are not created from this list.
	/// </summary>
	internal sealed class ManagedObjectList : IManagedCollection
	{
		private string mName;
		private string mSingularName;
		private IEnumerable mObjects;

		/// <summary>
		/// Creates a list of managed objects.
		/// </summary>
		/// <param name="name">the name of the list, shown as its node</param>
		/// <param name="singularName">the name of one object of the list</param>
		/// <param name="objects">the objects, each an <see cref="IManagedObject"/></param>
		internal ManagedObjectList(string name, string singularName, IEnumerable objects)
		{
			mName = name;
			mSingularName = singularName;
			mObjects = objects;
		}

		/// <summary>
		/// Objects are not created through this list.
		/// </summary>
		IManagedObject IManagedCollection.Add()
		{
			// Always throws; the message uses the singular name. IsNewVisible is false, so the
			// list offers no New command.
			throw new NotSupportedException(string.Format("new {0} objects can not be created here", mSingularName));
		}

		/// <summary>
		/// The name of the list.
		/// </summary>
		public string Name
		{
			get { return mName; }
		}

		/// <summary>
		/// The name of one object of the list.
		/// </summary>
		public string SingularName
		{
			get { return mSingularName; }
		}

		/// <summary>
		/// False: the list offers no New command.
		/// </summary>
		public bool IsNewVisible
		{
			get { return false; }
		}

		/// <summary>
		/// True: the objects are listed by name.
		/// </summary>
		public bool IsSorted
		{
			get { return true; }
		}

		/// <summary>
		/// Enumerates the managed objects of the list.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// A new list is built on each call, so the enumeration does not see later changes to
			// the source. Items that are not IManagedObject are skipped without error.
			List<IManagedObject> result = new List<IManagedObject>();
			foreach (object o in mObjects)
			{
				if (o is IManagedObject)
				{
					result.Add((IManagedObject)o);
				}
			}
			return result.GetEnumerator();
		}
	}
}
