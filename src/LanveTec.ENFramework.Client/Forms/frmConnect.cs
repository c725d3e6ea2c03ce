using System;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// Asks for the password of the logged in user when an offline session goes online again.
	/// </summary>
	internal partial class frmConnect : Form
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="frmConnect"/> class.
		/// </summary>
		public frmConnect()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the name of the user who connects.
		/// </summary>
		/// <param name="userName">the user name of the logged in user</param>
		internal void Initialize(string userName)
		{
			mUserNameTextBox.Text = userName;
			mPasswordTextBox.Text = "";
			this.ActiveControl = mPasswordTextBox;
		}

		/// <summary>
		/// Gets the password entered by the user.
		/// </summary>
		internal string NewPassword
		{
			get { return mPasswordTextBox.Text; }
		}
	}
}
