/*
 * Models one transition type leaving a source state, read from a "transitionType" XML element and
 * written back by AppendData. The target state is kept as a name and/or key and is looked up in
 * the source state's collection type each time TargetState is read. Listeners are created when the
 * XML mentions them, or else on first access, and Dispose drops them. Save, Rename and Delete go
 * through the collection type and the source state's transition type list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using LanveTec.Controls;
using LanveTec.ENFramework;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// This is the ENClient version of an ENFramework transition type, including one that populates a
	/// representation of a real world transition type described in XML.
	/// </summary>
	public sealed class ENCTransitionType : ENCConfigurationObject, ITransitionType, LanveTec.Controls.IManagedContainer, LanveTec.Controls.IManagedObject, IAddinHostContainer
	{
		private ENCState mSourceState;
		private ENCState mTargetState;
		/// <summary>
		/// Target key and name as read from the XML; either may be null, and TargetState tries the
		/// name first.
		/// </summary>
		private Key mTargetStateKey;
		private string mTargetStateName;
		private bool mIsOwnerEnabled;

		/// <summary>
		/// Null until the XML lists listeners or TransitionListeners is first read; Dispose sets it
		/// back to null.
		/// </summary>
		ENCTransitionListeners mTransitionListeners;

		/// <summary>
		/// The XML position is one-based and is stored zero-based, so position "3" becomes 2.
		/// </summary>
		internal ENCTransitionType (ENCState sourceState, XmlElement contents) 
			: base(sourceState.Connection, sourceState, new Key(contents.GetAttribute("key")), NonNull.NonNullString(contents.GetAttribute("name")), NonNull.NonNullNumber(contents.GetAttribute("position")) - 1)
		{
			mSourceState = sourceState;
			if(contents.HasAttribute("isOwnerEnabled"))
			{
				mIsOwnerEnabled = ENXmlConvert.ToBoolean(contents.GetAttribute("isOwnerEnabled"));
			}
			else
			{
				mIsOwnerEnabled = false;
			}
			XmlElement targetState = (XmlElement)contents.SelectSingleNode("targetState");
			// Without a targetState child, both the target name and the target key stay null.
			if(targetState != null)
			{
				if(targetState.HasAttribute("name"))
				{
					mTargetStateName = targetState.GetAttribute("name");
				}
				else
				{
					mTargetStateName = null;
				}
				if(targetState.HasAttribute("key"))
				{
					mTargetStateKey = new Key(targetState.GetAttribute("key"));
				}
				else
				{
					mTargetStateKey = null;
				}
			}
      // A listenerCount attribute on its own still creates the collection, even when there are no
      // transitionListener children.
      if (contents.HasAttribute("listenerCount") || contents.SelectNodes("transitionListener").Count > 0)
			{
				mTransitionListeners = new ENCTransitionListeners(this, contents.SelectNodes("transitionListener"));
			}
		}

		internal void Save ()
		{
			// Does nothing when there are no unsaved changes; otherwise the collection type saves
			// this object under a descriptive label.
			if(!this.Saved)
			{
				((ENCCollectionType)mSourceState.CollectionType).SaveConfigurationObject(this, "Saving Changes to " + this.Description(DescriptionUsages.SavingContext));
			}
		}

		ICollection IAddinHostContainer.Collection
		{
			get
			{
				return SourceState.CollectionType;
			}
		}

		public bool IsOwnerEnabled
		{
			get
			{
				return mIsOwnerEnabled;
			}
			set
			{
				// Only a real change marks the object unsaved, so assigning the same value does
				// not require a save.
				if(mIsOwnerEnabled != value)
				{
					mIsOwnerEnabled = value;
					this.Saved = false;
				}
			}
		}

		public IState SourceState
		{
			get
			{
				return mSourceState;
			}
		}

		public IState TargetState
		{
			get
			{
				// A stored name that no longer matches any state is dropped, so later reads fall
				// back to the key. For example, if the state "Closed" is renamed, the name lookup
				// returns null, the name is cleared, and the key finds the renamed state.
				if(mTargetStateName != null && mTargetStateName.Length > 0 && mSourceState.CollectionType.States[mTargetStateName] == null)
				{
					mTargetStateName = null;
				}
				
				if(mTargetStateName != null && mTargetStateName.Length > 0)
				{
					mTargetState = (ENCState)mSourceState.CollectionType.States[mTargetStateName];
				}
				else if(mTargetStateKey != default(Key))
				{
					mTargetState = (ENCState)mSourceState.CollectionType.States[mTargetStateKey];
				}
				// When neither a name nor a key is set, the last resolved state is returned, or
				// null if none was ever resolved.
				return mTargetState;
			}
		}

		public IAddinHosts TransitionListeners
		{
			get
			{
				if(mTransitionListeners == null)
				{
					mTransitionListeners = new ENCTransitionListeners(this);
				}
				return mTransitionListeners;
			}
		}

		protected override string DescriptionNoun
		{
			get
			{
				return "transition type";
			}
		}

		protected override string NodeName
		{
			get
			{
				return "transitionType";
			}
		}

		protected override string TitleNoun
		{
			get
			{
				return "Transition Type";
			}
		}

		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement result = base.AppendData (rootNode, depth);
			result.SetAttribute("isOwnerEnabled", XmlConvert.ToString(IsOwnerEnabled));
      XmlElement targetState = (XmlElement)result.AppendChild(rootNode.OwnerDocument.CreateElement("targetState"));
			// Export depth identifies the target state by name; every other depth uses its key.
			if (depth == "export")
			{
        targetState.SetAttribute("name", this.TargetState.Name);
			}
			else
			{
        targetState.SetAttribute("key", this.TargetState.Key.ToString());
			}
      // Save depth leaves out listeners and writes only this object's attributes and target.
      if (depth != "save")
      {
        foreach (IAddinHost transitionListener in this.TransitionListeners)
        {
          transitionListener.AppendData(result, depth);
        }
      }
			return result;
		}

		public IENObject Resolve(string toType, XmlNode whoseNode)
		{
			// Only transitionListener can be resolved here; any other type throws
			// ResolveException.
			switch (toType)
			{
				case "transitionListener":
					return TransitionListeners.Resolve(toType, whoseNode);
				default:
					throw (new ResolveException(toType, this));
			}
		}
		#region IManagedContainer Members

		IEnumerable<IManagedCollection> IManagedContainer.GetManagedLists()
		{
			List<IManagedCollection> lists = new List<IManagedCollection>();
			lists.Add(this.TransitionListeners as IManagedCollection);
			return lists;
		}

		#endregion

		#region IManagedObject Members

		UserControl IManagedObject.CreateControl()
		{
			TransitionTypeCtl ctl = new TransitionTypeCtl();
			ctl.Initialize(this);
			return ctl;
		}

		string IManagedObject.TitleDescription
		{
			get
			{
				return this.Description(DescriptionUsages.DescribeAupdatedTitle);
			}
		}

		string IManagedObject.Description
		{
			get
			{
				return this.Description(DescriptionUsages.UpdatedContext);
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
			// Listeners are disposed before the transition type is removed from its source state's
			// list.
			Dispose();
			((ENCTransitionTypes)this.mSourceState.TransitionTypes).Remove(this);
		}

		void IManagedObject.Rename(string newName)
		{
			try
			{
				// A KeyNotFoundException from the lookup means the name is free. Finding this same
				// object allows renaming to the current name, and any other result counts as a
				// clash.
				ITransitionType trans = this.mSourceState.TransitionTypes[newName];
				if(trans != this)
				{
					throw (new ArgumentException("the name \"" + newName + "\" is already used in " + this.Container.Description())); 
				}
			}
			catch(KeyNotFoundException)
			{
			}
			string oldName = this.Name;
			this.Name = newName;
			// If saving fails, the old name is restored before the exception is rethrown, so the
			// in-memory name matches what is stored.
			try
			{
				this.Save();
			}
			catch(Exception)
			{
				this.Name = oldName;
				throw;
			}
		}

		void IManagedObject.Move(int delta)
		{
			((ENCTransitionTypes)this.mSourceState.TransitionTypes).Move(this, delta);
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if (mTransitionListeners != null)
			{
				mTransitionListeners.Dispose();
				// Clearing the field lets TransitionListeners create a new, empty collection if it
				// is read after disposal.
				mTransitionListeners = null;
			}			
			GC.SuppressFinalize(this);
		}
		#endregion

		internal void OnTransitionVisible(TransitionEnabledEventArgs e)
		{
			// Listener tags are checked before subscribers are told about visibility or
			// enablement.
			this.GetAddins();
			if (TransitionVisible != null)
			{
				TransitionVisible(this, e);
			}
		}

		internal void OnTransitionEnabled(TransitionEnabledEventArgs e)
		{
			this.GetAddins();
			if (TransitionEnabled != null)
			{
				TransitionEnabled(this, e);
			}
		}
		
		private void GetAddins()
    {
      ((ENCAddinHosts)this.TransitionListeners).CheckTags();
    }

		internal void OnPreparingTransition(TransitionPreparingEventArgs e)
		{
			// Each event is raised only when it has subscribers.
			if (TransitionPreparing != null)
			{
				TransitionPreparing(this, e);
			}
		}

		internal void OnAddingTransition(TransitionAddingEventArgs e)
		{
			if (TransitionAdding != null)
			{
				TransitionAdding(this, e);
			}
		}

		internal void OnAddedTransition(TransitionAddedEventArgs e)
		{
			if (TransitionAdded != null)
			{
				TransitionAdded(this, e);
			}
		}
		public event EventHandler<TransitionEnabledEventArgs> TransitionVisible;
		public event EventHandler<TransitionEnabledEventArgs> TransitionEnabled;
		public event EventHandler<TransitionPreparingEventArgs> TransitionPreparing;
		public event EventHandler<TransitionAddingEventArgs> TransitionAdding;
		public event EventHandler<TransitionAddedEventArgs> TransitionAdded;
	}
}
