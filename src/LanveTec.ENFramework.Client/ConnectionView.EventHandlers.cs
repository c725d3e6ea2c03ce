/*
 * Handles user and connection events for the connection view: menu clicks, toolbar buttons, and
 * notifications from the client connection as content changes or the session moves between online
 * and offline. Most menu handlers wrap one action in an ENLogMonitor scope, show a wait cursor
 * where the action may be slow, and pass any exception to ErrorReport.Show with text naming the
 * action. The online and offline handlers share the pathCollection and offlinePathCollection
 * fields. GoingOnline and GoingOffline record the collection-tree path before the connection
 * controls are cleared, and GoneOnline, GoneOffline and GoingOnlineFailed restore it afterwards.
 * Content notifications refresh menus and the save and restore controls only when the current
 * section set displays the changed object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;

using ENClient = LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework.Client
{
	public partial class ConnectionView : System.Windows.Forms.UserControl, ICollectionView, ISectionView, ISectionCellView
	{
		#region event handlers

		/// <summary>
		/// Runs after content has changed and does nothing when no section set is shown or the
		/// object is not displayed in it. Unlike the Changing and Caching handlers below, it also
		/// revalidates the collection controls.
		/// </summary>
		private void mClientConnection_ContentChanged(object sender, ENClient.ContentObjectChangedEventArgs e)
		{
			try
			{
				if(CurrentSectionSetView != null && CurrentSectionSetView.DisplaysObject(e.ContentObject))
				{
					this.InvalidateMenus();
					this.ValidateCollectionControls();
					this.ValidateRestoreChangesMenu();
					this.ValidateSaveButton();
				}
			}
			catch (Exception ex)
			{
				ErrorReport.Show( ex, "Error After Content Changed in Collection View", Connection);
			}
		}

		/// <summary>
		/// Runs as content is about to change and refreshes only the menus, the save button and the
		/// restore-changes menu.
		/// </summary>
		private void mClientConnection_ContentChanging(object sender, ENClient.ContentChangingEventArgs e)
		{
			try
			{
				if(CurrentSectionSetView != null && CurrentSectionSetView.DisplaysObject(e.ContentObject))
				{
					this.InvalidateMenus();
					this.ValidateSaveButton();
					this.ValidateRestoreChangesMenu();
				}
			}
			catch (Exception ex)
			{
				ErrorReport.Show( ex, "Error Changing Content in Collection View", Connection);
			}
		}

		/// <summary>
		/// Uses the same event-args type as ContentChanging and refreshes the same three controls;
		/// only its error text differs, naming the section control.
		/// </summary>
		private void mClientConnection_ContentCaching(object sender, ENClient.ContentChangingEventArgs e)
		{
			try
			{
				if(CurrentSectionSetView != null && CurrentSectionSetView.DisplaysObject(e.ContentObject))
				{
					this.InvalidateMenus();
					this.ValidateSaveButton();
					this.ValidateRestoreChangesMenu();
				}
			}
			catch (Exception ex)
			{
				ErrorReport.Show( ex, "Error Changing Content in Section Control", Connection);
			}
		}

		/// <summary>
		/// Keeps this view's menus in step whenever the section control reports that its own menus
		/// were validated.
		/// </summary>
		private void mENSectionCtl_MenusValidated(object sender, EventArgs e)
		{
			this.ValidateMenus();
		}

		//User clicked a menu item in the context menu
		private void mImportMenu_Click(object sender, EventArgs e)
		{
			// The try sits inside the using block, so errors are reported inside the ENLogMonitor
			// scope and the scope closes normally afterwards.
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mImportMenu_Click", "Import Chosen"))
			{
				try
				{
					this.ImportFiles();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Importing Into " + ((ENClient.IENObject)mCollectionsView.SelectedObject).Description(DescriptionUsages.MenuText), mConnection);
				}

			}

		}

		//User clicked a menu item in the context menu
		private void mImportRelationshipsMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mImportRelationshipsMenu_Click", "Import Relationships Chosen"))
			{
				try
				{
					this.ImportRelationships();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Importing Relationships Into " + ((ENClient.IENObject)mCollectionsView.SelectedObject).Description(DescriptionUsages.MenuText), mConnection);
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mExportMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mExportMenu_Click", "Export Chosen"))
			{
				try
				{
					// The wait cursor is set inside the try, so the finally restores the default
					// cursor even when the export throws.
					this.Cursor = Cursors.WaitCursor;
					this.ExportSelection();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Exporting " + ((ENClient.IENObject)mCollectionsView.SelectedObject).Description(DescriptionUsages.MenuText), mConnection);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}

		}

		//User clicked a menu item in the context menu
		private void mAnnotateMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor( mConnection.Log, this, "mAnnotateMenu_Click", "Annotate Last Change Chosen"))
			{
				try
				{
					this.AnnotateLastChange();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Annotating", mConnection);
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mRestoreChangesMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor( mConnection.Log, this, "mRestoreChangesMenu_Click", "Restore Changes Collection Chosen"))
			{
				try
				{
					this.RestoreChanges();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Restoring Changes", mConnection);
				}
				finally
				{
					// The cursor is reset to default here even though this handler never sets a
					// wait cursor itself.
					this.Cursor = Cursors.Default;
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mRefreshCollectionMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor( mConnection.Log, this, "mRefreshCollectionMenu_Click", "Refresh Collection Chosen"))
			{
				try
				{
					this.Cursor = Cursors.WaitCursor;
					this.RefreshSelection();
				}
				catch (Exception ex)
				{
					// Unlike the import and export messages, this text uses Description() with no
					// usage argument.
					ErrorReport.Show( ex, "Error Refreshing " + ((ENClient.IENObject)mCollectionsView.SelectedObject).Description(), mConnection);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mRenameMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor( mConnection.Log, this, "mRenameMenu_Click", "Rename Chosen"))
			{
				try
				{
					this.RenameSelection();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Renaming " + ((ENClient.IENObject)mCollectionsView.SelectedObject).Description(), mConnection);
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mPropertiesMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mPropertiesMenu_Click", "Collection Properties Chosen"))
			{
				try
				{
					this.ShowCollectionProperties();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Showing Properties", mConnection);
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mCopyCollectionMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mCopyCollectionMenu_Click", "Copy Chosen"))
			{
				try
				{
					// Copies the selected collection's path rather than acting on the generic
					// selected object.
					CopyPath(mCollectionsView.SelectedCollection);
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Copying", mConnection);
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mDeleteMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mDeleteMenu_Click", "Delete Chosen"))
			{
				// The inner catch reports the error, and the outer finally restores the cursor
				// whether or not reporting itself throws.
				this.Cursor = Cursors.WaitCursor;
				try
				{
					try
					{
						this.DeleteSelectionTask();
					}
					catch (Exception ex)
					{
						ErrorReport.Show( ex, "Error Deleting Selection", mConnection);
					}
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mDuplicateMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mDuplicateMenu_Click", "Duplicate Chosen"))
			{
				try
				{
					this.DuplicateSelection();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Duplicating Selection", mConnection);
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mInheritsSecurityMenu_Click(object sender, EventArgs e)
		{
			ENClient.ICollection collection;

			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mInheritsSecurityMenu_Click", "Inherits Security Chosen"))
			{
				this.Cursor = Cursors.WaitCursor;
				try
				{
					collection = this.SelectedCollection;
					// Each click flips the selected collection's InheritsSecurity flag between
					// true and false.
					collection.InheritsSecurity = !collection.InheritsSecurity;
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Setting Inherits Security Property", mConnection);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
				return;
			}
		}

		//User clicked a menu item in the context menu
		private void mPasteMenu_Click(object sender, EventArgs e)
		{
			bool isPasteReference;

			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mPasteCollectionMenu_Click", "Paste Chosen"))
			{
				// One handler serves both paste items. Only the paste-reference item makes this
				// true; any other sender pastes normally, and only the reference case adds "
				// Reference" to the error text.
				isPasteReference = (sender == this.mPasteReferenceMenu);

				this.Cursor = Cursors.WaitCursor;
				try
				{
					this.Paste(isPasteReference);
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Pasting" + (isPasteReference ? " Reference" : ""), mConnection);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

        private void mShowHistoryMenu_Click(object sender, EventArgs e)
        {
            // Flips history visibility, then runs InvalidateMenus before ValidateMenus, the same
            // order used after content changes.
            this.HistoryVisible = !HistoryVisible;

            this.InvalidateMenus();
            this.ValidateMenus();
        }

		//User clicked a menu item in the context menu
		private void mMoveUpMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mMoveUpMenu_Click", "Move Up Chosen"))
			{
				this.Cursor = Cursors.WaitCursor;
				try
				{
					this.MoveSelectionUp();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Moving Up", mConnection);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		//User clicked a menu item in the context menu
		private void mMoveDownMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mMoveDownMenu_Click", "Move Down Chosen"))
			{
				this.Cursor = Cursors.WaitCursor;
				try
				{
					this.MoveSelectionDown();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Moving Down", mConnection);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Moves the selected reference one position up (delta -1). Any other selection, including
		/// none, throws InvalidOperationException, which mMoveUpMenu_Click reports.
		/// </summary>
		public void MoveSelectionUp()
		{
			if (mCollectionsView.SelectedObject is ENClient.ENCReference)
			{
				this.MoveReference((ENClient.ENCReference)mCollectionsView.SelectedObject, -1);
			}
			else
			{
				throw new InvalidOperationException("the selected item in the collections view is not a reference");
			}
		}

		/// <summary>
		/// Same check as MoveSelectionUp, but the reference moves one position down (delta +1).
		/// </summary>
		public void MoveSelectionDown()
		{
			if (mCollectionsView.SelectedObject is ENClient.ENCReference)
			{
				this.MoveReference((ENClient.ENCReference)mCollectionsView.SelectedObject, 1);
			}
			else
			{
				throw new InvalidOperationException("the selected item in the collections view is not a reference");
			}
		}

		/// <summary>
		/// The reordering is done by the reference's container, cast to ENCCollection. The tree
		/// then scrolls the selection into view, and the menus are revalidated against the new
		/// position.
		/// </summary>
		public void MoveReference(ENClient.IReference reference, int delta)
		{
			( (ENClient.ENCCollection)reference.Container ).MoveReference(reference, delta);
			mCollectionsView.EnsureSelectedVisible();
			this.ValidateMenus();
		}

		public void ShowActionProperties()
		{
			using (frmActionProperties frmActionProp = new frmActionProperties())
			{
				// Shows the action picked in the history view, or falls back to the selected
				// collection's current action when no action is picked.
				frmActionProp.Initialize(this.mHistoryView.SelectedAction == null ? this.SelectedCollection.CurrentAction : this.mHistoryView.SelectedAction);
				frmActionProp.ShowDialog();
			}
		}

		private void mHistoryPropertiesMenu_Click(object sender, EventArgs e)
		{
			try
			{
				this.ShowActionProperties();
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Showing Action Properties", this.Connection);
			}
		}

		private void mSaveButton_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mSaveButton_Click", "Save Button Clicked"))
			{
				// we can be here if the button wants to butt in in front of an Ambient command in progress.  Until we drive the button from Commands, bail
				if (this.Cursor == Cursors.WaitCursor) return;

				try
				{
					// The second argument is true only when Shift and Control are both held.
					// Either key alone, or neither, gives false.
					this.SaveSelection(false, ((ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control)), true);
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Saving", mConnection);
				}
			}
		}

		/// <summary>
		/// Saves with the same flags as a plain save-button click without modifier keys, then ends
		/// any rename that is in progress in the tree.
		/// </summary>
		public void SaveSelection()
		{
			SaveSelection(false, false, true);
			// Hitting save while in the middle of editing rename node throws
			if ((mCollectionsView.SelectedNode != null) && (mCollectionsView.SelectedNode.IsEditing))
				mCollectionsView.EndEdit();
		}

		private void mClientConnection_GoingOffline(object sender, EventArgs e)
		{
			try
			{
				if (this.CurrentTaskReference != null)
				{
					this.CurrentTaskReference = null;
				}

				// We're moving from online to offline.
				// So let's save the sections if we're showing sections.
				if (CurrentTaskReference == null)
				{
					pathCollection = new List<IENSectionSetRoot>();
					ENClient.ICollection collection;
					// Picks the collection to save in priority order: the task's target, else the
					// selected collection, else the selected inbox's collection, else none.
					if (CurrentTaskReference != null)
					{
						collection = CurrentTaskReference.Target;
					}
					else if (mCollectionsView.SelectedCollection != null)
					{
						collection = mCollectionsView.SelectedCollection;
					}
					else if (mCollectionsView.SelectedInbox != null)
					{
						collection = ((IENSectionContainer)mCollectionsView.SelectedInbox).Collection;
					}
					else
					{
						collection = null;
					}

					if (collection != null)
					{
						// save the name of the current section first, since we are about to navigate away from the section
						// and the current section will become null
						mCollectionsView.EndEdit();

						if (mShowSections || CurrentTaskReference != null)
						{
							// check for read-only accounts...
							if (CurrentSectionSetView.CanUpdateSections)
							{
								// otherwise, this collection should be saved.  For a connected collection, this means all the changes made by the user thus far
								// in a disconnected collection, this is only the structure
								if (!((ENClient.ENCCollection)collection).IsMirrored)
								{
									((ENClient.ENCConnection)Connection).SaveCollection(collection, false, false, false);
								}
								else
								{
									// A mirrored collection is saved only when both its existing
									// and new annotation levels are neither Major nor None. For
									// example, an existing level of Major leads to ValidateData
									// instead, and a null State does neither.
									if (collection.State == null)
									{
									}
									else if (collection.State.ExistingAnnotationLevel != ENClient.AnnotationLevel.Major &&
										collection.State.ExistingAnnotationLevel != ENClient.AnnotationLevel.None &&
										collection.State.NewAnnotationLevel != ENClient.AnnotationLevel.Major &&
										collection.State.NewAnnotationLevel != ENClient.AnnotationLevel.None)
									{
										((ENClient.ENCConnection)Connection).SaveCollection(collection, false, false, false);
									}
									else
									{
										this.CurrentSectionSetView.ValidateData();
									}
								}
							}
						}
					}

					if (mShowHistory)
					{
						// hide the history components
						this.ShowHistoryComponents = false;
					}

					// The offline path is captured only for mirrored collections. Otherwise
					// pathCollection stays the empty list created above, and GoneOffline later
					// passes that empty list to RestorePath.
					if (collection != null && ((ENClient.ENCCollection)collection).IsMirrored)
					{
						pathCollection = mCollectionsView.GetOfflinePathObjects();
					}
					this.ClearConnectionControls();
				}
			}
			catch (Exception)
			{
				// If the session is still connected after a failure, the button gets back its
				// online label and the controls are revalidated before the exception is rethrown.
				if (this.IsConnected)
				{
					this.mWorkOfflineButton.Text = "Work Offline";
					this.ValidateControls();
				}
				throw;
			}

		}

		private void mClientConnection_GoneOffline(object sender, EventArgs e)
		{
			try
			{
				if (this.CurrentTaskReference == null)
				{
					// Rebuilds the tree from the path saved in GoingOffline and clears both the
					// back and the forward navigation history.
					this.RestorePath(pathCollection);
					this.mForwardHistory.Clear();
					this.mBackHistory.Clear();

					if (this.mShowSections)
					{
						IENSectionSetRoot selectedObject = mCollectionsView.SelectedObject;
						bool readOnly;

						// No selection, or a selection that is not a section-set host, counts as
						// read-only. Otherwise read-only is true when either the
						// collection-contents flag or the object's own flag is set.
						if (selectedObject == null || !(selectedObject is IENSectionSetHost))
						{
							readOnly = true;
						}
						else
						{
							readOnly = this.ReadOnlyCollectionContents || selectedObject.ReadOnly;
						}

						// The node contents are shown again only when the computed read-only state
						// differs from the section control's current state.
						if (readOnly != mENSectionCtl.ReadOnly)
						{
							this.ShowNodeContents(selectedObject, null, true);
						}

						this.mENSectionCtl.ValidateControls();
					}
					this.ValidateControls();
					this.ValidateMenus();
				}
			}
			catch (Exception)
			{
				if (this.IsConnected)
				{
					this.mWorkOfflineButton.Text = "Work Offline";
					this.ValidateControls();
				}
				// rethrow the exception
				throw;
			}
			// Reached only when no exception escaped. The button now offers to reconnect, and the
			// toolbar container's resize handler is called directly to lay it out again.
			this.mWorkOfflineButton.Text = "Connect";
			this.mToolStripContainer_Resize(null, null);
		}

		/// <summary>
		/// Saves the current cursor for PopCursor. When the application-wide wait cursor is on,
		/// Default is saved instead of the control's cursor. Each push must be paired with exactly
		/// one pop, or the stack drifts.
		/// </summary>
		private void PushCursor()
		{
			if (Application.UseWaitCursor)
			{
				mCursorStack.Push(Cursors.Default);
			}
			else
			{
				mCursorStack.Push(this.Cursor);
			}
		}

		private void PopCursor()
		{
			this.Cursor = mCursorStack.Pop();
		}

		/// <summary>
		/// Asks for the logged-in user's password and connects. It throws if no connection exists
		/// or the session is already connected, and does nothing more when the dialog is not
		/// confirmed with OK.
		/// </summary>
		public void Connect()
		{
			ENClient.ENCConnection connection;
			string userName, password;

			if (this.mConnection == null)
			{
				throw new InvalidOperationException("no connection has been opened (either offline or connected)");
			}

			if (this.IsConnected)
			{
				throw new InvalidOperationException("this session is already connected to the central database");
			}

			try
			{
				PushCursor();

				// The default cursor stays while the dialog is open and the wait cursor is shown
				// only around the Connect call; PopCursor in the outer finally brings back the
				// cursor from before the call.
				this.Cursor = Cursors.Default;

				userName = this.mConnection.People[this.mConnection.LoggedInUserKey].UserName;

				using (frmConnect frmConnect = new frmConnect())
				{
					frmConnect.Initialize(userName);
					((ENClient.ENCConnection)Connection).InitializeFormControlIcon(frmConnect);

					if (frmConnect.ShowDialog() == DialogResult.OK)
					{
						password = frmConnect.NewPassword;

						this.Cursor = Cursors.WaitCursor;

						try
						{
							connection = ((ENClient.ENCConnection)this.Connection);
							connection.Connect(userName, password);
						}
						finally
						{
							this.Cursor = Cursors.Default;
						}
					}
				}
			}
			finally
			{
				PopCursor();
			}
		}

		// restore the current path
		private void mClientConnection_GoneOnline(object sender, EventArgs e)
		{
			// Restores the online path that GoingOnline recorded before the controls were cleared.
			RestorePath(pathCollection);

			this.mWorkOfflineButton.Text = "Work Offline";

			mToolStripContainer_Resize(null, null);

			// Manually invalidating/validating here as I could not find any better event handlers
			this.ValidateControls();
			this.ValidateMenus();
		}

		private void RestorePath(List<IENSectionSetRoot> pathCollection)
		{
			// Resets the tree to the logged-in user's home collection, refreshes it, then walks
			// the saved path. When the tree is hidden, OnObjectSelected is called directly for the
			// restored selection.
			this.mCollectionsView.SetRoot((ENClient.ENCCollection)this.mConnection.LoggedInUserHomeCollection);

			this.mCollectionsView.Refresh();

			this.mCollectionsView.RestorePath(pathCollection);

			if (!this.mCollectionsView.Visible)
				OnObjectSelected(this.mCollectionsView.SelectedObject);
		}

		private void mClientConnection_GoingOnlineFailed(object sender, EventArgs e)
		{
			// A failed connect attempt restores the offline path that GoingOnline recorded.
			this.RestorePath(offlinePathCollection);
		}

		private void mClientConnection_GoingOnline(object sender, EventArgs e)
		{
			// Both paths are built before the controls are cleared: the online path for
			// GoneOnline, and the offline path in case the attempt fails.
			pathCollection = new List<IENSectionSetRoot>();
			offlinePathCollection = new List<IENSectionSetRoot>();

			mCollectionsView.BuildOnlinePath(pathCollection);
			mCollectionsView.BuildOfflinePath(offlinePathCollection);

			this.ClearConnectionControls();
		}

		private void mWorkOfflineButton_Click(object sender, EventArgs e)
		{
			// step names the branch being attempted, so the report says whether disconnecting or
			// connecting failed. It stays empty only if IsConnected itself throws.
			string step = String.Empty;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				if (IsConnected)
				{
					using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mWorkOfflineButton_Click", "Work Offline Button Clicked"))
					{
						step = "Error Disconnecting";
						( (ENClient.ENCConnection)mConnection ).WorkOffline();
					}
				}
				else
				{
					using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mWorkOfflineButton_Click", "Connect Button Clicked"))
					{
						step = "Error Connecting";
						this.Connect();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorReport.Show( ex, step, mConnection);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		private void mClientConnection_ConnectionCancelled(object sender, EventArgs e)
		{
			// When a connection is cancelled, both the split container and the toolbar container
			// are hidden.
			mSplitContainer.Visible = false;
			mToolStripContainer.Visible = false;
		}

		/// <summary>
		/// Suspends the connection; a failure is reported to the user rather than propagated.
		/// </summary>
		private void mDisconnectMenu_Click(object sender, EventArgs e)
		{
			try
			{
				( (ENClient.ENCConnection)this.Connection ).SuspendConnection();
			}
			catch (Exception ex)
			{
				ErrorReport.Show( ex, "Error Suspending Connection", Connection);
			}

		}

		private void mShowCollectionsButton_Click(object sender, EventArgs e)
		{
			// don't fire for programmatic changes
			if (!this.inValidateControls)
			{
				// The inValidateControls guard keeps a programmatic change to the button's checked
				// state from being fed back into CollectionsVisible.
				this.CollectionsVisible = showCollectionsButton.Checked;
			}
		}

		private void mBrowseButton_CheckedChanged(object sender, EventArgs e)
		{
			// the browse button is marked as "on" when the task reference is null
			if (browseButton.Checked)
			{
				this.CurrentTaskReference = null;
			}
		}

		private void mAboutMenu_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mAboutMenu_Click", "About E-Notebook Chosen from the Collections Menu"))
			{
				this.ShowApplicationInfo();
			}
		}

		private void mHelpButton_Click(object sender, EventArgs e)
		{
			using (ENClient.ENLogMonitor enLog = new ENClient.ENLogMonitor(mConnection.Log, this, "mHelpButton_Click", "Help Button Clicked"))
			{
				try
				{
					this.ShowHelp();
				}
				catch (Exception ex)
				{
					ErrorReport.Show( ex, "Error Showing Help", Connection);
				}
			}
		}
        /// <summary>
        /// Uses the same guard as the collections button, so visibility and menus change only on
        /// toggles that do not come from ValidateControls.
        /// </summary>
        private void showHistoryButton_CheckedChanged(object sender, EventArgs e)
        {

            if (!this.inValidateControls)
            {
                this.HistoryVisible = showHistoryButton.Checked;
                this.InvalidateMenus();
                this.ValidateMenus();
            }
        }

		private void mCollectionsView_Enter(object sender, EventArgs e)
		{
			try
			{
				// Entering the collection tree runs the selection-changed handling again for its
				// current selection.
				OnSelectionChanged();
			}
			catch (Exception ex)
			{
				ErrorReport.Show( ex, "Error Selecting Item in Collection Tree", Connection);
			}
		}

		#endregion

		#region ICollectionView Members

		#region GetSectionsHost(...)

		/// <summary>
		/// The section members below return null or false, or throw, when sections are not shown,
		/// and read CurrentSectionSetView only when they are.
		/// </summary>
		public ISectionSet SectionSet
		{
			get
			{
				if (mShowSections)
				{
					return CurrentSectionSetView.SectionSet;
				}
				else
				{
					return null;
				}
			}
		}

		public ISection AddSection(ISectionConfiguration sectionConfiguration, XmlElement newData)
		{
			if (mShowSections)
			{
				// New sections are appended at the end: the insert index is the current section
				// count, so with 3 sections the new one goes to index 3.
				return CurrentSectionSetView.AddSection(sectionConfiguration, newData, ((IObjectCollection<ISection>)this.SectionSet).Count, true);
			}
			else
			{
				throw new InvalidOperationException("sections can not be added in this context");
			}
		}

		public bool CanEditCell(ISectionCell sectionCell)
		{
			if (mShowSections)
			{
				return CurrentSectionSetView.CanEditCell(sectionCell);
			}
			else
			{
				return false;
			}
		}

		public bool CanUpdateSections
		{
			get
			{
				// The && short-circuits, so CurrentSectionSetView is not read while sections are
				// hidden.
				return mShowSections && CurrentSectionSetView.CanUpdateSections;
			}
		}

		public ISectionCell SelectedSectionCell
		{
			get
			{
				if (mShowSections)
				{
					return ( (ISectionCellView)CurrentSectionSetView ).SelectedSectionCell;
				}
				else
				{
					return null;
				}
			}
		}

		#endregion

		#endregion

		#region display properties

		private enum ModifierKeyMask
		{
			Shift = 4,
			Ctrl = 8,
			Alt = 32
		}

		#endregion

		#region safe native methods

		/// <summary>
		/// Unicode P/Invoke declarations for shell32's FindExecutableW and ShellExecuteW.
		/// SuppressUnmanagedCodeSecurity skips the runtime's security stack walk on each call.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
			static class SafeNativeMethods
		{

			// Moved here for security fixes
			[DllImport("shell32.dll", EntryPoint = "FindExecutableW", CharSet = CharSet.Unicode)]

			internal static extern IntPtr FindExecutable([In, MarshalAs(UnmanagedType.LPTStr)] string lpFile, [In, MarshalAs(UnmanagedType.LPTStr)] string lpDirectory, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpResult);

			// Moved here for security fixes
			[DllImport("shell32.dll", EntryPoint = "ShellExecuteW", CharSet = CharSet.Unicode)]

			internal static extern IntPtr ShellExecute(IntPtr hwnd, [In, MarshalAs(UnmanagedType.LPTStr)] string lpOperation, [In, MarshalAs(UnmanagedType.LPTStr)] string lpFile, [In, MarshalAs(UnmanagedType.LPTStr)] string lpParameters, [In, MarshalAs(UnmanagedType.LPTStr)] string lpDirectory, int nShowCmd);

		}

		#endregion

		/// <summary>
		/// The properties item is enabled only while an action is selected in the history view.
		/// </summary>
		private void mActionsMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			propertiesMenuItem.Enabled = this.mHistoryView.SelectedAction != null ;
		}


        private void mTransitionButton_DropDownOpening(object sender, System.EventArgs e)
        {
            try
            {
                // validate transition menus
                List<ToolStripItem> dropDownItems = new List<ToolStripItem>();

                // we can only count on 1 level deep.
                foreach (ToolStripItem item in mTransitionButton.DropDownItems)
                {
                    // Only the top-level drop-down items are copied into the list; nested
                    // sub-items are not included in the validation.
                    dropDownItems.Add(item);
                }

                this.ValidateTransitionMenus(dropDownItems);
            }
            catch (Exception ex)
            {
                ErrorReport.Show(ex, "Error Opening Dropdown Menu", Connection);
            }
        }
	}
}
