using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LanveTec.Controls;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;
using static LanveTec.ENFramework.Client.Tests.Driver;

namespace LanveTec.ENFramework.Client.Tests
{
	/// <summary>
	/// The administrator's configuration pages: the Collection Type Configuration (content types, states,
	/// transition listeners, form tools), fields of a section type, the collection type icons, and the
	/// Inherits Security tick of the collection menu.
	/// </summary>
	public class CollectionConfigTests
	{
		const string ProjectsPath = "<collection key=\"100\"><reference key=\"112\"/></collection>";
		const string ConfigurationPath = "<collection key=\"100\"><reference key=\"116\"/></collection>";

		/// <summary>Runs an action on the form of a type that opens (modally) while the test goes on.</summary>
		static void WhenShown(string typeName, Action<Form> action)
		{
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				// Only a visible form counts, so one that is created but not yet shown is not
				// driven.
				Form shown = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
				if (shown != null)
				{
					// Disposed before the action, so a modal loop started by the action does not
					// run it twice. Call WhenShown before the call that shows the form, since that
					// call blocks.
					timer.Dispose();
					action(shown);
				}
			};
			timer.Start();
		}

		static TreeNode Node(TreeView tree, string path)
		{
			// The path is relative to the first root node; Single throws when a part is missing or
			// not unique.
			TreeNode node = tree.Nodes[0];
			foreach (string part in path.Split('/'))
				node = node.Nodes.Cast<TreeNode>().Single(n => n.Text == part);
			return node;
		}

		/// <summary>Selects a node of the configuration tree and clicks its New button, as the administrator does.</summary>
		static TreeNode NewIn(ContainerObjectControl control, string path)
		{
			TreeView tree = Field<TreeView>(control, "mTreeView");
			tree.SelectedNode = Node(tree, path);
			// Runs the New handler directly; the node returned is the one selected afterwards.
			Call(control, "newMenu_Click", Field<Button>(control, "mNewButton"), EventArgs.Empty);
			return tree.SelectedNode;
		}

		static ICollectionType CollectionType(IConnection connection, string name)
		{
			return connection.CollectionTypes.Cast<ICollectionType>().Single(t => t.Name == name);
		}

		[Fact]
		public void CollectionTypeConfigurationChangesShowInNewCollections()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ConnectionView view = form.ConnectionView;
				view.BrowseAll();
				view.ShowPath(ConfigurationPath);
				// New > Collection Type in the Configuration collection, then its Collection Type Configuration
				ICollectionType batch = (ICollectionType)view.AddCollectionType();
				((ENCCollection)batch).Rename("Batch");
				using (Form configuration = (Form)New("frmCollectionConfiguration"))
				{
					configuration.GetType().GetProperty("RootContainer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(configuration, batch);
					configuration.Show();
					ContainerObjectControl control = Field<ContainerObjectControl>(configuration, "mContainerObjectCtl");

					// a contained collection type, chosen in the picker; new experiments may be added
					WhenShown("PickerForm", picker =>
					{
						ListBox list = Field<ListBox>(picker, "mListBox");
						list.SelectedItem = list.Items.Cast<object>().Single(i => i.ToString() == "Experiments");
						// Setting DialogResult closes the modal picker and returns OK to the
						// caller.
						picker.DialogResult = DialogResult.OK;
					});
					NewIn(control, "Contained Collection Types");
					Field<CheckBox>(Field<Control>(control, "mItemControl"), "mIsCreatableCheckBox").Checked = true;

					// a state, set on the State page
					TreeNode state = NewIn(control, "States");
					((IManagedObject)state.Tag).Rename("Running");
					UserControl stateCtl = Field<UserControl>(control, "mItemControl");
					Field<ListView>(stateCtl, "mIconNameListBox").Items["Attachment"].Selected = true;
					Field<CheckBox>(stateCtl, "canWriterGrantReadCheckBox").Checked = true;

					// a transition type of the state and a listener of it, listed under it
					NewIn(control, "States/Untitled State/Transition Types");
					((IManagedObject)Node(Field<TreeView>(control, "mTreeView"), "States/Untitled State/Transition Types/Untitled Transition Type").Tag).Rename("Finish");
					TreeNode listener = NewIn(control, "States/Untitled State/Transition Types/Untitled Transition Type/Transition Listeners");
					((IManagedObject)listener.Tag).Rename("Notify");

					// a form tool whose implementation is the command add-in
					((IManagedObject)NewIn(control, "Form Tools").Tag).Rename("Show");
					ComboBox implementation = Field<ComboBox>(Field<UserControl>(control, "mItemControl"), "mImplementationComboBox");
					implementation.SelectedItem = implementation.Items.Cast<object>().Single(i => i.ToString() == "Show Command");
					configuration.Close();
				}
			}
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ConnectionView view = form.ConnectionView;
				ICollectionType batch = CollectionType(view.Connection, "Batch");
				// Single: the one contained type chosen in the picker.
				ICollectionContentType experiments = ((ENCCollectionType)batch).ContentTypes.Single();
				Assert.True(experiments.TargetType.Name == "Experiment" && experiments.IsCreatable);
				IState running = batch.States.Cast<IState>().Single();
				Assert.Equal(new object[] { "Running", "Attachment", true }, new object[] { running.Name, ((ENCState)running).IconName, running.GetType().GetProperty("CanWriterGrantRead", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(running) });
				ITransitionType finish = running.TransitionTypes.Cast<ITransitionType>().Single();
				Assert.Equal("Notify", ((ENCTransitionType)finish).TransitionListeners.Single().ToString());
				IAddinHost show = batch.FormTools.Single();
				Assert.Equal("Show Command", show.ImplementationName);

				// a new batch starts in its state; it takes new experiments, and shows the form tool
				view.BrowseAll();
				view.ShowPath(ProjectsPath);
				ICollection added = ((ENCCollection)view.SelectedCollection).AddCollection(batch, false, true, view.Connection.LoggedInUserKey, "Batch 1", null);
				Assert.Equal("Running", added.State.Name);
				Assert.True(((ENCCollection)added).CanAddOriginal(CollectionType(view.Connection, "Experiment"), false));
				// The new batch is shown by its container's key, under Projects.
				view.ShowPath("<collection key=\"100\"><reference key=\"112\"><reference key=\"" + added.Container.Key + "\"/></reference></collection>");
				ToolStrip formTools = (ToolStrip)view.Controls.Find("toolStrip1", true)[0];
				// The tool is matched by its Tag, the form tool's host, as well as by its text.
				ToolStripItem tool = formTools.Items.Cast<ToolStripItem>().Single(i => i.Tag == show && i.Text == "Show");

				// a click on the form tool runs its command on the collection shown (the log takes its message)
				string log = Path.Combine(Path.GetDirectoryName(config), "client.log");
				((ENCConnection)view.Connection).Log.Open(log);
				tool.PerformClick();
				((ENCConnection)view.Connection).Log.Close();
				Assert.Contains("The command \"Show\" ran on ", File.ReadAllText(log));
			}
		}

		[Fact]
		public void ATransitionListenerAddedBeforeListingIsListedOnce()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ITransitionType close = CollectionType(form.ConnectionView.Connection, "Experiment").States.Cast<IState>()
					.SelectMany(s => s.TransitionTypes.Cast<ITransitionType>()).Single(t => t.Name == "Close");
				IAddinHosts listeners = ((ENCTransitionType)close).TransitionListeners;
				((IManagedCollection)listeners).Add();
				Assert.Equal(new[] { "Untitled Transition Listener" }, listeners.Select(l => l.ToString()));
			}
		}

		[Fact]
		public void AFieldIsAddedToASectionTypeInItsNewFieldDialog()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				IConnection connection = form.ConnectionView.Connection;
				ISectionType observation = connection.SectionTypes.Cast<ISectionType>().Single(t => t.Name == "Observation");
				// the Fields list of the section type in the system configuration: New Field opens the dialog
				WhenShown("frmAddField", dialog =>
				{
					Field<TextBox>(dialog, "mNameTextBox").Text = "pH";
					// Calls the OK handler directly rather than clicking the button.
					Call(dialog, "mOKButton_Click", null, EventArgs.Empty);
				});
				// Add opens the new field dialog modally and returns once the action above has
				// closed it.
				IManagedObject added = ((IManagedCollection)observation.Fields).Add();
				Assert.Equal("pH", added.ToString());
			}
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ISectionType observation = form.ConnectionView.Connection.SectionTypes.Cast<ISectionType>().Single(t => t.Name == "Observation");
				// The new field comes after the section type's two existing fields.
				Assert.Equal(new[] { "Title", "Result", "pH" }, observation.Fields.Cast<IField>().Select(f => f.Name));
			}
		}

		[Fact]
		public void AnIconAddedOnTheIconsPageIsKept()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "admin"))
			using (Form admin = (Form)New("frmAdmin"))
			{
				Call(admin, "Initialize", form.ConnectionView.Connection);
				UserControl icons = Field<UserControl>(admin, "mCollectionTypeIconsCtl");
				UserControl list = Field<UserControl>(icons, "mRootObjectCtl");
				// a type's template icon and its expanded template icon too
				foreach (string name in new[] { "Batch", "Batch Template", "Batch Expanded Template" })
				{
					Call(list, "mNewButton_Click", null, EventArgs.Empty);
					Field<TextBox>(list, "mNameTextBox").Text = name;
					// what Import... leads to once an icon file is chosen
					UserControl picker = Field<UserControl>(icons, "mIconPickerCtl");
					Call(picker, "ShowIcon", SystemIcons.Information);
					Call(picker, "OnIconChanged");
					Call(list, "Save");
				}
			}
			using (ClientContainerForm form = Open(config, "admin"))
			{
				// the icon is offered for collection types and states
				Assert.Contains("Batch", ImageNames(form.ConnectionView.Connection));
			}
		}

		static IEnumerable<string> ImageNames(IConnection connection)
		{
			object images = New("CollectionImageList");
			// Given the parameter types, GetMethod picks the overload that takes a connection.
			images.GetType().GetMethod("ResetListImages", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IConnection) }, null).Invoke(images, new object[] { connection });
			return (IEnumerable<string>)images.GetType().GetProperty("ImageNames", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(images);
		}

		[Fact]
		public void TheInheritsSecurityTickTurnsInheritanceOff()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ConnectionView view = form.ConnectionView;
				view.BrowseAll();
				view.ShowPath(ProjectsPath);
				TreeView tree = (TreeView)view.Controls.Find("mCollectionsView", true)[0];
				Func<ToolStripMenuItem> tick = () =>
				{
					// The menu is shown once before its item is read and closed again; each call
					// of tick reads the item anew.
					tree.ContextMenuStrip.Show(tree, 1, 1);
					tree.ContextMenuStrip.Close();
					return (ToolStripMenuItem)tree.ContextMenuStrip.Items.Find("mInheritsSecurityMenu", true)[0];
				};
				Assert.True(tick().Checked && tick().Available && tick().Enabled);
				tick().PerformClick();
				Assert.False(tick().Checked);
			}
			// The notebook file is read after the form is disposed, and must hold the Projects
			// collection with inheritance off.
			Assert.Contains("name=\"Projects\" ownerKey=\"1\" isTemplate=\"false\" inheritsSecurity=\"false\"", File.ReadAllText(config));
		}
	}
}
