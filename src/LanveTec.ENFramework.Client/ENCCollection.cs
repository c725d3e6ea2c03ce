/*
 * Client-side model of one server-held collection, together with its cached children, parents,
 * version history, privileges, section set, inbox, notes and edit lock. Attributes are parsed from
 * XML elements by SetInitialData and SetData, and missing pieces are loaded lazily. Online, they
 * come from XML command documents sent through Connection.DoCommands; offline, they come from the
 * offline connection. Changing operations (add, duplicate, move, remove, rename, save) build a
 * command document, run it, then update the cached child list and mirror the change offline when
 * mirroring applies. They raise cancellable collection-type events before the change and
 * notification events after it. Editing calls Grab first, and a save may end with a release
 * command; Refresh drops every cache, and counts of -1 mean not yet known.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Most state here is a lazily filled cache: a null field or a count of -1 means the value has
	/// not been loaded, and the matching getter fetches it on first use. Online it fetches from the
	/// server; offline it fetches from the offline connection or falls back to an empty or zero
	/// value.
	/// </summary>
	public class ENCCollection : ENNamedObject, ICollection, IENNamedKeyedObject, IENKeyedObject, IENSectionContainer, IENSectionSetHost, IENContainer, IENSectionSetRoot, IFormToolHost, IENRootObject, IENNamedObject, IENObject, IENCSectionContainer, IDisposable
	{
		/// <summary>
		/// Tracks the edit lock of the owning collection. mIsGrabbed is true once this session
		/// holds the lock. The owner and session keys come from server XML, where an empty value or
		/// the number 0 is stored as null, meaning no holder.
		/// </summary>
		private class ENCCollectionLock
		{
			private ENCCollection collection;

			private bool mIsGrabbed;

			private Key mLockOwnerKey;

			/// <summary>
			/// Set by CheckAttributes so that reading LockOwnerKey triggers at most one fetch until
			/// Refresh clears it again.
			/// </summary>
			private bool mLockOwnerKeyChecked;

			private Key mLockSessionKey;

			internal ENCCollectionLock(ENCCollection collection)
			{
				this.collection = collection;
				this.mIsGrabbed = false;
				this.mLockOwnerKey = null;
				this.mLockSessionKey = null;
				this.mLockOwnerKeyChecked = false;
			}

			/// <summary>
			/// Reads the optional lock attributes of the collection's initial XML; absent
			/// attributes leave both keys null as set by the constructor, and the grabbed flag is
			/// never changed here.
			/// </summary>
			internal void SetInitialData(XmlElement contents)
			{
				if (contents.HasAttribute("lockOwnerKey"))
					this.SetLockOwnerKey(contents.GetAttribute("lockOwnerKey"));

				if (contents.HasAttribute("lockSessionKey"))
					this.SetLockSessionKey(contents.GetAttribute("lockSessionKey"));
			}

			private ENCConnection Connection
                {
				get
                {
					return this.collection.Connection;
                }
            }

			/// <summary>
			/// Offline this is always true, so CheckDisplayData never asks for lock data. Online it
			/// is true only once an owner key is held, so a collection with no recorded owner keeps
			/// reporting false and each CheckDisplayData call appends the lockInfo request again.
			/// </summary>
			internal bool IsLockOwnerKeyChecked
            {
				get
                {
					if (this.Connection.IsConnected)
						return (this.mLockOwnerKey != null);
					else
						return true;
                }
            }

			/// <summary>
			/// Adds a getData request at depth lockInfo addressed to the collection.
			/// CheckDisplayData reads the collection element of its reply and hands it to
			/// SetLockOwnerKey(XmlElement).
			/// </summary>
			internal void AppendGetLockOwnerKeyCommand(XmlDocument doc)
            {
				XmlElement getCommand = XmlCommand.AppendCommand(doc, "getData");
				getCommand.SetAttribute("depth", "lockInfo");

				this.collection.AppendPath(getCommand);
            }

			/// <summary>
			/// Overwrites both keys from a lockInfo reply; a missing attribute yields an empty
			/// string and so a null key. When the reply's session key equals the current session's
			/// key, this session already holds the lock and is marked grabbed.
			/// </summary>
			internal void SetLockOwnerKey(XmlElement resultElement)
            {
				this.SetLockOwnerKey(resultElement.GetAttribute("lockOwnerKey"));
				this.SetLockSessionKey(resultElement.GetAttribute("lockSessionKey"));

				if (this.mLockSessionKey == this.Connection.Session.Key)
					this.mIsGrabbed = true;
            }

			/// <summary>
			/// Asks the server, through CheckAttributes, only on the first read; later reads return
			/// the cached key, even when it is null.
			/// </summary>
			internal Key LockOwnerKey
            {
				get
                {
					if (!mLockOwnerKeyChecked)
						this.CheckAttributes();

					return this.mLockOwnerKey;
                }
            }

			/// <summary>
			/// Parses a lock key string. For example, "17" becomes Key(17), while null, "" and "0"
			/// all become null. A non-numeric string makes int.Parse throw a FormatException.
			/// </summary>
			internal void SetLockOwnerKey(string lockOwnerKeyString)
            {
				if (lockOwnerKeyString == null || lockOwnerKeyString.Length == 0 || int.Parse(lockOwnerKeyString) == 0)
					this.mLockOwnerKey = null;
				else
					this.mLockOwnerKey = new Key(int.Parse(lockOwnerKeyString));
            }

			internal void SetLockSessionKey(string lockSessionKeyString)
            {
				if (lockSessionKeyString == null || lockSessionKeyString.Length == 0 || int.Parse(lockSessionKeyString) == 0)
					this.mLockSessionKey = null;
				else
					this.mLockSessionKey = new Key(int.Parse(lockSessionKeyString));
            }

			/// <summary>
			/// Triggers CheckAttributes whenever the owner key is still null, not just on the first
			/// read, then returns whatever session key is cached.
			/// </summary>
			internal Key LockSessionKey
            {
				get
                {
					if (this.mLockOwnerKey == null)
						this.CheckAttributes();

					return this.mLockSessionKey;
                }
            }

			/// <summary>
			/// Offline there is no lock data, so both keys are cleared. Online, the collection's
			/// CheckDisplayData fetches the missing display data, including the lock reply, while
			/// IsLockOwnerKeyChecked is false. Either way, the checked flag is then set.
			/// </summary>
			private void CheckAttributes()
            {
				if (!this.Connection.IsConnected)
                {
					this.mLockOwnerKey = null;
					this.mLockSessionKey = null;
                }
				else
					this.collection.CheckDisplayData();

				this.mLockOwnerKeyChecked = true;
            }

			/// <summary>
			/// Applies lock attributes from cached data, filling only keys that are still null, so
			/// a known owner or session is not overwritten. A newly filled session key that matches
			/// the current session marks the lock grabbed.
			/// </summary>
			internal void SetData(string format, XmlElement rootNode)
            {
				if (this.mLockOwnerKey == null && rootNode.HasAttribute("lockOwnerKey"))
					this.SetLockOwnerKey(rootNode.GetAttribute("lockOwnerKey"));

				if (this.mLockSessionKey == null && rootNode.HasAttribute("lockSessionKey"))
				{
					this.SetLockSessionKey(rootNode.GetAttribute("lockSessionKey"));

					if (this.mLockSessionKey == this.Connection.Session.Key)
						this.mIsGrabbed = true;
				}
			}

			internal bool IsGrabbed
            {
				get
                {
					return this.mIsGrabbed;
                }
            }

			/// <summary>
			/// Builds the grab request document. When a session key is given, a close command for
			/// that session is placed before the grab in the same document. The grab carries the
			/// number of actions this client currently holds and the collection's object node.
			/// </summary>
			private XmlDocument GrabCommand(Key endSessionKey)
            {
				XmlDocument doc = new XmlDocument();

				if (endSessionKey != null)
                {
					XmlElement endSessionCommand = XmlCommand.AppendCommand(doc, "close");
					XmlElement objectNode = (XmlElement)endSessionCommand.AppendChild(doc.CreateElement("object"));
					XmlElement session = (XmlElement)objectNode.AppendChild(doc.CreateElement("session"));
					session.SetAttribute("key", endSessionKey.ToString());
                }

				XmlElement grabCommand = XmlCommand.AppendCommand(doc, "grab");
				grabCommand.SetAttribute("transactionCount", this.collection.Actions.Count.ToString());

				XmlCommand.AppendObjectNode(this.collection, grabCommand);

				return doc;
            }

			/// <summary>
			/// Sends the grab; a reply without a grab element raises FrameworkException. If the
			/// reply names a different session, the lock is held elsewhere. When that session
			/// belongs to the logged-in user, the method offers to end it and then calls itself
			/// with that session key, so the retry sends close before grab. When the session
			/// belongs to someone else, it throws InvalidOperationException naming the holder.
			/// </summary>
			private void EndSessionAndGrab(Key endSessionKey)
            {
				XmlElement resultElement = this.Connection.DoCommands(this.GrabCommand(endSessionKey));
				XmlElement grabElement = (XmlElement)resultElement.SelectSingleNode("grab");

				if (grabElement == null)
					throw new FrameworkException("the E-Notebook server grab command failed");

				if (new Key(grabElement.GetAttribute("sessionKey")) != this.Connection.Session.Key)
                {

					if (new Key(grabElement.GetAttribute("ownerKey")) == this.Connection.LoggedInUserKey)
                    {
						// In a non-interactive process the message box is skipped by short-circuit
						// and the other session is ended without asking; answering No cancels with
						// OperationCanceledException.
						if (System.Environment.UserInteractive && MessageBox.Show("The " + this.collection.Description() + " is locked by another session (#" + grabElement.GetAttribute("sessionKey") + ") to which you are (or were) connected and can only be changed from within that session.\n\nDo you want to end that session, unlock " + this.collection.Description() + " and continue?", "Error Establishing Exclusive Control", MessageBoxButtons.YesNo) == DialogResult.No)
							throw new OperationCanceledException();

						this.EndSessionAndGrab(new Key(grabElement.GetAttribute("sessionKey")));
						return;
                    }
					else
						throw new InvalidOperationException("the " + this.collection.Description() + " is in use by " + grabElement.GetAttribute("ownerName") + " (session #" + grabElement.GetAttribute("sessionKey") + ")");
				}
            }

			/// <summary>
			/// Does nothing when the lock is already held. Online, EndSessionAndGrab either
			/// succeeds or throws, and a throw leaves the state unchanged. Offline, no request is
			/// sent, and the lock is recorded as owned by the logged-in user with no session key.
			/// </summary>
			internal void Grab()
            {
				if (!this.mIsGrabbed)
				{
					if (this.Connection.IsConnected)
						this.EndSessionAndGrab(null);

					this.mIsGrabbed = true;
					this.mLockOwnerKey = this.Connection.LoggedInUserKey;

					if (this.Connection.IsConnected)
						this.mLockSessionKey = this.Connection.Session.Key;
					else
						this.mLockSessionKey = null;
				}
			}

			/// <summary>
			/// One release command addressed to the collection; Relinquish sends it on its own.
			/// </summary>
			private XmlDocument GetReleaseCommand()
            {
				XmlDocument doc = new XmlDocument();
				XmlElement relinquishCommand = XmlCommand.AppendCommand(doc, "release");

				XmlCommand.AppendObjectNode(this.collection, relinquishCommand);

				return doc;
            }

			/// <summary>
			/// Resets local lock state without contacting the server; used after a release has
			/// already been confirmed, either in a save batch or by Relinquish.
			/// </summary>
			internal void ClearLock()
            {
				mIsGrabbed = false;
				this.mLockOwnerKey = null;
				this.mLockSessionKey = null;
					
            }

			/// <summary>
			/// Only a held lock is released. Online, a reply without a release element raises
			/// FrameworkException and the lock stays marked as grabbed; offline, only local state
			/// is cleared.
			/// </summary>
			internal void Relinquish()
            {
				if (this.mIsGrabbed)
				{
					if (this.Connection.IsConnected)
					{
						XmlElement resultElement =
							this.Connection.DoCommands(this.GetReleaseCommand());

						XmlElement relinquishElement = (XmlElement)resultElement.SelectSingleNode("release");

						if (relinquishElement == null)
							throw new FrameworkException("the E-Notebook server release command failed");
					}

					this.ClearLock();
				}
            }

			/// <summary>
			/// Forgets cached lock keys so they are fetched again, but only when this session does
			/// not hold the lock; a held lock keeps its keys and checked flag.
			/// </summary>
			public void Refresh()
            {
				if (!this.mIsGrabbed)
                {
					this.mLockOwnerKeyChecked = false;
					this.mLockOwnerKey = null;
					this.mLockSessionKey = null;
                }
            }
        }

		private bool mIsActive;

		private Key mCollectionTypeKey;

		private string mCollectionTypeName;

		/// <summary>
		/// Resolved lazily by the CollectionType getter from mCollectionTypeName or
		/// mCollectionTypeKey.
		/// </summary>
		private ICollectionType mCollectionType;

		private bool mIsTemplate;

		private Key mOwnerKey;

		/// <summary>
		/// False means mPrivilegeLevel holds no valid value yet; the PrivilegeLevel getter or
		/// CheckDisplayData fills it.
		/// </summary>
		private bool mPrivilegeLevelSet;

		private PrivilegeLevel mPrivilegeLevel;

		private Key mContainerKey;

		private IReference mContainer;

		/// <summary>
		/// Child references keyed by their zero-based position (IReference.Index), in ascending key
		/// order; null means the children have not been loaded.
		/// </summary>
		private ENSortedList<int, IReference> mChildren;

		/// <summary>
		/// The list the Children property returns; CheckListedChildren rebuilds it from mChildren
		/// and passes it through the collection type's listing event.
		/// </summary>
		private IList<IReference> listedChildren;

		private bool mHasChildren;

		/// <summary>
		/// When true, mHasChildren is trusted without loading the child list; CheckChildren uses it
		/// to skip a server request for childless collections.
		/// </summary>
		private bool mHasChildrenChecked;

		/// <summary>
		/// Parent references; null means not loaded. Offline collections get a single parent from
		/// InitChildren or InitializeOffline.
		/// </summary>
		private ENList<IReference> mParents;

		private ENCSectionSet mSectionSet;

		private ENCInbox inbox;

		private bool isInboxInitialized;

		private ENCPrivilegeInstances mPrivilegeInstances;

		private ENCPrivilegeInstances mTransitionTypeGrants;

		private ENCPrivilegeInstances mAccessStateGrants;

		private ENCPrivilegeInstances mAccessTypeGrants;

		/// <summary>
		/// The four inherited-grant lists stay null until LoadPrivileges fills them from the
		/// server.
		/// </summary>
		private List<IPrivilegeInstance> mInheritedCollectionGrants;

		private List<IPrivilegeInstance> mInheritedTransitionTypes;

		private List<IPrivilegeInstance> mInheritedAccessStateGrants;

		private List<IPrivilegeInstance> mInheritedAccessTypeGrants;

		private ENCActions mActions;

		/// <summary>
		/// Resolved from mBaselineVersionKey through Actions on first read of BaselineVersion.
		/// </summary>
		private IAction mBaselineVersion;

		private Key mBaselineVersionKey;

		/// <summary>
		/// The collection's own autosave maximum; 0 means it sets no maximum, and then the parent's
		/// interval applies, as UpdateCachedAutosaveIntervals shows.
		/// </summary>
		private int mMaxAutosaveInterval;

		/// <summary>
		/// Effective autosave interval, computed from the parent's value and mMaxAutosaveInterval
		/// or taken from server XML.
		/// </summary>
		private int mAutosaveInterval;

		/// <summary>
		/// Content objects changed since the last successful save; CalcAnnotationLevels inspects
		/// them to decide whether an annotation is needed.
		/// </summary>
		private List<IENContentObject> mChangedContents;

		/// <summary>
		/// Per changed object, the distinct description templates, each possibly containing the
		/// placeholder [Object]; ChangeDescriptions expands them.
		/// </summary>
		private Dictionary<IENContentObject, List<string>> mChangeDescriptions;

		private bool hasAttemptedSave;

		/// <summary>
		/// Lets IsMirrored ask the offline connection only once; RemovedMirror and MirrorTree set
		/// it directly.
		/// </summary>
		private bool mIsMirroredInitialized;

		private bool mIsMirrored;

		/// <summary>
		/// Key of this collection in the offline store, fetched lazily by the OfflineKey getter.
		/// </summary>
		private Key mOfflineKey;

		/// <summary>
		/// Transition elements from the initial XML, kept until Actions is first read, then turned
		/// into ENCActions and dropped.
		/// </summary>
		private XmlNodeList mActionNodeList;

		/// <summary>
		/// Section-set XML kept until the section set is first built; an element carrying an
		/// offline attribute stands for data still to be loaded from the offline store.
		/// </summary>
		private XmlElement mSectionSetElement;

		/// <summary>
		/// Reply of a loadNotes command, held until CheckNotes parses it into the noted sections.
		/// </summary>
		private XmlElement noteSectionsElement;

		/// <summary>
		/// Transition types the logged-in user may perform in the current state; null means not yet
		/// computed.
		/// </summary>
		private IList<ITransitionType> mUserTransitionTypeGrants;

		/// <summary>
		/// Raw transition-type key attributes from the user element of the initial XML;
		/// AllowedTransitionTypes converts them once into mUserTransitionTypeGrants.
		/// </summary>
		private XmlNodeList mTransitionTypeNodeList;

		private bool mInheritsSecurity;

		private ENCCollectionLock collectionLock;

		/// <summary>
		/// Sections that have notes; null means not loaded, and CheckNotes fills it.
		/// </summary>
		private List<ISection> notedSections;

		/// <summary>
		/// -1 means not yet known, for both this count and noteSectionCount; they are set from XML
		/// attributes, computed from a loaded inbox, or forced to 0 offline.
		/// </summary>
		private int inboxSectionCount =  -1;

		private int noteSectionCount =  -1;

		/// <summary>
		/// Builds a collection from server XML. The key and name come from the root element. The
		/// inbox is created before SetInitialData, because SetInitialData initializes the inbox
		/// when the XML contains an inbox element. The lock object reads its own attributes last.
		/// </summary>
		internal ENCCollection(ENCConnection connection, XmlElement rootNode)
			: base(connection, new Key(rootNode.GetAttribute("key")), rootNode.GetAttribute("name"))
		{
			this.mSectionSet = null;
			this.mChangedContents = new List<IENContentObject>();
			this.mChangeDescriptions = new Dictionary<IENContentObject, List<string>>();
			this.isInboxInitialized = false;
			this.inbox = new ENCInbox(this.Connection, this);
			this.notedSections = null;
			this.collectionLock = new ENCCollectionLock(this);
			this.SetInitialData(rootNode);
			if (this.collectionLock != null)
				this.collectionLock.SetInitialData(rootNode);
		}

		/// <summary>
		/// Builds a collection that exists only offline. A null server key makes
		/// IsNewOfflineCollection true while disconnected. The empty noted-section list means
		/// CheckNotes never queries. The caller must follow with one of the InitializeOffline
		/// overloads.
		/// </summary>
		internal ENCCollection(Key offlineKey, string name, ENCConnection connection)
			: base(connection, (Key)null, name)
		{
			this.mChangedContents = new List<IENContentObject>();
			this.mChangeDescriptions = new Dictionary<IENContentObject, List<string>>();
			this.isInboxInitialized = false;
			this.inbox = new ENCInbox(connection, this);
			this.notedSections = new List<ISection>();
			this.mOfflineKey = offlineKey;
			this.mPrivilegeLevelSet = false;
			this.mCollectionTypeName = "";
			this.mCollectionType = null;
			this.mChildren = null;
			this.listedChildren = null;
			this.mParents = null;
			this.collectionLock = new ENCCollectionLock(this);
		}

		/// <summary>
		/// Parses offline XML through SetInitialData and then sets the single parent. The parent
		/// list is created after SetInitialData because SetInitialData resets mParents to null.
		/// </summary>
		internal void InitializeOffline(IReference container, XmlElement newData)
		{
			this.mContainer = container;
			this.SetInitialData(newData);
			this.mParents = new ENList<IReference>();
			this.mParents.Add(container);
		}

		/// <summary>
		/// Sets every attribute directly instead of parsing XML: the collection is active, has no
		/// children and no baseline, and starts with empty grant lists. The given section-set
		/// element is kept for lazy building.
		/// </summary>
		internal void InitializeOffline(IReference container, Key ownerKey, ICollectionType collectionType, bool isTemplate, bool inheritsSecurity, XmlElement sectionSetElement)
		{
			this.mContainer = container;
			this.mOwnerKey = ownerKey;
			this.mCollectionType = collectionType;
			this.mCollectionTypeKey = this.mCollectionType.Key;
			this.mCollectionTypeName = this.mCollectionType.Name;
			this.mIsTemplate = isTemplate;
			this.mInheritsSecurity = inheritsSecurity;
			this.mIsActive = true;
			this.mSectionSetElement = sectionSetElement;
			this.noteSectionsElement = null;
			this.mBaselineVersionKey = null;
			this.SetHasChildren(false);
			this.mMaxAutosaveInterval = 0;
			this.mPrivilegeInstances = new ENCCollectionGrants(this.Connection, this, "collectionGrant");
			this.mTransitionTypeGrants = new ENCTransitionTypeGrants(this.Connection, this, "transitionTypeGrant");
			this.mAccessStateGrants = new ENCAccessStateGrants(this.Connection, this, "accessStateGrant");
			this.mAccessTypeGrants = new ENCAccessTypeGrants(this.Connection, this, "accessTypeGrant");
			this.mParents = new ENList<IReference>();
			this.mParents.Add(container);
		}

		/// <summary>
		/// Resets the cached members and reparses the collection attributes. Absent attributes fall
		/// back to defaults: template false, inheritsSecurity false, active true,
		/// maxAutosaveInterval 0. ownerKey, baselineVersion, autosaveInterval, hasChildren and both
		/// section counts keep their previous values when absent.
		/// </summary>
		private void SetInitialData(XmlElement rootNode)
		{
			base.InitializeName(rootNode.GetAttribute("name"));
			this.mPrivilegeLevelSet = false;
			this.mCollectionTypeName = "";
			this.mCollectionType = null;
			this.mChildren = null;
			this.listedChildren = null;
			this.mParents = null;
			this.notedSections = null;

			if (rootNode.HasAttribute("ownerKey"))
				this.mOwnerKey = new Key(rootNode.GetAttribute("ownerKey"));

			// When both name and key are given, the CollectionType getter later looks the type up
			// by name and uses the key only when there is no name.
			XmlElement collectionTypeElement = (XmlElement)rootNode.SelectSingleNode("collectionType");
			if (collectionTypeElement == null)
			{
				this.mCollectionTypeName = null;
				this.mCollectionTypeKey = null;
			}
			else
			{
				if (collectionTypeElement.HasAttribute("name"))
					this.mCollectionTypeName = collectionTypeElement.GetAttribute("name");
				else
					this.mCollectionTypeName = null;

				if (collectionTypeElement.HasAttribute("key"))
					this.mCollectionTypeKey = new Key(collectionTypeElement.GetAttribute("key"));
				else
					this.mCollectionTypeKey = null;
			}

			// A containerKey of "0" is treated as no container, so Container returns null and the
			// collection behaves as a root.
			if (rootNode.HasAttribute("containerKey") && rootNode.GetAttribute("containerKey") != "0")
				this.mContainerKey = new Key(rootNode.GetAttribute("containerKey"));
			else
				this.mContainerKey = null;

			if (rootNode.HasAttribute("isTemplate"))
				this.mIsTemplate = ENXmlConvert.ToBoolean(rootNode.GetAttribute("isTemplate"));
			else
				this.mIsTemplate = false;

			if (rootNode.HasAttribute("inheritsSecurity"))
				this.mInheritsSecurity = ENXmlConvert.ToBoolean(rootNode.GetAttribute("inheritsSecurity"));
			else
				this.mInheritsSecurity = false;

			if (rootNode.HasAttribute("isActive"))
				this.mIsActive = ENXmlConvert.ToBoolean(rootNode.GetAttribute("isActive"));
			else
				this.mIsActive = true;

			// Drops loaded history so Actions rebuilds it; mActionNodeList is replaced only when
			// transition elements are present, otherwise an earlier pending list stays.
			if (this.mActions != null)
				this.mActions = null;

			if (rootNode.SelectNodes("transition").Count > 0)
				this.mActionNodeList = rootNode.SelectNodes("transition");

			this.mSectionSetElement = (XmlElement)rootNode.SelectSingleNode(this.SectionSetNodeName);
			this.noteSectionsElement = (XmlElement)rootNode.SelectSingleNode("noteSections");

			XmlElement baselineElement = (XmlElement)rootNode.SelectSingleNode("baselineVersion");
			if (baselineElement != null)
				this.mBaselineVersionKey = new Key(baselineElement.GetAttribute("key"));

			// The XPath union accepts either spelling of the inbox element.
			XmlElement inboxElement = (XmlElement)rootNode.SelectSingleNode("inBox|inbox");
			if (inboxElement != null)
			{
				this.inbox.InitializeSectionSet(inboxElement);
				this.isInboxInitialized = true;
			}

			int privilegeLevel;
			// mPrivilegeLevelSet was cleared at the start of this method, so only the attribute's
			// presence decides; a non-numeric value raises FrameworkException.
			if (!this.mPrivilegeLevelSet && rootNode.HasAttribute("privilegeLevel"))
			{
				if (int.TryParse(rootNode.GetAttribute("privilegeLevel"), out privilegeLevel))
				{
					this.mPrivilegeLevel = (PrivilegeLevel)privilegeLevel;
					this.mPrivilegeLevelSet = true;
				}
				else
					throw new FrameworkException(string.Format("the privilege level \"{0}\" is not recognized", rootNode.GetAttribute("privilegeLevel")));
			}

			if (rootNode.HasAttribute("hasChildren"))
				this.SetHasChildren(ENXmlConvert.ToBoolean(rootNode.GetAttribute("hasChildren")));

			// Goes through the InboxSectionCount setter, which stores the value unchecked; the
			// same applies to the note count below.
			if (rootNode.HasAttribute("inboxSectionCount"))
				this.InboxSectionCount = int.Parse(rootNode.GetAttribute("inboxSectionCount"));

			if (rootNode.HasAttribute("noteSectionCount"))
				this.NoteSectionCount = int.Parse(rootNode.GetAttribute("noteSectionCount"));

			if (rootNode.HasAttribute("maxAutosaveInterval"))
				this.mMaxAutosaveInterval = int.Parse(rootNode.GetAttribute("maxAutosaveInterval"));
			else
				this.mMaxAutosaveInterval = 0;

			if (rootNode.HasAttribute("autosaveInterval"))
				this.mAutosaveInterval = int.Parse(rootNode.GetAttribute("autosaveInterval"));

			XmlElement userElement = (XmlElement)rootNode.SelectSingleNode("user");
			// Transition-type keys are kept only while no grant list has been built;
			// AllowedTransitionTypes converts them later.
			if (userElement != null && this.mUserTransitionTypeGrants == null)
				this.mTransitionTypeNodeList = userElement.SelectNodes("transitionType/@key");

			// All four grant lists are recreated empty; LoadPrivileges fills them from the server
			// on demand.
			this.mPrivilegeInstances = new ENCCollectionGrants(this.Connection, this, "collectionGrant");
			this.mTransitionTypeGrants = new ENCTransitionTypeGrants(this.Connection, this, "transitionTypeGrant");
			this.mAccessStateGrants = new ENCAccessStateGrants(this.Connection, this, "accessStateGrant");
			this.mAccessTypeGrants = new ENCAccessTypeGrants(this.Connection, this, "accessTypeGrant");
		}

		internal ENCConnection Connection
        {
			get
            {
				return (ENCConnection) base.Connection;
            }
        }

		/// <summary>
		/// When inheritance is switched off, the grants the parent collection holds directly or by
		/// inheritance are first copied here as explicit grants. The parent collection is the
		/// Container of the Container reference. Any change needs ADMINISTER level and otherwise
		/// raises SecurityException. The setter always marks the collection unsaved and saves it,
		/// but raises the changed event only on an actual change.
		/// </summary>
		public bool InheritsSecurity
        {
			get
            {
				return this.mInheritsSecurity;
            }
			set
            {
				bool changed;
				if (this.mInheritsSecurity != value)
				{
					if (!this.IsAdministrable)
					{
						throw new System.Security.SecurityException("the currently logged-in user does not have sufficient privilege to specify whether " + this.Description() + " inherits security");
					}
					if (this.mInheritsSecurity)
					{
						// Reading CollectionGrants runs LoadPrivileges on the parent, which also
						// fills all four of its inherited lists, so it must come before the
						// Inherited*Grants reads that follow.
						ENCPrivilegeInstances containerInstances = (ENCPrivilegeInstances)((ENCCollection)this.Container.Container).CollectionGrants;
						ENCPrivilegeInstances privilegeInstances = (ENCPrivilegeInstances)this.CollectionGrants;
						foreach (IPrivilegeInstance pi in containerInstances.Items)
						{
							privilegeInstances.AddMissingPrivilege(pi);
						}

						foreach (IPrivilegeInstance pi in ((ENCCollection)this.Container.Container).InheritedCollectionGrants)
						{
							privilegeInstances.AddMissingPrivilege(pi);
						}
						containerInstances = (ENCPrivilegeInstances)((ENCCollection)this.Container.Container).TransitionTypeGrants;
						privilegeInstances = (ENCPrivilegeInstances)this.TransitionTypeGrants;
						foreach (IPrivilegeInstance pi in containerInstances.Items)
						{
							privilegeInstances.AddMissingPrivilege(pi);
						}

						foreach (IPrivilegeInstance pi in ((ENCCollection)this.Container.Container).InheritedTransitionTypeGrants)
						{
							privilegeInstances.AddMissingPrivilege(pi);
						}
						containerInstances = (ENCPrivilegeInstances)((ENCCollection)this.Container.Container).AccessTypeGrants;
						privilegeInstances = (ENCPrivilegeInstances)this.AccessTypeGrants;
						foreach (IPrivilegeInstance pi in containerInstances.Items)
						{
							privilegeInstances.AddMissingPrivilege(pi);
						}

						foreach (IPrivilegeInstance pi in ((ENCCollection)this.Container.Container).InheritedAccessTypeGrants)
						{
							privilegeInstances.AddMissingPrivilege(pi);
						}
						containerInstances = (ENCPrivilegeInstances)((ENCCollection)this.Container.Container).AccessStateGrants;
						privilegeInstances = (ENCPrivilegeInstances)this.AccessStateGrants;
						foreach (IPrivilegeInstance pi in containerInstances.Items)
						{
							privilegeInstances.AddMissingPrivilege(pi);
						}

						foreach (IPrivilegeInstance pi in ((ENCCollection)this.Container.Container).InheritedAccessStateGrants)
						{
							privilegeInstances.AddMissingPrivilege(pi);
						}
					}
					// The cached privilege level is invalidated because inheritance affects the
					// effective rights, and the next read of PrivilegeLevel fetches it again.
					this.mInheritsSecurity = value;
					this.InvalidatePrivilegeLevel();
					changed = true;
				}
				else
					changed = false;

				// Saved is cleared even when the value did not change, so Save always sends a
				// setData for the collection attributes.
				this.Saved = false;
				this.Save();
				if (changed)
					this.Connection.OnInheritsSecurityChanged(this);
			}
        }

		internal bool IsActive
        {
			get
            {
				return this.mIsActive;

			}
        }
		public virtual bool IsAuditable
        {
			get
            {
				return this.CollectionType.IsAuditableType;
            }
        }

		public bool IsTemplate
		{
			get
			{
				return this.mIsTemplate;
			}
		}

		/// <summary>
		/// Section types must never ask for this. The type is looked up by name when a name is
		/// known, otherwise by key. An unknown name or key, or neither being present, raises
		/// FrameworkException. The result is cached.
		/// </summary>
		public virtual ICollectionType CollectionType
		{
			get
			{
				if (this is ISectionType)
				{
					throw new InvalidOperationException("the collection type should not be requested for a section type");
				}
				if (this.mCollectionType == null)
				{
					if (this.mCollectionTypeName != null)
					{
						this.mCollectionType = this.Connection.CollectionTypes[this.mCollectionTypeName];
						if (this.mCollectionType == null)
						{
							throw new FrameworkException("the collection type name \"" + this.mCollectionTypeName + "\" is not recognized");
						}
					}
					else
					{
						if (this.mCollectionTypeKey != null)
						{
							this.mCollectionType = this.Connection.CollectionTypes[this.mCollectionTypeKey];
							if (this.mCollectionType == null)
							{
								throw new FrameworkException("the collection type key " + this.mCollectionTypeKey.ToString() + " is not recognized");
							}
						}
						else
							throw new FrameworkException("no key or name is specified for this collection");
					}
				}
				return this.mCollectionType;
			}
		}


		/// <summary>
		/// Records a newly added child. When the child list has not been loaded, only the
		/// has-children flag is set, since the full list fetched later will include the new
		/// reference.
		/// </summary>
		private void CacheChildReference(IReference r)
		{
			this.mHasChildren = true;
			this.mHasChildrenChecked = true;
			if (this.mChildren != null)
			{
				this.AddChildReference(r);
				this.CheckListedChildren();
			}
		}


		/// <summary>
		/// When the reference's index is negative or already used, it is moved to one past the
		/// highest existing position at or above it. For example, with keys 0, 1, 2 and an index of
		/// 1, the loop gives 2 and then 3, so the reference is stored at 3. With keys 0, 1 and an
		/// index of -1, it is stored at 2.
		/// </summary>
		private void AddChildReference(IReference r)
		{
			if (r.Index < 0 || this.mChildren.ContainsKey(r.Index))
			{
				foreach (int pos in this.mChildren.Keys)
				{
					if (pos >= r.Index)
					{
						r.Index = pos + 1;
					}
				}
			}
			this.mChildren.Add(r.Index, r);
		}
		/// <summary>
		/// On first read the count is taken from an initialized inbox, or set to 0 offline. Online
		/// with no inbox data it raises NotSupportedException. Callers that must not throw use
		/// HasInboxSections.
		/// </summary>
		internal int InboxSectionCount
		{
			get
			{
				if (!this.IsInboxSectionCountChecked)
				{

					if (this.inbox.IsInitialized)
						this.inboxSectionCount = this.inbox.SectionSet.Count;
					else if (!this.Connection.IsConnected)
					{
						this.inboxSectionCount = 0;
					}
					else
						throw new NotSupportedException("the inbox section count has not been properly initialized on the client tier");
				}
				return this.inboxSectionCount;
			}
			set
			{
				this.inboxSectionCount = value;
			}
		}

		/// <summary>
		/// True once the count is 0 or more; -1 marks it unknown.
		/// </summary>
		internal bool IsInboxSectionCountChecked
		{
			get
			{
				return (this.inboxSectionCount >= 0);
			}
		}

		/// <summary>
		/// One getData at depth initialize for childReference position all on this collection; the
		/// reply lists the children as getData/reference elements.
		/// </summary>
		private XmlDocument GetAllChildrenCommand()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement getCommand = XmlCommand.AppendCommand(doc, "getData");
			getCommand.SetAttribute("depth", "initialize");

			XmlElement childReference = doc.CreateElement("childReference");
			childReference.SetAttribute("position", "all");

			this.AppendPath(getCommand).AppendChild(childReference);
			return doc;
		}

		/// <summary>
		/// Each reference is resolved through the connection's reference cache. The server's
		/// position attribute is one-based, so a reference without an index that arrives with
		/// position 3 gets index 2. Duplicates are moved on by AddChildReference.
		/// </summary>
		internal void LoadChildren(XmlNodeList nodeList)
		{
			this.mChildren = new ENSortedList<int, IReference>();
			foreach (XmlElement referenceXml in nodeList)
			{
				IReference reference = ((ENCReferences)this.Connection.References)[referenceXml];
				if (reference.Index < 0)
				{
					reference.Index = NonNull.NonNullNumber(referenceXml.GetAttribute("position")) - 1;
				}
				this.AddChildReference(reference);
			}
			this.CheckListedChildren();
		}

		/// <summary>
		/// Loads the children only once. Offline they come from the offline store. Online, a
		/// collection already known to be childless gets an empty list without a server request;
		/// otherwise all references are fetched.
		/// </summary>
		internal void CheckChildren()
		{
			if (this.mChildren == null)
			{
				if (!this.Connection.IsConnected)
				{
					this.mChildren = this.Connection.OfflineConnection.GetChildren(this);
					this.mHasChildren = (this.mChildren.Count > 0);
					this.mHasChildrenChecked = true;
				}
				else
				{
					if (!this.mHasChildren && this.mHasChildrenChecked)
					{
						this.mChildren = new ENSortedList<int, IReference>();
					}
					else
					{
						XmlElement resultElement = this.Connection.DoCommands(this.GetAllChildrenCommand());
						XmlNodeList nodeList = resultElement.SelectNodes("getData/reference");
						this.LoadChildren(nodeList);
					}
				}
				this.CheckListedChildren();
			}
		}
		/// <summary>
		/// Rebuilds the listed children in position order. For ordinary collections the list is
		/// then passed to the collection type's OnCollectionChildrenListing through
		/// ReferenceListEventArgs before Children returns it.
		/// </summary>
		private void CheckListedChildren()
		{
			this.listedChildren = new List<IReference>(this.mChildren.Values);
			if (!(this is IConfigurationCollection))
			{
				ReferenceListEventArgs reflistargs = new ReferenceListEventArgs(this.listedChildren);
				((ENCCollectionType)this.CollectionType).OnCollectionChildrenListing(reflistargs);
			}
		}
		/// <summary>
		/// Returns the zero-based position key of the given child, or -1 when it is not among this
		/// collection's children; loads the children first.
		/// </summary>
		internal int GetReferenceIndex(IReference childReference)
		{
			this.CheckChildren();
			if (!this.mChildren.ContainsValue(childReference))
			{
				return -1;
			}
			return this.mChildren.Keys[this.mChildren.IndexOfValue(childReference)];
		}
		/// <summary>
		/// True for a collection created offline and never saved to the server, so it has no server
		/// key.
		/// </summary>
		public bool IsNewOfflineCollection
		{
			get
			{
				return (this.Key == null && !this.Connection.IsConnected);
			}
		}
		/// <summary>
		/// False whenever there is no offline connection, and that answer is not cached. A
		/// collection with no server key exists only offline and counts as mirrored. Otherwise the
		/// offline store is asked once.
		/// </summary>
		public bool IsMirrored
		{
			get
			{
				if (this.Connection.OfflineConnection == null)
				{
					return false;
				}
				if (this.mIsMirroredInitialized)
				{
					return this.mIsMirrored;
				}

				this.mIsMirrored = (this.Key == null || this.Connection.OfflineConnection.IsCollectionMirrored(this));
				this.mIsMirroredInitialized = true;
				return this.mIsMirrored;
			}
		}
		public bool IsMirrorRoot
        {
			get
            {
				return (this.CollectionType == this.Connection.CollectionTypes.OfflineCollectionType || this.CollectionType == this.Connection.CollectionTypes.UserConfigurationCollectionType);
            }
        }
		/// <summary>
		/// A mirrored collection other than the user's home or the root has mirrored children. For
		/// home or root this is true only when the collection containing one of its parent
		/// references is mirrored; reading Parents may query the server.
		/// </summary>
		public bool HasMirroredChildren
        {
			get
            {
				if (!this.IsMirrored)
					return false;

				if (this != this.Connection.LoggedInUserHomeCollection && this.Key != this.Connection.RootCollectionKey)
					return true;

				foreach (ENCReference r in this.Parents)
                {
					if (((ENCCollection) r.Container).IsMirrored)
						return true;
                }
				return false;
            }
        }

		/// <summary>
		/// Applies data of the cache format and ignores any other format. The section-set XML is
		/// forwarded to an existing section set, or kept for lazy building when none exists and
		/// none is stored. Privilege level, lock, counts, child flag, autosave interval and inbox
		/// sections are updated only when their attributes or elements are present.
		/// </summary>
		internal void SetData(string format, XmlElement contents)
		{
			if (format == null)
				return;

			switch (format)
            {
				case "cache":
					if (this.mSectionSet == null)
					{
						if (this.mSectionSetElement == null)
							this.mSectionSetElement = (XmlElement) contents.SelectSingleNode(this.SectionSetNodeName);
					}
					else
					{
						XmlElement seNode = (XmlElement)contents.SelectSingleNode(this.SectionSetNodeName);
						if (seNode != null)
							this.SectionSet.SetData("cache", seNode);
					}
					if (contents.HasAttribute("privilegeLevel"))
					{
						this.mPrivilegeLevel = (PrivilegeLevel) int.Parse(contents.GetAttribute("privilegeLevel"));
						this.mPrivilegeLevelSet = true;
					}
					this.collectionLock.SetData(format, contents);
					if (contents.HasAttribute("inboxSectionCount"))
						this.inboxSectionCount = int.Parse(contents.GetAttribute("inboxSectionCount"));
					if (contents.HasAttribute("noteSectionCount"))
						this.noteSectionCount = int.Parse(contents.GetAttribute("noteSectionCount"));
					if (contents.HasAttribute("hasChildren"))
					{
						this.mHasChildren = ENXmlConvert.ToBoolean(contents.GetAttribute("hasChildren"));
						this.mHasChildrenChecked = true;
					}
					if (contents.HasAttribute("autosaveInterval"))
						this.mAutosaveInterval = int.Parse(contents.GetAttribute("autosaveInterval"));

					XmlElement inboxElement = (XmlElement) contents.SelectSingleNode("inBox|inbox");
					if (inboxElement != null)
						this.inbox.SectionSet.SetData("cache", (XmlElement)inboxElement.SelectSingleNode("sections"));
					break;
            }
		}
		/// <summary>
		/// Records that the collection is no longer mirrored without asking the offline store, and
		/// forgets the offline key.
		/// </summary>
		internal void RemovedMirror()
		{
			this.mIsMirrored = false;
			this.mIsMirroredInitialized = true;

			this.mOfflineKey = null;
		}

		/// <summary>
		/// Fetched from the offline connection on first read; the setter lets AddCollection install
		/// a key supplied in new data.
		/// </summary>
		public Key OfflineKey
		{
			get
			{
				if (this.mOfflineKey == null)
					this.mOfflineKey = this.Connection.OfflineConnection.GetOfflineKey(this);

				return this.mOfflineKey;
			}
			set
			{
				this.mOfflineKey = value;
			}
		}

		/// <summary>
		/// Adds a create command for a new version at the end of this collection's history. The
		/// annotation is written only when non-empty. transitionCount is added only when connected
		/// and the history has entries; reading Actions here may load the history.
		/// </summary>
		public void AppendCreateVersionCommand(XmlDocument doc, string annotation, bool annotationRequired)
		{
			XmlElement createCommand = XmlCommand.CreateCreateCommand(doc, "version", "end", this);
			XmlElement data = (XmlElement)createCommand.AppendChild(doc.CreateElement("data"));
			if (annotation != null && annotation.Length > 0)
				data.SetAttribute("annotation", annotation);
			data.SetAttribute("annotationRequired", XmlConvert.ToString(annotationRequired));
			if (this.Connection.IsConnected && this.Actions.Count > 0)
				data.SetAttribute("transitionCount", this.Actions.Count.ToString());
		}
		public void AppendCreateVersionCommand(XmlDocument doc, string annotation)
		{
			this.AppendCreateVersionCommand(doc, annotation, false);
		}
		private void AppendReleaseCommand(XmlDocument doc)
		{
			XmlElement command = XmlCommand.AppendCommand(doc, "release");

			XmlCommand.AppendObjectNode(this, command);
		}
		/// <summary>
		/// For auditable collections the version command goes first, followed by the section set's
		/// save commands. A release command closes the batch only when the section set added
		/// something. For example, auditable with two setData commands gives three nodes, more than
		/// one, so release is appended as a fourth.
		/// </summary>
		internal void AppendSaveCommand(XmlDocument doc, string annotation, bool annotationRequired)
		{
			if (this.IsAuditable)
				this.AppendCreateVersionCommand(doc, annotation, annotationRequired);

			((ENCSectionSet)this.SectionSet).AppendSaveCommand (doc);

			if (doc.DocumentElement.SelectNodes("*").Count > (this.IsAuditable ? 1 : 0))
				this.AppendReleaseCommand (doc);
		}

		/// <summary>
		/// Sends the save batch and pairs each result with the command at the same position. When
		/// only the version command would be sent, nothing goes to the server, but the change lists
		/// are still cleared.
		/// </summary>
		private void SaveSectionSet(string annotation, bool annotationRequired)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				int firstCommandIndex = this.IsAuditable ? 1 : 0;

				this.AppendSaveCommand(doc, annotation, annotationRequired);
				XmlNodeList commands = doc.DocumentElement.SelectNodes("*");

				if (commands.Count > firstCommandIndex)
				{
					XmlElement resultList = this.Connection.DoCommands(doc);
					XmlNodeList results = resultList.SelectNodes("*");
					((ENCSectionSet)this.SectionSet).Saved = true;

					// The version result is the first result's first child; appending it makes it
					// the newest action, which the section-cell loop below uses as the version
					// key.
					if (this.IsAuditable)
						((ENCActions)this.Actions).AppendVersion((XmlElement)results[0].SelectSingleNode("*"));

					for (int resultIndex = firstCommandIndex; resultIndex < commands.Count; resultIndex++)
					{
						IENContentObject contentObject;

						// A setData command names its target under object; the resolved object
						// receives its own result so it can update itself.
						if (commands[resultIndex].LocalName == "setData")
                        {
							contentObject = (IENContentObject) this.Connection.Resolve((XmlElement)commands[resultIndex].SelectSingleNode("object/*"));
							((IENCollectionObject)contentObject).OnSaved ((XmlElement) results[resultIndex]);
                        }
						else if (commands[resultIndex].LocalName == "create")
                        {
							contentObject = (IENContentObject) this.Connection.Resolve((XmlElement)commands[resultIndex].SelectSingleNode("targetPath/*"));
							((IENCollectionObject)contentObject).OnSaved ((XmlElement) results[resultIndex]);
                        }
						else if (commands[resultIndex].LocalName == "release")
                        {
							this.collectionLock.ClearLock();
							this.Connection.OnCollectionRelinquished(this);
							contentObject = null;
						}
						else
                        {
							XmlElement notifyElement = (XmlElement)commands[resultIndex].SelectSingleNode("notify/*");
							if (notifyElement != null)
                            {
								contentObject = (IENContentObject)this.Connection.Resolve(notifyElement);
								((IENCollectionObject)contentObject).OnSaved((XmlElement)results[resultIndex]);
                            }
							else
								contentObject = null; // unknown command - cannot be sure what result node to try to update
                        }

                        #region Install version key on sections and section cells
						// For a changed section cell, the new version key is stamped on that cell.
						// The same key goes on every enclosing section cell whose section set is
						// hosted by another section-cell object, walking outward until the
						// container is not one.
						if (contentObject != null && contentObject is IENSectionCellObject)
                        {
							ENCSectionCell sc = (ENCSectionCell) ((IENSectionCellObject) contentObject).SectionCell;
							while (sc != null)
                            {
								sc.AppendVersionKey(((ENCAction)this.Actions[this.Actions.Count - 1]).Key);
								if (sc.SectionSet.Container is IENSectionCellObject)
									sc = (ENCSectionCell)((IENSectionCellObject)sc.SectionSet.Container).SectionCell;
								else
									sc = null;
                            }
                        }
                        #endregion
                    }
				}

				// Change tracking is reset only after success; on failure the lists are kept so a
				// later save or backup still sees the changes.
				this.mChangedContents = new List<IENContentObject>();
				this.mChangeDescriptions = new Dictionary<IENContentObject, List<string>>();
			}
			catch (Exception e)
			{
				throw FrameworkException.Propagate("while saving " + ((IENObject) this).Description() + ", " + e.Message, e);
			}
		}

		/// <summary>
		/// Saves only the collection's own attributes, with one setData whose data uses depth
		/// saveCollection, which XmlAttributes writes in its save form.
		/// </summary>
		private void AppendSaveCommand(XmlDocument doc)
		{
			XmlElement command = XmlCommand.AppendCommand(doc, "setData");

			XmlCommand.AppendObjectNode(this, command);

			XmlElement data = doc.CreateElement("data");
			command.AppendChild(data);
			this.AppendData(data, "saveCollection");
		}

		/// <summary>
		/// Saves with an empty annotation that is not required.
		/// </summary>
		public void Save()
		{
            this.Save("", false);
		}


		/// <summary>
		/// OnSavingCollection may cancel silently or replace the annotation. Offline, the section
		/// set and change descriptions go to the offline store and tracking is reset. Online,
		/// unsaved collection attributes are sent first, then the section set. The status started
		/// for the first step is shared and always ended in finally. The mirror and OnActionAdded
		/// follow only when something was saved.
		/// </summary>
		private void Save(string annotation, bool annotationRequired)
		{
			bool contentSaved = false;

			if (!(this is IConfigurationCollection))
			{
				CollectionSavingEventArgs edargs = new CollectionSavingEventArgs(this, annotation, annotationRequired);
				((ENCCollectionType)this.CollectionType).OnSavingCollection(edargs);
				if (edargs.Cancel)
				{
					return;
				}
				annotation = edargs.Annotation;
			}

			if (!this.Connection.IsConnected)
			{
				this.Connection.OfflineConnection.SaveSectionSet(this, this.mChangeDescriptions);
				this.mChangeDescriptions = new Dictionary<IENContentObject, List<string>>();
				this.mChangedContents = new List<IENContentObject>();
				this.Saved = true;
				this.Connection.OnCollectionSavedOffline(this);
				return;
			}

			StatusEventArgs saveStatusArgs = null;

			try
			{
				if (!this.Saved)
				{

					XmlDocument doc = new XmlDocument();

					saveStatusArgs = this.Connection.StartStatus(string.Format("Saving {0}", Description(DescriptionUsages.RefreshLabel)));
					this.AppendSaveCommand(doc);
					this.Connection.DoCommands(doc);
					this.Saved = true;
					contentSaved = true;
				}

				if (!this.SectionSet.Saved)
				{
					if (saveStatusArgs == null)
						saveStatusArgs = this.Connection.StartStatus(string.Format("Saving {0}", Description(DescriptionUsages.RefreshLabel)));
					this.SaveSectionSet(annotation, annotationRequired);
					contentSaved = true;
				}

				if (this.IsMirrored)
				{
					if (contentSaved)
						this.Connection.OfflineConnection.Mirror(this);
				}

			}
			finally
			{
				if (saveStatusArgs != null)
					this.Connection.EndStatus(saveStatusArgs);
			}

			if (contentSaved)
				this.Connection.OnActionAdded(this);
		}

        /// <summary>
        /// Saves with the annotation workflow. CalcAnnotationLevels may raise both flags from the
        /// current state. The annotating handlers may replace the annotation or cancel, and the
        /// dialog asks the user for an annotation outside autosave. Cancellations inside the try
        /// are swallowed. Other errors offer to discard the changes; in batch log mode they are
        /// discarded without asking.
        /// </summary>
        public void Save(bool inAutosave, bool annotateChanges)
        {
            string annotation;
            bool annotationRequired = false;

			this.CalcAnnotationLevels(ref annotateChanges, ref annotationRequired);

			annotation = "";
			if (!(this is IConfigurationCollection))
			{
                CollectionAnnotatingEventArgs annotArgs = new CollectionAnnotatingEventArgs(this, inAutosave, annotation, annotationRequired);
                ((ENCCollectionType)this.CollectionType).OnAnnotatingCollection(annotArgs);
                if (annotArgs.Cancel)
                {
                    // This throw lies before the try block, so this cancellation reaches the
                    // caller, unlike the cancellations raised further down.
                    throw new OperationCanceledException();
                }
				annotation = annotArgs.Annotation;
				annotationRequired = annotArgs.AnnotationRequired;
			}

            try
            {
                // The dialog is shown only when an annotation is wanted, this is not an autosave,
                // and the section set has unsaved changes.
                if (annotateChanges && !inAutosave && !this.SectionSet.Saved)
                {
                    using (frmAnnotateChanges f = new frmAnnotateChanges())
                    {
                        f.Initialize(this, annotationRequired, annotation, false, true);
                        this.Connection.InitializeFormControlIcon(f);
                        if (f.ShowDialog() == DialogResult.Cancel)
                        {
                            throw new OperationCanceledException();
                        }
                        annotation = f.Annotation;
                    }
                }

				if (!(this is IConfigurationCollection))
				{
					CollectionAnnotatedEventArgs annotArgs = new CollectionAnnotatedEventArgs(this, inAutosave, annotation, annotationRequired);
					((ENCCollectionType)this.CollectionType).OnAnnotatedCollection(annotArgs);
					if (annotArgs.Cancel)
					{
						throw new OperationCanceledException();
					}
					annotation = annotArgs.Annotation;
					annotationRequired = annotArgs.AnnotationRequired;
				}

                this.Save(annotation, annotationRequired);

				// An autosave never shows the dialog, so when an annotation is required it is
				// requested afterwards and attached to the newest action.
				if (inAutosave)
				{
					// getting the required annotation automatically saves a document
					if (annotationRequired)
						this.GetRequiredAnnotation();
				}


			}
			catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception e)
            {
                // Discarding means checking the server with Ping and then reloading everything
                // through Refresh. A silent server produces a not-responding report, and answering
                // No keeps the unsaved changes in memory.
                if (((int)this.Connection.LogModes & (int)LogModes.BATCH) != 0 || ErrorReport.Show(e, "\n\n     To discard any changes and continue, click Yes.\n     To back up any changes, make further changes or try to save again, click No.\n\nDo you want to discard any changes made to " + this.Description() + " and continue?", "Error Saving Contents", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, this.Connection) == DialogResult.Yes)
                {
                    if (this.Connection.Ping())
                    {
                        try
                        {
                            this.Refresh();
                        }
                        catch (Exception refreshError)
                        {
                            ErrorReport.Show(refreshError, "Error Refreshing", Connection);
                        }
                    }
                    else
                        ErrorReport.Show(new FrameworkException("the server is not responding"), "Error Saving Contents", Connection);
                }
            }
        }

        /// <summary>
        /// False while the section set has unsaved changes; otherwise the connection's handlers
        /// decide through the Response of the question arguments.
        /// </summary>
        public bool ValidatedAndSaved
        {
			get
            {
				if (!this.SectionSet.Saved)
					return false;

                CollectionQuestionEventArgs qargs = new CollectionQuestionEventArgs(this);
                this.Connection.OnCollectionValidatedAndSaved(qargs);
                if (!qargs.Response)
                    return false;

				return true;
            }
        }
		/// <summary>
		/// Writes the pending save commands to a file chosen by the user instead of sending them.
		/// The file also holds the collection path, the key of the newest action and, when an
		/// annotation is required, one change description per changed object. RestoreChanges later
		/// reads these.
		/// </summary>
		internal void BackupValidatedChanges()
		{
            SaveFileDialog f = new SaveFileDialog();
            f.Title = "Backup Changes";
            f.DefaultExt = ".xml";
            f.Filter = "XML Documents (*.xml)|*.xml|All Files (*.*)|*.*";
            f.FileName = "Backup.xml";
            f.OverwritePrompt = true;
            f.CheckPathExists = true;
            if (f.ShowDialog() == DialogResult.OK)
            {
				bool annotateChanges = false;
				bool annotationRequired = false;

                XmlDocument doc = new XmlDocument();
                this.CalcAnnotationLevels(ref annotateChanges, ref annotationRequired);
				this.AppendSaveCommand(doc, "", annotationRequired);
				// The document has no root when no command was appended, and then no bookkeeping
				// elements are added.
				if (doc.FirstChild != null)
                {
					XmlElement backupElement = (XmlElement)doc.FirstChild.AppendChild(doc.CreateElement("backupChanges"));
					this.AppendPath(backupElement);

					XmlElement lastActionElement = (XmlElement)doc.FirstChild.AppendChild(doc.CreateElement("lastAction"));
					lastActionElement.SetAttribute("key", ((ENCAction)this.Actions[this.Actions.Count - 1]).Key.ToString());

					if (annotationRequired)
					{
						string description = Description(DescriptionUsages.RefreshLabel);
						string changeDescription;
						foreach (IENObject co in this.ChangedContents)
						{
							changeDescription = co.Description(DescriptionUsages.RefreshLabel);
							// Removes the collection description plus four more characters from
							// the end of each object description. For example, a 30-character
							// object description with a 20-character collection description keeps
							// its first 6 characters. Shorter results are left whole.
							if (changeDescription.Length - description.Length - 4 > 0)
								changeDescription = changeDescription.Substring(0, changeDescription.Length - description.Length - 4);
							doc.FirstChild.AppendChild(doc.CreateElement("changeDescription")).InnerText = changeDescription;
						}
					}
                }
                doc.Save(f.FileName);
            }
		}

		/// <summary>
		/// The annotating handlers may cancel or preset the text. The dialog repeats until the user
		/// confirms, with a message after each refusal. The annotated handlers may cancel before
		/// the text is applied to the newest action.
		/// </summary>
		internal void GetRequiredAnnotation()
        {
			string annotation = "";
			bool annotationRequired = true;

			bool formResult = false;

			if (!(this is IConfigurationCollection))
			{
				CollectionAnnotatingEventArgs annotArgs = new CollectionAnnotatingEventArgs(this, true, annotation, annotationRequired);
				((ENCCollectionType)this.CollectionType).OnAnnotatingCollection(annotArgs);
				if (annotArgs.Cancel)
				{
					return;
				}
				annotation = annotArgs.Annotation;
				annotationRequired = annotArgs.AnnotationRequired;
			}

			while (!formResult)
			{
				using (frmAnnotateChanges f = new frmAnnotateChanges())
				{
					f.Initialize(this, annotationRequired, annotation, true, false);
					formResult = (f.ShowDialog() == DialogResult.OK);
					if (!formResult)
						MessageBox.Show(string.Format("Sorry, an annotation is required for changes made to {0}.", Description()), "Annotate Changes");
					else
						annotation = f.Annotation;
				}
			}
			if (!(this is IConfigurationCollection))
			{
				CollectionAnnotatedEventArgs annotArgs = new CollectionAnnotatedEventArgs(this, true, annotation, annotationRequired);
				((ENCCollectionType)this.CollectionType).OnAnnotatedCollection(annotArgs);
				if (annotArgs.Cancel)
				{
					return;
				}
				annotation = annotArgs.Annotation;
				annotationRequired = annotArgs.AnnotationRequired;
			}

			((ENCAction)this.Actions[this.Actions.Count - 1]).Annotate(annotation, false);
        }




		/// <summary>
		/// The new version is looked up as create/transition under the parent of the first result;
		/// its absence raises ArgumentException.
		/// </summary>
		public void AppendConfigurationVersion(XmlNodeList resultList)
		{
			XmlElement transitionElement = (XmlElement)resultList[0].ParentNode.SelectSingleNode("create/transition");
			if (transitionElement == null)
				throw new ArgumentException("a new version was not created as expected");

			((ENCActions)this.Actions).AppendVersion(transitionElement);

			this.Connection.OnActionAdded(this);
		}
		/// <summary>
		/// True when there is no state or the state allows saving new content.
		/// </summary>
		private bool CanAddByState
        {
			get
            {
				return (this.State == null || this.State.NewAnnotationLevel != AnnotationLevel.UNSAVABLE);
            }
        }
		/// <summary>
		/// Expands each stored template by replacing [Object] with the object's developer-context
		/// description. For example, the default template Changed [Object] becomes Changed followed
		/// by that description.
		/// </summary>
		internal IEnumerable<string> ChangeDescriptions
        {
			get
            {
				List<string> changeDescriptions = new List<string>();

				string devContext;
				foreach (KeyValuePair<IENContentObject, List<string>> kv in this.mChangeDescriptions)
                {
					devContext = ((IENObject)kv.Key).Description((DescriptionUsages) TextFormats.DEVELOPER_CONTEXT);
					foreach (string template in kv.Value)
						changeDescriptions.Add(template.Replace("[Object]", devContext));
                }
				return changeDescriptions;
            }
        }

		internal bool HasAttemptedSave
		{
			get
			{
				return this.hasAttemptedSave;
			}
			set
			{
				this.hasAttemptedSave = value;
			}
		}

		/// <summary>
		/// Prepares a freshly created collection: an empty child list known to be empty, zero inbox
		/// and note counts, and the given reference as its only parent. This avoids later server
		/// queries.
		/// </summary>
		internal void InitChildren(IReference initialParent)
		{
			this.mChildren = new ENSortedList<int, IReference>();
			this.listedChildren = new List<IReference>();

			this.mHasChildrenChecked = true;
			this.mHasChildren = false;

			this.inboxSectionCount = 0;
			this.noteSectionCount = 0;

			this.mParents = new ENList<IReference>();
			if (initialParent != null)
				this.mParents.Add(initialParent); // ignore any additional parents
		}

		/// <summary>
		/// Rebuilds the listed view from the already loaded children, which must not be null, and
		/// notifies the connection.
		/// </summary>
		public void InvalidateChildList()
		{
			this.CheckListedChildren();
			this.Connection.OnChildListInvalidated(this);
		}

		/// <summary>
		/// The next Children or HasChildren read loads the children again; the inbox count is also
		/// forgotten, but the note count is kept.
		/// </summary>
		internal void InvalidateCachedChildren()
		{
			this.mChildren = null;
			this.listedChildren = null;
			this.mHasChildrenChecked = false;
			this.inboxSectionCount = -1;
		}

		internal void InvalidateCachedParents()
		{
			this.mParents = null;
		}

		/// <summary>
		/// Mirrors this collection, then each child collection depth first, then each child
		/// reference. An already mirrored collection returns at once, which also ends the walk when
		/// a collection is reached again through another reference.
		/// </summary>
		internal void MirrorTree()
		{
			if (this.IsMirrored)
				return;

			this.Connection.OfflineConnection.Mirror(this);
			this.mIsMirrored = true;
			this.mIsMirroredInitialized = true;

			if (this.HasChildren)
			{
				foreach (ENCReference r in this.Children)
				{
					((ENCCollection)r.Target).MirrorTree();
					this.Connection.OfflineConnection.Mirror(r, false);
				}
			}
		}

		/// <summary>
		/// Names longer than 255 characters are rejected. The name must also differ, ignoring case,
		/// from every other child of the collection that holds this collection's container
		/// reference. Root collections skip the uniqueness check.
		/// </summary>
		protected internal virtual void CheckNewName(string newName)
		{
			if (newName.Length > 255)
				throw new ArgumentException("the name \"" + newName + "\" is too long (the name of a " + this.ContainerTypeName.ToLower() + " cannot be more than " +
					(255).ToString() + " characters)");

			if (this.Container != null)
			{
				foreach (ENCReference r in this.Container.Container.Children)
					if (r.Target != this && r.Name.ToLower() == newName.ToLower())
						throw new ArgumentException("the name \"" + newName + "\" is already in use within the " + this.Container.Container.Description());
			}
		}

		/// <summary>
		/// True when the reference name starts with the old name, ignoring case, and the rest is
		/// empty or a whole number after trimming. For example, with the old name Plate, Plate and
		/// plate 2 match, while Plate A and Plates do not.
		/// </summary>
		private bool IsRenamableReference(IReference r, string oldName)
		{
			// read: this reference's target's name is consistent with this collection's old name

			if (r.Name.Length < oldName.Length)
				return false;

			if (string.Compare(r.Name.Substring(0, oldName.Length), oldName, true) != 0)
				return false;

			if (r.Name.Length == oldName.Length)
				return true;

			int dummy;
			if (int.TryParse(r.Name.Substring(oldName.Length).Trim(), out dummy))
				return true;

			return false;
		}

		/// <summary>
		/// A handler may cancel silently. The new name is checked, applied and saved; a failed save
		/// restores the old name, also on a section type's first section, and rethrows. Online, the
		/// container reference and every parent reference named after the old name are renamed too,
		/// keeping their suffix. A clash raises ArgumentException after restoring and saving the
		/// old collection name.
		/// </summary>
		public virtual void Rename(string newName)
		{
			ReferenceRenamingEventArgs rrargs;
			if (this.Container != null && !(this is IConfigurationCollection))
			{
				rrargs = new ReferenceRenamingEventArgs(this.Container, newName);
				((ENCCollectionType)this.CollectionType).OnRenamingReference(rrargs);
				if (rrargs.Cancel)
					return;
			}

			this.CheckNewName(newName);

			string oldName = this.Name;
			this.Name = newName;

			if (this is ISectionType)
				((ENCSection) ((ISectionType) this).SectionSet[0]).Rename(newName);

			try
			{
				this.Save();
			}
			catch (Exception)
			{
				this.Name = oldName;
				if (this is ISectionType)
					((ENCSection) ((ISectionType) this).SectionSet[0]).Rename(oldName);

				throw;
			}

			if (this.Connection.IsConnected) // offline collections can only have one parent
			{
				foreach (ENCReference r in Parents)
				{
					if (r == this.Container || this.IsRenamableReference(r, oldName))
					{
						try
						{
							string newReferenceName;

							// if the parent reference was named for this collection, it will follow its name,
							//else, it will keep its own name and assume previous relationship between this
							//collection and its reference name has lapsed.

							if (r == this.Container)
								newReferenceName = newName;
							else if (r.Name.Length <= oldName.Length)
                                newReferenceName = newName; // this shouldn't happen because we checked earlier
                            else
								newReferenceName = newName + r.Name.Substring(oldName.Length);

							foreach (ENCReference er in r.Container.Children)
								if (er != r && er.Name.ToLower() == newReferenceName.ToLower())
									throw new ArgumentException("the name \"" + newReferenceName + "\" is already in use within the " + r.Container.Description());

							r.Rename(newReferenceName);
						}
						catch (Exception)
						{
							this.Name = oldName;
							this.Save();
							throw;
						}
					}
				}
			}

			if (this.Container != null && !(this is IConfigurationCollection))
			{
				ReferenceEventArgs rargs = new ReferenceEventArgs(this.Container);
				((ENCCollectionType)this.CollectionType).OnReferenceRenamed(rargs);
			}

			// Offline or mirrored collections also keep their name in the offline store so it can
			// be shown while disconnected.
			if (this.IsMirrored || !Connection.IsConnected)
				this.Connection.OfflineConnection.CacheCollectionName(this);
		}

		/// <summary>
		/// Saves a configuration object as its own version. READ_WRITE is required. [Object] in the
		/// annotation becomes the object's description. The version command sits at index 0, so the
		/// batch is sent only when the object added at least one command, and results are paired
		/// with commands by position from 1.
		/// </summary>
		public void SaveConfigurationObject(IENCConfigurationObject obj, string annotation)
		{
			if (this.PrivilegeLevel < PrivilegeLevel.READ_WRITE)
				throw new System.Security.SecurityException("you do not have permission to save changes to " + this.Description());

			try
			{
				XmlDocument doc = new XmlDocument();
				annotation = annotation.Replace("[Object]", obj.Description());
				this.AppendCreateVersionCommand(doc, annotation, false);
				obj.AppendSaveCommand(doc);

				XmlNodeList commands = doc.DocumentElement.SelectNodes("*");

				if (commands.Count > 1)
				{
					XmlElement resultList = this.Connection.DoCommands(doc);
					XmlNodeList results = resultList.SelectNodes("*");

					this.AppendConfigurationVersion(results);
					
					for (int resultIndex = 1; resultIndex < commands.Count; resultIndex++)
					{
						IENObject contentObject;

						if (commands[resultIndex].LocalName == "setData")
						{
							contentObject = this.Connection.Resolve((XmlElement)commands[resultIndex].SelectSingleNode("object/*"));
							((IENCollectionObject)contentObject).OnSaved((XmlElement)results[resultIndex]);
						}
						else if (commands[resultIndex].LocalName == "create")
						{
							contentObject = this.Connection.Resolve((XmlElement)commands[resultIndex].SelectSingleNode("targetPath/*"));
							((IENCollectionObject)contentObject).OnSaved((XmlElement)results[resultIndex]);
						}
						else
						{
							XmlElement notifyElement = (XmlElement)commands[resultIndex].SelectSingleNode("notify/*");
							if (notifyElement != null)
							{
								contentObject = this.Connection.Resolve(notifyElement);
								((IENCollectionObject)contentObject).OnSaved((XmlElement)results[resultIndex]);
							}
						}
					}
					this.Connection.OnActionAdded(this);
				}
			}
			catch (Exception e)
			{
				throw FrameworkException.Propagate("while saving " + ((IENObject)obj).Description() + ", " + e.Message, e);
			}
		}

		/// <summary>
		/// Scans from the newest action down to index 1 for the latest transition; when none is
		/// found, the first action is returned whatever its kind.
		/// </summary>
		public IAction StateEntryTransition
		{
			get
			{
				for (int i = this.Actions.Count - 1; i > 0; i--)
				{
					if (this.Actions[i] is ITransition)
						return this.Actions[i];
				}
				return this.Actions[0];
			}
		}


		/// <summary>
		/// The caller's data element is added by appending its serialized XML to the data element's
		/// inner XML, after the owner, type, template and security attributes. The name is set only
		/// when non-empty, and the type element only when a type is given.
		/// </summary>
		private XmlDocument GetAddCollectionCommand(ICollectionType ct, bool isTemplate, bool inheritsSecurity, Key ownerKey, string newName, XmlElement newData)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement addCollectionCommand = XmlCommand.CreateCreateCommand(doc, "collection", "end", this);
			XmlElement data = (XmlElement)addCollectionCommand.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("ownerKey", ownerKey.ToString());
			if (ct != null)
			{
				XmlElement collectionTypeElement = (XmlElement)data.AppendChild(doc.CreateElement("collectionType"));
				collectionTypeElement.SetAttribute("key", ct.Key.ToString());
			}
			data.SetAttribute("isTemplate", XmlConvert.ToString(isTemplate));
			data.SetAttribute("inheritsSecurity", XmlConvert.ToString(inheritsSecurity));
			if (newName.Length > 0)
				data.SetAttribute("name", newName);
			data.InnerXml += newData.OuterXml;
			return doc;
		}

		/// <summary>
		/// Creates a new original child collection. The new type's OnAddingCollection and then this
		/// type's OnAddingChildCollection may cancel or change name, owner and index. The
		/// collection is created online through a create command, or offline in the offline store.
		/// It is then initialized as an empty child whose only parent is the new reference.
		/// </summary>
		public ICollection AddCollection(ICollectionType collectionType, bool isTemplate, bool inheritsSecurity, Key ownerKey, string newName, XmlElement newData)
        {
			if (newData == null)
				newData = new XmlDocument().CreateElement("collection");

			if (!this.IsEditable)
				throw new FrameworkException("the " + this.Description() + " can not be modified");

			StatusEventArgs statusArgs = this.Connection.StartStatus(string.Format("Adding {1} \"{0}\"", newName, collectionType.Name));
			try
			{
				int index = this.Children.Count;
				CollectionAddingEventArgs adArgs = new CollectionAddingEventArgs(this, collectionType, isTemplate, ownerKey, newName, index, newData);
				((ENCCollectionType)collectionType).OnAddingCollection(adArgs);
				if (adArgs.Cancel)
				{
					throw new OperationCanceledException();
				}
				((ENCCollectionType)this.CollectionType).OnAddingChildCollection(adArgs);
				if (adArgs.Cancel)
				{
					throw new OperationCanceledException();
				}
				newName = adArgs.NewName;
				ownerKey = adArgs.OwnerKey;
				index = adArgs.Index;

				this.Connection.ShowStatus(string.Format("Adding {1} \"{0}\"", newName, collectionType.Name));

				IReference reference;
				bool offlineKeyInNewData;
				

				if (this.Connection.IsConnected)
				{
					XmlElement resultElement = this.Connection.DoCommands(this.GetAddCollectionCommand(collectionType, isTemplate, inheritsSecurity, ownerKey, newName, newData));

					XmlElement referenceElement = (XmlElement)resultElement.SelectSingleNode("create/reference");
					reference = ((ENCReferences)this.Connection.References)[referenceElement];
				}
				else
					reference = this.Connection.OfflineConnection.AddOfflineCollection(this, collectionType, isTemplate, inheritsSecurity, ownerKey, newName, newData);

				((ENCCollection) reference.Target).InitChildren(reference);
				this.CacheChildReference(reference);

				// newData cannot be null here because it was replaced by an empty element above,
				// so only the attribute test matters.
				offlineKeyInNewData = (newData != null && newData.HasAttribute("offlineKey"));
				if (offlineKeyInNewData)
					((ENCCollection)reference.Target).OfflineKey = new Key(newData.GetAttribute("offlineKey"));

				if (this.Connection.IsConnected && this.Connection.OfflineConnection != null)
				{
					// The new collection is mirrored when this collection's children are mirrored,
					// or when an offline or user-configuration collection is added directly under
					// the user's home collection.
					if (this.HasMirroredChildren || 
						(this == this.Connection.LoggedInUserHomeCollection &&
						 (collectionType == this.Connection.CollectionTypes.OfflineCollectionType || collectionType == this.Connection.CollectionTypes.UserConfigurationCollectionType)))
					{
						((ENCCollection) reference.Target).MirrorTree();
						this.Connection.OfflineConnection.Mirror(reference, offlineKeyInNewData);
					}
				}

				ICollection addedCollection = reference.Target;

				CollectionAddedEventArgs addArgs = new CollectionAddedEventArgs(this, addedCollection, newData);
				((ENCCollectionType)collectionType).OnAddedCollection(addArgs);
				((ENCCollectionType)this.CollectionType).OnAddedChildCollection(addArgs);

				this.Connection.OnReferenceAdded(addedCollection.Container);

				return addedCollection;
			}
			finally
			{
				this.Connection.EndStatus(statusArgs);
			}
        }

		/// <summary>
		/// Positions in the command are one-based, so an index of 4 is sent as 5; a negative index
		/// omits the position. Empty name and path are omitted too.
		/// </summary>
		private XmlDocument AppendAddReferenceCommand(XmlDocument doc, ICollection target, string newName, string path, int index)
		{
			XmlElement addCommand = XmlCommand.CreateCreateCommand(doc, "reference", "end", this);
			XmlElement data = (XmlElement)addCommand.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("targetKey", target.Key.Value.ToString());
			if (newName.Length > 0)
				data.SetAttribute("name", newName);
			if (path.Length > 0)
				data.AppendChild(doc.CreateElement("path")).InnerXml = path;
			if (index >= 0)
				data.SetAttribute("position", (index + 1).ToString());

			return doc;
		}
		/// <summary>
		/// These overloads append at the end, using the current child count as the zero-based
		/// index.
		/// </summary>
		public IReference AddReference(ICollection target)
		{
			return this.AddReference(target, target.Name, "", this.Children.Count);
		}

		public IReference AddReference(ICollection target, string newName)
		{
			return this.AddReference(target, newName, "", this.Children.Count);
		}

		public IReference AddReference(ICollection target, string newName, string path)
		{
			return this.AddReference(target, newName, path, this.Children.Count);
		}

		/// <summary>
		/// Adds a non-original reference to an existing collection; this needs the server, so
		/// offline calls are refused. Handlers of the target's type may cancel or change name, path
		/// and index, except for section types. The target's cached parents are invalidated because
		/// it has gained a parent.
		/// </summary>
		public IReference AddReference(ICollection target, string newName, string path, int index)
		{
			if (!this.IsEditable)
				throw new InvalidOperationException("the " + this.Description() + " can not be modified");

			if (!this.Connection.IsConnected)
				throw new InvalidOperationException("references to existing collections can not be created offline");

			if (!this.CanAddReference(target))
				throw new InvalidOperationException("copying a reference to a " + target.CollectionType.Name.ToLower() + " into this " + this.CollectionType.Name.ToLower() + " is not allowed");
			if (!(target is ISectionType))
			{
				ReferenceAddingEventArgs radargs = new ReferenceAddingEventArgs(this, target, newName, path, index);
				((ENCCollectionType)target.CollectionType).OnAddingReference(radargs);
				if (radargs.Cancel)
					throw new OperationCanceledException();

				newName = radargs.NewName;
				path = radargs.Path;
				index = radargs.Index;
			}

			// Computed before the reference exists: true when this collection mirrors its children
			// but the target is not yet mirrored, in which case the target's whole tree is
			// mirrored below.
			bool extendOfflineCollection = (this.Connection.OfflineConnection != null && this.HasMirroredChildren && !((ENCCollection) target).IsMirrored);

			XmlDocument doc = new XmlDocument();
			XmlElement resultElement =
				this.Connection.DoCommands(this.AppendAddReferenceCommand(doc, target, newName, path, index));

			XmlElement referenceElement = (XmlElement)resultElement.SelectSingleNode("create/reference");
			ENCReference reference = (ENCReference) ((ENCReferences)this.Connection.References)[referenceElement];
			this.CacheChildReference(reference);
			((ENCCollection) target).InvalidateCachedParents();

			if (extendOfflineCollection)
			{
				StatusEventArgs statusArgs = this.Connection.StartStatus(string.Format("Caching {0} And Contents Offline", target.Description(DescriptionUsages.RefreshLabel)));
				try
				{
					((ENCCollection) target).MirrorTree();
				}
				finally
				{
					this.Connection.EndStatus(statusArgs);
				}
			}

			if (this.HasMirroredChildren)
				this.Connection.OfflineConnection.Mirror(reference, false);

			if (!(target is ISectionType))
			{
				ReferenceAddedEventArgs raargs = new ReferenceAddedEventArgs(this, reference);
				((ENCCollectionType)target.CollectionType).OnAddedReference(raargs);
			}
			
			this.Connection.OnReferenceAdded(reference);
			return reference;
		}

		/// <summary>
		/// Builds the duplicate command placing the copy at the end of this collection. The
		/// caller's data is imported into this document first, since XmlDocument refuses to append
		/// a node owned by another document.
		/// </summary>
		private XmlDocument DuplicateCollectionCommand(IENObject srcObject, Key ownerKey, XmlElement newData, bool deepCopy)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement duplicateCommand = XmlCommand.CreateDuplicateCommand(doc, srcObject, "end", this);
			XmlElement dataElement = (XmlElement)duplicateCommand.AppendChild(doc.CreateElement("data"));
			dataElement.SetAttribute("ownerKey", ownerKey.ToString());
			dataElement.SetAttribute("deepCopy", XmlConvert.ToString(deepCopy));
			dataElement.AppendChild(doc.ImportNode(newData, true));
			return doc;
		}

		/// <summary>
		/// Builds a copy name. For example, Plate gives Plate copy; Plate copy stays Plate copy;
		/// Plate copy 2 gives Plate copy 3. The base is cut so the result never exceeds 255
		/// characters.
		/// </summary>
		private string GetCopyName(string srcName)
        {
			// By default, return the name of the original, with the characters ' copy' appended.

			int lastIndex;
			string newNameTerm;
			int newNameLength;

			if (srcName.Length > 5 && srcName.EndsWith(" copy", StringComparison.CurrentCultureIgnoreCase))
            {
				newNameLength = srcName.Length - 5;
				newNameTerm = " copy";
            }
            else
            {
				newNameLength = srcName.Length;
				newNameTerm = " copy";

				lastIndex = srcName.LastIndexOf(" copy ");
				int suffix;
				if (lastIndex > 0 && int.TryParse(srcName.Substring(lastIndex + 6), out suffix) && suffix > 0)
                {
						newNameTerm = " copy " + (suffix + 1).ToString();
						newNameLength = lastIndex;
                }

            }

			// Constraint on name length before append
			if (newNameLength > 255 - newNameTerm.Length)
				newNameLength = 255 - newNameTerm.Length;

			return srcName.Substring(0, newNameLength) + newNameTerm;
		}

		/// <summary>
		/// Tries the duplicate first with the source's template flag, then with the opposite flag.
		/// When neither is allowed it throws InvalidOperationException. It returns the container
		/// reference of the new collection.
		/// </summary>
		public IReference DuplicateCollection(ICollection source, Key ownerKey, XmlElement newData, bool deepCopy)
        {
			IReference dstRef;
			ICollection dstCol;

			if (this.CanDuplicateOriginal(source, source.IsTemplate))
            {
				dstCol = this.DuplicateCollection(source, source.IsTemplate, ownerKey, newData, deepCopy);
				dstRef = dstCol.Container;
            }
			else if (source.IsTemplate && this.CanDuplicateOriginal(source, false))
            {
				dstCol = this.DuplicateCollection(source, false, ownerKey, newData, deepCopy);
				dstRef = dstCol.Container;
            }
			else if (!source.IsTemplate && this.CanDuplicateOriginal(source, true))
            {
				dstCol = this.DuplicateCollection(source, true, ownerKey, newData, deepCopy);
				dstRef = dstCol.Container;
			}
			else
				throw new InvalidOperationException("copying " + source.Description() + " into this "+ this.CollectionType.Name.ToLower() + " is not allowed");

			return dstRef;
		}

		/// <summary>
		/// Collection types and section types cannot be duplicated. The connection is asked to save
		/// the source first. Offline, the copy is built from the source's export data under a
		/// unique name. Online, a duplicate command is sent with the chosen owner, name, template
		/// flag and deep-copy choice. Either way the new reference is cached as a child, and the
		/// duplicated event receives the data used.
		/// </summary>
		public ICollection DuplicateCollection(ICollection source, bool isTemplate, Key ownerKey, XmlElement newData, bool deepCopy)
		{
			XmlElement dataElement;
			string newName;

			if (source is ICollectionType)
				throw new InvalidOperationException("duplicating collection types is not supported");

			if (source is ISectionType)
				throw new InvalidOperationException("duplicating section types is not supported");

			this.Connection.SaveCollection(source);

			StatusEventArgs statusArgs = this.Connection.StartStatus(string.Format("Duplicating {0}", ((IENObject)source).Description(DescriptionUsages.RefreshLabel)));
			try
			{
				if (newData == null)
					newData = new XmlDocument().CreateElement("collection");

				IReference result;

				// Offline
				if (!Connection.IsConnected)
				{
					string adjustedName;

					XmlDocument exportDoc = new XmlDocument();
					XmlElement exportElement = exportDoc.CreateElement("object");
					((IENObject)source).AppendData(exportElement, "export");
					dataElement = (XmlElement) exportElement.FirstChild;

					// The name comes from the data when non-empty. A copy inside the source's own
					// container gets a copy name; otherwise the source name is kept. An empty name
					// becomes Untitled followed by the type name, then made unique.
					if (newData.HasAttribute("name") && newData.GetAttribute("name").Length > 0)
						newName = newData.GetAttribute("name");
					else if (source.Container == null)
						newName = source.Name;
					else if (source.Container.Container == this)
						newName = this.GetCopyName(source.Name);
					else
						newName = source.Name;

					if (newName.Length == 0)
						adjustedName = Connection.OfflineConnection.GetUniqueOfflineReferenceName(this, "Untitled " + source.CollectionType.Name);
					else
						adjustedName = Connection.OfflineConnection.GetUniqueOfflineReferenceName(this, newName);

					dataElement.SetAttribute("name", adjustedName);
					CollectionDuplicatingEventArgs dupArgs = new CollectionDuplicatingEventArgs(this, source, isTemplate, ownerKey, adjustedName, dataElement);
					((ENCCollectionType)source.CollectionType).OnDuplicatingCollection(dupArgs);
					if (dupArgs.Cancel)
					{
						throw new OperationCanceledException();
					}
					adjustedName = dupArgs.NewName;
					ownerKey = dupArgs.OwnerKey;


					dataElement.SetAttribute("name", adjustedName);
					result = Connection.OfflineConnection.DuplicateOfflineCollection(this, source.CollectionType, isTemplate, true, ownerKey, adjustedName, dataElement);
					((ENCCollection)result.Target).InitChildren(result);
					this.CacheChildReference(result);
				}
				else
				{ // on server
					// newData was already replaced when null, so this test never fires; the name
					// is read from the data, or left empty for the server to choose.
					if (newData == null)
						newData = new XmlDocument().CreateElement("collection");

					if (newData.HasAttribute("name"))
						newName = newData.GetAttribute("name");
					else
						newName = "";

					CollectionDuplicatingEventArgs dupArgs = new CollectionDuplicatingEventArgs(this, source, isTemplate, ownerKey, newName, newData);
					((ENCCollectionType)source.CollectionType).OnDuplicatingCollection(dupArgs);
					if (dupArgs.Cancel)
					{
						throw new OperationCanceledException();
					}
					ownerKey = dupArgs.OwnerKey;
					newName = dupArgs.NewName;
					if (newName.Length > 0)
						newData.SetAttribute("name", newName);
					newData.SetAttribute("isTemplate", XmlConvert.ToString(isTemplate));

					XmlElement resultElement = this.Connection.DoCommands(this.DuplicateCollectionCommand(source, ownerKey, newData, deepCopy));
					XmlElement referenceElement = (XmlElement)resultElement.SelectSingleNode("*/reference");

					result = ((ENCReferences)this.Connection.References)[referenceElement];
					// A copy placed into a mirrored collection is mirrored together with its
					// reference.
					if (this.Connection.OfflineConnection != null && this.IsMirrored)
					{
						((ENCCollection)result.Target).MirrorTree();
						this.Connection.OfflineConnection.Mirror(result, false);
					}

					this.CacheChildReference(result);

					dataElement = newData;
				}

				CollectionDuplicatedEventArgs duplicatedArgs = new CollectionDuplicatedEventArgs(this, source, result.Target, dataElement);
				((ENCCollectionType)source.CollectionType).OnDuplicatedCollection(duplicatedArgs);

				this.Connection.OnCollectionDuplicated(result);
				return result.Target;
			}
			finally
			{
				this.Connection.EndStatus(statusArgs);
			}
		}

		/// <summary>
		/// Moves a reference delta positions within its container. A delta of 0 raises
		/// ArgumentOutOfRangeException, and a target outside the list makes the indexer throw. The
		/// handler may change delta, but the swapped neighbour was already chosen, and only the
		/// sign decides before or after. For example, a reference at 2 with delta +1 is placed
		/// after the one at 3, and the two positions are swapped.
		/// </summary>
		public void MoveReference(IReference reference, int delta)
        {
			if (delta == 0)
				throw new ArgumentOutOfRangeException("delta", "the number of positions to move is zero");

			ICollection container = reference.Container;
			int originalReferenceIndex = container.Children.IndexOf(reference);
			ENCReference swappedReference = (ENCReference)container.Children[originalReferenceIndex + delta];
			if (!(reference.Target is IConfigurationCollection))
			{
				ReferenceMovingEventArgs evarg = new ReferenceMovingEventArgs(reference, delta);
				((ENCCollectionType)reference.Target.CollectionType).OnMovingReference(evarg);
				if (evarg.Cancel)
					throw new OperationCanceledException();

				delta = evarg.Delta;
			}
			string position;
			if (delta > 0)
				position = "after";
			else
				position = "before";

			XmlDocument doc = XmlCommand.CreateMoveCommand(reference, position, swappedReference, null);
			this.Connection.DoCommands(doc);

			// Captured before CleanupPosition changes it, so the neighbour can take the moved
			// reference's old position.
			int newReferenceIndex = reference.Index;
			((ENCReference)reference).CleanupPosition(swappedReference.Index);
			swappedReference.CleanupPosition(newReferenceIndex);

			if (this.HasMirroredChildren)
			{
				this.Connection.OfflineConnection.Mirror(reference, false);
				this.Connection.OfflineConnection.Mirror(swappedReference, false);
			}

			if (!(reference.Target is IConfigurationCollection))
			{
				ReferenceEventArgs edargs = new ReferenceEventArgs(reference);
				((ENCCollectionType)reference.Target.CollectionType).OnMovedReference(edargs);
			}

			this.InvalidateCachedChildren();

			this.Connection.OnReferenceMoved(reference, delta);
		}

		/// <summary>
		/// Moves a reference from another collection to the end of this one. A name already used
		/// here, ignoring case, raises ArgumentException, and the handler may cancel. After the
		/// server move, the reference leaves the old container's cache and takes its new position.
		/// This cache is invalidated, and the target's autosave intervals are recomputed under this
		/// collection.
		/// </summary>
		public IReference MoveReferenceIn(IReference reference)
        {
			this.Connection.OnReferenceMovingIn((ENCReference) reference, this);
			
			ICollection oldContainer = reference.Container;

			// check for name collision

			foreach (IReference r in Children)
				if (r.Name.ToLower().CompareTo(reference.Name.ToLower()) == 0)
					throw new ArgumentException(string.Format("an item with the name \"{0}\" already exists within {1}", reference.Name, this.Description()));

			if (!(reference.Target is IConfigurationCollection))
			{
				ReferenceMovingInEventArgs evarg = new ReferenceMovingInEventArgs(reference, this);
				((ENCCollectionType)reference.Target.CollectionType).OnMovingReferenceIn(evarg);
				if (evarg.Cancel)
					throw new OperationCanceledException();
			}

			int newIndex = XmlCommand.MoveObject(reference, "end", this, null, this.Connection);

			// Remember that you are a child of one fewer...
			((ENCCollection)oldContainer).RemoveCachedChildReference(reference);

			// ...and a child of one more
			reference.Index = newIndex;
			((ENCReference) reference).SetContainer(this);
			((ENCCollection)reference.Container).InvalidateCachedChildren();

			if (this.Connection.OfflineConnection != null && this.HasMirroredChildren)
			{
				((ENCCollection) reference.Target).MirrorTree();
				this.Connection.OfflineConnection.Mirror(reference, false);
			}

			((ENCCollection)reference.Target).UpdateCachedAutosaveIntervals(this.AutosaveInterval, reference.Target.MaxAutosaveInterval);

			if (!(reference.Target is IConfigurationCollection))
			{
				ReferenceMovedInEventArgs evarg = new ReferenceMovedInEventArgs(reference, oldContainer);
				((ENCCollectionType)reference.Target.CollectionType).OnMovedReferenceIn(evarg);
			}

			this.Connection.OnReferenceMovedIn(reference, (ENCCollection) oldContainer);

			return reference;
        }

		/// <summary>
		/// Removes a cached child and closes the gap. The reference must sit at its own index,
		/// otherwise InvalidOperationException reports the one-based position. Every later child
		/// then moves down one. For example, removing key 1 from keys 0 to 3 turns 2 into 1 and 3
		/// into 2. The mirror removal uses the position from before the shift.
		/// </summary>
		private void RemoveCachedChildReference(IReference r)
        {
			int removedChildIndex = this.mChildren.IndexOfValue(r);
			if (this.mChildren.Count <= r.Index)
			{
				throw new InvalidOperationException(string.Format("invalid array of children when removing {0} (position {1} of {2}) from {3}",
					r.Description(), r.Index + 1, this.mChildren.Count, this.Description()));
			}
			if (this.mChildren[r.Index] != r)
			{
				throw new InvalidOperationException(string.Format("invalid array of children when removing {0} (position {1} is {2}) from {3}",
					r.Description(), r.Index + 1, this.mChildren[r.Index].Description(), this.Description()));
			}

			this.mChildren.Remove(r.Index);
			this.listedChildren.Remove(r);
			this.mHasChildrenChecked = false;
			this.mHasChildren = (this.mChildren.Count > 0);

			if (this.IsMirrored)
				this.Connection.OfflineConnection.RemoveChildReferenceMirror((ENCReference) r, this, removedChildIndex);

			// Each later child is taken out and re-added under its new key; since the new key is
			// one below its old one, the sorted order and the loop position stay in step.
			for (int i = removedChildIndex; i < this.mChildren.Count; i++)
			{
				// adjust the indices of the remaining children
				ENCReference r2 = (ENCReference)this.mChildren.Values[i];
				int oldIndex = r2.Index;
				this.mChildren.Remove(oldIndex);
				r2.CleanupPosition(oldIndex - 1);
				this.mChildren.Add(r2.Index, r2);
			}
        }

		/// <summary>
		/// Loads the children first so the cache removal can find the reference, deletes the
		/// reference on the server, and invalidates the target's parents.
		/// </summary>
		private void RemoveObject(IReference reference)
		{
			XmlDocument doc = new XmlDocument();
			
			this.CheckChildren();
			XmlCommand.CreateDeleteCommand(reference, doc, null);
			this.Connection.DoCommands(doc);
			this.RemoveCachedChildReference(reference);
			((ENCCollection)reference.Target).InvalidateCachedParents();
		}

		/// <summary>
		/// For an auditable collection with sections, a new version is created in the same batch
		/// before the delete; afterwards the collection leaves the connection's collection cache.
		/// </summary>
		protected internal virtual void DoDelete()
		{
			XmlDocument doc = new XmlDocument();

			if (this.SectionSet.Count > 0 && this.IsAuditable)
				this.AppendCreateVersionCommand(doc, "", false);

			XmlCommand.CreateDeleteCommand(this, doc, null);
			this.Connection.DoCommands(doc);
			((ENCCollections)this.Connection.Collections).Remove(this.Key);
		}

		/// <summary>
		/// The container reference is read before deleting so it can still be removed from this
		/// collection's child cache afterwards.
		/// </summary>
		private void RemoveObject(ICollection collection)
		{
			this.CheckChildren();
			IReference container = collection.Container;
			((ENCCollection)collection).DoDelete();
			this.RemoveCachedChildReference(container);
		}

		/// <summary>
		/// Deleting an original reference deletes its target collection, after checking that no
		/// original child holds sections. Deleting any other reference removes only the reference.
		/// Any failure raises OnReferenceRemoveFailed and rethrows. OnReferenceRemoved runs outside
		/// the try, so its own failure does not count as a failed removal.
		/// </summary>
		public void RemoveReference(IReference reference)
		{
			ICollection srcTarget = reference.Target;
			this.Connection.OnReferenceRemoving(reference);
			try
			{
				if (!(srcTarget is IConfigurationCollection))
				{
					ReferenceCancelEventArgs deArg = new ReferenceCancelEventArgs(reference);
					((ENCCollectionType)srcTarget.CollectionType).OnDeletingReference(deArg);
					if (deArg.Cancel)
					{
						throw new OperationCanceledException();
					}
				}
				if (reference.IsOriginal)
				{
					this.CheckChildSectionsOnDelete(srcTarget);
					this.RemoveObject(srcTarget);
				}
				else
					this.RemoveObject(reference);

				if (!(srcTarget is IConfigurationCollection))
				{
					ReferenceEventArgs deArg = new ReferenceEventArgs(reference);
					((ENCCollectionType)srcTarget.CollectionType).OnDeletedReference(deArg);

				}
			}
			catch (Exception)
			{
				this.Connection.OnReferenceRemoveFailed(reference);
				throw;
			}
			this.Connection.OnReferenceRemoved(reference);
		}
		/// <summary>
		/// Blocks deletion when any original child has sections; references and originals without
		/// sections do not block.
		/// </summary>
		private void CheckChildSectionsOnDelete(ICollection srcTarget)
        {
			// Note that this restriction could be removed if we add an additional
			// parameter to CanDeleteOriginal and OnDeletingCollection to indicate
			// that we are deleting parents.

			foreach (IReference r in srcTarget.Children)
            {
				if (r.IsOriginal && ((IENSectionSetHost) r.Target).SectionSet.Count > 0)
					throw new FrameworkException("the " + srcTarget.Description() + " cannot be removed from the " + 
						this.Description() + " because " + srcTarget.Description() + " contains an original item that contains sections. " +
						"Auditing rules require that the contained item (" + r.Target.Description() + ") be explicitely deleted");
            }
        }
		/// <summary>
		/// A contained collection is deleted through its parent's RemoveReference; a missing
		/// container reference raises SecurityException. A root collection raises its own deleting
		/// event, which may cancel, checks its children and deletes itself. Connection failure and
		/// success events bracket both paths.
		/// </summary>
		internal void Delete()
		{
			this.Connection.OnCollectionDeleting(this);
			try
			{
				if (this.ContainerKey != null)
				{
					if (this.Container == null)
						throw new System.Security.SecurityException("you do not have permission to remove this collection from its container");
					
					((ENCCollection)this.Container.Container).RemoveReference(this.Container);
				}
				else
				{
					if (!(this is IConfigurationCollection))
					{
						CollectionCancelEventArgs delArg = new CollectionCancelEventArgs(this);
						((ENCCollectionType)this.CollectionType).OnDeletingCollection(delArg);
						if (delArg.Cancel)
						{
							throw new OperationCanceledException();
						}
					}

					this.CheckChildSectionsOnDelete(this);

					this.DoDelete();

					if (!(this is IConfigurationCollection))
					{

						CollectionEventArgs delArg = new CollectionEventArgs(this);
						((ENCCollectionType)this.CollectionType).OnDeletedCollection(delArg);
					}
				}
			}
			catch (Exception)
			{
				this.Connection.OnCollectionDeleteFailed(this);
				throw;
			}
			this.Connection.OnCollectionDeleted(this);
		}
		protected override string DescriptionNoun
		{
			get
			{
				return this.CollectionType.Name.ToLower();
			}
		}
		protected override string TitleNoun
		{
			get
			{
				return this.CollectionType.Name;
			}
		}
		protected override string NodeName
		{
			get
			{
				if (this is ICollectionType)
				{
					return "collectionTypeCollection";
				}
				return "collection";
			}
		}

		/// <summary>
		/// Builds an unattached collection element with the collection's attributes. Offline depth
		/// puts the key under an offline attribute and always uses the plain collection element
		/// name, and export omits the key. Save depth writes only name, autosave maximum and, for
		/// administrators, inheritsSecurity. Other depths add type, template flag, owner,
		/// container, autosave interval, security flag, and isActive only when false.
		/// </summary>
		private XmlElement XmlAttributes(XmlElement rootNode, string depth)
		{
			XmlDocument doc = rootNode.OwnerDocument;
			XmlElement cNode;
			if (this is ICollectionType && depth != "offline")
				cNode = doc.CreateElement("collectionTypeCollection");
			else
				cNode = doc.CreateElement("collection");
			if (depth == "offline")
				cNode.SetAttribute("offline", Key.ToString());
			else if (depth != "export" && this.Key != null)
				cNode.SetAttribute("key", this.Key.ToString());

			cNode.SetAttribute("name", this.Name);
			if (this.mMaxAutosaveInterval > 0)
				cNode.SetAttribute("maxAutosaveInterval", this.mMaxAutosaveInterval.ToString());

			if (depth == "save")
			{
				if (this.PrivilegeLevel == PrivilegeLevel.ADMINISTER)
					cNode.SetAttribute("inheritsSecurity", XmlConvert.ToString(this.InheritsSecurity));
			}
			else
			{
				if (!(this is ISectionType))
				{
					XmlElement typeElement = (XmlElement)cNode.AppendChild(doc.CreateElement("collectionType"));
					// Export writes the type by name rather than by key, so the file does not
					// carry server keys.
					if (depth == "export")
						typeElement.SetAttribute("name", this.CollectionType.Name);
					else if (this.mCollectionTypeKey != null)
						typeElement.SetAttribute("key", this.mCollectionTypeKey.ToString());
					else
						typeElement.SetAttribute("key", this.CollectionType.Key.ToString());
				}

				if (this.mIsTemplate)
					cNode.SetAttribute("isTemplate", XmlConvert.ToString(this.mIsTemplate));

				if (depth != "export")
				{
					cNode.SetAttribute("ownerKey", this.mOwnerKey.ToString());
					if (this.mContainerKey != null)
						cNode.SetAttribute("containerKey", this.mContainerKey.ToString());

					cNode.SetAttribute("autosaveInterval", this.mAutosaveInterval.ToString());
					
					cNode.SetAttribute("inheritsSecurity", XmlConvert.ToString(this.InheritsSecurity));

					if (!this.mIsActive)
						cNode.SetAttribute("isActive", XmlConvert.ToString(this.mIsActive));
				}
			}
			return cNode;
		}

		/// <summary>
		/// Takes the key from loaded history, else from the last pending transition element, and
		/// only then loads the history.
		/// </summary>
		internal Key MaxActionKey
        {
			get
            {
				if (this.mActions != null)
					return this.mActions[this.mActions.Count - 1].Key;

				if (this.mActionNodeList != null)
					return new Key(((XmlElement)this.mActionNodeList[this.mActionNodeList.Count - 1]).GetAttribute("key"));

				return this.Actions[this.Actions.Count - 1].Key;
            }
        }
		/// <summary>
		/// Serializes the collection for the given depth. Save depths give attributes only, and
		/// referenceTarget adds history and baseline. Every other depth adds child flag, section
		/// counts, section set, privileges, history and type-specific data as the depth requires.
		/// Reading the counts may throw NotSupportedException when they are unknown online.
		/// </summary>
		public override XmlElement AppendData(XmlElement rootNode, string depth)
		{
			XmlElement cNode;

			switch (depth)
			{
				case "save":
				case "saveCollection":
					return (XmlElement)rootNode.AppendChild(this.XmlAttributes(rootNode, "save"));

				case "referenceTarget":
					// if the target is lazy-loaded, the brochure data needs only the immutable attributes...
					cNode = this.XmlAttributes(rootNode, depth);
					rootNode.AppendChild(cNode);

					//...and its version history
					if (this.Connection.IsConnected || this.Key != null)
					{
						foreach (ENCAction a in this.Actions)
							a.AppendData(cNode, depth);
					}

					if (this.mBaselineVersionKey != null)
						((XmlElement) cNode.AppendChild(rootNode.OwnerDocument.CreateElement("baselineVersion"))).SetAttribute("key", this.mBaselineVersionKey.ToString());

					return cNode;
			}

			string subdepth;

			// Startup uses the initialize depth for history and privilege entries while the
			// collection itself is written at startup depth.
			if (depth == "startup")
				subdepth = "initialize";
			else
				subdepth = depth;

			cNode = (XmlElement)rootNode.AppendChild(this.XmlAttributes(rootNode, depth));

			if (depth != "startup" && depth != "export")
				cNode.SetAttribute("hasChildren", XmlConvert.ToString(this.HasChildren));

			cNode.SetAttribute("inboxSectionCount", this.InboxSectionCount.ToString());
			cNode.SetAttribute("noteSectionCount", this.NoteSectionCount.ToString());


			if (depth == "create" || depth == "startup" || depth == "initializeSections")
			{
				if (!this.IsNewOfflineCollection)
					// no permissions are set for new objects
					cNode.SetAttribute("privilegeLevel", ((int)this.PrivilegeLevel).ToString());
			}

			// The singular initializeSection depth writes the section set at initialize depth, and
			// the depth then counts as initialize, so history is still appended below.
			if (depth == "initializeSection")
			{
				depth = "initialize";
				((ENCSectionSet) this.SectionSet).AppendData(cNode, depth);
			}
			else if (depth == "initialize")
			{
				// do nothing
			}
			else if (depth == "startup")
			{
				((ENCSectionSet) this.SectionSet).CheckSections("startup");
				((ENCSectionSet) this.SectionSet).AppendData(cNode, depth);
			}
			else
			{
				((ENCSectionSet) this.SectionSet).AppendData(cNode, depth);

				// Privileges are loaded from the server when not yet loaded and written in the
				// order collection, transition-type, access-state, access-type.
				if (this.Connection.IsConnected && depth != "startup" && depth != "export")
				{
					if (!this.mPrivilegeInstances.IsLoaded)
						this.LoadPrivileges();

					foreach (ENCPrivilegeInstance i in this.mPrivilegeInstances.Items)
						i.AppendData(cNode, subdepth);

					foreach (ENCPrivilegeInstance i in this.mTransitionTypeGrants.Items)
						i.AppendData(cNode, subdepth);

					foreach (ENCPrivilegeInstance i in this.mAccessStateGrants.Items)
						i.AppendData(cNode, subdepth);

					foreach (ENCPrivilegeInstance i in this.mAccessTypeGrants.Items)
						i.AppendData(cNode, subdepth);
				}
			}

			if (depth != "export")
			{
				if (this.Connection.IsConnected || this.Key != null)
				{
					foreach (ENCAction a in this.Actions)
						a.AppendData(cNode, subdepth);

					if (this.mBaselineVersionKey != null)
					{
						XmlElement baselineElement = (XmlElement)cNode.AppendChild(cNode.OwnerDocument.CreateElement("baselineVersion"));
						baselineElement.SetAttribute("key", this.mBaselineVersionKey.ToString());
					}
				}
			}


			// Startup data records the newest action key and, when the inbox has sections, the
			// inbox contents.
			if (depth == "startup" && this.Connection.IsConnected)
            {
				cNode.SetAttribute("lastActionKey", MaxActionKey.ToString());

				if (this.HasInboxSections)
					((ENCInbox)this.Inbox).AppendData(cNode, "startup");
            }

			// A collection type drops the generic collectionType child and appends its own type
			// data, with startup mapped to startupFromCollection.
			if (this is ICollectionType)
			{
				cNode.RemoveChild(cNode.SelectSingleNode("collectionType"));
				((ENCCollectionType)this).AppendData(cNode, (depth == "startup") ? "startupFromCollection" : depth);
			}

			if (depth == "create" || depth == "export")
			{
				if (this is ISectionType)
					((ENCSectionType)this).AppendData(cNode, depth);
			}
			return cNode;
		}
		/// <summary>
		/// An unsaved collection has no key, so it is addressed as a targetCollection element under
		/// its container reference's path.
		/// </summary>
		public override XmlElement AppendPath(XmlElement rootNode, bool isPersistent)
		{
			if (this.Key == null)
			{
				XmlElement pathElement = this.Container.AppendPath(rootNode, isPersistent);
				XmlElement collectionElement = rootNode.OwnerDocument.CreateElement("targetCollection");
				pathElement.AppendChild(collectionElement);
				return collectionElement;
			}
			else
				return base.AppendPath(rootNode, isPersistent);
		}
		/// <summary>
		/// Sends eight requests in a fixed order, a direct and an inherited list for each grant
		/// kind, and reads the results by index 0 to 7 in that same order. Any change to one order
		/// must be matched in the other.
		/// </summary>
		private void LoadPrivileges()
		{
			XmlDocument doc = new XmlDocument();

			this.mPrivilegeInstances.AppendXmlElementCommand(doc, "collectionGrant");
			this.mPrivilegeInstances.AppendXmlElementCommand(doc, "inheritedCollectionGrant");

			this.mPrivilegeInstances.AppendXmlElementCommand(doc, "transitionTypeGrant");
			this.mPrivilegeInstances.AppendXmlElementCommand(doc, "inheritedTransitionTypeGrant");

			this.mPrivilegeInstances.AppendXmlElementCommand(doc, "accessTypeGrant");
			this.mPrivilegeInstances.AppendXmlElementCommand(doc, "inheritedAccessTypeGrant");

			this.mPrivilegeInstances.AppendXmlElementCommand(doc, "accessStateGrant");
			this.mPrivilegeInstances.AppendXmlElementCommand(doc, "inheritedAccessStateGrant");

			XmlElement resultElement = this.Connection.DoCommands(doc);
			XmlNodeList results = resultElement.SelectNodes("*");

			this.mPrivilegeInstances.LoadItems((XmlElement)results[0]);
			this.mInheritedCollectionGrants = this.mPrivilegeInstances.LoadPrivilegeInstances(results[1].SelectNodes("*"));

			this.mTransitionTypeGrants.LoadItems((XmlElement)results[2]);
			this.mInheritedTransitionTypes = this.mTransitionTypeGrants.LoadPrivilegeInstances(results[3].SelectNodes("*"));

			this.mAccessTypeGrants.LoadItems((XmlElement)results[4]);
			this.mInheritedAccessTypeGrants = this.mAccessTypeGrants.LoadPrivilegeInstances(results[5].SelectNodes("*"));

			this.mAccessStateGrants.LoadItems((XmlElement)results[6]);
			this.mInheritedAccessStateGrants = this.mAccessStateGrants.LoadPrivilegeInstances(results[7].SelectNodes("*"));
		}

		/// <summary>
		/// Same layout as the collection-type command but with a sectionType create; the caller's
		/// data replaces the data element's content.
		/// </summary>
		private XmlDocument GetAddCollectionTypeCommand(Key ownerKey, string newName, XmlElement newData)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement addCollectionTypeCommand = XmlCommand.CreateCreateCommand(doc, "collectionType", "end", this);
			XmlElement data = (XmlElement)addCollectionTypeCommand.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("ownerKey", ownerKey.ToString());
			if (newName != null && newName.Length > 0)
				data.SetAttribute("name", newName);

			data.InnerXml = newData.OuterXml;
			return doc;
		}
		/// <summary>
		/// Administrators only, and the collection must be editable. The reply's
		/// collectionTypeCollection element is registered with the connection's collection types
		/// before the reference is resolved. The new type is always mirrored when an offline
		/// connection exists, while its reference is mirrored only when this collection mirrors
		/// children.
		/// </summary>
		public ICollectionType AddCollectionType(Key ownerKey, string newName, XmlElement newData)
		{
			if (!this.IsEditable)
				throw new InvalidOperationException("the " + this.Description() + " can not be modified");

			if (!this.Connection.LoggedInUserIsAdmin)
				throw new System.Security.SecurityException("the currently logged in user is not a system administrator");

			StatusEventArgs statusArgs = Connection.StartStatus(string.Format("Adding Collection Type \"{0}\"", newName));
			try
			{
				XmlElement resultElement = this.Connection.DoCommands(this.GetAddCollectionTypeCommand(ownerKey, newName, newData));
				XmlElement referenceElement = (XmlElement)resultElement.SelectSingleNode("*/reference");
				XmlElement collectionElement = (XmlElement)referenceElement.SelectSingleNode("target/collectionTypeCollection");
				((ENCCollectionTypes)this.Connection.CollectionTypes).CreateCollectionType(collectionElement);
				IReference reference = ((ENCReferences)this.Connection.References)[referenceElement];
				((ENCCollection) reference.Target).InitChildren(reference);
				this.CacheChildReference(reference);
				if (this.Connection.OfflineConnection != null)
				{
					((ENCCollection) reference.Target).MirrorTree();
					if (this.HasMirroredChildren)
						this.Connection.OfflineConnection.Mirror(reference, false);
				}

				this.Connection.OnReferenceAdded(reference);
				return (ICollectionType)reference.Target;
			}
			finally
			{
				this.Connection.EndStatus(statusArgs);
			}
		}


		private XmlDocument GetAddSectionTypeCommand(Key ownerKey, string newName, XmlElement newData)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement addSectionTypeCommand = XmlCommand.CreateCreateCommand(doc, "sectionType", "end", this);
			XmlElement data = (XmlElement)addSectionTypeCommand.AppendChild(doc.CreateElement("data"));
			data.SetAttribute("ownerKey", ownerKey.ToString());
			if (newName != null && newName.Length > 0)
				data.SetAttribute("name", newName);

			data.InnerXml = newData.OuterXml;
			return doc;
		}

		/// <summary>
		/// Same flow as AddCollectionType, registering the reply's collection element with the
		/// connection's section types.
		/// </summary>
		public ISectionType AddSectionType(Key ownerKey, string newName, XmlElement newData)
		{
			if (!this.IsEditable)
				throw new InvalidOperationException("the " + this.Description() + " can not be modified");

			if (!this.Connection.LoggedInUserIsAdmin)
				throw new System.Security.SecurityException("the currently logged-in user is not a system administrator");

			StatusEventArgs statusArgs = this.Connection.StartStatus(string.Format("Adding Section Type \"{0}\"", newName));
			try
			{
				XmlElement resultElement = this.Connection.DoCommands(this.GetAddSectionTypeCommand(ownerKey, newName, newData));
				XmlElement referenceElement = (XmlElement)resultElement.SelectSingleNode("*/reference");
				XmlElement collectionElement = (XmlElement)referenceElement.SelectSingleNode("target/collection");
				((ENCSectionTypes)this.Connection.SectionTypes).CreateSectionType(collectionElement);
				IReference reference = ((ENCReferences)this.Connection.References)[referenceElement];
				((ENCCollection) reference.Target).InitChildren(reference);
				this.CacheChildReference(reference);
				if (this.Connection.OfflineConnection != null)
				{
					((ENCCollection) reference.Target).MirrorTree();
					if (this.HasMirroredChildren)
						this.Connection.OfflineConnection.Mirror(reference, false);
				}

				this.Connection.OnReferenceAdded((ENCReference)reference);
				return (ISectionType)reference.Target;
			}
			finally
			{
				this.Connection.EndStatus(statusArgs);
			}
		}

		/// <summary>
		/// False when not editable, when offline without mirrored children, or when the type
		/// forbids the combination; otherwise the target type's handlers answer through Response.
		/// </summary>
		public bool CanAddOriginal(ICollectionType targetType, bool isTemplate)
        {
			if (!this.IsEditable)
				return false;

			if (!this.Connection.IsConnected && !this.HasMirroredChildren)
				return false;

			if (this.CollectionType == null)
				return false;

			if (!this.CollectionType.CanAddOriginal(targetType, isTemplate))
				return false;

			CollectionAddEnabledEventArgs aeArg = new CollectionAddEnabledEventArgs(this, targetType, isTemplate);
			((ENCCollectionType)targetType).OnAddCollectionEnabled(aeArg);

			return aeArg.Response;
        }
		/// <summary>
		/// A null target raises ArgumentNullException. References to collection types or section
		/// types depend only on this type's flags and raise no event; other targets are checked by
		/// type, then by the target type's handlers.
		/// </summary>
		public virtual bool CanAddReference(ICollection target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			if (!this.IsEditable)
				return false;

			if (!this.Connection.IsConnected && !this.HasMirroredChildren)
				return false;

			if (target is ICollectionType)
				return this.CollectionType.CanContainCollectionTypeReferences;

			if (target is ISectionType)
				return this.CollectionType.CanContainSectionTypeReferences;

			if (!this.CollectionType.CanAddReference(target.CollectionType, target.IsTemplate))
				return false;

			ReferenceAddEnabledEventArgs aeArg = new ReferenceAddEnabledEventArgs(this, target);
			((ENCCollectionType)target.CollectionType).OnAddReferenceEnabled(aeArg);

			return aeArg.Response;
		}
		/// <summary>
		/// Configuration collections are never duplicated; otherwise this collection's type
		/// decides.
		/// </summary>
		public virtual bool CanDuplicateOriginal(ICollection source, bool isTemplate)
		{
			if (!this.IsEditable)
				return false;

			if (source is IConfigurationCollection)
				return false;

			return ((ENCCollectionType) this.CollectionType).CanDuplicateOriginal(this, source, isTemplate);
		}


		/// <summary>
		/// Section types never accept moved items. Collection types and section types follow this
		/// type's containment flags for originals and references alike; other collections ask the
		/// type's move rules.
		/// </summary>
		public bool CanMoveIn(IReference reference)
		{
			if (!this.IsEditable || this is ISectionType)
				return false;

			if (reference.IsOriginal)
            {
				if (reference.Target is ICollectionType)
					return this.CollectionType.CanContainCollectionTypes;

				if (reference.Target is ISectionType)
					return this.CollectionType.CanContainSectionTypes;

				return ((ENCCollectionType)this.CollectionType).CanMoveInOriginal(reference, this);
			}
			else // ' reference' is a reference now
			{
				// collection types and section types conform to the same rules for reference as they do for original
				if (reference.Target is ICollectionType)
					return this.CollectionType.CanContainCollectionTypeReferences;

				if (reference.Target is ISectionType)
					return this.CollectionType.CanContainSectionTypeReferences;
			
				return ((ENCCollectionType)this.CollectionType).CanMoveInReference(reference, this);
			}
        }
		public bool CanRemoveOriginal(ICollection target, bool isTemplate)
		{
			return (this.IsEditable &&
				(target is ICollectionType || target is ISectionType || ((ENCCollectionType)this.CollectionType).CanRemoveOriginal(target.CollectionType, isTemplate)));
		}
		public bool CanRemoveReference(ICollection target, bool isTemplate)
		{
			return (this.IsEditable &&
				(target is ICollectionType || target is ISectionType || ((ENCCollectionType)this.CollectionType).CanRemoveReference(target.CollectionType, isTemplate)));
		}
		public IAction CurrentAction
		{
			get
			{
				return this.Actions[this.Actions.Count - 1];
			}
		}

		/// <summary>
		/// Needs READ_WRITE. A contained collection defers to its parent's CanDelete for its
		/// container reference, and is not deletable when that reference is unavailable; a root
		/// collection asks its type's handlers.
		/// </summary>
		public bool IsDeletable
		{
			get
			{
				if (this.PrivilegeLevel < PrivilegeLevel.READ_WRITE)
					return false;

				if (this.ContainerKey != null)
                {
					if (this.Container == null)
						return false;

					return this.Container.Container.CanDelete(this.Container);
                }

				CollectionQuestionEventArgs sardargs = new CollectionQuestionEventArgs(this);
				((ENCCollectionType) this.CollectionType).OnDeleteCollectionEnabled(sardargs);
				return sardargs.Response;
			}
		}
		/// <summary>
		/// Section-type references can always be deleted from an editable collection; other
		/// references follow this type's rules.
		/// </summary>
		public bool CanDelete(IReference reference)
		{
			if (!this.IsEditable)
				return false;

			if (reference.Target is ISectionType)
				return true;

			return ((ENCCollectionType)this.CollectionType).CanDeleteReference(reference);
		}


		/// <summary>
		/// Loads the children when needed and returns the cached listed list itself, so it changes
		/// when the cache is rebuilt.
		/// </summary>
		public IList<IReference> Children
		{
			get
			{
				this.CheckChildren();
				return this.listedChildren;
			}
		}

		/// <summary>
		/// Returns the first child whose target has the given type, skipping configuration
		/// collections; none found raises ArgumentException.
		/// </summary>
		public ICollection GetChildCollection(ICollectionType childCollectionType)
		{
			foreach (IReference fr in this.Children)
				if (!(fr.Target is IConfigurationCollection) && fr.Target.CollectionType == childCollectionType)
					return fr.Target;

			throw new ArgumentException(string.Format("there is no collection within {0} whose type is {1}", this.Description(), childCollectionType.Description()));
		}

		/// <summary>
		/// The date of the first action in the history; reading it may load the history.
		/// </summary>
		public BiasedDate CreationDate
		{
			get
			{
				return this.Actions[0].ActionDate;
			}
		}

		/// <summary>
		/// The inherited lists are filled by LoadPrivileges, for example through CollectionGrants.
		/// Grants whose grantee has the user collection type are people, and all others are groups.
		/// </summary>
		public IList<IPrivilegeInstance> InheritedGroups
		{
			get
			{
				List<IPrivilegeInstance> result = new List<IPrivilegeInstance>();

				foreach (IPrivilegeInstance g in this.mInheritedCollectionGrants)
					if (g.Target.CollectionType.Key != this.Connection.UserCollectionTypeKey)
						result.Add(g);

				return result.AsReadOnly();
			}
		}

		public IList<IPrivilegeInstance> InheritedPeople
		{
			get
			{
				List<IPrivilegeInstance> result = new List<IPrivilegeInstance>();

				foreach (IPrivilegeInstance g in this.mInheritedCollectionGrants)
					if (g.Target.CollectionType.Key == this.Connection.UserCollectionTypeKey)
						result.Add(g);

				return result.AsReadOnly();
			}
		}
		public ICollection<IPrivilegeInstance> InheritedCollectionGrants
		{
			get
			{
				return this.mInheritedCollectionGrants.AsReadOnly();
			}
		}

		public IList<IPrivilegeInstance> InheritedTransitionTypeGroups
		{
			get
			{
				List<IPrivilegeInstance> result = new List<IPrivilegeInstance>();

				foreach (IPrivilegeInstance tt in this.mInheritedTransitionTypes)
					if (tt.Target.CollectionType.Key != this.Connection.UserCollectionTypeKey)
						result.Add(tt);

				return result;
			}
		}


		public IList<IPrivilegeInstance> InheritedTransitionTypePeople
		{
			get
			{
				List<IPrivilegeInstance> result = new List<IPrivilegeInstance>();

				foreach (IPrivilegeInstance tt in this.mInheritedTransitionTypes)
					if (tt.Target.CollectionType.Key == this.Connection.UserCollectionTypeKey)
						result.Add(tt);

				return result;
			}
		}
		public IList<IPrivilegeInstance> InheritedTransitionTypeGrants
		{
			get
			{
				return this.mInheritedTransitionTypes;
			}
		}
		internal IList<IPrivilegeInstance> InheritedAccessStateGrants
		{
			get
			{
				return this.mInheritedAccessStateGrants;
			}
		}
		internal IList<IPrivilegeInstance> InheritedAccessTypeGrants
		{
			get
			{
				return this.mInheritedAccessTypeGrants;
			}
		}
		/// <summary>
		/// Date of the newest action that is not a transition, or null when every action is a
		/// transition.
		/// </summary>
		public BiasedDate ModifiedDate
		{
			get
			{
				for (int i = this.Actions.Count - 1; i >= 0; i--)
				{
					if (!(this.Actions[i] is ITransition))
						return this.Actions[i].ActionDate;
				}
				return null;
			}
		}

		/// <summary>
		/// Two getData requests for all parent references: the first returns the references, and
		/// the second has a collection element under parentReference so the reply also lists the
		/// containing collections.
		/// </summary>
		private XmlDocument GetAllParentsCommand()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement getCommand = XmlCommand.AppendCommand(doc, "getData");
			getCommand.SetAttribute("depth", "initialize");

			XmlElement parentReference = doc.CreateElement("parentReference");
			parentReference.SetAttribute("position", "all");

			this.AppendPath(getCommand).AppendChild(parentReference);

			getCommand = XmlCommand.AppendCommand(doc, "getData");
			getCommand.SetAttribute("depth", "initialize");

			parentReference = doc.CreateElement("parentReference");
			parentReference.SetAttribute("position", "all");

			this.AppendPath(getCommand).AppendChild(parentReference);

			parentReference.AppendChild(doc.CreateElement("collection"));

			return doc;
		}

		/// <summary>
		/// The references become the parent list, and each containing collection in the reply is
		/// registered with the connection's collection cache.
		/// </summary>
		internal void LoadParents(XmlNodeList referenceNodeList, XmlNodeList collectionNodeList)
		{
			this.mParents = new ENList<IReference>();
			foreach (XmlElement referenceXml in referenceNodeList)
			{
				IReference reference = ((ENCReferences)this.Connection.References)[referenceXml];
				this.mParents.Add(reference);
			}

			foreach (XmlElement collectionXml in collectionNodeList)
				((ENCCollections)this.Connection.Collections).InitializeItem(collectionXml);
		}

		/// <summary>
		/// Offline, with no parent set by InitChildren or InitializeOffline, an empty list is
		/// cached; online, all parents are fetched once.
		/// </summary>
		public IList<IReference> Parents
		{
			get
			{
				if (this.mParents == null)
				{
					if (!this.Connection.IsConnected)
						this.mParents = new ENList<IReference>();
					else
					{
						XmlElement resultElement = this.Connection.DoCommands(this.GetAllParentsCommand());
						this.LoadParents(resultElement.SelectNodes("getData/reference"), resultElement.SelectNodes("getData/collection"));
					}
				}
				return this.mParents;
			}
		}
		/// <summary>
		/// Uses the loaded child list when present; otherwise both branches load the children and
		/// count them. The answer is cached until the children are invalidated.
		/// </summary>
		public virtual bool HasChildren
		{
			get
			{
				if (!this.mHasChildrenChecked)
				{
					if (this.mChildren != null)
						this.mHasChildren = (this.mChildren.Count > 0);
					else
                    {
						if (!this.Connection.IsConnected)
						{
							this.CheckChildren();
							this.mHasChildren = (this.Children.Count > 0);
						}
						else
							this.mHasChildren = (this.Children.Count > 0);

					}
					this.mHasChildrenChecked = true;
				}
				return this.mHasChildren;
			}
		}

		internal void SetHasChildren(bool hasChildren)
		{
			this.mHasChildren = hasChildren;
			this.mHasChildrenChecked = true;
		}

		internal bool ChildrenChecked
		{
			get
			{
				return (this.mChildren != null);
			}
		}

		private void AppendPrivilegeLevelCommand(XmlDocument doc)
		{
			XmlElement command = XmlCommand.AppendCommand(doc, "getData");
			AppendPath(command);
			command.SetAttribute("depth", "privilegeLevel");
		}

		private void AppendGetTransitionTypeGrantsCommand(XmlDocument doc)
		{
			XmlElement command = XmlCommand.AppendCommand(doc, "getData");
			this.AppendPath(command);
			command.SetAttribute("depth", "transitionTypeGrants");
		}

		/// <summary>
		/// Gathers whatever display data is still missing into one batch of up to five requests:
		/// privilege level, transition grants, sections, lock owner and notes. It then reads the
		/// results in the same order, stepping with NextSibling. The conditions are tested twice
		/// and must agree, so nothing may change them between building and reading. Offline it
		/// raises InvalidOperationException.
		/// </summary>
		internal void CheckDisplayData()
		{
			if (!this.Connection.IsConnected)
				throw new InvalidOperationException("the contents of " + this.Description() + " are not stored offline");

			XmlDocument doc = new XmlDocument();

			if (!this.mPrivilegeLevelSet)
				this.AppendPrivilegeLevelCommand(doc);

			if (!this.Connection.LoggedInUserIsAdmin && this.State != null && this.mUserTransitionTypeGrants == null && this.mTransitionTypeNodeList == null)
				this.AppendGetTransitionTypeGrantsCommand(doc);

			this.CheckSectionSet();
			if (!this.mSectionSet.AreSectionsChecked)
				this.mSectionSet.AppendInitializeCommand(doc, "initialize");

			if (!this.collectionLock.IsLockOwnerKeyChecked)
				this.collectionLock.AppendGetLockOwnerKeyCommand(doc);

			if (!this.IsNoteSectionCountChecked)
				this.AppendLoadNotesCommand(doc);
			else
			{
				if (this.HasNoteSections && this.notedSections == null && this.noteSectionsElement == null)
					this.AppendLoadNotesCommand(doc);
			}

			// Nothing was missing, so no request is sent.
			if (doc.DocumentElement == null)
				return;

			XmlNodeList results = this.Connection.DoCommands(doc.DocumentElement.SelectNodes("*"));
			XmlElement resultNode = (XmlElement)results[0];

			if (!this.mPrivilegeLevelSet)
			{
				this.mPrivilegeLevel = (PrivilegeLevel)NonNull.NonNullNumber(resultNode.SelectSingleNode("collection/@privilegeLevel").InnerText);
				this.mPrivilegeLevelSet = true;
				resultNode = (XmlElement)resultNode.NextSibling;
			}

			if (!this.Connection.LoggedInUserIsAdmin && this.State != null && mUserTransitionTypeGrants == null && mTransitionTypeNodeList == null)
			{
				List<ITransitionType> transitions = new List<ITransitionType>();

				XmlNodeList transitionTypeNodes = resultNode.SelectNodes("collection/transitionType/@key");
				ITransitionType tt;
				foreach (XmlNode transitionTypeNode in transitionTypeNodes)
				{
					// A granted transition type not found in the current state's loaded list means
					// the collection changed elsewhere, and FrameworkException asks for a refresh.
					tt = ((ENCTransitionTypes)this.State.TransitionTypes).LoadedItemByKey(new Key(transitionTypeNode.Value));
					if (tt == null)
						throw new FrameworkException("the " + this.Description() + " has been modified elsewhere and needs to be refreshed prior to continuing");
						
					transitions.Add(tt);
				}
				this.mUserTransitionTypeGrants = transitions;
				resultNode = (XmlElement)resultNode.NextSibling;
			}

			if (!this.mSectionSet.AreSectionsChecked)
			{
				this.mSectionSet.SetData("cache", (XmlElement)resultNode.SelectSingleNode(this.SectionSetNodeName));
				resultNode = (XmlElement)resultNode.NextSibling;
			}
			if (!this.collectionLock.IsLockOwnerKeyChecked)
			{
				XmlElement lockInfoElement = (XmlElement)resultNode.SelectSingleNode("collection");
				if (lockInfoElement != null)
					this.collectionLock.SetLockOwnerKey(lockInfoElement);
				resultNode = (XmlElement)resultNode.NextSibling;
			}
			// The loadNotes reply is kept for CheckNotes and also supplies the note count.
			if (!this.IsNoteSectionCountChecked)
			{
				this.noteSectionsElement = resultNode;
				this.noteSectionCount = XmlConvert.ToInt32(resultNode.GetAttribute("noteSectionCount"));
				resultNode = (XmlElement)resultNode.NextSibling;
			}
			else if (this.HasNoteSections && this.notedSections == null && this.noteSectionsElement == null)
			{
				this.noteSectionsElement = resultNode;
				resultNode = (XmlElement)resultNode.NextSibling;
			}
		}

		public int AutosaveInterval
        {
			get
            {
				return this.mAutosaveInterval;
            }
        }

		/// <summary>
		/// The effective interval is the smaller of the parent's interval and this collection's
		/// maximum, where 0 means unset. For example, parent 10 and max 0 give 10; parent 10 and
		/// max 5 give 5; parent 0 and max 7 give 7. Only loaded original children are updated
		/// recursively with the new value.
		/// </summary>
		internal void UpdateCachedAutosaveIntervals(int parentAutosaveInterval, int maxAutosaveInterval)
        {
			if (parentAutosaveInterval > 0)
			{
				if (maxAutosaveInterval == 0)
					this.mAutosaveInterval = parentAutosaveInterval;
				else if (parentAutosaveInterval < maxAutosaveInterval)
					this.mAutosaveInterval = parentAutosaveInterval;
				else
					this.mAutosaveInterval = maxAutosaveInterval;
			}
			else
				this.mAutosaveInterval = maxAutosaveInterval;

			if(this.mChildren != null)
            {
				foreach (ENCReference r in this.mChildren.Values)
					if (r.IsOriginal)
						((ENCCollection)r.Target).UpdateCachedAutosaveIntervals(this.mAutosaveInterval, r.Target.MaxAutosaveInterval);
            }
		}

		private XmlDocument GetSetMaxAutosaveCommand(int maxAutosaveInterval)
        {
			XmlDocument doc = new XmlDocument();
			XmlElement command = XmlCommand.AppendCommand(doc, "setMaxAutosave");

			XmlCommand.AppendObjectNode(this, command);
			command.SetAttribute("maxAutosaveInterval", maxAutosaveInterval.ToString());

			return doc;
        }
		/// <summary>
		/// Uses the parent collection's maximum as the parent interval (0 for a root), updates the
		/// local cache, then sends setMaxAutosave to the server.
		/// </summary>
		internal void ComputeAutosaveIntervals(int maxAutosaveInterval)
        {
			this.UpdateCachedAutosaveIntervals((this.Container == null) ? 0 : this.Container.Container.MaxAutosaveInterval, maxAutosaveInterval);
			this.Connection.DoCommands(this.GetSetMaxAutosaveCommand(maxAutosaveInterval));
        }
		public int MaxAutosaveInterval
		{
			get
			{
				return this.mMaxAutosaveInterval;
			}
			// An unchanged value sends nothing; otherwise the intervals are recomputed and sent
			// before the field is updated.
			set
			{
				if (this.mMaxAutosaveInterval != value)
				{
					this.ComputeAutosaveIntervals(value);
					this.mMaxAutosaveInterval = value;
				}
			}
		}

		/// <summary>
		/// An offline-only collection gets READ_WRITE and an administrator gets ADMINISTER without
		/// asking the server. Anyone else triggers CheckDisplayData, which throws when offline.
		/// </summary>
		public PrivilegeLevel PrivilegeLevel
		{
			get
			{
				if (!this.mPrivilegeLevelSet)
				{
					if (this.IsNewOfflineCollection)
					{
						// give read-write rights to any new offline collection
						this.mPrivilegeLevel = PrivilegeLevel.READ_WRITE;
						this.mPrivilegeLevelSet = true;
					}
					else if (this.Connection.LoggedInUserIsAdmin)
					{
						// give complete rights to the admin user
						this.mPrivilegeLevel = PrivilegeLevel.ADMINISTER;
						this.mPrivilegeLevelSet = true;
					}
					else
						this.CheckDisplayData();
				}

				return this.mPrivilegeLevel;
			}
		}
		internal void InvalidatePrivilegeLevel()
        {
			this.mPrivilegeLevelSet = false;
        }

		public IPrivilegeInstances TransitionTypeGrants
		{
			get
			{
				return this.mTransitionTypeGrants;
			}
		}

		/// <summary>
		/// No state when the type defines none. A collection that exists only offline is in the
		/// type's first state, and any other collection takes the state from its history.
		/// </summary>
		public virtual IState State
		{
			get
			{
				if (this.CollectionType.States.Count == 0)
					return null;

				if (this.IsNewOfflineCollection)
					return this.CollectionType.States[0];

				return ((ENCActions)this.Actions).State;
			}
		}
		/// <summary>
		/// A container set by offline initialization wins, and no container key means a root
		/// (null). Offline, the reference comes from the cache or the offline store; online, it
		/// comes from the reference cache by key.
		/// </summary>
		public IReference Container
		{
			get
			{
				if (this.mContainer != null)
					return this.mContainer;

				if (this.mContainerKey == null)
					return null;

				if (!this.Connection.IsConnected)
				{
					if (this.Connection.References.IsCached(this.ContainerKey))
						return (ENCReference) this.Connection.References[this.ContainerKey];
					else
						return this.Connection.OfflineConnection.GetReference(this.ContainerKey);
				}

				return (ENCReference) this.Connection.References[this.ContainerKey];
			}
		}

		/// <summary>
		/// Unlike InboxSectionCount this never throws: an unknown count online stays -1 and the
		/// answer is false.
		/// </summary>
		public virtual bool HasInboxSections
		{
			get
			{
				if (!this.IsInboxSectionCountChecked)
				{
					if (this.inbox != null && this.inbox.IsInitialized)
						this.inboxSectionCount = this.inbox.SectionSet.Count;
					else if (!this.Connection.IsConnected)
                    {
						this.inboxSectionCount = 0;
                    }
					else
						this.inboxSectionCount = -1;
				}
				return this.inboxSectionCount > 0;
			}
		}
		/// <summary>
		/// Initializes the inbox once, online from a getData at depth initialize and offline as
		/// empty, and sets the inbox count to match.
		/// </summary>
		internal void CheckInbox()
        {
			if (!this.isInboxInitialized)
			{
				if (this.Connection.IsConnected)
				{
					XmlElement inboxElement = XmlCommand.GetData(this.Inbox, this.Connection, "initialize");
					this.inbox.InitializeSectionSet(inboxElement);
					this.isInboxInitialized = true;
					this.inboxSectionCount = this.inbox.SectionSet.Count;
				}
				else
                {
					inbox.InitializeSectionSet(null);
					this.isInboxInitialized = true;
					this.inboxSectionCount = 0;
				}
			}
		}

		public virtual IInbox Inbox
		{
			get
			{
				return this.inbox;
			}
		}

		/// <summary>
		/// An unknown count offline becomes 0; online it stays -1, so the answer is false until the
		/// count is loaded.
		/// </summary>
		public virtual bool HasNoteSections
		{
			get
			{
				if (!this.IsNoteSectionCountChecked)
				{
					if (!this.Connection.IsConnected)
						this.noteSectionCount = 0;
					else
						this.noteSectionCount = -1;
				}
				return this.noteSectionCount > 0;
			}
		}
		/// <summary>
		/// Unknown online raises NotSupportedException; offline it becomes 0.
		/// </summary>
		internal int NoteSectionCount
		{
			get
			{
				if (!this.IsNoteSectionCountChecked)
				{
					if (!this.Connection.IsConnected)
						this.noteSectionCount= 0;
					else
						throw new NotSupportedException("the note section count has not been properly initialized on the client tier");
				}
				return this.noteSectionCount;
			}
			set
			{
				this.noteSectionCount = value;
			}
		}

		internal bool IsNoteSectionCountChecked
		{
			get
			{
				return (this.noteSectionCount >= 0);
			}
		}

		/// <summary>
		/// Builds the history from pending transition elements when present, otherwise loads it
		/// from the server under a status message. Offline without pending elements it raises
		/// InvalidOperationException.
		/// </summary>
		public IActions Actions
		{
			get
			{
				if (this.mActions == null)
				{
					if (this.mActionNodeList != null)
					{
						this.mActions = new ENCActions(this.Connection, this, this.mActionNodeList);
						this.mActionNodeList = null;
					}
					else
                    {
						if (!this.Connection.IsConnected)
						{
							throw new InvalidOperationException("the history of " + this.Description() + "is not available offline");
						}


						StatusEventArgs statusArgs = this.Connection.StartStatus(string.Format("Loading history of {0}...", this.Description()));
						try
						{
							this.mActions = new ENCActions(this.Connection, this);
						}
						finally
						{
							this.Connection.EndStatus(statusArgs);
						}
					}
				}
				return this.mActions;
			}
		}

		internal Key BaselineVersionKey
        {
			get
            {
				if (this.mBaselineVersionKey != null)
					return this.mBaselineVersionKey;

				if (this.mBaselineVersion != null)
					return this.mBaselineVersion.Key;

				return null;
            }
        }
		/// <summary>
		/// Resolved once through the history by key, loading the history when needed.
		/// </summary>
		public IAction BaselineVersion
        {
			get
            {
				if (this.mBaselineVersion == null && this.mBaselineVersionKey != null)
					this.mBaselineVersion = this.Actions[this.mBaselineVersionKey];

				return this.mBaselineVersion;
            }
        }

		/// <summary>
		/// Calls LoadPrivileges on every read, so each access fetches all grants and inherited
		/// lists from the server again.
		/// </summary>
		public IPrivilegeInstances CollectionGrants
		{
			get
			{
				this.LoadPrivileges();
				return this.mPrivilegeInstances;
			}
		}
		public IPrivilegeInstances AccessStateGrants
		{
			get
			{
				return this.mAccessStateGrants;
			}
		}

		public IPrivilegeInstances AccessTypeGrants
		{
			get
			{
				return this.mAccessTypeGrants;
			}
		}

		public Key ContainerKey
		{
			get
			{
				return this.mContainerKey;
			}
		}

		/// <summary>
		/// Clears the user's transition grants and pending keys so AllowedTransitionTypes or
		/// CheckDisplayData builds them again.
		/// </summary>
		internal void OnTransitionAdded()
        {
			this.mUserTransitionTypeGrants = null;
			this.mTransitionTypeNodeList = null;
        }

		/// <summary>
		/// Administrators may use every transition type of the current state. Other users get their
		/// granted list, built from pending keys or by CheckDisplayData.
		/// </summary>
		public ICollection<ITransitionType> AllowedTransitionTypes
		{
			get
			{
				if (this.Connection.LoggedInUserIsAdmin)
				{
					List<ITransitionType> result = new List<ITransitionType>();

					foreach (ITransitionType tt in this.State.TransitionTypes)
						result.Add(tt);

					return result;
				}
				else
				{
					if (this.mUserTransitionTypeGrants == null)
                    {
						if (this.mTransitionTypeNodeList != null)
						{
							List<ITransitionType> result = new List<ITransitionType>();
							foreach (XmlNode transitionTypeNode in this.mTransitionTypeNodeList)
								result.Add(this.State.TransitionTypes[new Key(transitionTypeNode.Value)]);
							this.mUserTransitionTypeGrants = result;
							this.mTransitionTypeNodeList = null;
						}
						else
							this.CheckDisplayData();
                    }

					return this.mUserTransitionTypeGrants;
				}
			}
		}

		private void LoadOfflineSectionSetElement()
		{
			this.mSectionSetElement = this.Connection.OfflineConnection.LoadSectionSetElement(this);
		}

		/// <summary>
		/// Builds the section set once. An element marked offline is replaced by the full element
		/// from the offline store; with no element, the section set is created without XML.
		/// </summary>
		private void CheckSectionSet()
        {
			if (this.mSectionSet == null)
			{
				if (this.mSectionSetElement != null)
				{
					if (this.mSectionSetElement.HasAttribute("offline"))
						this.LoadOfflineSectionSetElement();

					this.mSectionSet = new ENCSectionSet(this.Connection, this, this.mSectionSetElement);
				}
				else
					this.mSectionSet = new ENCSectionSet(this.Connection, this);
			}
		}

		public ISectionSet SectionSet
		{
			get
			{
				CheckSectionSet();

				return this.mSectionSet;
			}
		}

		public string SectionSetNodeName
        {
			get
            {
				return "sectionSetView";
            }
        }

		/// <summary>
		/// Raises refreshing, then disposes and drops every cache: grants, section set, history,
		/// inbox data, counts, notes, change tracking and children. It reloads the collection at
		/// refresh depth for configuration collections, startup depth when mirrored, or
		/// initializeSections depth otherwise. The lock state is left untouched.
		/// </summary>
		public void Refresh()
		{
			this.Connection.OnCollectionRefreshing(this);
			this.mPrivilegeInstances = new ENCCollectionGrants(this.Connection, this, "collectionGrant");
			this.mTransitionTypeGrants = new ENCTransitionTypeGrants(this.Connection, this, "transitionTypeGrant");
			this.mAccessStateGrants = new ENCAccessStateGrants(this.Connection, this, "accessStateGrant");
			this.mAccessTypeGrants = new ENCAccessTypeGrants(this.Connection, this, "accessTypeGrant");
			if (this.mSectionSet != null)
            {
				this.mSectionSet.Dispose();
				this.mSectionSet = null;
            }
			if (this.mActions != null)
            {
				this.mActions.Dispose();
				this.mActions = null;
            }
			this.mBaselineVersion = null;
			if(this.inbox != null && this.inbox.IsInitialized)
				this.inbox.Refresh();
			this.inboxSectionCount = -1;
			this.noteSectionCount = -1;
			this.isInboxInitialized = false;
			this.notedSections = null;
			this.mChangedContents = new List<IENContentObject>();
			this.mChangeDescriptions = new Dictionary<IENContentObject, List<string>>();
			this.mActionNodeList = null;
			this.mSectionSetElement = null;
			this.InvalidateCachedChildren();

			if (this is IConfigurationCollection)
				this.SetInitialData(XmlCommand.GetData(this, this.Connection, "refresh"));
			else if (this.IsMirrored)
				this.SetInitialData(XmlCommand.GetData(this, this.Connection, "startup"));
			else
				this.SetInitialData(XmlCommand.GetData(this, this.Connection, "initializeSections"));

			this.InvalidateCachedParents();
			this.Connection.OnCollectionRefreshed(this);
		}

		/// <summary>
		/// Replays a file written by BackupValidatedChanges. The connection is asked to save the
		/// collection first. The file must be non-empty and name this collection, and its last
		/// action key must equal the newest action's key, otherwise the collection changed since
		/// the backup. XmlResolver is null so loading resolves no external resources.
		/// </summary>
		public void RestoreChanges(string fileName)
		{
			this.Connection.SaveCollection(this);
			System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
			if (fi.Length == 0)
				throw new System.IO.InvalidDataException(string.Format("the file \"{0}\" is blank", fileName));

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			int lastActionIndex = 0;
			doc.Load(fileName);
			XmlElement backupElement = (XmlElement)doc.SelectSingleNode("command/backupChanges");
			XmlElement lastActionElement = (XmlElement)doc.SelectSingleNode("command/lastAction");

			if (backupElement == null || backupElement.FirstChild == null)
				throw new System.IO.InvalidDataException("the contents of this file do not contain a valid backup element");

			if (this.Connection.Resolve((XmlElement)backupElement.FirstChild) != this)
				throw new System.IO.InvalidDataException(string.Format("this file does not contain a backup of {0}", this.Description()));

			if (lastActionElement == null || lastActionElement.GetAttribute("key").Length == 0 || !int.TryParse(lastActionElement.GetAttribute("key"), out lastActionIndex))
				throw new System.IO.InvalidDataException("the contents of this file do not contain a valid record of the last action");

			if (lastActionIndex != ((ENCAction) this.Actions[this.Actions.Count - 1]).Key.Value)
				throw new InvalidOperationException(string.Format("the contents of {0} have been modified since this backup", this.Description()));
				
			// The bookkeeping elements are removed so only commands remain to send; a create/data
			// element with an annotationRequired attribute must remain.
			doc.FirstChild.RemoveChild(backupElement);
			doc.FirstChild.RemoveChild(lastActionElement);
			XmlAttribute annotationRequiredAttribute = (XmlAttribute)doc.SelectSingleNode("command/create/data/@annotationRequired");
			if (annotationRequiredAttribute == null)
				throw new System.IO.InvalidDataException("the contents of this file do not contain a valid command to create a new version");

			// When an annotation is required, the dialog lists the stored change descriptions;
			// those elements are removed before sending and the entered annotation is written onto
			// the version data element.
			if (ENXmlConvert.ToBoolean(annotationRequiredAttribute.Value))
            {
				using (frmAnnotateChanges f = new frmAnnotateChanges())
				{
					f.Initialize(this, true, "", false, true);
					XmlNodeList changeDescriptions = doc.FirstChild.SelectNodes("changeDescription");
					foreach (XmlElement changeDescription in changeDescriptions)
					{
						f.AddChangeItem(changeDescription.InnerText);
					}
					for (int i = changeDescriptions.Count - 1; i >= 0; i--)
						doc.FirstChild.RemoveChild(changeDescriptions[i]);
					if (f.ShowDialog() != DialogResult.OK)
						throw new OperationCanceledException();
					// The XPath parent of an attribute node is the element that owns it.
					XmlElement creationDataElement = (XmlElement)annotationRequiredAttribute.SelectSingleNode("..");
					creationDataElement.SetAttribute("annotation", f.Annotation);
				}
            }

			this.Connection.OnContentChanging(this.SectionSet);
			this.Connection.OnContentCaching(this.SectionSet);

			// After the commands run, the lock is released and everything reloaded so the cache
			// matches the server.
			this.Connection.DoCommands(doc);
			this.Relinquish();
			this.Refresh();
		}

		public bool IsGrabbed
		{
			get
			{
				return this.collectionLock.IsGrabbed;
			}
		}

		/// <summary>
		/// Releases only a held lock, and raises the relinquished event only in that case.
		/// </summary>
		public void Relinquish()
		{
			if (this.IsGrabbed)
			{
				this.collectionLock.Relinquish();
				this.Connection.OnCollectionRelinquished(this);
			}
		}

		/// <summary>
		/// The connection is asked to save first, then the collection is grabbed and the transition
		/// added. The lock is released in finally, even when adding fails.
		/// </summary>
		public void AddTransition(ITransitionType transitionType)
		{
			try
			{
				this.Connection.SaveCollection(this);
				this.Grab();
				((ENCActions)this.Actions).Add(transitionType, this.Connection.LoggedInUserKey, "", null);
			}
			finally
			{
				this.Relinquish();
			}
		}

		public Key OwnerKey
		{
			get
			{
				return this.mOwnerKey;
			}
		}

		/// <summary>
		/// Drops the object from the changed list; its stored descriptions stay for the next save.
		/// </summary>
		void IENSectionContainer.OnContentUnchanged(IENContentObject contentObject)
		{
			if (this.mChangedContents.Contains(contentObject))
				this.mChangedContents.Remove(contentObject);
		}

		/// <summary>
		/// Each object is tracked once, and descriptions are kept without duplicates. An empty
		/// description becomes the template Changed [Object].
		/// </summary>
		void IENSectionContainer.OnContentChanged(IENContentObject contentObject, string description)
        {
			if (!this.mChangedContents.Contains(contentObject))
				this.mChangedContents.Add(contentObject);

			if (description.Length == 0)
				description = "Changed [Object]";

			if (!this.mChangeDescriptions.ContainsKey(contentObject))
				this.mChangeDescriptions.Add(contentObject, new List<string>());
			List<string> currentDescriptions = this.mChangeDescriptions[contentObject];
			if (!currentDescriptions.Contains(description))
				currentDescriptions.Add(description);
        }

		public bool CanDeleteSection(ISection section)
		{
			if (this is ISectionType)
				return false;

			return this.IsSectionEditable(section);
		}

		public virtual bool CanAddDefaultSection()
        {
			return false;
        }

		/// <summary>
		/// Needs READ_WRITE, a collection that is not a section type, and a state that accepts new
		/// content; the type then decides for the given configuration.
		/// </summary>
		public bool CanAddSection(ISectionConfiguration sectionConfiguration)
		{
			if (this.PrivilegeLevel < PrivilegeLevel.READ_WRITE)
				return false;

			if (this is ISectionType)
				return false;

			if (!this.CanAddByState)
				return false;

			return ((ENCCollectionType)this.CollectionType).CanAddSectionToCollection(this, sectionConfiguration);
		}
		public ICollection Collection
		{
			get
			{
				return this;
			}
		}

		public string SectionNodeName
		{
			get
			{
				return "section";
			}
		}

		public virtual bool CanRenameSection(ISection section)
        {
			return this.IsSectionEditable(section);
        }

		public virtual string ContainerTypeName
        {
			get
            {
				return this.CollectionType.Name;
            }
        }

		public Key LockOwnerKey
		{
			get
			{
				return this.collectionLock.LockOwnerKey;
			}
		}

		/// <summary>
		/// Needs READ_WRITE; with no state everything is editable. A null section is judged by the
		/// existing-content level. A section with no key, or created after the state-entry
		/// transition, is judged by the new-content level; any other section by the
		/// existing-content level.
		/// </summary>
		public bool IsSectionEditable(ISection section)
		{
			if (this.PrivilegeLevel < PrivilegeLevel.READ_WRITE)
				return false;

			if (this.State == null)
				return true;

			if (section == null) // if this is a new section, then 'existing level' really means 'new level' for child sections
				return (this.State.ExistingAnnotationLevel != AnnotationLevel.UNSAVABLE);

			if (section.Key == null)
                return (this.State.NewAnnotationLevel != AnnotationLevel.UNSAVABLE);

			if (((ENCSection) section).VersionCreatedKey > ((ENCAction)this.StateEntryTransition).Key)
                return (this.State.NewAnnotationLevel != AnnotationLevel.UNSAVABLE);

            return (this.State.ExistingAnnotationLevel != AnnotationLevel.UNSAVABLE);
		}

		public bool IsAdministrable
		{
			get
			{
				if (this.PrivilegeLevel < PrivilegeLevel.ADMINISTER)
					return false;

				return true;
			}
		}
		/// <summary>
		/// Needs READ_WRITE, and with a state the existing-content level must allow saving.
		/// </summary>
		public bool IsEditable
		{
			get
			{
				if (this.PrivilegeLevel < PrivilegeLevel.READ_WRITE)
					return false;

				if (this.State == null)
					return true;

				return (this.State.ExistingAnnotationLevel != AnnotationLevel.UNSAVABLE);
			}
		}
		public bool IsViewable
		{
			get
			{
				if (this.PrivilegeLevel < PrivilegeLevel.READ_ONLY)
					return false;

				return true;
			}
		}
		/// <summary>
		/// Takes the lock through the lock object, which may prompt or throw, and raises the
		/// grabbed event only when the lock was not already held.
		/// </summary>
		public void Grab()
		{
			if (!this.IsGrabbed)
			{
				this.collectionLock.Grab();

				this.Connection.OnCollectionGrabbed(this);
			}
		}
		public string SectionTitleNoun
		{
			get
			{
				return "Section";
			}
		}
		public IAction Version
		{
			get
			{
				return null;
			}
		}
		public ISectionSet VersionSectionSet(ISectionSet sectionSet, IAction action)
        {
			if (action == null)
				return this.SectionSet;

			return ((IENSectionSetHost)action).SectionSet;
        }
		/// <summary>
		/// Adding a section needs the edit lock, so it is grabbed first.
		/// </summary>
		public void OnSectionAdding(ISectionSet sectionSet)
        {
			this.Grab();
        }

		/// <summary>
		/// Grabs the lock before the object changes, then tracks the object for the next save.
		/// </summary>
		public void OnContentChanging(IENContentObject contentObject)
        {
			this.Grab();
			if (!this.mChangedContents.Contains(contentObject))
				this.mChangedContents.Add(contentObject);
        }

		/// <summary>
		/// Resolves a path step by type name. Positions are one-based, so position 1 is the first
		/// item. A position that is non-numeric or out of range yields a NonexistentObject, while
		/// all returns a copied list. Child names match ignoring case. The collection keys home and
		/// root stand for the user's home and the root collection.
		/// </summary>
		public virtual IENObject Resolve(string toType, XmlNode whoseNode)
		{
			switch (toType)
			{
				case "originalContainer":
					if (this.ContainerKey == null)
                        return new NonexistentObject(this, toType);
					else
						return this.Container;

				case "parentReference":
					if (whoseNode.Name == "key")
						return this.Connection.References[new Key(whoseNode.InnerText)];

					if (whoseNode.Name == "position")
					{
						if (whoseNode.InnerText == "all")
						{
							ENList<IReference> bunch = new ENList<IReference>();
							foreach (IReference r in this.Parents)
								bunch.Add(r);

							return bunch;
						}

						int position;
						try
						{
							position = int.Parse(whoseNode.InnerText);
							if (position < 1 || position > this.Parents.Count)
                                return new NonexistentObject(this, toType);
							else
								return (ENCReference) this.Parents[position - 1];
						}
						catch (Exception)
						{
							return new NonexistentObject(this, toType);
						}
					}
					throw new ResolveException(toType, this);

				case "reference":
				case "childReference":
					switch (whoseNode.Name)
					{
						case "key":
							return this.Connection.References[new Key(whoseNode.InnerText)];
						case "position":
							if (whoseNode.InnerText == "all")
							{
								// 'all' means we return a list
								ENList<IReference> bunch = new ENList<IReference>();
								foreach (IReference r in this.Children)
									bunch.Add(r);

								return bunch;
							}

							int position;
							try
							{
								position = int.Parse(whoseNode.InnerText);
								if (position < 1 || position > this.Children.Count)
							        return new NonexistentObject(this, toType);
								else
									return (ENCReference) this.Children[position - 1];
							}
							catch (Exception)
							{
					            return new NonexistentObject(this, toType);
                        	}

						case "name":
							foreach (IReference fr in this.Children)
							{
								if (fr.Name.ToLower() == whoseNode.InnerText.ToLower())
									return (ENCReference) fr;
							}
							throw new ResolveException("the name \"" + whoseNode.InnerText + "\" is not recognized for a child reference of " + this.Description());
					}

					throw new ResolveException(toType, this);

				case "action":
				case "version":
				case "transition":
					return ((ENCActions)this.Actions).Resolve(toType, whoseNode);

				case "inBox" :
                case "inbox":
					return this.Inbox;

				case "collection" :
                case "collectionTypeCollection":
					if (whoseNode.LocalName == "key")
                    {
						ICollection result;
						if (whoseNode.InnerText == "home")
							result = this.Connection.LoggedInUserHomeCollection;
						else if (whoseNode.InnerText == "root")
							result = this.Connection.Collections[this.Connection.RootCollectionKey];
						else
							result = this.Connection.Collections[new Key(whoseNode.InnerText)];

						if (result == null)
							return new NonexistentObject(null, toType);

						return result;
                    }
					else
						throw new ResolveException(toType, whoseNode);

				case "sectionType":
					return this.Connection.SectionTypes.Resolve(toType, whoseNode);

				case "collectionType" :
					return this.Connection.CollectionTypes.Resolve(toType, whoseNode);

				default :
					if (toType == this.SectionSetNodeName)
						return this.SectionSet;
					if (toType == this.SectionNodeName)
						return ((IENContainer)this.SectionSet).Resolve(toType, whoseNode);
					else
						throw new ResolveException(toType, this); // I don't know anything about this type!
			}
		}

		/// <summary>
		/// Without READ_WRITE everything is read-only. Types are read-only only offline, and online
		/// collections are writable. Offline, a collection with a state is read-only unless one of
		/// its annotation levels is WITHOUT_ANNOTATIONS or APPEND_ONLY.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				if (this.PrivilegeLevel >= PrivilegeLevel.READ_WRITE)
				{
					if (this is ISectionType || this is ICollectionType)
						return !this.Connection.IsConnected;

					if (this.Connection.IsConnected)
						return false;

					if (this.State == null)
						return false;

					if (this.State.ExistingAnnotationLevel != AnnotationLevel.WITHOUT_ANNOTATIONS &&
						this.State.ExistingAnnotationLevel != AnnotationLevel.APPEND_ONLY &&
						this.State.NewAnnotationLevel != AnnotationLevel.WITHOUT_ANNOTATIONS &&
						this.State.NewAnnotationLevel != AnnotationLevel.APPEND_ONLY)
						return true;


					return false;
				}
				else
					return true;
			}
		}

		/// <summary>
		/// Offline the offline key identifies the collection, otherwise its server key.
		/// </summary>
		string IENSectionSetRoot.KeySuffix
		{
			get
			{
				if (!this.Connection.IsConnected)
					return this.OfflineKey.ToString();

				return this.Key.ToString();
			}
		}

		public virtual IAddinHosts HostFormTools
        {
			get
            {
				return this.CollectionType.FormTools;
            }
        }

		void IENRootObject.UpdateName(string newName)
        {
			throw new NotSupportedException("The method or operation is never called.");
        }

		void IENRootObject.Save()
        {
			this.Save();
        }

		bool IENRootObject.Saved
        {
			get
            {
				return Saved;
            }
        }
		/// <summary>
		/// The server reported the save, so the collection is marked saved.
		/// </summary>
		void IENRootObject.OnSaved(XmlElement resultParent)
        {
			this.Saved = true;
        }

		public IEnumerable<IENContentObject> ChangedContents
        {
			get
            {
				return this.mChangedContents;
            }
        }

		/// <summary>
		/// Only ever sets the two flags to true, never clears them, so the caller's starting values
		/// are kept when nothing applies. Each changed object is classed as new or existing
		/// content, and the matching state level decides. UNSAVABLE throws
		/// InvalidOperationException, APPEND_ONLY sets annotateChanges, and the three ANNOTATE
		/// levels set both flags.
		/// </summary>
		public void CalcAnnotationLevels(ref bool annotateChanges, ref bool annotationRequired)
        {
			if (this.State == null)
				return;

			// The following was added as an optimization. In the interest
			// of future-proofing, it can probably be removed if necessary.
			if (this.State.NewAnnotationLevel == AnnotationLevel.WITHOUT_ANNOTATIONS &&
				this.State.ExistingAnnotationLevel == AnnotationLevel.WITHOUT_ANNOTATIONS)
			{
				return;
			}

				bool isNewContent;
				ISection sec;

				foreach (IENContentObject content in this.ChangedContents)
                {
					if (content == null)
						continue;

					#region Determine whether this is a new content object

					// A section set counts as new content only when existing content cannot be
					// saved.
					if (content is ISectionSet)
					{
						if (this.State.ExistingAnnotationLevel == AnnotationLevel.UNSAVABLE)
							isNewContent = true;
						else
							isNewContent = false;
					}
					else if (content is ISection)
					{
						sec = (ISection) content;
						// A section is new when it has no key or creation version, or when it was
						// created at or after the state-entry transition by a version other than
						// the first action.
						isNewContent = (sec.Key == null || sec.VersionCreated == null || (sec.VersionCreated != this.Actions[0] &&
							sec.VersionCreated.Key >= this.StateEntryTransition.Key));
					}
					else
					{
						// Any other changed object must be a section-cell object, and it is
						// classed by the section that holds its cell.
						sec = ((IENSectionCellObject)content).SectionCell.Section;
						isNewContent = (sec.Key == null || sec.VersionCreated == null || (sec.VersionCreated != this.Actions[0] &&
							sec.VersionCreated.Key >= this.StateEntryTransition.Key));

					}
					#endregion

					switch(isNewContent ? this.State.NewAnnotationLevel : this.State.ExistingAnnotationLevel)
                    {
						case AnnotationLevel.UNSAVABLE :
							if (isNewContent)
								throw new InvalidOperationException("a new section can not be added to " + this.Description());
							else
								throw new InvalidOperationException(this.Description() + " can not be modified");

						case AnnotationLevel.APPEND_ONLY :
							annotateChanges = true;
							break;

						case AnnotationLevel.ANNOTATE_AT_SAVE :
							annotateChanges = true;
							annotationRequired = true;
							break;

						case AnnotationLevel.ANNOTATE_AT_TRANSITION :
							annotateChanges = true;
							annotationRequired = true;
							break;

						case AnnotationLevel.ANNOTATE_EVERY_NEW_VERSION :
							annotateChanges = true;
							annotationRequired = true;
							break;
					}
                }
        }
		/// <summary>
		/// Stores the new baseline key and drops the resolved version so BaselineVersion resolves
		/// it again.
		/// </summary>
		public void MarkedBaselineVersion(Key versionKey)
        {
			this.mBaselineVersionKey = versionKey;
			this.mBaselineVersion = null;
        }

		/// <summary>
		/// Forgets the section set and its XML, so the next read of SectionSet builds it again, and
		/// clears change tracking.
		/// </summary>
		internal void DiscardChanges()
		{
			this.mSectionSet = null;
			this.mSectionSetElement = null;
			this.mChangedContents.Clear();
			this.mChangeDescriptions.Clear();
		}

		/// <summary>
		/// The connection is asked to save the collection first. The export element is never
		/// attached to the document, so its first child, the collection element, is moved in as the
		/// document root and saved.
		/// </summary>
		public void Export(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement rootNode = doc.CreateElement("export");

			this.Connection.SaveCollection(this);

			if (this is ISectionType || this is ICollectionType)
				this.AppendData(rootNode, "export");
			else
				this.AppendData(rootNode, "export");

			doc.AppendChild(rootNode.FirstChild);

			doc.Save(fileName);
		}


		/// <summary>
		/// Builds the noted-section list once. When the note count is above zero, it parses the
		/// stored loadNotes reply or fetches one. It resolves each listed section, loads its notes
		/// and drops the reply. Reading the count may throw when it is unknown online.
		/// </summary>
		internal void CheckNotes()
		{
			if (this.notedSections == null)
			{
				this.notedSections = new List<ISection>();
				if (this.NoteSectionCount > 0)
				{
					// The sections with notes are grouped to minimize
					// the number of round trips to the server to stock this structure

					this.CheckSectionSet();
					XmlDocument doc;
					XmlElement resultElement;

					// the sections with notes were loaded at initialization, and all we need to do is parse the data
					if (this.noteSectionsElement == null)
					{
						doc = new XmlDocument();
						this.AppendLoadNotesCommand(doc);
						resultElement = this.Connection.DoCommands(doc);
						this.noteSectionsElement = (XmlElement) resultElement.SelectSingleNode("loadNotes");
					}

					ENCSection section;
					foreach (XmlElement noteSectionElement in this.noteSectionsElement.SelectNodes("section"))
                    {
						section = (ENCSection)this.Connection.Resolve((XmlElement)noteSectionElement.SelectSingleNode("path/*"), null);
						section.LoadNotes((XmlElement)noteSectionElement.SelectSingleNode("notes"));
						this.notedSections.Add(section);
                    }

					// the load notes information is no longer needed once the notes have been cached on each section
					this.noteSectionsElement = null;
				}
			}
		}

		private void AppendLoadNotesCommand(XmlDocument doc)
        {
			XmlElement loadNotesCommand = XmlCommand.AppendCommand(doc, "loadNotes");
			XmlCommand.AppendObjectNode(this, loadNotesCommand);
        }

		/// <summary>
		/// Updates only the local list; the server count stays as it is until the next save.
		/// </summary>
		internal void AddNotedSection(ENCSection section)
        {
			this.CheckNotes();
			this.notedSections.Add(section);

			// leave the server count out of sync until we save
        }

		internal void RemoveNotedSection(ENCSection section)
        {
			this.CheckNotes();
			this.notedSections.Remove(section);

			// leave the server count out of sync until we save
		}

		public IList<ISection> NotedSections
        {
			get
            {
				this.CheckNotes();

				return this.notedSections.AsReadOnly();
            }
        }

		/// <summary>
		/// Acts only when the noted sections are loaded: it clears each section's notes, forgets
		/// the list and sets the local count to 0.
		/// </summary>
		public void ClearNotes()
        {
			if (this.notedSections != null)
            {
				foreach(ENCSection section in notedSections)
                {
					section.ClearNotes();
                }
				this.noteSectionsElement = null;
				this.notedSections = null;

				// leave the server count out of sync until we save
				this.noteSectionCount = 0;
			}
        }

		/// <summary>
		/// Forwards the event to each listener add-in of the collection type whose Tag implements
		/// IENSectionViewAddin; section types skip this.
		/// </summary>
		void IENCSectionContainer.ShowingSectionSet(ISectionView sectionView)
        {
			if (!(this is ISectionType))
			{
				foreach (IAddinHost f in this.CollectionType.CollectionListeners)
					if (f.Tag != null && f.Tag is IENSectionViewAddin)
						((IENSectionViewAddin)f.Tag).ShowingSectionSet(sectionView);
			}
        }

		/// <summary>
		/// Disposes and drops the section set, history and inbox whatever the disposing argument,
		/// so a second call finds the fields null and does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (mSectionSet != null)
			{
				mSectionSet.Dispose();
				mSectionSet = null;
			}
			if (mActions != null)
			{
				mActions.Dispose();
				mActions = null;
			}

			if (inbox != null)
			{
				inbox.Dispose();
				inbox = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
