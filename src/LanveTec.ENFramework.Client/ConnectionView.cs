/*
 * Holds the state and set-up of a Windows Forms user control that shows a collections tree, a
 * section view and a history pane, and acts as a collection, section and section-cell view. The
 * constructor builds the designer controls, subscribes to the tree's select, drag and menu events,
 * gives the section control a reference back to this view, and lays out the toolstrips. Dispose
 * clears the loaded objects before the control's components are released. Navigation history,
 * nested cursor changes and nested suspend flags are each kept on stacks. Menu item lists and
 * handler delegate fields are kept as shared state for the rest of the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using LanveTec.ENFramework.Client.Properties;

namespace LanveTec.ENFramework.Client
{	
	/// <summary>
	/// The primary user interface object for communicating with an E-Notebook.
	/// It allows the user to login to the given E-Notebook, browse within the 
	/// available Collections, create new pages, and manage System Configuration.
	/// </summary>
	public partial class ConnectionView
	: UserControl, ICollectionView, ISectionView, ISectionCellView
	{
		#region Window Styles
		/// <summary>
		/// Win32 ShowWindow command value that shows a window at its normal size and position.
		/// </summary>
		private const Int32 SW_SHOWNORMAL = 1;
		#endregion

        /// <summary>
        /// Only a file name with no directory.
        /// </summary>
        private string mHelpFile = "E-Notebook Guide.chm";
		/// <summary>
		/// Stays null until a connection is assigned; Dispose passes it to ErrorReport even when it
		/// is null.
		/// </summary>
		private IConnection mConnection = null;
		private bool mAreMenusValid = false;
		private bool mInValidateCollectionComboBox = false;
		private bool inValidateControls = false;
		private bool mShowSections = true;
        private ICollection mMenuCollection = null;
        /// <summary>
        /// A stack, so nested cursor changes come back off in the reverse order they were pushed.
        /// </summary>
        private Stack<System.Windows.Forms.Cursor> mCursorStack = new Stack<System.Windows.Forms.Cursor>();
        private bool readOnlyCollections = false;
		private bool readOnlyCollectionContents = false;
        private bool mShowNavigationToolbar = true;
        private bool mShowHistory = true;
        /// <summary>
        /// Back and forward history are two stacks of XML elements, so the most recent entry is the
        /// first one popped from either.
        /// </summary>
        private Stack<XmlElement> mBackHistory = new Stack<XmlElement>();
		private Stack<XmlElement> mForwardHistory = new Stack<XmlElement>();
		/// <summary>
		/// A stack of flags rather than one bool, so suspending can nest and each level keeps its
		/// own value.
		/// </summary>
		private Stack<bool> mSuspendValidateNavigationStack = new Stack<bool>();
        /// <summary>
        /// These item lists start empty and hold menu entries built while the control runs, not in
        /// the designer.
        /// </summary>
        private List<ToolStripItem> mNewCollectionMenuItems = new List<ToolStripItem>();
        private List<ToolStripItem> mNewTemplateMenuItems = new List<ToolStripItem>();
        private List<ToolStripItem> mCommandMenuItems = new List<ToolStripItem>();
        private List<ToolStripItem> mTransitionMenuItems = new List<ToolStripItem>();
        private List<TaskGUI> mTaskGUIs = new List<TaskGUI>();
		private TaskGUI mCurrentTaskGUI = null;
        /// <summary>
        /// Unlike the other collections, these start null until assigned.
        /// </summary>
        private List<IENSectionSetRoot> pathCollection;
		private List<IENSectionSetRoot> offlinePathCollection;
		private ICollection deletedCollection;
		
		#region Constructor & Destructor
		public ConnectionView()
		{
			// Must run first: it creates every control used below, so the event wiring would hit
			// null references without it.
			InitializeComponent();
			
			mCollectionsView.ObjectDragOver += new ObjectDragDelegate(mCollectionsView_ObjectDragOver);
			// Opening is a cancelable event, so this handler can stop the menu from opening by
			// setting Cancel on its arguments.
			mCollectionMenu.Opening += new CancelEventHandler(mCollectionsView_ObjectCommandClick);
			mCollectionsView.BeforeSelect += new TreeViewCancelEventHandler(mCollectionsView_BeforeObjectSelected);
			mCollectionsView.ObjectDragDrop += new ObjectDragDelegate(mCollectionsView_ObjectDragDrop);
			mCollectionsView.ObjectSelected += new ObjectSelectedDelegate(mCollectionsView_ObjectSelected);
			// Gives the section control a reference back to this view.
			mENSectionCtl.ConnectionView = this;

			// override the position of some toolstrips to workaround an issue with newer versions of computers with Vista
			mCollectionToolStrip.Location = new System.Drawing.Point(0,0);
			// Each toolstrip starts at the right edge of the one before it, so these lines must
			// stay in this order; if the collection strip is 200 pixels wide, the browse strip
			// starts at x = 200 and the task strip starts at that strip's Right.
			mBrowseToolStrip.Location = new System.Drawing.Point(mCollectionToolStrip.Right, 0);
			mTaskToolStrip.Location = new System.Drawing.Point(mBrowseToolStrip.Right, 0);
			// The tree gets the collection menu and the history pane the actions menu as their
			// right-click menus.
			mCollectionsView.ContextMenuStrip = mCollectionMenu;
			mHistoryView.ContextMenuStrip = mActionsMenu;
		}

		/// <summary>
		/// ClearObjects runs whatever the value of disposing, so it also runs on a finalizer-style
		/// call where disposing is false.
		/// </summary>
		protected override void Dispose( bool disposing )
		{	
			// A failure in ClearObjects is shown to the user rather than rethrown, so components
			// and the base control are still disposed afterwards.
			try
			{
				ClearObjects();
			}
			catch (Exception error)
			{
				ErrorReport.Show(error, "Error Closing", mConnection);
			}

			// Designer components are only released on an explicit dispose, and components can be
			// null when the designer created none.
			if ( disposing && (components != null) )
			{
				components.Dispose();
			}
			// The base call comes last so the child controls still exist while ClearObjects runs.
			base.Dispose( disposing );
		}
		#endregion

		#region GUI Events
		/// <summary>
		/// These events are declared here with no subscribers attached, so anything that raises
		/// them has to allow for null.
		/// </summary>
		public event EventHandler SelectionChanged;
		public event EventHandler MenusValidated;
		public event EventHandler CollectionsVisibleChanged;
		public event EventHandler HistoryVisibleChanged;
		public event EventHandler ToolBarVisibleChanged;
		public event EventHandler PathChanged;
        #endregion

		#region Entity Handlers
		/// <summary>
		/// Handler delegates are kept in fields because -= only removes a delegate equal to one
		/// that was added, and a stored field supplies that same instance.
		/// </summary>
		private EventHandler<XmlNodeListEventArgs> mStartPostDelegate;
		private EventHandler<XmlNodeListEventArgs> mCompletePostDelegate;

		private EventHandler logModesChangedDelegate;

		private EventHandler<ReferenceEventArgs> mCollectionDuplicatedDelegate;
		private EventHandler<ReferenceEventArgs> mReferenceAddedDelegate;
		private System.EventHandler<LanveTec.ENFramework.ReferenceMovedEventArgs> referenceMovedEventHandler;
		private EventHandler<ReferenceMovedInEventArgs> mReferenceMovedInDelegate;
		private EventHandler<ReferenceEventArgs> mReferenceRenamedDelegate;
		private EventHandler<CollectionEventArgs> mActionAddedDelegate;
		private System.EventHandler<LanveTec.ENFramework.CollectionEventArgs> actionAnnotatedEventHandler;
		private EventHandler<CollectionCancelEventArgs> collectionDeletingEventHandler;
		private EventHandler<CollectionEventArgs> collectionDeleteFailedEventHandler;
		private EventHandler<CollectionEventArgs> collectionDeleteEventHandler;
		private EventHandler<CollectionEventArgs> mCollectionSavedOfflineDelegate;
		private EventHandler<CollectionEventArgs> mCollectionRefreshedDelegate;
		private EventHandler<CollectionEventArgs> collectionImportedFileEventHandler;
		private EventHandler<CollectionEventArgs> mInheritSecurityChangedDelegate;
		private EventHandler<CollectionEventArgs> childListInvalidatedEventHandler;

		private EventHandler<StatusEventArgs> mStartStatusDelegate;
		private EventHandler<StatusEventArgs> mEndStatusDelegate;
		private EventHandler<ContentChangingEventArgs> mContentChangingDelegate;
		private EventHandler<ContentChangingEventArgs> mContentCachingDelegate;
		private EventHandler<ContentObjectChangedEventArgs> mContentChangedDelegate;
		
		private EventHandler goingOfflineEventHandler;
		private EventHandler goneOfflineEventHandler;
		private EventHandler goingOnlineEventHandler;
		private EventHandler goingOnlineFailedEventHandler;
		private EventHandler goneOnlineEventHandler;
		/// <summary>
		/// The explicit null is the same as the default that the neighbouring fields get without
		/// it.
		/// </summary>
		private EventHandler connectionCanceledEventHandler = null;
		private EventHandler refreshingDataEventHandler;
		private EventHandler refreshedDataEventHandler;

		private EventHandler<InboxEventArgs> inboxSectionAddedEventHandler;
		private EventHandler<InboxEventArgs> inboxSectionRemovedEventHandler;


		#endregion

		#region UI
		/// <summary>
		/// Controls created by InitializeComponent; they are null until the constructor has called
		/// it.
		/// </summary>
		private System.Windows.Forms.Panel mModeFrame;
		private System.Windows.Forms.Timer mHistorySplitterTimer;
		private ToolStrip mCollectionToolStrip;
		private ToolStripDropDownButton mNewCollectionButton;
		private ToolStripMenuItem noneToolStripMenuItem;
		private ToolStripDropDownButton mTransitionButton;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSeparator mCollectionsBar3;
		private ToolStripButton mBackButton;
		private ToolStripButton mForwardButton;
		private ToolStripButton mHomeButton;
		private ToolStripButton mGoUpButton;
		private ToolStripMenuItem mSessionManagerMenu;
		private ToolStripMenuItem mSystemConfigurationMenu;
		private ToolStripMenuItem mDisconnectMenu;
		private ToolStrip mBrowseToolStrip;
		private ToolStripButton showCollectionsButton;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripButton goToFirstButton;
		private ToolStripButton goToPreviousButton;
		private ToolStripComboBox collectionComboBox;
		private ToolStripButton goToNextButton;
		private ToolStripButton goToLastButton;
		private ToolStripButton mSaveButton;
		private ToolStrip mTaskToolStrip;
		private ToolStripButton browseButton;
		private ToolStripButton mWorkOfflineButton;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton mHelpButton;
		private ContextMenuStrip mCollectionMenu;
		private ToolStripMenuItem mGoUpToMenuItem;
		private ToolStripSeparator mCollectionBar1;
		private ToolStripMenuItem mCollectionNewMenu;
		private ToolStripSeparator mNewBar0;
		private ToolStripSeparator mNewBar1;
		private ToolStripMenuItem mCollectionTypeConfigurationMenu;
		private ToolStripMenuItem mSectionTypeConfigurationMenu;
		private ToolStripMenuItem mNewCollectionTypeMenu;
		private ToolStripMenuItem mNewSectionTypeMenu;
		private ToolStripMenuItem mImportMenu;
		private ToolStripMenuItem mImportRelationshipsMenu;
		private ToolStripMenuItem mExportMenu;
		private ToolStripMenuItem mAnnotateMenu;
		private ToolStripMenuItem mRestoreChangesMenu;
		private ToolStripSeparator mCollectionBar2;
		private ToolStripMenuItem mCopyCollectionMenu;
		private ToolStripMenuItem mPasteCollectionMenu;
		private ToolStripMenuItem mPasteReferenceMenu;
		private ToolStripSeparator mCollectionBar3;
		private ToolStripMenuItem mDuplicateMenu;
		private ToolStripMenuItem mDeleteMenu;
		private ToolStripMenuItem mRenameMenu;
		private ToolStripSeparator mCollectionBar4;
		private ToolStripMenuItem mMoveUpMenu;
		private ToolStripMenuItem mMoveDownMenu;
		private ToolStripSeparator mCollectionBar5;
		private ToolStripSeparator mCollectionBar6;
		private ToolStripMenuItem mUserInfoMenu;
		private ToolStripMenuItem mInheritsSecurityMenu;
		private ToolStripMenuItem collectionPropertiesToolStripMenuItem;
		private ToolStripMenuItem noneToolStripMenuItem1;
		private ContextMenuStrip mActionsMenu;
		private ToolStripMenuItem propertiesMenuItem;
		private ToolStripMenuItem goToMenuItem;
		private ToolStripMenuItem mBrowseAllMenu;
		private ToolStripMenuItem mBrowseHereMenu;
		private ToolStripMenuItem mRefreshMenu;
		private ToolStripMenuItem refreshCollectionMenu;
		private ToolStripMenuItem refreshAllToolStripMenuItem;
		/// <summary>
		/// Container for designer-created components; Dispose releases it only when disposing is
		/// true.
		/// </summary>
		private IContainer components;

        #endregion

        /// <summary>
        /// File dialogs and layout containers created by the designer along with the controls
        /// above.
        /// </summary>
        private System.Windows.Forms.OpenFileDialog mImportCollectionDialog;
        private System.Windows.Forms.ToolStripContainer mToolStripContainer;
        private System.Windows.Forms.ToolStripMenuItem mAboutMenu;
        private System.Windows.Forms.SaveFileDialog mExportCollectionDialog;
        private System.Windows.Forms.ToolStripStatusLabel mProgressLabel;
        private System.Windows.Forms.ToolTip mCollectionSplitterToolTip;
        private System.Windows.Forms.SplitContainer mSplitContainer;
        /// <summary>
        /// Section control that receives a reference back to this view in the constructor.
        /// </summary>
        private RootSectionSetView mENSectionCtl;
        private System.Windows.Forms.ToolStripButton showHistoryButton;
        private System.Windows.Forms.SplitContainer mCollectionSplitContainer;
        /// <summary>
        /// Collections tree whose select, drag-over and drop events are wired up in the
        /// constructor, with the collection menu as its right-click menu.
        /// </summary>
        private CollectionsView mCollectionsView;
        /// <summary>
        /// History pane that uses the actions menu as its right-click menu.
        /// </summary>
        private HistoryView mHistoryView;
        private System.Windows.Forms.StatusStrip mStatusStrip;
        private System.Windows.Forms.ToolStripStatusLabel mStatusLabel;

	}
}
