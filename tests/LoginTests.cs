/*
 * Logs in to a fresh notebook in each test and checks which connection the connection view holds
 * after a good and after a wrong password. NewNotebookPath, which the other test classes also use,
 * builds a file path under a new GUID folder in the temp directory; callers create that folder
 * before opening.
 */
using System;
using System.IO;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;

namespace LanveTec.ENFramework.Client.Tests
{
	public class LoginTests
	{
		internal static string NewNotebookPath()
		{
			// The "N" format gives 32 hex digits without hyphens, which makes a unique folder
			// name.
			return Path.Combine(Path.GetTempPath(), "ENFrameworkTests", Guid.NewGuid().ToString("N"), "Notebook.xml");
		}

		[Fact]
		public void LoginShowsTheHomeCollection()
		{
			string config = NewNotebookPath();
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			using (ClientContainerForm form = new ClientContainerForm())
			{
				form.ConnectionView.OpenCentralConnection(null, null, config, "admin", "admin", LogModes.NonInteractive);
				IConnection connection = form.ConnectionView.Connection;
				Assert.NotNull(connection);
				// After login the view selects the user's home collection; the two are compared by
				// key.
				Assert.Equal(connection.LoggedInUserHomeCollection.Key, ((IENKeyedObject)form.ConnectionView.SelectedCollection).Key);
			}
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			string config = NewNotebookPath();
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			using (ClientContainerForm form = new ClientContainerForm())
			{
				ConnectionException refused = Assert.Throws<ConnectionException>(() => form.ConnectionView.OpenCentralConnection(null, null, config, "user", "wrong", LogModes.NonInteractive));
				Assert.Contains("password", refused.Message);
				// A refused login leaves the view without any connection.
				Assert.Null(form.ConnectionView.Connection);
			}
		}
	}
}
