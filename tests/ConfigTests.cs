/*
 * Each test takes a new notebook path, opens it as "admin" or "user", acts through private forms,
 * controls and members that Driver's New, Call and Field reach by reflection, then often reopens
 * the same file to check what was written. A refused action is checked by the exception it throws:
 * SecurityException, FrameworkException, InvalidOperationException or ConnectionException. Because
 * the two Open overloads below are members of this class, every call to Open here resolves to them
 * rather than to anything imported with using static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;
using static LanveTec.ENFramework.Client.Tests.Driver;


namespace LanveTec.ENFramework.Client.Tests
{
	/// <summary>
	/// The jobs of the main window's collection menu: collection properties, configuration,
	/// sessions, user info, inboxes, help and about.
	/// </summary>
	public class ConfigTests
	{
		static ClientContainerForm Open(string config, string user, string password)
		{
			// CreateDirectory does nothing when the folder already exists, so a second Open on the
			// same file is harmless.
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			ClientContainerForm form = new ClientContainerForm();
			// The form is returned without being shown; callers work through its ConnectionView
			// and dispose the form to end the connection.
			form.ConnectionView.OpenCentralConnection(null, null, config, user, password, LogModes.NonInteractive);
			return form;
		}

		static ClientContainerForm Open(string config, string user)
		{
			// The password defaults to the user name, so "admin" logs in with "admin" and "user"
			// with "user"; UserInfoChangesThePassword relies on this when it expects "user" to be
			// refused after the change.
			return Open(config, user, user);
		}

		static ITransitionType TransitionType(IConnection connection, string name)
		{
			// Walks every state of every collection type and returns the first transition type
			// with the name, or null when none matches; callers pass the result on without
			// checking it.
			foreach (ICollectionType collectionType in connection.CollectionTypes)
				foreach (IState state in collectionType.States)
					foreach (ITransitionType transitionType in state.TransitionTypes)
						if (transitionType.Name == name)
							return transitionType;
			return null;
		}

		static ICollectionType CollectionType(IConnection connection, string name)
		{
			// Returns the first collection type with the name, or null when there is none.
			foreach (ICollectionType collectionType in connection.CollectionTypes)
				if (collectionType.Name == name)
					return collectionType;
			return null;
		}

		[Fact]
		public void CollectionPropertiesChangesAreSavedAndReadBack()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				IConnection connection = form.ConnectionView.Connection;
				ICollection projects = connection.Collections[new Key(103)];
				ICollection administrator = connection.Collections[new Key(101)];

				// the properties form lists the folder's own grant and the one it inherits from the notebook
				using (Form properties = (Form)New("CollectionPropertiesForm"))
				{
					// The properties form is only initialized, never shown, which is enough for
					// its two list views to be filled.
					Call(properties, "Initialize", projects, connection, true);
					Assert.Equal("Ordinary User", Field<ListView>(properties, "mTargetListView").Items[0].Text);
					Assert.Equal("Ordinary User", Field<ListView>(properties, "mInheritedListView").Items[0].Text);
				}
				// Grant...: the access picker grants Read on all types of collections
				using (Form picker = (Form)New("AccessPickerForm"))
				{
					Call(picker, "Initialize", projects, administrator);
					// Calling the OK handler directly makes the grant without showing the picker;
					// the later sequence assertion expects it after the existing grant, since
					// Assert.Equal compares order too.
					Call(picker, "mOKButton_Click", null, EventArgs.Empty);
				}
				projects.TransitionTypeGrants.Add(TransitionType(connection, "Close"), new Key(2), administrator);
				projects.InheritsSecurity = false;
				projects.MaxAutosaveInterval = 5;
			}
			// Reopening the file shows the grants, the inheritance flag and the interval were
			// saved, not only held in memory.
			using (ClientContainerForm form = Open(config, "admin"))
			{
				ICollection projects = form.ConnectionView.Connection.Collections[new Key(103)];
				List<string> grants = new List<string>();
				foreach (IPrivilegeInstance grant in projects.CollectionGrants.Items)
					grants.Add(grant.Target.Name + " " + grant.Privilege.Name);
				Assert.Equal(new[] { "Ordinary User Write", "Administrator Read" }, grants);
				// Assert.Single fails on zero or several transition grants and otherwise returns
				// the only one.
				IPrivilegeInstance transitionGrant = Assert.Single(projects.TransitionTypeGrants.Items);
				Assert.Equal("Close", transitionGrant.TransitionType.Name);
				Assert.False(projects.InheritsSecurity);
				Assert.Equal(5, projects.AutosaveInterval);
				// the interval holds for the experiments the folder contains
				Assert.Equal(5, form.ConnectionView.Connection.Collections[new Key(104)].AutosaveInterval);
			}
		}

		[Fact]
		public void AWriterMayNotGrantAccess()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "user"))
			{
				IConnection connection = form.ConnectionView.Connection;
				ICollection projects = connection.Collections[new Key(103)];
				// The lambdas delay the calls, so the TransitionType lookup also happens inside
				// the assertion.
				Assert.Throws<SecurityException>(() => projects.CollectionGrants.Add(new Key(2), connection.Collections[new Key(102)]));
				Assert.Throws<SecurityException>(() => projects.TransitionTypeGrants.Add(TransitionType(connection, "Close"), new Key(2), connection.Collections[new Key(102)]));
			}
		}

		[Fact]
		public void ConfigurationChangesShowInNewCollections()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				IConnection connection = form.ConnectionView.Connection;
				using (Form admin = (Form)New("frmAdmin"))
				{
					Call(admin, "Initialize", connection);
					// System Options: the product name text box is saved when it is left
					TextBox productName = Field<TextBox>(Field<UserControl>(admin, "mSystemOptionsCtl"), "mProductNameTextBox");
					productName.Text = "Lab Book";
					// The Validating handler is called with a fresh CancelEventArgs, as leaving
					// the box would, because that handler is what saves the value.
					Call(Field<UserControl>(admin, "mSystemOptionsCtl"), "parameterTextBox_Validating", productName, new System.ComponentModel.CancelEventArgs());
				}
				// Collection Type "Folder": the settings control saves its check boxes
				ICollectionType folder = CollectionType(connection, "Folder");
				using (UserControl control = ((LanveTec.Controls.IManagedObject)folder).CreateControl())
				{
					Field<CheckBox>(control, "mIsAuditableCheckBox").Checked = true;
					((LanveTec.Controls.IManagedControl)control).ValidateData();
				}
				// a new state of the experiments
				((LanveTec.Controls.IManagedCollection)CollectionType(connection, "Experiment").States).Add();
			}
			using (ClientContainerForm form = Open(config, "admin"))
			{
				IConnection connection = form.ConnectionView.Connection;
				Assert.Equal("Lab Book", connection.GetParameterValue("Product Name"));
				Assert.Equal(3, CollectionType(connection, "Experiment").States.Count);
				ENCCollection projects = (ENCCollection)connection.Collections[new Key(103)];
				ICollection added = projects.AddCollection(CollectionType(connection, "Folder"), false, true, connection.LoggedInUserKey, "Archive", null);
				// The new folder is made after reopening, so its IsAuditable shows the saved type
				// setting, not an in-memory one.
				Assert.True(added.IsAuditable);
			}
		}

		[Fact]
		public void AnOrdinaryUserMayNotConfigure()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "user"))
			{
				IConnection connection = form.ConnectionView.Connection;
				ICollectionType folder = CollectionType(connection, "Folder");
				Assert.False(folder.IsEditable);
				// The property set succeeds for the user; only SaveConfiguration is expected to
				// throw.
				folder.GetType().GetProperty("IsAuditableType").SetValue(folder, true);
				Assert.Throws<SecurityException>(() => Call(folder, "SaveConfiguration"));
				FrameworkException refused = Assert.Throws<FrameworkException>(() => ((ENCConnection)connection).SetParameterValue("Product Name", "Mine"));
				Assert.Contains("administrator", refused.Message);
			}
		}

		[Fact]
		public void SessionManagerEndsAnotherSession()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm userForm = Open(config, "user"))
			using (ClientContainerForm adminForm = Open(config, "admin"))
			{
				IConnection user = userForm.ConnectionView.Connection;
				IConnection admin = adminForm.ConnectionView.Connection;
				// An administrator cannot close its own session this way; this throws
				// InvalidOperationException.
				Assert.Throws<InvalidOperationException>(() => ((ENCSession)admin.Session).Close());

				// the session manager lists both sessions; the administrator ends the user's
				using (Form manager = (Form)New("frmSessionManager"))
				{
					Call(manager, "Initialize", admin);
					DataGridView grid = Field<DataGridView>(manager, "mGrid");
					// Two rows, one per open connection, since the user's form was opened first
					// and is still open.
					Assert.Equal(2, grid.Rows.Count);
					DataGridViewRow userRow = null;
					// The row whose tagged session key matches the user's is kept; if none
					// matched, userRow would stay null.
					foreach (DataGridViewRow row in grid.Rows)
						if (((ISession)row.Tag).Key == user.Session.Key)
							userRow = row;
					Call(manager, "EndSession", userRow);
					Assert.Equal(1, grid.Rows.Count);
				}
				// The ended session's key no longer appears in the saved file.
				Assert.DoesNotContain("key=\"" + user.Session.Key + "\"", File.ReadAllText(config));
			}
		}

		[Fact]
		public void AnOrdinaryUserMayNotEndAnotherSession()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm adminForm = Open(config, "admin"))
			using (ClientContainerForm userForm = Open(config, "user"))
			{
				IConnection user = userForm.ConnectionView.Connection;
				IConnection admin = adminForm.ConnectionView.Connection;
				ENCSession adminSession = null;
				// The user's connection lists all open sessions through a non-public property,
				// which is how it can reach the administrator's session at all.
				foreach (ENCSession session in (IList<ENCSession>)user.GetType().GetProperty("OpenSessions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(user))
					if (session.Key == admin.Session.Key)
						adminSession = session;
				Assert.NotNull(adminSession);
				Assert.Throws<FrameworkException>(() => adminSession.Close());
			}
		}

		[Fact]
		public void UserInfoChangesThePassword()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "user"))
			{
				IConnection connection = form.ConnectionView.Connection;
				using (Form userInfo = (Form)New("frmUserInfo"))
				{
					Call(userInfo, "Initialize", connection, connection.People[connection.LoggedInUserKey]);
					Assert.True(Field<TextBox>(userInfo, "mPasswordTextBox").Visible || !userInfo.Visible);
					Field<TextBox>(userInfo, "mPasswordTextBox").Text = "secret";
					Field<TextBox>(userInfo, "mConfirmPasswordTextBox").Text = "secret";
					// The OK handler checks the two matching boxes and sets DialogResult, which is
					// asserted next.
					Call(userInfo, "mOKButton_Click", null, EventArgs.Empty);
					Assert.Equal(DialogResult.OK, userInfo.DialogResult);
				}
			}
			// Dispose is reached only if the old password were accepted; the expected
			// ConnectionException skips it.
			Assert.Throws<ConnectionException>(() => Open(config, "user", "user").Dispose());
			using (ClientContainerForm form = Open(config, "user", "secret"))
				Assert.Equal("Ordinary User", form.ConnectionView.Connection.People[form.ConnectionView.Connection.LoggedInUserKey].Name);
		}

		[Fact]
		public void ASectionSentToAnInboxArrives()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "admin"))
			{
				IConnection connection = form.ConnectionView.Connection;
				ISection aim = connection.Collections[new Key(104)].SectionSet[0];
				IInbox inbox = connection.Collections[new Key(102)].Inbox;
				((ENCInbox)inbox).AddSection(aim);
				// The inbox of key 102 holds exactly the one section sent.
				Assert.Equal(1, ((ENCInbox)inbox).SectionSet.Count);
			}
			using (ClientContainerForm form = Open(config, "user"))
			{
				// Logging in as "user" and finding the section in the home inbox shows it was
				// saved to the file and that key 102 is that user's home.
				ICollection home = form.ConnectionView.Connection.LoggedInUserHomeCollection;
				Assert.True(home.HasInboxSections);
				ISection received = ((ENCInbox)home.Inbox).SectionSet[0];
				Assert.Equal("Aim", received.Name);
				((ENCInbox)home.Inbox).RemoveSection(received);
				// Removing the only section clears HasInboxSections.
				Assert.False(home.HasInboxSections);
			}
		}

		[Fact]
		public void HelpSaysWhenItsFileIsMissing()
		{
			string config = LoginTests.NewNotebookPath();
			using (ClientContainerForm form = Open(config, "user"))
			{
				form.ConnectionView.HelpFile = "Missing Guide.chm";
				// ShowHelp throws rather than failing silently, and its message names the file
				// looked for.
				FileNotFoundException missing = Assert.Throws<FileNotFoundException>(() => form.ConnectionView.ShowHelp());
				Assert.Contains("Missing Guide.chm", missing.Message);
			}
		}
	}
}
