/*
 * Shows a hierarchy of collections, references and inboxes from a connection as a Windows Forms
 * tree, and loads each level only when it is needed by putting "Loading..." placeholder nodes
 * under collapsed nodes. Selection passes through ShowNodeClick or AfterSelect into the
 * ObjectSelected event, and mCurNode records the node that was last reported. Setting Connection
 * hooks the connection's removal, invalidation and icon events, which rebuild nodes through
 * CheckTree; invalidations are batched until Application.Idle. ShowPath walks an XML path to
 * select a node, and the offline path builders search mirrored parent chains that RestorePath then
 * replays. Drag and drop, label-edit renames and the Delete, Ctrl+C and Ctrl+V keys hand off to
 * collection operations or to subscribers.
 */
using System.Threading;
using System.Web;
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;

using LanveTec.ENFramework;
namespace LanveTec.ENFramework.Client
{
	
	



	/// <summary>
	/// Each node's Tag is the root collection, a reference, an inbox, a ContainmentCycle marker, or
	/// null for a "Loading..." placeholder. Most members branch on which of these kinds the Tag
	/// holds.
	/// </summary>
	internal class CollectionsView : TreeView
	{
		/// <summary>
		/// The constructor assigns this wrapper's ImageList to the control, and ResetListImages
		/// rebuilds and reattaches it. SetNodeIcon is called on it whenever a node is added,
		/// refreshed, expanded or collapsed.
		/// </summary>
		private CollectionImageList mCollectionImageList = new CollectionImageList();
		
		/// <summary>
		/// SetTreeRootNode builds node 0 from this collection. ShowPath can replace it when it
		/// navigates to a collection outside the current tree.
		/// </summary>
		private ICollection mRoot = null;
		
		private IConnection mConnection = null;
		
		private bool readOnlyCollections = false;
		
		/// <summary>
		/// Holds the node last reported through ObjectSelected or placed by ShowPath, SelectRoot or
		/// RestorePath. AfterSelect compares against it to avoid reporting a node twice,
		/// ShowNodeClick and MouseMove use it to restore the selection, and the selected-path
		/// members read it instead of SelectedNode.
		/// </summary>
		private TreeNode mCurNode = null;
		
		/// <summary>
		/// Holds the node under the pointer at mouse-down and is the source of any drag. It is
		/// cleared when an expand or collapse begins and after a drag ends.
		/// </summary>
		private TreeNode mClickedNode = null;
		
		private MouseButtons mLastButton = MouseButtons.None;
		
		/// <summary>
		/// Set at mouse-down and cleared at mouse-up, on expand or collapse, and when a drag
		/// starts, so that one press starts at most one DoDragDrop.
		/// </summary>
		private bool mInMouseDown = false;
		
		/// <summary>
		/// Set by ItemDrag and reset at the next mouse-down. While it is set, AfterSelect does not
		/// report the selection changes that happen during the drag.
		/// </summary>
		private bool mDidDrag = false;
		
		/// <summary>
		/// Set by the drop handler so that MouseMove knows after DoDragDrop returns whether the
		/// dragged node's font was already restored.
		/// </summary>
		private bool mDidDrop = false;
		
		private Point mLastMouseDownLocation = Point.Empty;
		/// <summary>
		/// Works as a counter, not a flag. While it is above zero, ShowNodeClick and OnBeforeSelect
		/// return at once, so restoring a selection after an error does not re-enter them.
		/// </summary>
		private int mSuppressNodeClick = 0;
		
		/// <summary>
		/// Holds the selection taken just before a reference removal moved it away. A failed
		/// removal restores it and a completed removal clears it.
		/// </summary>
		private TreeNode mOldSelectedNode = null;
		
		/// <summary>
		/// Holds the node currently underlined as a drop target. Its font goes back to this.Font
		/// when the pointer leaves it and after the drag.
		/// </summary>
		private TreeNode mDropTargetNode = null;

		/// <summary>
		/// Raised with the node's Tag each time a node becomes the current node, whether from a
		/// click, a keyboard move or programmatic navigation.
		/// </summary>
		[Category("CollectionsView")]
		internal event ObjectSelectedDelegate ObjectSelected;
		/// <summary>
		/// Subscribers set the Effect on the args. With no subscriber every drop is refused.
		/// </summary>
		[Category("CollectionsView")]
		internal event ObjectDragDelegate ObjectDragOver;
		[Category("CollectionsView")]
		internal event ObjectDragDelegate ObjectDragDrop;
		
		
		/// <summary>
		/// InitializeComponent wires every mouse, drag and label-edit handler before the shared
		/// image list is attached.
		/// </summary>
		public CollectionsView()
		{
			this.InitializeComponent();

			this.ImageList = mCollectionImageList.ImageList;
		}

		/// <summary>
		/// Connection handlers are detached only on explicit disposal, because the connection's
		/// event lists would otherwise keep calling into this control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(mConnection != null)
				{
					RemoveDelegates((ENCConnection)mConnection);
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// A reference node resolves to the reference's Target. Inbox, cycle-marker and placeholder
		/// nodes resolve to null because a null Tag fails every `is` test.
		/// </summary>
		ICollection Collection(TreeNode node)
		{
			if(node.Tag is ENCCollection)
				return (ENCCollection)node.Tag;
			else if(node.Tag is ENCReference)
				return ((ENCReference)node.Tag).Target;
			else
				return null;
		}

		IInbox Inbox(TreeNode node)
		{
			if(node.Tag is IInbox)
				return (IInbox)node.Tag;
			else
				return null;
		}

		/// <summary>
		/// The setter casts to ENCConnection, so any other IConnection implementation throws
		/// InvalidCastException as soon as it is assigned.
		/// </summary>
		public IConnection Connection
		{
			get{return mConnection;}
			set
			{
				// The old connection's handlers are removed before the field is replaced, so the
				// previous connection stops reaching this tree.
				if(mConnection != null)
				{
					// remove connection's event handlers
					RemoveDelegates((ENCConnection)mConnection);
				}
				mConnection = value;
				// Windows Forms supports OLE drag and drop only on a single-threaded apartment
				// thread, so drop support follows the current thread's apartment.
				this.AllowDrop =(Thread.CurrentThread.GetApartmentState() == ApartmentState.STA);
				if(mConnection != null)
				{
					AddDelegates((ENCConnection)mConnection);
				}
			}
		}
		/// <summary>
		/// These fields keep the exact delegate instances that were added, so RemoveDelegates can
		/// unsubscribe those same instances.
		/// </summary>
		EventHandler<ReferenceCancelEventArgs> referenceRemovingEventHandler;
		EventHandler<ReferenceEventArgs> referenceRemovedEventHandler;
		EventHandler<ReferenceEventArgs> referenceRemoveFailedEventHandler;
		EventHandler<CollectionEventArgs> childListInvalidatedEventHandler;
		EventHandler collectionIconsChangedEventHandler;
		EventHandler<CollectionEventArgs> collectionTypeIconChangedEventHandler;
		
		/// <summary>
		/// Creates fresh delegates on each call. It is paired with RemoveDelegates in the
		/// Connection setter, which keeps at most one subscription per event.
		/// </summary>
		private void AddDelegates(ENCConnection connection)
		{
			referenceRemovingEventHandler = new EventHandler<ReferenceCancelEventArgs>(collectionsView_ReferenceRemoving);
			referenceRemovedEventHandler = new EventHandler<ReferenceEventArgs>(collectionsView_ReferenceRemoved);
			referenceRemoveFailedEventHandler = new EventHandler<ReferenceEventArgs>(collectionsView_ReferenceRemoveFailed);
			childListInvalidatedEventHandler = new EventHandler<CollectionEventArgs>(collectionsView_ChildListInvalidated);
			collectionIconsChangedEventHandler = new EventHandler(collectionsView_IconsChanged);
			collectionTypeIconChangedEventHandler = new EventHandler<CollectionEventArgs>(collectionsView_CollectionTypeIconChanged);
			connection.ReferenceRemoving+=referenceRemovingEventHandler;
			connection.ReferenceRemoved+=referenceRemovedEventHandler;
			connection.ReferenceRemoveFailed+=referenceRemoveFailedEventHandler;
			connection.ChildListInvalidated+=childListInvalidatedEventHandler;
			connection.CollectionIconsChanged+=collectionIconsChangedEventHandler;
			connection.CollectionTypeIconChanged+=collectionTypeIconChangedEventHandler;
		}
		
		private void RemoveDelegates(ENCConnection connection)
		{
			// The null check makes a second call do nothing, for example when the setter has
			// already detached the handlers before Dispose runs.
			if(referenceRemovingEventHandler != null)
			{
				connection.ReferenceRemoving-=referenceRemovingEventHandler;
				connection.ReferenceRemoved-=referenceRemovedEventHandler;
				connection.ReferenceRemoveFailed-=referenceRemoveFailedEventHandler;
				connection.ChildListInvalidated-=childListInvalidatedEventHandler;
				connection.CollectionIconsChanged-=collectionIconsChangedEventHandler;
				connection.CollectionTypeIconChanged-=collectionTypeIconChangedEventHandler;
				referenceRemovingEventHandler = null;
				referenceRemovedEventHandler = null;
				referenceRemoveFailedEventHandler = null;
				childListInvalidatedEventHandler = null;
				collectionIconsChangedEventHandler = null;
				collectionTypeIconChangedEventHandler = null;
			}
		}

		/// <summary>
		/// Prepended to every path string from GetSelectedNodePath. Those strings are the keys the
		/// connection uses in LoadNodePaths and IsNodePathOpen.
		/// </summary>
		string mNodePathPrefix = "";

		public string NodePathPrefix
		{
			get{return mNodePathPrefix;}
			set{mNodePathPrefix = value;}
		}

		public bool IsRootSelected
		{
			// Needs a selected node. Only the top node has no parent.
			get{return SelectedNode.Parent == null;}
		}

		/// <summary>
		/// Two nulls are unequal, so a node without a collection never matches a null request.
		/// Offline, distinct objects with the same OfflineKey also count as equal; online, only the
		/// same object does.
		/// </summary>
		private bool AreCollectionsEqual(ICollection col1, ICollection col2)
		{
			if(col1 == col2 && col1 != null)
				return true;
			else if(col1 == null || col2 == null)
				return false;
			else if(!IsConnected && ((ENCCollection)col1).OfflineKey == ((ENCCollection)col2).OfflineKey)
				return true;
			else
				return false;
		}

		private bool IsConnected
		{
			get{return ((ENCConnection)mConnection).IsConnected;}
		}

		/// <summary>
		/// Needs a selected node that is not the root. The loop does not stop at the first match,
		/// so every sibling whose Tag matches is clicked in turn and the last one stays selected.
		/// </summary>
		internal void SelectSibling(IENSectionSetRoot obj)
		{
			foreach(TreeNode node in SelectedNode.Parent.Nodes)
			{
				if((IENSectionSetRoot)node.Tag == obj)
				{
					node.EnsureVisible();
					ShowNodeClick(node);
				}
			}
		}

		/// <summary>
		/// Recurses to the top first, so ancestors are expanded before their descendants. Nodes
		/// without children are left as they are.
		/// </summary>
		private void ExpandToNode(TreeNode n)
		{
			if(n.Parent != null)
				ExpandToNode(n.Parent);
			if(!n.IsExpanded && n.Nodes.Count > 0)
				n.Expand();
		}

		/// <summary>
		/// Does a preorder depth-first search over nodes that are already loaded only, without
		/// expanding placeholders. The first match is expanded into view and reported.
		/// </summary>
		private bool SelectExistingNode(TreeNode n, ICollection col)
		{
			if(AreCollectionsEqual(this.Collection(n), col))
			{
				ExpandToNode(n);
				n.EnsureVisible();
				ShowNodeClick(n);
				return true;
			}
			foreach(TreeNode node in n.Nodes)
			{
				if(SelectExistingNode(node, col))
					return true;
			}
			return false;
		}

		public ICollection SelectedCollection
		{
			get
			{
				if(SelectedNode == null)
					return null;
				else
					return Collection(SelectedNode);
			}
			// Tries three steps from cheapest to costliest: the siblings of the current selection,
			// then every loaded node, then an XML path built from the collection itself, which
			// ShowPath loads as it goes.
			set
			{
				if(Nodes.Count == 0)
					return;
				if(SelectedNode != null && SelectedNode.Parent != null)
				{
					foreach(TreeNode node in SelectedNode.Parent.Nodes)
					{
						if(AreCollectionsEqual(Collection(node), value))
						{
							node.EnsureVisible();
							ShowNodeClick(node);
							return;
						}
					}
				}
				if(SelectExistingNode(Nodes[0], value))
					return;
				// AppendPath writes the collection's path as a child of this wrapper element, and
				// ShowPath receives that child as the path root.
				XmlDocument doc = new XmlDocument();
				XmlElement element = doc.CreateElement("object");
				((IENObject)value).AppendPath(element);
				ShowPath((XmlElement)element.FirstChild);
			}
		}

		public IInbox SelectedInbox
		{
			get{return Inbox(SelectedNode);}
		}

		/// <summary>
		/// The Tag is cast directly, so inbox tags are returned too and a placeholder gives null.
		/// </summary>
		public IENSectionSetRoot SelectedObject
		{
			get
			{
				if(SelectedNode == null)
					return null;
				else
					return (IENSectionSetRoot)SelectedNode.Tag;
			}
		}

		public ICollection ParentSelectedCollection
		{
			get
			{
				if(SelectedNode.Parent == null)
					return null;
				else
					return Collection(SelectedNode.Parent);
			}
		}

		/// <summary>
		/// Builds the path from the top down: the root object writes its own path through
		/// AppendPath, and each reference node then adds a "reference" element under the element
		/// its parent returned. Non-reference nodes such as inboxes add nothing. A keyless
		/// reference at Index 2 is written as position="3", because positions count from 1.
		/// </summary>
		private XmlElement AppendNodePath(TreeNode node, XmlElement container, bool isPersistent)
		{
			if(node == null)
				return container;
			IENObject item = (IENObject)node.Tag;
			if(node.Parent == null)
				return item.AppendPath(container, isPersistent);
			XmlElement parent = this.AppendNodePath(node.Parent, container, isPersistent);
			if(item is IReference)
			{
				XmlElement element = (XmlElement)parent.AppendChild(container.OwnerDocument.CreateElement("reference"));
				if(((IReference)item).Key == null)
					element.SetAttribute("position", (((IReference)item).Index + 1).ToString());
				else
					element.SetAttribute("key", ((IReference)item).Key.ToString());
				return element;
			}
			else
				return parent;
		}

				/// <summary>
				/// Works from mCurNode rather than SelectedNode. When nothing is current, the
				/// container comes back unchanged.
				/// </summary>
				public XmlElement AppendSelectedPath(XmlElement container, bool isPersistent)
		{
			return AppendNodePath(mCurNode, container, isPersistent);
		}

		/// <summary>
		/// With prefix "P", a root whose KeySuffix is "a" and a child whose suffix is "b", the
		/// child's path is "P/a/b/". Every suffix is followed by a slash, so a suffix can be
		/// matched as "/x/".
		/// </summary>
		string GetSelectedNodePath(TreeNode node)
		{
			if(node.Parent == null)
				return mNodePathPrefix + "/" + ((IENSectionSetRoot)node.Tag).KeySuffix + "/";
			else
				return GetSelectedNodePath(node.Parent)+((IENSectionSetRoot)node.Tag).KeySuffix+"/";
		}

		public string SelectedNodePath
		{
			get
			{
				if(mCurNode == null)
					throw new InvalidOperationException("there is no selected collection");
				else
					return GetSelectedNodePath(mCurNode);
			}
		}

		/// <summary>
		/// Matches child reference nodes by object identity of their target, so keyless references
		/// can be found.
		/// </summary>
		private TreeNode GetTargetNode(TreeNode containerNode, ICollection target)
		{
			foreach(TreeNode node in containerNode.Nodes)
			{
				if(node.Tag is IReference && ((IReference)node.Tag).Target == target)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches child reference nodes by the references' Key instead of by object identity.
		/// </summary>
		private TreeNode GetTargetNode(TreeNode containerNode, IReference target)
		{
			foreach(TreeNode node in containerNode.Nodes)
			{
				if(node.Tag is IReference && ((IReference)node.Tag).Key == target.Key)
				{
					return node;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks only at the first child, because LoadChildren always places the inbox node there.
		/// </summary>
		private TreeNode GetTargetNode(TreeNode containerNode, IInbox target)
		{
			if(containerNode.Nodes.Count > 0)
			{
				TreeNode node = containerNode.Nodes[0];
				if(node.Tag is IInbox && (IInbox)node.Tag == target)
					return node;
			}
			return null;
		}

		/// <summary>
		/// Returns the element where walking stopped: a section or transition element for the
		/// caller to continue with, or null when the path was used up or a step found no node. The
		/// deepest node reached becomes both SelectedNode and mCurNode.
		/// </summary>
		public XmlElement ShowPath(XmlElement path)
		{
			ENCCollection collection;
			// The key "home" stands for the user's home collection and "root" for the connection's
			// root collection; any other value is parsed as a Key.
			if(path.GetAttribute("key") == "home")
				collection = (ENCCollection)mConnection.Collections[mConnection.LoggedInUserHomeCollectionKey];
			else if(path.GetAttribute("key") == "root")
				collection = (ENCCollection)mConnection.Collections[mConnection.RootCollectionKey];
			else
				collection = (ENCCollection)mConnection.Collections[new Key(path.GetAttribute("key"))];
			if(!IsConnected && !collection.IsMirrored)
				throw new ArgumentException("the specified path is not available offline");
			TreeNode firstNodeFound;
			// When the requested top collection is already selected, walking starts from that node
			// and the tree is not rebuilt.
			if(SelectedCollection == collection)
			{
				firstNodeFound = SelectedNode;
			}
			else
			{
				if(!collection.IsActive)
					throw new ArgumentException(collection.Description()+" has been deleted");
				else if(!collection.IsViewable)
					throw new ArgumentException("you do not have permission to view "+collection.Description());

				// Offline, a mirrored chain of parents is looked for first. If none exists, the
				// collection becomes a new root; otherwise RestorePath replays the chain through
				// the current tree.
				if(!IsConnected)
				{
					List<IENSectionSetRoot> resultCol = new List<IENSectionSetRoot>();
					BuildOfflinePath(collection, resultCol);
					if(resultCol.Count == 0)
					{
						mRoot = collection;
						SetTreeRootNode();
						TreeNode newRootNode = Nodes[0];
						LoadChildren(newRootNode);
						RefreshChildren(newRootNode, false);
						firstNodeFound = newRootNode;
						if(newRootNode.Nodes.Count > 0)
							newRootNode.Expand();
					}
					else
					{
						RestorePath(resultCol);
						firstNodeFound = SelectedNode;
					}
				}
				else
				{
					// Online, the tree is always rebuilt around the requested collection. The
					// connection is asked to load the path's collections before the root's
					// children are built.
					mRoot = collection;
					ArrayList pathToRestore = SelectedPathTags;
					SetTreeRootNode();
					TreeNode newRootNode = Nodes[0];
					((ENCConnection)mConnection).LoadPathCollections(path,"");
					LoadChildren(newRootNode);
					RefreshChildren(newRootNode, false);
					firstNodeFound = newRootNode;
					if(newRootNode.Nodes.Count > 0)
						newRootNode.Expand();
				}
			}
			// containerNode is the current place in the tree, firstNodeFound is the deepest node
			// matched so far, and el is the next path element to consume.
			TreeNode containerNode = firstNodeFound;
			XmlElement container = path;
			XmlElement el = (XmlElement)container.FirstChild;
			while(el != null)
			{
				if(el.LocalName == "collection" 
					|| el.LocalName == "collectionTypeCollection" 
					|| el.LocalName == "sectionType"
					|| el.LocalName == "collectionType"
					|| el.LocalName == "targetCollection")
				{
					// The current node is loaded and expanded before each lookup, because a
					// collapsed node may hold only a placeholder.
					if(!containerNode.IsExpanded)
					{
						LoadChildren(containerNode);
						RefreshChildren(containerNode, false);
						containerNode.Expand();
					}
					if(el.HasAttribute("key"))
					{
						Key key = new Key(el.GetAttribute("key"));
						// Offline, a key that is not cached whose Value is 0 resolves to the
						// current node's own collection; any other key that is not cached throws.
						if(IsConnected || mConnection.Collections.IsCached(key))
							collection = (ENCCollection)mConnection.Collections[key];
						else if(key.Value == 0)
							collection = (ENCCollection)Collection(containerNode);
						else
							throw new ArgumentException("the specified path is not available offline");
						if(!collection.IsActive)
							throw new ArgumentException(collection.Description()+" has been deleted");

						// An element naming the collection already at containerNode is stepped
						// into without moving down the tree.
						if(Collection(containerNode) == collection)
							el = (XmlElement)el.FirstChild;
						else
						{
							containerNode = GetTargetNode(containerNode, collection);
							// When no child node shows the collection, the walk stops and keeps
							// the last node it found.
							if(containerNode == null)
								el = null;
							else
							{
								firstNodeFound = containerNode;
								container = el;
								el = (XmlElement)el.FirstChild;
							}
						}
					}
					else
						el = (XmlElement)el.FirstChild;
				}
				else if(el.LocalName == "reference" || el.LocalName == "childReference")
				{
					if(!containerNode.IsExpanded)
					{
						LoadChildren(containerNode);
						RefreshChildren(containerNode, false);
						containerNode.Expand();
					}
					IReference reference;
					// A reference is resolved by key through the connection, or by position or
					// name through the container's Resolve. An element with none of these ends the
					// walk.
					if(el.HasAttribute("key"))
					{
						Key key = new Key(el.GetAttribute("key"));
						if(!IsConnected && !mConnection.References.IsCached(key))
							throw new ArgumentException("the specified path is not available offline");
						reference = mConnection.References[key];
					}
					else if(el.HasAttribute("position"))
						reference = (IReference)((IENContainer)Collection(containerNode)).Resolve(el.LocalName, el.GetAttributeNode("position"));
					else if(el.HasAttribute("name"))
						reference = (IReference)((IENContainer)Collection(containerNode)).Resolve(el.LocalName, el.GetAttributeNode("name"));
					else
						reference = null;
					if(reference != null)
					{
						containerNode = GetTargetNode(containerNode, reference);
						if(containerNode == null)
							el = null;
						else
						{
							firstNodeFound = containerNode;
							container = el;
							el = (XmlElement)el.FirstChild;
						}
					}
					else
						el = null;
				}
				else if(el.LocalName == "inBox" || el.LocalName == "inbox")
				{
					if(!containerNode.IsExpanded)
					{
						LoadChildren(containerNode);
						RefreshChildren(containerNode, false);
						containerNode.Expand();
					}
					// An inbox step succeeds only when the current collection has inbox sections.
					if(Collection(containerNode).HasInboxSections)
					{
						containerNode = GetTargetNode(containerNode, Collection(containerNode).Inbox);
						if(containerNode == null)
							el = null;
						else
						{
							firstNodeFound = containerNode;
							container = el;
							el = (XmlElement)el.FirstChild;
						}
					}
					else
						el = null;
				}
				else if(el.LocalName == "section")
				{
					// A section or transition ends navigation. The element is returned so the
					// caller can handle the rest of the path.
					SelectedNode = firstNodeFound;
					mCurNode = firstNodeFound;
					return el;
				}
				else if(el.LocalName == "transition")
				{
					mCurNode = firstNodeFound;
					SelectedNode = firstNodeFound;
					return el;
				}
				else
				{
					// The tree may already have been rebuilt and expanded by the time this throws.
					throw new ArgumentException("the node name " + el.LocalName + " is not recognized as part of a collection path");
				}
			}
			SelectedNode = firstNodeFound;
			mCurNode = firstNodeFound;
			return el;
		}

		/// <summary>
		/// Accepts a node or its tag, but only named objects, which is why the cycle marker gets
		/// its text from ToString.
		/// </summary>
		private string GetNodeText(object obj)
		{
			if(obj is TreeNode)
				obj = ((TreeNode)obj).Tag;
			if(obj is IENNamedObject)
				return ((IENNamedObject)obj).Name;
			else
				throw new ArgumentException("invalid argument to GetNodeText", "obj");
		}

		public ICollection Root
		{
			get{return mRoot;}
			// Setting Root rebuilds and selects the tree through SelectRoot, while SetRoot only
			// stores the field.
			set 
			{
				mRoot=value;
				SelectRoot();
			}
		}
		internal void SetRoot(ENCCollection newRoot)
		{
			mRoot = newRoot;
		}

		public void Clear()
		{
			mRoot = null;
			mCurNode = null;
			Nodes.Clear();
		}

		/// <summary>
		/// Brings the existing child nodes into line with collection.Children in list order. Nodes
		/// whose Tag is the same reference are reused, so their expansion and selection survive the
		/// update.
		/// </summary>
		private void LoadChildren(TreeNode rootNode)
		{
			ICollection collection = Collection(rootNode);
			IList<IReference> children = collection.Children;
			TreeNode child = rootNode.FirstNode;
			TreeNode newNode, delNode;
			List<IReference> expandedChildren = new List<IReference>();
			IReference childReference = null;
			// The selected child's reference is remembered so that selection can move to its node
			// if that node has to be recreated.
			if(SelectedObject != null && SelectedObject is IReference && SelectedNode.Parent == rootNode)
			{
				childReference = (ENCReference)SelectedObject;
				bool isExpanded = SelectedNode.IsExpanded;
			}

			// The inbox node is kept at index 0. It is added or inserted when missing, and child
			// then skips past it so the merge below sees only reference nodes.
			if(collection.HasInboxSections)
			{
				if(child == null)
				{
					newNode = rootNode.Nodes.Add(GetNodeText(collection.Inbox));
					newNode.Tag = collection.Inbox;
					mCollectionImageList.SetNodeIcon(newNode);
				}
				else if(Inbox(child) == null)
				{
					newNode = rootNode.Nodes.Insert(0, GetNodeText(collection.Inbox));
					newNode.Tag = collection.Inbox;
					mCollectionImageList.SetNodeIcon(newNode);
				}
				else
				{
					child = child.NextNode;
				}
			}
			else if(child != null && Inbox(child) != null)
			{
				delNode = child;
				child = child.NextNode;
				// When the inbox node being removed is selected, selection moves to the parent
				// first.
				if(delNode.IsSelected)
					SelectedNode = delNode.Parent;
				delNode.Remove();
			}

			// detect containment cycles, online by the node path and offline by walking the parent nodes
			if(rootNode.Tag is ENCReference)
			{
				// Online, a cycle means the node's own "/suffix/" appears three times in its path.
				// Each search starts one character before the end of the last match so that
				// slashes can be shared: "/a/x/a/y/a/" matches at 0, then 4, then 8.
				string rootPath = "/" + ((IENSectionSetRoot)rootNode.Tag).KeySuffix + "/";
				string nodePath = GetSelectedNodePath(rootNode);
				bool cycleFound = false;
				if(((ENCConnection)((ENCReference)rootNode.Tag).Connection).IsConnected)
				{
					int idx = nodePath.IndexOf(rootPath);
					if(idx >= 0)
						idx = nodePath.IndexOf(rootPath, idx+rootPath.Length-1);
					if(idx >= 0)
						idx = nodePath.IndexOf(rootPath, idx+rootPath.Length-1);
					cycleFound = (idx >= 0);
				}
				else
				{
					// Offline, reference ancestors carrying the same Tag are counted, the node
					// itself included, and the walk stops at the first ancestor that is not a
					// reference.
					TreeNode parentNode = rootNode;
					int parentCount = 0;
					while(parentNode != null && parentNode.Tag is ENCReference && parentCount<3)
					{
						if(parentNode.Tag == rootNode.Tag)
							parentCount ++;
						parentNode = parentNode.Parent;
					}
					cycleFound = (parentCount >= 3);
				}

				if(cycleFound)
				{
					// When the only child is already the cycle marker, the node is left alone so
					// the marker is not recreated on every refresh.
					if(rootNode.Nodes.Count == 1 && rootNode.Nodes[0].Tag is ContainmentCycle)
						return;
					// All children are replaced with a single marker, which stops the tree from
					// expanding endlessly.
					rootNode.Nodes.Clear();
					ContainmentCycle cycle = new ContainmentCycle();
					TreeNode node = rootNode.Nodes.Insert(0, cycle.ToString());
					node.Tag = cycle;
					mCollectionImageList.SetNodeIcon(node);
					return;
				}
			}

			// Records which child references are expanded now, so their replacement nodes can be
			// reloaded and expanded again.
			foreach(TreeNode node in rootNode.Nodes)
			{
				if(node.IsExpanded && node.Tag is IReference)
					expandedChildren.Add((IReference)node.Tag);
			}

			IReference childRef;
			int i = 0;
			// Merges two sequences: i indexes the reference list and child walks the existing
			// nodes. With nodes [A,C] and list [A,B,C], A matches; C's Index is larger than B's
			// and C is still listed, so B is inserted before C; then C matches.
			while(i < children.Count && child != null)
			{
				childRef = children[i];
				if(child.Tag == childRef)
				{
					i++;
					child = child.NextNode;
				}
				else if(child.Tag != null && ((ENCReference)child.Tag).Index > childRef.Index && children.Contains((IReference)child.Tag))
				{
					// Offline, only mirrored references get nodes, and the reference's Index is
					// rewritten to its list position. Unmirrored ones are skipped, but i still
					// advances.
					if(IsConnected || ((ENCReference)childRef).IsMirrored)
					{
						if(!IsConnected)
							childRef.Index = i;
						newNode = rootNode.Nodes.Insert(child.Index, GetNodeText(childRef));
						newNode.Tag = childRef;
						mCollectionImageList.SetNodeIcon(newNode);
						if(childRef == childReference)
						{
							if(SelectedNode != null && SelectedNode.IsEditing)
								SelectedNode.EndEdit(true);
							SelectedNode = newNode;
						}
						// A recreated node that was expanded is reloaded and expanded. Otherwise
						// it gets a null-tagged placeholder if it has anything to show, which
						// produces the expand button and is replaced in OnAfterExpand.
						if(expandedChildren.Contains(childRef))
						{
							RefreshNode(newNode, true);
							newNode.Expand();
						}
						else if(HasSubNodes(newNode))
							newNode.Nodes.Add("Loading...").Tag = null;
					}
					i++;
				}
				else
				{
					// A node whose reference is no longer listed, or a placeholder, is removed
					// together with its descendants.
					delNode = child;
					child = child.NextNode;
					RemoveChildren(delNode);
					delNode.Remove();
				}
			}
			// Nodes left after the list ends are stale.
			while(child != null)
			{
				delNode = child;
				child = child.NextNode;
				RemoveChildren(delNode);
				delNode.Remove();
			}
			// References left after the nodes run out are appended at the end.
			for(; i < children.Count; i++)
			{
				childRef = children[i];
				if(IsConnected || ((ENCReference)childRef).IsMirrored)
				{
					newNode = rootNode.Nodes.Add(GetNodeText(childRef));
					newNode.Tag = childRef;
					mCollectionImageList.SetNodeIcon(newNode);
					if(childRef == childReference)
					{
						if(SelectedNode != null && SelectedNode.IsEditing)
							SelectedNode.EndEdit(true);
						SelectedNode = newNode;
					}
					if(expandedChildren.Contains(childRef))
					{
						RefreshNode(newNode, true);
						newNode.Expand();
					}
					else if(HasSubNodes(newNode))
						newNode.Nodes.Add("Loading...").Tag = null;
				}
			}
		}

		/// <summary>
		/// Removes the deepest nodes first, working bottom-up from the given node.
		/// </summary>
		private void RemoveChildren(TreeNode rootNode)
		{
			while(rootNode.FirstNode != null)
			{
				RemoveChildren(rootNode.FirstNode);
				rootNode.FirstNode.Remove();
			}
		}

		/// <summary>
		/// Refreshes each node that shows the collection. A branch is not searched below a matching
		/// node, because refreshing that node already covers its children.
		/// </summary>
		private void CheckNode(TreeNode rootNode, ICollection collection)
		{
			ICollection col = Collection(rootNode);
			if(col != null)
			{
				if(col == collection)
				{
					RefreshNode(rootNode, false);
				}
				else
					foreach(TreeNode node in rootNode.Nodes)
					{
						CheckNode(node, collection);
					}
			}
		}

		public void CheckTree(ICollection collection)
		{
			if(Nodes.Count > 0)
			{
				CheckNode(Nodes[0], collection);
			}
		}

		/// <summary>
		/// With checkExpansion set, the connection's record of open node paths decides whether each
		/// child is expanded or collapsed.
		/// </summary>
		private void RefreshChildren(TreeNode rootNode, bool checkExpansion)
		{
			if(rootNode.FirstNode != null)
			{
				TreeNode fromNode = rootNode.FirstNode;
				TreeNode toNode = rootNode.LastNode;
				for(TreeNode i = fromNode; i != null; i = i.NextNode)
				{
					if(Collection(i) != null)
					{
						RefreshNode(i, checkExpansion);
						if(checkExpansion)
						{
							if(((ENCConnection)Connection).IsNodePathOpen(GetSelectedNodePath(i)))
							{
								if(!i.IsExpanded && i.Nodes.Count > 0)
									i.Expand();
							}
							else if(i.IsExpanded)
								i.Collapse();
						}
					}
				}
			}
		}
		private bool HasSubNodes(TreeNode rootNode)
		{
			ICollection col = Collection(rootNode);
			return col != null && (col.HasChildren || col.HasInboxSections);
		}
		/// <summary>
		/// An expanded node is reloaded and collapses if it ends up empty. A collapsed node keeps
		/// or gains its placeholder, reloads any real children left from an earlier expansion, or
		/// has every child removed when it has nothing to show.
		/// </summary>
		private void RefreshNode(TreeNode rootNode, bool checkExpansion)
		{
			if(rootNode.IsExpanded)
			{
				if(!HasSubNodes(rootNode))
					rootNode.Collapse();
				LoadChildren(rootNode);
				if(rootNode.FirstNode == null)
				{
					rootNode.Collapse();
				}
				else
				{
					RefreshChildren(rootNode, checkExpansion);
				}
				mCollectionImageList.SetNodeIcon(rootNode);
				rootNode.Text = GetNodeText(rootNode.Tag);
			}
			else if(Collection(rootNode) != null)
			{
				if(HasSubNodes(rootNode))
				{
					if(rootNode.FirstNode == null)
					{
						TreeNode placeHolder = rootNode.Nodes.Add("Loading...");
						placeHolder.Tag = null;
					}
					else if(rootNode.FirstNode.Tag == null)
					{}	// is a place holder
					else
					{
						LoadChildren(rootNode);
						RefreshChildren(rootNode, checkExpansion);
					}
				}
				else
				{
					while(rootNode.FirstNode != null)
					{
						rootNode.FirstNode.Remove();
					}
				}
				mCollectionImageList.SetNodeIcon(rootNode);
				if(rootNode.Text != GetNodeText(rootNode.Tag))
					rootNode.Text = GetNodeText(rootNode.Tag);
			}
		}

		/// <summary>
		/// Every node is dropped and only the root is added. The caller loads its children.
		/// </summary>
		private void SetTreeRootNode()
		{
			Nodes.Clear();
			TreeNode root = Nodes.Add(GetNodeText(mRoot));
			root.Tag = mRoot;
			mCollectionImageList.SetNodeIcon(root);
		}

		/// <summary>
		/// Lists tags from the selected node up to the root, with the selected node first.
		/// </summary>
		private ArrayList SelectedPathTags
		{
			get
			{
				if(SelectedNode != null)
				{
					ArrayList tags = new ArrayList();
					for(TreeNode node = SelectedNode; node != null; node = node.Parent)
					{
						tags.Add(node.Tag);
					}
					return tags;
				}
				else
					return null;
			}
		}

		/// <summary>
		/// Captures the selected node's path string before the nodes are cleared; an inbox
		/// selection gives an empty string. The connection then receives the root and selected
		/// paths together.
		/// </summary>
		public void Refresh()
		{
			String nodePath;
			if(SelectedNode == null || Inbox(SelectedNode) != null)
				nodePath = "";
			else
				nodePath = GetSelectedNodePath(SelectedNode);
			SetTreeRootNode();
			TreeNode root = Nodes[0];
			((ENCConnection)Connection).LoadNodePaths(GetSelectedNodePath(root), nodePath);
			LoadChildren(root);
			// The root is expanded before RefreshNode so that RefreshNode takes its expanded
			// branch and reloads the whole visible level. Expansion is checked only while
			// connected.
			root.Expand();
			RefreshNode(root, IsConnected);
			if(root.FirstNode != null)
				root.Expand();
		}

		private TreeNode GetChildReferenceNode(TreeNode parentNode, IReference reference)
		{
			foreach(TreeNode node in parentNode.Nodes)
			{
				if(node.Tag == reference)
					return node;
			}
			return null;
		}

		/// <summary>
		/// Refreshes the nodes showing the parent. When the parent is the root and the new child is
		/// its only child, the root is expanded so the child can be seen.
		/// </summary>
		internal void AddCollectionToNodes(ENCCollection parentCol, IReference reference)
		{
			CheckTree(parentCol);
			if(Nodes.Count > 0 && parentCol == Nodes[0].Tag)
			{
				if(parentCol.Children.Count == 1)
				{
					if(!Nodes[0].IsExpanded)
						Nodes[0].Expand();
				}
			}
		}

		/// <summary>
		/// Application.DoEvents lets pending messages run before editing starts. Editing starts
		/// only when requested and the connection's LogModes lacks the MessageDialog flag;
		/// otherwise the tree just takes focus.
		/// </summary>
		private void ShowAddedCollection(TreeNode treeNode, IReference child, bool beginEdit)
		{
			if(!treeNode.IsExpanded)
				treeNode.Expand();
			foreach(TreeNode node in treeNode.Nodes)
			{
				if(node.Tag == child)
				{
					SelectedNode = node;
					node.EnsureVisible();
					Application.DoEvents();
					if(beginEdit && (((ENCConnection)Connection).LogModes & LogModes.MessageDialog) != LogModes.MessageDialog)
						node.BeginEdit();
					else
						this.Focus();
					return;
				}
			}
		}

		/// <summary>
		/// Looks for the child's container reference among the selected node's children, and only
		/// when the selected collection is the parent.
		/// </summary>
		internal void ShowAddedCollection(ENCCollection parent, ICollection child)
		{
			if(SelectedCollection == parent)
			{
				if(!SelectedNode.IsExpanded)
					SelectedNode.Expand();
				foreach(TreeNode node in SelectedNode.Nodes)
				{
					if(node.Tag == child.Container)
					{
						SelectedNode = node;
						node.EnsureVisible();
						Application.DoEvents();
						if((((ENCConnection)Connection).LogModes & LogModes.MessageDialog) != LogModes.MessageDialog)
							node.BeginEdit();
						return;
					}
				}
			}
		}

		internal void ExpandSelectedNode()
		{
			TreeNode node = SelectedNode;
			if(!node.IsExpanded)
				node.Expand();
		}

		/// <summary>
		/// Needs the reference's node to exist under the selected node after expansion; otherwise
		/// EnsureVisible throws. The mouse is captured while pending messages run, so mouse input
		/// during that time goes to this control.
		/// </summary>
		internal void ShowAddedCollection(IReference reference)
		{
			ExpandSelectedNode();
			TreeNode node = GetChildReferenceNode(SelectedNode, reference);
			node.EnsureVisible();
            SelectedNode = node;
            ShowNodeClick(node);
			this.Capture = true;
			Application.DoEvents();
			this.Capture = false;
			if(this.Visible)
			{
				this.Focus();
				if((((ENCConnection)Connection).LogModes & LogModes.MessageDialog) != LogModes.MessageDialog)
					node.BeginEdit();
			}
		}

		/// <summary>
		/// Looks for the duplicate among the siblings of the selected node, because a duplicate
		/// sits beside its original.
		/// </summary>
		internal void ShowDuplicatedCollection(IReference reference)
		{
			TreeNode node = GetChildReferenceNode(SelectedNode.Parent, reference);
			node.EnsureVisible();
			SelectedNode = node;
			ShowNodeClick(node);
			this.Capture = true;
			Application.DoEvents();
			this.Capture = false;
			if(this.Visible)
			{
				this.Focus();
				if((((ENCConnection)Connection).LogModes & LogModes.MessageDialog) != LogModes.MessageDialog)
					node.BeginEdit();
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.SuspendLayout();
			// 
			// this
			// 
			this.AllowDrop = true;
			this.Dock = System.Windows.Forms.DockStyle.Fill;
			this.HideSelection = false;
			this.HotTracking = true;
			this.LabelEdit = true;
			this.ShowRootLines = false;
			this.Size = new System.Drawing.Size(150, 150);
			this.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.mTreeView_AfterCollapse);
			this.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.mTreeView_GiveFeedback);
			this.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.collectionsView_AfterLabelEdit);
			this.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.mTreeView_BeforeExpand);
			this.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.mTreeView_BeforeCollapse);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mTreeView_MouseUp);
			this.Enter += new System.EventHandler(this.mTreeView_Enter);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.mTreeView_DragDrop);
			this.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.mTreeView_AfterSelect);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mTreeView_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mTreeView_MouseDown);
			this.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.mTreeView_NodeMouseClick);
			this.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.collectionsView_BeforeLabelEdit);
			this.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.mTreeView_ItemDrag);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.mTreeView_DragOver);
            this.Click += new System.EventHandler(this.mTreeView_Click);
            this.ResumeLayout(false);
		}
		#endregion

		// When a node is expanded, make sure its image is correct
		protected override void OnAfterExpand(TreeViewEventArgs e)
		{
			// The only child being a null-tagged placeholder means this is the first expansion.
			// The node is already expanded here, so RefreshNode replaces the placeholder with real
			// children.
			if(mConnection != null && ((ENCConnection)Connection).IsOpen)
			{
				using(ENLogMonitor logMonitor = new ENLogMonitor(mConnection.Log,
					this, "OnAfterExpand", "Collection Node Expanded"))
				{
					try
					{
						mCollectionImageList.SetNodeIcon(e.Node);
						if(e.Node.GetNodeCount(false) == 1 && e.Node.FirstNode.Tag == null)
							RefreshNode(e.Node, false);
					}
					catch(Exception ex)
					{
						ErrorReport.Show(ex, "Error Expanding", mConnection);
					}
				}
			}
			base.OnAfterExpand(e);
		}

		/// <summary>
		/// A right-click selects the node at once, so a context menu acts on the node under the
		/// pointer. The press location and button are kept for drag detection.
		/// </summary>
		private void mTreeView_MouseDown(object sender, MouseEventArgs e)
		{
			using(new ENLogMonitor(mConnection.Log, this,
				"mTreeView_MouseDown", "Mouse Down"))
			{
				if((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == Keys.Control)
					mConnection.Log.Write("Control-Click on Collection Tree");
				else if((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == Keys.Shift)
					mConnection.Log.Write("Shift-Click on Collection Tree");
				else if((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control))
					mConnection.Log.Write("Control Shift-Click on Collection Tree");
				else
					mConnection.Log.Write("Click on Collection Tree");

				mClickedNode = GetNodeAt(e.X, e.Y);
				if(e.Button == MouseButtons.Right && mClickedNode != null)
					SelectedNode = mClickedNode;
				mLastButton = e.Button;
				mLastMouseDownLocation = e.Location;
				mInMouseDown = true;
				mDidDrag = false;
			}
		}

		private void mTreeView_MouseUp(object sender, MouseEventArgs e)
		{
			using(new ENLogMonitor(mConnection.Log, this,
				"mTreeView_MouseUp", "Mouse Up on Collection Tree"))
			{
				mInMouseDown = false;
				// A right-button release reports the clicked node through ShowNodeClick when it
				// differs from the current node.
				if(mLastButton == MouseButtons.Right)
				{
					try
					{
						if(mClickedNode != null && mClickedNode != mCurNode)
						{
							ShowNodeClick(mClickedNode);
							this.Focus();
						}
					}
					catch(Exception ex)
					{
						ErrorReport.Show(ex, "Error Clicking Collection Tree", mConnection);
					}
				}
				else if(mDidDrag)
				{
					// A drag without a drop still leaves the italic font on the dragged node, so
					// it is reset here.
					if(mClickedNode != null)
						mClickedNode.NodeFont = this.Font;
				}
			}
		}

		private void mTreeView_Click(object sender, EventArgs e)
		{
		}

		// Shows the collection selected to the controller
		private void ShowNodeClick(TreeNode node)
		{
			// ShowNodeClick runs OnBeforeSelect itself so that programmatic selections can be
			// cancelled too. mCurNode is set before SelectedNode, so AfterSelect sees no change
			// and ObjectSelected is raised only once.
			if (mSuppressNodeClick > 0)
				return;
			try
			{
				TreeViewCancelEventArgs e = new TreeViewCancelEventArgs(node, false, TreeViewAction.Unknown);
				OnBeforeSelect(e);
				if(e.Cancel)
					throw new OperationCanceledException();
				mCurNode = node;
				SelectedNode = mCurNode;
				if(ObjectSelected != null)
					ObjectSelected(this, new ObjectEventArgs((IENSectionSetRoot)node.Tag));
			}
			catch(Exception ex)
			{
				// On any failure the error is shown and the previous node is reselected with
				// suppression on, so OnBeforeSelect and this method do not run again.
				// OperationCanceledException then tells the caller to stop.
				ErrorReport.Show(ex, "Error Showing Collection Contents", mConnection);
				mSuppressNodeClick++;
				SelectedNode = mCurNode;	// restore old selection
				mSuppressNodeClick--;
				throw new OperationCanceledException();
			}
		}

		// Handles a selection in the tree control. If it was because of a drag operation,
		// the drop will be handled by mTreeView_DragDrop, otherwise, fire the ObjectSelected event.
		private void mTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			using(ENLogMonitor logMonitor = new ENLogMonitor(mConnection.Log,
					      this, "mTreeView_AfterSelect", "Collection Node Selected: " + e.Node.Text))
			{
				if(!mDidDrag)
				{
					try
					{
						// Comparing with mCurNode skips nodes that ShowNodeClick or ShowPath have
						// already reported.
						if(e.Node != mCurNode)
						{
							mCurNode = e.Node;
							if(ObjectSelected != null)
								ObjectSelected(this, new ObjectEventArgs((IENSectionSetRoot)e.Node.Tag));
						}
					}
					catch(Exception ex)
					{
						ErrorReport.Show(ex, "Error Selecting from Collection Tree", mConnection);
					}
				}
			}
		}
		
		private void mTreeView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			e.UseDefaultCursors = true;
		}

		private void mTreeView_MouseMove(object sender, MouseEventArgs e)
		{
			// Starts the drag on the first move with the left button after a press on a node.
			// Clearing mInMouseDown first prevents a second DoDragDrop, which blocks until the
			// drag ends.
			if((e.Button & MouseButtons.Left) == MouseButtons.Left && mInMouseDown && mClickedNode != null)
			{
				mInMouseDown = false;
				mDidDrop = false;
				DragDropEffects retval;
				using(new ENLogMonitor(mConnection.Log, this,
					"mTreeView_MouseMove", "DoDragDrop"))
				{
					retval = this.DoDragDrop(mClickedNode.Tag,
						DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
				}
				if(mDidDrag && !mDidDrop)
					mClickedNode.NodeFont = this.Font;	// restore the font
				// An effect of None means the drop was refused or cancelled, so the selection
				// moved while hovering is put back.
				if(retval == DragDropEffects.None)
					SelectedNode = mCurNode;	// restore old selection
				if(mDropTargetNode != null)
				{
					mDropTargetNode.NodeFont = this.Font;
					mDropTargetNode = null;
				}
				mClickedNode = null;
			}
		}
		
		private void mTreeView_DragOver(object sender, DragEventArgs e)
		{
			// Drag coordinates are in screen space and must be converted before the hit test.
			// Making a neighbour visible scrolls the tree while the pointer is near its edges.
			TreeNode node = GetNodeAt(this.PointToClient(new Point(e.X, e.Y)));
			if(node != mDropTargetNode && mDropTargetNode != null)
			{
				mDropTargetNode.NodeFont = this.Font;
				mDropTargetNode = null;
			}
			if(node != null)
			{
				if(node.NextVisibleNode != null && !node.NextVisibleNode.IsVisible)
					node.NextVisibleNode.EnsureVisible();
				else if(node.PrevVisibleNode != null)
					node.PrevVisibleNode.EnsureVisible();
			}
			// Whether a drop is allowed depends entirely on the ObjectDragOver subscriber, which
			// sees the target node's Tag.
			if(node == null || ObjectDragOver == null)
				e.Effect = DragDropEffects.None;
			else
			{
				ObjectDragEventArgs args = new ObjectDragEventArgs((IENSectionSetRoot)node.Tag, e);
				ObjectDragOver(sender, args);
				if(args.Effect == DragDropEffects.Link)
					e.Effect = args.Effect;
				else
					e.Effect = args.Effect;
			}
			// Only the target node that accepts the drag is underlined, and its font is created
			// only when the target changes.
			if(e.Effect != DragDropEffects.None)
			{
				if(mDropTargetNode != node)
				{
					node.NodeFont = new Font(this.Font, this.Font.Style | FontStyle.Underline);
				}
				mDropTargetNode = node;
			}
		}

		private void mTreeView_DragDrop(object sender, DragEventArgs e)
		{
			using(ENLogMonitor logMonitor = new ENLogMonitor(mConnection.Log,
				      this, "mTreeView_DragDrop", "Item dropped."))
			{
				try
				{
					mDidDrop = true;
					// The original cursor is restored in the finally block even when the drop
					// handler throws.
					Cursor cursor = this.Cursor;
					try
					{
						this.Cursor = Cursors.WaitCursor;

						TreeNode node = GetNodeAt(this.PointToClient(new Point(e.X, e.Y)));
						if(node != null)
							node.NodeFont = this.Font;	// restore the font
						if(mClickedNode != null)
							mClickedNode.NodeFont = this.Font;	// restore the font
						if(node != null && ObjectDragDrop != null && e.Effect != DragDropEffects.None)
						{
							ObjectDragEventArgs args = new ObjectDragEventArgs((IENSectionSetRoot)node.Tag, e);
							ObjectDragDrop(sender, args);
							// A NewSelection from the drop handler is selected under the target
							// node without starting a label edit.
							if(args.NewSelection != null)
								ShowAddedCollection(node, args.NewSelection, false);
						}
					}
					finally
					{
						this.Cursor = cursor;
					}
				}
				catch(Exception ex)
				{
					ErrorReport.Show(ex, "Error Dropping onto Collection Tree", mConnection);
				}
			}
		}

		protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
		{
			// While suppressed, base.OnBeforeSelect is not called, so BeforeSelect subscribers do
			// not see a restore-only selection.
			if (mSuppressNodeClick > 0)
				return;
			using(new ENLogMonitor(mConnection.Log, this,
				"OnBeforeSelect", "Before Select: " + e.Node.Text))
			{
				try
				{
					// An exception from a BeforeSelect subscriber cancels the selection instead of
					// propagating.
					base.OnBeforeSelect(e);
				}
				catch(Exception)
				{
					e.Cancel = true;
				}
			}
		}

		private void mTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			using(new ENLogMonitor(mConnection.Log, this,
				"mTreeView_NodeMouseClick", "Collection Node Clicked"))
			{
				// Hot tracking is switched off after the first node click. This class switches it
				// on only in InitializeComponent.
				HotTracking = false;
			}
		}
		
		/// <summary>
		/// When the root is selected, its parent is not in the tree, so the container reference's
		/// container collection is navigated to through SelectedCollection, which can rebuild the
		/// tree.
		/// </summary>
		public void SelectParent()
		{
			if(SelectedCollection == null)
				throw new InvalidOperationException("there is no selected collection");
			if(SelectedCollection.Container == null)
				throw new InvalidOperationException("the selected collection has no parent collection");
			if(SelectedNode == Nodes[0])
			{
				SelectedCollection = SelectedCollection.Container.Container;
				TreeNode node = SelectedNode;
				ShowNodeClick(node);
			}
			else
			{
				TreeNode node = SelectedNode.Parent;
				node.EnsureVisible();
				SelectedNode = node;
				ShowNodeClick(node);
			}
		}

		/// <summary>
		/// Stops at null-tagged placeholders, which have no icon and no subtree.
		/// </summary>
		private void ResetNodeIcons(TreeNode n)
		{
			if(n.Tag != null)
			{
				mCollectionImageList.SetNodeIcon(n);
				foreach(TreeNode child in n.Nodes)
				{
					ResetNodeIcons(child);
				}
			}
		}

		internal void ResetNodeIcons()
		{
			foreach(TreeNode node in Nodes)
			{
				ResetNodeIcons(node);
			}
		}

		/// <summary>
		/// ImageList is detached while the images are rebuilt from the connection's type icons,
		/// then reattached.
		/// </summary>
		internal void ResetListImages()
		{
			this.ImageList = null;
			mCollectionImageList.ResetListImages((ICollectionTypeIcons)((ENCConnection)Connection).CollectionTypeIcons);
			this.ImageList = mCollectionImageList.ImageList;
		}

		/// <summary>
		/// Descends only through nodes with a collection that is not a section type, so inbox and
		/// cycle subtrees are skipped.
		/// </summary>
		internal void ResetNodeIcons(TreeNode n, ENCCollectionType collectionType)
		{
			if(n.Tag != null)
			{
				ICollection collection = Collection(n);
				if(collection != null && !(collection is ISectionType))
				{
					if((ENCCollectionType)collection.CollectionType == collectionType)
						mCollectionImageList.SetNodeIcon(n);
					foreach(TreeNode child in n.Nodes)
					{
						ResetNodeIcons(child, collectionType);
					}
				}
			}
		}

		private void ResetNodeIcons(ENCCollectionType collectionType)
		{
			foreach(TreeNode node in Nodes)
			{
				ResetNodeIcons(node, collectionType);
			}
		}

		/// <summary>
		/// Matches by collection identity and descends under the same rules as the collection-type
		/// variant.
		/// </summary>
		internal void ResetNodeIcons(TreeNode n, ENCCollection collection)
		{
			if(n.Tag != null)
			{
				ICollection col = Collection(n);
				if(col != null && !(col is ISectionType))
				{
					if(col == collection)
						mCollectionImageList.SetNodeIcon(n);
					foreach(TreeNode child in n.Nodes)
					{
						ResetNodeIcons(child, collection);
					}
				}
			}
		}

		internal void ResetNodeIcons(ENCCollection collection)
		{
			foreach(TreeNode node in Nodes)
			{
				ResetNodeIcons(node, collection);
			}
		}
		
		/// <summary>
		/// Inbox nodes keep their own text and placeholders keep "Loading...", but every node is
		/// still recursed into.
		/// </summary>
		private void UpdateNodesText(TreeNode n)
		{
			if(n.Tag != null && !(n.Tag is IInbox))
			{
				if(n.Text != ((IENNamedObject)n.Tag).Name)
					n.Text = ((IENNamedObject)n.Tag).Name;
			}
			foreach(TreeNode child in n.Nodes)
			{
				UpdateNodesText(child);
			}
		}
		
		internal void UpdateNodesText()
		{
			foreach(TreeNode node in Nodes)
			{
				UpdateNodesText(node);
			}
		}
		
			// stop any MouseDown processing since we're no longer in control of the mouse since expanding
		private void mTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			mInMouseDown = false;
			mClickedNode = null;
		}
		
		// stop any MouseDown processing since we're no longer in control of the mouse since collapsing
		private void mTreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
		{
			mInMouseDown = false;
			mClickedNode = null;
		}
		
		private void mTreeView_Enter(object sender, EventArgs e)
		{
		}
		
		
		
		internal void BeginEdit()
		{
			SelectedNode.EnsureVisible();
			if((((ENCConnection)Connection).LogModes & LogModes.MessageDialog) != LogModes.MessageDialog)
				SelectedNode.BeginEdit();
		}

		internal void EndEdit()
		{
			// EndEdit(false) commits the typed label rather than discarding it.
			if(SelectedNode != null && SelectedNode.IsEditing)
				SelectedNode.EndEdit(false);
		}

		/// <summary>
		/// Prefers the next sibling, then the previous one, then the parent. A lone root stays
		/// selected.
		/// </summary>
		private void SelectAdjacentNodeOnDelete(TreeNode node)
		{
			if(node.NextNode != null)
				SelectedNode = node.NextNode;
			else if(node.PrevNode != null)
				SelectedNode = node.PrevNode;
			else if(node.Parent != null)
				SelectedNode = node.Parent;
		}
			
		/// <summary>
		/// When the reference being removed is selected, the selection is stored and moved away so
		/// the node can be removed. This needs a selected node.
		/// </summary>
		private void collectionsView_ReferenceRemoving(object sender, ReferenceCancelEventArgs e)
		{
			if(SelectedNode.Tag == e.Reference)
			{
				BackupSelection();
				SelectAdjacentNodeOnDelete(SelectedNode);
			}
		}
		
		private void collectionsView_ReferenceRemoveFailed(object sender, ReferenceEventArgs e)
		{
			if(mOldSelectedNode != null && mOldSelectedNode.Tag == e.Reference)
			{
				RestoreSelection();
				mOldSelectedNode = null;
			}
		}
		
		/// <summary>
		/// Only a removal that had moved the selection triggers a refresh of the container's nodes.
		/// </summary>
		private void collectionsView_ReferenceRemoved(object sender, ReferenceEventArgs e)
		{
			if(mOldSelectedNode != null && mOldSelectedNode.Tag == e.Reference)
			{
				mOldSelectedNode = null;
				CheckTree(e.Reference.Container);
			}
		}

		/// <summary>
		/// Collects collections whose child lists were reported invalid; duplicates are kept, so
		/// CheckTree runs once per entry. idleEventHandler is non-null only while an Idle pass is
		/// pending.
		/// </summary>
		IList<ICollection> invalidParents = new List<ICollection>();
		EventHandler idleEventHandler;
		
		private void collectionsView_ChildListInvalidated(object sender, CollectionEventArgs e)
		{
			// Only one Idle handler is registered at a time, so a burst of invalidations is
			// handled in a single pass.
			invalidParents.Add(e.Collection);
			if(idleEventHandler == null)
			{
				idleEventHandler = new EventHandler(ValidateParents);
				Application.Idle += idleEventHandler;
			}
		}
		
		private void collectionsView_IconsChanged(object sender, EventArgs e)
		{
			ResetListImages();
			ResetNodeIcons();
		}
		
		private void collectionsView_CollectionTypeIconChanged(object sender, CollectionEventArgs e)
		{
			ResetNodeIcons((ENCCollectionType)e.Collection);
		}

		/// <summary>
		/// False for the root and for nodes without a collection. Otherwise it is true when the
		/// selected ENCReference reports IsOriginal as false.
		/// </summary>
		private bool IsReferenceNodeSelected
		{
			get
			{
				if(IsRootSelected)
					return false;
				if(SelectedCollection == null)
					return false;
				ENCReference r = (ENCReference)SelectedObject;
				return !(r.IsOriginal);
			}
		}

		private void collectionsView_BeforeLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			using(ENLogMonitor logMonitor = new ENLogMonitor(mConnection.Log, 
				      this, "tvCollections_BeforeLabelEdit", "Collection Renaming Requested"))
			{
				// Renaming a reference needs an editable parent, a live connection and the
				// reference's own CanRename. Renaming a collection needs it to be editable,
				// offline only when its Key is null, and a container reference that allows
				// renaming.
				ICollection collection = SelectedCollection;
				if(collection == null || ReadOnly)
					e.CancelEdit = true;
				else if(IsReferenceNodeSelected)
				{
					ICollection parent = ParentSelectedCollection;
					if(!parent.IsEditable || !IsConnected)
						e.CancelEdit = true;
					else if(!((ENCReference)SelectedObject).CanRename())
						e.CancelEdit = true;
				}
				else if(!collection.IsEditable || (!IsConnected && collection.Key != null))
					e.CancelEdit = true;
				else if(collection.Container != null && !((ENCReference)collection.Container).CanRename())
					e.CancelEdit = true;
			}
		}


		private void collectionsView_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			using(ENLogMonitor logMonitor = new ENLogMonitor(mConnection.Log, 
				      this, "mCollectionsView_AfterLabelEdit", "Collection Renaming Completed"))
			{
				// The control passes a null Label when the text was not changed. The trimmed name
				// may be empty only for a reference, where it means going back to the target's
				// name.
				if(!e.CancelEdit && e.Label != null)
				{
					string newName = e.Label.Trim();
					if(IsReferenceNodeSelected || newName.Length > 0)
					{
						try
						{
							if(!IsReferenceNodeSelected)
							{
								ENCCollection collection = (ENCCollection)SelectedCollection;
								if(collection.Name != newName)
									collection.Rename(newName);
							}
							else
							{
								ENCReference reference = (ENCReference)SelectedObject;
								if(newName.Length == 0)
								{
									if(reference.Name == reference.Target.Name)
									{
										e.CancelEdit = true;
										return;
									}
									reference.Rename(reference.Target.Name);
								}
								else
									reference.Rename(newName);
								// The edit is cancelled even after a reference rename succeeds, so
								// the control does not apply the typed text; node text is set from
								// Name by RefreshNode and UpdateNodesText.
								e.CancelEdit = true;
							}
							this.Focus();
						}
						catch(Exception ex)
						{
							ErrorReport.Show(ex, "Error Renaming Collection", mConnection);
							e.CancelEdit = true;
						}
					}
					else
						e.CancelEdit = true;
				}
			}
		}

		/// <summary>
		/// Runs once: the queue is cleared, and the handler is detached and nulled so the next
		/// invalidation registers a new one.
		/// </summary>
		private void ValidateParents(object sender, EventArgs e)
		{
			foreach(ICollection col in invalidParents)
				CheckTree(col);
			invalidParents.Clear();
			Application.Idle -= idleEventHandler;
			idleEventHandler = null;
		}

		/// <summary>
		/// The selection moves off first so that refreshing the node holding the collection can
		/// remove the hidden item's node.
		/// </summary>
		internal void HideSelectedItem(ENCCollection collection)
		{
			SelectAdjacentNodeOnDelete(SelectedNode);
			CheckNode(Nodes[0], collection);
		}

		internal void SelectRoot()
		{
			if(mRoot == null)
				Clear();
			else
			{
				// Assigning SelectedNode raises AfterSelect, which can report the new root through
				// ObjectSelected before mCurNode is set here.
				Refresh();
				SelectedNode = Nodes[0];
				mCurNode = Nodes[0];
			}
		}

		internal void EnsureSelectedVisible()
		{
			SelectedNode.EnsureVisible();
		}
		
		private void BackupSelection()
		{
			mOldSelectedNode = SelectedNode;
		}
		
		private void RestoreSelection()
		{
			SelectedNode = mOldSelectedNode;
		}

		private void mTreeView_AfterCollapse(object sender, TreeViewEventArgs e)
		{
			mCollectionImageList.SetNodeIcon(e.Node);
		}
		/// <summary>
		/// Walks up from the selected node (from its parent for an inbox) while the nodes are
		/// mirrored references. It stops at a reference directly under the home collection unless
		/// that reference's target type is "Offline" or "User Configuration", then searches parents
		/// offline from the collection where it stopped. The list is deepest-first, which is the
		/// order RestorePath reads.
		/// </summary>
		internal List<IENSectionSetRoot> GetOfflinePathObjects()
		{
			TreeNode node;
			List<IENSectionSetRoot> resultCol = new List<IENSectionSetRoot>();
			if(SelectedNode.Tag is IInbox)
				node = SelectedNode.Parent;
			else
				node = SelectedNode;
			while(node.Tag is IReference && 
				((ENCReference)node.Tag).IsMirrored && 
				!((node.Parent.Tag is ICollection) && Collection(node.Parent) == mConnection.LoggedInUserHomeCollection &&
				 (((ENCReference)node.Tag).Target.CollectionType.Name != "Offline" &&
				 ((ENCReference)node.Tag).Target.CollectionType.Name != "User Configuration")))
			{
				resultCol.Add((IENSectionSetRoot)node.Tag);
				node = node.Parent;
			}
			BuildOfflinePathOffline(Collection(node).Key, resultCol);
			return resultCol;
		}

		// Find the parent references of the selectedCollection, if the parent references
		// is Offline or User Configuration collectiontype, the path is found otherwise search 
		// the its parent collections.
		private bool BuildOfflinePathOffline(Key collectionKey, List<IENSectionSetRoot> resultCol)
		{
			ICollectionType offlineCollectionType = mConnection.CollectionTypes["Offline"];
			ICollectionType userCollectionType = mConnection.CollectionTypes["User Configuration"];
			// Success means reaching the home key when the last reference added targets an Offline
			// or User Configuration collection.
			if(collectionKey == mConnection.LoggedInUserHomeCollectionKey && 
				resultCol.Count > 0 && resultCol[resultCol.Count-1] is IReference)
			{
				ENCReference reference = (ENCReference)resultCol[resultCol.Count-1];
				if(reference.Target.CollectionType == offlineCollectionType ||
					reference.Target.CollectionType == userCollectionType)
					return true;
			}
			IEnumerable<ENCReference> parentReferences = ((ENCConnection)Connection).OfflineConnection.GetParents(collectionKey);
			// References whose containers are of those two types are tried first, then any cached
			// parent. Contains prevents revisiting a reference, and failed branches are removed
			// again as the search backtracks.
			foreach(ENCReference parentReference in parentReferences)
			{
				if(((ENCCollections)mConnection.Collections).IsCached(parentReference.ContainerKey))
				{
					if(parentReference.Container.CollectionType == offlineCollectionType || 
						parentReference.Container.CollectionType == userCollectionType)
					{
						if(!resultCol.Contains(parentReference))
						{
							resultCol.Add(parentReference);
							if(BuildOfflinePathOffline(parentReference.ContainerKey, resultCol))
								return true;
							resultCol.Remove(parentReference);
						}
					}
				}
			}
			foreach(ENCReference parentReference in parentReferences)
			{
				if(((ENCCollections)mConnection.Collections).IsCached(parentReference.ContainerKey) &&
					!resultCol.Contains(parentReference))
				{
					resultCol.Add(parentReference);
					if(BuildOfflinePathOffline(parentReference.ContainerKey, resultCol))
						return true;
					resultCol.Remove(parentReference);
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the list from the end, so its last element must be a child of the root. Each
		/// matched node is loaded and expanded, and the walk stops at the first step that finds no
		/// node; an empty list leaves the root selected.
		/// </summary>
		internal void RestorePath(List<IENSectionSetRoot> pathCollection)
		{
			TreeNode oldSelectedNode, parentNode;
			oldSelectedNode = parentNode = Nodes[0];
			for(int i = pathCollection.Count-1; i >= 0; i--)
			{
				oldSelectedNode = parentNode;
				if(pathCollection[i] is ICollection)
				{
					// Collections are matched by OfflineKey, keyed references by Key, and keyless
					// references by target identity.
					Key newKey = ((ENCCollection)pathCollection[i]).OfflineKey;
					foreach(TreeNode node in parentNode.Nodes)
					{
						if(Collection(node) != null && ((ENCCollection)Collection(node)).OfflineKey == newKey)
						{
							parentNode = node;
							break;
						}
					}
				}
				else
				{
					foreach(TreeNode node in parentNode.Nodes)
					{
						if(node.Tag is ENCReference)
						{
							ENCReference reference = (ENCReference)node.Tag;
							if(reference.Key == null)
							{
								if(reference.Target != ((ENCReference)pathCollection[i]).Target)
									continue;
								parentNode = node;
								break;
							}
							// this ensures that a specific online session is restored.
							else if(reference.Key == ((ENCReference)pathCollection[i]).Key)
							{		
								parentNode = node;
								break;
							}							
						}
					}
				}
				if(oldSelectedNode == parentNode)
				{
					break;
				}
				LoadChildren(parentNode);
				parentNode.Expand();
				RefreshNode(parentNode, false);
			}
			SelectedNode = parentNode;
			mCurNode = parentNode;
		}

		internal void BuildOnlinePath(List<IENSectionSetRoot> pathCollection)
		{
			BuildOnlinePath(SelectedNode, pathCollection);
		}

		/// <summary>
		/// Adds entries from the node up to just below the root, deepest first. Nodes without a
		/// collection, such as inboxes, add nothing.
		/// </summary>
		private void BuildOnlinePath(TreeNode node, List<IENSectionSetRoot> pathCollection)
		{
			if(node.Parent != null)
			{
				if(Collection(node) == null)
					BuildOnlinePath(node.Parent, pathCollection);
				else
				{
					ENCReference reference = (ENCReference)node.Tag;
					if(reference.Key != null)
						pathCollection.Add(reference);
					// if the reference is offline, we also need to add its target because 
					// on the CRC, the reference will be deleted	
					else
						pathCollection.Add(reference.Target);
					BuildOnlinePath(node.Parent, pathCollection);
				}
			}
			return;
		}
		
		internal void BuildOfflinePath(List<IENSectionSetRoot> offlinePathCollection)
		{
			// An inbox selection has no collection of its own, so the search starts from its
			// parent's collection.
			if(Collection(SelectedNode) == null)
				BuildOfflinePath(Collection(SelectedNode.Parent), offlinePathCollection);
			else
				BuildOfflinePath(Collection(SelectedNode), offlinePathCollection);
		}

		// For hard offline, only mean the "Online" reference and "Offline" reference
		private bool BuildOfflinePath(ICollection collection, List<IENSectionSetRoot> resultCol)
		{
			// Reaching home counts only after at least one reference has been collected and the
			// last one's target is a mirror root.
			if(collection == mConnection.LoggedInUserHomeCollection && resultCol.Count > 0)
			{
				IReference reference = (IReference)resultCol[resultCol.Count-1];
				if(((ENCCollection)reference.Target).IsMirrorRoot)
					return true;
			}
	
			// Parents held in mirror-root containers are tried first, then any mirrored parent.
			// Keyless references skip the duplicate check, and each failed branch is removed again
			// from the end of the list.
			foreach(ENCReference parentReference in collection.Parents)
			{
				if(parentReference.IsMirrored)
				{
					if(((ENCCollection)parentReference.Container).IsMirrorRoot)
					{
						if(parentReference.Key == null || !resultCol.Contains(parentReference))
						{
							resultCol.Add(parentReference);
							if(BuildOfflinePath(parentReference.Container, resultCol))
								return true;
							resultCol.RemoveAt(resultCol.Count-1);
						}
					}
				}
			}

			foreach(ENCReference parentReference in collection.Parents)
			{
				if(parentReference.IsMirrored)
				{
					if(parentReference.Key == null || !resultCol.Contains(parentReference))
					{
						resultCol.Add(parentReference);
						if(BuildOfflinePath(parentReference.Container, resultCol))
							return true;
						resultCol.RemoveAt(resultCol.Count-1);
					}
				}
			}
			return false;
		}

		private void mTreeView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			using(new ENLogMonitor(mConnection.Log, 
				      this, "mTreeView_ItemDrag", "Drag on Collection Tree"))
			{
				// The italic font marks the node being dragged, and mDidDrag stops AfterSelect
				// from reporting hover selections.
				mDidDrag = true;
				mClickedNode.NodeFont = 
					new Font(this.Font, FontStyle.Italic);
			}
		}

		/// <summary>
		/// The shortcuts act only while a node is selected and not being edited, so the label
		/// editor keeps its own Delete and clipboard keys. Errors are shown and the key is still
		/// treated as handled.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if(keyData == Keys.Delete)
			{
				try
				{
					if(SelectedNode != null && !SelectedNode.IsEditing && CanDeleteSelection)
					{
						DeleteSelectionTask();
						return true;
					}
				}
				catch(Exception ex)
				{
					ErrorReport.Show(ex, "Error Deleting", this.Connection);
					return true;
				}
			}
			else if(keyData == (Keys.C | Keys.Control))
			{
				try
				{
					if(SelectedNode != null && !SelectedNode.IsEditing && CanCopyCollection)
					{
						ConnectionView.CopyPath(SelectedCollection);
						return true;
					}
				}
				catch(Exception ex)
				{
					ErrorReport.Show(ex, "Error Copying", this.Connection);
					return true;
				}
			}
			else if(keyData == (Keys.V | Keys.Control))
			{
				try
				{
					if(SelectedNode != null && !SelectedNode.IsEditing && CanPasteCollection)
					{
						PasteCollectionTask();
						return true;
					}
				}
				catch(Exception ex)
				{
					ErrorReport.Show(ex, "Error Pasting", this.Connection);
					return true;
				}
			}
			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Blocks renaming, pasting and deleting. Copying stays allowed.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return readOnlyCollections;
			}
			set
			{
				if(readOnlyCollections != value)
				{
					readOnlyCollections = value;
				}
			}
		}

		private bool CanCopyCollection
		{
			get
			{
				ICollection col = SelectedCollection;
				return col != null;
			}
		}
		private bool CanPasteCollection
		{
			get
			{
				if(readOnlyCollections)
					return false;
				ICollection col = SelectedCollection;
				if(col == null || col is IConfigurationCollection)
					return false;
				if(!col.IsEditable)
					return false;
				return true;
			}
		}
	

		/// <summary>
		/// Never allowed offline. A top-level collection with no container reference needs
		/// IsDeletable or an admin user; otherwise the reference's CanDelete decides, using the
		/// collection's own container when the root is selected.
		/// </summary>
		public bool CanDeleteSelection
		{
			get
			{
				if(readOnlyCollections)
					return false;
				if(SelectedCollection == null || !IsConnected)
					return false;
				ICollection col = SelectedCollection;
				if(col.Container == null && !(SelectedObject is IReference))
					return col.IsDeletable || mConnection.LoggedInUserIsAdmin;
				IReference reference = (IsRootSelected) ?
					col.Container : (IReference)SelectedObject;
				ICollection parentCol = reference == null ? null : reference.Container;
				if(parentCol == null)
					return col.IsDeletable || mConnection.LoggedInUserIsAdmin;
				return ((ENCReference)reference).CanDelete();
			}
		}
		/// <summary>
		/// A node under a parent removes its reference from the parent collection. A root node
		/// deletes the collection itself.
		/// </summary>
		public void DeleteSelection()
		{
			if(!CanDeleteSelection)
				throw new InvalidOperationException(string.Format(
					"the selected item ({0}) can not be deleted",
					SelectedObject is IENObject ? 
					((IENObject)SelectedObject).Description() :
					SelectedObject.GetType().Name));
			if(ParentSelectedCollection != null)
				((ENCCollection)ParentSelectedCollection).RemoveReference((IReference)SelectedObject);
			else
				((ENCCollection)SelectedCollection).Delete();
			this.Focus();
		}
		/// <summary>
		/// The connection is notified before the deletability check, and the confirmation text
		/// names a secondary reference, a collection removed from its container, or a full delete.
		/// </summary>
		public void DeleteSelectionTask()
		{
			if(SelectedCollection == null)
				throw new InvalidOperationException("there is no selected collection");

			((ENCConnection)Connection).OnCollectionDeleteDialogShowing(SelectedCollection);

			if(!CanDeleteSelection)
				throw new InvalidOperationException(string.Format(
					"the selected item ({0}) can not be deleted",
					SelectedObject is IENObject ? 
					((IENObject)SelectedObject).Description() :
					SelectedObject.GetType().Name));

			string task;
			if(ParentSelectedCollection != null)
			{
				if(SelectedObject is IReference && !((IReference)SelectedObject).IsOriginal)
				{
					if(((IReference)SelectedObject).Name == SelectedCollection.Name)
						task = "remove the reference to " +
							SelectedCollection.Description() +
							" from the " + ParentSelectedCollection.Description();
					else
						task = "remove the reference \"" + 
							((IReference)SelectedObject).Name + 
							"\" from the " + ParentSelectedCollection.Description();
				}
				else
					task = "remove the " + SelectedCollection.Description() +
						" from the " + ParentSelectedCollection.Description();
			}
			else if(SelectedCollection.ContainerKey != null)
			{
				task = "remove the " + SelectedCollection.Description() + 
					" from the " + SelectedCollection.Container.Container.Description();
			}
			else
			{
				task = "delete the " + SelectedCollection.Description();
			}
			if(MessageBox.Show("Are you sure you want to " + task + "?", 
				"Confirm Delete " +
				SelectedCollection.Description(DescriptionUsages.Title),
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				DeleteSelection();
			}
			
		}
		/// <summary>
		/// Clipboard.GetText returns an empty string when the clipboard holds no text. A null
		/// XmlResolver keeps LoadXml from fetching external entities or DTDs, and only a resolved
		/// collection is duplicated into the selected one before it is shown for renaming.
		/// </summary>
		private void PasteCollectionTask()
		{
			string text = Clipboard.GetText();
			if(text.Length > 0)
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try
				{
					doc.LoadXml(text);
				}
				catch(XmlException)
				{
					throw new InvalidDataException(
						"the contents of the Clipboard do not contain a collection or a section");
				}
				IENObject obj = Connection.Resolve(doc.DocumentElement);
				if(obj is ICollection)
				{
					ICollection col = (ICollection)obj;
					ICollection container = SelectedCollection;
					IReference reference =
						((ENCCollection)container).DuplicateCollection(col, Connection.LoggedInUserKey, null, false);
					ShowAddedCollection(reference);
				}
				else
					throw new InvalidDataException(
						"the contents of the Clipboard do not contain a collection");
			}
			else
				throw new InvalidOperationException(
					"the contents of the Clipboard do not contain any text");
		}
	}
}
