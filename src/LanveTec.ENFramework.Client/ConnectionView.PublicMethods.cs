using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml;
using System.Security;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Xml.Xsl;

namespace LanveTec.ENFramework.Client
{
    /// <summary>
    /// Client-side GUI control for viewing and navigating a client connection.
    /// </summary>
    public partial class ConnectionView : System.Windows.Forms.UserControl, ICollectionView, ISectionView, ISectionCellView
    {

        // Forgets a connection that failed to open, and the delegates the view added to it
        private void DropFailedConnection()
        {
            // Setting the field to null lets a later OpenCentralConnection call try again, because
            // that method does nothing while a connection is already held.
            if (mConnection != null)
                RemoveDelegates((ENCConnection)mConnection);
            mConnection = null;
        }

        // Removes delegates from the connection object
        private void RemoveDelegates(ENCConnection connection)
        {
            // All handler fields are set and cleared together, so the first one tells whether this
            // view is subscribed. A second call, or a call before AddDelegates, does nothing.
            if (mStartPostDelegate != null)
            {
                connection.Posting -= mStartPostDelegate;
                connection.Posted -= mCompletePostDelegate;
                connection.LogModesChanged -= logModesChangedDelegate;
                connection.CollectionDuplicated -= mCollectionDuplicatedDelegate;
                connection.ReferenceAdded -= mReferenceAddedDelegate;
                connection.ReferenceMoved -= referenceMovedEventHandler;
                connection.ReferenceMovedIn -= mReferenceMovedInDelegate ;
                connection.ReferenceRenamed -= mReferenceRenamedDelegate;
                connection.ActionAdded -= mActionAddedDelegate;
                connection.ActionAnnotated -= actionAnnotatedEventHandler;
                connection.CollectionDeleting -= collectionDeletingEventHandler;
                connection.CollectionDeleteFailed -= collectionDeleteFailedEventHandler;
                connection.CollectionDeleted -= collectionDeleteEventHandler;
                connection.CollectionSavedOffline -= mCollectionSavedOfflineDelegate;
                connection.CollectionRefreshed -= mCollectionRefreshedDelegate;
                connection.CollectionImportedFile -= collectionImportedFileEventHandler;
                connection.InheritsSecurityChanged -= mInheritSecurityChangedDelegate;
                connection.ChildListInvalidated -= childListInvalidatedEventHandler;
                connection.StatusStarted -= mStartStatusDelegate;
                connection.StatusEnded -= mEndStatusDelegate;
                connection.ContentChanging -= mContentChangingDelegate;
                connection.ContentCaching -= mContentCachingDelegate;
                connection.ContentChanged -= mContentChangedDelegate;
                connection.GoingOffline -= goingOfflineEventHandler;
                connection.GoneOffline -= goneOfflineEventHandler;
                connection.GoingOnline -= goingOnlineEventHandler;
                connection.GoingOnlineFailed -= goingOnlineFailedEventHandler;
                connection.GoneOnline -= goneOnlineEventHandler;
                connection.ConnectionCanceled -= connectionCanceledEventHandler;
                connection.Refreshing -= refreshingDataEventHandler;
                connection.Refreshed -= refreshedDataEventHandler;
                connection.InboxSectionAdded -= inboxSectionAddedEventHandler;
                connection.InboxSectionRemoved -= inboxSectionRemovedEventHandler;
                // Clearing the fields after unsubscribing makes a repeated call a no-op, so the
                // same handlers are never removed twice.
                mStartPostDelegate = null;
                mCompletePostDelegate = null;
                logModesChangedDelegate = null;
                mCollectionDuplicatedDelegate = null;
                mReferenceAddedDelegate = null;
                referenceMovedEventHandler = null;
                mReferenceMovedInDelegate = null;
                mReferenceRenamedDelegate = null;
                mActionAddedDelegate = null;
                actionAnnotatedEventHandler = null;
                collectionDeletingEventHandler = null;
                collectionDeleteFailedEventHandler = null;
                collectionDeleteEventHandler = null;
                mCollectionSavedOfflineDelegate = null;
                mCollectionRefreshedDelegate = null;
                collectionImportedFileEventHandler = null;
                mInheritSecurityChangedDelegate = null;
                childListInvalidatedEventHandler = null;
                mStartStatusDelegate = null;
                mEndStatusDelegate = null;
                mContentChangingDelegate = null;
                mContentCachingDelegate = null;
                mContentChangedDelegate = null;
                goingOfflineEventHandler = null;
                goneOfflineEventHandler = null;
                goingOnlineEventHandler = null;
                goingOnlineFailedEventHandler = null;
                goneOnlineEventHandler = null;
                connectionCanceledEventHandler = null;
                refreshingDataEventHandler = null;
                refreshedDataEventHandler = null;
                inboxSectionAddedEventHandler = null;
                inboxSectionRemovedEventHandler = null;
            }
        }

        /// <summary>
        /// Initializes the control for a client connection.
        /// </summary>
        /// <param name="connection">connection representing a logged-into client</param>
        /// <param name="initialRoot">the initial root collection (null to use the default)</param>
        /// <param name="nodePathPrefix">prefix to use if a specified node path is considered to be local</param>
        public void Initialize(IConnection connection, ICollection initialRoot, string nodePathPrefix)
        {
            Initialize(connection, initialRoot, "", nodePathPrefix);
        }

        /// <summary>
        /// Initializes the control for a client connection.
        /// </summary>
        /// <param name="connection">connection representing a logged-into client</param>
        /// <param name="initialRoot">the initial root collection (null to use the default)</param>
        /// <param name="startupPath">the initial path to show after displaying the root</param>
        /// <param name="nodePathPrefix">prefix to use if a specified node path is considered to be local</param>
        public void Initialize(IConnection connection, ICollection initialRoot, string startupPath, string nodePathPrefix)
        {
            if (connection == null) throw new ArgumentNullException("connection");

            mConnection = connection;
            // Handlers are attached even when the connection is not logged in yet. Setup then
            // happens only when LoggedInUserKey is set.
            AddDelegates((ENCConnection)connection);
            mCollectionsView.NodePathPrefix = nodePathPrefix;

            if (connection.LoggedInUserKey != null)
            {
                CompleteSetConnection(connection, initialRoot, startupPath);
                // A startup path takes precedence. The initial root is selected only when no path
                // is given.
                if (string.IsNullOrEmpty(startupPath) && initialRoot != null)
                    SelectedCollection = initialRoot;
                mStatusLabel.Text = "";
            } 
        }

        /// <summary>
        /// Initializes the connection by logging into a CENTRAL client connection to a URL with specified configuration.
        /// </summary>
        /// <param name="dbGuid">the DBGuid of the target database (only used if the login fails and logging occurs in and offline mode)</param>
        /// <param name="url">the URL of the CENTRAL host</param>
        /// <param name="configPath">the config path for the CENTRAL host</param>
        /// <param name="userName">the user name</param>
        /// <param name="password">the password</param>
        /// <param name="logMode">specifies what should be logged while using the connection</param>
        public void OpenCentralConnection(string dbGuid, Uri url, string configPath, string userName, string password, LogModes logMode)
        {
            OpenCentralConnection(dbGuid, url, configPath, userName, password, true, logMode);
        }

        /// <summary>
        /// Initializes the connection by logging into a CENTRAL client connection to a URL with specified configuration.
        /// </summary>
        /// <param name="dbGuid">the DBGuid of the target database (only used if the login fails and logging occurs in and offline mode)</param>
        /// <param name="url">the URL of the CENTRAL host</param>
        /// <param name="configPath">the config path for the CENTRAL host</param>
        /// <param name="userName">the user name</param>
        /// <param name="password">the password</param>
        /// <param name="useOfflineCache">may be true to use the Offline collection, if it exists; ignored in read-write mode</param>
        /// <param name="logMode">specifies what should be logged while using the connection</param>
        public void OpenCentralConnection(string dbGuid, Uri url, string configPath, string userName, string password, bool useOfflineCache, LogModes logMode)
        {
            ENCConnection conn;
            string action = "";
            try
            {
                // When a connection already exists, this call does nothing and raises no error.
                if (mConnection == null)
                {
                    this.mStatusStrip.Visible = true;
                    mStatusLabel.Text = "Connecting...";
                    mStatusStrip.Refresh();
                    action = "creating a ClientConnection object";
                    conn = new ENCConnection();
                    // The connection is stored before it is opened. If the open fails,
                    // DropFailedConnection can then find it and unhook its handlers.
                    mConnection = conn;
                    AddDelegates(conn);
                    action = "opening a client connection";
                    try
                    {
                        conn.OpenClientConnection(url, configPath, userName, password, true, useOfflineCache, logMode);
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancel is passed on as it is, with no offer to work offline.
                        throw;
                    }
                    catch (Exception exc)
                    {
                        ErrorReport.Write(exc, "Do you want to work offline?", "Connecting", mConnection);
                        // The original error is rethrown when no offline copy can serve this
                        // database and user.
                        if (!conn.CanWorkOffline(dbGuid, userName))
                        {
                            throw;
                        }
                        // In NonInteractive mode no question is asked. This is treated like a "No"
                        // answer and ends as a cancel.
                        if ((logMode & LogModes.NonInteractive) == 0 && MessageBox.Show("Sorry, an error occurred while connecting to the central database (" + exc.Message + ").\n\nDo you want to work offline?", "Connecting", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // The failed connection's handlers are removed before the offline
                            // connection is hooked up, so only one connection raises events into
                            // this view.
                            RemoveDelegates(conn);
                            conn = null;
                            conn = new ENCConnection();
                            mConnection = conn;
                            AddDelegates(conn);
                            // If the offline open also throws, the outer handlers drop this second
                            // connection as well.
                            conn.OpenOfflineConnection(dbGuid, url, configPath, userName, password, logMode);
                        }
                        else
                        {
                            throw new OperationCanceledException();
                        }
                    }
                    // After an offline open IsConnected is false, so the button offers "Connect"
                    // instead of "Work Offline".
                    if (IsConnected)
                        mWorkOfflineButton.Text = "Work Offline";
                    else
                    {
                        mWorkOfflineButton.Visible = true;
                        mWorkOfflineButton.Text = "Connect";
                    }
                    // The action text changes at each step so that a wrapped error names the step
                    // that failed.
                    action = "completing client connection setup";
                    CompleteSetConnection(mConnection, null, "");              
                    
                    this.ValidateMenus();
                }
            }
            catch (ConnectionException)
            {
                // Connection and cancel errors are passed on unchanged. Any other error is wrapped
                // with the action text below.
                DropFailedConnection();
                throw;
            }
            catch (OperationCanceledException)
            {
                DropFailedConnection();
                throw;
            }
            catch (Exception exc)
            {
                DropFailedConnection();
                throw FrameworkException.Propagate("an error occurred while " + action + ": " + exc.Message, exc);
            }
            finally
            {
                // Only the "Connecting..." text is cleared. Any status that setup or an event
                // handler wrote is left as it is.
                if (mStatusLabel.Text == "Connecting...")
                {
                    mStatusLabel.Text = "";
                }
            }
        }

        private void ShowError(Exception e, string title)
        {
            ErrorReport.Show(e, title, this.Connection);
        }

        private void StoreCurrentPath()
        {

            if (mCollectionsView.SelectedObject != null)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement pathNode = doc.CreateElement("object");
                mCollectionsView.AppendSelectedPath(pathNode, false);
                mBackHistory.Push((XmlElement)pathNode.FirstChild);
                mForwardHistory.Clear();
            }
        }
        
        /// <summary>
        /// Selects an object in the control by its text path.
        /// </summary>
        /// <param name="path">a path to the object to select, as generated by <see cref="AppendSelectedPath(XmlElement, bool)"/></param>
        /// <param name="createNewWindow">true to display a new instance of this control, false to alter the state of the current instance</param>
        public void ShowPath(string path, bool createNewWindow)
        {
            // A URL or any text that does not start with "<" is passed to ShowExternalPath. Only
            // text starting with "<" is read as an XML path.
            if (path.StartsWith("http://") || path.StartsWith("https://"))
            {
                ShowExternalPath(path);
                return;
            }

            if (path.StartsWith("<"))
            {
                if (createNewWindow)
                {
                    // The container form type is loaded by name, and its static CreateForm is
                    // called with the connection and the raw path string. The new window parses
                    // the path itself.
                    Type container = ((ENCConnection)mConnection).LoadType("ENContainer", "LanveTec.ENFramework.Client.ClientContainerForm");
                    MethodInfo method = container.GetMethod("CreateForm", BindingFlags.Public | BindingFlags.Static);
                    object[] methodParms = { Connection, path };
                    method.Invoke(null, methodParms);
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    // The resolver is turned off so that loading the path never fetches external
                    // DTDs or entities.
                    doc.XmlResolver = null;
                    doc.LoadXml(path);
                    // This call records history, so the location being left is pushed onto the
                    // back stack.
                    ShowPath(doc.DocumentElement, true);
                }
            }
            else
            {
                ShowExternalPath(path);
            }
        }

        /// <summary>
        /// Selects an object in the control by its text path.
        /// </summary>
        /// <param name="path">a path to the object to select, as generated by <see cref="AppendSelectedPath(XmlElement, bool)"/></param>
        public void ShowPath(string path)
        {
            ShowPath(path, false);
        }

        /// <summary>
        /// Selects an object in the control by its XML path.
        /// </summary>
        /// <param name="path">the path node to show</param>
        public void ShowPath(XmlElement path)
        {
            ShowPath(path, true);
        }

        /// <summary>
        /// Selects an object in the control by its XML path.
        /// </summary>
        /// <param name="path">the path node to show</param>
        /// <param name="buildPathHistory">true to build a persistent path history, false to build one that lasts until the collection tree selection changes again</param>
        public void ShowPath(XmlElement path, bool buildPathHistory)
        {
            // A null path is ignored. Any element other than "collection" throws.
            if (path == null)
            {
                return;
            }
            else if (path.LocalName == "collection")
            {
                // Pending section edits are saved before the selection moves away.
                if (mShowSections)
                    mENSectionCtl.Save();

                // Offline, only cached collections can be shown. The "home" key is always allowed.
                if (!IsConnected && path.GetAttribute("key") != "home" && !mConnection.Collections.IsCached(new Key(path.GetAttribute("key"))))
                    throw new ArgumentException("the specified path is not available offline");

                Key collectionKey;
                // "home" and "root" are symbolic keys and are resolved through the connection. Any
                // other value is parsed as a Key.
                if (path.GetAttribute("key") == "home")
                {
                    collectionKey = Connection.LoggedInUserHomeCollectionKey;
                }
                else if (path.GetAttribute("key") == "root")
                {
                    collectionKey = Connection.RootCollectionKey;
                }
                else
                {
                    collectionKey = new Key(path.GetAttribute("key"));
                    List<Key> collectionKeys = new List<Key>();
                    // Explicit keys are passed to CheckCollections with "initializeSections"
                    // before the collection is read below.
                    collectionKeys.Add(collectionKey);
                    ((ENCCollections)mConnection.Collections).CheckCollections(collectionKeys, "initializeSections");
                }
                bool historyRelevant = false;
                ENCCollection collection = (ENCCollection)mConnection.Collections[collectionKey];
                // Offline, a collection must also be mirrored, not only cached.
                if (!IsConnected && !collection.IsMirrored)
                    throw new ArgumentException("the specified path is not available offline");

                // The current location is recorded before the view changes, so going back returns
                // to it.
                if (buildPathHistory)
                    StoreCurrentPath();
                if (!browseButton.Checked)
                {
                    browseButton.Checked = true; 
                }
                // The collections view takes in the collection part of the path. It returns the
                // next, deeper node, or null when nothing is left.
                XmlElement sectionNode = mCollectionsView.ShowPath(path);
                if (sectionNode != null && sectionNode.LocalName == "transition")
                {
                    if (mHistoryView.Collection != mCollectionsView.SelectedCollection)
                    {
                        ShowNodeHistory(mCollectionsView.SelectedCollection);
                    }
                    historyRelevant = true;
                    IAction action;
                    // A transition names its action by key or by position in the Actions list. A
                    // position that is not an integer makes int.Parse throw.
                    if (sectionNode.HasAttribute("key"))
                        action = mCollectionsView.SelectedCollection.Actions[new Key(sectionNode.GetAttribute("key"))];
                    else if (sectionNode.HasAttribute("position"))
                        action = mCollectionsView.SelectedCollection.Actions[int.Parse(sectionNode.GetAttribute("position"))];
                    else
                        action = null;
                    // When the action is found, the walk moves on to the transition's child,
                    // normally a section. When it is not found, the contents are shown and the
                    // walk stops.
                    if (action != null)
                    {
                        if (mShowHistory)
                        {
                            mHistoryView.SelectedAction = action;
                            mHistoryView.ShowSelectedAction();
                        }
                        else
                        {
                            ((ENCConnection)Connection).SaveCollection(((IENSectionContainer)action).Collection);
                            ShowActionSections(action);
                        }
                        sectionNode = (XmlElement)sectionNode.FirstChild;
                    }
                    else
                    {
                        ShowNodeContents(mCollectionsView.SelectedObject, null, false);
                        sectionNode = null;
                    }
                }
                if (sectionNode != null && sectionNode.LocalName == "section")
                {
                    // A section directly under the collection opens the node contents at that
                    // section. A section under a transition is shown only when the section pane is
                    // visible.
                    if (sectionNode.ParentNode.LocalName != "transition")
                    {
                        ShowNodeContents(mCollectionsView.SelectedObject, sectionNode, false);
                        ShowNodeHistory(mCollectionsView.SelectedCollection);
                        historyRelevant = true;
                    }
                    else if (mShowSections)
                    {
                        mENSectionCtl.ShowPath(sectionNode);
                    }
                    sectionNode = null;
                }

                // When neither a transition nor a section was handled, the plain contents and
                // history of the selection are shown.
                if (!historyRelevant)
                {
                    ShowNodeContents(mCollectionsView.SelectedObject, null, false);
                    ShowNodeHistory(mCollectionsView.SelectedCollection);
                }

                InvalidateMenus();
                ValidateMenus();
                if (SelectionChanged != null)
                    SelectionChanged(this, new EventArgs());
            }
            else
            {
                throw new FrameworkException("Unrecognized path node \"" + path.LocalName + "\" in a connection view control");
            }
        }

        /// <summary>
        /// Appends an XML element representing the currently selected path in this control.
        /// </summary>
        /// <param name="container">a node that should contain the path</param>
        /// <param name="isPersistent">true if the path should be suitable for inter-session persistence, false if it can be ephemeral</param>
        /// <returns>the container is returned</returns>
        public XmlElement AppendSelectedPath(XmlElement container, bool isPersistent)
        {
            // The collection path always comes first. Below it, one deeper element is added: the
            // selected section, else the inbox, else a past action.
            XmlElement parent = mCollectionsView.AppendSelectedPath(container, isPersistent);
            if (mENSectionCtl.Visible && mENSectionCtl.SelectedSection != null)
            {
                return mENSectionCtl.SelectedObject.AppendPath(parent, isPersistent);
            }
            else if (mCollectionsView.SelectedInbox != null)
            {
                return (XmlElement)parent.AppendChild(container.OwnerDocument.CreateElement("inBox"));
            }
            else if (!this.IsConnected)
            {
                // Offline, no action is ever appended to the path.
                return parent;
            }
            else if (this.mHistoryView.SelectedAction != null && mHistoryView.SelectedAction != mCollectionsView.SelectedCollection.Actions[mCollectionsView.SelectedCollection.Actions.Count - 1])
            {
                return ((IENObject)this.mHistoryView.SelectedAction).AppendPath(parent, isPersistent);
            }
            return parent;
        }

        void collectionType_AddedCollection(object sender, CollectionAddedEventArgs e)
        {
            mCollectionsView.AddCollectionToNodes((ENCCollection)e.Container, e.Target.Container);
            mCollectionsView.ShowAddedCollection((ENCCollection)e.Container, e.Target);
        }

        /// <summary>
        /// Adds a new collection into a specified container, or at the top level if no container is given.
        /// </summary>
        /// <param name="container">the containing collection (null for the top level)</param>
        /// <param name="ownerKey">the key of the owner of the new collection</param>
        /// <param name="collectionType">a collection type</param>
        /// <param name="isTemplate">true to create a template, false to create an instance</param>
        /// <param name="newName">the name of the new collection</param>
        /// <param name="newData">the initial data of the new collection (may be null)</param>
        /// <returns>the newly-created collection</returns>
        public ICollection AddCollection(ICollection container, Key ownerKey, ICollectionType collectionType, bool isTemplate, string newName, XmlElement newData)
        {
            if (mShowSections)
                mENSectionCtl.Save();
            ICollection newCollection; 
            // The handler updates the tree from the type's CollectionAdded event. It is attached
            // only while the add runs, and the finally block detaches it even when the add throws,
            // so handlers never pile up.
            EventHandler<CollectionAddedEventArgs> addedCollection =  new EventHandler<CollectionAddedEventArgs>(collectionType_AddedCollection);
            ((ENCCollectionType)collectionType).CollectionAdded += addedCollection;
            try
            {
                if (container == null)
                    newCollection = ((ENCCollections)mConnection.Collections).Add(collectionType, isTemplate, ownerKey, newName, newData);
                else
                    newCollection = ((ENCCollection)container).AddCollection(collectionType, isTemplate, true, ownerKey, newName, newData);
            }
            finally
            {
                ((ENCCollectionType)collectionType).CollectionAdded -= addedCollection;
            }
            // Creating an "Offline" collection whose container sits directly in the home
            // collection rebuilds the offline cache through a full data refresh.
            if (newCollection.CollectionType.Name == "Offline" && newCollection.Container.Container == mConnection.LoggedInUserHomeCollection)
            {
                if ((((ENCConnection)Connection).LogModes & LogModes.NonInteractive) == 0)
                    MessageBox.Show("Please wait while data is cached offline.", "Building Offline Cache", MessageBoxButtons.OK);
                // The key is kept so that the returned collection is looked up again after the
                // refresh.
                Key newCollectionKey = newCollection.Key;
                ((ENCConnection)Connection).RefreshData(true, false);
                newCollection = Connection.Collections[newCollectionKey];
            }
            return newCollection;
        }

        /// <summary>
        /// Adds a new collection into the selected collection (or container or section container).
        /// </summary>
        /// <param name="collectionType">a collection type</param>
        /// <param name="isTemplate">true to create a template, false to create an instance</param>
        /// <returns>the newly-created collection</returns>
        public ICollection AddCollection(ICollectionType collectionType, bool isTemplate)
        {
            ICollection parent = mCollectionsView.SelectedCollection;
            return AddCollection(parent, mConnection.LoggedInUserKey, collectionType, isTemplate, "", null);
        }

        private static ICollection AddCollectionType(ICollection parentCol, Key ownerKey, XmlElement newData)
        {
            string name;
            // With no data, the name is empty and a bare "collectionTypeCollection" element serves
            // as the initial data.
            if (newData == null)
            {
                name = "";
                newData = new XmlDocument().CreateElement("collectionTypeCollection");
            }
            else
            {
                name = NonNull.NonNullString(newData.GetAttribute("name"));
            }
            ICollection newCollectionType = ((ENCCollection)parentCol).AddCollectionType(ownerKey, name, newData);
            return newCollectionType;
        }

        /// <summary>
        /// Adds a new collection type.
        /// </summary>
        /// <returns>the newly-created collection type</returns>
        public ICollection AddCollectionType()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                
                //validate input
                try
                {
                    if (mShowSections)
                    {
                        mENSectionCtl.Save();
                    }
                }
                catch (Exception ex)
                {
                    throw FrameworkException.Propagate("while saving, " + ex.Message, ex);
                }
                // The mouse is captured on the status strip while pending messages are processed.
                // The window can repaint, but clicks do not reach other controls during that time.
                mStatusStrip.Capture = true;
                Application.DoEvents();
                mStatusStrip.Capture = false;
                ICollection collection = AddCollectionType(SelectedCollection, mConnection.LoggedInUserKey, null);
                // The new type is added under its container, so the container's node is the one
                // shown.
                mCollectionsView.ShowAddedCollection(collection.Container);
                return collection;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private static ICollection AddSectionType(ICollection parentCol, Key ownerKey, XmlElement newData)
        {
            string name;
            // With no data, the name is empty and a bare "collection" element serves as the
            // initial data.
            if (newData == null)
            {
                name = "";
                newData = new XmlDocument().CreateElement("collection");
            }
            else
            {
                name = NonNull.NonNullString(newData.GetAttribute("name"));
            }
            ICollection newSectionType = ((ENCCollection)parentCol).AddSectionType(ownerKey, name, newData);
            return newSectionType;
        }

        /// <summary>
        /// Adds a new section type.
        /// </summary>
        /// <returns>the newly-created collection</returns>
        public ICollection AddSectionType()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                //validate input
                try
                {
                    if (mShowSections)
                    {
                        mENSectionCtl.Save();
                    }
                }
                catch (Exception ex)
                {
                    throw FrameworkException.Propagate("while saving, " + ex.Message, ex);
                }
                // As in AddCollectionType, mouse capture keeps clicks away while the window
                // repaints.
                mStatusStrip.Capture = true;
                Application.DoEvents();
                mStatusStrip.Capture = false;
                ICollection collection = AddSectionType(SelectedCollection, mConnection.LoggedInUserKey, null);
                mCollectionsView.ShowAddedCollection(collection.Container);
                return collection;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Selects the root collection.
        /// </summary>
        public void BrowseAll()
        {
            BrowseToCollection(mConnection.Collections[mConnection.RootCollectionKey]);
        }

        /// <summary>
        /// Selects a collection as the root collection.
        /// </summary>
        /// <param name="collection">the root collection</param>
        public void BrowseToCollection(ICollection collection)
        {
            // Browsing needs a live connection. A collection that is not viewable raises a
            // SecurityException, not an InvalidOperationException.
            if (!IsConnected)
                throw new InvalidOperationException("this command is not supported while working offline");

            if (!collection.IsViewable)
                throw new SecurityException("you do not have permission to browse all");

            try
            {
                this.Cursor = Cursors.WaitCursor;

                // The current location is recorded before the root changes, so Back can return to
                // it.
                StoreCurrentPath();
                RootCollection = collection;
                ValidateControls();
                mCollectionsView.Focus();
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Performs a specified command based on this control's selection.
        /// </summary>
        /// <param name="command">the command complement that identifies the command</param>
        public void DoCommandTask(ICommand command)
        {
            ((ENCCommand)command).OnClick(this);
        }

        /// <summary>
        /// Performs a specified subcommand for a menu item based on this control's selection.
        /// </summary>
        /// <param name="command">the command complement that uses the subcommand</param>
        /// <param name="name">the name of the subcommand</param>
        /// <param name="isEnabled">true if the menu is to be enabled, false if it's to be disabled</param>
        /// <param name="isChecked">true if the menu is to be checked, false if it's to be unchecked</param>
        /// <param name="tag">the tag for the subcommand (used to differentiate between subcommands)</param>
        public void DoSubcommandTask(ICommand command, string name, bool isEnabled, bool isChecked, object tag)
        {
            ((ENCCommand)command).OnMenuClick(this, name, isEnabled, isChecked, tag);
        }

        /// <summary>
        /// Shows the current user's home collection.
        /// </summary>
        public void GoHome()
        {
            if (!IsConnected)
                throw new InvalidOperationException("this command is not supported while working offline");

            try
            {
                this.Cursor = Cursors.WaitCursor;

                // Any open task is closed before the root is moved to the home collection.
                if (mCurrentTaskGUI != null)
                {
                    this.CurrentTaskReference = null;
                }
                StoreCurrentPath();
                RootCollection = (ENCCollection)mConnection.LoggedInUserHomeCollection;
                ValidateControls();
                mCollectionsView.Focus();
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this view maintains a history of visited paths.
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                // Offline, the history is kept but cannot be used.
                return mBackHistory.Count > 0 && IsConnected;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this view maintains a history of visited paths that occur later in time than the current selection.
        /// </summary>
        public bool CanGoForward
        {
            get
            {
                return mForwardHistory.Count > 0 && IsConnected;
            }
        }

        /// <summary>
        /// Returns to the most recently recorded path in the history.
        /// </summary>
        public void GoBack()
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // The current path is captured before ShowPath changes the selection.
                XmlDocument doc = new XmlDocument();
                XmlElement currentPath = doc.CreateElement("object");
                this.AppendSelectedPath(currentPath, false);
                XmlElement path = mBackHistory.Peek();
                // History is not rebuilt here, so ShowPath neither pushes onto the back stack nor
                // clears the forward stack.
                ShowPath(path, false);
                // The stacks change only after ShowPath succeeds. If it throws, both stacks stay
                // as they were.
                mForwardHistory.Push((XmlElement)currentPath.FirstChild);
                mBackHistory.Pop();
                ValidateControls();
                if (PathChanged != null)
                    PathChanged(this, new EventArgs());
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Empties the backward history stack and resets to the preceding navigable location.
        /// </summary>
        private void GoBackPermanently()
        {

            if (!IsConnected)
                throw new InvalidOperationException("this command is not supported while working offline");

            // Entries are popped until one can be shown. Entries that fail are dropped for good.
            // If none work, the root falls back to the home collection. The forward stack is not
            // touched.
            bool found = false;
            while (mBackHistory.Count > 0)
            {
                try
                {
                    ShowPath(mBackHistory.Pop(), false);
                    found = true;
                    break;
                }
                catch (Exception)
                {
                    continue;
                }
            }
            if (!found)
                mCollectionsView.Root = (ENCCollection)mConnection.LoggedInUserHomeCollection;
            ValidateControls();
            if (PathChanged != null)
            {
                PathChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Returns to the most recently recorded path in the forward-looking history.
        /// </summary>
        public void GoForward()
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // This mirrors GoBack. The current path is captured first, and the stacks change
                // only after a successful ShowPath.
                XmlDocument doc = new XmlDocument();
                XmlElement currentPath = doc.CreateElement("object");
                this.AppendSelectedPath(currentPath, false);
                XmlElement path = mForwardHistory.Peek();               

                ShowPath(path, false);
                mBackHistory.Push((XmlElement)currentPath.FirstChild);

                mForwardHistory.Pop();
                ValidateControls();
                if (PathChanged != null)
                    PathChanged(this, new EventArgs());
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Displays the subcollections of a specified collection.
        /// </summary>
        /// <param name="collection">the collection whose subcollections are to be displayed</param>
        public void GoToCollection(ICollection collection)
        {
            // Unlike BrowseToCollection, this does not check IsViewable or show a wait cursor.
            if (!IsConnected)
                throw new InvalidOperationException("this command is not available offline");

            StoreCurrentPath();
            RootCollection = collection;
            mCollectionsView.Focus();
        }

        IENObject ClipboardENObject
        {
            get
            {
                // Clipboard.GetText returns an empty string when the clipboard holds no text.
                string text = Clipboard.GetText();
                if (text.Length > 0 && text[0] == '<')
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    try
                    {
                        doc.LoadXml(text);
                        IENObject result = Connection.Resolve(doc.DocumentElement);
                        return result;
                    }
                    catch (XmlException)
                    {
                    }
                    catch (ResolveException)
                    {
                    }
                    catch (KeyNotFoundException)
                    {
                    }

                }
                return null;
            }
        }

        /// <summary>
        /// Pastes the contents of the Clipboard into the control, optionally generating a referenced collection for the Clipboard's contents.
        /// </summary>
        /// <param name="doReference">true to paste a reference to the Clipboard's contents, false to paste a duplicate of its contents</param>
        public void Paste(bool doReference)
        {
            string text = Clipboard.GetText();
            if (text.Length > 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                try
                {
                    doc.LoadXml(text);
                }
                catch (XmlException)
                {
                    throw new InvalidDataException("the contents of the Clipboard do not contain a collection or a section");
                }
                // XML whose root name matches the section node name is pasted as a section without
                // being resolved against the connection.
                if (mShowSections && doc.DocumentElement.Name == mENSectionCtl.SectionSet.SectionNodeName)
                {
                    mENSectionCtl.Paste();
                }
                else
                {
                    IENObject source = Connection.Resolve(doc.DocumentElement);

                    if (source is ICollection)
                    {
                        // Pending section edits are saved before the collection tree is changed.
                        if (mShowSections)
                            mENSectionCtl.Save();

                        ICollection srcCollection = (ICollection)source;
                        ICollection dstCollection = mCollectionsView.SelectedCollection;
                        // A reference points at the source collection. A duplicate is a copy owned
                        // by the logged-in user.
                        if (doReference)
                        {
                            IReference newRef = ((ENCCollection)dstCollection).AddReference(srcCollection, srcCollection.Name);
                            mCollectionsView.ShowAddedCollection(newRef);
                            this.ValidateMenus();
                        }
                        else
                        {
                            IReference newDup = ((ENCCollection)dstCollection).DuplicateCollection(srcCollection, Connection.LoggedInUserKey, null, false);
                            mCollectionsView.ShowAddedCollection(newDup);
                            this.ValidateMenus();
                        }
                    }
                    else if (mShowSections && source is ISection)
                    {
                        mENSectionCtl.Paste();
                    }
                    else
                    {
                        throw new InvalidDataException("the contents of the Clipboard do not contain a collection or a section");
                    }
                }
            }
            else
            {
                // This is raised for an empty clipboard. Unreadable or unknown content raises
                // InvalidDataException instead.
                throw new InvalidOperationException("the contents of the Clipboard do not contain any text");
            }
        }

        /// <summary>
        /// Saves the currently selected collection or section.
        /// </summary>
        /// <param name="annotateChanges">true if an action history entry is being created with captureComment promting</param>
        /// <param name="inAutosave">True if this is part of an autosave</param>
        /// <param name="canThrow">True to throw exceptions if exceptions occur while saving</param>
        public void SaveSelection(bool annotateChanges, bool inAutosave, bool canThrow)
        {
            if (mShowSections)
            {
                // PushCursor and PopCursor put back the cursor that was showing before, not the
                // default one.
                PushCursor();

                bool saveButtonSetting = mSaveButton.Enabled;
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    // The save button stays disabled while saving. Its earlier state is put back
                    // only when the save throws.
                    mSaveButton.Enabled = false;
                    try
                    {
                        if (CurrentSectionSetView == null)
                            throw new InvalidOperationException("there is no current section set view selected");
                        // Nothing is saved when the current section set has no collection.
                        if (CurrentSectionSetView.SectionSet != null && CurrentSectionSetView.SectionSet.Collection != null)
                        {
                            ICollection col = CurrentSectionSetView.SectionSet.Collection;
                            ((ENCConnection)Connection).SaveCollection(col, annotateChanges, inAutosave, canThrow);
                            ((ENCCollection)col).Relinquish();
                        }
                    }
                    catch (Exception)
                    {
                        mSaveButton.Enabled = saveButtonSetting;
                        throw;
                    }

                }
                finally
                {
                    PopCursor();
                }
            }
        }

        /// <summary>
        /// Replaces the contents of the selected collection with those from a chosen backup file.
        /// </summary>
        public void RestoreChanges()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.Title = "Restore Changes";
            openFileDialog1.DefaultExt = ".xml";
            openFileDialog1.Filter = "XML Documents (*.xml)|*.xml|All Files (*.*)|*.*";
            openFileDialog1.FileName = "Backup.xml";
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.ShowReadOnly = false;

            // Cancelling the dialog leaves the collection as it is.
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
                ((ENCCollection)SelectedCollection).RestoreChanges(openFileDialog1.FileName);
        }

        internal void RefreshCollectionDisplay(ICollection collection)
        {
            mCollectionsView.CheckTree(collection);
            this.ShowNodeHistory(mCollectionsView.SelectedCollection);
        }

        private void ValidateData()
        {
            if (mShowSections)
            {
                mENSectionCtl.Save();
            }
        }

        private void ClearTaskGUIs()
        {
            // Both controls of every task are disposed before the list is emptied.
            foreach (TaskGUI gui in mTaskGUIs)
            {
                gui.SectionSetView.Dispose();
                gui.ToolStripButton.Dispose();
            }
            mTaskGUIs.Clear();
        }

        private void ClearConnectionControls()
        {
            if (mConnection != null)
                mConnection.Log.Write(this.GetType(), "ClearConnectionControls", "ClearConnectionControls");
            
            mCollectionsView.Clear();

            mHistoryView.Clear();

            mMenuCollection = null;

            collectionComboBox.Items.Clear();

            mCurrentTaskGUI = null;
            ClearTaskGUIs();
        }

        private XmlElement oldPath;
        private Key oldRootKey;

        private void mClientConnection_RefreshingData(object sender, EventArgs e)
        {
            // This handler records the selected path and root before a data refresh. RefreshedData
            // uses them to restore the view.
            oldPath = new XmlDocument().CreateElement("path");
            mCollectionsView.AppendSelectedPath(oldPath, false);
            // With no root shown, the home collection is recorded as the root.
            if (RootCollection == null)
                oldRootKey = Connection.LoggedInUserHomeCollectionKey;
            else
                oldRootKey = RootCollection.Key;
        }

        private void mClientConnection_RefreshedData(object sender, EventArgs e)
        {
            ClearConnectionControls();
            mModeFrame.Visible = true;
            browseButton.Checked = true;

            mCollectionsView.ResetListImages();
            
            // The old root may be gone after a refresh. In that case the home collection becomes
            // the root.
            if (!mConnection.Collections.ContainsKey(oldRootKey))
                oldRootKey = mConnection.LoggedInUserHomeCollectionKey;
            mCollectionsView.SetRoot((ENCCollection)mConnection.Collections[oldRootKey]);

            try
            {
                // When no path element was recorded, nothing is selected below the root.
                XmlElement newRootPath = (XmlElement)oldPath.SelectSingleNode("*");

                if (newRootPath != null)
                    mCollectionsView.ShowPath((XmlElement)oldPath.SelectSingleNode("*"));
            }
            catch (Exception)
            {
                // Any failure while restoring the old path falls back to selecting the root.
                mCollectionsView.SelectRoot();
            }
            InvalidateMenus();
            ValidateMenus();
        }

        /// <summary>
        /// Forces a refresh of  the selected collection, identical to Refresh in the Edit menu.
        /// </summary>
        public void RefreshSelection()
        {
            ICollection collection;
            // For a selected inbox, the collection that holds the inbox is refreshed.
            if (mCollectionsView.SelectedInbox != null)
            {
                collection = ((IENSectionContainer)mCollectionsView.SelectedInbox).Collection;
            }
            else
            {
                collection = mCollectionsView.SelectedCollection;
            }
            ((ENCConnection)Connection).ValidateCollection(collection);
            // The question is asked only for unsaved changes in interactive mode. In
            // NonInteractive mode, changes are discarded without asking.
            if (!((ENCCollection)collection).Saved &&
                (((ENCConnection)Connection).LogModes & LogModes.NonInteractive) == 0 && 
                MessageBox.Show("Are you sure you want to discard changes made to " +
                ((ENCCollection)collection).Description() + "?",
                refreshCollectionMenu.Text,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.No)
                return;

            ((ENCCollection)collection).Relinquish();
            ((ENCCollection)collection).Refresh();
        }

        /// <summary>
        /// Renames the selected collection, identical to Rename in the Edit menu.
        /// </summary>
        public void RenameSelection()
        {
            ((ENCConnection)Connection).SaveCollection(this.SelectedCollection);

            if (!CollectionsVisible)
                CollectionsVisible = true;
            // Pending messages are processed so the tree is visible and laid out before the label
            // edit starts.
            Application.DoEvents();
            mCollectionsView.Focus();
            mCollectionsView.BeginEdit();
            this.ValidateMenus();
        }

        /// <summary>
        /// Shows a client form that lists open client sessions.
        /// </summary>
        public void ShowSessions()
        {
            using (frmSessionManager frm = new frmSessionManager())
            {
                ((ENCConnection)Connection).InitializeFormControlIcon(frm);
                frm.Initialize(mConnection);
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Shows a client form that provides configuration controls for the selected collection.
        /// </summary>
        public void ShowCollectionProperties()
        {
            // Pending changes are saved before the properties dialog opens.
            ICollection collection = mCollectionsView.SelectedCollection;
            ((ENCConnection)Connection).SaveCollection(collection);

            using (CollectionPropertiesForm frm = new CollectionPropertiesForm())
            {
                frm.Initialize(collection, mConnection, !ReadOnly);
                frm.ShowDialog();
            }
            // When the dialog leaves the user with no privilege on the collection, its reference
            // is removed from the container.
            if (collection.PrivilegeLevel == PrivilegeLevel.None && 
                collection.Container != null)
            {
                ((ENCConnection)mConnection).OnReferenceRemoved(collection.Container);
            }

            this.ValidateMenus();
        }

        /// <summary>
        /// Shows a client form that provides configuration controls for the selected collection type.
        /// </summary>
        public void ShowCollectionTypeConfig()
        {
            // The checks run in this order: selection type, read-only context, edit rights, then
            // the online connection.
            if (!(mCollectionsView.SelectedCollection is ICollectionType))
                throw new InvalidOperationException("the selected item in the collection tree is not a collection type");
            if (ReadOnly)
                throw new InvalidOperationException("collection types can not be configured in this context");

            ENCCollectionType ct = (ENCCollectionType)mCollectionsView.SelectedCollection;
            if (!ct.IsEditable)
                throw new InvalidOperationException("the selected collection type is not editable by the logged-in user");

            if (!IsConnected)
                throw new InvalidOperationException("collection types can not be configured while working offline");

            using (frmCollectionConfiguration frm = new frmCollectionConfiguration())
            {
                ((ENCConnection)Connection).InitializeFormControlIcon(frm);
                frm.RootContainer = ct;

                frm.Text = "Collection Type Configuration";
                frm.ShowDialog();
            }

            // Refresh events are raised on the type after the dialog closes, so open views
            // redisplay it.
            if (Connection != null)
            {
                ((ENCConnection)this.Connection).OnCollectionRefreshing(ct);
                ((ENCConnection)Connection).OnCollectionRefreshed(ct);
            }
        }

        /// <summary>
        /// Shows a client form that provides configuration controls for the selected section type.
        /// </summary>
        public void ShowSectionTypeConfig()
        {
            if (!(mCollectionsView.SelectedCollection is ISectionType))
                throw new InvalidOperationException("the selected item in the collection tree is not a collection type");

            if (!mCollectionsView.SelectedCollection.IsEditable)
                throw new InvalidOperationException("the selected section type is not editable by the logged-in user");
            if (ReadOnly)
                throw new InvalidOperationException("section types can not be configured in this context");

            if (!IsConnected)
                throw new InvalidOperationException("section types can not be configured while working offline");

            using (frmCollectionConfiguration frm = new frmCollectionConfiguration())
            {
                ((ENCConnection)Connection).InitializeFormControlIcon(frm);
                frm.RootContainer = (LanveTec.Controls.IManagedContainer)mCollectionsView.SelectedCollection;

                frm.Text = "Section Type Configuration";
                frm.ShowDialog();
            }
            // Refresh events are raised after the dialog closes, so views redisplay the section
            // type.
            if (Connection != null)
            {
                ((ENCConnection)this.Connection).OnCollectionRefreshing(this.SelectedCollection);
                ((ENCConnection)Connection).OnCollectionRefreshed(this.SelectedCollection);
            }
        }
    }
}
