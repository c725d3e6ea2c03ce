/*
 * Builds a two-pane editor: a tree on the left mirrors an IManagedContainer, where each collection
 * and each object becomes a node whose Tag holds that model item, and the right pane shows the
 * selected object's own control. Initialize builds the tree recursively through AppendChildren. A
 * selection change runs BeforeSelect, which validates and disposes the old detail control, and
 * then AfterSelect, which creates the new one and rebuilds the context menus. New, rename, delete
 * and move actions call the model first and then repeat the change in the tree. mCurNode,
 * mItemControl and mSuspendSelect are the state these handlers share.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LanveTec.Controls
{
	/// <summary>
	/// Left-docked tree, a splitter, and a fill-docked group box that hosts the selected object's
	/// control; Initialize must be called before the tree shows anything.
	/// </summary>
	public class ContainerObjectControl : UserControl
	{
		#region Windows Form Designer generated code

		/// <summary>
		/// Owns both context menus, so disposing it releases them.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private TreeView mTreeView;
		private Splitter mSplitter;
		private GroupBox mGroupBox;
		private Button mNewButton;
		/// <summary>
		/// Menu for object nodes; ValidateMenus inserts the dynamic New items above
		/// mManagedObjectBar1.
		/// </summary>
		private ContextMenuStrip mManagedObjectMenu;
		/// <summary>
		/// Marks where New items go; it sits at index 0, and is hidden, when no New item precedes
		/// it.
		/// </summary>
		private ToolStripSeparator mManagedObjectBar1;
		private ToolStripMenuItem mMoveUpMenu;
		private ToolStripMenuItem mMoveDownMenu;
		private ToolStripSeparator mManagedObjectBar2;
		private ToolStripMenuItem mDeleteMenu;
		private ToolStripMenuItem mRenameMenu;
		private ToolStripMenuItem mPropertiesMenu;
		/// <summary>
		/// Menu for collection nodes; it holds nothing but the New item that ValidateMenus adds.
		/// </summary>
		private ContextMenuStrip mManagedListMenu;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			mTreeView = new TreeView();
			mSplitter = new Splitter();
			mGroupBox = new GroupBox();
			mNewButton = new Button();
			mManagedObjectMenu = new ContextMenuStrip(components);
			mManagedObjectBar1 = new ToolStripSeparator();
			mMoveUpMenu = new ToolStripMenuItem();
			mMoveDownMenu = new ToolStripMenuItem();
			mManagedObjectBar2 = new ToolStripSeparator();
			mDeleteMenu = new ToolStripMenuItem();
			mRenameMenu = new ToolStripMenuItem();
			mPropertiesMenu = new ToolStripMenuItem();
			mManagedListMenu = new ContextMenuStrip(components);
			mGroupBox.SuspendLayout();
			mManagedObjectMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeView
			// 
			mTreeView.Dock = DockStyle.Left;
			mTreeView.HideSelection = false;
			mTreeView.LabelEdit = true;
			mTreeView.Location = new System.Drawing.Point(0, 0);
			mTreeView.Name = "mTreeView";
			mTreeView.Size = new System.Drawing.Size(200, 414);
			mTreeView.TabIndex = 0;
			mTreeView.AfterLabelEdit += new NodeLabelEditEventHandler(mTreeView_AfterLabelEdit);
			mTreeView.AfterSelect += new TreeViewEventHandler(mTreeView_AfterSelect);
			mTreeView.KeyUp += new KeyEventHandler(mTreeView_KeyUp);
			mTreeView.BeforeLabelEdit += new NodeLabelEditEventHandler(mTreeView_BeforeLabelEdit);
			mTreeView.BeforeSelect += new TreeViewCancelEventHandler(mTreeView_BeforeSelect);
			mTreeView.MouseDown += new MouseEventHandler(mTreeView_MouseDown);
			// 
			// splitter
			// 
			mSplitter.Location = new System.Drawing.Point(200, 0);
			mSplitter.Name = "mSplitter";
			mSplitter.Size = new System.Drawing.Size(9, 414);
			mSplitter.TabIndex = 1;
			mSplitter.TabStop = false;
			// 
			// groupBox
			// 
			mGroupBox.Controls.Add(mNewButton);
			mGroupBox.Dock = DockStyle.Fill;
			mGroupBox.Location = new System.Drawing.Point(209, 0);
			mGroupBox.Margin = new Padding(8);
			mGroupBox.Name = "mGroupBox";
			mGroupBox.Padding = new Padding(8);
			mGroupBox.Size = new System.Drawing.Size(342, 414);
			mGroupBox.TabIndex = 2;
			mGroupBox.TabStop = false;
			mGroupBox.Text = "Object \"Name\"";
			// 
			// mNewButton
			// 
			mNewButton.AutoSize = true;
			mNewButton.Location = new System.Drawing.Point(15, 25);
			mNewButton.Name = "mNewButton";
			mNewButton.Size = new System.Drawing.Size(115, 26);
			mNewButton.TabIndex = 0;
			mNewButton.Text = "New";
			mNewButton.UseVisualStyleBackColor = true;
			mNewButton.Visible = false;
			mNewButton.Click += new EventHandler(newMenu_Click);
			// 
			// mManagedObjectMenu
			// 
			mManagedObjectMenu.Items.AddRange(new ToolStripItem[] {
            mManagedObjectBar1,
            mMoveUpMenu,
            mMoveDownMenu,
            mManagedObjectBar2,
            mDeleteMenu,
            mRenameMenu,
            mPropertiesMenu});
			mManagedObjectMenu.Name = "mManagedObjectMenu";
			mManagedObjectMenu.Size = new System.Drawing.Size(131, 126);
			// 
			// mManagedObjectBar1
			// 
			mManagedObjectBar1.Name = "mManagedObjectBar1";
			mManagedObjectBar1.Size = new System.Drawing.Size(127, 6);
			// 
			// mMoveUpMenu
			// 
			mMoveUpMenu.Name = "mMoveUpMenu";
			mMoveUpMenu.Size = new System.Drawing.Size(130, 22);
			mMoveUpMenu.Text = "Move Up";
			mMoveUpMenu.Click += new EventHandler(mMoveUpMenu_Click);
			// 
			// mMoveDownMenu
			// 
			mMoveDownMenu.Name = "mMoveDownMenu";
			mMoveDownMenu.Size = new System.Drawing.Size(130, 22);
			mMoveDownMenu.Text = "Move Down";
			mMoveDownMenu.Click += new EventHandler(mMoveDownMenu_Click);
			// 
			// mManagedObjectBar2
			// 
			mManagedObjectBar2.Name = "mManagedObjectBar2";
			mManagedObjectBar2.Size = new System.Drawing.Size(127, 6);
			// 
			// mDeleteMenu
			// 
			mDeleteMenu.Name = "mDeleteMenu";
			mDeleteMenu.Size = new System.Drawing.Size(130, 22);
			mDeleteMenu.Text = "Delete";
			mDeleteMenu.Click += new EventHandler(mDeleteMenu_Click);
			// 
			// mRenameMenu
			// 
			mRenameMenu.Name = "mRenameMenu";
			mRenameMenu.Size = new System.Drawing.Size(130, 22);
			mRenameMenu.Text = "Rename";
			mRenameMenu.Click += new EventHandler(mRenameMenu_Click);
			// 
			// mPropertiesMenu
			// 
			mPropertiesMenu.Name = "mPropertiesMenu";
			mPropertiesMenu.Size = new System.Drawing.Size(130, 22);
			mPropertiesMenu.Text = "Properties";
			mPropertiesMenu.Click += new EventHandler(mPropertiesMenu_Click);
			// 
			// mManagedListMenu
			// 
			mManagedListMenu.Name = "mManagedListMenu";
			mManagedListMenu.Size = new System.Drawing.Size(61, 4);
			// 
			// ContainerObjectControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(mGroupBox);
			this.Controls.Add(mSplitter);
			this.Controls.Add(mTreeView);
			this.Name = "ContainerObjectCtl";
			this.Size = new System.Drawing.Size(551, 414);
			mGroupBox.ResumeLayout(false);
			mGroupBox.PerformLayout();
			mManagedObjectMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#region Constructor
		/// <summary>Instanti, but does not initialize, a ContainerObjectControl.</summary>
		/// <remarks>For the class to be useful, it must be initialized using the
		/// Initialize method, perhaps from the designer view.</remarks>
		public ContainerObjectControl()
		{
			// Handlers are wired here, so any selection event before Initialize finds mCurNode
			// null and no detail control.
			InitializeComponent();
			mCurNode = null;
			mItemControl = null;
		}
		#endregion // Constructor
		#region Exported Methods
		/// <summary>
		/// Initialize the container control.
		/// </summary>
		/// <param name="container">the container to manage</param>
		public void Initialize(IManagedContainer container)
		{
			mRootContainer = container;
			// Clearing first lets Initialize be called again with another container.
			mTreeView.Nodes.Clear();
			TreeNode rootNode = mTreeView.Nodes.Add(container.ToString());
			// The Tag must be set before selecting, because the selection handlers read everything
			// from the Tag.
			rootNode.Tag = container;
			mTreeView.SelectedNode = rootNode;
			AppendChildren(container, rootNode);
			// A root with no collections stays collapsed.
			if (rootNode.Nodes.Count > 0)
			{
				rootNode.Expand();
			}
		}
		/// <summary>
		/// Call ValidateData on the currently active control.
		/// Called by the container form when then the form is to be validated.
		/// <seealso cref="IManagedControl.ValidateData"/>
		/// <seealso cref="IManagedControl.DataSave"/>
		/// </summary>
		public void CheckSaveChanges()
		{
			if (mTreeView.SelectedNode != null)
			{
				if (mTreeView.SelectedNode.IsEditing)
				{
					// EndEdit(false) commits the pending label through AfterLabelEdit, so a rename
					// reaches the model before the detail control validates.
					mTreeView.SelectedNode.EndEdit(false);
				}
			}
			if (mItemControl != null)
			{
				// Controls that do not implement IManagedControl are not validated.
				if (mItemControl is IManagedControl)
					((IManagedControl)mItemControl).ValidateData();
			}
		}
		/// <summary>
		/// Expand all nodes in the tree.
		/// </summary>
		public void ExpandAll()
		{
			mTreeView.ExpandAll();
		}
		#endregion // Exported
		#region Internals
		/// <summary>
		/// Recursive: under an object node each collection gets a child node tagged with the
		/// collection, each item gets a grandchild tagged with the item, and items that are
		/// containers repeat the pattern one level down.
		/// </summary>
		private void AppendChildren(IManagedContainer container, TreeNode n)
		{
			TreeNode subNode;
			TreeNode subSubNode;
			IManagedContainer subcontainer;
			foreach (IManagedCollection lst in container.GetManagedLists())
			{
				subNode = n.Nodes.Add(lst.Name);
				subNode.Tag = lst;
				foreach (IManagedObject obj in lst)
				{
					// Append node in sorted or default order according
					// to the IsSorted property of the collection.
					if (lst.IsSorted)
					{
						subSubNode = InsertSortedObject(subNode, obj);
					}
					else
					{
						// Unsorted collections keep their enumeration order.
						subSubNode = subNode.Nodes.Add(obj.ToString());
					}
					subSubNode.Tag = obj;
					if (obj is IManagedContainer)
					{
						subcontainer = (IManagedContainer)obj;
						AppendChildren(subcontainer, subSubNode);
					}
				}
			}
		}
		/// <summary>
		/// Linear scan that inserts before the first sibling whose Text compares greater; for
		/// siblings "Alpha", "Delta" and a new "Beta", "Delta" is the first greater, so the node
		/// goes to index 1. With no greater sibling, or equal texts, it is appended after them.
		/// </summary>
		private static TreeNode InsertSortedObject(TreeNode subNode, IManagedObject obj)
		{
			//insert a sorted node
			TreeNode node = null;
			for (TreeNode oldSubNode = subNode.FirstNode; oldSubNode != null; oldSubNode = oldSubNode.NextNode)
			{
				if (oldSubNode.Text.CompareTo(obj.ToString()) > 0)
				{
					node = subNode.Nodes.Insert(oldSubNode.Index, obj.ToString());
					break;
				}
			}
			if (node == null)
			{
				node = subNode.Nodes.Add(obj.ToString());
			}
			return node;
		}

		/// <summary>
		/// Reinserts an existing node, keeping its Tag and subtree, by the same rule; the rename
		/// path uses it to re-sort without rebuilding.
		/// </summary>
		private static void InsertSortedObject(TreeNode subNode, IManagedObject obj, TreeNode oldSubSubNode)
		{
			//insert a sorted node
			for (TreeNode itSubSubNode = subNode.FirstNode; itSubSubNode != null; itSubSubNode = itSubSubNode.NextNode)
			{
				if (itSubSubNode.Text.CompareTo(obj.ToString()) > 0)
				{
					subNode.Nodes.Insert(itSubSubNode.Index, oldSubSubNode);
					return;
				}
			}
			subNode.Nodes.Add(oldSubSubNode);
		}

		private void mTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// mSuspendSelect is set while a rename re-sorts a node, so the detail pane and menus
			// are left alone.
			if (mSuspendSelect)
				return;
			try
			{
				ShowNodeContents(e.Node);
				SetupContextMenuStrip(e.Node);
			}
			catch (Exception ex)
			{
				// Adds a closing period only when the exception message lacks one.
				MessageBox.Show(
					"Sorry, " + ex.Message +
						(ex.Message.EndsWith(".") ? "" : "."),
					"Error Selecting Item",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
		}

		private void SetupContextMenuStrip(TreeNode node)
		{
			// Collection nodes get the list menu, object or container nodes the object menu, and
			// any other Tag no menu.
			if (node.Tag is IManagedCollection)
			{
				mTreeView.ContextMenuStrip = mManagedListMenu;
			}
			else if (node.Tag is IManagedContainer || node.Tag is IManagedObject)
			{
				mTreeView.ContextMenuStrip = mManagedObjectMenu;
			}
			else
			{
				mTreeView.ContextMenuStrip = null;
			}
			if (mTreeView.ContextMenuStrip != null)
			{
				ValidateMenus(node);
			}
		}

		private void ShowNodeContents(TreeNode node)
		{
			// Nothing is rebuilt when node is already mCurNode; the old control is removed only by
			// DisposeCurNode, so this check keeps a second control from being added.
			if (mCurNode != node)
			{
				if (node.Tag is IManagedObject)
				{
					mItemControl = ((IManagedObject)node.Tag).CreateControl();
					mGroupBox.Text = ((IManagedObject)node.Tag).TitleDescription;
					// CreateControl may return null, in which case the pane shows only the title.
					if (mItemControl != null)
					{
						mGroupBox.Controls.Add(mItemControl);
						mItemControl.Dock = DockStyle.Fill;
					}
					mNewButton.Visible = false;
				}
				else if (node.Tag is IManagedCollection)
				{
					mGroupBox.Text = node.Text;
					// A SingularName of "Page" gives a button reading "New Page".
					mNewButton.Text = "New " + ((IManagedCollection)node.Tag).SingularName;
					mNewButton.Visible = ((IManagedCollection)node.Tag).IsNewVisible;
				}
				else
				{
					mGroupBox.Text = node.Text;
					mNewButton.Visible = false;
				}
				mCurNode = node;
			}
		}

		/// <summary>
		/// Validates before removing; if ValidateData throws, the control stays in place and the
		/// exception reaches BeforeSelect.
		/// </summary>
		private void DisposeCurNode()
		{
			if (mItemControl != null)
			{
				if (mItemControl is IManagedControl)
				{
					((IManagedControl)mItemControl).ValidateData();
				}
				mGroupBox.Controls.Remove(mItemControl);
				mItemControl.Dispose();
				mItemControl = null;
			}
			mCurNode = null;
		}

		private void mTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			if (mSuspendSelect)
				return;
			try
			{
				DisposeCurNode();
			}
			catch (Exception ex)
			{
				MessageBox.Show(
					"Sorry, " + ex.Message +
						(ex.Message.EndsWith(".") ? "" : "."),
					"Error Selecting Item",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				// Cancelling keeps the old node selected, so the user stays on the data that
				// failed validation.
				e.Cancel = true;
			}
		}

		private void mTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (e.Label == null)
			{
				//nothing to do... user cancels edit
				return;
			}
			// BeforeLabelEdit lets only IManagedObject nodes be edited, so this cast holds.
			IManagedObject objectToRename = (IManagedObject)e.Node.Tag;
			if (objectToRename.IsRenameVisible)
			{
				string oldName = objectToRename.ToString();
				// Surrounding blanks are dropped, so "  Bob " is compared and saved as "Bob".
				string newName = e.Label.Trim();
				if (newName != oldName)
				{
					if (newName.Length == 0)
					{
						// An all-blank label is rejected and the old text returns.
						e.CancelEdit = true;
						return;
					}
					try
					{
						objectToRename.Rename(newName);
						// An object node's parent is always a collection node; in a sorted
						// collection the renamed node must move to its new place.
						if (e.Node.Parent != null &&
							((IManagedCollection)e.Node.Parent.Tag).IsSorted)
						{
							// Suppressing the handlers keeps BeforeSelect from disposing the
							// detail control while the node is removed and reselected.
							mSuspendSelect = true;
							//copy the contents
							e.Node.Text = objectToRename.ToString();
							//get the parent
							TreeNode parentNode = e.Node.Parent;
							//remove the node from the list
							e.Node.Remove();
							//insert the node at the right place
							InsertSortedObject(parentNode, objectToRename, e.Node);
							//select it
							mTreeView.SelectedNode = e.Node;
							//make sure it's visible
							e.Node.EnsureVisible();
							Application.DoEvents();//Autoscroll bug workaround)
							mSuspendSelect = false;
						}
						else
						{
							e.Node.Text = objectToRename.ToString();
						}
						// The ampersand is doubled so the group box shows a literal & rather than
						// a mnemonic underline.
						mGroupBox.Text = objectToRename.TitleDescription.Replace("&", "&&");
					}
					catch (Exception ex)
					{
						MessageBox.Show(
							"Sorry, " + ex.Message +
								(ex.Message.EndsWith(".") ? "" : "."),
							"Error Renaming",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
						// Rename failed in the model, so the label reverts.
						e.CancelEdit = true;
					}
				}
			}
		}
		#region New Menu
		/// <summary>
		/// New items added for the last selection, kept so the next call can remove them from
		/// whichever menu owns them.
		/// </summary>
		private List<ToolStripMenuItem> mNewMenuItems;
		private void ValidateMenus(TreeNode node)
		{
			//remove existing new menus
			if (mNewMenuItems != null)
			{
				foreach (ToolStripMenuItem menu in mNewMenuItems)
				{
					// Owner is used because an item may sit in either menu.
					menu.Owner.Items.Remove(menu);
				}
				mNewMenuItems.Clear();
			}
			else
			{
				mNewMenuItems = new List<ToolStripMenuItem>();
			}
			if (node.Tag is IManagedCollection)
			{
				IManagedCollection lst = ((IManagedCollection)node.Tag);
				if (lst.IsNewVisible)
				{
					ToolStripMenuItem item;
					item = new ToolStripMenuItem("New " + lst.SingularName);
					item.Click += new EventHandler(newMenu_Click);
					mNewMenuItems.Add(item);
					item.Tag = node.Tag;
					mManagedListMenu.Items.Add(item);
				}
			}
			else if (node.Tag is IManagedContainer)
			{
				foreach (IManagedCollection lst in ((IManagedContainer)node.Tag).GetManagedLists())
				{
					if (lst.IsNewVisible)
					{
						ToolStripMenuItem item;
						item = new ToolStripMenuItem("New " + lst.SingularName);
						item.Click += new EventHandler(newMenu_Click);
						mNewMenuItems.Add(item);
						item.Tag = lst;
						// Each item goes at the separator's current index, which pushes the
						// separator down; with the bar at 0, two lists put their items at 0 and 1,
						// in GetManagedLists order.
						mManagedObjectMenu.Items.Insert(
							mManagedObjectBar1.Owner.Items.IndexOf(mManagedObjectBar1), item);
					}
				}
				//only show if at least one item is inserted
				mManagedObjectBar1.Visible = mManagedObjectBar1.Owner.Items.IndexOf(mManagedObjectBar1) > 0;
			}
			// Not else-if: a node can be both container and object, so both parts run.
			if (node.Tag is IManagedObject)
			{
				IManagedObject obj = ((IManagedObject)node.Tag);
				string itemName = "";
				// The root node has no parent collection, so delete and move are hidden.
				if (node.Parent == null)
				{
					//only rename and properties can be available
					mDeleteMenu.Visible = false;
					mMoveUpMenu.Visible = false;
					mMoveDownMenu.Visible = false;
					itemName = "";
					mRenameMenu.Text = "Rename";
					mPropertiesMenu.Text = "Properties";
				}
				else
				{
					itemName = ((IManagedCollection)node.Parent.Tag).SingularName;
					mDeleteMenu.Available = obj.IsDeleteVisible;
					// Moving is offered only in unsorted collections, since sorted order follows
					// the names.
					mMoveUpMenu.Available = !((IManagedCollection)node.Parent.Tag).IsSorted;
					mMoveDownMenu.Available = mMoveUpMenu.Available;
					if (mMoveUpMenu.Available)
					{
						// The first sibling cannot move up, the last cannot move down.
						mMoveUpMenu.Enabled = (node.PrevNode != null);
						mMoveDownMenu.Enabled = (node.NextNode != null);
					}
					// A SingularName of "Page" gives "Delete Page", "Move Page Up" and "Page
					// Properties".
					mDeleteMenu.Text = "Delete " + itemName;
					mMoveUpMenu.Text = "Move " + itemName + " Up";
					mMoveDownMenu.Text = "Move " + itemName + " Down";
					mRenameMenu.Text = "Rename " + itemName;
					mPropertiesMenu.Text = itemName + " Properties";
				}
				mRenameMenu.Visible = obj.IsRenameVisible;
				mPropertiesMenu.Visible = obj.IsPropertiesVisible;
				// Available is read because it returns the value that was set, while Visible reads
				// false whenever the menu itself is not shown.
				mManagedObjectBar1.Visible =
					mManagedObjectBar1.Owner.Items.IndexOf(mManagedObjectBar1) > 0 &&
				(mDeleteMenu.Available || mRenameMenu.Available || mPropertiesMenu.Available || mMoveUpMenu.Available || mMoveDownMenu.Available);
				// The second separator appears only when move items and other items are both
				// present, to split the two groups.
				mManagedObjectBar2.Visible = (mMoveUpMenu.Available || mMoveDownMenu.Available)
					&& (mDeleteMenu.Available || mRenameMenu.Available || mPropertiesMenu.Available);
			}
			else
			{
				mDeleteMenu.Visible = false;
				mRenameMenu.Visible = false;
				mPropertiesMenu.Visible = false;
				mMoveUpMenu.Visible = false;
				mMoveDownMenu.Visible = false;
				mManagedObjectBar1.Visible = false;
				mManagedObjectBar2.Visible = false;
			}
		}
		#endregion // New Menu

		/// <summary>
		/// Refresh the current object control.
		/// </summary>
		public void ShowCurrentObject()
		{
			if (mTreeView.SelectedNode != null)
			{
				ShowNodeContents(mTreeView.SelectedNode);
			}
		}
		private void newMenu_Click(object sender, EventArgs e)
		{
			IManagedCollection collection;
			TreeNode node;
			TreeNode subnode;
			// Menu items carry their collection in Tag; the New button takes the selected node's
			// collection instead.
			if (sender is MenuItem || sender is ToolStripMenuItem)
			{
				if (sender is MenuItem)
					collection = (IManagedCollection)((MenuItem)sender).Tag;
				else
					collection = (IManagedCollection)((ToolStripMenuItem)sender).Tag;
				if (mTreeView.SelectedNode.Tag == collection)
				{
					node = mTreeView.SelectedNode;
				}
				else
				{
					node = null;
					// When the selected node is a container object, its collection nodes are its
					// direct children.
					foreach (TreeNode n in mTreeView.SelectedNode.Nodes)
					{
						if (n.Tag == collection)
						{
							node = n;
							break;
						}
					}
				}
			}
			else
			{
				node = mTreeView.SelectedNode;
				collection = (IManagedCollection)mTreeView.SelectedNode.Tag;
			}
			try
			{
				Application.UseWaitCursor = true;
				IManagedObject newItem = collection.Add();
				// A null result means nothing was created, and the tree is left unchanged.
				if (newItem != null)
				{
					if (collection.IsSorted)
					{
						subnode = InsertSortedObject(node, newItem);
					}
					else
					{
						subnode = node.Nodes.Add(newItem.ToString());
					}
					subnode.Tag = newItem;
					if (newItem is IManagedContainer)
					{
						AppendChildren((IManagedContainer)newItem, subnode);
					}
					if (!node.IsExpanded)
						node.Expand();
					// Selecting the new node shows its control; in-place rename then starts when
					// allowed.
					mTreeView.SelectedNode = subnode;
					if (newItem.IsRenameVisible)
						subnode.BeginEdit();
				}
			}
			catch (Exception ex)
			{
				Application.UseWaitCursor = false;
				MessageBox.Show(
					"Sorry, " + ex.Message +
						(ex.Message.EndsWith(".") ? "" : "."),
					"Error Creating New " + collection.SingularName,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);

			}
			finally
			{
				// Restores the cursor on every path.
				Application.UseWaitCursor = false;
			}
		}

		private void mRenameMenu_Click(object sender, EventArgs e)
		{
			mTreeView.SelectedNode.BeginEdit();
		}

		private void mTreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (!(e.Node.Tag is IManagedObject)
				|| !((IManagedObject)e.Node.Tag).IsRenameVisible)
			{
				// Also cancels edits on collection nodes, which keeps the cast in AfterLabelEdit
				// valid.
				e.CancelEdit = true;
			}
		}

		private void mPropertiesMenu_Click(object sender, EventArgs e)
		{
			if (mItemControl != null)
			{
				((IManagedControl)mItemControl).Properties();
			}
		}

		/// <summary>
		/// mCurNode is the object, its parent the collection node, and the grandparent the owner;
		/// the confirmation defaults to No.
		/// </summary>
		private void mDeleteMenu_Click(object sender, EventArgs e)
		{
			TreeNode collNode = mCurNode.Parent;
			TreeNode ownerNode = collNode.Parent;
			string containerDescription;
			if (ownerNode.Tag is IManagedObject)
			{
				containerDescription = " from the " + ((IManagedObject)ownerNode.Tag).Description;
			}
			else
			{
				containerDescription = "";
			}
			if (MessageBox.Show(
				"Are you sure you want to remove the " + ((IManagedObject)mCurNode.Tag).Description +
				containerDescription + "?", "Confirm Remove " + ((IManagedCollection)collNode.Tag).SingularName,
				MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				try
				{
					Application.UseWaitCursor = true;
					// Commits any pending label edit and validates before the model deletes.
					CheckSaveChanges();
					((IManagedObject)mCurNode.Tag).Delete();
					TreeNode nodeToRemove = mCurNode;
					// Disposing first means the BeforeSelect raised by the next selection finds no
					// control left to validate.
					DisposeCurNode();
					// The next sibling is preferred, then the previous one, then the collection
					// node.
					if (nodeToRemove.NextNode != null)
					{
						mTreeView.SelectedNode = nodeToRemove.NextNode;
					}
					else if (nodeToRemove.PrevNode != null)
					{
						mTreeView.SelectedNode = nodeToRemove.PrevNode;
					}
					else
					{
						mTreeView.SelectedNode = nodeToRemove.Parent;
					}
					// The node is removed only after the selection has moved off it.
					nodeToRemove.Parent.Nodes.Remove(nodeToRemove);
				}
				catch (Exception ex)
				{
					Application.UseWaitCursor = false;
					MessageBox.Show(
						"Sorry, " + ex.Message,
						"Error Deleting",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}
				finally
				{
					Application.UseWaitCursor = false;
				}
			}
		}

		private void mTreeView_KeyUp(object sender, KeyEventArgs e)
		{
			if (mCurNode != null)
				if (mCurNode.Tag is IManagedObject)
				{
					// Delete, Ctrl+Up and Ctrl+Down follow the same rules as the menus: a parent
					// is needed, delete must be allowed, and moving needs an unsorted collection
					// and a neighbour.
					if (e.KeyCode == Keys.Delete)
					{
						if (mCurNode.Parent != null && ((IManagedObject)mCurNode.Tag).IsDeleteVisible)
						{
							this.mDeleteMenu_Click(sender, e);
							return;
						}
					}
					else
						if (e.KeyCode == Keys.Up && e.Control)
						{
							if (mCurNode.Parent != null && !((IManagedCollection)mCurNode.Parent.Tag).IsSorted)
							{
								if (mCurNode.PrevNode != null)
								{
									this.mMoveUpMenu_Click(sender, e);
									return;
								}
							}
						}
						else
							if (e.KeyCode == Keys.Down && e.Control)
							{
								if (mCurNode.Parent != null && !((IManagedCollection)mCurNode.Parent.Tag).IsSorted)
								{
									if (mCurNode.NextNode != null)
									{
										this.mMoveDownMenu_Click(sender, e);
										return;
									}
								}
							}
				}
		}
		private void mMoveUpMenu_Click(object sender, EventArgs e)
		{
			try
			{
				Application.UseWaitCursor = true;
				if (mCurNode != mCurNode.FirstNode)
				{
					this.MoveNodeTask(mCurNode, -1);
				}
			}
			catch (Exception ex)
			{
				Application.UseWaitCursor = false;
				MessageBox.Show(
					"Sorry, " + ex.Message,
					"Error Moving Up",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
			finally
			{
				Application.UseWaitCursor = false;
			}
		}
		/// <summary>
		/// The model moves first, so a throwing Move leaves the tree as it was. Siblings A, B, C, D
		/// with B at index 1 and delta 1 give newPos 2; after removal A, C, D, inserting at 2 gives
		/// A, C, B, D.
		/// </summary>
		private void MoveNodeTask(TreeNode node, int delta)
		{
			TreeNode parentNode = node.Parent;
			IManagedObject obj = (IManagedObject)node.Tag;
			int newPos = node.Index + delta;
			obj.Move(delta);
			node.Remove();
			// A fresh node is created, so the object's subtree is rebuilt by AppendChildren.
			node = parentNode.Nodes.Insert(newPos, obj.ToString());
			node.Tag = obj;
			if (obj is IManagedContainer)
			{
				AppendChildren((IManagedContainer)obj, node);
			}
			node.EnsureVisible();
			mTreeView.SelectedNode = node;
		}
		private void mMoveDownMenu_Click(object sender, EventArgs e)
		{
			try
			{
				Application.UseWaitCursor = true;
				if (mCurNode != mCurNode.LastNode)
				{
					this.MoveNodeTask(mCurNode, 1);
				}
			}
			catch (Exception ex)
			{
				Application.UseWaitCursor = false;
				MessageBox.Show(
					"Sorry, " + ex.Message,
					"Error Moving Down",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
			finally
			{
				Application.UseWaitCursor = false;
			}
		}
		private void mTreeView_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// A right click selects the node under the pointer, so the context menu acts on
				// that node.
				TreeNode currentNode = mTreeView.GetNodeAt(e.Location);
				if (currentNode != null)
					mTreeView.SelectedNode = currentNode;
			}
		}
		#endregion // Internals
		#region Data Members
		private IManagedContainer mRootContainer;
		/// <summary>
		/// Node whose contents are shown; cleared by DisposeCurNode and set again by
		/// ShowNodeContents.
		/// </summary>
		private TreeNode mCurNode;
		/// <summary>
		/// Detail control from CreateControl, owned here: DisposeCurNode removes and disposes it.
		/// </summary>
		private Control mItemControl;
		/// <summary>
		/// True only while a rename re-sorts a node.
		/// </summary>
		private bool mSuspendSelect;
		#endregion
	}
}
