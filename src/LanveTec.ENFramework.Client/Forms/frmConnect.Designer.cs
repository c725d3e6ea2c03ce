namespace LanveTec.ENFramework.Client
{
	partial class frmConnect
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label mPromptLabel;
		private System.Windows.Forms.Label mUserNameLabel;
		private System.Windows.Forms.TextBox mUserNameTextBox;
		private System.Windows.Forms.Label mPasswordLabel;
		private System.Windows.Forms.TextBox mPasswordTextBox;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Button mCancelButton;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mPromptLabel = new System.Windows.Forms.Label();
			this.mUserNameLabel = new System.Windows.Forms.Label();
			this.mUserNameTextBox = new System.Windows.Forms.TextBox();
			this.mPasswordLabel = new System.Windows.Forms.Label();
			this.mPasswordTextBox = new System.Windows.Forms.TextBox();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mPromptLabel
			// 
			this.mPromptLabel.Location = new System.Drawing.Point(12, 9);
			this.mPromptLabel.Name = "mPromptLabel";
			this.mPromptLabel.Size = new System.Drawing.Size(290, 30);
			this.mPromptLabel.TabIndex = 0;
			this.mPromptLabel.Text = "Enter your password to connect to the central database.";
			// 
			// mUserNameLabel
			// 
			this.mUserNameLabel.AutoSize = true;
			this.mUserNameLabel.Location = new System.Drawing.Point(12, 48);
			this.mUserNameLabel.Name = "mUserNameLabel";
			this.mUserNameLabel.Size = new System.Drawing.Size(63, 13);
			this.mUserNameLabel.TabIndex = 1;
			this.mUserNameLabel.Text = "User Name:";
			// 
			// mUserNameTextBox
			// 
			this.mUserNameTextBox.Location = new System.Drawing.Point(90, 45);
			this.mUserNameTextBox.Name = "mUserNameTextBox";
			this.mUserNameTextBox.ReadOnly = true;
			this.mUserNameTextBox.Size = new System.Drawing.Size(212, 20);
			this.mUserNameTextBox.TabIndex = 2;
			this.mUserNameTextBox.TabStop = false;
			// 
			// mPasswordLabel
			// 
			this.mPasswordLabel.AutoSize = true;
			this.mPasswordLabel.Location = new System.Drawing.Point(12, 74);
			this.mPasswordLabel.Name = "mPasswordLabel";
			this.mPasswordLabel.Size = new System.Drawing.Size(56, 13);
			this.mPasswordLabel.TabIndex = 3;
			this.mPasswordLabel.Text = "Password:";
			// 
			// mPasswordTextBox
			// 
			this.mPasswordTextBox.Location = new System.Drawing.Point(90, 71);
			this.mPasswordTextBox.Name = "mPasswordTextBox";
			this.mPasswordTextBox.Size = new System.Drawing.Size(212, 20);
			this.mPasswordTextBox.TabIndex = 4;
			this.mPasswordTextBox.UseSystemPasswordChar = true;
			// 
			// mOKButton
			// 
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.Location = new System.Drawing.Point(146, 104);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size(75, 23);
			this.mOKButton.TabIndex = 5;
			this.mOKButton.Text = "Connect";
			// 
			// mCancelButton
			// 
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Location = new System.Drawing.Point(227, 104);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new System.Drawing.Size(75, 23);
			this.mCancelButton.TabIndex = 6;
			this.mCancelButton.Text = "Cancel";
			// 
			// frmConnect
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new System.Drawing.Size(314, 139);
			this.Controls.Add(this.mPromptLabel);
			this.Controls.Add(this.mUserNameLabel);
			this.Controls.Add(this.mUserNameTextBox);
			this.Controls.Add(this.mPasswordLabel);
			this.Controls.Add(this.mPasswordTextBox);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmConnect";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Connect";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
