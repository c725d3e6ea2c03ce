/*
 * Checks jobs run from the main window's collection menus: state transitions, commands added to a
 * collection type, and import and export of files. Open logs in with the section pane hidden and
 * moves to a collection with ShowPath. Private controls such as the transition button, the
 * collection context menu and the history list are read through Driver.Field, and results are
 * confirmed by reloading the notebook XML with Stored. Transition and command menu entries are
 * recognised by their Tag, which holds the transition type or the command.
 */
using System;
using System.IO;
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
	/// Jobs of the main window: transitions, command menus and tools, import and export.
	/// </summary>
	public class TransitionImportTests
	{
		/// <summary>
		/// Opens the main window as user, showing the collection with the given key.
		/// The section pane is left out: these jobs are about the collection's menus.
		/// </summary>
		private static ClientContainerForm Open(string user, string config, string collectionKey)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			ClientContainerForm form = new ClientContainerForm();
			form.Show();
			form.ConnectionView.SectionsVisible = false;
			form.ConnectionView.OpenCentralConnection(null, null, config, user, user, LogModes.NonInteractive);
			// A null key keeps the collection selected at login, so a test can change
			// configuration before it navigates.
			if (collectionKey != null)
				form.ConnectionView.ShowPath("<collection key=\"" + collectionKey + "\"/>");
			return form;
		}

		private static string[] Texts(ToolStripItemCollection items)
		{
			System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
			// Only items tagged with a transition type are kept, so other menu entries do not
			// affect the result.
			foreach (ToolStripItem item in items)
				if (item.Tag is ITransitionType)
					texts.Add(item.Text);
			return texts.ToArray();
		}

		private static int HistoryCount(ConnectionView view)
		{
			// Counts the rows of the history view's list, which is reached through two private
			// fields.
			return Field<ListView>(Field<HistoryView>(view, "mHistoryView"), "mListView").Items.Count;
		}

		private static XmlElement Stored(string config, string key)
		{
			XmlDocument store = new XmlDocument();
			store.Load(config);
			// Returns null when no collection element has that key.
			return (XmlElement)store.SelectSingleNode("/notebook/collection[@key='" + key + "']");
		}

		[Fact]
		public void TransitionButtonCommitsTheStateChange()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open("user", config, "104"))
			{
				ConnectionView view = form.ConnectionView;
				ToolStripDropDownButton button = Field<ToolStripDropDownButton>(view, "mTransitionButton");
				Assert.True(button.Enabled);
				// The same transitions are offered by the drop-down button and by the collection
				// context menu.
				Assert.Equal(new[] { "Close" }, Texts(button.DropDownItems));
				Assert.Equal(new[] { "Close" }, Texts(Field<ContextMenuStrip>(view, "mCollectionMenu").Items));
				int history = HistoryCount(view);

				// The click commits at once: the state name, the history count, the last action
				// and the stored stateKey all change.
				button.DropDownItems[0].PerformClick();

				Assert.Equal("Closed", ((IENNamedObject)view.SelectedCollection.State).Name);
				Assert.Equal(history + 1, HistoryCount(view));
				Assert.IsAssignableFrom<ITransition>(view.SelectedCollection.Actions[view.SelectedCollection.Actions.Count - 1]);
				Assert.Equal("44", Stored(config, "104").GetAttribute("stateKey"));
				// The drop-down is rebuilt for the new state, which offers only Reopen.
				Assert.Equal(new[] { "Reopen" }, Texts(button.DropDownItems));
				// as the drop-down opens, the owner is offered the transition out of the new state
				ToolStripItem reopen = button.DropDownItems[0];
				// ValidateTransitionMenus is given the items to check and sets whether each is
				// available and enabled.
				view.ValidateTransitionMenus(new[] { reopen });
				Assert.True(reopen.Available && reopen.Enabled);
			}
		}

		[Fact]
		public void RefusedTransitionIsRolledBack()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open("user", config, "104"))
			{
				ConnectionView view = form.ConnectionView;
				ToolStripItem item = Field<ToolStripDropDownButton>(view, "mTransitionButton").DropDownItems[0];
				ENCTransitionType close = (ENCTransitionType)item.Tag;
				XmlElement commitData = null;
				// The handler keeps the data element it is handed and then cancels, which causes
				// the rollback checked below.
				EventHandler<TransitionAddingEventArgs> refuse = delegate (object sender, TransitionAddingEventArgs e) { commitData = e.Data; e.Cancel = true; };
				close.TransitionAdding += refuse;
				int history = HistoryCount(view);
				try
				{
					item.PerformClick();
				}
				finally
				{
					// Unsubscribing in finally makes sure the refusing handler does not outlive
					// the click, even if the click throws.
					close.TransitionAdding -= refuse;
				}

				// the listener was handed the transition element of the commit command, to add its data to
				Assert.NotNull(commitData);
				Assert.Equal("Open", ((IENNamedObject)view.SelectedCollection.State).Name);
				// After the cancel nothing remains: the state name, history count, stored stateKey
				// and stored transitions are as before, and the collection is no longer grabbed.
				Assert.Equal(history, HistoryCount(view));
				XmlElement stored = Stored(config, "104");
				Assert.Equal("43", stored.GetAttribute("stateKey"));
				Assert.Null(stored.SelectSingleNode("transition[transitionType/@key='45']"));
				Assert.False(((ENCCollection)view.SelectedCollection).IsGrabbed);
			}
		}

		[Fact]
		public void CommandMenuEntryRunsItsCommand()
		{
			// the sample configuration holds no command yet: the administrator adds one to the Experiment type
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open("admin", config, null))
			{
				ConnectionView view = form.ConnectionView;
				// The command is added to the Experiment type's commands before navigating, so the
				// menu built for collection 104 includes it.
				ENCCommands commands = (ENCCommands)view.Connection.CollectionTypes["Experiment"].Commands;
				ENCCommand command = (ENCCommand)commands.Add("Tally", "");
				object ranIn = null;
				// The sender is recorded to show that the command runs with the view as its
				// sender.
				command.Clicked += delegate (object sender, ToolClickedEventArgs e) { ranIn = sender; };
				view.ShowPath("<collection key=\"104\"/>");

				ToolStripItem entry = null;
				// The entry is found by its Tag, not by its text.
				foreach (ToolStripItem item in Field<ContextMenuStrip>(view, "mCollectionMenu").Items)
					if (item.Tag == command)
						entry = item;
				Assert.Equal("Tally", entry.Text);
				entry.PerformClick();

				Assert.Same(view, ranIn);
			}
		}

		[Fact]
		public void CommandSubmenuEntryRunsWithItsName()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open("admin", config, null))
			{
				ConnectionView view = form.ConnectionView;
				ENCCommand command = (ENCCommand)((ENCCommands)view.Connection.CollectionTypes["Experiment"].Commands).Add("Units", "");
				// Answering GettingType with DropDown turns the entry into a submenu whose items
				// come from MenuLoad.
				command.GettingType += delegate (object sender, ToolGetTypeEventArgs e) { e.ToolType = ToolType.DropDown; };
				command.MenuLoad += delegate (object sender, ToolMenuLoadEventArgs e) { e.MenuContainer.Add("Celsius", true, false, null); e.MenuContainer.Add("Kelvin", true, false, null); };
				string chosen = null;
				command.MenuItemClicked += delegate (object sender, ToolMenuItemClickedEventArgs e) { chosen = e.Name; };
				view.ShowPath("<collection key=\"104\"/>");

				ToolStripMenuItem entry = null;
				foreach (ToolStripItem item in Field<ContextMenuStrip>(view, "mCollectionMenu").Items)
					if (item.Tag == command)
						entry = (ToolStripMenuItem)item;
				Assert.Equal(2, entry.DropDownItems.Count);
				// Clicking the second item reports its name, Kelvin, through MenuItemClicked.
				entry.DropDownItems[1].PerformClick();

				Assert.Equal("Kelvin", chosen);
			}
		}

		private static string TextOf(ISection section)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("root");
			((IENObject)section).AppendData(root, "export");
			return root.InnerText;
		}

		[Fact]
		public void ExportedCollectionImportsAsANewCollection()
		{
			string config = LoginTests.NewNotebookPath();
			string file = Path.Combine(Path.GetDirectoryName(config), "Experiment 1.xml");
			using (ClientContainerForm form = Open("admin", config, "104"))
			{
				ConnectionView view = form.ConnectionView;
				// Export...: what the save dialog's OK leads to
				((ENCCollection)view.SelectedCollection).Export(file);
				// Collection 103 then becomes the target of the import.
				view.ShowPath("<collection key=\"103\"/>");
				ICollection projects = view.SelectedCollection;
				int children = projects.Children.Count;
				ICollection imported = null;
				((ENCConnection)view.Connection).CollectionImportedFile += delegate (object sender, CollectionEventArgs e) { imported = e.Collection; };

				// Import...: what the open dialog's OK leads to
				ImportFileController.ImportFile(projects, file);

				// The event carries the import target, not the new copy.
				Assert.Same(projects, imported);
				Assert.Equal(children + 1, projects.Children.Count);
				// The copy is added after the existing children, so its index equals the old child
				// count.
				ICollection copy = projects.Children[children].Target;
				Assert.Equal("Experiment 1", copy.Name);
				// It keeps the name and type of the exported collection but gets a new key.
				Assert.NotEqual(new Key(104), copy.Key);
				Assert.Equal("Experiment", copy.CollectionType.Name);
				Assert.Equal("42", ChildKey(Stored(config, copy.Key.ToString()), "collectionType"));
				ISectionSet sections = ((IENSectionSetHost)copy).SectionSet;
				Assert.Equal(2, sections.Count);
				// The second section's text contains 121.5, which shows that content came across
				// and not only the section names.
				Assert.Contains("121.5", TextOf(sections[1]));
				// its sections are new in its first version, so they may be changed in its state
				Assert.True(((ENCCollection)copy).IsSectionEditable(sections[1]));
			}
		}

		private static string ChildKey(XmlElement element, string child)
		{
			// Throws NullReferenceException if the child element is missing.
			return ((XmlElement)element.SelectSingleNode(child)).GetAttribute("key");
		}

		[Fact]
		public void ScriptFileImportCompletesAndFiresTheImportEvent()
		{
			string config = LoginTests.NewNotebookPath();
			string file = Path.Combine(Path.GetDirectoryName(config), "script.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			// The file's root element is script; the test only requires the import to finish and
			// raise the event for the target collection.
			File.WriteAllText(file, "<script><step/></script>");
			using (ClientContainerForm form = Open("admin", config, "103"))
			{
				ConnectionView view = form.ConnectionView;
				ICollection imported = null;
				((ENCConnection)view.Connection).CollectionImportedFile += delegate (object sender, CollectionEventArgs e) { imported = e.Collection; };

				ImportFileController.ImportFile(view.SelectedCollection, file);

				Assert.Same(view.SelectedCollection, imported);
			}
		}

		[Fact]
		public void ImportFileThatIsNotXmlIsRefused()
		{
			string config = LoginTests.NewNotebookPath();
			string file = Path.Combine(Path.GetDirectoryName(config), "notes.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			// Plain text fails XML parsing, so ImportFile throws before the event fires or any
			// child is added.
			File.WriteAllText(file, "melting point 121.5");
			using (ClientContainerForm form = Open("admin", config, "103"))
			{
				ICollection projects = form.ConnectionView.SelectedCollection;
				int children = projects.Children.Count;
				bool fired = false;
				((ENCConnection)form.ConnectionView.Connection).CollectionImportedFile += delegate (object sender, CollectionEventArgs e) { fired = true; };

				Assert.Throws<XmlException>(() => ImportFileController.ImportFile(projects, file));

				Assert.False(fired);
				Assert.Equal(children, projects.Children.Count);
			}
		}

		[Fact]
		public void ImportRelationshipsAddsTheContentType()
		{
			string config = LoginTests.NewNotebookPath();
			string file = Path.Combine(Path.GetDirectoryName(config), "relationships.xml");
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			// The relationships document names types by name, while the store checked below refers
			// to them by key.
			File.WriteAllText(file, "<collectionTypeCollection name=\"Folder\"><collectionType name=\"Folder\"><collectionContentType isTemplateTarget=\"false\"><targetType name=\"Experiment\"/></collectionContentType></collectionType></collectionTypeCollection>");
			using (ClientContainerForm form = Open("admin", config, null))
			{
				ENCCollectionType folder = (ENCCollectionType)form.ConnectionView.Connection.CollectionTypes["Folder"];
				XmlDocument document = new XmlDocument();
				document.Load(file);

				// ImportRelationships reads the root element and gives Folder a content type whose
				// target is Experiment.
				folder.ImportRelationships(document.DocumentElement);

				bool found = false;
				// Any content type that targets Experiment counts; the null check skips content
				// types without a target.
				foreach (ICollectionContentType contentType in folder.ContentTypes)
					found |= contentType.TargetType != null && contentType.TargetType.Name == "Experiment";
				Assert.True(found);
				XmlDocument store = new XmlDocument();
				store.Load(config);
				// The new content type is in the notebook file without any separate save call.
				Assert.NotNull(store.SelectSingleNode("/notebook/collectionTypeCollection[@key='40']/collectionType/collectionContentType/targetType[@key='42']"));
			}
		}
	}
}
