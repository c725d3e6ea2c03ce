using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Asks the user for the value of an input argument of an import batch file.
	/// </summary>
	internal partial class frmParameterizeArgument : Form
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="frmParameterizeArgument"/> class.
		/// </summary>
		public frmParameterizeArgument()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the title, the prompt and the default value of the argument.
		/// </summary>
		/// <param name="title">the title of the dialog; the default title is kept when empty</param>
		/// <param name="prompt">the text asking for the value; the default prompt is kept when empty</param>
		/// <param name="defaultValue">the value initially proposed</param>
		internal void Initialize(string title, string prompt, string defaultValue)
		{
			if (!string.IsNullOrEmpty(title))
			{
				this.Text = title;
			}
			if (!string.IsNullOrEmpty(prompt))
			{
				mPromptLabel.Text = prompt;
			}
			mValueTextBox.Text = defaultValue == null ? "" : defaultValue;
			mValueTextBox.SelectAll();
			this.ActiveControl = mValueTextBox;
		}

		/// <summary>
		/// Gets the value entered by the user.
		/// </summary>
		internal string NewValue
		{
			get { return mValueTextBox.Text; }
		}

		private void mOKButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
