/*
 * Shows the sections of one section set inside a user control, either as tab pages or as a record
 * bar with first, previous, combo, next and last navigation, plus a left toolbar of form tools and
 * a section context menu. In Tabs mode only the selected tab holds a SectionView; in Buttons mode
 * that view hangs off mRecordBar.Tag, and SelectedView reads whichever applies. Connection events
 * for refreshes, added, moved, removed or renamed sections, and content changes drive redisplay
 * and menu invalidation. Menus are validated lazily: InvalidateMenus clears a flag and
 * ValidateMenus rebuilds only when it is clear. Nesting counters mute reentrant tab, validation
 * and layout work, and every increment is paired with a decrement in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// this class instantiates the controls that display the contents of
	/// a section set and manages their redisplay as the current section changes
	/// </summary>
	public class SectionSetView : UserControl, ICollectionView, ISectionView, ISectionCellView
	{
		#region Constructor

		public SectionSetView()
		{
			InitializeComponent();
			mSuppressValidateSection = 0;
			// Attaching mSectionMenu as the control's ContextMenuStrip lets a right-click anywhere
			// on the control open the section menu, and its Opening handler revalidates the items
			// first.
			this.ContextMenuStrip = mSectionMenu;
		}

		#endregion

		#region Constants

		/// <summary>
		/// Subtracted from toolStrip1.MaximumSize.Width (81 in the designer) to get the widest
		/// single-line label allowed on drop-down form tools and the new-section button: 81 - 14 =
		/// 67 pixels.
		/// </summary>
		const int kToolStripMenuItemBorderWidth = 14;
		/// <summary>
		/// The plain ToolStripButton counterpart of the constant above: 81 - 4 = 77 pixels before a
		/// form tool label is split onto two lines.
		/// </summary>
		const int kToolStripButtonBorderWidth = 4;

		#endregion

		#region Instance Data

		/// <summary>
		/// Supplies Connection when assigned and receives the forwarded ICollectionView calls;
		/// ValidateMenus and ValidateData return at once while it is null.
		/// </summary>
		ConnectionView mConnectionView;
		/// <summary>
		/// SetSectionSet sets this back to Tabs whenever a different, non-null section set is
		/// shown.
		/// </summary>
		SectionViewType mSectionViewType = SectionViewType.Tabs;
		SectionSetView mParentSectionSetView;
		IConnection mConnection;
		ISectionSet mSectionSet;
		/// <summary>
		/// Index of the section actually on screen, or -1 for none. In Tabs mode the
		/// SelectedSection and SelectedIndex getters overwrite it from mTabStrip.SelectedIndex;
		/// CheckSectionLeaving and RevertSelectedTab read it as the tab being left.
		/// </summary>
		int mDisplayedIndex;
		int mSelectedIndex;
		bool readOnly;
		/// <summary>
		/// Cleared by InvalidateMenus and set by ValidateMenus, so repeated ValidateMenus calls
		/// cost nothing until something marks the menus stale again.
		/// </summary>
		bool mAreMenusValid;
		/// <summary>
		/// True while code rewrites the combo's items or selection, so
		/// mCurSectionCombo_SelectedIndexChanged does not treat those programmatic changes as user
		/// navigation.
		/// </summary>
		bool mInValidateRecordBarList;
		ImageList mFormToolImageList;
		ImageList mSectionImageList;
		IContainer components;
		ToolStripContainer mFormToolContainer;
		ToolStrip toolStrip1;
		/// <summary>
		/// Nesting counter; while above zero, ValidateData and tabPage_Validating skip validating
		/// the current section view, and CanValidateSection reports false.
		/// </summary>
		int mSuppressValidateSection;
		/// <summary>
		/// Nesting counter; while above zero, mTabStrip_SelectedIndexChanged returns at once, so
		/// adding, clearing or programmatically selecting tabs does not enter a section or run the
		/// leaving check.
		/// </summary>
		int mSuppressTabStripClick;
		/// <summary>
		/// Nesting counter; while above zero, a tab change skips CheckSectionLeaving but still
		/// enters the newly selected section.
		/// </summary>
		int suppressSectionLeaving;
		/// <summary>
		/// Depth of PushSuspendLayout calls; layout is suspended on the first push and resumed only
		/// when the matching last pop brings it back to zero.
		/// </summary>
		int suspendLayoutCount;
		/// <summary>
		/// When true, the next tab selection change is swallowed once and the flag is cleared.
		/// </summary>
		bool mCancelNextTabStripClick;
		/// <summary>
		/// Always item 0 of toolStrip1; RemoveFormControls deletes items from index 1 onward, so
		/// this button survives every form tool rebuild.
		/// </summary>
		ToolStripDropDownButton mNewDefaultSectionButton;
		ToolStripContainer mRecordBarContainer;
		ToolStrip mRecordBar;
		ToolStripButton mFirstButton;
		ToolStripButton mPreviousButton;
		ToolStripDropDownButton mSectionIcon;
		ToolStripComboBox mCurSectionCombo;
		ToolStripButton mNextButton;
		ToolStripButton mLastButton;
		private Label mLoadingFormBox;
		private TabControl mTabStrip;
		private ToolStripMenuItem mCutSectionToolStripMenuItem;
		private ToolStripMenuItem mCopySectionToolStripMenuItem;
		private ToolStripMenuItem mPasteSectionToolStripMenuItem;
		private ToolStripSeparator mSectionToolStripSeparator1;
		private ToolStripMenuItem mMoveSectionUpToolStripMenuItem;
		private ToolStripMenuItem mMoveSectionDownToolStripMenuItem;
		private ToolStripSeparator mSectionToolStripSeparator2;
		private ToolStripMenuItem mDeleteSectionToolStripMenuItem;
		private ToolStripMenuItem mRenameSectionToolStripMenuItem;
		private ToolStripSeparator mSectionToolStripSeparator3;
		private ToolStripSeparator mSectionToolStripSeparator4;
		private ToolStripMenuItem mRefreshToolStripMenuItem;
		private ToolStripMenuItem mDuplicateSectionToolStripMenuItem;
		ContextMenuStrip mSectionMenu;
		ToolStripMenuItem mCutMenu;
		ToolStripMenuItem mCopyMenu;
		ToolStripMenuItem mPasteMenu;
		ToolStripSeparator mSectionBar1;
		ToolStripMenuItem mMoveUpMenu;
		ToolStripMenuItem mMoveDownMenu;
		ToolStripMenuItem mDuplicateMenu;
		ToolStripMenuItem mDeleteMenu;
		ToolStripMenuItem mRenameMenu;
		ToolStripMenuItem mHideFieldsMenu;
		ToolStripSeparator mSectionBar2;
		ToolStripSeparator mSectionBar3;
		ToolStripSeparator mSectionBar4;
		ToolStripMenuItem mRefreshMenu;

		#endregion

		#region Event Sources

		/// <summary>
		/// The delegates subscribed to the connection are kept so the same instances can be removed
		/// later; sectionAddedEventHandler being non-null doubles as the flag that the subscription
		/// exists.
		/// </summary>
		private EventHandler<CollectionEventArgs> collectionRefreshingHandler;
		private EventHandler<CollectionEventArgs> collectionRefreshedHandler;
		private EventHandler<CollectionEventArgs> changesMonitoredEventHandler;
		private EventHandler<ContentChangingEventArgs> contentChangingEventHandler;
		private EventHandler<ContentObjectChangedEventArgs> contentChangedEventHandler;
		private EventHandler<SectionAddedEventArgs> sectionAddedEventHandler;
		private EventHandler<SectionEventArgs> sectionMovedEventHandler;
		private EventHandler<SectionEventArgs> sectionRemovedEventHandler;
		private EventHandler<SectionEventArgs> sectionRenamedEventHandler;

		/// <summary>
		/// The public events use explicit accessors over the private delegate fields below, which
		/// the On... methods and ValidateMenus invoke directly.
		/// </summary>
		public event EventHandler MenusValidated
		{
			add { menusValidatedHandler += value; }
	 		remove { menusValidatedHandler -= value; }
		}
		
		public event EventHandler SelectionChanged
		{
			add { selectionChangedHandler += value; }
			remove { selectionChangedHandler -= value; }
		}
		
		public event EventHandler<SectionAddedEventArgs> SectionAdded
		{
			add { sectionAddedHandler += value; }
			remove { sectionAddedHandler -= value; }
		}
		
		public event EventHandler<SectionEventArgs> SectionDeleted
		{
			add { sectionDeletedHandler += value; }
			remove { sectionDeletedHandler -= value; }
		}
		
		public event EventHandler<SectionCancelEventArgs> SectionLeaving
		{
			add { sectionLeavingHandler += value; }
			remove { sectionLeavingHandler -= value; }
		}
		
		public event EventHandler SectionSelected
		{
			add { sectionSelectedHandler += value; }
			remove { sectionSelectedHandler -= value; }
		}
		
		public event EventHandler SectionSetClearing
		{
			add { sectionSetClearingHandler += value; }
			remove { sectionSetClearingHandler -= value; }
		}

		#endregion

        #region Event Handlers

		/// <summary>
		/// Backing delegates for the public events above; each is null until a handler is added, so
		/// every raise checks for null first.
		/// </summary>
		private EventHandler menusValidatedHandler;
		private EventHandler selectionChangedHandler;
		private EventHandler<SectionAddedEventArgs> sectionAddedHandler;
		private EventHandler<SectionEventArgs> sectionDeletedHandler;
		private EventHandler<SectionCancelEventArgs> sectionLeavingHandler;
		private EventHandler sectionSelectedHandler;
		private EventHandler sectionSetClearingHandler;

		#endregion

		#region Public Members

		#region ConnectionView

		/// <summary>
		/// Assigning a non-null view also assigns its Connection, which subscribes this control to
		/// that connection's events; assigning null leaves the current connection in place.
		/// </summary>
		public ConnectionView ConnectionView
		{
			get { return mConnectionView; }
			set
			{
				mConnectionView = value;
				if (value != null)
					Connection = value.Connection;
			}
		}

		#endregion

		#region Connection

		public virtual IConnection Connection
		{
			get { return mConnection; }
			set
			{
				// Reassigning the same instance is a no-op, so repeated assignments through
				// ConnectionView do not resubscribe.
				if (!ReferenceEquals(mConnection, value))
				{
					// Moving directly from one non-null connection to another throws; the
					// connection must first be set to null, as Dispose does.
					if (mConnection != null && value != null)
						throw new InvalidOperationException("the connection of a SectionSetView can only be set once");
					// Unsubscribing needs the old connection, so it happens before the field is
					// overwritten. Both casts require an ENCConnection, and any other IConnection
					// implementation throws InvalidCastException.
					if (value == null && mConnection != null)
						RemoveEventHandlers((ENCConnection)mConnection);
					mConnection = value;
					if (value != null)
						AddEventHandlers((ENCConnection)value);
				}
			}
		}

		/// <summary>
		/// Casts mConnection, so reading this before a connection is set throws a
		/// NullReferenceException.
		/// </summary>
		private bool IsConnected
		{
			get { return ((ENCConnection)mConnection).IsConnected; }
		}

		/// <summary>
		/// The null check on sectionAddedEventHandler prevents a second subscription of the same
		/// handlers if this is called twice.
		/// </summary>
		private void AddEventHandlers(ENCConnection value)
		{
			if (sectionAddedEventHandler == null)
			{
				collectionRefreshingHandler = new EventHandler<CollectionEventArgs>(this.mConnection_CollectionRefreshing);
				collectionRefreshedHandler = new EventHandler<CollectionEventArgs>(this.mConnection_CollectionRefreshed);
				changesMonitoredEventHandler = new EventHandler<CollectionEventArgs>(this.mConnection_ChangesMonitored);
				contentChangingEventHandler = new EventHandler<ContentChangingEventArgs>(this.mConnection_ContentChanging);
				contentChangedEventHandler = new EventHandler<ContentObjectChangedEventArgs>(this.mConnection_ContentChanged);
				sectionAddedEventHandler = new EventHandler<SectionAddedEventArgs>(this.Connection_SectionAdded);
				sectionMovedEventHandler = new EventHandler<SectionEventArgs>(this.Connection_SectionMoved);
				sectionRemovedEventHandler = new EventHandler<SectionEventArgs>(this.Connection_SectionRemoved);
				sectionRenamedEventHandler = new EventHandler<SectionEventArgs>(this.Connection_SectionRenamed);
				value.CollectionRefreshing += collectionRefreshingHandler;
				value.CollectionRefreshed += collectionRefreshedHandler;
				value.ChangesMonitored += changesMonitoredEventHandler;
				value.ContentChanging += contentChangingEventHandler;
				value.ContentChanged += contentChangedEventHandler;
				value.SectionAdded += sectionAddedEventHandler;
				value.SectionMoved += sectionMovedEventHandler;
				value.SectionRemoved += sectionRemovedEventHandler;
				value.SectionRenamed += sectionRenamedEventHandler;
			}
		}

		/// <summary>
		/// Nulls the stored delegates after removing them, so a later AddEventHandlers subscribes
		/// afresh.
		/// </summary>
		private void RemoveEventHandlers(ENCConnection value)
		{
			if (sectionAddedEventHandler != null)
			{
				value.CollectionRefreshing -= collectionRefreshingHandler;
				value.CollectionRefreshed -= collectionRefreshedHandler;
				value.ChangesMonitored -= changesMonitoredEventHandler;
				value.ContentChanging -= contentChangingEventHandler;
				value.ContentChanged -= contentChangedEventHandler;
				value.SectionAdded -= sectionAddedEventHandler;
				value.SectionMoved -= sectionMovedEventHandler;
				value.SectionRemoved -= sectionRemovedEventHandler;
				value.SectionRenamed -= sectionRenamedEventHandler;
				collectionRefreshingHandler = null;
				collectionRefreshedHandler = null;
				changesMonitoredEventHandler = null;
				contentChangingEventHandler = null;
				contentChangedEventHandler = null;
				sectionAddedEventHandler = null;
				sectionMovedEventHandler = null;
				sectionRemovedEventHandler = null;
				sectionRenamedEventHandler = null;
			}
		}

		/// <summary>
		/// Acts only when this view shows the top-level section set of the collection being
		/// refreshed, meaning the set's collection is e.Collection and that collection's own
		/// SectionSet is this set; nested views of the same collection fall into the else branch.
		/// </summary>
		private void mConnection_CollectionRefreshing(object sender, CollectionEventArgs e)
		{
			if (this.SectionSet != null && this.SectionSet.Collection != null && ReferenceEquals(this.SectionSet.Collection, e.Collection)
				&& ReferenceEquals(((IENSectionSetHost)this.SectionSet.Collection).SectionSet, this.SectionSet))
			{
				// The keys are remembered because the refresh replaces the section objects, and
				// only keys can find the equivalent section in the new set.
				refreshCollectionKey = this.SectionSet.Key;
				refreshSectionKey = (SelectedSection == null) ? null : SelectedSection.Key;
				// Dropping the views now, which also leaves mSectionSet null, keeps them from
				// touching section objects that the refresh is replacing.
				ClearObjects();
			}
			else
			{
				refreshCollectionKey = null;
				refreshSectionKey = null;
			}
		}
		/// <summary>
		/// Filled by mConnection_CollectionRefreshing and read by mConnection_CollectionRefreshed;
		/// both are null when this view is not refreshing its own collection.
		/// </summary>
		Key refreshCollectionKey;
		Key refreshSectionKey;
		/// <summary>
		/// Runs only for the collection whose key was recorded before the refresh. It looks up the
		/// previously selected section by key in the rebuilt set and redisplays with refresh true,
		/// so the tabs and tools are rebuilt from the new objects.
		/// </summary>
		private void mConnection_CollectionRefreshed(object sender, CollectionEventArgs e)
		{
			if (refreshCollectionKey == e.Collection.Key)
			{
				// When no section was selected, or the selected key no longer exists in the
				// refreshed set, the path is null and ShowContents falls back to the first
				// section, or an empty page if the set has none.
				ISection s = (refreshSectionKey == null || !((IObjectCollection<ISection>)((IENSectionSetHost)e.Collection).SectionSet).ContainsKey(refreshSectionKey))
					? null : ((IObjectCollection<ISection>)((IENSectionSetHost)e.Collection).SectionSet)[refreshSectionKey];
				ShowContents((ENCSectionSet)((IENSectionSetHost)e.Collection).SectionSet, this.readOnly, s, true);
				ValidateMenus();
			}
		}

		/// <summary>
		/// Only changes to this view's own collection matter here; they can alter tool enabled
		/// states, so controls are revalidated without rebuilding the display.
		/// </summary>
		private void mConnection_ChangesMonitored(object sender, CollectionEventArgs e)
		{
			if (this.SectionSet != null && ReferenceEquals(this.SectionSet.Collection, e.Collection))
			{
				ValidateControls();
			}
		}

		#endregion

		#region ParentSectionSetView

		/// <summary>
		/// Non-null for a view nested inside another; ValidateMenus then hides the Refresh menu
		/// unless form design applies.
		/// </summary>
		public SectionSetView ParentSectionSetView
		{
			get { return mParentSectionSetView; }
			set { mParentSectionSetView = value; }
		}

		#endregion

		#region SectionSet

		public ISectionSet SectionSet
		{
			get { return mSectionSet; }
		}
		#endregion

		#region CanEditCell

		/// <summary>
		/// Three gates in order: the cell must be editable, the section set must allow section
		/// updates, and then the field answers through OnSectionCellEditEnabled, whose Response on
		/// the request object is returned.
		/// </summary>
		public bool CanEditCell(ISectionCell sectionCell)
		{
			//if there is no editing control, we cannot edit the cell regardless
			if (!sectionCell.IsEditable)
				return false;
			//if we can't update sections, we can't edit a cell
			if (!this.CanUpdateSections)
				return false;
			// The request object carries the answer back from the field's handler, so its Response
			// after the call is the final verdict.
			SectionCellQuestionEventArgs request = new SectionCellQuestionEventArgs(sectionCell);
			((ENCField)sectionCell.Field).OnSectionCellEditEnabled(request);
			return request.Response;
		}

		#endregion

		#region SectionViewType

		public SectionViewType SectionViewType
		{
			get { return mSectionViewType; }
		}

		/// <summary>
		/// With updateView false only the stored type changes, for callers that will redisplay
		/// themselves. Otherwise the current view is torn down and the same section index is shown
		/// again in the new layout.
		/// </summary>
		public void SetSectionViewType(SectionViewType newSectionViewType, bool updateView)
		{
			if (mSectionViewType != newSectionViewType)
			{
				if (updateView)
				{
					// Validating first lets pending edits in the current section view be checked
					// before that view is destroyed; a validation exception stops the switch
					// before anything is removed.
					ValidateData();
					int k = mDisplayedIndex;
					this.PushSuspendLayout();
					try
					{
						this.RemoveFormControls();
						mSectionViewType = newSectionViewType;
						this.InvalidateMenus();
						this.SetNavigationControls();
						// Resetting the displayed index forces the redisplay below; Buttons mode
						// would otherwise skip showing an index it believes is already shown.
						mDisplayedIndex = -1;
						if (this.SectionViewType == SectionViewType.Tabs)
						{
							// Example: with five sections and k = 2 the same section reappears; if
							// k is -1 or no longer below the count, only the empty page view is
							// shown. The Tabs path uses InitializeSelectedIndex so the leaving
							// check is skipped.
							if (k >= 0 && k < mSectionSet.Count)
								this.InitializeSelectedIndex(k);
							else
								this.UpdatePageView();
						}
						else
						{
							if (k >= 0 && k < mSectionSet.Count)
								SelectSection(k);
							else
								UpdatePageView();
						}
						this.ValidateMenus();
					}
					finally { PopSuspendLayout(); }
				}
				else
					mSectionViewType = newSectionViewType;
			}
		}
		#endregion

		#region SelectedCollection

		public ICollection SelectedCollection
		{
			get
			{
				if (this.SelectedView == null)
					return null;
				return this.SelectedView.SelectedCollection;
			}
		}

		#endregion

		#region SelectedSection

		/// <summary>
		/// Returns null when no set is shown or the displayed index is outside the set, for
		/// instance -1 after a reset.
		/// </summary>
		public ISection SelectedSection
		{
			get
			{
				// The getter has a side effect: in Tabs mode it copies the tab strip's index into
				// mDisplayedIndex, so callers reading it also refresh the field that
				// CheckSectionLeaving later relies on.
				if (this.SectionViewType == SectionViewType.Tabs)
					mDisplayedIndex = mTabStrip.SelectedIndex;
				if (mSectionSet == null)
					return null;
				if (mDisplayedIndex < 0 || mDisplayedIndex >= mSectionSet.Count)
					return null;
				return mSectionSet[mDisplayedIndex];
			}
			set
			{
				// Null is accepted only when no section set is shown; otherwise it throws. A
				// non-null section is selected by its Index through the SelectedIndex setter.
				if (value == null)
				{
					if (mSectionSet != null)
						throw new ArgumentNullException("value");
				}
				else
					SelectedIndex = value.Index;
			}
		}

		#endregion

		#region SelectedView

		/// <summary>
		/// Tabs mode reads the SectionView stored in the selected tab's Tag; any other mode reads
		/// mRecordBar.Tag. It returns null before a view has been created or after it has been
		/// disposed and its Tag cleared.
		/// </summary>
		protected SectionView SelectedView
		{
			get
			{
				SectionViewType sectionViewType = this.SectionViewType;
				if (sectionViewType == SectionViewType.Tabs)
				{
					if (mTabStrip.TabPages.Count > 0 && mTabStrip.SelectedTab != null)
						if (mTabStrip.SelectedTab.Tag is SectionView)
							return (SectionView)mTabStrip.SelectedTab.Tag;
					return null;
				}
				else
				{
					if (mRecordBar.Tag is SectionView)
						return (SectionView)mRecordBar.Tag;
					return null;
				}
			}
		}

		#endregion

		#region GetFieldControl

		public IENFieldControl GetFieldControl(IField field)
		{
			if (this.SelectedView == null)
				return null;
			return this.SelectedView.GetFieldCtl(field);
		}

		#endregion

		#region SelectedObject
		/// <summary>
		/// When focus is inside the section view, the object the view reports as selected wins;
		/// otherwise the whole section is the selected object.
		/// </summary>
		public IENObject SelectedObject
		{
			get
			{
				if (this.SelectedSection == null)
					return null;
				else
				{
					if (this.SelectedView != null && this.SelectedView.ContainsFocus)
						return this.SelectedView.SelectedObject;
					return this.SelectedSection;
				}
			}
		}
		#endregion

		#region ReadOnly

		/// <summary>
		/// A change only marks the menus stale; they are rebuilt on the next ValidateMenus call.
		/// </summary>
		public bool ReadOnly
		{
			get { return this.readOnly; }
			set
			{
				if (this.readOnly != value)
				{
					this.readOnly = value;
					this.InvalidateMenus();
				}
			}
		}
		#endregion

		#region SetTabStripData

		/// <summary>
		/// Rebuilds one tab page per section in set order. Existing SectionViews are disposed and
		/// new pages start with a null Tag, because EnterSelectedSection creates the view for
		/// whichever tab gets selected.
		/// </summary>
		private void SetTabStripData()
		{
			// Clearing and adding pages moves the tab strip's selection, which would otherwise run
			// mTabStrip_SelectedIndexChanged and enter a section halfway through the rebuild.
			mSuppressTabStripClick++;
			if (mTabStrip.TabPages.Count > 0 && mTabStrip.SelectedTab != null)
				if (mTabStrip.SelectedTab.Tag is SectionView)
					((SectionView)mTabStrip.SelectedTab.Tag).Visible = false;
			mTabStrip.Visible = false;
			try
			{
			this.SuspendLayout();
			SectionView sectionView;
			// Disposes the SectionView attached to any page before the pages themselves are
			// cleared, and nulls the Tag so SelectedView never returns a disposed view.
			foreach (TabPage oldTabPage in mTabStrip.TabPages)
			{
				if (oldTabPage.Tag is SectionView){
					sectionView = (SectionView)oldTabPage.Tag;
					sectionView.Dispose();
					oldTabPage.Tag = null;
				}
			}
			this.mTabStrip.TabPages.Clear();
				this.ResumeLayout(false);
				TabPage tabPage;
				if (mSectionSet != null)
					foreach (ISection section in mSectionSet)
					{
						tabPage = CreateSectionTabPage(section);
						mTabStrip.TabPages.Add(tabPage);
					}
			}
			finally
			{
				// Runs even if creating a page throws: the tab strip is shown only when it has
				// pages, and the content panel becomes transparent when there are none.
				mTabStrip.Visible = mTabStrip.TabPages.Count > 0;
				mFormToolContainer.ContentPanel.BackColor = (mTabStrip.TabPages.Count > 0) ?
					SystemColors.Control : Color.Transparent;
				mSuppressTabStripClick--;
			}
		}
		#endregion

		#endregion

		#region Private/Protected Members

		#region SetNavigationControls

		/// <summary>
		/// Switches the visible navigation for the current view type. Tabs disposes the record
		/// bar's view and rebuilds tab pages; Buttons hides the tabs, shows the record bar and
		/// clears the tab pages; None hides the record bar and clears the tab pages.
		/// </summary>
		private void SetNavigationControls()
		{
			switch (this.SectionViewType)
			{
				case SectionViewType.None:
					this.mTabStrip.Visible = mTabStrip.TabPages.Count > 0;
					if (this.mRecordBarContainer.TopToolStripPanelVisible)
						this.mRecordBarContainer.TopToolStripPanelVisible = false;
					this.mLoadingFormBox.Visible = false;
					if (this.mTabStrip.TabPages.Count > 0)
						this.ClearTabStripForms();
					break;
				case SectionViewType.Tabs:
					// The record bar's view is disposed before tabs are built, so only one
					// SectionView exists at a time across both layouts.
					this.DisposeRecordBarTag();
					if (this.mRecordBarContainer.TopToolStripPanelVisible)
						this.mRecordBarContainer.TopToolStripPanelVisible = false;
					this.mLoadingFormBox.Visible = false;
					this.mTabStrip.Visible = mTabStrip.TabPages.Count > 0;
					this.SetTabStripData();
					break;
				case SectionViewType.Buttons:
					// In Buttons mode the tab pages are cleared but the record bar's view is not
					// created here; CompleteShowSection creates it when a section is shown.
					if (this.mTabStrip.Visible)
						this.mTabStrip.Visible = false;
					// The section record bar is now in a dock style = top in the mFormToolContainer.
					if (!this.mRecordBarContainer.TopToolStripPanelVisible)
						this.mRecordBarContainer.TopToolStripPanelVisible = true;
					// Resize the combo box to fit the top section toolbar.
					this.ResizeSectionComboBox();
					if (this.mTabStrip.TabPages.Count > 0)
						this.ClearTabStripForms();
					this.mLoadingFormBox.Visible = false;
					break;
			}
		}

		#endregion

		#region AddSectionToNavigationControls

		/// <summary>
		/// Only Tabs mode inserts anything, a page at the new section's index. The Buttons combo is
		/// instead rebuilt lazily, because Connection_SectionAdded clears its items.
		/// </summary>
		private void AddSectionToNavigationControls(ISection section)
		{
			switch (this.SectionViewType)
			{
				case SectionViewType.None:
					break;
				case SectionViewType.Tabs:
					mSuppressTabStripClick++;
					try
					{
						TabPage tabPage = this.CreateSectionTabPage(section);
						mTabStrip.TabPages.Insert(section.Index, tabPage);
					}
					finally
					{
						this.mTabStrip.Visible = mTabStrip.TabPages.Count > 0;
						mFormToolContainer.ContentPanel.BackColor = (mTabStrip.TabPages.Count > 0) ?
							SystemColors.Control : Color.Transparent;
						mSuppressTabStripClick--;
					}
					// If the tab strip's selected index now points at the inserted position, that
					// tab holds the new section, so SelectedIndex is reassigned to display it
					// properly.
					if (mTabStrip.SelectedIndex == section.Index)
					{
						this.SelectedIndex = section.Index;
					}
					break;
				case SectionViewType.Buttons:
					break;
			}
		}

		#endregion

		#region CreateSectionTabPage

		/// <summary>
		/// Builds an empty tab page for a section; its SectionView is attached later by
		/// EnterSelectedSection.
		/// </summary>
		private TabPage CreateSectionTabPage(ISection section)
		{
			// Ampersands are doubled so a section name such as "A&B" shows literally instead of
			// underlining a mnemonic character.
			TabPage tabPage = new TabPage(section.Name.Replace("&", "&&"));
			// Sections whose configuration has no encoded icon use image 0, the generic section
			// icon.
			if (section.SectionConfiguration.EncodedIcon.Length == 0)
				tabPage.ImageIndex = 0;
			else
			{
				// Decoded icons are cached in the tab strip's image list under the configuration
				// name, so each configuration's base64 icon is decoded once until SetSectionSet
				// trims the list back to image 0.
				if (!mTabStrip.ImageList.Images.ContainsKey(section.SectionConfiguration.Name))
					mTabStrip.ImageList.Images.Add(section.SectionConfiguration.Name,
						new Icon(new MemoryStream(Convert.FromBase64String(section.SectionConfiguration.EncodedIcon))));
				tabPage.ImageIndex = mTabStrip.ImageList.Images.IndexOfKey(section.SectionConfiguration.Name);
			}
			// A null Tag marks a page with no view yet; EnterSelectedSection creates the view when
			// the page is selected.
			tabPage.Tag = null;
			tabPage.Padding = new Padding(4, 4, 4, 0);
			tabPage.BackColor = SystemColors.Control;
			tabPage.Validating += new CancelEventHandler(tabPage_Validating);
			return tabPage;
		}

		#endregion

		#region ClearForm

		/// <summary>
		/// clears the form of all sections
		/// </summary>
		private void ClearForm()
		{
			this.ClearTabStripForms();
			this.DisposeRecordBarTag();
		}

		#endregion

		#region ClearTabStripForms

		/// <summary>
		/// Tears down the tab pages in a fixed order: each view's Section is detached first, the
		/// selection is cleared, and only then are the views disposed and the pages removed.
		/// Skipped entirely once the tab strip itself has been disposed.
		/// </summary>
		private void ClearTabStripForms()
		{
			if (!mTabStrip.IsDisposed)
			{
				SectionView sectionView;
				// Detaching the section before anything is disposed means no view still holds a
				// section while the selection changes below.
				foreach (TabPage oldTabPage in mTabStrip.TabPages)
				{
					if (oldTabPage.Tag is SectionView)
					{
						sectionView = (SectionView)oldTabPage.Tag;
						sectionView.Section = null;
					}
				}
				// Clearing the selection would otherwise fire the tab handler and try to enter a
				// section that is being torn down.
				this.mSuppressTabStripClick++;
				mTabStrip.SelectedTab = null;
				this.mSuppressTabStripClick--;
				
				foreach (TabPage oldTabPage in mTabStrip.TabPages)
				{
					if (oldTabPage.Tag is SectionView)
					{
						sectionView = (SectionView)oldTabPage.Tag;
						sectionView.Dispose();
						oldTabPage.Tag = null;
					}
				}
				this.mSuppressTabStripClick++;
				this.mTabStrip.TabPages.Clear();
				this.mSuppressTabStripClick--;
			}
		}

		#endregion

		#region ClearObjects

		/// <summary>
		/// Used when the connection is about to refresh this view's collection: it removes tools
		/// and views and forgets the set without raising SectionSetClearing, unlike SetSectionSet.
		/// </summary>
		internal void ClearObjects()
		{
			this.PushSuspendLayout();
			try
			{
				this.RemoveFormControls();
				this.ClearForm();
				this.mSectionSet = null;
			}
			finally 
			{
				this.PopSuspendLayout(); 
			}
		}
		#endregion

		#region SetSectionSet

		/// <summary>
		/// sets the section set that is displayed by this view
		/// </summary>
		/// <param name="sectionSet">the section set to display</param>
		/// <param name="selectedIndex">the index of the section to select</param>
		private void SetSectionSet(ISectionSet sectionSet, int selectedIndex)
		{
			// Kept so the code below can tell whether a different set is replacing the current
			// one.
			ISectionSet old = this.mSectionSet;
			this.PushSuspendLayout();
			try
			{
				// SectionSetClearing fires only when a non-null set is replaced by a different
				// one, not when the same set is redisplayed.
				if (mSectionSet != null && mSectionSet != sectionSet)
					this.OnSectionSetClearing(new EventArgs());
				this.RemoveFormControls();
				// Removes every cached section icon except index 0, the generic icon that
				// CreateSectionTabPage falls back to. Counting down to 1 keeps the remaining
				// indices valid while items are removed.
				if (mTabStrip.ImageList != null)
					//the first image is the generic section icon
					for (int i = mTabStrip.ImageList.Images.Count - 1; i > 0; i--)
						mTabStrip.ImageList.Images.RemoveAt(i);
				mSectionSet = sectionSet;
				if (sectionSet == null)
				{
					this.ClearForm();
				}
				else
				{
					this.mSelectedIndex = selectedIndex;
					mDisplayedIndex = -1;
					// Only a new set resets the view type to Tabs and tells an
					// IENCSectionContainer container that this view is now showing it;
					// redisplaying the same set keeps the current type.
					if (old != mSectionSet)
					{
						mSectionViewType = SectionViewType.Tabs;
						if (mSectionSet != null && mSectionSet.Container is IENCSectionContainer)
							((IENCSectionContainer)mSectionSet.Container).ShowingSectionSet(this);
					}
					this.mSelectedIndex = selectedIndex;
					mDisplayedIndex = -1;
					// Emptying the combo makes ValidateRecordBarText and ValidateRecordBarList
					// refill it from the new set.
					this.mCurSectionCombo.Items.Clear();
					this.SetNavigationControls();
					if (this.mSectionSet != null)
						SelectedSectionChanged(selectedIndex);
					// A newly shown set resets HasAttemptedSave on its collection.
					if (this.mSectionSet != old && this.mSectionSet != null && this.mSectionSet.Collection != null)
						((ENCCollection)this.mSectionSet.Collection).HasAttemptedSave = false;
				}
			}
			finally
			{
				this.PopSuspendLayout();
			}
		}

		private void SelectedSectionChanged(int selectedIndex)
		{
			this.CompleteShowSection(selectedIndex);
		}
		
		#endregion

		#region ShowContents

		/// <summary>
		/// presents the contents of a given ENCSectionSet
		/// </summary>
		/// <param name="sectionSet">the section set to be displayed</param>
		/// <param name="path">the section or xpath within the data object to display</param>
		public virtual void ShowContents(ISectionSet sectionSet, bool readOnly, object path, bool refresh)
		{
			this.PushSuspendLayout();
			try
			{
				if (refresh || sectionSet != mSectionSet)
					this.RemoveFormControls();
				this.ReadOnly = readOnly;
				if (path == null)
				{
					// Without refresh and with the same set already shown, the tabs and views are
					// reused and only the selection below changes.
					bool setSectionSet = refresh || !ReferenceEquals(sectionSet, mSectionSet);
					if (setSectionSet)
						this.SetSectionSet(sectionSet, -1);
					if (this.mSectionSet == null)
						this.UpdatePageView();
					else
						if (mSectionSet.Count > 0)
							this.SelectSection(0);
						else
							this.UpdatePageView();
				}
				else if (path is ENCSection)
				{
					ENCSection section = (ENCSection)path;
					bool setSectionSet = refresh || !ReferenceEquals(sectionSet, mSectionSet);
					if (setSectionSet)
						this.SetSectionSet(sectionSet, section.Index);
					// When the set was just rebuilt with this section's index, CompleteShowSection
					// has normally displayed it already and no second selection is needed.
					if (this.SelectedIndex != section.Index)
						if (1 <= this.mSectionSet.Count)
							this.SelectSection(section.Index);
						else
							this.UpdatePageView();
				}
				else
				{
					// The XmlElement branch uses the != operator, which may be overloaded by the
					// interface types, while the branches above use ReferenceEquals.
					if (refresh || sectionSet != mSectionSet)
						this.SetSectionSet(sectionSet, -1);
					if (ReferenceEquals(sectionSet, mSectionSet))
					{
						// Validation is suppressed while the path is followed, so moving between
						// sections to reach the target does not validate each section passed
						// through.
						this.mSuppressValidateSection++;
						try
						{
							try
							{
								this.ShowPath((XmlElement)path);
							}
							catch (Exception e)
							{
								// Failures are reported rather than thrown, including an
								// InvalidCastException when path is neither an ENCSection nor an
								// XmlElement, and the first section is then shown so the view is
								// not left blank.
								ErrorReport.Show(e, "Error Showing Contents", this.mSectionSet.Connection);
								//set the selected section index to zero if there is an error
								if (this.mSectionSet.Count > 0)
									this.SelectSection(0);
							}
						}
						finally
						{
							this.mSuppressValidateSection--;
						}
					}
				}
			}
			finally
			{
				// Runs on every exit path, so tool visibility and enabled states match whatever
				// ended up displayed.
				this.ValidateControls();
				this.PopSuspendLayout();
			}
		}
		
		#endregion

		#region ShowPath

		/// <summary>
		/// show the Path indicated by the specified XmlElement
		/// </summary>
		/// <param name="path">an XmlElement that specifies the section, 
		///	field group and field to display</param>
		public virtual void ShowPath(XmlElement path)
		{
			// A null path only revalidates the menus. Otherwise the element must be named after
			// the container's SectionNodeName, or an ArgumentException is thrown.
			if (path != null)
			{
				// The section is found by the "key" attribute, then by the one-based "position"
				// attribute (position="3" selects index 2), and then by "name"; an element with
				// none of them throws.
				if (path.Name == mSectionSet.Container.SectionNodeName)
				{
                    // Get the section, possibly using the key, position or name of the specified section.
					ISection section;
                    Key key;
					// A key lookup throws ArgumentException unless the key is already cached in
					// the set.
					if (path.HasAttribute("key"))
					{
                        key = new Key(path.GetAttribute("key"));
                        if (!this.mSectionSet.IsCached(key))
							throw new ArgumentException(String.Format(
								"{1} does not contain a {0} with the key \"{2}\"",
								this.mSectionSet.Container.SectionNodeName, mSectionSet.Description(), key.ToString()));
						section = this.mSectionSet[key];
					}
					else if (path.HasAttribute("position"))
						section = this.mSectionSet[int.Parse(path.GetAttribute("position")) - 1];
					else if (path.HasAttribute("name"))
						section = this.mSectionSet[path.GetAttribute("name")];
					else
						throw new ArgumentException("the specified path does not contain a recognizable description of a section");
					// The section is reselected only if it differs from the displayed one or no
					// view exists, which avoids rebuilding a view that already shows it.
					if (!ReferenceEquals(this.SelectedSection, section) || this.SelectedView == null)
                        // Select the found section.
						this.SelectSection(section.Index);
					// The next child element of the path describes a field group or field inside
					// the section, so it is passed down to the section view to continue resolving.
					XmlElement child = XmlCommand.GetPathChild(path);
					//display the next level of path
					if (child != null && this.SelectedView != null)
						this.SelectedView.ShowPath(child);
				}
				else
					throw new ArgumentException("Unrecognized path node \"" + path.Name + "\" in a sections view control");
			}
			this.ValidateMenus();
		}

		#endregion

		#region Validation and Display Helper Methods

		/// <summary>
		/// Only the outermost push suspends layout, so nested callers such as ShowContents calling
		/// SetSectionSet calling RemoveFormControls pay for one layout at the end.
		/// </summary>
		private void PushSuspendLayout()
		{
			if (this.suspendLayoutCount == 0)
			{
				mFormToolContainer.SuspendLayout();
				mFormToolContainer.ContentPanel.SuspendLayout();
				this.toolStrip1.SuspendLayout();
			}
			this.suspendLayoutCount++;
		}

		private void PopSuspendLayout()
		{
			// Resumes and performs layout only when the count returns to zero. An unmatched pop
			// would drive the count negative and no later pop would resume layout, which is why
			// every caller pops in a finally block.
			if (--this.suspendLayoutCount == 0)
			{
				this.toolStrip1.ResumeLayout(false);
				mFormToolContainer.ResumeLayout(false);
				mFormToolContainer.ContentPanel.ResumeLayout(false);
				this.mFormToolContainer.PerformLayout();
				this.mFormToolContainer.LeftToolStripPanel.PerformLayout();
				this.toolStrip1.PerformLayout();
			}
		}

		/// <summary>
		/// Clears the form tool buttons from the left toolbar while keeping the new-section button
		/// at index 0.
		/// </summary>
		private void RemoveFormControls()
		{
			this.PushSuspendLayout();
			try
			{
					// Always removes index 1, so the loop ends when only the new-section button
					// remains; an empty toolbar would skip the loop.
					while (toolStrip1.Items.Count > 1)
					{
						ToolStripItem currentItem = toolStrip1.Items[1];
						toolStrip1.Items.RemoveAt(1);
						// The owning tool is told its item is going away before the item is
						// disposed.
						if (currentItem.Tag != null && currentItem.Tag is ENCTool)
							((ENCTool)currentItem.Tag).OnToolRemoved(new EventArgs());
						currentItem.Dispose();
					}
			}
			finally { PopSuspendLayout(); }
		}

		/// <summary>
		/// Item names are "FormTool" plus the tool key, so a tool already on the toolbar, for
		/// example offered by both the host and the section configuration, is not added twice.
		/// </summary>
		private void AddFormControl(IFormTool ft, Graphics g)
		{
			ToolStripItem btn = toolStrip1.Items["FormTool" + ft.Key.ToString()];
			if (btn == null)
			{
				// ButtonOnly tools become plain buttons wired to formToolButton_Click; other
				// styles become drop-down buttons whose items ValidateControls loads through
				// formToolDropDown_DropDownOpening.
				if (((ENCTool)ft).OnGettingStyle(this) == ToolType.ButtonOnly)
				{
					btn = new ToolStripButton(this.GetMaxWidthFormToolLabel(ft.Name, g, toolStrip1.MaximumSize.Width - kToolStripButtonBorderWidth),
						((ENCFormTool)ft).Image, null, "FormTool" + ft.Key.ToString());
					btn.TextImageRelation = TextImageRelation.ImageAboveText;
					((ToolStripButton)btn).Click += new EventHandler(this.formToolButton_Click);
				}
				else
				{
					btn = new ToolStripDropDownButton(this.GetMaxWidthFormToolLabel(ft.Name, g, toolStrip1.MaximumSize.Width - kToolStripMenuItemBorderWidth),
						((ENCFormTool)ft).Image, null, "FormTool" + ft.Key.ToString());
					btn.TextImageRelation = TextImageRelation.ImageAboveText;
					ContextMenuStrip cms = new ContextMenuStrip();
					((ToolStripDropDownButton)btn).DropDown = cms;
					cms.ShowImageMargin = false;
					cms.ShowCheckMargin = false;
					cms.RenderMode = ToolStripRenderMode.System;
				}
				toolStrip1.Items.Add(btn);
				btn.Tag = ft;
			}
		}

		/// <summary>
		/// A tool click that throws is reported under the tool's name instead of propagating out of
		/// the click event.
		/// </summary>
		private void formToolButton_Click(object sender, EventArgs args)
		{
			ToolStripButton btn = ((ToolStripButton)sender);
			ENCTool ft = (ENCTool)btn.Tag;
			try
			{
				ft.OnClick(this);
			}
			catch (Exception e)
			{
				ErrorReport.Show(e, ft.Name, this.Connection);
			}
		}

		/// <summary>
		/// Rebuilds the drop-down's items from scratch on each call by letting the tool add them
		/// through a FormToolMenuContainer; load errors are reported, not thrown.
		/// </summary>
		private void formToolDropDown_DropDownOpening(object sender, EventArgs args)
		{
			ToolStripDropDownButton dd = ((ToolStripDropDownButton)sender);
			dd.DropDownItems.Clear();
			ENCFormTool ft = (ENCFormTool)dd.Tag;
			FormToolMenuContainer m = new FormToolMenuContainer(this, dd, ft);
			try
			{
				ft.OnMenuLoad(this, m);
			}
			catch (Exception e)
			{
				ErrorReport.Show(e, ft.Name + " - Error Loading Menus", mConnectionView.Connection);
			}
		}

		/// <summary>
		/// Returns the label unchanged if it fits within maxUnsplitWidth; otherwise it looks for
		/// one break point at a space, slash or hyphen and returns two lines joined by "\n", or the
		/// original label if no break narrows it.
		/// </summary>
		private string GetMaxWidthFormToolLabel(string label, Graphics g, float maxUnsplitWidth)
		{
			float width = g.MeasureString(label, this.mNewDefaultSectionButton.Font).Width, splitIndex = -1;
			// Labels narrower than the limit are returned as they are, so short tool names stay on
			// one line.
			if (width < maxUnsplitWidth)
				return label;
			// The first and last characters are never split points, so neither resulting line can
			// be empty.
			for (int i = 1; i < label.Length - 1; i++)
			{
				if (label[i] == ' ')
				{
					string left = label.Substring(0, i);
					string right = label.Substring(i + 1);
					float width1 = g.MeasureString(left, this.mNewDefaultSectionButton.Font).Width;
					float width2 = g.MeasureString(right, this.mNewDefaultSectionButton.Font).Width;
					// A break is accepted only if both halves are narrower than the current best
					// width, which then becomes the wider half. Say "New Default Section" measures
					// 90 and splits into halves of 20 and 65, then 55 and 40: the second split
					// wins with width 55.
					if (width1 < width && width2 < width)
					{
						splitIndex = i;
						if (width1 < width2)
							width = width2;
						else
							width = width1;
					}
				}
				else if (label[i] == '/' || label[i] == '-')
				{
					string left = label.Substring(0, i + 1);
					string right = label.Substring(i + 1);
					float width1 = g.MeasureString(left, this.mNewDefaultSectionButton.Font).Width;
					float width2 = g.MeasureString(right, this.mNewDefaultSectionButton.Font).Width;
					if (width1 < width && width2 < width)
					{
						splitIndex = i;
						if (width1 < width2)
							width = width2;
						else
							width = width1;
					}
				}
			}
			// splitIndex stays -1 only when no candidate halved the width, and the label is then
			// returned unsplit.
			if (splitIndex != -1)
			{
				string left, right;
				// A space is dropped at the break; a slash or hyphen stays at the end of the first
				// line.
				if (label[(int)splitIndex] == ' ')
				{
					left = label.Substring(0, (int)splitIndex);
					right = label.Substring((int)splitIndex + 1);
				}
				else
				{
					left = label.Substring(0, (int)splitIndex + 1);
					right = label.Substring((int)splitIndex + 1);
				}
				return left + "\n" + right;
			}
			return label;
		}

		/// <summary>
		/// Fills the left toolbar with the new-section button's visibility, the container's host
		/// tools, and then the selected section's configuration tools. It expects a non-null
		/// section set.
		/// </summary>
		private void AddFormControls()
		{
			// Returns if tools are already present; callers run RemoveFormControls first whenever
			// the tool set must change.
			if (this.toolStrip1.Items.Count > 1)
				return;
			// The new-section button shows only when a set is shown, its container can add a
			// default section, and the logged-in user is an administrator.
			this.mNewDefaultSectionButton.Visible = this.mSectionSet != null && this.mSectionSet.Container.CanAddDefaultSection() && this.mConnection.LoggedInUserIsAdmin;
			using (Graphics g = this.CreateGraphics())
			{
				// Wrapping happens once: after the first pass the text contains "\n" and is left
				// alone.
				if (!mNewDefaultSectionButton.Text.Contains("\n"))
					mNewDefaultSectionButton.Text = this.GetMaxWidthFormToolLabel(this.mNewDefaultSectionButton.Text,
						g, this.toolStrip1.MaximumSize.Width - kToolStripMenuItemBorderWidth);
				// Host tools are added before section tools, so they appear first on the toolbar.
				if (mSectionSet.Container is IFormToolHost)
				{
					IFormToolHost fth = ((IFormToolHost)mSectionSet.Container);
					if (fth.HostFormTools != null)
						foreach (IFormTool ft in fth.HostFormTools)
							this.AddFormControl(ft, g);
				}
				// With no selected section, for example in an empty set, only host tools appear.
				if (this.SelectedSection != null)
					foreach (IFormTool ft in this.SelectedSection.SectionConfiguration.FormTools)
						this.AddFormControl(ft, g);
			}
		}

		/// <summary>
		/// Decides each toolbar item's visibility and shows the left panel only if at least one
		/// item is available.
		/// </summary>
		private void ShowFormControls()
		{
			bool isAvailable = false;
			this.mNewDefaultSectionButton.Visible = this.mSectionSet != null && this.mSectionSet.Container.CanAddDefaultSection() && this.mConnection.LoggedInUserIsAdmin;
			isAvailable = this.mNewDefaultSectionButton.Available;
			// The new-section button follows the same three conditions as above; items tagged with
			// an ENCTool ask the tool; anything else is hidden.
			foreach (ToolStripItem item in this.toolStrip1.Items)
			{
				if (ReferenceEquals(item, mNewDefaultSectionButton))
					item.Visible = this.mSectionSet != null && this.mSectionSet.Container.CanAddDefaultSection() && this.mConnection.LoggedInUserIsAdmin;
				else if (item.Tag is ENCTool)
					item.Visible = ((ENCTool)item.Tag).Visible(this);
				else
					item.Visible = false;
				if (item.Available)
					isAvailable = true;
			}

			// Calling Update when the panel has just appeared makes the toolbar paint immediately
			// rather than on a later paint message.
			bool wasLeftPanelVisible = this.mFormToolContainer.LeftToolStripPanelVisible;
			this.mFormToolContainer.LeftToolStripPanelVisible = isAvailable;
			if (wasLeftPanelVisible == false && isAvailable == true)
				this.toolStrip1.Update();
		}

		/// <summary>
		/// Used when no section is to be displayed: it clears the tools and, for an empty set, adds
		/// the host tools and new-section button so a first section can still be created.
		/// </summary>
		private void UpdatePageView()
		{
			this.PushSuspendLayout();
			try
			{
				RemoveFormControls();
                // Returning inside the try still runs the finally block, so the layout count stays
                // balanced.
                if (this.mSectionSet == null) return;
				// A non-empty set with nothing selected gets no tools, because section tools need
				// a selected section.
				if (mSectionSet.Count == 0)
				{
                    try
                    {
                        this.AddFormControls();
                        this.ShowFormControls();
                    }
                    catch (System.Exception error)
                    {
                        ErrorReport.Show(error, "Error Displaying Contents", this.mSectionSet == null ? null : this.mSectionSet.Connection);
                    }
				}
			}
			finally { this.PopSuspendLayout(); }
		}

		/// <summary>
		/// Releases the Buttons-mode section view stored in mRecordBar.Tag.
		/// </summary>
		private void DisposeRecordBarTag()
		{
			if (mRecordBar.Tag != null)
			{
				SectionView recordBarSectionView = (SectionView)mRecordBar.Tag;
				// The Tag is cleared before disposing so SelectedView cannot return a view that is
				// mid-dispose.
				mRecordBar.Tag = null;
				recordBarSectionView.Dispose();
			}
		}

		/// <summary>
		/// Buttons mode creates a fresh SectionView for every section shown, sized to the record
		/// bar container's content area.
		/// </summary>
		private void ShowSelectedSection()
		{
			DisposeRecordBarTag();
			if (this.SelectedSection != null)
			{
				// The previous view was disposed above, so at most one record-bar view exists at a
				// time.
				SectionView recordBarSectionView = this.CreateSectionView();
				mRecordBar.Tag = recordBarSectionView;
				mRecordBarContainer.ContentPanel.Controls.Add(recordBarSectionView);
				recordBarSectionView.ShowSection(this.SelectedSection, mRecordBarContainer.ContentPanel.DisplayRectangle.Size, true);
				recordBarSectionView.Update();
			}
		}

		/// <summary>
		/// Views start hidden; EnterSelectedSection makes a tab's view visible after it has been
		/// filled and its tools validated.
		/// </summary>
		private SectionView CreateSectionView()
		{
			SectionView sectionView = new SectionView();
			sectionView.Initialize(this);
			sectionView.Dock = DockStyle.Fill;
			sectionView.Visible = false;
			return sectionView;
		}

		/// <summary>
		/// Finishes selecting selectedIndex in the current layout; a negative index means show no
		/// section. It always ends by marking the menus stale.
		/// </summary>
		private void CompleteShowSection(int selectedIndex)
		{
			// With no index, Tabs mode shows the empty page view; Buttons mode drops the
			// record-bar view and still raises SectionSelected and SelectionChanged when the set
			// has sections.
			if (selectedIndex < 0)
			{
				SectionViewType sectionViewType = this.SectionViewType;
				if (sectionViewType == SectionViewType.Tabs)
					this.UpdatePageView();
				else
				{
					// The selection events are raised even though nothing is displayed, so
					// listeners learn that the previous section is no longer shown.
					if (mSectionSet != null && mSectionSet.Count > 0)
					{
						this.mDisplayedIndex = -1;
						this.DisposeRecordBarTag();
						this.OnSectionSelected(new System.EventArgs());
						this.OnSelectionChanged();
					}
					else
						this.DisposeRecordBarTag();
					AddFormControls();
				}
			}
			else
			{
				// Tabs mode relies on the tab strip: selecting a different tab fires
				// mTabStrip_SelectedIndexChanged, which enters the section, unless that handler is
				// currently suppressed.
				SectionViewType sectionViewType = this.SectionViewType;
				if (sectionViewType == SectionViewType.Tabs)
				{
					// Selecting the tab that is already selected raises no change event, so the
					// section is entered directly.
					if (mTabStrip.SelectedTab == mTabStrip.TabPages[selectedIndex])
						this.EnterSelectedSection();
					else
						mTabStrip.SelectedTab = mTabStrip.TabPages[selectedIndex];
				}
				else
				{
					RemoveFormControls();
					// Buttons mode rebuilds the view only when the index changes; SelectedIndex's
					// setter resets mDisplayedIndex to -1 first to force a rebuild.
					if (mDisplayedIndex != selectedIndex)
					{
						mDisplayedIndex = selectedIndex;
						ShowSelectedSection();
						this.OnSectionSelected(new System.EventArgs());
						this.OnSelectionChanged();
					}
					AddFormControls();
				}
			}
			// Invalidation alone is enough here because the callers run ValidateMenus afterwards.
			this.InvalidateMenus();
		}
		#endregion

		#region SelectedIndex

		/// <summary>
		/// Reads -1 when no set is shown, the set is empty, or the displayed index is out of range.
		/// Setting it redisplays the section at that index and revalidates menus and controls.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				// Example: with three sections and mDisplayedIndex 3 after a removal, the range
				// check returns -1 instead of an invalid index.
				if (mSectionSet == null || mSectionSet.Count == 0)
					return -1;
				if (this.SectionViewType == SectionViewType.Tabs)
					mDisplayedIndex = mTabStrip.SelectedIndex;
				if (mDisplayedIndex < 0 || mDisplayedIndex >= mSectionSet.Count)
					return -1;
				return mDisplayedIndex;
			}
			set
			{
				this.PushSuspendLayout();
				try
				{
					RemoveFormControls();
					mSelectedIndex = value;
					// Resetting to -1 makes Buttons mode rebuild the view even when the same index
					// is assigned again, for example after a section was inserted at that
					// position.
					mDisplayedIndex = -1;
					this.CompleteShowSection(value);
					this.ValidateMenus();
					this.ValidateControls();
				}
				finally { this.PopSuspendLayout(); }
			}
		}

		/// <summary>
		/// Selects a section programmatically. Tabs mode changes the tab with clicks suppressed and
		/// then enters the section itself; Buttons mode goes through ChangedRecordBarValue.
		/// </summary>
		private void SelectSection(int index)
		{
			mSelectedIndex = index;
			//don't check to see if validating should cause us to back out of the section selection
			this.mSuppressValidateSection++;
			try
			{
				if (this.SectionViewType == SectionViewType.Tabs)
				{
					// A page count that differs from the section count means the tabs are stale,
					// so they are rebuilt before the index is used.
					if (mTabStrip.TabPages.Count != mSectionSet.Count)
						this.SetTabStripData();
					if (mTabStrip.SelectedIndex != index)
					{
						this.mSuppressTabStripClick++;
						mTabStrip.SelectedIndex = index;
						this.mSuppressTabStripClick--;
					}
					// Entering directly, rather than through the suppressed click, also covers the
					// case where the tab was already selected.
					this.EnterSelectedSection();
					//fix the label on the tab strip if it isn't named correctly
					if (this.mSectionSet != null && this.mSectionSet.Container is ISectionType
						&& mTabStrip.SelectedTab != null)
						mTabStrip.SelectedTab.Text = this.mSectionSet[index].Name.Replace("&", "&&");
				}
				else
					this.ChangedRecordBarValue(index);
			}
			finally { this.mSuppressValidateSection--; }
		}

		#endregion

		#region ShowPageDisplayControl

		private void ShowPageDisplayControl()
		{
		}
		#endregion
		#region CanRestoreChanges

		/// <summary>
		/// True only when sections can be updated, a connection exists, the set is editable and the
		/// current field controls are all saved.
		/// </summary>
		internal bool CanRestoreChanges
		{
			get { return this.CanUpdateSections && this.Connection != null && this.mSectionSet != null && ((ENCSectionSet)this.mSectionSet).IsEditable(null) && this.Saved; }
		}
		#endregion
		#region GetDropEffect

		/// <summary>
		/// Returns Copy only when both arguments are non-null and the container's section set
		/// accepts the section's configuration; ValidateMenus uses it to decide whether Duplicate
		/// is possible.
		/// </summary>
		private DragDropEffects GetDropEffect(ISection section, IENSectionContainer container)
		{
			if (container == null || section == null)
			{
				return DragDropEffects.None;
			}
			// The container is cast through IENSectionSetHost to reach its section set, so a
			// container of another type throws InvalidCastException.
			if (!((ENCSectionSet)((IENSectionSetHost)container).SectionSet).CanAddSection(section.SectionConfiguration))
			{
				return DragDropEffects.None;
			}
			return DragDropEffects.Copy;
		}
		#endregion

		#region InvalidateMenus

		/// <summary>
		/// invalidates section menus to make them revalidate themselves
		/// </summary>
		internal void InvalidateMenus()
		{
			// Cheap by design: many events call this, and the menu rebuild waits until the next
			// ValidateMenus.
			this.mAreMenusValid = false;
		}

		#endregion

		#region ValidateControls
		/// <summary>
		/// validates the status of various controls
		/// </summary>
		internal void ValidateControls()
		{
			// Form tools are first shown or hidden, then each IFormTool item gets its visibility
			// and enabled state from its tool, and the selected view validates its own controls.
			this.ShowFormControls();
			foreach (ToolStripItem item in toolStrip1.Items)
			{
				// The new-section button is always enabled here; its visibility was already
				// decided by ShowFormControls.
				if (ReferenceEquals(item, mNewDefaultSectionButton))
					item.Enabled = true;
				else if (item.Tag is IFormTool)
				{
					item.Visible = ((ENCTool)item.Tag).Visible(this);
					item.Enabled = ((ENCTool)item.Tag).Enabled(this);
					// Drop-down tools have their items reloaded on every validation, so their
					// menus reflect the current selection without a DropDownOpening subscription.
					if (((ENCTool)item.Tag).OnGettingStyle(this) == ToolType.DropDown && 
						item is ToolStripDropDownButton)
						this.formToolDropDown_DropDownOpening(item, new EventArgs());
				}
				else
					item.Enabled = false;
			}
			if (this.SelectedView != null)
			{
				this.SelectedView.ValidateControls();
			}
		}
		#endregion

		#region VerifyLockStatus

		internal void ValidateLockStatus()
		{
			if (mSectionSet.Count > 0)
			{
				this.ShowContents(mSectionSet, this.readOnly, this.SelectedSection, true);
				this.ValidateMenus();
			}
		}
		#endregion

		#region ValidateMenus

		/// <summary>
		/// validates the status of section menus
		/// </summary>
		internal void ValidateMenus()
		{
			// Rebuilds the section menu, command menus, record-bar state and form-design items,
			// raises MenusValidated, and mirrors the result onto the record bar's icon drop-down.
			// It does nothing while menus are valid or no connection view or set is present.
			if (mAreMenusValid)
				return;
			if (mConnectionView == null || this.SectionSet == null)
				return;
			try
			{
				// The flag is set before any work, so a reentrant ValidateMenus from the view's
				// ValidateData or an event handler returns immediately.
				mAreMenusValid = true;
				if (this.CanUpdateSections)
				{
					if (this.SelectedView != null)
						this.SelectedView.ValidateData();
				}

				#region Section Menu
				mAreMenusValid = true;
				// Three tiers follow: a set that cannot be updated offers only Copy; an
				// inbox-rooted set offers Cut, Copy and Delete; otherwise every section command is
				// shown.
				if (!this.CanUpdateSectionSet)
				{
					mCutMenu.Visible = false;
					mCopyMenu.Visible = true;
					mPasteMenu.Visible = false;
					mSectionBar1.Visible = false;
					mMoveUpMenu.Visible = false;
					mMoveDownMenu.Visible = false;
					mSectionBar2.Visible = false;
					mDeleteMenu.Visible = false;
					mRenameMenu.Visible = false;
					mDuplicateMenu.Visible = false;
					mCopyMenu.Enabled = this.SelectedSection != null;
				}
				else if (!this.CanUpdateSections)
				{
					// This tier covers sets whose sections cannot be edited, such as inbox-rooted
					// ones: sections can be removed or copied but not rearranged, renamed or
					// duplicated.
					mCutMenu.Visible = true;
					mCopyMenu.Visible = true;
					mPasteMenu.Visible = false;
					mSectionBar1.Visible = false;
					mMoveUpMenu.Visible = false;
					mMoveDownMenu.Visible = false;
					mSectionBar2.Visible = true;
					mDeleteMenu.Visible = true;
					mRenameMenu.Visible = false;
					mDuplicateMenu.Visible = false;
					mDeleteMenu.Enabled = (this.SelectedSection != null) && this.CanDeleteSection(this.SelectedSection);
					mCutMenu.Enabled = mDeleteMenu.Enabled;
					mCopyMenu.Enabled = this.SelectedSection != null;
				}
				else
				{
					// Full editing: each item's enabled state comes from the matching Can... check
					// on the selected section.
					mCutMenu.Visible = true;
					mCopyMenu.Visible = true;
					mPasteMenu.Visible = true;
					mSectionBar1.Visible = true;
					mMoveUpMenu.Visible = true;
					mMoveDownMenu.Visible = true;
					mSectionBar2.Visible = true;
					mDeleteMenu.Visible = true;
					mRenameMenu.Visible = true;
					mDuplicateMenu.Visible = true;
					mCopyMenu.Enabled = this.SelectedSection != null;
					mDeleteMenu.Enabled = (this.SelectedSection != null) && this.CanDeleteSection(this.SelectedSection);
					mCutMenu.Enabled = mDeleteMenu.Enabled;
					mRenameMenu.Enabled = this.CanRenameSection(this.SelectedSection);
					// Duplicate needs both a container that accepts another section of this
					// configuration and the configuration's own OnDuplicateSectionEnabled answer.
					if (this.GetDropEffect(this.SelectedSection, mSectionSet.Container) != DragDropEffects.Copy)
						mDuplicateMenu.Enabled = false;
					else
					{
						SectionDuplicateEnabledEventArgs request = new SectionDuplicateEnabledEventArgs(SelectedSection, SelectedSection.SectionSet);
						((ENCSectionType)this.SelectedSection.SectionConfiguration).OnDuplicateSectionEnabled(request);
						mDuplicateMenu.Enabled = request.Response;
					}
					// Paste is enabled whenever the clipboard holds any text; whether that text is
					// really a section is checked only when Paste runs.
					mPasteMenu.Enabled = System.Windows.Forms.Clipboard.ContainsText() && this.mSectionSet != null && ((ENCSectionSet)this.mSectionSet).CanAddSection(null);
					mMoveUpMenu.Enabled = CanMoveUpSection();
					mMoveDownMenu.Enabled = CanMoveDownSection();
				}
				//add and update submenus, if necessary
				this.ValidateCommandMenus();
				// The separator before the command items is shown only when ValidateCommandMenus
				// added at least one.
				mSectionBar3.Visible = mCommandMenuItems.Count > 0;

				//add or update buttons, if necessary
				if (this.SectionViewType == SectionViewType.Buttons)
				{
					// In Buttons mode the combo text and navigation buttons track the selected
					// index, for example after a section was renamed or moved.
					this.ValidateRecordBarText(this.SelectedIndex);
					this.ValidateRecordBarButtons(this.SelectedIndex);
				}

				//handle Form Design menu if necessary
				if (this.CanDesignForm())
				{
					// The Hide Fields item is enabled only when a view exists and reports at least
					// one visible field.
					this.mSectionBar4.Visible = true;
					this.mRefreshMenu.Visible = this.IsConnected;
					this.mHideFieldsMenu.Visible = true;
					if (this.SelectedSection == null || this.SelectedView == null)
						this.mHideFieldsMenu.Enabled = false;
					else
						this.mHideFieldsMenu.Enabled = this.SelectedView.HasVisibleField;
				}
				else
				{
					// Outside form design, Refresh appears only for a top-level view while
					// connected, and its separator follows Refresh's own visibility.
					this.mRefreshMenu.Visible = this.ParentSectionSetView == null && this.IsConnected;
					this.mSectionBar4.Visible = this.mRefreshMenu.Available;
					this.mHideFieldsMenu.Visible = false;
				}

				// MenusValidated fires only when a rebuild actually happened, because the method
				// returned earlier if menus were already valid.
				if (this.menusValidatedHandler != null)
					this.menusValidatedHandler.Invoke(this, new System.EventArgs());
				#endregion

				//modify the right click menu to match the section menu
				mCutSectionToolStripMenuItem.Visible = mCutMenu.Available;
				// Available is read rather than Visible because a closed menu's items report
				// Visible as false even when they are set to show; Available returns the item's
				// own setting.
				mCutSectionToolStripMenuItem.Enabled = mCutMenu.Enabled;
				mCopySectionToolStripMenuItem.Visible = mCopyMenu.Available;
				mCopySectionToolStripMenuItem.Enabled = mCopyMenu.Enabled;
				mPasteSectionToolStripMenuItem.Visible = mPasteMenu.Available;
				mPasteSectionToolStripMenuItem.Enabled = mPasteMenu.Enabled;
				mMoveSectionUpToolStripMenuItem.Visible = mMoveUpMenu.Available;
				mMoveSectionUpToolStripMenuItem.Enabled = mMoveUpMenu.Enabled;
				mMoveSectionDownToolStripMenuItem.Visible = mMoveDownMenu.Available;
				mMoveSectionDownToolStripMenuItem.Enabled = mMoveDownMenu.Enabled;
				mDuplicateSectionToolStripMenuItem.Visible = mDuplicateMenu.Available;
				mDuplicateSectionToolStripMenuItem.Enabled = mDuplicateMenu.Enabled;
				mDeleteSectionToolStripMenuItem.Visible = mDeleteMenu.Available;
				mDeleteSectionToolStripMenuItem.Enabled = mDeleteMenu.Enabled;
				mRenameSectionToolStripMenuItem.Visible = mRenameMenu.Available;
				mRenameSectionToolStripMenuItem.Enabled = mRenameMenu.Enabled;
				mRefreshToolStripMenuItem.Visible = mRefreshMenu.Available;
				mRefreshToolStripMenuItem.Enabled = mRefreshMenu.Enabled;
				mSectionToolStripSeparator1.Visible = mSectionBar1.Available;
				mSectionToolStripSeparator2.Visible = mSectionBar2.Available;
				mSectionToolStripSeparator3.Visible = mSectionBar3.Available;
				mSectionToolStripSeparator4.Visible = mSectionBar4.Available;
			}
			catch (Exception error)
			{
				// Wrapping with the original error as the inner exception keeps the failing step
				// while marking it as a menu validation failure.
				throw FrameworkException.Propagate("an error occurred while validating the section menus: " + error.Message, error);
			}
		}

		internal void RaiseValidateMenusEvent()
		{
			if (this.menusValidatedHandler != null)
				this.menusValidatedHandler.Invoke(this, new System.EventArgs());
			ValidateMenus();
		}

		/// <summary>
		/// The item's Tag holds the command set by ValidateCommandMenus; errors are reported
		/// instead of thrown.
		/// </summary>
		private void commandMenuItem_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.ToolStripItem item = (System.Windows.Forms.ToolStripItem)sender;
			ICommand command = (ICommand)item.Tag;
			try
			{
				this.DoCommandTask(command);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Choosing Command", this.mSectionSet.Connection);
			}
		}

		/// <summary>
		/// Form design applies only while connected, with an updatable set and a selected section
		/// that is its configuration's DefaultData object.
		/// </summary>
		internal bool CanDesignForm()
		{
			if (IsConnected && SelectedSection != null && CanUpdateSectionSet && SelectedSection.SectionConfiguration.DefaultData == SelectedSection)
				return true;
			return false;
		}

		#region ValidateRecordBarButtons
		/// <summary>
		/// Enables the navigation buttons by position. With five sections, index 0 disables First
		/// and Previous and index 4 disables Next and Last; an empty set or index -1 disables all
		/// four.
		/// </summary>
		private void ValidateRecordBarButtons(int selectedIndex)
		{
			if (this.mSectionSet.Count == 0 || selectedIndex < 0)
			{
				this.mFirstButton.Enabled = false;
				this.mPreviousButton.Enabled = false;
				this.mNextButton.Enabled = false;
				this.mLastButton.Enabled = false;
				this.mSectionIcon.Image = mSectionImageList.Images[0];
			}
			else
			{
				// First mirrors Previous and Last mirrors Next, since both pairs become possible
				// at the same positions.
				this.mFirstButton.Enabled = selectedIndex > 0;
				this.mPreviousButton.Enabled = selectedIndex > 0;
				this.mNextButton.Enabled = selectedIndex < this.mSectionSet.Count - 1;
				this.mLastButton.Enabled = this.mNextButton.Enabled;
				// The section icon is decoded from base64 on every call here, unlike the tab
				// strip, which caches icons.
				if (mSectionSet[selectedIndex].SectionConfiguration.EncodedIcon.Length > 0)
					mSectionIcon.Image = new Icon(new MemoryStream(Convert.FromBase64String(
						mSectionSet[selectedIndex].SectionConfiguration.EncodedIcon))).ToBitmap();
				else
					mSectionIcon.Image = mSectionImageList.Images[0];
			}
		}
		#endregion

		#region ValidateRecordBarText

		/// <summary>
		/// Keeps the combo light: it holds every section only after ValidateRecordBarList has
		/// filled it; otherwise a single item shows the current section, and an empty set shows "No
		/// Sections".
		/// </summary>
		private void ValidateRecordBarText(int selectedIndex)
		{
			// With sections but no selection the combo is emptied; with no sections the
			// placeholder is written into item 0.
			if (this.mSectionSet.Count == 0 || selectedIndex < 0)
			{
				mInValidateRecordBarList = true;
				if (this.mSectionSet.Count > 0)
					this.mCurSectionCombo.Items.Clear();
				else
				{
					if (this.mCurSectionCombo.Items.Count < 1)
						this.mCurSectionCombo.Items.Add("No Sections");
					else
						this.mCurSectionCombo.Items[0] = "No Sections";
					this.mCurSectionCombo.SelectedIndex = 0;
				}
				mInValidateRecordBarList = false;
			}
			else
			{
				ISection curSection = this.mSectionSet[selectedIndex];
				mInValidateRecordBarList = true;
				// Example: with four sections and one item in the combo, selecting index 3
				// replaces item 0 with section 3 and selects index 0; with four items it updates
				// item 3 and selects 3.
				if (mCurSectionCombo.Items.Count == mSectionSet.Count)
				{
					mCurSectionCombo.Items[selectedIndex] = curSection;
					mCurSectionCombo.SelectedIndex = selectedIndex;
				}
				else if (mCurSectionCombo.Items.Count == 0)
				{
					mCurSectionCombo.Items.Add(curSection);
					mCurSectionCombo.SelectedIndex = 0;
				}
				else
				{
					mCurSectionCombo.Items[0] = curSection;
					mCurSectionCombo.SelectedIndex = 0;
				}
				mInValidateRecordBarList = false;
			}
		}
		#endregion

		#region ValidateRecordBarList
		/// <summary>
		/// Fills the combo with every section in set order, overwriting existing items and
		/// appending missing ones; it runs when the combo is entered or dropped down with a
		/// different item count.
		/// </summary>
		private void ValidateRecordBarList(int selectedIndex)
		{
			if (mSectionSet.Count != 0 && selectedIndex >= 0)
			{
				mInValidateRecordBarList = true;
				try
				{
					// rename the combo text to match section names
					int i = 0;
					// Items are the ISection objects themselves, so the combo shows each section's
					// ToString text.
					foreach (ISection section in mSectionSet)
					{
						if (mCurSectionCombo.Items.Count > i)
							mCurSectionCombo.Items[i] = section;
						else
							mCurSectionCombo.Items.Add(section);
						i++;
					}
					// we still need to call this because setting the selected index doesn't fire the event
					mCurSectionCombo.SelectedIndex = selectedIndex;
				}
				finally
				{
					mInValidateRecordBarList = false;
				}
			}
		}
		#endregion

		#region ValidateCommandMenus
		/// <summary>
		/// Holds every menu item created for commands, including subitems added through
		/// SectionCommandMenuContainer, so the next ValidateCommandMenus can remove them all.
		/// </summary>
		List<ToolStripMenuItem> mCommandMenuItems = new List<ToolStripMenuItem>();
		/// <summary>
		/// Rebuilds the command items for the selected section in both the section menu and the
		/// record bar's icon drop-down.
		/// </summary>
		private void ValidateCommandMenus()
		{
			ToolStripMenuItem menu, menu2;
			// remove old navigation menu items
			foreach (ToolStripItem item in mCommandMenuItems)
			{
				// Removing through the owner detaches each old item from whichever menu currently
				// holds it.
				if (item.Owner != null)
					item.Owner.Items.Remove(item);
			}
			mCommandMenuItems.Clear();

			ISection section = this.SelectedSection;
			if (section == null)
				return;

			// add new navigation menu items
			int commonMenuIndex = 0;
			// Commands are inserted just before mSectionBar4. The designer puts it at index 11 in
			// mSectionMenu and the matching separator at index 11 in the icon drop-down, so the
			// same index works in both.
			while (commonMenuIndex < mSectionMenu.Items.Count && !ReferenceEquals(mSectionMenu.Items[commonMenuIndex], mSectionBar4))
				commonMenuIndex++;
			// Only commands whose Visible returns true get items, and each gets two: one per menu.
			foreach (ENCCommand c in section.SectionConfiguration.Commands)
			{
				if (c.Visible(this))
				{
					menu = new ToolStripMenuItem(c.Name, null, this.commandMenuItem_Click);
					menu.Tag = c;
					menu.Enabled = c.Enabled(this);
					// A second item is needed because a ToolStripItem can belong to only one menu
					// at a time.
					menu2 = new ToolStripMenuItem(c.Name, null, this.commandMenuItem_Click);
					menu2.Tag = c;
					menu2.Enabled = menu.Enabled;

					this.mSectionMenu.Items.Insert(commonMenuIndex, menu);
					this.mSectionIcon.DropDown.Items.Insert(commonMenuIndex, menu2);
					// Drop-down style commands load their subitems into both copies through
					// containers that also record the added items.
					if (((ENCTool)c).OnGettingStyle(this) == ToolType.DropDown)
					{
						c.OnMenuLoad(this, new SectionCommandMenuContainer(this, menu, mCommandMenuItems));
						c.OnMenuLoad(this, new SectionCommandMenuContainer(this, menu2, mCommandMenuItems));
					}
					this.mCommandMenuItems.Add(menu);
					this.mCommandMenuItems.Add(menu2);
					commonMenuIndex++;
				}
			}
		}
		#endregion

		#region CanMoveDownSection

		/// <summary>
		/// Down is allowed only for an editable section in an editable set, when the section type
		/// agrees and the section is not last; with three sections index 2 cannot move down.
		/// </summary>
		private bool CanMoveDownSection()
		{
			ISection section = this.SelectedSection;
			if (section != null && section.IsEditable && ((ENCSectionSet)this.mSectionSet).IsEditable(null))
			{
				SectionMoveEnabledEventArgs request = new SectionMoveEnabledEventArgs(section, 1);
				((ENCSectionType)section.SectionConfiguration).OnMoveSectionEnabled(request);
				// The position check uses mDisplayedIndex, which the SelectedSection getter above
				// has just refreshed in Tabs mode.
				return request.Response && mDisplayedIndex < mSectionSet.Count - 1;
			}
			return false;
		}
		#endregion

		#region CanMoveUpSection
		private bool CanMoveUpSection()
		{
			ISection section = this.SelectedSection;
			if (section != null && section.IsEditable && ((ENCSectionSet)this.mSectionSet).IsEditable(null))
			{
				SectionMoveEnabledEventArgs request = new SectionMoveEnabledEventArgs(section, -1);
				((ENCSectionType)section.SectionConfiguration).OnMoveSectionEnabled(request);
				// Index 0 can never move up, whatever the section type answers.
				return request.Response && mDisplayedIndex > 0;
			}
			return false;
		}
		#endregion

		#region CanRenameSection
		/// <summary>
		/// Null means nothing is selected and renaming is refused; otherwise the section type
		/// decides through OnRenameSectionEnabled.
		/// </summary>
		private bool CanRenameSection(ISection section)
		{
			if (section != null)
			{
				SectionQuestionEventArgs request = new SectionQuestionEventArgs(section);
				((ENCSectionType)section.SectionConfiguration).OnRenameSectionEnabled(request);
				return request.Response;
			}
			return false;
		}
		#endregion

		#region CanDeleteSection
		/// <summary>
		/// Deletion needs the container's permission and then the section type's; it is refused
		/// outright for a set whose collection has a baseline version while the root container is a
		/// collection.
		/// </summary>
		private bool CanDeleteSection(ISection section)
		{
			// This check runs before the section is looked at, so it also holds when section is
			// null.
			if (this.mSectionSet.Collection != null && this.mSectionSet.RootContainer is ICollection && this.mSectionSet.Collection.BaselineVersion != null)
				return false;
			if (section != null && this.mSectionSet.Container.CanDeleteSection(section))
			{
				SectionQuestionEventArgs request = new SectionQuestionEventArgs(section);
				((ENCSectionType)section.SectionConfiguration).OnDeleteSectionEnabled(request);
				return request.Response;
			}
			return false;
		}
		#endregion

		#region DisplaysObject
		/// <summary>
		/// True when the object lies in this view's set or in a set nested below it, found by
		/// climbing from the object's set through containers that are content objects.
		/// </summary>
		public bool DisplaysObject(IENContentObject contentObject)
		{
			if (contentObject == null)
				throw new ArgumentNullException("contentObject");
			ISectionSet sectionSet = contentObject.SectionSet;
			if (sectionSet == null)
				return false;
			// Example: a field in a subsection set whose container is a section of this set climbs
			// one step and matches; the climb stops at the first container that is not a content
			// object.
			while (sectionSet != mSectionSet)
			{
				if (sectionSet.Container is IENContentObject)
					sectionSet = ((IENContentObject)sectionSet.Container).SectionSet;
				else
					break;
			}
			return (sectionSet == mSectionSet);
		}
		#endregion

		#region mConnection_ContentChanging
		/// <summary>
		/// A content change only marks the menus stale; rebuilding happens on the next
		/// ValidateMenus.
		/// </summary>
		private void mConnection_ContentChanging(object sender, ContentChangingEventArgs e)
		{
			if (!this.DisplaysObject(e.ContentObject))
				return;
			this.InvalidateMenus();
		}
		#endregion

		#region mConnection_ContentChanged
		private void mConnection_ContentChanged(object sender, ContentObjectChangedEventArgs e)
		{
			if (!this.DisplaysObject(e.ContentObject))
				return;
			this.InvalidateMenus();
		}
		#endregion

		#region ValidateData

		/// <summary>
		/// Asks the selected view to validate its data; exceptions propagate, which lets
		/// tabPage_Validating cancel and lets AddSection or a delete abort.
		/// </summary>
		public void ValidateData()
		{
			if (mConnectionView == null)
				return;
			// Returns while validation is suppressed, for example during SelectSection or
			// ShowPath.
			if (mSuppressValidateSection > 0)
				return;
			if (this.SelectedView != null)
				this.SelectedView.ValidateData();
		}

		#endregion

		#endregion

		#region IContentGroupView Members

		/// <summary>
		/// Commands run with this view as their context; the cast requires an ENCTool.
		/// </summary>
		public void DoCommandTask(ICommand command)
		{
			((ENCTool)command).OnClick(this);
		}

		public void DoSubcommandTask(ICommand command, string name, bool isEnabled, bool isChecked, object tag)
		{
			((ENCTool)command).OnMenuClick(this, name, isEnabled, isChecked, tag);
		}
		#endregion

		#region public ISection AddSection()

		/// <summary>
		/// Creates a section by duplicating the configuration's DefaultData with newData at index,
		/// after the current section may be left and its data validated.
		/// </summary>
		public ISection AddSection(ISectionConfiguration sectionConfiguration, XmlElement newData, int index, bool doNavigate)
		{
			// A SectionLeaving listener that cancels turns into OperationCanceledException here,
			// so no section is created.
			if (this.CheckSectionLeaving())
				throw new OperationCanceledException();
			// save the state of the current view before the new section is added
			this.ValidateData();
			// The tab for the new section is added through Connection_SectionAdded, not here.
			ISection newSection = ((ENCSectionSet)this.mSectionSet).DuplicateSection(sectionConfiguration.DefaultData, newData, index);
			if (doNavigate && this.SelectedIndex != newSection.Index)
			{
				this.SelectedIndex = newSection.Index;
				this.ValidateMenus();
			}
			return newSection;
		}

		/// <summary>
		/// The shorter overloads append at SectionSet.Count and navigate to the new section by
		/// default.
		/// </summary>
		public ISection AddSection(ISectionConfiguration sectionConfiguration, XmlElement newData, int index)
		{
			return this.AddSection(sectionConfiguration, newData, index, true);
		}

		public ISection AddSection(ISectionConfiguration sectionConfiguration, XmlElement newData, bool doNavigate)
		{
			return this.AddSection(sectionConfiguration, newData, this.SectionSet.Count, doNavigate);
		}

		public ISection AddSection(ISectionConfiguration sectionConfiguration, XmlElement newData)
		{
			return this.AddSection(sectionConfiguration, newData, this.SectionSet.Count);
		}

		#endregion

		#region public CopyContent()

		/// <summary>
		/// Puts one content object on the clipboard as XML. Objects without a container, in the
		/// inbox, or outside a collection are exported as full data; others are copied as their
		/// path element, which Paste resolves through the connection.
		/// </summary>
		public static void CopyContent(IENContentObject contentObject)
		{
			XmlElement xml;
			// The full-data form is needed where a path could not be resolved back to the object
			// when pasting.
			if (contentObject.SectionSet.Container == null || contentObject.SectionSet.RootContainer is IInbox
				|| contentObject.SectionSet.Collection == null)
			{
				xml = contentObject.AppendData(new XmlDocument().CreateElement("data"), "export");
			}
			else
			{
				// AppendPath writes under a temporary "path" element, and its first child element
				// is what goes on the clipboard.
				XmlElement path = new XmlDocument().CreateElement("path");
				contentObject.AppendPath(path);
				xml = (XmlElement)path.SelectSingleNode("*");
			}
			Clipboard.Clear();
			Clipboard.SetText(xml.OuterXml);
		}

		#endregion

		#region CutSection()

		/// <summary>
		/// Removes a section after confirmation, first placing its full exported data on the
		/// clipboard so a later Paste can recreate it.
		/// </summary>
		public void CutSection(ISection section)
		{
			if (this.CanDeleteSection(section))
			{
				string cap;
				//if the section we are about to cut is the top level section set, the area referred to should read collection,
				//	otherwise it should reflect whether it is a Sub Section being shown, or a Section
				if (this.SectionSet.Collection == null)
					cap = "Section";
				else if (!(this.SectionSet.Key == this.SectionSet.Collection.Key))
					cap = "Subsection";
				else
					cap = "Section";

				// The leaving check runs before the confirmation, so a vetoed leave never shows
				// the dialog.
				if (this.CheckSectionLeaving())
					throw new OperationCanceledException();
				if (MessageBox.Show("Are you sure you want to cut the " + cap.ToLower() + " \"" + section.Name +
					"\" from " + ((IENObject)this.SectionSet.Container).Description() + "?", "Confirm Cut " + cap,
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// Unlike CopyContent, the cut always exports full data, because a path to the
					// deleted section could not be resolved afterwards.
					XmlElement xml = section.AppendData(new XmlDocument().CreateElement("data"), "export");
					Clipboard.Clear();
					Clipboard.SetText(xml.OuterXml);
					this.DeleteSectionTask(section);
				}
			}
		}
		#endregion

		#region DeleteSectionTask()
		/// <summary>
		/// The section must belong to this view's set, or an ArgumentException is thrown.
		/// </summary>
		public void DeleteSectionTask(ISection section)
		{
			if (section.SectionSet != this.mSectionSet)
				throw new ArgumentException(section.Description() + " is not one of the sections in " + this.mSectionSet.Description());
			// A set directly in the inbox removes the section through the inbox; subsections
			// nested under an inbox root cannot be deleted at all.
			if (this.mSectionSet.Container is IInbox)
			{
				IInbox inbox = (IInbox)this.mSectionSet.Container;
				((ENCInbox)inbox).RemoveSection(section);
			}
			else
			{
				// Menus are revalidated at the end whichever branch ran.
				if (this.mSectionSet.RootContainer is IInbox)
					throw new InvalidOperationException("sections can not be deleted from within subsections contained in the inbox");
				((ENCSectionSet)mSectionSet).RemoveSection(section);
			}
			this.RaiseValidateMenusEvent();
		}

		/// <summary>
		/// Asks for confirmation and deletes only if the section may be deleted and the leaving
		/// check is not vetoed.
		/// </summary>
		public void DeleteSection(ISection section)
		{
			if (this.CanDeleteSection(section))
			{
				if (this.CheckSectionLeaving())
					throw new OperationCanceledException();
				string nText = SectionSet.Container.SectionTitleNoun;
				if (MessageBox.Show("Are you sure you want to remove the " + section.Description(DescriptionUsages.Label) +
					" from " + SectionSet.Container.Description() + "?", "Confirm Delete " + nText,
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
                    // The previous wait-cursor setting is restored afterwards instead of being
                    // forced off.
                    bool saveWC = Application.UseWaitCursor;
                    Application.UseWaitCursor = true;
                    try
					{
						DeleteSectionTask(section);
					}
					finally
					{
						Application.UseWaitCursor = saveWC; ;
					}
				}
			}
		}
		#endregion

		#region DuplicateSection()

		/// <summary>
		/// Duplicates the section inside this set, then redisplays with refresh true and the new
		/// section as the path, so it becomes the one shown.
		/// </summary>
		public ISection DuplicateSection(ISection section)
		{
			ISection newSection = ((ENCSectionSet)mSectionSet).DuplicateSection(section, null, -1);
			this.ShowContents(mSectionSet, this.readOnly, newSection, true);
			this.ValidateMenus();
			return newSection;
		}
		#endregion

		#region Paste()

		/// <summary>
		/// Accepts the two clipboard forms written by CopyContent and CutSection: a full section
		/// element named after the set's section node, or a path element resolved through the
		/// connection. Empty clipboard text does nothing.
		/// </summary>
		public void Paste()
		{
			string s = Clipboard.GetText();
			if (s.Length > 0)
			{
				ISection section;
				XmlDocument xDoc = new XmlDocument();
				// With no resolver, external resources referenced by the clipboard text are not
				// fetched during parsing.
				xDoc.XmlResolver = null;
				try
				{
					xDoc.LoadXml(s);
				}
				catch (XmlException)
				{
					throw new InvalidOperationException("the contents of the clipboard do not contain a section");
				}
				// Full data needs a sectionType name attribute to find its configuration, and the
				// new section is appended at the end of the set.
				if (xDoc.DocumentElement.Name == mSectionSet.SectionNodeName)
				{
					XmlNode tNode = xDoc.DocumentElement.SelectSingleNode("sectionType/@name");
					if (tNode == null)
						throw new InvalidOperationException("the contents of the clipboard do not contain a section");
					ISectionConfiguration sectionConfiguration = mSectionSet.Connection.SectionTypes[tNode.InnerText];
					this.AddSection(sectionConfiguration, xDoc.DocumentElement);
				}
				else
				{
					// A path form must resolve to a section whose configuration this set accepts;
					// it is duplicated into this set and displayed.
					IENObject obj = mSectionSet.Connection.Resolve(xDoc.DocumentElement);
					if (!(obj is ISection))
						throw new InvalidOperationException("the contents of the clipboard do not contain a section");
					section = (ISection)obj;
					if (!((ENCSectionSet)this.mSectionSet).CanAddSection(section.SectionConfiguration))
						throw new InvalidOperationException(section.SectionConfiguration.Name.ToLower() + " sections cannot be added to this " + mSectionSet.Container.ContainerTypeName.ToLower());
					section = ((ENCSectionSet)this.mSectionSet).DuplicateSection(section, null, -1);
					ShowContents(mSectionSet, this.readOnly, section, true);
				}
				this.ValidateMenus();
			}
		}
		#endregion

		#region RefreshData()
		/// <summary>
		/// Refreshing works only online and only for collection contents. The collection is saved
		/// first so pending edits survive, then refreshed, which raises the refreshing and
		/// refreshed events handled above.
		/// </summary>
		internal void RefreshData()
		{
			if (!this.IsConnected)
				throw new InvalidOperationException("refresh of sections is not supported offline");
			if (mSectionSet.Collection == null)
				throw new InvalidOperationException("refresh is only supported for collection contents");
			((ENCConnection)this.mConnection).SaveCollection((ENCCollection)mSectionSet.Collection);
			((ENCCollection)mSectionSet.Collection).Refresh();
		}
		#endregion
		#region mConnection_Section Event Handlers
		/// <summary>
		/// Ignores additions to other sets; for this set it raises SectionAdded, empties the combo
		/// so it is rebuilt, and inserts the tab.
		/// </summary>
		private void Connection_SectionAdded(object sender, SectionAddedEventArgs e)
		{
			if (e.SectionSet == SectionSet)
			{
				this.OnSectionAdded(new SectionAddedEventArgs(e.SectionSet, e.Section, e.NewData));
				this.InvalidateMenus();
				this.mCurSectionCombo.Items.Clear();
				this.AddSectionToNavigationControls(e.Section);
				this.ValidateMenus();
			}
		}

		/// <summary>
		/// After a move, the tabs are rebuilt in the new order and the selection follows the
		/// section that was shown.
		/// </summary>
		private void Connection_SectionMoved(object sender, SectionEventArgs e)
		{
			if (e.Section.SectionSet == SectionSet)
			{
				// If the moved section is the one shown, the view follows it to its new index.
				if (this.SelectedView != null && ReferenceEquals(this.SelectedView.Section, e.Section))
				{
					SetNavigationControls();
					this.SelectSection(e.Section.Index);
				}
				else
				{
					// Otherwise the previously selected section is reselected at its possibly
					// shifted index; for example, moving section 0 below section 1 turns a
					// selected index 1 into index 0.
					ISection s = this.SelectedSection;
					this.SetNavigationControls();
					this.SelectSection(s.Index);
				}
				this.mCurSectionCombo.Items.Clear();
				this.InvalidateMenus();
				this.ValidateMenus();
			}
		}

		/// <summary>
		/// After a removal, SectionDeleted is raised and a neighbouring section is shown.
		/// </summary>
		private void Connection_SectionRemoved(object sender, SectionEventArgs e)
		{
			if (e.Section.SectionSet == SectionSet)
			{
				this.OnSectionDeleted(new SectionEventArgs(e.Section));
				// Example: with five sections, removing index 4 leaves four, so 3 < 4 shows the
				// new last section, index 3; removing index 1 shows the section now at index 1,
				// formerly index 2; an empty set shows no section.
				if (this.mSectionSet.Count == 0)
					this.ShowContents(mSectionSet, this.readOnly, null, true);
				else if (this.mSectionSet.Count - 1 < e.Section.Index)
					this.ShowContents(mSectionSet, this.readOnly, this.mSectionSet[this.mSectionSet.Count - 1], true);
				else
					this.ShowContents(mSectionSet, this.readOnly, this.mSectionSet[e.Section.Index], true);
				this.ValidateMenus();
			}
		}

		/// <summary>
		/// Renames update only the label: the matching tab's text in Tabs mode, or the combo text
		/// in Buttons mode.
		/// </summary>
		private void Connection_SectionRenamed(object sender, SectionEventArgs e)
		{
			if (e.Section.SectionSet == SectionSet)
			{
				if (this.SectionViewType == SectionViewType.Tabs)
					this.mTabStrip.TabPages[e.Section.Index].Text = e.Section.Name.Replace("&", "&&");
				else if (this.SectionViewType == SectionViewType.Buttons)
					this.ValidateRecordBarText(this.SelectedSection.Index);
			}
		}
		#endregion

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Disposing also detaches from the connection, because setting Connection to null
		/// unsubscribes every connection event this view holds.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
				// Without this, the connection would keep delegates to a disposed control and keep
				// raising events into it.
				this.Connection = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: mFormToolContainer fills the control with toolStrip1 in its left panel;
		/// its content panel holds mRecordBarContainer, whose top panel holds mRecordBar and whose
		/// content holds mTabStrip and mLoadingFormBox. The two context menus share the same click
		/// handlers.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SectionSetView));
            this.mFormToolImageList = new System.Windows.Forms.ImageList(this.components);
            this.mSectionImageList = new System.Windows.Forms.ImageList(this.components);
            this.mFormToolContainer = new System.Windows.Forms.ToolStripContainer();
            this.mRecordBarContainer = new System.Windows.Forms.ToolStripContainer();
            this.mLoadingFormBox = new System.Windows.Forms.Label();
            this.mTabStrip = new System.Windows.Forms.TabControl();
            this.mRecordBar = new System.Windows.Forms.ToolStrip();
            this.mSectionIcon = new System.Windows.Forms.ToolStripDropDownButton();
            this.mCutSectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mCopySectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mPasteSectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mSectionToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mMoveSectionUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mMoveSectionDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mSectionToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mDuplicateSectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mDeleteSectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mRenameSectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mSectionToolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mSectionToolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mRefreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mFirstButton = new System.Windows.Forms.ToolStripButton();
            this.mPreviousButton = new System.Windows.Forms.ToolStripButton();
            this.mCurSectionCombo = new System.Windows.Forms.ToolStripComboBox();
            this.mNextButton = new System.Windows.Forms.ToolStripButton();
            this.mLastButton = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.mNewDefaultSectionButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.mSectionMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mCutMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mCopyMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mPasteMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mSectionBar1 = new System.Windows.Forms.ToolStripSeparator();
            this.mMoveUpMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mMoveDownMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mSectionBar2 = new System.Windows.Forms.ToolStripSeparator();
            this.mDuplicateMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mDeleteMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mRenameMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mSectionBar3 = new System.Windows.Forms.ToolStripSeparator();
            this.mSectionBar4 = new System.Windows.Forms.ToolStripSeparator();
            this.mHideFieldsMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mRefreshMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mFormToolContainer.ContentPanel.SuspendLayout();
            this.mFormToolContainer.LeftToolStripPanel.SuspendLayout();
            this.mFormToolContainer.SuspendLayout();
            this.mRecordBarContainer.ContentPanel.SuspendLayout();
            this.mRecordBarContainer.TopToolStripPanel.SuspendLayout();
            this.mRecordBarContainer.SuspendLayout();
            this.mRecordBar.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.mSectionMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // mFormToolImageList
            // 
            this.mFormToolImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mFormToolImageList.ImageStream")));
            this.mFormToolImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.mFormToolImageList.Images.SetKeyName(0, "");
            this.mFormToolImageList.Images.SetKeyName(1, "");
            this.mFormToolImageList.Images.SetKeyName(2, "");
            this.mFormToolImageList.Images.SetKeyName(3, "");
            this.mFormToolImageList.Images.SetKeyName(4, "");
            // 
            // mSectionImageList
            // 
            this.mSectionImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("mSectionImageList.ImageStream")));
            this.mSectionImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.mSectionImageList.Images.SetKeyName(0, "");
            // 
            // mFormToolContainer
            // 
            this.mFormToolContainer.BottomToolStripPanelVisible = false;
            // 
            // mFormToolContainer.ContentPanel
            // 
            this.mFormToolContainer.ContentPanel.Controls.Add(this.mRecordBarContainer);
            this.mFormToolContainer.ContentPanel.Size = new System.Drawing.Size(679, 552);
            this.mFormToolContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mFormToolContainer.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // 
            // mFormToolContainer.LeftToolStripPanel
            // 
            this.mFormToolContainer.LeftToolStripPanel.Controls.Add(this.toolStrip1);
            this.mFormToolContainer.Location = new System.Drawing.Point(0, 0);
            this.mFormToolContainer.Name = "mFormToolContainer";
            this.mFormToolContainer.RightToolStripPanelVisible = false;
            this.mFormToolContainer.Size = new System.Drawing.Size(760, 552);
            this.mFormToolContainer.TabIndex = 1;
            this.mFormToolContainer.Text = "toolStripContainer1";
            this.mFormToolContainer.TopToolStripPanelVisible = false;
            // 
            // mRecordBarContainer
            // 
            this.mRecordBarContainer.BottomToolStripPanelVisible = false;
            // 
            // mRecordBarContainer.ContentPanel
            // 
            this.mRecordBarContainer.ContentPanel.Controls.Add(this.mLoadingFormBox);
            this.mRecordBarContainer.ContentPanel.Controls.Add(this.mTabStrip);
            this.mRecordBarContainer.ContentPanel.Size = new System.Drawing.Size(679, 552);
            this.mRecordBarContainer.ContentPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mRecordBarContainer_ContentPanel_MouseUp);
            this.mRecordBarContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRecordBarContainer.LeftToolStripPanelVisible = false;
            this.mRecordBarContainer.Location = new System.Drawing.Point(0, 0);
            this.mRecordBarContainer.Name = "mRecordBarContainer";
            this.mRecordBarContainer.RightToolStripPanelVisible = false;
            this.mRecordBarContainer.Size = new System.Drawing.Size(679, 552);
            this.mRecordBarContainer.TabIndex = 9;
            this.mRecordBarContainer.Text = "toolStripContainer1";
            // 
            // mRecordBarContainer.TopToolStripPanel
            // 
            this.mRecordBarContainer.TopToolStripPanel.Controls.Add(this.mRecordBar);
            this.mRecordBarContainer.TopToolStripPanel.Resize += new System.EventHandler(this.mRecordBarContainer_TopToolStripPanel_Resize);
            this.mRecordBarContainer.TopToolStripPanelVisible = false;
            // 
            // mLoadingFormBox
            // 
            this.mLoadingFormBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mLoadingFormBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.mLoadingFormBox.Location = new System.Drawing.Point(0, 0);
            this.mLoadingFormBox.Name = "mLoadingFormBox";
            this.mLoadingFormBox.Size = new System.Drawing.Size(679, 552);
            this.mLoadingFormBox.TabIndex = 10;
            this.mLoadingFormBox.Text = "Content is being edited elsewhere";
            this.mLoadingFormBox.Visible = false;
            // 
            // mTabStrip
            // 
            this.mTabStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mTabStrip.ImageList = this.mSectionImageList;
            this.mTabStrip.Location = new System.Drawing.Point(0, 0);
            this.mTabStrip.Multiline = true;
            this.mTabStrip.Name = "mTabStrip";
            this.mTabStrip.SelectedIndex = 0;
            this.mTabStrip.Size = new System.Drawing.Size(679, 552);
            this.mTabStrip.TabIndex = 9;
            this.mTabStrip.Visible = false;
            this.mTabStrip.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mTabStrip_MouseDown);
            this.mTabStrip.SelectedIndexChanged += new System.EventHandler(this.mTabStrip_SelectedIndexChanged);
            // 
            // mRecordBar
            // 
            this.mRecordBar.AutoSize = false;
            this.mRecordBar.CanOverflow = false;
            this.mRecordBar.Dock = System.Windows.Forms.DockStyle.None;
            this.mRecordBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mRecordBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mSectionIcon,
            this.mFirstButton,
            this.mPreviousButton,
            this.mCurSectionCombo,
            this.mNextButton,
            this.mLastButton});
            this.mRecordBar.Location = new System.Drawing.Point(0, 0);
            this.mRecordBar.Name = "mRecordBar";
            this.mRecordBar.Size = new System.Drawing.Size(679, 25);
            this.mRecordBar.Stretch = true;
            this.mRecordBar.TabIndex = 0;
            this.mRecordBar.Resize += new System.EventHandler(this.toolStrip2_Resize);
            // 
            // mSectionIcon
            // 
            this.mSectionIcon.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mSectionIcon.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mCutSectionToolStripMenuItem,
            this.mCopySectionToolStripMenuItem,
            this.mPasteSectionToolStripMenuItem,
            this.mSectionToolStripSeparator1,
            this.mMoveSectionUpToolStripMenuItem,
            this.mMoveSectionDownToolStripMenuItem,
            this.mSectionToolStripSeparator2,
            this.mDuplicateSectionToolStripMenuItem,
            this.mDeleteSectionToolStripMenuItem,
            this.mRenameSectionToolStripMenuItem,
            this.mSectionToolStripSeparator3,
            this.mSectionToolStripSeparator4,
            this.mRefreshToolStripMenuItem});
            this.mSectionIcon.Image = ((System.Drawing.Image)(resources.GetObject("mSectionIcon.Image")));
            this.mSectionIcon.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mSectionIcon.Name = "mSectionIcon";
            this.mSectionIcon.Size = new System.Drawing.Size(29, 22);
            this.mSectionIcon.Text = "Section";
            // 
            // mCutSectionToolStripMenuItem
            // 
            this.mCutSectionToolStripMenuItem.Name = "mCutSectionToolStripMenuItem";
            this.mCutSectionToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.mCutSectionToolStripMenuItem.Text = "Cut Section";
            this.mCutSectionToolStripMenuItem.Click += new System.EventHandler(this.mCutMenu_Click);
            // 
            // mCopySectionToolStripMenuItem
            // 
            this.mCopySectionToolStripMenuItem.Name = "mCopySectionToolStripMenuItem";
            this.mCopySectionToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.mCopySectionToolStripMenuItem.Text = "Copy Section";
            this.mCopySectionToolStripMenuItem.Click += new System.EventHandler(this.mCopyMenu_Click);
            // 
            // mPasteSectionToolStripMenuItem
            // 
            this.mPasteSectionToolStripMenuItem.Name = "mPasteSectionToolStripMenuItem";
            this.mPasteSectionToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.mPasteSectionToolStripMenuItem.Text = "Paste Section";
            this.mPasteSectionToolStripMenuItem.Click += new System.EventHandler(this.mPasteMenu_Click);
            // 
            // mSectionToolStripSeparator1
            // 
            this.mSectionToolStripSeparator1.Name = "mSectionToolStripSeparator1";
            this.mSectionToolStripSeparator1.Size = new System.Drawing.Size(165, 6);
            // 
            // mMoveSectionUpToolStripMenuItem
            // 
            this.mMoveSectionUpToolStripMenuItem.Name = "mMoveSectionUpToolStripMenuItem";
            this.mMoveSectionUpToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.mMoveSectionUpToolStripMenuItem.Text = "Move Section Up";
            this.mMoveSectionUpToolStripMenuItem.Click += new System.EventHandler(this.mMoveUpMenu_Click);
            // 
            // mMoveSectionDownToolStripMenuItem
            // 
            this.mMoveSectionDownToolStripMenuItem.Name = "mMoveSectionDownToolStripMenuItem";
            this.mMoveSectionDownToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.mMoveSectionDownToolStripMenuItem.Text = "Move Section Down";
            this.mMoveSectionDownToolStripMenuItem.Click += new System.EventHandler(this.mMoveDownMenu_Click);
            // 
            // mSectionToolStripSeparator2
            // 
            this.mSectionToolStripSeparator2.Name = "mSectionToolStripSeparator2";
            this.mSectionToolStripSeparator2.Size = new System.Drawing.Size(165, 6);
            // 
            // mDuplicateSectionToolStripMenuItem
            // 
            this.mDuplicateSectionToolStripMenuItem.Name = "mDuplicateSectionToolStripMenuItem";
            this.mDuplicateSectionToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.mDuplicateSectionToolStripMenuItem.Text = "Duplicate Section";
            this.mDuplicateSectionToolStripMenuItem.Click += new System.EventHandler(this.mDuplicateMenu_Click);
            // 
            // mDeleteSectionToolStripMenuItem
            // 
            this.mDeleteSectionToolStripMenuItem.Name = "mDeleteSectionToolStripMenuItem";
            this.mDeleteSectionToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.mDeleteSectionToolStripMenuItem.Text = "Delete Section";
            this.mDeleteSectionToolStripMenuItem.Click += new System.EventHandler(this.mDeleteMenu_Click);
            // 
            // mRenameSectionToolStripMenuItem
            // 
            this.mRenameSectionToolStripMenuItem.Name = "mRenameSectionToolStripMenuItem";
            this.mRenameSectionToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.mRenameSectionToolStripMenuItem.Text = "Rename Section";
            this.mRenameSectionToolStripMenuItem.Click += new System.EventHandler(this.mRenameMenu_Click);
            // 
            // mSectionToolStripSeparator3
            // 
            this.mSectionToolStripSeparator3.Name = "mSectionToolStripSeparator3";
            this.mSectionToolStripSeparator3.Size = new System.Drawing.Size(165, 6);
            // 
            // mSectionToolStripSeparator4
            // 
            this.mSectionToolStripSeparator4.Name = "mSectionToolStripSeparator4";
            this.mSectionToolStripSeparator4.Size = new System.Drawing.Size(165, 6);
            // 
            // mRefreshToolStripMenuItem
            // 
            this.mRefreshToolStripMenuItem.Name = "mRefreshToolStripMenuItem";
            this.mRefreshToolStripMenuItem.Size = new System.Drawing.Size(168, 22);
            this.mRefreshToolStripMenuItem.Text = "Refresh";
            this.mRefreshToolStripMenuItem.Click += new System.EventHandler(this.mRefreshMenu_Click);
            // 
            // mFirstButton
            // 
            this.mFirstButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mFirstButton.Image = ((System.Drawing.Image)(resources.GetObject("mFirstButton.Image")));
            this.mFirstButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mFirstButton.Name = "mFirstButton";
            this.mFirstButton.Size = new System.Drawing.Size(23, 22);
            this.mFirstButton.Text = "First Section";
            this.mFirstButton.Click += new System.EventHandler(this.mFirstButton_Click);
            // 
            // mPreviousButton
            // 
            this.mPreviousButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mPreviousButton.Image = ((System.Drawing.Image)(resources.GetObject("mPreviousButton.Image")));
            this.mPreviousButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mPreviousButton.Name = "mPreviousButton";
            this.mPreviousButton.Size = new System.Drawing.Size(23, 22);
            this.mPreviousButton.Text = "Previous Section";
            this.mPreviousButton.Click += new System.EventHandler(this.mPreviousButton_Click);
            // 
            // mCurSectionCombo
            // 
            this.mCurSectionCombo.AutoSize = false;
            this.mCurSectionCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mCurSectionCombo.Name = "mCurSectionCombo";
            this.mCurSectionCombo.Size = new System.Drawing.Size(121, 21);
            this.mCurSectionCombo.Enter += new System.EventHandler(this.mCurSectionCombo_Enter);
            this.mCurSectionCombo.SelectedIndexChanged += new System.EventHandler(this.mCurSectionCombo_SelectedIndexChanged);
            this.mCurSectionCombo.DropDown += new System.EventHandler(this.mCurSectionCombo_Enter);
            this.mCurSectionCombo.MaxDropDownItems = 32;
            // 
            // mNextButton
            // 
            this.mNextButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mNextButton.Image = ((System.Drawing.Image)(resources.GetObject("mNextButton.Image")));
            this.mNextButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mNextButton.Name = "mNextButton";
            this.mNextButton.Size = new System.Drawing.Size(23, 22);
            this.mNextButton.Text = "Next Section";
            this.mNextButton.Click += new System.EventHandler(this.mNextButton_Click);
            // 
            // mLastButton
            // 
            this.mLastButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mLastButton.Image = ((System.Drawing.Image)(resources.GetObject("mLastButton.Image")));
            this.mLastButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mLastButton.Name = "mLastButton";
            this.mLastButton.Size = new System.Drawing.Size(23, 22);
            this.mLastButton.Text = "Last Section";
            this.mLastButton.Click += new System.EventHandler(this.mLastButton_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mNewDefaultSectionButton});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.MaximumSize = new System.Drawing.Size(81, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(81, 552);
            this.toolStrip1.Stretch = true;
            this.toolStrip1.TabIndex = 0;
            // 
            // mNewDefaultSectionButton
            // 
            this.mNewDefaultSectionButton.Image = ((System.Drawing.Image)(resources.GetObject("mNewDefaultSectionButton.Image")));
            this.mNewDefaultSectionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mNewDefaultSectionButton.Name = "mNewDefaultSectionButton";
            this.mNewDefaultSectionButton.Size = new System.Drawing.Size(79, 49);
            this.mNewDefaultSectionButton.Text = "New Default Section";
            this.mNewDefaultSectionButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.mNewDefaultSectionButton.DropDownOpening += new System.EventHandler(this.mNewDefaultSectionButton_DropDownOpening);
            // 
            // mSectionMenu
            // 
            this.mSectionMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mCutMenu,
            this.mCopyMenu,
            this.mPasteMenu,
            this.mSectionBar1,
            this.mMoveUpMenu,
            this.mMoveDownMenu,
            this.mSectionBar2,
            this.mDuplicateMenu,
            this.mDeleteMenu,
            this.mRenameMenu,
            this.mSectionBar3,
            this.mSectionBar4,
            this.mHideFieldsMenu,
            this.mRefreshMenu});
            this.mSectionMenu.Name = "contextMenuStrip1";
            this.mSectionMenu.Size = new System.Drawing.Size(169, 270);
            this.mSectionMenu.Text = "Section";
            this.mSectionMenu.Opening += new System.ComponentModel.CancelEventHandler(this.mSectionMenu_Popup);
            // 
            // mCutMenu
            // 
            this.mCutMenu.Name = "mCutMenu";
            this.mCutMenu.Size = new System.Drawing.Size(168, 22);
            this.mCutMenu.Text = "Cut Section";
            this.mCutMenu.Click += new System.EventHandler(this.mCutMenu_Click);
            // 
            // mCopyMenu
            // 
            this.mCopyMenu.Name = "mCopyMenu";
            this.mCopyMenu.Size = new System.Drawing.Size(168, 22);
            this.mCopyMenu.Text = "Copy Section";
            this.mCopyMenu.Click += new System.EventHandler(this.mCopyMenu_Click);
            // 
            // mPasteMenu
            // 
            this.mPasteMenu.Name = "mPasteMenu";
            this.mPasteMenu.Size = new System.Drawing.Size(168, 22);
            this.mPasteMenu.Text = "Paste Section";
            this.mPasteMenu.Click += new System.EventHandler(this.mPasteMenu_Click);
            // 
            // mSectionBar1
            // 
            this.mSectionBar1.Name = "mSectionBar1";
            this.mSectionBar1.Size = new System.Drawing.Size(165, 6);
            // 
            // mMoveUpMenu
            // 
            this.mMoveUpMenu.Name = "mMoveUpMenu";
            this.mMoveUpMenu.Size = new System.Drawing.Size(168, 22);
            this.mMoveUpMenu.Text = "Move Section Up";
            this.mMoveUpMenu.Click += new System.EventHandler(this.mMoveUpMenu_Click);
            // 
            // mMoveDownMenu
            // 
            this.mMoveDownMenu.Name = "mMoveDownMenu";
            this.mMoveDownMenu.Size = new System.Drawing.Size(168, 22);
            this.mMoveDownMenu.Text = "Move Section Down";
            this.mMoveDownMenu.Click += new System.EventHandler(this.mMoveDownMenu_Click);

            // 
            // mSectionBar2
            // 
            this.mSectionBar2.Name = "mSectionBar2";
            this.mSectionBar2.Size = new System.Drawing.Size(165, 6);
            // 
            // mDuplicateMenu
            // 
            this.mDuplicateMenu.Name = "mDuplicateMenu";
            this.mDuplicateMenu.Size = new System.Drawing.Size(168, 22);
            this.mDuplicateMenu.Text = "Duplicate Section";
            this.mDuplicateMenu.Click += new System.EventHandler(this.mDuplicateMenu_Click);
            // 
            // mDeleteMenu
            // 
            this.mDeleteMenu.Name = "mDeleteMenu";
            this.mDeleteMenu.Size = new System.Drawing.Size(168, 22);
            this.mDeleteMenu.Text = "Delete Section";
            this.mDeleteMenu.Click += new System.EventHandler(this.mDeleteMenu_Click);
            // 
            // mRenameMenu
            // 
            this.mRenameMenu.Name = "mRenameMenu";
            this.mRenameMenu.Size = new System.Drawing.Size(168, 22);
            this.mRenameMenu.Text = "Rename Section";
            this.mRenameMenu.Click += new System.EventHandler(this.mRenameMenu_Click);
            // 
            // mSectionBar3
            // 
            this.mSectionBar3.Name = "mSectionBar3";
            this.mSectionBar3.Size = new System.Drawing.Size(165, 6);
            // 
            // mSectionBar4
            // 
            this.mSectionBar4.Name = "mSectionBar4";
            this.mSectionBar4.Size = new System.Drawing.Size(165, 6);
            // 
            // mHideFieldsMenu
            // 
            this.mHideFieldsMenu.Name = "mHideFieldsMenu";
            this.mHideFieldsMenu.Size = new System.Drawing.Size(168, 22);
            this.mHideFieldsMenu.Text = "Hide Fields";
            this.mHideFieldsMenu.Click += new System.EventHandler(this.mHideFieldsMenu_Click);
            // 
            // mRefreshMenu
            // 
            this.mRefreshMenu.Name = "mRefreshMenu";
            this.mRefreshMenu.Size = new System.Drawing.Size(168, 22);
            this.mRefreshMenu.Text = "Refresh";
            this.mRefreshMenu.Click += new System.EventHandler(this.mRefreshMenu_Click);
            // 
            // SectionSetView
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.mFormToolContainer);
            this.Name = "SectionSetView";
            this.Size = new System.Drawing.Size(760, 552);
            this.Enter += new System.EventHandler(this.SectionSetView_Enter);
            this.Leave += new System.EventHandler(this.SectionSetView_Leave);
            this.mFormToolContainer.ContentPanel.ResumeLayout(false);
            this.mFormToolContainer.LeftToolStripPanel.ResumeLayout(false);
            this.mFormToolContainer.LeftToolStripPanel.PerformLayout();
            this.mFormToolContainer.ResumeLayout(false);
            this.mFormToolContainer.PerformLayout();
            this.mRecordBarContainer.ContentPanel.ResumeLayout(false);
            this.mRecordBarContainer.TopToolStripPanel.ResumeLayout(false);
            this.mRecordBarContainer.ResumeLayout(false);
            this.mRecordBarContainer.PerformLayout();
            this.mRecordBar.ResumeLayout(false);
            this.mRecordBar.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.mSectionMenu.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		#region Saving

		/// <summary>
		/// Reports false only when the selected section has a view and one of its field controls is
		/// unsaved; any other case counts as saved.
		/// </summary>
		public virtual bool Saved
		{
			get
			{
				if (!CanUpdateSectionSet)
					return true;
				if (SectionSet == null)
					return true;
				if (SectionSet.RootContainer is IInbox)
					return true;
				if (SelectedSection == null)
					return true;
				// While the loading box is showing, no editable view is in use, so nothing can be
				// unsaved.
				if (mLoadingFormBox.Visible)
					return true;
				// Each field of the section configuration is checked through its control; fields
				// without a control are skipped.
				if (SelectedView != null)
					foreach (IField field in SelectedSection.SectionConfiguration.Fields)
					{
						IENFieldControl ctl = this.SelectedView.GetFieldCtl(field);
						if (ctl != null && !ctl.Saved)
							return false;
					}
				return true;
			}
		}

		/// <summary>
		/// Calls OnSaved for all controls on the current form within the current view.
		/// This is necessary because panels may disable and reenable their controls in different section views.
		/// </summary>
		public void OnSaved()
		{
			if (this.SelectedView != null)
				this.SelectedView.OnSaved();
		}
		#endregion

		#region SetControlBounds

		/// <summary>
		/// Lets callers force the selected view to lay out its controls again.
		/// </summary>
		public void SetControlBounds()
		{
			if (this.SelectedView != null)
				this.SelectedView.PerformLayout();
		}
		#endregion

		#region OnLayout

		/// <summary>
		/// After the base layout, the selected view is laid out explicitly only if its bounds did
		/// not change, since a view that was resized lays itself out.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			Rectangle originalBounds;
			if (this.SelectedView != null)
				originalBounds = this.SelectedView.Bounds;
			else
				originalBounds = new Rectangle();
			base.OnLayout(levent);
			// Comparing the bounds captured before base.OnLayout tells whether the base layout
			// moved or resized the view.
			if (this.SelectedView != null && object.Equals(originalBounds, this.SelectedView.Bounds))
				this.SelectedView.PerformLayout();
		}
		#endregion

		/// <summary>
		/// validates the TabPages on this SectionView so that we can check the
		/// validity of data controls before the user navigates to a different section
		/// </summary>
		private void tabPage_Validating(object sender, CancelEventArgs e)
		{
			TabPage tabPage = (TabPage)sender;
			SectionView sectionView;
			foreach (object obj in tabPage.Controls)
			{
				if (obj is SectionView)
				{
					sectionView = (SectionView)obj;
					// Errors from the view's validation are reported and cancel the Validating
					// event, which blocks the focus change that would leave an invalid section;
					// validation is skipped while suppressed.
					if (mSuppressValidateSection == 0)
						try
						{
							sectionView.ValidateData();
						}
						catch (Exception error)
						{
							ErrorReport.Show(error, "Error Saving", this.Connection);
							e.Cancel = true;
						}
				}
			}
		}

		private void DeepUpdate(Control c)
		{
			c.Update();
			foreach (Control c1 in c.Controls)
				DeepUpdate(c1);
		}

		/// <summary>
		/// Runs when the tab selection changes and enters the newly selected section unless one of
		/// the guards below stops it.
		/// </summary>
		private void mTabStrip_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Programmatic changes made under mSuppressTabStripClick stop here, before any leaving
			// check or logging.
			if (mSuppressTabStripClick > 0)
				return;
			// The one-shot cancel flag swallows exactly one change and resets itself.
			if (mCancelNextTabStripClick)
			{
				mCancelNextTabStripClick = false;
				return;
			}
			// A vetoed leave has already put the old tab back through RevertSelectedTab, so
			// nothing more happens here.
			if (suppressSectionLeaving == 0 && CheckSectionLeaving())
				return;
			if (mSectionSet != null)
				mSectionSet.Connection.WriteLogStream("==>> Framework: ENSectionCtl.mTabStrip_SelectedIndexChanged: Section tab clicked");
			try
			{
				this.EnterSelectedSection();
				this.ValidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Clicking Tab", this.Connection);
			}
		}

		/// <summary>
		/// Raises SectionLeaving for the section being left and returns true if it was vetoed or
		/// the handler threw, after reporting it and reverting the tab.
		/// </summary>
		private bool CheckSectionLeaving()
		{
			bool cancelTabChange = false;
			// mDisplayedIndex still names the tab being left. In Buttons mode the tab strip has no
			// pages, so nothing is checked and false is returned.
			if (this.mDisplayedIndex >= 0 && this.mDisplayedIndex < this.mTabStrip.TabPages.Count)
			{
				TabPage tabPage = mTabStrip.TabPages[mDisplayedIndex];
				if (tabPage.Tag != null)
				{
					SectionView sectionView = (SectionView)tabPage.Tag;
					if (sectionView.Section != null)
					{
						try
						{
							SectionCancelEventArgs request = new SectionCancelEventArgs(sectionView.Section);
							this.OnSectionLeaving(request);
							// A cancel is turned into an exception so it follows the same
							// reporting and revert path as a failing handler.
							if (request.Cancel)
							{
								throw new OperationCanceledException();
							}
						}
						catch (Exception error)
						{
							// The cancellation is shown through ErrorReport like any other error
							// before the previous tab is restored.
							ErrorReport.Show(error, "Error Clicking Tab", this.mSectionSet.Connection);
							RevertSelectedTab();
							cancelTabChange = true;
						}
					}
				}
			}
			return cancelTabChange;
		}

		private void EnterSelectedSection()
		{
            bool SaveWC = Application.UseWaitCursor;
			this.PushSuspendLayout();

			try
			{
                Application.UseWaitCursor = true;
				// remove old form tool controls
				this.RemoveFormControls();

				// remove old section controls
				SectionView sectionView;
				// Disposing every tab's view, not only the previous one, keeps at most one
				// SectionView alive across all tabs.
				foreach (TabPage tabPage in mTabStrip.TabPages)
				{
					if (tabPage.Tag is SectionView)
					{
						sectionView = (SectionView)tabPage.Tag;
						sectionView.Dispose();
						tabPage.Tag = null;
					}
				}
				// update our selected index to the new tab offsets
				this.mSelectedIndex = this.mTabStrip.SelectedIndex;
				if (this.mTabStrip.SelectedTab != null)
				{
					// The loop above cleared every tag, so this branch always creates a fresh view
					// for the selected tab.
					if (this.SelectedView == null)
					{
						sectionView = this.CreateSectionView();
						this.mTabStrip.SelectedTab.Tag = sectionView;
						this.mTabStrip.SelectedTab.Controls.Add(sectionView);
					}
					// The section is shown at the size of the tab's display rectangle so its
					// controls can be laid out before the view becomes visible.
					if (this.SelectedView != null)
					{
						// Fill in section view
						this.SelectedView.ShowSection((ENCSection)SelectedSection, this.mTabStrip.SelectedTab.DisplayRectangle.Size, true);
					}
				}

				// The view is made visible only after tools and controls are validated, then the
				// selection events fire.
				if (this.mSectionSet != null)
				{
					// add new controls to the container
					this.AddFormControls();			
					this.InvalidateMenus();
					this.ValidateControls();
					if (this.SelectedView != null)
						this.SelectedView.Visible = true;
					this.OnSectionSelected(new System.EventArgs());
					this.OnSelectionChanged();
				}
			}
			catch (Exception error)
			{
				// On failure the tab strip returns to the tab shown before, and the wait cursor is
				// restored to its previous value in the finally block.
				ErrorReport.Show(error, "Error Clicking Tab", this.mSectionSet.Connection);
				//revert the selected section tab
				RevertSelectedTab();
			}
			finally
			{
				this.PopSuspendLayout();
                Application.UseWaitCursor = SaveWC;
			}
		}

		/// <summary>
		/// automatically selects the section of the specified zero-based index
		/// of an object of type TabControl
		/// </summary>
		/// <param name="index"></param>
		private void InitializeSelectedIndex(int index)
		{
            // The tab change still runs the selection handler and enters the section, but without
            // asking SectionLeaving listeners, which suits callers that checked already or are
            // redisplaying.
            this.suppressSectionLeaving++;
			this.mTabStrip.SelectedIndex = index;
            this.suppressSectionLeaving--;
		}

		/// <summary>
		/// for use when an attempt to change the TabControls selected index
		/// has been unsuccessful and we would like to revert it
		/// </summary>
		private void RevertSelectedTab()
		{
			// Does nothing when mDisplayedIndex is -1; otherwise the tab strip returns there with
			// clicks suppressed, so no section is re-entered.
			if (this.mDisplayedIndex >= 0)
			{
				mSuppressTabStripClick++;
				mTabStrip.SelectedIndex = this.mDisplayedIndex;
				mSuppressTabStripClick--;
			}
		}

		private void sectionView_VisibleChanged(object sender, System.EventArgs e)
		{
			if (!((SectionView)sender).Visible)
				((SectionView)sender).Section = null;
		}

		#region mCutMenu_Click

		/// <summary>
		/// handle the click event of the Cut menu item
		/// </summary>
		private void mCutMenu_Click(object sender, System.EventArgs e)
		{
			// The menu handlers share a pattern: log, set the wait cursor, act, report any
			// exception, and switch the wait cursor off in the finally block.
			mSectionSet.Connection.WriteLogStream("==>> Framework: SectionSetView.mCutMenu_Click: Cut Section Chosen from the Section Menu");
            System.Windows.Forms.Application.UseWaitCursor = true;
            try
			{
				this.CutSection(this.SelectedSection);
				this.InvalidateMenus();
				this.ValidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Cutting", this.mSectionSet.Connection);
			}
            finally
			{
				System.Windows.Forms.Application.UseWaitCursor = false;;
			}
		}
		#endregion

		#region mCopyMenu_Click

		/// <summary>
		/// handle the click event of the Copy menu item
		/// </summary>
		private void mCopyMenu_Click(object sender, System.EventArgs e)
		{
			// Copies the selected section with CopyContent, which chooses between the full-data
			// and path forms.
			mSectionSet.Connection.WriteLogStream("==>> Framework: SectionSetView.mCopyMenu_Click: Copy Section Chosen from the Section Menu");
            System.Windows.Forms.Application.UseWaitCursor = true;
            try
			{
				CopyContent(this.SelectedSection);
				InvalidateMenus();
				ValidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Copying", this.mSectionSet.Connection);
			}
            finally
			{
                System.Windows.Forms.Application.UseWaitCursor = false;
			}
		}
		#endregion

		#region mPasteMenu_Click

		/// <summary>
		/// handle the click event of the Paste menu item
		/// </summary>
		private void mPasteMenu_Click(object sender, System.EventArgs e)
		{
			// Paste's own errors, such as text that is not a section, are shown here instead of
			// escaping the click.
			mSectionSet.Connection.WriteLogStream("==>> Framework: SectionSetView.mPasteMenu_Click: Paste Section Chosen from the Section Menu");
            System.Windows.Forms.Application.UseWaitCursor = true;
            try
			{
				this.Paste();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Pasting", this.mSectionSet.Connection);
			}
            finally
			{
                System.Windows.Forms.Application.UseWaitCursor = false;;
			}
		}
		#endregion

		#region mMoveUpMenu_Click

		/// <summary>
		/// handle the click event of the MoveUp menu item
		/// </summary>
		private void mMoveUpMenu_Click(object sender, System.EventArgs e)
		{
			// The set's MoveSection moves by -1; the redisplay comes through
			// Connection_SectionMoved.
			Connection.WriteLogStream("==>> Framework: SectionSetView.mMoveUpMenu_Click: Move Up Chosen from the Section Menu");
            System.Windows.Forms.Application.UseWaitCursor = true;
            try
			{
				((ENCSectionSet)this.mSectionSet).MoveSection(this.SelectedSection, -1);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Moving Section Up", this.mSectionSet.Connection);
			}
            finally
			{
                System.Windows.Forms.Application.UseWaitCursor = false;
			}
		}
		#endregion

		#region mMoveDownMenu_Click

		/// <summary>
		/// handle the click event of the MoveDown menu item
		/// </summary>
		private void mMoveDownMenu_Click(object sender, System.EventArgs e)
		{
			// Same as Move Up with a step of +1.
			Connection.WriteLogStream("==>> Framework: SectionSetView.mMoveDownMenu_Click: Move Down Chosen from the Section Menu");
            System.Windows.Forms.Application.UseWaitCursor = true;
            try
			{
				((ENCSectionSet)this.mSectionSet).MoveSection(this.SelectedSection, 1);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Moving Section Down", this.mSectionSet.Connection);
			}
            finally
			{
                System.Windows.Forms.Application.UseWaitCursor = false;
			}
		}
		#endregion

		#region mDuplicateMenu_Click

		/// <summary>
		/// handle the click event of the Duplicate menu item
		/// </summary>
		private void mDuplicateMenu_Click(object sender, System.EventArgs e)
		{
			// DuplicateSection also shows the new section, so nothing more is needed here.
			mSectionSet.Connection.WriteLogStream("==>> Framework: SectionSetView.mDuplicateMenu_Click: Duplicate Section Chosen from the Section Menu");
            System.Windows.Forms.Application.UseWaitCursor = true;
            try
			{
				DuplicateSection(this.SelectedSection);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Duplicating Section", this.mSectionSet.Connection);
			}
            finally
			{
                System.Windows.Forms.Application.UseWaitCursor = false;;
			}
		}
		#endregion

		#region mDeleteMenu_Click

		/// <summary>
		/// handle the click event of the Delete menu item
		/// </summary>
		private void mDeleteMenu_Click(object sender, System.EventArgs e)
		{
			// Deletes the selected section after validating its data.
			mSectionSet.Connection.WriteLogStream("==>> Framework: SectionSetView.mDeleteMenu_Click: Delete Section Chosen from the Section Menu");
            System.Windows.Forms.Application.UseWaitCursor = true;
            try
			{
				// Validating first means invalid pending edits abort the delete with an error
				// instead of being discarded.
				this.ValidateData();
				this.DeleteSection(this.SelectedSection);
				this.ValidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Deleting Section", this.Connection);
			}
            finally
			{
                System.Windows.Forms.Application.UseWaitCursor = false;
			}
		}
		#endregion

		#region mRenameMenu_Click

		/// <summary>
		/// handle the click event of the Rename menu item
		/// </summary>
		private void mRenameMenu_Click(object sender, System.EventArgs e)
		{
			// The rename happens only when the dialog returns OK with a name different from the
			// current one.
			mSectionSet.Connection.WriteLogStream("==>> Framework: SectionSetView.mRenameMenu_Click: Rename Section Chosen from the Section Menu");
			using (frmRename frm = new frmRename())
			{
				try	{
					frm.Section = this.SelectedSection;
					if (frm.ShowDialog() == DialogResult.OK && frm.NewName != SelectedSection.Name)
						((ENCSection)this.SelectedSection).Rename(frm.NewName);
					ValidateMenus();
				}
				catch (Exception error)
				{
					ErrorReport.Show(error, "Error Renaming Section", this.mSectionSet.Connection);
				}
			}
		}
		#endregion

		#region mHideFieldsMenu_Click

		/// <summary>
		/// Hides fields in the selected view and marks the menus stale, since Hide Fields depends
		/// on the view having visible fields.
		/// </summary>
		private void mHideFieldsMenu_Click(object sender, System.EventArgs e)
		{
			mSectionSet.Connection.WriteLogStream("==>> Framework: SectionSetView.mHideFieldsMenu_Click: Hide Fields Chosen from the Section Menu");
			if (this.SelectedView != null)
			{
				this.SelectedView.HideFields();
				this.InvalidateMenus();
			}
		}
		#endregion

		#region mRefreshMenu_Click

		private void mRefreshMenu_Click(object sender, System.EventArgs e)
		{
			// RefreshData saves before refreshing, so any save failure is reported here and the
			// refresh does not happen.
			mSectionSet.Connection.WriteLogStream("==>> Framework: SectionSetView.mRefreshMenu_Click: Refresh Chosen from the Section Menu");
            System.Windows.Forms.Application.UseWaitCursor = true;
            try
			{
                this.RefreshData();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Refreshing", this.mSectionSet.Connection);
			}
            finally
			{
                System.Windows.Forms.Application.UseWaitCursor = false;
			}
		}
		#endregion

		#region mSectionMenu_Popup

		/// <summary>
		/// validates the section menu items prior to upcoming pop-up display
		/// </summary>
		private void mSectionMenu_Popup(object sender, System.EventArgs e)
		{
			// Revalidating on Opening makes the menu reflect the current selection; a failure is
			// reported rather than stopping the menu from opening.
			try
			{
				this.ValidateMenus();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Validating Section Menus", this.SectionSet.Connection);
			}
		}
		
		#endregion
		
		private void SectionSetView_Enter(object sender, EventArgs e)
		{
		}

		private void SectionSetView_Leave(object sender, EventArgs e)
		{
        }

		#region public virtual void OnSectionAdded(SectionAddedEventArgs e)

		/// <summary>
		/// raises the SectionAdded event
		/// </summary>
		/// <param name="e">SectionAddedEventArgs</param>
		internal void OnSectionAdded(SectionAddedEventArgs e)
		{
			if (this.sectionAddedHandler != null)
				this.sectionAddedHandler.Invoke(this, e);
		}
		#endregion

		#region public virtual void OnSectionDeleted(SectionEventArgs e)
		/// <summary>
		/// raises the SectionDeleted event
		/// </summary>
		internal void OnSectionDeleted(SectionEventArgs e)
		{
			if (this.sectionDeletedHandler != null)
				this.sectionDeletedHandler.Invoke(this, e);
		}
		#endregion

		#region protected virtual void OnSectionLeaving(SectionCancelEventArgs e)
		/// <summary>
		/// raises the SectionLeaving event
		/// </summary>
		protected virtual void OnSectionLeaving(SectionCancelEventArgs e)
		{
			if (this.sectionLeavingHandler != null)
				this.sectionLeavingHandler.Invoke(this, e);
		}
		#endregion

		#region OnSectionSelected

		/// <summary>
		/// raises the SectionSelected event
		/// </summary>
		/// <param name="e">EventArgs</param>
		internal void OnSectionSelected(System.EventArgs e)
		{
			if (this.sectionSelectedHandler != null)
				this.sectionSelectedHandler.Invoke(this, e);
		}
		#endregion

		#region OnSectionSetClearing

		/// <summary>
		/// raises the SectionSetClearing event
		/// </summary>
		/// <param name="e">EventArgs</param>
		internal void OnSectionSetClearing(System.EventArgs e)
		{
			if (this.sectionSetClearingHandler != null)
				this.sectionSetClearingHandler.Invoke(this, e);
		}
		#endregion

		#region public virtual void OnSelectionChanged()

		/// <summary>
		/// Controls are revalidated only when the view is visible, which EnterSelectedSection
		/// ensures before calling; the SelectionChanged event is then raised.
		/// </summary>
		public virtual void OnSelectionChanged()
		{
			if (this.SelectedView != null && this.SelectedView.Visible)
				this.ValidateControls();
			if (this.selectionChangedHandler != null)
				this.selectionChangedHandler.Invoke(this, new System.EventArgs());
		}
		#endregion

		#region public void OnMenusValidated()
		/// <summary>
		/// Only runs ValidateMenus, which does nothing unless the menus were marked stale.
		/// </summary>
		public void OnMenusValidated()
		{
			this.ValidateMenus();
		}
		#endregion

		#region public void ClearContents()
		
		/// <summary>
		/// Clearing goes through SetSectionSet, so SectionSetClearing fires if a set was shown and
		/// all tabs, views and tools are removed.
		/// </summary>
		public void ClearContents()
		{
			this.SetSectionSet(null, -1);
		}
		#endregion

		#region mTabStrip_MouseDown
		/// <summary>
		/// A right-click on a tab other than the selected one switches to it first, so the section
		/// menu then applies to that tab.
		/// </summary>
		private void mTabStrip_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// GetTabRect finds the tab under the mouse; clicking the selected tab skips the
				// search.
				if (!this.mTabStrip.GetTabRect(this.mTabStrip.SelectedIndex).Contains(e.Location))
				{
					//switch to the page that was right-clicked
					for (int pos = 0; pos < this.mTabStrip.TabPages.Count; pos++)
					{
						if (mTabStrip.SelectedIndex != pos && this.mTabStrip.GetTabRect(pos).Contains(e.Location))
						{
							// The leaving check runs here, and InitializeSelectedIndex then
							// suppresses a second check inside the tab handler.
							if (this.CheckSectionLeaving())
								return;
							this.InitializeSelectedIndex(pos);
							break;
						}
					}
				}
				try
				{
					this.ValidateMenus();
				}
				catch (Exception error)
				{
					ErrorReport.Show(error, "Error Validating Section Menus", this.SectionSet.Connection);
				}
			}
		}
		#endregion

		#region mRecordBarContainer_ContentPanel_MouseUp
		/// <summary>
		/// Right-clicking the empty content area opens the section menu after revalidating it.
		/// </summary>
		private void mRecordBarContainer_ContentPanel_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				this.ValidateMenus();
				// The location is relative to the content panel but is passed with mTabStrip; both
				// sit at 0,0 and fill the panel, so the point is the same.
				this.mSectionMenu.Show(this.mTabStrip, e.Location);
			}
		}
		#endregion

		#region SelectedText

		public bool CanEditText()
		{
			if (this.SelectedView == null)
				return false;
			return this.SelectedView.CanEditText();
		}

		/// <summary>
		/// Null reads and writes pass through harmlessly when no view exists; a non-null write
		/// without a view throws.
		/// </summary>
		public string SelectedText
		{
			get
			{
				if (this.SelectedView == null)
					return null;
				return this.SelectedView.SelectedText;
			}
			set
			{
				if (this.SelectedView == null)
				{
					if (value == null)
						return;
					else
						throw new InvalidOperationException("the selected text can not be set without a selected section view");
				}
				else
					this.SelectedView.SelectedText = value;
			}
		}

		#endregion

		#region SelectedFontName

		public string SelectedFontName
		{
			get
			{
				if (this.SelectedView == null)
					return null;
				return this.SelectedView.SelectedFontName;
			}
		}
		#endregion

		#region mNewDefaultSectionButton_Click
		/// <summary>
		/// The clicked item's Tag holds the section configuration set in
		/// mNewDefaultSectionButton_DropDownOpening; the new section is appended and selected.
		/// </summary>
		private void mNewDefaultSection_Click(object sender, EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				this.AddSection((ISectionConfiguration)((ToolStripMenuItem)sender).Tag, null);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Creating Section", this.Connection);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		#endregion
		#region mNewDefaultSectionButton_DropDownOpening
		/// <summary>
		/// The list is rebuilt on every opening from the connection's viewable, active section
		/// types, so it follows changes to those types.
		/// </summary>
		private void mNewDefaultSectionButton_DropDownOpening(object sender, EventArgs e)
		{
			this.mNewDefaultSectionButton.DropDownItems.Clear();
			bool added = false;
			ToolStripItem tsi;
			foreach (ISectionType sectionConfiguration in this.Connection.SectionTypes)
				if (sectionConfiguration.IsViewable && ((ENCSectionType)sectionConfiguration).IsActive)
				{
					tsi = this.mNewDefaultSectionButton.DropDownItems.Add(sectionConfiguration.Name, null,
						new EventHandler(this.mNewDefaultSection_Click));
					tsi.Tag = sectionConfiguration;
					added = true;
				}
			// With no eligible type, a disabled "Section" entry keeps the drop-down from opening
			// empty.
			if (!added)
			{
				ToolStripMenuItem mi = (ToolStripMenuItem)this.mNewDefaultSectionButton.DropDownItems.Add("Section");
				mi.Enabled = false;
			}
		}
		#endregion

		#region mRecordBarContainer_TopToolStripPanel_Resize
		private void mRecordBarContainer_TopToolStripPanel_Resize(object sender, EventArgs e)
		{
			this.ResizeSectionComboBox();
		}

		private void toolStrip2_Resize(object sender, EventArgs e)
		{
			this.ResizeSectionComboBox();
		}
		/// <summary>
		/// Stretches the combo to fill the record bar beside the icon and the four navigation
		/// buttons.
		/// </summary>
		private void ResizeSectionComboBox()
		{
			this.mCurSectionCombo.AutoSize = false;
			// With the designer sizes of four 23-pixel buttons and a 29-pixel icon, the combo gets
			// the bar's display width minus 121 pixels, minus the three horizontal margins.
			this.mCurSectionCombo.Width = this.mRecordBar.DisplayRectangle.Width - this.mCurSectionCombo.Margin.Horizontal
				- this.mFirstButton.Width - this.mPreviousButton.Width - this.mNextButton.Width - this.mLastButton.Width
				- this.mSectionIcon.Width - this.mSectionIcon.Margin.Horizontal - this.mFirstButton.Margin.Horizontal;
		}
		#endregion

		#region mCurSectionCombo_Enter
		/// <summary>
		/// Also runs on DropDown; the full section list is built lazily, only when the item count
		/// differs from the set's count.
		/// </summary>
		private void mCurSectionCombo_Enter(object sender, EventArgs e)
		{
			try
			{
				if (this.mCurSectionCombo.Items.Count != mSectionSet.Count)
					ValidateRecordBarList(this.SelectedIndex);
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Validating Record Bar List", this.Connection);
			}
		}
		#endregion

		#region ChangedRecordBarValue

		/// <summary>
		/// In Buttons mode the current view's data is validated before the index changes, so a
		/// validation exception stops the navigation and reaches GoToSection's error report.
		/// </summary>
		private void ChangedRecordBarValue(int selectedIndex)
		{
			this.PushSuspendLayout();
			try
			{
				//check the existing section view for validation
				if (this.SelectedView != null)
					this.SelectedView.ValidateData();
				this.SelectedSectionChanged(selectedIndex);
			}
			finally
			{
				this.PopSuspendLayout();
			}
			// Runs after the layout count is popped, so controls are validated against the
			// finished layout.
			this.ValidateControls();
		}
		#endregion
		
		#region GoToSection

		/// <summary>
		/// Uses the combo's own index, which matches the section index once ValidateRecordBarList
		/// has filled the full list.
		/// </summary>
		private void GoToSection()
		{
			GoToSection(this.mCurSectionCombo.SelectedIndex);
		}

		#region mCurSectionCombo_SelectedIndexChanged
		/// <summary>
		/// Changes made while the combo is being refilled are not user choices and must not
		/// navigate.
		/// </summary>
		private void mCurSectionCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!mInValidateRecordBarList)
				this.GoToSection();
		}
		#endregion
		
		/// <summary>
		/// Shows the section at newSelectedIndex, revalidates menus, and reports any error while
		/// restoring the previous wait-cursor setting.
		/// </summary>
		private void GoToSection(int newSelectedIndex)
		{
			bool saveWC = Application.UseWaitCursor;
			Application.UseWaitCursor = true;
			try
			{
				this.mSelectedIndex = newSelectedIndex;
				ChangedRecordBarValue(newSelectedIndex);
				this.ValidateMenus();
			}
			catch (Exception error)
			{
                // The cursor is restored before the error dialog so the dialog does not appear
                // with a wait cursor.
                Application.UseWaitCursor = saveWC;
                ErrorReport.Show(error, "Error Going To Section", this.Connection);
			}
			finally
			{
				Application.UseWaitCursor = saveWC;
			}
		}
		#endregion
		#region mFirstButton_Click
		private void mFirstButton_Click(object sender, EventArgs e)
		{
			this.Connection.WriteLogStream("==>> Framework: SectionSetView.mFirstButton_Click: First Section Button Clicked");
			this.GoToSection(0);
		}
		#endregion

		#region mPreviousButton_Click
		private void mPreviousButton_Click(object sender, EventArgs e)
		{
			this.Connection.WriteLogStream("==>> Framework: SectionSetView.mPreviousButton_Click: Previous Section Button Clicked");
			// The target is computed from SelectedIndex; ValidateRecordBarButtons disables
			// Previous at index 0, so -1 is not normally requested.
			this.GoToSection(this.SelectedIndex - 1);
		}
		#endregion

		#region mNextButton_Click
		private void mNextButton_Click(object sender, EventArgs e)
		{
			this.Connection.WriteLogStream("==>> Framework: SectionSetView.mNextButton_Click: Next Section Button Clicked");
			// With five sections at index 4, Next is disabled, so index 5 is not normally
			// requested.
			this.GoToSection(this.SelectedIndex + 1);
		}
		#endregion

		#region mLastButton_Click
		private void mLastButton_Click(object sender, EventArgs e)
		{
			this.Connection.WriteLogStream("==>> Framework: SectionSetView.mLastButton_Click: Last Section Button Clicked");
			this.GoToSection(this.mSectionSet.Count - 1);
		}
		#endregion
		#region CanValidateSection
		/// <summary>
		/// Reports whether section validation is currently allowed, that is, not suppressed by any
		/// caller.
		/// </summary>
		internal bool CanValidateSection
		{
			get { return mSuppressValidateSection == 0; }
		}
		#endregion
		#region Member Implementations
		/// <summary>
		/// These explicit ICollectionView members forward to the connection view and throw
		/// NullReferenceException if it was never set, except the two read-only properties below.
		/// </summary>
		ICollection ICollectionView.AddCollection(ICollection container, Key ownerKey, ICollectionType collectionType,
			bool isTemplate, string newName, XmlElement newData)
		{
			return mConnectionView.AddCollection(container, ownerKey, collectionType, isTemplate, newName, newData);
		}

		void ICollectionView.BrowseToCollection(ICollection collection)
		{
			mConnectionView.BrowseToCollection(collection);
		}

		ICollection ICollectionView.RootCollection
		{
			get { return mConnectionView.RootCollection; }
			set { mConnectionView.RootCollection = value; }
		}

		/// <summary>
		/// Reading returns this view's own collection, while writing changes the connection view's
		/// selection instead.
		/// </summary>
		ICollection ICollectionView.SelectedCollection
		{
			get { return (ENCCollection)this.SectionSet.Collection; }
			set { mConnectionView.SelectedCollection = value; }
		}

		string ICollectionView.SelectedPath
		{
			get { return mConnectionView.SelectedPath; }
			set { mConnectionView.SelectedPath = value; }
		}
		/// <summary>
		/// With no connection view, contents count as not read-only here, but the view itself
		/// counts as read-only below.
		/// </summary>
		bool ICollectionView.ReadOnlyCollectionContents
		{
			get { return mConnectionView != null && mConnectionView.ReadOnlyCollectionContents; }
		}

		bool ICollectionView.ReadOnly
		{
			get { return mConnectionView == null || mConnectionView.ReadOnly; }
		}

		void ICollectionView.ShowPath(string path, bool createNewWindow)
		{
			mConnectionView.ShowPath(path, createNewWindow);
		}

		#endregion
		#region CanUpdateSectionSet
		/// <summary>
		/// False when read-only or no set is shown; an inbox-rooted set also cannot be updated
		/// while offline.
		/// </summary>
		public bool CanUpdateSectionSet
		{
			get
			{
				if (this.readOnly)
					return false;
				if (this.mSectionSet == null)
					return false;
				// Online, inbox-rooted sets pass this check, which lets sections be cut, copied
				// and deleted there.
				if (!this.IsConnected && this.mSectionSet.RootContainer is IInbox)
					return false;
				return true;
			}
		}
		#endregion

		#region CanUpdateSections
		/// <summary>
		/// Stricter than CanUpdateSectionSet: inbox-rooted sets never allow their sections to be
		/// edited, even online.
		/// </summary>
		public bool CanUpdateSections
		{
			get 
			{
				if (!this.CanUpdateSectionSet)
					return false;
				if (this.mSectionSet.RootContainer is IInbox)
					return false;
				return true;
			}
		}
		#endregion


		#region SelectedSectionCell
		/// <summary>
		/// Returns the cell the selected view reports, or null when no view is shown.
		/// </summary>
		public ISectionCell SelectedSectionCell
		{
			get
			{
				if (this.SelectedView == null)
					return null;
				return this.SelectedView.SelectedSectionCell;
			}
		}
		#endregion
	}
}
