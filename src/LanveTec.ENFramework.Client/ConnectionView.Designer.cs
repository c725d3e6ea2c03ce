namespace LanveTec.ENFramework.Client
{
    public partial class ConnectionView : System.Windows.Forms.UserControl, ICollectionView, ISectionView, ISectionCellView
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionView));
            this.mHistorySplitterTimer = new System.Windows.Forms.Timer(this.components);
            this.mImportCollectionDialog = new System.Windows.Forms.OpenFileDialog();
            this.mCollectionSplitterToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.mToolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.mModeFrame = new System.Windows.Forms.Panel();
            this.mSplitContainer = new System.Windows.Forms.SplitContainer();
            this.mCollectionSplitContainer = new System.Windows.Forms.SplitContainer();
            this.mCollectionsView = new LanveTec.ENFramework.Client.CollectionsView();
            this.mHistoryView = new LanveTec.ENFramework.Client.HistoryView();
            this.mENSectionCtl = new LanveTec.ENFramework.Client.RootSectionSetView();
            this.mStatusStrip = new System.Windows.Forms.StatusStrip();
            this.mStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.mProgressLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.mTaskToolStrip = new System.Windows.Forms.ToolStrip();
            this.browseButton = new System.Windows.Forms.ToolStripButton();
            this.mWorkOfflineButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mHelpButton = new System.Windows.Forms.ToolStripButton();
            this.mBrowseToolStrip = new System.Windows.Forms.ToolStrip();
            this.showCollectionsButton = new System.Windows.Forms.ToolStripButton();
            this.showHistoryButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.goToFirstButton = new System.Windows.Forms.ToolStripButton();
            this.goToPreviousButton = new System.Windows.Forms.ToolStripButton();
            this.collectionComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.goToNextButton = new System.Windows.Forms.ToolStripButton();
            this.goToLastButton = new System.Windows.Forms.ToolStripButton();
            this.mCollectionToolStrip = new System.Windows.Forms.ToolStrip();
            this.mNewCollectionButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.noneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mTransitionButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.mSaveButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mBackButton = new System.Windows.Forms.ToolStripButton();
            this.mForwardButton = new System.Windows.Forms.ToolStripButton();
            this.mHomeButton = new System.Windows.Forms.ToolStripButton();
            this.mGoUpButton = new System.Windows.Forms.ToolStripButton();
            this.mDisconnectMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mSessionManagerMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mSystemConfigurationMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mCollectionsBar3 = new System.Windows.Forms.ToolStripSeparator();
            this.mAboutMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mActionsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.propertiesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mExportCollectionDialog = new System.Windows.Forms.SaveFileDialog();
            this.mCollectionMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mGoUpToMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.noneToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.goToMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mBrowseAllMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mBrowseHereMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mRefreshMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshCollectionMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mCollectionBar1 = new System.Windows.Forms.ToolStripSeparator();
            this.mCollectionNewMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mNewBar0 = new System.Windows.Forms.ToolStripSeparator();
            this.mNewBar1 = new System.Windows.Forms.ToolStripSeparator();
            this.mNewCollectionTypeMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mNewSectionTypeMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mImportMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mImportRelationshipsMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mExportMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mAnnotateMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mRestoreChangesMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mCollectionBar2 = new System.Windows.Forms.ToolStripSeparator();
            this.mCopyCollectionMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mPasteCollectionMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mPasteReferenceMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mCollectionBar3 = new System.Windows.Forms.ToolStripSeparator();
            this.mDuplicateMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mDeleteMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mRenameMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mCollectionBar4 = new System.Windows.Forms.ToolStripSeparator();
            this.mMoveUpMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mMoveDownMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mCollectionBar5 = new System.Windows.Forms.ToolStripSeparator();
            this.mCollectionBar6 = new System.Windows.Forms.ToolStripSeparator();
            this.mUserInfoMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mInheritsSecurityMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.collectionPropertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mCollectionTypeConfigurationMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mSectionTypeConfigurationMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.mToolStripContainer.ContentPanel.SuspendLayout();
            this.mToolStripContainer.TopToolStripPanel.SuspendLayout();
            this.mToolStripContainer.SuspendLayout();
            this.mModeFrame.SuspendLayout();
            this.mSplitContainer.Panel1.SuspendLayout();
            this.mSplitContainer.Panel2.SuspendLayout();
            this.mSplitContainer.SuspendLayout();
            this.mCollectionSplitContainer.Panel1.SuspendLayout();
            this.mCollectionSplitContainer.Panel2.SuspendLayout();
            this.mCollectionSplitContainer.SuspendLayout();
            this.mStatusStrip.SuspendLayout();
            this.mTaskToolStrip.SuspendLayout();
            this.mBrowseToolStrip.SuspendLayout();
            this.mCollectionToolStrip.SuspendLayout();
            this.mActionsMenu.SuspendLayout();
            this.mCollectionMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // mHistorySplitterTimer
            // 
            this.mHistorySplitterTimer.Interval = 1;
            this.mHistorySplitterTimer.Tick += new System.EventHandler(this.mHistorySplitterTimer_Tick);
            // 
            // mImportCollectionDialog
            // 
            this.mImportCollectionDialog.DefaultExt = "xml";
            this.mImportCollectionDialog.Filter = "XML Documents (*.xml)|*.xml|All Files (*.*)|*.*";
            this.mImportCollectionDialog.Multiselect = true;
            // 
            // mToolStripContainer
            // 
            // 
            // mToolStripContainer.BottomToolStripPanel
            // 
            this.mToolStripContainer.BottomToolStripPanelVisible = false;
            // 
            // mToolStripContainer.ContentPanel
            // 
            this.mToolStripContainer.ContentPanel.AutoScroll = true;
            this.mToolStripContainer.ContentPanel.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.mToolStripContainer.ContentPanel.Controls.Add(this.mModeFrame);
            this.mToolStripContainer.ContentPanel.Controls.Add(this.mStatusStrip);
            this.mToolStripContainer.ContentPanel.Size = new System.Drawing.Size(775, 428);
            this.mToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mToolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.mToolStripContainer.Name = "mToolStripContainer";
            this.mToolStripContainer.Size = new System.Drawing.Size(775, 521);
            this.mToolStripContainer.TabIndex = 11;
            this.mToolStripContainer.TabStop = false;
            this.mToolStripContainer.Text = "toolStripContainer1";
            // 
            // mToolStripContainer.TopToolStripPanel
            // 
            this.mToolStripContainer.TopToolStripPanel.Controls.Add(this.mTaskToolStrip);
            this.mToolStripContainer.TopToolStripPanel.Controls.Add(this.mBrowseToolStrip);
            this.mToolStripContainer.TopToolStripPanel.Controls.Add(this.mCollectionToolStrip);
            // 
            // mModeFrame
            // 
            this.mModeFrame.Controls.Add(this.mSplitContainer);
            this.mModeFrame.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mModeFrame.Location = new System.Drawing.Point(0, 0);
            this.mModeFrame.Name = "mModeFrame";
            this.mModeFrame.Size = new System.Drawing.Size(775, 406);
            this.mModeFrame.TabIndex = 11;
            // 
            // mSplitContainer
            // 
            this.mSplitContainer.BackColor = System.Drawing.SystemColors.Control;
            this.mSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.mSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.mSplitContainer.Name = "mSplitContainer";
            // 
            // mSplitContainer.Panel1
            // 
            this.mSplitContainer.Panel1.Controls.Add(this.mCollectionSplitContainer);
            // 
            // mSplitContainer.Panel2
            // 
            this.mSplitContainer.Panel2.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.mSplitContainer.Panel2.Controls.Add(this.mENSectionCtl);
            this.mSplitContainer.Size = new System.Drawing.Size(775, 406);
            this.mSplitContainer.SplitterDistance = 187;
            this.mSplitContainer.TabIndex = 15;
            this.mSplitContainer.Visible = false;
            // 
            // mCollectionSplitContainer
            // 
            this.mCollectionSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mCollectionSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.mCollectionSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.mCollectionSplitContainer.Name = "mCollectionSplitContainer";
            this.mCollectionSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // mCollectionSplitContainer.Panel1
            // 
            this.mCollectionSplitContainer.Panel1.Controls.Add(this.mCollectionsView);
            // 
            // mCollectionSplitContainer.Panel2
            // 
            this.mCollectionSplitContainer.Panel2.Controls.Add(this.mHistoryView);
            this.mCollectionSplitContainer.Size = new System.Drawing.Size(187, 406);
            this.mCollectionSplitContainer.SplitterDistance = 261;
            this.mCollectionSplitContainer.TabIndex = 0;
            // 
            // mCollectionsView
            // 
            this.mCollectionsView.AllowDrop = true;
            this.mCollectionsView.Connection = null;
            this.mCollectionsView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mCollectionsView.HideSelection = false;
            this.mCollectionsView.HotTracking = true;
            this.mCollectionsView.ImageIndex = 0;
            this.mCollectionsView.LabelEdit = true;
            this.mCollectionsView.Location = new System.Drawing.Point(0, 0);
            this.mCollectionsView.Name = "mCollectionsView";
            this.mCollectionsView.NodePathPrefix = "";
            this.mCollectionsView.ReadOnly = false;
            this.mCollectionsView.Root = null;
            this.mCollectionsView.SelectedCollection = null;
            this.mCollectionsView.SelectedImageIndex = 0;
            this.mCollectionsView.ShowRootLines = false;
            this.mCollectionsView.Size = new System.Drawing.Size(187, 261);
            this.mCollectionsView.TabIndex = 9;
            this.mCollectionsView.Enter += new System.EventHandler(this.mCollectionsView_Enter);
            // 
            // mHistoryView
            // 
            this.mHistoryView.Collection = null;
            this.mHistoryView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mHistoryView.Location = new System.Drawing.Point(0, 0);
            this.mHistoryView.Name = "mHistoryView";
            this.mHistoryView.SelectedAction = null;
            this.mHistoryView.Size = new System.Drawing.Size(187, 141);
            this.mHistoryView.TabIndex = 7;
            this.mHistoryView.ActionSelected += new System.EventHandler<LanveTec.ENFramework.Client.ActionEventArgs>(this.mHistoryView_ActionSelected);
            // 
            // mENSectionCtl
            // 
            this.mENSectionCtl.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.mENSectionCtl.Connection = null;
            this.mENSectionCtl.ConnectionView = null;
            this.mENSectionCtl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mENSectionCtl.Location = new System.Drawing.Point(0, 0);
            this.mENSectionCtl.Name = "mENSectionCtl";
            this.mENSectionCtl.ParentSectionSetView = null;
            this.mENSectionCtl.ReadOnly = false;
            this.mENSectionCtl.SelectedIndex = -1;
            this.mENSectionCtl.SelectedSection = null;
            this.mENSectionCtl.SelectedText = null;
            this.mENSectionCtl.Size = new System.Drawing.Size(584, 406);
            this.mENSectionCtl.TabIndex = 15;
            this.mENSectionCtl.SelectionChanged += new System.EventHandler(this.mENSectionCtl_SelectionChanged);
            this.mENSectionCtl.MenusValidated += new System.EventHandler(this.mENSectionCtl_MenusValidated);
            // 
            // mStatusStrip
            // 
            this.mStatusStrip.BackColor = System.Drawing.SystemColors.Control;
            this.mStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mStatusLabel,
            this.mProgressLabel});
            this.mStatusStrip.Location = new System.Drawing.Point(0, 406);
            this.mStatusStrip.Name = "mStatusStrip";
            this.mStatusStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.mStatusStrip.Size = new System.Drawing.Size(775, 22);
            this.mStatusStrip.TabIndex = 10;
            this.mStatusStrip.Text = "statusStrip1";
            // 
            // mStatusLabel
            // 
            this.mStatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.mStatusLabel.Name = "mStatusLabel";
            this.mStatusLabel.Size = new System.Drawing.Size(73, 17);
            this.mStatusLabel.Text = "Connecting...";
            // 
            // mProgressLabel
            // 
            this.mProgressLabel.Name = "mProgressLabel";
            this.mProgressLabel.Size = new System.Drawing.Size(0, 17);
            this.mProgressLabel.Visible = false;
            // 
            // mTaskToolStrip
            // 
            this.mTaskToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.mTaskToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mTaskToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.browseButton,
            this.mWorkOfflineButton,
            this.toolStripSeparator2,
            this.mHelpButton});
            this.mTaskToolStrip.Location = new System.Drawing.Point(3, 0);
            this.mTaskToolStrip.Name = "mTaskToolStrip";
            this.mTaskToolStrip.Size = new System.Drawing.Size(87, 31);
            this.mTaskToolStrip.TabIndex = 10;
            // 
            // browseButton
            // 
            this.browseButton.Checked = true;
            this.browseButton.CheckOnClick = true;
            this.browseButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.browseButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.browseButton.Image = ((System.Drawing.Image)(resources.GetObject("browseButton.Image")));
            this.browseButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.browseButton.Name = "browseButton";
            this.browseButton.Padding = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.browseButton.Size = new System.Drawing.Size(46, 28);
            this.browseButton.Text = "Browse";
            this.browseButton.CheckedChanged += new System.EventHandler(this.mBrowseButton_CheckedChanged);
            // 
            // mWorkOfflineButton
            // 
            this.mWorkOfflineButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.mWorkOfflineButton.Image = ((System.Drawing.Image)(resources.GetObject("mWorkOfflineButton.Image")));
            this.mWorkOfflineButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mWorkOfflineButton.Name = "mWorkOfflineButton";
            this.mWorkOfflineButton.Padding = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.mWorkOfflineButton.Size = new System.Drawing.Size(71, 28);
            this.mWorkOfflineButton.Text = "Work Offline";
            this.mWorkOfflineButton.Visible = false;
            this.mWorkOfflineButton.Click += new System.EventHandler(this.mWorkOfflineButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.AutoSize = false;
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
            // 
            // mHelpButton
            // 
            this.mHelpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.mHelpButton.Image = ((System.Drawing.Image)(resources.GetObject("mHelpButton.Image")));
            this.mHelpButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mHelpButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mHelpButton.Name = "mHelpButton";
            this.mHelpButton.Padding = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.mHelpButton.Size = new System.Drawing.Size(32, 28);
            this.mHelpButton.Text = "Help";
            this.mHelpButton.Click += new System.EventHandler(this.mHelpButton_Click);
            // 
            // mBrowseToolStrip
            // 
            this.mBrowseToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.mBrowseToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mBrowseToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showCollectionsButton,
            this.showHistoryButton,
            this.toolStripSeparator5,
            this.goToFirstButton,
            this.goToPreviousButton,
            this.collectionComboBox,
            this.goToNextButton,
            this.goToLastButton});
            this.mBrowseToolStrip.Location = new System.Drawing.Point(3, 31);
            this.mBrowseToolStrip.Name = "mBrowseToolStrip";
            this.mBrowseToolStrip.Size = new System.Drawing.Size(316, 31);
            this.mBrowseToolStrip.TabIndex = 9;
            // 
            // showCollectionsButton
            // 
            this.showCollectionsButton.Checked = true;
            this.showCollectionsButton.CheckOnClick = true;
            this.showCollectionsButton.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showCollectionsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.showCollectionsButton.Image = ((System.Drawing.Image)(resources.GetObject("showCollectionsButton.Image")));
            this.showCollectionsButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.showCollectionsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showCollectionsButton.Name = "showCollectionsButton";
            this.showCollectionsButton.Size = new System.Drawing.Size(28, 28);
            this.showCollectionsButton.Text = "Collections";
            this.showCollectionsButton.CheckedChanged += new System.EventHandler(this.mShowCollectionsButton_Click);
            // 
            // showHistoryButton
            // 
            this.showHistoryButton.CheckOnClick = true;
            this.showHistoryButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.showHistoryButton.Image = ((System.Drawing.Image)(resources.GetObject("showHistoryButton.Image")));
            this.showHistoryButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.showHistoryButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.showHistoryButton.Name = "showHistoryButton";
            this.showHistoryButton.Size = new System.Drawing.Size(28, 28);
            this.showHistoryButton.Text = "History";
            this.showHistoryButton.CheckedChanged += new System.EventHandler(this.showHistoryButton_CheckedChanged);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.AutoSize = false;
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 31);
            // 
            // goToFirstButton
            // 
            this.goToFirstButton.AutoSize = false;
            this.goToFirstButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.goToFirstButton.Image = ((System.Drawing.Image)(resources.GetObject("goToFirstButton.Image")));
            this.goToFirstButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.goToFirstButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.goToFirstButton.Name = "goToFirstButton";
            this.goToFirstButton.Size = new System.Drawing.Size(27, 27);
            this.goToFirstButton.Text = "First";
            this.goToFirstButton.Click += new System.EventHandler(this.mGoToFirstButton_Click);
            // 
            // goToPreviousButton
            // 
            this.goToPreviousButton.AutoSize = false;
            this.goToPreviousButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.goToPreviousButton.Image = ((System.Drawing.Image)(resources.GetObject("goToPreviousButton.Image")));
            this.goToPreviousButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.goToPreviousButton.Name = "goToPreviousButton";
            this.goToPreviousButton.Size = new System.Drawing.Size(27, 27);
            this.goToPreviousButton.Text = "Previous";
            this.goToPreviousButton.Click += new System.EventHandler(this.mGoToPreviousButton_Click);
            // 
            // collectionComboBox
            // 
            this.collectionComboBox.AutoSize = false;
            this.collectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.collectionComboBox.Margin = new System.Windows.Forms.Padding(1, 4, 1, 3);
            this.collectionComboBox.Name = "collectionComboBox";
            this.collectionComboBox.Size = new System.Drawing.Size(141, 21);
            this.collectionComboBox.SelectedIndexChanged += new System.EventHandler(this.mCollectionComboBox_SelectedIndexChanged);
            // 
            // goToNextButton
            // 
            this.goToNextButton.AutoSize = false;
            this.goToNextButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.goToNextButton.Image = ((System.Drawing.Image)(resources.GetObject("goToNextButton.Image")));
            this.goToNextButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.goToNextButton.Name = "goToNextButton";
            this.goToNextButton.Size = new System.Drawing.Size(27, 27);
            this.goToNextButton.Text = "Next";
            this.goToNextButton.Click += new System.EventHandler(this.mGoToNextButton_Click);
            // 
            // goToLastButton
            // 
            this.goToLastButton.AutoSize = false;
            this.goToLastButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.goToLastButton.Image = ((System.Drawing.Image)(resources.GetObject("goToLastButton.Image")));
            this.goToLastButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.goToLastButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.goToLastButton.Name = "goToLastButton";
            this.goToLastButton.Size = new System.Drawing.Size(27, 27);
            this.goToLastButton.Text = "Last";
            this.goToLastButton.Click += new System.EventHandler(this.mGoToLastButton_Click);
            // 
            // mCollectionToolStrip
            // 
            this.mCollectionToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.mCollectionToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mCollectionToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mNewCollectionButton,
            this.mTransitionButton,
            this.mSaveButton,
            this.toolStripSeparator1,
            this.mBackButton,
            this.mForwardButton,
            this.mHomeButton,
            this.mGoUpButton});
            this.mCollectionToolStrip.Location = new System.Drawing.Point(3, 62);
            this.mCollectionToolStrip.Name = "mCollectionToolStrip";
            this.mCollectionToolStrip.Size = new System.Drawing.Size(325, 31);
            this.mCollectionToolStrip.TabIndex = 0;
            this.mCollectionToolStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mCollectionToolStrip_ItemClicked);
            // 
            // mNewCollectionButton
            // 
            this.mNewCollectionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mNewCollectionButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem});
            this.mNewCollectionButton.Image = ((System.Drawing.Image)(resources.GetObject("mNewCollectionButton.Image")));
            this.mNewCollectionButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mNewCollectionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mNewCollectionButton.Name = "mNewCollectionButton";
            this.mNewCollectionButton.Size = new System.Drawing.Size(37, 28);
            this.mNewCollectionButton.Text = "New...";
            // 
            // noneToolStripMenuItem
            // 
            this.noneToolStripMenuItem.Name = "noneToolStripMenuItem";
            this.noneToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.noneToolStripMenuItem.Text = "(None)";
            // 
            // mTransitionButton
            // 
            this.mTransitionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mTransitionButton.Image = ((System.Drawing.Image)(resources.GetObject("mTransitionButton.Image")));
            this.mTransitionButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mTransitionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mTransitionButton.Name = "mTransitionButton";
            this.mTransitionButton.Size = new System.Drawing.Size(37, 28);
            this.mTransitionButton.Text = "Transition";
            this.mTransitionButton.ToolTipText = "Transition";
            this.mTransitionButton.DropDownOpening += new System.EventHandler(this.mTransitionButton_DropDownOpening);
            // 
            // mSaveButton
            // 
            this.mSaveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mSaveButton.Image = ((System.Drawing.Image)(resources.GetObject("mSaveButton.Image")));
            this.mSaveButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mSaveButton.Margin = new System.Windows.Forms.Padding(0, 5, 0, 2);
            this.mSaveButton.Name = "mSaveButton";
            this.mSaveButton.Size = new System.Drawing.Size(23, 24);
            this.mSaveButton.Text = "Save";
            this.mSaveButton.Click += new System.EventHandler(this.mSaveButton_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.AutoSize = false;
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // mBackButton
            // 
            this.mBackButton.Image = ((System.Drawing.Image)(resources.GetObject("mBackButton.Image")));
            this.mBackButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mBackButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mBackButton.Name = "mBackButton";
            this.mBackButton.Size = new System.Drawing.Size(57, 28);
            this.mBackButton.Text = "Back";
            // 
            // mForwardButton
            // 
            this.mForwardButton.Image = ((System.Drawing.Image)(resources.GetObject("mForwardButton.Image")));
            this.mForwardButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mForwardButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mForwardButton.Name = "mForwardButton";
            this.mForwardButton.Size = new System.Drawing.Size(75, 28);
            this.mForwardButton.Text = "Forward";
            // 
            // mHomeButton
            // 
            this.mHomeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mHomeButton.Image = ((System.Drawing.Image)(resources.GetObject("mHomeButton.Image")));
            this.mHomeButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mHomeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mHomeButton.Name = "mHomeButton";
            this.mHomeButton.Size = new System.Drawing.Size(28, 28);
            this.mHomeButton.Text = "Home";
            this.mHomeButton.ToolTipText = "Home";
            this.mHomeButton.VisibleChanged += new System.EventHandler(this.mHomeButton_VisibleChanged);
            this.mHomeButton.Click += new System.EventHandler(this.mGoHomeMenu_Click);
            // 
            // mGoUpButton
            // 
            this.mGoUpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.mGoUpButton.Image = ((System.Drawing.Image)(resources.GetObject("mGoUpButton.Image")));
            this.mGoUpButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mGoUpButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mGoUpButton.Name = "mGoUpButton";
            this.mGoUpButton.Size = new System.Drawing.Size(28, 28);
            this.mGoUpButton.Text = "Go Up";
            this.mGoUpButton.Click += new System.EventHandler(this.mGoUpButton_Click);
            // 
            // mDisconnectMenu
            // 
            this.mDisconnectMenu.Name = "mDisconnectMenu";
            this.mDisconnectMenu.Size = new System.Drawing.Size(222, 22);
            this.mDisconnectMenu.Text = "Lock Session";
            this.mDisconnectMenu.Click += new System.EventHandler(this.mDisconnectMenu_Click);
            // 
            // mSessionManagerMenu
            // 
            this.mSessionManagerMenu.Name = "mSessionManagerMenu";
            this.mSessionManagerMenu.Size = new System.Drawing.Size(222, 22);
            this.mSessionManagerMenu.Text = "Session Manager";
            this.mSessionManagerMenu.Click += new System.EventHandler(this.mSessionManagerMenu_Click);
            // 
            // mSystemConfigurationMenu
            // 
            this.mSystemConfigurationMenu.Name = "mSystemConfigurationMenu";
            this.mSystemConfigurationMenu.Size = new System.Drawing.Size(222, 22);
            this.mSystemConfigurationMenu.Text = "System Configuration";
            this.mSystemConfigurationMenu.Click += new System.EventHandler(this.mSystemConfigurationMenu_Click);
            // 
            // mCollectionsBar3
            // 
            this.mCollectionsBar3.Name = "mCollectionsBar3";
            this.mCollectionsBar3.Size = new System.Drawing.Size(219, 6);
            // 
            // mAboutMenu
            // 
            this.mAboutMenu.Name = "mAboutMenu";
            this.mAboutMenu.Size = new System.Drawing.Size(222, 22);
            this.mAboutMenu.Text = "About E-Notebook";
            this.mAboutMenu.Click += new System.EventHandler(this.mAboutMenu_Click);
            // 
            // mActionsMenu
            // 
            this.mActionsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.propertiesMenuItem});
            this.mActionsMenu.Name = "mActionsMenu";
            this.mActionsMenu.Size = new System.Drawing.Size(124, 26);
            this.mActionsMenu.Opening += new System.ComponentModel.CancelEventHandler(this.mActionsMenu_Opening);
            // 
            // propertiesMenuItem
            // 
            this.propertiesMenuItem.Name = "propertiesMenuItem";
            this.propertiesMenuItem.Size = new System.Drawing.Size(123, 22);
            this.propertiesMenuItem.Text = "Properties";
            this.propertiesMenuItem.Click += new System.EventHandler(this.mHistoryPropertiesMenu_Click);
            // 
            // mExportCollectionDialog
            // 
            this.mExportCollectionDialog.DefaultExt = "xml";
            this.mExportCollectionDialog.Filter = "XML Documents (*.xml)|*.xml|All Files (*.*)|*.*";
            // 
            // mCollectionMenu
            // 
            this.mCollectionMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mGoUpToMenuItem,
            this.goToMenuItem,
            this.mRefreshMenu,
            this.mCollectionBar1,
            this.mCollectionNewMenu,
            this.mImportMenu,
            this.mImportRelationshipsMenu,
            this.mExportMenu,
            this.mAnnotateMenu,
            this.mRestoreChangesMenu,
            this.mCollectionBar2,
            this.mCopyCollectionMenu,
            this.mPasteCollectionMenu,
            this.mPasteReferenceMenu,
            this.mCollectionBar3,
            this.mDuplicateMenu,
            this.mDeleteMenu,
            this.mRenameMenu,
            this.mCollectionBar4,
            this.mMoveUpMenu,
            this.mMoveDownMenu,
            this.mCollectionBar5,
            this.mCollectionBar6,
            this.mDisconnectMenu,
            this.mUserInfoMenu,
            this.mInheritsSecurityMenu,
            this.collectionPropertiesToolStripMenuItem,
            this.mCollectionTypeConfigurationMenu,
            this.mSectionTypeConfigurationMenu,
            this.mSessionManagerMenu,
            this.mSystemConfigurationMenu,
            this.mCollectionsBar3,
            this.mAboutMenu});
            this.mCollectionMenu.Name = "contextMenuStrip1";
            this.mCollectionMenu.Size = new System.Drawing.Size(223, 618);
            // 
            // mGoUpToMenuItem
            // 
            this.mGoUpToMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.noneToolStripMenuItem1});
            this.mGoUpToMenuItem.Name = "mGoUpToMenuItem";
            this.mGoUpToMenuItem.Size = new System.Drawing.Size(222, 22);
            this.mGoUpToMenuItem.Text = "Go Up To";
            // 
            // noneToolStripMenuItem1
            // 
            this.noneToolStripMenuItem1.Name = "noneToolStripMenuItem1";
            this.noneToolStripMenuItem1.Size = new System.Drawing.Size(107, 22);
            this.noneToolStripMenuItem1.Text = "(None)";
            // 
            // goToMenuItem
            // 
            this.goToMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mBrowseAllMenu,
            this.mBrowseHereMenu});
            this.goToMenuItem.Name = "goToMenuItem";
            this.goToMenuItem.Size = new System.Drawing.Size(222, 22);
            this.goToMenuItem.Text = "Go To";
            // 
            // mBrowseAllMenu
            // 
            this.mBrowseAllMenu.Name = "mBrowseAllMenu";
            this.mBrowseAllMenu.Size = new System.Drawing.Size(135, 22);
            this.mBrowseAllMenu.Text = "Browse All";
            this.mBrowseAllMenu.Click += new System.EventHandler(this.mBrowseAllMenu_Click);
            // 
            // mBrowseHereMenu
            // 
            this.mBrowseHereMenu.Name = "mBrowseHereMenu";
            this.mBrowseHereMenu.Size = new System.Drawing.Size(135, 22);
            this.mBrowseHereMenu.Text = "Browse Here";
            this.mBrowseHereMenu.Click += new System.EventHandler(this.mBrowseHereMenu_Click);
            // 
            // mRefreshMenu
            // 
            this.mRefreshMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshCollectionMenu,
            this.refreshAllToolStripMenuItem});
            this.mRefreshMenu.Name = "mRefreshMenu";
            this.mRefreshMenu.Size = new System.Drawing.Size(222, 22);
            this.mRefreshMenu.Text = "Refresh";
            // 
            // refreshCollectionMenu
            // 
            this.refreshCollectionMenu.Name = "refreshCollectionMenu";
            this.refreshCollectionMenu.Size = new System.Drawing.Size(126, 22);
            this.refreshCollectionMenu.Text = "Refresh";
            this.refreshCollectionMenu.Click += new System.EventHandler(this.mRefreshCollectionMenu_Click);
            // 
            // refreshAllToolStripMenuItem
            // 
            this.refreshAllToolStripMenuItem.Name = "refreshAllToolStripMenuItem";
            this.refreshAllToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
            this.refreshAllToolStripMenuItem.Text = "Refresh All";
            this.refreshAllToolStripMenuItem.Click += new System.EventHandler(this.mRefreshMenu_Click);
            // 
            // mCollectionBar1
            // 
            this.mCollectionBar1.Name = "mCollectionBar1";
            this.mCollectionBar1.Size = new System.Drawing.Size(219, 6);
            // 
            // mCollectionNewMenu
            // 
            this.mCollectionNewMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mNewBar0,
            this.mNewBar1,
            this.mNewCollectionTypeMenu,
            this.mNewSectionTypeMenu});
            this.mCollectionNewMenu.Name = "mCollectionNewMenu";
            this.mCollectionNewMenu.Size = new System.Drawing.Size(222, 22);
            this.mCollectionNewMenu.Text = "New";
            // 
            // mNewBar0
            // 
            this.mNewBar0.Name = "mNewBar0";
            this.mNewBar0.Size = new System.Drawing.Size(144, 6);
            // 
            // mNewBar1
            // 
            this.mNewBar1.Name = "mNewBar1";
            this.mNewBar1.Size = new System.Drawing.Size(144, 6);
            // 
            // mNewCollectionTypeMenu
            // 
            this.mNewCollectionTypeMenu.Name = "mNewCollectionTypeMenu";
            this.mNewCollectionTypeMenu.Size = new System.Drawing.Size(147, 22);
            this.mNewCollectionTypeMenu.Text = "Collection Type";
            this.mNewCollectionTypeMenu.Click += new System.EventHandler(this.mNewCollectionTypeMenu_Click);
            // 
            // mNewSectionTypeMenu
            // 
            this.mNewSectionTypeMenu.Name = "mNewSectionTypeMenu";
            this.mNewSectionTypeMenu.Size = new System.Drawing.Size(147, 22);
            this.mNewSectionTypeMenu.Text = "Section Type";
            this.mNewSectionTypeMenu.Click += new System.EventHandler(this.mNewSectionTypeMenu_Click);
            // 
            // mImportMenu
            // 
            this.mImportMenu.Name = "mImportMenu";
            this.mImportMenu.Size = new System.Drawing.Size(222, 22);
            this.mImportMenu.Text = "Import...";
            this.mImportMenu.Click += new System.EventHandler(this.mImportMenu_Click);
            // 
            // mImportRelationshipsMenu
            // 
            this.mImportRelationshipsMenu.Name = "mImportRelationshipsMenu";
            this.mImportRelationshipsMenu.Size = new System.Drawing.Size(222, 22);
            this.mImportRelationshipsMenu.Text = "Import Relationships...";
            this.mImportRelationshipsMenu.Click += new System.EventHandler(this.mImportRelationshipsMenu_Click);
            // 
            // mExportMenu
            // 
            this.mExportMenu.Name = "mExportMenu";
            this.mExportMenu.Size = new System.Drawing.Size(222, 22);
            this.mExportMenu.Text = "Export...";
            this.mExportMenu.Click += new System.EventHandler(this.mExportMenu_Click);
            // 
            // mAnnotateMenu
            // 
            this.mAnnotateMenu.Name = "mAnnotateMenu";
            this.mAnnotateMenu.Size = new System.Drawing.Size(222, 22);
            this.mAnnotateMenu.Text = "Annotate Last Change...";
            this.mAnnotateMenu.Click += new System.EventHandler(this.mAnnotateMenu_Click);
            // 
            // mRestoreChangesMenu
            // 
            this.mRestoreChangesMenu.Name = "mRestoreChangesMenu";
            this.mRestoreChangesMenu.Size = new System.Drawing.Size(222, 22);
            this.mRestoreChangesMenu.Text = "Restore Changes...";
            this.mRestoreChangesMenu.Click += new System.EventHandler(this.mRestoreChangesMenu_Click);
            // 
            // mCollectionBar2
            // 
            this.mCollectionBar2.Name = "mCollectionBar2";
            this.mCollectionBar2.Size = new System.Drawing.Size(219, 6);
            // 
            // mCopyCollectionMenu
            // 
            this.mCopyCollectionMenu.Name = "mCopyCollectionMenu";
            this.mCopyCollectionMenu.Size = new System.Drawing.Size(222, 22);
            this.mCopyCollectionMenu.Text = "Copy";
            this.mCopyCollectionMenu.Click += new System.EventHandler(this.mCopyCollectionMenu_Click);
            // 
            // mPasteCollectionMenu
            // 
            this.mPasteCollectionMenu.Name = "mPasteCollectionMenu";
            this.mPasteCollectionMenu.Size = new System.Drawing.Size(222, 22);
            this.mPasteCollectionMenu.Text = "Paste";
            this.mPasteCollectionMenu.Click += new System.EventHandler(this.mPasteMenu_Click);
            // 
            // mPasteReferenceMenu
            // 
            this.mPasteReferenceMenu.Name = "mPasteReferenceMenu";
            this.mPasteReferenceMenu.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.V)));
            this.mPasteReferenceMenu.Size = new System.Drawing.Size(222, 22);
            this.mPasteReferenceMenu.Text = "Paste Reference";
            this.mPasteReferenceMenu.Click += new System.EventHandler(this.mPasteMenu_Click);
            // 
            // mCollectionBar3
            // 
            this.mCollectionBar3.Name = "mCollectionBar3";
            this.mCollectionBar3.Size = new System.Drawing.Size(219, 6);
            // 
            // mDuplicateMenu
            // 
            this.mDuplicateMenu.Name = "mDuplicateMenu";
            this.mDuplicateMenu.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D;
            this.mDuplicateMenu.Size = new System.Drawing.Size(222, 22);
            this.mDuplicateMenu.Text = "Duplicate";
            this.mDuplicateMenu.Click += new System.EventHandler(this.mDuplicateMenu_Click);
            // 
            // mDeleteMenu
            // 
            this.mDeleteMenu.Name = "mDeleteMenu";
            this.mDeleteMenu.Size = new System.Drawing.Size(222, 22);
            this.mDeleteMenu.Text = "Delete";
            this.mDeleteMenu.Click += new System.EventHandler(this.mDeleteMenu_Click);
            // 
            // mRenameMenu
            // 
            this.mRenameMenu.Name = "mRenameMenu";
            this.mRenameMenu.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.mRenameMenu.Size = new System.Drawing.Size(222, 22);
            this.mRenameMenu.Text = "Rename";
            this.mRenameMenu.Click += new System.EventHandler(this.mRenameMenu_Click);
            // 
            // mCollectionBar4
            // 
            this.mCollectionBar4.Name = "mCollectionBar4";
            this.mCollectionBar4.Size = new System.Drawing.Size(219, 6);
            // 
            // mMoveUpMenu
            // 
            this.mMoveUpMenu.Name = "mMoveUpMenu";
            this.mMoveUpMenu.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Up)));
            this.mMoveUpMenu.Size = new System.Drawing.Size(222, 22);
            this.mMoveUpMenu.Text = "Move Up";
            this.mMoveUpMenu.Click += new System.EventHandler(this.mMoveUpMenu_Click);
            // 
            // mMoveDownMenu
            // 
            this.mMoveDownMenu.Name = "mMoveDownMenu";
            this.mMoveDownMenu.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Back) 
            | System.Windows.Forms.Keys.Space)));
            this.mMoveDownMenu.Size = new System.Drawing.Size(222, 22);
            this.mMoveDownMenu.Text = "Move Down";
            this.mMoveDownMenu.Click += new System.EventHandler(this.mMoveDownMenu_Click);
            // 
            // mCollectionBar5
            // 
            this.mCollectionBar5.Name = "mCollectionBar5";
            this.mCollectionBar5.Size = new System.Drawing.Size(219, 6);
            // 
            // mCollectionBar6
            // 
            this.mCollectionBar6.Name = "mCollectionBar6";
            this.mCollectionBar6.Size = new System.Drawing.Size(219, 6);
            // 
            // mUserInfoMenu
            // 
            this.mUserInfoMenu.Name = "mUserInfoMenu";
            this.mUserInfoMenu.Size = new System.Drawing.Size(222, 22);
            this.mUserInfoMenu.Text = "User Info";
            this.mUserInfoMenu.Click += new System.EventHandler(this.mUserInfoMenu_Click);
            // 
            // mInheritsSecurityMenu
            // 
            this.mInheritsSecurityMenu.Name = "mInheritsSecurityMenu";
            this.mInheritsSecurityMenu.Size = new System.Drawing.Size(222, 22);
            this.mInheritsSecurityMenu.Text = "Inherits Security";
            this.mInheritsSecurityMenu.Click += new System.EventHandler(this.mInheritsSecurityMenu_Click);
            // 
            // collectionPropertiesToolStripMenuItem
            // 
            this.collectionPropertiesToolStripMenuItem.Name = "collectionPropertiesToolStripMenuItem";
            this.collectionPropertiesToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.collectionPropertiesToolStripMenuItem.Text = "Collection Properties";
            this.collectionPropertiesToolStripMenuItem.Click += new System.EventHandler(this.mPropertiesMenu_Click);
            // 
            // mCollectionTypeConfigurationMenu
            // 
            this.mCollectionTypeConfigurationMenu.Name = "mCollectionTypeConfigurationMenu";
            this.mCollectionTypeConfigurationMenu.Size = new System.Drawing.Size(222, 22);
            this.mCollectionTypeConfigurationMenu.Text = "Collection Type Configuration";
            this.mCollectionTypeConfigurationMenu.Click += new System.EventHandler(this.mCollectionTypeConfigurationMenu_Click);
            // 
            // mSectionTypeConfigurationMenu
            // 
            this.mSectionTypeConfigurationMenu.Name = "mSectionTypeConfigurationMenu";
            this.mSectionTypeConfigurationMenu.Size = new System.Drawing.Size(222, 22);
            this.mSectionTypeConfigurationMenu.Text = "Section Type Configuration";
            this.mSectionTypeConfigurationMenu.Click += new System.EventHandler(this.mSectionTypeConfigurationMenu_Click);
            // 
            // ConnectionView
            // 
            this.Controls.Add(this.mToolStripContainer);
            this.Name = "ConnectionView";
            this.Size = new System.Drawing.Size(775, 521);
            this.mToolStripContainer.ContentPanel.ResumeLayout(false);
            this.mToolStripContainer.ContentPanel.PerformLayout();
            this.mToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.mToolStripContainer.TopToolStripPanel.PerformLayout();
            this.mToolStripContainer.ResumeLayout(false);
            this.mToolStripContainer.PerformLayout();
            this.mModeFrame.ResumeLayout(false);
            this.mSplitContainer.Panel1.ResumeLayout(false);
            this.mSplitContainer.Panel2.ResumeLayout(false);
            this.mSplitContainer.ResumeLayout(false);
            this.mCollectionSplitContainer.Panel1.ResumeLayout(false);
            this.mCollectionSplitContainer.Panel2.ResumeLayout(false);
            this.mCollectionSplitContainer.ResumeLayout(false);
            this.mStatusStrip.ResumeLayout(false);
            this.mStatusStrip.PerformLayout();
            this.mTaskToolStrip.ResumeLayout(false);
            this.mTaskToolStrip.PerformLayout();
            this.mBrowseToolStrip.ResumeLayout(false);
            this.mBrowseToolStrip.PerformLayout();
            this.mCollectionToolStrip.ResumeLayout(false);
            this.mCollectionToolStrip.PerformLayout();
            this.mActionsMenu.ResumeLayout(false);
            this.mCollectionMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
