/*
 * Drives section editing in a collection through the main window, then checks each result in a
 * second window opened on the same notebook file. Open shows the form, logs in, selects a
 * collection and pumps messages so the view can build its section controls, then returns the
 * collection's section set. VisibleTextControl finds the first visible text field control by a
 * depth-first search, and Text reads a cell's text through the cell's tag. Refused operations are
 * checked to leave the section set saved and unchanged.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;

namespace LanveTec.ENFramework.Client.Tests
{
	public class SectionsTests
	{
		/// <summary>
		/// Keys of the two sample collections the tests open; the test that uses Experiment2
		/// expects it to refuse changes.
		/// </summary>
		private static readonly Key Experiment1 = new Key("104");
		private static readonly Key Experiment2 = new Key("105");

		/// <summary>Logs in to the notebook and shows a collection's sections, as a click in the tree does.</summary>
		private static ISectionSet Open(ClientContainerForm form, string config, string user, Key collectionKey)
		{
			form.Show();
			form.ConnectionView.OpenCentralConnection(null, null, config, user, user, LogModes.NonInteractive);
			ICollection collection = form.ConnectionView.Connection.Collections[collectionKey];
			form.ConnectionView.SelectedCollection = collection;
			// Pending window messages are processed so the section view reflects the new selection
			// before callers search its controls.
			Application.DoEvents();
			return ((IENSectionSetHost)collection).SectionSet;
		}

		private static string NewConfig()
		{
			string config = LoginTests.NewNotebookPath();
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			return config;
		}

		private static TextFieldControl VisibleTextControl(Control control)
		{
			// A control is checked before its children, so the first visible text control in
			// control order is returned. A control inside a hidden parent also reports Visible as
			// false.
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

		private static string Text(ISection section, string fieldName)
		{
			// Cells are indexed by the field object from the section's configuration, which is
			// looked up by field name; the cell's Tag holds a TextFieldValue.
			ISectionCell cell = section.SectionCells[section.SectionConfiguration.Fields[fieldName]];
			return ((TextFieldValue)((ENCSectionCell)cell).Tag).Text;
		}

		[Fact]
		public void SectionsAreAddedEditedRenamedMovedAndRemoved()
		{
			string config = NewConfig();
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ISectionSet sections = Open(form, config, "user", Experiment1);
				ConnectionView view = form.ConnectionView;
				Assert.Same(sections["Aim"], view.SelectedSection);
				// Writing into the visible text field edits the selected Aim section.
				VisibleTextControl(form).Text = "Measure the melting point twice.";
				// The added Text section becomes the selection once messages are pumped, so the
				// next visible text control belongs to it.
				ISection added = view.AddSection(view.Connection.SectionTypes["Text"], null);
				Application.DoEvents();
				Assert.Same(added, view.SelectedSection);
				VisibleTextControl(form).Text = "It melts at 121.5";
				((ENCSection)added).Rename("Conclusion");
				((ENCSectionSet)sections).MoveSection(added, -1);
				view.SectionSetView.DeleteSectionTask(sections["Measurement"]);
				// SaveSelection stores the changes so the second window, which reads the same
				// config, sees them.
				view.SaveSelection();
				Assert.True(sections.Saved);
			}
			// A new window reloads from the notebook file, so the checks below test what was
			// stored, not the first window's objects.
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ISectionSet sections = Open(form, config, "user", Experiment1);
				Assert.Equal(2, sections.Count);
				Assert.Equal("Aim", sections[0].Name);
				Assert.Equal("Conclusion", sections[1].Name);
				Assert.Equal("Measure the melting point twice.", Text(sections[0], "Text"));
				Assert.Equal("It melts at 121.5", Text(sections[1], "Text"));
			}
		}

		[Fact]
		public void RenamingToANameInUseIsRefused()
		{
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ISectionSet sections = Open(form, NewConfig(), "user", Experiment1);
				ENCSection aim = (ENCSection)sections["Aim"];
				// Name clashes ignore case: "measurement" collides with the existing Measurement
				// section.
				ArgumentException refused = Assert.Throws<ArgumentException>(() => aim.Rename("measurement"));
				Assert.Equal("the name \"measurement\" is already in use", refused.Message);
				Assert.Equal("Aim", aim.Name);
				// A refused rename keeps both the old name and the saved state.
				Assert.True(sections.Saved);
			}
		}

		[Fact]
		public void AClosedExperimentTakesNoNewSectionAndNoChange()
		{
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ISectionSet sections = Open(form, NewConfig(), "admin", Experiment2);
				ISection defaultData = form.ConnectionView.Connection.SectionTypes["Text"].DefaultData;
				// Duplicating into this collection is refused before anything is added, as the
				// count and Saved checks below confirm.
				InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => ((ENCSectionSet)sections).DuplicateSection(defaultData, null, -1));
				Assert.Contains("in its current state", refused.Message);
				ISectionCell cell = sections[0].SectionCells[sections[0].SectionConfiguration.Fields["Text"]];
				Assert.False(cell.IsEditable);
				// IsEditable reports false, and setting the text also throws.
				Assert.Throws<InvalidOperationException>(() => ((TextFieldValue)((ENCSectionCell)cell).Tag).Text = "Reopened");
				Assert.Equal(1, sections.Count);
				Assert.True(sections.Saved);
			}
		}

		[Fact]
		public void ASectionPickedInTheSectionPickerIsAddedAsACopy()
		{
			string config = NewConfig();
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ISectionSet sections = Open(form, config, "user", Experiment1);
				IConnection connection = form.ConnectionView.Connection;
				ICollection root = connection.LoggedInUserHomeCollection;
				// the picker is modal: choose the section in its view and press its OK button once it shows
				Timer timer = new Timer();
				timer.Interval = 100;
				timer.Tick += delegate
				{
					timer.Stop();
					Form picker = Application.OpenForms["frmSectionPicker"];
					ConnectionView pickerView = (ConnectionView)picker.Controls["mConnectionView"];
					pickerView.SelectedCollection = sections.Collection;
					pickerView.SelectedSection = sections["Aim"];
					((Button)picker.Controls["mOKButton"]).PerformClick();
				};
				timer.Start();
				// PickSection blocks until the timer presses OK; it returns the same section
				// object that the main window's set holds.
				ISection picked = ObjectPicker.PickSection(connection, ref root, null, null);
				Assert.Same(sections["Aim"], picked);
				// The copy's name is the source name with "Copy of " in front.
				ISection copy = form.ConnectionView.SectionSetView.DuplicateSection(picked);
				Assert.Equal("Copy of Aim", copy.Name);
				form.ConnectionView.SaveSelection();
			}
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ISectionSet sections = Open(form, config, "user", Experiment1);
				Assert.Equal(3, sections.Count);
				// The copy gets its own key but keeps the same text.
				Assert.NotEqual(sections["Aim"].Key, sections["Copy of Aim"].Key);
				Assert.Equal(Text(sections["Aim"], "Text"), Text(sections["Copy of Aim"], "Text"));
			}
		}

		[Fact]
		public void ANoteIsWrittenReadAndRemoved()
		{
			string config = NewConfig();
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ISectionSet sections = Open(form, config, "user", Experiment1);
				ENCSection aim = (ENCSection)sections["Aim"];
				// The note element is created in a separate document and attached to the Aim
				// section's text cell, which becomes the noted object.
				XmlElement note = new XmlDocument().CreateElement("note");
				note.InnerText = "Check the thermometer.";
				aim.AddNote((IENNotedObject)aim.SectionCells[aim.SectionConfiguration.Fields["Text"]], note);
				ENCSection added = (ENCSection)form.ConnectionView.AddSection(form.ConnectionView.Connection.SectionTypes["Text"], null);
				// The newly added section has not been saved, so attaching a note to its cell is
				// refused.
				InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => added.AddNote((IENNotedObject)added.SectionCells[added.SectionConfiguration.Fields["Text"]], (XmlElement)note.CloneNode(true)));
				Assert.Contains("have been saved", refused.Message);
			}
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ENCSection aim = (ENCSection)Open(form, config, "user", Experiment1)["Aim"];
				// After the reload, the saved note is still tied to Aim's text cell.
				IENNotedObject noted = Assert.Single(aim.NotedObjects);
				Assert.Same(aim.SectionCells[aim.SectionConfiguration.Fields["Text"]], noted);
				// The note's text is held in the note node's text child.
				Assert.Equal("Check the thermometer.", noted.NoteNode.SelectSingleNode("text()").Value);
				// The removal is checked by the third window, which finds no noted objects.
				aim.RemoveNote(noted);
			}
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ENCSection aim = (ENCSection)Open(form, config, "user", Experiment1)["Aim"];
				Assert.Empty(aim.NotedObjects);
			}
		}
	}
}
