/*
 * A dialog for editing a person's login ID, password and administrator flag. Initialize must run
 * before the form is shown, because it stores the connection and person and then calls
 * ShowPasswordBoxes. ShowPasswordBoxes combines connection parameters, the person's state, the
 * logged-in user's rights and a server canModifyUser check to decide which fields are visible.
 * When nothing can be edited, Cancel is hidden and OK is the only button. The OK handler validates
 * the input, writes the changes to the person and saves them, then renames the home collection if
 * it was named after the old user name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LanveTec.ENFramework.Client
{
  /// <summary>
  /// A form for changing user name and password.
  /// </summary>
  internal partial class frmUserInfo : 	Form
  {
    private ENCPerson mPerson;
    private IConnection mConnection;

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="frmUserInfo">frmUserInfo</see> class.
    /// </summary>
    /// <remarks>
    /// This constructor sets up all child controls and default
    /// values.
    /// </remarks>
    public frmUserInfo() : base()
    {
      InitializeComponent();
    }

    internal void Initialize(IConnection connection, ENCPerson person)
    {
      mConnection = connection;
      mPerson = person;
      if (mPerson == null)
        throw new ArgumentNullException("person");

      mLoginIDTextBox.Text = mPerson.UserName;
      mLoginIDContents.Text = mPerson.UserName;
      mAdministratorCheckBox.Checked = mPerson.IsAdministrator;
      // This runs before ShowPasswordBoxes has set Cancel's visibility, so the enabled state comes
      // from the designer default.
      EnableOKButton();
      
      ShowPasswordBoxes();

      if (!person.IsActive)
        mAdministratorCheckBox.Enabled = false;
    }

    /// <summary>
    /// With Cancel hidden the dialog is view-only and OK is always enabled. Otherwise OK is
    /// disabled for an empty login ID, or when nothing differs from the person. For example, the
    /// same user name, an empty password and an unchanged admin box give false.
    /// </summary>
    bool IsOKButtonEnableable
    {
      get
      {
        if (mCancelButton.Visible)
        {
          bool noPassword = (mPasswordTextBox.Text.Length == 0);
          if (mLoginIDTextBox.Text.Length == 0)
            return false;

          if (mPasswordTextBox.Text.Length < 0
              || mConfirmPasswordTextBox.Text.Length < 0)
            return false;

          if (mLoginIDTextBox.Text == mPerson.UserName
              && noPassword
              && (mAdministratorCheckBox.Checked == mPerson.IsAdministrator))
          {
            return false;
          }
        }
        return true;
      }
    }

    void EnableOKButton()
    {
      mOKButton.Enabled = IsOKButtonEnableable;
    }

    System.Xml.XmlDocument GetModifyUserCommand(IPerson person)
    {
      System.Xml.XmlDocument commands = new System.Xml.XmlDocument();
      System.Xml.XmlElement canModifyUser =
        XmlCommand.AppendCommand(commands,
        "canModifyUser");

      // The command names the logged-in user as its object and the edited person by key, so the
      // server answers for that pair.
      XmlCommand.AppendObjectNode(mConnection.People[mConnection.LoggedInUserKey], canModifyUser);

      System.Xml.XmlElement node =
        (System.Xml.XmlElement)canModifyUser.AppendChild(
        commands.CreateElement("person"));
      node.SetAttribute("key", person.Key.ToString());
      return commands;
    }

    void ShowPasswordBoxes()
    {
      bool canModifyPassword;
      bool canModifyUserName;

      // Without a live connection nothing can be edited, and the server check below is skipped.
      if (!((ENCConnection)mConnection).IsConnected)
      {
        canModifyPassword = false;
        canModifyUserName = false;
      }
      else
      {
        string canChangeUserNamesParameter = mConnection.GetParameterValue("CanChangeUsernames");
        string canChangePasswordsParameter = mConnection.GetParameterValue("CanChangePasswords");
        // An empty CanChangeUsernames value falls back to the password setting. For example,
        // CanChangePasswords "true" with CanChangeUsernames "" allows both changes.
        canModifyPassword = ((canChangePasswordsParameter.Length > 0)
          && ENXmlConvert.ToBoolean(canChangePasswordsParameter));
        if (canChangeUserNamesParameter.Length > 0)
          canModifyUserName = ENXmlConvert.ToBoolean(
            canChangeUserNamesParameter);
        else
          canModifyUserName = canModifyPassword;
      }

      if (!mPerson.IsActive)
      {
        canModifyPassword = false;
        canModifyUserName = false;
      }

      // A person whose key value is 1 can never have the user name changed here.
      if (canModifyUserName
          && mPerson.Key.Value == 1)
      {
        canModifyUserName = false;
      }
      if (canModifyUserName
          && !mConnection.LoggedInUserIsAdmin)
      {
        canModifyUserName = false;
      }
      // Non-administrators may change only their own password.
      if (canModifyPassword
          && !mConnection.LoggedInUserIsAdmin
          && mConnection.LoggedInUserKey != mPerson.Key)
      {
        canModifyPassword = false;
      }

      // For external stores, check with the server as well.
      if (canModifyUserName || canModifyPassword)
      {
        System.Xml.XmlDocument modifyUser = GetModifyUserCommand(mPerson);
        System.Xml.XmlElement response = ((ENCConnection)mConnection).DoCommands(modifyUser);

        System.Xml.XmlElement node = (System.Xml.XmlElement)(
          response.SelectSingleNode("canModifyUser"));

        // The server can only withdraw a permission granted locally, never add one.
        if (!System.Xml.XmlConvert.ToBoolean(node.GetAttribute("canModifyUserName")))
          canModifyUserName = false;
        if (!System.Xml.XmlConvert.ToBoolean(node.GetAttribute("canModifyPassword")))
          canModifyPassword = false;
      }

      mCancelButton.Visible = (canModifyUserName || canModifyPassword);
      // With no Cancel button, OK moves to Cancel's spot at the right edge.
      if (!canModifyUserName && !canModifyPassword)
        mOKButton.Left = mCancelButton.Left;
      mLoginIDTextBox.Visible = canModifyUserName;
      mPasswordTextBox.Visible = canModifyPassword;
      mConfirmPasswordTextBox.Visible = canModifyPassword;
      mPasswordLabel.Visible = canModifyPassword;
      mConfirmPasswordLabel.Visible = canModifyPassword;

      // The administrator box is shown to administrators regardless of the edit flags above.
      mAdministratorCheckBox.Visible = mConnection.LoggedInUserIsAdmin;
    }

    private void mOKButton_Click(object sender, EventArgs e)
    {
      Key typedLoginID;
      Key currentLoginID = mPerson.Key;

      // If the loginID isn't visible, the they aren't allowed
      // to change it, so the entry is there id or null.
      if (!mLoginIDTextBox.Visible)
      {
        typedLoginID = currentLoginID;
      }
      else
      {
        try
        {
          // If no person has the typed name, the name counts as free and the key stays null.
          typedLoginID = mConnection.People.GetKeyByUserName(mLoginIDTextBox.Text);
        }
        catch (KeyNotFoundException)
        {
          typedLoginID = null;
        }
      }

      // Get the minimum password length.
      int minimumPasswordLength;
      // A DBMSEnum value of "1" requires at least one password character; any other value allows
      // an empty password.
      if (mConnection.GetParameterValue("DBMSEnum") == "1")
      {
        minimumPasswordLength = 1;
      }
      else
      {
        minimumPasswordLength = 0;
      }
      if (minimumPasswordLength < 0)
      {
        minimumPasswordLength = 0;
      }

      bool loginIDChanged = (mLoginIDTextBox.Enabled
        && (mLoginIDTextBox.Text != mPerson.UserName));
      // For an inactive person the dialog closes with OK without saving anything.
      if (!mPerson.IsActive)
      {
        DialogResult = DialogResult.OK;
        return;
      }

      // A name held by a different person is rejected; the user's own current name passes.
      if (typedLoginID != null && typedLoginID != currentLoginID)
      {
        MessageBox.Show(string.Format("The login ID '{0}' is " + 
          "already taken; please enter a different one.", mLoginIDTextBox.Text), this.Text, 
          MessageBoxButtons.OK, MessageBoxIcon.Hand);
        mLoginIDTextBox.Focus();
        mLoginIDTextBox.SelectAll();
        return;
      }

      if (mPasswordTextBox.Text.Contains(" "))
      {
        MessageBox.Show("Passwords can not contain spaces; " +
          "please re-enter.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        mPasswordTextBox.Focus();
        mPasswordTextBox.SelectAll();
        return;
      }

      if (mLoginIDTextBox.Enabled && mLoginIDTextBox.Text.Length < 3)
      {
        MessageBox.Show("Login IDs must contain at least " +
          3 +
          " characters; please re-enter.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        mLoginIDTextBox.Focus();
        mLoginIDTextBox.SelectAll();
        return;
      }

      // Password rules apply only when the login ID changed or either password box has text. So,
      // with a minimum of 1, renaming without a password fails.
      if (loginIDChanged || mPasswordTextBox.Text.Length > 0 || mConfirmPasswordTextBox.Text.Length > 0)
      {
        if (mPasswordTextBox.Text.Length < minimumPasswordLength)
        {
          if (minimumPasswordLength == 1)
          {
            MessageBox.Show("Password must contain at least " +
              "1 character; please re-enter.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
          }
          else
          {
            MessageBox.Show("Password must contain at least " +
              minimumPasswordLength +
              " characters; please re-enter.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
          }
          mPasswordTextBox.Focus();
          mPasswordTextBox.SelectAll();
          return;
        }

        if (mPasswordTextBox.Text != mConfirmPasswordTextBox.Text)
        {
          MessageBox.Show("Password does not match reentered " +
            "password; please try again.", this.Text, 
            MessageBoxButtons.OK, MessageBoxIcon.Hand);
          mPasswordTextBox.Focus();
          mPasswordTextBox.SelectAll();
          mOKButton.DialogResult = DialogResult.None;
          return;
        }
      }

      try
      {
        ICollection homeCollection;
        // The home collection is captured before UserName changes, because comparing against the
        // new name afterwards would miss the match.
        if (mPerson.HomeCollection.Name == mPerson.UserName)
          homeCollection = mPerson.HomeCollection;
        else
          homeCollection = null;

        if (mLoginIDTextBox.Visible)
          mPerson.UserName = mLoginIDTextBox.Text;
        // Renaming always rewrites the password, even an empty one.
        if (loginIDChanged || mPasswordTextBox.Text.Length > 0)
          mPerson.Password = mPasswordTextBox.Text;

        mPerson.IsAdministrator = mAdministratorCheckBox.Checked;

        mPerson.Save();

        // The rename happens only after Save succeeds.
        if (homeCollection != null)
          ((ENCCollection)homeCollection).Rename(mPerson.UserName);

        DialogResult = DialogResult.OK;
      }
      catch (Exception ex)
      {
        // On failure, DialogResult stays unset and the dialog remains open so the user can correct
        // the input.
        ErrorReport.Show(ex, this.Text, mConnection);
      }
    }
  }
}
