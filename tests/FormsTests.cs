/*
 * Opens the logged-in main window and drives modal dialogs from the connection view, checking each
 * dialog's type and the texts it shows. ShowModal starts a 100 ms WinForms timer and then runs the
 * command. The modal call pumps messages, so the timer's ticks fire inside it: each tick records
 * every visible form other than the main one and closes it, which lets the modal call return. Each
 * record is a dictionary keyed by "type", "text" and the names of all named descendant controls,
 * so a test can read a label by its field name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;

namespace LanveTec.ENFramework.Client.Tests
{
	public class FormsTests
	{
		[Fact]
		public void AboutBoxOpensWithTheProductNameAndVersion()
		{
			using (ClientContainerForm form = LoggedIn("user"))
			{
				// ShowApplicationInfo stays in its modal loop until the timer closes the about
				// box, so seen is already filled when it returns.
				List<Dictionary<string, string>> seen = ShowModal(form, form.ConnectionView.ShowApplicationInfo);

				Assert.Equal(new[] { "AboutBoxForm" }, seen.Select(f => f["type"]));
				string productName = seen[0]["mProductNameLabel"];
				// An empty product name would turn the title check below into a plain comparison
				// with "About ".
				Assert.NotEqual("", productName);
				Assert.Equal("About " + productName, seen[0]["text"]);
				Assert.Equal("ENFramework Client " + typeof(ConnectionView).Assembly.GetName().Version, seen[0]["mClientVersionLabel"]);
			}
		}

		// the dialogs the connection view opens whose forms read a resource file
		[Theory]
		[InlineData("ShowUserInfo", "frmUserInfo")]
		[InlineData("ShowSessions", "frmSessionManager")]
		[InlineData("ShowActionProperties", "frmActionProperties")]
		public void ResourcedDialogOpensFromTheConnectionView(string command, string dialog)
		{
			using (ClientContainerForm form = LoggedIn("admin"))
			{
				ConnectionView view = form.ConnectionView;
				// The command is chosen by name because InlineData cannot carry delegates.
				// ShowUserInfo needs the logged-in user's key, while the other two are method
				// groups; the cast to Action gives the conditional operator a common type.
				Action show = command == "ShowUserInfo" ? () => view.ShowUserInfo(view.Connection.LoggedInUserKey)
					: command == "ShowSessions" ? (Action)view.ShowSessions : view.ShowActionProperties;

				Assert.Equal(new[] { dialog }, ShowModal(form, show).Select(f => f["type"]));
			}
		}

		private static ClientContainerForm LoggedIn(string user)
		{
			// Each call gets a new notebook path, so no two tests share a store.
			string config = LoginTests.NewNotebookPath();
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			ClientContainerForm form = new ClientContainerForm();
			form.ConnectionView.OpenCentralConnection(null, null, config, user, user, LogModes.NonInteractive);
			form.Show();
			return form;
		}

		// runs show, which opens modal dialogs; notes the type, title and named controls' texts of each
		// one once it shows (an error box too) and closes it
		private static List<Dictionary<string, string>> ShowModal(Form main, Action show)
		{
			List<Dictionary<string, string>> seen = new List<Dictionary<string, string>>();
			// The timer is disposed as soon as show returns, so no tick runs after this call.
			using (Timer timer = new Timer())
			{
				timer.Interval = 100;
				timer.Tick += delegate
				{
					// OpenForms is copied first, because closing a form can change that collection
					// while the loop runs.
					foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
					{
						// Every visible form except the main window counts, so an error box that
						// show opens is recorded as well.
						if (open != main && open.Visible)
						{
							Dictionary<string, string> texts = new Dictionary<string, string>();
							texts["type"] = open.GetType().Name;
							texts["text"] = open.Text;
							AddTexts(open, texts);
							seen.Add(texts);
							open.Close();
						}
					}
				};
				timer.Start();
				show();
			}
			return seen;
		}

		private static void AddTexts(Control parent, Dictionary<string, string> texts)
		{
			foreach (Control control in parent.Controls)
			{
				// Unnamed controls are not used as keys but are still searched, so named controls
				// inside panels are found; a later control with the same name overwrites an
				// earlier one.
				if (control.Name.Length > 0)
					texts[control.Name] = control.Text;
				AddTexts(control, texts);
			}
		}
	}
}
