/*
 * Holds the content-type relationships owned by one collection type, keyed by Key; a flag fixed at
 * construction decides whether they are contained collection types or reference types. Add first
 * looks for an entry with the same target and template flag and updates its permission attributes
 * in place. Otherwise it builds an XML create command, sends it through the container type's
 * connection and wraps the returned element in a new entry stored in the dictionary. Remove sends
 * a delete command and then drops the dictionary entry. The IManagedCollection members drive a UI:
 * a picker dialog lists each target/template pairing not yet present, wrapped as ContentTypePicker
 * items, and the chosen pairing goes through Add.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;


namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Pairs a target type, or null for an unspecified target, with a template flag; ToString
	/// supplies the text the picker dialog shows for the item.
	/// </summary>
	internal class ContentTypePicker
	{
		private ENCCollectionType mTargetType;
		private bool mIsTemplate;

		internal ContentTypePicker(ENCCollectionType targetType, bool isTemplate)
		{
			this.mTargetType = targetType;
			this.mIsTemplate = isTemplate;
		}
		public override string ToString()
		{
			// For a type named "Report" with an empty PluralName, the template flag gives "Report
			// Templates" and no flag gives "Report Collections"; a non-empty PluralName replaces
			// the text only for non-template entries.
			if (this.mTargetType == null)
				if (this.mIsTemplate)
					return "Unspecified Types of Templates";
				else
					return "Unspecified Types of Collections";
			else
				if (this.mIsTemplate)
					return this.mTargetType.Name + " Templates";
				else if (this.mTargetType.PluralName.Length == 0)
					return this.mTargetType.Name + " Collections";
				else
					return this.mTargetType.PluralName;
		}

		internal ENCCollectionType TargetType
		{
			get { return this.mTargetType; }
		}

		internal bool IsTemplate
		{
			get { return this.mIsTemplate; }
		}
	}

	internal class ENCCollectionContentTypes : ICollectionContentTypes, LanveTec.Controls.IManagedCollection
	{
		#region constructor
		/// <summary>
		/// The dictionary is kept by reference, so Add and Remove change the caller's dictionary as
		/// well.
		/// </summary>
		internal ENCCollectionContentTypes(ENCConnection connection, ENCCollectionType containerType, System.Collections.Generic.Dictionary<Key, ICollectionContentType> col, bool isReferenceTarget)
		{
			this.mConnection = connection;
			this.mContainerType = containerType;
			this.mHashtable = col;
			this.mIsReferenceTarget = isReferenceTarget;
		}
		#endregion

		private ENCConnection mConnection;
		private ENCCollectionType mContainerType;
		private System.Collections.Generic.Dictionary<Key, ICollectionContentType> mHashtable;
		/// <summary>
		/// Chooses the XML node name used in create commands and replies, and the labels shown in
		/// the UI.
		/// </summary>
		private bool mIsReferenceTarget;

		/// <summary>
		/// Returns the <see cref="ICollectionContentType"/> with the specified <see cref="LanveTec.ENFramework.Key"/>.
		/// </summary>
		/// <param name="key">The <see cref="LanveTec.ENFramework.Key"/> of the <see cref="ICollectionContentType"/> to return.</param>
		/// <returns>The <see cref="ICollectionContentType"/> with the specified <see cref="LanveTec.ENFramework.Key"/>.</returns>
		public ICollectionContentType this[Key key]
		{
			get
			{
				ICollectionContentType value;
				// TryGetValue leaves value null for a missing key, so the indexer returns null
				// instead of throwing; Resolve depends on this to detect unknown keys.
				this.mHashtable.TryGetValue(key, out value);
				return value;
			}
		}
		/// <summary>
		/// Returns the number of items in the <see cref="ICollectionContentTypes"/> collection.
		/// </summary>
		/// <returns>The number of items in the <see cref="ICollectionContentTypes"/> collection.</returns>
		public int Count
		{
			get
			{
				return this.mHashtable.Count;
			}
		}

		/// <summary>
		/// Adds a new <see cref="ICollectionContentType"/> to the <see cref="ICollectionContentTypes"/> collection.
		/// </summary>
		/// <param name="targetType">The <see cref="ICollectionType"/> that identifies the target <see cref="ICollectionType"/> of the new <see cref="ICollectionContentType"/></param>
		/// <param name="isTemplate"><b>True</b> if the new <see cref="ICollectionContentType"/> is to target templates; false if the new <see cref="ICollectionContentType"/> is to target collections</param>
		/// <returns>The new <see cref="ICollectionContentType"/>.</returns>
		public ICollectionContentType Add(ICollectionType targetType, bool isTemplate, XmlElement newData)
		{
			#region see if it's already there
			// Each entry is cast to ENCCollectionContentType, so the dictionary must hold only
			// that type. Targets are compared by reference, and only the attributes present in
			// newData are changed before Save persists the entry.
			foreach (ENCCollectionContentType ent in this)
			{
				if (ent.TargetType == targetType && ent.IsTemplateTarget == isTemplate)
				{
					if (newData.HasAttribute("isCreatable"))
						ent.IsCreatable = ENXmlConvert.ToBoolean(newData.GetAttribute("isCreatable"));
					if (newData.HasAttribute("isDeletable"))
						ent.IsDeletable = ENXmlConvert.ToBoolean(newData.GetAttribute("isDeletable"));
					if (newData.HasAttribute("IsDuplicatable"))
						ent.IsDuplicatable = ENXmlConvert.ToBoolean(newData.GetAttribute("IsDuplicatable"));
					if (newData.HasAttribute("IsMovable"))
						ent.IsMovable = ENXmlConvert.ToBoolean(newData.GetAttribute("IsMovable"));
					if (newData.HasAttribute("IsRemovable"))
						ent.IsRemovable = ENXmlConvert.ToBoolean(newData.GetAttribute("IsRemovable"));
					ent.Save();
					return ent;
				}
			}
			#endregion
			// GetAddCommand puts the create-version command before the create command. The reply's
			// child elements all go to AppendConfigurationVersion, and the new node is read from
			// the second child.
			XmlElement result = this.mContainerType.Connection.DoCommands(this.GetAddCommand(targetType, isTemplate, newData));
			XmlNodeList contents = result.SelectNodes("*");
			this.mContainerType.AppendConfigurationVersion(contents);
			XmlElement child = (XmlElement)contents[1].SelectSingleNode(this.NodeName);
			ENCCollectionContentType newContentType = new ENCCollectionContentType(this.mContainerType.Connection, this.mContainerType, (ENCCollectionType)targetType, child, this.NodeName);
			// Dictionary.Add throws ArgumentException if the returned key is already stored.
			this.mHashtable.Add(newContentType.Key, newContentType);
			
			return newContentType;
		}

		private string NodeName
		{
			get { return this.mIsReferenceTarget ? "collectionReferenceType" : "collectionContentType"; }
		}

		/// <summary>
		/// Removes the specified <see cref="ICollectionContentType"/> from the <see cref="ICollectionContentTypes"/> collection.
		/// </summary>
		/// <param name="contentType">The <see cref="ICollectionContentType"/> to remove from the <see cref="ICollectionContentTypes"/> collection.</param>
		public void Remove(ICollectionContentType contentType)
		{
			// The server delete runs first, so if it throws, the local entry stays in the
			// dictionary.
			XmlCommand.DeleteObject(contentType, this.mContainerType, this.mContainerType.Connection);
			this.mHashtable.Remove(contentType.Key);
		}

		/// <summary>
		/// Removes only the first entry with this target, whether or not it targets templates. The
		/// break must follow the removal, because continuing an enumeration over a dictionary after
		/// changing it throws.
		/// </summary>
		internal void Remove(ICollectionType targetType)
		{
			foreach (ICollectionContentType ent in this)
			{
				if (ent.TargetType == targetType)
				{
					this.Remove(ent);
					break;
				}
			}
		}

		/// <summary>
		/// Resolves the specified XmlNode representation of an ICollectionContentTypes reference to an ICollectionContentType.
		/// </summary>
		/// <param name="toType">The type to which the reference should be resolved</param>
		/// <param name="whoseNode">The XmlNode that refers to the ICollectionContentTypes reference, assuming the current schema version and a connection containing the specified ICollectionContentTypes</param>
		/// <returns>The ICollectionContentTypes reference instance referred to by the specified XmlNode within the specified ICollectionContentTypes</returns>
		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			IENObject result;
			// A "key" node is looked up directly, and a missing key becomes a NonexistentObject. A
			// "name" node is first resolved to a collection type on the connection, and the first
			// entry targeting it is returned. Any other node name throws.
			if (whoseNode.Name == "key")
			{
				result = this[new Key(whoseNode.InnerText)];
				if (result == null)
					result = new NonexistentObject(this.mContainerType, toType);
			}
			else if (whoseNode.Name == "name")
			{
				// An unknown type name throws ResolveException, but a known type with no matching
				// entry leaves result null.
				ICollectionType ct = this.mConnection.CollectionTypes[whoseNode.InnerText];
				result = null;
				if (ct != null)
				{
					foreach (ICollectionContentType contentType in this.mHashtable.Values)
					{
						if (contentType.TargetType == ct)
						{
							result = contentType as IENObject;
							break;
						}
					}
				}
				else
					throw new ResolveException("the name \"" + whoseNode.InnerText + "\" is not recognized as a reference relationship target with the " + this.mContainerType.Description());
			}
			else
				throw new ResolveException("the type \"" + toType + "\" cannot be resolved with the specified " + whoseNode.Name + " node from within " + this.mContainerType.Description());
			return result;
		}

		/// <summary>
		/// Returns an enumerator than can iterate through the collection.
		/// </summary>
		/// <returns>An enumerator than can iterate through the collection.</returns>
		public IEnumerator<ICollectionContentType> GetEnumerator()
		{
			// The cast holds because the dictionary's value enumerator implements
			// IEnumerator<ICollectionContentType>; it is boxed on the way out.
			return (IEnumerator<ICollectionContentType>)this.mHashtable.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (IEnumerator)this.mHashtable.Values.GetEnumerator();
		}
		#region private helpers

		private string CollectionTypePluralName(ICollectionType ct)
		{
			if (ct.PluralName.Length == 0)
				return ct.Name + " Collections";
			else
				return ct.PluralName;
		}

		/// <summary>
		/// Uses the same match rule as Add's existing-entry check; a null targetType matches
		/// entries that have no target.
		/// </summary>
		private bool HasContentType(ICollectionType targetType, bool isTemplate)
		{
			foreach (ENCCollectionContentType ent in this)
			{
				if (ent.TargetType == targetType && ent.IsTemplateTarget == isTemplate)
					return true;
			}
			return false;
		}
		/// <summary>
		/// The document holds the create-version command first and then the create command with its
		/// data element. Defaults are isCreatable false, isDeletable true and the other three
		/// false. Attributes present in newData overwrite the defaults as raw strings, and their
		/// names must match the exact mixed casing used here.
		/// </summary>
		private XmlDocument GetAddCommand(ICollectionType targetType, bool isTemplate, XmlElement newData)
		{
			XmlDocument root = new XmlDocument();
			if (targetType == null)
				this.mContainerType.AppendCreateVersionCommand(root, "Create relationship to unspecified collection type" + (isTemplate ? " templates" : ""));
			else
				this.mContainerType.AppendCreateVersionCommand(root, "Create relationship to " + targetType.Description() + (isTemplate ? " templates" : ""));
			XmlElement command = XmlCommand.CreateCreateCommand(root, this.NodeName, "end", this.mContainerType);
            XmlElement data = (XmlElement)command.AppendChild(root.CreateElement("data"));
			data.SetAttribute("isTemplateTarget", XmlConvert.ToString(isTemplate));
			if (targetType != null)
			{
                XmlElement target = (XmlElement)data.AppendChild(root.CreateElement("targetType"));
				target.SetAttribute("key", targetType.Key.ToString());
			}
			data.SetAttribute("isCreatable", XmlConvert.ToString(false));
			data.SetAttribute("isDeletable", XmlConvert.ToString(true));
			data.SetAttribute("IsDuplicatable", XmlConvert.ToString(false));
			data.SetAttribute("IsMovable", XmlConvert.ToString(false));
			data.SetAttribute("IsRemovable", XmlConvert.ToString(false));
			if (newData != null)
			{
				if (newData.HasAttribute("isCreatable"))
					data.SetAttribute("isCreatable", newData.GetAttribute("isCreatable"));
				if (newData.HasAttribute("isDeletable"))
					data.SetAttribute("isDeletable", newData.GetAttribute("isDeletable"));
				if (newData.HasAttribute("IsDuplicatable"))
					data.SetAttribute("IsDuplicatable", newData.GetAttribute("IsDuplicatable"));
				if (newData.HasAttribute("IsMovable"))
					data.SetAttribute("IsMovable", newData.GetAttribute("IsMovable"));
				if (newData.HasAttribute("IsRemovable"))
					data.SetAttribute("IsRemovable", newData.GetAttribute("IsRemovable"));
			}
			return root;
		}
		#endregion

		#region LanveTec.Controls.IManagedCollection Members

		/// <summary>
		/// Builds and shows the picker, then creates the chosen relationship. Passing a null
		/// newData lets the create command keep its default permissions.
		/// </summary>
		LanveTec.Controls.IManagedObject LanveTec.Controls.IManagedCollection.Add()
		{
			PickerForm picker = new PickerForm();
			if (this.mIsReferenceTarget)
				picker.Text = "New Reference Types within " + this.CollectionTypePluralName(this.mContainerType);
			else
				picker.Text = "New Collection or Page Types within " + this.CollectionTypePluralName(this.mContainerType);
			picker.Sorted = true;
			picker.OkButtonText = "Create";
			// Unspecified targets come first, then each collection type on the connection. Every
			// pairing is offered for collections and for templates only when no entry has it yet,
			// and Sorted orders the items by their ToString text.
			if (!HasContentType(null, false))
				picker.Add(new ContentTypePicker(null, false));
			if (!HasContentType(null, true))
				picker.Add(new ContentTypePicker(null, true));
			foreach (ENCCollectionType ct in this.mConnection.CollectionTypes)
			{
				if (!HasContentType(ct, false))
					picker.Add(new ContentTypePicker(ct, false));
				if (!HasContentType(ct, true))
					picker.Add(new ContentTypePicker(ct, true));
			}
			// The wait cursor is switched off while the modal dialog is open and restored on both
			// the OK and the cancel paths.
			bool useWaitCursor = Application.UseWaitCursor;
			Application.UseWaitCursor = false;
			if (picker.ShowDialog() == DialogResult.OK)
			{
				Application.UseWaitCursor = useWaitCursor;
				ContentTypePicker pick = (ContentTypePicker)picker.SelectedItem;
				ICollectionType targetType = pick.TargetType;
				bool isTemplate = pick.IsTemplate;
				XmlElement newData = null;
				return (LanveTec.Controls.IManagedObject)this.Add(targetType, isTemplate, newData);
			}
			else
			{
				Application.UseWaitCursor = useWaitCursor;
				return null;
			}
		}

		string LanveTec.Controls.IManagedCollection.Name
		{
			get
			{
				if (this.mIsReferenceTarget)
					return "Contained Reference Types";
				else
					return "Contained Collection Types";
			}
		}

		string LanveTec.Controls.IManagedCollection.SingularName
		{
			get
			{
				if (this.mIsReferenceTarget)
					return "Contained Reference Type";
				else
					return "Contained Collection Type";
			}
		}

		bool LanveTec.Controls.IManagedCollection.IsNewVisible
		{
			get { return true; }
		}

		bool LanveTec.Controls.IManagedCollection.IsSorted
		{
			get { return true; }
		}

		#endregion
	}
}
