using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The main window: a form that holds one ConnectionView.
	/// </summary>
	public class ClientContainerForm : Form
	{
		private ConnectionView mConnectionView;

		public ClientContainerForm()
		{
			mConnectionView = new ConnectionView();
			mConnectionView.Dock = DockStyle.Fill;
			Controls.Add(mConnectionView);
			Text = "E-Notebook";
			Width = 1000;
			Height = 700;
		}

		public ConnectionView ConnectionView
		{
			get { return mConnectionView; }
		}

		/// <summary>
		/// Opens another window on the same connection, showing path; ConnectionView.ShowPath calls it.
		/// </summary>
		public static void CreateForm(IConnection connection, string path)
		{
			ClientContainerForm form = new ClientContainerForm();
			form.ConnectionView.Initialize(connection, null, path, "");
			form.Show();
		}
	}
}
