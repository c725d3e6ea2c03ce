using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Asks the user to log in again after the connection to the web service was lost or refused.
	/// OK retries with the entered password; Cancel ends the retrying.
	/// </summary>
	internal partial class frmRetryLogin : Form
	{
		private ENCConnection mConnection;

		/// <summary>
		/// Initializes a new instance of the <see cref="frmRetryLogin"/> class.
		/// </summary>
		public frmRetryLogin()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows why the connection must be established again and for whom.
		/// </summary>
		/// <param name="message">the reason the last attempt failed</param>
		/// <param name="connection">the connection to re-establish</param>
		/// <param name="userName">the name of the user logging in</param>
		internal void Initialize(string message, ENCConnection connection, string userName)
		{
			mConnection = connection;
			if (connection != null)
			{
				connection.InitializeFormControlIcon(this);
			}
			mMessageLabel.Text = message;
			mUserNameTextBox.Text = userName;
			mPasswordTextBox.Text = "";
			this.ActiveControl = mPasswordTextBox;
		}

		/// <summary>
		/// Gets the password entered by the user.
		/// </summary>
		internal string Password
		{
			get { return mPasswordTextBox.Text; }
		}

		private void mRetryButton_Click(object sender, EventArgs e)
		{
			if (mConnection != null)
			{
				mConnection.WriteLogStream("==>> Framework: frmRetryLogin.mRetryButton_Click: Retry Login Chosen");
			}
		}

		private void mCancelButton_Click(object sender, EventArgs e)
		{
			if (mConnection != null)
			{
				mConnection.WriteLogStream("==>> Framework: frmRetryLogin.mCancelButton_Click: Retry Login Canceled");
			}
		}
	}
}
