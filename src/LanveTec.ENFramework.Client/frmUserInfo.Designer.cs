namespace LanveTec.ENFramework.Client
{
  partial class frmUserInfo
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button mOKButton;
    private System.Windows.Forms.Button mCancelButton;
    private System.Windows.Forms.Label mLoginIDLabel;
    private System.Windows.Forms.Label mPasswordLabel;
    private System.Windows.Forms.Label mConfirmPasswordLabel;
    private System.Windows.Forms.TextBox mLoginIDTextBox;
    private System.Windows.Forms.TextBox mPasswordTextBox;
    private System.Windows.Forms.TextBox mConfirmPasswordTextBox;
    private System.Windows.Forms.CheckBox mAdministratorCheckBox;
    private System.Windows.Forms.Label mLoginIDContents;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUserInfo));
      this.mOKButton = new System.Windows.Forms.Button();
      this.mCancelButton = new System.Windows.Forms.Button();
      this.mLoginIDLabel = new System.Windows.Forms.Label();
      this.mPasswordLabel = new System.Windows.Forms.Label();
      this.mConfirmPasswordLabel = new System.Windows.Forms.Label();
      this.mLoginIDTextBox = new System.Windows.Forms.TextBox();
      this.mPasswordTextBox = new System.Windows.Forms.TextBox();
      this.mConfirmPasswordTextBox = new System.Windows.Forms.TextBox();
      this.mAdministratorCheckBox = new System.Windows.Forms.CheckBox();
      this.mLoginIDContents = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // mOKButton
      // 
      this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.mOKButton.Location = new System.Drawing.Point(167, 118);
      this.mOKButton.Name = "mOKButton";
      this.mOKButton.Size = new System.Drawing.Size(80, 25);
      this.mOKButton.TabIndex = 4;
      this.mOKButton.Text = "OK";
      this.mOKButton.UseVisualStyleBackColor = true;
      this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
      // 
      // mCancelButton
      // 
      this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.mCancelButton.Location = new System.Drawing.Point(253, 118);
      this.mCancelButton.Name = "mCancelButton";
      this.mCancelButton.Size = new System.Drawing.Size(80, 25);
      this.mCancelButton.TabIndex = 5;
      this.mCancelButton.Text = "Cancel";
      this.mCancelButton.UseVisualStyleBackColor = true;
      // 
      // mLoginIDLabel
      // 
      this.mLoginIDLabel.AutoSize = true;
      this.mLoginIDLabel.Location = new System.Drawing.Point(13, 15);
      this.mLoginIDLabel.Name = "mLoginIDLabel";
      this.mLoginIDLabel.Size = new System.Drawing.Size(50, 13);
      this.mLoginIDLabel.TabIndex = 6;
      this.mLoginIDLabel.Text = "Login ID:";
      // 
      // mPasswordLabel
      // 
      this.mPasswordLabel.AutoSize = true;
      this.mPasswordLabel.Location = new System.Drawing.Point(13, 44);
      this.mPasswordLabel.Name = "mPasswordLabel";
      this.mPasswordLabel.Size = new System.Drawing.Size(56, 13);
      this.mPasswordLabel.TabIndex = 7;
      this.mPasswordLabel.Text = "Password:";
      // 
      // mConfirmPasswordLabel
      // 
      this.mConfirmPasswordLabel.AutoSize = true;
      this.mConfirmPasswordLabel.Location = new System.Drawing.Point(12, 72);
      this.mConfirmPasswordLabel.Name = "mConfirmPasswordLabel";
      this.mConfirmPasswordLabel.Size = new System.Drawing.Size(94, 13);
      this.mConfirmPasswordLabel.TabIndex = 8;
      this.mConfirmPasswordLabel.Text = "Confirm Password:";
      // 
      // mLoginIDTextBox
      // 
      this.mLoginIDTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.mLoginIDTextBox.Location = new System.Drawing.Point(112, 12);
      this.mLoginIDTextBox.Name = "mLoginIDTextBox";
      this.mLoginIDTextBox.Size = new System.Drawing.Size(221, 20);
      this.mLoginIDTextBox.TabIndex = 0;
      // 
      // mPasswordTextBox
      // 
      this.mPasswordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.mPasswordTextBox.Location = new System.Drawing.Point(112, 41);
      this.mPasswordTextBox.Name = "mPasswordTextBox";
      this.mPasswordTextBox.PasswordChar = '*';
      this.mPasswordTextBox.Size = new System.Drawing.Size(221, 20);
      this.mPasswordTextBox.TabIndex = 1;
      // 
      // mConfirmPasswordTextBox
      // 
      this.mConfirmPasswordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.mConfirmPasswordTextBox.Location = new System.Drawing.Point(112, 69);
      this.mConfirmPasswordTextBox.Name = "mConfirmPasswordTextBox";
      this.mConfirmPasswordTextBox.PasswordChar = '*';
      this.mConfirmPasswordTextBox.Size = new System.Drawing.Size(221, 20);
      this.mConfirmPasswordTextBox.TabIndex = 2;
      // 
      // mAdministratorCheckBox
      // 
      this.mAdministratorCheckBox.AutoSize = true;
      this.mAdministratorCheckBox.Location = new System.Drawing.Point(112, 95);
      this.mAdministratorCheckBox.Name = "mAdministratorCheckBox";
      this.mAdministratorCheckBox.Size = new System.Drawing.Size(86, 17);
      this.mAdministratorCheckBox.TabIndex = 3;
      this.mAdministratorCheckBox.Text = "Administrator";
      this.mAdministratorCheckBox.UseVisualStyleBackColor = true;
      // 
      // mLoginIDContents
      // 
      this.mLoginIDContents.AutoSize = true;
      this.mLoginIDContents.Location = new System.Drawing.Point(109, 15);
      this.mLoginIDContents.Name = "mLoginIDContents";
      this.mLoginIDContents.Size = new System.Drawing.Size(47, 13);
      this.mLoginIDContents.TabIndex = 9;
      this.mLoginIDContents.Text = "Login ID";
      // 
      // frmUserInfo
      // 
      this.AcceptButton = this.mOKButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.mCancelButton;
      this.ClientSize = new System.Drawing.Size(345, 155);
      this.Controls.Add(this.mAdministratorCheckBox);
      this.Controls.Add(this.mConfirmPasswordTextBox);
      this.Controls.Add(this.mPasswordTextBox);
      this.Controls.Add(this.mLoginIDTextBox);
      this.Controls.Add(this.mConfirmPasswordLabel);
      this.Controls.Add(this.mPasswordLabel);
      this.Controls.Add(this.mLoginIDLabel);
      this.Controls.Add(this.mCancelButton);
      this.Controls.Add(this.mOKButton);
      this.Controls.Add(this.mLoginIDContents);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "frmUserInfo";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "User Info";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
