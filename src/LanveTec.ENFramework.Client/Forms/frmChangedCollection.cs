using System;
using System.Windows.Forms;
using System.Xml;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Shows the changes made offline to a collection, during reconciliation, with the offline
	/// version of its sections. Closing with Ignore tells the caller to revert the offline changes.
	/// </summary>
	internal partial class frmChangedCollection : Form
	{
		private SectionSetView mCentralSectionSetView;

		/// <summary>
		/// Initializes a new instance of the <see cref="frmChangedCollection"/> class.
		/// </summary>
		public frmChangedCollection()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Lists the changes and shows the offline version of the collection, and the central
		/// version when its data holds the sections.
		/// </summary>
		/// <param name="connection">the connection</param>
		/// <param name="onlineData">the data of the collection in the central database</param>
		/// <param name="offlineData">the data of the collection in the offline database</param>
		/// <param name="changeDescriptions">the descriptions of the offline changes, one a line</param>
		internal void Initialize(ENCConnection connection, XmlElement onlineData, XmlElement offlineData, string changeDescriptions)
		{
			mChangesListBox.Items.Clear();
			if (changeDescriptions != null)
			{
				foreach (string line in changeDescriptions.Split('\n'))
				{
					if (line.Trim().Length > 0)
					{
						mChangesListBox.Items.Add(line.Trim());
					}
				}
			}
			if (mChangesListBox.Items.Count == 0)
			{
				mChangesListBox.Items.Add("(no description of the changes was recorded)");
			}

			if (offlineData != null)
			{
				OfflineDocument offlineDocument = new OfflineDocument(connection, offlineData);
				mOfflineSectionSetView.Connection = connection;
				mOfflineSectionSetView.ShowContents(offlineDocument.SectionSet, true, null, true);
			}
			else
			{
				mTabControl.TabPages.Remove(mOfflineTabPage);
			}

			if (onlineData != null && onlineData.SelectSingleNode("sectionSetView") != null)
			{
				OfflineDocument centralDocument = new OfflineDocument(connection, onlineData);
				TabPage centralTabPage = new TabPage("Central Version");
				mCentralSectionSetView = new SectionSetView();
				mCentralSectionSetView.Dock = DockStyle.Fill;
				centralTabPage.Controls.Add(mCentralSectionSetView);
				mTabControl.TabPages.Add(centralTabPage);
				mCentralSectionSetView.Connection = connection;
				mCentralSectionSetView.ShowContents(centralDocument.SectionSet, true, null, true);
			}
		}

		private void mDiscardButton_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(this, "Discard the changes made offline to this collection?",
				this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				this.DialogResult = DialogResult.Ignore;
				this.Close();
			}
		}

		private void frmChangedCollection_FormClosed(object sender, FormClosedEventArgs e)
		{
			// stop listening to the connection
			mOfflineSectionSetView.Connection = null;
			if (mCentralSectionSetView != null)
			{
				mCentralSectionSetView.Connection = null;
			}
		}
	}
}
