/*
 * Exposes and drives the selection, layout and permission state of a view that combines a
 * collections tree (mCollectionsView), a section editor (mENSectionCtl) and a history view
 * (mHistoryView) inside split containers. Public visibility setters go through private *Components
 * setters, which change the layout and raise change events only on a real change, then store the
 * choice as a person parameter when SavesParameters holds. Selection changes flow through
 * ShowNodeContents and ShowNodeHistory, which decide whether the editor reloads a section set or
 * only navigates within it, and which history action to highlight. Drag and duplicate rules live
 * in GetDropEffect and CanMoveCollection, and CanDuplicateSelection reuses them by simulating a
 * Ctrl-only drag. Menu state is reset by InvalidateMenus and rebuilt by ValidateMenus, which
 * callers run in that order.
 */
using LanveTec.ENFramework;
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
    public partial class ConnectionView : UserControl, ICollectionView, ISectionView, ISectionCellView
    {
        /// <summary>
        /// Setting null clears the displayed objects; setting a connection initializes the view
        /// with no root collection and an empty path. The getter returns the stored mConnection,
        /// which is null until a connection has been set.
        /// </summary>
        public IConnection Connection
        {
            get
            {
                if (mConnection == null)
                    return null;
                else
                    return mConnection;
            }
            set
            {
                if (value == null)
                {
                    ClearObjects();
                }
                else
                {
                    Initialize(value, (ICollection)null, "");
                }

            }
        }

        /// <summary>
        /// Casts mConnection to ENCConnection, so a connection must already be set; with none,
        /// reading IsConnected throws a NullReferenceException instead of returning false.
        /// </summary>
        private bool IsConnected
        {
            get
            {
                return ((ENCConnection)mConnection).IsConnected;
            }
        }

        /// <summary>
        /// Disables the timer first, so each Start yields a single toggle of the history pane. The
        /// toggle happens only while connected, and exceptions are reported rather than escaping
        /// the timer event.
        /// </summary>
        private void mHistorySplitterTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                mHistorySplitterTimer.Enabled = false;
                if (IsConnected)
                {
                    HistoryVisible = !mShowHistory;
                }
            }
            catch (Exception ex)
            {
                ErrorReport.Show(ex, "Error Showing History", Connection);
            }
        }

        public string HelpFile
        {
            get
            {
                return mHelpFile;
            }
            set
            {
                mHelpFile = value;
            }
        }

        /// <summary>
        /// Always records the flag, but touches the panel and raises ToolBarVisibleChanged only
        /// when the panel's visibility actually differs, so repeated sets with the same value raise
        /// no event.
        /// </summary>
        private bool ShowNavigationToolbarComponents
        {
            set
            {
                mShowNavigationToolbar = value;
                if (mToolStripContainer.TopToolStripPanelVisible != value)
                {
                    mToolStripContainer.TopToolStripPanelVisible = value;
                    if (ToolBarVisibleChanged != null)
                        ToolBarVisibleChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Layout choices are persisted only when the collections view has an empty NodePathPrefix;
        /// with any prefix the visibility setters change the screen but store nothing.
        /// </summary>
        private bool SavesParameters
        {
            get
            {
                return mCollectionsView.NodePathPrefix == "";
            }
        }
        private void SetPersonParameterValue(string name, string data)
        {
            ((ENCConnection)Connection).SetPersonParameterValue(name, data);
        }
        public bool ToolBarVisible
        {
            get
            {
                return mShowNavigationToolbar;
            }
            // Stores the value under "ShowNavigationToolbar" in XmlConvert form ("true"/"false"),
            // then invalidates and revalidates the menus so toolbar-dependent items are rebuilt.
            set
            {
                ShowNavigationToolbarComponents = value;
                if (SavesParameters)
                {
                    if (mConnection != null)
                        SetPersonParameterValue("ShowNavigationToolbar", XmlConvert.ToString(value));
                }
                InvalidateMenus();
                ValidateMenus();
            }
        }
        public bool ReadOnly
        {
            get
            {
                return readOnlyCollections;
            }
            // A real change also overwrites ReadOnlyCollectionContents with the same value, so to
            // make the two flags differ, set ReadOnlyCollectionContents after ReadOnly. Setting
            // ReadOnly to its current value leaves the contents flag untouched.
            set
            {
                if (readOnlyCollections != value)
                {
                    readOnlyCollections = value;
                    readOnlyCollectionContents = value;
                    mCollectionsView.ReadOnly = value;
                }
            }
        }

        public bool ReadOnlyCollectionContents
        {
            get
            {
                return readOnlyCollectionContents;
            }
            set
            {
                readOnlyCollectionContents = value;
            }
        }


        /// <summary>
        /// Explicit interface members give ICollectionView consumers read-only access to the same
        /// two flags the public properties hold.
        /// </summary>
        bool ICollectionView.ReadOnly
        {
            get { return readOnlyCollections; }
        }

        bool ICollectionView.ReadOnlyCollectionContents
        {
            get { return readOnlyCollectionContents; }
        }

        public ICollection RootCollection
        {
            get
            {
                return mCollectionsView.Root;
            }
            // Pending section edits are saved before the root changes, but only when the editor is
            // shown and the contents are editable; otherwise the edits would be lost with the old
            // tree.
            set
            {
                if (mShowSections && !ReadOnlyCollectionContents)
                {
                    mENSectionCtl.Save();
                }

                mCollectionsView.Root = value;

                // When the root is cleared, the editor and history are forced to redisplay
                // whatever selection the tree still reports.
                if (value == null)
                {
                    ShowNodeContents(mCollectionsView.SelectedCollection, null, true);
                    ShowNodeHistory(mCollectionsView.SelectedCollection);
                }
                // Menu validation failures are reported and swallowed, so the root assignment
                // above stays in effect even if the menus cannot be rebuilt.
                try
                {
                    InvalidateMenus();
                    ValidateMenus();
                }
                catch (Exception ex)
                {
                    ErrorReport.Show(ex, "Error Validating Menus", Connection);
                }
            }
        }



        public string SelectedPath
        {
            // Builds the selection path under a throwaway "object" element and returns only the
            // first child's XML. Returns null when no connection is set.
            get
            {
                if (mConnection == null)
                    return null;
                XmlDocument xd = new XmlDocument();
                XmlElement root = xd.CreateElement("object");
                AppendSelectedPath(root, false);
                return root.FirstChild.OuterXml;
            }
            // A null value is ignored; any other value must be well-formed XML, or LoadXml throws
            // an XmlException before any navigation happens.
            set
            {
                if (value != null)
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(value);
                    ShowPath(xd.DocumentElement, true);
                }
            }
        }

        /// <summary>
        /// Keeps the rule that the history pane is shown only together with the collections pane.
        /// Showing history first reveals the collections pane and stores ShowCollections as true.
        /// </summary>
        private bool ShowHistoryComponents
        {
            set
            {
                if (value && !CollectionsVisible)
                {
                    ShowCollectionComponents = true;
                    if (SavesParameters) SetPersonParameterValue("ShowCollections", XmlConvert.ToString(value));
                }
                mShowHistory = value;
                // When history is shown, it is pointed at the current selection if that differs
                // and is not null; otherwise the collection it already has is reloaded, so the
                // list reflects recent actions.
                if (value)
                {
                    if (mHistoryView.Collection != SelectedCollection && SelectedCollection != null)
                    {
                        mHistoryView.Collection = SelectedCollection;
                    }
                    else if (mHistoryView.Collection != null)
                    {
                        mHistoryView.LoadHistory((ENCCollection)mHistoryView.Collection);
                    }
                }
                // Panel2Collapsed equal to value means the pane is in the opposite state from the
                // one requested. Only then is it toggled and OnHistoryVisibleChanged called, so
                // setting the current state again raises no event.
                if (mCollectionSplitContainer.Panel2Collapsed == value)
                {
                    mCollectionSplitContainer.Panel2Collapsed = !value;
                    OnHistoryVisibleChanged();
                }
            }
        }

        /// <summary>
        /// Reacts after the history pane is toggled: it highlights the last entry in the selected
        /// collection's Actions list, raises HistoryVisibleChanged, and then brings the tree and
        /// editor into line with the new state.
        /// </summary>
        private void OnHistoryVisibleChanged()
        {
            if (mShowHistory && SelectedCollection != null)
            {
                mHistoryView.SelectedAction = SelectedCollection.Actions[SelectedCollection.Actions.Count - 1];
            }
            if (HistoryVisibleChanged != null)
                HistoryVisibleChanged(this, EventArgs.Empty);
            // Once history is hidden, the editor may still show a section set that differs from
            // the selected collection's own, such as one opened from a history entry. In that case
            // the collection's own contents are loaded again.
            if (!HistoryVisible && mShowSections && SelectedCollection != null && mENSectionCtl.SectionSet != ((IENSectionSetHost)SelectedCollection).SectionSet)
            {
                ShowNodeContents(SelectedCollection, null);
            }
            if (HistoryVisible)
            {
                mCollectionsView.EnsureSelectedVisible();
            }
            // Menus are validated but not invalidated here, so they are rebuilt only where the
            // mAreMenusValid flag was already cleared.
            ValidateMenus();
        }
        public bool HistoryVisible
        {
            get
            {
                return mShowHistory;
            }
            // Stores the choice under "ShowHistory" only when parameters are saved and a
            // connection exists. ShowHistoryComponents may also have stored ShowCollections.
            set
            {
                ShowHistoryComponents = value;
                if (SavesParameters)
                {
                    if (mConnection != null)
                        SetPersonParameterValue("ShowHistory", XmlConvert.ToString(value));
                }
            }
        }
        private bool ShowCollectionComponents
        {
            // Hiding the collections pane also hides history, which keeps the rule that history is
            // never visible without collections. The stored ShowHistory value is the value
            // argument, which is false in this branch.
            set
            {
                if (!value && HistoryVisible)
                {
                    ShowHistoryComponents = false;
                    if (mConnection != null)
                    {
                        if (SavesParameters)
                        {
                            ((ENCConnection)mConnection).SetPersonParameterValue("ShowHistory", XmlConvert.ToString(value));
                        }
                    }
                }
                // Toggles the panel, syncs the toolbar button and raises CollectionsVisibleChanged
                // only when Panel1Collapsed differs from the request. The two panes' setters
                // cannot recurse into each other endlessly, because each one calls the other only
                // in the direction that does not call back.
                if (mSplitContainer.Panel1Collapsed == value)
                {
                    mSplitContainer.Panel1Collapsed = !value;
                    showCollectionsButton.Checked = value;
                    if (CollectionsVisibleChanged != null)
                        CollectionsVisibleChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Read from the split container rather than from a field, so it always matches what is on
        /// screen.
        /// </summary>
        public bool CollectionsVisible
        {
            get
            {
                return !mSplitContainer.Panel1Collapsed;
            }
            set
            {
                ShowCollectionComponents = value;
                if (SavesParameters)
                {
                    if (mConnection != null)
                        SetPersonParameterValue("ShowCollections", XmlConvert.ToString(value));
                }
            }
        }
        public bool SectionsVisible
        {
            get
            {
                return mShowSections;
            }
            // Stores nothing and raises no event. Hiding sections also hides the collection and
            // history toggle buttons and their separator, leaving the tree to fill the control.
            set
            {
                mShowSections = value;
                mENSectionCtl.Visible = value;
                mSplitContainer.Panel2Collapsed = !value;
                showCollectionsButton.Visible = value;
                showHistoryButton.Visible = value;
                toolStripSeparator5.Visible = value;
            }
        }
        public bool SizingGrip
        {
            get
            {
                return mStatusStrip.SizingGrip;
            }
            set
            {
                mStatusStrip.SizingGrip = value;
            }
        }

        /// <summary>
        /// Each product parameter overrides the about box default only when it is non-empty.
        /// "Product Icon" is decoded from Base64 as icon data and converted to a bitmap, and
        /// "Product Color" is parsed by SystemOptionsCtl.ColorFromString. Any failure, such as bad
        /// Base64 or a missing connection, is reported instead of thrown.
        /// </summary>
        public void ShowApplicationInfo()
        {
            try
            {
                using (AboutBoxForm aboutBox = new AboutBoxForm())
                {
                    string s = Connection.GetParameterValue("Product Name");
                    if (s != null && s.Length > 0)
                        aboutBox.ProductName = s;
                    s = Connection.GetParameterValue("Product Description");
                    if (s != null && s.Length > 0)
                        aboutBox.Description = s;
                    s = Connection.GetParameterValue("Product Icon");
                    if (s != null && s.Length > 0)
                        aboutBox.LogoPicture = new Icon(new MemoryStream(Convert.FromBase64String(s))).ToBitmap();
                    s = Connection.GetParameterValue("Product Color");
                    if (s != null && s.Length > 0)
                        aboutBox.ProductColor = SystemOptionsCtl.ColorFromString(s);
                    aboutBox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorReport.Show(ex, "Error Showing Application Information", Connection);
            }
        }

        /// <summary>
        /// Passes HelpFile to the string overload of ShowPath, so the help target is whatever that
        /// method accepts.
        /// </summary>
        public void ShowHelp()
        {
            ShowPath(this.HelpFile);
        }

        /// <summary>
        /// Opens a web address or a local file with the application Windows associates with it. For
        /// http and https addresses, a temporary .htm placeholder is written so FindExecutable can
        /// locate the handler for HTML, and the address itself is passed to that program.
        /// </summary>
        private void ShowExternalPath(string fileName)
        {
            // find the filename and parameters
            string filename, url;
            if (fileName.StartsWith("http://") || fileName.StartsWith("https://"))
            {
                url = fileName;
                filename = System.IO.Path.GetTempFileName();
                filename = System.IO.Path.ChangeExtension(filename, ".htm");
                System.IO.File.WriteAllText(filename, "<HTML> </HTML>");
            }
            else
            {
                // Local names are resolved against the executable's folder. Each leading "..\"
                // climbs one level: with the executable in C:\App\bin\Release,
                // "..\..\docs\help.chm" becomes C:\App\docs\help.chm. A bare name maps into the
                // executable's folder, and other paths are used as given.
                filename = fileName;
                string path = Application.ExecutablePath;
                path = System.IO.Path.GetDirectoryName(path);
                if (filename.StartsWith("..\\"))
                {
                    while (filename.StartsWith("..\\"))
                    {
                        path = System.IO.Path.GetDirectoryName(path);
                        filename = filename.Substring(3);
                    }
                    filename = System.IO.Path.Combine(path, filename);
                }
                else if (!filename.Contains("/") && !filename.Contains("\\"))
                {
                    filename = System.IO.Path.Combine(path, filename);
                }

                if (!System.IO.File.Exists(filename))
                {
                    throw new FileNotFoundException("the file \"" + filename + "\" does not exist", filename);
                }
                url = filename;
            }

            try
            {
                // find the executable to use
                StringBuilder executable = new StringBuilder(261);
                string parms = "";
                System.IntPtr ret = SafeNativeMethods.FindExecutable(filename, parms, executable);
                string exec = executable.ToString().Trim();
                // FindExecutable and ShellExecute both report errors as values of 32 or below. An
                // empty result is also treated as having no associated program.
                if (ret.ToInt64() <= 32L || exec.Length == 0)
                {
                    throw new FileNotFoundException("no application could be found to open \"" + filename + "\"");
                }
                // open the content
                ret = SafeNativeMethods.ShellExecute(this.Handle, "open", exec, url, parms, SW_SHOWNORMAL);
                if (ret.ToInt64() <= 32L)
                {
                    throw new InvalidOperationException(string.Format("opening file \"{0}\" failed", filename));
                }

            }
            finally
            {
                // The placeholder exists only for web addresses and is deleted even when the
                // lookup or launch throws.
                if (fileName.StartsWith("http://") || fileName.StartsWith("https://"))
                {
                    System.IO.File.Delete(filename);
                }
            }
        }

        /// <summary>
        /// The person is looked up before the try block, so a failed lookup or cast escapes this
        /// method instead of being reported. The form is disposed in finally whatever the outcome.
        /// </summary>
        public void ShowUserInfo(Key personKey)
        {
            frmUserInfo frm = new frmUserInfo();
            ENCPerson person = (ENCPerson)mConnection.People[personKey];
            try
            {
                frm.Initialize(mConnection, person);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    person.Save();
                    // The tree is relabelled only when the user name matches the home collection's
                    // name, because only then can the edit change the text a node displays.
                    if (person.UserName == person.HomeCollection.Name)
                    {
                        mCollectionsView.UpdateNodesText();
                    }
                }
            }
            catch (Exception e)
            {
                ErrorReport.Show(e, "Error Showing User Information", mConnection);
            }
            finally
            {
                frm.Dispose();
            }
        }

        /// <summary>
        /// Casts the tree's selected collection to ENCCollection, so the selection must be a
        /// non-null collection of that type.
        /// </summary>
        private void TransitionSelection(ITransitionType transitionType)
        {
            ((ENCCollection)mCollectionsView.SelectedCollection).AddTransition(transitionType);
        }

        /// <summary>
        /// Appends the object's path under a throwaway "path" element and places only the first
        /// child's XML on the clipboard as text, replacing any earlier contents.
        /// </summary>
        public static void CopyPath(IENObject obj)
        {
            XmlDocument xd = new XmlDocument();
            XmlElement root = xd.CreateElement("path");
            obj.AppendPath(root, true);
            Clipboard.Clear();
            Clipboard.SetText(root.FirstChild.OuterXml);
        }

        /// <summary>
        /// First step of a delete sequence. If the selected collection is being deleted, the editor
        /// is emptied so it stops showing doomed contents, and the collection is remembered in
        /// deletedCollection for the failure handler.
        /// </summary>
        private void mClientConnection_CollectionDeleting(object sender,
    CollectionCancelEventArgs e)
        {
            if (e.Collection == mCollectionsView.SelectedCollection)
            {
                if (mShowSections)
                {
                    mENSectionCtl.ClearContents();
                }
                deletedCollection = e.Collection;
            }
        }

        /// <summary>
        /// When the deleted collection is the tree's root, the view steps back with
        /// GoBackPermanently and forgets the remembered collection. Deleting any other collection
        /// leaves deletedCollection set.
        /// </summary>
        private void mClientConnection_CollectionDeleted(object sender,
            CollectionEventArgs e)
        {
            if (e.Collection == mCollectionsView.Root)
            {
                GoBackPermanently();
                deletedCollection = null;
            }
        }

        /// <summary>
        /// If the remembered collection fails to delete, the editor was already cleared, so the
        /// current selection's contents are shown again without a forced refresh, and the memory is
        /// cleared.
        /// </summary>
        private void mClientConnection_CollectionDeleteFailed(
            object sender,
            CollectionEventArgs e)
        {
            if (e.Collection == deletedCollection)
            {
                ShowNodeContents(mCollectionsView.SelectedObject, null, false);
                deletedCollection = null;
            }
        }

        /// <summary>
        /// Unlike DeleteSelectionTask, this does not revalidate the menus afterwards.
        /// </summary>
        public void DeleteSelection()
        {
            mCollectionsView.DeleteSelection();
        }

        public void DeleteSelectionTask()
        {
            mCollectionsView.DeleteSelectionTask();
            ValidateMenus();
        }

        /// <summary>
        /// Chooses how to copy one tree item into parent. An original is always deep-duplicated and
        /// owned by ownerKey. A non-original reference becomes a new reference with the same name
        /// when parent accepts one, and otherwise falls back to a full duplicate. The result is the
        /// reference the parent now holds.
        /// </summary>
        private static IReference DuplicateItemTask(IReference src, ICollection parent, Key ownerKey)
        {
            IReference newcol;
            ICollection curcol = src.Target;
            if (src.IsOriginal)
            {
                newcol = ((ENCCollection)parent).DuplicateCollection(curcol, ownerKey, null, false);
            }
            else
            {
                if (parent.CanAddReference(src.Target))
                {
                    newcol = ((ENCCollection)parent).AddReference(curcol, src.Name);
                }
                else
                {
                    newcol = ((ENCCollection)parent).DuplicateCollection(curcol, ownerKey, null, false);
                }
            }
            return newcol;
        }

        /// <summary>
        /// The selection is cast to IReference, so the selected object must be a reference rather
        /// than a bare collection. The copy goes into the selection's parent, is owned by the
        /// logged-in user, and is then revealed in the tree.
        /// </summary>
        public void DuplicateSelection()
        {
            IENSectionSetRoot srcObj = mCollectionsView.SelectedObject;
            ICollection parent = mCollectionsView.ParentSelectedCollection;
            IReference newRef = DuplicateItemTask((IReference)srcObj, parent, mConnection.LoggedInUserKey);
            mCollectionsView.ShowDuplicatedCollection(newRef);
            ValidateMenus();
        }

        /// <summary>
        /// Plain selection changes use a non-forced display, so the editor reloads only when the
        /// section set differs.
        /// </summary>
        private void ShowNodeContents(IENSectionSetRoot obj, string path)
        {
            ShowNodeContents(obj, path, false);
        }

        /// <summary>
        /// Puts obj into the section editor, either by loading its section set or by navigating
        /// inside the set already shown. path may be null, an ISection or an XmlElement. When
        /// sections are hidden, it only raises SelectionChanged.
        /// </summary>
        private void ShowNodeContents(IENSectionSetRoot obj, object path, bool refresh)
        {
            if (!mShowSections)
            {
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
                return;
            }
            ICollection col;
            ISectionSet mdef;
            bool readOnlyCollectionContents;
            string referencePath;

            if (obj is ENCReference)
            {
                referencePath = ((ENCReference)obj).Path;
            }
            else
            {
                referencePath = null;
            }

            // Objects that do not host a section set, and null, get no set and are always
            // read-only. Hosts are read-only when either the view or the object says so.
            if (obj == null || !(obj is IENSectionSetHost))
            {
                mdef = null;
                readOnlyCollectionContents = true;
            }
            else
            {
                mdef = ((IENSectionSetHost)obj).SectionSet;
                readOnlyCollectionContents = this.ReadOnlyCollectionContents || obj.ReadOnly;
            }

            // Only references and collections yield a collection here; inboxes and every other
            // type give null, which in turn decides whether a reference path is honoured below.
            if (obj is ENCReference)
            {
                col = ((ENCReference)obj).Target;
            }
            else if (obj is ICollection)
            {
                col = (ICollection)obj;
            }
            else if (obj is ENCInbox)
            {
                col = null;
            }
            else
            {
                col = null;
            }
            // A reload is needed on a forced refresh, for a null object, or when the object's
            // section set is not the one the editor already shows; otherwise the editor only
            // navigates.
            bool changed;
            if (refresh)
            {
                changed = true;
            }
            else if (obj == null)
            {
                changed = true;
            }
            else
            {
                changed = (mdef != mENSectionCtl.SectionSet);
            }

            if (obj == null)
            {
                mENSectionCtl.ShowContents(null, true, path, false);
            }
            else if (changed)
            {
                if (col != null)
                {
                    // a reference uses its collection as the XML root
                    if (path == null && referencePath != null)
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(referencePath);
                        mENSectionCtl.ShowContents(mdef, readOnlyCollectionContents, xd.SelectSingleNode("collection").FirstChild, refresh);
                    }
                    else
                    {
                        mENSectionCtl.ShowContents(mdef, readOnlyCollectionContents, path, refresh);
                    }
                }
                else
                {
                    mENSectionCtl.ShowContents(mdef, readOnlyCollectionContents, path, refresh);
                }
                // SelectionChanged is raised only after an actual reload. Navigation inside the
                // set already shown, and clearing for a null object, raise nothing.
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
            else
            {
                if (!(path == null))
                {
                    // Section targets go through ShowContents. Any other non-null path is cast to
                    // XmlElement, so values of other types throw an InvalidCastException.
                    if (path is ISection)
                    {
                        mENSectionCtl.ShowContents(mdef, readOnlyCollectionContents, path, refresh);
                    }
                    else
                    {
                        mENSectionCtl.ShowPath((XmlElement)path);
                    }
                }
                else
                {
                    if (referencePath != null)
                    {
                        XmlDocument xd = new XmlDocument();
                        xd.LoadXml(referencePath);
                        mENSectionCtl.ShowPath((XmlElement)xd.SelectSingleNode("collection").FirstChild);
                    }
                }
            }
        }

        /// <summary>
        /// Always hands the collection to the history view. An action is highlighted only when
        /// connected, history is shown and the collection is auditable.
        /// </summary>
        private void ShowNodeHistory(ICollection col)
        {
            mHistoryView.Collection = col;

            if (col != null && IsConnected && mShowHistory && col.IsAuditable)
            {
                if (!mShowSections)
                {
                    mHistoryView.SelectedAction = col.Actions[col.Actions.Count - 1];
                }
                else
                {
                    // If the editor shows the collection's current set, the last entry in Actions
                    // is highlighted. If it shows a set held by one of this collection's actions,
                    // that action is highlighted instead, so the history list matches the version
                    // being viewed.
                    if (mENSectionCtl.SectionSet == ((IENSectionSetHost)col).SectionSet)
                    {
                        mHistoryView.SelectedAction = col.Actions[col.Actions.Count - 1];
                    }
                    else
                    {
                        if (mENSectionCtl.SectionSet != null
                            && mENSectionCtl.SectionSet.Container is IAction
                            && ((IENSectionContainer)((IAction)mENSectionCtl.SectionSet.Container)).Collection
                            == col)
                        {
                            mHistoryView.SelectedAction = (IAction)mENSectionCtl.SectionSet.Container;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves an XML path and climbs to the owning collection: a reference gives its target,
        /// and a set, section, cell object or action gives its collection. Checks run in this
        /// order, so an object matching several interfaces takes the first match. Anything else,
        /// including null, is returned as resolved.
        /// </summary>
        private IENObject GetPathCollection(XmlElement newPath)
        {
            IENObject @object = mConnection.Resolve(newPath);
            if (@object is IReference)
            {
                return ((IReference)@object).Target;
            }
            if (@object is ISectionSet)
            {
                return ((ISectionSet)@object).Collection;
            }
            if (@object is ISection)
            {
                return ((ISection)@object).SectionSet.Collection;
            }
            if (@object is IENSectionCellObject)
            {
                return ((IENSectionCellObject)@object).SectionCell.Section.SectionSet.Collection;
            }
            if (@object is IAction)
            {
                return ((IAction)@object).Collection;
            }
            return @object;
        }

        /// <summary>
        /// Marks the menus stale and does the same for the editor's menus when it is shown. Callers
        /// follow this with ValidateMenus, as ToolBarVisible does.
        /// </summary>
        private void InvalidateMenus()
        {
            mAreMenusValid = false;
            if (mShowSections)
            {
                mENSectionCtl.InvalidateMenus();
            }
        }

        /// <summary>
        /// Scans only the direct children of the logged-in user's home collection, treating each
        /// child as a reference, for a target whose collection type is named "Offline". Nested
        /// collections are not searched.
        /// </summary>
        private bool HasOfflineCollection
        {
            get
            {
                ICollection home = mConnection.LoggedInUserHomeCollection;
                foreach (IReference defaultRef in home.Children)
                {
                    if (defaultRef.Target.CollectionType.Name == "Offline")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. A bare collection has no source
        /// parent, so it can never be moved. The source parent must allow removing the reference or
        /// original, and the drop target must accept it.
        /// </summary>
        private bool CanMoveCollection(ICollection dropCol, IReference srcReference, ICollection srcParent,
            bool srcIsReference, bool srcIsTemplate)
        {
            if (srcParent == null)
            {
                return false;
            }
            if (!IsConnected)
            {
                return false;
            }
            if (srcIsReference)
            {
                if (!srcParent.CanRemoveReference(srcReference.Target, srcIsTemplate) || !dropCol.CanMoveIn(srcReference))
                {
                    return false;
                }
            }
            else
            {
                if (!srcParent.CanRemoveOriginal(srcReference.Target, srcIsTemplate) || !dropCol.CanMoveIn(srcReference))
                {
                    return false;
                }

            }
            // Section and collection types skip the veto step. For other collections, the
            // collection type's OnMoveReferenceInEnabled handlers set e.Response, which becomes
            // the answer.
            if (srcReference.Target is ISectionType || srcReference.Target is ICollectionType)
            {
                return true;
            }
            var e = new ReferenceMoveInEnabledEventArgs(srcReference, dropCol);
            ((ENCCollectionType)srcReference.Target.CollectionType).OnMoveReferenceInEnabled(e);
            return e.Response;
        }

        /// <summary>
        /// Maps a drag of srcObj onto target to a single effect. Only the Shift, Ctrl and Alt bits
        /// of modifierKeyMask count. Ctrl alone asks for a copy or link, Shift with Ctrl asks for a
        /// link only, and every other combination, including no keys, prefers a move. Sources that
        /// are neither collections nor references throw an ArgumentException.
        /// </summary>
        private DragDropEffects GetDropEffect(IENSectionSetRoot srcObj, ICollection target, DragDropEffects defaultEffects, int modifierKeyMask)
        {
            if (target == null || !target.IsEditable)
            {
                return DragDropEffects.None;
            }
            ICollection srcCol;
            IReference srcReference;
            ICollection srcParent;
            bool srcIsRef;
            if (srcObj is ICollection)
            {
                srcCol = (ICollection)srcObj;
                srcParent = null;
                srcReference = null;
                srcIsRef = false;
            }
            else if (srcObj is IReference)
            {
                srcReference = (IReference)srcObj;
                srcCol = srcReference.Target;
                srcParent = srcReference.Container;
                srcIsRef = !srcReference.IsOriginal;
            }
            else
            {
                throw new System.ArgumentException("the source object is not a recognized type to be dropped", "srcObj");
            }
            // Example: Ctrl-dragging a non-original reference while connected gives Link if the
            // target accepts references, and None otherwise, even when a duplicate would be
            // allowed.
            if ((modifierKeyMask & (int)(ModifierKeyMask.Shift | ModifierKeyMask.Ctrl | ModifierKeyMask.Alt)) == (int)ModifierKeyMask.Ctrl)
            {
                if (srcIsRef)
                {
                    if (target.CanAddReference(srcCol) && IsConnected)
                    {
                        return DragDropEffects.Link;
                    }
                    else
                    {
                        return DragDropEffects.None;
                    }
                }
                else if (target.CanDuplicateOriginal(srcCol, srcCol.IsTemplate))
                {
                    return DragDropEffects.Copy;
                }
                else if ((!(srcCol is ISectionType)) && srcCol.IsTemplate && (target.CanAddOriginal(srcCol.CollectionType, false)))
                {
                    return DragDropEffects.Copy;
                }
                else if (target.CanAddReference(srcCol) && IsConnected)
                {
                    return DragDropEffects.Link;
                }
                else if ((!(srcCol is ISectionType)) && !srcCol.IsTemplate && (target.CanAddOriginal(srcCol.CollectionType, true)))
                {
                    return DragDropEffects.Copy;
                }
                else
                {
                    return DragDropEffects.None;
                }
            }
            else if ((modifierKeyMask & (int)(ModifierKeyMask.Shift | ModifierKeyMask.Ctrl | ModifierKeyMask.Alt)) == (int)(ModifierKeyMask.Shift | ModifierKeyMask.Ctrl))
            {
                if (target.CanAddReference(srcCol) && IsConnected)
                {
                    return DragDropEffects.Link;
                }
                else
                {
                    return DragDropEffects.None;
                }
            }
            else
            {
                if (target == srcCol)
                {
                    return DragDropEffects.None;
                }
                else if (CanMoveCollection(target, srcReference, srcParent, srcIsRef, srcCol.IsTemplate))
                {
                    return DragDropEffects.Move;
                }
                else if (target.CanAddReference(srcCol) && IsConnected)
                {
                    return DragDropEffects.Link;
                }
                else if (srcIsRef && IsConnected)
                {
                    if (target.CanAddReference(srcCol))
                    {
                        return defaultEffects;
                    }
                    else if (target.CanDuplicateOriginal(srcCol, srcCol.IsTemplate))
                    {
                        return DragDropEffects.Copy;
                    }
                    else
                    {
                        return DragDropEffects.None;
                    }
                }
                else if (target.CanDuplicateOriginal(srcCol, srcCol.IsTemplate))
                {
                    return DragDropEffects.Copy;
                }
                else if (srcCol is ISectionType)
                {
                    return DragDropEffects.None;
                }
                else if (srcCol.IsTemplate && target.CanAddOriginal(srcCol.CollectionType, false))
                {
                    return DragDropEffects.Copy;
                }
                else if (!srcCol.IsTemplate && target.CanAddOriginal(srcCol.CollectionType, true))
                {
                    return DragDropEffects.Copy;
                }
                else
                {
                    return DragDropEffects.None;
                }
            }
        }

        #region Implementation of ISectionView

        /// <summary>
        /// Always returns the embedded editor, even while a task GUI replaces it as the source of
        /// selection.
        /// </summary>
        public SectionSetView SectionSetView
        {
            get
            {
                return this.mENSectionCtl;
            }
        }

        public ICollection SelectedCollection
        {
            get
            {
                // While CurrentTaskReference is set, the task GUI's view supplies the selection.
                // The setter always writes to the tree, so a value set during a task may not be
                // the one read back.
                return (CurrentTaskReference == null) ?
                    mCollectionsView.SelectedCollection : mCurrentTaskGUI.SectionSetView.SelectedCollection;
            }
            set
            {
                mCollectionsView.SelectedCollection = value;
            }
        }

        public ISection SelectedSection
        {
            // Order of precedence: the task GUI, then null when the editor is hidden, then the
            // editor.
            get
            {
                if (mCurrentTaskGUI != null)
                    return mCurrentTaskGUI.SectionSetView.SelectedSection;
                else if (!mENSectionCtl.Visible)
                    return null;
                else
                    return mENSectionCtl.SelectedSection;
            }
            set
            {
                if (mCurrentTaskGUI != null)
                    mCurrentTaskGUI.SectionSetView.SelectedSection = value;
                else if (!mENSectionCtl.Visible)
                {
                    // With no visible view, clearing the selection with null is silently accepted,
                    // while selecting a section throws an InvalidOperationException.
                    if (value != null)
                        throw new InvalidOperationException("there is no visible view in which to select a section");
                }
                else
                    mENSectionCtl.SelectedSection = value;
            }
        }

        public IENObject SelectedObject
        {
            // Under a task GUI, a section wins over the collection. When the tree has focus, the
            // collection wins, then the tree's object if it is an IENObject. Otherwise the
            // editor's object is used, or null when the editor is hidden.
            get
            {
                if (mCurrentTaskGUI != null)
                {
                    IENObject selectedSection = this.SelectedSection;

                    if (selectedSection != null)
                        return selectedSection;

                    return this.SelectedCollection;
                }
                else if (mCollectionsView.ContainsFocus)
                {
                    if (this.SelectedCollection != null)
                        return this.SelectedCollection;

                    return (mCollectionsView.SelectedObject is IENObject) ?
                        (IENObject)mCollectionsView.SelectedObject : null;
                }
                else
                    return (!mENSectionCtl.Visible) ? null : mENSectionCtl.SelectedObject;
            }
        }
        #endregion

        /// <summary>
        /// Null while a task GUI is active, because the tree's selection is not the one being
        /// worked on.
        /// </summary>
        public IENSectionSetRoot SelectedSectionSetRoot
        {
            get
            {
                return (mCurrentTaskGUI == null) ?
                    mCollectionsView.SelectedObject : null;
            }
        }

        /// <summary>
        /// Only the newest action can be annotated. The contents must be editable and there must be
        /// more than one action. The action must have no annotation yet, must belong to the
        /// logged-in user unless that user is an admin, must not be a transition, and the
        /// collection must be validated and saved.
        /// </summary>
        public bool CanAnnotateLastChange
        {
            get
            {
                if (this.SelectedCollection == null)
                    return false;

                if (this.ReadOnlyCollectionContents)
                    return false;

                ICollection col = this.SelectedCollection;

                if (col.Actions.Count == 1)
                    return false;

                IAction action = col.Actions[col.Actions.Count - 1];

                if (action.Annotation != null && action.Annotation.Length != 0)
                    return false;

                if (action.OwnerKey != mConnection.LoggedInUserKey && !mConnection.LoggedInUserIsAdmin)
                    return false;

                if (action is ITransition)
                {
                    // Transitions cannot be annotated
                    return false;
                }
                else
                {
                    return ((ENCCollection)col).ValidatedAndSaved;
                }
            }
        }

        public bool CanDeleteSelection
        {
            get
            {
                return mCollectionsView.CanDeleteSelection;
            }
        }

        /// <summary>
        /// Simulates a Ctrl-only drop onto the selection's parent. A non-original reference
        /// qualifies only when Link results, meaning a new reference can be added. Collections and
        /// other references must yield Copy.
        /// </summary>
        public bool CanDuplicateSelection
        {
            get
            {
                if (mCollectionsView.SelectedObject == null)
                    return false;
                if ((mCollectionsView.SelectedObject is IReference) && !((IReference)mCollectionsView.SelectedObject).IsOriginal)
                {
                    return (GetDropEffect(mCollectionsView.SelectedObject, mCollectionsView.ParentSelectedCollection,
                          DragDropEffects.Copy, (int)ModifierKeyMask.Ctrl) == DragDropEffects.Link);
                }
                else
                {
                    return (mCollectionsView.SelectedObject is ICollection ||
                        mCollectionsView.SelectedObject is IReference)
                        && (GetDropEffect(mCollectionsView.SelectedObject, mCollectionsView.ParentSelectedCollection,
                        DragDropEffects.None, (int)ModifierKeyMask.Ctrl) == DragDropEffects.Copy);
                }
            }
        }

        public bool CanMoveDown
        {
            // The tree's selected object is cast to IReference, so it must be a reference once the
            // null checks pass.
            get
            {
                if (mCollectionsView.SelectedObject == null || mCollectionsView.SelectedCollection == null ||
                    mCollectionsView.ParentSelectedCollection == null)
                {
                    return false;
                }

                IReference selRef = (IReference)mCollectionsView.SelectedObject;
                // The last child cannot move down: with three children, index 2 meets 2 >= 2. The
                // container must also be editable.
                if (selRef.Container.Children.IndexOf(selRef) >= (selRef.Container.Children.Count - 1)
                    || !selRef.Container.IsEditable)
                {
                    return false;
                }
                if (selRef.Target is IConfigurationCollection)
                {
                    return true;
                }
                // Configuration collections skip the veto. Otherwise the same args, with offset
                // +1, pass first to the moved item's type and then to its container's type, and
                // whatever Response the later handler leaves is the answer.
                var e = new ReferenceMoveEnabledEventArgs(selRef, 1);
                ((ENCCollectionType)selRef.Target.CollectionType).OnMoveReferenceEnabled(e);
                ((ENCCollectionType)selRef.Container.CollectionType).OnMoveChildReferenceEnabled(e);
                return e.Response;
            }
        }

        public bool CanMoveUp
        {
            get
            {
                if (mCollectionsView.SelectedObject == null || mCollectionsView.SelectedCollection == null ||
                    mCollectionsView.ParentSelectedCollection == null)
                {
                    return false;
                }

                IReference selRef = (IReference)mCollectionsView.SelectedObject;
                // The first child, at index 0, cannot move up, and the container must be editable;
                // the veto below mirrors CanMoveDown with offset -1.
                if (selRef.Container.Children.IndexOf(selRef) == 0
                    || !selRef.Container.IsEditable)
                {
                    return false;
                }
                if (selRef.Target is IConfigurationCollection)
                {
                    return true;
                }
                var e = new ReferenceMoveEnabledEventArgs(selRef, -1);
                ((ENCCollectionType)selRef.Target.CollectionType).OnMoveReferenceEnabled(e);
                ((ENCCollectionType)selRef.Container.CollectionType).OnMoveChildReferenceEnabled(e);
                return e.Response;
            }
        }

        /// <summary>
        /// Non-original references need a connection and an editable parent. Section and collection
        /// types can always be renamed; other references decide through ENCReference.CanRename.
        /// </summary>
        public bool CanRename
        {
            get
            {
                ENCCollection col = (ENCCollection)mCollectionsView.SelectedCollection;
                if (col == null)
                {
                    return false;
                }
                if ((mCollectionsView.SelectedObject is IReference) && !((IReference)mCollectionsView.SelectedObject).IsOriginal)
                {
                    if (!IsConnected)
                    {
                        return false;
                    }
                    else if (!mCollectionsView.ParentSelectedCollection.IsEditable)
                    {
                        return false;
                    }
                    else if (col is ISectionType || col is ICollectionType)
                    {
                        return true;
                    }
                    else
                    {
                        return ((ENCReference)mCollectionsView.SelectedObject).CanRename();
                    }
                }
                // Offline, only collections whose Key is null may be renamed. Online, the
                // collection must be editable; one with no ContainerKey, or a section or
                // collection type, is renamable, and any other defers to its container reference.
                if (!IsConnected)
                {
                    return (col.Key == null);
                }
                else if (!col.IsEditable)
                {
                    return false;
                }
                else if (col.ContainerKey == null)
                {
                    return true;
                }
                else if (col is ISectionType || col is ICollectionType)
                {
                    return true;
                }
                else
                {
                    return ((ENCReference)col.Container).CanRename();
                }
            }
        }

        /// <summary>
        /// The clipboard must hold a collection, the selection must not be a configuration
        /// collection, and the selected collection must accept a reference to the clipboard
        /// collection.
        /// </summary>
        public bool CanPasteReference
        {
            get
            {
                if (SelectedCollection == null || SelectedCollection is IConfigurationCollection)
                {
                    return false;
                }
                IENObject enobj = ClipboardENObject;
                if (enobj == null || !(enobj is ICollection))
                {
                    return false;
                }
                return SelectedCollection.CanAddReference((ICollection)enobj);
            }
        }

        /// <summary>
        /// With a collection selected, the answer comes from the section editor.
        /// </summary>
        public bool CanRestoreChanges
        {
            get
            {
                if (SelectedCollection == null)
                    return false;
                return mENSectionCtl.CanRestoreChanges;
            }
        }

        /// <summary>
        /// Both menu items are hidden while a task reference is current, and also when sections are
        /// hidden, the editor cannot update sections, the view is offline or nothing is selected.
        /// Otherwise both are shown, and their enabled state comes from CanAnnotateLastChange and
        /// CanRestoreChanges.
        /// </summary>
        private void ValidateRestoreChangesMenu()
        {
            if (this.CurrentTaskReference != null)
            {
                this.mAnnotateMenu.Visible = false;
                this.mRestoreChangesMenu.Visible = false;
                return;
            }
            if (!this.mShowSections || !this.SectionSetView.CanUpdateSections || !IsConnected || this.SelectedCollection == null)
            {
                this.mAnnotateMenu.Visible = false;
                this.mRestoreChangesMenu.Visible = false;
            }
            else if (this.mShowSections && IsConnected && this.SelectedCollection != null)
            {
                this.mAnnotateMenu.Visible = true;
                this.mAnnotateMenu.Enabled = this.CanAnnotateLastChange;
                this.mRestoreChangesMenu.Visible = true;
                this.mRestoreChangesMenu.Enabled = this.CanRestoreChanges;
            }
        }
    }
}
