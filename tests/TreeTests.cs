/*
 * Drives the main window's collection tree through its menus and toolbars, then asserts on what
 * the ConnectionView selects, shows, keeps in its history and saves. Each test opens a
 * ClientContainerForm with Driver.Open on a fresh notebook config, selects a place with ShowPath,
 * and presses items that Item and Click find by name or visible text. A modal dialog is answered
 * by arming Answer before the call that shows it, because that call blocks until the dialog
 * closes. Tests that reopen the same config in a second using block check what the first session
 * persisted.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;
using static LanveTec.ENFramework.Client.Tests.Driver;

namespace LanveTec.ENFramework.Client.Tests
{
	/// <summary>
	/// The jobs of the main window's collection tree, history and saving, through the ConnectionView
	/// of the start's ClientContainerForm against the business-tier stand-in.
	/// </summary>
	public class TreeTests
	{
		/// <summary>
		/// XML paths of nested collection and reference keys, in the form ShowPath takes; the tests
		/// assert that ProjectsPath selects "Projects", and that Experiment1Path and
		/// Experiment2Path select "Experiment 1" and "Experiment 2".
		/// </summary>
		const string ProjectsPath = "<collection key=\"100\"><reference key=\"112\"/></collection>";
		const string Experiment1Path = "<collection key=\"100\"><reference key=\"112\"><reference key=\"113\"/></reference></collection>";
		const string Experiment2Path = "<collection key=\"100\"><reference key=\"112\"><reference key=\"114\"/></reference></collection>";

		/// <summary>
		/// Takes a new notebook path from LoginTests and creates its directory, so each test starts
		/// with its own configuration, while a test that keeps the path can reopen it to see what
		/// was persisted.
		/// </summary>
		static string NewConfig()
		{
			string config = LoginTests.NewNotebookPath();
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			return config;
		}

		static TreeView Tree(ConnectionView view)
		{
			// Find searches all descendants, and indexing [0] throws if no control of that name
			// exists, so a renamed control fails the test at once.
			return (TreeView)view.Controls.Find("mCollectionsView", true)[0];
		}

		/// <summary>Finds a menu item or button of the view by its name, after the tree's menu has validated itself.</summary>
		static ToolStripItem Item(ConnectionView view, string name)
		{
			// Showing the context menu at a point inside the tree and closing it again makes the
			// menu update its items for the current selection before their state is read.
			ContextMenuStrip menu = Tree(view).ContextMenuStrip;
			menu.Show(Tree(view), 1, 1);
			menu.Close();
			// The context menu is searched first, then the browse toolbar, then the collection
			// toolbar; the first match wins, so a name present in several places resolves to the
			// context menu's item.
			foreach (ToolStripItemCollection items in new[] { menu.Items, ((ToolStrip)view.Controls.Find("mBrowseToolStrip", true)[0]).Items, ((ToolStrip)view.Controls.Find("mCollectionToolStrip", true)[0]).Items })
			{
				ToolStripItem found = Find(items, name);
				if (found != null)
					return found;
			}
			throw new ArgumentException("no item " + name);
		}

		/// <summary>
		/// Depth-first search that matches either Name or Text, so tests can use visible text such
		/// as "Experiment" for New items; it recurses into drop-downs and returns null on no match,
		/// letting Item go on to the next strip.
		/// </summary>
		static ToolStripItem Find(ToolStripItemCollection items, string name)
		{
			foreach (ToolStripItem item in items)
			{
				if (item.Name == name || item.Text == name)
					return item;
				ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
				ToolStripItem found = dropDown == null ? null : Find(dropDown.DropDownItems, name);
				if (found != null)
					return found;
			}
			return null;
		}

		static void Click(ConnectionView view, string name)
		{
			ToolStripItem item = Item(view, name);
			// PerformClick does nothing on a disabled or hidden item, so this assertion turns a
			// silently ignored click into a failure that names the item.
			Assert.True(item.Enabled && item.Available, name + " is not available");
			item.PerformClick();
		}

		static string[] Children(TreeNode node)
		{
			// Only the direct children, in display order.
			return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
		}

		/// <summary>Answers the next modal dialog of the given name when it shows.</summary>
		static void Answer(string formName, Action<Form> answer)
		{
			// The WinForms timer ticks every 200 ms on the UI thread, which keeps pumping inside
			// the dialog's modal loop; the first tick that finds a visible open form of that name
			// stops the timer and answers it. Until such a form shows, the timer stays armed.
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.Name == formName && form.Visible)
					{
						// Stopping before answer runs keeps a further tick from answering the same
						// dialog a second time while answer closes it.
						timer.Stop();
						timer.Dispose();
						answer(form);
						return;
					}
				}
			};
			timer.Start();
		}

		static void Annotate(Form dialog, string annotation)
		{
			// Clicking OK closes the dialog, which lets the blocked call that showed it continue.
			dialog.Controls.Find("mAnnotationTextBox", true)[0].Text = annotation;
			((Button)dialog.Controls.Find("mOKButton", true)[0]).PerformClick();
		}

		static ListView History(ConnectionView view)
		{
			// The history view is a container whose first ListView child holds one row per action;
			// the tests read SubItems[1] as the action's name and SubItems[2] as its annotation.
			return view.Controls.Find("mHistoryView", true)[0].Controls.OfType<ListView>().First();
		}

		/// <summary>
		/// After login the root is the user's own collection. Browse All makes the Notebook the
		/// root, Browse Here makes the selection the root, and Back and Forward step through the
		/// places visited, root changes included.
		/// </summary>
		[Fact]
		public void BrowseTheTree()
		{
			using (ClientContainerForm form = Open(NewConfig(), "admin"))
			{
				ConnectionView view = form.ConnectionView;
				TreeView tree = Tree(view);
				Assert.Equal("Administrator", view.RootCollection.Name);

				// with the In Box selected
				tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Tag is IInbox);
				Click(view, "mBrowseAllMenu");
				Assert.Equal("Notebook", view.RootCollection.Name);
				Assert.Equal(new[] { "Administrator", "Ordinary User", "Projects", "Configuration" }, Children(tree.Nodes[0]));
				view.ShowPath(ProjectsPath);
				Assert.Equal("Projects", view.SelectedCollection.Name);
				// SelectedPath writes a space before "/>", so the expected text is ProjectsPath
				// with each `"/>` turned into `" />`, for example `key="112" />`.
				Assert.Equal(ProjectsPath.Replace("\"/>", "\" />"), view.SelectedPath);

				Click(view, "mBrowseHereMenu");
				Assert.Equal("Projects", view.RootCollection.Name);
				Assert.Equal(new[] { "Experiment 1", "Experiment 2" }, Children(tree.Nodes[0]));
				// With Projects as the root, Go Up To offers only its ancestor, the Notebook.
				Assert.Equal(new[] { "Notebook" }, ((ToolStripMenuItem)Item(view, "mGoUpToMenuItem")).DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());

				// among the siblings of the selection: Experiment 1, Experiment 2
				view.ShowPath("<collection key=\"103\"><reference key=\"113\"/></collection>");
				Assert.Equal("Experiment 1", view.SelectedCollection.Name);
				Click(view, "goToNextButton");
				Assert.Equal("Experiment 2", view.SelectedCollection.Name);
				Click(view, "goToPreviousButton");
				Assert.Equal("Experiment 1", view.SelectedCollection.Name);
				Click(view, "goToLastButton");
				Assert.Equal("Experiment 2", view.SelectedCollection.Name);
				Click(view, "goToFirstButton");
				Assert.Equal("Experiment 1", view.SelectedCollection.Name);
				Click(view, "mGoUpButton");
				Assert.Equal("Projects", view.SelectedCollection.Name);
				// from the top of this tree, up to the Notebook
				Click(view, "mGoUpButton");
				// With Projects already at the top of the tree, Go Up leaves the tree and selects
				// the Notebook; GoBack then restores Projects as the root.
				Assert.Equal("Notebook", view.SelectedCollection.Name);
				view.GoBack();
				Assert.Equal("Projects", view.RootCollection.Name);

				Click(view, "mHomeButton");
				Assert.Equal("Administrator", view.RootCollection.Name);
				view.GoBack();
				Assert.Equal("Projects", view.SelectedCollection.Name);
				view.GoForward();
				Assert.Equal("Administrator", view.SelectedCollection.Name);

				// a place two levels deep: Notebook/Projects/Experiment 2
				Click(view, "mBrowseAllMenu");
				view.ShowPath(Experiment2Path);
				Click(view, "mHomeButton");
				// Home records the previous place in the Back history; the tooltip names it by its
				// type, in lower case, and its quoted name.
				Assert.Equal("Go Back To experiment \"Experiment 2\"", Item(view, "mBackButton").ToolTipText);
				view.GoBack();
				Assert.Equal("Experiment 2", view.SelectedCollection.Name);
				view.GoBack();
				Assert.Equal("Go Forward To experiment \"Experiment 2\"", Item(view, "mForwardButton").ToolTipText);
				view.GoForward();
				Assert.Equal("Experiment 2", view.SelectedCollection.Name);
			}
		}

		/// <summary>
		/// With the Notebook as root there is nothing above, so Go Up is disabled and Go Up To
		/// holds the single "(None)" entry.
		/// </summary>
		[Fact]
		public void GoingUpFromTheTopIsRefused()
		{
			using (ClientContainerForm form = Open(NewConfig(), "admin"))
			{
				form.ConnectionView.BrowseAll();
				Assert.False(Item(form.ConnectionView, "mGoUpButton").Enabled);
				Assert.Equal(new[] { "(None)" }, ((ToolStripMenuItem)Item(form.ConnectionView, "mGoUpToMenuItem")).DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
			}
		}

		/// <summary>
		/// ShowPath with true opens another ClientContainerForm on the same connection; it is the
		/// last ClientContainerForm in OpenForms and is closed here because the using block
		/// disposes only the first form.
		/// </summary>
		[Fact]
		public void ShowPathInANewWindow()
		{
			using (ClientContainerForm form = Open(NewConfig(), "admin"))
			{
				int before = Application.OpenForms.Count;
				form.ConnectionView.ShowPath("<collection key=\"103\"/>", true);
				ClientContainerForm other = Application.OpenForms.OfType<ClientContainerForm>().Last();
				Assert.NotSame(form, other);
				Assert.Equal("Projects", other.ConnectionView.SelectedCollection.Name);
				Assert.Same(form.ConnectionView.Connection, other.ConnectionView.Connection);
				other.Close();
			}
		}

		/// <summary>
		/// New items are found by their visible text: "Experiment" makes a collection of that type
		/// under the selection and selects it, "Melting Point Experiment" makes an ordinary
		/// collection from a template with its sections, and "Experiment Template" makes a
		/// template.
		/// </summary>
		[Fact]
		public void CreateCollections()
		{
			using (ClientContainerForm form = Open(NewConfig(), "admin"))
			{
				ConnectionView view = form.ConnectionView;
				view.BrowseAll();
				view.ShowPath(ProjectsPath);
				Click(view, "Experiment");
				Assert.Equal("Experiment", view.SelectedCollection.CollectionType.Name);
				// The new collection's name is among its siblings, showing that the new node is
				// what got selected.
				Assert.Contains(view.SelectedCollection.Name, Children(Tree(view).SelectedNode.Parent));

				view.ShowPath(ProjectsPath);
				Click(view, "Melting Point Experiment");
				ICollection fromTemplate = view.SelectedCollection;
				Assert.False(fromTemplate.IsTemplate);
				ISection aim = ((IOrderedObjectCollection<ISection>)((IENSectionSetHost)fromTemplate).SectionSet)[0];
				Assert.Equal("Aim", aim.Name);
				// The section copied from the template stays editable in the new collection.
				Assert.True(((ENCCollection)fromTemplate).IsSectionEditable(aim));

				view.ShowPath("<collection key=\"101\"><reference key=\"117\"><reference key=\"118\"/></reference></collection>");
				Click(view, "Experiment Template");
				Assert.True(view.SelectedCollection.IsTemplate, view.SelectedCollection.Name);

				// New > Section Type in the Configuration collection: the business tier makes it and places it there
				view.ShowPath("<collection key=\"100\"><reference key=\"116\"/></collection>");
				Click(view, "mNewSectionTypeMenu");
				// Single asserts that the collection holds exactly one child after the section
				// type is placed there.
				IReference placed = view.Connection.Collections[new Key("106")].Children.Single();
				Assert.True(placed.Target is ISectionType);
			}
		}

		/// <summary>
		/// Rename, move, duplicate, delete, copy and paste, and a drag move all change the notebook
		/// without an explicit save; the second session on the same config proves they persisted.
		/// </summary>
		[Fact]
		public void EditTheTree()
		{
			string config = NewConfig();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ConnectionView view = form.ConnectionView;
				TreeView tree = Tree(view);
				view.BrowseAll();
				view.ShowPath(Experiment1Path);

				// Rename: what the tree's label edit leads to
				((ENCCollection)view.SelectedCollection).Rename("Melting point");
				Click(view, "mMoveDownMenu");
				Assert.Equal(new[] { "Experiment 2", "Melting point" }, Children(tree.SelectedNode.Parent));
				Click(view, "mMoveUpMenu");
				Assert.Equal(new[] { "Melting point", "Experiment 2" }, Children(tree.SelectedNode.Parent));

				Click(view, "mDuplicateMenu");
				// Duplicate appends the copy, named with " copy", after the last sibling rather
				// than beside the original.
				Assert.Equal(new[] { "Melting point", "Experiment 2", "Melting point copy" }, Children(tree.SelectedNode.Parent));
				view.DeleteSelection();
				Assert.Equal(new[] { "Melting point", "Experiment 2" }, Children(tree.SelectedNode.Parent));

				view.ShowPath(Experiment1Path);
				Click(view, "mCopyCollectionMenu");
				view.ShowPath("<collection key=\"100\"><reference key=\"111\"/></collection>");
				Click(view, "mPasteReferenceMenu");
				Assert.Equal(new[] { "My experiment", "Melting point" }, Children(tree.SelectedNode.Parent));
				// Paste Reference adds a reference to the copied collection, so the new selection
				// is the very same object as the collection keyed 104.
				Assert.Same(view.Connection.Collections[new Key("104")], view.SelectedCollection);
				view.ShowPath("<collection key=\"100\"><reference key=\"111\"/></collection>");
				Click(view, "mPasteCollectionMenu");
				// Paste Collection instead adds a third child that is a new collection, with a key
				// other than 104.
				Assert.Equal(3, tree.SelectedNode.Parent.Nodes.Count);
				Assert.NotEqual(new Key("104"), view.SelectedCollection.Key);

				// drag Experiment 2 onto the Administrator's collection: a move
				view.ShowPath(ProjectsPath);
				TreeNode projects = tree.SelectedNode;
				projects.Expand();
				TreeNode experiment2 = projects.Nodes.Cast<TreeNode>().First(n => n.Text == "Experiment 2");
				TreeNode administrator = projects.Parent.Nodes.Cast<TreeNode>().First(n => n.Text == "Administrator");
				Drop(tree, experiment2.Tag, administrator, DragDropEffects.Move);
				Assert.DoesNotContain("Experiment 2", Children(projects));
				Assert.Contains("Experiment 2", view.Connection.Collections[new Key("101")].Children.Select(r => r.Name));
			}
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ICollection projects = form.ConnectionView.Connection.Collections[new Key("103")];
				// Only "Melting point" is left under Projects: Experiment 2 moved away by the
				// drop, and the duplicate was deleted.
				Assert.Equal(new[] { "Melting point" }, projects.Children.Select(r => r.Name).ToArray());
			}
		}

		/// <summary>Drops a dragged tree item onto a node, as the tree's DragOver and DragDrop events bring it.</summary>
		static void Drop(TreeView tree, object dragged, TreeNode target, DragDropEffects allowed)
		{
			// DragEventArgs carries screen coordinates, so a point two pixels inside the target's
			// bounds is converted to the screen; the protected OnDragOver and OnDragDrop are
			// invoked through reflection, which raises the tree's handlers without a real drag
			// loop.
			System.Drawing.Point point = tree.PointToScreen(new System.Drawing.Point(target.Bounds.X + 2, target.Bounds.Y + 2));
			DragEventArgs e = new DragEventArgs(new DataObject(dragged), 0, point.X, point.Y, allowed, allowed);
			typeof(Control).GetMethod("OnDragOver", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { e });
			// DragOver must set the effect to the allowed one, showing the tree accepts this drop
			// at this target, before DragDrop is raised.
			Assert.Equal(allowed, e.Effect);
			typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { e });
		}

		/// <summary>
		/// Experiment 1 is the first child, so Move Up is disabled; a rename clashing in all but
		/// case is still refused with the folder's name in the message.
		/// </summary>
		[Fact]
		public void EditMistakesShowTheClientsMessages()
		{
			using (ClientContainerForm form = Open(NewConfig(), "admin"))
			{
				ConnectionView view = form.ConnectionView;
				view.BrowseAll();
				view.ShowPath(Experiment1Path);
				Assert.False(Item(view, "mMoveUpMenu").Enabled);
				ArgumentException inUse = Assert.Throws<ArgumentException>(() => ((ENCCollection)view.SelectedCollection).Rename("experiment 2"));
				Assert.Equal("the name \"experiment 2\" is already in use within the folder \"Projects\"", inUse.Message);
				// Making the selection the root leaves the selected node without a reference above
				// it, so moving it is refused.
				view.RootCollection = view.SelectedCollection;
				Assert.Equal("the selected item in the collections view is not a reference", Assert.Throws<InvalidOperationException>(() => view.MoveSelectionUp()).Message);
				Clipboard.Clear();
				// With the Clipboard cleared, Paste has no text to read and throws.
				Assert.Equal("the contents of the Clipboard do not contain any text", Assert.Throws<InvalidOperationException>(() => view.Paste(false)).Message);
			}
		}

		/// <summary>
		/// Renaming a section marks its section set unsaved; SaveSelection with its first argument
		/// true shows the annotation dialog, whose title joins the type, the quoted name and the
		/// dialog's purpose. The save, its history row and the annotation survive a refresh and a
		/// new session.
		/// </summary>
		[Fact]
		public void SaveWithAnnotationKeepsTheChange()
		{
			string config = NewConfig();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ConnectionView view = form.ConnectionView;
				view.BrowseAll();
				view.ShowPath(Experiment1Path);
				ISectionSet sections = ((IENSectionSetHost)view.SelectedCollection).SectionSet;
				((ENCSection)((IOrderedObjectCollection<ISection>)sections)[0]).Rename("Purpose");
				Assert.False(sections.Saved);

				string title = null;
				// Answer must be armed before SaveSelection because that call blocks on the
				// dialog; the title is captured inside the answer, while the dialog still exists.
				Answer("frmAnnotateChanges", dialog => { title = dialog.Text; Annotate(dialog, "Renamed the aim"); });
				view.SaveSelection(true, false, true);
				Assert.Equal("experiment \"Experiment 1\" - Save and Annotate Changes", title);
				Assert.True(sections.Saved);
				ListViewItem last = History(view).Items.Cast<ListViewItem>().Last();
				Assert.Equal("Renamed the aim", last.SubItems[2].Text);

				((ENCConnection)view.Connection).RefreshData(false, false);
				Assert.Equal("Experiment 1", view.SelectedCollection.Name);
				Assert.Equal("Purpose", ((IOrderedObjectCollection<ISection>)((IENSectionSetHost)view.SelectedCollection).SectionSet)[0].Name);
			}
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ICollection experiment = form.ConnectionView.Connection.Collections[new Key("104")];
				Assert.Equal("Purpose", ((IOrderedObjectCollection<ISection>)((IENSectionSetHost)experiment).SectionSet)[0].Name);
				Assert.Equal("Renamed the aim", experiment.Actions[experiment.Actions.Count - 1].Annotation);
			}
		}

		/// <summary>
		/// Experiment 1 starts with Create and Save actions; ShowActionProperties here shows the
		/// last action, "Save" by "Ordinary User" annotated "Added results". A save without
		/// annotation then allows AnnotateLastChange once.
		/// </summary>
		[Fact]
		public void HistoryListsAndAnnotatesActions()
		{
			using (ClientContainerForm form = Open(NewConfig(), "admin"))
			{
				ConnectionView view = form.ConnectionView;
				view.BrowseAll();
				view.ShowPath(Experiment1Path);
				Assert.Equal(new[] { "Create", "Save" }, History(view).Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray());

				string shown = null;
				Answer("frmActionProperties", dialog => { shown = dialog.Controls.Find("mActionName", true)[0].Text + "/" + dialog.Controls.Find("mActionOperator", true)[0].Text + "/" + dialog.Controls.Find("mAnnotationTextBox", true)[0].Text; ((Button)dialog.Controls.Find("mOKButton", true)[0]).PerformClick(); });
				view.ShowActionProperties();
				Assert.Equal("Save/Ordinary User/Added results", shown);

				((ENCSection)((IOrderedObjectCollection<ISection>)((IENSectionSetHost)view.SelectedCollection).SectionSet)[0]).Rename("Purpose");
				view.SaveSelection(false, false, true);
				Assert.True(view.CanAnnotateLastChange);
				Answer("frmAnnotateChanges", dialog => Annotate(dialog, "Clearer name"));
				view.AnnotateLastChange();
				Assert.Equal("Clearer name", view.SelectedCollection.Actions[view.SelectedCollection.Actions.Count - 1].Annotation);
				view.ShowPath(ProjectsPath);
				// Showing another place and coming back reloads the history list, so its last row
				// reflects the new annotation.
				view.ShowPath(Experiment1Path);
				Assert.Equal("Clearer name", History(view).Items.Cast<ListViewItem>().Last().SubItems[2].Text);
				// the annotated action's properties show the annotation with its date
				History(view).Items.Cast<ListViewItem>().Last().Selected = true;
				Answer("frmActionProperties", dialog => { shown = dialog.Controls.Find("mAnnotationTextBox", true)[0].Text + "/" + dialog.Controls.Find("mAnnotationDate", true)[0].Text; ((Button)dialog.Controls.Find("mOKButton", true)[0]).PerformClick(); });
				view.ShowActionProperties();
				// The pattern needs the annotation, a slash, then any text ending with the current
				// year from the annotation date.
				Assert.Matches("^Clearer name/.*" + DateTime.Now.Year, shown);

				// a second annotation of the same action: the action's own message
				Answer("frmAnnotateChanges", dialog => Annotate(dialog, "Again"));
				Assert.Equal("this action has already been annotated", Assert.Throws<InvalidOperationException>(() => view.AnnotateLastChange()).Message);
			}
		}
	}
}
