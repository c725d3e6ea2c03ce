using System.ComponentModel;
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework
{
	/// <summary>
	/// Provides data for the event raised before a collection is duplicated; handlers can
	/// cancel the duplication or change the owner and name of the duplicate.
	/// </summary>
	public class CollectionDuplicatingEventArgs : CancelEventArgs
	{
		private ICollection container;
		private ICollection source;
		private bool isTemplate;
		private Key ownerKey;
		private string newName;
		private XmlElement newData;

		/// <summary>
		/// Initializes a new instance of the CollectionDuplicatingEventArgs class.
		/// </summary>
		/// <param name="container">The collection the duplicate is added to.</param>
		/// <param name="source">The collection being duplicated.</param>
		/// <param name="isTemplate">True if the duplicate is a template.</param>
		/// <param name="ownerKey">The key of the owner of the duplicate.</param>
		/// <param name="newName">The name of the duplicate.</param>
		/// <param name="newData">The initial data of the duplicate (may be null).</param>
		public CollectionDuplicatingEventArgs(ICollection container, ICollection source, bool isTemplate, Key ownerKey, string newName, XmlElement newData)
		{
			this.container = container;
			this.source = source;
			this.isTemplate = isTemplate;
			this.ownerKey = ownerKey;
			this.newName = newName;
			this.newData = newData;
		}

		/// <summary>
		/// The collection the duplicate is added to.
		/// </summary>
		public ICollection Container
		{
			get { return container; }
		}

		/// <summary>
		/// The collection being duplicated.
		/// </summary>
		public ICollection Source
		{
			get { return source; }
		}

		/// <summary>
		/// True if the duplicate is a template.
		/// </summary>
		public bool IsTemplate
		{
			get { return isTemplate; }
		}

		/// <summary>
		/// The key of the owner of the duplicate.
		/// </summary>
		public Key OwnerKey
		{
			get { return ownerKey; }
			set { ownerKey = value; }
		}

		/// <summary>
		/// The name of the duplicate.
		/// </summary>
		public string NewName
		{
			get { return newName; }
			set { newName = value; }
		}

		/// <summary>
		/// The initial data of the duplicate (may be null).
		/// </summary>
		public XmlElement NewData
		{
			get { return newData; }
		}
	}
}
