using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Edits the maximum autosave interval of a collection. The interval applies to the collection
	/// and to the collections it contains, unless the containing collection saves more often.
	/// </summary>
	internal partial class frmEditAutosave : Form
	{
		private ICollection mCollection;

		/// <summary>
		/// Initializes a new instance of the <see cref="frmEditAutosave"/> class.
		/// </summary>
		public frmEditAutosave()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the collection whose autosave interval is edited.
		/// </summary>
		internal ICollection Collection
		{
			get { return mCollection; }
			set
			{
				mCollection = value;
				if (value == null)
				{
					return;
				}
				this.Text = string.Format("Autosave for \"{0}\"", value.Name);
				int interval = value.MaxAutosaveInterval;
				mAutosaveCheckBox.Checked = interval > 0;
				if (interval > 0)
				{
					mIntervalUpDown.Value = Math.Max(mIntervalUpDown.Minimum, Math.Min(mIntervalUpDown.Maximum, interval));
				}
				int parentInterval = ParentAutosaveInterval;
				if (parentInterval > 0)
				{
					mInheritedLabel.Text = string.Format("The containing collection is saved automatically every {0} minutes; a shorter interval set here takes precedence.", parentInterval);
				}
				else
				{
					mInheritedLabel.Text = "The containing collection is not saved automatically.";
				}
				CheckEnabled();
			}
		}

		/// <summary>
		/// Gets the chosen maximum autosave interval in minutes; 0 means no autosave.
		/// </summary>
		internal int AutosaveInterval
		{
			get
			{
				if (!mAutosaveCheckBox.Checked)
				{
					return 0;
				}
				return (int)mIntervalUpDown.Value;
			}
		}

		private int ParentAutosaveInterval
		{
			get
			{
				if (mCollection == null || mCollection.Container == null || mCollection.Container.Container == null)
				{
					return 0;
				}
				return mCollection.Container.Container.AutosaveInterval;
			}
		}

		private void CheckEnabled()
		{
			mIntervalUpDown.Enabled = mAutosaveCheckBox.Checked;
			mMinutesLabel.Enabled = mAutosaveCheckBox.Checked;
		}

		private void mAutosaveCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			CheckEnabled();
		}
	}
}
