using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// A list of objects that is itself an object: what a path gives for the position "all"
	/// (all the references of a collection, all the cells of a section).
	/// </summary>
	/// <typeparam name="T">The type of the listed objects</typeparam>
	public class ENList<T> : List<T>, IENObject
	{
		/// <summary>
		/// Describes the listed objects, separated by commas
		/// </summary>
		public string Description()
		{
			return Description(DescriptionUsages.None);
		}

		/// <summary>
		/// Describes the listed objects, separated by commas
		/// </summary>
		public string Description(DescriptionUsages flags)
		{
			StringBuilder result = new StringBuilder();
			foreach (T item in this)
			{
				if (result.Length > 0)
					result.Append(", ");
				if (item is IENObject)
					result.Append(((IENObject)item).Description(flags));
				else if (item != null)
					result.Append(item.ToString());
			}
			return result.ToString();
		}

		/// <summary>
		/// Appends the data of every listed object to rootNode, and returns rootNode
		/// </summary>
		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			foreach (T item in this)
			{
				if (item is IENObject)
					((IENObject)item).AppendData(rootNode, depth);
			}
			return rootNode;
		}

		public XmlElement AppendPath(XmlElement rootNode)
		{
			return AppendPath(rootNode, false);
		}

		/// <summary>
		/// Appends the path of every listed object to rootNode, and returns rootNode
		/// </summary>
		public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			foreach (T item in this)
			{
				if (item is IENObject)
					((IENObject)item).AppendPath(rootNode, isPersistent);
			}
			return rootNode;
		}
	}
}
