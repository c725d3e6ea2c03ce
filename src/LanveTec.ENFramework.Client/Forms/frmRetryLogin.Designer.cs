namespace LanveTec.ENFramework.Client
{
	partial class frmRetryLogin
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label mMessageLabel;
		private System.Windows.Forms.Label mUserNameLabel;
		private System.Windows.Forms.TextBox mUserNameTextBox;
		private System.Windows.Forms.Label mPasswordLabel;
		private System.Windows.Forms.TextBox mPasswordTextBox;
		private System.Windows.Forms.Button mRetryButton;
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
			this.mMessageLabel = new System.Windows.Forms.Label();
			this.mUserNameLabel = new System.Windows.Forms.Label();
			this.mUserNameTextBox = new System.Windows.Forms.TextBox();
			this.mPasswordLabel = new System.Windows.Forms.Label();
			this.mPasswordTextBox = new System.Windows.Forms.TextBox();
			this.mRetryButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mMessageLabel
			// 
			this.mMessageLabel.Location = new System.Drawing.Point(12, 9);
			this.mMessageLabel.Name = "mMessageLabel";
			this.mMessageLabel.Size = new System.Drawing.Size(330, 52);
			this.mMessageLabel.TabIndex = 0;
			// 
			// mUserNameLabel
			// 
			this.mUserNameLabel.AutoSize = true;
			this.mUserNameLabel.Location = new System.Drawing.Point(12, 70);
			this.mUserNameLabel.Name = "mUserNameLabel";
			this.mUserNameLabel.Size = new System.Drawing.Size(63, 13);
			this.mUserNameLabel.TabIndex = 1;
			this.mUserNameLabel.Text = "User Name:";
			// 
			// mUserNameTextBox
			// 
			this.mUserNameTextBox.Location = new System.Drawing.Point(90, 67);
			this.mUserNameTextBox.Name = "mUserNameTextBox";
			this.mUserNameTextBox.ReadOnly = true;
			this.mUserNameTextBox.Size = new System.Drawing.Size(252, 20);
			this.mUserNameTextBox.TabIndex = 2;
			this.mUserNameTextBox.TabStop = false;
			// 
			// mPasswordLabel
			// 
			this.mPasswordLabel.AutoSize = true;
			this.mPasswordLabel.Location = new System.Drawing.Point(12, 96);
			this.mPasswordLabel.Name = "mPasswordLabel";
			this.mPasswordLabel.Size = new System.Drawing.Size(56, 13);
			this.mPasswordLabel.TabIndex = 3;
			this.mPasswordLabel.Text = "Password:";
			// 
			// mPasswordTextBox
			// 
			this.mPasswordTextBox.Location = new System.Drawing.Point(90, 93);
			this.mPasswordTextBox.Name = "mPasswordTextBox";
			this.mPasswordTextBox.Size = new System.Drawing.Size(252, 20);
			this.mPasswordTextBox.TabIndex = 4;
			this.mPasswordTextBox.UseSystemPasswordChar = true;
			// 
			// mRetryButton
			// 
			this.mRetryButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mRetryButton.Location = new System.Drawing.Point(186, 126);
			this.mRetryButton.Name = "mRetryButton";
			this.mRetryButton.Size = new System.Drawing.Size(75, 23);
			this.mRetryButton.TabIndex = 5;
			this.mRetryButton.Text = "Retry";
			this.mRetryButton.Click += new System.EventHandler(this.mRetryButton_Click);
			// 
			// mCancelButton
			// 
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Location = new System.Drawing.Point(267, 126);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new System.Drawing.Size(75, 23);
			this.mCancelButton.TabIndex = 6;
			this.mCancelButton.Text = "Cancel";
			this.mCancelButton.Click += new System.EventHandler(this.mCancelButton_Click);
			// 
			// frmRetryLogin
			// 
			this.AcceptButton = this.mRetryButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new System.Drawing.Size(354, 161);
			this.Controls.Add(this.mMessageLabel);
			this.Controls.Add(this.mUserNameLabel);
			this.Controls.Add(this.mUserNameTextBox);
			this.Controls.Add(this.mPasswordLabel);
			this.Controls.Add(this.mPasswordTextBox);
			this.Controls.Add(this.mRetryButton);
			this.Controls.Add(this.mCancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRetryLogin";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Connection Lost";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
