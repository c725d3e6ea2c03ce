/*
 * Models a user account read from a person XML element: key, login ID, password, administrator
 * flag, home collection key and Windows-user flag. Setters that change a value clear mSaved, Save
 * sends the person only while it is unsaved, and OnSaved sets the flag again. The home collection
 * key is fetched on first need, from the offline connection or by a getData command to the server,
 * and then cached. Name, Description and IsActive all come from the home collection.
 */
using System.Xml;
using LanveTec.ENFramework.Client;

namespace LanveTec.ENFramework.Client
{
    /// <summary>
    /// Description of ENCPerson.
    /// </summary>
    public class ENCPerson : IPerson, IENNamedKeyedObject, IENKeyedObject, IENRootObject, IENNamedObject, IENObject
    {
        private ENCConnection mConnection;
        private bool mSaved;
        private Key mKey;
        private bool mIsAdmin;
        private string mLoginID;
        private bool mIsWinUser;
        private string mPassword;
        private Key mHomeCollectionKey;

        internal ENCPerson(ENCConnection connection, XmlElement rootNode)
        {
            this.mConnection = connection;
            // A person built from XML matches the stored data, so it starts out saved. Each
            // attribute is optional, and a missing one leaves its field at its default.
            this.mSaved = true;
            if (rootNode.HasAttribute("key")) this.mKey = new Key(rootNode.GetAttribute("key"));
            if (rootNode.HasAttribute("loginID")) this.mLoginID = rootNode.GetAttribute("loginID");
            if (rootNode.HasAttribute("password")) this.mPassword = rootNode.GetAttribute("password");
            if (rootNode.HasAttribute("isAdministrator")) this.mIsAdmin = ENXmlConvert.ToBoolean(rootNode.GetAttribute("isAdministrator"));
            if (rootNode.HasAttribute("homeKey")) this.mHomeCollectionKey = new Key(rootNode.GetAttribute("homeKey"));
            if (rootNode.HasAttribute("isWinUser")) this.mIsWinUser = ENXmlConvert.ToBoolean(rootNode.GetAttribute("isWinUser"));
        }

        internal string Password
        {
            // Write-only. Assigning the current value leaves the person saved; any other value
            // marks it unsaved.
            set { if (this.mPassword != value) { this.mPassword = value; this.mSaved = false; } }
        }

        public bool IsActive
        {
            // False only when the home collection has a state whose existing and new annotation
            // levels are both BeingWritten. A null state, or either level being different, gives
            // true.
            get { return (this.HomeCollection.State == null || (this.HomeCollection.State.ExistingAnnotationLevel != AnnotationLevel.BeingWritten)
                    || (this.HomeCollection.State.NewAnnotationLevel != AnnotationLevel.BeingWritten)); }
        }

        /// <summary>
        /// Builds a getData command with this person's path and an empty home child under it, so
        /// the server answers with the person's home collection.
        /// </summary>
        private XmlDocument GetHomeCollectionCommand()
        {
            XmlDocument getDataCommand = new XmlDocument();
            XmlElement getDataInvocation = XmlCommand.AppendCommand(getDataCommand, "getData");
            XmlElement currentElement = this.AppendPath(getDataInvocation);
            currentElement.AppendChild(getDataCommand.CreateElement("home"));
            getDataInvocation.SetAttribute("depth", "intialize");
            return getDataCommand;
        }

        internal Key HomeCollectionKey
        {
            get
            {
                // Fetched at most once; after a key is cached, no further offline or server lookup
                // happens.
                if (this.mHomeCollectionKey == null)
                {
                    if (!this.mConnection.IsConnected)
                        this.mHomeCollectionKey = mConnection.OfflineConnection.GetHomeCollectionKey(this.Key);
                    else
                    {
                        XmlElement resultNode = this.mConnection.DoCommands(this.GetHomeCollectionCommand());
                        XmlElement collectionNode = (XmlElement)resultNode.SelectSingleNode("getData/collection");
                        // The returned collection element is turned into a collection through the
                        // connection's Collections indexer, and its key is kept. A reply without a
                        // collection element throws FrameworkException.
                        if (collectionNode != null) this.mHomeCollectionKey = ((IENKeyedObject)((ENCCollections)this.mConnection.Collections)[collectionNode]).Key;
                        else throw new FrameworkException("the E-Notebook server command failed");
                    }
                }
                return this.mHomeCollectionKey;
            }
        }

        public ICollection HomeCollection
        {
            get { return this.mConnection.Collections[this.HomeCollectionKey]; }
        }

        public bool IsAdministrator
        {
            get { return this.mIsAdmin; }
            // Only an actual change is checked. It requires the logged-in user to be an
            // administrator, otherwise SecurityException is thrown and both the flag and the saved
            // state are left as they were.
            set
            {
                if (this.mIsAdmin != value)
                {
                    if (!this.mConnection.LoggedInUserIsAdmin) throw new System.Security.SecurityException("the currently logged in user does not have permission to assign system administrators");
                    this.mIsAdmin = value;
                    this.mSaved = false;
                }
            }
        }

        public bool IsWindowsUser
        {
            get { return this.mIsWinUser; }
        }

        public string UserName
        {
            get { return this.mLoginID; }
            set
            {
                if (this.mLoginID != value)
                {
                    this.mLoginID = value;
                    this.mSaved = false;
                }
            }
        }

        #region IENNamedKeyedObject Members
        /// <remarks>
        /// Callers must not call this property. This method is intended only for internal Framework use.
        /// </remarks>
        public string Name
        {
            get { return this.HomeCollection.Name; }
        }
        #endregion

        public void Save()
        {
            // Sends the person only when a setter has marked it unsaved; otherwise no command is
            // issued.
            if (!((IENRootObject)this).Saved) XmlCommand.Save(this);
        }

        /// <remarks>
        /// Callers must not call this property. This method is intended only for internal Framework use.
        /// </remarks>
        public IConnection Connection
        {
            get { return this.mConnection; }
        }

        #region IENRootObject Members
        bool IENRootObject.Saved
        {
            get { return this.mSaved; }
        }

        void IENRootObject.UpdateName(string newName)
        {
        }

        /// <summary>
        /// Only resets the saved flag; the result element is not read.
        /// </summary>
        public void OnSaved(XmlElement resultParent)
        {
            this.mSaved = true;
        }
        #endregion

        #region IENObject Members
        /// <remarks>
        /// Callers must not call this property. This method is intended only for internal Framework use.
        /// </remarks>
        public string Description()
        {
            return this.Name;
        }

        string IENObject.Description(DescriptionUsages flags)
        {
            return Name;
        }

        /// <remarks>
        /// Callers must not call this property. This method is intended only for internal Framework use.
        /// </remarks>
        public XmlElement AppendData(XmlElement rootNode, string depth)
        {
            // The password is written, encrypted through the connection, only for the logged-in
            // user's own record or when an administrator is logged in, and never at export depth.
            XmlElement personElement = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("person"));
            personElement.SetAttribute("key", this.mKey.ToString());
            personElement.SetAttribute("loginID", this.mLoginID);
            if (this.mConnection.LoggedInUserKey == this.mKey || this.mConnection.LoggedInUserIsAdmin)
            {
                if (depth != "export")
                    personElement.SetAttribute("password", this.mConnection.EncryptString(this.mPassword));
            }
            personElement.SetAttribute("isAdministrator", (this.mIsAdmin ? "true" : "false"));
            // Reading HomeCollectionKey here can run the offline lookup or a server command if the
            // key has not been fetched yet.
            personElement.SetAttribute("homeKey", this.HomeCollectionKey.ToString());
            return personElement;
        }

        /// <remarks>
        /// Callers must not call this property. This method is intended only for internal Framework use.
        /// </remarks>
        public XmlElement AppendPath(XmlElement rootNode)
        {
            return AppendPath(rootNode, false);
        }

        /// <remarks>
        /// Callers must not call this property. This method is intended only for internal Framework use.
        /// </remarks>
        public XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
        {
            // A person's path is just its own keyed element under rootNode; isPersistent has no
            // effect.
            XmlElement personElement = (XmlElement)rootNode.AppendChild(rootNode.OwnerDocument.CreateElement("person"));
            personElement.SetAttribute("key", this.Key.ToString());
            return personElement;
        }
        #endregion

        #region IENKeyedObject Members
        /// <remarks>
        /// Callers must not call this property. This method is intended only for internal Framework use.
        /// </remarks>
        public Key Key
        {
            get { return this.mKey; }
        }

        #endregion
    }
}
