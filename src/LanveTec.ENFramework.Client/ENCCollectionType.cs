using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Runtime.Remoting;
using System.ComponentModel;
using System.Windows.Forms;
using LanveTec.ENFramework;
using LanveTec.Controls;
#if DESIGN
namespace LanveTec.ENFramework.Design
#else
namespace LanveTec.ENFramework.Client
#endif
{
	public sealed class ENCCollectionType : ENCCollection, ICollectionType, IConfigurationCollection, LanveTec.Controls.IManagedContainer, LanveTec.Controls.IManagedObject, IENCConfigurationObject, IAddinHostContainer
	{
		private string mPluralName = null;
		private string mIconName = null;
		private string mExpandedIconName = null;

		private bool mCanContainCollectionTypes = false;
		private bool mCanContainSectionTypes = false;
		private bool mCanContainCollectionTypeReferences = false;
		private bool mCanContainSectionTypeReferences = false;
		private bool mIsAuditableType = true;
		private bool isOwnerFullControl = false;
		private ENCCollectionContentTypes mContentTypes = null;
		private ENCCollectionContentTypes mReferenceTypes = null;
		private ENCCollectionListeners mCollectionListeners = null;
		private ENCCommands mCommands = null;
		private ENCFormTools mFormTools = null;
		private ENCStates mStates = null;
		private XmlNodeList mCollectionListenerNodeList = null;
		private XmlNodeList mCommandNodeList = null;
		private XmlNodeList mFormToolNodeList = null;
		private XmlNodeList mContentTypeNodeList = null;
		private XmlNodeList mReferenceTypeNodeList = null;
		private XmlNodeList mStateNodeList = null;
		private bool savedConfiguration = true;
		private bool addinGuestsChecked = false;

		#region handlers

		/// <summary>
		/// This event is raised when CanAddSectionToCollection is called.
		/// </summary>
		public event EventHandler<SectionAddQuestionEventArgs> SectionCheckAdd;
		/// <summary>
		/// This event is raised when CanAddCollection is called.
		/// </summary>
		public event EventHandler<CollectionAddEnabledEventArgs> CollectionAddEnabled;
		/// <summary>
		/// This event is raised after a collection has been added
		/// to the collection.
		/// </summary>
		public event EventHandler<CollectionAddedEventArgs> CollectionAddedChild;
		/// <summary>
		/// This event is raised after a collection has been added to
		/// the collection.
		/// </summary>
		public event EventHandler<CollectionAddedEventArgs> CollectionAdded;
		/// <summary>
		/// This event is raised after a privilege has been added to the collection.
		/// </summary>
		public event EventHandler<PrivilegeEventArgs> PrivilegeAdded;
		/// <summary>
		/// This event is raised after a reference has been added to the collection.
		/// </summary>
		public event EventHandler<ReferenceAddedEventArgs> ReferenceAdded;
		/// <summary>
		/// This event is raised before a collection object is added to
		/// the collection.
		/// </summary>
		public event EventHandler<CollectionAddingEventArgs> CollectionAddingChild;
		/// <summary>
		/// This event is raised before a collection is added to the 
		/// collection.
		/// </summary>
		public event EventHandler<CollectionAddingEventArgs> CollectionAdding;
		/// <summary>
		/// This event is raised before a reference is added to the collection.
		/// </summary>
		public event EventHandler<ReferenceAddingEventArgs> ReferenceAdding;
		/// <summary>
		/// This event is raised when CanAddReference is called.
		/// </summary>
		public event EventHandler<ReferenceAddEnabledEventArgs> ReferenceAddEnabled;
		/// <summary>
		/// This event is raised after a collection is annotated as an archive.
		/// </summary>
		public event EventHandler<CollectionAnnotatedEventArgs> CollectionAnnotated;
		/// <summary>
		/// This event is raised before a collection is annotated as an archive.
		/// </summary>
		public event EventHandler<CollectionAnnotatingEventArgs> CollectionAnnotating;
		/// <summary>
		/// This event is raised when a privilege of the collection is changed.
		/// </summary>
		public event EventHandler<PrivilegeEventArgs> PrivilegeChanged;
		/// <summary>
		/// This event is raised after the collection have been deleted.
		/// </summary>
		public event EventHandler<CollectionEventArgs> CollectionDeleted;
		/// <summary>
		/// This event is raised when CanDeleteCollection is called.
		/// </summary>
		public event EventHandler<CollectionQuestionEventArgs> CollectionDeleteEnabled;
		/// <summary>
		/// This event is raised before the collection is deleted.
		/// </summary>
		public event EventHandler<CollectionCancelEventArgs> CollectionDeleting;
		/// <summary>
		/// This event is raised after a privilege has been deleted from the collection.
		/// </summary>
		public event EventHandler<PrivilegeEventArgs> PrivilegeDeleted;

		/// <summary>
		/// This event is raised after a reference have been deleted.
		/// </summary>
		public event EventHandler<ReferenceEventArgs> ReferenceDeleted;

		/// <summary>
		/// This event is raised when CanDeleteReference is called.
		/// </summary>
		public event EventHandler<ReferenceQuestionEventArgs> ReferenceDeleteEnabled;
		/// <summary>
		/// This event is raised before the reference is deleted.
		/// </summary>
		public event EventHandler<ReferenceCancelEventArgs> ReferenceDeleting;
		/// <summary>
		/// This event is raised when CanDuplicateCollection is called.
		/// </summary>
		public event EventHandler<CollectionDuplicateEnabledEventArgs> CollectionDuplicateEnabled;
		/// <summary>
		/// This event is raised after the collection have been duplicated.
		/// </summary>
		public event EventHandler<CollectionDuplicatedEventArgs> CollectionDuplicated;
		/// <summary>
		/// This event is raised before the collection is duplicated.
		/// </summary>
		public event EventHandler<CollectionDuplicatingEventArgs> CollectionDuplicating;
		/// <summary>
		/// This event is raised when CanMoveReference is called.
		/// </summary>
		public event EventHandler<ReferenceMoveEnabledEventArgs> ReferenceMoveEnabled;

		/// <summary>
		/// This event is raised when CanMoveChildReference is called.
		/// </summary>
		public event EventHandler<ReferenceMoveEnabledEventArgs> ChildReferenceMoveEnabled;

		/// <summary>
		/// This event is raised after the reference have been moved.
		/// </summary>
		public event EventHandler<ReferenceEventArgs> ReferenceMoved;

		/// <summary>
		/// This event is raised before the reference is moved.
		/// </summary>
		public event EventHandler<ReferenceMovingEventArgs> ReferenceMoving;

		/// <summary>
		/// This event is raised when CanMoveInReference is called.
		/// </summary>
		public event EventHandler<ReferenceMoveInEnabledEventArgs> ReferenceMoveInEnabled;
		/// <summary>
		/// This event is raised after the reference have been moved in.
		/// </summary>
		public event EventHandler<ReferenceMovedInEventArgs> ReferenceMovedIn;
		/// <summary>
		/// This event is raised before the reference is moved.
		/// </summary>
		public event EventHandler<ReferenceMovingInEventArgs> ReferenceMovingIn;
		/// <summary>
		/// This event is raised when CanRenameReference is called.
		/// </summary>
		public event EventHandler<ReferenceQuestionEventArgs> ReferenceRenameEnabled;

		/// <summary>
		/// This event is raised after the reference have been renamed.
		/// </summary>
		public event EventHandler<ReferenceEventArgs> ReferenceRenamed;

		/// <summary>
		/// This event is raised after a child reference have been renamed.
		/// </summary>
		public event EventHandler<ReferenceEventArgs> ChildReferenceRenamed;

		/// <summary>
		/// This event is raised before the reference is Renameed.
		/// </summary>
		public event EventHandler<ReferenceRenamingEventArgs> ReferenceRenaming;
		/// <summary>
		/// This event is raised when CanSave is called.
		/// </summary>
		public event EventHandler<CollectionSavingEventArgs> CollectionSaving;
		/// <summary>
		/// This event is raised when the children of the collection 
		/// are fetched (i.e. after ListChildren has been called).
		/// </summary>
		public event EventHandler<ReferenceListEventArgs> CollectionChildrenListing;
		#endregion handlers

		internal ENCCollectionType(ENCConnection connection, XmlElement contents) : base(connection, contents)
		{
			XmlElement theContent = (XmlElement)contents.SelectSingleNode("collectionType");
			
			if(theContent.HasAttribute("pluralName")) 
			{
				this.mPluralName = theContent.GetAttribute("pluralName");
			}

			if(theContent.HasAttribute("expandedIconName")) 
			{
				this.mExpandedIconName = theContent.GetAttribute("expandedIconName");
			}
			if(theContent.HasAttribute("iconName")) 
			{
				this.mIconName = theContent.GetAttribute("iconName");
			}
			if(theContent.HasAttribute("canContainCollectionTypes")) 
			{
				this.mCanContainCollectionTypes = ENXmlConvert.ToBoolean(theContent.GetAttribute("canContainCollectionTypes"));
			}
			if(theContent.HasAttribute("canContainSectionTypes")) 
			{
				this.mCanContainSectionTypes = ENXmlConvert.ToBoolean(theContent.GetAttribute("canContainSectionTypes"));
			}
			if(theContent.HasAttribute("canContainCollectionTypeReferences")) 
			{
				this.mCanContainCollectionTypeReferences = ENXmlConvert.ToBoolean(theContent.GetAttribute("canContainCollectionTypeReferences"));
			}
			if(theContent.HasAttribute("canContainSectionTypeReferences")) 
			{
				this.mCanContainSectionTypeReferences = ENXmlConvert.ToBoolean(theContent.GetAttribute("canContainSectionTypeReferences"));
			}
			if(theContent.HasAttribute("isAuditable")) 
			{
				this.mIsAuditableType = ENXmlConvert.ToBoolean(theContent.GetAttribute("isAuditable"));
			}
			else
			{
				this.mIsAuditableType = true;
			}
			if(theContent.HasAttribute("isOwnerFullControl"))
			{
				this.isOwnerFullControl = ENXmlConvert.ToBoolean(theContent.GetAttribute("isOwnerFullControl"));
			}
			else
			{
				this.isOwnerFullControl = false;
			}

			this.mCollectionListenerNodeList = theContent.SelectNodes("collectionListener");		
			this.mCommandNodeList = theContent.SelectNodes("command");		
			this.mFormToolNodeList = theContent.SelectNodes("formTool");		
			this.mStateNodeList = theContent.SelectNodes("state");		
			this.mContentTypeNodeList = theContent.SelectNodes("collectionContentType");		
			this.mReferenceTypeNodeList = theContent.SelectNodes("collectionReferenceType");
		}		

		ICollection IAddinHostContainer.Collection
		{
			get { return this; }
		}

		private ICollectionType CollectionTypeByDOMElement(
			XmlElement collectionTypeNode)
		{
			if (collectionTypeNode == null)
				return null;
			if (collectionTypeNode.HasAttribute("name"))
			{
				ICollectionType theType = this.Connection.CollectionTypes[collectionTypeNode.GetAttribute("name")];
				if (theType != null)
					return theType;
			}		
			if (collectionTypeNode.HasAttribute("key"))
			{
				return this.Connection.CollectionTypes[new Key(collectionTypeNode.GetAttribute("key"))];
			}
			else
			{
				throw new ResolveException("the collection type key for the target collection type is not specified");
			}
		}

		private Dictionary<Key, ICollectionContentType> GetContentTypesHashtable(bool isReferenceTarget, XmlNodeList nodeList)
		{
			string tagName = (isReferenceTarget ? "collectionReferenceType" : "collectionContentType");
			Dictionary<Key, ICollectionContentType> allTypes = new Dictionary<Key, ICollectionContentType>();
			foreach (XmlElement contentTypeNode in nodeList)
			{
				ENCCollectionType targetType = (ENCCollectionType)this.CollectionTypeByDOMElement((XmlElement)contentTypeNode.SelectSingleNode("targetType"));
				ENCCollectionContentType type = new ENCCollectionContentType(this.Connection, this, targetType, contentTypeNode, tagName);
				allTypes.Add(type.Key, type);
			}
			return allTypes;
		}

		private ICollectionContentType GetBestCollectionContentType(ICollectionType targetType, bool isTemplate)
		{
			ICollectionContentType deflt = null;
			foreach (ICollectionContentType type in this.ContentTypes)
			{
				if (isTemplate == type.IsTemplateTarget)
				{
					if (type.TargetType == null)
						deflt = type;
					else
						if (((IENKeyedObject)type.TargetType).Key == ((IENKeyedObject)targetType).Key)
							return type;
				}
			}
			return deflt;
		}

		private ICollectionContentType GetBestCollectionReferenceType(ICollectionType targetType, bool isTemplate)
		{
			ICollectionContentType deflt = null;
			foreach (ICollectionContentType type in this.ReferenceTypes)
			{
				if (isTemplate == type.IsTemplateTarget)
				{
					if (type.TargetType == null)
						deflt = type;
					else
						if (((IENKeyedObject)type.TargetType).Key == ((IENKeyedObject)targetType).Key)
							return type;
				}
			}
			return deflt;
		}

		internal bool CanDeleteReference(IReference r)
		{
			ICollectionContentType type;
			if (r.IsOriginal)
				type = this.GetBestCollectionContentType(r.Target.CollectionType, r.Target.IsTemplate);
			else
				type = this.GetBestCollectionReferenceType(r.Target.CollectionType, r.Target.IsTemplate);
			return (type != null) && type.IsDeletable;
		}

		private bool SavedConfiguration
		{
			get { return savedConfiguration; }
			set { savedConfiguration = value; }
		}


		protected internal override void CheckNewName(string newName)
		{
			base.CheckNewName(newName);
			// don't let sneak in and lay claim to a name that's taken
			if (this.Connection.CollectionTypes.ContainsName(newName))
			{
				ICollectionType byName = this.Connection.CollectionTypes[newName];
				if (byName != null && byName != this)
					throw new FrameworkException("the name \"" + newName + "\"" + " is already is use as the name of a different collection type");
			}
		}

		public override void Rename(string newName)
		{
			base.Rename(newName);
			((ENCCollectionTypes)this.Connection.CollectionTypes).OnSetName(this);
		}
		
		protected internal override void DoDelete()
		{
			base.DoDelete();
			((ENCCollectionTypes)this.Connection.CollectionTypes).Remove(this.Key);
		}

		public bool CanAddOriginal(ICollectionType targetType, bool isTemplate)
		{
			ICollectionContentType type = this.GetBestCollectionContentType(targetType, isTemplate);
			return ((type != null) && (type.IsCreatable));
		}

		public override bool CanAddReference(ICollection target)
		{
			return false;
		}

		public bool CanAddReference(ICollectionType targetType, bool isTemplate)
		{
			ICollectionContentType type = this.GetBestCollectionReferenceType(targetType, isTemplate);
			return ((type != null) && (type.IsCreatable));
		}

		public override bool CanAddDefaultSection()
		{
			return true;
		}

		public override bool CanDuplicateOriginal(ICollection source, bool isTemplate)
		{
			return false;
		}

		internal bool CanDuplicateOriginal(ICollection collection, ICollection src, bool isTemplate)
		{
			ICollectionContentType type = this.GetBestCollectionContentType(src.CollectionType, isTemplate);
			if (type == null)
			{
				return false;
			}
			if (!type.IsDuplicatable)
			{
				return false;
			}
			CollectionDuplicateEnabledEventArgs args = new CollectionDuplicateEnabledEventArgs(collection, src, isTemplate);
			((ENCCollectionType)src.CollectionType).OnDuplicateCollectionEnabled(args);
			return args.Response;
		}
		
		internal bool CanMoveInOriginal(IReference reference, ICollection location)
		{
			ICollectionContentType type = this.GetBestCollectionContentType(reference.Target.CollectionType, reference.Target.IsTemplate);
			if (type == null)
			{
				return false;
			}
			if (!type.IsMovable)
			{
				return false;
			}
			ReferenceMoveInEnabledEventArgs args = new ReferenceMoveInEnabledEventArgs(reference, location);
			((ENCCollectionType)reference.Target.CollectionType).OnMoveReferenceInEnabled(args);
			return args.Response;
		}

		internal bool CanMoveInReference(IReference reference, ICollection location)
		{
			ICollectionContentType type = this.GetBestCollectionReferenceType(reference.Target.CollectionType, reference.Target.IsTemplate);
			if (type == null)
			{
				return false;
			}
			if (!type.IsMovable)
			{
				return false;
			}
			ReferenceMoveInEnabledEventArgs args = new ReferenceMoveInEnabledEventArgs(reference, location);
			((ENCCollectionType)reference.Target.CollectionType).OnMoveReferenceInEnabled(args);
			return args.Response;
		}

	internal bool CanRemoveOriginal(ICollectionType childCollectionType, bool isTemplate)
	{
		ICollectionContentType type = this.GetBestCollectionContentType(childCollectionType, isTemplate);
		return (type != null) && type.IsRemovable;
	}

	internal bool CanRemoveReference(ICollectionType childCollectionType, bool isTemplate)
	{
		ICollectionContentType type = this.GetBestCollectionReferenceType(childCollectionType, isTemplate);
		return (type != null) && type.IsRemovable;
	}

	public bool CanContainCollectionTypes
		{
			get { return this.mCanContainCollectionTypes; }
			set 
			{ 
				if(this.mCanContainCollectionTypes != value)
				{
					this.mCanContainCollectionTypes = value;
					this.SavedConfiguration = false;
				}
			}
		}
		public bool CanContainSectionTypes
		{
			get { return this.mCanContainSectionTypes; }
			set 
			{ 
				if(this.mCanContainSectionTypes != value)
				{
					this.mCanContainSectionTypes = value;
					this.SavedConfiguration = false;
				}
			}
		}
		public bool CanContainCollectionTypeReferences
		{
			get { return this.mCanContainCollectionTypeReferences; }
			set 
			{ 
				if(this.mCanContainCollectionTypeReferences != value)
				{
					this.mCanContainCollectionTypeReferences = value;
					this.SavedConfiguration = false;
				}
			}
		}
		public bool CanContainSectionTypeReferences
		{
			get { return this.mCanContainSectionTypeReferences; }
			set 
			{ 
				if(this.mCanContainSectionTypeReferences != value)
				{
					this.mCanContainSectionTypeReferences = value;
					this.SavedConfiguration = false;
				}
			}
		}

		public override bool IsAuditable
		{
			get { return true; }
		}

		public bool IsAuditableType
		{
			get { return this.mIsAuditableType; }
			set 
			{ 
				if(this.mIsAuditableType != value)
				{
					this.mIsAuditableType = value;
					this.SavedConfiguration = false;
				}
			}
		}

		public bool IsOwnerFullControl
		{
			get { return isOwnerFullControl; }
			set
			{
				if (isOwnerFullControl != value)
				{
					if (!this.IsAdministrable)
					{
						throw new SecurityException(string.Format("the currently logged in user does not have permission to change the security of {0}", Description()));
					}
					isOwnerFullControl = value;
					this.SavedConfiguration = false;
				}
			}
		}

		public override IState State
		{
			get
			{
				return null;
			}
		}

		public IStates States
		{
			get 
			{
				if(this.mStates == null)
				{
					if(this.mStateNodeList != null)
					{
						this.mStates = new ENCStates(this.Connection, this, this.mStateNodeList);
						this.mStateNodeList = null;
					}
					else
					{
						this.mStates = new ENCStates(this.Connection, this);
					}
				}
				return this.mStates; 
			}
		}

		public IAddinHosts CollectionListeners
		{
			get 
			{
				if(this.mCollectionListeners == null)
				{
					this.mCollectionListeners = new ENCCollectionListeners(this.Connection, this, this.mCollectionListenerNodeList);
					this.mCollectionListenerNodeList = null;
				}
				return this.mCollectionListeners; 
			}
		}

		public ICollectionContentTypes ContentTypes
		{
			get 
			{
				if(this.mContentTypes == null)
				{
					Dictionary<Key, ICollectionContentType> mSubTypeHashTable = GetContentTypesHashtable(false, this.mContentTypeNodeList);

					this.mContentTypes = new ENCCollectionContentTypes(this.Connection, this, mSubTypeHashTable, false);
					this.mContentTypeNodeList = null;
				}
				return this.mContentTypes; 
			}
		}

		public string IconName 
		{
			get { return this.mIconName;}
			set
			{
				if(this.mIconName != value)
				{
					this.mIconName = value;
					this.SavedConfiguration = false;
				}
			}
		}
		public string PluralName 
		{
			get { return this.mPluralName;}
			set
			{
				if(this.mPluralName != value)
				{
					this.mPluralName = value;
					this.SavedConfiguration = false;
				}
			}
		}

		public ICollectionContentTypes ReferenceTypes
		{
			get 
			{
				if(this.mReferenceTypes == null)
				{
					Dictionary<Key, ICollectionContentType> mSubTypeHashTable = GetContentTypesHashtable(true, this.mReferenceTypeNodeList);

					this.mReferenceTypes = new ENCCollectionContentTypes(this.Connection, this, mSubTypeHashTable, true);
					this.mReferenceTypeNodeList = null;
				}
				return this.mReferenceTypes; 
			}
		}

		public override IENObject Resolve(string toType, System.Xml.XmlNode whoseNode)
		{
			switch(toType)
			{
				case "collection":
					return this;
				case "collectionListener":
					return ((IObjectCollection<IAddinHost>)this.CollectionListeners).Resolve(toType, whoseNode);
				case "collectionContentType":
					return ((ENCCollectionContentTypes)this.ContentTypes).Resolve(toType, whoseNode);
				case "collectionReferenceType":
					return ((ENCCollectionContentTypes)this.ReferenceTypes).Resolve(toType, whoseNode);
				case "command":
					return ((IObjectCollection<IAddinHost>)this.Commands).Resolve(toType, whoseNode);
				case "formTool":
					return ((IObjectCollection<IAddinHost>)this.FormTools).Resolve(toType, whoseNode);
				case "state":
					return ((IObjectCollection<IState>)this.States).Resolve(toType, whoseNode);
				default:
					return base.Resolve (toType, whoseNode);
			}
		}

		public override XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			XmlElement resultNode = (XmlElement) rootNode.AppendChild(rootNode.OwnerDocument.CreateElement(NodeName));
			resultNode.SetAttribute("key", this.Key.ToString());
			return resultNode;
		}

		protected override string DescriptionNoun
		{
			get{ return "collection type";}
		}

		private static string NodeName
		{
			get{ return "collectionType"; }
		}

		protected override string TitleNoun
		{
			get{ return "Collection Type"; }
		}

		public override string Description(DescriptionUsages flags)
		{
			if ((flags & DescriptionUsages.Title) != 0)
				return "Collection Type \"" + this.Name + "\"";
			return base.Description(flags);
		}

		public XmlElement AppendData(XmlElement rootNode, string depth)
		{
			if (depth == "referenceTarget" || depth == "transitionTypeGrants" || depth == "saveCollection")
			{
				// used when transition type targets and your collection had no permission
				// or when a collection is being linked (only key required)
				return base.AppendData(rootNode, depth);
			}
			XmlElement resultNode;
			if (depth == "startup")
			{
				// return an abbreviated child collection
				resultNode = base.AppendData(rootNode, "startup");
				AppendCollectionTypeData(resultNode, "startup");
				return resultNode;
			}
			if (depth == "startupFromCollection")
				depth = "startup";
			resultNode = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement(NodeName));
			if (depth == "export")
			{
				resultNode.SetAttribute("name", this.Name);
			}
			else
			{
				resultNode.SetAttribute("key", this.Key.ToString());
			}

			resultNode.SetAttribute("pluralName", this.mPluralName);
			resultNode.SetAttribute("expandedIconName", this.mExpandedIconName);
			resultNode.SetAttribute("iconName", this.mIconName);
			resultNode.SetAttribute("canContainCollectionTypes", XmlConvert.ToString(this.mCanContainCollectionTypes));
			resultNode.SetAttribute("canContainSectionTypes", XmlConvert.ToString(this.mCanContainSectionTypes));
			resultNode.SetAttribute("canContainCollectionTypeReferences", XmlConvert.ToString(this.mCanContainCollectionTypeReferences));
			resultNode.SetAttribute("canContainSectionTypeReferences", XmlConvert.ToString(this.mCanContainSectionTypeReferences));
			resultNode.SetAttribute("isAuditable", XmlConvert.ToString(this.mIsAuditableType));
			resultNode.SetAttribute("isOwnerFullControl", XmlConvert.ToString(isOwnerFullControl));
			if (depth != "save")
				this.AppendCollectionTypeData(resultNode, depth);
			return resultNode;
		}

		private void AppendCollectionTypeData(XmlElement resultNode, string depth)
		{

			foreach (IAddinHost h in this.CollectionListeners)
			{
				try
				{
					((IENObject)h).AppendData(resultNode, depth);
				}
				catch (Exception x)
				{
					this.Connection.WriteLogStream("Error: " + x.Message);
				}
			}
			foreach (ICollectionContentType t in this.ContentTypes)
			{
				try
				{
					((IENObject)t).AppendData(resultNode, depth);
				}
				catch (Exception x) 
				{
					this.Connection.WriteLogStream("Error: " + x.Message);
				}
			}
			foreach (ICollectionContentType t in this.ReferenceTypes)
			{
				try
				{
					((IENObject)t).AppendData(resultNode, depth);
				}
				catch (Exception x)
				{
					this.Connection.WriteLogStream("Error: " + x.Message);
				}
			}
			foreach (IState s in this.States)
			{
				try
				{
					((IENObject)s).AppendData(resultNode, depth);
				}
				catch (Exception x)
				{
					this.Connection.WriteLogStream("Error: " + x.Message);
				}
			}
			foreach (IAddinHost ctrlr in this.Commands)
			{
				try
				{
					((IENObject)ctrlr).AppendData(resultNode, depth);
				}
				catch (Exception x)
				{
					this.Connection.WriteLogStream("Error: " + x.Message);
				}
			}
			foreach (IFormTool t in this.FormTools)
			{
				try
				{
					((IENObject)t).AppendData(resultNode, depth);
				}
				catch (Exception x)
				{
					this.Connection.WriteLogStream("Error: " + x.Message);
				}
			}
		}

		public IAddinHosts FormTools
		{
			get
			{
				if (this.mFormTools == null)
				{
					if (this.mFormToolNodeList != null)
					{
						this.mFormTools = new ENCFormTools(this.Connection, this, this.mFormToolNodeList);
						this.mFormToolNodeList = null;
					}
					else
					{
						this.mFormTools = new ENCFormTools(this.Connection, this);
					}
				}
				return this.mFormTools;
			}
		}

		public IAddinHosts Commands
		{
			get
			{
				if (this.mCommands == null)
				{
					if (this.mCommandNodeList != null)
					{
						this.mCommands = new ENCCommands(this.Connection, this, this.mCommandNodeList);
						this.mCommandNodeList = null;
					}
					else
					{
						this.mCommands = new ENCCommands(this.Connection, this, null);
					}

				}
				return this.mCommands;
			}
		}

		public bool CanAddSectionToCollection(ICollection container, ISectionConfiguration sectionConfiguration)
		{
			SectionAddQuestionEventArgs e = new SectionAddQuestionEventArgs(container, sectionConfiguration);
			this.OnAddSectionCheck(e);
			return e.Response;
		}

		#region IManagedContainer Members

		IEnumerable<IManagedCollection> IManagedContainer.GetManagedLists()
		{
			List<IManagedCollection> result = new List<IManagedCollection>();
			result.Add((IManagedCollection)this.ContentTypes);
			result.Add((IManagedCollection)this.ReferenceTypes);
			result.Add((IManagedCollection)this.States);
			result.Add((IManagedCollection)this.Commands);
			result.Add((IManagedCollection)this.FormTools);
			result.Add((IManagedCollection)this.CollectionListeners);
			return result;
		}

		#endregion

		#region IManagedObject Members

		UserControl IManagedObject.CreateControl()
		{
			CollectionTypeCtl ctl = new CollectionTypeCtl();
			ctl.Initialize(this);
			return ctl;
		}

		string IManagedObject.TitleDescription
		{
			get { return this.Description(DescriptionUsages.Title); }
		}

		string IManagedObject.Description
		{
			get { return this.Description(); }
		}

		bool IManagedObject.IsDeleteVisible
		{
			get { return false; }
		}

		bool IManagedObject.IsRenameVisible
		{
			get { return false; }
		}

		bool IManagedObject.IsPropertiesVisible
		{
			get { return false; }
		}

		void IManagedObject.Delete()
		{
			
		}

		void IManagedObject.Rename(string newName)
		{
			
		}

		void IManagedObject.Move(int delta)
		{
			
		}

		#endregion

		void IENCConfigurationObject.AppendSaveCommand(XmlDocument doc)
		{
			if (!this.SavedConfiguration)
				XmlCommand.AppendSaveCommand(this, doc);
		}

		void IENCollectionObject.OnSaved(XmlElement resultParent)
		{
			this.SavedConfiguration = true;
		}

		internal void SetIconName(string newName)
		{
			if (newName != this.IconName)
			{
				this.IconName = newName;
				this.SaveConfiguration();
				this.Connection.OnCollectionTypeIconChanged(this);
			}
		}

		internal void SaveConfiguration()
		{
			if (!this.SavedConfiguration)
			{
				SaveConfigurationObject(this, "Saving changes to " + Description());
			}
		}

		internal void ReleaseCollectionType(ICollectionType ct)
		{
			// must have been added to my collection as content or may be in my reference types or content type list.
			((ENCCollectionContentTypes)this.ContentTypes).Remove(ct);
			((ENCCollectionContentTypes)this.ReferenceTypes).Remove(ct);
		}

		/// <summary>
		/// Called when a new <see cref="CollectionType"/> with references to a new target
		/// arrives. This handles the references.
		/// </summary>
		/// <param name="collectionNode"></param>
		public void ImportRelationships(XmlElement collectionNode)
		{
			if (this.IsCollectionTypeCollectionNode(collectionNode))
			{
				XmlElement collectionTypeNode = (XmlElement)collectionNode.SelectSingleNode("collectionType");
				if (collectionTypeNode == null)
				{
					throw new ArgumentException("the collection type is not specified");
				}
				StatusEventArgs status = this.Connection.StartStatus(string.Format("Importing Relationships for {0}...", Description(DescriptionUsages.Title)));
				try
				{
					foreach (XmlElement node in collectionTypeNode.SelectNodes("collectionContentType|collectionReferenceType"))
					{

						bool isTemplateTarget;
						if (!node.HasAttribute("isTemplateTarget"))
							isTemplateTarget = false;
						else
							isTemplateTarget = ENXmlConvert.ToBoolean(node.GetAttribute("isTemplateTarget"));
						XmlElement targetTypeNode = (XmlElement)node.SelectSingleNode("targetType");
						ICollectionType targetType = this.GetCollectionType(targetTypeNode);
						if (targetType == null && targetTypeNode != null)
						{
							throw new ArgumentException("while importing relationships for " + this.Description() + ", the target collection type " + "\"" + targetTypeNode.GetAttribute("name") + "\" was not recognized");
						}
						if (node.Name == "collectionContentType")
						{
							((ENCCollectionContentTypes)this.ContentTypes).Add(targetType, isTemplateTarget, node);
						}
						else
						{
							((ENCCollectionContentTypes)this.ReferenceTypes).Add(targetType, isTemplateTarget, node);
						}
					}
				}
				finally
				{
					this.Connection.EndStatus(status);
				}
			}
			else
			{
				throw new ArgumentException("the collection type is not specified");
			}
		}

		private bool IsCollectionTypeCollectionNode(XmlElement n)
		{
			return n.Name == "collectionTypeCollection";
		}

		private ICollectionType GetCollectionType(XmlElement n)
		{
			if (n == null || !n.HasAttribute("name"))
				return null;
			return this.Connection.CollectionTypes[n.GetAttribute("name")];
		}

		#region IDisposable

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (this.mFormTools != null)
			{
				this.mFormTools.Dispose();
				this.mFormTools = null;
			}
			if (this.mCommands != null)
			{
				this.mCommands.Dispose();
				this.mCommands = null;
			}
			if (this.mCollectionListeners != null)
			{
				this.mCollectionListeners.Dispose();
				this.mCollectionListeners = null;
			}
			if (this.mStates != null)
			{
				this.mStates.Dispose();
				this.mStates = null;
			}

		}

		#endregion IDisposable

		#region client callbacks
		/// <summary>
		/// Trigger an event for client code to add runtime configuration settings to this object.
		/// </summary>
		private void CheckAddinGuests()
		{
			if (this.addinGuestsChecked)
				return;
			((ENCAddinHosts)this.CollectionListeners).CheckTags();
			((ENCAddinHosts)this.Commands).CheckTags();
			foreach (ENCTool t in this.Commands)
				((ENCAddinHosts)t.CommandListeners).CheckTags();
			((ENCAddinHosts)this.FormTools).CheckTags();
			foreach (ENCTool t in this.FormTools)
				((ENCAddinHosts)t.CommandListeners).CheckTags();
			this.addinGuestsChecked = true;
		}


		internal void OnAddSectionCheck(SectionAddQuestionEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.SectionCheckAdd != null)
				this.SectionCheckAdd(this, e);
		}
		internal void OnAddCollectionEnabled(CollectionAddEnabledEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionAddEnabled != null)
				this.CollectionAddEnabled(this, e);
		}
		internal void OnAddedChildCollection(CollectionAddedEventArgs e)
		{
			if (this.CollectionAddedChild != null)
				this.CollectionAddedChild(this, e);
		}
		internal void OnAddedCollection(CollectionAddedEventArgs e)
		{
			if (this.CollectionAdded != null)
				this.CollectionAdded(this, e);
		}
		internal void OnAddedPrivilege(PrivilegeEventArgs e)
		{
			if (this.PrivilegeAdded != null)
				this.PrivilegeAdded(this, e);
		}
		internal void OnAddedReference(ReferenceAddedEventArgs e)
		{
			if (this.ReferenceAdded != null)
				this.ReferenceAdded(this, e);
		}
		internal void OnAddingChildCollection(CollectionAddingEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionAddingChild != null)
				this.CollectionAddingChild(this, e);
		}
		internal void OnAddingCollection(CollectionAddingEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionAdding != null)
				this.CollectionAdding(this, e);
		}
		internal void OnAddingReference(ReferenceAddingEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceAdding != null)
				this.ReferenceAdding(this, e);
		}
		internal void OnAddReferenceEnabled(ReferenceAddEnabledEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceAddEnabled != null)
				this.ReferenceAddEnabled(this, e);
		}
		internal void OnAnnotatedCollection(CollectionAnnotatedEventArgs e)
		{
			if (this.CollectionAnnotated != null)
				this.CollectionAnnotated(this, e);
		}
		internal void OnAnnotatingCollection(CollectionAnnotatingEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionAnnotating != null)
				this.CollectionAnnotating(this, e);
		}
		internal void OnChangedPrivilege(PrivilegeEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.PrivilegeChanged != null)
				this.PrivilegeChanged(this, e);
		}
		internal void OnDeletedCollection(CollectionEventArgs e)
		{
			if (this.CollectionDeleted != null)
				this.CollectionDeleted(this, e);
		}
		internal void OnDeleteCollectionEnabled(CollectionQuestionEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionDeleteEnabled != null)
				this.CollectionDeleteEnabled(this, e);
		}
		internal void OnDeletingCollection(CollectionCancelEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionDeleting != null)
				this.CollectionDeleting(this, e);
		}
		internal void OnDeletedPrivilege(PrivilegeEventArgs e)
		{
			if (this.PrivilegeDeleted != null)
				this.PrivilegeDeleted(this, e);
		}
		internal void OnDeletedReference(ReferenceEventArgs e)
		{
			if (this.ReferenceDeleted != null)
				this.ReferenceDeleted(this, e);
		}
		internal void OnDeleteReferenceEnabled(ReferenceQuestionEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceDeleteEnabled != null)
				this.ReferenceDeleteEnabled(this, e);
		}
		internal void OnDeletingReference(ReferenceCancelEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceDeleting != null)
				this.ReferenceDeleting(this, e);
		}
		internal void OnDuplicateCollectionEnabled(CollectionDuplicateEnabledEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionDuplicateEnabled != null)
				this.CollectionDuplicateEnabled(this, e);
		}
		internal void OnDuplicatingCollection(CollectionDuplicatingEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionDuplicating != null)
				this.CollectionDuplicating(this, e);
		}
		internal void OnDuplicatedCollection(CollectionDuplicatedEventArgs e)
		{
			if (this.CollectionDuplicated != null)
				this.CollectionDuplicated(this, e);
		}
		internal void OnMovedReference(ReferenceEventArgs e)
		{
			if (this.ReferenceMoved != null)
				this.ReferenceMoved(this, e);
		}
		internal void OnMovingReference(ReferenceMovingEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceMoving != null)
				this.ReferenceMoving(this, e);
		}
		internal void OnMovedReferenceIn(ReferenceMovedInEventArgs e)
		{
			if (this.ReferenceMovedIn != null)
				this.ReferenceMovedIn(this, e);
		}
		internal void OnMovingReferenceIn(ReferenceMovingInEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceMovingIn != null)
				this.ReferenceMovingIn(this, e);
		}
		internal void OnMoveReferenceEnabled(ReferenceMoveEnabledEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceMoveEnabled != null)
				this.ReferenceMoveEnabled(this, e);
		}
		internal void OnMoveChildReferenceEnabled(ReferenceMoveEnabledEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ChildReferenceMoveEnabled != null)
				this.ChildReferenceMoveEnabled(this, e);
		}
		internal void OnMoveReferenceInEnabled(ReferenceMoveInEnabledEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceMoveInEnabled != null)
				this.ReferenceMoveInEnabled(this, e);
		}
		internal void OnReferenceRenamed(ReferenceEventArgs e)
		{
			if (this.ReferenceRenamed != null)
				this.ReferenceRenamed(this, e);
		}
		internal void OnChildReferenceRenamed(ReferenceEventArgs e)
		{
			if (this.ChildReferenceRenamed != null)
				this.ChildReferenceRenamed(this, e);
		}
		internal void OnRenamingReference(ReferenceRenamingEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceRenaming != null)
				this.ReferenceRenaming(this, e);
		}
		internal void OnRenameReferenceEnabled(ReferenceQuestionEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.ReferenceRenameEnabled != null)
				this.ReferenceRenameEnabled(this, e);
		}
		internal void OnSavingCollection(CollectionSavingEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionSaving != null)
				this.CollectionSaving(this, e);
		}
		internal void OnCollectionChildrenListing(ReferenceListEventArgs e)
		{
			this.CheckAddinGuests();
			if (this.CollectionChildrenListing != null)
				this.CollectionChildrenListing(this, e);
		}
		#endregion client callbacks
	}
}
