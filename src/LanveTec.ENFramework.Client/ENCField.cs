/*
 * Represents one field of a section configuration on the client, built from the field's XML
 * element. The constructor resolves the field type either by name, through the connection's field
 * type table, or by key, which is looked up later. It loads an add-in tag from the first other
 * child element and keeps the fieldListener nodes until the listeners collection is first read.
 * AppendData writes the field back, and Rename and Save go through the collection that owns the
 * section configuration. Other client code raises the section cell events through the internal On
 * methods, while ShowPath raises the navigation events itself.
 */
using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Server;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	public sealed class ENCField : ENCConfigurationObject, IField, IAddinHost, IAddinHostContainer, LanveTec.Controls.IManagedObject, LanveTec.Controls.IManagedContainer, IDisposable
	{
		/// <summary>
		/// Set from the resolved type when the XML names it, or from the key attribute alone, in
		/// which case FieldType resolves it on first access.
		/// </summary>
		private Key mFieldTypeKey;
		private ENCFieldType mFieldType;
		/// <summary>
		/// Add-in for this field's type; null until loaded, when loading failed, or after Dispose.
		/// </summary>
		private IENField mTag;
		private ISectionConfiguration sectionConfiguration;
		private ENCFieldListeners mFieldListeners;
		/// <summary>
		/// Listener nodes are held only until FieldListeners first builds its collection, and are
		/// then dropped.
		/// </summary>
		private XmlNodeList mFieldListenerNodeList;

		/// <summary>
		/// The position attribute is one-based and becomes a zero-based index, so position "3"
		/// gives index 2; a missing or non-numeric position makes int.Parse throw.
		/// </summary>
		internal ENCField(ENCConnection connection, ISectionConfiguration sectionConfiguration, XmlElement newData) :
			base(connection, sectionConfiguration, new Key(newData.GetAttribute("key")),
				 newData.GetAttribute("name"), int.Parse(newData.GetAttribute("position")) - 1)
		{
			this.sectionConfiguration = sectionConfiguration;
			XmlElement fieldTypeElem = (XmlElement)newData.SelectSingleNode("fieldType");
			if (fieldTypeElem != null)
			{
				if (fieldTypeElem.HasAttribute("name"))
				{
					// A name that the connection's field types do not know gives null here, which
					// is rejected just below.
					mFieldType = connection.FieldTypes[fieldTypeElem.GetAttribute("name")];
					if (mFieldType == null)
					{
						throw new ArgumentException("the field type name \"" + fieldTypeElem.GetAttribute("name") + "\" is not recognized");
					}
					mFieldTypeKey = mFieldType.Key;
				}
				else if (fieldTypeElem.HasAttribute("key"))
				{
					// Only the key is kept; the type object is fetched lazily by FieldType.
					mFieldTypeKey = new Key(fieldTypeElem.GetAttribute("key"));
				}
				else
				{
					throw new ArgumentException("the field type specified for a field in " + ((IENObject)sectionConfiguration).Description() + " has no name nor key attribute");
				}
			}
			else
			{
				throw new ArgumentException("no field type has been specified for a field in " + ((IENObject)sectionConfiguration).Description());
			}

			//try to load the tag, if it is recognized
			XmlElement validNode = null;
			// The loop stops at the first child that is neither fieldType nor fieldListener,
			// whether or not loading it succeeds, so later children are never tried; on failure
			// mTag and validNode stay null and Tag later retries with no XML.
			foreach (XmlElement childNode in newData.SelectNodes("*"))
			{
				if (childNode.LocalName != "fieldType" && childNode.LocalName != "fieldListener")
				{
					try
					{
						mTag = ((ENCConnection)((IAddinHostContainer)sectionConfiguration).Collection.Connection).LoadFieldAddin(this, FieldType.FieldTypeName, childNode);
						validNode = childNode;
						break;
					}
					catch {
						// the element failed to load...
						break;
					}
				}
			}
			mFieldListenerNodeList = newData.SelectNodes("fieldListener");
			// Listeners placed directly under the field take precedence, and nested ones are used
			// only when there are none; for example,
			// <field><fieldType/><x><fieldListener/></x></field> takes the listener from inside x.
			if (mFieldListenerNodeList.Count == 0 && validNode != null && validNode.SelectNodes("fieldListener").Count > 0)
			{
				mFieldListenerNodeList = validNode.SelectNodes("fieldListener");
			}
		}

		string IAddinHost.ImplementationName
		{
			get { return this.FieldType.FieldTypeName; }
		}

		/// <summary>
		/// Does nothing when already saved; otherwise the owning collection sends this object with
		/// the given description text.
		/// </summary>
		internal void Save()
		{
			if (!Saved)
			{
				((ENCCollection)((IAddinHostContainer)sectionConfiguration).Collection).SaveConfigurationObject(this, "Save Changes to [Object]");
			}
		}

		/// <summary>
		/// Depth-first, preorder search from b for the box whose Field is f; it returns the first
		/// match, or null when no box in the subtree holds f.
		/// </summary>
		private static IBox GetBox(IBox b, IField f)
		{
			if (b.Field == f)
			{
				return b;
			}
			else
			{
				foreach (IBox child in b.Children)
				{
					IBox output = GetBox(child, f);
					if (output != null)
						return output;
				}
				return null;
			}
		}

		public IBox ContainingBox
		{
			get
			{
				// Only the root box of the first section form is searched, so a field placed only
				// on other forms gives null.
				return GetBox(this.SectionConfiguration.SectionForms[0].RootBox, this);
			}
		}

		#region IField Members

		/// <summary>
		/// Releases the tag when it is disposable, as well as the listeners collection; reading Tag
		/// afterwards loads a new add-in, because mTag is null.
		/// </summary>
		public void Dispose()
		{
			if (mTag != null && mTag is IDisposable)
			{
				((IDisposable)mTag).Dispose();
			}
			mTag = null;
			if (mFieldListeners != null)
			{
				mFieldListeners.Dispose();
				mFieldListeners = null;
			}
			GC.SuppressFinalize(this);
		}

		#region Events

		public event EventHandler<SectionCellHandledEventArgs> DoubleClick;

		public event EventHandler<SectionCellEventArgs> EnterFocus;

		public event EventHandler<SectionCellEventArgs> ExitFocus;

		public event EventHandler<SectionCellEventArgs> Hide;

		public event EventHandler<FieldNavigatingEventArgs> Navigating;
		public event EventHandler<FieldNavigatedEventArgs> Navigated;

		public event EventHandler<SectionCellEventArgs> Resize;

		public event EventHandler<SectionCellQuestionEventArgs> SectionCellEditEnabled;

		public event EventHandler<SectionCellObjectChangedEventArgs> SectionCellObjectChanged;

		public event EventHandler<SectionCellObjectChangingEventArgs> SectionCellObjectChanging;

		public event EventHandler<SectionCellEventArgs> Show;

		#endregion

		public IAddinHosts FieldListeners
		{
			get
			{
				// Built once from the saved node list; the list is then cleared and later reads
				// reuse the same collection.
				if (mFieldListeners == null)
				{
					mFieldListeners = new ENCFieldListeners(this, mFieldListenerNodeList);
					mFieldListenerNodeList = null;
				}
				return mFieldListeners;
			}
		}


		internal ENCFieldType FieldType
		{
			get
			{
				if (mFieldType == null)
				{
					// Resolved by key only when the constructor stored just a key.
					mFieldType = ((ENCConnection)base.Connection).FieldTypes[this.mFieldTypeKey];
				}
				return mFieldType;
			}
		}

		public ISectionConfiguration SectionConfiguration
		{
			get { return sectionConfiguration; }
		}

		ICollection IAddinHostContainer.Collection
		{
			get { return ((IAddinHostContainer)this.sectionConfiguration).Collection; }
		}

		public IENField Tag
		{
			get
			{
				if (mTag == null)
				{
					// Loads the add-in with no XML; a failure is reported through
					// ErrorReport.Write and the property returns null, so the next read tries
					// again.
					try
					{
						mTag = ((ENCConnection)((IAddinHostContainer)this.sectionConfiguration).Collection.Connection).LoadFieldAddin(this, FieldType.FieldTypeName, (XmlElement)null);
					}
					catch(Exception ex)
					{
						ErrorReport.Write(ex, string.Format("Error Getting Tag for {0}", this.Description()), Connection);
					}
				}
				return mTag;
			}
		}

		IENAddin IAddinHost.Tag
		{
			get
			{
				return this.Tag;
			}
		}
		
		protected override string DescriptionNoun
		{
			get { return "field"; }
		}

		protected override string NodeName
		{
			get { return "field"; }
		}

		protected override string TitleNoun
		{
			get { return "Field"; }
		}

		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement fi = base.AppendData(rootNode, depth);
			XmlElement ft = (XmlElement)fi.AppendChild(rootNode.OwnerDocument.CreateElement("fieldType"));
			// Export writes the field type by name and every other depth writes it by key; the
			// save depth also leaves out the tag and the listeners, which are written for every
			// other depth.
			if (depth == "export")
			{
				ft.SetAttribute("name", this.FieldType.Name);
			}
			else
			{
				ft.SetAttribute("key", this.FieldType.Key.ToString());
			}
			if (depth != "save")
			{
				if (this.Tag != null)
					((IENObject)this.Tag).AppendData(fi, depth);
				foreach (IAddinHost listener in this.FieldListeners)
				{
					((IENObject)listener).AppendData(fi, depth);
				}
			}
			return fi;
		}

		/// <summary>
		/// Maps a child type name to the related object; an unknown name throws ResolveException.
		/// </summary>
		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			switch (toType)
			{
				case "fieldListener":
					return this.FieldListeners.Resolve(toType, whoseNode);
				case "fieldType":
					return this.FieldType;
				case "sectionType":
					return this.SectionConfiguration;
				case "tag":
					return this.Tag;
				default:
					throw new ResolveException(toType, (IENContainer)this);
			}
		}

		public void ShowPath(ICollectionView collectionView, string path, IENContentObject source)
		{
			// Navigating handlers may cancel the navigation or replace the path, and the possibly
			// changed path is the one shown.
			FieldNavigatingEventArgs args = new FieldNavigatingEventArgs(collectionView, path, source);
			this.OnNavigating(args);
			if (args.Cancel)
			{
				return;
			}
			path = args.Path;
			bool wasUsingWaitCursor = ENCConnection.UseWaitCursor;
			try
			{
				ENCConnection.UseWaitCursor = true;
				// Pumps pending messages so that the wait cursor appears before the path is shown.
				Application.DoEvents();
				collectionView.ShowPath(path, false);
				// Navigated is raised only when ShowPath did not throw; errors are shown to the
				// user, and the earlier wait cursor setting is restored in every case.
				this.OnNavigated(new FieldNavigatedEventArgs(collectionView, path, source));
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Hyperlinking", this.Connection);
			}
			finally
			{
				ENCConnection.UseWaitCursor = wasUsingWaitCursor;
			}
		}

		#endregion

		#region IManagedObject Members

		System.Windows.Forms.UserControl LanveTec.Controls.IManagedObject.CreateControl()
		{
			FieldCtl ctl = new FieldCtl();
			ctl.Initialize(this);
			return ctl;
		}

		string LanveTec.Controls.IManagedObject.TitleDescription
		{
			get { return ((IENObject)this).Description(DescriptionUsages.Title); }
		}

		string LanveTec.Controls.IManagedObject.Description
		{
			get { return ((IENObject)this).Description(DescriptionUsages.Context); }
		}

		bool LanveTec.Controls.IManagedObject.IsDeleteVisible
		{
			get { return false; }
		}

		bool LanveTec.Controls.IManagedObject.IsRenameVisible
		{
			get { return true; }
		}

		bool LanveTec.Controls.IManagedObject.IsPropertiesVisible
		{
			get { return true; }
		}

		void LanveTec.Controls.IManagedObject.Delete()
		{
		}

		void LanveTec.Controls.IManagedObject.Rename(string newName)
		{
			try
			{
				// A KeyNotFoundException means the name is free, and finding this field itself is
				// allowed, so renaming to the current name passes.
				IField test = this.SectionConfiguration.Fields[newName];
				if (test != this)
					throw new ArgumentException("the name \"" + newName + "\" is already used in " + ((IENObject)this.SectionConfiguration).Description());
			}
			catch (KeyNotFoundException) { }
			string oldName = this.Name;
			this.Name = newName;
			try
			{
				Save();
			}
			catch (Exception ex)
			{
				// The old name is put back when saving fails, so the in-memory name matches the
				// server.
				this.Name = oldName;
				throw ex;
			}
		}

		void LanveTec.Controls.IManagedObject.Move(int delta)
		{
		}

		#endregion

		#region IManagedContainer Members

		IEnumerable<LanveTec.Controls.IManagedCollection> LanveTec.Controls.IManagedContainer.GetManagedLists()
		{
			List<IManagedCollection> result = new List<IManagedCollection>();
			// The listeners collection is the only managed child list.
			result.Add((IManagedCollection)this.FieldListeners);
			return result;
		}

		#endregion

		#region Section cell events

		public bool ProcessDoubleClick(object sender, ISectionCell sectionCell)
		{
			SectionCellHandledEventArgs args = new SectionCellHandledEventArgs(sectionCell);
			OnDoubleClick(sender, args);
			// True when any DoubleClick handler set Handled.
			return args.Handled;
		}

		internal void OnDoubleClick(object sender, SectionCellHandledEventArgs e)
		{
			if (this.DoubleClick != null)
				this.DoubleClick(sender, e);
		}

		internal void OnEnterFocus(object sender, SectionCellEventArgs e)
		{
			if (this.EnterFocus != null)
				this.EnterFocus(sender, e);
		}

		internal void OnExitFocus(object sender, SectionCellEventArgs e)
		{
			if (this.ExitFocus != null)
				this.ExitFocus(sender, e);
		}

		internal void OnHide(object sender, SectionCellEventArgs e)
		{
			if (this.Hide != null)
				this.Hide(sender, e);
		}

		/// <summary>
		/// Navigation and object-change events use this field as sender, while the cell events pass
		/// on the caller's sender.
		/// </summary>
		internal void OnNavigating(FieldNavigatingEventArgs e)
		{
			if (this.Navigating != null)
				this.Navigating(this, e);
		}
		internal void OnNavigated(FieldNavigatedEventArgs e)
		{
			if (this.Navigated != null)
				this.Navigated(this, e);
		}

		internal void OnResize(object sender, SectionCellEventArgs e)
		{
			if (this.Resize != null)
				this.Resize(sender, e);
		}

		internal void OnSectionCellEditEnabled(SectionCellQuestionEventArgs e)
		{
			if (this.SectionCellEditEnabled != null)
				this.SectionCellEditEnabled(this, e);
		}

		internal void OnSectionCellObjectChanged(SectionCellObjectChangedEventArgs e)
		{
			if (this.SectionCellObjectChanged != null)
				this.SectionCellObjectChanged(this, e);
		}

		internal void OnSectionCellObjectChanging(SectionCellObjectChangingEventArgs e)
		{
			if (this.SectionCellObjectChanging != null)
				this.SectionCellObjectChanging(this, e);
		}

		internal void OnShow(object sender, SectionCellEventArgs e)
		{
			if (this.Show != null)
				this.Show(sender, e);
		}

		#endregion
	}
}
