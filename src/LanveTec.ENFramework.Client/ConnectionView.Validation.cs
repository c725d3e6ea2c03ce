/*
 * Keeps the connection view's toolbars, menus and navigation controls in step with the selected
 * collection, the connection state and the active task. ValidateControls is the central pass: it
 * sets browse-strip visibility, resolves the back and forward history, and then calls
 * ValidateCollectionControls, ValidateCollectionComboBox, ValidateNavigationControls and
 * ValidateTaskButtons in that order. Menu items for New, command and transition entries are
 * tracked in caller-owned lists. Each rebuild first detaches the previous items from their owners
 * and clears the list before adding fresh ones. Setting CurrentTaskReference swaps between the
 * browse frame and a task's section set view, then revalidates everything.
 */
namespace LanveTec.ENFramework.Client {
	using System.IO;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Xml;
	using System.Collections.Generic;
	using System;

	public partial class ConnectionView : System.Windows.Forms.UserControl, ICollectionView, ISectionView, ISectionCellView {

		#region Methods

		/// <summary>
		/// Fills the two caller-owned lists with new, unplaced items; the caller decides where they
		/// go. For a selected collection that is not a configuration collection, each viewable
		/// collection type can yield a "&lt;Name&gt; Template" item and a plain item. The user's
		/// custom templates are then appended to the collection list. Items are still listed when
		/// the collection is not editable, but they are disabled.
		/// </summary>
		public void GetNewMenuItems(IList<System.Windows.Forms.ToolStripItem> newCollectionMenuItems, IList<System.Windows.Forms.ToolStripItem> newTemplateMenuItems) {
			ICollection collection = mCollectionsView.SelectedCollection;
			bool canEdit = (collection != null && collection.IsEditable);

			foreach (ToolStripItem menuItem in newCollectionMenuItems) {
				// Detaching from the owner before clearing keeps items from the previous call from
				// lingering in whichever menu they were inserted into.
				menuItem.Owner.Items.Remove(menuItem);
			}
			newCollectionMenuItems.Clear();
			foreach (ToolStripItem menuItem in newTemplateMenuItems) {
				menuItem.Owner.Items.Remove(menuItem);
			}
			newTemplateMenuItems.Clear();
			if (collection != null) {
				if (collection is IConfigurationCollection == false) {
					ToolStripItem menuItem;
					foreach (ICollectionType newCollectionType in (IEnumerable<ICollectionType>)mConnection.CollectionTypes) {
						if (((ICollection)newCollectionType).IsViewable) {
							// CanAddOriginal is asked twice, once in template mode and once not,
							// so one type may give two items. Each item is tagged with the type so
							// the click handler knows what to create.
							if (collection.CanAddOriginal(newCollectionType, true)) {
								menuItem = new System.Windows.Forms.ToolStripMenuItem(((IENNamedObject)newCollectionType).Name + " Template", null, new System.EventHandler(this.newTemplateMenu_Click));
								menuItem.Tag = newCollectionType;
								menuItem.Enabled = canEdit;
								newTemplateMenuItems.Add(menuItem);
							}
							if (collection.CanAddOriginal(newCollectionType, false)) {
								menuItem = new System.Windows.Forms.ToolStripMenuItem(((IENNamedObject)newCollectionType).Name, null, new System.EventHandler(this.newCollectionMenu_Click));
								menuItem.Tag = newCollectionType;
								menuItem.Enabled = canEdit;
								newCollectionMenuItems.Add(menuItem);
							}
						}
					}
					try {
						// Custom templates are found by walking the user's home collection to its
						// User Configuration child and then to its Templates child. Both type
						// names must exist for the walk to start.
						if (mConnection.CollectionTypes.ContainsName("Templates") && mConnection.CollectionTypes.ContainsName("User Configuration")) {
							ICollection templates = mConnection.LoggedInUserHomeCollection.GetChildCollection(mConnection.CollectionTypes["User Configuration"]).GetChildCollection(mConnection.CollectionTypes["Templates"]);
							foreach (IReference templateReference in templates.Children) {
								// Only templates the selected collection can duplicate are
								// offered. They go in the collection list, tagged with the
								// template object itself rather than a type.
								if (collection.CanDuplicateOriginal(templateReference.Target, false)) {
									ToolStripMenuItem nctItem = new ToolStripMenuItem(((IENNamedObject)templateReference.Target).Name, null, new System.EventHandler(this.newCustomTemplateMenu_Click));
									nctItem.Tag = templateReference.Target;
									nctItem.Enabled = canEdit;
									newCollectionMenuItems.Add(nctItem);
								}
							}
						}
					} catch (ArgumentException) { }
				}
			}
		}

		/// <summary>
		/// Places the items from GetNewMenuItems into the New drop-down: collection items before
		/// mNewBar0 and template items before mNewBar1. Each insert uses the bar's current index,
		/// so items keep list order. For example, with bar0 at 0 and items A, B, A goes to 0 (bar
		/// moves to 1) and B goes to 1, giving A, B, bar0.
		/// </summary>
		void ValidateNewMenus() {
			ICollection collection = mCollectionsView.SelectedCollection;
			bool canEdit = (collection != null && collection.IsEditable);
			GetNewMenuItems(this.mNewCollectionMenuItems, this.mNewTemplateMenuItems);
			this.mNewBar0.Visible = true;
			this.mNewBar1.Visible = true;
			// With no selection the whole New menu hides. The bars are left visible for the next
			// pass.
			if (collection == null) {
				this.mCollectionNewMenu.Visible = false;
				return;
			}
			foreach (ToolStripItem menuItem in mNewCollectionMenuItems) {
				mCollectionNewMenu.DropDownItems.Insert(this.mCollectionNewMenu.DropDownItems.IndexOf(this.mNewBar0), menuItem);
			}
			foreach (ToolStripItem menuItem in mNewTemplateMenuItems) {
				mCollectionNewMenu.DropDownItems.Insert(this.mCollectionNewMenu.DropDownItems.IndexOf(this.mNewBar1), menuItem);
			}
			// Only administrators outside configuration collections get the type-creation entries,
			// and only while connected and when the collection's type allows them.
			if (mConnection.LoggedInUserIsAdmin && collection is IConfigurationCollection == false) {
				this.mNewCollectionTypeMenu.Visible = collection.CollectionType.CanContainCollectionTypes && IsConnected;
				this.mNewSectionTypeMenu.Visible = collection.CollectionType.CanContainSectionTypes && IsConnected;
				// Available is read rather than Visible because Available reports the value just
				// set even while the drop-down is not shown. mNewBar1 separates new items from the
				// admin entries, so it needs something on both sides.
				this.mNewBar1.Visible = (this.mNewCollectionMenuItems.Count > 0 || this.mNewTemplateMenuItems.Count > 0) && (mNewCollectionTypeMenu.Available || this.mNewSectionTypeMenu.Available);
			} else {
				this.mNewCollectionTypeMenu.Visible = false;
				this.mNewSectionTypeMenu.Visible = false;
				this.mNewBar1.Visible = false;
			}
			this.mCollectionNewMenu.Visible = this.mNewCollectionMenuItems.Count > 0 || this.mNewTemplateMenuItems.Count > 0 || mNewCollectionTypeMenu.Available || this.mNewSectionTypeMenu.Available;
			// mNewBar0 shows only between a non-empty collection group and a non-empty template
			// group.
			this.mNewBar0.Visible = this.mNewCollectionMenuItems.Count > 0 && this.mNewTemplateMenuItems.Count > 0;
		}

		/// <summary>
		/// Enables first/previous unless the first entry is selected, and next/last unless the last
		/// is. With three items and SelectedIndex 0, only next and last are on. With SelectedIndex
		/// -1, first and previous are off while next and last are on, since -1 &lt; 2.
		/// </summary>
		private void ValidateNavigationControls() {
			// Only the most recently pushed value counts. An empty stack, or false on top, lets
			// validation run.
			if (mSuspendValidateNavigationStack.Count > 0 && mSuspendValidateNavigationStack.Peek()) { return; }
			// In task mode the buttons are left as they are.
			if (CurrentTaskReference != null) { return; }
			if (collectionComboBox.Items.Count == 0 || ((ENCConnection)Connection).CanSelectObject(null) == false) {
				goToFirstButton.Enabled = false;
				goToPreviousButton.Enabled = false;
				goToNextButton.Enabled = false;
				goToLastButton.Enabled = false;
				return;
			}
			goToFirstButton.Enabled = (collectionComboBox.SelectedIndex > 0);
			goToPreviousButton.Enabled = (collectionComboBox.SelectedIndex > 0);
			goToNextButton.Enabled = (collectionComboBox.SelectedIndex < collectionComboBox.Items.Count - 1);
			goToLastButton.Enabled = (collectionComboBox.SelectedIndex < collectionComboBox.Items.Count - 1);
		}

		/// <summary>
		/// Fills the combo box with the selection and its siblings so the user can jump between
		/// them, and sets the Go Up button. The box is cleared when nothing is selected, when no
		/// object can be selected, or in task mode.
		/// </summary>
		private void ValidateCollectionComboBox() {
			if (mSuspendValidateNavigationStack.Count > 0 && mSuspendValidateNavigationStack.Peek()) { return; }
			// Held true only while the box is rebuilt. It is reset in finally even if rebuilding
			// throws.
			this.mInValidateCollectionComboBox = true;
			try {
				if (mCollectionsView.SelectedObject == null || ((ENCConnection)mConnection).CanSelectObject(null) == false || CurrentTaskReference != null) {
					this.collectionComboBox.Items.Clear();
					mGoUpButton.Enabled = false;
					mGoUpButton.ToolTipText = "Go Up";
				} else {
					ENCCollection parentCol;
					if (mCollectionsView.IsRootSelected) {
						ENCCollection rootCol = (ENCCollection)mCollectionsView.SelectedCollection;
						parentCol = null;
						if (rootCol != null && rootCol.ContainerKey != null && IsConnected) {
							// The combo holds the parent's child references, so the root is
							// selected through its own reference, rootCol.Container. That
							// reference's container is the parent collection.
							parentCol = (ENCCollection)rootCol.Container.Container;
						}
						this.collectionComboBox.Items.Clear();
						if (parentCol != null) {
							IReference[] items = new IReference[parentCol.Children.Count];
							parentCol.Children.CopyTo(items, 0);
							this.collectionComboBox.Items.AddRange(items);
							this.collectionComboBox.SelectedItem = rootCol.Container;
							mGoUpButton.Enabled = true;
							mGoUpButton.ToolTipText = "Go Up To " + parentCol.Description(DescriptionUsages.General);
						} else {
							// Without a reachable parent, the root itself is the only entry and Go
							// Up is disabled.
							this.collectionComboBox.Items.Add(rootCol);
							this.collectionComboBox.SelectedIndex = 0;
							mGoUpButton.Enabled = false;
							mGoUpButton.ToolTipText = "Go Up";
						}
					} else {
						parentCol = (ENCCollection)mCollectionsView.ParentSelectedCollection;
						this.collectionComboBox.Items.Clear();
						// The parent's inbox goes at index 0, ahead of the child references. It is
						// preselected only when an inbox is the current selection.
						if (parentCol.HasInboxSections) {
							this.collectionComboBox.Items.Add(parentCol.Inbox);
							if (mCollectionsView.SelectedInbox != null) {
								this.collectionComboBox.SelectedIndex = 0;
							}
						}
						IReference[] items = new IReference[parentCol.Children.Count];
						parentCol.Children.CopyTo(items, 0);
						this.collectionComboBox.Items.AddRange(items);
						this.collectionComboBox.SelectedItem = mCollectionsView.SelectedObject;
						mGoUpButton.Enabled = true;
						mGoUpButton.ToolTipText = "Go Up To " + parentCol.Description(DescriptionUsages.General);
					}
				}
				// The width is recomputed after every refill, including when the box is cleared.
				ValidateCollectionComboBoxWidth();
			} finally {
				this.mInValidateCollectionComboBox = false;
			}
		}

		/// <summary>
		/// Sizes the combo box to its widest item text, measured with the combo font and never less
		/// than 100 px. Room is added for two 3D borders and a vertical scroll bar. If the widest
		/// item is 140 px, the border width is 2 and the scroll bar is 17, the width is 140 + 4 +
		/// 17 = 161.
		/// </summary>
		private void ValidateCollectionComboBoxWidth() {
			int width = 100;
			using (Graphics g = this.CreateGraphics()) {
				foreach (object item in collectionComboBox.Items) {
					int w = (int)System.Math.Round(g.MeasureString(item.ToString(), collectionComboBox.Font).Width);
					if (w > width) {
						width = w;
					}
				}
			}
			collectionComboBox.Width = width + 2 * SystemInformation.Border3DSize.Width + SystemInformation.VerticalScrollBarWidth;
		}

		/// <summary>
		/// The New and Transition buttons are disabled in task mode, when read-only, or when no
		/// object can be selected. Otherwise the menus are rebuilt and mirrored into the toolbar
		/// drop-downs. The Save button is validated in every case.
		/// </summary>
		private void ValidateCollectionControls() {
			if (mCurrentTaskGUI != null || ReadOnly || ((ENCConnection)Connection).CanSelectObject(null) == false) {
				mNewCollectionButton.Enabled = false;
				mTransitionButton.Enabled = false;
			} else {
				ValidateNewMenus();

				// The button follows the menu's Available state, which ValidateNewMenus has just
				// set.
				mNewCollectionButton.Enabled = mCollectionNewMenu.Available;
				if (mNewCollectionButton.Enabled) {
					// The drop-down gets copies rather than the menu items themselves. A
					// ToolStripItem belongs to one owner at a time, so adding it here would pull
					// it out of the menu.
					mNewCollectionButton.DropDownItems.Clear();
					ToolStripItem newItem;
					foreach (ToolStripItem menuItem in mNewCollectionMenuItems) {
						// A tag that is an ENCCollectionType gets the new-collection handler. Any
						// other tag, which here is a custom template object, gets the
						// custom-template handler.
						newItem = mNewCollectionButton.DropDownItems.Add(menuItem.Text, null, menuItem.Tag is ENCCollectionType ? new System.EventHandler(this.newCollectionMenu_Click) : new System.EventHandler(this.newCustomTemplateMenu_Click));
						newItem.Tag = menuItem.Tag;
						newItem.Enabled = menuItem.Enabled;
					}
					// This separator follows the same rule as mNewBar0.
					if (mNewCollectionMenuItems.Count > 0 && mNewTemplateMenuItems.Count > 0) {
						mNewCollectionButton.DropDownItems.Add(new ToolStripSeparator());
					}
					foreach (ToolStripItem menuItem in mNewTemplateMenuItems) {
						ToolStripItem templateItem;
						if (menuItem.Tag is ENCCollectionType) {
							templateItem = mNewCollectionButton.DropDownItems.Add(menuItem.Text, null, new System.EventHandler(this.newTemplateMenu_Click));
						} else {
							templateItem = mNewCollectionButton.DropDownItems.Add(menuItem.Text, null, new System.EventHandler(this.newCustomTemplateMenu_Click));
						}
						templateItem.Tag = menuItem.Tag;
						templateItem.Enabled = menuItem.Enabled;
					}
					if (mNewCollectionMenuItems.Count + mNewTemplateMenuItems.Count > 0) {
						// This separator follows the same rule as mNewBar1: new items above and
						// type-creation entries below.
						if (mNewCollectionTypeMenu.Available || mNewSectionTypeMenu.Available) {
							mNewCollectionButton.DropDownItems.Add(new ToolStripSeparator());
						}
					}
					if (mNewCollectionTypeMenu.Available) {
						ToolStripItem collectionTypeItem = mNewCollectionButton.DropDownItems.Add(mNewCollectionTypeMenu.Text, null, new System.EventHandler(this.mNewCollectionTypeMenu_Click));
						collectionTypeItem.Tag = null;
						collectionTypeItem.Enabled = mNewCollectionTypeMenu.Enabled;
					}
					if (mNewSectionTypeMenu.Available) {
						ToolStripItem sectionTypeItem = mNewCollectionButton.DropDownItems.Add(mNewSectionTypeMenu.Text, null, new System.EventHandler(this.mNewSectionTypeMenu_Click));
						sectionTypeItem.Tag = null;
						sectionTypeItem.Enabled = mNewSectionTypeMenu.Enabled;
					}
				}

				// Transition items go into the collection menu just before mCollectionBar6. The
				// toolbar drop-down is then rebuilt from copies of them.
				InsertTransitionMenus(mCollectionMenu.Items, mCollectionMenu.Items.IndexOf(this.mCollectionBar6), mTransitionMenuItems);
				mTransitionButton.Enabled = mTransitionMenuItems.Count > 0;
				mTransitionButton.DropDownItems.Clear();
				foreach (ToolStripItem menuItem in mTransitionMenuItems) {
					ToolStripItem transitionItem = mTransitionButton.DropDownItems.Add(menuItem.Text, null, new System.EventHandler(this.transitionDropDownMenu_Click));
					transitionItem.Tag = menuItem.Tag;
					transitionItem.Enabled = menuItem.Enabled;
				}
			}
			ValidateSaveButton();
		}

		/// <summary>
		/// In browse mode, Save shows only while sections are shown. It is enabled when a
		/// collection is selected and the section control can save. In task mode it is always shown
		/// and follows the task's section set view.
		/// </summary>
		private void ValidateSaveButton() {
			if (CurrentTaskReference == null) {
				mSaveButton.Visible = mShowSections;
				mSaveButton.Enabled = (SelectedCollection != null && mShowSections && mENSectionCtl.CanSave);
			} else {
				mSaveButton.Visible = true;
				mSaveButton.Enabled = mCurrentTaskGUI.SectionSetView.CanSave;
			}
		}

		/// <summary>
		/// Returns the main section control in browse mode, or the active task's view otherwise.
		/// </summary>
		public RootSectionSetView CurrentSectionSetView {
			get {
				if (mCurrentTaskGUI == null) {
					return mENSectionCtl;
				} else {
					return mCurrentTaskGUI.SectionSetView;
				}
			}
		}

		/// <summary>
		/// Null means browse mode. Assigning the current value does nothing. Assigning a reference
		/// that matches no TaskGUI changes no view but still revalidates and raises MenusValidated.
		/// </summary>
		public IReference CurrentTaskReference {
			get {
				if (mCurrentTaskGUI == null) { return null; }
				return mCurrentTaskGUI.Reference;
			}
			set {
				if (CurrentTaskReference != value) {
					if (value == null) {
						// Returning to browse mode hides the task view, shows the browse frame and
						// moves the check mark back to the browse button.
						mCurrentTaskGUI.SectionSetView.Visible = false;
						mModeFrame.Visible = true;
						mCurrentTaskGUI.ToolStripButton.Checked = false;
						browseButton.Checked = true;
						mCurrentTaskGUI = null;
					} else {
						foreach (TaskGUI tGUI in mTaskGUIs) {
							if (tGUI.Reference == value) {
								if (tGUI.SectionSetView.Parent == null) {
									tGUI.SectionSetView.Dock = System.Windows.Forms.DockStyle.Fill;
									// On first use the task view is attached next to the browse
									// frame. The status strip is removed and re-added after it,
									// and Controls order decides WinForms docking order. The Fill
									// view then takes only the space the strip leaves. Layout is
									// suspended so the change is laid out once.
									mModeFrame.Parent.SuspendLayout();
									mStatusStrip.Parent.Controls.Remove(this.mStatusStrip);
									mModeFrame.Parent.Controls.AddRange(new System.Windows.Forms.Control[] { tGUI.SectionSetView, mStatusStrip });
									mModeFrame.Parent.ResumeLayout(true);
								}
								// Contents are reloaded only when the host's section set differs
								// from the one shown, which avoids reloading on every switch.
								if (tGUI.SectionSetView.SectionSet != ((IENSectionSetHost)value.Target).SectionSet) {
									tGUI.SectionSetView.ShowContents((ENCSectionSet)((IENSectionSetHost)value.Target).SectionSet, ReadOnlyCollectionContents, value.Path, false);
								}
								if (mCurrentTaskGUI != null) {
									mCurrentTaskGUI.SectionSetView.Visible = false;
									mCurrentTaskGUI.ToolStripButton.Checked = false;
								} else {
									browseButton.Checked = false;
									mModeFrame.Visible = false;
								}
								tGUI.SectionSetView.Visible = true;
								tGUI.ToolStripButton.Checked = true;
								mCurrentTaskGUI = tGUI;
								break;
							}
						}
					}
					ValidateControls();
					if (MenusValidated != null) { MenusValidated(this, new EventArgs()); }
				}
			}
		}

		/// <summary>
		/// Reacts only to a button becoming checked; the button's tag holds its TaskGUI. The setter
		/// unchecks the previously active button, and that unchecking is ignored here. Errors are
		/// reported, and the cursor is restored in finally.
		/// </summary>
		private void TaskButton_CheckedChanged(object sender, EventArgs args) {
			ToolStripButton taskButton = (ToolStripButton)sender;
			if (taskButton.Checked) {
				try {
					this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
					TaskGUI taskGUI = (TaskGUI)taskButton.Tag;
					this.CurrentTaskReference = taskGUI.Reference;
				} catch (Exception ex) {
					ErrorReport.Show(ex, "Error Clicking Task Button", mConnection);
				} finally {
					this.Cursor = System.Windows.Forms.Cursors.Default;
				}
			}
		}
		/// <summary>
		/// Keeps mTaskGUIs in the same order as the children of the user's tasks collection. A GUI
		/// at a matching position is kept and renamed. A mismatch is disposed and removed, and the
		/// same index is checked again. Past the end of the list, new GUIs are created. For
		/// example, GUIs [A, B, C] against children [A, C] drop B and keep C. Against [A, X, B], B
		/// and C are both dropped and X and B are created anew.
		/// </summary>
		private void ValidateTaskButtons() {
			ICollection tasksCol;
			try {
				ICollection userConfCol = mConnection.LoggedInUserHomeCollection.GetChildCollection(mConnection.CollectionTypes.UserConfigurationCollectionType);
				tasksCol = userConfCol.GetChildCollection(((ENCCollectionTypes)mConnection.CollectionTypes).TasksCollectionType);
			} catch (KeyNotFoundException) {
				tasksCol = null;
			} catch (ArgumentException) {
				tasksCol = null;
			}
			if (IsConnected == false || tasksCol == null) {
				if (CurrentTaskReference != null) {
					CurrentTaskReference = null;
				}
				ClearTaskGUIs();
				return;
			}
			if (CurrentTaskReference != null && tasksCol.Children.Contains(CurrentTaskReference) == false) {
				CurrentTaskReference = null;
			}
			//look for taskGUIs that don't have a task
			int index = 0;
			// The next new button's position starts just after the browse button and advances for
			// each kept or added GUI, so the buttons follow the children's order.
			int tbPos = ToolStripPosition(browseButton) + 1;
			while (index < tasksCol.Children.Count) {
				if (index < mTaskGUIs.Count) {
					if (mTaskGUIs[index].Reference == tasksCol.Children[index]) {
						mTaskGUIs[index].ToolStripButton.Text = ((IENNamedObject)mTaskGUIs[index].Reference).Name;
						index++;
						tbPos++;
					} else {
						// The active task is switched back to browse mode first. Continue then
						// retries the same index, where the GUI, no longer current, gets disposed.
						if (mTaskGUIs[index] == mCurrentTaskGUI) {
							CurrentTaskReference = null;
							continue;
						}
						mTaskGUIs[index].SectionSetView.Dispose();
						mTaskGUIs[index].ToolStripButton.Dispose();
						mTaskGUIs.RemoveAt(index);
					}
				} else {
					TaskGUI newTaskGUI = new TaskGUI();
					newTaskGUI.Reference = tasksCol.Children[index];
					newTaskGUI.ToolStripButton = new ToolStripButton();
					newTaskGUI.ToolStripButton.CheckOnClick = true;
					newTaskGUI.ToolStripButton.ToolTipText = ((IENNamedObject)tasksCol.Children[index]).Name;
					newTaskGUI.ToolStripButton.Text = ((IENNamedObject)tasksCol.Children[index]).Name;
					newTaskGUI.ToolStripButton.Tag = newTaskGUI;
					newTaskGUI.SectionSetView = new RootSectionSetView();
					newTaskGUI.SectionSetView.ConnectionView = this;

					newTaskGUI.SectionSetView.MenusValidated += new EventHandler(this.mENSectionCtl_MenusValidated);
					newTaskGUI.SectionSetView.SelectionChanged += new EventHandler(this.mENSectionCtl_SelectionChanged);
					newTaskGUI.ToolStripButton.CheckedChanged += new EventHandler(TaskButton_CheckedChanged);

					mTaskGUIs.Add(newTaskGUI);
					browseButton.Owner.Items.Insert(tbPos, newTaskGUI.ToolStripButton);
					index++;
					tbPos++;
				}
			}
			// Any GUIs left beyond the last child no longer have a task and are disposed.
			while (index < mTaskGUIs.Count) {
				mTaskGUIs[index].SectionSetView.Dispose();
				mTaskGUIs[index].ToolStripButton.Dispose();
				mTaskGUIs.RemoveAt(index);
			}
		}

		/// <summary>
		/// Returns the item's index within its owner's items, or -1 when it is not there.
		/// </summary>
		private static int ToolStripPosition(ToolStripItem item) {
			for (int index = 0; index < item.Owner.Items.Count; index++) {
				if (item.Owner.Items[index] == item) {
					return index;
				}
			}
			return -1;
		}

		/// <summary>
		/// Top-level validation pass, with inValidateControls held true throughout and reset in
		/// finally, including on the early return. In task mode every browse toolbar item is
		/// hidden. When no object can be selected, back and forward are disabled, Home is hidden,
		/// and only the four sub-validations run.
		/// </summary>
		private void ValidateControls() {
			inValidateControls = true;
			try {
				if (CurrentTaskReference == null) {
					foreach (ToolStripItem item in mBrowseToolStrip.Items) {
						item.Visible = true;
					}
				} else {
					foreach (ToolStripItem item in mBrowseToolStrip.Items) {
						item.Visible = false;
					}
				}
				showCollectionsButton.Visible = (CurrentTaskReference == null && mShowSections);
				showHistoryButton.Visible = (CurrentTaskReference == null && mShowSections);
				toolStripSeparator5.Visible = (CurrentTaskReference == null && mShowSections);
				if (((ENCConnection)mConnection).CanSelectObject(null) == false) {
					mBackButton.Enabled = false;
					mForwardButton.Enabled = false;
					mHomeButton.Visible = false;
					ValidateCollectionControls();
					ValidateCollectionComboBox();
					ValidateNavigationControls();
					ValidateTaskButtons();
					return;
				}
				IENObject goToSystemObject = null;
				// Each history stack's top entry is resolved through GetPathCollection. Any entry
				// that throws is popped for good, until one resolves or the stack empties. The
				// tooltip therefore names the first place that can still be reached.
				while (mBackHistory.Count > 0) {
					XmlElement goBackHistory = mBackHistory.Peek();
					try {
						goToSystemObject = GetPathCollection(goBackHistory);
						break;
					} catch (Exception) {
						mBackHistory.Pop();
					}
				}
				if (mBackHistory.Count > 0) {
					mBackButton.Enabled = true;
					mBackButton.ToolTipText = "Go Back To " + goToSystemObject.Description(DescriptionUsages.General);
				} else {
					mBackButton.Enabled = false;
					mBackButton.ToolTipText = "Go Back";
				}
				goToSystemObject = null;
				while (mForwardHistory.Count > 0) {
					XmlElement goForwardHistory = mForwardHistory.Peek();
					try {
						goToSystemObject = GetPathCollection(goForwardHistory);
						break;
					} catch (Exception) {
						mForwardHistory.Pop();
					}
				}
				if (mForwardHistory.Count > 0) {
					mForwardButton.Enabled = true;
					mForwardButton.ToolTipText = "Go Forward To " + goToSystemObject.Description(DescriptionUsages.General);
				} else {
					mForwardButton.Enabled = false;
					mForwardButton.ToolTipText = "Go Forward";
				}

				// The offline toggle needs a logged-in home collection and an offline connection,
				// plus either an offline collection or a disconnected state. Its text reads "Work
				// Offline" when connected and "Connect" otherwise.
				bool showWorkOfflineButton = (mConnection != null && mConnection.LoggedInUserHomeCollection != null && ((ENCConnection)mConnection).OfflineConnection != null && (this.HasOfflineCollection || IsConnected == false));
				if (mWorkOfflineButton.Visible != showWorkOfflineButton) {
					mWorkOfflineButton.Visible = showWorkOfflineButton;
					toolStripSeparator2.Visible = showWorkOfflineButton;
					if (IsConnected) {
						mWorkOfflineButton.Text = "Work Offline";
					} else {
						mWorkOfflineButton.Text = "Connect";
					}
					// The container's resize handler is called directly, with null arguments,
					// whenever the button's visibility changes.
					mToolStripContainer_Resize(mToolStripContainer, null);
				}
				mHomeButton.Visible = IsConnected;
				showHistoryButton.Enabled = IsConnected;

				showCollectionsButton.Checked = CollectionsVisible;
				showHistoryButton.Checked = HistoryVisible;
				ValidateCollectionControls();
				ValidateCollectionComboBox();
				ValidateNavigationControls();
				ValidateTaskButtons();
			} finally {
				inValidateControls = false;
			}
		}

		/// <summary>
		/// With a proposed width of 0, the preferred width is the sum of the top tool strip panel's
		/// controls' preferred widths; for example, strips of 300 and 120 give 420. The proposed
		/// height is kept. Any other width, or any exception, returns the proposed size unchanged.
		/// </summary>
		public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize) {
			try {
				if (proposedSize.Width == 0) {
					int width = 0;
					foreach (Control c in mToolStripContainer.TopToolStripPanel.Controls) {
						width += c.PreferredSize.Width;
					}
					return new Size(width, proposedSize.Height);
				} else {
					return proposedSize;
				}
			} catch (Exception) {
				return proposedSize;
			}
		}

		/// <summary>
		/// The Go Up To menu hides when disconnected or when nothing is selected. Its items are
		/// rebuilt only when the selected collection differs from mMenuCollection, the collection
		/// they were last built for.
		/// </summary>
		private void ValidateGoUpToMenus() {
			if (IsConnected == false || mCollectionsView.SelectedCollection == null) {
				mGoUpToMenuItem.Visible = false;
				return;
			} else {
				this.mGoUpToMenuItem.Visible = true;
			}
			ICollection selColl = mCollectionsView.SelectedCollection;
			if (selColl == mMenuCollection) { return; }
			mMenuCollection = selColl;

			LoadGoUpToMenuItems(mGoUpToMenuItem.DropDownItems, selColl.Parents);
		}

		/// <summary>
		/// Clears the items, then adds one item per distinct container among the parent references,
		/// tagged with that container. Duplicates are detected by reference comparison of tags.
		/// Parents r1 and r2 in P plus r3 in Q give the items P and Q. With no parents, a disabled
		/// "(None)" item is shown.
		/// </summary>
		public void LoadGoUpToMenuItems(ToolStripItemCollection menuItems, ICollection<IReference> parentCol) {
			while (menuItems.Count > 0) {
				menuItems.RemoveAt(0);
			}
			ToolStripItem item;
			if (parentCol.Count == 0) {
				item = new ToolStripMenuItem("(None)");
				menuItems.Add(item);
				item.Visible = true;
				item.Enabled = false;
			} else {
				bool found;
				foreach (IReference parent in parentCol) {
					found = false;
					foreach (ToolStripMenuItem menuItem in menuItems) {
						if (menuItem.Tag == parent.Container) {
							found = true;
							break;
						}
					}
					if (!found) {
						item = new ToolStripMenuItem(((IENNamedObject)parent.Container).Name, null, new System.EventHandler(goUpToMenuItem_Click));
						item.Visible = true;
						item.Tag = parent.Container;
						menuItems.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Removes the earlier command items first. The index drops by one for each item that sat
		/// in the target collection, keeping the insertion point beside the same neighbour. For
		/// example, a bar at 7 with three old commands above it moves to 4, and 7 - 3 = 4. Section
		/// types get no commands.
		/// </summary>
		public void InsertCommandMenus(ToolStripItemCollection menuItems, int index, IList<ToolStripItem> commandMenuItems) {
			foreach (ToolStripItem commandMenuItem in commandMenuItems) {
				if (commandMenuItem.Owner.Items == menuItems) {
					index--;
				}
				commandMenuItem.Owner.Items.Remove(commandMenuItem);
			}
			commandMenuItems.Clear();
			ICollection col = mCollectionsView.SelectedCollection;
			if (col == null) { return; }
			if (col is ISectionType) { return; }
			foreach (ENCCommand command in col.CollectionType.Commands) {
				if (command.Visible(this)) {
					ToolStripMenuItem commandMenu = new System.Windows.Forms.ToolStripMenuItem(((Client.ENNamedObject)(command)).Name, null, new System.EventHandler(this.CommandMenuItem_Click));
					commandMenu.Tag = command;
					commandMenu.Enabled = command.Enabled(this);
					try {
						// Drop-down style commands load their submenu through a
						// CommandMenuContainer. A failure here is reported, but the command item
						// is still inserted.
						if (command.OnGettingStyle(this) == ToolType.DropDown) {
							command.OnMenuLoad(this, new CommandMenuContainer(this, commandMenu, commandMenuItems));
						}
					} catch (Exception ex) {
						ErrorReport.Show(ex, "Error Loading Command Menus", Connection);
					}
					menuItems.Insert(index, commandMenu);
					index++;
					commandMenuItems.Add(commandMenu);
				}
			}
		}

		/// <summary>
		/// Works like InsertCommandMenus, but the index drops by the full count of old items. The
		/// caller's index must therefore count all of them as lying before it in the same
		/// collection.
		/// </summary>
		public void InsertTransitionMenus(ToolStripItemCollection menuItems, int index, IList<ToolStripItem> transitionMenuItems) {
			foreach (ToolStripItem transitionMenuItem in transitionMenuItems) {
				transitionMenuItem.Owner.Items.Remove(transitionMenuItem);
			}
			index -= transitionMenuItems.Count;
			transitionMenuItems.Clear();
			// Transitions are offered only when connected, for a selected, non-template,
			// auditable, non-configuration collection that has a state, and only when not
			// read-only. Each of the state's transition types becomes one item, in order.
			if (IsConnected == false) { return; }
			ICollection col = mCollectionsView.SelectedCollection;
			if (col == null) { return; }
			if (col.State == null) { return; }
			if (ReadOnly) { return; }
			if (col is IConfigurationCollection) { return; }
			if (col.IsTemplate) { return; }
			if (col.IsAuditable == false) { return; }
			foreach (ITransitionType tt in ((ENCCollection)col).State.TransitionTypes) {
				ToolStripMenuItem transitionMenu = new ToolStripMenuItem(((IENNamedObject)tt).Name, null, new EventHandler(transitionDropDownMenu_Click));
				transitionMenu.Tag = tt;
				menuItems.Insert(index, transitionMenu);
				index++;
				transitionMenuItems.Add(transitionMenu);
			}
		}

		/// <summary>
		/// Hides and disables items whose transition is not allowed for the selected collection, or
		/// whose OnTransitionVisible response is false. Other items are shown, and their Enabled
		/// value comes from OnTransitionEnabled on fresh arguments. With no selection the items are
		/// left untouched.
		/// </summary>
		public void ValidateTransitionMenus(ICollection<ToolStripItem> transitionMenuItems) {
			ICollection collection = mCollectionsView.SelectedCollection;
			if (collection == null) { return; }
			foreach (ToolStripItem item in transitionMenuItems) {
				ITransitionType transition = (ITransitionType)item.Tag;
				if (((ENCCollection)collection).AllowedTransitionTypes.Contains(transition) == false) {
					item.Visible = false;
					item.Enabled = false;
				} else {
					TransitionEnabledEventArgs args = new TransitionEnabledEventArgs(collection, transition);
					((ENCTransitionType)transition).OnTransitionVisible(args);
					if (args.Response == false) {
						item.Visible = false;
						item.Enabled = false;
					} else {
						item.Visible = true;
						try {
							TransitionEnabledEventArgs args2 = new TransitionEnabledEventArgs(collection, transition);
							((ENCTransitionType)transition).OnTransitionEnabled(args2);
							item.Enabled = args2.Response;
						} catch (Exception ex) {
							ErrorReport.Show(ex, "Error Validating Transition Menus", Connection);
						}
					}
				}
			}
		}

		#endregion
	}
}
