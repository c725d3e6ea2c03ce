/*
 * Attaches an open client connection to this browsing control, then keeps the control's menus,
 * tree, section pane, history view and status bar in step with that connection.
 * OpenOfflineConnection builds an ENCConnection, subscribes the handlers through AddDelegates,
 * opens it offline and hands it to CompleteSetConnection. CompleteSetConnection wires the child
 * views, restores per-person view settings and the starting path, then forces a menu pass.
 * ValidateMenus recomputes the collection context menu from the selection, ReadOnly and
 * IsConnected, and skips the work while mAreMenusValid is set. The mClientConnection_ handlers
 * react to connection events, ClearObjects unhooks them and drops the connection, and
 * SaveParameters writes the selected path back as a person parameter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Web.Services.Protocols;

using LanveTec.ENFramework;
using System.Collections.Generic;

using System.Xml;

using Logger = LanveTec.ENFramework.Configuration.Logger;
using System.Security.Principal;
using System.Security;
#region using LanveTec.ENFramework.Client
#endregion

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// A user interface for browsing EDCCollectionBoxs and EDCSections.
	/// </summary>
	/// <remarks>
	/// You won't have to worry about shutting down your ConnectionView: it will take care of closing down its own
	/// connection when it disposes itself.
	/// </remarks>
	public partial class ConnectionView : UserControl, ICollectionView, ISectionView, ISectionCellView
	{
        #region Private Methods
        /// <summary>
        /// Update the enablement of menu items.
        /// </summary>
        /// <remarks>
        /// This needs to be called every time a menu is shown to make sure that the menu items that are shown are enabled
        /// appropriately. This method does nothing if nothing is selected in the collection view.
        /// </remarks>
        void ValidateMenus()
        {
            // A completed pass leaves mAreMenusValid set, so repeated calls cost nothing; the
            // handlers below call InvalidateMenus before ValidateMenus when a change means the
            // menus must be recomputed.
            if (mAreMenusValid)
                return;  // Look ma!  Nothing to do.
            // This return happens before the flag is set, so the first call after something
            // becomes selected still runs a full pass.
            if (mCollectionsView.SelectedObject == null)
            {  // Don't need menus in this mode
                return;
            }
            try
            {
                // The flag is set before any work, so if a nested call such as
                // CurrentSectionSetView.ValidateMenus re-enters this method, it returns at once
                // instead of recursing. The flag also stays set when the catch below reports an
                // error.
                mAreMenusValid = true;

                if (mShowSections)
                    CurrentSectionSetView.ValidateMenus();
                // Set again after the section view's pass, so the flag is true here whatever that
                // nested call did to it.
                mAreMenusValid = true;

                // SelectedObject is known to be non-null at this point, but SelectedCollection can
                // still be null. Every use below either tests it or is guarded by a condition that
                // is false when it is null.
                ICollection selectedCollection = mCollectionsView.SelectedCollection;
                // hideMenus is true only for an ordinary collection, one that is neither an
                // ICollectionType nor an ISectionType. Later steps use it to show the copy, paste,
                // duplicate and import items, so those items appear for ordinary collections and
                // stay hidden for type definitions and for no collection.
                bool hideMenus;
                if (selectedCollection == null)
                {
                    hideMenus = false;
                    mCollectionTypeConfigurationMenu.Visible = false;
                    mSectionTypeConfigurationMenu.Visible = false;
                }
                else
                {
                    hideMenus = !(selectedCollection is ICollectionType || selectedCollection is ISectionType);
                    // The type-configuration item needs all four conditions. For example, an
                    // editable ICollectionType shown while ReadOnly is true keeps the item hidden,
                    // and so does the same type while offline.
                    mCollectionTypeConfigurationMenu.Visible = (selectedCollection is ICollectionType) && selectedCollection.IsEditable && !ReadOnly && IsConnected;
                    mSectionTypeConfigurationMenu.Visible = (selectedCollection is ISectionType) && selectedCollection.IsEditable && !ReadOnly && IsConnected;
                }
                // System configuration is offered only to an administrator on a writable,
                // connected view.
                mSystemConfigurationMenu.Visible = mConnection.LoggedInUserIsAdmin && !ReadOnly && IsConnected;

                // The parameter can come back null or empty, and both cases leave the about item
                // unchanged.
                string productName = mConnection.GetParameterValue("Product Name");
                if (productName != null && productName.Length > 0)
                {
                    mAboutMenu.Name = String.Format("About {0}", productName);
                }
                // Control state and the restore-changes item are brought up to date during the
                // same pass, so they match the selection the menus are built for.
                ValidateControls();
                ValidateRestoreChangesMenu();
                // When offline, navigation, refresh and user-info items are hidden, whatever the
                // selection.
                if (!IsConnected)
                {
                    mInheritsSecurityMenu.Visible = false;
                    goToMenuItem.Visible = false;
                    mBrowseHereMenu.Visible = false;
                    mBrowseAllMenu.Visible = false;
                    mRefreshMenu.Visible = false;

                    mUserInfoMenu.Visible = false;
                }
                else
                {
                    mInheritsSecurityMenu.Visible = selectedCollection != null;
                    mBrowseHereMenu.Visible = selectedCollection != null;
                    // The connection is cast to ENCConnection here, so this branch relies on the
                    // connection being that client type. Browse All follows whether the root
                    // collection, looked up by RootCollectionKey, is viewable.
                    mBrowseAllMenu.Visible = ((ENCConnection)mConnection).Collections[((ENCConnection)mConnection).RootCollectionKey].IsViewable;
                    // Available is read rather than Visible because Visible reports false while
                    // the menu itself is not on screen, whereas Available returns the value just
                    // assigned.
                    goToMenuItem.Visible = mBrowseHereMenu.Available || mBrowseAllMenu.Available;

                    // The refresh item's caption follows the selection. An inbox gives "Refresh In
                    // Box". A saved and validated collection of a type named Order gives "Refresh
                    // Order". Any unsaved or unvalidated collection gives "Revert to Saved".
                    refreshCollectionMenu.Visible = mShowSections;
                    if (mShowSections)
                    {
                        if (mCollectionsView.SelectedObject == null)
                        {
                            refreshCollectionMenu.Text = "Refresh";
                        }
                        else
                        {
                            if (mCollectionsView.SelectedInbox != null)
                            {
                                refreshCollectionMenu.Text = "Refresh In Box";
                            }
                            else if (selectedCollection != null)
                            {
                                // The cast assumes every selected collection is an ENCCollection,
                                // because Saved and ValidatedAndSaved are read from that class.
                                ENCCollection ENCselectedCollection = (ENCCollection)selectedCollection;
                                if (ENCselectedCollection.Saved && ENCselectedCollection.ValidatedAndSaved)
                                {
                                    if (selectedCollection is ISectionType)
                                    {
                                        refreshCollectionMenu.Text = "Refresh Section Type";
                                    }
                                    else if (selectedCollection is ICollectionType)
                                    {
                                        refreshCollectionMenu.Text = "Refresh Collection Type";
                                    }
                                    else
                                    {
                                        refreshCollectionMenu.Text = "Refresh " + selectedCollection.CollectionType.Name;
                                    }
                                }
                                else
                                    refreshCollectionMenu.Text = "Revert to Saved";
                            }
                            else
                            {
                                refreshCollectionMenu.Text = "Refresh Collection";
                            }
                        }

                        mUserInfoMenu.Visible = true;
                    }
                }
                // The new-item menu starts hidden on every pass. In the writable branch,
                // ValidateNewMenus runs afterward and may change that.
                mCollectionNewMenu.Visible = false;
                if (ReadOnly)
                {
                    mCollectionBar1.Visible = false;
                    mCollectionBar3.Visible = false;
                    mRenameMenu.Visible = false;
                }
                else
                {
                    // This separator's visibility is assigned again further down from
                    // mRefreshMenu.Available, and that later value is the one that stays.
                    mCollectionBar1.Visible = IsConnected && selectedCollection != null;
                    ValidateNewMenus();
                    mCollectionBar3.Visible = selectedCollection != null;
                    mRenameMenu.Visible = selectedCollection != null;
                    mRenameMenu.Enabled = CanRename;
                }
                mExportMenu.Visible = selectedCollection != null;
                collectionPropertiesToolStripMenuItem.Visible = selectedCollection != null;

                if (ReadOnly)
                {
                    mCollectionBar4.Visible = false;
                    mImportMenu.Visible = false;
                    mImportRelationshipsMenu.Visible = false;
                    // A read-only view still allows copying an ordinary collection, but it hides
                    // every item that would change data.
                    mCollectionBar2.Visible = hideMenus;
                    mCopyCollectionMenu.Visible = hideMenus;
                    mPasteCollectionMenu.Visible = false;
                    mPasteReferenceMenu.Visible = false;
                    mDeleteMenu.Visible = false;
                    mDuplicateMenu.Visible = false;
                    mMoveUpMenu.Visible = false;
                    mMoveDownMenu.Visible = false;
                }
                else
                {
                    mCollectionBar3.Visible = selectedCollection != null;
                    mCollectionBar4.Visible = IsConnected && selectedCollection != null;
                    // Import is shown only when connected and only for ordinary collections.
                    // Whether it is enabled is decided just below.
                    mImportMenu.Visible = IsConnected ? hideMenus : false;
                    mImportRelationshipsMenu.Visible = selectedCollection != null && IsConnected && selectedCollection is ICollectionType;
                    mCollectionBar2.Visible = hideMenus;
                    mCopyCollectionMenu.Visible = hideMenus;
                    mPasteCollectionMenu.Visible = hideMenus;
                    mPasteReferenceMenu.Visible = hideMenus;
                    mDeleteMenu.Visible = IsConnected && selectedCollection != null;
                    mDuplicateMenu.Visible = hideMenus;
                    mMoveUpMenu.Visible = IsConnected && selectedCollection != null;
                    mMoveDownMenu.Visible = IsConnected && selectedCollection != null;

                    // The !hideMenus test comes first. When selectedCollection is null, hideMenus
                    // is false, so the short-circuit keeps IsEditable from being read on null.
                    if (!hideMenus || !selectedCollection.IsEditable)
                    {
                        mPasteCollectionMenu.Enabled = false;
                        mPasteReferenceMenu.Enabled = false;
                        mImportMenu.Enabled = false;
                    }
                    else
                    {
                        mPasteCollectionMenu.Enabled = true;
                        // Paste is allowed into any editable ordinary collection, but
                        // paste-reference also depends on CanPasteReference.
                        mPasteReferenceMenu.Enabled = CanPasteReference;
                        mImportMenu.Enabled = IsConnected;
                    }
                    // The relationships import is enabled only for an editable collection type
                    // while connected. In other cases its enablement is left as it was.
                    if (selectedCollection != null && selectedCollection is ICollectionType)
                    {
                        mImportRelationshipsMenu.Enabled = selectedCollection.IsEditable && IsConnected;
                    }

                    // Each of these items is shown by the rules above but enabled by its own Can*
                    // property, which judges whether the selection allows the action.
                    mDeleteMenu.Enabled = CanDeleteSelection;
                    mDuplicateMenu.Enabled = CanDuplicateSelection;
                    mMoveUpMenu.Enabled = CanMoveUp;
                    mMoveDownMenu.Enabled = CanMoveDown;
                }
                mRefreshMenu.Visible = IsConnected;
                mRefreshMenu.Enabled = mRefreshMenu.Available;

                // Disconnect appears only when parameters are saved, the view is connected and the
                // "Can Disconnect" parameter reads as true through NonNull.NonNullBoolean.
                mDisconnectMenu.Visible = SavesParameters && IsConnected && NonNull.NonNullBoolean(mConnection.GetParameterValue("Can Disconnect"));
                mDisconnectMenu.Enabled = mDisconnectMenu.Available;

                // This replaces the earlier value of this separator. It now shows only when
                // refresh is available and a collection is selected.
                mCollectionBar1.Visible = mRefreshMenu.Available && (selectedCollection != null);
                mSessionManagerMenu.Visible = IsConnected;
                mSessionManagerMenu.Enabled = mSessionManagerMenu.Available;

                // Command and transition items are both placed at mCollectionBar6's position,
                // which is looked up again for each call. The item counts then decide whether
                // mCollectionBar5 is shown.
                InsertCommandMenus(mCollectionMenu.Items, mCollectionMenu.Items.IndexOf(this.mCollectionBar6), mCommandMenuItems);
                InsertTransitionMenus(mCollectionMenu.Items, mCollectionMenu.Items.IndexOf(this.mCollectionBar6), mTransitionMenuItems);

                // The section control builds its own menus after the collection menu, using the
                // same connection state.
                if (mShowSections)
                    mENSectionCtl.ValidateMenus();

                mCollectionBar5.Visible = mCommandMenuItems.Count > 0 || mTransitionMenuItems.Count > 0;
                mCollectionBar6.Available = selectedCollection != null || IsConnected;
                // This makes the final decision on the user-info item and replaces the values set
                // earlier in this pass. It is shown only to an administrator, while connected,
                // with a collection selected.
                if (!IsConnected || selectedCollection == null)
                {
                    mUserInfoMenu.Visible = false;
                }
                else
                {
                    if (!mConnection.LoggedInUserIsAdmin)
                    {
                        mUserInfoMenu.Visible = false;
                    }
                    else
                    {
                        mUserInfoMenu.Visible = true;
                    }
                }
                // For a reference, the inherit-security item acts on the target only when this
                // reference is the target's own container. Any other reference to the same target
                // shows the item unchecked and disabled.
                if (mCollectionsView.SelectedObject is IReference)
                {
                    IReference selectedReference = (IReference)mCollectionsView.SelectedObject;
                    if (selectedReference.Target.Container == selectedReference)
                    {
                        mInheritsSecurityMenu.Checked = selectedReference.Target.InheritsSecurity;
                        mInheritsSecurityMenu.Enabled = selectedReference.Target.IsAdministrable && !ReadOnly;
                    }
                    else
                    {
                        mInheritsSecurityMenu.Checked = false;
                        mInheritsSecurityMenu.Enabled = false;
                    }
                }
                else if (mCollectionsView.SelectedObject is ICollection)
                {
                    ICollection selectedObjectCollection = mCollectionsView.SelectedCollection;
                    // A collection with no container has nothing to inherit from, so the item is
                    // unchecked and disabled for it.
                    if (selectedObjectCollection.Container == null)
                    {
                        mInheritsSecurityMenu.Checked = false;
                        mInheritsSecurityMenu.Enabled = false;
                    }
                    else
                    {
                        mInheritsSecurityMenu.Checked = selectedObjectCollection.InheritsSecurity;
                        mInheritsSecurityMenu.Enabled = selectedObjectCollection.IsAdministrable && !ReadOnly;
                    }
                }
                else
                {
                    mInheritsSecurityMenu.Checked = false;
                    mInheritsSecurityMenu.Enabled = false;
                }
                // MenusValidated is raised only after a pass finishes without an exception, so
                // listeners never see a half-built menu.
                if (MenusValidated != null)
                    MenusValidated(this, new EventArgs());
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and are not rethrown. Because mAreMenusValid stays
                // set, the next call returns early until the menus are invalidated again.
                ErrorReport.Show(ex, "Error Validating Collection Menus", Connection);
            }
        }

        /// <summary>
        /// Finishes attaching a connection that is already open. It first stores the connection and
        /// gives it to both child views, because AnnotateCollections and the root and path setters
        /// below read mConnection. It then shows the frames, chooses the starting root, restores
        /// the persisted view toggles and ends with a forced menu pass.
        /// </summary>
        void CompleteSetConnection(IConnection connection, ICollection root, string startupPath)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            this.mConnection = connection;
            mCollectionsView.Connection = connection;
            mENSectionCtl.Connection = connection;
            mCollectionsView.ResetListImages();

            if (mShowSections)
                mENSectionCtl.Visible = true;
            else
                mENSectionCtl.Visible = false;

            mToolStripContainer.Visible = true;
            // The help button appears only when a help file name is set.
            mHelpButton.Visible = ( HelpFile.Length > 0);
            browseButton.Visible = true;

            mModeFrame.Visible = true;
            mSplitContainer.Visible = true;

            ENCConnection clientConnection = (ENCConnection)connection;
            // UnannotatedCollectionKeys is a space-separated key list. It is processed before the
            // real root is chosen, because annotation changes RootCollection.
            if (clientConnection.UnannotatedCollectionKeys.Length > 0)
                AnnotateCollections(clientConnection.UnannotatedCollectionKeys);

            if (!mShowSections)
                CollectionsVisible = true;
            else
            {
                // The person's saved choice is used only when "Persist ShowCollections" is set and
                // true and the person value is non-empty. For example, "true" with a person value
                // of "false" hides the collections, and any missing value falls back to showing
                // them.
                if (connection.GetParameterValue("Persist ShowCollections").Length > 0 &&
                connection.GetPersonParameterValue("ShowCollections").Length > 0 &&
                ENXmlConvert.ToBoolean(connection.GetParameterValue("Persist ShowCollections")))
                    CollectionsVisible = ENXmlConvert.ToBoolean(connection.GetPersonParameterValue("ShowCollections"));
                else
                    CollectionsVisible = true;
            }
            // The starting point is chosen in this order: an explicit root, then startupPath, then
            // the persisted SelectedPath, and finally the logged-in user's home collection.
            if (root == null)
            {
                if (startupPath.Length > 0)
                {
                    ShowPath(startupPath);
                }
                else
                {
                    if (connection.GetParameterValue("Persist SelectedPath").Length > 0 && ENXmlConvert.ToBoolean(connection.GetParameterValue("Persist SelectedPath")))
                    {
                        if (connection.GetPersonParameterValue("SelectedPath").Length > 0)
                        {
                            try
                            {
                                // A stored path that can no longer be resolved throws. The catch
                                // then falls back to the home collection, so a bad stored path
                                // does not stop the connection from being set up.
                                SelectedPath = connection.GetPersonParameterValue("SelectedPath");
                            }
                            catch (Exception)
                            {
                                RootCollection = (ENCCollection)connection.LoggedInUserHomeCollection;
                            }
                    }
                        else
                            RootCollection = (ENCCollection)connection.LoggedInUserHomeCollection;
                }
                else
                    RootCollection = (ENCCollection)connection.LoggedInUserHomeCollection;
            }
            }
            else
                RootCollection = root;
            // The view starts in browse mode once a root or path has been chosen.
            browseButton.Checked = true;
            if (mConnection != null)
            {
                if (mShowSections)
                {
                    // The same persistence rule as above decides whether the collection pane is
                    // shown. When there is no stored choice, the first split panel is expanded.
                    if (connection.GetParameterValue("Persist ShowCollections").Length > 0 &&
                        connection.GetPersonParameterValue("ShowCollections").Length > 0 &&
                        ENXmlConvert.ToBoolean(connection.GetParameterValue("Persist ShowCollections")))
                        ShowCollectionComponents = ENXmlConvert.ToBoolean(connection.GetPersonParameterValue("ShowCollections"));
                    else
                        mSplitContainer.Panel1Collapsed = false;
                    if (connection.GetPersonParameterValue("ShowHistory").Length > 0)
                    {
                        // History is shown only while connected, even if the person's setting asks
                        // for it. The selected collection's history is then loaded straight away.
                        ShowHistoryComponents = ENXmlConvert.ToBoolean(connection.GetPersonParameterValue("ShowHistory")) && ((ENCConnection)(connection)).IsConnected;
                        if (mCollectionsView.SelectedCollection != null && this.mShowHistory)
                            ShowNodeHistory(mCollectionsView.SelectedCollection);
                    }
                }
                else
                    mSplitContainer.Panel1Collapsed = false;

                // The navigation toolbar defaults to shown when the person has no stored setting.
                if (connection.GetPersonParameterValue("ShowNavigationToolbar").Length > 0)
                    ShowNavigationToolbarComponents = ENXmlConvert.ToBoolean(connection.GetPersonParameterValue("ShowNavigationToolbar"));
                else
                    ShowNavigationToolbarComponents = true;

                // InvalidateMenus comes first so that ValidateMenus does a full pass instead of
                // returning on a leftover flag.
                InvalidateMenus();
                ValidateMenus();

                mSplitContainer.Visible = true;

                string productName = Connection.GetParameterValue("Product Name");
                if (productName != null && productName.Length > 0)
                {
                    mAboutMenu.Text = String.Format("About {0}", productName);
                }
            }
            // The cursor is reset at the end, after the setup steps that may have changed it.
            this.Cursor = Cursors.Default;
        }

        // Hacky technique for annotating collections early
        void AnnotateCollections (string unannotatedCollectionKeys)
        {
            // Each key's collection becomes the root in turn so that GetRequiredAnnotation and
            // StoreCurrentPath run against it. For the list "A B", the root becomes A and then B,
            // and B stays the root until CompleteSetConnection chooses the real root afterward.
            string[] unannotatedKeyList = unannotatedCollectionKeys.Split(' ');
            foreach (string unannotatedKey in unannotatedKeyList)
            {
                Key collectionKey = new Key(unannotatedKey);
                ICollection annotatedCollection = this.mConnection.Collections[collectionKey];
                this.RootCollection = annotatedCollection;
                this.ValidateControls();
                ((ENCCollection)annotatedCollection).GetRequiredAnnotation ();
                this.StoreCurrentPath();
            }
        }

        /// <summary>
        /// Detaches the view from its connection. It hides the panes, unhooks the connection
        /// events, clears the tree and section contents, and finally nulls mConnection. Clearing
        /// the connection last lets the logging and RemoveDelegates calls still use it.
        /// </summary>
        void ClearObjects()
        {
            mModeFrame.Visible = false;
            mENSectionCtl.Visible = false;
            // Null check for mConnection because ClearObjects may be called when mConnection is still null.
            if (mConnection != null)
            {
                // RemoveDelegates receives the connection as an ENCConnection, matching the type
                // AddDelegates subscribed to.
                RemoveDelegates((ENCConnection)this.mConnection);
                this.mConnection.Log.Write(this.GetType(), "ClearObjects", "ClearObjects");
            }
            mCollectionsView.Clear();
            // The collection panel is collapsed, while the tool strip and status strip stay
            // visible in the disconnected state.
            mSplitContainer.Panel1Collapsed = true;
            mToolStripContainer.Visible = true;
            mStatusStrip.Visible = true;
            // Delete our objects

            mENSectionCtl.ClearContents();
            ClearConnectionControls();

            mConnection = null;
        }
        #endregion

        #region public Methods
        /// <summary>
        /// Opens an offline connection only when none is attached. If a connection is already
        /// attached, the call does nothing. actionDescription names the current step, so a failure
        /// while opening with the message X is rethrown as "an error occurred while opening a
        /// client connection: X".
        /// </summary>
        public void OpenOfflineConnection(string dbGuid, Uri url, string configPath, string userName, string password, LogModes logMode)
        {
            ENCConnection clientConnection;
            string actionDescription = "";

            try
            {
                if (mConnection == null)
                {
                    // Show a progress bar
                    mStatusStrip.Visible = true;
                    mStatusLabel.Text = "Connecting...";
                    mStatusStrip.Refresh();

                    //Create an empty connection object for the client app
                    actionDescription = "creating a ClientConnection object";

                    clientConnection = new ENCConnection();
                    // mConnection is assigned before opening, so DropFailedConnection has the
                    // half-built connection to discard if a later step throws.
                    mConnection = clientConnection;

                    // Handlers are subscribed before the connection opens, so events raised while
                    // opening already reach this view.
                    AddDelegates(clientConnection);
                    // Open a connection
                    actionDescription = "opening a client connection";
                    clientConnection.OpenOfflineConnection(dbGuid, url, configPath, userName, password, logMode);

                    mStatusLabel.Text = "Working Offline";
                    mStatusStrip.Refresh();
                    mWorkOfflineButton.Visible = true;
                    mWorkOfflineButton.Text = "Connect";

                    // Point the tree view at the client connection
                    actionDescription = "completing client connection setup";
                    // An empty startup path and a null root make CompleteSetConnection fall back
                    // to the persisted path or the home collection.
                    CompleteSetConnection(clientConnection, null, "");

                    ValidateMenus();
                }
            }
            catch (LanveTec.ENFramework.ConnectionException)
            {
                // Connection errors and cancellation are rethrown unchanged after cleanup. Only
                // other exceptions are wrapped with the step description.
                DropFailedConnection();
                throw;
            }
            catch (OperationCanceledException)
            {
                DropFailedConnection();
                throw;
            }
            catch (Exception ex)
            {
                DropFailedConnection();
                throw FrameworkException.Propagate("an error occurred while " + actionDescription + ": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Saves the current selection as person parameters: the XML path under "SelectedPath" when
        /// path persistence is on, and the tree node path through SaveNodePath whenever something
        /// is selected.
        /// </summary>
        public void SaveParameters(IConnection connection)
        {
            if (connection.GetParameterValue("Persist SelectedPath").Length > 0 && ENXmlConvert.ToBoolean(connection.GetParameterValue("Persist SelectedPath")))
            {
                if (mCollectionsView.SelectedObject != null)
                {
                    XmlElement parentXmlPath = new XmlDocument().CreateElement("object");
                    AppendSelectedPath(parentXmlPath, false);
                    // Paths of up to 2000 characters are stored as they are. Longer paths are
                    // replaced by the shorter path that the selected object writes itself. When
                    // the selection is not an IENObject, nothing is stored and any earlier value
                    // is kept.
                    if (parentXmlPath.FirstChild.OuterXml.Length <= 2000)
                    {
                        ((ENCConnection)connection).SetPersonParameterValue("SelectedPath", parentXmlPath.FirstChild.OuterXml);
                    }
                    else if (mCollectionsView.SelectedObject is IENObject)
                    {
                        // A fresh element is created so that FirstChild refers to the object's own
                        // path and not to the rejected long one.
                        parentXmlPath = new XmlDocument().CreateElement("object");
                        ((IENObject)mCollectionsView.SelectedObject).AppendPath(parentXmlPath);
                        ((ENCConnection)connection).SetPersonParameterValue("SelectedPath", parentXmlPath.FirstChild.OuterXml);
                    }
                }
            }

            // The node path is saved independently of the "Persist SelectedPath" setting.
            if (mCollectionsView.SelectedObject != null)
            {
                ((ENCConnection)connection).SaveNodePath(mCollectionsView.SelectedNodePath);
            }
        }

        #endregion


        #region mClientConnection event handlers

        
		/// <summary>
		/// Ends the busy state that mClientConnection_StartPost began. It returns when called off
		/// the UI thread, so posts from other threads never touch the controls. It puts back the
		/// logging caption without the "***" marker and restores the cursor saved in
		/// mStatusStrip.Tag.
		/// </summary>
		void mClientConnection_CompletePost(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
                return;
            if ((((ENCConnection)Connection).LogModes & LogModes.Encrypt) != LogModes.Nothing)
            {
                mStatusLabel.Text = ((ENCConnection)Connection).LoggingCaption;
                mStatusLabel.Invalidate();
                mStatusStrip.Refresh();
            }
            if  (!Application.UseWaitCursor && mStatusStrip.Tag != null)
            {
                this.Cursor = (Cursor)mStatusStrip.Tag;
                // Tag is cleared after the cursor is restored, so a second Posted event cannot
                // reapply a stale cursor.
                mStatusStrip.Tag = null;
            }
        }

        /// <summary>
        /// Records the label's current text in e.EndStatus before showing the new status.
        /// mClientConnection_EndStatus displays e.EndStatus, so when the same arguments reach it,
        /// the earlier text comes back. For example, "Loading" is kept while "Saving" shows.
        /// </summary>
        void mClientConnection_StartStatus(object sender, StatusEventArgs e)
        {
            e.EndStatus = mProgressLabel.Text;
            mProgressLabel.Text = e.StartStatus;
            if (e.StartStatus.Length > 0)
            {
                mProgressLabel.Visible = true;
                mProgressLabel.Invalidate();
            }
            else
            {
                mProgressLabel.Visible = false;
            }
            mStatusStrip.Refresh();
        }

        /// <summary>
        /// An empty EndStatus hides the progress label instead of showing a blank one.
        /// </summary>
        void mClientConnection_EndStatus(object sender, StatusEventArgs e)
        {
            mProgressLabel.Text = e.EndStatus;
            if (e.EndStatus.Length > 0)
            {
                mProgressLabel.Visible = true;
                mProgressLabel.Invalidate();
            }
            else
            {
                mProgressLabel.Visible = false;
            }
            mStatusStrip.Refresh();
        }

        /// <summary>
        /// Shows newStatus in the progress label, or hides the label when the text is empty, and
        /// then repaints the strip at once.
        /// </summary>
        void mClientConnection_ShowProgress(string newStatus)
        {
            if (newStatus.Length > 0)
            {
                mProgressLabel.Visible = true;
                mProgressLabel.Text = newStatus;
                mProgressLabel.Invalidate();
            }
            else
            {
                mProgressLabel.Visible = false;
            }
            mStatusStrip.Refresh();
        }

		/// <summary>
		/// Starts the busy state for a post, on the UI thread only. The current cursor is stored in
		/// mStatusStrip.Tag for mClientConnection_CompletePost to restore. This is skipped when the
		/// application already shows a wait cursor, and in that case Tag stays null and nothing is
		/// restored later.
		/// </summary>
		void mClientConnection_StartPost(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
                return;
            if  (!Application.UseWaitCursor)
            {
                mStatusStrip.Tag = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
            }
            if ((((ENCConnection)Connection).LogModes & LogModes.Encrypt) != LogModes.Nothing)
            {
                // The "***" prefix marks the caption while a post is in progress.
                // mClientConnection_CompletePost shows the caption again without it.
                mStatusLabel.Text = "***" + ((ENCConnection)Connection).LoggingCaption;
                mStatusLabel.Invalidate();
                mStatusStrip.Refresh();
            }
        }

        /// <summary>
        /// Shows the logging caption only while the Encrypt flag is among the log modes, and clears
        /// the label otherwise.
        /// </summary>
        void mClientConnection_LogModeChanged(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
                return;
            if ((((ENCConnection)Connection).LogModes & LogModes.Encrypt) != LogModes.Nothing)
            {
                mStatusLabel.Text = ((ENCConnection)Connection).LoggingCaption;
            }
            else
            {
                mStatusLabel.Text = "";
            }
        }

        /// <summary>
        /// Adds a tree node for the duplicate under the collection that contains its reference.
        /// </summary>
        void mClientConnection_CollectionDuplicated(object sender, ReferenceEventArgs e)
        {
            mCollectionsView.AddCollectionToNodes((ENCCollection)e.Reference.Container, e.Reference);
            ValidateControls();
        }

        /// <summary>
        /// A newly added reference gets its node under its containing collection, and the controls
        /// are then updated.
        /// </summary>
        void mClientConnection_ReferenceAdded(object sender, ReferenceEventArgs e)
        {
            mCollectionsView.AddCollectionToNodes((ENCCollection)e.Reference.Container, e.Reference);
            ValidateControls();
        }

        /// <summary>
        /// The container's nodes are checked again after a move. Menus are invalidated only when
        /// the moved collection is the selected one, because move up and down enablement depends on
        /// its position.
        /// </summary>
        void mClientConnection_ReferenceMoved (object sender, ReferenceMovedEventArgs e)
        {
            mCollectionsView.CheckTree(e.Reference.Container);
            if (SelectedCollection == e.Reference.Target)
                InvalidateMenus();
        }

        /// <summary>
        /// The reference is added under its new container and the old container's nodes are checked
        /// again. The section pane is shown again only when the set it displays no longer belongs
        /// to the selected inbox or collection. With neither selected, the pane is cleared.
        /// </summary>
        void mClientConnection_ReferenceMovedIn(object sender, ReferenceMovedInEventArgs e)
        {
            mCollectionsView.AddCollectionToNodes((ENCCollection)e.Reference.Container, e.Reference);
            mCollectionsView.CheckTree(e.OldContainer);
            if (mShowSections)
            {
                if (mCollectionsView.SelectedObject is IInbox)
                {
                    if (mENSectionCtl.SectionSet.Container != mCollectionsView.SelectedInbox)
                        mENSectionCtl.ShowContents(((IENSectionSetHost)mCollectionsView.SelectedInbox).SectionSet,
                            ReadOnlyCollectionContents || mCollectionsView.SelectedObject.ReadOnly, null, false);
                }
                else if (mCollectionsView.SelectedCollection != null)
                {
                    if (mENSectionCtl.SectionSet.Container != mCollectionsView.SelectedCollection)
                        mENSectionCtl.ShowContents(((IENSectionSetHost)mCollectionsView.SelectedCollection).SectionSet,
                            ReadOnlyCollectionContents || mCollectionsView.SelectedObject.ReadOnly, null, false);
                }
                else
                {
                    mENSectionCtl.ClearContents();
                }
            }
        }

        /// <summary>
        /// If the renamed target is a section type whose section set is on display, that set is
        /// shown again so it picks up the new name. Node text and controls are then updated and
        /// MenusValidated is raised without a menu pass.
        /// </summary>
        void mClientConnection_ReferenceRenamed(object sender, ReferenceEventArgs e)
        {
            if (e.Reference.Target is ISectionType && mShowSections &&
                mENSectionCtl.SectionSet == ((IENSectionSetHost)e.Reference.Target).SectionSet)
            {
                mENSectionCtl.ShowContents(((IENSectionSetHost)e.Reference.Target).SectionSet, ReadOnlyCollectionContents || ((IENSectionSetRoot)e.Reference.Target).ReadOnly, null, false);
            }
            mCollectionsView.UpdateNodesText();
            ValidateControls();
            if (MenusValidated != null)
                MenusValidated(this, new EventArgs());
            if (mENSectionCtl.SectionSet ==
                ((IENSectionSetHost)e.Reference.Target).SectionSet)
            {
                mENSectionCtl.ValidateControls();
                // Application.DoEvents lets pending paint messages run, so the renamed section
                // controls redraw before the handler returns.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Keeps the history view in step: a visible history for this collection gets the new
        /// action, and a hidden one is cleared. When the collection is selected and its latest
        /// action is an ITransition, the collection is relinquished and its icons are reset.
        /// </summary>
        void mClientConnection_ActionAdded(object sender, CollectionEventArgs e)
        {
            if (mHistoryView.Collection == e.Collection)
            {
                if (mHistoryView.Visible)
                {
                    mHistoryView.ActionAdded((ENCCollection)e.Collection);
                }
                else
                    mHistoryView.Clear();
            }
            if (SelectedCollection == e.Collection)
            {
                // This reads the last action, which relies on the collection having at least the
                // action that raised this event.
                if (e.Collection.Actions[e.Collection.Actions.Count - 1] is ITransition)
                {
                    ((ENCCollection)e.Collection).Relinquish();
                    mCollectionsView.ResetNodeIcons((ENCCollection)e.Collection);
                }
                InvalidateMenus();
                ValidateMenus();
            }
        }

        /// <summary>
        /// Annotation of an action on the selected collection may change which items apply, so only
        /// the menu flag is cleared. The next ValidateMenus recomputes them.
        /// </summary>
        void mClientConnection_ActionAnnotated(object sender, CollectionEventArgs e)
        {
            if (SelectedCollection == e.Collection)
            {
                InvalidateMenus();
            }
        }

        // Refresh collection icon and status in the browser in case of an offline save.
        void mClientConnection_CollectionSavedOffline(object sender, CollectionEventArgs e)
        {
            // Only the selected collection needs its menus and controls refreshed after an offline
            // save.
            if (e.Collection == this.SelectedCollection)
            {
                this.InvalidateMenus();
                this.ValidateCollectionControls();
            }
        }

        /// <summary>
        /// Refreshes the history tab along with other UI elements on refreshing a collection
        /// </summary>
        void mClientConnection_CollectionRefreshed(object sender, CollectionEventArgs e)
        {
            // The tree is checked again for any refreshed collection. When it is the selection,
            // the history is cleared and reloaded and the menus are invalidated.
            mCollectionsView.CheckTree(e.Collection);
            if (mCollectionsView.SelectedCollection == e.Collection) {
                mHistoryView.Clear();
                ShowNodeHistory(mCollectionsView.SelectedCollection);
                InvalidateMenus();
            }
        }

        /// <summary>
        /// A count of one means the inbox has just gone from empty to non-empty, so the owning
        /// collection's display is refreshed only on that change and not for each section added.
        /// </summary>
        void mClientConnection_InboxSectionAdded(object sender, InboxEventArgs e)
        {
            if (((IObjectCollection<ISection>)((IENSectionSetHost)e.Inbox).SectionSet).Count == 1)
                RefreshCollectionDisplay(((IENSectionContainer)e.Inbox).Collection);
        }

        /// <summary>
        /// A count of zero means the inbox has just emptied. If the section pane was showing that
        /// inbox's set, it switches back to the selected collection's own section set.
        /// </summary>
        void mClientConnection_InboxSectionRemoved(object sender, InboxEventArgs e)
        {
            if (((IObjectCollection<ISection>)((IENSectionSetHost)e.Inbox).SectionSet).Count == 0)
            {
                RefreshCollectionDisplay(((IENSectionContainer)e.Inbox).Collection);
                if (SelectedCollection != null && mShowSections && mENSectionCtl.SectionSet ==
                    ((IENSectionSetHost)e.Inbox).SectionSet)
                {
                    mENSectionCtl.ShowContents(((IENSectionSetHost)SelectedCollection).SectionSet, ReadOnlyCollectionContents || SelectedSectionSetRoot.ReadOnly, null, false);
                }
            }
        }

        /// <summary>
        /// A change in the selected collection's inheritance flag is shown straight away by forcing
        /// a full menu pass.
        /// </summary>
        void mClientConnection_InheritSecurityChanged(object sender, CollectionEventArgs e)
        {
            if (e.Collection == SelectedCollection)
            {
                this.InvalidateMenus();
                ValidateMenus();
            }
        }

        /// <summary>
        /// The collection two Container steps above the selection is the collection that holds the
        /// selection's reference. When its child list becomes invalid, the controls and menus for
        /// the selection are refreshed.
        /// </summary>
        void mClientConnection_ChildListInvalidated(object sender, CollectionEventArgs e)
        {
            if (SelectedCollection != null && SelectedCollection.Container != null && e.Collection == SelectedCollection.Container.Container )
            {
                this.ValidateControls();
                this.InvalidateMenus();
            }
        }
        #endregion

        #region Eclipsing client Connection
        /// <summary>
        /// Creates the handler delegates once, keeps them in fields and subscribes them to the
        /// connection's events, so the same instances can be detached later.
        /// </summary>
        void AddDelegates(ENCConnection connection)
        {
            // Null check for mStartPostDelegate.  This function can be 
            //    called more than once, but it should only do the real work the
            //    once.  Subsequent calls should be silently ignored.
            if (mStartPostDelegate == null)
            {
                // The handlers declared with plain EventArgs fit
                // EventHandler<XmlNodeListEventArgs> through delegate parameter contravariance.
                mStartPostDelegate = new EventHandler<XmlNodeListEventArgs>(mClientConnection_StartPost);
                mCompletePostDelegate = new EventHandler<XmlNodeListEventArgs>(mClientConnection_CompletePost);
                logModesChangedDelegate = new EventHandler(mClientConnection_LogModeChanged);
                mCollectionDuplicatedDelegate = new EventHandler<ReferenceEventArgs>(mClientConnection_CollectionDuplicated);
                mReferenceAddedDelegate = new EventHandler<ReferenceEventArgs>(mClientConnection_ReferenceAdded);
                referenceMovedEventHandler = new EventHandler<ReferenceMovedEventArgs>(mClientConnection_ReferenceMoved);
                mReferenceMovedInDelegate = new EventHandler<ReferenceMovedInEventArgs>(mClientConnection_ReferenceMovedIn);
                mReferenceRenamedDelegate = new EventHandler<ReferenceEventArgs>(mClientConnection_ReferenceRenamed);
                mActionAddedDelegate = new EventHandler<CollectionEventArgs>(mClientConnection_ActionAdded);
                actionAnnotatedEventHandler = new EventHandler<CollectionEventArgs>(mClientConnection_ActionAnnotated);
				collectionDeletingEventHandler = new EventHandler<CollectionCancelEventArgs>(mClientConnection_CollectionDeleting);
				collectionDeleteFailedEventHandler = new EventHandler<CollectionEventArgs>(mClientConnection_CollectionDeleteFailed);
                collectionDeleteEventHandler = new EventHandler<CollectionEventArgs>(mClientConnection_CollectionDeleted);
                mCollectionSavedOfflineDelegate = new EventHandler<CollectionEventArgs>(mClientConnection_CollectionSavedOffline);
                mCollectionRefreshedDelegate = new EventHandler<CollectionEventArgs>(mClientConnection_CollectionRefreshed);
                collectionImportedFileEventHandler = new EventHandler<CollectionEventArgs>(mClientConnection_CollectionImportedFile);
                mInheritSecurityChangedDelegate = new EventHandler<CollectionEventArgs>(mClientConnection_InheritSecurityChanged);
                childListInvalidatedEventHandler = new EventHandler<CollectionEventArgs>(mClientConnection_ChildListInvalidated);
                mStartStatusDelegate = new EventHandler<StatusEventArgs>(mClientConnection_StartStatus);
                mEndStatusDelegate = new EventHandler<StatusEventArgs>(mClientConnection_EndStatus);
                mContentChangingDelegate = new EventHandler<ContentChangingEventArgs>(mClientConnection_ContentChanging);
                mContentCachingDelegate = new EventHandler<ContentChangingEventArgs>(mClientConnection_ContentCaching);
                mContentChangedDelegate = new EventHandler<ContentObjectChangedEventArgs>(mClientConnection_ContentChanged);
                // refresh on going offline / online
                goingOfflineEventHandler = new EventHandler(mClientConnection_GoingOffline);
                goneOfflineEventHandler = new EventHandler(mClientConnection_GoneOffline);
                goingOnlineEventHandler = new EventHandler(mClientConnection_GoingOnline);
                goingOnlineFailedEventHandler = new EventHandler(mClientConnection_GoingOnlineFailed);
                goneOnlineEventHandler = new EventHandler(mClientConnection_GoneOnline);
                
                connectionCanceledEventHandler = new EventHandler(mClientConnection_ConnectionCancelled);
                // respond on refreshed data
                refreshingDataEventHandler = new EventHandler(mClientConnection_RefreshingData);
                refreshedDataEventHandler = new EventHandler(mClientConnection_RefreshedData);
                inboxSectionAddedEventHandler = new EventHandler<InboxEventArgs>(mClientConnection_InboxSectionAdded);
                inboxSectionRemovedEventHandler = new EventHandler<InboxEventArgs>(mClientConnection_InboxSectionRemoved);

                
                // The handlers run on whichever thread raises the event. Several of them return
                // when InvokeRequired is true, so they update the controls only when raised on the
                // UI thread.
                connection.Posting += mStartPostDelegate;
                connection.Posted += mCompletePostDelegate;
                connection.LogModesChanged += logModesChangedDelegate;;
                connection.CollectionDuplicated += mCollectionDuplicatedDelegate;
                connection.ReferenceAdded += mReferenceAddedDelegate;
                connection.ReferenceMoved += referenceMovedEventHandler;
                connection.ReferenceMovedIn += mReferenceMovedInDelegate;
                connection.ReferenceRenamed += mReferenceRenamedDelegate;
                connection.ActionAdded += mActionAddedDelegate;
                connection.ActionAnnotated += actionAnnotatedEventHandler;
				connection.CollectionDeleting += collectionDeletingEventHandler;
				connection.CollectionDeleteFailed += collectionDeleteFailedEventHandler;
                connection.CollectionDeleted += collectionDeleteEventHandler;
                connection.CollectionSavedOffline += mCollectionSavedOfflineDelegate;
                connection.CollectionRefreshed += mCollectionRefreshedDelegate;
                connection.CollectionImportedFile += collectionImportedFileEventHandler;
                connection.InheritsSecurityChanged += mInheritSecurityChangedDelegate;
                connection.ChildListInvalidated += childListInvalidatedEventHandler;
                connection.StatusStarted += mStartStatusDelegate;
                connection.StatusEnded += mEndStatusDelegate;
                connection.ContentChanging += mContentChangingDelegate;
                connection.ContentCaching += mContentCachingDelegate;
                connection.ContentChanged += mContentChangedDelegate;
                connection.GoingOffline += goingOfflineEventHandler;
                connection.GoneOffline += goneOfflineEventHandler;
                connection.GoingOnline += goingOnlineEventHandler;
                connection.GoingOnlineFailed += goingOnlineFailedEventHandler;
                connection.GoneOnline += goneOnlineEventHandler;
                
               connection.ConnectionCanceled += connectionCanceledEventHandler;
                connection.Refreshing += refreshingDataEventHandler;
                connection.Refreshed += refreshedDataEventHandler;
                connection.InboxSectionAdded += inboxSectionAddedEventHandler;
                connection.InboxSectionRemoved += inboxSectionRemovedEventHandler;
            }
        }
        #endregion
    }
}
