using System;
using System.Xml;
using System.Windows.Forms;
using LanveTec.ENFramework;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// An object, positioned within its container, that names an add-in implementation
	/// and loads that add-in on demand as its <see cref="Tag"/>.
	/// </summary>
	/// <remarks>
	/// The add-in is created by <see cref="ENCConnection.LoadAddIn(AddinHost, string, XmlElement)"/>
	/// with this host (and the add-in's saved settings, when there are some) as constructor arguments.
	/// </remarks>
	/// <category>Tool</category>
	public abstract class AddinHost : ENOrderedNamedObject, IAddinHost, IENOrderedObject, IManagedObject, IDisposable
	{
		private string mImplementationName;
		private IENAddin mTag;
		private XmlElement mTagContents;
		private bool mTagChecked;

		/// <summary>
		/// Creates an add-in host.
		/// </summary>
		/// <param name="connection">The connection to the server.</param>
		/// <param name="container">The object within which this host is contained.</param>
		/// <param name="key">The key of this host.</param>
		/// <param name="name">The name of this host.</param>
		/// <param name="index">The 0-based position of this host within its container.</param>
		/// <param name="implementationName">The name of the implementation of the add-in.</param>
		protected AddinHost(IConnection connection, IENKeyedObject container, Key key, string name, int index, string implementationName)
			: base(connection, container, key, name, index)
		{
			mImplementationName = NonNull.NonNullString(implementationName);
		}

		#region Implementation

		/// <summary>
		/// Gets or sets the name of the implementation (of the connection's implementations) of the add-in.
		/// </summary>
		/// <remarks>
		/// Changing it leaves the host unsaved; the loaded add-in is kept until <see cref="DisposeTag"/> is called.
		/// </remarks>
		public string ImplementationName
		{
			get { return mImplementationName; }
			set
			{
				value = NonNull.NonNullString(value);
				if (mImplementationName != value)
				{
					mImplementationName = value;
					// Only a real change marks the host unsaved.
					Saved = false;
				}
			}
		}

		/// <summary>
		/// The name of the XML attribute that holds the implementation name.
		/// </summary>
		protected virtual string ImplementationAttributeName
		{
			get { return "storageProgID"; }
		}

		#endregion

		#region Tag

		/// <summary>
		/// Gets the add-in, loading it the first time it is asked for;
		/// null if no implementation is named or the add-in can not be instantiated.
		/// </summary>
		public IENAddin Tag
		{
			get
			{
				if (mTag == null && !mTagChecked)
				{
					// The host is marked as checked before loading, so a load that throws is
					// reported once. Tag then stays null instead of retrying on every read, and
					// only DisposeTag clears the mark.
					mTagChecked = true;
					if (mImplementationName.Length > 0)
					{
						try
						{
							// The add-in receives this host and the kept settings, which are null
							// when InitializeTag was not called.
							mTag = ((ENCConnection)Connection).LoadAddIn(this, mImplementationName, mTagContents);
						}
						catch (Exception ex)
						{
							ErrorReport.Write(ex, string.Format("Error Getting Tag for {0}", Description()), Connection);
						}
					}
				}
				return mTag;
			}
		}

		/// <summary>
		/// Keeps the saved settings of the add-in, which are handed to it when it is loaded.
		/// </summary>
		/// <param name="contents">The element of the add-in's saved settings.</param>
		protected void InitializeTag(XmlElement contents)
		{
			mTagContents = contents;
		}

		/// <summary>
		/// Makes sure the add-in has been loaded, so that it has hooked up to the events it listens to.
		/// </summary>
		public void CheckTag()
		{
			if (!mTagChecked)
			{
				// Tag is read only for the loading it triggers; the value is not needed.
				IENAddin tag = Tag;
			}
		}

		/// <summary>
		/// Releases the loaded add-in, and its saved settings, so that the next request for
		/// <see cref="Tag"/> loads the implementation named then.
		/// </summary>
		public void DisposeTag()
		{
			if (mTag is IDisposable)
				((IDisposable)mTag).Dispose();
			mTag = null;
			// The kept settings are dropped too, so a reload gets none unless InitializeTag is
			// called again.
			mTagContents = null;
			mTagChecked = false;
		}

		#endregion

		#region XML Services

		/// <summary>
		/// Appends the host's element, with its implementation name and, unless only the host itself
		/// is being saved, the settings of the add-in.
		/// </summary>
		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement node = base.AppendData(rootNode, depth);
			node.SetAttribute(ImplementationAttributeName, mImplementationName);
			// The "save" depth writes only the host's own attributes. Any other depth also writes
			// the add-in's settings, taken from the loaded add-in when it can write itself,
			// otherwise copied from the settings kept for loading.
			if (depth != "save")
			{
				if (mTag is IENObject)
					((IENObject)mTag).AppendData(node, depth);
				else if (mTagContents != null)
					node.AppendChild(node.OwnerDocument.ImportNode(mTagContents, true));
			}
			return node;
		}

		#endregion

		#region Configuration

		/// <summary>
		/// Saves the changes to the host.
		/// </summary>
		public abstract void Save();

		/// <summary>
		/// Creates the control that edits the host.
		/// </summary>
		protected abstract UserControl CreateControl();

		/// <summary>
		/// Deletes the host from its container.
		/// </summary>
		protected abstract void Delete();

		/// <summary>
		/// Moves the host by delta places within its container.
		/// </summary>
		protected abstract void Move(int delta);

		/// <summary>
		/// Renames the host and saves it, keeping the old name if the save fails.
		/// </summary>
		protected virtual void Rename(string newName)
		{
			string oldName = Name;
			Name = newName;
			try
			{
				Save();
			}
			catch (Exception)
			{
				// The old name is put back before rethrowing, so the object does not keep a name
				// whose save failed.
				Name = oldName;
				throw;
			}
		}

		#endregion

		#region IManagedObject Members

		UserControl IManagedObject.CreateControl()
		{
			return CreateControl();
		}

		string IManagedObject.TitleDescription
		{
			get { return Description(DescriptionUsages.Title); }
		}

		string IManagedObject.Description
		{
			get { return Description(DescriptionUsages.Context); }
		}

		bool IManagedObject.IsDeleteVisible
		{
			get { return true; }
		}

		bool IManagedObject.IsRenameVisible
		{
			get { return true; }
		}

		bool IManagedObject.IsPropertiesVisible
		{
			get { return true; }
		}

		void IManagedObject.Delete()
		{
			Delete();
		}

		void IManagedObject.Rename(string newName)
		{
			Rename(newName);
		}

		void IManagedObject.Move(int delta)
		{
			Move(delta);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Releases the add-in.
		/// </summary>
		/// <param name="disposing">true when called from <see cref="Dispose()"/>.</param>
		protected virtual void Dispose(bool disposing)
		{
			// The add-in is disposed only on an explicit Dispose; either way the reference is
			// dropped.
			if (disposing && mTag is IDisposable)
				((IDisposable)mTag).Dispose();
			mTag = null;
			// The host is marked as checked so that reading Tag after disposal returns null rather
			// than loading the add-in again.
			mTagChecked = true;
		}

		/// <summary>
		/// Releases the add-in.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
