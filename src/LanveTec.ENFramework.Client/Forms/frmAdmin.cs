using System;
using System.Windows.Forms;
using LanveTec.Controls;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The system configuration: the system options, the collection and section types,
	/// the collection type icons and the field types of a connection.
	/// </summary>
	internal partial class frmAdmin : Form
	{
		private ENCConnection mConnection;

		/// <summary>
		/// Initializes a new instance of the <see cref="frmAdmin"/> class.
		/// </summary>
		public frmAdmin()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the configuration of a connection.
		/// </summary>
		/// <param name="connection">the connection to configure</param>
		internal void Initialize(IConnection connection)
		{
			mConnection = (ENCConnection)connection;
			mSystemOptionsCtl.Initialize(mConnection);
			mTypesCtl.Initialize(new SystemConfigurationContainer(mConnection));
			mCollectionTypeIconsCtl.Initialize(mConnection, mConnection.CollectionTypeIcons);
			mFieldTypesCtl.Initialize(mConnection, mConnection.FieldTypes);
		}

		/// <summary>
		/// Applies the pending changes of the control of a tab page.
		/// </summary>
		private void CheckSaveChanges(TabPage page)
		{
			if (page == mSystemOptionsTabPage)
			{
				mSystemOptionsCtl.CheckSaveChanges();
			}
			else if (page == mTypesTabPage)
			{
				mTypesCtl.CheckSaveChanges();
			}
			else if (page == mCollectionTypeIconsTabPage)
			{
				mCollectionTypeIconsCtl.CheckSaveChanges();
			}
			else if (page == mFieldTypesTabPage)
			{
				mFieldTypesCtl.CheckSaveChanges();
			}
		}

		private void mTabControl_Deselecting(object sender, TabControlCancelEventArgs e)
		{
			try
			{
				CheckSaveChanges(e.TabPage);
			}
			catch (Exception ex)
			{
				ErrorReport.Show(ex, "Error Saving Configuration", mConnection);
				e.Cancel = true;
			}
		}

		private void frmAdmin_FormClosing(object sender, FormClosingEventArgs e)
		{
			try
			{
				CheckSaveChanges(mTabControl.SelectedTab);
			}
			catch (Exception ex)
			{
				string message = ex.Message + (ex.Message.EndsWith(".") ? "" : ".");
				DialogResult result = MessageBox.Show(
					string.Format("Sorry, {0}\n\nDo you want to continue closing?", message),
					"Error Closing",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Error);
				if (result == DialogResult.No)
				{
					e.Cancel = true;
				}
			}
		}
	}
}
