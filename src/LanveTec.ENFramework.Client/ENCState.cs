/*
 * Represents one state of a collection type: it is read from a "state" XML element and written
 * back through AppendData. Setters that change a value clear Saved, and Save sends the state
 * through the owning collection type only while it is unsaved. It also backs the management UI
 * with a control and with delete, rename and move, which act through the collection type's States
 * collection; a rename is rolled back if its save fails. Transition types are loaded from child
 * elements or created empty on first access, and are disposed with the state.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Describes a state of an ENCCollectionType.
	/// </summary>
	public sealed class ENCState: ENCConfigurationObject, IENCConfigurationObject, IState, IManagedContainer, IManagedObject, IDisposable
	{
		#region Constructors
		
		/// <summary>
		/// The XML position attribute is passed to the base minus one, so position "3" becomes 2.
		/// </summary>
		internal ENCState(ENCCollectionType collectionType, XmlElement contents):
				base(collectionType.Connection, collectionType, new Key(contents.GetAttribute("key")), NonNull.NonNullString(contents.GetAttribute("name")), NonNull.NonNullNumber(contents.GetAttribute("position")) - 1)
		{
			mCollectionType = collectionType;
			if (contents.HasAttribute("newAnnotationLevel"))
			{
				// Annotation levels are stored as the enum's integer value and default to Optional
				// when the attribute is absent; int.Parse throws on non-numeric text.
				mNewAnnotationLevel = (AnnotationLevel) int.Parse(contents.GetAttribute("newAnnotationLevel"));
			}
			else
			{
				mNewAnnotationLevel = AnnotationLevel.Optional;
			}
			if (contents.HasAttribute("existingAnnotationLevel"))
			{
				mExistingAnnotationLevel = (AnnotationLevel) int.Parse(contents.GetAttribute("existingAnnotationLevel"));
			}
			else
			{
				mExistingAnnotationLevel = AnnotationLevel.Optional;
			}
			if (contents.HasAttribute("expandedIconName"))
			{
				mExpandedIconName = contents.GetAttribute("expandedIconName");
			}
			if (contents.HasAttribute("iconName"))
			{
				mIconName = contents.GetAttribute("iconName");
			}
			// Transition types are built here only when the element has a count attribute or child
			// elements; otherwise the field stays null until TransitionTypes creates an empty
			// collection.
			if (contents.HasAttribute("transitionTypeCount") || contents.SelectNodes("transitionType").Count > 0)
			{
				mTransitionTypes = new ENCTransitionTypes(this, contents.SelectNodes("transitionType"));
			}
			if (contents.HasAttribute("canWriterGrantRead"))
			{
				canWriterGrantRead = XmlConvert.ToBoolean(contents.GetAttribute("canWriterGrantRead"));
			}
		}
		
		#endregion
		
		#region Declarations
		
		private ENCCollectionType mCollectionType;
		private ENCTransitionTypes mTransitionTypes;
		private AnnotationLevel mExistingAnnotationLevel;
		private AnnotationLevel mNewAnnotationLevel;
		private string mIconName;
		private string mExpandedIconName;
		private bool canWriterGrantRead;

		#endregion
		
		#region Operations

		/// <summary>
		/// Skips the server round trip when nothing has changed; the description text is passed
		/// along with the save.
		/// </summary>
		internal void Save()
		{
			if (!this.Saved)
			{
				mCollectionType.SaveConfigurationObject(this, "Saving Changes to " + this.Description(DescriptionUsages.ShortPresentation));
			}
		}
		
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Like the other setters, only a real change clears Saved, so assigning the current value
		/// leaves Save a no-op.
		/// </summary>
		internal bool CanWriterGrantRead
		{
			get
			{
				return canWriterGrantRead;
			}
			set
			{
				if (canWriterGrantRead != value)
				{
					canWriterGrantRead = value;
					this.Saved = false;
				}
			}
		}

		IConnection IENConfigurationObject.Connection
		{
			get
			{
				return base.Connection;
			}
		}

		#endregion
		
		#region IState Members
		public ICollectionType CollectionType
		{
			get
			{
				return mCollectionType;
			}
		}
		
		public AnnotationLevel ExistingAnnotationLevel
		{
			get
			{
				return mExistingAnnotationLevel;
			}
			set
			{
				if (mExistingAnnotationLevel != value)
				{
					mExistingAnnotationLevel = value;
					this.Saved = false;
				}
			}
		}

		public AnnotationLevel NewAnnotationLevel
		{
			get
			{
				return mNewAnnotationLevel;
			}
			set
			{
				if (mNewAnnotationLevel != value)
				{
					mNewAnnotationLevel = value;
					this.Saved = false;
				}
			}
		}

		public string IconName
		{
			get
			{
				return mIconName;
			}
			set
			{
				if (mIconName != value)
				{
					mIconName = value;
					this.Saved = false;
				}
			}
		}

		public ITransitionTypes TransitionTypes
		{
			get
			{
				// Lazy creation means AppendData and GetManagedLists always get a non-null
				// collection, even for a state loaded without transition types.
				if (mTransitionTypes == null)
				{
					mTransitionTypes = new ENCTransitionTypes(this);
				}
				
				return mTransitionTypes;
			}
		}
		#endregion
		#region IENKeyedNameObject Members

		protected override string DescriptionNoun
		{
			get
			{
				return "state";
			}
		}

		protected override string NodeName
		{
			get
			{
				return "state";
			}
		}

		protected override string TitleNoun
		{
			get
			{
				return "State";
			}
		}

		#endregion
		#region IENObject Members

		/// <summary>
		/// expandedIconName has no setter here, so it is written back as loaded, and null icon
		/// names pass through NonNullString. At depth "save" the transition types are left out, so
		/// a save sends only the state's own attributes; any other depth nests each transition
		/// type's data.
		/// </summary>
		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement lContents = base.AppendData(rootNode, depth);
			lContents.SetAttribute("newAnnotationLevel", ((int)NewAnnotationLevel).ToString());
			lContents.SetAttribute("existingAnnotationLevel", ((int)ExistingAnnotationLevel).ToString());
			lContents.SetAttribute("expandedIconName", NonNull.NonNullString(mExpandedIconName));
			lContents.SetAttribute("iconName", NonNull.NonNullString(mIconName));
			lContents.SetAttribute("canWriterGrantRead", XmlConvert.ToString(canWriterGrantRead));
			if (depth != "save")
			{
				foreach (ITransitionType lObject in TransitionTypes)
				{
					lObject.AppendData(lContents, depth);
				}
			}
			return lContents;
		}
		
		/// <summary>
		/// Only "transitionType" can be resolved below a state; any other type throws.
		/// </summary>
		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			switch (toType)
			{
				case "transitionType":
					return TransitionTypes.Resolve(toType, whoseNode);
				default:
					throw new ResolveException(toType, this);
			}
		}
		#endregion
		#region IManagedObject Members

		UserControl IManagedObject.CreateControl()
		{
			StateCtl lControl = new StateCtl();
			lControl.Initialize(this);
			return lControl;
		}

		string IManagedObject.TitleDescription
		{
			get
			{
				return ((IENObject)this).Description(DescriptionUsages.ManagedObjectTitle);
			}
		}

		string IManagedObject.Description
		{
			get
			{
				return ((IENObject)this).Description(DescriptionUsages.ManagedObjectDescription);
			}
		}

		bool IManagedObject.IsDeleteVisible
		{
			get
			{
				return true;
			}
		}

		bool IManagedObject.IsRenameVisible
		{
			get
			{
				return true;
			}
		}

		bool IManagedObject.IsPropertiesVisible
		{
			get
			{
				return false;
			}
		}

		void IManagedObject.Delete()
		{
			// Transition types are released first, then the state is taken out of its collection
			// type's States.
			Dispose();
			((ENCStates)mCollectionType.States).Remove(this);
		}

		void IManagedObject.Rename(string newName)
		{
			try
			{
				// The indexer throws KeyNotFoundException when no state has the name, which is
				// caught as "name is free"; a match is allowed only when it is this same state.
				IState lExisting = ((INamedCollection<IState>)mCollectionType.States)[newName];
				if (lExisting != this)
				{
					throw new ArgumentException("the name \"" + newName + "\" is already used in " + ((IENObject)Container).Description());
				}
			}
			catch (KeyNotFoundException)
			{
			}
			// The name is set before Save so the saved data carries it; if saving fails, the old
			// name is restored and the exception is rethrown.
			string lOldName = this.Name;
			this.Name = newName;
			try
			{
				Save();
			}
			catch (Exception)
			{
				this.Name = lOldName;
				throw;
			}
		}

		void IManagedObject.Move(int delta)
		{
			((ENCStates)mCollectionType.States).Move(this, delta);
		}
		#endregion
		#region IManagedContainer Members

		IEnumerable<IManagedCollection> IManagedContainer.GetManagedLists()
		{
			return new IManagedCollection[] {(IManagedCollection)this.TransitionTypes};
		}
		#endregion
		#region IDisposable Members

		/// <summary>
		/// After disposal the field is null, so a later read of TransitionTypes creates a new empty
		/// collection.
		/// </summary>
		public void Dispose()
		{
			if (mTransitionTypes != null)
			{
				mTransitionTypes.Dispose();
				mTransitionTypes = null;
			}
			
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
