/*
 * Represents one section type in the client's configuration: it wraps the section type's
 * collection XML, keeps its icon, and owns its fields, forms, form tools, commands and section
 * listeners. Each of those child collections is built lazily from an XML node list captured in the
 * constructor. The node list is then dropped. AppendData writes the section type and its children
 * back to XML, and Resolve routes typed lookups to the matching child collection. The section
 * lifecycle events are raised through the On* methods. The "Enabled" raisers and the
 * content-changed raiser first make a one-time pass that checks add-in tags on every child host
 * collection.
 */
using LanveTec.Controls;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	
	internal sealed class ENCSectionType : ENCCollection, ISectionType, IConfigurationCollection, IManagedContainer, IManagedObject, IENCConfigurationObject, IENCollectionObject, IENCSectionConfiguration, ISectionConfiguration, IAddinHostContainer
	{
		#region Private Fields
		private ENCFields mFields;
		private ENCSectionForms mForms;
		private ENCFormTools mFormTools;
		private ENCSectionListeners mSectionListeners;
		private ENCCommands mCommands;
		/// <summary>
		/// Each node list is kept only until its property first builds the collection, then set to
		/// null.
		/// </summary>
		private XmlNodeList mCommandNodeList = null;
		private XmlNodeList mFieldNodeList = null;
		private XmlNodeList mFormNodeList = null;
		private XmlNodeList mSectionListenerNodeList = null;
		private XmlNodeList mFormToolNodeList = null;
		/// <summary>
		/// Becomes true at the end of a successful CheckAddinGuests pass, so the tag check runs at
		/// most once per instance.
		/// </summary>
		private bool checkedAddinGuests;
		string encodedIcon = "";
		#endregion
		#region Constructor
		/// <summary>
		/// Accepts either a sectionType element with a collection child or a collection element
		/// with a sectionType child; the base always receives the collection element.
		/// </summary>
		internal ENCSectionType(ENCConnection connection, XmlElement newData) : base(connection, newData.LocalName == "sectionType"? (XmlElement)newData.SelectSingleNode("collection") :newData)
		{
			if (newData.LocalName == "collection")
				newData = (XmlElement)newData.SelectSingleNode("sectionType");

			// A missing icon element leaves the icon as an empty string.
			if (newData.SelectSingleNode("icon") != null)
				encodedIcon = newData.SelectSingleNode("icon").InnerText;
			else 
				encodedIcon = "";
			mFieldNodeList = newData.SelectNodes("field");
			mCommandNodeList = newData.SelectNodes("command");
			mFormNodeList = newData.SelectNodes("form");
			mSectionListenerNodeList = newData.SelectNodes("sectionListener");
			mFormToolNodeList = newData.SelectNodes("formTool");
		}
		#endregion
		#region Public Properties

		/// <summary>
		/// After Dispose clears the collection, its node list is already gone, so a later read
		/// builds an empty collection.
		/// </summary>
		public IAddinHosts SectionListeners 
		{ 
		get 
		{
				if (mSectionListeners == null) 
				{
					if (mSectionListenerNodeList != null) 
					{
						mSectionListeners = new ENCSectionListeners(Connection, this, mSectionListenerNodeList);
						mSectionListenerNodeList = null;
					}
					else 
						mSectionListeners = new ENCSectionListeners(Connection, this);
				}
				return mSectionListeners;
		}
		}

		public IFields Fields 
		{ 
		get 
		{
				if (this.mFields == null)
				{

					if (this.mFieldNodeList != null) 
					{
						this.mFields = new ENCFields((ENCConnection) this.Connection, this, this.mFieldNodeList);
						this.mFieldNodeList = null;
					}
					else 
						this.mFields = new ENCFields((ENCConnection) this.Connection, this, null);
				}
				return this.mFields; 
		}
		}

		public ISectionForms SectionForms { 
			get 
			{
				if (this.mForms == null) 
				{
					if (this.mFormNodeList != null) 
					{
						this.mForms = new ENCSectionForms((ENCConnection) this.Connection, this, this.mFormNodeList);
						this.mFormNodeList = null;
					}
					else
						this.mForms = new ENCSectionForms((ENCConnection) this.Connection, this, null);
				}
				return this.mForms;
			}
		}
		public string EncodedIcon 
		{ 
			get { return this.encodedIcon; }
		}
		#region IENCSectionConfiguration Members

		/// <summary>
		/// Saves only when the value differs, so setting the same icon issues no save command.
		/// </summary>
		void IENCSectionConfiguration.SetEncodedIcon(string value) 
		{
			if (this.encodedIcon != value)
			{
				this.encodedIcon = value;
				SaveConfigurationObject(this, "Update icon for " + Description());
			}
		}

		#endregion
		#region ISectionConfiguration Members

		/// <summary>
		/// An export reference uses the name, which stays meaningful outside this connection; every
		/// other depth uses the key.
		/// </summary>
		void ISectionConfiguration.AppendReference(XmlElement rootNode, string depth) 
		{
			XmlElement newNode = (XmlElement) rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("sectionType"));
			if (depth == "export") 
				newNode.SetAttribute("name", Name);
			else 
				newNode.SetAttribute("key", Key.ToString());
		}

		public ISection DefaultData 
		{
			get
			{
				return ((IOrderedObjectCollection<ISection>)SectionSet)[0];
			}
		}

		#endregion

		#endregion
		#region IAddinHostContainer Members

		/// <summary>
		/// Listener collections cast this to ENCCollection to append version commands and
		/// configuration versions.
		/// </summary>
		ICollection IAddinHostContainer.Collection 
		{
			get
			{
				return this;
			}
		}

		#endregion
		#region Internal Methods

		/// <summary>
		/// Throws FrameworkException only when another section type already has the name; reusing
		/// this type's own name passes.
		/// </summary>
		protected internal override void CheckNewName(string newName)
		{
			base.CheckNewName(newName);
			if (Connection.SectionTypes.ContainsName(newName))
			{
				ISectionType sectionType = Connection.SectionTypes[newName];
				if (sectionType != null && sectionType != this)
				{
					throw new FrameworkException("the name \"" + newName + "\" is already is use as the name of a different section type");
				}
			}
		}

		/// <summary>
		/// After the base rename, the section types registry is told about the new name so lookups
		/// by name find this type.
		/// </summary>
		public override void Rename(string newName)
		{
			base.Rename (newName);
			((ENCSectionTypes) Connection.SectionTypes).OnSetName(this);
		}

		/// <summary>
		/// After the base delete, the entry is removed from the section types registry by key.
		/// </summary>
		protected internal override void DoDelete()
		{
			base.DoDelete ();
			((ENCSectionTypes) Connection.SectionTypes).Remove(Key);
		}
		#endregion
		#region ENNamedObject Overrides

		public override bool CanAddReference(ICollection target)
		{
			return false;
		}

		public override bool CanDuplicateOriginal(ICollection source, bool isTemplate)
		{
			return false;
		}

		#endregion
		#region IENCCollectionObject Overrides
		public override bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public override bool IsAuditable
		{
			get
			{
				return true;
			}
		}

		public override IState State
		{
			get
			{
				return null;
			}
		}

		public override ICollectionType CollectionType
		{
			get
			{
				return null;
			}
		}

		public override bool CanRenameSection(ISection section)
		{
			return false;
		}

		public override string ContainerTypeName
		{
			get
			{
				return "Section Type";
			}
		}

		public override IInbox Inbox
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Dispatches on the XML type name. For example, "field" goes to the Fields collection's
		/// resolver, and "sectionSetView" returns SectionSet itself. Unknown types fall back to the
		/// base resolver.
		/// </summary>
		public override IENObject Resolve(string toType, XmlNode whoseNode) {
			switch (toType) {
				case "collection": return SectionSet.Collection;
				case "command":
					return ((ENCCommands) this.Commands).Resolve(toType, whoseNode);
				case "field":
					return ((ENCFields) this.Fields).Resolve(toType, whoseNode);
				case "form":
					return this.SectionForms.Resolve(toType, whoseNode);
				case "formTool":
					return ((ENCFormTools) this.FormTools).Resolve(toType, whoseNode);
				case "section":
					return base.Resolve(toType, whoseNode);
				case "sectionListener":
					return ((ENCSectionListeners) this.SectionListeners).Resolve(toType, whoseNode);
                case "sectionSetView": return SectionSet; 
				default: return base.Resolve(toType, whoseNode);
			}
		}

		#region Collection Addins
		public override string Description()
		{
			return "section type \"" + Name + "\"";
		}
		public override string Description(DescriptionUsages flags)
		{
			if ((flags & DescriptionUsages.Qualified) != 0)
			{
				return "Section Type \"" + Name + "\"";
			}
			return this.Description();
		}
		/// <summary>
		/// For "referenceTarget", "transitionTypeGrants" and "saveCollection", only the base data
		/// is written, with no sectionType element. Every other depth writes a sectionType element
		/// with the icon. "save" stops there. Any depth but "export" adds the key. Then come
		/// listeners, fields, forms, commands and form tools, in that order.
		/// </summary>
		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			if (depth == "referenceTarget" ||
				depth == "transitionTypeGrants" ||
				depth == "saveCollection") {
				return base.AppendData (rootNode, depth);
			}
			XmlElement dataNode = (XmlElement) rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("sectionType"));
			dataNode.AppendChild(rootNode.OwnerDocument.CreateElement("icon")).InnerText = this.EncodedIcon;

			if (depth == "save") 
				return dataNode;
			if (depth != "export") 
				dataNode.SetAttribute("key", Key.ToString());

			// A child that fails to serialize is logged and skipped, so the remaining children are
			// still written.
			foreach (ENCSectionListener sectionListener in SectionListeners)
			{
				try 
				{
					sectionListener.AppendData(dataNode, depth);
				} 
				catch(Exception exc) 
				{
					Connection.WriteLogStream ("Error: " + exc.Message);
				}
			}
			foreach (ENCField field in Fields)
			{
				try 
				{
					field.AppendData(dataNode, depth);
				} 
				catch(Exception exc) 
				{
					Connection.WriteLogStream ("Error: " + exc.Message);
				}
			}

			foreach (ENCSectionForm form in SectionForms)
			{
				try 
				{
					form.AppendData(dataNode, depth);
				} 
				catch(Exception exc) 
				{
					Connection.WriteLogStream ("Error: " + exc.Message);
				}
			}
            
			foreach (ICommand command in Commands)
			{
				try 
				{
					command.AppendData(dataNode, depth);
				} 
				catch(Exception exc) 
				{
					Connection.WriteLogStream ("Error: " + exc.Message);
				}
			}
			foreach (IFormTool formTool in FormTools)
			{
				try 
				{
					formTool.AppendData(dataNode, depth);
				} 
				catch(Exception exc) 
				{
					Connection.WriteLogStream ("Error: " + exc.Message);
				}
			}

			// Only "initialize" and "startup" nest the base collection data inside the sectionType
			// element. "startup" also records the highest action key.
			if (depth == "initialize" || depth == "startup")
				base.AppendData(dataNode, depth);
			if (depth == "startup")
				dataNode.SetAttribute("lastActionKey", MaxActionKey.ToString());
			return dataNode;
		}
		/// <summary>
		/// isPersistent is not used; the path always identifies the section type by key.
		/// </summary>
		public override XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement newNode = (XmlElement) rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("sectionType"));
			newNode.SetAttribute("key", Key.ToString());
			return newNode;
		}

		public override IAddinHosts HostFormTools
		{
			get
			{
				return null;
			}
		}

		public IAddinHosts FormTools 
		{ 
		get 
		{
				if (mFormTools == null) 
				{
					if (mFormToolNodeList != null) 
					{
						mFormTools = new ENCFormTools(Connection, this, mFormToolNodeList);
						mFormToolNodeList = null;
					}
					else 
						mFormTools = new ENCFormTools(Connection, this);
				}
				return mFormTools;
		}
		}

		public IAddinHosts Commands 
		{ 
			get 
			{
				if (mCommands == null) 
				{
					if (mCommandNodeList != null) 
					{
						mCommands = new ENCCommands(Connection, this, mCommandNodeList);
						mCommandNodeList = null;
					}
					else 
						mCommands = new ENCCommands(Connection, this);
				}
				return mCommands;
			}
		}
		public override bool CanAddDefaultSection()
		{
			return false;
		}
		#endregion
		#endregion

		#region IManagedContainer Members

		/// <summary>
		/// Returns fields, commands, form tools and section listeners in that order; section forms
		/// are not listed. Each collection must implement IManagedCollection, or the cast throws.
		/// </summary>
		IEnumerable<LanveTec.Controls.IManagedCollection> IManagedContainer.GetManagedLists()
		{
			List<IManagedCollection> result = new List<IManagedCollection>();
			result.Add((IManagedCollection)Fields);
			result.Add((IManagedCollection)Commands);
			result.Add((IManagedCollection)FormTools);
			result.Add((IManagedCollection)SectionListeners);
			return result;
		}

		#endregion

		#region IManagedObject Members

		/// <summary>
		/// The returned control is already initialized with this section type.
		/// </summary>
		UserControl LanveTec.Controls.IManagedObject.CreateControl()
		{
			SectionTypeCtl control = new SectionTypeCtl();
			control.Initialize(this);
			return control;
		}

		string LanveTec.Controls.IManagedObject.TitleDescription
		{
			get { return Description(DescriptionUsages.Qualified); }
		}

		string LanveTec.Controls.IManagedObject.Description
		{
			get { return Description(); }
		}

		/// <summary>
		/// Delete, rename and properties are hidden in the management UI, and the matching
		/// IManagedObject methods below do nothing.
		/// </summary>
		bool LanveTec.Controls.IManagedObject.IsDeleteVisible
		{
			get { return false; }
		}

		bool LanveTec.Controls.IManagedObject.IsRenameVisible
		{
			get { return false; }
		}

		bool LanveTec.Controls.IManagedObject.IsPropertiesVisible
		{
			get { return false; }
		}

		void LanveTec.Controls.IManagedObject.Delete()
		{

		}

		void LanveTec.Controls.IManagedObject.Rename(string newName)
		{

		}

		void LanveTec.Controls.IManagedObject.Move(int delta)
		{

		}

		#endregion

		#region IAddinHost Members

		/// <summary>
		/// Checks tags on the section listeners and fields, then the commands and form tools. For
		/// each field, command and form tool it also checks the nested listener collection. The
		/// flag is set only at the end, so an exception leaves it false and the whole pass runs
		/// again next time.
		/// </summary>
		internal void CheckAddinGuests()
		{
			if (!this.checkedAddinGuests)
			{
				((ENCAddinHosts)this.SectionListeners).CheckTags();
				foreach(IField field in this.Fields)
				{
					((ENCAddinHosts)field.FieldListeners).CheckTags();
				}

				((ENCAddinHosts)this.Commands).CheckTags();
				// Each entry in Commands is cast to ENCTool to reach its command listeners.
				foreach(ENCTool command in this.Commands)
				{
					((ENCAddinHosts)command.CommandListeners).CheckTags();
				}
				((ENCAddinHosts)this.FormTools).CheckTags();
				foreach(ENCTool commandTool in this.FormTools)
				{						
					((ENCAddinHosts)commandTool.CommandListeners).CheckTags();
				}

				this.checkedAddinGuests = true;
			}
		}
		#endregion		
		#region ISectionType Events

		public event EventHandler<SectionAddEnabledEventArgs> SectionAddEnabled;
		public event EventHandler<SectionAddingEventArgs> SectionAdding;
		public event EventHandler<SectionAddedEventArgs> SectionAdded;
		public event EventHandler<SectionQuestionEventArgs> SectionDeleteEnabled;
		public event EventHandler<SectionCancelEventArgs> SectionDeleting;
		public event EventHandler<SectionEventArgs> SectionDeleted;
		public event EventHandler<SectionDuplicateEnabledEventArgs> SectionDuplicateEnabled;
		public event EventHandler<SectionDuplicatingEventArgs> SectionDuplicating;
		public event EventHandler<SectionDuplicatedEventArgs> SectionDuplicated;
		public event EventHandler<SectionMoveEnabledEventArgs> SectionMoveEnabled;
		public event EventHandler<SectionMovingEventArgs> SectionMoving;
		public event EventHandler<SectionEventArgs> SectionMoved;
		public event EventHandler<SectionQuestionEventArgs> SectionRenameEnabled;
		public event EventHandler<SectionRenamingEventArgs> SectionRenaming;
		public event EventHandler<SectionEventArgs> SectionRenamed;
		public event EventHandler<ContentChangedEventArgs> ContentChanged;
		#endregion
		#region ISectionType Event Raisers
		/// <summary>
		/// The tag check runs before any handler answers the question. The same holds for the
		/// delete, duplicate, move and rename "Enabled" raisers.
		/// </summary>
		internal void OnAddSectionEnabled(SectionAddEnabledEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.SectionAddEnabled != null)
			{
				this.SectionAddEnabled(this, e);
			}
		}

		/// <summary>
		/// The -ing and -ed raisers skip the tag check and only invoke handlers when some are
		/// attached.
		/// </summary>
		internal void OnAddingSection(SectionAddingEventArgs e)
		{
			if (this.SectionAdding != null)
			{
				this.SectionAdding(this, e);
			}
		}

		internal void OnAddedSection(SectionAddedEventArgs e)
		{
			if (this.SectionAdded != null)
			{
				this.SectionAdded(this, e);
			}
		}

		internal void OnDeleteSectionEnabled(SectionQuestionEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.SectionDeleteEnabled != null)
			{
				this.SectionDeleteEnabled(this, e);
			}
		}

		internal void OnSectionDeleting(SectionCancelEventArgs e)
		{
			if (this.SectionDeleting != null)
			{
				this.SectionDeleting(this, e);
			}
		}

		internal void OnDeletedSection(SectionEventArgs e)
		{
			if (this.SectionDeleted != null)
			{
				this.SectionDeleted(this, e);
			}
		}

		internal void OnDuplicateSectionEnabled(SectionDuplicateEnabledEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.SectionDuplicateEnabled != null)
			{
				this.SectionDuplicateEnabled(this, e);
			}
		}

		internal void OnDuplicatingSection(SectionDuplicatingEventArgs e)
		{
			if (this.SectionDuplicating != null)
			{
				this.SectionDuplicating(this, e);
			}
		}

		internal void OnDuplicatedSection(SectionDuplicatedEventArgs e)
		{
			if (this.SectionDuplicated != null)
			{
				this.SectionDuplicated(this, e);
			}
		}

		internal void OnMoveSectionEnabled(SectionMoveEnabledEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.SectionMoveEnabled != null)
			{
				this.SectionMoveEnabled(this, e);
			}
		}

		internal void OnMovingSection(SectionMovingEventArgs e)
		{
			if (this.SectionMoving != null)
			{
				this.SectionMoving(this, e);
			}
		}

		internal void OnMovedSection(SectionEventArgs e)
		{
			if (this.SectionMoved != null)
			{
				this.SectionMoved(this, e);
			}
		}

		internal void OnRenameSectionEnabled(SectionQuestionEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.SectionRenameEnabled != null)
			{
				this.SectionRenameEnabled(this, e);
			}
		}

		internal void OnRenamingSection(SectionRenamingEventArgs e)
		{
			if (this.SectionRenaming != null)
			{
				this.SectionRenaming(this, e);
			}
		}

		internal void OnRenamedSection(SectionEventArgs e)
		{
			if (this.SectionRenamed != null)
			{
				this.SectionRenamed(this, e);
			}
		}

		/// <summary>
		/// The incoming sender is ignored; handlers always receive this section type as the sender.
		/// </summary>
		internal void OnContentChanged(object sender, ContentChangedEventArgs e)
		{
			this.CheckAddinGuests();
			if(this.ContentChanged != null)
			{
				this.ContentChanged(this, e);
			}
		}

		#endregion

		#region IENCConfigurationObject Members

		/// <summary>
		/// Saving delegates to the shared XmlCommand helper.
		/// </summary>
		void LanveTec.ENFramework.Client.IENCConfigurationObject.AppendSaveCommand(System.Xml.XmlDocument doc)
		{
			XmlCommand.AppendSaveCommand(this, doc);
		}

		#endregion

		#region IENCollectionObject Members

		/// <summary>
		/// Nothing is done with the save result for a section type.
		/// </summary>
		void LanveTec.ENFramework.Client.IENCollectionObject.OnSaved(System.Xml.XmlElement resultParent)
		{

		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// The base is disposed first, then each child collection that has been built is disposed
		/// and cleared. Collections never read are skipped because they are still null.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if(this.mFields != null)
			{
				this.mFields.Dispose();
				this.mFields = null;
			}

			if(this.mFormTools != null)
			{
				this.mFormTools.Dispose();
				this.mFormTools = null;
			}
			
			if(this.mCommands != null)
			{
				this.mCommands.Dispose();
				this.mCommands = null;
			}
			
			if(this.mSectionListeners != null)
			{
				this.mSectionListeners.Dispose();
				this.mSectionListeners = null;
			}

			if(this.mForms != null)
			{
				this.mForms.Dispose();
				this.mForms = null;
			}
		}
		#endregion
	}
}
