/*
 * Exercises the notebook client's offline mode through a real ClientContainerForm. Each test uses
 * WorkOffline to log in as user, add an Offline collection holding Experiment 1 and switch
 * offline. The tests then check four paths: offline edits sent on Connect through the reconcile
 * dialog, a wrong password on Connect, reopening the offline store after a failed central login,
 * and password checks that tell non-ASCII letters apart. Tests that reopen the store dispose the
 * first form and keep only the notebook path and database GUID to start a second form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;

namespace LanveTec.ENFramework.Client.Tests
{
	public class OfflineTests
	{
		// logs in as user, puts Experiment 1 into a new Offline collection of the home collection and works offline
		private static ENCConnection WorkOffline(ClientContainerForm form, string config)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			form.ConnectionView.OpenCentralConnection(null, null, config, "user", "user", LogModes.NonInteractive);
			ENCConnection connection = (ENCConnection)form.ConnectionView.Connection;
			// The result is cast to ENCCollection to reach AddReference, which links the existing
			// Experiment 1 (key 104) instead of copying it.
			ICollection offline = form.ConnectionView.AddCollection(connection.CollectionTypes.OfflineCollectionType, false);
			((ENCCollection)offline).AddReference(connection.Collections[new Key(104)]);
			// Called last, after the Offline collection holds the reference, so the offline
			// session starts with Experiment 1 in it.
			connection.WorkOffline();
			return connection;
		}

		private static ISection FirstSection(ICollection collection)
		{
			// Reaches the sections through IENSectionSetHost and returns the first; First throws
			// InvalidOperationException if the collection has no sections.
			return ((IEnumerable<ISection>)((IENSectionSetHost)collection).SectionSet).First();
		}

		[Fact]
		public void ChangesMadeOfflineAreSynchronizedOnConnect()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ENCConnection connection = WorkOffline(form, config);
				ICollection experiment = connection.Collections[new Key(104)];
				FirstSection(experiment).Name = "Aim (written offline)";
				connection.SaveCollection(experiment);
				// a collection made offline, in the Offline collection
				ENCCollection offlineCollection = (ENCCollection)connection.LoggedInUserHomeCollection.Children.Select(r => r.Target).Single(c => c.CollectionType.Name == "Offline");
				offlineCollection.AddCollection(experiment.CollectionType, false, true, connection.LoggedInUserKey, "Made Offline", null);
				// The offline edit is not yet in the notebook file; it appears there only after
				// Connect synchronizes, as asserted below.
				Assert.DoesNotContain("Aim (written offline)", File.ReadAllText(config));

				// Connect shows the changes to synchronize; its Synchronize button sends them
				List<string> listed = new List<string>();
				// A Windows Forms timer ticks on the UI message loop, so it still fires while
				// Connect waits in a modal dialog.
				Timer synchronize = new Timer { Interval = 200 };
				synchronize.Tick += delegate
				{
					// ToList copies the matches first, because clicking the accept button can
					// close the form and change Application.OpenForms during the loop.
					foreach (Form reconcile in Application.OpenForms.Cast<Form>().Where(f => f.Name == "frmReconcile").ToList())
					{
						// Each row is recorded as its first and second column, such as "Experiment
						// 1: Content Changed".
						foreach (ListViewItem item in reconcile.Controls.OfType<ListView>().Single().Items)
							listed.Add(item.Text + ": " + item.SubItems[1].Text);
						((Button)reconcile.AcceptButton).PerformClick();
					}
				};
				synchronize.Start();
				try
				{
					connection.Connect("user", "user");
				}
				finally
				{
					// Stopping in finally keeps the timer from clicking dialogs after Connect
					// returns or throws.
					synchronize.Stop();
				}
				Assert.True(connection.IsConnected);
				// Compared in the list view's row order: the content change first, then the
				// collection made offline.
				Assert.Equal(new[] { "Experiment 1: Content Changed", "Made Offline: New Experiment" }, listed);
				Assert.Contains("Aim (written offline)", File.ReadAllText(config));
				XmlDocument store = new XmlDocument();
				store.Load(config);
				// Assert.Single fails unless exactly one collectionType element is stored for the
				// synchronized collection.
				Assert.Single(store.SelectNodes("/notebook/collection[@name='Made Offline']/collectionType"));

				// the offline store keeps the Offline collection's contents for the next time
				connection.WorkOffline();
				ICollection offline = connection.LoggedInUserHomeCollection.Children.Select(r => r.Target).Single(c => c.CollectionType.Name == "Offline");
				// Both children must survive going offline again, in this order.
				Assert.Equal(new[] { "Experiment 1", "Made Offline" }, offline.Children.Select(r => r.Target.Name));
			}
		}

		[Fact]
		public void AWrongPasswordDoesNotGoOnline()
		{
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ENCConnection connection = WorkOffline(form, LoginTests.NewNotebookPath());
				// the Connect dialog asks for the password of the logged in user, whom the session still knows offline
				Assert.Equal("user", connection.People[connection.LoggedInUserKey].UserName);
				ConnectionException refused = Assert.Throws<ConnectionException>(() => connection.Connect("user", "wrong"));
				Assert.Contains("the user name or the password is not correct", refused.Message);
				Assert.False(connection.IsConnected);
			}
		}

		[Fact]
		public void AFailedLoginOpensTheOfflineStoreOfTheDatabase()
		{
			string config = LoginTests.NewNotebookPath();
			string dbGuid;
			using (ClientContainerForm form = new ClientContainerForm())
				dbGuid = WorkOffline(form, config).DBGuid;

			using (ClientContainerForm form = new ClientContainerForm())
			{
				// the store has the user: the login that fails offers to work offline, which a non-interactive login declines
				Assert.Throws<OperationCanceledException>(() => form.ConnectionView.OpenCentralConnection(dbGuid, null, config, "user", "wrong", LogModes.NonInteractive));
				Assert.Null(form.ConnectionView.Connection);
				// accepting opens the offline connection, with the password the store knows
				Assert.Throws<ConnectionException>(() => form.ConnectionView.OpenOfflineConnection(dbGuid, null, config, "user", "wrong", LogModes.NonInteractive));
				form.ConnectionView.OpenOfflineConnection(dbGuid, null, config, "user", "user", LogModes.NonInteractive);
				IConnection connection = form.ConnectionView.Connection;
				Assert.False(((ENCConnection)connection).IsConnected);
				// Key 102 is the home collection the store recorded for user, read back while not
				// connected.
				Assert.Equal(new Key(102), connection.LoggedInUserHomeCollection.Key);
				Assert.Contains("My experiment", connection.LoggedInUserHomeCollection.Children.Select(r => r.Name));
			}
		}

		[Fact]
		public void TheOfflineStoreTellsPasswordsApartByEveryLetter()
		{
			string config = LoginTests.NewNotebookPath();
			string dbGuid;
			using (ClientContainerForm form = new ClientContainerForm())
				dbGuid = WorkOffline(form, config).DBGuid;
			XmlDocument notebook = new XmlDocument();
			notebook.Load(config);
			((XmlElement)notebook.SelectSingleNode("//person[@loginID='user']")).SetAttribute("password", "grüße");
			notebook.Save(config);
			using (ClientContainerForm form = new ClientContainerForm())
				form.ConnectionView.OpenCentralConnection(dbGuid, null, config, "user", "grüße", LogModes.NonInteractive);

			using (ClientContainerForm form = new ClientContainerForm())
			{
				// "grøße" differs from "grüße" in one letter at the same length, so only a
				// comparison of every letter refuses it.
				Assert.Throws<ConnectionException>(() => form.ConnectionView.OpenOfflineConnection(dbGuid, null, config, "user", "grøße", LogModes.NonInteractive));
				form.ConnectionView.OpenOfflineConnection(dbGuid, null, config, "user", "grüße", LogModes.NonInteractive);
				Assert.False(((ENCConnection)form.ConnectionView.Connection).IsConnected);
			}
		}
	}
}
