/*
 * These are the command and event handlers of the ConnectionView control: menu and toolbar clicks,
 * tree selection, history selection, drag and drop, and XML import and export. Most handlers share
 * one shape: set the wait cursor, call a worker method, send any exception to ErrorReport.Show
 * with a title and the connection, and restore the cursor in finally, often inside an ENLogMonitor
 * using block. Selection runs in order. mCollectionsView_BeforeObjectSelected saves pending
 * section edits before the tree moves, and OnObjectSelected then shows contents and history,
 * raises SelectionChanged and rebuilds the menus. The handlers share the tree (mCollectionsView),
 * the section editor (mENSectionCtl), the mShowSections switch, collectionComboBox, and the cursor
 * bracket formed by PushCursor and PopCursor.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using System.Security.Principal;
using System.Collections.Generic;

namespace LanveTec.ENFramework.Client {
    public partial class ConnectionView : System.Windows.Forms.UserControl, ICollectionView, ISectionView, ISectionCellView {
        #region Public Methods
        /// <summary>
        /// Opens the modal admin form on this view's connection. After it closes, the connection's
        /// icon-change notification is raised whatever the dialog result was, and only if
        /// Connection is not null.
        /// </summary>
        public void ShowSystemConfiguration() {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // disposes it once the dialog returns.
            using (frmAdmin wizard = new frmAdmin()) {
                ((ENCConnection)mConnection).InitializeFormControlIcon(wizard);
                // The form icon is set before Initialize, so the form has its icon before it sees
                // the connection.
                wizard.Initialize(mConnection);
                wizard.ShowDialog();
            }

            // Uses the Connection property, whereas the lines above use mConnection. A null
            // connection skips only the notification, not the dialog.
            if (Connection != null) {
                ((ENCConnection)Connection).OnCollectionIconsChanged();
            }
        }
        #endregion

        #region mClientConnection_CollectionImportedFile

        /// <summary>
        /// Runs after a file is imported into a collection. The section controls are revalidated
        /// only when the import went into the collection now selected and the section control is
        /// visible. Imports into any other collection leave the displayed controls as they are.
        /// </summary>
        private void mClientConnection_CollectionImportedFile(object sender, CollectionEventArgs e) {
            if (SelectedCollection == e.Collection && mENSectionCtl.Visible) {
                mENSectionCtl.ValidateControls();
            }
        }

        #endregion

        #region ImportFiles

        /// <summary>
        /// Imports one or more XML files into the selected collection. The check that a collection
        /// is selected runs before the dialog opens, so with nothing selected the user never sees
        /// it.
        /// </summary>
        public void ImportFiles() {
            if (SelectedCollection == null) {
                throw new InvalidOperationException("there is no collection selected");
            }
            mImportCollectionDialog.Title = "Import";
            // Fills the name box with a wildcard pattern instead of a concrete file name.
            mImportCollectionDialog.FileName = @"*.xml";
            if (mImportCollectionDialog.ShowDialog() == DialogResult.OK) {
                try {
                    this.Cursor = Cursors.WaitCursor;
                    // Files are imported in the order the dialog returns them, all into the same
                    // collection. If one file throws, the loop stops and the exception goes to the
                    // caller, but files imported before it stay imported. The finally still
                    // restores the cursor.
                    foreach (string filename in mImportCollectionDialog.FileNames) {
                        ImportFileController.ImportFile(SelectedCollection, filename);
                    }
                }
                finally {
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region ImportRelationships

        /// <summary>
        /// Loads each chosen XML file and hands its root element to the selected collection's
        /// relationship import. The selection is cast to ENCCollectionType directly, so any other
        /// kind of selection makes the cast throw.
        /// </summary>
        public void ImportRelationships() {
            mImportCollectionDialog.Title = "Import";
            mImportCollectionDialog.FileName = @"*.xml";
            if (mImportCollectionDialog.ShowDialog() == DialogResult.OK) {
                try {
                    this.Cursor = Cursors.WaitCursor;
                    foreach (string filename in mImportCollectionDialog.FileNames) {
                        XmlDocument document = new XmlDocument();
                        // With no resolver, the document does not fetch external resources, such
                        // as a referenced DTD or external entities, while it loads.
                        document.XmlResolver = null;
                        // A malformed file makes Load throw and ends the loop. Files handled
                        // before it have already been passed to ImportRelationships.
                        document.Load(filename);
                        ((ENCCollectionType)SelectedCollection).ImportRelationships(document.DocumentElement);

                    }
                }
                finally {
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region ExportSelection

        /// <summary>
        /// Exports the collection selected in the tree to one XML file the user names. An empty
        /// selection throws before any dialog is shown.
        /// </summary>
        public void ExportSelection() {
            ICollection collection = mCollectionsView.SelectedCollection;
            if (collection == null) {
                throw new InvalidOperationException("there is no collection selected");
            }
            // The dialog title uses the collection's action-style description, not its raw name.
            mExportCollectionDialog.Title = "Export " + collection.Description(DescriptionUsages.ActionDescription);
            // Turns the collection name into the suggested file name by changing each '/', ':' and
            // '\' to '-'. For example, "Plans/Q1:Draft" becomes "Plans-Q1-Draft.xml".
            mExportCollectionDialog.FileName = collection.Name.Replace("/", "-").Replace(":", "-").Replace("\\", "-") + ".xml";

            // After OK, FileName holds the path the user picked, which may differ from the
            // suggested name, and that path goes to Export.
            if (mExportCollectionDialog.ShowDialog() == DialogResult.OK) {
                // Here the wait cursor is set before the try, but the finally still brings back
                // the default cursor whether or not Export throws.
                this.Cursor = Cursors.WaitCursor;
                try {
                    ((ENCCollection)collection).Export(mExportCollectionDialog.FileName);
                }
                finally {
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region AnnotateLastChange

        /// <summary>
        /// Records a note on the most recent change of the selected collection. The collection must
        /// be selected and auditable, otherwise InvalidOperationException is thrown. The collection
        /// type gets an annotating event before the dialog and an annotated event after it, and
        /// either event can cancel the operation or change the text. The note is then written to
        /// the last entry in the collection's Actions list.
        /// </summary>
        public void AnnotateLastChange() {
            ICollection collection = mCollectionsView.SelectedCollection;
            // These defaults (empty text, note required) go straight into the dialog for
            // configuration collections, because those skip the annotating event.
            string annotation = "";
            bool annotationRequired = true;

            if (collection == null) {
                throw new InvalidOperationException("there is no collection selected");
            }

            if (!collection.IsAuditable) {
                throw new InvalidOperationException("the contents of the currently selected collection are not auditable");
            }

            // Only collections that are not configuration collections raise the pre-dialog
            // annotating event on their collection type.
            if (!(collection is IConfigurationCollection)) {
                CollectionAnnotatingEventArgs annotatingArgs
                    = new CollectionAnnotatingEventArgs(collection, false, annotation, annotationRequired);
                ((ENCCollectionType)collection.CollectionType).OnAnnotatingCollection(annotatingArgs);
                // A cancel from the event handler becomes an OperationCanceledException that
                // reaches the caller, unlike a cancelled dialog, which returns quietly.
                if (annotatingArgs.Cancel)
                    throw new OperationCanceledException();
                // The handler may prefill the text and switch the required flag, and the dialog is
                // opened with both values.
                annotation = annotatingArgs.Annotation;
                annotationRequired = annotatingArgs.AnnotationRequired;
            }

            using (frmAnnotateChanges annotator = new frmAnnotateChanges()) {
                annotator.Initialize((ENCCollection)collection, annotationRequired, annotation, true, true);
                ((ENCConnection)Connection).InitializeFormControlIcon(annotator);

                // Closing the dialog without OK ends the method quietly. No annotated event is
                // raised and no action is annotated.
                if (annotator.ShowDialog() != DialogResult.OK) {
                    return;
                }

                // The text the user confirmed replaces whatever the annotating event supplied.
                annotation = annotator.Annotation;
            }

            // The post-dialog event receives the user's text and can still cancel (throwing
            // OperationCanceledException) or rewrite it.
            CollectionAnnotatedEventArgs annotatedArgs
                = new CollectionAnnotatedEventArgs(collection, false, annotation, annotationRequired);
            ((ENCCollectionType)collection.CollectionType).OnAnnotatedCollection(annotatedArgs);
            if (annotatedArgs.Cancel)
                throw new OperationCanceledException();
            // Whatever text the annotated event leaves is what gets written to Actions[Count - 1],
            // the newest action. With three actions, for example, that is index 2.
            annotation = annotatedArgs.Annotation;
            annotationRequired = annotatedArgs.AnnotationRequired;

            ((ENCAction)collection.Actions[collection.Actions.Count - 1]).Annotate(annotation, false);
        }
        #endregion

        #region mCollectionsView_ObjectCommandClick

        /// <summary>
        /// Runs when the tree's object command is clicked. It validates the go-up-to menus, then
        /// the general menus, then the transition items in mTransitionMenuItems. Any failure is
        /// shown in an error report and does not leave the handler.
        /// </summary>
        private void mCollectionsView_ObjectCommandClick(object sender, System.EventArgs args) {
            try {
                ValidateGoUpToMenus();
                ValidateMenus();
                ValidateTransitionMenus(mTransitionMenuItems);
            }
            catch (System.Exception e) {
                ErrorReport.Show(e, "Error Showing Collection Menu", Connection);
            }
        }
        #endregion

        #region mCollectionsView_BeforeObjectSelected

        /// <summary>
        /// Runs before the tree moves its selection. If sections are shown, the section control can
        /// update, and it holds a section set, pending edits are saved first.
        /// </summary>
        private void mCollectionsView_BeforeObjectSelected(object sender, TreeViewCancelEventArgs e) {
            PushCursor();
            try {
                this.Cursor = Cursors.WaitCursor;

                if (mShowSections && mENSectionCtl.CanUpdateSections && mENSectionCtl.SectionSet != null) {
                    // Saves only when the displayed section set belongs to the collection still
                    // selected, the one being left. That way edits are never written against a
                    // different collection.
                    if (mENSectionCtl.SectionSet.Collection == mCollectionsView.SelectedCollection) {
                        mENSectionCtl.Save();
                    }
                }
            }
            catch (Exception ex) {
                // A failed save is reported to the user and then turned into
                // OperationCanceledException. It does not set e.Cancel, so the error leaves this
                // handler as an exception.
                ErrorReport.Show(ex, "Error Saving", mConnection);
                throw new System.OperationCanceledException();
            }
            finally {
                // PopCursor runs on every path, including the thrown cancel, so it always pairs
                // with the PushCursor above.
                PopCursor();
            }
        }
        #endregion

        #region mCollectionsView_ObjectSelected

        /// <summary>
        /// Passes on only the clicked item. All the work for a new selection is in
        /// OnObjectSelected.
        /// </summary>
        private void mCollectionsView_ObjectSelected(object sender, ObjectEventArgs e) {
            OnObjectSelected(e.ClickedItem);
        }
        #endregion

        #region OnObjectSelected

        /// <summary>
        /// Updates the view for a newly selected tree item. Contents are always shown. History is
        /// shown only when a connection exists: for a reference it shows the history of the
        /// collection it targets, for a collection its own history, and for anything else it passes
        /// null.
        /// </summary>
        private void OnObjectSelected(IENSectionSetRoot clickedItem) {
            PushCursor();
            try {
                this.Cursor = Cursors.WaitCursor;

                ShowNodeContents(clickedItem, null);

                if (Connection != null) {
                    if (clickedItem is IReference) {
                        ShowNodeHistory(((IReference)clickedItem).Target);
                    }
                    else if (clickedItem is ICollection) {
                        ShowNodeHistory((ICollection)clickedItem);
                    }
                    else {
                        ShowNodeHistory(null);
                    }
                }

                // SelectionChanged is raised before the menus are rebuilt. Menus are invalidated
                // and then validated, so they are recomputed for the new item.
                OnSelectionChanged();
                InvalidateMenus();
                ValidateMenus();
            }
            finally {
                PopCursor();
            }
        }
        #endregion

        #region mCollectionsView_ObjectDragOver

        /// <summary>
        /// Decides the drag effect over a tree node. Dropped files always get Copy, whatever the
        /// target. A dragged reference or collection gets its effect from GetDropEffect. Any other
        /// data gets None.
        /// </summary>
        private void mCollectionsView_ObjectDragOver(object sender, ObjectDragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                e.Effect = DragDropEffects.Copy;
                return;
            }
            else if (e.Data.GetDataPresent(typeof(ENCReference)) || e.Data.GetDataPresent(typeof(ENCCollection))) {
                IENSectionSetRoot transferItem;

                // A reference is checked before a collection, so when both formats are present the
                // reference is the item used.
                if (e.Data.GetDataPresent(typeof(ENCReference))) {
                    transferItem = (IENSectionSetRoot)e.Data.GetData(typeof(ENCReference));
                }
                else if (e.Data.GetDataPresent(typeof(ENCCollection))) {
                    transferItem = (IENSectionSetRoot)e.Data.GetData(typeof(ENCCollection));
                }
                else {
                    transferItem = null;
                }

                ICollection target;

                // A reference drop target is replaced by the collection it points to. Any other
                // target is cast to ICollection as it is.
                if (e.DropTarget is IReference) {
                    target = ((IReference)e.DropTarget).Target;
                }
                else {
                    target = (ICollection)e.DropTarget;
                }


                // GetDropEffect also gets the allowed effects and the modifier keys, so the effect
                // can change with the keys held during the drag.
                e.Effect = GetDropEffect(transferItem, target, e.AllowedEffect, e.KeyState);
            }
            else {
                e.Effect = DragDropEffects.None;
            }
        }
        #endregion

        #region mCollectionsView_ObjectDragDrop

        /// <summary>
        /// Carries out the drop that DragOver allowed. The target is resolved as in DragOver, but a
        /// target that is neither a reference nor a collection makes this method return without
        /// acting.
        /// </summary>
        private void mCollectionsView_ObjectDragDrop(object sender, ObjectDragEventArgs e) {
            ICollection target;

            if (e.DropTarget is IReference) {
                target = ((IReference)e.DropTarget).Target;
            }
            else if (e.DropTarget is ICollection) {
                target = (ICollection)e.DropTarget;
            }
            else {
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                // Files are processed in the order given. Exceptions from loading or importing a
                // dropped file leave this handler, while the reference and collection branches
                // below report theirs through ErrorReport.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

                for (int fileIndex = 0; fileIndex < files.Length; fileIndex++) {
                    XmlDocument document = new XmlDocument();
                    // As in ImportRelationships, the XML is loaded without resolving external
                    // resources.
                    document.XmlResolver = null;
                    document.Load(files[fileIndex]);

                    // A collection-type target takes relationship data from the file. Any other
                    // collection runs the file as commands.
                    if (target is ICollectionType) {
                        ((ENCCollectionType)target).ImportRelationships(document.DocumentElement);
                    }
                    else {
                        // Each file gets a new dictionary of added objects, so nothing recorded
                        // for one file is carried to the next. The file's own directory is passed
                        // along with the root element.
                        Dictionary<string, IENObject> addedObjects = new Dictionary<string, IENObject>();
                        FileInfo fileInfo = new FileInfo(files[fileIndex]);

                        ImportFileController.DoCommands(target, document.DocumentElement, fileInfo.DirectoryName, addedObjects);
                    }
                }
            }
            else if (e.Data.GetDataPresent(typeof(ENCReference))) {
                // For a dragged reference, the effect DragOver picked (Move, Copy or Link) chooses
                // what is done. e.NewSelection carries back the item the operation returns.
                ENCReference transferItem = (ENCReference)e.Data.GetData(typeof(ENCReference));

                if (e.Effect == DragDropEffects.Move) {
                    try {
                        // Dropping a reference on the collection that already holds it (same
                        // container Key) does nothing, and NewSelection is left unset.
                        if (transferItem.Container.Key != target.Key) {
                            e.NewSelection = ((ENCCollection)target).MoveReferenceIn(transferItem);
                        }
                    }
                    catch (System.Exception exception) {
                        ErrorReport.Show(exception, "Error Moving", Connection);
                    }
                }
                else if (e.Effect == DragDropEffects.Copy) {
                    try {
                        // Pending section edits are saved before copying, so the copy starts from
                        // the saved state.
                        if (mShowSections) {
                            mENSectionCtl.Save();
                        }

                        // An original reference copies the collection it points to, with the
                        // logged-in user's key. A reference that is not an original just gets
                        // another reference to the same target under the same name.
                        if (transferItem.IsOriginal) {
                            e.NewSelection = ((ENCCollection)target).DuplicateCollection(transferItem.Target, Connection.LoggedInUserKey, null, false);
                        }
                        else {
                            e.NewSelection = ((ENCCollection)target).AddReference(transferItem.Target, transferItem.Name);
                        }

                    }
                    catch (System.Exception exception) {
                        ErrorReport.Show(exception, "Error Copying", Connection);
                    }
                }
                else if (e.Effect == DragDropEffects.Link) {
                    try {
                        // Link never copies. It always adds a reference to the dragged reference's
                        // target under that reference's name.
                        e.NewSelection = ((ENCCollection)target).AddReference(transferItem.Target, transferItem.Name);
                    }
                    catch (System.Exception exception) {
                        ErrorReport.Show(exception, "Error Creating Reference", Connection);
                    }
                }
            }
            else if (e.Data.GetDataPresent(typeof(ENCCollection))) {
                // A dragged collection, rather than a reference to one, is handled in the same
                // three ways. Copy duplicates it into the target, and Link adds a reference under
                // the collection's own name.
                ENCCollection transferItem = (ENCCollection)e.Data.GetData(typeof(ENCCollection));

                if (e.Effect == DragDropEffects.Move) {
                    try {
                        throw new System.NotSupportedException("Move into collection not implemented");
                    }
                    catch (System.Exception exception) {
                        ErrorReport.Show(exception, "Error Moving", Connection);
                    }
                }
                else if (e.Effect == DragDropEffects.Copy) {
                    try {
                        e.NewSelection = ((ENCCollection)target).DuplicateCollection(transferItem, Connection.LoggedInUserKey, null, false);
                    }
                    catch (System.Exception exception) {
                        ErrorReport.Show(exception, "Error Copying", Connection);
                    }
                }
                else if (e.Effect == DragDropEffects.Link) {
                    try {
                        e.NewSelection = ((ENCCollection)target).AddReference(transferItem, transferItem.Name);
                    }
                    catch (System.Exception exception) {
                        ErrorReport.Show(exception, "Error Creating Reference", Connection);
                    }
                }
            }
        }
        #endregion

        #region ShowActionSections

        /// <summary>
        /// Shows the sections for an action picked in the history. It does nothing when sections
        /// are hidden. The newest action shows the live section set and may be editable. Any older
        /// action shows its own section set, always read-only. The section selected now is carried
        /// over where a matching version exists.
        /// </summary>
        private void ShowActionSections(IAction action) {
            if (!mShowSections) {
                return;
            }

            ICollection collection = ((IENSectionContainer)action).Collection;
            ISection currentSection = mENSectionCtl.SelectedSection;

            // The last entry of Actions counts as the current state. Read-only mode comes from
            // either the view setting or the collection itself.
            if (action == collection.Actions[collection.Actions.Count - 1]) {
                bool readOnly = ReadOnlyCollectionContents || ((IENSectionSetRoot)collection).ReadOnly;

                if (currentSection == null) {
                    // With no current selection, or a section that has no Key (passed as it is),
                    // no mapping is needed. A keyed section is mapped to its present version with
                    // VersionSection(currentSection, null).
                    mENSectionCtl.ShowContents(((IENSectionSetHost)collection).SectionSet, readOnly, null, false);
                }
                else if (currentSection.Key == null) {
                    mENSectionCtl.ShowContents(((IENSectionSetHost)collection).SectionSet, readOnly, currentSection, false);
                }
                else {
                    mENSectionCtl.ShowContents(((IENSectionSetHost)collection).SectionSet, readOnly, ((IENSectionSetHost)collection).SectionSet.VersionSection(currentSection, null), false);
                }
            }
            else {
                if (currentSection == null) {
                    mENSectionCtl.ShowContents(((IENSectionSetHost)action).SectionSet, true, null, false);
                }
                else if (currentSection.Key == null) {
                    // In past views, no selection is carried over when nothing is selected or the
                    // section has no Key.
                    mENSectionCtl.ShowContents(((IENSectionSetHost)action).SectionSet, true, null, false);
                }
                else {
                    // A section is kept selected only if its creating version's key is not above
                    // the action's key. For example, a section created at key 12 seen from action
                    // key 10 gives 12 > 10, so nothing is selected. Seen from action key 15, it is
                    // mapped to its version as of that action.
                    if (currentSection.VersionCreated.Key.Value > action.Key.Value) {
                        mENSectionCtl.ShowContents(((IENSectionSetHost)action).SectionSet, true, null, false);
                    }
                    else {
                        mENSectionCtl.ShowContents(((IENSectionSetHost)action).SectionSet, true, ((IENSectionSetHost)collection).SectionSet.VersionSection(currentSection, action), false);
                    }
                }
            }
        }
        #endregion

        #region mHistoryView_ActionSelected

        /// <summary>
        /// Shows a history entry's sections. The early returns for hidden sections or a lost
        /// connection come before PushCursor, so they need no PopCursor.
        /// </summary>
        private void mHistoryView_ActionSelected(object sender, ActionEventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mHistoryView_ActionSelected", "Show History Item")) {
                if (!mShowSections) {
                    return;
                }

                if (!IsConnected) {
                    return;
                }

                PushCursor();
                this.Cursor = Cursors.WaitCursor;
                try {
                    // true is pushed onto mSuspendValidateNavigationStack for the whole switch and
                    // popped in finally, so the stack stays balanced even when showing the
                    // sections fails.
                    mSuspendValidateNavigationStack.Push(true);

                    // In an editable view, pending edits are saved before another version is
                    // shown, and focus is then put back on the history view.
                    if (!ReadOnly) {
                        mENSectionCtl.Save();
                        mHistoryView.Focus();
                    }

                    ShowActionSections(e.Action);
                    ValidateMenus();
                }
                catch (System.Exception ex) {
                    ErrorReport.Show(ex, "Error Displaying History", mConnection);
                }
                finally {
                    mSuspendValidateNavigationStack.Pop();
                    PopCursor();
                }
            }
        }
        #endregion

        #region mHomeButton_VisibleChanged
        private void mHomeButton_VisibleChanged(object sender, EventArgs e) {
            // Reruns the container resize handler with null sender and args. That handler reads
            // neither.
            mToolStripContainer_Resize(null, null);
        }
        #endregion

        #region mToolStripContainer_Resize
        private void mToolStripContainer_Resize(object sender, EventArgs e) {
        }
        #endregion

        #region mCollectionComboBox_SelectedIndexChanged

        /// <summary>
        /// Navigates from the collection combo. It returns at once while
        /// mInValidateCollectionComboBox is set, so selection changes made while that flag is on do
        /// not navigate. With one item or fewer it does nothing.
        /// </summary>
        private void mCollectionComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            if (mInValidateCollectionComboBox) {
                return;
            }

            try {
                if (collectionComboBox.Items.Count > 1) {
                    // When the tree's root is selected and that collection has a container, the
                    // combo item is treated as a reference and the tree jumps to its target.
                    // Otherwise the item is treated as a sibling of the current node.
                    if (mCollectionsView.IsRootSelected) {
                        ICollection container = mCollectionsView.SelectedCollection;
                        if ((container != null) && (container.ContainerKey != null)) {
                            mCollectionsView.SelectedCollection = (ENCCollection)((IReference)collectionComboBox.SelectedItem).Target;
                        }
                    }
                    else {
                        mCollectionsView.SelectSibling((IENSectionSetRoot)collectionComboBox.SelectedItem);
                    }

                }
            }
            catch (System.Exception exception) {
                ErrorReport.Show(exception, "Error Selecting Collection", mConnection);
            }
        }
        #endregion

        #region mGoHomeMenu_Click

        /// <summary>
        /// Each of these menu handlers logs the choice through ENLogMonitor and turns any failure
        /// into an error report, so nothing escapes to the menu.
        /// </summary>
        private void mGoHomeMenu_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mGoHomeMenu_Click", "Go Home Chosen from the Collection menu")) {
                try {
                    GoHome();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Going Home", mConnection);
                }
            }
        }
        #endregion

        #region mBrowseAllMenu_Click

        private void mBrowseAllMenu_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mBrowseAllMenu_Click", "Browse All Chosen from the Collection menu")) {
                try {
                    BrowseAll();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Browsing", mConnection);
                }
            }
        }
        #endregion

        #region mBrowseHereMenu_Click

        private void mBrowseHereMenu_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mBrowseHereMenu_Click", "Browse Here Chosen from the Collection menu")) {
                try {
                    BrowseToCollection(mCollectionsView.SelectedCollection);
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Browsing", mConnection);
                }
            }
        }
        #endregion

        #region mCollectionToolStrip_ItemClicked
        /// <summary>
        /// Handles only the Back and Forward buttons on this strip. Clicks on other items are
        /// ignored. Each logs under its own name and wraps the move in the push/pop wait-cursor
        /// bracket.
        /// </summary>
        private void mCollectionToolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            if (e.ClickedItem == mBackButton) {
                using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mBackButton_Click", "Back Image Button Clicked")) {
                    PushCursor();
                    this.Cursor = Cursors.WaitCursor;
                    try {
                        GoBack();
                    }
                    catch (System.Exception exception) {
                        ErrorReport.Show(exception, "Error Going Back", mConnection);
                    }
                    finally {
                        PopCursor();
                    }
                }
            }
            else if (e.ClickedItem == mForwardButton) {
                using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mForwardButton_Click", "Forward Image Button Clicked")) {
                    PushCursor();
                    this.Cursor = Cursors.WaitCursor;
                    try {
                        GoForward();
                    }
                    catch (System.Exception exception) {
                        ErrorReport.Show(exception, "Error Going Forward", mConnection);
                    }
                    finally {
                        PopCursor();
                    }
                }
            }
        }
        #endregion

        #region mGoToFirstButton_Click

        /// <summary>
        /// Navigates by changing the combo's index, which raises its SelectedIndexChanged event.
        /// With an empty combo, index 0 is out of range, and the resulting
        /// ArgumentOutOfRangeException is caught and reported.
        /// </summary>
        private void mGoToFirstButton_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mGoToFirstButton_Click", "Go To First Button Clicked")) {
                try {
                    this.Cursor = Cursors.WaitCursor;
                    collectionComboBox.SelectedIndex = 0;
                    collectionComboBox.Focus();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Going To First", mConnection);
                }
                finally {
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region mGoToLastButton_Click

        private void mGoToLastButton_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mGoToLastButton_Click", "Go To Last Button Clicked")) {
                try {
                    this.Cursor = Cursors.WaitCursor;
                    // With an empty combo, Count - 1 is -1, which clears the selection instead of
                    // throwing.
                    collectionComboBox.SelectedIndex = collectionComboBox.Items.Count - 1;
                    collectionComboBox.Focus();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Going To Last", mConnection);
                }
                finally {
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region mGoToPreviousButton_Click

        private void mGoToPreviousButton_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mGoToLastButton_Click", "Go To Last Button Clicked")) {
                try {
                    this.Cursor = Cursors.WaitCursor;
                    // At index 0 this sets -1, which clears the combo's selection instead of
                    // throwing.
                    collectionComboBox.SelectedIndex = collectionComboBox.SelectedIndex - 1;
                    collectionComboBox.Focus();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Going To Previous", mConnection);
                }
                finally {
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region mGoToNextButton_Click

        private void mGoToNextButton_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mGoToLastButton_Click", "Go To Next Button Clicked")) {
                try {
                    this.Cursor = Cursors.WaitCursor;
                    // At the last index this sets Count, which is out of range. The
                    // ArgumentOutOfRangeException is caught and shown as "Error Going To Next".
                    collectionComboBox.SelectedIndex = collectionComboBox.SelectedIndex + 1;
                    collectionComboBox.Focus();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Going To Next", mConnection);
                }
                finally {
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region newTemplateMenu_Click

        /// <summary>
        /// The clicked item's Tag holds the collection type. A ToolStripMenuItem is also a
        /// ToolStripItem, so the second test covers the other item kinds. Any other sender throws
        /// before the try and is not reported here.
        /// </summary>
        private void newTemplateMenu_Click(object sender, System.EventArgs e) {
            ENCCollectionType collectionType;

            if (sender is ToolStripMenuItem) {
                collectionType = (ENCCollectionType)((ToolStripMenuItem)sender).Tag;
            }
            else if (sender is ToolStripItem) {
                collectionType = (ENCCollectionType)((ToolStripItem)sender).Tag;
            }
            else {
                throw new FrameworkException("Unrecognized type of object in newTemplateMenu_Click");
            }

            try {
                this.Cursor = Cursors.WaitCursor;

                // Uses the same call as newCollectionMenu_Click, but passes true instead of false.
                AddCollection((ICollectionType)collectionType, true);
            }
            catch (System.Exception exception) {
                ErrorReport.Show(exception, "Error Creating " + collectionType.Name + " Template", mConnection);
            }
            finally {
                this.Cursor = Cursors.Default;
            }
        }
        #endregion

        #region newCustomTemplateMenu_Click

        /// <summary>
        /// Here the Tag holds an existing collection. It is duplicated into the collection selected
        /// in the tree with the logged-in user's key, and the new reference is then shown and the
        /// menus revalidated.
        /// </summary>
        private void newCustomTemplateMenu_Click(object sender, System.EventArgs e) {
            ENCCollection collectionTemplate;

            if (sender is ToolStripMenuItem) {
                collectionTemplate = (ENCCollection)((ToolStripMenuItem)sender).Tag;
            }
            else if (sender is ToolStripItem) {
                collectionTemplate = (ENCCollection)((ToolStripItem)sender).Tag;
            }
            else {
                throw new FrameworkException("Unrecognized type of object in newCustomTemplateMenu_Click");
            }

            try {
                this.Cursor = Cursors.WaitCursor;

                IReference reference =
                    ((ENCCollection)mCollectionsView.SelectedCollection).DuplicateCollection(collectionTemplate, Connection.LoggedInUserKey, null, false);

                mCollectionsView.ShowAddedCollection(reference);
                ValidateMenus();
            }
            catch (System.Exception exception) {
                ErrorReport.Show(exception, "Error Creating " + collectionTemplate.Name, mConnection);
            }
            finally {
                this.Cursor = Cursors.Default;
            }
        }
        #endregion

        #region goUpToMenuItem_Click

        /// <summary>
        /// The menu item's Tag is the collection to go to. The item's ToString is added to the log
        /// text.
        /// </summary>
        private void goUpToMenuItem_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mGoUpToMenuItem_Click", "Go Up To Collection Chosen: " + sender.ToString())) {
                try {
                    GoToCollection((ENCCollection)((ToolStripItem)sender).Tag);
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Going to Collection", mConnection);
                }
            }
        }
        #endregion

        #region newCollectionMenu_Click

        private void newCollectionMenu_Click(object sender, System.EventArgs e) {
            ENCCollectionType collectionType;

            if (sender is ToolStripMenuItem) {
                collectionType = (ENCCollectionType)((ToolStripMenuItem)sender).Tag;
            }
            else if (sender is ToolStripItem) {
                collectionType = (ENCCollectionType)((ToolStripItem)sender).Tag;
            }
            else {
                throw new ArgumentException("Unrecognized type of object in newCollectionMenu_Click");
            }

            try {
                this.Cursor = Cursors.WaitCursor;

                AddCollection((ICollectionType)collectionType, false);
            }
            catch (System.Exception exception) {
                ErrorReport.Show(exception, "Error Creating " + collectionType.Name, mConnection);
            }
            finally {
                this.Cursor = Cursors.Default;
            }
        }
        #endregion

        #region transitionMenu_Click

        /// <summary>
        /// The transition type comes from the item's Tag. This handler requires a
        /// ToolStripMenuItem, while the drop-down variant below accepts any ToolStripItem.
        /// </summary>
        private void transitionMenu_Click(object sender, System.EventArgs e) {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "transitionMenu_Click", "Transition Chosen: " + menuItem.Text)) {
                try {
                    TransitionSelection(((ITransitionType)menuItem.Tag));
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Performing Transition", mConnection);
                }
            }
        }

        private void transitionDropDownMenu_Click(object sender, System.EventArgs e) {
            ToolStripItem menuItem = (ToolStripItem)sender;
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "transitionDropDownMenu_Click", "Transition Chosen: " + menuItem.Text)) {
                try {
                    TransitionSelection(((ITransitionType)menuItem.Tag));
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Performing Transition", mConnection);
                }
            }
        }
        #endregion

        #region CommandMenuItem_Click

        /// <summary>
        /// The command object is taken from the item's Tag. The item's text is used as the title of
        /// any error report, and no log monitor is opened.
        /// </summary>
        private void CommandMenuItem_Click(object sender, System.EventArgs e) {
            ToolStripItem menuItem = (ToolStripItem)sender;
            ICommand command = (ICommand)menuItem.Tag;
            try {
                DoCommandTask(command);
            }
            catch (System.Exception exception) {
                ErrorReport.Show(exception, menuItem.Text, mConnection);
            }
        }
        #endregion

        #region mGoUpButton_Click

        /// <summary>
        /// Clears any current task reference and records the current path when the root is
        /// selected. It then moves the tree to the parent, focuses the combo, and recomputes the
        /// menus.
        /// </summary>
        private void mGoUpButton_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mGoUpButton_Click", "Go Up Button Clicked")) {
                try {
                    if (CurrentTaskReference != null) {
                        CurrentTaskReference = null;
                    }

                    if (mCollectionsView.IsRootSelected) {
                        StoreCurrentPath();
                    }
                    mCollectionsView.SelectParent();
                    collectionComboBox.Focus();
                    InvalidateMenus();
                    ValidateMenus();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Going Up", mConnection);
                }
            }
        }
        #endregion

        #region mNewCollectionTypeMenu_Click

        private void mNewCollectionTypeMenu_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mNewCollectionTypeMenu_Click", "New Collection Type Menu Clicked")) {
                try {
                    this.Cursor = Cursors.WaitCursor;

                    AddCollectionType();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Creating Collection Type", mConnection);
                }
                finally {
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region mNewSectionTypeMenu_Click

        private void mNewSectionTypeMenu_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mNewSectionTypeMenu_Click", "New Section Type Menu Clicked")) {
                try {
                    AddSectionType();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Creating Section Type", mConnection);
                }
            }
        }
        #endregion

        #region mRefreshMenu_Click

        /// <summary>
        /// Reloads the connection's data, with the wait cursor shown for the whole refresh.
        /// </summary>
        private void mRefreshMenu_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mRefreshMenu_Click", "Refresh Menu Clicked")) {
                this.Cursor = Cursors.WaitCursor;

                try {
                    ((ENCConnection)Connection).RefreshData(false, false);
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Refreshing", mConnection);
                }
                finally {
                    this.Cursor = Cursors.Default;
                }
            }
        }
        #endregion

        #region mSystemConfigurationMenu_Click

        private void mSystemConfigurationMenu_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mSystemConfigurationMenu_Click", "System Configuration Menu Item Chosen")) {
                try {
                    ShowSystemConfiguration();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Showing System Configuration", mConnection);
                }
            }
        }
        #endregion

        #region mCollectionTypeConfigurationMenu_Click
        private void mCollectionTypeConfigurationMenu_Click(object sender, System.EventArgs e) {
            try {
                ShowCollectionTypeConfig();
            }
            catch (System.Exception exception) {
                ErrorReport.Show(exception, "Error Showing Collection Type Configuration", mConnection);
            }
        }
        #endregion

        #region mSectionTypeConfigurationMenu_Click

        private void mSectionTypeConfigurationMenu_Click(object sender, System.EventArgs e) {
            try {
                ShowSectionTypeConfig();
            }
            catch (System.Exception exception) {
                ErrorReport.Show(exception, "Error Showing Section Type Configuration", mConnection);
            }
        }
        #endregion

        #region mSessionManagerMenu_Click

        private void mSessionManagerMenu_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mSessionManagerMenu_Click", "Session Manager Chosen")) {
                try {
                    ShowSessions();
                }
                catch (System.Exception exception) {
                    ErrorReport.Show(exception, "Error Managing Sessions", mConnection);
                }
            }
        }
        #endregion

        #region mUserInfoMenu_Click

        /// <summary>
        /// Shows user info for the owner of the collection selected in the tree.
        /// </summary>
        private void mUserInfoMenu_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mUserInfoMenu_Click", "User Info Chosen from the Collection Menu")) {
                ShowUserInfo(mCollectionsView.SelectedCollection.OwnerKey);
            }
        }
        #endregion

        #region mUserInfoMenu1_Click

        /// <summary>
        /// This variant always shows the logged-in user, whatever is selected.
        /// </summary>
        private void mUserInfoMenu1_Click(object sender, System.EventArgs e) {
            using (ENLogMonitor monitor = new ENLogMonitor(mConnection.Log, this, "mUserInfoMenu1_Click", "User Info Chosen from the Collections Menu")) {
                ShowUserInfo(mConnection.LoggedInUserKey);
            }
        }
        #endregion

        /// <summary>
        /// Runs after any selection change. It does nothing without an open connection. Otherwise
        /// it invalidates the menus, revalidates the restore-changes menu, and raises
        /// SelectionChanged to any subscribers.
        /// </summary>
        internal void OnSelectionChanged() {
            if (Connection == null || !((ENCConnection)Connection).IsOpen) {
                return;
            }

            InvalidateMenus();
            ValidateRestoreChangesMenu();

            if (SelectionChanged != null) {
                SelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// A selection change in the section control goes through the same path as a tree selection
        /// change, and errors are shown instead of thrown.
        /// </summary>
        private void mENSectionCtl_SelectionChanged(object sender, EventArgs e) {
            try {
                OnSelectionChanged();
            }
            catch (System.Exception exception) {
                ErrorReport.Show(exception, "Section Control Selection Changed Error", Connection);
            }
        }

    }
}
