using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Asks the user for a new name of a section.
	/// </summary>
	internal partial class frmRename : Form
	{
		private ISection mSection;

		/// <summary>
		/// Initializes a new instance of the <see cref="frmRename"/> class.
		/// </summary>
		public frmRename()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the section to rename; setting it proposes its current name.
		/// </summary>
		internal ISection Section
		{
			get { return mSection; }
			set
			{
				mSection = value;
				if (value != null)
				{
					mPromptLabel.Text = string.Format("New name of the section \"{0}\":", value.Name);
					mValueTextBox.Text = value.Name;
					mValueTextBox.SelectAll();
					this.ActiveControl = mValueTextBox;
				}
				CheckEnabled();
			}
		}

		/// <summary>
		/// Gets the name entered by the user, without leading and trailing blanks.
		/// </summary>
		internal string NewName
		{
			get { return mValueTextBox.Text.Trim(); }
		}

		private void CheckEnabled()
		{
			mOKButton.Enabled = this.NewName.Length > 0;
		}

		private void mValueTextBox_TextChanged(object sender, EventArgs e)
		{
			CheckEnabled();
		}

		private void mOKButton_Click(object sender, EventArgs e)
		{
			if (this.NewName.Length == 0)
			{
				return;
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
