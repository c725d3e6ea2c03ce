/*
 * These tests reproduce what a click, a menu choice or typing does: Show selects a collection and
 * pumps messages, Click opens and closes the tree's context menu before clicking an item, and
 * VisibleTextControl finds the first visible text field so the test can type into it. Modal file
 * dialogs are answered by a polling timer set up before the call that opens them. Results are read
 * back through AimText, and several tests reopen the file to prove the change was written.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;
using static LanveTec.ENFramework.Client.Tests.Driver;

namespace LanveTec.ENFramework.Client.Tests
{
	/// <summary>
	/// New collection and section types, autosave, backing up and restoring changes and refreshing one collection,
	/// through the ConnectionView of the start's ClientContainerForm against the business-tier stand-in.
	/// </summary>
	public class CreateSaveTests
	{
		const string ConfigurationPath = "<collection key=\"100\"><reference key=\"116\"/></collection>";
		static readonly Key Experiment1 = new Key("104");

		static string NewConfig()
		{
			string config = LoginTests.NewNotebookPath();
			// The folder is created up front so nothing later depends on it existing.
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			return config;
		}

		/// <summary>Shows a collection's sections, as a click in the tree does.</summary>
		static ENCCollection Show(ClientContainerForm form, Key key)
		{
			ICollection collection = form.ConnectionView.Connection.Collections[key];
			form.ConnectionView.SelectedCollection = collection;
			// DoEvents lets the queued work of the selection run, so the sections are on screen
			// before text is typed.
			Application.DoEvents();
			return (ENCCollection)collection;
		}

		static TextFieldControl VisibleTextControl(Control control)
		{
			// Depth-first: a control is tested before its children and the first visible match
			// wins; Visible is false when any parent is hidden, and null comes back when nothing
			// matches.
			if (control is TextFieldControl && control.Visible)
				return (TextFieldControl)control;
			foreach (Control child in control.Controls)
			{
				TextFieldControl found = VisibleTextControl(child);
				if (found != null)
					return found;
			}
			return null;
		}

		static string AimText(ICollection collection)
		{
			ISection aim = ((IENSectionSetHost)collection).SectionSet["Aim"];
			// Looks up the Aim section by name, its cell for the "Text" field, and the
			// TextFieldValue kept in the cell's Tag; the cast fails if the Tag holds anything
			// else.
			return ((TextFieldValue)((ENCSectionCell)aim.SectionCells[aim.SectionConfiguration.Fields["Text"]]).Tag).Text;
		}

		/// <summary>Clicks an item of the tree's menu, after the menu has validated itself.</summary>
		static void Click(ConnectionView view, string name)
		{
			ContextMenuStrip menu = ((TreeView)view.Controls.Find("mCollectionsView", true)[0]).ContextMenuStrip;
			menu.Show(view, 1, 1);
			menu.Close();
			// Single fails when the name is missing or used twice anywhere in the menu tree.
			ToolStripItem item = Items(menu.Items).Single(i => i.Name == name);
			Assert.True(item.Enabled && item.Available, name + " is not available");
			item.PerformClick();
		}

		static System.Collections.Generic.IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
		{
			// Pre-order: each item comes before the items of its drop-down, to any depth.
			foreach (ToolStripItem item in items)
			{
				yield return item;
				if (item is ToolStripDropDownItem)
					foreach (ToolStripItem inner in Items(((ToolStripDropDownItem)item).DropDownItems))
						yield return inner;
			}
		}

		[Fact]
		public void NewCollectionTypeAndSectionTypeAreMadeAndShown()
		{
			string config = NewConfig();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ConnectionView view = form.ConnectionView;
				view.BrowseAll();
				view.ShowPath(ConfigurationPath);
				Click(view, "mNewCollectionTypeMenu");
				ICollectionType collectionType = Assert.IsAssignableFrom<ICollectionType>(view.SelectedCollection);
				// The new type takes the name "New Collection Type" until it is renamed.
				Assert.Same(collectionType, view.Connection.CollectionTypes["New Collection Type"]);
				// what the tree's label edit leads to
				((ENCCollection)collectionType).Rename("Reagent");

				view.ShowPath(ConfigurationPath);
				Click(view, "mNewSectionTypeMenu");
				ISectionType sectionType = Assert.IsAssignableFrom<ISectionType>(view.SelectedCollection);
				// A new section type's default data is named after the type.
				Assert.Equal(sectionType.Name, sectionType.DefaultData.Name);
				((ENCCollection)sectionType).Rename("Sample");
				// leaving the new section type saves its form
				view.ShowPath(ConfigurationPath);
				Assert.Equal("Configuration", view.SelectedCollection.Name);
			}
			using (ClientContainerForm form = Open(config, "admin"))
			{
				Assert.NotNull(form.ConnectionView.Connection.CollectionTypes["Reagent"]);
				Assert.NotNull(form.ConnectionView.Connection.SectionTypes["Sample"]);
			}
		}

		[Fact]
		public void AutosaveSavesWhenTheIntervalHasPassed()
		{
			string config = NewConfig();
			using (ClientContainerForm form = Open(config, "user"))
			{
				ENCCollection experiment = Show(form, Experiment1);
				// The connection's private autosaveTimers dictionary, keyed by collection, shows
				// whether a timer is running.
				IDictionary timers = (IDictionary)typeof(ENCConnection).GetField("autosaveTimers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.ConnectionView.Connection);
				VisibleTextControl(form).Text = "Not timed";
				// Without an interval set, typing starts no timer; SaveSelection then clears the
				// edit.
				Assert.Empty(timers);
				form.ConnectionView.SaveSelection();

				// what the Edit Autosave Interval dialog's OK sets: save every 2 minutes
				experiment.MaxAutosaveInterval = 2;
				VisibleTextControl(form).Text = "Autosaved";
				Timer timer = (Timer)timers[experiment];
				int actions = experiment.Actions.Count;
				MethodInfo tick = typeof(Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance);
				// OnTick is invoked directly so the test does not wait for the timer; the first
				// tick leaves the section set unsaved and the second saves it.
				tick.Invoke(timer, new object[] { EventArgs.Empty });
				Assert.False(experiment.SectionSet.Saved);
				tick.Invoke(timer, new object[] { EventArgs.Empty });
				Assert.True(experiment.SectionSet.Saved);
				// After the save the timer is removed and one action is added to the collection's
				// history.
				Assert.Empty(timers);
				Assert.Equal(actions + 1, experiment.Actions.Count);
			}
			using (ClientContainerForm form = Open(config, "user"))
			{
				ICollection experiment = form.ConnectionView.Connection.Collections[Experiment1];
				Assert.Equal("Autosaved", AimText(experiment));
				Assert.Equal(2, experiment.AutosaveInterval);
			}
		}

		/// <summary>Answers the next file dialog of the given title with a file name.</summary>
		static void AnswerFileDialog(string title, string file)
		{
			// Polls every 200 ms; the timer stops and disposes itself once the dialog shows, so it
			// answers one dialog only. The ComboBox is matched by exact type and by the suggested
			// text "Backup.xml", and First throws if either control is missing.
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
				if (dialog == null)
					return;
				timer.Stop();
				timer.Dispose();
				Control[] controls = All(dialog).ToArray();
				controls.First(c => c.GetType() == typeof(ComboBox) && c.Text == "Backup.xml").Text = file;
				((Button)controls.First(c => c is Button && c.Text == "Save")).PerformClick();
			};
			timer.Start();
		}

		static System.Collections.Generic.IEnumerable<Control> All(Control control)
		{
			foreach (Control child in control.Controls)
			{
				yield return child;
				foreach (Control descendant in All(child))
					yield return descendant;
			}
		}

		static string BackUp(ClientContainerForm form, ENCCollection collection, string text)
		{
			string backup = Path.Combine(Path.GetTempPath(), "ENFrameworkTests", Guid.NewGuid().ToString("N") + ".xml");
			VisibleTextControl(form).Text = text;
			AnswerFileDialog("Backup Changes", backup);
			// what the answer Yes to "back up the previously entered data" after a failed save leads to
			typeof(ENCCollection).GetMethod("BackupValidatedChanges", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(collection, null);
			Assert.True(File.Exists(backup));
			return backup;
		}

		[Fact]
		public void RestoreChangesSavesABackup()
		{
			string config = NewConfig();
			using (ClientContainerForm form = Open(config, "user"))
			{
				ENCCollection experiment = Show(form, Experiment1);
				string before = AimText(experiment);
				string backup = BackUp(form, experiment, "Backed up");
				// Refreshing drops the unsaved text, so the backup alone holds "Backed up".
				form.ConnectionView.RefreshSelection();
				Assert.Equal(before, AimText(experiment));

				experiment.RestoreChanges(backup);
				Assert.Equal("Backed up", AimText(experiment));
				// RestoreChanges writes the backup and saves it; the reopen below confirms it.
				Assert.True(experiment.SectionSet.Saved);
			}
			using (ClientContainerForm form = Open(config, "user"))
				Assert.Equal("Backed up", AimText(form.ConnectionView.Connection.Collections[Experiment1]));
		}

		[Fact]
		public void RestoreChangesRefusesAStaleOrForeignBackup()
		{
			using (ClientContainerForm form = Open(NewConfig(), "user"))
			{
				ENCCollection experiment = Show(form, Experiment1);
				string backup = BackUp(form, experiment, "Backed up");
				form.ConnectionView.RefreshSelection();

				ENCCollection other = (ENCCollection)form.ConnectionView.Connection.Collections[new Key("105")];
				// A backup made for key 104 is refused for key 105 with an InvalidDataException
				// naming that experiment.
				Assert.Equal("this file does not contain a backup of experiment \"Experiment 2\"", Assert.Throws<InvalidDataException>(() => other.RestoreChanges(backup)).Message);

				VisibleTextControl(form).Text = "Saved since";
				form.ConnectionView.SaveSelection();
				// Once the experiment is saved after the backup, restore refuses and leaves the
				// newer text.
				Assert.Equal("the contents of experiment \"Experiment 1\" have been modified since this backup", Assert.Throws<InvalidOperationException>(() => experiment.RestoreChanges(backup)).Message);
				Assert.Equal("Saved since", AimText(experiment));
			}
		}

		[Fact]
		public void RefreshDiscardsUnsavedChangesOfOneCollection()
		{
			using (ClientContainerForm form = Open(NewConfig(), "user"))
			{
				ENCCollection experiment = Show(form, Experiment1);
				VisibleTextControl(form).Text = "Kept";
				form.ConnectionView.SaveSelection();
				VisibleTextControl(form).Text = "Discarded";
				Click(form.ConnectionView, "refreshCollectionMenu");
				Application.DoEvents();
				Assert.True(experiment.SectionSet.Saved);
				Assert.Equal("Kept", AimText(experiment));
				// Refresh brings back the last saved text in both the collection and the control.
				Assert.Equal("Kept", VisibleTextControl(form).Text);
			}
		}
	}
}
