using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Shows the contents of a collection created while working offline, during reconciliation.
	/// Closing with Ignore tells the caller to discard the new collection.
	/// </summary>
	internal partial class frmNewCollection : Form
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="frmNewCollection"/> class.
		/// </summary>
		public frmNewCollection()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the sections of the new collection, read only.
		/// </summary>
		/// <param name="sectionSet">the section set of the offline collection</param>
		internal void Initialize(ISectionSet sectionSet)
		{
			mSectionSetView.Connection = sectionSet.Connection;
			mSectionSetView.ShowContents(sectionSet, true, null, true);
		}

		private void mDiscardButton_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(this, "Discard this collection? It will not be added to the central database.",
				this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				this.DialogResult = DialogResult.Ignore;
				this.Close();
			}
		}

		private void frmNewCollection_FormClosed(object sender, FormClosedEventArgs e)
		{
			// stop listening to the connection
			mSectionSetView.Connection = null;
		}
	}
}
