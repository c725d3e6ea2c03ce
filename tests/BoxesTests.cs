/*
 * Tests of the box editor in the section view. Each test opens the client form on a new notebook
 * path, edits boxes through internal members reached by reflection, and disposes the form. It then
 * opens a second form on the same path, so its assertions see only what was saved. The helpers
 * work as a chain: View finds the shown section view, and Area walks its box areas by name.
 * ClickBox feeds a mouse-up to the view, and MenuItem and Choose use that click to reach the box
 * menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;

namespace LanveTec.ENFramework.Client.Tests
{
	/// <summary>
	/// The boxes of a section type's form, designed by the administrator in the section view of the
	/// section type's default section: box properties, inserting, moving and deleting boxes.
	/// </summary>
	public class BoxesTests
	{
		/// <summary>
		/// The path that the connection view is shown before AddSectionType, so the new section
		/// type is added where this path leads.
		/// </summary>
		const string ConfigurationPath = "<collection key=\"100\"><reference key=\"116\"/></collection>";
		/// <summary>
		/// Covers public and non-public members alike, so the client's internal properties, fields
		/// and handlers can be read and called.
		/// </summary>
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// The form is shown before the connection opens, and the NonInteractive log mode is passed
		/// in. In that mode a command such as ShowCommand writes to the log instead of opening a
		/// message box.
		/// </summary>
		static ClientContainerForm Open(string config)
		{
			ClientContainerForm form = new ClientContainerForm();
			form.Show();
			form.ConnectionView.OpenCentralConnection(null, null, config, "admin", "admin", LogModes.NonInteractive);
			return form;
		}

		/// <summary>
		/// The notebook path's directory is created here; the notebook itself is left to the
		/// connection that opens on this path.
		/// </summary>
		static string NewConfig()
		{
			string config = LoginTests.NewNotebookPath();
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			return config;
		}

		// the box areas, the box properties form and the box menu are internal to the client: they are reached by name
		static object Get(object target, string name)
		{
			Type type = target.GetType();
			PropertyInfo property = type.GetProperty(name, Any);
			if (property != null)
				return property.GetValue(target);
			// GetField does not return a base class's private fields from a derived type, so
			// fields are looked up type by type down the BaseType chain. Properties are looked up
			// on the runtime type only.
			for (; type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, Any);
				if (field != null)
					return field.GetValue(target);
			}
			throw new ArgumentException("no member " + name);
		}

		static object Call(object target, string method, params object[] args)
		{
			try
			{
				// The method is found by name alone, so the name must not be overloaded on that
				// type. The wrapped exception is rethrown so that a test sees the handler's own
				// exception type.
				return target.GetType().GetMethod(method, Any).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		/// <summary>
		/// Depth-first search that returns the first visible SectionView; it returns null when none
		/// is shown.
		/// </summary>
		static SectionView View(Control control)
		{
			if (control is SectionView && control.Visible)
				return (SectionView)control;
			foreach (Control child in control.Controls)
			{
				SectionView found = View(child);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>The area of a box of the shown form, by the names of the boxes from the outermost down.</summary>
		static object Area(SectionView view, params string[] names)
		{
			// Each name picks the one sub-box area whose box has that name; Single throws when
			// there is no such box or more than one.
			object area = Get(view, "mCurRootBox");
			foreach (string name in names)
				area = ((IEnumerable)Get(area, "SubBoxes")).Cast<object>().Single(a => Name(Get(a, "Box")) == name);
			return area;
		}

		/// <summary>Clicks a box on its frame, outside its sub-boxes, as the section view's mouse-up handler takes it.</summary>
		static void ClickBox(SectionView view, object area, MouseButtons button)
		{
			Rectangle bounds = (Rectangle)Get(area, "ClientBounds");
			// This point lies one pixel inside the top-left corner, which lands on the frame and
			// not on a sub-box. AutoScrollPosition is negative once the view is scrolled, so it
			// turns content coordinates into control coordinates. For example, X 10 scrolled by 30
			// gives 10 + 1 - 30 = -19.
			Point frame = new Point(bounds.X + 1 + view.AutoScrollPosition.X, bounds.Y + 1 + view.AutoScrollPosition.Y);
			Call(view, "SectionView_MouseUp", view, new MouseEventArgs(button, 1, frame.X, frame.Y, 0));
		}

		/// <summary>Opens the box menu on a box and returns one of its items.</summary>
		static ToolStripMenuItem MenuItem(SectionView view, object area, string item)
		{
			// The right click sets the menu items up for this box; the menu is closed again so
			// that no popup is left open, and the item is read from its field.
			ClickBox(view, area, MouseButtons.Right);
			((ContextMenuStrip)Get(view, "BoxesMenu")).Close();
			return (ToolStripMenuItem)Get(view, item);
		}

		static void Choose(SectionView view, object area, string item)
		{
			ToolStripMenuItem menuItem = MenuItem(view, area, item);
			// An item that is hidden or disabled fails the test here and is never clicked;
			// DoEvents then lets the work that the click queued run.
			Assert.True(menuItem.Enabled && menuItem.Available, item + " is not available");
			menuItem.PerformClick();
			Application.DoEvents();
		}

		static string Name(object box)
		{
			return (string)Get(box, "Name");
		}

		static string[] Names(IBox box)
		{
			// The names come in Index order, which is the order the form shows, and not the order
			// of Children.
			return box.Children.Cast<IBox>().OrderBy(b => b.Index).Select(Name).ToArray();
		}

		/// <summary>Shows the default section of a sample section type, where its form is designed.</summary>
		static SectionView ShowSectionType(ClientContainerForm form, string name)
		{
			ConnectionView connectionView = form.ConnectionView;
			// Selecting a section type shows its default section; DoEvents lets the view appear
			// before it is searched for.
			connectionView.SelectedCollection = connectionView.Connection.SectionTypes[name];
			Application.DoEvents();
			return View(form);
		}

		static IBox Child(IBox box, string name)
		{
			return box.Children.Cast<IBox>().Single(b => Name(b) == name);
		}

		[Fact]
		public void BoxesAreInsertedMovedDeletedAndChangedOnANewSectionTypesForm()
		{
			string config = NewConfig();
			string typeName;
			using (ClientContainerForm form = Open(config))
			{
				ConnectionView connectionView = form.ConnectionView;
				connectionView.ShowPath(ConfigurationPath);
				typeName = connectionView.AddSectionType().Name;
				Application.DoEvents();
				SectionView view = View(form);

				// The first new box is Box 1, and the two inserts give Box 3, Box 1, Box 2. Moving
				// Box 2 up and deleting Box 3 leave Box 2, Box 1, and the last new box is nested
				// inside Box 2.
				Choose(view, Area(view), "mNewBoxMenu");
				Choose(view, Area(view, "Box 1"), "mInsertBoxAfterMenu");
				Choose(view, Area(view, "Box 1"), "mInsertBoxBeforeMenu");
				Assert.Equal(new[] { "Box 3", "Box 1", "Box 2" }, Names(view.Form.RootBox));
				Choose(view, Area(view, "Box 2"), "mMoveBoxUpMenu");
				Choose(view, Area(view, "Box 3"), "mDeleteBoxMenu");
				Choose(view, Area(view, "Box 2"), "mNewBoxMenu");

				// the box properties form shows the box clicked; its Apply button saves the changes
				ClickBox(view, Area(view, "Box 1"), MouseButtons.Left);
				Form properties = (Form)Get(view, "BoxPropertiesForm");
				((TextBox)Get(properties, "mTitleTextBox")).Text = "Result";
				((CheckBox)Get(properties, "mShowNameCheckBox")).Checked = true;
				((CheckBox)Get(properties, "mPreferredHeightCheckBox")).Checked = true;
				((TextBox)Get(properties, "mPreferredHeightTextBox")).Text = "120";
				Button apply = (Button)Get(properties, "cmdApply");
				apply.PerformClick();
				// The properties form's caption is now the new title followed by "Box", and Apply
				// is disabled because nothing is left unsaved.
				Assert.Equal("Result Box", properties.Text);
				Assert.False(apply.Enabled);
				properties.Hide();
			}
			using (ClientContainerForm form = Open(config))
			{
				IBox root = form.ConnectionView.Connection.SectionTypes[typeName].SectionForms[0].RootBox;
				// After reopening, the title "Result" has become the box's name.
				Assert.Equal(new[] { "Box 2", "Result" }, Names(root));
				IBox result = root.Children.Cast<IBox>().Single(b => Name(b) == "Result");
				Assert.True((bool)Get(result, "IsNameVisible"));
				Assert.Equal(120, (int)Get(result, "PreferredHeight"));
				IBox box2 = root.Children.Cast<IBox>().Single(b => Name(b) == "Box 2");
				Assert.Equal(new[] { "Box 1" }, Names(box2));
				Assert.Equal(BoxOrientation.Horizontal, box2.Orientation);
			}
		}

		[Fact]
		public void TheOuterBoxStaysAndABoxAtItsContainersEdgeMovesNoFurther()
		{
			string config = NewConfig();
			using (ClientContainerForm form = Open(config))
			{
				SectionView view = ShowSectionType(form, "Observation");
				// The outermost box has no container, so none of the items that insert beside it,
				// delete it or move it are offered.
				foreach (string item in new[] { "mInsertBoxBeforeMenu", "mInsertBoxAfterMenu", "mDeleteBoxMenu", "mMoveBoxUpMenu", "mMoveBoxDownMenu" })
					Assert.False(MenuItem(view, Area(view), item).Available, item);
				Assert.False(MenuItem(view, Area(view, "Title"), "mMoveBoxUpMenu").Enabled);
				Assert.False(MenuItem(view, Area(view, "Result"), "mMoveBoxDownMenu").Enabled);

				// what the disabled items would do leaves the boxes where they are
				Call(Area(view), "MoveBox", Get(Area(view, "Title"), "Box"), -1);
				Call(Area(view), "MoveBox", Get(Area(view, "Result"), "Box"), 1);
				Assert.Equal(new[] { "Title", "Result" }, Names(view.Form.RootBox));
			}
			using (ClientContainerForm form = Open(config))
				Assert.Equal(new[] { "Title", "Result" }, Names(form.ConnectionView.Connection.SectionTypes["Observation"].SectionForms[0].RootBox));
		}

		[Fact]
		public void ABoxWithAFieldDeeperInsideIsNotDeletedOneWithItsOwnFieldIs()
		{
			string config = NewConfig();
			using (ClientContainerForm form = Open(config))
			{
				SectionView view = ShowSectionType(form, "Observation");
				// a box inserted within a box that holds a field takes the field
				Choose(view, Area(view, "Title"), "mNewBoxMenu");
				// The field moves down into the new inner box. Title loses its field but still
				// holds one deeper inside, so it cannot be deleted.
				Assert.Null(Child(view.Form.RootBox, "Title").Field);
				Assert.Equal("Title", Name(Child(Child(view.Form.RootBox, "Title"), "Box 1").Field));
				Assert.False(MenuItem(view, Area(view, "Title"), "mDeleteBoxMenu").Enabled);

				Choose(view, Area(view, "Result"), "mDeleteBoxMenu");
				Assert.Equal(new[] { "Title" }, Names(view.Form.RootBox));
				// the container of the deleted box is selected and its properties are shown
				Assert.Same(Get(Area(view), "Box"), Get(Get(view, "SelectedBoxArea"), "Box"));
				Assert.Equal("Observation Box", ((Form)Get(view, "BoxPropertiesForm")).Text);
			}
			using (ClientContainerForm form = Open(config))
			{
				IBox root = form.ConnectionView.Connection.SectionTypes["Observation"].SectionForms[0].RootBox;
				Assert.Equal(new[] { "Title" }, Names(root));
				Assert.Equal("Title", Name(Child(Child(root, "Title"), "Box 1").Field));
			}
		}

		[Fact]
		public void SectionTypeConfigurationShowsTheSectionTypeAndKeepsANewField()
		{
			string config = NewConfig();
			string typeName;
			using (ClientContainerForm form = Open(config))
			{
				ConnectionView connectionView = form.ConnectionView;
				connectionView.ShowPath(ConfigurationPath);
				typeName = connectionView.AddSectionType().Name;
				string shown = null;
				// the configuration and the new field's dialogs are modal: they are driven once they show
				Timer timer = new Timer();
				timer.Interval = 100;
				timer.Tick += delegate
				{
					Form dialog = Application.OpenForms["frmCollectionConfiguration"];
					if (dialog == null)
						return;
					timer.Stop();
					object control = Get(dialog, "mContainerObjectCtl");
					TreeView tree = (TreeView)Get(control, "mTreeView");
					shown = dialog.Text + ": " + tree.Nodes[0].Text;
					tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Fields");
					Timer fieldTimer = new Timer();
					fieldTimer.Interval = 100;
					fieldTimer.Tick += delegate
					{
						Form addField = Application.OpenForms["frmAddField"];
						if (addField == null)
							return;
						fieldTimer.Stop();
						((TextBox)Get(addField, "mNameTextBox")).Text = "Temperature";
						((Button)Get(addField, "mOKButton")).PerformClick();
					};
					fieldTimer.Start();
					((Button)Get(control, "mNewButton")).PerformClick();
					dialog.Close();
				};
				timer.Start();
				connectionView.ShowSectionTypeConfig();
				Assert.Equal("Section Type Configuration: " + typeName, shown);
			}
			using (ClientContainerForm form = Open(config))
				Assert.True(form.ConnectionView.Connection.SectionTypes[typeName].Fields.ContainsName("Temperature"));
		}
	}
}
