using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Asks for the name and the field type of a new field of a section type.
	/// </summary>
	internal partial class frmAddField : Form
	{
		private ISectionConfiguration mSectionConfiguration;

		/// <summary>
		/// Initializes a new instance of the <see cref="frmAddField"/> class.
		/// </summary>
		public frmAddField()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the section type that receives the new field; setting it lists the active field types.
		/// </summary>
		internal ISectionConfiguration SectionConfiguration
		{
			get { return mSectionConfiguration; }
			set
			{
				mSectionConfiguration = value;
				mFieldTypeComboBox.Items.Clear();
				if (value != null)
				{
					this.Text = string.Format("New Field of {0}", value.Name);
					ENCConnection connection = (ENCConnection)value.Collection.Connection;
					foreach (ENCFieldType fieldType in connection.FieldTypes)
					{
						if (fieldType.Active)
						{
							mFieldTypeComboBox.Items.Add(fieldType);
						}
					}
					if (mFieldTypeComboBox.Items.Count > 0)
					{
						mFieldTypeComboBox.SelectedIndex = 0;
					}
				}
				CheckEnabled();
			}
		}

		/// <summary>
		/// Gets the name of the new field.
		/// </summary>
		internal string NewName
		{
			get { return mNameTextBox.Text.Trim(); }
		}

		/// <summary>
		/// Gets the field type of the new field.
		/// </summary>
		internal ENCFieldType NewFieldType
		{
			get { return (ENCFieldType)mFieldTypeComboBox.SelectedItem; }
		}

		private void CheckEnabled()
		{
			mOKButton.Enabled = this.NewName.Length > 0 && this.NewFieldType != null;
		}

		private void control_Changed(object sender, EventArgs e)
		{
			CheckEnabled();
		}

		private void mOKButton_Click(object sender, EventArgs e)
		{
			if (mSectionConfiguration != null && mSectionConfiguration.Fields.ContainsName(this.NewName))
			{
				MessageBox.Show(this, string.Format("Sorry, the name \"{0}\" is in use by another field of {1}.", this.NewName, mSectionConfiguration.Name),
					"New Field", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				mNameTextBox.Focus();
				mNameTextBox.SelectAll();
				return;
			}
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
