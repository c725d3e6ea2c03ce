/*
 * Starts the client from the command line with a user, a password and an optional URL and
 * configuration path, shows the main window, logs in and runs the message loop. After a successful
 * login, the database GUID is saved beside the configuration file for the next start.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The start: ENContainer USER PASSWORD [URL] [CONFIGPATH]
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: ENContainer USER PASSWORD [URL] [CONFIGPATH]");
				return 2;
			}
			Uri url = null;
			string configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ENContainer", "Notebook.xml");
			for (int i = 2; i < args.Length; i++)
			{
				if (args[i].StartsWith("http://") || args[i].StartsWith("https://"))
					url = new Uri(args[i]);
				else
					configPath = Path.GetFullPath(args[i]);
			}
			Directory.CreateDirectory(Path.GetDirectoryName(configPath));
			// the GUID of the database last reached with this configuration: its offline store, should the login fail
			string dbGuidPath = configPath + ".dbguid";

			Application.EnableVisualStyles();
			using (ClientContainerForm form = new ClientContainerForm())
			{
				form.Show();
				try
				{
					form.ConnectionView.OpenCentralConnection(File.Exists(dbGuidPath) ? File.ReadAllText(dbGuidPath) : null, url, configPath, args[0], args[1], LogModes.None);
				}
				catch (Exception ex)
				{
					ErrorReport.Show(ex, "Logging In", null);
					// The exit code is 2 for bad usage, 1 for a failed login and 0 after the
					// window closes.
					return 1;
				}
				File.WriteAllText(dbGuidPath, ((ENCConnection)form.ConnectionView.Connection).DBGuid);
				Application.Run(form);
			}
			return 0;
		}
	}
}
