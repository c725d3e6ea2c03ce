using System;
using System.Collections.Generic;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The value of one field in one section. The value itself is the <see cref="Tag"/>, the object
	/// that the add-in of the field creates from the cell's data.
	/// </summary>
	/// <remarks>
	/// The data of a cell, as the business tier sends it and as <see cref="AppendData"/> writes it:
	/// <code>
	/// &lt;object&gt;
	///   &lt;field key="..." name="..."/&gt;
	///   CONTENT                           the elements of the field add-in's object
	///   &lt;version key="..."/&gt;...          the versions of the collection in which the cell changed
	/// &lt;/object&gt;
	/// </code>
	/// A cell is identified within its section by the key of its field.
	/// </remarks>
	public sealed class ENCSectionCell : ISectionCell, IENNotedObject, IENContainer, IDisposable
	{
		private ENCConnection mConnection;
		private ENCSection mSection;
		private ENCField mField;
		private XmlElement mContents;
		private IENSectionCellObject mTag;
		private List<Key> mVersionKeys;
		private XmlElement mNoteNode;

		internal ENCSectionCell(ENCConnection connection, ENCSection section, ENCField field)
		{
			if (section == null)
			{
				throw new ArgumentNullException("section");
			}
			if (field == null)
			{
				throw new ArgumentNullException("field");
			}
			mConnection = connection;
			mSection = section;
			mField = field;
			mContents = null;
			mTag = null;
			mVersionKeys = new List<Key>();
		}

		#region Tag

		/// <summary>
		/// Gets the object holding the value of this cell, creating it from the cell's data
		/// by the add-in of the field when it has not been created yet.
		/// </summary>
		/// <remarks>This is null when the add-in of the field can not be loaded.</remarks>
		public IENSectionCellObject Tag
		{
			get
			{
				if (mTag == null)
				{
					CreateTag();
				}
				return mTag;
			}
		}

		/// <summary>
		/// Gets whether the object holding the value of this cell has been created, that is
		/// whether the cell's data has been checked by the add-in of its field.
		/// </summary>
		internal bool IsTagChecked
		{
			get { return mTag != null; }
		}

		/// <summary>
		/// Gets the element of the cell's data that holds its content, or null if there is none.
		/// </summary>
		private XmlElement ContentNode
		{
			get
			{
				if (mContents == null)
				{
					return null;
				}
				foreach (XmlNode child in mContents.ChildNodes)
				{
					// The first element other than "field" and "version" is taken as the content.
					// Any further elements are ignored here.
					if (child is XmlElement && child.LocalName != "field" && child.LocalName != "version")
					{
						return (XmlElement)child;
					}
				}
				return null;
			}
		}

		private void CreateTag()
		{
			IENField fieldTag = mField.Tag;
			if (fieldTag != null)
			{
				// When the field has no add-in, mTag stays null, and every read of Tag tries to
				// create it again.
				mTag = fieldTag.CreateSectionCellObject(this, ContentNode);
			}
		}

		/// <summary>
		/// Creates the object holding the value of this cell, noting in the log rather than 
		/// throwing when the add-in of the field fails, so that the other cells of the section still load.
		/// </summary>
		private void TryCreateTag()
		{
			try
			{
				CreateTag();
			}
			catch (Exception ex)
			{
				// A failed add-in leaves the tag null, so IsTagChecked stays false and the other
				// cells still load.
				mTag = null;
				if (mConnection != null)
				{
					mConnection.WriteLogStream("Error: the value of the " + Description() + " can not be loaded: " + ex.Message);
				}
			}
		}

		private void ReleaseTag()
		{
			if (mTag != null)
			{
				if (mTag is IDisposable)
				{
					((IDisposable)mTag).Dispose();
				}
				mTag = null;
			}
		}

		#endregion

		#region Data

		/// <summary>
		/// Sets the data of this cell.
		/// </summary>
		/// <param name="format">
		/// "initialize": contents is the cell's data as read from the business tier;
		/// "create": contents is the data of a new, unsaved section's cell (copied from another section);
		/// "created": the section has been created; contents is the cell's data as the business tier
		/// returned it, or null if the section was created without being saved.
		/// </param>
		/// <param name="contents">the "object" element of the cell</param>
		internal void SetData(string format, XmlElement contents)
		{
			switch (format)
			{
				case "initialize":
					// The old tag is disposed before the data is replaced. The version keys are
					// rebuilt only from the new data.
					ReleaseTag();
					mContents = contents;
					mVersionKeys.Clear();
					LoadVersionKeys(contents);
					TryCreateTag();
					break;

				case "create":
					ReleaseTag();
					mContents = contents;
					// Copied data starts with no version history. The tag is marked unsaved so
					// that the copy gets saved.
					mVersionKeys.Clear();
					if (contents != null)
					{
						TryCreateTag();
						if (mTag != null)
						{
							mTag.Saved = false;
						}
					}
					break;

				case "created":
					if (contents != null)
					{
						LoadVersionKeys(contents);
						// With no tag yet, the returned data replaces the cached data, so the tag
						// is later built from it. An existing tag that is not a collection object
						// is only marked saved.
						if (mTag == null)
						{
							mContents = contents;
						}
						else if (mTag is IENCollectionObject)
						{
							((IENCollectionObject)mTag).OnSaved(contents);
						}
					}
					if (mTag != null)
					{
						mTag.Saved = true;
					}
					break;

				default:
					throw new ArgumentException("the format \"" + format + "\" is not recognized for setting the data of the " + Description());
			}
		}

		private void LoadVersionKeys(XmlElement contents)
		{
			if (contents == null)
			{
				return;
			}
			foreach (XmlElement versionNode in contents.SelectNodes("version"))
			{
				if (versionNode.HasAttribute("key"))
				{
					AppendVersionKey(new Key(versionNode.GetAttribute("key")));
				}
			}
		}

		/// <summary>
		/// Notes a version of the collection in which this cell has changed.
		/// </summary>
		/// <param name="versionKey">the key of the version (action)</param>
		internal void AppendVersionKey(Key versionKey)
		{
			// Null and duplicate keys are ignored, so each version is listed at most once.
			if (versionKey != null && !mVersionKeys.Contains(versionKey))
			{
				mVersionKeys.Add(versionKey);
			}
		}

		#endregion

		#region ISectionCell Members

		/// <summary>
		/// Gets the section to which this cell belongs.
		/// </summary>
		public ISection Section
		{
			get { return mSection; }
		}

		/// <summary>
		/// Gets the field of which this cell holds the value.
		/// </summary>
		public IField Field
		{
			get { return mField; }
		}

		/// <summary>
		/// Gets whether the value of this cell can be changed, which is when its section can be changed.
		/// </summary>
		public bool IsEditable
		{
			get { return mSection.IsEditable; }
		}

		/// <summary>
		/// Gets the section set of the section of this cell.
		/// </summary>
		public ISectionSet SectionSet
		{
			get { return mSection.SectionSet; }
		}

		/// <summary>
		/// Notifies the section that the content of this cell is about to change.
		/// </summary>
		/// <param name="contentObject">the object about to change</param>
		public void OnContentChanging(IENContentObject contentObject)
		{
			mSection.OnContentChanging(contentObject);
		}

		void IENCollectionObject.OnSaved(XmlElement resultParent)
		{
			if (mTag is IENCollectionObject)
			{
				((IENCollectionObject)mTag).OnSaved(resultParent);
			}
			else if (mTag != null)
			{
				mTag.Saved = true;
			}
		}

		#endregion

		#region IENKeyedObject Members

		/// <summary>
		/// Gets the key of this cell within its section, which is the key of its field.
		/// </summary>
		public Key Key
		{
			get { return mField.Key; }
		}

		#endregion

		#region IENObject Members

		public string Description()
		{
			return Description(DescriptionUsages.None);
		}

		public string Description(DescriptionUsages flags)
		{
			string fieldDescription = mField.Description(flags);
			if ((flags & (DescriptionUsages.Unqualified | DescriptionUsages.NoPath)) != 0)
			{
				return fieldDescription;
			}
			return fieldDescription + " of " + mSection.Description(flags);
		}

		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlDocument doc = rootNode.OwnerDocument;
			XmlElement objectNode = (XmlElement)rootNode.AppendChild(doc.CreateElement("object"));
			XmlElement fieldNode = (XmlElement)objectNode.AppendChild(doc.CreateElement("field"));
			// Export writes neither the field key nor the version keys, but always writes the
			// field name.
			if (depth != "export")
			{
				fieldNode.SetAttribute("key", mField.Key.ToString());
			}
			fieldNode.SetAttribute("name", mField.Name);

			// Created tag data is preferred over the cached XML. With neither, the object holds
			// only its field node.
			if (mTag is IENObject)
			{
				((IENObject)mTag).AppendData(objectNode, depth);
			}
			else if (mContents != null)
			{
				foreach (XmlNode child in mContents.ChildNodes)
				{
					if (child is XmlElement && child.LocalName != "field" && child.LocalName != "version")
					{
						objectNode.AppendChild(doc.ImportNode(child, true));
					}
				}
			}

			if (depth != "export")
			{
				foreach (Key versionKey in mVersionKeys)
				{
					((XmlElement)objectNode.AppendChild(doc.CreateElement("version"))).SetAttribute("key", versionKey.ToString());
				}
			}
			return objectNode;
		}

		public XmlElement AppendPath(XmlElement rootNode)
		{
			return AppendPath(rootNode, false);
		}

		public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement objectNode = rootNode.OwnerDocument.CreateElement("object");
			objectNode.SetAttribute("key", mField.Key.ToString());
			mSection.AppendPath(rootNode, isPersistent).AppendChild(objectNode);
			return objectNode;
		}

		#endregion

		#region IENContainer Members

		/// <summary>
		/// Resolves an object within the value of this cell.
		/// </summary>
		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			// Reading Tag may create the tag before it is used below.
			if (Tag is IENContainer)
			{
				return ((IENContainer)mTag).Resolve(toType, whoseNode);
			}
			throw new ResolveException(toType, this);
		}

		#endregion

		#region IENNotedObject Members

		/// <summary>
		/// Gets or sets the note attached to this cell, or null if it has none.
		/// </summary>
		public XmlElement NoteNode
		{
			get { return mNoteNode; }
			set { mNoteNode = value; }
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			ReleaseTag();
			mContents = null;
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
