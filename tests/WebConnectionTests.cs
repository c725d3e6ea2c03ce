/*
 * Runs the client against the service front started as a separate mono process and reached over
 * HTTP. The constructor picks a free loopback port, starts ENServiceFront.exe on it and waits for
 * its first output line; Dispose kills the process and waits for it to end. xUnit builds a new
 * instance for each test, so each test gets its own process. The tests log in by URL and check
 * that a rename persists across two forms, that a wrong password is refused, and that a session
 * closed by another user comes back as ConnectionException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using LanveTec.ENFramework;
using LanveTec.ENFramework.Client;
using Xunit;

namespace LanveTec.ENFramework.Client.Tests
{
	public class WebConnectionTests : IDisposable
	{
		private readonly Process mFront;
		private readonly Uri mUrl;

		/// <summary>Starts the web-service front of stubs/ on a free loopback port.</summary>
		public WebConnectionTests()
		{
			// Binding port 0 lets the system choose a free port; the listener is stopped again so
			// that the front can bind the same port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ENServiceFront.exe") + "\" " + port);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			mFront = Process.Start(start);
			mFront.StandardOutput.ReadLine(); // the front says where it listens once it does
			mUrl = new Uri("http://localhost:" + port + "/ENService/ENService.asmx");
		}

		public void Dispose()
		{
			mFront.Kill();
			mFront.WaitForExit();
			mFront.Dispose();
		}

		[Fact]
		public void LoginByUrlShowsTheHomeCollectionAndARenameLasts()
		{
			string config = LoginTests.NewNotebookPath();
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			using (ClientContainerForm form = new ClientContainerForm())
			{
				form.ConnectionView.OpenCentralConnection(null, mUrl, config, "admin", "admin", LogModes.NonInteractive);
				IConnection connection = form.ConnectionView.Connection;
				// After login by URL the selection is the logged-in user's home collection.
				Assert.Equal(connection.LoggedInUserHomeCollection.Key, ((IENKeyedObject)form.ConnectionView.SelectedCollection).Key);
				((ENCCollection)connection.Collections[new Key(105)]).Rename("Renamed by URL");
			}
			using (ClientContainerForm form = new ClientContainerForm())
			{
				form.ConnectionView.OpenCentralConnection(null, mUrl, config, "admin", "admin", LogModes.NonInteractive);
				Assert.Equal("Renamed by URL", form.ConnectionView.Connection.Collections[new Key(105)].Name);
			}
		}

		[Fact]
		public void WrongPasswordByUrlIsRefused()
		{
			string config = LoginTests.NewNotebookPath();
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			using (ClientContainerForm form = new ClientContainerForm())
			{
				FrameworkException refused = Assert.Throws<FrameworkException>(() => form.ConnectionView.OpenCentralConnection(null, mUrl, config, "user", "wrong", LogModes.NonInteractive));
				Assert.Contains("password", refused.Message);
				// A refused login leaves no connection on the view.
				Assert.Null(form.ConnectionView.Connection);
			}
		}

		[Fact]
		public void ASessionClosedOnTheBusinessTierComesBackAsConnectionException()
		{
			string config = LoginTests.NewNotebookPath();
			Directory.CreateDirectory(Path.GetDirectoryName(config));
			using (ClientContainerForm userForm = new ClientContainerForm())
			using (ClientContainerForm adminForm = new ClientContainerForm())
			{
				userForm.ConnectionView.OpenCentralConnection(null, mUrl, config, "user", "user", LogModes.NonInteractive);
				adminForm.ConnectionView.OpenCentralConnection(null, mUrl, config, "admin", "admin", LogModes.NonInteractive);
				// the administrator ends the user's session, as the session manager does
				XmlDocument close = new XmlDocument();
				// Builds a "close" command whose object is a session element carrying the user's
				// session key; the administrator's connection runs it, so the user's next command,
				// the ping, fails with ConnectionException.
				XmlElement session = (XmlElement)XmlCommand.AppendCommand(close, "close").AppendChild(close.CreateElement("object")).AppendChild(close.CreateElement("session"));
				session.SetAttribute("key", userForm.ConnectionView.Connection.Session.Key.ToString());
				((ENCConnection)adminForm.ConnectionView.Connection).DoCommands(close);

				ENCConnection userConnection = (ENCConnection)userForm.ConnectionView.Connection;
				ConnectionException closed = Assert.Throws<ConnectionException>(() => userConnection.DoCommands(PingCommand()));
				Assert.Contains("closed", closed.Message);
			}
		}

		/// <summary>
		/// A document with a single "ping" command, used as the smallest round trip to the business
		/// tier.
		/// </summary>
		private static XmlDocument PingCommand()
		{
			XmlDocument ping = new XmlDocument();
			XmlCommand.AppendCommand(ping, "ping");
			return ping;
		}
	}
}
